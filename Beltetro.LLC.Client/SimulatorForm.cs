/*
 * Control panel for a SimulatorClient. Each check box and the filter combo box mirror one client
 * setting. Changes to the connection, plate, error and filter controls copy all current values
 * into the client under a lock on the client. While Connection is checked, the device check boxes
 * are disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for SimulatorForm.
	/// </summary>
	internal class SimulatorForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Client whose settings this form writes. It is also the lock object in UpdateClient.
        /// </summary>
        SimulatorClient simulatorClient;
        private System.Windows.Forms.CheckBox lumiCheckBox;
        private System.Windows.Forms.CheckBox absCheckBox;
        private System.Windows.Forms.CheckBox pumpCheckBox1;
        private System.Windows.Forms.CheckBox pumpCheckBox2;
        private System.Windows.Forms.CheckBox plateCheckBox;
        private System.Windows.Forms.CheckBox connectCheckBox;
        private System.Windows.Forms.CheckBox fluoCheckBox;
        private System.Windows.Forms.ComboBox filterComboBox;
        private System.Windows.Forms.CheckBox errorCheckBox;
		
        public SimulatorForm( SimulatorClient simulatorClient )
		{
			InitializeComponent();
            this.simulatorClient = simulatorClient;
            this.Visible = false;   // hide for now
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		
		#region Code - Management
				
        /// <summary>
        /// Only the five device check boxes follow the connection state; plate, error and filter
        /// stay editable while connected.
        /// </summary>
        protected void UpdateDisplay()
		{
            this.lumiCheckBox.Enabled = !this.connectCheckBox.Checked;
            this.fluoCheckBox.Enabled = !this.connectCheckBox.Checked;
            this.absCheckBox.Enabled = !this.connectCheckBox.Checked;
            this.pumpCheckBox1.Enabled = !this.connectCheckBox.Checked;
            this.pumpCheckBox2.Enabled = !this.connectCheckBox.Checked;
		}

		/// <summary>
		/// Copies all nine values inside one lock, so code that takes the same lock never sees half
		/// the settings updated. The device check boxes have no change handlers, so their state
		/// reaches the client only on the next call from a connection, plate, error or filter
		/// event.
		/// </summary>
		protected void UpdateClient()
		{
            lock (this.simulatorClient)
            {
                this.simulatorClient.Connection    = this.connectCheckBox.Checked; 
                this.simulatorClient.Luminometer   = this.lumiCheckBox.Checked;
                this.simulatorClient.Fluorescence  = this.fluoCheckBox.Checked;
                this.simulatorClient.FilterColor   = this.filterComboBox.Text;
                this.simulatorClient.Absorbance    = this.absCheckBox.Checked;
                this.simulatorClient.Pump1         = this.pumpCheckBox1.Checked;
                this.simulatorClient.Pump2         = this.pumpCheckBox2.Checked;
                this.simulatorClient.Plate         = this.plateCheckBox.Checked;
                this.simulatorClient.Error         = this.errorCheckBox.Checked;
            }
        }		
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.connectCheckBox = new System.Windows.Forms.CheckBox();
            this.lumiCheckBox = new System.Windows.Forms.CheckBox();
            this.fluoCheckBox = new System.Windows.Forms.CheckBox();
            this.absCheckBox = new System.Windows.Forms.CheckBox();
            this.pumpCheckBox1 = new System.Windows.Forms.CheckBox();
            this.pumpCheckBox2 = new System.Windows.Forms.CheckBox();
            this.plateCheckBox = new System.Windows.Forms.CheckBox();
            this.errorCheckBox = new System.Windows.Forms.CheckBox();
            this.filterComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // connectCheckBox
            // 
            this.connectCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.connectCheckBox.Location = new System.Drawing.Point(16, 13);
            this.connectCheckBox.Name = "connectCheckBox";
            this.connectCheckBox.Size = new System.Drawing.Size(100, 20);
            this.connectCheckBox.TabIndex = 0;
            this.connectCheckBox.Text = "Connection";
            this.connectCheckBox.CheckStateChanged += new System.EventHandler(this.connectCheckBox_CheckStateChanged);
            // 
            // lumiCheckBox
            // 
            this.lumiCheckBox.Checked = true;
            this.lumiCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lumiCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lumiCheckBox.Location = new System.Drawing.Point(37, 39);
            this.lumiCheckBox.Name = "lumiCheckBox";
            this.lumiCheckBox.Size = new System.Drawing.Size(100, 20);
            this.lumiCheckBox.TabIndex = 1;
            this.lumiCheckBox.Text = "Luminometer";
            // 
            // fluoCheckBox
            // 
            this.fluoCheckBox.Checked = true;
            this.fluoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fluoCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.fluoCheckBox.Location = new System.Drawing.Point(37, 63);
            this.fluoCheckBox.Name = "fluoCheckBox";
            this.fluoCheckBox.Size = new System.Drawing.Size(100, 20);
            this.fluoCheckBox.TabIndex = 2;
            this.fluoCheckBox.Text = "Fluorescence";
            // 
            // absCheckBox
            // 
            this.absCheckBox.Checked = true;
            this.absCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.absCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.absCheckBox.Location = new System.Drawing.Point(37, 114);
            this.absCheckBox.Name = "absCheckBox";
            this.absCheckBox.Size = new System.Drawing.Size(100, 20);
            this.absCheckBox.TabIndex = 4;
            this.absCheckBox.Text = "Absorbance";
            // 
            // pumpCheckBox1
            // 
            this.pumpCheckBox1.Checked = true;
            this.pumpCheckBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pumpCheckBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.pumpCheckBox1.Location = new System.Drawing.Point(37, 138);
            this.pumpCheckBox1.Name = "pumpCheckBox1";
            this.pumpCheckBox1.Size = new System.Drawing.Size(100, 20);
            this.pumpCheckBox1.TabIndex = 5;
            this.pumpCheckBox1.Text = "Pump 1";
            // 
            // pumpCheckBox2
            // 
            this.pumpCheckBox2.Checked = true;
            this.pumpCheckBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pumpCheckBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.pumpCheckBox2.Location = new System.Drawing.Point(37, 162);
            this.pumpCheckBox2.Name = "pumpCheckBox2";
            this.pumpCheckBox2.Size = new System.Drawing.Size(100, 20);
            this.pumpCheckBox2.TabIndex = 6;
            this.pumpCheckBox2.Text = "Pump 2";
            // 
            // plateCheckBox
            // 
            this.plateCheckBox.Checked = true;
            this.plateCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.plateCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.plateCheckBox.Location = new System.Drawing.Point(16, 197);
            this.plateCheckBox.Name = "plateCheckBox";
            this.plateCheckBox.Size = new System.Drawing.Size(100, 20);
            this.plateCheckBox.TabIndex = 7;
            this.plateCheckBox.Text = "Plate Detect";
            this.plateCheckBox.CheckStateChanged += new System.EventHandler(this.plateCheckBox_CheckStateChanged);
            // 
            // errorCheckBox
            // 
            this.errorCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.errorCheckBox.Location = new System.Drawing.Point(16, 229);
            this.errorCheckBox.Name = "errorCheckBox";
            this.errorCheckBox.Size = new System.Drawing.Size(100, 20);
            this.errorCheckBox.TabIndex = 8;
            this.errorCheckBox.Text = "General Error";
            this.errorCheckBox.CheckStateChanged += new System.EventHandler(this.errorCheckBox_CheckStateChanged);
            // 
            // filterComboBox
            // 
            this.filterComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.filterComboBox.Items.Add("UV");
            this.filterComboBox.Items.Add("Blue");
            this.filterComboBox.Items.Add("Green");
            this.filterComboBox.Items.Add("Red");
            this.filterComboBox.Items.Add("NoFilter");
            this.filterComboBox.Items.Add("XYZ");
            this.filterComboBox.Location = new System.Drawing.Point(57, 87);
            this.filterComboBox.Name = "filterComboBox";
            this.filterComboBox.Size = new System.Drawing.Size(65, 19);
            this.filterComboBox.TabIndex = 3;
            this.filterComboBox.Validating += new System.ComponentModel.CancelEventHandler(this.filterComboBox_Validating);
            this.filterComboBox.SelectedValueChanged += new System.EventHandler(this.filterComboBox_SelectedValueChanged);
            // 
            // SimulatorForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(151, 264);
            this.Controls.Add(this.connectCheckBox);
            this.Controls.Add(this.lumiCheckBox);
            this.Controls.Add(this.fluoCheckBox);
            this.Controls.Add(this.filterComboBox);
            this.Controls.Add(this.absCheckBox);
            this.Controls.Add(this.pumpCheckBox1);
            this.Controls.Add(this.pumpCheckBox2);
            this.Controls.Add(this.plateCheckBox);
            this.Controls.Add(this.errorCheckBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimulatorForm";
            this.Text = " LLC Simulator";
            this.Load += new System.EventHandler(this.SimulatorForm_Load);
            this.ResumeLayout(false);

        }
		#endregion
		
		#region Event Handlers
		
		public void SimulatorForm_Dispose(object sender, EventArgs e)
		{
			base.Dispose();
		}
        
		private void SimulatorForm_Load(object sender, EventArgs e)
		{
            // Starts the combo box at the client's current filter, so the first UpdateClient keeps
            // it.
            this.filterComboBox.SelectedItem = simulatorClient.FilterColor;

            // Places the form 40 pixels in from the right edge of the working area and 50 below
            // its top. For example, with a right edge of 1024 and a width of 157, Left is 827.
            this.Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width - 40;
            this.Top = Screen.PrimaryScreen.WorkingArea.Top + 50;
            // Removes the title-bar buttons, so the user cannot close the form from its caption.
            this.ControlBox = false;
		}

		private void connectCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
            this.UpdateDisplay();
            this.UpdateClient();
		}
		private void plateCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
            this.UpdateClient();
		}
		private void errorCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
            this.UpdateClient();
        }
		private void filterComboBox_SelectedValueChanged(object sender, System.EventArgs e)
		{
            this.UpdateClient();
        }
        /// <summary>
        /// Validating also pushes typed text, which may not be one of the listed items, into
        /// FilterColor.
        /// </summary>
        private void filterComboBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
            this.UpdateClient();
        }
		#endregion
	}
}
