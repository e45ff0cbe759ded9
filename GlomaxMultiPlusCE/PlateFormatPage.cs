/*
 * Shows six plate formats as radio buttons, chosen from three parallel arrays by index: rows,
 * columns and the full well map of each format. Leaving the page rewrites the protocol's size and
 * maps only when the column count changes, so reselecting the current format keeps its well
 * selection.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for the plate format; the whole plate is selected
	/// </summary>
	public class PlateFormatPage : RadioWizPage
	{
		/// <summary>
		/// The formats are matched by column count alone, so each format must have a distinct
		/// column count.
		/// </summary>
		private int[] rows = { 2, 3, 4, 6, 8, 16 };
		private int[] columns = { 3, 4, 6, 8, 12, 24 };
		private string[] fullMaps = { "EE", "FFF", "FCFCFCFC", "FFFFFFFFFFFF", "FFFFFFFFFFFFFFFFFFFFFFFF", new string('F', 96) };

		public PlateFormatPage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("plateFormatMessage");
			for (int i = 0; i < rows.Length; i++)
				AddRadio((rows[i] * columns[i]) + " Well", 40 + (i / 3) * 200, 120 + (i % 3) * 45);
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				if (value)
					ActivateRadio(System.Array.IndexOf(columns, RunWizard.Protocol.PlateColumns));
				else
				{
					if (RunWizard.Protocol.PlateColumns != columns[ActiveIndex])
					{
						RunWizard.Protocol.PlateRows = rows[ActiveIndex];
						RunWizard.Protocol.PlateColumns = columns[ActiveIndex];
						RunWizard.Protocol.WellMap = fullMaps[ActiveIndex];
						// The reference map has the same length as the well map, with every F, E
						// and C replaced by 0.
						RunWizard.Protocol.ReferenceWellMap = fullMaps[ActiveIndex].Replace('F', '0').Replace('E', '0').Replace('C', '0');
					}
					Result = (rows[ActiveIndex] * columns[ActiveIndex]) + " Well";
				}
			}
		}
	}
}
