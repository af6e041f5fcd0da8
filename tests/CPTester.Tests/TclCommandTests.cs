// The Tcl commands the test scripts call (TclInterpreter's registered commands), each family run
// from a script through the interpreter the program's start makes, and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using R = CPTester.CCardReader.SupportedReaders;

namespace CPTester.Tests
{
	// The program started once behind the licence check, with host simulation (DES, AES),
	// contactless, the card simulator, CAT tracing and VEPAR licensed, on a copy of its data folder.
	public class TclProgram : IDisposable
	{
		public const uint Licence = (uint)(cpvAuths.HostSim | cpvAuths.Contactless | cpvAuths.CardSim | cpvAuths.Cat | cpvAuths.Vepar);
		public readonly string app;
		public readonly FormMain form;
		readonly string cwd = Directory.GetCurrentDirectory();

		public TclProgram()
		{
			app = ToolRunner.TempFolder();
			foreach (string item in new[] { "genset.xml", "entext.txt", "html", "Liveries", "Log", "scripts", "specs", "LocalProfiles" })
				Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item), Path.Combine(app, item));
			// A script manifest, read at the start for GetScriptVersion
			File.WriteAllText(Path.Combine(app, "scripts", "emv.xml"), "<ScriptManifest><Header><title>EMV</title><version>4.3.1</version><created>01-06-2018</created></Header></ScriptManifest>");
			File.WriteAllText(Path.Combine(app, "readercollection.xml"), "<CardReaders/>");
			form = new FormMain(app);
			Permissions.Clear();
			Permissions.authorisations |= Licence;
			form.StartReaders();
			form.StartMainWindow();
			form.currentProfile = Path.Combine(app, "LocalProfiles", "Profiles", "Payment.xrm");
			// The window does not place the reader pictures yet on this branch.
			if (form.pictureBoxReader1 == null)
			{
				form.pictureBoxReader1 = new PictureBox();
				form.pictureBoxReader2 = new PictureBox();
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

		public void Dispose()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
				f.Dispose();
			Permissions.Clear();
			FormMain.initComplete = false;
			FormMain.currentReader = null;
			FormMain.readerSets = new CardReaderSet[2];
			Directory.SetCurrentDirectory(cwd);
			form.Dispose();
			Directory.Delete(app, true);
		}
	}

	[Collection("Program")]
	public class TclCommandTests : IClassFixture<TclProgram>
	{
		const string CardXml = "<cardsim><magstripe><track2>4761739001010010=25121010000000000000</track2></magstripe><chip>"
			+ "<atr><cold>3B6800000073C84013009000</cold></atr>"
			+ "<application id='A0000000031010' select='hex'><fci><prim><tag>84</tag><value>A0000000031010</value></prim></fci>"
			+ "<gpo><aip>1800</aip><afl>01 01 01 00</afl></gpo>"
			+ "<file sfi='1'><record id='1'><prim><tag>5A</tag><value>4761739001010010</value></prim>"
			+ "<prim><tag>8C</tag><value>9F02069F03069F1A0295055F2A029A039C019F3704</value></prim></record></file>"
			+ "<getdata><prim><tag>9F36</tag><value>0001</value></prim></getdata>"
			+ "<cryptogram><version>0A</version><mdkcrypt>0123456789ABCDEFFEDCBA9876543210</mdkcrypt></cryptogram>"
			+ "</application></chip></cardsim>";

		readonly TclProgram program;

		public TclCommandTests(TclProgram program)
		{
			this.program = program;
		}

		static string Tcl(string script)
		{
			return FormMain.tcl.Command(script);
		}

		// The script's result, or "error: message" when it fails
		static string Try(string script)
		{
			return Tcl("if {[catch {" + script + "} r]} {set r \"error: $r\"} else {set r}");
		}

		string App(string name)
		{
			return Path.Combine(program.app, name);
		}

		// Runs the script while a timer answers the first modal dialog it opens.
		static string Answer(string script, Action<Form> answer)
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (dialog != null)
				{
					timer.Stop();
					answer(dialog);
				}
			};
			timer.Start();
			try
			{
				return Tcl(script);
			}
			finally
			{
				timer.Dispose();
			}
		}

		static void Press(Form dialog, string button)
		{
			((Button)dialog.Controls[button]).PerformClick();
		}

		// A simulator reader as the reader setup opens it, with the test card in it
		CSimReader Simulator(bool contactless)
		{
			File.WriteAllText(App("card.xml"), CardXml);
			CSimReader sim = (CSimReader)FormMain.OpenCardReader(contactless ? R.CT_CARD_SIM_CONTACTLESS : R.CT_CARD_SIM_CONTACT, "Reader Setup Add");
			sim.InsertCard(App("card.xml"));
			return sim;
		}

		// The contactless simulator's prompt pictures, each a different size
		void ReaderPictures()
		{
			for (int i = 0; i < 5; i++)
				using (Bitmap b = new Bitmap(i + 1, 1))
					b.Save(App("html/ccclg" + i + ".gif"), ImageFormat.Gif);
		}

		static string[] Lines()
		{
			return FormMain.currentInstance.treeViewDetailedResults.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		static byte[] Hex(string s)
		{
			return TclInterpreter.Hex2Binary(s);
		}

		[Fact]
		public void EnvironmentAndSettingsCommands()
		{
			Assert.Equal(FormMain.m_sTclPath + "\\lang.tcl", Tcl("scriptpath lang.tcl"));
			Assert.Equal(FormMain.m_sHtmlPath, Tcl("htmlpath"));
			Assert.Equal("Test Lab", Tcl("SettingString Installation Location"));
			// A fourth argument writes the setting to genset.xml, returning the old value
			Assert.Equal("", Tcl("SettingString GENERAL ScriptNote {from Tcl}"));
			Assert.Equal("from Tcl", new CGeneralSettingsAccess(App("genset.xml")).GetConfigString("GENERAL", "ScriptNote", ""));
			Assert.Equal("3", Tcl("ProgSettings"));
			Assert.Equal("entext.txt", Tcl("GetCPTLanguage"));
			Assert.Equal("EMV Book 3|missing", Tcl("return [GetSpecName 1]|[GetSpecName 77]"));
			// The scenario's stage settings set the variable
			Assert.Equal("\"A0000000031010\" ", Tcl("GetVariableValueList aid"));

			string text = App("Log/utf8.txt");
			Tcl("WriteUTF_8 {" + text + "}; WriteUTF_8 {" + text + "} \"caf\u00e9 \"; WriteUTF_8 {" + text + "} {(GB2312)C4E3BAC3!}");
			Assert.Equal("caf\u00e9 \u4f60\u597d!", File.ReadAllText(text, Encoding.UTF8));

			string messages = App("Log/cn.txt");
			File.WriteAllText(messages, "M01 \u4f60\u597d\nM02 x\n", Encoding.GetEncoding("gb2312"));
			Assert.Equal("\u4f60\u597d|NA", Tcl("return [encoding convertfrom gb2312 [GetMessageGB2312 {" + messages + "} M01]]|[GetMessageGB2312 {" + messages + "} M03]"));

			Stopwatch wait = Stopwatch.StartNew();
			Tcl("delay 100");
			Assert.InRange(wait.ElapsedMilliseconds, 100, 5000);
		}

		[Fact]
		public void BinaryAndTlvHelperCommands()
		{
			Tcl("array unset tagarray; array unset mytags");
			Assert.Equal("00 FF 10 |00FF|3|01 02 03 |03 04 05 |258|F0 0F ", Tcl("set d [makebinary 00FF10]; set e [makebinary 0102030405];"
				+ "return \"[hexstring $d]|[hexstring $d 2 0]|[blength $d]|[hexstring [brange $e 0 2]]|[hexstring [brange $e 2 end]]|[DecimalValue $e 0 2]|[hexstring [inverse [makebinary 0FF0]]]\""));
			// The FCI of a directory: the tags, each with its nesting level, and their values in tagarray
			Assert.Equal("84 0 A5 0 88 1 5F2D 1 ", Tcl("DecodeTLV [makebinary 6F1A840E315041592E5359532E4444463031A5088801025F2D02656E]"));
			Assert.Equal("1PAY.SYS.DDF01|en|02", Tcl("return $tagarray(84)|$tagarray(5F2D)|[hexstring $tagarray(88) 0 0]"));
			// extracttags decodes the same way; tags seen before are marked R
			Assert.Equal("84 0 R84 0 A5 0 RA5 0 88 1 R88 1 5F2D 1 R5F2D 1 ", Tcl("extracttags [makebinary 6F1A840E315041592E5359532E4444463031A5088801025F2D02656E]"));
			// SetTagArray names another array and returns the one before
			Assert.Equal("tagarray|5A 0 |mytags|4761739001010010", Tcl("set old [SetTagArray mytags]; set t [DecodeTLV [makebinary 700A5A084761739001010010]];"
				+ "return $old|$t|[SetTagArray]|[hexstring $mytags(5A) 0 0]"));
			Assert.Equal("9F02 9F03 9F1A 95 5F2A 9A 9C 9F37", Tcl("splitDOL [makebinary 9F02069F03069F1A0295055F2A029A039C019F3704]"));
		}

		[Fact]
		public void TlvDecodingAndDolSplitting()
		{
			Tcl("array unset tagarray");
			// Records without the outer template, with noheader
			Assert.Equal("5A 0 5F24 0 ", Tcl("DecodeTLV [makebinary 5A0847617390010100105F2403491231] noheader"));
			// A value longer than its data is cut and marked L, at the level where it is
			Assert.Equal("5A 0 L5A 0 ", Tcl("array unset tagarray; DecodeTLV [makebinary 700A5A0C47617390010100100000]"));
			Assert.Equal("L70 0 5A 0 ", Tcl("array unset tagarray; DecodeTLV [makebinary 700A5A020102]"));
			Assert.Equal("0102", Tcl("hexstring $tagarray(5A) 0 0"));
			// A long-form length that did not need it is listed in longLenTags
			Assert.Equal("5A 0 |70 ", Tcl("array unset tagarray; return \"[DecodeTLV [makebinary 70810A5A084761739001010010]]|$longLenTags\""));
			// Padding after the data is reported with ShowPadding only
			Assert.Equal("5A 0 ", Tcl("array unset tagarray; DecodeTLV [makebinary 700A5A084761739001010010FFFF]"));
			Assert.Equal("5A 0  FF", Tcl("array unset tagarray; DecodeTLV [makebinary 700A5A084761739001010010FFFF] ShowPadding"));
			Assert.Equal("", Tcl("DecodeTLV [makebinary 5A01]"));
			// The old decoder also records where each tag is
			Assert.Equal("5A 0 5F24 0 |2 11", Tcl("array unset tagarray; set UseOldDecoder 1; set r [extracttags [makebinary 70105A0847617390010100105F2403491231]];"
				+ "set UseOldDecoder 0; return $r|$tagpos(5A)"));

			// A DOL: two-byte tags where the first byte ends in 1F; -lengths keeps each length
			Assert.Equal("9F02 06 95 05 9C 01", Tcl("splitDOL [makebinary 9F020695059C01] -lengths"));
			Assert.Equal("9F02 06 95 00", Tcl("splitDOL [makebinary 9F020695] -lengths"));
			Assert.Equal("9F37 DF01", Tcl("splitDOL [makebinary 9F3704DF0102]"));
		}

		[Fact]
		public void HexAndBinaryConversions()
		{
			Assert.Equal(new byte[] { 0x0A, 0x0B, 0xFF }, Hex("0A 0b-FF"));
			Assert.Equal(new byte[] { 0x01, 0x02, 0xFF, 0xFF }, TclInterpreter.Hex2Binary("0102", 4, "FF"));
			Assert.Equal(new byte[] { 0x01, 0x02 }, TclInterpreter.Hex2Binary("010203", 2));
			Assert.Equal(new byte[] { 0xAB }, Hex("ABC"));
			Assert.Empty(Hex(""));
			Assert.Equal(31, TclInterpreter.String2Int("0x1F", false));
			Assert.Equal(31, TclInterpreter.String2Int("1F", true));
			Assert.Equal(12, TclInterpreter.String2Int("12", false));
			Assert.Equal(0, TclInterpreter.String2Int("zz", false));
			Assert.Equal("\u00ff\u0001A", TclInterpreter.Byte2String(new byte[] { 0xFF, 0x01, 0x41 }));
			Assert.Equal(new byte[] { 0xFF, 0x01, 0x41 }, TclInterpreter.String2Byte("\u00ff\u0001A"));

			// makebinary: a length pads with 00 or the pad given (one digit doubled), or cuts
			Assert.Equal("12 00 00 |12 77 77 |12 A5 A5 |12 ", Tcl("return \"[hexstring [makebinary 12 3]]|[hexstring [makebinary 12 3 7]]|[hexstring [makebinary 12 3 A5]]|[hexstring [makebinary 1234 1]]\""));
			// brange: the last index is held to the data, a first past the last gives it all
			Assert.Equal("02 03 |01 02 03 ", Tcl("set d [makebinary 010203]; return \"[hexstring [brange $d 1 9]]|[hexstring [brange $d 2 1]]\""));
			// DecimalValue: big-endian, at most 4 bytes, the length held to the data
			Assert.Equal("4294967295|513", Tcl("return \"[DecimalValue [makebinary FFFFFFFF]]|[DecimalValue [makebinary 000201] 1 3]\""));
			Assert.Equal("error: Value too large to represent", Try("DecimalValue [makebinary 0102030405]"));
			Assert.Equal("0", Tcl("blength {}"));
		}

		[Fact]
		public void ReaderAndCardCommands()
		{
			CardReaderSet contact = new CardReaderSet(Simulator(false), null, 1);
			FormMain.currentReader = FormMain.readerSets[0] = contact;
			FormMain.readerSets[1] = new CardReaderSet(Simulator(true), null, 1);
			ReaderPictures();
			program.form.treeViewDetailedResults.Nodes.Clear();
			// With the card held, each exchange is a line of the results window.
			program.form.holdcard = true;
			try
			{
				Assert.Equal("1|3B 68 00 00 00 73 C8 40 13 00 90 00 |33|1|0", Tcl("return \"[reader status]|[hexstring [reader activate]]|[reader capabilities]|"
					+ "[reader capabilities EMV_CONTACT]|[reader capabilities CONTACTLESS]\""));
				Assert.Equal("|4761739001010010=25121010000000000000|1", Tcl("reader magread; return \"$magtrack(1)|$magtrack(2)|$trackdata\""));
				Assert.Equal("6F 09 84 07 A0 00 00 00 03 10 10 90 00 |00A4040007", Tcl("return \"[hexstring [card Select [makebinary A0000000031010]]]|$selectAPDU\""));
				Assert.Equal("80 06 18 00 08 01 01 00 90 00 ", Tcl("hexstring [card GetProcOptions]"));
				Assert.Equal("70 21 5A 08 47 61 73 90 01 01 00 10 8C 15 9F 02 06 9F 03 06 9F 1A 02 95 05 5F 2A 02 9A 03 9C 01 9F 37 04 90 00 ", Tcl("hexstring [card ReadRecord 1 1]"));
				Assert.Equal("9F 36 02 00 02 90 00 ", Tcl("hexstring [card getdata 0x9F36]"));
				Assert.Equal("80 13 80 00 02 |80AE80001D", Tcl("return \"[hexstring [brange [card GenerateAC 2 [makebinary 0000000010000000000000000826000000000008262501010012345678]] 0 4]]|$lastGenac\""));
				// The other commands as the card gets them
				Tcl("card Select [makebinary A000000003] next; card GetProcOptions [makebinary 0826]; card Verify 0x80 [makebinary 241234FFFFFFFFFF];"
					+ "card GetChallenge 8; card InternalAuthenticate [makebinary 01020304]; card ExternalAuthenticate [makebinary 1122334455667788];"
					+ "card AppBlock 2 [makebinary CAFEBABE]; card AppUnblock 1; card CardBlock 1 [makebinary 01020304]; card PinChangeUnblock 2 1 [makebinary AABB];"
					+ "card Command [makebinary 00B2010C00]");
				string[] sent = Lines().Where(l => l.StartsWith("<snd>")).Skip(5).Select(l => l.Substring(6)).ToArray();
				Assert.Equal(new[] { "00 A4 04 02 05 A0 00 00 00 03 00", "80 A8 00 00 04 83 02 08 26 00", "00 20 00 80 08 24 12 34 FF FF FF FF FF",
					"00 84 00 00 08", "00 88 00 00 04 01 02 03 04 00", "00 82 00 00 08 11 22 33 44 55 66 77 88", "84 1E 00 00 04 CA FE BA BE",
					"8C 18 00 00 00", "8C 16 00 00 04 01 02 03 04", "84 24 00 01 02 AA BB", "00 B2 01 0C 00" }, sent.Select(s => s.Trim()));
				Assert.Equal("<atr> 3B 68 00 00 00 73 C8 40 13 00 90 00 ", Lines()[0]);
				Assert.Equal("error: Unknown Card Command|error: Unknown Reader Command|error: Insufficient Arguments", Tcl("catch {card Nonsense} a; catch {reader nonsense} b; catch {card ReadRecord 1} c; return \"error: $a|error: $b|error: $c\""));

				// Commands for reader hardware the simulator has not got are passed to it and answer nothing.
				Assert.Equal("", Tcl("reader led 1 on; reader settrackdata a b; reader magwrite; reader voltage 5; reader coupler 1; reader mode x; reader extended y; reader accept; reader return; reader deactivate"));
				Assert.Equal("0", Tcl("reader eject; reader status"));

				// Switching moves to the other reader set, here the contactless simulator
				Tcl("reader switchreader");
				Assert.Same(FormMain.readerSets[1], FormMain.currentReader);
				Assert.Equal("1|1", Tcl("return [reader status]|[reader capabilities CONTACTLESS]"));
				Assert.Equal(new Size(2, 1), program.form.pictureBoxReader1.Image.Size);
				Tcl("reader switchreader");
				Assert.Same(contact, FormMain.currentReader);

				// A replay answers from the recording (laid out as the engineering log writes it), in order, without the reader
				FormMain.tcl.StartSimulation("<cardtest>\n<chip>\n<atr interface=\"contact\">\n<cold>3B02</cold>\n<warm>3B03</warm>\n</atr>\n\n"
					+ "<command>\n<apdu length=\"013\" name=\"\">00A4040007A000000003101000</apdu>\n<response length=\"002\">6F00</response>\n<status>9000</status>\n</command>\n\n</chip>\n</cardtest>\n");
				try
				{
					Assert.Equal("1|3B02|3B03|6F009000|6A82|0", Tcl("return \"[reader status]|[hexstring [reader activate] 0 0]|[hexstring [reader reset] 0 0]|"
						+ "[hexstring [card Select [makebinary A0000000031010]] 0 0]|[hexstring [card ReadRecord 1 1] 0 0]|[reader eject; reader status]\""));
				}
				finally
				{
					FormMain.tcl.EndSimulation();
				}
			}
			finally
			{
				program.form.holdcard = false;
				FormMain.currentReader = null;
				FormMain.readerSets = new CardReaderSet[2];
			}
		}

		// A contactless reader that answers the mifare commands, recording each call
		class MifareReader : CCardReader
		{
			public List<string> calls = new List<string>();

			public override bool Initialise(string info) { return true; }
			public override string GetReaderInfo() { return "mifare"; }
			public override ReaderStatus GetReaderStatus() { return ReaderStatus.RS_CardPresent; }

			public override byte[] MifareCommand(MifareCommands command, int sector, int block, byte[] data)
			{
				calls.Add(command + " " + sector + " " + block + " " + (data == null ? "-" : BitConverter.ToString(data)));
				return new byte[] { (byte)calls.Count, 0x90, 0x00 };
			}
		}

		[Fact]
		public void MifareCommandsReachTheReader()
		{
			MifareReader reader = new MifareReader();
			FormMain.currentReader = new CardReaderSet(reader, null, 1);
			try
			{
				Assert.Equal("01 90 00 |02 90 00 ", Tcl("return \"[hexstring [mifare GetUID]]|[hexstring [mifare readblock 4]]\""));
				Tcl("mifare WriteUltraLite 5 [makebinary 01020304]; mifare WriteStandard 6 [makebinary 0A0B]; mifare LoadKey 1 2 [makebinary FFFFFFFFFFFF];"
					+ "mifare Authenticate 7; mifare Command [makebinary 3000]");
				Assert.Equal(new[] { "MF_GetUID 0 0 -", "MF_ReadBlock 0 4 -", "MF_WriteUltraLite 0 5 01-02-03-04", "MF_WriteStandard 0 6 0A-0B",
					"MF_LoadKey 1 2 FF-FF-FF-FF-FF-FF", "MF_Authenticate 0 7 -", "MF_ReaderSpecific 0 0 30-00" }, reader.calls);
				Assert.Equal("error: Insufficient Arguments|", Tcl("catch {mifare LoadKey 1 2} a; return \"error: $a|[mifare Unknown]\""));
				Assert.Equal(7, reader.calls.Count);
			}
			finally
			{
				FormMain.currentReader = null;
			}
		}

		[Fact]
		public void ResultsTreeCommands()
		{
			Tcl("detail NewTest");
			Tcl("set t [detail title {Card test}]; set a [detail 0 {Application A0000000031010}]; set b [detail $a {AIP 1800} -pass];"
				+ "set c [detail $a {PAN read} -warning]; set d [detail $b {CDA failed} -fail]");
			Assert.Equal("Application A0000000031010|Card test|2|1|1", Tcl("return \"[getdetail $a]|[getdetail title]|[llength [getdetail $a -children]]|"
				+ "[expr {[getdetail $b -parent] == $a}]|[expr {[getdetail title] == [getdetail $t]}]\""));
			TreeNode root = TreeNode.FromHandle(TclInterpreter.tree, TclInterpreter.treeRootItem);
			TreeNode app = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "Application A0000000031010");
			// A fail marks each parent, which opens to show it
			Assert.Equal(new[] { 3, 3, 3, 2 }, new[] { root.ImageIndex, app.ImageIndex, app.Nodes[0].ImageIndex, app.Nodes[1].ImageIndex });
			Assert.Equal(3, app.Nodes[0].Nodes[0].ImageIndex);
			Assert.True(app.IsExpanded);

			// amenddetail changes the text and the mark; no mark below that of the children
			Tcl("amenddetail $c {PAN checked} -pass; amenddetail $b {} -pass");
			Assert.Equal("PAN checked|AIP 1800", Tcl("return \"[getdetail $c]|[getdetail $b]\""));
			Assert.Equal(new[] { 1, 3 }, new[] { app.Nodes[1].ImageIndex, app.Nodes[0].ImageIndex });
			Assert.Equal("1|1|0|1|1|0", Tcl("return \"[expr {[searchdetail 0 {PAN}] == $c}]|[expr {[searchdetail $b {pan} -ignorecase] == $c}]|[searchdetail $c PAN]|"
				+ "[IsValidHandle $a]|[IsValidHandle a]|[IsValidHandle 12345]\""));
			Assert.Equal("error: Invalid Tree handle|error: Invalid Tree handle - \"0\"", Tcl("catch {getdetail 12345} x; catch {amenddetail 0 y} z; return \"error: $x|error: $z\""));

			Tcl("detail $a {Second}; detail $a {Third}");
			Assert.Equal("4", Tcl("llength [getdetail $a -children]"));
			Tcl("RemoveBranch $a -childrenMatching {*ir*}");
			Assert.Equal(new[] { "AIP 1800", "PAN checked", "Second" }, app.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Tcl("RemoveBranch $a -childrenNotMatching {*A*}");
			Assert.Equal(new[] { "AIP 1800", "PAN checked" }, app.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Tcl("RemoveBranch $b -children");
			Assert.Empty(app.Nodes[0].Nodes);
			Tcl("RemoveBranch $b x");
			Assert.Equal("0", Tcl("IsValidHandle $b"));
		}

		[Fact]
		public void OperatorDialogCommands()
		{
			TclInterpreter.ClearHistory();
			Assert.Equal("4321", Answer("userinput {Enter the PIN} 1234", d =>
			{
				Assert.Equal("Enter the PIN", d.Controls["Label"].Text);
				Assert.Equal("1234", d.Controls["Text"].Text);
				d.Controls["Text"].Text = "4321";
				Press(d, "OK");
			}));
			Assert.Equal("", Answer("userinput {Secret} -password", d =>
			{
				Assert.Equal('*', ((TextBox)d.Controls["Text"]).PasswordChar);
				Press(d, "Cancel");
			}));
			Assert.Equal("2", Answer("userchoice {Pick one} {alpha beta gamma} 1", d =>
			{
				ComboBox choices = (ComboBox)d.Controls["Combo"];
				Assert.Equal(new[] { "alpha", "beta", "gamma" }, choices.Items.Cast<string>());
				Assert.Equal(1, choices.SelectedIndex);
				choices.SelectedIndex = 2;
				Press(d, "OK");
			}));
			Assert.Equal("-1", Answer("userchoice {Pick one} {alpha beta}", d => Press(d, "Cancel")));
			Assert.Equal("0", Answer("userconfirm {Card removed?} Yes No", d =>
			{
				Assert.Equal("Yes|No", d.Controls["OK"].Text + "|" + d.Controls["Cancel"].Text);
				Press(d, "Cancel");
			}));
			// The answer is logged, so a replay has it
			program.form.treeViewDetailedResults.Nodes.Clear();
			program.form.holdcard = true;
			Assert.Equal("1", Answer("userconfirm {Card removed?}", d => Press(d, "OK")));
			program.form.holdcard = false;
			Assert.Equal(new[] { "User Choice", " - Card removed?\n\t1" }, Lines());

			// progress sets the bar on the window
			ProgressBar bar = (ProgressBar)program.form.Controls.Find("progressBarTest", true)[0];
			program.form.Show();
			Tcl("progress 40");
			Assert.Equal(40, bar.Value);
			Assert.True(bar.Visible);
			Tcl("progress 100");
			Assert.False(bar.Visible);
			Tcl("progress 40");

			// prompt shows the reader's prompt picture of that number
			ReaderPictures();
			CardReaderSet contactless = new CardReaderSet(Simulator(true), null, 1);
			contactless.SetImageList();
			Tcl("prompt 4");
			Assert.Equal(new Size(5, 1), program.form.pictureBoxReader1.Image.Size);

			// A replay answers with the recording's answers, in order, and shows nothing
			string inputs = string.Concat(new[] { "4321", "", "", "2", "-1", "1" }.Select(i => "<command user=\"Data\"><prompt>p</prompt><input>" + i + "</input></command>\n"));
			FormMain.tcl.StartSimulation("<cardtest><chip><atr><cold>3B00</cold></atr>\n" + inputs + "</chip></cardtest>");
			try
			{
				Assert.Equal("4321||||2|-1|1|", Tcl("return \"[userinput a]|[userinput b]|[userinput c]|[progress 90]|[userchoice d {x y}]|[userchoice e {x y}]|[userconfirm g]|[userchoice f {x y}]\""));
			}
			finally
			{
				FormMain.tcl.EndSimulation();
			}
			Assert.Equal(40, bar.Value);
			program.form.Hide();
		}

		[Fact]
		public void SummaryAndCertificateCommands()
		{
			SummaryScreen summary = FormMain.summary;
			summary.EmptyList();
			Tcl("SetStageName {Stage one}; SetErrorTitle 1 Errors FF0000 FFFFFF; SetErrorTitle 2 Suppressed 0000FF FFFFFF; SetErrorTitle 3 Warnings FFFF00 000000;"
				+ "failreport {AIP wrong}; failreport show; failreport clear; warningreport {Old key}; suppressreport {Known issue};"
				+ "livery DefaultBack.jpg -rear; livery Default.png -keep; reartext 123 {4761 7390 0101 0010}; frontCSC 456; SetBannerText {Test banner}");
			Assert.Equal("<b>Errors - Stage one</b><br>\nAIP wrong<br>\n", summary.lastErrorList);
			Assert.Equal("<b>Warnings - Stage one</b><br>\nOld key<br>\n", summary.warningList);
			Assert.Equal("<b>Suppressed - Stage one</b><br>\nKnown issue<br>\n", summary.suppressedList);
			Assert.Equal("Default.png|DefaultBack.jpg|True|True", summary.Livery + "|" + summary.RearLivery + "|" + FormMain.keepLivery + "|" + summary.rearLiveryVisible);
			Assert.Equal("123|4761 7390 0101 0010|456|Test banner", summary.CVC2 + "|" + summary.rearPAN + "|" + summary.frontCVC + "|" + FormMain.temporaryBannerText);
			// In Chinese the report texts come as GB2312
			FormMain.writeGB2312 = true;
			Tcl("warningreport [encoding convertto gb2312 \u4f60\u597d]");
			FormMain.writeGB2312 = false;
			Assert.EndsWith("Old key<br>\n\u4f60\u597d<br>\n", summary.warningList);
			Assert.Equal("error: Invalid List Index|error: Insufficient Arguments", Tcl("catch {SetErrorTitle 4 x} a; catch {SetErrorTitle 1 x y} b; return \"error: $a|error: $b\""));

			// embossing draws the card and shows the certificate at once
			Tcl("failreport clear; embossing {4761 7390 0101 0010} {A N OTHER} {12/25} -fail");
			Assert.Equal(summary.SUMMARY_RED_CHIP, summary.GetImageFlags());
			Assert.Equal("4761 7390 0101 0010|A N OTHER,12/25,,", summary.mainEmbossing + "|" + string.Join(",", summary.smallEmbossing));
			Assert.NotNull(summary.CardFront());
			Assert.NotNull(summary.CardRear());
			string certificate = File.ReadAllText(summary.GetPathName());
			Assert.Contains("<td width=\"100%\" bgcolor=\"#FF0000\" align=\"left\"><font size=\"2\" color=\"#FFFFFF\" face=\"Arial\">\n<b>Errors - Stage one</b><br>\nAIP wrong<br>", certificate.Replace("\r", ""));
			Assert.Contains("bgcolor=\"#FFFF00\" align=\"left\"><font size=\"2\" color=\"#000000\" face=\"Arial\">\n<b>Warnings - Stage one</b><br>\nOld key<br>", certificate.Replace("\r", ""));
			Assert.Contains("Known issue", certificate);

			// -pass with the chip, -nochip takes the chip away, -gsm marks a SIM
			Tcl("embossing x -pass -track -gsm");
			Assert.Equal(summary.SUMMARY_YELLOW_CHIP | summary.SUMMARY_PASS | summary.SUMMARY_STRIPE | summary.SUMMARY_SIM, summary.GetImageFlags());
			Tcl("embossing x -pass -nochip -chip");
			Assert.Equal(summary.SUMMARY_PASS, summary.GetImageFlags());
			summary.EmptyList();
			FormMain.keepLivery = false;
		}

		[Fact]
		public void EngineeringLogCommandsWithTheCardHeld()
		{
			program.form.treeViewDetailedResults.Nodes.Clear();
			program.form.holdcard = true;
			StringWriter trace = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(trace);
			Trace.Listeners.Add(listener);
			try
			{
				// Log lines go to the results window while the card is held; open and close are for the log file
				Tcl("log {Select PSE}; log first second; log open; log close");
				Assert.Equal(new[] { "Select PSE", "first", "second" }, Lines());
				Tcl("CPTDebug step 1");
				Permissions.authorisations &= ~(uint)cpvAuths.Cat;
				Tcl("CPTDebug step 2");
				Trace.Flush();
				Assert.Contains("TCL TRACE step 1 ", trace.ToString());
				Assert.DoesNotContain("step 2", trace.ToString());
			}
			finally
			{
				Permissions.authorisations |= TclProgram.Licence;
				Trace.Listeners.Remove(listener);
				program.form.holdcard = false;
			}
		}

		[Fact]
		public void VeparTransactionListsTheRecordedCommands()
		{
			FormMain.currentReader = FormMain.readerSets[0] = new CardReaderSet(Simulator(false), null, 1);
			FormMain.userlogin = new UserLogin();	// as the start leaves it
			FormMain.engineeringLog.Open();
			try
			{
				Tcl("reader activate; SetCPVRecordMode SPN; card Select [makebinary A0000000031010]");
				XmlDocument partialNames = new XmlDocument();
				partialNames.LoadXml(Tcl("GetVEPARTransaction 0"));
				Assert.Equal(new[] { "Select Application|00A4040007A0000000031010|6F098407A00000000310109000" }, partialNames.SelectNodes("/PartialName/APDU").Cast<XmlElement>()
					.Select(apdu => apdu.GetAttribute("Name") + "|" + apdu["Command"].InnerText + "|" + apdu["Response"].InnerText));
				Assert.Equal("error: Numeric argument required|error: Insufficient Arguments", Try("GetVEPARTransaction x") + "|" + Try("GetVEPARTransaction"));
			}
			finally
			{
				FormMain.engineeringLog.Close();
				FormMain.userlogin = null;
				FormMain.currentReader = null;
				FormMain.readerSets = new CardReaderSet[2];
			}
		}

		// The contactless card as the export writes it: its applications with their transaction contexts
		string[] ExportedApplications(string script)
		{
			FormMain.engineeringLog.Open();
			Tcl("reader activate; SetCPVRecordMode PPSE; card Select [makebinary 325041592E5359532E4444463031]; " + script);
			FormMain.engineeringLog.Close();
			FormMain.engineeringLog.ExportMCImageFile(App("image.xml"));
			XmlDocument image = new XmlDocument();
			image.Load(App("image.xml"));
			return image.SelectNodes("//CONTACTLESS/APPLICATION").Cast<XmlElement>().Select(a => string.Join(" ", a.SelectNodes(".//TRANSACTION_CONTEXT")
				.Cast<XmlElement>().Select(c => c.GetAttribute("ID") + "=" + c["PDOL_DATA"].InnerText))).ToArray();
		}

		[Fact]
		public void CardImageExportListsEachApplicationWithItsTransactionContexts()
		{
			FormMain.currentReader = FormMain.readerSets[1] = new CardReaderSet(Simulator(true), null, 1);
			FormMain.userlogin = new UserLogin();	// as the start leaves it
			try
			{
				// A context application with no last one after it
				Assert.Equal(new[] { "POS=0826" }, ExportedApplications("SetCPVRecordMode APP2; card Select [makebinary A0000000031010]; card GetProcOptions [makebinary 0826]"));
				// Its contexts go with the first application, the last one is not listed again
				Assert.Equal(new[] { "POS=0826 ATM=0978" }, ExportedApplications("set transcon {}; SetCPVRecordMode APP2; card Select [makebinary A0000000031010]; card GetProcOptions [makebinary 0826];"
					+ "set transcon {L ATM}; SetCPVRecordMode APP10; card Select [makebinary A0000000031010]; card GetProcOptions [makebinary 0978]"));
			}
			finally
			{
				FormMain.userlogin = null;
				FormMain.currentReader = null;
				FormMain.readerSets = new CardReaderSet[2];
			}
		}

		[Fact]
		public void ReportCommands()
		{
			TclInterpreter.ClearReport();
			TclInterpreter.ClearHistory();
			// A key set again replaces its text, or adds a line with a third argument
			Tcl("SetReportData NOTE first; SetReportData NOTE second 1");
			Assert.Equal("first$$NLsecond", TclInterpreter.GetReportDataItem("NOTE"));
			Tcl("SetReportData NOTE third");
			Assert.Equal("third", TclInterpreter.GetReportDataItem("NOTE"));

			// The XML report from the template the script names, with a SHA-1 of its text
			File.WriteAllText(App("html/xmlrep.xml"), "<report>\n<aid>@@AID</aid>\n<card>@@CRD</card>\n</report>\n");
			string exports = App("Exports");
			Tcl("SettingString XmlReport GenerateReport 1; XMLCheckSumProperties -node hash -mode SHA1; SetReportData TXML xmlrep.xml;"
				+ "SetReportData AID A0000000031010; SetReportData CRD 476173******0010; SetUserExportPrompt XML {" + exports + "}");
			string report = FormMain.m_sHtmlPath + "\\testreport.xml";
			// The export asks where to save the report: cancelled here
			bool asked = false;
			Timer cancel = new Timer { Interval = 50 };
			cancel.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (dialog != null)
				{
					asked = true;
					dialog.Close();
				}
			};
			cancel.Start();
			TclInterpreter.BuildReport(FormMain.tcl, report, 3, "tester");
			cancel.Dispose();
			Assert.True(asked);
			Assert.True(Directory.Exists(exports));
			Assert.True(program.form.xmlTemplateDefined);

			XmlDocument doc = new XmlDocument();
			doc.Load(report);
			XmlNode hash = doc.DocumentElement.SelectSingleNode("hash");
			doc.DocumentElement.RemoveChild(hash);
			Assert.Equal("A0000000031010|476173******0010", doc.SelectSingleNode("report/aid").InnerText + "|" + doc.SelectSingleNode("report/card").InnerText);
			Assert.Equal(BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(doc.DocumentElement.InnerText))).Replace("-", ""), hash.InnerText);

			// -data puts the checksum of one node in that node
			Tcl("XMLCheckSumProperties -node sum -data card");
			TclInterpreter.ClearReport();
			Tcl("SetReportData TXML xmlrep.xml; SetReportData CRD 4761");
			TclInterpreter.BuildReport(FormMain.tcl, report, 3, "tester");
			doc.Load(report);
			Assert.Equal(BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("4761"))).Replace("-", ""), doc.SelectSingleNode("report/card/sum").InnerText);
			Assert.Equal("error: Insufficient Arguments", Try("XMLCheckSumProperties -node"));
			Tcl("SettingString XmlReport GenerateReport 0");
			TclInterpreter.ClearHistory();
			TclInterpreter.ClearReport();
		}

		[Fact]
		public void CryptoAndKeyCommands()
		{
			// A toy RSA key: n = 3233 = 61 * 53, e = 17, d = 2753
			Assert.Equal("0A E6 |41 ", Tcl("return \"[hexstring [encrypt [makebinary 0041] [makebinary 0CA1] [makebinary 11]]]|[hexstring [decrypt [makebinary 0AE6] [makebinary 0CA1] [makebinary 0AC1]]]\""));
			Assert.Equal("A9 99 3E 36 47 06 81 6A BA 3E 25 71 78 50 C2 6C 9C D0 D8 9D |BA 78 16 BF 8F 01 CF EA 41 41 40 DE 5D AE 22 23 B0 03 61 A3 96 17 7A 9C B4 10 FF 61 F2 00 15 AD ",
				Tcl("return \"[hexstring [hash abc]]|[hexstring [hash256 abc]]\""));
			Assert.Equal("3F A4 0E 8A 98 4D 48 15 |69 C4 E0 D8 6A 7B 04 30 D8 CD B7 80 70 B4 C5 5A ", Tcl("return \"[hexstring [DES [makebinary 4E6F772069732074] [makebinary 0123456789ABCDEF]]]|"
				+ "[hexstring [brange [AES [makebinary 00112233445566778899aabbccddeeff] [makebinary 000102030405060708090a0b0c0d0e0f]] 0 15]]\""));

			// Keys: imported into the key store, or merged and saved to the key file
			File.WriteAllText(App("Log/keys.xml"), "<CPT_PublicKeys><Key_Set RID=\"A0 00 00 00 03\"><Key Index=\"92\" Exponent=\"11\" Expiry=\"311230\">0CA1</Key></Key_Set></CPT_PublicKeys>");
			File.WriteAllText(App("Log/more.xml"), "<CPT_PublicKeys><Key_Set RID=\"A000000004\"><Key Index=\"05\" Exponent=\"03\">0C A1</Key></Key_Set></CPT_PublicKeys>");
			Tcl("ImportPublicKey {" + App("Log/keys.xml") + "}");
			Assert.False(File.Exists(FormMain.m_sKeyPath));
			Assert.Equal("311230|{11} {0CA1}|{} {}", Tcl("set rid [makebinary A000000003]; return \"[GetKeyDate $rid [makebinary 92]]|[GetKeyInfo $rid [makebinary 92]]|[GetKeyInfo $rid [makebinary 93]]\""));
			// A signature made with the key's private half, recovered with the stored key
			Assert.Equal("41 |Error - UPK", Tcl("return \"[hexstring [decrypt [makebinary 024C] [makebinary 92] [makebinary A000000003]]]|[decrypt [makebinary 024C] [makebinary 93] [makebinary A000000003]]\""));
			Tcl("MergePublicKeys {" + App("Log/more.xml") + "}");
			Assert.Contains("<Key_Set RID=\"A0 00 00 00 04 \">", File.ReadAllText(FormMain.m_sKeyPath));
			Assert.Contains("<Key_Set RID=\"A0 00 00 00 03 \">", File.ReadAllText(FormMain.m_sKeyPath));
			Assert.Equal("{03} {0CA1}", Tcl("GetKeyInfo [makebinary A000000004] [makebinary 05]"));
		}

		[Fact]
		public void CryptoResultsMatchKnownVectors()
		{
			string des = "[makebinary 0123456789ABCDEF]";
			// DES (FIPS 81): encrypt, decrypt, and CBC with an IV
			Assert.Equal("3FA40E8A984D4815|4E6F772069732074|3FA40E8A984D4815", Tcl("return \"[hexstring [DES [makebinary 4E6F772069732074] " + des + "] 0 0]|"
				+ "[hexstring [DES [makebinary 3FA40E8A984D4815] " + des + " -decrypt] 0 0]|[hexstring [DES [makebinary 0000000000000000] " + des + " -iv [makebinary 4E6F772069732074]] 0 0]\""));
			// -cryptogram: the ISO 9797-1 MAC algorithm 3 with padding 2 (0x80, then zeros; a whole block after full blocks)
			string keys = "[makebinary 0123456789ABCDEFFEDCBA9876543210]";
			Assert.Equal("9641578026EC9F02|59997D5B782645F9|94051BDAF0C3E642", Tcl("return \"[hexstring [DES [makebinary 0102030405] " + keys + " -cryptogram] 0 0]|"
				+ "[hexstring [DES [makebinary 0102030405060708] " + keys + " -cryptogram] 0 0]|"
				+ "[hexstring [DES [makebinary 00000000100000000000000008260000000000082625010100123456780102] " + keys + " -cryptogram] 0 0]\""));

			// AES (FIPS 197), with PKCS7 padding added, and its decryption back
			string aesKey = "[makebinary 000102030405060708090a0b0c0d0e0f]";
			Assert.Equal("69C4E0D86A7B0430D8CDB78070B4C55A|00112233445566778899AABBCCDDEEFF", Tcl("set c [AES [makebinary 00112233445566778899aabbccddeeff] " + aesKey + "];"
				+ "return \"[hexstring [brange $c 0 15] 0 0]|[hexstring [AES $c " + aesKey + " -decrypt] 0 0]\""));
			// -cryptogram: AES-CMAC (RFC 4493 examples 2, 3 and 4), first 8 bytes
			string rfcKey = "[makebinary 2b7e151628aed2a6abf7158809cf4f3c]";
			string m = "6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e5130c81c46a35ce411e5fbc1191a0a52eff69f2445df4f9b17ad2b417be66c3710";
			Assert.Equal("070A16B46B4D4144|DFA66747DE9AE630|51F0BEBF7E3B9D92", Tcl("return \"[hexstring [AES [makebinary " + m.Substring(0, 32) + "] " + rfcKey + " -cryptogram] 0 0]|"
				+ "[hexstring [AES [makebinary " + m.Substring(0, 80) + "] " + rfcKey + " -cryptogram] 0 0]|[hexstring [AES [makebinary " + m + "] " + rfcKey + " -cryptogram] 0 0]\""));

			// A hash compared with the one expected gives OK, else the hash
			Assert.Equal("OK|OK|A9993E36", Tcl("return \"[hash abc [makebinary A9993E364706816ABA3E25717850C26C9CD0D89D]]|"
				+ "[hash256 abc [makebinary ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad]]|[hexstring [hash abc [makebinary 0000000000000000000000000000000000000000]] 4 0]\""));
			// RSA keeps the data's length; a decryption's leading zeros are dropped
			Assert.Equal("00 01 |01 ", Tcl("return \"[hexstring [encrypt [makebinary 0001] [makebinary 0CA1] [makebinary 11]]]|[hexstring [decrypt [makebinary 0001] [makebinary 0CA1] [makebinary 0AC1]]]\""));
			// Data whose first byte has its top bit set is read as a positive number
			Assert.Equal("CF", Tcl("hexstring [encrypt [makebinary 91] [makebinary 0CA1] [makebinary 11]] 0 0"));
		}

		[Fact]
		public void XmlNodeAccess()
		{
			string file = FormMain.m_sTclPath + "\\cards.xml";
			File.WriteAllText(App("scripts/cards.xml"), "<cards><card pan=\"4761\" type=\"visa\">Test<aid>A0000000031010</aid><aid>A0000000032010</aid></card></cards>");
			Tcl("xml clear");
			Assert.Equal("1|101", Tcl("set d [xml opendoc {" + file + "}]; set c [xml getnode $d /cards/card]; return $d|$c"));
			Assert.Equal("4761||pan {4761} type {visa}|TestA0000000031010A0000000032010", Tcl("return \"[xml getattribute $c pan]|[xml getattribute $c none]|[xml getattributelist $c]|[xml readtext $c]\""));
			Assert.Equal("102 103|A0000000032010|<aid>A0000000031010</aid>", Tcl("set l [xml getnodelist $c aid]; return \"$l|[xml readtext [lindex $l 1]]|[xml readXML [lindex $l 0]]\""));
			Assert.Equal("#text 104 aid 105 aid 106", Tcl("xml getchildlist $c"));
			// A node handle searches from that node; a missing node is 0
			Assert.Equal("107|0|0|", Tcl("return \"[xml getnode $c aid]|[xml getnode $d /cards/none]|[xml opendoc missing.xml]|[xml readtext 999]\""));
			Assert.Equal("error: Invalid XML handle|error: Command Arguments Invalid|error: Insufficient Arguments", Tcl("catch {xml getnode x /a} a; catch {xml find $d} b; catch {xml getnode $d} c;"
				+ "return \"error: $a|error: $b|error: $c\""));
			// A closed document is gone; its nodes stay until clear
			Assert.Equal("0|A0000000032010", Tcl("xml close $d; return \"[xml getnode $d /cards]|[xml readtext 103]\""));
			Assert.Equal("|1", Tcl("xml clear; return \"[xml readtext 103]|[xml opendoc {" + file + "}]\""));
			Assert.Equal("A0000000031010", FormMain.tcl.GetNodeFromTclXMLHandle(int.Parse(Tcl("xml getnode 1 //aid"))).InnerText);
			Tcl("xml clear");
		}

		[Fact]
		public void LicenceAndVersionCommands()
		{
			Assert.Equal(Permissions.authorisations.ToString(), Tcl("GetAuthFlags"));
			// By id; the names are those of an Options.xml licence
			Assert.Equal("1|0|0", Tcl("return [CheckAuthorisation 16]|[CheckAuthorisation 8]|[CheckAuthorisation]"));
			Assert.Equal("4.3.1|4.3.1|", Tcl("return [GetScriptVersion]|[GetScriptVersion EMV]|[GetScriptVersion PPSE]"));
		}

		[Fact]
		public void ScriptChecksumCheck()
		{
			string script = App("scripts/stage.tcl"), library = App("scripts/lib.tcl");
			File.WriteAllText(script, "#<TYPE>G\nset a 1\n  set b 2 ;# two\nsource [scriptpath lib.tcl]\n");
			File.WriteAllText(library, "set c 3\n");
			string path = FormMain.m_sTclPath + "\\stage.tcl";
			// Serial 0 turns the check off
			Assert.Equal("0", Tcl("TclCheckSum {" + path + "}"));
			Tcl("SettingString Installation SerialNo 1234/0056");
			try
			{
				Assert.Equal("1", Tcl("TclCheckSum {" + path + "}"));
				// A second argument signs the script for this program ("dynamic")
				Tcl("TclCheckSum {" + path + "} 1");
				Assert.StartsWith("#$", File.ReadAllLines(script).Last());
				Assert.Equal("0", Tcl("TclCheckSum {" + path + "}"));
				// Comments, indents and blank lines are not counted; code is
				File.WriteAllText(script, File.ReadAllText(script).Replace("  set b 2 ;# two\n", "set b 2 ;# 2\n\n"));
				Assert.Equal("0", Tcl("TclCheckSum {" + path + "}"));
				File.WriteAllText(script, File.ReadAllText(script).Replace("set a 1", "set a 9"));
				Assert.Equal("1", Tcl("TclCheckSum {" + path + "}"));
				Tcl("TclCheckSum {" + path + "} 1");

				// A run checks the scripts it sources too and does not run when one fails
				Assert.Equal("CKChecksum errors found in the following files\n" + FormMain.m_sTclPath + "\\lib.tcl\n", FormMain.tcl.RunScript(path));
				Tcl("TclCheckSum {" + FormMain.m_sTclPath + "\\lib.tcl} 1");
				Assert.Equal("3", FormMain.tcl.RunScript(path));
				Assert.Equal("9", Tcl("set a"));
			}
			finally
			{
				Tcl("SettingString Installation SerialNo 0/0");
			}
		}
	}
}
