using System.Windows.Forms;

namespace Modulus.InjectorSetup
{
	/// <summary>
	/// Injector setup page for the flush sequence: standard (water, ethanol, water, air) or custom cycles
	/// </summary>
	public class SequencePage : RadioWizPage
	{
		public SequencePage(Control parent, string title) : base(parent, title)
		{
			BodyText = SetupWizard.GetResString("sequenceMessage");
			RadioNormalArt = "SetupWizRadioNormal.png";
			RadioDownArt = "SetupWizRadioDown.png";
			AddRadio(SetupWizard.GetResString("standardFlush"));
			AddRadio(SetupWizard.GetResString("customFlush"));
		}

		/// <summary>
		/// Entering checks the radio for the stored FlushType; leaving stores the choice. Radio
		/// order must follow FlushOptions: 0 standard, 1 custom.
		/// </summary>
		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
					ActivateRadio((int)SetupWizard.FlushType);
				else
				{
					SetupWizard.FlushType = (FlushOptions)ActiveIndex;
					Result = SetupWizard.GetResString(ActiveIndex == 0 ? "standardFlush" : "customFlush");
				}
			}
		}
	}
}
