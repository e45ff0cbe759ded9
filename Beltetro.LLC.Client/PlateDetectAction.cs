/*
 * Reads the instrument's plate field and, when it is negative, runs the "PLATE_DET" protocol and
 * reads it again. It then reduces the result to 1 or 0, and the "PlateDetect" setting in
 * "Communications", when present, replaces the detected value. ExecuteDetect can be called
 * directly with an existing presentation client and LLC client, which it stores in the action's
 * fields before using them.
 */
using System.Threading;
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Detects if a plate is loaded and moves the plate deck to a startup position.
    /// </summary>
    internal class PlateDetectAction : LLCAction
    {
        #region Overrides
        protected override void Execute()
        {
            ExecuteDetect(this.presentationClient, this.llcClient);
        }

        /// <summary>
        /// Peform plate detection.
        /// </summary>
        public void ExecuteDetect(Beltetro.SerialProtocol.PresentationClient presentationClient, LLCClient llcClient)
        {
            this.presentationClient = presentationClient;
            this.llcClient = llcClient;
            // Repeats the query every 100 ms while CheckStatus returns a positive value.
            while (CheckStatus(presentationClient.Query(instrum, "plate")) > 0) 
            { 
                System.Threading.Thread.Sleep(100); 
            }
            // Only a negative value starts a detection run; zero or a positive value is used as
            // read.
            if (instrum.plate < 0)
            {
                OPMODE opmode = new OPMODE();
                opmode.prot = "PLATE_DET";
                opmode.go = 1;
                CheckStatus(presentationClient.Command(opmode, "prot", "go"));

                try
                {
                    while (CheckStatus(presentationClient.Query(opmode, "go")) > 0) 
                    { 
                        System.Threading.Thread.Sleep(100); 
                    }

                }
                catch (InstrumentAbortException)
                {
                    // On abort, go = -1 is sent to stop the protocol before the exception is
                    // rethrown; the status of that command is not checked.
                    opmode.go = -1;
                    presentationClient.Command(opmode, "go");
                    throw;
                }

                while (CheckStatus(presentationClient.Query(instrum, "plate")) > 0) 
                { 
                    System.Threading.Thread.Sleep(100); 
                }
            }
            // Example: a reading of 2 gives true and is stored as 1; a stored "PlateDetect"
            // setting of false would turn it into 0.
            bool platePresent = instrum.plate > 0;
            ConfigSettings.Application.Load();
            platePresent = (bool)ConfigSettings.Application.GetValue("Communications", "PlateDetect", platePresent);
            if (platePresent)
            {
                instrum.plate = 1;
            }
            else
            {
                instrum.plate = 0;
            }
        }
        #endregion

        #region Public Functions 
        /// <summary>
        /// The plate detection results
        /// </summary>
        public int PlateStatus
        {
            get { return instrum.plate; }
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// Holds the state that PlateStatus returns.
        /// </summary>
        private INSTRUM instrum = new INSTRUM();
        #endregion
    }
}
