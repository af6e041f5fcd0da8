using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The code entry half of FormAuthScreen, shown after FormLicense when a package library is
	/// installed: the message for msg, the installation code and a box for the authorisation code.
	/// </summary>
	public class FormAuthCodeRequest : Form
	{
		private Label labelMessage;
		private Label labelInstallationCode;
		private TextBox textBoxInstallationCode;
		private Label labelAuthCode;
		private TextBox textBoxAuthCode;
		private Button buttonSubmit;
		private Button buttonExit;

		public FormAuthCodeRequest(string installationCode, int messageIndex)
		{
			InitializeComponent();
			textBoxInstallationCode.Text = installationCode;
			labelMessage.Text = FormMain.lang.GetMessage(messageIndex) + "\n\n" + FormMain.lang.GetMessage(352);
			FormMain.currentInstance.suspendReaderPolling = true;
		}

		public string GetAuthCode()
		{
			return textBoxAuthCode.Text;
		}

		private void textBoxAuthCode_TextChanged(object sender, EventArgs e)
		{
			buttonSubmit.Enabled = textBoxAuthCode.Text.Length > 0;
		}

		private void FormAuthCodeRequest_FormClosing(object sender, FormClosingEventArgs e)
		{
			FormMain.currentInstance.suspendReaderPolling = false;
		}

		private void InitializeComponent()
		{
			this.labelMessage = new Label();
			this.labelInstallationCode = new Label();
			this.textBoxInstallationCode = new TextBox();
			this.labelAuthCode = new Label();
			this.textBoxAuthCode = new TextBox();
			this.buttonSubmit = new Button();
			this.buttonExit = new Button();
			this.SuspendLayout();
			this.labelMessage.Location = new System.Drawing.Point(12, 12);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(450, 150);
			this.labelInstallationCode.AutoSize = true;
			this.labelInstallationCode.Location = new System.Drawing.Point(12, 170);
			this.labelInstallationCode.Name = "labelInstallationCode";
			this.labelInstallationCode.Text = "Installation Code";
			this.textBoxInstallationCode.Location = new System.Drawing.Point(15, 190);
			this.textBoxInstallationCode.Name = "textBoxInstallationCode";
			this.textBoxInstallationCode.ReadOnly = true;
			this.textBoxInstallationCode.Size = new System.Drawing.Size(447, 20);
			this.labelAuthCode.AutoSize = true;
			this.labelAuthCode.Location = new System.Drawing.Point(12, 225);
			this.labelAuthCode.Name = "labelAuthCode";
			this.labelAuthCode.Text = "Authorisation Code";
			this.textBoxAuthCode.Location = new System.Drawing.Point(15, 245);
			this.textBoxAuthCode.Name = "textBoxAuthCode";
			this.textBoxAuthCode.Size = new System.Drawing.Size(447, 20);
			this.textBoxAuthCode.TextChanged += new EventHandler(this.textBoxAuthCode_TextChanged);
			this.buttonSubmit.DialogResult = DialogResult.OK;
			this.buttonSubmit.Enabled = false;
			this.buttonSubmit.Location = new System.Drawing.Point(270, 280);
			this.buttonSubmit.Name = "buttonSubmit";
			this.buttonSubmit.Size = new System.Drawing.Size(192, 23);
			this.buttonSubmit.Text = "Submit Authorisation Code";
			this.buttonExit.DialogResult = DialogResult.Cancel;
			this.buttonExit.Location = new System.Drawing.Point(15, 280);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(192, 23);
			this.buttonExit.Text = "Cancel";
			this.CancelButton = this.buttonExit;
			this.ClientSize = new System.Drawing.Size(477, 315);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.labelInstallationCode);
			this.Controls.Add(this.textBoxInstallationCode);
			this.Controls.Add(this.labelAuthCode);
			this.Controls.Add(this.textBoxAuthCode);
			this.Controls.Add(this.buttonSubmit);
			this.Controls.Add(this.buttonExit);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAuthCodeRequest";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Authorisation Code";
			this.FormClosing += new FormClosingEventHandler(this.FormAuthCodeRequest_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
