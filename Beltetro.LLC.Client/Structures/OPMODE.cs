/*
 * Protocol control record. MoveToPos writes prot and go=1 to run PLATE_MOVE, polls go while it is
 * positive, and writes go=-1 on abort.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class OPMODE
    {
        [MaxLengthAttribute(0x10), DescriptionAttribute("protocol signature")]
        public string prot;
        [MaxLengthAttribute(384), DescriptionAttribute("Plate map (for 6/12/24/48/96/384 wells)")]
        public string pmap;
        [DescriptionAttribute("Controls execution: start: go=1, break: go=-1")]
        public short go;
        [DescriptionAttribute("Status")]
        public short sts;
    }
}
