using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Collections;

namespace CPTester
{
    /// <summary>
    /// Driver for a serial contactless reader, in the Saturn 5000 or Saturn 6000 variant. Every
    /// exchange is a framed command to which the reader sends an acknowledgement frame and then a
    /// data frame.
    /// </summary>
    public class OTI : CCardReader
    {

        /// <summary>
        /// Opcodes 0x3C, 0x3D and 0x3E. They go in the byte after the zero that follows the frame
        /// length.
        /// </summary>
        private enum OTICommands : byte {
            SET = 0x3C,
            GET,
            DO
        }

        private SerialPort sio;
        private byte[] msgBuffer;
        private int msgPtr;
        private int commState;
        private int expecting;
        private int lenExp;
        private byte receivedOpCode;
        private int dataBegin;
        private int dataLen;
        private bool cardFound;
        private bool cardPresent;
        private string serialNum;
        private string samSerial;
        private char piccType;
        private byte[] ats;
        /// <summary>
        /// Poll request, tag DF7E with a 1-byte value. PollingMode03 and PollingMode04 overwrite
        /// index 3 (the value) in place.
        /// </summary>
        private byte[] pollCommand = new byte[] { 0xDF, 0x7E, 1, 4 };
        private int reStartCounter;
        private bool isSleeping;
        private bool saturn6000;
        private int mifareAuthBlock;
        private byte[] mifareLastKey = new byte[6];
        private int mifareKeyMode;

        public OTI(bool s6000) {
            string port = FormMain.mGenSetAccess.GetConfigString("GENERAL", "OTIPort", "COM1");
            if (port.Length == 0)
                port = "COM1";
            saturn6000 = s6000;
            // Any name not starting with "COM" is reduced to "COM" plus its first digit from 1 to
            // 9. Only one digit is kept, so "port12" becomes "COM1" and "tty3" becomes "COM3". A
            // name with no such digit falls back to "COM1".
            if (!port.StartsWith("COM")) {
                int x = 0;
                while (x < port.Length && (port[x] < '1' || port[x] > '9'))
                    x++;
                if (x >= port.Length)
                    port = "COM1";
                else
                    port = "COM" + port.Substring(x, 1);
            }
            string[] portList = SerialPort.GetPortNames();
            rdrType = s6000 ? SupportedReaders.READER_OTI_S6000 : SupportedReaders.READER_OTI_S5000;
            int tryFirst = -1;
            for (int x = 0; x < portList.Length; x++) {
                if (port == portList[x]) {
                    tryFirst = x;
                    break;
                }
            }
            msgBuffer = new byte[2048];
            msgPtr = 0;
            commState = 0;
            expecting = 0;
            lenExp = 0;
            receivedOpCode = 0;
            dataBegin = 0;
            dataLen = 0;
            cardFound = false;
            cardPresent = false;
            serialNum = "No Reader";
            samSerial = string.Empty;
            ats = new byte[0];
            piccType = '?';
            // The configured port is tried first, then every other port. The setting is rewritten
            // only when the reader answered on a different port, so a failed search leaves it
            // unchanged.
            int x1 = FindPoweredOTI(portList, tryFirst);
            if (x1 >= 0 && x1 != tryFirst)
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "OTIPort", portList[x1], true);
            reStartCounter = 0;
            isSleeping = false;
        }

        public override void EnterSleep() {
            base.EnterSleep();
            isSleeping = true;
            Close();
        }

        public override void WakeUp() {
            base.WakeUp();
            isSleeping = false;
            // Each GetReaderStatus call counts this down, and ReStart runs when it reaches zero.
            // Until then the reader reports no card.
            reStartCounter = 10; //Allow a few seconds for the reader to wake up and respond on its Bluetooth link.
        }

        /// <summary>
        /// Reopens the configured port only and does no search. Initialise is skipped when the port
        /// did not open.
        /// </summary>
        private void ReStart() {
            string port = FormMain.mGenSetAccess.GetConfigString("GENERAL", "OTIPort", "COM1");
            if (port.Length == 0)
                port = "COM1";
            TryOpen(port);
            if (m_bActive)
                Initialise("Wake Up");
        }

        /// <summary>
        /// Returns the index in portList of the first port where TryOpen succeeds, or -1. On
        /// success, sio stays open on that port.
        /// </summary>
        private int FindPoweredOTI(string[] portList, int tryFirst) {
            if (tryFirst >= 0)
                if (TryOpen(portList[tryFirst]))
                    return tryFirst;
            for (int x = 0; x < portList.Length; x++) {
                if (x == tryFirst)
                    continue;
                if (TryOpen(portList[x]))
                    return x;
            }
            return -1;
        }

