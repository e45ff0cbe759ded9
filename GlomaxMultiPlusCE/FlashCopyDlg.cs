using System;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Asks whether to copy the result shown (No) or all results (Yes) to the USB flash drive.
	/// </summary>
	public class FlashCopyDlg : Dialog
	{
		public FlashCopyDlg() : base("DialogLarge.png")
		{
			Modal = true;
		}

		public void Show(Protocol protocol, EventHandler dialogAction)
		{
			// The Yes button copies all results and the No button copies only this file.
			YesLabel = "All";
			NoLabel = "This File";
			DialogIcon = "flashIcon.png";
			Show("Copy Results", "Copy the result \"" + protocol.Label + "\" or all results to the USB flash drive?",
				(int)Help.Keys.USBIcon, DialogButtons.YesNoCancel, dialogAction);
		}
	}
}
