/*
 * Keeps public keys grouped into sets by RID bytes, each key identified in its set by an index and
 * holding a modulus, exponent and optional expiry text. PublicKeyCollection loads keys from an XML
 * file, an INI-style text file or a binary .sep file, either replacing or merging into its list of
 * PublicKeySet objects. It writes them back as XML through PublicKeySet.WriteXmlSet and
 * PublicKey.WriteXml. Lookups go from collection to set by RID, then to key by index, each by
 * linear search. Hex text becomes bytes through TclInterpreter.Hex2Binary.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
    /// <summary>
    /// Ordering by index lets ArrayList.Sort in Listkeys list keys by index.
    /// </summary>
    public class PublicKey : IComparable
    {
        public byte[] modulus;
        public byte[] exponent;
        public int index;
        public string expDate;

        public PublicKey()
        {
            modulus = null;
            exponent = null;
            index = 0;
            expDate = String.Empty;
        }

        public int CompareTo(Object obj)
        {
            if (obj is PublicKey)
            {
                PublicKey that = (PublicKey)obj;
                return this.index.CompareTo(that.index);
            }
            throw new ArgumentException("object is not a Public Key");
        }

        /// <summary>
        /// Expects the reader to be on a Key element. The index is the first byte of the Index
        /// attribute, and the modulus is the element's text.
        /// </summary>
        public void Load(XmlReader xml)
        {
            String attribText;
            byte[] buffer;

            attribText = xml.GetAttribute("Index");
            buffer = TclInterpreter.Hex2Binary(attribText, 1, "00");
            index = buffer[0];
            attribText = xml.GetAttribute("Exponent");
            // An odd count of hex digits gets a leading zero, so "3" becomes "03".
            if ((attribText.Length & 1) != 0)
            {
                attribText = "0" + attribText;     // last resort, pad a one digit
            }
            exponent = TclInterpreter.Hex2Binary(attribText, 0, "00");
            attribText = xml.GetAttribute("Expiry");
            if (attribText != null)
            {
                expDate = attribText;
            }
            modulus = TclInterpreter.Hex2Binary(xml.ReadString(), 0, "00");
        }

        /// <summary>
        /// Stores the given arrays as passed; Add uses this both for new keys and to replace an
        /// existing key in place.
        /// </summary>
        public void Load(byte[] _modulus, byte[] _exponent, int _index, String date)
        {
            modulus = _modulus;
            exponent = _exponent;
            index = _index;
            expDate = date;
        }

        /// <summary>
        /// Writes the index as two hex digits and the exponent as unspaced hex, adding Expiry only
        /// when it is non-empty. The modulus is written as spaced hex with a line break after every
        /// 16 bytes, so a 128-byte modulus spans 8 lines.
        /// </summary>
        public void WriteXml(TextWriter op)
        {
            op.Write("    <Key Index=\"" + String.Format("{0:X2}", index) + "\" Exponent=\"");
            for (int n = 0; n < exponent.Length; n++)
            {
                op.Write(String.Format("{0:X2}", exponent[n]));
            }
            if (expDate.Length > 0)
            {
                op.Write("\" Expiry=\"" + expDate);
            }
            op.Write("\">\n    ");
            for (int n = 0; n < modulus.Length; n++)
            {
                op.Write(String.Format("{0:X2} ", modulus[n]));
                if ((n > 0) && ((n + 1) % 16 == 0))
                {
                    op.Write("\n    ");
                }
            }
            op.WriteLine("</Key>");
        }

        public String ListInfo()
        {
            String info;
            // 0x7D bytes is 1000 bits, where the bit count gains a fourth digit. Shorter keys get
            // one extra space so the columns line up; for example, 112 bytes shows "896 bits".
            if (modulus.Length < 0x7D)
            {
                info = String.Format("Index {0:X2}   {1:D} bits", index, modulus.Length * 8);
            }
            else
            {
                info = String.Format("Index {0:X2}  {1:D} bits", index, modulus.Length * 8);
            }
            if (expDate.Length > 0)
            {
                info += "  Expires " + expDate;
            }
            return info;
        }

    }



    public class PublicKeySet
    {
        public ArrayList keyList;
        public byte[] rid;

        public PublicKeySet(byte[] _rid)
        {
            keyList = new ArrayList();
            rid = _rid;
        }

        /// <summary>
        /// Returns the first key with that index, or null.
        /// </summary>
        public PublicKey GetKey(int _index)
        {
            foreach (PublicKey k in keyList)
            {
                if (_index == k.index)
                {
                    return k;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the index already exists and overwrite is false, leaving the old
        /// key untouched. Replacing in place and adding both return false.
        /// </summary>
        public bool Add(byte[] _modulus, byte[] _exponent, int _index, String date, bool overwrite)
        {
            PublicKey k = this.GetKey(_index);
            if (k != null)
            {
                if (overwrite)
                {
                    k.Load(_modulus, _exponent, _index, date);
                    return false;
                }
                else
                {
                    return true;    // duplicate key
                }
            }
            // add new key
            k = new PublicKey();
            k.Load(_modulus, _exponent, _index, date);
            keyList.Add(k);
            return false;
        }

        public void Remove(int _index)
        {
            PublicKey k = this.GetKey(_index);
            if (k != null)
            {
                keyList.Remove(k);
            }
        }

        /// <summary>
        /// Writes each RID byte as hex followed by a space.
        /// </summary>
        public void WriteXmlSet(TextWriter op)
        {
            op.Write("  <Key_Set RID=\"");
            for (int n = 0; n < rid.Length; n++)
            {
                op.Write(String.Format("{0:X2} ", rid[n]));
            }
            op.WriteLine("\">");
            foreach (PublicKey k in this.keyList)
            {
                k.WriteXml(op);
            }
            op.WriteLine("  </Key_Set>");
        }

        /// <summary>
        /// Reads every following Key element in the reader it is given and appends each one without
        /// checking for duplicates. InputXmlKeys passes a subtree reader so reading stops at the
        /// end of the set.
        /// </summary>
        public int Load(XmlReader xml)
        {
            int count = 0;

            while (xml.ReadToFollowing("Key"))
            {
                PublicKey k = new PublicKey();
                k.Load(xml);
                keyList.Add(k);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Sorts keyList in place as a side effect; an empty set lists as an empty string.
        /// </summary>
        public String Listkeys()
        {
            if (keyList.Count == 0)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("RID ");
            sb.AppendLine(this.GetRIDasString());
            keyList.Sort();
            foreach (PublicKey k in keyList)
            {
                sb.AppendLine("  " + k.ListInfo());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives unspaced hex, which InputXmlKeys compares as text to match sets.
        /// </summary>
        public String GetRIDasString()
        {
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < rid.Length; n++)
            {
                sb.Append(String.Format("{0:X2}", rid[n]));
            }
            return sb.ToString();
        }

    }


    public class PublicKeyCollection
    {
        private ArrayList keySetList;

        public PublicKeyCollection()
        {
            keySetList = new ArrayList();
        }

        public PublicKey GetKey(byte[] rid, int _index)
        {
            PublicKeySet rs = GetRid(rid);

            if (rs != null)
            {
                return rs.GetKey(_index);
            }
            return null;
        }

        /// <summary>
        /// A set matches only when its RID has the same length and every byte is equal.
        /// </summary>
        private PublicKeySet GetRid(byte[] rid)
        {
            int n;
            bool match;

            foreach (PublicKeySet ks in keySetList)
            {
                if (ks.rid.Length == rid.Length)
                {
                    match = true;
                    for (n = 0; n < ks.rid.Length; n++)
                    {
                        if (ks.rid[n] != rid[n])
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                    {
                        return ks;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the set when the RID is new. The set's Add is called without overwrite and its
        /// result is discarded, so an existing key with the same index is kept.
        /// </summary>
        public void Add(byte[] rid, byte[] _modulus, byte[] _exponent, int _index, String date)
        {
            PublicKeySet rs = this.GetRid(rid);

            if (rs == null)
            {
                rs = new PublicKeySet(rid);
                keySetList.Add(rs);
            }
            rs.Add(_modulus, _exponent, _index, date, false);
        }

        public void Remove(byte[] rid, int _index)
        {
            PublicKeySet rs = this.GetRid(rid);
            if (rs != null)
            {
                rs.Remove(_index);
            }
        }

        public int Load(String sourceDataPath)
        {
            if (File.Exists(sourceDataPath))
            {
                int count;
                TextReader inputReader = File.OpenText(sourceDataPath);
                // The extension test here is case-sensitive, unlike Merge; clear=true replaces the
                // sets only if the file has the expected heading.
                if (Path.GetExtension(sourceDataPath) == ".xml")
                {
                    count = this.InputXmlKeys(inputReader, true);
                }
                else
                {
                    count = this.InputIniKeys(inputReader, true);
                }
                inputReader.Close();
                return count;
            }
            return 0;
        }

        public int Merge(String sourceDataPath)
        {
            if (File.Exists(sourceDataPath))
            {
                int count = 0;

                String extn = Path.GetExtension(sourceDataPath);
                // see if this is an MC key
                if (String.Compare(extn, ".sep", true) == 0)
                {
                    return this.InputMCKey(sourceDataPath);
                }

                TextReader inputReader = File.OpenText(sourceDataPath);
                if (String.Compare(extn, ".xml", true) == 0)
                {
                    count = this.InputXmlKeys(inputReader, false);
                }
                else
                {
                    count = this.InputIniKeys(inputReader, false);
                }
                inputReader.Close();
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Byte layout: bytes 0 to 4 are the RID, byte 5 is the index, byte 7 is the modulus
        /// length, the modulus starts at byte 9, and one exponent byte follows it. A length of 0x80
        /// puts the modulus at bytes 9 to 136 and the exponent at 137. The return is 1 even when
        /// Add keeps an existing key.
        /// </summary>
        private int InputMCKey(String filePath)
        {
            byte[] rid;
            byte[] modulus;
            byte[] exponent;
            int index;
            int n;

            byte[] buffer = File.ReadAllBytes(filePath);
            rid = new byte[5];
            for (n = 0; n < 5; n++)
            {
                rid[n] = buffer[n];
            }
            index = buffer[5];
            modulus = new byte[buffer[7]];
            for (n = 0; n < modulus.Length; n++)
            {
                modulus[n] = buffer[n + 9];
            }
            exponent = new byte[1];
            exponent[0] = buffer[modulus.Length + 9];

            this.Add(rid, modulus, exponent, index, "");
            return 1;
        }

        /// <summary>
        /// Records start at "[Key]" lines, each with RID, index, revocations, modulus and key lines
        /// in that order. Existing sets are cleared only after a heading is found. An early end of
        /// input returns the count so far.
        /// </summary>
        private int InputIniKeys(TextReader ip, bool clear)
        {
            byte[] key;
            byte[] modulusBytes;
            byte[] exponentBytes;
            int index;
            int start;
            String str;

            int numKeys = 0;

            String line = ip.ReadLine();
            while ((line != null) && (!line.StartsWith("[Key]")))
            {
                line = ip.ReadLine();
            }
            if (line == null)
            {
                return 0;       // no [key] heading, this could be a binary file
            }

            if (clear)
            {
                keySetList.Clear();
            }
            while (line != null)
            {
                // RID=
                line = ip.ReadLine();
                if (line == null)
                {
                    return numKeys;
                }
                // Hex after the first four characters, the "RID=" prefix.
                key = TclInterpreter.Hex2Binary(line.Substring(4), 0, "00");

                // dummy domain=
                line = ip.ReadLine();
                if (line == null)
                {
                    return numKeys;
                }
                // The first byte of the hex after the first six characters becomes the key index.
                exponentBytes = TclInterpreter.Hex2Binary(line.Substring(6), 1, "00");
                index = exponentBytes[0];
                // revocations=
                line = ip.ReadLine();

                // modulus=
                str = ip.ReadLine();
                if (str == null)
                {
                    return numKeys;
                }
                line = str;
                start = line.IndexOf('\\');
                // While the line has a backslash after its first character, the text before it is
                // kept and the next line appended; "AB CD \" followed by "EF" becomes "AB CD EF".
                while (start > 0)
                {
                    str = ip.ReadLine();
                    if (str == null)
                    {
                        return numKeys;
                    }
                    line = line.Substring(0, start) + str;
                    start = line.IndexOf('\\');
                }
                modulusBytes = TclInterpreter.Hex2Binary(line, 0, "00");

                // key 01=
                line = ip.ReadLine();
                if (line == null)
                {
                    return numKeys;
                }
                String wk = line.Substring(9);		// beyond "key 01= 3"
                if ((wk.Length & 1) != 0)
                {
                    wk = "0" + wk;				// last resort, pad a one digit
                }
                exponentBytes = TclInterpreter.Hex2Binary(wk, 0, "00");
                // Goes through Add, so a duplicate index in the same RID keeps the earlier key but
                // is still counted.
                this.Add(key, modulusBytes, exponentBytes, index, "");
                numKeys++;
                // Skips to the next heading; end of input leaves line null and ends the outer
                // loop.
                while ((line != null) && (!line.StartsWith("[Key]")))
                {
                    line = ip.ReadLine();
                }
            }
            return numKeys;
        }

        /// <summary>
        /// Returns 0 without clearing when no Key_Set element exists. Keys for a new RID are all
        /// counted. For a known RID, absent indexes are added, and an existing key only takes the
        /// incoming expiry when its own compares lower as a string, keeping its modulus and
        /// exponent. Each such addition or update counts.
        /// </summary>
        private int InputXmlKeys(TextReader ip, bool clear)
        {
            int numKeys = 0;
            XmlReader xml = XmlReader.Create(ip);

            if (!xml.ReadToFollowing("Key_Set"))
            {
                xml.Close();
                return 0;
            }
            if (clear)
            {
                keySetList.Clear();
            }

            bool more = true;
            while (more)
            {
                PublicKeySet keySet = new PublicKeySet(TclInterpreter.Hex2Binary(xml.GetAttribute("RID"), 0, "00"));
                int m = keySet.Load(xml.ReadSubtree());
                PublicKeySet lastKeySet = null;
                foreach (PublicKeySet existingKeySet in keySetList)
                {
                    if (existingKeySet.GetRIDasString() == keySet.GetRIDasString())
                    {
                        lastKeySet = existingKeySet;
                        break;
                    }
                }
                if (lastKeySet == null)
                {
                    this.keySetList.Add(keySet);
                    numKeys += m;
                }
                else
                {
                    foreach (PublicKey incomingKey in keySet.keyList)
                    {
                        // we have a set, add in or replace any new keys
                        PublicKey existingKey = lastKeySet.GetKey(incomingKey.index);
                        if (existingKey == null)
                        {
                            lastKeySet.keyList.Add(incomingKey);
                            numKeys++;
                        }
                        else if (existingKey.expDate.CompareTo(incomingKey.expDate) < 0)
                        {
                            existingKey.expDate = incomingKey.expDate;
                            numKeys++;
                        }
                    }
                }
                // Moves on after the subtree just read; false ends the loop.
                more = xml.ReadToFollowing("Key_Set");
            }
            return numKeys;
        }

        public void WriteXmlKeys(String filePath)
        {
            // File.CreateText replaces any existing file.
            TextWriter op = File.CreateText(filePath);

            op.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<CPT_PublicKeys>");
            foreach (PublicKeySet rid in keySetList)
            {
                rid.WriteXmlSet(op);
            }
            op.WriteLine("</CPT_PublicKeys>");
            op.Close();
        }

        /// <summary>
        /// The heading combines product name, version, language messages and configured serial and
        /// location, followed by the current date. Each set's listing follows, and sorting each
        /// set's keys is a side effect.
        /// </summary>
        public String ListKeys()
        {
            DateTime dtn = DateTime.Now;

            StringBuilder sb = new StringBuilder();
            sb.Append(FormMain.productName + " " + FormMain.swVersionShown);
            sb.AppendLine(" - " + FormMain.lang.GetMessage(332));
            sb.AppendLine(FormMain.lang.GetMessage(54) + " " + FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0") + " - "
                + FormMain.lang.GetMessage(53) + " " + FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Stolen"));
            sb.AppendLine(dtn.ToLongDateString());
            sb.AppendLine();
            foreach (PublicKeySet rs in keySetList)
            {
                sb.AppendLine(rs.Listkeys());
            }

            return sb.ToString();
        }

        /// <summary>
        /// One entry per key, prefixed by its RID, in current list order; the order is by index
        /// only if Listkeys has sorted the set.
        /// </summary>
        public void LoadListBox(ListBox list)
        {
            String rid;

            list.Items.Clear();
            foreach (PublicKeySet rs in keySetList)
            {
                rid = rs.GetRIDasString();
                foreach (PublicKey k in rs.keyList)
                {
                    list.Items.Add(rid + " " + k.ListInfo());
                }
            }
        }

        /// <summary>
        /// The RID is hex text, but the index is parsed as decimal, so "10" finds index 10, not
        /// 0x10. Returns empty when the index fails to parse, no key matches, or the key has no
        /// expiry.
        /// </summary>
        public String GetKeyDate(String rid, String index)
        {
            String expiry = String.Empty;

            byte[] bRID = TclInterpreter.Hex2Binary(rid, 0, "00");
            Int32 bIndex;
            if (Int32.TryParse(index, out bIndex))
            {
                PublicKey key = this.GetKey(bRID, bIndex);
                if (key != null)
                {
                    expiry = key.expDate;
                }
            }
            return expiry;
        }

    }

}
