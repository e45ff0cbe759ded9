/*
 * Offers single, repeated or kinetic reads as three radio buttons and maps the choice onto the
 * protocol's Kinetics flag and RunCount. The kinetic option is shown only for luminescence
 * protocols.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for one reading, repeated readings or a kinetic read (luminescence only)
	/// </summary>
	public class MultiReadPage : RadioWizPage
	{
		private string[] names = { "singleRead", "repeatRead", "kineticRead" };

		public MultiReadPage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("multiReadsMessage");
			foreach (string name in names)
				AddRadio(Guide.Resources.GetString(name));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
				{
					((Control)radioBtns[2]).Visible = RunWizard.Protocol.Type == OperationType.Luminescence;
					// Kinetics takes priority over RunCount, so a protocol with Kinetics set opens
					// on the kinetic option whatever its run count.
					ActivateRadio(RunWizard.Protocol.Kinetics ? 2 : RunWizard.Protocol.RunCount > 1 ? 1 : 0);
				}
				else
				{
					RunWizard.Protocol.Kinetics = ActiveIndex == 2;
					// Choosing repeat keeps an existing count of at least 2 and raises 1 to 2; any
					// other choice resets the count to 1.
					RunWizard.Protocol.RunCount = ActiveIndex == 1 ? System.Math.Max(2, RunWizard.Protocol.RunCount) : 1;
					Result = Guide.Resources.GetString(names[ActiveIndex]);
				}
			}
		}
	}
}
