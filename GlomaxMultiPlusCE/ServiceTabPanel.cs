/*
 * Builds the service tab of a touch-screen UI: two columns of sub-panel buttons drawn over two
 * background images, with information actions on the left and settings on the right. A shared
 * position counter places each button, so the order of creation decides where it appears. Button
 * handlers drive the instrument (heater, target temperature, external control, serial port), local
 * files (deleting the archive, copying logs to a USB flash drive) and saved settings (sound).
 * Flash-drive events from UIManager can add Advanced and Update buttons when the drive's settings
 * enable them. Public methods let outside code lock controls during a run, show or hide the tab,
 * and match the heater controls to instrument support.
 */
using Beltetro.LLC.Client;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

namespace Modulus
{
	public class ServiceTabPanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Left margin, in pixels, for the left sub-panel image drawn in OnPaintBackground.
		/// </summary>
		private const int panelGap = 10;
		/// <summary>
		/// Top edge, in pixels, of both sub-panel images.
		/// </summary>
		private const int panelTop = 56;
		private const int buttonsTop = 75;
		/// <summary>
		/// Vertical pitch between buttons in one column. NextButtonLoc adds it before returning, so
		/// each column's first button lands at buttonsTop.
		/// </summary>
		private const int vertBtnSpace = 55;
		private const int buttonsLeft = 30;
		private const int rightButtonsLeft = 347;
		/// <summary>
		/// Running position of the left (info) column. It starts one pitch above buttonsTop, at
		/// (30, 20), so the first NextButtonLoc call returns (30, 75).
		/// </summary>
		private Point infoBtnsLoc = new Point(buttonsLeft, buttonsTop - vertBtnSpace);
		/// <summary>
		/// Running position of the right (setting) column, starting at (347, 20) for the same
		/// reason.
		/// </summary>
		private Point settingBtnsLoc = new Point(rightButtonsLeft, buttonsTop - vertBtnSpace);

		private enum BtnClass { info, setting };
		ServiceHeader serviceHeader;
		
		private Bitmap subPanelArt;
		/// <summary>
		/// Light grey that is shared by the button and label backgrounds so they blend into the
		/// sub-panel art.
		/// </summary>
		private Color subPanelBackColor = Color.FromArgb(210, 210, 210);
		private UIControls.TouchButton cmdSound;
		private UIControls.PlainButton cmdAlign;
		private UIControls.PlainButton cmdAdvanced;
		private UIControls.TouchButton cmdExternal;
		private UIControls.TouchButton cmdDetails;
		private UIControls.TouchButton cmdCopyLog;
		private ComboBox portComboBox;
		private Label portLabel;
		private UIControls.SerialNoPad detailsPad = new UIControls.SerialNoPad();
		private UIControls.TouchButton cmdUpdate;
		private UIControls.TouchButton cmdDelete;
		private UIControls.TouchButton cmdHeater;
		private UIControls.NumberSettingControl cmdTargetTemp;
		private UIControls.TouchButton cmdAdjust;

		/// <summary>
		/// Parent is set first because CreateDetailsButton hands it to the details pad. The
		/// flash-state subscription is made before any button exists, which is why
		/// FlashStatusHandler checks its fields for null.
		/// </summary>
		public ServiceTabPanel(Control parent)
		{
			Parent = parent;
			MouseDown += new MouseEventHandler(ServiceTabPanel_MouseDown);
			Instrument.HeaterActivationChange += new Instrument.HeaterActivationChangeHandler(Instrument_HeaterActivationChange);
			AdvancedMonitor();
			serviceHeader = new ServiceHeader(this, 0, 0);
			subPanelArt = new Bitmap(UIControls.Resource.ResourceImage("ServiceSubPanel.png"));
			CreateControls();

		}
		/// <summary>
		/// Only clears the heater toggle when the instrument reports the heater deactivated. It
		/// never switches the toggle on.
		/// </summary>
		void Instrument_HeaterActivationChange()
		{
			if (Instrument.Status.HeaterState == HeaterState.Deactivated)
				cmdHeater.State = false;
		}

