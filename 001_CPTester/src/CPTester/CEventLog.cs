/*
 * Keeps one event log file per day, where each entry is a line of comma-separated fields: sequence
 * number, event code, short time and quoted info. Each line is enciphered in 8-byte Triple DES
 * blocks and written as hex. The first constructor purges old .log, .txt and .lge files and
 * prepares for writing, while the second opens a remote folder read-only, which makes LogEvent do
 * nothing. Reading goes through OpenEventFile and then ReadEvent or GetEvent, which undo the block
 * cipher and any inner scrambling of the info field; ReadEvent also checks sequence numbers
 * against lastSequenceRead. RetrieveCardTests folds a day's events into pass/fail card records,
 * WriteTestReport and WriteTestReportCsv pour those records into template files, and
 * OutputDailyReports runs the report writers for every day since the last one written.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;


namespace CPTester
{
    /// <summary>
    /// Daily event log with scrambled entries, and card test reports built from it.
    /// </summary>
    public class CEventLog
    {
        /// <summary>
        /// One tested card as gathered by RetrieveCardTests: the card id, the time field from its
        /// pass or fail entry, the user and profile current at that moment, the saved file name if
        /// a matching save entry followed, and whether the result was a fail.
        /// </summary>
        public struct CardTestData
        {
            public string cardId;
            public string time;
            public string user;
            public string profile;
            public string saveFile;
            public bool failed;
        };

        /// <summary>
        /// Set to true only by the remote constructor; while true, LogEvent writes nothing and
        /// WriteTextLog prints a fixed remote title instead of product and version.
        /// </summary>
        private bool readOnly = false;                      // is log being read only (no failsafe with seq nos etc)
        private string logFolder;                     // log folder, contains daily log files
        /// <summary>
        /// Read only by Scramble, which takes the current value as its start seed and then moves it
        /// up by one, wrapping from 255 back to 0.
        /// </summary>
        private int seedCounter = 0;                        // count down seed for next scambling encryption
        
        /// <summary>
        /// A file is purged when its creation time is earlier than purgeDays days before now, so
        /// purgeDays 30 removes anything created more than 30 days ago. Writing always targets
        /// FormMain.m_sLogPath.
        /// </summary>
        public CEventLog(int purgeDays)                                 // normal constructor, setup logfile
        {
            DateTime purgeDate = DateTime.Now - new TimeSpan(purgeDays, 0, 0, 0);


            logFolder = FormMain.m_sLogPath;

            DirectoryInfo dir = new DirectoryInfo(logFolder); ;
            FileInfo[] files = dir.GetFiles("*.log");

            for (int i = 0; i < files.Length; i++)
            {
                // install.log is deleted on every start whatever its age.
                if ((files[i].CreationTime < purgeDate) || (files[i].Name == "install.log"))
                    files[i].Delete();
            }

            files = dir.GetFiles("*.txt");

            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].CreationTime < purgeDate)
                    files[i].Delete();
            }


            files = dir.GetFiles("*.lge");

            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].CreationTime < purgeDate)
                    files[i].Delete();
            }

            readOnly = false;
            seedCounter = 0;
            // -1 tells LogEvent that today's file has not been looked at yet, so its first call
            // resumes numbering from the file.
            sequence = -1;
            lastSequenceRead = -1;

        }

        /// <summary>
        /// No purge happens here and sequence is left unset, because readOnly stops LogEvent before
        /// it would use it; only the reading methods touch logFolder.
        /// </summary>
        public CEventLog(string remotePath)                         // read only constuctor for opening event logs on remote connections
        {
            logFolder = remotePath;
            readOnly = true;
            lastSequenceRead = -1;
        }


        /// <summary>
        /// Next number to write: -1 until LogEvent first runs, and 0 again after a day change.
        /// </summary>
        private int sequence;                               // sequence no for integrity
        /// <summary>
        /// Last sequence number ReadEvent accepted; -1 means the first entry is expected to be 0.
        /// </summary>
        private int lastSequenceRead;
        /// <summary>
        /// Time of the previous write; only its day of month is compared, to notice a new day.
        /// </summary>
        private DateTime lastEntry;

        /// <summary>
        /// Each entry stores the member's numeric value as text, so the order here fixes the codes
        /// already on disk, e.g. ev_pass is 3, ev_card_save is 8 and ev_existing_user is 21.
        /// Inserting or reordering members would make old logs read as different events. The value
        /// is also the index into evtRef.
        /// </summary>
        public enum EventCode : byte
        {
            ev_none,
            ev_logon,
            ev_logoff,
            ev_pass,
            ev_fail,
            ev_pr_edit,
            ev_pr_create,
            ev_pr_delete,
            ev_card_save,
            ev_card_delete,
            ev_batch_open,
            ev_batch_close,
            ev_batch_delete,
            ev_new_user,
            ev_delete_user,
            ev_profile_loaded,
            ev_tested,
            ev_card_assigned,
            ev_card_unassigned,
            ev_card_abandoned,
            ev_login_fail,
            ev_existing_user
        }


        /// <summary>
        /// Message ids for FormMain.lang.GetMessage, indexed by event code, with one entry for each
        /// of the 22 EventCode members. ReadEvent only shows codes from 1 to Length - 1, so a new
        /// event code needs an entry here to be displayed.
        /// </summary>
        int[] evtRef = new int[] {0,        // unused code
                                91,92,93,94,95,         
                                96,97, 99, 100, 101,     
                                102,103,104,107,105,     
                                106,250,251,252,472,
                                506 };          

        /// <summary>
        /// Each call opens today's file, appends one enciphered line (two on the first write of a
        /// new file) and closes it again, so no handle stays open between events.
        /// </summary>
        public void LogEvent(EventCode happening, string info)  // log an event with code and additional info
        {
            if (!readOnly)
            {
                bool firstThisDay = false;
                DateTime now = DateTime.Now;
                string dayFilename = FormMain.m_sLogPath + @"\" + FileNameFromDate(now) + ".lge";
                StreamWriter logFile;

                // On the first call, numbering continues from today's file: the last line is
                // deciphered and its first field is parsed and incremented, so a last entry of
                // "17, 3, ..." gives 18.
                if (sequence < 0)       // get it for today, or start afresh
                {
                    if (!File.Exists(dayFilename))
                    {
                        logFile = File.CreateText(dayFilename);
                        sequence = 0;
                        firstThisDay = true;
                    }
                    else
                    {
                        string[] lines = File.ReadAllLines(dayFilename);

                        if (lines.Length > 0)
                        {
                            string[] parts = UnScrambleLine(lines[lines.Length - 1]).Split(',');

                            if (int.TryParse(parts[0], out sequence))
                            {
                                sequence++;
                            }
                            
                        }
                        logFile = File.AppendText(dayFilename);
                    }
                }
                else
                {
                    logFile = File.AppendText(dayFilename);

                    // The file name already follows the new date, so the new day's file gets fresh
                    // numbering from 0.
                    if (lastEntry.Day != now.Day)
                    {
                        sequence = 0;           // day changed so reset sequence
                    }
                }

                if (firstThisDay)
                {
                    // A new day's file opens with an ev_existing_user entry (code 21) numbered 0
                    // and naming the logged-on user. This lets RetrieveCardTests know the user for
                    // that day without a logon entry. The entry is left out when nobody is logged
                    // on.
                    if (FormMain.userlogin.GetCurrentUser().Length > 0)     // could be pre-logon error
                    {
                        logFile.WriteLine(ScrambleLine("0, 21, " + now.ToShortTimeString()
                                                                    + ", \"" + FormMain.userlogin.GetCurrentUser() + "\""));
                        sequence++;
                    }
                }

                // Plain form before enciphering, e.g. "5, 3, 14:02, \"ABC\"" for an ev_pass entry;
                // null info leaves the quotes empty.
                string completeLine = sequence + ", " + (byte)happening + ", " + now.ToShortTimeString() + ", \"";
                sequence++;

                if (info != null)
                    completeLine += info;

                completeLine += "\"";
                lastEntry = now;
                
                // The whole line goes through ScrambleLine, so the file holds only hex digits with
                // no commas, which is how GetEvent tells it apart from plain lines.
                logFile.WriteLine(ScrambleLine(completeLine));
                logFile.Close();

                return;
            }
        }

        /// <summary>
        /// The enciphered .lge file is preferred over a plain .log of the same day; null is
        /// returned when neither exists, and the caller must close the reader.
        /// </summary>
        public TextReader OpenEventFile(DateTime logDay)    // read only open for log files
        {
            string logName = logFolder + @"\" + FileNameFromDate(logDay);


            if (File.Exists(logName + ".lge"))
                return File.OpenText(logName + ".lge");
            else
                if (File.Exists(logName + ".log"))
                    return File.OpenText(logName + ".log");
                else
                    return null;
        }

        /// <summary>
        /// Builds one display line: an optional corruption warning, then the time, the message for
        /// the event code and the info. At end of file GetEvent yields an empty sequence and code
        /// 0, so this returns null, which ends the WriteTextLog loop.
        /// </summary>
        public string ReadEvent(TextReader logFile)        // read event from file as string (as for display)
        {
            string[] parts = GetEvent(logFile);
            int evNo = 0;
            int sequence = -1;
            string warning = string.Empty;

            // parts[2] is the event code field; int.TryParse copes with the leading space GetEvent
            // leaves on it.
            int.TryParse(parts[2], out evNo);

            if (parts[0].Length > 0)
            {
                int.TryParse(parts[0], out sequence);

                // Numbers must run on by one, so after 4, reading 7 gives the warning plus "2
                // entries missing". Unsequenced plain lines have an empty parts[0] and skip this
                // check.
                if (sequence < 0 || sequence != lastSequenceRead + 1)
                {
                    warning = "!! File Corruption Detected !!";

                    int missing = sequence - lastSequenceRead - 1;
                    
                    if (missing > 0)
                        warning += " " + missing + (missing > 1 ? " entries" : " entry") + " missing";
                }

                // Tracking jumps to the number just read, so a single gap raises a single warning
                // rather than one for every later line.
                lastSequenceRead = sequence;
            }
 
            if (evNo > 0 && evNo < evtRef.Length)       // 0 index = before logon, not displaynable
            {
                string code = parts[3];

                // Card save info is "cardId|savefile"; only the id part is shown.
                if (evNo == (byte)EventCode.ev_card_save)     // special case with saved file following identifier
                {
                    int ss = parts[3].IndexOf('|');

                    if (ss > 0)
                        code = parts[3].Substring(0, ss);
                }

                if (warning.Length > 0)
                    warning += "\n";

                return warning + parts[1] + " " + FormMain.lang.GetMessage(evtRef[evNo]) + code;
            }

            if (warning.Length > 0)
                return warning;

            return null;
        }

        /// <summary>
        /// Returns {sequence, time, code, info}. A line that is null or shorter than 5 characters
        /// gives a three-element array whose code slot is empty, so the code parses as 0 and
        /// callers stop there. A hex line has no comma, so IndexOf gives -1 and the line is
        /// deciphered and parsed with a sequence field. A line with a comma after its first
        /// character is parsed as the unsequenced format that starts with the code.
        /// </summary>
        public static string[] GetEvent(TextReader logFile)        // read event from file as parts
        {
            string line;
            string[] parts = new string[3] { "", "0", "" };

            line = logFile.ReadLine();

            if (line == null || line.Length < 5)
                return parts;

            int firstComma = line.IndexOf(',');

            if (firstComma < 1)     // might be scrambled
                return GetEvent(UnScrambleLine(line), true);
            else                    // no sequence
                return GetEvent(line, false);
        }

        /// <summary>
        /// Only the first commas are split on, so the info may hold commas of its own. For "5, 3,
        /// 14:02, \"x\"" with a sequence this gives parts[0] "5", parts[2] " 3", parts[1] " 14:02"
        /// and parts[3] " \"x\"". Without a sequence, the code comes first, then the time and the
        /// info.
        /// </summary>
        public static string[] GetEvent(string line, bool sequenceExpected)       // original sequenced log output/input
        {
            string[] parts = new string[4] { "", "", "0", "" };
            int start = line.IndexOf(',');
            
            if (start >= 0)
            {
                int end;

                if (sequenceExpected)
                {
                    parts[0] = line.Substring(0, start);
                    end = line.IndexOf(',', start + 1);
                    parts[2] = line.Substring(start + 1, end - start - 1);
                    start = end;
                }
                else
                {
                    parts[2] = line.Substring(0, start);
                }

                end = line.IndexOf(',', start + 1);

                if (end > start)
                {
                    parts[1] = line.Substring(start + 1, end - start - 1);
                    // The info field goes through UnScramble, which expands "#x" or "@@#" sections
                    // and leaves any other text as it is.
                    parts[3] = CEventLog.UnScramble(line.Substring(end + 1));
                }
                else
                {
                    parts[3] = CEventLog.UnScramble(line.Substring(start));
                }
            }

            return parts;
        }

        /// <summary>
        /// Renders a whole day as text: a header line, message 280, the serial number and location
        /// from settings, the long date, a blank line and one ReadEvent line per entry. Resetting
        /// lastSequenceRead makes the numbering check start at 0 for this file. An empty string is
        /// returned when the day has no file.
        /// </summary>
        public string WriteTextLog(DateTime logDay, CGeneralSettingsAccess genSet)
        {
            string line;
            TextReader evFile = OpenEventFile(logDay);
            lastSequenceRead = -1;

            if (evFile == null)
                return string.Empty;

            StringWriter outfile = new StringWriter();

            if (readOnly)
                outfile.Write("\nCPT/CAT Remote System");
            else
                outfile.Write("\n" + FormMain.productName + " " + FormMain.swVersionShown);

            outfile.WriteLine(" - " + FormMain.lang.GetMessage(280));
            outfile.WriteLine(FormMain.lang.GetMessage(54) + " " + genSet.GetConfigString("Installation", "SerialNo", "0/0")
                                  + " - " + FormMain.lang.GetMessage(53) + " " + genSet.GetConfigString("Installation", "Location", "Stolen"));

            outfile.WriteLine(logDay.ToLongDateString());
            outfile.WriteLine();

            line = ReadEvent(evFile);

            while (line != null)
            {
                outfile.WriteLine(line);
                line = ReadEvent(evFile);
            }

            outfile.Close();
            evFile.Close();

            return outfile.ToString();
        }

        /// <summary>
        /// Uses the current culture's short date with slashes and backslashes turned into '&amp;',
        /// so a "d/m/y" form becomes "d&amp;m&amp;y"; DateFromFilePath reverses this.
        /// </summary>
        public static string FileNameFromDate(DateTime date)
        {
            string filename = date.ToShortDateString();

            filename = filename.Replace(@"\", "&");
            return filename.Replace(@"/", "&");
        }

        /// <summary>
        /// Turns '&amp;' back into '/' and parses the name with the current culture; a name that
        /// does not parse yields today's date instead of failing.
        /// </summary>
        public static DateTime DateFromFilePath(string path)
        {
            DateTime date;
            string filename = Path.GetFileNameWithoutExtension(path);

            filename = filename.Replace('&', '/');

            if (DateTime.TryParse(filename, out date))
                return date;
            else
                return DateTime.Today;
        }

        /// <summary>
        /// Output is "#x", two hex digits of seed, two hex digits per character XORed with a seed
        /// that rises by one mod 256, then "#". With seed 0x10, "AB" gives 0x41^0x10 = 0x51 and
        /// 0x42^0x11 = 0x53, so "#x105153#". Only the low 8 bits of each character are kept.
        /// </summary>
        private string Scramble(string plain)       // generates cipehrtext string starting #xNN (where # is char) for seed/start value
        {                                           // decrypts by subtracting start value from first ciphertext and add 1 cyclically to seed for subsequents
            if (plain.Length < 1)                   // resets seed for each sentence so each can be individually decrypted without overview
                return "";

            StringBuilder outString = new StringBuilder(plain.Length * 2);

            int nextSeed = seedCounter;
                        
            outString.AppendFormat("#x{0:X2}", nextSeed);
            
            for (int i = 0; i < plain.Length; i++)
            {
                outString.AppendFormat("{0:X2}",(plain[i] ^ nextSeed) & 0xff);

                nextSeed++;

                if (nextSeed > 0xff)
                    nextSeed = 0;
            }

            outString.Append("#");

            // The next call starts one seed higher, wrapping from 255 to 0.
            if (++seedCounter > 0xff)
                seedCounter = 0;

            return outString.ToString();
        }

        /// <summary>
        /// Cuts the text into 8-byte blocks, pads the last block with 0x80, enciphers each block
        /// with Triple DES under the instance's two keys and appends 16 hex digits per block. A
        /// 20-character line thus becomes 3 blocks, or 48 digits; an empty line gives "".
        /// </summary>
        private string ScrambleLine(string plain)       // scramble few bytes and send through 3DES algorithm
        {
            byte[] block = new byte[8];
            byte[] output = new byte[8];
            int p = 0;
            string crypt = "";

            while (p < plain.Length)
            {
                int b = 0;

                while ((p < plain.Length) && (b < 8))
                {
                    // The byte cast keeps only the low 8 bits of each character.
                    block[b++] = (byte)plain[p++];
                }

                while (b < 8)
                {
                    block[b++] = 0x80;
                }

                // The key order (B, then A) has to match UnScrambleLine, or lines written here
                // cannot be read back.
                FormMain.crypt.TripleDes(block, out output, FormMain.currentInstance.encKeyB, FormMain.currentInstance.encKeyA, Crypto.DESFlags.DES_ENCRYPT);

                for (int i = 0; i < 8; i++)
                {
                    crypt += string.Format("{0:X2}", output[i]);
                }
            }

            return crypt;
        }

        /// <summary>
        /// Static so that GetEvent can call it; it still depends on FormMain.crypt and the keys of
        /// FormMain.currentInstance. Each 8-byte block ends at its first 0x80 byte, which strips
        /// the padding.
        /// </summary>
        private static string UnScrambleLine(string cipher)     // reads scrambled line 8 bytes at a time
        {
            byte[] block = new byte[8];
            byte[] output;
            int p = 0;
            string plain = "";

            // The loop only runs while 16 digits remain, so a line of 48 digits is read at p = 0,
            // 16 and 32, and a trailing part shorter than 16 digits is ignored.
            while (p < cipher.Length - 15)
            {
                output = TclInterpreter.Hex2Binary(cipher.Substring(p, 16), 8, "00");
                FormMain.crypt.TripleDes(output, out block, FormMain.currentInstance.encKeyB, FormMain.currentInstance.encKeyA, Crypto.DESFlags.DES_DECRYPT);

                for (int i = 0; i < 8; i++)
                {
                    if (block[i] == 0x80)
                        break;

                    plain += (char)block[i];
                }

                p += 16;
            }

            return plain;
        }

        /// <summary>
        /// Text before "#x" is kept, two hex digits give the seed, pairs up to the next '#' (or the
        /// end) are XORed with the rising seed, and text after that '#' is appended. So "id
        /// #x105153# tail" gives "id AB tail". Only the first section is expanded, and an empty
        /// section returns "", which drops the surrounding text as well.
        /// </summary>
        private static string UnScramble(string raw)        // expand scrambled layers into text string
        {
            int section = raw.IndexOf("#x");

            if (section < 0)
            {
                // Text without "#x" but with "@@#" is in the older format and goes to
                // OldUnScramble; anything else is returned unchanged.
                if (raw.IndexOf("@@#") >= 0)
                    return OldUnScramble(raw);

                return raw;
            }

            string plain = raw.Substring(0, section);

            section += 2;

            byte[] xData = TclInterpreter.Hex2Binary(raw.Substring(section, 2), 1, "00");

            section += 2;

            int seed = xData[0];

            int end = raw.IndexOf("#", section);

            if (end < 0)
                end = raw.Length;

            if (end <= section)
                return "";

            for (int p = section; p < end; p += 2)
            {
                xData = TclInterpreter.Hex2Binary(raw.Substring(p, 2), 1, "00");

                int c = xData[0];

                plain += (char)((c ^ seed) & 0xff);
                seed++;

                if (seed > 0xff)
                    seed = 0;
            }

            if (end + 1 < raw.Length)
                plain += raw.Substring(end + 1);

            return plain;
        }

        /// <summary>
        /// After "@@#", one character's low 4 bits give a shift, the mask starts at 1 &lt;&lt;
        /// shift and is doubled per character, going back to 1 once it passes 0x7f, and the section
        /// ends at "#@@". A shift character of '2' gives masks 4, 8, 16, 32, 64 and then 1. Text
        /// after "#@@" is appended.
        /// </summary>
        private static string OldUnScramble(string raw)        // expand scrambled layers into text string
        {
            int section = raw.IndexOf("@@#");

            if (section < 0)            // seems its not scrambled
                return raw;

            string plain = raw.Substring(0, section);

            section += 3;

            int rol = raw[section++] & 0x0f;

            int end = raw.IndexOf("#@@", section);

            if (end < 0)
                end = raw.Length;

            if (end <= section)
                return "";

            byte seed = (byte)(1 << rol);        // decode the section

            for (int i = section; i < end; i++)
            {                                                                                 
                plain += (char)((byte)raw[i] ^ seed);
              
                seed <<= 1;

                if (seed > 0x7f)
                    seed = 1;
            }

            if (end + 3 < raw.Length)
                plain += raw.Substring(end + 3);        

            return plain;
        }

        /// <summary>
        /// Walks a day's entries in order while tracking the current user (set by logon or
        /// existing-user entries, reset to "?" on logoff) and the current profile (set by
        /// profile-loaded entries). Each pass or fail opens a pending card. A following save entry
        /// with the same id adds the file name and commits the card. The next pass or fail, or the
        /// end of the log, commits a pending card without a file. The loop stops at the first entry
        /// whose code does not parse to a positive number.
        /// </summary>
        public static CardTestData[] RetrieveCardTests(string logFilePath)
        {
            CardTestData card;
            ArrayList cardList = new ArrayList();
            // Removes the spaces and quotes GetEvent leaves around fields.
            char[] trimTrio = { ' ', '\"'};
            string[] line;
            string lastUser = "?", lastProfile = "?";

            TextReader logFile = File.OpenText(logFilePath);

            if (logFile == null)
                return (CardTestData[])(cardList.ToArray(typeof(CardTestData)));

            // CardTestData is a struct, so every Add stores a boxed copy and later changes to card
            // do not alter records already in the list.
            card.cardId = "?";
            card.profile = "?";
            card.user = "?";
            card.time = "00:00";
            card.saveFile = "";
            card.failed = false;

            int evid = 0;
            bool newCard = false;

            line = GetEvent(logFile);           // get fullset

            while (int.TryParse(line[2], out evid) && evid > 0)
            {
                switch ((CEventLog.EventCode)(byte)evid)
                {
                    case CEventLog.EventCode.ev_existing_user:
                    case CEventLog.EventCode.ev_logon:
                        lastUser = line[3].Trim(trimTrio);
                        break;

                    case CEventLog.EventCode.ev_logoff:
                        lastUser = "?";
                        break;

                    case CEventLog.EventCode.ev_profile_loaded:
                        lastProfile = line[3].Trim(trimTrio);
                        break;

                    case CEventLog.EventCode.ev_pass:
                    case CEventLog.EventCode.ev_fail:
                        // The previous card had no save entry; it is committed before its fields
                        // are overwritten.
                        if (newCard == true)            // no files
                            cardList.Add(card);

                        card.time = line[1];
                        card.failed = ((byte)evid == (byte)CEventLog.EventCode.ev_fail);
                        card.cardId = line[3].Trim(trimTrio);
                        card.saveFile = "";
                        card.user = lastUser;
                        card.profile = lastProfile;
                        newCard = true;
                        break;

                    case CEventLog.EventCode.ev_card_save:

                        if (newCard == true)
                        {
                            string[] parts = line[3].Trim(trimTrio).Split('|');

                            // A save whose id differs from the pending card is ignored, and the
                            // card stays pending.
                            if (card.cardId == parts[0])
                            {
                                if (parts.Length > 1)
                                    card.saveFile = parts[1];

                                cardList.Add(card);
                                newCard = false;
                            }
                        }

                        break;
                }

                line = GetEvent(logFile);               // also converts further scrambling
            } 

            if (newCard == true)            // left off without save
                cardList.Add(card);

            logFile.Close();

            return (CardTestData[])(cardList.ToArray(typeof(CardTestData)));
        }

        /// <summary>
        /// Copies the template dailytemp.htm line by line, replacing the first "$$CODE$" token on
        /// each line; an unknown code is replaced by its own name. The line holding $$REPEAT$ is
        /// dropped and ends the header. The lines after it, up to the ENDREPEAT line, form a block
        /// that is written once per card with $$CARDID$, $$WHEN$, $$PROFILE$, $$RESULT$ and $$USER$
        /// filled in. The rest of the template is then copied unchanged.
        /// </summary>
        public static void WriteTestReport(string logFilePath, string htmlFilePath, bool linkToSavedCards)
        {
            int i, start;
            string code, str = string.Empty;     // replacement

            TextReader rawHtml = File.OpenText(FormMain.m_sHtmlPath + @"\dailytemp.htm");
            CardTestData[] cards = RetrieveCardTests(logFilePath);

            StreamWriter outFile = File.CreateText(htmlFilePath);

            string line = rawHtml.ReadLine();

            while (line != null)
            {
                if (line.Contains("$$"))        // insert replacements
                {
                    start = line.IndexOf("$$");
                    // The code runs to the first '$' after "$$", so "$$TESTS$" gives "TESTS".
                    int end = line.IndexOf('$', start + 2);

                    code = line.Substring(start + 2, end - start - 2);

                    switch (code)
                    {
                        case "PRODUCT":
                            str = FormMain.productName;
                            break;

                        case "DATE":
                            string dayFile = Path.GetFileNameWithoutExtension(logFilePath);
                            // The date comes from the log file name with '&' turned back into '/';
                            // unlike DateFromFilePath, there is no fallback to today.
                            DateTime logDay = DateTime.Parse(dayFile.Replace('&', '/'));
                            str = logDay.ToShortDateString();
                            break;

                        case "SERIAL":
                            str = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0");
                            break;

                        case "SWVER":
                            str = FormMain.swVersion;
                            break;

                        case "TESTS":
                            str = cards.Length.ToString();
                            break;

                        case "FAILED":
                            int failed = 0;

                            for (i = 0; i < cards.Length; i++)
                            {
                                if (cards[i].failed == true)
                                    failed++;
                            }

                            str = failed.ToString();
                            break;

                        case "REPEAT":

                            // Null both ends the header loop and keeps the REPEAT line itself out
                            // of the output.
                            line = null;

                            break;                      // null makes sure line is not output as well

                        default:
                            str = code;
                            break;
                    }

                    if (line != null)
                        outFile.WriteLine(line.Replace("$$" + code + "$", str));
                }
                else
                {
                    outFile.WriteLine(line);
                }

                if (line != null)
                    line = rawHtml.ReadLine();
            }

            // Reads the first line of the repeat block.
            if (line == null)
                line = rawHtml.ReadLine();  // starting repeat

            string repeatline = line;
            line = rawHtml.ReadLine();

            // Block lines are joined with "\n"; the ENDREPEAT line is consumed and not written.
            while (line.Contains("ENDREPEAT") == false)
            {
                repeatline = repeatline + "\n" + line;
                line = rawHtml.ReadLine();
                if (line == null)   // shouldnt happen
                    break;
            }

            // add carIds 

            i = 1;

            for (int card = 0; card < cards.Length; card++)
            {
                string nextLine;
                

                // The link, with its "saved:" prefix, is only made when the saved file name is
                // longer than four characters; otherwise the plain id is used.
                if (linkToSavedCards && cards[card].saveFile.Length > 4)
                {
                    nextLine = repeatline.Replace("$$CARDID$", "<a href=\"saved:" + cards[card].saveFile + "\">" + cards[card].cardId + "</a>");
                }
                else
                {
                    nextLine = repeatline.Replace("$$CARDID$", cards[card].cardId);
                }

                nextLine = nextLine.Replace("$$WHEN$", cards[card].time);
                // The stored profile path is reduced to a display name by ProfileDefinition.
                nextLine = nextLine.Replace("$$PROFILE$", ProfileDefinition.GetProfileNameFromPath(cards[card].profile));

                if (cards[card].failed == true)
                    nextLine = nextLine.Replace("$$RESULT$", @"<font color=""#800000"" size=""3"" face=""Arial"">Fail</font>");
                else
                    nextLine = nextLine.Replace("$$RESULT$", @"<font color=""#008000"" size=""3"" face=""Arial"">Pass</font>");

                outFile.WriteLine(nextLine.Replace("$$USER$", cards[card].user));
            }

            // Writes out everything in the template after the ENDREPEAT line.
            outFile.WriteLine(rawHtml.ReadToEnd());
            rawHtml.Close();
            outFile.Close();
        }

        /// <summary>
        /// Follows the same template steps as WriteTestReport but reads dailytemp.csv, writes plain
        /// ids, and writes the words Pass or Fail where the HTML report uses coloured markup.
        /// </summary>
        public static void WriteTestReportCsv(string logFilePath, string csvFilePath)
        {
            int i, start;
            string code, str = string.Empty;     // replacement

            TextReader rawHtml = File.OpenText(FormMain.m_sHtmlPath + @"\dailytemp.csv");
            CardTestData[] cards = RetrieveCardTests(logFilePath);

            StreamWriter outFile = File.CreateText(csvFilePath);

            string line = rawHtml.ReadLine();

            while (line != null)
            {
                if (line.Contains("$$"))        // insert replacements
                {
                    start = line.IndexOf("$$");
                    int end = line.IndexOf('$', start + 2);

                    code = line.Substring(start + 2, end - start - 2);

                    switch (code)
                    {
                        case "PRODUCT":
                            str = FormMain.productName;
                            break;
                        case "DATE":
                            string dayFile = Path.GetFileNameWithoutExtension(logFilePath);
                            DateTime logDay = DateTime.Parse(dayFile.Replace('&', '/'));
                            str = logDay.ToShortDateString();
                            break;

                        case "SERIAL":
                            str = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0");
                            break;

                        case "SWVER":
                            str = FormMain.swVersion;
                            break;

                        case "TESTS":
                            str = cards.Length.ToString();
                            break;

                        case "FAILED":
                            int failed = 0;

                            for (i = 0; i < cards.Length; i++)
                            {
                                if (cards[i].failed == true)
                                    failed++;
                            }

                            str = failed.ToString();
                            break;

                        case "REPEAT":

                            line = null;

                            break;                      // null makes sure line is not output as well

                        default:
                            str = code;
                            break;
                    }

                    if (line != null)
                        outFile.WriteLine(line.Replace("$$" + code + "$", str));
                }
                else
                {
                    outFile.WriteLine(line);
                }

                if (line != null)
                    line = rawHtml.ReadLine();
            }

            if (line == null)
                line = rawHtml.ReadLine();  // starting repeat

            string repeatline = line;
            line = rawHtml.ReadLine();

            while (line.Contains("ENDREPEAT") == false)
            {
                repeatline = repeatline + "\n" + line;
                line = rawHtml.ReadLine();
                if (line == null)   // shouldnt happen
                    break;
            }

            // add carIds 

            i = 1;

            for (int card = 0; card < cards.Length; card++)
            {
                string nextLine = repeatline.Replace("$$CARDID$", cards[card].cardId);

                nextLine = nextLine.Replace("$$WHEN$", cards[card].time);
                nextLine = nextLine.Replace("$$PROFILE$", ProfileDefinition.GetProfileNameFromPath(cards[card].profile));

                if (cards[card].failed == true)
                    nextLine = nextLine.Replace("$$RESULT$", "Fail");
                else
                    nextLine = nextLine.Replace("$$RESULT$", "Pass");

                outFile.WriteLine(nextLine.Replace("$$USER$", cards[card].user));
            }

            outFile.WriteLine(rawHtml.ReadToEnd());
            rawHtml.Close();
            outFile.Close();
        }

        /// <summary>
        /// Collects the .log and .lge files, orders them newest first by last write time and shows
        /// each one's long date in a FormListSelect dialog, with its FileInfo as the tag. Returns
        /// the chosen file's full path, or null on cancel. The date shown comes from the write
        /// time, not the file name.
        /// </summary>
        public static string SelectLogFile(string logFolder)
        {
            int i;
            DirectoryInfo dir = new DirectoryInfo(logFolder);
            FileInfo[] logsPlain = dir.GetFiles("*.log");
            FileInfo[] logsEncrypted = dir.GetFiles("*.lge");

            FileInfo[] logs = new FileInfo[logsPlain.Length + logsEncrypted.Length];

            logsPlain.CopyTo(logs, 0);
            logsEncrypted.CopyTo(logs, logsPlain.Length);

            string[] display = new string[logs.Length];
            DateTime[] stamps = new DateTime[logs.Length];

            for (i = 0; i < logs.Length; i++)
            {
                stamps[i] = logs[i].LastWriteTime;
            }

            // Sorting with stamps as keys reorders logs in step; reversing both arrays gives
            // newest first while keeping each pair aligned.
            Array.Sort(stamps, logs);
            Array.Reverse(logs);
            Array.Reverse(stamps);

            for (i = 0; i < logs.Length; i++)
            {
                display[i] = stamps[i].ToLongDateString();
            }

            FormListSelect list = new FormListSelect("Choose Date", display, logs, 0);

            if (list.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo f = (FileInfo)list.GetSelectedTag();
                return f.FullName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs for every day after lastWritten and before today, so a lastWritten three days back
        /// covers two days. Only days with an .lge file count. GENERAL/ReportType chooses HTML (0),
        /// CSV (1) or both (2); any other value writes no report.
        /// </summary>
        public static void OutputDailyReports(DateTime lastWritten, string destination)
        {
            DateTime td = DateTime.Today;
            TimeSpan oneDay = TimeSpan.FromHours(24);
            DateTime nextDate;

            nextDate = lastWritten + oneDay;
            int reportType = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "ReportType", 0);

            while (nextDate.Date < td.Date)
            {
                string filename = CEventLog.FileNameFromDate(nextDate);
                string logFilePath = FormMain.m_sLogPath + @"\" + filename + ".lge";

                if (File.Exists(logFilePath))
                {
                    // logo.gif is copied into the destination only when absent, so existing copies
                    // are never overwritten.
                    if (!File.Exists(destination + @"\logo.gif"))
                        File.Copy(FormMain.m_sHtmlPath + @"\logo.gif", destination + @"\logo.gif");

                    switch (reportType)
                    {
                        case 0: // html only
                            if (!Directory.Exists(destination + "html"))
                                Directory.CreateDirectory(destination + @"\html\");
                            CEventLog.WriteTestReport(logFilePath,
                                            destination + @"\html\" + filename + ".htm", false);
                            break;

                        case 1: // csv only
                            if (!Directory.Exists(destination + "csv"))
                                Directory.CreateDirectory(destination + @"\csv\");
                            CEventLog.WriteTestReportCsv(logFilePath,
                                            destination + @"\csv\" + filename + ".csv");
                            break;

                        case 2: // html and csv
                            if (!Directory.Exists(destination + "html"))
                                Directory.CreateDirectory(destination + @"\html\");
                            if (!Directory.Exists(destination + "csv"))
                                Directory.CreateDirectory(destination + @"\csv\");
                            CEventLog.WriteTestReport(logFilePath,
                                            destination + @"\html\" + filename + ".htm", false);
                            CEventLog.WriteTestReportCsv(logFilePath,
                                            destination + @"\csv\" + filename + ".csv");
                            break;
                    }
                }

                nextDate = nextDate + oneDay;
            }
        }
    }
}
