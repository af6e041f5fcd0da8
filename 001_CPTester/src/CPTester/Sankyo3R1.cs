/*
 * Drives a serial card reader: it frames commands, waits for the reader's acknowledgement and
 * reply, and turns each reply into card state, ATRs, magnetic track text or APDU responses. Every
 * exchange goes through SendCommand, which writes one frame and then calls Poll until a full reply
 * arrives. Poll feeds bytes into a state machine and hands each complete body to EvalMessage,
 * which dispatches on the echoed command code. Results land in shared fields (ATR, cardResponse,
 * magData, model, cardPresent), which the public overrides read as soon as the call returns. Only
 * one exchange can be in flight, because commState must be 0 before a send.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.IO.Ports;

namespace CPTester
{
	internal class Sankyo3R1 : CCardReader
	{
		private enum Sankyo3R1Commands
		{
			SKO_INIT = 0,
			SKO_SHUTTER,
			SKO_INFO,
			SKO_SWITCH_AREA,
			SKO_STATUS_REQUEST,
			SKO_REVISION,
			SKO_LED,
			SKO_MAG_READ,
			SKO_INTAKE_WITHDRAW,
			SKO_ENABLE_DISABLE,
			SKO_PORT_IN_OUT,
			SKO_SENSOR_LEVEL,
			SKO_COUNTER,
			SKO_ICC_CONTROL,
			SKO_SIEMENS,
			SKO_I2C,
			SKO_CL_CARD,
			SKO_MAX_COMMAND
		}


		/// <summary>
		/// Command code byte for each command enum value, indexed by the enum's integer value, so
		/// the 18 entries must stay in enum order; EvalMessage also searches it to map a reply back
		/// to a command.
		/// </summary>
		private char[] commandCodes = { '0', '@', '4', 'K', '1', 'A', '3', '2', '9', ':', '=', '>', 'C', 'I', 'R', 'S', 'Z', ' ' };
		SerialPort sio;
		byte[] lastCommand;
		bool cardPresent;
		byte[] msgBuffer;
		int msgLength;
		int msgPtr;
		byte[] ATR;
		byte[] cardResponse;
		byte[] enq;
		ushort bcc;
		/// <summary>
		/// Receive state: 0 idle, 1 awaiting acknowledgement, 2 awaiting the 0xF2 start byte, 3 and
		/// 4 length bytes, 5 body, 6 and 7 check bytes.
		/// </summary>
		int commState;
		string version;
		string model;
		string[] magData = { "Blank", "Blank", "Blank" };
		bool magDataReceived;
		string samSerial;
		bool initSet;
		bool cardActivated;
		ReaderCaps capabilities;
		/// <summary>
		/// Bit mask of SAM sockets, set to 1 by an init reply whose byte 10 is '2'; the dongle code
		/// selects the socket of its lowest set bit.
		/// </summary>
		int samSocket;
		bool cardOffered;
		/// <summary>
		/// 0 while the first chunk of an APDU response is awaited, 1 once chunks are being
		/// appended; APDU resets it.
		/// </summary>
		int apduState;
		/// <summary>
		/// CardMode value set through SpecialCommand 'Z'; ActivateCard, DeactivateCard and APDU
		/// route on it.
		/// </summary>
		int cardMode;
		/// <summary>
		/// Key slot remembered from the last key load and reused by authenticate.
		/// </summary>
		byte mifareKey;

		public Sankyo3R1()
		{
			msgBuffer = new byte[1024];
			// Set before InitPort so an init reply received while the port is probed can still
			// raise it.
			samSocket = 0;
			initSet = false;
			InitPort();
			cardPresent = false;
			cardActivated = false;
			msgLength = 0;
			msgPtr = 0;
			ATR = new byte[4];
			SetActive(false);
			commState = 0;
			enq = new byte[2] { 0x10, 0x05 };
			lastCommand = new byte[0];
			bcc = 0;
			version = string.Empty;
			// Clears the model read during InitPort; Initialise queries it again before checking
			// for '3R1'.
			model = string.Empty;
			capabilities = ReaderCaps.RD_INT_ICC1 | ReaderCaps.RD_INT_SAM1 | ReaderCaps.RD_REAR_IN | ReaderCaps.RD_REAR_OUT | ReaderCaps.RD_MAG_READ;
			samSerial = string.Empty;
			cardOffered = false;
			magDataReceived = false;
			apduState = 0;
			cardMode = 0;
		}

		bool AttemptOpen(string port)
		{
			// 19200 baud, even parity, 8 data bits, one stop bit; a failed Open leaves sio null,
			// so the probe below is skipped.
			sio = new SerialPort(port, 19200, Parity.Even, 8, StopBits.One);
			try
			{
				sio.Open();
			}
			catch (Exception)
			{
				if (sio != null)
				{
					sio.Close();
					sio.Dispose();
					sio = null;
				}
			}
			if (sio != null)
			{
				sio.Handshake = Handshake.None;
				sio.RtsEnable = true;
				sio.DtrEnable = true;
				sio.ReadTimeout = 500;
				// Waits up to one second for CTS, sampled every 50 ms, as the sign that a reader
				// is attached.
				int timeout = Environment.TickCount + 1000;
				bool reader = sio.CtsHolding;
				while (!reader && Environment.TickCount < timeout)
				{
					Thread.Sleep(50);
					reader = sio.CtsHolding;
				}
				if (reader)
					SendCommand(Sankyo3R1Commands.SKO_INIT, "@", 1000);
				// SendCommand returns true on failure, so the port is released when CTS never rose
				// or the info query got no complete reply; the info reply fills model.
				if (!reader || SendCommand(Sankyo3R1Commands.SKO_INFO, "1", 1000))
				{
					sio.Close();
					sio.Dispose();
					sio = null;
				}
			}
			return (sio != null);
		}

		public override string GetReaderModel()
		{
			return "Barnes 3R1 " + model;
		}

		bool InitPort()
		{
			int i;
			// Normalises the configured name: '7' or 'port7' becomes 'COM7', a name with no digit
			// 1 to 9 falls back to 'COM1', and names starting with 'COM' are used as they are.
			string port = FormMain.mGenSetAccess.GetConfigString("GENERAL", "Sankyo3R1Port", "COM1");
			if (port.Length == 0)
				port = "COM1";
			if (!port.StartsWith("COM"))
			{
				for (i = 0; i < port.Length && (port[i] < '1' || port[i] > '9'); i++) ;
				if (i >= port.Length)
					port = "COM1";
				else
					port = "COM" + port.Substring(i);
			}
			string[] ports = SerialPort.GetPortNames();
			rdrType = SupportedReaders.Sankyo3R1;
			// If the configured port fails, each other listed port is probed in turn and the first
			// that answers is saved as the new setting.
			if (!AttemptOpen(port))
			{
				for (i = 0; i < ports.Length; i++)
				{
					if (port != ports[i])
					{
						if (AttemptOpen(ports[i]))
						{
							FormMain.mGenSetAccess.SetConfigString("GENERAL", "Sankyo3R1Port", ports[i], true);
							break;
						}
					}
				}
			}
			return (sio != null);
		}

		public override void Close()
		{
			if (sio != null)
			{
				sio.Close();
				sio.Dispose();
				sio = null;
			}
		}

		public override bool Initialise(string info)
		{
			// With no open port the setup dialog is shown, and Properties reopens the port on OK.
			if (sio == null && Properties() == System.Windows.Forms.DialogResult.Cancel)
				return false;
			// The first successful call checks that the info reply names a '3R1' model, reads the
			// revision and loads the prompt images; Properties clears initSet so a newly chosen
			// port is checked again.
			if (!initSet)
			{
				bool error = SendCommand(Sankyo3R1Commands.SKO_INFO, "1", 1000);
				if (!error)
				{
					if (model == null || !model.Contains("3R1"))
						error = true;
				}
				if (error)
				{
					sio.Dispose();
					sio = null;
					return false;
				}
				SendCommand(Sankyo3R1Commands.SKO_REVISION, "1", 1000);
				initSet = true;
				cardActivated = false;
				if (promptImages == null)
					DefineImageList("IS65");

			}
			SetActive(true);
			return true;
		}

		/// <summary>
		/// Drops RTS for the given number of milliseconds, then raises it again; the port must be
		/// open.
		/// </summary>
		void InterruptRTS(int millisecs)
		{
			sio.RtsEnable = false;
			Thread.Sleep(millisecs);
			sio.RtsEnable = true;
		}

		/// <summary>
		/// Returns false only when Poll reports an accepted reply within timeout milliseconds;
		/// returns true when another exchange is active, the write throws or the wait expires. The
		/// frame is 0xF2, two length bytes counting 'C', the code and info, then those bytes and a
		/// CRC over all before it: SKO_INFO with "1" gives F2 00 03 'C' '4' '1' plus two CRC bytes.
		/// </summary>
		bool SendCommand(Sankyo3R1Commands cmd, byte[] info, int timeout)
		{
			int timer;
			if (commState == 0)
			{
				int len = info.Length + 2;
				byte[] message = new byte[5 + info.Length + 2];
				message[0] = 0xf2;
				message[1] = (byte)((len >> 8) & 0xff);
				message[2] = (byte)(len & 0xff);
				message[3] = (byte)'C';
				message[4] = (byte)commandCodes[(int)cmd];
				for (int i = 0; i < info.Length; i++)
					message[5 + i] = info[i];
				ushort crc = GetCRC(message, message.Length - 2);
				message[message.Length - 2] = (byte)((crc >> 8) & 0xff);
				message[message.Length - 1] = (byte)(crc & 0xff);
				// Kept so Poll can resend the identical frame when the reader answers 21 (NAK).
				lastCommand = new byte[message.Length];
				message.CopyTo(lastCommand, 0);
				try
				{
					sio.Write(lastCommand, 0, lastCommand.Length);
				}
				catch
				{
					return true;
				}
				commState = 1;
				timer = Environment.TickCount + timeout;
				// Busy-waits without sleeping; Poll returns true only after EvalMessage accepts a
				// reply.
				while (!Poll())
				{
					if (Environment.TickCount > timer)
					{
						commState = 0;
						return true;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// MSB-first CRC-16 with polynomial 0x1021 and start value 0 over the first len bytes;
		/// SendCommand appends it high byte first.
		/// </summary>
		ushort GetCRC(byte[] data, int len)
		{
			ushort crc_byte;
			ushort crc = 0;
			for (int bytecount = 0; bytecount < len && bytecount < data.Length; ++bytecount)
			{
				crc_byte = (ushort)(data[bytecount] << 8);
				for (int bitfield = 0; bitfield < 8; ++bitfield)
				{
					// carry the crc
					if (((crc_byte ^ crc) & 0x8000) != 0)
						crc = (ushort)((crc << 1) ^ 0x1021);
					else
						crc <<= 1;
					crc_byte <<= 1;
				}
			}
			return crc;
		}

		bool SendCommand(Sankyo3R1Commands cmd, string info, int timeout)
		{
			byte[] bytes = TclInterpreter.String2Byte(info);
			return SendCommand(cmd, bytes, timeout);
		}

		bool SendCommand(Sankyo3R1Commands cmd, char code, byte[] info, int timeout)
		{
			// Prefixes info with one parameter code byte, for example '9' followed by the APDU
			// bytes.
			byte[] message = new byte[1 + info.Length];
			message[0] = (byte)code;
			info.CopyTo(message, 1);
			return SendCommand(cmd, message, timeout);
		}

		/// <summary>
		/// Consumes only bytes already buffered, so one call may stop mid-frame and a later call
		/// continues from commState. Any exception, such as from a closed port, yields false.
		/// </summary>
		public override bool Poll()
		{
			bool messageReceived = false;
			byte rxData;
			try
			{
				while (sio.BytesToRead > 0 && !messageReceived)
				{
					rxData = (byte)sio.ReadByte();
					switch (commState)
					{
						case 1:
							// 6 (ACK) moves on to the reply, 21 (NAK) resends lastCommand and
							// keeps waiting, and any other byte abandons the exchange.
							if (rxData == 6)
							{
								commState = 2;
							}
							else
							{
								if (rxData == 21)
								{
									sio.Write(lastCommand, 0, lastCommand.Length);
								}
								else
								{
									commState = 0;
									msgLength = 0;
								}
							}
							break;
						case 2:
							// Bytes before the 0xF2 start byte are skipped.
							if (rxData == 0xf2)
								commState = 3;
							break;
						case 3:
							msgLength = rxData << 8;
							commState = 4;
							break;
						case 4:
							msgLength += rxData;
							msgPtr = 0;
							commState = 5;
							break;
						case 5:
							// The body goes into the 1024-byte msgBuffer; its length comes
							// straight from the two header bytes.
							msgBuffer[msgPtr++] = rxData;
							if (msgPtr == msgLength)
								commState = 6;
							break;
						case 6:
							bcc = (ushort)(rxData << 8);
							commState = 7;
							break;
						case 7:
							// Both check bytes are stored in bcc; commState is back to 0 before
							// EvalMessage runs, so a handler can start a follow-on exchange.
							bcc += rxData;
							commState = 0;
							messageReceived = EvalMessage();
							break;
					}
				}
			}
			catch
			{
				return false;
			}
			return messageReceived;
		}

		/// <summary>
		/// Body layout: byte 0 is 'P' for the replies dispatched here, byte 1 the echoed command
		/// code, byte 2 the parameter code, and data starts at byte 5. Returns false only for a
		/// body under 5 bytes or a contact APDU reply that needed another chunk.
		/// </summary>
		bool EvalMessage()
		{
			int cmd;
			bool result = true;
			if (msgLength < 5)
				return false;
			if (msgBuffer[0] == 'P')
			{
				// An unknown code leaves cmd at 17, SKO_MAX_COMMAND, which no case handles.
				for (cmd = 0; msgBuffer[1] != commandCodes[cmd] && cmd < 17; cmd++) ;
				switch ((Sankyo3R1Commands)cmd)
				{
					case Sankyo3R1Commands.SKO_INIT:
						if (msgLength > 10 && msgBuffer[10] == '2')
							samSocket = 1;
						break;
					case Sankyo3R1Commands.SKO_STATUS_REQUEST:
						// Status byte 3: '0' clears a present card, '1' sets cardOffered and '3'
						// marks a card present.
						if (msgLength > 4 && msgBuffer[0] == 'P')
						{
							if (cardPresent)
							{
								if (msgBuffer[3] == '0')
									cardPresent = false;
							}
							else
							{
								if (msgBuffer[3] == '1')
									cardOffered = true;
								else if (msgBuffer[3] == '3')
									cardPresent = true;
							}
						}
						break;
					case Sankyo3R1Commands.SKO_MAG_READ:
						InterpretMagTracks();
						break;
					case Sankyo3R1Commands.SKO_ICC_CONTROL:
						result = ProcessContactCommand();
						break;
					case Sankyo3R1Commands.SKO_CL_CARD:
						ProcessContactlessCommand();
						break;
					case Sankyo3R1Commands.SKO_INFO:
						model = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
						break;
					case Sankyo3R1Commands.SKO_REVISION:
						version = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
						break;
					case Sankyo3R1Commands.SKO_SIEMENS:
						ProcessMemoryCard();
						break;
				}
			}
			else if (msgBuffer[1] == commandCodes[(int)Sankyo3R1Commands.SKO_MAG_READ])
				InterpretMagTracks();
			return result;
		}

		void InterpretMagTracks()
		{
			// Track index from the low 3 bits of the parameter byte: '1' gives 0 and '3' gives 2,
			// while '6' gives 5 and is ignored. A reply with no data bytes stores "Blank".
			int track = (msgBuffer[2] & 0x07) - 1;
			if (track < 3)
			{
				if (msgLength > 5)
					magData[track] = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
				else
					magData[track] = "Blank";
			}
		}

		bool ProcessContactCommand()
		{
			bool result = true;
			// Codes '0', '8' and '@' carry an ATR, '1' and 'A' clear it, and the listed APDU codes
			// go to ProcessContactAPDU.
			switch (msgBuffer[2])
			{
				case (byte)'0':
				case (byte)'8':
				case (byte)'@':
					ATR = new byte[msgLength - 5];
					for (int i = 5; i < msgLength; i++)
						ATR[i - 5] = msgBuffer[i];
					ProcessATR(ATR);
					break;
				case (byte)'1':
				case (byte)'A':
					ATR = new byte[0];
					break;
				case (byte)'3':
				case (byte)'4':
				case (byte)'5':
				case (byte)'6':
				case (byte)'7':
				case (byte)'9':
				case (byte)'C':
				case (byte)'D':
				case (byte)'E':
				case (byte)'F':
				case (byte)'G':
				case (byte)'I':
					result = ProcessContactAPDU();
					break;
			}
			return result;
		}

		/// <summary>
		/// Builds cardResponse over several replies, replacing it when apduState is 0 and appending
		/// when 1. A '5' reply is a partial chunk, so '7' fetches the next; SW1 0x61 triggers GET
		/// RESPONSE. Each follow-up nests a SendCommand whose reply re-enters here, and false keeps
		/// Poll from reporting the original exchange as finished.
		/// </summary>
		bool ProcessContactAPDU()
		{
			int i;
			if (msgBuffer[2] == (byte)'5')
			{
				if (apduState == 0)
				{
					cardResponse = new byte[msgLength - 5];
					apduState = 1;
					for (i = 5; i < msgLength; i++)
						cardResponse[i - 5] = msgBuffer[i];
				}
				else
				{
					byte[] old = (byte[])cardResponse.Clone();
					int len = old.Length;
					cardResponse = new byte[len + msgLength - 5];
					old.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength; i++)
						cardResponse[len + i - 5] = msgBuffer[i];
				}
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "7", 1000);
				return false;
			}
			// Status words are the last two body bytes, read only when the body holds the 5 header
			// bytes plus both of them.
			byte SW1 = msgLength > 6 ? msgBuffer[msgLength - 2] : (byte)0;
			byte SW2 = msgLength > 6 ? msgBuffer[msgLength - 1] : (byte)0;
			if (SW1 == 0x61)
			{
				// GET RESPONSE 00 C0 00 00 with Le = SW2. For a 12-byte body ending 61 10, bytes 5
				// to 9 are kept without the status words and 0x10 more bytes are requested.
				byte[] cmd = new byte[5];
				cmd[0] = cmd[2] = cmd[3] = 0;
				cmd[1] = 0xC0;
				cmd[4] = SW2;
				if (apduState == 0)
				{
					cardResponse = new byte[msgLength - 7];
					apduState = 1;
					for (i = 5; i < msgLength - 2; i++)
						cardResponse[i - 5] = msgBuffer[i];
				}
				else
				{
					byte[] old = (byte[])cardResponse.Clone();
					int len = old.Length;
					cardResponse = new byte[len + msgLength - 7];
					old.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength - 2; i++)
						cardResponse[len + i - 5] = msgBuffer[i];
				}
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, '9', cmd, 1000);
				return false;
			}
			// Final reply: data and status words are kept, appended to earlier chunks when
			// apduState is 1.
			if (apduState == 0)
			{
				cardResponse = new byte[msgLength - 5];
				for (i = 5; i < msgLength; i++)
					cardResponse[i - 5] = msgBuffer[i];
			}
			else
			{
				byte[] old = (byte[])cardResponse.Clone();
				int len = old.Length;
				cardResponse = new byte[len + msgLength - 5];
				old.CopyTo(cardResponse, 0);
				for (i = 5; i < msgLength; i++)
					cardResponse[len + i - 5] = msgBuffer[i];
			}
			return true;
		}

		/// <summary>
		/// Same chaining as the contact path without partial-chunk replies; GET RESPONSE goes out
		/// through the contactless command with code '4'.
		/// </summary>
		bool ProcessContactlessAPDU()
		{
			int i;
			byte SW1 = msgLength > 6 ? msgBuffer[msgLength - 2] : (byte)0;
			byte SW2 = msgLength > 6 ? msgBuffer[msgLength - 1] : (byte)0;
			if (SW1 == 0x61)
			{
				byte[] cmd = new byte[5];
				cmd[0] = cmd[2] = cmd[3] = 0;
				cmd[1] = 0xC0;
				cmd[4] = SW2;
				if (apduState == 0)
				{
					cardResponse = new byte[msgLength - 7];
					apduState = 1;
					for (i = 5; i < msgLength - 2; i++)
						cardResponse[i - 5] = msgBuffer[i];
				}
				else
				{
					byte[] old = (byte[])cardResponse.Clone();
					int len = old.Length;
					cardResponse = new byte[len + msgLength - 7];
					old.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength - 2; i++)
						cardResponse[len + i - 5] = msgBuffer[i];
				}
				SendCommand(Sankyo3R1Commands.SKO_CL_CARD, '4', cmd, 1000);
				return false;
			}
			if (apduState == 0)
			{
				cardResponse = new byte[msgLength - 5];
				for (i = 5; i < msgLength; i++)
					cardResponse[i - 5] = msgBuffer[i];
			}
			else
			{
				byte[] old = (byte[])cardResponse.Clone();
				int len = old.Length;
				cardResponse = new byte[len + msgLength - 5];
				old.CopyTo(cardResponse, 0);
				for (i = 5; i < msgLength; i++)
					cardResponse[len + i - 5] = msgBuffer[i];
			}
			return true;
		}

		void ProcessContactlessCommand()
		{
			int i;
			switch (msgBuffer[2])
			{
				case (byte)'0':
					// received ATR
					if (msgLength > 7)
					{
						if (msgBuffer[5] == 'B')
						{
							ATR = new byte[msgLength - 6];
							ATR[0] = 0;
							for (i = 7; i < msgLength; i++)
								ATR[i - 6] = msgBuffer[i];
						}
						else
						{
							ATR = new byte[msgLength - 7];
							ATR[0] = 0;
							for (i = 8; i < msgLength; i++)
								ATR[i - 7] = msgBuffer[i];
						}
						break;
					}
					else
					{
						ATR = new byte[2] { 0xff, 0xff };
						break;
					}
				case (byte)'4':
					ProcessContactlessAPDU();
					break;
				case (byte)'1':
				case (byte)'2':
					break;
				case (byte)'3':
					ProcessMifareCommand();
					break;
			}
		}

		/// <summary>
		/// Code '0' stores a 0 byte followed by body bytes from 5, so the ATR is msgLength - 4
		/// long; codes '3' to '5' store the data as cardResponse.
		/// </summary>
		void ProcessMemoryCard()
		{
			int i;
			switch (msgBuffer[2])
			{
				case (byte)'0':
					ATR = new byte[msgLength - 4];
					ATR[0] = 0;
					for (i = 5; i < msgLength; i++)
						ATR[i - 4] = msgBuffer[i];
					break;
				case (byte)'1':
				case (byte)'2':
					break;
				case (byte)'3':
				case (byte)'4':
				case (byte)'5':
					cardResponse = new byte[msgLength - 5];
					for (i = 5; i < msgLength; i++)
						cardResponse[i - 5] = msgBuffer[i];
					break;
			}
		}

		/// <summary>
		/// Sends the APDU with code 'I' without selecting or powering a socket, and returns
		/// cardResponse as left by the reply, empty if none arrived.
		/// </summary>
		public override byte[] DongleAPDU(byte[] apdu)
		{
			cardResponse = new byte[0];
			SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			return cardResponse;
		}

		public override byte[] DongleAPDU(byte[] apdu, int dummy)
		{
			int mask = 1;
			int socket = 1;
			if (dummy == 2)
			{
				while (mask < 10 && (samSocket & mask) == 0)
				{
					mask <<= 1;
					socket++;
				}
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "P" + socket.ToString(), (int)500);
				if (SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "@3", 1000))
				{
					byte[] retData = new byte[1];
					return (retData);
				}
				cardResponse = new byte[0];
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			}
			else if (dummy == 3)
			{
				cardResponse = new byte[0];
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			}
			else if (dummy == 4)
			{
				cardResponse = new byte[0];
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, 'I', apdu, 1000);
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "A", (int)500);
			}
			else
			{
				while (mask < 10 && (samSocket & mask) == 0)
				{
					mask <<= 1;
					socket++;
				}
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "P" + socket.ToString(), (int)500);
				if (SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "@3", 1000))
				{
					byte[] retData = new byte[1];
					return (retData);
				}
				cardResponse = new byte[0];
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, 'I', apdu, 1000);
				SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "A", (int)500);
			}
			return cardResponse;
		}

		/// <summary>
		/// Reads a serial from the SAM and, if over 7 printable bytes, asks for a second 8-byte
		/// value and compares it with the first 8 serial characters passed through
		/// CP88Dongle.DecryptByte; m_bDongle is true only when all 8 match. The decryptor is seeded
		/// from characters 3 to 5: a serial starting "ABCDEF" gives 0x444546.
		/// </summary>
		public override bool Dongled()
		{
			m_bDongle = false;
			if (samSocket == 0)
				return false;
			int mask = 1;
			int socket = 1;
			while (mask < 10 && (samSocket & mask) == 0)
			{
				mask <<= 1;
				socket++;
			}
			SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "P" + socket.ToString(), (int)500);
			if (SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "@3", 1000))
				return false;
			byte[] apdu = new byte[6] { 0x20, 0x08, 0x00, 0x00, 0x00, 0x08 };
			// Get dongle number
			byte[] data = DongleAPDU(apdu);
			if (data.Length > 7)
			{
				samSerial = string.Empty;
				for (int i = 0; i < data.Length; i++)
				{
					// Stops at a NUL or any byte of 127 or more.
					if (data[i] == 0 || data[i] >= 127)
						break;
					samSerial += Convert.ToChar(data[i]);
				}
				if (samSerial.Length > 7)
				{
					apdu[1] = 0x0A;
					data = DongleAPDU(apdu);
					byte[] encData = new byte[8];
					byte[] decData = new byte[8];
					for (int i = 0; i < 8; i++)
						encData[i] = (byte)samSerial[i];
					int serial = (samSerial[3] << 16) | (samSerial[4] << 8) | samSerial[5];
					CP88Dongle decryptor = new CP88Dongle(serial);
					for (int i = 0; i < 8; i++)
						decData[i] = decryptor.DecryptByte(encData[i]);
					m_bDongle = true;
					for (int i = 0; i < 8; i++)
					{
						if (decData[i] != data[i])
						{
							m_bDongle = false;
							break;
						}
					}
				}
			}
			// Issues 'A' on each path that got past activation, including when no serial was read.
			SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "A", (int)500);
			return m_bDongle;
		}

		public override string GetDongleNumber()
		{
			return samSerial;
		}

		/// <summary>
		/// Compares the new status with the previous cardPresent: a new card and a removed card
		/// both trigger reads of tracks '1' to '3' and then '6'. A failed status request reports no
		/// card and leaves cardPresent unchanged.
		/// </summary>
		public override ReaderStatus GetReaderStatus()
		{
			bool lastState = cardPresent;
			if (SendCommand(Sankyo3R1Commands.SKO_STATUS_REQUEST, "0", (int)500))
				return ReaderStatus.RS_NoCard;
			if (cardPresent && !lastState)
			{
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "1", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "2", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "3", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "6", 500);
				// Marks the tracks ready for one GetMagStripeData call.
				magDataReceived = true;
				return (ReaderStatus.RS_NewCard);
			}
			else if (!cardPresent && lastState)
			{
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "1", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "2", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "3", 500);
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "6", 500);
				magDataReceived = true;
				return (ReaderStatus.RS_MagDataAvailable);
			}
			else if (!cardPresent)
				return ReaderStatus.RS_NoCard;
			return (ReaderStatus.RS_CardPresent);
		}

		/// <summary>
		/// Powers the card for the current cardMode and returns ATR; an EMV failure returns FF FF
		/// and a memory-mode failure an empty array, neither setting cardActivated. Other modes
		/// return the ATR already stored, such as one from a contactless reply.
		/// </summary>
		public override byte[] ActivateCard()
		{
			switch (cardMode)
			{
				case (int)CardMode.EMV:
					if (SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "00", (int)3000))
						return new byte[2] { 0xff, 0xff };
					break;
				case (int)CardMode.MEM_1:
				case (int)CardMode.MEM_2:
				case (int)CardMode.MEM_3:
					if (SendCommand(Sankyo3R1Commands.SKO_SIEMENS, "00", 3000))
						return new byte[0];
					break;
				case (int)CardMode.MIFARE:
				case (int)CardMode.I2C:
				case (int)CardMode.AT88SC1608:
				case (int)CardMode.AT88SC101:
				case (int)CardMode.AT88SC1003:
				default:
					break;
			}
			FormMain.engineeringLog.CardATR(ATR);
			cardActivated = true;
			return ATR;
		}

		/// <summary>
		/// cardActivated is cleared only when the power-off command got a reply.
		/// </summary>
		public override void DeactivateCard()
		{
			switch (cardMode)
			{
				case (int)CardMode.EMV:
					if (!SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, "1", 500))
						cardActivated = false;
					break;
				case (int)CardMode.MEM_1:
				case (int)CardMode.MEM_2:
				case (int)CardMode.MEM_3:
					if (!SendCommand(Sankyo3R1Commands.SKO_SIEMENS, "1", 500))
						cardActivated = false;
					break;
				case (int)CardMode.MIFARE:
				case (int)CardMode.I2C:
					break;
			}
		}

		/// <summary>
		/// Deactivates first so the card is powered down before the mag read '6' and the shutter
		/// command, which gets a 2-second wait.
		/// </summary>
		public override void Eject()
		{
			if (cardActivated)
				DeactivateCard();
			SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "6", (int)500);
			magDataReceived = false;
			SendCommand(Sankyo3R1Commands.SKO_SHUTTER, "0", 2000);
		}

		/// <summary>
		/// Resets cardResponse and apduState so chained replies build one fresh response; send
		/// results are ignored and the caller gets whatever accumulated, empty if nothing arrived.
		/// Modes without a send case return an empty array.
		/// </summary>
		public override byte[] APDU(byte[] apdu)
		{
			FormMain.engineeringLog.CardSend(apdu);
			cardResponse = new byte[0];
			apduState = 0;
			switch (cardMode)
			{
				case (int)CardMode.EMV:
					SendCommand(Sankyo3R1Commands.SKO_ICC_CONTROL, '9', apdu, 1000);
					break;
				case (int)CardMode.MEM_1:
					SendCommand(Sankyo3R1Commands.SKO_SIEMENS, '4', ConvertAPDUtoMemCard(apdu), 1000);
					break;
				case (int)CardMode.MEM_2:
					SendCommand(Sankyo3R1Commands.SKO_SIEMENS, '3', ConvertAPDUtoMemCard(apdu), 1000);
					break;
				case (int)CardMode.MEM_3:
					SendCommand(Sankyo3R1Commands.SKO_SIEMENS, '5', ConvertAPDUtoMemCard(apdu), 1000);
					break;
				case (int)CardMode.MIFARE:
					break;
				case (int)CardMode.I2C:
					SendCommand(Sankyo3R1Commands.SKO_I2C, '3', apdu, 1000);
					break;
				case (int)CardMode.AT88SC1608:
				case (int)CardMode.AT88SC101:
				case (int)CardMode.AT88SC1003:
				default:
					break;
			}
			FormMain.engineeringLog.CardReceive(cardResponse);
			return cardResponse;
		}

		/// <summary>
		/// Works on a copy; for MEM_1 and MEM_2 byte 2 is set to 0, which needs an APDU of at least
		/// 3 bytes.
		/// </summary>
		byte[] ConvertAPDUtoMemCard(byte[] apdu)
		{
			byte[] converted = (byte[])apdu.Clone();
			switch (cardMode)
			{
				case (int)CardMode.MEM_1:
				case (int)CardMode.MEM_2:
					converted[2] = 0x00;
					break;
				case (int)CardMode.MEM_3:
					break;
				case (int)CardMode.AT88SC1608:
					break;
				case (int)CardMode.AT88SC101:
					break;
				case (int)CardMode.AT88SC1003:
					break;
				case (int)CardMode.I2C:
					break;
			}
			return converted;
		}

		public override ReaderCaps GetReaderCaps()
		{
			return capabilities;
		}

		/// <summary>
		/// Returns tracks 1 to 3 joined by '@' plus a fixed fourth field, once per card event: the
		/// flag is cleared and mag read '6' sent, so a repeat call gets all "Blank".
		/// </summary>
		public override string GetMagStripeData()
		{
			if (magDataReceived)
			{
				magDataReceived = false;
				SendCommand(Sankyo3R1Commands.SKO_MAG_READ, "6", (int)500);
				return magData[0] + '@' + magData[1] + '@' + magData[2] + '@' + "Blank";
			}
			else
				return "Blank@Blank@Blank@Blank";

		}

		public override string GetReaderInfo()
		{
			string retstr = model + " Rev " + version;
			if (samSerial.Length > 0)
				retstr += "\r\n Dongle " + samSerial;
			return retstr;
		}

		/// <summary>
		/// Suspends reader polling while the dialog is open. On OK the port is closed, reopened
		/// from the saved setting and initSet cleared; a cancelled dialog or a failed reopen
		/// returns Cancel, leaving any closed port closed.
		/// </summary>
		public override DialogResult Properties()
		{
			FormMain.currentInstance.suspendReaderPolling = true;
			FormSankyo3R1Setup setupForm = new FormSankyo3R1Setup();
			if (setupForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				if (sio != null)
				{
					sio.Close();
					sio.Dispose();
					sio = null;
				}
				if (InitPort())
				{
					initSet = false;
					FormMain.currentInstance.suspendReaderPolling = false;
					return System.Windows.Forms.DialogResult.OK;
				}
			}
			FormMain.currentInstance.suspendReaderPolling = false;
			return System.Windows.Forms.DialogResult.Cancel;
		}

		/// <summary>
		/// Splits on spaces, tabs and newlines; 'L' goes to DoLedCommand and "Z n" sets cardMode,
		/// which int.TryParse sets to 0 for non-numeric text. Returns an empty string.
		/// </summary>
		public override string SpecialCommand(string command)
		{
			string result = string.Empty;
			string[] items = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			switch (items[0])
			{
				case "L":
					DoLedCommand(items);
					break;
				case "Z":			// Put the test card into the mode you expect it to be in
					if (items.Length > 1)
						int.TryParse(items[1], out cardMode);
					break;
				default:
					break;
			}

			return result;
		}

		/// <summary>
		/// Stops at the first argument containing "Off", ignoring case; nothing is sent to the
		/// reader.
		/// </summary>
		protected void DoLedCommand(string[] items)
		{
			for (int i = 1; i < items.Length; i++)
			{
				int index = items[i].IndexOf("Green", System.StringComparison.CurrentCultureIgnoreCase);
				index = items[i].IndexOf("Red", System.StringComparison.CurrentCultureIgnoreCase);
				index = items[i].IndexOf("Orange", System.StringComparison.CurrentCultureIgnoreCase);
				index = items[i].IndexOf("Off", System.StringComparison.CurrentCultureIgnoreCase);
				if (index >= 0)
					break;
			}
		}

		/// <summary>
		/// Builds contactless block commands sent with code '3'; replies land in cardResponse
		/// through ProcessMifareCommand.
		/// </summary>
		public override byte[] MifareCommand(CCardReader.MifareCommands command, int sector, int block, byte[] data)
		{
			byte[] retVal = new byte[0];
			byte[] mifCmd = new byte[0];
			switch (command)
			{
				case CCardReader.MifareCommands.MF_LoadKey:
					// block is taken as the key slot, and the key bytes follow a three-byte
					// header; the log calls slot 0 key A and any other slot key B.
					mifareKey = (byte)block;
					mifCmd = new byte[data.Length + 3];
					mifCmd[0] = (byte)76;
					mifCmd[1] = mifareKey;
					mifCmd[2] = 0;
					data.CopyTo(mifCmd, 3);
					SendCommand(Sankyo3R1Commands.SKO_CL_CARD, '3', mifCmd, 1000);
					FormMain.engineeringLog.AddText("Sending Key " + (block == 0 ? "A " : "B ") + Utilities.MakeHexString(data, 6, false) + "\n");
					break;
				case CCardReader.MifareCommands.MF_Authenticate:
					mifCmd = new byte[3];
					mifCmd[0] = (byte)'A';
					mifCmd[1] = mifareKey;
					// Sector from block number: block 9 gives 9 >> 2 = 2.
					mifCmd[2]  = (byte)(block >> 2);
					SendCommand(Sankyo3R1Commands.SKO_CL_CARD, '3', mifCmd, 1000);
					FormMain.engineeringLog.AddText("Authorising Block " + block.ToString() + "\n");
					break;
				case CCardReader.MifareCommands.MF_ReadBlock:
					mifCmd = new byte[2];
					mifCmd[0] = (byte)0x52;			// R
					// Absolute block number: sector 2, block 1 gives 1 + (2 << 2) = 9.
					mifCmd[1] = (byte)(block + (sector << 2));
					SendCommand(Sankyo3R1Commands.SKO_CL_CARD, '3', mifCmd, 1000);
					FormMain.engineeringLog.AddText("Read Block " + block.ToString() + " Sector " + sector.ToString() + "\n");
					FormMain.engineeringLog.CardReceive(cardResponse);
					return cardResponse;
				case CCardReader.MifareCommands.MF_GetUID:
					// The UID is the stored ATR without its leading 0 byte, so an ATR of at least
					// one byte is needed.
					retVal = new byte[ATR.Length - 1];
					for (int i = 1; i < ATR.Length; i++)
						retVal[i - 1] = ATR[i];
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Copies the reply data from body offset 5 into cardResponse for MifareCommand to read.
		/// </summary>
		bool ProcessMifareCommand()
		{
			cardResponse = new byte[msgLength - 5];
			for (int i = 5; i < msgLength; i++)
				cardResponse[i - 5] = msgBuffer[i];
			return true;
		}

		/// <summary>
		/// Dialog for the port name; OK writes the text to the configuration, and Properties then
		/// reopens the port from that setting.
		/// </summary>
		public class FormSankyo3R1Setup : System.Windows.Forms.Form
		{

			private System.ComponentModel.IContainer components;
			private System.Windows.Forms.Button buttonOK;
			private System.Windows.Forms.Button buttonCancel;
			private System.Windows.Forms.TextBox textBoxPort;
			private System.Windows.Forms.Label labelPort;

			protected override void Dispose(bool disposing)
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
				base.Dispose(disposing);
			}

			public FormSankyo3R1Setup()
			{
				this.buttonOK = new System.Windows.Forms.Button();
				this.buttonCancel = new System.Windows.Forms.Button();
				this.textBoxPort = new TextBox();
				this.labelPort = new Label();
				this.SuspendLayout();
				//
				// buttonOK
				// 
				this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.buttonOK.Location = new System.Drawing.Point(12, 120);
				this.buttonOK.Name = "buttonOK";
				this.buttonOK.Size = new System.Drawing.Size(75, 23);
				this.buttonOK.TabIndex = 0;
				this.buttonOK.Text = "OK";
				this.buttonOK.UseVisualStyleBackColor = true;
				this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
				// 
				// buttonCancel
				// 
				this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.buttonCancel.Location = new System.Drawing.Point(188, 120);
				this.buttonCancel.Name = "buttonCancel";
				this.buttonCancel.Size = new System.Drawing.Size(75, 23);
				this.buttonCancel.TabIndex = 1;
				this.buttonCancel.Text = "Cancel";
				this.buttonCancel.UseVisualStyleBackColor = true;
				// 
				// textBoxPort
				// 
				this.textBoxPort.Location = new System.Drawing.Point(12, 29);
				this.textBoxPort.Name = "textBoxPort";
				this.textBoxPort.Size = new System.Drawing.Size(246, 20);
				this.textBoxPort.TabIndex = 1;
				this.textBoxPort.Text = FormMain.mGenSetAccess.GetConfigString("GENERAL", "Sankyo3R1Port", "COM1");
				this.textBoxPort.Enabled = true;
				// 
				// labelPort
				// 
				this.labelPort.AutoSize = true;
				this.labelPort.Location = new System.Drawing.Point(12, 13);
				this.labelPort.Name = "labelPort";
				this.labelPort.Size = new System.Drawing.Size(35, 13);
				this.labelPort.TabIndex = 3;
				this.labelPort.Text = "COM Port";
				// 
				// FormSankyoSetup
				// 
				this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
				this.ClientSize = new System.Drawing.Size(275, 125);
				this.Controls.Add(this.labelPort);
				this.Controls.Add(this.textBoxPort);
				this.Controls.Add(this.buttonCancel);
				this.Controls.Add(this.buttonOK);
				this.MaximizeBox = false;
				this.MaximumSize = new System.Drawing.Size(283, 175);
				this.MinimizeBox = false;
				this.MinimumSize = new System.Drawing.Size(283, 175);
				this.Name = "FormSankyoSetup";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.Text = "Barnes 3R1 Reader Setup";
				this.ResumeLayout(false);
				this.PerformLayout();

			}

			private void buttonOK_Click(object sender, EventArgs e)
			{
				// Saves the text unchanged; InitPort normalises it when the port is reopened.
				FormMain.mGenSetAccess.SetConfigString("GENERAL", "Sankyo3R1Port", textBoxPort.Text, true);
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
		}
	}
}
