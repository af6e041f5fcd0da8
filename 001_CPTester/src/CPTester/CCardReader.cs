using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Base of every card reader driver. A driver overrides what its device does; the virtual
	/// members here are what a reader without that feature answers.
	/// </summary>
	public abstract class CCardReader
	{
		[Flags]
		public enum ReaderStatus { RS_NoCard = 0, RS_CardPresent = 1, RS_MagDataAvailable = 2, RS_NewCard = 4 }

		/// <summary>
		/// The drivers name these bits in five schemes; the names of one thing share one value.
		/// The raw numbers fix the layout: CP88 (contact, stripe tracks 1-3, dongle) returns
		/// 8227 = 1|2|32|8192; Sankyo starts from 42000 = 16|1024|8192|32768 (eject, LEDs, SAM
		/// dongle, setup dialog) and adds the stripe tracks it finds (so 1, 2, 4), the contactless
		/// and dual-coupler bits, and for a contact-only coupler 96 = 32|64 (contact class A and
		/// class B), where a dual coupler gets RC_CLASS_A only; so contact = class A = 32. Bits 0-2
		/// are then the stripe heads, which TclInterpreter hides when tests don't start on insertion.
		/// CSimReader's extra stripe bit follows its test of the JIS track.
		/// </summary>
		[Flags]
		public enum ReaderCaps
		{
			RC_TRACKS12 = 1, RC_MAG_STRIPE_READER = 1, RC_MagStripe = 1, RC_MagRead = 1, RC_MAG_STRIPE = 1, RD_MAG_READ = 1,
			RC_TRACK3 = 2,
			RC_JISSTRIPE = 4, RC_MAG_STRIPE_DEVICE = 4,
			RC_CONTACTLESS = 8,
			RC_Eject = 16, RD_REAR_OUT = 16,
			RC_EMV_CONTACT = 32, RC_ICC = 32, RD_INT_ICC1 = 32, RC_CLASS_A = 32,
			RC_ClassB = 64,
			RC_DUALCOUPLER = 128,
			RC_ENTRY_PORT = 256, RD_REAR_IN = 256,
			RC_HAS_STACKER = 512,
			RC_Led = 1024, Leds = 1024,
			ControllableLeds = 2048,
			RC_ResetReader = 4096, C_CARD_RESET = 4096,
			RC_Dongle = 8192, RD_INT_SAM1 = 8192,
			RC_CardActivate = 16384,
			RC_PROPERTIES_EDIT = 32768, C_HAS_CONFIG = 32768,
			RC_APDU = 65536,
			RC_SpecialCommands = 131072,
			RC_OnKeyboard = 262144,
			RC_AvailablePresent = 524288,
			RC_IncPrompt = 1048576,
			CarrierRead = 2097152,
			CarrierWrite = 4194304
		}

		public enum MifareCommands { MF_GetUID, MF_ReadBlock, MF_WriteUltraLite, MF_WriteStandard, MF_LoadKey, MF_Authenticate, MF_ReaderSpecific }

		public enum EJECT_PATH { FRONT, REAR }

		/// <summary>
		/// Values 0-19 index strReaderName, bReaderHasSetup and the setup dialogs' Add menus,
		/// and are what readercollection.xml stores. FormReaderSetup/FormReaderSetupDefault hide
		/// indexes 1 and 8 without CE_CARD_SIM, FormReaderSetup2 hides ICT240 and
		/// Sankyo3K7_NoCTLS: so those are the two simulator slots. They hide 6, 7, 9, 14 without
		/// CE_CONTACTLESS (the contactless readers), 13 without CE_MOBILE (In2Pay), 5 (MP65) with
		/// CE_NO_CONTACT and always 12 (VFI520). Dummy marks a removed entry and takes the last
		/// index, so every index names a type.
		/// </summary>
		public enum SupportedReaders
		{
			P88 = 0, ICT240 = 1, CT_CARD_SIM_CONTACT = 1, Sankyo3K7 = 2, Magtek350 = 3, Sankyo3R1 = 4, MP65 = 5, ViVOtech = 6,
			OTI6 = 7, READER_OTI_S6000 = 7, Sankyo3K7_NoCTLS = 8, CT_CARD_SIM_CONTACTLESS = 8, PCSC_contactless = 9,
			PCSC_contact = 10, SwipeReader = 11, VFI520 = 12, In2Pay_SD = 13, READER_OTI_S5000 = 14, Magtek380 = 15, P89 = 16,
			SimDiag = 17, VFI520_NoCTLS = 18, Dummy = 19
		}

		/// <summary>
		/// Card types a reader can be switched to; Sankyo numbers the same modes 0 contact ... 5 I2C.
		/// </summary>
		public enum CardMode { EMV, MEM_1, MEM_2, MEM_3, MIFARE, I2C, AT88SC1608, AT88SC101, AT88SC1003 }

		public static string[] strReaderName =
		{
			"XAC P88", "Card Simulator (Contact)", "Sankyo 3K7", "Magtek IntelliStripe 350", "Sankyo 3R1", "Micropross MP65",
			"ViVOtech", "OTI Saturn 6000", "Card Simulator (Contactless)", "PC/SC Contactless", "PC/SC Contact",
			"Keyboard Swipe Reader", "VeriFone 520", "In2Pay microSD", "OTI Saturn 5000", "Magtek IntelliStripe 380",
			"XAC P89", "Simulator Diagnostic", "VeriFone 520 Contact", "Dummy"
		};
		// The types the setup dialogs have a Setup entry for.
		public static bool[] bReaderHasSetup =
		{
			true, false, true, false, true, true, true, true, false, false, false, false, false, false, false, false, false, false, false, false
		};

		public SupportedReaders rdrType;
		public string[] promptImages;
		protected bool m_bDongle, m_bActive, m_bCurrent, usesKeyboardInput;
		public EJECT_PATH EjectPath { get; set; }

		protected CCardReader() { }

		protected void SetActive(bool active) { m_bActive = active; }
		public bool GetActive() { return m_bActive; }

		/// <summary>
		/// The five prompt pictures of a reader, named from its prefix ("ccxac0.gif" ...).
		/// </summary>
		protected void DefineImageList(string prefix)
		{
			promptImages = new string[5];
			for (int i = 0; i < promptImages.Length; i++)
				promptImages[i] = prefix + i + ".gif";
		}

		/// <summary>
		/// The drivers pass on the ATR as it came; nothing is kept from it here.
		/// </summary>
		protected void ProcessATR(byte[] atr) { }

		/// <summary>
		/// Puts 0x10 before each 02, 03 or 10 byte so framing bytes can't occur inside a packet
		/// (SimDiag's receiver drops the 0x10 again). The flag is not used; SimDiag passes false.
		/// </summary>
		protected byte[] InsertStuffing(byte[] data, bool flag)
		{
			List<byte> stuffed = new List<byte>();
			foreach (byte b in data)
			{
				if (b == 0x02 || b == 0x03 || b == 0x10)
					stuffed.Add(0x10);
				stuffed.Add(b);
			}
			return stuffed.ToArray();
		}

		/// <summary>
		/// Tests a capability by its name without the "RC_" prefix (Tcl "reader caps CONTACTLESS"),
		/// or by its full name.
		/// </summary>
		public bool IsCapable(string ofWhat)
		{
			ReaderCaps cap;
			if (!Enum.TryParse("RC_" + ofWhat, true, out cap) && !Enum.TryParse(ofWhat, true, out cap))
				return false;
			return cap != 0 && (GetReaderCaps() & cap) == cap;
		}

		public abstract bool Initialise(string info);
		public abstract string GetReaderInfo();
		public abstract ReaderStatus GetReaderStatus();

		public virtual bool LoadCard() { return false; }
		public virtual ReaderCaps GetReaderCaps() { return 0; }
		public virtual byte[] ActivateCard() { return new byte[0]; }
		public virtual void DeactivateCard() { }
		public virtual byte[] APDU(byte[] apdu) { return new byte[] { 0x6D, 0x00 }; }
		public virtual void Eject() { }
		public virtual string GetMagStripeData() { return "Blank@Blank@Blank@Blank"; }
		public virtual string SpecialCommand(string command) { return string.Empty; }
		public virtual string GetDongleNumber() { return string.Empty; }
		public virtual bool Dongled() { return m_bDongle; }
		public virtual byte[] DongleAPDU(byte[] apdu) { return new byte[0]; }
		public virtual byte[] DongleAPDU(byte[] apdu, int dummy) { return DongleAPDU(apdu); }
		public virtual string GetReaderModel() { return strReaderName[(int)rdrType]; }
		public virtual string GetSerial() { return string.Empty; }
		public virtual void Close() { }
		public virtual bool Poll() { return false; }
		public virtual DialogResult Properties() { return DialogResult.None; }
		public virtual bool ReaderConnected() { return m_bActive; }
		public virtual void Reset() { }
		public virtual void SetCurrent(bool current) { m_bCurrent = current; }
		public virtual void EnterSleep() { }
		public virtual void WakeUp() { }
		public virtual void PollingMode03() { }
		public virtual void PollingMode04() { }
		public virtual byte[] MifareCommand(MifareCommands command, int sector, int block, byte[] data) { return new byte[0]; }
	}
}
