namespace CPTester
  {
  partial class FormNewBatch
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
      if(disposing && (components != null))
        {
        components.Dispose();
        }
      base.Dispose(disposing);
      }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
      {
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.batchName = new System.Windows.Forms.TextBox();
      this.nameLabel = new System.Windows.Forms.Label();
      this.info1 = new System.Windows.Forms.TextBox();
      this.infoLabel1 = new System.Windows.Forms.Label();
      this.infoLabel2 = new System.Windows.Forms.Label();
      this.info2 = new System.Windows.Forms.TextBox();
      this.infoLabel3 = new System.Windows.Forms.Label();
      this.info3 = new System.Windows.Forms.TextBox();
      this.batchSize = new System.Windows.Forms.TextBox();
      this.sizeLabel = new System.Windows.Forms.Label();
      this.saveOptions = new System.Windows.Forms.ComboBox();
      this.saveLabel = new System.Windows.Forms.Label();
      this.retestMode = new System.Windows.Forms.ComboBox();
      this.retestLabel = new System.Windows.Forms.Label();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.helpProvider1 = new System.Windows.Forms.HelpProvider();
      this.SuspendLayout();
      //
      // buttonOK
      //
      this.buttonOK.Location = new System.Drawing.Point(371, 232);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 0;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      //
      // buttonCancel
      //
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(12, 232);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 1;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      //
      // batchName
      //
      this.batchName.Location = new System.Drawing.Point(178, 12);
      this.batchName.Name = "batchName";
      this.batchName.Size = new System.Drawing.Size(268, 20);
      this.batchName.TabIndex = 2;
      //
      // nameLabel
      //
      this.nameLabel.AutoSize = true;
      this.nameLabel.Location = new System.Drawing.Point(9, 15);
      this.nameLabel.Name = "nameLabel";
      this.nameLabel.Size = new System.Drawing.Size(66, 13);
      this.nameLabel.TabIndex = 3;
      this.nameLabel.Text = "Batch Name";
      //
      // info1
      //
      this.info1.Location = new System.Drawing.Point(178, 47);
      this.info1.Name = "info1";
      this.info1.Size = new System.Drawing.Size(268, 20);
      this.info1.TabIndex = 4;
      //
      // infoLabel1
      //
      this.infoLabel1.AutoSize = true;
      this.infoLabel1.Location = new System.Drawing.Point(12, 47);
      this.infoLabel1.Name = "infoLabel1";
      this.infoLabel1.Size = new System.Drawing.Size(34, 13);
      this.infoLabel1.TabIndex = 5;
      this.infoLabel1.Text = "Info 1";
      //
      // infoLabel2
      //
      this.infoLabel2.AutoSize = true;
      this.infoLabel2.Location = new System.Drawing.Point(12, 73);
      this.infoLabel2.Name = "infoLabel2";
      this.infoLabel2.Size = new System.Drawing.Size(34, 13);
      this.infoLabel2.TabIndex = 7;
      this.infoLabel2.Text = "Info 2";
      //
      // info2
      //
      this.info2.Location = new System.Drawing.Point(178, 73);
      this.info2.Name = "info2";
      this.info2.Size = new System.Drawing.Size(268, 20);
      this.info2.TabIndex = 6;
      //
      // infoLabel3
      //
      this.infoLabel3.AutoSize = true;
      this.infoLabel3.Location = new System.Drawing.Point(12, 99);
      this.infoLabel3.Name = "infoLabel3";
      this.infoLabel3.Size = new System.Drawing.Size(34, 13);
      this.infoLabel3.TabIndex = 9;
      this.infoLabel3.Text = "Info 3";
      //
      // info3
      //
      this.info3.Location = new System.Drawing.Point(178, 99);
      this.info3.Name = "info3";
      this.info3.Size = new System.Drawing.Size(268, 20);
      this.info3.TabIndex = 8;
      //
      // batchSize
      //
      this.batchSize.Location = new System.Drawing.Point(356, 186);
      this.batchSize.Name = "batchSize";
      this.batchSize.Size = new System.Drawing.Size(90, 20);
      this.batchSize.TabIndex = 10;
      //
      // sizeLabel
      //
      this.sizeLabel.AutoSize = true;
      this.sizeLabel.Location = new System.Drawing.Point(353, 161);
      this.sizeLabel.Name = "sizeLabel";
      this.sizeLabel.Size = new System.Drawing.Size(58, 13);
      this.sizeLabel.TabIndex = 11;
      this.sizeLabel.Text = "Batch Size";
      //
      // saveOptions
      //
      this.saveOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.saveOptions.FormattingEnabled = true;
      this.saveOptions.Location = new System.Drawing.Point(178, 186);
      this.saveOptions.Name = "saveOptions";
      this.saveOptions.Size = new System.Drawing.Size(137, 21);
      this.saveOptions.TabIndex = 12;
      //
      // saveLabel
      //
      this.saveLabel.AutoSize = true;
      this.saveLabel.Location = new System.Drawing.Point(12, 186);
      this.saveLabel.Name = "saveLabel";
      this.saveLabel.Size = new System.Drawing.Size(120, 13);
      this.saveLabel.TabIndex = 13;
      this.saveLabel.Text = "Detailed Results Saving";
      //
      // retestMode
      //
      this.retestMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.retestMode.FormattingEnabled = true;
      this.retestMode.Items.AddRange(new object[] {
            "All Cards",
            "Failures",
            "Never Re-Test"});
      this.retestMode.Location = new System.Drawing.Point(178, 139);
      this.retestMode.Name = "retestMode";
      this.retestMode.Size = new System.Drawing.Size(137, 21);
      this.retestMode.TabIndex = 15;
      //
      // retestLabel
      //
      this.retestLabel.AutoSize = true;
      this.retestLabel.Location = new System.Drawing.Point(12, 147);
      this.retestLabel.Name = "retestLabel";
      this.retestLabel.Size = new System.Drawing.Size(79, 13);
      this.retestLabel.TabIndex = 16;
      this.retestLabel.Text = "Allow re-test on";
      //
      // buttonHelp
      //
      this.buttonHelp.Location = new System.Drawing.Point(178, 232);
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.Size = new System.Drawing.Size(75, 23);
      this.buttonHelp.TabIndex = 17;
      this.buttonHelp.Text = "Help";
      this.buttonHelp.UseVisualStyleBackColor = true;
      this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
      //
      // FormNewBatch
      //
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(458, 266);
      this.Controls.Add(this.buttonHelp);
      this.Controls.Add(this.retestLabel);
      this.Controls.Add(this.retestMode);
      this.Controls.Add(this.saveLabel);
      this.Controls.Add(this.saveOptions);
      this.Controls.Add(this.sizeLabel);
      this.Controls.Add(this.batchSize);
      this.Controls.Add(this.infoLabel3);
      this.Controls.Add(this.info3);
      this.Controls.Add(this.infoLabel2);
      this.Controls.Add(this.info2);
      this.Controls.Add(this.infoLabel1);
      this.Controls.Add(this.info1);
      this.Controls.Add(this.nameLabel);
      this.Controls.Add(this.batchName);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.HelpButton = true;
      this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormNewBatch";
      this.helpProvider1.SetShowHelp(this, true);
      this.ShowIcon = false;
      this.Text = "Define New Batch Conditions";
      this.ResumeLayout(false);
      this.PerformLayout();
      }

    #endregion

    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.TextBox batchName;
    private System.Windows.Forms.Label nameLabel;
    private System.Windows.Forms.TextBox info1;
    private System.Windows.Forms.Label infoLabel1;
    private System.Windows.Forms.Label infoLabel2;
    private System.Windows.Forms.TextBox info2;
    private System.Windows.Forms.Label infoLabel3;
    private System.Windows.Forms.TextBox info3;
    private System.Windows.Forms.TextBox batchSize;
    private System.Windows.Forms.Label sizeLabel;
    private System.Windows.Forms.ComboBox saveOptions;
    private System.Windows.Forms.Label saveLabel;
    private System.Windows.Forms.ComboBox retestMode;
    private System.Windows.Forms.Label retestLabel;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.HelpProvider helpProvider1;
    }
  }
