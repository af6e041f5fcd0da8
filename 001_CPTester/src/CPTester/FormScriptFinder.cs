/*
 * Lists the Tcl scripts in FormMain.m_sTclPath whose header marks them as the requested script
 * type, and lets the user pick one. The constructor reads the first two lines of each *.tcl file.
 * It shows the title in the list and stores the file name and description in the item Tag. After
 * the dialog closes with OK, the caller reads that Tag through GetSelectedScript.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace CPTester
{
    /// <summary>
    /// Summary description for FormScriptFinder.
    /// </summary>
    public partial class FormScriptFinder : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private Label Title;
        private ListView listView1;

        public FormScriptFinder(string scriptType)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            
            string maskTitle = "#<" + scriptType + ">"; //mask format #<SUBSTRATE> , #<OBTURATION> , #<MASTERCONE>
            int titleChars = maskTitle.Length;

            string line;

            DirectoryInfo currentDir = new DirectoryInfo(FormMain.m_sTclPath);

            FileInfo[] tclScripts = currentDir.GetFiles("*.tcl");
            TextReader tr;
            string title;
            string desc;
            int index;
            foreach (FileInfo fInfo in tclScripts)
            {
                tr = File.OpenText(fInfo.FullName);
                //Reads script title
                line = tr.ReadLine();
                if (line != null && line.StartsWith(maskTitle))
                {
                    // IndexOf returns -1 when no closing tag follows, and then the title runs to
                    // the end of the line. Example: scriptType SUBSTRATE gives a 12-character
                    // mask, so '#<SUBSTRATE>Base test</SUBSTRATE>' has '</' at 21 and the title is
                    // the 9 characters 'Base test'.
                    index = line.IndexOf("</", titleChars);
                    if (index < titleChars)
                    {
                        index = line.Length;
                    }
                    title = line.Substring(titleChars, index - titleChars);
                    //Read script description
                    line = tr.ReadLine();
                    // The second line must start with the 7-character #<EDIT> tag. Otherwise the
                    // file is left out of the list even when its title matched.
                    if (line != null && line.StartsWith("#<EDIT>"))
                    {
                        index = line.IndexOf("</", 7);
                        if (index < 7)
                        {
                            index = line.Length;
                        }
                        desc = line.Substring(7, index - 7);
                        var item = new ListViewItem(title);
                        // Tag holds 'name|description', the string GetSelectedScript hands back.
                        item.Tag = fInfo.Name + "|" + desc;
                        listView1.Items.Add(item);
                    }
                }
                tr.Close();
            }
        }

        public string GetSelectedScript()
        {
            if (listView1.SelectedItems.Count > 0)
            {
                ListViewItem item = listView1.SelectedItems[0];
                return (string)(item.Tag);
            }
            else
            {
                return string.Empty;
            }
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                // With nothing selected, OK acts as Cancel, so a caller that sees OK gets a
                // selected item's Tag from GetSelectedScript.
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
            Close();
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
