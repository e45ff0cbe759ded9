/*
 * Results tab panel that shows either stored result files or the protocol currently running, with
 * scroll, ratio, full/partial and absorbance-calculation controls. A file index of -1 stands for
 * the live run. ReadDataFile loads a saved file into a new Protocol, and DisplayProtocol pushes
 * whichever protocol is shown into the header and ResultPanel, then refreshes each button's
 * visibility and state from it. Scroll buttons move ResultPanel's view and become inactive at its
 * limits. A copy path sends the shown file, or all result and archive files, to a USB flash drive
 * and reports failures in dialogs.
 */
namespace Modulus {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using log4net;
    using UIControls;

    public class ResultsTabPanel : System.Windows.Forms.Panel {
        #region Declare control coordinates.

        private const int ratioBtnLeft = 24;
        private const int fullBtnLeft = 286;
        private const int absCalcBtnLeft = 24;
        private const int colLeftBtnLeft = 252;
        private const int colRightBtnLeft = 336;
        private const int scrollBtnTop = 306;
        private const int btnGap = 10;

        private const int rowScrollBtnLeft = 297;
        private const int rowUpBtnTop = 262;
        private const int rowDownBtnTop = 334;

        private const int runPanelLeft = 439;

        #endregion

        private ResultsHeader resultsHeader;
        private ResultPanel resultPanel;
        private PlainButton cmdResultColLeft;
        private PlainButton cmdResultColRight;
        private PlainButton cmdResultRowUp;
        private PlainButton cmdResultRowDown;
        private PlainButton cmdRatio;
        private PlainButton cmdFull;
        private RunPanel runpanel;
        private CycleSettingControl cmdAbsCalc;
        /// <summary>
        /// The cycler's position is cast straight to AbsCalc in cmdAbsCalc_Action, so the order of
        /// these labels must match AbsCalc's numeric values.
        /// </summary>
        private string[] absStrings = { "OD", "%T", "%A" };
        private string[] odString = { "OD" };
        /// <summary>
        /// Index into dataFiles of the file being shown; -1 means the running protocol is shown
        /// instead of a saved file.
        /// </summary>
        private int resultsFileIndex;
        /// <summary>
        /// Result files from the results pad in date-sorted order; index 0 is the one
        /// DisplayFirstFile shows.
        /// </summary>
        public FileInfo[] dataFiles;
        private Protocol runningProtocol;
        private Protocol displayProtocol;
        private FlashCopyDlg flashCopyDlg;
        /// <summary>
        /// Chooses whether StartCopyToFlash copies every result and archive file (true) or only the
        /// shown one (false).
        /// </summary>
        public bool copyAll;
        /// <summary>
        /// When this is set and no flash drive is present, CopyResults reports an error instead of
        /// opening the wait dialog. Copy failures clear it.
        /// </summary>
        public bool deleteOnServiceTab;
        public Help.Keys HelpKey = Help.Keys.ResultsDisplay;

        /// <summary>
        /// Setting this switches the display to the new protocol at once, and
        /// DisplayRunningProtocol dereferences the value. RunComplete therefore clears the field
        /// directly rather than through this setter.
        /// </summary>
        public Protocol RunningProtocol {
            get { return runningProtocol; }
            set {
                runningProtocol = value;
                DisplayRunningProtocol();
            }
        }


        public int getRunIndex() {
            return resultPanel.RunIndex;
        }

        private void DisplayRunningProtocol() {
            // Resetting the index to -1 marks the live run as shown, which DisplayPreviousFile and
            // CopyFileToFlash rely on. Ratio view is also turned off.
            resultsFileIndex = -1;
            resultPanel.DisplayRatio = false;
            cmdRatio.State = false;
            DisplayProtocol(runningProtocol, false);

            if (runningProtocol.RunCount > 1) {
                // For multi-run protocols, the panel jumps to the instrument's repeat-run index
                // minus two; for example, 3 selects run index 1.
                resultPanel.RunIndex = (Instrument.GetRepeatRunIndex - 2);
                UpdateRunPanel();
            }
        }

