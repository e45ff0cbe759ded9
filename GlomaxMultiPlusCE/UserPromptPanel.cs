/*
 * A fixed-size panel holding one key-pad text setting for the prompt message of the current
 * protocol. Finishing an edit writes the text into UIManager's current protocol, and Update copies
 * a given protocol's prompt back into the control. A mouse press on the panel wakes the display
 * from sleep, or plays a miss sound when the display was not asleep.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

namespace Modulus
{
	public class UserPromptPanel : Control
	{
		const int panelWidth = 520;
		const int panelHeight = 220;
		const int textBtnLeft = 45;
		const int textBtnTop = 90;

		KeyPad keyPad;
		KeySettingControl cmdUserPromptSetting;		

		public UserPromptPanel(Control parent, int left, int top)
		{
			// The panel must join its parent before CreateControls runs, because that method reads
			// Parent.Parent to place the key pad.
			parent.Controls.Add(this);

            Top = top;
            Left = left;
            Size = new Size(panelWidth, panelHeight);

			CreateControls();
            MouseDown += new MouseEventHandler(UserPromptPanel_MouseDown);
        }

		void CreateControls()
		{
			keyPad = new KeyPad();
			keyPad.SetParent(Parent.Parent);
			
			CreateInputTextBox();

		}

        public bool InActive
        {
            set
            {
                cmdUserPromptSetting.InActive = value;
            }
        }

		void CreateInputTextBox()
		{
			cmdUserPromptSetting    = new KeySettingControl(keyPad, new Point(textBtnLeft, textBtnTop), "", "");
			cmdUserPromptSetting.Text = "Enter Message";
			cmdUserPromptSetting.ClosePadOnEdit = true;
            cmdUserPromptSetting.Notify = false;
            Controls.Add(cmdUserPromptSetting);
			cmdUserPromptSetting.EditedAction += new SettingControl.EditedEventHandler(cmdUserPromptSetting_Action);
			cmdUserPromptSetting.BringToFront();
		}


		/// <summary>
		/// The text goes to whichever protocol is current when editing ends, which may not be the
		/// one last passed to Update.
		/// </summary>
		private	void cmdUserPromptSetting_Action(object sender, EventArgs e)
		{
			UIManager uiManager = UIManager.Instance();
			uiManager.CurrentProtocol.PromptText = cmdUserPromptSetting.Text;
		}
		
		public void Update(Protocol protocol)
		{
            cmdUserPromptSetting.Text = protocol.PromptText;
        }


        protected void UserPromptPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // Turn on  LCD if in sleep mode and ignore this "Activate"
            if (!Sleep.EndSleepMode())
            {
                Sounds sounds = new Sounds();
                sounds.Miss();
            }
        }
    }
}
