using System;
using System.Windows.Forms;
using UIControls;
using log4net;
using log4net.Config;

namespace Modulus
{
    /// <summary>
    /// Generic timer class to report detailed cycle counts for any arbitrary process
    /// uses TickCount in 1 Ms increments
    /// </summary>
    class PerformanceTimer
    {
        /// <summary>
        /// items for time tracking
        /// </summary>
        private static int startCount = 0;
        private static string startNote = "Start";

        public PerformanceTimer()
        {
        }

        /// <summary>
        /// start the timer running to measure intervals...
        /// </summary>
        /// <param name="note"></param>
        public static void StartTimer(string note)
        {
            startNote = note;
            // Start state is static, so only one interval is timed at a time. A second StartTimer
            // overwrites the first.
            startCount = Environment.TickCount;
            ILog logger = LogManager.GetLogger(typeof(Instrument));
            logger.Info(string.Format("Timer start: {0} : {1}", startCount.ToString(), note));
        }

        /// <summary>
        /// stop the timer and log the interval
        /// </summary>
        /// <param name="note"></param>
        public static void SaveInterval(string note)
        {
            int stopCount = 0;
            stopCount = Environment.TickCount;
            // Int subtraction wraps with TickCount, so the difference stays correct for intervals
            // under about 24.8 days.
            int deltaTicks = stopCount - startCount;
            ILog logger = LogManager.GetLogger(typeof(Instrument));
            logger.Info(string.Format("Timer Interval: {0}", deltaTicks.ToString()));            
        }
    }
}