        private void DisplayProtocol(Protocol protocol,
                                     bool useAbsWellRef) {
            displayProtocol = protocol;
            resultsHeader.Protocol = protocol;
            // Saved files are shown with useAbsWellRef true and the live run with false. The flag
            // is stored on the protocol before ResultPanel receives it.
            protocol.AbsWellRef = useAbsWellRef;
            resultPanel.Protocol = protocol;
            resultsHeader.ActivateButtons(resultsFileIndex, dataFiles.Length);
            //Always Full plate when #cols is 3 4 6 or 8
            if (protocol.PlateColumns == 3 || protocol.PlateColumns == 4 || protocol.PlateColumns == 6 || protocol.PlateColumns == 8) {
                resultPanel.FullPlate = true;
            }
            else {
                // Other plates recompute the grid and leave FullPlate as it was. The Update calls
                // after this read from resultPanel, so the new protocol must already be assigned
                // to it.
                resultPanel.CalcGrid();
            }
            UpdateFullBtn();
            UpdateRatioBtn();
            UpdateAbsMethod();
            UpdateRunPanel();

            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // Need to have this here for some repaint reason.
            resultsHeader.Refresh();
        }

        public void UpdateRatioBtn() {
            int valuesPerWell;
            // Without multiplexing, the protocol's own count is used; otherwise the entry for the
            // run resultPanel is currently showing decides.
            if (displayProtocol.MultiplexProtocolList.Count == 0)
                valuesPerWell = displayProtocol.ValuesPerWell;
            else
                valuesPerWell = ((MultiplexProtocol) displayProtocol.MultiplexProtocolList[resultPanel.RunIndex]).valuesPerWell;

            // Two values per well enable ratio display, and the absorbance cycler moves 70 pixels
            // right so it does not share x 24 with the Ratio button.
            if (valuesPerWell == 2) {
                cmdRatio.Visible = true;
                cmdAbsCalc.SettingLocation = new Point(24 + 70, scrollBtnTop);
            }
            else {
                cmdRatio.Visible = false;
                cmdAbsCalc.SettingLocation = new Point(24, scrollBtnTop);
            }
        }

        public void UpdateAbsMethod() {
            // Kinetics or Absorbance
            if (displayProtocol.getMultiplexOperationType(resultPanel.RunIndex) == OperationType.Absorbance) {
                int valuesPerWell;
                if (displayProtocol.MultiplexProtocolList.Count == 0)
                    valuesPerWell = displayProtocol.ValuesPerWell;
                else
                    valuesPerWell = ((MultiplexProtocol) displayProtocol.MultiplexProtocolList[resultPanel.RunIndex]).valuesPerWell;

                // Dual Abs
                if (valuesPerWell == 2) {
                    // Dual absorbance locks the cycler to its first entry, marks it inactive and
                    // forces the AB calculation, whatever was chosen before.
                    cmdAbsCalc.CurrentValueIndex = 0;
                    cmdAbsCalc.InActive = true;
                    resultPanel.AbsCalcMethod = AbsCalc.AB;
                }
                else {
                    cmdAbsCalc.InActive = false;
                }
                cmdAbsCalc.Visible = true;
            }
            else {
                cmdAbsCalc.Visible = false;
            }
        }

