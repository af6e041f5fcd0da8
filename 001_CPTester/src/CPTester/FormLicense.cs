using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Licence agreement shown instead of FormAuthScreen when a package library (super folder) is
	/// installed. OK means the terms were accepted; FormAuthCodeRequest then asks for the code.
	/// </summary>
	public class FormLicense : Form
	{
		private RichTextBox richTextBoxLicence;
		private Label labelInstallationCode;
		private TextBox textBoxInstallationCode;
		private CheckBox checkBoxAgree;
		private Button buttonAccept;
		private Button buttonExit;

		public FormLicense(string installationCode, int messageIndex)
		{
			InitializeComponent();
			textBoxInstallationCode.Text = installationCode;
			richTextBoxLicence.Rtf = FormMain.LicenseRichText;
			// Polling stays paused while this window is open, as for FormAuthScreen.
			FormMain.currentInstance.suspendReaderPolling = true;
		}

		private void checkBoxAgree_CheckedChanged(object sender, EventArgs e)
		{
			buttonAccept.Enabled = checkBoxAgree.Checked;
		}

		private void FormLicense_FormClosing(object sender, FormClosingEventArgs e)
		{
			FormMain.currentInstance.suspendReaderPolling = false;
		}

		private void InitializeComponent()
		{
			this.richTextBoxLicence = new RichTextBox();
			this.labelInstallationCode = new Label();
			this.textBoxInstallationCode = new TextBox();
			this.checkBoxAgree = new CheckBox();
			this.buttonAccept = new Button();
			this.buttonExit = new Button();
			this.SuspendLayout();
			this.richTextBoxLicence.Location = new System.Drawing.Point(12, 12);
			this.richTextBoxLicence.Name = "richTextBoxLicence";
			this.richTextBoxLicence.ReadOnly = true;
			this.richTextBoxLicence.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxLicence.Size = new System.Drawing.Size(560, 400);
			this.labelInstallationCode.AutoSize = true;
			this.labelInstallationCode.Location = new System.Drawing.Point(12, 424);
			this.labelInstallationCode.Name = "labelInstallationCode";
			this.labelInstallationCode.Text = "Installation Code";
			this.textBoxInstallationCode.Location = new System.Drawing.Point(120, 421);
			this.textBoxInstallationCode.Name = "textBoxInstallationCode";
			this.textBoxInstallationCode.ReadOnly = true;
			this.textBoxInstallationCode.Size = new System.Drawing.Size(452, 20);
			this.checkBoxAgree.AutoSize = true;
			this.checkBoxAgree.Location = new System.Drawing.Point(12, 455);
			this.checkBoxAgree.Name = "checkBoxAgree";
			this.checkBoxAgree.Text = "I agree to be bound by the terms of the above license";
			this.checkBoxAgree.CheckedChanged += new EventHandler(this.checkBoxAgree_CheckedChanged);
			this.buttonAccept.DialogResult = DialogResult.OK;
			this.buttonAccept.Enabled = false;
			this.buttonAccept.Location = new System.Drawing.Point(416, 480);
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.Size = new System.Drawing.Size(75, 23);
			this.buttonAccept.Text = "Accept";
			this.buttonExit.DialogResult = DialogResult.Cancel;
			this.buttonExit.Location = new System.Drawing.Point(497, 480);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(75, 23);
			this.buttonExit.Text = "Cancel";
			this.CancelButton = this.buttonExit;
			this.ClientSize = new System.Drawing.Size(584, 515);
			this.Controls.Add(this.richTextBoxLicence);
			this.Controls.Add(this.labelInstallationCode);
			this.Controls.Add(this.textBoxInstallationCode);
			this.Controls.Add(this.checkBoxAgree);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.buttonExit);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormLicense";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Licence Agreement";
			this.FormClosing += new FormClosingEventHandler(this.FormLicense_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
