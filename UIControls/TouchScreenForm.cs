/*
 * Runs the external calibration program as soon as the form loads and waits for it to exit. If the
 * touch screen calibration data is unchanged afterwards, the form closes. Otherwise, it offers
 * Save Calibration and counts down restartDelay seconds, then runs the program again. The
 * countdown label's text doubles as the timer's state. Saving or closing stops the cycle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;


namespace UIControls
{
	public class TouchScreenForm : System.Windows.Forms.Form
	{
		private const int restartDelay = 10;
		private const string calibrationApp = "hcecal.exe";

		private System.Windows.Forms.Label calibrateLabel;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Label restartLabel;
		private System.Windows.Forms.Label countDownLabel;
		private System.Windows.Forms.Label secondsLabel;
		private System.Windows.Forms.Timer countDownTimer;
		private string calibrationData;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TouchScreenForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.calibrateLabel = new System.Windows.Forms.Label();
			this.saveButton = new System.Windows.Forms.Button();
			this.restartLabel = new System.Windows.Forms.Label();
			this.countDownLabel = new System.Windows.Forms.Label();
			this.secondsLabel = new System.Windows.Forms.Label();
			this.countDownTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// calibrateLabel
			// 
			this.calibrateLabel.Font = new System.Drawing.Font("Tahoma", 14.5F, System.Drawing.FontStyle.Regular);
			this.calibrateLabel.Location = new System.Drawing.Point(24, 91);
			this.calibrateLabel.Name = "calibrateLabel";
			this.calibrateLabel.Size = new System.Drawing.Size(593, 49);
			this.calibrateLabel.Text = "Press the button below to finish calibrating the touch screen:";
			this.calibrateLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// saveButton
			// 
			this.saveButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.saveButton.Font = new System.Drawing.Font("Tahoma", 14.5F, System.Drawing.FontStyle.Regular);
			this.saveButton.Location = new System.Drawing.Point(193, 147);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(253, 56);
			this.saveButton.TabIndex = 1;
			this.saveButton.Text = "Save Calibration";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// restartLabel
			// 
			this.restartLabel.Font = new System.Drawing.Font("Tahoma", 14.5F, System.Drawing.FontStyle.Regular);
			this.restartLabel.Location = new System.Drawing.Point(24, 291);
			this.restartLabel.Name = "restartLabel";
			this.restartLabel.Size = new System.Drawing.Size(594, 49);
			this.restartLabel.Text = "To restart touch screen calibration, wait...";
			this.restartLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// countDownLabel
			// 
			this.countDownLabel.Font = new System.Drawing.Font("Tahoma", 14.5F, System.Drawing.FontStyle.Regular);
			this.countDownLabel.Location = new System.Drawing.Point(227, 342);
			this.countDownLabel.Name = "countDownLabel";
			this.countDownLabel.Size = new System.Drawing.Size(65, 26);
			this.countDownLabel.Text = "0";
			this.countDownLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// secondsLabel
			// 
			this.secondsLabel.Font = new System.Drawing.Font("Tahoma", 14.5F, System.Drawing.FontStyle.Regular);
			this.secondsLabel.Location = new System.Drawing.Point(298, 342);
			this.secondsLabel.Name = "secondsLabel";
			this.secondsLabel.Size = new System.Drawing.Size(245, 26);
			this.secondsLabel.Text = "Seconds";
			// 
			// countDownTimer
			// 
			this.countDownTimer.Interval = 1000;
			this.countDownTimer.Tick += new System.EventHandler(this.countDownTimer_Tick);
			// 
			// TouchScreenForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(638, 455);
			this.ControlBox = false;
			this.Controls.Add(this.secondsLabel);
			this.Controls.Add(this.countDownLabel);
			this.Controls.Add(this.restartLabel);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.calibrateLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TouchScreenForm";
			this.Text = "Calibrate Touch Screen";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TouchScreenForm_Closing);
			this.Load += new System.EventHandler(this.TouchScreenForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Perform Calibration
		private void PerformCalibration()
		{
			// The timer is stopped while the program runs and the counter is reset to 10, so a new
			// countdown starts afresh after each run.
			countDownTimer.Enabled = false;
			countDownLabel.Text = restartDelay.ToString();
			try
			{
				// Wait for the calibration process to exit.
				using (Process p = Process.Start(calibrationApp, string.Empty))
					p.WaitForExit();
			}
			catch {}
			// If the program could not be started, the exception is swallowed, the data stays
			// unchanged and the form closes.
			if (calibrationData != TouchScreen.CalibrationData)
			{
				countDownTimer.Enabled = true;
				return;
			}

			Close();
		}

		private void TouchScreenForm_Load(object sender, System.EventArgs e)
		{
			// The data is captured once at load, so later runs are all compared against the
			// original values.
			calibrationData = TouchScreen.CalibrationData;
			PerformCalibration();
		}

		private void saveButton_Click(object sender, System.EventArgs e)
		{
			TouchScreen.SaveCalibrationData();
			Close();
		}

		private void countDownTimer_Tick(object sender, System.EventArgs e)
		{
			// The tick reads back the number it last displayed, so it counts 10 down to 0 and
			// recalibrates on the following tick.
			int sec = int.Parse(countDownLabel.Text);
			if (sec > 0)
				countDownLabel.Text = (--sec).ToString();
			else
				PerformCalibration();
		}

		private void TouchScreenForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops the timer so no tick can restart calibration after the form closes.
			countDownTimer.Enabled = false;
		}

		#endregion

	}
}