        public void UpdateFullBtn() {
            int plateColumn = resultPanel.PlateColumns(resultPanel.RunIndex);

            // Kinetic runs and 3-, 4-, 6- or 8-column plates force full-plate view and hide the
            // toggle. With no protocol yet, as during construction, the toggle stays visible and
            // FullPlate keeps its value.
            if ((displayProtocol != null && displayProtocol.getMultiplexKinetics(resultPanel.RunIndex)) ||
                (displayProtocol != null && plateColumn == 3) ||
                (displayProtocol != null && plateColumn == 4) ||
                (displayProtocol != null && plateColumn == 6) ||
                (displayProtocol != null && plateColumn == 8)
                ) {
                resultPanel.FullPlate = true;
                cmdFull.Visible = false;
            }
            else {
                cmdFull.Visible = true;
            }

            // In full-plate view the four scroll buttons are hidden, and the toggle's text names
            // the view that a press switches to.
            if (resultPanel.FullPlate) {
                cmdResultColLeft.Visible = false;
                cmdResultColRight.Visible = false;
                cmdResultRowUp.Visible = false;
                cmdResultRowDown.Visible = false;
                cmdFull.Text = "Partial";
                cmdFull.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
            }
            else {
                cmdResultColLeft.Visible = true;
                cmdResultColRight.Visible = true;
                cmdResultRowUp.Visible = true;
                cmdResultRowDown.Visible = true;
                cmdFull.Text = "Full";
                cmdFull.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
            }
            // After the repaint, the scroll buttons' inactive states are rechecked against
            // ResultPanel's limits, because FullPlate may have just changed.
            cmdFull.Invalidate();
            UpdateColBtns();
            UpdateRowBtns();
        }

        public ResultsTabPanel(Control parent) {
            Parent = parent;
            // Touches on bare panel area call Sleep.EndSleepMode and play a miss sound when it
            // returns false.
            MouseDown += new MouseEventHandler(ResultsTabPanel_MouseDown);
            CreateControls();

            //Create the flash drive copying dialog
            flashCopyDlg = new FlashCopyDlg();
            flashCopyDlg.SetParent(parent);
        }

        public void DisplayFirstFile() {
            HelpKey = Help.Keys.ResultsDisplay;
            UIManager uiManager = UIManager.Instance();
            // The list is re-read on every call, so files written since the last call are
            // included.
            dataFiles = uiManager.ResultsFilePad.GetDateSortedFiles();
            if (dataFiles.Length > 0) {
                // The status file name is the file name minus its last four characters; for
                // example, "Run7.abc" becomes "Run7".
                Instrument.CurrentStatus.AddProtocolFileName = dataFiles[0].Name.Substring(0,
                                                                                                  dataFiles[0].Name.Length -
                                                                                                  4);
            }
            // This runs even when the list is empty; ReadDataFile then displays a blank Protocol
            // at index 0.
            ReadDataFile(0);
        }

        public void DataUpdate() {
            resultPanel.DataUpdate();
        }

        public void RunComplete() {
            // DisplayFirstFile then moves the display to the first date-sorted saved file.
            runningProtocol = null;
            DisplayFirstFile();
        }

