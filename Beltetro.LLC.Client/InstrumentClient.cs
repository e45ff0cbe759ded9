using System;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Abstract class representing a connection (client connection) to an instrument.
    /// </summary>
    public abstract class InstrumentClient : IDisposable
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        internal InstrumentClient()
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Gets a form representing the running client instance.
        /// </summary>
        public virtual System.Windows.Forms.Form Form
        {
            get
            {
                // The base class has no form; subclasses without a UI keep this null.
                return null;
            }
        }

        #region General Members

        /// <summary>
        /// Determines whether the UI form is to be shown.
        /// </summary>
        /// <param name="show"><c>true</c> to show the form; otherwise, <c>false</c>.</param>
        public virtual void ShowForm(bool show)
        {
        }

        /// <summary>
        /// Gets wheter the instrument is initialized.
        /// </summary>
        public virtual bool Initialized
        {
            get
            {
                // Unlike Dispose and Uninitialize, which do nothing by default, most members here
                // throw NotSupportedException until a subclass overrides them.
                throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// Switches the PMT on or off.
        /// </summary>
        /// <param name="state"><c>true</c> to switch the PMT on; <c>false</c> to switch it off.</param>
        public virtual void ActivatePMT(bool state)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Activates the heater.
        /// </summary>
        /// <param name="targetTemp">The target temp. <c>0</c> deactivates the heater.</param>
        public virtual void ActivateHeater(float targetTemp)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Activates the heater using the specified TCS structure.
        /// </summary>
        /// <param name="tcs">The TCS structure.</param>
        public virtual void ActivateHeater(Beltetro.LLC.Structures.TCS tcs)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Reads the current TCS temperature.
        /// </summary>
        /// <returns>The temperature.</returns>
        public virtual float ReadTemperature()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Reads the TCS non-volatile dictionary from the hardware.
        /// </summary>
        /// <returns>The NVD contents.</returns>
        public virtual string ReadNonVolatileDictionary()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Writes contents to the TCS non-volatile dictionary.
        /// </summary>
        /// <param name="contents">The contents.</param>
        public virtual void WriteNonVolatileDictionary(string contents)
        {
            throw (new NotSupportedException());
        }

        #endregion

        #region Initialize Members

        /// <summary>
        /// Gets whether the pumps are initialized.
        /// </summary>
        public virtual bool PumpsInitialized
        {
            get
            {
                throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// Initializes the instrument.
        /// </summary>
        /// <param name="completeCallback">This callback is called when the action is finished.</param>
        public virtual void BeginInitialize(InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the operation.
        /// </summary>
        public virtual void EndInitialize()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Initializes the instrument.
        /// </summary>
        public void Initialize()
        {
            // No callback is passed, so completion is seen only through EndInitialize. A subclass
            // has to override both BeginInitialize and EndInitialize, or this throws
            // NotSupportedException.
            this.BeginInitialize(null);
            this.EndInitialize();
        }

        #endregion

        #region Detect config

        /// <summary>
        /// Starts to scan for optical heads, pumps current firmware versions and available filters.
        /// </summary>
        /// <param name="completeCallback">This callback is called, when the action is finished.</param>
        public virtual void BeginDetectConfig(InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Complete the operation.
        /// </summary>
        /// <returns>The detected instrument configuration.</returns>
        public virtual InstrumentConfig EndDetectConfig()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Detects the config.
        /// </summary>
        public InstrumentConfig DetectConfig()
        {
            // Returns whatever EndDetectConfig produces; like the other synchronous wrappers it
            // passes a null callback.
            this.BeginDetectConfig(null);
            return this.EndDetectConfig();
        }

        #endregion

        #region Detect head

        /// <summary>
        /// Starts to scan for optical heads, pumps current firmware versions and available filters.
        /// </summary>
        /// <param name="headType">Type of the head.</param>
        /// <param name="completeCallback">This callback is called, when the action is finished.</param>
        public virtual void BeginDetectHead(string headType, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Starts to scan for optical heads, pumps current firmware versions and available filters.
        /// </summary>
        /// <param name="headType">The head type.</param>
        /// <param name="completeCallback">This callback is called, when the action is finished.</param>
        public virtual void BeginDetectHead(System.Type headType, InstrumentCallback completeCallback)
        {
            // Forwards only the short type name, e.g. typeof(Beltetro.LLC.Structures.HD_FLUO)
            // becomes "HD_FLUO". A null type throws NullReferenceException here.
            this.BeginDetectHead(headType.Name, completeCallback);
        }

        /// <summary>
        /// Complete the operation.
        /// </summary>
        /// <returns>The detected head.</returns>
        public virtual object EndDetectHead()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Detects the head.
        /// </summary>
        /// <param name="headType">Type of the head.</param>
        public object DetectHead(string headType)
        {
            this.BeginDetectHead(headType, null);
            return this.EndDetectHead();
        }

        /// <summary>
        /// Detects the head.
        /// </summary>
        /// <param name="headType">The head type.</param>
        public object DetectHead(System.Type headType)
        {
            // Goes through the Type overload, so a subclass that overrides that overload is
            // honored here; by default it ends in the string overload.
            this.BeginDetectHead(headType, null);
            return this.EndDetectHead();
        }

        #endregion

        #region ReadSensors

        /// <summary>
        /// Starts to read the sensors.
        /// </summary>
        /// <param name="completeCallback">This callback is called, when the action is finished.</param>
        public virtual void BeginReadSensors(InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }


        /// <summary>
        /// Complete the operation.
        /// </summary>
        /// <returns>The sensor values.</returns>
        public virtual Beltetro.LLC.Structures.OINT EndReadSensors()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// The sensorLock is used to allow only one thread to call ReadSensors at a time because the call
        /// attemps to complete the async operation from within a lock.
        /// </summary>
        internal object sensorLock = new object();

        /// <summary>
        /// Reads the sensors and completes the async operation.
        /// </summary>
        public virtual Beltetro.LLC.Structures.OINT ReadSensors()
        {
            // Use the sensorLock to insure that only one caller is using ReadSensors at a time.
            lock (sensorLock)
            {
                // The lock spans both Begin and End, so a second caller cannot start a read before
                // the first has collected its result. Calls made straight to BeginReadSensors do
                // not take this lock.
                this.BeginReadSensors(null);
                // Returning inside the lock still releases it, also when EndReadSensors throws.
                return this.EndReadSensors();
            }
        }

        #endregion

        #region DetectPlate

        /// <summary>
        /// Asynchronously detect plate.
        /// </summary>
        /// <param name="completeCallback">Called when the action is complete</param>
        public virtual void BeginDetectPlate(InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the detect plate action.
        /// </summary>
        /// <returns>Returns 1, if the plate is placed on the plate holder; otherwise 0.</returns>
        public virtual int EndDetectPlate()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Detects the plate.
        /// </summary>
        public int DetectPlate()
        {
            this.BeginDetectPlate(null);
            // Per the End contract, 1 means a plate is on the holder and 0 means none.
            return this.EndDetectPlate();
        }

        #endregion

        #region SleepMode

        /// <summary>
        /// Sets the instrument now state
        /// </summary>
        /// <param name="state"><c>true</c> to enable sleep mode, <c>false</c> to disable sleep mode</param>
        /// <param name="completeCallback">Called when the action is complete</param>
        public virtual void BeginSetSleepMode(bool state, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Sets the instrument now state.
        /// </summary>
        public virtual void EndSetSleepMode()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Sets the instrument now state
        /// </summary>
        /// <param name="state"><c>true</c> to enable sleep mode, <c>false</c> to disable sleep mode</param>
        public void SetSleepMode(bool state)
        {
            this.BeginSetSleepMode(state, null);
            this.EndSetSleepMode();
        }

        #endregion

        #region MovePlate

        /// <summary>
        /// Starts moving the plate holder.
        /// </summary>
        /// <param name="target">Defines the target area.</param>
        /// <param name="col">Column position</param>
        /// <param name="row">Row position</param>
        /// <param name="completeCallback">This callback is called, when the action is finished.</param>
        public virtual void BeginMovePlate(Beltetro.LLC.Structures.PlateTargets target, int row, int col, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the operation.
        /// </summary>
        public virtual void EndMovePlate()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Moves the plate holder.
        /// </summary>
        /// <param name="target">Defines the target area.</param>
        /// <param name="col">Column position</param>
        /// <param name="row">Row position</param>
        public virtual void MovePlate(Beltetro.LLC.Structures.PlateTargets target, int row, int col)
        {
            // Unlike most synchronous wrappers this one is virtual, so a subclass may replace the
            // Begin/End pairing. Arguments go in row, col order.
            this.BeginMovePlate(target, row, col, null);
            this.EndMovePlate();
        }

        #endregion

        #region ShakePlate

        /// <summary>
        /// Starts shaking the plate.
        /// </summary>
        /// <param name="target">Defines the target area.</param>
        /// <param name="col">Column position</param>
        /// <param name="row">Row position</param>
        /// <param name="vx">Velocity in step per second.</param>
        /// <param name="shakeTime">Shake Time</param>
        /// <param name="timerCallback">This callback is invoked approximately every 200ms.</param>
        /// <param name="completeCallback">This callback is invoked, when the action is completed.</param>
        public virtual void BeginShakePlate(Beltetro.LLC.Structures.PlateTargets target, int row, int col, int vx, int shakeTime, TimeElapsedCallback timerCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the operation.
        /// </summary>
        public virtual void EndShakePlate()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Shakes the plate.
        /// </summary>
        /// <param name="target">Defines the target area.</param>
        /// <param name="col">Column position</param>
        /// <param name="row">Row position</param>
        /// <param name="vx">Velocity in step per second.</param>
        /// <param name="shakeTime">Shake Time</param>
        public virtual void ShakePlate(Beltetro.LLC.Structures.PlateTargets target, int row, int col, int vx, int shakeTime)
        {
            // Neither a timer nor a completion callback is passed, so no progress is reported.
            this.BeginShakePlate(target, row, col, vx, shakeTime, null, null);
            this.EndShakePlate();
        }

        #endregion

        #region Incubate

        /// <summary>
        /// Starts to incubate the plate holder.
        /// </summary>
        /// <param name="incubateTime">Incubate Time.</param>
        /// <param name="timerCallback">This callback is invoked approximately every 200ms.</param>
        /// <param name="completeCallback">This callback is invoked, when the action is finished.</param>
        public virtual void BeginIncubate(int incubateTime, TimeElapsedCallback timerCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the operation.
        /// </summary>
        public virtual void EndIncubate()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Performs a complete incubate cycle.
        /// </summary>
        /// <param name="incubateTime">Incubate Time.</param>
        public virtual void Incubate(int incubateTime)
        {
            // No timer callback is passed, so elapsed time is not reported during the wait.
            this.BeginIncubate(incubateTime, null, null);
            this.EndIncubate();
        }

        #endregion

        #region Dispense

        /// <summary>
        /// Asynchronously starts to dispense pump volume.
        /// </summary>
        /// <param name="pumpIndex">Instrument inject index</param>
        /// <param name="dispVolume">Dispense volume in 0.1 microliter each</param>
        /// <param name="speed">Dispense speed in 0.1 microliter / second</param>
        /// <param name="dispMap">Dispense map</param>
        /// <param name="completeCallback">Called when the action is complete</param>
        public virtual void BeginDispense(short pumpIndex, short dispVolume, short speed, string dispMap, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Finishes the async dispense operation.
        /// </summary>
        public virtual void EndDispense()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Dispenses and waits for the operation to complete.
        /// </summary>
        /// <param name="pumpIndex">Instrument inject index</param>
        /// <param name="dispVolume">Dispense volume in 0.1 microliter each</param>
        /// <param name="speed">Dispense speed in 0.1 microliter / second</param>
        /// <param name="dispMap">Dispense map</param>
        public virtual void Dispense(short pumpIndex, short dispVolume, short speed, string dispMap)
        {
            // Volume and speed are in tenths: dispVolume 250 is 25.0 microliters and speed 100 is
            // 10.0 microliters per second. The short maximum 32767 is 3276.7 microliters.
            this.BeginDispense(pumpIndex, dispVolume, speed, dispMap, null);
            this.EndDispense();
        }

        #endregion

        #region LDFUpdate

        /// <summary>
        /// The LDF (LumiSensor FirmWare) is used by the instrument to convert the PMT signal to light units.
        /// This function allows you to update the LDF.
        /// </summary>
        /// <param name="LDFFiles">The LDF files.</param>
        /// <param name="completeCallback">This callback is invoked, when the action is finished.</param>
        public virtual void BeginLDFUpdate(System.IO.FileInfo[] LDFFiles, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes the operation.
        /// </summary>
        public virtual void EndLDFUpdate()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// The LDF (LumiSensor FirmWare) is used by the instrument to convert the PMT signal to light units.
        /// This function allows you to update the LDF.
        /// </summary>
        /// <param name="LDFFiles">The LDF files.</param>
        public void LDFUpdate(System.IO.FileInfo[] LDFFiles)
        {
            this.BeginLDFUpdate(LDFFiles, null);
            this.EndLDFUpdate();
        }

        #endregion

        #region Close Door

        /// <summary>
        /// Starts closing the drawer.
        /// </summary>
        /// <param name="close">Specify false to open the drawer, specify true to close the drawer.</param>
        /// <param name="completeCallback">This callback is invoked when the action is finished.</param>
        public virtual void BeginCloseDoor(bool close, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Ends the operation.
        /// </summary>
        /// <returns>Indicates whether the door is closed.<c>true</c> if the door was closed; otherwise, <c>false</c>.</returns>
        public virtual bool EndCloseDoor()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Performs complete door open / close progress.
        /// </summary>
        /// <param name="close">Specify false to open the drawer, specify true to close the drawer.</param>
        /// <returns>Indicates whether the door is closed.<c>true</c> if the door was closed; otherwise, <c>false</c>.</returns>
        public bool CloseDoor(bool close)
        {
            // Returns EndCloseDoor's result, which says whether the door ended closed, so with
            // close = false the expected result is false.
            this.BeginCloseDoor(close, null);
            return this.EndCloseDoor();
        }

        #endregion

        #region Position Calibration

        /// <summary>
        /// Asynchronously starts to calibrate the plate readers or pump tubing.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="protocol">Depending on the passed target Lum, Fluo or Abs protocol - PROT_ABSB, PROT_FLUO or PROT_LUMI.</param>
        /// <param name="gridCount">The Calibration Grid Count</param>
        /// <param name="stepsBetweenSamples">Number of steps between samples.</param>
        /// <param name="readCallback">This callback is invoked on every sample. Can be null.</param>
        /// <param name="completeCallback">This callback is invoked only once on action completion. Can be null.</param>
        public virtual void BeginPositionCalibration(Beltetro.LLC.Structures.PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Asynchronously completes the operation.
        /// </summary>
        /// <returns>
        /// This function returns the position of the drawer after the calibration.
        /// </returns>
        public virtual Beltetro.LLC.Structures.PLATE_REF EndPositionCalibration()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Calibrates the plate readers or pump tubing.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="protocol">Depending on the passed target Lum, Fluo or Abs protocol - PROT_ABSB, PROT_FLUO or PROT_LUMI.</param>
        /// <param name="gridCount">The Calibration Grid Count</param>
        /// <param name="stepsBetweenSamples">Number of steps between samples.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="readCallback">This callback is invoked on every sample. Can be null.</param>
        public Beltetro.LLC.Structures.PLATE_REF PositionCalibration(Beltetro.LLC.Structures.PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback)
        {
            // Only the per-sample readCallback is passed on; the completion callback is null.
            this.BeginPositionCalibration(target, row, column, protocol, gridCount, stepsBetweenSamples, readCallback, null);
            return this.EndPositionCalibration();
        }

        #endregion

        #region Pump

        /// <summary>
        /// Asynchronously performs pump.
        /// </summary>
        /// <param name="pumpProtocol">Pump protocol.</param>
        /// <param name="completeCallback">This callback will be invoked when operation is finished. Can be null.</param>
        public virtual void BeginPump(Beltetro.LLC.Structures.PUMP pumpProtocol, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes an async pump Operation.
        /// </summary>
        public virtual void EndPump()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Performs pump.
        /// </summary>
        /// <param name="pumpProtocol">Pump protocol.</param>
        public void Pump(Beltetro.LLC.Structures.PUMP pumpProtocol)
        {
            this.BeginPump(pumpProtocol, null);
            this.EndPump();
        }

        #endregion

        #region ReadLumi

        /// <summary>
        /// Begin reading a set of luminescence samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="lumiProtocol">Lum protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        /// <param name="completeCallback">Complete callback - this callback is invoked after the whole operation is complete.</param>
        public virtual void BeginReadLumi(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_LUMI lumiProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes an async read operation.
        /// </summary>
        public virtual void EndReadLumi()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Reads the luminescence samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="lumiProtocol">Lum protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        public void ReadLumi(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_LUMI lumiProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
        {
            // plateMap holds one bit per well; a set bit marks a well to read.
            this.BeginReadLumi(headIndex, plateMap, lumiProtocol, multiReadsPerWell, readCallback, null);
            this.EndReadLumi();
        }

        /// <summary>
        /// Gets the lumi result set.
        /// </summary>
        [Obsolete("Use the GetReadResult method instead.")]
        public virtual Beltetro.LLC.Structures.RESULT GetLumiResult()
        {
            throw (new NotSupportedException());
        }

        #endregion

        #region ReadFluo

        /// <summary>
        /// Begin reading a set of fluorescense samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="fluoProtocol">Fluo protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        /// <param name="completeCallback">Complete callback - this callback is invoked after the whole operation is complete.</param>
        public virtual void BeginReadFluo(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_FLUO fluoProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes an async read operation.
        /// </summary>
        public virtual void EndReadFluo()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// reads a set of fluorescense samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="fluoProtocol">Fluo protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        public void ReadFluo(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_FLUO fluoProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
        {
            this.BeginReadFluo(headIndex, plateMap, fluoProtocol, multiReadsPerWell, readCallback, null);
            this.EndReadFluo();
        }

        #endregion

        #region ReadAbs

        /// <summary>
        /// Begin reading a set of absorbance samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="absProtocol">Abs protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        /// <param name="completeCallback">Complete callback - this callback is invoked after the whole operation is complete.</param>
        public virtual void BeginReadAbs(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_ABSB absProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Completes an async read operation.
        /// </summary>
        public virtual void EndReadAbs()
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Gets the absorbance read samples.
        /// </summary>
        /// <param name="headIndex">Head index.</param>
        /// <param name="plateMap">Plate map - each 1 bit represents one well of the plate.</param>
        /// <param name="absProtocol">Abs protocol.</param>
        /// <param name="multiReadsPerWell">if set to <c>true</c> [multi reads per well].</param>
        /// <param name="readCallback">Read callback - this callback is invoked after each read operation.</param>
        public void ReadAbs(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_ABSB absProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
        {
            this.BeginReadAbs(headIndex, plateMap, absProtocol, multiReadsPerWell, readCallback, null);
            this.EndReadAbs();
        }

        #endregion

        #region Results

        /// <summary>
        /// Gets the last read result. The client stores the read results in LIFO order. Call this function exactly once for every read
        /// you performed. Never call this function if no read was performed.
        /// 
        /// Note: The same structure is returned by ReadLumi or ReadAbs.
        /// </summary>
        public virtual Beltetro.LLC.Structures.RESULT GetReadResult()
        {
            // Results come back newest first: after ReadLumi then ReadAbs, the first call returns
            // the absorbance result and the second the luminescence one. Each call removes the set
            // it returns.
            throw (new NotSupportedException());
        }

        /// <summary>
        /// Does the same as GetReadResult() - but doesn't delete the RESULT set from the client - i.e the set is available multiple times.
        /// </summary>
        public virtual Beltetro.LLC.Structures.RESULT GetReadResultWithoutDelete()
        {
            // Leaves the set in place, so repeated calls return the same result and it still
            // remains for a later GetReadResult.
            throw (new NotSupportedException());
        }

        #endregion

        #region Action Members

        /// <summary>
        /// Gets whether a client action is running currently.
        /// </summary>
        public virtual bool ActionRunning
        {
            get
            {
                throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// Gets value indicating whether the action has complete processing
        /// </summary>
        public virtual bool ActionComplete
        {
            get
            {
                throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// abort a running action and wait until the bool state the action is stopped.
        /// </summary>
        /// <param name="waitForStop">if this is true, the method waits until the async operation has aborted or completed.</param>
        public virtual void AbortAction(bool waitForStop)
        {
            throw (new NotSupportedException());
        }

        /// <summary>
        /// abort a running action without waiting for it to stop.
        /// </summary>
        public void AbortAction()
        {
            // Returns without waiting for the action to stop; AbortAction(true) waits.
            this.AbortAction(false);
        }

        /// <summary>
        /// Gets a value indicating whether the previous operation was aborted.
        /// </summary>
        public virtual bool ActionAborted
        {
            get
            {
                throw (new NotSupportedException());
            }
        }

        #endregion

        #region Uninitialize

        /// <summary>
        /// Uninitializes the client.
        /// </summary>
        /// <param name="waitForStop">if this is true, the method waits until the async operation has aborted or completed.</param>
        public virtual void Uninitialize(bool waitForStop)
        {
        }

        /// <summary>
        /// Uninitializes the client.
        /// </summary>
        public virtual void Uninitialize()
        {
            // Does not wait. The base Uninitialize(bool) does nothing, so this can be called on
            // any subclass.
            this.Uninitialize(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// The client was removed from the Initialized mode. This may happen on user action of on action failure.
        /// </summary>
        public event InstrumentCallback Uninitialized;

        /// <summary>
        /// Safely invokes the Uninitialized event, if registered.
        /// </summary>
        protected void InvokeUninitialized()
        {
            try
            {
                // Handler exceptions are swallowed so raising the event never fails the caller. A
                // multicast delegate stops at the first handler that throws, so later handlers are
                // then skipped.
                if (Uninitialized != null) { Uninitialized(this); }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears all Uninitialized registry.
        /// </summary>
        protected void ClearUninitialized()
        {
            // Removes every subscriber, including ones added from outside this class.
            Uninitialized = null;
        }

        #endregion
    }
}
