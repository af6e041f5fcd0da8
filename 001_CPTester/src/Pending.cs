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
		public static CCardReader OpenCardReader(CCardReader.SupportedReaders type, string reason) => throw new NotImplementedException();
		public static CCardReader OpenCardReader2(CCardReader.SupportedReaders type, string reason) => throw new NotImplementedException();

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

	public abstract class CCardReader
	{
		public enum ReaderStatus { RS_NoCard = 0, RS_CardPresent = 1, RS_MagDataAvailable = 2, RS_NewCard = 4 }
		[Flags]
		public enum ReaderCaps
		{
			RC_EMV_CONTACT = 1, RC_ICC = 1, RD_INT_ICC1 = 1, RC_CLASS_A = 2, RC_ClassB = 4, RC_CONTACTLESS = 8, RC_DUALCOUPLER = 16,
			RC_MAG_STRIPE_READER = 32, RC_MagStripe = 32, RC_MagRead = 32, RC_MAG_STRIPE = 32, RD_MAG_READ = 32, RC_TRACKS12 = 32,
			RC_MAG_STRIPE_DEVICE = 64, RC_TRACK3 = 64, RC_JISSTRIPE = 128, RC_Eject = 256, RD_REAR_OUT = 256, RC_ENTRY_PORT = 512,
			RD_REAR_IN = 512, RC_HAS_STACKER = 1024, RC_Led = 2048, Leds = 2048, ControllableLeds = 4096, RC_Dongle = 8192,
			RD_INT_SAM1 = 8192, RC_PROPERTIES_EDIT = 16384, C_HAS_CONFIG = 16384, RC_ResetReader = 32768, C_CARD_RESET = 32768,
			RC_CardActivate = 65536, RC_APDU = 131072, RC_SpecialCommands = 262144, RC_OnKeyboard = 524288,
			RC_AvailablePresent = 1048576, RC_IncPrompt = 2097152, CarrierRead = 4194304, CarrierWrite = 8388608
		}
		public enum MifareCommands { MF_GetUID, MF_ReadBlock, MF_WriteUltraLite, MF_WriteStandard, MF_LoadKey, MF_Authenticate, MF_ReaderSpecific }
		public enum EJECT_PATH { X }
		public enum SupportedReaders
		{
			P88, ICT240, Sankyo3K7, Magtek350, Sankyo3R1, MP65, ViVOtech, OTI6, READER_OTI_S6000 = 7, Sankyo3K7_NoCTLS, PCSC_contactless,
			PCSC_contact, SwipeReader, VFI520, In2Pay_SD, READER_OTI_S5000, Magtek380, P89, SimDiag, VFI520_NoCTLS,
			CT_CARD_SIM_CONTACT, CT_CARD_SIM_CONTACTLESS, Dummy = 99
		}
		public enum CardMode { EMV, MEM_1, MEM_2, MEM_3, MIFARE, I2C, AT88SC1608, AT88SC101, AT88SC1003 }

		public SupportedReaders rdrType;
		public string[] promptImages;
		protected bool m_bDongle, m_bActive, m_bCurrent, usesKeyboardInput;
		public static string[] strReaderName = new string[0];
		public static bool[] bReaderHasSetup = new bool[0];
		public EJECT_PATH EjectPath { get; set; }

		protected CCardReader() { }
		protected void SetActive(bool active) => throw new NotImplementedException();
		public bool GetActive() => throw new NotImplementedException();
		protected void DefineImageList(string prefix) => throw new NotImplementedException();
		protected void ProcessATR(byte[] atr) => throw new NotImplementedException();
		protected byte[] InsertStuffing(byte[] data, bool flag) => throw new NotImplementedException();
		public bool IsCapable(string ofWhat) => throw new NotImplementedException();
		public virtual bool LoadCard() => throw new NotImplementedException();
		public abstract bool Initialise(string info);
		public abstract string GetReaderInfo();
		public abstract ReaderStatus GetReaderStatus();
		public virtual ReaderCaps GetReaderCaps() => throw new NotImplementedException();
		public virtual byte[] ActivateCard() => throw new NotImplementedException();
		public virtual void DeactivateCard() => throw new NotImplementedException();
		public virtual byte[] APDU(byte[] apdu) => throw new NotImplementedException();
		public virtual void Eject() => throw new NotImplementedException();
		public virtual string GetMagStripeData() => throw new NotImplementedException();
		public virtual string SpecialCommand(string command) => throw new NotImplementedException();
		public virtual string GetDongleNumber() => throw new NotImplementedException();
		public virtual bool Dongled() => throw new NotImplementedException();
		public virtual byte[] DongleAPDU(byte[] apdu) => throw new NotImplementedException();
		public virtual byte[] DongleAPDU(byte[] apdu, int dummy) => throw new NotImplementedException();
		public virtual string GetReaderModel() => throw new NotImplementedException();
		public virtual string GetSerial() => throw new NotImplementedException();
		public virtual void Close() => throw new NotImplementedException();
		public virtual bool Poll() => throw new NotImplementedException();
		public virtual DialogResult Properties() => throw new NotImplementedException();
		public virtual bool ReaderConnected() => throw new NotImplementedException();
		public virtual void Reset() => throw new NotImplementedException();
		public virtual void SetCurrent(bool current) => throw new NotImplementedException();
		public virtual void EnterSleep() => throw new NotImplementedException();
		public virtual void WakeUp() => throw new NotImplementedException();
		public virtual void PollingMode03() => throw new NotImplementedException();
		public virtual void PollingMode04() => throw new NotImplementedException();
		public virtual byte[] MifareCommand(MifareCommands command, int sector, int block, byte[] data) => throw new NotImplementedException();
	}

	public class CVivoTech : CCardReader
	{
		public override bool Initialise(string info) => throw new NotImplementedException();
		public override string GetReaderInfo() => throw new NotImplementedException();
		public override ReaderStatus GetReaderStatus() => throw new NotImplementedException();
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

	public class VirtuaReader : Form
	{
		public Button InsertButton;
		public VirtuaReader(CSimReader reader) => throw new NotImplementedException();
	}

	public class MTSerial
	{
		public MTSerial(string port) => throw new NotImplementedException();
		public bool IsOpen() => throw new NotImplementedException();
		public void ClosePort() => throw new NotImplementedException();
		public void WriteLine(string s) => throw new NotImplementedException();
		public string ReadLine() => throw new NotImplementedException();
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

	public static class Tag { public const uint TAG_SESSION = 0, TAG_SLAVE = 1; }
	public enum Ins
	{
		INS_OPEN_SESSION, INS_VALIDATE_SESSION, INS_CLOSE_SESSION, INS_GET_STATUS, INS_DUAL_INTERFACE_ENABLE, INS_DUAL_INTERFACE_DISABLE,
		INS_COLD_RESET, INS_WARM_RESET, INS_POWER_OFF, INS_SEND_APDU_PPS, INS_WRITE_ENTRY_POINT, INS_SET_POST_ATR_PARAMETERS,
		INS_READ_FROM_ENTRY_POINT, INS_WRITE_TO_ENTRY_POINT
	}
	public static class StatusIndexVal
	{
		public const uint STATUS_IDX_SUCCESS = 0, STATUS_IDX_SESSION = 1, STATUS_IDX_SLAVE_ERROR = 2, STATUS_IDX_FUNCTION_FAILED = 3,
			STATUS_IDX_INVALID_INSTRUCTION = 4, STATUS_IDX_BAD_INSTRUCTION_PARAMETERS = 5, STATUS_IDX_ERROR_OCCURRED = 6;
	}
	public static class StatusSession { public const uint STATUS_INVALID_LICENSE_KEY = 0; }
	public static class StatusVal60 { public const uint STATUS_SUCCESS = 0x60; }
	public static class StatusValC0 { public const uint STATUS_READ_DISK_FAIL = 0xC0; }
	public static class StatusValC1 { public const uint STATUS_WARM_RESET_FAIL = 0xC1; }
	public static class StatusValC2 { public const uint STATUS_POWER_ON_FAIL = 0xC2; }
	public static class StatusValC3 { public const uint STATUS_POWER_OFF_FAIL = 0xC3; }
	public static class StatusValC4 { public const uint STATUS_COLD_RESET_FAIL = 0xC4; }
	public enum HCI_PIPE : byte { ADM_PIPE = 1, ID_PIPE = 2 }
	public enum HCI_REG : byte { ADM_N_PATCH_VERSION, ADM_Y_CARD_TYPE, ADM_B_SPI_DETECT, ADM_B_SPI_PRESENT, ID_N_SIM_PIN_REQUIREMENTS }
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

namespace CardSim
{
	public enum TLVTags { Track2EquivalentData = 0x57, ApplicationPAN = 0x5A, ApplicationTransactionCounter = 0x9F36 }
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
