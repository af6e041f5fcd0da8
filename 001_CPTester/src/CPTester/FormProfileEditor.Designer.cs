namespace CPTester
{
	partial class FormProfileEditor
	{
		private System.Windows.Forms.ListBox listBoxStages;
		private System.Windows.Forms.Button buttonAddTerminal;
		private System.Windows.Forms.Button buttonAddAnalyser;
		private System.Windows.Forms.Button buttonNewTerminal;
		private System.Windows.Forms.Button buttonNewAnalyser;
		private System.Windows.Forms.Button buttonEditStage;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.Button buttonLivery;
		private System.Windows.Forms.Button buttonAutoSelect;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonSaveAs;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label labelMode;
		private System.Windows.Forms.Label labelLivery;
		private System.Windows.Forms.Label labelPre;
		private System.Windows.Forms.Label labelPost;
		private System.Windows.Forms.Label labelNotes;
		private System.Windows.Forms.ComboBox comboBoxMode;
		private System.Windows.Forms.TextBox textBoxLivery;
		private System.Windows.Forms.TextBox textBoxPre;
		private System.Windows.Forms.TextBox textBoxPost;
		private System.Windows.Forms.TextBox textBoxNotes;

		private void InitializeComponent()
		{
			this.listBoxStages = new System.Windows.Forms.ListBox();
			this.buttonAddTerminal = new System.Windows.Forms.Button();
			this.buttonAddAnalyser = new System.Windows.Forms.Button();
			this.buttonNewTerminal = new System.Windows.Forms.Button();
			this.buttonNewAnalyser = new System.Windows.Forms.Button();
			this.buttonEditStage = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonUp = new System.Windows.Forms.Button();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonLivery = new System.Windows.Forms.Button();
			this.buttonAutoSelect = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonSaveAs = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.labelMode = new System.Windows.Forms.Label();
			this.labelLivery = new System.Windows.Forms.Label();
			this.labelPre = new System.Windows.Forms.Label();
			this.labelPost = new System.Windows.Forms.Label();
			this.labelNotes = new System.Windows.Forms.Label();
			this.comboBoxMode = new System.Windows.Forms.ComboBox();
			this.textBoxLivery = new System.Windows.Forms.TextBox();
			this.textBoxPre = new System.Windows.Forms.TextBox();
			this.textBoxPost = new System.Windows.Forms.TextBox();
			this.textBoxNotes = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// listBoxStages
			// 
			this.listBoxStages.Location = new System.Drawing.Point(12, 12);
			this.listBoxStages.Name = "listBoxStages";
			this.listBoxStages.Size = new System.Drawing.Size(306, 251);
			this.listBoxStages.TabIndex = 0;
			// 
			// buttonAddTerminal
			// 
			this.buttonAddTerminal.Location = new System.Drawing.Point(324, 12);
			this.buttonAddTerminal.Name = "buttonAddTerminal";
			this.buttonAddTerminal.Size = new System.Drawing.Size(88, 23);
			this.buttonAddTerminal.TabIndex = 1;
			this.buttonAddTerminal.Text = "Add Terminal";
			this.buttonAddTerminal.Click += new System.EventHandler(this.buttonAddStage_Click);
			// 
			// buttonAddAnalyser
			// 
			this.buttonAddAnalyser.Location = new System.Drawing.Point(324, 41);
			this.buttonAddAnalyser.Name = "buttonAddAnalyser";
			this.buttonAddAnalyser.Size = new System.Drawing.Size(88, 23);
			this.buttonAddAnalyser.TabIndex = 2;
			this.buttonAddAnalyser.Text = "Add Analyser";
			this.buttonAddAnalyser.Click += new System.EventHandler(this.buttonAddStage_Click);
			// 
			// buttonNewTerminal
			// 
			this.buttonNewTerminal.Location = new System.Drawing.Point(324, 70);
			this.buttonNewTerminal.Name = "buttonNewTerminal";
			this.buttonNewTerminal.Size = new System.Drawing.Size(88, 23);
			this.buttonNewTerminal.TabIndex = 3;
			this.buttonNewTerminal.Text = "New Terminal";
			this.buttonNewTerminal.Click += new System.EventHandler(this.buttonNewStage_Click);
			// 
			// buttonNewAnalyser
			// 
			this.buttonNewAnalyser.Location = new System.Drawing.Point(324, 99);
			this.buttonNewAnalyser.Name = "buttonNewAnalyser";
			this.buttonNewAnalyser.Size = new System.Drawing.Size(88, 23);
			this.buttonNewAnalyser.TabIndex = 4;
			this.buttonNewAnalyser.Text = "New Analyser";
			this.buttonNewAnalyser.Click += new System.EventHandler(this.buttonNewStage_Click);
			// 
			// buttonEditStage
			// 
			this.buttonEditStage.Location = new System.Drawing.Point(324, 128);
			this.buttonEditStage.Name = "buttonEditStage";
			this.buttonEditStage.Size = new System.Drawing.Size(88, 23);
			this.buttonEditStage.TabIndex = 5;
			this.buttonEditStage.Text = "Edit Stage";
			this.buttonEditStage.Click += new System.EventHandler(this.buttonEditStage_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Location = new System.Drawing.Point(324, 157);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(88, 23);
			this.buttonRemove.TabIndex = 6;
			this.buttonRemove.Text = "Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonUp
			// 
			this.buttonUp.Location = new System.Drawing.Point(324, 186);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(88, 23);
			this.buttonUp.TabIndex = 7;
			this.buttonUp.Text = "Up";
			this.buttonUp.Click += new System.EventHandler(this.buttonMove_Click);
			// 
			// buttonDown
			// 
			this.buttonDown.Location = new System.Drawing.Point(324, 215);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(88, 23);
			this.buttonDown.TabIndex = 8;
			this.buttonDown.Text = "Down";
			this.buttonDown.Click += new System.EventHandler(this.buttonMove_Click);
			// 
			// buttonLivery
			// 
			this.buttonLivery.Location = new System.Drawing.Point(324, 310);
			this.buttonLivery.Name = "buttonLivery";
			this.buttonLivery.Size = new System.Drawing.Size(88, 23);
			this.buttonLivery.TabIndex = 9;
			this.buttonLivery.Text = "Browse";
			this.buttonLivery.Click += new System.EventHandler(this.buttonLivery_Click);
			// 
			// buttonAutoSelect
			// 
			this.buttonAutoSelect.Location = new System.Drawing.Point(12, 486);
			this.buttonAutoSelect.Name = "buttonAutoSelect";
			this.buttonAutoSelect.Size = new System.Drawing.Size(75, 23);
			this.buttonAutoSelect.TabIndex = 10;
			this.buttonAutoSelect.Text = "Auto-Select";
			this.buttonAutoSelect.Click += new System.EventHandler(this.buttonAutoSelect_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(162, 486);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 23);
			this.buttonSave.TabIndex = 11;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonSaveAs
			// 
			this.buttonSaveAs.Location = new System.Drawing.Point(243, 486);
			this.buttonSaveAs.Name = "buttonSaveAs";
			this.buttonSaveAs.Size = new System.Drawing.Size(75, 23);
			this.buttonSaveAs.TabIndex = 12;
			this.buttonSaveAs.Text = "Save As";
			this.buttonSaveAs.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(324, 486);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(88, 23);
			this.cancelButton.TabIndex = 13;
			this.cancelButton.Text = "Close";
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// labelMode
			// 
			this.labelMode.AutoSize = true;
			this.labelMode.Location = new System.Drawing.Point(12, 285);
			this.labelMode.Name = "labelMode";
			this.labelMode.Text = "Mode";
			// 
			// labelLivery
			// 
			this.labelLivery.AutoSize = true;
			this.labelLivery.Location = new System.Drawing.Point(12, 312);
			this.labelLivery.Name = "labelLivery";
			this.labelLivery.Text = "Livery";
			// 
			// labelPre
			// 
			this.labelPre.AutoSize = true;
			this.labelPre.Location = new System.Drawing.Point(12, 339);
			this.labelPre.Name = "labelPre";
			this.labelPre.Text = "Pre-script";
			// 
			// labelPost
			// 
			this.labelPost.AutoSize = true;
			this.labelPost.Location = new System.Drawing.Point(12, 366);
			this.labelPost.Name = "labelPost";
			this.labelPost.Text = "Post-script";
			// 
			// labelNotes
			// 
			this.labelNotes.AutoSize = true;
			this.labelNotes.Location = new System.Drawing.Point(12, 393);
			this.labelNotes.Name = "labelNotes";
			this.labelNotes.Text = "Notes";
			// 
			// comboBoxMode
			// 
			this.comboBoxMode.Location = new System.Drawing.Point(90, 284);
			this.comboBoxMode.Name = "comboBoxMode";
			this.comboBoxMode.Size = new System.Drawing.Size(228, 21);
			this.comboBoxMode.TabIndex = 14;
			this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// textBoxLivery
			// 
			this.textBoxLivery.Location = new System.Drawing.Point(90, 311);
			this.textBoxLivery.Name = "textBoxLivery";
			this.textBoxLivery.Size = new System.Drawing.Size(228, 20);
			this.textBoxLivery.TabIndex = 15;
			// 
			// textBoxPre
			// 
			this.textBoxPre.Location = new System.Drawing.Point(90, 338);
			this.textBoxPre.Name = "textBoxPre";
			this.textBoxPre.Size = new System.Drawing.Size(306, 20);
			this.textBoxPre.TabIndex = 16;
			// 
			// textBoxPost
			// 
			this.textBoxPost.Location = new System.Drawing.Point(90, 365);
			this.textBoxPost.Name = "textBoxPost";
			this.textBoxPost.Size = new System.Drawing.Size(306, 20);
			this.textBoxPost.TabIndex = 17;
			// 
			// textBoxNotes
			// 
			this.textBoxNotes.Location = new System.Drawing.Point(90, 392);
			this.textBoxNotes.Name = "textBoxNotes";
			this.textBoxNotes.Size = new System.Drawing.Size(306, 80);
			this.textBoxNotes.TabIndex = 18;
			this.textBoxNotes.Multiline = true;
			this.textBoxNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			// 
			// FormProfileEditor
			// 
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(424, 521);
			this.Controls.Add(this.listBoxStages);
			this.Controls.Add(this.buttonAddTerminal);
			this.Controls.Add(this.buttonAddAnalyser);
			this.Controls.Add(this.buttonNewTerminal);
			this.Controls.Add(this.buttonNewAnalyser);
			this.Controls.Add(this.buttonEditStage);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonUp);
			this.Controls.Add(this.buttonDown);
			this.Controls.Add(this.buttonLivery);
			this.Controls.Add(this.buttonAutoSelect);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonSaveAs);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.labelMode);
			this.Controls.Add(this.labelLivery);
			this.Controls.Add(this.labelPre);
			this.Controls.Add(this.labelPost);
			this.Controls.Add(this.labelNotes);
			this.Controls.Add(this.comboBoxMode);
			this.Controls.Add(this.textBoxLivery);
			this.Controls.Add(this.textBoxPre);
			this.Controls.Add(this.textBoxPost);
			this.Controls.Add(this.textBoxNotes);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FormProfileEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
