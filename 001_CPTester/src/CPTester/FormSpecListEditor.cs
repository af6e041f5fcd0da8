/*
 * Lets the user attach a PDF to each specification listed in SpecIndexNew.txt under
 * FormMain.m_sSpecPath. The constructor parses the index into scheme names and, for each scheme,
 * parallel lists of display names and file names. Choosing a scheme fills the list box, and
 * choosing an entry enables the import button. Importing copies the chosen PDF into the spec
 * folder under the file name the index gives for that entry.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace CPTester
{
	/// <summary>
	/// Summary description for FormSpecListEditor.
	/// </summary>
	public partial class FormSpecListEditor : System.Windows.Forms.Form
	{
        /// <summary>
        /// Holds one List&lt;string&gt; per scheme, in the same order as schemeList and the
        /// cbScheme items. Entry k of a names list matches entry k of the files list at the same
        /// scheme index.
        /// </summary>
        private System.Collections.ArrayList groupSpecNames;
        private System.Collections.ArrayList groupSpecFiles;
        private List<string> schemeList;
        /// <summary>
        /// Starting folder for the open dialog: the spec folder at first, then the folder of the
        /// last imported PDF.
        /// </summary>
        private string lastdir;

        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button buttonAddSpec;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelScheme;
        private ComboBox cbScheme;
        

		public FormSpecListEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            string subIndex = FormMain.m_sSpecPath + "\\SpecIndexNew.txt";
            lastdir = FormMain.m_sSpecPath;
            if (File.Exists(subIndex))
            {
                string[] stags = File.ReadAllLines(subIndex);
                groupSpecNames = new ArrayList();
                groupSpecFiles = new ArrayList();
                List<string> names = new List<string>();
                List<string> files = new List<string>();
                schemeList = new List<string>();
                // False until the first '!' line; from then on each new '!' line closes the group
                // gathered so far. Entries before the first '!' line stay in the first scheme's
                // group.
                bool nextScheme = false;
                for (int i = 0; i < stags.Length; i++)
                {
                    if (stags[i].StartsWith("!"))
                    {
                        if (nextScheme)
                        {
                            groupSpecNames.Add(names);
                            groupSpecFiles.Add(files);
                            names = new List<string>();
                            files = new List<string>();
                        }
                        else
                        {
                            nextScheme = true;
                        }
                        schemeList.Add(stags[i].Substring(1).Trim());
                    }
                    else if(stags[i].Trim().Length > 0)
                    {
                        // Column 0 is ignored; column 1 is the display name and column 2 the file
                        // name. Example: '!Alpha', '1, Spec A, a.pdf', '!Beta', '2, Spec B, b.pdf'
                        // yields schemes Alpha and Beta, with names [Spec A] and [Spec B] and
                        // files [a.pdf] and [b.pdf].
                        string[] cols = stags[i].Split(',');
                        names.Add(cols[1].Trim());
                        files.Add(cols[2].Trim());
                    }
                }
                // The last scheme's group has no following '!' line to close it, so it is added
                // here.
                if (nextScheme)
                {
                    nextScheme = false;
                    groupSpecNames.Add(names);
                    groupSpecFiles.Add(files);
                }
                if (schemeList.Count > 0)
                {
                    cbScheme.Items.AddRange(schemeList.ToArray());
                    // Setting index 0 raises cbScheme_SelectedIndexChanged, which fills the list
                    // box with the first scheme's names.
                    cbScheme.SelectedIndex = 0;
                }
                else
                {
                    MessageBox.Show("Cannot find the specification Index file, please contact Cyvetix Support.", FormMain.lang.GetMessage(565), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("Cannot find the specification Index file, please contact Cyvetix Support.", FormMain.lang.GetMessage(565), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Stays disabled until an entry is picked in the list box.
            buttonAddSpec.Enabled = false;
		}

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void cbScheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            listBox1.Items.Clear();
            int scheme = cbScheme.SelectedIndex;
            List<string> sNames = (List<string>)groupSpecNames[scheme];
            for (int k = 0; k < sNames.Count; k++)
            {
                listBox1.Items.Add(sNames[k]);
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The button is never disabled again here, so after a scheme change clears the list,
            // buttonAddSpec_Click checks both indices itself.
            if (listBox1.SelectedIndex >= 0)
            {
                buttonAddSpec.Enabled = true;
            }
        }

        private void buttonAddSpec_Click(object sender, EventArgs e)
        {
            int scheme = cbScheme.SelectedIndex;
            int specIndex = listBox1.SelectedIndex;
            if (scheme < 0 || specIndex < 0)
            {
                return;
            }
            string specFile = ((List<string>)groupSpecFiles[scheme])[specIndex];
            specFile = FormMain.m_sSpecPath + "\\" + specFile;
            string specName = ((List<string>)groupSpecNames[scheme])[specIndex];

            string fileName = "";
            OpenFileDialog f = new OpenFileDialog();
            f.InitialDirectory = lastdir;
            f.Filter = "PDF File(*.PDF)|"; 
            f.Multiselect = false;
            f.CheckFileExists = true;
            if (f.ShowDialog() == DialogResult.OK)
            {
                fileName = f.FileName;
                // Overwrites any PDF already linked to this entry. The copy takes the file name
                // from the index, not the name of the chosen file.
                File.Copy(fileName, specFile, true);
                lastdir = Path.GetDirectoryName(fileName);
                MessageBox.Show(specName + " has been imported to CPT successfully.", FormMain.lang.GetMessage(565), MessageBoxButtons.OK, MessageBoxIcon.Information);                
            }
            else
            {
                MessageBox.Show("No specification imported", FormMain.lang.GetMessage(565), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
	}
}
