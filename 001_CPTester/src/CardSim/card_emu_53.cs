using System;
using System.Collections;
using System.Xml;


namespace CardSim
{

    /// <summary>
    /// A minimal class to store a record in a card's file
    /// </summary>
    public class CardRecord
    {
        public int recNo;										//The record number

        public ArrayList prim;									//The TLV objects implementing this record
        public ArrayList constr;								//defaults to empty array lists

        public byte[] rawBytes;									//alternatively set this byte array directly

        public bool active;										//a runtime flag, about the status of the card record

        public CardRecord()										//defines fields and sets default values
        {
            recNo = 0;

            prim = new ArrayList();
            constr = new ArrayList();
            active = false;
        }

        /// <summary>
        /// Each child node is cast to XmlElement, so a comment or text node inside the record
        /// element throws InvalidCastException.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlElement root) 					//This class can be loaded from XML
        {
            ///The prim and constr arraylist members will be loaded with objects derived from the XML
            ///in the centre list panel, we need to create corresponding editor objects for every TLV object

            //convenience vars
            PrimitiveTLV pTLV;
            ConstructedTLV cTLV;

            //attributes first
            int.TryParse(root.GetAttribute("id"), out recNo);

            //child nods
            System.Xml.XmlNode node;
            System.Collections.IEnumerator ienum1 = root.GetEnumerator();
            while (ienum1.MoveNext())
            {
                node = (System.Xml.XmlNode)ienum1.Current;
                System.Xml.XmlElement elem = (System.Xml.XmlElement)node;

                if (elem.Name == "constr")
                {
                    cTLV = new ConstructedTLV();
                    cTLV.LoadFromXML(elem);
                    constr.Add(cTLV);
                }
                else if (elem.Name == "prim")
                {
                    pTLV = new PrimitiveTLV();
                    // Primitives that fail to load are dropped silently; constructed TLVs are
                    // added without any check.
                    if (pTLV.LoadFromXML(elem))
                    {					///errors possible, so only add
                        prim.Add(pTLV);	///non-errorneous TLV's
                    }

                }
                else if (elem.Name == "raw")
                {
                    // When raw is present, ReadRecord returns these bytes alone and prim/constr
                    // are ignored.
                    rawBytes = CPTester.TclInterpreter.Hex2Binary(elem.InnerText, 0, "00");
                }

            }
        }


        /// <summary>
        /// Only Tag and TagStruct children are read; any other node name is skipped.
        /// </summary>
        public void LoadFromMBXML(System.Xml.XmlNode root)
        {
            ///The prim and constr arraylist members will be loaded with objects derived from the MBXML
            ///in the centre list panel, we need to create corresponding editor objects for every TLV object
            PrimitiveTLV pTLV;
            ConstructedTLV cTLV;

            for (System.Xml.XmlNode node = root.FirstChild; node != null; node = node.NextSibling)
            {
                switch (node.Name)
                {
                    case "Tag":
                        pTLV = new PrimitiveTLV();
                        pTLV.LoadFromMBXML(node);
                        prim.Add(pTLV);
                        break;

                    case "TagStruct":
                        cTLV = new ConstructedTLV();
                        cTLV.LoadFromMBXML(node);
                        constr.Add(cTLV);
                        break;
                    default:
                        break;

                }
            }

        }



