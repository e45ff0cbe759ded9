/*
 * Reference positions in motor steps, all 32-bit. It holds an instrument-wide column and row, a
 * separate column and row pair for each of absorbance, fluorescence and luminescence, and a
 * status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class PLATE_REF
    {
        [DescriptionAttribute("Instrument reference column in steps")]
        public int col;
        [DescriptionAttribute("Instrument reference row in steps")]
        public int row;
        [DescriptionAttribute("Absorbance reference column in steps")]
        public int ca;
        [DescriptionAttribute("Absorbance reference row in steps")]
        public int ra;
        [DescriptionAttribute("Flurescence reference column in steps")]
        public int cf;
        [DescriptionAttribute("Flurescence reference row in steps")]
        public int rf;
        [DescriptionAttribute("Luminescence reference column in steps")]
        public int cl;
        [DescriptionAttribute("Luminescence reference row in steps")]
        public int rl;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
