using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The window of the card simulator reader: Insert chooses a card image (a &lt;cardsim&gt; file,
	/// from the simcards folder) and puts it in the reader; Remove takes it out. It stays open as
	/// long as the reader, so it has no close box.
	/// </summary>
	public class VirtuaReader : Form
	{
		public Button InsertButton;
		private Button removeButton;
		private CSimReader reader;

		public VirtuaReader(CSimReader reader)
		{
			this.reader = reader;
			Text = reader.GetReaderInfo();
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ClientSize = new Size(250, 40);

			InsertButton = new Button();
			InsertButton.Text = "Insert card...";
			InsertButton.SetBounds(8, 8, 112, 24);
			InsertButton.Click += new EventHandler(InsertButton_Click);
			removeButton = new Button();
			removeButton.Text = "Remove card";
			removeButton.SetBounds(130, 8, 112, 24);
			removeButton.Click += new EventHandler(removeButton_Click);
			Controls.Add(InsertButton);
			Controls.Add(removeButton);
		}

		private void InsertButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Card images (*.xml)|*.xml";
			dlg.InitialDirectory = FormMain.m_sAppPath + "\\simcards";
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				reader.InsertCard(dlg.FileName);
				InsertButton.Enabled = false;
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			// Eject enables Insert again.
			reader.Eject();
		}
	}
}
