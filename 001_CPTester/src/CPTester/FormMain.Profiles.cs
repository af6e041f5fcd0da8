using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace CPTester
{
	/// <summary>
	/// The main window's scenario entries: load, view or edit, new, version 2 import, one-file
	/// export and import, backup and restore of the scenario folders, and the scenario's history.
	/// Each entry runs only when the user's grade allows it.
	/// </summary>
	public partial class FormMain
	{
		private void loadScenarioToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PROFILE_LOAD))
			{
				ProfileLoader loader = new ProfileLoader(".xrm", "Load Scenario", null);
				if (loader.ShowDialog() == DialogResult.OK)
				{
					SelectScenario(loader.GetSelectedFile());
				}
			}
		}

		/// <summary>
		/// The scenario becomes the current one: shown, kept in genset for the next start, and
		/// recorded in its history and the usage log.
		/// </summary>
		private void SelectScenario(string path)
		{
			currentProfile = path;
			mGenSetAccess.SetDefaultProfile(currentProfile, true);
			peventLog.LogEvent(ProfileEventLog.EventCode.ev_selected, ProfileDefinition.GetProfileNameFromPath(currentProfile), "");
			eventLog.LogEvent(CEventLog.EventCode.ev_profile_loaded, ProfileDefinition.GetProfileNameFromPath(currentProfile));
			ShowScenario();
		}

		/// <summary>
		/// Opens the current scenario for editing, or only to view it without the edit permission.
		/// Saved under a new name, that scenario becomes the current one.
		/// </summary>
		private void editScenarioToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool edit = userlogin.Allowed(Permissions.Perms.ALLOW_EDIT_CURRENT_PROFILE);
			if (!string.IsNullOrEmpty(currentProfile) && (edit || !Refused(Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE)))
			{
				FormProfileEditor editor = new FormProfileEditor(currentProfile, edit);
				if (editor.ShowDialog() == DialogResult.OK && editor.GetProfilePath() != currentProfile)
				{
					SelectScenario(editor.GetProfilePath());
				}
			}
		}

		/// <summary>
		/// A new scenario, once saved, becomes the current one.
		/// </summary>
		private void newScenarioToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_CREATE_NEW_PROFILE))
			{
				FormProfileEditor editor = new FormProfileEditor(null, true);
				if (editor.ShowDialog() == DialogResult.OK)
				{
					SelectScenario(editor.GetProfilePath());
				}
			}
		}

		private void importV2ProfileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Import a Version 2 Profile";
			if (!Refused(Permissions.Perms.ALLOW_IMPORT_PROFILE) && ofd.ShowDialog() == DialogResult.OK)
			{
				string name = ImportV2Profile(ofd.FileName);
				if (name.Length > 0)
				{
					MessageBox.Show("Imported as scenario \"" + name + "\"", ofd.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Converts the profile with scripts\v2ImportProfile.tcl into Profiles, Terminals and
		/// Analysers "V2 Imports"; gives the new scenario's name, empty on failure.
		/// </summary>
		public string ImportV2Profile(string path)
		{
			return new Profilev2Import().ProfileConverter(path);
		}

		private void exportScenarioToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Scenario export (*.xml)|*.xml";
			sfd.FileName = ProfileDefinition.ConvertNameToFile(ProfileDefinition.GetProfileNameFromPath(currentProfile ?? "")) + ".xml";
			if (!Refused(Permissions.Perms.ALLOW_EXPORT_PROFILE) && !string.IsNullOrEmpty(currentProfile) && sfd.ShowDialog() == DialogResult.OK)
			{
				ExportScenario(sfd.FileName);
			}
		}

		/// <summary>
		/// Writes the current scenario and its stages as one file.
		/// </summary>
		public void ExportScenario(string path)
		{
			new ProfileDefinition(currentProfile).Export(path);
		}

		private void importScenarioToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Scenario export (*.xml)|*.xml|All Files (*.*)|*.*";
			ofd.InitialDirectory = mGenSetAccess.GetConfigString("GENERAL", "p_import", "");
			if (!Refused(Permissions.Perms.ALLOW_IMPORT_PROFILE) && ofd.ShowDialog() == DialogResult.OK)
			{
				string path = ImportScenario(ofd.FileName);
				MessageBox.Show("Imported as scenario \"" + ProfileDefinition.GetProfileNameFromPath(path) + "\"", "Scenario Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Reads a one-file export (cpt_profile_export: the profile, then its stages in order).
		/// The stages are written beside a temporary profile, which resolves them there, then
		/// copied into the importedProfileFolder of Terminals and Analysers; the scenario is saved
		/// in Profiles\importedProfileFolder. Gives the new scenario's path.
		/// </summary>
		public string ImportScenario(string path)
		{
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(path);
			string name = xdoc.DocumentElement.GetAttribute("name");
			XmlNode profileNode = xdoc.DocumentElement.SelectSingleNode("cpt_profile");
			XmlNodeList stages = xdoc.DocumentElement.SelectNodes("cpt_test_stage");

			string tempFolder = Path.Combine(Path.GetTempPath(), "CPTImport");
			Directory.CreateDirectory(tempFolder);
			tempProfileLocation = tempFolder + "\\" + ProfileDefinition.ConvertNameToFile(name) + ".xrm";
			ProfileDefinition profile = new ProfileDefinition();
			profile.Load(profileNode, name, true);

			string root = mGenSetAccess.GetDefaultProfileDirectory();
			for (int i = 0; i < profile.sequence.Count && i < stages.Count; i++)
			{
				string stage = (string)profile.sequence[i];
				File.WriteAllText(stage, "<?xml version=\"1.0\" ?>\r\n" + stages[i].OuterXml);
				string dest = root + (Path.GetExtension(stage) == ".xrt" ? "\\Terminals\\" : "\\Analysers\\") + importedProfileFolder;
				Directory.CreateDirectory(dest);
				dest += "\\" + Path.GetFileName(stage);
				File.Copy(stage, dest, true);
				profile.sequence[i] = dest;
			}

			string profilePath = root + "\\Profiles\\" + importedProfileFolder;
			Directory.CreateDirectory(profilePath);
			profilePath += "\\" + ProfileDefinition.ConvertNameToFile(name) + ".xrm";
			profile.Save(profilePath);
			peventLog.LogEvent(ProfileEventLog.EventCode.ev_created, ProfileDefinition.GetProfileNameFromPath(profilePath), "Imported from " + path);
			return profilePath;
		}

		private void backupScenariosToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Scenario backup (*.zip)|*.zip";
			sfd.FileName = "Scenarios " + DateTime.Now.ToString("yyyy-MM-dd") + ".zip";
			if (!Refused(Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_BACKUP_PROFILES) && sfd.ShowDialog() == DialogResult.OK)
			{
				BackupScenarios(sfd.FileName);
			}
		}

		/// <summary>
		/// Zips the scenario root (Profiles, Terminals, Analysers and their subfolders).
		/// </summary>
		public void BackupScenarios(string zipPath)
		{
			new FastZip().CreateZip(zipPath, new DirectoryInfo(mGenSetAccess.GetDefaultProfileDirectory()).FullName, true, null);
		}

		private void restoreScenariosToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Scenario backup (*.zip)|*.zip";
			if (!Refused(Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_RESTORE_BACKUP) && ofd.ShowDialog() == DialogResult.OK
				&& MessageBox.Show("Scenarios and stages in the backup replace those of the same name.\r\nContinue ?", "Restore Scenarios", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				RestoreScenarios(ofd.FileName);
			}
		}

		/// <summary>
		/// Unzips a backup over the scenario root: files in it are brought back or replaced, others
		/// stay.
		/// </summary>
		public void RestoreScenarios(string zipPath)
		{
			new FastZip().ExtractZip(zipPath, new DirectoryInfo(mGenSetAccess.GetDefaultProfileDirectory()).FullName, null);
		}

		private void scenarioHistoryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(currentProfile))
			{
				string name = ProfileDefinition.GetProfileNameFromPath(currentProfile);
				MessageBox.Show(peventLog.GetLogForProfile(name), "Scenario History: " + name, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
	}
}
