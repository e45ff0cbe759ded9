/*
 * Full-screen, borderless 640×480 form that blocks the touch screen while a PC drives the
 * instrument. ShowScreen shows it modally, and the only way out is its single button, which closes
 * the form so that ShowDialog returns to the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Screen shown while a PC controls the instrument; its button returns control to the touch screen.
	/// </summary>
	public class ExternalDialog : Form
	{
		public ExternalDialog()
		{
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;
			BackColor = Guide.WizBackColor;
			Location = new Point(0, 0);
			ClientSize = new Size(640, 480);
			Text = "External PC Control";

			TouchLabel message = new TouchLabel();
			message.Font = Guide.BannerFont;
			message.TextAlign = ContentAlignment.MiddleCenter;
			message.Location = new Point(40, 120);
			message.Size = new Size(560, 120);
			message.Text = "The instrument is controlled by an external PC.";
			Controls.Add(message);

			PlainButton cmdReturn = new PlainButton(new Point(245, 300), "BodyBtnLongNormal.png", "BodyBtnLongDown.png", "Touch Screen Control", new EventHandler(cmdReturn_Action));
			Controls.Add(cmdReturn);
		}

		public void ShowScreen()
		{
			// Blocks until cmdReturn_Action closes the form.
			ShowDialog();
		}

		private void cmdReturn_Action(object sender, EventArgs e)
		{
			Close();
		}
	}
}
