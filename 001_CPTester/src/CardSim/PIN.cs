/*
 * Simulates the card's offline PIN check with a retry counter. LoadFromXML sets the reference PIN,
 * an optional separate value for enciphered checks and the number of tries. Verify answers a
 * VERIFY command according to its P2 byte: plaintext blocks are read straight from the command,
 * while enciphered ones are first recovered through app.rsa. The status word reports success, the
 * tries left, or a blocked or unsupported case.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace CardSim
{
    public class PIN
    {
        /// <summary>
        /// Tries left; maxCounter is the value it returns to after a correct PIN.
        /// </summary>
        public int counter;
        public int maxCounter;
        public string value;
        public string encValue;

        private byte[] privateModulus;

        public PIN()
        {
            privateModulus = new byte[1024];
            maxCounter = counter = 0;
            value = string.Empty;
            encValue = string.Empty;
        }

        public void LoadFromXML(XmlElement root)
        {
            IEnumerator iEnum = root.GetEnumerator();

            while (iEnum.MoveNext())
            {
                XmlElement item = (XmlElement)iEnum.Current;
                if (item.Name == "value")
                {
                    value = item.InnerText;
                }
                else if (item.Name == "encvalue")
                {
                    encValue = item.InnerText;
                }
                else if (item.Name == "counter")
                {
                    // A counter that does not parse gives 3 tries. With no counter element both
                    // stay 0, and Verify then answers 69 83 at once.
                    if (!int.TryParse(item.InnerText, out counter))
                        counter = 3;
                    maxCounter = counter;
                }
            }
        }

        /// <summary>
        /// Reads a PIN block at offset: high nibble 2 marks a plain block, the low nibble gives the
        /// digit count, and the digits follow packed two per byte. For 24 12 34 FF the candidate is
        /// "1234". Any other high nibble gives 69 84 without touching the counter.
        /// </summary>
        private byte[] VerifyPINBlock(byte[] command, int offset, bool enc)
        {
            int i;
            int length;
            string pinCandidate = string.Empty;
            int j;
            string target = this.value;

            // For enciphered checks encValue is compared when it is set; otherwise the plain value
            // is used.
            if (enc && this.encValue.Length > 0)
                target = this.encValue;

            byte[] result = new byte[2];

            j = offset;

            if ((command[j] & 0xf0) == 0x20)
            {
                // plain PIN
                length = (command[j] & 0xf);
                i = 0;
                j++;
                while (i < length)
                {
                    pinCandidate = pinCandidate + (char)(((command[j] >> 4) & 0xf) + '0');
                    i++;
                    if (i == length)
                        break;
                    pinCandidate = pinCandidate + (char)((command[j] & 0xf) + '0');
                    i++;
                    j++;
                }

                if (pinCandidate != target)
                {   // the card returns a counter with the returned value
                    this.counter--;
                    result[0] = 0x63;
                    // The low nibble carries the tries left, so one wrong try from 3 answers 63
                    // C2; this fits counts up to 15.
                    result[1] = (byte)(0xc0 + this.counter);
                }
                else
                {   // reset back to maximum remaining on success
                    this.counter = this.maxCounter;
                    result[0] = 0x90;
                    result[1] = 0x00;
                }
            }
            else
            {
                result[0] = 0x69;
                result[1] = 0x84;
            }

            return result;
        }

        public byte[] Verify(byte[] command, CardApplication app)
        {
            byte[] encPin = new byte[32];
            byte[] result = new byte[2];

            // Because Verify blocks at 0 before any decrement, a positive count never drops below
            // 0.
            if (this.counter == 0)
            {
                result[0] = 0x69;
                result[1] = 0x83;
                return result;
            }

            // Any P2 other than 80 or 88, or an enciphered block that app.rsa cannot recover,
            // leaves this 6A 81 answer in place.
            result[0] = 0x6a;
            result[1] = 0x81;

            switch (command[3])
            {
                case 0x80: // plaintext PIN
                    result = VerifyPINBlock(command, 5, false);
                    break;

                case 0x88: // enciphered PIN
                    if ((app.rsa != null) && app.rsa.RecoverPINBlock(app, command, out encPin))
                    {
                        result = VerifyPINBlock(encPin, 0, true);
                    }
                    break;
            }

            return result;
        }
    }
}
