/*
 * Schedules the repeat readings of a multi-run protocol with a one-shot System.Threading.Timer
 * that rearms itself. Initialize records the protocol and the result filename, and arms the timer
 * for RunPeriod seconds only when RunCount is above 1.
 */
#region Using directives

using System;
using System.Threading;

#endregion

namespace Modulus
{
	internal class InstrumentRun
	{
		private Timer		periodTimer = null;
		private Protocol	runningProtocol;
		private string		filename;
        private int         runIndex = 2;

		internal string GetFileName
		{
			get
			{
				return filename;
			}
		}

        internal bool RepeatRun
        {
            get
            {
                return (periodTimer != null);
            }
        }

		internal int RepeatRunCount
		{
			get
			{
				return runningProtocol.RunCount;
			}
		}

		internal int RepeatRunIndex
		{
			get
			{
				return this.runIndex;
			}
			set
			{
				this.runIndex = value;
			}
		}

		internal void Initialize(Protocol protocol)
		{
			this.runningProtocol	= protocol;
			this.runIndex			= 2;
			this.filename			= Instrument.BuildResultFilename(protocol);

			if( runningProtocol.RunCount > 1 )
			{
				periodTimer = new Timer(new TimerCallback(onRunPeriod), null, runningProtocol.RunPeriod * 1000, -1);
			}
			else
			{
				Stoptimer();
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. While Running, it checks again a second later; in
		/// StartingRun, it clears the injector flags, starts a read and rearms; in any other state
		/// it stops. With RunCount 3 the index goes 2, then 3, then 4, which exceeds 3 and stops,
		/// so two reads start here.
		/// </summary>
		private void onRunPeriod(Object state)
		{
			if( Instrument.Status.RunState == RunState.Running)
			{
				periodTimer.Change(1000, -1);
			}
			else if (Instrument.Status.RunState != RunState.StartingRun )
			{
				Stoptimer();
			}
			else
			{
				// clear any inject flags, subsequent runs are only readings
				runningProtocol.SetInject(InjectorID.Left, false);
				runningProtocol.SetInject(InjectorID.Right, false);

				Instrument.StartRead();
				runIndex++;
				if( runIndex > runningProtocol.RunCount)
				{
					Stoptimer();
				}
				else
				{
					periodTimer.Change(runningProtocol.RunPeriod * 1000, -1);
				}
			}
		}
		private void Stoptimer()
		{
			if( periodTimer != null)
			{
				periodTimer.Dispose();
				periodTimer = null;
			}
		}
	}
}
