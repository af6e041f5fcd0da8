/*
 * Runs a TickleSharp Tcl interpreter and registers the C# commands that test scripts call. These
 * cover card readers and APDUs, TLV decoding, hex and binary helpers, cipher and hash calls, XML
 * access, user dialogs, a result tree view and report templates. Most handlers are static and
 * share static state: the `tcl` interpreter, the owning `parent` form, the tree, the report
 * buffers and the simulation readers. The constructor must therefore run before any script is
 * evaluated. Each handler reads its arguments from `objv`, sets its answer with SetTclResult and
 * returns 0, or returns 1 through ReturnError. RunScript checks a script's embedded checksum with
 * CheckSum before evaluating it, and in simulation mode recorded XML supplies ATRs, responses and
 * user answers instead of the reader and dialogs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;
using TickleSharp;

namespace CPTester
{
    /// <summary>
    /// The static handlers reach the instance members (XML collections, checksum state, simulation
    /// readers) through FormMain.tcl, so that one instance holds this state while most other state
    /// lives in static fields.
    /// </summary>
    public class TclInterpreter
    {
        /// <summary>
        /// Holds what CheckSum produced. In Verify or Secure mode it collects the paths of rejected
        /// scripts, one per line. In Generate or Dynamic mode it holds the new checksum as spaced
        /// hex, and in Report mode a description. RunScript treats any text left here after
        /// verification as a failure.
        /// </summary>
        public string checkSumReport = string.Empty;

        /// <summary>
        /// Holds the tail of a line of 127 or more characters, so the next LegacyReadLine call
        /// returns that tail before reading the file again. It is emptied whenever a returned piece
        /// is shorter than 127 characters.
        /// </summary>
        private string LegacyRemainder = string.Empty;

	    /// <summary>
	    /// Open documents, keyed by handles 1 to 99. Node handles start at 101, so a single integer
	    /// tells scripts whether they hold a document or a node.
	    /// </summary>
	    Dictionary<int, XmlDocument> xDocCollection;
	    /// <summary>
	    /// Nodes selected from documents or from other nodes, keyed by handles from 101 upward.
	    /// Entries are added for every lookup and removed only by XmlClear.
	    /// </summary>
	    Dictionary<int, XmlNode> xNodeCollection;

	    /// <summary>
	    /// Last document handle issued. It wraps from 99 back to 1.
	    /// </summary>
	    private int lastXDoc;
	    /// <summary>
	    /// Last node handle issued. It starts at 100, so the first node gets 101, and it only grows
	    /// until XmlClear resets it.
	    /// </summary>
	    private int lastXNode;

        /// <summary>
        /// Opens the Xml file of path 'pathname' and adds the XmlDocument object to the
        /// collection, returning it's key.
        /// </summary>
        /// <param name="pathname">FIle system path of an xml file.</param>
        /// <returns>Integer - the key of the XmlDocument object in the collection.</returns>
        private int XDocOpen(string pathname)
        {
            int key;
            XmlDocument xDoc;

            // Both collections are created together on the first open, and the counters are set so
            // that handles start at 1 and 101.
            if (xDocCollection == null)
            {
                xDocCollection = new Dictionary<int, XmlDocument>();
                xNodeCollection = new Dictionary<int, XmlNode>();
                lastXDoc = 0;
                lastXNode = 100;
            }

            // A load failure of any kind returns handle 0. No document is ever stored under 0, so
            // later lookups with it find nothing.
            try
            {
                xDoc = new XmlDocument();
                xDoc.Load(pathname);
            }
            catch
            {
                return 0;
            }

            // Moves to the next handle and wraps 99 to 1. The loop then skips handles still in
            // use. For example, with handles 1 to 3 open and lastXDoc at 3, the next open gets 4.
            if (++lastXDoc > 99)
                lastXDoc = 1;

            while (xDocCollection.ContainsKey(lastXDoc))
                if (++lastXDoc > 99)
                    lastXDoc = 1;

            key = lastXDoc;
            xDocCollection.Add(key, xDoc);
            return key;
        }

        /// <summary>
        /// Closes an XmlDocument by removing it from the collection.
        /// </summary>
        /// <param name="handle">The key of the Xml document in the collection.</param>
        private void XDocClose(int handle)
        {
            xDocCollection.Remove(handle);
        }

        /// <summary>
        /// Turns a script's node handle back into its XmlNode for other code. Values of 99 or less
        /// are document handles and give null, as do unknown node handles.
        /// </summary>
        public XmlNode GetNodeFromTclXMLHandle(int handle)
        {
            XmlNode node;
        
            if (handle > 99)
                if (xNodeCollection.TryGetValue(handle, out node))
                    return node;
        
            return null;
        }
        /// <summary>
        /// Uses a handle and Xpath to look up an Xml node, adding it to the node collection.
        /// </summary>
        /// <param name="handle">Key of a node or document in their respective collections.</param>
        /// <param name="xPath">String specifying the path in the document of the required node.</param>
        /// <returns>Integer - the key of the new node in the node collection.</returns>
        private int GetXNode(int handle, string xPath)
        {
            int result = 0;
            XmlDocument xml;
            XmlNode tempNode = null, node;

            // Handles below 100 are searched from a document, and higher ones relative to an
            // existing node, so a relative XPath can continue from an earlier result.
            if (handle < 100)
            {
                if (xDocCollection.TryGetValue(handle, out xml))
                    tempNode = xml.SelectSingleNode(xPath);
            }
            else
            {
                if (xNodeCollection.TryGetValue(handle, out node))
                    tempNode = node.SelectSingleNode(xPath);
            }

            // Each successful lookup stores the node under a new handle, even when the same node
            // is already held, so repeating a query returns a new number each time. A result of 0
            // means no match or an unknown handle.
            if (tempNode != null)
            {
                xNodeCollection.Add(++lastXNode, tempNode);
                result = lastXNode;
            }

            return result;
        }

        /// <summary>
        /// Uses a Xpath to furhter look into an xml node, equivalent to "Parent_node_path/Child_List_Path".
        /// </summary>
        /// <param name="handle">Handle of the Xml Node</param>
        /// <param name="xPath">Xpath to Select list of child nodes</param>
        /// <returns>New Handle of the derived Child nodes of current selected Xml node.</returns>
        private string GetXNodeList(int handle, string xPath)
        {
            string resultList = "";
            XmlNode node;

            // Only node handles are looked up here. A document handle finds nothing and gives an
            // empty string.
            if (xNodeCollection.TryGetValue(handle, out node))
            {
                XmlNodeList xNodeList = node.SelectNodes(xPath);
                // Each match gets a new handle, and the handles are joined by single spaces into a
                // Tcl list. For example, three matches after lastXNode 104 give "105 106 107".
                foreach (XmlNode cNode in xNodeList)
                {
                    xNodeCollection.Add(++lastXNode, cNode);
                    resultList += " " + lastXNode.ToString();
                }
            }

            return resultList.TrimStart(' ');
        }

        /// <summary>
        /// Returns the inner text of a node.
        /// </summary>
        private string ReadXNode(int handle)
        {
            XmlNode node;

            // An unknown handle gives an empty string, the same answer as a node with no text.
            if (xNodeCollection.TryGetValue(handle, out node))
                return node.InnerText;
            else
                return "";
        }

        /// <summary>
        /// Returns the whole node including Tags.
        /// </summary>
        private string ReadXML(int handle)
        {
            XmlNode node;

            if (xNodeCollection.TryGetValue(handle, out node))
                return node.OuterXml;
            else
                return "";
        }

        /// <summary>
        /// Returns the text of the named attribute on a node handle, or an empty string when the
        /// handle or the attribute is unknown.
        /// </summary>
        private string GetXNodeAttribute(int handle, string label)
        {
            XmlNode node;

            if (xNodeCollection.TryGetValue(handle, out node))
            {
                XmlNode attrNode = node.Attributes.GetNamedItem(label);
                if (attrNode != null)
                    return attrNode.InnerText;
            }

            return "";
        }

        /// <summary>
        /// Get the list of attributes for current node
        /// </summary>
        /// <param name="handle">Handle of the current xml node</param>
        /// <returns>List of attributes in the form: attribute1 {attribute value} attribute2 {attribute value}</returns>
        private string GetXNodeAttributeList(int handle)
        {
            XmlNode node;
            string result = string.Empty;

            if (xNodeCollection.TryGetValue(handle, out node))
            {
                // Each value is wrapped in braces so that a value with spaces stays one list
                // element. For example, id="7" and name="a b" give `id {7} name {a b}`.
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    if (i > 0)
                        result += " ";
                    result += node.Attributes[i].Name + " {" + node.Attributes[i].InnerText + "}";
                }
            }

            return result;
        }

        /// <summary>
        /// Get the list of child nodes for a given parent node with their respective handles.
        /// </summary>
        /// <param name="handle">Handle of the parent node</param>
        /// <returns>List of child nodes with their respective handle in the form: Child_Node1 Handle1 Child_Node2 Handle2</returns>
        private string GetXNodeChildList(int handle)
        {
            XmlNode node;
            string result = string.Empty;

            if (xNodeCollection.TryGetValue(handle, out node))
            {
                bool addSpace = false;
                // Every child is registered under a new handle, including text and comment nodes.
                // The result alternates names and handles, e.g. two children after lastXNode 110
                // give "a 111 b 112".
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (addSpace)
                        result += " ";

                    xNodeCollection.Add(++lastXNode, n);
                    result +=  n.Name + " " + lastXNode.ToString();
                    addSpace = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Clear the xml collections upon starting a new test.
        /// </summary>
        private void XmlClear()
        {
            // The collections only exist after the first XDocOpen, which is why they are checked
            // for null before clearing.
            if (xNodeCollection != null)
                xNodeCollection.Clear();

            if (xDocCollection != null)
                xDocCollection.Clear();
    
            // After the reset the next document handle is 1 and the next node handle is 101.
            lastXDoc = 0;
            lastXNode = 100;
        }

        /// <summary>
        /// Handler for the xml command. objv[1] names the subcommand. objv[2] is a file path for
        /// opendoc and a handle for every other subcommand, and objv[3] is an XPath or an attribute
        /// name where one is needed. Because the handler is static, it works on the FormMain.tcl
        /// instance.
        /// </summary>
        private static int ProcessXml(int iNumofParams, IntPtr[] objv)
	    {
            string subCommand;
            int handle;
            string pathName;
            string xPath;
            string listResult = string.Empty;

            if (iNumofParams < 2)
                return ReturnError(lowargs);

            subCommand = tcl.GetParam(objv[1]);
            // clear needs no further argument, so it is handled before the three-argument check.
            if (subCommand == "clear")
            {
                FormMain.tcl.XmlClear();
                return 0;
            }

            if (iNumofParams < 3)
                return ReturnError(lowargs);

            pathName = tcl.GetParam(objv[2]);
            switch (subCommand)
            {
                case "opendoc":
                    handle = FormMain.tcl.XDocOpen(pathName);
                    listResult = handle.ToString();
                    break;
                case "close":
                    // A non-numeric handle given to close is ignored, and the command still
                    // succeeds with an empty result.
                    if (!int.TryParse(pathName, out handle))
                        break;
                    FormMain.tcl.XDocClose(handle);
                    break;
                case "getnode":
                    {
                        if (iNumofParams < 4)
                            return ReturnError(lowargs);
                        xPath = tcl.GetParam(objv[3]);
                        if (!int.TryParse(pathName, out handle))
                            return ReturnError(badXmlHandle);
                        // A failed lookup returns "0" as an ordinary result rather than an error,
                        // so scripts must test the answer for zero.
                        listResult = FormMain.tcl.GetXNode(handle, xPath).ToString();
                        break;
                    }
                case "getnodelist":
                    {
                        if (iNumofParams < 4)
                            return ReturnError(lowargs);
                        xPath = tcl.GetParam(objv[3]);
                        if (!int.TryParse(pathName, out handle))
                            return ReturnError(badXmlHandle);
                        listResult = FormMain.tcl.GetXNodeList(handle, xPath);
                        break;
                    }
                case "getchildlist":
                    {
                        if (iNumofParams < 3)
                            return ReturnError(lowargs);
                        if (!int.TryParse(pathName, out handle))
                            return ReturnError(badXmlHandle);
                        listResult = FormMain.tcl.GetXNodeChildList(handle);
                        break;
                    }
                case "getattribute":
                    {
                        if (iNumofParams < 4)
                            return ReturnError(lowargs);
                        xPath = tcl.GetParam(objv[3]);
                        if (!int.TryParse(pathName, out handle))
                            return ReturnError(badXmlHandle);
                        listResult = FormMain.tcl.GetXNodeAttribute(handle, xPath);
                        break;
                    }
                case "getattributelist":
                    if (!int.TryParse(pathName, out handle))
                        return ReturnError(badXmlHandle);
                    listResult = FormMain.tcl.GetXNodeAttributeList(handle);
                    break;
                case "readtext":
                    if (!int.TryParse(pathName, out handle))
                        return ReturnError(badXmlHandle);
                    listResult = FormMain.tcl.ReadXNode(handle);
                    break;
                case "readXML":
                    if (!int.TryParse(pathName, out handle))
                        return ReturnError(badXmlHandle);
                    listResult = FormMain.tcl.ReadXML(handle);
                    break;
                default:
                    // Subcommand names are matched exactly, so readXML must be written with that
                    // capitalisation. Any other name is reported with badargs.
                    return ReturnError(badargs);
            }
            
            // Every accepted subcommand sets a string result; for close it is empty.
            tcl.SetTclResult(listResult);
            return 0;
        }

        #region ImStLiC
        /// <summary>
        /// Checks or produces the checksum line embedded in a script. A digest is computed over the
        /// script's code text, with comments and indentation stripped, and used as the key to
        /// decrypt the eight bytes written after "#$". The first two characters of the decrypted
        /// text, together with the installation serial setting, decide whether the script is
        /// accepted. The method returns 0 when the script is accepted or no check applies, 1 when a
        /// Verify, Secure or Report check rejects it, and 2 when Generate or Dynamic mode has put a
        /// new checksum in checkSumReport.
        /// </summary>
        public int CheckSum(string script, ScanningMode mode)
        {
            // This one string is reused: it holds the SerialNo setting first, then each piece of
            // the script, and finally the decrypted checksum text.
            string reversedCheckSum = "00";
            int sn = 0;
            int idx;
            int wordsNo, x;
            string dateString, version;
            // Receives the eight bytes parsed from a "#$" comment. Bytes the comment does not
            // supply keep their previous values.
            byte[] catSerialNumber = new byte[8];
            byte digit;
            byte[] plainText = new byte[8];
            TextReader sf;
            MD5_ts context = new MD5_ts();
            int cp, wp;
            // Set when the first line starts with the marker tested below. Only the BI case reads
            // it.
            bool scriptIsAnal = false;

            version = "00";
            dateString = "0000";
            // SerialNo is expected as two integers split by '/'. For example, "123/7" gives
            // dateString "0123" and version "07", with the version reduced modulo 100. A missing
            // '/' or a non-numeric part leaves sn at 0.
            reversedCheckSum = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0");
            idx = reversedCheckSum.IndexOf('/');
            if (idx < 0)
                sn = 0;
            else
            {
                dateString = reversedCheckSum.Substring(0, idx);
                version = reversedCheckSum.Substring(idx + 1);
                if (!int.TryParse(dateString, out sn))
                    sn = 0;
                else if (!int.TryParse(version, out x))
                    sn = 0;
                else
                {
                    dateString = string.Format("{0:D4}", sn);
                    version = string.Format("{0:D2}", x % 100);
                }
            }

            // A serial of zero, which includes an unparsable one, skips every check and returns 0.
            if (sn == 0)
                return 0;

            // When the file does not exist, checkSumReport is cleared and 0 is returned.
            if (File.Exists(script))
            {
                // Read checksum for script from script itself
                sf = File.OpenText(script);
                // The digest context is a local created for each call, so a nested call for a
                // sourced file hashes separately from its caller.
                context.init();
                // Lines come back in pieces of at most 127 characters, so each piece of a long
                // line is stripped and hashed on its own.
                reversedCheckSum = LegacyReadLine(sf);
                if (reversedCheckSum != null && reversedCheckSum.StartsWith("#<ANAL>"))
                    scriptIsAnal = true;

                cp = 0;
                while (reversedCheckSum != null)
                {
                    // The first '#' in a piece starts a comment. If '$' follows it, up to eight
                    // hex pairs are read, with spaces allowed between pairs. In either case the
                    // piece is cut at the '#', so the checksum line never feeds the digest.
                    idx = reversedCheckSum.IndexOf('#');
                    if (idx >= 0)
                    {
                        cp = idx;
                        if (reversedCheckSum.Length > idx + 1 && reversedCheckSum[idx + 1] == '$')
                        {
                            for (idx += 2, x = 0; idx < reversedCheckSum.Length && x < 8; x++)
                            {
                                while (idx < reversedCheckSum.Length && reversedCheckSum[idx] == ' ')
                                    idx++;

                                if (idx >= reversedCheckSum.Length)
                                    break;
                                // '0' to '9' give 0 to 9. 'A' minus '0' is 17, so taking 7 more
                                // maps 'A' to 'F' onto 10 to 15.
                                digit = (byte)(reversedCheckSum[idx] - '0');
                                if (digit > 9)
                                    digit -= 7;	// upper case Hex?
                                // The first digit forms the high nibble. For example, "3F" gives
                                // 0x30 here, then 15 is added to make 0x3F.
                                catSerialNumber[x] = (byte)(digit << 4);

                                idx++;
                                if (idx >= reversedCheckSum.Length)
                                    break;
                                digit = (byte)(reversedCheckSum[idx] - '0');
                                if (digit > 9)
                                    digit -= 7;	// upper case Hex?
                                catSerialNumber[x] += digit;
                                idx++;
                            }
                        }
                        reversedCheckSum = reversedCheckSum.Remove(cp);
                    }

                    // Leading spaces and tabs are skipped before hashing, so re-indenting a line
                    // does not change the digest, but trailing spaces are hashed. Blank lines add
                    // nothing.
                    if (reversedCheckSum.Length > 0)
                    {
                        cp = 0;
                        while (cp < reversedCheckSum.Length && (reversedCheckSum[cp] == ' ' || reversedCheckSum[cp] == '\t'))
                            cp++;

                        // remove any trailing comment
                        wp = reversedCheckSum.IndexOf('#', cp);
                        if (wp >= 0)
                            reversedCheckSum = reversedCheckSum.Remove(wp);

                        // Hashes only the text from the first non-blank character to the end of
                        // the piece. String2Byte keeps the low byte of each character.
                        wordsNo = reversedCheckSum.Length - cp;

                        if (reversedCheckSum.Length > 0)
                            context.update(String2Byte(reversedCheckSum.Substring(cp, wordsNo)), (uint)wordsNo);
                    }
                    // In Verify mode, source commands are followed. The word holding the first '.'
                    // is taken as a file name, cut at a following ']', and checked in the Tcl
                    // folder. For example, "source [scriptpath lib.tcl]" checks
                    // m_sTclPath\lib.tcl. The nested call's result is ignored, and its failures
                    // show only as paths appended to checkSumReport.
                    if (mode == ScanningMode.Verify && reversedCheckSum.Contains("source"))
                    {
                        idx = reversedCheckSum.IndexOf('.');
                        if (idx > 0)
                        {
                            while (idx > 0 && (reversedCheckSum[idx] != ' ' && reversedCheckSum[idx] != '\t'))
                                idx--;

                            if (reversedCheckSum[idx] == ' ' || reversedCheckSum[idx] == '\t')
                                idx++;

                            cp = reversedCheckSum.IndexOf(']', idx);
                            if (cp > 0)
                                reversedCheckSum = reversedCheckSum.Substring(idx, cp - idx);
                            CheckSum(FormMain.m_sTclPath + "\\" + reversedCheckSum, mode);
                        }
                    }
                    reversedCheckSum = LegacyReadLine(sf);  // While loop ends here
                } // End of while loop

                // The 16-byte digest covers every hashed piece. The file is closed before the
                // stored bytes are decrypted.
                context.final();
                byte[] digest = new byte[16];
                context.GetDigest(digest);

                sf.Close();

                // Decrypt expected checksum in RAM
                FormMain.crypt.Des(catSerialNumber, out plainText, digest, Crypto.DESFlags.DES_DECRYPT);
                // The digest is the key used to decrypt the stored bytes into plainText.
                // scriptType "1" means rejected; only a case below that sets "0" accepts the
                // script.
                string scriptType = "1";
                reversedCheckSum = Byte2String(plainText);
                // The first two decrypted characters pick the rule. Text that matches no rule
                // reaches the default case, which marks files as altered in Verify mode and leaves
                // the script rejected.
                switch (reversedCheckSum.Substring(0,2))
                {
                    // Accepted only when the first line carried the marker checked at the start.
                    case "BI":
                        if (!scriptIsAnal)
                            scriptType = "0";
                        if (mode == ScanningMode.Report)
                        {
                            checkSumReport = "Cyvetix Global";
                        }
                        break;
                    // Sets filesAltered, which stops AddCPVChecksum from signing results. The
                    // script is accepted when the decrypted text contains the four-digit serial,
                    // except in Secure mode, which never accepts through this rule. Report mode
                    // shows the text from index 4 onward.
                    case "SD":
                        filesAltered = true;
                        if (mode == ScanningMode.Report)
                        {
                                checkSumReport = "CAT - Site " + reversedCheckSum.Substring(4);
                        }
                        if (reversedCheckSum.Contains(dateString) && mode != ScanningMode.Secure)
                            scriptType = "0";
                        break;
                    // Accepted only when both the four-digit serial text and the two-digit version
                    // text occur in the decrypted text. For example, serial 123/7 needs both
                    // "0123" and "07".
                    case "UG":
                        /* Check for specified serial */
                        if (mode == ScanningMode.Report)
                        {
                            checkSumReport = "Cyvetix Single Unit " + reversedCheckSum.Substring(2,4) + "/" + reversedCheckSum.Substring(6);
                        }
                        if (reversedCheckSum.Contains(dateString) && reversedCheckSum.Contains(version))
                            scriptType = "0";
                        break;
                    // Always accepted.
                    case "DN":
                        scriptType = "0";
                        if (mode == ScanningMode.Report)
                        {
                            checkSumReport = "Dynamic Script";
                        }
                        break;
                    // The text after the prefix is read as a bit number; a value of 5, for
                    // example, tests mask 1 << 5 = 32. Text that does not parse leaves the script
                    // rejected.
                    case "AB": /* NEW authBit */
                        int authfield = -1;
                        if (!int.TryParse(reversedCheckSum.Substring(2), out authfield))
                            break;

                        if (Permissions.Authorised(1<<authfield) != 0)
                            scriptType = "0";
                        if (mode == ScanningMode.Report)
                        {
                            checkSumReport = "Authorisation bit " + authfield.ToString();
                        }
                        break;
                    // Up to six characters after the prefix, trimmed, are passed to
                    // Permissions.AuthorisedChecksum, and a non-zero answer accepts the script.
                    case "LB":
                        string auth = reversedCheckSum.Substring(2,6).Trim();
                        if (Permissions.AuthorisedChecksum(auth) != 0) 
                            scriptType = "0";
                        break;
                    // Accepted when the CE_QC permission is granted.
                    case "QC":
                        if (Permissions.Authorised("CE_QC") != 0)
                            scriptType = "0";
                        if (mode == ScanningMode.Report)
                        {
                            checkSumReport = "Cyvetix QC Analyser";
                        }
                        break;
                    default:
                        if (mode == ScanningMode.Verify)
                            filesAltered = true;
                        break;
                }

                // A rejected script is handled by mode. Generate and Dynamic produce a fresh
                // checksum under the same digest and return 2. Verify and Secure append the path
                // and return 1, and Report clears the description and returns 1.
                if (scriptType != "0")
                {
                    switch (mode)
                    {
                        case ScanningMode.Generate:
                            // The plaintext is exactly eight characters: two prefix letters, two
                            // version digits and four serial digits. For example, serial 123/7
                            // gives "SD070123". This is the same text the SD and DN rules look for
                            // when the script is checked later.
                            plainText = String2Byte("SD" + version + dateString);
                            FormMain.crypt.Des(plainText, out catSerialNumber, digest, Crypto.DESFlags.DES_ENCRYPT);
                            // Written as four space-separated groups of four hex digits. The "#$"
                            // parser reads this form back, skipping the spaces.
                            checkSumReport = string.Format("{0:X2}{1:X2} {2:X2}{3:X2} {4:X2}{5:X2} {6:X2}{7:X2}",
                                catSerialNumber[0],catSerialNumber[1],catSerialNumber[2],catSerialNumber[3],
                                catSerialNumber[4],catSerialNumber[5],catSerialNumber[6],catSerialNumber[7]);
                            return 2;
                        case ScanningMode.Dynamic:
                            plainText = String2Byte("DN" + version + dateString);
                            FormMain.crypt.Des(plainText, out catSerialNumber, digest, Crypto.DESFlags.DES_ENCRYPT);
                            checkSumReport = string.Format("{0:X2}{1:X2} {2:X2}{3:X2} {4:X2}{5:X2} {6:X2}{7:X2}",
                                catSerialNumber[0],catSerialNumber[1],catSerialNumber[2],catSerialNumber[3],
                                catSerialNumber[4],catSerialNumber[5],catSerialNumber[6],catSerialNumber[7]);
                            return 2;
                        case ScanningMode.Verify:
                            // When checking is set to Ignore, a rejected script still returns 0
                            // and is not listed.
                            if (checkSumMode == CheckSumMode.Ignore)
                                return 0;

                            checkSumReport += script + "\n";
                            return 1;
                        case ScanningMode.Secure:
                            checkSumReport += script + "\n";
                            return 1;
                        case ScanningMode.Report:
                            checkSumReport = string.Empty;
                            return 1;
                    }
                }
            }
            else
                checkSumReport = string.Empty;

            return 0;
        }
        /// <summary>
        /// Rust safe routine to read a line from a StreamReader. Ensures that no line
        /// is longer than 127 chars.
        /// </summary>
        private string LegacyReadLine(TextReader sf)
        {
            string line;
            if (LegacyRemainder.Length > 0)
                line = LegacyRemainder;
            else
                line = sf.ReadLine();

            if (line == null)
                return null;

            // A piece is returned whole when shorter than 127 characters. Otherwise the first 127
            // characters are returned and the rest is kept for later calls. For example, a
            // 300-character line comes back as 127, then 127, then 46 characters.
            if (line.Length < 127)
            {
                LegacyRemainder=string.Empty;
                return line;
            }
            else
            {
                LegacyRemainder = line.Substring(127);
                return line.Substring(0, 127);
            }
        }
        /// <summary>
        /// After calling form CheckSum, this function will add the calulated checksum to the end of the file.
        /// If the file already contains a checksum, it will be overwritten.
        /// </summary>
        /// <param name="path">
        /// Path to the altered script file
        /// </param>
        public void UpdateChecksum(string path)
        {
            // Meant to follow a CheckSum call that returned 2, since it writes whatever
            // checkSumReport holds. Everything before the first "#$" is kept and a new "#$" line
            // is appended. A marker at position 0 counts as absent, in which case the whole text
            // plus a line break is kept.
            string text;

            // The whole file is read before File.CreateText truncates it, so these two steps
            // cannot be swapped.
            text = File.ReadAllText(path);
            TextWriter sf = File.CreateText(path);
            int idx = text.IndexOf("#$");
            if (idx > 0)
            {
                sf.Write(text.Substring(0, idx));
            }
            else
            {
               sf.WriteLine(text);
            }
            sf.WriteLine("#$" + checkSumReport);

            sf.Close();
        }
        #endregion
        #region Simulation
        /// <summary>
        /// Sets a flag and stores a string containing the whole simulation data.
        /// </summary>
        /// <param name="recording">String containing the xml recording.</param>
        public void StartSimulation(string recording)
        {
            // Keeps the recording and switches every static handler to simulated behaviour. The
            // simulated card starts as present.
            xmlSimData = recording;
            simMode = true;	// Set up for card commands replays
            simCardPresent = true;
            nextUserInput = 0;
            simText = new StringReader(xmlSimData);
            // One forward-only reader walks the recording, so commands and user inputs must be
            // requested in the order they were recorded.
            xmlReader = XmlReader.Create(simText);
            // atrReader stays null when the recording has no atr element; GetSimATR then returns
            // an empty ATR.
            if (xmlReader.ReadToFollowing("atr"))
                atrReader = xmlReader.ReadSubtree(); // remember position in xmlReader
        }

        /// <summary>
        /// Clears flags used in simulation mode, and closes down the xml readers.
        /// </summary>
        public void EndSimulation()
        {
            simMode = false;
            // Assumes StartSimulation has run, since xmlReader and simText are created only there.
            xmlReader.Close();
            if (atrReader != null)
                atrReader.Close();
            simText.Close();
        } // EndSimulation
              

        /// <summary>
        /// Reads ATR from simulation data, in either cold or warm flavour.
        /// </summary>
        /// <param name="warm">If set, reads warm ATR, else reads cold ATR.</param>
        private static byte[] GetSimATR(bool warm)
        {
            string strATR = string.Empty;
            byte[] ATR;

            // Without an atr element, or without the requested cold or warm child, the empty
            // string converts to an empty byte array.
            if (atrReader != null) // No ATR found in the simulation data
            {
                if (warm)
                {
                    if (atrReader.ReadToFollowing("warm"))
                        strATR = atrReader.ReadElementString("warm");
                }
                else
                    if (atrReader.ReadToFollowing("cold"))
                    strATR = atrReader.ReadElementString("cold");
            }
            // A length of 0 converts the digits as they stand. The ATR is logged as if a real card
            // had answered.
            ATR = Hex2Binary(strATR, 0, "00");
            FormMain.engineeringLog.CardATR(ATR);
            return ATR;
        }

        /// <summary>
        /// Reads next command and response from simulation data and returns the recorded response.
        /// If there are no more commands, a 6A82 status is returned.
        /// </summary>
        /// <param name="command">APDU command to be sent to card.</param>
        private static byte[] GetSimAPDU(byte[] command)
        {
            byte[] response;
            string strResponse = string.Empty;
            FormMain.engineeringLog.CardSend(command);
            // Each call takes the next command element in document order, whatever bytes were
            // sent. The command is logged but never compared with the recording.
            if (xmlReader.ReadToFollowing("command"))
            {
                XmlReader commandReader = xmlReader.ReadSubtree();
                // For commands with a user attribute, the response is stored as raw text and each
                // character code becomes a hex pair; for example, "AB" becomes "4142". No status
                // is added for these commands.
                if (commandReader.GetAttribute("user") != null)
                {
                    if (commandReader.ReadToFollowing("response"))
                    {
                        byte[] serialData = String2Byte(commandReader.ReadElementString("response"));
                        for (int i = 0; i < serialData.Length; i++)
                            strResponse += string.Format("{0:X2}", serialData[i]);

                    }
                }
                else
                {
                    // Otherwise the response and status are hex text joined end to end. For
                    // example, response "6F10" and status "9000" give "6F109000".
                    if (commandReader.ReadToFollowing("response"))
                        strResponse = commandReader.ReadElementString("response");

                    // Reading the response leaves the reader on the status when nothing is between them
                    if (commandReader.Name == "status" || commandReader.ReadToFollowing("status"))
                        strResponse += commandReader.ReadElementString("status");
                    else
                        strResponse += "6A82";	// informal way of saying command not understood!
                }
            }
            else
                strResponse = "6A82";	// informal way of saying command not understood!

            response = Hex2Binary(strResponse, 0, "00");
            FormMain.engineeringLog.CardReceive(response);
            return response;
        }

        /// <summary>
        /// Reads the user's answer to the next prompt from the simulation data (empty when there
        /// is none) and records the prompt as the test did.
        /// </summary>
        private static string GetSimUserInput(string prompt, bool choice)
        {
            // User answers come from the same forward pass as the commands, so they must sit in
            // the recording at the point where the script asks for them. A missing input element
            // gives an empty answer.
            string input = xmlReader.ReadToFollowing("input") ? xmlReader.ReadElementContentAsString() : string.Empty;
            FormMain.engineeringLog.UserInput(prompt, choice, input);
            return input;
        }
        #endregion Simulation

        #region TCL Low level Commands

        /// <summary>
        /// Handler for DES. objv[1] is the data and objv[2] the key. Later options add the decrypt,
        /// cryptogram or zero-pad flags, and -iv takes the next argument as the IV, which otherwise
        /// is eight zero bytes. FormMain.crypt.Des does the work and its output becomes the byte
        /// result.
        /// </summary>
        private static int DES(int iNumofParams, IntPtr[] objv)
        {
            int i;
            string optionValue;
            byte[] inputData, key, iv;
            byte[] defaultIV = new byte[8];

            Crypto.DESFlags desMode;

            iv = defaultIV;

            if (iNumofParams < 3)
                return ReturnError(lowargs);

            // Options are ORed onto the encrypt value, so decryption is requested by adding the
            // DES_DECRYPT flag.
            desMode = Crypto.DESFlags.DES_ENCRYPT;

            for (i = 3; i < iNumofParams; i++)
            {
                optionValue = tcl.GetParam(objv[i]);
                if (optionValue == "-decrypt")
                    desMode |= Crypto.DESFlags.DES_DECRYPT;
                if (optionValue == "-cryptogram")
                    desMode |= Crypto.DESFlags.DES_CRYPTOGRAM;
                if (optionValue == "-zeropad" || optionValue == "-padded")
                    desMode |= Crypto.DESFlags.DES_ZEROPAD;
                // -iv uses the following argument as its value; the loop index moves past it so
                // the value is not read as an option.
                if (optionValue == "-iv")
                    iv = tcl.GetByteParam(objv[++i]);
                /* Others to come */
            }

            key = tcl.GetByteParam(objv[2]);
            inputData = tcl.GetByteParam(objv[1]);

            byte[] outputData;
            FormMain.crypt.Des(inputData, out outputData, key, desMode, iv);

            tcl.SetTclResult(outputData);
            return 0;
        } // CalcDes

        /// <summary>
        /// Same as the four-argument overload with an IV of sixteen zero bytes.
        /// </summary>
        public static byte [] AES_Crypto(byte[] input, byte[] key, bool decrypt)
        {
            byte[] defaultIV = new byte[16];
            return AES_Crypto(input, key, defaultIV, decrypt);
        }

        /// <summary>
        /// AesManaged's defaults apply, CBC mode with PKCS7 padding. Encryption therefore pads the
        /// output to a whole number of 16-byte blocks (20 input bytes give 32), and decryption
        /// expects padded input.
        /// </summary>
        public static byte [] AES_Crypto(byte[] input, byte[] key, byte[] iv, bool decrypt)
        {
            AesManaged aesCipher = new AesManaged();
            ICryptoTransform cryptoTransform;

            if (decrypt)
                cryptoTransform = aesCipher.CreateDecryptor(key, iv);
            else
                cryptoTransform = aesCipher.CreateEncryptor(key, iv);

            byte[] result =  cryptoTransform.TransformFinalBlock(input, 0, input.Length);
            return result;
        }

        /*
         * Shifts a block of bytes one bit to the left.
         */
        public static byte[] LongLeftShift(byte[] src)
        {
            // Shifts a big-endian byte array left by one bit: each byte takes the top bit of the
            // byte after it, and the top bit of the first byte is lost. For example, {0x01, 0x80}
            // gives {0x03, 0x00}.
            byte[] targ = new byte[src.Length];

            for (int lp = 0; lp < src.Length; lp++)
            {
                targ[lp] = (byte)(src[lp] << 1);
                if (lp < src.Length-1 && ((src[lp + 1] & 0x80) != 0))
                    targ[lp] |= 1;
            }
            return targ;
        } 
        /// <summary>
        /// Handler for AES. objv[1] is the data and objv[2] the key. -decrypt selects decryption
        /// through AES_Crypto. -cryptogram instead builds an 8-byte CMAC-style value from subkeys
        /// derived from the key.
        /// </summary>
        private static int AES(int iNumofParams, IntPtr[] objv)
        {
            int i, inLen;
            string optionValue;
            byte[] inputData, key, outputData;
            byte[] mac;

            bool decrypt = false;
            bool isCryptogram = false;

            if (iNumofParams < 3)
                return ReturnError(lowargs);

            for (i = 3; i < iNumofParams; i++)
            {
                optionValue = tcl.GetParam(objv[i]);
                if (optionValue == "-decrypt")
                    decrypt = true;
                if (optionValue == "-cryptogram")
                {
                    isCryptogram = true;
                    // -cryptogram forces encryption even when -decrypt came earlier.
                    decrypt = false;
                }
            }

            key = tcl.GetByteParam(objv[2]);
            inputData = tcl.GetByteParam(objv[1]);

            // CMAC generation routine based of Example 5: https://tools.ietf.org/pdf/rfc4493
            if (isCryptogram)
            {
                AesManaged cmacTest = new AesManaged();

                byte[] iv = new byte[16];
                // Encrypting one zero block under a zero IV gives the value L from which the
                // subkeys are derived.
                ICryptoTransform cryptoTransform = cmacTest.CreateEncryptor(key, iv);
                byte[] cipherText = new byte[16];
                cryptoTransform.TransformBlock(iv, 0, 16, cipherText, 0);

                // The first subkey is L shifted left one bit, with 0x87 XORed into the last byte
                // when L's top bit was set.
                byte [] k = LongLeftShift(cipherText);

                if ((cipherText[0] & 0x80) != 0)
                    k[15] ^= 0x87;

                int cmacInLen = inputData.Length;
                // Input that is not a whole number of blocks is padded with 0x80 followed by
                // zeros, and then uses the second subkey, derived from the first in the same way.
                // For example, 20 bytes become 32, with 0x80 at index 20.
                if ((cmacInLen % 16) != 0)
                {
                    cmacInLen += 16 - (cmacInLen %16);
                    byte[] cmacIn = new byte[cmacInLen];
                    inputData.CopyTo(cmacIn,0);
                    i = inputData.Length;
                    cmacIn[i++] = 0x80;
                    while (i <cmacInLen)
                        cmacIn[i++] = 0;
                    byte[] k2 = LongLeftShift(k);
                    if ((k[0] & 0x80) != 0)
                        k2[15] ^= 0x87;
                    k = k2;
                    inputData = cmacIn;
                }
                // The chosen subkey is XORed into the last 16-byte block only.
                int xorStart = cmacInLen - 16;
                for (i=0; i<16; i++)
                    inputData[xorStart++] ^= k[i];

                // a fresh transform: the one that made L would chain the message on from L
                outputData = cmacTest.CreateEncryptor(key, iv).TransformFinalBlock(inputData, 0, cmacInLen);

                mac = new byte[8];
                inLen = outputData.Length - 32;
                for (i=0; i<8; i++)
                    mac[i] = outputData[i + inLen];
                tcl.SetTclResult(mac);
            }
            else
            {
                // Without -cryptogram the data is simply encrypted or decrypted with a zero IV.
                outputData = AES_Crypto(inputData, key , decrypt);
                tcl.SetTclResult(outputData);
            }
            return 0;
        } // CalcDes

		/// <summary>
		/// Handler for decrypt. objv[1] is the exponent, objv[2] the data and objv[3] the modulus.
		/// When the data argument is a single byte, that byte is passed to RSAPublicDecrypt as a
		/// number and objv[3] supplies the data instead. Failures come back as "Error - " text with
		/// a success status, so scripts must check the result for that prefix.
		/// </summary>
		private static int RSA_Decrypt(int iNumofParams, IntPtr[] objv)
		{
		    	if (iNumofParams < 4)
				    return ReturnError(lowargs);

		        byte[] exponent, data, modulus;
		        byte[] result;
		        string resultString = string.Empty;

		        data = tcl.GetByteParam(objv[2]);
		        exponent = tcl.GetByteParam(objv[1]);

                int modLength;
                if (data.Length == 1) // Legacy cludge until all refs to 123.asc are removed
                {
                    modLength = data[0];
		            data = tcl.GetByteParam(objv[3]);
                    modLength = FormMain.crypt.RSAPublicDecrypt(modLength,data,exponent,out result);
                }
                else
                {
		            modulus = tcl.GetByteParam(objv[3]);
                    modLength = FormMain.crypt.RSAPublicDecryptK(data, modulus, exponent, out result);
                }

                // Code 0 means success and returns the bytes. Codes 1 and 1030 map to fixed short
                // texts, and any other code is shown as its number.
                switch (modLength)
                {
                    case 1:
                        resultString = "Error - UPK";
                        break;
                    case 1030:
                        resultString = "Error - EDL";
                        break;
                    case 0:
                        break;
                    default:
                        resultString = "Error - " + modLength.ToString();
                        break;
                }

                if (resultString.Length > 0)
                    tcl.SetTclResult(resultString);
                else
                    tcl.SetTclResult(result);

			    return 0;
		}

        /// <summary>
        /// Handler for encrypt. objv[1] is the exponent, objv[2] the modulus and objv[3] the data.
        /// As with decrypt, a non-zero code becomes "Error - " text while the command itself still
        /// succeeds.
        /// </summary>
        private static int RSA_Encrypt(int iNumofParams, IntPtr[] objv)
        {
            int decLength;
           	if (iNumofParams < 4)
			    return ReturnError(lowargs);

            byte[] exponent, data, modulus;
            byte[] result;

            string resultString = string.Empty;

            exponent = tcl.GetByteParam(objv[1]);
            modulus = tcl.GetByteParam(objv[2]);
            data = tcl.GetByteParam(objv[3]);
            decLength = FormMain.crypt.RSAPublicEncryptK(modulus, data, exponent, out result);

            switch(decLength)
            {
                case 0:
                    break;
                case 1030:
                    resultString = "Error - EDL";
                    break;
                default:
                    resultString = "Error - " + decLength.ToString();
                    break;
            }

            if (resultString.Length > 0)
                tcl.SetTclResult(resultString);
            else
                tcl.SetTclResult(result);

            return 0;
        }
        
		
		/// <summary>
		/// Handler for hash. It hashes objv[1] with FormMain.crypt.SHA1Hash and passes objv[2] to
		/// the other overload when it is given. A non-zero code becomes "Error n". A result whose
		/// first bytes are 'O', 'K', 0 is returned as the text OK instead of bytes.
		/// </summary>
		private static int SHA1(int iNumofParams, IntPtr[] objv)
        {
			if (iNumofParams < 2)
				return ReturnError(lowargs);

            int result;
            byte[] message, sha1digest;
            byte[] optionValue;
            string resultString = string.Empty;

            message = tcl.GetByteParam(objv[1]);
            if (iNumofParams > 2)
            {
                optionValue = tcl.GetByteParam(objv[2]);
                result = FormMain.crypt.SHA1Hash(message, out sha1digest,optionValue);
            }
            else
                result = FormMain.crypt.SHA1Hash(message, out sha1digest);

            if (result != 0)
            {
                resultString = "Error " + result.ToString();
                tcl.SetTclResult(resultString);
            }
            else if (sha1digest[0] == 'O' && sha1digest[1] == 'K' && sha1digest[2] == 0)
                tcl.SetTclResult("OK");
            else
                tcl.SetTclResult(sha1digest);

            return 0;
        }
		
        /// <summary>
        /// Same contract as SHA1, using SHA256Hash.
        /// </summary>
        private static int SHA256(int iNumofParams, IntPtr[] objv)
        {
			if (iNumofParams < 2)
				return ReturnError(lowargs);

            int result;
            byte[] message, sha256digest;
            byte[] optionValue;
            string resultString = string.Empty;

            message = tcl.GetByteParam(objv[1]);
            if (iNumofParams > 2)
            {
                optionValue = tcl.GetByteParam(objv[2]);
                result = FormMain.crypt.SHA256Hash(message, out sha256digest,optionValue);
            }
            else
                result = FormMain.crypt.SHA256Hash(message, out sha256digest);

            if (result != 0)
            {
                resultString = "Error " + result.ToString();
                tcl.SetTclResult(resultString);
            }
            else if (sha256digest[0] == 'O' && sha256digest[1] == 'K' && sha256digest[2] == 0)
                tcl.SetTclResult("OK");
            else
                tcl.SetTclResult(sha256digest);

            return 0;
        }

        /// <summary>
        /// Looks up a stored key's date by modulus and index. The modulus is passed as upper-case
        /// hex, so bytes 0xAB 0x01 become "AB01". An empty index argument gives an empty result.
        /// </summary>
        private static int GetKeyDate(int iNumofParams, IntPtr[] objv)
        {
            int i, rid;
            byte[] modulus, index;
            string result = string.Empty;

            if (iNumofParams < 3)
		        return ReturnError(lowargs);

            index = tcl.GetByteParam(objv[2]);
            if (index.Length > 0)
            {
                // Only the first byte of the index argument is used.
                rid = index[0];
                modulus = tcl.GetByteParam(objv[1]);

                System.Text.StringBuilder sb = new System.Text.StringBuilder(modulus.Length * 2 + 2);
                i = 0;
                while (i < modulus.Length)
                    sb.AppendFormat("{0:X2}", modulus[i++]);

                result = FormMain.crypt.pubKeys.GetKeyDate(sb.ToString(),rid.ToString());
            }
            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Returns a matching key's exponent and modulus as a two-element braced list, or "{} {}"
        /// when the index is empty or no key matches.
        /// </summary>
        private static int GetKeyInfo(int iNumofParams, IntPtr[] objv)
        {
            int rid;
            byte[] modulus, index;
            string result = "{} {}";

            if (iNumofParams < 3)
		        return ReturnError(lowargs);

            index = tcl.GetByteParam(objv[2]);
            if (index.Length > 0)
            {
                rid = index[0];
                modulus = tcl.GetByteParam(objv[1]);

                PublicKey found = FormMain.crypt.pubKeys.GetKey(modulus, rid);
                if (found != null)
                    result = "{" + Utilities.MakeHexString(found.exponent, 0, false) + "} {" + Utilities.MakeHexString(found.modulus, 0, false) + "}";
            }
            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Merges keys from the named file and saves the key store to m_sKeyPath only when Merge
        /// returns a positive count.
        /// </summary>
        private static int MergePublicKeys(int iNumofParams, IntPtr[] objv)
		{
		    if (iNumofParams < 2)
				return ReturnError(lowargs);

            string inFilename = tcl.GetParam(objv[1]);
            if (FormMain.crypt.pubKeys.Merge(inFilename) > 0)
                FormMain.crypt.SavePublicKeys(FormMain.m_sKeyPath);

			return 0;
		}

        #endregion

		/// <summary>
		/// Creates the interpreter and ties the handlers to this form. The static tcl and parent
		/// fields are overwritten, so every handler acts on the most recently constructed
		/// interpreter and form.
		/// </summary>
		public TclInterpreter(FormMain _parent)
		{			
			tcl = new Tcl();

			parent=_parent;

			// Setup the tree for test item reporting
    		InitTree(parent.treeViewDetailedResults);
		    	
			// The error texts live in static fields so the static handlers can pass them to
			// ReturnError.
			lowargs	= "Insufficient Arguments";
			badargs	= "Command Arguments Invalid";
			invalidHandle = "Invalid Tree handle";
            badreader = "Unknown Reader Command";
            badcard = "Unknown Card Command";
		    badXmlHandle = "Invalid XML handle";

			// Register the TCL functions
			Initialise();

		} // TclInterpreter

	    /// <summary>
	    /// Disposes of the interpreter and starts a fresh one, which drops every script variable
	    /// and procedure. Initialise then registers the commands again and resets the report data
	    /// and privacy variables.
	    /// </summary>
	    public void Refresh()
		{
			tcl.Dispose();
			tcl=new Tcl();
		    Initialise();
		}

		/// <summary>
		/// Registers the commands, some only when a permission is granted, sources two library
		/// scripts and sets privacy and masking variables from configuration. The constructor and
		/// Refresh both call it, so everything it creates is rebuilt on each refresh.
		/// </summary>
		private void Initialise()
		{
            // Logging is re-enabled on every refresh. scriptpath is registered before the source
            // commands at the end, which call it.
            suppressLogging = false;
            // Path access commands
            tcl.CreateCommand("scriptpath", new TclTkInterface.Tcl_CmdProc(ScriptPath));
            tcl.CreateCommand("htmlpath", new TclTkInterface.Tcl_CmdProc(HTMLPath));

            // Program settings
            tcl.CreateCommand("ProgSettings", new TclTkInterface.Tcl_CmdProc(ProgSettings));
			tcl.CreateCommand("delay", new TclTkInterface.Tcl_CmdProc(Delay));
			tcl.CreateCommand("inverse", new TclTkInterface.Tcl_CmdProc(Inverse));
		    tcl.CreateCommand("SettingString", new TclTkInterface.Tcl_CmdProc(GenSet));

            // Anti-piracy functions
		    tcl.CreateCommand("TclCheckSum", new TclTkInterface.Tcl_CmdProc(TclCheckSum));

            // Key Management functions
            tcl.CreateCommand("ImportPublicKey", new TclTkInterface.Tcl_CmdProc(AddKeySet));

            // Authorisation functions
            tcl.CreateCommand("GetAuthFlags", new TclTkInterface.Tcl_CmdProc(GetAuthFlags));
            tcl.CreateCommand("CheckAuthorisation", new TclTkInterface.Tcl_CmdProc(CheckAuthorisation));

            // Version functions
            tcl.CreateCommand("GetScriptVersion", new TclTkInterface.Tcl_CmdProc(GetScriptVersion));

            // Assorted text functions
            tcl.CreateCommand("WriteUTF_8", new TclTkInterface.Tcl_CmdProc(WriteUTF_8));
            // The script name SetCPVRecordMode is bound to the handler SetCPVReportMode.
            tcl.CreateCommand("SetCPVRecordMode", new TclTkInterface.Tcl_CmdProc(SetCPVReportMode));
            tcl.CreateCommand("hexstring", new TclTkInterface.Tcl_CmdProc(HexString));
			tcl.CreateCommand("makebinary", new TclTkInterface.Tcl_CmdProc(MakeBinary));
			tcl.CreateCommand("blength", new TclTkInterface.Tcl_CmdProc(Blength));
			tcl.CreateCommand("brange", new TclTkInterface.Tcl_CmdProc(Brange));
			tcl.CreateCommand("DecimalValue", new TclTkInterface.Tcl_CmdProc(DecimalValue));
			tcl.CreateCommand("GetMessageGB2312", new TclTkInterface.Tcl_CmdProc(GetMessageGB2312));
            tcl.CreateCommand("GetCPTLanguage", new TclTkInterface.Tcl_CmdProc(GetCPTLanguage));
            tcl.CreateCommand("GetSpecName", new TclTkInterface.Tcl_CmdProc(GetSpecName));
			
            // TreeView manipulation
			tcl.CreateCommand("detail", new TclTkInterface.Tcl_CmdProc(Detail));
			tcl.CreateCommand("getdetail", new TclTkInterface.Tcl_CmdProc(GetDetail));
		    tcl.CreateCommand("amenddetail", new TclTkInterface.Tcl_CmdProc(AmendDetail));
		    tcl.CreateCommand("searchdetail", new TclTkInterface.Tcl_CmdProc(TreeSearch));
		    tcl.CreateCommand("IsValidHandle", new TclTkInterface.Tcl_CmdProc(IsValidTreeHandle));
		    tcl.CreateCommand("RemoveBranch", new TclTkInterface.Tcl_CmdProc(DeleteTreeBranch));

		    // TLV decoding and TagList manipulation
		    tcl.CreateCommand("extracttags", new TclTkInterface.Tcl_CmdProc(ExtractTags));
		    tcl.CreateCommand("splitDOL", new TclTkInterface.Tcl_CmdProc(SplitDOL));


            // Command set switches
            tcl.CreateCommand("reader", new TclTkInterface.Tcl_CmdProc(CardReader));
            // The script command card runs the APDU builder.
            tcl.CreateCommand("card", new TclTkInterface.Tcl_CmdProc(APDU));
            tcl.CreateCommand("mifare", new TclTkInterface.Tcl_CmdProc(Mifare));
            tcl.CreateCommand("DecodeTLV", new TclTkInterface.Tcl_CmdProc(DecodeTLV));

            // Set default Tag result array
            tagarray = "tagarray";
            // tagarray is reset before SetTagArray is registered, so every refresh starts decoding
            // into the default array.
            tcl.CreateCommand("SetTagArray", new TclTkInterface.Tcl_CmdProc(SetTagArray));

            tcl.CreateCommand("MaskEngLogData", new TclTkInterface.Tcl_CmdProc(MaskEngLogData));

            // Trace facility for debugging
            tcl.CreateCommand("CPTDebug", new TclTkInterface.Tcl_CmdProc(DebugTrace));

            // User dialogs
            tcl.CreateCommand("prompt", new TclTkInterface.Tcl_CmdProc(PromptUser));
            tcl.CreateCommand("userinput", new TclTkInterface.Tcl_CmdProc(UserInput));
            tcl.CreateCommand("userchoice", new TclTkInterface.Tcl_CmdProc(UserChoice));
            tcl.CreateCommand("userconfirm", new TclTkInterface.Tcl_CmdProc(UserConfirm));
            tcl.CreateCommand("SoftDialog", new TclTkInterface.Tcl_CmdProc(UserSoftDialog));
            // Progress indicator for manual tests
            tcl.CreateCommand("progress", new TclTkInterface.Tcl_CmdProc(Progress));

            // Manipulate the summary card image and reports
            tcl.CreateCommand("embossing", new TclTkInterface.Tcl_CmdProc(Embossing));
            tcl.CreateCommand("failreport", new TclTkInterface.Tcl_CmdProc(FailReport));
            tcl.CreateCommand("warningreport", new TclTkInterface.Tcl_CmdProc(WarnReport));
            tcl.CreateCommand("suppressreport", new TclTkInterface.Tcl_CmdProc(SuppressReport));
		    tcl.CreateCommand("log", new TclTkInterface.Tcl_CmdProc(Log));
            tcl.CreateCommand("AddInterpToLog", new TclTkInterface.Tcl_CmdProc(AddInterpToLog));
            tcl.CreateCommand("SetCommandNameLog", new TclTkInterface.Tcl_CmdProc(SetCommandNameLog));
            tcl.CreateCommand("livery", new TclTkInterface.Tcl_CmdProc(LoadLivery));

            // Support for HTML reports
		    tcl.CreateCommand("SetReportData", new TclTkInterface.Tcl_CmdProc(SetReportData));
            tcl.CreateCommand("SetErrorTitle", new TclTkInterface.Tcl_CmdProc(SetErrorTitle));
            tcl.CreateCommand("SetStageName", new TclTkInterface.Tcl_CmdProc(SetStageName));
            tcl.CreateCommand("ShowDataPage", new TclTkInterface.Tcl_CmdProc(ShowDataPage));
            tcl.CreateCommand("reartext", new TclTkInterface.Tcl_CmdProc(RearText));
		    tcl.CreateCommand("frontCSC", new TclTkInterface.Tcl_CmdProc(FrontCSC));
		    tcl.CreateCommand("SetBannerText", new TclTkInterface.Tcl_CmdProc(SetBannerText));


            // RSA Crypto Functions
            tcl.CreateCommand("decrypt", new TclTkInterface.Tcl_CmdProc(RSA_Decrypt));
            tcl.CreateCommand("encrypt", new TclTkInterface.Tcl_CmdProc(RSA_Encrypt));
            // hash runs SHA1 and hash256 runs SHA256.
            tcl.CreateCommand("hash", new TclTkInterface.Tcl_CmdProc(SHA1));
            tcl.CreateCommand("hash256", new TclTkInterface.Tcl_CmdProc(SHA256));
            tcl.CreateCommand("GetKeyDate", new TclTkInterface.Tcl_CmdProc(GetKeyDate));
            tcl.CreateCommand("MergePublicKeys", new TclTkInterface.Tcl_CmdProc(MergePublicKeys));
            tcl.CreateCommand("GetKeyInfo", new TclTkInterface.Tcl_CmdProc(GetKeyInfo));

           	// DES commands are authorised?
			if (Permissions.Authorised("CE_HOST_SIM") != 0)
			{	
				// DES and AES exist in the interpreter only when this permission is granted.
				// Without it, scripts that call them fail as unknown commands.
				tcl.CreateCommand("DES", new TclTkInterface.Tcl_CmdProc(DES));
				tcl.CreateCommand("AES", new TclTkInterface.Tcl_CmdProc(AES));
            }

            // GPICS operations
            if (Permissions.Authorised("CE_GCCPVR") != 0)
            {
                // Show dialog for specifying and creating GPR result archive
                tcl.CreateCommand("ShowGPICSDialog", new TclTkInterface.Tcl_CmdProc(ShowGPICSDialog));
                // Access GPR Test information
                tcl.CreateCommand("GetGPRTestCase", new TclTkInterface.Tcl_CmdProc(GetGPRTestCase));
                tcl.CreateCommand("GetGPRResultsFolder", new TclTkInterface.Tcl_CmdProc(GetGPRResultsFolder));
            }

            // VEPAR view of the engineering log
            if (Permissions.Authorised("CE_VEPAR") != 0)
                tcl.CreateCommand("GetVEPARTransaction", new TclTkInterface.Tcl_CmdProc(GetVEPARTransaction));
            
             // CPV Operations
            if (Permissions.Authorised("CE_MC_CPV") != 0)
            {
                // Show dialog for specifying and creating CPV result archive
                tcl.CreateCommand("ShowICSDialog", new TclTkInterface.Tcl_CmdProc(ShowICSDialog));

                // Access ICS Test information for TSPVT
                tcl.CreateCommand("GetCPVTestInfo", new TclTkInterface.Tcl_CmdProc(GetCPVTestInfo));
                // Access ICS Test information in XML representation
                tcl.CreateCommand("GetICSinXML", new TclTkInterface.Tcl_CmdProc(GetCPVTestInfo));
                // Acquire the folder CPV is expecting to find result files
                tcl.CreateCommand("GetCPVResultsFolder", new TclTkInterface.Tcl_CmdProc(GetCPVResultsFolder));
                // Four registrations in this block share GetCPVTestInfo, which branches on the
                // command name in objv[0].
                tcl.CreateCommand("GetICSasList", new TclTkInterface.Tcl_CmdProc(GetCPVTestInfo));
                
                // Save versions for this public release
                tcl.CreateCommand("AddChecksum", new TclTkInterface.Tcl_CmdProc(AddCPVChecksum));
                tcl.CreateCommand("IsFIME", new TclTkInterface.Tcl_CmdProc(GetCPVTestInfo));
                tcl.CreateCommand("GetCPVVersion", new TclTkInterface.Tcl_CmdProc(GetCPVVersion));
            }

            // xml is registered whatever the permissions.
            tcl.CreateCommand("xml", new TclTkInterface.Tcl_CmdProc(ProcessXml));
            tcl.CreateCommand("SetUserExportPrompt", new TclTkInterface.Tcl_CmdProc(SetUserExportPrompt));

            tcl.CreateCommand("GetVariableValueList", new TclTkInterface.Tcl_CmdProc(GetVariableValueList));
            tcl.CreateCommand("XMLCheckSumProperties", new TclTkInterface.Tcl_CmdProc(XMLCheckSumProperties));
		    // A refresh always leaves simulation mode off.
		    simMode = false;
		    xmlSimData = string.Empty;

            // Load some TCL libraries
            Command("source [scriptpath lang.tcl]");
            // Both library scripts are evaluated immediately through Command, and their results
            // are discarded.
            Command("source [scriptpath updateCurrency.tcl]");

            // The report containers are created before ClearReport, which clears them and needs
            // reportItems, aidList and stgList to exist.
            reportItems = new Dictionary<string, string>();
            aidList = new ArrayList(4);
            stgList = new ArrayList();
            ClearReport();
            // Set up the variables used to control which details to hide
            // privacy should be a configuration value.
            int x = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "Privacy", 1);
            
            // Privacy is a bit field. Values 4, 8, 16 and 32 become the 0 or 1 variables
            // maskSummaryOnly, maskExpiry, maskEffective and maskCardholderName, and the low two
            // bits become privacyMode. For example, 44 gives 1, 1, 0, 1 and privacyMode 0, while
            // the default 1 gives all masks 0 and privacyMode 1.
            int useValue;
            // Data about expiry not shown in pass summary
            if ((x & 4) == 0) { useValue = 0; } else { useValue = 1; }
            int useValue2 = useValue;
            SetVar("maskSummaryOnly", useValue2.ToString());

            if ((x & 8) == 0) { useValue = 0; } else { useValue = 1; }
            useValue2 = useValue;
            SetVar("maskExpiry", useValue2.ToString());

            if ((x & 16) == 0) { useValue = 0; } else { useValue = 1; }
            useValue2 = useValue;
            SetVar("maskEffective", useValue2.ToString());

            if ((x & 32) == 0) { useValue = 0; } else { useValue = 1; }
            useValue2 = useValue;
            SetVar("maskCardholderName", useValue2.ToString());

            // First 2 bits define standard privacy level, default or extra
            
            x &= 3;
            SetVar("privacyMode", x.ToString());

            // If configuration set, override prefix/suffix lengths
            x = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "MaskBegin", 6);
            // A negative MaskBegin leaves panMaskBegin and panMaskEnd unset by this code.
            // Otherwise MaskEnd defaults to 4.
            if (x >= 0)
            {
                SetVar("panMaskBegin", x.ToString());
                SetVar("panMaskEnd", FormMain.mGenSetAccess.GetConfigInt("GENERAL", "MaskEnd", 4).ToString());
            }

            // The answer lists are recreated empty on each refresh.
            userChoiceList = new ArrayList();
            userInputList = new ArrayList();

            SetVar("pathToDefaultValues", FormMain.m_sDefaultValuesPath);

		} // Initialise

		/// <summary>
        /// Run a command in the TCL interpreter.
		/// </summary>
        /// <param name="command">String representing a TCL command.</param>
		/// <returns>Result from the TCL interpreter.</returns>
		public string Command(string command)
		{
            // A null command gives an empty string without evaluating anything.
            if (command == null)
                return "";
		    
            // The evaluation status is not examined; the caller gets whatever the interpreter's
            // result holds afterwards.
            tcl.Eval(command);
            return tcl.Result;
		}

	    /// <summary>
        /// Load and run the TCL script at the given location.
	    /// </summary>
        /// <param name="fileName">File system path to a TCL script file.</param>
	    /// <returns>String - The returned result from the interpreter.</returns>
        public string RunScript(string fileName)
        {
            return RunScript(fileName, false);
        }

        /// <summary>
        /// While set, the log command ignores every call. Initialise clears it again.
        /// </summary>
        public void SuppressLogging(bool newState)
        {
            suppressLogging = newState;
        }

        /// <summary>
        /// Runs a script file after verifying its checksum. Failures come back as text starting
        /// with "CK" rather than as exceptions, so callers tell them apart by that prefix.
        /// </summary>
        public string RunScript(string fileName, bool debug)
		{
			// Does the scriptfile exist?
            if (File.Exists(fileName))
			{
                // checkSumReport is cleared first because Verify mode only appends to it. Any text
                // left afterwards means this file or a sourced one was rejected, and the script is
                // not run.
                checkSumReport = string.Empty;
                if (checkSumMode != CheckSumMode.Ignore)
                    CheckSum(fileName, ScanningMode.Verify);

                if (checkSumReport.Length == 0)
				{
			        // Load the file	
			        TextReader scriptFile=File.OpenText(fileName);
        			
				    // Read the whole line
                    string script;
                    // In debug mode the script is wrapped in a debugger_eval block, after
                    // attach.tcl is sourced from the script folder and debugger_init is called for
                    // localhost.
                    if (debug)
                        script = "source [scriptpath attach.tcl]\ndebugger_init localhost\ndebugger_eval {\n" + scriptFile.ReadToEnd() + "}\n";
                    else
					    script = scriptFile.ReadToEnd();

					scriptFile.Close();

				    tcl.Eval(script);
                    return tcl.Result;
				}
                else
                    return "CKChecksum errors found in the following files\n" + checkSumReport;
			}
			
            return "CKCannot find File " + fileName;
		}

        public void SetVar(string varName, string varValue)
        {
            tcl.SetVar(varName, varValue);
        }

        public void UnSetVar(string varName)
        {
            tcl.UnSetVar(varName);
        }

        public void SetVar(string varName, byte[] varValue)
        {
            tcl.SetVar(varName, varValue);
        }

        /// <summary>
        /// A missing variable reads as an empty string.
        /// </summary>
        public string GetVar(string varName)
        {
            string result = tcl.GetVar(varName);
            if (result == null)
                result = string.Empty;

            return result;
        }

        /// <summary>
        /// Splits on single spaces only, so braces are not honoured. For example, "a b c" at index
        /// 1 gives "b", and an index past the end gives an empty string.
        /// </summary>
        public string GetListItem(string varName, int index)
        {
            string[] varValue = GetVar(varName).Split(' ');
            if (varValue.Length > index)
                return varValue[index];

            return "";
        }

        /// <summary>
        /// Returns two strings for display. For a variable readable as bytes, the first is its text
        /// and the second its bytes as spaced hex. Otherwise the first is a message and the second
        /// is empty, or holds the array's keys.
        /// </summary>
        public string[] InspectVar(string varName)
        {
            string[] result = new string[2];

            // First try to get the contents as raw bytes
            byte[] rawBytes = tcl.GetByteVar(varName);

            if (rawBytes == null)
            {
                // A name that already contains '(' is an element reference and is not tried as an
                // array.
                if (varName.IndexOf('(') < 0)
                {
                    // A non-empty answer from array names means the name is an array, and its keys
                    // are returned in the second element.
                    result[1] = Command("array names " + varName);
                    if (result[1].Length > 0)
                    {
                        result[0] = "Variable " + varName + " is an array.";
                        return result;
                    }
                }
                result[0] = "Variable " + varName + " cannot be found.";
                result[1] = string.Empty;
            }
            else
            {
                // Each byte becomes one character; for example, bytes 0x41 0x42 show as "AB" and
                // "41 42 ".
                result[0] = Byte2String(rawBytes);
                result[1] = string.Empty;
                for (int i = 0; i < rawBytes.Length; i++)
                    result[1] += string.Format("{0:X2} ", rawBytes[i]);
            }

		    return result;
		}

        /// <summary>
        /// Reads the value of a variable and returns it as an array of bytes. If the variable does not exist,
        /// or is empty, an empty array is returned.
        /// </summary>
        /// <param name="varName">Name of a variable held in the interpreter.</param>
        /// <returns>Value of the variable as an array of bytes.</returns>
        public byte[] GetByteVar(string varName)
        {
            byte[] varValue = tcl.GetByteVar(varName);
            if (varValue == null)
                varValue = new byte[0];

    	    return varValue;
		}

        /// <summary>
        /// Puts the message in the interpreter result and returns 1, Tcl's error status, so the
        /// calling script sees the message as an error.
        /// </summary>
        private static int ReturnError(string message)
		{
			tcl.SetTclResult(message);
			return 1;
		}

        //*************************************************
		// TCL command handlers
		//*************************************************

        /// <summary>
        /// Construct the path to a file in the CPT Tcl folder - Command usage 'scriptpath'
        /// </summary>
		private static int ScriptPath(int iNumofParams, IntPtr[] objv)
		{
			// Build/Validate TCL pathname
			string fileName=FormMain.m_sTclPath;

			// Without an argument the folder itself is returned. With one, a backslash and the
			// name are appended without checking, e.g. "lang.tcl" gives m_sTclPath\lang.tcl.
			if (iNumofParams > 1)
				fileName += "\\" + tcl.GetParam(objv[1]);
		
			tcl.SetTclResult(fileName);
			return 0;
		} // ScriptPath

        /// <summary>
        /// Construct the path to a file in the CPT HTML folder - Command usage 'htmlpath'
        /// </summary>
	    private static int HTMLPath(int iNumofParams, IntPtr[] objv)
		{
			// Build/Validate HTML pathname
			string fileName=FormMain.m_sHtmlPath;

			if (iNumofParams > 1)
				fileName += "\\" + tcl.GetParam(objv[1]);
			
			tcl.SetTclResult(fileName);
			return 0;
		}

        private static void BeginUTF8File(string pathName)
        {
            StreamWriter textfile;
            textfile = File.CreateText(pathName);
        }

        /// <summary>
        /// Directly write out unicode strings directly into a UTF-8 text file.
        /// This gets called twice at the start to create the file and to add the document header incl character set.
        /// </summary>
        /// <param name="iNumofParams">Number of parameters received from Tcl</param>
        /// <param name="objv">Array of parameters received from Tcl</param>
        /// <returns>0</returns>
        private static int WriteUTF_8(int iNumofParams, IntPtr[] objv)
        {
           // With only a file name, the file is created or truncated to empty. With content, the
           // text is converted by Utilities.CharSetToUTF_8 and appended as UTF-8.
           if(iNumofParams>1)
           {
              string fileName = tcl.GetParam(objv[1]);
              if (iNumofParams>2)
              {
                  string content = Utilities.CharSetToUTF_8(tcl.GetParam(objv[2]));
                  File.AppendAllText(fileName, content, System.Text.Encoding.UTF8);
              }
              else
                  File.CreateText(fileName).Close();
           }

           tcl.SetTclResult("");
           return 0;
        }

        /// <summary>
        /// Pause for the given number of milliseconds (default 250) - Command usage 'delay'
        /// </summary>
        private static int Delay(int iNumofParams, IntPtr[] objv)
        {
            string delayValue;

            if (iNumofParams > 1)
                delayValue = tcl.GetParam(objv[1]);
            else
                delayValue = "250";

            // The value is a number of milliseconds handed to the form's Pause.
            parent.Pause(int.Parse(delayValue));
            return 0;
        }

        /// <summary>
        /// Converts a decimal or hex ("0x" prefixed) string into an integer, returning 0 on failure.
        /// </summary>
        public static int String2Int(string val, bool hex)
        {
            // A "0x" prefix forces hex, and any parse failure gives 0. For example, "0x1F" gives
            // 31, "12" gives 12, "12" with hex set gives 18, and "abc" as decimal gives 0.
            if (val == null)
                return 0;

            if (val.StartsWith("0x"))
            {
                val = val.Remove(0, 2);
                hex = true;
            }

            int result;
            try
            {
                if (hex)
                    result = int.Parse(val, NumberStyles.AllowHexSpecifier);
                else
                    result = int.Parse(val);
            }
            catch (Exception)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Returns the hex representation of binary data - Command usage 'hexstring'
        /// </summary>
        private static int HexString(int iNumofParams, IntPtr[] objv)
        {
            // objv[2] limits how many bytes are shown when it lies between 1 and the data length.
            // objv[3] set to 0 turns off the spacing. The hex text is returned as bytes through
            // String2Byte.
            int maxLength, length, spaced;
            byte[] data;

            if (iNumofParams < 2)
                return ReturnError(lowargs);

            data = tcl.GetByteParam(objv[1]);
            length = data.Length;

            if (iNumofParams > 2)
            {
                maxLength = String2Int(tcl.GetParam(objv[2]), false);
                if (maxLength > 0 && maxLength < length)
                    length = maxLength;
            }

            if (iNumofParams > 3)
                spaced = String2Int(tcl.GetParam(objv[3]), false);
            else
                spaced = 1;

            tcl.SetTclResult(String2Byte(Utilities.MakeHexString(data, length, spaced != 0)));
            return 0;
        }

        /// <summary>
        /// Looks up a message by key in a GB2312 encoded message file - Command usage 'GetMessageGB2312'
        /// </summary>
        private static int GetMessageGB2312(int iNumofParams, IntPtr[] objv)
        {
            // Returns nothing when fewer than three arguments are given. Each line of the file is
            // "key text". The first line whose first space-separated word equals the key gives the
            // text after one separator, returned as GB2312 bytes. If no line matches, the result
            // is "NA".
            if (iNumofParams < 3)
                return 0;

            string fileName = tcl.GetParam(objv[1]);
            string messageKey = tcl.GetParam(objv[2]);

            StreamReader messageFile = new StreamReader(fileName, System.Text.Encoding.GetEncoding("gb2312"));
            string line = messageFile.ReadLine();
            while (line != null)
            {
                if (line.Split(' ')[0] == messageKey && line.Length > messageKey.Length)
                {
                    line = line.Substring(messageKey.Length + 1);
                    messageFile.Close();
                    tcl.SetTclResult(System.Text.Encoding.GetEncoding("gb2312").GetBytes(line));
                    return 0;
                }
                line = messageFile.ReadLine();
            }

            messageFile.Close();
            tcl.SetTclResult(System.Text.Encoding.GetEncoding("gb2312").GetBytes("NA"));
            return 0;
        }

        private static int GetCPTLanguage(int iNumofParams, IntPtr[] objv)
        {
            tcl.SetTclResult(Language.getLanguageFile());
            return 0;
        }

        private static int GetSpecName(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            // A non-numeric argument parses as 0. A key that is not found leaves specName null
            // from TryGetValue, and the check below turns that back into "missing".
            string specNo = tcl.GetParam(objv[1]);
            string specName = "missing";
            int specIndex = 0;
            int.TryParse(specNo, out specIndex);
            FormMain.SpecList.TryGetValue(specIndex, out specName);
            if (specName == null)
                specName = "missing";

            tcl.SetTclResult(specName);
            return 0;
        }

        /// <summary>
        /// Inverts every bit of the binary data - Command usage 'inverse'
        /// </summary>
        private static int Inverse(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            // Flips every bit of the bytes from GetByteParam; for example, 0x0F becomes 0xF0.
            byte[] data = tcl.GetByteParam(objv[1]);
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)~data[i];

            tcl.SetTclResult(data);
            return 0;
        }

        /// <summary>
        /// Returns the number of bytes in binary data - Command usage 'blength'
        /// </summary>
        private static int Blength(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            byte[] data = tcl.GetByteParam(objv[1]);
            tcl.SetTclResult(data.Length.ToString());
            return 0;
        }

        /// <summary>
        /// Returns a range of bytes from binary data - Command usage 'brange data first last|end'
        /// </summary>
        private static int Brange(int iNumofParams, IntPtr[] objv)
        {
            // The indexes are inclusive. last is clamped to the final byte and first to zero. When
            // first ends up past last, the whole data is returned unchanged. For example, on 5
            // bytes "1 end" returns bytes 1 to 4.
            if (iNumofParams < 4)
                return ReturnError(lowargs);

            byte[] data = tcl.GetByteParam(objv[1]);
            string optionValue;
            int first, last;
            int length = data.Length;

            optionValue = tcl.GetParam(objv[3]);
            if (optionValue.CompareTo("end") == 0)
                last = length - 1;
            else
            {
                last = String2Int(optionValue, false);
                if (last >= length)
                    last = length - 1;
            }

            first = String2Int(tcl.GetParam(objv[2]), false);
            if (first < 0)
                first = 0;

            if (first > last)
                tcl.SetTclResult(data);
            else
                tcl.SetTclResult(Utilities.ByteRange(data, first, last));

            return 0;
        }

        /// <summary>
        /// Both upper- and lower-case hex letters count, since xChars holds both.
        /// </summary>
        public static bool IsXDigit(char c)
        {
            return xChars.IndexOf(c) >= 0;
        }

        /// <summary>
        /// Maps each byte to the character with the same code, 0 to 255, which reverses String2Byte
        /// for such text.
        /// </summary>
        public static string Byte2String(byte[] src)
        {
            string result = string.Empty;
            for (int i = 0; i < src.Length; i++)
                result += (char)src[i];

            return result;
        }

        /// <summary>
        /// Keeps only the low eight bits of each character, so a character above 255 loses its high
        /// bits.
        /// </summary>
        public static byte[] String2Byte(string src)
        {
            byte[] result = new byte[src.Length];
            for (int i = 0; i < src.Length; i++)
                result[i] = (byte)src[i];

            return result;
        }

        /// <summary>
        /// Converts hex text into binary data, optionally to a given length using a pad value - Command usage 'makebinary'
        /// </summary>
        private static int MakeBinary(int iNumofParams, IntPtr[] objv)
        {
            // The first option is the output length. A later option sets the pad from its first
            // one or two hex characters, and a single digit is doubled, so "F" gives "FF" and "A5"
            // stays "A5".
            string pad = "00";

            if (iNumofParams < 2)
                return ReturnError(lowargs);

            int length;
            string hexText = tcl.GetParam(objv[1]);
            string optionValue;
            int optionCount = 0;
            length = 0;

            for (int i = 2; i < iNumofParams; i++)
            {
                optionValue = tcl.GetParam(objv[i]);
                if (optionCount == 0)
                {
                    length = String2Int(optionValue, false);
                    optionCount++;
                }
                else
                {
                    if (IsXDigit(optionValue[0]))
                        pad = optionValue.Substring(0, 1);

                    if (optionValue.Length > 1 && IsXDigit(optionValue[1]))
                        pad += optionValue.Substring(1, 1);
                    else
                        pad += pad;
                }
            }

            tcl.SetTclResult(Hex2Binary(hexText, length, pad));
            return 0;
        }

        /// <summary>
        /// Converts a string of hex digits into binary. If opLen is given the result is
        /// padded with 'pad' or truncated to that length.
        /// </summary>
        public static byte[] Hex2Binary(string src, int opLen = 0, string pad = "00")
        {
            // First counts the hex digits and halves the count to get the natural byte length; for
            // example, "9F 02" has four digits and so gives 2 bytes.
            int srcLength = src.Length;
            int byteCount = 0;
            string hexText = string.Empty;
            byte[] result;

            for (int i = 0; i < srcLength; i++)
            {
                if (IsXDigit(src[i]))
                {
                    hexText += src[i];
                    byteCount++;
                }
            }

            // A lone digit keeps a count of 1, but it has no partner in the loop below, so "A"
            // gives one zero byte.
            if (byteCount > 1)
                byteCount >>= 1;

            // Empty input always gives an empty array, even when opLen is set.
            if (srcLength > 0)
            {
                // With opLen, the stripped digits are padded with the pad pair up to opLen bytes,
                // or the count is cut to opLen. For example, ("12", 4, "FF") gives 12 FF FF FF.
                // Without opLen the original text, separators included, is parsed.
                if (opLen > 0)
                {
                    if (opLen > byteCount)
                    {
                        for (; byteCount < opLen; byteCount++)
                            hexText += pad;
                    }
                    else
                        byteCount = opLen;
                }
                else
                    hexText = src;

                result = new byte[byteCount];
                int outIndex = 0;
                int hexIndex = 0;
                // Each pass skips non-hex characters, then parses the next two characters as one
                // byte. A pair that does not parse, or a final lone digit, gives 0.
                while (outIndex < byteCount && hexIndex < hexText.Length)
                {
                    // skip any separators
                    while (hexIndex < hexText.Length && !IsXDigit(hexText[hexIndex]))
                        hexIndex++;

                    if (hexIndex < hexText.Length - 1)
                    {
                        try
                        {
                            result[outIndex] = byte.Parse(hexText.Substring(hexIndex, 2), NumberStyles.AllowHexSpecifier);
                        }
                        catch
                        {
                            result[outIndex] = 0;
                        }
                    }
                    else
                        result[outIndex] = 0;

                    outIndex++;
                    hexIndex += 2;
                }
            }
            else
                result = new byte[0];

            return result;
        }

        /// <summary>
        /// Returns the program capabilities: 1 for host simulation, 2 for contactless.
        /// </summary>
        private static int ProgSettings(int iNumofParams, IntPtr[] objv)
        {
            // Adds 1 for host simulation and 2 for contactless, so a program with both reports 3.
            int result = 0;
            if (Permissions.Authorised("CE_HOST_SIM") != 0)
                result = 1;
            if (Permissions.Authorised("CE_CONTACTLESS") != 0)
                result += 2;

            tcl.SetTclResult(result.ToString());
            return 0;
        }

        /// <summary>
        /// Returns the version data for this release of CPV - Command usage 'GetCPVVersion'
        /// </summary>
        private static int GetCPVVersion(int iNumofParams, IntPtr[] objv)
        {
            tcl.SetTclResult(FormMain.currentInstance.scriptVersions.GetCPVVersion());
            return 0;
        }

		/// <summary>
        /// Returns the version registered for the given profile test script. 
        /// </summary>
        private static int GetScriptVersion(int iNumofParams, IntPtr[] objv)
        {
            string versionProfile;

            // Defaults to the EMV profile when no name is given.
            if (iNumofParams < 2)
                versionProfile = "EMV";
            else
                versionProfile = tcl.GetParam(objv[1]);

            tcl.SetTclResult(FormMain.currentInstance.scriptVersions.GetVersion(versionProfile));
            return 0;
        }

        /// <summary>
        /// Retrieve information from the CPV Library 
        /// </summary>
        private static int GetCPVTestInfo(int iNumofParams, IntPtr[] objv)
        {
            // The utility is loaded on first use. If loading fails, every command sharing this
            // handler errors with "CPV Unavailable".
            if (FormMain.pvtUtility == null)
                if (!FormMain.LoadPVTUtility(true, null, null))
                    return ReturnError("CPV Unavailable");

            // objv[0] is the name the script called, which picks the branch. A name not listed
            // leaves the result untouched and still succeeds.
            string subCommand = tcl.GetParam(objv[0]);

            switch (subCommand)
            {
                case "GetCPVTestInfo":
                {
                    if (iNumofParams < 3)
                        return ReturnError(lowargs);

                    String profile = tcl.GetParam(objv[1]);
                    String dataIdent = tcl.GetParam(objv[2]);

                    tcl.SetTclResult(FormMain.pvtUtility.TestColumnInfo(profile, dataIdent));
                    break;
                }
                case "GetICSinXML":
                {
                    tcl.SetTclResult(FormMain.pvtUtility.ICS_XML_Element());
                    break;
                }
                case "GetICSasList":
                {
                    tcl.SetTclResult(FormMain.pvtUtility.ICS_TCL_List());
                    break;
                }
                case "IsFIME":
                {
                    tcl.SetTclResult(Permissions.Authorised("CE_FIME_LAB_TESTS") != 0 ? "1" : "0");
                    break;
                }
            }
            return 0;
        }



        private static int GetCPVResultsFolder(int iNumofParams, IntPtr[] objv)
        {
            // Creates the folder under the application path when needed and returns its path.
            string results = FormMain.m_sAppPath + "\\CPV_Results";
            if (!Directory.Exists(results))
                Directory.CreateDirectory(results);
            tcl.SetTclResult(results);
            return 0;
        }

        /// <summary>
        /// Simple function to obtain folder name - Command usage 'GetGPRResultsFolder'
        /// </summary>
        private static int GetGPRResultsFolder(int iNumofParams, IntPtr[] objv)
        {
            string results = FormMain.m_sAppPath + "\\GPR_Results";
            if (!Directory.Exists(results))
                Directory.CreateDirectory(results);
            tcl.SetTclResult(results);
            return 0;
        }

        /// <summary>
        /// Gets the Authorisation Flags - Command usage 'GetAuthFlags' - Used only in CAT 
        /// </summary>
        private static int GetAuthFlags(int iNumofParams, IntPtr[] objv)
        {
            tcl.SetTclResult(Permissions.authorisations.ToString());
            return 0;
        }

        /// <summary>
        /// Return whether string flags are authorised
        /// </summary>
        private static int CheckAuthorisation(int iNumofParams, IntPtr[] objv)
        {
            // Without an argument the answer is "0". Otherwise the number from
            // Permissions.AuthorisedChecksum is returned as text.
            string result = "0";
            if (iNumofParams > 1)
            {
                string options = tcl.GetParam(objv[1]);
                result = Permissions.AuthorisedChecksum(options).ToString();
            }

            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Add version records to the Engineering log - Command usage 'AddChecksum'
        /// </summary>
        private static int AddCPVChecksum(int iNumofParams, IntPtr[] objv)
        { 
		    // Any third argument requests a full check from AddSignature.
		    bool fullCheck = false;
            if (iNumofParams > 2)
				fullCheck = true;

		    string srcPath = tcl.GetParam(objv[1]);
            if (!File.Exists(srcPath))
                return ReturnError("File " + srcPath + " cannot be found");

            // Nothing is signed once CheckSum has set filesAltered. Otherwise the file is copied
            // over MC_Temp.xml in the log folder and the copy and the original path go to
            // AddSignature.
            if (!FormMain.tcl.filesAltered)
            {
                string tempPath = FormMain.m_sLogPath + "\\MC_Temp.xml";
                File.Copy(srcPath, tempPath, true);

                FormMain.engineeringLog.AddSignature(tempPath, srcPath, fullCheck);
            }

            return 0;
        }

        /// <summary>
        /// Allows interpreter access to the CPV Standard dynamic test chooser. - Command usage 'ShowGPICSDialog'
        /// </summary>
        private static int ShowGPICSDialog(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            String location = tcl.GetParam(objv[1]);

            string result = FormMain.GetGPRICS(location) ? "1" : "0";
            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Allows interpreter access to the CPV Standard dynamic test chooser. - Command usage 'ShowICSDialog'
        /// </summary>
        private static int ShowICSDialog(int iNumofParams, IntPtr[] objv)
        {
            // An optional pre-choice is passed to LoadPVTUtility. The result is "1" when loading
            // succeeds and "0" otherwise.
            string preChoice = null;

            if (iNumofParams > 1)
                preChoice = tcl.GetParam(objv[1]);

            string result =  FormMain.LoadPVTUtility(true, null, preChoice) ? "1" : "0";
            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Returns the interpretation for the given object number from the engineering log
        /// </summary>
	    static private int GetVEPARTransaction(int iNumofParams, IntPtr[] objv)
	    {
		    if (iNumofParams < 2)
				return ReturnError(lowargs);

		    string sNo = tcl.GetParam(objv[1]);
			int objNo = 2;
			// TryParse overwrites objNo, so a non-number is rejected explicitly rather than
			// falling back to 2.
			if (!int.TryParse(sNo, out objNo))
				return ReturnError("Numeric argument required");

			tcl.SetTclResult(FormMain.engineeringLog.VeparFormatLog(objNo));
			return 0;
		}

        static private int GetGPRTestCase(int iNumofParams, IntPtr[] objv)
	    {
		    if (iNumofParams < 2)
				return ReturnError(lowargs);

			tcl.GetParam(objv[1]);
            if (iNumofParams > 2)
                tcl.GetParam(objv[2]);

			tcl.SetTclResult("");
			return 0;
		}

		static private int GenSet(int iNumofParams, IntPtr[] objv)
		{
		    if (iNumofParams < 3)
				return ReturnError(lowargs);

		    string section = tcl.GetParam(objv[1]);
		    string keyMatch = tcl.GetParam(objv[2]);
            // The current value becomes the result before any change. With a fourth argument the
            // script therefore gets the old value, and the new one is then saved.
            tcl.SetTclResult(FormMain.mGenSetAccess.GetConfigString(section, keyMatch, ""));

			// Optional parameter used to change the setting
			if (iNumofParams > 3)
			{
			    string optionValue = tcl.GetParam(objv[3]);
                FormMain.mGenSetAccess.SetConfigString(section, keyMatch, optionValue, true);
            }

			return 0;
		}

        static private int SetCPVReportMode(int iNumofParams, IntPtr[] objv)
        {
            // Without the optional details argument, null is passed for them.
            string testNo = tcl.GetParam(objv[1]);
            if (iNumofParams > 2)
            {
                string details = tcl.GetParam(objv[2]);
                FormMain.engineeringLog.SetCPVLogData(testNo, details);
            }
            else
                FormMain.engineeringLog.SetCPVLogData(testNo, null);

            return 0;
        }

        static private int SetErrorTitle(int iNumofParams, IntPtr[] objv)
        {
            string attributes = string.Empty;
            // Accepts three arguments, or five or more. Four is rejected because the colours come
            // as a pair, objv[3] and objv[4], joined by a space.
            if (iNumofParams < 3 || iNumofParams == 4)
                return ReturnError(lowargs);

            string sitem = tcl.GetParam(objv[1]);
            int item;
            if (!int.TryParse(sitem, out item))
                item = 0;
            // Item 1 sets the error panel, 2 the suppressed panel and 3 the warning panel. Any
            // other number is an error.
            if (item == 0 || item > 3)
                return ReturnError("Invalid List Index");

            if (iNumofParams > 4)
                attributes = tcl.GetParam(objv[3]) + " " + tcl.GetParam(objv[4]);

            switch (item) 
            {
                case 1:
                    FormMain.summary.errorTitle = tcl.GetParam(objv[2]);
                    if (iNumofParams > 4)
                        FormMain.summary.errorColours = attributes;
                    break;
                case 2:
                    FormMain.summary.suppressTitle = tcl.GetParam(objv[2]);
                    if (iNumofParams > 4)
                        FormMain.summary.suppressColours = attributes;
                    break;
                case 3:
                    FormMain.summary.warningTitle = tcl.GetParam(objv[2]);
                    if (iNumofParams > 4)
                        FormMain.summary.warningColours = attributes;
                    break;
                default:
                    break;
            }

            return 0;
        }

        static private int SetStageName(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams > 1)
            {
                string stageName = tcl.GetParam(objv[1]);
                FormMain.summary.SetStageName(stageName);
            }
            return 0;
        }

        static private int DecimalValue(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            // Reads up to four bytes big-endian as an unsigned number. The optional start and
            // length arguments default to the whole data after start. For example, data 01 02 03
            // with start 1 gives 0x0203 = 515.
            byte[] val = tcl.GetByteParam(objv[1]);
            int start = 0;
            int length = val.Length;
            string optionValue;

            if (iNumofParams > 2)
            {
                optionValue = tcl.GetParam(objv[2]);
                int.TryParse(optionValue, out start);
                length -= start;

                if (iNumofParams > 3)
                {
                    optionValue = tcl.GetParam(objv[3]);
                    int.TryParse(optionValue, out length);
                }
            }

            // More than four bytes cannot fit a uint, so the command errors.
            while (length > 4)
                return ReturnError("Value too large to represent");

            // A length that runs past the data is shortened until it fits. For example, start 2
            // with length 4 on 3 bytes reads only one byte.
            while (length > 0 && (start +length) > val.Length)
                length--;

            uint result=0;
            for(int i=0; i < length; i++)
            {
                result <<= 8;
                result += (uint)val[start + i] & 0xff;
            }

            tcl.SetTclResult(result.ToString());
            return 0;
        }

        /// <summary>
        /// Checks the checksum of a script file. With an additional argument a dynamic checksum is
        /// generated and written to the end of the script file instead.
        /// Returns "0" if the script checksum is valid, otherwise "1".
        /// </summary>
        private static int TclCheckSum(int iNumofParams, IntPtr[] objv)
        {
            // With a second argument, the file is hashed in Dynamic mode and rewritten with a new
            // checksum when CheckSum returns 2. No result is set in that case, nor when the file
            // is missing.
            if (iNumofParams > 1)
            {
                string scriptPath = tcl.GetParam(objv[1]);
                if (File.Exists(scriptPath))
                {
                    if (iNumofParams > 2)
                    {
                        if (FormMain.tcl.CheckSum(scriptPath, ScanningMode.Dynamic) == 2)
                            FormMain.tcl.UpdateChecksum(scriptPath);
                    }
                    else
                    {
                        // The answer is "0" only when verification returns 0 and "1" otherwise.
                        if (FormMain.tcl.CheckSum(scriptPath, ScanningMode.Verify) == 0)
                            tcl.SetTclResult("0");
                        else
                            tcl.SetTclResult("1");
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Merges the public keys in the given file into the hosts Key set.
        /// </summary>
	    private static int AddKeySet(int iNumofParams, IntPtr[] objv)
        {
            // Merges the keys but, unlike MergePublicKeys, does not save the key store.
            if (iNumofParams > 1)
            {
                string tempPath = tcl.GetParam(objv[1]);
                FormMain.crypt.pubKeys.Merge(tempPath);
            }
            return 0;
        }

        /// <summary>
        /// Takes a string that coresponds to a TCL list and breaks it
        /// into an array of strings.
        /// </summary>
        public static string[] ListSplit(string list)
        {
            // A leading brace makes the item run to the next closing brace, and other items end at
            // a space. For example, "a {b c} d" gives "a", "b c" and "d". The first closing brace
            // always ends a braced item.
            bool startItem = false;
            bool braced = false;
            int start = 0;
            int end = 0;

            ArrayList items = new ArrayList();

            while (start < list.Length)
            {
                while (start < list.Length && list[start] == ' ')
                    start++;

                if (start < list.Length)
                {
                    startItem = true;
                    if (list[start] == '{')
                    {
                        start++;
                        braced = true;
                    }
                    else
                        braced = false;
                    
                    end = start;
                }

                while ( startItem )
                {
                    while (end < list.Length && (braced && list[end] != '}' || !braced && list[end] != ' '))
                        end++;

                    items.Add(list.Substring(start, end - start));
                    // A braced item's closing brace is passed over
                    start = braced ? end + 1 : end;
                    startItem = false;
                }
            }

            return (string[])items.ToArray(typeof(string));
        }

        /// <summary>
        /// Clear class variables that persist through the test
        /// </summary>
        public static void ClearHistory()
        {
            // Drops the recorded dialog answers and restores the XML checksum settings to their
            // field defaults.
            userChoiceList.Clear();
            userInputList.Clear();
            xmlChkSumNode = "";
            xmlChkSumRng = "-all";
            keyfile = "";
            xmlhashmode = "RSA";
        }

        /// <summary>
        /// Handler for userinput. It shows a modal text box with objv[1] as the prompt. objv[2] is
        /// either -password or default text, and in the second case objv[3] may be -password. OK
        /// returns the typed text and Cancel an empty string; either answer is appended to
        /// userInputList and logged.
        /// </summary>
        private static int UserInput(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
				return ReturnError(lowargs);
			
            if (simMode)
            {
                tcl.SetTclResult(GetSimUserInput(tcl.GetParam(objv[1]), false));
                return 0;
            }
            
            // create controls
            var dialogue = new System.Windows.Forms.Form();
            dialogue.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            dialogue.AutoScaleMode = AutoScaleMode.Font;
            // initialise size of dialog
            int newSize;
            var msg = new System.Windows.Forms.Label();
            msg.Font = new System.Drawing.Font(msg.Font.FontFamily, msg.Font.Size, System.Drawing.FontStyle.Bold);
            msg.Location = new System.Drawing.Point(20, 30);
            msg.Name = "Label";
            msg.TabIndex = 1;
            msg.TextAlign = ContentAlignment.TopCenter;
            msg.Text = tcl.GetParam(objv[1]);
            // Set the size of the dialog
            newSize = msg.Text.Length * 10;
            // The width is 10 pixels per prompt character, with a minimum of 250, so a
            // 40-character prompt gives 400.
            if (newSize<250)
                newSize=250;
            msg.Size = new System.Drawing.Size(newSize-40, 20);

            var input = new System.Windows.Forms.TextBox();
            input.Location = new System.Drawing.Point(20, 60);
            input.Name = "Text";
            input.Size = new System.Drawing.Size(newSize-40, 20);
            input.TabIndex = 0;

            string optionValue;
            if (iNumofParams > 2)
            {
                optionValue = tcl.GetParam(objv[2]);
                if (optionValue == "-password")
                    input.PasswordChar = '*';
                else
                {
                    input.Text = optionValue;
                    if (iNumofParams > 3)
                    {
                        optionValue = tcl.GetParam(objv[3]);
                        if (optionValue == "-password")
                            input.PasswordChar = '*';
                    }
                }
            }

            var okButton = new System.Windows.Forms.Button();
            okButton.Location = new System.Drawing.Point(20, 95);
            okButton.Name = "OK";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = FormMain.lang.GetMessage(187);
            okButton.UseVisualStyleBackColor = true;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;

            var cancelButton = new System.Windows.Forms.Button();
            // Cancel sits 95 pixels in from the right edge so that both buttons fit at any width.
            cancelButton.Location = new System.Drawing.Point(newSize - 95, 95);
            cancelButton.Name = "Cancel";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = FormMain.lang.GetMessage(340);
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            // Add the above controls
            dialogue.ClientSize = new System.Drawing.Size(newSize, 150);

            // With five or more arguments, objv[3] and objv[4] are used as screen coordinates for
            // the dialog.
            if (iNumofParams > 4)
            {
                // Presumably a save location
                int locX, locY;
                locX = String2Int(tcl.GetParam(objv[3]), false);
                locY = String2Int(tcl.GetParam(objv[4]), false);
                dialogue.StartPosition = FormStartPosition.Manual;
                dialogue.Location = new System.Drawing.Point(locX, locY);
            }
            else
                dialogue.StartPosition = FormStartPosition.CenterParent;
            
            dialogue.Controls.Add(msg);
            dialogue.Controls.Add(input);
            dialogue.Controls.Add(okButton);
            dialogue.Controls.Add(cancelButton);
            // Completion sequence
            dialogue.AcceptButton = okButton;
            dialogue.Name = "UserInput";
            dialogue.Text = FormMain.lang.GetMessage(398);
            dialogue.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialogue.SizeGripStyle = SizeGripStyle.Hide;

            // The prompt and the answer go to the engineering log for both OK and Cancel.
            if (dialogue.ShowDialog(parent) == DialogResult.OK)
            {
                tcl.SetTclResult(input.Text);
                userInputList.Add(input.Text);
            }
            else
            {
                tcl.SetTclResult(string.Empty);
                userInputList.Add(string.Empty);
            }
            FormMain.engineeringLog.UserInput(msg.Text, false, (string)userInputList[userInputList.Count - 1]);

		    FormMain.m_bRefresh=true;
			return 0;
		}

        /// <summary>
        /// Handler for userchoice. objv[2] is a Tcl list of options shown in a combo box, and
        /// objv[3] an optional default index. OK returns the chosen zero-based index as text and
        /// Cancel returns "-1".
        /// </summary>
        private static int UserChoice(int iNumofParams, IntPtr[] objv)
        {
            string[] choiceList;
            
            if (iNumofParams < 3)
				return ReturnError(lowargs);
			
            if (simMode)
            {
                tcl.SetTclResult(GetSimUserInput(tcl.GetParam(objv[1]), true));
                return 0;
            }

            var dialogue = new System.Windows.Forms.Form();
            dialogue.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            dialogue.AutoScaleMode = AutoScaleMode.Font;
            var msg = new System.Windows.Forms.Label();
            // Bold the items in the dialog
            msg.Font = new System.Drawing.Font(msg.Font.FontFamily, msg.Font.Size, System.Drawing.FontStyle.Bold);
            msg.Location = new System.Drawing.Point(20, 30);
            msg.Name = "Label";
            msg.TabIndex = 1;
            msg.TextAlign = ContentAlignment.TopLeft;
            msg.Text = tcl.GetParam(objv[1]);
            // Set the size of the dialog
            int newSize = msg.Text.Length * 10;
            if (newSize < 250)
                newSize = 250;
            msg.Size = new System.Drawing.Size(newSize - 40, 20);

            var selections = new System.Windows.Forms.ComboBox();
            selections.Location = new System.Drawing.Point(20, 60);
            selections.Name = "Combo";
            selections.Size = new System.Drawing.Size(newSize - 40, 20);
            selections.TabIndex = 0;
            // parse command data
            choiceList = tcl.GetListParam(objv[2]);
            for (int i = 0; i < choiceList.Length; i++)
                selections.Items.Add(choiceList[i]);

            // A default beyond the list is clamped to the last item, so 7 with three choices gives
            // 2. A non-numeric default leaves the 0 set by TryParse.
            int def = 0;
            // getting default value if available
            if (iNumofParams > 3 && int.TryParse(tcl.GetParam(objv[3]), out def) && def >= selections.Items.Count)
                    def = selections.Items.Count-1;
            // setting default
            selections.SelectedIndex = def;

            var okButton = new System.Windows.Forms.Button();
            okButton.Location = new System.Drawing.Point(20, 95);
            okButton.Name = "OK";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = FormMain.lang.GetMessage(187);
            okButton.UseVisualStyleBackColor = true;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;

            var cancelButton = new System.Windows.Forms.Button();
            cancelButton.Location = new System.Drawing.Point(newSize - 95, 95);
            cancelButton.Name = "Cancel";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = FormMain.lang.GetMessage(340);
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            dialogue.ClientSize = new System.Drawing.Size(newSize, 140);

            if (iNumofParams > 4)
            {
                // Presumably a save location
                int locX, locY;
                locX = String2Int(tcl.GetParam(objv[3]), false);
                locY = String2Int(tcl.GetParam(objv[4]), false);
                dialogue.StartPosition = FormStartPosition.Manual;
                dialogue.Location = new System.Drawing.Point(locX, locY);
            }
            else
                dialogue.StartPosition = FormStartPosition.CenterParent;
            
            dialogue.Controls.Add(msg);
            dialogue.Controls.Add(selections);
            dialogue.Controls.Add(okButton);
            dialogue.Controls.Add(cancelButton);
            // Completion sequence
            dialogue.AcceptButton = okButton;
            dialogue.Name = "UserInput";
            dialogue.Text = FormMain.lang.GetMessage(398);
            dialogue.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialogue.SizeGripStyle = SizeGripStyle.Hide;

            if (dialogue.ShowDialog() == DialogResult.OK)
            {
                tcl.SetTclResult(selections.SelectedIndex.ToString());
                userChoiceList.Add(selections.SelectedIndex.ToString());
            }
            else
            {
                tcl.SetTclResult("-1");
                userChoiceList.Add("-1");
            }
            FormMain.engineeringLog.UserInput(msg.Text, true, (string)userChoiceList[userChoiceList.Count - 1]);

		    FormMain.m_bRefresh=true;
			return 0;
		}
		
        /// <summary>
        /// Handler for userconfirm. objv[2] and objv[3] may replace the OK and Cancel captions. The
        /// result is 1 for OK and 0 otherwise. In simulation mode the recorded input is returned as
        /// it stands.
        /// </summary>
        private static int UserConfirm(int iNumofParams, IntPtr[] objv)
        {
           if (iNumofParams < 2)
               return ReturnError(lowargs);

			if (simMode)
			{
			    tcl.SetTclResult(GetSimUserInput(tcl.GetParam(objv[1]), true));
			    return 0;
			}

			var dialogue = new System.Windows.Forms.Form();
			dialogue.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			dialogue.AutoScaleMode = AutoScaleMode.Font;
			dialogue.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialogue.SizeGripStyle = SizeGripStyle.Hide;

			var msg = new System.Windows.Forms.Label();
			// bold font for messages
			msg.Font = new System.Drawing.Font(msg.Font.FontFamily, msg.Font.Size, System.Drawing.FontStyle.Bold);
			msg.Location = new System.Drawing.Point(20, 30);
			msg.Name = "Label";
			msg.TabIndex = 1;
			msg.TextAlign = ContentAlignment.TopCenter;
			msg.Text = tcl.GetParam(objv[1]);

			// determining size of dialog
			int newSize = msg.Text.Length * 10;
			if (newSize < 250)
				newSize = 250;
			msg.Size = new System.Drawing.Size(newSize-40, 20);

			var okButton = new System.Windows.Forms.Button();
			okButton.Location = new System.Drawing.Point(20, 95);
			okButton.Name = "OK";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 2;
			okButton.Text = FormMain.lang.GetMessage(187);
			// Overwrite the button text if specified by the Tcl script
			if (iNumofParams > 2)
			    okButton.Text = tcl.GetParam(objv[2]);
			okButton.UseVisualStyleBackColor = true;
			okButton.DialogResult = System.Windows.Forms.DialogResult.OK;

			var cancelButton = new System.Windows.Forms.Button();
			cancelButton.Location = new System.Drawing.Point(newSize - 95, 95);
			cancelButton.Name = "Cancel";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 3;
			cancelButton.Text = FormMain.lang.GetMessage(340);
			// Overwrite the button text if specified by the Tcl script
			if (iNumofParams > 3)
			    cancelButton.Text = tcl.GetParam(objv[3]);
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

			dialogue.ClientSize = new System.Drawing.Size(newSize, 150);

			if (iNumofParams>4)
			{
			    // Presumably a save location
			    int locX, locY;
			    locX = String2Int(tcl.GetParam(objv[3]), false);
			    locY = String2Int(tcl.GetParam(objv[4]), false);
			    dialogue.StartPosition = FormStartPosition.Manual;
			    dialogue.Location = new System.Drawing.Point(locX, locY);
			}
			else
			    dialogue.StartPosition = FormStartPosition.CenterParent;

			dialogue.Controls.Add(msg);
			dialogue.Controls.Add(okButton);
			dialogue.Controls.Add(cancelButton);
			// Completion sequence
			dialogue.AcceptButton = okButton;
			dialogue.Name = "User Confirmation";
			dialogue.Text = FormMain.lang.GetMessage(398);

			if (dialogue.ShowDialog() == DialogResult.OK)
			    tcl.SetTclResult(1);
			else
			    tcl.SetTclResult(0);
			// The log gets "1" or "0" from the dialog's own result, matching the value returned to
			// the script.
			FormMain.engineeringLog.UserInput(msg.Text, true, (dialogue.DialogResult == DialogResult.OK) ? "1" : "0");
		    
            FormMain.m_bRefresh=true;
            return 0;
		}

        /// <summary>
        /// Handler for SoftDialog. OK returns SoftDialog.GetResult, and any other close returns an
        /// empty string.
        /// </summary>
        private static int UserSoftDialog(int iNumofParams, IntPtr[] objv)
        {
			if (iNumofParams < 2)
				return ReturnError(lowargs);
            
            String message = tcl.GetParam(objv[1]);
            String btnTxt = iNumofParams > 2 ? tcl.GetParam(objv[2]) : "";
            // Button captions come from splitting on '|', so "Yes|No|Skip" gives three. Without
            // the argument a single empty caption is passed.
            String[] btnList = btnTxt.Split('|');

            SoftDialog soft = new SoftDialog(message, btnList);

            if (soft.ShowDialog() == DialogResult.OK)
                tcl.SetTclResult(soft.GetResult());
            else
                tcl.SetTclResult("");

            return 0;
        }

        /*****************
         *  Read the different export types specified by the ICS file 
         *****************/
        private static int SetUserExportPrompt(int iNumofParams, IntPtr[] objv)
        {
            // Export types build up as a '|'-terminated list, so XML then RTF gives "XML|RTF|".
            // Contains skips a type already in the list. An optional second argument sets the
            // folder that showDialogue offers.
            if (iNumofParams < 2)
                return ReturnError(lowargs);
            
            if (!reportExportType.Contains(tcl.GetParam(objv[1])))
                reportExportType += tcl.GetParam(objv[1]) + "|";

            if (iNumofParams > 2)
                reportexportpath = tcl.GetParam(objv[2]);

            return 0;
        }

	    private static int GetVariableValueList(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
		            return ReturnError(lowargs);

		    string variableName = tcl.GetParam(objv[1]);
            tcl.SetTclResult(FormMain.currentInstance.getVariableinProfile(variableName));

            return 0;
        }

	    private static int XMLCheckSumProperties(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
		            return ReturnError(lowargs);

		    string optionValue;

		    // Options come as name and value pairs, and an unknown name skips its value. A name
		    // with no value makes the command fail, but pairs before it are kept.
		    for(int i = 1; i < objv.Length; i++)
            {
			    optionValue = tcl.GetParam(objv[i]);
                ++i;

                if (i >= objv.Length)
                	return ReturnError(lowargs);

                switch (optionValue)
                {
                    case "-node":
                        optionValue = tcl.GetParam(objv[i]);
                        xmlChkSumNode = optionValue;
                        break;
                    case "-data":
                        optionValue = tcl.GetParam(objv[i]);
                        xmlChkSumRng = optionValue;
                        break;
                    case "-mode":
                        optionValue = tcl.GetParam(objv[i]);
                        xmlhashmode = optionValue;
                        break;
                    case "-key":
                        optionValue = tcl.GetParam(objv[i]);
                        keyfile = optionValue;
                        break;
                }
            }
		    return 0;
        }

        /// <summary>
		/// Changes the 'prompt4.gif' image to be displayed
		/// </summary>
        private static int PromptUser(int iNumofParams, IntPtr[] objv)
        {
		    if (iNumofParams < 2)
				return ReturnError(lowargs);
		
            // A non-numeric argument selects icon 0 through String2Int.
            parent.SetPromptIcon2(String2Int(tcl.GetParam(objv[1]),false));
            return 0;
		}

	    /// <summary>
		/// Sets a progress value on 'ProgressBar' (not withstanding any animation). Only the value [1..100] have  meaning.
		/// </summary>
        private static int Progress(int iNumofParams, IntPtr[] objv)
        {
			if (iNumofParams < 2)
				return ReturnError(lowargs);
			
			// Ignored in simulation mode. The value is used only after the argument check.
			if (!simMode)
			{
			    string optionValue = tcl.GetParam(objv[1]);
			    parent.SetProgress(String2Int(optionValue, false));
			}
            return 0;
        }

        #region Summary Reports
        /// <summary>
        /// Used to manipulate the Red, Yellow, Green interface that appears at the end of a test.
        /// </summary>
        private static int Embossing(int iNumofParams, IntPtr[] objv)
        {
            // Handler for embossing. Up to five arguments without a leading '-' become text lines
            // on the card image. Options adjust the summary flags, which start in the yellow-chip
            // state.
            string optionValue;
            bool alwaysRed = false;
            bool rearOfCard = false;

            if (iNumofParams < 2)
				return ReturnError(lowargs);

			int setting = FormMain.summary.SUMMARY_YELLOW_CHIP;
            int strings = 0;	
            string[] embossing = {"", "", "", "", ""};

			for (int i=1; i < iNumofParams; i++)
            {
                // Initialise all this here - on the presumption that a new set should be put up each time
                optionValue=tcl.GetParam(objv[i]);
				if (!optionValue.StartsWith("-"))
                {
                    // Arguments past the fifth are counted but dropped.
                    if (strings>=0 && strings < 5)
                        embossing[strings] = optionValue;
                    strings++;
                }
                else
                {
                    if (optionValue=="-pass")
                        setting|=FormMain.summary.SUMMARY_PASS;
                    // -fail swaps the yellow bit for the red one while yellow is still set, and
                    // does nothing after yellow has been cleared.
                    if (optionValue=="-fail" && (setting & FormMain.summary.SUMMARY_YELLOW_CHIP)!=0)   // Cannot Fail ATM
                    {
                        setting|=FormMain.summary.SUMMARY_RED_CHIP;
                        setting&=~FormMain.summary.SUMMARY_YELLOW_CHIP;
                    }
                    if (optionValue=="-track")
                        setting|=FormMain.summary.SUMMARY_STRIPE;
                    if (optionValue=="-chip")
                        setting|=FormMain.summary.SUMMARY_RED_CHIP;
                    if (optionValue=="-nochip")
                        alwaysRed=true;
                    if (optionValue=="-gsm")
                        setting|=FormMain.summary.SUMMARY_SIM;
                    if (optionValue=="-question")
                        setting|=FormMain.summary.SUMMARY_RED_CHIP | FormMain.summary.SUMMARY_YELLOW_CHIP;
                    if (optionValue=="-rear")
                        rearOfCard = true;
                }
            }

            // -nochip clears both chip bits after all options are read, whatever order they came
            // in.
            if (alwaysRed) // Fail always wins if specified along with nochip
				setting&=~(FormMain.summary.SUMMARY_YELLOW_CHIP | FormMain.summary.SUMMARY_RED_CHIP);

            FormMain.summary.ShowRearOfCard(rearOfCard);
            FormMain.summary.Embossing(setting,Utilities.CharSetToUTF_8(embossing[0]),Utilities.CharSetToUTF_8(embossing[1]),Utilities.CharSetToUTF_8(embossing[2]),Utilities.CharSetToUTF_8(embossing[3]),Utilities.CharSetToUTF_8(embossing[4]), true);

			return 0;
        }

        /// <summary>
        /// Used to add to, show or clear the text for the 'Fail Test Panel'
        /// </summary>
		private static int FailReport(int iNumofParams, IntPtr[] objv)
		{
			if (iNumofParams < 2)
				return ReturnError(lowargs);

			string report = tcl.GetParam(objv[1]);
			
            // clear empties the list and show adds nothing. Any other text is added as an error,
            // decoded from GB2312 bytes when that output mode is on.
            if (report == "clear")
                FormMain.summary.ClearList();
            else 
			if ((report != "show"))
			{
                if (FormMain.writeGB2312)
                    report = System.Text.Encoding.GetEncoding("gb2312").GetString(tcl.GetByteParam(objv[1]));
                FormMain.summary.AddErrorString(report);
			}

            return 0;
		}

        /// <summary>
        /// Used to add to the text for the 'Warning' Panel.
        /// </summary>
        private static int WarnReport(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            if (FormMain.writeGB2312)
                FormMain.summary.AddWarningString(System.Text.Encoding.GetEncoding("gb2312").GetString(tcl.GetByteParam(objv[1])));
            else
                FormMain.summary.AddWarningString(tcl.GetParam(objv[1]));

            return 0;
        }

        private static int SetBannerText(int iNumofParams, IntPtr[] objv)
		{
			if (iNumofParams < 2)
				return ReturnError(lowargs);

            FormMain.temporaryBannerText = tcl.GetParam(objv[1]);

			return 0;
		}

       
        /// <summary>
        /// Used to add to the text for the 'Suppressed Errors - Blue Panel'
        /// </summary>
		private static int SuppressReport(int iNumofParams, IntPtr[] objv)
		{
			if (iNumofParams < 2)
				return ReturnError(lowargs);

            if (FormMain.writeGB2312)
                FormMain.summary.AddSuppressedErrorString(System.Text.Encoding.GetEncoding("gb2312").GetString(tcl.GetByteParam(objv[1])));
            else
                FormMain.summary.AddSuppressedErrorString(tcl.GetParam(objv[1]));
            
			return 0;
		}

        /// <summary>
        /// Used to specify the front CVC - Command usage 'frontCSC'
        /// </summary>
		private static int FrontCSC(int iNumofParams, IntPtr[] objv)
		{
			if (iNumofParams < 2)
				return ReturnError(lowargs);
			
			FormMain.summary.frontCVC=tcl.GetParam(objv[1]);
			return 0;
		} // FrontCSC

        /// <summary>
        /// Used to specify the rear CVC - Command usage 'reartext'
        /// </summary>
        private static int RearText(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            // objv[1] sets CVC2, and objv[2] sets the rear PAN, which is cleared when omitted. The
            // rear of the card is always shown afterwards.
            string attributes = tcl.GetParam(objv[1]);
            FormMain.summary.CVC2 = attributes;

            if (iNumofParams > 2)
            {
                attributes = tcl.GetParam(objv[2]);
                FormMain.summary.rearPAN = attributes;
            }
            else
                FormMain.summary.rearPAN = "";

            FormMain.summary.ShowRearOfCard(true);

            return 0;
        }

        #endregion
        #region Log file Support
        /// <summary>
        /// Used to load colour liveries for LOGO usage - Command usage 'livery'
        /// </summary>
        private static int LoadLivery(int iNumofParams, IntPtr[] objv)
        {
            string logo = "";
            string optionValue = "";
            bool rear = false;
            // keepLivery is cleared on every call, even one that then fails the argument check,
            // and only -keep sets it again.
            FormMain.keepLivery = false;

            if (iNumofParams < 2)	// Not enough parameters
                return ReturnError(lowargs);

            logo = tcl.GetParam(objv[1]);
            for (int i = 2; i < iNumofParams; i++)
            {
                optionValue = tcl.GetParam(objv[i]);
                if (optionValue == "-rear")
                    rear = true;

                if (optionValue == "-keep")
                    FormMain.keepLivery = true;
            }

            // -rear loads the rear livery with black as the default colour; otherwise the front is
            // loaded with grey.
            if (rear)
                FormMain.summary.SetRearLivery(logo, Color.Black);
            else
                FormMain.summary.SetLivery(logo, Color.Gray);

            return 0;
        }

        /// <summary>
        /// Write text to the logfile or Log appendix - Command usage 'log'
        /// </summary>
        private static int Log(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
				return ReturnError(lowargs);

            string optionValue = tcl.GetParam(objv[1]);

            // While logging is suppressed every call is ignored. The words open, append and close
            // are always ignored.
            if (suppressLogging || optionValue =="open" || optionValue == "append" || optionValue == "close")
                return 0;

            // "-dump tag data" records bytes with a numeric tag. -atr, -snd and -rcv record bytes
            // under the option name without its dash.
            if ((optionValue == "-dump") && iNumofParams > 3)
            {
                int tag = 0;

                int.TryParse(tcl.GetParam(objv[2]), out tag);
                FormMain.engineeringLog.RecordData(tcl.GetByteParam(objv[3]), tag);
            }
            else
            {
                if ((optionValue == "-atr" || optionValue == "-snd" || optionValue == "-rcv") && iNumofParams > 2)
                    FormMain.engineeringLog.RecordData(tcl.GetByteParam(objv[2]), optionValue.Substring(1));
                else
                {
                    // While holdcard is set, the arguments go to the results display. Otherwise
                    // each is added to the engineering log, except that a first argument of write
                    // is only a keyword.
                    if (FormMain.currentInstance.holdcard)
                    {
                        FormMain.currentInstance.AddResultString(optionValue, null, System.Drawing.Color.Black, true);
                        for(int i=2; i < iNumofParams; i++)
                            FormMain.currentInstance.AddResultString(tcl.GetParam(objv[i]), null, System.Drawing.Color.Black, true);
                    }
                    else
                    {
                        if (optionValue != "write")
                            FormMain.engineeringLog.AddText(optionValue);

                        for(int i=2; i < iNumofParams; i++)
                            FormMain.engineeringLog.AddText(tcl.GetParam(objv[i]));
                    }
                }
            }

            // The log is flushed after every call that got past the early returns.
            FormMain.engineeringLog.Flush();
		    return 0;
        }

        /// <summary>
        /// Include additional information into the log file for a data response - Command usage 'AddInterpToLog'
        /// </summary>
        private static int AddInterpToLog(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 3)
				return ReturnError(lowargs);

            string interpretation = tcl.GetParam(objv[1]);
            string optionValue = tcl.GetParam(objv[2]);

            if (optionValue == "-response")
                FormMain.engineeringLog.RecordInterpretation(interpretation, true);
            else
                FormMain.engineeringLog.RecordInterpretation(interpretation, false);

            return 0;
        }
        #endregion

        private static int SetCommandNameLog(int iNumofParams, IntPtr[] objv)
        {
		    if (iNumofParams < 2)
				return ReturnError(lowargs);

		    string cmdName = tcl.GetParam(objv[1]);
            FormMain.engineeringLog.SetCommandName(cmdName);

            return 0;
        }

        /// <summary>
        /// Log Trace Messages to the application - Command usage 'CPTDebug'
        /// </summary>
        private static int DebugTrace(int iNumofParams, IntPtr[] objv)
        {
            // Active only with the CE_CAT permission. The arguments are joined with trailing
            // spaces and sent to the trace window when it exists, or to System.Diagnostics.Trace
            // otherwise.
            if (Permissions.Authorised("CE_CAT") != 0)
            {
                string result = string.Empty;
                for (int i = 1; i < iNumofParams; i++)
                    result += tcl.GetParam(objv[i]) + " ";

                if (FormMain.tclUtil != null)
                    FormMain.tclUtil.AddTrace(result);
                else
                    System.Diagnostics.Trace.WriteLine("TCL TRACE " + result);
            }
            return 0;
        }

        /// <summary>
        /// Clear all items from a report - allows a history of the 'script changelog' to be written.
        /// Only specify what has changed.
        /// </summary>
        static public void ClearReport()
        {
            // Empties every report buffer, the lists and the export settings. The profile name is
            // then put back under PRF when a profile is loaded.
            reportItems.Clear();
            if (parent.currentProfile != null)
                reportItems.Add("PRF", ProfileDefinition.GetProfileNameFromPath(parent.currentProfile));
            htmReportErrors = string.Empty;
            htmReportSuppressed = string.Empty;
            htmReportObservations = string.Empty;

            rtfReportErrors = string.Empty;
            rtfReportSuppressed = string.Empty;
            rtfReportObservations = string.Empty;

            pdfReportErrors = string.Empty;
            pdfReportObservations = string.Empty;
            pdfReportSuppressed = string.Empty;

            reportLogText = string.Empty;

            aidList.Clear();
            stgList.Clear();
            reportFinder = null;
            reportexportpath = "";
            reportExportType = "";
        }

        /// <summary>
        /// Functions used to generate the test summary report (testreport.htm,
        /// testreport.rtf and testsearch.htm)
        /// Set the value in the Dictionary with the given key with information.
        /// </summary>
        private static int SetReportData(int iNumofParams, IntPtr[] objv)
        {
            // Handler for SetReportData. The first three characters of the key route the value.
            // HTM, PDF and RTF append to the error, suppressed or observation text, chosen by ERR
            // or SUP in the key. AID and STG add entries not already listed, LOG appends to the
            // log text and XML passes to the engineering log. Any other key is stored in
            // reportItems.
            if (iNumofParams < 3)
                return ReturnError(lowargs);

            if (simMode)
                return 0;	// Shouldn't be changing any test report info!

            string reportKey = tcl.GetParam(objv[1]);
            string reportValue;

            if (FormMain.writeGB2312)
            {
                byte[] data = tcl.GetByteParam(objv[2]);
                reportValue = System.Text.Encoding.GetEncoding("gb2312").GetString(data);
            }
            else
                reportValue = tcl.GetParam(objv[2]);

            bool addAppId = true;
            string oldItemValue;

            switch (reportKey.Substring(0, 3))
            {
                case "HTM":
                    if (reportKey.Contains("ERR"))
                        htmReportErrors += reportValue;
                    else if (reportKey.Contains("SUP"))
                        htmReportSuppressed += reportValue;
                    else
                        htmReportObservations += reportValue;
                    break;

                case "PDF":
                    if (reportKey.Contains("ERR"))
                        pdfReportErrors += reportValue;
                    else if (reportKey.Contains("SUP"))
                        pdfReportSuppressed += reportValue;
                    else
                        pdfReportObservations += reportValue;
                    break;

                case "RTF":
                    if (reportKey.Contains("ERR"))
                        rtfReportErrors += reportValue;
                    else if (reportKey.Contains("SUP"))
                        rtfReportSuppressed += reportValue;
                    else
                        rtfReportObservations += reportValue;
                    break;

                case "AID":
                    foreach (string strTemp in aidList)
                        if (strTemp == reportValue)
                            addAppId = false;
                    if (addAppId == true) aidList.Add(reportValue);
                    break;

                case "STG":
                    foreach (string strTemp1 in stgList)
                        if (strTemp1 == reportValue)
                            addAppId = false;
                    if (addAppId == true) stgList.Add(reportValue);
                    break;

                case "LOG":
                    reportLogText += reportValue;
                    break;

                case "XML":
                    FormMain.engineeringLog.AddResultsData(reportKey, reportValue);
                    break;

                default:
                    // For other keys, a fourth argument appends the value to any old one with the
                    // $$NL marker; without it the value replaces the old one. For example, "a"
                    // then "b" with append under key TST gives "a$$NLb". Keys starting with PAN
                    // also pass the value to the results as a card id.
                    if (reportItems.TryGetValue(reportKey, out oldItemValue))
                    {
                        reportItems.Remove(reportKey);
                        oldItemValue += "$$NL";
                    }
                    else
                        oldItemValue = string.Empty;

                    if (iNumofParams > 3 && oldItemValue.Length > 0)
                        reportItems.Add(reportKey, oldItemValue + reportValue);
                    else
                        reportItems.Add(reportKey, reportValue);
                    // Popular CPV results
                    if (reportKey.Substring(0, 3) == "PAN")
                        FormMain.engineeringLog.results.AddCardId(reportValue);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Replaces any existing value for the key.
        /// </summary>
        public static void SetReportData(string key, string info)
        {
            string oldItemValue;
            if (reportItems.TryGetValue(key, out oldItemValue))
                reportItems.Remove(key);
            reportItems.Add(key, info);
        }

        public static string GetReportDataItem(string key)
        {
            string info;
            if (reportItems.TryGetValue(key, out info))
                return info;

            return "";
        }

        /// <summary>
        /// Joins the new text to an existing value with the $$NL marker, which BuildReport turns
        /// into the output format's line break.
        /// </summary>
        public static void AppendReportData(string key, string info)
        {
            string oldItemValue;
            if (reportItems.TryGetValue(key, out oldItemValue))
            {
                reportItems.Remove(key);
                oldItemValue += "$$NL";
            }
            else
                oldItemValue = string.Empty;

            reportItems.Add(key, oldItemValue + info);

        }

        public static void BuildReport(TclInterpreter instance, string report, int htm)
        {
            BuildReport(instance, report, htm, null);
        }

        /// <summary>
        /// Fills a template line by line. Each "@@" followed by a three-letter code is replaced:
        /// ERR, SUP and OBS by the section text for the format, AID and STG by their lists, fixed
        /// codes by program, installation, user and date values, and any other code by the
        /// reportItems entry of that name. htm selects the format: 0 HTML, 1 RTF, 2 PDF-bound HTML
        /// and 3 XML. The XML report is built only when TXML names an existing template.
        /// </summary>
        public static void BuildReport(TclInterpreter instance, string report, int htm, string user)
        {
            int index;
            string strTemp, rawText;
            string templateFile, line, lineBreakTag;
            string data;
            StreamReader template;
            StreamWriter output;
            // Even format numbers break lines with <br>, odd ones with \par, and XML with a
            // newline.
            lineBreakTag = htm % 2 == 0 ? "<br>" : "\\par ";
            if (htm == 3)
                lineBreakTag = "\n";

            switch (htm)
            {
                // A named template missing on disk falls back to rp_temp.htm. PDF uses the same
                // fallback, and RTF uses report_template.rtf.
                case 0:
                    if (reportItems.TryGetValue("THTM", out strTemp))
                        htmTemplate = strTemp;
                    else
                        htmTemplate = string.Empty;

                    templateFile = FormMain.m_sHtmlPath + "\\" + htmTemplate;

                    if (!File.Exists(templateFile))
                        templateFile = FormMain.m_sHtmlPath + "\\rp_temp.htm";
                    break;
                case 1:
                    if (reportItems.TryGetValue("TRTF", out strTemp))
                        rtfTemplate = strTemp;
                    else
                        rtfTemplate = string.Empty;

                    templateFile = FormMain.m_sHtmlPath + "\\" + rtfTemplate;
                    if (!File.Exists(templateFile))
                        templateFile = FormMain.m_sHtmlPath + "\\report_template.rtf";
                    break;

                case 2:
                    if (reportItems.TryGetValue("TPDF", out strTemp))
                        pdfTemplate = strTemp;
                    else
                        pdfTemplate = string.Empty;

                    templateFile = FormMain.m_sHtmlPath + "\\" + pdfTemplate;
                    if (!File.Exists(templateFile))
                        templateFile = FormMain.m_sHtmlPath + "\\rp_temp.htm";
                    break;
                default:
                    if (reportItems.TryGetValue("TXML", out strTemp))
                        xmlTemplate = strTemp;
                    else
                    {
                        xmlTemplate = string.Empty;
                        return;
                    }

                    templateFile = FormMain.m_sHtmlPath + "\\" + xmlTemplate;
                    if (!File.Exists(templateFile))
                    {
                        FormMain.currentInstance.xmlTemplateDefined = false;
				        return;
                    }
                    else
                        FormMain.currentInstance.xmlTemplateDefined = true;

                    // An XKEY item supplies the key file only when XMLCheckSumProperties has not
                    // set one.
                    if (keyfile.Length == 0 && reportItems.TryGetValue("XKEY", out strTemp))
                            keyfile = strTemp;

                    xmlrep = new XmlReportGenerator(keyfile, xmlhashmode);
                    if (xmlChkSumRng == null)
                        xmlChkSumRng = "-all";

                    break;
            }

            template = File.OpenText(templateFile);
            output = File.CreateText(report);

            line = template.ReadLine();
            while (line != null)
            {
                // Text before the first marker is copied as it is. data then holds the rest of the
                // line starting at "@@", so the code is data[2..4] and plain text resumes at
                // data[5].
                index = line.IndexOf("@@");
                if (index < 0)
                    output.WriteLine(line);
                else
                {
                    /* Write the initial part of the line */
                    output.Write(line.Substring(0, index));

                    data = line.Substring(index);
                    rawText = data.Substring(2, 3);
                    while (rawText.Length > 0)
                    {
                        switch (rawText)
                        {
                            case "ERR":
                                switch (htm)
                                {
                                    case 0:
                                        if (htmReportErrors.Length > 0)
                                            output.WriteLine(htmReportErrors);
                                        // When the PDF error text is empty it takes the HTML text,
                                        // so building the HTML report first fills the PDF report.
                                        // Observations work the same way below; suppressed text
                                        // does not.
                                        if (pdfReportErrors.Length == 0)
                                            pdfReportErrors = htmReportErrors;
                                        break;
                                    case 1:
                                        // RTF sections have characters above 0x7F escaped before
                                        // they are written.
                                        if (rtfReportErrors.Length > 0)
                                            output.WriteLine(GetRtfUnicodeEscapedString(rtfReportErrors));
                                        break;
                                    case 2:
                                        if (pdfReportErrors.Length > 0)
                                            output.WriteLine(pdfReportErrors);
                                        break;
                                }
                                break;
                            case "SUP":
                                switch (htm)
                                {
                                    case 0:
                                        if (htmReportSuppressed.Length > 0)
                                            output.WriteLine(htmReportSuppressed);
                                        break;
                                    case 1:
                                        if (rtfReportSuppressed.Length > 0)
                                            output.WriteLine(GetRtfUnicodeEscapedString(rtfReportSuppressed));
                                        break;
                                    case 2:
                                        if (pdfReportSuppressed.Length > 0)
                                            output.WriteLine(pdfReportSuppressed);
                                        break;
                                }
                                break;
                            case "OBS":
                                switch (htm)
                                {
                                    case 0:
                                        if (htmReportObservations.Length > 0)
                                            output.WriteLine(htmReportObservations);
                                        if (pdfReportObservations.Length == 0)
                                            pdfReportObservations = htmReportObservations;
                                        break;
                                    case 1:
                                        if (rtfReportObservations.Length > 0)
                                            output.WriteLine(GetRtfUnicodeEscapedString(rtfReportObservations));
                                        break;
                                    case 2:
                                        if (pdfReportObservations.Length > 0)
                                            output.WriteLine(pdfReportObservations);
                                        break;
                                }
                                break;
                            case "AID":
                                // index2 counts down, so a break tag goes between items but not
                                // after the last one.
                                int index2 = aidList.Count;
                                if (htm == 3)
                                {
                                    xmlrep.writeList(line, aidList, output);
                                    break;
                                }

                                foreach (string aidItem in aidList)
                                {

                                    output.Write(aidItem);
                                    if (--index2 > 0)
                                        output.Write(lineBreakTag);
                                }
                                break;

                            case "LOG":
                                FormatReportLog(output, htm);
                                break;
                            case "CPT":
                                output.Write(FormMain.productName);
                                break;
                            case "SER":
                                output.Write(FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0"));
                                break;
                            case "LOC":
                                output.Write(FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Stolen"));
                                break;

                            case "VER":
                                output.Write(FormMain.swVersion);
                                break;
                            case "SCR": //Script version numbers
                                // SCR codes carry a profile name up to '!', so "@@SCREMV!" writes
                                // the EMV script version. data is then shifted by the name length
                                // plus one, so the usual step past five characters lands just
                                // after the '!'.
                                index2 = data.IndexOf("!");
                                strTemp = data.Substring(5, index2 - 5);
                                output.Write(FormMain.currentInstance.scriptVersions.GetVersion(strTemp));
                                data = data.Substring(strTemp.Length + 1);
                                break;

							case "USR":
                                if (user != null)
                                    output.Write(user);
                                else
                                    output.Write(FormMain.userlogin.GetCurrentUser());
                            	break;
                            case "STG":
                                index2 = stgList.Count;
                                if (htm == 3)
                                {
                                    xmlrep.writeList(line, stgList, output);
                                    break;
                                }

                                foreach (string stgItem in stgList)
                                {
                                    output.Write(stgItem);
                                    if (--index2 > 0)
                                        output.Write(lineBreakTag);
                                }
                                break;
                            case "ENG":
                                if (htm == 3)
                                    xmlrep.insertLog(output);
                                break;
                            default:
                                // A reportItems entry with the same three letters wins over the
                                // built-in DAT and PAN defaults. Unknown codes are written as
                                // their three letters.
                                if (reportItems.TryGetValue(rawText, out strTemp))
                                    output.Write(FormatText(strTemp.Replace("$$NL", lineBreakTag), htm));
                                else
                                switch (rawText)
                                {
                                    case "DAT":
                                        DateTime dToday = DateTime.Now;
                                        output.Write(dToday.ToShortDateString() + " " + dToday.ToShortTimeString());
                                        break;
                                    case "PAN":
                                        output.Write("Unknown");
                                        break;
                                    default:
                                        output.Write(rawText);
                                        break;
                                }
                                break;
                        }

                        // Looks for the next marker after the current five-character code and
                        // copies the text in between as it is. After the last code, the rest of
                        // the line is written with a line break.
                        index = data.IndexOf("@@", 5);

                        if (index >= 0)
                        {
                            output.Write(data.Substring(5, index - 5));
                            data = data.Substring(index);
                            rawText = data.Substring(2, 3);
                        }
                        else
                        {
                            data = data.Substring(5);
                            rawText = string.Empty;
                        }
                    }

                    output.WriteLine(data);
                }
                line = template.ReadLine();
            }
            output.Close();
            template.Close();

            if (htm == 0) // Only the HTML report the report tab shows
                reportFinder = new HTML_Search(report);
            // The XML report gets its checksum only when GenerateReport is set to 1, using the
            // node, range and key from XMLCheckSumProperties.
            if (htm == 3 /*xml*/ && FormMain.mGenSetAccess.GetConfigInt("XmlReport", "GenerateReport", 0) == 1)
                xmlrep.insertChecksum(report, xmlChkSumNode, xmlChkSumRng);

            DumpToAnotherLocation(report, htm);
        }

        /// <summary>
        /// Offers a save dialog for each registered export type that matches the format just built:
        /// XML for 3, RTF for 1 and PDF for 2. HTML builds are never offered.
        /// </summary>
        private static void DumpToAnotherLocation(string srcpath, int type)
        {
            char[] delimiter = { '|' };
            string[] types = reportExportType.Split(delimiter);
            foreach (string typ in types)
            {
                switch (typ)
                {
                    case "XML":
                    {
                        if (type != 3) continue;
                        showDialogue(srcpath, "xml");
                        break;
                    }
                    case "RTF":
                    {
                        if(type != 1) continue;
                        showDialogue(srcpath, "rtf");
                        break;
                    }
                    case "PDF":
                    {
                        if (type != 2) continue;
                        showDialogue(srcpath, "pdf");
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Uses the folder from SetUserExportPrompt, or Reports under the application path, and
        /// creates it when it is missing.
        /// </summary>
        private static void showDialogue(string srcpath, string exten)
        {
            string path = reportexportpath;
            if (path.Length == 0)
                path = FormMain.m_sAppPath + "\\Reports";

            //  create the folder if it does not exist
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            DateTime dt = System.DateTime.Now;
            // The suggested name is RES_ plus a timestamp; hh in the format is a 12-hour hour.
            string resultFile = "RES_" + dt.ToString("yyyyMMddhhmmss") + "." + exten;

            var saveReport = new System.Windows.Forms.SaveFileDialog();
            saveReport.CheckPathExists = true;
            saveReport.OverwritePrompt = true;
            saveReport.FileName = resultFile;
            saveReport.Filter = exten + "(*." + exten + ")|";
            saveReport.InitialDirectory = path;

            if (saveReport.ShowDialog() == DialogResult.OK)
            {
                string filename = saveReport.FileName;
                // PDF exports are rendered from testreport_pdf.htm when that file exists;
                // otherwise the built report is copied as it is.
                if (exten == "pdf")
                {
                    if (System.IO.File.Exists(FormMain.m_sHtmlPath + "\\testreport_pdf.htm"))
                    {
                        PDFProcessor.CreatePDFReport(FormMain.m_sHtmlPath + "\\testreport_pdf.htm", saveReport.FileName);
                        return;
                    }
                }
                System.IO.File.Copy(srcpath, filename, true);
            }
        }

        static string GetRtfUnicodeEscapedString(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in s)
            {
                if (c <= 0x7f)
                    sb.Append(c);
                else
                    sb.Append("\\u" + Convert.ToUInt32(c) + "?");
            }
            return sb.ToString();
        }

        /// <summary>
        /// For HTML and PDF, the colour markers {R}, {G}, {M} and {B} become spans, and links are
        /// removed or, for PDF, tree: links become in-page anchors. For RTF, links are removed and
        /// the markers, bold, underline and tab become control words, with the colours mapped to
        /// \cf2, \cf1, \cf3 and \cf0.
        /// </summary>
        private static string FormatText(string rawText, int htm)
        {
            string processedText;

            if (htm != 1)
            {
                processedText = rawText.Replace("{R}", "<span class=\"r\">");
                processedText = processedText.Replace("{G}", "<span class=\"g\">");
                processedText = processedText.Replace("{M}", "<span class=\"m\">");
                processedText = processedText.Replace("{B}", "</span>");
                if (FormMain.banHyperlinks)
                    processedText = FormMain.RemoveHyperlinks(processedText);
                else if (htm == 2 && processedText.Contains("href=\"tree:"))
                    processedText = processedText.Replace("href=\"tree:", "href=\"#");
            }
            else
            {
                processedText = FormMain.RemoveHyperlinks(rawText);
			    processedText = processedText.Replace("<b>", "\\b ");
                processedText = processedText.Replace("</b>", "\\b0 ");
                processedText = processedText.Replace("<u>", "\\ul ");
                processedText = processedText.Replace("</u>", "\\ulnone ");
                processedText = processedText.Replace("{R}", "\\cf2 ");
                processedText = processedText.Replace("{G}", "\\cf1 ");
                processedText = processedText.Replace("{M}", "\\cf3 ");
                processedText = processedText.Replace("{B}", "\\cf0 ");
                processedText = processedText.Replace("\t", "\\tab ");
            }
            return processedText;
        }

        /// <summary>
        /// Write out Reportlog adding CR
        /// </summary>
        private static void FormatReportLog(StreamWriter op, int htm)
        {
            // Writes the log text one line per newline, each line formatted and followed by the
            // format's break tag. A trailing newline adds no empty line, since the loop stops at
            // the end of the text.
            int ip = 0;
            int ep = 0;
            string lineBreakTag = htm % 2 == 0 ? "<br>" : "\\par ";
            if (htm == 3)
                lineBreakTag = "\n";

            while (ip < reportLogText.Length)
            {
                ep = reportLogText.IndexOf('\n', ip);
                if (ep < 0)
                    ep = reportLogText.Length;
                op.WriteLine(FormatText(reportLogText.Substring(ip, ep - ip), htm));
                op.Write(lineBreakTag);
                ip = ep + 1;
            }
        }

        /// <summary>
        /// Serialises the report state as XML text with CDATA sections, which ReloadReportData
        /// reads back. Tree handles in the log text are replaced by BR numbers from the handles
        /// map, so handle 657432 mapped to 7 becomes BR007. PDF text and the STG list are not
        /// written.
        /// </summary>
        public static void SaveReportData(Dictionary<IntPtr, int> handles, StreamWriter op)
        {
            op.Write("<report");
            // A template name is written only when it is longer than four characters.
            if (htmTemplate != null && htmTemplate.Length > 4)
                op.Write(" htm=\"" + htmTemplate + "\"");
            if (rtfTemplate != null && rtfTemplate.Length > 4)
                op.Write(" rtf=\"" + rtfTemplate + "\"");

            op.WriteLine(">\n<ERR>\n  <HTM>" );
            op.WriteLine("  <![CDATA[" + htmReportErrors + "]]>\n  </HTM>\n  <RTF>" );
            op.WriteLine("  <![CDATA[" + rtfReportErrors + "]]>\n  </RTF>\n</ERR>\n<SUP>\n  <HTM>" );
            op.WriteLine("  <![CDATA[" + htmReportSuppressed + "]]>\n  </HTM>\n  <RTF>" );
            op.WriteLine("  <![CDATA[" + rtfReportSuppressed + "]]>\n  </RTF>\n</SUP>\n<OBS>\n  <HTM>" );
            op.WriteLine("  <![CDATA[" + htmReportObservations + "]]>\n  </HTM>\n  <RTF>" );
            op.WriteLine("  <![CDATA[" + rtfReportObservations + "]]>\n  </RTF>\n</OBS>" );
            op.Write("<AID>");
            int index = aidList.Count;
            foreach (string strTemp in aidList)
            {
                op.Write(strTemp);
                if (--index > 0)
                    op.Write("|");
            }
            op.WriteLine("</AID>");
            string buff = reportLogText;
            string strHandle;
            foreach (KeyValuePair<IntPtr, int> reportItem in handles)
            {
                strHandle = reportItem.Key.ToString();
                if (buff.Contains(strHandle))
                    buff = buff.Replace(strHandle, "BR" + reportItem.Value.ToString("D03"));
            }

            op.WriteLine("<LOG><![CDATA[");
            op.Write(buff);

            op.WriteLine("]]></LOG>");

            foreach (KeyValuePair<string, string> reportItem in reportItems)
                op.WriteLine("<item key=\"" + reportItem.Key + "\"><![CDATA[" + reportItem.Value + "]]></item>");

            op.WriteLine("</report>");
        }

        /// <summary>
        /// Restores the state SaveReportData wrote. BR numbers are mapped back to the current tree
        /// handles and spec links in the HTML text are remapped. reportItems is replaced completely
        /// by the saved items.
        /// </summary>
        public static void ReloadReportData(Dictionary<int, IntPtr> handles, System.Xml.XmlNode reader)
        {
            string strKey;
            XmlNode node;

            XmlNode subNode = reader.SelectSingleNode("ERR");
            if (subNode != null)
            {
                node = subNode.SelectSingleNode("HTM");
                if (node != null)
                    htmReportErrors = AddOldHyperlinks(node.InnerText);

                node = subNode.SelectSingleNode("RTF");
                if (node != null)
                    rtfReportErrors = node.InnerText;
            }

            subNode = reader.SelectSingleNode("SUP");
            if (subNode != null)
            {
                node = subNode.SelectSingleNode("HTM");
                if (node != null)
                    htmReportSuppressed = AddOldHyperlinks(node.InnerText);
                node = subNode.SelectSingleNode("RTF");
                if (node != null)
                    rtfReportSuppressed = node.InnerText;
            }

            subNode = reader.SelectSingleNode("OBS");
            if (subNode != null)
            {
                node = subNode.SelectSingleNode("HTM");
                if (node != null)
                    htmReportObservations = AddOldHyperlinks(node.InnerText);
                node = subNode.SelectSingleNode("RTF");
                if (node != null)
                    rtfReportObservations = node.InnerText;
            }
            aidList.Clear();
            subNode = reader.SelectSingleNode("AID");
            if (subNode != null)
            {
                // An empty AID element still adds one empty entry, because Split returns one
                // element.
                foreach(string aid in subNode.InnerText.Split('|'))
                    aidList.Add(aid);
            }
            subNode = reader.SelectSingleNode("LOG");
            if (subNode != null)
            {
                string buff = subNode.InnerText;
                string origHandle;
                foreach (KeyValuePair<int, IntPtr> reportItem in handles)
                {
                    origHandle = "BR" + reportItem.Key.ToString("D03");
                    if (buff.Contains(origHandle))
                        buff = buff.Replace(origHandle, reportItem.Value.ToString());

                }
                reportLogText = buff;
            }

            reportItems.Clear();

            XmlNodeList itemNodes = reader.SelectNodes("item");
            foreach (XmlNode itemNode in itemNodes)
            {
                XmlNode keyNode = itemNode.Attributes.GetNamedItem("key");
                if (keyNode != null)
                {
                    strKey = keyNode.InnerText;
                    reportItems.Add(strKey, itemNode.InnerText);
                }
            }
        }
        /***************************************
         * Function to replace old spec ids in the Hyperlinks of a string.
         * Finds the string 'spec:' in the input string and looks for '#' or '>' to find the end
         * of the id, which is replaced by the mapped id from SpecMapping.txt if there is one.
         * It then goes round the loop again to search some more and returns the updated string.
         *************************************/
        static string AddOldHyperlinks(string src)
        {
            // SpecMapping.txt lines are "old,new", and the file is read on every call. For
            // example, the line "S1,S9" turns spec:S1#x into spec:S9#x. An id ends at the first
            // following '#', or at '>' when there is no '#'.
            string dest = src;
            string file = FormMain.m_sSpecPath + "\\SpecMapping.txt";
            string[] fileci;
            fileci = System.IO.File.ReadAllLines(file);
            int start = dest.IndexOf("spec:");
            int end = 0;
            if (start > -1)
            {
                end = dest.Substring(start + 5).IndexOf("#");
                if (end == -1)
                    end = dest.Substring(start + 5).IndexOf('>');
            }

            while (start > -1)
            {
                string curId = dest.Substring(start + 5, end);
                string newId = curId;
                for(int i = 0; i < fileci.Length; i++)
                {
                    if (fileci[i].Split(',')[0] == curId)
                    {
                        newId = fileci[i].Split(',')[1];
                        break;
                    }
                }
                dest = dest.Remove(start + 5, end);
                dest = dest.Insert(start + 5, newId);
                // The search continues after the inserted id, so a replacement containing spec: is
                // not processed again.
                start = start + 5 + newId.Length;
                int next = dest.Substring(start).IndexOf("spec:");
                if (next > -1)
                {
                    start = start + next;
                    end = dest.Substring(start + 5).IndexOf("#");
                    if (end == -1)
                        end = dest.Substring(start + 5).IndexOf('>');
                }
                else
                {
                    start = -1;
                }
            }
            return dest;
        }


        /// <summary>
        /// Does nothing for users without VIEW_ENGINEERS. Options come as name and value pairs. An
        /// unknown name does not consume the next word, which is then read as a name.
        /// </summary>
        private static int ShowDataPage(int iNumofParams, IntPtr[] objv)
        {
            if (!FormMain.userlogin.Allowed(FormMain.UserPermissions.VIEW_ENGINEERS))
                return 0;

            string title = string.Empty;
            string filename = string.Empty;
            string bookmark = string.Empty;
            string menu = string.Empty;
            string script = string.Empty;
            string filter = string.Empty;

            // parse command data
            int index = 1;
            while (index < iNumofParams)
            {
                string command = tcl.GetParam(objv[index++]);
                if (index < iNumofParams)
                    switch (command)
                    {
                        case "-file":
                            filename = tcl.GetParam(objv[index++]);
                            break;
                        case "-title":
                            title = tcl.GetParam(objv[index++]);
                            break;
                        case "-bookmark":
                            bookmark = tcl.GetParam(objv[index++]);
                            break;
                        case "-menu":
                            menu = tcl.GetParam(objv[index++]);
                            break;
                        case "-script":
                            script = tcl.GetParam(objv[index++]);
                            break;
                        case "-filter":
                            filter = tcl.GetParam(objv[index++]);
                            break;
                    }
            }

            FormMain.currentInstance.ShowExtraTab(title, filename, bookmark);
            // An export menu is added only when its text is longer than three characters.
            if (menu.Length > 3)
                FormMain.currentInstance.AddExportMenu(menu, script, filter);

            return 0;
        }

        /// <summary>
        /// Splits reader data on '@' into four tracks, so "A@B" gives A, B and two empty tracks,
        /// and fields past the fourth are dropped. The tracks are logged and stored in magtrack(1)
        /// to magtrack(4), and trackdata is set to 1.
        /// </summary>
        public static void UpdateMagTracks(string data)
        {
            string first_data = "";
            string second_data = "";
            string third_data = "";
            string fourth_data = "";

            int atchr = data.IndexOf('@', 0);

            if (atchr >= 0)
            {
                first_data = data.Substring(0, atchr);
                data = data.Remove(0, atchr + 1);
            }
            else
            {
                first_data = data;
                data = "";
            }

            atchr = data.IndexOf('@', 0);

            if (atchr >= 0)
            {
                second_data = data.Substring(0, atchr);
                data = data.Remove(0, atchr + 1);
            }
            else
            {
                second_data = data;
                data = "";
            }

            atchr = data.IndexOf('@', 0);

            if (atchr >= 0)
            {
                third_data = data.Substring(0, atchr);
                data = data.Remove(0, atchr + 1);
            }
            else
            {
                third_data = data;
                data = "";
            }

            atchr = data.IndexOf('@', 0);

            if (atchr >= 0)
            {
                fourth_data = data.Substring(0, atchr);
                data = data.Remove(0, atchr + 1);
            }
            else
            {
                fourth_data = data;
                data = "";
            }
            FormMain.engineeringLog.RecordMag(first_data, second_data, third_data, fourth_data);
            FormMain.tcl.SetVar("magtrack(1)", first_data);
            FormMain.tcl.SetVar("magtrack(2)", second_data);
            FormMain.tcl.SetVar("magtrack(3)", third_data);
            FormMain.tcl.SetVar("magtrack(4)", fourth_data);
            FormMain.tcl.SetVar("trackdata", "1");
        }

        /// <summary>
        /// Handler for reader. The subcommand's index in readerScriptCommands picks the case, so
        /// the array order must match the case numbers. pps has no case, and an unknown name gives
        /// the array length; both reach the error.
        /// </summary>
        private static int CardReader(int iNumofParams, IntPtr[] objv)
        {
            
            int i;

            if (iNumofParams < 2)
				return ReturnError(lowargs);
		
            string subCommand = tcl.GetParam(objv[1]);
            for (i = 0; i < readerScriptCommands.Length; i++)
            {
                if (subCommand == readerScriptCommands[i])
                    break;
            }

            string optionValue;
            bool goButton;
            int caps;

            switch (i)
            {
                case 0:		// check status
		    		// In simulation mode the answer comes from simCardPresent, which
		    		// StartSimulation sets and eject clears.
		    		if (simMode)
		    		{
				    	tcl.SetTclResult(simCardPresent?"1":"0");
				    	break;
		    		}
			    	
                    if ((FormMain.currentReader.PollForCard() & CCardReader.ReaderStatus.RS_CardPresent) == 0)
                        tcl.SetTclResult("0");
                    else
                        tcl.SetTclResult("1");
                    break;
                
                case 1:		// accept
		    		if (simMode) break;
		    		
                    FormMain.currentReader.SpecialCommand("Accept");
                    break;
                
                case 2:		// return
		    		if (simMode) break;
		    		
                    FormMain.currentReader.SpecialCommand("Return");
                    break;
                
                case 3:		// eject
                    if (!simMode)
                        FormMain.currentReader.Eject();

		    		// Eject clears simulated presence even outside simulation mode.
		    		simCardPresent = false;
                    break;
                
                case 4:		// magread
		    		if (simMode) break;
			    	
                    optionValue = FormMain.currentReader.GetMagStripeData();
                    UpdateMagTracks(optionValue);
                    break;
                
				// Returns the ATR from activation; in simulation mode this is the recorded cold
				// ATR.
				case 5:		// Activate
					if (!simMode)
						tcl.SetTclResult(FormMain.currentReader.ActivateCard());
					else
						tcl.SetTclResult(GetSimATR(false));
					
					break;
                
                case 6:		// DeActivate
		    		if (simMode) break;
			    	
			    	FormMain.currentReader.DeactivateCard();
					break;
				// On a real reader a warm reset calls the same ActivateCard as activate. Only
				// simulation returns the recorded warm ATR instead.
				case 7:		// Warm Reset
		    		if (!simMode)
						tcl.SetTclResult(FormMain.currentReader.ActivateCard());
					else
						tcl.SetTclResult(GetSimATR(true));
					
					break;
                
                case 8:		// LED control
		    		if (simMode) break;
			    	
			    	// The LED arguments are joined after "L" with spaces, so "led 1 on" sends "L 1
			    	// on".
			    	optionValue = "L";
                    for (i = 2; i < iNumofParams; i++)
			    		optionValue = optionValue + " " + tcl.GetParam(objv[i]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                case 9:		// Set Tracks for writing
		    		if (simMode) break;
			    	
			    	// Track 1 is appended directly after "M T" with no space, and track 2 after a
			    	// space.
			    	optionValue = "M T";
                    if (iNumofParams > 2)
                        // Track 1
                        optionValue = optionValue + tcl.GetParam(objv[2]);
		    		
			    	if (iNumofParams > 3)
				    	// Add Track 2
					    optionValue = optionValue + " " + tcl.GetParam(objv[3]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                case 10:	// Write Mag Stripe Data
                    FormMain.currentReader.SpecialCommand("M W");
                    break;

                // Accepted, but they do nothing.
                case 11:	// coercivity
                case 12:	// writeResult
                    break;
                
                case 14:	// Capabilities
                    if (iNumofParams > 2)
                    {
                        optionValue = tcl.GetParam(objv[2]);
                        tcl.SetTclResult(FormMain.currentReader.IsCapable(optionValue)?"1":"0");
                    }
                    else
                    {
                        // With the go-button setting on, the three lowest capability bits are
                        // masked out, so caps 0x0F is reported as 8.
                        goButton = (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "UseGoButton", 0) != 0);
                        caps = (int)FormMain.currentReader.GetReaderCaps();
		    		
                        int changedCaps = caps & ~7;  // masks out the setting capabilites bits
                        if (goButton)
                            tcl.SetTclResult(changedCaps).ToString();
                        else
                            tcl.SetTclResult(caps).ToString();
                    }
                    break;
                
                case 15:	// Put a voltage on the coupler
		    		if (simMode) break;
			    	
			    	optionValue = "V " + tcl.GetParam(objv[2]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                case 16:	// Switch to contactless
		    		if (simMode) break;
			    	
			    	optionValue = "C " + tcl.GetParam(objv[2]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                case 17:	// Run the command set in Synergy readers
		    		if (simMode) break;
			    	
			    	optionValue = "Z " + tcl.GetParam(objv[2]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                case 18:	// Run the command set in Strix readers
		    		if (simMode) break;
			    	
			    	optionValue = "E " + tcl.GetParam(objv[2]);
                    FormMain.currentReader.SpecialCommand(optionValue);
                    break;
                
                // Swaps between the first two reader sets and updates the images and current flags
                // on both.
                case 19:	// Switch to the next reader
                    FormMain.currentReader.Eject();
                    simCardPresent = false;
                    FormMain.currentReader.SetCurrent(false);

                    FormMain.currentInstance.SetCardReaderImage(3);
                    if (FormMain.currentReader == FormMain.readerSets[0])
                        FormMain.currentReader = FormMain.readerSets[1];
                    else
                        FormMain.currentReader = FormMain.readerSets[0];

                    FormMain.currentReader.SetImageList();
                    FormMain.currentInstance.SetCardReaderImage(1);
                    FormMain.currentReader.SetCurrent(true);
                    break;
                
                default:
                    return ReturnError(badreader);
           }
           return 0;
        }

        /**
         * This set of commands are delegated by mifare to the appropriate command set - maybe need to guard against protocol mismatches
         * Let's see how the transparent session settings translate first.
         **/

        private static int APDU(int iNumofParams, IntPtr[] objv)
		{
            // Builds an APDU in a 512-byte buffer. Bytes 0 to 3 are CLA, INS, P1 and P2, byte 4 is
            // the length and data starts at 5. i ends as the number of bytes to send. The
            // subcommand is matched against cardScriptCommands ignoring case, and the finished
            // bytes go to the reader or, in simulation mode, to GetSimAPDU.
            byte[] commandData = new byte[512];

            if (iNumofParams < 2)
                return ReturnError(lowargs);
		
            byte[] apduData;
            string subCommand = tcl.GetParam(objv[1]);
            string optionValue;

            // Select the option handler to use
            int scriptSubCommand;
            for (scriptSubCommand = 0; scriptSubCommand < cardScriptCommands.Length; scriptSubCommand++)
            {
                if (subCommand.Equals(cardScriptCommands[scriptSubCommand], System.StringComparison.CurrentCultureIgnoreCase))
                    break;
            }

            // P1, P2 and the length byte start at zero for every command.
            commandData[2] = 0;
            commandData[3] = 0;
            commandData[4] = 0;
            int len;
            int i = 5;
            bool last;
            switch (scriptSubCommand)
            {
                // For the three block commands, a second argument above 1 switches CLA from 0x8C
                // to 0x84, and optional data may follow. For example, AppBlock 2 with 8 data bytes
                // sends 84 1E 00 00 08 followed by the 8 bytes.
                case 0:	// Application Block
                    commandData[0] = 0x8C;
                    commandData[1] = 0x1E;
                    if (iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        if (scriptSubCommand > 1)
                            commandData[0] = 0x84;

                        if (iNumofParams > 3)
                        {
                            apduData = tcl.GetByteParam(objv[3]);
                            for (len = 0; len < apduData.Length; len++)
                                commandData[len + 5] = apduData[len];
                            commandData[4] = (byte)apduData.Length;
                            i = apduData.Length + 5;
                        }
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 1: // Application Unblock
                    commandData[0] = 0x8C;
                    commandData[1] = 0x18;
                    if (iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        if (scriptSubCommand > 1)
                            commandData[0] = 0x84;

                        if (iNumofParams > 3)
                        {
                            apduData = tcl.GetByteParam(objv[3]);
                            for (len = 0; len < apduData.Length; len++)
                                commandData[len + 5] = apduData[len];
                            commandData[4] = (byte)apduData.Length;
                            i = apduData.Length + 5;
                        }
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 2: // Card Block
                    commandData[0] = 0x8C;
                    commandData[1] = 0x16;
                    if (iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        if (scriptSubCommand > 1)
                            commandData[0] = 0x84;

                        if (iNumofParams > 3)
                        {
                            apduData = tcl.GetByteParam(objv[3]);
                            for (len = 0; len < apduData.Length; len++)
                                commandData[len + 5] = apduData[len];
                            commandData[4] = (byte)apduData.Length;
                            i = apduData.Length + 5;
                        }
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 3: // External Authenticate
                    commandData[0] = 0x00;
                    commandData[1] = 0x82;
                    if (iNumofParams > 2)
		    		{
                        apduData = tcl.GetByteParam(objv[2]);
                        for (len = 0; len < apduData.Length; len++)
                            commandData[len + 5] = apduData[len];
                        commandData[4] = (byte)apduData.Length;
                        i = apduData.Length + 5;
		    		}
		    		else
			    		return ReturnError(lowargs);
                    break;
                
                case 4: // Generate AC
                    commandData[0] = 0x80;
                    commandData[1] = 0xAE;
                    if (iNumofParams > 3)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        // Reference control: 1 gives P1 0x00, 2 gives 0x80 and anything else 0x40.
                        switch (scriptSubCommand)
                        {
                            case 1:
                                commandData[2] = (byte)0x00;
                                break;
                            case 2:
                                commandData[2] = (byte)0x80;
                                break;
                            default:
                                commandData[2] = (byte)0x40;
                                break;
                        }

                        apduData = tcl.GetByteParam(objv[3]);
                        for (len = 0; len < apduData.Length; len++)
                            commandData[len + 5] = apduData[len];
                        // A zero Le byte follows the data. The five header bytes are saved in
                        // lastGenac.
                        commandData[len + 5] = (byte)0;
                        commandData[4] = (byte)apduData.Length;
                        i = apduData.Length + 6;
                        tcl.SetVar("lastGenac", Utilities.MakeHexString(commandData, 5, false));
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 5: // Get Challenge
                    commandData[0] = 0x00;
                    commandData[1] = 0x84;
                    if (iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        // The argument is the expected response length placed in byte 4; no data
                        // is sent.
                        commandData[4] = (byte)scriptSubCommand;
                    }
                    i = 5;
                    break;
                
                case 6: //  get data
                    commandData[0] = 0x80;
                    commandData[1] = 0xCA;
                    if (iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        // The tag splits into P1 and P2, so "0x9F36" gives 9F and 36.
                        commandData[2] = (byte)((scriptSubCommand >> 8) & 0xff);
                        commandData[3] = (byte)(scriptSubCommand & 0xff);
                        i = 5;
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 7: // GPO
                    commandData[0] = 0x80;
                    commandData[1] = 0xA8;
                    // The data is wrapped in tag 83 with its length. From 128 bytes the 0x81 long
                    // form is used, so Lc grows by 3 instead of 2. For example, 4 bytes give 80 A8
                    // 00 00 06 83 04, the data and 00.
                    commandData[5] = 0x83;
                    if (iNumofParams > 2)
                    {
                        apduData = tcl.GetByteParam(objv[2]);

                        // P3 - the length of the complete command *Short Format*
                        // P1 - The bytecount of the PDOL list
                        // P2 - The command 0x80 or 0x83
                        // And for 0x83 the TLV pair Tag 83 and Length
                        // Then in either case the values.
                        if (apduData.Length < 128)
                        {
                            for (len = 0; len < apduData.Length; len++)
                                commandData[len + 7] = apduData[len];

                            commandData[len + 7] = 0x00;
                            commandData[6] = (byte)apduData.Length;
                            commandData[4] = (byte)(apduData.Length + 2);
                            i = apduData.Length + 8;
                        }
                        else
                        {
                            for (len = 0; len < apduData.Length; len++)
                                commandData[len + 8] = apduData[len];

                            commandData[len + 8] = 0x00;
                            commandData[6] = 0x81;
                            commandData[7] = (byte)apduData.Length;
                            commandData[4] = (byte)(apduData.Length + 3);
                            i = apduData.Length + 9;
                        }
                    }
                    else
                    {
                        // Without data, an empty 83 00 template is sent with Lc 2 and Le 00.
                        commandData[4] = 0x02;
                        commandData[6] = commandData[7] = 0x00;
                       i = 8;
                    }
                    break;
                
                case 8: // Internal Authenticate
                    commandData[0] = 0x00;
                    commandData[1] = 0x88;
                    if (iNumofParams > 2)
                    {
                        apduData = tcl.GetByteParam(objv[2]);
                        for (len = 0; len < apduData.Length; len++)
                            commandData[len + 5] = apduData[len];
                        commandData[4] = (byte)apduData.Length;
                        // A zero Le byte follows the challenge data.
                        commandData[len + 5] = 0;
                        i = apduData.Length + 6;
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                // CLA switches as for the block commands. P2 comes from the next argument, and
                // optional data follows it.
                case 9: // Pin unblock command
                    commandData[0]= 0x8C;
                    commandData[1]= 0x24;
                    i = 5;
                    if(iNumofParams > 2)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
			            if (scriptSubCommand > 1)
				            commandData[0] = 0x84;
			
                        if (iNumofParams > 3)
                        {
                            scriptSubCommand = String2Int(tcl.GetParam(objv[3]), false);
                            commandData[3] = (byte)scriptSubCommand;

                            if (iNumofParams > 4)
                            {
                                apduData = tcl.GetByteParam(objv[4]);
                                for (len = 0; len < apduData.Length; len++)
                                    commandData[len + 5] = apduData[len];
                                commandData[4] = (byte) apduData.Length;
                                i = apduData.Length + 5;
                            }
                        }
                    }
                    break;
                
                case 10: // Read Record
                    commandData[0] = 0x00; 
                    commandData[1] = 0xB2;
                    if (iNumofParams > 3)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        // P2 carries the short file identifier shifted left three bits, plus 0x04,
                        // so file 1 gives 0x0C. P1 is the record number.
                        commandData[3] = (byte)(scriptSubCommand << 3 | 0x04);
                        scriptSubCommand = String2Int(tcl.GetParam(objv[3]), false);
                        commandData[2] = (byte)scriptSubCommand;
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 11: // select
                    commandData[0] = 0x00;
                    commandData[1] = 0xA4;
                    if (iNumofParams > 2)
                    {
                        apduData = tcl.GetByteParam(objv[2]);
                        for (len = 0; len < apduData.Length; len++)
                            commandData[len + 5] = apduData[len];
                        
                        if (iNumofParams > 3)
                        {
                            optionValue = tcl.GetParam(objv[3]);
                            last = optionValue == "next";
                        }
                        else
                            last = false;
                        
                        // P1 is 0x04, and P2 is 0x02 when the extra argument is "next". A zero Le
                        // is appended and the header is saved in selectAPDU.
                        commandData[2] = 0x04;
                        commandData[3] = (byte)(last ? 0x02 : 0x00);
                        commandData[4] = (byte)apduData.Length;
                        i = apduData.Length + 5;
                        commandData[i++] = 0;
                        tcl.SetVar("selectAPDU", Utilities.MakeHexString(commandData, 5, false));
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 12: // verify
                    commandData[0] = 0x00;
                    commandData[1] = 0x20;
                    if (iNumofParams > 3)
                    {
                        scriptSubCommand = String2Int(tcl.GetParam(objv[2]), false);
                        commandData[3] = (byte)scriptSubCommand;
                        apduData = tcl.GetByteParam(objv[3]);
                        for (len = 0; len < apduData.Length; len++)
                            commandData[len + 5] = apduData[len];
                        commandData[4] = (byte)apduData.Length;
                        i = apduData.Length+5;
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                case 13: // Raw command
                    if (iNumofParams > 2)
                    {
                        // The raw bytes replace the buffer completely and are sent as supplied.
                        commandData = tcl.GetByteParam(objv[2]);
                        i = commandData.Length;
                    }
                    else
                        return ReturnError(lowargs);
                    break;
                
                default:
                    return ReturnError(badcard);
            }

            // ByteRange takes inclusive indexes, so 0 to i-1 sends exactly i bytes.
            if (!simMode)
                tcl.SetTclResult(FormMain.currentReader.APDU(Utilities.ByteRange(commandData, 0, i-1)));
            else	
                tcl.SetTclResult(GetSimAPDU(Utilities.ByteRange(commandData, 0, i-1)));
            
                return 0;
		}

        /// <summary>
        /// Function allows the array container for variables storing TLV data to be modified.
        /// defaults to tagarray but a new variable name can be supplied.
        /// Returns the previous variable name in case the request was made from a library and the previous variable needs to be restored.
        /// </summary>
        private static int SetTagArray(int iNumofParams, IntPtr[] objv)
        {
            // The previous name becomes the result before it changes. An empty or missing name
            // resets the array to tagarray.
            tcl.SetTclResult(tagarray);
            if (iNumofParams < 2)
                tagarray = "tagarray";
            else
            {
                tagarray = tcl.GetParam(objv[1]);
                if (tagarray.Length == 0)
                    tagarray = "tagarray";
            }

            return 0;
        }

        /// <summary>
        /// A simplified tag decoder that creates, or updates, simple variable names linked to the tag
        /// If there is an error of a fundamental nature the function errors in a graceful manner
        /// Multiple constructed tags with the same id are not presently supported. Only the last one will survive.
        /// </summary>
        /// <param name="iNumofParams">The number of parameters supplied</param>
        /// <param name="objv">A pointer to the array of Tcl objects supplied</param>
        private static int DecodeTLV(int iNumofParams, IntPtr[] objv)
        {
            // Returns a flat list of tag and nesting-level pairs. Extra R entries mark tags whose
            // variable already held data, and L entries mark length errors. Each value is stored
            // in the tag array. noheader decodes the input as a stream; otherwise the outer tag is
            // decoded first and its value streamed. ShowPadding adds 00 or FF when such padding
            // was seen, and non-zero longLenTag values are collected into longLenTags.
            byte[] inArray;
            bool b = false;
            bool c = false;
            bool skipHeader = false;
            bool relaxedTagged = false;

            Utilities.tlvObject data;
            Utilities.tlvObject[] valuelist;
            data = new Utilities.tlvObject();

            int i;
            string lengthTags = "";
            
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            inArray = tcl.GetByteParam(objv[1]);

            int totallen = inArray.Length;

            // Input under three bytes gives an empty result.
            if (totallen < 3)
            {
                tcl.SetTclResult(string.Empty);
                return 0;
            }

            i = 2;
            while (i < iNumofParams)
            {
                string optionValue = tcl.GetParam(objv[i++]);
                if (optionValue.CompareTo("noheader") == 0)
                    skipHeader = true;

                if (optionValue.CompareTo("ShowPadding") == 0)
                    relaxedTagged = true;
            }

            if (skipHeader)
            {
                valuelist = Utilities.DecodeTLVStream(inArray, 0);
            }
            else
            {
                data = Utilities.DecodeTLV(inArray, 0);
                c |= data.padding00;
                b |= data.paddingFF;
                if (data.longLenTag != 0)
				{
                    lengthTags += String.Format("{0:X2}", data.longLenTag) + " ";
	            }
                valuelist = Utilities.DecodeTLVStream(data.value, 0);
            }

            System.Text.StringBuilder output = new System.Text.StringBuilder(valuelist.Length * 6);

            // If there was a problem decoding the first tag - catch it here
            if (data.decodeError)
            {
                // An error in the outer tag is reported first, as an L entry.
                string prefix = string.Format("{0:X2}", data.tag);
                output.Append("L" + prefix + " " + data.nestLevel + " ");
            }

            for (i = 0; i < valuelist.Length; i++)
            {
                c |= valuelist[i].padding00;
                b |= valuelist[i].paddingFF;
                if (valuelist[i].longLenTag != 0)
				{
                    lengthTags += String.Format("{0:X2}", valuelist[i].longLenTag) + " ";
	            }
                // Tags 00 and FF are padding and produce no entry.
                if (valuelist[i].tag != 0 && valuelist[i].tag != 0xFF)
                {
                    string thistag = string.Format("{0:X2}", valuelist[i].tag);

                    output.Append(thistag + " " + valuelist[i].nestLevel + " ");

                    // The variable name uses the upper-case hex tag, so tag 0x9F02 with the
                    // default array gives tagarray(9F02).
                    string varname = tagarray + "(" + thistag + ")"; 
                    // The R check runs before the variable is overwritten below, so it shows that
                    // the tag held a value before this call.
                    byte[] check = tcl.GetByteVar(varname);
                    if (check != null && check.Length > 0)
                        output.Append("R" + thistag + " " + valuelist[i].nestLevel + " ");

                    // Error testing is done before we fall through to testing for constructed values or we would
                    // overwrite a valid constructed tag with invalid data
                    if (valuelist[i].decodeError)
                        output.Append("L" + thistag + " " + valuelist[i].nestLevel + " ");

					if (valuelist[i].value != null)
						tcl.SetVar(varname, valuelist[i].value);

                }
            }

            if (relaxedTagged)
            {
                if (c) output.Append(" 00");
                if (b) output.Append(" FF");
            }
            tcl.SetVar("longLenTags", lengthTags);
            tcl.SetTclResult(output.ToString());
            return 0;
        }

        /**
         *  Extract tags from a response
         * there are scenarios that make this tricky - longest of which are
         * constructed tags and fill bytes.
         **/
        private static int ExtractTags(int iNumofParams, IntPtr[] objv)
        {
            // The call goes to DecodeTLV unless UseOldDecoder is set to something other than 0.
            // The code below is the older decoder.
            string useOld = tcl.GetVar("UseOldDecoder");
            if (useOld == null || useOld == "0")
                return DecodeTLV(iNumofParams, objv);

            byte[] FCIResponse;
            byte[] tagValue;
            int inLen, respLen, retlen, i, parseMode;
            int constructedLen, posc, tagStart, tagEnd;
            int justConstructed;
            // LTot, Tstore and retpos form a stack of up to 15 constructed levels, holding the
            // bytes left, the tag and the end offset of each level.
            int[] LTot = new int[15];
            int LLevel;
            int[] Tstore = new int[15];
            int[] retpos = new int[15];

            string tagparam;
            string output;

            bool relax_tagged = false;
            bool showpadding = false;
            bool lastout = false;
            bool firstout = false;

            int theTag, outerTag, offset;

            if (iNumofParams < 2)
                return ReturnError(lowargs);

            FCIResponse = tcl.GetByteParam(objv[1]);
            inLen = FCIResponse.Length;
            if (inLen < 3)
            {
                tcl.SetTclResult(string.Empty);
                return 0;
            }

            posc = 0;

            /** Get the parameters specified by the command.
             * The noheader value tells us that this is just TLV data and
             * doesn't have the outmost enclosing tag.
             * 
             **/
            for (i = 2; i < iNumofParams; i++)
            {
                tagparam = tcl.GetParam(objv[i]);
                if (tagparam.CompareTo("noheader") == 0)
                    relax_tagged = true;

                if (tagparam.CompareTo("ShowPadding") == 0)
                    showpadding = true;
            }

            /* paylike returns additional bytes
             * only test and remove the extra bytes if the data looks like it is going to have them
             * i.e. not if its a GetProcessingResponse.
             **/
            constructedLen = 4;
            // constructedLen starts at 4 and drops by 2 when the data does not end in 90 00, so a
            // trailing status word is not counted as data.
            if (FCIResponse.Length >= constructedLen)
            {
                if (FCIResponse[FCIResponse.Length - 1] != 0 || FCIResponse[FCIResponse.Length - 2] != 0x90)
                    constructedLen -= 2;
            }

            offset = 0;
            LLevel = 0;
            /** Get the first tag, length if present
             * This gets a bit curious with paylike because if it does add a length to the
             * outermost tag it doesn't alter the length in the terminal info (50 series)
             * same goes if it omits the length too.
             * Because the paylike data will contain proprietary tags and the specification
             * doesn't specifiy sizes we are left with a wildly guessing algorithm.
             **/
            if (!relax_tagged) // this is no header
            {
                // Leading 00 or FF bytes before the outer tag are skipped and added to
                // constructedLen.
                while (inLen > 0 && (offset < FCIResponse.Length && (FCIResponse[offset] == 0 || FCIResponse[offset] == 0xff)))
                {
                    if (showpadding)
                    {
                        if (FCIResponse[offset] == 0) firstout = true;
                        if (FCIResponse[offset] == 0xff) lastout = true;
                    }
                    offset++;
                    inLen--;
                    constructedLen++;
                }
                if (offset >= FCIResponse.Length)
                {
                    tcl.SetTclResult(string.Empty);
                    return 0;
                }

                outerTag = FCIResponse[offset];
                // Low five bits of 0x1F mark a two-byte tag, as in 9F 38.
                if ((FCIResponse[offset++] & 0x1F) == 0x1F && offset < FCIResponse.Length)
                {
                    outerTag = (outerTag << 8) | FCIResponse[offset];
                    offset++;
                }

                retlen = FCIResponse[offset++];
                // A length byte with the top bit set gives the count of length bytes that follow.
                // For example, 81 C8 is 200 and 82 01 00 is 256.
                if ((retlen & 0x80) != 0)
                {
                    // Have we got a long tag ?
                    i = retlen & 0x7F; // Number of bytes representing the length field
                    retlen = FCIResponse[offset++] & 0xFF;
                    constructedLen++;
                    while (--i > 0 && offset < FCIResponse.Length)
                    {
                        retlen = (retlen << 8) + FCIResponse[offset++];
                        constructedLen++;
                    }
                }
                /** Remember the decoded length to check it against the available data at the end */
                LLevel = retlen;
                inLen -= constructedLen;
            }
            else
            {
                // With noheader, the whole input is one level with no outer tag.
                retlen = inLen;
                outerTag = 0;
            }
            if (inLen < 1)
            {
                tcl.SetTclResult(string.Empty);
                return 0;
            }
            
            /** From here processing is in a loop because the
             * code is fundamentally recursive. There are 3 paramters that are helpful
             * in understanding this code.
             * offset is the memory pointer
             * inLen the length of the buffer
             * respLen tells us how many bytes are meant to be used by the current tag.
             **/
            output = string.Empty;
            tagEnd = 0;
            justConstructed = 0;
            LTot[0] = inLen;

            /* if the outer tag claims more data than is available then there is an error */
            if (!((inLen >= 2 && retlen >= FCIResponse.Length - constructedLen) || outerTag == 0))
            {
                // An outer length smaller than the bytes after the header is flagged with an L
                // entry at level 0.
                output += string.Format("L{0:X2} {1:D} ", outerTag, justConstructed);
            }

            // Each pass reads one tag. Padding runs are skipped and a multi-byte tag is assembled.
            // Then the length is decoded, and a constructed tag pushes a level while a primitive
            // tag moves past its value.
            while (inLen > 0 && justConstructed >= 0 && offset < FCIResponse.Length && offset >= 0)
            {
                theTag = FCIResponse[offset];
                tagStart = offset;
                /* first check for any padding 
                 * if indicated record it */
                while ((theTag == 0 || theTag == 0xFF) && inLen > 0)
                {
                    if (showpadding)
                    {
                        if (theTag == 0) firstout = true;
                        if (theTag == 0xff) lastout = true;
                    }
                    while (inLen > 0 && offset < FCIResponse.Length && FCIResponse[offset] == theTag)
                    {
                        offset++;
                        inLen--;
                    }
                    if (inLen < 1 || offset >= FCIResponse.Length) break;

                    theTag = FCIResponse[offset];
                }
                if (theTag == 0 || theTag == 0xFF) break;
                /* check for constructed tags */
                if ((theTag & 0x20) != 0) parseMode = 1; else parseMode = 0;
                // Bit 0x20 of the first byte marks a constructed tag. Following bytes with the top
                // bit set extend a multi-byte tag, except that 9F 80 is taken as a two-byte tag
                // outright.
                if ((theTag & 0x1F) == 0x1F && offset < FCIResponse.Length - 2)
                {
                    /* long result tags - tags with more than one byte */
                    if (theTag == 0x9F && FCIResponse[offset + 1] == 0x80)  // Special for Paylife
                    {
                        offset++;
                        theTag = (theTag << 8) | FCIResponse[offset];
                        inLen--;
                        LTot[justConstructed]--;
                    }
                    else
                    {
                        do
                        {
                            offset++;
                            theTag = (theTag << 8) | FCIResponse[offset];
                            inLen--;
                            LTot[justConstructed]--;
                        } while (offset < FCIResponse.Length - 1 && (FCIResponse[offset] & 0x80) != 0);
                    }
                }

                string hTag = string.Format("{0:X2}", theTag);
                
                string tagName = tagarray + "(" + hTag + ")";
                string tagposn = "tagpos(" + hTag + ")";

                output += hTag + string.Format(" {0:D} ", justConstructed);
                tagEnd = output.Length;

                // Read the length of the tag
                offset = offset + 1;
                if (offset < FCIResponse.Length)
                    respLen = FCIResponse[offset++];
                else
                    respLen = 0;

                // A 90 00 at the very end is treated as the status word and ends decoding.
                if (theTag == 0x90 && respLen == 0 && offset > FCIResponse.Length - 2)
                {
                    /* Status word 9000 found at the end of the data - the total length of the outer tag may be too long */
                    if (outerTag != 0)
                    {
                        output = output.Substring(0, posc) + string.Format("L{0:X2} {1:D} ", outerTag, justConstructed);
                        posc = output.Length;
                    }
                    break;
                }

                if ((respLen & 0x80) != 0)
                {
                    /* Is the length field definition a long length - more than cover 256*/
                    i = respLen & 0x7F;
                    if (i != 0 && offset < FCIResponse.Length)
                    {
                        // Length fields longer than four bytes are not decoded; the length counts
                        // as zero and is flagged.
                        if (i > 4)
                        {
                            respLen = 0;
                            output += string.Format("L{0:X2} {1:D} ", theTag, justConstructed);
                            tagEnd = output.Length;
                        }
                        else
                        {
                            respLen = FCIResponse[offset++];
                            inLen--;
                            LTot[justConstructed]--;
                            while (--i > 0 && offset < FCIResponse.Length)
                            {
                                respLen = (respLen << 8) + FCIResponse[offset++];
                                inLen--;
                                LTot[justConstructed]--;
                            }
                        }
                    }
                    else
                    {
                        /*  Some data sets tell us explicitly that the number of bytes for the length is zero! */
                        respLen = 0;
                        output += string.Format("L{0:X2} {1:D} ", theTag, justConstructed);
                    }
                }

                // These two bytes account for a one-byte tag and a one-byte length. Extra tag and
                // length bytes were charged as they were read.
                inLen -= 2;
                LTot[justConstructed] -= 2;

                /* If length larger than remainder of buffer then adjust */
                if (respLen > inLen)
                {
                    /* Tag has a specified length too long for the data provided.
                     * The value should be the minimum of the two. */
                    respLen = inLen;
                    // A length beyond the remaining buffer is clamped to it and flagged.
                    output += String.Format("L{0:X2} {1:D} ", theTag, justConstructed);
                    tagEnd = output.Length;
                }

                // A child longer than what is left in its parent is flagged. The level is popped,
                // and decoding resumes at the parent's recorded end.
                if (respLen > LTot[justConstructed])
                {
                    /** The remaining bytes in the current constructed tag are less than required by the length **/
                    output += string.Format("L{0:X2} {1:D} ", Tstore[justConstructed], justConstructed);
                    tagEnd = output.Length;
                    justConstructed--;
                    offset = retpos[justConstructed];
                }
                else
                {
                    /* Save the value of the tag */
                    tagValue = tcl.GetByteVar(tagName);
                    if (tagValue != null && tagValue.Length > 0)
                    {
                        output += string.Format("R{0:X2} {1:D} ", theTag, justConstructed);
                        tagEnd = output.Length;
                    }

                    // Constructed values are stored whole too. tagpos(TAG) records the start and
                    // inclusive end offsets, so a tag at 0 with a 3-byte value after two header
                    // bytes gives "0 4".
                    tagValue = Utilities.ByteRange(FCIResponse, offset, offset + respLen - 1);
                    if (tagValue == null)
                        return ReturnError(badargs);

                    tcl.SetVar(tagName, tagValue);
                    string tempstring = string.Format("{0:D} {1:D}", tagStart, offset + respLen - 1);
                    tcl.SetVar(tagposn, tempstring);
                    posc = tagEnd;

                    // A constructed tag does not advance offset, so its children are decoded next.
                    // Its end offset is kept in retpos.
                    if (parseMode != 0)
                    {
                        /* Constructed tag found
                         * save the end position of the current tag */
                        retpos[justConstructed] = offset + respLen;
                        // Levels past 15 are not pushed.
                        if (justConstructed < LTot.Length - 1)
                        {
                            justConstructed++;
                            LTot[justConstructed] = respLen;
                            Tstore[justConstructed] = theTag;
                        }
                    }
                    else
                    {
                        /* update the remainder to subtract the primitive tag just parsed. */
                        inLen -= respLen;
                        offset += respLen;
                        // When the current constructed level has fewer than two bytes left, it is
                        // closed. It is flagged if one stray byte remains, and the stack unwinds
                        // to the first level whose end still lies ahead.
                        LTot[justConstructed] -= respLen;
                        /*  Primitives parsed test for end conditions
                         * In case of and END then decrement until the first valid remainder length
                         **/
                        if (justConstructed > 0 && LTot[justConstructed] < 2)
                        {
                            if (LTot[justConstructed] > 0)
                            {
                                output += string.Format("L{0:X2} {1:D} ", Tstore[justConstructed], justConstructed);
                                tagEnd = output.Length;
                                if (showpadding && offset < FCIResponse.Length)
                                {
                                    if (FCIResponse[offset] == 0) firstout = true;
                                    if (FCIResponse[offset] == 0xff) lastout = true;
                                }
                            }
                            /* Return to object stack pointer of the next outer object */
                            while (justConstructed > 0 && offset >= retpos[justConstructed - 1])
                                justConstructed--;

                            if (justConstructed >= 0)
                                offset = retpos[justConstructed];
                        } 
                    }
                } /** End if the length is larger than remainder of the constructed tag **/
            } /** End inLen > 0 **/

            /** the outer tag claims more data than is present **/
            if (outerTag != 0 && FCIResponse.Length - constructedLen < LLevel)
            {
                // An outer length larger than the data present is flagged at the end.
                output += string.Format("L{0:X2} 0 ", outerTag);
                posc = output.Length;
            }
            // The output is cut just after posc, the position recorded when the last value was
            // stored or an outer-length error was added. One trailing space is dropped first.
            if (posc < 0 || posc >= output.Length)
                posc = output.Length - 1;

            if (posc > 0 && output[posc-1] == ' ')
                posc--;

            string newOutput = output.Substring(0, posc + 1);

            if (firstout)
                newOutput += " 00";

            if (lastout)
                newOutput += " FF";

            tcl.SetTclResult(newOutput);
            return 0;
        }

        /**
         * separate and insert zero length tags where needed.
         **/
        private static int SplitDOL(int iNumofParams, IntPtr[] objv)
        {
            // Lists DOL entries as hex tags. Each one- or two-byte tag is followed by a length
            // byte, which is skipped, or shown after a space with -lengths (00 when it is
            // missing). For example, 9F 02 06 95 05 gives "9F02 95", or "9F02 06 95 05" with
            // -lengths.
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            bool noLength;
            if (iNumofParams > 2)
                noLength = tcl.GetParam(objv[2]).CompareTo("-lengths") == 0;
            else
                noLength = false;

            byte[] DOLData = tcl.GetByteParam(objv[1]);

            int strptr = 0;
            int end = DOLData.Length;
            string output = string.Empty;

            while (strptr < end)
            {
                output += String.Format("{0:X2}", DOLData[strptr]);
                if ((DOLData[strptr] & 0x1F) == 0x1F && strptr < end - 1)
                {
                    strptr++;
                    output += String.Format("{0:X2}", DOLData[strptr]);
                }

                strptr++;
                if (noLength) // only bad data I think
                {
                    if (strptr < DOLData.Length)
                    {
                        output += String.Format(" {0:X2}", DOLData[strptr]);
                        strptr++;
                    }
                    else
                        output += " 00";
                }
                else
                    strptr++;

                if (strptr < end)
                    output += " ";
            }
            tcl.SetTclResult(output);
            return 0;
        }

        private static int MaskEngLogData(int iNumofParams, IntPtr[] objv)
        {
            // Three forms. "-apdu low high" sets an inclusive APDU mask when high exceeds low, and
            // four values set a mask item. Anything else calls SetMaskItem with no arguments.
            if(iNumofParams < 5)
            {
                if (iNumofParams == 4 && tcl.GetParam(objv[1])=="-apdu")
                {
                    int lowInclusive, highInclusive;
                    if (!int.TryParse(tcl.GetParam(objv[2]),out lowInclusive))
                        lowInclusive = 0;
                    if (!int.TryParse(tcl.GetParam(objv[3]), out highInclusive))
                        highInclusive = 0;
                    if (highInclusive > lowInclusive)
                        FormMain.engineeringLog.SetAPDUMask(lowInclusive, highInclusive);
                }
                else
                    FormMain.engineeringLog.SetMaskItem();
            }
            else
                FormMain.engineeringLog.SetMaskItem(tcl.GetParam(objv[1]), tcl.GetParam(objv[2]), tcl.GetParam(objv[3]), tcl.GetParam(objv[4]));
            return 0;
        }

        private static int Mifare(int iNumofParams, IntPtr[] objv)
        {
            // Handler for mifare. The subcommand is matched against mifareScriptCommands ignoring
            // case and passed to the reader's MifareCommand. Block or sector numbers that do not
            // parse become 0, and an unknown subcommand returns an empty byte result without an
            // error.
            if (iNumofParams < 2)
				return ReturnError(lowargs);
		
            byte [] result=new byte[0];
            string subCommand = tcl.GetParam(objv[1]);
            string strdata = string.Empty;
            byte [] p=new byte[0];

            int scriptSubCommand, sector, block;

            block = sector = 0;
            for (scriptSubCommand = 0; scriptSubCommand < mifareScriptCommands.Length; scriptSubCommand++)
            {
                if (subCommand.Equals(mifareScriptCommands[scriptSubCommand], System.StringComparison.CurrentCultureIgnoreCase))
                    break;
            }

            switch (scriptSubCommand)
            {
                case 0:	// GetUID
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_GetUID,0,0,null);
                    break;

                case 1:
                    if ( iNumofParams < 3)
				        return ReturnError(lowargs);
                    
                    strdata = tcl.GetParam(objv[2]);
                    int.TryParse(strdata,out block);
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_ReadBlock,0,block,null);
                    break;
                
                case 2:
                    if ( iNumofParams < 4)
				        return ReturnError(lowargs);
                    
                    strdata = tcl.GetParam(objv[2]);
                    int.TryParse(strdata,out block);
                    p = tcl.GetByteParam(objv[3]);
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_WriteUltraLite,0,block,p);
                    break;
                
                case 3:
                    if ( iNumofParams < 4)
				        return ReturnError(lowargs);
                    
                    strdata = tcl.GetParam(objv[2]);
                    int.TryParse(strdata,out block);
                    p = tcl.GetByteParam(objv[3]);
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_WriteStandard,0,block,p);
                    break;
                
                case 4:
                    if ( iNumofParams < 5)
				        return ReturnError(lowargs);
                    
                    strdata = tcl.GetParam(objv[2]);
                    int.TryParse(strdata,out sector);
                    strdata = tcl.GetParam(objv[3]);
                    int.TryParse(strdata,out block);
                    p = tcl.GetByteParam(objv[4]);
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_LoadKey,sector,block,p);
                    break;

                case 5:
                    if ( iNumofParams < 3)
				        return ReturnError(lowargs);
                    
                    strdata = tcl.GetParam(objv[2]);
                    int.TryParse(strdata,out block);
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_Authenticate,0,block,null);
                    break;

                case 6:
                    if ( iNumofParams < 3)
				        return ReturnError(lowargs);
                    p = tcl.GetByteParam(objv[2]);
                    
                    result = FormMain.currentReader.MifareCommand(CCardReader.MifareCommands.MF_ReaderSpecific,0,0,p);
                    break;

           }
           tcl.SetTclResult(result);
           return 0;
        }

        /*********************************************
         *  Various low level functions to manage the test reporting 
         * 
         * ******************************************* */
        private void InitTree(TreeView _tree)
		{
			// The tree is static, so this sets the target for every handler. NewTestTree adds a
			// root only when the tree already has nodes, so after ClearTree it adds none.
			tree=_tree;
			tree.SelectedImageIndex=tree.ImageIndex=0;
			ClearTree();
			NewTestTree(false);
		}
		
        ///
        /// Clear the tree back to defaults
        ///
        public void ClearTree()
        {
            // treeRootItem is zeroed so that the next title or detail call creates a new root.
            tree.Nodes.Clear();
            treeRootItem = IntPtr.Zero;
            FormMain.treeOpen = false;
        }

        /// <summary>
        /// Clears the tree to present some default values if there is not already a title set up
        /// </summary>
        /// <param name="repeat">Determines whether or not to retain a title if already set</param>
        public static void NewTestTree(bool repeat)
        {
            string title;
            // With repeat, the current root's title is reused for the new root node; otherwise the
            // new root reads "No Data".
            if (repeat && treeRootItem != IntPtr.Zero)
                title = TreeNode.FromHandle(tree, treeRootItem).Text;
            else
                title = "No Data";

            if (tree.Nodes.Count != 0)
            {
                TreeNode treeParentItem = new TreeNode(title);
                tree.Nodes.Add(treeParentItem);
                treeRootItem = treeParentItem.Handle;
                treeParentItem.Expand();
            }
        }

        /// <summary>
        /// Search for a node in the tree beginning at the given node and continuing
        /// from that node until the node is found or there are no more nodes in the tree.
        /// </summary>
        /// <param name="searchString">The string used to match a node item.</param>
        /// <param name="begin">Node that the search should commence at.</param>
        /// <param name="ct">The comparison used to match the node text.</param>
        /// <returns>The handle of the node that matched the search string, or IntPtr.Zero if 
        /// a node could not be found.</returns>
        public static IntPtr SearchTree(string searchString, IntPtr begin, StringComparison ct)
        {
            TreeNode result;
            // Walks the tree depth-first in pre-order, starting after begin. It goes to children
            // first, then to the next sibling, climbing to an ancestor's next sibling when a
            // branch ends. A zero begin also tests the first root node.
            if (begin == IntPtr.Zero)
            {
                if (tree.Nodes.Count == 0)
                    return IntPtr.Zero;
                else
                {
                    result = tree.Nodes[0];
                    if (result.Text.IndexOf(searchString, ct) >= 0)
                        return result.Handle;
                }
            }
            else
            {
                result = TreeNode.FromHandle(tree, begin);
            }

            while (true)
            {
                if (result.Nodes.Count != 0)
                    result = result.Nodes[0];
                else
                {
                    while (result != null && result.NextNode == null)
                        result = result.Parent;

                    if (result == null)
                        return IntPtr.Zero;
                    result = result.NextNode;
                }

                if (result.Text.IndexOf(searchString, ct) >= 0)
                    return result.Handle;
            }
        }

        private static int TreeSearch(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 3)
                return ReturnError(lowargs);

            IntPtr begin, result;
            String context;

            // A handle below 1 starts from the top of the tree. The answer is a node handle as a
            // number, or "0" when nothing matches.
            int handle = String2Int(tcl.GetParam(objv[1]), false);
            if (handle < 1)
                begin = IntPtr.Zero;
            else
                begin = (IntPtr)handle;

            context = tcl.GetParam(objv[2]);

            StringComparison ct = StringComparison.CurrentCulture;
            if (iNumofParams > 3 && tcl.GetParam(objv[3]).CompareTo("-ignorecase") == 0)
                ct = StringComparison.CurrentCultureIgnoreCase;

            result = SearchTree(context, begin, ct);

            if (result == IntPtr.Zero)
                tcl.SetTclResult("0");
            else
                tcl.SetTclResult(((int)result).ToString());
            return 0;
        }

        /// <summary>
        /// Handler for detail. objv[1] is Clear or NewTest, a title request, or a parent handle
        /// (below 1 means the root). objv[2] is the text and the optional objv[3] a status. The new
        /// node's handle is returned for later calls.
        /// </summary>
        private static int Detail(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
                return ReturnError(lowargs);

            String details;
            String strOption;
            strOption = tcl.GetParam(objv[1]);
            // Clear or NewTest anywhere in the option, ignoring case, adds a new root through
            // NewTestTree.
            if (strOption.IndexOf("Clear", StringComparison.CurrentCultureIgnoreCase) >= 0
                || strOption.IndexOf("NewTest", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                NewTestTree(false);
                return 0;
            }

            if (iNumofParams < 3)
                return ReturnError(lowargs);
    
            int nodeOption;
            IntPtr parent, newNode;
            TreeNode newTreeNode, tempTreeNode;

            if (FormMain.writeGB2312)
            {
                byte[] data = tcl.GetByteParam(objv[2]);
                details = System.Text.Encoding.GetEncoding("gb2312").GetString(data);
            }
            else
                details = Utilities.CharSetToUTF_8(tcl.GetParam(objv[2]));

            // title, matched case-sensitively, creates or renames the root and returns its handle.
            if (strOption.IndexOf("title", StringComparison.CurrentCulture) >= 0)
            {
                if (treeRootItem == IntPtr.Zero)
                {
                    tempTreeNode = tree.Nodes.Add(details);
                    treeRootItem = tempTreeNode.Handle;
                }
                else
                {
                    tempTreeNode = TreeNode.FromHandle(tree, treeRootItem);
                    tempTreeNode.Text = details;
                }
                
                tcl.SetTclResult(treeRootItem.ToString());
                return 0;
            }

            // get an item handle
            nodeOption = String2Int(strOption, false);
            newTreeNode = new TreeNode(details);

            if (nodeOption < 1)
            {
                // We are expectng atleast a title - Check if one exists - if not make one up
                if (treeRootItem != IntPtr.Zero)
                    tempTreeNode = TreeNode.FromHandle(tree, treeRootItem);
                else
                    tempTreeNode = null;

                // When no root exists, one is created with the text "No Data" and expanded.
                if (treeRootItem == IntPtr.Zero || tempTreeNode == null)
                {
                    tempTreeNode = new TreeNode("No Data");
                    tree.Nodes.Add(tempTreeNode);
                    treeRootItem = tempTreeNode.Handle;
                }
                parent = treeRootItem;
                if (!tempTreeNode.IsExpanded)
                    tempTreeNode.Expand();
            }
            else
                parent = (IntPtr)nodeOption;

            TreeNode parentNode = TreeNode.FromHandle(tree, parent);
            if (parentNode == null)
            {
                return ReturnError(invalidHandle + " - \"" + strOption + "\" " + nodeOption + " " + parent);
            }
            else
            {
                parentNode.Nodes.Add(newTreeNode);
            }
            newNode = newTreeNode.Handle;

            if (iNumofParams > 3)
            {
                strOption = tcl.GetParam(objv[3]);
                // Status icons rank 1 pass, 2 warning and 3 fail. Each ancestor takes the highest
                // rank below it and expands when that rank is fail, so a failed leaf marks its
                // whole path as failed.
                if (strOption.ToLower().CompareTo("-pass") == 0)
                    newTreeNode.SelectedImageIndex=newTreeNode.ImageIndex=1;
                else if (strOption.ToLower().CompareTo("-warning") == 0)
                    newTreeNode.SelectedImageIndex=newTreeNode.ImageIndex=2;
                else if (strOption.ToLower().CompareTo("-fail") == 0)
                    newTreeNode.SelectedImageIndex=newTreeNode.ImageIndex=3;

                if (newTreeNode.ImageIndex>0)
                {
                    // Alter all the parent nodes to have the same error ?? Why ?? Why make life so awkward.
                    tempTreeNode = newTreeNode.Parent;
                    while (tempTreeNode != null)
                    {
                        if (newTreeNode.ImageIndex > tempTreeNode.ImageIndex)
                        {
                            tempTreeNode.SelectedImageIndex = tempTreeNode.ImageIndex = newTreeNode.ImageIndex;
                            if (tempTreeNode.ImageIndex > 2)
                                tempTreeNode.Expand();
                        }
                        newTreeNode = tempTreeNode;
                        tempTreeNode = newTreeNode.Parent;
                    }
                }
            }
            tcl.SetTclResult(newNode.ToString());
            return 0;
        }

        private static string CovertSpecialText(string ipText)
        {
            System.Text.Encoding enc;
            byte[] toword;
            int i = 0;
            int j = 0;
            int e = 0;
            // first if encoding needs to be converted then skipping the appropriate number of bytes.
            if (ipText.StartsWith("(GB2312)"))
            {
                i = 8;
                j = i;
                e = 100;	// Invalid but should return a default encoding!
                enc = System.Text.Encoding.GetEncoding("GB2312");    // Check for defined enumerations and use them string = 2312, 5601, 5601 == jis, etc
            }
            else if (ipText.StartsWith("(CodeTable"))
            {
                i = ipText.IndexOf(')');	// i gets the position of the bracket
                if (i > 10)
                    int.TryParse(ipText.Substring(10, i - 10), out e);	// e gets the number enclosed by the brackets
                j = i = i + 1;
                enc = System.Text.Encoding.GetEncoding(e + 28590); // e can be used instead to map 1 to 8859-1
            }
            else
                return ipText;

            while (j < ipText.Length && IsXDigit(ipText[j]))
                j++;

            // j the outer index points to the first non hex character, there are
            // x = (j-i)/2 bytes to be converted - this assumes that they come in pairs
            toword = TclInterpreter.Hex2Binary(ipText.Substring(i), (j - i) >> 1, "00");

            return enc.GetString(toword);
        }

        /// <summary>
        /// Changes an existing node's text, keeping it when the new text is empty, and optionally
        /// its status. A status applies only when no child ranks higher, so -pass is refused under
        /// a warning child and -clear only works with no marked children. Raised ranks spread to
        /// ancestors as in Detail.
        /// </summary>
        private static int AmendDetail(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 3)
                return ReturnError(lowargs);

            string details;
            String strOption;

            int handle = String2Int(tcl.GetParam(objv[1]), false);
            details = tcl.GetParam(objv[2]);

            if (handle < 1)
                return ReturnError(invalidHandle + " - \"" + tcl.GetParam(objv[1]) + "\"");

            IntPtr point = (IntPtr)handle;
            TreeNode node = TreeNode.FromHandle(tree, point);

            if (node == null)
                return ReturnError(invalidHandle);

            if (details.Length > 0)
                node.Text = details;

            if (iNumofParams>3)
            {
                TreeNode subNode;
                strOption = tcl.GetParam(objv[3]);
                int img = -1;

                for (TreeNode child = node.FirstNode; child != null; child = child.NextNode)
                {
                    if (child.ImageIndex > img)
                        img = child.ImageIndex;
                }

                if (strOption.ToLower().CompareTo("-pass") == 0 && img < 2)
                    node.SelectedImageIndex = node.ImageIndex = 1;
                else if (strOption.ToLower().CompareTo("-warning") == 0&& img < 3)
                    node.SelectedImageIndex = node.ImageIndex = 2;
                else if (strOption.ToLower().CompareTo("-fail") == 0 && img < 4)
                    node.SelectedImageIndex = node.ImageIndex = 3;
                else if (strOption.ToLower().CompareTo("-clear") == 0 && img < 1)
                    node.SelectedImageIndex = node.ImageIndex = 0;

                if (node.ImageIndex > 0)
                {
                    // Alter all the parent nodes to have the same error ?? Why ?? Why make life so awkward.
                    subNode = node.Parent;
                    while (subNode != null)
                    {
                        if (node.ImageIndex > subNode.ImageIndex)
                        {
                            subNode.SelectedImageIndex = subNode.ImageIndex = node.ImageIndex;
                            if (subNode.ImageIndex > 2)
                                subNode.Expand();
                        }

                        node = subNode;
                        subNode = node.Parent;
                    }
                }
            }
            tcl.SetTclResult(string.Empty);
            return 0;
        }

        private static int GetDetail(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 2)
		        return ReturnError(lowargs);

            String details;
            
            String strOption = tcl.GetParam(objv[1]);

            IntPtr handle;
            int getOption;
            // title, matched as a case-sensitive substring, selects the root. -children returns
            // the child handles separated by spaces, with a trailing space. -parent returns the
            // parent handle, or nothing for a root.
            if (strOption.IndexOf("title", StringComparison.CurrentCulture) >= 0)
            {
                handle = treeRootItem;
            }
            else
            {
                int handleNo = String2Int(strOption, false);
                if (handleNo < 1)
                   return ReturnError(invalidHandle);

                handle = (IntPtr)handleNo;
            }

            TreeNode item = TreeNode.FromHandle(tree, handle);
            if (item == null)
                return ReturnError(invalidHandle);
            
            getOption = 0;
            if (iNumofParams > 2)
            {
                strOption = tcl.GetParam(objv[2]);
                if (strOption.ToLower().CompareTo("-children") == 0)
                    getOption = 1;
                else if (strOption.ToLower().CompareTo("-parent") == 0)
                    getOption = 2;
            }

            details = string.Empty;
            switch (getOption)
            {
                case 0:
                    details = item.Text;
                    break;
                case 1:
                    foreach (TreeNode child in item.Nodes)
                        details += ((int)child.Handle).ToString() + " ";
                    break;
                case 2:
                    if (item.Parent != null)
                        details = ((int)item.Parent.Handle).ToString();
                   break;
            }

            tcl.SetTclResult(details);
            return 0;
        }

        /// <summary>
        /// Colours blue any detail entries corresponding to a log entry.
        /// </summary>
        public static void HighLightTreeLinks()
        {
            // Walks every node in pre-order and colours a node blue when its handle text occurs in
            // the engineering log.
            if (tree.Nodes.Count == 0)
                return;

            TreeNode item = tree.Nodes[0];
            while (item != null)
            {
                String numericRef = item.Handle.ToString();
                if (FormMain.engineeringLog.Contains(numericRef, false))
                    item.ForeColor = Color.Blue;

                if (item.Nodes.Count != 0)
                    item = item.Nodes[0];
                else
                {
                    while (item != null && item.NextNode == null)
                        item = item.Parent;

                    if (item == null)
                        return;

                    item = item.NextNode;
                }
            }
        }

        private static int IsValidTreeHandle(int iNumofParams, IntPtr[] objv)
        {
            string result="0";
            if (iNumofParams > 1)
            {
                IntPtr handle;
                TreeNode item;

                string varname = tcl.GetParam(objv[1]); 
                if (varname.Length > 0)
                {
                    // A value starting with 0x or a digit is taken as the handle itself. Any other
                    // word is read as the name of a variable holding the handle. The answer is "1"
                    // only when the tree has that node.
                    if (varname.StartsWith("0x") || Char.IsDigit(varname[0]))
                        handle = (IntPtr)String2Int(varname, false);
                    else
                        handle = (IntPtr)String2Int(tcl.GetVar(varname), false);

                    item = TreeNode.FromHandle(tree, handle);

                    if (item != null)
                        result = "1";
                }
            }

            tcl.SetTclResult(result);
            return 0;
        }

        /// <summary>
        /// Needs a handle and a mode. -children removes all children. -childrenNotMatching and
        /// -childrenMatching remove children by glob pattern. Any other mode removes the node
        /// itself. An unknown handle does nothing.
        /// </summary>
        private static int DeleteTreeBranch(int iNumofParams, IntPtr[] objv)
        {
            if (iNumofParams < 3)
                return ReturnError(lowargs);

            int handle = String2Int(tcl.GetParam(objv[1]), false);
            if (handle < 1)
                return ReturnError(invalidHandle + " - \"" + tcl.GetParam(objv[1]) + "\"");

            IntPtr point = (IntPtr)handle;
            TreeNode node = TreeNode.FromHandle(tree, point);
            if (node != null)
            {
                if (iNumofParams > 2)
                {
                    string wild;
                    TreeNode child;
                    string no;
                    TreeNode kid;

                    switch (tcl.GetParam(objv[2]))
                    {
                        case "-children":
                            while (node.Nodes.Count > 0)
                                node.Nodes[0].Remove();
                            break;
                    
                        case "-childrenNotMatching":
                            if (iNumofParams > 3)
                            {
                                wild = tcl.GetParam(objv[3]);
                                child = node.FirstNode;
                                while (child != null)
                                {
                                    if (!Utilities.GlobMatch(wild, child.Text))
                                    {
                                        child.Remove();
                                        child = node.FirstNode;
                                    }
                                    else
                                        child = child.NextNode;
                                }
                            }
                            break;
                        case "-childrenMatching":
                            if (iNumofParams > 3)
                            {
                                no = tcl.GetParam(objv[3]);
                                kid = node.FirstNode;
                                while (kid != null)
                                {
                                    if (Utilities.GlobMatch(no, kid.Text))
                                    {
                                        kid.Remove();
                                        kid = node.FirstNode;
                                    }
                                    else
                                        kid = kid.NextNode;
                                }
                            }
                            break;

                        default:
                            node.Remove();
                            break;
                    }
                }
                else
                    node.Remove();
            }
            tcl.SetTclResult(string.Empty);
            return 0;
        }
        #region Variable Declarations
        /// <summary>
        /// Ignore stops RunScript from verifying and makes Verify-mode rejections return 0.
        /// </summary>
        public enum CheckSumMode { Verify, Ignore }
        /// <summary>
        /// Tells CheckSum what to do. Verify and Secure check scripts, and Secure never accepts
        /// through the SD rule. Generate and Dynamic create new checksums, and Report describes how
        /// a script was signed.
        /// </summary>
        public enum ScanningMode { Verify, Generate, Report, Secure, Dynamic };

        public delegate int CmdProc(int argArrInst);

        /// <summary>
        /// Data members
        /// </summary>
        private static FormMain parent;

		/// <summary>
		/// The one interpreter shared by every static handler; Refresh replaces it.
		/// </summary>
		private	static TickleSharp.Tcl tcl;

        /// <summary>
        /// Hex digits in both cases; IsXDigit and the hex parsers use it.
        /// </summary>
        private static string xChars = "0123456789ABCDEFabcdef";

	    // Variable names to be used in the TclInterpreter

	    public bool filesAltered;

        /// <summary>
        /// Read by RunScript and by CheckSum's Verify branch.
        /// </summary>
        public CheckSumMode checkSumMode;
	    private string xmlSimData;
		/// <summary>
		/// Static, so simulation mode changes the behaviour of every handler, whichever instance
		/// started it.
		/// </summary>
		private	static bool simMode = false;
		private	static bool simCardPresent = false;

        /// <summary>
        /// Forward-only reader over the recording. Commands and user inputs take elements from it
        /// in order.
        /// </summary>
        private static System.Xml.XmlReader xmlReader = null;
        private static System.Xml.XmlReader atrReader = null;
        private System.IO.StringReader simText;

        private static string badargs;
		private static string lowargs;
		private static string invalidHandle;

        private static string badreader;
        private static string badcard;
        private static string badXmlHandle;
        /// <summary>
        /// The order fixes the case numbers in CardReader, so inserting a name shifts every later
        /// case.
        /// </summary>
        private static string[] readerScriptCommands = {  
          "status", "accept", "return", "eject", "magread", "activate",
          "deactivate", "reset", "led", "settrackdata", "magwrite",
          "coercivity", "writeResult", "pps", 
          "capabilities", "voltage", "coupler", "mode", "extended", "switchreader"};

        /// <summary>
        /// The order fixes the case numbers in APDU.
        /// </summary>
        static private string[] cardScriptCommands = { 
          "AppBlock", "AppUnblock", "CardBlock", "ExternalAuthenticate", "GenerateAC", "GetChallenge",
          "GetData", "GetProcOptions", "InternalAuthenticate", "PinChangeUnblock",
          "ReadRecord", "Select", "Verify", "Command" };

        /// <summary>
        /// The order fixes the case numbers in Mifare.
        /// </summary>
        private static string[] mifareScriptCommands = { 
          "GetUID", "ReadBlock", "WriteUltraLite", "WriteStandard", "LoadKey", "Authenticate", "Command" };

        /// <summary>
        /// Settings from XMLCheckSumProperties, used when BuildReport makes the XML report;
        /// ClearHistory restores these defaults.
        /// </summary>
        private static string xmlChkSumNode = "";
        private static string xmlChkSumRng = "-all";
        private static string keyfile = "";
        private static string xmlhashmode = "RSA";

		private static int nextUserInput=0;

        /************************************************
		 * Report Data gets assigned to structures for HTM, RTF and PDF reports
		 **************************************************/
	    static private Dictionary<string, string> reportItems;
	    /// <summary>
	    /// Report text for each format and section, filled by SetReportData or ReloadReportData and
	    /// used by BuildReport. PDF sections may be copied from HTML during an HTML build.
	    /// </summary>
	    static private string htmReportErrors;
	    static private string htmReportSuppressed;
	    static private string htmReportObservations;
	    static private string pdfReportErrors;
	    static private string pdfReportSuppressed;
	    static private string pdfReportObservations;
	    static private string rtfReportErrors;
	    static private string rtfReportSuppressed;
	    static private string rtfReportObservations;
	    /// <summary>
	    /// The AID and STG lists hold unique values in insertion order.
	    /// </summary>
	    static private ArrayList aidList;

		static private ArrayList stgList;
	    /// <summary>
	    /// Log text whose newlines FormatReportLog turns into the output format's line breaks.
	    /// </summary>
	    static private string reportLogText;
	    /// <summary>
	    /// Template names last used by BuildReport. The htm and rtf names are written by
	    /// SaveReportData.
	    /// </summary>
	    static private string htmTemplate;
	    static private string rtfTemplate;
	    static private string pdfTemplate;
        static private string xmlTemplate;
	    static private XmlReportGenerator xmlrep;
	    /***************************************************/


        private static bool suppressLogging;

        /// <summary>
        /// Set only after an HTML build and cleared by ClearReport.
        /// </summary>
        public static HTML_Search reportFinder;

        /// <summary>
        /// static variables to keep track of the users inputs
        /// so that the test offline report can populate the inputs with these
        /// </summary>
		private static string reportexportpath;
	    /// <summary>
	    /// A '|'-terminated list of export types that DumpToAnotherLocation checks after each
	    /// build.
	    /// </summary>
	    private static string reportExportType;
	    /// <summary>
	    /// Each dialog answer, in order, kept until ClearHistory.
	    /// </summary>
	    private static ArrayList userInputList;
	    private static ArrayList userChoiceList;
	    
	    /// <summary>
	    /// The tree the detail commands work on; InitTree sets it.
	    /// </summary>
	    static public TreeView tree;
		/// <summary>
		/// Native handle of the root node, or IntPtr.Zero when there is none.
		/// </summary>
		static public IntPtr treeRootItem;
		/// <summary>
		/// Name of the Tcl array that the tag decoders write into; SetTagArray changes it.
		/// </summary>
		static private string tagarray;
		#endregion
	}
} // Namespace