		private void AdvancedMonitor()
		{
			UIManager uim = UIManager.Instance();
			uim.FlashStateChanged += new System.EventHandler(this.FlashStatusHandler);
		}

		/// <summary>
		/// Runs on each flash-drive state change. Advanced and Update are created only when their
		/// fields are still null, so a drive inserted again adds no duplicates. Once created,
		/// Update is shown or hidden by the current run state. A calibration check follows whenever
		/// a drive is present.
		/// </summary>
		private void FlashStatusHandler(Object sender, EventArgs e)
		{
			if (cmdAdvanced == null)
			{
				if (FlashDrive.Detected)
				{
					CreateAdvancedButton();
				}
			}
			if (cmdUpdate == null)
			{
				if (FlashDrive.Detected)
				{
					// Check configuration flash file to see if advanced button configured
					FlashSettings.Advanced.Load();
					if ((bool)FlashSettings.Advanced.GetValue("Advanced", "Enabled", false))
					{
						// Create it
						CreateUpdateButton();
						InstrumentRunStateChanged(Instrument.Status);
					}
				}

			}


			// Check for controls in flash file
			if(FlashDrive.Detected)
			{
				UIManager uim = UIManager.Instance();
				uim.CheckCalibration();
			}
		}

		/// <summary>
		/// The order is significant. The info column gets Details, Copy Log, Delete and Heater at Y
		/// 75, 130, 185 and 240. The target temperature field needs cmdHeater to exist because it
		/// sits 180 px to its right. The setting column gets Sound (78), Adjust (130), Update (185)
		/// and External (240).
		/// </summary>
		private void CreateControls()
		{
			CreateDetailsButton();
			CreateCopyLogButton();
			CreateDeleteButton();
			CreateHeaterButton();
			CreateTargetTempButton();
			CreateSoundButton();
			CreateAdjustButton();
			CreateUpdateButton();
			CreateExternalButton();
		}


		private void CreateUpdateButton()
		{
			cmdUpdate = CreateSubPanelButton(this.NextButtonLoc(BtnClass.setting), "UpdateBtnNormal.png", "UpdateBtnDown.png", "Software Update", new EventHandler(cmdUpdate_Action));
			// Starts hidden. InstrumentRunStateChanged makes it visible whenever no run is
			// starting or in progress.
			cmdUpdate.Visible = false;
			Controls.Add(cmdUpdate);
		}
		private void cmdUpdate_Action(Object sender, EventArgs e)
		{

			Update upd = new Update();
			upd.ConfirmUpdate(true);

		}
		private void CreateAdjustButton()
		{
			cmdAdjust = CreateSubPanelButton(this.NextButtonLoc(BtnClass.setting), "CalendarBtnNormal.png", "CalendarBtnDown.png", "Set Time & Date", new EventHandler(cmdAdjust_Action));
			cmdAdjust.Notify = true;

			Controls.Add(cmdAdjust);
		}

		private void cmdAdjust_Action(Object sender, EventArgs e)
		{
			UIControls.DateTimeDialog dialog = new UIControls.DateTimeDialog();
			dialog.SetParent(this.Parent);
			// changed_Action is passed as the callback so the header's date and time label is
			// redrawn after the clock is set.
			dialog.Show(this.changed_Action);
		}

		private void changed_Action(Object sender, EventArgs e)
		{
			serviceHeader.UpdateDateTimeLabel();
		}


		private void CreateCopyLogButton()
		{
			cmdCopyLog = CreateSubPanelButton(NextButtonLoc(BtnClass.info), "FlashBtnNormal.png", "FlashBtnDown.png", "Copy Event Log", new EventHandler(cmdCopyLog_Action));
			Controls.Add(cmdCopyLog);
		}

