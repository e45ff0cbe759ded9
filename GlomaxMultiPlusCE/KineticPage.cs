/*
 * Builds the two number settings of a kinetic read for the generic SettingsPage: the interval in
 * seconds and the reading count. Each setting's Get and Set delegates read RunWizard.Protocol at
 * the moment they are called, so they act on whichever protocol the wizard holds then, not on the
 * one current at construction.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for a kinetic read: the interval and the number of readings of each well
	/// </summary>
	public class KineticPage : SettingsPage
	{
		public KineticPage(Control parent, string title) : base(parent, title)
		{
			UIManager ui = UIManager.Instance();
			Setting interval = new Setting();
			interval.Label = Guide.Resources.GetString("interval");
			interval.Unit = Guide.Resources.GetString("seconds");
			interval.Message = Guide.Resources.GetString("kineticIntervalMessage");
			// The interval runs from 0.1 to 60 seconds in 0.1-second steps, the same limits
			// KineticsPanel uses.
			interval.Min = 0.1f;
			interval.Max = 60;
			interval.Step = 0.1f;
			interval.Get = delegate { return RunWizard.Protocol.KineticIntTime; };
			interval.Set = delegate(float value) { RunWizard.Protocol.KineticIntTime = value; };
			// Out-of-range entries are passed to UIManager, which produces the limit message.
			interval.Limits = delegate(object sender, UIControls.SettingControl.LimitsEventArgs le) { ui.kineticIntLimitMessage(le); };

			Setting count = new Setting();
			count.Label = Guide.Resources.GetString("readings");
			count.Unit = Guide.Resources.GetString("readingsUnit");
			count.Message = Guide.Resources.GetString("kineticCountMessage");
			count.Min = 2;
			count.Max = 250;
			count.Step = 1;
			count.Get = delegate { return RunWizard.Protocol.KineticCount; };
			// The control works in floats; the count is truncated to an int before it is stored,
			// for 2 to 250 readings.
			count.Set = delegate(float value) { RunWizard.Protocol.KineticCount = (int)value; };
			count.Limits = delegate(object sender, UIControls.SettingControl.LimitsEventArgs le) { ui.KineticReadingsLimitMessage(le); };

			settings = new Setting[] { interval, count };
		}
	}
}
