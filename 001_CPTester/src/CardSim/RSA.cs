/*
 * Simulates the RSA side of a payment card. rsaKey loads a modulus and exponents from XML, and RSA
 * uses the keys to build the EMV issuer certificate, the signed static data, the ICC certificates
 * and the dynamic signatures, writing them into the card application's TLV items. LoadFromXml must
 * run first to set the keys, their lengths and the BIN, serial, expiry and DAC fields.
 * MakeIssuerCert, MakeStaticData and MakeICCCert then patch the application, and MakeStaticData
 * must come before MakeICCCert because it leaves the static data in sdaData for the ICC
 * certificate hash. Every signed block uses a 0x6A header, a SHA-1 hash just before the trailer
 * and a 0xBC trailer.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using CPTester;

namespace CardSim
{
	/// <summary>
	/// Holds one RSA key as byte arrays. An empty array means that part was not loaded, and RSA
	/// treats a zero-length modulus or private exponent as no key.
	/// </summary>
	public class rsaKey
	{
		public byte[] publicModulus;
		public byte[] privateExponent;
		public byte[] publicExponent;

		/// <summary>
		/// Starts with all three parts empty, so length checks elsewhere read zero instead of
		/// hitting null.
		/// </summary>
		public rsaKey()
		{
            publicModulus = new byte[0];
            privateExponent = new byte[0];
            publicExponent = new byte[0];
		}

	    public rsaKey(XmlNode root)
	    {
	        LoadXml(root);
	    }

		/// <summary>
		/// If the file cannot be read, it shows a message box and leaves all parts empty instead of
		/// throwing.
		/// </summary>
		public rsaKey(string path)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(path);
			}
			catch (Exception ex)
			{
                MessageBox.Show(path + "\r\n\r\n" + ex.Message,"Key File Error", MessageBoxButtons.OK);
                publicModulus = new byte[0];
                privateExponent = new byte[0];
                publicExponent = new byte[0];
				return;
			}

            LoadXml(doc.DocumentElement);
		}

	    /// <summary>
	    /// Expects a length attribute plus publicModulus, publicExponent and privateExponent
	    /// children. A missing, non-numeric or zero length empties all three parts, while a missing
	    /// child empties only that part.
	    /// </summary>
	    public void LoadXml(XmlNode xNode)
	    {
            int Length;
            XmlNode lengthAttr = xNode.Attributes.GetNamedItem("length");
            if (lengthAttr == null || !int.TryParse(lengthAttr.InnerText, out Length))
            {
                Length = 0;
            }

            if (Length == 0)
            {
                publicModulus = new byte[0];
                privateExponent = new byte[0];
                publicExponent = new byte[0];
                return;
            }

            // Length is in bits: shifting by 3 divides by eight, so 1024 gives 128 bytes for the
            // modulus and the private exponent.
            int byteLength = Length >> 3;
            XmlNode n;


            n = xNode.SelectSingleNode("publicModulus");
            if (n == null)
            {
                publicModulus = new byte[0];
            }
            else
            {
                publicModulus = TclInterpreter.Hex2Binary(n.InnerText, byteLength, "00");
            }

            n = xNode.SelectSingleNode("publicExponent");
            if (n == null)
            {
                publicExponent = new byte[0];
            }
            else
            {
                // The exponent is always requested as 3 bytes, whatever the key length.
                publicExponent = TclInterpreter.Hex2Binary(n.InnerText, 3, "00");
            }

            n = xNode.SelectSingleNode("privateExponent");
            if (n == null)
            {
                privateExponent = new byte[0];
            }
            else
            {
                privateExponent = TclInterpreter.Hex2Binary(n.InnerText, byteLength, "00");
            }

	    }

        /// <summary>
        /// Passes raw with the modulus and public exponent to FormMain.crypt.RSAPublicDecryptK.
        /// RSAPrivate makes the same call with the private exponent, and that call is how every
        /// signature in RSA is produced.
        /// </summary>
        public byte[] RSAPublic(byte[] raw)
		{
			byte [] p;
            FormMain.crypt.RSAPublicDecryptK(publicModulus, publicExponent, raw, out p);
			return p;
		}

		public byte[] RSAPrivate(byte[] raw)
		{
			byte [] p;
            FormMain.crypt.RSAPublicDecryptK(publicModulus, privateExponent, raw, out p);
			return p;
		}
	}


	/// <summary>
	/// Card-side RSA state: the CA, issuer and ICC keys with their byte lengths, plus the
	/// certificate fields read from XML. A length of zero means that key is absent, and it makes
	/// the certificate builders return early.
	/// </summary>
	public class RSA
	{
		Crypto security;
		int caKeyLength;
		int issKeyLength;
		public int iccKeyLength;
		byte [] bin;
		byte []	serial;
		byte [] expiry;
		byte [] sdaData;
		/// <summary>
		/// Count of valid bytes in sdaData. MakeStaticData sets it and MakeICCCert reads it.
		/// </summary>
		int		sdaDataLen;
		rsaKey issuerKey;
		rsaKey iccKey;
		rsaKey caKey;
		/// <summary>
		/// True when intAuthTemplate is 77, which selects the template-wrapped INTERNAL
		/// AUTHENTICATE response.
		/// </summary>
		bool format2;
		string folder;
		byte[]	dac;
		/// <summary>
		/// Only MakeCertificates="0" clears this. It stops issuer and ICC certificate generation
		/// but does not affect MakeStaticData.
		/// </summary>
		bool	buildCertificates;

		/// <summary>
		/// Defaults are no keys, zero-filled serial, expiry and DAC, format 1 responses and
		/// certificate building on. folder is the base path for key files marked Local.
		/// </summary>
		public RSA(string loadingFolder, Crypto crypt)
		{
			security = crypt;
			sdaDataLen = 0;
			caKeyLength = issKeyLength = iccKeyLength = 0;
			bin = new byte[4];
			serial = new byte[4];
			expiry = new byte[2];
			sdaData = new byte[256];
			dac = new byte[2];
            dac[0] = dac[1] = 0;
			format2 = false;
			folder = loadingFolder;
            buildCertificates = true;
		}

		/// <summary>
		/// Reads key references and certificate fields from child elements by name. Unknown names
		/// are ignored, and a later element with the same name replaces an earlier one. The key
		/// lengths are reset first, so a key this XML does not supply counts as missing.
		/// </summary>
		public void LoadFromXml(XmlElement root)
		{
			string keyFile;
			caKeyLength = issKeyLength = iccKeyLength = 0;
            string s;
            int keysCorrupt = 0;
            // GetAttribute returns an empty string for a missing attribute, so only an explicit
            // "0" turns certificate building off, and nothing here turns it back on.
            if ((s = root.GetAttribute("MakeCertificates")) != null)
            {
                if (s == "0")
                {
                    buildCertificates = false;
                }
            }

			foreach (XmlElement el in root)
			{
                // Err is read for every element, but it only has an effect for isskey and icckey
                // loaded from a file.
                s = el.GetAttribute("Err");
				if (el.Name == "cakey")
				{
                    // An inline RSA_Key child takes precedence over a file reference in the
                    // element text.
                    XmlElement rsa = (XmlElement)el.SelectSingleNode("RSA_Key");
                    if (rsa != null)
                    {
                        caKey = new rsaKey(rsa);
                    }
                    else
                    {
                        // Text shorter than three characters means no CA key. The element is
                        // skipped without touching caKey or caKeyLength.
                        if (el.InnerText.Length < 3) continue;
                        // Only the value of the first attribute is compared, whatever its name.
                        // "Local" makes the path relative to the loading folder.
                        if (el.HasAttributes && el.Attributes[0].InnerText == "Local")
                        {
						    keyFile = folder + @"\" + el.InnerText;
                        }
                        else
                        {
                            keyFile = el.InnerText;
                        }
				        caKey = new rsaKey(keyFile);
                    }
					// The CA length comes from the private exponent, while the issuer and ICC
					// lengths come from the modulus.
					caKeyLength = caKey.privateExponent.Length;
				}
				else if (el.Name == "isskey")
				{
                    XmlElement rsa = (XmlElement)el.SelectSingleNode("RSA_Key");
                    if (rsa != null)
                    {
                        issuerKey = new rsaKey(rsa);
                    }
                    else
                    {
                        if (el.HasAttributes && el.Attributes[0].InnerText == "Local")
                        {
						    keyFile = folder + @"\" + el.InnerText;
                        }
                        else
                        {
                            keyFile = el.InnerText;
                        }

                        int n;
                        // A positive Err marks the issuer key to be corrupted once all elements
                        // have been read.
                        if (s != null && int.TryParse(s, out n) && n > 0)
                        {
                            keysCorrupt |= 1;
                        }
				        issuerKey = new rsaKey(keyFile);
                    }
					issKeyLength = issuerKey.publicModulus.Length;
				}
				else if (el.Name == "icckey")
				{
                    XmlElement rsa = (XmlElement)el.SelectSingleNode("RSA_Key");
                    if (rsa != null)
                    {
                        iccKey = new rsaKey(rsa);
                    }
                    else
                    {
                        if (el.HasAttributes && el.Attributes[0].InnerText == "Local")
                        {
						    keyFile = folder + @"\" + el.InnerText;
                        }
                        else
                        {
                            keyFile = el.InnerText;
                        }

                        int n;
                        if (s != null && int.TryParse(s, out n) && n > 0)
                        {
                            keysCorrupt |= 2;
                        }

						iccKey = new rsaKey(keyFile);
                    }
					iccKeyLength = iccKey.publicModulus.Length;
				}
				else if (el.Name == "bin")
				{
					// BIN passes "FF" as the pad argument, while the other fields pass "00".
					bin = TclInterpreter.Hex2Binary(el.InnerText, 4,"FF");
				}
				else if (el.Name == "expiry")
				{
					expiry = TclInterpreter.Hex2Binary(el.InnerText, 2,"00");
				}
				else if (el.Name == "dac")
				{
					dac = TclInterpreter.Hex2Binary(el.InnerText, 2,"00");
				}
				else if (el.Name == "serial")
				{
					serial = TclInterpreter.Hex2Binary(el.InnerText, 4, "00");
				}
				else if (el.Name ==	"intAuthTemplate")
				{
					format2 = (el.InnerText == "77");
				}
			}
            // Corruption runs after the loop, so it hits the final key whatever the element order.
            // The middle modulus byte is XORed with 0xAA (byte 64 of a 128-byte modulus, for
            // example), so the modulus differs from the one loaded.
            if ((keysCorrupt & 1) != 0)
            {
                if (issKeyLength > 0) issuerKey.publicModulus[issKeyLength >> 1] ^= 0xAA;
            }
            if ((keysCorrupt & 2) != 0)
            {
                if (iccKeyLength > 0) iccKey.publicModulus[iccKeyLength >> 1] ^= 0xAA;
            }

		}

		/// <summary>
		/// Builds the issuer public key certificate, signs it with the CA key and stores it in tag
		/// 90. It also writes exponent 03 to 9F32 and any modulus bytes that do not fit to 92. The
		/// certificate is caKeyLength bytes: 15 header bytes, caKeyLength-36 bytes of issuer
		/// modulus or 0xBB padding, a 20-byte hash and 0xBC.
		/// </summary>
		public void MakeIssuerCert(CardApplication app)
		{
            if (!buildCertificates || issKeyLength == 0 || caKeyLength == 0) return;
			PrimitiveTLV ptlv;
			byte[] block = new byte[512];	// Bigger than the largest key
			byte[] hash = new byte[20];		// SHA1 digest always formats to 20 bytes
			byte[] certificate = new byte[caKeyLength];
			byte[] result = new byte[256];

			certificate[0] = 0x6a;			// Header
			certificate[1] = 0x02;			// content type
			bin.CopyTo(certificate, 2);		// Issuer ID 4 bytes
			expiry.CopyTo(certificate, 6);	// expiry date 
			// serial is four bytes and fills indexes 8 to 11, but index 11 is then overwritten by
			// the hash algorithm byte, so only three serial bytes remain.
			serial.CopyTo(certificate, 8);	// serial
			certificate[11] = 0x01;			// alg SHA1
			certificate[12] = 0x01;			// RSA
			certificate[13] = (byte) issKeyLength;
			certificate[14] = 0x01;

			// Fill with key to make it fit the certificate
			int i, n;
			// Example with a 128-byte CA key: 92 modulus bytes fit at indexes 15 to 106. A
			// 112-byte issuer key leaves 20 bytes for tag 92, and a 96-byte one gets four 0xBB
			// bytes.
			for (i = 0; i < issKeyLength && i < caKeyLength - 36; i++)
			{
				certificate[i+15] = issuerKey.publicModulus[i];
			}
			for ( ; i < caKeyLength - 36; i++)
			{
				certificate[i+15] = 0xBB;
			}
			certificate[caKeyLength - 1] = 0xBC;

			// Set up the pre-digest block
            // Clear out the block
			for (i = 0; i < block.Length; i++) block[i] = 0;
			// The hash input is the certificate from the format byte to the end of the key field
			// (caKeyLength-22 bytes, skipping the 0x6A header), then the modulus remainder, then
			// one exponent byte.
			n = caKeyLength - 22;
			for (i = 0; i < n; i++)
			{
				block[i] = certificate[i+1];
			}
			int actualKeyLength = issKeyLength - (caKeyLength - 36);
			if (actualKeyLength > 0)
			{
				for (i = 0; i < actualKeyLength; i++)
				{
					block[n + i] = issuerKey.publicModulus[i + issKeyLength - actualKeyLength];
				}
				n += actualKeyLength;
			}
			else
			{
				actualKeyLength = 0;
			}
			// Only the last byte of the issuer exponent is hashed, while 9F32 is always written as
			// 03.
			block[n++] = issuerKey.publicExponent[issuerKey.publicExponent.Length - 1];

			// Copy to correct length for digesting

			byte[] digesting = new byte[n];
			for (i = 0; i < n; i++) digesting[i] = block[i];
			// Compute SHA1 digest of block
			security.SHA1Hash(digesting, out hash);
			// The hash goes at caKeyLength-21, ending just before the 0xBC at the last index.
			hash.CopyTo(certificate, caKeyLength - 21);

			// Find tag 90 in the app and insert our new data
			ptlv = app.FindItem(0x90);
			// Tags are only filled when the application already defines them. The signed result is
			// copied to exactly caKeyLength bytes.
			if (ptlv != null)
			{
				result = caKey.RSAPrivate(certificate);
				ptlv.value = new byte[caKeyLength];
				for (i = 0; i < caKeyLength; i++) ptlv.value[i] = result[i];
			}		
			ptlv = app.FindItem(0x9f32);
			if (ptlv != null)
			{
				ptlv.value = new byte[1];
				ptlv.value[0] = 0x03;
			}

			// Remainder of the issuer key
			if (actualKeyLength > 0)
			{
				// Tag 92 is left unchanged when the whole modulus fits in the certificate.
				ptlv = app.FindItem(0x92);	
				if (ptlv != null)
				{
					ptlv.value = new byte[actualKeyLength];
					for (i = 0; i < actualKeyLength; i++)
					{
						ptlv.value[i] = issuerKey.publicModulus[i + issKeyLength - actualKeyLength];
					}
				}
			}
		}

		/// <summary>
		/// Builds the signed static application data with the issuer key and stores it in tag 93.
		/// The hash covers the frame, the AFL records and the values of the tags listed in 9F4A.
		/// The records and tag values are kept in sdaData for MakeICCCert.
		/// </summary>
		public void MakeStaticData(CardApplication app)
		{
			PrimitiveTLV ptlvData, ptlvSigned;
			byte [] data = new byte[1024];
			byte [] hash = new byte[20];
            byte[] result = new byte[issKeyLength];
            // result is allocated before this check, so a zero length gives an empty array, not an
            // exception.
            if (issKeyLength == 0) return;
			result[0] = 0x6a;
			result[1] = 0x03;
			result[2] = 0x01;			// Fixed format
			result[3] = dac[0];			// Value of the DAC
			result[4] = dac[1];
            int i;
			// Padding runs from index 5 up to issKeyLength-22; with a 128-byte key that is 102
			// bytes at indexes 5 to 106, leaving 107 to 126 for the hash.
			for (i = 0; i < issKeyLength - 26; i++)
			{
				result[i+5] = 0xBB;
			}
			result[issKeyLength - 1] = 0xBC;

            // data starts with result[1..n], skipping the 0x6A header, and the records and tag
            // values are appended after it.
            int n = issKeyLength - 22;
            for (i = 0; i < n; i++)
            {
                data[i] = result[i + 1];
            }

            int m;
            // m marks where the static data starts, so it can be copied into sdaData later.
            m = i;

			sdaDataLen = 0;
			// In each AFL entry, the top five bits of the first byte give the SFI, the second byte
			// gives the first record and the fourth byte gives how many consecutive records to
			// append. An entry with a zero count or no matching file adds nothing.
			foreach (byte[] afl in app.gpo.GetAFL().afl)
			{
				int sfi = afl[0] >> 3;
				int start = afl[1];
				int total = afl[3];
				if (total != 0)
				{
					foreach (CardFile f in app.files)
					{
						if (sfi == f.SFI)
						{
							for (int j = 0; j < total; j++)
							{
								byte[] rec = f.ReadRecord((byte)( start + j ), false);
								rec.CopyTo(data, n+ sdaDataLen);
								sdaDataLen += rec.Length;
							}
							break;
						}
					}
				}
			}

			// Compute the hash from the LISTED info
			// Start looking in the De TLV for the tag
			ptlvSigned = app.FindItem(0x9F4A);
			// 9F4A is parsed as a bare list of tags, where a first byte with its low five bits all
			// set takes a second tag byte. Tag 82 is taken from the GPO AIP, high byte first.
			// Other tags append only their value, and tags the application lacks are skipped.
			if (ptlvSigned != null)
			{
				int scan = 0;
				int len = ptlvSigned.value.Length;
				while (len-- > 0)
				{
					int tag = ptlvSigned.value[scan++];
					if ((tag & 0x1F) == 0x1F)
					{
						tag <<= 8;
						tag += ptlvSigned.value[scan++];
						len--;
					}
					if (tag == 0x82)
					{
						data[n + sdaDataLen++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
						data[n + sdaDataLen++] = (byte)( app.gpo.GetAFL().aip       & 0xff);
					}
					else
					{
						ptlvData = app.FindItem(tag);
						if (ptlvData != null)
						{
							ptlvData.value.CopyTo(data, n + sdaDataLen);
							sdaDataLen += ptlvData.value.Length;
						}
					}
				}
			}

			n += sdaDataLen;

			// We've now found all of the data so we can complete the data block.
			if (sdaDataLen > sdaData.Length) sdaData = new byte[sdaDataLen];
			for (i = 0; i < sdaDataLen; i++)
			{
				sdaData[i] = data[m + i];
			}

            // n now counts the frame bytes plus the static data, so the digest covers both.
            byte[] digesting = new byte[n];
            for (i = 0; i < n; i++) digesting[i] = data[i];

			security.SHA1Hash(digesting, out hash);
			hash.CopyTo(result, issKeyLength - 21);
			// The signature is stored at whatever length RSAPrivate returns.
			ptlvSigned = app.FindItem(0x93);
			if (ptlvSigned != null)
			{
				ptlvSigned.value = issuerKey.RSAPrivate(result);
			}
		}
		
		/// <summary>
		/// Builds the ICC public key certificate over the ICC key and signs it with the issuer key.
		/// It makes two hashes: the one that also covers sdaData goes into 9F46, and the one
		/// without it goes into 9F2D, both with content type 04. Exponent 03 goes into 9F47 and
		/// 9F2E, and modulus bytes that do not fit go into 9F48 and 9F2F.
		/// </summary>
		public void MakeICCCert(CardApplication app)
		{
			PrimitiveTLV ptlv;
			// sdaDataLen is zero unless MakeStaticData ran earlier, and in that case the 9F46 hash
			// covers no static data.
			byte[] data = new byte[512 + sdaDataLen];			// Should be bigger than the static data
			byte[] hash = new byte[20];				// SHA1 digest always 20 bytes
			byte[] hash2 = new byte[20];			// Second hash without the static data
			byte[] result = new byte[issKeyLength];	// Default for static key

            if (!buildCertificates || iccKeyLength == 0 || issKeyLength == 0) return;

			result[0] = 0x6a;			// Header
			result[1] = 0x04;			// Content Type
			int i;
			// The PAN field is ten bytes of FF, and the bytes from FindPAN overwrite its start
			// when present.
			for (i = 0; i < 10; i++)	// PAN (masked 10 bytes)
			{
				result[i+2] = 0xFF;
			}
			byte[] pan = app.FindPAN();
			if (pan != null) pan.CopyTo(result, 2);
			expiry.CopyTo(result, 12);	// Expiry 2
			// serial fills indexes 14 to 17, but index 17 is then overwritten by the hash
			// algorithm byte, so three serial bytes remain.
			serial.CopyTo(result, 14);	// Serial 3
			result[17] = 0x01;			// Hash
			result[18] = 0x01;			// RSA
			result[19] = (byte) iccKeyLength;
			result[20] = 0x01;			// Key
            // The key field holds issKeyLength-42 bytes starting at index 21, which is 86 bytes
            // for a 128-byte issuer key. A 96-byte ICC key then leaves a 10-byte remainder, and a
            // shorter key is padded with 0xBB.
            for (i = 0; i < issKeyLength - 42 && i < iccKey.publicModulus.Length; i++)
            {
                result[21 + i] = iccKey.publicModulus[i];
            }
            for (; i < issKeyLength - 42; i++)
            {
                result[21 + i] = 0xBB;
            }
            result[issKeyLength - 1] = 0xBC;

			// Set up data for the second hash that includes the data to be signed
			int actualKeyLength = iccKeyLength - (issKeyLength - 42);
			if (actualKeyLength < 0) actualKeyLength = 0;
			int n;
			// The hash input is result[1..issKeyLength-22], then the remainder, then a fixed
			// exponent byte 03 rather than the ICC key's own exponent.
			n = issKeyLength - 22;
			for (i = 0; i < n; i++)
			{
				data[i] = result[i+1];
			}
			for (i = 0; i < actualKeyLength; i++)
			{
				data[n + i] = iccKey.publicModulus[i + iccKeyLength - actualKeyLength];
			}
			n += actualKeyLength;
			// Add the exponent
			data[n++] = 0x03;

			byte[] digesting = new byte[n];
			for (i = 0; i < n; i++) digesting[i] = data[i];
			security.SHA1Hash(digesting, out hash2);

			// The ICC certificate also covers the static data
			for (i = 0; i < sdaDataLen; i++)
			{
				data[n + i] = sdaData[i];
			}
			n += sdaDataLen;
			digesting = new byte[n];
			for (i = 0; i < n; i++) digesting[i] = data[i];

			security.SHA1Hash(digesting, out hash);
			hash.CopyTo(result, issKeyLength - 21);

			// Find 9f46
			ptlv = app.FindItem(0x9f46);
			if (ptlv != null)
			{
				// result is reused: it is signed first with the full hash, then its hash area is
				// overwritten with hash2 and signed again for 9F2D.
				ptlv.value = issuerKey.RSAPrivate(result);
			}
			ptlv = app.FindItem(0x9f2d);
			if (ptlv != null)
			{
				hash2.CopyTo(result, issKeyLength - 21);
				ptlv.value = issuerKey.RSAPrivate(result);
			}


			// Find 9f47
			ptlv = app.FindItem(0x9f47);
			if (ptlv != null)
			{
				ptlv.value = new byte[1];
				ptlv.value[0] = 0x03;
			}
			ptlv = app.FindItem(0x9f2e);
			if (ptlv != null)
			{
				ptlv.value = new byte[1];
				ptlv.value[0] = 0x03;
			}

			// Copy the key remainder to 9f48 and 9f2f
			if (actualKeyLength > 0)
			{
				// 9F48 is only written when there is a remainder, but 9F2F is always written, as
				// an empty value when the key fits.
				ptlv = app.FindItem(0x9f48);
				if (ptlv != null)
				{
					ptlv.value = new byte[actualKeyLength];
					for (i = 0; i < actualKeyLength; i++)
					{
						ptlv.value[i] = iccKey.publicModulus[i + iccKeyLength - actualKeyLength];
					}
				}
			}
			ptlv = app.FindItem(0x9f2f);
			if (ptlv != null)
			{
				ptlv.value = new byte[actualKeyLength];
				for (i = 0; i < actualKeyLength; i++)
				{
					ptlv.value[i] = iccKey.publicModulus[i + iccKeyLength - actualKeyLength];
				}
			}
		}

	    /// <summary>
	    /// Builds and signs dynamic application data with the ICC key. The frame is 6A, the format
	    /// byte, hash type 01 and data length 09, followed by an 8-byte number made of four random
	    /// bytes and their bitwise complements. After that come 0xBB padding, a hash over the frame
	    /// and the command data, and 0xBC.
	    /// </summary>
	    public byte[] MakeDynamicData(CardApplication app, byte[] command, byte crversion)
	    {
	        byte[] data = new byte[iccKeyLength + 256];	// Should be bigger than the challenge to be signed
	        byte[] hash = new byte[20];				// SHA1 digest always 20 bytes
	        byte[] result = new byte[iccKeyLength];	// Default for static key

	        result[0] = 0x6A;
	        result[1] = crversion;	// Signed data format
	        result[2] = 0x01;		// Hash function type = 1 = SHA1
	        result[3] = 0x09;		// ICC dynamic data length
	        result[4] = 0x08;		// ICC dynamic number length
            int t = NextDynamicNumber();
	        // The random number is stored low byte first: t = 0x12345678 gives 78 56 34 12,
	        // followed by the complements 87 A9 CB ED.
	        result[5] = (byte)((t >> 0) & 0xff);
	        result[6] = (byte)((t >> 8) & 0xff);
	        result[7] = (byte)((t >> 16) & 0xff);
	        result[8] = (byte)((t >> 24) & 0xff);
	        result[9] = (byte) ~result[5];
	        result[10] = (byte) ~result[6];
	        result[11] = (byte) ~result[7];
	        result[12] = (byte) ~result[8];
	        // Padding fills indexes 13 to iccKeyLength-22, which is 94 bytes for a 128-byte key.
	        for (int i = 0; i < iccKeyLength - 34; i++)
	        {
	            result[i + 13] = 0xBB;
	        }

	        // Set up data for the hash that includes the data to be signed
			int n = iccKeyLength - 22;
	        for (int i = 0; i < n; i++)
	        {
	            data[i] = result[i + 1];
	        }

            // The command data field is appended to the hash input. Lc is at index 4 and is capped
            // at the bytes actually present after the 5-byte header, so 00 88 00 00 04 plus four
            // bytes adds those four. Commands of four bytes or fewer add nothing.
            int l = command.Length > 4 ? Math.Min(command[4], command.Length - 5) : 0;
	        for (int i = 0; i < l; i++)
	        {
	            data[i + n] = command[i + 5];
	        }
	        n += l;

	        byte[] digesting = new byte[n];
	        for (int i = 0; i < digesting.Length; i++) digesting[i] = data[i];
	        security.SHA1Hash(digesting, out hash);
	        for (int i = 0; i < 20; i++) result[i + iccKeyLength - 21] = hash[i];

            n = iccKeyLength;
	        // The trailer is written last, after the hash at iccKeyLength-21.
	        result[n - 1] = 0xBC;

	        return iccKey.RSAPrivate(result);
	    }

        /// <summary>
        /// Works like the other overload, but cert is the format byte and the data length is 0x12.
        /// After the dynamic number come 0x80 at index 13 and the first eight cryptogram bytes at
        /// 14 to 21, so cryptogram must hold at least eight bytes.
        /// </summary>
        public byte[] MakeDynamicData(CardApplication app, byte[] command, byte[] cryptogram, byte cert)
        {
            byte[] data = new byte[iccKeyLength + 256];	// Should be bigger than the challenge to be signed
            byte[] hash = new byte[20];				// SHA1 digest always 20 bytes
            byte[] result = new byte[iccKeyLength];	// Default for static key

            result[0] = 0x6A;
            result[1] = cert;	// Signed data format
            result[2] = 0x01;		// Hash function type = 1 = SHA1
            result[3] = 0x12;		// ICC dynamic data length
            result[4] = 0x08;		// ICC dynamic number length
            int t = NextDynamicNumber();
            result[5] = (byte)((t >> 0) & 0xff);
            result[6] = (byte)((t >> 8) & 0xff);
            result[7] = (byte)((t >> 16) & 0xff);
            result[8] = (byte)((t >> 24) & 0xff);
            result[9] = (byte)~result[5];
            result[10] = (byte)~result[6];
            result[11] = (byte)~result[7];
            result[12] = (byte)~result[8];
            result[13] = (byte)0x80;
            for (int i = 0; i < 8; i++)
            {
                result[14 + i] = cryptogram[i]; 
            }
            // Padding starts at 22 and runs to iccKeyLength-13, nine bytes into the hash area. The
            // hash written later overwrites those bytes, and only result[1..iccKeyLength-22] is
            // hashed.
            for (int i = 0; i < iccKeyLength - 34; i++)
            {
                result[i + 22] = 0xBB;
            }

            // Set up data for the hash that includes the data to be signed
            int n = iccKeyLength - 22;
            for (int i = 0; i < n; i++)
            {
                data[i] = result[i + 1];
            }

            int l = command.Length > 4 ? Math.Min(command[4], command.Length - 5) : 0;
            for (int i = 0; i < l; i++)
            {
                data[i + n] = command[i + 5];
            }
            n += l;

            byte[] digesting = new byte[n];
            for (int i = 0; i < digesting.Length; i++) digesting[i] = data[i];
            security.SHA1Hash(digesting, out hash);
            for (int i = 0; i < 20; i++) result[i + iccKeyLength - 21] = hash[i];

            n = iccKeyLength;
            result[n - 1] = 0xBC;

            return iccKey.RSAPrivate(result);
        }

		/// <summary>
		/// Answers INTERNAL AUTHENTICATE with dynamic data signed in format 05 followed by 90 00,
		/// or returns 6D 00 alone when there is no ICC key. Format 1 wraps the signature as 80 plus
		/// its length, and format 2 wraps it as 9F4B inside a 77 template.
		/// </summary>
		public byte[] InternalAuthenticate(CardApplication app, byte[] command)
		{
		    if (iccKeyLength == 0)
			{
				byte[] errorBytes = new byte[2];
				errorBytes[0] = 0x6D;
				errorBytes[1] = 0x00;
				return errorBytes;
			}

			// Example in format 1 with a 128-byte key: 80 81 80, 128 signature bytes and 90 00
			// make 133 bytes. Format 2 adds 77 and the template length, with 81 before a length
			// over 126, plus 9F 4B: 77 81 84 9F 4B 81 80, then the signature and 90 00, make 137.
			int	size = iccKeyLength + 4;
			if (iccKeyLength > 127) size++;
			if (format2)
			{
				size += 3;
				if (iccKeyLength + 4 > 126) size++;
			}

			byte[] auth = new byte[size];
			int j;

			if (format2)
			{
				auth[0] = 0x77;
				if (iccKeyLength + 4 > 126)
				{
					auth[1] = 0x81;
					auth[2] = (byte)(iccKeyLength > 127 ?  iccKeyLength + 4 : iccKeyLength + 3);
					auth[3] = 0x9f;
					auth[4] = 0x4b;
					j = 5;
				}
				else
				{
					auth[1] = (byte)(iccKeyLength + 3);
					auth[2] = 0x9f;
					auth[3] = 0x4b;
					j = 4;
				}
			}
			else
			{
				auth[0] = 0x80;
				j = 1;
			}
            if (iccKeyLength > 127) auth[j++] = 0x81;

			auth[j++] = (byte) iccKeyLength;

			byte[] data = MakeDynamicData(app, command,0x05);
			data.CopyTo(auth, j);
			// Assumes the signature is exactly iccKeyLength bytes, so that j then points at the
			// status word.
			j += iccKeyLength;

			// Return success
			auth[j++] = 0x90;
			auth[j] = 0x00;
			return auth;
		}

        /// <summary>
        /// Transforms the iccKeyLength bytes after the 5-byte header with the ICC private exponent.
        /// The result must start with 7F and hold app.lastChallenge at indexes 9 to 16, and then
        /// bytes 1 to 8 are returned as the PIN block. If any check fails, it returns false with an
        /// empty block.
        /// </summary>
        public bool RecoverPINBlock(CardApplication app, byte[] command, out byte[] pinBlock)
        {
            // Longer commands are accepted, because only the first iccKeyLength data bytes are
            // used and Lc is not checked.
            if (iccKeyLength == 0 || command.Length < iccKeyLength + 5)
            {
                pinBlock = new byte[0];
                return false;
            }
            byte[] gt = new byte[iccKeyLength];
            int n;
            for (n = 0; n < iccKeyLength; n++) gt[n] = command[n + 5];

            byte[] block = iccKey.RSAPrivate(gt);

            if (block[0] != 0x7f)
            {
                pinBlock = new byte[0];
                return false;
            }
            for (n = 0; n < 8; n++)
            {
                if (block[n + 9] != app.lastChallenge[n])
                {
                    pinBlock = new byte[0];
                    return false;
                }
            }

            pinBlock = new byte[8];
            for (n = 0; n < 8; n++)
            {
                pinBlock[n] = block[n + 1];
            }
            return true;
        }

        /// <summary>
        /// Takes four bytes from the system cryptographic RNG and reads them as an int with
        /// BitConverter, so the byte order follows the platform. Callers split the result low byte
        /// first.
        /// </summary>
        static int NextDynamicNumber()
        {
            byte[] rnd = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(rnd);
            }
            return BitConverter.ToInt32(rnd, 0);
        }
	}
}