        ///params:
        ///		sendTemplate = if true, adds '0x70 len' to the outputted bytes
        /// Note: record numbers are not concerned with template status
        public byte[] ReadRecord(bool sendTemplate)
        {
            int i, len = 0, headerExtraLen;
            byte[] p;

            //copy raw bytes if they're specified
            if (rawBytes != null)
            {
                if (sendTemplate)
                {
                    p = new Byte[rawBytes.Length + 2];
                    rawBytes.CopyTo(p, 0);
                    p[p.Length - 1] = 0x00;
                    p[p.Length - 2] = 0x90;

                    return p;
                }
                return rawBytes;
            }


            //find total length
            foreach (PrimitiveTLV pt in prim)
            {
                // Primitives are counted with GetLength(true) and constructed TLVs with
                // GetLength(false), so the two totals differ in what they include. Both must match
                // what OutputTLV writes, or the CopyTo calls below overrun or leave gaps.
                len += pt.GetLength(true);
            }
            foreach (ConstructedTLV ct in constr)
            {
                len += ct.GetLength(false);
            }

            if (sendTemplate)
            {
                // Example: a len of 20 gives 70 14 ... 90 00, which is 4 extra bytes. A len of 200
                // gives 70 81 C8 ... 90 00, which is 5 extra bytes.
                headerExtraLen = 4;	//tag + length + SW1,2
                if (len > 127)
                {
                    headerExtraLen++;
                }
            }
            else
            {
                headerExtraLen = 0;
            }

            //prepare output
            p = new Byte[len + headerExtraLen];
            i = 0;
            if (sendTemplate)
            {
                p[i++] = 0x70;
                if (len > 127)
                {
                    p[i++] = 0x81;
                }
                // Only the one-byte 81 length form is produced, so a len above 255 is truncated by
                // the mask and the header no longer matches the body.
                p[i++] = (byte)(len & 255);
            }

            //generate raw tlv data for all primitives
            foreach (PrimitiveTLV pt in prim)
            {
                byte[] ar = pt.OutputTLV();
                ar.CopyTo(p, i);
                i += ar.Length;
            }
            //generate raw tlv data for all constructed tlvs
            foreach (ConstructedTLV ct in constr)
            {
                byte[] ar = ct.OutputTLV();
                ar.CopyTo(p, i);
                i += ar.Length;
            }
            if (sendTemplate)
            {
                p[i++] = 0x90;				//SW1,2 indicating OK to read
                p[i] = 0x00;
            }

            return p;
        }
    }



    /// <summary>
    /// Emulates a list of records in a file
    /// Possibilities include Record Oriented, Transparent (single record) or with Template status or not
    /// This is a top-level EF file class
    /// It does not represent DF's which are unusual in WP cards
    /// </summary>
    public class CardFile
    {
        public int SFI;												//Short File Identifier
        public System.Collections.ArrayList records;								//an array of CardRecords
        public bool template;										//Record template flag - does ReadRecord respond with a template?
        public CardFile()											//No Template (default)
        {															//SFI = 0
            SFI = 0;
            records = new System.Collections.ArrayList();
            template = false;
        }

        public void LoadFromXML(System.Xml.XmlElement root)
        {
            //attributes
            int.TryParse(root.GetAttribute("sfi"), out SFI);

            int templateVal = 0;
            int.TryParse(root.GetAttribute("template"), out templateVal);
            // Any non-zero integer enables template output; a missing or non-numeric value means
            // no template.
            template = !(templateVal == 0);

            //child nodes
            System.Collections.IEnumerator ienum1 = root.GetEnumerator();
            System.Xml.XmlNode node;
            while (ienum1.MoveNext())
            {
                node = (System.Xml.XmlNode)ienum1.Current;
                System.Xml.XmlElement elem = (System.Xml.XmlElement)node;

                if (elem.Name == "record")
                {
                    CardRecord r = new CardRecord();
                    r.LoadFromXML(elem);
                    records.Add(r);
                }

            }
        }

        public void LoadFromMBXML(System.Xml.XmlNode root)
        {
            // MBXML records are numbered 1, 2, 3 in document order. Records without a TagStruct
            // are skipped and do not take a number.
            int currentRecord = 1;				//file records start from 1

            System.Xml.XmlNode p;

            // The MBXML short file identifier is read from the sid attribute.
            p = root.Attributes.GetNamedItem("sid");
            if (p != null)
                int.TryParse(p.InnerText, out SFI);

            System.Xml.XmlNodeList myRecords = root.SelectNodes("Record");

            foreach (System.Xml.XmlNode myRecord in myRecords)
            {
                CardRecord c = new CardRecord();

                p = myRecord.SelectSingleNode("TagStruct");
                if (p != null)
                {
                    c.LoadFromMBXML(p);		//we avoid error checking here- may or may not be robust
                    c.recNo = currentRecord++;
                    records.Add(c);
                }

            }
        }

        //---Select a record from the file given the Record Identifier - returns the response APDU
        public byte[] ReadRecord(byte rec, bool sendTemplate)
        {
            // The first record with a matching recNo is returned, so with duplicate ids the later
            // ones are never read.
            foreach (CardRecord c in records)
            {
                if (rec == c.recNo)
                {
                    return c.ReadRecord(sendTemplate);
                }
            }

            //Record not found- return sw1,2
            byte[] ar = new Byte[2];
            ar[0] = 0x6A;
            ar[1] = 0x83;
            return ar;
        }
    }


