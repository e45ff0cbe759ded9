/*
 * Plate detection crossing position as a 16-bit value, with a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class PLATE_DET
    {
        [DescriptionAttribute("no-plate crossing position")]
        public short t;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
