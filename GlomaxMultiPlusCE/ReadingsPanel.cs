#region File Description
//==============================================================================
// Implements a panel for define readings per plate and readings intervals
//==============================================================================
#endregion

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Security.Cryptography;

using UIControls;

namespace Modulus
{
    /// <summary>
    /// Panel for the readings count and the readings period.
    /// </summary>
    public class ReadingsPanel : System.Windows.Forms.Control
    {
        private const int settingsTop = 5;      // Number settings top

        private const int readingsLeft = 10;
        private const int periodLeft = 382;
        private const int controlGap = 5;
        private const int warnIconLeft = 322;    // Left margin of warnIcon
        private const int warnIconTop = 47;      // Top margin of warnIcon
        private const int panelWidth = 520;
        private const int panelHeight = 80;

        private const int periodWarningLeft = 342;
        private const int periodWarningTop = 48;

        private Label periodWarning;             // Exceeds settling time warning label
        private PictureBox warningIcon;          // Exceeds settling time warning icon
        private Label plateReadingTime;          // Estimated time to read a single plate
        private Label totalReadingTime;          // Estimated time to perform the readings

        private NumberSettingControl cmdPeriod;  // Period setting
        private NumberSettingControl cmdReadings; // Readings count

        //==========================================================================
        public ReadingsPanel(Control parent,  int left, int top)
        {
            parent.Controls.Add(this);

            Top = top;
            Left = left;
            Size = new Size(panelWidth, panelHeight);

            // Must follow the Size assignment: CreateControls sizes labels from Width and places
            // them from Height (80 - 35 = 45 and 80 - 20 = 60).
            CreateControls();


            MouseDown += new MouseEventHandler(ReadingsPanel_MouseDown);
        }


        /// <summary>
        /// Enable this panel
        /// </summary>
        public bool InActive
        {
            set
            {
                cmdPeriod.InActive = value;
                cmdReadings.InActive = value;
            }
        }

        /// <summary>
        ///  Create the panel controls.
        /// </summary>
        private void CreateControls()
        {
            periodWarning = new Label();
            periodWarning.Size = new Size(Width, 20);
            periodWarning.Location = new Point(periodWarningLeft, periodWarningTop);
            periodWarning.Font = new Font("Tahoma", 10, FontStyle.Regular);
            periodWarning.Text = "Interval may be longer";

            warningIcon = new PictureBox();
            warningIcon.Image = new Bitmap(UIControls.Resource.ResourceImage("SmallWarningLtGrey.png"));
            warningIcon.Size = warningIcon.Image.Size;
            warningIcon.Location = new Point(warnIconLeft, warnIconTop);

            plateReadingTime = new Label();
            plateReadingTime.Size = new Size(Width, 15);
            plateReadingTime.Location = new Point(readingsLeft, Height - 35);
            plateReadingTime.Font = new Font("Tahoma", 10, FontStyle.Regular);
            plateReadingTime.Text = "";

            totalReadingTime = new Label();
            totalReadingTime.Size = new Size(Width, 15);
            totalReadingTime.Location = new Point(readingsLeft, Height - 20);
            totalReadingTime.Font = new Font("Tahoma", 10, FontStyle.Regular);
            totalReadingTime.Text = "";

            string preLabel = "";
            string postLabel = "Readings";
            UIManager ui = UIManager.Instance();
            Point location = new Point(readingsLeft, settingsTop);
            cmdReadings = new NumberSettingControl(ui.NumPad, location, preLabel, postLabel);
            cmdReadings.EditedAction += new SettingControl.EditedEventHandler(cmdReadings_Action);
            cmdReadings.MinValue = 1;
            cmdReadings.MaxValue = 99;
            cmdReadings.StepValue = 1;

            preLabel = "Period";
            postLabel = "min";
            location.X = periodLeft;
            cmdPeriod = new NumberSettingControl(ui.NumPad, location, preLabel, postLabel);
            cmdPeriod.EditedAction += new SettingControl.EditedEventHandler(cmdPeriod_Action);
            cmdPeriod.MinValue = 1;
            cmdPeriod.MaxValue = 120;
            cmdPeriod.StepValue = 1;


            Controls.Add(periodWarning);
            Controls.Add(warningIcon);
            Controls.Add(plateReadingTime);
            Controls.Add(totalReadingTime);
            Controls.Add(cmdPeriod);
            Controls.Add(cmdReadings);
        }

        /// <summary>
        /// Update with current protocol values.
        /// </summary>
        /// <param name="protocol">Current protocol</param>
        public void Update(Protocol protocol)
        {
            // RunPeriod is kept in seconds (cmdPeriod_Action stores 60 times the minutes) while
            // the control shows minutes, e.g. 300 s shows as 5.
            cmdPeriod.CurrentValue = protocol.RunPeriod / 60;
            cmdReadings.CurrentValue = protocol.RunCount;

            UpdateDisplay();
        }

        /// <summary>
        /// Enable or disable warning display.
        /// </summary>
        /// <param name="state">True to display warning message.</param>
        private void ShowWarning(bool state)
        {
            periodWarning.Visible = state;
            warningIcon.Visible = state;
        }

