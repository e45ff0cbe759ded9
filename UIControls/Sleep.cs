/*
 * Static inactivity timer. StartTimer arms a timer that raises InactivateEvent after InactiveSpan,
 * 120 minutes by default, and EndSleepMode, called on touches, pushes that deadline back.
 * SleepMode is not changed by this class's own methods.
 */
using System;
using System.Threading;

namespace UIControls
{
	public class Sleep
	{
		private const int sleepIntervalMinutes = 120;
    private static TimeSpan inactiveSpan = new TimeSpan(0, sleepIntervalMinutes, 0);
		private static Timer sleepTimer;

		public static TimeSpan InactiveSpan
		{
			get
			{
				return(Sleep.inactiveSpan);
			}
			set
			{
				Sleep.inactiveSpan = value;
			}
		}

		public static event EventHandler InactivateEvent;
		public static event EventHandler ActivateEvent;

    private static bool sleepMode = false;
		public static bool SleepMode
		{
			get
			{
				return(sleepMode);
			}
			set
			{
				sleepMode = value;
			}
		}

    public static bool EndSleepMode()
    {
      // Returns false until StartTimer has run. After that it restarts the countdown and, when
      // sleep mode is set, raises ActivateEvent and returns true so the touch is not treated as
      // input.
      if (sleepTimer == null) 
        return (false);

      sleepTimer.Change(inactiveSpan, new TimeSpan(-1));
      if (sleepMode) 
      {
        if (ActivateEvent != null)
          ActivateEvent(null, null);
        return (true);
      }
      else
        return (false);
    }

		public static void StartTimer(){
			StartTimer(inactiveSpan);
		}

		public static void StartTimer(TimeSpan setSpan)
		{
			// The given span also becomes the one EndSleepMode uses when it restarts the
			// countdown.
			inactiveSpan = setSpan;

			if(sleepTimer == null)
				sleepTimer = new Timer(new TimerCallback(onSleep), 
					null, inactiveSpan, new TimeSpan(-1));
			else
				sleepTimer.Change(inactiveSpan, new TimeSpan(-1));
		}

		/// <summary>
		/// Runs on a thread-pool thread, not the UI thread.
		/// </summary>
		private static void onSleep(object state)
		{
			if(InactivateEvent != null)
				InactivateEvent(null, null);
		}
	}

} // namespace
