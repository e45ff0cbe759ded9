/*
 * Plate position as 32-bit column and row step counts from home, plus a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class PLATE_COORD
    {
        [DescriptionAttribute("column steps from Home")]
        public int col;
        [DescriptionAttribute("row steps from Home")]
        public int row;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
