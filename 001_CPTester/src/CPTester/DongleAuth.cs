using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Date/time unlock of a dongled reader: shows the challenge CDongleProtection.BackDoor made and
	/// takes the unlock code typed in. ReturnValue is that code after OK, "" after Cancel.
	/// </summary>
	public class DongleAuth : Form
	{
		public string ReturnValue = "";

		private Label labelChallenge;
		private TextBox textBoxChallenge;
		private Label labelResponse;
		private TextBox textBoxResponse;
		private Button buttonOK;
		private Button buttonCancel;

		public DongleAuth(string auth)
		{
			InitializeComponent();
			textBoxChallenge.Text = auth;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			ReturnValue = textBoxResponse.Text;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.labelChallenge = new Label();
			this.textBoxChallenge = new TextBox();
			this.labelResponse = new Label();
			this.textBoxResponse = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.labelChallenge.AutoSize = true;
			this.labelChallenge.Location = new System.Drawing.Point(12, 12);
			this.labelChallenge.Name = "labelChallenge";
			this.labelChallenge.Text = "Challenge";
			this.textBoxChallenge.Location = new System.Drawing.Point(15, 30);
			this.textBoxChallenge.Name = "textBoxChallenge";
			this.textBoxChallenge.ReadOnly = true;
			this.textBoxChallenge.Size = new System.Drawing.Size(250, 20);
			this.labelResponse.AutoSize = true;
			this.labelResponse.Location = new System.Drawing.Point(12, 60);
			this.labelResponse.Name = "labelResponse";
			this.labelResponse.Text = "Unlock code";
			this.textBoxResponse.Location = new System.Drawing.Point(15, 78);
			this.textBoxResponse.Name = "textBoxResponse";
			this.textBoxResponse.Size = new System.Drawing.Size(250, 20);
			this.buttonOK.Location = new System.Drawing.Point(109, 110);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(190, 110);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(280, 145);
			this.Controls.Add(this.labelChallenge);
			this.Controls.Add(this.textBoxChallenge);
			this.Controls.Add(this.labelResponse);
			this.Controls.Add(this.textBoxResponse);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DongleAuth";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Date/Time Unlock";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