        private bool TryOpen(string port) {
            // The Saturn 6000 runs at 115200 baud and the Saturn 5000 at 9600. A port counts as
            // the reader only if a GET of tag DF4D succeeds on it.
            sio = new SerialPort(port, saturn6000 ? 115200 : 9600, Parity.None, 8, StopBits.One);
            try {
                sio.Open();
            }
            catch (Exception) {
                if (sio != null) {
                    sio.Close();
                    sio.Dispose();
                    sio = null;
                }
            }
            if (sio != null) {
                sio.Handshake = Handshake.None;
                sio.RtsEnable = true;
                sio.ReadTimeout = 100;
                byte[] command = new byte[] { 0xDF, 0x4D, 0 };
                byte[] result;
                int resultCode = OTICommand(OTICommands.GET, command, out result);
                if (resultCode != 0) {
                    sio.Close();
                    sio.Dispose();
                    sio = null;
                }
                else {
                    TaggedItem[] fields0 = Decode(result);
                    if (fields0.Length > 0 && fields0[0].tag == 0xFF01) {
                        TaggedItem[] fields1 = Decode(fields0[0].value);
                        for (int x = 0; x < fields1.Length; x++) {
                            if (fields1[x].tag == 0xDF4D) {
                                int x1 = 0;
                                int serialA = 0;
                                int serialB = 0;
                                // The first four value bytes build serialA, big-endian, and any
                                // further bytes build serialB. For example, 00 00 01 02 00 05
                                // gives "258/5".
                                while (x1 < fields1[x].value.Length) {
                                    if (x1 < 4) {
                                        serialA <<= 8;
                                        serialA += fields1[x].value[x1++];
                                    }
                                    else {
                                        serialB <<= 8;
                                        serialB += fields1[x].value[x1++];
                                    }
                                }
                                serialNum = serialA.ToString() + "/" + serialB.ToString();
                            }
                        }
                    }
                }
            }
            return sio != null;
        }


