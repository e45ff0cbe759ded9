/*
 * Builds a dialog containing a single public 270 by 20 progress bar, placed at fixed coordinates
 * over the dialog art. Callers drive the bar directly through the progressBar field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

namespace UIControls
{
	public class ProgressDialog : Dialog
	{
		public ProgressBar progressBar;

		//constant definitions
		private const int progressLeft = 90;
		private const int progressTop = 86;


		#region Constructors

		public ProgressDialog() : base()
		{
			Initialize();
		}

		public ProgressDialog(String dialogArtResource)
			: base(dialogArtResource)
		{
			Initialize();
		}

		public void Initialize()
		{
			CreateProgressBar();
		}

		#endregion

		//=======================================================================
		// Method : CreateProgressBar()
		//
		// Description : Creates the progress bar control 
		//=======================================================================
		private void CreateProgressBar()
		{
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.progressBar.Location = new System.Drawing.Point(progressLeft, progressTop);
			this.progressBar.Size = new System.Drawing.Size(270,20);
			// This sets the dialog's own background, not the bar's.
			BackColor = Color.White;

			this.Controls.Add(this.progressBar);
			// BringToFront keeps the bar above the dialog's other controls.
			this.progressBar.BringToFront();
		}
	}
}
