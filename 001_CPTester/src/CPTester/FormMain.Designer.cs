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
			this.scenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loadScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importV2ProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.backupScenariosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.restoreScenariosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scenarioHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.batchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.batchManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.closeBatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportBatchCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cardDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.readerSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.enterAuthorisationCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.packageLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.programSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.publicKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importPublicKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editPublicKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.listPublicKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mergePublicKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.savePublicKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.desKeySetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.specLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tclUtilityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.remoteUnitsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectRemoteUnitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.remoteBatchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.remoteCardDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.remoteUsageLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cpvImageFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importCardImageFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.enterICSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.runCPVTestsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportCardImageFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.usersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.logOnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.logOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.userControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.permissionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportUsersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.usageLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportUsageLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveCardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.backupCardsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.restoreCardsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.richTextBoxBanner = new System.Windows.Forms.RichTextBox();
			this.panelCard = new System.Windows.Forms.Panel();
			this.pictureBoxCard = new System.Windows.Forms.PictureBox();
			this.labelBatchInfo = new System.Windows.Forms.Label();
			this.progressBarTest = new System.Windows.Forms.ProgressBar();
			this.pictureBoxReader1 = new System.Windows.Forms.PictureBox();
			this.pictureBoxReader2 = new System.Windows.Forms.PictureBox();
			this.buttonGo = new System.Windows.Forms.Button();
			this.timerPoll = new System.Windows.Forms.Timer(this.components);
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
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader2)).BeginInit();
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
			this.scenarioToolStripMenuItem,
			this.batchToolStripMenuItem,
			this.cpvImageFilesToolStripMenuItem,
			this.usersToolStripMenuItem,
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
			this.saveCardToolStripMenuItem,
			this.backupCardsToolStripMenuItem,
			this.restoreCardsToolStripMenuItem,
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
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.cardDatabaseToolStripMenuItem,
			this.programSettingsToolStripMenuItem,
			this.publicKeysToolStripMenuItem,
			this.desKeySetsToolStripMenuItem,
			this.specLibraryToolStripMenuItem,
			this.tclUtilityToolStripMenuItem,
			this.remoteUnitsToolStripMenuItem,
			this.readerSetupToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";
			this.toolsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.toolsToolStripMenuItem_DropDownOpening);
			// 
			// programSettingsToolStripMenuItem
			// 
			this.programSettingsToolStripMenuItem.Name = "programSettingsToolStripMenuItem";
			this.programSettingsToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.programSettingsToolStripMenuItem.Text = "System &Configuration...";
			this.programSettingsToolStripMenuItem.Click += new System.EventHandler(this.programSettingsToolStripMenuItem_Click);
			// 
			// publicKeysToolStripMenuItem
			// 
			this.publicKeysToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.importPublicKeyToolStripMenuItem,
			this.editPublicKeyToolStripMenuItem,
			this.listPublicKeysToolStripMenuItem,
			this.mergePublicKeysToolStripMenuItem,
			this.savePublicKeysToolStripMenuItem});
			this.publicKeysToolStripMenuItem.Name = "publicKeysToolStripMenuItem";
			this.publicKeysToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.publicKeysToolStripMenuItem.Text = "&Public Keys";
			// 
			// importPublicKeyToolStripMenuItem
			// 
			this.importPublicKeyToolStripMenuItem.Name = "importPublicKeyToolStripMenuItem";
			this.importPublicKeyToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
			this.importPublicKeyToolStripMenuItem.Text = "&Import...";
			this.importPublicKeyToolStripMenuItem.Click += new System.EventHandler(this.importPublicKeyToolStripMenuItem_Click);
			// 
			// editPublicKeyToolStripMenuItem
			// 
			this.editPublicKeyToolStripMenuItem.Name = "editPublicKeyToolStripMenuItem";
			this.editPublicKeyToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
			this.editPublicKeyToolStripMenuItem.Text = "&Edit...";
			this.editPublicKeyToolStripMenuItem.Click += new System.EventHandler(this.editPublicKeyToolStripMenuItem_Click);
			// 
			// listPublicKeysToolStripMenuItem
			// 
			this.listPublicKeysToolStripMenuItem.Name = "listPublicKeysToolStripMenuItem";
			this.listPublicKeysToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
			this.listPublicKeysToolStripMenuItem.Text = "&List";
			this.listPublicKeysToolStripMenuItem.Click += new System.EventHandler(this.listPublicKeysToolStripMenuItem_Click);
			// 
			// mergePublicKeysToolStripMenuItem
			// 
			this.mergePublicKeysToolStripMenuItem.Name = "mergePublicKeysToolStripMenuItem";
			this.mergePublicKeysToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
			this.mergePublicKeysToolStripMenuItem.Text = "&Merge...";
			this.mergePublicKeysToolStripMenuItem.Click += new System.EventHandler(this.mergePublicKeysToolStripMenuItem_Click);
			// 
			// savePublicKeysToolStripMenuItem
			// 
			this.savePublicKeysToolStripMenuItem.Name = "savePublicKeysToolStripMenuItem";
			this.savePublicKeysToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
			this.savePublicKeysToolStripMenuItem.Text = "&Save";
			this.savePublicKeysToolStripMenuItem.Click += new System.EventHandler(this.savePublicKeysToolStripMenuItem_Click);
			// 
			// desKeySetsToolStripMenuItem
			// 
			this.desKeySetsToolStripMenuItem.Name = "desKeySetsToolStripMenuItem";
			this.desKeySetsToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.desKeySetsToolStripMenuItem.Text = "&DES Key Sets...";
			this.desKeySetsToolStripMenuItem.Click += new System.EventHandler(this.desKeySetsToolStripMenuItem_Click);
			// 
			// specLibraryToolStripMenuItem
			// 
			this.specLibraryToolStripMenuItem.Name = "specLibraryToolStripMenuItem";
			this.specLibraryToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.specLibraryToolStripMenuItem.Text = "Specification &Library...";
			this.specLibraryToolStripMenuItem.Click += new System.EventHandler(this.specLibraryToolStripMenuItem_Click);
			// 
			// tclUtilityToolStripMenuItem
			// 
			this.tclUtilityToolStripMenuItem.Name = "tclUtilityToolStripMenuItem";
			this.tclUtilityToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.tclUtilityToolStripMenuItem.Text = "&Tcl Utility...";
			this.tclUtilityToolStripMenuItem.Click += new System.EventHandler(this.tclUtilityToolStripMenuItem_Click);
			// 
			// remoteUnitsToolStripMenuItem
			// 
			this.remoteUnitsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.selectRemoteUnitToolStripMenuItem,
			this.remoteBatchesToolStripMenuItem,
			this.remoteCardDatabaseToolStripMenuItem,
			this.remoteUsageLogToolStripMenuItem});
			this.remoteUnitsToolStripMenuItem.Name = "remoteUnitsToolStripMenuItem";
			this.remoteUnitsToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
			this.remoteUnitsToolStripMenuItem.Text = "&Remote Units";
			// 
			// selectRemoteUnitToolStripMenuItem
			// 
			this.selectRemoteUnitToolStripMenuItem.Name = "selectRemoteUnitToolStripMenuItem";
			this.selectRemoteUnitToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.selectRemoteUnitToolStripMenuItem.Text = "&Select Unit...";
			this.selectRemoteUnitToolStripMenuItem.Click += new System.EventHandler(this.selectRemoteUnitToolStripMenuItem_Click);
			// 
			// remoteBatchesToolStripMenuItem
			// 
			this.remoteBatchesToolStripMenuItem.Enabled = false;
			this.remoteBatchesToolStripMenuItem.Name = "remoteBatchesToolStripMenuItem";
			this.remoteBatchesToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.remoteBatchesToolStripMenuItem.Text = "&Batches...";
			this.remoteBatchesToolStripMenuItem.Click += new System.EventHandler(this.remoteBatchesToolStripMenuItem_Click);
			// 
			// remoteCardDatabaseToolStripMenuItem
			// 
			this.remoteCardDatabaseToolStripMenuItem.Enabled = false;
			this.remoteCardDatabaseToolStripMenuItem.Name = "remoteCardDatabaseToolStripMenuItem";
			this.remoteCardDatabaseToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.remoteCardDatabaseToolStripMenuItem.Text = "&Card Database...";
			this.remoteCardDatabaseToolStripMenuItem.Click += new System.EventHandler(this.remoteCardDatabaseToolStripMenuItem_Click);
			// 
			// remoteUsageLogToolStripMenuItem
			// 
			this.remoteUsageLogToolStripMenuItem.Enabled = false;
			this.remoteUsageLogToolStripMenuItem.Name = "remoteUsageLogToolStripMenuItem";
			this.remoteUsageLogToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.remoteUsageLogToolStripMenuItem.Text = "&Usage Log...";
			this.remoteUsageLogToolStripMenuItem.Click += new System.EventHandler(this.remoteUsageLogToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.enterAuthorisationCodeToolStripMenuItem,
			this.packageLibraryToolStripMenuItem,
			this.checkForUpdatesToolStripMenuItem,
			this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// scenarioToolStripMenuItem
			// 
			this.scenarioToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.loadScenarioToolStripMenuItem,
			this.editScenarioToolStripMenuItem,
			this.newScenarioToolStripMenuItem,
			this.importV2ProfileToolStripMenuItem,
			this.exportScenarioToolStripMenuItem,
			this.importScenarioToolStripMenuItem,
			this.backupScenariosToolStripMenuItem,
			this.restoreScenariosToolStripMenuItem,
			this.scenarioHistoryToolStripMenuItem});
			this.scenarioToolStripMenuItem.Name = "scenarioToolStripMenuItem";
			this.scenarioToolStripMenuItem.Text = "&Scenario";
			// 
			// loadScenarioToolStripMenuItem
			// 
			this.loadScenarioToolStripMenuItem.Name = "loadScenarioToolStripMenuItem";
			this.loadScenarioToolStripMenuItem.Text = "&Load Scenario...";
			this.loadScenarioToolStripMenuItem.Click += new System.EventHandler(this.loadScenarioToolStripMenuItem_Click);
			// 
			// editScenarioToolStripMenuItem
			// 
			this.editScenarioToolStripMenuItem.Name = "editScenarioToolStripMenuItem";
			this.editScenarioToolStripMenuItem.Text = "&View/Edit Current Scenario...";
			this.editScenarioToolStripMenuItem.Click += new System.EventHandler(this.editScenarioToolStripMenuItem_Click);
			// 
			// newScenarioToolStripMenuItem
			// 
			this.newScenarioToolStripMenuItem.Name = "newScenarioToolStripMenuItem";
			this.newScenarioToolStripMenuItem.Text = "&New Scenario...";
			this.newScenarioToolStripMenuItem.Click += new System.EventHandler(this.newScenarioToolStripMenuItem_Click);
			// 
			// importV2ProfileToolStripMenuItem
			// 
			this.importV2ProfileToolStripMenuItem.Name = "importV2ProfileToolStripMenuItem";
			this.importV2ProfileToolStripMenuItem.Text = "Import Version &2 Profile...";
			this.importV2ProfileToolStripMenuItem.Click += new System.EventHandler(this.importV2ProfileToolStripMenuItem_Click);
			// 
			// exportScenarioToolStripMenuItem
			// 
			this.exportScenarioToolStripMenuItem.Name = "exportScenarioToolStripMenuItem";
			this.exportScenarioToolStripMenuItem.Text = "&Export Scenario...";
			this.exportScenarioToolStripMenuItem.Click += new System.EventHandler(this.exportScenarioToolStripMenuItem_Click);
			// 
			// importScenarioToolStripMenuItem
			// 
			this.importScenarioToolStripMenuItem.Name = "importScenarioToolStripMenuItem";
			this.importScenarioToolStripMenuItem.Text = "&Import Scenario...";
			this.importScenarioToolStripMenuItem.Click += new System.EventHandler(this.importScenarioToolStripMenuItem_Click);
			// 
			// backupScenariosToolStripMenuItem
			// 
			this.backupScenariosToolStripMenuItem.Name = "backupScenariosToolStripMenuItem";
			this.backupScenariosToolStripMenuItem.Text = "&Backup Scenarios...";
			this.backupScenariosToolStripMenuItem.Click += new System.EventHandler(this.backupScenariosToolStripMenuItem_Click);
			// 
			// restoreScenariosToolStripMenuItem
			// 
			this.restoreScenariosToolStripMenuItem.Name = "restoreScenariosToolStripMenuItem";
			this.restoreScenariosToolStripMenuItem.Text = "&Restore Scenarios...";
			this.restoreScenariosToolStripMenuItem.Click += new System.EventHandler(this.restoreScenariosToolStripMenuItem_Click);
			// 
			// scenarioHistoryToolStripMenuItem
			// 
			this.scenarioHistoryToolStripMenuItem.Name = "scenarioHistoryToolStripMenuItem";
			this.scenarioHistoryToolStripMenuItem.Text = "Scenario &History...";
			this.scenarioHistoryToolStripMenuItem.Click += new System.EventHandler(this.scenarioHistoryToolStripMenuItem_Click);
			// 
			// batchToolStripMenuItem
			// 
			this.batchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.batchManagerToolStripMenuItem,
			this.closeBatchToolStripMenuItem,
			this.exportBatchCertificateToolStripMenuItem});
			this.batchToolStripMenuItem.Name = "batchToolStripMenuItem";
			this.batchToolStripMenuItem.Text = "&Batch";
			// 
			// batchManagerToolStripMenuItem
			// 
			this.batchManagerToolStripMenuItem.Name = "batchManagerToolStripMenuItem";
			this.batchManagerToolStripMenuItem.Text = "Batch &Management...";
			this.batchManagerToolStripMenuItem.Click += new System.EventHandler(this.batchManagerToolStripMenuItem_Click);
			// 
			// closeBatchToolStripMenuItem
			// 
			this.closeBatchToolStripMenuItem.Name = "closeBatchToolStripMenuItem";
			this.closeBatchToolStripMenuItem.Text = "&Close Batch";
			this.closeBatchToolStripMenuItem.Click += new System.EventHandler(this.closeBatchToolStripMenuItem_Click);
			// 
			// exportBatchCertificateToolStripMenuItem
			// 
			this.exportBatchCertificateToolStripMenuItem.Name = "exportBatchCertificateToolStripMenuItem";
			this.exportBatchCertificateToolStripMenuItem.Text = "&Export Batch Certificate...";
			this.exportBatchCertificateToolStripMenuItem.Click += new System.EventHandler(this.exportBatchCertificateToolStripMenuItem_Click);
			// 
			// cardDatabaseToolStripMenuItem
			// 
			this.cardDatabaseToolStripMenuItem.Name = "cardDatabaseToolStripMenuItem";
			this.cardDatabaseToolStripMenuItem.Text = "&Card Database...";
			this.cardDatabaseToolStripMenuItem.Click += new System.EventHandler(this.cardDatabaseToolStripMenuItem_Click);
			// 
			// readerSetupToolStripMenuItem
			// 
			this.readerSetupToolStripMenuItem.Name = "readerSetupToolStripMenuItem";
			this.readerSetupToolStripMenuItem.Text = "&Reader Setup...";
			this.readerSetupToolStripMenuItem.Click += new System.EventHandler(this.readerSetupToolStripMenuItem_Click);
			// 
			// enterAuthorisationCodeToolStripMenuItem
			// 
			this.enterAuthorisationCodeToolStripMenuItem.Name = "enterAuthorisationCodeToolStripMenuItem";
			this.enterAuthorisationCodeToolStripMenuItem.Text = "Enter &Authorisation Code...";
			this.enterAuthorisationCodeToolStripMenuItem.Click += new System.EventHandler(this.enterAuthorisationCodeToolStripMenuItem_Click);
			// 
			// packageLibraryToolStripMenuItem
			// 
			this.packageLibraryToolStripMenuItem.Name = "packageLibraryToolStripMenuItem";
			this.packageLibraryToolStripMenuItem.Text = "&Package Library...";
			this.packageLibraryToolStripMenuItem.Click += new System.EventHandler(this.packageLibraryToolStripMenuItem_Click);
			// 
			// checkForUpdatesToolStripMenuItem
			// 
			this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
			this.checkForUpdatesToolStripMenuItem.Text = "Check for &Updates...";
			this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Text = "&About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// cpvImageFilesToolStripMenuItem
			// 
			this.cpvImageFilesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.importCardImageFileToolStripMenuItem,
			this.enterICSToolStripMenuItem,
			this.runCPVTestsToolStripMenuItem,
			this.exportCardImageFileToolStripMenuItem});
			this.cpvImageFilesToolStripMenuItem.Name = "cpvImageFilesToolStripMenuItem";
			this.cpvImageFilesToolStripMenuItem.Text = "&CPV Image Files";
			this.cpvImageFilesToolStripMenuItem.DropDownOpening += new System.EventHandler(this.cpvImageFilesToolStripMenuItem_DropDownOpening);
			// 
			// importCardImageFileToolStripMenuItem
			// 
			this.importCardImageFileToolStripMenuItem.Name = "importCardImageFileToolStripMenuItem";
			this.importCardImageFileToolStripMenuItem.Text = "&Import Card Image File...";
			this.importCardImageFileToolStripMenuItem.Click += new System.EventHandler(this.importCardImageFileToolStripMenuItem_Click);
			// 
			// enterICSToolStripMenuItem
			// 
			this.enterICSToolStripMenuItem.Name = "enterICSToolStripMenuItem";
			this.enterICSToolStripMenuItem.Text = "&Enter ICS...";
			this.enterICSToolStripMenuItem.Click += new System.EventHandler(this.enterICSToolStripMenuItem_Click);
			// 
			// runCPVTestsToolStripMenuItem
			// 
			this.runCPVTestsToolStripMenuItem.Name = "runCPVTestsToolStripMenuItem";
			this.runCPVTestsToolStripMenuItem.Text = "&Generate and Run CPV Tests";
			this.runCPVTestsToolStripMenuItem.Click += new System.EventHandler(this.runCPVTestsToolStripMenuItem_Click);
			// 
			// exportCardImageFileToolStripMenuItem
			// 
			this.exportCardImageFileToolStripMenuItem.Name = "exportCardImageFileToolStripMenuItem";
			this.exportCardImageFileToolStripMenuItem.Text = "E&xport Card Image File...";
			this.exportCardImageFileToolStripMenuItem.Click += new System.EventHandler(this.exportCardImageFileToolStripMenuItem_Click);
			// 
			// usersToolStripMenuItem
			// 
			this.usersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.logOnToolStripMenuItem,
			this.logOffToolStripMenuItem,
			this.userControlToolStripMenuItem,
			this.permissionsToolStripMenuItem,
			this.exportUsersToolStripMenuItem,
			this.usageLogToolStripMenuItem,
			this.exportUsageLogToolStripMenuItem});
			this.usersToolStripMenuItem.Name = "usersToolStripMenuItem";
			this.usersToolStripMenuItem.Text = "&Users";
			// 
			// logOnToolStripMenuItem
			// 
			this.logOnToolStripMenuItem.Name = "logOnToolStripMenuItem";
			this.logOnToolStripMenuItem.Text = "Log &On...";
			this.logOnToolStripMenuItem.Click += new System.EventHandler(this.menuLogOn_Click);
			// 
			// logOffToolStripMenuItem
			// 
			this.logOffToolStripMenuItem.Name = "logOffToolStripMenuItem";
			this.logOffToolStripMenuItem.Text = "Log O&ff";
			this.logOffToolStripMenuItem.Click += new System.EventHandler(this.menuLogOff_Click);
			// 
			// userControlToolStripMenuItem
			// 
			this.userControlToolStripMenuItem.Name = "userControlToolStripMenuItem";
			this.userControlToolStripMenuItem.Text = "&User Control...";
			this.userControlToolStripMenuItem.Click += new System.EventHandler(this.menuUserControl_Click);
			// 
			// permissionsToolStripMenuItem
			// 
			this.permissionsToolStripMenuItem.Name = "permissionsToolStripMenuItem";
			this.permissionsToolStripMenuItem.Text = "&Permissions...";
			this.permissionsToolStripMenuItem.Click += new System.EventHandler(this.menuPermissions_Click);
			// 
			// exportUsersToolStripMenuItem
			// 
			this.exportUsersToolStripMenuItem.Name = "exportUsersToolStripMenuItem";
			this.exportUsersToolStripMenuItem.Text = "&Export Enrolled Users...";
			this.exportUsersToolStripMenuItem.Click += new System.EventHandler(this.menuExportUsers_Click);
			// 
			// usageLogToolStripMenuItem
			// 
			this.usageLogToolStripMenuItem.Name = "usageLogToolStripMenuItem";
			this.usageLogToolStripMenuItem.Text = "Usage &Log...";
			this.usageLogToolStripMenuItem.Click += new System.EventHandler(this.menuUsageLog_Click);
			// 
			// exportUsageLogToolStripMenuItem
			// 
			this.exportUsageLogToolStripMenuItem.Name = "exportUsageLogToolStripMenuItem";
			this.exportUsageLogToolStripMenuItem.Text = "E&xport Usage Log...";
			this.exportUsageLogToolStripMenuItem.Click += new System.EventHandler(this.menuExportUsageLog_Click);
			// 
			// saveCardToolStripMenuItem
			// 
			this.saveCardToolStripMenuItem.Name = "saveCardToolStripMenuItem";
			this.saveCardToolStripMenuItem.Text = "&Save Card to Database...";
			this.saveCardToolStripMenuItem.Click += new System.EventHandler(this.saveCardToolStripMenuItem_Click);
			// 
			// backupCardsToolStripMenuItem
			// 
			this.backupCardsToolStripMenuItem.Name = "backupCardsToolStripMenuItem";
			this.backupCardsToolStripMenuItem.Text = "&Backup Cards and Batches...";
			this.backupCardsToolStripMenuItem.Click += new System.EventHandler(this.backupCardsToolStripMenuItem_Click);
			// 
			// restoreCardsToolStripMenuItem
			// 
			this.restoreCardsToolStripMenuItem.Name = "restoreCardsToolStripMenuItem";
			this.restoreCardsToolStripMenuItem.Text = "&Restore Cards and Batches...";
			this.restoreCardsToolStripMenuItem.Click += new System.EventHandler(this.restoreCardsToolStripMenuItem_Click);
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
			this.panelCard.Controls.Add(this.pictureBoxReader1);
			this.panelCard.Controls.Add(this.pictureBoxReader2);
			this.panelCard.Controls.Add(this.buttonGo);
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
			// pictureBoxReader1
			// 
			this.pictureBoxReader1.Location = new System.Drawing.Point(5, 285);
			this.pictureBoxReader1.Name = "pictureBoxReader1";
			this.pictureBoxReader1.Size = new System.Drawing.Size(150, 100);
			this.pictureBoxReader1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxReader1.TabIndex = 3;
			this.pictureBoxReader1.TabStop = false;
			// 
			// pictureBoxReader2
			// 
			this.pictureBoxReader2.Location = new System.Drawing.Point(165, 285);
			this.pictureBoxReader2.Name = "pictureBoxReader2";
			this.pictureBoxReader2.Size = new System.Drawing.Size(150, 100);
			this.pictureBoxReader2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxReader2.TabIndex = 4;
			this.pictureBoxReader2.TabStop = false;
			// 
			// buttonGo
			// 
			this.buttonGo.Location = new System.Drawing.Point(5, 395);
			this.buttonGo.Name = "buttonGo";
			this.buttonGo.Size = new System.Drawing.Size(310, 40);
			this.buttonGo.TabIndex = 5;
			this.buttonGo.Text = "Go";
			this.buttonGo.Visible = false;
			this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
			// 
			// timerPoll
			// 
			this.timerPoll.Interval = 250;
			this.timerPoll.Tick += new System.EventHandler(this.timerPoll_Tick);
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
			this.webBrowserReport.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowserReport_Navigating);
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
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panelCard.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxCard)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader2)).EndInit();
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
		private System.Windows.Forms.ToolStripMenuItem scenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadScenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editScenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newScenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importV2ProfileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportScenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importScenarioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem backupScenariosToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem restoreScenariosToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scenarioHistoryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem batchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem batchManagerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeBatchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportBatchCertificateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cardDatabaseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem readerSetupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem enterAuthorisationCodeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem packageLibraryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem programSettingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem publicKeysToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importPublicKeyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editPublicKeyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem listPublicKeysToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mergePublicKeysToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem savePublicKeysToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem desKeySetsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem specLibraryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem tclUtilityToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem remoteUnitsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectRemoteUnitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem remoteBatchesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem remoteCardDatabaseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem remoteUsageLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cpvImageFilesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importCardImageFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem enterICSToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem runCPVTestsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportCardImageFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem usersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem logOnToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem logOffToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem userControlToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem permissionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportUsersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem usageLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportUsageLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveCardToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem backupCardsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem restoreCardsToolStripMenuItem;
		private System.Windows.Forms.RichTextBox richTextBoxBanner;
		private System.Windows.Forms.Panel panelCard;
		private System.Windows.Forms.PictureBox pictureBoxCard;
		public System.Windows.Forms.Label labelBatchInfo;
		private System.Windows.Forms.ProgressBar progressBarTest;
		// The pictures of reader 1 and reader 2 (promptImageList1 / 2)
		public System.Windows.Forms.PictureBox pictureBoxReader1;
		public System.Windows.Forms.PictureBox pictureBoxReader2;
		private System.Windows.Forms.Button buttonGo;
		private System.Windows.Forms.Timer timerPoll;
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
