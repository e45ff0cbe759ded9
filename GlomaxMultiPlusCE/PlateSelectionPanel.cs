/*
 * Read-screen panel with a plate-map setting, a multi-scan toggle and a plate-format setting. All
 * three work on UIManager's CurrentProtocol and shared PlatePad, then ask the grandparent
 * ReadTabPanel to redraw or recount. Changing the format rewrites the protocol's plate geometry,
 * asks the user to check the matching plate adapter, and turns off options that format does not
 * allow. Turning multi-scan on asks to drop settings that conflict with it. The public Update
 * methods push an existing protocol back into the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

namespace Modulus
{
	using SettingControl = UIControls.SettingControl;

	/// <summary>
	/// Summary description for PlateSelectionPanel.
	/// </summary>
	class PlateSelectionPanel : Control
	{
		private const int panelWidth = 150;
		private const int panelHeight = 120;
		private const int plateBtnLeft = 10;
		private const int plateBtnTop = 2;
		private const int scanBtnLeft = 5;
		private const int scanBtnTop = 62;
		private const int plateFormatBtnLeft = 55;
		private const int plateFormatBtnTop = 62;

		private SettingControl cmdPlate;
		private PlainButton cmdScanning;
		private SettingControl pFormatSetting;
		/// <summary>
		/// This is the shared pad held by UIManager, not one created per panel;
		/// CreatePlateFormatSelectionButton places it on the grandparent.
		/// </summary>
		private PlateFormatSelectionPad pFormatSelectionPad = UIManager.Instance().FormatSelectionPad;

		public PlateSelectionPanel(Control parent, int left, int top)
		{
			// Joining the parent must come before CreateControls, because creating the format
			// button reads Parent.Parent; the parent must therefore already sit inside another
			// control.
			parent.Controls.Add(this);
			Top = top;
			Left = left;
			Size = new Size(panelWidth, panelHeight);
			CreateControls();

			MouseDown += new MouseEventHandler(PlateSelectionPanel_MouseDown);
		}

		private void CreateControls()
		{
			CreatePlateButton();
			CreateScanningButton();
			CreatePlateFormatSelectionButton();
		}

		private void CreatePlateButton()
		{
			UIManager ui = UIManager.Instance();
			Point location = new Point(plateBtnLeft, plateBtnTop);
			cmdPlate = new SettingControl(
				ui.PlatePad, location, "", "",
				"PlateBtnNormal.png", "PlateBtnDown.png");

			cmdPlate.EditedAction += new SettingControl.EditedEventHandler(cmdPlate_Action);
			Controls.Add(cmdPlate);
			cmdPlate.BringToFront();
		}

		private void cmdPlate_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			Protocol protocol = ui.CurrentProtocol;
			// The pad holds the user's edit; the protocol only picks up the new map here, once the
			// setting reports that an edit finished.
			protocol.WellMap = ui.PlatePad.WellMap;
			if (protocol.Type == OperationType.Absorbance)
			{
				protocol.ReferenceWellMap = ui.PlatePad.ReferenceWellMap;
			}

			cmdPlate.Art.Icon = ui.PlatePad.PlateIcon();
			((ReadTabPanel)Parent.Parent).UpdateTotals();
			if (protocol.Type == OperationType.Luminescence)
			{
				((ReadLumBody)(Parent)).UpdateTotals();
			}
		}

		private void CreateScanningButton()
		{
			cmdScanning = new PlainButton(new Point(scanBtnLeft, scanBtnTop),
				"ScanBtnNormal.png", "ScanBtnDown.png", "", new EventHandler(cmdScanning_Action));
			Controls.Add(cmdScanning);
			cmdScanning.Momentary = false;
			cmdScanning.Notify = true;
			cmdScanning.BringToFront();
		}

		private void cmdScanning_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			Protocol protocol = ui.CurrentProtocol;
			// Only turning scanning on triggers the checks below; turning it off goes straight to
			// copying State into MultiReadsPerWell. Each check asks OK or Cancel: OK clears the
			// conflicting setting, while Cancel sets State back to false. The later checks test
			// State, so no further prompts appear after a cancel.
			if (cmdScanning.State)
			{
				Dialog dialog = new Dialog("Dialog.png");
				DialogFrm dialogFrm = new DialogFrm(dialog);
				dialogFrm.MessageIcon = MessageBoxIcon.Exclamation; 
				if (protocol.Type == OperationType.Absorbance && protocol.ValuesPerWell == 2)
				{
					dialogFrm.Show("MultiScanning",
						"Dual wavelength will be disabled",
						-1,
						DialogButtons.OKCancel,
						null);
					if (dialogFrm.DialogResult == DialogResult.OK)
					{
						protocol.SetWavelengthCount(InjectorID.Left, 1);
					}
					else
					{
						cmdScanning.State = false;
					}
				}
				if(protocol.Type == OperationType.Luminescence)
				{
					// This check and the absorbance one above do not test State, but a protocol
					// has a single type, so at most one of them runs.
					if (protocol.GetInject(InjectorID.Left) || (protocol.GetInject(InjectorID.Right)))
					{
						dialogFrm.Show("MultiScanning",
						"Injectors will be disabled",
						-1,
						DialogButtons.OKCancel,
						null);
						if (dialogFrm.DialogResult == DialogResult.OK)
						{
							protocol.SetInject(InjectorID.Left, false);
							protocol.SetInject(InjectorID.Right, false);
						}
						else
						{
							cmdScanning.State = false;
						}
					}
				}
				if (cmdScanning.State && protocol.Type == OperationType.Luminescence && protocol.Kinetics)
				{
					dialogFrm.Show("MultiScanning",
						"Kinetics will be disabled",
						-1,
						DialogButtons.OKCancel,
						null);
					if (dialogFrm.DialogResult == DialogResult.OK)
					{
						protocol.Kinetics = false;
					}
					else
					{
						cmdScanning.State = false;
					}
				}
				// Example: with RunCount 3, OK sets it to 1; Cancel leaves scanning off and
				// RunCount at 3.
				if (cmdScanning.State && protocol.RunCount > 1)
				{
					dialogFrm.Show("MultiScanning",
						"Multiple reading selection will be disabled",
						-1,
						DialogButtons.OKCancel,
						null);
					if (dialogFrm.DialogResult == DialogResult.OK)
					{
						protocol.RunCount = 1;
					}
					else
					{
						cmdScanning.State = false;
					}
				}
			}
				
			// The state is read after the prompts, so a cancelled prompt leaves MultiReadsPerWell
			// false.
			protocol.MultiReadsPerWell = ((TouchButton)sender).State;
			((ReadTabPanel)(Parent.Parent)).DisplayProtocol(protocol);
		}

		public void UpdatePlateBtn(Protocol protocol)
		{
			UIManager ui = UIManager.Instance();
			// Well count is columns times rows, for example 12 columns × 8 rows = 96 wells.
			ui.PlatePad.WellCount = protocol.PlateColumns * protocol.PlateRows;
			ui.PlatePad.WellMap = protocol.WellMap;
			if (protocol.Type == OperationType.Absorbance)
			{
				ui.PlatePad.ReferenceWellMap = protocol.ReferenceWellMap;
			}
			cmdPlate.Art.Icon = ui.PlatePad.PlateIcon();
			cmdPlate.Invalidate();
		}

		private void CreatePlateFormatSelectionButton()
		{

			// The pad is placed on the grandparent's controls rather than inside this panel.
			this.Parent.Parent.Controls.Add(pFormatSelectionPad);
			pFormatSetting = new SettingControl(pFormatSelectionPad,
				new Point(plateFormatBtnLeft, plateFormatBtnTop), "", "",
				"pFormatSelectionNormal.png", "pFormatSelectionDown.png");

			pFormatSetting.EditedAction += new SettingControl.EditedEventHandler(cmdFormatSetting_Action);
			Controls.Add(pFormatSetting);

			UIManager ui = UIManager.Instance();
			// The format button shows the pad's current well count as text, such as "96";
			// UpdatepFormatSelectionPad maps that text back to a pad index.
			pFormatSetting.Text = ui.PlatePad.WellCount.ToString();

			pFormatSetting.BringToFront();
		}


		private void cmdFormatSetting_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager uiMgr = UIManager.Instance();
			Dialog dialog = uiMgr.Dialog;

			dialog.YesLabel = "Continue";
			dialog.NoLabel = "OpenDoor";

			String dialogText = "";

			// Index i of this array is the well count for pad index i, so ActiveIndex 4 gives 96.
			// The switch runs only when that count differs from PlatePad.WellCount, so reselecting
			// the current format skips the protocol update and the adapter dialog.
			int[] wellFormats = new int[] { 6, 12, 24, 48, 96, 384, 1536 };
			if ((wellFormats[pFormatSelectionPad.ActiveIndex]) != uiMgr.PlatePad.WellCount)
			{
				switch (pFormatSelectionPad.ActiveIndex)
				{
					case 0:
						pFormatSetting.Text = "6";
						// Each case sets the button text, passes two numbers and two map strings
						// to UpdateProtocolInfo, refreshes PlatePad through UpdatePlateBtn, and
						// styles the adapter message.
						uiMgr.UpdateProtocolInfo(2, 3, "EE", "00");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						dialog.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.CornflowerBlue;
						dialog.MessageLabel.ForeColor = Color.White;

						dialogText = "Please verify that arrow on Blue 6-48 plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 1:
						pFormatSetting.Text = "12";
						uiMgr.UpdateProtocolInfo(3, 4, "FFF", "000");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						dialog.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.CornflowerBlue;
						dialog.MessageLabel.ForeColor = Color.White;

						dialogText = "Please verify that arrow on Blue 6-48 plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 2:
						pFormatSetting.Text = "24";
						uiMgr.UpdateProtocolInfo(4, 6, "FCFCFCFC", "00000000");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						dialog.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.CornflowerBlue;
						dialog.MessageLabel.ForeColor = Color.White;

						dialogText = "Please verify that arrow on Blue 6-48 plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 3:
						pFormatSetting.Text = "48";
						uiMgr.UpdateProtocolInfo(6, 8, "FFFFFFFFFFFF", "000000000000");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						dialog.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.CornflowerBlue;
						dialog.MessageLabel.ForeColor = Color.White;

						dialogText = "Please verify that arrow on Blue 6-48 plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 4:
						pFormatSetting.Text = "96";
						uiMgr.UpdateProtocolInfo(8, 12, 
							"FFFFFFFFFFFFFFFFFFFFFFFF",
							"000000000000000000000000");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						dialog.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.Green;
						dialog.MessageLabel.ForeColor = Color.Black;

						dialogText = "Please verify that arrow on Green 96 plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 5:
						pFormatSetting.Text = "384";
						uiMgr.UpdateProtocolInfo(16, 24,
							"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF",
							"000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");

						UpdatePlateBtn(uiMgr.CurrentProtocol);
						// Unlike the other cases, this one uses a 10-point font and its message
						// covers two adapters.
						dialog.MessageFont = new Font("Tahoma", 10, FontStyle.Regular);
                        dialog.MessageLabel.BackColor = Color.Yellow;
						dialog.MessageLabel.ForeColor = Color.Black;

						dialogText = "Please verify that arrow on Gold 384 STD plate well adapter label is facing up and pointed towards the interior of the instrument. If using 384-well short plate, please verify that arrow on Red 384 Short plate well adapter label is facing up and pointed towards the interior of the instrument.";
						break;
					case 6:
						// Pad index 6, the 1536 entry of wellFormats, is rejected by throwing, as
						// is any index without a case.
						throw new InvalidOperationException("Invalid Plate Format!");
					default:
						throw new InvalidOperationException("Invalid Plate Format!");
				}
				// This dialog is shown only after a real format change;
				// cmdPlateAdapterMessage_Action handles the answer.
				dialog.Show("Plate Adapter", dialogText, DialogButtons.YesNo, new EventHandler(cmdPlateAdapterMessage_Action));
			}


			// These checks run on every edit, whether or not the format changed, and read
			// PlatePad.WellCount, which UpdatePlateBtn has just recomputed from the protocol after
			// a change. 384 wells turn off both injectors; 96 or 384 also force MultiReadsPerWell
			// off and grey out the scanning button, while other counts re-enable it.
			bool is384Well = (uiMgr.PlatePad.WellCount == 384);
			if (is384Well)
			{
				uiMgr.CurrentProtocol.SetInject(InjectorID.Left, false);
				uiMgr.CurrentProtocol.SetInject(InjectorID.Right, false);
			}

			if (is384Well || uiMgr.PlatePad.WellCount == 96)
			{
				uiMgr.CurrentProtocol.MultiReadsPerWell = false;
				cmdScanning.InActive = true;
			}
			else
			{
				cmdScanning.InActive = false;
			}
			((ReadTabPanel)(Parent.Parent)).DisplayProtocol(uiMgr.CurrentProtocol);
		}

		private void cmdPlateAdapterMessage_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			Dialog dialog = ui.Dialog;
			// Yes, labelled Continue, does nothing; No, labelled OpenDoor, calls CloseDoor with
			// false. Any other result is ignored.
			switch (dialog.DialogResult)
			{
				case DialogResult.Yes:
					break;
				case DialogResult.No:
					Instrument.CloseDoor(false);
					break;
			}
		}

		public void UpdatepFormatSelectionButton()
		{
			UIManager uiMgr = UIManager.Instance();
			// The text is set first because UpdatepFormatSelectionPad chooses the pad index from
			// it.
			pFormatSetting.Text = uiMgr.PlatePad.WellCount.ToString();
			UpdatepFormatSelectionPad();
			pFormatSetting.Invalidate();
		}

		private void UpdatepFormatSelectionPad()
		{
			// This is the inverse of the wellFormats lookup; text with no case, such as "1536",
			// leaves ActiveIndex unchanged.
			switch (pFormatSetting.Text)
			{
				case "6":
					pFormatSelectionPad.ActiveIndex = 0;
					break;
				case "12":
					pFormatSelectionPad.ActiveIndex = 1;
					break;
				case "24":
					pFormatSelectionPad.ActiveIndex = 2;
					break;
				case "48":
					pFormatSelectionPad.ActiveIndex = 3;
					break;
				case "96":
					pFormatSelectionPad.ActiveIndex = 4;
					break;
				case "384":
					pFormatSelectionPad.ActiveIndex = 5;
					break;
				default:
					break;
			}
		}

		public void UpdateScanningSettings(Protocol protocol)
		{
			cmdScanning.State = protocol.MultiReadsPerWell;
			// Scanning is greyed out for 12- or 24-column plates or while the instrument is busy,
			// and hidden for dispense protocols; State still mirrors the protocol in every case.
			if (protocol.PlateColumns == 12 || protocol.PlateColumns == 24 || Instrument.Busy)
			{
				cmdScanning.InActive = true;
			}
			else
			{
				cmdScanning.InActive = false;
			}
            if (protocol.Type == OperationType.Dispense)
            {
                cmdScanning.Visible = false;
            }
            else
            {
                cmdScanning.Visible = true;
            }
		}

		public bool InActive
		{
			set
			{
				cmdPlate.InActive = value;

				Protocol currentProtocol = UIManager.Instance().CurrentProtocol;
				int plateColumns = currentProtocol.PlateColumns;
				// The scanning button stays inactive for 12- or 24-column plates even when value
				// is false, so enabling the panel does not enable scanning for them.
				if (plateColumns == 12 || plateColumns == 24)
				{
					cmdScanning.InActive = true;
				}
				else
				{
					cmdScanning.InActive = value;
				}
				pFormatSetting.InActive = value;
			}
		}

		protected void PlateSelectionPanel_MouseDown(object sender, MouseEventArgs e)
		{
			// We've been touched on our gray panel as opposed to a button
			if (Sleep.EndSleepMode() == false)
			{
				// Sleep isn't enabled so we'll provide some miss feedback
                Sounds sounds = new UIControls.Sounds();
                sounds.Miss();
			}
		}
	}
}
