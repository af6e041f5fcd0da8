using System;
using System.Drawing;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// User control: enrol a user (name, password, grade), and delete, suspend or reinstate the
	/// selected user, reset their password to the one typed, or (CE_CARD_LOGIN) make the card in the
	/// reader their log-on card. Only users and grades up to the operator's own grade are offered.
	/// </summary>
	public class FormUserControl : Form
	{
		UserLogin login;
		ListView listUsers = new ListView();
		TextBox textName = new TextBox(), textPassword = new TextBox();
		ComboBox comboGrade = new ComboBox();
		int y = 10;

		public FormUserControl(UserLogin userlogin)
		{
			login = userlogin;
			Text = "User Control";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(560, 330);

			listUsers.SetBounds(10, 10, 400, 310);
			listUsers.View = View.Details;
			listUsers.FullRowSelect = true;
			listUsers.MultiSelect = false;
			listUsers.HideSelection = false;
			listUsers.Columns.Add("Name", 110);
			listUsers.Columns.Add("Grade", 90);
			listUsers.Columns.Add("Last Log On", 125);
			listUsers.Columns.Add("State", 70);
			Controls.Add(listUsers);

			AddControl("User Name", textName);
			AddControl("Password", textPassword);
			textPassword.UseSystemPasswordChar = true;
			AddControl("Grade", comboGrade);
			comboGrade.DropDownStyle = ComboBoxStyle.DropDownList;
			for (int grade = 1; grade <= login.GetCurrentUserLevel(); grade++)
				comboGrade.Items.Add(FormMain.mGenSetAccess.GetUserGradeName(grade));
			comboGrade.SelectedIndex = 0;

			AddButton("Enrol").Click += delegate { Done(login.Enrol(textName.Text, comboGrade.SelectedIndex + 1, textPassword.Text)); };
			AddButton("Delete").Click += delegate { if (Selected() != null) { login.Delete(Selected()); Done(null); } };
			AddButton("Suspend / Reinstate").Click += delegate { if (Selected() != null) { login.Suspend(Selected(), !login.IsSuspended(Selected())); Done(null); } };
			AddButton("Reset Password").Click += delegate { if (Selected() != null) Done(login.ResetPassword(Selected(), textPassword.Text)); };
			if (UserLogin.CardLogin())
				AddButton("Enrol Card").Click += delegate { if (Selected() != null) Done(login.EnrolCard(Selected()) ? null : "No card in the reader"); };
			AddButton("Close").DialogResult = DialogResult.Cancel;
			Fill();
		}

		void AddControl(string label, Control box)
		{
			Label l = new Label();
			l.Text = label;
			l.SetBounds(420, y, 130, 16);
			box.Name = label;
			box.SetBounds(420, y + 16, 130, 20);
			Controls.Add(l);
			Controls.Add(box);
			y += 42;
		}

		Button AddButton(string text)
		{
			Button b = new Button();
			b.Text = b.Name = text;
			b.SetBounds(420, y, 130, 24);
			Controls.Add(b);
			y += 30;
			return b;
		}

		string Selected()
		{
			return listUsers.SelectedItems.Count > 0 ? listUsers.SelectedItems[0].Text : null;
		}

		void Done(string reason)
		{
			if (reason != null)
				MessageBox.Show(reason, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			textPassword.Text = "";
			Fill();
		}

		void Fill()
		{
			listUsers.Items.Clear();
			foreach (string[] row in login.ListUsers(login.GetCurrentUserLevel()))
				listUsers.Items.Add(new ListViewItem(row));
		}
	}
}
