// Users, grade permissions and the usage log: log on/off, user control, FormPermissions, exports,
// daily reports, card login, and the password, permission-string and suspension rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CPTester;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class UserTests : IDisposable
	{
		string dir = ToolRunner.TempFolder();
		object[] saved = { FormMain.mGenSetAccess, FormMain.lang, FormMain.crypt, FormMain.eventLog, FormMain.userlogin, FormMain.currentInstance,
			FormMain.currentReader, FormMain.m_sAppPath, FormMain.m_sLogPath, FormMain.m_sHtmlPath, FormMain.productName, Permissions.authorisations };
		FormMain main;

		public UserTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "Log"));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "entext.txt"), Path.Combine(dir, "entext.txt"));
			FormMain.m_sAppPath = dir;
			FormMain.m_sLogPath = Path.Combine(dir, "Log");
			FormMain.m_sHtmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html");
			FormMain.productName = "CPT";
			Settings("<PASSWORDS><Suspend>30</Suspend><Retries>3</Retries></PASSWORDS>");
			FormMain.mGenSetAccess = new CGeneralSettingsAccess(Path.Combine(dir, "genset.xml"));
			FormMain.lang = new Language();
			FormMain.crypt = new Crypto(Path.Combine(dir, "pubkeys.xml"));
			main = (FormMain)FormatterServices.GetUninitializedObject(typeof(FormMain));
			GC.SuppressFinalize(main);
			main.encKeyA = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			main.encKeyB = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };
			FormMain.currentInstance = main;
			FormMain.currentReader = null;
			FormMain.eventLog = new CEventLog(30);
		}

		public void Dispose()
		{
			FormMain.mGenSetAccess = (CGeneralSettingsAccess)saved[0];
			FormMain.lang = (Language)saved[1];
			FormMain.crypt = (Crypto)saved[2];
			FormMain.eventLog = (CEventLog)saved[3];
			FormMain.userlogin = (UserLogin)saved[4];
			FormMain.currentInstance = (FormMain)saved[5];
			FormMain.currentReader = (CardReaderSet)saved[6];
			FormMain.m_sAppPath = (string)saved[7];
			FormMain.m_sLogPath = (string)saved[8];
			FormMain.m_sHtmlPath = (string)saved[9];
			FormMain.productName = (string)saved[10];
			Permissions.authorisations = (uint)saved[11];
			Directory.Delete(dir, true);
		}

		void Settings(string sections, string general = "")
		{
			File.WriteAllText(Path.Combine(dir, "genset.xml"), "<CPTSettings><GENERAL><Language>entext.txt</Language>" + general + "</GENERAL>" + sections + "</CPTSettings>");
		}

		// a fresh UserLogin (it reads the rules once) with Alice, System Manager, logged on; the
		// users file goes in FormMain.m_sAppPath, the log on in FormMain.eventLog
		internal static UserLogin Login()
		{
			UserLogin login = FormMain.userlogin = new UserLogin();
			if (login.NoUsers())
				Assert.Null(login.Enrol("Alice", UserLogin.SYSTEM_MANAGER, "Zebra42q"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Alice", "Zebra42q"));
			return login;
		}

		string UsageLog()
		{
			return FormMain.eventLog.WriteTextLog(DateTime.Now, FormMain.mGenSetAccess);
		}

		// answers the dialog of type T once it shows
		static void Answer<T>(Action<T> answer) where T : Form
		{
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f is T && f.Visible)
					{
						t.Stop();
						answer((T)f);
						return;
					}
				}
			};
			t.Start();
		}

		static Control Find(Form f, string name)
		{
			return f.Controls.Find(name, true)[0];
		}

		[Fact]
		public void FirstUserEnrolsAndLogsOnAtStart()
		{
			Answer<FormLogOn>(f =>
			{
				Find(f, "User Name").Text = "Alice";
				Find(f, "Password").Text = Find(f, "Confirm Password").Text = "alice1";
				((Button)Find(f, "OK")).PerformClick();
			});
			Assert.True(main.LogOnAtStart());
			Assert.Equal("Alice", FormMain.userlogin.GetCurrentUser());
			Assert.Equal(8, FormMain.userlogin.GetCurrentUserLevel());
			Assert.Contains("name=\"Alice\"", File.ReadAllText(Path.Combine(dir, "users.xml")));
			Assert.Contains("User enrolled: \"Alice\"", UsageLog());
			Assert.Contains("Log on: \"Alice\"", UsageLog());
		}

		[Fact]
		public void UserControlEnrolsLowerGrade()
		{
			UserLogin login = Login();
			Answer<FormUserControl>(f =>
			{
				Find(f, "User Name").Text = "Bob";
				Find(f, "Password").Text = "bob123";
				((ComboBox)Find(f, "Grade")).SelectedIndex = 1;
				((Button)Find(f, "Enrol")).PerformClick();
				((Button)Find(f, "Close")).PerformClick();
			});
			main.menuUserControl_Click(null, EventArgs.Empty);
			Assert.Contains(login.ListUsers(8), r => r[0] == "Bob" && r[1] == "Operator 2");
			Assert.Contains("User enrolled: \"Bob\"", UsageLog());
		}

		[Fact]
		public void PermissionsLimitGradeAfterLogOn()
		{
			UserLogin login = Login();
			Assert.Null(login.Enrol("Bob", 2, "bob123"));
			Answer<FormPermissions>(f =>
			{
				((ComboBox)Find(f, "userTypeCombo")).SelectedIndex = 1;
				((CheckBox)Find(f, "checkBoxBatchNewBatch")).Checked = false;
				((Button)Find(f, "buttonApply")).PerformClick();
			});
			main.menuPermissions_Click(null, EventArgs.Empty);
			Assert.Equal('0', login.GetPermission(2)[(int)Permissions.Perms.ALLOW_BATCH_NEW_BATCH]);
			Assert.True(login.Allowed(FormMain.UserPermissions.NEW_BATCH));

			login.LogOff(UserLogin.LogOffReason.LO_MENU);
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Bob", "bob123"));
			Assert.False(login.Allowed(FormMain.UserPermissions.NEW_BATCH));
			Assert.True(login.Allowed(FormMain.UserPermissions.RESUME_BATCH));
		}

		// Apply with nothing changed keeps the grade as loaded, "None" being no access code; a code
		// still clears the three scenario-changing rights.
		[Fact]
		public void PermissionsApplyUnchangedKeepsScenarioRights()
		{
			UserLogin login = Login();
			Settings("<DEFAULT_PROFILE_SETTINGS><access code=\"Lab\">Demo</access></DEFAULT_PROFILE_SETTINGS>");
			Answer<FormPermissions>(f => ((Button)Find(f, "buttonApply")).PerformClick());
			main.menuPermissions_Click(null, EventArgs.Empty);
			Assert.Equal(new string('1', (int)Permissions.Perms.MAX_PERMISSIONS), login.GetPermission(1));

			Answer<FormPermissions>(f =>
			{
				((ComboBox)Find(f, "comboAccessCodes")).SelectedIndex = 1;
				((Button)Find(f, "buttonApply")).PerformClick();
			});
			main.menuPermissions_Click(null, EventArgs.Empty);
			Assert.Equal('0', login.GetPermission(1)[(int)Permissions.Perms.ALLOW_EDIT_CURRENT_PROFILE]);
			Assert.EndsWith("PLab", login.GetPermission(1));
		}

		// Each entry the grade refuses says so, in whichever menu; View/Edit Current Scenario opens
		// to view with the view right alone, and says so only when both are refused.
		[Fact]
		public void RefusedEntriesSaySo()
		{
			UserLogin login = Login();
			Assert.Null(login.Enrol("Bob", 2, "bob123"));
			string none = new string('0', (int)Permissions.Perms.MAX_PERMISSIONS);
			login.SetPermision(2, none.Remove((int)Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE, 1).Insert((int)Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE, "1"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Bob", "bob123"));
			main.currentProfile = Path.Combine(dir, "S.xrm");
			List<string> shown = new List<string>();
			Timer closer = new Timer { Interval = 100 };
			closer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
				{
					shown.Add(f is FormProfileEditor ? "editor" : (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
					f.Close();
				}
			};
			closer.Start();
			Action<string> click = entry => typeof(FormMain).GetMethod(entry + "ToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });
			foreach (string entry in new[] { "programSettings", "loadScenario", "backupCards", "editScenario" })
				click(entry);
			login.SetPermision(2, none);
			click("editScenario");
			closer.Dispose();
			string refused = "Not allowed for Operator 2";
			Assert.Equal(new[] { refused, refused, refused, "editor", refused }, shown);
		}

		[Fact]
		public void LogOffIsLogged()
		{
			Login();
			main.menuLogOff_Click(null, EventArgs.Empty);
			Assert.Equal("", FormMain.userlogin.GetCurrentUser());
			Assert.False(FormMain.userlogin.Allowed(Permissions.Perms.ALLOW_USAGE_LOGS));
			Assert.Contains("Log off: \"Alice\"", UsageLog());
		}

		[Fact]
		public void UsageLogShowsAndExportsEvents()
		{
			UserLogin login = Login();
			Assert.Equal(UserLogin.LogOnResult.LR_WRONG_PASSWORD, login.LogOn("Alice", "wrong"));
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_pass, "4761739001010010");
			login.LogOff(UserLogin.LogOffReason.LO_MENU);

			string text = UsageLog();
			Assert.Contains("Log on: \"Alice\"", text);
			Assert.Contains("Log on failed: \"Alice\"", text);
			Assert.Contains("Card passed: \"4761739001010010\"", text);
			Assert.Contains("Log off: \"Alice\"", text);
			Assert.Equal(text, UsageLog());
			Assert.DoesNotContain("Corruption", text);

			string log = Directory.GetFiles(FormMain.m_sLogPath, "*.lge")[0], html = Path.Combine(dir, "u.htm"), csv = Path.Combine(dir, "u.csv");
			CEventLog.WriteTestReport(log, html, false);
			CEventLog.WriteTestReportCsv(log, csv);
			string page = File.ReadAllText(html);
			Assert.Equal(2, page.Split(new[] { "<tr><td>4761739001010010</td>" }, StringSplitOptions.None).Length);
			Assert.Contains("Cards Tested 1", page);
			Assert.Contains(File.ReadAllLines(csv), l => l.StartsWith("4761739001010010,") && l.EndsWith(",Pass,Alice"));
		}

		[Fact]
		public void DailyReportsAndWindowsUserAtStart()
		{
			string reports = Path.Combine(dir, "reports");
			Settings("", "<WinUser>2</WinUser><ReportFolder>" + reports + "</ReportFolder><ReportType>2</ReportType>");
			UserLogin login = Login();
			Assert.Null(login.Enrol(Environment.UserName, 3, "winuser1"));
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_fail, "5413330089020011");
			login.LogOff(UserLogin.LogOffReason.LO_MENU);
			string yesterday = CEventLog.FileNameFromDate(DateTime.Today.AddDays(-1));
			File.Copy(Directory.GetFiles(FormMain.m_sLogPath, "*.lge")[0], Path.Combine(FormMain.m_sLogPath, yesterday + ".lge"));

			Assert.True(main.LogOnAtStart());
			Assert.Equal(Environment.UserName, FormMain.userlogin.GetCurrentUser());
			Assert.Contains("5413330089020011", File.ReadAllText(Path.Combine(reports, "html", yesterday + ".htm")));
			Assert.Contains(File.ReadAllLines(Path.Combine(reports, "csv", yesterday + ".csv")), l => l.EndsWith(",Fail,Alice"));
			Assert.True(File.Exists(Path.Combine(reports, "logo.gif")));
		}

		[Fact]
		public void ExportEnrolledUsers()
		{
			UserLogin login = Login();
			Assert.Null(login.Enrol("Bob", 2, "bob123"));
			login.Suspend("Bob", true);
			string csv = Path.Combine(dir, "users.csv");
			login.ExportUsers(csv);
			string[] lines = File.ReadAllLines(csv);
			Assert.Equal(3, lines.Length);
			Assert.StartsWith("Alice,System Manager,", lines[1]);
			Assert.DoesNotContain("bob123", File.ReadAllText(csv));
			Assert.Matches("^Bob,Operator 2,.*,Suspended$", lines[2]);
		}

		class LogOnCardReader : CCardReader
		{
			public byte[] atr = { 0x3B, 0x02, 0x14, 0x50 };
			public override bool Initialise(string info) { return true; }
			public override string GetReaderInfo() { return ""; }
			public override void PollingMode04() { }
			public override ReaderStatus GetReaderStatus() { return atr == null ? ReaderStatus.RS_NoCard : ReaderStatus.RS_CardPresent; }
			public override byte[] ActivateCard() { return atr; }
		}

		[Fact]
		public void CardLogOnNeedsLicenceAndIsInvalidatedWhenLeftIn()
		{
			Settings("<CARDLOGIN><TimeWait>0</TimeWait></CARDLOGIN>");
			LogOnCardReader reader = new LogOnCardReader();
			FormMain.currentReader = new CardReaderSet(reader, null, 1);
			UserLogin login = Login();
			Assert.False(UserLogin.CardLogin());
			Permissions.authorisations |= (uint)cpvAuths.CardLogin;
			Assert.True(UserLogin.CardLogin());
			Assert.True(login.EnrolCard("Alice"));
			login.LogOff(UserLogin.LogOffReason.LO_MENU);

			Assert.True(login.StartUp());
			Assert.Equal("Alice", login.GetCurrentUser());
			login.LogOff(UserLogin.LogOffReason.LO_TIMED);
			Assert.False(login.LogOnCard());
			reader.atr = null;
			Assert.False(login.LogOnCard());
		}

		[Fact]
		public void PasswordRules()
		{
			string words = Path.Combine(dir, "forbidden.txt");
			File.WriteAllText(words, "secret\n");
			Settings("<PASSWORDS><Rules>" + (1 | 8 | 32 | 64) + "</Rules><MinLen>6</MinLen><MinVar>2</MinVar><MaxDays>30</MaxDays>"
				+ "<Forbidden>" + words + "</Forbidden><Regexp>^[0-9]</Regexp></PASSWORDS>");
			UserLogin login = Login();
			Assert.NotNull(login.CheckPassword("bob", "Ab1"));        // too short
			Assert.NotNull(login.CheckPassword("bob", "abcde1x"));    // no upper case
			Assert.NotNull(login.CheckPassword("bob", "Abcdefx"));    // no digit
			Assert.NotNull(login.CheckPassword("bob", "Xbob123"));    // weak: holds the name
			Assert.NotNull(login.CheckPassword("bob", "Secret99"));   // forbidden word
			Assert.NotNull(login.CheckPassword("bob", "9Abcdef"));    // matches the rejected form
			Assert.Null(login.CheckPassword("bob", "Apple7x"));

			// enrolled by another user: change at the first log on; the last MinVar passwords may not return
			Assert.Null(login.Enrol("Bob", 2, "Apple7x"));
			Assert.Equal(UserLogin.LogOnResult.LR_CHANGE_PASSWORD, login.LogOn("Bob", "Apple7x"));
			Assert.NotNull(login.ResetPassword("Bob", "Apple7x"));
			Assert.Null(login.ResetPassword("Bob", "Pear8xy"));
			Assert.NotNull(login.ResetPassword("Bob", "Apple7x"));
			Assert.Null(login.ResetPassword("Bob", "Plum9xyz"));
			Assert.Null(login.ResetPassword("Bob", "Apple7x"));

			Settings("<PASSWORDS><MaxDays>30</MaxDays></PASSWORDS>");
			login = Login();
			Assert.Null(login.ResetPassword("Bob", "Kiwi5xy"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Bob", "Kiwi5xy"));
			string file = Path.Combine(dir, "users.xml");
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "changed=\"[0-9]+\"", "changed=\"" + DateTime.Now.AddDays(-31).Ticks + "\""));
			Assert.Equal(UserLogin.LogOnResult.LR_CHANGE_PASSWORD, new UserLogin().LogOn("Bob", "Kiwi5xy"));

			Settings("<PASSWORDS><Rules>128</Rules></PASSWORDS>");
			login = Login();
			Assert.NotNull(login.CheckPassword("x", "abcd12"));
			Assert.Null(login.CheckPassword("x", "abCD12"));

			// users not logged on for Dormant days go at start, the System Manager stays
			Settings("<PASSWORDS><Dormant>10</Dormant></PASSWORDS>", "<WinUser>2</WinUser>");
			login = Login();
			Assert.Null(login.Enrol(Environment.UserName, 3, "winuser1"));
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "(name=\"Bob\" grade=\"2\" lastlogon=\")[0-9]+", "${1}" + DateTime.Now.AddDays(-11).Ticks));
			login = FormMain.userlogin = new UserLogin();
			Assert.True(login.StartUp());
			Assert.Equal(new[] { "Alice", Environment.UserName }, login.ListUsers(8).ConvertAll(r => r[0]));
			Assert.Contains("User deleted: \"Bob\"", UsageLog());
		}

		[Fact]
		public void PermissionStringsWithAccessCodes()
		{
			UserLogin login = Login();
			string flags = new string('0', (int)Permissions.Perms.MAX_PERMISSIONS).Remove((int)Permissions.Perms.ALLOW_CARD_RECALL, 1).Insert((int)Permissions.Perms.ALLOW_CARD_RECALL, "1");
			login.SetPermision(3, flags + "PLab");
			Assert.Equal(flags + "PLab", new UserLogin().GetPermission(3));
			Assert.Equal(new string('1', (int)Permissions.Perms.MAX_PERMISSIONS), login.GetPermission(4));

			Assert.Null(login.Enrol("Carol", 3, "carol1"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Carol", "carol1"));
			Assert.True(login.Allowed(FormMain.UserPermissions.CARD_DATABASE_RECALL));
			Assert.False(login.Allowed(FormMain.UserPermissions.CARD_DATABASE_DELETE));
			string perm = login.GetPermission(login.GetCurrentUserLevel());
			Assert.Equal("Lab", perm.Substring(perm.IndexOf('P') + 1));

			// grade 11 is the mask of what may be granted at all
			login.SetPermision(11, flags.Replace('1', '0'));
			Assert.False(login.Allowed(FormMain.UserPermissions.CARD_DATABASE_RECALL));
		}

		[Fact]
		public void ThreeWrongPasswordsSuspend()
		{
			UserLogin login = Login();
			Assert.Null(login.Enrol("Bob", 2, "bob123"));
			for (int i = 0; i < 3; i++)
				Assert.Equal(UserLogin.LogOnResult.LR_WRONG_PASSWORD, login.LogOn("Bob", "guess" + i));
			Assert.Equal(UserLogin.LogOnResult.LR_SUSPENDED, login.LogOn("Bob", "bob123"));
			Assert.True(FormMain.mGenSetAccess.UserSuspended("Bob"));
			Assert.Equal(5, UsageLog().Split(new[] { "Log on failed: \"Bob\"" }, StringSplitOptions.None).Length);

			// two wrong ones do not suspend; user control suspends until reinstated
			Assert.Null(login.Enrol("Dan", 2, "dan123"));
			login.LogOn("Dan", "x");
			login.LogOn("Dan", "y");
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Dan", "dan123"));
			login.Suspend("Dan", true);
			Assert.Equal(UserLogin.LogOnResult.LR_SUSPENDED, login.LogOn("Dan", "dan123"));
			login.Suspend("Dan", false);
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Dan", "dan123"));
		}

		[Fact]
		public void AllowedMapsUserPermissionsOntoPerms()
		{
			Permissions.Perms[] same = { Permissions.Perms.ALLOW_BATCH_NEW_BATCH, Permissions.Perms.ALLOW_BATCH_LOAD_BATCH,
				Permissions.Perms.ALLOW_DELETE_BATCH, Permissions.Perms.ALLOW_CARD_RECALL, Permissions.Perms.ALLOW_CARD_DELETE_DATA,
				Permissions.Perms.ALLOW_CARD_ARRANGE_UPLOADS, Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE,
				Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG };
			UserLogin login = Login();
			Assert.Null(login.Enrol("Eve", 1, "eve123"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, login.LogOn("Eve", "eve123"));
			for (int p = 0; p < same.Length; p++)
			{
				char[] flags = new string('1', (int)Permissions.Perms.MAX_PERMISSIONS).ToCharArray();
				flags[(int)same[p]] = '0';
				login.SetPermision(1, new string(flags));
				foreach (FormMain.UserPermissions up in Enum.GetValues(typeof(FormMain.UserPermissions)))
					Assert.Equal((int)up != p, login.Allowed(up));
			}
		}
	}
}
