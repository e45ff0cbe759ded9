namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Represents the commands needed to perform a dispense operation
	/// on an instrument.
	///
	/// </summary>
	internal class DispenseAction : LLCAction
	{
		#region Private Members

		/// <summary>
		/// Value to dispense.
		/// </summary>
		private short dispenseVolume;

		/// <summary>
		/// Map of columns/rows to dispense in
		/// </summary>
		private string dispensePlateMap;

		/// <summary>
		/// Syringe/channel to use to dispense.
		/// </summary>
		private short pumpIndex;

		/// <summary>
		/// speeds to use for dispense and cleaning.
		/// </summary>
		private short speed;

		#endregion Private Members

		#region Constructor

		public DispenseAction(short pumpIndex, short dispVolume, short speed, string dispMap)
		{
			dispenseVolume = dispVolume;
			dispensePlateMap = dispMap;
			this.pumpIndex = pumpIndex;
			this.speed = speed;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Perform the given operation.
		/// </summary>
		protected override void Execute()
		{
			Beltetro.LLC.Structures.PUMP pump = new Beltetro.LLC.Structures.PUMP();

			pump.ix = pumpIndex;
			pump.vol = (short)(dispenseVolume);
			pump.rate = speed;
			// The same speed is used for both rate and dr.
			pump.dr = speed;


			// Pump parameters must be written before OPMODE starts the PUMP protocol.
			CheckStatus(presentationClient.Command(pump, "ix", "vol", "rate", "dr"));

            Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
			opmode.pmap = dispensePlateMap;
			opmode.prot = "PUMP";
			opmode.go = 1;

			CheckStatus(presentationClient.Command(opmode, "pmap", "prot", "go"));

			try
			{
				// Polls every 100 ms until the go status reported through CheckStatus drops to
				// zero or below.
				while (CheckStatus(presentationClient.Query(opmode, "go")) > 0)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			catch (InstrumentAbortException)
			{
				// On abort, go = -1 stops the dispense. The stop command's status is not checked,
				// so the abort is what gets rethrown.
				opmode.go = -1;
				presentationClient.Command(opmode, "go");
				ClearException();
				throw;
			}
		}

		#endregion Public Methods

	}
}
