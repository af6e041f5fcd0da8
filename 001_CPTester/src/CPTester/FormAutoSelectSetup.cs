/*
 * Runs a dialog that edits the auto-selection settings of one profile: the data source, the AID,
 * tag and match flags, and a priority-ordered list of rows that map a match value to a scenario
 * with an optional note. The constructor reads these from the profile into the controls, and only
 * Save writes them back, so Cancel leaves the profile untouched. The source combo holds the
 * designer's built-in entries followed by labels read from TCL scripts, kept index-aligned with a
 * parallel list of script file names. Rows can also be searched, reordered, sorted by column, and
 * imported from or exported to CSV.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace CPTester
{
	public class FormAutoSelectSetup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Script file names in the same order as their labels were appended to comboBoxSource, so
		/// combo index minus DefaultAutoOptionsCount indexes this list.
		/// </summary>
		private List<string> AutoSelectScriptUser = new List<string>();
		private ColumnSorter colsorter = new ColumnSorter();
		/// <summary>
		/// Profile being edited; only buttonSaveExit_Click writes to it.
		/// </summary>
		private ProfileDefinition prf;
		/// <summary>
		/// Number of built-in combo entries before script labels are added; the offset between
		/// combo indices and AutoSelectScriptUser indices.
		/// </summary>
		private int DefaultAutoOptionsCount;
		/// <summary>
		/// Row index where the next search starts; set past each match and reset to 0 by Insert and
		/// at the end of the list.
		/// </summary>
		private int searchid;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnBIN;
		private System.Windows.Forms.ColumnHeader columnProfile;
		private System.Windows.Forms.TextBox editBIN;
		private System.Windows.Forms.TextBox editProfile;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Button buttonSaveExit;
		private System.Windows.Forms.Button buttonCance;
		private System.Windows.Forms.Button buttonAddInsert;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonEdit;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.ColumnHeader columnHeaderNote;
		private System.Windows.Forms.TextBox textBoxNote;
		private System.Windows.Forms.TextBox textBoxTag;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxApp;
		private System.Windows.Forms.ComboBox comboBoxSource;
		private System.Windows.Forms.Label labelAID;
		private System.Windows.Forms.Label labelTag;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckBox checkBoxRegexp;
		private System.Windows.Forms.CheckBox checkBoxGetData;
		private System.Windows.Forms.TextBox textBoxSearch;
		private System.Windows.Forms.Button buttonSearch;
		private System.Windows.Forms.Button buttonimport;
		private System.Windows.Forms.Button buttonexport;

		public FormAutoSelectSetup(ProfileDefinition parentProfile)
		{
			InitializeComponent();
			searchid=0;

			// Must be captured before AutoSelectScriptParse appends script labels, or the offset
			// would include them.
			DefaultAutoOptionsCount = comboBoxSource.Items.Count;
			prf = parentProfile;

			AutoSelectScriptParse(AutoSelectScriptUser);

			bool found = false;
			for (int i=0; i<AutoSelectScriptUser.Count; i++)
			{
				// Example: with two built-in entries and scripts a.tcl and b.tcl found, a stored
				// script of b.tcl selects combo index 3.
				if (AutoSelectScriptUser[i] == prf.autoSelectionScript)
				{
					comboBoxSource.SelectedIndex = i+DefaultAutoOptionsCount;
					found = true;
					break;
				}
			}

			if (found == false)
			{
                // A non-empty script that matches no parsed user script is shown as the chip
                // AID/Tag entry at index 1; an empty script means index 0.
                if (prf.autoSelectionScript.Length > 0)
                    comboBoxSource.SelectedIndex = 1;
                else
                    comboBoxSource.SelectedIndex = 0;
			}
			textBoxApp.Text = prf.autoSelectionAID;
			textBoxTag.Text = prf.autoSelectionTag;
			// Each box is checked when masking the stored mode with its flag gives something other
			// than MatchBINOnly.
			checkBoxGetData.Checked = (prf.autoSelectionMatch & ProfileDefinition.MatchingMode.MatchResponseToData) != ProfileDefinition.MatchingMode.MatchBINOnly;
			checkBoxRegexp.Checked = (prf.autoSelectionMatch & ProfileDefinition.MatchingMode.MatchRegularExpression) != ProfileDefinition.MatchingMode.MatchBINOnly;

            //Check any converted scenarios
            string missing = "";
			foreach( string selection in prf.autoSelections) 
			{
                // Stored rows are value|scenario file|note; split[1] is a path relative to the
                // Profiles folder and is replaced by the display name before the row is shown.
                string[] split = selection.Split('|');
                
                //Check for transformed scenarios. Only check to display missing in DPackage case
                if (System.IO.File.Exists(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + split[1]))
				{		
                    split[1] = ProfileDefinition.GetProfileNameFromPath(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + split[1]);
					ListViewItem item = new ListViewItem(split);
					listView1.Items.Add(item);
				}
                else
                    missing = missing + (split[1] + "\n");
			}

			//If none found assume DPackage case and import from txt.
			if (prf.autoSelections.Count == 0)
			{
				// Fallback used only when the profile has no stored rows.
				string path = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\AutoSelect.txt";
				if (System.IO.File.Exists(path))
				{
					string[] conf = System.IO.File.ReadAllLines(path);

					int i = 0;
					foreach (string txtline in conf)
					{						
						// Each line is split at its first space into value and scenario path; i >
						// 1 skips lines with no space or with fewer than two characters before it.
						// Example: "4000 Visa.xrm" gives i = 4, value "4000".
						i = txtline.IndexOf(' ');
						if (i > 1)
						{
							string [] vals = new string[2];
							vals[0] = txtline.Substring(0, i);
							vals[1] = ProfileDefinition.GetProfileNameFromPath(txtline.Substring(i + 1));
							listView1.Items.Add(new ListViewItem(vals));
						}
					}
				}
			}

            // A blank placeholder row is kept at the end; Insert fills the first blank row, and
            // Save skips rows with an empty value so the placeholder is never stored.
            listView1.Items.Add(new ListViewItem(new string[] { "", "" }));

            //alert relating missing scenarios
            if (missing.Length > 0)
				MessageBox.Show("Following Scenarios were not found in the LocalProfiles\\Profiles folder of your installation, and hence were not imported:\n" + missing );


        }

		/*****************************************************************************
		  Function:		AutoSelectScriptParse
		  Description:	Read user TCL scripts to find auto select descriptions.
		  Returns:		void 
		  Notes:	
		*****************************************************************************/
		private void AutoSelectScriptParse(List<string> AutoSelectScriptUser)
		{
			// A script qualifies when its first line starts with "#<AUTO>"; the label is the text
			// after that prefix up to "</", or to the end of the line.
			string labeltop = "AUTO";
			string toplineValue = "#<" + labeltop + ">";
			int startoflabel = toplineValue.Length;

			String toplineStr, labelStr, scriptPath;
			int iEndOfLabel;

			DirectoryInfo directory = new DirectoryInfo(FormMain.m_sTclPath);
			FileInfo[] files = directory.GetFiles("*.tcl");
			TextReader reader;

			//Look for prefix in auto.tcl file.
			foreach (FileInfo file in files)
			{
				scriptPath = file.FullName;
				reader = System.IO.File.OpenText(scriptPath);
				toplineStr = reader.ReadLine();
				reader.Close();
				if (toplineStr != null && toplineStr.StartsWith(toplineValue))
				{
					// Example: "#<AUTO>My Select</AUTO>" gives startoflabel 7 and the label "My
					// Select". IndexOf returns -1 when "</" is absent, which falls below
					// startoflabel and selects the whole rest of the line.
					iEndOfLabel = toplineStr.IndexOf("</", startoflabel);
					if (iEndOfLabel < startoflabel)
					{
						iEndOfLabel = toplineStr.Length;
					}
					labelStr = toplineStr.Substring(startoflabel, iEndOfLabel - startoflabel);

					// Label and file name are added together so the two lists stay index-aligned.
					comboBoxSource.Items.Add(labelStr);
					AutoSelectScriptUser.Add(file.Name);
				}
			}	
		}

        private void buttonSaveExit_Click(object sender, System.EventArgs e)
		{
			// Every source other than index 0 reads chip data, so an AID is required for those.
			if ((comboBoxSource.SelectedIndex > 0) && (textBoxApp.Text.Length == 0))
			{
				MessageBox.Show("At least one valid AID is required in the AID field.", "Definition Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return;
			}
			
			// The list is rebuilt from scratch; rows with an empty value or whose scenario file
			// does not exist are dropped without warning.
			prf.autoSelections.Clear();
			foreach( ListViewItem item in listView1.Items) 
			{				
                if (item.SubItems[0].Text.Length > 0 && System.IO.File.Exists(ProfileDefinition.ConvertPNameToFilePath(item.SubItems[1].Text, true)))
                {
                    // The true form of ConvertPNameToFilePath is used for the existence check and
                    // the false form is stored; the note is XML-converted and appended only when
                    // present.
                    string st = item.SubItems[0].Text + "|" + ProfileDefinition.ConvertPNameToFilePath(item.SubItems[1].Text, false);
                    if (item.SubItems.Count>2 && item.SubItems[2].Text.Length>0)
                        st = st + "|" + FormMain.ConvertStringForXML(item.SubItems[2].Text, true);
                    
                    prf.autoSelections.Add(st);
                }
            }

            switch (comboBoxSource.SelectedIndex)
			{
                case 0: prf.autoSelectionScript = "";
                    break;
                case 1: {
                        prf.autoSelectionScript = "AidTagSelection.tcl";
                        if (!prf.autoSelectionScript.Contains("BuildScenario")) prf.autoIsByChip = true;

                        break;
                    }

                // Script labels start after the built-in entries, so subtracting
                // DefaultAutoOptionsCount gives the matching file name.
                default: prf.autoSelectionScript = AutoSelectScriptUser[comboBoxSource.SelectedIndex - DefaultAutoOptionsCount];
                    break;
            }

            prf.autoSelectionTag = textBoxTag.Text;
			prf.autoSelectionAID = textBoxApp.Text;
			// Reset to zero first so flags cleared in the dialog do not survive from the previous
			// value.
			prf.autoSelectionMatch=0;
			if (checkBoxRegexp.Checked)
				prf.autoSelectionMatch |= ProfileDefinition.MatchingMode.MatchRegularExpression;

			if (checkBoxGetData.Checked)
				prf.autoSelectionMatch |= ProfileDefinition.MatchingMode.MatchResponseToData;

			// DialogResult is set before Close so the caller of ShowDialog sees OK.
			this.DialogResult = DialogResult.OK;
            FormMain.peventLog.LogEvent(ProfileEventLog.EventCode.ev_autolist_edit, prf.name, "");

            Close();
		}

        private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			FormMain.currentInstance.AppHelp(this, "html\\hs75.htm");
		}

		private void buttonCance_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void buttonAddInsert_Click(object sender, System.EventArgs e)
		{
			// Requires a scenario name of at least three characters, a non-empty value and an
			// existing scenario file; otherwise returns silently with the edit boxes unchanged.
			if ((editProfile.Text.Length < 3) || (editBIN.Text.Length < 1))
				return;
            if (false == System.IO.File.Exists(ProfileDefinition.ConvertPNameToFilePath(editProfile.Text, true)))
                return;

            // Row contents change, so a search in progress restarts from the top.
            searchid = 0;
			ListView.SelectedListViewItemCollection sel = this.listView1.SelectedItems;
			if (sel.Count > 0)
			{
				
				// With a row selected, Insert overwrites it; this is how Edit followed by Insert
				// changes an entry.
				sel[0].SubItems[1].Text = editProfile.Text;
				sel[0].SubItems[0].Text = editBIN.Text;
				if (sel[0].SubItems.Count > 2)
					sel[0].SubItems[2].Text = textBoxNote.Text;
				else
					sel[0].SubItems.Add(textBoxNote.Text);
			}
			else
			{
				bool found= false;
				// Without a selection, the entry goes into the first row whose value is empty,
				// normally the trailing placeholder.
				for (int i=0; i<listView1.Items.Count; i++) {
					if (listView1.Items[i].SubItems[0].Text.Length == 0) {
						listView1.Items[i].SubItems[0].Text=editBIN.Text;
						listView1.Items[i].SubItems[1].Text=editProfile.Text;
						if (listView1.Items[i].SubItems.Count > 2)
							listView1.Items[i].SubItems[2].Text = textBoxNote.Text;
						else
							listView1.Items[i].SubItems.Add(textBoxNote.Text);
						found = true;
						break;
					}
				}

				// When a blank row was filled, a new blank placeholder is appended; when none
				// existed, the entry itself is appended as a new last row.
				string[] vals = new string[] { found ? "" : editBIN.Text,  found ? "" : editProfile.Text, found ? "" : textBoxNote.Text };
				listView1.Items.Add(new ListViewItem(vals));
			}
			editBIN.Text = "";
			editProfile.Text = "";
			textBoxNote.Text = "";
		}

        private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			ProfileLoader loader;

			loader = new ProfileLoader(".xrm", "Scenarios",  null, true);
			if (loader.ShowDialog() == DialogResult.OK)
			{
                // The text box holds the display name; Save and export convert it back to a file
                // path.
                this.editProfile.Text = ProfileDefinition.GetProfileNameFromPath(loader.GetSelectedFile());
			}
		}

		private void buttonEdit_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedListViewItemCollection sel= this.listView1.SelectedItems;
			if (sel.Count > 0)
			{
				// Copies the selected row into the edit boxes; the row stays selected, so a
				// following Insert overwrites it.
				editProfile.Text = sel[0].SubItems[1].Text;
				editBIN.Text = sel[0].SubItems[0].Text;
				if (sel[0].SubItems.Count > 2)
					this.textBoxNote.Text = sel[0].SubItems[2].Text;
				else
					this.textBoxNote.Text = "";
			}
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedListViewItemCollection sel= this.listView1.SelectedItems;
			foreach(ListViewItem item in sel)
				listView1.Items.Remove(item);
		}

		private void buttonUp_Click(object sender, System.EventArgs e)
		{
			// Only the first selected row moves. Row order is the priority order, since the list
			// tooltip says the first match is used.
			if (listView1.SelectedIndices.Count > 0)
			{
				int index = listView1.SelectedIndices[0];    
				if (index > 0)
				{
					ListViewItem item = listView1.Items[index];    
					listView1.Items.RemoveAt(index);
					listView1.Items.Insert(index -1, item);    
				}
			}
		}

		private void buttonDown_Click(object sender, System.EventArgs e)
		{
			if (listView1.SelectedIndices.Count > 0)
			{
				int index = listView1.SelectedIndices[0];    
				// The last row cannot move down; moving a row below the trailing blank row leaves
				// that blank row above it.
				if (index < listView1.Items.Count -1)
				{
					ListViewItem item = listView1.Items[index];    
					listView1.Items.RemoveAt(index);
					listView1.Items.Insert(index + 1, item);    
				}
			}			
		}


		private void comboBoxSource_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// AID and Tag apply only to sources that read chip data, so they are disabled for the
			// magnetic stripe entry at index 0.
			if (this.comboBoxSource.SelectedIndex > 0)
			{
				this.textBoxApp.Enabled = true;
				this.textBoxTag.Enabled = true;
			}
			else
			{
				this.textBoxApp.Enabled = false;
				this.textBoxTag.Enabled = false;
			}

		}

		/*****************************************************************************
		  Function:		listView1_ColumnClick
		  Description:	Handle list coulmn sorting.
		  Returns:		void 
		  Notes:	
		*****************************************************************************/
		private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
		{  
			// Set the ListViewItemSorter property to the column sorter.
			this.listView1.ListViewItemSorter = colsorter;     
			// Determine if clicked column is already the column that is being sorted.
			if (e.Column == colsorter.CurrentColumn)
			{
				// Reverse the current sort direction for this column.
				colsorter.ToggleSortOrder();
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				colsorter.CurrentColumn = e.Column;
				// Clicking a new column always starts ascending; clicking the same column again
				// flips the direction. Sorting changes the priority order that Save stores.
				colsorter.order = SortOrder.Ascending;
			}			// Perform the sort with these new sort options.
			this.listView1.Sort();
		}

		/// <summary>
		/// Provide an IComparer function to support field compare
		/// </summary>
		public class ColumnSorter : System.Collections.IComparer
		{
			/// <summary>
			/// Column index compared by Compare; changed by listView1_ColumnClick.
			/// </summary>
			public int CurrentColumn = 0; 
			/// <summary>
			/// Starts as SortOrder.None, which Compare treats like ascending and ToggleSortOrder
			/// turns into Ascending.
			/// </summary>
			public SortOrder order; 

			public int Compare(Object x, Object y) 
			{ 
				int result;
				// The comparison mode is chosen from x alone: when x's subitem has a Tag, both
				// Tags are cast to double and compared numerically; otherwise the subitem texts
				// are compared as strings.
				if (((ListViewItem)x).SubItems[CurrentColumn].Tag == null)
				{
					result = String.Compare( ((ListViewItem)x).SubItems[CurrentColumn].Text, 
						((ListViewItem)y).SubItems[CurrentColumn].Text);
				}
				else
				{
					double num1 = (double)((ListViewItem)x).SubItems[CurrentColumn].Tag;
					double num2 = (double)((ListViewItem)y).SubItems[CurrentColumn].Tag;
					if (num1 > num2)
						result = 1;
					else
						if (num1 == num2)
						result = 0;
					else
						result = -1;
				}
				// Determine whether the sort order is descending.
				if (order == SortOrder.Descending)
					// Invert the value returned by String.Compare.
					result *= -1;
				return result;
			}

			// Call this method to change the sort mode (ascending/descending)
			public void ToggleSortOrder()  
			{
				// Any order other than Ascending, including None, becomes Ascending.
				if (order == SortOrder.Ascending) 
					order = SortOrder.Descending; 
				else order = SortOrder.Ascending; 
			} 

		} 

		
		/// <summary>
		/// Search list based on what is typed in the find text box
		/// </summary>
		
		private void buttonSearch_Click(object sender, EventArgs e)
		{
			// Matching is a case-sensitive substring test on value|scenario|note with the note
			// XML-converted as Save stores it; an empty search text matches the first non-blank
			// row from searchid.
			string searchstring = textBoxSearch.Text.Trim();
			buttonSearch.Text = "Search Next";

			int i;
			for (i=searchid; i<listView1.Items.Count; i++) {
				ListViewItem item = listView1.Items[i];
				if (item.SubItems[0].Text.Length>0) {
					string st = item.SubItems[0].Text + "|" + item.SubItems[1].Text;
					if (item.SubItems.Count>2 && item.SubItems[2].Text.Length>0)
						st = st + "|" + FormMain.ConvertStringForXML(item.SubItems[2].Text, true);
					if (st.Contains(searchstring)) {
						listView1.SelectedIndices.Clear(); 
						listView1.SelectedIndices.Add(i);
						editBIN.Text = item.SubItems[0].Text;
						editProfile.Text = item.SubItems[1].Text;
						if (item.SubItems.Count>2 && item.SubItems[2].Text.Length>0)
							textBoxNote.Text = item.SubItems[2].Text;
						// Example: a match at row 2 sets searchid to 3, so the next click
						// continues from row 3.
						searchid = i+1;
						break;
					}
				}
			}
			// i reaches Items.Count only when the loop found no match from searchid onward, so the
			// search wraps to the start on the next click.
			if (i == listView1.Items.Count) { //Reach the end of list, start searching from beginning again next time.
				buttonSearch.Text = "Search list";
				searchid=0;
				System.Windows.Forms.MessageBox.Show("Reached End of List, click \"Search list\" again to start from beginning of list");
			}
		}


		/// <summary>
		/// Allow the user to import auto selections from a CSV file..
		/// Header in cvs file : value,profile,note
		/// </summary>
		
		private void buttonImport_Click(object sender, EventArgs e)
		{
			// Setting slot 2 supplies the starting folder; when it does not exist, the current
			// directory is used and saved in its place.
			string dictDir = FormMain.mGenSetAccess.GetImportCPTXMLFormat(2);
			string errMessage = "";

            if (false == System.IO.Directory.Exists(dictDir))
			{
				dictDir = System.IO.Directory.GetCurrentDirectory();
				FormMain.mGenSetAccess.SetImportCPTXMLFormat(dictDir, 2, true);
			}

			OpenFileDialog dbfile = new OpenFileDialog();
			dbfile.InitialDirectory = dictDir;
			dbfile.CheckFileExists = true;
			dbfile.Filter="CSV Files(*.csv)|*.csv";
			dbfile.Multiselect = false;
			string csvfile = "";

			if (dbfile.ShowDialog() == DialogResult.OK)
			{
				csvfile = dbfile.FileNames[0];
				// The existing rows are cleared as soon as a file is chosen, and no blank
				// placeholder row is added after import.
				this.listView1.Items.Clear();
				if (System.IO.File.Exists(csvfile))
				{
					TextReader reader = System.IO.File.OpenText(csvfile);

					String stringLine = reader.ReadLine();
					while (stringLine != null)
					{
						if (stringLine.Length > 0)
						{
							// The header line beginning with "value" and any line without a comma
							// are skipped.
							if (!stringLine.Trim().StartsWith("value") && stringLine.IndexOf(',') >= 0)	//Skip header and lines without a comma
							{
								// Column 1 is a scenario path relative to the Profiles folder;
								// columns after the third become extra subitems of the row.
								string[] selectStr = stringLine.Split(',');
                                //Check for transformed scenarios when importing from csv. 
								//If missing prompt user that scenario was dropped on import.
								if (System.IO.File.Exists(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + selectStr[1]))
								{
									selectStr[1] = ProfileDefinition.GetProfileNameFromPath(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + selectStr[1]);

									ListViewItem item = new ListViewItem(selectStr);
									this.listView1.Items.Add(item);
								}
                                else
                                    errMessage = errMessage + (selectStr[1] + "\n");
							}
						}
						stringLine = reader.ReadLine();
					}
					reader.Close();                    
				}
                //alert relating missing scenarios
                if (errMessage.Length > 0)
					MessageBox.Show("Following Scenarios were not found in the LocalProfiles\\Profiles folder of your installation, and hence were not imported:\n" + errMessage );
			}
		}
		
		/// <summary>
		/// Allow the user to export auto selections to a CSV file..
		/// Header in cvs file : value,scenario,note
		/// </summary>
		
		private void buttonExport_Click(object sender, EventArgs e)
		{
		// Uses the same setting slot 2 as import for the starting folder, falling back to the
		// current directory.
		string dictDir = FormMain.mGenSetAccess.GetImportCPTXMLFormat(2);

			SaveFileDialog mydlg = new SaveFileDialog();

			if (!System.IO.Directory.Exists(dictDir))
			{
				dictDir = System.IO.Directory.GetCurrentDirectory();
			}

			mydlg.InitialDirectory = dictDir;
			mydlg.Filter="CSV(*.csv)|*.csv";
			mydlg.OverwritePrompt = true;
			mydlg.FileName="autoselections.csv";

			if (mydlg.ShowDialog() == DialogResult.OK) 
			{
				string fileName = mydlg.FileName;
				StreamWriter sw = new StreamWriter(fileName);
				// Rows use the stored scenario path form and the raw note text, without the XML
				// conversion that Save applies; rows with an empty value are skipped.
				sw.WriteLine("value,scenario,note");

				foreach( ListViewItem item in listView1.Items) 
				{				
					if (item.SubItems[0].Text.Length > 0)
					{
						string st = item.SubItems[0].Text + "," + ProfileDefinition.ConvertPNameToFilePath(item.SubItems[1].Text, false);
						if (item.SubItems.Count>2 && item.SubItems[2].Text.Length>0)
							st = st + "," + item.SubItems[2].Text;
						sw.WriteLine(st);
					}
				}
				sw.Close();
				// Saves the chosen file path to setting slot 2.
				FormMain.mGenSetAccess.SetImportCPTXMLFormat(mydlg.FileName, 2, true);
			}
		}		
		
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on explicit disposal, not during finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAutoSelectSetup));
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnBIN = new System.Windows.Forms.ColumnHeader();
            this.columnProfile = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderNote = new System.Windows.Forms.ColumnHeader();
            this.editBIN = new System.Windows.Forms.TextBox();
            this.editProfile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonSaveExit = new System.Windows.Forms.Button();
            this.buttonCance = new System.Windows.Forms.Button();
            this.buttonAddInsert = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.textBoxNote = new System.Windows.Forms.TextBox();
            this.textBoxTag = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxApp = new System.Windows.Forms.TextBox();
            this.comboBoxSource = new System.Windows.Forms.ComboBox();
            this.labelAID = new System.Windows.Forms.Label();
            this.labelTag = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxGetData = new System.Windows.Forms.CheckBox();
            this.checkBoxRegexp = new System.Windows.Forms.CheckBox();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.buttonimport = new System.Windows.Forms.Button();
            this.buttonexport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnBIN,
            this.columnProfile,
            this.columnHeaderNote});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(6, 149);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(568, 269);
            this.listView1.TabIndex = 0;
            this.toolTip1.SetToolTip(this.listView1, "The options in priority order.\r\nThe first match will be used.");
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            // 
            // columnBIN
            // 
            this.columnBIN.Text = "Value";
            this.columnBIN.Width = 105;
            // 
            // columnProfile
            // 
            this.columnProfile.Text = "Scenario";
            this.columnProfile.Width = 294;
            // 
            // columnHeaderNote
            // 
            this.columnHeaderNote.Text = "Note";
            this.columnHeaderNote.Width = 602;
            // 
            // editBIN
            // 
            this.editBIN.Location = new System.Drawing.Point(6, 123);
            this.editBIN.Name = "editBIN";
            this.editBIN.Size = new System.Drawing.Size(104, 20);
            this.editBIN.TabIndex = 1;
            this.toolTip1.SetToolTip(this.editBIN, "Value of the data\r\nwith optional wildcard characters \'*\' or \'?\'");
            // 
            // editProfile
            // 
            this.editProfile.Location = new System.Drawing.Point(114, 123);
            this.editProfile.Name = "editProfile";
            this.editProfile.Size = new System.Drawing.Size(258, 20);
            this.editProfile.TabIndex = 2;
            this.toolTip1.SetToolTip(this.editProfile, "Enter scenario name or click browse button");
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(370, 123);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(27, 20);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "...";
            this.toolTip1.SetToolTip(this.buttonBrowse, "Browse for scenario");
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // buttonSaveExit
            // 
            this.buttonSaveExit.Location = new System.Drawing.Point(6, 499);
            this.buttonSaveExit.Name = "buttonSaveExit";
            this.buttonSaveExit.Size = new System.Drawing.Size(75, 23);
            this.buttonSaveExit.TabIndex = 4;
            this.buttonSaveExit.Text = "Save";
            this.buttonSaveExit.UseVisualStyleBackColor = true;
            this.buttonSaveExit.Click += new System.EventHandler(this.buttonSaveExit_Click);
            // 
            // buttonCance
            // 
            this.buttonCance.Location = new System.Drawing.Point(501, 499);
            this.buttonCance.Name = "buttonCance";
            this.buttonCance.Size = new System.Drawing.Size(75, 23);
            this.buttonCance.TabIndex = 5;
            this.buttonCance.Text = "Cancel";
            this.buttonCance.UseVisualStyleBackColor = true;
            this.buttonCance.Click += new System.EventHandler(this.buttonCance_Click);
            // 
            // buttonAddInsert
            // 
            this.buttonAddInsert.Location = new System.Drawing.Point(6, 453);
            this.buttonAddInsert.Name = "buttonAddInsert";
            this.buttonAddInsert.Size = new System.Drawing.Size(75, 23);
            this.buttonAddInsert.TabIndex = 6;
            this.buttonAddInsert.Text = "Insert";
            this.buttonAddInsert.UseVisualStyleBackColor = true;
            this.buttonAddInsert.Click += new System.EventHandler(this.buttonAddInsert_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(244, 499);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 7;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Location = new System.Drawing.Point(6, 424);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(75, 23);
            this.buttonEdit.TabIndex = 8;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(119, 424);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 23);
            this.buttonDelete.TabIndex = 9;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonUp
            // 
            this.buttonUp.Location = new System.Drawing.Point(501, 424);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(75, 23);
            this.buttonUp.TabIndex = 10;
            this.buttonUp.Text = "Move Up";
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.Location = new System.Drawing.Point(501, 453);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(75, 23);
            this.buttonDown.TabIndex = 11;
            this.buttonDown.Text = "Move Down";
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // textBoxNote
            // 
            this.textBoxNote.Location = new System.Drawing.Point(403, 123);
            this.textBoxNote.Name = "textBoxNote";
            this.textBoxNote.Size = new System.Drawing.Size(171, 20);
            this.textBoxNote.TabIndex = 12;
            this.toolTip1.SetToolTip(this.textBoxNote, "Information shown on-screen when the scenario is selected.");
            // 
            // textBoxTag
            // 
            this.textBoxTag.Location = new System.Drawing.Point(462, 25);
            this.textBoxTag.Name = "textBoxTag";
            this.textBoxTag.Size = new System.Drawing.Size(66, 20);
            this.textBoxTag.TabIndex = 13;
            this.toolTip1.SetToolTip(this.textBoxTag, "Tag to be read from the card to perform data matching.\r\nIf blank the first AID to" +
        " respond will be used as the data.");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Data Source";
            // 
            // textBoxApp
            // 
            this.textBoxApp.Location = new System.Drawing.Point(259, 25);
            this.textBoxApp.Name = "textBoxApp";
            this.textBoxApp.Size = new System.Drawing.Size(142, 20);
            this.textBoxApp.TabIndex = 15;
            this.toolTip1.SetToolTip(this.textBoxApp, "The AID of the application containing the data\r\nmultiple AIDs can be entered in " +
        "priority order\r\nseparated by \'|\'");
            // 
            // comboBoxSource
            // 
            this.comboBoxSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSource.FormattingEnabled = true;
            this.comboBoxSource.Items.AddRange(new object[] {
            "BIN from Magnetic Stripe",
            "Chip data, AID/Tag"});
            this.comboBoxSource.Location = new System.Drawing.Point(9, 24);
            this.comboBoxSource.Name = "comboBoxSource";
            this.comboBoxSource.Size = new System.Drawing.Size(181, 21);
            this.comboBoxSource.TabIndex = 16;
            this.comboBoxSource.SelectedIndexChanged += new System.EventHandler(this.comboBoxSource_SelectedIndexChanged);
            // 
            // labelAID
            // 
            this.labelAID.AutoSize = true;
            this.labelAID.Location = new System.Drawing.Point(256, 9);
            this.labelAID.Name = "labelAID";
            this.labelAID.Size = new System.Drawing.Size(25, 13);
            this.labelAID.TabIndex = 17;
            this.labelAID.Text = "AID";
            // 
            // labelTag
            // 
            this.labelTag.AutoSize = true;
            this.labelTag.Location = new System.Drawing.Point(459, 8);
            this.labelTag.Name = "labelTag";
            this.labelTag.Size = new System.Drawing.Size(26, 13);
            this.labelTag.TabIndex = 18;
            this.labelTag.Text = "Tag";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 107);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Value";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(116, 107);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(256, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Scenario";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(403, 107);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(171, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "Note";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkBoxGetData
            // 
            this.checkBoxGetData.AutoSize = true;
            this.checkBoxGetData.Location = new System.Drawing.Point(398, 61);
            this.checkBoxGetData.Name = "checkBoxGetData";
            this.checkBoxGetData.Size = new System.Drawing.Size(115, 17);
            this.checkBoxGetData.TabIndex = 0;
            this.checkBoxGetData.Text = "Only Use Get Data";
            this.checkBoxGetData.UseVisualStyleBackColor = true;
            // 
            // checkBoxRegexp
            // 
            this.checkBoxRegexp.AutoSize = true;
            this.checkBoxRegexp.Location = new System.Drawing.Point(9, 61);
            this.checkBoxRegexp.Name = "checkBoxRegexp";
            this.checkBoxRegexp.Size = new System.Drawing.Size(164, 17);
            this.checkBoxRegexp.TabIndex = 1;
            this.checkBoxRegexp.Text = "Regular Expression Matching";
            this.checkBoxRegexp.UseVisualStyleBackColor = true;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(6, 84);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(366, 20);
            this.textBoxSearch.TabIndex = 22;
            // 
            // buttonSearch
            // 
            this.buttonSearch.Location = new System.Drawing.Point(388, 84);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(113, 19);
            this.buttonSearch.TabIndex = 23;
            this.buttonSearch.Text = "Search List";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // buttonimport
            // 
            this.buttonimport.Location = new System.Drawing.Point(244, 424);
            this.buttonimport.Name = "buttonimport";
            this.buttonimport.Size = new System.Drawing.Size(101, 23);
            this.buttonimport.TabIndex = 9;
            this.buttonimport.Text = "Import from CSV";
            this.buttonimport.UseVisualStyleBackColor = true;
            this.buttonimport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // buttonexport
            // 
            this.buttonexport.Location = new System.Drawing.Point(244, 453);
            this.buttonexport.Name = "buttonexport";
            this.buttonexport.Size = new System.Drawing.Size(101, 23);
            this.buttonexport.TabIndex = 9;
            this.buttonexport.Text = "Export to CSV";
            this.buttonexport.UseVisualStyleBackColor = true;
            this.buttonexport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // FormAutoSelectSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(581, 534);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.checkBoxGetData);
            this.Controls.Add(this.checkBoxRegexp);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelTag);
            this.Controls.Add(this.labelAID);
            this.Controls.Add(this.comboBoxSource);
            this.Controls.Add(this.textBoxApp);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxTag);
            this.Controls.Add(this.textBoxNote);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonexport);
            this.Controls.Add(this.buttonimport);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonAddInsert);
            this.Controls.Add(this.buttonCance);
            this.Controls.Add(this.buttonSaveExit);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.editProfile);
            this.Controls.Add(this.editBIN);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAutoSelectSetup";
            this.Text = "Scenario Auto Selection List";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion


	}
}
