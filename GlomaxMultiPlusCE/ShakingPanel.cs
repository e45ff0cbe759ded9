/*
 * Edits a protocol's shake settings: time in minutes, intensity and type, each on a setting
 * control in one column at x 200. Update copies the current values from a protocol into the
 * controls, and each control's edit handler writes its value straight back to UIManager's current
 * protocol. The intensity and type pads are parented to this panel's grandparent, so the panel
 * must already be added to a parent that itself has a parent when the controls are created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;
using log4net;
using log4net.Config;

namespace Modulus
{
	/// <summary>
	/// Summary description for ShakingPanel.
	/// </summary>
	public class ShakingPanel : Control
	{
		private const int settingLeft = 200;
		private const int shakeTimeTop = 35;
        /// <summary>
        /// Rows are 55 pixels apart: time at 35, intensity at 90, type at 145.
        /// </summary>
        private const int shakeIntensityTop = shakeTimeTop + 55;
        private const int shakeTypeTop = shakeIntensityTop + 55;
		private const int panelWidth = 520;
		private const int panelHeight = 220;
		private const int controlGap = 5;

		private NumberSettingControl cmdShakingTime;
		private SettingControl shakingIntensitySetting;
		private SettingControl shakingTypeSetting;

        private ShakingIntensityPad shakingIntensityPad = new ShakingIntensityPad();
        private ShakingTypePad shakingTypePad = new ShakingTypePad();

		/// <summary>
		/// The panel joins parent before CreateControls runs, because CreateControls reads
		/// Parent.Parent.
		/// </summary>
		public ShakingPanel(Control parent, int left, int top)
		{
			// Connect this Control to the parent
			parent.Controls.Add(this);
			// Set top left variables
			Top = top;
			Left = left;
			// Set control size
			Size = new Size(panelWidth, panelHeight);

			CreateControls();
			MouseDown += new MouseEventHandler(ShakingPanel_MouseDown);
		}

        /// <summary>
        /// Write-only; sets the same inactive state on all three setting controls.
        /// </summary>
        public bool InActive
        {
            set
            {
                cmdShakingTime.InActive = value;
                shakingIntensitySetting.InActive = value;
                shakingTypeSetting.InActive = value;
            }
        }

		private void CreateControls()
		{
			UIManager ui = UIManager.Instance();
            NumPad theNumPad = ui.NumPad;
            
            string topString = "Time";
            string bottomString = "min.";
            cmdShakingTime = new NumberSettingControl(theNumPad, new Point(settingLeft, shakeTimeTop), topString, bottomString);
            cmdShakingTime.EditedAction += new SettingControl.EditedEventHandler(cmdShaking_Action);
            // 0.1 to 120 minutes in 0.1 steps; stored as whole seconds this is 6 to 7200.
            cmdShakingTime.MinValue = 0.1f;
            cmdShakingTime.MaxValue = 120.0f;
            cmdShakingTime.StepValue = 0.1f;
            // Default shown until Update loads a protocol's value.
            cmdShakingTime.CurrentValue = 30;
            Controls.Add(cmdShakingTime);
            
            //Intensity
            topString = "Intensity";
            shakingIntensityPad.SetParent(Parent.Parent);            
            shakingIntensitySetting = new SettingControl(
                shakingIntensityPad, 
                new Point(settingLeft, shakeIntensityTop), 
                topString,
                "",
                "MediumEnumNormal.png", 
                "MediumEnumDown.png");
             shakingIntensitySetting.EditedAction += new SettingControl.EditedEventHandler(intensitySetting_Action);
             Controls.Add(shakingIntensitySetting);
             shakingIntensitySetting.BringToFront();

            //Shaking Type
            topString = "Type";
            shakingTypePad.SetParent(Parent.Parent);            
            shakingTypeSetting = new SettingControl(
                shakingTypePad, 
                new Point(settingLeft, shakeTypeTop), 
                topString, 
                "",
                "MediumEnumNormal.png", 
                "MediumEnumDown.png");
            shakingTypeSetting.EditedAction += new SettingControl.EditedEventHandler(typeSetting_Action);
            Controls.Add(shakingTypeSetting);
            shakingTypeSetting.BringToFront();
		}

        private void intensitySetting_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            this.shakingIntensitySetting.Text = this.shakingIntensityPad.SelectedText();
            UIManager ui = UIManager.Instance();
            Protocol protocol = ui.CurrentProtocol;
            // The pad's ActiveIndex is cast straight to ShakeIntensities, so the pad's item order
            // must match the enum's values.
            protocol.ShakeIntensity = (ShakeIntensities)this.shakingIntensityPad.ActiveIndex;
        }

        private void typeSetting_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            this.shakingTypeSetting.Text = this.shakingTypePad.SelectedText();
            UIManager ui = UIManager.Instance();
            Protocol protocol = ui.CurrentProtocol;
            // Same index-to-enum cast as for intensity, here to ShakeTypes.
            protocol.ShakeType = (ShakeTypes)this.shakingTypePad.ActiveIndex;
        }

		public void Update(Protocol protocol)
		{
			Visible = true;

			// Saturate in the data
            cmdShakingTime.CurrentValue = protocol.ShakeTime / 60.0f;
            shakingIntensitySetting.Text = protocol.ShakeIntensity.ToString();
            shakingTypeSetting.Text = protocol.ShakeType.ToString();
            UpdateDisplay();
		}

        private void UpdateDisplay()
        {
            // These are always visible
            cmdShakingTime.Visible = true;
        }

		private void cmdShaking_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			Protocol protocol = ui.CurrentProtocol;
			// Minutes back to seconds, rounded to the nearest whole number by Convert.ToInt16: 2.5
			// minutes gives 150, and the 120-minute maximum, 7200, fits in Int16.
			protocol.ShakeTime = Convert.ToInt16(cmdShakingTime.CurrentValue * 60.0f);
			// Passes the edit's limit information to UIManager for its time-limit message.
			ui.TimeLimitMessage(le);
		}

		protected void ShakingPanel_MouseDown(object sender,  MouseEventArgs e)
		{
			// The miss sound plays only when EndSleepMode returns false.
			if(!Sleep.EndSleepMode())
			{
				Sounds sounds = new Sounds();
				sounds.Miss();
			}
		}
	}
}
