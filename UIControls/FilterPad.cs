/*
 * Builds a radio-button pad listing five optical filter choices, with the first one selected, and
 * places it 40 pixels further left than the base class would.
 */
using System.Drawing;
using System.Windows.Forms;

using Beltetro.DirectIO;

namespace UIControls
{
	public class FilterPad : RadioBtnPad
	{
		public FilterPad() : base()
		{
			Initialize("FilterPad.png", "", true);

			AddRadio("UV  (365 / 410-460)");
			AddRadio("Blue  (490 / 510-570)");
			AddRadio("Green  (525 / 580-640)");
			AddRadio("Red  (625 / 660-720)");
			AddRadio("AFC  (405 / 495-505)");

			ActivateRadio(0);
		}


		protected override void SetLocation(SettingControl setting)
		{
            base.SetLocation(setting);

            Point location = Location;
            // The shift is applied after the base positions the pad against the setting control.
            location.X -= 40;
            Location = location;
		}
	}
}
