/*
 * Base wizard page that edits a list of float settings on sub pages, one setting per sub page, all
 * through a single shared number control. A subclass fills settings, each setting carrying its
 * limits and its Get, Set and Limits delegates. SubPageChanged reconfigures the control for the
 * current setting and rebuilds the summary; SaveSetting commits the edit and stores the value;
 * edits routed through cmdSetting_Action go to the current setting's Limits handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Run setup page with one number setting per sub page (the kinetic and repeat settings)
	/// </summary>
	public class SettingsPage : WizardComplexPage
	{
		protected delegate float Getter();
		protected delegate void Setter(float value);

		/// <summary>
		/// Describes one sub page: its labels and message, its range and step, and the delegates
		/// that read and write the value in the protocol.
		/// </summary>
		protected class Setting
		{
			public string Label, Unit, Message;
			public float Min, Max, Step;
			public Getter Get;
			public Setter Set;
			public SettingControl.EditedEventHandler Limits;
		}

		private NumberSettingControl cmdSetting;
		private TouchLabel settingMessage;
		/// <summary>
		/// Starts empty, so a page whose subclass assigns nothing has no sub pages.
		/// </summary>
		protected Setting[] settings = new Setting[0];

		public SettingsPage(Control parent, string title) : base(parent, title)
		{
		}

		protected override void CreateControls()
		{
			settingMessage = new TouchLabel();
			settingMessage.Size = new Size(360, 60);
			settingMessage.Location = new Point(60, 280);
			settingMessage.Font = Guide.SmallFont;
			Controls.Add(settingMessage);

			cmdSetting = new NumberSettingControl(Guide.GuideNumPad, new Point(190, 10), "", "");
			cmdSetting.UseBackColor = true;
			cmdSetting.BackColor = Guide.WizBackColor;
			// The keypad is not closed by the control itself; SaveSetting hides it once an edit
			// completes.
			cmdSetting.ClosePadOnEdit = false;
			cmdSetting.InActive = true;
			cmdSetting.EditedAction += new SettingControl.EditedEventHandler(cmdSetting_Action);
			Controls.Add(cmdSetting);
			settingMessage.BringToFront();
			cmdSetting.BringToFront();
		}

		protected override void SetSubTitles()
		{
			subPageCount = settings.Length;
		}

		protected override void SubPageChanged()
		{
			if (Active)
			{
				Setting setting = settings[SubPageIndex];
				settingMessage.Text = setting.Message;
				cmdSetting.PreLabel = setting.Label;
				cmdSetting.PostLabel = setting.Unit;
				cmdSetting.MinValue = setting.Min;
				cmdSetting.MaxValue = setting.Max;
				cmdSetting.StepValue = setting.Step;
				cmdSetting.Editing = true;
				// The limits are set before CurrentValue so that the value is loaded into a
				// control that already has this setting's range.
				cmdSetting.CurrentValue = setting.Get();
				cmdSetting.Invalidate();
			}
			Result = "";
			foreach (Setting setting in settings)
				Result += (Result.Length > 0 ? ", " : "") + setting.Get() + " " + setting.Unit;
		}

		protected override bool SaveSetting(int index)
		{
			bool saved = cmdSetting.EditComplete();
			if (saved)
				Guide.GuideNumPad.Visible = false;
			// The value is handed to the setting's Set whether or not EditComplete succeeded; the
			// return value only reports the outcome.
			settings[index].Set(cmdSetting.CurrentValue);
			return saved;
		}

		private void cmdSetting_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			// Routes the edit event to the delegate of the sub page now shown, so the single
			// control produces the right limit message for each setting.
			settings[SubPageIndex].Limits(sender, le);
		}
	}
}
