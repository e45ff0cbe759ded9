/*
 * Instrument-wide record: part and serial numbers of 12 characters each, and a head signature of
 * up to 16 characters with its index. It also holds 16-bit values for pump configuration, plate
 * presence and sleep mode, followed by a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class INSTRUM
    {
        [DescriptionAttribute("Instrument Part Number (P/N)"), MaxLengthAttribute(12)]
        public string pn;
        [MaxLengthAttribute(12), DescriptionAttribute("Instrument Serial Number (S/N)")]
        public string sn;
        [MaxLengthAttribute(0x10), DescriptionAttribute("Head signature")]
        public string head;
        [DescriptionAttribute("Pump configuration: -1=error,0=none,1=left,2=right,3=both")]
        public short pump;
        [DescriptionAttribute("Head index")]
        public short hix;
        [DescriptionAttribute("Plate presence bit")]
        public short plate;
        [DescriptionAttribute("Sleep mode bit")]
        public short sleep;
        [DescriptionAttribute("Instrument status")]
        public short sts;
    }
}
