/*
 * A 520x220 child panel that adds itself to the given parent and edits the dispense settings of
 * UIManager's current protocol. It holds a volume setting (25 to 200 µL in steps of 1, starting at
 * 50), left and right injector buttons, a setup button that opens the setup wizard, and a plate
 * selection panel at (0, 5). The two injector states are combined into a pump index: 0 for
 * neither, 1 for left, 2 for right and 3 for both. Update loads a protocol back into the controls,
 * and it clears and disables both injectors when the plate pad has 384 wells.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using UIControls;

namespace Modulus
{
	public class DispensePanel : Control
	{
		private const int panelWidth = 520;

		private const int panelHeight = 220;

		private const int settingLeft = 200;

		private const int dispenseVolTop = 155;

		private const int injectorTop = 100;

		private const int rightInjectorLeft = 250;

		private const int setupBtnLeft = 200;

		private const int setupBtnTop = 45;

		private const int plateSelectionBodyLextX = 0;

		private const int plateSelectionBodyTopY = 5;

		private NumberSettingControl cmdDispenseVolume;

		private PlainButton cmdLeftInjector;

		private PlainButton cmdRightInjector;

		private PlainButton cmdSetupWizard;

		private PlateSelectionPanel plateSelectionPanel;

		public DispensePanel(Control parent, int left, int top)
		{
			parent.Controls.Add(this);
			base.Top = top;
			base.Left = left;
			base.Size = new Size(panelWidth, panelHeight);
			CreateControls();
			// Only presses on the panel's own surface reach this handler, not presses on its child
			// controls.
			base.MouseDown += new MouseEventHandler(DispensePanel_MouseDown);
		}

		private void CreateControls()
		{
			UIManager ui = UIManager.Instance();
			string label = "Volume";
			string unit = "µL";
			cmdDispenseVolume = new NumberSettingControl(ui.NumPad, new Point(settingLeft, dispenseVolTop), label, unit);
			cmdDispenseVolume.EditedAction += cmdDispenseVolume_Action;
			cmdDispenseVolume.MinValue = 25f;
			cmdDispenseVolume.MaxValue = 200f;
			cmdDispenseVolume.StepValue = 1f;
			// This is a starting value only. Update replaces it with the protocol's dispense
			// volume.
			cmdDispenseVolume.CurrentValue = 50f;
			base.Controls.Add(cmdDispenseVolume);
			cmdLeftInjector = new PlainButton(new Point(settingLeft, injectorTop), "LeftInjectorNormal.png", "LeftInjectorDown.png", "", cmdLeftInjector_Action);
			cmdLeftInjector.Momentary = false;
			cmdLeftInjector.Notify = true;
			// The left injector starts selected and the right does not, which matches pump index 1
			// until Update runs.
			cmdLeftInjector.State = true;
			base.Controls.Add(cmdLeftInjector);
			cmdLeftInjector.BringToFront();
			cmdRightInjector = new PlainButton(new Point(rightInjectorLeft, injectorTop), "RightInjectorNormal.png", "RightInjectorDown.png", "", cmdRightInjector_Action);
			cmdRightInjector.Momentary = false;
			cmdRightInjector.Notify = true;
			cmdRightInjector.State = false;
			base.Controls.Add(cmdRightInjector);
			cmdRightInjector.BringToFront();
			CreateSetupButton();
			plateSelectionPanel = new PlateSelectionPanel(this, plateSelectionBodyLextX, plateSelectionBodyTopY);
		}

		/// <summary>
		/// Sets the same inactive flag on every control the panel created, the plate selection
		/// panel included.
		/// </summary>
		public bool InActive
		{
			set
			{
				cmdLeftInjector.InActive = value;
				cmdRightInjector.InActive = value;
				cmdDispenseVolume.InActive = value;
				cmdSetupWizard.InActive = value;
				plateSelectionPanel.InActive = value;
			}
		}

		private void cmdLeftInjector_Action(object sender, EventArgs e)
		{
			// Both button handlers pass both states. Toggling either button recomputes the index
			// from the full pair.
			UpdatePumpIndex(cmdLeftInjector.State, cmdRightInjector.State);
		}

		private void cmdRightInjector_Action(object sender, EventArgs e)
		{
			UpdatePumpIndex(cmdLeftInjector.State, cmdRightInjector.State);
		}

		/// <summary>
		/// Maps the pair to an index. Both true gives 3 and returns early. Otherwise left gives 1,
		/// right gives 2, and neither gives 0. For example, left true and right false skips the
		/// first block and sets 1.
		/// </summary>
		private void UpdatePumpIndex(bool leftPump, bool rightPump)
		{
			UIManager ui = UIManager.Instance();
			Protocol currentProtocol = ui.CurrentProtocol;
			if (leftPump)
			{
				if (rightPump)
				{
					currentProtocol.PumpIndex = 3;
					return;
				}
			}
			if (leftPump)
			{
				currentProtocol.PumpIndex = 1;
			}
			else if (rightPump)
			{
				currentProtocol.PumpIndex = 2;
			}
			else
			{
				currentProtocol.PumpIndex = 0;
			}
		}

		private void CreateSetupButton()
		{
			Point location = new Point(setupBtnLeft, setupBtnTop);
			cmdSetupWizard = new PlainButton(location, "SetupBtnNormal.png", "SetupBtnDown.png", "Setup", cmdSetupWizard_Action);
			cmdSetupWizard.Notify = true;
			cmdSetupWizard.DownTextColor = Color.Black;
			cmdSetupWizard.CenterLabelVert = true;
			cmdSetupWizard.CenterLabelHoriz = false;
			cmdSetupWizard.LabelLocation = new Point(28, 0);
			base.Controls.Add(cmdSetupWizard);
			cmdSetupWizard.BringToFront();
		}

		private void cmdSetupWizard_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			ui.ShowSetupWizard(show: true);
		}

		private void cmdDispenseVolume_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			Protocol currentProtocol = ui.CurrentProtocol;
			// The value is truncated to short. It fits because the control limits it to 25 through
			// 200.
			currentProtocol.DispenseVolume = (short)cmdDispenseVolume.CurrentValue;
			// The same event arguments are passed on, so UIManager sees the limits data raised by
			// this edit.
			ui.DispenseVolumeLimitMessage(le);
		}

		public void Update(Protocol protocol)
		{
			base.Visible = true;
			plateSelectionPanel.UpdatePlateBtn(protocol);
			plateSelectionPanel.UpdatepFormatSelectionButton();
			plateSelectionPanel.UpdateScanningSettings(protocol);
			cmdDispenseVolume.CurrentValue = protocol.DispenseVolume;
			// With 384 wells, both injectors are switched off and disabled, and UIManager's
			// current protocol gets pump index 0 before the buttons are set again below.
			if (UIManager.Instance().PlatePad.WellCount == 384)
			{
				cmdLeftInjector.State = false;
				cmdRightInjector.State = false;
				cmdLeftInjector.Enabled = false;
				cmdRightInjector.Enabled = false;
				UpdatePumpIndex(cmdLeftInjector.State, cmdRightInjector.State);
			}
			else
			{
				cmdLeftInjector.Enabled = true;
				cmdRightInjector.Enabled = true;
			}
			// Button states follow protocol.PumpIndex. Any value outside 0 to 3 leaves them as
			// they are.
			UpdateInjectorSettings(protocol.PumpIndex);
		}

		/// <summary>
		/// This is the inverse of UpdatePumpIndex: index 0 clears both buttons, 1 sets left only, 2
		/// sets right only, and 3 sets both.
		/// </summary>
		private void UpdateInjectorSettings(int pumpIndex)
		{
			if (pumpIndex != 0)
			{
				switch (pumpIndex)
				{
				case 1:
					cmdLeftInjector.State = true;
					cmdRightInjector.State = false;
					break;
				case 2:
					cmdLeftInjector.State = false;
					cmdRightInjector.State = true;
					break;
				case 3:
					cmdLeftInjector.State = true;
					cmdRightInjector.State = true;
					break;
				}
			}
			else
			{
				cmdLeftInjector.State = false;
				cmdRightInjector.State = false;
			}
		}

		protected void DispensePanel_MouseDown(object sender, MouseEventArgs e)
		{
			// A press that does not end sleep mode plays the miss sound instead.
			if (!Sleep.EndSleepMode())
			{
				Sounds sounds = new Sounds();
				sounds.Miss();
			}
		}
	}
}
