/*
 * Drives a plate-reading instrument from the device's user interface through one shared, static
 * entry point. A client object (real or simulated) runs each hardware action asynchronously; its
 * completion callbacks arrive on the instrument's thread, update a shared status object under a
 * lock, and publish a snapshot for the screens to poll. A run flows from PrepareToRun through a
 * door close and optional PMT or delay waits into StartRun. StartRun dispatches to dispense,
 * incubate, shake, user-prompt or read handlers, and reads finish with a plate move to the home
 * position. Head position calibration stores per-head offsets in the instrument's non-volatile
 * dictionary and replays them before later reads.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using log4net;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Summary description for Instrument.
	/// </summary>
	public sealed class Instrument
	{
		/// <summary>
		/// Door positions reported by DoorClosedSensor, derived from the door sensor and the door
		/// axis sensor.
		/// </summary>
		public enum DoorState
		{
			Closed,
			OpenManual,
			OpenPlate
		};

        /// <summary>
        /// The exact text is compared in CloseDoorComplete, so changing it here changes how a
        /// missing plate is told apart from other door errors.
        /// </summary>
        private static string noPlateMessage = "No plate detected";
		/// <summary>
		/// Created or replaced by Initialize; almost every method here goes through it, so they all
		/// require Initialize to have run first.
		/// </summary>
		private static Beltetro.LLC.Client.InstrumentClient instrumentClient;
		/// <summary>
		/// The protocol StartRun accepted. Read, prompt and timing callbacks use it after StartRun
		/// returns, because they get no protocol argument.
		/// </summary>
		private static Protocol runningProtocol;
		/// <summary>
		/// Well count of the running read; ReadStarted and ReadResult multiply it by
		/// wellReadInterval to estimate seconds.
		/// </summary>
		private static int totalWells;
		/// <summary>
		/// Estimated milliseconds per well, set by DoDispense and each Start*Read method before the
		/// operation starts.
		/// </summary>
		private static int wellReadInterval;
		private static string fluoOpticalKitID = "";
		private static float targetTemp = 0.0f;

		// Busy constants
		private const int moveWellToWell = 500;
		/// <summary>
		/// Sleep per polling tick in DoDispense; each tick takes one from TimeRemaining, so the
		/// countdown is in seconds.
		/// </summary>
		private const int dispenseTime = 1000;
        /// <summary>
        /// Extra seconds added to the dispense time estimate.
        /// </summary>
        private const int moveToHeater = 3;

		public delegate void HeaterActivationChangeHandler();
		/// <summary>
		/// Lets DoUserPrompt re-post itself to the UI thread with its protocol argument.
		/// </summary>
		private delegate void UserPromptHandler(Protocol protocol);

		/// <summary>
		/// Holds the handler of the most recent CloseDoor call, so only one door completion handler
		/// is kept at a time.
		/// </summary>
		private static event EventHandler doorCallback;
		public static event HeaterActivationChangeHandler HeaterActivationChange;

		/// <summary>
		/// Records whether the pending door action closes (true) or opens (false), so
		/// CloseDoorComplete knows which state to publish.
		/// </summary>
		private static bool doorClosing = false;
		private static InstrumentPump instrumentPump;
        /// <summary>
        /// The prompt dialog currently shown during a UserPrompt step; its response handlers read
        /// its DialogResult and replace it.
        /// </summary>
        private static DialogFrm userPromptDialog = null;

		private static InstrumentPMT instrumentPMT;

        /// <summary>
        /// P/Invoke wrapper for the Windows CE disk-space call, used only when running on that
        /// platform.
        /// </summary>
        private class WinCE
        {
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool GetDiskFreeSpaceEx(
     string directoryName,
     out long freeBytesAvailable,
     out long totalNumberOfBytes,
     out long totalNumberOfFreeBytes);
        }

        /// <summary>
        /// Tracks repeat-run settings and the result file name for the current run; created in
        /// Initialize.
        /// </summary>
        static InstrumentRun instrumentRun;
        /// <summary>
        /// One-shot timer for a luminescence pre-run delay. While it is not null, a run in
        /// StartingRun waits instead of starting.
        /// </summary>
        static System.Threading.Timer delayedRunTimer;

        /// <summary>
        /// Returns free bytes available. On the desktop it resolves the folder against the
        /// configuration path and picks the drive whose root is the longest prefix of that path. On
        /// Windows CE it asks the OS directly and throws IOException when the call fails.
        /// </summary>
        public static long GetFreeSpaceAvailable(string targetFolder)
        {
            long freeBytesAvailable;
            long totalBytes;
            long totalFreeBytes;

            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                // the drive that holds the folder (beside the program, as the data folder is)
                string path = Path.GetFullPath(Path.Combine(Beltetro.LLC.Client.ConfigSettings.ConfigPath, targetFolder));
                DriveInfo folderDrive = null;
                // Keeping the longest matching root means a nested mount wins over a bare drive
                // letter that also prefixes the path.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    if (path.StartsWith(drive.RootDirectory.FullName) && (folderDrive == null || drive.RootDirectory.FullName.Length > folderDrive.RootDirectory.FullName.Length))
                        folderDrive = drive;
                return folderDrive.AvailableFreeSpace;
            }

            // On CE the folder path goes straight to GetDiskFreeSpaceEx, and the
            // available-to-caller figure is returned.
            if (!WinCE.GetDiskFreeSpaceEx(targetFolder, out freeBytesAvailable, out totalBytes, out totalFreeBytes))
            {
                // Takes the first path segment for the message: with "\Flash\Data" the next
                // backslash is found at 6, giving "\Flash"; a path with no later backslash is used
                // whole.
                int ci = targetFolder.IndexOf('\\', 1);
                string location = ci > 0 ? targetFolder.Substring(0, ci) : targetFolder;
                string message = string.Format("Can't find free space on \"{0}\" (error {1:X8}).", location, Marshal.GetLastWin32Error());
                throw new IOException(message);
            }

            return freeBytesAvailable;
        }

		// Info properties
		public static Beltetro.LLC.Client.InstrumentConfig Config { get { return config; } }

		// Status properties
		private static InstrumentStatus currentStatus = new InstrumentStatus();
		/// <summary>
		/// Snapshot that readers see through Status; StatusComplete replaces it with a fresh copy,
		/// so a reader holding it never sees half-written changes.
		/// </summary>
		private static InstrumentStatus lastStatus = new InstrumentStatus();
		public static InstrumentStatus Status { get { return lastStatus; } }
		public static string FluoOpticalKitID { get { return fluoOpticalKitID; } set { fluoOpticalKitID = value; } }
		public static InstrumentStatus CurrentStatus { get { return currentStatus; } set { currentStatus = value; } }
        /// <summary>
        /// True while the client runs an asynchronous action; many methods poll this to wait, or
        /// refuse to start while it is set.
        /// </summary>
        public static bool Busy { get { return ((instrumentClient != null) && instrumentClient.ActionRunning); } }
		/// <summary>
		/// Read results arrive here from ReadResult, in the order the instrument returns them.
		/// ReadStarted empties it, and consumers of GetQueue should lock the same SyncRoot.
		/// </summary>
		private static Queue dataQueue = new Queue();
        public static Queue GetQueue() { return dataQueue; }

		// Run properties
        public static bool GetRepeatRun { get { return instrumentRun.RepeatRun; } }
        /// <summary>
        /// These read instrumentRun, so they are valid only after Initialize has created it.
        /// </summary>
        public static int GetRepeatRunCount { get { return instrumentRun.RepeatRunCount; } }
        public static int GetRepeatRunIndex { get { return instrumentRun.RepeatRunIndex; } }
        public static void ShowClientForm(bool show) { instrumentClient.ShowForm(show); }

        public static long fileLength = 0; // used only in appending protocol runs to check if file exceeded 
		// the 1000 point limit on graphs.

		public static float TargetTemp { get { return targetTemp; } set { targetTemp = value; } }

		// private constructor to ensure this class cannot be instantiated
		private Instrument() { }

		/// <summary>
		/// Tears down any previous client, builds a new one and its pump, PMT and run helpers, then
		/// starts asynchronous initialization unless configuration disables control or demands an
		/// LDF update. In those two cases the error is published and the client stays
		/// uninitialized.
		/// </summary>
		public static void Initialize()
		{
			// An initialized client is uninitialized; one still initializing has its action
			// aborted. Both are then disposed before replacement.
			if (instrumentClient != null)
			{
				if (instrumentClient.Initialized)
				{
					instrumentClient.Uninitialize(true);
				}
				else
				{
					instrumentClient.AbortAction(true);
				}
				instrumentClient.Dispose();
			}

			FlashSettings.Advanced.Load();
			// The Advanced flash setting chooses the simulator client; the default is the hardware
			// client.
			if ((bool)FlashSettings.Advanced.GetValue("Advanced", "Simulator", false))
				instrumentClient = new Beltetro.LLC.Client.SimulatorClient();
			else
				instrumentClient = new Beltetro.LLC.Client.LLCClient();

			// When the client loses the instrument, OnUninitialized resets the status and starts
			// initialization again.
			instrumentClient.Uninitialized += new Beltetro.LLC.Client.InstrumentCallback(OnUninitialized);
			instrumentPump = new InstrumentPump(instrumentClient);
			instrumentPMT = new InstrumentPMT(instrumentClient);
            instrumentRun = new InstrumentRun();

			Beltetro.LLC.Client.ConfigSettings.Application.Load();
			// Read after the client and helpers exist, so even a disabled or update-pending
			// instrument leaves Instrument usable for status calls.
			bool enabled = (bool)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("UserInterface", "Enabled", true);

            // Disable control if not enabled	
			if (!enabled)
			{
				// The returned client is not initialized; Reinitialize will later try again if
				// called.
				ErrorStatus(new InvalidOperationException("Control Disabled"));
				return;
			}

			// Check for LDF update
			bool LDFUpdate = (bool)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("UserInterface", "LDFUpdate", false);
			// Set by configuration until LDFUpdateComplete clears it after a successful firmware
			// file transfer.
			if (LDFUpdate)
			{
				ErrorStatus(new InvalidOperationException("Update Required"));
				return;
			}

			// Try to initialize control
			InitializeClient(instrumentClient);
		}

		/// <summary>
		/// Retries initialization only when the client is neither initialized nor busy, so repeated
		/// calls during startup do nothing.
		/// </summary>
		public static void Reinitialize()
		{
			if (!instrumentClient.Initialized && !instrumentClient.ActionRunning)
			{
				InitializeClient(instrumentClient);
			}
		}

		/// <summary>
		/// Finds or restores the fluorescence head position for the installed filter. A stored
		/// "row,col" keyed by the filter serial is applied directly. Without one, the operator is
		/// guided through inserting a calibration plate, a grid search runs, and the result is
		/// saved. Does nothing beyond reading settings when plate calibration is disabled.
		/// </summary>
		public static void CalibrateFluoFilter()
		{
			bool enabled = (bool)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "EnablePlateCalibration", true);
			string oldCalib = "NULL";

			Beltetro.LLC.Structures.HD_FLUO fluo = GetFluoParams();
			string cSignature = fluo.fsn;

			int row = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationRow", 7);
			int col = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationCol", 11);
			int grids = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationGrid", 11);
			int steps = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationSteps", 7);

			//read data from persistent dictionary before settling for the default configuration
			oldCalib = ReadDataFromNonVolatileDictionary(cSignature); //"Uid=1234;Sig=172.80F"

			// Falls back to the application config, and copies a found value into the dictionary
			// so later reads find it there first.
			if (oldCalib == "NULL")
			{
				oldCalib = (string)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", cSignature, "NULL");
				if (oldCalib != "NULL")
					//set it back to the persistent dictionary again in order to prepare for latest BIOS
					WriteDataToNonVolatileDictionary(cSignature, oldCalib);
			}

			// Integration time for the calibration search, in the same units as the protocol's ti
			// field.
			short integrationTime = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "calIntegrationTimeFluo", (short)100);

			if (enabled)
			{
				// Marking Running and IsCalibrating makes ExecuteScript keep waiting until
				// calibration finishes.
				lock (currentStatus)
				{
					currentStatus.IsCalibrating = true;
					currentStatus.RunState = RunState.Running;
					StatusComplete();
				}

				// Only a head with no stored position goes through the operator dialogs and the
				// search.
				if (oldCalib == "NULL")
				{
				
					// Find the head positions- replacements for testa and testb to calibrate the newly installed filter
					Beltetro.LLC.Structures.PROT_FLUO p = new Beltetro.LLC.Structures.PROT_FLUO();
					p.ti = integrationTime; // integration time
					p.em = 0; // emission
					p.nlc = 1;	// No of light sources

					// Each Show call is followed by a check of DialogResult, so the code reads the
					// operator's answer right after Show returns.
					Dialog d0 = new Dialog("DialogLarge.png");
					DialogFrm f0 = new DialogFrm(d0);
					f0.MessageIcon = MessageBoxIcon.Asterisk;
					d0.CancelLabel = "Skip";
					f0.Show("Position Calibration", "There is a new filter installed. Press OK to open door and insert calibration plate.", -1, UIControls.DialogButtons.OKCancel, null);
					// Skip leaves the head uncalibrated and returns without storing anything.
					if (f0.DialogResult == DialogResult.Cancel)
					{
						currentStatus.IsCalibrating = false;
						return;
					}
					else if (f0.DialogResult == DialogResult.OK)
					{
						f0.Visible = false;
						// Waits on the UI thread with DoEvents so the screen stays live while the
						// door moves.
						CloseDoor(false);	// Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        // Republishes Running because the door completion sets RunState to Ready
                        // after an open.
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						// Wait for plate insertion
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door and calibrate.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							// Closing the door also detects the plate, updating Plate in
							// CloseDoorComplete.
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}

					// Shows a non-blocking message on top while the search runs.
					f0.ShowOnTop("Position Calibration", "Calibrating instrument. Please wait...", -1, UIControls.DialogButtons.UserMessage, null);

					// Searches a grid around the configured well: by default row 7, column 11, 11
					// grid points, 7 steps between samples.
					Beltetro.LLC.Structures.PLATE_REF findPos = PositionCalibration(Beltetro.LLC.Structures.PlateTargets.Fluo, row, col, p, grids, steps);

					// A failed search throws; the calibrating flag and RunState are not reset
					// here.
					if (findPos == null)
						throw new InvalidOperationException("Calibration failed. Please replace filter.");

					f0.DialogControl.ForceClose();
					f0.Close();
					// Write Positions into EEPROM
					string strPos = findPos.rf.ToString() + "," + findPos.cf.ToString();
					WriteDataToNonVolatileDictionary(cSignature, strPos);

					//Now make sure that the position is more exact
					Dialog d1 = new Dialog("DialogLarge.png");
					DialogFrm f2 = new DialogFrm(d1);
					f2.MessageIcon = MessageBoxIcon.Asterisk;
					f2.Show("Position Calibration", "Press OK to open door and insert the plate for reading.", -1, UIControls.DialogButtons.OK, null);

					// A second open and close cycle lets the operator swap in the plate to be read
					// after calibration.
					if (f2.DialogResult == DialogResult.OK)
					{
						f2.Visible = false;
						CloseDoor(false);	// Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						// Wait for plate insertion
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door for reading.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}

					f2.DialogControl.ForceClose();
					f2.Close();
				}
				else
				{
					try
					{
						// A stored value without a comma, or with non-numeric parts, throws and is
						// reported as invalid values instead of failing the read.
						string[] sPosValues = oldCalib.Split(',');
						Beltetro.LLC.Structures.PLATE_REF findPos = new Beltetro.LLC.Structures.PLATE_REF();

						findPos.rf = Convert.ToInt32(sPosValues[0]);
						findPos.cf = Convert.ToInt32(sPosValues[1]);
						findPos.ra = 0;
						findPos.ca = 0;
						findPos.rl = 0;
						findPos.cl = 0;

						// Zero row, column, grid and steps, with a filled PLATE_REF as the
						// protocol object, applies the stored offsets instead of searching.
						PositionCalibration(Beltetro.LLC.Structures.PlateTargets.Fluo, 0, 0, findPos, 0, 0);
					}
					catch
					{
						UIManager.Instance().MessageDialog("Position Calibration", "Calibration was not done due to invalid values", MessageBoxIcon.Error);
					}
				}

				// Cleared on every path that reaches here, including the stored-value path and a
				// failed replay.
				currentStatus.IsCalibrating = false;
			}
		}

		/// <summary>
		/// Same flow as CalibrateFluoFilter for the absorbance head, keyed by the head serial and
		/// storing "ra,ca". A door callback can reach it on the instrument thread, so it first
		/// moves itself to the UI thread.
		/// </summary>
		public static void CalibrateAbsHead()
		{
			// the door callback comes on the instrument's thread: the calibration's dialogs belong on the screen's thread
			if (UIManager.Instance().mainForm.InvokeRequired)
			{
				// Invoke is synchronous, so the calling thread waits until the whole calibration,
				// dialogs included, has finished.
				UIManager.Instance().mainForm.Invoke(new MethodInvoker(CalibrateAbsHead));
				return;
			}
			bool enabled = (bool)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "EnablePlateCalibration", true);
			string oldCalib = "NULL";

			Beltetro.LLC.Structures.HD_ABSB absb = GetABSBParams();
			string cSignature = absb.sn;

			//read data from persistent dictionary before settling for the default configuration
			oldCalib = ReadDataFromNonVolatileDictionary(cSignature); //"Uid=1234;Sig=172.80F"

			if (oldCalib == "NULL")
			{
				oldCalib = (string)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", cSignature, "NULL");
				if (oldCalib != "NULL")
					//set it back to the persistent dictionary again in order to prepare for latest BIOS
					WriteDataToNonVolatileDictionary(cSignature, oldCalib);
			}

			int row = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationRow", 7);
			int col = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationCol", 11);
			int grids = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationGrid", 11);
			int steps = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationSteps", 7);
			// Filter index used for the search; the default is 5 and no second wavelength is read.
			short filter1 = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationFilter", (short)5);
			// Use a larger integration value, to get more accurate measurements
            short integrationTime = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalIntegrationTimeAbs", (short)500);
            // Find the head positions- replacements for testa and testb to calibrate the newly installed filter

			if (enabled)
			{
				lock (currentStatus)
				{
					currentStatus.IsCalibrating = true;
					currentStatus.RunState = RunState.Running;
					StatusComplete();
				}

				if (oldCalib == "NULL")
				{
				
					// Absorbance search protocol built from the configured integration time and
					// filter.
					Beltetro.LLC.Structures.PROT_ABSB p = new Beltetro.LLC.Structures.PROT_ABSB();
					p.ti = integrationTime;
					p.flt1 = filter1;
					p.flt2 = 0;	// No second wavelength

					Dialog d0 = new Dialog("DialogLarge.png");
					DialogFrm f0 = new DialogFrm(d0);
					f0.MessageIcon = MessageBoxIcon.Asterisk;
					d0.CancelLabel = "Skip";
					f0.Show("Position Calibration", "There is a new head installed. Press OK to open door and insert calibration plate.", -1, UIControls.DialogButtons.OKCancel, null);
					if (f0.DialogResult == DialogResult.Cancel)
					{
						currentStatus.IsCalibrating = false;
						return;
					}
					else if (f0.DialogResult == DialogResult.OK)
					{
						f0.Visible = false;
						CloseDoor(false);      // Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						// Wait for plate insertion
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door and calibrate.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}

					f0.ShowOnTop("Position Calibration", "Calibrating instrument. Please wait...", -1, UIControls.DialogButtons.UserMessage, null);

					// Same grid parameters as the fluorescence search, but aimed at the absorbance
					// target.
					Beltetro.LLC.Structures.PLATE_REF findPos = PositionCalibration(Beltetro.LLC.Structures.PlateTargets.Abs, row, col, p, grids, steps);

					if (findPos == null)
						throw new InvalidOperationException("Calibration failed.");

					f0.DialogControl.ForceClose();
					f0.Close();
					// Write Positions into EEPROM
					string strPos = findPos.ra.ToString() + "," + findPos.ca.ToString();
					WriteDataToNonVolatileDictionary(cSignature, strPos);

					//Now make sure that the position is more exact
					Dialog d1 = new Dialog("DialogLarge.png");
					DialogFrm f2 = new DialogFrm(d1);
					f2.MessageIcon = MessageBoxIcon.Asterisk;
					f2.Show("Position Calibration", "Press OK to open door and insert the plate for reading.", -1, UIControls.DialogButtons.OK, null);

					if (f2.DialogResult == DialogResult.OK)
					{
						f2.Visible = false;
						CloseDoor(false);	// Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						// Wait for plate insertion
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door for reading.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}
					f2.DialogControl.ForceClose();
					f2.Close();
				}
				else
				{
					try
					{
						string[] sPosValues = oldCalib.Split(',');
						Beltetro.LLC.Structures.PLATE_REF findPos = new Beltetro.LLC.Structures.PLATE_REF();
						// Replays a stored "ra,ca" pair; the fluorescence and luminescence fields
						// are zeroed.
						findPos.ra = Convert.ToInt32(sPosValues[0]);
						findPos.ca = Convert.ToInt32(sPosValues[1]);
						findPos.rf = 0;
						findPos.cf = 0;
						findPos.rl = 0;
						findPos.cl = 0;
						PositionCalibration(Beltetro.LLC.Structures.PlateTargets.Abs, 0, 0, findPos, 0, 0);
					}
					catch
					{
						UIManager.Instance().MessageDialog("Position Calibration", "Calibration was not done due to invalid values", MessageBoxIcon.Error);
					}
				}

				currentStatus.IsCalibrating = false;
			}
		}

		/// <summary>
		/// Same flow for the luminescence head, keyed by its serial and storing "rl,cl"; it also
		/// moves itself to the UI thread first.
		/// </summary>
		public static void CalibrateLumiHead()
		{
			// the door callback comes on the instrument's thread: the calibration's dialogs belong on the screen's thread
			if (UIManager.Instance().mainForm.InvokeRequired)
			{
				UIManager.Instance().mainForm.Invoke(new MethodInvoker(CalibrateLumiHead));
				return;
			}
			bool enabled = (bool)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "EnablePlateCalibration", true);
			string oldCalib = "NULL";

			Beltetro.LLC.Structures.HD_LPMT lpmt = GetLPMTParams();
			string cSignature = lpmt.sn;

			int row = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationRow", 7);
			int col = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationCol", 11);
			int grids = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationGrid", 11);
			int steps = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalibrationSteps", 7);

			//read data from persistent dictionary before settling for the default configuration
			oldCalib = ReadDataFromNonVolatileDictionary(cSignature); //"Uid=1234;Sig=172.80F"

			if (oldCalib == "NULL")
			{
				oldCalib = (string)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", cSignature, "NULL");
				if (oldCalib != "NULL")
					//set it back to the persistent dictionary again in order to prepare for latest BIOS
					WriteDataToNonVolatileDictionary(cSignature, oldCalib);
			}

			// Use a larger integration value, to get more accurate measurements
            short integrationTime = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalIntegrationTimeLumi", (short)500);
            // Integration mode for the search, configurable and 0 by default.
            short integrationMode = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("PlateCalibration", "CalIntegrationModeLumi", (short)0);

			if (enabled)
			{
				lock (currentStatus)
				{
					currentStatus.IsCalibrating = true;
					currentStatus.RunState = RunState.Running;
					StatusComplete();
				}

				if (oldCalib == "NULL")
				{
				
					// Find the head positions- replacements for testa and testb to calibrate the newly installed filter
					Beltetro.LLC.Structures.PROT_LUMI p = new Beltetro.LLC.Structures.PROT_LUMI();
					// ti0 is zero and ti1 carries the configured time, so the search integrates
					// with the ti1 setting.
					p.ti0 = 0;
					p.ti1 = integrationTime; // injector0 integration time
					p.im = integrationMode;	// integration mode

					Dialog d0 = new Dialog("DialogLarge.png");
					DialogFrm f0 = new DialogFrm(d0);
					f0.MessageIcon = MessageBoxIcon.Asterisk;
					d0.CancelLabel = "Skip";
					f0.Show("Position Calibration", "There is a new head installed. Press OK to open door and insert calibration plate.", -1, UIControls.DialogButtons.OKCancel, null);
					if (f0.DialogResult == DialogResult.Cancel)
					{
						currentStatus.IsCalibrating = false;
						return;
					}
					else if (f0.DialogResult == DialogResult.OK)
					{
						f0.Visible = false;
						CloseDoor(false);	// Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						// Wait for plate insertion
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door and calibrate.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}

					f0.ShowOnTop("Position Calibration", "Calibrating instrument. Please wait...", -1, UIControls.DialogButtons.UserMessage, null);

					Beltetro.LLC.Structures.PLATE_REF findPos = PositionCalibration(Beltetro.LLC.Structures.PlateTargets.LPMT, row, col, p, grids, steps);

					if (findPos == null)
						throw new InvalidOperationException("Calibration failed.");

					f0.DialogControl.ForceClose();
					f0.Close();
					// Write Positions into EEPROM
					string strPos = findPos.rl.ToString() + "," + findPos.cl.ToString();
					WriteDataToNonVolatileDictionary(cSignature, strPos);

					//Now make sure that the position is more exact
					Dialog d1 = new Dialog("DialogLarge.png");
					DialogFrm f2 = new DialogFrm(d1);
					f2.MessageIcon = MessageBoxIcon.Asterisk;
					f2.Show("Position Calibration", "Press OK to open door and insert the plate for reading.", -1, UIControls.DialogButtons.OK, null);

					if (f2.DialogResult == DialogResult.OK)
					{
						f2.Visible = false;
						CloseDoor(false);	// Open the door
						// Wait for door to complete action
						while (Busy)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }
						// Wait for plate insertion
						Dialog d = new Dialog("DialogLarge.png");
						DialogFrm f = new DialogFrm(d);
						f.MessageIcon = MessageBoxIcon.Asterisk;
						f.DialogControl.OKLabel = "Continue";
						f.Show("Position Calibration", "Press Continue to close the door for reading.", -1, UIControls.DialogButtons.OK, null);
						if (f.DialogResult == DialogResult.OK)
						{
							f.Visible = false;
							CloseDoor(true);	// Close the door
							// Wait for door to complete action
							while (Busy)
							{
								Application.DoEvents();
								Thread.Sleep(100);
							}
						}
                        lock (currentStatus)
                        {
                            currentStatus.RunState = RunState.Running;
                            StatusComplete();
                        }

						f.DialogControl.ForceClose();
						f.Close();
					}
					f2.DialogControl.ForceClose();
					f2.Close();
				}
				else
				{
					try
					{
						string[] sPosValues = oldCalib.Split(',');
						Beltetro.LLC.Structures.PLATE_REF findPos = new Beltetro.LLC.Structures.PLATE_REF();
						findPos.rl = Convert.ToInt32(sPosValues[0]);
						findPos.cl = Convert.ToInt32(sPosValues[1]);
						findPos.rf = 0;
						findPos.cf = 0;
						findPos.ra = 0;
						findPos.ca = 0;
						PositionCalibration(Beltetro.LLC.Structures.PlateTargets.LPMT, 0, 0, findPos, 0, 0);
					}
					catch
					{
						UIManager.Instance().MessageDialog("Position Calibration", "Calibration was not done due to invalid values", MessageBoxIcon.Error);
					}
				}

				currentStatus.IsCalibrating = false;
			}
		}

		/// <summary>
		/// Looks up a value in the instrument's non-volatile dictionary, stored as entries
		/// separated by ';', each "key:value". Returns the string "NULL" for an empty key, an empty
		/// dictionary or no match, and callers compare against that text.
		/// </summary>
		public static string ReadDataFromNonVolatileDictionary(string strKey)
		{
			String retValue = "NULL";
			if (strKey.Length == 0)
				return "NULL";

			string ret = instrumentClient.ReadNonVolatileDictionary();

			if (ret.Length == 0)
				return retValue;

			// "Uid=1234;Sig=172.80F"
			string[] sdicdata = ret.Split(';');

			if (sdicdata.Length < 1)
				return retValue;

			foreach (string s in sdicdata)
			{
				//1st:Uid=1234, 2nd:Sig=172.80F
				string[] kvpair = s.Split(':');
				// Entries without a ':' are skipped instead of failing the lookup.
				if (kvpair.Length < 2)//this check is to be safe not to interrupt the execution.
					continue;
				//1234
				string Key = kvpair[0];
				string Value = kvpair[1];
				// Key match is exact and case-sensitive, and the first match wins.
				if (Key == strKey)
				{
					retValue = Value;
					break;
				}
			}
			return retValue;
		}

		/// <summary>
		/// Appends "key:value;" to the dictionary and writes the whole string back to the
		/// instrument. Before that, it trims the stored text when it has grown too long. The target
		/// temperature and PMT activation are saved beforehand and restored afterwards. Empty key
		/// or value throws ArgumentException.
		/// </summary>
		public static void WriteDataToNonVolatileDictionary(string strKey, string strValue)
		{
			if ((strKey.Length == 0) || (strValue.Length == 0))
				throw new ArgumentException("Key or Value should not be empty");

			string s = instrumentClient.ReadNonVolatileDictionary();

			//One plate data is around 90 bytes and there are around 60 plates include BIOS plates,
			//we get around 5400 bytes for 60 line "Plate=1,2,8,1,1,1;" text. and. The NVD has 8Kb space,
			//so we should leave some space for other Key=value pairs.

			// The filter calib values now get reset after being reading, so 
			// they don't need to be released (deleted).
			const Int32 MaxAllowedNVDSpace = 1856;

			// At or above the limit, everything is rebuilt from selected entries.
			if (s.Length >= MaxAllowedNVDSpace)
			{
				string[] sdicdata = s.Split(';');
				//only leave Uid, Plate, TProt, Temp, Sig, and Host
				s = "";

				// Keeps entries 0 to 5, drops 6 and 7, then keeps every non-empty entry from 8 on.
				// With fewer than 8 entries the dictionary restarts empty.
				if (sdicdata.Length >= 8)
				{
					s = sdicdata[0] + ";" +
						sdicdata[1] + ";" +
						sdicdata[2] + ";" +
						sdicdata[3] + ";" +
						sdicdata[4] + ";" +
						sdicdata[5] + ";";

					// Empty entries, as from a trailing ';', are dropped here.
					for (int i = 8; i < sdicdata.Length; i++)//Start from 8 to skip possible blank lines.
					{
						if (!String.IsNullOrEmpty(sdicdata[i]))
							s = s + sdicdata[i] + ";";
					}
				}
			}

			// An existing key is not removed, so the new pair is appended.
			// ReadDataFromNonVolatileDictionary returns the earliest matching entry.
			s = s + strKey + ":" + strValue + ";";
			// Captured before the write so the values can be put back afterwards.
			float origTemp = currentStatus.TargetTemperature;
			bool isPMTActivated = currentStatus.PMTState == PMTState.Activated;
			instrumentClient.WriteNonVolatileDictionary(s);

			// When the dictionary is written the LLC is rebooted, so
			// we need to restore the temperature and PMT settings after the write

			if (origTemp > 5)
				SetTemperature(origTemp);

			// The 10-second sleep blocks the caller while the PMT comes back up.
			if (isPMTActivated)
			{
				instrumentClient.ActivatePMT(true);
				System.Threading.Thread.Sleep(10000);
			}
		}

		/// <summary>
		/// Starts a position calibration on the client and waits on the UI thread until it
		/// finishes. Returns the PLATE_REF from the completion callback. An exception while
		/// starting clears IsCalibrating and returns null; the callers treat null as a failed
		/// calibration.
		/// </summary>
		public static Beltetro.LLC.Structures.PLATE_REF PositionCalibration(Beltetro.LLC.Structures.PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples)
		{
            Beltetro.LLC.Structures.PLATE_REF pRef = null; 
			try
			{
				// The completion delegate captures pRef, so the value is only set once the client
				// calls back, which the Busy loop below waits for.
				instrumentClient.BeginPositionCalibration(target, row, column, protocol, gridCount, stepsBetweenSamples, null,
					delegate(Beltetro.LLC.Client.InstrumentClient c) { pRef = instrumentClient.EndPositionCalibration(); });

				while (Busy)
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
			}
			catch
			{
                // Exceptions are swallowed here, so callers learn of failure only through the null
                // result.
                currentStatus.IsCalibrating = false;
			}

			return pRef;
		}

		/// <summary>
		/// Reads the fluorescence head's filter signature and maps it to a kit; any error is
		/// published through ErrorStatus and None is returned.
		/// </summary>
		public static FluorometerFP FluoFilter()
		{
			FluorometerFP filter = FluorometerFP.None;
			try
			{
				string signature = ((Beltetro.LLC.Structures.HD_FLUO)instrumentClient.DetectHead("HD_FLUO")).fsg;
				filter = FluoSignatureToKit(signature);
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
			return filter;
		}

		/// <summary>
		/// Case-insensitive: "blue" and "BLUE" both give Blue, "NOFILTER" gives None, and any
		/// unrecognised signature falls to AFC.
		/// </summary>
		public static FluorometerFP FluoSignatureToKit(string signature)
		{
			FluorometerFP result;
			switch (signature.ToUpper())
			{
				case "UV": result = FluorometerFP.UV; break;
				case "BLUE": result = FluorometerFP.Blue; break;
				case "GREEN": result = FluorometerFP.Green; break;
				case "RED": result = FluorometerFP.Red; break;
				case "NOFILTER": result = FluorometerFP.None; break;
				default: result = FluorometerFP.AFC; break;
			}

			return result;
		}

		/// <summary>
		/// Spins on DoEvents without sleeping until the client is idle, then asks it for the
		/// fluorescence head description.
		/// </summary>
		public static Beltetro.LLC.Structures.HD_FLUO GetFluoParams()
		{
			// Wait for an action to complete
			while (Busy)
				Application.DoEvents();

			return (Beltetro.LLC.Structures.HD_FLUO)instrumentClient.DetectHead("HD_FLUO");
		}

		public static Beltetro.LLC.Structures.HD_LPMT GetLPMTParams()
		{
			return (Beltetro.LLC.Structures.HD_LPMT)instrumentClient.DetectHead("HD_LPMT");
		}

		public static Beltetro.LLC.Structures.HD_ABSB GetABSBParams()
		{
			return (Beltetro.LLC.Structures.HD_ABSB)instrumentClient.DetectHead("HD_ABSB");
		}

        public static bool PumpsInitialized { get { return instrumentClient.PumpsInitialized; } }

		/// <summary>
		/// Publishes a copy of the working status, so every change made under the lock becomes
		/// visible to Status readers at this point and not earlier.
		/// </summary>
		private static void StatusComplete()
		{
			lastStatus = new InstrumentStatus(currentStatus);      // currentStatus stays the object that is locked
		}

		/// <summary>
		/// Clears config so Config reads null until detection completes, then starts asynchronous
		/// initialization; a start failure is published as the status error.
		/// </summary>
		private static void InitializeClient(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				config = null;
				instrumentClient.BeginInitialize(new Beltetro.LLC.Client.InstrumentCallback(InitializeClientComplete));
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Initialization completion chains straight into configuration detection; a failure in
		/// either is published and stops the chain.
		/// </summary>
		private static void InitializeClientComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndInitialize();
				DetectConfig(instrumentClient);
			}
			catch (Exception ex)
			{
				ErrorStatus(ex);
			}
		}

		/// <summary>
		/// Stores the exception as the current status error, publishes it and logs it. ClearError
		/// resets it.
		/// </summary>
		public static void ErrorStatus(Exception e)
		{
			lock (currentStatus)
			{
				currentStatus.Error = e;
				StatusComplete();
			}
			// log the error
			ILog logger = LogManager.GetLogger(typeof(Instrument));
			if (logger.IsErrorEnabled)
				logger.Error("ErrorStatus", e);
		}

		/// <summary>
		/// Same as ErrorStatus but for the separate pump error slot, which ClearPumpError resets.
		/// </summary>
		public static void PumpErrorStatus(Exception e)
		{
			lock (currentStatus)
			{
				currentStatus.PumpError = e;
				StatusComplete();
			}
			// log the error
			ILog logger = LogManager.GetLogger(typeof(Instrument));
			if (logger.IsErrorEnabled)
				logger.Error("PumpErrorStatus", e);
		}

		/// <summary>
		/// Starts asynchronous configuration detection; completion goes to DetectConfigComplete.
		/// </summary>
		private static void DetectConfig(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.BeginDetectConfig(new Beltetro.LLC.Client.InstrumentCallback(DetectConfigComplete));
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		private static Beltetro.LLC.Client.InstrumentConfig config;

		/// <summary>
		/// Builds the ready state from the detected configuration: head availability and indices,
		/// injectors from the pump code, door and plate sensors. It then logs the configuration,
		/// all while holding the status lock.
		/// </summary>
		private static void DetectConfigComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				lock (currentStatus)
				{
					// Availability flags are cleared first, so a head missing from the new config
					// is not left marked available from an earlier detection.
					currentStatus.RunState = RunState.Ready;
					currentStatus.LumoAvailable = false;
					currentStatus.FluoroAvailable = false;
					currentStatus.AbsAvailable = false;
					currentStatus.Injector1Available = false;
					currentStatus.Injector2Available = false;

					config = instrumentClient.EndDetectConfig();

					// The index of each head in HeadTypes is stored, and the read methods pass it
					// to the client. HD_LPD and HD_LPMT both count as luminescence.
					for (int i = 0; i < config.HeadTypes.Length; i++)
					{
						switch (config.HeadTypes[i])
						{
							case "HD_LPD":
							case "HD_LPMT":
								currentStatus.LumoAvailable = true;
								currentStatus.LumoHeadIndex = i;
								break;
							case "HD_FLUO":
								currentStatus.FluoroAvailable = true;
								currentStatus.FluoroHeadIndex = i;
								break;
							case "HD_ABSB":
								currentStatus.AbsAvailable = true;
								currentStatus.AbsHeadIndex = i;
								break;
						}
					}

					// The pump value works as a bit mask: 1 enables injector 1, 2 injector 2, 3
					// both. Other values leave both injectors unavailable.
					switch (config.Instrument.pump)
					{
						case 0:
							break;
						case 1:
							currentStatus.Injector1Available = true;
							currentStatus.Injector1PumpIndex = 0;
							break;
						case 2:
							currentStatus.Injector2Available = true;
							currentStatus.Injector2PumpIndex = 1;
							break;
						case 3:
							currentStatus.Injector1Available = true;
							currentStatus.Injector1PumpIndex = 0;
							currentStatus.Injector2Available = true;
							currentStatus.Injector2PumpIndex = 1;
							break;
					}

					Beltetro.LLC.Structures.OINT oSensors = instrumentClient.ReadSensors();
					if (oSensors.door_closed > 0)
					{
						currentStatus.DoorClosed = true;
					}
					else
					{
						currentStatus.DoorClosed = false;
					}

					// Plate detection runs only with the door closed; with it open, Plate keeps
					// its previous value.
					if (currentStatus.DoorClosed)
					{
						int plate = instrumentClient.DetectPlate();
						if (plate > 0)
						{
							currentStatus.Plate = true;
						}
						else
						{
							currentStatus.Plate = false;
						}
					}

					// A heater is treated as present when a positive temperature can be read.
					bool heatingSupported = IsHeatingSupported();

					ILog logger = LogManager.GetLogger(typeof(Instrument));
					if (logger.IsInfoEnabled)
					{
						logger.Info("Configuration: ABS: " + currentStatus.AbsAvailable.ToString() +
							"; FLUO: " + currentStatus.FluoroAvailable.ToString() +
							"; LUMI: " + currentStatus.LumoAvailable.ToString() +
							"; Heater: " + heatingSupported.ToString()
							);

						if (heatingSupported)
						{
							logger.Info("Current Temperature: " + GetTemperature().ToString());
						}
					}

					StatusComplete();
				}
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Runs each protocol of the loaded script in order. Each is started through PrepareToRun,
		/// then the method polls on the UI thread until the run, any user prompt and any
		/// calibration are over. A valid result is saved, and an interrupted run ends the script.
		/// IsRunningScript is cleared however the loop exits.
		/// </summary>
		public static void ExecuteScript()
		{
			UIManager manager = UIManager.Instance();
			int count = manager.ProtocolFiles.Script.Count;

			try
			{
				lock (currentStatus)
				{
					currentStatus.IsRunningScript = true;
					StatusComplete();
				}
				for (int i = 0; i < count; i++)
				{
					// After the first protocol, results append to the file the previous protocol
					// produced.
					if (i > 0)
					{
						CurrentStatus.AddProtocol = true;
						currentStatus.AddProtocolFileName = Status.ResultsFilename; // append protocol to an existing one.
					}
					else
					{
						CurrentStatus.AddProtocol = false;
					}
					manager.CurrentInfo.ProtocolIndex = i;
					PrepareToRun(manager.ProtocolFiles[i]);

					// Polls the Status snapshot, so the loop only sees changes after
					// StatusComplete publishes them.
					while (
						Status.RunState == RunState.Running ||
						Status.RunState == RunState.StartingRun ||
						Status.IsUserPrompt == true ||
                        Status.IsCalibrating
						)
					{
						Application.DoEvents();
						Thread.Sleep(100);
					}
					// An invalid result is not saved, and the flag is reset to true for the next
					// protocol.
					if (CurrentStatus.IsValidResult)
					{
						manager.SaveRunResult();
					}
					else
						CurrentStatus.IsValidResult = true;

					// The interrupt flag is cleared before leaving, so the next script does not
					// start interrupted.
					if (CurrentStatus.IsInterrupted)
					{
						InterruptAction(false);
						break;
					}
				}
			}
			finally
			{
				// Runs even when a protocol throws, so the UI never stays in script mode.
				lock (currentStatus)
				{
					currentStatus.IsRunningScript = false;
					StatusComplete();
				}
			}
		}

        // check each protocol in the script to see if restrictions are by passed
        public static bool CheckConfiguration()
        {
            // Checks every protocol before a script starts: luminescence needs the PMT activated,
            // and injection or dispense needs initialized pumps. The first failure shows a message
            // and returns false. CurrentInfo.ProtocolIndex is left pointing at the last protocol
            // checked.
            UIManager manager = UIManager.Instance();
            int count = manager.ProtocolFiles.Script.Count;

            for (int i = 0; i < count; i++)
            {
                manager.CurrentInfo.ProtocolIndex = i;
                Protocol p = manager.ProtocolFiles[i];
                if (p.Type == OperationType.Luminescence && currentStatus.PMTState == PMTState.Deactivated)
                {
                    manager.MessageDialog("PMT Activation",
                            "Select Luminescence protocol and activate PMT before running the script.",
                            System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                if (p.GetInject(InjectorID.Left) || p.GetInject(InjectorID.Right) || p.Type == OperationType.Dispense)
                {
                    if (!PumpsInitialized)
                    {
                        manager.MessageDialog("Start Problem",
                                "Injector not initialized. Use the Setup button to prepare the injector.",
                                System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }
                }
            };
            return true;
        }

		/// <summary>
		/// Copies the protocol into the results, refuses to start while the client is busy, sets
		/// StartingRun and closes the door. The run itself starts later from DoorClosed_Handler,
		/// PMTStatus or the delay timer.
		/// </summary>
		public static void PrepareToRun(Protocol protocol)
		{
			UIManager manager = UIManager.Instance();
			// Build the result file
			Results result = manager.Results;
			// The results receive the protocol data before the busy check, so a refused run still
			// replaces them.
			result.CopyDataSet(protocol);
			result.Prefix = CurrentStatus.Prefix;

			// Can't do anything if busy
			if (instrumentClient.ActionRunning)
			{
				ErrorStatus(new InvalidOperationException("Instrument Busy"));
				return;
			}

			// Each new run starts counting repeats at 1.
			instrumentRun.RepeatRunIndex = 1;

			lock (currentStatus)
			{
				// Setup to run
				currentStatus.DelayedRunStartTime = DateTime.MinValue;
				currentStatus.OperationType = protocol.Type;
				currentStatus.RunState = RunState.StartingRun;

				// Only kinetic luminescence runs with a positive PreRunDelay in minutes get a
				// delayed start.
				if (protocol.Type == OperationType.Luminescence && protocol.PreRunDelay > 0 && protocol.Kinetics)
				{
					currentStatus.DelayedRunStartTime = DateTime.Now.AddMinutes(protocol.PreRunDelay);
					// Minutes become milliseconds: a delay of 2 gives 120000 ms, and
					// Timeout.Infinite makes the timer fire once.
					delayedRunTimer = new System.Threading.Timer(new TimerCallback(onDelayedStart), null, protocol.PreRunDelay * 60000, Timeout.Infinite);
				}

				StatusComplete();
			}

			// The run continues in DoorClosed_Handler once the door has closed.
			CloseDoor(true, new EventHandler(DoorClosed_Handler));

		}

		/// <summary>
		/// Runs on a thread-pool thread when the pre-run delay ends, and starts the run only if it
		/// is still in StartingRun. StopAction may have cancelled it by then.
		/// </summary>
		private static void onDelayedStart(Object state)
		{
			delayedRunTimer = null;          // allow disposal
			if (currentStatus.RunState == RunState.StartingRun)
			{
				UIManager manager = UIManager.Instance();
				StartRun(manager.Results.ResultsProtocol);
			}
		}

		/// <summary>
		/// Door-closed step of a run. With no plate it returns to Ready and throws. A luminescence
		/// run without an active PMT waits for PMTStatus, and a pending delay timer waits for
		/// onDelayedStart. Otherwise the run starts now.
		/// </summary>
		private static void DoorClosed_Handler(Object sender, EventArgs eArgs)
		{
			if (!currentStatus.Plate)
			{
				lock (currentStatus)
				{
					currentStatus.RunState = RunState.Ready;
					StatusComplete();
				}

				// Thrown inside CloseDoorComplete's try block, which catches it by this message
				// and leaves DoorClosed as just set.
				throw new InvalidOperationException(noPlateMessage);
			}

			UIManager manager = UIManager.Instance();
			Protocol protocol = manager.Results.ResultsProtocol;

			// PMTStatus starts the run once activation reports Activated.
			if (protocol.Type == OperationType.Luminescence && currentStatus.PMTState != PMTState.Activated)
			{
				// wait until the pmt is ready
				return;
			}

			// now check if delay run, i.e., do not start now
			if (delayedRunTimer == null)
			{
				// Starts the protocol held by the results, which PrepareToRun filled.
				StartRun(protocol);
			}


		}

		/// <summary>
		/// Publishes a heater state change without raising HeaterActivationChange; HeaterStatus is
		/// the variant that notifies.
		/// </summary>
		public static void ChangeHeaterState(HeaterState state)
		{
			lock (currentStatus)
			{
				currentStatus.HeaterState = state;
				StatusComplete();
			}
		}

		/// <summary>
		/// Turns the PMT on or off. Activation closes the door first and activates from the door
		/// callback; deactivation is immediate. When the client is busy, it publishes an error and
		/// returns false.
		/// </summary>
		public static bool ActivatePMT(bool state)
		{
			if (Busy)
			{
				lock (currentStatus)
				{
					currentStatus.Error = new InvalidOperationException("Instrument Busy");
					StatusComplete();
				}
				return false;
			}

			if (state)
			{
				CloseDoor(true, new EventHandler(PMTDoorClosed_Handler));
			}
			else
			{
				SetPMTState(false);
			}

			return true;
		}

		/// <summary>
		/// Records the target so WriteDataToNonVolatileDictionary can restore it, then switches the
		/// heater on at that temperature.
		/// </summary>
		public static void SetTemperature(float temp)
		{
			currentStatus.TargetTemperature = temp;
			instrumentClient.ActivateHeater(temp);
		}

		public static float GetTemperature()
		{
			return instrumentClient.ReadTemperature();
		}

		/// <summary>
		/// Any exception from reading the temperature counts as no heater.
		/// </summary>
		public static bool IsHeatingSupported()
		{
			try
			{
				return (GetTemperature() > 0);
			}
			catch
			{
				return false;
			}
		}

		private static void PMTDoorClosed_Handler(Object sender, EventArgs eArgs)
		{
			SetPMTState(true);
		}

		/// <summary>
		/// The PMT helper changes the status in place by reference while the lock is held, and the
		/// result is then published.
		/// </summary>
		private static void SetPMTState(bool state)
		{
			try
			{
				lock (currentStatus)
				{
					instrumentPMT.Activate(state, ref currentStatus);
					StatusComplete();
				}

			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		public static TimeSpan ActivationSpan { get { return instrumentPMT.ActivationSpan; } }

		/// <summary>
		/// Called by the PMT helper with its new state. Besides publishing it, this completes a
		/// luminescence run left waiting in StartingRun by DoorClosed_Handler, but only when no
		/// delay timer is pending.
		/// </summary>
		internal static void PMTStatus(PMTState state)
		{
			lock (currentStatus)
			{
				currentStatus.PMTState = state;
				StatusComplete();
			}

			// The delayedRunTimer check keeps a delayed run from starting early; onDelayedStart
			// starts it instead.
			if ((state == PMTState.Activated) &&
				(currentStatus.OperationType == OperationType.Luminescence) &&
				(currentStatus.RunState == RunState.StartingRun) &&
				(delayedRunTimer == null)
				)
			{
				UIManager manager = UIManager.Instance();
				StartRun(manager.Results.ResultsProtocol);
			}
		}

		/// <summary>
		/// Checks configuration, temperature and pump readiness, then sets up the file name and
		/// dispatches on the protocol type. A failed check stops any action, marks the run
		/// interrupted and invalid, and returns.
		/// </summary>
		public static void StartRun(Protocol protocol)
		{
			UIManager manager = UIManager.Instance();
			try
			{
				// The pump check is reached only when both tests pass; a missing pump returns
				// without changing RunState.
				if (manager.TestConfiguration() &&
					manager.TestCurrentTemperature()
					)
				{
					// Checks manager.CurrentProtocol, not the protocol argument.
					if ((manager.CurrentProtocol.GetInject(InjectorID.Left) || manager.CurrentProtocol.GetInject(InjectorID.Right) || manager.CurrentProtocol.Type == OperationType.Dispense) && !PumpsInitialized)
					{
						manager.MessageDialog("Start Problem", "Injector not initialized. Use the Setup button to prepare the injector.", MessageBoxIcon.Error);
						return;
					}
				}
				else
				{
					// StopAction during StartingRun completes the run without touching the
					// instrument; InterruptAction then lets a script stop.
					StopAction();
					InterruptAction(true);
					CurrentStatus.IsValidResult = false;
					return;
				}
			}
			catch (InvalidOperationException)
			{
				// Any InvalidOperationException from the tests is reported as a busy instrument.
				manager.MessageDialog("Start Problem", "Instrument Busy", MessageBoxIcon.Error);
				return;
			}

			// Must run before the file name is chosen, because GetFileName comes from
			// instrumentRun.
			instrumentRun.Initialize(protocol);
			runningProtocol = protocol;

			// Generate the file name and provide it to results.
			// For dispense, ABSbasic and Protocol runs are appended to an existing file.
			// For all other operations, make a new file.
			if (CurrentStatus.AddProtocol)
			{
				// Appending reuses the earlier file and records its current size in fileLength.
				runningProtocol.Filename = currentStatus.AddProtocolFileName;
				DirectoryInfo info = manager.ProtocolFiles.GetDataDirectory();
				FileInfo fInfo = new FileInfo(Path.Combine(info.FullName, runningProtocol.Filename + ".csv"));
				fileLength = fInfo.Length;
			}
			else
			{
				// A non-appending run gets a fresh name from instrumentRun.
				runningProtocol.Filename = instrumentRun.GetFileName;
			}

			// Types not listed here start nothing and leave RunState as set by PrepareToRun.
			if (protocol.Type == OperationType.Dispense)
			{
				DoDispense(protocol);
			}
			else if (protocol.Type == OperationType.Incubation)
			{
				DoIncubate(protocol);
			}
			else if (protocol.Type == OperationType.Shaking)
			{
				DoShake(protocol);
			}
			else if (protocol.Type == OperationType.UserPrompt)
			{
				DoUserPrompt(protocol);
			}
			else if (protocol.Type == OperationType.Absorbance ||
				protocol.Type == OperationType.Fluorescence ||
				protocol.Type == OperationType.Luminescence
				)
			{
				StartRead();
			}
		}

        // allows the user to open/close door or to press OK
        // and go to the next protocol.
        public static void DoUserPrompt(Protocol protocol)
		{
			// the door callback comes on the instrument's thread: the prompt belongs on the screen's thread
			if (UIManager.Instance().mainForm.InvokeRequired)
			{
				// BeginInvoke does not wait, so the instrument thread returns at once and the
				// dialog runs on the UI thread.
				UIManager.Instance().mainForm.BeginInvoke(new UserPromptHandler(DoUserPrompt), new object[] { protocol });
				return;
			}
			// IsUserPrompt together with Running keeps ExecuteScript waiting until the operator
			// answers.
			lock (currentStatus)
			{
                currentStatus.IsUserPrompt = true;
				currentStatus.RunState = RunState.Running;
				currentStatus.ResultsFilename = runningProtocol.Filename;
				StatusComplete();
			}

            // The dialog is non-modal with a response handler; Yes opens the door and No finishes
            // the step.
            userPromptDialog = new DialogFrm();
            userPromptDialog.DialogControl.YesLabel = "Open Door";
            userPromptDialog.DialogControl.NoLabel = "OK";
            userPromptDialog.DialogControl.ButtonFont = new Font("Tahoma", 11, FontStyle.Bold);
            userPromptDialog.Show("User Prompt", protocol.PromptText, -1, UIControls.DialogButtons.YesNo, new EventHandler(cmdUserResponse_Action));
		}

        /// <summary>
        /// Handles the first prompt. Yes opens the door and continues in
        /// cmdResponseOpenDoor_Action; No closes the dialog and completes the step without error.
        /// Other results are ignored.
        /// </summary>
        public static void cmdUserResponse_Action(object sender, EventArgs e)
        {
            DialogResult result = userPromptDialog.DialogResult;
            switch (result)
            {
                // Any other result leaves the dialog and state unchanged.
                default:
                    return;
                case DialogResult.Yes:
                    // The open-door callback shows the next dialog once the door has moved.
                    CloseDoor(false, new EventHandler(cmdResponseOpenDoor_Action));
                    return;
                case DialogResult.No:
                    // No door action is taken here, so the door stays as it is.
                    userPromptDialog.Close();
                    lock (currentStatus)
                    {
                        currentStatus.IsUserPrompt = false;
                        currentStatus.RunState = RunState.RunComplete;
                        currentStatus.RunError = 0;
                        StatusComplete();
                    }
                    return;
            }
        }

        /// <summary>
        /// Runs after the door opens: moves to the UI thread if needed, re-marks the prompt as
        /// running, and shows a dialog whose Yes closes the door.
        /// </summary>
        private static void cmdResponseOpenDoor_Action(object sender, EventArgs e)
        {
            if (UIManager.Instance().mainForm.InvokeRequired)
            {
                UIManager.Instance().mainForm.BeginInvoke(new EventHandler(cmdResponseOpenDoor_Action), new object[] { sender, e });
                return;
            }
            lock (currentStatus)
            {
                currentStatus.IsUserPrompt = true;
                currentStatus.RunState = RunState.Running;
                currentStatus.ResultsFilename = runningProtocol.Filename;
                StatusComplete();
            }

            userPromptDialog = new DialogFrm();
            userPromptDialog.DialogControl.YesLabel = "Close Door";
            userPromptDialog.DialogControl.NoLabel = "OK";
            userPromptDialog.DialogControl.ButtonFont = new Font("Tahoma", 11, FontStyle.Bold);
            userPromptDialog.Show("User Prompt", UIManager.Instance().CurrentProtocol.PromptText, -1, UIControls.DialogButtons.YesNo, new EventHandler(cmdResponseCloseDoor_Action));
        }

        /// <summary>
        /// Yes closes the door and shows the same dialog again so the operator can still open or
        /// finish. No closes the door, waits for it, then completes the step with no error.
        /// </summary>
        private static void cmdResponseCloseDoor_Action(object sender, EventArgs e)
        {
            DialogResult result = userPromptDialog.DialogResult;
            switch (result)
            {
                default:
                    return;
                case DialogResult.Yes:
                    // Door closing is not awaited before the replacement dialog appears.
                    CloseDoor(true);
                    userPromptDialog.Visible = false;
                    userPromptDialog.Close();

                    userPromptDialog = new DialogFrm();
                    userPromptDialog.DialogControl.YesLabel = "Close Door";
                    userPromptDialog.DialogControl.NoLabel = "OK";
                    userPromptDialog.DialogControl.ButtonFont = new Font("Tahoma", 11, FontStyle.Bold);
                    userPromptDialog.Show("User Prompt", UIManager.Instance().CurrentProtocol.PromptText, -1, UIControls.DialogButtons.YesNo, new EventHandler(cmdResponseCloseDoor_Action));
                    return;
                case DialogResult.No:
                    lock (currentStatus)
                    {
                        currentStatus.IsUserPrompt = true;
                        currentStatus.RunState = RunState.Running;
                        currentStatus.ResultsFilename = runningProtocol.Filename;
                        StatusComplete();
                    }

                    // The step finishes with the door closed, whatever state it was in.
                    CloseDoor(true);
                    userPromptDialog.Visible = false;
                    userPromptDialog.Close();

                    // Waits for the door action so RunComplete is only published once the door has
                    // stopped.
                    while (Busy)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    lock (currentStatus)
                    {
                        currentStatus.RunState = RunState.RunComplete;
                        currentStatus.RunError = 0;
                        currentStatus.IsUserPrompt = false;
                        StatusComplete();
                    }
                    return;
            }
        }

        /// <summary>
        /// Runs a dispense step on one or both injectors, updating a seconds countdown while
        /// polling on the UI thread. An abort is recorded and then cleared; any other error is
        /// recorded and rethrown.
        /// </summary>
        public static void DoDispense(Protocol protocol)
        {
            try
            {
                short dispenseRate = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Pump", "RunDisp1Rate", (short)3000);

                // Estimated time for this operation
                lock (currentStatus)
                {
                    // Milliseconds per well. With volume 50 and rate 3000: 500 + 50*2*3000/1000 +
                    // 1170 = 1970 ms.
                    wellReadInterval = moveWellToWell + protocol.DispenseVolume * 2 * dispenseRate / 1000 + 1170;
                    // With 96 wells: 3 + 96*1970/1000 = 3 + 189 = 192 s; for PumpIndex 3 the
                    // estimate below becomes 2*192 + 3 = 387 s.
                    currentStatus.TotalTime = moveToHeater + protocol.WellMapTotal(0) * wellReadInterval / 1000;
                    currentStatus.TimeRemaining = currentStatus.TotalTime;

                    // Set the current status
                    currentStatus.IsDispensing = true;
                    currentStatus.RunState = RunState.Running;
                    currentStatus.ResultsFilename = runningProtocol.Filename;
                    StatusComplete();
                }

                // Start the operation
                if (protocol.PumpIndex == 0)
                {
                    // With no injector selected nothing is dispensed, and the step still ends as
                    // complete below.
                    UIManager.Instance().MessageDialog("Dispense", "No Injector is selected", MessageBoxIcon.Error);
                }
                else if (protocol.PumpIndex == 3)
                {
                    // Special case: dispense with both injector

                    // Perform estimated time for first dispense
                    currentStatus.TotalTime = 2 * currentStatus.TotalTime + moveToHeater;
                    currentStatus.TimeRemaining = currentStatus.TotalTime;

                    // Do dispense 1
                    instrumentClient.BeginDispense(1, protocol.DispenseVolume, dispenseRate,
                        protocol.WellMap,
                        new Beltetro.LLC.Client.InstrumentCallback(DispenseCompleted)
                        );

                    // PumpIndex 3 dispenses injector 1 to completion first, because the client
                    // runs one action at a time.
                    while (Busy)
                    {
                        Application.DoEvents();
                        Thread.Sleep(dispenseTime);
                        // One second is taken per tick, clamped at zero so the display never goes
                        // negative.
                        currentStatus.TimeRemaining -= 1;
                        if (currentStatus.TimeRemaining < 0)
                            currentStatus.TimeRemaining = 0;
                        StatusComplete();
                    }

                    // Do dispense 2 only if there was no error
                    if (currentStatus.RunError == 0)
                    {
                        // Skipped when the first dispense left a run error, as DispenseCompleted
                        // sets on abort.
                        instrumentClient.BeginDispense(2, protocol.DispenseVolume, dispenseRate,
                            protocol.WellMap,
                            new Beltetro.LLC.Client.InstrumentCallback(DispenseCompleted)
                            );
                    }
                }
                else
                {
                    // Do dispense for injector1 and injector2
                    instrumentClient.BeginDispense(protocol.PumpIndex, protocol.DispenseVolume, dispenseRate,
                        protocol.WellMap,
                        new Beltetro.LLC.Client.InstrumentCallback(DispenseCompleted)
                        );
                }

                // Wait for dispense status
                while (Busy)
                {
                    // Waits for the last dispense started, including the second injector of a
                    // PumpIndex 3 run.
                    Application.DoEvents();
                    Thread.Sleep(dispenseTime);
                    currentStatus.TimeRemaining -= 1;
                    if (currentStatus.TimeRemaining < 0)
                        currentStatus.TimeRemaining = 0;
                    StatusComplete();
                }
                // Success resets RunError to 0, so the step always ends clean when nothing threw.
                lock (currentStatus)
                {
                    currentStatus.IsDispensing = false;
                    currentStatus.RunState = RunState.RunComplete;
                    currentStatus.RunError = 0;
                    StatusComplete();
                }
            }
            catch (Beltetro.LLC.Client.InstrumentAbortException e)
            {
                // After an abort the error is recorded, then cleared, so the abort leaves no
                // lasting error on the status.
                lock (currentStatus)
                    currentStatus.IsDispensing = false;
                HandleRunError(e);
                ClearError();
            }
            catch (Exception e)
            {
                // Other errors keep their status error and are rethrown to the caller.
                currentStatus.IsDispensing = false;
                HandleRunError(e);
                throw e;
            }
        }

		/// <summary>
		/// Completion callback for each dispense; only an abort is handled here, recording it as a
		/// run error.
		/// </summary>
		private static void DispenseCompleted(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndDispense();
			}
			catch (Beltetro.LLC.Client.InstrumentAbortException e)
			{
				currentStatus.IsDispensing = false;
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Maps the shake type and intensity to a target, speed and X/Y diameters from
		/// configuration, then starts the shake asynchronously. Progress goes to UpdateStatusBar
		/// and completion to PlateShakeCompleted.
		/// </summary>
		public static void DoShake(Protocol protocol)
		{
			try
			{
                Beltetro.LLC.Structures.PlateTargets targetValue;
                int speed;
                int xDiameter;
                int yDiameter;

                // Estimated time for this operation
                lock (currentStatus)
                {
                    currentStatus.IsShaking = true;
                    currentStatus.RunState = RunState.Running;
                    currentStatus.TotalTime = protocol.ShakeTime;
                    currentStatus.TimeRemaining = currentStatus.TotalTime;
                    currentStatus.ResultsFilename = runningProtocol.Filename;
                    StatusComplete();
                }

                // Define shake parameters
				targetValue = Beltetro.LLC.Structures.PlateTargets.ShakerLinX;
				// Unknown types or intensities throw InvalidOperationException, which the general
				// catch records and rethrows.
				switch (protocol.ShakeType)
				{
					case ShakeTypes.Linear:
						targetValue = Beltetro.LLC.Structures.PlateTargets.ShakerLinX;
						break;
					case ShakeTypes.Orbital:
						targetValue = Beltetro.LLC.Structures.PlateTargets.ShakerOrb;
						break;
					default:
						throw new InvalidOperationException();
				}
				// These defaults are overwritten by every intensity case that does not throw.
				speed = 200;	// speed is in rpms
				xDiameter = 10;	// diameter is in mm (max 40 mm)
				yDiameter = 10;	// diameter is in mm (max 40 mm)

				// The defaults pair speed with diameter: Low 400 with 40, Medium 180 with 20, High
				// 120 with 10.
				switch (protocol.ShakeIntensity)
				{
					case ShakeIntensities.Low:
						speed = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeSpeedLow", 400);
						xDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterXLowSpeed", 40);
						yDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterYLowSpeed", 40);
						break;
					case ShakeIntensities.Medium:
						speed = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeSpeedMed", 180);
						xDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterXMedSpeed", 20);
						yDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterYMedSpeed", 20);
						break;
					case ShakeIntensities.High:
						speed = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeSpeedHigh", 120);
						xDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterXHiSpeed", 10);
						yDiameter = (int)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Shaking", "ShakeDiameterYHiSpeed", 10);
						break;
					default:
						throw new InvalidOperationException();
				}

				// Begin the shake plate command
				instrumentClient.BeginShakePlate(targetValue, xDiameter, yDiameter, speed, protocol.ShakeTime,
					new Beltetro.LLC.Client.TimeElapsedCallback(UpdateStatusBar),
					new Beltetro.LLC.Client.InstrumentCallback(PlateShakeCompleted)
					);
			}
			catch (Beltetro.LLC.Client.InstrumentAbortException e)
			{
				// Waits a second after an abort before publishing the error.
				Thread.Sleep(1000);

				lock (currentStatus)
					currentStatus.IsShaking = false;

				HandleRunError(e);
				ClearError();
			}
			catch (Exception e)
			{
				currentStatus.IsShaking = false;
				HandleRunError(e);
				throw e;
			}
		}

		/// <summary>
		/// Starts a timed incubation and hands progress to UpdateStatusBar, where heated
		/// incubations are also checked against the target temperature.
		/// </summary>
		public static void DoIncubate(Protocol protocol)
		{
			UIManager manager = UIManager.Instance();
			try
			{

                // Estimated time for this operation
                lock (currentStatus)
                {
                    currentStatus.IsIncubating = true;
                    currentStatus.RunState = RunState.Running;
                    currentStatus.TotalTime = protocol.IncubateTime;
                    currentStatus.TimeRemaining = currentStatus.TotalTime;
                    currentStatus.ResultsFilename = runningProtocol.Filename;
                    StatusComplete();
                }

				// Begin the incubation command
				instrumentClient.BeginIncubate(protocol.IncubateTime,
					new Beltetro.LLC.Client.TimeElapsedCallback(UpdateStatusBar),
					new Beltetro.LLC.Client.InstrumentCallback(IncubationCompleted)
					);
			}
			catch (Beltetro.LLC.Client.InstrumentAbortException e)
			{
				// Unlike the shake and dispense handlers, an abort here leaves the error on the
				// status.
				lock (currentStatus)
					currentStatus.IsIncubating = false;

				HandleRunError(e);
			}
			catch (Exception e)
			{
				currentStatus.IsIncubating = false;
				HandleRunError(e);
				throw e;
			}
		}

		/// <summary>
		/// Progress callback for shake and incubation. It runs on the UI thread and, for a heated
		/// incubation, asks the operator what to do when the temperature is more than 1 °C off
		/// target. It then recomputes the seconds remaining.
		/// </summary>
		private static void UpdateStatusBar(long timeElapsed)
		{
			// the elapsed time comes on the instrument's thread: the temperature question belongs on the screen's thread
			if (UIManager.Instance().mainForm.InvokeRequired)
			{
				// Invoke waits, so the instrument thread blocks while the operator answers.
				UIManager.Instance().mainForm.Invoke(new Beltetro.LLC.Client.TimeElapsedCallback(UpdateStatusBar), new object[] { timeElapsed });
				return;
			}
			// Clearing IsHeatedIncubation after a Continue answer stops the question from
			// repeating on later ticks.
			if ((runningProtocol.Type == OperationType.Incubation) && runningProtocol.IsHeatedIncubation)
			{
				float temperature = GetTemperature();

				// Check to see if plate temp is lower +/- 1C or higher +/- 1C than incubate temp
				if (Math.Abs(runningProtocol.IncubateTemp - temperature) > 1.0)
				{
					// Show message
					UIControls.Dialog d = new UIControls.Dialog("DialogLarge.png");
					DialogFrm f = new DialogFrm(d);
					f.DialogControl.YesLabel = "Continue";
					f.DialogControl.NoLabel = "Exit";
					f.MessageIcon = MessageBoxIcon.Question;
					f.Show("Incubation", "Instrument temperature is different than specified. Do you want to continue anyway?", -1, UIControls.DialogButtons.YesNo, null);
					if (f.DialogResult == DialogResult.Yes)
					{
						// IncubationCompleted keeps this -3 instead of resetting RunError to 0.
						currentStatus.RunError = -3;    // Our own temperature run error
						runningProtocol.Result = -3;
						runningProtocol.IsHeatedIncubation = false;
					}
					else
					{
						// Exit aborts the incubation and marks the run interrupted and its result
						// invalid.
						StopAction();
						InterruptAction(true);
						CurrentStatus.IsValidResult = false;
					}
				}
			}

			Application.DoEvents();
			// Elapsed milliseconds become whole seconds: with TotalTime 300 and 125400 ms elapsed,
			// 300 - 125 = 175.
			currentStatus.TimeRemaining = CurrentStatus.TotalTime - Convert.ToInt16(timeElapsed / 1000);
			if (currentStatus.TimeRemaining < 0)
				currentStatus.TimeRemaining = 0;
			StatusComplete();
		}

		/// <summary>
		/// For repeat runs it records the next start time and the current start. It then waits for
		/// any running action and starts the read for the protocol's type.
		/// </summary>
		public static void StartRead()
		{
			// duration run handling
			if (GetRepeatRun)
			{
				lock (currentStatus)
				{
					// RunPeriod is in seconds; the next repeat is due that long after this read
					// starts.
					currentStatus.DelayedRunStartTime = DateTime.Now.Add(new TimeSpan(0, 0, runningProtocol.RunPeriod));
                    StatusComplete();
				}
				runningProtocol.AddStartTime(DateTime.Now);
			}

			// Wait for an action to complete
			while (Busy)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}

			// Types other than the three read types start nothing here.
			switch (runningProtocol.Type)
			{
				case OperationType.Luminescence:
					StartLumiRead();
					break;
				case OperationType.Fluorescence:
					StartFluoRead();
					break;
				case OperationType.Absorbance:
					StartAbsRead();
					break;
			}
		}

		/// <summary>
		/// Converts a wavelength label to the head's filter index. "A" gives 2 and "B" gives 4.
		/// Otherwise the label's position among the first four configured filters maps to 1, 3, 5
		/// or 6, and anything else gives 1.
		/// </summary>
		public static short AbsFilterIndex(string wavelength)
		{
			short[] indices = new short[] { 1, 3, 5, 6 };

			if (wavelength == "A")
				return 2;
			if (wavelength == "B")
				return 4;

			string[] filters = GetFilterList();

			// With the default list "450,560,600,750", "600" matches at position 2 and returns 5;
			// "405" matches nothing and returns 1.
			int count = Math.Min(4, filters.Length);

			for (int i = 0; i < count; i++)
				if (filters[i] == wavelength)
					return indices[i];

			// the default
			return 1;
		}

		/// <summary>
		/// Reloads the application settings on every call, so edited filter lists take effect
		/// without a restart.
		/// </summary>
		public static string[] GetFilterList()
		{
			Beltetro.LLC.Client.ConfigSettings.Application.Load();
			string filters = (string)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("AbsorbanceHead", "Filters", "450,560,600,750");
			char[] separators = new char[] { ',' };
			return filters.Split(separators);
		}

		/// <summary>
		/// Calibrates or replays the absorbance head position, builds the absorbance protocol, and
		/// sets the start well and time estimate. It then starts the read; results go to ReadResult
		/// and completion to AbsReadComplete.
		/// </summary>
		private static void StartAbsRead()
		{
			// Calibration may show dialogs and block until it is done, before any read parameters
			// are set.
			CalibrateAbsHead();

			Beltetro.LLC.Structures.PROT_ABSB protocolAbsb = new Beltetro.LLC.Structures.PROT_ABSB();
			protocolAbsb.ti = 500; // integration time, in ms
			protocolAbsb.flt1 = AbsFilterIndex(runningProtocol.GetWavelength1(InjectorID.Left));

			Point point = runningProtocol.WellMapLocation(0, runningProtocol.WellMap);
			lock (currentStatus)
			{
				currentStatus.Row = point.Y;
				currentStatus.Column = point.X;
				currentStatus.ResultsFilename = runningProtocol.Filename;
			}

			totalWells = runningProtocol.WellMapTotal(0);
			// With a 500 ms integration one wavelength gives 1000 ms per well and two give 1500;
			// 96 wells with two wavelengths gives 5 + 144 = 149 s in ReadStarted.
			wellReadInterval = moveWellToWell + protocolAbsb.ti;

			// second wavelength
			if (runningProtocol.GetWavelengthCount(InjectorID.Left) > 1)
			{
				protocolAbsb.flt2 = AbsFilterIndex(runningProtocol.GetWavelength2(InjectorID.Left));
				wellReadInterval += protocolAbsb.ti;
			}

			// Multiple reads per well multiply the time: by 9 when PlateRows is 2, by 5 otherwise.
			if (runningProtocol.MultiReadsPerWell)
			{
				if (runningProtocol.PlateRows == 2)
					wellReadInterval = wellReadInterval * 9;
				else
					wellReadInterval = wellReadInterval * 5;
			}

			try
			{
				ReadStarted(OperationType.Absorbance);
				// Uses the head index found by DetectConfigComplete, read from the published
				// snapshot.
				instrumentClient.BeginReadAbs(lastStatus.AbsHeadIndex, runningProtocol.WellMapBits, protocolAbsb,
					runningProtocol.MultiReadsPerWell,
					new Beltetro.LLC.Client.InstrumentCallback(ReadResult),
					new Beltetro.LLC.Client.InstrumentCallback(AbsReadComplete)
					);
			}
			catch (InvalidOperationException e)
			{
				ErrorStatus(e);
			}
			catch (Beltetro.LLC.Client.InstrumentErrorException e)
			{
				ErrorStatus(e);
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Builds the luminescence protocol from the per-injector settings, converting seconds to
		/// milliseconds. Kinetic runs switch to kinetic integration. It then estimates time per
		/// well and starts the read.
		/// </summary>
		private static void StartLumiRead()
		{
			CalibrateLumiHead();

			Beltetro.LLC.Structures.PROT_LUMI protocolLumi = new Beltetro.LLC.Structures.PROT_LUMI();
			// A left integration time of 1.5 s becomes 1500.
			protocolLumi.ti1 = (short)(1000.00f * runningProtocol.GetIntegrationTime(InjectorID.Left));

			InjectorID injID = InjectorID.Right;
			// A right injection zeroes ti1 and fills the second injection fields. If the left
			// injector also injects, ti1 is set again below.
			if (runningProtocol.GetInject(injID))
			{
				protocolLumi.ti1 = 0;
				protocolLumi.vj2 = (short)runningProtocol.GetVolume(injID);
				protocolLumi.td2 = (int)(1000.00f * runningProtocol.GetDelay(injID));
				protocolLumi.ti2 = (short)(1000.00f * runningProtocol.GetIntegrationTime(injID));
			}

			injID = InjectorID.Left;
			// Left injection sets volume, delay and integration, in milliseconds, for the first
			// injector.
			if (runningProtocol.GetInject(injID))
			{
				protocolLumi.vj1 = (short)runningProtocol.GetVolume(injID);
				protocolLumi.td1 = (int)(1000.00f * runningProtocol.GetDelay(injID));
				protocolLumi.ti1 = (short)(1000.00f * runningProtocol.GetIntegrationTime(injID));
			}

			Point point = runningProtocol.WellMapLocation(0, runningProtocol.WellMap);
			lock (currentStatus)
			{
				currentStatus.Row = point.Y;
				currentStatus.Column = point.X;
				currentStatus.ResultsFilename = runningProtocol.Filename;
			}

			Beltetro.LLC.Client.ConfigSettings.Application.Load();
			protocolLumi.rj1 = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Pump", "RunDisp1Rate", (short)4000);
			protocolLumi.rj2 = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Pump", "RunDisp2Rate", (short)2000);
			protocolLumi.ra1 = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Pump", "RunAsp1Rate", (short)6000);
			protocolLumi.ra2 = (short)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Pump", "RunAsp2Rate", (short)6000);

			totalWells = runningProtocol.WellMapTotal(0);
			// Kinetic reads drop the single integration times and use nk intervals of tik each,
			// with im set to 3.
			if (runningProtocol.Kinetics)
			{
				protocolLumi.ti1 = 0;
				protocolLumi.ti2 = 0;
				protocolLumi.tik = (short)(1000.00f * runningProtocol.KineticIntTime);
				protocolLumi.nk = (short)runningProtocol.KineticCount;
				protocolLumi.im = 3;
			}

			// Example: 1.0 s integration, 2.0 s left delay and a left injection give 500 + 1000 +
			// 2000 = 3500, plus 3000 = 6500 ms per well.
			if (protocolLumi.nk > 1)
				wellReadInterval = moveWellToWell + protocolLumi.nk * protocolLumi.tik;
			else
				wellReadInterval = moveWellToWell + protocolLumi.ti1 + protocolLumi.ti2 + protocolLumi.td1 + protocolLumi.td2;

			// extra time for each injection
			if (runningProtocol.GetInject(InjectorID.Right))
				wellReadInterval += 3000;
			if (runningProtocol.GetInject(InjectorID.Left))
				wellReadInterval += 3000;

			if (runningProtocol.MultiReadsPerWell)
			{
				if (runningProtocol.PlateRows == 2)
					wellReadInterval = wellReadInterval * 9;
				else
					wellReadInterval = wellReadInterval * 5;
			}

			try
			{
				ReadStarted(OperationType.Luminescence);
				instrumentClient.BeginReadLumi(lastStatus.LumoHeadIndex, runningProtocol.WellMapBits, protocolLumi,
					runningProtocol.MultiReadsPerWell,
					new Beltetro.LLC.Client.InstrumentCallback(ReadResult),
					new Beltetro.LLC.Client.InstrumentCallback(LumiReadComplete)
					);
			}
			catch (InvalidOperationException e)
			{
				ErrorStatus(e);
			}
			catch (Beltetro.LLC.Client.InstrumentErrorException e)
			{
				ErrorStatus(e);
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Waits until the fluorescence filter check passes, stops if the operator interrupted,
		/// then sets up a fixed 500 ms integration, estimates time per well and starts the read.
		/// </summary>
		private static void StartFluoRead()
		{
			// Spins on the UI thread until TestFluorFilter accepts the protocol, so the operator
			// can finish setting up the head.
			while (!UIManager.Instance().TestFluorFilter(runningProtocol)) // device is being set up
			{
				Application.DoEvents();
			}

			// An operator abort during the wait ends the read before anything starts.
			if (CurrentStatus.IsInterrupted)  // Operator abort
				return;

			instrumentClient.DetectPlate();

			Beltetro.LLC.Structures.PROT_FLUO parmSetFluo = new Beltetro.LLC.Structures.PROT_FLUO();
			parmSetFluo.ti = 500; // integration time

			Point point = runningProtocol.WellMapLocation(0, runningProtocol.WellMap);
			lock (currentStatus)
			{
				currentStatus.Row = point.Y;
				currentStatus.Column = point.X;
				currentStatus.ResultsFilename = runningProtocol.Filename;
			}

			totalWells = runningProtocol.WellMapTotal(0);
			// Two integrations per value: with ValuesPerWell 2 this is 500 + 2*500*2 = 2500 ms,
			// plus the two delay fields.
			wellReadInterval = moveWellToWell + runningProtocol.ValuesPerWell * parmSetFluo.ti * 2 + parmSetFluo.td1 + parmSetFluo.td2;

			if (runningProtocol.MultiReadsPerWell)
			{
				if (runningProtocol.PlateRows == 2)
					wellReadInterval = wellReadInterval * 9;
				else
					wellReadInterval = wellReadInterval * 5;
			}

			try
			{
				ReadStarted(OperationType.Fluorescence);
				instrumentClient.BeginReadFluo(lastStatus.FluoroHeadIndex, runningProtocol.WellMapBits, parmSetFluo,
					runningProtocol.MultiReadsPerWell,
					new Beltetro.LLC.Client.InstrumentCallback(ReadResult),
					new Beltetro.LLC.Client.InstrumentCallback(FluoReadComplete)
					);
			}
			catch (InvalidOperationException e)
			{
				ErrorStatus(e);
			}
			catch (Beltetro.LLC.Client.InstrumentErrorException e)
			{
				ErrorStatus(e);
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Callback for each batch of read results. It drains all pending results from the client
		/// into dataQueue. From the last sample index it estimates the current well, then updates
		/// the displayed row, column and seconds remaining.
		/// </summary>
		private static void ReadResult(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				// Get all of the result data points
				Beltetro.LLC.Structures.RESULT result, prev = null;
				// GetReadResult is called until it returns null, so one callback may queue several
				// results.
				while ((result = instrumentClient.GetReadResult()) != null)
				{
					lock (dataQueue.SyncRoot)
						dataQueue.Enqueue(result);
					prev = result;
				}
				// Update the progress bar
				if (prev != null)
				{
					lock (currentStatus)
					{
						int wellIndex = 0;
                        // Absorbance with two values per well maps si 7 to (7-2)/2 = 2. With one
                        // value, si 5 maps to 5. Other reads use (si+1)/ValuesPerWell, so si 5
                        // with 2 values is well 3.
                        if (runningProtocol.Type == OperationType.Absorbance)
                        {
                            if (runningProtocol.ValuesPerWell == 2)
                            {
                                if (prev.si > 3)
                                    wellIndex = (prev.si - 2) / runningProtocol.ValuesPerWell;
                            }
                            else if (prev.si > 1)
                            {
                                wellIndex = prev.si / runningProtocol.ValuesPerWell;
                            }
                        }
                        else
                        {
                            wellIndex = (prev.si + 1) / runningProtocol.ValuesPerWell;
                        }

                        // Kinetic and multi-read layouts override the index above: kinetics divide
                        // si+1 by KineticCount, and multi-read divides si by 9 or 5.
                        if (runningProtocol.Kinetics)
							wellIndex = (prev.si + 1) / runningProtocol.KineticCount;

						if (runningProtocol.MultiReadsPerWell)
						{
							if (runningProtocol.PlateRows == 2)
								wellIndex = prev.si / 9;
							else
								wellIndex = prev.si / 5;
						}

						Point point = runningProtocol.WellMapLocation(wellIndex, runningProtocol.WellMap);
                        currentStatus.Row = point.Y;
						currentStatus.Column = point.X;
						// Seconds left: with 96 wells, well 40 and 1500 ms per well,
						// (96-40)*1500/1000 = 84.
						currentStatus.TimeRemaining = (totalWells - wellIndex) * wellReadInterval / 1000;
						if (currentStatus.TimeRemaining < 0)
							currentStatus.TimeRemaining = 0;
						StatusComplete();
					}
				}
			}
			catch (Exception e)
			{
				// A failure here ends the run with RunError -1 and publishes the exception.
				currentStatus.RunState = RunState.RunComplete;
				currentStatus.RunError = -1;
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// After a fluorescence read it ends the read and starts the move to the Steps target;
		/// PlateMoveComplete then sends the plate home.
		/// </summary>
		private static void FluoReadComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				lock (currentStatus)
				{
					instrumentClient.EndReadFluo();
					instrumentClient.BeginMovePlate(Beltetro.LLC.Structures.PlateTargets.Steps, 700, 700,
						new Beltetro.LLC.Client.InstrumentCallback(PlateMoveComplete));
				}
			}
			catch (Exception e)
			{
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Marks a read as running, sets the total time estimate and clears the result queue. It is
		/// called just before the client read starts.
		/// </summary>
		private static void ReadStarted(OperationType operationType)
		{
			lock (currentStatus)
			{
				currentStatus.IsReading = true;
				currentStatus.RunState = RunState.Running;
				currentStatus.OperationType = operationType;
				// Five seconds plus the per-well estimate: 96 wells at 1000 ms gives 5 + 96 = 101
				// s.
				currentStatus.TotalTime = 5 + totalWells * wellReadInterval / 1000;
				currentStatus.TimeRemaining = currentStatus.TotalTime;
				StatusComplete();
			}

			// Clearing after the status update means earlier results are discarded before new ones
			// arrive.
			lock (dataQueue.SyncRoot)
				dataQueue.Clear();
		}

		/// <summary>
		/// Cancels the current action. A run still starting, for example waiting on a delay timer
		/// or the PMT, is completed without touching the instrument. Otherwise the client's action
		/// is aborted.
		/// </summary>
		public static void StopAction()
		{

			// Disposing the timer stops a pending delayed start from firing later.
			if (currentStatus.RunState == RunState.StartingRun)
			{
				if (delayedRunTimer != null)
				{
					delayedRunTimer.Dispose();      // delete the timer
					delayedRunTimer = null;
				}
				lock (currentStatus)
				{
					currentStatus.RunState = RunState.RunComplete;
					currentStatus.RunError = 0;
					StatusComplete();
					return;
				}
			}
			try
			{
				// IsReading is cleared without publishing; the abort callbacks publish the final
				// state.
				currentStatus.IsReading = false;
				instrumentClient.AbortAction();
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Sets or clears the interrupt flag that ExecuteScript and StartFluoRead check.
		/// </summary>
		public static void InterruptAction(bool state)
		{

			lock (currentStatus)
			{
				currentStatus.IsInterrupted = state;
				StatusComplete();
			}
		}

		/// <summary>
		/// Luminescence counterpart of FluoReadComplete: ends the read and starts the Steps move.
		/// </summary>
		private static void LumiReadComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				lock (currentStatus)
				{
					instrumentClient.EndReadLumi();
					instrumentClient.BeginMovePlate(Beltetro.LLC.Structures.PlateTargets.Steps, 700, 700,
						new Beltetro.LLC.Client.InstrumentCallback(PlateMoveComplete));
				}
			}
			catch (Exception e)
			{
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Turns an exception into a run error code and publishes it. Abort gives -2,
		/// InstrumentErrorException gives its own ErrorCode, anything else -1. The type match is
		/// exact, so derived exception types get -1.
		/// </summary>
		private static void HandleRunError(Exception e)
		{
			int error = -1;
			// The run is marked complete in every case, so waiting loops stop.
			if ((e.GetType() == typeof(Beltetro.LLC.Client.InstrumentAbortException)))
				error = -2;
			else if (e.GetType() == typeof(Beltetro.LLC.Client.InstrumentErrorException))
				error = ((Beltetro.LLC.Client.InstrumentErrorException)e).ErrorCode;

			currentStatus.RunState = RunState.RunComplete;
			currentStatus.RunError = error;

			ErrorStatus(e);
		}

		/// <summary>
		/// Second step after a read: ends the Steps move and starts the move home. If either fails,
		/// the error is recorded and the door is closed, with any failure of that ignored.
		/// </summary>
		private static void PlateMoveComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndMovePlate();
				instrumentClient.BeginMovePlate(Beltetro.LLC.Structures.PlateTargets.Home, 0, 0,
					new Beltetro.LLC.Client.InstrumentCallback(ReadHomeComplete));
			}
			catch (Exception e)
			{
				HandleRunError(e);
				// home the plate before completing
				try
				{
					// Called directly on the client, so doorCallback and doorClosing are not
					// touched.
					instrumentClient.CloseDoor(true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Completes a shake, pausing one second before publishing RunComplete with no error.
		/// </summary>
		private static void PlateShakeCompleted(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndShakePlate();
				Thread.Sleep(1000);
				lock (currentStatus)
				{
					currentStatus.IsShaking = false;
					currentStatus.RunState = RunState.RunComplete;
					currentStatus.RunError = 0;
					StatusComplete();
				}
			}
			catch (Exception e)
			{
				currentStatus.IsShaking = false;
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Completes an incubation; RunError stays -3 when the operator chose to continue despite
		/// the temperature warning.
		/// </summary>
		private static void IncubationCompleted(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndIncubate();
				lock (currentStatus)
				{
					currentStatus.IsIncubating = false;
					currentStatus.RunState = RunState.RunComplete;
					if (runningProtocol.Result != -3)
						currentStatus.RunError = 0;
					StatusComplete();
				}
			}
			catch (Exception e)
			{
				currentStatus.IsIncubating = false;
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Last step of a read. A repeat run goes back to StartingRun so another repeat can begin;
		/// otherwise the run is marked complete.
		/// </summary>
		private static void ReadHomeComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				instrumentClient.EndMovePlate();
				// RepeatRun comes from instrumentRun, which StartRun initialized from the
				// protocol.
				if (instrumentRun.RepeatRun)
				{
					lock (currentStatus)
					{
						currentStatus.IsReading = false;
						currentStatus.RunState = RunState.StartingRun;
						currentStatus.RunError = 0;
						StatusComplete();
					}
				}
				else
				{
					lock (currentStatus)
					{
						currentStatus.IsReading = false;
						currentStatus.RunState = RunState.RunComplete;
						currentStatus.RunError = 0;
						StatusComplete();
					}
				}
			}
			catch (Exception e)
			{
				HandleRunError(e);
				// close the door before completing
				try
				{
					instrumentClient.CloseDoor(true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Absorbance counterpart of FluoReadComplete: ends the read and starts the Steps move.
		/// </summary>
		private static void AbsReadComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				lock (currentStatus)
				{
					instrumentClient.EndReadAbs();
					instrumentClient.BeginMovePlate(Beltetro.LLC.Structures.PlateTargets.Steps, 700, 700,
						new Beltetro.LLC.Client.InstrumentCallback(PlateMoveComplete));
				}
			}
			catch (Exception e)
			{
				HandleRunError(e);
			}
		}

		/// <summary>
		/// Reads the door state from the sensors. It reports Closed while the client is busy or
		/// when reading fails, so callers cannot tell those cases from a truly closed door.
		/// </summary>
		public static DoorState DoorClosedSensor()
		{
			try
			{
				if (Busy)
					return DoorState.Closed;

				Beltetro.LLC.Structures.OINT oSensors = instrumentClient.ReadSensors();

				DoorState state = DoorState.Closed;
				// With the door sensor open, y_door 0 means OpenManual and any other value
				// OpenPlate.
				if (oSensors.door_closed == 0)
				{
					if (oSensors.y_door == 0)
					{
						state = DoorState.OpenManual;
					}
					else
					{
						state = DoorState.OpenPlate;
					}
				}

				return state;
			}
			catch
			{
				return DoorState.Closed;
			}
		}
		/// <summary>
		/// Door move with no completion handler; an earlier handler in doorCallback is replaced by
		/// null.
		/// </summary>
		public static void CloseDoor(bool close)
		{
			CloseDoor(close, null);
		}
		/// <summary>
		/// Opens (false) or closes (true) the door and stores the handler for CloseDoorComplete.
		/// While busy it returns at once, so neither the door nor the handler changes.
		/// </summary>
		public static void CloseDoor(bool close, EventHandler callback)
		{
			try
			{
				// Can't do anything if busy
				if (Busy)
					return;
				// Both fields are set before the call so the completion sees this request's
				// values.
				doorCallback = callback;
				doorClosing = close;
				instrumentClient.BeginCloseDoor(close, new Beltetro.LLC.Client.InstrumentCallback(CloseDoorComplete));
			}
            catch (InvalidOperationException)
            {
                // This happens when we close the door after a meltdown - we can ignore this		
                // do not overlay current status with this error
            }
            catch (Exception e)
            {
                ErrorStatus(e);
            }
        
		}

		/// <summary>
		/// Door completion: sets Plate from the client's answer, returns to Ready after an open,
		/// records the door state and then calls the stored handler. Any exception, including one
		/// from the handler, resets Plate and RunState and is published.
		/// </summary>
		private static void CloseDoorComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				bool doorClosedState = instrumentClient.EndCloseDoor();

				lock (currentStatus)
				{
					// EndCloseDoor's result is stored as plate presence.
					currentStatus.Plate = doorClosedState;
					if (!doorClosing)
					{
						currentStatus.RunState = RunState.Ready;
					}
					currentStatus.DoorClosed = doorClosing;
					StatusComplete();
				}

				// The handler runs on the callback thread inside this try block, so its exceptions
				// are caught below.
				if (doorCallback != null)
					doorCallback(null, null);
			}
			catch (Exception e)
			{
				// For the no-plate error from DoorClosed_Handler, DoorClosed keeps the value just
				// set.
				if (e.Message != noPlateMessage)
				{
					currentStatus.DoorClosed = false;
				}
				currentStatus.Plate = false;
				currentStatus.RunState = RunState.Ready;

				ErrorStatus(e);
			}
		}

		/// <summary>
		/// Returns false only when the client call throws; success only means the request was
		/// issued.
		/// </summary>
		internal static bool SetSleepMode(bool state)
		{
			try
			{
                instrumentClient.SetSleepMode(state); // Async
				return true;
			}
			catch (Exception)
			{
                return false;
			}
		}

		/// <summary>
		/// Pump sequences are delegated entirely to the pump helper built in Initialize.
		/// </summary>
		public static void StartPumpSequence(Modulus.InjectorSetup.InjectorOptions injectors, Modulus.InjectorSetup.ActionOptions pumpAction, int flushCycles, PumpCallback pumpCallback)
		{
			instrumentPump.StartPumpSequence(injectors, pumpAction, flushCycles, pumpCallback);
		}

		public static void StopPumpSequence()
		{
			instrumentPump.StopPumpSequence();
		}

		/// <summary>
		/// Called by the pump helper to publish its state.
		/// </summary>
		internal static void PumpStatus(RunState runState)
		{
			lock (currentStatus)
			{
				currentStatus.PumpState = runState;
				StatusComplete();
			}
		}

		/// <summary>
		/// Publishes a heater state change, then raises HeaterActivationChange while still holding
		/// the status lock.
		/// </summary>
		internal static void HeaterStatus(HeaterState heaterstate)
		{
			lock (currentStatus)
			{
				currentStatus.HeaterState = heaterstate;
				StatusComplete();

				// notify listeners of the heater activation change
				if (HeaterActivationChange != null)
				{
					// Handlers run inside the lock, so one that waits on another thread locking
					// currentStatus would block.
					HeaterActivationChange();
				}

			}
		}

		public static void ClearPumpError()
		{
			lock (currentStatus)
			{
				currentStatus.PumpError = null;
				StatusComplete();
			}
		}

		public static void ClearError()
		{
			lock (currentStatus)
			{
				currentStatus.Error = null;
				StatusComplete();
			}
		}

		/// <summary>
		/// When the client loses the instrument, resets availability, plate, door, PMT and heater
		/// state, raises HeaterActivationChange, and starts initialization again.
		/// </summary>
		private static void OnUninitialized(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			lock (currentStatus)
			{
				// Reset the state
				currentStatus.RunState = RunState.NotDetected;
				currentStatus.Injector1Available = false;
				currentStatus.Injector2Available = false;
				currentStatus.Plate = false;
				currentStatus.DoorClosed = false;

				// Disable PMT
				instrumentPMT.Clear(ref currentStatus);
				currentStatus.HeaterState = HeaterState.Deactivated;

				StatusComplete();

				// we do not know what happened to the heater, and we want to prevent doing an experiment with heater on
				if (HeaterActivationChange != null)
				{
					HeaterActivationChange();
				}


			}

			// Re-initialization begins after the lock is released, so the reset state is already
			// published.
			InitializeClient(instrumentClient);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public static void Dispose()
		{
			// Releases the client; Initialize must run again before further calls.
			instrumentClient.Dispose();
		}

		/// <summary>
		/// Builds a file name from the prefix, label, local date and time, replacing '/' and ':'
		/// with '-' so the name has no path or drive separators.
		/// </summary>
		public static string BuildResultFilename(Protocol protocol)
		{
			string label = protocol.Label;

			DateTime now = DateTime.Now;
			string date = now.ToShortDateString();
			date = date.Replace('/', '-');

			string time = now.ToLongTimeString();
			time = time.Replace(':', '-');

			// the prefix is entered on the results screen, so it is added here.
			string result = (protocol.Prefix + "_" + label + "_" + date + "_" + time);
			// The date and time text follows the device's culture settings, so other separators
			// pass through unchanged.
			return result;
		}

		/// <summary>
		/// Starts sending firmware files and marks the status as Updating; completion goes to
		/// LDFUpdateComplete.
		/// </summary>
		public static void SendFiles(FileInfo[] LDFFiles)
		{
			try
			{
				instrumentClient.BeginLDFUpdate(LDFFiles, new Beltetro.LLC.Client.InstrumentCallback(LDFUpdateComplete));
				lock (currentStatus)
					currentStatus.RunState = RunState.Updating;
				StatusComplete();
			}
			catch (Exception e)
			{
				ErrorStatus(e);
			}
		}
		/// <summary>
		/// Ends the transfer. Success clears the LDFUpdate flag, saves the settings and reports
		/// UpdateComplete; failure reports NotDetected and the error. The client is disposed in
		/// either case.
		/// </summary>
		private static void LDFUpdateComplete(Beltetro.LLC.Client.InstrumentClient instrumentClient)
		{
			try
			{
				try
				{
					instrumentClient.EndLDFUpdate();

					// Saving the flag as false lets the next Initialize proceed past its update
					// check.
					Beltetro.LLC.Client.ConfigSettings.Application.SetValue("UserInterface", "LDFUpdate", false);
					Beltetro.LLC.Client.ConfigSettings.Application.Save();

					lock (currentStatus)
						currentStatus.RunState = RunState.UpdateComplete;
					StatusComplete();
				}
				catch (Exception e)
				{
					lock (currentStatus)
						currentStatus.RunState = RunState.NotDetected;
					StatusComplete();

					ErrorStatus(e);
				}
			}
			finally
			{
				// Disposes the client even after success, so Initialize must create a new one
				// before the instrument is used again.
				if (instrumentClient != null)
				{
					instrumentClient.Dispose();
				}
			}
		}
	}
}
