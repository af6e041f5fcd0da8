/*
 * Helps build the XML test report. It copies the engine trace log into application elements and
 * writes list items through a template line. Once the report file is complete, it either calls
 * Permissions.SignXml with an RSA key or adds a SHA1 hex digest element. The constructor fixes the
 * mode from xmlhashmode and loads the key for RSA; insertChecksum does nothing unless that setup
 * succeeded.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Writes parts of the XML test report and signs or checksums the finished file.
	/// </summary>
	public class XmlReportGenerator
	{
        #region Variables
        private RSACryptoServiceProvider RSAKey;
        string xmlChkSumNode;
        string hashmode;
        /// <summary>
        /// Set only for the mode "SHA1", or for "RSA" when the key file exists.
        /// </summary>
        bool signatureReqd;
        #endregion 

        #region Constructor

        public XmlReportGenerator(string keyfile, string xmlhashmode)
        {
            signatureReqd = false;

            if (xmlhashmode == null || xmlhashmode.Length == 0)
            {
                signatureReqd = false;
                return;
            }

            if (xmlhashmode == "RSA" || xmlhashmode == "SHA1")
            {
                hashmode = xmlhashmode;
                signatureReqd = true;
            }

            if (xmlhashmode == "RSA")
            {
                if (File.Exists(keyfile))
                {
                    RSAKey = new RSACryptoServiceProvider();
                    // The key file is decrypted to a sibling .txt file, and its first line is read
                    // as the RSA key XML. The plaintext file is deleted straight after reading.
                    string keystr = keyfile.Replace(".enc", ".txt");

                    FileEncrypter.Decrypt(keyfile, keystr, 
                        FormMain.currentInstance.encKeyA, 
                        FormMain.currentInstance.encKeyB, 
                        null);

                    StreamReader sr = new StreamReader(keystr);
                    string s = sr.ReadLine();
                    sr.Close();
                    File.Delete(keystr);
                    RSAKey.FromXmlString(s);
                    signatureReqd = true;
                    return;
                }
                // RSA was requested but the key file is missing, so signing is turned off while
                // hashmode stays "RSA".
                signatureReqd = false;
            }
        }
        #endregion

        public void insertLog(StreamWriter op)
        {
            // Runs only when PDFReport/IncludeLog is 1, which is also the default. Each log line
            // is copied with three tabs of indent. Each line containing "<atr" opens an
            // application element, marked contactless when that same line mentions contactless.
            if (FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeLog", 1) == 1)
            {
                string tdir = FormMain.m_sHtmlPath + "\\engLogTemp.xml";

                StreamReader logfile = new StreamReader(tdir);

                string line = logfile.ReadLine(); //<trace>
                int lineidx = 0;
                while (line != null)
                {
                    if (line.Contains("<atr"))
                    {
                        // An <atr at line index 3 or later first closes the previous application
                        // element; the last one is closed after the loop.
                        if (lineidx > 2)
                            op.WriteLine("\t\t</application>");

                        if (line.Contains("contactless"))
                        {
                            op.WriteLine("\t\t<application interface=\"contactless\">");
                        }
                        else
                        {
                            op.WriteLine("\t\t<application interface=\"contact\">");
                        }
                    }
                    line = "\t\t\t" + line;
                    op.WriteLine(line);
                    line = logfile.ReadLine();
                    lineidx++;
                }
                op.WriteLine("\t\t</application>");
                logfile.Close();
            }
        }

        public void writeList(
            string line, 
            ArrayList ls, 
            StreamWriter op)
        {
            if (ls.Count == 0)
                return;

            // line must contain "@@", or Substring throws. Text before the marker becomes the
            // prefix, and text from five characters past its start becomes the suffix. For
            // example, "<v>@@xxx</v>" with items a and b writes a</v>, a newline, then <v>b.
            int i = line.IndexOf("@@");
            string s = line.Substring(0, i);
            string s2 = line.Substring(i+5);

            int num = 0;
            // The first item is written bare and the last gets no suffix, so the caller writes the
            // template's own prefix before and its suffix after.
            op.Write(ls[num]);
            num++;
            for (; num < ls.Count; num++)
            {
                op.Write(s2);
                op.Write(op.NewLine);
                op.Write(s);
                op.Write(ls[num]);
            }
        }

        public void insertChecksum(string file, string hashnode, string hashdatanode)
        {
            if (signatureReqd == false)
                return;

            XmlDocument xmlDoc = new XmlDocument();

            if (hashmode == "RSA")
            {
                try
                {
                    xmlDoc.Load(file);

                    // A serial element from Installation/SerialNo is appended and saved, SignXml
                    // is called, and then the serial is removed and the file saved again.
                    XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "serial", "");
                    node.InnerText = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0");
                    xmlDoc.DocumentElement.AppendChild(node);
                    xmlDoc.Save(file);

                    Permissions.SignXml(xmlDoc, RSAKey);
                    
                    xmlDoc.DocumentElement.RemoveChild(node);
                    xmlDoc.Save(file);

                }
                catch (Exception e)
                {
                    Program.ReportError(e.Message, true);
                }
            }


            if (hashmode == "SHA1")
            {
                if (hashnode == null || hashnode.Length == 0)
                    return;

                try
                {
                    xmlDoc.Load(file);

                    XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, hashnode, "");

                    XmlNode hashdata = null;
                    // hashdatanode is an XPath relative to the root. When it is empty, "-all" or
                    // matches nothing, the whole root is hashed.
                    if (hashdatanode != null && hashdatanode.Length > 0 && hashdatanode != "-all")
                    {
                        hashdata = xmlDoc.DocumentElement.SelectSingleNode(hashdatanode);
                    }
                    else
                    {
                        hashdata = xmlDoc.DocumentElement;
                    }

                    if (hashdata == null)
                        hashdata = xmlDoc.DocumentElement;

                    SHA1 hash = SHA1.Create();
                    // Only InnerText is hashed, encoded with Encoding.Default. The 20-byte digest
                    // becomes 40 uppercase hex characters in a new element appended inside the
                    // hashed node itself.
                    Byte[] hashValue = hash.ComputeHash(Encoding.Default.GetBytes(hashdata.InnerText));

                    StringBuilder hashBytes = new StringBuilder();
                    for (int i = 0; i < hashValue.Length; i++)
                    {
                        hashBytes.Append(hashValue[i].ToString("X2"));
                    }

                    node.InnerText = hashBytes.ToString();
                    hashdata.AppendChild(node);

                    xmlDoc.Save(file);
                }
                catch (Exception e)
                {
                    Program.ReportError(e.Message, true);
                }
            }
        }
	}
}