        private void CreateControls() {
            UIManager uiManager = UIManager.Instance();

            // Result Panel
            resultPanel = new ResultPanel(this, uiManager.CurrentProtocol);

            // Result Header
            resultsHeader = new ResultsHeader(this, 0, 0);


            // Result Left Column Scroll
            Point location = new Point(colLeftBtnLeft, scrollBtnTop);
            // Scroll buttons fire on press and repeat while held. They are created before
            // UpdateColBtns, UpdateRowBtns and UpdateFullBtn, which set their states.
            cmdResultColLeft = CreateButton("ScrollLeftNormal.png", "ScrollLeftDown.png", "ScrollLeftInactive.png",
                                            location, "",
                                            new EventHandler(cmdResultColLeft_Action));
            cmdResultColLeft.Repeat = true;
            cmdResultColLeft.Activation = TouchButton.ActivationState.OnPress;

            // Result Right Column Scroll
            location = new Point(colRightBtnLeft, scrollBtnTop);
            cmdResultColRight = CreateButton("ScrollRightNormal.png", "ScrollRightDown.png", "ScrollRightInactive.png",
                                             location, "",
                                             new EventHandler(cmdResultColRight_Action));
            cmdResultColRight.Repeat = true;
            cmdResultColRight.Activation = TouchButton.ActivationState.OnPress;

            //Result Row Up / Down Scroll
            //Up
            location = new Point(rowScrollBtnLeft, rowUpBtnTop);
            cmdResultRowUp = CreateButton("ScrollUpNormal.png", "ScrollUpDown.png", "ScrollUpInactive.png", location, "",
                                          new EventHandler(cmdResultRowUp_Action));
            cmdResultRowUp.Repeat = true;
            cmdResultRowUp.Activation = TouchButton.ActivationState.OnPress;

            //Down
            location = new Point(rowScrollBtnLeft, rowDownBtnTop);
            cmdResultRowDown = CreateButton("ScrollDownNormal.png", "ScrollDownDown.png", "ScrollDownInactive.png",
                                            location, "",
                                            new EventHandler(cmdResultRowDown_Action));
            cmdResultRowDown.Repeat = true;
            cmdResultRowDown.Activation = TouchButton.ActivationState.OnPress;

            UpdateColBtns();
            UpdateRowBtns();

            // Run Panel
            runpanel = new RunPanel(this, resultPanel);
            runpanel.Location = new Point(runPanelLeft, 310);

            // Ratio Btn
            location = new Point(ratioBtnLeft, 310);

            cmdRatio = CreateButton("ListNormal.png", "ListDown.png", "", location, "",
                                    new EventHandler(cmdRatio_Action));

            // Ratio is a latching button; cmdRatio_Action reads its State to switch ResultPanel's
            // ratio display.
            cmdRatio.Momentary = false;
            cmdRatio.Text = "Ratio";


            // Full/Partial Plate
            location = new Point(fullBtnLeft, 291);
            cmdFull = CreateButton("FullButtonNormal.png", "FullButtonDown.png", "",
                                   location, "",
                                   new EventHandler(cmdFull_Action));
            // UpdateFullBtn needs cmdFull and the scroll buttons to exist already, and it runs
            // here while displayProtocol is still null.
            UpdateFullBtn();

            // Single/Dual Abs
            location = new Point(absCalcBtnLeft, 306);
            // The absorbance cycler starts at x 24 on the first absStrings entry, and
            // UpdateRatioBtn may move it later.
            cmdAbsCalc = new CycleSettingControl(null, location, null, null);
            cmdAbsCalc.Action += new EventHandler(cmdAbsCalc_Action);
            cmdAbsCalc.ValueArray = absStrings;
            cmdAbsCalc.CurrentValueIndex = 0;
            Controls.Add(cmdAbsCalc);
            cmdAbsCalc.BringToFront();
        }

        private PlainButton CreateButton(
            string normalArt,
            string downArt,
            string inactiveArt,
            Point location,
            string label,
            EventHandler action) {
            // Each button is added to Controls and brought to the front so it draws above
            // ResultPanel and the header.
            PlainButton retbtn = new PlainButton(location, normalArt, downArt, inactiveArt, label, action);

            Controls.Add(retbtn);
            retbtn.BringToFront();

            return retbtn;
        }

        public void DisplayPreviousFile() {
            int newIndex = resultsFileIndex - 1;
            // Stepping back from file 0 returns to the live run only if one is active. From -1,
            // newIndex is -2 and nothing happens.
            if (newIndex == -1 && runningProtocol != null) {
                resultsFileIndex = newIndex;
                DisplayProtocol(runningProtocol, false);
            }
            if (newIndex >= 0) {
                ReadDataFile(newIndex);
            }
        }

        public void DisplayNextFile() {
            int newIndex = resultsFileIndex + 1;
            // Stops at the last file; from the live run (-1), this moves to file 0.
            if (newIndex < dataFiles.Length)
                ReadDataFile(newIndex);
        }

