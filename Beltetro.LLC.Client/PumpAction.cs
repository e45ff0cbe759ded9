/*
 * Runs a single PUMP protocol on the instrument. It sends the caller's pump fields, starts the
 * protocol through OPMODE with pmap 0, and blocks until go stops reading positive.
 */
namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for PumpAction.
	/// </summary>
	internal class PumpAction : LLCAction
	{
        private Beltetro.LLC.Structures.PUMP pumpProtocol;

		#region Constructor

        public PumpAction(Beltetro.LLC.Structures.PUMP pumpProtocol)
        {
            this.pumpProtocol = pumpProtocol;
        }

		#endregion Constructor

		protected override void Execute()
		{
			CheckStatus(presentationClient.Command(this.pumpProtocol, "ix", "act", "vol", "rate"));

			Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
			opmode.pmap = "0";
			opmode.prot = "PUMP";
			opmode.go = 1;

			CheckStatus(presentationClient.Command(opmode, "pmap", "prot", "go"));

			// 500HE - wait for pump to finish
			try
			{
				while (CheckStatus(presentationClient.Query(opmode, "go")) > 0)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			catch(InstrumentAbortException)
			{
				// An abort sends go -1 without checking its status, so the caller still receives
				// the original abort exception.
				opmode.go = -1;
				presentationClient.Command(opmode, "go");
				throw;
			}
		}
	}
}
