using System;
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for PlateShakeAction.
	/// </summary>
	internal class PlateShakeAction : LLCAction
	{
		#region Private Members

		/// <summary>
		/// Target type.
		/// </summary>
		private PlateTargets	target;
		
		/// <summary>
		/// Rows on target.
		/// </summary>
		private int             row;
		
		/// <summary>
		/// Column on target.
		/// </summary>
		private int             col;
		
		/// <summary>
		/// Operational parameter, velocity in X.
		/// </summary>
		private int             vx;
		
		/// <summary>
		/// Operational parameter, shaking time.
		/// </summary>
		private int             time;

		/// <summary>
		/// These hold the plate speeds read before shaking, so RestorePlateSpeed can write them
		/// back afterwards.
		/// </summary>
		private int speedXBeforeShaking;
		private int speedYBeforeShaking;
		private TimeElapsedCallback timerCallback;

		#endregion Private Members

		#region Constructor

		public PlateShakeAction(PlateTargets target, int row, int col, int vx, int shakeTime, TimeElapsedCallback timerCallback)
		{
			this.target = target;
			this.row = row;
			this.col = col;
			this.vx = vx;
			this.time = shakeTime;
			this.timerCallback = timerCallback;
		}

		#endregion Constructor

        #region Protected Methods

        protected override void Execute()
        {
            Beltetro.LLC.Structures.PLATE_MOVE plateVelocity = new Beltetro.LLC.Structures.PLATE_MOVE();

            // On change in protocol, first query for current velocity.
            CheckStatus(presentationClient.Query(plateVelocity, "vx", "vy"));

            // Save the plate speed setting.
            this.speedXBeforeShaking = plateVelocity.vx;
            // Both speeds are saved before any command changes them; restoring depends on this
            // order.
            this.speedYBeforeShaking = plateVelocity.vy;

            // Move the plate to a protected position.
            MoveToPos(PlateTargets.Heater, 0, 0);

            // Only code, row, col and vx are sent for shaking; vy keeps its current value.
            plateVelocity.code = (short)target;
            plateVelocity.row = (short)row;
            plateVelocity.col = (short)col;
            plateVelocity.vx = vx;

            CheckStatus(presentationClient.Command(plateVelocity, "code", "row", "col", "vx"));

            Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
            opmode.prot = "PLATE_MOVE";
            opmode.go = 1;

            // The try covers the start command too, so an abort raised while starting still stops
            // the plate and restores its speed.
            try
            {
                // Set operational mode.
                CheckStatus(presentationClient.Command(opmode, "prot", "go"));

                // Wait while shaking time is not over.
                DateTime end = DateTime.Now + TimeSpan.FromMilliseconds(time * 1000);

                int last = 0;
                int totalWait = 0;

                // This loop tests no IsAborted flag; only an exception thrown by CheckStatus ends
                // it early.
                while (DateTime.Now < end)
                {
                    // Query status every second.
                    int wait = 1000;

                    CheckStatus(last);

                    System.Threading.Thread.Sleep(wait);

                    totalWait += wait;
                    if (this.timerCallback != null)
                    {
                        this.timerCallback.Invoke(totalWait);
                    }
                }

                // A normal finish stops shaking with go = -1, the same cleanup as the abort path.
                opmode.go = -1;
                presentationClient.Command(opmode, "go");

                ClearException();

                // Speeds are written back only after the stop command and a 200 ms pause.
                System.Threading.Thread.Sleep(200);

                // Restore the speed to what it was before shaking.
                RestorePlateSpeed();
            }
            catch (InstrumentAbortException)
            {
                opmode.go = -1;
                presentationClient.Command(opmode, "go");

                ClearException();

                System.Threading.Thread.Sleep(200);

                // Restore the speed to what it was before shaking.
                RestorePlateSpeed();
                // Rethrown after cleanup so the caller still sees the abort.
                throw;
            }
        }

        /// <summary>
        /// Writes back the vx and vy saved at the start of Execute, so it must run only after they
        /// were captured.
        /// </summary>
        private void RestorePlateSpeed()
        {
            Beltetro.LLC.Structures.PLATE_MOVE plateVelocity = new Beltetro.LLC.Structures.PLATE_MOVE();

            plateVelocity.vx = this.speedXBeforeShaking;
            plateVelocity.vy = this.speedYBeforeShaking;

            CheckError(presentationClient.Command(plateVelocity, "vx", "vy"));
        }

        #endregion Protected Methods
    }

	/// <summary>
	/// Summary description for PlateMove.
	/// </summary>
	internal class PlateMoveAction : LLCAction
	{
		#region Private Members

		/// <summary>
		/// Target type.
		/// </summary>
		private PlateTargets	target;
		
		/// <summary>
		/// Rows on target.
		/// </summary>
		private int             row;
		
		/// <summary>
		/// Column on target.
		/// </summary>
		private int             col;

		#endregion Private Members

		#region Constructor

		public PlateMoveAction(PlateTargets target, int row, int col)
		{
			this.target = target;
			this.row = row;
			this.col = col;
		}

		#endregion Constructor

		#region Protected Methods

		protected override void	Execute()
		{
			MoveToPos(target, row, col);
		}

		#endregion Protected Methods
	}
}
