/*
 * Builds the footer strip of the main screen: a skinned panel with a Home button on the left and,
 * in one shared spot at the right edge, a Door button and a Stop button, only one of which is
 * shown at a time. A status display sits beside the panel. Home and Door act through the UIManager
 * singleton. Stop asks for confirmation in UIManager's shared dialog and, on Yes, stops and
 * interrupts the instrument; it refuses while the instrument is calibrating.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Modulus
{
	public class Footer
	{
		/// <summary>
		/// StatusLeft places the status display in the parent and guideBtnLeftX places Home inside
		/// the skin panel. Home is buttonWidth wide, and Door and Stop are placed buttonWidth from
		/// the panel's right edge.
		/// </summary>
		private const int StatusLeft = 136;
		private const int buttonWidth = 82;
		private const int guideBtnLeftX = 0;
		private const int doorBtnLeftX = 555;

		UIControls.SkinPanel skinPanel;
		StatusDisplay statusDisplay;
		Control parent;
		UIControls.TouchButton cmdGuide;
        UIControls.PlainButton cmdDoor;
        UIControls.PlainButton cmdStop;

        public bool HideCompleteStatus
        {
            set
            {
                statusDisplay.HideComplete = value;
            }
        }

		/// <summary>
		/// The skin panel must exist before any button is made, because CreateButton reads its
		/// height and the Door and Stop buttons read its width. The closing ShowStopButton(false)
		/// makes the footer start with Door showing and Stop hidden.
		/// </summary>
		public Footer(Control parent, int left, int top)
		{
			this.parent = parent;
			statusDisplay = new StatusDisplay(parent, "Status.png", "Status.png");
			statusDisplay.Location = new Point(Footer.StatusLeft, top);

			skinPanel = new UIControls.SkinPanel(parent, "FooterNormal.png", "FooterDown.png");
			skinPanel.Location = new Point(left, top);

			cmdGuide = CreateButton("Home", buttonWidth);
			cmdGuide.Location = new Point(Footer.guideBtnLeftX, 0);
			cmdGuide.Action += new EventHandler(cmdGuide_Action);

            CreateDoorButton();

            CreateStopButton();

            ShowStopButton(false);

		}

		private UIControls.TouchButton CreateButton(string label, int width)
		{
			UIControls.TouchButton tb = new UIControls.TouchButton();
			tb.Activation = UIControls.TouchButton.ActivationState.OnPress;
			tb.Momentary = true;
			tb.Size = new Size(width, this.skinPanel.Height);
			tb.Text = label;
			tb.SetFont(new Font("Tahoma", 12, FontStyle.Bold));
			tb.CenterLabelHoriz = true;
			tb.CenterLabelVert = false;
			tb.LabelLocation = new Point(0, 53);
			// Drawing is handed to the skin panel's TouchButton_Draw handler.
			tb.Draw += new EventHandler(skinPanel.TouchButton_Draw);
            this.skinPanel.Controls.Add(tb);
			return tb;
		}

        private void CreateDoorButton()
        {
            // The button sits flush with the panel's right edge; for example, a 640-pixel panel
            // puts it at x = 640 - 82 = 558. Stop uses the same point, so the two buttons overlap.
            Point p = new Point(skinPanel.Width - buttonWidth, 0);
            cmdDoor = new UIControls.PlainButton(p, "DoorBtnNormal.png", "DoorBtnDown.png", "Door", new EventHandler(cmdDoor_Action));
            cmdDoor.DownTextColor = Color.Black;
            cmdDoor.SetFont(new Font("Tahoma", 12, FontStyle.Bold));
            cmdDoor.CenterLabelHoriz = true;
            cmdDoor.CenterLabelVert = false;
            cmdDoor.LabelLocation = new Point(0, 53);
            skinPanel.Controls.Add(cmdDoor);
            cmdDoor.BringToFront();
        }

        private void CreateStopButton()
        {
            Point p = new Point(skinPanel.Width - buttonWidth, 0);
            cmdStop = new UIControls.PlainButton(p, "StopBtnNormal.png", "StopBtnDown.png", "Stop", new EventHandler(cmdStop_Action));
            cmdStop.DownTextColor = Color.Black;
            cmdStop.SetFont(new Font("Tahoma", 12, FontStyle.Bold));
            cmdStop.CenterLabelHoriz = true;
            cmdStop.CenterLabelVert = false;
            cmdStop.LabelLocation = new Point(0, 53);
            skinPanel.Controls.Add(cmdStop);
            cmdStop.BringToFront();
        }

        /// <summary>
        /// Door and Stop share one spot, so exactly one is visible after each call: true shows Stop
        /// and false shows Door.
        /// </summary>
        public void ShowStopButton(bool showStop)
        {
            cmdStop.Visible = showStop;
            cmdDoor.Visible = (!showStop);
        }

        
		private void cmdGuide_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			ui.ShowGuide(true);
		}


        private void cmdDoor_Action(object sender, EventArgs e)
        {
            UIManager ui = UIManager.Instance();
            ui.OpenCloseDoor();
        }

        private void cmdStop_Action(object sender, EventArgs e)
        {
            UIManager ui = UIManager.Instance();

            // Stopping is refused while calibrating: a busy message is shown and no confirmation
            // is asked.
            if (Instrument.CurrentStatus.IsCalibrating)
            {
                ui.MessageDialog("Instrument Busy",
                    "Please wait. Application can not be stopped during calibration.", MessageBoxIcon.Hand);
                return;
            }

            // The dialog is shared through UIManager, so one already on screen is force-closed and
            // restyled before the new question appears, with cmdConfirmStop_Action as the answer
            // handler.
            UIControls.Dialog dlg = ui.Dialog;
            if (dlg.Visible)
                dlg.ForceClose();

       
            dlg.Modal = true;
            dlg.MessageIcon = System.Windows.Forms.MessageBoxIcon.Asterisk;
            dlg.MessageFont = new Font("Tahoma", 16, FontStyle.Regular);
            dlg.MessageLabel.BackColor = Color.FromArgb(224, 228, 226);
            dlg.MessageLabel.ForeColor = Color.Black;

            dlg.Show("Abort", "Stop the operation in progress?", 
                UIControls.DialogButtons.YesNo, 
                new EventHandler(cmdConfirmStop_Action));
        }

        private void cmdConfirmStop_Action(object sender, EventArgs e)
        {
            UIManager ui = UIManager.Instance();
            UIControls.Dialog dlg = ui.Dialog;

            // Only Yes acts, stopping the instrument first and then interrupting it. No, Cancel or
            // any other result leaves it running.
            switch(dlg.DialogResult)
            {
                case DialogResult.Yes:

                    Instrument.StopAction();
                    Instrument.InterruptAction(true);
                    break;

                case DialogResult.Cancel:
                    break;
            }
        }
	}
}
