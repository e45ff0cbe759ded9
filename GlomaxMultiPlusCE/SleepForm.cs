using System;
using System.Drawing;
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Dark screen shown after the inactivity time; a touch ends the sleep mode.
	/// </summary>
	public class SleepForm : Form
	{
		public SleepForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;
			BackColor = Color.Black;
			Location = new Point(0, 0);
			// The black form starts at the origin and covers 640 by 480. Any touch on it ends
			// sleep mode.
			ClientSize = new Size(640, 480);
			Text = "Sleep";
			MouseDown += new MouseEventHandler(SleepForm_MouseDown);
			CreateHandle();		// the sleep timer shows this form from its own thread
		}

		private void SleepForm_MouseDown(object sender, MouseEventArgs e)
		{
			UIControls.Sleep.EndSleepMode();
		}
	}
}
