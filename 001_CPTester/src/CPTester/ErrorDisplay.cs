using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The error report of Program.ReportError: the headline text, the error details and the
	/// version details, which may be empty.
	/// </summary>
	public class ErrorDisplay : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.TextBox textBoxDetails;
		private System.Windows.Forms.TextBox textBoxVersion;
		private System.Windows.Forms.Button buttonOK;
		private System.ComponentModel.IContainer components = null;

		public ErrorDisplay(string message, string details, string extra)
		{
			InitializeComponent();
			labelMessage.Text = message;
			// The report texts use "\n" alone; the text boxes need "\r\n" to break lines.
			textBoxDetails.Text = details.Replace("\r\n", "\n").Replace("\n", "\r\n");
			textBoxVersion.Text = extra.Replace("\r\n", "\n").Replace("\n", "\r\n");
			textBoxVersion.Visible = extra.Length > 0;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.textBoxDetails = new System.Windows.Forms.TextBox();
			this.textBoxVersion = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 9);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(560, 100);
			this.labelMessage.TabIndex = 3;
			// 
			// textBoxDetails
			// 
			this.textBoxDetails.Location = new System.Drawing.Point(12, 112);
			this.textBoxDetails.Multiline = true;
			this.textBoxDetails.Name = "textBoxDetails";
			this.textBoxDetails.ReadOnly = true;
			this.textBoxDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxDetails.Size = new System.Drawing.Size(560, 160);
			this.textBoxDetails.TabIndex = 1;
			this.textBoxDetails.WordWrap = false;
			// 
			// textBoxVersion
			// 
			this.textBoxVersion.Location = new System.Drawing.Point(12, 278);
			this.textBoxVersion.Multiline = true;
			this.textBoxVersion.Name = "textBoxVersion";
			this.textBoxVersion.ReadOnly = true;
			this.textBoxVersion.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxVersion.Size = new System.Drawing.Size(560, 100);
			this.textBoxVersion.TabIndex = 2;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(497, 386);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// ErrorDisplay
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(584, 421);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.textBoxDetails);
			this.Controls.Add(this.textBoxVersion);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorDisplay";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
