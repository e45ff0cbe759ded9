/*
 * Lets the user choose single or dual wavelength. Activating the page selects the radio that
 * matches the protocol's left-injector wavelength count. Deactivating it writes the chosen radio
 * back as that count and sets the result text.
 */
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	/// <summary>
	/// Run setup page for selecting single or dual wavelength 
	/// </summary>
	public class AbsDualPage : RadioWizPage
	{
		public AbsDualPage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("dualMessage");
			AddRadio(Guide.Resources.GetString("dualOption1"));
			AddRadio(Guide.Resources.GetString("dualOption2"));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
				{
					DisplayProtocol();
				}
				else
				{
					UpdateProtocol();
				}					
			}
		}

		private void UpdateProtocol()
		{
			switch (ActiveIndex)
			{
				case 0: // single
					RunWizard.Protocol.SetWavelengthCount(InjectorID.Left, 1);
					Result = Guide.Resources.GetString("single");
				break;
				case 1: // dual
					RunWizard.Protocol.SetWavelengthCount(InjectorID.Left, 2);
					Result = Guide.Resources.GetString("dual");
				break;
			}
		}

		private void DisplayProtocol()
		{
			int index = 0;
			// Any count above one maps to the dual radio, so a stored count of 3 would also show
			// as dual.
			if (RunWizard.Protocol.GetWavelengthCount(InjectorID.Left) > 1)
			{
				index = 1;
			}

			ActivateRadio(index);
		}
	}
}
