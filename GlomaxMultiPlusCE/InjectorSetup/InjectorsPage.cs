/*
 * A setup wizard page with three radio choices, injector 1, injector 2 and both, at positions 0 to
 * 2. Activating the page sets its body text for the wizard's current action and selects the radio
 * for the stored choice. Deactivating it writes the selected radio back to SetupWizard.Injectors
 * and to the page's Result text.
 */
using System.Windows.Forms;
using UIControls;

namespace Modulus.InjectorSetup
{
	public class InjectorsPage : RadioWizPage
	{
		public InjectorsPage(Control parent, string title) : base(parent, title)
		{
			base.RadioNormalArt = "SetupWizRadioNormal.png";
			base.RadioDownArt = "SetupWizRadioDown.png";
			base.AddRadio(SetupWizard.GetResString("injector1"));
			base.AddRadio(SetupWizard.GetResString("injector2"));
			base.AddRadio(SetupWizard.GetResString("bothInjectors"));
		}

		/// <summary>
		/// Flush and purge each get their own text. Prime, and any other action, get the prime
		/// message.
		/// </summary>
		private void SetMessage()
		{
			ActionOptions actionOptions = SetupWizard.Actions;
			if (actionOptions != ActionOptions.prime)
			{
				if (actionOptions != ActionOptions.flush)
				{
					if (actionOptions != ActionOptions.purge)
					{
						base.BodyText = SetupWizard.GetResString("injectorsPrimeMessage");
					}
					else
					{
						base.BodyText = SetupWizard.GetResString("injectorsPurgeMessage");
					}
				}
				else
				{
					base.BodyText = SetupWizard.GetResString("injectorsFlushMessage");
				}
			}
			else
			{
				base.BodyText = SetupWizard.GetResString("injectorsPrimeMessage");
			}
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				// True shows the stored choice. False saves the current one, so leaving with the
				// second radio selected stores injector2.
				if (value)
				{
					DisplayInjectors();
					return;
				}
				UpdateInjectors();
			}
		}
		
		private void UpdateInjectors()
		{
			// Any other index leaves both Injectors and Result unchanged.
			switch (base.ActiveIndex)
			{
			case 0:
				SetupWizard.Injectors = InjectorOptions.injector1;
				base.Result = SetupWizard.GetResString("injector1");
				break;
			case 1:
				SetupWizard.Injectors = InjectorOptions.injector2;
				base.Result = SetupWizard.GetResString("injector2");
				break;
			case 2:
				SetupWizard.Injectors = InjectorOptions.bothInjectors;
				base.Result = SetupWizard.GetResString("bothInjectors");
				break;
			}
		}

		private void DisplayInjectors()
		{
			SetMessage();
			// The cast relies on the InjectorOptions values matching the radio order 0 to 2 that
			// UpdateInjectors uses.
			base.ActivateRadio((int)SetupWizard.Injectors);
		}
	}
}
