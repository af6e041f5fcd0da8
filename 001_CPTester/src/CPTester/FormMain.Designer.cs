namespace CPTester
{
	partial class FormMain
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportEngLogHtmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportEngLogTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportCardTestDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportDetailedResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportTestReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.replayTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recallResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparatorExit = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.richTextBoxBanner = new System.Windows.Forms.RichTextBox();
			this.panelCard = new System.Windows.Forms.Panel();
			this.pictureBoxCard = new System.Windows.Forms.PictureBox();
			this.labelBatchInfo = new System.Windows.Forms.Label();
			this.progressBarTest = new System.Windows.Forms.ProgressBar();
			this.tabControlShortcuts = new System.Windows.Forms.TabControl();
			this.contextMenuShortcuts = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.assignShortcutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeShortcutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveShortcutUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveShortcutDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timerInactivity = new System.Windows.Forms.Timer(this.components);
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageCertificate = new System.Windows.Forms.TabPage();
			this.webBrowserCertificate = new System.Windows.Forms.WebBrowser();
			this.tabPageTree = new System.Windows.Forms.TabPage();
			this.treeViewDetailedResults = new System.Windows.Forms.TreeView();
			this.tabPageLog = new System.Windows.Forms.TabPage();
			this.webBrowserLog = new System.Windows.Forms.WebBrowser();
			this.tabPageReport = new System.Windows.Forms.TabPage();
			this.webBrowserReport = new System.Windows.Forms.WebBrowser();
			this.tabPageExtra = new System.Windows.Forms.TabPage();
			this.webBrowserExtra = new System.Windows.Forms.WebBrowser();
			this.menuStrip1.SuspendLayout();
			this.panelCard.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxCard)).BeginInit();
			this.contextMenuShortcuts.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPageCertificate.SuspendLayout();
			this.tabPageTree.SuspendLayout();
			this.tabPageLog.SuspendLayout();
			this.tabPageReport.SuspendLayout();
			this.tabPageExtra.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.editToolStripMenuItem,
			this.toolsToolStripMenuItem,
			this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1008, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.exportToolStripMenuItem,
			this.replayTestToolStripMenuItem,
			this.recallResultsToolStripMenuItem,
			this.toolStripSeparatorExit,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// exportToolStripMenuItem
			// 
			this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.exportEngLogHtmlToolStripMenuItem,
			this.exportEngLogTextToolStripMenuItem,
			this.exportCardTestDataToolStripMenuItem,
			this.exportDetailedResultsToolStripMenuItem,
			this.exportCertificateToolStripMenuItem,
			this.exportTestReportToolStripMenuItem});
			this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			this.exportToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.exportToolStripMenuItem.Text = "&Export";
			// 
			// exportEngLogHtmlToolStripMenuItem
			// 
			this.exportEngLogHtmlToolStripMenuItem.Name = "exportEngLogHtmlToolStripMenuItem";
			this.exportEngLogHtmlToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportEngLogHtmlToolStripMenuItem.Text = "Engineering Log (HTML)...";
			this.exportEngLogHtmlToolStripMenuItem.Click += new System.EventHandler(this.exportEngLogHtmlToolStripMenuItem_Click);
			// 
			// exportEngLogTextToolStripMenuItem
			// 
			this.exportEngLogTextToolStripMenuItem.Name = "exportEngLogTextToolStripMenuItem";
			this.exportEngLogTextToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportEngLogTextToolStripMenuItem.Text = "Engineering Log (Text)...";
			this.exportEngLogTextToolStripMenuItem.Click += new System.EventHandler(this.exportEngLogTextToolStripMenuItem_Click);
			// 
			// exportCardTestDataToolStripMenuItem
			// 
			this.exportCardTestDataToolStripMenuItem.Name = "exportCardTestDataToolStripMenuItem";
			this.exportCardTestDataToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportCardTestDataToolStripMenuItem.Text = "Card Test Data...";
			this.exportCardTestDataToolStripMenuItem.Click += new System.EventHandler(this.exportCardTestDataToolStripMenuItem_Click);
			// 
			// exportDetailedResultsToolStripMenuItem
			// 
			this.exportDetailedResultsToolStripMenuItem.Name = "exportDetailedResultsToolStripMenuItem";
			this.exportDetailedResultsToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportDetailedResultsToolStripMenuItem.Text = "Detailed Results...";
			this.exportDetailedResultsToolStripMenuItem.Click += new System.EventHandler(this.exportDetailedResultsToolStripMenuItem_Click);
			// 
			// exportCertificateToolStripMenuItem
			// 
			this.exportCertificateToolStripMenuItem.Name = "exportCertificateToolStripMenuItem";
			this.exportCertificateToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportCertificateToolStripMenuItem.Text = "Test Certificate...";
			this.exportCertificateToolStripMenuItem.Click += new System.EventHandler(this.exportCertificateToolStripMenuItem_Click);
			// 
			// exportTestReportToolStripMenuItem
			// 
			this.exportTestReportToolStripMenuItem.Name = "exportTestReportToolStripMenuItem";
			this.exportTestReportToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
			this.exportTestReportToolStripMenuItem.Text = "Test Report...";
			this.exportTestReportToolStripMenuItem.Click += new System.EventHandler(this.exportTestReportToolStripMenuItem_Click);
			// 
			// replayTestToolStripMenuItem
			// 
			this.replayTestToolStripMenuItem.Name = "replayTestToolStripMenuItem";
			this.replayTestToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.replayTestToolStripMenuItem.Text = "&Replay Recorded Test...";
			this.replayTestToolStripMenuItem.Click += new System.EventHandler(this.replayTestToolStripMenuItem_Click);
			// 
			// recallResultsToolStripMenuItem
			// 
			this.recallResultsToolStripMenuItem.Name = "recallResultsToolStripMenuItem";
			this.recallResultsToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.recallResultsToolStripMenuItem.Text = "Re&call Saved Results...";
			this.recallResultsToolStripMenuItem.Click += new System.EventHandler(this.recallResultsToolStripMenuItem_Click);
			// 
			// toolStripSeparatorExit
			// 
			this.toolStripSeparatorExit.Name = "toolStripSeparatorExit";
			this.toolStripSeparatorExit.Size = new System.Drawing.Size(205, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.findToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
			this.editToolStripMenuItem.Text = "&Edit";
			// 
			// findToolStripMenuItem
			// 
			this.findToolStripMenuItem.Name = "findToolStripMenuItem";
			this.findToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
			this.findToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.findToolStripMenuItem.Text = "&Find...";
			this.findToolStripMenuItem.Click += new System.EventHandler(this.findToolStripMenuItem_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// richTextBoxBanner
			// 
			this.richTextBoxBanner.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxBanner.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxBanner.Dock = System.Windows.Forms.DockStyle.Top;
			this.richTextBoxBanner.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold);
			this.richTextBoxBanner.Location = new System.Drawing.Point(0, 24);
			this.richTextBoxBanner.Name = "richTextBoxBanner";
			this.richTextBoxBanner.ReadOnly = true;
			this.richTextBoxBanner.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.richTextBoxBanner.Size = new System.Drawing.Size(1008, 56);
			this.richTextBoxBanner.TabIndex = 1;
			this.richTextBoxBanner.TabStop = false;
			this.richTextBoxBanner.Text = "";
			// 
			// panelCard
			// 
			this.panelCard.Controls.Add(this.pictureBoxCard);
			this.panelCard.Controls.Add(this.labelBatchInfo);
			this.panelCard.Controls.Add(this.progressBarTest);
			this.panelCard.Controls.Add(this.tabControlShortcuts);
			this.panelCard.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelCard.Location = new System.Drawing.Point(0, 80);
			this.panelCard.Name = "panelCard";
			this.panelCard.Size = new System.Drawing.Size(320, 600);
			this.panelCard.TabIndex = 2;
			// 
			// pictureBoxCard
			// 
			this.pictureBoxCard.Location = new System.Drawing.Point(5, 5);
			this.pictureBoxCard.Name = "pictureBoxCard";
			this.pictureBoxCard.Size = new System.Drawing.Size(310, 195);
			this.pictureBoxCard.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxCard.TabIndex = 0;
			this.pictureBoxCard.TabStop = false;
			// 
			// labelBatchInfo
			// 
			this.labelBatchInfo.Location = new System.Drawing.Point(5, 210);
			this.labelBatchInfo.Name = "labelBatchInfo";
			this.labelBatchInfo.Size = new System.Drawing.Size(310, 40);
			this.labelBatchInfo.TabIndex = 1;
			// 
			// progressBarTest
			// 
			this.progressBarTest.Location = new System.Drawing.Point(5, 255);
			this.progressBarTest.Name = "progressBarTest";
			this.progressBarTest.Size = new System.Drawing.Size(310, 20);
			this.progressBarTest.TabIndex = 2;
			this.progressBarTest.Visible = false;
			// 
			// tabControlShortcuts
			// 
			this.tabControlShortcuts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlShortcuts.ContextMenuStrip = this.contextMenuShortcuts;
			this.tabControlShortcuts.Location = new System.Drawing.Point(5, 285);
			this.tabControlShortcuts.Name = "tabControlShortcuts";
			this.tabControlShortcuts.SelectedIndex = 0;
			this.tabControlShortcuts.Size = new System.Drawing.Size(310, 310);
			this.tabControlShortcuts.TabIndex = 3;
			// 
			// contextMenuShortcuts
			// 
			this.contextMenuShortcuts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.assignShortcutToolStripMenuItem,
			this.removeShortcutToolStripMenuItem,
			this.moveShortcutUpToolStripMenuItem,
			this.moveShortcutDownToolStripMenuItem});
			this.contextMenuShortcuts.Name = "contextMenuShortcuts";
			this.contextMenuShortcuts.Size = new System.Drawing.Size(210, 92);
			this.contextMenuShortcuts.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuShortcuts_Opening);
			// 
			// assignShortcutToolStripMenuItem
			// 
			this.assignShortcutToolStripMenuItem.Name = "assignShortcutToolStripMenuItem";
			this.assignShortcutToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
			this.assignShortcutToolStripMenuItem.Text = "Assign Current Scenario";
			this.assignShortcutToolStripMenuItem.Click += new System.EventHandler(this.assignShortcutToolStripMenuItem_Click);
			// 
			// removeShortcutToolStripMenuItem
			// 
			this.removeShortcutToolStripMenuItem.Name = "removeShortcutToolStripMenuItem";
			this.removeShortcutToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
			this.removeShortcutToolStripMenuItem.Text = "Remove Button";
			this.removeShortcutToolStripMenuItem.Click += new System.EventHandler(this.removeShortcutToolStripMenuItem_Click);
			// 
			// moveShortcutUpToolStripMenuItem
			// 
			this.moveShortcutUpToolStripMenuItem.Name = "moveShortcutUpToolStripMenuItem";
			this.moveShortcutUpToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
			this.moveShortcutUpToolStripMenuItem.Text = "Move Up";
			this.moveShortcutUpToolStripMenuItem.Click += new System.EventHandler(this.moveShortcutUpToolStripMenuItem_Click);
			// 
			// moveShortcutDownToolStripMenuItem
			// 
			this.moveShortcutDownToolStripMenuItem.Name = "moveShortcutDownToolStripMenuItem";
			this.moveShortcutDownToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
			this.moveShortcutDownToolStripMenuItem.Text = "Move Down";
			this.moveShortcutDownToolStripMenuItem.Click += new System.EventHandler(this.moveShortcutDownToolStripMenuItem_Click);
			// 
			// timerInactivity
			// 
			this.timerInactivity.Enabled = true;
			this.timerInactivity.Interval = 10000;
			this.timerInactivity.Tick += new System.EventHandler(this.timerInactivity_Tick);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPageCertificate);
			this.tabControl1.Controls.Add(this.tabPageTree);
			this.tabControl1.Controls.Add(this.tabPageLog);
			this.tabControl1.Controls.Add(this.tabPageReport);
			this.tabControl1.Controls.Add(this.tabPageExtra);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(320, 80);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(688, 600);
			this.tabControl1.TabIndex = 3;
			// 
			// tabPageCertificate
			// 
			this.tabPageCertificate.Controls.Add(this.webBrowserCertificate);
			this.tabPageCertificate.Location = new System.Drawing.Point(4, 22);
			this.tabPageCertificate.Name = "tabPageCertificate";
			this.tabPageCertificate.Size = new System.Drawing.Size(680, 574);
			this.tabPageCertificate.TabIndex = 0;
			this.tabPageCertificate.Text = "Test Certificate";
			this.tabPageCertificate.UseVisualStyleBackColor = true;
			// 
			// webBrowserCertificate
			// 
			this.webBrowserCertificate.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowserCertificate.Location = new System.Drawing.Point(0, 0);
			this.webBrowserCertificate.Name = "webBrowserCertificate";
			this.webBrowserCertificate.Size = new System.Drawing.Size(680, 574);
			this.webBrowserCertificate.TabIndex = 0;
			// 
			// tabPageTree
			// 
			this.tabPageTree.Controls.Add(this.treeViewDetailedResults);
			this.tabPageTree.Location = new System.Drawing.Point(4, 22);
			this.tabPageTree.Name = "tabPageTree";
			this.tabPageTree.Size = new System.Drawing.Size(680, 574);
			this.tabPageTree.TabIndex = 1;
			this.tabPageTree.Text = "Detailed Results";
			this.tabPageTree.UseVisualStyleBackColor = true;
			// 
			// treeViewDetailedResults
			// 
			this.treeViewDetailedResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewDetailedResults.Location = new System.Drawing.Point(0, 0);
			this.treeViewDetailedResults.Name = "treeViewDetailedResults";
			this.treeViewDetailedResults.Size = new System.Drawing.Size(680, 574);
			this.treeViewDetailedResults.TabIndex = 0;
			// 
			// tabPageLog
			// 
			this.tabPageLog.Controls.Add(this.webBrowserLog);
			this.tabPageLog.Location = new System.Drawing.Point(4, 22);
			this.tabPageLog.Name = "tabPageLog";
			this.tabPageLog.Size = new System.Drawing.Size(680, 574);
			this.tabPageLog.TabIndex = 2;
			this.tabPageLog.Text = "Engineering Log";
			this.tabPageLog.UseVisualStyleBackColor = true;
			// 
			// webBrowserLog
			// 
			this.webBrowserLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowserLog.Location = new System.Drawing.Point(0, 0);
			this.webBrowserLog.Name = "webBrowserLog";
			this.webBrowserLog.Size = new System.Drawing.Size(680, 574);
			this.webBrowserLog.TabIndex = 0;
			// 
			// tabPageReport
			// 
			this.tabPageReport.Controls.Add(this.webBrowserReport);
			this.tabPageReport.Location = new System.Drawing.Point(4, 22);
			this.tabPageReport.Name = "tabPageReport";
			this.tabPageReport.Size = new System.Drawing.Size(680, 574);
			this.tabPageReport.TabIndex = 3;
			this.tabPageReport.Text = "Test Report";
			this.tabPageReport.UseVisualStyleBackColor = true;
			// 
			// webBrowserReport
			// 
			this.webBrowserReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowserReport.Location = new System.Drawing.Point(0, 0);
			this.webBrowserReport.Name = "webBrowserReport";
			this.webBrowserReport.Size = new System.Drawing.Size(680, 574);
			this.webBrowserReport.TabIndex = 0;
			// 
			// tabPageExtra
			// 
			this.tabPageExtra.Controls.Add(this.webBrowserExtra);
			this.tabPageExtra.Location = new System.Drawing.Point(4, 22);
			this.tabPageExtra.Name = "tabPageExtra";
			this.tabPageExtra.Size = new System.Drawing.Size(680, 574);
			this.tabPageExtra.TabIndex = 4;
			this.tabPageExtra.Text = "Extra";
			this.tabPageExtra.UseVisualStyleBackColor = true;
			// 
			// webBrowserExtra
			// 
			this.webBrowserExtra.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowserExtra.Location = new System.Drawing.Point(0, 0);
			this.webBrowserExtra.Name = "webBrowserExtra";
			this.webBrowserExtra.Size = new System.Drawing.Size(680, 574);
			this.webBrowserExtra.TabIndex = 0;
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1008, 680);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.panelCard);
			this.Controls.Add(this.richTextBoxBanner);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panelCard.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxCard)).EndInit();
			this.contextMenuShortcuts.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabPageCertificate.ResumeLayout(false);
			this.tabPageTree.ResumeLayout(false);
			this.tabPageLog.ResumeLayout(false);
			this.tabPageReport.ResumeLayout(false);
			this.tabPageExtra.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportEngLogHtmlToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportEngLogTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportCardTestDataToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportDetailedResultsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportCertificateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportTestReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem replayTestToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem recallResultsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorExit;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem findToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.RichTextBox richTextBoxBanner;
		private System.Windows.Forms.Panel panelCard;
		private System.Windows.Forms.PictureBox pictureBoxCard;
		public System.Windows.Forms.Label labelBatchInfo;
		private System.Windows.Forms.ProgressBar progressBarTest;
		public System.Windows.Forms.TabControl tabControlShortcuts;
		private System.Windows.Forms.ContextMenuStrip contextMenuShortcuts;
		private System.Windows.Forms.ToolStripMenuItem assignShortcutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeShortcutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem moveShortcutUpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem moveShortcutDownToolStripMenuItem;
		private System.Windows.Forms.Timer timerInactivity;
		public System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageCertificate;
		private System.Windows.Forms.WebBrowser webBrowserCertificate;
		private System.Windows.Forms.TabPage tabPageTree;
		public System.Windows.Forms.TreeView treeViewDetailedResults;
		private System.Windows.Forms.TabPage tabPageLog;
		private System.Windows.Forms.WebBrowser webBrowserLog;
		private System.Windows.Forms.TabPage tabPageReport;
		public System.Windows.Forms.WebBrowser webBrowserReport;
		private System.Windows.Forms.TabPage tabPageExtra;
		private System.Windows.Forms.WebBrowser webBrowserExtra;
	}
}
