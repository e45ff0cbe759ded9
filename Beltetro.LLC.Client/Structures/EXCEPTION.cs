/*
 * Instrument exception record: CheckError reads code and s, then writes code 0 to clear it.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class EXCEPTION
    {
        [DescriptionAttribute("exception code")]
        public short code;
        [MaxLengthAttribute(0x18), DescriptionAttribute("diagnostic string")]
        public string s;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
