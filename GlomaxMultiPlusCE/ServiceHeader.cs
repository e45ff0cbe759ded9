/*
 * A grey 640×47 panel that shows the current long date at the left and the short time at the
 * right. A 30-second timer refreshes both labels, and it runs only after Display(true) has enabled
 * it. Display both switches the timer and repaints the labels at once, so the clock is right as
 * soon as the header is shown rather than after the first tick. A press on the panel itself asks
 * Sleep to end sleep mode, and the miss sound plays when that call returns false.
 */
namespace Modulus
{
	using System;
	using System.Windows.Forms;
    using System.Drawing;
    using UIControls;

	/// <summary>
	/// Modulus specific header
	/// Displays the date and time
	/// </summary>
	public class ServiceHeader : System.Windows.Forms.Panel
	{
        private const int dateTimeLabelTop = 15;

        private Timer dateTimeTimer;
        private TouchLabel dateLabel;
        private TouchLabel timeLabel;

        public ServiceHeader(Control parent, int left, int top)
		{
			this.Parent = parent;
			this.Location = new Point(left, top);
            this.Size = new Size(640, 47);
			this.BackColor = Color.FromArgb(149, 149, 149);
            this.CreateDateTimeLabel();

            // A new Windows Forms timer starts disabled, so the header does not tick until Display
            // turns it on.
            this.dateTimeTimer = new Timer();
            this.dateTimeTimer.Tick += new EventHandler(this.dateTimeTimer_Tick);
            // 30000 ms is 30 seconds, so the minute shown by the time label can lag the real clock
            // by up to about half a minute.
            this.dateTimeTimer.Interval = 30000;

            this.MouseDown += new MouseEventHandler(this.ResultsHeader_MouseDown);
		}

        private void CreateDateTimeLabel()
        {
            this.dateLabel = new TouchLabel();
            this.dateLabel.Font = new Font("Tahoma", 16, FontStyle.Regular);
            this.dateLabel.Size = new Size(400, 25);
            dateLabel.Location = new Point(20, 10);
            this.Controls.Add(this.dateLabel);
            this.timeLabel = new TouchLabel();
            this.timeLabel.Font = new Font("Tahoma", 16, FontStyle.Regular);
            this.timeLabel.Size = new Size(100, 25);
            // Left 520 plus width 100 ends at 620, which leaves 20 pixels at the right edge to
            // mirror the date label's 20-pixel left margin.
            this.timeLabel.Location = new Point(520, 10);
            this.timeLabel.TextAlign = ContentAlignment.TopRight;
            this.Controls.Add(this.timeLabel);
        }

        private void dateTimeTimer_Tick(object sender, EventArgs e)
        {
            this.UpdateDateTimeLabel();
        }

        internal void UpdateDateTimeLabel()
        {
            this.BuildDateTimeStrings();
        }

        private void BuildDateTimeStrings()
        {
            DateTime now = DateTime.Now;
            this.dateLabel.Text = now.ToLongDateString();
            this.timeLabel.Text = now.ToShortTimeString();
        }

        public void Display(bool state)
        {
            this.dateTimeTimer.Enabled = state;
            this.UpdateDateTimeLabel();
        }

        private void ResultsHeader_MouseDown(object sender, MouseEventArgs e)
        {
            if (Sleep.EndSleepMode() == false)
            {
                Sounds s = new Sounds();
                s.Miss();
            }
        }
	}
}
