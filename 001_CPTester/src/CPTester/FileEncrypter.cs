/*
 * Builds pairs of 8-byte TripleDES key halves and passes them, with a fixed 8-byte vector, to
 * Crypto's file encryption and decryption routines. Package keys come from a fixed string in
 * MakePackageKey. Password keys come from MakeKeyFromPassword, which either parses a '#'-prefixed
 * hex string or takes them from a SHA-1 hash. The password wrappers show a wait cursor on the main
 * form while they run. Decompress extracts a zip archive with SharpZipLib.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace CPTester
{
    public class FileEncrypter
    {
        public FileEncrypter()
        {
        }

        static public byte[] LoadInitialVector()
        {
            // A new array is returned on each call, so no caller can alter the vector others
            // receive, and its 8 bytes match the TripleDES block size.
            byte[] _iv = { (byte)0x92, (byte)0x57, (byte)0x16, (byte) 0x64, (byte)0x44, (byte)0x23, (byte)0x81, (byte)0x92 };
            return _iv;
        }

        static public void Encrypt(string source, string dest, byte[] key1, byte[] key2, ProgressBar bar)
        {
            Stopwatch st = new Stopwatch();
            byte[] byIV = FileEncrypter.LoadInitialVector();

            Crypto.TripleDesEncrypt(source, dest, key1, key2, byIV);
        }

        static public bool Decrypt(string source, string dest, byte[] key1, byte[] key2, ProgressBar bar)
        {
            bool rc = false;
            int len = FileEncrypter.LoadInitialVector().Length;
            byte[] byIV = FileEncrypter.LoadInitialVector();

            // First try and decrypt the sequence.
            Crypto.TripleDesDecrypt(source, dest, key1, key2, byIV);
            return rc;
        }

        static public void Decompress(string src, string dest)
        {
            FastZip fz = new FastZip();
            fz.ExtractZip(src, dest, null);
        }

        static void MakePackageKey(out byte[] k1, out byte[] k2)
        {
            k1 = new byte[8];
            k2 = new byte[8];
            string pw = "CHANGEME";
            
            for (int i = 0; i < 8; i++)
            {
                // Each char is cut to its low byte for k1, and k2 keeps only bits 1, 3, 5 and 7 of
                // that byte, e.g. 0x43 & 0xAA = 0x02. pw needs at least 8 chars.
                k1[i] = (byte)pw[i];
                k2[i] = (byte)(k1[i] & 0xAA);
            }


        }
        static public void PackageDecrypt(string src, string dest)
        {
            byte[] k1, k2;

            MakePackageKey(out k1, out k2);
            FileEncrypter.Decrypt(src, dest, k1, k2, null);
        }

        static public void PackageEncrypt(string src, string dest)
        {
            byte[] k1, k2;

            MakePackageKey(out k1, out k2);
            FileEncrypter.Encrypt(src, dest, k1, k2, null);
        }

        static public void MakeKeyFromPassword(string password, out byte[] key1, out byte[] key2)
        {
            // 33 characters starting with '#' means 32 hex digits follow: key1 is read from the
            // text after '#', and key2 from the text after its first 16 digits.
            if (password.Length == 8*4+1 && password[0] == '#')
            {
                key1 = TclInterpreter.Hex2Binary(password.Substring(1), 8, "0");
                key2 = TclInterpreter.Hex2Binary(password.Substring(1+8*2), 8, "0");
                return;
            }
            key1 = new byte[8];
            key2 = new byte[8];

            byte[] pwInBytes = new byte[password.Length];
            for (int counter = 0; counter < pwInBytes.Length; counter++)
            {
                // Each char's low byte is XORed with its index, e.g. "ab" gives 0x61 and 0x63, so
                // equal characters at different positions feed different bytes to the hash.
                pwInBytes[counter] = (byte)(((byte)password[counter]) ^ counter);
            }

            byte[] output;
            FormMain.crypt.SHA1Hash(pwInBytes, out output);

            // Hash bytes 0–7 become key1 and bytes 8–15 become key2.
            for (int i = 0; i < 8; i++)
            {
                key1[i] = output[i];
                key2[i] = output[i + 8];
            }

        }

        static public void EncryptWithPassword(string plainFile, string encFile, string password, ProgressBar bar)
        {
            FormMain.currentInstance.Cursor = Cursors.WaitCursor;

            byte[] k1, k2;
            MakeKeyFromPassword(password, out k1, out k2);
            Encrypt(plainFile, encFile, k1, k2, bar);

            FormMain.currentInstance.Cursor = Cursors.Default;
        }

        static public bool DecryptWithPassword(string encFile, string plainFile, string password, ProgressBar bar)
        {
            FormMain.currentInstance.Cursor = Cursors.WaitCursor;

            byte[] k1, k2;
            MakeKeyFromPassword(password, out k1, out k2);
            bool rc = Decrypt(encFile, plainFile, k1, k2, bar);

            FormMain.currentInstance.Cursor = Cursors.Default;
            return rc;
        }
    }
}
