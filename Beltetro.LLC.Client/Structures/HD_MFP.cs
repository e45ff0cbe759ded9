namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Head record like HD_LPMT, but it carries only the pulse pair resolution and the count-mode
    /// high voltage, with no current-mode voltage or stitch coefficient.
    /// </summary>
    public class HD_MFP
    {
        [DescriptionAttribute("head part number"), MaxLengthAttribute(12)]
        public string pn;
        [MaxLengthAttribute(0x10), DescriptionAttribute("head serial number")]
        public string sn;
        [DescriptionAttribute("Pulse Pair Resolution time(ns)")]
        public short ppr;
        [DescriptionAttribute("PMT count mode high voltage (V)")]
        public short hvc;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
