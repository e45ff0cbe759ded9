/*
 * Gives a label a mouse-down handler that ends sleep mode and plays the start-up sound only if
 * EndSleepMode returned false.
 */
using System;
using System.Windows.Forms;

namespace UIControls
{
	public class TouchLabel : Label
	{
		public TouchLabel() : base()
		{
		}

		protected void TouchLabel_MouseDown(Object sender, MouseEventArgs e)
		{
			if (!Sleep.EndSleepMode())
			{
				Sounds sound = new Sounds();
				sound.StartUp();
			}
		}
	}
}
