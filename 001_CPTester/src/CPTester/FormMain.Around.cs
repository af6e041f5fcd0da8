using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// What surrounds a test run on the main window: find in the result tabs, the exports, replay
	/// of a recorded test and recall of saved results, the last card file and auto-save, the
	/// shortcut buttons, automatic scenario selection, the extra page a script shows, help and the
	/// inactivity timer.
	/// </summary>
	public partial class FormMain
	{
		private FormFind formFind;
		// The control the shortcut menu was opened on: a button, or a tab for a new button
		private Control shortcutTarget;
		// The last user activity the screen was cleared after, and the user logged off after
		private DateTime clearedActivity, loggedOffActivity;

		// The file the user names in a save dialog, "" when cancelled or not allowed
		private static string AskSaveFile(bool allowed, string filter, string folder)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = filter;
			sfd.InitialDirectory = folder;
			return allowed && sfd.ShowDialog() == DialogResult.OK ? sfd.FileName : "";
		}

		#region Find

		/// <summary>
		/// The find dialog searches the result tab in front; Cancel only hides it, so it keeps its
		/// place in each tab until it is closed.
		/// </summary>
		private void findToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (formFind == null)
			{
				formFind = new FormFind(this);
				formFind.Owner = this;
			}
			formFind.Show();
			formFind.Activate();
		}

		public void SearchDisposed()
		{
			formFind = null;
		}

		#endregion

		#region Extra page

		/// <summary>
		/// The page a script shows with ShowDataPage, on the extra tab under its title and at the
		/// bookmark when one is given; Find searches it through extraFinder.
		/// </summary>
		public void ShowExtraTab(string title, string filename, string bookmark)
		{
			tabPageExtra.Text = title;
			extraFinder = new HTML_Search(filename);
			webBrowserExtra.Navigate(bookmark.Length > 0 ? filename + "#" + bookmark : filename);
			tabControl1.SelectedTab = tabPageExtra;
		}

		public WebBrowser GetExtraBrowser()
		{
			return webBrowserExtra;
		}

		/// <summary>
		/// A script's entry in File > Export: its Tcl script runs with the file the user names (of
		/// the filter given) as the last argument. The same entry added again is replaced.
		/// </summary>
		public void AddExportMenu(string menu, string script, string filter)
		{
			if (!exportToolStripMenuItem.DropDownItems.ContainsKey(menu))
			{
				exportToolStripMenuItem.DropDownItems.Add(new ToolStripMenuItem(menu, null, exportScriptToolStripMenuItem_Click, menu));
			}
			exportToolStripMenuItem.DropDownItems[menu].Tag = new string[] { script, filter };
		}

		private void exportScriptToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string[] export = (string[])((ToolStripItem)sender).Tag;
			string path = AskSaveFile(true, export[1], "");
			if (path.Length > 0)
			{
				tcl.Command(export[0] + " {" + path + "}");
			}
		}

		#endregion

		#region Exports

		private void exportEngLogHtmlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG), "HTML (*.html)|*.html", "");
			if (path.Length > 0)
			{
				engineeringLog.ExportFile(path);
			}
		}

		private void exportEngLogTextToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG), "Text (*.txt)|*.txt", "");
			if (path.Length > 0)
			{
				engineeringLog.ExportText(path);
			}
		}

		private void exportCardTestDataToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_EXPORT_CARD_TEST_DATA), "Card test data (*.xml)|*.xml", mGenSetAccess.GetExportCardTestDataPath());
			if (path.Length > 0)
			{
				mGenSetAccess.SetExportCardTestDataPath(path, true);
				ExportCardTestData(path);
			}
		}

		/// <summary>
		/// The last test's card data, as a &lt;cardtest&gt; recording signed as saved cards are;
		/// File > Replay runs it again.
		/// </summary>
		public void ExportCardTestData(string path)
		{
			string temp = m_sLogPath + "\\ExportTemp.xml";
			engineeringLog.ExportXML(temp);
			engineeringLog.AddSignature(temp, path, false);
		}

		private void exportDetailedResultsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_EXPORT_DETAILED_RESULTS_TREE), "Detailed results (*.xml)|*.xml", "");
			if (path.Length > 0)
			{
				ExportDetailedResults(path);
			}
		}

		/// <summary>
		/// The results tree and the report data of the last test, as &lt;results&gt;&lt;tree&gt;
		/// (nested &lt;node id image text&gt;) and &lt;report&gt;.
		/// </summary>
		public void ExportDetailedResults(string path)
		{
			StreamWriter op = File.CreateText(path);
			op.WriteLine("<?xml version=\"1.0\" ?>\n<results>");
			TclInterpreter.SaveReportData(SaveTree(op), op);
			op.WriteLine("</results>");
			op.Close();
		}

		private void exportCertificateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_EXPORT_CARD_TEST_CERTIFICATE), "HTML (*.html)|*.html", "");
			if (path.Length > 0)
			{
				summary.HtmlSummaryExport(path);
			}
		}

		private void exportTestReportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path = AskSaveFile(!Refused(Permissions.Perms.ALLOW_EXPORT_TEST_REPORT), "HTML (*.htm)|*.htm|RTF (*.rtf)|*.rtf|PDF (*.pdf)|*.pdf|XML (*.xml)|*.xml", mGenSetAccess.GetExportTestReport());
			if (path.Length > 0)
			{
				mGenSetAccess.SetExportTestReport(path, true);
				ExportTestReport(path);
			}
		}

		/// <summary>
		/// The test report the run built, in the form the file's extension names: html\testreport
		/// .htm, .rtf or .xml, or the PDF made from testreport_pdf.htm.
		/// </summary>
		public void ExportTestReport(string path)
		{
			string ext = Path.GetExtension(path).ToLower();
			if (ext == ".pdf")
			{
				PDFProcessor.CreatePDFReport(m_sHtmlPath + "\\testreport_pdf.htm", path);
			}
			else if (!File.Exists(m_sHtmlPath + "\\testreport" + ext))
			{
				MessageBox.Show(lang.GetMessage(620), productName);
			}
			else
			{
				File.Copy(m_sHtmlPath + "\\testreport" + ext, path, true);
			}
		}

		#endregion

		#region Replay and recall

		private void replayTestToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Card test data (*.xml;*.bir)|*.xml;*.bir";
			if (!Refused(Permissions.Perms.ALLOW_IMPORT_TEST_RESULTS) && !string.IsNullOrEmpty(currentProfile) && ofd.ShowDialog() == DialogResult.OK)
			{
				RunImportedXMLFile(CardFileXML(ofd.FileName));
			}
		}

		private void recallResultsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Saved cards (*.xml;*.bir)|*.xml;*.bir";
			ofd.InitialDirectory = msMelveRelDir;
			if (!Refused(Permissions.Perms.ALLOW_CARD_RECALL) && ofd.ShowDialog() == DialogResult.OK)
			{
				RecoverSaveDataXMLFile(ofd.FileName);
			}
		}

		// A saved card's XML: a .bir (encrypted) is first decrypted into Log\recall.xml
		private string CardFileXML(string path)
		{
			if (!path.EndsWith(".bir", StringComparison.OrdinalIgnoreCase))
			{
				return path;
			}
			string xml = m_sLogPath + "\\recall.xml";
			FileEncrypter.Decrypt(path, xml, encKeyA, encKeyB, null);
			return xml;
		}

		/// <summary>
		/// Runs the current scenario again on a recorded test with no card: a &lt;cardtest&gt; as
		/// EngLog.ExportXML writes it (exported card test data, a saved card, a decrypted CPTLog).
		/// The ATR, the card's responses and the user's answers to prompts come from the recording.
		/// </summary>
		public void RunImportedXMLFile(string path)
		{
			tcl.StartSimulation(File.ReadAllText(path));
			try
			{
				RunScenario(new ProfileDefinition(currentProfile));
			}
			finally
			{
				tcl.EndSimulation();
			}
		}

		/// <summary>
		/// Before an imported log is run: the results tree emptied of the nodes a recall put in it,
		/// so the interpreter starts it again.
		/// </summary>
		public void EnsureTreeInitialised()
		{
			tcl.ClearTree();
		}

		/// <summary>
		/// Puts a saved card's results back on the screen: the tree, certificate, report data and
		/// engineering log SaveCardFile wrote in it, and the test report built from them again.
		/// </summary>
		public void RecoverSaveDataXMLFile(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(CardFileXML(path));
			XmlElement card = doc.DocumentElement;
			tcl.ClearTree();
			Dictionary<int, IntPtr> handles = new Dictionary<int, IntPtr>();
			LoadTree(card.SelectSingleNode("tree"), treeViewDetailedResults.Nodes, handles);
			summary.LoadCertificate(handles, card.SelectSingleNode("certificate").InnerText);
			TclInterpreter.ReloadReportData(handles, card.SelectSingleNode("report"));
			engineeringLog.RecoverSavedEngLog(handles, card.SelectSingleNode("log").InnerText);
			TclInterpreter.HighLightTreeLinks();
			summary.LoadScreen(false);
			TclInterpreter.BuildReport(tcl, m_sHtmlPath + "\\testreport.htm", 0);
		}

		/// <summary>
		/// Writes the results tree as &lt;tree&gt; of nested &lt;node id image text&gt;, ids
		/// counted from 1 in tree order, and gives each node's handle with its id, for the savers
		/// that write links to nodes as "BR" and the id.
		/// </summary>
		private Dictionary<IntPtr, int> SaveTree(StreamWriter op)
		{
			Dictionary<IntPtr, int> handles = new Dictionary<IntPtr, int>();
			op.WriteLine("<tree>");
			SaveTree(treeViewDetailedResults.Nodes, handles, op);
			op.WriteLine("</tree>");
			// Mono numbers the nodes 1, 2, 3..., handles the savers would replace inside every
			// number of the text: there links keep their handles.
			if (Type.GetType("Mono.Runtime") != null)
			{
				handles.Clear();
			}
			return handles;
		}

		private static void SaveTree(TreeNodeCollection nodes, Dictionary<IntPtr, int> handles, StreamWriter op)
		{
			foreach (TreeNode node in nodes)
			{
				handles[node.Handle] = handles.Count + 1;
				op.Write("<node id=\"" + handles.Count + "\" image=\"" + node.ImageIndex + "\" text=\"" + ConvertStringForXML(node.Text, false) + "\">");
				SaveTree(node.Nodes, handles, op);
				op.WriteLine("</node>");
			}
		}

		private static void LoadTree(XmlNode parent, TreeNodeCollection nodes, Dictionary<int, IntPtr> handles)
		{
			foreach (XmlElement x in parent.SelectNodes("node"))
			{
				TreeNode node = nodes.Add(x.GetAttribute("text"));
				node.SelectedImageIndex = node.ImageIndex = int.Parse(x.GetAttribute("image"));
				handles[int.Parse(x.GetAttribute("id"))] = node.Handle;
				LoadTree(x, node.Nodes, handles);
			}
		}

		/// <summary>
		/// A saved card: the last test's recording (EngLog.ExportXML, a &lt;cardtest&gt; that
		/// replays) with its results inside it for the recall: &lt;tree&gt;, &lt;certificate&gt;,
		/// &lt;report&gt; and &lt;log&gt;.
		/// </summary>
		private void SaveCardFile(string path)
		{
			engineeringLog.ExportXML(path);
			string card = File.ReadAllText(path);
			StreamWriter op = File.CreateText(path);
			op.Write(card.Substring(0, card.LastIndexOf("</cardtest>")));
			Dictionary<IntPtr, int> handles = SaveTree(op);
			summary.SaveCertificate(handles, op);
			TclInterpreter.SaveReportData(handles, op);
			engineeringLog.SaveEngLog(handles, op);
			op.Write("</cardtest>\n");
			op.Close();
		}

		/// <summary>
		/// The card loop calls this after each test run: the card goes to the last card file
		/// (msLastCardFile, Log\lastcard.xml, or lastcard.bir encrypted when saved cards are), which
		/// the card database and batches save from, to Log\ss when that folder exists, and with
		/// genset GENERAL/AutoSaveEnabled into the card database, in group AutoSave, or AutoSave and
		/// the card's BIN with AutoSaveByBIN.
		/// </summary>
		public void AfterTestSave()
		{
			string xml = m_sLogPath + "\\lastcard.xml";
			SaveCardFile(xml);
			if (encryptSavedCards)
			{
				FileEncrypter.Encrypt(xml, msLastCardFile, encKeyA, encKeyB, null);
				Utilities.WipeFile(xml);
			}
			engineeringLog.AutoSave();
			if (mGenSetAccess.GetConfigInt("GENERAL", "AutoSaveEnabled", 0) != 0)
			{
				CCardDatabase cards = mGenSetAccess.GetConfigInt("Database", "StoreType", 0) != 0 ? (CCardDatabase)new CSqlCardDatabase(msMelveRelDir) : new CXmlCardDatabase(msMelveRelDir);
				string saved = cards.AutoSaveCard(TclInterpreter.GetReportDataItem("PAN"), ProfileDefinition.GetProfileNameFromPath(currentProfile),
					mGenSetAccess.GetConfigInt("GENERAL", "AutoSaveByBIN", 0) != 0);
				cards.Dispose();
				File.Copy(msLastCardFile, saved, true);
			}
		}

		#endregion

		#region Shortcut buttons

		// genset PATHS/Shortcuts, a file in the install folder unless a full path
		private static string ShortcutsFile()
		{
			return Path.Combine(m_sAppPath, mGenSetAccess.GetConfigString("PATHS", "Shortcuts", "shortcuts.xml"));
		}

		/// <summary>
		/// A tab of buttons for each &lt;tab title&gt; of the shortcuts file, a button for each of
		/// its &lt;button id&gt;, in order; a button loads its scenario.
		/// </summary>
		public void LoadShortcutButtons()
		{
			tabControlShortcuts.TabPages.Clear();
			if (!File.Exists(ShortcutsFile()))
			{
				return;
			}
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(ShortcutsFile());
			foreach (XmlElement xtab in xdoc.DocumentElement.SelectNodes("tab"))
			{
				TabPage page = new TabPage(xtab.GetAttribute("title"));
				page.AutoScroll = true;
				page.ContextMenuStrip = contextMenuShortcuts;
				XmlNodeList xbuttons = xtab.SelectNodes("button");
				for (int i = 0; i < xbuttons.Count; i++)
				{
					ShortCutButtonInfo info = new ShortCutButtonInfo(xbuttons[i]);
					int.TryParse(((XmlElement)xbuttons[i]).GetAttribute("id"), out info.id);
					info.tab = tabControlShortcuts.TabPages.Count;
					info.first = i == 0;
					info.last = i == xbuttons.Count - 1;
					Button button = new Button();
					button.SetBounds(5, 5 + 40 * i, 280, 35);
					button.Text = info.caption;
					button.Tag = info;
					if (File.Exists(info.GetImageFile()))
					{
						button.Image = Image.FromFile(info.GetImageFile().Replace('\\', Path.DirectorySeparatorChar));
						button.ImageAlign = ContentAlignment.MiddleLeft;
					}
					button.ContextMenuStrip = contextMenuShortcuts;
					button.Click += shortcutButton_Click;
					page.Controls.Add(button);
				}
				tabControlShortcuts.TabPages.Add(page);
			}
			ColourShortcutButtons();
		}

		// The button of the current scenario in its selected colour, the others in their own
		private void ColourShortcutButtons()
		{
			foreach (TabPage page in tabControlShortcuts.TabPages)
			{
				foreach (Control button in page.Controls)
				{
					ShortCutButtonInfo info = (ShortCutButtonInfo)button.Tag;
					button.BackColor = info.profile == currentProfile ? info.selectedColour : info.colour;
				}
			}
		}

		private void shortcutButton_Click(object sender, EventArgs e)
		{
			ShortCutButtonInfo info = (ShortCutButtonInfo)((Control)sender).Tag;
			if (info.profile.Length > 0)
			{
				currentProfile = info.profile;
				mGenSetAccess.SetDefaultProfile(currentProfile, true);
				peventLog.LogEvent(ProfileEventLog.EventCode.ev_selected, ProfileDefinition.GetProfileNameFromPath(currentProfile), "");
				ColourShortcutButtons();
			}
		}

		public string GetButtonTabTitle()
		{
			return tabControlShortcuts.SelectedTab.Text;
		}

		private void contextMenuShortcuts_Opening(object sender, CancelEventArgs e)
		{
			shortcutTarget = contextMenuShortcuts.SourceControl;
			ShortCutButtonInfo info = shortcutTarget.Tag as ShortCutButtonInfo;
			e.Cancel = Refused(Permissions.Perms.ALLOW_ASSIGN_SHORTCUTS) || tabControlShortcuts.TabPages.Count == 0;
			assignShortcutToolStripMenuItem.Enabled = !string.IsNullOrEmpty(currentProfile);
			removeShortcutToolStripMenuItem.Enabled = info != null;
			moveShortcutUpToolStripMenuItem.Enabled = info != null && !info.first;
			moveShortcutDownToolStripMenuItem.Enabled = info != null && !info.last;
		}

		/// <summary>
		/// On a button, the current scenario replaces its own; elsewhere on the tab it gets a new
		/// button there.
		/// </summary>
		private void assignShortcutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShortCutButtonInfo info = shortcutTarget.Tag as ShortCutButtonInfo ?? new ShortCutButtonInfo();
			info.profile = currentProfile;
			info.caption = ProfileDefinition.GetProfileNameFromPath(currentProfile);
			info.Save(ShortcutsFile());
			LoadShortcutButtons();
		}

		private void removeShortcutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			((ShortCutButtonInfo)shortcutTarget.Tag).Remove(ShortcutsFile());
			LoadShortcutButtons();
		}

		private void moveShortcutUpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			((ShortCutButtonInfo)shortcutTarget.Tag).Move(ShortcutsFile(), true);
			LoadShortcutButtons();
		}

		private void moveShortcutDownToolStripMenuItem_Click(object sender, EventArgs e)
		{
			((ShortCutButtonInfo)shortcutTarget.Tag).Move(ShortcutsFile(), false);
			LoadShortcutButtons();
		}

		/// <summary>
		/// A scenario moved or renamed, or deleted (newPath ""): the shortcut buttons and the
		/// start-up scenario that named it follow.
		/// </summary>
		public void UpdateProfileButtons(string oldPath, string newPath)
		{
			if (mGenSetAccess.GetDefaultProfile() == oldPath)
			{
				mGenSetAccess.SetDefaultProfile(newPath, true);
			}
			if (!File.Exists(ShortcutsFile()))
			{
				return;
			}
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(ShortcutsFile());
			foreach (XmlNode profile in xdoc.SelectNodes("//button/profile"))
			{
				// The scenario tree gives Mono paths with '/'
				if (profile.InnerText.Replace('\\', '/') == oldPath.Replace('\\', '/'))
				{
					profile.InnerText = newPath;
				}
			}
			xdoc.Save(ShortcutsFile());
			LoadShortcutButtons();
		}

		#endregion

		#region Automatic scenario selection

		/// <summary>
		/// For a scenario in AutoSelect mode the card loop calls this with the card in the reader,
		/// to pick the scenario to run on it: the path of the first of profile.autoSelections
		/// ("value|scenario under Profiles|note") whose value matches the card's data, "" when none
		/// does. The data is the PAN of the magnetic stripe's track 2 or, with a selection script
		/// (AidTagSelection.tcl for chip data, or a #&lt;AUTO&gt; script), the script's result. A
		/// value matches the start of the data, * and ? as wildcards, or with
		/// MatchRegularExpression is a regular expression. A note becomes the banner text.
		/// </summary>
		public string AutoSelectScenario(ProfileDefinition profile)
		{
			string data;
			if (profile.autoSelectionScript.Length == 0)
			{
				data = Regex.Match(currentReader.GetMagStripeData().Split('@')[1], "[0-9]+").Value;
			}
			else
			{
				tcl.SetVar("autoSelectAID", profile.autoSelectionAID);
				tcl.SetVar("autoSelectTag", profile.autoSelectionTag);
				tcl.SetVar("autoSelectGetData", (profile.autoSelectionMatch & ProfileDefinition.MatchingMode.MatchResponseToData) != 0 ? "1" : "0");
				// Its card traffic goes to the results tree, which the run clears, not into the
				// test's log
				holdcard = true;
				data = tcl.RunScript(m_sTclPath + "\\" + profile.autoSelectionScript);
				holdcard = false;
			}
			foreach (string selection in profile.autoSelections)
			{
				string[] split = selection.Split('|');
				if ((profile.autoSelectionMatch & ProfileDefinition.MatchingMode.MatchRegularExpression) != 0 ? Regex.IsMatch(data, split[0]) : Utilities.GlobMatch(split[0] + "*", data))
				{
					if (split.Length > 2)
					{
						temporaryBannerText = split[2];
					}
					return mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + split[1];
				}
			}
			return "";
		}

		#endregion

		#region Help and inactivity

		/// <summary>
		/// A dialog's help page (html\hsNNN.htm in the install folder) in a window beside it.
		/// </summary>
		public void AppHelp(Control owner, string page)
		{
			Form help = new Form();
			WebBrowser browser = new WebBrowser();
			browser.Dock = DockStyle.Fill;
			help.Controls.Add(browser);
			help.Text = lang.GetMessage(271) + " - " + Path.GetFileNameWithoutExtension(page);
			help.Size = new Size(640, 480);
			help.Show(owner.FindForm());
			browser.Navigate(m_sAppPath + "\\" + page);
		}

		/// <summary>
		/// Takes the last card off the screen: the results tree, the engineering log, the test
		/// report and the certificate, which is as at the start.
		/// </summary>
		public void ClearScreen()
		{
			tcl.ClearTree();
			engineeringLog.Clear();
			webBrowserReport.Navigate("about:blank");
			summary = new SummaryScreen(webBrowserCertificate, pictureBoxCard, richTextBoxBanner);
		}

		/// <summary>
		/// Outside a test, after genset GENERAL/ClearTime minutes with no key or mouse input
		/// (ClearEnabled) the screen is cleared, and after LogOffTime minutes (LogOffEnabled) the
		/// user is logged off and, with ShutDownEnabled, the program closes; each once for each
		/// time the user goes idle.
		/// </summary>
		private void timerInactivity_Tick(object sender, EventArgs e)
		{
			double idle = (DateTime.Now - lastUserActivity).TotalMinutes;
			if (systemState == SystemState.SS_TESTING)
			{
				return;
			}
			if (clearedActivity != lastUserActivity && mGenSetAccess.GetConfigInt("GENERAL", "ClearEnabled", 1) != 0 && idle >= mGenSetAccess.GetConfigInt("GENERAL", "ClearTime", 5))
			{
				clearedActivity = lastUserActivity;
				ClearScreen();
			}
			if (loggedOffActivity != lastUserActivity && userlogin != null && mGenSetAccess.GetConfigInt("GENERAL", "LogOffEnabled", 0) != 0 && idle >= mGenSetAccess.GetConfigInt("GENERAL", "LogOffTime", 15))
			{
				loggedOffActivity = lastUserActivity;
				TimedLogOff(false);
				if (mGenSetAccess.GetConfigInt("GENERAL", "ShutDownEnabled", 0) != 0)
				{
					Close();
				}
			}
		}

		#endregion
	}
}
