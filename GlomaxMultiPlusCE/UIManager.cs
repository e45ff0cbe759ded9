/*
 * Coordinates the reader's touch interface through a singleton created on first use. It owns the
 * shared pads and dialogs, the main, guide, help, setup and sleep forms, and the current protocol
 * selection. The constructor only builds the pads, so Initialize must follow once to load
 * settings, create the forms, give the pads their parent, restore the last protocol and start a
 * 500 ms status poll. That poll turns instrument and flash-drive state into events for other
 * screens, and it raises the change events only on edges. Sleep events park the heater and PMT and
 * show or hide the sleep form, while the Test methods guard a read with dialogs and return false
 * to stop it.
 */
namespace Modulus
{
    using System;
    using System.Windows.Forms;
    using System.IO;
    using System.Collections;
    using Beltetro.LLC.Client;
    using UIControls;
    using log4net;
    using Microsoft.Win32;
    using Modulus.InjectorSetup;

    public class UIManager
    {
        /// <summary>
        /// Created on the first call to Instance and reused after that; Instance does not call
        /// Initialize.
        /// </summary>
        private static UIManager instance;

        private Form startForm;
        public Form1 mainForm;
        private Guide guideForm;
        private Help helpForm;
        private SetupWizardFrm setupForm;

        private TabSelector tabSelector;
        private Footer footer;
        private EnumPad enumPad;
        private NumPad numPad;
        private PlatePad platePad;
        /// <summary>
        /// Unlike the other pads this one is built by its field initializer, and SetControlParents
        /// never passes it a parent.
        /// </summary>
        private PlateFormatSelectionPad formatSelectionPad = new PlateFormatSelectionPad();
        private ProtocolFilePad filePad;
        private ResultsFilePad resultsFilePad;
        private Dialog dialog;
        private EditDialog editDialog;
        private Results results;
        private SleepForm sleepScreen;
        /// <summary>
        /// Set while CheckCalibration is inside its calibration step, so a second call during that
        /// time returns at once.
        /// </summary>
        private bool calibrating = false;

        private Update softwareUpdate;				// for updating flash

        /// <summary>
        /// Field initializers run before the constructor body, so protocolFiles already exists when
        /// CreateUIControls asks it for the data directory.
        /// </summary>
        ProtocolFileManager protocolFiles = new ProtocolFileManager();
        /// <summary>
        /// Holds the name, category, operation type and index of the selected protocol;
        /// CurrentProtocol resolves it through protocolFiles on every access.
        /// </summary>
        ProtocolInfo currentInfo = new ProtocolInfo();
        private Timer statusTimer;
        /// <summary>
        /// Poll period in milliseconds for statusTimer_Tick, so the poll runs twice a second.
        /// </summary>
        private int statusInterval = 500;
        public event EventHandler InstrumentStatus;
        public event EventHandler FlashStateChanged;
        public event EventHandler InstrumentRunStateChanged;
        public event EventHandler DataAvailable;
        /// <summary>
        /// The last three fields hold the values seen on the previous poll, and statusTimer_Tick
        /// compares against them so that the change events fire only on a difference. lastRunState
        /// starts at the default value of RunState.
        /// </summary>
        private bool lastFlashState = false;
        private RunState lastRunState;
        private bool lastIsReadingState;

        // ********************************************************************
        // Construction

        public UIManager()
        {
            // Only the pads and dialogs are built here; they get their parent form later, in
            // Initialize.
            this.CreateUIControls();
        }

        public void Initialize()
        {
            // Settings are loaded first because the sound switch and, later, the protocol restore
            // read from them.
            ConfigSettings.Application.Load();
            Sounds.SoundsOff = (bool)ConfigSettings.Application.GetValue("UserInterface", "SoundOff", false);

            this.mainForm = new Form1();
            // The pads built in the constructor need mainForm as their parent before any of them
            // can be shown.
            this.SetControlParents(mainForm);
            this.guideForm = new Guide();
            startForm = this.guideForm;
            this.helpForm = new Help();
            this.setupForm = new SetupWizardFrm();

            this.softwareUpdate = new Update();
            // The handler is attached before the status timer starts, so the first poll that sees
            // a flash drive already reaches the updater.
            FlashStateChanged += this.softwareUpdate.FlashStatusHandler;

            this.sleepScreen = new SleepForm();

            // last protocol is default in preset directory
            protocolFiles.SetDefaults(this.currentInfo);
            // This step needs mainForm to exist, because restoring a protocol calls
            // mainForm.ScriptListChanged.
            this.RestoreAllProtocols();
            this.DisplayCurrentProtocol();

            this.results = new Results();

            // The guide is shown first with the main form hidden; ShowGuide(false) later reverses
            // this.
            this.ShowGuide(true);
            this.StartStatusTimer();
            // The sleep handlers are attached last, after every form they touch exists.
            Sleep.InactivateEvent += new EventHandler(this.Sleep_Inactivate);
            Sleep.ActivateEvent += new EventHandler(this.Sleep_ActivateEvent);
        }

