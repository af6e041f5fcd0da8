/*
 * Builds the PDF version of a test report by extending an existing HTML report in place and
 * handing it to an external converter. CreatePDFReport reads two PDFReport settings, and for each
 * enabled part it first strips the file's closing body and html lines with RemoveEndTags, then
 * appends a section. AddDetailsTree writes the form's detailed-results tree and closes the
 * document again, and AddEngLog copies in the engineering log page. Tree anchors are named by node
 * handle, and the log's anchors and links are rewritten so the two sections can link to each other
 * inside one file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace CPTester
{
    /// <summary>
    /// Generates a PDF file from a profile result
    /// </summary>
    public class PDFProcessor
    {
        public PDFProcessor() { }

        /// <summary>
        /// Create a PDF version of the HTML test report using the external PDF converter
        /// </summary>
        public static void CreatePDFReport(string htmlfile, string pdfname)
        {
            // Append the selected parts: Default is both tree and log.
            if (FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeTree", 1) == 1)
            {
                // The report file is changed in place; its closing tags are removed before each
                // append so the new section lands inside the body, and AddDetailsTree writes them
                // back at its end.
                RemoveEndTags(htmlfile);
                AddDetailsTree(htmlfile);
            }
            if (FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeLog", 1) == 1)
            {
                // The log comes after the tree, so the closing tags AddDetailsTree just wrote are
                // stripped again here.
                RemoveEndTags(htmlfile);
                AddEngLog(htmlfile);
            }

            // Both paths are quoted so that paths containing spaces reach the converter as single
            // arguments.
            string cmd = "-p1 \"" + htmlfile + "\"";
            cmd += " -p2 \"" + pdfname + "\"";
            
            // Process.Start does not wait, so this method returns before the PDF has been written.
            Process.Start(Path.Combine(FormMain.m_sAppPath, "PDFProcessor.exe"), cmd);
        }

        /// <summary>
        /// Rewrites the file through a temporary copy and drops every line containing a closing
        /// body or html tag; the whole line is dropped, so any other markup on it is lost too.
        /// </summary>
        private static void RemoveEndTags(string htmlfile)
        {
            string tempfile = FormMain.m_sHtmlPath + "temprep.txt";
            StreamWriter outdoc= new StreamWriter(tempfile, false, new System.Text.UTF8Encoding(true));
            StreamReader indoc = new StreamReader(htmlfile, new System.Text.UTF8Encoding(true));
            string s = indoc.ReadLine();
            while (s != null)
            {
                if (!s.Contains("</body>") && !s.Contains("</html>")) 
                { 
                    outdoc.WriteLine(s); 
                }
                s = indoc.ReadLine();
            }
            outdoc.Close();
            indoc.Close();
            // The filtered copy overwrites the original report, and then the temporary file is
            // deleted.
            File.Copy(FormMain.m_sHtmlPath + "temprep.txt", htmlfile, true);
            File.Delete(tempfile);
        }


        /// <summary>
        /// Appends the detailed-results tree as indented lines in depth-first order without
        /// recursion: nodesInLevel works as a stack holding, for each depth, the handle of the node
        /// being visited there, and a zero handle at the current depth ends the walk.
        /// </summary>
        private static void AddDetailsTree( string htmlfile)
        {
            int j, imgNum;
            string name;
            TreeNode tn;

            System.IntPtr[] nodesInLevel = new System.IntPtr[33];
            bool[] lastInLevel = new bool[33];

            StreamWriter outdoc = new StreamWriter(htmlfile, true, new System.Text.UTF8Encoding(true));
            // These page-break paragraphs start the tree on a new PDF page.
            outdoc.WriteLine("<p style=\"page-break-after: always;\"> &nbsp;</p>");
            outdoc.WriteLine("<p style=\"page-break-before: always;\"> &nbsp;</p>");
            outdoc.WriteLine("<h2 align=\"right\"><a name=\"detailstree\" id=\"detailstree\"><font size=\"+3\" color=\"#999999\" face=\"Arial\">Details Tree</font></a></h2><br>");
            outdoc.WriteLine("<font face=\"Arial\">");

            // Nodes[0] must exist, so the tree needs at least one root node.
            nodesInLevel[0] = FormMain.currentInstance.treeViewDetailedResults.Nodes[0].Handle;
            int level = 0;
            lastInLevel[0] = FormMain.currentInstance.treeViewDetailedResults.Nodes.Count > 1;

            while (nodesInLevel[level] != System.IntPtr.Zero) // starting point is the first node in the tree
            {
                tn = TreeNode.FromHandle(FormMain.currentInstance.treeViewDetailedResults, nodesInLevel[level]);
                imgNum = tn.ImageIndex;
                name = tn.Text;
                string handleval = tn.Handle.ToString();

                // Each level of depth adds four non-breaking spaces of indent.
                for (j = 0; j < level; j++)
                { 
                    outdoc.Write("&nbsp;&nbsp;&nbsp;&nbsp;"); 
                }

                // The node's image index chooses the status mark: 3 gives a red X, 2 a red
                // exclamation mark, 1 a green check, and any other value only spacing.
                switch (imgNum)
                {
                    case 3:
                        outdoc.Write("<font color=\"#C80000\"><b>X </b></font>");
                        break;
                    case 2:
                        outdoc.Write("<font color=\"#C80000\"><b>! </b></font>");
                        break;
                    case 1:
                        outdoc.Write("<font color=\"#00B800\"><b>&radic; </b></font>");
                        break;
                    default:
                        outdoc.Write("&nbsp;&nbsp;");
                        break;
                }

                if (FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeLog", 1) == 1)
                {
                    // The anchor name is the node handle; when the log is included, the entry also
                    // links to #log plus that handle, which matches a log anchor whose name was
                    // that handle before AddEngLog prefixed it.
                    outdoc.WriteLine("<a name=\"" + handleval + "\" id=\"" + handleval + "\" href=\"#log" + handleval + "\">" + name + "</a><br>\n");
                }
                else
                {
                    outdoc.WriteLine("<a name=\"" + handleval + "\" id=\"" + handleval + "\">" + name + "</a><br>\n");
                }

                // The walk descends into the first child if there is one; otherwise the slot below
                // is cleared.
                if (level < nodesInLevel.Length - 1 && tn.Nodes.Count != 0) 
                { 
                    nodesInLevel[level + 1] = tn.Nodes[0].Handle; 
                }
                else 
                { 
                    nodesInLevel[level + 1] = System.IntPtr.Zero; 
                }

                if (nodesInLevel[level + 1] != System.IntPtr.Zero)
                {
                    ++level;
                }
                else
                {
                    // With no child, the walk moves to the next sibling at the same depth, or else
                    // climbs until some ancestor has a next sibling.
                    if (tn.NextNode != null) 
                    { 
                        nodesInLevel[level] = tn.NextNode.Handle; 
                    }
                    else if (tn.Parent != null)
                    {
                        // Example: root A with children A1 and A2, then root B. After A2, which
                        // has no child and no sibling, tn becomes B and level drops to 0, so B is
                        // written next. After B, which has no parent and no sibling, the loop
                        // breaks.
                        tn = tn.Parent.NextNode;
                        --level;
                        // Climbing stops at depth 0, where a null tn clears slot 0 and the outer
                        // while ends.
                        while (level > 0 && tn == null)
                        {
                            --level;
                            if (nodesInLevel[level] == System.IntPtr.Zero) 
                            { 
                                tn = null; 
                            }
                            else
                            {
                                tn = TreeNode.FromHandle(FormMain.currentInstance.treeViewDetailedResults, nodesInLevel[level]).NextNode;
                            }
                        }
                        if (tn != null) 
                        { 
                            nodesInLevel[level] = tn.Handle; 
                        }
                        else 
                        { 
                            nodesInLevel[level] = System.IntPtr.Zero; 
                        }
                    }
                    else
                    {
                        // A root node with no next sibling is the last node in the tree.
                        break;
                    }

                    // When the walk does not descend and ends up at depth 0 or 1, an extra break
                    // spaces out the upper-level groups.
                    if (level < 2)
                    {
                        outdoc.Write("<br>"); 
                    }
                }
                if (nodesInLevel[level] == System.IntPtr.Zero) 
                { 
                    lastInLevel[level] = false; 
                }
                else 
                { 
                    lastInLevel[level] = !(TreeNode.FromHandle(FormMain.currentInstance.treeViewDetailedResults, nodesInLevel[level]).NextNode == null); 
                }
            }
            // This restores the closing tags removed earlier, so the file is complete when no log
            // is appended.
            outdoc.WriteLine("\n</font></p>\n</body></html>");
            outdoc.Close();
        }

        /// <summary>
        /// Appends the engineering log page and skips its lines containing opening html or body
        /// tags, so its content joins the report's body.
        /// </summary>
        private static void AddEngLog(string htmlfile)
        {
            StreamWriter outdoc = new StreamWriter(htmlfile, true, new System.Text.UTF8Encoding(true));
            outdoc.WriteLine("<p style=\"page-break-after: always;\"> &nbsp;</p>");
            outdoc.WriteLine("<p style=\"page-break-before: always;\"> &nbsp;</p>");
            outdoc.WriteLine("<h2 align=\"right\"><a name=\"englog\" id=\"englog\"><font size=\"+3\" color=\"#999999\" face=\"Arial\">Engineering Log</font></a></h2><br>");
            outdoc.WriteLine("<font face=\"Arial\">");

            string olog_filename = FormMain.m_sHtmlPath + "\\ENGLOG.html";
            StreamReader indoc = new StreamReader(olog_filename);

            string s = indoc.ReadLine();
            while (s != null)
            {
                if (!s.Contains("<html>") && !s.Contains("<body>"))
                {
                    // The log prefix on anchor names keeps them from clashing with the tree's
                    // handle-named anchors, and tree: links become in-page fragment links.
                    if (s.Contains("name=\"")) { s = s.Replace("name=\"", "name=\"log"); }
                    if (s.Contains("href=\"tree:")) { s = s.Replace("href=\"tree:", "href=\"#"); }
                    outdoc.WriteLine(s);
                }
                s = indoc.ReadLine();
            }

            indoc.Close();
            outdoc.Close();
        }
    }
}
