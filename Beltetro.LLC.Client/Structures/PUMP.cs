namespace Beltetro.LLC.Structures
{
    using System;
    using Beltetro.SerialProtocol;

    /// <summary>
    /// Pump command: ix picks pump 1, pump 2 or both, and act holds an action string of up to 8
    /// characters. vol is in microlitres, while rate and dr are milliseconds per millilitre, so a
    /// rate of 2000 moves 100 ul in 200 ms.
    /// </summary>
    public class PUMP
    {
        [DescriptionAttribute("Pump index: 1-pump 1; 2-pump 2; 3-both pumps")]
        public short ix;
        [DescriptionAttribute("Action: A-a-D-d-I"), MaxLengthAttribute(8)]
        public string act;
        [DescriptionAttribute("Volume to move in ul")]
        public short vol;
        [DescriptionAttribute("Rate - time in ms to move 1 ml")]
        public short rate;
        [DescriptionAttribute("Dispensing rate - time in ms to inject 1 ml")]
        public short dr;
        [DescriptionAttribute("Status")]
        public short sts;
    }
}
