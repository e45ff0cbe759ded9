/*
 * Exception that carries a numeric instrument error code and an optional string. Its Message maps
 * the code, read as an EXCEPTION_CODES value, to fixed text, and falls back to a generic text for
 * codes it does not list.
 */
using System;
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for InstrumentErrorException.
	/// </summary>
	public class InstrumentErrorException : ApplicationException
	{
        /// <summary>
        /// Raw code as received. It is kept as an int, so values outside the enum are kept too.
        /// </summary>
        private int        errorCode;
        private string     errorString;
        
		/// <summary>
		/// Chains to code 0 and an empty string, so Message reads "Error Cleared".
		/// </summary>
		public InstrumentErrorException() : this(0)
        {
            
        }
		public InstrumentErrorException(int errorCode) : this( errorCode, "" )
        {
            
        }
		public InstrumentErrorException( int errorCode, string errorString )
        {
            this.errorCode = errorCode;
            this.errorString = errorString;
        }
        
        #region - Properties
        
        public int ErrorCode
        {
            get
            {
                return this.errorCode;
            }
        }
		public string ErrorString
        {
            get
            {
                return this.errorString;
            }
        }
        /// <summary>
        /// Built on every read rather than passed to the base constructor. Some codes share text:
        /// both stall codes give "Plate motion stopped", and STM_COORD and POS_LOSS both give
        /// "Plate location misaligned". Callers that must tell these apart should use ErrorCode.
        /// For example, code 13 gives "Door opened", and code 99 from the one-argument constructor
        /// gives "Error code 99, string .".
        /// </summary>
        public override string Message
        {
            get
            {
                string message = String.Empty;
                switch ((EXCEPTION_CODES)errorCode)
                {
                    case EXCEPTION_CODES.NONE         : message = "Error Cleared"; break;
                    case EXCEPTION_CODES.BREAK_ON_CMD : message = "Instrument busy"; break;
                    case EXCEPTION_CODES.HD_SPI_FAILURE : message = "Detection head SPI failure"; break;
                    case EXCEPTION_CODES.HD_ABSB_IGR_NEG : message = "Output below negative limit"; break;
                    case EXCEPTION_CODES.RESULT_BUF_OVFL  : message = "Result buffer overflow"; break;
                    case EXCEPTION_CODES.SID_ABSENT   : message = "Detection head SID failure"; break;
                    case EXCEPTION_CODES.HD_FLUO_IGR_NEG : message = "Output below negative limit"; break;
                    case EXCEPTION_CODES.PUMP_COMM_TO    : message = "Injector command timed out"; break;
                    case EXCEPTION_CODES.PUMP_ACTN_TO    : message = "Injector motion timed out"; break;
                    case EXCEPTION_CODES.STM_STALL_X  : message = "Plate motion stopped"; break;
                    case EXCEPTION_CODES.STM_STALL_Y  : message = "Plate motion stopped"; break;
                    case EXCEPTION_CODES.STM_COORD     : message = "Plate location misaligned"; break;
                    case EXCEPTION_CODES.DOOR_OPEN   : message = "Door opened"; break;
                    case EXCEPTION_CODES.REQ_TIMEOUT : message = "Communication session ended"; break;
                    case EXCEPTION_CODES.POS_LOSS    : message = "Plate location misaligned"; break;
                    case EXCEPTION_CODES.PMTM_PROT : message = "Lumi protocol requested without setting PMT mode"; break;
                    case EXCEPTION_CODES.PMTM_DOOR : message = "The door is open while plate is inside and PMT mode is on"; break;
                    case EXCEPTION_CODES.PMT_IGR_NEG:  message = "PMT head integrator output below negative limit"; break;
                    case EXCEPTION_CODES.HD_FLP_IGR_NEG : message = "FP head integrator output below negative limit"; break;
                    case EXCEPTION_CODES.EXT_I2C : message = "External I2C bus error"; break;
                    case EXCEPTION_CODES.HD_MFP_IGR_NEG : message = "MFP head integrator output below negative limit"; break;
                    case EXCEPTION_CODES.LLC_HEAP : message = "LLC heap overflow"; break;
                    case EXCEPTION_CODES.ABSB_POS_ERR : message = "Absorbance head wheel position error"; break;
                    // PUMP_STATUS leaves the message empty.
                    case EXCEPTION_CODES.PUMP_STATUS : break;
                    // Any code without a case, including codes added to the enum later, ends up
                    // here.
                    default : message = String.Format("Error code {0}, string {1}.", errorCode, this.errorString); break;
                }
                return message;
            }
        }
        
		#endregion
    }
}
