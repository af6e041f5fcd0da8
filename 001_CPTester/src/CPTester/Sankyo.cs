/*
 * Drives a serial card reader behind the CCardReader interface, covering contact and contactless
 * smart cards, memory cards, SAM slots, the magnetic stripe and the LEDs. Each public operation
 * sends a framed command through SendCommand, which writes it, sets commState and calls Poll until
 * a complete reply arrives or the timeout expires. Poll runs a byte-by-byte state machine into
 * msgBuffer, and EvalMessage then dispatches on the echoed command code to the parsing helpers.
 * The helpers leave their results in shared fields such as ATR, cardResponse, cardPresent,
 * capabilities and magData, which the public methods read after SendCommand returns. Only one
 * exchange can be in flight at a time, because SendCommand refuses to start while commState is not
 * idle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;

//  This object handles Cyvetix / Sankyo card readers
namespace CPTester
{
	class Sankyo : CCardReader
	{
		/// <summary>
		/// Enum values are indexes into commandCodes, so the two must keep the same order and
		/// length.
		/// </summary>
		private enum SankyoCommands
		{
			SKO_INIT = 0,
			SKO_REVISION = 1,
			SKO_DOWNLOAD = 2,
			SKO_SWITCH_AREA = 3,
			SKO_STATUS_REQUEST = 4,
			SKO_CARD_ENTRY = 5,
			SKO_CARD_CARRY = 6,
			SKO_CARD_RETRIEVE = 7,
			SKO_LED = 8,
			SKO_MAG_READ = 9,
			SKO_INTAKE_WITHDRAW = 10,
			SKO_ENABLE_DISABLE = 11,
			SKO_PORT_IN_OUT = 12,
			SKO_SENSOR_LEVEL = 13,
			SKO_COUNTER = 14,
			SKO_ICC_CONTROL = 15,
			SKO_SIEMENS = 16,
			SKO_I2C = 17,
			SKO_CL_CARD = 18,
			SKO_MAX_COMMAND = 19,
		};

		/// <summary>
		/// Command byte sent after 'C' for each enum value, and the table EvalMessage searches to
		/// identify a reply; SKO_MAX_COMMAND maps to the space entry, which acts as the not-found
		/// slot.
		/// </summary>
		private char[] commandCodes = {
										  '0', 'A', 'J', 'K', '1', '2', '3', '4', '5', '6', '9', ':', '=', '>', 'C', 'I', 'R', 'S', 'Z', ' ' // (sp)
									  };

		private System.IO.Ports.SerialPort sio = null;
		/// <summary>
		/// Copy of the full frame last written, kept so Poll can send it again when the reader
		/// answers 0x15.
		/// </summary>
		private byte[] lastCommand;
		/// <summary>
		/// Set by a status reply of '2' and cleared by '0'; GetReaderStatus compares it before and
		/// after a poll to detect a new insertion.
		/// </summary>
		private bool cardPresent;
		/// <summary>
		/// Holds one reply body from its error byte onward; Poll drops any reply longer than 1024
		/// bytes.
		/// </summary>
		private byte[] msgBuffer;
		private int msgLength;
		private int msgPtr;
		private byte[] ATR;
		private byte[] cardResponse;
		private byte[] enq;
		/// <summary>
		/// Receives the two trailing bytes of each reply; nothing in this class reads it.
		/// </summary>
		private UInt16 bcc;
		/// <summary>
		/// Receive state: 0 idle, 1 waiting for ACK or NAK, 2 waiting for 0xF2, 3 and 4 length
		/// bytes, 5 body, 6 and 7 the two trailing bytes.
		/// </summary>
		private int commState;
		private string version;
		private string model;
		/// <summary>
		/// Four '@'-separated track fields, filled by InterpretMagTracks and handed out once by
		/// GetMagStripeData.
		/// </summary>
		private string magData = "Blank@Blank@Blank@Blank";
		private bool magDataReceived;
		private string samSerial;
		private bool initSet;
		private bool cardActivated;
		private bool clMode;
		/// <summary>
		/// Rebuilt from the SKO_INIT reply; GetReaderCaps adds the contactless flag on top while
		/// clMode is set.
		/// </summary>
		private CCardReader.ReaderCaps capabilities;
		/// <summary>
		/// One bit per SAM socket reported as '2' in the SKO_INIT reply; the lowest set bit picks
		/// the SAM for DongleAPDU and Dongled.
		/// </summary>
		private int samSocket;
		/// <summary>
		/// Set when a status reply reports '1', so GetReaderStatus can issue SKO_CARD_ENTRY on its
		/// next call.
		/// </summary>
		private bool cardOffered;
		/// <summary>
		/// 0 before the first fragment of a chained response, 1 once cardResponse holds fragments
		/// still to be extended.
		/// </summary>
		private int apduState;
		private int cardMode;		//  0=contact,1=33/08,2=32/08,3=91/08,5=91/09(I2C)
		private int timeoutdelay;
		private bool contactAllowed;
		private bool contactlessAllowed;
		private bool emvActivation = false;
		private bool ctfunctionInactive = false;
		private bool support18 = false;
		private byte mifareKey;

		/// <summary>
		/// Opens the port at once, so a reader that answers is already connected when the object is
		/// built; contactless mode is the starting mode only when contact use is disabled.
		/// </summary>
		public Sankyo(bool enableContact, bool enableContactless)
		{
			// Allocated before InitPort because the revision query sent while probing ports writes
			// its reply into this buffer.
			msgBuffer = new byte[1024];
			InitPort();
			cardPresent = false;
			cardActivated = false;
			clMode = !enableContact;
            support18 = true;


            msgLength = 0;
			msgPtr = 0;
			ATR = new byte[4];
			SetActive(false);
			commState = 0;
			enq = new byte[] { 16, 5 };
			lastCommand = new byte[0];
			bcc = 0;

			// Clears any model text read while probing ports; Initialise queries the model and
			// version again.
			version = String.Empty;
			model = String.Empty;
            initSet = false;

			contactAllowed = enableContact;
			contactlessAllowed = enableContactless;
			capabilities = (ReaderCaps)42000;
			samSocket = 0;
            samSerial = String.Empty;
			cardOffered = false;
			magDataReceived = false;
			apduState = 0;
			cardMode = 0;
            // Loads the three dialog settings; Properties reloads them the same way after OK.
            emvActivation = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoMode", 0) != 0);
            ctfunctionInactive = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "ContactPrCtrl", 0) != 0);
            timeoutdelay = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoDelay", 2); 
		}

		/// <summary>
		/// Opens the port at 19200 baud, 8 data bits, even parity and one stop bit, then asks for
		/// the model; the port is kept only if that query gets a reply, otherwise it is closed and
		/// false is returned.
		/// </summary>
		private bool AttemptOpen(string port)
		{
			sio = new System.IO.Ports.SerialPort(port, 19200, System.IO.Ports.Parity.Even, 8, System.IO.Ports.StopBits.One);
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
				sio.Handshake = System.IO.Ports.Handshake.None;
				sio.RtsEnable = true;
				sio.DtrEnable = true;
				sio.ReadTimeout = 500;
				// SendCommand returns true on failure or timeout, so this branch discards a port
				// with no reader behind it.
				if (SendCommand(SankyoCommands.SKO_REVISION, "7", 1000))// try to get CP88 model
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
            return support18 ? "Cyvetix 3K7" : "Cyvetix 3K3";
        }

		/// <summary>
		/// Finds a port with a reader: the configured port is tried first, and when it does not
		/// answer, every other port the system lists is tried and the first one that answers is
		/// saved to the configuration.
		/// </summary>
		private bool InitPort()
		{
			int i;
            string portKey = FormMain.mGenSetAccess.GetConfigString("GENERAL", "SankyoPort", "COM1");

			// Normalises the setting: an empty value becomes COM1, and a value without a COM
			// prefix keeps everything from its first digit 1 to 9, so "port3" becomes COM3,
			// "tty10" becomes COM10 and "USB0" falls back to COM1.
			if (portKey.Length == 0)
			{
				portKey = "COM1";
			}
			else if (!portKey.StartsWith("COM"))
			{
				for (i = 0; (i < portKey.Length) && (portKey[i] < '1' || portKey[i] > '9'); i++) ;
				if (i >= portKey.Length)
				{
					portKey = "COM1";
				}
				else
				{
					portKey = "COM" + portKey.Substring(i);
				}
			}
			string[] Ports = System.IO.Ports.SerialPort.GetPortNames();

			bool done = false;
			for (i = 0; !done && i < Ports.Length; i++)
			{
				if (portKey == Ports[i])
				{
                    done = AttemptOpen(Ports[i]);
				}
			}
			rdrType = SupportedReaders.Sankyo3K7;
			if (!done)
			{
				for (i = 0; i < Ports.Length; i++)
				{
					if (portKey != Ports[i])
					{
						if (AttemptOpen(Ports[i]))
						{
                            FormMain.mGenSetAccess.SetConfigString("GENERAL", "SankyoPort", Ports[i], true);
                            break;
						}
					}
				}
			}
			return (sio != null);
		}

		//  Called at application closedown. Closes the port.
		public override void Close()
		{
			if (sio != null)
			{
                sio.Close();
                sio.Dispose();
                sio = null;
			}
		}

		//  Bring the reader to life. It takes a bit of time before we are
		// sure it is actually there.
		public override bool Initialise(string info)
		{
			// With no open port, the setup dialog is shown; Properties reopens the port on OK, and
			// Cancel aborts initialisation.
			if (sio == null)
			{
				//  We don't try to sort out which port the reader is connected to
				//  if there is one already there, since that is something the user must sort
				//  out in the connections panel
				if (Properties() == DialogResult.Cancel)
				{
					return false;
				}
			}

            // The init, model and version exchange runs only once per opened port; Properties
            // clears initSet so a newly chosen port goes through it again.
            if (!initSet)
            {
				bool done;
				// The init parameter string depends on the current mode and, in contactless mode,
				// on the ContactPrCtrl setting; SpecialCommand "C" sends the same strings when
				// switching modes.
				if (clMode)
				{
					if (ctfunctionInactive)
						done = SendCommand(SankyoCommands.SKO_INIT, "33241001100001", 5000);
					else
						done = SendCommand(SankyoCommands.SKO_INIT, "33241001100101", 5000);
				}
				else
				{
					done = SendCommand(SankyoCommands.SKO_INIT, "33241001000001", 5000); // 5 seconds for initial response
				}
				// done is true when the init command failed, and the port is then given up so a
				// later call goes through the dialog again.
				if (done)
				{
                    sio.Dispose();
                    sio = null;
                    return false;
				}

				done = SendCommand(SankyoCommands.SKO_REVISION, "7", 1000);     // try to get CP88 model
				// Even a successful model query counts as failure unless the returned model text
				// contains "3K".
				if (!done)
				{
					if (model == null || !model.Contains("3K"))
					{
						done = true;
					}
				}
				if (done)
				{
                    sio.Dispose();
                    sio = null;
                    return false;
				}
				SendCommand(SankyoCommands.SKO_REVISION, "1", 1000);            // get firmware version
                initSet = true;
				cardActivated = false;
				if (promptImages == null)
				{
					DefineImageList("Cyvetix 3K7");
				}
            }
			SetActive(true);
			return true;
		}

		/// <summary>
		/// Drops DTR for the given time and raises it again; ActivateCard uses it with 200 ms after
		/// a failed contactless detect.
		/// </summary>
		private void InterruptDSR(int millisecs)
		{
			sio.DtrEnable = false;
			Thread.Sleep(millisecs);
			sio.DtrEnable = true;
		}


		//****************************************************************************
		//
		//	SendCommand - sends the command and waits until timeOut milliseconds for
		//  a response. Returns TRUE if the command failed or timed out.

		private bool SendCommand(SankyoCommands cmd, byte[] info, int timeout)
		{
			// A nonzero commState means another exchange is still in progress, and the new command
			// is refused as a failure.
			if (commState != 0)
			{
				return true;
			}

			int length = info.Length + 2;
			byte[] message = new byte[info.Length + 7];
			message[0] = (byte)0xf2;
			message[1] = (byte)((length >> 8) & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = (byte)'C';
			message[4] = (byte)commandCodes[(int)cmd];
			int i;
			for (i = 0; i < info.Length; i++)
			{
				message[5 + i] = info[i];
			}
			// The CRC covers every byte before it, the 0xF2 header included, and is sent high byte
			// first.
			UInt16 crc = GetCRC(message, message.Length - 2);
			message[message.Length - 2] = (byte)((crc >> 8) & 0xff);
			message[message.Length - 1] = (byte)(crc & 0xff);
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
			// Entering state 1 makes Poll wait for the ACK; it must be set only after a successful
			// write.
			commState = 1;

			// Busy-waits on Poll with no sleep; the timeout is compared with
			// Environment.TickCount, and the state goes back to idle so later commands are not
			// refused.
			int to = Environment.TickCount + timeout;
			while (!Poll())
			{
				if (Environment.TickCount > to)
				{
					commState = 0;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// CRC-16 with polynomial 0x1021, zero initial value and the most significant bit first,
		/// over the first len bytes. For example, the single byte 0x01 reaches the top bit only on
		/// the eighth shift, giving 0x1021.
		/// </summary>
		private UInt16 GetCRC(byte[] data, int len)
		{
			UInt16 rv = 0;
			UInt16 b;

			for (int i = 0; ((i < len) && (i < data.Length)); i++)
			{
				b = (UInt16)(data[i] << 8);
				for (int j = 8; j != 0; j--)
				{
					if (((b ^ rv) & 0x8000) != 0)
					{
						rv = (UInt16)(((rv << 1) ^ 0x1021) & 0xffff);
					}
					else
					{
						rv <<= 1;
					}
					b <<= 1;
				}
			}
			return rv;
		}

		/// <summary>
		/// Sends the characters of the string as the parameter bytes.
		/// </summary>
		private bool SendCommand(SankyoCommands cmd, string info, int timeout)
		{
			byte[] msg = TclInterpreter.String2Byte(info);
			return SendCommand(cmd, msg, timeout);
		}


		/// <summary>
		/// Puts a one-character sub-code in front of binary data, so '9' and a 5-byte APDU become a
		/// 6-byte parameter.
		/// </summary>
		private bool SendCommand(SankyoCommands cmd, char code, byte[] info, int timeout)
		{
			byte[] msg = new byte[info.Length + 1];
			msg[0] = (byte)code;
			info.CopyTo(msg, 1);
			return SendCommand(cmd, msg, timeout);
		}

		//  This function handles the reception of messages from the reader
		public override bool Poll()
		{
			bool retVal = false;
			byte chin;

			try
			{
				while (sio.BytesToRead > 0 && !retVal)
				{
					chin = (byte)sio.ReadByte();
					switch (commState)
					{
						case 0:
							break;

						case 1:
							if (chin == 0x06)               // we have an ACK
							{
								commState = 2;
							}
							else if (chin == 0x15)          // or a retransmission request
							{
								// A NAK resends the whole frame and stays in state 1, waiting for
								// the next ACK.
								sio.Write(lastCommand, 0, lastCommand.Length);
							}
							else                            // ignoring DLE,EOT or whatever
							{
								commState = 0;
								msgLength = 0;
							}
							break;

						case 2:
							if (chin == 0xf2)               // look for start of reply
                            {
								commState = 3;
                            }
							break;

						case 3:
							msgLength = (chin << 8);        // message length byte 1
							commState = 4;
							break;

						case 4:
							msgLength += chin;              // message length byte 2
							msgPtr = 0;
							// A zero length or a body larger than msgBuffer cannot be stored, so
							// the reply is dropped and reception restarts at idle.
							if (msgLength == 0 || msgLength > msgBuffer.Length)
							{
								commState = 0;
								msgLength = 0;
							}
							else
							{
								commState = 5;
							}
							break;

						case 5:
							msgBuffer[msgPtr++] = chin;
							if (msgPtr == msgLength)
							{
								commState = 6;
							}
							break;

						case 6:
							bcc = (UInt16)(chin << 8);
							commState = 7;
							break;

						case 7:
							bcc += chin;
							// The state is idle before EvalMessage runs so that the handlers can
							// send follow-up commands from inside this call, such as GET RESPONSE.
							commState = 0;
							retVal = EvalMessage();         // process reply
                            break;

                      default:
                          break;
					}
				}
			}
			catch
			{
				return false;
			}
			return retVal;
		}


		//  This function evaluates the messages received from the reader
		private bool EvalMessage()
		{
			int i;
			int j;

			if (msgLength < 5)
			{
				return false;           // bad reply message
			}
			bool rv = true;

			switch (msgBuffer[0])       // error byte
			{
				case (byte)'P':
					// Finds the enum index of the echoed code; for example 'I' stops at 15,
					// SKO_ICC_CONTROL. An unknown code stops at SKO_MAX_COMMAND, which no case
					// handles.
					for (i = 0; msgBuffer[1] != commandCodes[i] && i < (int)SankyoCommands.SKO_MAX_COMMAND; i++) ;
					switch (i)
					{
						case (int)SankyoCommands.SKO_DOWNLOAD:
						case (int)SankyoCommands.SKO_SWITCH_AREA:
						case (int)SankyoCommands.SKO_I2C:
							break;


						case (int)SankyoCommands.SKO_INIT:
							{
								// Bytes from index 5 each set one bit, starting at 0x8000, when
								// either of their low two bits is set. Byte 5 gives 0x8000, byte 8
								// gives 0x1000, and bytes 17 to 20 give 0x8 down to 0x1.
								int bit = 0x8000;
								j = 5;
								int ports = 0;
								while (j < msgLength && bit != 0)
								{
									if ((msgBuffer[j] & 3) != 0)	// got a shutter
									{
										ports |= bit;
									}
									bit >>= 1;
									j++;
								}
								capabilities = (ReaderCaps)42000;
								if ((ports & 0xc000) != 0)
								{
									capabilities |= ReaderCaps.RC_TRACKS12;
								}
								if ((ports & 0x2000) != 0)
								{
									capabilities |= ReaderCaps.RC_TRACK3;
								}
								if ((ports & 0x1000) != 0)
								{
									capabilities |= ReaderCaps.RC_JISSTRIPE;
                                    support18 = false;
								}
								// Bits 0x800 and 0x400 report the contact and the contactless
								// interface; each one is advertised only if this instance was
								// built with that interface allowed, and dual coupler requires
								// both.
								switch (ports & 0xc00)
								{
									case 0x800:
										if (contactAllowed)
										{
											capabilities |= (ReaderCaps)96;
										}
										break;

									case 0x400:
										if (contactlessAllowed)
										{
											capabilities |= ReaderCaps.RC_CONTACTLESS;
										}
										break;

									case 0xc00:
										if (contactAllowed)
										{
											capabilities |= ReaderCaps.RC_CLASS_A;
										}
										if (contactAllowed && contactlessAllowed)
										{
											capabilities |= ReaderCaps.RC_DUALCOUPLER;
										}
										break;
								}

								// The same four bytes that set the low bits are checked for '2' to
								// record which SAM sockets are filled, with byte 20 as bit 0x8 and
								// byte 17 as bit 0x1; bits are ORed into samSocket.
								if ((ports & 0xf) != 0)
								{
									bit = 0x0008;
									j = 20;
									while (j > 16)
									{
										if (msgBuffer[j] == (byte)'2')
										{
											samSocket |= bit;
										}
										bit >>= 1;
										j--;
									}
								}
							}
							break;

						case (int)SankyoCommands.SKO_STATUS_REQUEST:
							// Only a status byte 3 of '0' is used. While a card is held, byte 4
							// '0' clears it; otherwise '1' marks a card offered at the slot and
							// '2' a card inside.
							if (msgLength > 4 && msgBuffer[3] == (byte)'0')
							{
								if (cardPresent)
								{
									if (msgBuffer[4] == (byte)'0')
									{
										cardPresent = false;
									}
								}
								else
								{
									if (msgBuffer[4] == (byte)'1')
									{
										cardOffered = true;
									}
									else if (msgBuffer[4] == (byte)'2')
									{
										cardPresent = true;
									}
								}
							}
							break;

						case (int)SankyoCommands.SKO_MAG_READ:
							InterpretMagTracks();
							break;

						case (int)SankyoCommands.SKO_ICC_CONTROL:
							rv = ProcessContactCommand();
							break;

						case (int)SankyoCommands.SKO_CL_CARD:
							ProcessContactlessCommand();
							break;

						case (int)SankyoCommands.SKO_REVISION:
							// Parameter '1' is the firmware version query; any other parameter,
							// such as '7', is the model query.
							if (msgBuffer[2] == (byte)'1')
							{
								version = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
							}
							else
							{
								model = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
							}
							break;

						case (int)SankyoCommands.SKO_SIEMENS:
							ProcessMemoryCard();
							break;
					}
					break;

				default:
					// Any first byte other than 'P' is a reader error: the status bytes are
					// logged, and any data follows as hex, while rv stays true so the exchange
					// still ends.
					FormMain.engineeringLog.AddText("\nReader Error " + TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 1, 4)) + "\n");
					if (msgLength > 5)
					{
						FormMain.engineeringLog.AddText(Utilities.MakeHexString(Utilities.ByteRange(msgBuffer, 5, msgLength - 1), 0, true) + "\n");
					}
					break;
			}
			return rv;
		}

		/// <summary>
		/// Splits the track text on '~' into the four-slot magData string. With a JIS-capable
		/// reader the third field goes to the fourth slot, so "A~B~C" becomes "A@B@Blank@C";
		/// otherwise it becomes "A@B@C@Blank".
		/// </summary>
		private void InterpretMagTracks()
		{
			string[] tracks = { "Blank", "Blank", "Blank" };
			if (msgLength > 5)
			{
				string strng = TclInterpreter.Byte2String(Utilities.ByteRange(msgBuffer, 5, msgLength - 1));
				tracks = strng.Split('~');
			}
			if ((capabilities & ReaderCaps.RC_JISSTRIPE) != 0)
			{
				magData = tracks[0] + "@" + tracks[1] + "@Blank@" + tracks[2];
			}
			else
			{
				magData = tracks[0] + "@" + tracks[1] + "@" + tracks[2] + "@Blank";
			}
			magDataReceived = true;
		}

		/// <summary>
		/// Dispatches contact-card replies on their parameter byte: '0', '8' and '@' carry an ATR,
		/// '1' and 'A' clear the ATR, and the data exchange codes go to ProcessContactAPDU.
		/// </summary>
		private bool ProcessContactCommand()
		{
			bool rv = true;
			switch (msgBuffer[2])
			{
				case (byte)'0':
				case (byte)'8':
				case (byte)'@':
					ATR = new byte[msgLength - 5];
					for (int j = 5; j < msgLength; j++)
					{
						ATR[j - 5] = msgBuffer[j];
					}
					// ProcessATR is inherited from CCardReader, and the raw ATR is passed to it as
					// soon as it is stored.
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
					rv = ProcessContactAPDU();
					break;
			}
			return rv;
		}

		/// <summary>
		/// Builds cardResponse for a contact APDU, following chained replies with further commands
		/// sent from inside this handler. It returns true only for the final part, so a reply that
		/// triggered a follow-up command does not count as the end of the outer exchange.
		/// </summary>
		private bool ProcessContactAPDU()
		{
			int i;
			byte[] newResp;
			int oldLen;

			// Intercept extended APDU's and insert error trap for GET RESPONSE to resolve
			// this reader's inability to handle this situation by itself
			if (msgBuffer[2] == (byte)'5')	//  ICC CARD PRESENT EXTENDED
			{
				if (apduState == 0)
				{
					// Extended-length data is stored or appended whole, and command "7" then
					// fetches the next part.
					cardResponse = new byte[msgLength - 5];
					apduState = 1;
					for (i = 5; i < msgLength; i++)
					{
						cardResponse[i - 5] = msgBuffer[i];
					}
				}
				else
				{
					newResp = (byte[])cardResponse.Clone();
					oldLen = newResp.Length;
					cardResponse = new byte[oldLen + (msgLength - 5)];
					newResp.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength; i++)
					{
						cardResponse[oldLen + i - 5] = msgBuffer[i];
					}
				}
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, "7", timeoutdelay * 1000);
				return false;
			}

			// A reply of 6 bytes or fewer has no room for status words after the data at byte 5,
			// so SW1 and SW2 are taken as 0.
			int len = msgLength <= 6 ? (byte)0 : msgBuffer[msgLength - 2];
			byte sw1 = (byte)len;
			len = msgLength <= 6 ? (byte)0 : msgBuffer[msgLength - 1];
			byte sw2 = (byte)len;

			// SW1 0x61 means more data waits on the card: the data bytes without the two status
			// bytes are kept, and GET RESPONSE 00 C0 00 00 SW2 is sent. For example, data 0xAA
			// 0xBB then 61 10 stores AA BB and asks for 0x10 more bytes.
			if (sw1 == 0x61)
			{
				byte[] wrkinfo = new byte[5];
				wrkinfo[0] = wrkinfo[3] = wrkinfo[2] = 0;
				wrkinfo[1] = (byte)0xc0;
				wrkinfo[4] = sw2;
				if (apduState == 0)
				{
					cardResponse = new byte[msgLength - 7];
					apduState = 1;
					for (i = 5; i < msgLength - 2; i++)
					{
						cardResponse[i - 5] = msgBuffer[i];
					}
				}
				else
				{
					newResp = (byte[])cardResponse.Clone();
					oldLen = newResp.Length;
					cardResponse = new byte[oldLen + (msgLength - 7)];
					newResp.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength - 2; i++)
					{
						cardResponse[oldLen + i - 5] = msgBuffer[i];
					}
				}
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, '9', wrkinfo, timeoutdelay * 1000);
				return false;
			}
			// Last part: the data and its status words are appended to any earlier fragments.
			if (apduState == 0)
			{
				cardResponse = new byte[msgLength - 5];
				for (i = 5; i < msgLength; i++)
				{
					cardResponse[i - 5] = msgBuffer[i];
				}
			}
			else
			{
				newResp = (byte[])cardResponse.Clone();
				oldLen = newResp.Length;
				cardResponse = new byte[oldLen + (msgLength - 5)];
				newResp.CopyTo(cardResponse, 0);
				for (i = 5; i < msgLength; i++)
				{
					cardResponse[oldLen + i - 5] = msgBuffer[i];
				}
			}
			return true;
		}

		/// <summary>
		/// Same chaining as the contact handler, without the extended case, using the contactless
		/// APDU sub-code '4' for GET RESPONSE.
		/// </summary>
		private bool ProcessContactlessAPDU()
		{
			int i;
			int len = msgLength <= 6 ? (byte)0 : msgBuffer[msgLength - 2];
			byte sw1 = (byte)len;
			len = msgLength <= 6 ? (byte)0 : msgBuffer[msgLength - 1];
			byte sw2 = (byte)len;

			if (sw1 == 0x61)                    // we have a GET RESPONSE - so collect and send the required GET RESPONSE
			{
				byte[] wrkinfo = new byte[5];
				wrkinfo[0] = wrkinfo[3] = wrkinfo[2] = 0;
				wrkinfo[1] = 0xc0;
				wrkinfo[4] = sw2;
				if (apduState == 0)
				{
					cardResponse = new byte[msgLength - 7];
					apduState = 1;
					for (i = 5; i < msgLength - 2; i++)
					{
                        cardResponse[i - 5] = msgBuffer[i];
                    }
				}
				else
				{
					byte[] newResp = (byte[])cardResponse.Clone();
					int oldLen = newResp.Length;
					cardResponse = new byte[oldLen + (msgLength - 7)];
					newResp.CopyTo(cardResponse, 0);
					for (i = 5; i < msgLength - 2; i++)
					{
						cardResponse[oldLen + i - 5] = msgBuffer[i];
					}
				}
				// Half the configured delay is used. A delay of 2 gives 1000 ms, and a delay
				// of 1 gives 500 ms.
				SendCommand(SankyoCommands.SKO_CL_CARD, '4', wrkinfo, timeoutdelay * 1000 / 2);
				return false;
			}
			// The final reply keeps its status words, so cardResponse ends with the SW1 and SW2 of
			// the last exchange.
			if (apduState == 0) // Reply to the GET RESPONSE
			{
				cardResponse = new byte[msgLength - 5];
				for (i = 5; i < msgLength; i++)
				{
					cardResponse[i - 5] = msgBuffer[i];
				}
			}
			else
			{
				byte[] newResp = (byte[])cardResponse.Clone();
				int oldLen = newResp.Length;
				cardResponse = new byte[oldLen + (msgLength - 5)];
				newResp.CopyTo(cardResponse, 0);
				for (i = 5; i < msgLength; i++)
				{
					cardResponse[oldLen + i - 5] = msgBuffer[i];
				}
			}
			return true;
		}

		private void ProcessContactlessCommand()
		{
			// The parameter byte selects the reply type: '0' an activation reply, '4' an APDU
			// reply and '3' a block command reply.
			switch (msgBuffer[2])
			{
				case (byte)'0':	// ATR received
					if (msgLength > 7)
					{
						// A type B reply starts its data at byte 7 and other types at byte 8; in
						// both cases ATR[0] is left as 0 and the data follows. For example,
						// msgLength 12 of type B gives a 6-byte ATR from bytes 7 to 11.
						if (msgBuffer[5] == (byte)'B')  // Type B, parse response after PUPI
						{
							ATR = new byte[msgLength - 6];
							ATR[0] = 0;
							for (int j = 7; j < msgLength; j++)
							{
								ATR[j - 6] = msgBuffer[j];
							}
						}
						else
						{
							ATR = new byte[msgLength - 7];
							ATR[0] = 0;
							for (int j = 8; j < msgLength; j++)
							{
								ATR[j - 7] = msgBuffer[j];
							}
						}
					}
					else
					{
						// A reply with no data after the header is reported as the ATR FF FF, the
						// same value ActivateCard returns on failure.
						ATR = new byte[2];
						ATR[0] = ATR[1] = 0xff;
					}
					break;

				case (byte)'4':	
					ProcessContactlessAPDU();
					break;

                case (byte)'3':
                    ProcessMifareCommand();
                    break;
			}
		}

		/// <summary>
		/// Handles memory-card replies: '0' stores the ATR after a leading 0 byte, and '3', '4' and
		/// '5' copy the data or error bytes into cardResponse.
		/// </summary>
		private void ProcessMemoryCard()
		{
			switch (msgBuffer[2])
			{
				case (byte)'0':	// ATR received
					ATR = new byte[msgLength - 4];
					ATR[0] = 0;
					for (int j = 5; j < msgLength; j++)
					{
						ATR[j - 4] = msgBuffer[j];
					}
					break;

				case (byte)'3':	// APDU response received
				case (byte)'4':	// Error code received
				case (byte)'5':	// Error code for ATR received
					cardResponse = new byte[msgLength - 5];
					for (int j = 5; j < msgLength; j++)
					{
						cardResponse[j - 5] = msgBuffer[j];
					}
					break;
			}
			return;
		}


		//  This function sends an apdu direct to a plugged-in smart-card (not SAM) and returns the responce
		public override byte[] DongleAPDU(byte[] apdu)
		{
			cardResponse = new byte[0];
			SendCommand(SankyoCommands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			return cardResponse;
		}

		// as above, with the addition of a SAM number to be used (ie Germany)
		// 2 = SAM SLOT 1
		// 3 = CardMan
		// 4 = SAM SLOT 2
		public override byte[] DongleAPDU(byte[] apdu, int dummy)
		{
			int bit = 0x1;
			int samNo = 1;

			if (dummy == 2)
			{
				// Picks the lowest set bit: samSocket 0x4 gives samNo 3, and an empty samSocket
				// runs the loop out to samNo 5.
				while (bit < 0x10 && (samSocket & bit) == 0)
				{
					bit <<= 1;
					samNo++;
				}
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, "P" + samNo.ToString(), 500);
				if (SendCommand(SankyoCommands.SKO_ICC_CONTROL, "@3", 1000)) // failed
				{
					return new byte[1];
				}
				cardResponse = new byte[0];
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			}
			else if (dummy == 3)
			{
				cardResponse = new byte[0];
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, 'I', apdu, 1000);
			}
			else if (dummy == 4)
			{
				cardResponse = new byte[0];
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, 'I', apdu, 1000);
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, "A", 500);
			}
			else
			{
				while (bit < 0x10 && (samSocket & bit) == 0)
				{
					bit <<= 1;
					samNo++;
				}
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, "P" + samNo.ToString(), 500);
				if (SendCommand(SankyoCommands.SKO_ICC_CONTROL, "@3", 1000)) // failed
				{
					return new byte[1];
				}
				cardResponse = new byte[0];
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, 'I', apdu, 1000);
				SendCommand(SankyoCommands.SKO_ICC_CONTROL, "A", 500);
			}
			return cardResponse;
		}

		//  This function sees if the requisite SAMs are plugged into the reader
		//  and that they are personalised for Smart-Cafe. Knowing the card serial no. for
		//	a SAM card overcomes the normal anti-scumming arrangement in CafeEditor
		public override bool Dongled()
		{
			m_bDongle = false;

			if (samSocket == 0)
				return false;

			int bit = 0x1;
			int samNo = 1;
			while (bit < 0x10 && (samSocket & bit) == 0)
			{
				bit <<= 1;
				samNo++;
			}
			SendCommand(SankyoCommands.SKO_ICC_CONTROL, "P" + samNo.ToString(), 500); 
			if (SendCommand(SankyoCommands.SKO_ICC_CONTROL, "@3", 1000)) // failed
			{
				return false;
			}
			byte[] wri = { 0x20, 8, 0, 0, 0, 8 };

			byte[] wro = DongleAPDU(wri);

			if (wro.Length > 7)
			{
				samSerial = string.Empty;
				// The serial is the printable prefix of the reply, stopping at the first 0 byte or
				// any byte of 127 or more.
				for (int i = 0; i < wro.Length && wro[i] != 0 && wro[i] < 127; i++)
				{
					samSerial += (char)wro[i];
				}
				wri[1] = 10;

				wro = DongleAPDU(wri);

				Byte[] encrIn = new Byte[8];
				Byte[] encrOut = new Byte[8];
				for (int i = 0; i < 8; i++)
				{
					encrIn[i] = (byte)samSerial[i];
				}

				// Seed from serial characters 3 to 5; for the characters "123" it is 0x313233,
				// 3224115.
				int seed = (samSerial[3] << 16) + (samSerial[4] << 8) + samSerial[5];

				CP88Dongle cardDongle = new CP88Dongle(seed);
				for (int i = 0; i < 8; i++)
				{
					encrOut[i] = cardDongle.DecryptByte(encrIn[i]);
				}

				m_bDongle = true;
				for (int i = 0; i < 8; i++)
				{
					if (encrOut[i] != wro[i])
					{
						m_bDongle = false;
						break;
					}
				}
			}
			// "A" is sent on both the matched and unmatched path; its reply clears ATR in
			// ProcessContactCommand.
			SendCommand(SankyoCommands.SKO_ICC_CONTROL, "A", 500);

			return m_bDongle;
		}

		//  Returns a serial number for any Dongle detected
		public override string GetDongleNumber()
		{
			return samSerial;
		}

		//	Gets the present status of the card reader
		public override ReaderStatus GetReaderStatus()
		{
			// The value before the poll is kept so a new insertion can be recognised after the
			// status reply updates cardPresent.
			bool prevCardPresent = cardPresent;

			if (SendCommand(SankyoCommands.SKO_STATUS_REQUEST, "0", 500))
			{
				return ReaderStatus.RS_NoCard;
			}

			// A card waiting at the slot is pulled in with SKO_CARD_ENTRY and reported as no card;
			// a later call sees it as present.
			if (cardOffered)
			{
				SendCommand(SankyoCommands.SKO_CARD_ENTRY, "0", 3000);
				cardOffered = false;
				return ReaderStatus.RS_NoCard;
			}

			// Only on the poll where the card first appears is the stripe read, so magData is
			// refreshed once per insertion; a successful read gives status value 3.
			if (cardPresent && !prevCardPresent)
			{
				if (SendCommand(SankyoCommands.SKO_MAG_READ, "5", 500))
				{
					return ReaderStatus.RS_CardPresent; // return card present anyway!
				}
				return (ReaderStatus)3;
			}
			return cardPresent ? ReaderStatus.RS_CardPresent : ReaderStatus.RS_NoCard;
		}

		//	Power up the card so as to be able to communicate using APDUs
		public override byte[] ActivateCard()
		{
			if (clMode)
			{
				bool done;
				if (emvActivation)
				{
					done = SendCommand(SankyoCommands.SKO_CL_CARD, new byte[] { 48, 80, 48, 51, 48 }, 4000);
				}
				else
				{
					done = SendCommand(SankyoCommands.SKO_CL_CARD, new byte[] { 48, 65, 66, 77 }, 4000);
				}
				// A failed detect toggles DTR and re-sends the contactless init string before
				// returning.
				if (done)
				{
					InterruptDSR(200); // to clear reader after failed detect
					SendCommand(SankyoCommands.SKO_INIT, "33241001100101", 2000);
					return (new byte[2] { 0xff, 0xff });
				}
			}
			else
			{
				switch (cardMode)
				{
					case 0:
						// The activation parameter follows support18, which the SKO_INIT reply
						// clears when the reader reports a JIS stripe unit.
						if (SendCommand(SankyoCommands.SKO_ICC_CONTROL, support18 ? "08" : "00", 3000))
						{
							return (new byte[2] { 0xff, 0xff });
						}
						break;

					case 1:
					case 2:
					case 3:
						if (SendCommand(SankyoCommands.SKO_SIEMENS, "00", 3000))
						{
							return (new byte[0]);
						}
						break;

					// Other card modes, such as 5, send nothing and return whatever ATR is already
					// stored.
					default:
						break;
				}
			}
            FormMain.engineeringLog.CardATR(ATR);
            cardActivated = true;
			return ATR;
		}

		// Power down the card
		public override void DeactivateCard()
		{
			if (clMode)
			{
				if (!SendCommand(SankyoCommands.SKO_CL_CARD, "1", 500))
				{
                    cardActivated = false;
				}
				return;
			}
			switch (cardMode)
			{
				case 0:	// contact
					if (!SendCommand(SankyoCommands.SKO_ICC_CONTROL, "1", 500))
					{
                        cardActivated = false;
                    }
					break;

				case 1:	// 33/08
				case 2: // 32/08
				case 3:	// 91/08
					if (!SendCommand(SankyoCommands.SKO_SIEMENS, "1", 500))
					{
						cardActivated = false;
					}
					break;
			}
		}

		// Eject the card from the card slot
		public override void Eject()
		{
			if (cardActivated)
			{
				DeactivateCard();
			}
			SendCommand(SankyoCommands.SKO_CARD_CARRY, "0", 2000);
		}

		/// <summary>
		/// Sends an APDU by the route for the current mode and returns cardResponse, which stays
		/// empty if no reply arrived; both the APDU and the response are logged.
		/// </summary>
		public override byte[] APDU(byte[] apdu)
		{
			FormMain.engineeringLog.CardSend(apdu);
			cardResponse = new byte[0];
			if (clMode)
			{
				SendCommand(SankyoCommands.SKO_CL_CARD, '4', apdu, 2000);
				// A 6C reply gives the length the card expects; the APDU is sent again with that
				// value in byte 4, so 6C 20 makes byte 4 0x20. This needs an APDU of at least 5
				// bytes.
				if (cardResponse.Length == 2 && cardResponse[0] == 0x6c)
				{
					byte[] wrk = new byte[apdu.Length];
					apdu.CopyTo(wrk, 0);
					wrk[4] = cardResponse[1];
					SendCommand(SankyoCommands.SKO_CL_CARD, '4', wrk, 2000);
				}
			}
			else
			{
				// Clears the chaining state so the contact and memory-card handlers start a fresh
				// cardResponse.
				apduState = 0;
				switch (cardMode)
				{
					case 0:	// contact
						SendCommand(SankyoCommands.SKO_ICC_CONTROL, '9', apdu, timeoutdelay * 1000);
						break;

					case 1:	// 33/08	Data card
						SendCommand(SankyoCommands.SKO_SIEMENS, '4', ConvertAPDUtoMemCard(apdu), 1000);
						break;

					case 2: // 3 2/08	Service card (we only send the last two bytes of APDU)
						SendCommand(SankyoCommands.SKO_SIEMENS, '3', ConvertAPDUtoMemCard(apdu), 1000);
						break;

					case 3:	// 91/08	Service card
						SendCommand(SankyoCommands.SKO_SIEMENS, '5', ConvertAPDUtoMemCard(apdu), 1000);
						break;

					case 5:	// 91/09	I2C card is the hardware connection but CA API wants us to use APDUs anyway
						SendCommand(SankyoCommands.SKO_I2C, '3', apdu, 1000);
						break;
				}
			}
			FormMain.engineeringLog.CardReceive(cardResponse);
			return cardResponse;
		}

		/// <summary>
		/// Works on a copy so the caller's APDU is unchanged; for modes 1 and 2 P1 (byte 2) is
		/// forced to zero, and other modes pass the bytes through as they are.
		/// </summary>
		private byte[] ConvertAPDUtoMemCard(byte[] apdu)
		{
			byte[] apdu_copy = (byte[])apdu.Clone();
			switch (cardMode)
			{
				case 1:	// 33/08	Data card
				case 2: // 3 2/08	Service card (we only send the last two bytes of APDU)but are stuffed up if low three bits of P1 set
					apdu_copy[2] = (byte)0x00;
					break;

				case 3:	// 91/08	Service card
					break;

				case 4:	// 44/08 Voucher card
					break;

				case 5:	// 91/09	I2C card is the hardware connection but CA API wants us to use APDUs anyway
					break;
			}
			return (apdu_copy);
		}

		public override ReaderCaps GetReaderCaps()
		{
			if (clMode)
			{
				return capabilities | ReaderCaps.RC_CONTACTLESS;
			}
			return capabilities;
		}

		//	Returns the data from the last card swipe
		public override string GetMagStripeData()
		{
			if (magDataReceived)
			{
				magDataReceived = false;
				return magData;
			}
			return "Blank@Blank@Blank@Blank";
		}

		//	Returns model, revision and dongle serial number
		public override string GetReaderInfo()
		{
			string info = "Cyvetix " + model + " Rev " + version;
			if (samSerial.Length > 0)
			{
				info += "\r\n Dongle " + samSerial;
			}
			return (info);
		}

		//  Allows user to select the comm port the reader is on.
		public override DialogResult Properties()
		{
			FormMain.currentInstance.suspendReaderPolling = true;

			FormSankyoSetup setupScreen = new FormSankyoSetup();
			DialogResult result;
			result = setupScreen.ShowDialog();
			if (result == DialogResult.OK)
			{
                emvActivation = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoMode", 0) != 0);
                ctfunctionInactive = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "ContactPrCtrl", 0) != 0);
                timeoutdelay = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoDelay", 2);
				// On OK the port is closed and searched for again with the new settings; initSet
				// is cleared only when a port opens, so the next Initialise re-sends init. If no
				// port opens, Cancel is returned.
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
					return (result);
				}
			}
			FormMain.currentInstance.suspendReaderPolling = false;
			return DialogResult.Cancel;
		}

		//  This function is called by the Tcl interpreter for special commands
		//	Ctrl-Z <num> - select memory card type -nb as this number goes
		//		up the functionality decreases e.g. Siemens service cards can do less than 
		//		performed with logic intact cards.
		//  0 = contact standard ISO
		//	1 = 33/08 data cards
		//	2 = 32/08 service cards
		//	3 = 91/08 service cards
		//	5 = 91/09 service cards (I2C)
		public override string SpecialCommand(string command)
		{
			string rv = String.Empty;
			// Splits on spaces, tabs and newlines with empty entries removed, so "Z   3" gives the
			// items "Z" and "3".
			string[] items = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			switch (items[0])
			{
				//	C <num> - controls the contactless mode of the reader
				//
				case "C":
					int wanted = 0;
					if (items.Length > 1)
					{
						int.TryParse(items[1], out wanted);
					}
					// Contactless mode is chosen only when the reader reported a dual coupler, a
					// nonzero value was asked for and both interfaces are allowed; any other
					// request selects contact mode.
					bool newMode = ((capabilities & ReaderCaps.RC_DUALCOUPLER) != 0) && wanted != 0 && contactlessAllowed;
					if (!contactAllowed)
						newMode = false;

					// The previous mode is returned, "1" for contactless and "0" for contact,
					// whether or not it changes.
					rv = clMode ? "1" : "0";

					// A mode change powers the current card down and re-sends the init string for
					// the new mode.
					if (newMode != clMode)
					{
						DeactivateCard();
						clMode = newMode;
						if (clMode)
						{
							if (ctfunctionInactive)
								SendCommand(SankyoCommands.SKO_INIT, "33241001100001", 5000);
							else
								SendCommand(SankyoCommands.SKO_INIT, "33241001100101", 5000);
						}
						else
						{
							SendCommand(SankyoCommands.SKO_INIT, "33241001000001", 5000); // 5 seconds for initial response
						}

					}
					break;

				//	L <color> - controls reader LED's (lower panel) where color is one of
				//		Off, Red, Green Orange
				//
				case "L":
					DoLedCommand(items);
					break;

				//	Z <num> - selects card mode e.g. memory card type -nb as this number goes
				//		up the functionality decreases e.g. Siemens service cards can do less than 
				//		performed with logic intact cards.
				case "Z":
					if (items.Length > 1)
					{
						// int.TryParse writes 0 on failure, so a non-numeric argument selects
						// contact mode 0.
						int.TryParse(items[1], out cardMode);
					}
					break;

				default:
					break;

			}
			return rv;
		}

		//	L <color> - controls reader LED's (lower panel) where color is one of
		//		Off, Red, Green Orange
		//
		protected void DoLedCommand(string[] items)
		{
			// Every item is checked in turn and the last colour found wins, but "Off" ends the
			// scan. For example "L Red Green" sends "1", and "L Green Off Red" sends "0".
			string colour = "0";
			for (int i = 1; i < items.Length; i++)
			{
				if (items[i].IndexOf("Green", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					colour = "1";
				}
				if (items[i].IndexOf("Red", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					colour = "2";
				}
				if (items[i].IndexOf("Orange", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					colour = "3";
				}
				if (items[i].IndexOf("Off", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					colour = "0";
					break;
				}
			}
			SendCommand(SankyoCommands.SKO_LED, colour, 1000);
		}

        /// <summary>
        /// Sends contactless block commands with sub-code '3'. The key selector given at load time
        /// is reused by Authenticate, and GetUID reads the stored ATR without its first byte.
        /// </summary>
        public override byte[] MifareCommand(CCardReader.MifareCommands command, int sector, int block, byte[] data)
        {
            byte[] rval = new byte[0];
            byte[] sendVal = new byte[0];

            switch (command)
            {
                case CCardReader.MifareCommands.MF_LoadKey:
                    // block carries the key selector here, 0 for key A and anything else for key
                    // B, and is stored in mifareKey for Authenticate.
                    mifareKey = (byte)block;
                    sendVal = new byte[data.Length + 3];
                    sendVal[0] = (byte)'L';
                    sendVal[1] = mifareKey;
                    sendVal[2] = 0;                             // Load RAM key at address 0x00 - disregard other modes
                    data.CopyTo(sendVal, 3);
                    SendCommand(SankyoCommands.SKO_CL_CARD, '3', sendVal, 1000);
					FormMain.engineeringLog.AddText("Sending Key " + (block == 0 ? "A": "B") + "\n");
					break;

				case CCardReader.MifareCommands.MF_Authenticate:
					sendVal = new byte[3];
					sendVal[0] = (byte)'A';
					sendVal[1] = mifareKey;
					// The block number is divided by 4 to give its sector, so block 9
					// authenticates sector 2.
					sendVal[2] = (byte)(block >> 2);
					SendCommand(SankyoCommands.SKO_CL_CARD, '3', sendVal, 1000);
					FormMain.engineeringLog.AddText("Authorising Block " + block.ToString() + "\n");
					break;

				case CCardReader.MifareCommands.MF_ReadBlock:
					sendVal = new byte[2];
					sendVal[0] = (byte)'R';
					// Absolute block is sector times 4 plus block, so sector 3 block 1 reads block
					// 13.
					sendVal[1] = (byte)(block + (sector << 2));
					SendCommand(SankyoCommands.SKO_CL_CARD, '3', sendVal, 1000);
					FormMain.engineeringLog.AddText("Read Block " + block.ToString() + " Sector " + sector.ToString() + "\n");
					FormMain.engineeringLog.CardReceive(cardResponse);
					return cardResponse;

				case CCardReader.MifareCommands.MF_GetUID:
					rval = new byte[ATR.Length - 1];		// ATR[0] contains size of the UID + 2
					for (int j = 1; j < ATR.Length; j++)
					{
						rval[j - 1] = ATR[j];
					}
					break;
			}
			return rval;
		}

		/// <summary>
		/// Copies the reply data after the header into cardResponse for MifareCommand to return.
		/// </summary>
		private bool ProcessMifareCommand()
		{
			int i;
			cardResponse = new byte[msgLength - 5];
			for (i = 5; i < msgLength; i++)
			{
				cardResponse[i - 5] = msgBuffer[i];
			}
			return true;
		}

		//  Form to allow changing the COM port the reader is on
		public class FormSankyoSetup : Form
		{
			//  Required designer variable.
			private System.ComponentModel.IContainer components = null;

			//  Clean up any resources being used.
			protected override void Dispose(bool disposing)
			{
				if (disposing && (components != null))
				{
					components.Dispose();
				}
				base.Dispose(disposing);
			}


			//  Visible components
			//  Component initialization code

			private Button buttonOK;
			private Button buttonCancel;
			private TextBox textBoxPort;
			private Label labelPort;
			private CheckBox modeSwitch;
			private CheckBox ctprSwitch;
            private NumericUpDown sankyoDelay;
            private Label delayLabel;
			
		    public FormSankyoSetup()
			{
				this.buttonOK = new Button();
				this.buttonCancel = new Button();
				this.textBoxPort = new TextBox();
				this.labelPort = new Label();
                this.modeSwitch = new CheckBox();
				this.ctprSwitch = new CheckBox();
                this.sankyoDelay = new NumericUpDown();
                this.delayLabel = new Label();

                this.SuspendLayout();
				// 
				//  OK button
				//
				this.buttonOK.DialogResult = DialogResult.OK;
				this.buttonOK.Location = new Point(12, 155);
				this.buttonOK.Name = "buttonOK";
				this.buttonOK.Size = new Size(75, 23);
				this.buttonOK.TabIndex = 0;
				this.buttonOK.Text = "OK";
				this.buttonOK.UseVisualStyleBackColor = true;
				this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
				//
				//  Cancel button
				//
				this.buttonCancel.DialogResult = DialogResult.Cancel;
				this.buttonCancel.Location = new Point(188, 155);
				this.buttonCancel.Name = "buttonCancel";
				this.buttonCancel.Size = new Size(75, 23);
				this.buttonCancel.TabIndex = 1;
				this.buttonCancel.Text = "Cancel";
				this.buttonCancel.UseVisualStyleBackColor = true;
				//
				//  Port name field
				//
				this.textBoxPort.Location = new Point(12, 29);
				this.textBoxPort.Name = "textBoxPort";
				this.textBoxPort.Size = new Size(246, 20);
				this.textBoxPort.TabIndex = 1;
                this.textBoxPort.Text = FormMain.mGenSetAccess.GetConfigString("GENERAL", "SankyoPort", "COM1");
                this.textBoxPort.Enabled = true;
                //
                //  Port field label
                //
                this.labelPort.AutoSize = true;
				this.labelPort.Location = new Point(12, 13);
				this.labelPort.Name = "labelPort";
				this.labelPort.Size = new Size(35, 13);
				this.labelPort.TabIndex = 3;
				this.labelPort.Text = "COM Port";
						
				//
				//  Contactless mode switch
				//
				this.modeSwitch.Location = new Point(12, 75);
				this.modeSwitch.Size = new Size(246, 20);
				this.modeSwitch.Text = "Use EMV Mode Contactless Activation";
				this.modeSwitch.UseVisualStyleBackColor = true;
				this.modeSwitch.TabIndex = 6;
                this.modeSwitch.Checked = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoMode", 0) != 0);
                //
                //  Contactless CT Function on switch
                //
                this.ctprSwitch.Location = new Point(12, 95);
				this.ctprSwitch.Size = new Size(246, 20);
				this.ctprSwitch.Text = "Turn ON CT Function on CL";
				this.ctprSwitch.UseVisualStyleBackColor = true;
				this.ctprSwitch.TabIndex = 6;
                this.ctprSwitch.Checked = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "ContactPrCtrl", 0) != 0);

                // Sankyo Delay
                this.delayLabel.Location = new Point(12, 120);
                this.delayLabel.Size = new Size(180, 20);
                this.delayLabel.Text = "Response Timeout (seconds)";
                this.sankyoDelay.Location = new Point(200, 120);
                this.sankyoDelay.Size = new Size(40, 40);
                // The stored delay is multiplied by 1000 for contact APDU timeouts and by 500 for
                // contactless GET RESPONSE.
                this.sankyoDelay.Value = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "SankyoDelay", 2);

                //
                //  Dialog form
                //
                this.AutoScaleDimensions = new SizeF(6F, 15F);
				this.AutoScaleMode = AutoScaleMode.Font;
				this.ClientSize = new Size(275, 200);
				this.Controls.Add(this.labelPort);
				this.Controls.Add(this.textBoxPort);
				this.Controls.Add(this.buttonCancel);
				this.Controls.Add(this.buttonOK);
				this.Controls.Add(this.modeSwitch);
				this.Controls.Add(this.ctprSwitch);
                this.Controls.Add(this.delayLabel);
                this.Controls.Add(this.sankyoDelay);
                this.MaximizeBox = false;
				this.MaximumSize = new Size(283, 225);
				this.MinimizeBox = false;
				this.MinimumSize = new Size(283, 225);
				this.Name = "FormSankyoSetup";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.SizeGripStyle = SizeGripStyle.Hide;
				this.StartPosition = FormStartPosition.CenterParent;
				this.Text = "Cyvetix 3K7 Reader Setup";
				this.ResumeLayout(false);
				this.PerformLayout();
			}


			/// <summary>
			/// Saves all four settings; Properties reloads them and reopens the port only after the
			/// dialog returns OK.
			/// </summary>
			private void buttonOK_Click(object sender, EventArgs e)
			{
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "SankyoPort", this.textBoxPort.Text, false);
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "SankyoMode", (this.modeSwitch.Checked ? "1" : "0"), true);
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "ContactPrCtrl", (this.ctprSwitch.Checked ? "1" : "0"), true);
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "SankyoDelay", this.sankyoDelay.Value.ToString(), true);

                this.DialogResult = DialogResult.OK;
			}
		}
	}
}
