/*
 * Snapshot of motion limits and sensors as 16-bit values: the plate's maximum X coordinate, the X
 * and Y home sensors, the Y-axis door and plate-detection sensors, the door sensor, and a status.
 */
namespace Beltetro.LLC.Structures
{
    using Beltetro.SerialProtocol;

    public class OINT
    {
        [DescriptionAttribute("The maximum X coordinate of the plate")]
        public short x_limit;
        [DescriptionAttribute("X-axis home sensor")]
        public short x_home;
        [DescriptionAttribute("Y-axis home sensor")]
        public short y_home;
        [DescriptionAttribute("Y-axis open door position sensor")]
        public short y_door;
        [DescriptionAttribute("Y-axis plate detection sensor")]
        public short y_plate;
        [DescriptionAttribute("Door sensor")]
        public short door_closed;
        [DescriptionAttribute("Status")]
        public short sts;
    }
}
