// CPV and GPR scheme validation: ICS entry, CPV tests from the tables, card image import, GPR ICS dialog.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class CPVTests : IDisposable
	{
		readonly string dir = FormMainTests.CopyAppFolder(), cwd = Directory.GetCurrentDirectory();
		readonly FormMain form;
		readonly uint authorisations = Permissions.authorisations;
		readonly PVT_Utility pvt = FormMain.pvtUtility;

		// The program started behind the licence check with the CPV and GPR licence flags, on a copy
		// of its data and the shipped CPV tables
		public CPVTests()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories).Where(f => f.Contains("NortaVex")))
			{
				string copy = dir + file.Substring(bin.TrimEnd('/').Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			form = new FormMain(dir);
			Permissions.authorisations |= (uint)cpvAuths.McCpv | (uint)cpvAuths.Gccpvr;
			form.StartMainWindow();
			FormMain.pvtUtility = null;
		}

		public void Dispose()
		{
			form.Dispose();
			Permissions.authorisations = authorisations;
			FormMain.pvtUtility = pvt;
			Directory.SetCurrentDirectory(cwd);
			Directory.Delete(dir, true);
		}

		// Acts on the next modal dialog of type T once it shows
		static void WhenShown<T>(Action<T> act) where T : Form
		{
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog != null)
				{
					timer.Dispose();
					act(dialog);
				}
			};
			timer.Start();
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		XmlElement[] Results()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Directory.GetFiles(dir + "/CPV_Results").Single());
			return doc.DocumentElement.SelectNodes("TEST").Cast<XmlElement>().ToArray();
		}

		static string Summary(XmlElement[] tests)
		{
			return string.Join(" ", tests.Select(t => t.GetAttribute("ID") + "=" + t.GetAttribute("RESULT")));
		}

		[Fact]
		public void IcsEnteredFromTclWritesCpvTestsThatRunOnTheCardTested()
		{
			WhenShown<PVT_UserSelect>(d =>
			{
				Find<ComboBox>(d, "comboBox_Brand").SelectedItem = "MasterCard";	// the tables hold one ICS for it
				Find<NumericUpDown>(d, "textBoxCVCOffset_1").Value = 3;
				Find<NumericUpDown>(d, "textBoxCVCOffset_2").Value = 4;
				Find<Button>(d, "buttonOK").PerformClick();
			});
			Assert.Equal("1", FormMain.tcl.Command("ShowICSDialog {App 1}"));

			// The tags of the card tested last: PAN, AIP with SDA; no expiry date, no CVM list
			FormMain.tcl.SetVar("tagarray(5A)", new byte[] { 0x54, 0x13, 0x33, 0x00 });
			FormMain.tcl.SetVar("tagarray(82)", new byte[] { 0x40, 0x00 });
			Assert.Equal("", FormMain.tcl.RunScript(dir + "/scripts\\CPV_Tests.tcl"));
			XmlElement[] tests = Results();
			Assert.Equal("MCW_001=pass MCW_002=fail MCW_004=warning MCW_005=pass", Summary(tests));
			Assert.Equal("Expiration Date missing: Tag 5F24 missing", tests[1].InnerText);
			Assert.Contains("set sXR_CVC1_Offset(2) \"4\"", File.ReadAllText(dir + "/scripts/CPV_Tests.tcl"));
			Assert.Contains("<BRAND>MasterCard</BRAND>", File.ReadAllText(dir + "/Log/CPV_ICS.xml"));
		}

		[Fact]
		public void CardImageImportedIsTestedPerApplication()
		{
			File.WriteAllText(dir + "/made.xml", "<CARD_IMAGE><HEADER><CARD_NAME>Test Card</CARD_NAME></HEADER><CARD><CONTACT>"
				+ "<APPLICATION AID=\"A0000000041010\"><ICS><BRAND>MasterCard</BRAND><DOMESTIC>NO</DOMESTIC><PROFILE>Credit</PROFILE>"
				+ "<PIN_ENCRYPTED>NO</PIN_ENCRYPTED><CAM>SDA</CAM><PLATFORM>EMV Chip</PLATFORM><OFFSETCVC1TRACK1>0</OFFSETCVC1TRACK1>"
				+ "<OFFSETCVC1TRACK2>0</OFFSETCVC1TRACK2></ICS><COMMANDS/><DATA_ELEMENTS><TAGS><ELEM TAG=\"5A\" VALUE=\"5413330089010012\"/>"
				+ "<ELEM TAG=\"5F24\" VALUE=\"301231\"/><ELEM TAG=\"8E\" VALUE=\"00\"/><ELEM TAG=\"82\" VALUE=\"0000\"/></TAGS></DATA_ELEMENTS>"
				+ "</APPLICATION></CONTACT></CARD><TRAILER><SIGNATURE></SIGNATURE></TRAILER></CARD_IMAGE>");
			FormMain.engineeringLog.AddSignature(dir + "/made.xml", dir + "/image.xml", false);

			form.ImportCPVImage(dir + "/image.xml");
			Assert.Equal("MCW_001=pass MCW_002=pass MCW_004=pass MCW_005=fail", Summary(Results()));
			XmlDocument doc = new XmlDocument();
			doc.Load(Directory.GetFiles(dir + "/CPV_Results").Single());
			Assert.Equal("Test Card", doc.DocumentElement["CARD_NAME"].InnerText);
			Assert.Equal("Application 1", doc.DocumentElement["APPLICATION"].InnerText);
			Assert.Equal("", form.CPVImportFileName);
		}

		[Fact]
		public void GprIcsDialogExistsOnlyWithItsLicenceFlagAndWritesItsVariables()
		{
			Permissions.authorisations &= ~(uint)cpvAuths.Gccpvr & ~(uint)cpvAuths.McCpv;
			FormMain.tcl.Refresh();
			Assert.Equal("", FormMain.tcl.Command("info commands ShowGPICSDialog"));
			Assert.Equal("", FormMain.tcl.Command("info commands ShowICSDialog"));
			Permissions.authorisations |= (uint)cpvAuths.Gccpvr;
			FormMain.tcl.Refresh();

			FormMain.tcl.SetVar("vpvSpec", "L 2");
			WhenShown<GPR_ICS>(d =>
			{
				Find<ComboBox>(d, "comboBoxBrand").SelectedIndex = 1;
				Find<Button>(d, "buttonOK").PerformClick();
			});
			Assert.Equal("1", FormMain.tcl.Command("ShowGPICSDialog {Card 1}"));
			Assert.Equal("L 1", FormMain.tcl.GetVar("visaBrand"));
			Assert.Equal("L 2", FormMain.tcl.GetVar("vpvSpec"));
		}

		// The ICS chooses tests by Type through Criterias; a standard profile's criterias to remove drop tests
		// by Type pattern; Deleted tests and tests of other Types are left out; an unknown ICS gives no tests.
		[Fact]
		public void CriteriaOfTheIcsSelectTheTests()
		{
			Assert.True(FormMain.LoadPVTUtility(false, null, null));
			PVT_Utility pvt = FormMain.pvtUtility;
			string[] ics = { "Not Supported", "MasterCard", "NO", "Credit", "NO", "SDA", "EMV Chip", "No", "NO", "1", "2" };
			Assert.Equal(0, pvt.WrTestsFile_ICS(ics));
			string tests = File.ReadAllText(dir + "/scripts/CPV_Tests.tcl");
			Assert.Equal(new[] { "MCW_001", "MCW_002", "MCW_004", "MCW_005" }, TestIds(tests));
			Assert.Contains("set sRes [CPV_BitSet 82 1 7]\nCPV_Result \"MCW_005\" \"fail\" 82", tests.Replace("\r", ""));
			Assert.Contains("CPV_Result \"MCW_004\" \"warning\" 8E", tests);
			Assert.Equal("The Application Interchange Profile must announce SDA", pvt.TestColumnInfo("MCW_005", "Description"));
			Assert.Equal("7", pvt.TestColumnInfo("MCW_005", "Bit"));

			pvt.criteriasToRemove = "\"CRED*\"";
			ics[0] = "SP1.1";
			Assert.Equal(0, pvt.WrTestsFile_ICS(ics));
			Assert.Equal(new[] { "MCW_001", "MCW_002", "MCW_005" }, TestIds(File.ReadAllText(dir + "/scripts/CPV_Tests.tcl")));

			ics[1] = "Maestro";
			ics[5] = "O'Neil";
			Assert.Equal((ushort)PVT_Utility.errCodes.ERR_LOADING_CRITERIAS_XML, pvt.WrTestsFile_ICS(ics));
			tests = File.ReadAllText(dir + "/scripts/CPV_Tests.tcl");
			Assert.Empty(TestIds(tests));
			Assert.Contains("INVALID ICS DATA", tests);
		}

		static string[] TestIds(string script)
		{
			return script.Split('\n').Where(l => l.StartsWith("CPV_Result")).Select(l => l.Split('"')[1]).ToArray();
		}

		// An image signed on export passes the check; a changed byte, another vector or no signature fail it
		[Fact]
		public void ImageSignatureCheck()
		{
			EngLog log = FormMain.engineeringLog;
			File.WriteAllText(dir + "/made.xml", "<CARD_IMAGE><HEADER><CARD_NAME>5413330089010012</CARD_NAME></HEADER><CARD/>"
				+ "<TRAILER><SIGNATURE></SIGNATURE></TRAILER></CARD_IMAGE>");
			log.AddSignature(dir + "/made.xml", dir + "/image.xml", false);
			log.AddSignature(dir + "/made.xml", dir + "/cpt.xml", true);
			Assert.False(log.BadSignature(dir + "/image.xml"));
			Assert.True(log.BadSignature(dir + "/image.xml", true));
			Assert.False(log.BadSignature(dir + "/cpt.xml", true));
			Assert.True(log.BadSignature(dir + "/cpt.xml"));

			File.WriteAllText(dir + "/changed.xml", File.ReadAllText(dir + "/image.xml").Replace("0012", "0013"));
			Assert.True(log.BadSignature(dir + "/changed.xml"));
			Assert.True(log.BadSignature(dir + "/made.xml"));
			File.WriteAllText(dir + "/unsigned.xml", "<CARD_IMAGE><HEADER><CARD_NAME>5413330089010012</CARD_NAME></HEADER></CARD_IMAGE>");
			Assert.True(log.BadSignature(dir + "/unsigned.xml"));
		}
	}
}
