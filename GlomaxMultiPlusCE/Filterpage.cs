/*
 * Wizard page that offers five radio choices for the fluorometer filter and keeps them in step
 * with the shared RunWizard.Protocol. Activating the page reads the protocol's FluoroFilter and
 * selects the matching radio. Leaving the page writes the chosen radio back to the protocol and
 * sets Result to that choice's display text. Both switches depend on the order in which the
 * constructor adds the radios.
 */
namespace Modulus
{
	using System.Windows.Forms;

	using UIControls;

	public class Filterpage : RadioWizPage
	{
		public Filterpage(System.Windows.Forms.Control parent, string title) : base(parent, title)
		{
			// Required to init the UI
			this.BodyText = Guide.Resources.GetString("fluFilterMessage");

			// These five calls fix indices 0 to 4 as UV, Blue, Green, Red and custom (AFC), so
			// reordering them requires changing both switches below.
			AddRadio(Guide.Resources.GetString("uvFilter"));
			AddRadio(Guide.Resources.GetString("blueFilter"));
			AddRadio(Guide.Resources.GetString("greenFilter"));
			AddRadio(Guide.Resources.GetString("redFilter"));
			AddRadio(Guide.Resources.GetString("customFilter"));
		}

		#region public properties
		public override bool Active
		{
			set
			{
				base.Active	= value;
				if(value)
				{
					this.DisplayProtocol();
				}
				else
				{
					this.UpdateProtocol();
				}
			}
		}
		#endregion

		private void UpdateProtocol()
		{
			// An index outside 0 to 4 matches no case, so the protocol's filter and Result both
			// stay unchanged.
			switch(this.ActiveIndex)
			{
				case 0:
					RunWizard.Protocol.FluoroFilter = FluorometerFP.UV;
					this.Result = Guide.Resources.GetString("uvFilter");
				break;

				case 1:
					RunWizard.Protocol.FluoroFilter = FluorometerFP.Blue;
					this.Result = Guide.Resources.GetString("blueFilter");
				break;

				case 2:
					RunWizard.Protocol.FluoroFilter = FluorometerFP.Green;
					this.Result = Guide.Resources.GetString("greenFilter");
				break;

				case 3:
					RunWizard.Protocol.FluoroFilter = FluorometerFP.Red;
					this.Result = Guide.Resources.GetString("redFilter");
				break;

				case 4:
					RunWizard.Protocol.FluoroFilter = FluorometerFP.AFC;
					this.Result = Guide.Resources.GetString("customFilter");
				break;
			}
		}

		private void DisplayProtocol()
		{
			int index = 0;

			FluorometerFP filter = RunWizard.Protocol.FluoroFilter;

			switch(filter)
			{
				case FluorometerFP.UV:
					index = 0;
				break;

				case FluorometerFP.Blue:
					index = 1;
				break;

				case FluorometerFP.Green:
					index = 2;
				break;

				case FluorometerFP.Red:
					index = 3;
				break;

				case FluorometerFP.AFC:
					index = 4;
				break;

				// A filter value with no radio is shown as UV, and it is overwritten with UV when
				// the page is left.
				default:
					index = 0;
				break;
			}

			this.ActivateRadio(index);
		}
	}
}
