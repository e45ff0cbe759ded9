namespace Beltetro.LLC.Structures
{
	using System;
	using Beltetro.SerialProtocol;


	/// <summary>
	/// Head record holding a 12-character part number and a 16-character serial number. It also
	/// carries PMT settings: pulse pair resolution in nanoseconds, a 32-bit count/current stitch
	/// coefficient, and separate high voltages for current and count modes.
	/// </summary>
	public class HD_LPMT
	{
		[MaxLengthAttribute(12)]
		[DescriptionAttribute("part number")]
		public System.String pn;
		[DescriptionAttribute("serial number")]
		[MaxLengthAttribute(16)]
		public System.String sn;
		[DescriptionAttribute("Pulse Pair Resolution time (ns)")]
		public System.Int16 ppr;
		[DescriptionAttribute("count/current stitch coefficient")]
		public System.Int32 stitch;
		[DescriptionAttribute("PMT current mode high voltage (V)")]
		public System.Int16 hvi;
		[DescriptionAttribute("PMT count mode high voltage (V)")]
		public System.Int16 hvc;
		[DescriptionAttribute("status")]
		public System.Int16 sts;
	}
}
