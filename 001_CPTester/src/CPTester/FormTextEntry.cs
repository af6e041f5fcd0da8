using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// One-line text entry: a prompt, the text, OK and Cancel.
	/// </summary>
	public partial class FormTextEntry : Form
	{
		public FormTextEntry(string prompt, string title)
		{
			InitializeComponent();
			labelPrompt.Text = prompt;
			Text = title;
		}

		public string GetText()
		{
			return textBoxEntry.Text;
		}

		public void SetText(string text)
		{
			textBoxEntry.Text = text;
		}
	}
}
