/*
 * Head identification record with a part number of up to 12 characters, a serial number of up to
 * 16, and a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class HD_ABSB
    {
        [MaxLengthAttribute(12), DescriptionAttribute("head part number")]
        public string pn;
        [MaxLengthAttribute(0x10), DescriptionAttribute("head serial number")]
        public string sn;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
