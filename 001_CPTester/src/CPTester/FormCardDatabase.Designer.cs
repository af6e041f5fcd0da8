namespace CPTester
{
    partial class FormCardDatabase
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCardDatabase));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.label7 = new System.Windows.Forms.Label();
            this.listViewCardGroups = new System.Windows.Forms.ListView();
            this.label8 = new System.Windows.Forms.Label();
            this.listViewCards = new System.Windows.Forms.ListView();
            this.textBoxPan = new System.Windows.Forms.TextBox();
            this.textBoxInfo1 = new System.Windows.Forms.TextBox();
            this.textBoxInfo2 = new System.Windows.Forms.TextBox();
            this.textBoxInfo3 = new System.Windows.Forms.TextBox();
            this.textBoxInfo4 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxDateStored = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSaveCard = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelSaveCard = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonRecallCard = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelRecallCard = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonDeleteCard = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelDeleteCard = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonSaveReditedCard = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelSaveEditedCard = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonCardGroups = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelCardGroups = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonLastCard = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelLastCard = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripRemoteLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonHelp = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label7);
            this.splitContainer1.Panel1.Controls.Add(this.listViewCardGroups);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.label8);
            this.splitContainer1.Panel2.Controls.Add(this.listViewCards);
            this.splitContainer1.Size = new System.Drawing.Size(792, 256);
            this.splitContainer1.SplitterDistance = 189;
            this.splitContainer1.TabIndex = 0;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(8, 8);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(66, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Card Groups";
            // 
            // listViewCardGroups
            // 
            this.listViewCardGroups.AllowDrop = true;
            this.listViewCardGroups.HideSelection = false;
            this.listViewCardGroups.Location = new System.Drawing.Point(8, 32);
            this.listViewCardGroups.MultiSelect = false;
            this.listViewCardGroups.Name = "listViewCardGroups";
            this.listViewCardGroups.Size = new System.Drawing.Size(176, 216);
            this.listViewCardGroups.TabIndex = 0;
            this.listViewCardGroups.UseCompatibleStateImageBehavior = false;
            this.listViewCardGroups.View = System.Windows.Forms.View.List;
            this.listViewCardGroups.SelectedIndexChanged += new System.EventHandler(this.listViewCardGroups_SelectedIndexChanged);
            this.listViewCardGroups.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewCardGroups_DragDrop);
            this.listViewCardGroups.DragOver += new System.Windows.Forms.DragEventHandler(this.listViewCardGroups_DragOver);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 8);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(34, 13);
            this.label8.TabIndex = 17;
            this.label8.Text = "Cards";
            // 
            // listViewCards
            // 
            this.listViewCards.FullRowSelect = true;
            this.listViewCards.Location = new System.Drawing.Point(8, 32);
            this.listViewCards.Name = "listViewCards";
            this.listViewCards.Size = new System.Drawing.Size(584, 216);
            this.listViewCards.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewCards.TabIndex = 0;
            this.listViewCards.UseCompatibleStateImageBehavior = false;
            this.listViewCards.View = System.Windows.Forms.View.Details;
            this.listViewCards.SelectedIndexChanged += new System.EventHandler(this.listViewCards_SelectedIndexChanged);
            this.listViewCards.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCards_ColumnClick);
            this.listViewCards.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewCards_ItemDrag);
            // 
            // textBoxPan
            // 
            this.textBoxPan.Location = new System.Drawing.Point(350, 351);
            this.textBoxPan.Name = "textBoxPan";
            this.textBoxPan.Size = new System.Drawing.Size(160, 20);
            this.textBoxPan.TabIndex = 1;
            // 
            // textBoxInfo1
            // 
            this.textBoxInfo1.Location = new System.Drawing.Point(184, 318);
            this.textBoxInfo1.Name = "textBoxInfo1";
            this.textBoxInfo1.Size = new System.Drawing.Size(160, 20);
            this.textBoxInfo1.TabIndex = 2;
            // 
            // textBoxInfo2
            // 
            this.textBoxInfo2.Location = new System.Drawing.Point(184, 350);
            this.textBoxInfo2.Name = "textBoxInfo2";
            this.textBoxInfo2.Size = new System.Drawing.Size(160, 20);
            this.textBoxInfo2.TabIndex = 3;
            // 
            // textBoxInfo3
            // 
            this.textBoxInfo3.Location = new System.Drawing.Point(184, 382);
            this.textBoxInfo3.Name = "textBoxInfo3";
            this.textBoxInfo3.Size = new System.Drawing.Size(160, 20);
            this.textBoxInfo3.TabIndex = 4;
            // 
            // textBoxInfo4
            // 
            this.textBoxInfo4.Location = new System.Drawing.Point(184, 414);
            this.textBoxInfo4.Name = "textBoxInfo4";
            this.textBoxInfo4.Size = new System.Drawing.Size(160, 20);
            this.textBoxInfo4.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 318);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(173, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = "Info1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.label1, "User definable information label");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(5, 350);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 21);
            this.label2.TabIndex = 7;
            this.label2.Text = "Info2";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.label2, "User definable information label");
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 382);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(173, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Info3";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.label3, "User definable information label");
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(5, 414);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(173, 20);
            this.label4.TabIndex = 9;
            this.label4.Text = "Info4";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.label4, "User definable information label");
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(516, 354);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(18, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "ID";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(704, 416);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 23);
            this.buttonOK.TabIndex = 25;
            this.buttonOK.Text = "Exit";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBoxDateStored
            // 
            this.textBoxDateStored.Location = new System.Drawing.Point(350, 383);
            this.textBoxDateStored.Name = "textBoxDateStored";
            this.textBoxDateStored.ReadOnly = true;
            this.textBoxDateStored.Size = new System.Drawing.Size(160, 20);
            this.textBoxDateStored.TabIndex = 27;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(516, 386);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 13);
            this.label9.TabIndex = 28;
            this.label9.Text = "Date Stored";
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonSaveCard,
            this.toolStripLabelSaveCard,
            this.toolStripButtonRecallCard,
            this.toolStripLabelRecallCard,
            this.toolStripButtonDeleteCard,
            this.toolStripLabelDeleteCard,
            this.toolStripButtonSaveReditedCard,
            this.toolStripLabelSaveEditedCard,
            this.toolStripSeparator1,
            this.toolStripButtonCardGroups,
            this.toolStripLabelCardGroups,
            this.toolStripSeparator2,
            this.toolStripButtonLastCard,
            this.toolStripLabelLastCard,
            this.toolStripButton1,
            this.toolStripRemoteLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 256);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(792, 25);
            this.toolStrip1.TabIndex = 29;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonSaveCard
            // 
            this.toolStripButtonSaveCard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveCard.Enabled = false;
            this.toolStripButtonSaveCard.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveCard.Image")));
            this.toolStripButtonSaveCard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveCard.Name = "toolStripButtonSaveCard";
            this.toolStripButtonSaveCard.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSaveCard.ToolTipText = "Insert the latest set of card test results into the database";
            this.toolStripButtonSaveCard.Click += new System.EventHandler(this.buttonSaveCard_Click);
            // 
            // toolStripLabelSaveCard
            // 
            this.toolStripLabelSaveCard.Enabled = false;
            this.toolStripLabelSaveCard.Name = "toolStripLabelSaveCard";
            this.toolStripLabelSaveCard.Size = new System.Drawing.Size(81, 22);
            this.toolStripLabelSaveCard.Text = "Save New Card";
            this.toolStripLabelSaveCard.ToolTipText = "Insert the latest set of card test results into the database";
            this.toolStripLabelSaveCard.Click += new System.EventHandler(this.buttonSaveCard_Click);
            // 
            // toolStripButtonRecallCard
            // 
            this.toolStripButtonRecallCard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRecallCard.Enabled = false;
            this.toolStripButtonRecallCard.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRecallCard.Image")));
            this.toolStripButtonRecallCard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRecallCard.Name = "toolStripButtonRecallCard";
            this.toolStripButtonRecallCard.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonRecallCard.ToolTipText = "Recall the test results for the selected card";
            this.toolStripButtonRecallCard.Click += new System.EventHandler(this.buttonRecall_Click);
            // 
            // toolStripLabelRecallCard
            // 
            this.toolStripLabelRecallCard.Enabled = false;
            this.toolStripLabelRecallCard.Name = "toolStripLabelRecallCard";
            this.toolStripLabelRecallCard.Size = new System.Drawing.Size(61, 22);
            this.toolStripLabelRecallCard.Text = "Recall Card";
            this.toolStripLabelRecallCard.ToolTipText = "Recall the test results for the selected card";
            this.toolStripLabelRecallCard.Click += new System.EventHandler(this.buttonRecall_Click);
            // 
            // toolStripButtonDeleteCard
            // 
            this.toolStripButtonDeleteCard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDeleteCard.Enabled = false;
            this.toolStripButtonDeleteCard.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDeleteCard.Image")));
            this.toolStripButtonDeleteCard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteCard.Name = "toolStripButtonDeleteCard";
            this.toolStripButtonDeleteCard.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDeleteCard.ToolTipText = "Delete the selected card from the database";
            this.toolStripButtonDeleteCard.Click += new System.EventHandler(this.buttonDeleteCard_Click);
            // 
            // toolStripLabelDeleteCard
            // 
            this.toolStripLabelDeleteCard.Enabled = false;
            this.toolStripLabelDeleteCard.Name = "toolStripLabelDeleteCard";
            this.toolStripLabelDeleteCard.Size = new System.Drawing.Size(64, 22);
            this.toolStripLabelDeleteCard.Text = "Delete Card";
            this.toolStripLabelDeleteCard.ToolTipText = "Delete the selected card from the database";
            this.toolStripLabelDeleteCard.Click += new System.EventHandler(this.buttonDeleteCard_Click);
            // 
            // toolStripButtonSaveReditedCard
            // 
            this.toolStripButtonSaveReditedCard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveReditedCard.Enabled = false;
            this.toolStripButtonSaveReditedCard.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveReditedCard.Image")));
            this.toolStripButtonSaveReditedCard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveReditedCard.Name = "toolStripButtonSaveReditedCard";
            this.toolStripButtonSaveReditedCard.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSaveReditedCard.Text = "toolStripButton1";
            this.toolStripButtonSaveReditedCard.ToolTipText = "Save changes to the selected card's details";
            this.toolStripButtonSaveReditedCard.Click += new System.EventHandler(this.toolStripButtonSaveReditedCard_Click);
            // 
            // toolStripLabelSaveEditedCard
            // 
            this.toolStripLabelSaveEditedCard.Enabled = false;
            this.toolStripLabelSaveEditedCard.Name = "toolStripLabelSaveEditedCard";
            this.toolStripLabelSaveEditedCard.Size = new System.Drawing.Size(76, 22);
            this.toolStripLabelSaveEditedCard.Text = "Save Changes";
            this.toolStripLabelSaveEditedCard.ToolTipText = "Save changes to the selected card's details";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonCardGroups
            // 
            this.toolStripButtonCardGroups.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonCardGroups.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCardGroups.Image")));
            this.toolStripButtonCardGroups.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCardGroups.Name = "toolStripButtonCardGroups";
            this.toolStripButtonCardGroups.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonCardGroups.ToolTipText = "Open the card groups management dialog";
            this.toolStripButtonCardGroups.Click += new System.EventHandler(this.toolStripButtonCardGroups_Click);
            // 
            // toolStripLabelCardGroups
            // 
            this.toolStripLabelCardGroups.Name = "toolStripLabelCardGroups";
            this.toolStripLabelCardGroups.Size = new System.Drawing.Size(67, 22);
            this.toolStripLabelCardGroups.Text = "Card Groups";
            this.toolStripLabelCardGroups.ToolTipText = "Open the card groups management dialog";
            this.toolStripLabelCardGroups.Click += new System.EventHandler(this.toolStripButtonCardGroups_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonLastCard
            // 
            this.toolStripButtonLastCard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLastCard.Image = global::CPTester.Properties.Resources.Edit_UndoHS;
            this.toolStripButtonLastCard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLastCard.Name = "toolStripButtonLastCard";
            this.toolStripButtonLastCard.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonLastCard.Text = "toolStripButton1";
            this.toolStripButtonLastCard.ToolTipText = "Restore the last set of results to the main display";
            this.toolStripButtonLastCard.Click += new System.EventHandler(this.toolStripButtonLastCard_Click);
            // 
            // toolStripLabelLastCard
            // 
            this.toolStripLabelLastCard.Name = "toolStripLabelLastCard";
            this.toolStripLabelLastCard.Size = new System.Drawing.Size(53, 22);
            this.toolStripLabelLastCard.Text = "Last Card";
            this.toolStripLabelLastCard.ToolTipText = "Restore the last set of results to the main display";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::CPTester.Properties.Resources.database_read_only;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripRemoteLabel1
            // 
            this.toolStripRemoteLabel1.Name = "toolStripRemoteLabel1";
            this.toolStripRemoteLabel1.Size = new System.Drawing.Size(73, 22);
            this.toolStripRemoteLabel1.Text = "Load Last Log";
            this.toolStripRemoteLabel1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(704, 328);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 30;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(184, 293);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(326, 22);
            this.label6.TabIndex = 31;
            this.label6.Text = "New Card Save Data";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormCardDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 442);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBoxDateStored);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxInfo4);
            this.Controls.Add(this.textBoxInfo3);
            this.Controls.Add(this.textBoxInfo2);
            this.Controls.Add(this.textBoxInfo1);
            this.Controls.Add(this.textBoxPan);
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(800, 442);
            this.Name = "FormCardDatabase";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Card Database";
            this.Load += new System.EventHandler(this.FormCardDatabase_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCardDatabase_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListView listViewCardGroups;
        private System.Windows.Forms.ListView listViewCards;
        private System.Windows.Forms.TextBox textBoxPan;
        private System.Windows.Forms.TextBox textBoxInfo1;
        private System.Windows.Forms.TextBox textBoxInfo2;
        private System.Windows.Forms.TextBox textBoxInfo3;
        private System.Windows.Forms.TextBox textBoxInfo4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox textBoxDateStored;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveCard;
        private System.Windows.Forms.ToolStripLabel toolStripLabelSaveCard;
        private System.Windows.Forms.ToolStripButton toolStripButtonRecallCard;
        private System.Windows.Forms.ToolStripLabel toolStripLabelRecallCard;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteCard;
        private System.Windows.Forms.ToolStripLabel toolStripLabelDeleteCard;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonCardGroups;
        private System.Windows.Forms.ToolStripLabel toolStripLabelCardGroups;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveReditedCard;
        private System.Windows.Forms.ToolStripLabel toolStripLabelSaveEditedCard;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonLastCard;
        private System.Windows.Forms.ToolStripLabel toolStripLabelLastCard;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripLabel toolStripRemoteLabel1;
    }
}
