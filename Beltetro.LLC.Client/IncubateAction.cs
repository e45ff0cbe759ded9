using System;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Represents the commands needed to perform an incubate operation
	/// on an instrument.
	/// </summary>
	internal class IncubateAction : LLCAction
	{
		#region Private Members

		private int incubationTime;
		private TimeElapsedCallback timerCallback;
	
		#endregion Private Members

		#region Constructor

		public IncubateAction(int incubateTime, TimeElapsedCallback timerCallback)
		{
			incubationTime = incubateTime;
			this.timerCallback = timerCallback;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Perform the given operation.
		/// </summary>
		protected override void Execute()
		{
            MoveToPos(Beltetro.LLC.Structures.PlateTargets.Heater, 0, 0);

			// Added Sleep to fix case 4367: 500HE Error message instability
			System.Threading.Thread.Sleep(100);

			// incubationTime is in seconds, e.g. 90 gives a 90000 ms deadline on the wall clock.
			DateTime end = DateTime.Now + TimeSpan.FromMilliseconds(incubationTime * 1000);

			int query = 0;
			long totalWait = 0;
			while (DateTime.Now < end && !IsAborted)
			{
				// Query status every second.
				int wait = 1000;
				CheckStatus(query);
				System.Threading.Thread.Sleep(wait);
				totalWait += wait;
				// The callback gets the cumulative milliseconds slept, in steps of 1000, so the
				// last value can pass the deadline by up to a second.
				if (timerCallback != null) timerCallback.Invoke(totalWait);
			}
            // Abort is seen only between one-second sleeps, so stopping can lag by up to a second.
            if (IsAborted == true)
            {
                throw new InstrumentAbortException();
            }

		}

        #endregion Public Methods
    }
}
