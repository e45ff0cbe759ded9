/*
 * Wizard page for the wait, in minutes, before a run, edited through a number control that uses
 * the shared guide number pad. Activating the page loads the protocol's pre-run delay into the
 * control and opens it for editing. Each edit event also writes the value straight into the
 * protocol. Moving back or forward first tries to complete the edit, then stores the value and
 * builds the result text. When the edit cannot complete, the base page move is not called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;
using System.Text;

namespace Modulus
{
	/// <summary>
	/// Run setup page for setting the wait time before a run 
	/// </summary>
	public class DarkAdaptPage : RadioWizPage
	{
		private NumberSettingControl cmdDelaySetting;
		private TouchLabel settingMessage;

		private const int settingMessTop = 280;
		private const int settingMessLeft = 60;
		private const int settingMessWidth = 360;
		private const int settingMessHeight = 60;
		private const int settingLeft = 190;
		private const int settingTop = 10;

		public DarkAdaptPage(Control parent, string title) : base(parent, title)
		{
			settingMessage = new TouchLabel();
			settingMessage.Size = new Size(settingMessWidth, settingMessHeight);
			settingMessage.Location = new Point(settingMessLeft, settingMessTop);
			settingMessage.Font = Guide.SmallFont;
			settingMessage.Text = Guide.Resources.GetString("darkAdaptMessage");
			this.Controls.Add(settingMessage);
			settingMessage.BringToFront();

			CreateDelaySetting();
		}

		public override bool Active
		{
			// Only activation is handled here; the value reaches the protocol through the edit
			// handler and through SaveSetting on PrevPage or NextPage.
			set 
			{ 
				base.Active = value;

				if (value)
				{
					DisplayProtocol();
				}
			}
		}

		private void DisplayProtocol()
		{
			cmdDelaySetting.CurrentValue = RunWizard.Protocol.PreRunDelay;
			cmdDelaySetting.Editing = true;
		}

		private void CreateDelaySetting()
		{
			Point loc = new Point(settingLeft, settingTop);
			string label = Guide.Resources.GetString("wait");
			cmdDelaySetting = new NumberSettingControl(Guide.GuideNumPad, loc, label, Guide.Resources.GetString("minutes"));
			cmdDelaySetting.MinValue = 0;
			// The allowed range is 0 to 60 minutes in whole-minute steps; BuildResultString relies
			// on 0 and 1 being possible values.
			cmdDelaySetting.MaxValue = 60;
			cmdDelaySetting.StepValue = 1;
			cmdDelaySetting.UseBackColor = true;
			cmdDelaySetting.BackColor = Guide.WizBackColor;
			cmdDelaySetting.ClosePadOnEdit = false;
			cmdDelaySetting.InActive = true;
			
			cmdDelaySetting.EditedAction += new NumberSettingControl.EditedEventHandler(cmdDelaySetting_Action);
		
			this.Controls.Add(cmdDelaySetting);
			cmdDelaySetting.BringToFront();
		}
		
		public override bool PrevPage()
		{
			// When the edit cannot complete, base.PrevPage is skipped and true is returned, so the
			// wizard is not asked to change page.
			if (!SaveSetting())
			{
				return true;
			}

			return base.PrevPage ();
		}

		public override bool NextPage()
		{
			// Same rule as PrevPage: an incomplete edit skips base.NextPage.
			if (!SaveSetting())
			{
				return true;
			}

			return base.NextPage ();
		}

		/// <summary>
		/// called by public on PrevPage & NextPage 
		/// </summary>
		private bool SaveSetting()
		{
			bool result = cmdDelaySetting.EditComplete();

			if (result)
			{
				Guide.GuideNumPad.Visible = false;
				Result = BuildResultString(cmdDelaySetting.CurrentValue);
			}

			// The protocol is written even when EditComplete fails, so it takes whatever
			// CurrentValue holds at that moment; the int cast drops any fraction.
			RunWizard.Protocol.PreRunDelay = (int)cmdDelaySetting.CurrentValue;

			return result;
		}

		private string BuildResultString(float wait)
		{
			// Zero and one get fixed English text; any other value joins the wait and minutes
			// resource strings with spaces, e.g. 5 gives the wait text, "5", then the minutes
			// text.
			if (wait == 0)
			{
				return "No Wait";
			}
			else if (wait == 1)
			{
				return "Wait 1 minute";
			}

			return String.Format("{0} {1} {2}", Guide.Resources.GetString("wait"), wait.ToString(), Guide.Resources.GetString("minutes"));
		}

		private void cmdDelaySetting_Action(object sender, NumberSettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
		
			// Each edit stores the delay at once, then hands the limits data to the UI manager's
			// delay-limit message.
			RunWizard.Protocol.PreRunDelay = (int)cmdDelaySetting.CurrentValue;
			ui.InitDelayLimitMessage(le);
		}

	}
}
