namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class EXCEPTION
    {
        [DescriptionAttribute("exception code")]
        public short code;
        [DescriptionAttribute("diagnostic string")]
        public string s;
        [MaxLengthAttribute(0x18), DescriptionAttribute("status")]
        public short sts;
    }
}
