/*
 * Pad that shows one button per string, laid side by side across its skin. Pressing a button sends
 * that button's index to the owning setting control and then ends the edit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	public class EnumPad : EditPad
	{
		const int buttonWidth = 55;
		const int btnLeftX = 9;

		TouchButton[] cmdEnums;

		public EnumPad(string normalArt, string downArt)
		{
			base.Initialize(normalArt, downArt, false);
		}

		public EnumPad():this("EnumPadNormal.png","EnumPadDown.png") 
		{}

    public void CreateButtons(string[] enumArray)
    {
      // Calling this again makes a new array, but buttons added earlier stay on the skin panel.
      cmdEnums = new TouchButton[enumArray.GetLength(0)];
      for (int i = 0; i < enumArray.GetLength(0); i++)
      {
        cmdEnums[i] = CreateEnumButton(i);
        cmdEnums[i].Text = enumArray[i];
      }
    }

		private TouchButton CreateEnumButton(int index) 
		{
			TouchButton btn = new TouchButton();

			btn.ButtonIndex = index;
			btn.Activation = TouchButton.ActivationState.OnRelease;
			btn.Momentary = true;
			btn.Size = new Size(buttonWidth, SkinPanel.Height);
			btn.Notify = false;
			// Buttons sit in a row 55 pixels apart, starting 9 pixels in, so index 2 lands at x =
			// 9 + 2*55 = 119.
			btn.Location = new Point(btnLeftX + index * buttonWidth,0); 
			btn.CenterLabelHoriz = true;
			btn.CenterLabelVert = true;
			btn.Draw += new EventHandler(this.SkinPanel.TouchButton_Draw);
			btn.Action += new EventHandler(cmdEnum_Action);
			this.SkinPanel.Controls.Add(btn);
			return(btn);
		}

		private void cmdEnum_Action(object sender, EventArgs e)
		{
			if(base.SettingControl != null)
			{
				// The index goes as the key value with Keys.E. Nothing happens if no setting
				// control is attached.
				base.SettingControl.OnKey(((TouchButton)sender).ButtonIndex, Keys.E, "");
        base.SettingControl.EditComplete();
			} 
		}
	}
}
