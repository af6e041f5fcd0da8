// Licence screens and the rules of the licence check, the dongle date lock, the script checksum, the
// package library and updates. No valid code or Options.xml exists: tests begin behind the check and
// set the licence flags they need with Permissions' own calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class LicenceTests : IDisposable
	{
		readonly string app = ToolRunner.TempFolder();
		readonly string cwd = Directory.GetCurrentDirectory();
		readonly Dictionary<FieldInfo, object> saved = new Dictionary<FieldInfo, object>();
		readonly FormMain main = (FormMain)FormatterServices.GetUninitializedObject(typeof(FormMain));

		public LicenceTests()
		{
			foreach (FieldInfo f in typeof(FormMain).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
				saved[f] = f.GetValue(null);
			GC.SuppressFinalize(main);
			Directory.CreateDirectory(Path.Combine(app, "scripts"));
			Genset("<Installation><SerialNo>1234/0056</SerialNo></Installation>");
			File.WriteAllText(Path.Combine(app, "entext.txt"), string.Concat(Enumerable.Range(600, 17).Select(i => "$$" + i + " |Column " + i + "|\r\n")));
			FormMain.m_sAppPath = app;
			FormMain.m_sTclPath = Path.Combine(app, "scripts");
			FormMain.m_sHtmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html");
			FormMain.mGenSetAccess = new CGeneralSettingsAccess(Path.Combine(app, "genset.xml"));
			FormMain.lang = new Language();
			FormMain.swVersion = "5.1.0";
			FormMain.productName = "CPT";
			FormMain.LicenseRichText = @"{\rtf1 Licence terms}";
			FormMain.crypt = new Crypto("");
			main.scriptVersions = new ScriptVersions();
			FormMain.currentInstance = main;
			Permissions.AuthInfoDict.Clear();
			Permissions.KeyLookup.Clear();
			Permissions.authorisations = 0;
			// Any code check makes Permissions look flags up in its dictionary from here on.
			Permissions.BadAuthHash(0x04D20038, 0xffff, "AAECAwQFBgcICQoLDA0ODw==");
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(cwd);
			foreach (var f in saved)
				f.Key.SetValue(null, f.Value);
			Permissions.AuthInfoDict.Clear();
			Permissions.KeyLookup.Clear();
			Permissions.authorisations = 0;
			typeof(Permissions).GetField("fNew", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			Directory.Delete(app, true);
		}

		void Genset(string installation, string general = "")
		{
			File.WriteAllText(Path.Combine(app, "genset.xml"), "<CPTSettings>" + installation + "<GENERAL><Language>entext.txt</Language>" + general + "</GENERAL></CPTSettings>");
		}

		// A .bip holding one package folder: its ScriptManifest (listing name.tcl) and name.tcl.
		void MakeBip(string bip, string name, string version)
		{
			string root = Path.Combine(app, "bipsource");
			Directory.CreateDirectory(Path.Combine(root, name));
			File.WriteAllText(Path.Combine(root, name, name + "_manifest.xml"), "<ScriptManifest><Header><title>" + name + "</title><version>" + version
				+ "</version><created>01-02-24</created></Header><file name=\"" + name + ".tcl\" directory=\".\"/></ScriptManifest>");
			File.WriteAllText(Path.Combine(root, name, name + ".tcl"), "proc " + name + " {} {}\n");
			new FastZip().CreateZip(root + ".zip", root, true, null);
			FileEncrypter.PackageEncrypt(root + ".zip", bip);
			Directory.Delete(root, true);
		}

		// A licence flag set with Permissions' own calls (no Options.xml is read for a key already listed).
		static void Grant(string key)
		{
			Permissions.AddAuthKey(key, "");
			Permissions.AddSimpleAuthKey(key, "1");
		}

		// Runs action while a timer acts on each window that opens: the n-th window gets steps[n], later
		// ones are closed. Returns the windows' titles in the order they opened.
		static List<string> Dialogs(Action action, params Action<Form>[] steps)
		{
			List<string> titles = new List<string>();
			HashSet<Form> seen = new HashSet<Form>();
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (f.Visible && seen.Add(f))
						{
							titles.Add(f.Text);
							Action<Form> step = titles.Count <= steps.Length ? steps[titles.Count - 1] : (x => x.Close());
							f.BeginInvoke((Action)(() => step(f)));
						}
					}
				};
				timer.Start();
				action();
			}
			return titles;
		}

		const string AuthScreen = "Cyvetix International Limited - Authorisation Screen";

		static T Find<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true)[0];
		}

		static string Hex(byte[] b)
		{
			return BitConverter.ToString(b).Replace("-", "").ToLower();
		}

		[Fact]
		public void Md5MatchesRfc1321Vectors()
		{
			MD5 md5 = new MD5();
			md5.Init();
			Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Hex(md5.Final()));
			md5.Init();
			md5.Update((ushort)0x6261);            // "ab", low byte first
			md5.Update(Encoding.ASCII.GetBytes("c!"), 1);
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hex(md5.Final()));
			md5.Init();
			md5.Update(0x64636261u);               // "abcd"
			md5.Update(Encoding.ASCII.GetBytes("efghijklmnopqrstuvwxyz"), 22);
			Assert.Equal("c3fcd3d76192e4007dfb496cca67e13b", Hex(md5.Final()));

			MD5_ts ts = new MD5_ts();
			byte[] digest = new byte[16];
			ts.init();
			ts.update(Encoding.ASCII.GetBytes("message "), 8);
			ts.update(Encoding.ASCII.GetBytes("digest and more"), 6);
			ts.final();
			ts.GetDigest(digest);
			Assert.Equal("f96b697d7cb7938d525a2f31aaf161d0", Hex(digest));
			ts.init();
			byte[] numbers = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("1234567890", 8)));
			ts.update(numbers, 80);
			ts.final();
			ts.GetDigest(digest);
			Assert.Equal("57edf4a22be3c955ac49da2e2107b67a", Hex(digest));
		}

		[Fact]
		public void StartWithoutLicenceShowsAuthScreenThenFailure()
		{
			uint result = 1;
			int res = 0;
			List<string> titles = Dialogs(() => result = new CEnabler().DoAuthorisation(false, ref res),
				f => Find<Button>(f, "buttonExit").PerformClick());
			Assert.Equal(new[] { AuthScreen, "Authorisation Failure" }, titles);
			Assert.Equal(0u, result);
			Assert.Equal(0, Permissions.Authorised("CE_AUTHORISED"));
			Assert.Equal(0, Permissions.Authorised("CE_CPT"));
		}

		[Fact]
		public void CheckKeepsWarnedLicenceRefusesExpiredAndUsesLicenceDialogWithLibrary()
		{
			int res = 0;
			Action<Form> cancel = f => Find<Button>(f, "buttonExit").PerformClick();
			Grant("CE_AUTHORISED");
			Grant("CE_WARNING");
			Assert.Equal(new[] { AuthScreen }, Dialogs(() => new CEnabler().DoAuthorisation(false, ref res), cancel));
			Assert.Equal(1, Permissions.Authorised("CE_AUTHORISED"));

			Permissions.AuthInfoDict.Clear();
			Grant("CE_AUTHORISED");
			Grant("CE_EXPIRED");
			Assert.Equal(new[] { AuthScreen, "Authorisation Failure" }, Dialogs(() => new CEnabler().DoAuthorisation(false, ref res), cancel));
			Assert.Equal(0, Permissions.Authorised("CE_AUTHORISED"));

			// A package library in App\super switches to FormLicense, then FormAuthCodeRequest.
			Directory.CreateDirectory(Path.Combine(app, "super"));
			File.WriteAllText(Path.Combine(app, "super", "super_info.xml"), "<super/>");
			File.WriteAllText(Path.Combine(app, "super", "lib.bip"), "");
			Assert.Equal(new[] { "Licence Agreement", "Authorisation Failure" }, Dialogs(() => new CEnabler().DoAuthorisation(false, ref res), cancel));
			List<string> titles = Dialogs(() => new CEnabler().DoAuthorisation(false, ref res),
				f => { Find<CheckBox>(f, "checkBoxAgree").Checked = true; Find<Button>(f, "buttonAccept").PerformClick(); },
				f => f.DialogResult = DialogResult.OK,
				f => { Find<TextBox>(f, "textBoxAuthCode").Text = "Tm90IGEgdmFsaWQgY29kZQ=="; Find<Button>(f, "buttonSubmit").PerformClick(); });
			Assert.Equal(new[] { "Licence Agreement", "NULL", "Authorisation Code", "License Authorisation Check", "Authorisation Failure" }, titles);
			Assert.Equal(0, Permissions.Authorised("CE_AUTHORISED"));
		}

		[Fact]
		public void NewAuthorisationCodeIsRefusedAndNotSaved()
		{
			uint result = 1;
			int res = 0;
			List<string> titles = Dialogs(() => result = new CEnabler().NewAuthorisation(ref res), f =>
			{
				Find<TextBox>(f, "textBoxAuthCode").Text = "Tm90IGEgdmFsaWQgY29kZQ==";
				Find<CheckBox>(f, "checkBox1").Checked = true;
				Find<Button>(f, "buttonSubmit").PerformClick();
			});
			Assert.Equal(new[] { AuthScreen, "License Authorisation Check" }, titles);
			Assert.Equal(0u, result);
			Assert.Equal("", FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCodeNew", ""));
			Dialogs(() => result = new CEnabler().NewAuthorisation(ref res), f => Find<Button>(f, "buttonExit").PerformClick());
			Assert.Equal(CEnabler.CE_CANCELLED, result);
			Assert.True(Permissions.BadAuthHash(0x04D20038, 0xffff, "Tm90IGEgdmFsaWQgY29kZQ=="));    // the code's own hash check refuses it too
		}

		[Fact]
		public void AuthorisationRequestDocumentIsWritten()
		{
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			bool made = !Directory.Exists(desktop);
			string doc = Path.Combine(desktop, "1234_0056 Authorisation Request " + DateTime.Now.ToString(" ddMMyy") + ".rtf");
			List<string> titles = Dialogs(() => new FormAuthScreen("ABCD 1234", 0).ShowDialog(),
				f => { Find<Button>(f, "buttonDocMake").PerformClick(); f.Close(); });
			string text = File.ReadAllText(doc);
			File.Delete(doc);
			if (made)
				Directory.Delete(desktop);
			Assert.Equal(new[] { AuthScreen, "Authorisation Request" }, titles);
			Assert.Contains("Installation code: ABCD 1234", text);
			Assert.Contains("Product: CPT 1234/0056", text);
			Assert.DoesNotContain("$$", text);
		}

		[Fact]
		public void FirstRunAsksAndKeepsTheSerialNumber()
		{
			Genset("<Installation><SerialNo></SerialNo></Installation>");
			CEnabler first = null;
			List<string> titles = Dialogs(() => first = new CEnabler(), f =>
			{
				Find<TextBox>(f, "textBoxSerial").Text = "4321/5678";
				Find<Button>(f, "buttonOK").PerformClick();
			});
			Assert.Equal(new[] { "Installation" }, titles);
			Assert.Equal("4321/5678", FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", ""));
			Assert.Equal(new CEnabler().GetInstallationCode(), first.GetInstallationCode());
		}

		class DongleReader : CCardReader
		{
			public int counter;
			public List<byte> commands = new List<byte>();
			public override bool Initialise(string info) { return true; }
			public override string GetReaderInfo() { return ""; }
			public override ReaderStatus GetReaderStatus() { return ReaderStatus.RS_NoCard; }
			public override string GetDongleNumber() { return "00001234"; }
			public override byte[] DongleAPDU(byte[] apdu, int dummy)
			{
				commands.Add(apdu[1]);
				return new byte[] { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter, 0x90, 0x00 };
			}
		}

		// The dongle's date counter: year (2 digits), month and day in 7, 4 and 5 bits.
		static int DateCounter(DateTime d)
		{
			return ((d.Year % 100) << 9) | (d.Month << 5) | d.Day;
		}

		[Fact]
		public void DongleDateLockAsksForUnlockWhenTheClockIsBehind()
		{
			DongleReader reader = new DongleReader { counter = DateCounter(DateTime.Now) };
			Type type = typeof(CEnabler).Assembly.GetType("CPTester.CDongleProtection");
			object dateLock = Activator.CreateInstance(type, reader);
			Func<int> check = () => (int)type.GetMethod("CheckDongleDate").Invoke(dateLock, null);
			Assert.Equal(0, check());
			Assert.DoesNotContain((byte)0x0B, reader.commands);

			reader.counter = DateCounter(DateTime.Now.AddDays(-10));
			Assert.Equal(0, check());
			Assert.Contains((byte)0x0B, reader.commands);     // the dongle's date is moved on

			reader.counter = DateCounter(DateTime.Now.AddDays(30));
			Assert.Equal(-1, check());
			string challenge = null;
			bool unlocked = true;
			List<string> titles = Dialogs(() => unlocked = (bool)type.GetMethod("BackDoor").Invoke(dateLock, null), f =>
			{
				challenge = Find<TextBox>(f, "textBoxChallenge").Text;
				Find<TextBox>(f, "textBoxResponse").Text = "0123 4567 89AB CDEF";
				Find<Button>(f, "buttonOK").PerformClick();
			});
			Assert.Equal(2, titles.Count);
			Assert.Equal("Date/Time Unlock", titles[0]);
			Assert.Matches("^[0-9A-F]{4}( [0-9A-F]{4}){3}$", challenge);
			Assert.False(unlocked);
		}

		[Fact]
		public void ScriptChecksumHoldsForThisUnitOnly()
		{
			main.treeViewDetailedResults = new TreeView();
			TclInterpreter tcl = new TclInterpreter(main);
			string script = Path.Combine(app, "scripts", "check.tcl");
			File.WriteAllText(script, "# a script\nset a 1\nputs $a ;# shown\n");
			Assert.Equal(1, tcl.CheckSum(script, TclInterpreter.ScanningMode.Verify));
			Assert.Equal(2, tcl.CheckSum(script, TclInterpreter.ScanningMode.Generate));
			tcl.UpdateChecksum(script);
			Assert.Equal(0, tcl.CheckSum(script, TclInterpreter.ScanningMode.Verify));

			Genset("<Installation><SerialNo>1235/0056</SerialNo></Installation>");
			Assert.Equal(1, tcl.CheckSum(script, TclInterpreter.ScanningMode.Verify));
			Genset("<Installation><SerialNo>1234/0056</SerialNo></Installation>");
			File.WriteAllText(script, File.ReadAllText(script).Replace("set a 1", "set a 2"));
			Assert.Equal(1, tcl.CheckSum(script, TclInterpreter.ScanningMode.Verify));
			Genset("<Installation><SerialNo>0/0</SerialNo></Installation>");
			Assert.Equal(0, tcl.CheckSum(script, TclInterpreter.ScanningMode.Verify));
		}

		[Fact]
		public void PackageLibraryListsPackagesAndInstallsOnlyWithLicence()
		{
			Directory.CreateDirectory(Path.Combine(app, "super"));
			File.WriteAllText(Path.Combine(app, "super", "super_info.xml"), "<super><version>2.0</version><date>01-02-24</date>"
				+ "<package><title>Base</title><name>base</name><date>Unknown</date><auth>None</auth><dependencies></dependencies><interfaces>CT</interfaces><type>Global</type><version>1_0_0</version></package>"
				+ "<package><title>Cat</title><name>cat</name><date>Unknown</date><auth>CE_CAT</auth><dependencies>base</dependencies><interfaces>CT|CL</interfaces><type>Global</type><version>1_0_0</version></package></super>");
			MakeBip(Path.Combine(app, "super", "lib.bip"), "base", "1.0.0");
			Directory.SetCurrentDirectory(app);
			MethodInfo click = typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance);
			List<string> rows = new List<string>();
			Action<Form> look = f =>
			{
				DataGridView grid = Find<DataGridView>(f, "dataGridViewGlobal");
				click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
				foreach (DataGridViewRow row in grid.Rows)
					rows.Add(row.Cells["Column 603"].Value + " " + row.Cells["Column 601"].Value + " " + row.Cells["Column 614"].Value);
				rows.Add("install " + Find<Button>(f, "buttonInstall").Enabled);
			};

			// Without a licence nothing can be ticked and Install stays off.
			Assert.Equal(new[] { "Column 600" }, Dialogs(() => new FormPackageLibrary(FormMain.lang, "1234").ShowDialog(), f => { look(f); f.Close(); }));
			Assert.Equal(new[] { "Base False False", "Cat False False", "install False" }, rows);

			// With the licence flag, Base (auth None) is ticked; Cat needs CE_CAT too. Install runs lib.bip.
			Grant("CE_AUTHORISED");
			rows.Clear();
			DialogResult result = DialogResult.None;
			List<string> titles = Dialogs(() => result = new FormPackageLibrary(FormMain.lang, "1234").ShowDialog(), f =>
			{
				look(f);                                         // unticks Base
				click.Invoke(Find<DataGridView>(f, "dataGridViewGlobal"), new object[] { new DataGridViewCellEventArgs(0, 0) });
				Find<Button>(f, "buttonInstall").PerformClick();
			});
			Assert.Equal(new[] { "Base False True", "Cat False False", "install False" }, rows);
			Assert.Equal(new[] { "Column 600", "Install Packages", "Install Packages" }, titles);
			Assert.Equal(DialogResult.OK, result);
			Assert.True(File.Exists(Path.Combine(app, "scripts", "base.tcl")));
			Assert.Contains("<name>base</name>", File.ReadAllText(Path.Combine(app, "scripts", "install.xml")));
			main.scriptVersions.Refresh();
			Assert.Equal("1.0.0", main.scriptVersions.GetVersion("base"));
		}

		[Fact]
		public void UpdateIsListedDownloadedQueuedAndInstalledAtNextStart()
		{
			string source = Path.Combine(app, "server");
			Directory.CreateDirectory(source);
			MakeBip(Path.Combine(source, "demo.bip"), "demo", "1.0.1");
			File.WriteAllText(Path.Combine(source, "updates.xml"), "<Updates><Scripts><id>demo</id><version>1.0.1</version><bip>demo.bip</bip><doc>demo.txt</doc></Scripts></Updates>");
			File.WriteAllText(Path.Combine(source, "demo.txt"), "Release notes");
			Genset("<Installation><SerialNo>1234/0056</SerialNo></Installation>", "<UpdateSource>" + new Uri(source).AbsoluteUri + "</UpdateSource>");
			string info = null;
			List<string> titles = Dialogs(() => main.CheckForUpdates(false),
				f => { Find<Button>(f, "buttonInfoS1").PerformClick(); Find<Button>(f, "buttonDownLoadS1").PerformClick(); f.Close(); },
				f => { info = Find<TextBox>(f, "textBoxText").Text; f.Close(); });
			Assert.Equal(new[] { "Software Updates", "Update Information" }, titles);
			Assert.Equal("Release notes", info);
			Assert.Contains("demo.bip</bip>", File.ReadAllText(Path.Combine(app, "Updates", "waiting.xml")));
			Assert.Contains(" demo.bip", File.ReadAllText(Path.Combine(app, "Updates", "downloads.txt")));

			Assert.Equal(new[] { "Install Packages" }, Dialogs(() => main.InstallWaitingUpdates()));
			Assert.True(File.Exists(Path.Combine(app, "scripts", "demo.tcl")));
			Assert.False(File.Exists(Path.Combine(app, "Updates", "waiting.xml")));
			main.scriptVersions.Refresh();
			Assert.Equal("1.0.1", main.scriptVersions.GetVersion("demo"));
			Assert.Empty(Dialogs(() => main.CheckForUpdates(false)));
		}
	}
}
