/*
 * Builds printable pages for a stage from its XML editor file. The header name and suppression
 * flag are read first. The stage's criteria script and emvtags.tcl are then run in the tcl
 * interpreter. After that, each permitted page and item is walked, each item's current value is
 * read from a tcl variable, and the value is formatted by the item's control type. pageList ends
 * up with one ArrayList per page: the title first, then "legend|value" strings, and possibly a
 * final "Suppressed Errors" page built from suppressList.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections;


namespace CPTester
{
    class StagePrintData
    {
        public string mainTitle;
        public string name;
        private bool suppressionAllowed;

        private string homeDir;
        
        /// <summary>
        /// Each entry is an ArrayList whose first element is the page title and whose remaining
        /// elements are "legend|value" strings.
        /// </summary>
        public ArrayList pageList;
        private StageDefinition.StageType stageType;

        public StagePrintData (StageDefinition profile)
        {
            if (profile == null)
            {
                // With a null profile every field stays unset, including pageList, which stays
                // null.
                return;
            }

            pageList = new ArrayList();
            FileInfo fi = new FileInfo(FormMain.m_sTclPath + @"\" + profile.editor);

            string text;
            string value;
            EditorControlType type;
            TextReader text_in;
            XmlReader xr;
            System.IO.StreamReader sr;
            string item;
            int linepos;
            int count;

            text_in = File.OpenText(FormMain.m_sTclPath + @"\" + profile.editor);
            xr = XmlReader.Create(text_in);

            // The directory of the editor file under m_sTclPath, found at the last '\\', '/' or
            // ':', is where table files named in the editor are read from. A separator at index 0
            // or no separator falls back to m_sTclPath.
            linepos = profile.editor.LastIndexOf('\\');
            if (linepos < 0)
            {
                linepos = profile.editor.LastIndexOf('/');
            }
            if (linepos < 0)
            {
                linepos = profile.editor.LastIndexOf(':');
            }
            // Example: editor "stages\term.xml" gives linepos 6 and homeDir m_sTclPath\stages\,
            // while "term.xml" gives m_sTclPath\.
            if (linepos > 0)
            {
                homeDir = FormMain.m_sTclPath + @"\" + profile.editor.Substring(0, linepos + 1);
            }
            else
            {
                homeDir = FormMain.m_sTclPath + @"\";
            }

            this.stageType = profile.type;

            if (stageType == StageDefinition.StageType.Terminal)
            {
                // cardReader is zero-based, so reader 0 is printed as "Reader 1".
                mainTitle = String.Format("Terminal Simulator - Reader {0:D}", profile.cardReader + 1);
            }
            else
            {
                mainTitle = "Data Analyser";
            }

            if (xr.ReadToFollowing("header"))
            {
                // Read within the header, so a header without name or suppression does not
                // consume the pages.
                XmlReader header = xr.ReadSubtree();
                if (header.ReadToFollowing("name"))
                {
                    name = header.ReadElementString("name");
                }
                // Suppression rules: a missing element leaves count 0 (not allowed), "0"
                // disallows, "2" allows, and empty or non-numeric text such as "yes" sets 1
                // (allowed). Without a header, suppressionAllowed stays false.
                count = 0;
                // null, true or yes is OK
                if (header.ReadToFollowing("suppression") && !int.TryParse(header.ReadElementString("suppression"), out count))
                {
                    count = 1;   // null, true or yes is OK
                }
                header.Close();
                suppressionAllowed = count > 0;
            }

            // Both scripts run before the page loop reads any tcl variable.
            FormMain.tcl.Command(profile.criteriaScript);
            FormMain.tcl.Command("source [scriptpath emvtags.tcl]");

            while (xr.ReadToFollowing("page"))
            {
                // Pages marked HOST or CL are skipped unless the user holds the matching
                // permission; pages with no attributes are always kept.
                if (xr.AttributeCount > 0)
                {
                    text = xr.GetAttribute("topic");
                    if (xr.GetAttribute("permission") == "HOST" && Permissions.Authorised("CE_HOST_SIM") == 0)
                    {
                        continue;
                    }
                    if (xr.GetAttribute("permission") == "CL" && Permissions.Authorised("CE_CONTACTLESS") == 0)
                    {
                        continue;
                    }
                }
                else
                {
                    text = string.Empty;
                }

                ArrayList pageContent = new ArrayList();
                XmlReader subR = xr.ReadSubtree();
                // A page without a title ends the whole loop, so no later page is printed.
                if (!subR.ReadToFollowing("title"))
                {
                    break;
                }

                // The title's first attribute, if any, is appended as " - attribute".
                if (subR.AttributeCount > 0)
                {
                    text = " - " + subR.GetAttribute(0);            // Can change
                }
                else
                {
                    text = "";
                }

                pageContent.Add(StageEditor.LoadMessage(subR.ReadElementString("title")) + text);
                // ReadSubtree reads through xr, so xr sits on the same item element, and the
                // permission checks below read the item's own attributes through it.
                while (subR.ReadToFollowing("item"))
                {
                    item = string.Empty;
                    if (subR.AttributeCount > 0)
                    {
                        if (xr.GetAttribute("permission") == "CAT" && Permissions.Authorised("CE_CAT") == 0)
                        {
                            // Not user is not allowed to view
                            continue;
                        }
                        if (xr.GetAttribute("permission") == "CL" && Permissions.Authorised("CE_CONTACTLESS") == 0)
                        {
                            // Not user is not allowed to view
                            continue;
                        }
                    }
                    if (xr.ReadToFollowing("legend"))
                    {
                        item = StageEditor.LoadMessage(xr.ReadElementString("legend"));
                        // ReadElementString leaves the reader on the next element when no
                        // whitespace follows, and ReadToFollowing would skip that one.
                        if (xr.IsStartElement("tclVar") || xr.ReadToFollowing("tclVar"))
                        {
                            string variable;
                            variable = xr.ReadElementString("tclVar");

                            // Values longer than two characters lose their first two characters
                            // and any surrounding braces, e.g. "1 {x y}" becomes "x y"; shorter
                            // values are used as they are.
                            text = FormMain.tcl.GetVar(variable);
                            if (text.Length > 2)
                            {
                                value = text.Substring(2).Trim(new char[] {'{', '}'}); 
                            }
                            else
                            {
                                value = text;
                            }
                        }
                        else
                        {
                            value = string.Empty;
                        }
                        type = EditorControlType.EC_TEXT;
                        linepos = 99;
                        if (xr.IsStartElement("type") || xr.ReadToFollowing("type"))
                        {
                            text = xr.ReadElementString("type");

                            // The type's index in strControlTypes chooses the control: 0 INFO, 1
                            // SELECTION, 2 LIST, 3 CHECK; an unmatched or missing type prints as
                            // TEXT.
                            for (linepos = 0; linepos < EditorControl.strControlTypes.Length && text != EditorControl.strControlTypes[linepos]; ++linepos)
                                ;

                            switch (linepos)
                            {
                                case 0: type = EditorControlType.EC_INFO; break;
                                case 1: type = EditorControlType.EC_SELECTION; break;
                                case 2: type = EditorControlType.EC_LIST; break;
                                case 3: type = EditorControlType.EC_CHECK; break;
                                default: type = EditorControlType.EC_TEXT; break;
                            }
                        }
                        if (type != EditorControlType.EC_NONE)
                        {
                            switch (type)
                            {
                                // Reads the table file from homeDir until a line starting with
                                // END. The first line that starts with the trimmed value replaces
                                // it, so value "2" and line "2 Option two" print the whole line.
                                // An empty value matches the first line.
                                case EditorControlType.EC_LIST:
                                    if (xr.IsStartElement("table") || xr.ReadToFollowing("table"))
                                    {
                                        text = xr.ReadElementString("table");
                                        sr = File.OpenText(homeDir + text);
                                        while (sr.Peek() >= 0)
                                        {
                                            text = sr.ReadLine().Trim();
                                            if (text.StartsWith("END"))
                                            {
                                                break;
                                            }
                                            if (text.StartsWith(value.Trim()))
                                            {
                                                value = text;
                                                break;
                                            }
                                        }
                                        sr.Close();
                                    }
                                    item += "|" + value;
                                    break;
                                // Without a choices element, nothing is appended, so the item
                                // prints as its legend alone.
                                case EditorControlType.EC_SELECTION:
                                    if (xr.IsStartElement("choices") || xr.ReadToFollowing("choices"))
                                    {
                                        text = xr.ReadElementString("choices");
                                        string[] options = text.Split('|');

                                        // A selection value is an index into the '|'-separated
                                        // choices; a non-number or an index out of range prints
                                        // blank.
                                        if (int.TryParse(value, out count) && count >= 0 && count < options.Length)
                                        {
                                            item += "|" + options[count];
                                        }
                                        else
                                        {
                                            item += "|";
                                        }
                                    }
                                    break;
                                case EditorControlType.EC_CHECK:
                                    // Only the exact text "1" prints Yes; an empty or any other
                                    // value prints No.
                                    if (value == "1")
                                    {
                                        item += "|Yes";
                                    }
                                    else
                                    {
                                        item += "|No";
                                    }
                                    break;
                                default:
                                    item += "|" + value;
                                    break;
                            }
                            pageContent.Add(item);
                        }
                    }
                }

                // A page is added even when all its items were skipped, leaving only its title.
                pageList.Add(pageContent);
            }
            text_in.Close();

            if (suppressionAllowed)
            {
                // These may have been loaded from resume
                text = FormMain.tcl.GetVar("suppressList").Replace("}", "  ").Replace("{", " ");
                // Braces become spaces before the check, so "{E1}" becomes " E1  " (5 characters)
                // and adds the page, while an empty list adds nothing.
                if (text.Length > 3)
                {
                    ArrayList pageContent = new ArrayList();

                    pageContent.Add("Suppressed Errors");
                    pageContent.Add(text);

                    pageList.Add(pageContent);
                }
            }
        }
    }
}
