/*
 * Base behaviour for pop-up edit pads. Initialize builds the skin, sizes the control to it and can
 * add an OK button. ShowPad then records the SettingControl being edited, shows the pad and places
 * it beside that setting. Enter and the OK button both reach cmdOK_Action, which hands completion
 * to the setting or hides the pad.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	// Summary:
	//     Base class for edit pads (file list & numeric pads).
	public abstract class EditPad : Control
	{
		#region Data

		private const int padGap = 5;
		private const int okBtnSize = 55;
		private const int okBtnGap = 14;

		private SkinPanel skinPanel;
		private PlainButton cmdOK;
		private SettingControl settingControl;

		#endregion Data

		#region Properties

		// Summary:
		//     Get the SettingControl that is currently using edit pad
		protected SettingControl SettingControl
		{
			get { return settingControl; }
		}

		protected SkinPanel SkinPanel
		{
			get { return skinPanel; }
		}

		#endregion Properties

		#region Methods

		public virtual void Initialize(string normalArt, string downArt, bool OKButtonRequired)
		{
			// Size is taken from the skin before CreateOKButton, because that method positions the
			// button from Right and Bottom.
			Visible = false;
			skinPanel = CreateSkin(normalArt, downArt);
			Size = skinPanel.Size;
			if (OKButtonRequired)
				CreateOKButton();
			KeyDown += new KeyEventHandler(EditPad_KeyDown);
		}

		protected void EditPad_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				cmdOK_Action(null, null);
				e.Handled = true;
			}
		}

		protected virtual SkinPanel CreateSkin(string normalArt, string downArt)
		{
			return new SkinPanel(this, normalArt, downArt);
		}

        public void SetParent(Control parent)
        {
            if (this.Parent != null)
            {
                // Detaching from the old parent first keeps the pad in only one Controls
                // collection.
                this.Parent.Controls.Remove(this);
            }

            parent.Controls.Add(this); 
        }
        // Summary:
        //     Show this edit pad for the given edit area setting.
        // Parameters:
        //   setting:
        //		The EditArea setting that is triggering the edit action.
        public virtual void ShowPad(SettingControl setting)
		{
			settingControl = setting;
			ShowPad();
		}
		public virtual void ShowPad()
		{
			this.BringToFront();
			Visible = true;
			SetLocation(settingControl);
			Focus();
		}
		public virtual void Close()
		{
			Visible = false;
		}

		private void CreateOKButton()
		{
			// Example: a 300 by 200 pad at the origin puts the 55-pixel button at (231, 131), 14
			// pixels in from the right and bottom edges.
			Point location = new Point(this.Right - EditPad.okBtnSize - EditPad.okBtnGap,
										this.Bottom - EditPad.okBtnSize - EditPad.okBtnGap);
			cmdOK = new PlainButton(location, "OKBtnNormal.png", "OKBtnDown.png", "", cmdOK_Action);
            skinPanel.Controls.Add(cmdOK);
			cmdOK.BringToFront();
		}

		protected void cmdOK_Action(object sender, EventArgs e)
		{
			// Without a setting, only a pad that has an OK button closes itself.
			if (SettingControl != null)
				SettingControl.EditComplete();
			else if (cmdOK != null)
				Close();
		}

		protected virtual void SetLocation(SettingControl setting)
		{
			if (setting == null)
				return;
			Point settingCenter = setting.PointToScreen(new Point(setting.ArtCenter, 0));
			// Example: with a 300-wide pad, ArtCenter at screen x 400 and a 40-high setting, the
			// pad starts at x 250 and 45 pixels below the setting's top.
			int textLeft = -(Width / 2);
			int textTop = setting.Height + padGap;
            Point editorTopLeft = new Point(settingCenter.X + textLeft, settingCenter.Y + textTop);
            Point tentativeLocation = this.Parent.PointToClient(editorTopLeft);

			// check for editor extent off-screen
			if (tentativeLocation.Y + Height > 480)
				tentativeLocation.Y -= Height + textTop + padGap;
			// X is clamped so the pad stays between 0 and 640.
			if (tentativeLocation.X < 0)
				tentativeLocation.X = 0;
			else if (tentativeLocation.X + Width > 640)
				tentativeLocation.X = 640 - Width;
			Location = tentativeLocation;
		}

		#endregion Methods
	}
}
