// Running a scenario on a card: the results file, finding text in the result pages, the
// test report's tokens, the Tcl SoftDialog, and whole runs of the shipped scenario.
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
	public class RunTests : IDisposable
	{
		const string Pan = "4761739001010010";
		// The records of the shipped test card: Track 2 Equivalent Data, PAN and expiry date
		const string Track2 = "<prim><tag>57</tag><value>" + Pan + "D49121010000000000000F</value></prim>";
		const string Records = Track2 + "<prim><tag>5A</tag><value>" + Pan + "</value></prim><prim><tag>5F24</tag><value>491231</value></prim>";
		readonly string cwd = Directory.GetCurrentDirectory();
		readonly uint licence = Permissions.authorisations;
		readonly UserLogin userlogin = FormMain.userlogin;
		FormMain started;

		// The start behind the licence check on a copy of the shipped data, Alice logged on; with
		// the simulator, the contact simulator the reader setup saved opens (CE_CARD_SIM).
		FormMain Start(bool simulator = false)
		{
			string app = FormMainTests.CopyAppFolder();
			if (simulator)
				File.WriteAllText(app + "/readercollection.xml", "<CardReaders><Reader index=\"1\" Selected=\"1\">1</Reader></CardReaders>");
			started = new FormMain(app);
			if (simulator)
				Permissions.authorisations |= (uint)cpvAuths.CardSim;
			started.StartReaders();
			started.StartMainWindow();
			UserTests.Login();
			return started;
		}

		public void Dispose()
		{
			Permissions.authorisations = licence;
			FormMain.userlogin = userlogin;
			Directory.SetCurrentDirectory(cwd);
			FormMain.cardReader.Clear();
			FormMain.selectedReaders = new[] { -1, -1, -1, -1 };
			FormMain.readerSets = new CardReaderSet[2];
			FormMain.currentReader = null;
			FormMain.initComplete = false;
			foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
			{
				open.Dispose();
			}
			if (started != null)
			{
				started.Dispose();
				Directory.Delete(FormMain.m_sAppPath, true);
			}
		}

		[Fact]
		public void TheScriptsResultsAndTheStageIcsGoToTheResultsFile()
		{
			FormMain form = Start();
			FormMain.engineeringLog.results = new ResultsFile();	// as EngLog.Open leaves it
			StageDefinition stage = new StageDefinition(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Terminals\\pay.xrt");
			FormMain.engineeringLog.SetCurrentStage(stage);
			FormMain.tcl.Command(stage.criteriaScript);

			FormMain.tcl.Command("SetCPVRecordMode ICS; SetCPVRecordMode ICS {-amd termType 21}");
			FormMain.tcl.Command("SetReportData XMLFAIL {AIP 1800}; SetReportData XMLPASS {PAN read}; SetReportData XMLNA {no PIN}; SetReportData PAN " + Pan);
			string file = FormMain.m_sLogPath + "\\results.xml";
			FormMain.engineeringLog.SetResultsPath(file);
			FormMain.engineeringLog.results.Save();

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			Assert.Equal(Pan, doc.DocumentElement.GetAttribute("card"));
			XmlNode application = doc.SelectSingleNode("/results/application[@interface='contact']");
			Assert.Equal("Payment", application.SelectSingleNode("ICS/@reference").Value);
			Assert.Equal("pay.tcl", application.SelectSingleNode("ICS/@script").Value);
			Assert.Equal("A0000000031010", application.SelectSingleNode("ICS/item[tclVar='aid']/value").InnerText);
			Assert.Equal("21", application.SelectSingleNode("ICS/item[tclVar='termType']/value").InnerText);
			Assert.Equal("0826", application.SelectSingleNode("ICS/item[tclVar='txnCurrency']/value").InnerText);
			Assert.Equal(new[] { "fail:AIP 1800", "pass:PAN read", "na:no PIN" },
				application.SelectNodes("fail|pass|na").Cast<XmlNode>().Select(n => n.Name + ":" + n.InnerText));
			Assert.StartsWith("<ICS reference=\"Payment\" script=\"pay.tcl\">", FormMain.engineeringLog.results.GetCurrentICSXML());
			Assert.Contains("<item><tclVar>termType</tclVar><value>21</value></item>", FormMain.engineeringLog.results.GetCurrentICSXML());
		}

		[Fact]
		public void FindMarksTheNextMatchInThePageText()
		{
			string file = Path.Combine(ToolRunner.TempFolder(), "page.htm");
			string page = "<html><body><p class=\"card\">Card card CARD cards</p><p>&lt;snd&gt; 00 A4</p></body></html>";
			File.WriteAllText(file, page);
			HTML_Search finder = new HTML_Search(file);
			int text = page.IndexOf("Card");

			// not the class name in the tag; any case unless FIND_CASE; whole words with FIND_WORD
			Assert.Equal(text, finder.FindString(0, "card", 0));
			Assert.Contains("<a name=\"highlight\"></a><span style=\"background-color: yellow\">Card</span> card", File.ReadAllText(file));
			Assert.Equal(text + 5, finder.FindString(text + 1, "card", FormMain.FIND_CASE));
			Assert.Equal(text + 10, finder.FindString(0, "CARD", FormMain.FIND_CASE | FormMain.FIND_WORD));
			Assert.Equal(0, finder.FindString(text + 11, "card", FormMain.FIND_WORD));
			Assert.Equal(page, File.ReadAllText(file));
			Assert.Equal(page.IndexOf("&lt;snd"), finder.FindString(0, "<snd>", 0));

			// the page written again keeps what was written
			File.WriteAllText(file, "<html><body>new</body></html>");
			finder.Reset();
			finder.RemoveHighlight();
			Assert.Equal("<html><body>new</body></html>", File.ReadAllText(file));

			// the engineering log's bookmarks, found by byte offset after a partial match
			Start();
			File.WriteAllText(FormMain.m_sHtmlPath + "/ENGLOG.html", "<pre>name=name=\"BR1\" <a name=\"250\">x</a> nam</pre>");
			Assert.True(FormMain.engineeringLog.Contains("BR1", false));
			Assert.True(FormMain.engineeringLog.Contains("250", false));
			Assert.False(FormMain.engineeringLog.Contains("nam", false));
		}

		[Fact]
		public void TheReportFillsTheShippedTemplatesTokens()
		{
			FormMain form = Start();
			File.WriteAllText(FormMain.m_sTclPath + "/emv.xml", "<ScriptManifest><Header><title>EMV</title><version>4.3.1</version><created>01-06-2018</created></Header></ScriptManifest>");
			form.scriptVersions = new ScriptVersions();
			FormMain.engineeringLog.results = new ResultsFile();
			TclInterpreter.ClearReport();
			FormMain.tcl.Command("SetReportData HTMERR {Bad AIP<br>}; SetReportData HTMOBS {<i>Seen</i><br>}; SetReportData AID A0000000031010;"
				+ "SetReportData STG S1; SetReportData STG S2; SetReportData STG S1; SetReportData PAN 476173******0010; SetReportData LOG \"one\n{G}two{B}\"");

			string report = FormMain.m_sHtmlPath + "\\testreport.htm";
			TclInterpreter.BuildReport(FormMain.tcl, report, 0, "tester");
			string html = File.ReadAllText(report);
			Assert.Contains("<h1>" + FormMain.productName + " - Test Report</h1>", html);
			Assert.Contains("Serial 0/0, Test Lab - version " + FormMain.swVersion + ", scripts EMV 4.3.1 - user tester - ", html);
			Assert.Contains("Scenario Payment - card 476173******0010", html);
			Assert.Contains("Stages: S1<br>S2</p>", html);
			Assert.Contains("Applications: A0000000031010</p>", html);
			Assert.Contains("<h2>Errors</h2>\nBad AIP<br>", html.Replace("\r", ""));
			Assert.Contains("<h2>Observations</h2>\n<i>Seen</i><br>", html.Replace("\r", ""));
			Assert.Contains("one\n<br><span class=\"g\">two</span>\n<br>", html.Replace("\r", ""));
			Assert.DoesNotContain("@@", html);
			Assert.Equal(report, TclInterpreter.reportFinder.pathName);

			// no XML report without a template named by the script
			TclInterpreter.BuildReport(FormMain.tcl, FormMain.m_sHtmlPath + "\\testreport.xml", 3, "tester");
			Assert.False(File.Exists(FormMain.m_sHtmlPath + "/testreport.xml"));
		}

		[Fact]
		public void SoftDialogAnswersWithTheButtonPressed()
		{
			Start();
			Timer press = new Timer { Interval = 100 };
			press.Tick += delegate
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f is SoftDialog).ToList())
				{
					press.Stop();
					Assert.Contains(Controls(open), c => c.Text == "Retry the card?");
					((Button)Controls(open).First(c => c.Text == "No")).PerformClick();
				}
			};
			press.Start();
			Assert.Equal("No", FormMain.tcl.Command("SoftDialog {Retry the card?} Yes|No|Later"));
		}

		// A card image with the records given
		static string Card(string records)
		{
			string card = FormMain.m_sAppPath + "/card.xml";
			File.WriteAllText(card, "<cardsim><chip><atr><cold>3B6800000073C84013009000</cold></atr><application id=\"A0000000031010\" select=\"hex\">"
				+ "<fci><prim><tag>84</tag><value>A0000000031010</value></prim></fci><gpo><aip>1800</aip><afl>01010100</afl></gpo>"
				+ "<file sfi=\"1\"><record id=\"1\">" + records + "</record></file><getdata><prim><tag>9F36</tag><value>0001</value></prim></getdata>"
				+ "</application></chip></cardsim>");
			return card;
		}

		// The card in a simulator reader of its own
		static void Insert(string records)
		{
			CSimReader reader = new CSimReader(false);
			reader.InsertCard(Card(records));
			FormMain.currentReader = new CardReaderSet(reader, null, 1);
		}

		static string[] Tree()
		{
			return Nodes(FormMain.currentInstance.treeViewDetailedResults.Nodes).Select(n => n.Text).ToArray();
		}

		static TreeNode[] Nodes(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes))).ToArray();
		}

		// The window's card loop, until it reaches the state
		static void WaitFor(FormMain form, FormMain.SystemState state)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (form.GetCurrentState() != state && DateTime.Now < end)
			{
				form.Pause(20);
			}
			Assert.Equal(state, form.GetCurrentState());
		}

		// The window shown and its card loop running on the simulator
		void Launch(Action<FormMain, CSimReader> use)
		{
			FormMain form = Start(true);
			form.Show();
			use(form, (CSimReader)FormMain.cardReader[0]);
		}

		[Fact]
		public void TheLoopWaitsForGoAndForTheCardToLeave()
		{
			Launch((form, reader) =>
			{
				// the start shows the shipped scenario, ready for a card
				Assert.EndsWith("Payment.xrm", form.currentProfile);
				Assert.Equal("Payment", FormMain.summary.heading[0]);
				Assert.Equal(FormMain.SystemState.SS_READY, form.GetCurrentState());
				Button go = Controls(form).OfType<Button>().Single(b => b.Text == "Go");

				// no polling while a dialog holds it
				form.suspendReaderPolling = true;
				reader.InsertCard(Card(Records));
				form.Pause(500);
				Assert.Equal(FormMain.SystemState.SS_READY, form.GetCurrentState());

				// with the Go button set, the card waits for it; taken out, the window is ready
				FormMain.mGenSetAccess.SetConfigString("GENERAL", "UseGoButton", "1", true);
				form.suspendReaderPolling = false;
				WaitFor(form, FormMain.SystemState.SS_CARD_IN);
				form.Pause(500);
				Assert.Equal(FormMain.SystemState.SS_CARD_IN, form.GetCurrentState());
				Assert.True(go.Visible);
				reader.Eject();
				WaitFor(form, FormMain.SystemState.SS_READY);
				Assert.False(go.Visible);
			});
		}

		[Fact]
		public void TheShippedScenarioPassesAGoodCardAndFailsABadOne()
		{
			Launch((form, reader) =>
			{
				BatchData batch = new BatchData { active = true, saveMode = BatchData.MelveRelMode.None, info = new[] { "", "", "" } };
				form.currentBatch = batch;
				reader.InsertCard(Card(Records));	// as the simulator window's Insert button does
				WaitFor(form, FormMain.SystemState.SS_TEST_DONE);

				Assert.Equal(SummaryScreen.TestDecisionState.PASS, FormMain.summary.Decision);
				Assert.Equal(new[] { "Card Test", "Payment A0000000031010", "ATR 3B6800000073C84013009000", "Application A0000000031010 selected",
					"AIP 1800 AFL 08010100" }, Tree().Take(5));
				Assert.StartsWith("Record 1/1 70", Tree()[5]);
				Assert.Contains("PAN 476173******0010", Tree());
				Assert.Contains("Expiry date 491231", Tree());
				Assert.Equal("476173******0010", FormMain.summary.mainEmbossing);
				string log = File.ReadAllText(FormMain.m_sHtmlPath + "/ENGLOG.html");
				Assert.Contains("card 476173******0010", log);
				Assert.Single(log.Split(new[] { "&lt;atr&gt;" }, StringSplitOptions.None).Skip(1));
				Assert.Equal(3, log.Split(new[] { "&lt;snd&gt;" }, StringSplitOptions.None).Length - 1);
				Assert.Equal(3, log.Split(new[] { "&lt;rcv&gt;" }, StringSplitOptions.None).Length - 1);
				Assert.Contains("Read Record 1/1 - 9000", log);
				Assert.Contains("5A 08 47 61 73 XX XX XX 00 10", log.Replace("\n            ", ""));
				Assert.Contains("57 13 47 61 73 XX XX XX 00 10 D4", log.Replace("\n            ", ""));
				string report = File.ReadAllText(FormMain.m_sHtmlPath + "/testreport.htm");
				Assert.Contains("Scenario Payment - card 476173******0010", report);
				Assert.Contains(" - user Alice - ", report);
				Assert.DoesNotContain(Pan, report);
				Assert.True(File.Exists(FormMain.m_sLogPath + "/CPTLog.enc"));

				// Out goes the card; in goes one whose Track 2 holds another PAN, with privacy set
				// to hide all personal data and the Go button to start the run
				reader.Eject();
				WaitFor(form, FormMain.SystemState.SS_READY);
				FormMain.tcl.SetVar("privacyMode", "2");
				FormMain.mGenSetAccess.SetConfigString("GENERAL", "UseGoButton", "1", true);
				reader.InsertCard(Card(Records.Replace(Track2, Track2.Replace(Pan + "D", "4761739001010011D"))));
				WaitFor(form, FormMain.SystemState.SS_CARD_IN);
				Controls(form).OfType<Button>().Single(b => b.Text == "Go").PerformClick();
				Assert.Equal(FormMain.SystemState.SS_TEST_DONE, form.GetCurrentState());
				Assert.Equal(SummaryScreen.TestDecisionState.FAIL, FormMain.summary.Decision);
				Assert.Contains("Track 2 Equivalent Data (57) does not hold the PAN", FormMain.summary.longErrorList);
				report = File.ReadAllText(FormMain.m_sHtmlPath + "/testreport.htm").Replace("\r", "");
				Assert.Contains("<h2>Errors</h2>\nTrack 2 Equivalent Data (57) does not hold the PAN<br>", report);
				Assert.Contains("card ****************", report);

				// The open batch took each card under the PAN shown
				Assert.Equal(new[] { "476173******0010 False", "**************** True" }, batch.results.Cast<BatchCard>().Select(c => c.id + " " + c.Failed()));
			});
		}

		// The window after the shipped scenario passed the shipped card, and the file named in the
		// save dialog of a File > Export entry
		void AfterShippedRun(Action<FormMain, string> check)
		{
			Launch((form, reader) =>
			{
				reader.InsertCard(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "simcards", "democard.xml"));
				WaitFor(form, FormMain.SystemState.SS_TEST_DONE);
				Assert.Equal(SummaryScreen.TestDecisionState.PASS, FormMain.summary.Decision);
				check(form, FormMain.m_sLogPath + "/export");
			});
		}

		// Clicks the entry, names the file in Mono's save dialog, and closes the message boxes that
		// follow; what they said
		static string Export(FormMain form, string entry, string file)
		{
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			string said = "";
			Timer answer = new Timer { Interval = 100 };
			answer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
				{
					if (open.GetType().Name == "DialogForm" && open.Visible)
					{
						object dialog = open.GetType().GetField("owner", flags).GetValue(open);
						typeof(FileDialog).GetMethod("SetFileAndDirectory", flags).Invoke(dialog, new object[] { file });
						open.BeginInvoke((Action)((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(dialog)).PerformClick);
					}
					else if (open.GetType().Name == "MessageBoxForm")
					{
						said += open.GetType().GetField("msgbox_text", flags).GetValue(open);
						open.Close();
					}
				}
			};
			answer.Start();
			((ToolStripMenuItem)typeof(FormMain).GetField(entry, flags).GetValue(form)).PerformClick();
			answer.Dispose();
			return said;
		}

		[Fact]
		public void TheCertificateExportHoldsTheMaskedPanAndTheVerdict()
		{
			AfterShippedRun((form, file) =>
			{
				Export(form, "exportCertificateToolStripMenuItem", file + ".html");
				string certificate = File.ReadAllText(file + ".html");
				Assert.Contains("476173******0010", certificate);
				Assert.Contains(">PASS<", certificate);
			});
		}

		[Fact]
		public void TheReportExportWritesThePdf()
		{
			AfterShippedRun((form, file) =>
			{
				foreach (string tool in new[] { "PDFProcessor.exe", "IronPdf.dll" })
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool), Path.Combine(FormMain.m_sAppPath, tool));
				Export(form, "exportTestReportToolStripMenuItem", file + ".pdf");
				// the converter is not waited for
				string text = "";
				for (DateTime end = DateTime.Now.AddSeconds(60); !text.Contains("Scenario Payment") && DateTime.Now < end; form.Pause(500))
					text = File.Exists(file + ".pdf") ? PDFProcessorTests.PdfText(file + ".pdf", null) : "";
				Assert.Contains("Scenario Payment - card 476173******0010", text);
			});
		}

		[Fact]
		public void AReportTypeTheRunDidNotBuildIsSaidToBeMissing()
		{
			AfterShippedRun((form, file) =>
			{
				foreach (string ext in new[] { ".rtf", ".xml" })
				{
					Assert.Equal("This report type was not produced by the test.", Export(form, "exportTestReportToolStripMenuItem", file + ext));
					Assert.False(File.Exists(file + ext));
				}
			});
		}

		[Fact]
		public void FindOnTheReportTabMarksTheReportItShows()
		{
			AfterShippedRun((form, file) =>
			{
				form.tabControl1.SelectedIndex = (int)FormMain.MainScreenMode.SCREEN_REPORT;
				AroundTests.Search(AroundTests.OpenFind(form), "Alice", false, false);
				Assert.Contains("<span style=\"background-color: yellow\">Alice</span>", File.ReadAllText(FormMain.m_sHtmlPath + "/testreport.htm"));
			});
		}

		[Fact]
		public void TheScenarioModeDecidesWhichStagesRunAndTheVerdict()
		{
			FormMain form = Start();
			string root = FormMain.mGenSetAccess.GetDefaultProfileDirectory();
			ProfileDefinition profile = new ProfileDefinition();
			profile.sequence.Add(root + "\\Terminals\\pay.xrt");
			profile.sequence.Add(root + "\\Analysers\\anal.xra");
			string expired = Records.Replace("491231", "200101");	// the payment stage passes, the analyser fails
			string noPan = Track2 + "<prim><tag>5F24</tag><value>491231</value></prim>";	// the payment stage fails, the analyser passes

			foreach (var run in new[] {
				new { mode = ProfileDefinition.SequenceMode.AlwaysComplete, card = noPan, analysed = true, pass = false },
				new { mode = ProfileDefinition.SequenceMode.StopOnFail, card = noPan, analysed = false, pass = false },
				new { mode = ProfileDefinition.SequenceMode.StopOnFail, card = expired, analysed = true, pass = false },
				new { mode = ProfileDefinition.SequenceMode.StopOnPass, card = expired, analysed = false, pass = true },
				new { mode = ProfileDefinition.SequenceMode.StopOnPass, card = noPan, analysed = true, pass = true } })
			{
				profile.mode = run.mode;
				Insert(run.card);
				form.RunScenario(profile);
				Assert.Equal(run.analysed, Tree().Contains("Analyser"));
				Assert.Equal(run.pass ? SummaryScreen.TestDecisionState.PASS : SummaryScreen.TestDecisionState.FAIL, FormMain.summary.Decision);
			}
			// stop on pass shows the stage that passed alone
			Assert.Equal(string.Empty, FormMain.summary.longErrorList);

			// a stage whose script is missing says so in a box titled with its name, and the others run
			File.WriteAllText(root + "/Terminals/missing.xrt", "<cpt_test_stage><type>G</type><script>missing.tcl</script></cpt_test_stage>");
			profile.sequence.Insert(1, root + "\\Terminals\\missing.xrt");
			profile.mode = ProfileDefinition.SequenceMode.AlwaysComplete;
			Insert(Records);
			string said = "";
			Timer close = new Timer { Interval = 100 };
			close.Tick += delegate
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Text == "missing").ToList())
				{
					// Mono's message box keeps its text in a field of its own
					said += open.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(open);
					open.Close();
				}
			};
			close.Start();
			form.RunScenario(profile);
			close.Stop();
			Assert.Equal("Test Script File missing.tcl Not Found\r\nEditor Layout File Not Found", said);
			Assert.Contains("Analyser", Tree());
			Assert.Equal(SummaryScreen.TestDecisionState.PASS, FormMain.summary.Decision);
		}

		static Control[] Controls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c))).ToArray();
		}
	}
}
