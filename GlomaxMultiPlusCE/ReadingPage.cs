/*
 * A wizard page that edits the per-injector volume, delay and integration time of the RunWizard
 * protocol using a single number control reconfigured for each sub page. Sub pages run injector by
 * injector with subItemCount items each, so a sub page index splits into an injector row (index /
 * subItemCount) and a setting (index % subItemCount). With no injector on there are no sub pages,
 * and only the integration time is edited. SetSubTitles sizes the sequence, DisplaySettingLabels
 * loads the control, SaveSetting writes it back, and SetResultStrings fills the progress list.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Resources;

#endregion

namespace Modulus
{
	public class ReadingPage : WizardComplexPage
	{
		const int settingLeft = 190;
		const int settingTop = 10;

		const int settingMessTop  = 280;
		const int settingMessLeft = 60;
		const int settingMessWidth = 360;
		const int settingMessHeight = 60;

		UIControls.NumberSettingControl cmdSetting;
		UIControls.TouchLabel settingMessage;
		bool integration = true;
		int subItemCount = 3;

        /// <summary>
        /// The values serve both as the item position within an injector's sub pages and as the
        /// number control's ButtonIndex.
        /// </summary>
        enum settingType { volume, delay, integration };

		/// <summary>
		/// Three items per injector with integration, two without. With two, index % 2 never
		/// reaches the integration item, so integration time is neither shown nor saved on sub
		/// pages.
		/// </summary>
		public bool Integration 
		{ 
            get { return integration; } 
            set 
            { 
                integration = value;
                if (integration == true)
                    subItemCount = 3;
                else
                    subItemCount = 2;
            }
        }

		public ReadingPage(Control parent, string title) : base(parent, title)
		{
		}

		/// <summary>
		/// The control starts inactive with the volume range; DisplaySettingLabels sets the real
		/// labels, range and value for each sub page.
		/// </summary>
		protected override void CreateControls()
		{
			settingMessage = new UIControls.TouchLabel();
			settingMessage.Size = new Size(settingMessWidth, settingMessHeight);
			settingMessage.Location = new Point(settingMessLeft, settingMessTop);
			settingMessage.Font = Guide.SmallFont;
			settingMessage.Text = "ipso facto";

			Point p = new Point(settingLeft, settingTop);
			cmdSetting = new UIControls.NumberSettingControl(Guide.GuideNumPad,p, "pre", "post");
			cmdSetting.MinValue = 25;
			cmdSetting.MaxValue = 200;
			cmdSetting.StepValue = 5;
			cmdSetting.UseBackColor = true;
			cmdSetting.BackColor = Guide.WizBackColor;
			cmdSetting.ClosePadOnEdit = false;
			cmdSetting.InActive = true;
			cmdSetting.EditedAction += new UIControls.SettingControl.EditedEventHandler(cmdSetting_Action);

			this.Controls.Add(settingMessage);
			this.Controls.Add(cmdSetting);
			settingMessage.BringToFront();
			cmdSetting.BringToFront();
		}

		/// <summary>
		/// Returns the control's EditComplete result, and the number pad is hidden only when that
		/// is true. Example with both injectors and three items: index 4 gives row 4 / 3 = 1 and
		/// item 4 % 3 = 1, so the delay for row 1 is stored. With only the right injector on, row 0
		/// is redirected to Right.
		/// </summary>
		protected override bool SaveSetting(int index)
		{
			bool saved = true;
			if(saved = cmdSetting.EditComplete())
			{
				Guide.GuideNumPad.Visible = false;
			}

            if (subPageCount == 0)
            {
                SaveReading((InjectorID)(index / subItemCount));
            }
            else
            {
                InjectorID readingID = (InjectorID)(index / subItemCount);
                if (!RunWizard.Protocol.GetInject(InjectorID.Left))
                    readingID = InjectorID.Right;

                switch (index % subItemCount)
                {
                    case(int)settingType.volume:
                        // Volume is stored as a whole number, so any fraction of the entry is
                        // dropped.
                        RunWizard.Protocol.SetVolume(readingID, (int)cmdSetting.CurrentValue);
                        break;
                    case (int)settingType.delay:
                        RunWizard.Protocol.SetDelay(readingID, cmdSetting.CurrentValue);
                        break;
                    case (int)settingType.integration:
                        SaveReading(readingID);
                        break;
                }
            }

			return saved;

		}

		/// <summary>
		/// Runs after an edit; only an out-of-limits entry gets a modal message, shown in a new
		/// large dialog on the grandparent, with the entered and replacement values. ButtonIndex,
		/// set per sub page by DisplaySettingLabels, picks the matching range text.
		/// </summary>
		private void cmdSetting_Action(Object sender, UIControls.SettingControl.LimitsEventArgs le)
		{
			if (le.OutOfLimits)
			{
				UIControls.Dialog dlg = new UIControls.Dialog("DialogLarge.png");
				dlg.SetParent(Parent.Parent);
				dlg.BringToFront();
				dlg.Modal = true;
				dlg.MessageIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;

                switch (((UIControls.SettingControl)sender).ButtonIndex)
                {
                    case ((int)settingType.volume):
                        dlg.Show("Injector Volume Error",
                            string.Format(
                "Changed {0} to {1}\r\n\r\nRange 25ul - 200ul in steps of 5ul",
                le.EditValue, le.ReplaceValue),
                UIControls.DialogButtons.OK, null);
                        break;

                    case (int)settingType.delay:
                        dlg.Show("Injector Delay Error",
                            string.Format(
                "Changed {0} to {1}\r\n\r\nRange 0.5s-1000s in steps of 0.1s",
                le.EditValue, le.ReplaceValue),
                UIControls.DialogButtons.OK, null);
                        break;

                    case (int)settingType.integration:
                        dlg.Show("Integration Time Error",
                            string.Format(
                "Changed {0} to {1}\r\n\r\nRange 0.1s - 10s in steps of 0.1s",
                le.EditValue, le.ReplaceValue),
                UIControls.DialogButtons.OK, null);
                        break;

                    default:
                        dlg.Show("Entry Error", string.Format(
                    "Changed {0} to {1}\r\n\r\n", le.EditValue, le.ReplaceValue), UIControls.DialogButtons.OK, null);
                        break;
                }
			}
		}

		private void SaveReading(InjectorID injectorID)
		{
			RunWizard.Protocol.SetIntegrationTime(injectorID, cmdSetting.CurrentValue);
		}

		/// <summary>
		/// The control is relabelled only while the page is active, but the result strings are
		/// rebuilt on every change, so the progress list also updates when the page is left.
		/// </summary>
		protected override void SubPageChanged()
		{
			if (Active)
				DisplaySettingLabels();
			SetResultStrings();
		}

		/// <summary>
		/// Makes the control visible and loads the item for SubPageIndex % subItemCount.
		/// ButtonIndex is set so the limit handler shows the matching range text, and the limits
		/// are set before the value is loaded.
		/// </summary>
		private void DisplaySettingLabels()
		{
			cmdSetting.Visible = true;
            if (subPageCount == 0)
            {
                DisplayReadingLabel();
            }
            else
            {
                switch (SubPageIndex % subItemCount)
                {
                    case (int)settingType.volume:
                        settingMessage.Text = Guide.Resources.GetString("readingVolumeMessage");
                        cmdSetting.PreLabel = Guide.Resources.GetString("volume");
                        cmdSetting.PostLabel = Guide.Resources.GetString("microliter");
                        cmdSetting.ButtonIndex = (int)settingType.volume;
                        cmdSetting.MinValue = 25;
                        cmdSetting.MaxValue = 200;
                        cmdSetting.StepValue = 5;
                        cmdSetting.Editing = true;
                        cmdSetting.CurrentValue = RunWizard.Protocol.GetVolume(ShownInjector());
                        break;

                    case (int)settingType.delay:
                        settingMessage.Text = Guide.Resources.GetString("readingDelayMessage");
                        cmdSetting.PreLabel = Guide.Resources.GetString("delay");
                        cmdSetting.PostLabel = Guide.Resources.GetString("seconds");
                        cmdSetting.ButtonIndex = (int)settingType.delay;
                        cmdSetting.MinValue = 0.5f;
                        cmdSetting.MaxValue = 1000;
                        cmdSetting.StepValue = 0.1f;
                        cmdSetting.Editing = true;
                        cmdSetting.CurrentValue = RunWizard.Protocol.GetDelay(ShownInjector());
                        break;

                    case (int)settingType.integration:
                        DisplayReadingLabel();
                        break;
                }
            }
			cmdSetting.Invalidate();
		}

		private void DisplayReadingLabel()
		{
 			settingMessage.Text = Guide.Resources.GetString("readingTimeMessage");
			cmdSetting.PreLabel = Guide.Resources.GetString("integration");
			cmdSetting.PostLabel = Guide.Resources.GetString("seconds");
			cmdSetting.ButtonIndex = (int)settingType.integration;
			cmdSetting.MinValue = 0.1f;
			cmdSetting.MaxValue = 10;
			cmdSetting.StepValue = 0.1f;
			cmdSetting.Editing = true;
			cmdSetting.CurrentValue = RunWizard.Protocol.GetIntegrationTime(ShownInjector());
		}

		// The injector whose settings the sub page shows: the one SaveSetting stores them for
		private InjectorID ShownInjector()
		{
			// Example: SubPageIndex 4 with three items gives (InjectorID)(4 / 3), that is injector
			// 1; with only the right injector on, every sub page maps to Right.
			if (subPageCount != 0 && !RunWizard.Protocol.GetInject(InjectorID.Left))
				return InjectorID.Right;
			return (InjectorID)(SubPageIndex / subItemCount);
		}

		/// <summary>
		/// Sizes the sub page sequence: none with no injectors, otherwise subItemCount per
		/// injector, so two injectors with integration give 3 * 2 = 6 sub pages. With one injector,
		/// the single title names whichever injector is on.
		/// </summary>
		protected override void SetSubTitles()
		{
            bool leftActive = RunWizard.Protocol.GetInject(InjectorID.Left);
            bool rightActive = RunWizard.Protocol.GetInject(InjectorID.Right);

            if (!leftActive && !rightActive)
            {
                Result = Guide.Resources.GetString("integration");
                Result += " " + cmdSetting.CurrentValue.ToString() + " s";
                subPageCount = 0;
            }
            else
            {
                if (leftActive == true && rightActive == true)
                {
                    subTitles = new string[2];
                    subTitles[0] = Guide.Resources.GetString("injector1");
                    subTitles[1] = Guide.Resources.GetString("injector2");
                    subPageCount = subItemCount * 2;
                }
                else
                {
                    subTitles = new string[1];
                    if (leftActive == true)
                        subTitles[0] = Guide.Resources.GetString("injector1");
                    else
                        subTitles[0] = Guide.Resources.GetString("injector2");
                    subPageCount = subItemCount;
                }
            }

		}

		/// <summary>
		/// Names the injector being edited. With both on, sub pages from subItemCount onward belong
		/// to injector 2 (for example, index 3 of 0 to 5). With only the right one on, it is always
		/// injector 2; with none, the result is empty.
		/// </summary>
		public override string GetMainSubTitle()
		{
            string result = Guide.Resources.GetString("injector1");

            bool leftActive = RunWizard.Protocol.GetInject(InjectorID.Left);
            bool rightActive = RunWizard.Protocol.GetInject(InjectorID.Right);

            if (leftActive && rightActive)
            {
                if (SubPageIndex >= subItemCount)
                    result = Guide.Resources.GetString("injector2");
            }
            else if (rightActive == true)
            {
                result = Guide.Resources.GetString("injector2");
            }

            if (!leftActive && !rightActive)
            {
                result = "";
            }

            return result;
        }


		private bool NoInjectors()
		{
            bool leftActive = RunWizard.Protocol.GetInject(InjectorID.Left);
            bool rightActive = RunWizard.Protocol.GetInject(InjectorID.Right);

            return (!leftActive && !rightActive);
		}

		/// <summary>
		/// Rebuilds the item names for two rows, one per injector, even when only one is on; the
		/// third name is filled only with integration. Null means there is no list to show.
		/// </summary>
		protected override void SetSubValues()
		{
            if (NoInjectors())
            {
                subValues = null;
                return;
            }

			subValues = new string[2][];
			subValues[0] = new string[subItemCount];
			subValues[1] = new string[subItemCount];
			for(int i = 0; i < 2; i++)
			{
				subValues[i][0] = Guide.Resources.GetString("volume");
				subValues[i][1] = Guide.Resources.GetString("delay");
				if (integration)
					subValues[i][2] = Guide.Resources.GetString("integration");
			}
		}

		private void SetResultStrings()
		{
            if (NoInjectors())
            {
                Result = Guide.Resources.GetString("integration");
                Result += " " + cmdSetting.CurrentValue.ToString() + " s";
            }

			// The names are rebuilt from scratch before values are appended, so repeated calls do
			// not stack values.
			SetSubValues();
			if (subValues != null)
			{
				int completed = Active ? SubPageIndex : SubPageIndex + 1;	// leaving the page completes its last item
                // Row 0 gets values once past its first sub page, and row 1 only once past
                // subItemCount. Example with three items, active at SubPageIndex 5: completed is
                // 5, row 0 shows min(5, 3) = 3 values and row 1 shows 5 - 3 = 2.
                if (SubPageIndex > 0)
				    SetInjectorResults(completed, InjectorID.Left);
				
                if (SubPageIndex > subItemCount)
                    SetInjectorResults(completed - (subItemCount), InjectorID.Right);
			}

		}

		// Show the settings already made for an injector beside their names in the progress list
		private void SetInjectorResults(int completed, InjectorID row)
		{
			// Row 0 reads from the right injector when only the right one is on, matching where
			// SaveSetting stored the values.
			InjectorID injector = row;
			if (!RunWizard.Protocol.GetInject(InjectorID.Left))
				injector = InjectorID.Right;

			string[] values = {
				RunWizard.Protocol.GetVolume(injector) + " " + Guide.Resources.GetString("microliter"),
				RunWizard.Protocol.GetDelay(injector) + " s",
				RunWizard.Protocol.GetIntegrationTime(injector) + " s" };
			// At most subItemCount values are added, so without integration the integration time
			// is left out.
			for (int i = 0; i < Math.Min(completed, subItemCount); i++)
				subValues[(int)row][i] += " " + values[i];
		}

        /// <summary>
        /// With no injectors the base titles are used; otherwise the titles from the last
        /// SetSubTitles call are returned.
        /// </summary>
        public override string[] GetSubTitles(bool preActive)
        {
            if (NoInjectors())
            {
                return base.GetSubTitles(preActive);
            }

            return subTitles;
        }

    }
}
