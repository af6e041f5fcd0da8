/*
 * Simulates the card-side DES/3DES cryptography of an EMV-style payment application. Master
 * derivation keys and a crypto version come from XML. A card unique key is derived from the PAN
 * and its sequence number, and session keys from the ATC. From these it builds GENERATE AC
 * responses and checks MACs for external authenticate, application block and PIN change.
 * GenerateAC parses command data into recordTerminalTags, which CalculateCryptogram reads by tag;
 * CalculateCryptogram also fills iad, iadLength and the cryptogram fields, which getIAD,
 * ExternalAuthenticate, ApplicationBlock and PINChange reuse. Those later calls therefore depend
 * on an earlier GenerateAC on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CPTester;

namespace CardSim
{
	public class DESFunctions
	{
		/// <summary>
		/// Supplies the single-DES primitive that every encryption, decryption and cryptogram step
		/// here calls.
		/// </summary>
		Crypto security;
		/// <summary>
		/// Parsed as hex from the "version" element, so "cc" gives 0xcc, which selects the
		/// CCD-style derivation ahead of any scheme check; other values are read per payment scheme
		/// as bit flags or exact matches.
		/// </summary>
		int cryptoVersion;
		/// <summary>
		/// Added to the last byte of a copy of cryptogram1 before each MChip script MAC key
		/// derivation, then incremented, so successive script commands derive different keys.
		/// </summary>
		int macSequence;
		/// <summary>
		/// Double-length master keys, all zero unless LoadFromXML replaces them; masterKeyCrypt
		/// feeds cryptograms, masterKeyMAC feeds MAC checks, masterKeyEnc feeds PIN decryption.
		/// </summary>
		public byte[] masterKeyCrypt;
		byte[] masterKeyEnc;
		byte[] masterKeyMAC;
		/// <summary>
		/// Session keys derived per command from a card unique key and the ATC; sessionKeyCrypt is
		/// also reused by the second ExternalAuthenticate branch.
		/// </summary>
		byte[] sessionKeyCrypt;
		byte[] sessionKeyEnc;
		byte[] sessionKeyMAC;
		/// <summary>
		/// Value of tag 9f37 from the command data, kept across the two GENERATE AC calls and
		/// cleared only on the first one.
		/// </summary>
		byte[] upn;
		/// <summary>
		/// cryptogram1 holds the first GENERATE AC result, cryptogram2 the second;
		/// ExternalAuthenticate with nonzero P2 overwrites cryptogram1 with the issuer's value.
		/// </summary>
		byte[] cryptogram1;
		byte[] cryptogram2;
		byte[] counters;
		/// <summary>
		/// Terminal data elements gathered from command data as PrimitiveTLV items, one entry per
		/// tag; a later value for the same tag is written into the existing entry.
		/// </summary>
		public System.Collections.ArrayList recordTerminalTags;
		/// <summary>
		/// Set when the "GenacTemplate" element reads exactly "77"; it forces the tag-77 response
		/// template.
		/// </summary>
		bool format2;
		/// <summary>
		/// Issuer application data and its used length, rebuilt by CalculateCryptogram and returned
		/// in responses and by getIAD.
		/// </summary>
		int iadLength;
		byte[] iad;
		/// <summary>
		/// Chooses the tag-77 response format in GenerateAC.
		/// </summary>
		bool opFormat77;

		/// <summary>
		/// Pairs of tag and byte count. CalculateCryptogram walks it two entries at a time,
		/// appending up to count bytes of each tag found in recordTerminalTags and skipping absent
		/// tags; with all present this adds 29 bytes.
		/// </summary>
		int[] tlList1 = {
			0x9f02, 6,//TAG_AMT_AUTH_BIN = 0x9f02,	// 6 bytes
			0x9f03, 6,//TAG_AMT_OTHER_BIN = 0x9f03,	// 6 bytes
			0x9f1a, 2,//TAG_TERMINAL_COUNTRY_CODE = 0x9f1a, // 2 bytes
			0x95, 5,//TAG_TVR = 0x95,			// 5 bytes
			0x5f2a, 2,//TAG_TRANSACTION_CURRENCY_CODE = 0x5f2a, // 2 bytes
			0x9a, 3,//TAG_TRANSACTION_DATE_YMD = 0x9a,// 3 bytes
			0x9c, 1,//TAG_TRANSACTION_TYPE = 0x9c, // 1 byte
			0x9f37, 4,//TAG_TRANSACTION_ID = 0x9f37, // 4 bytes
		};

		/// <summary>
		/// Keys start as 16 zero bytes and the cryptograms as 8 zero bytes, so the MAC paths can
		/// run before any cryptogram exists.
		/// </summary>
		public DESFunctions(Crypto crypt)
		{
			security = crypt;
			masterKeyCrypt = new byte[16];
			masterKeyEnc = new byte[16];
			masterKeyMAC = new byte[16];
			sessionKeyCrypt = new byte[16];
			sessionKeyEnc = new byte[16];
			sessionKeyMAC = new byte[16];
			cryptogram1 = new byte[8];
			cryptogram2 = new byte[8];
			counters = new byte[16];
			cryptoVersion = 0;
			for (int i = 0; i < counters.Length; i++)
				counters[i] = 0;
			macSequence = 0;
			format2 = false;
			recordTerminalTags = new System.Collections.ArrayList();
		}


		/// <summary>
		/// Copies up to count bytes, stopping early at the end of either array, and returns the
		/// number copied. Callers add the return to running offsets, so short input shortens output
		/// instead of throwing. Example: dest length 10, destOffset 8, count 4 copies 2 and returns
		/// 2.
		/// </summary>
		public int ByteCopy(byte[] dest, int destOffset, byte[] src, int srcOffset, int count)
		{
			int i;
			for (i = 0; i < count; i++)
			{
				if (i + destOffset >= dest.Length || i + srcOffset >= src.Length)
					break;
				dest[i + destOffset] = src[i + srcOffset];
			}

			return i;
		}

		/// <summary>
		/// Walks the child elements of root; unknown element names are ignored and later duplicates
		/// overwrite earlier ones.
		/// </summary>
		public void LoadFromXML(XmlElement root)
		{
			System.Collections.IEnumerator e = root.GetEnumerator();
			while (e.MoveNext())
			{
				XmlElement xe = (XmlElement)e.Current;

				if (xe.Name == "version")
				{
					// A version that is not valid hex falls back to 0.
					if (!int.TryParse(xe.InnerText, System.Globalization.NumberStyles.HexNumber, null, out cryptoVersion))
						cryptoVersion = 0;
				}
				else if (xe.Name == "mdkcrypt")
					masterKeyCrypt = TclInterpreter.Hex2Binary(xe.InnerText, 16, "00");
				else if (xe.Name == "mdkenc")
					masterKeyEnc = TclInterpreter.Hex2Binary(xe.InnerText, 16, "00");
				else if (xe.Name == "mdkmac")
					masterKeyMAC = TclInterpreter.Hex2Binary(xe.InnerText, 16, "00");
				else if (xe.Name == "GenacTemplate")
					format2 = (xe.InnerText == "77");
			}
		}
		/// <summary>
		/// Two-key EDE on one block: encrypt with key, decrypt with its second 8 bytes, then
		/// encrypt with key again.
		/// </summary>
		void TripleDES(byte[] src, out byte[] dest, byte[] key)
		{
			byte[] b1 = new byte[8];
			byte[] b2 = new byte[8];
			byte[] b3 = new byte[8];

			security.Des(src, out b1, key, Crypto.DESFlags.DES_ENCRYPT);
			for (int i = 0; i < 8; i++)
				b3[i] = key[8 + i];
			security.Des(b1, out b2, b3, Crypto.DESFlags.DES_DECRYPT);
			security.Des(b2, out dest, key, Crypto.DESFlags.DES_ENCRYPT);
		}

		/// <summary>
		/// Counts the set bits in each byte and flips bit 0 when the count is even, so every output
		/// byte has odd parity. Example: 0x00 becomes 0x01, 0x03 becomes 0x02, 0x07 stays 0x07.
		/// </summary>
		void AdjusttoOddParity(byte[] src, out byte[] dest)
		{
			dest = new byte[src.Length];
			for (int i = 0; i < src.Length; i++)
			{
				int count = 0;
				for (int j = 0; j < 8; j++)
				{
					if ((src[i] & (1 << j)) > 0)
						count++;
				}

				if (count % 2 == 0)
					dest[i] = (byte)(src[i] ^ 0x01);
				else
					dest[i] = src[i];
			}
		}

		/// <summary>
		/// Reverses TripleDES block by block (decrypt, encrypt with the second half, decrypt). The
		/// loop bound handles whole 8-byte blocks only; for 20 input bytes, blocks at 0 and 8 are
		/// decrypted and bytes 16 to 19 of dest stay zero.
		/// </summary>
		void DES3Decrypt(byte[] src, out byte[] dest, byte[] key)
		{
			byte[] b1 = new byte[8];
			byte[] b2 = new byte[8];
			byte[] b3 = new byte[8];

			for (int i = 0; i < 8; i++)
				b3[i] = key[8 + i];

			dest = new byte[src.Length];
			for (int i = 0; i < src.Length - 7; i += 8)
			{
				ByteCopy(b1, 0, src, i, 8);
				security.Des(b1, out b2, key, Crypto.DESFlags.DES_DECRYPT);
				security.Des(b2, out b1, b3, Crypto.DESFlags.DES_ENCRYPT);
				security.Des(b1, out b2, key, Crypto.DESFlags.DES_DECRYPT);
				ByteCopy(dest, i, b2, 0, 8);
			} // for
		}

		/// <summary>
		/// Pads with 0x80 and then zeros up to the next multiple of 8, always adding at least one
		/// byte (5 bytes become 8, 8 become 16), then encrypts each block with TripleDES.
		/// </summary>
		void DES3Encrypt(byte[] src, out byte[] dest, byte[] key)
		{
			int i, oddBytes;

			oddBytes = src.Length;
			do
			{
				oddBytes++;
			} while ((oddBytes & 7) != 0);

			byte[] b1 = new byte[oddBytes];
			dest = new byte[oddBytes];
			byte[] b2 = new byte[8];
			byte[] b3 = new byte[8];

			for (i = 0; i < src.Length; i++)
				b1[i] = src[i];
			b1[i++] = 0x80;
			while (i < oddBytes)
				b1[i++] = 0;

			for (i = 0; i < oddBytes; i += 8)
			{
				ByteCopy(b2, 0, b1, i, 8);
				TripleDES(b2, out b3, key);
				b3.CopyTo(dest, i);
			}
		}

		/// <summary>
		/// Derives a 16-byte card key from the 8 bytes ending at the sequence byte placed after the
		/// PAN. For an 8-byte PAN these are PAN bytes 1 to 7 plus the sequence number. The left
		/// half is that block under masterKey, the right half is its complement under masterKey,
		/// and both get odd parity. The PAN must be 7 to 31 bytes long.
		/// </summary>
		public void MakeUDK(byte[] masterKey, byte[] PAN, int seqNo, out byte[] dest)
		{
			int i;
			byte[] portion1 = new byte[32];
			PAN.CopyTo(portion1, 0);
			portion1[PAN.Length] = (byte)(seqNo & 0xff);

			byte[] b1 = new byte[8];
			byte[] b2 = new byte[8];
			byte[] b3 = new byte[8];

			for (i = 0; i < 8; i++)
				b1[i] = portion1[i + PAN.Length - 7];
			TripleDES(b1, out b2, masterKey);
			for (i = 0; i < 8; i++)
				b1[i] = (byte)~b1[i];
			TripleDES(b1, out b3, masterKey);
			dest = new byte[16];

			byte[] final1;
			byte[] final2;
			AdjusttoOddParity(b2, out final1);
			AdjusttoOddParity(b3, out final2);
			final1.CopyTo(dest, 0);
			final2.CopyTo(dest, 8);
		}

		/// <summary>
		/// Returns the value of the first item with the tag, or null when none matches.
		/// </summary>
		public byte[] GetDataFromTag(int tag, System.Collections.ArrayList items)
		{
			foreach (PrimitiveTLV tlv in items)
			{
				if (tlv.tag == tag)
					return tlv.value;
			}

			return null;
		}

		/// <summary>
		/// Overwrites matching values in place, keeping each stored array's length; a longer val is
		/// cut off and a shorter one leaves the old tail bytes.
		/// </summary>
		void UpdateDataFromTag(int tag, System.Collections.ArrayList items, byte[] val)
		{
			foreach (PrimitiveTLV tlv in items)
			{
				if (tlv.tag == tag)
					ByteCopy(tlv.value, 0, val, 0, val.Length);
			}
		}

		/// <summary>
		/// Builds the response to a GENERATE AC command, status word included. It parses the
		/// command data with CDOL1 on the first call and CDOL2 after that, computes the cryptogram,
		/// and then formats either a tag-77 template or a tag-80 response.
		/// </summary>
		public byte[] GenerateAC(CardApplication app, byte[] command, bool quick)
		{
			byte[] portion96 = new byte[16];
			PrimitiveTLV tlvCDOL;
			PrimitiveTLV tlvAtc;
			PrimitiveTLV tlvUDK;
			int i;
			byte[] dacData = null;
			byte[] track2 = null;

			byte[] password = new byte[16];

			byte[] src;

			// The tag-77 format with dynamic data needs both P1 bit 0x10 and AIP bit 0x0100.
			bool withCryptogram = ((command[2] & 0x10) != 0 && (app.gpo.GetAFL().aip & 0x0100) != 0);

			opFormat77 = (quick || format2 || withCryptogram);

			// firstGeneration is read before the increment; a third or later call returns 6985
			// without touching the keys or cryptograms.
			bool firstGeneration = (app.genacCount == 0);
			if (++app.genacCount > 2)
			{
				src = new byte[2];
				src[0] = 0x69;
				src[1] = 0x85;
				return src;
			}

			for (i = 0; i < password.Length; i++)
				password[i] = 0;

			// A missing CDOL, or one shorter than 2 bytes, gets 6D00.
			tlvCDOL = app.FindItem((firstGeneration) ? 0x8c : 0x8d);	// tag CDOL

			if (tlvCDOL == null || tlvCDOL.GetLength(false) < 2)
			{
				src = new byte[2];
				src[0] = 0x6d;
				src[1] = 0x00;
				return src;
			}

			iadLength = 0;
			i = tlvCDOL.value.Length;
			int cIndex = 0;
			// Command data starts after the 5-byte APDU header; index advances only by the bytes
			// actually copied, so a short command leaves later values zero.
			int index = 5;
			if (firstGeneration)
				upn = null;

			// Each CDOL entry is a tag (two bytes when the low five bits of the first are all set,
			// as with 0x9f37) followed by a one-byte length. The next that many bytes of command
			// data become that element's value.
			while (i > 0)
			{
				PrimitiveTLV tlvData = new PrimitiveTLV();
				tlvData.tag = tlvCDOL.value[cIndex++];
				i--;
				if ((tlvData.tag & 0x1f) == 0x1f)
				{
					tlvData.tag <<= 8;
					tlvData.tag += tlvCDOL.value[cIndex++];
					i--;
				}
				tlvData.value = new byte[tlvCDOL.value[cIndex++]];
				i--;
				index += ByteCopy(tlvData.value, 0, command, index, tlvData.value.Length);
				switch (tlvData.tag)
				{
					case 0x9f37:
						upn = new byte[tlvData.value.Length];
						tlvData.value.CopyTo(upn, 0);
						break;
					case 0x9f4c:
						track2 = new byte[tlvData.value.Length];
						tlvData.value.CopyTo(track2, 0);
						break;
					case 0x9f45:
						dacData = new byte[tlvData.value.Length];
						tlvData.value.CopyTo(dacData, 0);
						break;
				} // switch

				// Stores new tags and refreshes known ones, so CDOL2 data updates values from
				// CDOL1.
				if (GetDataFromTag(tlvData.tag, recordTerminalTags) == null)
					recordTerminalTags.Add(tlvData);
				else
					UpdateDataFromTag(tlvData.tag, recordTerminalTags, tlvData.value);
			} // while more cdol items

			tlvAtc = app.FindItem(0x9f36);
			// Both the ATC (9f36) and a 9f37 value from this or the first call are required;
			// otherwise 6985.
			if (tlvAtc == null || upn == null)
			{
				src = new byte[2];
				src[0] = 0x69;
				src[1] = 0x85;
				return src;
			}

			// The card key comes from masterKeyCrypt, the PAN (5a) and the first byte of 5f34, or
			// 0 when that tag is absent. Without a PAN, portion96 stays 16 zero bytes.
			tlvUDK = app.FindItem(0x5a);
			if (tlvUDK != null)
			{
				PrimitiveTLV tlvPIN = app.FindItem(0x5f34);
				MakeUDK(masterKeyCrypt, tlvUDK.value, (tlvPIN == null) ? 0x00 : tlvPIN.value[0], out portion96);
			}

			if (app.genacCount == 2)
				cryptogram2 = CalculateCryptogram(app, portion96, tlvAtc.value, dacData);
			else
				cryptogram1 = CalculateCryptogram(app, portion96, tlvAtc.value, dacData);

			i = 0;
			if (opFormat77)
			{
				bool suppressCryptogram = true;
				int ddaLength;
				byte[] dda;
				if (withCryptogram)
				{
					// track2Data is 5 bytes followed by upn, with the upn length in byte 4 and
					// bytes 0 to 3 zero.
					byte RC = 5;

					byte[] track2Data = new byte[5 + upn.Length];
					upn.CopyTo(track2Data, 5);
					track2Data[4] = (byte)upn.Length;

					if (cryptogram1 != null)
					{
						dda = app.rsa.MakeDynamicData(app, track2Data, cryptogram1, RC);
						suppressCryptogram = false;
					}
					else
						dda = app.rsa.MakeDynamicData(app, track2Data, RC);

					// Adds 3 bytes for the 9f4b tag and length, plus one for the 0x81 length
					// prefix when dda exceeds 127 bytes.
					ddaLength = dda.Length + 3;
					if (dda.Length > 127)
						ddaLength++;
				}
				else
				{
					ddaLength = 0;
					dda = new byte[0];
				}

				// 23 counts 9f36 (5), 9f27 (4), 9f26 (11) and the 9f10 header (3); 12 leaves out
				// the 11 bytes of 9f26.
				int overhead = (suppressCryptogram) ? 23 : 12;

				// Non-quick mode adds the 77 tag, its length byte and the status word (4) to the
				// content. Quick mode uses a fixed 20: 9f27, 9f26, the 9f10 header and the status
				// word, without 9f36. Example: iadLength 32, no dda, with 9f26: length byte 55, 59
				// bytes in all.
				int packetLength = iadLength + ((quick) ? 20 : overhead + 4) + ddaLength;
				if (iadLength + overhead + ddaLength > 127)
					packetLength++;
				src = new byte[packetLength];

				if (!quick)
				{
					src[i++] = 0x77;
					if (iadLength + overhead + ddaLength > 127)
						src[i++] = 0x81;
					src[i++] = (byte)(iadLength + overhead + ddaLength);
					src[i++] = 0x9f;
					src[i++] = 0x36;
					src[i++] = 0x02;
					src[i++] = tlvAtc.value[0];
					src[i++] = tlvAtc.value[1];
				}

				src[i++] = 0x9f;
				src[i++] = 0x27;
				src[i++] = 0x01;
				// The cryptogram information data is 0x80 on the first generation and 0x00 on the
				// second.
				src[i++] = (byte)((firstGeneration) ? 0x80 : 0x00);

				if (suppressCryptogram)
				{
					src[i++] = 0x9f;
					src[i++] = 0x26;
					src[i++] = 0x08;
					// The second generation returns cryptogram2, the first cryptogram1.
					i += ByteCopy(src, i, (app.genacCount == 2) ? cryptogram2 : cryptogram1, 0, 8);
				}

				src[i++] = 0x9f;
				src[i++] = 0x10;
				src[i++] = (byte)iadLength;
				i += ByteCopy(src, i, iad, 0, iadLength);

				if (ddaLength != 0)
				{
					src[i++] = 0x9f;
					src[i++] = 0x4b;
					if (dda.Length > 127)
						src[i++] = 0x81;
					src[i++] = (byte)dda.Length;
					i += ByteCopy(src, i, dda, 0, dda.Length);
				}

				// The status word 9000 fills the last two bytes; i is left on the final byte.
				src[i++] = 0x90;
				src[i] = 0x00;
			}
			else
			{
				// Layout is 80, length, CID, ATC (2), cryptogram (8), IAD, 9000; the length counts
				// 11 + iadLength. Example: iadLength 7 gives length 18 and a 22-byte response.
				int packetLength = iadLength + 15;
				src = new byte[packetLength];

				src[i++] = 0x80;
				src[i++] = (byte)(iadLength + 11);
				src[i++] = (byte)((firstGeneration) ? 0x80 : 0x00);	// CID
				src[i++] = tlvAtc.value[0];
				src[i++] = tlvAtc.value[1];		// ATC
				i += ByteCopy(src, i, (app.genacCount == 2) ? cryptogram2 : cryptogram1, 0, 8);	// cryptogram
				i += ByteCopy(src, i, iad, 0, iadLength);
				src[i++] = 0x90;
				src[i] = 0x00;
			}

			return src;
		}
		
		/// <summary>
		/// Builds the cryptogram input and session key for the crypto version or payment scheme. It
		/// returns the 8-byte Des result and rebuilds iad and iadLength. A scheme matched by no
		/// branch gets an all-zero cryptogram.
		/// </summary>
		public byte[] CalculateCryptogram(CardApplication app, byte[] UDK, byte[] atc, byte[] dac)
		{
			byte[] cryptogram = new byte[8];
			byte[] b, b2;
			byte[] source = new byte[256];
			bool moreCrypto;
			iad = new byte[32];

			int i, sourceSize = 0;
			// Version 0xcc applies to every scheme. Input is the terminal data followed by all 32
			// iad bytes: 0f a4 01, five CVR bytes, zeros, and 0x0f at byte 16.
			if (cryptoVersion == 0xcc)
			{
				DeriveCCDKey(UDK, out sessionKeyCrypt, atc);

				for (i = 0; i < tlList1.Length; i += 2)
				{
					b = GetDataFromTag(tlList1[i], recordTerminalTags);
					if (b != null)
						sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
				}

				iad[0] = 0x0f;
				iad[1] = 0xa4;
				iad[2] = 0x01;
				iadLength = 3;
				for (i = 0; i < 5; i++)
					iad[iadLength++] = app.cvr[i];

				for (i = 8; i < 32; i++)
					iad[i] = 0x00;
				iad[16] = 0x0f;
				iadLength = 32;

				sourceSize += ByteCopy(source, sourceSize, iad, 0, 32);
				b = new byte[sourceSize];
				ByteCopy(b, 0, source, 0, sourceSize);
				security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);

				opFormat77 = true;
			}
			else
			{
				// The session key is the card key itself. Input is terminal data, AIP (high byte
				// first), ATC and the whole CVR. IAD is 06 01, version, CVR, then IDD when
				// present.
				if (app.paymentScheme == CardApplication.PaymentSchemes.Visa ||
					 app.paymentScheme == CardApplication.PaymentSchemes.Amex ||
					 app.paymentScheme == CardApplication.PaymentSchemes.USVisa)
				{
					UDK.CopyTo(sessionKeyCrypt, 0);
					for (i = 0; i < tlList1.Length; i += 2)
					{
						b = GetDataFromTag(tlList1[i], recordTerminalTags);
						if (b != null)
							sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
					}
					source[sourceSize++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
					source[sourceSize++] = (byte)(app.gpo.GetAFL().aip & 0xff);
					source[sourceSize++] = atc[0];
					source[sourceSize++] = atc[1];
					for (i = 0; i < app.cvr.Length; i++)
						source[sourceSize++] = app.cvr[i];

					b = new byte[sourceSize];
					ByteCopy(b, 0, source, 0, sourceSize);
					security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);

					iad[0] = 0x06;
					iad[1] = 0x01;
					iad[2] = (byte)cryptoVersion;
					iadLength = 3;
					for (i = 0; i < app.cvr.Length; i++)
						iad[iadLength++] = app.cvr[i];	// CVR
					if (app.idd != null)
					{
						for (i = 0; i < app.idd.Length; i++)
							iad[iadLength++] = app.idd[i];
					}
				}

				// Same input and IAD layout as the branch above, but the session key comes from
				// DeriveCUPKey.
				if (app.paymentScheme == CardApplication.PaymentSchemes.CUP)
				{
					DeriveCUPKey(UDK, out sessionKeyCrypt, atc);
					for (i = 0; i < tlList1.Length; i += 2)
					{
						b = GetDataFromTag(tlList1[i], recordTerminalTags);
						if (b != null)
							sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
					}
					source[sourceSize++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
					source[sourceSize++] = (byte)(app.gpo.GetAFL().aip & 0xff);
					source[sourceSize++] = atc[0];
					source[sourceSize++] = atc[1];
					for (i = 0; i < app.cvr.Length; i++)
						source[sourceSize++] = app.cvr[i];

					b = new byte[sourceSize];
					ByteCopy(b, 0, source, 0, sourceSize);
					security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);

					iad[0] = 0x06;
					iad[1] = 0x01;
					iad[2] = (byte)cryptoVersion;
					iadLength = 3;
					for (i = 0; i < app.cvr.Length; i++)
						iad[iadLength++] = app.cvr[i];	// CVR
					if (app.idd != null)
					{
						for (i = 0; i < app.idd.Length; i++)
							iad[iadLength++] = app.idd[i];	// IDD
					}
				}

				if (app.paymentScheme == CardApplication.PaymentSchemes.JCB)
				{
					moreCrypto = true;
					switch (cryptoVersion)
					{
						// Version 2 XORs the card key with a mask holding the ATC at bytes 6 and 7
						// and its complement at 14 and 15. Example: ATC 00 12 puts 00 12 and ff ed
						// there.
						case 0x02:
							ByteCopy(sessionKeyCrypt, 0, UDK, 0, UDK.Length);
							b2 = new byte[16];
							for (i = 0; i < 6; i++)
								b2[i] = 0;
							ByteCopy(b2, 6, atc, 0, 2);
							for (i = 8; i < 14; i++)
								b2[i] = 0;

							byte[] atc_complement = new byte[2];
							atc_complement[0] = (byte)(atc[0] ^ 0xff);
							atc_complement[1] = (byte)(atc[1] ^ 0xff);
							ByteCopy(b2, 14, atc_complement, 0, 2);

							for (i = 0; i < sessionKeyCrypt.Length; i++)
								sessionKeyCrypt[i] = (byte)(sessionKeyCrypt[i] ^ b2[i]);
							break;
						case 0x04:
							DeriveMchipKey(UDK, out sessionKeyCrypt, atc);
							moreCrypto = false;
							break;
						case 0x06:
							ByteCopy(sessionKeyCrypt, 0, UDK, 0, UDK.Length);
							moreCrypto = false;
							break;
						default:
							ByteCopy(sessionKeyCrypt, 0, UDK, 0, UDK.Length);
							break;
					}

					for (i = 0; i < tlList1.Length; i += 2)
					{
						b = GetDataFromTag(tlList1[i], recordTerminalTags);
						if (b != null)
							sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
					}
					source[sourceSize++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
					source[sourceSize++] = (byte)(app.gpo.GetAFL().aip & 0xff);
					source[sourceSize++] = atc[0];
					source[sourceSize++] = atc[1];
					sourceSize += ByteCopy(source, sourceSize, app.cvr, 0, app.cvr.Length);
					// IDD joins the cryptogram input only for version 4, though the IAD below
					// always carries it when present.
					if (app.idd != null && cryptoVersion == 0x04)
						sourceSize += ByteCopy(source, sourceSize, app.idd, 0, app.idd.Length);

					iad[0] = 0x0a;
					iad[1] = 0x01;
					iad[2] = (byte)cryptoVersion;
					iadLength = 3;
					iadLength += ByteCopy(iad, iadLength, app.cvr, 0, app.cvr.Length);	// CVR
					if (app.idd != null)
						iadLength += ByteCopy(iad, iadLength, app.idd, 0, app.idd.Length);
					// iad[0] becomes the count of the bytes after it.
					iad[0] = (byte)(iadLength - 1);
					b = new byte[sourceSize];
					ByteCopy(b, 0, source, 0, sourceSize);
					if (moreCrypto)
						security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);
					else
						security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);
				}

				if (app.paymentScheme == CardApplication.PaymentSchemes.MChip)
				{
					// Input is terminal data, AIP, ATC and the first 6 CVR bytes; app.cvr must
					// hold at least 6.
					for (i = 0; i < tlList1.Length; i += 2)
					{
						b = GetDataFromTag(tlList1[i], recordTerminalTags);
						if (b != null)
							sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
					}
					source[sourceSize++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
					source[sourceSize++] = (byte)(app.gpo.GetAFL().aip & 0xff);
					source[sourceSize++] = atc[0];
					source[sourceSize++] = atc[1];
					sourceSize += ByteCopy(source, sourceSize, app.cvr, 0, 6);

					// Version bit 0x02 picks the MChip derivation with ATC, 00 00 and the first
					// four bytes of 9f37 (bit 0x04 clear) or the CCD derivation (bit 0x04 set).
					if ((cryptoVersion & 0x02) != 0)
					{
						if ((cryptoVersion & 0x04) == 0)
						{
							byte[] derivator = new byte[8];
							derivator[0] = atc[0];
							derivator[1] = atc[1];
							derivator[2] = 0;
							derivator[3] = 0;
							b = GetDataFromTag(0x9f37, recordTerminalTags);
							ByteCopy(derivator, 4, b, 0, 4);
							DeriveMchipKey(UDK, out sessionKeyCrypt, derivator);
						}
						else
						{
							DeriveCCDKey(UDK, out sessionKeyCrypt, atc);
						}
					}
					else
					{
						// With bit 0x02 clear, iad serves as scratch for the derivation block:
						// ATC, f0 or 0f, 00, first four upn bytes. Each result gives one half of
						// the session key before iad is rebuilt below.
						iad[0] = atc[0];
						iad[1] = atc[1];
						iad[2] = 0xf0;
						iad[3] = 0;
						ByteCopy(iad, 4, upn, 0, 4);
						TripleDES(iad, out b, UDK);
						sessionKeyCrypt = new byte[16];
						ByteCopy(sessionKeyCrypt, 0, b, 0, 8);
						iad[2] = 0x0f;
						TripleDES(iad, out b, UDK);
						ByteCopy(sessionKeyCrypt, 8, b, 0, 8);
					}

					// IAD is 01, version, six CVR bytes, two DAC bytes (00 00 without 9f45), then
					// IDD. IDD also joins the input when version bit 0x01 is set.
					iad[0] = 0x01;
					iad[1] = (byte)cryptoVersion;
					iadLength = 2;
					iadLength += ByteCopy(iad, iadLength, app.cvr, 0, 6);

					if (dac == null)
					{
						iad[iadLength++] = 0x00;
						iad[iadLength++] = 0x00;
					}
					else
					{
						iad[iadLength++] = dac[0];
						iad[iadLength++] = dac[1];
					}
					if (app.idd != null)
					{
						iadLength += ByteCopy(iad, iadLength, app.idd, 0, app.idd.Length);

						if ((cryptoVersion & 0x01) != 0)
						{
							sourceSize += ByteCopy(source, sourceSize, app.idd, 0, app.idd.Length);
						}
					}
					b = new byte[sourceSize];
					ByteCopy(b, 0, source, 0, sourceSize);
					security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);

					opFormat77 = true;
				}

				if (app.paymentScheme == CardApplication.PaymentSchemes.Discover ||
					 app.paymentScheme == CardApplication.PaymentSchemes.DPAS ||
					 app.paymentScheme == CardApplication.PaymentSchemes.RuPay)
				{
					for (i = 0; i < tlList1.Length; i += 2)
					{
						b = GetDataFromTag(tlList1[i], recordTerminalTags);
						if (b != null)
							sourceSize += ByteCopy(source, sourceSize, b, 0, tlList1[i + 1]);
					}
					source[sourceSize++] = (byte)((app.gpo.GetAFL().aip >> 8) & 0xff);
					source[sourceSize++] = (byte)(app.gpo.GetAFL().aip & 0xff);
					source[sourceSize++] = atc[0];
					source[sourceSize++] = atc[1];

					// For version 5 the input gets the whole IAD, after iad[0] has been set to its
					// byte count; otherwise it gets the first 6 CVR bytes.
					iad[0] = 0x01;
					iad[1] = (byte)cryptoVersion;
					iadLength = 2;
					iadLength += ByteCopy(iad, iadLength, app.cvr, 0, app.cvr.Length);	// CVR
					if (app.idd != null)
						iadLength += ByteCopy(iad, iadLength, app.idd, 0, app.idd.Length);
					iad[0] = (byte)(iadLength - 1);
					if (cryptoVersion == 0x05)
						sourceSize += ByteCopy(source, sourceSize, iad, 0, iadLength);
					else
						sourceSize += ByteCopy(source, sourceSize, app.cvr, 0, 6);
					b = new byte[sourceSize];
					ByteCopy(b, 0, source, 0, sourceSize);

					DeriveMchipKey(UDK, out sessionKeyCrypt, atc);
					security.Des(b, out cryptogram, sessionKeyCrypt, Crypto.DESFlags.DES_CRYPTOGRAM);

					opFormat77 = true;
				}
			}

			return cryptogram;
		}

		/// <summary>
		/// Handles EXTERNAL AUTHENTICATE-style commands and returns only a two-byte status. With
		/// nonzero P2, it checks the 8 bytes at offset 5 as an issuer cryptogram. With P2 zero, it
		/// checks them against a value built from cryptogram1 and sessionKeyCrypt.
		/// </summary>
		public byte[] ExternalAuthenticate(CardApplication app, byte[] command)
		{
			int i;
			PrimitiveTLV tlvATC, tlvUDK;
			byte[] pad0 = new byte[8];
			byte[] midCryptogram;
			byte[] SW12 = new byte[2];

			byte[] portion96 = new byte[16];

			byte[] cmdData = new byte[8];
			byte[] result = new byte[8];

			for (i = 0; i < 8; i++)
				pad0[i] = 0x00;
			// Bytes 13 and 14 of a long enough command start the block that the P2-zero branch
			// XORs with cryptogram1.
			if (command.Length > 14)
			{
				pad0[0] = command[13];
				pad0[1] = command[14];
			}

			if (command[3] != 0)
			{
				// Issuer authentication
				for (i = 0; i < 8; i++)
					cryptogram1[i] = command[5 + i];

				// The MAC master key replaces sessionKeyCrypt here, so this branch also changes
				// the key the P2-zero branch uses later.
				tlvUDK = app.FindItem(0x5a, true);
				if (tlvUDK != null)
				{
					PrimitiveTLV tlvPIN = app.FindItem(0x5f34, true);
					MakeUDK(masterKeyMAC, tlvUDK.value, (tlvPIN == null) ? 0x00 : tlvPIN.value[0], out portion96);
				}

				portion96.CopyTo(sessionKeyCrypt, 0);

				// The block is the 5 header bytes, the first two bytes of tag cf and its third
				// byte plus one, wrapping at 256; tag cf needs at least 3 bytes. A missing cf
				// gives 6400.
				if ((tlvATC = app.FindItem(0xcf, true)) != null)
				{
					for (i = 0; i < 5; i++)
						cmdData[i] = command[i];
					cmdData[5] = tlvATC.value[0];
					cmdData[6] = tlvATC.value[1];
					cmdData[7] = (byte)(tlvATC.value[2] + 1);
					TripleDES(cmdData, out result, sessionKeyCrypt);
					if (CardSimulator.ByteCompare(result, cryptogram1, 8))
						SW12[0] = 0x63;
					else
						SW12[0] = 0x90;
				}
				else
					SW12[0] = 0x64;
				SW12[1] = 0x00;
			}
			else
			{
				for (i = 0; i < 8; i++)
					pad0[i] ^= cryptogram1[i];

				TripleDES(pad0, out midCryptogram, sessionKeyCrypt);
				byte[] finalData = new byte[8];
				ByteCopy(finalData, 0, command, 5, 8);
				if (CardSimulator.ByteCompare(midCryptogram, finalData, 8))
					SW12[0] = 0x63;
				else
					SW12[0] = 0x90;
				SW12[1] = 0x00;
			}

			return SW12;
		}

		/// <summary>
		/// Returns a copy of the used IAD bytes; before any cryptogram iadLength is 0, so the copy
		/// is empty.
		/// </summary>
		public byte[] getIAD()
		{
			byte[] src = new byte[iadLength];
			ByteCopy(src, 0, iad, 0, iadLength);
			return src;
		}

		/// <summary>
		/// Checks the MAC on an application block or unblock script command. The result sets
		/// app.blocked according to INS: 0x1e blocks, others unblock. The MAC is computed over the
		/// header, ATC and cryptogram1 under a session key from masterKeyMAC.
		/// </summary>
		public byte[] ApplicationBlock(CardApplication app, byte[] command)
		{
			PrimitiveTLV tlvAtc, tlvPIN;
			byte[] messageBlocks = new byte[32], bakCryptogram1 = new byte[8], MAC1 = new byte[8], UDK = new byte[16], source;
			int pos, len, leftLength, rightLength;

			// Without a PAN the card key stays 16 zero bytes.
			byte[] upn = app.FindPAN();
			if (upn != null)
			{
				tlvPIN = app.FindItem(0x5f34);
				MakeUDK(masterKeyMAC, upn, (tlvPIN == null) ? 0x00 : tlvPIN.value[0], out UDK);
			}

			ByteCopy(bakCryptogram1, 0, cryptogram1, 0, 8);
			tlvAtc = app.FindItem(0x9f36);
			if (cryptoVersion == 0xcc)
				DeriveCCDKey(UDK, out sessionKeyMAC, tlvAtc.value);
			else
			{
				if (app.paymentScheme == CardApplication.PaymentSchemes.MChip)
				{
					// Adds macSequence to the last byte and carries into bytes 6 down to 0 when
					// the sum wraps, detected by the result falling below the original. Example:
					// 0xfe plus 3 gives 0x01, so byte 6 is incremented.
					bakCryptogram1[7] = (byte)(bakCryptogram1[7] + macSequence);
					if (bakCryptogram1[7] < cryptogram1[7])
					{
						pos = 6;
						while (pos >= 0)
						{
							if (++bakCryptogram1[pos] != 0)
								break;
							pos--;
						}
					}

					ByteCopy(messageBlocks, 0, bakCryptogram1, 0, 8);
					messageBlocks[2] = 0xf0;
					TripleDES(messageBlocks, out sessionKeyMAC, UDK);
					messageBlocks[2] = 0x0f;
					TripleDES(messageBlocks, out source, UDK);
					ByteCopy(sessionKeyMAC, 8, source, 0, 8);
					macSequence++;
				}
				else
				{
					// Non-MChip schemes XOR the ATC into bytes 6 and 7 and its complement into
					// bytes 14 and 15.
					ByteCopy(sessionKeyMAC, 0, UDK, 0, 16);
					sessionKeyMAC[6] ^= tlvAtc.value[0];
					sessionKeyMAC[7] ^= tlvAtc.value[1];
					sessionKeyMAC[14] ^= (byte)~tlvAtc.value[0];
					sessionKeyMAC[15] ^= (byte)~tlvAtc.value[1];
				}
			}

			// The 15-byte MAC input is the 5 header bytes, the ATC and the possibly adjusted
			// cryptogram copy.
			ByteCopy(messageBlocks, 0, command, 0, 5);	// ADB and reserved bytes
			ByteCopy(messageBlocks, 5, tlvAtc.value, 0, 2);
			ByteCopy(messageBlocks, 7, bakCryptogram1, 0, 8);
			source = new byte[15];
			ByteCopy(source, 0, messageBlocks, 0, 15);
			security.Des(source, out MAC1, sessionKeyMAC, Crypto.DESFlags.DES_CRYPTOGRAM);

			// The default is an 8-byte MAC right after the header. With CLA 0x8c, the data is
			// walked as one-byte tags and lengths until tag 8e, whose length becomes the MAC
			// length and whose value starts at pos.
			pos = 5;
			leftLength = 8;
			rightLength = 8;
			if (command[0] == 0x8c)
			{
				len = command[4];
				while (len > 0)
				{
					if (command[pos++] == 0x8e)
					{
						rightLength = command[pos++];
						break;
					}
					leftLength = command[pos++];
					len -= leftLength + 2;
					pos += leftLength;
				}
			}

			byte[] SW = new byte[2];

			source = new byte[rightLength];
			ByteCopy(source, 0, command, pos, rightLength);
			// When ByteCompare reports false the command gets 9000 and the block flag is updated;
			// otherwise 6988 and the flag is unchanged.
			if (!CardSimulator.ByteCompare(MAC1, source, rightLength))
			{
				SW[0] = 0x90;
				SW[1] = 0x00;

				if (command[1] == 0x1e)
					app.blocked = true;
				else
					app.blocked = false;
			}
			else
			{
				SW[0] = 0x69;
				SW[1] = 0x88;
			}

			return SW;
		}

		/// <summary>
		/// Handles a PIN change script command. It verifies the MAC, takes the PIN block when
		/// present, and stores the new digits in app.pin, resetting its try counter. An application
		/// without a PIN object gets 6D00.
		/// </summary>
		public byte[] PINChange(CardApplication app, byte[] command)
		{
			bool hasPIN, encipher;
			PrimitiveTLV tlvAtc, tlvPIN;
			byte[] messageBlocks = new byte[128], bakCryptogram1 = new byte[8], MAC1 = new byte[16], UDK = new byte[16], UDK2 = new byte[16], source;
			int i, j, k = 5, m, n;
			byte[] SW12 = new byte[2];

			int lengthMAC = 8;
			int lengthPIN = 0;

			if (app.pin == null)
			{
				SW12[0] = 0x6D;
				SW12[1] = 0x00;
				return SW12;
			}

			encipher = true;

			// With CLA 0x8c, tag 87 marks an enciphered PIN block whose value starts one byte past
			// the length (k = i + 1), and 81 a plain one. Tag 8e gives the MAC length, and i is
			// left on the MAC value.
			if (command[0] == 0x8c)
			{
				i = 5;
				j = command[4];
				while (j > 0)
				{
					n = command[i++];
					if (n == 0x8e)
					{
						lengthMAC = command[i++];
						break;
					}

					m = command[i++];
					if (n == 0x87)
					{
						lengthPIN = m;
						encipher = true;
						k = i + 1;
					}
					if (n == 0x81)
					{
						lengthPIN = m;
						encipher = false;
						k = i;
					}
					j -= m + 2;
					i += m;
				} // while more tlv items
			}
			else
			{
				// Without that class, the data is the PIN block followed by an 8-byte MAC, so the
				// PIN length is Lc minus 8.
				k = 5;
				lengthPIN = command[4] - lengthMAC;
				i = k + lengthPIN;
				encipher = true;
			}

			hasPIN = (lengthPIN > 0);

			byte[] upn = app.FindPAN();
			if (upn != null)
			{
				tlvPIN = app.FindItem(0x5f34);
				MakeUDK(masterKeyMAC, upn, (tlvPIN == null) ? 0x00 : tlvPIN.value[0], out UDK);
				MakeUDK(masterKeyEnc, upn, (tlvPIN == null) ? 0x00 : tlvPIN.value[0], out UDK2);
			}

			ByteCopy(bakCryptogram1, 0, cryptogram1, 0, 8);
			tlvAtc = app.FindItem(0x9f36);
			if (cryptoVersion == 0xcc)
			{
				DeriveCCDKey(UDK, out sessionKeyMAC, tlvAtc.value);
				DeriveCCDKey(UDK2, out sessionKeyEnc, tlvAtc.value);
			}
			else
			{
				if (app.paymentScheme == CardApplication.PaymentSchemes.MChip)
				{
					bakCryptogram1[7] = (byte)(bakCryptogram1[7] + macSequence);
					if (bakCryptogram1[7] < cryptogram1[7])
					{
						j = 6;
						while (j >= 0)
						{
							if (++bakCryptogram1[j] != 0)
								break;
							j--;
						}
					}

					// The same two derivation blocks (byte 2 set to f0, then 0f) give both session
					// keys, under the MAC card key and the encipherment card key.
					source = new byte[8];
					byte[] derived = new byte[8];
					ByteCopy(source, 0, bakCryptogram1, 0, 8);
					source[2] = 0xf0;
					TripleDES(source, out derived, UDK);
					ByteCopy(sessionKeyMAC, 0, derived, 0, 8);
					TripleDES(source, out derived, UDK2);
					ByteCopy(sessionKeyEnc, 0, derived, 0, 8);
					source[2] = 0x0f;
					TripleDES(source, out derived, UDK);
					ByteCopy(sessionKeyMAC, 8, derived, 0, 8);
					TripleDES(source, out derived, UDK2);
					ByteCopy(sessionKeyEnc, 8, derived, 0, 8);
					macSequence++;
				}
				else
				{
					ByteCopy(sessionKeyMAC, 0, UDK, 0, 16);
					sessionKeyMAC[6] ^= tlvAtc.value[0];
					sessionKeyMAC[7] ^= tlvAtc.value[1];
					sessionKeyMAC[14] ^= (byte)~tlvAtc.value[0];
					sessionKeyMAC[15] ^= (byte)~tlvAtc.value[1];

					ByteCopy(sessionKeyEnc, 0, UDK2, 0, 16);
					sessionKeyEnc[6] ^= tlvAtc.value[0];
					sessionKeyEnc[7] ^= tlvAtc.value[1];
					sessionKeyEnc[14] ^= (byte)~tlvAtc.value[0];
					sessionKeyEnc[15] ^= (byte)~tlvAtc.value[1];
				}
			}

			ByteCopy(messageBlocks, 0, command, 0, 5);	// ADB and reserved bytes
			ByteCopy(messageBlocks, 5, tlvAtc.value, 0, 2);
			ByteCopy(messageBlocks, 7, bakCryptogram1, 0, 8);
			// The MAC input adds lengthPIN command bytes from offset 5 to the 15-byte header, ATC
			// and cryptogram part.
			if (hasPIN)
				ByteCopy(messageBlocks, 15, command, 5, lengthPIN);

			source = new byte[15 + lengthPIN];
			ByteCopy(source, 0, messageBlocks, 0, 15 + lengthPIN);

			security.Des(source, out MAC1, sessionKeyMAC, Crypto.DESFlags.DES_CRYPTOGRAM);
			// The source buffer is reused to hold the received MAC read from offset i.
			ByteCopy(source, 0, command, i, lengthMAC);
			if (!CardSimulator.ByteCompare(MAC1, source, lengthMAC))
			{
				if (hasPIN)
				{
					if (encipher)
					{
						source = new byte[lengthPIN];
						ByteCopy(source, 0, command, k, lengthPIN);
						DES3Decrypt(source, out messageBlocks, sessionKeyEnc);
					}
					else
						ByteCopy(messageBlocks, 0, command, k, lengthPIN);

					// A block longer than 8 bytes has its length nibble in byte 1, otherwise in
					// byte 0. Digits follow two per byte, high nibble first, each turned into an
					// ASCII digit. Example: 24 12 34 gives "1234".
					if (lengthPIN > 8)
						j = 1;
					else
						j = 0;

					lengthPIN = messageBlocks[j] & 0x0f;
					k = 0;
					j++;
					app.pin.value = "";
					while (k < lengthPIN)
					{
						app.pin.value += (char)((messageBlocks[j] >> 4) + 0x30);
						if (++k < lengthPIN)
						{
							app.pin.value += (char)((messageBlocks[j] & 0x0f) + 0x30);
							k++;
						}

						j++;
					}
				}

				SW12[0] = 0x90;
				SW12[1] = 0x00;
				// The try counter is reset even when the command carried no PIN.
				app.pin.counter = app.pin.maxCounter;
			}
			else
			{
				SW12[0] = 0x69;
				SW12[1] = 0x88;
			}

			return SW12;
		}

		/// <summary>
		/// Splits the 16-byte src into two 8-byte halves. It XORs the last byte of the first with
		/// diverse and of the second with diverse | 0xf0, runs TripleDES on each under key, and
		/// joins the results. Example: diverse 2 uses 0x02 and 0xf2.
		/// </summary>
		void Phi(byte[] src, out byte[] dest, byte[] key, int diverse)
		{
			byte[] b1 = new byte[8];
			byte[] b2;
			int j = 0;

			for (int i = 0; i < 8; i++)
				b1[i] = src[j++];
			b1[7] ^= (byte)diverse;
			TripleDES(b1, out b2, key);

			dest = new byte[16];
			ByteCopy(dest, 0, b2, 0, 8);

			for (int i = 0; i < 8; i++)
				b1[i] = src[j++];
			b1[7] ^= (byte)(diverse | 0xf0);
			TripleDES(b1, out b2, key);
			ByteCopy(dest, 8, b2, 0, 8);
		}

		/// <summary>
		/// Walks the 16-bit ATC two bits at a time from bits 0-1 up to 14-15, eight Phi calls in
		/// all, starting from 16 zero bytes keyed by the card key. Each step feeds the previous
		/// output as input and the one before it as key. Example: ATC 0x0012 gives diversifiers 2,
		/// 0, 1, 0, 0, 0, 0, 0.
		/// </summary>
		void DeriveCCDKey(byte[] UDK, out byte[] sessionKey, byte[] pAtc)
		{
			byte[] portion = new byte[16];
			byte[] left = new byte[16];
			byte[] right = new byte[16];

			int i;
			int atc = ((pAtc[0] & 0xff) << 8) + pAtc[1];
			for (i = 0; i < 16; i++)
				right[i] = 0x00;
			ByteCopy(portion, 0, UDK, 0, 16);
			Phi(right, out left, portion, atc & 0x03);
			for (i = 1; i < 7; i++)
			{
				ByteCopy(right, 0, left, 0, 16);
				Phi(right, out left, portion, (atc >> i * 2) & 0x03);
				ByteCopy(portion, 0, right, 0, 16);
			}
			Phi(left, out sessionKey, portion, (atc >> 14) & 0x03);
		}

		/// <summary>
		/// The block is the first two pAtc bytes, then f0 (left half) or 0f (right half), then pAtc
		/// bytes 3 to 7 when present, otherwise zeros. Example: ATC 00 12 gives 00 12 f0 00 00 00
		/// 00 00. pAtc needs at least 2 bytes.
		/// </summary>
		void DeriveMchipKey(byte[] UDK, out byte[] sessionKey, byte[] pAtc)
		{
			byte[] key = new byte[16];
			byte[] b1;
			byte[] derivate = new byte[8];

			sessionKey = new byte[16];

			int i;
			for (i = 0; i < 2; i++)
				derivate[i] = pAtc[i];
			derivate[i++] = 0xf0;
			for (; i < 8 && i < pAtc.Length; i++)
				derivate[i] = pAtc[i];
			ByteCopy(key, 0, UDK, 0, 16);
			TripleDES(derivate, out b1, key);
			ByteCopy(sessionKey, 0, b1, 0, 8);

			for (i = 0; i < 2; i++)
				derivate[i] = pAtc[i];
			derivate[i++] = 0x0f;
			for (; i < 8 && i < pAtc.Length; i++)
				derivate[i] = pAtc[i];
			TripleDES(derivate, out b1, key);
			ByteCopy(sessionKey, 8, b1, 0, 8);
		}

		/// <summary>
		/// Left half encrypts six zero bytes followed by the ATC; right half uses the complemented
		/// ATC in bytes 6 and 7. Example: ATC 00 12 gives 00 12 then ff ed.
		/// </summary>
		void DeriveCUPKey(byte[] UDK, out byte[] sessionKey, byte[] pAtc)
		{
			byte[] key = new byte[16];
			byte[] b1;
			byte[] derivate = new byte[8];

			sessionKey = new byte[16];

			int i;
			int j;
			for (i = 0; i < 6; i++)
				derivate[i] = 0x00;
			j = 0;
			for (; i < 8 && j < pAtc.Length; i++, j++)
				derivate[i] = pAtc[j];
			ByteCopy(key, 0, UDK, 0, 16);
			TripleDES(derivate, out b1, key);
			ByteCopy(sessionKey, 0, b1, 0, 8);

			for (i = 6, j = 0; i < 8 && j < pAtc.Length; i++, j++)
				derivate[i] = (byte)(pAtc[j] ^ 0xff);
			TripleDES(derivate, out b1, key);
			ByteCopy(sessionKey, 8, b1, 0, 8);
		}
	}
}
