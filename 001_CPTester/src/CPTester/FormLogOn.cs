using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// UserLogin's name and password dialog. With confirm it enrols the first user or changes a
	/// password (a given name is fixed); the Windows User and Card buttons log on without a password.
	/// </summary>
	public class FormLogOn : Form
	{
		TextBox textName = new TextBox(), textPassword = new TextBox(), textConfirm = new TextBox();
		public bool windowsUser, cardLogOn;

		public FormLogOn(string title, string name, bool confirm, bool windowsButton, bool cardButton)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(340, confirm ? 140 : 110);
			AddBox("User Name", textName, 12);
			AddBox("Password", textPassword, 42);
			if (confirm)
				AddBox("Confirm Password", textConfirm, 72);
			textName.Text = name;
			textName.ReadOnly = name.Length > 0;
			textPassword.UseSystemPasswordChar = textConfirm.UseSystemPasswordChar = true;

			AcceptButton = AddButton("OK", 255);
			CancelButton = AddButton("Cancel", 175);
			((Button)CancelButton).DialogResult = DialogResult.Cancel;
			if (windowsButton)
				AddButton("Windows User", 95).Click += delegate { windowsUser = true; };
			if (cardButton)
				AddButton("Card", 15).Click += delegate { cardLogOn = true; };
			ActiveControl = name.Length > 0 ? textPassword : textName;
		}

		void AddBox(string label, TextBox box, int y)
		{
			Label l = new Label();
			l.Text = label;
			l.SetBounds(10, y + 3, 115, 20);
			box.Name = label;
			box.SetBounds(130, y, 200, 20);
			Controls.Add(l);
			Controls.Add(box);
		}

		Button AddButton(string text, int x)
		{
			Button b = new Button();
			b.Text = b.Name = text;
			b.DialogResult = DialogResult.OK;
			b.SetBounds(x, ClientSize.Height - 32, 75, 24);
			Controls.Add(b);
			return b;
		}

		public string UserName { get { return textName.Text.Trim(); } }
		public string Password { get { return textPassword.Text; } }
		public string Confirm { get { return textConfirm.Text; } }
	}
}
