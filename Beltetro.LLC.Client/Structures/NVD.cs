/*
 * Control record whose irw field selects initialize (-1), read (0) or write (1), returned with a
 * status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class NVD
    {
        [DescriptionAttribute("Initialize/Read/Write bit; (-1) Initialize; (0) Read; (1) Write")]
        public short irw;
        [DescriptionAttribute("Status")]
        public short sts;
    }
}
