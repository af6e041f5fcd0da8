/*
 * Shows a dialog that asks for an authorisation code against a displayed installation code. The
 * constructor builds an RTF notice from localized messages chosen by the msg argument and fills
 * the license pane. It also suspends reader polling on the main form, and FormClosing resumes it.
 * Submit stays disabled until the license box is ticked and a code is typed, and the caller reads
 * the typed code through GetAuthCode after an OK result. A separate button fills an RTF template
 * with installation details and writes a request document to the desktop.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace CPTester
{
	/// <summary>
	/// Summary description for FormAuthScreen.
	/// </summary>
	public class FormAuthScreen : System.Windows.Forms.Form
	{
        /// <summary>
        /// Set only when the dialog opens with message 349; it makes the enable handler move the
        /// green highlight from the exit button to the submit button.
        /// </summary>
        bool earlyWarning;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxInstallationCode;
        private System.Windows.Forms.TextBox textBoxAuthCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonSubmit;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.RichTextBox message;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.CheckBox checkBox1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button buttonDocMake;

        /// <summary>
        /// RTF preamble shared by every notice: one Arial font, and a colour table whose entry 1 is
        /// dark red and entry 2 black. The fragments below pick those colours by their \cf index
        /// and set sizes in half-points, so fs28 is 14 pt and fs20 is 10 pt.
        /// </summary>
        private string header = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fswiss\\fcharset0 Arial;}}{\\colortbl ;\\red180\\green0\\blue0;\\red0\\green0\\blue0;}\\viewkind4\\uc1\\pard";
        private string expFont = "\\cf1\\f0\\fs28 ";
        private string wrnFont = "\\cf2\\f0\\fs28 ";
        private string infoFont = "\\cf2\\f0\\fs20 ";
        private string separate = "\\par\\par\\cf2\\fs20";
        /// <summary>
        /// Closes the group that header opens, so the combined text is a complete RTF document only
        /// when it starts with header and ends with footer.
        /// </summary>
        private string footer = "\\par\\cf0\\fs28}";

        public FormAuthScreen(string code, int msg)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // A non-zero result from Permissions.Authorised for this key swaps in an alternative
            // icon and window title.
            if (Permissions.Authorised("CE_FIMEVERSION") != 0)
            {
                Icon = CPTester.Properties.Resources.Perseval;
                this.Text = "TALDERIX - Authorisation Screen";
            }
 
            earlyWarning = false;

            textBoxInstallationCode.Text = code;

            // Display message

            string msgBuffer = header;
            // Message 0 means there is nothing to warn about, and the notice shows only message
            // 426 in the small font. Any other value is shown centred, in dark red for 350 and in
            // black otherwise, and is followed by message 352.
            if (msg != 0)
            {
                if (msg == 350) // License expired
                {
                    // RTF ignores plain line breaks, so each newline in the localized text becomes
                    // a \par paragraph mark.
                    msgBuffer += expFont + "\\qc " + FormMain.lang.GetMessage(msg).Replace("\n", "\\par ");
                }
                else
                {
                    msgBuffer += wrnFont + "\\qc " + FormMain.lang.GetMessage(msg).Replace("\n", "\\par ");
                    if (msg == 349) // Looming expiry
                    {
                        msgBuffer += "\\par\\qc\\b " + FormMain.expiryDate.ToLongDateString() + "\\b0 ";
                        // In the looming-expiry case the exit button takes message 485 as its
                        // caption and is shown bold and green until checkBox1_CheckedChanged runs
                        // and moves the green to submit.
                        buttonExit.Text = FormMain.lang.GetMessage(485);
                        buttonExit.Font = new System.Drawing.Font(buttonExit.Font, System.Drawing.FontStyle.Bold);
                        buttonExit.BackColor = System.Drawing.Color.LightGreen;
                        earlyWarning = true;
                    }
                    else if (msg == 482) // Authorisation expired
                    {
                        buttonExit.Text = FormMain.lang.GetMessage(485);
                    }
                }
                msgBuffer += separate + FormMain.lang.GetMessage(352).Replace("\n", "\\par ");
            }
            else
            {
                msgBuffer += infoFont + FormMain.lang.GetMessage(426).Replace("\n", "\\par ");
            }


            // Trace for 349: header, the black centred 349 text, the bold date, 352, then 459
            // here, then 118 and footer. For 482 the extra paragraph is 483 in bold, added without
            // newline conversion.
            if (msg == 349) // Looming expiry
            {
                msgBuffer += separate + FormMain.lang.GetMessage(459).Replace("\n", "\\par ");
            }
            else if (msg == 482) // Authorisation expired
            {
                msgBuffer += separate + "\\b " + FormMain.lang.GetMessage(483) + "\\b0 ";
            }

            msgBuffer += separate + FormMain.lang.GetMessage(118).Replace("\n", "\\par ") + footer;

            message.Rtf = msgBuffer;

            richTextBox1.Rtf = FormMain.LicenseRichText;
            // Paired with FormAuthScreen_FormClosing, which sets it back to false.
            FormMain.currentInstance.suspendReaderPolling = true;
        }

		private void buttonSubmit_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
            // If the authorisation code is non-empty after spaces are removed, cancelling asks for
            // confirmation. It uses message 505 when the license box is ticked and 504 when it is
            // not, and answering No leaves the dialog open.
            if (textBoxAuthCode.Text.Replace(" ", "").Length > 0)
            {
                if (checkBox1.Checked)
                {
                    var oResult = MessageBox.Show(FormMain.lang.GetMessage(505), "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (oResult == DialogResult.No)
                        return;
                }
                else
                {
                    var oResult = MessageBox.Show(FormMain.lang.GetMessage(504), "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (oResult == DialogResult.No)
                        return;
                }
            }
	
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

        /// <summary>
        /// Returns the text exactly as typed, spaces included; the caller reads it after the dialog
        /// closes with OK.
        /// </summary>
        public string GetAuthCode()
        {
            return textBoxAuthCode.Text;
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // InitializeComponent also wires this handler to the auth code TextChanged event, so
            // submit is re-evaluated on every keystroke and on each tick change. It needs both a
            // ticked box and a non-empty code.
            bool bEnable = (checkBox1.Checked && textBoxAuthCode.Text.Length > 0);
            buttonSubmit.Enabled = bEnable;
            // The colour swap happens on every call in early-warning mode, whether or not submit
            // ends up enabled.
            if(earlyWarning)
            {
                buttonSubmit.BackColor = System.Drawing.Color.LightGreen;
                buttonExit.BackColor = DefaultBackColor;
            }
        }

        private void buttonDocMake_Click(object sender, EventArgs e)
        {
            string templatePath = FormMain.m_sHtmlPath + "\\AuthReqTemplate.rtf";
            // With no template file the click does nothing and shows no message.
            if (File.Exists(templatePath))
            {
                string serialNo = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0000/0000");
                string doc = File.ReadAllText(templatePath);
                doc = doc.Replace("$$TYP", FormMain.productName + " " + serialNo);
                doc = doc.Replace("$$SAM", FormMain.mGenSetAccess.GetConfigString("Installation", "ldr", "00000"));
                doc = doc.Replace("$$DAT", FormMain.expiryDate.ToShortDateString());
                doc = doc.Replace("$$COD", textBoxInstallationCode.Text);
                doc = doc.Replace("$$LOC", FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Lost in space"));

                // The version block is the software version, then the contents of versionLines.txt
                // (or a single space when that file is absent), then the script versions, for
                // which GetVersions is also given those lines.
                string versions = FormMain.swVersion;
                string versionLinesPath = FormMain.m_sHtmlPath + "\\versionLines.txt";
                string versionLines = " ";
                if (File.Exists(versionLinesPath))
                {
                    versionLines = File.ReadAllText(versionLinesPath);
                }
                versions += versionLines;
                versions += FormMain.currentInstance.scriptVersions.GetVersions(versionLines, false);

                // The slash is not allowed in a file name. The default serial gives "0000_0000
                // Authorisation Request  ddMMyy.rtf" with two spaces, because the format string
                // starts with one. A second request on the same day overwrites the first.
                // Under Mono the desktop folder may not exist yet.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                string outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" +
                    serialNo.Replace('/', '_') + " Authorisation Request " + DateTime.Now.ToString(" ddMMyy") + ".rtf";
                // $$VER is replaced last, at write time, so any placeholder text inside the
                // version block is left as it is.
                File.WriteAllText(outputPath, doc.Replace("$$VER", versions));
                MessageBox.Show(FormMain.lang.GetMessage(500), "Authorisation Request", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void FormAuthScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Resumes the polling the constructor suspended; this runs however the dialog closes,
            // by a button or by the window's close box.
            FormMain.currentInstance.suspendReaderPolling = false;
            // Mono makes the message boxes shown here owned forms; let go now, else a finalizer lays
            // this form out again after its text box fonts are freed, which ends the program.
            foreach (Form owned in OwnedForms)
                RemoveOwnedForm(owned);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAuthScreen));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxInstallationCode = new System.Windows.Forms.TextBox();
            this.textBoxAuthCode = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.message = new System.Windows.Forms.RichTextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.buttonDocMake = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(603, 302);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Installation Code";
            // 
            // textBoxInstallationCode
            // 
            this.textBoxInstallationCode.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxInstallationCode.Location = new System.Drawing.Point(608, 329);
            this.textBoxInstallationCode.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.textBoxInstallationCode.Multiline = true;
            this.textBoxInstallationCode.Name = "textBoxInstallationCode";
            this.textBoxInstallationCode.ReadOnly = true;
            this.textBoxInstallationCode.Size = new System.Drawing.Size(447, 40);
            this.textBoxInstallationCode.TabIndex = 1;
            this.textBoxInstallationCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBoxAuthCode
            // 
            this.textBoxAuthCode.Font = new System.Drawing.Font("Times New Roman", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxAuthCode.Location = new System.Drawing.Point(608, 463);
            this.textBoxAuthCode.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.textBoxAuthCode.Name = "textBoxAuthCode";
            this.textBoxAuthCode.Size = new System.Drawing.Size(447, 36);
            this.textBoxAuthCode.TabIndex = 0;
            this.textBoxAuthCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxAuthCode.TextChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.label2.Location = new System.Drawing.Point(605, 436);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(151, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Authorisation Code";
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSubmit.Enabled = false;
            this.buttonSubmit.Location = new System.Drawing.Point(864, 537);
            this.buttonSubmit.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(192, 28);
            this.buttonSubmit.TabIndex = 2;
            this.buttonSubmit.Text = "Submit Authorisation Code";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.Location = new System.Drawing.Point(609, 537);
            this.buttonExit.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(192, 28);
            this.buttonExit.TabIndex = 3;
            this.buttonExit.Text = "Cancel";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // message
            // 
            this.message.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.message.Location = new System.Drawing.Point(608, 10);
            this.message.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.message.Name = "message";
            this.message.ReadOnly = true;
            this.message.Size = new System.Drawing.Size(447, 275);
            this.message.TabIndex = 5;
            this.message.Text = "";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox1.Location = new System.Drawing.Point(21, 10);
            this.richTextBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(553, 500);
            this.richTextBox1.TabIndex = 6;
            this.richTextBox1.Text = "";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox1.Location = new System.Drawing.Point(21, 544);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(420, 21);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Text = "I agree to be bound by the terms of the above license";
            this.checkBox1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // buttonDocMake
            // 
            this.buttonDocMake.Location = new System.Drawing.Point(609, 377);
            this.buttonDocMake.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.buttonDocMake.Name = "buttonDocMake";
            this.buttonDocMake.Size = new System.Drawing.Size(447, 28);
            this.buttonDocMake.TabIndex = 8;
            this.buttonDocMake.Text = "Create Authorisation Request Document";
            this.buttonDocMake.UseVisualStyleBackColor = true;
            this.buttonDocMake.Click += new System.EventHandler(this.buttonDocMake_Click);
            // 
            // FormAuthScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1065, 580);
            this.Controls.Add(this.buttonDocMake);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.message);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonSubmit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxAuthCode);
            this.Controls.Add(this.textBoxInstallationCode);
            this.Controls.Add(this.label1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "FormAuthScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cyvetix International Limited - Authorisation Screen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAuthScreen_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
	}
}
