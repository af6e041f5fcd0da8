/*
 * Scans the XML files in FormMain.m_sTclPath for ScriptManifest documents and keeps one
 * "title|version|created" string per qualifying manifest in id, rebuilt by each Refresh call
 * starting from the constructor. The other methods split or search these pipe-joined entries.
 * GetVersions formats them for display, GetVersion and GetVersionAndDate look up one script by
 * title, and GetCPVVersion trims a version to its first two dot-separated parts. GetDate reads the
 * trailing created field as a dd-MM-yy date.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace CPTester
{
    //Record of loaded scripts and versions
    public class ScriptVersions
    {
        /// <summary>
        /// One pipe-joined entry per manifest, replaced as a whole array on each Refresh.
        /// </summary>
        public string[] id;
        public string[] date;

        public ScriptVersions()
        {
            Refresh();
        }
        public void Refresh()
        {
            ArrayList IDs = new ArrayList();
            DirectoryInfo di = new DirectoryInfo(FormMain.m_sTclPath);
            FileInfo[] fi = di.GetFiles("*.xml");
            // A single XmlDocument is reused, since each Load replaces its previous content.
            XmlDocument doc = new XmlDocument();
            XmlNode n;
            foreach (FileInfo f in fi)
            {
                string s = string.Empty;
                // Any file that fails to load or query is skipped by the empty catch, so one bad
                // file does not stop the scan.
                try
                {
                    doc.Load(f.FullName);
                    if (doc.DocumentElement.Name == "ScriptManifest")
                    {
                        n = doc.DocumentElement.SelectSingleNode("Header/title");
                        if (n != null)
                        {
                            s = n.InnerText;
                            n = doc.DocumentElement.SelectSingleNode("Header/version");
                            if (n != null)
                            {
                                s += "|" + n.InnerText;
                                n = doc.DocumentElement.SelectSingleNode("Header/created");
                                if (n != null)
                                {
                                    // An entry is added only when title, version and created are
                                    // all present.
                                    IDs.Add(s + "|" + n.InnerText);
                                }
                            }
                        }
                    }
                }
                catch
                {}
            }
            id = (string[])IDs.ToArray(typeof(string));
        }
        public string GetVersions()
        {
            // Defaults to one script per line, without dates.
            return GetVersions("\r\n", false);
        }
        public string GetVersions(string separator, bool addDate)
        {
            string versions = string.Empty;
            for (int i = 0; i < id.Length; i++)
            {
                // For "Title|1.2|05-03-21" the last pipe is cut off, giving "Title|1.2", and the
                // replace turns that into "Title v1.2".
                int l = id[i].LastIndexOf('|');
                versions += id[i].Substring(0, l).Replace("|", " v");
                if (addDate)
                {
                    versions += " (" + this.GetDate(id[i]).ToShortDateString() + ")";
                }
                if (i < id.Length - 1)
                {
                    versions += separator;
                }
            }
            return versions;
        }
        /// <summary>
        /// Returns the raw entries, each followed by the separator.
        /// </summary>
        public string GetVersions(string separator)
        {
            string versions = string.Empty;

            for (int i = 0; i < id.Length; i++)
            {
                versions += id[i] + separator;
            }
            if (versions.Length > 0)
            {
                // Drops one character, which removes the trailing separator when it is a single
                // character.
                versions = versions.Remove(versions.Length - 1);
            }
            return versions;
        }
        public string GetVersion(string ident)
        {
            string version = string.Empty;

            for (int i = 0; i < id.Length; i++)
            {
                // This is a case-sensitive prefix match, so the first entry whose title begins
                // with ident wins.
                if (id[i].StartsWith(ident))
                {
                    string[] data = id[i].Split('|');
                    // Three fields are title|version|created, so the version is at index 1;
                    // otherwise it is read from index 2.
                    if (data.Length == 3)
                    {
                        version = data[1];
                    }
                    else
                    {
                        version = data[2];
                    }
                    break;
                }
            }
            return version;
        }
        //Basic Version retrieval
        public string GetVersionAndDate(string ident, out DateTime? date)
        {
            date = null;
            string version = string.Empty;
            string s = string.Empty;
            for (int i = 0; i < id.Length; i++)
            {
                string[] data = id[i].Split('|');
                // Unlike GetVersion, this needs the whole title to match, ignoring case.
                if (data.Length > 0 && ident.ToLower() == data[0].ToLower())
                 {
                    if (data.Length == 3)
                    {
                        version = data[1];
                        s = data[2];
                    }
                    else
                    {
                        version = data[2];
                        s = data[3];
                    }
                    // ParseExact throws FormatException unless created is exactly dd-MM-yy, so
                    // "05-03-21" gives 5 March 2021.
                    date = DateTime.ParseExact(s, "dd-MM-yy", System.Globalization.CultureInfo.InvariantCulture);
                    break;
                }
            }
            return version;
        }
        // Return the CPV version in deteminant form
        public string GetCPVVersion()
        {
            // Get CPV version
            string cpvVersion = GetVersion("CPV");

            // each version has the four-digit format of this:
            //  x.xxx.xxx.r
            // Only the part before the second '.' is kept, as the later numbers might change
            int i = cpvVersion.IndexOf('.');
            if (i > 0)
            {
                i = cpvVersion.IndexOf('.', i + 1);
            }
            if (i > 0)
            {
                cpvVersion = cpvVersion.Substring(0, i);
            }
            return cpvVersion;
        }
        private DateTime GetDate(string entry)
        {
            // If no usable created field is found, the fallback yields 1 January 2000.
            string dS = "01-01-00";
            int i = entry.LastIndexOf('|');
            if (i > 0)
            {
                // At least eight characters must follow the last pipe before they are taken as the
                // date.
                if (entry.Length - i > 8)
                {
                    dS = entry.Substring(i + 1);
                }
            }
            int day;
            // Each two-digit part that fails to parse falls back to its default on its own.
            if (!int.TryParse(dS.Substring(0, 2), out day))
            {
                day = 1;
            }
            int month;
            if (!int.TryParse(dS.Substring(3, 2), out month))
            {
                month = 1;
            }
            int year;
            if (!int.TryParse(dS.Substring(6, 2), out year))
            {
                year = 0;
            }
            // The two-digit year is taken as 2000 to 2099.
            return new DateTime(year + 2000, month, day);
        }
        public bool CheckName(string entry)
        {
            for (int i = 0; i < id.Length; i++)
            {
                string[] data = id[i].Split('|');
                // Only entries with more than three fields are checked, and the match is on their
                // second field, ignoring case.
                if (data.Length > 3 && entry.ToLower() == data[1].ToLower())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
