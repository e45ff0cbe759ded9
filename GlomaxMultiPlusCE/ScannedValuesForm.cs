using System;
using System.Drawing;
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Lists the values read at each scan point of the well touched on the results grid.
	/// </summary>
	public class ScannedValuesForm : Form
	{
		private ListBox valueList = new ListBox();

		public ScannedValuesForm()
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Text = "Scanned Values";
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(440, 60);
			ClientSize = new Size(180, 200);
			valueList.Dock = DockStyle.Fill;
			valueList.Font = new Font("Tahoma", 10, FontStyle.Regular);
			Controls.Add(valueList);
		}

		public bool IsOpen
		{
			// Becomes false once the form has been closed and disposed.
			get { return !IsDisposed; }
		}

		/// <summary>
		/// values[0] holds the number of scan points, the points follow.
		/// </summary>
		public void UpdateValues(float[] values)
		{
			valueList.Items.Clear();
			// values[0] is the point count, and the loop stops at whichever ends first, the count
			// or the array. An empty array never reads values[0], because the length test
			// short-circuits. A count of 2.5 shows 2 points.
			for (int i = 1; i < values.Length && i <= values[0]; i++)
				valueList.Items.Add(string.Format("{0}: {1:0.##0}", i, values[i]));
		}
	}
}
