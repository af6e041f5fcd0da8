/*
 * Simulates the card's answer to GET PROCESSING OPTIONS. LoadFromXML or LoadFromMBXML loads one or
 * more variants, each an AIP, a list of 4-byte AFL entries and an optional criteria string.
 * SetupAFL reads the PDOL-described data out of the command, copies one variant into the shared
 * field universal and marks the records its AFL covers as active. Respond then encodes that
 * variant, so SetupAFL has to run first; otherwise Respond sends whatever was chosen before, which
 * at the start is the constructor's empty variant. In format 2 with a record loaded, Respond also
 * runs QvsdcOptions, which derives a key, computes a cryptogram and updates card items before
 * reading back the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using CPTester;

namespace CardSim
{
    public class GPO
    {
        /// <summary>
        /// One variant. AFL entries are 4-byte arrays whose first byte carries the SFI in its top
        /// five bits. In format 2, aipLoaded and aflLoaded decide whether the 82 and 94 objects are
        /// sent.
        /// </summary>
        public struct FixedData
        {
            public ArrayList afl;
            public int aip;
            public string criteria;
            public int path;
            public bool aipLoaded;
            public bool aflLoaded;
        }

        /// <summary>
        /// The variant chosen by SetupAFL. It stays in place across calls and changes only when a
        /// new variant is selected.
        /// </summary>
        FixedData universal;
        ArrayList variants;

        /// <summary>
        /// Set from the XML format attribute; true selects the template-77 response and false the
        /// template-80 one.
        /// </summary>
        bool format2;

        public CardRecord record;

        public GPO()
        {
            variants = new ArrayList();
            universal.afl = new ArrayList();
            universal.aip = 0;
            universal.criteria = string.Empty;
            universal.path = 0;
            format2 = false;
            record = null;
        }

        public FixedData GetAFL()
        {
            return universal;
        }

        /// <summary>
        /// Reads one variant from the child elements of root. Every child is cast to XmlElement, so
        /// root is expected to hold only elements. An AIP that does not parse is left at 0 with
        /// aipLoaded false.
        /// </summary>
        public FixedData LoadFixedData(XmlElement root)
        {
            byte[] tmpAFL;
            FixedData fx = new FixedData();
            fx.afl = new ArrayList();
            fx.criteria = string.Empty;
            fx.aflLoaded = false;
            fx.aipLoaded = false;
            IEnumerator iEnum = root.GetEnumerator();

            while (iEnum.MoveNext())
            {
                tmpAFL = new byte[4];
                XmlElement item = (XmlElement)iEnum.Current;
                if (item.Name == "criteria")
                {
                    fx.criteria = item.InnerText;
                }
                else if (item.Name == "aip")
                {
                    if (int.TryParse(item.InnerText.Replace(" ", ""), NumberStyles.HexNumber, null, out fx.aip))
                        fx.aipLoaded = true;
                    else
                        fx.aip = 0;
                }
                else if (item.Name == "afl")
                {
                    tmpAFL = TclInterpreter.Hex2Binary(item.InnerText, 4, "00");
                    // The file gives the SFI as a plain number, so it is moved into the top five
                    // bits as the AFL layout expects. An SFI of 1 becomes 0x08, and
                    // SetActiveRecords shifts it back down.
                    tmpAFL[0] <<= 3;
                    fx.afl.Add(tmpAFL);
                    fx.aflLoaded = true;
                }
            }

            return fx;
        }

        public void LoadFromXML(XmlElement root)
        {
            string attrib;

            // format2 is true only when the attribute is exactly "2"; any other value, or a
            // missing attribute, gives format 1.
            attrib = root.GetAttribute("format");
            if (attrib != null)
            {
                format2 = (attrib == "2");
            }

            IEnumerator iEnum = root.GetEnumerator();

            while (iEnum.MoveNext())
            {
                XmlElement item = (XmlElement)iEnum.Current;
                if (item.Name == "record")
                {
                    // record, not a GPO collection, for some reason
                    record = new CardRecord();
                    record.LoadFromXML(item);
                }
                else if ((item.Name == "aip") || (item.Name == "afl"))
                {
                    // An aip or afl element directly under root means root itself is the variant.
                    // Each such element adds one more variant, parsed from all of root's children.
                    variants.Add(LoadFixedData(root));
                }
                else
                {
                    // Any other child element, such as a variant wrapper, is parsed as a variant
                    // of its own.
                    variants.Add(LoadFixedData(item));
                }
            }
        }

        /// <summary>
        /// Builds variants from Tag nodes whose id attribute names the data object. Tags other than
        /// 82 and 94, and tags with no id, are ignored.
        /// </summary>
        public void LoadFromMBXML(XmlNode root)
        {
            byte[] tmpAFL;
            FixedData fx = new FixedData();
            fx.afl = new ArrayList();
            fx.criteria = string.Empty;
            fx.aflLoaded = false;
            fx.aipLoaded = false;
            fx.aip = 0;

            // Each tag 94 adds a copy of the variant, sharing one AFL list; tag 82 also updates the
            // copies already added, so the order of the tags does not matter.
            foreach (XmlNode child in root.SelectNodes("Tag"))
            {
                XmlNode attrib = child.Attributes.GetNamedItem("id");
                if (attrib == null)
                    continue;

                switch (attrib.InnerText)
                {
                    case "82":
                        // On failure TryParse leaves fx.aip at 0. Copies added earlier keep their
                        // AIP, but copies added after this point carry 0.
                        if (!int.TryParse(child.InnerText, System.Globalization.NumberStyles.HexNumber, null, out fx.aip))
                            continue;
                        fx.aipLoaded = true;
                        for (int v = 0; v < variants.Count; v++)
                            variants[v] = fx;
                        continue;
                    case "94":
                        // The loop steps 8 hex characters at a time and reads one 4-byte entry per
                        // step, so a 16-character value gives two entries. Unlike LoadFixedData,
                        // the first byte is kept as given, already in the shifted SFI form.
                        for (int i = 0; i < child.InnerText.Length; i += 8)
                        {
                            tmpAFL = TclInterpreter.Hex2Binary(child.InnerText.Substring(i), 4, "00");
                            fx.afl.Add(tmpAFL);
                        }
                        fx.aflLoaded = true;
                        break;
                    default:
                        continue;
                }

                variants.Add(fx);
            }
        }

        /// <summary>
        /// Chooses the variant for this command and activates its records. The byte at offset 6 is
        /// taken as the length of the PDOL data, and that data starts at offset 7.
        /// </summary>
        public void SetupAFL(CardApplication app, byte[] command)
        {
            PrimitiveTLV t;
            PrimitiveTLV source;
            ArrayList pdol;
            int tag;
            int length;
            int at;

            int dataOffset;
            int dataLength = (int)command[6];

            // With a single variant, or with no data, there is nothing to choose and the first
            // variant is used. With no variants at all, universal keeps its previous value.
            if ((variants.Count < 2) || (dataLength == 0))
            {   // no test on AFL and no PDOL data variant test
                if (variants.Count > 0)
                    universal = (FixedData)variants[0];

                SetActiveRecords(app);
                return;
            }

            pdol = new ArrayList();

            t = app.FindItem(0x9f38); // Processing Options Data Object Lust (PDOL)
            if (t == null)
            {   // no PDOL but multiple variants, this doesn't ever happen
                universal = (FixedData)variants[0];
            }
            else
            {
                dataOffset = 7;
                at = t.value.Length;
                int i = 0;
                long mask, expected, value;
                bool ok;

                // Splits the command data along the PDOL into (tag, value) pairs, and stops when
                // either the PDOL or the data runs out. A tag whose first byte has its low five
                // bits all set takes one more byte, so 9F 66 04 gives tag 0x9F66 with 4 data
                // bytes.
                while ((at > 0) && (dataLength > 0))
                {
                    tag = t.value[i++];
                    at--;

                    if ((tag & 0x1f) == 0x1f)
                    {
                        tag <<= 8;
                        tag += t.value[i++];
                        at--;
                    }

                    source = new PrimitiveTLV();
                    source.tag = tag;

                    // expected length of data
                    length = t.value[i++];
                    at--;

                    if ((length & 0x80) != 0)
                    {
                        i++;
                        at--;
                        length = t.value[i++];
                    }

                    source.value = new byte[length];
                    // Copies no more bytes than are still left. When the data is shorter than the
                    // PDOL asks for, the rest of value stays zero and dataLength reaches 0, which
                    // ends the outer loop.
                    for (int j = 0; (dataLength > 0) && (j < length); dataLength--)
                        source.value[j++] = command[dataOffset++];

                    pdol.Add(source);
                }

                // Variants are tried in stored order and the first that qualifies wins. Criteria
                // have the form "OP a b [c]" in hex: EQU and NEQ compare the card's item a with
                // the PDOL value for tag b, and MSK tests PDOL tag a against mask b and value c.
                // If none qualifies, universal keeps its earlier value.
                foreach (FixedData thisVar in variants)
                {
                    // A criteria string with fewer than three words, or with a first word shorter
                    // than three characters, makes the variant an unconditional default, so it
                    // ends the search wherever it sits in the list.
                    string[] criteria = thisVar.criteria.Split(' ');
                    if ((criteria.Length < 3) || (criteria[0].Length < 3))
                    {   // anything can be set up as the default
                        universal = thisVar;
                        break;
                    }
                    
                    ok = false;
                    switch (criteria[0])
                    {
                        case "EQU":
                            // dataLength is reused here to hold the PDOL tag named by the third
                            // word.
                            if (!int.TryParse(criteria[1], NumberStyles.HexNumber, null, out tag)
                                || !int.TryParse(criteria[2], NumberStyles.HexNumber, null, out dataLength))
                                break;

                            t = app.FindItem(tag, true);
                            if (t == null)
                                break;

                            // Matches only when the PDOL value has the same length and bytes as
                            // the card item; with no PDOL entry for that tag, ok stays false.
                            foreach (PrimitiveTLV td in pdol)
                                if (td.tag == dataLength)
                                {
                                    if (td.value.Length != t.value.Length)
                                        break;
                                    ok = true;
                                    for (i = 0; i < td.value.Length; i++)
                                        if (td.value[i] != t.value[i])
                                        {
                                            ok = false;
                                            break;
                                        }
                                }
                            break;
                        case "NEQ":
                            if (!int.TryParse(criteria[1], NumberStyles.HexNumber, null, out tag)
                                || !int.TryParse(criteria[2], NumberStyles.HexNumber, null, out dataLength))
                                break;

                            t = app.FindItem(tag, true);
                            if (t == null)
                                break;

                            // True when the lengths differ or any byte differs. As with EQU, a tag
                            // missing from the PDOL leaves ok false, so NEQ never matches data
                            // that is absent.
                            foreach (PrimitiveTLV td in pdol)
                                if (td.tag == dataLength)
                                {
                                    ok = true;
                                    if (td.value.Length != t.value.Length)
                                        break;
                                    ok = false;
                                    for (i = 0; i < td.value.Length; i++)
                                        if (td.value[i] != t.value[i])
                                        {
                                            ok = true;
                                            break;
                                        }
                                }
                            break;
                        case "MSK":
                            if (criteria.Length < 4)
                                break;

                            if (!int.TryParse(criteria[1], NumberStyles.HexNumber, null, out tag)
                                || !long.TryParse(criteria[2], NumberStyles.HexNumber, null, out mask)
                                || !long.TryParse(criteria[3], NumberStyles.HexNumber, null, out expected))
                                break;

                            t = null;
                            foreach (PrimitiveTLV td in pdol)
                                if (td.tag == tag)
                                {
                                    t = td;
                                    break;
                                }

                            if (t == null)
                                break;

                            // Up to the first 8 bytes are folded big-endian into value. For data
                            // 36 00 40 00 the value is 0x36004000, and "MSK 9F66 4000 4000"
                            // matches because 0x36004000 & 0x4000 is 0x4000.
                            value = 0;
                            for (i = 0; (i < t.value.Length) && (i < 8); i++)
                            {
                                value <<= 8;
                                value += (long)t.value[i];
                            }

                            ok = ((value & mask) == expected);
                            break;
                        default:
                            // An unknown operator of three or more characters accepts the variant.
                            ok = true;
                            break;
                    }

                    if (ok)
                    {
                        universal = thisVar;
                        break;
                    }
                }
            }

            SetActiveRecords(app);
        }

        /// <summary>
        /// For each AFL entry, the first file whose SFI equals the top five bits of byte 0 has its
        /// records numbered from byte 1 to byte 2 inclusive marked active. Records are only
        /// switched on here, never off.
        /// </summary>
        private void SetActiveRecords(CardApplication app)
        {
            foreach (byte[] fxAFL in universal.afl)
            {
                foreach (CardFile file in app.files)
                {
                    if (file.SFI == (fxAFL[0] >> 3))
                    {
                        foreach (CardRecord r in file.records)
                        {
                            if ((r.recNo >= fxAFL[1]) && (r.recNo <= fxAFL[2]))
                                r.active = true;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the selected variant followed by status 90 00. Format 1 is tag 80 with the AIP
        /// and AFL bytes run together. Format 2 is template 77 holding the 82 and 94 objects when
        /// loaded, plus the QvsdcOptions bytes.
        /// </summary>
        public byte[] Respond(CardApplication app, byte[] command)
        {
            int size;
            int offset = 0;

            byte[] result;

            if (format2)
            {
                // first calculate size
                size = 0;

                byte[] ro;

                if (record != null)
                {
                    ro = QvsdcOptions(app, command);
                    size += ro.Length;
                    app.qVSDC = true;
                }
                else
                    ro = new byte[0];

                if (universal.aipLoaded)
                    size += 4;
                if (universal.aflLoaded)
                    size += (4 * universal.afl.Count) + 2;

                // These 4 bytes cover the 77 tag and its length byte as well as the status word,
                // so size - 4 is the template length. An AIP plus two AFL entries gives 4 + 10 + 4
                // = 18 bytes: 77 0E, 82 02 .., 94 08 .., 90 00.
                size += 4;  // for SW1,SW2

                // Above 130 the length takes the 0x81 prefix, which needs one more byte.
                result = new byte[size > 130 ? size + 1 : size];

                result[offset++] = 0x77;
                if (size > 130)
                    result[offset++] = 0x81;
                result[offset++] = (byte)(size - 4);
                
                if (universal.aipLoaded)
                {
                    result[offset++] = 0x82;
                    result[offset++] = 0x02;
                    result[offset++] = (byte)((universal.aip >> 8) & 0xff);
                    result[offset++] = (byte)(universal.aip & 0xff);
                }

                if (universal.aflLoaded)
                {
                    result[offset++] = 0x94;
                    // Four bytes per entry; the & 0xff keeps only the low byte of the count times
                    // 4.
                    result[offset++] = (byte)((universal.afl.Count << 2) & 0xff);

                    foreach (byte[] entry in universal.afl)
                    {
                        entry.CopyTo(result, offset);
                        offset += 4;
                    }
                }

                if (ro.Length > 0)
                {
                    ro.CopyTo(result, offset);
                    offset += ro.Length;
                }
            }
            else
            {
                // Format 1 always carries the AIP, even when none was loaded: 2 header bytes, 2
                // AIP bytes, 4 per AFL entry and 2 status bytes. Two entries give 14 bytes with
                // length byte 0x0A.
                size = (universal.afl.Count << 2) + 6;

                result = new byte[size];

                result[offset++] = 0x80;
                result[offset++] = (byte)((size - 4) & 0xff);

                result[offset++] = (byte)((universal.aip >> 8) & 0xff); // AIP
                result[offset++] = (byte)(universal.aip & 0xff);

                foreach (byte[] entry in universal.afl)
                {
                    entry.CopyTo(result, offset);  // AFL
                    offset += 4;
                }
            }

            result[offset++] = 0x90;
            result[offset] = 0x00;

            return result;
        }

        /// <summary>
        /// Runs the qVSDC part of processing and returns the record's bytes for the response. It
        /// first stores each PDOL value from the command among the terminal tags in app.des. It
        /// then needs the ATC (9F36) and the PAN, and without either it returns 69 85 instead of
        /// record data.
        /// </summary>
        public byte[] QvsdcOptions(CardApplication app, byte[] command)
        {
            PrimitiveTLV m, j;
            byte[] paramIAD, tempIAD;
            PrimitiveTLV k;
            int i, len;
            byte[] data = new byte[2];

            m = app.FindItem(0x9f38);

            if (m != null)
            {
                i = m.value.Length;
            }
            else
            {
                i = 0;
            }

            int vi = 0;
            int dataOffset = 7;

            k = new PrimitiveTLV();

            // Parses the PDOL as SetupAFL does, but reads a single length byte only and stops
            // copying at the end of the command.
            while (i > 0)
            {
                k.tag = m.value[vi++];
                i--;
                if ((k.tag & 0x1f) == 0x1f)
                {
                    k.tag <<= 8;
                    k.tag += m.value[vi++];
                    i--;
                }

                len = m.value[vi++] & 0xFF;
                i--;

                k.value = new byte[len];
                int ji = 0;
                while (ji < len && dataOffset < command.Length)
                {
                    k.value[ji++] = command[dataOffset++];
                }

                // A tag that is already stored keeps its earlier value.
                if (app.des.GetDataFromTag(k.tag, app.des.recordTerminalTags) == null)
                    app.des.recordTerminalTags.Add(k);

                // The next entry needs a fresh object because the one just added may now be held
                // in recordTerminalTags; one is made only while PDOL bytes remain.
                if (i > 0)
                    k = new PrimitiveTLV();
            }

            k = app.FindItem(0x9f36);

            if (k == null)
                return new byte[] { 0x69, 0x85 };

            data = k.value;

            byte[] generatedKey = new byte[16];
            byte[] pan = app.FindPAN();

            if (pan == null)
                return new byte[] { 0x69, 0x85 };

            j = app.FindItem(0x5f34);

            // The key is derived from the master key, the PAN and the PAN sequence number 5F34,
            // which is taken as 0 when the card has none. The cryptogram is computed over the ATC
            // value.
            app.des.MakeUDK(app.des.masterKeyCrypt, pan, (j == null ? (byte)0 : (byte)j.value[0]), out generatedKey);
            byte[] ARQC = app.des.CalculateCryptogram(app, generatedKey, data, null);    // builds the ARQC output

            k = app.FindItem(0x9f36);
            if (k != null)
                k.value = data;

            k = app.FindItem(0x9f26);
            if (k != null)
                k.value = ARQC;

            k = app.FindItem(0x9f10);
            if (k != null)
                k.value = app.des.getIAD();

            byte[] tagValueList;
            byte[] dataList2;

            // The AIP is read from the variant app.gpo has selected. With bit 0x2000 set, a tag
            // value list is built, passed to MakeDynamicData and the result stored in 9F4B.
            if ((app.gpo.GetAFL().aip & 0x2000) > 0)     // if it is RRP mode
            {
                k = app.FindItem(0x9f69);

                // Without 9F69, or when its first byte is 0, the list is 9 bytes: byte 4 is 4,
                // followed by the 4-byte 9F37 value, and bytes 0 to 3 stay zero. This relies on
                // the PDOL having supplied 9F37, because it is read from the terminal tags stored
                // above.
                if (k == null)
                {
                    tagValueList = new byte[9];          // 9F37h + 4 byte Tag Value List + 
                    tempIAD = new byte[4];
                    tagValueList[4] = 0x04;
                    tempIAD = app.des.GetDataFromTag(0x9f37, app.des.recordTerminalTags);
                    tempIAD.CopyTo(tagValueList, 5);
                }
                else if (k.value[0] == 0)
                {
                    tagValueList = new byte[9];
                    tempIAD = new byte[4];
                    tagValueList[4] = 0x04;
                    tempIAD = app.des.GetDataFromTag(0x9f37, app.des.recordTerminalTags);
                    tempIAD.CopyTo(tagValueList, 5);
                }
                else
                {
                    // Otherwise byte 4 holds 12 plus the 9F69 length, followed by 9F37 (4 bytes at
                    // 5), 9F02 (6 bytes at 9), 5F2A (2 bytes at 15) and the 9F69 value from 17.
                    // All three tags must have come in through the PDOL.
                    tagValueList = new byte[17 + k.value.Length];
                    tagValueList[4] = (byte)(12 + k.value.Length);
                    dataList2 = new byte[4];                             // Prepends 9f37
                    dataList2 = app.des.GetDataFromTag(0x9f37, app.des.recordTerminalTags);
                    dataList2.CopyTo(tagValueList, 5);
                    dataList2 = new byte[6];                             // Append 9f02
                    dataList2 = app.des.GetDataFromTag(0x9f02, app.des.recordTerminalTags);
                    dataList2.CopyTo(tagValueList, 9);
                    dataList2 = new byte[2];                             // Append 5f2a
                    dataList2 = app.des.GetDataFromTag(0x5f2a, app.des.recordTerminalTags);
                    dataList2.CopyTo(tagValueList, 15);
                    k.value.CopyTo(tagValueList, 17);                    // attaches whatever is expected
                }

                paramIAD = app.rsa.MakeDynamicData(app, tagValueList, (byte)0x95);

                k = app.FindItem(0x9f4b);
                if (k != null && paramIAD != null)
                {
                    k.value = new byte[paramIAD.Length];
                    k.value = paramIAD;
                }
            }

            // With AIP bit 0x0100 set, dynamic data over the command and the ARQC also goes into
            // 9F4B, replacing what the previous block stored when both bits are set.
            if ((app.gpo.GetAFL().aip & 0x0100) > 0)     // if it is CDA is supported
            {
                paramIAD = app.rsa.MakeDynamicData(app, command, ARQC, (byte)0x05);

                k = app.FindItem(0x9f4b);
                if (k != null && paramIAD != null)
                {
                    k.value = new byte[paramIAD.Length];
                    k.value = paramIAD;
                }
            }

            // record is non-null here, since Respond calls this method only when it is set. Its
            // bytes are copied into a new array before being returned.
            byte[] ROStream = record.ReadRecord(false);

            byte[] bROStream = new byte[ROStream.Length];
            ROStream.CopyTo(bROStream, 0);

            return bROStream;

        }
    }
}
