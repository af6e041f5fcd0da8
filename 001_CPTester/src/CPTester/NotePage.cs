/*
 * Places one multiline text box on the given tab page, sized from the page's size at construction,
 * and reads or replaces its text through GetText and SetText.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CPTester
{
	public class NotePage
	{
		private TextBox notes;
		public TabPage tabPage;

		public NotePage(TabPage parent, string initialText)
		{
			tabPage = parent;
			notes = new TextBox();
			notes.Multiline = true;
			notes.Location = new Point(10, 19);
			notes.Name = "DisplayNotes";
			// Size is computed once, leaving 20 pixels of width and 100 of height unused; later
			// page resizes do not change it.
			notes.Size = new Size(tabPage.Width - 20, tabPage.Height - 100);
			notes.TabIndex = 0;
			notes.Text = initialText;
			tabPage.Controls.Add(notes);
		}
		public string GetText()
		{
			return notes.Text;
		}
		public void SetText(string newText)
		{
			notes.Text = newText;
		}
	}
}
