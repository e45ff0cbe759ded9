namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Protocol parameters: integrator time in milliseconds and selection codes for two filters,
    /// with a status. ToString returns the fixed type name whatever the field values.
    /// </summary>
    public class PROT_ABSB
    {
        [DescriptionAttribute("integrator time (ms)")]
        public short ti;
        [DescriptionAttribute("selection code for filter 1")]
        public short flt1;
        [DescriptionAttribute("selection code for filter 2")]
        public short flt2;
        [DescriptionAttribute("status")]
        public short sts;

        public override string ToString()
        {
            return "PROT_ABSB";
        }
    }
}
