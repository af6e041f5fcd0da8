/*
 * Holds one test stage's settings: a display name, a Tcl test script, an editor layout XML file,
 * criteria and backup criteria scripts, a card reader index with an alternate reader value, and a
 * note. A stage is built either fresh from a type and file names, or from XML text or a stage file
 * path. File loading adds a name attribute taken from the path, then runs the same XmlDocument
 * loader, which checks that the script and layout exist under FormMain.m_sTclPath and shows one
 * warning listing whatever is missing. The static helpers read the layout name from a script's
 * second line, then use that layout either to unset listed Tcl variables or to dump current Tcl
 * values as XML fragments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
namespace CPTester
{
    public class StageDefinition
    {
        #region Vars

        public enum StageType { Empty, Terminal, Analyse };

        public string name;
        public string testScript;
        public String editor;
        public string criteriaScript;
        public string formerCriteria;
        public string path;
        public StageType type;
        public ArrayList sequence;
        public int cardReader;
        public bool readOnly;
        public int alternateReaders;
        public string displayNote;

        #endregion        

        public StageDefinition(StageType flavour, string primaryScript, string layoutFile) 
        {
            // Analyse stages get a cardReader of -1; Terminal and Empty stages get 0.
            name = flavour == StageType.Analyse ? "New Analyser" : "New Terminal";
            testScript = primaryScript;
            editor = layoutFile;
            // The last four characters of the layout name are replaced, so "page.xml" gives
            // "source [scriptpath clearpage.tcl ]"; a layoutFile shorter than four characters
            // makes Substring throw.
            criteriaScript = "source [scriptpath clear"
                + layoutFile.Substring(0, layoutFile.Length - 4)
                + ".tcl ]"; 
            formerCriteria = string.Empty;
            path = string.Empty;
            type = flavour;
            cardReader = flavour == StageType.Analyse ? -1 : 0;
            readOnly = false;
            // Defaults to 3, the same value Load falls back to when the low two bits are both
            // clear.
            alternateReaders = 3;
            displayNote = string.Empty;
        }
                
        public StageDefinition(string dataSource)
        {
            formerCriteria = string.Empty;
            readOnly = false;
            alternateReaders = 3;

            // Text starting with '<' is parsed as XML, and path ends up empty because Load clears
            // it. Anything else is treated as a file path, and path is set after loading even if
            // the read failed.
            if (dataSource.StartsWith("<"))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(dataSource);
                Load(xdoc);
                return;
            }
            Load(dataSource);
            path = dataSource;
        }
        
        public void Load(XmlDocument xdoc)
        {
            XmlNode xnode;
            string postScript;
            FileInfo info;
            bool good;
                        
            // GetAttribute returns an empty string for a missing attribute, so a nameless stage
            // becomes "Stage".
            name = xdoc.DocumentElement.GetAttribute("name");
            if (string.IsNullOrEmpty(name)) name = "Stage";

            string isRO = xdoc.DocumentElement.GetAttribute("readOnly");
            // Only the exact text "1" sets readOnly; nothing here clears it, so a true value
            // survives a reload.
            if (isRO != null)
            {
                if (isRO == "1") readOnly = true;
            }
                         
            xnode = xdoc.DocumentElement.SelectSingleNode("type");
            if (xnode != null)
            {
                // Only the first character is tested: 'A' means Analyse and 'G' means Terminal.
                // Any other letter leaves type unchanged, and an empty node makes the indexer
                // throw.
                switch (xnode.InnerText[0])
                {
                    case 'A':
                        type = StageType.Analyse;
                        break;
                    case 'G':
                        type = StageType.Terminal;
                        break;
                }                
            }

            // Only Terminal stages read a reader. A Terminal without a reader node gets -1, while
            // an Analyse stage loaded from XML keeps 0.
            cardReader = 0;
            if (type == StageType.Terminal)
            {
                xnode = xdoc.DocumentElement.SelectSingleNode("reader");
                if (xnode != null)
                {
                    // Int32.Parse throws on non-numeric text.
                    cardReader = Int32.Parse(xnode.InnerText);
                    XmlNode attr = xnode.Attributes.GetNamedItem("alternate");
                    if (attr != null)
                    {
                        // A failed TryParse writes 0, which the next check turns back into 3.
                        Int32.TryParse(attr.InnerText, out alternateReaders);                        
                    }
                    // For example, alternate="4" gives 4 & 3 = 0, so the value becomes 3;
                    // alternate="5" gives 1 and stays 5.
                    if ((alternateReaders & 3) == 0) alternateReaders = 3;
                }
                else cardReader = -1;
            }

            postScript = string.Empty;
            good = false;

            xnode = xdoc.DocumentElement.SelectSingleNode("script");
            if (xnode != null)
            {
                // The editor layout is taken from the script only when the script file exists.
                // Without a script node, testScript keeps its earlier value, so the warning text
                // may name that value or nothing.
                testScript = xnode.InnerText;
                if (testScript.Length > 0)
                {
                    string tmpPath = FormMain.m_sTclPath + "\\" + testScript;
                    info = new FileInfo(tmpPath);
                    if (info.Exists)
                    {
                        editor = GetEditorFromScript(tmpPath);
                        good = true;
                    }
                }
            }
            if (!good) 
            {
                postScript = "Test Script File " + testScript + " Not Found";
                testScript = string.Empty;
            }
            xnode = xdoc.DocumentElement.SelectSingleNode("note");
            if (xnode != null)
            {
                // The note text is passed back through FormMain.UnConvertStringForXML before it is
                // stored.
                displayNote = FormMain.UnConvertStringForXML(xnode.InnerText);
            }
            else
            {
                displayNote = string.Empty;
            }

            // good is reused here for the layout check.
            good = false;

            xnode = xdoc.DocumentElement.SelectSingleNode("tcl");
            if (xnode != null)
            {
                criteriaScript = xnode.InnerText;
            }

            xnode = xdoc.DocumentElement.SelectSingleNode("backup");
            if (xnode != null)
            {
                formerCriteria = xnode.InnerText;
            }

            // path is cleared here; the file-path constructor sets it again after Load returns.
            path = "";
            // The layout must contain ".xml" and have a non-empty file name. If the script was not
            // found, editor keeps its prior value, which is null on a new object, so this check
            // fails.
            if ( (editor != null) && editor.Contains(".xml") && (Path.GetFileName(editor).Length > 0) )
            {
                info = new FileInfo(FormMain.m_sTclPath + "\\" + editor);
                if (info.Exists) good = true;
            }

            if (!good)
            {
                if (postScript.Length > 0) postScript += "\r\n";
                postScript += "Editor Layout File Not Found";
                editor = string.Empty;
            }

            if (postScript.Length > 0)
            {
                // A single warning covers both missing files and is titled with the stage name.
                MessageBox.Show(postScript, name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Load(string pathName)
        {
            XmlDocument xdoc = new XmlDocument();

            try
            {
                xdoc.Load(pathName);
            }
            catch (Exception)
            {               
                // When the file cannot be read, nothing is loaded, and only the fields set in the
                // constructor hold values.
                MessageBox.Show("There is a problem with this scenario\r\n" +
                                "The Stage file :\r\n\"" + pathName + "\"" +
                                "\r\nCannot be read.",
                                "Scenario Retreival",
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
                return;
            }

            XmlAttribute xatt = xdoc.CreateAttribute("name");
            xatt.InnerText = ProfileDefinition.GetProfileNameFromPath(pathName);
            // XmlAttributeCollection.Append replaces any existing attribute with the same name, so
            // the name derived from the path wins over one stored in the file.
            xdoc.DocumentElement.Attributes.Append(xatt);

            Load(xdoc);
        }

        public static string GetEditorFromScript(string path)
        {
            string textLine = string.Empty;

            if (File.Exists(path))
            {
                TextReader tr = File.OpenText(path);
                // The editor tag is expected on the second line, so the first line is read and
                // discarded. A file with fewer than two lines leaves textLine empty.
                textLine = tr.ReadLine();
                // A file with a single line makes ReadLine return null here, which the ?? turns
                // into an empty string.
                textLine = tr.ReadLine() ?? string.Empty;
                tr.Close();

                // "#<EDIT>" is seven characters long, hence Substring(7). For example,
                // "#<EDIT>page.xml</EDIT>" finds the closing tag at 15 and returns Substring(7, 8)
                // = "page.xml". A missing closing tag gives -1, so the name runs to the end of the
                // line.
                if (textLine.StartsWith("#<EDIT>"))
                {
                    int endlen = textLine.IndexOf("</EDIT>");
                    if (endlen < 5) endlen = textLine.Length;

                    return textLine.Substring(7, endlen - 7);
                }                    
            }
            // Without the tag, the raw second line is returned, or an empty string if the file is
            // missing; callers treat any result of four characters or fewer as having no layout.
            return textLine;
        }
       
        public static bool RunZapList(string tclScript)
        {           
            string editorName = GetEditorFromScript(FormMain.m_sTclPath + "\\" + tclScript);

            // Returns true when no usable layout name is found or the layout cannot be loaded.
            // Returns false once the layout has loaded, whether or not anything was unset.
            if (editorName.Length > 4) 
            {               
                XmlDocument xdoc = new XmlDocument();
                try
                {
                    xdoc.Load(FormMain.m_sTclPath + "\\" + editorName);
                }
                catch 
                {
                    return true;
                }

                XmlNode xnode = xdoc.DocumentElement.SelectSingleNode("header/zap");
                if ((xnode != null) && (xnode.InnerText.Length > 0) && IsBraceBalanced(xnode.InnerText))
                {
                    // The zap text is used as a Tcl list of variable names, and each one that
                    // currently exists is unset. The balance check keeps the text from closing the
                    // surrounding braces early.
                    FormMain.tcl.Command("foreach tmp { " + xnode.InnerText + " } { if [info exists $tmp] { unset $tmp } }");
                }
                return false;
            }
            return true;
        }

        private static bool IsBraceBalanced(string text)
        {
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A backslash skips the next character, so escaped braces are not counted, and a
                // trailing backslash fails the check. For example, "a{b}" ends at depth 0 and
                // passes, while "}{" drops to -1 at once and fails.
                if (c == '\\')
                {
                    if (i == text.Length - 1) return false;
                    i++;
                }
                else if (c == '{') depth++;
                else if (c == '}')
                {
                    if (--depth < 0) return false;
                }
            }
            return depth == 0;
        }

        private static void ReadTclValues(XmlNode page, ref Dictionary<string, string> itemDict, ref List<string> arrayList)        
        {
            // A name with '(' after its first character counts as an array element, and only the
            // array name is kept, so "cfg(port)" adds "cfg". Plain names are read from Tcl once,
            // when first seen.
            XmlNodeList itemXList = page.SelectNodes("item");

            foreach (XmlNode item in itemXList)
            {
            	var xb = item.SelectSingleNode("tclVar");
                if (xb != null)
                {
                    var arrayOpen = xb.InnerText.IndexOf('(');
                    if (arrayOpen > 0)
                    {
                        var arrayName = xb.InnerText.Substring(0, arrayOpen);
                        if (!arrayList.Contains(arrayName))
                        {
                            arrayList.Add(arrayName);
                        }                        
                    }
                    else if (!itemDict.ContainsKey(xb.InnerText))
                    {
                        itemDict.Add(xb.InnerText, FormMain.tcl.GetVar(xb.InnerText));
                    }
                }
            }            
        }

        /// <summary>
        /// Builds item and array elements from the current Tcl values of every variable named in
        /// the script's editor layout. Values are XML-escaped; names are inserted without escaping.
        /// Returns an empty string when the layout is missing or unreadable.
        /// </summary>
        public static string MakeICSXML(string tclScript)
        {
            string editorName = GetEditorFromScript(FormMain.m_sTclPath + "\\" + tclScript);
            if (editorName.Length <= 4)
                return "";

            var xdoc = new XmlDocument();
            try
            {
                xdoc.Load(FormMain.m_sTclPath + "\\" + editorName);
            }
            catch
            {
                return "";
            }

            Dictionary<string, string> normals = new Dictionary<string,string>();
            List<string> arrays = new List<string>();
            XmlNodeList pageXList = xdoc.DocumentElement.SelectNodes("page");
            foreach (XmlNode page in pageXList)
            {
                var innerXList = page.SelectNodes("innerpage");
                // A page that has innerpage children is read only through those children; items
                // placed directly on such a page are skipped.
                if (innerXList.Count > 0)
                {
                    foreach (XmlNode inner in innerXList)
                    {
                        ReadTclValues(inner, ref normals, ref arrays);
                    }
                    continue;
                }
                else
                {
                    ReadTclValues(page, ref normals, ref arrays);                    
                }
            }

            var sb = new StringBuilder();
            string norValue;
            foreach (var key in normals.Keys)
            {
                norValue = "";
                normals.TryGetValue(key, out norValue);
                sb.AppendLine("<item><tclVar>" + key + "</tclVar><value>" +
                  System.Security.SecurityElement.Escape(norValue) + "</value></item>");
            }

            foreach (var arr in arrays)
            {
                sb.AppendLine("<array name=\"" + arr + "\">");

                // Array element names come from Tcl's "array names" output, split on spaces and
                // with empty pieces skipped. An array name with unbalanced braces yields an array
                // element with no items.
                var names = IsBraceBalanced(arr) ? FormMain.tcl.Command("array names {" + arr + "}") : "";
                var eachName = names.Split(' ');
                for (int i=0; i < eachName.Length; i++)
                {
                    if (eachName[i].Length > 0)
                    {
                        sb.AppendLine("<item id=\""+ eachName[i] + "\">" +
                        System.Security.SecurityElement.Escape(FormMain.tcl.GetVar(arr + "(" + eachName[i] + ")")) + "</item>");
                    }
                }

                sb.AppendLine("</array>");
            }            
            // The result is a sequence of sibling elements with no root element.
            return sb.ToString();
        }        
    } // class
}
