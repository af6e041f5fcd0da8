/*
 * Drives a USB reader that handles chip cards and magnetic stripes through four native driver
 * calls, opening the port in the constructor and closing it in Close. Every command goes out
 * through SendCommand, which writes the bytes and then polls through WaitForResponse and
 * LocalPoll. Each received message is parsed by EvalMessage, which switches on its first byte and
 * updates shared fields such as serial, version, ATR, cardResponse, cardInserted and the stripe
 * text. Public methods learn results by reading those fields after SendCommand returns. Initialise
 * asks for the serial before the asset tag because the asset-tag check derives its expected bytes
 * from that serial.
 */
using System;
using System.Runtime.InteropServices;

namespace CPTester
{


    public class CP89 : CCardReader
    {
        private const string DRIVERDLL = "VenusDrv.dll";

        private IntPtr usbHandle;
        /// <summary>
        /// Set by EvalMessage from an exchange reply; APDU sets it to null before sending, so null
        /// afterwards means no reply was parsed.
        /// </summary>
        private byte[] cardResponse;
        /// <summary>
        /// Used only by MakeDongle, which sets its key from the serial before each use.
        /// </summary>
        private CP88Dongle enigma;
        private string serial;
        private string version;
        private string latestMagData;
        private bool cardInserted;
        private bool classBMode;
        private bool cardPowered;
        /// <summary>
        /// Holds the last message read by LocalPoll; msgLength of 0 means nothing is waiting, and
        /// EvalMessage resets it to 0 once the message is handled.
        /// </summary>
        private byte[] msgBuffer;
        private int msgLength;
        private byte[] ATR;
        /// <summary>
        /// Four 0xFF bytes, reported as the ATR whenever the card is unpowered or its reset failed.
        /// </summary>
        private byte[] badATR;
        /// <summary>
        /// Set by InterpretMagData and cleared by GetMagStripeData, so each swipe is handed out
        /// once.
        /// </summary>
        private bool magDataReceived;