        // Shows the sleepForm
        private void Sleep_ActivateEvent(object sender, EventArgs e)
        {
            // The sleep form is hidden only if the instrument accepts leaving sleep mode;
            // otherwise Sleep.SleepMode stays true and no sound plays.
            if (Instrument.SetSleepMode(false))
            {
                // BeginInvoke queues HideSleepFrm on the thread that owns sleepScreen and returns
                // without waiting for it to run.
                sleepScreen.BeginInvoke(new EventHandler(HideSleepFrm));
                Sleep.SleepMode = false;

                Sounds sound;
                sound = new Sounds();
                sound.StartUp();
            }
        }

        // Shows the Sleepscreen
        void Sleep_Inactivate(Object sender, EventArgs e)
        {
            // With no script running, the heater and PMT are switched off before sleeping and
            // their buttons are refreshed through mainForm's thread. A running script instead ends
            // sleep mode, yet the sleep request below is still made.
            if (!Instrument.Status.IsRunningScript)
            {
                if (Instrument.Status.HeaterState == HeaterState.Activated)
                {
                    // The set point goes to 0 before the heater is deactivated.
                    Instrument.SetTemperature(0f);
                    Instrument.ChangeHeaterState(HeaterState.Deactivated);
                    mainForm.BeginInvoke(new EventHandler(this.UpdateHeaterButton));
                }

                if (Instrument.Status.PMTState == PMTState.Activated)
                {
                    Instrument.ActivatePMT(false);
                    mainForm.BeginInvoke(new EventHandler(this.UpdateStartBtn));
                }
            }
            else
            {
                Sleep.EndSleepMode();
            }

            // If the instrument refuses sleep mode, the sleep form stays hidden and Sleep's timer
            // is started again.
            if (Instrument.SetSleepMode(true))
            {
                sleepScreen.BeginInvoke(new EventHandler(this.ShowSleepFrm));
                Sleep.SleepMode = true;

                Sounds sound;
                sound = new Sounds();
                sound.Sleep();
            }
            else
            {
                Sleep.StartTimer();
            }
        }


        public void UpdateStartBtn(object sender, EventArgs args)
        {
            mainForm.UpdateStartButton();
        }

        public void UpdateHeaterButton(object sender, EventArgs args)
        {
            mainForm.UpdateHeaterRelatedControls();
        }

        public void ShowSleepFrm(object o, EventArgs e)
        {
            sleepScreen.Visible = true;
            sleepScreen.BringToFront();
        }

        public void HideSleepFrm(object o, EventArgs e)
        {
            sleepScreen.Visible = false;
            sleepScreen.SendToBack();
        }

        private void RestoreAllProtocols()
        {
            // RestoreProtocol reads from the freshly loaded settings, and the Save at the end
            // writes back any LastProtocol value that its failure path set.
            ConfigSettings.Application.Load();
            this.RestoreProtocol();
            this.currentInfo.OperationType = (OperationType)ConfigSettings.Application.GetValue("UserInterface", "ReaderType", OperationType.Luminescence);
            ConfigSettings.Application.Save();
        }

        private void RestoreProtocol()
        {
            ProtocolInfo info = new ProtocolInfo();

            string protocol = (string)ConfigSettings.Application.GetValue("UserInterface", "LastProtocol", typeof(string));
            ProtocolCat cat = (ProtocolCat)ConfigSettings.Application.GetValue("UserInterface", "LastProtocolCategory", ProtocolCat.User);

            OperationType readerType =
                (OperationType)ConfigSettings.Application.GetValue("UserInterface", "ReaderType", OperationType.Luminescence);

            // A null or empty saved name falls back to the factory protocol named "Protocol".
            if (string.IsNullOrEmpty(protocol))
            {
                protocol = "Protocol";  // Luminescence
                cat = ProtocolCat.Factory;
            }

            try
            {
                info.Name = protocol;
                info.Category = cat;
                info.OperationType = readerType;
                // currentInfo is updated only after the open succeeds, so a failing open leaves
                // the name and category from SetDefaults in place.
                protocolFiles.OpenProtocol(info);
                mainForm.ScriptListChanged();

                this.currentInfo.OperationType = readerType;
                this.currentInfo.Name = protocol;
                this.currentInfo.Category = cat;
            }
            catch
            {
                // Only the reader type is taken over. The default name is then written back as
                // LastProtocol, so the next start opens that name instead.
                this.currentInfo.OperationType = readerType;

                ConfigSettings.Application.SetValue("UserInterface", "LastProtocol", this.currentInfo.Name);
            }
        }

