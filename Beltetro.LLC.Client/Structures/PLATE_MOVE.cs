/*
 * Plate movement request. MoveToPos fills only code, row and col and sends just those three names
 * in its command. The speed and stall-detect fields are therefore not part of that move command.
 */
using System;
using Beltetro.SerialProtocol;

namespace Beltetro.LLC.Structures
{
	public class PLATE_MOVE
	{
		[DescriptionAttribute("the target position code - see PlateTargets")]
			public System.Int16 code;
		[DescriptionAttribute("column index; required for some codes")]
			public System.Int32 col;
		[DescriptionAttribute("row index; required for some codes")]
			public System.Int32 row;
		[DescriptionAttribute("axis speed in steps/s, Shaker cycle period in millisec for shaker movement")]
			public System.Int32 vx;
		[DescriptionAttribute("axis speed in steps/s")]
			public System.Int32 vy;
		[DescriptionAttribute("the stall detect and the stepper current parameters")]
			public System.Int32 af;
		[DescriptionAttribute("status")]
			public System.Int16 sts;
	}
}
