/*
 * Protocol-selection wizard page for choosing the measurement type. Three parallel arrays map the
 * radio index to the OperationType, the label resource and that type's factory protocol name.
 * Changing the type resets the selection to that factory protocol, while keeping the same type
 * preserves whatever protocol was already chosen.
 */
using System.Windows.Forms;

namespace Modulus.SelectProtocol
{
	/// <summary>
	/// Protocol selection page for the measurement; the factory protocol of that measurement is the default
	/// </summary>
	public class MeasurementPage : RadioWizPage
	{
		private OperationType[] types = { OperationType.Luminescence, OperationType.Fluorescence, OperationType.Absorbance };
		private string[] names = { "luminescence", "fluorescence", "absorbance" };
		/// <summary>
		/// Same order as types: index 1 gives Fluorescence together with "Fluorometer Protocol".
		/// </summary>
		private string[] factoryProtocols = { "Luminescence Protocol", "Fluorometer Protocol", "Absorbance Protocol" };

		public MeasurementPage(Control parent, string title) : base(parent, title)
		{
			BodyText = SelectWizard.SelectResources.GetString("measMessage");
			foreach (string name in names)
				AddRadio(SelectWizard.SelectResources.GetString(name));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
					ActivateRadio(System.Array.IndexOf(types, SelectWizard.ProtocolInfo.OperationType));
				else
				{
					// The reset happens only on a real change, so a user protocol chosen earlier
					// survives when the page is passed without changing the measurement.
					if (SelectWizard.ProtocolInfo.OperationType != types[ActiveIndex])
					{
						SelectWizard.ProtocolInfo.OperationType = types[ActiveIndex];
						SelectWizard.ProtocolInfo.Category = ProtocolCat.Factory;
						SelectWizard.ProtocolInfo.Name = factoryProtocols[ActiveIndex];
					}
					Result = SelectWizard.SelectResources.GetString(names[ActiveIndex]);
				}
			}
		}
	}
}
