/*
 * Builds the repeat-read settings for the generic SettingsPage: the number of readings and the
 * period between them. The delegates read and write RunWizard.Protocol when they are called.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for repeated reads of the plate: the number of readings and the period between them
	/// </summary>
	public class RepeatPage : SettingsPage
	{
		public RepeatPage(Control parent, string title) : base(parent, title)
		{
			UIManager ui = UIManager.Instance();
			Setting count = new Setting();
			count.Label = Guide.Resources.GetString("readings");
			count.Unit = Guide.Resources.GetString("readingsUnit");
			count.Message = Guide.Resources.GetString("repeatCountMessage");
			// Repeats allow 2 to 99 readings, matching the minimum of 2 that MultiReadPage
			// enforces.
			count.Min = 2;
			count.Max = 99;
			count.Step = 1;
			count.Get = delegate { return RunWizard.Protocol.RunCount; };
			// The float value is truncated to an int before it is stored.
			count.Set = delegate(float value) { RunWizard.Protocol.RunCount = (int)value; };
			count.Limits = delegate(object sender, UIControls.SettingControl.LimitsEventArgs le) { ui.ReadingsLimit2Message(le); };

			Setting period = new Setting();
			period.Label = Guide.Resources.GetString("period");
			period.Unit = Guide.Resources.GetString("minutes");
			period.Message = Guide.Resources.GetString("repeatPeriodMessage");
			period.Min = 1;
			period.Max = 120;
			period.Step = 1;
			// RunPeriod is held in seconds and shown in minutes: 300 seconds displays as 5.
			period.Get = delegate { return RunWizard.Protocol.RunPeriod / 60; };
			// Only whole minutes are stored: 5 becomes 300 seconds, from 1 to 120 minutes.
			period.Set = delegate(float value) { RunWizard.Protocol.RunPeriod = 60 * (int)value; };
			period.Limits = delegate(object sender, UIControls.SettingControl.LimitsEventArgs le) { ui.PeriodLimitMessage(le); };

			settings = new Setting[] { count, period };
		}
	}
}
