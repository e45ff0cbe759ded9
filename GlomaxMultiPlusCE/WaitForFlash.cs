/*
 * Waits for a USB flash drive and then runs a caller's operation. ShowDialog shows a modal dialog
 * and starts a one-second timer. Each tick checks FlashDrive.Detected: if a drive is found, the
 * timer stops, the dialog closes and the operation runs; otherwise the dialog icon toggles. When
 * the user cancels, the timer is disposed and WaitCancelled is raised.
 */
namespace Modulus
{
	using System;
	using System.Windows.Forms;
	using UIControls;
	using Beltetro.LLC.Client;

	internal class WaitForFlash
	{
		public delegate void Operation();		// represents an operation with 0 arguments and no return value
		public event EventHandler WaitCancelled;

		#region instance variables
		Operation				  theOperation;
		int						  flashInterval	= 1000;		// updates flash UI icon
		string					  title;
		string					  message;
		private Timer flashTimer;
		#endregion

		public WaitForFlash(string title, string message)
		{
			this.title = title;
			// Only an empty string gets the default prompt, and a null message is stored as null.
			if(message == string.Empty)
			{
				this.message = "Plug in USB flash drive";
			}
			else
			{
				this.message = message;
			}
		}

		#region					cUI

		public void ShowDialog(Operation operation)
		{
			theOperation = operation;
			UIManager ui = UIManager.Instance();
			Dialog dialog = ui.Dialog;

			dialog.DialogIcon				= "flashIcon.png";
			dialog.Modal					= true;
			dialog.MessageFont				= new System.Drawing.Font("Tahoma", 16.0F, System.Drawing.FontStyle.Regular);
			dialog.MessageLabel.BackColor	= System.Drawing.Color.FromArgb( 224, 228, 226 );
			dialog.MessageLabel.ForeColor	= System.Drawing.Color.Black;

			// The dialog's single button calls cmdLooking_Action, and the timer starts right after
			// the dialog is shown.
			dialog.Show(title, this.message, (int)Help.Keys.USBPort, DialogButtons.Single, new EventHandler(this.cmdLooking_Action));
			StartFlashTimer();
		}

		#endregion			cUI

		#region					cClock

		void StartFlashTimer()
		{
			// Each ShowDialog call creates a new timer in this field.
			flashTimer				= new System.Windows.Forms.Timer();
			flashTimer.Interval		= flashInterval;
			flashTimer.Tick			+= new EventHandler(this.flashTimer_Tick);
			flashTimer.Enabled		= true;
		}

		private void flashTimer_Tick(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();

			if (FlashDrive.Detected)
			{
				// The timer is disabled before the operation runs, so the operation runs once for
				// each detection.
				flashTimer.Enabled = false;

				ui.Dialog.ForceClose();

				if (theOperation != null)
				{
					theOperation();
				}
			}
			else
			{
				ui.Dialog.ToggleIcon();
			}
		}

		private void cmdLooking_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			DialogResult result = ui.Dialog.DialogResult;
			// Results other than Cancel leave the timer polling.
			if(result == DialogResult.Cancel)
			{
				flashTimer.Dispose();
				if(WaitCancelled != null)
				{
					WaitCancelled(this, null);
				}
			}
		}

		#endregion			cClock

	}
}
