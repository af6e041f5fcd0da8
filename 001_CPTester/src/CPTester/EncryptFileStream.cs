/*
 * Encrypts data written to a file and decrypts it for reading with TripleDES, using a 16-byte key
 * built from the main form's encKeyA and encKeyB and the fixed vector from
 * FileEncrypter.LoadInitialVector. A writer must call Open before any Write and Close at the end,
 * while GetEncryptedReader uses the same key and vector to read such a file back.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace CPTester
{
    public class EncryptFileStream
    {
        CryptoStream encStream;
        FileStream fout;
        TripleDES des;

        public EncryptFileStream()
        {
        }

        public void Open(string outName)
        {
            fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate keeps an existing file's contents, so truncating stops bytes of an
            // older, longer file from trailing the new ciphertext.
            fout.SetLength(0);

            // Derive our key material
            byte[] key = new byte[16];
            // encKeyA goes at offset 0 and encKeyB at offset 8, so two 8-byte halves fill the
            // 16-byte two-key TripleDES key.
            FormMain.currentInstance.encKeyA.CopyTo(key, 0);
            FormMain.currentInstance.encKeyB.CopyTo(key, 8);

            des = new TripleDESCryptoServiceProvider();
            encStream = new CryptoStream(fout, des.CreateEncryptor(key, FileEncrypter.LoadInitialVector()), CryptoStreamMode.Write);
        }

        public void Close()
        {
            // The CryptoStream is closed first so its last padded block reaches the file before
            // the file itself is closed.
            encStream.Close();
            fout.Close();
        }

        public void Write(byte[] bin, long len)
        {
            // Only the first len bytes of bin are encrypted, with len cast to int.
            encStream.Write(bin, 0, (int)len);
        }

        public void Write(string str)
        {
            byte[] bin = TclInterpreter.String2Byte(str);
            encStream.Write(bin, 0, bin.Length);
        }

        public void WriteLine(string str)
        {
            Write(str + "\n");
        }

        static public StreamReader GetEncryptedReader(string fileName)
        {
            FileStream fin = File.Open(fileName, FileMode.Open);

            byte[] key = new byte[16];
            FormMain.currentInstance.encKeyA.CopyTo(key, 0);
            FormMain.currentInstance.encKeyB.CopyTo(key, 8);

            TripleDES des = new TripleDESCryptoServiceProvider();
            CryptoStream encStream;

            encStream = new CryptoStream(fin, des.CreateDecryptor(key, FileEncrypter.LoadInitialVector()), CryptoStreamMode.Read);
            return new StreamReader(encStream);
        }

    }
}
