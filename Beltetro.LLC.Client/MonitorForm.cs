/*
 * Shows the serial port traffic of an LLCClient in a text window. While the form is shown, it
 * subscribes to four PresentationClient events. Their handlers only enqueue strings under the
 * queue's lock, on whatever thread raises them. A Windows Forms timer, running on the UI thread,
 * drains the queue into the text box through WriteLine. Hiding the form unsubscribes and stops the
 * timer, and closing it only hides it, so one instance can be shown again and again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Beltetro.LLC.Client
{
	internal class MonitorForm : Form
	{
		#region Data Members

        /// <summary>
        /// Same two imports as WinCE below, bound to the desktop user32 library; callers choose the
        /// class by platform.
        /// </summary>
        private class Win32
        {
            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, bool wParam, string lParam);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr GetCapture();
        }

        private class WinCE
        {
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, bool wParam, string lParam);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern IntPtr GetCapture();
        }
        
        private LLCClient llcClient;
		/// <summary>
		/// Native handle of the text box, taken at Load. While it is zero, WriteLine falls back to
		/// AppendText.
		/// </summary>
		private IntPtr hMonitorTextWnd;
        /// <summary>
        /// Guards against subscribing twice or unsubscribing handlers that were never added.
        /// </summary>
        private bool monitoring;
        private System.Windows.Forms.TextBox monitorTextBox;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Timer updateTimer;
        private System.Windows.Forms.Button closeButton;
        /// <summary>
        /// Shared by the event handlers and the timer; every access locks its SyncRoot.
        /// </summary>
        private Queue dataQueue = new Queue();
        	
        #endregion

        public MonitorForm(LLCClient llcClient)
		{
			InitializeComponent();
            this.llcClient = llcClient;
            // This goes through the new Visible property, so it runs Hide; StopMonitor does
            // nothing because monitoring is still false.
            this.Visible = false;   // hide for now
		}

		protected override void Dispose( bool disposing )
		{
            // Stops the timer so no Tick runs against a disposed text box.
            this.updateTimer.Enabled = false;
			base.Dispose( disposing );
		}
		
		#region Code - Management
		
		/// <summary>
		/// Hides Form.Show with new, so monitoring starts only when it is called through a
		/// MonitorForm reference. Calling Show through a Form reference shows the window without
		/// starting monitoring.
		/// </summary>
		public new void Show()
		{
            if (!base.Visible)
            {
                base.Show();
            }
            this.StartMonitor();
		}
        
        public new void Hide()
        {
            if (base.Visible)
            {
                base.Hide();
            }
            this.StopMonitor();
        }
        
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                if (value) this.Show();
                if (!value) this.Hide();
            }
        }
                
        private void StartMonitor()
        {
            if (!this.monitoring)
            {
                this.llcClient.PresentationClient.PortConnected += new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_PortConnected);
                this.llcClient.PresentationClient.PortDisconnected += new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_PortDisconnected);
                this.llcClient.PresentationClient.DataSent += new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_DataSent);
                this.llcClient.PresentationClient.DataReceived += new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_DataReceived);
                // Each monitoring session starts with an empty log.
                this.monitorTextBox.Text = String.Empty;   // starts new monitor
                this.updateTimer.Enabled = true;
                this.monitoring = true;
            }
        }        

        private void StopMonitor()
        {
            if (this.monitoring)
            {
                // Removing a newly created delegate works because delegates compare equal when
                // they share the same target and method.
                this.llcClient.PresentationClient.PortConnected -= new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_PortConnected);
                this.llcClient.PresentationClient.PortDisconnected -= new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_PortDisconnected);
                this.llcClient.PresentationClient.DataSent -= new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_DataSent);
                this.llcClient.PresentationClient.DataReceived -= new Beltetro.SerialProtocol.PresentationClient.PortMonitor(this.PresentationClient_DataReceived);
                this.monitorTextBox.Text = String.Empty;
                this.updateTimer.Enabled = false;
                this.monitoring = false;
            }
        }        

		#endregion
		
        #region Code - Communications
        
        /// <summary>
        /// Making the control the mouse-capture window lets GetCapture return its native handle,
        /// and the finally block always releases the capture. On platforms other than CE and NT it
        /// returns zero.
        /// </summary>
        IntPtr GetWndHandle(Control control)
        {
            control.Capture = true;
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    return WinCE.GetCapture();
                }
                else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    return Win32.GetCapture();
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
            finally
            {
                control.Capture = false;
            }
        }
       
		IntPtr SendMessage(IntPtr hWnd, Int32 msg, bool wParam, string lParam)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinCE.SendMessage(hWnd, msg, wParam, lParam);
			}
			else
			{
				return Win32.SendMessage(hWnd, msg, wParam, lParam);
			}
		}
		
		#endregion
		
		#region Code - UI methods

		#region - WriteLine

		/// <summary>
		/// Null is ignored, and so is empty text while the box is empty. For example, the blank
		/// separator queued on connect becomes a blank line only when earlier lines exist.
		/// </summary>
		internal void WriteLine(string text)
		{
            if (text != null)
            {
                if (this.monitorTextBox.Text.Length > 0 || text.Length > 0)
                {
                    text += "\r\n";

                    if (this.hMonitorTextWnd != IntPtr.Zero)
                    {
                        // Puts an empty selection at the end of the text; the native message below
                        // then carries the text as its string argument.
                        monitorTextBox.Select(monitorTextBox.TextLength, 0);

                        this.SendMessage(hMonitorTextWnd, 194, true, text);
                        this.SendMessage(hMonitorTextWnd, 185, false, null);

                        // Keeps the newest line in view and repaints at once instead of waiting
                        // for the message loop.
                        monitorTextBox.ScrollToCaret();
                        monitorTextBox.Update();
                    }
                    else
                    {
                        monitorTextBox.AppendText(text);
                    }
                }
            }
		}

		#endregion
		
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.monitorTextBox = new System.Windows.Forms.TextBox();
			this.clearButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.updateTimer = new System.Windows.Forms.Timer();
			// 
			// monitorTextBox
			// 
			this.monitorTextBox.Location = new System.Drawing.Point(16, 16);
			this.monitorTextBox.MaxLength = 0;
			this.monitorTextBox.Multiline = true;
			this.monitorTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.monitorTextBox.Size = new System.Drawing.Size(424, 360);
			this.monitorTextBox.Text = "";
			this.monitorTextBox.WordWrap = false;
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(456, 16);
			this.clearButton.Size = new System.Drawing.Size(80, 24);
			this.clearButton.Text = "Clear All";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(456, 56);
			this.saveButton.Size = new System.Drawing.Size(80, 24);
			this.saveButton.Text = "Save As...";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(456, 352);
			this.closeButton.Size = new System.Drawing.Size(80, 24);
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// updateTimer
			// 
			this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// MonitorForm
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(554, 392);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.monitorTextBox);
			this.MaximizeBox = false;
			this.Text = "LLC Port Monitor";
            this.Closing += new CancelEventHandler(this.MonitorForm_Closing);
            this.Load += new System.EventHandler(this.MonitorForm_Load);
		}
		
		#endregion
		
		#region Event Handlers
		
		public void MonitorForm_Dispose(object sender, EventArgs e)
		{
			base.Dispose();
		}
		
		private void MonitorForm_Load(object sender, EventArgs e)
		{
            this.hMonitorTextWnd = this.GetWndHandle(monitorTextBox);
		}
		
		private void closeButton_Click(object sender, EventArgs e)
		{
            this.Close();
		}
        
		/// <summary>
		/// Cancelling the close and hiding instead keeps the form alive for the next Show, and Hide
		/// also stops monitoring.
		/// </summary>
		private void MonitorForm_Closing(object sender, CancelEventArgs e)
		{
            this.Hide();
            e.Cancel = true;
		}
        
		private void clearButton_Click(object sender, EventArgs e)
		{
			this.monitorTextBox.Text = String.Empty;
		}
        
		private void saveButton_Click(object sender, EventArgs e)
		{
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "Text (*.txt)|*.txt";
            
            // The default name is "Port_" followed by the current
            // year-month-day_hour-minute-second.
            saveFileDialog.FileName = "Port_" + String.Format("{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
       
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (Stream stream = new FileStream( saveFileDialog.FileName, FileMode.Create ))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write( this.monitorTextBox.Text );
                    }
                }
                catch (Exception x)
                {
                    // Any write failure is shown with the exception type as the caption.
                    MessageBox.Show(x.Message, x.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }
		}

        private void PresentationClient_PortConnected(object source, string data)
        {
            lock (this.dataQueue.SyncRoot)
            {
                // The blank entry separates sessions in the log, and the header names the port
                // passed in data.
                this.dataQueue.Enqueue("");
                this.dataQueue.Enqueue("--- Connected on " + data + " ---");
            }
        }
        
        private void PresentationClient_PortDisconnected(object source, string data)
        {
            lock (this.dataQueue.SyncRoot)
            {
                this.dataQueue.Enqueue("--- Disconnected ---");
            }
        }
        
        /// <summary>
        /// Sent and received data are queued the same way, so the log shows direction only if the
        /// data itself does.
        /// </summary>
        private void PresentationClient_DataSent(object source, string data)
        {
            lock (this.dataQueue.SyncRoot)
            {
                this.dataQueue.Enqueue(data);
            }
        }
        
        private void PresentationClient_DataReceived(object source, string data)
        {
            lock (this.dataQueue.SyncRoot)
            {
                this.dataQueue.Enqueue(data);
            }
        }

		private void monitorTextBox_Update(object sender, EventArgs e)
		{
            lock (this.dataQueue.SyncRoot)
            {
                while (this.dataQueue.Count > 0)
                {
                    this.WriteLine((string)dataQueue.Dequeue());
                }
            }
		}

		/// <summary>
		/// Drains every queued line while holding the lock, so producers wait until the whole batch
		/// is written.
		/// </summary>
		private void updateTimer_Tick(object sender, EventArgs e)
		{
            lock (this.dataQueue.SyncRoot)
            {
                while (this.dataQueue.Count > 0)
                {
                    this.WriteLine((string)dataQueue.Dequeue());
                }
            }
		}
		#endregion
	}
}
