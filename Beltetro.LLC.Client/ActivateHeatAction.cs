using System;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ActivateHeatAction.
	/// </summary>
	internal class ActivateHeatAction : LLCAction
	{
		#region Private Members

		float temp;
		Beltetro.LLC.Structures.TCS tcstruct = null;

		#endregion Private Members

		#region Constructor

		public ActivateHeatAction(float targetTemp)
		{
			// Converts the Celsius target to Fahrenheit, e.g. 37 becomes 98.6; setpoints below are
			// sent in tenths of that value.
			temp = ((targetTemp * 9) / 5) + 32;

			if (tcstruct == null)
			{
				tcstruct = new Beltetro.LLC.Structures.TCS();
			}

			// Zero, otherwise, the heat might not turn off if targetTemp is 0. see case 8616for more info.
			if (targetTemp > 5)
			{
				tcstruct.s0  = (short)(temp * 10);

                // There are case to adjust HV module offset
                //  Earlier, we needed to use 2 setpoints: top and bottom
                //  Now we need to be able to adjust this offset number 
                //   because the HV module and HV block environments are
                //   so difference, we need to keep it flexible.
				short s1 = (short)ConfigSettings.Application.GetValue("Advanced", "TemperatureOffset", (short)10);
				// The bottom setpoint is the top one plus a configurable offset in tenths, e.g.
				// 986 + 10 = 996 with the default offset.
				tcstruct.s1 = (short)((temp * 10) + s1);
			}
			else
			{
				tcstruct.s0 = 0;
				tcstruct.s1 = 0;
			}

			tcstruct.c0  = 0;
			tcstruct.c1  = 0;
		}

		/// <summary>
		/// The caller's TCS is sent as given, with no unit conversion and no defaults for c0 or c1.
		/// </summary>
		public ActivateHeatAction(Beltetro.LLC.Structures.TCS tcs)
		{
			tcstruct = tcs;
		}

		#endregion Constructor

		protected override void	Execute()
		{
            CheckStatus(presentationClient.Query(tcstruct, "r0", "r1"));

            // A negative reading means no heater, so the setpoints are never sent.
            if (tcstruct.r0 < 0 || tcstruct.r1 < 0)
                throw new InvalidOperationException("There is no heater detected or heater is disconnected");

			CheckStatus(presentationClient.Command(tcstruct, "c0", "c1", "s0", "s1"));

			Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
			opmode.prot = "TCS";
			opmode.go   = 1;

			// The TCS protocol is started only after its setpoints have been written.
			CheckStatus(presentationClient.Command(opmode, "prot", "go"));

		}
    }

	/// <summary>
	/// Summary description for SleepModeAction.
	/// </summary>
	internal class SleepModeAction : LLCAction
	{
		#region Private Members

		private bool state;

		#endregion Private Members

		#region Constructor

		// Turn sleep mode on/off.
		public SleepModeAction(bool state)
		{
			this.state = state;
		}

		#endregion Constructor

		protected override void Execute()
		{
			Beltetro.LLC.Structures.INSTRUM instrum = new Beltetro.LLC.Structures.INSTRUM();

			if (state)
				instrum.sleep = 1;
			else
				instrum.sleep = 0;
											 
			CheckStatus(presentationClient.Command(instrum, "sleep"));
		}
	}
}
