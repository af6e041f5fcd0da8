/*
 * Models EMV BER-TLV data for the card simulator. PrimitiveTLV holds one tag and its value and
 * encodes them, while ConstructedTLV holds nested primitive and constructed children that are
 * loaded recursively from two XML layouts and encoded with computed lengths. FindItem searches the
 * tree depth-first and returns the item itself, so callers can replace a value in place. Lengths
 * are encoded in one byte, with an 81 prefix when they exceed 127.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using CPTester;

namespace CardSim
{
	/// <summary>
	/// Primitive TLV tag items
	/// </summary>
	public class PrimitiveTLV
	{
		public int tag;
		/// <summary>
		/// Items coded as literal are emitted without a tag or length.
		/// </summary>
		TLVCodeStyle coding;	// T always coded, L maybe, value may be printing chars
		public byte[] value;

		public PrimitiveTLV()
		{
			tag = 0;
			coding = TLVCodeStyle.unknown;
			value = new byte[0];
		}

        /// <summary>
        /// Returns false for missing="1" so the caller drops the item. Code "text" stores the value
        /// as characters through String2Byte, and any other code reads it as hex.
        /// </summary>
        public bool LoadFromXML(XmlElement root)
        {
            string s = root.GetAttribute("missing");
            if (s != null && s == "1")
            {
                return false;
            }
            s = root.GetAttribute("code");
            if (s == "text")
            {
                coding = TLVCodeStyle.ans;
            }
            else if (s == "literal")
            {
                coding = TLVCodeStyle.literal;
            }
            else
            {
                coding = TLVCodeStyle.b;
            }
            foreach (XmlElement el in root)
            {
                if (el.Name == "tag")
                {
                    // A tag that fails to parse as hex becomes 0, because TryParse sets its out
                    // value to zero on failure.
                    int.TryParse(el.InnerText, System.Globalization.NumberStyles.HexNumber, null, out tag);
                }
                else if (el.Name == "value")
                {
                    if (coding == TLVCodeStyle.ans)
                    {
                        value = TclInterpreter.String2Byte(el.InnerText);
                    }
                    else
                    {
                        value = TclInterpreter.Hex2Binary(el.InnerText, 0, "00");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The tag comes from the id attribute as hex, and the element's whole text is the hex
        /// value.
        /// </summary>
        public void LoadFromMBXML(XmlNode root)
        {
            XmlNode attrib = root.Attributes.GetNamedItem("id");
            if (attrib != null)
            {
                int.TryParse(attrib.InnerText, System.Globalization.NumberStyles.HexNumber, null, out tag);
            }
            value = TclInterpreter.Hex2Binary(root.InnerText, 0, "00");
        }

        /// <summary>
        /// Example: tag 9F46 with 128 value bytes gives 128, plus 2, plus 1 for the second tag
        /// byte, plus 1 for the 81 prefix, which is 132. Literal items count only the value.
        /// </summary>
        public int GetLength(bool includeTL)
		{
			int	wl = value.Length;
			if (coding != TLVCodeStyle.literal)
			{
				if (includeTL)
				{
					wl += 2;
					if (tag > 256) wl++;
					if (tag > 65536) wl++;
					if (value.Length > 127) wl++;
				}
			}
			return wl;
		}

		/// <summary>
		/// Writes the tag bytes most significant first, then 81 if the value is over 127 bytes,
		/// then the low byte of the length, then the value.
		/// </summary>
		public byte[] OutputTLV()
		{
			byte[] tlvb = new byte[GetLength(true)];
			int j = 0;
			if (coding != TLVCodeStyle.literal)
			{
				if (tag > 65535)
				{
					tlvb[j++] = (byte)((tag >> 16) & 0xFF);
				}
				if (tag > 255) 
				{
					tlvb[j++] = (byte)((tag >> 8 ) & 0xFF);
				}
				tlvb[j++] = (byte)((tag) & 0xFF);
				if (value.Length > 127) tlvb[j++] = 0x81;
				tlvb[j++] = (byte)((value.Length)        & 0xFF);
			}

			int i=0;
			while (i < value.Length && j < tlvb.Length) tlvb[j++] = value[i++];
			return tlvb;
		}

		/// <summary>
		/// Encodes the argument under this item's tag and coding. The buffer is sized by GetLength
		/// from the stored value, and copying stops at the end of that buffer.
		/// </summary>
		public byte[] OutputTLV(byte[] value)
		{
			byte[] tlvb = new byte[GetLength(true)];
			int j = 0;
			if (coding != TLVCodeStyle.literal)
			{
				if (tag > 65535)
				{
					tlvb[j++] = (byte)((tag >> 16) & 0xFF);
				}
				if (tag > 255) 
				{
					tlvb[j++] = (byte)((tag >> 8 ) & 0xFF);
				}
				tlvb[j++] = (byte)((tag) & 0xFF);
				if (value.Length > 127) tlvb[j++] = 0x81;
				tlvb[j++] = (byte)((value.Length)        & 0xFF);
			}

			int i=0;
			while (i < value.Length && j < tlvb.Length) tlvb[j++] = value[i++];
			return tlvb;
		}

		/// <summary>
		/// Returns the encoded item followed by status 90 00, with two bytes reserved for the
		/// status word. Only one or two tag bytes are written here.
		/// </summary>
		public byte[] GetData()
		{
			byte[] tlvb = new byte[GetLength(true) + 2];
			int j = 0;
			if (coding != TLVCodeStyle.literal)
			{
				if (tag > 255) 
				{
					tlvb[j++] = (byte)((tag >> 8 ) & 0xFF);
				}
				tlvb[j++] = (byte) tag;
				if (value.Length > 127) tlvb[j++] = 0x81;
				tlvb[j++] = (byte)((value.Length)        & 0xFF);
			}

			int i=0;
			while (i < value.Length && j < tlvb.Length - 2) tlvb[j++] = value[i++];
			tlvb[j++] = 0x90;
			tlvb[j] = 0x00;
			return tlvb;
		}
	}

	// *** Constructed TLVs
	public class ConstructedTLV
	{
		public int					tag;
		/// <summary>
		/// Primitive children, which are output before all constructed children whatever the XML
		/// order.
		/// </summary>
		public ArrayList			prim;
		public ArrayList			constr;

		public  ConstructedTLV()
		{
			tag = 0;
			prim = new ArrayList();
			constr = new ArrayList();
		}

		/// <summary>
		/// Only elements under value become children: prim items flagged missing are skipped, and
		/// constr items recurse.
		/// </summary>
		public void LoadFromXML(XmlElement root)
		{
			foreach (XmlElement el in root.SelectNodes("*"))
			{
				if (el.Name == "tag")
				{
					int.TryParse(el.InnerText, System.Globalization.NumberStyles.HexNumber, null, out tag);
				}
				else if (el.Name == "value")
				{
					foreach (XmlElement vel in el.SelectNodes("*"))
					{
						if (vel.Name == "constr")
						{
							ConstructedTLV stlv = new ConstructedTLV();
							stlv.LoadFromXML(vel);
							constr.Add(stlv);
						}
						else if (vel.Name == "prim")
						{
							PrimitiveTLV ptlv = new PrimitiveTLV();
							if (ptlv.LoadFromXML(vel))
							{
							    prim.Add(ptlv);                                
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Alternative layout: the id attribute is the hex tag, Tag children become primitives and
        /// TagStruct children become nested structures.
        /// </summary>
        public void LoadFromMBXML(XmlNode root)
        {
            XmlNode attrib = root.Attributes.GetNamedItem("id");
            if (attrib != null)
            {
                int.TryParse(attrib.InnerText, System.Globalization.NumberStyles.HexNumber, null, out tag);
            }
            XmlNodeList tags = root.SelectNodes("Tag");
            foreach (XmlNode tagX in tags)
            {
                PrimitiveTLV ptlv = new PrimitiveTLV();
                ptlv.LoadFromMBXML(tagX);
                prim.Add(ptlv);
            }
            tags = root.SelectNodes("TagStruct");
            foreach (XmlNode tagX in tags)
            {
                ConstructedTLV stlv = new ConstructedTLV();
                stlv.LoadFromMBXML(tagX);
                constr.Add(stlv);
            }
        }

        /// <summary>
        /// noTag=true gives only the content length, and false adds this item's own tag and length
        /// bytes. Nested constructed items are always counted with their headers.
        /// </summary>
        public int GetLength(bool noTag)
		{
			int wl = 0;
			foreach (PrimitiveTLV ptlv in prim)
			{
				wl += ptlv.GetLength(true);
			}
			foreach (ConstructedTLV stlv in constr)
			{
				wl += stlv.GetLength(false);
			}
			if (!noTag)
			{
				if (wl > 127) wl++;
				if (tag > 256) wl++;
				if (tag > 65536) wl++;
				wl += 2;
			}
			return wl;
		}

		public byte[] OutputTLV()
		{
			byte[] subtlv;
			byte[] tlvb = new byte[GetLength(false)];
			int j = 0;
			if (tag > 255) 
			{
				tlvb[j++] = (byte)( (tag >>8 ) & 0xFF);
			}
			tlvb[j++] = (byte)((tag) & 0xFF);
			// The length field is the content length, so 140 content bytes give 81 8C.
			int l = GetLength(true);
			if (l > 127) 
			{
				tlvb[j++] = 0x81;
			}
			tlvb[j++] = (byte)(l & 0xFF);

			foreach (PrimitiveTLV ptlv in prim)
			{
				subtlv = ptlv.OutputTLV();
				subtlv.CopyTo(tlvb, j);
				j += subtlv.Length;
			}
			foreach (ConstructedTLV stlv in constr)
			{
				subtlv = stlv.OutputTLV();
				subtlv.CopyTo(tlvb, j);
				j += subtlv.Length;
			}
			return tlvb;
		}

		/// <summary>
		/// Depth-first: this level's primitives first, then each constructed child in order. The
		/// first match wins, and null means not found.
		/// </summary>
		public PrimitiveTLV FindItem(int tag)
		{
			foreach (PrimitiveTLV ptlv in prim)
			{
				if (ptlv.tag == tag)
                    return ptlv;
			}
			foreach (ConstructedTLV stlv in constr)
			{
				PrimitiveTLV x;
				x = stlv.FindItem(tag);
				if (x != null)
                    return x;
			}
		    return null;
		}
	}

	// EMV tags the card model looks up by name.
	public enum TLVTags { Track2EquivalentData = 0x57, ApplicationPAN = 0x5A, ApplicationTransactionCounter = 0x9F36 }
}
