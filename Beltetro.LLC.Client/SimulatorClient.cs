/*
 * Emulates an instrument client in software. Each Begin call checks state, wraps the request in
 * one of the nested action classes and starts it through BeginAction. The matching End call goes
 * through EndAction, which waits, clears the single action slot and returns the action so its
 * result can be read. The client lock guards that slot and the initialized, uninitializing and
 * disposed flags. Actions pass time with sleeps and poll CheckStatus, which reads internal flags
 * such as Connection and Error. After EndInitialize a self-rearming 100 ms timer watches
 * Connection, and read actions queue RESULT objects that GetReadResult drains.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Begin and End calls must be paired in order. Each End method casts the action returned by
    /// EndAction to the type its own Begin created, so pairing, say, BeginReadSensors with
    /// EndDetectPlate throws InvalidCastException after the action slot has already been cleared.
    /// </summary>
    public class SimulatorClient : InstrumentClient
    {
        /// <summary>
        /// Generation number for the connection timer. OpenConnection pre-increments it and passes
        /// the new value as the timer state, and OnConnectionTimer acts only while its state still
        /// equals this value, so a callback from a timer created for an earlier session does
        /// nothing.
        /// </summary>
        private int connectionCount = 0;
        
        /// <summary>
        /// Set once by Dispose. Afterwards BeginAction and EndAction throw ObjectDisposedException,
        /// though most Begin methods fail earlier with "not initialized" because Dispose also
        /// closes the connection.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// True from OpenConnection (the end of EndInitialize) until CloseConnection; the
        /// Initialized property reads it under the client lock.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Marks a pending teardown while an action is still running. CheckConnection throws
        /// whenever it is set, and EndAction closes the connection and reports a disconnect when it
        /// finds it set; OpenConnection and CloseConnection both reset it.
        /// </summary>
        private bool uninitializing = false;

        /// <summary>
        /// Created in the constructor with this client passed in; Dispose sets it to null, after
        /// which Form returns null.
        /// </summary>
        private SimulatorForm simulatorForm;

        /// <summary>
        /// The single action slot. It is non-null from BeginAction until EndAction clears it, even
        /// after the action has finished, which is what ActionRunning reports and why a second
        /// Begin call throws "Instrument Busy".
        /// </summary>
        private InstrumentAction currentAction;

        /// <summary>
        /// One-shot timer with no period that OnConnectionTimer re-arms after each successful
        /// check; null while no connection is open.
        /// </summary>
        private System.Threading.Timer connectionTimer;

        /// <summary>
        /// Non-generic queue of RESULT objects, filled by the read actions and drained by
        /// GetReadResult; both sides lock its SyncRoot around each enqueue or dequeue.
        /// </summary>
        private Queue resultQueue = new Queue();

        /* Simulated NVD */
        private string dummyNVD = "";

        /* Simulated sensors */
        internal bool Connection = false;
        /// <summary>
        /// Luminometer, Fluorescence and Absorbance decide which HeadTypes slots DetectConfigAction
        /// fills and whether DetectHeadAction returns parameters for that head kind. These flags
        /// are internal, so other types in the assembly, such as the form that receives this
        /// instance, can reach them.
        /// </summary>
        internal bool Luminometer = false;
        internal bool Fluorescence = false;
        internal bool Absorbance = false;
        /// <summary>
        /// The two pump flags become the config pump value: neither gives 0, Pump1 alone 1, Pump2
        /// alone 2, both 3.
        /// </summary>
        internal bool Pump1 = false;
        internal bool Pump2 = false;
        /// <summary>
        /// PlateDetectAction reports this as 1 or 0, and EndCloseDoor returns it after a close.
        /// </summary>
        internal bool Plate = false;
        /// <summary>
        /// When true, CheckStatus throws InstrumentErrorException, so any action fails at its next
        /// status check.
        /// </summary>
        internal bool Error = false;
        /// <summary>
        /// ReadSensorsAction reports this as door_closed. CloseDoorAction sets it only after its
        /// simulated 2 s move.
        /// </summary>
        internal bool DoorClosed = false;
        /// <summary>
        /// DetectHeadAction copies this into the fsg field of HD_FLUO head parameters.
        /// </summary>
        internal string FilterColor = "Red";

        /// <summary>
        /// Only creates the form. The client starts uninitialized and has no timer until
        /// BeginInitialize and EndInitialize have run.
        /// </summary>
        public SimulatorClient()
        {
            simulatorForm = new SimulatorForm(this);
        }

        
        /// <summary>
        /// Runs ClearUninitialized and CloseConnection, marks the client disposed and detaches the
        /// action and form, all under the lock. It then disposes those two after leaving the lock,
        /// so the client lock is not held during their Dispose calls. A second call finds disposed
        /// set and does nothing.
        /// </summary>
        public override void Dispose()
        {
            // These locals shadow the fields of the same names; they carry the detached objects
            // out of the locked block.
            SimulatorForm simulatorForm = null;
            InstrumentAction currentAction = null;

            lock (this)
            {
                if (!this.disposed)
                {
                    /* Uninit */
                    this.ClearUninitialized();
                    this.CloseConnection();

                    this.disposed = true;

                    /* Copy and clear the action */
                    if (this.currentAction != null)
                    {
                        currentAction = this.currentAction;
                        this.currentAction = null;
                    }

                    /* Copy and clear the form */
                    if (this.simulatorForm != null)
                    {
                        simulatorForm = this.simulatorForm;
                        this.simulatorForm = null;
                    }
                }
            }

            if (currentAction != null)
            {
                currentAction.Dispose();
            }

            if (simulatorForm != null)
            {
                simulatorForm.Dispose();
            }
        }

        public override Form Form
        {
            get { return simulatorForm; }
        }

        public override void ShowForm(bool show)
        {
            if (show)
            {
                this.simulatorForm.BringToFront();
                this.simulatorForm.Visible = true;
            }
            else
            {
                this.simulatorForm.SendToBack();
                this.simulatorForm.Visible = false;
            }
        }

        /// <summary>
        /// Reads the flag under the client lock, the same lock OpenConnection, CloseConnection and
        /// the timer callback hold while changing it.
        /// </summary>
        public override bool Initialized
        {
            get
            {
                bool result;

                lock (this)
                {
                    result = this.initialized;
                }

                return result;
            }
        }

        /// <summary>
        /// Allowed only while uninitialized. Initialization finishes in EndInitialize, which opens
        /// the connection only if the action ended without an exception.
        /// </summary>
        public override void BeginInitialize(InstrumentCallback completeCallback)
        {
            if (this.Initialized)
            {
                throw new InvalidOperationException("Instrument is already initialized.");
            }

            this.BeginAction(new InitializeAction(), completeCallback);
        }

        /// <summary>
        /// EndAction rethrows any failure of InitializeAction, so OpenConnection runs only on
        /// success. OpenConnection then marks the client initialized and starts the 100 ms
        /// connection poll.
        /// </summary>
        public override void EndInitialize()
        {
            this.EndAction();

            this.OpenConnection();
        }

        /// <summary>
        /// Always reports true; no pump state is tracked.
        /// </summary>
        public override bool PumpsInitialized
        {
            get { return true; }
        }
        /// <summary>
        /// Like the other Begin methods, this fails before touching the action slot when the client
        /// is not initialized. BeginAction rejects a busy or disposed client.
        /// </summary>
        public override void BeginDetectConfig(InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new DetectConfigAction(), completeCallback);
        }

        /// <summary>
        /// EndAction throws first if the action failed, so on error no config is returned.
        /// </summary>
        public override InstrumentConfig EndDetectConfig()
        {
            DetectConfigAction action = (DetectConfigAction)this.EndAction();

            return action.Config;
        }

        /// <summary>
        /// headType is a type name looked up beside INSTRUM; see DetectHeadAction.
        /// </summary>
        public override void BeginDetectHead(string headType, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new DetectHeadAction(headType), completeCallback);
        }

        /// <summary>
        /// Null when the head type name matches no type, or when that head kind is switched off in
        /// the simulator.
        /// </summary>
        public override object EndDetectHead()
        {
            DetectHeadAction action = (DetectHeadAction)this.EndAction();

            return action.HeadParams;
        }

        /// <summary>
        /// Only checks initialization; the temperature is neither stored nor used.
        /// </summary>
        public override void ActivateHeater(float temp)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }
        }

        public override void ActivateHeater(TCS tcs)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }
        }


        /// <summary>
        /// Returns the UserInterface/CurrentTemp configuration value with 25.0 passed as the
        /// default. ActivateHeater has no effect on it.
        /// </summary>
        public override float ReadTemperature()
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            return (float)ConfigSettings.Application.GetValue("UserInterface", "CurrentTemp", 25.0f);
        }

        /// <summary>
        /// Returns the string last stored by WriteNonVolatileDictionary after a 500 ms pause; the
        /// value lives only in this instance.
        /// </summary>
        public override string ReadNonVolatileDictionary()
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            /* Sleep for about 1/2 second */
            Thread.Sleep(500);

            return this.dummyNVD;
        }

        /// <summary>
        /// The string is replaced before the pause, so a read that overlaps the pause already sees
        /// the new contents.
        /// </summary>
        public override void WriteNonVolatileDictionary(string contents)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.dummyNVD = contents;

            /* Sleep for about 1/2 second */
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Only checks initialization.
        /// </summary>
        public override void ActivatePMT(bool state)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }
        }

        public override void BeginReadSensors(InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new ReadSensorsAction(), completeCallback);
        }

        /// <summary>
        /// Only door_closed in the returned status is set by the action.
        /// </summary>
        public override OINT EndReadSensors()
        {
            ReadSensorsAction action = (ReadSensorsAction)this.EndAction();

            return action.SensorStatus;
        }

        public override void BeginDetectPlate(InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new PlateDetectAction(), completeCallback);
        }

        /// <summary>
        /// 1 when the Plate flag was set while the action ran, else 0.
        /// </summary>
        public override int EndDetectPlate()
        {
            PlateDetectAction action = (PlateDetectAction)this.EndAction();

            return action.PlateStatus;
        }

        /// <summary>
        /// All arguments reach PositionCalibrationAction, but its constructor keeps none of them,
        /// so the result is always a PLATE_REF with its six fields set to 0.
        /// </summary>
        public override void BeginPositionCalibration(PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new PositionCalibrationAction(target, row, column, protocol, gridCount, stepsBetweenSamples, readCallback), completeCallback);
        }

        public override PLATE_REF EndPositionCalibration()
        {
            PositionCalibrationAction action = (PositionCalibrationAction)this.EndAction();

            return action.PlateReference;
        }

        /// <summary>
        /// The null protocol is rejected before the initialization check, so it throws
        /// ArgumentNullException even while uninitialized.
        /// </summary>
        public override void BeginPump(PUMP pumpProtocol, InstrumentCallback completeCallback)
        {
            if (pumpProtocol == null)
            {
                throw new ArgumentNullException("pumpProtocol");
            }
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new PumpAction(pumpProtocol), completeCallback);
        }

        public override void EndPump()
        {
            this.EndAction();
        }

        /// <summary>
        /// IncubateAction multiplies incubateTime by 1000, so it is in seconds; timerCallback
        /// receives cumulative milliseconds.
        /// </summary>
        public override void BeginIncubate(int incubateTime, TimeElapsedCallback timerCallback, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new IncubateAction(incubateTime, timerCallback), completeCallback);
        }

        public override void EndIncubate()
        {
            this.EndAction();
        }

        /// <summary>
        /// Run time is 300 ms per volume unit; see DispenseAction.
        /// </summary>
        public override void BeginDispense(short pumpIndex, short dispVolume, short speed, string dispMap, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }
            this.BeginAction(new DispenseAction(pumpIndex, dispVolume, speed, dispMap), completeCallback);
        }
        public override void EndDispense()
        {
            this.EndAction();
        }

        /// <summary>
        /// close true closes the door and false opens it. Nothing moves if the door is already in
        /// the requested state.
        /// </summary>
        public override void BeginCloseDoor(bool close, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new CloseDoorAction(close), completeCallback);
        }

        /// <summary>
        /// False after an open; after a close, the Plate flag as it stands when this is called.
        /// </summary>
        public override bool EndCloseDoor()
        {
            CloseDoorAction action = (CloseDoorAction)this.EndAction();

            return action.Plate;
        }

        /// <summary>
        /// Only shakeTime and timerCallback are passed on; target, row, col and vx do not affect
        /// the simulation.
        /// </summary>
        public override void BeginShakePlate(PlateTargets target, int row, int col, int vx, int shakeTime, TimeElapsedCallback timerCallback, InstrumentCallback completeCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new PlateShakeAction(shakeTime, timerCallback), completeCallback);
        }

        public override void EndShakePlate()
        {
            this.EndAction();
        }

        /// <summary>
        /// target, row and col are not passed on; MovePlateAction always waits a fixed 1 s.
        /// </summary>
        public override void BeginMovePlate(PlateTargets target, int row, int col, InstrumentCallback completCallback)
        {
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.BeginAction(new MovePlateAction(), completCallback);
        }

        public override void EndMovePlate()
        {
            this.EndAction();
        }

        /// <summary>
        /// Validates the arguments, empties the result queue so results from an earlier read are
        /// not returned, then starts the read. The action copies plateMap, so later changes to the
        /// caller's BitArray have no effect.
        /// </summary>
        public override void BeginReadLumi(int headIndex, BitArray plateMap, PROT_LUMI lumiProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            if (plateMap == null)
            {
                throw new ArgumentNullException("plateMap");
            }
            if (lumiProtocol == null)
            {
                throw new ArgumentNullException("lumiProtocol");
            }
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.resultQueue.Clear();

            lock (sensorLock)
            {
                this.BeginAction(new ReadLumiAction(headIndex, plateMap, lumiProtocol, multiReadsPerWell, readCallback), completeCallback);
            }
        }

        /// <summary>
        /// Results already queued stay available to GetReadResult after this returns; only the next
        /// Begin read clears them.
        /// </summary>
        public override void EndReadLumi()
        {
            this.EndAction();
        }

        /// <summary>
        /// Passes straight through to GetReadResult.
        /// </summary>
        [Obsolete("Use the GetReadResult method instead.", false)]
        public override RESULT GetLumiResult()
        {
            return GetReadResult();
        }

        /// <summary>
        /// Follows the same pattern as BeginReadLumi: arguments checked, queue cleared, plate map
        /// copied by the action.
        /// </summary>
        public override void BeginReadFluo(int headIndex, BitArray plateMap, PROT_FLUO fluoProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            if (plateMap == null)
            {
                throw new ArgumentNullException("plateMap");
            }
            if (fluoProtocol == null)
            {
                throw new ArgumentNullException("fluoProtocol");
            }
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.resultQueue.Clear();

            this.BeginAction(new ReadFluoAction(headIndex, plateMap, fluoProtocol, multiReadsPerWell, readCallback), completeCallback);
        }

        public override void EndReadFluo()
        {
            this.EndAction();
        }

        /// <summary>
        /// Follows the same pattern as BeginReadLumi: arguments checked, queue cleared, plate map
        /// copied by the action.
        /// </summary>
        public override void BeginReadAbs(int headIndex, BitArray plateMap, PROT_ABSB absProtocol, bool multiReadsPerWell, InstrumentCallback readCallback, InstrumentCallback completeCallback)
        {
            if (plateMap == null)
            {
                throw new ArgumentNullException("plateMap");
            }
            if (absProtocol == null)
            {
                throw new ArgumentNullException("absProtocol");
            }
            if (!this.Initialized)
            {
                throw new InvalidOperationException("Instrument is not initialized.");
            }

            this.resultQueue.Clear();

            this.BeginAction(new ReadAbsAction(headIndex, plateMap, absProtocol, multiReadsPerWell, readCallback), completeCallback);
        }

        public override void EndReadAbs()
        {
            this.EndAction();
        }

        /// <summary>
        /// Dequeues one result in the order it was queued, or returns null when the queue is empty,
        /// so callers loop until null. Because both sides lock SyncRoot, this can be called from
        /// the read callback while the action keeps enqueuing.
        /// </summary>
        public override RESULT GetReadResult()
        {
            RESULT result;

            lock (this.resultQueue.SyncRoot)
            {
                if (resultQueue.Count > 0)
                {
                    result = (RESULT)resultQueue.Dequeue();
                }
                else
                {
                    result = null;
                }
            }

            return result;
        }

        #region Action Control

        /// <summary>
        /// True from BeginAction until EndAction, even once the action has finished.
        /// </summary>
        public override bool ActionRunning
        {
            get
            {
                bool ret;

                lock (this)
                {
                    ret = (this.currentAction != null);
                }

                return ret;
            }
        }

        /// <summary>
        /// True when no action is held or the held one reports IsComplete. Unlike ActionRunning, it
        /// turns true before End is called.
        /// </summary>
        public override bool ActionComplete
        {
            get
            {
                bool ret;

                lock (this)
                {
                    ret = (this.currentAction == null || this.currentAction.IsComplete);
                }

                return ret;
            }
        }

        /// <summary>
        /// Calls Abort under the lock but waits outside it, because the action's own
        /// CheckConnection calls take the client lock and would otherwise be blocked while the wait
        /// holds it. The action stays in the slot, so the matching End method must still be called
        /// to clear it.
        /// </summary>
        public override void AbortAction(bool waitForStop)
        {
            InstrumentAction action = null;

            lock (this)
            {
                if (this.currentAction != null)
                {
                    this.currentAction.Abort();
                    action = this.currentAction;
                }
            }

            if (waitForStop && action != null)
            {
                action.WaitStopped();
            }
        }

        /// <summary>
        /// False when no action is held.
        /// </summary>
        public override bool ActionAborted
        {
            get
            {
                bool ret;

                lock (this)
                {
                    ret = (this.currentAction != null) ? this.currentAction.IsAborted : false;
                }

                return ret;
            }
        }

        /// <summary>
        /// With an action running, this only sets uninitializing: the action's next CheckConnection
        /// throws, and EndAction then closes the connection, calls InvokeUninitialized and throws
        /// "Instrument was disconnected.". With no action it closes at once, and when neither case
        /// applies it does nothing. InvokeUninitialized runs outside the lock on both paths.
        /// </summary>
        public override void Uninitialize(bool waitForStop)
        {
            bool invokeUninit = false;
            InstrumentAction instrumentAction = null;

            lock (this)
            {
                if (this.currentAction != null)
                {
                    instrumentAction = this.currentAction;
                    this.uninitializing = true;
                }
                else if (this.initialized)
                {
                    this.CloseConnection();
                    invokeUninit = true;
                }
            }

            if (invokeUninit)
            {
                this.InvokeUninitialized();
            }

            // Waits outside the lock for the same reason as AbortAction.
            if (waitForStop && instrumentAction != null)
            {
                instrumentAction.WaitStopped();
            }
        }

        /// <summary>
        /// Rejects a disposed or busy client, then stores and starts the action while still holding
        /// the lock, so two callers cannot both claim the slot.
        /// </summary>
        private void BeginAction(InstrumentAction action, InstrumentCallback callback)
        {
            lock (this)
            {
                if (this.disposed)
                {
                    throw new System.ObjectDisposedException(this.GetType().Name);
                }
                if (this.currentAction != null)
                {
                    throw new InvalidOperationException("Instrument Busy");
                }

                this.currentAction = action;
                // The nested actions cast InstrumentClient back to SimulatorClient, so they rely
                // on Start having been given this client.
                this.currentAction.Start(this, callback);
            }
        }

        /// <summary>
        /// Waits for the current action without holding the lock, because the action's
        /// CheckConnection and CheckStatus calls take that same lock. Any exception from the wait
        /// is held until the slot is cleared and a pending teardown handled, so a failed action
        /// never leaves the client busy. A disconnect is reported in place of the action's own
        /// exception, and Stop runs before either is thrown.
        /// </summary>
        private InstrumentAction EndAction()
        {
            InstrumentAction instrumentAction = null;
            Exception exception = null;
            bool invokeUninit = false;

            lock (this)
            {
                if (this.disposed)
                {
                    throw new System.ObjectDisposedException(this.GetType().Name);
                }
                if (this.currentAction == null)
                {
                    throw new InvalidOperationException("No action is currently running.");
                }

                instrumentAction = this.currentAction;
            }

            try
            {
                instrumentAction.WaitComplete();
            }
            catch (Exception e)
            {
                // Kept rather than thrown, so the slot is still cleared below.
                exception = e;
            }

            lock (this)
            {
                // Clearing the slot here lets the next Begin call succeed even when this End call
                // throws.
                this.currentAction = null;

                if (this.uninitializing)
                {
                    this.CloseConnection();
                    invokeUninit = true;
                }
            }

            if (invokeUninit)
            {
                this.InvokeUninitialized();
            }

            // Stop runs on every path, after InvokeUninitialized whenever a teardown happened.
            instrumentAction.Stop();

            if (invokeUninit)
            {
                throw new InvalidOperationException("Instrument was disconnected.");
            }
            if (exception != null)
            {
                // throw with the captured variable starts the stack trace at this line rather than
                // inside the action.
                throw exception;
            }

            return instrumentAction;
        }

        #endregion Action Control

        #region Connection State

        /// <summary>
        /// Marks the client initialized and starts a one-shot timer that fires after 100 ms with
        /// the new connection generation as its state. For example, the first open passes 1 and a
        /// later reopen passes 2, so any callback still carrying 1 is ignored.
        /// </summary>
        private void OpenConnection()
        {

            lock (this)
            {
                this.initialized = true;
                this.uninitializing = false;

                this.connectionTimer = new System.Threading.Timer(new TimerCallback(OnConnectionTimer), ++this.connectionCount, 100, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposing the timer stops further polls. A callback already in flight finds initialized
        /// false and does nothing.
        /// </summary>
        private void CloseConnection()
        {
            lock (this)
            {
                this.initialized = false;
                this.uninitializing = false;

                if (this.connectionTimer != null)
                {
                    this.connectionTimer.Dispose();
                    this.connectionTimer = null;
                }
            }
        }

        /// <summary>
        /// System.Threading.Timer runs this on a thread-pool thread. Each poll checks the
        /// connection and re-arms the timer for another 100 ms only if the check passes, so polling
        /// stops after the first failure. With an action running, the teardown is left to EndAction
        /// by setting uninitializing; otherwise the connection is closed here and
        /// InvokeUninitialized is called after the lock is released.
        /// </summary>
        private void OnConnectionTimer(object state)
        {
            bool invokeUninit = false;

            lock (this)
            {
                try
                {
                    // A stale generation or a closed session makes this callback a no-op and lets
                    // the timer lapse.
                    if (this.initialized && this.connectionCount == (int)state)
                    {
                        CheckConnection();

                        if (this.connectionTimer != null)
                        {
                            this.connectionTimer.Change(100, Timeout.Infinite);
                        }
                    }
                }
                catch
                {
                    // Reached when CheckConnection throws its disconnect.
                    if (this.currentAction != null)
                    {
                        this.uninitializing = true;
                    }
                    else if (this.initialized)
                    {
                        CloseConnection();
                        invokeUninit = true;
                    }
                }
            }

            if (invokeUninit)
            {
                InvokeUninitialized();
            }
        }

        /// <summary>
        /// The lock is reentrant, so OnConnectionTimer can call this while already holding it.
        /// Losing Connection while initialized sets the uninitializing flag, so the failure keeps
        /// being reported until OpenConnection or CloseConnection resets it, even if Connection
        /// comes back.
        /// </summary>
        private void CheckConnection()
        {
            lock (this)
            {
                if (this.initialized && !this.Connection)
                {
                    this.uninitializing = true;
                }
                if (this.uninitializing)
                {
                    throw new InvalidOperationException("Instrument was disconnected.");
                }
            }
        }

        /// <summary>
        /// Disconnect is checked before Error, so a lost connection wins when both apply.
        /// </summary>
        private void CheckStatus()
        {
            CheckConnection();

            if (this.Error == true)
            {
                throw new InstrumentErrorException();
            }
        }

        #endregion Connection State

        #region InstrumentActions

        /// <summary>
        /// Polls every 100 ms until Connection is set, calling CheckAbort first on each pass. Until
        /// OpenConnection runs, initialized is false, so CheckConnection here throws only if
        /// uninitializing is still set. A set Error flag fails initialization after the connection
        /// appears.
        /// </summary>
        private class InitializeAction : InstrumentAction
        {
            protected override void Execute()
            {
                /* Emulate the time it takes to make the initial connection. */
                Thread.Sleep(100);

                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Wait for the connection to take place. */
                while (true)
                {
                    CheckAbort();

                    simulator.CheckConnection();

                    lock (simulator)
                    {
                        if (simulator.Connection)
                        {
                            break;
                        }
                    }

                    Thread.Sleep(100);
                }

                /* Check for hardware errors. */
                simulator.CheckStatus();
            }
        }

        /// <summary>
        /// Builds the config from the simulator flags as they stand when it runs; later flag
        /// changes do not alter the returned config.
        /// </summary>
        private class DetectConfigAction : InstrumentAction
        {
            private InstrumentConfig config = null;

            public InstrumentConfig Config
            {
                get { return this.config; }
            }

            protected override void Execute()
            {
                Thread.Sleep(100);

                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                CheckAbort();

                simulator.CheckConnection();

                /* Build the config */
                this.config = new InstrumentConfig();
                this.config.Instrument.sn = "Simulator";
                this.config.Controller.fw_rev = "Sim 0.00";
                // One slot per head kind: 0 for Luminometer, 1 for Fluorescence, 2 for Absorbance.
                // A slot whose flag is off stays null.
                this.config.HeadTypes = new string[3];

                if (simulator.Luminometer)
                {
                    this.config.HeadTypes[0] = "HD_LPD";
                }
                if (simulator.Fluorescence)
                {
                    this.config.HeadTypes[1] = "HD_FLUO";
                }
                if (simulator.Absorbance)
                {
                    this.config.HeadTypes[2] = "HD_ABSB";
                }

                // For example, Pump1 and Pump2 both set give 3, Pump1 alone 1, Pump2 alone 2,
                // neither 0.
                this.config.Instrument.pump = 0;
                if (simulator.Pump1 && simulator.Pump2)
                {
                    this.config.Instrument.pump = 3;
                }
                else
                {
                    if (simulator.Pump1)
                    {
                        this.config.Instrument.pump = 1;
                    }
                    if (simulator.Pump2)
                    {
                        this.config.Instrument.pump = 2;
                    }
                }

                /* Only emulate the time for calibrating the sensor readings */
                Thread.Sleep(100);

                // Status is checked only after the config is built, so a set Error flag still
                // fails the action and End never returns the config.
                simulator.CheckStatus();
            }
        }

        private class DetectHeadAction : InstrumentAction
        {
            private Object headParams;

            /// <summary>
            /// Builds the full type name by swapping INSTRUM's simple name for headType inside
            /// INSTRUM's full name; for example, HD_FLUO gives the same namespace ending in
            /// HD_FLUO. It then creates the type from INSTRUM's assembly with its parameterless
            /// constructor. An unknown name makes CreateInstance return null, and Execute then
            /// skips all work.
            /// </summary>
            public DetectHeadAction(String headType)
            {
                /* Generate the name for the class in the instrument struct by 
                 * using the type parameter passed to us */
                Type instrumType = typeof(INSTRUM);
                String typeName = instrumType.FullName.Replace(instrumType.Name, headType);

                /* Instantiate the type */

                /* Note:  Since all of the head param classes are in the same 
                 * namespace and are currently in the same assembly (Beltetro.LLC.Structures),
                 * we should be fine with the code above and below.  However, if a
                 * head class gets put in another namespace or another assembly, 
                 * we will need to modify this code. */

                this.headParams = instrumType.Assembly.CreateInstance(typeName);
            }

            public Object HeadParams
            {
                get { return this.headParams; }
            }

            /// <summary>
            /// Fills identity strings only when the created object is one of the four head types
            /// and that head kind's simulator flag is on. Any other case, including a type outside
            /// these four, clears headParams to null. CheckStatus runs first, so Error or a
            /// disconnect fails the action before anything is filled.
            /// </summary>
            protected override void Execute()
            {
                if (this.headParams != null)
                {
                    Thread.Sleep(100);

                    SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                    CheckAbort();

                    simulator.CheckStatus();

                    if (this.headParams is HD_FLUO && simulator.Fluorescence == true)
                    {
                        HD_FLUO fluo = (HD_FLUO)this.headParams;

                        fluo.fsg = simulator.FilterColor;
                        fluo.fpn = "SimulatorFPN";
                        fluo.fsn = "SimulatorFilterSN";
                        fluo.hpn = "SimulatorHeadPN";
                        fluo.hsn = "SimulatorHeadSN";
                        fluo.pld = "SimulatorPLD";
                    }
                    else if (this.headParams is HD_LPMT && simulator.Luminometer == true)
                    {
                        HD_LPMT lumi = (HD_LPMT)this.headParams;

                        lumi.pn = "SimulatorHeadPN";
                        lumi.sn = "SimulatorHeadSN";
                    }
                    else if (this.headParams is HD_LPD && simulator.Luminometer == true)
                    {
                        HD_LPD lumi = (HD_LPD)this.headParams;

                        lumi.pld = "SimulatorPLD";
                        lumi.pn = "SimulatorHeadPN";
                        lumi.sn = "SimulatorHeadSN";
                        lumi.sid = "SimulatorSID";
                    }
                    else if (this.headParams is HD_ABSB && simulator.Absorbance == true)
                    {
                        HD_ABSB absb = (HD_ABSB)this.headParams;

                        absb.pn = "SimulatorHeadPN";
                        absb.sn = "SimulatorHeadSN";
                    }
                    else
                    {
                        /* We don't have a head of any type, so make sure we return null */
                        this.headParams = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sets only door_closed; the other OINT fields keep whatever new OINT() gave them.
        /// </summary>
        internal class ReadSensorsAction : InstrumentAction
        {
            private OINT sensorStatus = new OINT();

            public OINT SensorStatus
            {
                get { return this.sensorStatus; }
            }

            protected override void Execute()
            {
                Thread.Sleep(100);

                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                CheckAbort();

                simulator.CheckStatus();

                this.sensorStatus.door_closed = (short)(simulator.DoorClosed ? 1 : 0);
            }
        }

        /// <summary>
        /// Uses an INSTRUM only to hold the plate value that PlateStatus returns.
        /// </summary>
        internal class PlateDetectAction : InstrumentAction
        {
            private INSTRUM instrum = new INSTRUM();

            public int PlateStatus
            {
                get { return this.instrum.plate; }
            }

            protected override void Execute()
            {
                Thread.Sleep(100);

                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                CheckAbort();

                simulator.CheckStatus();

                if (((SimulatorClient)this.InstrumentClient).Plate)
                {
                    this.instrum.plate = 1;
                }
                else
                {
                    this.instrum.plate = 0;
                }
            }
        }


        /* PumpAction - implements the BeginPump event */
        internal class PumpAction : InstrumentAction
        {
            private PUMP pumpProtocol;

            public PumpAction(PUMP pumpProtocol)
            {
                this.pumpProtocol = pumpProtocol;
            }


            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Only emulate the time for priming, etc. */
                Thread.Sleep(100);

                // Run time is vol times rate divided by 1000, with integer division. For example,
                // vol 500 and rate 200 give 100 ms, and a product under 1000 gives 0, so the loop
                // is skipped after the 100 ms priming pause.
                int milliseconds = (this.pumpProtocol.vol * this.pumpProtocol.rate) / 1000;
                DateTime expireTime = DateTime.Now + TimeSpan.FromMilliseconds(milliseconds);

                // Each pass polls abort and status, so a disconnect or the Error flag ends the
                // pump within about 100 ms.
                while (DateTime.Now < expireTime)
                {
                    CheckAbort();
                    simulator.CheckStatus();
                    Thread.Sleep(100);
                }
            }
        }

        /* DispenseAction - implements the BeginDispense event */
        private class DispenseAction : InstrumentAction
        {
            private short dispenseVolume;
            private string dispensePlateMap;
            private short pumpIndex;
            private short speed;

            public DispenseAction(short pumpIndex, short dispVolume, short speed, string dispMap)
            {
                this.dispenseVolume = dispVolume;
                this.dispensePlateMap = dispMap;
                this.pumpIndex = pumpIndex;
                this.speed = speed;
            }

            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Only emulate the time for priming, etc. */
                Thread.Sleep(100);

                // 300 ms per volume unit: dispVolume 10 waits about 3000 ms, and a zero or
                // negative volume skips the loop.
                int milliseconds = this.dispenseVolume * 300;
                DateTime expireTime = DateTime.Now + TimeSpan.FromMilliseconds(milliseconds);

                while (DateTime.Now < expireTime)
                {
                    CheckAbort();
                    simulator.CheckStatus();
                    Thread.Sleep(100);
                }
            }
        }

        /* IncubateAction - implements the BeginIncubate event */
        private class IncubateAction : InstrumentAction
        {
            private int incubationTime;

            private TimeElapsedCallback timerCallback;

            public IncubateAction(int incubateTime, TimeElapsedCallback timerCallback)
            {
                this.incubationTime = incubateTime;
                this.timerCallback = timerCallback;
            }

            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Only emulate the time for priming, etc. */
                Thread.Sleep(100);

                // Seconds to milliseconds; the deadline is set after the 100 ms priming pause.
                DateTime expireTime = DateTime.Now + TimeSpan.FromMilliseconds(incubationTime * 1000);
                long elapsedTime = 0;

                while (DateTime.Now < expireTime)
                {
                    // Sleeps a full second before checking the deadline, abort or status, so the
                    // loop can run up to about a second past the deadline and an abort is seen
                    // only at a second boundary. For example, incubateTime 3 reports 1000, 2000
                    // and 3000, plus 4000 if the third wake-up lands just before the deadline.
                    int sleepTime = 1000;
                    
                    Thread.Sleep(sleepTime);

                    // Counts the sleeps, not wall-clock time.
                    elapsedTime = elapsedTime + sleepTime;

                    if (this.timerCallback != null)
                    {
                        this.timerCallback(elapsedTime);
                    }

                    CheckAbort();
                    simulator.CheckStatus();
                }
            }
        }

        /* CloseDoorAction - implements the BeginCloseDoor event */
        private class CloseDoorAction : InstrumentAction
        {
            private bool closing;

            public CloseDoorAction(bool close)
            {
                closing = close;
            }

            /// <summary>
            /// Read after EndAction returns the action, so after a close it reports the Plate flag
            /// at that moment, not when the door finished closing.
            /// </summary>
            public bool Plate
            {
                get
                {
                    if (!this.closing)
                    {
                        return false;
                    }
                    else
                    {
                        return ((SimulatorClient)this.InstrumentClient).Plate;
                    }
                }
            }

            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                Thread.Sleep(100);

                // If the door already matches the request, only the 100 ms pause happens and
                // DoorClosed is left as is.
                if (simulator.DoorClosed != closing)
                {
                    // Simulate opening or closing the door.
                    DateTime expireTime = DateTime.Now + TimeSpan.FromMilliseconds(2000);
                    while (DateTime.Now < expireTime)
                    {
                        CheckAbort();
                        simulator.CheckStatus();
                        Thread.Sleep(100);
                    }

                    // Set only after the full 2 s wait, so an abort or status failure during the
                    // wait leaves the door state unchanged.
                    simulator.DoorClosed = closing;
                }
            }
        }

        /// <summary>
        /// Returns a fixed reference. The constructor zeroes the six PLATE_REF fields and ignores
        /// its parameters, and Execute only sleeps 2 s without calling CheckAbort or CheckStatus.
        /// </summary>
        private class PositionCalibrationAction : InstrumentAction
        {
            #region Properties

            private PLATE_REF plateReference = new PLATE_REF();
            public PLATE_REF PlateReference
            {
                get { return this.plateReference; }
                set { this.plateReference = value; }
            }

            #endregion Properties

            public PositionCalibrationAction(PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback)
            {
                this.plateReference.col = 0;
                this.plateReference.row = 0;
                this.plateReference.ca = 0;
                this.plateReference.ra = 0;
                this.plateReference.cf = 0;
                this.plateReference.rf = 0;
            }

            protected override void Execute()
            {
                Thread.Sleep(2000);
            }
        }

        /* PlateShakeAction - implements the BeginShakePlate event */
        private class PlateShakeAction : InstrumentAction
        {
            private int time;
            private TimeElapsedCallback timerCallback;

            public PlateShakeAction(int time, TimeElapsedCallback timerCallback)
            {
                this.time = time;
                this.timerCallback = timerCallback;
            }

            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Only emulate the time for priming, etc. */
                Thread.Sleep(100);

                // Same timing rules as IncubateAction: time is in seconds, and elapsedTime, here
                // an int, counts one-second sleeps.
                DateTime expireTime = DateTime.Now + TimeSpan.FromMilliseconds(time * 1000);
                int elapsedTime = 0;

                while (DateTime.Now < expireTime)
                {
                    int sleepTime = 1000;

                    Thread.Sleep(sleepTime);

                    elapsedTime = elapsedTime + sleepTime;

                    if (this.timerCallback != null)
                    {
                        this.timerCallback(elapsedTime);
                    }

                    CheckAbort();
                    simulator.CheckStatus();
                }
            }
        }

        /* MovePlateAction - implements the BeginMovePlate event */
        private class MovePlateAction : InstrumentAction
        {

            public MovePlateAction()
            {
            }

            protected override void Execute()
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Only emulate the time for priming, etc. */
                Thread.Sleep(100);

                DateTime expireTime;
                // A fixed 1 s move whatever target was passed to BeginMovePlate.
                expireTime = DateTime.Now + TimeSpan.FromMilliseconds(1000);

                /* Our choices for now are driving to A1 or driving home */
                while (DateTime.Now < expireTime)
                {
                    CheckAbort();
                    simulator.CheckStatus();
                    Thread.Sleep(100);
                }
            }
        }

        /* LuminometerReadAction - implements the BeginReadLumi event */
        private class ReadLumiAction : InstrumentAction
        {
            private int headIndex;
            private BitArray plateMap;
            private PROT_LUMI lumiProtocol;
            private bool multiReadsPerWell;
            private InstrumentCallback readCallback;

            public ReadLumiAction(int headIndex, BitArray plateMap, PROT_LUMI lumiProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
            {
                this.headIndex = headIndex;
                this.plateMap = new BitArray(plateMap);
                this.lumiProtocol = lumiProtocol;
                this.multiReadsPerWell = multiReadsPerWell;
                this.readCallback = readCallback;
            }
            /// <summary>
            /// Walks the plate map in index order and handles only set bits. A well goes through
            /// KineticData when nk is above 1. Otherwise it waits td1+ti1+td2+ti2 ms plus a 100 ms
            /// pause, then queues numberOfReads reads. Result numbering in si starts at 0 for each
            /// action and runs on across wells.
            /// </summary>
            protected override void Execute()
            {
                /* Only emulate the time for doing the reads, etc. */
                Thread.Sleep(100);

                int resultCount = 0;

                Random rand = new Random();

                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                for (int i = 0; i < this.plateMap.Length; i++)
                {
                    if (this.plateMap[i])
                    {
                        if (this.lumiProtocol.nk > 1)
                        {
                            KineticData(ref resultCount);
                        }
                        else
                        {
                            /* Double reads (ti1 > 0 and ti2 > 0) have both info and result data. We will have to check ti1/2 for > 0 down below in results generation and configure it for two RESULT structs. */
                            DateTime expireTime = DateTime.Now;
                            expireTime += TimeSpan.FromMilliseconds(this.lumiProtocol.td1);
                            expireTime += TimeSpan.FromMilliseconds(this.lumiProtocol.ti1);
                            expireTime += TimeSpan.FromMilliseconds(this.lumiProtocol.td2);
                            expireTime += TimeSpan.FromMilliseconds(this.lumiProtocol.ti2);

                            Thread.Sleep(100);

                            while (DateTime.Now < expireTime)
                            {
                                CheckAbort();
                                simulator.CheckStatus();
                                Thread.Sleep(100);
                            }

                            /* Read the result over and over
                            * Emulate a 9 by reading 5 times per well if singleReadPerwell = true;
                            * otherwise emulate a 6 x 2 by reading once per well. */
                            int numberOfReads;
                            // One read without multiReadsPerWell; with it, 9 when the map has 6
                            // entries, else 5. For example, 3 set wells in a 96-entry map with
                            // multiReadsPerWell give 15 reads, and 30 results when ti1 and ti2 are
                            // both above 0.
                            if (!this.multiReadsPerWell)
                            {
                                numberOfReads = 1;
                            }
                            else if (this.plateMap.Length == 6)
                            {
                                numberOfReads = 9;
                            }
                            else
                            {
                                numberOfReads = 5;
                            }
                            for (int j = 0; j < numberOfReads; j++)
                            {
                                RESULT result = new RESULT();
                                result.si = resultCount++;
                                // Uniform in [0, 100).
                                result.r = (float)rand.NextDouble() * 100;
                                result.sts = (int)ERROR_TYPE.NO_ERROR;

                                lock (simulator.resultQueue.SyncRoot)
                                {
                                    simulator.resultQueue.Enqueue(result);
                                }

                                /* Create another read if we have doubles (ti1 > 0 and ti2 > 0) */
                                if ((this.lumiProtocol.ti1 > 0) && (this.lumiProtocol.ti2 > 0))
                                {
                                    result = new RESULT();
                                    result.si = resultCount++;
                                    result.r = (float)rand.NextDouble() * 100;
                                    result.sts = (int)ERROR_TYPE.NO_ERROR;

                                    lock (simulator.resultQueue.SyncRoot)
                                    {
                                        simulator.resultQueue.Enqueue(result);
                                    }
                                }

                                /* Notify that result has been added to the result queue */
                                if (this.readCallback != null)
                                {
                                    // Fires once per read, after its one or two results are
                                    // queued, so a handler that calls GetReadResult until null
                                    // picks up both.
                                    this.readCallback(simulator);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Produces nk results for one well along a sigmoid from vm toward b: r = b + (vm - b)
            /// / (1 + 10^((cf - drHalf) / dr)), with cf going from 1 to nk, so cf equal to drHalf
            /// gives the midpoint. For example, vm 800000, b 200000, dr 2 and drHalf 3 give 500000
            /// at cf 3 and about 254545 at cf 5.
            /// </summary>
            private void KineticData(ref int resultCount)
            {
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;
                Random rand = new Random();

                // vm and b fall in [0, 1000000), dr in [1, 11), and drHalf below in [0, nk).
                float vm = (float)(1000000 * rand.NextDouble());
                float b = (float)(1000000 * rand.NextDouble());
                float dr = (float)(1 + 10 * rand.NextDouble());

                int drHalf = rand.Next(this.lumiProtocol.nk);

                int cf = 1;

                for (int i = 0; i < this.lumiProtocol.nk; i++)
                {
                    // Each point waits tik ms plus a 100 ms pause, polling abort and status, and
                    // is followed by one callback.
                    DateTime expireTime = DateTime.Now;
                    expireTime += TimeSpan.FromMilliseconds(this.lumiProtocol.tik);

                    Thread.Sleep(100);

                    while (DateTime.Now < expireTime)
                    {
                        CheckAbort();
                        simulator.CheckStatus();
                        Thread.Sleep(100);
                    }

                    RESULT result = new RESULT();
                    result.si = resultCount++;
                    // (cf - drHalf) is an int divided by the float dr, so the exponent is
                    // fractional.
                    result.r = (float)(b + (vm - b) / (1 + Math.Pow(10, (cf - drHalf) / dr)));
                    result.sts = (int)ERROR_TYPE.NO_ERROR;

                    lock (simulator.resultQueue.SyncRoot)
                    {
                        simulator.resultQueue.Enqueue(result);
                    }

                    cf = cf + 1;

                    /* Notify that result has been added to the result queue */
                    if (this.readCallback != null)
                    {
                        this.readCallback(simulator);
                    }
                }
            }
        }

        /* FluorometerReadAction - implements the BeginReadFluo event */
        private class ReadFluoAction : InstrumentAction
        {
            private int headIndex;
            private BitArray plateMap;
            private PROT_FLUO fluoProtocol;

            private InstrumentCallback readCallback;
            private bool multiReadsPerWell;

            public ReadFluoAction(int headIndex, BitArray plateMap, PROT_FLUO fluoProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
            {
                this.headIndex = headIndex;
                this.plateMap = new BitArray(plateMap);
                this.fluoProtocol = fluoProtocol;
                this.readCallback = readCallback;
                this.multiReadsPerWell = multiReadsPerWell;
            }

            /// <summary>
            /// Waits ti+td1+td2 ms per set well before its reads. The read count follows the same
            /// 1, 9 or 5 rule as the luminescence read, and each r is uniform in [0, 1).
            /// </summary>
            protected override void Execute()
            {
                /* Only emulate the time for doing the reads, etc. */
                Thread.Sleep(100);

                int resultCount = 0;
                Random rand = new Random();
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                for (int i = 0; i < this.plateMap.Length; i++)
                {
                    if (this.plateMap[i])
                    {
                        DateTime expireTime = DateTime.Now;
                        expireTime += TimeSpan.FromMilliseconds(this.fluoProtocol.ti);
                        expireTime += TimeSpan.FromMilliseconds(this.fluoProtocol.td1);
                        expireTime += TimeSpan.FromMilliseconds(this.fluoProtocol.td2);
                        // vj1 and vj2 both above 0 add a second ti to the wait and also make each
                        // read queue a second result.
                        if (this.fluoProtocol.vj1 > 0 && this.fluoProtocol.vj2 > 0)
                            expireTime += TimeSpan.FromMilliseconds(this.fluoProtocol.ti);

                        Thread.Sleep(100);

                        while (DateTime.Now < expireTime)
                        {
                            CheckAbort();
                            simulator.CheckStatus();
                            Thread.Sleep(100);
                        }

                        /* Read the result over and over
                         * Emulate a 9 by reading 5 times per well if singleReadPerwell = true; 
                         * otherwise emulate a 6 x 2 by reading once per well. */
                        int numberOfReads;
                        if (!this.multiReadsPerWell)
                        {
                            numberOfReads = 1;
                        }
                        else if (this.plateMap.Length == 6)
                        {
                            numberOfReads = 9;
                        }
                        else
                        {
                            numberOfReads = 5;
                        }
                        for (int j = 0; j < numberOfReads; j++)
                        {
                            RESULT result = new RESULT();
                            result.si = resultCount++;
                            result.r = (float)(rand.NextDouble());
                            result.sts = (int)ERROR_TYPE.NO_ERROR;

                            lock (simulator.resultQueue.SyncRoot)
                            {
                                simulator.resultQueue.Enqueue(result);
                            }

                            if (this.fluoProtocol.vj1 > 0 && this.fluoProtocol.vj2 > 0)
                            {
                                result = new RESULT();
                                result.si = resultCount++;
                                result.r = (float)(rand.NextDouble());
                                result.sts = (int)ERROR_TYPE.NO_ERROR;
                                lock (simulator.resultQueue.SyncRoot)
                                {
                                    simulator.resultQueue.Enqueue(result);
                                }
                            }
                            /* Notify that bytes are ready and have been added to the result queue */
                            if (this.readCallback != null)
                            {
                                this.readCallback(simulator);
                            }
                        }
                    }
                }
            }
        }

        /* AbsorbanceReadAction - implements the BeginReadAbs event */
        private class ReadAbsAction : InstrumentAction
        {
            private int headIndex;
            private BitArray plateMap;
            private PROT_ABSB absProtocol;

            private bool multiReadsPerWell;
            private InstrumentCallback readCallback;

            public ReadAbsAction(int headIndex, BitArray plateMap, PROT_ABSB absProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
            {
                this.headIndex = headIndex;
                this.plateMap = new BitArray(plateMap);
                this.absProtocol = absProtocol;
                this.multiReadsPerWell = multiReadsPerWell;
                this.readCallback = readCallback;
            }

            /// <summary>
            /// Unlike the other reads, waits ti ms plus 100 ms before every single result rather
            /// than per well, and calls readCallback after each one.
            /// </summary>
            protected override void Execute()
            {
                /* Only emulate the time for doing the reads, etc. */
                Thread.Sleep(100);

                /* NOTE: If you change the default settings, update the simulated
                 *       readings as well. */
                int simulateN = 2;
                // The first simulateN results take these fixed values in order; later ones are
                // random in [0, 10000).
                float[] simulated = new float[4] { 10000, 100, 20000, 200 };

                int resultCount = 0;
                Random rand = new Random();
                SimulatorClient simulator = (SimulatorClient)this.InstrumentClient;

                /* Calculate approx. number of reads */
                int reads = 0;
                // reads starts as the number of set bits in the map.
                for (int i = 0; i < this.plateMap.Length; i++)
                    if (this.plateMap[i])
                        reads += 1;

                // Adds 2 reads when any well is set or ti is above 0; with no set wells and ti 0
                // the count stays 0.
                if (reads > 0 || absProtocol.ti > 0)
                    reads = reads + 2;

                // flt1 and flt2 both above 0 double the count and let all four fixed values be
                // used.
                if (absProtocol.flt1 > 0 && absProtocol.flt2 > 0)
                {
                    reads = reads * 2;
                    simulateN = simulateN * 2;
                }

                /* Read the result over and over
                 * Emulate a 9 by reading 5 times per well if singleReadPerwell = true; 
                 * otherwise emulate a 6 x 2 by reading once per well. */
                if (this.multiReadsPerWell && this.plateMap.Length == 6)
                    reads = ((reads - 2) * 9) + 2;   /* Mult. Reads: 2 dummy wells + 9 + reads of real wells */
                // These formulas subtract and re-add 2 after any doubling. For example, 3 set
                // wells, ti above 0, both flt values above 0, a 96-entry map and multiReadsPerWell
                // give 3, then 5, then 10, then (10 - 2) * 5 + 2 = 42 results, the first four
                // being 10000, 100, 20000 and 200.
                if (multiReadsPerWell && this.plateMap.Length != 6)
                    reads = ((reads - 2) * 5) + 2;   /* Mult. Reads: 2 dummy wells + 5 + reads of real wells */

                // The post-decrement test stops at 0 and also covers a negative count from the
                // formulas above, such as -8 when reads was 0, in which case nothing is queued.
                while (reads-- > 0)
                {
                    DateTime expireTime = DateTime.Now;
                    expireTime += TimeSpan.FromMilliseconds(this.absProtocol.ti);

                    Thread.Sleep(100);

                    while (DateTime.Now < expireTime)
                    {
                        CheckAbort();
                        simulator.CheckStatus();
                        Thread.Sleep(100);
                    }

                    RESULT result = new RESULT();
                    result.si = resultCount++;
                    // si indexes simulated directly; simulateN is only ever 2 or 4, so the index
                    // stays inside its 4 entries.
                    if (result.si < simulateN)
                        result.r = simulated[result.si];
                    else
                        result.r = (float)(rand.NextDouble() * 10000);
                    result.sts = (int)ERROR_TYPE.NO_ERROR;

                    lock (simulator.resultQueue.SyncRoot)
                    {
                        simulator.resultQueue.Enqueue(result);
                    }

                    /* Notify that result has been added to the result queue */
                    if (this.readCallback != null)
                    {
                        this.readCallback(simulator);
                    }
                }
            }
        }
        #endregion InstrumentActions
    }
}
