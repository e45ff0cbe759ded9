/*
 * Setting control that opens a DropPad. The pad passed in must really be a DropPad, or the cast
 * throws.
 */
using System.Windows.Forms;
using System.Drawing;
using UIControls;

namespace UIControls
{
	public class DropSettingControl : SettingControl
	{
		DropPad dropPad;
		public DropSettingControl(EditPad dropPad, Point location):
			base(dropPad, location, "","","DropBtnNormal.png","DropBtnDown.png")
		{
			this.dropPad = (DropPad)dropPad;
			Notify = true;
		}
	}
}
