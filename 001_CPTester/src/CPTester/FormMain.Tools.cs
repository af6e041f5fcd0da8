using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// The main window's Tools entries: program settings, EMV CA public keys, DES key sets, the
	/// specification library, the Tcl utility and the remote units of the management console.
	/// Each entry runs only when the user's grade allows it; the Tcl utility and the remote units
	/// are shown only where the licence has CE_CAT and CE_MANAGER.
	/// </summary>
	public partial class FormMain
	{
		private void toolsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			tclUtilityToolStripMenuItem.Visible = Permissions.Authorised("CE_CAT") != 0;
			remoteUnitsToolStripMenuItem.Visible = Permissions.Authorised("CE_MANAGER") != 0;
		}

		private void programSettingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_EDIT_PROGRAM_SETTINGS))
			{
				new FormProgSettings().ShowDialog();
			}
		}

		private void importPublicKeyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS))
			{
				new FormPubkeyImport().ShowDialog();
			}
		}

		/// <summary>
		/// Opens the chosen key of the list for editing; its lines are "RID Index XX ...".
		/// </summary>
		private void editPublicKeyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS))
			{
				ListBox keys = new ListBox();
				crypt.pubKeys.LoadListBox(keys);
				string[] items = new string[keys.Items.Count];
				keys.Items.CopyTo(items, 0);
				FormListSelect list = new FormListSelect(publicKeysToolStripMenuItem.Text.Replace("&", ""), items, items, 0);
				if (list.ShowDialog() == DialogResult.OK && list.GetSelectedIndex() >= 0)
				{
					string[] key = items[list.GetSelectedIndex()].Split(' ');
					new FormPubkeyImport(TclInterpreter.Hex2Binary(key[0]), Convert.ToInt32(key[2], 16)).ShowDialog();
				}
			}
		}

		private void listPublicKeysToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowToolText(lang.GetMessage(332), crypt.pubKeys.ListKeys());
		}

		/// <summary>
		/// Adds the keys of an XML, INI or .sep file and saves the key file when any came in, as
		/// the Tcl MergePublicKeys does.
		/// </summary>
		private void mergePublicKeysToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS) && !Refused(Permissions.Perms.ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS))
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Filter = "Public Key Files(*.xml;*.ini;*.sep)|*.xml;*.ini;*.sep|All Files(*.*)|*.*";
				if (ofd.ShowDialog() == DialogResult.OK && crypt.pubKeys.Merge(ofd.FileName) > 0)
				{
					crypt.SavePublicKeys(m_sKeyPath);
				}
			}
		}

		private void savePublicKeysToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS))
			{
				crypt.SavePublicKeys(m_sKeyPath);
			}
		}

		private void desKeySetsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new FormDesKeySet().ShowDialog();
		}

		private void specLibraryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new FormSpecListEditor().ShowDialog();
		}

		// Non-modal; the utility clears tclUtil when it closes.
		private void tclUtilityToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_TCL_UTILITY))
			{
				if (tclUtil == null)
				{
					tclUtil = new TclUtil();
				}
				tclUtil.Show();
				tclUtil.Activate();
			}
		}

		/// <summary>
		/// Picks a unit of RemoteInstallations.xml (&lt;Unit name&gt;&lt;App/&gt;&lt;MelveRel/&gt;); the remote entries
		/// then read that unit's folders. Cancel goes back to this unit.
		/// </summary>
		private void selectRemoteUnitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_MANAGEMENT_CONSOLE))
			{
				string title = remoteUnitsToolStripMenuItem.Text.Replace("&", "");
				currentRemoteUnit = new RemoteDataView(this, Path.Combine(m_sAppPath, "RemoteInstallations.xml"));
				XmlNodeList units = currentRemoteUnit.xmlDoc.GetElementsByTagName("Unit");
				string[] names = new string[units.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = units[i].Attributes["name"].Value;
				FormListSelect list = new FormListSelect(title, names, names, 0);
				if (list.ShowDialog() == DialogResult.OK && list.GetSelectedIndex() >= 0 && !currentRemoteUnit.Select(names[list.GetSelectedIndex()]))
				{
					MessageBox.Show(lang.GetMessage(279) + " \"" + names[list.GetSelectedIndex()] + "\"", title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				remoteBatchesToolStripMenuItem.Enabled = remoteCardDatabaseToolStripMenuItem.Enabled = remoteUsageLogToolStripMenuItem.Enabled = currentRemoteUnit.active;
			}
		}

		// The remote cards; from there the remote unit's unmasked log can be read.
		private void remoteCardDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new FormCardDatabase(this, "", currentRemoteUnit.m_sCardsPath).ShowDialog();
		}

		private void remoteUsageLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string logFile = CEventLog.SelectLogFile(currentRemoteUnit.m_sLogPath);
			if (logFile != null)
			{
				CEventLog remoteLog = new CEventLog(currentRemoteUnit.m_sLogPath);
				ShowToolText(lang.GetMessage(280), remoteLog.WriteTextLog(CEventLog.DateFromFilePath(logFile), currentRemoteUnit.remoteGenset));
			}
		}

		private void ShowToolText(string title, string text)
		{
			string file = Path.Combine(Path.GetTempPath(), "cpt_tooltext.txt");
			File.WriteAllText(file, text);
			FormTextViewer viewer = new FormTextViewer(title, lang.GetMessage(88), null, null, false, 0, null);
			viewer.LoadText(new FileInfo(file));
			viewer.ShowDialog();
		}
	}
}
