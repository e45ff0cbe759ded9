/*
 * Numeric codes shared with the controller: plate targets, PMT mode, luminometer integration mode
 * and error codes. The values are used as written, so changing one changes what the instrument
 * receives or how its reply is read.
 */
namespace Beltetro.LLC.Structures
{
	/// <summary>
	/// Int-backed, with values that are neither sequential nor ordered, so each one must be kept
	/// exactly as written.
	/// </summary>
	public enum PlateTargets
	{
		None	= 0x0280,
		Home	= 0x0281,
		Reference = 0x0002,
		ReferenceAbs = 0x0003,
		ReferenceFluo = 0x0004,
		Door	= 0x0085,
		Steps	= 0x0286,
		StepsBacklash	= 0x0207,
		Injector = 0x0108,
		Fluo	= 0x0509,
		LPD		= 0x010a,
		LPMT    = 0x110b,
		Abs		= 0x090c,
		ShakerOrb = 0x004d,
		ShakerOrb2 = 0x004e,
		ShakerLinX = 0x004f,
		ShakerLinY = 0x0050,
		Heater = 0x0011,
        ReferenceLumi = 0x12,
	}
    
	public enum PMT : short
	{
		Activate		= 0x0020,
		Deactivate		= 0x0000,
	}
    
	public enum LumiIntegrationMode : short
	{
		CountFirst			= 0x0000,
		CurrentFirst		= 0x0001,
		CurrentOnly			= 0x0002,
		CountOnly			= 0x0003,
	}
	
	/// <summary>
	/// Codes run without gaps from 0 to 0x17. InstrumentErrorException.Message casts its int code
	/// to this type, so a new member needs a case there or it gets the generic text.
	/// </summary>
	public enum EXCEPTION_CODES : short
	{
		NONE				= 0x0000,
		BREAK_ON_CMD		= 0x0001,
		HD_SPI_FAILURE			= 0x0002,
		HD_ABSB_IGR_NEG			= 0x0003,
		RESULT_BUF_OVFL			= 0x0004,
		SID_ABSENT			= 0x0005,
		HD_FLUO_IGR_NEG			= 0x0006,
		PUMP_STATUS			= 0x0007,
		PUMP_COMM_TO		= 0x0008,
		PUMP_ACTN_TO		= 0x0009,
		STM_STALL_X			= 0x000a,
		STM_STALL_Y			= 0x000b,
		STM_COORD			= 0x000c,
		DOOR_OPEN			= 0x000d,
		REQ_TIMEOUT			= 0x000e,
		POS_LOSS			= 0x000f,
		PMTM_PROT			= 0x0010,
		PMTM_DOOR			= 0x0011,
		PMT_IGR_NEG			= 0x0012,
		HD_FLP_IGR_NEG			= 0x0013,
		EXT_I2C             = 0x0014,
        HD_MFP_IGR_NEG      = 0x0015,
        LLC_HEAP            = 0x0016,
        ABSB_POS_ERR        = 0x0017,
	}
}
