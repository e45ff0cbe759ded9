namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ActivatePMTAction.
	/// </summary>
	internal class ActivatePMTAction : LLCAction
	{
		#region Private Members

		private bool state;

		#endregion Private Members

		#region Constructor

		// Turn PMT on/off.
		public ActivatePMTAction(bool state)
		{
			this.state = state;
		}

		#endregion Constructor

		protected override void Execute()
		{
			Beltetro.LLC.Structures.INSTRUM instrum = new Beltetro.LLC.Structures.INSTRUM();

			// bit 5 indicates (the 32 decimal value) PMT status
			if (state == true)
				instrum.hix = 32;				// on
			else
				instrum.hix = 0;				// off

			 
			// Only the "hix" field is named in the command, so the other fields of this freshly
			// created INSTRUM are not part of it.
			CheckStatus(presentationClient.Command(instrum, "hix"));
		}
	}
}
