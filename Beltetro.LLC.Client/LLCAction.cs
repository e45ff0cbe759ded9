/*
 * Base for instrument actions that talk to the instrument through the presentation client's
 * Command and Query calls. Each status passes through CheckStatus, which first checks for abort or
 * uninitialize and then turns a negative status into the instrument's stored exception.
 */
using System;
using System.Data;
using System.Threading;
using Beltetro.LLC.Structures;
using Beltetro.SerialProtocol;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Decsribes a long running action performed on the instrument
	/// </summary>
	internal class LLCAction : InstrumentAction
	{

		protected LLCClient llcClient;
		protected PresentationClient presentationClient;

		/// <summary>
		/// Stores both clients before the base Start launches the worker thread, so Execute sees
		/// them.
		/// </summary>
		public void Start(LLCClient client, InstrumentCallback callback)
		{
			this.llcClient = client;
			this.presentationClient = client.PresentationClient;
			base.Start(client, callback);
		}

		/// <summary>
		/// Writes the target, row and column, starts the PLATE_MOVE protocol with go=1, then
		/// re-queries go every 100 ms until it is no longer positive.
		/// </summary>
		protected void MoveToPos(Beltetro.LLC.Structures.PlateTargets target, int row, int col)
		{

			PLATE_MOVE move = new PLATE_MOVE();
			move.code = (short)target;
			move.row = (short)row;
			move.col = (short)col;
			this.CheckStatus(this.presentationClient.Command(move, "code", "row", "col"));

			OPMODE om = new OPMODE();
			om.prot = "PLATE_MOVE";
			om.go = 1;
			this.CheckStatus(this.presentationClient.Command(om, "prot", "go"));
			try
			{
				while (this.CheckStatus(this.presentationClient.Query(om, "go")) > 0)
					Thread.Sleep(100);
			}
			catch(InstrumentAbortException){
				// On abort the running move is broken off with go=-1 before the abort propagates;
				// the status of that command is not checked.
				om.go = -1;
				this.presentationClient.Command(om, "go");
				throw;
			}

			// Optional diagnostic pass after the move: RESULT.r is polled in the same way so that
			// motion metrics are read.
			bool fDebugMotion = (bool)ConfigSettings.Application.GetValue("Communications", "LogMotionDiagnosticData", false);
			if (fDebugMotion)
			{
				// The real operation is complete.  do the extra work so that operational diagnostics are logged.
				// Make sure that the move completes first
				Thread.Sleep(100);
				RESULT r = new RESULT();

				while (this.CheckStatus(this.presentationClient.Query(r, "r")) > 0)	// Get motion metrics
					Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Hides the base CheckAbort so the client's uninitialize check runs first on every status
		/// check made through this class.
		/// </summary>
		protected void CheckAbort()
		{
			this.llcClient.CheckUninitialize();
			base.CheckAbort ();
		}

		/// <summary>
		/// Runs Execute on the calling thread without Start, so there is no worker, completion
		/// signal or callback, and exceptions reach the caller.
		/// </summary>
		public void ExecuteDirect(PresentationClient presClient, LLCClient llcClient)
		{
			this.presentationClient = presClient;
			this.llcClient = llcClient;
			this.Execute();
			}

		protected int CheckStatus(int status)
		{
			this.CheckAbort();
			return this.CheckError (status);
			}

		/// <summary>
		/// A negative status is treated as an error. The EXCEPTION record is re-read while its
		/// query stays positive. Code 0 yields 1; any other code is reset to 0 and raised as an
		/// InstrumentErrorException. For example, a polling loop that gets -3 while the code is 0
		/// sees 1 and keeps polling.
		/// </summary>
		protected int CheckError(int status)
		{
			if (status < 0)
			{
				EXCEPTION exception = new EXCEPTION();
				while (this.presentationClient.Query (exception, "code", "s") > 0)
					Thread.Sleep(100);
				if (exception.code == 0)
					return 1;
				Exception ex = new InstrumentErrorException(exception.code, exception.s);
				exception.code = 0;
				this.presentationClient.Command (exception, "code");
				while (this.presentationClient.Query (exception, "code") > 0)
					Thread.Sleep(100);
				throw ex;
			}
			else
				return status;
			}

		/// <summary>
		/// Reads the exception record and, if a code is set, writes 0 back and pauses 100 ms.
		/// </summary>
		protected void ClearException()
		{
			EXCEPTION exception = new EXCEPTION();
			while (this.CheckError (this.presentationClient.Query (exception, "code", "s")) > 0)
				Thread.Sleep(100);
			if(exception.code != 0)
			{
				exception.code = 0;
				this.CheckError(this.presentationClient.Command(exception, "code"));
				Thread.Sleep(100);
			}
		}
	}
}
