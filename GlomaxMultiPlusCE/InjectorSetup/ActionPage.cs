/*
 * Shows a wizard page with three radio choices (prime, flush, reverse purge). When the page
 * becomes active, the radio is set from SetupWizard.Actions. When the page is left, the chosen
 * index is written back to Actions and to the page Result.
 */
using Beltetro.LLC.Client;

namespace Modulus.InjectorSetup
{
	public class ActionPage : RadioWizPage
	{
		public ActionPage(System.Windows.Forms.Control parent, string title) : base(parent, title)
		{
			BodyText = SetupWizard.GetResString("actionMessage");
			RadioNormalArt = "SetupWizRadioNormal.png";
			RadioDownArt = "SetupWizRadioDown.png";
			AddRadio(SetupWizard.GetResString("prime"));
			AddRadio(SetupWizard.GetResString("flush"));
			AddRadio(SetupWizard.GetResString("reversePurge"));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;

				if (value)
				{
					DisplayAction();
				}
				else
				{
					UpdateAction();
				}
			}
		}

		private void UpdateAction()
		{
			// Any other index leaves Actions and Result unchanged.
			switch (ActiveIndex)
			{
				case 0:
					SetupWizard.Actions = ActionOptions.prime;
					Result = SetupWizard.GetResString("prime");
					break;
				case 1:
					SetupWizard.Actions = ActionOptions.flush;
					Result = SetupWizard.GetResString("flush");
					break;
				case 2:
					SetupWizard.Actions = ActionOptions.purge;
					Result = SetupWizard.GetResString("reversePurge");
					break;
			}
		}
	
		private void DisplayAction()
		{
			// The cast assumes the ActionOptions numbers match the radio order added in the
			// constructor.
			ActivateRadio((int) SetupWizard.Actions);
		}
		
	}
}
