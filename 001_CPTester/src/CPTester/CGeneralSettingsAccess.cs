/*
 * Reads and writes settings stored as section/key elements under the root of an XML file,
 * re-reading the file on every get. Loading falls back to a backup copy, and each save writes the
 * main file first and then the backup. Writes through SetConfigString collect in a cached document
 * until a call passes save as true. The access-code, user-grade and suspension helpers each load,
 * edit and save the file within one call.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace CPTester
{
    public class CGeneralSettingsAccess
    {
        /// <summary>
        /// Uses genset.xml and genset.bak in the working directory and checks that they open. If
        /// neither loads, the backup name with "2" appended is tried, and a copy that parses is
        /// written over the main file and the backup. Otherwise a fresh .bak2 snapshot is taken
        /// from the good document.
        /// </summary>
        public CGeneralSettingsAccess()
        {
            msFilename = Directory.GetCurrentDirectory() + "\\genset.xml";
            msBackupFilename = Directory.GetCurrentDirectory() + "\\genset.bak";

            XmlDocument xdoc = OpenSettingsFile();
            if (xdoc == null)
            {
                // big problem, both open fail. Lets open .bak2 and save after this open has attempted to recover.
                bool ok = true;
                try
                {
                    xdoc = new XmlDocument();
                    xdoc.Load(msBackupFilename + "2"); // emergency bak
                }
                catch { ok = false; }

                if (ok)
                    SaveDoc(xdoc);
            }
            else
            {
                // just save a .bak2 to be safe
                xdoc.Save(msBackupFilename + "2"); // emergency bak
            }
        }

        /// <summary>
        /// Skips the load check done by the default constructor. The backup sits beside the file
        /// with the same base name, so C:\cfg\a.xml pairs with C:\cfg\a.bak.
        /// </summary>
        public CGeneralSettingsAccess(string settingsPath)
        {
            msFilename = settingsPath;
            msBackupFilename = Path.GetDirectoryName(msFilename) + "\\" + Path.GetFileNameWithoutExtension(msFilename) + ".bak";
        }

        /// <summary>
        /// Tries the main file and then the backup. A backup that loads is written over the main
        /// file, so the next read finds a good copy. Returns null only when both fail, and each
        /// call parses a new document.
        /// </summary>
        private XmlDocument OpenSettingsFile()
        {
            XmlDocument xdoc = new XmlDocument();
            bool bLoaded = true;
            try
            {
                xdoc.Load(msFilename);
            }
            catch (Exception)
            {
                bLoaded = false;
            }

            if (!bLoaded)
            {
                bLoaded = true;
                // something wrong with it, try the backup
                try
                {
                    xdoc.Load(msBackupFilename);
                }
                catch (Exception)
                {
                    bLoaded = false;
                }

                if(bLoaded)
                    xdoc.Save(msFilename);
            }

            if (!bLoaded)
                return null;

            return xdoc;
        }

        /// <summary>
        /// Returns fallBack when the file won't load or either element is absent. Section and key
        /// are passed to SelectSingleNode, so they are read as XPath relative to the root. An
        /// element that exists but is empty yields an empty string, not fallBack.
        /// </summary>
        public string GetConfigString(string section, string key, string fallBack)
        {
            XmlDocument xdoc = OpenSettingsFile();
            string sFound = fallBack;
            if (xdoc != null)
            {
                XmlNode sn = xdoc.DocumentElement.SelectSingleNode(section);
                if (sn != null)
                {
                    XmlNode pn = sn.SelectSingleNode(key);

                    if (pn != null)
                    {
                        sFound = pn.InnerText;
                    }
                }
            }
            return sFound;
        }

        /// <summary>
        /// Falls back both when the key is missing and when its text is not an integer, so a stored
        /// "12a" with fallBack 5 returns 5.
        /// </summary>
        public int GetConfigInt(string section, string key, int fallBack)
        {
            int iFound;

            string sFound = GetConfigString(section, key, fallBack.ToString());
            if (int.TryParse(sFound, out iFound))
                return iFound;

            return fallBack;
        }

        /// <summary>
        /// Creates the section and key elements when they are missing and edits the cached
        /// document. It writes to disk only when save is true, which lets several edits end with
        /// one saving call.
        /// </summary>
        public void SetConfigString(string section, string key, string value, bool save)
        {
            if(xmlTempDoc == null || !tempDocLoaded)
            {
                xmlTempDoc = OpenSettingsFile();
                tempDocLoaded = true;
            }
            XmlNode sn = xmlTempDoc.DocumentElement.SelectSingleNode(section);

            if (sn == null)
            {
                sn = xmlTempDoc.CreateNode(XmlNodeType.Element, section, null);
                xmlTempDoc.DocumentElement.AppendChild(sn);
            }

            XmlNode pn = sn.SelectSingleNode(key);
            if (pn == null)
            {
                pn = xmlTempDoc.CreateNode(XmlNodeType.Element, key, null);
                sn.AppendChild(pn);
            }

            pn.InnerText = value;

            if (save)
            {
                SaveDoc(xmlTempDoc);
                tempDocLoaded = false;
            }
        }

        /// <summary>
        /// Closes the main file before pumping the message loop, so that file is complete on disk
        /// before queued work runs and before the backup is written.
        /// </summary>
        private void SaveDoc(XmlDocument doc)
        {
            StreamWriter sw = File.CreateText(msFilename);
            doc.Save(sw);
            sw.Flush();
            sw.Close();
            System.Windows.Forms.Application.DoEvents();  // chance for ASync to do another write in between
            doc.Save(msBackupFilename);
        }

        public string GetDefaultProfile()
        {
            return ParseFolderString(GetConfigString("DEFAULT_PROFILE_SETTINGS", "defaultprofile", ""));
        }

        /// <summary>
        /// Replaces a leading **APP** marker with the application folder plus a backslash;
        /// Substring(7) drops exactly the marker's seven characters. For example, "**APP**img"
        /// becomes the app path followed by "\img". Other strings, including the empty default, are
        /// returned unchanged.
        /// </summary>
        private string ParseFolderString(string src)
        {
            if (src.StartsWith("**APP**"))
                return FormMain.m_sAppPath + "\\" + src.Substring(7);
            return src;
        }

        public string GetDefaultProfileDirectory()
        {
            return ParseFolderString(GetConfigString("DEFAULT_PROFILE_SETTINGS", "defaultprofiledirectory", ""));
        }

        public void SetDefaultProfile(string path, bool save)
        {
            SetConfigString("DEFAULT_PROFILE_SETTINGS", "defaultprofile", path, save);
        }

        public void SetDefaultProfileDirectory(string path, bool save)
        {
            SetConfigString("DEFAULT_PROFILE_SETTINGS", "defaultprofiledirectory", path, save);
        }

        public string GetDefaultImageDir()
        {
            return ParseFolderString(GetConfigString("IMAGE_SETTINGS", "defaultimagedirectory", ""));
        }

        public void SetDefaultImageDir(string path, bool save)
        {
            SetConfigString("IMAGE_SETTINGS", "defaultimagedirectory", path, save);
        }

        public string GetExportCardTestDataPath()
        {
            return GetConfigString("PATHS", "export_cardtestdatapath", "");
        }

        public void SetExportCardTestDataPath(string path, bool save)
        {
            // Stores only the folder part of the path, so "C:\out\r.csv" is saved as "C:\out". The
            // other path setters below do the same.
            SetConfigString("PATHS", "export_cardtestdatapath", Path.GetDirectoryName(path), save);
        }

        public string GetExportTestReport()
        {
            return GetConfigString("PATHS", "export_testreport", "");
        }

        public void SetExportTestReport(string path, bool save)
        {
            SetConfigString("PATHS", "export_testreport", Path.GetDirectoryName(path), save);
        }

        /// <summary>
        /// Reads the per-flavour key first (flavour 2 reads export_cptxmlformat2). When that is
        /// missing or empty, it falls back to the unnumbered key, which the setter never writes.
        /// </summary>
        public string GetImportCPTXMLFormat(int flavour)
        {
            string s = GetConfigString("PATHS", "export_cptxmlformat" + flavour.ToString(), "");
            if(s == "")
                return GetConfigString("PATHS", "export_cptxmlformat", "");
            return s;
        }

        public void SetImportCPTXMLFormat(string path, int flavour, bool save)
        {
            SetConfigString("PATHS", "export_cptxmlformat" + flavour.ToString(), Path.GetDirectoryName(path), save);
        }

        public string GetImportCPTLogFormat()
        {
            return GetConfigString("PATHS", "export_cptlogformat", "");
        }

        public void SetImportCPTLogFormat(string path, bool save)
        {
            SetConfigString("PATHS", "export_cptlogformat", Path.GetDirectoryName(path), save);
        }

        /// <summary>
        /// Removes the first access element whose first attribute, matched by position rather than
        /// name, equals code. The file is saved even when nothing matches.
        /// </summary>
        public void DeleteAccessCode(string code)
        {
            XmlDocument xdoc = OpenSettingsFile();
            if (xdoc == null)
                return;

            XmlNodeList accessElements;
            XmlNode sn = xdoc.DocumentElement.SelectSingleNode("DEFAULT_PROFILE_SETTINGS");

            if (sn == null)
            {
                SaveDoc(xdoc);
                return;
            }

            accessElements = sn.SelectNodes("access");
            for (int i = 0; i < accessElements.Count; i++)
            {
                if (accessElements[i].Attributes.Count > 0 && accessElements[i].Attributes[0].InnerText == code)
                {
                    sn.RemoveChild(accessElements[i]);
                    break;
                }
            }

            SaveDoc(xdoc);
        }

        /// <summary>
        /// Builds one "code|folder" string per entry, so &lt;access
        /// code="A1"&gt;C:\p&lt;/access&gt; gives "A1|C:\p". An unreadable file or a missing
        /// section gives an empty array.
        /// </summary>
        public string[] GetProfileAccessCodes()
        {
            List<string> codes = new List<string>();
            XmlDocument xdoc = OpenSettingsFile();
            XmlNode sn = xdoc == null ? null : xdoc.DocumentElement.SelectSingleNode("DEFAULT_PROFILE_SETTINGS");
            if (sn != null)
            {
                foreach (XmlNode access in sn.SelectNodes("access"))
                {
                    if (access.Attributes.Count > 0)
                        codes.Add(access.Attributes[0].InnerText + "|" + access.InnerText);
                }
            }
            return codes.ToArray();
        }

        /// <summary>
        /// Does not check for an existing code, so adding a code twice leaves two entries, and
        /// DeleteAccessCode removes only the first of them.
        /// </summary>
        public void AddAccessCode(string code, string folder)
        {
            XmlDocument xdoc = OpenSettingsFile();
            if (xdoc == null)
                return;

            XmlNode sn = xdoc.DocumentElement.SelectSingleNode("DEFAULT_PROFILE_SETTINGS");
            if (sn == null)
            {
                // should not happen but just ignore
                return;
            }

            XmlNode access = xdoc.CreateNode(XmlNodeType.Element, "access", null);
            sn.AppendChild(access);

            XmlAttribute myAtt = xdoc.CreateAttribute("code");
            myAtt.InnerText = code;
            access.Attributes.Append(myAtt);

            access.InnerText = folder;

            SaveDoc(xdoc);
        }

        public string GetUserGradeName(string grade)
        {
            int iGrade;
            if (int.TryParse(grade, out iGrade))
                return GetUserGradeName(iGrade);

            return "Grade " + grade;
        }

        /// <summary>
        /// Grades outside 1–8 get a plain "Grade n". Inside that range, grades 1–4 default to
        /// "Operator n" and grades 5–8 to fixed titles. Users/Graden can override the default, but
        /// an empty override still yields the default, so an empty Grade3 gives "Operator 3".
        /// </summary>
        public string GetUserGradeName(int grade)
        {
            if (grade < 1 || grade > 8)
                return "Grade " + grade.ToString();

            string sDefault;
            switch (grade)
            {
                case 5: sDefault = "Superviser"; break;
                case 6: sDefault = "Engineer"; break;
                case 7: sDefault = "Manager"; break;
                case 8: sDefault = "System Manager"; break;

                default:
                    sDefault = "Operator " + grade.ToString();
                    break;
            }

            string sFound = GetConfigString("Users", "Grade" + grade.ToString(), sDefault);
            if (sFound.Length > 0)
                return sFound;

            return sDefault;
        }

        /// <summary>
        /// Stores the current ticks under hackers, in an element named after the user with spaces
        /// turned into underscores. A repeat call overwrites the earlier time. When
        /// PASSWORDS/Suspend is zero or missing, nothing is recorded.
        /// </summary>
        public  void SuspendUser(string username)
        {
            int minToSuspend = GetConfigInt("PASSWORDS", "Suspend", 0);
            if (minToSuspend == 0)
                return;

            XmlDocument xdoc = OpenSettingsFile();
            if (xdoc != null)
            {
                XmlNode sn = xdoc.DocumentElement.SelectSingleNode("hackers");
                if (sn == null)
                {
                    sn = xdoc.CreateNode(XmlNodeType.Element, "hackers", null);
                    xdoc.DocumentElement.AppendChild(sn);
                }

                string sOKUserName = username.Replace(' ', '_');
                XmlNode pn = sn[sOKUserName];
                if (pn == null)
                {
                    pn = xdoc.CreateNode(XmlNodeType.Element, sOKUserName, null);
                    sn.AppendChild(pn);
                }
                pn.InnerText = DateTime.Now.Ticks.ToString();

                SaveDoc(xdoc);

            }
        }

        /// <summary>
        /// With Suspend set to 10, a record made 4 minutes ago returns true. At 11 minutes the
        /// record is removed, the file is saved and the method returns false. An unparsable
        /// timestamp counts as tick 0 and so has expired. An empty name or a missing record returns
        /// false.
        /// </summary>
        public bool UserSuspended(string username)
        {
            int minToSuspend = GetConfigInt("PASSWORDS", "Suspend", 0);
            if (minToSuspend == 0)
                return false;

            XmlDocument xdoc = OpenSettingsFile();
            if (xdoc != null)
            {
                XmlNode sn = xdoc.DocumentElement.SelectSingleNode("hackers");
                if (sn == null)
                    return false; // hmmm no hackers node so none are

                string sOKUserName = username.Replace(' ', '_');
                if (sOKUserName.Length == 0)
                    return false;

                XmlNode pn = sn[sOKUserName];

                if (pn == null)
                    return false;

                long ticks;
                if (!long.TryParse(pn.InnerText, out ticks))
                    ticks = 0;
                TimeSpan ts = TimeSpan.FromTicks(DateTime.Now.Ticks - ticks);
                if (ts.TotalMinutes > minToSuspend)
                {
                    // cleanup old, enough time has past - this will be called everytime they enter the wrong password
                    // but it will be true till time is up as required, in perhaps a better implementation
                    // suspended at this point for the remaining time but this is the simplest approach
                    sn.RemoveChild(pn);
                    SaveDoc(xdoc);
                    return false;
                }

                return true; // is too soon to retry
            }
            return true;
        }

        string msFilename = "";
        string msBackupFilename = "";

        /// <summary>
        /// Holds the document between SetConfigString calls. Once a save clears tempDocLoaded, the
        /// next call reloads the file from disk.
        /// </summary>
        XmlDocument xmlTempDoc;
        bool tempDocLoaded;

    }
}
