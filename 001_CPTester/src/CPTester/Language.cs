/*
 * Loads numbered message texts from a language file into a dictionary and hands them out by
 * number. The constructor picks the file from the configured name, then the current culture, then
 * English. It reads every line that starts with "$$", together with any continuation lines, and
 * keeps the first text for each number. GetMessage looks texts up, and one overload replaces the
 * ~, @ and ^ placeholders with values from FormMain. The chosen file name is kept in a static
 * field shared by all instances.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace CPTester
{
    public class Language
    {
        /// <summary>
        /// Message texts keyed by their number; the dictionary stays empty when no language file is
        /// found.
        /// </summary>
        Dictionary<int, string> txt;
        /// <summary>
        /// Placeholders that GetMessage(int) replaces.
        /// </summary>
        char[]specialSymbols = { '@', '~', '^' };

        // Sample entry from a Message File
        /*
                $$1022|
                Dialog text, which may
                span several lines.
                |
         */
        static string fname;

        public Language()
        {
            txt = new Dictionary<int, string>();

            string local = FormMain.m_sAppPath + @"\";
            fname = FormMain.mGenSetAccess.GetConfigString("GENERAL", "Language", "Auto");

            // Search order example: for culture "zh-CN" it tries the configured name, then
            // "zh-CNtext.txt", then "cntext.txt" after zh is replaced by cn and cut to two
            // characters, then "entext.txt". If none exists, the constructor returns with no
            // messages.
            if (!File.Exists(local + fname))
            {
                string culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                fname = culture + "text.txt";
                if (!File.Exists(local + fname))
                {
                    culture = culture.Replace(@"zh", @"cn");
                    if (culture.Length > 2)
                        fname = culture.Substring(0, 2) + @"text.txt";

                    if (!File.Exists(local + fname))
                    {
                        fname = @"entext.txt";
                        if (!File.Exists(local + fname))
                        {
                            return;
                        }
                    }
                }
            }

            TextReader tr = File.OpenText(local + fname);
            string str;
            string str1;
            int idx;
            int pos;
            int posEnd;

            str = tr.ReadLine();
            while (str != null)
            {
                // Only header lines starting with "$$" open an entry; other lines between entries
                // are skipped.
                if (str.StartsWith("$$"))
                {
                    // The number between "$$" and the first '|' must parse as an integer; a
                    // missing '|', a non-numeric number or a negative number makes idx negative,
                    // and the entry is ignored.
                    pos = str.IndexOf('|');
                    if (pos > 0)
                    {
                        if (!int.TryParse(str.Substring(2, pos - 2), out idx))
                            idx = -1;
                    }
                    else
                        idx = -1;

                    if (idx >= 0)
                    {
                        // For a one-line entry such as "$$12|Text|", pos is 4 and posEnd is 9,
                        // which gives Text.
                        posEnd = str.LastIndexOf('|');

                        // When the header line has no closing '|', the text continues over the
                        // following lines until a line that contains a '|'.
                        // posEnd then marks the last character of the joined text, which is left
                        // out of the text.
                        if (posEnd <= pos)  // Dialog Text on rest of lines
                        {
                            str1 = tr.ReadLine();
                            while (str1 != null)
                            {
                                str = str + "\r\n" + str1;
                                posEnd = str1.LastIndexOf('|');
                                if (posEnd >= 0)
                                    break;
                                str1 = tr.ReadLine();
                            }
                            // For the sample entry the joined string ends with the closing '|', so
                            // the stored text is everything after "$$1022|" up to it: it starts
                            // with "\r\n" and ends with "\r\n".
                            posEnd = str.Length - 1;
                        }
                        // The first entry for a number wins; later duplicates are dropped.
                        if (!txt.ContainsKey(idx))
                        {
                            pos++;
                            txt.Add(idx, str.Substring(pos, posEnd - pos));
                        }

                    }
                }
                str = tr.ReadLine();
            }
            tr.Close();

        }

        public string GetMessage(int idx)
        {
            string result;

            if (txt.TryGetValue(idx, out result))
            {
                // Substitution runs only when a placeholder is present; a missing number returns
                // the literal "NULL".
                if (result.IndexOfAny(specialSymbols) >= 0)
                {
                    // Special processing for certain messages.
                    return result.Replace(@"~", FormMain.productName).
                        Replace(@"@", FormMain.authcodesAddress).
                        Replace(@"^", FormMain.companyName);
                }
                else
                    return result;
            }
            else
                return "NULL";
        }

        /// <summary>
        /// Returns the stored text unchanged, with no placeholder substitution, or fallBack when
        /// the number is missing.
        /// </summary>
        public string GetMessage(int idx, string fallBack)
        {
            string result;

            if (txt.TryGetValue(idx, out result))
                return result;
            else
                return fallBack;
        }

        /// <summary>
        /// Returns the static name last chosen by a Language constructor; it is "entext.txt" when
        /// no file was found, and null before any instance is built.
        /// </summary>
        public static string getLanguageFile()
        {
            return fname;
        }
    }

    // Message numbers of the package library window (FormPackageLibrary).
    public static class Lang
    {
        public enum Message
        {
            /// <summary>
            /// Each member after the first is one higher, so MINFO_616_LIBRARYWINDOW215 equals 616.
            /// </summary>
            MINFO_600_LIBRARYWINDOW100 = 600, MINFO_601_LIBRARYWINDOW200, MINFO_602_LIBRARYWINDOW201, MINFO_603_LIBRARYWINDOW202,
            MINFO_604_LIBRARYWINDOW203, MINFO_605_LIBRARYWINDOW204, MINFO_606_LIBRARYWINDOW205, MINFO_607_LIBRARYWINDOW206,
            MINFO_608_LIBRARYWINDOW207, MINFO_609_LIBRARYWINDOW208, MINFO_610_LIBRARYWINDOW209, MINFO_611_LIBRARYWINDOW210,
            MINFO_612_LIBRARYWINDOW211, MINFO_613_LIBRARYWINDOW212, MINFO_614_LIBRARYWINDOW213, MINFO_615_LIBRARYWINDOW214,
            MINFO_616_LIBRARYWINDOW215
        }
    }
}
