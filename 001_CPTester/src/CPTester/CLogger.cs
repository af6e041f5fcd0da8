/*
 * Writes a plain-text trace of serial traffic to one file, showing sent frames and received bytes
 * as hex dumps. Received bytes are collected one at a time in a buffer. They are only written out
 * when the next send or text line is logged, so a reply appears as one "<rcv>" block just before
 * whatever follows it. Every write reopens the file by path through File.AppendAllText.
 */
using System.IO;
using System.Text;

namespace CPTester
{
    public class CLogger
    {
        string mPath;
        byte[] rcvBuffer;
        int rcvPtr;

        /// <summary>
        /// Creating the file replaces any earlier log at the same path. The header text ends in
        /// "\n" on top of WriteLine's own line break, so a blank line follows it.
        /// </summary>
        public CLogger(string path)
        {
            mPath = path;
            TextWriter writer = File.CreateText(path);
            writer.WriteLine("Logger Open\n");
            writer.Close();

            rcvBuffer = new byte[1024];
            rcvPtr = 0;
        }

        /// <summary>
        /// Received bytes still pending are flushed first, with a leading line break, so they come
        /// out ahead of this text.
        /// </summary>
        public void WriteToLogger(string texttowrite)
        {
            if (rcvPtr > 0)
            {
                File.AppendAllText(mPath, "\n<rcv> ");
                HexToLogger (rcvBuffer, rcvPtr);
                rcvPtr = 0;
            }
            File.AppendAllText(mPath, texttowrite);
        }

        /// <summary>
        /// A max of 0, or one beyond the array length, dumps the whole array. Each byte is written
        /// as two hex digits. The 16th byte on a line ends that line, and the next line starts with
        /// three spaces, so 20 bytes give one line of 16 and a second line of 4.
        /// </summary>
        public void HexToLogger(byte[] sData, int max)
        {
            StringBuilder sb = new StringBuilder(sData.Length * 3);
            int linePos = 0;

            int end = max;
            if (end == 0 || end > sData.Length)
            {
                end = sData.Length;
            }

            for (int i = 0; i < end; i++)
            {
                if (++linePos > 15)
                {
                    sb.AppendFormat("{0:X2}\n   ", sData[i]);
                    linePos = 0;
                }
                else
                {
                    sb.AppendFormat("{0:X2} ", sData[i]);
                }
            }

            File.AppendAllText(mPath, sb.ToString() + "\n");
        }

        public void CommsSend(byte[] sData)
        {
            CommsSend(sData, sData.Length);
        }

        public void CommsSend(byte[] sData, int len)
        {
            if (rcvPtr > 0)
            {
                File.AppendAllText(mPath, "<rcv> ");
                HexToLogger(rcvBuffer, rcvPtr);
                rcvPtr = 0;
            }
            File.AppendAllText(mPath, "<snd> ");
            HexToLogger(sData, len);
        }

        /// <summary>
        /// Bytes past the 1024th before the next flush are dropped without notice.
        /// </summary>
        public void CommsReceive(byte c)
        {
            if (rcvPtr < rcvBuffer.Length)
            {
                rcvBuffer[rcvPtr++] = c;
            }
        }
    }
}
