using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// A message with one button per caption the script gives (Tcl "SoftDialog message A|B|C");
	/// GetResult is the caption of the button pressed.
	/// </summary>
	public class SoftDialog : Form
	{
		string result = string.Empty;

		public SoftDialog(string message, string[] buttons)
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Text = FormMain.productName;

			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.TopDown;
			panel.AutoSize = true;
			panel.Padding = new Padding(20);
			Label msg = new Label();
			msg.AutoSize = true;
			msg.MaximumSize = new Size(500, 0);
			msg.Font = new Font(msg.Font, FontStyle.Bold);
			msg.Text = message;
			panel.Controls.Add(msg);

			FlowLayoutPanel row = new FlowLayoutPanel();
			row.AutoSize = true;
			row.Margin = new Padding(0, 20, 0, 0);
			foreach (string caption in buttons)
			{
				Button button = new Button();
				button.AutoSize = true;
				// An empty caption is the plain OK button
				button.Text = caption.Length > 0 ? caption : FormMain.lang.GetMessage(187);
				button.DialogResult = DialogResult.OK;
				button.Click += delegate { result = button.Text; };
				row.Controls.Add(button);
			}
			panel.Controls.Add(row);
			Controls.Add(panel);
		}

		public string GetResult()
		{
			return result;
		}
	}
}
