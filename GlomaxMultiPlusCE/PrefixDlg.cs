using System;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Asks for the name prefix of the result file before a run starts; OK starts the run.
	/// </summary>
	public class PrefixDlg : EditDialog
	{
		private EventHandler startAction;

		public PrefixDlg(Control parent, EventHandler startAction)
		{
			this.startAction = startAction;
			Modal = true;
			EditText = "Results";
			SetParent(parent);
		}

		public void ShowDialog()
		{
			Show("Result Name", "Enter a name for the result file", DialogButtons.OKCancel, new EventHandler(PrefixDlg_Action));
			// Editing is turned on only after the dialog is shown.
			Editing = true;
		}

		private void PrefixDlg_Action(object sender, EventArgs e)
		{
			// Cancel does nothing. The run starts only on OK.
			if (DialogResult == DialogResult.OK)
				startAction(this, e);
		}
	}
}
