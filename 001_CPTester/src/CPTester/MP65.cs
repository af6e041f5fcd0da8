/*
 * Drives an MP65 card tester through the native MP300Com.dll, so the program can talk to a card
 * either over ISO contacts or over an SWP/HCI link that emulates a contactless host. Initialise
 * opens the connection, applies the configured voltage and reads the serial number; ActivateCard,
 * APDU and DeactivateCard then run one card session. SpecialCommand switches between contact and
 * SWP mode, and OpenSWP/CloseSWP hold the link state in m_usingSWP, virtualCardActivated and
 * cardAPDUPipe, which APDU reads to choose its path. SWP traffic is split into pipe-tagged frames
 * by SendSWPMessage and joined again by GetSWPMessage. A nested setup dialog edits the stored
 * voltage, IP and USB settings that Initialise reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections;

namespace CPTester
{
	/// <summary>
	/// Reader implementation whose methods all address coupler 0 on the tester, so a single card
	/// slot is driven per instance.
	/// </summary>
	class MP65 : CCardReader
	{
		#region MP300Com.dll functions used
		[DllImport ("MP300Com.dll")]
		public static extern short SetDLLParameter (int Param, int Value);
		
		[DllImport ("MP300Com.dll")]
		public static extern int OpenCommunication (IntPtr host);
		[DllImport ("MP300Com.dll")]
		public static extern int CloseCommunication ();
		
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_CardDetect (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_GetVersion (IntPtr pVersion);
		[DllImport ("MP300Com.dll")]
		public static extern short MPOS_OpenResource (int ResID, byte CplNum, int BlockingMode);
		[DllImport ("MP300Com.dll")]
		public static extern short MPOS_CloseResource (int ResID, byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_VCCSelectMV (byte CplNum, short ValVcc);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_ChangeProtocolParameters (byte CplNum, int TypeParam, IntPtr Param, int ParamSize);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_OnCmm (byte CplNum, int Frequency, IntPtr pATRLg, IntPtr pATRBuf);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_OffCmm (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SendAPDU (byte CplNum, int Command, int Lc, IntPtr pLcField, int Le, IntPtr pLeField, IntPtr pLeFieldLen, IntPtr SW1SW2);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_IsoOpen (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_IsoClose (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_IsoDeactivate (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_GetEepromSys (byte type, IntPtr result);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_ResetHard (byte CplNum);
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SwpOpen (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SwpOn (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcOpen (byte CplNum, int Rfu); 
		[DllImport ("MP300Com.dll", EntryPoint="MPS_LlcClose")]
		public static extern short MPS_LlcClose (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SwpChangeParameters (byte CplNum, int paramType, int pParam, int param2); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcChangeParameters (byte CplNum, int paramType, int pParam, int param2); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SwpOff (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_SwpClose (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcOn (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcOff (byte CplNum); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcReset (byte CplNum, int protocol); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcReadFrame (byte CplNum, int protocol, IntPtr pLength, IntPtr pBuf); 
		[DllImport ("MP300Com.dll")]
		public static extern short MPS_LlcWriteFrame (byte CplNum, int protocol, IntPtr pLength, IntPtr pBuf); 
		#endregion
		
		#region Constructors etc
		/// <summary>
		/// Parameter id passed to SetDLLParameter at start-up; Initialise sets it to 5000.
		/// </summary>
		const string dllname= "MP300Com.dll";
		const int TCP_TIMEOUT = 1;
		/// <summary>
		/// Type code for MPS_ChangeProtocolParameters in Initialise; the setup form also reuses the
		/// value as its left margin.
		/// </summary>
		const int CPP_STANDARD_USED = 12;
		/// <summary>
		/// Second token of a "C" special command; exactly this string selects contact (ISO) mode
		/// and any other value selects SWP.
		/// </summary>
		public static string m_strUseISO = "0";
		/// <summary>
		/// Value that the "C" command writes back into its command string when SWP mode is active.
		/// </summary>
		public static string m_strUseSWP = "1";
		public static string m_strProtocolA = "A";
		public static string m_strProtocolB = "B";
		public static string m_strProtocolBprime = "Bprime";
		public static string m_strProtocolF = "F";
		public static string m_strProtocolDefault = m_strProtocolA;
		/// <summary>
		/// Maps each protocol name to the pipe byte used for card APDUs over SWP; filled once in
		/// the static constructor.
		/// </summary>
		public static Dictionary <string,byte> m_dictGatesStandard = new Dictionary<string, byte>();
		/// <summary>
		/// Protocol names that a "C" command will accept before it opens SWP.
		/// </summary>
		static List <string> m_listProtocolPriorities = new List<string> ();
		
		/// <summary>
		/// True while APDUs are routed over SWP instead of the contact interface.
		/// </summary>
		bool m_usingSWP = false;

		/// <summary>
		/// Clock in Hz passed to MPS_OnCmm at activation; the "F" command changes it only within 1
		/// to 5 MHz.
		/// </summary>
		int cardClockFrequency = 3570000;
		String serialNumber;
		String IP_Address;
		HCIRegistry registry;
		/// <summary>
		/// Set once OpenSWP has finished its link setup, so later OpenSWP calls skip it; CloseSWP
		/// clears it.
		/// </summary>
		bool virtualCardActivated = false;
		/// <summary>
		/// Pipe used for SWP APDU frames; reset to protocol A's pipe and switched by OpenSWP only
		/// if the wanted pipe was opened during setup.
		/// </summary>
		byte cardAPDUPipe;
		/// <summary>
		/// When set, non-SWP APDUs are sent with Le 0 instead of the Le taken from the command.
		/// </summary>
		bool isoExtendedAPDUs = false;
		/// <summary>
		/// Tick count at the start of SWP setup; the attach wait in OpenSWP runs 2000 ms from it.
		/// </summary>
		int beginTimeStamp;

		/// <summary>
		/// Builds the protocol-to-pipe table and the accepted protocol list before any instance
		/// exists, because the instance constructor already reads the table.
		/// </summary>
		static MP65 ()
		{
			m_dictGatesStandard.Add(m_strProtocolA, 0x23);
			m_dictGatesStandard.Add(m_strProtocolB, 0x21);
			m_dictGatesStandard.Add(m_strProtocolBprime, 0x22);
			m_dictGatesStandard.Add(m_strProtocolF, 0x24);
			m_listProtocolPriorities.Add(m_strProtocolA);
			m_listProtocolPriorities.Add(m_strProtocolB);
			m_listProtocolPriorities.Add(m_strProtocolBprime);
			m_listProtocolPriorities.Add(m_strProtocolF);
		}

		/// <summary>
		/// Takes the IP address from the stored settings, and starts with an empty serial number,
		/// an empty HCI registry and protocol A's pipe.
		/// </summary>
		public MP65 ()
		{
			rdrType = SupportedReaders.MP65;
			IP_Address = FormMain.mGenSetAccess.GetConfigString("MP65", "IPA", "192.168.10.69");
			serialNumber = String.Empty;
			registry = new HCIRegistry();
			cardAPDUPipe = m_dictGatesStandard[m_strProtocolDefault];
		}
		#endregion

		#region Initialise
		/// <summary>
		/// Opens and configures the tester; each native step runs only if the one before returned
		/// 0, so the first failure skips every step after it and Initialise returns false.
		/// </summary>
		public override bool Initialise (string info)
		{
			// Set before OpenCommunication so that the value is already in force when the
			// connection is made.
			SetDLLParameter(TCP_TIMEOUT, 5000);

			IntPtr hostPtr;
			int ret, vcc;
			short voltage;
			IntPtr pEEPROM;

            // A nonzero USB setting (default 1) selects USB; otherwise the host string is port
            // 10779 followed by the configured IP address.
            if (FormMain.mGenSetAccess.GetConfigInt("MP65", "USB", 1) != 0)
                hostPtr = Marshal.StringToHGlobalAnsi("USB");
            else
                hostPtr = Marshal.StringToHGlobalAnsi("10779:" + IP_Address);

			ret = OpenCommunication(hostPtr);
			if (ret == 0) ret = MPOS_OpenResource(65, 0, 0);
			
			if (ret == 0) {
				// The stored index matches the setup combo box: 0 gives 5000 mV, 2 gives 1800 mV,
				// and any other value keeps 3300 mV.
				vcc = FormMain.mGenSetAccess.GetConfigInt("MP65", "Vcc", 1);

				voltage = 3300;
				switch ( vcc )
				{
				case 0:
					voltage = 5000;
					break;
				case 2:
					voltage = 1800;
					break;
				}
				
				ret = MPS_VCCSelectMV(0,voltage);
			}
			if (ret == 0) {
				ret = MPS_ChangeProtocolParameters( (byte)0, CPP_STANDARD_USED, (IntPtr)1, 0 ); }
			if (ret == 0) {
				// The serial number is read from system EEPROM into an 80-byte native buffer and
				// kept only if the read succeeded.
				pEEPROM = Marshal.AllocHGlobal(80);
				ret = MPS_GetEepromSys ( (Byte) 1, pEEPROM);
				if (ret == 0) serialNumber = Marshal.PtrToStringAnsi(pEEPROM) ;
				Marshal.FreeHGlobal(pEEPROM);
			}
			
			// Marks the reader active only when every step succeeded; ReaderConnected reports this
			// flag.
			SetActive( ret == 0 );
			DefineImageList("");
			
			return ret == 0;
		}
		#endregion

		#region ProtocolLayerModule Functions
		public override CCardReader.ReaderCaps GetReaderCaps()
		{
			return ReaderCaps.RC_CardActivate | ReaderCaps.RC_APDU | ReaderCaps.RC_MagStripe | ReaderCaps.RC_ResetReader | ReaderCaps.RC_SpecialCommands;
		}
		/// <summary>
		/// Powers the card at cardClockFrequency and returns its ATR, or an empty array if power-on
		/// fails; the result is logged in either case.
		/// </summary>
		public override byte[] ActivateCard ()
		{
			byte[] buffer = new byte[0];

			IntPtr atrBuf =	Marshal.AllocHGlobal(64);
			IntPtr pAtlg = Marshal.AllocHGlobal(4);
			short ret = MPS_OnCmm( 0, cardClockFrequency, pAtlg, atrBuf );
			if (ret == 0)
			{
				// The ATR length is read as a 16-bit value from the 4-byte buffer and sizes the
				// copy from the 64-byte ATR buffer.
				short tlg = Marshal.ReadInt16(pAtlg);
				buffer = new byte[tlg];
				Marshal.Copy(atrBuf, buffer, 0, tlg);
			}
			Marshal.FreeHGlobal(pAtlg);
			Marshal.FreeHGlobal(atrBuf);
			FormMain.engineeringLog.CardATR(buffer);
			return buffer;

		}

		/// <summary>
		/// Ends the SWP session first, if one is open, so the virtual card gets its close messages
		/// before the contacts are powered off.
		/// </summary>
		public override void DeactivateCard ()
		{
			if (m_usingSWP)
			{
				CloseSWP ();
				m_usingSWP = false;
			}
			MPS_OffCmm(0);
		}

		public override string GetReaderInfo ()
		{
			return strReaderName[(int)rdrType] + "\r\nSerial Number " + serialNumber + "\r\nEthernet IP Address " + IP_Address;
		}

		public override DialogResult Properties ()
		{
			FormMP65Setup frm = new FormMP65Setup();
			return frm.ShowDialog();
		}

		/// <summary>
		/// Status code 0 from the card-detect call is read as a card being present; any other value
		/// means no card.
		/// </summary>
		public override ReaderStatus GetReaderStatus()
		{
			if (MPS_CardDetect(0) == 0)
				return ReaderStatus.RS_CardPresent;
			else
				return ReaderStatus.RS_NoCard;
		}

		/// <summary>
		/// Sends one APDU and returns the response data followed by SW1 SW2, on either path; the
		/// command and the response are both logged.
		/// </summary>
		public override byte[] APDU(byte[] apdu)
		{
			int ret;
			byte[] rsp = new byte[0];
			byte[] SWbytes;
			
			FormMain.engineeringLog.CardSend(apdu);
			if (m_usingSWP)
			{
				// Over SWP the APDU is sent on cardAPDUPipe with instruction 0x50 and one zero
				// byte appended, and the reply is waited for with GetSWPCardResponse.
				byte[] msg = new byte[apdu.Length+1];
				for (int i=0; i<apdu.Length; i++) msg[i] = apdu[i];
				msg[apdu.Length] = (byte)0;
				SendSWPMessage(cardAPDUPipe, 0x50, msg);
				rsp = GetSWPCardResponse();
			}
			else
			{
				// Packs CLA INS P1 P2 into one int for the library, e.g. 00 A4 04 00 becomes
				// 0x00A40400.
				int cmd = (apdu[0] << 24) + ((apdu[1] & 0xff) << 16) + ((apdu[2] & 0xff) << 8) + (apdu[3] & 0xff);
				IntPtr toCard = IntPtr.Zero;
				// Lc or Le is set to this value when that field is absent from the command.
				const int NotPresent = int.MinValue;
				int Le;
				
				int Lc;
				
				IntPtr RespBuf;
				IntPtr pRespLen, pLeField;
				
				RespBuf = Marshal.AllocHGlobal(0x100);
				pRespLen = Marshal.AllocHGlobal(4);
				Marshal.WriteInt32(pRespLen, 0);
				pLeField = Marshal.AllocHGlobal(2);
				Marshal.WriteInt16(pLeField, 0);
				
				// Longer than five bytes is treated as a case-3 command: byte 4 is Lc and the data
				// from byte 5 is copied to native memory. Exactly five bytes is treated as case 2,
				// with byte 4 as Le.
				if (apdu.Length > 5)
				{
					toCard = Marshal.AllocHGlobal(apdu.Length - 5);
					Marshal.Copy(apdu, 5, toCard, apdu.Length - 5);
					Lc = (int)apdu[4] & 0xff;
					Le = NotPresent;
				}
				else
				{
					Le = apdu[4] & 0xff;
					Lc = NotPresent;
				}
				
				if (isoExtendedAPDUs) {
				ret = MPS_SendAPDU(0, cmd, Lc, toCard, 0, RespBuf, pRespLen, pLeField);
				}
				else {
				ret = MPS_SendAPDU(0, cmd, Lc, toCard, Le, RespBuf, pRespLen, pLeField);
				}
				if (ret == 0) {
					int resLen = Marshal.ReadInt32(pRespLen);
					// Status words come back in pLeField with SW1 in its second byte, so they are
					// swapped when appended; e.g. stored bytes 00 90 give 90 00 at the end.
					rsp = new byte[resLen + 2];
					if (resLen > 0 )
					{
						Marshal.Copy(RespBuf, rsp, 0, resLen);
					}
					SWbytes = new byte[2];
					Marshal.Copy(pLeField, SWbytes, 0, 2);
					rsp[resLen] = SWbytes[1];
					rsp[resLen+1] = SWbytes[0];
					
					// With no data returned, 61 xx is followed by GET RESPONSE with Le xx, and 6C
					// xx by the same command resent with Le xx. A successful follow-up replaces
					// the whole response.
					if (resLen == 0) {
						bool resend = false;
						if (SWbytes[1] == 0x61) {
							//GET RESPONSE
							ret = MPS_SendAPDU( 0, 0x00C00000, NotPresent, IntPtr.Zero, SWbytes[0], RespBuf, pRespLen, pLeField);
							resend = (ret == 0);
						}
						else if (SWbytes[1] == 0x6C) {
							//New Le
							ret = MPS_SendAPDU( 0, cmd, NotPresent, IntPtr.Zero, SWbytes[0], RespBuf, pRespLen, pLeField);
							resend = (ret == 0);
						}
						if (resend) {
							resLen = Marshal.ReadInt32(pRespLen);
							rsp = new byte[resLen + 2];
							if (resLen > 0 ) { Marshal.Copy(RespBuf,rsp,0,resLen); }
							Marshal.Copy(pLeField, SWbytes, 0, 2);
							rsp[rsp.Length-2] = SWbytes[1];
							rsp[rsp.Length-1] = SWbytes[0];
						}				
					}
				}
				Marshal.FreeHGlobal(pLeField);
				Marshal.FreeHGlobal(pRespLen);
				Marshal.FreeHGlobal(RespBuf);
				if (toCard != IntPtr.Zero) Marshal.FreeHGlobal(toCard);
			}
			FormMain.engineeringLog.CardReceive(rsp);
			return rsp;
		}
		#endregion
		
		/// <summary>
		/// Hard-resets coupler 0.
		/// </summary>
		public override void Reset ()
		{
			MPS_ResetHard(0);
		}
		
		/// <summary>
		/// Releases the resource opened in Initialise before the connection itself is closed.
		/// </summary>
		public override void Close ()
		{
			MPOS_CloseResource (65, 0);
			CloseCommunication();
		}
		/// <summary>
		/// Handles text commands of the form "letter args": C sets contact or SWP mode, V sets
		/// voltage in mV, F sets the clock in Hz, and E toggles extended APDUs. The method always
		/// returns an empty string.
		/// </summary>
		public override string SpecialCommand(string command)
		{
			string rsp = String.Empty;
			string[] parms = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			switch (parms[0]) {
			case "C":
				string strUseISO = m_strUseISO;
				string strProtocol = m_strProtocolDefault;
				// A bare "C" changes nothing.
				if (parms.Length <= 1)
					break;
				strUseISO = parms[1];
				bool bUseContactless = (( strUseISO != m_strUseISO ) );
				if( bUseContactless && parms.Length > 2 ) strProtocol = parms[2];

				// The link is opened or closed only when the requested mode differs from the
				// current one. A contactless request with an unknown protocol name closes SWP.
				if (m_usingSWP != bUseContactless )
				{
					if (bUseContactless && m_listProtocolPriorities.Contains(strProtocol) )
						OpenSWP (strProtocol);
					else
						CloseSWP ();
				}
				command = m_usingSWP ? m_strUseSWP : m_strUseISO;
				
				break;
				
			case "V":
				int index = 3300;
				if (parms.Length > 1)
				{
					// TryParse sets index to 0 when parsing fails, so a bad argument is passed on
					// as 0 mV; with no argument 3300 mV is used.
					Int32.TryParse(parms[1], out index);
				}
				MPS_VCCSelectMV(0, (short)index);
				break;
			case "F":
				
				int parm = 3570000;
				if (parms.Length > 1) {
					// A failed parse gives 0, which falls outside the range, so the clock stays
					// unchanged.
					Int32.TryParse(parms[1], out parm);
				}
				if (parm >= 1000000 && parm <= 5000000) {
					cardClockFrequency = parm;
				}
				break;
			case "E":
				if (parms.Length > 1)
					isoExtendedAPDUs = (parms[1].Contains("1") || parms[1].ToUpper().Contains("ON"));
				break;
			}
			return rsp;
		}


		#region Get and accessor functions
		public override bool ReaderConnected()
		{
			return GetActive();
		}
		public override string GetSerial()
		{
			return serialNumber;
		}
		#endregion
		
		#region SWP CODE
		/// <summary>
		/// Reads LLC frames until one carries the 0x80 final-fragment flag in its first byte, or
		/// until the deadline passes. It returns the assembled message, starting with the pipe byte
		/// and then the instruction byte.
		/// </summary>
		byte[] GetSWPMessage()
		{
			int ret;
			const int SWP_TIMEOUT = 1000;
			byte[] buffer = new byte[0];
			byte[] swpMessage = new byte[1024];
			IntPtr pBuf, pLength;
			int bufferSize;
			int swpMessageLength = 0;

			pBuf = Marshal.AllocHGlobal(40);
			pLength = Marshal.AllocHGlobal(4);
			// The wait starts at 1000 ms and grows by 500 ms for each non-empty frame received, so
			// a long multi-frame message can finish arriving.
			int triggerTick = Environment.TickCount + SWP_TIMEOUT;
			
			do
			{
				// The length is reset to the 40-byte capacity before every read because the call
				// overwrites it with the received length.
				Marshal.WriteInt32(pLength, 40);
				ret = MPS_LlcReadFrame(0,0,pLength,pBuf);
				if (ret == 0)
				{
					bufferSize = Marshal.ReadInt32(pLength);
					buffer = new byte[bufferSize];
					Marshal.Copy(pBuf, buffer, 0 , bufferSize);
					if (buffer.Length > 0)
					{
						if ((buffer[0] & 0x80) != 0)
						{
							// A final frame after earlier fragments drops its own pipe byte and is
							// appended. A final frame with nothing before it is returned exactly
							// as received.
							if (swpMessageLength > 0)
							{
							int i;
								for (i = 1; i < buffer.Length && swpMessageLength < swpMessage.Length; i++)
									swpMessage[swpMessageLength++] = buffer[i];
								buffer = new byte[swpMessageLength];
								for (i = 0; i < swpMessageLength; i++)
									buffer[i] = swpMessage[i];
							}
							break;
						}
						else
						{
							// Only the first fragment keeps its leading pipe byte, so the joined
							// message has one header; at most 1024 bytes are kept.
							int i = (swpMessageLength > 0) ? 1 : 0;
							for (; i < buffer.Length && swpMessageLength < swpMessage.Length; i++)
								swpMessage[swpMessageLength++] = buffer[i];
						}
						triggerTick += 0x1F4;
					}
				}
				else if (ret != 202)
					break;
			} while (Environment.TickCount < triggerTick);
			Marshal.FreeHGlobal(pLength);
			Marshal.FreeHGlobal(pBuf);
			return buffer;
		}

		/// <summary>
		/// Discards every SWP message whose instruction byte is not 0x50 and returns the first one
		/// that is, minus its pipe and instruction bytes. It returns empty once a read yields one
		/// byte or fewer.
		/// </summary>
		byte[] GetSWPCardResponse()
		{
			bool gotResponse = false;

			while (!gotResponse)
			{
				byte[] rsp = GetSWPMessage();
				if ( rsp.Length > 1 )
				{
					if ( rsp[1] == 0x50 ) // Card response to APDU
					{
						byte[] cardRsp = new byte[rsp.Length - 2];
						for (int i = 2; i < rsp.Length; i++)
							cardRsp[i-2] = rsp[i];
						return cardRsp;
					}
				}
				else
				{
					gotResponse = true;
				}
			}
			return new byte[0];
		}
		
		/// <summary>
		/// Prefixes msg with the instruction byte and sends it in chunks of up to 28 bytes, each
		/// behind a pipe byte. E.g. 60 bytes go out as 28, 28 and 4, and the last frame has
		/// pipe|0x80 to mark the end.
		/// </summary>
		void SendSWPMessage(byte pipe, byte ins, byte[] msg)
		{
			byte[] swpMessage;
			if (msg == null)
				swpMessage = new byte[1];
			else
			{
				swpMessage = new byte[msg.Length + 1];
				msg.CopyTo(swpMessage, 1);
			}
			swpMessage[0] = ins;

			IntPtr frameBuffer = Marshal.AllocHGlobal(32);
			IntPtr lengthBuffer = Marshal.AllocHGlobal(4);
			byte[] buffer;

			int l = swpMessage.Length;
			int iOut = 0;
			while (l > 0)
			{
				int maxPacketLen = l > 28 ? 28 : l;
				l -= maxPacketLen;
				buffer = new byte[maxPacketLen + 1];
				for (int i=0; i < maxPacketLen && iOut < swpMessage.Length; i++)
				{
					buffer[i+1] = swpMessage[iOut++];
				}
				buffer[0] = pipe;
				if (l == 0)
					buffer[0] |= 0x80;
				Marshal.WriteInt32(lengthBuffer, buffer.Length);
				Marshal.Copy(buffer, 0, frameBuffer, buffer.Length);
				MPS_LlcWriteFrame(0, 0, lengthBuffer, frameBuffer);
			}
			Marshal.FreeHGlobal(lengthBuffer);
			Marshal.FreeHGlobal(frameBuffer);
		}
		
		/// <summary>
		/// Answers one HCI command from the SWP link: byte 0 with 0x80 masked off is the pipe, and
		/// the low six bits of byte 1 are the instruction. It returns a pipe number only for
		/// instruction 0x10, and 0 for every other case.
		/// </summary>
		byte ProcessHCICommand(byte[] msg)
		{
			byte[] buffer;

			byte opened = 0;
			byte hciIns = (byte)(msg[1] & 0x3F);
			switch (hciIns) 
			{
			case 0x01: // WRITE
				// The payload after the pipe, instruction and index bytes is stored in the
				// registry under pipe and index msg[2], and acknowledged with 0x80.
				buffer = new byte[msg.Length - 3];
				for (int i = 0; i < buffer.Length; i++)
				{
					buffer[i] = msg[i+3];
				}
				registry.SetItem((byte)(msg[0] & 0x7f), msg[2], buffer);
				SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, null);
				break;
			case 0x02: // READ
				buffer = registry.GetItem((byte)(msg[0] & 0x7f), msg[2]);
				// An empty registry entry is answered with 0x85 instead of data.
				if (buffer.Length > 0)
					SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, buffer);
				else
					SendSWPMessage((byte)(msg[0] & 0x7f), 0x85, null);
				break;
			case 0x03: // OPEN
				{
					byte pipe = (byte)(msg[0] & 0x7f);
					int type = 0x80;
					byte[] SWP_ATR = new byte[1] { 0x00 };
					SendSWPMessage(pipe, (byte)type, SWP_ATR);
				}
				break;
			case 0x04: // CLOSE
				SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, null);
				break;
			case 0x0A: // NOTIFY_TRANSACTION
			case 0x0B: // GET_SW
			case 0x0C: // RESTORE
			case 0x0D: // LINK INITIALISED
			   SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, null);
			   break;
			case 0x10: // CLEAR_ALL_PIPES
				// The reply echoes msg[2] to msg[4] after a leading 0x01, and msg[2] is returned
				// so that OpenSWP records it as an opened pipe.
				buffer = new byte[5] {0x01, msg[2], msg[3], msg[4], msg[2]};
				SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, buffer);
				opened = buffer[4];
				break;
			case 0x11: // RESET
			case 0x12: // ANTICOLLISION LOOP
				SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, null);
				break;
			case 0x13: // STANDBY
			case 0x14: // CEASE ATTACHMENTS
			case 0x15: // RELEASE HOST CONTROLLER
			   // These instructions also empty the registry before the acknowledgement is sent.
			   registry.Clear();
			   SendSWPMessage((byte)(msg[0] & 0x7f), 0x80, null);
			   break;

			}
			return opened;
		}
		
		/// <summary>
		/// Returns true only for event 0x01, which ends the wait loop in OpenSWP.
		/// </summary>
		bool ProcessHCIEvent(byte[] msg)
		{
			byte hciIns = (byte)(msg[1] & 0x3F);
			return (hciIns == 0x01); // return true if ATTACH
		}

		void ProcessHCIResponse(byte[] msg)
		{
		}
		
		/// <summary>
		/// Resets the registry and pipe and sets SWP mode. On the first call it also powers the SWP
		/// and LLC layers, answers HCI traffic for up to 2000 ms until an attach event arrives, and
		/// then opens the virtual card on the chosen pipe.
		/// </summary>
		void OpenSWP(string strProtocolType)
		{
			registry.Clear();
			cardAPDUPipe = m_dictGatesStandard[m_strProtocolDefault];
			m_usingSWP = true;
			// Once the virtual card is active the hardware setup and attach wait are skipped, so
			// the pipe stays at protocol A's default.
			if (virtualCardActivated)
				return;

			beginTimeStamp = Environment.TickCount;
			MPS_SwpOpen(0);
			MPS_SwpChangeParameters(0, 4, 5, 2); // GENERAL_FLAGS, CONTINUE_LOOP, NEW_ATTACH
			
			MPS_LlcOpen(0, 0);
			MPS_LlcChangeParameters(0,1,1,0);  // PROTOCOL_UNDERLYING_PROTOCOL, LINKED, 0
			MPS_LlcChangeParameters(0,13,1,0); // SET_SPECIAL_MODE, UNMAPPED_MODE, DISABLED
			MPS_LlcChangeParameters(0,7, 100,2); // GENERAL_TIMEOUT, BAUDRATE_TIMEOUT,100
			MPS_LlcChangeParameters(0,10,1000,2);// MAX_FREQUENCY_DEVIATION,
			MPS_LlcChangeParameters(0,4, 4, 0); // OPERATING_MODE, 4:RF_SETUP
			MPS_SwpOn(0);
			MPS_LlcOn(0);
			MPS_LlcReset(0,0);
			
			bool bAttached = false;
			const int SWP_TIMEOUT = 2000;
			int triggerTime = beginTimeStamp + SWP_TIMEOUT;
			byte[] buffer;
			ArrayList openPipes = new ArrayList(4);

			while (!bAttached && Environment.TickCount < triggerTime)
			{
				buffer = GetSWPMessage();
				if (buffer.Length > 1)
				{
					// Bits 7 and 6 of the instruction byte classify the message: 0 is a command, 1
					// an event, 2 a response; value 3 is ignored.
					switch ((buffer[1] & 0xc0) >> 6)
					{
						case 0: //Command
							byte pipe = ProcessHCICommand(buffer);
							if (pipe != 0)
								openPipes.Add(pipe);
						break;
					case 1: //Event
							bAttached = ProcessHCIEvent(buffer);
						break;
					case 2: //Response
							ProcessHCIResponse(buffer);
						break;
					}
				}
			}

			// The requested protocol's pipe is used only if the link opened that pipe during
			// setup; otherwise protocol A's pipe stays in use.
			if (m_dictGatesStandard.ContainsKey(strProtocolType))
			{
				byte desiredCard = m_dictGatesStandard[strProtocolType];
				if (openPipes.Contains(desiredCard))
				{
					cardAPDUPipe = desiredCard;
				}
			}
			// These two messages are sent as a pair to start the virtual card; CloseSWP sends 0x52
			// and 0x54 to stop it.
			SendSWPMessage(cardAPDUPipe, 0x51, null);
			SendSWPMessage(cardAPDUPipe, 0x53, null);
			virtualCardActivated = true;
		}

		/// <summary>
		/// Always leaves SWP mode, but sends the stop messages only if OpenSWP had activated the
		/// virtual card.
		/// </summary>
		void CloseSWP()
		{
			m_usingSWP = false;
			if (!virtualCardActivated)
				return;

			SendSWPMessage(cardAPDUPipe, 0x52, null);
			SendSWPMessage(cardAPDUPipe, 0x54, null);
			virtualCardActivated = false;
		}
		#endregion
		
		#region MP65 Setup Class
		
		/// <summary>
		/// Dialog that edits the stored IP address, default voltage index and USB choice;
		/// Initialise reads these settings the next time it runs.
		/// </summary>
		public class FormMP65Setup : System.Windows.Forms.Form
		{
			System.ComponentModel.IContainer components;
			System.Windows.Forms.Button buttonOK;
			System.Windows.Forms.Button buttonCancel;
			System.Windows.Forms.TextBox textBoxIP;
			System.Windows.Forms.Label labelIP;
			System.Windows.Forms.ComboBox comboBoxV;
			System.Windows.Forms.Label labelV;
		    System.Windows.Forms.CheckBox usb;
			
			/// <summary>
			/// Disposes the components container when the form is disposed, then calls the base
			/// class.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// Builds the controls by hand and loads their starting values from the stored
			/// settings.
			/// </summary>
			public FormMP65Setup()
			{
				buttonOK = new System.Windows.Forms.Button();
				buttonCancel = new System.Windows.Forms.Button();
				textBoxIP = new System.Windows.Forms.TextBox();
				labelIP = new System.Windows.Forms.Label();
				comboBoxV = new System.Windows.Forms.ComboBox();
				labelV = new System.Windows.Forms.Label();
				usb = new System.Windows.Forms.CheckBox();
				this.SuspendLayout();
				//
				// buttonOK
				//
				buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
				buttonOK.Location = new System.Drawing.Point(CPP_STANDARD_USED, 120);
				buttonOK.Name = "buttonOK";
				buttonOK.Size = new System.Drawing.Size(75, 23);
				buttonOK.TabIndex = 0;
				buttonOK.Text = "OK";
				buttonOK.UseVisualStyleBackColor = true;
				buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
				//
				// buttonCancel
				//
				buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				buttonCancel.Location = new System.Drawing.Point(188, 120);
				buttonCancel.Name = "buttonCancel";
				buttonCancel.Size = new System.Drawing.Size(75, 23);
				buttonCancel.TabIndex = 1;
				buttonCancel.Text = "Cancel";
				buttonCancel.UseVisualStyleBackColor = true;
				//
				// textBoxIP
				//
				textBoxIP.Location = new System.Drawing.Point(CPP_STANDARD_USED, 29);
				textBoxIP.Name = "textBoxIP";
				textBoxIP.Size = new System.Drawing.Size(246, 20);
				textBoxIP.TabIndex = 1;
				textBoxIP.Text = FormMain.mGenSetAccess.GetConfigString("MP65", "IPA", "192.168.10.69");
				// The IP box is enabled only when USB is off, matching the choice Initialise
				// makes.
				textBoxIP.Enabled = FormMain.mGenSetAccess.GetConfigInt("MP65", "USB", 1) == 0;
				//
				// labelIP
				//
				labelIP.AutoSize = true;
				labelIP.Location = new System.Drawing.Point(CPP_STANDARD_USED, 13);
				labelIP.Name = "labelIP";
				labelIP.Size = new System.Drawing.Size(35, 13);
				labelIP.TabIndex = 3;
				labelIP.Text = "IP Address";
				//
				// comboBoxV
				//
				comboBoxV.Location = new System.Drawing.Point(CPP_STANDARD_USED, 68);
				comboBoxV.Name = "comboBoxV";
				comboBoxV.Size = new System.Drawing.Size(246, 20);
				comboBoxV.TabIndex = 5;
				comboBoxV.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				comboBoxV.Items.Add("Class A - 5 volts");
				comboBoxV.Items.Add("Class B - 3.3 volts");
				comboBoxV.Items.Add("Class C - 1.8 volts");
				// The item order must match the Vcc mapping in Initialise: index 0 is 5 V, 1 is
				// 3.3 V and 2 is 1.8 V.
				comboBoxV.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt("MP65", "Vcc", 1);
				//
				// labelV
				//
				labelV.AutoSize = true;
				labelV.Location = new System.Drawing.Point(CPP_STANDARD_USED, 53);
				labelV.Name = "labelV";
				labelV.Size = new System.Drawing.Size(35, 13);
				labelV.TabIndex = 4;
				labelV.Text = "Default Card Voltage";
				//
				// usb
				//
				usb.Location = new System.Drawing.Point(CPP_STANDARD_USED, 94);
				usb.Size = new System.Drawing.Size(246, 20);
				usb.Text = "Use USB Interface";
                usb.UseVisualStyleBackColor = true;
				usb.TabIndex = 6;
				usb.Checked = (FormMain.mGenSetAccess.GetConfigInt("MP65", "USB", 1) != 0);
				usb.CheckedChanged += new System.EventHandler(this.usb_CheckedChanged);
				//
				// FormMP65Setup
				//
				this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
				this.ClientSize = new System.Drawing.Size(275, 125);
				this.Controls.Add(labelV);
				this.Controls.Add(labelIP);
				this.Controls.Add(textBoxIP);
				this.Controls.Add(comboBoxV);
				this.Controls.Add(buttonCancel);
				this.Controls.Add(buttonOK);
                this.Controls.Add(usb);
				this.MaximizeBox = false;
				this.MaximumSize = new System.Drawing.Size(283, 175);
				this.MinimizeBox = false;
				this.MinimumSize = new System.Drawing.Size(283, 175);
				this.Name = "FormMP65Setup";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.Text = "MP65 Setup";
				this.ResumeLayout(false);
				this.PerformLayout();
			}

			/// <summary>
			/// Checks that the IP is a dotted quad with each part from 0 to 255, but only when USB
			/// is off. Setting DialogResult to None keeps the dialog open after the warning.
			/// </summary>
			void buttonOK_Click(object sender, System.EventArgs e)
			{
				if ( ( ! usb.Checked ) && ( Regex.IsMatch(textBoxIP.Text, @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$") == false) )
			    {
					MessageBox.Show("Please enter a valid IP address\r\n\"n.n.n.n\" where each n is a number between 0 and 255","IP Address error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
					this.DialogResult = DialogResult.None;
					return;
				}
				
				// Saves voltage index, IP and USB flag; only the final write passes true as its
				// last argument.
				FormMain.mGenSetAccess.SetConfigString("MP65", "Vcc", comboBoxV.SelectedIndex.ToString(), false);
				FormMain.mGenSetAccess.SetConfigString("MP65", "IPA", textBoxIP.Text, false);
				FormMain.mGenSetAccess.SetConfigString("MP65", "USB", usb.Checked ? "1" : "0", true );
				this.DialogResult = DialogResult.OK;
			}

			/// <summary>
			/// Keeps the IP box enabled only while USB is unchecked.
			/// </summary>
			void usb_CheckedChanged(object sender, EventArgs e)
			{
				textBoxIP.Enabled = (!usb.Checked);
			}
		} // End of MP65 Setup Class
		#endregion
	}
}