        private void StartStatusTimer()
        {
            this.statusTimer = new Timer();

            this.statusTimer.Interval = this.statusInterval;
            this.statusTimer.Tick += new EventHandler(statusTimer_Tick);
            this.statusTimer.Enabled = true;
        }

        private void statusTimer_Tick(object sender, EventArgs e)
        {
            // State is sampled once, before any event is raised, and the edge checks below compare
            // these samples rather than values read after the handlers have run.
            bool flashDetected = FlashDrive.Detected;

            RunState runState = Instrument.Status.RunState;

            bool isReading = Instrument.Status.IsReading;

            Queue queue = Instrument.GetQueue();
            // DataAvailable fires on every poll while the instrument queue holds items, not just
            // when the queue first fills.
            if (queue.Count > 0 && DataAvailable != null)
            {
                DataAvailable(this, null);
            }

            if (InstrumentStatus != null)
            {
                // InstrumentStatus fires on every poll, twice a second, with no change check and
                // null event arguments.
                InstrumentStatus(this, null);
            }

            // Because lastFlashState starts false, a drive present at start-up raises
            // FlashStateChanged on the first poll.
            if (flashDetected != this.lastFlashState)
            {
                this.lastFlashState = flashDetected;
                if (FlashStateChanged != null)
                {
                    FlashStateChanged(this, null);
                }
            }

            // A change in either the run state or the reading flag raises a single
            // InstrumentRunStateChanged, and both remembered values are updated together.
            if (runState != this.lastRunState || isReading != this.lastIsReadingState)
            {
                this.lastRunState = runState;
                this.lastIsReadingState = isReading;

                if (InstrumentRunStateChanged != null)
                {
                    InstrumentRunStateChanged(this, null);
                }
            }
        }

        public void SaveRunResult()
        {
            // Nothing happens unless the instrument reports the run as complete.
            if (Instrument.Status.RunState == RunState.RunComplete)
            {
                if (DataAvailable != null)
                {
                    DataAvailable(this, null);      // results that arrived since the last status tick
                }
                this.results.SaveFinalResult();
                FlashDrive.DataWritten = true;
                this.lastRunState = RunState.RunComplete;     // the next step's Running is a change again

                // The event is raised here directly because setting lastRunState above keeps the
                // next poll from seeing RunComplete as a change.
                if (InstrumentRunStateChanged != null)
                {
                    InstrumentRunStateChanged(this, null);
                }
            }
        }

        private void CreateUIControls()
        {
            this.enumPad = new EnumPad();
            this.numPad = new NumPad();
            this.platePad = new PlatePad();
            this.filePad = new ProtocolFilePad();
            this.resultsFilePad = new ResultsFilePad();
            // The results file pad browses the same data directory that ProtocolFileManager
            // reports.
            this.resultsFilePad.Directory = this.protocolFiles.GetDataDirectory();
            this.dialog = new Dialog("DialogLarge.png");
            this.editDialog = new EditDialog();
        }

        public void SetControlParents(Form parent)
        {
            // Called from Initialize once mainForm exists; each of the seven controls built in
            // CreateUIControls gets the same parent.
            enumPad.SetParent(parent);
            numPad.SetParent(parent);
            platePad.SetParent(parent);
            filePad.SetParent(parent);
            resultsFilePad.SetParent(parent);
            dialog.SetParent(parent);
            editDialog.SetParent(parent);
        }

        // ********************************************************************
        // Methods and properties

        public static UIManager Instance()
        {
            // On the first call the instance is built, which runs only the constructor; Initialize
            // still has to be called on it.
            if (instance == null)
            {
                instance = new UIManager();
            }
            return instance;
        }

        public Form StartForm
        {
            get { return this.startForm; }
        }

        /// <summary>
        /// tabSelector and footer are never created in this class. They stay null until a caller
        /// assigns them through these setters, and ActivateTab relies on tabSelector having been
        /// set.
        /// </summary>
        public TabSelector TabSelector
        {
            get { return this.tabSelector; }
            set { this.tabSelector = value; }
        }

