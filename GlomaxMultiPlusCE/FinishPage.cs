/*
 * Final wizard page that shows the protocol's label in an editable name field and exposes what the
 * user typed through ProtocolName. The field is filled from the protocol when the page activates;
 * when the page is left, any pending keypad edit is committed.
 */
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Last run setup page: the name the new protocol is saved under
	/// </summary>
	public class FinishPage : RadioWizPage
	{
		private KeySettingControl cmdName;

		public FinishPage(Control parent, string title, string nameLabel) : base(parent, title)
		{
			TouchLabel label = new TouchLabel();
			label.Location = new Point(20, 200);
			label.Size = new Size(400, 25);
			label.Font = Guide.MediumFont;
			label.Text = nameLabel;
			Controls.Add(label);
			// Brought to the front so the label sits above the controls the base page already
			// placed.
			label.BringToFront();

			cmdName = new KeySettingControl(Guide.GuideKeyPad, new Point(20, 230), "", "");
			cmdName.UseBackColor = true;
			cmdName.BackColor = Guide.WizBackColor;
			Controls.Add(cmdName);
			cmdName.BringToFront();
		}

		public string ProtocolName
		{
			// Returns the field's text only; nothing on this page writes the name back into the
			// protocol.
			get { return cmdName.Text; }
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
					cmdName.Text = RunWizard.Protocol.Label;
				else if (Guide.GuideKeyPad.Visible)
					cmdName.EditComplete();
			}
		}
	}
}