		private void CreateHeaterButton()
		{
			cmdHeater = CreateSubPanelButton(NextButtonLoc(BtnClass.info), "HeatNormal.png", "HeatDown.png", "Activate Heater", new EventHandler(cmdHeater_Action));
			// Latching toggle rather than momentary. Its State is read in cmdHeater_Action and
			// cmdTargetTemp_Action to decide whether heating is on.
			cmdHeater.Momentary = false;
			cmdHeater.Notify = true;
			Controls.Add(cmdHeater);
		}
		/// <summary>
		/// The toggle has already flipped when this runs, so State is the requested heater state.
		/// Turning on sends the field's temperature, then activates the heater. Turning off sends 0
		/// and deactivates it.
		/// </summary>
		private void cmdHeater_Action(Object sender, EventArgs e)
		{
			UIManager uim = UIManager.Instance();
			if (uim.CheckConnected())
			{
				try
				{
					if (cmdHeater.State)
					{
						Instrument.SetTemperature(Convert.ToSingle(cmdTargetTemp.Text));
						Instrument.HeaterStatus(HeaterState.Activated);
						Instrument.TargetTemp = Convert.ToSingle(cmdTargetTemp.Text);
					}
					else
					{
						Instrument.SetTemperature(0.0f);
						Instrument.HeaterStatus(HeaterState.Deactivated);
					}
				}

				catch (InvalidOperationException)
				{
					// The instrument rejected the command, so the toggle is flipped back to match
					// the heater's real state before the busy message is shown.
					cmdHeater.State = !cmdHeater.State;
					uim.MessageDialog("Instrument Error", "Instrument Busy", MessageBoxIcon.Hand);

				}
			}
			// If the instrument reports Idle at this point, the toggle is released regardless of
			// what was sent.
			if (Instrument.Status.RunState == RunState.Idle)
			{
				if (cmdHeater.State == true)
					cmdHeater.State = false;
			}

			this.Parent.Refresh();
		}

		private void CreateTargetTempButton()
		{
			UIManager uim = UIManager.Instance();
			cmdTargetTemp = new UIControls.NumberSettingControl(uim.NumPad, new System.Drawing.Point(this.cmdHeater.Left + 180, cmdHeater.Top), "", "°C");

			cmdTargetTemp.EditedAction += new UIControls.SettingControl.EditedEventHandler(cmdTargetTemp_Action);

			// Accepted range is 5 to 45 °C in 0.1 °C steps, starting at 20. These numbers must
			// stay in step with the text of the error message in cmdTargetTemp_Action.
			cmdTargetTemp.MinValue = 5;
			cmdTargetTemp.MaxValue = 45;
			cmdTargetTemp.StepValue = 0.1f;
			cmdTargetTemp.Text = "20";

			this.Controls.Add(cmdTargetTemp);
		}
		/// <summary>
		/// When an edit falls outside the limits, the user sees both the typed value and the value
		/// the control substituted. While the heater is on and the instrument is connected, the new
		/// value is sent straight away. Otherwise it only takes effect when the heater is next
		/// switched on.
		/// </summary>
		void cmdTargetTemp_Action(Object obj, UIControls.SettingControl.LimitsEventArgs le)
		{
			UIManager uim = UIManager.Instance();
			if (le.OutOfLimits)
				uim.MessageDialog("Temperature Error",
					string.Format("Changed {0} to {1} \r\n\r\nRange 5-45 °C, in steps of 0.1 °C", le.EditValue, le.ReplaceValue),
					MessageBoxIcon.Exclamation);
			if (cmdHeater.State == true)
				if (uim.CheckConnected())
				{
					Instrument.SetTemperature(Convert.ToSingle(cmdTargetTemp.Text));
					Instrument.TargetTemp = Convert.ToSingle(cmdTargetTemp.Text);
				}
		}

		private void CreateDeleteButton()
		{
			cmdDelete = CreateSubPanelButton(NextButtonLoc(BtnClass.info), "DeleteBtnNormal.png", "DeleteBtnDown.png", "Delete Archive", new EventHandler(cmdDelete_Action));
			Controls.Add(cmdDelete);
		}