        private void ReadDataFile(int index) {
            UIManager uiManager = UIManager.Instance();

            Protocol protocol = new Protocol();
            try {
                if (dataFiles.Length > 0) {
                    protocol.ReadDataFile(dataFiles[index].FullName);
                    // Files whose contents carry no name get one from the file name, trimmed the
                    // same way as in DisplayFirstFile.
                    if (protocol.Filename == "") {
                        String filename = dataFiles[index].Name;
                        protocol.Filename = filename.Substring(0, filename.Length - 4);
                    }
                }
            }

            catch (Exception e) {
                // On a load failure the error is shown after closing any splash screen, and the
                // blank or partly filled protocol is still displayed at this index.
                String fileName = "no filename set";
                if ((dataFiles != null) && (index >= 0) && (index < dataFiles.Length))
                    fileName = dataFiles[index].Name;

                App.CloseSplash();
                uiManager.ErrorDialog("Results Load Error", String.Format("Could not load \"{0}\"", fileName), e);
            }

            resultsFileIndex = index;

            DisplayProtocol(protocol, true);
            Instrument.CurrentStatus.AddProtocolFileName = protocol.Filename;
        }

        public void DisplayResult(string resultName) {
            UIManager uiManager = UIManager.Instance();
            dataFiles = uiManager.ResultsFilePad.GetDateSortedFiles();
            // Result names are matched against file names without extension; the first match is
            // loaded and the search ends.
            for (int ix = 0; ix < dataFiles.Length; ix++) {
                if (Path.GetFileNameWithoutExtension(dataFiles[ix].Name) == resultName) {
                    ReadDataFile(ix);
                    return;
                }
            }

            //If we get here, result is for the currently running protocol.
            if (runningProtocol != null)
                DisplayRunningProtocol();
        }

        /// <summary>
        /// Each scroll handler moves ResultPanel one step, then updates only the pair of buttons on
        /// that axis.
        /// </summary>
        private void cmdResultColRight_Action(Object sender, EventArgs e) {
            resultPanel.NextColumn();
            UpdateColBtns();
        }

        private void cmdResultColLeft_Action(Object sender, EventArgs e) {
            resultPanel.PrevColumn();
            UpdateColBtns();
        }

        private void cmdResultRowUp_Action(Object sender, EventArgs e) {
            resultPanel.PrevRow();
            UpdateRowBtns();
        }

        private void cmdResultRowDown_Action(Object sender, EventArgs e) {
            resultPanel.NextRow();
            UpdateRowBtns();
        }

        private void UpdateRunPanel() {
            // The run panel is shown for repeated runs or multi-protocol files and hidden
            // otherwise.
            if (displayProtocol.RunCount > 1 || displayProtocol.NumberOfProtocols > 1) {
                runpanel.Visible = true;
                runpanel.UpdatePanel();
            }
            else {
                runpanel.Visible = false;
            }
        }

        private void UpdateColBtns() {
            // A button becomes inactive when ResultPanel reports that edge has been reached; for
            // example, the right button at the last column.
            cmdResultColRight.InActive = resultPanel.RightLimit();
            cmdResultColLeft.InActive = resultPanel.LeftLimit();
        }

        private void UpdateRowBtns() {
            cmdResultRowUp.InActive = resultPanel.UpLimit();
            cmdResultRowDown.InActive = resultPanel.DownLimit();
        }

        private void cmdRatio_Action(Object sender, EventArgs e) {
            PlainButton ratiobtn = (PlainButton) sender;
            // After the switch, both scroll axes are rechecked against ResultPanel's limits.
            resultPanel.DisplayRatio = ratiobtn.State;
            UpdateColBtns();
            UpdateRowBtns();
        }

        private void cmdFull_Action(Object sender, EventArgs e) {
            // Flips FullPlate, then UpdateFullBtn relabels the button and shows or hides the
            // scroll buttons.
            resultPanel.FullPlate = !resultPanel.FullPlate;
            UpdateFullBtn();
        }

