using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Reads the status of the instrument's door sensors.
    /// </summary>
    internal class ReadSensorsAction : LLCAction
    {
        #region Member Variables
        private OINT sensorStatus = new OINT();
        #endregion

        #region Overrides
        protected override void Execute()
        {            
            // Polls door_closed and y_door every 100 ms while CheckStatus returns a positive
            // value, with no timeout.
            while (CheckStatus(presentationClient.Query(sensorStatus, "door_closed", "y_door")) > 0)
            { 
                System.Threading.Thread.Sleep(100);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Info on the instrument's read sensors
        /// </summary>
        public Beltetro.LLC.Structures.OINT SensorStatus
        {
            // Returns the instance Execute fills in, not a copy.
            get { return sensorStatus; }
        }
        #endregion
    }
}
