using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using Beltetro.LLC.Structures;
using Beltetro.SerialProtocol;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Drives the instrument through a PresentationClient. Only one LLCAction runs at a time. A
	/// Begin method fills the slot; the matching End method waits, clears the slot and rethrows any
	/// failure. State fields are guarded by lock(this).
	/// </summary>
	public class LLCClient : InstrumentClient
	{
		/// <summary>
		/// Length of each pmap segment exchanged with the NVD protocol, in characters of the hex
		/// string.
		/// </summary>
		const int nvdSegmentLength = 96;
		/// <summary>
		/// Hex text of a zero byte; marks the end of the stored dictionary.
		/// </summary>
		const string nvdStringTerminator = "00";

		bool disposed;
		bool initialized;
		bool pumpsInitialized;
		bool uninitializing;
		Queue resultQueue = new Queue();
		LLCAction currentAction;
		PresentationClient presentationClient;
		MonitorForm monitorForm;
		ManualResetEvent monitorCreated = new ManualResetEvent(false);

		/// <summary>Creates a LLCClient object with a newly allocated PresentationClient.</summary>
		public LLCClient()
		{
			this.presentationClient = new PresentationClient();
		}

		/// <summary>Creates a LLCClient object with the given PresentationClient.</summary>
		public LLCClient(PresentationClient client)
		{
			this.presentationClient = client;
		}

		void CreateMonitor()
		{
			if (this.monitorForm == null)
				this.monitorForm = new MonitorForm(this);
		}

		/// <summary>
		/// monitorCreated is set only after the form exists, so a waiting thread can use
		/// monitorForm. Application.Run then blocks this thread until the form closes.
		/// </summary>
		void MonitorThread()
		{
			this.monitorForm = new MonitorForm(this);
			this.monitorCreated.Set();
			Application.Run(this.monitorForm);
		}

		#region InstrumentClient

		public override void Dispose()
		{
			MonitorForm monitorFormRef = null;
			InstrumentAction currentActionRef = null;
			// References are taken under the lock and disposed after it is released, so the lock
			// is not held during their disposal. A second call finds disposed set and does
			// nothing.
			lock (this)
			{
				if (!this.disposed)
				{
					this.disposed = true;
					this.initialized = false;
					this.pumpsInitialized = false;
					this.ClearUninitialized();
					this.monitorCreated.Close();
					this.presentationClient.Dispose();
					if (this.currentAction != null)
					{
						currentActionRef = this.currentAction;
						this.currentAction = null;
					}
					if (this.monitorForm != null)
					{
						monitorFormRef = this.monitorForm;
						this.monitorForm = null;
					}
				}
			}

			if (currentActionRef != null)
				currentActionRef.Dispose();
			if (monitorFormRef != null)
				monitorFormRef.Dispose();
		}

		/// <summary>
		/// Null until ShowForm or the monitor thread creates the form, and again after Dispose.
		/// </summary>
		public override Form Form
		{
			get { return this.monitorForm; }
		}

		public override void ShowForm(bool show)
		{
			// Created lazily on the calling thread, which then owns the form's window.
			CreateMonitor();
			if (show)
			{
				monitorForm.Visible = true;
				// A maximized window stays maximized; a minimized one is restored to normal.
				if (monitorForm.WindowState != FormWindowState.Maximized)
					monitorForm.WindowState = FormWindowState.Normal;
				monitorForm.BringToFront();
			}
			else
			{
				monitorForm.SendToBack();
				monitorForm.Visible = false;
			}
		}

		#endregion

		#region LLCClient

		internal PresentationClient PresentationClient
		{
			get { return this.presentationClient; }
		}

		#endregion

		#region Native Instrument
		/// <summary>
		/// True if the instrument is synchronously initialized.
		/// </summary>
		public override bool Initialized
		{
			get
			{
				lock (this)
					return this.initialized;
			}
		}

		/// <summary>
		/// True if the instrument pumps are initialized.
		/// </summary>
		public override bool PumpsInitialized
		{
			get
			{
				lock (this)
					return this.pumpsInitialized;
			}
		}

		/// <summary>
		/// Activates the PMT
		/// </summary>
		/// <param name="state">
		/// Pass true to activate the PMT,
		/// false to deactivate.
		/// </param>
		public override void ActivatePMT(bool state)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new ActivatePMTAction(state), null);
			this.EndAction();
		}

		/// <summary>
		/// Activates the heater.
		/// </summary>
		public override void ActivateHeater(float targetTemp)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new ActivateHeatAction(targetTemp), null);
			this.EndAction();
		}

        /// <summary>
        /// Activates the heater 
        /// </summary>
        /// <param name="tcs">contains target temperature as float data member</param>
        public override void ActivateHeater(TCS tcs)
        {
            if (!this.Initialized)
                throw new InvalidOperationException("Instrument is not initialized.");

            this.BeginAction(new ActivateHeatAction(tcs), null);
            this.EndAction();
        }

		/// <summary>
		/// Reads the status of the various sensors
		/// </summary>
		public override OINT ReadSensors()
		{
			OINT sensorInfo = new OINT();
			// Only door_closed and y_door are filled in; other OINT fields keep their defaults.
			this.presentationClient.Query(sensorInfo, "door_closed", "y_door");
			return sensorInfo;
		}

		/// <summary>
		/// Reads the temperature of the heater
		/// </summary>
		public override float ReadTemperature()
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			TCS tcs = new TCS();
			this.presentationClient.Query(tcs, "r0", "r1");

			// A negative reading on either channel means no heater is connected.
			if (tcs.r0 < 0 || tcs.r1 < 0)
			{
				throw new InvalidOperationException("There is no heater detected or heater is disconnected");
			}

			// r0 is tenths of a degree Fahrenheit; the result is Celsius. r0 = 986 gives 98.6 F,
			// and (98.6 - 32) / 9 * 5 = 37.0 C.
			float temp = tcs.r0 / 10.0f;
			temp = ((temp - 32.0f) / 9.0f) * 5.0f;

			return temp;
		}

		/// <summary>
		/// Reads the contents of the Non Volatile Dictionary from memory.
		/// </summary>
		/// <returns>Returns the contents of the Non Volatile Dictionary as a string.</returns>
		public override string ReadNonVolatileDictionary()
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			NVD nvd = new NVD();
            OPMODE opmode = new OPMODE();

            nvd.irw = -1;  // reset DIO to 0
            this.presentationClient.Command(nvd, "irw");

            opmode.prot = "NVD";   // call protocol 
            opmode.go = 1;
            this.presentationClient.Command(opmode,"prot","go");

            while (this.presentationClient.Query(opmode, "go") > 0)  // wait until done
            {
                Thread.Sleep(100);
            };

            string dest = "";
            // Each pass sets irw 0 and runs NVD to fetch the next segment into pmap. The loop ends
            // when the text ends with the terminator, or when the first pass returns nothing.
            do
            {
                nvd.irw = 0;
                this.presentationClient.Command(nvd, "irw");

        		opmode.prot = "NVD";	// call protocol
                opmode.pmap = ""; //clears pmap for next use
                opmode.go = 1;
				this.presentationClient.Command(opmode, "prot", "go");
                while (this.presentationClient.Query(opmode, "go") > 0)  // wait until done
                {
                    Thread.Sleep(100);
                };
                this.presentationClient.Query(opmode, "pmap");
                dest += opmode.pmap;
            } while (!dest.EndsWith(nvdStringTerminator)&&dest.Length!=0);

            string convert = AsciiHexHelper.AsciiHexToString(dest);
            return convert.Split('\0')[0];     // the text ends at the terminator
		}

		/// <summary>
		/// Writes a given string to the NVD.
		/// </summary>
		public override void WriteNonVolatileDictionary(string contents)
		{
            NVD nvd = new NVD();
            OPMODE opmode = new OPMODE();

            // Hex-encodes the contents and cuts the result into pieces of at most nvdSegmentLength
            // characters.
            List<string> list = AsciiHexHelper.SplitToLength(AsciiHexHelper.StringToAsciiHex(contents), LLCClient.nvdSegmentLength);

            // The stored text must end with the terminator. Empty contents write only "00". A
            // short last segment gets "00" appended. A full 96-character last segment is followed
            // by a separate "00" segment. E.g. 100 hex characters are sent as 96, then 4 + "00" =
            // 6.
            if (list.Count == 0)
            {
                list.Add(LLCClient.nvdStringTerminator);
            }
            else if (!list[list.Count - 1].EndsWith(LLCClient.nvdStringTerminator))
            {
                if (list[list.Count - 1].Length < LLCClient.nvdSegmentLength)
                {
                    list[list.Count - 1] += LLCClient.nvdStringTerminator;
                }
                else
                {
                    list.Add(LLCClient.nvdStringTerminator);
                }
            }

            nvd.irw = -1; // reset DIO to 0
            presentationClient.Command(nvd, "irw");

            opmode.prot = "NVD";	// call protocol
            opmode.go = 1;
            presentationClient.Command(opmode,"prot", "go");

            while (presentationClient.Query(opmode, "go") > 0)  // wait until done
            {
                Thread.Sleep(100);
            };
			
            // Each segment is sent as irw 1 followed by an NVD run carrying it in pmap, in list
            // order.
            foreach (string segment in list)
            {
                nvd.irw = 1;
                presentationClient.Command(nvd, "irw");

                opmode.prot = "NVD";
                opmode.pmap = segment;
                opmode.go = 1;
                presentationClient.Command(opmode, "prot","pmap","go");

                while (presentationClient.Query(opmode, "go") > 0) //wait until done
                {
                    Thread.Sleep(100);
                };
            }
            // The session is closed and reinitialized after writing, which takes at least one
            // second. A failure there propagates from this method.
            this.DisconnectAndConnect();
            
        }

		/// <summary>
		/// Starts an asynchronous initialize operation.
		/// </summary>
		public override void BeginInitialize(InstrumentCallback completeCallback)
		{
			// A null port means auto-detect, waiting for communications.
			this.BeginInitialize(null, true, completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous initialize operation.
		/// </summary>
		public override void EndInitialize()
		{
			// The connection is marked open only if the initialize action finished without
			// throwing; otherwise Initialized stays false.
			this.EndAction();
			this.OpenConnection();
		}

		/// <summary>
		/// Starts an asynchronous initialize operation with the given parameters.
		/// </summary>
		/// <param name="portName">Name of the serial port used. Pass null or empty string to auto-detect. Not supported on CE.</param>
		/// <param name="wait">Whether to wait for communications when auto-detecting, or close all ports in use when specifying a port name.</param>
		/// <seealso cref="BeginInitialize"/>
		public void BeginInitialize(string portName, bool wait, InstrumentCallback completeCallback)
		{
			if (this.Initialized)
				throw new InvalidOperationException("Instrument is already initialized.");

			this.BeginAction(new InitializeAction(portName, wait), completeCallback);
		}

		/// <summary>
		/// Synchronously initializes the instrument by opening communications with it.
		/// <param name="portName">Name of the serial port used. Pass null or empty string to auto-detect. Not supported on CE.</param>
		/// <param name="wait">Whether to wait for communications when auto-detecting, or close all ports in use when specifying a port name.</param>
		/// </summary>
		public void Initialize(string portName, bool wait)
		{
			this.BeginInitialize(portName, wait, null);
			this.EndInitialize();
		}

		/// <summary>
		/// Starts an asynchronous detect instrument configuration operation.
		/// </summary>
		public override void BeginDetectConfig(InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new DetectConfigAction(), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous detect instrument configuration operation.
		/// </summary>
		public override InstrumentConfig EndDetectConfig()
		{
			// The slot is already cleared when this cast runs. Pairing the wrong End method with a
			// Begin throws InvalidCastException and loses the result.
			DetectConfigAction action = (DetectConfigAction)this.EndAction();
			return action.Config;
		}

		/// <summary>
		/// Starts an asynchronous detect head parameters operation.
		/// </summary>
		public override void BeginDetectHead(string headType, InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new DetectHeadAction(headType), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous detect head parameters operation.
		/// </summary>
		public override object EndDetectHead()
		{
			DetectHeadAction action = (DetectHeadAction)this.EndAction();
			return action.HeadParams;
		}

		/// <summary>
		/// Starts an asynchronous operation to read the instrument sensors.
		/// </summary>
		public override void BeginReadSensors(InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new ReadSensorsAction(), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to read the instrument sensors.
		/// </summary>
		public override Beltetro.LLC.Structures.OINT EndReadSensors()
		{
			ReadSensorsAction action = (ReadSensorsAction)this.EndAction();
			return action.SensorStatus;
		}

		/// <summary>
		/// Starts an asynchronous machine plate detect operation.
		/// </summary>
		public override void BeginDetectPlate(InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new PlateDetectAction(), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous machine plate detect operation.
		/// </summary>
		public override int EndDetectPlate()
		{
			PlateDetectAction action = (PlateDetectAction)this.EndAction();
			return action.PlateStatus;
		}

		/// <summary>
		/// Starts an asynchronous set sleep mode operation.
		/// </summary>
		public override void BeginSetSleepMode(bool state, InstrumentCallback completCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new SleepModeAction(state), completCallback);
		}

		/// <summary>
		/// Ends an asynchronous set machine plate sleep mode operation.
		/// </summary>
		public override void EndSetSleepMode()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous move machine plate operation.
		/// </summary>
		public override void BeginMovePlate(PlateTargets target, int row, int col, InstrumentCallback completCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new PlateMoveAction(target, row, col), completCallback);
		}

		/// <summary>
		/// Ends an asynchronous move machine plate operation.
		/// </summary>
		public override void EndMovePlate()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous shake machine plate operation.
		/// </summary>
		/// <remarks>
		/// Setting vx to Int16.MaxValue is a special case. The instrument will shake at the last determined
		/// resonant frequency for the head type and this parameter will ignored.
		/// </remarks>
		public override void BeginShakePlate(PlateTargets target, int row, int col, int vx, int shakeTime, TimeElapsedCallback timerCallback, InstrumentCallback completCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new PlateShakeAction(target, row, col, vx, shakeTime, timerCallback), completCallback);
		}

		/// <summary>
		/// Ends an asynchronous shake machine plate operation.
		/// </summary>
		public override void EndShakePlate()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous close door operation.
		/// </summary>
		public override void BeginCloseDoor(bool close, InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.BeginAction(new CloseDoorAction(close), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous close door operation.
		/// </summary>
		public override bool EndCloseDoor()
		{
			CloseDoorAction action = (CloseDoorAction)this.EndAction();
			return action.Plate;
		}

		/// <summary>
		/// Starts an asynchronous operation to find the step positions of each well in the currently
		/// loaded plate.
		/// </summary>
		/// <remarks>
		/// Usually the protocol parameter is an LUMI_PROTOCOL, FLUO_PROTOCOL, 
		/// ABS_PROTOCOL, OR LUMIFLUO_PROTOCOL instance. The appropriate read parameters are copied from
		/// within the protocol. The gridCount must be three (3) for 96/384 well plates. No other
		/// combinations are allowed. Note that \"well #2\" is used for position calibration, while
		/// \"well #4\" is used in actual protocols.
		/// </remarks>
		/// <param name="target">Tells whether to search for and center at the well center (WELL_CTR) 
		/// or just center at the top left of the well (WELL_POS)</param>
		/// <param name="row">Which row to calibrate</param>
		/// <param name="column">Which column to calibrate</param>
		public override void BeginPositionCalibration(PlateTargets target, int row, int column, object protocol, 
			int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback, 
			InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");
			this.BeginAction(new PositionCalibrationAction(target, row, column, protocol, 
				gridCount, stepsBetweenSamples, readCallback), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to find the step positions of each well in the currently
		/// loaded plate.
		/// </summary>
		public override PLATE_REF EndPositionCalibration()
		{
			PositionCalibrationAction action = (PositionCalibrationAction)this.EndAction();
			return action.PlateReference;
		}

		/// <summary>
		/// Starts an asynchronous operation to pump fluids into or out of
		/// a liquid handling accessory.
		/// </summary>
		/// <param name="pumpProtocol">PUMP structure containing all required parameters for commanding
		/// the pumps.</param>
		public override void BeginPump(PUMP pumpProtocol, InstrumentCallback completeCallback)
		{
			if (pumpProtocol == null)
				throw new ArgumentNullException("pumpProtocol");
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");
			// The "I" action is allowed before the pumps are initialized; all other actions
			// require it.
			if (pumpProtocol.act != "I" && !this.PumpsInitialized)
				throw new InvalidOperationException("Pumps are not initialized.");

			this.BeginAction(new PumpAction(pumpProtocol), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to pump fluids into or out of
		/// a liquid handling accessory.
		/// </summary>
		public override void EndPump()
		{
			// Any pump action that completes marks the pumps initialized. Any failure clears the
			// flag before rethrowing, including an abort or disconnection.
			try
			{
				this.EndAction();
				this.pumpsInitialized = true;
			}
			catch
			{
				this.pumpsInitialized = false;
				throw;
			}
		}

		/// <summary>
		/// Starts an asynchronous operation to read luminescence from a
		/// single well or plate.
		/// </summary>
		/// <param name="headIndex">Which optics head to use. -1 for adapter plate.</param>
		/// <param name="plateMap">Which wells to read. Must be 96 or 384 bits.</param>
		/// <param name="lumiProtocol">PROT_LUMI structure containing all required parameters for reading luminescence.</param>
		/// <param name="multiReadsPerWell">True for multiple reads in each well, false for single read in each well.</param>
		/// <param name="readCallback">Callback method called whenever read results are completed.</param>
		/// <param name="completeCallback">Callback method called at the end of the read operation.</param>
		public override void BeginReadLumi(int headIndex, BitArray plateMap, PROT_LUMI lumiProtocol, 
			bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
		{
			if (plateMap == null)
				throw new ArgumentNullException("plateMap");
			if (lumiProtocol == null)
				throw new ArgumentNullException("lumiProtocol");
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			// Results of an earlier read are discarded before the new read starts, so
			// GetReadResult returns only this read's results.
			this.resultQueue.Clear();
			lock (this.sensorLock)
				this.BeginAction(new ReadLumiAction(headIndex, plateMap, lumiProtocol, multiReadsPerWell, readCallback), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to read luminescence from a
		/// single well or plate.
		/// </summary>
		public override void EndReadLumi()
		{
			this.EndAction();
		}

		/// <summary>
		/// Returns the latest results of a read lumi.
		/// </summary>
		[Obsolete("Use the GetReadResult method instead.")]
		public override RESULT GetLumiResult()
		{
			return this.GetReadResult();
		}

		/// <summary>
		/// Starts an asynchronous operation to read fluorescence from a
		/// single well or plate.
		/// </summary>
		/// <param name="headIndex">Which optics head to use. -1 for adapter plate.</param>
		/// <param name="plateMap">Which wells to read. Must be 96 or 384 bits.</param>
		/// <param name="fluoProtocol">PROT_FLUO used for reading fluorescence.</param>
		/// <param name="multiReadsPerWell">True for multiple reads in each well, false for single read in each well.</param>
		/// <param name="readCallback">Callback method called whenever read results are completed.</param>
		/// <param name="completeCallback">Callback method called at the end of the read operation.</param>
		/// <seealso cref="BeginReadLumi(int,BitArray,PROT_LUMI,bool,InstrumentCallback,InstrumentCallback)"/>
		public override void BeginReadFluo(int headIndex, BitArray plateMap, PROT_FLUO fluoProtocol, 
			bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
		{
			if (plateMap == null)
				throw new ArgumentNullException("plateMap");
			if (fluoProtocol == null)
				throw new ArgumentNullException("fluoProtocol");
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.resultQueue.Clear();
			this.BeginAction(new ReadFluoAction(headIndex, plateMap, fluoProtocol, multiReadsPerWell, readCallback), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to read fluorescence from a
		/// single well or plate.
		/// </summary>
		public override void EndReadFluo()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous operation to read absorption from a
		/// single well or plate.
		/// </summary>
		/// <param name="headIndex">Which optics head to use. -1 for adapter plate.</param>
		/// <param name="plateMap">Which wells to read. Must be 96 or 384 bits.</param>
		/// <param name="absProtocol">PROT_ABSB used for reading absorption.</param>
		/// <param name="multiReadsPerWell">True for multiple reads in each well, false for single read in each well.</param>
		/// <param name="readCallback">Callback method called whenever read results are completed.</param>
		/// <param name="completeCallback">Callback method called at the end of the read operation.</param>
		/// <seealso cref="BeginReadLumi(int,BitArray,PROT_LUMI,bool,InstrumentCallback,InstrumentCallback)"/>
		public override void BeginReadAbs(int headIndex, BitArray plateMap, PROT_ABSB absProtocol,
			bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
		{
			if (plateMap == null)
				throw new ArgumentNullException("plateMap");
			if (absProtocol == null)
				throw new ArgumentNullException("absProtocol");
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");

			this.resultQueue.Clear();
			this.BeginAction(new ReadAbsAction(headIndex, plateMap, absProtocol, multiReadsPerWell, readCallback), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to read absorption from a single well or plate.
		/// </summary>
		public override void EndReadAbs()
		{
			this.EndAction();
		}

		/// <summary>
		/// Dequeues a single result from a read operation.
		/// </summary>
		/// <returns>Next read result or null if no results are queued.</returns>
		public override RESULT GetReadResult()
		{
			// Locks SyncRoot because Queue is not synchronized. Returns null when empty instead of
			// letting Dequeue throw.
			lock (this.resultQueue.SyncRoot)
				return (this.resultQueue.Count > 0) ? (RESULT)this.resultQueue.Dequeue() : null;
		}

		/// <summary>
		/// Copy of a single result from a read operation.
		/// </summary>
		/// <returns>A copy of the next read result or null if no results are queued.</returns>
		public override RESULT GetReadResultWithoutDelete()
		{
			// Returns the queued object itself and leaves it at the head.
			lock (resultQueue.SyncRoot)
				return (resultQueue.Count > 0) ? (RESULT)resultQueue.Peek() : null;
		}

		/// <summary>
		/// Starts an asynchronous operation to update LDF files in the instrument.
		/// </summary>
		public override void BeginLDFUpdate(System.IO.FileInfo[] LDFFiles, InstrumentCallback completCallback)
		{
			// Unlike the other Begin methods, this does not require Initialized.
			this.BeginAction(new LDFUpdateAction(LDFFiles), completCallback);
		}

		/// <summary>
		/// Ends an asynchronous operation to update LDF files in the instrument.
		/// </summary>
		public override void EndLDFUpdate()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous incubate operation.
		/// </summary>
		/// <param name="incubateTime">Wait time in seconds</param>
		/// <param name="timerCallback">Callback method called as incubation time passes.</param>
		/// <param name="completeCallback">Callback method called at the end of the incubate operation.</param>
		public override void BeginIncubate(int incubateTime, TimeElapsedCallback timerCallback, InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");
			this.BeginAction(new IncubateAction(incubateTime, timerCallback), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous incubate operation.
		/// </summary>
		public override void EndIncubate()
		{
			this.EndAction();
		}

		/// <summary>
		/// Starts an asynchronous dispense operation.
		/// </summary>
		/// <param name="pumpIndex">Pump to use. AM:0, PF150:1, PF 400:2</param>
		/// <param name="dispVolume">Desired disp. volume in uL</param>
		/// <param name="speed">Tip speed in mm/s</param>
		/// <param name="dispMap">Plate map of selected wells</param>
		public override void BeginDispense(short pumpIndex, short dispVolume, short speed, string dispMap, InstrumentCallback completeCallback)
		{
			if (!this.Initialized)
				throw new InvalidOperationException("Instrument is not initialized.");
			this.BeginAction(new DispenseAction(pumpIndex, dispVolume, speed, dispMap), completeCallback);
		}

		/// <summary>
		/// Ends an asynchronous dispense operation.
		/// </summary>
		public override void EndDispense()
		{
			this.EndAction();
		}

		/// <summary>
		/// True if an instrument action is currently being performed.
		/// </summary>
		public override bool ActionRunning
		{
			get
			{
				lock (this)
					return this.currentAction != null;
			}
		}

		/// <summary>
		/// True if the instrument action has completed, or if no action is running.
		/// </summary>
		public override bool ActionComplete
		{
			get
			{
				// Also true when no action is running.
				lock (this)
					return this.currentAction == null || this.currentAction.IsComplete;
			}
		}

		/// <summary>
		/// Ends the current instrument action.
		/// </summary>
		/// <param name="waitForStop">True to wait until the action has stopped before returning.</param>
		public override void AbortAction(bool waitForStop)
		{
			InstrumentAction action = null;
			lock (this)
			{
				if (this.currentAction != null)
				{
					// Only the abort signal is given under the lock. Waiting happens outside it,
					// so other threads, such as one in EndAction, can still take the lock.
					this.currentAction.Abort();
					action = this.currentAction;
				}
			}

			if (waitForStop && action != null)
				action.WaitStopped();
		}

		/// <summary>
		/// True if the instrument action was aborted.
		/// </summary>
		public override bool ActionAborted
		{
			get
			{
				lock (this)
					return this.currentAction != null ? this.currentAction.IsAborted : false;
			}
		}

		/// <summary>
		/// Uninitializes the instrument client.
		/// </summary>
		/// <param name="waitForStop">True to wait until any aborted actions have stopped before uninitializing.</param>
		public override void Uninitialize(bool waitForStop)
		{
			bool uninitialized = false;
			InstrumentAction action = null;

			lock (this)
			{
				// With an action running, only the flag is set. The action fails at its next
				// CheckUninitialize. EndAction then closes the connection, raises Uninitialized
				// and throws.
				if (this.currentAction != null)
				{
					action = this.currentAction;
					this.uninitializing = true;
				}
				else if (this.initialized)
				{
					this.CloseConnection();
					uninitialized = true;
				}
			}

			// The event is raised outside the lock.
			if (uninitialized)
				this.InvokeUninitialized();

			if (waitForStop && action != null)
				action.WaitStopped();
		}

		void BeginAction(LLCAction action, InstrumentCallback callback)
		{
			lock (this)
			{
				if (this.disposed)
					throw new ObjectDisposedException(this.GetType().Name);

				// A second Begin before the matching End throws "Instrument Busy".
				if (this.currentAction != null)
					throw new InvalidOperationException("Instrument Busy");

				this.currentAction = action;
				// Started inside the lock, so no other thread sees the slot filled before the
				// action has started.
				this.currentAction.Start(this, callback);
			}
		}

		InstrumentAction EndAction()
		{
			bool uninitialize = false;
			Exception ex = null;
			InstrumentAction action = null;

			lock (this)
			{
				if (this.disposed)
					throw new ObjectDisposedException(this.GetType().Name);

				if (this.currentAction == null)
					throw new InvalidOperationException("No action is currently running.");

				action = this.currentAction;
			}

			// Waits outside the lock so AbortAction, Uninitialize and OnDisconnected can run
			// meanwhile. The action's exception is held until the slot has been cleared.
			try
			{
				action.WaitComplete();
			}
			catch (Exception x)
			{
				ex = x;
			}

			lock (this)
			{
				// Cleared on success and failure alike, so the next Begin can run.
				this.currentAction = null;
				if (this.uninitializing)
				{
					this.CloseConnection();
					uninitialize = true;
				}
			}

			if (uninitialize)
				this.InvokeUninitialized();
			action.Stop();

			// A disconnection during the action is reported instead of the action's own exception.
			if (uninitialize)
				throw new InvalidOperationException("Instrument was disconnected.");
			if (ex != null)
				throw ex;

			return action;
		}

		/// <summary>
		/// Must be paired with CloseConnection. Opening twice without a close subscribes
		/// OnDisconnected twice.
		/// </summary>
		void OpenConnection()
		{
			lock (this)
			{
				this.initialized = true;
				this.uninitializing = false;
				this.presentationClient.SessionClient.Disconnected += new SessionClient.DisconnectHandler(OnDisconnected);
			}
		}

		void CloseConnection()
		{
			lock (this)
			{
				// Removing a new delegate for the same method and target detaches the one added in
				// OpenConnection.
				this.presentationClient.SessionClient.Disconnected -= new SessionClient.DisconnectHandler(OnDisconnected);
				this.presentationClient.Disconnect();
				this.initialized = false;
				this.pumpsInitialized = false;
				this.uninitializing = false;
			}
		}

		public void DisconnectAndConnect()
		{
			CloseConnection();
			System.Threading.Thread.Sleep(1000);

			// Communications/SerialPort setting, defaulting to COM2 on Windows CE and COM1
			// elsewhere.
			string serialPort = (string)ConfigSettings.Application.GetValue("Communications",
				"SerialPort", Environment.OSVersion.Platform == PlatformID.WinCE ? "COM2" : "COM1");

			// Runs synchronously and bypasses BeginAction, so currentAction is neither checked nor
			// set.
			InitializeAction initializeAction = new InitializeAction(serialPort, true);
			initializeAction.ExecuteDirect(this.presentationClient, this);

			// Reached only if initialization succeeded. Otherwise the client stays closed with
			// Initialized false.
			OpenConnection();
		}

		/// <summary>
		/// Raised by the session. A running action is only flagged; otherwise the connection is
		/// closed and Uninitialized is raised outside the lock.
		/// </summary>
		void OnDisconnected(Beltetro.SerialProtocol.SessionClient sender)
		{
			bool uninitialized = false;
			lock (this)
			{
				if (this.currentAction != null)
					this.uninitializing = true;
				else if (this.initialized)
				{
					this.CloseConnection();
					uninitialized = true;
				}
			}
			if (uninitialized)
				InvokeUninitialized();
		}

		internal void CheckUninitialize()
		{
			lock (this)
			{
				// A lost connection is turned into the uninitializing flag, so EndAction will
				// close the connection and report the disconnection.
				if (this.initialized && !this.presentationClient.Connected)
					this.uninitializing = true;
				if (this.uninitializing)
					throw new InvalidOperationException("Instrument was disconnected.");
			}
		}

		/// <summary>
		/// GetReadResult and GetReadResultWithoutDelete access this queue under its SyncRoot.
		/// </summary>
		internal Queue ResultQueue
		{
			get { return this.resultQueue; }
		}

		#endregion
	}
}
