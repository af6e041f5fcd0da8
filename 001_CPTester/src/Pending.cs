// TEMPORARY: bare declarations of what the first commit uses and does not yet hold, so that the
// program compiles (shared/reference/gaps.md §1). Nothing here works and nothing here counts as
// done: each issue moves its types out into real code, and this file is deleted once empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	public partial class FormMain : Form
	{
		public const int FIND_CASE = 1;
		public const int FIND_WORD = 2;
		public enum SystemState { SS_READY, SS_CARD_IN, SS_TESTING, SS_TEST_DONE }
		public enum MainScreenMode { SCREEN_LOG, SCREEN_TREE, SCREEN_CERT, SCREEN_EXTRA, SCREEN_REPORT }
		public enum UserPermissions { NEW_BATCH, RESUME_BATCH, DELETE_BATCH, CARD_DATABASE_RECALL, CARD_DATABASE_DELETE, CARD_DATABASE_ARRANGE, DELETE_PROFILE, VIEW_ENGINEERS }
		public class RemoteUnit { public bool active; public string m_sLogPath; }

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

		public RemoteUnit currentRemoteUnit;
		public string currentProfile, CPVImportFileName, importedProfileFolder, tempProfileLocation;
		public byte[] encKeyA, encKeyB;
		public TreeView treeViewDetailedResults;
		public TabControl tabControl1;
		public bool holdcard, suspendReaderPolling, usingSwipeReader, xmlTemplateDefined;
		public string[] promptImageList1, promptImageList2;
		public ScriptVersions scriptVersions;
		public HTML_Search extraFinder;
		public Label labelBatchInfo;
		public WebBrowser webBrowserReport;

		public static string ConvertStringForXML(string s, bool flag) => throw new NotImplementedException();
		public static string UnConvertStringForXML(string s) => throw new NotImplementedException();
		public static string RemoveHyperlinks(string s) => throw new NotImplementedException();
		public static string DeTokenHTML(string s) => throw new NotImplementedException();
		public static Color GetColorFromText(string s) => throw new NotImplementedException();
		public static bool GetGPRICS(string location) => throw new NotImplementedException();
		public static bool LoadPVTUtility(bool showDialog, string tableSource, string preChoice) => throw new NotImplementedException();

		public void RecoverSaveDataXMLFile(string path) => throw new NotImplementedException();
		public void EnsureTreeInitialised() => throw new NotImplementedException();
		public void RunImportedXMLFile(string path) => throw new NotImplementedException();
		public void UpdateProfileButtons(string oldPath, string newPath) => throw new NotImplementedException();
		public void Pause(int ms) => throw new NotImplementedException();
		public void SetPromptIcon2(int icon) => throw new NotImplementedException();
		public void SetProgress(int percent) => throw new NotImplementedException();
		public void AddResultString(string text, byte[] data, Color colour) => throw new NotImplementedException();
		public void AddResultString(string text, byte[] data, Color colour, bool newLine) => throw new NotImplementedException();
		public void AppHelp(Control owner, string page) => throw new NotImplementedException();
		public void AddExportMenu(string menu, string script, string filter) => throw new NotImplementedException();
		public void ShowExtraTab(string title, string filename, string bookmark) => throw new NotImplementedException();
		public WebBrowser GetExtraBrowser() => throw new NotImplementedException();
		public void ClearSwipeBuffer() => throw new NotImplementedException();
		public string FetchSwipeData() => throw new NotImplementedException();
		public string GetButtonTabTitle() => throw new NotImplementedException();
		public SystemState GetCurrentState() => throw new NotImplementedException();
		public string GetFileFromCyvetix(string name) => throw new NotImplementedException();
		public void RecordDownload(string fileName) => throw new NotImplementedException();
		public void InstallBIP(string bipFile, ref string results, bool flag, List<string> packages) => throw new NotImplementedException();
		public void SearchDisposed() => throw new NotImplementedException();
		public void SetCardReaderImage(int r1Mode) => throw new NotImplementedException();
		public void SetCardReaderImage(int r1Mode, int r2Mode) => throw new NotImplementedException();
		public string getVariableinProfile(string name) => throw new NotImplementedException();
	}

	public class UserLogin
	{
		public bool Allowed(FormMain.UserPermissions perm) => throw new NotImplementedException();
		public string GetCurrentUser() => throw new NotImplementedException();
		public int GetCurrentUserLevel() => throw new NotImplementedException();
		public string GetPermission(int grade) => throw new NotImplementedException();
		public void SetPermision(int grade, string permissions) => throw new NotImplementedException();
	}

	public class ResultsFile
	{
		public void Save() => throw new NotImplementedException();
		public void SetSavePath(string path) => throw new NotImplementedException();
		public void InsertFailNode(string info) => throw new NotImplementedException();
		public void InsertWarningNode(string info) => throw new NotImplementedException();
		public void InsertPassNode(string info) => throw new NotImplementedException();
		public void InsertNANode(string info) => throw new NotImplementedException();
		public void AddResultsNode(string name, string info) => throw new NotImplementedException();
		public void InsertICS(string a, string b, string c) => throw new NotImplementedException();
		public string[] InsertICS(XmlNode node) => throw new NotImplementedException();
		public void AppendICS(string a, string b, string c) => throw new NotImplementedException();
		public string GetCurrentICSXML() => throw new NotImplementedException();
		public void AmendICS(string args) => throw new NotImplementedException();
		public void CreateApplication(bool contactless) => throw new NotImplementedException();
		public void InsertAID(string aid) => throw new NotImplementedException();
		public void AddCardId(string pan) => throw new NotImplementedException();
	}

	public class HTML_Search
	{
		public string pathName;
		public HTML_Search(string path) => throw new NotImplementedException();
		public static int Find(string what, StreamReader reader, int start) => throw new NotImplementedException();
		public static int Find(string what, Stream stream, int start) => throw new NotImplementedException();
		public void Reset() => throw new NotImplementedException();
		public void RemoveHighlight() => throw new NotImplementedException();
		public int FindString(int begin, string substr, int findSwitches) => throw new NotImplementedException();
	}

	public class MemoryTextBox
	{
		public MemoryTextBox(ComboBox box, string key, int maxEntries) => throw new NotImplementedException();
		public void RememberCurrent() => throw new NotImplementedException();
		public void SaveMemory() => throw new NotImplementedException();
	}

	public class MD5
	{
		public void Init() => throw new NotImplementedException();
		public void Update(ushort v) => throw new NotImplementedException();
		public void Update(uint v) => throw new NotImplementedException();
		public void Update(byte[] data, int len) => throw new NotImplementedException();
		public byte[] Final() => throw new NotImplementedException();
	}

	public class MD5_ts
	{
		public void init() => throw new NotImplementedException();
		public void update(byte[] data, uint len) => throw new NotImplementedException();
		public void final() => throw new NotImplementedException();
		public void GetDigest(byte[] digest) => throw new NotImplementedException();
	}

	public class FormOutOfBox : Form { public uint GetSerialNum() => throw new NotImplementedException(); }
	public class FormLicense : Form { public FormLicense(string installationCode, int messageIndex) => throw new NotImplementedException(); }
	public class FormAuthCodeRequest : Form
	{
		public FormAuthCodeRequest(string installationCode, int messageIndex) => throw new NotImplementedException();
		public string GetAuthCode() => throw new NotImplementedException();
	}
	public class FormListSelect : Form
	{
		public FormListSelect(string title, string[] items, object[] tags, int selectedIndex) => throw new NotImplementedException();
		public FormListSelect(string title, string[] items, object[] tags, string[] toolTips, int selectedIndex, bool flag) => throw new NotImplementedException();
		public object GetSelectedTag() => throw new NotImplementedException();
		public int GetSelectedIndex() => throw new NotImplementedException();
	}
	public class FormTextEntry : Form
	{
		public FormTextEntry(string prompt, string title) => throw new NotImplementedException();
		public string GetText() => throw new NotImplementedException();
		public void SetText(string text) => throw new NotImplementedException();
	}
	public class FormBitField : Form
	{
		public FormBitField(string title, XmlNode definition, string value, bool wildcardAllowed) => throw new NotImplementedException();
		public string GetHex() => throw new NotImplementedException();
	}
	public class FormSelectCPVApp : Form
	{
		public void AddApplication(string description) => throw new NotImplementedException();
		public int GetSelections() => throw new NotImplementedException();
	}
	public class FormCardDatabaseGroupControl : Form { public FormCardDatabaseGroupControl(CCardDatabase db) => throw new NotImplementedException(); }
	public class ErrorDisplay : Form { public ErrorDisplay(string message, string details, string extra) => throw new NotImplementedException(); }
	public class CMessageFilter : IMessageFilter { public bool PreFilterMessage(ref Message m) => throw new NotImplementedException(); }
	public class SoftDialog : Form
	{
		public SoftDialog(string message, string[] buttons) => throw new NotImplementedException();
		public string GetResult() => throw new NotImplementedException();
	}
	public class DongleAuth : Form
	{
		public string ReturnValue;
		public DongleAuth(string auth) => throw new NotImplementedException();
	}
	public class FormTextViewer : Form
	{
		public FormTextViewer(string title, string closeButtonText, object unknown1, object unknown2, bool unknown3, int unknown4, object unknown5) => throw new NotImplementedException();
		public void LoadText(FileInfo file) => throw new NotImplementedException();
	}
	public class StageEditor { public static string LoadMessage(string text) => throw new NotImplementedException(); }
	public class FormProfileEditor { public static void ModifyStagePath(DirectoryInfo root, string oldPath, string newPath, bool flag) => throw new NotImplementedException(); }

	public partial class EngLog { public string[] GetScenario() => throw new NotImplementedException(); }
	public partial class PVT_Utility { public void LoadTests(string tableSource) => throw new NotImplementedException(); }

	public static class Lang
	{
		public enum Message
		{
			MINFO_600_LIBRARYWINDOW100 = 600, MINFO_601_LIBRARYWINDOW200, MINFO_602_LIBRARYWINDOW201, MINFO_603_LIBRARYWINDOW202,
			MINFO_604_LIBRARYWINDOW203, MINFO_605_LIBRARYWINDOW204, MINFO_606_LIBRARYWINDOW205, MINFO_607_LIBRARYWINDOW206,
			MINFO_608_LIBRARYWINDOW207, MINFO_609_LIBRARYWINDOW208, MINFO_610_LIBRARYWINDOW209, MINFO_611_LIBRARYWINDOW210,
			MINFO_612_LIBRARYWINDOW211, MINFO_613_LIBRARYWINDOW212, MINFO_614_LIBRARYWINDOW213, MINFO_615_LIBRARYWINDOW214,
			MINFO_616_LIBRARYWINDOW215
		}
	}
}

namespace CPTester.Properties
{
	internal static class Resources
	{
		internal static Icon Perseval => throw new NotImplementedException();
		internal static Bitmap Edit_UndoHS => throw new NotImplementedException();
		internal static Bitmap database_read_only => throw new NotImplementedException();
	}
}

namespace MCLRBA { }

// global namespace, as Permissions.cs uses them
public enum cpvAuths : uint
{
	Gccpvr = 1, Contactless = 2, CardSim = 4, McCpv = 8, HostSim = 16, Manager = 32, NoContact = 64, CardLogin = 128, CountTests = 256,
	TalderixLabTests = 512, FCpv = 1024, Vepar = 2048, Mobile = 4096, Pure = 8192, Eftpos = 16384, Nets = 32768, Dpas = 65536,
	Fimeversion = 262144, Datacard = 524288, Cpt = 1048576, Cat = 2097152, Lite = 4194304, Nodongle = 8388608, Authorised = 16777216,
	Expired = 33554432, Qc = 1073741824, Cancelled = 2147483648
}

public static class Validator
{
	public static byte[] BasicEncode(byte[] data) => throw new NotImplementedException();
	public static byte[] BasicDecode(byte[] data) => throw new NotImplementedException();
}
