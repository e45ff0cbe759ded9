/*
 * Identification record with PLD signature, silicon ID, part number and serial number strings,
 * plus a status. Unlike the other HD_ records in this namespace, its serial number is limited to
 * 12 characters rather than 16.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class HD_LPD
    {
        [DescriptionAttribute("PLD signature"), MaxLengthAttribute(8)]
        public string pld;
        [MaxLengthAttribute(0x10), DescriptionAttribute("Silicon ID")]
        public string sid;
        [MaxLengthAttribute(12), DescriptionAttribute("Part number")]
        public string pn;
        [DescriptionAttribute("Serial number"), MaxLengthAttribute(12)]
        public string sn;
        [DescriptionAttribute("Status")]
        public short sts;
    }
}