        /// <summary>
        /// Reads at most one byte and advances the receive state machine. It returns false when
        /// nothing is waiting.
        /// </summary>
        private bool GetCommByte() {
            // State 0 hunts for STX (0x02) and restarts the buffer there. Other bytes are stored
            // but discarded at the next STX.
            if (sio.BytesToRead == 0)
                return false;
            byte inChar = (byte)sio.ReadByte();
            if (msgPtr < msgBuffer.Length)
                msgBuffer[msgPtr++] = inChar;
            switch (commState) {
                case 0:
                    if (inChar == 2) {
                        msgBuffer[0] = inChar;
                        msgPtr = 1;
                        commState = 1;
                    }
                    break;
                case 1:
                    // The length byte uses BER form. A value up to 0x7F is the total frame length.
                    // 0x81 or 0x82 means one or two length bytes follow.
                    if (inChar > 0x7F) {
                        lenExp = inChar & 0x7F;
                        expecting = 0;
                        commState = 2;
                    }
                    else {
                        expecting = inChar;
                        commState = 3;
                    }
                    break;
                case 2:
                    expecting <<= 8;
                    expecting += inChar;
                    if (--lenExp == 0)
                        commState = 3;
                    break;
                // Skips the zero byte that sits between the length and the opcode.
                case 3:
                    commState = 4;
                    break;
                case 4:
                    receivedOpCode = inChar;
                    commState = 5;
                    dataBegin = msgPtr;
                    // The frame length counts STX through ETX, so the data ends before the
                    // checksum and ETX bytes. For a 10-byte frame, the opcode sits at index 3,
                    // data starts at 4, and dataLen = 10 - 4 - 2 = 4.
                    dataLen = expecting - msgPtr - 2;
                    break;
                case 5:
                    // State 6 means the full frame is buffered. GetMessage resets the state to 0
                    // after reading it.
                    if (msgPtr >= expecting)
                        commState = 6;
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns true on TIMEOUT and false when a full frame arrived. The inverted sense matters
        /// at every call. It polls in a busy loop with no sleep.
        /// </summary>
        private bool GetMessage(int timeout) {
            int timeLimit = Environment.TickCount + timeout;
            do {
                GetCommByte();
                if (Environment.TickCount > timeLimit) {
                    commState = 0;
                    return true;
                }
            } while (commState != 6);
            commState = 0;
            return false;
        }

        /// <summary>
        /// Return codes: 0 for success with result holding the data-frame payload, 22 when the port
        /// write throws, and 20 when there is no acknowledgement within 500 ms or the payload
        /// bounds fall outside the buffer. 0x15 means no data frame within 2 s. A negative
        /// acknowledgement returns the reader's status byte. result is never null on return.
        /// </summary>
        private int OTICommand(OTICommands cmd, byte[] data, out byte[] result) {
            byte[] sendBuffer;
            int dataLen;
            if (data == null)
                dataLen = 0;
            else
                dataLen = data.Length;
            // The 6 covers STX, length, zero, opcode, checksum and ETX. One or two more length
            // bytes are added above 120 or 245 data bytes. For example, a 4-byte command gives a
            // 10-byte frame.
            int bytesToSend = dataLen + 6;
            if (dataLen > 120)
                bytesToSend += 1;
            if (dataLen > 245)
                bytesToSend += 1;
            // The 8 spare bytes leave room past the counted frame.
            sendBuffer = new byte[bytesToSend + 8];
            sendBuffer[0] = 0x02;
            int ptr = 1;
            if (dataLen > 120) {
                if (dataLen > 245) {
                    sendBuffer[ptr++] = 0x82;
                    sendBuffer[ptr++] = (byte)(bytesToSend >> 8);
                    sendBuffer[ptr++] = (byte)(bytesToSend & 0xFF);
                }
                else {
                    sendBuffer[ptr++] = 0x81;
                    sendBuffer[ptr++] = (byte)bytesToSend;
                }
            }
            else
                sendBuffer[ptr++] = (byte)bytesToSend;
            sendBuffer[ptr++] = 0;
            sendBuffer[ptr++] = (byte)cmd;
            for (int i = 0; i < dataLen; i++)
                sendBuffer[ptr++] = data[i];
            // The checksum is the XOR of every byte from STX through the last data byte.
            sendBuffer[ptr] = 0;
            for (int i = 0; i < ptr; i++)
                sendBuffer[ptr] ^= sendBuffer[i];
            sendBuffer[++ptr] = 0x03;
            try {
                sio.Write(sendBuffer, 0, bytesToSend);
            }
            catch (Exception) {
                //The BlueTooth link comms weirdness.
                result = new byte[0];
                return 22;
            }
            if (GetMessage(500)) {
                result = new byte[0];
                return 20;
            }
            // Opcode 0x15 in the first frame is a negative acknowledgement. Its first data byte is
            // returned as the error, and no data frame is awaited.
            if (receivedOpCode == 0x15) {
                result = new byte[0];
                return msgBuffer[4];
            }
            // The acknowledgement was positive, so the data frame follows.
            if (GetMessage(2000)) {
                result = new byte[0];
                return 0x15;
            }
            if (this.dataLen < 0 || dataBegin < 0 || dataBegin + this.dataLen > msgBuffer.Length) {
                result = new byte[0];
                return 20;
            }
            result = new byte[this.dataLen];
            int resultPtr;
            for (resultPtr = 0; resultPtr < this.dataLen; resultPtr++)
                result[resultPtr] = msgBuffer[resultPtr + dataBegin];
            return 0;
        }

        private struct TaggedItem {
            public int tag;
            public byte[] value;
        }

        /// <summary>
        /// Splits BER-TLV data. A tag starting 0xDF or 0xFF takes a second byte, so DF 4D becomes
        /// 0xDF4D. Lengths are short or 0x8n long form. A length larger than the remaining data is
        /// clamped to what remains, so truncated input yields a short last item rather than an
        /// exception. Empty input gives an empty array.
        /// </summary>
        private TaggedItem[] Decode(byte[] data) {
            int len;
            ArrayList taggedItems = new ArrayList();
            int ptr = 0;
            int vLen = 0;
            TaggedItem tempItem;
            while (ptr < data.Length) {
                tempItem = new TaggedItem();
                tempItem.tag = data[ptr++];
                if (tempItem.tag == 0xDF || tempItem.tag == 0xFF) {
                    if (ptr < data.Length) {
                        tempItem.tag <<= 8;
                        tempItem.tag += data[ptr++];
                    }
                }
                vLen = 0;
                if (ptr < data.Length) {
                    vLen = data[ptr++];
                    if ((vLen & 0x80) != 0) {
                        len = vLen & 0x7F;
                        vLen = 0;
                        while (len > 0 && ptr < data.Length) {
                            vLen <<= 8;
                            vLen += data[ptr++];
                            len--;
                        }
                    }
                }
                if (vLen < 0 || vLen > data.Length - ptr)
                    vLen = data.Length - ptr;
                tempItem.value = new byte[vLen];
                len = 0;
                while (len < vLen && ptr < data.Length)
                    tempItem.value[len++] = data[ptr++];
                taggedItems.Add(tempItem);
            }
            TaggedItem[] tagged = new TaggedItem[taggedItems.Count];
            len = 0;
            while (len < taggedItems.Count) {
                tagged[len] = (TaggedItem)taggedItems[len];
                len++;
            }
            return tagged;
        }

        /// <summary>
        /// Responses are usually wrapped in a single FF01 template, which is unwrapped here.
        /// Anything else is returned as decoded.
        /// </summary>
        private TaggedItem[] DecodeResponse(byte[] data) {
            TaggedItem[] resp = Decode(data);
            if (resp.Length > 0) {
                if (resp[0].tag == 0xFF01)
                    return Decode(resp[0].value);
            }
            return resp;
        }

        public override bool Initialise(string info) {
            byte[] result;
            byte[] cmd;

            // With no reader found, the port dialog is shown and initialisation reports failure.
            if (sio == null) {
                this.Properties();
                return false;
            }
            sio.DiscardInBuffer();
            sio.DiscardOutBuffer();

            cmd = new byte[] { 0xDF, 0x0A, 1, 1 };
            OTICommand(OTICommands.SET, cmd, out result);

            cmd = new byte[] { 0xDF, 0x7F, 1, 8 };
            OTICommand(OTICommands.SET, cmd, out result);

            cmd = new byte[] { 0xDF, 0x0E, 1, 1, 0xDF, 0x14, 1, 1 };
            OTICommand(OTICommands.SET, cmd, out result);

            cmd = new byte[] { 0xDF, 4, 0 };
            OTICommand(OTICommands.DO, cmd, out result);

            // Only the Saturn 6000 has the secure module slot checked for a dongle.
            if (saturn6000) {
                VerifyDongle();
                if (promptImages == null)
                    DefineImageList("ccots");
            }
            SetActive(true);
            return true;
        }

        /// <summary>
        /// The dummy argument selects steps. Modes 1 and 2 run discovery (DF20), which sets
        /// m_bDongle on a 0x3B answer. Modes 1 and 4 release the slots (DF21). The APDU is sent
        /// only when m_bDongle is already or newly true. Returns the first decoded item's value, or
        /// an empty array.
        /// </summary>
        private byte[] VerifyDongle2(byte[] apdu, int dummy) {
            //OTI.VerifyDongle replacement with different call usage.
            TaggedItem[] recd = null;
            byte[] result;
            byte[] cmd;

            cmd = new byte[] { 0xDF, 0x4D, 0 };
            OTICommand(OTICommands.GET, cmd, out result);
            cmd = new byte[] { 0xDF, 0x09, 1, 33 };
            OTICommand(OTICommands.DO, cmd, out result);
            if (dummy == 1 || dummy == 2) {
                cmd = new byte[] { 0xDF, 0x20, 0 };
                OTICommand(OTICommands.DO, cmd, out result);
                recd = DecodeResponse(result);
                if (recd.Length > 0 && recd[0].tag == 0xDF20 && recd[0].value.Length > 5 && recd[0].value[0] == 0x3B)
                    m_bDongle = true;
            }
            if (m_bDongle) {
                cmd = new byte[] { 0xDF, 0x7A, 1, 0 };
                OTICommand(OTICommands.DO, cmd, out result);
                int len;
                len = apdu.Length;
                cmd = new byte[len + 3];
                cmd[0] = 0xDF;
                cmd[1] = 0x11;
                // A single length byte, so the APDU must be at most 127 bytes for the short form.
                cmd[2] = (byte)len;
                for (int i = 0; i < len; ++i)
                    cmd[i + 3] = apdu[i];
                OTICommand(OTICommands.DO, cmd, out result);
                recd = DecodeResponse(result);
            }
            cmd = new byte[] { 0xDF, 0x7A, 1, 0 };
            OTICommand(OTICommands.DO, cmd, out result);
            if (dummy == 1 || dummy == 4) {
                cmd = new byte[] { 0xDF, 0x21, 0 };
                OTICommand(OTICommands.DO, cmd, out result);
            }
            cmd = new byte[] { 0xDF, 0x09, 1, 17 };
            OTICommand(OTICommands.DO, cmd, out result);

            if (recd == null || recd.Length == 0)
                return new byte[0];
            return recd[0].value;
        }

        /// <summary>
        /// Sets m_bDongle and samSerial and returns the reader code of the last exchange inside the
        /// checks. The slot is always released and the contactless interface restored at the end,
        /// whatever the outcome.
        /// </summary>
        private int VerifyDongle() {
            byte[] result;
            int respCode;
            byte[] cmd;
            TaggedItem[] recd;

            cmd = new byte[] { 0xDF, 0x4D, 0 };
            respCode = OTICommand(OTICommands.GET, cmd, out result);
            cmd = new byte[] { 0xDF, 9, 1, 33 };        //All INTEGRATED
            respCode = OTICommand(OTICommands.DO, cmd, out result);
            cmd = new byte[] { 0xDF, 0x20, 0 };         //Discover all card types
            respCode = OTICommand(OTICommands.DO, cmd, out result);
            recd = DecodeResponse(result);
            // The discovery answer must start with 0x3B and be longer than 5 bytes to count as a
            // module present.
            if (recd.Length > 0 && recd[0].tag == 0xDF20 && recd[0].value.Length > 5 && recd[0].value[0] == 0x3B)
                m_bDongle = true;
            if (m_bDongle) {
                cmd = new byte[] { 0xDF, 0x7A, 1, 0 };  //Clear SAM slot in use.
                respCode = OTICommand(OTICommands.DO, cmd, out result);
                cmd = new byte[] { 0xDF, 0x11, 5, 0x20, 8, 0, 0, 8 };   //SAM type 20, SAM ID Len 8, "Get Serial".
                respCode = OTICommand(OTICommands.DO, cmd, out result);
                recd = DecodeResponse(result);
                if (recd.Length > 0 && recd[0].value.Length > 7) {
                    // The serial is kept as printable characters up to the first zero or non-ASCII
                    // byte.
                    for (int x = 0; x < recd[0].value.Length; x++) {
                        if (recd[0].value[x] == 0 || recd[0].value[x] >= 127)
                            break;
                        else
                            samSerial += (char)recd[0].value[x];
                    }
                    // The same command is resent with only byte 4 changed, which asks for the
                    // encrypted form. The first 8 bytes of that answer must match MakeDongle.
                    cmd[4] = 0x0A;  //SAM ID Len 10 for TDES encryption.
                    respCode = OTICommand(OTICommands.DO, cmd, out result);
                    recd = DecodeResponse(result);
                    if (recd.Length > 0 && recd[0].value.Length > 7) {
                        byte[] r = MakeDongle();
                        for (int x = 0; x < 8; x++)
                            if (r[x] != recd[0].value[x]) {
                                m_bDongle = false;
                                break;
                            }
                    }
                    else {
                        m_bDongle = false;
                        samSerial = "";
                    }
                }
                else {
                    m_bDongle = false;
                    samSerial = "";
                }
            }
            cmd = new byte[] { 0xDF, 0x7A, 1, 0 };  //Clear SAM slot in use.
            OTICommand(OTICommands.DO, cmd, out result);
            cmd = new byte[] { 0xDF, 0x21, 0 };         //All NOT IN USE
            OTICommand(OTICommands.DO, cmd, out result);
            cmd = new byte[] { 0xDF, 9, 1, 17 };       //{Contactless}INTEG
            OTICommand(OTICommands.DO, cmd, out result);
            return respCode;
        }

        /// <summary>
        /// Derives the expected 8-byte answer from the first 8 serial characters. The key is built
        /// from characters 3 to 5, for example "ABC123XY" gives key 0x313233. samSerial must hold
        /// at least 8 characters.
        /// </summary>
        private byte[] MakeDongle() {
            byte[] cipherText = new byte[8];
            byte[] decipher = new byte[8];
            int key, x;
            for (x = 0; x < 8; x++)
                cipherText[x] = (byte)samSerial[x];
            key = (samSerial[3] << 16) + (samSerial[4] << 8) + samSerial[5];
            CP88Dongle dongle = new CP88Dongle(key);
            for (x = 0; x < 8; x++)
                decipher[x] = dongle.DecryptByte(cipherText[x]);
            return decipher;
        }

        public override bool Dongled() {
            VerifyDongle();
            return m_bDongle;
        }

        public override byte[] DongleAPDU(byte[] apdu, int dummy) {
            return VerifyDongle2(apdu, dummy);
        }

        /// <summary>
        /// Sends the DF0A off setting, the counterpart of Initialise's DF0A=1, before the port is
        /// released.
        /// </summary>
        public override void Close() {
            byte[] cmd = new byte[] { 0xDF, 0x0A, 1, 0 };
            byte[] result;
            OTICommand(OTICommands.SET, cmd, out result);
            if (sio != null) {
                try {
                    sio.Close();
                    sio.Dispose();
                    sio = null;
                }
                catch { }
            }
        }

        public override ReaderCaps GetReaderCaps() {
            return ReaderCaps.RC_OnKeyboard | ReaderCaps.RC_AvailablePresent | ReaderCaps.RC_Eject;
        }

        public override string GetReaderInfo() {
            string port = sio != null ? sio.PortName : "";
            if (saturn6000)
                return "Saturn 6000 S/N " + serialNum + "\r\n" + port;
            else
                return "Saturn 5000 S/N " + serialNum + "\r\n" + port;
        }

        public override string GetDongleNumber() {
            if (!m_bDongle)
                return string.Empty;
            return samSerial;
        }

        /// <summary>
        /// Every Mifare operation is wrapped in a DF78 command. The reply is taken from the DF78
        /// item whose first byte echoes the command code, and that byte is stripped. An FF03 item
        /// is returned whole instead. Anything else gives an empty array.
        /// </summary>
        public override byte[] MifareCommand(MifareCommands command, int sector, int block, byte[] data) {
            byte[] cmd = new byte[0];
            int x = 0;
            int y = 0;
            byte[] result;

            switch (command) {
                case MifareCommands.MF_LoadKey:
                    cmd = new byte[(data.Length << 1) + 3];
                    cmd[0] = 0xA9;
                    cmd[1] = (block == 0) ? (byte)0x00 : (byte)0x04;
                    cmd[2] = (byte)(sector - 1);
                    data.CopyTo(cmd, data.Length + 3);
                    mifareLastKey = new byte[data.Length];
                    data.CopyTo(mifareLastKey, 0);
                    // The key, its A/B mode and the sector are remembered so Authenticate can
                    // reload them for another sector.
                    mifareKeyMode = block;
                    mifareAuthBlock = sector - 1;
                    break;
                case MifareCommands.MF_Authenticate:
                    if ((block >> 2) != mifareAuthBlock)
                        MifareCommand(MifareCommands.MF_LoadKey, (block >> 2) + 1, mifareKeyMode, mifareLastKey);
                    cmd = new byte[4];
                    cmd[0] = 0xB0;
                    cmd[1] = (mifareKeyMode == 0) ? (byte)0x00 : (byte)0x04;
                    cmd[2] = 0x00;
                    cmd[3] = (byte)(block >> 2);
                    break;
                case MifareCommands.MF_ReadBlock:
                    cmd = new byte[2];
                    cmd[0] = 0xA5;
                    cmd[1] = (byte)block;
                    break;
                case MifareCommands.MF_WriteStandard:
                    cmd = new byte[18];
                    cmd[0] = 0xA6;
                    cmd[1] = (byte)block;
                    while (x < 16 && x < data.Length) {
                        cmd[x + 2] = data[x];
                        x++;
                    }
                    break;
                case MifareCommands.MF_WriteUltraLite:
                    cmd = new byte[6];
                    cmd[0] = 0xA7;
                    cmd[1] = (byte)block;
                    while (x < 4 && x < data.Length) {
                        cmd[x + 2] = data[x];
                        x++;
                    }
                    break;
                // The caller's bytes go through unchanged inside the DF78 wrapper.
                case MifareCommands.MF_ReaderSpecific:
                    cmd = new byte[data.Length];
                    data.CopyTo(cmd, 0);
                    break;
                default:
                    break;
            }
            byte[] resp = new byte[0];
            if (cmd.Length > 0) {
                byte[] send = new byte[cmd.Length + 3];
                send[0] = 0xDF;
                send[1] = 0x78;
                send[2] = (byte)cmd.Length;
                cmd.CopyTo(send, 3);
                FormMain.engineeringLog.CardSend(cmd);
                OTICommand(OTICommands.DO, send, out result);
                if (result != null) {
                    TaggedItem[] fields = DecodeResponse(result);
                    x = 0;
                    while (x < fields.Length) {
                        if (fields[x].tag == 0xDF78 && fields[x].value.Length > 0 && fields[x].value[0] == send[3]) {
                            resp = new byte[fields[x].value.Length - 1];
                            y = 1;
                            while (y < fields[x].value.Length) {
                                resp[y - 1] = fields[x].value[y];
                                y++;
                            }
                            break;
                        }
                        if (fields[x].tag == 0xFF03) {
                            resp = fields[x].value;
                            break;
                        }
                        x++;
                    }
                }
            }
            FormMain.engineeringLog.CardReceive(resp);
            return resp;
        }

        /// <summary>
        /// The APDU goes in a DF11 item with a BER length. 0x6C and 0x61 status words are followed
        /// up automatically.
        /// </summary>
        public override byte[] APDU(byte[] apdu) {
            int hdrLen = 3;
            if (apdu.Length > 127) {
                hdrLen++;
                if (apdu.Length > 255)
                    hdrLen++;
            }
            byte[] send = new byte[apdu.Length + hdrLen];
            send[0] = 0xDF;
            send[1] = 0x11;
            if (hdrLen > 3) {
                if (hdrLen == 4) {
                    send[2] = (byte)0x81;
                    send[3] = (byte)apdu.Length;
                }
                else {
                    send[2] = 0x82;
                    send[3] = (byte)((apdu.Length) >> 8);
                    send[4] = (byte)((apdu.Length) & 0xFF);
                }
            }
            else
                send[2] = (byte)apdu.Length;
            apdu.CopyTo(send, hdrLen);
            FormMain.engineeringLog.CardSend(apdu);
            byte[] result;
            OTICommand(OTICommands.DO, send, out result);
            if (result != null) {
                TaggedItem[] recd = DecodeResponse(result);
                for (int recdPtr = 0; recdPtr < recd.Length; recdPtr++) {
                    if (recd[recdPtr].tag == 0xDF11) {
                        if (recd[recdPtr].value.Length == 2 && recd[recdPtr].value[0] == 0x6c) {
                            // For a 6C xx status the command is resent with Le (apdu byte 4, which
                            // is send[7] under a 3-byte header) set to xx.
                            send[7] = recd[recdPtr].value[1];
                            OTICommand(OTICommands.DO, send, out result);
                            if (result != null) {
                                TaggedItem[] recd2 = DecodeResponse(result);
                                for (int recd2Ptr = 0; recd2Ptr < recd2.Length; recd2Ptr++) {
                                    if (recd2[recd2Ptr].tag == 0xDF11) {
                                        FormMain.engineeringLog.CardReceive(recd2[recd2Ptr].value);
                                        return recd2[recd2Ptr].value;
                                    }
                                }
                            }
                        }
                        if (recd[recdPtr].value.Length > 1 && recd[recdPtr].value[recd[recdPtr].value.Length - 2] == 0x61) {
                            ArrayList resp = new ArrayList(recd[recdPtr].value.Length * 3);
                            int x = 0;
                            while (x < recd[recdPtr].value.Length - 2) {
                                resp.Add(recd[recdPtr].value[x]);
                                x++;
                            }
                            // Turns the frame into GET RESPONSE 00 C0 00 00 Le, with Le taken from
                            // SW2 on each round. Data is collected without the intermediate status
                            // words. Only the final status word is appended at the end.
                            send = new byte[] { 0xDF, 0x11, 5, 0, 0xC0, 0, 0, 0 };
                            while (recd[recdPtr].value.Length > 1 && (recd[recdPtr].value[recd[recdPtr].value.Length - 2] == 0x61 || recd[recdPtr].value[recd[recdPtr].value.Length - 2] == 0x6c)) {
                                send[7] = recd[recdPtr].value[recd[recdPtr].value.Length - 1];
                                OTICommand(OTICommands.DO, send, out result);
                                if (result != null) {
                                    recd = DecodeResponse(result);
                                    for (recdPtr = 0; recdPtr < recd.Length; recdPtr++) {
                                        if (recd[recdPtr].tag == 0xDF11) {
                                            for (x = 0; x < recd[recdPtr].value.Length - 2; x++)
                                                resp.Add(recd[recdPtr].value[x]);
                                            break;
                                        }
                                    }
                                }
                            }
                            for (x = Math.Max(0, recd[recdPtr].value.Length - 2); x < recd[recdPtr].value.Length; x++)
                                resp.Add(recd[recdPtr].value[x]);
                            byte[] fullResp = (byte[])resp.ToArray(typeof(byte));
                            FormMain.engineeringLog.CardReceive(fullResp);
                            return fullResp;

                        }
                        FormMain.engineeringLog.CardReceive(recd[recdPtr].value);
                        return recd[recdPtr].value;
                    }
                }
            }
            return new byte[0];
        }

        public override void PollingMode03() {
            pollCommand[3] = 3;
        }

        public override void PollingMode04() {
            pollCommand[3] = 4;
        }

        /// <summary>
        /// While sleeping or counting down to a restart, the reader is not polled and no card is
        /// reported.
        /// </summary>
        public override ReaderStatus GetReaderStatus() {
            if (isSleeping)
                return ReaderStatus.RS_NoCard;    //Just to keep Saturn 5000 quiet while its too late to be awake.
            if (reStartCounter > 0) {
                if (--reStartCounter == 0)
                    ReStart();
                return ReaderStatus.RS_NoCard;
            }
            if (cardFound)
                return ReaderStatus.RS_CardPresent;
            byte[] result;
            int respCode = OTICommand(OTICommands.DO, pollCommand, out result);
            if (respCode == 0) {
                piccType = '?';
                ats = new byte[0];
                TaggedItem[] recd = Decode(result);
                // An empty decode or an FF03 item means no card. An FF01/FC template carries the
                // card type (DF16) and the ATS (DF0E or DF14).
                if (recd.Length == 0 || recd[0].tag == 0xFF03)
                    cardPresent = false;
                else {
                    cardPresent = true;
                    if (recd[0].tag == 0xFF01) {
                        TaggedItem[] recdItems = Decode(recd[0].value);
                        if (recdItems.Length > 0 && recdItems[0].tag == 0xFC) {
                            recdItems = Decode(recdItems[0].value);
                            for (int x = 0; x < recdItems.Length; x++) {
                                switch (recdItems[x].tag) {
                                    case 0xDF15:
                                        break;
                                    case 0xDF16:
                                        if (recdItems[x].value.Length > 0)
                                            piccType = (char)recdItems[x].value[0];
                                        break;
                                    case 0xDF0E:
                                    case 0xDF14:
                                        ats = recdItems[x].value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            else if (respCode == 0x15)
                cardPresent = false;
            return cardPresent ? ReaderStatus.RS_CardPresent : ReaderStatus.RS_NoCard;
        }

        public override byte[] ActivateCard() {
            cardFound = false;
            byte[] resp;
            // The ATR reported is 0x00 followed by the ATS. With no ATS, a fixed four-byte value
            // is used.
            if (ats.Length > 0) {
                resp = new byte[ats.Length + 1];
                resp[0] = 0x00;
                ats.CopyTo(resp, 1);
            }
            else
                resp = new byte[] { 0x00, 0x12, 0x23, 0x24 };
            FormMain.engineeringLog.CardATR(resp);
            return resp;
        }

        public override void DeactivateCard() {
            cardFound = false;
        }

        public override void Eject() {
            cardFound = false;
        }

        public override DialogResult Properties() {
            FormTextEntry sDPortDialog = new FormTextEntry(FormMain.lang.GetMessage(150), "OTI Serial Device");
            if (sDPortDialog.ShowDialog() == DialogResult.OK)
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "OTIPort", sDPortDialog.GetText(), true);
            // Cancel is returned even after saving, so the caller does not initialise at once.
            return DialogResult.Cancel;       //Not OK, so that the reader doesn't try initialise immediately.
        }

        /// <summary>
        /// Only "L" followed by Green, Red or Off is handled, for example "L red". Later words
        /// override earlier ones, and Off wins within a word. The result is always empty.
        /// </summary>
        public override string SpecialCommand(string command) {
            string[] parts = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && parts[0] == "L") {
                byte[] cmd = new byte[] { 0xDF, 0x7F, 0x01, 0x02 };
                for (int i = 1; i < parts.Length; i++) {
                    if (parts[i].IndexOf("Green", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        cmd[3] = 2;
                    if (parts[i].IndexOf("Red", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        cmd[3] = 4;
                    if (parts[i].IndexOf("Off", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        cmd[3] = 0; 
                }
                byte[] result;
                OTICommand(OTICommands.SET, cmd, out result);
            }
            return string.Empty;
        }

    }
}