    /// <summary>
    /// Emulates the FCI response returned to a Select APDU on a card's Application.
    /// </summary>
    public class ApplnFCI
    {
        public byte[] selectName;								//The name of the Application
        public ArrayList prim, constr;							//defines the structure of the response
        public bool beenSelected;								//set true if application has been previously selected
        /// <summary>
        /// The default of 5 means a SELECT must carry at least 5 name bytes after the 5-byte header
        /// to match, unless the min attribute overrides it.
        /// </summary>
        public int minSelBytes;
        public bool blocked;

        public ApplnFCI()  			 //blocked can be set true by the user to nak the select file command
        {								//to emulate a blocked/locked applet in consumer cards
            selectName = new byte[0];
            prim = new System.Collections.ArrayList();
            constr = new System.Collections.ArrayList();
            beenSelected = false;
            minSelBytes = 5;  //specifies the minimim number of AID bytes to be
            blocked = false;  //provided in SELECT commmand for a valid selection
        }

        ///------called by the .mcf file reader to read from XML
        public void LoadFromXML(System.Xml.XmlElement root)
        {
            //attributes
            int i;
            if (Int32.TryParse(root.GetAttribute("min"), out i))
            {
                minSelBytes = i;
            }

            //child nodes
            System.Collections.IEnumerator ienum1 = root.GetEnumerator();
            System.Xml.XmlNode node;
            while (ienum1.MoveNext())
            {
                node = (System.Xml.XmlNode)ienum1.Current;
                System.Xml.XmlElement elem = (System.Xml.XmlElement)node;


                if (elem.Name == "constr")
                {
                    ConstructedTLV ctlv = new ConstructedTLV();
                    ctlv.LoadFromXML(elem);
                    constr.Add(ctlv);
                }
                else if (elem.Name == "prim")
                {
                    PrimitiveTLV ptlv = new PrimitiveTLV();
                    if (ptlv.LoadFromXML(elem))
                    {
                        prim.Add(ptlv);
                    }
                }


            }
        }

        public void LoadFromMBXML(System.Xml.XmlNode root, byte[] aid)
        {
            PrimitiveTLV ptlv = new PrimitiveTLV();
            ConstructedTLV ctlv = new ConstructedTLV();

            //------AID
            selectName = aid;

            //create the primitive tag element - tag 0x84
            ptlv.tag = 0x84;
            // The AID is stored as tag 84 before any TagStruct content, so it comes first in the
            // FCI.
            ptlv.value = selectName;
            prim.Add(ptlv);

            System.Xml.XmlNode p = root.SelectSingleNode("TagStruct");
            if (p != null)
            {
                ctlv.LoadFromMBXML(p);
                constr.Add(ctlv);
            }

        }

        /// <summary>
        /// selCommand is a full command APDU ending in Le. Bytes from index 5 up to the last byte
        /// are compared with the start of selectName, so a partial (prefix) name matches.
        /// </summary>
        public bool SelectMatch(byte[] selCommand)
        {
            if (selCommand.Length < minSelBytes + 5)
            {
                return false;
            }

            // The length check stops the loop indexing past selectName. For example, a command of
            // 5 + 7 name bytes + Le has a length of 13, which needs selectName to be at least 7
            // bytes.
            if ((selCommand.Length - 6) > selectName.Length)
            {
                return false;
            }

            //has _this application been selected before?
            if ((selCommand[3] & 0x02) != 0 && this.beenSelected)
            {
                return false;
            }
            for (int i = 5; i < selCommand.Length - 1; i++)
            {						//-1 so that we ignore Le byte (if corrent) in comparisons
                if (selCommand[i] != selectName[i - 5])
                {
                    return false;
                }
            }
            return true;
        }

