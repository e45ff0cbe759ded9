using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for CloseDoorAction.
	/// </summary>
	internal class CloseDoorAction : LLCAction
	{
		#region Private Members


		private const int LED_18_17_16_ERROR_NUMBER		= 12;								// in binary: 1100 
		private const int LED_18_17_17_16_ERROR_NUMBER	= 15;								// in binary: 1111

		private bool plate = false;
		private bool closing;

		#endregion Private Members

		public CloseDoorAction(bool close)
		{
			closing = close;
		}

		#region Public Properties

		/// <summary>
		/// Indicator for plate on the door.
		/// </summary>
		public bool Plate
		{
			get { return plate; }
		}

		#endregion Public Properties

		/// <summary>
		/// Execute the CloseDoor Operation.
		/// </summary>
		protected override void	Execute()
		{
			try
			{
				// Close/Open the door.
				if (closing)
				{
					// Target type and its coordinate.
					MoveToPos(PlateTargets.Home, 0, 0);
				}
				else
				{
					MoveToPos(PlateTargets.Door, 0, 0);
				}
			}
			catch (InstrumentErrorException ex)
			{
				// This is to avoid LED-16-LED-17 and LED-16-LED-17-LED-18 warning when closing the door.
				// On 500 series, LPMT close door command, LED-16 and LED-16-LED-17 occurs during last control pin movement 
				// on closing the door.
				// This is only if the door is closing normally.
				if (!closing)
				{
					throw;
				}

				// While closing, error codes 12 and 15 are swallowed so the move counts as done
				// and the plate check still runs; any other code is rethrown.
				if ((ex.ErrorCode != LED_18_17_16_ERROR_NUMBER) &&
					(ex.ErrorCode != LED_18_17_17_16_ERROR_NUMBER))
				{
					throw;
				}
			}

			// Reset on every run so a stale true never survives; opening the door always leaves
			// Plate false.
			plate = false;

			// Check for plate mismatch on closing only.
			if (closing)
			{
				PlateDetectAction detect = new PlateDetectAction();
				detect.ExecuteDetect(presentationClient, llcClient);

				// Any PlateStatus above zero counts as a plate present.
				if (detect.PlateStatus > 0)
				{
					plate = true;
				}
			}
		}
	}
}