        public Footer Footer
        {
            get { return this.footer; }
            set { this.footer = value; }
        }

        public EnumPad EnumPad
        {
            get { return this.enumPad; }
        }

        public NumPad NumPad
        {
            get { return this.numPad; }
        }

        public PlatePad PlatePad
        {
            get { return this.platePad; }
            set { this.platePad = value; }
        }

        public PlateFormatSelectionPad FormatSelectionPad
        {
            get { return this.formatSelectionPad; }
            set { this.formatSelectionPad = value; }
        }

        public ProtocolFilePad FilePad
        {
            get { return this.filePad; }
        }

        public ResultsFilePad ResultsFilePad
        {
            get { return this.resultsFilePad; }
        }

        public Dialog Dialog
        {
            get { return this.dialog; }
        }

        public EditDialog EditDialog
        {
            get { return this.editDialog; }
        }

        public ProtocolInfo CurrentInfo
        {
            get { return this.currentInfo; }
            set { this.currentInfo = value; }
        }

        public ProtocolFileManager ProtocolFiles
        {
            get { return this.protocolFiles; }
            set { this.protocolFiles = value; }
        }

        public Protocol CurrentProtocol
        {
            // Resolved on each access, so after OpenProtocol or a change to currentInfo this
            // returns whatever protocolFiles now maps currentInfo to.
            get { return this.protocolFiles.GetProtocol(this.currentInfo); }
        }

        // edit fields for plate
        public void UpdateProtocolInfo(int plateRow, int plateCol, string wellMap, string refWellMap)
        {
            // Each line resolves CurrentProtocol anew, so all four writes land on the protocol
            // that currentInfo names at call time.
            this.CurrentProtocol.PlateRows = plateRow;
            this.CurrentProtocol.PlateColumns = plateCol;
            this.CurrentProtocol.WellMap = wellMap;
            this.CurrentProtocol.ReferenceWellMap = refWellMap;
        }

        public Results Results
        {
            get { return this.results; }
        }

        public void ActivateTab(TabSelector.Tabs tabIndex)
        {
            this.tabSelector.ActivateTab(tabIndex);
        }

        public void OpenProtocol(ProtocolInfo newInfo)
        {
            try
            {
                // The index is reset before opening, so the lookups below through currentInfo
                // address entry 0.
                this.CurrentInfo.ProtocolIndex = 0;
                this.protocolFiles.OpenProtocol(newInfo);
                mainForm.ScriptListChanged();

                // The type, label and category are copied from the opened protocol into
                // currentInfo, and then ProtocolChanged persists them.
                currentInfo.OperationType = CurrentProtocol.Type;
                currentInfo.Name = protocolFiles.GetProtocol(currentInfo).Label;
                currentInfo.Category = protocolFiles.GetProtocol(currentInfo).Category;
                ProtocolChanged(currentInfo.OperationType);                     // Change mainpage sets
            }
            catch (Exception exception)
            {
                // Any failure in opening, refreshing the script list or persisting shows a logged
                // error dialog that names the requested protocol; by then ProtocolIndex has
                // already been set to 0.
                UIManager ui = UIManager.Instance();
                ui.ErrorDialog("Protocol Load Error", String.Format("Could not load \"{0}\"", newInfo.Name), exception);
                return;
            }

        }

        public void SaveProtocol(ProtocolInfo newInfo)
        {
            this.protocolFiles.SaveCurrentProtocol(newInfo);
        }

        public void DisplayCurrentProtocol()
        {
            // Pushes the protocol that currentInfo resolves to onto the main form without
            // persisting anything.
            this.mainForm.CurrentProtocolChanged(this.protocolFiles.GetProtocol(this.currentInfo));
        }

        public void ProtocolChanged(OperationType protocolType)
        {
            // The type is written to both the selection and the protocol itself before the
            // settings are saved.
            currentInfo.OperationType = protocolType;
            this.CurrentProtocol.Type = protocolType;

            ConfigSettings.Application.SetValue("UserInterface", "LastProtocol", this.currentInfo.Name);
            // Enum values are stored as ints, and RestoreProtocol casts them back when reading.
            ConfigSettings.Application.SetValue("UserInterface", "ReaderType", (int)this.currentInfo.OperationType);
            ConfigSettings.Application.SetValue("UserInterface", "LastProtocolCategory", (int)this.currentInfo.Category);
            ConfigSettings.Application.Save();

            this.mainForm.CurrentProtocolChanged(this.protocolFiles.GetProtocol(this.currentInfo));
        }

