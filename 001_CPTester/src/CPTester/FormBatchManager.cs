/*
 * Lists the batches recorded in a batches.xml index under a batch folder and lets the user open,
 * view, create or delete them. Each list item's Tag holds the batch's folder name, which links the
 * row to its XML element and to the directory holding summary.bnc, cards and profile. Open and
 * View load the selected batch into selectedBatch and close with OK or Yes. Creating a batch adds
 * an element, saves the index and writes the new folder. The remote constructor reads another path
 * and leaves only viewing enabled.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace CPTester
{
	/// <summary>
	/// Summary description for FormBatchManager.
	/// </summary>
	public class FormBatchManager : System.Windows.Forms.Form
	{
        /// <summary>
        /// Null until a batch is loaded or created; callers read it through GetSelectedBatch after
        /// the dialog closes with OK or Yes.
        /// </summary>
        public BatchData selectedBatch;
        private XmlDocument xmlDoc;
        private XmlNode root;
        /// <summary>
        /// When true, EnableButtons keeps open, create and delete off, so only viewing is possible.
        /// </summary>
        private bool remoteMode;

        /// <summary>
        /// msBatchPath is the folder whose index was loaded, and msFilename is the batches.xml
        /// inside it.
        /// </summary>
        private string msFilename = "";
        private string msBatchPath = "";

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader batchName;
        private System.Windows.Forms.ColumnHeader info1;
        private System.Windows.Forms.ColumnHeader info2;
        private System.Windows.Forms.ColumnHeader info3;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonNewBatch;
		private System.Windows.Forms.Button batchHelpButton;
		private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Button buttonView;
        private System.Windows.Forms.Button buttonDeleteBatch;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormBatchManager()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            SetupMessages();
            remoteMode = false;
            LoadData(FormMain.m_sBatchPath);
		}

        public FormBatchManager(string remoteBatchPath)
        {
            InitializeComponent();

            SetupMessages();
            remoteMode = true;
            LoadData(remoteBatchPath);
        }

        private void LoadData(string fname)
        {
            msBatchPath = fname;
            msFilename = fname + @"\batches.xml";

            // If loading fails, the exception text is shown and the dialog continues with an empty
            // batches root, so the list is empty. A later save writes that root over the file,
            // holding only the batches added afterwards.
            xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(msFilename);
            }
            catch (Exception excp)
            {
                string mess = excp.ToString();
                MessageBox.Show(mess, "Problem with Batch Database File");
                xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateElement("batches"));
            }

            listView1.Columns[1].Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info1", "Info 1");
            listView1.Columns[2].Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info2", "Info 2");
            listView1.Columns[3].Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info3", "Info 3");

            root = xmlDoc.DocumentElement;
            // Every child of the root is cast to XmlElement, and each is expected to be a batch
            // element with name, info1 to info3 and folder attributes.
            IEnumerator ie = root.GetEnumerator();
            while (ie.MoveNext())
            {
                XmlElement xml = (XmlElement)ie.Current;
                ListViewItem lvi =
                    new ListViewItem(GetBatchInfo(xml));
                // The folder name is kept in Tag; open, view and delete all find the batch through
                // it.
                lvi.Tag = xml.GetAttribute("folder");
                listView1.Items.Add(lvi);
            }
            // Clears any previous choice and sets the buttons for an empty selection.
            selectedBatch = null;
            EnableButtons();
        }

        /// <summary>
        /// Builds the four column values, name first and then info1 to info3.
        /// XmlElement.GetAttribute gives an empty string for a missing attribute, and each value is
        /// reversed from the escaped form used when writing.
        /// </summary>
        string[] GetBatchInfo(XmlElement xml)
        {
            string[] st = new string[4];
            st[0] = FormMain.UnConvertStringForXML(xml.GetAttribute("name"));
            for (int i = 1; i < 4; i++)
            {
                string attrib = "info" + i.ToString();
                st[i] = FormMain.UnConvertStringForXML(xml.GetAttribute(attrib));
            }
            return st;
        }

        /// <summary>
        /// Only the first selected item is used. The path is built from msBatchPath, so in remote
        /// mode the batch is read from the remote folder.
        /// </summary>
        bool LoadSelectedBatch()
        {
            if (listView1.SelectedItems.Count > 0)
            {
                selectedBatch = new BatchData();
                string folder = msBatchPath + @"\" + (string)listView1.SelectedItems[0].Tag;
                selectedBatch.LoadBatchData(folder + @"\summary.bnc");
                return true;
            }
            return false;
        }


        public BatchData GetSelectedBatch()
        {
            return selectedBatch;
        }


        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            if (LoadSelectedBatch())
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Both dialogs must return OK before anything is written; cancelling either one leaves the
        /// index and folders untouched.
        /// </summary>
        private void buttonNewBatch_Click(object sender, EventArgs e)
        {
            FormNewBatch fnb = new FormNewBatch();
            if (fnb.ShowDialog() == DialogResult.OK)
            {
                ProfileLoader fp = new ProfileLoader(".xrm", "Choose a Profile for the Batch", null);

                if (fp.ShowDialog() == DialogResult.OK)
                {
                    // Add the new-batch record

                    selectedBatch = fnb.GetBatchInfo();
                    // The profile in use before the batch is stored with it, and then the chosen
                    // profile is loaded into the batch.
                    selectedBatch.previousCurrentProfile = FormMain.currentInstance.currentProfile;
                    
                    selectedBatch.profilePath = fp.GetSelectedFile();
                    selectedBatch.profile.Load(selectedBatch.profilePath);
                    // The start time is the current local time in the short general date-time
                    // format of the current culture.
                    selectedBatch.beginTime = System.DateTime.Now.ToString("g");
                    XmlElement batch = xmlDoc.CreateElement("batch");
                    batch.SetAttribute("name", FormMain.ConvertStringForXML(selectedBatch.name, false));
                    batch.SetAttribute("info1", FormMain.ConvertStringForXML(selectedBatch.info[0], false));
                    batch.SetAttribute("info2", FormMain.ConvertStringForXML(selectedBatch.info[1], false));
                    batch.SetAttribute("info3", FormMain.ConvertStringForXML(selectedBatch.info[2], false));
                    // The folder exists once MakeNewFolder returns. The index is saved before
                    // summary.bnc and the cached profile are written into that folder.
                    string folder = MakeNewFolder();
                    batch.SetAttribute("folder", folder);
                    root.AppendChild(batch);
                    xmlDoc.Save(msFilename);
                    // These paths use FormMain.m_sBatchPath rather than msBatchPath. This button
                    // is enabled only outside remote mode, where the two name the same folder.
                    selectedBatch.WriteXML(FormMain.m_sBatchPath + @"\" + folder + @"\summary.bnc");
                    selectedBatch.CacheProfile(FormMain.m_sBatchPath + @"\" + folder + @"\profile");

                    this.DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }


        /// <summary>
        /// Picks the next free folder name from the NextBatchFolder counter, creates it with cards
        /// and profile subfolders, and stores the number after the one used. With the counter at 7,
        /// batch00007 existing and batch00008 not, the result is batch00008 and the counter becomes
        /// 9.
        /// </summary>
        string MakeNewFolder()
        {
            DirectoryInfo di = new DirectoryInfo(FormMain.m_sBatchPath);
            int folderCount = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "NextBatchFolder", 1);

            string folder = "batch" + folderCount.ToString("D05");
            bool finished = false;
            // When the count passes 99999 it wraps to 1, but only once, because finished blocks a
            // second wrap. After that, numbers go on past 99999, and since D05 is a minimum width
            // the name gets six digits, such as batch100000.
            while (Directory.Exists(FormMain.m_sBatchPath + @"\" + folder))
            {
                if (++folderCount > 99999 && !finished)
                {                    // wrapped past the maximum - start again from 1.
                    folderCount = 1;
                    finished = true;
                }
                folder = "batch" + folderCount.ToString("D05");
            }
            di.CreateSubdirectory(folder);
            di.CreateSubdirectory(folder + @"\cards");
            di.CreateSubdirectory(folder + @"\profile");
            folderCount++;
            FormMain.mGenSetAccess.SetConfigString("GENERAL", "NextBatchFolder", folderCount.ToString(), true);

            return folder;
        }

        /// <summary>
        /// View closes with Yes rather than OK, so the caller can tell viewing from opening for
        /// testing; both leave selectedBatch loaded.
        /// </summary>
        private void buttonView_Click(object sender, EventArgs e)
        {
            if (LoadSelectedBatch())
            {
                this.DialogResult = DialogResult.Yes;
                Close();
            }
        }

        private void batchHelpButton_Click(object sender, System.EventArgs e)
        {
            FormMain.currentInstance.AppHelp(this, "html\\hs430.htm");
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Single and multiple selection take separate branches. The single branch removes its row
        /// before the second test runs, so at most one branch acts.
        /// </summary>
        private void buttonDeleteBatch_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                string folder = FormMain.m_sBatchPath + @"\" + (string)listView1.SelectedItems[0].Tag;
                if (MessageBox.Show("You are about to delete batch \"" + listView1.SelectedItems[0].Text +
                    "\"\r\nand all its saved cards. Please Confirm.",
                    "Batch Deletion",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    // Finds the element whose folder attribute equals the item's Tag, removes it
                    // and saves the index, then wipes the folder and removes the row. The break
                    // stops the enumeration at once, since the root's children have just changed.
                    IEnumerator ie = root.GetEnumerator();
                    while (ie.MoveNext())
                    {
                        XmlElement xml = (XmlElement)ie.Current;
                        string s = xml.GetAttribute("folder");
                        if ((string)listView1.SelectedItems[0].Tag == s)
                        {
                            root.RemoveChild(xml);
                            xmlDoc.Save(FormMain.m_sBatchPath + @"\batches.xml");
                            if (Directory.Exists(folder))
                            {
                                Utilities.WipeFolder(folder);
                            }
                            listView1.Items.Remove(listView1.SelectedItems[0]);
                            break;
                        }
                    }
                }
            }
            if (listView1.SelectedItems.Count > 1)
            {
                if (MessageBox.Show("You are about to delete " + listView1.SelectedItems.Count.ToString() + " batches" +
                    "\r\nand all their saved cards. Please Confirm.",
                    "Batch Deletion",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    // lcic is the live selection, so it shrinks as rows are removed. The inner
                    // loop breaks after each removal and starts again at index 0 for the next
                    // element, so no selected row is skipped.
                    ListView.SelectedListViewItemCollection lcic = listView1.SelectedItems;
                    IEnumerator ie = root.GetEnumerator();
                    int n = 0;
                    // Matched elements are collected and removed only after the walk, because
                    // removing children during the enumeration of root would disturb the
                    // enumerator. The walk stops once as many elements as selected rows have been
                    // found. Folders are wiped during the walk, and the index is saved once at the
                    // end.
                    XmlElement[] toDie = new XmlElement[lcic.Count];
                    while (ie.MoveNext() && n < toDie.Length)
                    {
                        XmlElement xml = (XmlElement)ie.Current;
                        string s = xml.GetAttribute("folder");
                        for (int i = 0; i < lcic.Count; i++)
                        {
                            if ((string)lcic[i].Tag == s)
                            {
                                toDie[n++] = xml;
                                string folder = FormMain.m_sBatchPath + @"\" + s;
                                if (Directory.Exists(folder))
                                {
                                    Utilities.WipeFolder(folder);
                                }
                                listView1.Items.Remove(lcic[i]);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < toDie.Length; i++)
                    {
                        root.RemoveChild(toDie[i]);
                    }
                    xmlDoc.Save(FormMain.m_sBatchPath + @"\batches.xml");
                }
            }
        }

        /// <summary>
        /// Replaces the designer captions with localized messages by number; LoadData sets the info
        /// column headings instead.
        /// </summary>
        void SetupMessages()
        {
            this.Text = FormMain.lang.GetMessage(18);

            buttonOK.Text = FormMain.lang.GetMessage(66);
            batchName.Text = FormMain.lang.GetMessage(82);
            buttonCancel.Text = FormMain.lang.GetMessage(88);
            buttonNewBatch.Text = FormMain.lang.GetMessage(132);
            batchHelpButton.Text = FormMain.lang.GetMessage(271);
            buttonView.Text = FormMain.lang.GetMessage(55);
            buttonDeleteBatch.Text = FormMain.lang.GetMessage(285);
        }

        /// <summary>
        /// Trace: with no selection, open, view and delete are off. With one row, view is on, and
        /// open and delete are on when the user has the matching permission and the dialog is not
        /// in remote mode. With several rows, only delete can be on. New batch depends on
        /// permission and mode alone.
        /// </summary>
        void EnableButtons()
        {
            switch (listView1.SelectedItems.Count)
            {
                case 0:
                    buttonOK.Enabled = false;
                    buttonView.Enabled = false;
                    buttonDeleteBatch.Enabled = false;
                    break;
                case 1:
                    buttonOK.Enabled = FormMain.userlogin.Allowed(FormMain.UserPermissions.RESUME_BATCH)  && !remoteMode;
                    buttonView.Enabled = true;
                    buttonDeleteBatch.Enabled = FormMain.userlogin.Allowed(FormMain.UserPermissions.DELETE_BATCH)  && !remoteMode;
                    break;
                default:
                    buttonOK.Enabled = false;
                    buttonView.Enabled = false;
                    buttonDeleteBatch.Enabled = FormMain.userlogin.Allowed(FormMain.UserPermissions.DELETE_BATCH) && !remoteMode;
                    break;
            }
            buttonNewBatch.Enabled = FormMain.userlogin.Allowed(FormMain.UserPermissions.NEW_BATCH) && !remoteMode;
        }

        /// <summary>
        /// Runs on every selection change, so the button states always match the number of selected
        /// rows.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBatchManager));
            this.buttonOK = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.batchName = new System.Windows.Forms.ColumnHeader();
            this.info1 = new System.Windows.Forms.ColumnHeader();
            this.info2 = new System.Windows.Forms.ColumnHeader();
            this.info3 = new System.Windows.Forms.ColumnHeader();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonNewBatch = new System.Windows.Forms.Button();
            this.batchHelpButton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.buttonView = new System.Windows.Forms.Button();
            this.buttonDeleteBatch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(12, 350);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(107, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "Open for Testing";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.batchName,
            this.info1,
            this.info2,
            this.info3});
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(790, 285);
            this.listView1.TabIndex = 1;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // batchName
            // 
            this.batchName.Text = "Name";
            this.batchName.Width = 356;
            // 
            // info1
            // 
            this.info1.Text = "Info1";
            this.info1.Width = 168;
            // 
            // info2
            // 
            this.info2.Text = "Info 2";
            this.info2.Width = 133;
            // 
            // info3
            // 
            this.info3.Text = "Info 3";
            this.info3.Width = 129;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(695, 350);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(107, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonNewBatch
            // 
            this.buttonNewBatch.Location = new System.Drawing.Point(12, 303);
            this.buttonNewBatch.Name = "buttonNewBatch";
            this.buttonNewBatch.Size = new System.Drawing.Size(107, 23);
            this.buttonNewBatch.TabIndex = 3;
            this.buttonNewBatch.Text = "Create New Batch";
            this.buttonNewBatch.UseVisualStyleBackColor = true;
            this.buttonNewBatch.Click += new System.EventHandler(this.buttonNewBatch_Click);
            // 
            // batchHelpButton
            // 
            this.batchHelpButton.Location = new System.Drawing.Point(695, 303);
            this.batchHelpButton.Name = "batchHelpButton";
            this.batchHelpButton.Size = new System.Drawing.Size(107, 23);
            this.batchHelpButton.TabIndex = 4;
            this.batchHelpButton.Text = "Help";
            this.batchHelpButton.UseVisualStyleBackColor = true;
            this.batchHelpButton.Click += new System.EventHandler(this.batchHelpButton_Click);
            // 
            // buttonView
            // 
            this.buttonView.Location = new System.Drawing.Point(181, 350);
            this.buttonView.Name = "buttonView";
            this.buttonView.Size = new System.Drawing.Size(107, 23);
            this.buttonView.TabIndex = 5;
            this.buttonView.Text = "View Results";
            this.buttonView.UseVisualStyleBackColor = true;
            this.buttonView.Click += new System.EventHandler(this.buttonView_Click);
            // 
            // buttonDeleteBatch
            // 
            this.buttonDeleteBatch.Location = new System.Drawing.Point(181, 303);
            this.buttonDeleteBatch.Name = "buttonDeleteBatch";
            this.buttonDeleteBatch.Size = new System.Drawing.Size(107, 23);
            this.buttonDeleteBatch.TabIndex = 6;
            this.buttonDeleteBatch.Text = "Delete";
            this.buttonDeleteBatch.UseVisualStyleBackColor = true;
            this.buttonDeleteBatch.Click += new System.EventHandler(this.buttonDeleteBatch_Click);
            // 
            // FormBatchManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(829, 385);
            this.Controls.Add(this.buttonDeleteBatch);
            this.Controls.Add(this.buttonView);
            this.Controls.Add(this.batchHelpButton);
            this.Controls.Add(this.buttonNewBatch);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.buttonOK);
            this.HelpButton = true;
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBatchManager";
            this.helpProvider1.SetShowHelp(this, true);
            this.Text = "Batch Management";
            this.ResumeLayout(false);
		}
		#endregion
    }
}
