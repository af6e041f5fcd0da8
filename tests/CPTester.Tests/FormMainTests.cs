// The program's start behind the licence check, its main window, its error report, and the text
// rules the start and the saved files rest on.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class FormMainTests
	{
		// A copy of the program's data folder (the build puts it beside the tests), so the start
		// writes nothing there; with a reader setup saved with no reader, so the start asks for none.
		internal static string CopyAppFolder()
		{
			string app = ToolRunner.TempFolder();
			foreach (string item in new[] { "genset.xml", "entext.txt", "html", "Liveries", "Log", "scripts", "specs", "LocalProfiles", "batchdata" })
				Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item), Path.Combine(app, item));
			File.WriteAllText(Path.Combine(app, "readercollection.xml"), "<CardReaders/>");
			return app;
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

		// The start from behind the licence check: settings and readers, then the licence flags
		// the test gives, then the main window.
		internal static void RunStart(string app, uint licence, Action<FormMain> check)
		{
			string cwd = Directory.GetCurrentDirectory();
			FormMain form = null;
			try
			{
				form = new FormMain(app);
				Permissions.Clear();
				Permissions.authorisations |= licence;
				form.StartReaders();
				form.StartMainWindow();
				check(form);
			}
			finally
			{
				Permissions.Clear();
				FormMain.initComplete = false;
				FormMain.cardReader.Clear();
				FormMain.selectedReaders = new[] { -1, -1, -1, -1 };
				FormMain.readerSets = new CardReaderSet[2];
				FormMain.currentReader = null;
				Directory.SetCurrentDirectory(cwd);
				form?.Dispose();
				Directory.Delete(app, true);
			}
		}

		[Fact]
		public void StartSetsPathsSettingsAndTexts()
		{
			string app = CopyAppFolder();
			string genset = Path.Combine(app, "genset.xml");
			// Saved cards plain, card index encrypted; hyperlinks banned.
			File.WriteAllText(genset, File.ReadAllText(genset).Replace("<Tabstops>7<", "<Tabstops>5<").Replace("<HyperLinks>1<", "<HyperLinks>0<"));

			RunStart(app, 0, form =>
			{
				Assert.Same(form, FormMain.currentInstance);
				Assert.Same(form, FormMain.mainForm);
				Assert.Equal(app, FormMain.m_sAppPath);
				Assert.Equal(Path.GetFullPath(app), Path.GetFullPath(Directory.GetCurrentDirectory()));
				Assert.Equal(Path.Combine(app, "html"), FormMain.m_sHtmlPath);
				Assert.Equal(Path.Combine(app, "scripts"), FormMain.m_sTclPath);
				Assert.Equal(Path.Combine(app, "Log"), FormMain.m_sLogPath);
				Assert.Equal(Path.Combine(app, "batchdata"), FormMain.m_sBatchPath);
				Assert.Equal(Path.Combine(app, "Liveries"), FormMain.m_sLiveriesPath);
				Assert.Equal(Path.Combine(app, "specs"), FormMain.m_sSpecPath);
				Assert.Equal(Path.Combine(app, "SavedCards"), FormMain.msMelveRelDir);
				Assert.Equal(Path.Combine(app, "pubkeys.xml"), FormMain.m_sKeyPath);
				Assert.Equal(Path.Combine(app, "Log", "lastcard.xml"), FormMain.msLastCardFile);

				Assert.Equal("0/0", FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", ""));
				Assert.False(FormMain.encryptSavedCards);
				Assert.True(FormMain.encryptCardIndex);
				Assert.True(FormMain.banHyperlinks);
				Assert.Equal("Imported Scenarios", form.importedProfileFolder);
				Assert.Equal("EMV Book 3", FormMain.SpecList[1]);

				Assert.Equal("Serial No.", FormMain.lang.GetMessage(54));
				Assert.Equal("CPTester is not authorised on this computer.", FormMain.lang.GetMessage(351));
				Assert.Equal("NULL", FormMain.lang.GetMessage(9999));

				// The window: the summary wrote the certificate, the tabs are in MainScreenMode
				// order, and the interpreter sourced lang.tcl from the scripts folder.
				Assert.True(File.Exists(Path.Combine(app, "html", "TESTCERT.html")));
				Assert.Equal(5, form.tabControl1.TabPages.Count);
				Assert.Same(form.treeViewDetailedResults.Parent, form.tabControl1.TabPages[(int)FormMain.MainScreenMode.SCREEN_TREE]);
				Assert.Same(form.webBrowserReport.Parent, form.tabControl1.TabPages[(int)FormMain.MainScreenMode.SCREEN_REPORT]);
				Assert.Equal("entext.txt", FormMain.tcl.Command("set cptLanguage"));
				Assert.True(FormMain.initComplete);
			});
		}

		[Fact]
		public void NoLicenceLeavesLicensedFeaturesOff()
		{
			string[] licensedCommands = { "DES", "AES", "ShowGPICSDialog", "GetGPRTestCase", "GetGPRResultsFolder", "ShowICSDialog", "GetCPVTestInfo", "GetCPVVersion", "GetVEPARTransaction" };
			RunStart(CopyAppFolder(), 0, form =>
			{
				Assert.Equal(0u, Permissions.authorisations);
				foreach (string feature in Permissions.AuthorisationsLookup.Keys)
					Assert.Equal(0, Permissions.Authorised(feature));
				foreach (string command in licensedCommands)
					Assert.Equal("", FormMain.tcl.Command("info commands " + command));

				// The same interpreter built with the flags on has them.
				Permissions.authorisations |= (uint)(cpvAuths.HostSim | cpvAuths.Gccpvr | cpvAuths.McCpv | cpvAuths.Vepar);
				TclInterpreter licensed = new TclInterpreter(form);
				foreach (string command in licensedCommands)
					Assert.Equal(command, licensed.Command("info commands " + command));
			});
		}

		[Fact]
		public void ErrorAfterStartIsShownAndLogged()
		{
			RunStart(CopyAppFolder(), 0, form =>
			{
				// Closes each error report once it shows.
				System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
				int shown = 0;
				closer.Tick += (s, e) =>
				{
					foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f is ErrorDisplay).ToList())
					{
						shown++;
						open.Close();
					}
				};
				closer.Start();

				Program.ReportError("first failure", false);
				// An exception in one of the window's event handlers goes the same way.
				Application.OnThreadException(new InvalidOperationException("second failure"));
				closer.Stop();

				Assert.Equal(2, shown);
				string log = string.Concat(Directory.GetFiles(FormMain.m_sLogPath, "ERR_*.txt").Select(File.ReadAllText));
				Assert.Contains("first failure", log);
				Assert.Contains("second failure", log);
				Assert.Contains("Serial No. 0/0", log);
				Assert.Contains("Software version: " + FormMain.swVersion, log);
			});
		}

		[Fact]
		public void XmlTextComesBackUnchanged()
		{
			string[] texts = { "A & B <c> \"q\" 'a'", "end ]]> of data", "R&D\\stage one.xrt", "", "&lt; is not <" };
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r><e/><n/><c/></r>");
			foreach (string text in texts)
			{
				// Attribute values set through the DOM (escaped once more by it), CDATA as the
				// profile stages are written, and element text written raw as the profile notes
				// are: the parser decodes that once before UnConvert, so text that itself holds an
				// entity does not survive it.
				((XmlElement)doc.DocumentElement.SelectSingleNode("e")).SetAttribute("v", FormMain.ConvertStringForXML(text, false));
				doc.DocumentElement.SelectSingleNode("c").InnerXml = "<![CDATA[" + FormMain.ConvertStringForXML(text, true) + "]]>";
				doc.DocumentElement.SelectSingleNode("n").InnerXml = FormMain.ConvertStringForXML(text, false);
				XmlDocument back = new XmlDocument();
				back.LoadXml(doc.OuterXml);
				Assert.Equal(text, FormMain.UnConvertStringForXML(((XmlElement)back.DocumentElement.SelectSingleNode("e")).GetAttribute("v")));
				Assert.Equal(text, FormMain.UnConvertStringForXML(back.DocumentElement.SelectSingleNode("c").InnerText));
				Assert.Equal(text.Replace("&lt;", "<"), FormMain.UnConvertStringForXML(back.DocumentElement.SelectSingleNode("n").InnerText));
			}
		}

		[Fact]
		public void HtmlAndColourTextRules()
		{
			Assert.Equal("see item and X, <abbr>k</abbr>", FormMain.RemoveHyperlinks("see <a href=\"tree:12\">item</a> and <A HREF='x'>X</A>, <abbr>k</abbr>"));
			Assert.Equal("Tom & Jerry <1>", FormMain.DeTokenHTML("<b>Tom &amp; Jerry</b> &lt;1&gt;"));
			Assert.Equal("plain text", FormMain.DeTokenHTML("plain text"));
			Assert.Equal(Color.FromArgb(240, 8, 16).ToArgb(), FormMain.GetColorFromText("240  8 16").ToArgb());
		}
	}
}
