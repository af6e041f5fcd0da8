// Around the test run, on the main window as the start leaves it behind the licence
// check: find in the result tabs, replay of a recorded test with a prompt, the exports, auto-save
// and recall, automatic scenario selection, shortcut buttons, help and the inactivity timer.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class AroundTests
	{
		const string Atr = "<atr interface=\"contact\"><cold>3B6800000073C84013009000</cold>\n</atr>\n\n";
		const string Prompt = "<command user=\"Data\"><prompt>PIN?</prompt><input>1234</input></command>";

		// A recorded test as EngLog.ExportXML writes it
		static string Recording(params string[] records)
		{
			return "<?xml version=\"1.0\" ?>\n<cardtest><SIGNATURE></SIGNATURE><chip>" + Atr + string.Concat(records) + "</chip><user name=\"tester\"></user></cardtest>";
		}

		static string Command(string response, string status = "9000")
		{
			return "<command><apdu length=\"005\" name=\"\">00A4040000</apdu>\n<response>" + response + "</response>\n<status>" + status + "</status>\n</command>\n";
		}

		// The main window on a copy of the program's data folder, with the GENERAL settings given
		static void Run(string general, Action<FormMain> check)
		{
			string app = ToolRunner.TempFolder();
			foreach (string item in new[] { "genset.xml", "entext.txt", "shortcuts.xml", "html", "Liveries", "Log", "scripts", "specs", "LocalProfiles", "SavedCards" })
				Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item), Path.Combine(app, item));
			string genset = Path.Combine(app, "genset.xml");
			File.WriteAllText(genset, File.ReadAllText(genset).Replace("</GENERAL>", general + "</GENERAL>"));
			string cwd = Directory.GetCurrentDirectory();
			FormMain form = null;
			try
			{
				form = new FormMain(app);
				Permissions.Clear();
				form.StartMainWindow();
				check(form);
			}
			finally
			{
				FormMain.userlogin = null;
				FormMain.initComplete = false;
				FormMain.lastUserActivity = DateTime.Now;
				Directory.SetCurrentDirectory(cwd);
				form?.Dispose();
				Directory.Delete(app, true);
			}
		}

		static void Copy(string from, string to)
		{
			if (!Directory.Exists(from))
			{
				File.Copy(from, to);
				return;
			}
			Directory.CreateDirectory(to);
			foreach (string entry in Directory.GetFileSystemEntries(from))
				Copy(entry, Path.Combine(to, Path.GetFileName(entry)));
		}

		static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		static string[] Tree(FormMain form)
		{
			return Nodes(form.treeViewDetailedResults.Nodes).Select(n => n.Text).ToArray();
		}

		static TreeNode[] Nodes(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes))).ToArray();
		}

		// Scenario "Prompt": one stage that reads the card, asks for a PIN and fails on a wrong one
		static void Replay(FormMain form, string recording)
		{
			string root = FormMain.mGenSetAccess.GetDefaultProfileDirectory();
			File.WriteAllText(FormMain.m_sTclPath + "/prompt.tcl", "#<TERMINAL>Prompt</TERMINAL>\n#<EDIT>pay.xml</EDIT>\n"
				+ "proc sw {resp} {return [hexstring [brange $resp [expr {[blength $resp] - 2}] end] 0 0]}\n"
				// a response with data leaves its command record open in the log
				+ "proc send {args} {set resp [card {*}$args]; if {[blength $resp] > 2} {AddInterpToLog {} -response}; return $resp}\n"
				+ "set top [detail 0 Prompt]\ndetail $top \"ATR [hexstring [reader activate] 0 0]\"\n"
				+ "detail $top \"Select [sw [send Select [makebinary A0000000031010]]]\"\n"
				+ "set pin [userinput PIN?]\ndetail $top \"PIN $pin\"\ndetail $top \"ATC [hexstring [send GetData 0x9F36] 0 0]\"\n"
				+ "if {$pin != \"1234\"} {failreport \"Wrong PIN\"}\n");
			File.WriteAllText(root + "/Terminals/prompt.xrt", "<cpt_test_stage><type>G</type><script>prompt.tcl</script><tcl></tcl></cpt_test_stage>");
			File.WriteAllText(root + "/Profiles/Prompt.xrm", "<cpt_profile><mode>0</mode><stage><![CDATA[prompt.xrt]]></stage></cpt_profile>");
			form.currentProfile = root + "\\Profiles\\Prompt.xrm";
			string file = FormMain.m_sLogPath + "/recording.xml";
			File.WriteAllText(file, recording);
			form.RunImportedXMLFile(file);
		}

		static readonly string PromptRecording = Recording(Command("6F098407A0000000031010"), Prompt, Command("9F36020001"));

		[Fact]
		public void FindMarksTheWordInTheTabInFrontAndRemembersIt()
		{
			Run("", form =>
			{
				string log = FormMain.m_sHtmlPath + "/ENGLOG.html";
				File.WriteAllText(log, "<html><body><pre class=\"card\">Cards card CARD</pre></body></html>");
				form.tabControl1.SelectedIndex = (int)FormMain.MainScreenMode.SCREEN_LOG;
				FormFind find = OpenFind(form);

				// not in a tag; any case unless Case Sensitive; whole words with Whole Word
				Search(find, "CARD", true, false);
				Assert.Contains("card <a name=\"highlight\"></a><span style=\"background-color: yellow\">CARD</span></pre>", File.ReadAllText(log));
				Search(find, "CARD", false, false);
				Assert.Contains("\"card\"><a name=\"highlight\"></a><span style=\"background-color: yellow\">Card</span>s card", File.ReadAllText(log));
				Search(find, "CARD", false, true);
				Assert.Contains("Cards <a name=\"highlight\"></a><span style=\"background-color: yellow\">card</span> CARD", File.ReadAllText(log));

				// the page a script shows, found on the extra tab
				string page = FormMain.m_sHtmlPath + "/data.htm";
				File.WriteAllText(page, "<html><body>Data page</body></html>");
				form.ShowExtraTab("Card Data", page, "");
				Assert.Equal((int)FormMain.MainScreenMode.SCREEN_EXTRA, form.tabControl1.SelectedIndex);
				Assert.Equal("Card Data", form.tabControl1.SelectedTab.Text);
				Search(find, "page", false, false);
				Assert.Contains("Data <a name=\"highlight\"></a><span style=\"background-color: yellow\">page</span>", File.ReadAllText(page));

				// closed, the dialog comes back with the searches newest first, once each
				find.Close();
				find = OpenFind(form);
				Assert.Equal(new object[] { "page", "CARD" }, ((ComboBox)find.Controls.Find("findString", true)[0]).Items.Cast<object>());
				Assert.Equal("page", find.Controls.Find("findString", true)[0].Text);
				Assert.Equal("CARD", FormMain.mGenSetAccess.GetConfigString("MEMORY", "Search2", ""));
				find.Close();

				// a script's export entry, made once however often the script shows its page
				form.AddExportMenu("Card Data...", "exportData", "Text|*.txt");
				form.AddExportMenu("Card Data...", "exportData2", "Text|*.txt");
				ToolStripMenuItem export = Field<ToolStripMenuItem>(form, "exportToolStripMenuItem");
				Assert.Single(export.DropDownItems.Find("Card Data...", false));
				Assert.Equal("exportData2", ((string[])export.DropDownItems["Card Data..."].Tag)[0]);
			});
		}

		internal static FormFind OpenFind(FormMain form)
		{
			Field<ToolStripMenuItem>(form, "findToolStripMenuItem").PerformClick();
			return Application.OpenForms.OfType<FormFind>().Single();
		}

		internal static void Search(FormFind find, string text, bool matchCase, bool wholeWord)
		{
			find.Controls.Find("findString", true)[0].Text = text;
			((CheckBox)find.Controls.Find("checkUseCase", true)[0]).Checked = matchCase;
			((CheckBox)find.Controls.Find("checkWholeWord", true)[0]).Checked = wholeWord;
			((Button)find.Controls.Find("buttonFirst", true)[0]).PerformClick();
		}

		[Fact]
		public void ReplayAnswersThePromptFromTheRecording()
		{
			Run("", form =>
			{
				FormMain.userlogin = new UserLogin();
				Replay(form, PromptRecording);
				string[] tree = Tree(form);
				Assert.Equal(new[] { "ATR 3B6800000073C84013009000", "Select 9000", "PIN 1234", "ATC 9F360200019000" }, tree.Skip(2));
				Assert.Equal(SummaryScreen.TestDecisionState.PASS, FormMain.summary.Decision);

				// The replay's own recording holds the prompt and its answer, well formed, and
				// replays the same
				string exported = FormMain.m_sLogPath + "/exported.xml";
				form.ExportCardTestData(exported);
				XmlDocument doc = new XmlDocument();
				doc.Load(exported);
				Assert.Equal("1234", doc.SelectSingleNode("/cardtest/chip/command[@user='Data' and prompt='PIN?']/input").InnerText);
				form.RunImportedXMLFile(exported);
				Assert.Equal(tree, Tree(form));

				// a recording without the prompt answers it empty, and the test fails
				Replay(form, Recording(Command("6F098407A0000000031010")));
				Assert.Contains("PIN ", Tree(form));
				Assert.Equal(SummaryScreen.TestDecisionState.FAIL, FormMain.summary.Decision);
			});
		}

		[Fact]
		public void ExportsCarryTheReplayedTest()
		{
			Run("", form =>
			{
				FormMain.userlogin = new UserLogin();
				Replay(form, PromptRecording);
				string dir = FormMain.m_sLogPath + "/";

				FormMain.engineeringLog.ExportFile(dir + "log.html");
				Assert.Contains("&lt;rcv&gt; (013) 6F 09 84 07 A0 00 00 00 03 10 10 90 00", File.ReadAllText(dir + "log.html"));
				FormMain.engineeringLog.ExportText(dir + "log.txt");
				string text = File.ReadAllText(dir + "log.txt");
				Assert.Contains("scenario Prompt", text);
				Assert.Contains("User Data Entry - PIN?", text);
				Assert.Contains("<snd> (005) 80 CA 9F 36 00", text);

				form.ExportDetailedResults(dir + "tree.xml");
				XmlDocument doc = new XmlDocument();
				doc.Load(dir + "tree.xml");
				Assert.NotNull(doc.SelectSingleNode("/results/tree/node/node[@text='Prompt']/node[@text='PIN 1234']"));
				Assert.NotNull(doc.SelectSingleNode("/results/report/LOG"));

				form.ExportTestReport(dir + "report.htm");
				Assert.Contains("Scenario Prompt", File.ReadAllText(dir + "report.htm"));
			});
		}

		[Fact]
		public void AutoSaveFilesEachCardAndRecallShowsItAgain()
		{
			Run("<AutoSaveEnabled>1</AutoSaveEnabled><AutoSaveByBIN>1</AutoSaveByBIN>", form =>
			{
				FormMain.userlogin = new UserLogin();
				foreach (bool encrypted in new[] { false, true })
				{
					FormMain.encryptSavedCards = encrypted;
					FormMain.msLastCardFile = FormMain.m_sLogPath + (encrypted ? "\\lastcard.bir" : "\\lastcard.xml");
					Replay(form, PromptRecording);
					string[] tree = Tree(form);
					TclInterpreter.SetReportData("PAN", "476173******0010");
					form.AfterTestSave();

					CXmlCardDatabase cards = new CXmlCardDatabase(FormMain.msMelveRelDir);
					string[] saved = cards.GetPathsFromGroup("AutoSave476173").Select(f => FormMain.msMelveRelDir + "\\" + f).ToArray();
					cards.Dispose();
					Assert.Equal(encrypted ? 2 : 1, saved.Length);
					Assert.Equal(File.ReadAllBytes(FormMain.msLastCardFile), File.ReadAllBytes(saved.Last()));
					Assert.Equal(encrypted, !File.Exists(FormMain.m_sLogPath + "/lastcard.xml"));

					form.ClearScreen();
					TclInterpreter.ClearReport();
					form.RecoverSaveDataXMLFile(saved.Last());
					Assert.Equal(tree, Tree(form));
					Assert.Equal("476173******0010", TclInterpreter.GetReportDataItem("PAN"));
					Assert.Contains("&lt;rcv&gt; (007) 9F 36 02 00 01 90 00", File.ReadAllText(FormMain.m_sHtmlPath + "/ENGLOG.html"));
				}
			});
		}

		[Fact]
		public void AutoSelectionPicksTheScenarioForTheCardsData()
		{
			Run("", form =>
			{
				// The first AID is refused, the second selected; its record holds the PAN
				string records = Recording(Command("", "6A82"), Command("6F098407A0000000031010"), Command("8006180008010100"),
					Command("700A5A084761739001010010"));
				ProfileDefinition profile = new ProfileDefinition();
				profile.mode = ProfileDefinition.SequenceMode.AutoSelect;
				profile.autoSelectionScript = "AidTagSelection.tcl";
				profile.autoSelectionAID = "A0000000041010|A0000000031010";
				profile.autoSelectionTag = "5A";
				profile.autoSelections.AddRange(new[] { "5*|Demo\\A.xrm", "47?17390|Demo\\B.xrm|Visa test card", "4761|Demo\\C.xrm" });
				string profiles = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\";

				// a value matches the start of the data, with wildcards; the first match wins
				Assert.Equal(profiles + "Demo\\B.xrm", Select(form, profile, records));
				Assert.Equal("Visa test card", FormMain.temporaryBannerText);
				// or is a regular expression, found anywhere in the data unless anchored
				profile.autoSelectionMatch = ProfileDefinition.MatchingMode.MatchRegularExpression;
				profile.autoSelections.Clear();
				profile.autoSelections.AddRange(new[] { "^4761$|Demo\\A.xrm", "^5|Demo\\B.xrm", "739001|Demo\\C.xrm" });
				Assert.Equal(profiles + "Demo\\C.xrm", Select(form, profile, records));

				// with Get Data only the tag comes from GET DATA; no match gives no scenario
				profile.autoSelectionMatch = ProfileDefinition.MatchingMode.MatchResponseToData;
				profile.autoSelectionTag = "9F36";
				Assert.Equal("", Select(form, profile, Recording(Command("", "6A82"), Command("6F098407A0000000031010"), Command("9F36020001"))));
				profile.autoSelections.Add("0001|Demo\\E.xrm");
				Assert.Equal(profiles + "Demo\\E.xrm", Select(form, profile, Recording(Command("", "6A82"), Command("6F098407A0000000031010"), Command("9F36020001"))));

				// the selection's card traffic is not in the test's log
				Assert.False(form.holdcard);
				Assert.Contains("<rcv>", string.Join(" ", Tree(form)));
			});
		}

		static string Select(FormMain form, ProfileDefinition profile, string recording)
		{
			FormMain.tcl.StartSimulation(recording);
			string scenario = form.AutoSelectScenario(profile);
			FormMain.tcl.EndSimulation();
			return scenario;
		}

		[Fact]
		public void ShortcutButtonsLoadTheirScenarios()
		{
			Run("", form =>
			{
				string profiles = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\";
				File.WriteAllText(FormMain.m_sAppPath + "/shortcuts.xml", "<shortcuts><tab title=\"Main\">"
					+ "<button id=\"0\"><profile>" + profiles + "A.xrm</profile><profilecaption>A</profilecaption><colour>1 2 3</colour><scolour>4 5 6</scolour></button>"
					+ "<button id=\"1\"><profile>" + profiles + "Payment.xrm</profile><profilecaption>Pay</profilecaption><colour>1 2 3</colour><scolour>4 5 6</scolour></button>"
					+ "</tab></shortcuts>");
				form.LoadShortcutButtons();
				Assert.Equal("Main", form.GetButtonTabTitle());
				Control[] buttons = form.tabControlShortcuts.TabPages[0].Controls.Cast<Control>().ToArray();
				Assert.Equal(new[] { "A", "Pay" }, buttons.Select(b => b.Text));

				Call(form, "shortcutButton_Click", buttons[1], EventArgs.Empty);
				Assert.Equal(profiles + "Payment.xrm", form.currentProfile);
				Assert.Equal(form.currentProfile, FormMain.mGenSetAccess.GetDefaultProfile());
				Assert.Equal(new[] { 1, 4 }, buttons.Select(b => (int)b.BackColor.R));

				// a scenario renamed in the scenario tree (Mono paths with '/'): its button follows
				form.UpdateProfileButtons(profiles.Replace('\\', '/') + "A.xrm", profiles + "B.xrm");
				Assert.Contains("<profile>" + profiles + "B.xrm</profile>", File.ReadAllText(FormMain.m_sAppPath + "/shortcuts.xml"));
				// deleted: its button loads nothing
				form.UpdateProfileButtons(profiles + "B.xrm", "");
				Call(form, "shortcutButton_Click", form.tabControlShortcuts.TabPages[0].Controls[0], EventArgs.Empty);
				Assert.Equal(profiles + "Payment.xrm", form.currentProfile);

				// the current scenario assigned on the tab gets a button of its own
				typeof(FormMain).GetField("shortcutTarget", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, form.tabControlShortcuts.TabPages[0]);
				Call(form, "assignShortcutToolStripMenuItem_Click", null, EventArgs.Empty);
				Assert.Equal(new[] { "A", "Pay", "Payment" }, form.tabControlShortcuts.TabPages[0].Controls.Cast<Control>().Select(b => b.Text));
			});
		}

		[Fact]
		public void HelpShowsTheDialogsPage()
		{
			Run("", form =>
			{
				using (FormAutoSelectSetup setup = new FormAutoSelectSetup(new ProfileDefinition()))
				{
					setup.Show();
					Call(setup, "buttonHelp_Click", null, EventArgs.Empty);
					Form help = setup.OwnedForms.Single();
					Assert.Equal("Help - hs75", help.Text);
					Assert.IsType<WebBrowser>(help.Controls[0]);
				}
				foreach (string page in new[] { "hs65", "hs75", "hs400", "hs430", "hs500", "hs600", "hs610", "hs612", "hs615", "hs617", "hs690" })
					Assert.True(File.Exists(FormMain.m_sHtmlPath + "/" + page + ".htm"), page);
			});
		}

		[Fact]
		public void InactivityClearsTheScreenOncePerIdleSpell()
		{
			Run("<ClearEnabled>1</ClearEnabled><ClearTime>5</ClearTime>", form =>
			{
				SummaryScreen shown = FormMain.summary;
				form.treeViewDetailedResults.Nodes.Add("last card");
				FormMain.lastUserActivity = DateTime.Now.AddMinutes(-4);
				Call(form, "timerInactivity_Tick", null, EventArgs.Empty);
				Assert.Single(Tree(form));

				FormMain.lastUserActivity = DateTime.Now.AddMinutes(-6);
				Call(form, "timerInactivity_Tick", null, EventArgs.Empty);
				Assert.Empty(Tree(form));
				Assert.NotSame(shown, FormMain.summary);

				// once only, until the user is back and idle again
				form.treeViewDetailedResults.Nodes.Add("next card");
				Call(form, "timerInactivity_Tick", null, EventArgs.Empty);
				Assert.Single(Tree(form));
				FormMain.lastUserActivity = DateTime.Now.AddMinutes(-7);
				Call(form, "timerInactivity_Tick", null, EventArgs.Empty);
				Assert.Empty(Tree(form));
			});
		}
	}
}
