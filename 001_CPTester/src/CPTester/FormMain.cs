using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// The main window. It also holds the program's shared state as statics, which the other
	/// classes read through FormMain.X or FormMain.currentInstance.X.
	/// </summary>
	public partial class FormMain : Form
	{
		public const int FIND_CASE = 1;
		public const int FIND_WORD = 2;

		public enum SystemState { SS_READY, SS_CARD_IN, SS_TESTING, SS_TEST_DONE }
		// Order of the main tabs; SummaryScreen selects tab 0 when it shows the certificate.
		public enum MainScreenMode { SCREEN_CERT, SCREEN_TREE, SCREEN_LOG, SCREEN_REPORT, SCREEN_EXTRA }
		public enum UserPermissions { NEW_BATCH, RESUME_BATCH, DELETE_BATCH, CARD_DATABASE_RECALL, CARD_DATABASE_DELETE, CARD_DATABASE_ARRANGE, DELETE_PROFILE, VIEW_ENGINEERS }

		public static FormMain currentInstance, mainForm;
		public static CGeneralSettingsAccess mGenSetAccess;
		public static Language lang;
		public static ArrayList cardReader = new ArrayList();
		public static int[] selectedReaders = { -1, -1, -1, -1 };
		public static CardReaderSet[] readerSets = new CardReaderSet[2];
		public static CardReaderSet currentReader;
		public static CCardReader dongledReader;
		public static TclInterpreter tcl;
		public static TclUtil tclUtil;
		public static EngLog engineeringLog;
		public static SummaryScreen summary;
		public static Crypto crypt;
		public static UserLogin userlogin;
		public static PVT_Utility pvtUtility;
		public static CEventLog eventLog;
		public static ProfileEventLog peventLog;
		public static Dictionary<int, string> SpecList;
		public static string[] defaultEmbossing;
		public static DateTime expiryDate;
		public static string productName, swVersion, swVersionShown, companyName, authcodesAddress, LicenseRichText, temporaryBannerText;
		public static string m_sAppPath, m_sHtmlPath, m_sTclPath, m_sLogPath, m_sBatchPath, m_sSpecPath, m_sLiveriesPath;
		public static string m_sDefaultValuesPath, m_sKeyPath, m_sDesKeyPath, msMelveRelDir, msLastCardFile;
		public static bool banHyperlinks, writeGB2312, encryptSavedCards, encryptCardIndex, externalDebugActive;
		public static bool initComplete, keepLivery, m_bRefresh, treeOpen;
		// Time of the last key or mouse input, set by CMessageFilter for the inactivity timers.
		public static DateTime lastUserActivity = DateTime.Now;

		public RemoteDataView currentRemoteUnit;
		public string currentProfile, importedProfileFolder, tempProfileLocation;
		public string CPVImportFileName = "";
		public byte[] encKeyA, encKeyB;
		public bool holdcard, suspendReaderPolling, usingSwipeReader, xmlTemplateDefined;
		public string[] promptImageList1, promptImageList2;
		public ScriptVersions scriptVersions;
		public HTML_Search extraFinder;

		private CEnabler enabler;
		// Keystrokes of a keyboard-wedge swipe reader, collected by CMessageFilter.
		private StringBuilder swipeBuffer = new StringBuilder();

		public FormMain()
		{
			StartSettings(Application.StartupPath);
			StartReaders();
			StartLicence();
			// The dongle date lock: a PC clock behind the dongle's date asks for the unlock code.
			if (dongledReader != null)
			{
				CDongleProtection dateLock = new CDongleProtection(dongledReader);
				if (dateLock.CheckDongleDate() != 0 && !dateLock.BackDoor())
					Permissions.Clear();
			}
			InstallWaitingUpdates();
			StartMainWindow();
			// No user logged on (log-on cancelled): the program ends.
			if (!LogOnAtStart())
				Load += delegate { Close(); };
			else if (!string.IsNullOrEmpty(currentProfile))
				eventLog.LogEvent(CEventLog.EventCode.ev_profile_loaded, ProfileDefinition.GetProfileNameFromPath(currentProfile));
			if (mGenSetAccess.GetConfigInt("GENERAL", "AutoUpdate", 1) != 0)
				CheckForUpdates(false);
		}

		// For the tests, which begin behind the licence check: settings only. They set the licence
		// flags themselves, then call StartReaders and StartMainWindow.
		internal FormMain(string appPath)
		{
			StartSettings(appPath);
		}

		/// <summary>
		/// Folders, settings, language texts and keys. The install folder is also made the working
		/// directory, because genset.xml and Options.xml are opened from there.
		/// </summary>
		private void StartSettings(string appPath)
		{
			currentInstance = mainForm = this;

			m_sAppPath = appPath;
			Directory.SetCurrentDirectory(m_sAppPath);
			mGenSetAccess = new CGeneralSettingsAccess();

			m_sHtmlPath = Path.Combine(m_sAppPath, "html");
			m_sTclPath = Path.Combine(m_sAppPath, "scripts");
			m_sLogPath = Path.Combine(m_sAppPath, "Log");
			m_sBatchPath = Path.Combine(m_sAppPath, "batchdata");
			m_sLiveriesPath = LocalPath("Liveries", "Liveries");
			msMelveRelDir = LocalPath("CardData", "SavedCards");
			// As in the settings dialog: a specs folder that does not exist means the local one.
			m_sSpecPath = LocalPath("Specs", "specs");
			if (!Directory.Exists(m_sSpecPath))
				m_sSpecPath = Path.Combine(m_sAppPath, "specs");
			m_sKeyPath = Path.Combine(m_sAppPath, mGenSetAccess.GetConfigString("PATHS", "Pubkeys", "pubkeys.xml"));
			m_sDesKeyPath = m_sAppPath;
			m_sDefaultValuesPath = Path.Combine(m_sAppPath, "defaultvalues.txt");

			productName = "CPTester";
			companyName = "Cyvetix International";
			authcodesAddress = "support@barnestest.com";
			swVersion = VersionConstant.__VERSION__;
			swVersionShown = VersionConstant.__VERSION_SHOWN__;
			LicenseRichText = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Arial;}}\\f0\\fs18 " + productName
				+ " is licensed for use on the installation whose code is shown, with the features its authorisation code enables."
				+ " Scripts, reports and data supplied with it may be used only with this installation.\\par}";

			lang = new Language();
			writeGB2312 = lang.GetMessage(0) == "cn";

			crypt = new Crypto(m_sKeyPath);
			encKeyA = new byte[] { 0x3A, 0x91, 0x5C, 0xE2, 0x17, 0x6B, 0xD4, 0x08 };
			encKeyB = new byte[] { 0xA7, 0x2F, 0x64, 0x1D, 0xC8, 0x53, 0x9E, 0x71 };
			scriptVersions = new ScriptVersions();
		}

		// A PATHS setting of "Local" (the default) means the named folder under the install folder.
		private string LocalPath(string key, string localFolder)
		{
			string path = mGenSetAccess.GetConfigString("PATHS", key, "Local");
			return path == "Local" ? Path.Combine(m_sAppPath, localFolder) : path;
		}

		// The readers the setup dialogs saved in readercollection.xml; the simulator opens only with
		// CE_CARD_SIM, so the tests open them after setting their licence flags. With none saved yet
		// the first-run setup is shown, and the readers it saves stay open as from Tools > Reader Setup.
		internal void StartReaders()
		{
			if (File.Exists(m_sAppPath + "\\readercollection.xml"))
				OpenReaderCollection();
			else
				new FormReaderSetupDefault(true).ShowDialog();
		}

		/// <summary>
		/// The licence check. Without a valid authorisation it shows its own dialogs, clears the
		/// permissions and the program goes on with every licensed feature off.
		/// </summary>
		private void StartLicence()
		{
			enabler = new CEnabler();
			if (dongledReader != null)
				enabler.LoadDongleNumber(dongledReader.GetDongleNumber());
			int res = 0;
			enabler.DoAuthorisation(false, ref res);
		}

		/// <summary>
		/// Logs, the window and the screens on it, and the Tcl interpreter, whose licensed commands
		/// are registered from the permissions the licence check left.
		/// </summary>
		internal void StartMainWindow()
		{
			int purge = mGenSetAccess.GetConfigInt("GENERAL", "UsagePurge", 30);
			eventLog = new CEventLog(purge);
			peventLog = new ProfileEventLog(purge);
			currentRemoteUnit = new RemoteDataView(this, Path.Combine(m_sAppPath, "RemoteInstallations.xml"));

			InitializeComponent();
			cpvImageFilesToolStripMenuItem.Visible = Permissions.Authorised("CE_MC_CPV") != 0;
			Text = productName + " " + swVersionShown;

			defaultEmbossing = new string[] { productName, "Version " + swVersionShown, "", "", "" };
			summary = new SummaryScreen(webBrowserCertificate, pictureBoxCard, richTextBoxBanner);
			engineeringLog = new EngLog(webBrowserLog);
			tcl = new TclInterpreter(this);
			LoadShortcutButtons();

			SpecList = new Dictionary<int, string>();
			string specIndex = Path.Combine(m_sSpecPath, "SpecIndexNew.txt");
			if (File.Exists(specIndex))
			{
				// Lines "n,Display name,file"; lines starting '!' name a scheme.
				foreach (string line in File.ReadAllLines(specIndex))
				{
					string[] cols = line.Split(',');
					int number;
					if (cols.Length > 1 && int.TryParse(cols[0], out number))
						SpecList[number] = cols[1].Trim();
				}
			}

			banHyperlinks = mGenSetAccess.GetConfigInt("GENERAL", "HyperLinks", 1) == 0;
			// Tabstops is 4 plus bit 0 for saved cards not encrypted and bit 1 for the index not
			// encrypted; any other value means both are encrypted.
			int store = mGenSetAccess.GetConfigInt("GENERAL", "Tabstops", 0);
			encryptSavedCards = (store & 4) == 0 || store > 7 || (store & 1) == 0;
			encryptCardIndex = (store & 4) == 0 || store > 7 || (store & 2) == 0;
			msLastCardFile = Path.Combine(m_sLogPath, encryptSavedCards ? "lastcard.bir" : "lastcard.xml");
			importedProfileFolder = mGenSetAccess.GetConfigString("GENERAL", "impscen", "Imported Scenarios");

			// The scenario loaded last (GENERAL/InitialProfile "Last"), and the card loop on the
			// reader the start opened
			currentProfile = mGenSetAccess.GetDefaultProfile();
			ShowScenario();
			if (currentReader != null)
				currentReader.SetImageList();
			timerPoll.Start();

			// Exceptions in the window's event handlers are reported like those that end the
			// program.
			Application.ThreadException -= ReportThreadException;
			Application.ThreadException += ReportThreadException;
			initComplete = true;
		}

		private static void ReportThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Program.ReportError(e.Exception.Message + "\r\n" + e.Exception.TargetSite + e.Exception.StackTrace, false);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Escapes text for XML. Inside CDATA only '&' and the end marker need it; in attributes
		/// and element text the five XML special characters do. UnConvertStringForXML undoes both.
		/// </summary>
		public static string ConvertStringForXML(string s, bool cdata)
		{
			s = s.Replace("&", "&amp;");
			if (cdata)
				return s.Replace("]]>", "]]&gt;");
			return s.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
		}

		public static string UnConvertStringForXML(string s)
		{
			// &amp; goes last, so an escaped entity such as "&amp;lt;" comes back as "&lt;".
			return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
		}

		// Drops <a ...> and </a> tags, keeping the link text.
		public static string RemoveHyperlinks(string s)
		{
			return Regex.Replace(s, "</?a\\b[^>]*>", "", RegexOptions.IgnoreCase);
		}

		// An HTML line back to plain text: tags dropped, entities decoded.
		public static string DeTokenHTML(string s)
		{
			return WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
		}

		// Colours are stored as three decimal bytes, "R G B".
		public static Color GetColorFromText(string s)
		{
			string[] rgb = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
		}

		// Tcl "delay": waits while the window stays responsive.
		public void Pause(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		// Tcl "progress": 1 to 99 shows the bar at that value; 0 or 100 hides it.
		public void SetProgress(int percent)
		{
			progressBarTest.Visible = percent > 0 && percent < 100;
			if (progressBarTest.Visible)
				progressBarTest.Value = percent;
		}

		internal void AddSwipeData(char c)
		{
			swipeBuffer.Append(c);
		}

		public string FetchSwipeData()
		{
			string data = swipeBuffer.ToString();
			swipeBuffer.Length = 0;
			return data;
		}

		public void ClearSwipeBuffer()
		{
			swipeBuffer.Length = 0;
		}
	}
}