        private void cmdAbsCalc_Action(Object sender, EventArgs e) {
            CycleSettingControl cycler = (CycleSettingControl) sender;
            int index = cycler.CurrentValueIndex;

            resultPanel.AbsCalcMethod = (AbsCalc) index;
        }

        public void cmdFlashCopy_Action(Object sender, EventArgs e) {
            UIManager uiManager = UIManager.Instance();
            DirectoryInfo dataDir = uiManager.ProtocolFiles.GetDataDirectory();
            FileInfo[] files = dataDir.GetFiles();
            // The copy dialog is offered only when the data directory holds at least one file, and
            // the help key switches to the USB topic while it is open.
            if (files.Length > 0) {
                HelpKey = Help.Keys.USBIcon;
                flashCopyDlg.Show(displayProtocol, new EventHandler(cmdCopy_Action));
            }
            else {
                uiManager.MessageDialog("Results Copy Error", "No data to copy", MessageBoxIcon.Exclamation);
            }
        }

        private void cmdCopy_Action(Object sender, EventArgs e) {
            UIManager uiManager = UIManager.Instance();
            // Yes copies every file and No copies only the shown one. Cancel just restores the
            // results help key, and any other result does nothing.
            switch (flashCopyDlg.DialogResult) {
                case DialogResult.Yes:
                    copyAll = true;
                    CopyResults();
                    break;
                case DialogResult.No:
                    copyAll = false;
                    CopyResults();
                    break;
                case DialogResult.Cancel:
                    HelpKey = Help.Keys.ResultsDisplay;
                    break;
            }
        }

        public void CopyResults() {
            // With a drive present, the copy starts at once. Otherwise, either an error is shown
            // (when deleteOnServiceTab is set) or a WaitForFlash dialog opens with StartCopy as
            // its operation, and a cancel restores the help key.
            if (FlashDrive.Detected)
                StartCopyToFlash();
            else {
                if (!FlashDrive.Detected && deleteOnServiceTab) {
                    UIManager uiManager = UIManager.Instance();
                    uiManager.MessageDialog("Result Copy Error", "USB flash drive not detected", MessageBoxIcon.Error);
                    deleteOnServiceTab = false;
                }
                else {
                    WaitForFlash waitDialog = new WaitForFlash("Copy Results", "");
                    waitDialog.WaitCancelled += new EventHandler(WaitCancelled);
                    waitDialog.ShowDialog(new WaitForFlash.Operation(this.StartCopy));
                }
            }
        }

        private void WaitCancelled(Object sender, EventArgs e) {
            HelpKey = Help.Keys.ResultsDisplay;
        }

        private void StartCopy() {
            try {
                // Wraps StartCopyToFlash so that any exception it lets through is reported as a
                // failed copy.
                StartCopyToFlash();
            }

            catch (Exception) {
                HelpKey = Help.Keys.ResultsDisplay;
                UIManager uiManager = UIManager.Instance();
                uiManager.MessageDialog("Results Copy Error", "Could not copy to USB flash drive",
                                        MessageBoxIcon.Error);
            }
        }

        private void StartCopyToFlash() {
            UIManager uiManager = UIManager.Instance();
            // The shared dialog is force-closed first and then reused as the progress dialog, so
            // only one is on screen.
            uiManager.Dialog.ForceClose();
            Dialog copyingDialog = uiManager.Dialog;
            copyingDialog.DialogIcon = "flashIcon.png";
            copyingDialog.Modal = true;
            try {
                if (copyAll)
                    CopyAllToFlash(copyingDialog);
                else
                    CopyFileToFlash(copyingDialog);

                HelpKey = Help.Keys.ResultsDisplay;
                copyingDialog.ForceClose();
                // DataWritten is set only after the copy returns without an exception.
                FlashDrive.DataWritten = true;
                ShowCopyComplete();
            }
            catch (DirectoryNotFoundException) {
                // A missing directory is reported as an unplugged drive. Both catch branches clear
                // deleteOnServiceTab and close the progress dialog.
                deleteOnServiceTab = false;
                copyingDialog.ForceClose();
                uiManager.MessageDialog("Copy Results Failed",
                                        "USB flash drive not found. Make sure the drive is plugged in.",
                                        MessageBoxIcon.Error);
            }
            catch (Exception e) {
                deleteOnServiceTab = false;
                copyingDialog.ForceClose();
                uiManager.ErrorDialog("Copy Results Failed", "Error during file copy.", e);
                // Other errors are also logged through log4net when error logging is enabled.
                ILog log = LogManager.GetLogger(typeof (ResultsTabPanel));
                if (log.IsErrorEnabled)
                    log.Error("USB CopyTo Error", e);
            }
        }

