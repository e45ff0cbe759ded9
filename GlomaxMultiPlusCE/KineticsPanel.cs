/*
 * Panel with two number fields that edit the kinetic interval and reading count of the UIManager's
 * current protocol, plus a label showing the estimated total plate time. Update loads a protocol's
 * values into the fields. Each edit handler writes its value straight into ui.CurrentProtocol,
 * recomputes the total and then asks UIManager for the limit message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Panel for the kinetic read settings of a luminescence protocol: interval and readings per well.
	/// </summary>
	public class KineticsPanel : Control
	{
		private const int panelWidth = 520;
		private const int panelHeight = 90;
		private const int settingsTop = 5;
		/// <summary>
		/// Left edges of the two fields inside the 520-pixel-wide panel.
		/// </summary>
		private const int intervalLeft = 90;
		private const int countLeft = 360;

		private NumberSettingControl cmdInterval;
		private NumberSettingControl cmdCount;
		private Label totalTime;

		public KineticsPanel(Control parent, int left, int top)
		{
			parent.Controls.Add(this);
			Top = top;
			Left = left;
			Size = new Size(panelWidth, panelHeight);

			UIManager ui = UIManager.Instance();
			cmdInterval = new NumberSettingControl(ui.NumPad, new Point(intervalLeft, settingsTop), "Interval", "sec");
			cmdInterval.MinValue = 0.1f;
			cmdInterval.MaxValue = 60;
			cmdInterval.StepValue = 0.1f;
			cmdInterval.EditedAction += new SettingControl.EditedEventHandler(cmdInterval_Action);

			cmdCount = new NumberSettingControl(ui.NumPad, new Point(countLeft, settingsTop), "Readings", "");
			cmdCount.MinValue = 2;
			cmdCount.MaxValue = 250;
			cmdCount.StepValue = 1;
			cmdCount.EditedAction += new SettingControl.EditedEventHandler(cmdCount_Action);

			totalTime = new Label();
			// The label spans the full panel width and sits 35 pixels above the bottom, at y = 90
			// − 35 = 55.
			totalTime.Size = new Size(Width, 15);
			totalTime.Location = new Point(10, Height - 35);
			totalTime.Font = new Font("Tahoma", 10, FontStyle.Regular);

			Controls.Add(cmdInterval);
			Controls.Add(cmdCount);
			Controls.Add(totalTime);
			MouseDown += new MouseEventHandler(KineticsPanel_MouseDown);
		}

		public bool InActive
		{
			set
			{
				cmdInterval.InActive = value;
				cmdCount.InActive = value;
			}
		}

		public void Update(Protocol protocol)
		{
			cmdInterval.CurrentValue = protocol.KineticIntTime;
			cmdCount.CurrentValue = protocol.KineticCount;
			// The total is recomputed from UIManager's current protocol, not from the protocol
			// argument.
			UpdateTotals();
		}

		/// <summary>
		/// Estimated time to read the plate with the kinetic settings.
		/// </summary>
		public void UpdateTotals()
		{
			ReadTiming timing = new ReadTiming();
			// ReadTiming.KinPlateTime estimates the plate time from the protocol's kinetic
			// settings, and TimeString formats it after the "Total:" prefix.
			totalTime.Text = "Total:" + timing.TimeString(timing.KinPlateTime(UIManager.Instance().CurrentProtocol));
		}

		private void cmdInterval_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			// Writes the value first so that UpdateTotals, which reads CurrentProtocol, already
			// sees the new interval.
			ui.CurrentProtocol.KineticIntTime = cmdInterval.CurrentValue;
			UpdateTotals();
			ui.kineticIntLimitMessage(le);
		}

		private void cmdCount_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			// The float value is truncated to the protocol's integer count.
			ui.CurrentProtocol.KineticCount = (int)cmdCount.CurrentValue;
			UpdateTotals();
			ui.KineticReadingsLimitMessage(le);
		}

		private void KineticsPanel_MouseDown(object sender, MouseEventArgs e)
		{
			// A touch on the panel background first tries to end sleep mode; when EndSleepMode
			// returns false, the miss sound plays.
			if (!Sleep.EndSleepMode())
			{
				Sounds sounds = new Sounds();
				sounds.Miss();
			}
		}
	}
}