        [DllImport(DRIVERDLL, EntryPoint = "IfdOpen", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr IfdOpen(string portName);

        [DllImport(DRIVERDLL, EntryPoint = "IfdClose", CallingConvention = CallingConvention.StdCall)]
        private static extern bool IfdClose(IntPtr hIfd);

        [DllImport(DRIVERDLL, EntryPoint = "IfdWrite", CallingConvention = CallingConvention.StdCall)]
        private static extern bool IfdWrite(IntPtr hIfd, IntPtr lpBuffer, int dwBytesToWrite);

        [DllImport(DRIVERDLL, EntryPoint = "IfdRead", CallingConvention = CallingConvention.StdCall)]
        private static extern bool IfdRead(IntPtr hIfd, int dwTimeOut, IntPtr lpBuffer, int dwBytesToRead, IntPtr lpBytesRead);

        public CP89()
        {
            msgBuffer = new byte[1024];
            enigma = new CP88Dongle(1234);
            serial = String.Empty;
            latestMagData = String.Empty;
            rdrType = CCardReader.SupportedReaders.P89;
            cardInserted = false;
            classBMode = false;
            cardPowered = false;
            msgLength = 0;
            magDataReceived = false;
            // The handle is not checked here; ReaderConnected later treats a zero handle as no
            // reader.
            usbHandle = IfdOpen("USB");
            badATR = new byte[4];
            badATR[0] = badATR[1] = badATR[2] = badATR[3] = 0xFF;
            // Until a successful reset and ATR read, callers see the all-0xFF value.
            ATR = badATR;
        }

        /// <summary>
        /// Runs a fixed command sequence and stops sending at the first failed step; the image list
        /// and SetActive are still handled whatever the outcome.
        /// </summary>
        public override bool Initialise(string info)
        {
            byte[] shortCmd = new byte[1];
            byte[] longCmd = new byte[2];

            longCmd[0] = (byte)P89Commands.IFDCMD_MSR_ENABLE;
            longCmd[1] = 1;
            // A timeout of 0 makes SendCommand succeed on any successful read, even one that
            // returns no bytes.
            bool ok = SendCommand(longCmd, 0);
            if (ok)
            {
                longCmd[0] = (byte)P89Commands.IFDCMD_CARD_LOCK_ENABLE;
                // Reuses the second byte, still 1, from the stripe-enable command.
                ok = SendCommand(longCmd, 0);
            }
            if (ok)
            {
                shortCmd[0] = (byte)P89Commands.IFDCMD_GET_SERIAL_NUM;
                // Waits up to 2000 ms for the reply that EvalMessage stores in serial, which
                // MakeDongle needs for the next step.
                ok = SendCommand(shortCmd, 2000);
            }
            if (ok)
            {
                longCmd[0] = (byte)P89Commands.IFDCMD_ASSET_TAG_ACCESS;
                longCmd[1] = 0;
                // EvalMessage compares this reply with the MakeDongle bytes and sets m_bDongle.
                ok = SendCommand(longCmd, 500);
            }
            if (ok)
            {
                shortCmd[0] = (byte)P89Commands.IFDCMD_GET_VERSION;
                ok = SendCommand(shortCmd, 500);
            }
            if (promptImages == null)
            {
                DefineImageList("ccxac");
            }
            SetActive(ok);
            return ok;
        }

        /// <summary>
        /// The write call's own return value is not used; success depends only on the status from
        /// WaitForResponse. With a positive timeout that status must be 2 (a message was read and
        /// evaluated). With 0 or a negative timeout, 1 or more is enough (any successful read).
        /// </summary>
        private bool SendCommand(byte[] data, int timeout)
        {
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);
            IfdWrite(usbHandle, buffer, data.Length);
            Marshal.FreeHGlobal(buffer);
            return WaitForResponse(timeout) > (timeout > 0 ? 1 : 0);
        }

        // 0 = read failed, 1 = nothing received, 2 = message received and evaluated
        private unsafe int LocalPoll()
        {
            int result = 0;
            bool readOk;
            IntPtr buffer = Marshal.AllocHGlobal(300);
            int bytesRead = 0;

            // One read with a 10 ms wait into a 300-byte unmanaged buffer; bytesRead is a stack
            // local whose address the driver fills, which is why the method is unsafe.
            readOk = IfdRead(usbHandle, 10, buffer, 300, (IntPtr)(&bytesRead));
            if (readOk && bytesRead > 0)
            {
                // Clamps the copy to msgBuffer's 1024 bytes.
                if (bytesRead > msgBuffer.Length)
                {
                    bytesRead = msgBuffer.Length;
                }
                Marshal.Copy(buffer, msgBuffer, 0, bytesRead);
                msgLength = bytesRead;
            }
            Marshal.FreeHGlobal(buffer);
            if (readOk)
            {
                // msgLength can be nonzero here after a read that returned no bytes only if an
                // earlier message was left unevaluated, since EvalMessage zeroes it.
                if (msgLength > 0)
                {
                    EvalMessage();
                    result = 2;
                }
                else
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when this call read a message and passed it to EvalMessage.
        /// </summary>
        public override bool Poll()
        {
            return LocalPoll() > 1;
        }

        /// <summary>
        /// Byte 0 selects the reply type. Unknown types are ignored but still consumed, because
        /// msgLength is zeroed at the end.
        /// </summary>
        private bool EvalMessage()
        {
            int n;
            int len;

            if (msgLength == 0)
            {
                return false;
            }
            switch ((P89Commands)msgBuffer[0])
            {
                case P89Commands.IFDCMD_GET_VERSION:
                    // Each byte is split into two nibbles. For example, bytes 0x12, 0x34, 0x01,
                    // 0x02 give "1.2 - 3.4 - 258", the last part being the big-endian 16-bit value
                    // of bytes 3 and 4.
                    version = ((msgBuffer[1] >> 4) & 0x0F).ToString();
                    version = version + "." + (msgBuffer[1] & 0x0F).ToString();
                    version = version + " - " + ((msgBuffer[2] >> 4) & 0x0F).ToString();
                    version = version + "." + (msgBuffer[2] & 0x0F).ToString();
                    version = version + " - " + (((msgBuffer[3] & 0xFF) << 8) + (msgBuffer[4] & 0xFF)).ToString();
                    break;

                case P89Commands.IFDCMD_GET_SERIAL_NUM:
                    serial = String.Empty;
                    // The serial is the six bytes at offsets 11 to 16, each taken as one
                    // character.
                    for (n = 0; n < 6; n++)
                    {
                        serial += (char)msgBuffer[n + 11];
                    }
                    break;

                case P89Commands.IFDCMD_ASSET_TAG_ACCESS:
                    byte[] expected = MakeDongle();
                    // The tag matches only if all eight bytes from offset 1 equal the expected
                    // bytes; the first difference clears the flag.
                    m_bDongle = true;
                    for (n = 0; n < 8; n++)
                    {
                        if (expected[n] != msgBuffer[n + 1])
                        {
                            m_bDongle = false;
                            break;
                        }
                    }
                    break;

                case P89Commands.IFDCMD_CARD_POSITION:
                    // Only a position byte of 2 counts as inserted.
                    cardInserted = msgBuffer[1] == 2;
                    break;

                case P89Commands.IFDCMD_ICC_RESET:
                    // Any nonzero status byte is a failed reset, so the ATR falls back to badATR.
                    if (msgBuffer[1] != 0)
                    {
                        ATR = badATR;
                        cardPowered = false;
                    }
                    else
                    {
                        cardPowered = true;
                    }
                    break;

                case P89Commands.IFDCMD_ICC_READ_ATR:
                    // The length byte at offset 2 is capped at the bytes actually received after
                    // the 3-byte header. For example, msgLength 10 with a length byte of 20 copies
                    // 7 bytes.
                    len = Math.Min(msgBuffer[2], Math.Max(0, msgLength - 3));
                    ATR = new byte[len];
                    for (n = 0; n < len; n++)
                    {
                        ATR[n] = msgBuffer[n + 3];
                    }
                    break;

                case P89Commands.IFDRSP_ICC_ASYNC_EXCHANGE:
                    // The length is big-endian in bytes 1 and 2 and is capped the same way as the
                    // ATR length.
                    len = (msgBuffer[1] << 8) + (msgBuffer[2] & 0xFF);
                    len = Math.Min(len, Math.Max(0, msgLength - 3));
                    cardResponse = new byte[len];
                    for (n = 0; n < len; n++)
                    {
                        cardResponse[n] = msgBuffer[n + 3];
                    }
                    break;

                case P89Commands.IFDRSP_MSC_CARD_AUTO_REPORT:
                    // A nonzero byte 1 marks a card as present; the track data follows from byte
                    // 2.
                    cardInserted = msgBuffer[1] != 0;
                    InterpretMagData();
                    break;

                default:
                    break;
            }
            msgLength = 0;
            return true;
        }

        /// <summary>
        /// Builds eight plain bytes: the complement of serial[4], the six serial characters, then
        /// the complement of serial[5]. Each byte is passed through enigma.DecryptByte. The key
        /// packs serial characters 3 to 5 into 24 bits; for example, "1", "2", "3" give 0x313233.
        /// The serial must already hold at least six characters.
        /// </summary>
        private byte[] MakeDongle()
        {
            byte[] plain = new byte[8];
            byte[] result = new byte[8];
            int key;
            int n;

            plain[0] = (byte)~(byte)serial[4];
            for (n = 0; n < 6; n++)
            {
                plain[n + 1] = (byte)serial[n];
            }
            plain[7] = (byte)~(byte)serial[5];
            key = (serial[3] << 16) + (serial[4] << 8) + serial[5];
            enigma.SetKey(key);
            for (n = 0; n < 8; n++)
            {
                result[n] = enigma.DecryptByte(plain[n]);
            }
            return result;
        }

        /// <summary>
        /// A positive wait polls until a message is evaluated or the time runs out. A zero wait
        /// polls for up to 500 ms until any read succeeds. A negative wait does the same 500 ms
        /// phase and then, if that read was empty, polls up to 2000 ms more for a message. The
        /// return value is the last LocalPoll status.
        /// </summary>
        private int WaitForResponse(int millisecs)
        {
            int endTime;
            int status = 0;

            if (millisecs > 0)
            {
                endTime = Environment.TickCount + millisecs;
                do
                {
                    if (Environment.TickCount > endTime)
                    {
                        break;
                    }
                    status = LocalPoll();
                } while (status < 2);
            }
            else
            {
                endTime = Environment.TickCount + 500;
                do
                {
                    if (Environment.TickCount > endTime)
                    {
                        break;
                    }
                    status = LocalPoll();
                } while (status == 0);
                // If the first phase ended with status 0, reads kept failing, so the longer wait
                // is skipped.
                if (millisecs < 0 && status == 1)
                {
                    endTime = Environment.TickCount + 2000;
                    do
                    {
                        if (Environment.TickCount > endTime)
                        {
                            break;
                        }
                        status = LocalPoll();
                    } while (status < 2);
                }
            }
            return status;
        }

        public override CCardReader.ReaderStatus GetReaderStatus()
        {
            // Evaluates any pending message, such as a stripe auto-report, before asking for the
            // card position, so magDataReceived is current.
            Poll();
            byte[] cmd = new byte[1];
            cmd[0] = (byte)P89Commands.IFDCMD_CARD_POSITION;
            SendCommand(cmd, 1000);
            CCardReader.ReaderStatus status = CCardReader.ReaderStatus.RS_NoCard;
            if (cardInserted)
            {
                // Flags are ORed onto RS_NoCard from the fields that EvalMessage just updated.
                status |= CCardReader.ReaderStatus.RS_CardPresent;
            }
            if (magDataReceived)
            {
                status |= CCardReader.ReaderStatus.RS_MagDataAvailable;
            }
            return status;
        }

        public override void Eject()
        {
            byte[] cmd = new byte[1];
            cmd[0] = (byte)P89Commands.IFDCMD_CARD_LOCK_RELEASE;
            // The lock release is sent without waiting for a reply.
            SendCommand(cmd, 0);
        }

        public override string GetReaderInfo()
        {
            return "XAC P89\r\nVersion " + version + "\r\nSerial No. " + serial;
        }

        public override string GetDongleNumber()
        {
            // The serial doubles as the dongle number only when the asset-tag bytes matched.
            if (!m_bDongle)
            {
                return "";
            }
            return serial;
        }

        /// <summary>
        /// The frame is the command byte, a big-endian 16-bit length, then the APDU. For example, a
        /// 5-byte APDU gives an 8-byte frame whose bytes 1 and 2 are 0x00 and 0x05.
        /// </summary>
        public override byte[] APDU(byte[] apdu)
        {
            int n;
            byte[] cmd;
            int len = apdu.Length;

            // Pending messages are evaluated first, so an earlier reply cannot be taken as this
            // APDU's answer once cardResponse is cleared.
            Poll();
            cmd = new byte[len + 3];
            cmd[0] = (byte)P89Commands.IFDCMD_ICC_ASYNC_EXCHANGE;
            cmd[1] = (byte)((len >> 8) & 0xFF);
            cmd[2] = (byte)(len & 0xFF);
            for (n = 0; n < len; n++)
            {
                cmd[n + 3] = apdu[n];
            }
            cardResponse = null;
            FormMain.engineeringLog.CardSend(apdu);
            // The negative timeout allows up to about 2.5 s for the reply, which EvalMessage
            // stores in cardResponse; if none arrives, null is returned.
            SendCommand(cmd, -1);
            if (cardResponse != null)
            {
                FormMain.engineeringLog.CardReceive(cardResponse);
            }
            return cardResponse;
        }

        /// <summary>
        /// The first word picks the action. For "L", the LED bytes default to 2,0 and each later
        /// word can override them by a case-insensitive substring; the last matching word wins, and
        /// within one word "Off" is checked last. For example, "L green" sends 1,4. "V" only sets
        /// the mode that ActivateCard uses.
        /// </summary>
        public override string SpecialCommand(string command)
        {
            byte[] cmd;
            string[] words = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (words[0] == "L")
            {
                cmd = new byte[3];
                cmd[0] = (byte)P89Commands.IFDCMD_LED_SET;
                cmd[1] = 2;
                cmd[2] = 0;
                for (int n = 1; n < words.Length; n++)
                {
                    if (words[n].IndexOf("Green", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        cmd[1] = 1;
                        cmd[2] = 4;
                    }
                    if (words[n].IndexOf("Red", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        cmd[1] = 0;
                        cmd[2] = 4;
                    }
                    if (words[n].IndexOf("Off", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        cmd[1] = 0;
                        cmd[2] = 0;
                    }
                }
                SendCommand(cmd, 0);
            }
            if (words[0] == "V")
            {
                // Class B mode is on only when a second word exists and contains "3".
                classBMode = words.Length > 1 && words[1].IndexOf("3") >= 0;
            }
            return String.Empty;
        }

        public override CCardReader.ReaderCaps GetReaderCaps()
        {
            return CCardReader.ReaderCaps.RC_ICC | CCardReader.ReaderCaps.RC_MagStripe
                | CCardReader.ReaderCaps.RC_Eject | CCardReader.ReaderCaps.RC_ClassB
                | CCardReader.ReaderCaps.RC_Led | CCardReader.ReaderCaps.RC_Dongle;
        }

        public override byte[] ActivateCard()
        {
            byte[] cmd = new byte[2];
            cmd[0] = (byte)P89Commands.IFDCMD_ICC_RESET;
            // The mode set by SpecialCommand "V" travels in the reset command's second byte.
            cmd[1] = (byte)(classBMode ? 1 : 0);
            SendCommand(cmd, 2000);
            // The ATR is read only if EvalMessage marked the reset as successful; otherwise badATR
            // is returned.
            if (cardPowered)
            {
                cmd = new byte[1];
                cmd[0] = (byte)P89Commands.IFDCMD_ICC_READ_ATR;
                SendCommand(cmd, 2000);
                FormMain.engineeringLog.CardATR(ATR);
            }
            return ATR;
        }

        public override void DeactivateCard()
        {
            byte[] cmd = new byte[1];
            cmd[0] = (byte)P89Commands.IFDCMD_ICC_POWER_OFF;
            // Local state is reset whether or not the reader replies.
            SendCommand(cmd, 0);
            cardPowered = false;
            ATR = badATR;
        }

        /// <summary>
        /// Byte 2 carries error bits in its high nibble and present bits in its low three bits; a
        /// track with an error also counts as present. Tracks 1 to 3 are then read in order, each
        /// ending in "@". For example, 0x13 gives "Error@", then the data of track 2, then
        /// "Blank@". Tracks with an error consume no length byte.
        /// </summary>
        private void InterpretMagData()
        {
            int track;
            int len;
            ushort errorBits;
            ushort presentBits;
            ushort mask;
            int pos = 2;

            latestMagData = String.Empty;
            errorBits = (ushort)(msgBuffer[pos] >> 4);
            presentBits = (ushort)((msgBuffer[pos] & 7) | errorBits);
            pos++;
            mask = 1;
            for (track = 0; track < 3; track++)
            {
                if ((presentBits & mask) != 0)
                {
                    if ((errorBits & mask) != 0)
                    {
                        latestMagData += "Error@";
                    }
                    else
                    {
                        // If no bytes remain for the length byte, the track is reported as "No
                        // Data@".
                        len = pos < msgLength ? msgBuffer[pos++] & 0xFF : 0;
                        // Caps the track length at the bytes left in the message.
                        if (len > msgLength - pos)
                        {
                            len = msgLength - pos;
                        }
                        if (len > 0)
                        {
                            for (; len > 0; len--)
                            {
                                latestMagData += (char)msgBuffer[pos++];
                            }
                            latestMagData += "@";
                        }
                        else
                        {
                            latestMagData += "No Data@";
                        }
                    }
                }
                else
                {
                    latestMagData += "Blank@";
                }
                mask <<= 1;
            }
            magDataReceived = true;
        }

        /// <summary>
        /// Hands out each parsed swipe once; later calls get the fixed blank string until a new
        /// auto-report arrives.
        /// </summary>
        public override string GetMagStripeData()
        {
            if (magDataReceived)
            {
                magDataReceived = false;
                return latestMagData;
            }
            return "Blank@Blank@Blank";
        }

        public override void Close()
        {
            IfdClose(usbHandle);
        }

        public override bool ReaderConnected()
        {
            bool connected = false;
            // Compares the handle's text form, so any nonzero handle counts as connected.
            if (usbHandle.ToString() != "0")
            {
                connected = true;
            }
            return connected;
        }

        public override string GetSerial()
        {
            return serial;
        }

        public string GetVersion()
        {
            return version;
        }

        /// <summary>
        /// EvalMessage expects a reply's first byte to equal the command it answers; exchange
        /// replies and stripe auto-reports use their own values.
        /// </summary>
        private enum P89Commands : byte
        {
            IFDCMD_GET_SERIAL_NUM = 20,
            IFDCMD_ASSET_TAG_ACCESS = 25,
            IFDCMD_GET_MODEL = 27,
            IFDCMD_GET_VERSION = 28,
            IFDCMD_ICC_PPS = 31,
            IFDCMD_CARD_POSITION = 33,
            IFDCMD_CARD_LOCK_ENABLE = 34,
            IFDCMD_CARD_LOCK_RELEASE = 35,
            IFDCMD_MSR_ENABLE = 36,
            IFDCMD_MSR_BUFFER_CLEAR = 37,
            IFDRSP_MSC_CARD_AUTO_REPORT = 38,
            IFDCMD_ICC_SELECT = 39,
            IFDCMD_ICC_POWER_OFF = 40,
            IFDCMD_ICC_RESET = 41,
            IFDCMD_ICC_READ_ATR = 42,
            IFDCMD_ICC_ASYNC_EXCHANGE = 43,
            IFDRSP_ICC_ASYNC_EXCHANGE = 44,
            IFDCMD_MSR_AUTO_REPORT_ENABLE = 45,
            IFDCMD_LED_SET = 134,
            IFDRSP_ERROR_CODE = 160,
        }
    }

}
