/*
 * Stores and queries saved cards through an ODBC connection whose connection string and SQL
 * command texts are read from DBaseInfo.xml in the saved-file directory when the object is built.
 * Each operation takes the first command configured for its action, or every command for group
 * creation and deletion. It replaces placeholders such as ##GROUP##, ##CARDID## and ##DATE## with
 * quote-doubled text or invariant-culture numbers. The result then goes to one of three helpers,
 * each of which opens its own connection and reports errors in a message box instead of throwing.
 * Query rows come back as strings, with extra columns joined by '|'. Construction can also purge
 * entries older than a configured number of days and wipe their files.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using System.Xml;
using System.Collections;
using System.Data.Odbc;
using System.Globalization;

namespace CPTester
{
    public class CSqlCardDatabase : CCardDatabase
    {
        /// <summary>
        /// ODBC connection string taken from the "connection" element; every query or command opens
        /// a new connection with it.
        /// </summary>
        private string connectString;
        /// <summary>
        /// Each SQL array holds the texts of the "command" children of one XML element, in document
        /// order. Most operations read only index 0, so each of those elements needs at least one
        /// command child.
        /// </summary>
        private string[] SQLGetCardPath;
        private string[] SQLGetGroupList;
        private string[] SQLSaveCard;
        private string[] SQLUpdateCard;
        private string[] SQLGetCardList;
        private string[] SQLGetFileList;
        private string[] SQLGetCardCount;
        private string[] SQLDeleteGroup;
        private string[] SQLCreateGroup;
        private string[] SQLDeleteCard;
        private string[] SQLPurge;
        private string[] SQLOldFileList;

        /// <summary>
        /// Set to false when loading the description file or the purge step throws; SQL errors
        /// inside the helpers are shown and swallowed, so they do not clear it.
        /// </summary>
        public bool initOK;

        /// <summary>
        /// Selects the direct "command" children of the node and returns their inner text in order;
        /// a node with no such child gives an empty array, and a null node throws, which the
        /// constructor's catch turns into initOK = false.
        /// </summary>
        private string[] LoadCommands(XmlNode node)
        {
            XmlNodeList vals = node.SelectNodes("command");
            string[] results = new string[vals.Count];
            for (int line = 0; line < vals.Count; line++)
            {
                results[line] = vals[line].InnerText;
            }
            
            return results;
       }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null value is returned as null, and String.Replace with a null
        /// replacement removes the placeholder.
        /// </summary>
        private static string EscapeValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        public CSqlCardDatabase(string workingdir) :
            base(workingdir)
        {
            int i;
            string sqlDescFile = msSavedFilePath + @"\DBaseInfo.xml";
           initOK = true;

            XmlDocument infoFile = new XmlDocument();
            // With no resolver, the document loads without fetching external resources such as
            // DTDs.
            infoFile.XmlResolver = null;

            try
            {
                infoFile.Load(sqlDescFile);

                XmlNode node;

                // SelectSingleNode returns null for a missing element, so any missing section
                // makes InnerText or LoadCommands throw and ends construction with initOK false.
                node = infoFile.DocumentElement.SelectSingleNode("connection");
                connectString = node.InnerText;

                node = infoFile.DocumentElement.SelectSingleNode("SQLGetPath");
                SQLGetCardPath = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLGroups");
                SQLGetGroupList = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLSave");
                SQLSaveCard = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLAmend");
                SQLUpdateCard = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLList");
                SQLGetCardList = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLFiles");
                SQLGetFileList = LoadCommands(node);
                node = infoFile.DocumentElement.SelectSingleNode("SQLCount");
                SQLGetCardCount = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLDeleteGroup");
                SQLDeleteGroup = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLCreateGroup");
                SQLCreateGroup = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLDeleteCard");
                SQLDeleteCard = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLPurge");
                SQLPurge = LoadCommands(node);

                node = infoFile.DocumentElement.SelectSingleNode("SQLOldFiles");
                SQLOldFileList = LoadCommands(node);

                // CardPurgeTime is a number of days; zero, a negative value or the default of 0
                // turns purging off.
                int deleteAge = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "CardPurgeTime", 0);
                if (deleteAge > 0)
                {
                    // Example: with 30 days, the cutoff is 30 days before now, passed as an OLE
                    // Automation date (a double), which is the form used for ##DATE## throughout
                    // this class.
                    DateTime minDate = DateTime.Now.Subtract(new TimeSpan(deleteAge, 0, 0, 0));
                    // The returned names are relative to msMelveRelDir, which is why each is
                    // prefixed before the existence check.
                    string[] oldFileList = DeleteElementsBeforeDate(minDate.ToOADate());
                    for (i = 0; i < oldFileList.Length; ++i)
                    {
                        string fullname = FormMain.msMelveRelDir + "\\" + oldFileList[i];
                        if (File.Exists(fullname))
                        {
                            Utilities.WipeFile(fullname);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errmess = ex.ToString();
                MessageBox.Show(errmess);

                initOK = false;
            }
        }

        /// <summary>
        /// Builds one string per row: column 0, then each further column preceded by '|'. Trailing
        /// spaces are trimmed and NULL becomes empty, so a row ("G1  ", NULL, "42") gives "G1||42".
        /// On an error the message box is shown and the rows read so far are still returned.
        /// </summary>
        private string[] GetMultipleRows(string sql)
        {
            ArrayList results = new ArrayList();

            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(sql, connection);
                    connection.Open();

                    OdbcDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        string result;
                        if (dr.IsDBNull(0))
                        {
                            result = "";
                        }
                        else
                        {
                            result = dr.GetString(0).TrimEnd(' ');
                        }
                        for (int i = 1; i < dr.FieldCount; ++i)
                        {
                            result += "|";
                            if (!dr.IsDBNull(i))
                            {
                                result += dr.GetString(i).TrimEnd(' ');
                            }
                        }
                        results.Add(result);
                    }
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + sql, "SQL error");
            }

            return (string[])results.ToArray(typeof(string));
        }




        /// <summary>
        /// Returns column 0 of the first row with trailing spaces trimmed; it returns "" when there
        /// is no row, the value is NULL or the query fails.
        /// </summary>
        private string GetSingleRow(string sql)
        {
            String result = "";
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(sql, connection);
                    connection.Open();

                    OdbcDataReader dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            result = dr.GetString(0).TrimEnd(' ');
                        }
                    }
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + sql, "SQL error");
            }

            return result;
        }

        /// <summary>
        /// Runs a statement that returns no rows; a failure is shown and then ignored, so callers
        /// carry on with their next command.
        /// </summary>
        private void Execute(string sql)
        {
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(sql, connection);
                    connection.Open();

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + sql, "SQL error");
            }
        }

        public override string[] GetCardGroups()
        {
            return GetMultipleRows(SQLGetGroupList[0]);
        }

        /// <summary>
        /// Example: group "A", pan "123" and date 45000.5 fill the placeholders, and the invariant
        /// culture keeps '.' as the decimal separator on every locale. When no row matches, the
        /// result is msMelveRelDir followed by a bare backslash.
        /// </summary>
        public override string GetCardPathInGroupWithPANAndDS(string group, string pan, double datestored)
        {
            string path = SQLGetCardPath[0].Replace("##GROUP##", EscapeValue(group));
            path = path.Replace("##CARDID##", EscapeValue(pan));
            path = path.Replace("##DATE##", datestored.ToString(CultureInfo.InvariantCulture));

            return FormMain.msMelveRelDir + "\\" + GetSingleRow(path);
        }

        /// <summary>
        /// Runs each SQLCreateGroup command in order with the same group; a failing command does
        /// not stop the ones after it.
        /// </summary>
        public override void AddGroup(string group)
        {
            for (int i = 0; i < SQLCreateGroup.Length; i++)
            {
                Execute(SQLCreateGroup[i].Replace("##GROUP##", EscapeValue(group)));
            }
        }

        /// <summary>
        /// Only the first SQLSave command is used; the file path is stored as given, without the
        /// msMelveRelDir prefix.
        /// </summary>
        public override void AddCardToGroup(string group, string PAN, double date, string info1, string info2, string info3, string info4, string cardpath)
        {
            string command = SQLSaveCard[0].Replace("##GROUP##", EscapeValue(group));
            command = command.Replace("##CARDID##", EscapeValue(PAN));
            command = command.Replace("##DATE##", date.ToString(CultureInfo.InvariantCulture));
            command = command.Replace("##INFO1##", EscapeValue(info1));
            command = command.Replace("##INFO2##", EscapeValue(info2));
            command = command.Replace("##INFO3##", EscapeValue(info3));
            command = command.Replace("##INFO4##", EscapeValue(info4));
            command = command.Replace("##FILE##", EscapeValue(cardpath));
            Execute(command);
        }

        public override void AmendCardData(object card, string PAN, string info1, string info2, string info3, string info4)
        {
            // Card is of the form "group|serno|datestored" ...
            string[] names = ((string)card).Split('|');
            // The handle comes from GetCardInGroupWithPanAndDS, so names[1] is the stored PAN, and
            // it fills ##ID## while the new PAN fills ##CARDID##. This lets an amend change the
            // key. A handle with fewer than three '|' parts throws IndexOutOfRangeException.
            string command = SQLUpdateCard[0].Replace("##ID##", EscapeValue(names[1]));
            command = command.Replace("##GROUP##", EscapeValue(names[0]));
            // The date part is already invariant text from the handle, so it is escaped like any
            // other string and not reformatted.
            command = command.Replace("##DATE##", EscapeValue(names[2]));

            command = command.Replace("##CARDID##", EscapeValue(PAN));
            command = command.Replace("##INFO1##", EscapeValue(info1));
            command = command.Replace("##INFO2##", EscapeValue(info2));
            command = command.Replace("##INFO3##", EscapeValue(info3));
            command = command.Replace("##INFO4##", EscapeValue(info4));
            Execute(command);
        }

        public override object GetCardInGroupWithPanAndDS(string group, string PAN, double DS)
        {
            // The handle is only the key values joined by '|'; the database is not queried, so the
            // card may not exist.
            return group + "|" + PAN + "|" + DS.ToString(CultureInfo.InvariantCulture);
        }

        public override void DeleteElementInGroupWithPanAndDS(string group, string PAN, double DS)
        {
            String sql = SQLDeleteCard[0].Replace("##GROUP##", EscapeValue(group));
            sql = sql.Replace("##CARDID##", EscapeValue(PAN));
            sql = sql.Replace("##DATE##", DS.ToString(CultureInfo.InvariantCulture));

            Execute(sql);
        }

        /// <summary>
        /// For each group, the file names of rows older than the cutoff are read before SQLPurge
        /// deletes those rows. After the purge the names could no longer be found. Returns all
        /// names across groups in group order.
        /// </summary>
        private string[] DeleteElementsBeforeDate (double when)
        {
            ArrayList oldnames = new ArrayList();
            string[] groups = GetCardGroups();
            for (int i = 0; i < groups.Length; ++i)
            {
                string sql = SQLOldFileList[0].Replace("##GROUP##", EscapeValue(groups[i]));
                sql = sql.Replace("##DATE##", when.ToString(CultureInfo.InvariantCulture));
                string[] names = GetMultipleRows(sql);
                for (int j = 0; j < names.Length; ++j)
                {
                    oldnames.Add(names[j]);
                }
                sql = SQLPurge[0].Replace("##GROUP##", EscapeValue(groups[i]));
                sql = sql.Replace("##DATE##", when.ToString(CultureInfo.InvariantCulture));
                Execute(sql);
            }
            return (string[])oldnames.ToArray(typeof(string));
        }

        public override string[] GetCardsFromGroup(string group)
        {
            return GetMultipleRows(SQLGetCardList[0].Replace("##GROUP##", EscapeValue(group)));
        }

        public override string[] GetPathsFromGroup(string group)
        {
            return GetMultipleRows(SQLGetFileList[0].Replace("##GROUP##", EscapeValue(group)));
        }

        /// <summary>
        /// Reads column 0 of the first row as a 32-bit integer; the result is 0 when there is no
        /// row or the query fails.
        /// </summary>
        public override int CardCount(string group)
        {
            int result = 0;
            string sql = SQLGetCardCount[0].Replace("##GROUP##", EscapeValue(group));
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(sql, connection);
                    connection.Open();

                    OdbcDataReader dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        result = dr.GetInt32(0);
                    }
                    dr.Close();

                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + sql, "SQL error");
            }

            return result;
        }

        public override string[] DeleteGroup(string _group)
        {
            // The name passed through HideSpaces is used for both the file query and the delete
            // commands.
            string group = HideSpaces(_group);
            // Paths are collected before the rows are deleted; the files themselves are left on
            // disk and returned, prefixed with msMelveRelDir, for the caller to handle.
            string[] names = GetPathsFromGroup(group);
            string[] results = new string[names.Length];
            for (int i = 0; i < results.Length; ++i)
            {
                results[i] = FormMain.msMelveRelDir + "\\" + names[i];
            }

            for (int i = 0; i < SQLDeleteGroup.Length; ++i)
            {
                Execute(SQLDeleteGroup[i].Replace("##GROUP##", EscapeValue(group)));
            }

            return results;
        }

        /// <summary>
        /// Runs the group-list query and compares each trimmed column 0 with group by exact,
        /// case-sensitive equality. Unlike DeleteGroup, the name is not passed through HideSpaces
        /// first. A NULL group value makes GetString throw, which ends the scan with the result
        /// found so far.
        /// </summary>
        public override bool DoesGroupExists(string group)
        {
            bool result = false;

            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(SQLGetGroupList[0], connection);
                    connection.Open();
                    OdbcDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                        result |= dr.GetString(0).TrimEnd(' ') == group;
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n" + SQLGetGroupList[0], "SQL error");
            }

            return result;
        }
    }
}
