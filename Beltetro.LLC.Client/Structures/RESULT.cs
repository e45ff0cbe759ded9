namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Single measurement result with a sequence index, a float value and a status; MoveToPos polls
    /// its r field for motion diagnostics.
    /// </summary>
    public class RESULT
    {
        [DescriptionAttribute("sequence index")]
        public int si;
        [DescriptionAttribute("measurement result")]
        public float r;
        [DescriptionAttribute("status")]
        public short sts;
    }
}