		/// <summary>
		/// Delete results from the UI PC
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void cmdDelete_Action(object sender, EventArgs e)
		{
			ProtocolFileManager pfm = new ProtocolFileManager();

			FileInfo[] files = pfm.GetArchiveFiles();

			DialogFrm confirmDlg = new DialogFrm();
			// The file count is read once here for the prompt. Yes copies first, then deletes; No
			// asks for a second confirmation; Cancel does nothing.
			confirmDlg.Show("Delete Archive", " All " + files.Length + " archived files will be PERMANENTLY deleted. " +
				"Do you want to transfer the files to USB Flash Drive first?",-1, UIControls.DialogButtons.YesNoCancel, SaveResults);
			DialogResult result = confirmDlg.DialogResult;

			if (result == DialogResult.Yes)
			{   // Copy files to USB flash 
				// Create a new ResultsTabPanel
				ResultsTabPanel resultsTab = new ResultsTabPanel(this.Parent);
				
				//showing "deleting" dialog box even when canceled, hence the following instatement 
				resultsTab.deleteOnServiceTab = true;

				// Set to transfer all
				resultsTab.copyAll = true;

				// Reference UIManager.ResultsFilePad to get the DateSortedFiles array
				UIManager uim = UIManager.Instance();
				// A temporary ResultsTabPanel is built only to reuse its copy logic. It is told to
				// copy every date-sorted results file from the shared results pad.
				resultsTab.dataFiles = uim.ResultsFilePad.GetDateSortedFiles();

				// call CopyResults() to execute the transfer
				resultsTab.CopyResults();

				// The copy routine may clear deleteOnServiceTab, and when it does the archive is
				// kept. Only a flag still set after the copy leads to deletion.
				if (resultsTab.deleteOnServiceTab == true)
				{
					// Check to see if copy was successful.
					DeleteArchiveFiles();

					ShowDeleteComplete();
				}
			}
			else if (result == DialogResult.No)   // Deletion: no transfer - delete directly
			{
				// The same dialog object is shown again, this time with OK and Cancel, so deletion
				// without a backup needs two confirmations.
				confirmDlg.Show("Delete Archive", "Permanently delete all Archived Results Files", -1, UIControls.DialogButtons.OKCancel, SaveResults);
				result = confirmDlg.DialogResult;
				if (result == DialogResult.OK)
				{
					DeleteArchiveFiles();
					ShowDeleteComplete();
				}
			}
		}

		private void DeleteArchiveFiles()
		{
			ProtocolFileManager pfm = new ProtocolFileManager();

			// The archive list is fetched again here, so files added since the prompt are also
			// deleted.
			FileInfo[] files = pfm.GetArchiveFiles();

			// Show "deleting" dialog box
			UIManager uim = UIManager.Instance();
			UIControls.Dialog d = uim.Dialog;
			d.Modal = true;
			d.Show("Delete Archive", "Deleting all archived files", UIControls.DialogButtons.None, null);

			// Lets the modal "deleting" dialog paint before the loop blocks the UI thread.
			System.Windows.Forms.Application.DoEvents();
			
			for (int i = 0; i < files.Length; i++)
			{
				// Exceptions from Delete are not caught here and reach the caller.
				files[i].Delete();
			}
		}

		private void ShowDeleteComplete()
		{
			UIManager uim = UIManager.Instance();
			UIControls.Dialog d = uim.Dialog;
			d.Modal = true;
			d.Show("Delete Results", "Archived results deleted.",
				UIControls.DialogButtons.OK, null);
		}

