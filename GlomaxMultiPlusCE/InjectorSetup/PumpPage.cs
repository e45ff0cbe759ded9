/*
 * Runs the injector care steps (prime, standard or custom flush, and purge) as sub-pages of one
 * wizard page, chosen by the setup wizard's selected action. A pump button starts a pump sequence
 * on the instrument, and its progress callback updates the shared progress dialog on the UI
 * thread. Instrument status events watch the pump state: a change to Running shows that dialog,
 * and a change to RunComplete closes it, records which step finished and moves the wizard on.
 * Completion flags then decide the press text, whether Next is shown and the results listed beside
 * each step. Reset clears those flags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace Modulus.InjectorSetup
{
	/// <summary>
	/// Injector Priming / Flushing / Product Retrieval page 
	/// </summary>
	public class PumpPage : WizardComplexPage
	{
		private PlainButton cmdPump;
		private PlainButton cmdLongPump;
		private PlainButton cmdDoor;
		private TouchLabel selectText;
		private NumberSettingControl cmdCycles;
		private Label cyclesSettingMessage;
		private bool primeCompleted = false;
		private bool purgeCompleted = false;
		/// <summary>
		/// Number of custom flush sequences finished; each successful completion adds one.
		/// </summary>
		private int customFlushesCompleted = 0;
		/// <summary>
		/// One flag per standard flush step (water, ethanol, water, air), indexed by sub-page minus
		/// one because sub-page 0 is the tray step.
		/// </summary>
		private bool[] stdFlushCompleted = new bool[4];
		/// <summary>
		/// pumpState is the latest state read from status, and lastPumpState is the one last acted
		/// on, so each change is handled once even when status events repeat.
		/// </summary>
		private RunState pumpState;
		private WizardBase mainWizard;
		private RunState lastPumpState;

		private const int settingLeft = 190;
		private const int settingTop = 10;
		private const int settingMessTop = 280;
		private const int settingMessLeft = 60;
		private const int settingMessWidth = 360;
		private const int settingMessHeight = 60;
		Point actionBtnLoc = new Point(180, 150);
		Point longActionBtnLoc = new Point(133, 150);
		const int selectTextLeft = 20;
		const int selectTextTop	= 200;
		const int selectTextWidth = 420;
		const int selectTextHeight = 60;
		
		public PumpPage(Control parent, string title) : base(parent, title)
		{
			// The parent must be a WizardBase or this cast throws; the page later calls its
			// NextPage after an action completes.
			mainWizard = (WizardBase)parent;

			// Status events drive the pump dialog and all completion handling in
			// PumpPage_InstrumentStatus.
			UIManager.Instance().InstrumentStatus += new EventHandler(PumpPage_InstrumentStatus);

			// create the select text
			selectText = new TouchLabel();
			selectText.Location = new Point(selectTextLeft, selectTextTop);
			selectText.Size = new Size(selectTextWidth, selectTextHeight);
			selectText.Font = Guide.MediumFont;
			selectText.TextAlign = ContentAlignment.TopCenter;
			this.Controls.Add(selectText);
			selectText.BringToFront();

		}

		private void PumpPage_InstrumentStatus(object sender, EventArgs e)
		{
			pumpState = Instrument.Status.PumpState;
			// Only a change of pump state is acted on, so repeated events reporting the same state
			// do nothing.
			if (pumpState != lastPumpState)
			{
				lastPumpState = pumpState;
				
				if (pumpState == RunState.Running)
				{ 
					DisplayPumpDialog();
				}

				if (pumpState == RunState.RunComplete)
				{
					Instrument.PumpStatus(RunState.Ready);

					// A step counts as completed only if the progress dialog was still open and no
					// pump error is recorded. A completion that arrives with the dialog already
					// closed records nothing and does not advance the wizard.
					if (SetupWizard.progressDialog.Visible)
					{
						SetupWizard.progressDialog.progressBar.Value = SetupWizard.progressDialog.progressBar.Minimum;
						SetupWizard.progressDialog.ForceClose();
						if (Instrument.Status.PumpError == null)
							ActionCompleted();
					}

					if (Instrument.Status.PumpError != null)
					{ 
						Exception exc = Instrument.Status.PumpError;
						Instrument.ClearPumpError();
						// A missing tray is recognised by this exact message text and shown as a
						// simple dialog; any other error goes to the error dialog together with
						// the exception.
						if (exc.Message == "No Plate Detected")
						{
							DialogFrm dialogFrm = new DialogFrm();
							dialogFrm.MessageIcon = System.Windows.Forms.MessageBoxIcon.Error;
							dialogFrm.Show("Instrument Problem", "No tray in instrument", -1, DialogButtons.OK, null);
						}
						else
						{
							ErrorDialog errDialog = new ErrorDialog();
							errDialog.Location = new Point(158, 145);
							errDialog.SetParent(Parent);
							errDialog.Show("Injector Error", exc.Message, exc);
						}
					}
				}
			}
		}		

		/// <summary>
		/// Records which action finished, then rebuilds the current sub-page and moves the wizard
		/// on. For a standard flush, sub-pages 1 to 4 map to flags 0 to 3; e.g. finishing the
		/// ethanol step on sub-page 2 sets stdFlushCompleted[1].
		/// </summary>
		private void ActionCompleted()
		{
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					primeCompleted = true;
				break;
				case ActionOptions.flush:

					if (SetupWizard.FlushType == FlushOptions.standard)
					{ 
						stdFlushCompleted[SubPageIndex - 1] = true;
					}
					else
					{
						customFlushesCompleted ++;
					}

				break;
				case ActionOptions.purge:
					purgeCompleted = true;
				break;
			}

			// Reconfiguring first updates the press text and Next button from the new flags before
			// the wizard is asked to move on.
			ConfigureSubPage();
			mainWizard.NextPage();
		}

		public override Help.Keys HelpKey 
		{ 
			get 
			{
				// The help topic follows the selected action; any other value falls back to the
				// general injector care topic.
				switch (SetupWizard.Actions)
				{
					case ActionOptions.prime:
						return Help.Keys.InjectorPrime;
					case ActionOptions.flush:
						return Help.Keys.InjectorFlush;
					case ActionOptions.purge:
						return Help.Keys.InjectorRetrieval;
					default:
						return Help.Keys.InjectorCare;
				}
			} 
		}

		protected override void CreateControls()
		{
			cyclesSettingMessage = new Label();
			cyclesSettingMessage.Size = new Size(settingMessWidth, settingMessHeight);
			cyclesSettingMessage.Location = new Point(settingMessLeft, settingMessTop);
			cyclesSettingMessage.Font = Guide.SmallFont;
			cyclesSettingMessage.Text = SetupWizard.GetResString("cyclesSettingMessage");

			Point loc = new Point(settingLeft, settingTop);
			string label = SetupWizard.GetResString("cyclesPreLabel");
			// Cycles use the setup wizard's own number pad and are limited to 1 to 9 in whole
			// steps. ConfigureSubPage hides the control except on the custom flush cycles
			// sub-page.
			cmdCycles = new NumberSettingControl(SetupWizard.SetupNumPad, loc, label, "");
			cmdCycles.MinValue = 1;
			cmdCycles.MaxValue = 9;
			cmdCycles.StepValue = 1;
			cmdCycles.UseBackColor = true;
			cmdCycles.BackColor = Guide.WizBackColor;
			cmdCycles.ClosePadOnEdit = false;
			cmdCycles.InActive = true;
			cmdCycles.EditedAction += new NumberSettingControl.EditedEventHandler(cmdCycles_Action);
		
			this.Controls.Add(cyclesSettingMessage);
			this.Controls.Add(cmdCycles);
			cmdCycles.BringToFront();
			cyclesSettingMessage.BringToFront();

			// Both pump buttons use the same handler. ConfigureSubPage shows the long one only for
			// purge and the normal one for prime and flush.
			CreatePumpButton();
			CreateLongPumpButton();

			cmdDoor = SetupWizard.CreateDoorButton();
			this.Controls.Add(cmdDoor);
			cmdDoor.BringToFront();
		}

		private void CreatePumpButton()
		{
			// The "temp" label is replaced by DisplayPumpButton before the button is made visible.
			cmdPump = new PlainButton(actionBtnLoc, "BodyBtnNormal.png", "BodyBtnDown.png", "temp", new EventHandler(cmdPump_Action));

			this.Controls.Add(cmdPump);
			cmdPump.BringToFront();
		}

		private void CreateLongPumpButton()
		{
			cmdLongPump = new PlainButton(longActionBtnLoc, "BodyBtnLongNormal.png", "BodyBtnLongDown.png", "temp", new EventHandler(cmdPump_Action));

			this.Controls.Add(cmdLongPump);
			cmdLongPump.BringToFront();
		}

		/// <summary>
		/// Builds the modal progress dialog from the action and injector choices. Resource keys are
		/// a verb plus an injector suffix; e.g. a flush on injector 2 gives "flushingInjector2".
		/// Unknown values fall back to priming and injector 1.
		/// </summary>
		private void DisplayPumpDialog()
		{
			// Status can report Running again while the dialog is up; returning here keeps it from
			// being shown twice.
			if (SetupWizard.progressDialog.Visible) return;

			SetupWizard.progressDialog.DialogIcon = "pumpIcon.png";
			SetupWizard.progressDialog.Modal = true;

			string resVerb;
			string resAction;
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					resVerb = "priming";
					resAction = "injectorPrime";
				break;
				case ActionOptions.flush:
					resVerb = "flushing";
					resAction = "injectorFlush";
				break;
				case ActionOptions.purge:
					resVerb = "purging";
					resAction = "injectorPurge";
				break;
				default:
					resVerb = "priming";
					resAction = "injectorPrime";
				break;
			}

			string text;
			switch (SetupWizard.Injectors)
			{
				case InjectorOptions.injector1:
					text = SetupWizard.GetResString(resVerb + "Injector1");
				break;
				case InjectorOptions.injector2:
					text = SetupWizard.GetResString(resVerb + "Injector2");
				break;
				case InjectorOptions.bothInjectors:
					text = SetupWizard.GetResString(resVerb + "BothInjectors");
				break;
				default:
					text = SetupWizard.GetResString(resVerb + "Injector1");
				break;
			}

			// Progress restarts at the minimum; the pump callback later sets Maximum to the total
			// stroke count.
			SetupWizard.progressDialog.progressBar.Value = SetupWizard.progressDialog.progressBar.Minimum;

			// Cancel on the dialog routes to cmdPumpCancel_Action, which decides whether to stop
			// the pump.
			SetupWizard.progressDialog.Show(SetupWizard.GetResString(resAction), text, DialogButtons.Cancel, new System.EventHandler(this.cmdPumpCancel_Action));
		}		
		
		private void cmdPump_Action(object sender, EventArgs e)
		{
			StartPumpAction();
		}

		private void StartPumpAction()
		{
			// Cycles are passed only for a custom flush; every other action sends 0.
			int cycles = 0;
			if (SetupWizard.FlushType == FlushOptions.custom)
			{
				cycles = SetupWizard.FlushCycles;
			}

			Instrument.StartPumpSequence(SetupWizard.Injectors, SetupWizard.Actions, cycles, new PumpCallback(PumpProgress));
		}

		private void PumpProgress(int currentStroke, int totalStrokes)
		{
			// Invoke runs the update on the thread that owns this page, as WinForms controls
			// require, and blocks until it is done.
			this.Invoke(new PumpCallback(UpdateProgressBar), new object[]{currentStroke, totalStrokes});
		}

		private void UpdateProgressBar(int currentStroke, int totalStrokes)
		{
			// Maximum is set before Value so a stroke count above the old Maximum stays in range;
			// e.g. stroke 12 of 20 with an old Maximum of 10 would otherwise be rejected by the
			// progress bar.
			SetupWizard.progressDialog.progressBar.Maximum = totalStrokes;
			SetupWizard.progressDialog.progressBar.Value = currentStroke;
		}

		private void cmdPumpCancel_Action(object sender, EventArgs e)
		{
			// Clicks are ignored once the pump is Ready; otherwise the sequence is stopped only
			// when the dialog result is Cancel.
			if (pumpState == RunState.Ready) return;

			if (SetupWizard.progressDialog.DialogResult == System.Windows.Forms.DialogResult.Cancel)
			{
				Instrument.StopPumpSequence();
			}
		}

		protected override void SubPageChanged()
		{
			// Controls are reconfigured only while the page is active, but the step result strings
			// are refreshed either way.
			if (this.Active)
			{
				ConfigureSubPage();
			}
			SetResultStrings();
		}

		public override void Reset()
		{
			primeCompleted = false;
			purgeCompleted = false;
			customFlushesCompleted = 0;
			// Every completion flag is cleared, so the result list and the Next button start fresh
			// for a new pass.
			for (int i = 0; i <= stdFlushCompleted.GetUpperBound(0); i++)
			{
				stdFlushCompleted[i] = false;
			}
			base.Reset();
		}

		private void DisplayPumpButton(string labelRes)
		{
			cmdPump.Text = SetupWizard.GetResString(labelRes);
			cmdPump.Visible = true;
			// The prompt wraps the localised button text in fixed English words, e.g. a label of
			// Prime gives "Select Prime to start."
			selectText.Text = "Select " + cmdPump.Text + " to start.";
		}

		private void DisplayLongPumpButton(string labelRes)
		{
			cmdLongPump.Text = SetupWizard.GetResString(labelRes);
			cmdLongPump.Visible = true;
			selectText.Text = "Select " + cmdLongPump.Text + " to start.";
		}

		private void ConfigureSubPage()
		{
			// Every optional control is hidden and Next is made visible first, so each case turns
			// on only what its step needs. Steps that require a finished action then hide Next
			// until it is done.
			cmdPump.Visible = false;
			cmdLongPump.Visible = false;
			cmdDoor.Visible = false;
			selectText.Text = "";
			cyclesSettingMessage.Visible = false;
			cmdCycles.Visible = false;
			PressText = "";
			WizardBase.NextButtonVisible = true;

			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					ConfigurePrimePage();
				break;
				case ActionOptions.flush:
					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						ConfigureStandardFlushPage();
					}
					else
					{
						ConfigureCustomFlushPage();
					}
				break;
				case ActionOptions.purge:
					BodyText = SetupWizard.GetResString("purgeMessage");
					// Purge has no sub-pages: one long button, and Next stays hidden until a purge
					// completes.
					DisplayLongPumpButton("reversePurge");
					if (purgeCompleted)
					{
						PressText = SetupWizard.GetResString("purgeCompleted");
					}
					else
					{
						WizardBase.NextButtonVisible = false;
					}
				break;
			}
		}

		private void ConfigurePrimePage()
		{
			switch(SubPageIndex)
			{
				// Sub-page 0 asks for the tray and shows the door button. Sub-page 1 shows the
				// prime button, and Next appears only after a prime completes.
				case 0:
					BodyText = SetupWizard.GetResString("trayMessage");
					PressText = SetupWizard.GetResString("continuePress");
					cmdDoor.Visible = true;
				break;
				case 1:
					BodyText = SetupWizard.GetResString("primeMessage");
					DisplayPumpButton("prime");
					if (primeCompleted)
					{
						PressText = SetupWizard.GetResString("primeCompleted");
					}
					else
					{
						WizardBase.NextButtonVisible = false;
					}
				break;
			}
		}

		private void ConfigureStandardFlushPage()
		{
			switch (SubPageIndex)
			{
				case 0:
					BodyText = SetupWizard.GetResString("trayMessage");
					PressText = SetupWizard.GetResString("continuePress");
					cmdDoor.Visible = true;
				break;
				case 1:
					// Unlike prime, standard flush steps leave Next visible, so any step can be
					// passed over; SetResultStrings then lists it as skipped.
					BodyText = SetupWizard.GetResString("waterMessage");
					if (stdFlushCompleted[0])
					{
						PressText = SetupWizard.GetResString("waterCompleted");
					}
					DisplayPumpButton("flush");
				break;
				case 2:
					BodyText = SetupWizard.GetResString("ethanolMessage");
					if (stdFlushCompleted[1])
					{
						PressText = SetupWizard.GetResString("ethanolCompleted");
					}
					DisplayPumpButton("flush");
				break;
				case 3:
					BodyText = SetupWizard.GetResString("waterMessage");
					if (stdFlushCompleted[2])
					{
						PressText = SetupWizard.GetResString("waterCompleted");
					}
					DisplayPumpButton("flush");
				break;
				case 4:
					BodyText = SetupWizard.GetResString("airMessage");
					if (stdFlushCompleted[3])
					{
						PressText = SetupWizard.GetResString("airCompleted");
					}
					DisplayPumpButton("flush");
				break;			
			}
		}

		private void ConfigureCustomFlushPage()
		{
			switch(SubPageIndex)
			{
				case 0:
					BodyText = SetupWizard.GetResString("trayMessage");
					PressText = SetupWizard.GetResString("continuePress");
					cmdDoor.Visible = true;
				break;
				case 1:
					// The cycles step shows the number control loaded with the stored cycle count
					// and opens it for editing.
					BodyText = "";
					
					cyclesSettingMessage.Visible = true;
					cmdCycles.CurrentValue = SetupWizard.FlushCycles;
					cmdCycles.Visible = true;
					cmdCycles.Editing = true;
				break;
				case 2:
					BodyText = SetupWizard.GetResString("flushMessage");
		
					// Next stays hidden until at least one custom flush completes. The text then
					// uses the singular key for exactly 1 and the plural key otherwise, e.g. "3"
					// followed by the flushesCompleted text.
					if (customFlushesCompleted > 0)
					{
						if (customFlushesCompleted == 1)
						{
							PressText = String.Format("{0} {1}", customFlushesCompleted, SetupWizard.GetResString("flushCompleted"));
						}
						else
						{
							PressText = String.Format("{0} {1}", customFlushesCompleted, SetupWizard.GetResString("flushesCompleted"));
						}
					}
					else
					{
						WizardBase.NextButtonVisible = false;
					}

					DisplayPumpButton("flush");
				break;
			}
		}

		/// <summary>
		/// Only the cycles step has a setting, so every other sub-page returns true. The cycle
		/// count is stored even if EditComplete fails, and the pad is closed only on success.
		/// </summary>
		protected override bool SaveSetting(int index)
		{
			bool result = true;

			if (cmdCycles.Visible)
			{
				result = cmdCycles.EditComplete();
				SetupWizard.FlushCycles = (int)cmdCycles.CurrentValue;
				if (result)
				{
					SetupWizard.SetupNumPad.Visible = false;
				}
			}

			return result;
		}

		private void cmdCycles_Action(object sender, NumberSettingControl.LimitsEventArgs le)
		{
			// Only out-of-range edits show a warning, reporting the typed value and the value it
			// was replaced with. The range text is fixed, so it must match the MinValue and
			// MaxValue set in CreateControls.
			if (le.OutOfLimits)
			{
				Dialog dialog = new UIControls.Dialog("DialogLarge.png");
				dialog.SetParent(mainWizard);
				dialog.Modal = true;
				dialog.MessageIcon = System.Windows.Forms.MessageBoxIcon.Warning;
				dialog.Show("Flush Cycles Error", 
					String.Format("Changed {0} to {1}\r\n\r\nRange 1 - 9 cycles", le.EditValue, le.ReplaceValue),
					DialogButtons.OK, null);
			}
		}
		protected override void SetSubTitles()
		{
			// Sub-page counts match the step lists built in SetSubValues: 2 for prime, 5 for
			// standard flush and 3 for custom flush. Purge sets 0 and leaves subTitles as it was.
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					this.subTitles = new string[1];
					subTitles[0] = SetupWizard.GetResString("prime");
					subPageCount = 2;
				break;
				case ActionOptions.flush:
					this.subTitles = new string[1];
					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						subTitles[0] = SetupWizard.GetResString("standardFlush");
						subPageCount = 5;
					}
					else
					{
						subTitles[0] = SetupWizard.GetResString("customFlush");
						subPageCount = 3;
					}
				break;
				case ActionOptions.purge:
					this.subPageCount = 0;
				break;
			}
		}

		public override String GetMainSubTitle()
		{
			string result = String.Empty;
			// Purge and any unknown action return an empty string.
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					result = SetupWizard.GetResString("prime");
				break;
				case ActionOptions.flush:
					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						result = SetupWizard.GetResString("standardFlush");
					}
					else
					{
						result = SetupWizard.GetResString("customFlush");
					}
				break;
			}
		
			return result;
		}

		protected override void SetSubValues()
		{
			// One list of step names per subtitle, whose entries line up with SubPageIndex; index
			// 0 is the tray step for prime and both flush types, and purge has no list.
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					this.subValues = new string[1][];
					subValues[0] = new string[2];

					subValues[0][0] = SetupWizard.GetResString("tray");
					subValues[0][1] = SetupWizard.GetResString("prime");
				break;
				case ActionOptions.flush:

					this.subValues = new string[1][];

					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						subValues[0] = new string[5];
						subValues[0][0] = SetupWizard.GetResString("tray");
						subValues[0][1] = SetupWizard.GetResString("water");
						subValues[0][2] = SetupWizard.GetResString("ethanol");
						subValues[0][3] = SetupWizard.GetResString("water");
						subValues[0][4] = SetupWizard.GetResString("air");
					}
					else
					{
						subValues[0] = new string[3];
						subValues[0][0] = SetupWizard.GetResString("tray");
						subValues[0][1] = SetupWizard.GetResString("cycles");
						subValues[0][2] = SetupWizard.GetResString("flush");
					}
				break;
				case ActionOptions.purge:
					this.subValues = null;
				break;
			}
		}

		// Show how far the action has come beside the steps in the progress list
		private void SetResultStrings()
		{
			// The lists are rebuilt first so the suffixes below are not appended again on repeated
			// calls.
			SetSubValues();
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					if (primeCompleted)
						subValues[0][1] += ": " + SetupWizard.GetResString("completed");
					break;
				case ActionOptions.flush:
					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						// A standard step gets a suffix once it is passed or completed. E.g. on
						// sub-page 3, water and ethanol show completed or skipped, while the
						// second water step shows a suffix only if already done.
						for (int i = 0; i < stdFlushCompleted.Length; i++)
							if (SubPageIndex > i + 1 || stdFlushCompleted[i])
								subValues[0][i + 1] += ": " + StdFlushResult(i);
					}
					else
					{
						// A custom flush shows the cycle count once past the cycles step, and the
						// number of finished flushes once any has run.
						if (SubPageIndex > 1)
							subValues[0][1] += ": " + SetupWizard.FlushCycles;
						if (customFlushesCompleted > 0)
							subValues[0][2] += ": " + CustomFlushResult();
					}
					break;
			}
		}

		private String CustomFlushResult()
		{
			// E.g. 2 finished flushes give "2" followed by the completed resource text.
			if (customFlushesCompleted == 0)
			{ 
				return "Skipped";
			}
			else
			{
				return String.Format("{0} {1}", customFlushesCompleted, SetupWizard.GetResString("completed"));

			}
		}

		private String StdFlushResult(int index)
		{
			// Maps a standard flush flag to the completed or skipped resource text used in the
			// step list.
			if (stdFlushCompleted[index])
			{ 
				return SetupWizard.GetResString("completed");
			}
			else
			{
				return SetupWizard.GetResString("skipped");
			}
		}

		public override string[] GetSubTitles(bool preActive)
		{
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					return subTitles;

				case ActionOptions.flush:
					return subTitles;


				case ActionOptions.purge:
					// For purge, the page result is set here from the completion flag before the
					// base subtitles are returned.
					if (purgeCompleted)
					{
						Result = SetupWizard.GetResString("completed");
					}
					else
					{
						Result = SetupWizard.GetResString("skipped"); 
					}
					return base.GetSubTitles(preActive);

				default:
					return base.GetSubTitles(preActive);
			}
		}
	}
}
