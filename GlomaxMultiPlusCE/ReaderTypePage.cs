/*
 * Lets the user choose luminescence, fluorescence or absorbance. Two parallel arrays map the radio
 * index to the protocol's OperationType and to its resource label; the type is read on activation
 * and written back when the page is left.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for choosing the measurement: luminescence, fluorescence or absorbance
	/// </summary>
	public class ReaderTypePage : RadioWizPage
	{
		private OperationType[] types = { OperationType.Luminescence, OperationType.Fluorescence, OperationType.Absorbance };
		/// <summary>
		/// Must stay in the same order as types, because one index selects both.
		/// </summary>
		private string[] names = { "luminescence", "fluorescence", "absorbance" };

		public ReaderTypePage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("measMessage");
			foreach (string name in names)
				AddRadio(Guide.Resources.GetString(name));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
					ActivateRadio(System.Array.IndexOf(types, RunWizard.Protocol.Type));
				else
				{
					// The type is written every time the page is left, even if it is unchanged.
					RunWizard.Protocol.Type = types[ActiveIndex];
					Result = Guide.Resources.GetString(names[ActiveIndex]);
				}
			}
		}
	}
}