		void SaveResults(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Shared defaults for every sub-panel button: acts on press, momentary, 14 pt Tahoma, grey
		/// background and Notify off. Callers that need a latching or notifying button override
		/// Momentary or Notify after this returns.
		/// </summary>
		private UIControls.TouchButton CreateSubPanelButton(Point location, String normalArt, String downArt, String label, EventHandler action)
		{
			UIControls.TouchButton button = new UIControls.TouchButton();

			button.SettingLocation = location;
			button.Art = new UIControls.TouchButtonArt(normalArt, downArt, "");

			button.Activation = UIControls.TouchButton.ActivationState.OnPress;
			button.Momentary = true;

			button.SetFont(new Font("Tahoma", 14, FontStyle.Regular));
			button.DownTextColor = Color.Black;

			button.PostLabel = label;
            
			button.UseBackColor = true; 
			button.BackColor = subPanelBackColor;
			button.Notify = false;

			button.Action += action;

			return button;
		}

		/// <summary>
		/// With a drive already present the copy runs at once. Otherwise WaitForFlash is given
		/// CopyLogs as the operation to run once a drive is detected.
		/// </summary>
		private void cmdCopyLog_Action(Object sender, EventArgs e)
		{
			if (FlashDrive.Detected)
			{
				CopyLogs();
				return;
			}

			// Otherwise wait for detection;
			WaitForFlash flashDlg = new WaitForFlash("Copy Log File", "");
			flashDlg.ShowDialog(new WaitForFlash.Operation(CopyLogs));
		}
		/// <summary>
		/// Copies every EventLog*, SessionSerialLog* and TransportSerialLog* file from the
		/// executable's folder to the drive root, overwriting files with the same name. The config
		/// file is copied too if it exists.
		/// </summary>
		private void CopyLogs()
		{
			DirectoryInfo flashDir = new DirectoryInfo(FlashDrive.Root);
			// CodeBase is a URI, so it is parsed as one and LocalPath turns it into a file-system
			// path for GetDirectoryName.
			Uri exe = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
			string exePath = System.IO.Path.GetDirectoryName(exe.LocalPath);
			DirectoryInfo ExeDir = new DirectoryInfo(exePath);

			FileInfo[] LogFiles = ExeDir.GetFiles("EventLog*");
			FileInfo ConfigFile = new FileInfo(System.IO.Path.Combine(ConfigSettings.ConfigPath, "ConfigSettings.xml"));
			FileInfo[] SerialSessionLogs = ExeDir.GetFiles("SessionSerialLog*");
			FileInfo[] SerialTransportLogs = ExeDir.GetFiles("TransportSerialLog*");

			UIManager uim = UIManager.Instance();

			try
			{

				for (int i = 0; i < LogFiles.Length; ++i)
				{
					String dest = System.IO.Path.Combine(flashDir.FullName, LogFiles[i].Name);
					LogFiles[i].CopyTo(dest, true);
				}

				for (int i = 0; i < SerialSessionLogs.Length; i++)
				{
					String dest = System.IO.Path.Combine(flashDir.FullName, SerialSessionLogs[i].Name);
					SerialSessionLogs[i].CopyTo(dest, true);
				}

				for (int i = 0; i < SerialTransportLogs.Length; i++)
				{
					String dest = System.IO.Path.Combine(flashDir.FullName, SerialTransportLogs[i].Name);
					SerialTransportLogs[i].CopyTo(dest, true);
				}

				//Copy app config as well
				if (ConfigFile.Exists)
					ConfigFile.CopyTo(System.IO.Path.Combine(flashDir.FullName, ConfigFile.Name), true);

				uim.MessageDialog("Copy Log File", "EventLog.txt copied to flash drive", MessageBoxIcon.Information);
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				uim.MessageDialog("Copy Log File Failed", "USB flash drive not found. Make sure the drive is plugged in.", MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				uim.ErrorDialog("Copy Log File Failed", "Error during file copy.", ex);
				log4net.ILog log = log4net.LogManager.GetLogger(typeof(ServiceTabPanel));
				if (log.IsErrorEnabled)
					log.Error("USB Copy Log Error", ex);
			}
		}

		/// <summary>
		/// Returns the display version alone when the registry value is an empty string. Otherwise
		/// it appends it after four spaces, e.g. "&lt;version&gt;    Platform: &lt;value&gt;".
		/// </summary>
		private string BuildVersionString()
		{
			string platform = "";
			platform = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\OEMInfo", "Version", "");

			if (platform == "")
			{
				return string.Format("{0}", VersionInfo.DisplayVersion);
			}

			return string.Format("{0}    Platform: {1}", VersionInfo.DisplayVersion, platform);
		}

		private void CreateSoundButton()
		{
			Point loc = NextButtonLoc(BtnClass.setting);
			// Point is a struct, so this 3 px nudge moves only the sound button and not the column
			// counter.
			loc.Y += 3;
			cmdSound = CreateSubPanelButton(loc, "SoundBtnNormal.png", "SoundBtnDown.png", "Sound On/Off", new EventHandler(cmdSound_Action));
			cmdSound.Momentary = false;
			cmdSound.Notify = true;
			Controls.Add(cmdSound);
			// Toggle State means "sounds off", matching UIControls.Sounds.SoundsOff, and is
			// initialised from it.
			cmdSound.State = UIControls.Sounds.SoundsOff;
		}

		private void cmdSound_Action(Object sender, EventArgs e)
		{
			// Settings are reloaded before the change so that values saved elsewhere are not
			// overwritten when Save writes the file.
			UIControls.Sounds.SoundsOff = ((UIControls.TouchButton)sender).State;
			Beltetro.LLC.Client.ConfigSettings.Application.Load();
			Beltetro.LLC.Client.ConfigSettings.Application.SetValue("UserInterface", "SoundOff", UIControls.Sounds.SoundsOff);
			Beltetro.LLC.Client.ConfigSettings.Application.Save();
		}

		private void CreateAlignButton()
		{
			cmdAlign = new UIControls.PlainButton(NextButtonLoc(BtnClass.setting), "BodyBtnNormal.png", "BodyBtnDown.png", "Calibrate", new EventHandler(cmdAlign_Action));
			Controls.Add(cmdAlign);
		}

		private void cmdAlign_Action(Object sender, EventArgs e)
		{
			try
			{
				UIControls.TouchScreen.Calibrate();
			}
			catch (Exception ex)
			{
				// Any calibration failure is shown in a plain message box, with the exception's
				// type name as its caption.
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().Name,
					MessageBoxButtons.OK, MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Only called from FlashStatusHandler. The button appears in the info column only when the
		/// flash settings enable Advanced. It latches, and its State opens or closes the advanced
		/// panel.
		/// </summary>
		private void CreateAdvancedButton()
		{
			FlashSettings.Advanced.Load();
			if ((bool)FlashSettings.Advanced.GetValue("Advanced", "Enabled", false))
			{
				cmdAdvanced = new UIControls.PlainButton(NextButtonLoc(BtnClass.info), "BodyBtnNormal.png", "BodyBtnDown.png", "Advanced", new EventHandler(cmdAdvanced_Action));
				cmdAdvanced.Momentary = false;
				Controls.Add(cmdAdvanced);
			}

		}

		private void cmdAdvanced_Action(Object sender, EventArgs e)
		{
			ShowPanel(((UIControls.TouchButton)sender).State);
		}

		private void CreateExternalButton()
		{
			cmdExternal = CreateSubPanelButton(NextButtonLoc(BtnClass.setting), "PCBtnNormal.png", "PCBtnDown.png", "External PC Control", new EventHandler(cmdExternal_Action));
			Controls.Add(cmdExternal);
		}

		/// <summary>
		/// Disables the on-screen user interface in the saved settings, then reinitialises the
		/// instrument link.
		/// </summary>
		private void cmdExternal_Action(Object sender, EventArgs e)
		{
			Beltetro.LLC.Client.ConfigSettings.Application.SetValue("UserInterface", "Enabled", false);
			Beltetro.LLC.Client.ConfigSettings.Application.Save();
			Instrument.Initialize();
		}

		/// <summary>
		/// Parent must be a Form1, or the cast throws InvalidCastException.
		/// </summary>
		private void ShowPanel(bool state)
		{
			((Form1)Parent).ShowAdvancedPanel(state);
		}


		////////////////////////////////////////
		// Detail Button
		////////////////////////////////////////
		private void CreateDetailsButton()
		{
			// The pad is parented to this panel's parent and not to the panel itself, so it can
			// float over the whole tab at (110, 95).
			detailsPad.SetParent(Parent);
			detailsPad.Location = new System.Drawing.Point(110, 95);
			detailsPad.ClosedAction += new EventHandler(detailsPad_ClosedAction);

			Point loc = NextButtonLoc(BtnClass.info);
			cmdDetails = CreateSubPanelButton(loc, "InfoBtnNormal.png", "InfoBtnDown.png", "Information", new EventHandler(cmdDetails_Action));
			cmdDetails.Momentary = false;
			cmdDetails.DownTextColor = Color.Black;
			Controls.Add(cmdDetails);

		}

		/// <summary>
		/// Releases the modal lock taken in cmdDetails_Action and pops the latching Information
		/// button back up.
		/// </summary>
		private void detailsPad_ClosedAction(Object sender, EventArgs e)
		{
			UIControls.ButtonManager.ModalControl(this.detailsPad, false);
			this.cmdDetails.State = false;
		}

		/// <summary>
		/// Acts as a toggle. A second press while the pad is visible closes it. Otherwise fields
		/// are refreshed from the instrument and the pad is shown as the modal control.
		/// </summary>
		private void cmdDetails_Action(Object sender, EventArgs e)
		{
			if (detailsPad.Visible == true)
			{
				detailsPad.Close();
				return;
			}
			SetValues();
			UIControls.ButtonManager.ModalControl(detailsPad, true);
			detailsPad.ShowPad();
		}

		/// <summary>
		/// Moves the chosen column's stored position down one pitch and returns the new point, e.g.
		/// the third setting call returns (347, 185). Every call changes the layout, so buttons
		/// must be created in display order.
		/// </summary>
		private Point NextButtonLoc(BtnClass btnClass)
		{
			switch (btnClass)
			{
				case BtnClass.info:
					infoBtnsLoc.Y += vertBtnSpace;
					return infoBtnsLoc;
				case BtnClass.setting:
					settingBtnsLoc.Y += vertBtnSpace;
					return settingBtnsLoc;
			}
			return new Point();
		}

		private void SetValues()
		{
			// Fields are cleared first so values from an earlier opening do not linger when a
			// detector is unavailable.
			detailsPad.ClearAll();
			detailsPad.UIValue.Text = BuildVersionString();
			Beltetro.LLC.Client.InstrumentConfig ic = Instrument.Config;

			if (ic != null)
			{
				String snString = "SN:{0}";
				detailsPad.ModulusValue.Text = String.Format(snString, ic.Instrument.sn);
				detailsPad.LLCValue.Text = "";
				detailsPad.FWValue.Text = String.Format("{0} (Rev {1})  {2}", ic.Controller.fw_id,
							 ic.Controller.fw_rev, ic.LoaderVersion);
				detailsPad.FPGAValue.Text = String.Format("{0}", ic.Controller.fp_rev);
				detailsPad.NVRAMValue.Text = String.Format("{0}", ic.Controller.nv_rev);

				try
				{
					if (Instrument.Status.FluoroAvailable)
					{
						Beltetro.LLC.Structures.HD_FLUO fluo = Instrument.GetFluoParams();
						detailsPad.FluoValue.Text = String.Format(snString, fluo.hsn);

						// The filter line is filled only when a filter is fitted, showing its
						// serial number followed by its fsg value.
						if (fluo.fsg != "NOFILTER")
							detailsPad.FilterValue.Text = String.Format(snString + " {1}", fluo.fsn, fluo.fsg);
					}

					if (Instrument.Status.LumoAvailable)
					{
						Beltetro.LLC.Structures.HD_LPMT lumo = Instrument.GetLPMTParams();
						detailsPad.LumValue.Text = String.Format(snString, lumo.sn);
					}

					if (Instrument.Status.AbsAvailable)
					{
						Beltetro.LLC.Structures.HD_ABSB abs = Instrument.GetABSBParams();
						detailsPad.AbsValue.Text = String.Format(snString, abs.sn);
					}
				}
				catch
				{
					detailsPad.FilterValue.Text = "Not available,instrument busy";

				}
			}
		}

		/// <summary>
		/// Saves the chosen port name to the Communications settings, then reinitialises the
		/// instrument so the new port takes effect.
		/// </summary>
		private void portComboBox_SelectedValueChanged(Object sender, EventArgs e)
		{
			Beltetro.LLC.Client.ConfigSettings.Application.Load();
			Beltetro.LLC.Client.ConfigSettings.Application.SetValue("Communications", "SerialPort", portComboBox.Text);
			Beltetro.LLC.Client.ConfigSettings.Application.Save();
			Instrument.Initialize();
		}

		private void CreatePortLabel()
		{
			portLabel = new Label();
			portLabel.Font = new Font("Tahoma", 14, FontStyle.Regular);
			portLabel.BackColor = subPanelBackColor;
			portLabel.Size = new Size(156, 23);
			// Placed to the right of the combo box, so portComboBox must be created first.
			portLabel.Location = new Point(portComboBox.Right, portComboBox.Top);
			portLabel.Text = "Instrument Port";
			portLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			Controls.Add(portLabel);
		}

		//facility for the buttons to know when a run is in progress
		public void InstrumentRunStateChanged(InstrumentStatus newStatus)
		{
			// StartingRun and Running hide the external-control, update and port controls and lock
			// the heater controls. Every other state shows and unlocks them. Null checks cover
			// controls that have not been created yet.
			if ((newStatus.RunState == RunState.StartingRun) || (newStatus.RunState == RunState.Running))
			{
				if (cmdExternal != null)
					cmdExternal.Visible = false;

				if (cmdUpdate != null)
					cmdUpdate.Visible = false;

				if (portComboBox != null)
					portComboBox.Visible = false;

				if (portLabel != null)
					portLabel.Visible = false;

				if (cmdHeater != null)
					cmdHeater.InActive = true;

				if (cmdTargetTemp != null)
					cmdTargetTemp.InActive = true;
			}
			else
			{
				if (cmdExternal != null)
					cmdExternal.Visible = true;
				if (cmdUpdate != null)
					cmdUpdate.Visible = true;

				if (portComboBox != null)
					portComboBox.Visible = true;

				if (portLabel != null)
					portLabel.Visible = true;

				if (cmdHeater != null)
					cmdHeater.InActive = false;

				if (cmdTargetTemp != null)
					cmdTargetTemp.InActive = false;
			}
		}

		public void DisplayTab(bool state)
		{

			// When the tab is hidden, an open advanced panel is closed and its button released, so
			// it does not stay open over other tabs.
			if (state == false && cmdAdvanced != null)
			{
				ShowPanel(false);
				cmdAdvanced.State = false;
			}
			serviceHeader.Display(state);
			this.Visible = state;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			e.Graphics.DrawImage(subPanelArt, panelGap, panelTop);
			// The second image is right-aligned so that its right edge sits at x = 630.
			e.Graphics.DrawImage(subPanelArt, 630 - subPanelArt.Width, panelTop);
		}

		private void ServiceTabPanel_MouseDown(object sender, MouseEventArgs e)
		{

			// A miss sound is played only when EndSleepMode returns false.
			if (UIControls.Sleep.EndSleepMode() == false)
			{
				UIControls.Sounds s = new UIControls.Sounds();
				s.Miss();
			}
		}
		/// <summary>
		/// Shows both heater controls only when the instrument supports heating, and syncs the
		/// toggle to the reported heater state. Otherwise both are hidden.
		/// </summary>
		public void UpdateHeaterButton()
		{
			if (Instrument.IsHeatingSupported())
			{
				cmdHeater.Visible = true;
				cmdTargetTemp.Visible = true;
				this.Instrument_HeaterActivationChange();
				return;
			}
			cmdHeater.Visible = false;
			cmdTargetTemp.Visible = false;

		}
	}
}