        /// <summary>
        /// Process display for readings and period.
        /// </summary>
        private void UpdateDisplay()
        {
            bool enabled = true;

            // For single readings, just display <Readings> and set period to 0
            // for other readings cases, show the period and estimated times.
            if (cmdReadings.CurrentValue == 1)
            {
                enabled = false;
                cmdReadings.PostLabel = "Reading";
                ShowWarning(false);         // Disable warning display
            }
            else
            {
                cmdReadings.PostLabel = "Readings";
                UpdateTotals();
            }

            cmdPeriod.Visible = enabled;
            plateReadingTime.Visible = enabled;
            totalReadingTime.Visible = enabled;

            cmdReadings.Invalidate();
            cmdPeriod.Invalidate();
        }

        /// <summary>
        /// Update display of the calculated time values.
        /// </summary>
        public void UpdateTotals()
        {
            ReadTiming timing = new ReadTiming();
            UIManager manager = UIManager.Instance();
            // Plate time comes from the manager's current protocol, while count and period come
            // from this panel's controls.
            Protocol protocol = manager.CurrentProtocol;

            int platetime = timing.PlateTime(protocol, false);
            plateReadingTime.Text = "Plate:" + timing.TimeString(platetime);

            // Minutes to seconds, e.g. 5 min gives 300 s. Warning takes the interval by ref and
            // may change it; TotalSeconds uses whatever value it leaves.
            float intervalTimeSecs = cmdPeriod.CurrentValue * 60;
            bool warn = timing.Warning(ref intervalTimeSecs, platetime);

            int totalReadingsTime = timing.TotalSeconds(
                (int)cmdReadings.CurrentValue, intervalTimeSecs,
                platetime);
            totalReadingTime.Text = "Total:" + timing.TimeString(totalReadingsTime);

            // Enable warning to display if settings are too short for plate reads.
            if (cmdReadings.CurrentValue > 1)
            {
                ShowWarning(warn);             // Enable warning display
            }
            else
            {
                ShowWarning(false);             // Disable warning display
            }
        }

        /// <summary>
        /// The period has been edited - update the protocol
        /// </summary>
        private void cmdPeriod_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            UIManager uim = UIManager.Instance();
            Protocol protocol = uim.CurrentProtocol;

            // The protocol is updated before UpdateTotals and the limit message. The cast drops
            // any fraction of a minute.
            protocol.RunPeriod = 60 * (int)cmdPeriod.CurrentValue;
            UpdateTotals();
            uim.PeriodLimitMessage(le);
        }

        /// <summary>
        /// The readings count has been edited, update the protocol object and
        /// the period display.
        /// </summary>
        private void cmdReadings_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            UIManager uim = UIManager.Instance();
            Protocol protocol = uim.CurrentProtocol;

            // Readings not allowed with injector - ask to disable injector settings
            if (((int)cmdReadings.CurrentValue > 1) && (protocol.Type == OperationType.Luminescence))
            {
                if (protocol.GetInject(InjectorID.Left) || protocol.GetInject(InjectorID.Right))
                {
                    Dialog dialog = new Dialog("Dialog.png");
                    DialogFrm dialogFrm = new DialogFrm(dialog);

                    dialogFrm.MessageIcon = MessageBoxIcon.Warning;
                    dialogFrm.Show("Multiple Readings", "Injectors will be disabled", -1, DialogButtons.OKCancel, null);

                    if (dialogFrm.DialogResult == DialogResult.OK)
                    {
                        protocol.SetInject(InjectorID.Left, false);     // Disable injector settings
                        protocol.SetInject(InjectorID.Right, false);

                    }
                    else
                    {
                        cmdReadings.CurrentValue = 1;       // Revert back to single read
                    }
                }
            }

            // Readings not allowed with scan wells on - ask to disable scanning
            if (((int)cmdReadings.CurrentValue > 1) && (protocol.MultiReadsPerWell))
            {
                Dialog dialog = new Dialog("Dialog.png");
                DialogFrm dialogFrm = new DialogFrm(dialog);

                dialogFrm.MessageIcon = MessageBoxIcon.Warning;
                dialogFrm.Show("Multiple Readings", "Scanning will be disabled", -1, DialogButtons.OKCancel, null);

                if (dialogFrm.DialogResult == DialogResult.OK)
                {
                    protocol.MultiReadsPerWell = false;
                }
                else
                {
                    cmdReadings.CurrentValue = 1;       // Revert back to single read
                }
            }

            // Written after both dialogs so a cancelled dialog stores the single reading, not the
            // edited count.
            protocol.RunCount = (int)cmdReadings.CurrentValue;

            // Parent must be a ReadTabPanel or the cast throws. The whole protocol is redisplayed
            // because injector and scanning settings may have been turned off above.
            ReadTabPanel panel = (ReadTabPanel)Parent;  // Update display for changes
            panel.DisplayProtocol(protocol);        
            uim.ReadingsLimitMessage(le);
        }

        /// <summary>
        /// If the sleep mode was active get out of it.
        /// </summary>
        protected void ReadingsPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (Sleep.EndSleepMode() == false)
            {
                Sounds sounds = new Sounds();
                sounds.Miss();
            }
        }
    }
}
