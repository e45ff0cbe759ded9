namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Protocol parameters for a measurement with two injection steps, each a volume in microlitres
    /// followed by a delay in milliseconds. It also holds integrator time, light cycles and kinetic
    /// measurements per well. In engineering mode each measurement returns 4*nlc results, so nlc=5
    /// gives 20.
    /// </summary>
    public class PROT_FLUO
    {
        [DescriptionAttribute("integrator time 0  (ms)")]
        public short ti;
        [DescriptionAttribute("injection volume 1 (ul)")]
        public short vj1;
        [DescriptionAttribute("delay 1 (ms)")]
        public short td1;
        [DescriptionAttribute("injection volume 2 (ul)")]
        public short vj2;
        [DescriptionAttribute("delay 2 (ms)")]
        public short td2;
        [DescriptionAttribute("number of light cycles per measurement")]
        public short nlc;
        [DescriptionAttribute("number of kinetic measurements per well")]
        public short nk;
        [DescriptionAttribute("engineering mode - returns 4*nlc results per measurement")]
        public short em;
        [DescriptionAttribute("status")]
        public short sts;

        public override string ToString()
        {
            return "PROT_FLUO";
        }
    }
}
