/*
 * Drives a card-simulator diagnostic unit through a serial port as a card reader. The constructor
 * picks a port from the SimDiagPort setting, falling back to the first present of COM1 to COM9. It
 * opens that port at 19200 baud, 8 data bits, even parity and one stop bit. Commands go out as
 * frames of 02 02, a command byte, a stuffed two-byte length plus data, and 03. LocalPoll feeds
 * incoming bytes through a state machine into msgBuffer, and EvalMessage records card presence and
 * the ATR from poll replies. Poll does nothing until Initialise has succeeded and set the reader
 * active.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

namespace CPTester
{
    public class SimDiag : CCardReader
    {
        /// <summary>
        /// Each command code has its top bit set, which is what LocalPoll state 2 and EvalMessage
        /// require of a reply's command byte.
        /// </summary>
        private enum Commands : byte
        {
            SIM_POLL = 0x80,
            SIM_DEACTIVATE = 0x81,
            SIM_APDU = 0x82
        }

        private SerialPort sio;
        private byte[] cardResponse;
        private bool cardPresent;
        /// <summary>
        /// Holds a decoded reply: the command byte at index 0, followed by the payload bytes.
        /// </summary>
        private byte[] msgBuffer;
        private int msgLength;
        /// <summary>
        /// Counts the payload bytes still to receive, built from the two length bytes of the frame.
        /// </summary>
        private int expecting;
        /// <summary>
        /// Four bytes copied from the last poll reply that reported a card; ActivateCard returns
        /// it.
        /// </summary>
        private byte[] ATR;
        /// <summary>
        /// Parser state 0 to 8, kept between calls so that a frame split across several reads
        /// continues where it stopped.
        /// </summary>
        private int commState;

        public SimDiag()
            : base()
        {
            int test;
            string wanted;

            wanted = FormMain.mGenSetAccess.GetConfigString("GENERAL", "SimDiagPort", "COM1");
            if (wanted.Length == 0)
            {
                wanted = "COM1";
            }

            // Example: "port 3" does not start with COM, so the first digit 1-9 is taken and it
            // becomes "COM3". Only one digit is kept, so "12" becomes "COM1", and text with no
            // such digit becomes "COM1".
            if (!wanted.StartsWith("COM"))
            {
                for (test = 0; test < wanted.Length && (wanted[test] < '1' || wanted[test] > '9'); ++test) ;

                if (test >= wanted.Length)
                {
                    wanted = "COM1";
                }
                else
                {
                    wanted = "COM" + wanted.Substring(test, 1);
                }
            }

            String[] names = SerialPort.GetPortNames(); // Get a list of serial port names.
            this.rdrType = SupportedReaders.SimDiag;

            // See if the wanted port is present in the system
            for (test = 0; test < names.Length; ++test)
            {
                if (wanted == names[test])
                {
                    break;
                }
            }

            // Not present on system, so see if COM1 .. COM10 are available in that order.
            if (test == names.Length && test > 1)
            {
                // This fallback runs only when the wanted port is absent and more than one port
                // exists, so a single unmatched port leaves sio null. The loop tries COM1 to COM9
                // and save keeps the index in names of the first one found.
                int save = -1;

                test = 1;
                do
                {
                    wanted = "COM" + test.ToString();
                    for (int inner = 0; inner < names.Length; ++inner)
                    {
                        if (names[inner] == wanted)
                        {
                            save = inner;
                            break;
                        }
                    }
                    ++test;
                } while (test < 10 && save < 0);
                if (save >= 0)
                {
                    test = save;
                }
            }

            // Configure the serial communications.
            if (test < names.Length)
            {
                // 19200 baud, even parity, 8 data bits, 1 stop bit; if Open throws, sio stays null
                // and every later I/O method returns early or skips writing.
                sio = new SerialPort(names[test], 19200, Parity.Even, 8, StopBits.One);
                try
                {
                    sio.Open();
                }
                catch (System.Exception)
                {
                    sio = null;
                }
                if (sio != null)
                {
                    sio.Handshake = Handshake.None;
                    sio.RtsEnable = true;
                    // A 100 ms read timeout makes ReadByte throw when no byte arrives, which is
                    // how Initialise detects a silent device.
                    sio.ReadTimeout = 100;
                }
            }
            else
            {
                sio = null;
            }

            msgBuffer = new byte[1024];
            cardPresent = false;
            msgLength = 0;
            expecting = 4;
            ATR = new byte[4];
            cardResponse = null;
            // Starts inactive so that Poll returns false until Initialise succeeds.
            SetActive(false);
            commState = 0;
        }

        /// <summary>
        /// Frames a command: the data length is clamped to data.Length, and the frame is 02 02,
        /// command, stuffed length+data, 03. wait = 0 returns at once, a positive wait polls up to
        /// that many milliseconds, and a negative wait blocks until some message is decoded.
        /// Example: SIM_APDU with data {0x00, 0xA4} starts from 00 02 00 A4 before stuffing.
        /// </summary>
        private bool SendCommand(Commands command, byte[] data, int length, int wait)
        {
            int count;

            int len;
            if (data != null && length > 0)
            {
                len = length;
                if (data.Length < len)
                {
                    len = data.Length;
                }
            }
            else
            {
                len = 0;
            }

            count = len + 2;

            byte[] abyte = new byte[count];

            // The length goes high byte first, which matches the order in which LocalPoll states 3
            // and 5 rebuild it.
            abyte[0] = (byte)(len >> 8);
            abyte[1] = (byte)(len & 0xff);

            if (len > 0)
            {
                Array.Copy(data, 0, abyte, 2, len);
            }

            // Only the length and data pass through InsertStuffing; the 02 02 header, the command
            // byte and the closing 03 are added unstuffed.
            byte[] pkt = InsertStuffing(abyte, false);

            byte[] cmd = new byte[pkt.Length + 4];

            // Prepare the command packet
            cmd[0] = cmd[1] = 2;
            cmd[2] = (byte)command;
            pkt.CopyTo(cmd, 3);
            cmd[cmd.Length - 1] = 3;

            if (sio != null)
            {
                sio.Write(cmd, 0, cmd.Length);
            }

            if (wait != 0)
            {
                WaitForResponse(wait);
            }

            return true;
        }

        /// <summary>
        /// Read any available characters and process them
        /// </summary>
        /// <returns>true if a transaction message has been decoded</returns>
        private bool LocalPoll()
        {
            if (sio == null)
            {
                return false;
            }

            bool result = false;

            while (sio.BytesToRead > 0 && !result)
            {
                byte got = (byte) sio.ReadByte();

                // States 0 and 1 wait for two 0x02 bytes in a row; state 2 accepts the command
                // byte only if its top bit is set and otherwise starts over.
                switch (commState)
                {
                    case 0:
                        if (got == 2)
                        {
                            commState = 1;
                        }
                        break;
                    case 1:
                        if (got == 2)
                        {
                            commState = 2;
                        }
                        break;
                    case 2:
                        if ((got & 0x80) == 0x80)
                        {
                            msgBuffer[0] = got;
                            msgLength = 1;
                            commState = 3;
                        }
                        else
                        {
                            commState = 0;
                        }
                        break;
                    // States 3 and 5 read the length high and low bytes, and 0x10 means the next
                    // byte is taken literally (states 4 and 6). A raw 0x02 restarts at state 1 and
                    // a raw 0x03 drops the frame.
                    case 3:
                        if (got == 2)
                        {
                            commState = 1;
                        }
                        else if (got == 3)
                        {
                            commState = 0;
                        }
                        else if (got == 0x10)
                        {
                            commState = 4;
                        }
                        else
                        {
                            expecting = got << 8;
                            commState = 5;
                        }
                        break;
                    case 4:
                        expecting = got << 8;
                        commState = 5;
                        break;
                    case 5:
                        if (got == 2)
                        {
                            commState = 1;
                        }
                        else if (got == 3)
                        {
                            commState = 0;
                        }
                        else if (got == 0x10)
                        {
                            commState = 6;
                        }
                        else
                        {
                            expecting += got;
                            commState = 7;
                        }
                        break;
                    case 6:
                        expecting += got;
                        commState = 7;
                        break;
                    // State 7 collects payload into msgBuffer until expecting reaches zero. A raw
                    // 0x03 ends the message early, a raw 0x02 restarts, and 0x10 escapes the next
                    // byte through state 8. Example: 02 02 80 00 01 01 decodes as SIM_POLL with a
                    // one-byte payload of 01.
                    case 7:
                        if (got == 2)
                        {
                            commState = 1;
                        }
                        else if (got == 3 || expecting == 0)
                        {
                            result = EvalMessage();
                            commState = 0;
                        }
                        else if (got == 0x10)
                        {
                            commState = 8;
                        }
                        else
                        {
                            msgBuffer[msgLength++] = got;
                            if (--expecting == 0)
                            {
                                result = EvalMessage();
                                commState = 0;
                            }
                        }
                        break;
                    case 8:
                        msgBuffer[msgLength++] = got;
                        if (--expecting == 0)
                        {
                            result = EvalMessage();
                            commState = 0;
                        }
                        else
                        {
                            commState = 7;
                        }
                        break;
                }
            }
            // Returns after the first decoded message and leaves any further bytes for the next
            // call.
            return result;
        }

        /// <summary>
        /// Polls until a message is decoded or the time measured by Environment.TickCount passes
        /// the deadline. A zero or negative time spins with no timeout, so it returns only after a
        /// message arrives.
        /// </summary>
        private bool WaitForResponse(int millisecs)
        {
            int waituntil;
            bool valid = false;

            if (millisecs > 0)
            {
                waituntil = Environment.TickCount + millisecs;
                do
                {
                    valid = LocalPoll();
                    if (valid)
                    {
                        break;
                    }
                } while ((Environment.TickCount) <= waituntil);
            }
            else
            {
                do
                {
                    valid = LocalPoll();
                } while (!valid);
            }

            return valid;
        }

        /// <summary>
        /// Drops RTS for 200 ms, clears both buffers and raises RTS again, then expects the device
        /// to send at least 10 bytes, which are discarded. Any read failure, such as the 100 ms
        /// timeout, closes the port, sets sio to null and opens the port dialog before returning
        /// false.
        /// </summary>
        public override bool Initialise(string info)
        {
            byte[] abyte;

            if (sio == null)
            {
                return false;
            }

            sio.RtsEnable = false;
            Thread.Sleep(200);
            sio.DiscardInBuffer();
            sio.DiscardOutBuffer();
            sio.RtsEnable = true;

            abyte = new byte[32];
            try
            {
                // Dump any strange characters in the input buffer due to plugging in and such.
                for (int i = 0; i < 10; ++i)
                {
                    abyte[i] = (byte)sio.ReadByte();
                }
            }
            catch (System.Exception)
            {
                sio.Close();
                sio.Dispose();
                sio = null;
                this.Properties();
                return false;
            }

            if (promptImages == null)
            {
                DefineImageList("ccxac");
            }
            SetActive(true);
            return true;
        }

        public override bool Poll()
        {
            if (!GetActive())
            {
                return false;
            }
            return LocalPoll();
        }

        /// <summary>
        /// Returns true for any buffered command byte with the top bit set; only SIM_POLL changes
        /// state, and the other replies are accepted without effect.
        /// </summary>
        private Boolean EvalMessage()
        {
            Boolean result = true;

            // Only a message whose first buffered byte has the top bit set is evaluated; the
            // command is read from index 0 and card presence from index 1.
            if ((msgBuffer[0] & 0x80) != 0x80)
            {
                return false;
            }

            switch (msgBuffer[0])
            {
                case (byte) Commands.SIM_POLL:
                    cardPresent = (msgBuffer[1] != 0);
                    if (cardPresent)
                    {
                        // The copy starts at the presence byte, so a payload 01 3B 02 14 gives ATR
                        // = 01 3B 02 14. ATR holds four bytes, so it fits replies of up to four
                        // payload bytes.
                        for (int i = 1; i < msgLength; ++i)
                        {
                            ATR[i - 1] = msgBuffer[i];
                        }
                    }
                    break;
                case (byte) Commands.SIM_DEACTIVATE:
                    break;
                case (byte) Commands.SIM_APDU:
                    break;
            }

            return result;
        }

        public override ReaderCaps GetReaderCaps()
        {
            return ReaderCaps.C_HAS_CONFIG | ReaderCaps.C_CARD_RESET;
        }

        /// <summary>
        /// No command is sent; the ATR is whatever the last poll reply stored.
        /// </summary>
        public override byte[] ActivateCard()
        {
            FormMain.engineeringLog.CardATR(ATR);
            return ATR;
        }

        public override void DeactivateCard()
        {
            // A wait of 0 means the deactivate reply is not awaited; LocalPoll consumes it later.
            SendCommand(Commands.SIM_DEACTIVATE, null, 0, 0);
        }

        public override string GetReaderInfo()
        {
            // The port name is left empty if the port failed to open, because sio is then null.
            return "Card Simulator Diagnostic\r\nPort " + (sio != null ? sio.PortName : "");
        }

        public override byte[] APDU(byte[] apdu)
        {
            // Poll first consumes any pending bytes, so an earlier reply is not taken for this
            // one; the wait of -1 then blocks until a message is decoded.
            Poll();
            cardResponse = null;
            FormMain.engineeringLog.CardSend(apdu);
            SendCommand(Commands.SIM_APDU, apdu, apdu.Length, -1);
            if (cardResponse != null)
            {
                FormMain.engineeringLog.CardReceive(cardResponse);
            }
            return cardResponse;
        }


        public override ReaderStatus GetReaderStatus()
        {
            Poll();
            // Waits up to 200 ms for the poll reply; if none arrives in time, cardPresent keeps
            // its previous value.
            SendCommand(Commands.SIM_POLL, null, 0, 200);
            if (cardPresent)
            {
                return ReaderStatus.RS_CardPresent;
            }
            return ReaderStatus.RS_NoCard;
        }

        /// <summary>
        /// Saves the entered port name to SimDiagPort and always returns Cancel; the port is chosen
        /// only in the constructor, so the new value takes effect when a new SimDiag is created.
        /// </summary>
        public override DialogResult Properties()
        {
            FormTextEntry entry = new FormTextEntry(FormMain.lang.GetMessage(150), "Simulator Diagnostic");
            if (entry.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "SimDiagPort", entry.GetText(), true);
            }
            return System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
