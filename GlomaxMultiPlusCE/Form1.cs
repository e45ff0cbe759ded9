/*
 * Main window of a touch-screen instrument application. It builds three tab panels, a footer and a
 * tab selector in a fixed 640 by 480 layout, and passes instrument events from the UIManager
 * singleton on to them. Run-state events toggle the footer stop button, may switch to the Results
 * tab, and notify the Read and Service panels. Status events refresh the results and route
 * instrument errors to dialogs or recovery steps. A firmware update runs as a chain: a 10-second
 * start timer, then a one-second progress timer and a progress dialog. A hidden advanced panel
 * holds simulator, PMT, cursor and quit controls; quitting starts the system shell on Windows CE
 * when it is not already running.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;

using UIControls;

namespace Modulus
{
	/// <summary>
    ///		Main Application Form
	/// </summary>
	public class Form1 : Form
    {
        #region Windows API for enumerating running processes

        /// <summary>
        /// Toolhelp imports used only by GetProcessNames to list the executable names of running
        /// processes.
        /// </summary>
        [DllImport("toolhelp.dll")]
        private static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processid);

        [DllImport("toolhelp.dll")]
        static extern int CloseToolhelp32Snapshot(IntPtr hSnapshot);

        [DllImport("toolhelp.dll")]
        static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("toolhelp.dll")]
        static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        /// <summary>
        /// Managed mirror of the Toolhelp process entry. Field order and the 260-character inline
        /// name buffer must match the native layout, and dwSize must hold the struct size before
        /// Process32First is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
            public uint th32MemoryBase;
            public uint th32AccessKey;
        }
        /// <summary>
        /// Snapshot flag passed to CreateToolhelp32Snapshot to request the process list.
        /// </summary>
        const int TH32CS_SNAPPROCESS = 2;

        #endregion

        private Button quitButton;
        private TabSelector		tabSelector;
		private Footer			footer;

		private ResultsTabPanel resultsTabPanel;
		private ReadTabPanel	readTabPanel;
        private ServiceTabPanel serviceTabPanel;
        private Button mouseCursorButton;
        private Button cmdSimulator;
        private CheckBox chkSimulator;
        private Panel advancedPanel;
        private CheckBox chkPMTActive;
        private PMTDoorMonitor pmtDoorMonitor;
        private System.Windows.Forms.Timer startUpdateTimer;
        private System.Windows.Forms.Timer progressTimer;
        /// <summary>
        /// Assigned only when a firmware download starts and null until then, so the error and
        /// completion paths test it before closing it.
        /// </summary>
        private ProgressDialog downloadDialog;

        /// <summary> constants initialized in code
        /// Form1.cs
        /// </summary>
        private const int screenHeight = 480;
        private const int screenWidth = 640;

        private const int tabSelectorLeftX = 0;
        private const int tabSelectorTopY = 0;

        private const int tabPanelLeftX = 0;
        /// <summary>
        /// Tab panels start below the 46-pixel tab strip and, at 360 pixels tall, end at 406, where
        /// the footer begins. That leaves the footer the last 74 pixels of the 480-pixel screen.
        /// </summary>
        private const int tabPanelTopY = 46;

        private const int FooterLeftX = 0;
        private const int FooterTopY = 406;

        public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            UIManager mgr = UIManager.Instance();

            // Replaces the 634 by 472 client size set in InitializeComponent with the full 640 by
            // 480 screen.
            ClientSize = new Size(screenWidth, screenHeight);
            int yOffset = 24;
            int xOffset = 1;
            // Moves the window 1 pixel left and 24 pixels up from the screen origin.
            Location = new Point(-xOffset, -yOffset);


            resultsTabPanel = new ResultsTabPanel(this);
            readTabPanel = new ReadTabPanel(this);
            serviceTabPanel = new ServiceTabPanel(this);
            InitializePanel(readTabPanel);
            InitializePanel(resultsTabPanel);
            InitializePanel(serviceTabPanel);
            // The three panels share one location and size, so only the visibility that DisplayTab
            // sets decides which one shows.
            Controls.Add(resultsTabPanel);
            Controls.Add(readTabPanel);
            Controls.Add(serviceTabPanel);

            pmtDoorMonitor = new PMTDoorMonitor(this);

			// The footer must exist before the TabSelector below: its constructor activates the
			// Read tab, and DisplayTab writes footer.HideCompleteStatus.
			footer			= new Footer(this, FooterLeftX, FooterTopY);
            mgr.Footer = footer;

			tabSelector	= new TabSelector(this, tabSelectorLeftX, tabSelectorTopY);
			mgr.TabSelector = tabSelector;

			mgr.InstrumentRunStateChanged += new EventHandler(InstrumentRunStateChangedHandler);
			mgr.InstrumentStatus += new EventHandler(InstrumentStatusHandler);

            // The checkboxes are set from stored state before their handlers are attached, so
            // loading them does not send PMT commands or reinitialize the instrument.
            UpdateAdvancedPanel();
            chkSimulator.CheckStateChanged += new EventHandler(chkSimulator_CheckStateChanged);
            chkPMTActive.CheckStateChanged += new EventHandler(chkPMTActive_CheckStateChanged);

            // KeyPreview lets the form see F1 before the focused child control does.
            this.KeyPreview = true;
            KeyDown += new KeyEventHandler(Form1_KeyDown);

            resultsTabPanel.DisplayFirstFile();
		}

        private void chkPMTActive_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkPMTActive.Checked)
            {
                Instrument.PMTStatus(PMTState.Activated);
            }
            else
            {
                Instrument.ActivatePMT(false);
            }
            UpdateStartButton();
        }

        /// <summary>
        /// F1 opens help for whichever tab TabSelector last activated; other keys pass through
        /// untouched.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode ==  Keys.F1)
            {
                e.Handled = true;
                UIManager mgr = UIManager.Instance();
                mgr.DisplayTabHelp(this.tabSelector.currentTab);
            }
        }

		private void Form1_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Gives a tab panel the shared position below the tab strip, the full screen width, a
		/// 360-pixel height and a silver background.
		/// </summary>
		private void InitializePanel(Panel thePanel)
		{
			thePanel.Location		= new Point(tabPanelLeftX, tabPanelTopY);
			thePanel.Size			= new Size(screenWidth, 360);
            thePanel.BackColor      = Color.Silver;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

        /// <summary>
        /// Read-only passthrough exposing the Read panel's filter-selection flag.
        /// </summary>
        public bool SelectingFilter
        {
            get { return readTabPanel.SelectingFilter; }
        }
        public Help.Keys ResultTabKey
        {
            get { return resultsTabPanel.HelpKey; }
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.advancedPanel = new System.Windows.Forms.Panel();
            this.chkSimulator = new System.Windows.Forms.CheckBox();
            this.mouseCursorButton = new System.Windows.Forms.Button();
            this.cmdSimulator = new System.Windows.Forms.Button();
            this.quitButton = new System.Windows.Forms.Button();
            this.chkPMTActive = new System.Windows.Forms.CheckBox();
            this.advancedPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // advancedPanel
            // 
            this.advancedPanel.BackColor = System.Drawing.Color.LightGray;
            this.advancedPanel.Controls.Add(this.chkPMTActive);
            this.advancedPanel.Controls.Add(this.chkSimulator);
            this.advancedPanel.Controls.Add(this.mouseCursorButton);
            this.advancedPanel.Controls.Add(this.cmdSimulator);
            this.advancedPanel.Controls.Add(this.quitButton);
            this.advancedPanel.Location = new System.Drawing.Point(340, 115);
            this.advancedPanel.Name = "advancedPanel";
            this.advancedPanel.Size = new System.Drawing.Size(250, 260);
            this.advancedPanel.TabIndex = 0;
            this.advancedPanel.Visible = false;
            // 
            // chkSimulator
            // 
            this.chkSimulator.Location = new System.Drawing.Point(28, 39);
            this.chkSimulator.Name = "chkSimulator";
            this.chkSimulator.Size = new System.Drawing.Size(83, 28);
            this.chkSimulator.TabIndex = 0;
            this.chkSimulator.Text = "Simulator";
            // 
            // mouseCursorButton
            // 
            this.mouseCursorButton.Location = new System.Drawing.Point(29, 100);
            this.mouseCursorButton.Name = "mouseCursorButton";
            this.mouseCursorButton.Size = new System.Drawing.Size(159, 40);
            this.mouseCursorButton.TabIndex = 1;
            this.mouseCursorButton.Text = "Hide Mouse Cursor";
            this.mouseCursorButton.Click += new System.EventHandler(this.mouseCursorButton_Click);
            // 
            // cmdSimulator
            // 
            this.cmdSimulator.Location = new System.Drawing.Point(130, 37);
            this.cmdSimulator.Name = "cmdSimulator";
            this.cmdSimulator.Size = new System.Drawing.Size(76, 31);
            this.cmdSimulator.TabIndex = 2;
            this.cmdSimulator.Text = "Monitor";
            this.cmdSimulator.Click += new System.EventHandler(this.cmdSimulator_Click);
            // 
            // quitButton
            // 
            this.quitButton.Location = new System.Drawing.Point(104, 200);
            this.quitButton.Name = "quitButton";
            this.quitButton.Size = new System.Drawing.Size(75, 23);
            this.quitButton.TabIndex = 3;
            this.quitButton.Text = "Quit";
            this.quitButton.Click += new System.EventHandler(this.Close_Click);
            // 
            // chkPMTActive
            // 
            this.chkPMTActive.Location = new System.Drawing.Point(28, 156);
            this.chkPMTActive.Name = "chkPMTActive";
            this.chkPMTActive.Size = new System.Drawing.Size(83, 28);
            this.chkPMTActive.TabIndex = 0;
            this.chkPMTActive.Text = "PMT Active";
            // 
            // Form1
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(634, 472);
            this.Controls.Add(this.advancedPanel);
            this.Name = "Form1";
            this.Text = "Form1";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.advancedPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region GetRunningProcesses

        /// <summary>
        /// Builds the list of running executable names from a Toolhelp snapshot. When the snapshot
        /// handle is not positive, or the first entry can't be read, it returns an empty array
        /// rather than null.
        /// </summary>
        string[] GetProcessNames()
        {
            ArrayList procNames = new ArrayList();
            IntPtr snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if ((int)snapshot > 0)
            {
                try
                {
                    // PROCESSENTRY32 API struct
                    PROCESSENTRY32 pEntry = new PROCESSENTRY32();
                    // The native call checks dwSize, so it is set before the first read.
                    pEntry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));

                    // Iterate thru the Snapshot of proceses
                    if (Process32First(snapshot, ref pEntry))
                    {
                        // The do-while records the entry that Process32First filled before asking
                        // for the next one; it stops when Process32Next returns false.
                        do
                            procNames.Add(pEntry.szExeFile);
                        while (Process32Next(snapshot, ref pEntry));
                    }
                }
                finally
                {
                    // The finally block closes the snapshot even if reading an entry throws.
                    CloseToolhelp32Snapshot(snapshot);
                }
            }

            return (string[])procNames.ToArray(typeof(string));
        }

        #endregion

        /// <summary>
        /// Starts Explorer.exe only when no running process has that name, compared ordinally and
        /// case-insensitively, so repeated quits never launch a second shell.
        /// </summary>
        private void LaunchSystemShell()
        {
            string systemShell = "Explorer.exe";
            string[] procNames = this.GetProcessNames();

            // Make sure that this upcoming system launch doesn't initiate an infinite launch loop
            // If system shell is already running then get out of here
            foreach (string procName in procNames)
            {
                if (String.Compare(systemShell, procName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
            }
            
            // Sys shell is not running - hence starting it up now
            Process.Start(systemShell, String.Empty);
        }

        /// <summary>
        /// Releases the instrument before exiting. The shell check runs only on Windows CE, where
        /// Explorer.exe is started if it is absent.
        /// </summary>
        private void Close_Click(object sender, System.EventArgs e)
		{
			Instrument.Dispose();
			if (Environment.OSVersion.Platform == PlatformID.WinCE) LaunchSystemShell();
			Application.Exit();
		}


		/// <summary>
		/// Shows exactly one panel for each of the three known tabs. The Service panel is switched
		/// through its own DisplayTab rather than Visible, and the footer's complete status shows
		/// only on Results. Any other value changes nothing.
		/// </summary>
		public void DisplayTab(TabSelector.Tabs tabIndex)
		{
            switch (tabIndex)
            {
                case TabSelector.Tabs.Read:
                    resultsTabPanel.Visible = false;
                    serviceTabPanel.DisplayTab(false);
                    readTabPanel.Visible = true;
                    footer.HideCompleteStatus = true;
                    break;

                case TabSelector.Tabs.Results:
                    readTabPanel.Visible = false;
                    serviceTabPanel.DisplayTab(false);
                    resultsTabPanel.Visible = true;
                    footer.HideCompleteStatus = false;
                    break;

                case TabSelector.Tabs.Service:
                    readTabPanel.Visible = false;
                    resultsTabPanel.Visible = false;
                    serviceTabPanel.DisplayTab(true);
                    footer.HideCompleteStatus = true;
                    break;

                default:
                    break;
            }
		}

		public void CurrentProtocolChanged(Protocol protocol)
		{
			readTabPanel.DisplayProtocol(protocol);
		}


		public void ScriptListChanged()
		{
			readTabPanel.UpdateScriptingList();
		}

		/// <summary>
		/// Updates the footer and tabs for the new run state, then always forwards the status to
		/// the Read and Service panels, whichever branch ran.
		/// </summary>
		private void InstrumentRunStateChangedHandler(object sender, EventArgs e)
		{
			InstrumentStatus stat = Instrument.Status;

			if (stat.RunState == RunState.StartingRun)
			{
                footer.ShowStopButton(true);
			}
			else if(stat.RunState == RunState.Running)
			{
                UIManager mgr = UIManager.Instance();
                footer.ShowStopButton(true);
                mgr.ProtocolFiles.TestResultFileLimit();
                resultsTabPanel.RunningProtocol = mgr.Results.ResultsProtocol;

                // A run of '0' characters as long as the well map stands for a protocol with no
                // wells selected. For a map of length 4, "0000" matches and does not switch tabs,
                // while "0100" differs and moves the user to Results.
                string noWells = new string('0', resultsTabPanel.RunningProtocol.WellMap.Length);

                // Results is also activated for a run with no wells when the instrument is
                // incubating, shaking or waiting on a user prompt.
                if( resultsTabPanel.RunningProtocol.WellMap != noWells   ||
                    stat.IsIncubating || stat.IsShaking ||	stat.IsUserPrompt)
                {
                    mgr.ActivateTab(TabSelector.Tabs.Results);
                }
			}
            else if (stat.RunState == RunState.UpdateComplete)
            {
                UIManager mgr = UIManager.Instance();
                // Closes the general dialog and, if a download was started, its progress dialog,
                // then shows the completion message.
                mgr.Dialog.ForceClose();
                if (downloadDialog != null)
                {
                    downloadDialog.ForceClose();
                }
                mgr.Dialog.Show("Update", "Firmware update complete, turn instrument off then on", DialogButtons.Close, null);
            }
            else
            {
                // Every other run state hides the stop button; only RunComplete also finalises the
                // results panel.
                if (stat.RunState == RunState.RunComplete)
				{
					resultsTabPanel.RunComplete();
				}
				footer.ShowStopButton(false);
			}

			readTabPanel.InstrumentRunStateChanged(stat);
			serviceTabPanel.InstrumentRunStateChanged(stat);

		}

		/// <summary>
		/// Runs on every status event. Results data is refreshed first; then any pending instrument
		/// error is cleared and dispatched. The PMT door state is checked only when there is no
		/// error.
		/// </summary>
		private void InstrumentStatusHandler(object sender, EventArgs e)
		{
			resultsTabPanel.DataUpdate();

			Exception instrumentError = Instrument.Status.Error;
			if( instrumentError != null)
			{
				Instrument.ClearError();

				UIManager mgr = UIManager.Instance();

                // Types are compared exactly, so subclasses of these exceptions fall through to
                // the message switch. Abort errors are dropped without a dialog.
                if (instrumentError.GetType() == typeof(InstrumentAbortException))
                {
                    return;
                }
                else if (instrumentError.GetType() == typeof(InstrumentErrorException))
                {
                    mgr.MessageDialog("Instrument Problem", instrumentError.Message, MessageBoxIcon.Error);
                    UpdateStartButton();
                }
                else
                {

                    // Remaining errors are routed by exact message text. "No port selected" is
                    // ignored, and an unmatched message closes any open dialogs before a full
                    // error dialog is shown.
                    switch (instrumentError.Message)
                    {
                        case "No port selected":
                            break;
                        case "Control Disabled":
                            ShowExternalControl();
                            break;
                        case "No plate detected":
                            // The Read panel is refreshed from the current status before the plate
                            // message is shown.
                            readTabPanel.InstrumentRunStateChanged(Instrument.Status);
                            mgr.MessageDialog("Start Problem", "No plate in instrument", MessageBoxIcon.Error);
                            break;
                        case "Instrument Busy":
                            mgr.MessageDialog("Start Problem", "Instrument Busy", MessageBoxIcon.Error);
                            break;
                        case "Update Required":
                            UpdateLDF();
                            break;
                        default:
                            mgr.Dialog.ForceClose();
                            if (downloadDialog != null)
                            {
                                downloadDialog.ForceClose();
                            }
                            mgr.ErrorDialog("Instrument Problem", instrumentError.Message, instrumentError);
                            break;
                    }
                }
            }
            else
            {
                pmtDoorMonitor.TestDoorState();
            }
		}

		public void UpdateStartButton()
		{
			readTabPanel.UpdateStartButton();
		}

		/// <summary>
		/// Refreshes each control that shows heater state: the Read tab's incubation panel and the
		/// Service tab's heater button.
		/// </summary>
		public void UpdateHeaterRelatedControls()
		{
			readTabPanel.incubationPanel.UpdateDisplay();
			serviceTabPanel.UpdateHeaterButton();
		}

        /// <summary>
        /// After the external-control screen, the config is saved with the user interface enabled
        /// and the instrument is reinitialized.
        /// </summary>
        private void ShowExternalControl()
        {
            ExternalDialog dialog = new ExternalDialog();
            dialog.ShowScreen();
            // update the config file
            ConfigSettings.Application.SetValue("UserInterface", "Enabled", true);
            ConfigSettings.Application.Save();
            Instrument.Initialize();
        }

        /// <summary>
        /// Begins the update the instrument asked for. With no files, it clears the LDFUpdate flag
        /// and reinitializes. Otherwise it shows a cancellable modal prompt and arms a 10-second
        /// timer that starts the download.
        /// </summary>
        private void UpdateLDF()
        {
            DialogFrm dialog = new DialogFrm();

            Update update = new Update();
            FileInfo[] LDFFiles = update.GetLDFFiles();
            // Only a null result counts as no files; an empty array takes the update path.
            if (LDFFiles == null)
            {
                dialog.Show("Update", "No LDF files found to update", -1, DialogButtons.OK, null);
                ConfigSettings.Application.SetValue("UserInterface", "LDFUpdate", false);
                ConfigSettings.Application.Save();
                Instrument.Initialize();
            }
            else
            {

                UIManager mgr = UIManager.Instance();

                mgr.ShowMainForm(true);
                mgr.Dialog.Modal = true;
                mgr.Dialog.Show("Update", "Preparing to update firmware", DialogButtons.None, new EventHandler(cmdCancel_Action));

                startUpdateTimer = new System.Windows.Forms.Timer();
                // 10000 ms gives the user 10 seconds to cancel before startUpdateTimer_Tick sends
                // the files.
                startUpdateTimer.Interval = 10000;
                startUpdateTimer.Tick += new EventHandler(startUpdateTimer_Tick);
                startUpdateTimer.Enabled = true;
            }
             
        }

        /// <summary>
        /// Acts only while the start timer is still pending. Once it has ticked it is disabled, so
        /// a later cancel does nothing. Cancelling clears the LDFUpdate flag and reinitializes the
        /// instrument.
        /// </summary>
        private void cmdCancel_Action(object sender, EventArgs e)
        {
            if (startUpdateTimer != null && startUpdateTimer.Enabled)
            {
                startUpdateTimer.Dispose();
                ConfigSettings.Application.SetValue("UserInterface", "LDFUpdate", false);
                ConfigSettings.Application.Save();
                Instrument.Initialize();
            }
        }

        /// <summary>
        /// Disabling and disposing the timer first makes the start fire only once.
        /// </summary>
        private void startUpdateTimer_Tick(object sender, EventArgs e)
        {
            startUpdateTimer.Enabled = false;
            startUpdateTimer.Dispose();
            UIManager mgr = UIManager.Instance();
            mgr.Dialog.ForceClose();

            // The bar is driven by time, not by transfer progress: it steps one unit per second up
            // to 80, so it fills in about 80 seconds and then holds.
            progressTimer = new System.Windows.Forms.Timer();
            progressTimer.Interval = 1000;
            progressTimer.Tick += new EventHandler(progressTimer_Tick);
            progressTimer.Enabled = true;
            
            downloadDialog = new ProgressDialog();
            downloadDialog.SetParent(this);

            downloadDialog.Modal = true;
            downloadDialog.progressBar.Maximum = 80;
            downloadDialog.progressBar.Value = 0;
            downloadDialog.Show("Update", "Firmware update in progress", DialogButtons.Close, new EventHandler(cmdComplete_Action));
            
            // The file list is read again here rather than reused from UpdateLDF.
            Update update = new Update();
            FileInfo[] LDFFiles = update.GetLDFFiles();
            Instrument.SendFiles(LDFFiles);
        }

        private void progressTimer_Tick(object sender, EventArgs e)
        {
            int pos = downloadDialog.progressBar.Value + 1;
            // Stops at Maximum, since setting a ProgressBar Value above its Maximum throws.
            if (pos <= downloadDialog.progressBar.Maximum)
            {
                downloadDialog.progressBar.Value = pos;
            }
        }

        /// <summary>
        /// Closing the progress dialog stops the timed progress by disposing its timer.
        /// </summary>
        private void cmdComplete_Action(object sender, EventArgs e)
        {
            progressTimer.Dispose();
        }

        /// <summary>
        /// Plays the miss tone when a press lands on the form's own surface rather than on a child
        /// control.
        /// </summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            Sounds tones = new Sounds();
            tones.Miss();
        }

        /// <summary>
        /// Toggles cursor visibility. A failure is shown in a warning box titled with the exception
        /// type name instead of propagating.
        /// </summary>
        private void mouseCursorButton_Click(object sender, EventArgs e)
        {
            try
            {
                MouseCursor.Visible = !MouseCursor.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Sets the advanced checkboxes from the stored simulator flag (default false) and from the
        /// instrument's current PMT state.
        /// </summary>
        private void UpdateAdvancedPanel()
        {
            FlashSettings.Advanced.Load();
            bool simulator = (bool)(FlashSettings.Advanced.GetValue("Advanced", "Simulator", false));
            chkSimulator.Checked = simulator;
            chkPMTActive.Checked = (Instrument.Status.PMTState == PMTState.Activated);
        }

        /// <summary>
        /// When the panel is shown, the PMT checkbox is resynced and is disabled while the PMT is
        /// Deactivated. Its handler is already attached, so any change to Checked here sends that
        /// state back to the instrument.
        /// </summary>
        public void ShowAdvancedPanel(bool state)
        {
            if (state)
            {
                chkPMTActive.Checked = (Instrument.Status.PMTState == PMTState.Activated);
                chkPMTActive.Enabled = (Instrument.Status.PMTState == PMTState.Deactivated)? false : true;
            }
            advancedPanel.Visible = state;
        }

        private void cmdSimulator_Click(object sender, EventArgs e)
        {
            Instrument.ShowClientForm(true);
        }

        /// <summary>
        /// Reloads the flash settings, stores the simulator choice, saves them, then reinitializes
        /// the instrument.
        /// </summary>
        private void chkSimulator_CheckStateChanged(object sender, EventArgs e)
        {
            FlashSettings.Advanced.Load();
            FlashSettings.Advanced.SetValue("Advanced", "Simulator", chkSimulator.Checked);
            FlashSettings.Advanced.Save();
            Instrument.Initialize();
        }
    }
}