        public void RejectProtocolChanges()
        {
            this.CurrentProtocol.RejectChanges();
        }

        public void ShowGuide(bool show)
        {
            if (show)
            {
                // Showing the guide always hides the main form; hiding the guide shows and raises
                // the main form before the guide is hidden.
                this.guideForm.StartHelp();
                this.ShowMainForm(false);
            }
            else
            {
                this.ShowMainForm(true);
                this.guideForm.Visible = false;
            }
        }

        public void ShowMainForm(bool show)
        {
            this.mainForm.Visible = show;
            if (show)
            {
                this.mainForm.BringToFront();
            }
        }

        public void ShowHelp(bool state)
        {
            if (state == true)
            {
                // Help opened without a key starts at the Home page, while ShowKeyHelp opens any
                // other page.
                this.helpForm.ShowKeyHelp(Help.Keys.Home);
            }
            else
            {
                this.helpForm.Visible = false;
            }
        }

        public void ShowKeyHelp(Help.Keys key)
        {
            this.helpForm.ShowKeyHelp(key);
        }

        public void ShowSetupWizard(bool show)
        {
            // Visibility is set first; StartWizard runs on each show, and hiding stops nothing
            // beyond the form's visibility.
            setupForm.Visible = show;
            if (show)
            {
                setupForm.StartWizard();
                setupForm.BringToFront();
            }
        }

        public void OpenCloseDoor()
        {
            // CheckConnected shows its own message when the instrument is uninitialized, so
            // nothing more is done here in that case.
            if (CheckConnected())
            {
                // CloseDoor receives the opposite of the current door state, so a closed door is
                // opened and an open door is closed.
                if (Instrument.Status.DoorClosed == true)
                {
                    Instrument.CloseDoor(false);
                }
                else
                {
                    Instrument.CloseDoor(true);
                }
            }
        }

        public bool CheckConnected()
        {                        
            // An uninitialized instrument counts as not connected: the user is told, Reinitialize
            // is called, and false is returned so the caller has to try again later.
            if (Instrument.Status.RunState == RunState.Uninitialized)
            {
                this.MessageDialog("Instrument Problem", "Instrument is not initialized", MessageBoxIcon.Stop);
                Instrument.Reinitialize();
                return false;
            }
            return true;
        }

        public void CheckCalibration()
        {
            // Runs only on Windows CE; on other platforms the method returns without touching
            // calibration.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                if (this.calibrating)
                {
                    return;
                }

                this.calibrating = true;

                string section = "TouchScreen";
                string key = "Calibrate";
                bool reset = false;
                try
                {
                    FlashSettings.Advanced.Load();
                    // Calibration runs when the Advanced settings request it or when the touch
                    // screen has no calibration data; errors in loading or calibrating are
                    // swallowed.
                    if ((bool)FlashSettings.Advanced.GetValue(section, key, false) || TouchScreen.CalibrationData == null)
                    {
                        // reset is set before Calibrate runs, so the request flag below is cleared
                        // even if Calibrate throws.
                        reset = true;
                        TouchScreen.Calibrate();
                    }
                }
                catch { }

                try
                {
                    // The Calibrate flag is cleared and saved only when a flash drive is present
                    // and calibration ran in this call.
                    if (FlashDrive.Detected)
                    {
                        if (reset)
                        {
                            FlashSettings.Advanced.SetValue(section, key, false);
                            FlashSettings.Advanced.Save();
                        }
                    }
                }
                catch { }

                // Reached on every path, since both try blocks swallow their exceptions, so the
                // guard never stays set.
                this.calibrating = false;

            }
        }

        public void MessageDialog(string title, string message, MessageBoxIcon messageIcon)
        {
            this.MessageDialog(title, message, messageIcon, -1);
        }

        public void MessageDialog(string title, string message, MessageBoxIcon messageIcon, int helpKey)
        {
            DialogFrm dFrm = new DialogFrm();

            //The form is created. But it is trying to call this.Close (or something else on the control class)
            //on a thread that did not create the form. Attempts to do so will result in an exception being thrown.
            if (dFrm.InvokeRequired)
            {
                // The re-posted call goes to the three-argument overload, so on this path the help
                // key becomes -1.
                dFrm.BeginInvoke(new MessageDialogHandler(MessageDialog), new object[] { title, message, messageIcon });
            }
            else
            {
                dFrm.MessageIcon = messageIcon;
                dFrm.Show(title, message, helpKey, UIControls.DialogButtons.OK, null);
            }
        }

