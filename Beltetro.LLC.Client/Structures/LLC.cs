/*
 * Controller assembly identity record. It holds 12-character part and serial numbers, and
 * 8-character IDs and revisions for the FPGA bitstream, firmware and NVRAM map. These are followed
 * by 16-bit fields for mode, baud rate, checksum and NVRAM update, and a status.
 */
namespace Beltetro.LLC.Structures
{

	public class LLC
	{
		/// <summary>
		/// With no using directive, the SerialProtocol prefix resolves through the enclosing
		/// Beltetro namespace to Beltetro.SerialProtocol.
		/// </summary>
		[SerialProtocol.DescriptionAttribute("Assembly part number")]
		[SerialProtocol.MaxLengthAttribute(12)]
		public System.String pn;
		[SerialProtocol.DescriptionAttribute("LLC assembly serial number")]
		[SerialProtocol.MaxLengthAttribute(12)]
		public System.String sn;
		[SerialProtocol.DescriptionAttribute("FPGA bitstream ID")]
		[SerialProtocol.MaxLengthAttribute(8)]
		public System.String fp_id;
		[SerialProtocol.DescriptionAttribute("FPGA bitstream revision")]
		[SerialProtocol.MaxLengthAttribute(8)]
		public System.String fp_rev;
		[SerialProtocol.DescriptionAttribute("Firmware ID")]
		[SerialProtocol.MaxLengthAttribute(8)]
		public System.String fw_id;
		[SerialProtocol.DescriptionAttribute("FW revision")]
		[SerialProtocol.MaxLengthAttribute(8)]
		public System.String fw_rev;
		[SerialProtocol.DescriptionAttribute("NVRAM map revision")]
		[SerialProtocol.MaxLengthAttribute(8)]
		public System.String nv_rev;
		[SerialProtocol.DescriptionAttribute("Mode of operation: reserved; fixture; user; loader")]
		public System.Int16 mode;
		[SerialProtocol.DescriptionAttribute("Baud rate")]
		public System.Int16 brate;
		[SerialProtocol.DescriptionAttribute("Checksum: 0 - no checksum; 1 - 16 bit CRC")]
		public System.Int16 cs;
		[SerialProtocol.DescriptionAttribute("NVRAM update bit (-1 init; 1 update")]
		public System.Int16 nv;
		[SerialProtocol.DescriptionAttribute("status")]
		public System.Int16 sts;
	}
}
