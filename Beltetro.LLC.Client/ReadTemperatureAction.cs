/*
 * Reads the heater temperature from the TCS structure and exposes it in degrees Celsius through
 * InstTemp, after rejecting negative readings as a missing heater.
 */
using System;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ReadTemperatureAction.
	/// </summary>
	internal class ReadTemperatureAction : LLCAction
	{
		#region Private Members

		private Beltetro.LLC.Structures.TCS tcsStruct = new Beltetro.LLC.Structures.TCS();
		private float instTemp;

		#endregion Private Members

		#region Public Properties

		/// <summary>
		/// Returns the temperature.
		/// </summary>
		public float InstTemp
		{
			get { return instTemp; }
		}

		#endregion Public Properties

        #region Protected Methods

		/// <summary>
		/// Execute the read action.
		/// </summary>
		protected override void Execute()
		{
			CheckStatus(presentationClient.Query(tcsStruct, "r0", "r1"));

            if (tcsStruct.r0 < 0 || tcsStruct.r1 < 0)
                throw new InvalidOperationException("There is no heater detected or heater is disconnected");

			// r0 holds tenths of a degree Fahrenheit, the same scale that ActivateHeatAction
			// writes to s0. For example, 986 becomes 98.6, then (98.6 - 32) / 9 * 5 = 37.0.
			instTemp = (float)tcsStruct.r0 / 10;
			instTemp = (instTemp - 32) / 9 * 5;
		}

        #endregion Protected Methods
    }
}