        public void ErrorDialog(string title, string message, Exception exception)
        {
            // The exception is logged under Form1's logger before the dialog appears.
            ILog log = log4net.LogManager.GetLogger(typeof(Form1));
            if (log.IsErrorEnabled)
            {
                log.Error("Error Dialog", exception);
            }

            ErrorDialog errorDialog = new ErrorDialog();
            DialogFrm dFrm = new DialogFrm(errorDialog);
            // A new ErrorDialog and DialogFrm are built for each error shown.
            dFrm.Show(title, message, exception);
        }

        public void IntegrationLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            // Each limit handler below shows a message only when the edited value was out of
            // range, and it reports both the entered value and the substituted one. For example,
            // if the control replaced 12 with 10, the text begins "Changed 12 to 10".
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Integration Time Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 0.1s - 10s in steps of 0.1s", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);

            }
        }

        /// <summary>
        /// Message: limitation of Injector delay
        /// Range 0.5s-1000s Steps:0.1s
        /// </summary>
        public void DelayLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Injector Delay Error",
                    String.Format
                    (
                        "Changed {0} to {1}\r\n\r\nRange 0.5s-1000s in steps of 0.1s", le.EditValue, le.ReplaceValue
                    ),
                    MessageBoxIcon.Exclamation
                );
            }
        }

        /// <summary>
        /// Message: limitation of Injector Volume
        /// Range 25ul - 200ul
        /// </summary>
        public void VolumeLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog(
                    "Injector Volume Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 25ul - 200ul in steps of 5ul", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation
                );
            }
        }

        /// <summary>
        /// Message: limitation of Dispense Volume
        /// Range 25ul - 200ul
        /// </summary>
        public void DispenseVolumeLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog(
                    "Dispense Volume Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 25ul - 200ul in steps of 1ul", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation
                );
            }
        }


	    public void InitDelayLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            // The range in each of these texts is fixed message wording and is not checked against
            // EditValue here.
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Initial Delay Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 0-60 minutes in steps of 1", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void kineticIntLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Kinetic Interval Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 0.1s-60s in steps of 0.1s", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void KineticReadingsLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Readings Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 2-250 in steps of 1", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void ReadingsLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Readings Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 1-99 in steps of 1", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void ReadingsLimit2Message(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Readings Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 2-99 in steps of 1", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void PeriodLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                this.MessageDialog("Period Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 1-120 in steps of 1", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        public void TimeLimitMessage(UIControls.SettingControl.LimitsEventArgs le)
        {
            if (le.OutOfLimits == true)
            {
                // Shares the "Period Error" title with PeriodLimitMessage, but its text describes
                // a range in minutes with 0.1 steps.
                this.MessageDialog("Period Error",
                    String.Format("Changed {0} to {1}\r\n\r\nRange 0.1m-120m in steps of 0.1m", le.EditValue, le.ReplaceValue),
                    MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Display the help page with the key word according to the tab ID
        /// </summary>
        /// <param name="currentTab">ID of the current tab(read, results or service)</param>
        public void DisplayTabHelp(TabSelector.Tabs currentTab)
        {
            Help.Keys key = Help.Keys.Home;
            // A visible shared dialog that carries a help key of 0 or more overrides the tab-based
            // choice.
            if (this.Dialog.Visible && this.Dialog.HelpKey >= 0)
            {
                key = (Help.Keys)this.Dialog.HelpKey;
            }
            else
            {
                // A tab value with no case keeps the Home key.
                switch (currentTab)
                {
                    case TabSelector.Tabs.Read:

                        // The Read tab checks in a fixed order and the first match wins: plate
                        // pad, format pad, kinetic protocol, enum pad, then file pad. A kinetic
                        // protocol therefore gives LumKinetic even while the enum or file pad is
                        // open.
                        if (this.PlatePad.Visible)
                        {
                            key = Help.Keys.PlateSetUp;
                        }
                        else if (this.FormatSelectionPad.Visible)
                        {
                            key = Help.Keys.SelectPlateFormat;
                        }
                        else if (this.CurrentProtocol.Kinetics)
                        {
                            key = Help.Keys.LumKinetic;
                        }
                        else if (this.EnumPad.Visible)
                        {
                            key = Help.Keys.AbsFilter;
                        }
                        else if (this.filePad.Visible)
                        {
                            // filePad.Factory chooses between the preset and the user protocol
                            // help pages.
                            if (this.filePad.Factory)
                            {
                                key = Help.Keys.PresetProtocol;
                            }
                            else
                            {
                                key = Help.Keys.UserProtocol;
                            }
                        }
                        else
                        {
                            key = Help.Keys.StartStopRun;
                        }
                        break;

                    case TabSelector.Tabs.Results:

                        if (this.ResultsFilePad.Visible)
                        {
                            key = Help.Keys.Results;
                        }
                        else
                        {
                            // When the results file pad is not visible, the main form supplies the
                            // key for the results page it currently shows.
                            key = this.mainForm.ResultTabKey;
                        }
                        break;

                    case TabSelector.Tabs.Service:

                        key = Help.Keys.Tools;
                        break;
                }
            }
            this.ShowKeyHelp(key);
        }
        /// <summary>
        /// The purpose of this function is to warn the user if dispensing into a heated instrument
        /// </summary>
        public bool TestCurrentTemperature()
        {
            // With no heater support or a deactivated heater, there is nothing to check and the
            // read may go ahead.
            if (Instrument.IsHeatingSupported() == false || (Instrument.Status.HeaterState == HeaterState.Deactivated))
            {
                return true;
            }

            float temp = Instrument.GetTemperature();
            // The warning threshold comes from settings and is 32 °C when unset.
            float limit = (float)ConfigSettings.Application.GetValue("Incubation", "TemperatureWarningLimit", 32f);

            // Heated incubation protocols skip the warning, and any other protocol warns when the
            // reading exceeds the limit. For example, 35.2 against a limit of 32 shows the dialog
            // with "35.20 °C", while exactly 32 does not.
            if (this.CurrentProtocol.Type != OperationType.Incubation
                || this.CurrentProtocol.IsHeatedIncubation == false)
            {
                if (temp > limit)
                {
                    Dialog d = new Dialog("DialogLarge.png");
                    DialogFrm dFrm = new DialogFrm(d);
                    dFrm.MessageIcon = MessageBoxIcon.Information;
                    dFrm.Show("Warning",
                        String.Format("The temperature inside the instrument is {0:F} °C.\r\n Do you want to continue?\r\n", temp),
                        -1,
                        UIControls.DialogButtons.OKCancel,
                        null);
                    // Only Cancel stops the read; OK or any other result falls through to true.
                    if (dFrm.DialogResult == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Opens the door if the wrong plate might be imaged twice on standard instruments.
        /// </summary>
        public bool TestCorrectPlate()
        {
            // The question is asked only when the last run is complete; in any other run state the
            // read proceeds.
            if (Instrument.Status.RunState == RunState.RunComplete)
            {
                    Dialog d = new Dialog("Dialog.png");
                    DialogFrm dFrm = new DialogFrm(d);
                    dFrm.MessageIcon = MessageBoxIcon.Information;
                    dFrm.Show("Start Read", "Read the same plate again?", -1, UIControls.DialogButtons.OKCancel, null);
                    if (dFrm.DialogResult == DialogResult.Cancel)
                    {
                        // As in OpenCloseDoor, CloseDoor(false) opens the door, so another plate
                        // can be loaded.
                        Instrument.CloseDoor(false);
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Check the instrument is properly configured for the operation type
        /// open a message box if test fails
        /// </summary>
        public bool TestConfiguration()
        {
            Protocol protocol = this.CurrentProtocol;

            // Only the first missing part is reported, and operation types without a case here,
            // such as Incubation, pass.
            switch (protocol.Type)
            {
                case OperationType.Luminescence:
                    {
                        // Injectors are checked only if the protocol uses them, and the
                        // luminometer check follows, so a missing injector is reported before a
                        // missing luminometer.
                        if (protocol.GetInject(InjectorID.Left) && !Instrument.Status.Injector1Available)
                        {
                            this.MessageDialog("Instrument Problem", "Injector 1 not installed", MessageBoxIcon.Stop);
                            return false;
                        }

                        if (protocol.GetInject(InjectorID.Right) && !Instrument.Status.Injector2Available)
                        {
                            this.MessageDialog("Instrument Problem", "Injector 2 not installed", MessageBoxIcon.Stop);
                            return false;
                        }

                        if (!Instrument.Status.LumoAvailable)
                        {
                            this.MessageDialog("Instrument Problem", "Luminometer not installed", MessageBoxIcon.Stop, (int)Help.Keys.LumNotIn);
                            return false;
                        }
                        break;
                    }

                case OperationType.Fluorescence:
                    {
                        if (!Instrument.Status.FluoroAvailable)
                        {
                            this.MessageDialog("Instrument Problem", "Fluorometer not installed", MessageBoxIcon.Stop, (int)Help.Keys.FluNotIn);
                            return false;
                        }
                        break;
                    }

                case OperationType.Absorbance:
                    {
                        if (!Instrument.Status.AbsAvailable)
                        {
                            this.MessageDialog("Instrument Problem", "Absorbance reader not installed", MessageBoxIcon.Stop, (int)Help.Keys.AbsNotIn);
                            return false;
                        }
                        break;
                    }

            }
            return true;
        }
        public bool TestFluorFilter(Protocol protocol)
        {
            // the fluorescence read starts on the instrument's thread: the kit and calibration dialogs belong on the screen's thread
            if (mainForm.InvokeRequired)
            {
                // Invoke blocks until the main thread has run the check, then hands its bool back
                // to the calling thread.
                return (bool)mainForm.Invoke(new Predicate<Protocol>(TestFluorFilter), new object[] { protocol });
            }
            Beltetro.LLC.Structures.HD_FLUO structValue = Instrument.GetFluoParams();
            FluorometerFP kitID = Instrument.FluoSignatureToKit(structValue.fsg);
            // The fitted kit is identified from the fluorometer's signature. A match records its
            // part, serial and signature numbers, then falls through to CalibrateFluoFilter before
            // returning true.
            if (kitID == protocol.FluoroFilter)
            {
                Instrument.FluoOpticalKitID = String.Format("PN:{0} SN:{1} SIG:{2}", structValue.fpn, structValue.fsn, structValue.fsg);
            }
            else
            {
                int helpKey = -1;

                // All four filter colours map to the same help page; any other filter value leaves
                // the key at -1.
                switch (protocol.FluoroFilter)
                {
                    case FluorometerFP.UV: helpKey = (int)Help.Keys.ErrorNoFilter; break;
                    case FluorometerFP.Blue: helpKey = (int)Help.Keys.ErrorNoFilter; break;
                    case FluorometerFP.Green: helpKey = (int)Help.Keys.ErrorNoFilter; break;
                    case FluorometerFP.Red: helpKey = (int)Help.Keys.ErrorNoFilter; break;
                }

                // With no kit fitted, the install prompt appears only while the instrument reports
                // no error; with an error set, no dialog is shown and false is returned.
                if (kitID == FluorometerFP.None)
                {
                    if (Instrument.Status.Error == null)
                    {
                        Dialog d = new Dialog("DialogLarge.png"); ;
                        DialogFrm dFrm = new DialogFrm(d);
                        dFrm.MessageIcon = MessageBoxIcon.Information;
                        dFrm.DialogControl.CancelLabel = "Exit";
                        dFrm.Show(String.Format("{0} Optical Kit Required", protocol.FluoroFilter),
                            String.Format("Open the door manually. \nInstall the {0} Optical Kit.", protocol.FluoroFilter),
                            helpKey,
                            UIControls.DialogButtons.OKCancel,
                            null);

                        // Exit stops and interrupts the current action, marks the result invalid
                        // and returns true, whereas OK falls through to return false below.
                        if (dFrm.DialogResult == DialogResult.Cancel)
                        {
                            Instrument.StopAction();
                            Instrument.InterruptAction(true);
                            Instrument.CurrentStatus.IsValidResult = false;
                            return true;
                        }
                    }
                }
                else
                {
                    // A different kit is fitted, so the message names both the installed kit and
                    // the one the protocol needs.
                    Dialog d = new Dialog("DialogLarge.png"); ;
                    DialogFrm dFrm = new DialogFrm(d);
                    dFrm.MessageIcon = MessageBoxIcon.Information;
                    dFrm.DialogControl.CancelLabel = "Exit";
                    dFrm.Show("Wrong Optical Kit",
                        String.Format("Open the door manually. \nReplace the {0} Optical Kit with the {1} Optical Kit.", 
                        kitID, protocol.FluoroFilter),
                        (int)Help.Keys.ErrorWrongFilter,
                        UIControls.DialogButtons.OKCancel,
                        null);

                    if (dFrm.DialogResult == DialogResult.Cancel)
                    {
                        Instrument.StopAction();
                        Instrument.InterruptAction(true);
                        Instrument.CurrentStatus.IsValidResult = false;
                        return true;
                    }
                }

                // Reached after OK or when no dialog was shown, so the filter calibration step
                // below is skipped.
                return false;
            }
            Instrument.CalibrateFluoFilter();
            return true;
        }

        // ********************************************************************
        // Nested Types

        private delegate void MessageDialogHandler(string title, string message, MessageBoxIcon messageIcon);
    }
}
