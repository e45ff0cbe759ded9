/*
 * Watches the door while the PMT is activated or activating outside calibration. When the door
 * opens, it shows a countdown dialog that a one-second timer advances; the PMT is switched off if
 * the bar fills or the user chooses Yes, and No asks the instrument to close the door.
 * TestDoorState is the entry point, and the showing flag routes calls made while the dialog is
 * open.
 */
using System;
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Warns when the door opens while the PMT is on: the door must close before the countdown ends,
	/// or the PMT is deactivated.
	/// </summary>
	internal class PMTDoorMonitor
	{
		private const int warningSeconds = 30;

		private Form1 mainForm;
		private PMTDoorOpenDialog dialog;
		private Timer countdown;
		private bool showing;

		public PMTDoorMonitor(Form1 mainForm)
		{
			this.mainForm = mainForm;
			countdown = new Timer();
			countdown.Interval = 1000;
			countdown.Tick += new EventHandler(countdown_Tick);
		}

		public void TestDoorState()
		{
			InstrumentStatus status = Instrument.Status;
			bool pmtOn = (status.PMTState == PMTState.Activated || status.PMTState == PMTState.Activating) && !status.IsCalibrating;
			// The sensor is read only while the PMT matters; otherwise the door counts as closed
			// and nothing is shown.
			Instrument.DoorState door = pmtOn ? Instrument.DoorClosedSensor() : Instrument.DoorState.Closed;

			if (showing)
			{
				// While the dialog is up, a closed door dismisses it early and the countdown
				// stops.
				if (door == Instrument.DoorState.Closed)
					dialog.ForceClose();
				return;
			}
			if (door == Instrument.DoorState.Closed)
				return;

			showing = true;
			dialog = new PMTDoorOpenDialog(warningSeconds);
			// The timer runs only around dialog.Start, and showing is cleared after it, so calls
			// made while the dialog is open take the branch above.
			countdown.Enabled = true;
			dialog.Start(new EventHandler(dialog_Action), door == Instrument.DoorState.OpenManual);
			countdown.Enabled = false;
			showing = false;
		}

		private void countdown_Tick(object sender, EventArgs e)
		{
			// Each tick advances the bar by one; on the tick after it reaches Maximum, the dialog
			// closes and the PMT is deactivated.
			if (dialog.progressBar.Value < dialog.progressBar.Maximum)
			{
				dialog.progressBar.Value++;
				return;
			}
			dialog.ForceClose();
			Deactivate();
		}

		private void dialog_Action(object sender, EventArgs e)
		{
			// Yes switches the PMT off; No asks the instrument to close the door; any other result
			// leaves the state unchanged.
			switch (dialog.DialogResult)
			{
				case DialogResult.Yes:
					Deactivate();
					break;
				case DialogResult.No:
					Instrument.CloseDoor(true);
					break;
			}
		}

		private void Deactivate()
		{
			Instrument.ActivatePMT(false);
			// Refreshes the main form's start button after the PMT state changes.
			mainForm.UpdateStartButton();
		}
	}
}
