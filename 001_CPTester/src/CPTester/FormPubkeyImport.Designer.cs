namespace CPTester
{
    partial class FormPubkeyImport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPubkeyImport));
            this.editModulus = new System.Windows.Forms.TextBox();
            this.editRID = new System.Windows.Forms.TextBox();
            this.editIndex = new System.Windows.Forms.TextBox();
            this.editExponent = new System.Windows.Forms.TextBox();
            this.editModLen = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.ridLable = new System.Windows.Forms.Label();
            this.exponentLable = new System.Windows.Forms.Label();
            this.indexLabel = new System.Windows.Forms.Label();
            this.modlenLabel = new System.Windows.Forms.Label();
            this.modLabel = new System.Windows.Forms.Label();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.textBoxExpiry = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // editModulus
            // 
            this.editModulus.Location = new System.Drawing.Point(15, 153);
            this.editModulus.Multiline = true;
            this.editModulus.Name = "editModulus";
            this.editModulus.Size = new System.Drawing.Size(493, 176);
            this.editModulus.TabIndex = 0;
            // 
            // editRID
            // 
            this.editRID.Location = new System.Drawing.Point(12, 24);
            this.editRID.Name = "editRID";
            this.editRID.Size = new System.Drawing.Size(100, 20);
            this.editRID.TabIndex = 1;
            // 
            // editIndex
            // 
            this.editIndex.Location = new System.Drawing.Point(426, 24);
            this.editIndex.Name = "editIndex";
            this.editIndex.Size = new System.Drawing.Size(79, 20);
            this.editIndex.TabIndex = 2;
            // 
            // editExponent
            // 
            this.editExponent.Location = new System.Drawing.Point(12, 65);
            this.editExponent.Name = "editExponent";
            this.editExponent.Size = new System.Drawing.Size(100, 20);
            this.editExponent.TabIndex = 3;
            // 
            // editModLen
            // 
            this.editModLen.Location = new System.Drawing.Point(426, 65);
            this.editModLen.Name = "editModLen";
            this.editModLen.Size = new System.Drawing.Size(79, 20);
            this.editModLen.TabIndex = 4;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(15, 344);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(433, 344);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // helpButton
            // 
            this.helpButton.Location = new System.Drawing.Point(223, 344);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(75, 23);
            this.helpButton.TabIndex = 7;
            this.helpButton.Text = "Help";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // ridLable
            // 
            this.ridLable.Location = new System.Drawing.Point(118, 27);
            this.ridLable.Name = "ridLable";
            this.ridLable.Size = new System.Drawing.Size(84, 17);
            this.ridLable.TabIndex = 8;
            this.ridLable.Text = "RID";
            this.ridLable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // exponentLable
            // 
            this.exponentLable.Location = new System.Drawing.Point(118, 68);
            this.exponentLable.Name = "exponentLable";
            this.exponentLable.Size = new System.Drawing.Size(144, 17);
            this.exponentLable.TabIndex = 9;
            this.exponentLable.Text = "Exponent";
            this.exponentLable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // indexLabel
            // 
            this.indexLabel.Location = new System.Drawing.Point(220, 21);
            this.indexLabel.Name = "indexLabel";
            this.indexLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.indexLabel.Size = new System.Drawing.Size(200, 23);
            this.indexLabel.TabIndex = 10;
            this.indexLabel.Text = "Index";
            this.indexLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // modlenLabel
            // 
            this.modlenLabel.Location = new System.Drawing.Point(251, 68);
            this.modlenLabel.Name = "modlenLabel";
            this.modlenLabel.Size = new System.Drawing.Size(169, 17);
            this.modlenLabel.TabIndex = 11;
            this.modlenLabel.Text = "Modulus Length";
            this.modlenLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // modLabel
            // 
            this.modLabel.Location = new System.Drawing.Point(15, 131);
            this.modLabel.Name = "modLabel";
            this.modLabel.Size = new System.Drawing.Size(493, 19);
            this.modLabel.TabIndex = 12;
            this.modLabel.Text = "Modulus (Hex)";
            this.modLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = "CPTHelp.chm";
            // 
            // textBoxExpiry
            // 
            this.textBoxExpiry.Location = new System.Drawing.Point(426, 108);
            this.textBoxExpiry.Name = "textBoxExpiry";
            this.textBoxExpiry.Size = new System.Drawing.Size(79, 20);
            this.textBoxExpiry.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(121, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(299, 20);
            this.label1.TabIndex = 14;
            this.label1.Text = "Expiry Date (optional) MMYY";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // FormPubkeyImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(517, 379);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxExpiry);
            this.Controls.Add(this.modLabel);
            this.Controls.Add(this.modlenLabel);
            this.Controls.Add(this.indexLabel);
            this.Controls.Add(this.exponentLable);
            this.Controls.Add(this.ridLable);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.editModLen);
            this.Controls.Add(this.editExponent);
            this.Controls.Add(this.editIndex);
            this.Controls.Add(this.editRID);
            this.Controls.Add(this.editModulus);
            this.HelpButton = true;
            this.helpProvider1.SetHelpKeyword(this, "html\\hs500.htm");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPubkeyImport";
            this.helpProvider1.SetShowHelp(this, true);
            this.Text = "Public Key Import";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox editModulus;
        private System.Windows.Forms.TextBox editRID;
        private System.Windows.Forms.TextBox editIndex;
        private System.Windows.Forms.TextBox editExponent;
        private System.Windows.Forms.TextBox editModLen;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Label ridLable;
        private System.Windows.Forms.Label exponentLable;
        private System.Windows.Forms.Label indexLabel;
        private System.Windows.Forms.Label modlenLabel;
        private System.Windows.Forms.Label modLabel;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.TextBox textBoxExpiry;
        private System.Windows.Forms.Label label1;
    }
}
