namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Protocol parameters with integrator time, light cycles per measurement and an engineering
    /// mode flag. In engineering mode each measurement returns 6*nlc+3 results, so nlc=2 gives 15.
    /// </summary>
    public class PROT_FLP
    {
        [DescriptionAttribute("integrator time (ms)")]
        public short ti;
        [DescriptionAttribute("number of light cycles per measurement")]
        public short nlc;
        [DescriptionAttribute("engineering mode - returns 6*nlc+3 results per measurement")]
        public short em;
        [DescriptionAttribute("status")]
        public short sts;

        public override string ToString()
        {
            return "PROT_FLP";
        }
    }
}
