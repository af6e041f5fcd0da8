namespace CPTester
  {
  partial class FormFind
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFind));
      this.findString = new System.Windows.Forms.ComboBox();
      this.labelFind = new System.Windows.Forms.Label();
      this.checkUseCase = new System.Windows.Forms.CheckBox();
      this.checkWholeWord = new System.Windows.Forms.CheckBox();
      this.buttonFind = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonFirst = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // findString
      //
      this.findString.FormattingEnabled = true;
      this.findString.Location = new System.Drawing.Point(8, 24);
      this.findString.MaxDropDownItems = 15;
      this.findString.Name = "findString";
      this.findString.Size = new System.Drawing.Size(272, 21);
      this.findString.TabIndex = 0;
      this.findString.TextChanged += new System.EventHandler(this.findString_TextChanged);
      //
      // labelFind
      //
      this.labelFind.AutoSize = true;
      this.labelFind.Location = new System.Drawing.Point(8, 8);
      this.labelFind.Name = "labelFind";
      this.labelFind.Size = new System.Drawing.Size(27, 13);
      this.labelFind.TabIndex = 1;
      this.labelFind.Text = "Find";
      //
      // checkUseCase
      //
      this.checkUseCase.AutoSize = true;
      this.checkUseCase.Location = new System.Drawing.Point(8, 56);
      this.checkUseCase.Name = "checkUseCase";
      this.checkUseCase.Size = new System.Drawing.Size(96, 17);
      this.checkUseCase.TabIndex = 2;
      this.checkUseCase.Text = "Case Sensitive";
      this.checkUseCase.UseVisualStyleBackColor = true;
      //
      // checkWholeWord
      //
      this.checkWholeWord.AutoSize = true;
      this.checkWholeWord.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.checkWholeWord.Location = new System.Drawing.Point(192, 56);
      this.checkWholeWord.Name = "checkWholeWord";
      this.checkWholeWord.Size = new System.Drawing.Size(86, 17);
      this.checkWholeWord.TabIndex = 3;
      this.checkWholeWord.Text = "Whole Word";
      this.checkWholeWord.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.checkWholeWord.UseVisualStyleBackColor = true;
      //
      // buttonFind
      //
      this.buttonFind.Location = new System.Drawing.Point(8, 80);
      this.buttonFind.Name = "buttonFind";
      this.buttonFind.Size = new System.Drawing.Size(75, 23);
      this.buttonFind.TabIndex = 4;
      this.buttonFind.Text = "Find Next";
      this.buttonFind.UseVisualStyleBackColor = true;
      this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
      //
      // buttonCancel
      //
      this.buttonCancel.Location = new System.Drawing.Point(208, 80);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 5;
      this.buttonCancel.Text = "Close";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      //
      // buttonFirst
      //
      this.buttonFirst.Location = new System.Drawing.Point(111, 80);
      this.buttonFirst.Name = "buttonFirst";
      this.buttonFirst.Size = new System.Drawing.Size(75, 23);
      this.buttonFirst.TabIndex = 6;
      this.buttonFirst.Text = "Find First";
      this.buttonFirst.UseVisualStyleBackColor = true;
      this.buttonFirst.Click += new System.EventHandler(this.buttonFirst_Click);
      //
      // FormFind
      //
      this.AcceptButton = this.buttonFirst;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 114);
      this.Controls.Add(this.buttonFirst);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonFind);
      this.Controls.Add(this.checkWholeWord);
      this.Controls.Add(this.checkUseCase);
      this.Controls.Add(this.labelFind);
      this.Controls.Add(this.findString);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FormFind";
      this.Text = "Find";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormFind_FormClosed);
      this.ResumeLayout(false);
      this.PerformLayout();
      }

    #endregion

    private System.Windows.Forms.ComboBox findString;
    private System.Windows.Forms.Label labelFind;
    private System.Windows.Forms.CheckBox checkUseCase;
    private System.Windows.Forms.CheckBox checkWholeWord;
    private System.Windows.Forms.Button buttonFind;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonFirst;
    }
  }
