using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace CPTester
{
    /// <summary>
    /// This class handles the XAC P88 card reader.
    /// </summary>
    public class CP88 : CCardReader
    {
		private SerialPort sio;
		/// <summary>decrypts the dongle-encrypted messages from the reader</summary>
		private CP88Dongle enigma;
		private byte[] cardResponse;
		private string version;
		private string latestMagData;
		private bool cardPresent;
		private bool cardEntering;
		private byte[] msgBuffer;
		private int msgLength;
		private int expecting;
        private enum P88Commands : byte
		{
			P88_INSERT=0,
			P88_RESET_ICC,
			P88_ASYNC,
			P88_DEACTIVATE,
			P88_SYNC,
			P88_BUZZ,
			P88_LED,
			P88_RELEASE,
			P88_ENABLE_LOCK,
			P88_DISABLE_LOCK,
			P88_ENABLE_FEED,
			P88_DISABLE_FEED,
			P88_MODEL=15,
			P88_SW_VERSION,
			P88_ENABLE_MSCREAD,
			P88_DISABLE_MSCREAD,
			P88_READMSCBUFF=20,
			P88_ENABLE_MSRBUFF,
			P88_DISABLE_MSRBUFF,
			P88_CHECKCARDPOS,
			P88_CLEARMSCBUFF,
			P88_NO_SUCH_THING=255
		}
		private enum P88Responses : byte
		{
			P88_MAG_DATA=20,
			P88_SYNTAX=32,
			P88_PARITY,
			P88_INVALID,
			P88_OK=48,
			P88_ICC_COMMS=64,
			P88_ICC_POWER,
			P88_ICC_MISSING,
			P88_ICC_ABORT,
			P88_ICC_PROTOCOL,
			P88_ICC_INCOMPATIBLE,
			P88_MEMORY,
			P88_OTHER_ERROR,
			P88_PROTOCOL=73
		}
		// results of LocalPoll
		private const int POLL_NONE = 0;
		private const int POLL_STARTED = 1;
		private const int POLL_DONE = 2;
		private byte[] ATR;
		private byte[] badATR;
		private bool magDataReceived;
		private byte[] lastAPDU;
		private P88Commands lastCommand;

		// Constructor.
		public CP88()
		{
            int i;

			// open required port
			string port = FormMain.mGenSetAccess.GetConfigString("GENERAL", "P88Port", "COM1");

            if ( port.Length == 0 )
            {
                port = "COM1";
            }
			
			if ( !port.StartsWith("COM") )
			{
				i = 0;

				// A non-"COM" name is reduced to its first digit from 1 to 9. "PORT12" becomes
				// "COM1", and a name with no such digit falls back to "COM1".
				for ( ; i < port.Length && (port[i] < '1' || port[i] > '9') ; i++ ) ;
				
				if ( i >= port.Length )
					port = "COM1";
				else
					port = "COM" + port.Substring(i,1);
			}

			// were there any ports at all?
			string[] theseports = SerialPort.GetPortNames();

			rdrType = SupportedReaders.P88;
			
			for ( i = 0 ; i < theseports.Length && port != theseports[i] ; i++ ) ;

			// The COM1..COM9 search runs only when the configured port is missing and at least
			// one port exists.
			if ( i == theseports.Length && i > 0 )
			{
				// we were not able to find the configured port, then try COM1 to COM9
				int j = -1;
				i = 1;

				do
				{
					// Probes COM1 through COM9 in order and takes the first one that exists. If
					// none match, i is left at 10.
					port = "COM" + i.ToString();

					for ( int k = 0 ; k < theseports.Length ; k++ )
					{
						if ( theseports[k] == port )
						{
							j = k;
							break;
						}
					}

					i++;
				}
				while ( i < 10 && j < 0);

				if ( j >= 0 )
				{
					i = j;
				}
			}

			if ( i < theseports.Length )
			{
				// all ok, open port
				sio = new SerialPort(theseports[i]
				                     , 9600
				                     , Parity.Even
				                     , 8
				                     , StopBits.One
				                    );

				try
				{
					sio.Open();
				}
				catch ( System.Exception )
				{
					sio = null;
				}

				if ( sio != null )
				{
					sio.Handshake = Handshake.None;
					sio.RtsEnable = true;
					sio.ReadTimeout = 100;
					// The dongle is created with a fixed seed here, and Initialise later rekeys it
					// from the reader's challenge.
					enigma = new CP88Dongle(1234);
				}
			}
			else
			{
				sio = null;
			}
            
			msgBuffer = new byte[1024];

			latestMagData = String.Empty;
			cardPresent = false;
			cardEntering = false;
			msgLength=0;
			// A message header is 5 bytes, so the first read of any message waits for that many.
			expecting=5;
			magDataReceived = false;
			badATR = new byte[4];
			// An all-0xff ATR marks "no card powered". DeactivateCard restores it, and
			// ActivateCard returns it if no reset response arrives.
			badATR[0] = badATR[1] = badATR[2] = badATR[3] = 0xff;
			ATR = badATR;
			lastCommand = P88Commands.P88_NO_SUCH_THING;
			lastAPDU = new byte[5];
			cardResponse = null;

			SetActive(false);
		}
		
		// sends messages to the P88, and collects a response...
		private bool SendCommand(P88Commands command, byte[] data, int length, int timeout, bool wait)
		{
			int n, total;
			
			// how much data is there?
			if ( data != null && length > 0 )
			{
				n = length;
				
				if ( data.Length < n )
					n = data.Length;
			}
			else
				n = 0;
			
			total = n + 5;	// data plus header plus checksum
			
			int i;
			// Frame layout: '~', command byte, 16-bit big-endian data length, data, then one XOR
			// checksum byte. With no data the frame is 5 bytes, so a command with 3 data bytes is
			// 8 bytes long.
			byte[] msg = new byte[total];

			msg[0] = (byte) '~';
			msg[1] = (byte) command;
			msg[2] = (byte) (n >> 8);
			msg[3] = (byte) (n & 0xff);
			
			for ( i = 0 ; i < n ; i++ )
				msg[i+4] = data[i];
			
			// calculate the checksum
			byte checksum;

			checksum = msg[0];

			// The checksum is the XOR of every byte before it, the '~' start byte included.
			for ( i = 1 ; i < total-1 ; i++ )
				checksum ^= msg[i];
			
			msg[total-1] = checksum;
			
			// and send the message going
			if ( sio != null )
			{
				sio.Write(msg, 0, total);
			}

			lastCommand = command;

			// wait for response
			if ( wait )
			{
				WaitForResponse(timeout);
			}
			
			return true;
		}
		
		// deal with reading in data from the peripheral
		private int LocalPoll()
		{
			int i, sourceIndex, targetIndex;

			if ( sio == null )
			{
				return POLL_NONE;
			}

			int result = POLL_NONE;
			
			int availableChars = sio.BytesToRead;

			if ( availableChars >= expecting )
			{
				for ( i = 0 ; i < expecting ; i++ )
				{
					// Every received byte passes through the dongle cipher, so the header can only
					// be read correctly once SetKey has been given the handshake key.
					msgBuffer[msgLength++] = enigma.DecryptByte( (byte) sio.ReadByte() );
				}

				// The length comes from the decrypted header bytes 2 and 3, big-endian. Bytes 0x01
				// and 0x04 give 260 data bytes, so 265 bytes make up the whole message.
				availableChars = msgBuffer[3] + (msgBuffer[2]<<8);

				if ( availableChars + 5 > msgBuffer.Length )
				{
					// the announced length does not fit the receive buffer,
					// drop this message and start again with a new header
					sio.DiscardInBuffer();
					msgLength = 0;
					expecting = 5;
					return result;
				}

				// The first pass reads only the 5 header bytes. The next pass waits until
				// BytesToRead covers the rest of the message, so a message is never consumed
				// half-read.
				expecting = availableChars + 5 - msgLength;
				
				if ( expecting == 0 )
				{
					// we have processed it all, so process the result
					if ( EvalMessage() )
					{
					    result = POLL_DONE;
					}
					
					// we finished a message, and there may be more data coming back
					// so we need to shift what is left down to the start
					sourceIndex = 0;
					// The complete message always ends at its length plus 5. The copy loop here
					// only does work when msgLength has gone past that point.
					targetIndex = availableChars + 5;		// the first unwanted character
					
					while ( targetIndex < msgLength )
						msgBuffer[sourceIndex++] = msgBuffer[targetIndex++];
					
					// finally, how many characters do we expect to receive now?
					msgLength = 0;
					expecting = 5;
				}
			}
			
			return result;
		}
		
		private int WaitForResponse(int millisecs)
		{
			int endingime;
			int result = POLL_NONE;
			
			if ( millisecs > 0 )
			{
				// wait for specific amount of time
				endingime = Environment.TickCount + millisecs;
				
				do
				{
					result = LocalPoll();
					
					if ( result >= POLL_DONE )
						break;
				} while ( Environment.TickCount <= endingime );
			}
			else
			{
				// we are waiting for a response from the card, but reading the ATR may
				// take 2s...
				// if the parameter is not positive, wait 0.5 s only for the first character
				endingime = Environment.TickCount + 500;
				
				do
				{
					result = LocalPoll();
				}
				while ( result == POLL_NONE && Environment.TickCount <= endingime );
				
				// if the param is negative, and the first character was read, continue with the default timeout
				if ( millisecs < 0 && result == POLL_STARTED )
				{
					endingime = Environment.TickCount + 2000;
					do
					{
						result = LocalPoll();
					}
					while ( result == POLL_NONE && Environment.TickCount <= endingime );
				}
			}
			
			return result;
		}

        /// <summary>
        /// Reset the reader
        /// </summary>
        /// <param name="info">unused</param>
        /// <returns>true for success</returns>
		public override bool Initialise(string info)
		{
			int i;
			byte[] enigmaChallenge = new byte[32];
			int key;

			if ( sio == null )
			{
				// just quit straight away, P88 isn't here
				return false;
			}

			// Send the dongle challenge, and read the response
			sio.RtsEnable = false;
			System.Threading.Thread.Sleep(200);
			sio.DiscardInBuffer();
			sio.DiscardOutBuffer();
			sio.RtsEnable = true;
			
			try
			{
				for ( i = 0 ; i < 10 ; i++ )
				{
					enigmaChallenge[i] = (byte) sio.ReadByte();
				}
			}
			catch ( System.Exception )
			{
				// If the challenge does not arrive within the 100 ms read timeout per byte, the
				// port is released and the user is asked for another port name.
				sio.Close();
				sio.Dispose();
				sio = null;
				Properties();
				return false;
			}

			// the challenge is straightforward
			i = 3;
			// The key is bytes 3 to 5 of the challenge, little-endian. Bytes 0x11, 0x22, 0x33 give
			// key 0x332211.
			key = enigmaChallenge[i] + ( enigmaChallenge[ i + 1 ] << 8 )
						  + ( enigmaChallenge[ i + 2 ] << 16 );

			enigma.SetKey(key);

			// default message format is encrypted
			m_bDongle = true;
			
			// These commands run one after another, each waiting for its reply. The version reply
			// fills the version field that GetReaderInfo shows.
			SendCommand(P88Commands.P88_ENABLE_MSCREAD, null, 0, 200, true);
			SendCommand(P88Commands.P88_DISABLE_MSRBUFF, null, 0, 200, true);
			SendCommand(P88Commands.P88_ENABLE_LOCK, null, 0, 200, true);
			SendCommand(P88Commands.P88_SW_VERSION, null, 0, 500, true);
			
			if ( promptImages == null )
			{
				// if not specified, use standard images
				DefineImageList("ccxac");
			}

			SetActive(true);

			return true;
		}

        /// <summary>
        /// Service routine for the P88 reader
        /// This method polls the device. result will be true if
        /// a complete message was handled since the last call.
        /// </summary>
        /// <returns>true if reader event has occurred</returns>
		public override bool Poll()
		{
			// Poll reports true only for a completed message that EvalMessage accepted. Magnetic
			// data, for example, does not count.
			return GetActive() && LocalPoll() > POLL_STARTED;
		}
		
        /// <summary>
        /// Interpret a message that has been received from the reader.
        /// Act on it to sustain the reader's operation
        /// </summary>
        /// <returns>true to break out of the polling loop</returns>
		private bool EvalMessage()
		{
			// A reply that is neither OK nor magnetic data still ends the wait, so the waiting
			// command gives up without retrying.
			bool result = true;		// we always break out of the receive loop if a command succeeds
            P88Responses response;
			
			// we have a message in the receive buffer
			// start by checking the header is correct (shouldn't have happened)
			if ( msgBuffer[0] != '~')
			{
				// A decrypted start byte other than '~' means the key is out of step. Such a
				// message is dropped without ending the wait.
				m_bDongle = false;
				return false;
			}
			
            response = (P88Responses) msgBuffer[1];
 
			if ( response == P88Responses.P88_MAG_DATA)
			{
				InterpretMagData();
				// Unsolicited swipe data does not end a wait for a command reply.
				result = false;
			}
			else if (response == P88Responses.P88_OK)
			{
				// depending on what we sent, it might be necessary to prompt for more
				// data from the P88
				result = LastCommandResponse();
			}
			
			return result;
		}

        /// <summary>
        /// The command was accepted ok, but the terminal wants to do something about it
        /// </summary>
        /// <returns>true to break out of the polling loop</returns>
		private bool LastCommandResponse()
		{
			bool result = true;
			int n, index;
			
			switch ( lastCommand )
			{
                // not doing anything clever for these
            case P88Commands.P88_INSERT:
            case P88Commands.P88_DEACTIVATE:
                break;

            case P88Commands.P88_RESET_ICC:
                // use the last ATR
                n = msgBuffer[3];
                ATR = new byte[n];
                
                for ( index = 0 ; index < n ; index++ )
                {
                    ATR[index] = msgBuffer[index+4];
                }
                break;
				
            case P88Commands.P88_ASYNC:
                result = HandleTProtocol();
                break;
				
            case P88Commands.P88_SW_VERSION:
                version = msgBuffer[4] + "." + msgBuffer[5];
                break;
				
            case P88Commands.P88_CHECKCARDPOS:
                // Only the low 2 bits of the second data byte are used. A value of 1 reports a
                // card as present only if no insertion is in progress.
                switch ( msgBuffer[5] & 0x03 )
                {
                    case 0:
                        cardEntering = true;
                        cardPresent = false;
                    break;
                    
                    case 1:
                        cardPresent = !cardEntering;
                    break;
                    
                    case 2:
                    case 3:
                        cardEntering = false;
                        cardPresent = true;
                    break;
                }
                break;
				
            case P88Commands.P88_READMSCBUFF:
                InterpretMagData();
                break;
			}
			
			return result;
		}

        /// <summary>
        /// Result of sending a command with T protocol data
        /// </summary>
        /// <returns>true to break from the polling loop</returns>
		private bool HandleTProtocol()
		{
			int tdatasize = msgBuffer[3] + (msgBuffer[2]<<8);
			byte[] tdata = new byte[tdatasize];
			int i;
			
			for ( i = 0 ; i < tdatasize ; i++ )
				tdata[i] = msgBuffer[i+4];
			
			if ( tdatasize < 2 )
			{
				// no status word in the response
				return true;
			}

			byte[] sw = new byte[2];

			sw[0] = tdata[tdatasize-2];
			sw[1] = tdata[tdatasize-1];

			bool result = false;

			// The status byte is compared against the characters 'l' (0x6C) and 'a' (0x61). For
			// 0x6C the last APDU is resent with Le set to SW2. For 0x61 a GET RESPONSE is sent for
			// SW2 bytes. In both cases result stays false, so the wait continues until the
			// follow-up reply arrives.
			if ( sw[0] == 'l' )		/* CLA: Error in P3, re-issue  */
			{
				// This changes lastAPDU in place, and lastAPDU holds a copy of the array passed
				// to APDU.
				lastAPDU[4] = sw[1];
				// The follow-up commands are sent without waiting because the caller is already
				// inside WaitForResponse and keeps polling.
				SendCommand(P88Commands.P88_ASYNC, lastAPDU, 5, 0, false );
			}
			else if ( sw[0] == 'a' )	/* INS: Get the response */
			{
				lastAPDU[0] = 0x00;
				lastAPDU[1] = 0xc0;
				lastAPDU[2] = 0x00;
				lastAPDU[3] = 0x00;
				lastAPDU[4] = sw[1];
				SendCommand(P88Commands.P88_ASYNC, lastAPDU, 5, 0, false );
			}
			else
			{
				cardResponse = tdata;
				result = true;
			}
			
			return result;
		}
		
		// interpret data from the reader
		private void InterpretMagData()
		{
            int n, track, n1, bits;
            // msgBuffer[4]: the low 3 bits flag the tracks that were read,
            // the high nibble flags the tracks with errors
            int inPacket = 5;

			latestMagData = String.Empty;

			// Tracks are walked 1 to 3 using bit masks 1, 2 and 4. Each present, error-free track
			// is a length byte followed by that many characters. Every track ends with '@'.
			bits = msgBuffer[4] & 0x07;
            track = msgBuffer[4] >> 4;

            n1 = 1;

            for ( n = 0 ; n < 3 ; n++ )
            {
                if ( (bits & n1) != 0 )
                {
                    if ( (track & n1) != 0 )
                    {
                        // track error
                        latestMagData += "Error@";
                    }
                    else
                    {
                        int bufferSize = msgBuffer[inPacket++] & 0xff;

                        if ( bufferSize > 0 )
                        {
                            for ( int i = 0 ; i < bufferSize ; i++ )
                            {
                                latestMagData += (char) msgBuffer[inPacket++];
                            }
                        }
                        else
                        {
                            latestMagData += "No Data";
                        }

                        latestMagData += '@';
                    }
                }
                else
                    latestMagData += "Blank@";

                n1 <<= 1;
            }

			magDataReceived = true;
		}

		public override string GetMagStripeData()
		{
			if ( magDataReceived )
			{
				magDataReceived = false;
				return latestMagData;
			}

			// With no unread swipe, three blank tracks are reported. Reading the data clears the
			// flag, so each swipe is returned only once.
			return "Blank@Blank@Blank";
		}
		
		public override ReaderCaps GetReaderCaps()
		{
			return (ReaderCaps) 8227;
		}

		public override byte[] ActivateCard()
		{
			// Resetting a card can take up to 2 s, so the timeout here is longer than for plain
			// reader commands.
			SendCommand(P88Commands.P88_RESET_ICC, null, 0, 2000, true);
			
			FormMain.engineeringLog.CardATR(ATR);
			
			return ATR;
		}

		public override void DeactivateCard()
		{
			// A timeout of 0 waits only 500 ms, for the first message.
			SendCommand(P88Commands.P88_DEACTIVATE, null, 0, 0, true);
			ATR = badATR;
		}

		/* Returns a string containing reader type and firmware info */
		public override string GetReaderInfo()
		{
			return "XAC P88\r\nVersion " + version + "\r\nPort " + (sio != null ? sio.PortName : String.Empty);
		}

		public override byte[] APDU(byte[] apdu)
		{
			// poll to eliminate any previous junk
			Poll();
			
			cardResponse = null;
			FormMain.engineeringLog.CardSend(apdu);
			// A copy is kept so that a status 0x6C or 0x61 reply can rebuild and resend
			// the command.
			lastAPDU = new byte[Math.Max(apdu.Length, 5)];
			Array.Copy(apdu, lastAPDU, apdu.Length);
			
			// only completes when the async response arrives
			SendCommand(P88Commands.P88_ASYNC, apdu, apdu.Length, 3000, true);

			if ( cardResponse != null )
				FormMain.engineeringLog.CardReceive(cardResponse);
			
			return cardResponse;
		}

		public override string SpecialCommand(string command)
		{
			string[] pieces = command.Split(new char[] {' ', '\t', '\n'}, StringSplitOptions.RemoveEmptyEntries);
			byte[] param;

			// Tokens are checked in order, so when several colour words are given, the last one
			// matching wins. Only the first parameter byte is sent.
			if ( pieces[0] == "L" )		// LED command
			{
				param = new byte[3];
				
				for ( int i = 1 ; i < pieces.Length ; i++ )
				{
					if ( pieces[i].IndexOf("Green", StringComparison.CurrentCultureIgnoreCase) >= 0 )
						param[0] = 1;

					if ( pieces[i].IndexOf("Red", StringComparison.CurrentCultureIgnoreCase) >= 0 )
						param[0] = 5;

					if ( pieces[i].IndexOf("Off", StringComparison.CurrentCultureIgnoreCase) >= 0 )
						param[0] = 0;
				}

				SendCommand(P88Commands.P88_LED, param, 1, 200, true );
			}
			
			return String.Empty;
		}

		public override void Eject()
		{
			SendCommand(P88Commands.P88_RELEASE, null, 0, 400, true);
		}

		public override ReaderStatus GetReaderStatus()
		{
			// Pending messages are drained first so that an old reply cannot be taken as the
			// position report.
			Poll();

			SendCommand(P88Commands.P88_CHECKCARDPOS, null, 0, 1000, true);
			
			ReaderStatus result = ReaderStatus.RS_NoCard;
			
			if ( cardPresent )
				result |= ReaderStatus.RS_CardPresent;
			
			if ( magDataReceived )
				result |= ReaderStatus.RS_MagDataAvailable;
			
			return result;
		}

		public override DialogResult Properties()
		{
			FormTextEntry mForm = new FormTextEntry(FormMain.lang.GetMessage(150),"XAC P88");

			// prompt user
			if ( mForm.ShowDialog() == DialogResult.OK )
				FormMain.mGenSetAccess.SetConfigString("GENERAL",
				                                   "P88Port",
				                                   mForm.GetText(),
				                               	   true);
			return DialogResult.Cancel;
		}
    }
}
