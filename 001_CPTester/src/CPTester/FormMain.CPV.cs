using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	public partial class FormMain
	{
		// Makes pvtUtility from the CPV tables (NortaVex unless tableSource names a folder) if not yet made and,
		// with showDialog, has the ICS entered (preChoice names the application) and the CPV tests written for it.
		// True when the tables are loaded and, with showDialog, the ICS given.
		public static bool LoadPVTUtility(bool showDialog, string tableSource, string preChoice)
		{
			if (pvtUtility == null)
			{
				PVT_Utility loaded = new PVT_Utility(tableSource ?? m_sAppPath + "\\NortaVex\\");
				if (!loaded.bTablesLoaded)
					return false;
				pvtUtility = loaded;
			}
			return !showDialog || pvtUtility.WrTestsFile_User(preChoice) == 0;
		}

		// The GPR ICS dialog for location; confirming it writes its choices to the Tcl variables
		public static bool GetGPRICS(string location)
		{
			return new GPR_ICS(location, tcl).ShowDialog() == DialogResult.OK;
		}

		// Imports a card image and runs the CPV tests of each application in it (results go to CPV_Results)
		public void ImportCPVImage(string fileName)
		{
			if (engineeringLog.BadSignature(fileName) && MessageBox.Show(fileName + "\r\nhas no valid signature.\r\nImport it all the same?", "Card Image Import", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				return;
			if (!LoadPVTUtility(false, null, null) || !engineeringLog.OpenMCImageFile(fileName))
				return;
			CPVImportFileName = fileName;
			pvtUtility.importingFile = true;
			pvtUtility.currentImageFileName = Path.GetFileName(fileName);
			pvtUtility.contactStdProfile.Clear();
			while (engineeringLog.ImportMCImageApplication(false) != 0)
			{
				tcl.RunScript(m_sTclPath + "\\MCImport.tcl");
				tcl.RunScript(m_sTclPath + "\\CPV_Tests.tcl");
			}
			CPVImportFileName = string.Empty;
		}

		private void cpvImageFilesToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			foreach (ToolStripItem item in cpvImageFilesToolStripMenuItem.DropDownItems)
				item.Enabled = userlogin == null || userlogin.Allowed(Permissions.Perms.ALLOW_CPV_FILES);
			exportCardImageFileToolStripMenuItem.Enabled &= engineeringLog.CPVDataAvailable();
		}

		private void importCardImageFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Import Card Image File";
			dlg.Filter = "Card Image Files(*.xml)|*.xml|All Files(*.*)|*.*";
			if (dlg.ShowDialog() == DialogResult.OK)
				ImportCPVImage(dlg.FileName);
		}

		// The ICS entered writes the CPV tests for it (scripts\CPV_Tests.tcl)
		private void enterICSToolStripMenuItem_Click(object sender, EventArgs e)
		{
			LoadPVTUtility(true, null, null);
		}

		// Writes the CPV tests for the ICS entered and runs them on the tags of the card tested last
		private void runCPVTestsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (LoadPVTUtility(true, null, null))
				tcl.RunScript(m_sTclPath + "\\CPV_Tests.tcl");
		}

		// Exports the card tested last as a signed MasterCard image or as a card image
		private void exportCardImageFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Title = "Export Card Image File";
			dlg.Filter = "MasterCard Image Files(*.xml)|*.xml|Card Image Files(*.xml)|*.xml";
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			if (dlg.FilterIndex == 1)
				engineeringLog.ExportMCImageFile(dlg.FileName);
			else
				engineeringLog.ExportBFImageFile(dlg.FileName);
		}
	}
}
