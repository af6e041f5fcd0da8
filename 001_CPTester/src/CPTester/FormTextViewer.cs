using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Read-only text window with one close button. Only the title and the button text are used of the
	/// arguments its caller passes.
	/// </summary>
	public class FormTextViewer : Form
	{
		private TextBox textBoxText;
		private Button buttonClose;

		public FormTextViewer(string title, string closeButtonText, object unknown1, object unknown2, bool unknown3, int unknown4, object unknown5)
		{
			InitializeComponent();
			Text = title;
			buttonClose.Text = closeButtonText;
		}

		public void LoadText(FileInfo file)
		{
			textBoxText.Text = File.ReadAllText(file.FullName);
			textBoxText.Select(0, 0);
		}

		private void InitializeComponent()
		{
			this.textBoxText = new TextBox();
			this.buttonClose = new Button();
			this.SuspendLayout();
			this.textBoxText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxText.Location = new System.Drawing.Point(12, 12);
			this.textBoxText.Multiline = true;
			this.textBoxText.Name = "textBoxText";
			this.textBoxText.ReadOnly = true;
			this.textBoxText.ScrollBars = ScrollBars.Both;
			this.textBoxText.Size = new System.Drawing.Size(560, 400);
			this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(497, 420);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(584, 455);
			this.Controls.Add(this.textBoxText);
			this.Controls.Add(this.buttonClose);
			this.Name = "FormTextViewer";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