        private void CopyFileToFlash(Dialog copyingDialog) {
            copyingDialog.Show("Copy Results", "Copying file", DialogButtons.None, null);
            // DoEvents lets the progress dialog paint before the copy blocks the UI thread.
            Application.DoEvents();

            UIManager uiManager = UIManager.Instance();

            DirectoryInfo flashDataDir;

            //If saved on Service tab, copy the just run protocol data file.
            if (resultsFileIndex < 0) {
                // With index -1, the live run's protocol is saved to the flash drive under the
                // instrument's current results file name instead of copying a file.
                uiManager.ProtocolFiles.SaveFlashData(runningProtocol, Instrument.Status.ResultsFilename);
                return;
            }
            else
                flashDataDir = uiManager.ProtocolFiles.GetFlashDataDirectory();

            string newFileName = Path.Combine(flashDataDir.FullName, dataFiles[resultsFileIndex].Name);
            // CopyTo overwrites any file of the same name already on the drive.
            dataFiles[resultsFileIndex].CopyTo(newFileName, true);
        }

        private void CopyAllToFlash(Dialog copyingDialog) {
            copyingDialog.Show("Copy Results", "Copying all result files", DialogButtons.None, null);
            Application.DoEvents();

            UIManager uiManager = UIManager.Instance();
            DirectoryInfo flashDataDir = uiManager.ProtocolFiles.GetFlashDataDirectory();

            for (int ix = 0; ix < dataFiles.Length; ix++) {
                try {
                    string newFileName = Path.Combine(flashDataDir.FullName, dataFiles[ix].Name);
                    dataFiles[ix].CopyTo(newFileName, true);
                }
                catch (FileNotFoundException) {
                    // A result file that has vanished before it could be copied is skipped, and
                    // the loop continues.
                    deleteOnServiceTab = false;
                }
            }

            DirectoryInfo flashArchiveDir = uiManager.ProtocolFiles.GetFlashArchiveDirectory();
            FileInfo[] archiveFiles = uiManager.ProtocolFiles.GetArchiveFiles();

            // Archive copies have no per-file catch, so any failure here goes to
            // StartCopyToFlash's handlers.
            for (int ix = 0; ix < archiveFiles.Length; ix++) {
                string newFileName = Path.Combine(flashArchiveDir.FullName, archiveFiles[ix].Name);
                archiveFiles[ix].CopyTo(newFileName, true);
            }
        }

        private void ShowCopyComplete() {
            UIManager uiManager = UIManager.Instance();
            Dialog completeDialog = uiManager.Dialog;
            completeDialog.DialogIcon = "flashIcon.png";
            completeDialog.Modal = true;

            completeDialog.Show("Copy Results",
                                "Results copied to USB flash drive",
                                DialogButtons.OK, null);

            HelpKey = Help.Keys.ResultsDisplay;
        }

        private void ResultsTabPanel_MouseDown(object sender, MouseEventArgs e) {
            if (!Sleep.EndSleepMode()) {
                // Miss sound to indicate that the touch screen was touched.
                Sounds sounds = new Sounds();
                sounds.Miss();
            }
        }
    }
}
