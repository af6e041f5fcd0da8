/*
 * Keeps a per-profile history of events in a Microsoft Access database reached through ODBC. The
 * constructor builds the connection string from the log folder and can delete old rows. LogEvent
 * inserts one row, and GetLogForProfile turns a profile's rows into readable text. Writes go
 * through Execute, which opens a new connection for each call and reports failures instead of
 * throwing.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace CPTester
{
    public class ProfileEventLog
    {
        /// <summary>
        /// This array is indexed by EventCode value and gives the language message id shown for
        /// each event; its eight entries line up with the eight codes, so for example ev_save (5)
        /// shows message 95.
        /// </summary>
        public static int[] evtRef = new int[] { 105, 95, 554, 0, 555, 95, 96, 0 };

        private string logFolder;
        private string connectString;

        public enum EventCode : byte { ev_selected = 0, ev_profile_edit = 1, ev_stage_edit = 2,
            ev_mode_edit=3, ev_autolist_edit=4, ev_save=5, ev_created=6, ev_auto_readerupdate=7}
       
        public ProfileEventLog(int purgeDays)
        {
            try
            {
                logFolder = FormMain.m_sLogPath;
                String datafile = logFolder + "ProfileLog.mdb";
                connectString = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + datafile + ";Uid=Admin;Pwd=;";

                // A purgeDays of zero or less keeps every row; otherwise the cutoff is now minus
                // that many days, passed as an OLE Automation date number.
                if (purgeDays > 0)
                {
                    DateTime when = DateTime.Now.Subtract(new TimeSpan(purgeDays, 0, 0, 0));
                    this.DeleteElementsBeforeDate(when.ToOADate());
                }
            }
            catch (Exception err)
            {
               string message = err.ToString();
               Program.ReportError("Profile Log Database Error:" + message, false);
            }
        }

        /// <summary>
        /// Values bind by position to the ? placeholders in the order given, because ODBC
        /// parameters are positional.
        /// </summary>
        private void Execute(string sql, params object[] values)
        {
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    connection.Open();
                    OdbcCommand command = new OdbcCommand(sql, connection);
                    foreach (object value in values)
                    {
                        command.Parameters.AddWithValue("?", value);
                    }
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception err)
            {
                // Errors are reported but not rethrown, so callers can't tell that a write failed.
                string message = err.ToString();
                Program.ReportError("Profile Log Database Error:" + message, false);
            }
        }

        public void LogEvent(EventCode happening, string name, string info)
        {
            // With no column list, the four values fill the table's columns in their defined
            // order; a null name or info is stored as an empty string.
            string sql = "INSERT INTO ProfileEventLog VALUES (?, ?, ?, ?);";
            Execute(sql, name ?? "", DateTime.Now.ToString(), (int)(byte)happening, info ?? "");
        }

        private void DeleteElementsBeforeDate(double when)
        {
            string sql = "DELETE FROM ProfileEventLog where DateSave < " + when + ";";
            // The number is formatted with the current culture, so a comma decimal separator, as
            // in 45000,25, is turned into 45000.25 for the SQL literal.
            sql = sql.Replace(',', '.');
            Execute(sql);
        }

        public string GetLogForProfile(string profile)
        {
            string selectString = "";
            int evtIdx = 95;
            string select = "SELECT DateSave, Event, Info FROM ProfileEventLog WHERE Scenario=?;";
           
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectString))
                {
                    OdbcCommand command = new OdbcCommand(select, connection);
                    command.Parameters.AddWithValue("?", profile ?? "");
                    connection.Open();
                    OdbcDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Rows with a null DateSave are skipped; each other row adds one line
                        // holding the date, the event message and the info text.
                        if (!reader.IsDBNull(0))
                        {
                            selectString += reader.GetDateTime(reader.GetOrdinal("DateSave")).ToString("dd-MMM-yyyy HH:mm");
                            // The stored code indexes evtRef, so a value outside 0 to 7 throws and
                            // ends the read.
                            evtIdx = reader.GetInt16(1);                           
                            selectString += " " + FormMain.lang.GetMessage(evtRef[evtIdx]);
                            selectString += " " + reader.GetString(2);
                            selectString += "\n";
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception) { }
            // Errors are swallowed, so the text gathered up to that point is returned, and it may
            // be empty.
            return selectString;
        }
    }
}
