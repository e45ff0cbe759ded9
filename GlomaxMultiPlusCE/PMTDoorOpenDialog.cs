/*
 * Progress dialog warning that the PMT is active until the door closes. The bar runs from 0 to the
 * given maxTime, and Start resets it and shows the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Modulus
{
	internal class PMTDoorOpenDialog : UIControls.ProgressDialog 
	{
		private const int deactivateLeft = 20;

		public PMTDoorOpenDialog( int maxTime ) : base ("DialogLarge.png")
		{
			Location = new Point ( 158, 145) ;
			progressBar.Minimum = 0 ;
			progressBar.Maximum = maxTime ;
		}

		/// <summary>
		/// Button setup is redone on every call. In manual mode the Close button is hidden, leaving
		/// only Deactivate. dialogAction is passed on to DialogFrm.Show.
		/// </summary>
		public void Start (System.EventHandler dialogAction, bool manual )
		{
			progressBar.Value = progressBar.Minimum;
			MessageIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
			LongYes = true;
			YesLabel = "Deactivate";
			NoLabel = "Close";
			middleBtnLeft = deactivateLeft;
			NoVisible = !manual;
			DialogFrm dialogFrm = new DialogFrm ( this );
			dialogFrm.Show ("PMT Active", "Close Door, or PMT will deactivate",
					0, UIControls.DialogButtons.YesNo ,dialogAction );
		}
		private delegate void ShowDialogHandler( string title ,
			string message , int helpKey, UIControls.DialogButtons dialogButtons, System.EventHandler dialogAction  ) ;
	}
}
