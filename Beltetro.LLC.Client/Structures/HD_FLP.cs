/*
 * Head identification record with the same shape as HD_ABSB: a 12-character part number, a
 * 16-character serial number, and a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class HD_FLP
    {
        [DescriptionAttribute("head part number"), MaxLengthAttribute(12)]
        public string pn;
        [DescriptionAttribute("head serial number"), MaxLengthAttribute(0x10)]
        public string sn;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
