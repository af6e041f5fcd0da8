/*
 * Models one payment application on a simulated card: it is built empty, filled from either of two
 * XML profile layouts, and then answers card commands such as GET PROCESSING OPTIONS, READ RECORD
 * and GET CHALLENGE. The FCI, GPO data, record files and GET DATA tags loaded here form one pool
 * of TLV items that FindItem searches in a fixed order, and the command handlers read and change
 * items through it. An optional small key=value file keeps the blocked flag, PIN tries and value,
 * and the ATC between runs; LoadFromXML reads it and SaveDynamicData writes it back.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using System.IO;

namespace CardSim
{
    public class CardApplication
    {
        public enum PaymentSchemes
        {
            EMV,
            Visa,
            MChip,
            Amex,
            JCB,
            Discover,
            DPAS,
            CUP,
            USVisa,
            RuPay
        }
        /// <summary>
        /// Parallel to schemeNames and to the PaymentSchemes enum by index, so a matching index can
        /// be cast straight to PaymentSchemes.
        /// </summary>
        byte[][] schemeRIDS = {
                       new byte[] { 0,0,0,0,0},
                       new byte[] {0xA0,0x00,0x00,0x00,0x03},
                       new byte[] {0xA0,0x00,0x00,0x00,0x04},
                       new byte[] {0xA0,0x00,0x00,0x00,0x25},
                       new byte[] {0xA0,0x00,0x00,0x00,0x65},
                       new byte[] {0xA0,0x00,0x00,0x03,0x24},
                       new byte[] {0xA0,0x00,0x00,0x01,0x52},
                       new byte[] {0xA0,0x00,0x00,0x03,0x33},
                       new byte[] {0xA0,0x00,0x00,0x00,0x98},
                       new byte[] {0xA0,0x00,0x00,0x05,0x24}};
        /// <summary>
        /// Matched exactly, case included, against the text of a scheme element. "Discover" appears
        /// twice, so that text always resolves to index 5 and never to DPAS.
        /// </summary>
        string[] schemeNames = { "EMV", "Visa", "Mchip", "Amex", "JCB", "Discover", "Discover", "CUP", "US Common Debit", "RuPay" };
        public CPTester.Crypto security;    // Key processing objects
        /// <summary>
        /// Holds the eight bytes of the most recent GET CHALLENGE; GetProcessingOptions zeroes it.
        /// </summary>
        public byte[] lastChallenge;
        /// <summary>
        /// Starts as the profile folder and gets the file name appended by LoadFromXML; it is only
        /// read or written when dynamic is true.
        /// </summary>
        private string dynamicFile;    // Changeable info 
        private string loadingFolder;  // where the profile was loaded from
        public ApplnFCI fci;
        public GPO gpo;
        public ArrayList files;
        public CardRecord getDataTags;
        public RSA rsa;
        public PIN pin;
        public DESFunctions des;
        public byte[] cvr;
        public byte[] idd;
        public int genacCount;
        public bool blocked;
        public bool gpoSeen;
        bool dynamic;
        public bool qVSDC;
        public PaymentSchemes paymentScheme;
        /// <summary>
        /// Only sets defaults; fci and gpo stay null until one of the load methods runs, and
        /// FindItem needs both.
        /// </summary>
        public CardApplication(string folder, CPTester.Crypto crypt)
        {
            lastChallenge = new byte[8];
            security = crypt;
            cvr = new byte[5];
            files = new ArrayList();
            getDataTags = null;
            rsa = null;
            pin = null;
            des = null;
            genacCount = 0;
            blocked = false;
            gpoSeen = false;
            dynamicFile = loadingFolder = folder;
            dynamic = false;
            qVSDC = false;
            paymentScheme = PaymentSchemes.EMV;
        }
        public void LoadFromXML(XmlElement root)
        {
            int i;
            // Any select value other than "hex" means the id attribute is taken as text rather
            // than hex digits.
            bool names = root.GetAttribute("select") != "hex";
            string nameStr = root.GetAttribute("id");
            fci = new ApplnFCI();
            gpo = new GPO();
            if (names)
                fci.selectName = CPTester.TclInterpreter.String2Byte(nameStr);
            else 
                fci.selectName = CPTester.TclInterpreter.Hex2Binary(nameStr, 0, "00");
            
            // Child elements are handled in document order, and that order matters: Tries and
            // Value lines in the dynamic file are applied only if a pin element came earlier. An
            // ATC line is applied only if the ATC item is already findable in the FCI, an active
            // record or the GET DATA tags.
            IEnumerator ienum = root.GetEnumerator();
            while (ienum.MoveNext())
            {
                XmlElement item = (XmlElement)(ienum.Current);
                if (item.Name == "fci")
                    fci.LoadFromXML(item);
                else if (item.Name == "gpo")
                    gpo.LoadFromXML(item);
                else if (item.Name == "cvr")
                    cvr = CPTester.TclInterpreter.Hex2Binary(item.InnerText, 0, "00");
                else if (item.Name == "idd")
                {
                    idd = new byte[16];
                    idd = CPTester.TclInterpreter.Hex2Binary(item.InnerText, 0, "00");
                }
                else if (item.Name == "file")
                {
                    CardFile card = new CardFile();
                    card.LoadFromXML(item);
                    files.Add(card);
                }
                else if (item.Name == "rsa")
                {
                    rsa = new RSA(loadingFolder, security);
                    rsa.LoadFromXml(item);
                }
                else if (item.Name == "getdata")
                {
                    getDataTags = new CardRecord();
                    getDataTags.LoadFromXML(item);
                }
                else if (item.Name == "pin")
                {
                    pin = new PIN();
                    pin.LoadFromXML(item);
                }
                else if (item.Name == "cryptogram")
                {
                    des = new DESFunctions(security);
                    des.LoadFromXML(item);
                }
                else if (item.Name == "scheme" ) 
                {
                    for ( i = 0; i <  schemeNames.Length; i++ )
                    {
                        if (item.InnerText == schemeNames[i])
                        {
                            paymentScheme = (PaymentSchemes)i;
                            break;
                        }
                    }
                }
                else if (item.Name == "dynamicfile")
                {
                    dynamic = true;
                    // A backslash separator is inserted between the folder and the name.
                    dynamicFile += "\\" + item.InnerText;
                    FileInfo fi = new FileInfo(dynamicFile);
                    if (fi.Exists)
                    {
                        // Each line is matched by prefix, and the fixed Substring offsets skip the
                        // key and its '=' ("Blocked=" is 8 characters, "Tries=" and "Value=" 6,
                        // "ATC=" 4). Section headers written by SaveDynamicData match no prefix
                        // and are passed over.
                        TextReader sr = File.OpenText(dynamicFile);
                        nameStr = sr.ReadLine();
                        while (nameStr != null)
                        {
                            if (nameStr.StartsWith("Blocked"))
                            {
                                if (int.TryParse(nameStr.Substring(8), out i))
                                {
                                    blocked = i != 0;
                                }
                                // fci.blocked is set from the current blocked value even when the
                                // number fails to parse.
                                fci.blocked = blocked;
                            }
                            if (nameStr.StartsWith("Tries") && pin != null)
                            {
                                if (int.TryParse(nameStr.Substring(6), out i))
                                {
                                    pin.counter = i;
                                }
                            }
                            if (nameStr.StartsWith("Value") && pin != null)
                                pin.value = nameStr.Substring(6);
                                
                            if (nameStr.StartsWith("ATC"))
                            {
                                PrimitiveTLV prim = FindItem((int)TLVTags.ApplicationTransactionCounter);
                                if (prim != null)
                                {
                                    prim.value = CPTester.TclInterpreter.Hex2Binary(nameStr.Substring(4), 2, "00");
                                }
                            }
                            nameStr = sr.ReadLine();
                        }
                        sr.Close();
                    }
                }
            } // Reading application data from XML
            // Only when no scheme element chose a scheme is it inferred from the selected name.
            // The first index for which the RID comparison returns false is taken, and the method
            // returns at once.
            if (paymentScheme == PaymentSchemes.EMV && fci != null) {

                for ( i = 0; i <  schemeNames.Length; i++ )
                {
                    if ( !CardSimulator.ByteCompare( fci.selectName, schemeRIDS[i], schemeRIDS[i].Length))
                    {
                        paymentScheme = ( PaymentSchemes) i;
                        return;
                    }
    
                }
            }
        }
        /// <summary>
        /// Alternative loader for a layout with FCI, GPO and EF nodes. It never sets the scheme or
        /// enables the dynamic file, so those keep their constructor defaults.
        /// </summary>
        public void LoadFromMBXML(XmlNode root)
        {
            fci = new ApplnFCI();
            gpo = new GPO();
            string names = "";
            XmlNode node = root.Attributes.GetNamedItem("aid");
            if (node != null) 
            {
                names = node.InnerText;
            }
            node = root.SelectSingleNode("FCI");
            if (node != null)
                fci.LoadFromMBXML(node, CPTester.TclInterpreter.Hex2Binary(names, 0, "00"));
            node = root.SelectSingleNode("GPO");
            if(node != null)
                gpo.LoadFromMBXML(node);
            // GET DATA starts with three fixed items (EMV tag 9F36 is the transaction counter,
            // here 00 03). Any EF_INTERNAL or EF_PRIVATE files then add to the same record.
            getDataTags = new CardRecord();
            PrimitiveTLV prim = new PrimitiveTLV();
            prim.tag = 0x9F17;
            prim.value = new byte[] { 0x03 };
            getDataTags.prim.Add(prim);
            prim = new PrimitiveTLV();
            prim.tag = 0x9f36;
            prim.value = new byte[] { 0, 3};
            getDataTags.prim.Add(prim);
            prim = new PrimitiveTLV();
            prim.tag = 0x9f13;
            prim.value = new byte[] { 0, 0 };
            getDataTags.prim.Add(prim);
            XmlNodeList files = root.SelectNodes("EF");
            foreach (XmlNode file in files)
            {
                node = file.Attributes.GetNamedItem("type");
                // EF_GACRESPONSE files are skipped on purpose, and any other type not listed here
                // is ignored as well.
                switch (node.InnerText)
                {
                    case "EF_GACRESPONSE":
                        break;
                    case "EF_AEF":
                        CardFile card = new CardFile();
                        card.LoadFromMBXML(file);
                        this.files.Add(card);
                        break;
                    case "EF_INTERNAL":
                    case "EF_PRIVATE":
                        getDataTags.LoadFromMBXML(file);
                        break;
                } // each file type
            } // each file
        }
        /// <summary>
        /// Rewrites the whole file in the key=value form LoadFromXML reads back. The ATC is written
        /// as four hex digits from its first two bytes, so 00 0A becomes "ATC=000A".
        /// </summary>
        public void SaveDynamicData()
        {
            if (dynamic)
            {
                StreamWriter wr = File.CreateText(dynamicFile);
                wr.WriteLine("[Application]");
                wr.Write("Blocked=");
                if (blocked)
                    wr.WriteLine("1");
                else
                    wr.WriteLine("0");
                PrimitiveTLV prim = FindItem((int)TLVTags.ApplicationTransactionCounter);
                if (prim != null)
                {
                    wr.WriteLine("ATC=" + prim.value[0].ToString("X02") + prim.value[1].ToString("X02"));
                }
                if (pin != null)
                {
                    wr.WriteLine("[PIN]");
                    wr.WriteLine("Tries=" + pin.counter.ToString());
                    wr.WriteLine("Value=" + pin.value);
                }
                wr.Close();
            }
        }
        /// <summary>
        /// Treats the first two bytes of the ATC value as a big-endian counter: 00 FF becomes 01
        /// 00. FF FF wraps to 00 00, because byte arithmetic is unchecked by default. Nothing
        /// happens if no ATC item is found.
        /// </summary>
        public void IncrementATC()
        {
            PrimitiveTLV prim = FindItem((int)TLVTags.ApplicationTransactionCounter);
            if (prim != null)
            {
                if (++(prim.value[1]) == 0)
                    prim.value[0]++;
            }
        }
        /// <summary>
        /// The SFI is the top five bits of P2. For example, P2 = 0x0C selects SFI 1, with P1 as the
        /// record number.
        /// </summary>
        public byte[] ReadRecord(byte p1, byte p2)
        {
            
            foreach (CardFile file in files )
            {
                if ((p2 >> 3) == file.SFI)
                {
                    // For files with SFI 11 or above that are not templates, the bare record gets
                    // status 90 00 appended here. A result of three bytes or fewer is not
                    // returned, and the search moves on to the next file.
                    if (file.SFI >= 11 && !file.template)
                    {
                        byte[] r = file.ReadRecord(p1, false);
                        if (r.Length > 3)
                        {
                            byte[] res = new byte[r.Length + 2];
                            r.CopyTo(res, 0);
                            res[res.Length-2] = 0x90;
                            res[res.Length - 1] = 0x00;
                            return res;
                        }
                    }
                    else
                        return file.ReadRecord(p1, true);
                }
            }
            // 6A 82 is returned when no file carries the requested SFI.
            byte[] e = new byte[2];
            e[0] = 0x6a;
            e[1] = 0x82;
            return e;
        }
        /// <summary>
        /// Searches only active records; pass ignoreActive to include inactive ones.
        /// </summary>
        public PrimitiveTLV FindItem(int tag)
        {
            return FindItem(tag,false);
        }
        /// <summary>
        /// The first match wins, in this order: FCI primitives, FCI constructed items, records of
        /// each file in load order, GET DATA tags, then GPO record primitives. The returned object
        /// is the stored item itself, so callers such as IncrementATC change the card data in
        /// place.
        /// </summary>
        public PrimitiveTLV FindItem(int tag, bool ignoreActive)
        {
            PrimitiveTLV searchPrim;
            foreach (PrimitiveTLV prim in fci.prim)
            {
                if (prim.tag == tag)
                {
                    return prim;
                }
            }

            foreach (ConstructedTLV cons in fci.constr)
            {
                searchPrim = cons.FindItem(tag);
                if (searchPrim != null)
                {
                    return searchPrim;
                }
            }

            foreach (CardFile file in files)
            {
                foreach (CardRecord rec in file.records)
                {
                    if (rec.active || ignoreActive)
                    {
                        foreach (PrimitiveTLV prim in rec.prim)
                        {
                            if (prim.tag == tag)
                            {
                                return prim;
                            }
                        }
                        foreach (ConstructedTLV cons in rec.constr)
                        {
                            searchPrim = cons.FindItem(tag);
                            if (searchPrim != null)
                            {
                                return searchPrim;
                            }
                        }
                    }
                }
            }
            if (getDataTags != null)
            {
                foreach (PrimitiveTLV prim in getDataTags.prim)
                {
                    if (prim.tag == tag)
                    {
                        return prim;
                    }
                }
                foreach (ConstructedTLV cons in getDataTags.constr)
                {
                    searchPrim = cons.FindItem(tag);
                    if (searchPrim != null)
                    {
                        return searchPrim;
                    }
                }
            }
            // Only primitive items of the GPO record are searched; constructed ones there are not.
            if (gpo.record != null)
            {
                foreach (PrimitiveTLV prim in gpo.record.prim)
                {
                    if (prim.tag == tag)
                    {
                        return prim;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the PAN item if present; otherwise it rebuilds the PAN from the track 2 data, which
        /// holds packed digits ended by a D separator nibble.
        /// </summary>
        public byte[] FindPAN()
        {
            PrimitiveTLV pan = new PrimitiveTLV();
            pan = FindItem((int)TLVTags.ApplicationPAN);
            byte[] tempPAN = new byte[10];
            if (pan == null)
            {
                pan = FindItem((int)TLVTags.Track2EquivalentData);
                if (pan == null)
                    return null;
                int i=0;
                // At most 10 bytes are copied. With a D in the high nibble, copying stops before
                // that byte. With a D in the low nibble, it is replaced by F and the byte is kept.
                // For example, 12 34 5D 99 gives 12 34 5F (3 bytes), and 12 34 D5 gives 12 34.
                for ( i = 0; i < pan.value.Length && i < 10; i++)
                {
                    if ((pan.value[i] & 0xf0) == 0xd0) break;
                    if ((pan.value[i] & 0x0f) == 0x0d) 
                    {
                        tempPAN[i] = (byte)(pan.value[i] | 0x0f);
                        i++;
                        break;
                    }
                    tempPAN[i] = pan.value[i];
                }
                byte[] outPan = new byte[i];
                Array.Copy(tempPAN, outPan, i);
                return outPan;
            }
            return pan.value;
        }
        /// <summary>
        /// The steps run in a set order: the AFL is set up first, then the certificates and static
        /// data are built, then the ATC is bumped before gpo.Respond builds the reply. Finally the
        /// challenge is cleared and GET CHALLENGE is enabled.
        /// </summary>
        public byte[] GetProcessingOptions(byte[] command)
        {
            gpo.SetupAFL(this,command);
            if (rsa != null)
            {
                rsa.MakeIssuerCert(this);
                rsa.MakeStaticData(this);
                rsa.MakeICCCert(this);
            }
            IncrementATC();
            byte[] result = gpo.Respond(this,command);
            for (int i = 0; i < 8; i++)
            {
                lastChallenge[i] = 0;
            }
            gpoSeen = true;
            return result;
        }
        /// <summary>
        /// Returns 69 85 before any GPO and 6D 00 when the application has no ICC key. Otherwise it
        /// returns eight random bytes followed by 90 00, and keeps a copy in lastChallenge.
        /// </summary>
        public byte[] GetChallenge()
        {
            if (!gpoSeen)
                return new byte[2] { 0x69, 0x85 };

            if (rsa != null && rsa.iccKeyLength > 0)
            {
                int[] rand = new int[2];
                byte[] chall = new byte[10];

                byte[] seed = new byte[8];
                using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    rng.GetBytes(seed);
                }
                // The bytes are split from the two ints low byte first, so on a little-endian host
                // the challenge equals the seed bytes in order.
                rand[0] = BitConverter.ToInt32(seed, 0);
                rand[1] = BitConverter.ToInt32(seed, 4);
                chall[0] = lastChallenge[0] = (byte)(rand[0] & 0xff);
                chall[1] = lastChallenge[1] = (byte)((rand[0] >> 8) & 0xff);
                chall[2] = lastChallenge[2] = (byte)((rand[0] >> 16) & 0xff);
                chall[3] = lastChallenge[3] = (byte)((rand[0] >> 24) & 0xff);
                chall[4] = lastChallenge[4] = (byte)(rand[1] & 0xff);
                chall[5] = lastChallenge[5] = (byte)((rand[1] >> 8) & 0xff);
                chall[6] = lastChallenge[6] = (byte)((rand[1] >> 16) & 0xff);
                chall[7] = lastChallenge[7] = (byte)((rand[1] >> 24) & 0xff);
                chall[8] = 0x90;
                chall[9] = 0;
                return chall;
            }
            return new byte[2] { 0x6d, 0 };
        }
    }
}
