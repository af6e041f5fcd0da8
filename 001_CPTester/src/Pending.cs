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
	// Members of FormMain that later issues join to the window (readers, test run, CPV, updates,
	// find/export/replay, scenarios).
	public partial class FormMain
	{
		public static bool GetGPRICS(string location) => throw new NotImplementedException();
		public static bool LoadPVTUtility(bool showDialog, string tableSource, string preChoice) => throw new NotImplementedException();
		public static CCardReader OpenCardReader(CCardReader.SupportedReaders type, string reason) => throw new NotImplementedException();
		public static CCardReader OpenCardReader2(CCardReader.SupportedReaders type, string reason) => throw new NotImplementedException();

		public void SetPromptIcon2(int icon) => throw new NotImplementedException();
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

	public class UserLogin
	{
		public bool Allowed(FormMain.UserPermissions perm) => throw new NotImplementedException();
		public string GetCurrentUser() => throw new NotImplementedException();
		public int GetCurrentUserLevel() => throw new NotImplementedException();
		public string GetPermission(int grade) => throw new NotImplementedException();
		public void SetPermision(int grade, string permissions) => throw new NotImplementedException();
		public void LogOff() => throw new NotImplementedException();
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



	public class FormSelectCPVApp : Form
	{
		public void AddApplication(string description) => throw new NotImplementedException();
		public int GetSelections() => throw new NotImplementedException();
	}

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

namespace CardSim
{
	public enum TLVTags { Track2EquivalentData = 0x57, ApplicationPAN = 0x5A, ApplicationTransactionCounter = 0x9F36 }
}

namespace MCLRBA { }
