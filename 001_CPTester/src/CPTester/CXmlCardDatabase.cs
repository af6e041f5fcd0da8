/*
 * Keeps card records in an XmlDocument whose root holds one child element per group, each group
 * holding "card" elements with PAN, DATESTORED, CARDPATH and INFO1 to INFO4 attributes. The
 * constructor picks the store. It loads cards.bnc through an encrypted reader, or cards.xml
 * through a held FileStream, and converts between the two to match FormMain.encryptCardIndex.
 * Failing those it tries the SavedCards copy under the application path or builds an empty Users
 * document, then normalises dates and purges old cards. Mutating methods edit the in-memory
 * document and call Save once a change is made; Dispose releases the plain-file handle.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

namespace CPTester {
    public class CXmlCardDatabase : CCardDatabase {

        #region Variables

        XmlDocument xmlDoc;
        XmlNode root;
        /// <summary>
        /// Copied once from FormMain.encryptCardIndex in the constructor; it decides which format
        /// Save writes and which way the constructor converts an existing file.
        /// </summary>
        bool encrypted;
        /// <summary>
        /// Used only for the plain cards.xml format and opened with FileShare.None, so the file
        /// stays locked against other opens while this object lives; Save rewrites through it and
        /// Dispose closes it.
        /// </summary>
        FileStream xFile;
        /// <summary>
        /// In encrypted mode this is the path Save writes to; during loading it follows whichever
        /// file was last tried.
        /// </summary>
        string msFilename = "";


        public CXmlCardDatabase(string workingdir): base(workingdir) {
            bool proceed = true;
            bool xmlnorm = true;

            encrypted = FormMain.encryptCardIndex;

            xmlDoc = new XmlDocument();

            // TickCount is in milliseconds, so attempts repeat for up to 15 seconds. Any exception
            // is reported, the handle is closed and the loop continues; the break below ends it
            // after the first attempt that throws nothing.
            int timeout_at = Environment.TickCount + 15000;

            while (Environment.TickCount < timeout_at) {
                try {

                    // An encrypted cards.bnc in the saved-file path is checked before cards.xml.
                    msFilename = msSavedFilePath + "\\cards.bnc";
                    if (File.Exists(msFilename)) {
                        StreamReader xmlstr = EncryptFileStream.GetEncryptedReader(msFilename);
                        xmlDoc.Load(xmlstr);
                        xmlstr.Close();
                        // Encryption is now off, so the encrypted file is deleted and its contents
                        // are re-saved as plain cards.xml through a new locked handle.
                        if (encrypted == false) {
                            File.Delete(msFilename);
                            // Load the Xml
                            msFilename = msSavedFilePath + "\\cards.xml";
                            xFile = File.Open(msFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            Save();
                        }
                        else {
                            // proceed matters only if the document still has no root below; false
                            // then selects the SavedCards fallback instead of creating a fresh
                            // store.
                            proceed = false;
                        }
                    }
                    else {
                        msFilename = msSavedFilePath + "\\cards.xml";
                        if (File.Exists(msFilename)) {
                            // Load the Xml
                            xFile = File.Open(msFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

                            // The document is read through the same locked handle that later
                            // writes go through.
                            xmlDoc.Load(xFile);
                            // reset the file ready for writes!
                            xFile.Seek(0, SeekOrigin.Begin);


                            // Encryption is now on, so the plain file is closed and deleted, and
                            // the document is re-saved encrypted as cards.bnc.
                            if (encrypted == true) {
                                xFile.Close();
                                File.Delete(msFilename);
                                msFilename = msSavedFilePath + "\\cards.bnc";
                                Save();
                            }
                            else {
                                xmlnorm = false;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    Program.ReportError(e.Message, false);
                    if (xFile != null) {
                        xFile.Close();
                        xFile = null;
                    }
                    continue;
                }
                break;
            }
            // The root is still missing when neither file existed in the saved path, or when every
            // attempt threw until the time limit ran out.
            if (xmlDoc.DocumentElement == null) {
                if (xmlnorm == true && proceed != false) {
                    // file does not exists, so create it now
                    msFilename = msSavedFilePath + (encrypted ? "\\cards.bnc" : "\\cards.xml");

                    XmlDeclaration xmldecl;
                    xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");

                    xmlDoc.AppendChild(xmldecl);

                    XmlElement el = xmlDoc.CreateElement("Users");

                    xmlDoc.AppendChild(el);

                    // OpenOrCreate creates an empty cards.xml now and keeps it locked, so later
                    // Saves have a handle to write into.
                    if (encrypted == false) {
                        xFile = File.Open(msFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    }
                }
                else {
                    // fall back to the copy in the application's SavedCards directory
                    msFilename = FormMain.m_sAppPath + "\\SavedCards\\cards.bnc";
                    // The same conversion rules as above are applied to the SavedCards copy, but
                    // without the retry loop, so exceptions here leave the constructor. If the
                    // .bnc is found while encryption is on, it is loaded and msFilename keeps
                    // pointing at it.
                    if (File.Exists(msFilename)) {
                        StreamReader xmlstr = EncryptFileStream.GetEncryptedReader(msFilename);
                        xmlDoc.Load(xmlstr);
                        xmlstr.Close();
                        if (encrypted == false) {
                            File.Delete(msFilename);
                            // Load the Xml
                            msFilename = FormMain.m_sAppPath + "\\SavedCards\\cards.xml";
                            xFile = File.Open(msFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            Save();
                        }
                    }
                    else {
                        msFilename = FormMain.m_sAppPath + "\\SavedCards\\cards.xml";
                        if (File.Exists(msFilename)) {
                            // Load the Xml
                            xFile = File.Open(msFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

                            xmlDoc.Load(xFile);
                            // reset the file ready for writes!
                            xFile.Seek(0, SeekOrigin.Begin);

                            if (encrypted == true) {
                                xFile.Close();
                                xFile.Dispose();
                                xFile = null;
                                File.Delete(msFilename);
                                msFilename = FormMain.m_sAppPath + "\\SavedCards\\cards.bnc";
                                Save();
                            }
                        }
                    }
                }
            }

            // Dates are converted before the purge so that double.TryParse below sees numeric
            // values.
            CheckAndConvertDates();

            // The purge age is in days, as the first TimeSpan argument; 0 or less disables
            // purging. For example, a value of 30 removes cards whose stored date is more than 30
            // days before now.
            int purgeTime = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "CardPurgeTime", 0);
            if (purgeTime > 0) {
                DateTime delWhen = DateTime.Now.Subtract(new TimeSpan(purgeTime, 0, 0, 0));

                string[] pathsToBeDeleted = DeleteElementsBeforeDate(delWhen.ToOADate());
                for (int i = 0; i < pathsToBeDeleted.Length; i++) {
                    // CARDPATH values are stored relative to FormMain.msMelveRelDir; only files
                    // that still exist are passed to Utilities.WipeFile.
                    string pathToBeDeleted = FormMain.msMelveRelDir + "\\" + pathsToBeDeleted[i];
                    if (File.Exists(pathToBeDeleted))
                        Utilities.WipeFile(pathToBeDeleted);
                }
            }
        }

        /// <summary>
        /// Closing the handle releases the FileShare.None lock on cards.xml.
        /// </summary>
        public override void Dispose() {
            if (xFile != null) {
                xFile.Close();
            }
        }
        #endregion

        #region "Public Static Variables"
        #endregion

        #region "Public Methods"

        ///////////////////////////////////////////////////////////////////////
        //
        // GetCardGroups returns an array of card groups (alloc 'n' idenif - AID 
        // merchants) in the database
        //
        ///////////////////////////////////////////////////////////////////////

        public override string[] GetCardGroups() {
            // Collects the names of the root's children in document order, and each name is a
            // group. It also refreshes the shared root field. On any exception the error is shown
            // in a message box and the names gathered so far are returned.
            ArrayList arr = new ArrayList();
            try {
                root = xmlDoc.DocumentElement;
                IEnumerator rootEnum = root.GetEnumerator();
                while (rootEnum.MoveNext()) {
                    XmlElement mneXmlElement = (XmlElement)rootEnum.Current;
                    arr.Add(mneXmlElement.Name);
                }
            }
            catch (Exception e) {
                string msg = e.ToString();
                MessageBox.Show(msg);
            }
            return (string[])arr.ToArray(typeof(string));
        }
        #endregion

        /// <summary>
        /// In encrypted mode the whole document is serialised to memory and written to msFilename
        /// through EncryptFileStream; ms.Length bounds the write because GetBuffer can be longer
        /// than the data.
        /// </summary>
        private void Save() {
            if (encrypted == true) {
                EncryptFileStream fstr = new EncryptFileStream();
                MemoryStream ms = new MemoryStream();
                xmlDoc.Save(ms);
                fstr.Open(msFilename);
                fstr.Write(ms.GetBuffer(), ms.Length);
                fstr.Close();
                ms.Close();
            }
            else {
                xmlDoc.Save(xFile);
                // note the file must be length 0 before the Save()
                xFile.SetLength(xFile.Position);
                xFile.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Returns the matching card's CARDPATH prefixed with msMelveRelDir, or an empty string
        /// when no card matches.
        /// </summary>
        public override string GetCardPathInGroupWithPANAndDS(string group, string pan, double datestored) {
            string path = "";
            XmlElement xmlel = null;
            xmlel = (XmlElement)GetCardInGroupWithPanAndDS(group, pan, datestored);
            if (xmlel != null) path = FormMain.msMelveRelDir + "\\" + xmlel.GetAttribute("CARDPATH");
            return path;
        }

        /// <summary>
        /// No check is made for an existing group with the same name, so a second call adds a
        /// duplicate element. group must be a valid XML element name, or CreateElement throws.
        /// </summary>
        public override void AddGroup(string group) {
            root = xmlDoc.DocumentElement;
            XmlElement xmlel = xmlDoc.CreateElement(group);
            root.AppendChild(xmlel);
            Save();
        }

        public override void AddCardToGroup(
            string group,
            string PAN,
            double date,
            string info1,
            string info2,
            string info3,
            string info4,
            string cardpath
            ) {

            // Only the first root child named group receives the card. If no such group exists,
            // the card is dropped and nothing is saved.
            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            while (rootEnum.MoveNext()) {
                XmlElement xmlel = (XmlElement)rootEnum.Current;
                string name = xmlel.Name;

                // Scroll through merchant_ids and compare our merchant_id to the elements
                if (name == group) {
                    // create a new element
                    XmlElement xmlel2 = xmlDoc.CreateElement("card");
                    // fill it in with the data
                    xmlel2.SetAttribute("PAN", FormMain.ConvertStringForXML(PAN, false));
                    // DATESTORED holds double.ToString() text, so lookups later match only when
                    // they are given a double that prints the same string.
                    xmlel2.SetAttribute("DATESTORED", date.ToString());
                    xmlel2.SetAttribute("CARDPATH", cardpath);
                    xmlel2.SetAttribute("INFO1", FormMain.ConvertStringForXML(info1, false));
                    xmlel2.SetAttribute("INFO2", FormMain.ConvertStringForXML(info2, false));
                    xmlel2.SetAttribute("INFO3", FormMain.ConvertStringForXML(info3, false));
                    xmlel2.SetAttribute("INFO4", FormMain.ConvertStringForXML(info4, false));
                    // add the element to the pointed at element.
                    xmlel.AppendChild(xmlel2);
                    // update the disk file
                    Save();
                    return;
                }
            }
        }

        /// <summary>
        /// card must be an element returned by GetCardInGroupWithPanAndDS on this same instance.
        /// DATESTORED and CARDPATH are left as they were, so a later lookup needs the new PAN
        /// together with the original date.
        /// </summary>
        public override void AmendCardData(
            object card,
            string PAN,
            string info1,
            string info2,
            string info3,
            string info4) {

            ((XmlElement)card).SetAttribute("PAN", FormMain.ConvertStringForXML(PAN, false));
            ((XmlElement)card).SetAttribute("INFO1", FormMain.ConvertStringForXML(info1, false));
            ((XmlElement)card).SetAttribute("INFO2", FormMain.ConvertStringForXML(info2, false));
            ((XmlElement)card).SetAttribute("INFO3", FormMain.ConvertStringForXML(info3, false));
            ((XmlElement)card).SetAttribute("INFO4", FormMain.ConvertStringForXML(info4, false));
            Save();
        }

        /// <summary>
        /// The PAN attribute is passed through FormMain.UnConvertStringForXML and compared with
        /// PAN, and DATESTORED is compared textually with DS.ToString(). The first match across
        /// every group with this name is returned, and null is returned when there is none.
        /// </summary>
        public override object GetCardInGroupWithPanAndDS(string group, string PAN, double DS) {
            XmlElement card = null;

            string pan_ds = DS.ToString();

            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            while (rootEnum.MoveNext()) {
                XmlElement xmlel = (XmlElement)rootEnum.Current;
                string name = xmlel.Name;

                // Scroll through group_ids and compare our merchant_id to the elements
                if (name == group) {
                    //get the elements in merchant_id where PAN == pan attribute

                    IEnumerator getEnum = xmlel.GetEnumerator();
                    while (getEnum.MoveNext()) {
                        card = (XmlElement)getEnum.Current;
                        if (FormMain.UnConvertStringForXML(
                            card.GetAttribute("PAN")) == PAN &&
                            card.GetAttribute("DATESTORED") == pan_ds) {
                            return card;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The break ends only the inner loop, so the first matching card is removed from each
        /// group with this name, with a Save after each removal. Stopping right after RemoveChild
        /// also keeps the enumerator from advancing over a child list that has just changed.
        /// </summary>
        public override void DeleteElementInGroupWithPanAndDS(string group, string PAN, double DS) {
            XmlElement card = null;


            string pan_ds = DS.ToString();

            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            while (rootEnum.MoveNext()) {
                XmlElement xmlel = (XmlElement)rootEnum.Current;
                string name = xmlel.Name;

                // Scroll through group_ids and compare our group_id to the elements
                if (name == group) {
                    //get the elements in group_id where PAN == pan attribute

                    IEnumerator getEnum = xmlel.GetEnumerator();
                    while (getEnum.MoveNext()) {
                        card = (XmlElement)getEnum.Current;
                        if (FormMain.UnConvertStringForXML(
                            card.GetAttribute("PAN")) == PAN &&
                            card.GetAttribute("DATESTORED") == pan_ds) {
                            xmlel.RemoveChild(card);
                            Save();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every card in every group and collects those whose DATESTORED parses to a number
        /// below when. A date that fails to parse counts as 0, so it falls below any positive
        /// cutoff.
        /// </summary>
        private string[] DeleteElementsBeforeDate(double when) {
            ArrayList delPaths = new ArrayList();
            ArrayList delCards = new ArrayList();

            XmlElement card = null;
            
            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            double checkDate;
            while (rootEnum.MoveNext()) {
                XmlElement xmlel = (XmlElement)rootEnum.Current;

                IEnumerator getEnum = xmlel.GetEnumerator();
                while (getEnum.MoveNext()) {
                    card = (XmlElement)getEnum.Current;
                    string cardDate = card.GetAttribute("DATESTORED");

                    if (double.TryParse(cardDate, out checkDate) == false)
                        checkDate = 0;

                    if (checkDate < when) {
                        delPaths.Add(card.GetAttribute("CARDPATH"));
                        delCards.Add(card);
                    }
                }
                // Removal waits until a group's scan is finished so that its child enumerator is
                // not advanced over a changed list.
                for (int i = 0; i < delCards.Count; i++) {
                    xmlel.RemoveChild((XmlNode)delCards[i]);
                }
                delCards.Clear();
            }
            // Writes once, and only if something was removed; the returned CARDPATH values are
            // raw, and the caller resolves and deletes the files.
            if (delPaths.Count > 0)
                Save();

            return (string[])delPaths.ToArray(typeof(string));
        }

        /// <summary>
        /// Each entry has the form PAN|DATESTORED|INFO1|INFO2|INFO3|INFO4, with the PAN and INFO
        /// values unconverted. Cards from every group with this name are included, and an unknown
        /// group gives an empty array.
        /// </summary>
        public override string[] GetCardsFromGroup(string group) {
            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            IEnumerator getEnum = null;
            string name = "";
            XmlElement xmlel = null;
            XmlElement card = null;
            ArrayList array = new ArrayList();

            while (rootEnum.MoveNext()) {
                xmlel = (XmlElement)rootEnum.Current;
                name = xmlel.Name;

                // Scroll through group_ids and compare our group_id to the elements
                if (name == group) {
                    //get the elements in group_id
                    getEnum = xmlel.GetEnumerator();
                    while (getEnum.MoveNext()) {
                        card = (XmlElement)getEnum.Current;
                        string str = FormMain.UnConvertStringForXML(card.GetAttribute("PAN"));
                        str += ("|" + card.GetAttribute("DATESTORED"));
                        str += ("|" + FormMain.UnConvertStringForXML(card.GetAttribute("INFO1")));
                        str += ("|" + FormMain.UnConvertStringForXML(card.GetAttribute("INFO2")));
                        str += ("|" + FormMain.UnConvertStringForXML(card.GetAttribute("INFO3")));
                        str += ("|" + FormMain.UnConvertStringForXML(card.GetAttribute("INFO4")));
                        array.Add(str);
                    }
                }
            }
            return (string[])array.ToArray(typeof(string));

        }
        /// <summary>
        /// Returns one raw CARDPATH per card, not prefixed with msMelveRelDir, in document order;
        /// CardCount depends on there being exactly one entry per card.
        /// </summary>
        public override string[] GetPathsFromGroup(string group) {
            root = xmlDoc.DocumentElement;
            IEnumerator rootEnum = root.GetEnumerator();
            IEnumerator getEnum = null;
            string name = "";
            XmlElement xmlel = null;
            XmlElement card = null;
            ArrayList array = new ArrayList();

            while (rootEnum.MoveNext()) {
                xmlel = (XmlElement)rootEnum.Current;
                name = xmlel.Name;

                // Scroll through group_ids and compare our group_id to the elements
                if (name == group) {
                    //get the elements in group_id
                    getEnum = xmlel.GetEnumerator();
                    while (getEnum.MoveNext()) {
                        card = (XmlElement)getEnum.Current;
                        array.Add(card.GetAttribute("CARDPATH"));
                    }
                }
            }
            return (string[])array.ToArray(typeof(string));
        }

        public override int CardCount(string group) {
            string[] cards = GetPathsFromGroup(group);
            return cards.Length;
        }

        public override string[] DeleteGroup(string _group) {
            // The name goes through HideSpaces first, and both the path lookup and the removal use
            // the converted name.
            string group = HideSpaces(_group);
            root = xmlDoc.DocumentElement;
            XmlElement xmlel = null;
            // The paths are gathered before the element is removed because they come from its
            // children. This method deletes no card files; it returns full paths for the caller to
            // delete.
            string[] paths = GetPathsFromGroup(group);
            string[] filenames = new string[paths.Length];
            for (int i = 0; i < filenames.Length; i++) {
                filenames[i] = FormMain.msMelveRelDir + "\\" + paths[i];
            }
            IEnumerator rootEnum = root.GetEnumerator();
            while (rootEnum.MoveNext()) {
                xmlel = (XmlElement)rootEnum.Current;
                if (xmlel.Name == group) {
                    root.RemoveChild(xmlel);
                    Save();
                    break;
                }
            }
            return filenames;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, and unlike DeleteGroup it does not pass the
        /// name through HideSpaces.
        /// </summary>
        public override bool DoesGroupExists(string group) {
            string[] groups = GetCardGroups();
            IEnumerator groupsEnum = groups.GetEnumerator();
            while (groupsEnum.MoveNext()) {
                if (((string)groupsEnum.Current) == group) return true;
            }
            return false;
        }

        //
        // Prior to v1.13.0 (started 18.03.08) the date was stored in a string which looked like
        // "4/22/2008 11:09:34 AM".  This has changed to store a double being the Date's OADate value.
        // As such for all pre v1.13.0 files the DATESTORE attribute needs to be modified.
        // As the card database is created of first application start the checking and fixing is done
        // when the database is created.
        //

        void CheckAndConvertDates() {
            // A DATESTORED containing a space, slash or colon is taken as text and replaced with
            // its OADate number, parsed in the current culture. At the first card without those
            // characters the method returns at once, skipping the remaining cards and the Save.
            IEnumerator rootEnum = xmlDoc.DocumentElement.GetEnumerator();

            while (rootEnum.MoveNext()) {
                XmlElement xmlel = (XmlElement)rootEnum.Current;
                IEnumerator cardEnum = xmlel.GetEnumerator();

                while (cardEnum.MoveNext()) {
                    XmlElement card = (XmlElement)cardEnum.Current;
                    XmlAttribute dateStored = card.GetAttributeNode("DATESTORED");
                    string str = dateStored.InnerText;

                    if (str.IndexOfAny(new char[] { ' ', '/', ':' }) >= 0) {
                        DateTime storedDate = DateTime.Parse(str);
                        double d = storedDate.ToOADate();
                        dateStored.InnerText = d.ToString();
                    }
                    else
                        return;
                }
            }

            // This is reached only when no numeric date was met, meaning every card was converted
            // or there were no cards, so even an empty store is rewritten.
            Save();
        }

  }
}
