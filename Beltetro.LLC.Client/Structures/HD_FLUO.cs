/*
 * Identification record covering both a head and a filter. Each has a signature, a part number and
 * a serial number string, with maximum lengths of 8, 12 and 16 characters. The record ends with a
 * status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class HD_FLUO
    {
        [MaxLengthAttribute(8), DescriptionAttribute("PLD signature")]
        public string pld;
        [MaxLengthAttribute(12), DescriptionAttribute("head part number")]
        public string hpn;
        [DescriptionAttribute("head serial number"), MaxLengthAttribute(0x10)]
        public string hsn;
        [DescriptionAttribute("filter signature"), MaxLengthAttribute(8)]
        public string fsg;
        [DescriptionAttribute("filter part number"), MaxLengthAttribute(12)]
        public string fpn;
        [DescriptionAttribute("filter serial number"), MaxLengthAttribute(0x10)]
        public string fsn;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