        public byte[] DoSelection()
        {
            int MyLength = 0;
            int typeLen;
            // Set before building the response, so even a blocked selection counts as selected for
            // later next-occurrence selects.
            this.beenSelected = true;

            //get FCI length
            foreach (PrimitiveTLV pt in prim)
            {
                MyLength += pt.GetLength(true);
            }
            foreach (ConstructedTLV ct in constr)
            {
                MyLength += ct.GetLength(false);
            }
            // As in CardRecord.ReadRecord, a length above 255 is truncated by the one-byte 81
            // form.
            typeLen = 4;	//%6F len + SW1,2
            if (MyLength > 127)
            {
                typeLen++;
            }

            //if empty,9000 is returned
            if (prim.Count > 0 || constr.Count > 0)
            {
                byte[] ar = new Byte[MyLength + typeLen];

                //set up header
                int i = 0;
                ar[i++] = 0x6F;
                if (MyLength > 127)
                {
                    ar[i++] = 0x81;
                }
                ar[i++] = (byte)(MyLength & 255);

                //generate raw tlv data for all primitives
                foreach (PrimitiveTLV pt in prim)
                {
                    byte[] ap = pt.OutputTLV();
                    ap.CopyTo(ar, i);
                    i += ap.Length;
                }
                //generate raw tlv data for all constructed tlvs
                foreach (ConstructedTLV ct in constr)
                {
                    byte[] ap = ct.OutputTLV();
                    ap.CopyTo(ar, i);
                    i += ap.Length;
                }
                //set SW1,2 response - being restricted for consumer cards blocks SELECT with this byte set
                if (blocked)
                {
                    // 6283 is returned after a full FCI, so a blocked application still exposes
                    // its FCI data.
                    ar[i++] = 0x62;
                    ar[i] = 0x83;
                }
                else
                {
                    ar[i++] = 0x90;				//SW1,2 indicating OK
                    ar[i] = 0x00;
                }
                return ar;
            }

            byte[] br = new Byte[2];
            if (blocked)
            {
                br[0] = 0x62;
                br[1] = 0x83;		//ambigous SELECT error
            }
            else
            {
                br[0] = 0x90;
                br[1] = 0x00;
            }
            return br;
        }
    }


    ///--------------------------------------------------


    /// <summary>
    /// The PSE emulator.
    /// This class instantiates a 1PAY.SYS application, the corresponding FCI and file
    /// The additional member "getDataTags", is a list of primitive tags for the proprietary GETDATA command
    /// This command is sent by MicroPayments terminals to get an accurate read on the current balance.
    /// </summary>
    public class PSE
    {
        public ApplnFCI fci;
        public CardFile file;
        public CardRecord getDataTags;

        public PSE()
        {
            fci = new ApplnFCI();
            file = new CardFile();
        }

        public void LoadFromXML(System.Xml.XmlElement root)
        {
            //attributes get checked first
            bool sel = root.GetAttribute("select") == "text";
            string myid = root.GetAttribute("id");

            if (sel)
            {
                // With select="text" the id is used as character bytes; otherwise it is parsed as
                // hex.
                fci.selectName = CPTester.TclInterpreter.String2Byte(myid);
            }
            else
            {
                fci.selectName = CPTester.TclInterpreter.Hex2Binary(myid, 0, "00");
            }



            //child nodes
            System.Collections.IEnumerator ienum1 = root.GetEnumerator();
            System.Xml.XmlNode node;
            while (ienum1.MoveNext())
            {
                node = (System.Xml.XmlNode)ienum1.Current;
                System.Xml.XmlElement elem = (System.Xml.XmlElement)node;


                if (elem.Name == "fci")
                {
                    fci.LoadFromXML(elem);
                }
                else if (elem.Name == "getdata")
                {
                    // A second getdata element replaces the first rather than merging with it.
                    getDataTags = new CardRecord();
                    getDataTags.LoadFromXML(elem);
                }
                else if (elem.Name == "file")
                {
                    // Repeated file elements load into the same CardFile, so their records are
                    // appended and the sfi and template come from the last one.
                    file.LoadFromXML(elem);
                }


            }





        }


        public void LoadFromMBXML(System.Xml.XmlNode root)
        {
            ///This method treats the XmlNode object as an object in a sense.  It searches and extracts its method and properties from its various
            ///child nodes

            System.Xml.XmlNode n = root.Attributes.GetNamedItem("aid");
            PrimitiveTLV ptlv = new PrimitiveTLV();
            ConstructedTLV ctlv = new ConstructedTLV();

            if (n != null)
            {

                // Unlike LoadFromXML, this adds the AID itself as tag 84 to the FCI. A missing aid
                // attribute leaves selectName empty, which SelectMatch then never matches.
                fci.selectName = CPTester.TclInterpreter.Hex2Binary(n.InnerText, 0, "00");
                ptlv.tag = 0x84;
                ptlv.value = fci.selectName;
                fci.prim.Add(ptlv);

            }



            n = root.SelectSingleNode("FCI");
            if (n != null)
            {
                n = n.SelectSingleNode("TagStruct");
                if (n != null)
                {
                    ctlv.LoadFromMBXML(n);
                    fci.constr.Add(ctlv);
                }
            }

            n = root.SelectSingleNode("EF");
            if (n != null)
            {
                file.LoadFromMBXML(n);
            }


        }







    }


}
