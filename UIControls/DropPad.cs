/*
 * Shows a pop-up list of strings for a setting control. ShowPad refills the list from Entries each
 * time it opens, and picking an item ends the edit through the owning setting control, which can
 * then read Selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	public class DropPad : EditPad
	{
		private ListBox listBox = new ListBox();

		public string[] Entries;

		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
    	{
      		SettingControl.EditComplete();
    	}

		public string Selection
		{
			get
			{
				if(listBox.SelectedItem == null)
					return string.Empty;
				return(listBox.SelectedItem.ToString());

			}
		}

		public Point ScreenLocation = new Point(80,46);

		public DropPad()
		{
			base.Initialize("DropPadNormal.png","",false);

			listBox.Location = new Point(18,18);
			listBox.Size = new Size(290,155);
			listBox.Font = new Font("Tahoma", 16, FontStyle.Regular);

			Controls.Add(listBox);
			listBox.BringToFront();

			listBox.SelectedIndexChanged += 
				new EventHandler(listBox_SelectedIndexChanged);
		}

		public override void ShowPad()
		{
			// Entries must be set before ShowPad, because the list is rebuilt from it on every
			// opening.
			listBox.Items.Clear();
			foreach(string s in Entries)
				listBox.Items.Add(s);
			base.ShowPad();
		}

		protected override void SetLocation(SettingControl setting) {
			this.Location = ScreenLocation;
		}
	}
}
