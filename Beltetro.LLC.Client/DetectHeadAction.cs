using System;
using System.Threading;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Detect the installed head (or optic) if possible. Automatically adjusts the 
    /// information used in the LLC.
    /// </summary>
    internal class DetectHeadAction : LLCAction
    {
        #region Member Variables

        private object headParams = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="headType">The name of a supported head or optic.</param>
        public DetectHeadAction(string headType)
        {
            Type instrumType = typeof(Beltetro.LLC.Structures.INSTRUM);
            // Swaps the class name in INSTRUM's full name, so "HD_FLUO" gives
            // "Beltetro.LLC.Structures.HD_FLUO". The match is case-sensitive.
            string typeName = instrumType.FullName.Replace(instrumType.Name, headType);

            // CreateInstance returns null when no such type exists in that assembly; Execute then
            // does nothing.
            headParams = instrumType.Assembly.CreateInstance(typeName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The object that controls the detected head's parameters
        /// </summary>
        public object HeadParams
        {
            get { return headParams; }
        }
        #endregion

        #region Protected Functions

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void Execute()
        {
            if (headParams == null)
            {
                // Nothing to do
                return;
            }

            // Only the pass/fail flag error leaves this method; any other instrument error clears
            // headParams, so the caller gets null.
            try
            {
                // A type created above but not listed here is returned without any query.
                if (headParams.GetType() == typeof(Structures.HD_FLUO))
                {
                    FluoQuery();
                }
                else if (headParams.GetType() == typeof(Structures.HD_LPMT))
                {
                    CheckStatus(presentationClient.Query(headParams, "pn", "sn"));
                }
                else if (headParams.GetType() == typeof(Structures.HD_ABSB))
                {
                    CheckStatus(presentationClient.Query(headParams, "pn", "sn"));
                }
            }
            catch (InstrumentErrorException iexc)
            {
                // error code 13 means the comms flag was cleared before last transaction.
                if (iexc.ErrorCode == (short)InstrumentErrorEnum.UnexpectedPassFailFlag)
                {
                    // rethrow the exception
                    throw;
                }

                // In case of no ReadPassFail detection we just leave as if no 
                // head controller is detected and there will be no flag file 
                // sent with the results
                headParams = null;
            }
        }

        /// <summary>
        /// When a FLUO is detected, we do a special query.
        /// </summary>
        /// <exception cref="InstrumentAbortException">
        /// Thrown when an instrument abort exception error occurs.
        /// </exception>
        /// <seealso cref="T:Beltetro.LLC.Client.InstrumentAbortException"/>
        protected void FluoQuery()
        {
            Beltetro.LLC.Structures.OPMODE opmode = new Structures.OPMODE();
            opmode.prot = "PROT_FLUO";
            opmode.go = 2;
            try
            {
                // In firmware version 3.3.x these two commands could be merged into
                // one command with query mode on "hpn,hsn,fpn,fsn". However firmware
                // version 3.2.x has a bug that nukes whatever is in fpn in such a situation.
                CheckStatus(presentationClient.Query(headParams, "hpn", "hsn"));
                CheckStatus(presentationClient.Command(opmode, "prot", "go"));

                // The filter query waits until the status of the go query is no longer positive.
                while (CheckStatus(presentationClient.Query(opmode, "go")) > 0) 
                { 
                    System.Threading.Thread.Sleep(100); 
                }

                CheckStatus(presentationClient.Query(headParams, "fpn", "fsn", "fsg"));
            }
            catch (InstrumentErrorException iexc)
            {
                // fsg is marked "NOFILTER"; fpn and fsn keep whatever they held before the failed
                // query.
                if (iexc.ErrorCode == (short)InstrumentErrorEnum.NoFilterSlider)
                {
                    // No filter slider (EM or no filters)
                    ((Beltetro.LLC.Structures.HD_FLUO)headParams).fsg = "NOFILTER";
                }
                else
                {
                    throw;
                }
            }
            catch (InstrumentAbortException)
            {
                // go = -1 is sent before rethrowing; its status is not checked, so the original
                // abort exception is the one that propagates.
                opmode.go = -1;
                presentationClient.Command(opmode, "go");
                throw;
            }
        }
        #endregion
    }
}
