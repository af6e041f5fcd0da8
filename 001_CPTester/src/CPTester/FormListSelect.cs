using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Picks one item from a list. Each item may carry a tag, handed back by GetSelectedTag, and a
	/// tooltip, shown while the item is selected.
	/// </summary>
	public partial class FormListSelect : Form
	{
		private object[] tags;
		private string[] toolTips;

		public FormListSelect(string title, string[] items, object[] tags, int selectedIndex)
			: this(title, items, tags, null, selectedIndex, false)
		{
		}

		/// <summary>
		/// flag: the callers pass true; the list has no other mode.
		/// </summary>
		public FormListSelect(string title, string[] items, object[] tags, string[] toolTips, int selectedIndex, bool flag)
		{
			InitializeComponent();
			Text = title;
			this.tags = tags;
			this.toolTips = toolTips;
			listBoxItems.Items.AddRange(items);
			if (selectedIndex < items.Length)
			{
				listBoxItems.SelectedIndex = selectedIndex;
			}
		}

		public object GetSelectedTag()
		{
			return (tags == null || listBoxItems.SelectedIndex < 0) ? null : tags[listBoxItems.SelectedIndex];
		}

		public int GetSelectedIndex()
		{
			return listBoxItems.SelectedIndex;
		}

		private void listBoxItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (toolTips != null && listBoxItems.SelectedIndex >= 0)
			{
				toolTip1.SetToolTip(listBoxItems, toolTips[listBoxItems.SelectedIndex]);
			}
		}

		private void listBoxItems_DoubleClick(object sender, EventArgs e)
		{
			if (listBoxItems.SelectedIndex >= 0)
			{
				DialogResult = DialogResult.OK;
			}
		}
	}
}
