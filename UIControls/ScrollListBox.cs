/*
 * Shows a window of up to ListBoxItemMax entries from a larger ItemsList. ItemsListIndex tracks
 * the selection in the full list, and listTop records where the visible window starts.
 * ShowSelectedItem rebuilds the window around that index, and UpdateItemsListIndex maps the
 * visible selection back. Selecting an entry also ends sleep mode.
 */
using System;

using System.Windows.Forms;
using System.Collections;

namespace UIControls
{
	public class ScrollListBox : ListBox
	{
		public int ListBoxItemMax = 14;
		public ArrayList ItemsList = new ArrayList();
		public int ItemsListIndex;

		int listTop;


		public ScrollListBox() : base()
		{
			this.SelectedIndexChanged += new EventHandler(ScrollListBox_SelectedIndexChanged);
		}

		void ScrollListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			Sleep.EndSleepMode();
		}

		public string SelectedItemName
		{
			get
			{
				return this.SelectedItem.ToString();
			}
		}

		public void ShowCurrentItem(string curItemName)
		{
			// A name that is not in the list selects the first item.
			ItemsListIndex = ItemsList.IndexOf(curItemName);

			if (ItemsListIndex < 0)
				ItemsListIndex = 0;

			ShowSelectedItem();
		}

		private string GetItemName(int index)
		{
			if (index < 0 || index >= ItemsList.Count)
				return "";

			return ItemsList[index].ToString();
		}

		public void ShowSelectedItem()
		{
			this.Items.Clear();

			// The window is centred on the selection and pulled back at either end. For example,
			// with 30 items, index 28 and a window of 14, listTop goes 21, then 16, and the
			// visible selection is 12.
			listTop = ItemsListIndex - ListBoxItemMax / 2;

			if (listTop + ListBoxItemMax > ItemsList.Count)
				listTop = ItemsList.Count - ListBoxItemMax;

			if (listTop < 0)
				listTop = 0;

			// With fewer items than the window holds, the extra rows are empty strings from
			// GetItemName.
			for (int i = listTop; i < listTop + ListBoxItemMax; i++)
			{
				this.Items.Add(GetItemName(i));
			}

			this.SelectedIndex = ItemsListIndex - listTop;
		}

		public void UpdateItemsListIndex()
		{
			// The clamping covers selections on the padding rows past the end of the list.
			ItemsListIndex = listTop + this.SelectedIndex;

			if (ItemsListIndex >= ItemsList.Count)
				ItemsListIndex = ItemsList.Count - 1;

			if (ItemsListIndex < 0)
				ItemsListIndex = 0;
		}

		public void MoveSelection(int delta)
		{
			UpdateItemsListIndex();

			ItemsListIndex += delta;

			if (ItemsListIndex >= ItemsList.Count)
				ItemsListIndex = ItemsList.Count - 1;

			if (ItemsListIndex < 0)
				ItemsListIndex = 0;

			ShowSelectedItem();
		}

	}
}
