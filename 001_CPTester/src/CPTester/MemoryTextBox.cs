using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Gives a ComboBox a list of the entries last used, newest first, kept in genset section
	/// MEMORY as key1, key2 ... (e.g. Search1 for the find dialog's "Search").
	/// </summary>
	public class MemoryTextBox
	{
		ComboBox box;
		string key;
		int maxEntries;

		public MemoryTextBox(ComboBox box, string key, int maxEntries)
		{
			this.box = box;
			this.key = key;
			this.maxEntries = maxEntries;
			for (int i = 1; i <= maxEntries; i++)
			{
				string entry = FormMain.mGenSetAccess.GetConfigString("MEMORY", key + i, "");
				if (entry.Length > 0)
				{
					box.Items.Add(entry);
				}
			}
		}

		/// <summary>
		/// Moves the text in the box to the top of the list (once, case kept), dropping the oldest
		/// past maxEntries.
		/// </summary>
		public void RememberCurrent()
		{
			string text = box.Text;
			if (text.Length == 0)
			{
				return;
			}
			box.Items.Remove(text);
			box.Items.Insert(0, text);
			if (box.Items.Count > maxEntries)
			{
				box.Items.RemoveAt(maxEntries);
			}
			// Taking the selected entry out of the list empties the box
			box.Text = text;
		}

		public void SaveMemory()
		{
			for (int i = 1; i <= maxEntries; i++)
			{
				FormMain.mGenSetAccess.SetConfigString("MEMORY", key + i, i <= box.Items.Count ? (string)box.Items[i - 1] : "", i == maxEntries);
			}
		}
	}
}
