/*
 * Runs an action's Execute on a background thread and lets callers wait for it, abort it, and be
 * called back when it ends. Start resets the flags and launches the thread. ThreadProc captures
 * any exception, marks completion, signals waiters, then invokes the callback. Abort only sets a
 * flag, which Execute must poll through CheckAbort.
 */
namespace Beltetro.LLC.Client {
    using System;
    using System.Threading;
    using Beltetro.LLC.Structures;
    using Beltetro.SerialProtocol;

    internal abstract class InstrumentAction : IDisposable {
        private bool aborted;
        private ManualResetEvent completeEvent = new ManualResetEvent(false);
        private bool complete;
        private InstrumentCallback callback;
        private Exception exception;
        private InstrumentClient client;
        private ManualResetEvent stoppedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Clears the callback and requests abort before waiting, so a running Execute stops at its
        /// next CheckAbort and the callback is skipped if the worker has not reached it yet. The
        /// null check makes repeat calls do nothing.
        /// </summary>
        public virtual void Dispose() {
            if (this.completeEvent != null) {
                this.callback = null;
                this.aborted = true;
                this.completeEvent.WaitOne();
                this.stoppedEvent.Close();
                this.stoppedEvent = null;
                this.completeEvent.Close();
                this.completeEvent = null;
            }
        }

        /// <summary>
        /// After the worker signals completion, rethrows on the caller's thread any exception that
        /// Execute raised.
        /// </summary>
        public void WaitComplete() {
            this.completeEvent.WaitOne();
            if (this.exception != null) {
                throw this.exception;
            }
        }

        public void WaitStopped() {
            this.stoppedEvent.WaitOne();
        }

        public bool IsComplete {
            get {
                return this.complete;
            }
        }

        /// <summary>
        /// Has no effect until Execute next calls CheckAbort.
        /// </summary>
        public void Abort() {
            this.aborted = true;
        }

        public bool IsAborted {
            get {
                return this.aborted;
            }
        }

        public InstrumentClient InstrumentClient {
            get {
                return this.client;
            }
        }

        public void Start(InstrumentClient instrumentClient, InstrumentCallback callbackMethod) {
            this.client = instrumentClient;
            this.callback = callbackMethod;
            this.aborted = false;
            this.complete = false;
            this.exception = null;
            this.completeEvent.Reset();
            // A background thread does not keep the process alive once foreground threads exit.
            Thread thread = new Thread(new ThreadStart(this.ThreadProc));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// stoppedEvent is separate from completion and is not reset by Start; only Stop sets it.
        /// </summary>
        public void Stop() {
            this.stoppedEvent.Set();
        }

        protected virtual void Execute() {
        }

        protected void CheckAbort() {
            if (this.IsAborted) {
                throw new InstrumentAbortException();
            }
        }

        /// <summary>
        /// Completion is signalled before the callback runs, so WaitComplete can return while the
        /// callback is still running. Exceptions thrown by the callback are discarded.
        /// </summary>
        private void ThreadProc() {
            try {
                this.Execute();
            }
            catch (Exception ex) {
                this.exception = ex;
            }
            this.complete = true;
            this.completeEvent.Set();
            try {
                if (this.callback != null) {
                    this.callback(this.client);
                }
            }
            catch {
            }
        }
    }
}
