/*
 * Compares two profiles stage by stage and writes an HTML table that shows each setting side by
 * side, with equal rows shaded green and differing rows red. Main reads the command-line switches,
 * checks the paths and then calls CompareProfiles. For each stage position, CompareProfiles loads
 * each profile's stage file and turns the "set" lines of its tcl element into a name/value
 * dictionary through GetTclVariables and ParseVarData. It then walks the items of the stage's
 * editor document and writes one row for each item that either profile has a value for.
 * InterpretSetting turns raw values into display text, and GetLabel resolves row labels from tag
 * files. scriptPath is static state that Main may overwrite and that CompareProfiles and GetLabel
 * later read, so Main's path handling has to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ProfileCompare {
    class Program {
        /// <summary>
        /// Default profile root, which holds the Profiles, Terminals and Analysers subfolders. Main
        /// replaces it with the -pf value, or with a substituted form when the default has no
        /// Profiles folder.
        /// </summary>
        private static String profilePath = @"C:\Cyvetix\CPT 3000v3\LocalProfiles";
        /// <summary>
        /// Read by CompareProfiles to load editor documents and by GetLabel to load tag files, so
        /// it must hold its final value before either runs.
        /// </summary>
        private static String scriptPath = @"C:\Cyvetix\CPT 3000v3\scripts";

        /// <summary>
        /// Each switch takes the following argument as its value. Checks add up rather than stop
        /// early, so every problem is printed before the help text. For example, "-p1 A -p2 B -o
        /// out.html" sets the three values as i steps through 0, 2 and 4.
        /// </summary>
        static void Main(string[] args) {
            int i = 0;
            String outputFile = string.Empty;
            String profile1 = string.Empty;
            String profile2 = string.Empty;
            bool customProfilePath = false;
            bool customScriptsPath = false;
            // Fewer than two arguments cannot hold even one switch with its value.
            if (args.Length < 2) {
                OutputSyntaxHelp();
                return;
            }
            while (i < args.Length) {
                switch (args[i]) {
                    case "-p1":// The name of the first profile
                        // ++i moves onto the value, and the i++ at the end of the loop steps past
                        // it. When the switch is the last argument, ++i reaches args.Length, the
                        // value keeps its default and the loop ends.
                        if (++i < args.Length) {
                            profile1 = args[i];
                        }
                        break;
                    case "-p2":// Second profile name
                        if (++i < args.Length) {
                            profile2 = args[i];
                        }
                        break;
                    case "-s":// Scripts path - optional
                        if (++i < args.Length) {
                            scriptPath = args[i];
                            customScriptsPath = true;
                        }
                        break;
                    case "-pf":// Profile root folder path - optional
                        if (++i < args.Length) {
                            profilePath = args[i];
                            customProfilePath = true;
                        }
                        break;
                    case "-o":// Output file path and name
                        if (++i < args.Length) {
                            outputFile = args[i];
                        }
                        break;
                    case "-h":// Help
                    // The literal "?" is matched exactly, not "-?".
                    case "?":// Help
                        OutputSyntaxHelp();
                        return;
                }
                // Tokens that match no case, including stray values, are skipped one at a time.
                i++;
            }
            // Validity checks
            bool go = true;
            if (outputFile.Length == 0) {
                Console.WriteLine("Please Specify an Output File");
                go = false;
            }
            // Both names are required and must differ; the comparison is ordinal and
            // case-sensitive, so names that differ only by case pass.
            if (profile1.Length == 0 || profile2.Length == 0 || (profile1 == profile2)) {
                Console.WriteLine("Please Specify Two Profiles to Compare");
                go = false;
            }
            // Check profile root path is valid - then check for profile names
            if (!Directory.Exists(profilePath + @"\Profiles")) {
                // Only the default root gets the substituted retry; a custom -pf path is checked
                // again unchanged and reported if it is missing.
                if (!customProfilePath) {
                    profilePath = profilePath.Replace("CPT", "CAT");
                }
                if (!Directory.Exists(profilePath + @"\Profiles")) {
                    Console.WriteLine("Please Specify a Valid Profile Directory");
                    go = false;
                }
            }
            // Check profile names are valid, including fields that indicate their file system location
            if (!File.Exists(profilePath + @"\Profiles\" + profile1)) {
                Console.WriteLine(profile1 + " Cannot be found");
                go = false;
            }
            if (!File.Exists(profilePath + @"\Profiles\" + profile2)) {
                Console.WriteLine(profile2 + " Cannot be found");
                go = false;
            }
            // Check script folder name is valid - if not default to CAT
            if (!Directory.Exists(scriptPath)) {
                // As with the profile root, only the default scripts path is retried with the
                // substitution.
                if (!customScriptsPath) {
                    scriptPath = scriptPath.Replace("CPT", "CAT");
                }
                if (!Directory.Exists(scriptPath)) {
                    Console.WriteLine("Please Specify a Valid Scripts Directory");
                    go = false;
                }
            }
            if (go) {
                CompareProfiles(profilePath, profile1, profile2, outputFile);
            }
            else {
                // Help follows any error messages that were printed above.
                OutputSyntaxHelp();
            }
        }
        /// <summary>
        /// Loads both profile documents, pairs their stage elements by position and writes the full
        /// HTML report to results, which is created or overwritten. Stage files, editor documents
        /// and tag files are all read during the loop, so any missing file or element surfaces as
        /// an exception partway through writing.
        /// </summary>
        public static void CompareProfiles(String rootPath, String p1, String p2, String results) {
            // Read first profile
            XmlDocument doc1 = new XmlDocument();
            XmlDocument doc2 = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the documents are not
            // fetched.
            doc1.XmlResolver = null;
            doc2.XmlResolver = null;
            XmlDocument subDoc;
            XmlNode tmpNode;
            // Load Profiles
            doc1.Load(rootPath + @"\Profiles\" + p1);
            doc2.Load(rootPath + @"\Profiles\" + p2);
            // Create list of stages
            XmlNodeList profile1StageList = doc1.DocumentElement.SelectNodes("stage");
            XmlNodeList profile2StageList = doc2.DocumentElement.SelectNodes("stage");
            // create Results file & headings
            StreamWriter output = File.CreateText(results);
            output.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">");
            output.WriteLine("<html>\n<head>\n<meta content=\"text/html; charset=ISO-8859-1\"\nhttp-equiv=\"Content-Type\">");
            output.WriteLine("<title>Profile Compare Utility</title>\n</head>\n<body>\n");
            output.WriteLine("<table style=\"text-align: left; width: 100%; font-family: Arial;\"\nborder=\"1\" cellpadding=\"2\" cellspacing=\"2\">");
            output.Write("<tbody>\n<tr>\n<td style=\"vertical-align: top;\"><b>Setting</b></td>" +
                "<td style=\"vertical-align: top;\"><b>");
            // '$' in profile names is shown as '/'.
            output.Write(p1.Replace('$', '/') + "</b><br>\n</td>\n<td style=\"vertical-align: top;\"><b>" +
                p2.Replace('$', '/') + "</b><br>\n</td>\n</tr>");
            // Loops to the longer stage list; a stage position missing from one profile gets a "No
            // Test Stage" cell and an empty value column.
            int count = profile1StageList.Count > profile2StageList.Count ? profile1StageList.Count : profile2StageList.Count;
            for (int iterator = 0; iterator < count; iterator++) {
                XmlDocument stage1Doc = new XmlDocument();
                XmlDocument stage2Doc = new XmlDocument();
                stage1Doc.XmlResolver = null;
                stage2Doc.XmlResolver = null;
                String pathFrag, stagePath1, stagePath2;
                XmlNode tmpNodePath;
                bool pro1DataPresent = false, pro2DataPresent = false;
                // Create TCL dictionary for profiles being compared
                Dictionary<String, String> profile1TCL, profile2TCL;
                String editor = string.Empty;
                XmlNodeList tclSetting;
                XmlNode legendNode;
                String data1, data2, colourTag;
                // Process Stage Documents
                if (iterator < profile1StageList.Count) {
                    // A stage name ending in "t" is loaded from the Terminals subfolder; any other
                    // name is loaded from Analysers.
                    if (profile1StageList[iterator].InnerText.EndsWith("t")) {
                        pathFrag = @"\Terminals\";
                    }
                    else {
                        pathFrag = @"\Analysers\";
                    }
                    stage1Doc.Load(rootPath + pathFrag + profile1StageList[iterator].InnerText);
                    // info for stage1Doc
                    tmpNodePath = stage1Doc.DocumentElement.SelectSingleNode("script");
                    stagePath1 = tmpNodePath.InnerText + "<br>";
                    // reader optional
                    tmpNodePath = stage1Doc.DocumentElement.SelectSingleNode("reader");
                    if (tmpNodePath != null) {
                        stagePath1 += "Reader " + tmpNodePath.InnerText;
                    }
                    pro1DataPresent = true;
                    output.WriteLine("<tr>\n<td></td><td style=\"vertical-align: top;\"><b>" +
                        profile1StageList[iterator].InnerText.Replace('$', '/') + "</b><br>\n</td>");
                    // parse TCL list to create dictionary for script
                    tmpNode = stage1Doc.DocumentElement.SelectSingleNode("tcl");
                    // Splitting on both '\n' and '\r' leaves empty strings between CRLF pairs;
                    // these do not start with "set" and are ignored.
                    profile1TCL = GetTclVariables(tmpNode.InnerText.Split(new char[] { '\n', '\r' }));
                    tmpNodePath = stage1Doc.DocumentElement.SelectSingleNode("editor");
                    // When both stages exist, profile 2's editor overwrites this value, so profile
                    // 2's editor document decides which items become rows.
                    editor = tmpNodePath.InnerText;
                }
                else {
                    output.WriteLine("<tr>\n<td></td><td style=\"vertical-align: top;\"><b>No" +
                        " Test Stage</b><br>\n</td>");
                    stagePath1 = "No Test Stage";
                    pro1DataPresent = false;
                    // An empty dictionary plus the false flag keep every value cell for this
                    // profile blank.
                    profile1TCL = new Dictionary<string, string>();
                }
                if (iterator < profile2StageList.Count) {
                    if (profile2StageList[iterator].InnerText.EndsWith("t")) {
                        pathFrag = @"\Terminals\";
                    }
                    else {
                        pathFrag = @"\Analysers\";
                    }
                    stage2Doc.Load(rootPath + pathFrag + profile2StageList[iterator].InnerText);
                    // info for stage2Doc
                    tmpNodePath = stage2Doc.DocumentElement.SelectSingleNode("script");
                    stagePath2 = tmpNodePath.InnerText + "<br>";
                    // reader optional
                    tmpNodePath = stage2Doc.DocumentElement.SelectSingleNode("reader");
                    if (tmpNodePath != null) {
                        stagePath2 += "Reader " + tmpNodePath.InnerText;
                    }
                    pro2DataPresent = true;
                    output.WriteLine("<td style=\"vertical-align: top;\"><b>" +
                        profile2StageList[iterator].InnerText.Replace('$', '/') + "</b><br>\n</td>");

                    // parse TCL list to create dictionary for script
                    tmpNode = stage2Doc.DocumentElement.SelectSingleNode("tcl");
                    profile2TCL = GetTclVariables(tmpNode.InnerText.Split(new char[] { '\n', '\r' }));
                    tmpNodePath = stage2Doc.DocumentElement.SelectSingleNode("editor");
                    editor = tmpNodePath.InnerText;
                }
                else {
                    output.WriteLine("<td style=\"vertical-align: top;\"><b>No Test" +
                        " Stage</b><br>\n</td>");
                    stagePath2 = "No Test Stage";
                    pro2DataPresent = false;
                    profile2TCL = new Dictionary<string, string>();
                }
                // Closes the stage header row before the setting rows for that stage.
                output.WriteLine("</tr>");
                // open command editor and compare TCL variables to profiles for each
                subDoc = new XmlDocument();
                subDoc.XmlResolver = null;
                // editor names a file directly inside the scripts folder.
                subDoc.Load(scriptPath + @"\" + editor);

                // The union selects items both directly under a page and one innerpage deeper,
                // returned in document order. Every item therefore has a page ancestor, which
                // GetLabel relies on.
                tclSetting = subDoc.DocumentElement.SelectNodes("page/item|page/innerpage/item");

                for (int iter1 = 0; iter1 < tclSetting.Count; iter1++) {
                    // Values reset per item, so a variable missing from a profile shows as an
                    // empty cell.
                    data1 = data2 = string.Empty;
                    // TCL var in item
                    tmpNode = tclSetting[iter1].SelectSingleNode("tclVar");
                    legendNode = tclSetting[iter1].SelectSingleNode("legend");

                    if (pro1DataPresent) {
                        string tcl = string.Empty;
                        // The item's tclVar text is the dictionary key; an item without a tclVar
                        // element has no InnerText to read here.
                        if (profile1TCL.TryGetValue(tmpNode.InnerText, out tcl)) {
                            data1 += InterpretSetting(tcl, tclSetting[iter1]);
                        }
                    }
                    if (pro2DataPresent) {
                        string tcl = string.Empty;
                        if (profile2TCL.TryGetValue(tmpNode.InnerText, out tcl)) {
                            data2 += InterpretSetting(tcl, tclSetting[iter1]);
                        }
                    }
                    // Set line colour for differences
                    if (data1 == data2) {
                        colourTag = @"153, 255, 153";   // light green
                    }
                    else {
                        colourTag = @"255, 160, 160";   // light red
                    }
                    // Skip settings where neither profile has data
                    if (data1.Length > 0 || data2.Length > 0) {
                        // Output setting name
                        output.WriteLine(@"<tr><td style=""vertical-align: top; background-color: rgb(" +
                            colourTag + @");"">" + GetLabel(legendNode) + "<br>\n</td>");
                        // show diff for profile1
                        output.WriteLine(@"<td style=""vertical-align: top; background-color: rgb(" +
                            colourTag + @");"">" + data1 + "<br>\n</td>");
                        // show diff for profile2
                        output.WriteLine(@"<td style=""vertical-align: top; background-color: rgb(" +
                            colourTag + @");"">" + data2 + "<br>\n</td></tr>");
                    }
                }
            }
            // Closes the table and document; the writer is flushed only by Close.
            output.WriteLine("</tbody>\n</table>\n<br>\n</body>\n</html>");
            output.Close();
        }
        /// <summary>
        /// Parses the TCL "set" lines of a script into a dictionary of variable names and values
        /// </summary>
        /// <param name="scriptLines"></param>
        public static Dictionary<String, String> GetTclVariables(string[] scriptLines) {
            // Only lines beginning exactly with "set" at column 0 count. The name runs from index
            // 4 to the next space. For example, `set speed "10"` gives j = 9, name "speed" and
            // value "10" after ParseVarData.
            Dictionary<String, String> tclVar = new Dictionary<String, String>();
            for (int i = 0; i < scriptLines.Length; i++) {
                if (scriptLines[i].StartsWith("set")) {
                    int j = scriptLines[i].IndexOf(' ', 4);
                    // A line with no space after the name gives -1, and j == 4 would mean an empty
                    // name; both are skipped.
                    if (j > 4) {
                        string tclName = scriptLines[i].Substring(4, j - 4);
                        string tclData = ParseVarData(scriptLines[i].Substring(j + 1));
                        // Add throws if the same variable name appears twice in one script.
                        tclVar.Add(tclName, tclData);
                    }
                }
            }
            return tclVar;
        }
        /// <summary>
        /// Extracts the valid data from a TCL variable setting
        /// Usually captured between quotes "" or brackets []
        /// </summary>
        /// <param name="inputLine"></param>
        /// <returns>Variable string data</returns>
        public static String ParseVarData(string inputLine) {
            // Without a "[list" prefix or a quote, start stays -1 and end stays at the length, so
            // the whole input is returned; for example, `5` gives "5".
            int start=0, end=inputLine.Length;
            // TCL variables will either be a scalar/list between quotes or a list definition
            if (inputLine.StartsWith(@"[list")) {
                // The length guard avoids an out-of-range start index when the input is exactly
                // "[list".
                start = inputLine.Length >= 6 ? inputLine.IndexOf('"', 6) : -1;
                // IndexOf returns -1 when there is no quote, which fails this test. The value is
                // then taken from after "[list " up to the closing bracket or the end of the line.
                if (start < 6) {
                    // Math.Min keeps start inside short inputs. For "[list": start = 4, no ']' is
                    // found, end = 5, and the result is an empty string. For "[list a b]": start =
                    // 5, end = 9, and the result is "a b".
                    start = Math.Min(5, inputLine.Length - 1);
                    end = inputLine.IndexOf(']', start + 1);
                    if (end < start) {
                        end = inputLine.Length;
                    }
                }
                else {
                    // Only the first quoted element is returned. For `[list "a b" "c"]`: start =
                    // 6, end = 10, and the result is "a b".
                    end = inputLine.IndexOfAny(new char[] { '"', ']' }, start + 1);
                    if (end < start) {
                        end = inputLine.Length;
                    }
                }
            }
            else {
                // The quoted form takes the text between the first two quotes; for example, `"10"`
                // gives start 0, end 3 and the result "10". With no closing quote, the rest of the
                // line after the opening quote is used.
                start = inputLine.IndexOf('"');
                if (start >= 0) {
                    end = inputLine.IndexOf('"', start + 1);
                    if (end < start) {
                        end = inputLine.Length;
                    }
                    else if (inputLine.Length > 4 && inputLine[start + 2] == ' ') {
                        start += 2;
                    }
                }
            }
            // start + 1 skips the opening delimiter and end excludes the closing one.
            return inputLine.Substring(start + 1, end - start - 1);
        }
        /// <summary>
        /// "Tag:" legends are looked up in entags.txt and "Tcl:" legends in engenmsg.txt, both read
        /// again on every call. Any other legend, or a lookup with no match, returns the legend
        /// text unchanged.
        /// </summary>
        public static String GetLabel(XmlNode ndd) {
            String legend = ndd.InnerText;
            String aidCode;
            if (legend.StartsWith("Tag:")) {
                String[] tags = File.ReadAllLines(scriptPath + @"\entags.txt");
                aidCode = "";
                for (Int32 n = 0; n < tags.Length; n++) {
                    String sub = legend.Substring(4);
                    // An "AID" line sets the code for the tag lines after it, so each tag line
                    // belongs to the nearest "AID" line above it.
                    if (tags[n].StartsWith("AID")) {
                        aidCode = tags[n].Substring(4);
                    }
                    if (tags[n].StartsWith(sub)) {
                        // qualify tag as being the AID specific, or non AID specific entry
                        XmlNode pgNode = ndd;   // scan up to page
                        // Walks up to the enclosing page element, which the XPath in
                        // CompareProfiles guarantees exists for each item.
                        while (!pgNode.Name.Equals("page")) {
                            pgNode = pgNode.ParentNode;
                        }
                        pgNode = pgNode.SelectSingleNode("title");
                        String pgTitle = pgNode.InnerText;
                        // Under a page titled "AID…", only a tag line whose current code matches
                        // the title after its fourth character is accepted. Other pages accept the
                        // first line that starts with the tag.
                        if (pgTitle.StartsWith("AID")) {
                            if (aidCode.Equals(pgTitle.Substring(4))) {
                                // The three characters after the tag name are treated as a
                                // separator, so the line "ABC - Text" yields "ABC Text".
                                return sub + " " + tags[n].Substring(sub.Length + 3);
                            }
                        }
                        else {
                            return sub + " " + tags[n].Substring(sub.Length + 3);
                        }
                    }
                }
            }
            else if (legend.StartsWith("Tcl:")) {
                String[] tags = File.ReadAllLines(scriptPath + @"\engenmsg.txt");
                for (Int32 n = 0; n < tags.Length; n++) {
                    String sub = legend.Substring(4);
                    if (tags[n].StartsWith(sub)) {
                        // A single separator character follows the name, so "MSG1 Hello" yields
                        // "Hello".
                        return tags[n].Substring(sub.Length + 1);
                    }
                }
            }
            // return legend if tag file data isn't present
            return legend;
        }
        /// <summary>
        /// Turns a raw setting into display text using the editor item's type. For a Selection with
        /// choices "Off|On|Auto", "2" gives "Auto". For a Check, only "1" gives "Yes". Any other
        /// type, or a Selection without choices, returns the raw value.
        /// </summary>
        public static String InterpretSetting(String setting, XmlNode profileItem) {
            XmlNode downTypeNode = profileItem.SelectSingleNode("type");
            if (downTypeNode != null) {
                if (downTypeNode.InnerText == "Selection") {
                    downTypeNode = profileItem.SelectSingleNode("choices");
                    if (downTypeNode != null) {
                        String[] pd = downTypeNode.InnerText.Split('|');
                        Int32 ind = 0;
                        // A non-numeric setting fails to parse and leaves ind at 0, so the first
                        // choice is shown.
                        Int32.TryParse(setting, out ind);
                        // An index past the last choice, or a negative one, also falls back to
                        // the first choice.
                        if (ind >= pd.Length || ind < 0) {
                            ind = 0;
                        }
                        return pd[ind];
                    }
                }
                else if (downTypeNode.InnerText == "Check") {
                    if (setting == "1") {
                        return "Yes";
                    }
                    else {
                        return "No";
                    }
                }
            }
            return setting;
        }
        /// <summary>
        /// Prints usage to the console. It is used when there are too few arguments, when -h or ?
        /// is given, or after validation errors.
        /// </summary>
        public static void OutputSyntaxHelp() {
            Console.WriteLine("CPT/CAT 3000v3 Profile Comparison Utility\n");
            Console.WriteLine("Syntax:\n  ProfileCompare -p1 profile1 -p2 profile2 -o output [-s scriptsFolder] [-pf profileFolder]");
            Console.WriteLine("  Items can be in any order, use quotes where path names contain spaces.\n");
            Console.WriteLine("-p1 The name of the first profile\n    with any path relative to the top level profile folder.");
            Console.WriteLine("-p2 The name of the second profile\n    with any path relative to the top level profile folder.");
            Console.WriteLine("-o  The name and path of the HTML output file.");
            Console.WriteLine("-s  The path to the CPT or CAT scripts folder,\n    if not specified the default folder is assumed.");
            Console.WriteLine("-pf The path to the CPT or CAT profiles folder,\n    if not specified the default folder is assumed.");
        }
    }
}
