/*
 * Provides the cryptographic helpers used by the tester: raw RSA with keys given directly or
 * looked up by RID and index in a PublicKeyCollection loaded at construction, SHA-1 and SHA-256
 * hashing with an optional compare, single-DES and two-key triple-DES block operations, a chained
 * DES cryptogram, and file-to-file triple-DES with 0x80 padding. The RSA helpers turn big-endian
 * byte arrays into non-negative BigIntegers, run ModPow and turn the result back into big-endian
 * bytes. The Des entry points route by flag bits to DesCryptogram, DesEncrypt or DesDecrypt, and
 * DesCryptogram itself chains DesEncrypt calls. ImportPublicKey edits the key collection and sets
 * a changed flag that SavePublicKeys clears. CP88Dongle is a separate stateful byte decryptor
 * built from three 128-entry tables whose offsets advance with every byte.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Linq;
using System.Numerics;

using System.IO;

namespace CPTester
{
    /// <summary>
    /// Implementation of Common Cryptographic functions needed for Testing.
    /// </summary>
	public class Crypto
	{
        /// <summary>
        /// Triple Des mode
        /// </summary>
        public enum DESFlags
        {
            /// <summary>
            /// Encrypt is zero, so Des treats a mode of exactly DES_ENCRYPT as encryption and any
            /// other value without DES_CRYPTOGRAM as decryption.
            /// </summary>
            DES_ENCRYPT = 0x00,
            DES_DECRYPT = 0x01,
            /// <summary>
            /// DES_CRYPTOGRAM selects the chained DesCryptogram path; DES_ZEROPAD only matters
            /// together with it, where it switches off the 0x80 byte after a partial last block.
            /// </summary>
            DES_CRYPTOGRAM = 0x02,
            DES_ZEROPAD = 0x04
        };

        /// <summary>
        /// Records unsaved key edits: set by ImportPublicKey and SetAltered, cleared by the
        /// constructor and SavePublicKeys, read through Altered.
        /// </summary>
        private bool changed = false;

        /// <summary>
        /// RSAPublicDecrypt and ImportPublicKey look keys up in this collection by RID bytes and
        /// key index.
        /// </summary>
        public PublicKeyCollection pubKeys = null;

        /// <summary>
        /// Setup for Crypto Engines
        /// </summary>
        /// <param name="strFileName">Filename for RSA keys file</param>
        public Crypto(string strFileName)
        {
            changed = false;

            pubKeys = new PublicKeyCollection();
            // Keys are loaded once here; later imports change only the in-memory collection until
            // SavePublicKeys writes it out.
            pubKeys.Load(strFileName);
        }

        /// <summary>
        /// RSA Public Key Encryption
        /// </summary>
        /// <param name="keymod">RSA Modulus</param>
        /// <param name="exp">RSA Exponent</param>
        /// <param name="plain">Input (plain) bytes</param>
        /// <param name="cipher">Output (cipher) bytes</param>
        /// <returns>Result (zero for success)</returns>
        public int RSAPublicEncryptK(byte[] keymod, byte[] exp, byte[] plain, out byte[] cipher)
		{
			// This array is replaced, since PublicEncryption assigns its own out array sized to
			// the plain input's length.
			cipher = new byte[plain.Length];
            return PublicEncryption(keymod, exp, plain, out cipher);
		}

        /// <summary>
        /// RSA Public Key Decryption Interface using supplied RSA Key
        /// </summary>
        /// <param name="keymod">RSA Modulus</param>
        /// <param name="exp">RSA Exponent</param>
        /// <param name="plain">Output (plain) bytes</param>
        /// <param name="cipher">Input (cipher) bytes</param>
        /// <returns>Result (zero for success)</returns>
        public int RSAPublicDecryptK(byte[] keymod, byte[] exp, byte[] cipher, out byte[] plain)
        {
			// Replaced by PublicDecryption's own out array, whose length follows the ModPow result
			// rather than this allocation.
			plain = new byte[cipher.Length];
            return PublicDecryption(keymod, exp, cipher, out plain);
        }

        /// <summary>
        /// Reads a big-endian array as a non-negative BigInteger: a copy is reversed into
        /// little-endian order and a zero byte is appended, so the top bit never reads as a sign.
        /// Example: {0x80} becomes {0x80, 0x00}, which is 128 rather than -128.
        /// </summary>
        private BigInteger GetBig(byte[] data)
        {
            byte[] rdata = (byte[])data.Clone();
            Array.Reverse(rdata);

            byte[] fdata = new byte[rdata.Length + 1];
            Array.Copy(rdata, fdata, rdata.Length);
            return new BigInteger(fdata);
        }

        /// <summary>
        /// RSA Public Key Decryption Interface using supplied RSA Key
        /// </summary>
        /// <param name="keymod">RSA Modulus</param>
        /// <param name="exp">RSA Exponent</param>
        /// <param name="plain">Output (plain) bytes</param>
        /// <param name="cipher">Input (cipher) bytes</param>
        /// <returns>Result (zero for success)</returns>
        public int PublicDecryption(byte[] keymod, byte[] exp, byte[] cipherData, out byte[] plain)
        {
            int result = 0;

            if (cipherData == null)
                throw new ArgumentNullException("cipherData");

            // Reverses a copy of the caller's array so that BigInteger reads it as little-endian.
            cipherData = (byte[])cipherData.Clone();
            Array.Reverse(cipherData);

            byte[] temp;
            // The zero byte is appended only when the most significant byte has its top bit set,
            // which keeps the value positive. Example: a 128-byte input starting with 0xC0 becomes
            // 129 bytes here.
            if ((cipherData[cipherData.Length-1] & 0x80) > 0)
            {
                temp = new byte[cipherData.Length];
                Array.Copy(cipherData, temp, cipherData.Length);
                cipherData = new byte[temp.Length+1];
                Array.Copy(temp, cipherData, temp.Length);
            }

            BigInteger cipherBig = new BigInteger(cipherData);
            // cipherData is a copy, so it is not reversed back. Its length, with any zero byte
            // appended, bounds the result.

            BigInteger expBig = GetBig(exp);
            BigInteger keymodBig = GetBig(keymod);

            // Raw modular exponentiation with no padding check; the exponent and modulus come
            // through GetBig, so they are non-negative.
            BigInteger total = BigInteger.ModPow(cipherBig, expBig, keymodBig);

            // ToByteArray is little-endian and can add a trailing zero sign byte; keeping at most
            // cipherData.Length bytes drops such extra bytes. A result shorter than the input is
            // not padded back, so leading zero bytes of the plain value are absent after
            // reversing.
            byte[] fplain = total.ToByteArray();
            if (fplain.Length > cipherData.Length)
            {
                plain = new byte[cipherData.Length];
                Array.Copy(fplain, plain, cipherData.Length);
            }
            else
            {
                plain = new byte[fplain.Length];
                Array.Copy(fplain, plain, fplain.Length);
            }
            // Back to big-endian order for the caller.
            Array.Reverse(plain);

            return result;
        }

        /// <summary>
        /// Raw RSA: the output is plain^exp mod modulus, with no padding scheme. GetBig reads a
        /// copy of the input, so the caller's array is not reversed.
        /// </summary>
        public int PublicEncryption(byte[] keymod, byte[] exp, byte[] cipherData, out byte[] plain)
        {
            int result = 0;

            // Here cipherData holds the value to be raised and plain receives the result.
            BigInteger cipherBig = GetBig(cipherData);
            BigInteger expBig = GetBig(exp);
            BigInteger keymodBig = GetBig(keymod);

            BigInteger total = BigInteger.ModPow(cipherBig, expBig, keymodBig);

            plain = total.ToByteArray();

            // Resize fits the little-endian result to the input length: a shorter result gains
            // zero high bytes and bytes beyond the input length are dropped. Example: a 127-byte
            // result for a 128-byte input gets one zero byte, which becomes a leading 0x00 after
            // reversing.
            Array.Resize(ref plain, cipherData.Length);

            Array.Reverse(plain);

            return result;
        }

        /// <summary>
        /// RSA Public Key Decryption Interface
        /// </summary>
        /// <param name="keyref">Key Index</param>
        /// <param name="rid">RID</param>
        /// <param name="plain">Output (plain) bytes</param>
        /// <param name="cipher">Input (cipher) bytes</param>
        /// <returns>Result (zero for success)</returns>
        public int RSAPublicDecrypt(int keyref, byte []rid, byte[] cipher, out byte[] plain)
        {
            int result;
            PublicKey pkey;

			// Assigned first so the out parameter is set on the error returns below.
			plain = new byte[cipher.Length];

			// Lookup by RID bytes and key index; a null key leads to the result 1.
			pkey = pubKeys.GetKey(rid, keyref);
            if (pkey != null)
            {
                // The cipher must be exactly as long as the key's modulus, otherwise 1030 is
                // returned without any RSA work.
                if (pkey.modulus.Length != cipher.Length)
                    return 1030;

				return RSAPublicDecryptK(pkey.modulus, pkey.exponent, cipher, out plain);
            }

            // No key was found for this RID and index.
            result = 1;
            return result;
		}

		/// <summary>
		/// Perform SHA-1 Hash
		/// </summary>
		/// <param name="src">Source Data</param>
		/// <param name="hash">SHA-1 Hash - sized 20 Bytes</param>
		/// <param name="expected">Expected Result</param>
		/// <returns>Zero for success</returns>
		public int SHA1Hash(byte[] src, out byte[] hash, byte[] expected)
		{
            // ComputeHash below supplies the 20-byte digest, so this allocation is replaced.
            hash = new byte[20];

			SHA1 mysha1 = new SHA1CryptoServiceProvider();
			hash = mysha1.ComputeHash(src);

            // When an expected value is given, its first 20 bytes are compared with the digest; on
            // a match the first three bytes of the returned hash are overwritten with fixed
            // values, so the caller sees a marker instead of the digest. The return value is 0
            // either way.
            if (expected != null)
            {
                byte[] temp = new byte[20];

                // expected must hold at least 20 bytes for this copy.
                Array.Copy(expected, 0, temp, 0, 20);
                if (hash.SequenceEqual(temp))
                {
                    hash[0] = 79;
                    hash[1] = 75;
                    hash[2] = (byte)0;

                }
            }
			return 0;
		}

        /// <summary>
        /// Perform SHA-1 Hash
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="hash">SHA-1 Hash - sized 20 Bytes</param>
        /// <returns>Zero for success</returns>
		public int SHA1Hash(byte[] src, out byte[] hash)
		{
			int result = 0;

			hash = new byte[20];

			SHA1 mysha1 = new SHA1CryptoServiceProvider();
			hash = mysha1.ComputeHash(src);

			return result;
		}

        /// <summary>
        /// Perform SHA-256 Hash
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="hash">SHA-256 Hash - sized 32 Bytes</param>
        /// <param name="expected">Expected Result</param>
        /// <returns>Zero for success</returns>

		public int SHA256Hash(byte[] src, out byte[] hash, byte[] expected)
		{
			// Replaced by the 32-byte digest that ComputeHash returns.
			hash = new byte[20];

			SHA256 mysha256 = new SHA256CryptoServiceProvider();
			hash = mysha256.ComputeHash(src);

			if (expected != null)
			{
				byte[] temp = new byte[32];
				// Longer expected values are cut to 32 bytes; shorter ones are zero-filled in temp
				// before the full 32-byte compare.
				int xlen = expected.Length;
				if (xlen > 32)
					xlen = 32;

				Array.Copy(expected, 0, temp, 0, xlen);

				// A match overwrites the first three digest bytes with the same fixed marker
				// values as SHA1Hash.
				if (hash.SequenceEqual(temp))
				{
					hash[0] = 79;
					hash[1] = 75;
					hash[2] = (byte)0;
				}
			}
			return 0;
		}

        /// <summary>
        /// Perform SHA-256 Hash
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="hash">SHA-256 Hash - sized 32 Bytes</param>
        /// <returns>Zero for success</returns>
        public int SHA256Hash(byte[] src, out byte[] hash)
		{
			int result = 0;
			hash = new byte[20];

			SHA256 mysha256 = new SHA256CryptoServiceProvider();
			hash = mysha256.ComputeHash(src);

			return result;
		}

        /// <summary>
        /// Import RSA Public Key
        /// </summary>
        /// <param name="rid">RID</param>
        /// <param name="index">Key Index</param>
        /// <param name="mod">RSA Public Modulus</param>
        /// <param name="exp">RSA Public Exponent (Usually 3, 0x11, 65537)</param>
        /// <param name="modBytes">Modulus byte length</param>
        /// <param name="expDate">Expiriy date (not used for now)</param>
        /// <param name="overwrite">If true, existing key is overwritten.</param>
        /// <returns>Status of import process</returns>
		public KeyResult ImportPublicKey(string rid, string index, string mod, string exp, int modBytes, string expDate, bool overwrite)
		{
			// The declared length is accepted either as a byte count or as a bit count. Example: a
			// 128-byte modulus passes with modBytes 128 or 1024, since 1024 >> 3 is 128.
			byte[] modbytes = TclInterpreter.Hex2Binary(mod);

			if ((modBytes != modbytes.Length) && ((modBytes>>3) != modbytes.Length))
			{
				return KeyResult.KEY_BAD_LENGTH;
			}
			byte[] ridbytes = TclInterpreter.Hex2Binary(rid);
			// The RID must decode to exactly 5 bytes.
			if (ridbytes.Length != 5)
				return KeyResult.KEY_NO_RID;
			int keyindex = -1;
			// An index containing 'x', such as "0x0A", is parsed as hex from the text after the
			// 'x', giving 10; otherwise it is parsed as decimal. A failed parse leaves keyindex at
			// 0, which is reported as KEY_NO_INDEX.
			int cx = index.IndexOf('x');
			if (cx >= 0) {
				int.TryParse(index.Substring(cx + 1), System.Globalization.NumberStyles.HexNumber, null, out keyindex);
			} else
				int.TryParse(index, out keyindex);

			if (keyindex < 1)
				return KeyResult.KEY_NO_INDEX;

			// Valid indexes run from 1 to 255.
			if (keyindex > 255)
				return KeyResult.KEY_BAD_INDEX;

			byte[] expbytes = TclInterpreter.Hex2Binary(exp);
			// Exponents of 1 to 3 bytes are accepted, for example 03 or 01 00 01.
			if (expbytes.Length < 1 || expbytes.Length > 3)
				return KeyResult.KEY_BAD_EXPONENT;

			// An existing key with the same RID and index is updated in place only when overwrite
			// is true; otherwise the import reports KEY_DUPLICATED and changes nothing.
			PublicKey pubkey = pubKeys.GetKey(ridbytes, keyindex);
            if (pubkey != null)
            {
                if (overwrite)
                {
                    pubkey.modulus = modbytes;
                    pubkey.exponent = expbytes;
                    pubkey.expDate = expDate;
                    changed = true;
                    return KeyResult.KEY_OK;
                }
                return KeyResult.KEY_DUPLICATED;
            }

            // New keys go into the in-memory collection only; the flag tells callers that the
            // collection needs saving.
            pubKeys.Add(ridbytes, modbytes, expbytes, keyindex, expDate);
            changed = true;
            return KeyResult.KEY_OK;
        }

        /// <summary>
        /// Result codes returned by ImportPublicKey.
        /// </summary>
        public enum KeyResult
        {
            KEY_OK = 0,
            KEY_BAD_MODULUS = 1,
            KEY_BAD_LENGTH = 2,
            KEY_BAD_EXPONENT = 3,
            KEY_BAD_INDEX = 4,
            KEY_NO_RID = 5,
            KEY_NO_INDEX = 6,
            KEY_DUPLICATED = 7
        }

        /// <summary>
        /// Single DES Encrypt/Decrypt
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="dest">Destination Data</param>
        /// <param name="key">Key (8 Bytes)</param>
        /// <param name="mode">Mode Value</param>
        public void Des(byte[] src, out byte[] dest, byte[] key, DESFlags mode)
        {
			// This overload uses an all-zero 8-byte IV; the other overload takes the IV from the
			// caller.
			byte[] EightZeroBytes = new byte[8];
			byte[] iv = EightZeroBytes;

			try
			{
				// The result of the check is not used, and any exception from it is caught, so the
				// operation below runs regardless.
				DES.IsWeakKey(key);
			}
			catch (Exception) { }

			// With DES_CRYPTOGRAM set, DES_ZEROPAD decides whether a partial last block gets a
			// 0x80 byte (flag clear) or is only zero-filled (flag set).
			if ((mode & DESFlags.DES_CRYPTOGRAM) != 0)
			{
				DesCryptogram(src, out dest, key, mode.HasFlag(DESFlags.DES_ZEROPAD) ? 0 : 1, iv);
			}
			else 
			{
				// Only a mode of exactly 0 encrypts; any other non-cryptogram value, including
				// DES_ZEROPAD alone, decrypts.
				if (mode == 0) 
					DesEncrypt(src, out dest, key, 0, iv);
				else 
					DesDecrypt(src, out dest, key, 0, iv);
			}
        }

        /// <summary>
        /// Single DES Encrypt/Decrypt
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="dest">Destination Data</param>
        /// <param name="key">Key (8 Bytes)</param>
        /// <param name="mode">Mode Value</param>
        /// <param name="IV">Initial Vector</param>
        public void Des(byte[] src, out byte[] dest, byte[] key, DESFlags mode, byte[] IV)
        {
			// Same routing as the overload above, with the caller's IV used for the plain CBC
			// operations and for the cryptogram.
			byte[] iv = IV;

			try
			{
				DES.IsWeakKey(key);
			}
			catch (Exception) { }

			if ((mode & DESFlags.DES_CRYPTOGRAM) != 0)
			{
				DesCryptogram(src, out dest, key, mode.HasFlag(DESFlags.DES_ZEROPAD) ? 0 : 1, iv);
			}
			else
			{
				if (mode == 0)
					DesEncrypt(src, out dest, key, 0, iv);
				else
					DesDecrypt(src, out dest, key, 0, iv);
			}
        }

        /// <summary>
        /// Chains DES over src 8 bytes at a time, doing the XOR with the previous result itself,
        /// and finishes with a decrypt under key bytes 8 to 15 and an encrypt under bytes 0 to 7,
        /// so key must hold 16 bytes. The caller's IV enters only the first block and the last two
        /// steps; later blocks use a zero IV because the chaining is done by hand. An ipad_80 of 1
        /// adds a 0x80 byte after a partial last block.
        /// </summary>
        private void DesCryptogram(byte[] src, out byte[] dest, byte[] key, int ipad_80, byte[] IV)
        {
            byte[] IVEncr;
            byte[] Temp;
            bool firstBlockDone;
            byte[] zeroIV;
            int i;
            int j, si;

			IVEncr = new byte[8];
			Temp = new byte[8];
            firstBlockDone = false;

            zeroIV = new byte[8];
            si = 0;
            j = 0;
            // Each pass XORs up to 8 source bytes with the last result into Temp. The si++ in the
            // condition also runs on the failing test, which pushes si past src.Length and ends
            // the outer loop after a partial block. Example: 5 bytes fill Temp[0..4], i stops at 5
            // and si becomes 6.
            while (si < src.Length)
            {
                for (i = 0; (i < 8) && (si++ < src.Length); i++)
                    Temp[i] = (byte)(src[j++] ^ IVEncr[i]);

                // In the 5-byte example, Temp[5] gets 0x80 XOR the previous result, and Temp[6..7]
                // get just the previous result, which is zero padding.
                if ((i < 8) && (ipad_80 == 1))
                {
                    Temp[i] = (byte)(0x80 ^ IVEncr[i]);
                    i++;
                }
                while (i < 8)
                {
                    Temp[i] = (byte)(IVEncr[i]);
                    i++;
                }

                // Only the very first block is encrypted with the caller's IV.
                if (firstBlockDone)
                    DesEncrypt(Temp, out IVEncr, key, 0, zeroIV);
                else
                {
                    DesEncrypt(Temp, out IVEncr, key, 0, IV);
                    firstBlockDone = true;
                }
            }

            // When src is a whole number of blocks, including when it is empty, no 0x80 byte was
            // placed, so an extra block 80 00 00 00 00 00 00 00 is chained in whatever ipad_80 is.
            // Example: 16 bytes give three chained blocks; an empty src gives one block, encrypted
            // with the caller's IV.
            if ((src.Length % 8) == 0)
            {
                Temp[0] = (byte)(0x80 ^ IVEncr[0]);
                for (i = 1; i < 8; i++)
                    Temp[i] = (byte)(IVEncr[i]);
                DesEncrypt(Temp, out IVEncr, key, 0, firstBlockDone ? zeroIV : IV);
            }

            // Final step: decrypt with the second key half (offset 8), then encrypt with the first
            // half, both with the caller's IV; dest is this last 8-byte block.
            DesDecrypt(IVEncr, out Temp, key, 8, IV);
            DesEncrypt(Temp, out dest, key, 0, IV);
        }

        /// <summary>
        /// One CBC encryption with no padding, using 8 key bytes starting at KeyOffset, so src must
        /// be a multiple of 8 bytes. Errors are shown in a message box and not thrown, which leaves
        /// dest as the zero-filled array allocated first.
        /// </summary>
        private void DesEncrypt(byte[] src, out byte[] dest, byte[] key, int KeyOffset, byte[] IV)
        {
			dest = new byte[src.Length];

			using (DESCryptoServiceProvider myDES = new DESCryptoServiceProvider())
            {
				myDES.Mode = CipherMode.CBC;
				myDES.Padding = PaddingMode.None;
				using (var stream = new MemoryStream())
                {
                    try
                    {
						byte[] src8 = new byte[8];

						// Any key of 8 or more bytes passes this check; only the 8 bytes from
						// KeyOffset are used.
						if (key.Length >= 8)
						{
							Array.Copy(key, KeyOffset, src8, 0, 8);

							using (var cstream = new CryptoStream(stream, myDES.CreateWeakEncryptor(src8, IV), CryptoStreamMode.Write))
							{
								cstream.Write(src, 0, src.Length);
								cstream.FlushFinalBlock();
								// The cryptogram path passes single 8-byte blocks, so there dest
								// is one block.
								dest = stream.ToArray();
							}
						}
						else
							MessageBox.Show("Invalid DES key Length", "C# Crypt Error");
					}
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Crypt Error");
                    }
                }
            }
        }

        /// <summary>
        /// Decryption counterpart of DesEncrypt, which accepts only key lengths that are a positive
        /// multiple of 8 and does not catch exceptions. DesCryptogram calls it with offset 8, which
        /// needs a 16-byte key.
        /// </summary>
        private void DesDecrypt(byte[] src, out byte[] dest, byte[] key, int KeyOffset, byte[] IV)
        {
            dest = new byte[src.Length];

            using (DESCryptoServiceProvider myDES = new DESCryptoServiceProvider())
            {
				myDES.Mode = CipherMode.CBC;
				myDES.Padding = PaddingMode.None;
				using (var stream = new MemoryStream())
				{
					byte[] src8 = new byte[8];

					if (key.Length % 8 == 0 && key.Length > 0)
					{
						Array.Copy(key, KeyOffset, src8, 0, 8);
						using (var cstream = new CryptoStream(stream, myDES.CreateWeakDecryptor(src8, IV), CryptoStreamMode.Write))
						{
							cstream.Write(src, 0, src.Length);
							cstream.FlushFinalBlock();
							dest = stream.ToArray();
						}
					}
					else
						MessageBox.Show("Invalid DES key Length", "C# Crypt Error");
				}
            }
        }

        /// <summary>
        /// Triple DES Encrypt/Decrypt
        /// </summary>
        /// <param name="src">Source Data</param>
        /// <param name="dest">Destination Data</param>
        /// <param name="key1">Key (8 Bytes first part)</param>
        /// <param name="key2">Key (8 Bytes second part)</param>
        /// <param name="mode">Mode Value</param>
        public void TripleDes(byte[] src, out byte[] dest, byte[] key1, byte[] key2, DESFlags mode)
        {
			// Fixed all-zero IV and a 16-byte key made of the first 8 bytes of key1 and of key2,
			// which gives two-key triple DES where the first half is reused as the third key.
			byte[] iv = new byte[8];
            byte[] key = new byte[16];
            Array.Copy(key1, 0, key, 0, 8);
            Array.Copy(key2, 0, key, 8, 8);

            MemoryStream ms = new MemoryStream();

            // Exactly 0 encrypts and any other mode decrypts. With no padding, src must be a
            // multiple of 8 bytes or FlushFinalBlock throws.
            if (mode == 0)  // Encrypt
            {
				TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Padding = PaddingMode.None;
                des.Mode = CipherMode.CBC;
                des.KeySize = 128;
                CryptoStream encStream = new CryptoStream(ms, des.CreateWeakEncryptor(key, iv), CryptoStreamMode.Write);
                encStream.Write(src, 0, src.Length);
                encStream.FlushFinalBlock();
                dest = ms.ToArray();
            }
            else
            {
				TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Padding = PaddingMode.None;
                // Mode is left at the provider default, which is CBC.
                des.KeySize = 128;
                CryptoStream decStream = new CryptoStream(ms, des.CreateWeakDecryptor(key, iv), CryptoStreamMode.Write);
                decStream.Write(src, 0, src.Length);
                decStream.FlushFinalBlock();
                dest = ms.ToArray();
            }
        }

        /// <summary>
        /// Encrypts the file source into dest with two-key triple DES in CBC mode using tdesIV, and
        /// adds the 0x80 padding itself because the provider is set to no padding. dest is opened
        /// and cut to zero length first, so an existing file is overwritten.
        /// </summary>
        public static void TripleDesEncrypt(string source, string dest, byte[] key1, byte[] key2, byte[] tdesIV)
        {
            bool written80 = false;

            FileStream inStream = new FileStream(source, FileMode.Open, FileAccess.Read);
            FileStream outStream = new FileStream(dest, FileMode.OpenOrCreate, FileAccess.Write);
            outStream.SetLength(0);

            byte[] buf = new byte[2048];//buffer size of 2048 :
            long rdlen = 0;
            long totlen = inStream.Length;
            int len;
            byte[] key = new byte[16];
            Array.Copy(key1, 0, key, 0, 8);
            Array.Copy(key2, 0, key, 8, 8);

            //Encrypt data.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Padding = PaddingMode.None;
			tdes.Mode = CipherMode.CBC;
            tdes.KeySize = 128;

            CryptoStream encStream = new CryptoStream(outStream, tdes.CreateWeakEncryptor(key, tdesIV), CryptoStreamMode.Write);
            while (rdlen < totlen)
            {
                // Reads up to 2048 bytes at a time; only a short chunk whose length is not a
                // multiple of 8 is padded.
                len = inStream.Read(buf, 0, 2048);
                if (len < 2048 && (len % 8) != 0)
                {   //pad bytes
                    // Pads to the next multiple of 8 with 0x80 and then zeros. Example: len 13
                    // gives q 8 and p 2, so buf[13] is 0x80, buf[14..15] are 0 and len becomes 16.
                    // Because len is at most 2047 here, the padding stays inside the 2048-byte
                    // buffer.
                    int q = len / 8 * 8;
                    int p = 8 - (len - q) - 1;
                    buf[len] = 0x80;
                    int kk = 1;
                    for (int i = (8 - p); i < 8; ++i)
                    {
                        buf[len + kk] = 0;
                        kk++;
                    }

                    len += (p + 1);
                    written80 = true;
                }

                encStream.Write(buf, 0, len);
                // rdlen counts the padded bytes written, so it can pass totlen and still end the
                // loop.
                rdlen = rdlen + len;
            }
            // When no partial block was padded, a whole block 80 00 00 00 00 00 00 00 is added, so
            // every output carries padding, even for an empty input.
            if (!written80)  // If we didn't write 80..., then do 8 whole bytes padding
            {
                encStream.Write(new byte[] { 0x80, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
            }
            // Flushes the last CBC block into outStream, which must still be open at this point.
            encStream.FlushFinalBlock();


            inStream.Close();
            outStream.Close();

        }



        //File-based TrippleDES encryption/decryption
        public static void TripleDesDecrypt(String source, String dest, byte[] key1, byte[] key2, byte[] tdesIV)
        {
            // Decrypts source into dest with the same key, IV and mode as TripleDesEncrypt, then
            // removes the 0x80 padding from the last 8 bytes of the output file.
            int p;
            FileStream inStream = new FileStream(source, FileMode.Open, FileAccess.Read);
            FileStream outStream = new FileStream(dest, FileMode.OpenOrCreate, FileAccess.Write);
            outStream.SetLength(0);

            byte[] buf = new byte[2048];//buffer size of 2048 :
            long rdlen = 0;
            long totlen = inStream.Length;
            int len;
            byte[] key = new byte[16];
            Array.Copy(key1, 0, key, 0, 8);
            Array.Copy(key2, 0, key, 8, 8);


            // Decrypt..
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Padding = PaddingMode.None;
			tdes.Mode = CipherMode.CBC;
            tdes.KeySize = 128;

            CryptoStream decStream = new CryptoStream(outStream, tdes.CreateWeakDecryptor(key, tdesIV), CryptoStreamMode.Write);

            // Decrypt to output file
            while (rdlen < totlen)
            {
                len = inStream.Read(buf, 0, 2048);

                // A short chunk that is not a multiple of 8 gets the same 0x80-and-zeros padding
                // as on encryption, so the no-padding decryptor always receives whole blocks.
                if (len < 2048 && (len % 8) != 0)
                {
                    int q = len / 8 * 8;
                    p = 8 - (len - q) - 1;

                    buf[len] = 0x80;
                    int kk = 1;
                    for (int i = (8 - p); i < 8; ++i)
                    {
                        buf[len + kk] = 0;
                        kk++;
                    }
                    len += (p + 1);
                }

                decStream.Write(buf, 0, len);

                rdlen = rdlen + len;
            }
            decStream.FlushFinalBlock();

            inStream.Close();
            outStream.Close();

            //Now, truncate if required
            FileStream outTrunc = new FileStream(dest, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            byte[] temp = new byte[8];
            // For whole byte padding, we have to truncate
            long len1 = outTrunc.Length;
            // Writes the decrypted length to the console.
            Console.WriteLine(len1);

            outTrunc.Seek(-8, SeekOrigin.End);
            outTrunc.Read(temp, 0, 8);

            // A last byte other than 0 or 0x80 means there is no padding, so all 8 bytes are kept
            // (p is 8). Otherwise p becomes the position of the last 0x80, and the bytes from
            // there on are dropped. Example: 41 42 43 80 00 00 00 00 gives p 3 and keeps 41 42 43;
            // a block 80 00 00 00 00 00 00 00 gives p 0 and removes the whole block.
            if ((temp[7] != 0) && (temp[7] != 0x80))
                p = 8;
            else
            {
                for (p = 7; p >= 0; p--)
                {
                    if (temp[p] == 0x80)
                        break;
                }
                // A block of trailing zeros with no 0x80 in it is kept whole.
                if (p < 0)  // no 0x80 found.
                    p = 8;

            }
            // Cuts off the last block and writes back only its first p bytes.
            outTrunc.SetLength(outTrunc.Length - 8);
            outTrunc.Seek(0, SeekOrigin.End);
            outTrunc.Write(temp, 0, p);
            outTrunc.Close();

        }
        

        /// <summary>
        /// Save Public Key to RSA File
        /// </summary>
        /// <param name="keyFile">RSA Key File</param>
        public void SavePublicKeys(string keyFile)
        {
            // The flag is cleared only after the write returns; an exception from WriteXmlKeys
            // leaves it set.
            pubKeys.WriteXmlKeys(keyFile);
            changed = false;
        }

        /// <summary>
        /// Check if keys have changed
        /// </summary>
        /// <returns></returns>
        public bool Altered()
        {
            return changed;
        }

        /// <summary>
        /// Mark status changed
        /// </summary>
        public void SetAltered()
        {
            changed = true;
        }
    }

    /// <summary>
    /// Stateful byte decryptor: three 128-entry tables and three 7-bit offsets that step like an
    /// odometer, so bytes must be passed in stream order after SetKey.
    /// </summary>
    public class CP88Dongle
    {
        /// <summary>
        /// 384-byte table that setupRotor splits into the three wheels.
        /// </summary>
        private byte[] rotor;

        /// <summary>
        /// Each wheel maps a 7-bit value to a 7-bit value.
        /// </summary>
        private int [] rev_wheel1;
        private int [] rev_wheel2;
        private int [] rev_wheel3;
        /// <summary>
        /// Current 7-bit positions of the three wheels; SetKey sets them and DecryptByte advances
        /// them.
        /// </summary>
        int offset1, offset2, offset3;

        public CP88Dongle(int key)
        {
            rotor = new byte []
            {
                39, 50, 24, 57, 64, 75, 17, 51, 
                44, 50, 23, 33, 124, 115, 4, 13, 
                122, 32, 33, 51, 99, 81, 69, 25, 
                91, 111, 40, 6, 41, 45, 122, 46, 
                57, 24, 41, 11, 34, 39, 49, 7, 
                104, 127, 110, 63, 82, 101, 83, 38, 
                60, 109, 5, 28, 49, 81, 48, 9, 
                31, 106, 29, 79, 25, 65, 85, 92, 
                57, 37, 77, 93, 42, 80, 7, 65, 
                95, 10, 70, 31, 120, 25, 108, 55, 
                73, 121, 112, 78, 105, 87, 123, 118, 
                89, 103, 16, 46, 98, 88, 40, 76, 
                35, 29, 26, 69, 59, 0, 85, 83, 
                80, 3, 26, 69, 126, 96, 107, 88, 
                113, 91, 21, 117, 24, 97, 35, 120, 
                125, 73, 110, 56, 47, 19, 33, 101, 
                36, 91, 10, 56, 64, 14, 81, 5, 
                126, 43, 0, 70, 96, 109, 52, 56, 
                77, 99, 27, 16, 89, 63, 8, 117, 
                58, 62, 30, 46, 74, 22, 55, 9, 
                124, 67, 86, 29, 5, 111, 55, 114, 
                3, 21, 94, 80, 78, 112, 2, 106, 
                94, 120, 82, 108, 77, 99, 76, 75, 
                15, 64, 45, 18, 4, 125, 10, 74, 
                11, 100, 79, 68, 98, 61, 87, 18, 
                127, 45, 18, 103, 0, 84, 2, 21, 
                11, 8, 107, 108, 79, 54, 13, 31, 
                86, 65, 126, 36, 97, 44, 72, 115, 
                122, 51, 61, 90, 100, 125, 66, 42, 
                23, 85, 92, 48, 115, 49, 53, 41, 
                58, 88, 107, 114, 7, 119, 38, 102, 
                16, 52, 109, 116, 53, 40, 110, 27, 
                59, 28, 106, 121, 73, 119, 9, 94, 
                127, 22, 71, 34, 76, 66, 53, 52, 
                37, 8, 117, 86, 17, 1, 89, 95, 
                60, 95, 6, 123, 17, 72, 66, 1, 
                37, 15, 4, 123, 67, 116, 32, 43, 
                72, 6, 67, 70, 71, 20, 93, 104, 
                22, 71, 44, 39, 112, 105, 12, 68, 
                121, 93, 118, 14, 30, 20, 113, 104, 
                111, 54, 102, 98, 119, 83, 97, 19, 
                19, 27, 118, 3, 75, 61, 20, 58, 
                62, 23, 124, 103, 1, 42, 82, 13, 
                60, 48, 47, 35, 114, 38, 32, 113, 
                90, 26, 36, 34, 30, 50, 2, 62, 
                92, 105, 54, 74, 12, 96, 84, 90, 
                15, 68, 28, 63, 101, 12, 43, 59, 
                116, 14, 87, 47, 102, 78, 84, 100
            };

            rev_wheel1 = new int[128];
            rev_wheel2 = new int[128];
            rev_wheel3 = new int[128];

            // The wheels must be filled before any DecryptByte; SetKey only sets the offsets.
            setupRotor();

            SetKey(key);
        }

        /// <summary>
        /// The rotor array is read in 24-byte strides: in each stride the first 8 bytes go to wheel
        /// 1, the next 8 to wheel 2 and the last 8 to wheel 3, so 16 strides fill 128 entries per
        /// wheel. Example: wheel 2 entries 8 to 15 come from rotor[32..39].
        /// </summary>
        private void setupRotor()
        {
            int off1 = 0;
            int off2 = 8; 
            int off3 = 16;
            for (int i = 0; i < 128; i+=8)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Masking keeps each entry in 0..127 so it can serve as a 7-bit value in the
                    // next stage.
                    rev_wheel1[i + j] = rotor[off1+j] & 0x7f;
                    rev_wheel2[i + j] = rotor[off2+j] & 0x7f;
                    rev_wheel3[i + j] = rotor[off3+j] & 0x7f;
                }
                off1 += 24;
                off2 += 24;
                off3 += 24;
            }
        }

        /// <summary>
        /// Three substitution stages. Stage one looks up the low 7 bits in wheel 3 and keeps the
        /// input's top bit; stage two looks up the top 7 bits in wheel 2 and keeps bit 0 from stage
        /// one; stage three looks up the low 7 bits in wheel 1 and keeps bit 7 from stage two. Each
        /// lookup subtracts its wheel's offset modulo 128.
        /// </summary>
        public byte DecryptByte(byte cipher)
        {
            byte c, c1, p;
            byte inbit = (byte)(cipher & 0x80);

            c = (byte)rev_wheel3[cipher & 0x7F];
            c1 = (byte)(((c - offset3) & 0x7f) | inbit);
            inbit = (byte)(c1 & 1);

            c = (byte)rev_wheel2[(byte)(c1 >> 1) & 0x7F];
            c1 = (byte)((((c - offset2) & 0x7f) << 1) | inbit);
            inbit = (byte)(c1 & 0x80);

            c = (byte)rev_wheel1[c1 & 0x7F];
            p = (byte)(((c - offset1) & 0x7f) | inbit);

            // Offsets step after each byte: offset1 always, offset2 when offset1 wraps from 127 to
            // 0, and offset3 when offset2 wraps too. Example: offsets 127, 127, 5 become 0, 0, 6.
            offset1++;
            offset1 &= 0x7f;
            if (offset1 == 0)       // Overflow..
            {
                offset2++;
                offset2 &= 0x7f;
                if (offset2 == 0)
                {
                    offset3++;
                    offset3 &= 0x7f;
                }
            }

            return p;
        }

        /// <summary>
        /// Takes 7 bits from each of the low three bytes of key; bit 7 of each byte and the top
        /// byte are ignored. Example: 0x030201 sets offsets 1, 2 and 3, which also sets the stream
        /// position back to that starting point.
        /// </summary>
        public void SetKey(int key)
        {
            offset1 = key & 0x7f;
            offset2 = (key >> 8) & 0x7f;
            offset3 = (key >> 16) & 0x7f;
        }
    }
}
