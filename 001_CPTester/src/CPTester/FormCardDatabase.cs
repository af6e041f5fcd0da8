/*
 * Lets the user browse stored card test results by group, save the latest results as a new card,
 * and recall, amend, delete, or move and copy cards between groups. The constructor picks a SQL or
 * XML store from the "Database/StoreType" setting. It then builds the group list, whose chosen
 * group is held in m_sSelectedCardGroup; that group drives which cards UpdateCardsListView loads.
 * Each card row carries its raw OLE Automation date in the Tag of sub-item 1. That date and the ID
 * column together form the key passed to the store for recall, delete, lookup and move. The store
 * is disposed when the form closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace CPTester
{
    public partial class FormCardDatabase : Form
    {
        /// <summary>
        /// Either a CSqlCardDatabase or a CXmlCardDatabase, chosen once in the constructor and
        /// disposed in FormCardDatabase_FormClosing.
        /// </summary>
        private CCardDatabase carddatabase;

        /// <summary>
        /// Installed as the card list sorter after each refill. Its column and direction survive
        /// refreshes, so the last chosen sort is reapplied.
        /// </summary>
        private ColumnSorter colsorter = new ColumnSorter();

        private string m_sPAN = "";
        /// <summary>
        /// Stored (HideSpaces) form of the group whose cards are listed. It is the source group for
        /// drag moves and the group used in card lookups.
        /// </summary>
        private string m_sSelectedCardGroup = "General";
        /// <summary>
        /// Working directory given to the constructor; ctrl-drag copies of card files are written
        /// here.
        /// </summary>
        private string m_sSavedCardDirectory;

        private FormMain mainForm;
        /// <summary>
        /// Store record for the single selected card, passed to AmendCardData. It is not cleared
        /// when the selection goes away.
        /// </summary>
        private object selectedCard;
               
        /// <summary>
        /// True only when the form opened with a non-empty PAN and no active remote unit, meaning
        /// new results are ready to save. While true, an empty selection leaves the text boxes
        /// alone so the prefilled ID is not wiped.
        /// </summary>
        bool melveRelDataPrepared;
        /// <summary>
        /// Cached CARD_DATABASE_RECALL permission. It is passed as the last-card flag of
        /// SetButtonState.
        /// </summary>
        bool userRecallAllowed;


        /// <summary>
        /// Order matters here: the store must exist before SetCardGroups, and label1 to label4 must
        /// hold their configured texts before InitListViewCards copies them into column headers.
        /// </summary>
        public FormCardDatabase(FormMain parent, string PAN, string workingdir)
        {
            InitializeComponent();
            SetupMessages();
            mainForm = parent;
            m_sSavedCardDirectory = workingdir;

            // The remote log button is offered only while a remote unit is active; otherwise it
            // and its label are hidden.
            if (mainForm.currentRemoteUnit.active)
            {
                this.toolStripButton1.ToolTipText = "Read unmasked log from remote system";
                this.toolStripRemoteLabel1.ToolTipText = this.toolStripButton1.ToolTipText;
            }
            else
            {
                this.toolStripButton1.Visible = false;
                this.toolStripRemoteLabel1.Visible = false;
            }


            userRecallAllowed = FormMain.userlogin.Allowed(FormMain.UserPermissions.CARD_DATABASE_RECALL);

            // Prefilling the ID, and so enabling Save New Card, happens only for local results.
            if (PAN != "" && !parent.currentRemoteUnit.active)
            {
                textBoxPan.Text = PAN;
                melveRelDataPrepared = true;
            }
            else
            {
                melveRelDataPrepared = false;
            }


            // Initial state: Save only if data is prepared, Recall and Delete off, Card Groups on,
            // Last Card per the recall permission.
            SetButtonState(melveRelDataPrepared, false, false, true, userRecallAllowed);

            // Any non-zero StoreType selects the SQL store; 0, which is also the default, selects
            // the XML store.
            if (FormMain.mGenSetAccess.GetConfigInt("Database", "StoreType", 0) != 0)
            {
                carddatabase = new CSqlCardDatabase(workingdir);
            }
            else
            {
                carddatabase = new CXmlCardDatabase(workingdir);
            }


            label1.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info1", "Info 1");
            label2.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info2", "Info 2");
            label3.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info3", "Info 3");
            label4.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info4", "Info 4");

            //Populate category list box...

            SetCardGroups();

            //Also prepare columns fo results list view...
            InitListViewCards();

            // May repeat a refresh already done inside SetCardGroups when the remembered group was
            // not found.
            UpdateCardsListView();
        }

        /// <summary>
        /// Rebuilds the group list in sorted order and tries to reselect m_sSelectedCardGroup by
        /// its displayed text. If nothing matches, it selects the first group and reloads the
        /// cards. On an empty store it first creates "General" in both the list and the database,
        /// so a group always exists afterwards.
        /// </summary>
        private void SetCardGroups()
        {            
            listViewCardGroups.Clear();
            string[] groups = carddatabase.GetCardGroups();
            Array.Sort(groups);

            foreach (string s in groups)
            {
                listViewCardGroups.Items.Add(CCardDatabase.ShowSpaces(s));
            }

            //Select first category...
            bool selected = false;
            listViewCardGroups.Focus();

            for (int i = 0; i < listViewCardGroups.Items.Count; i++)
            {
                if (listViewCardGroups.Items[i].Text == m_sSelectedCardGroup)
                {
                    listViewCardGroups.Items[i].Selected = true;
                    selected = true;
                    break;
                }
            }

            if (!selected)
            {
                if (listViewCardGroups.Items.Count == 0)
                {
                    listViewCardGroups.Items.Add("General");
                    carddatabase.AddGroup("General");
                }
                listViewCardGroups.Items[0].Selected = true;
                m_sSelectedCardGroup = CCardDatabase.HideSpaces(listViewCardGroups.Items[0].Text);
                UpdateCardsListView();
            }
        }

        /// <summary>
        /// Adds six columns in the same order as the '|' fields of each card record: ID, date, then
        /// the four info fields. Calling it twice would duplicate the columns.
        /// </summary>
        public void InitListViewCards()
        {            
            listViewCards.Columns.Add("ID", 125, HorizontalAlignment.Left);
            listViewCards.Columns.Add(FormMain.lang.GetMessage(424), 125, HorizontalAlignment.Left);
            listViewCards.Columns.Add(label1.Text, 70, HorizontalAlignment.Left);
            listViewCards.Columns.Add(label2.Text, 70, HorizontalAlignment.Left);
            listViewCards.Columns.Add(label3.Text, 70, HorizontalAlignment.Left);
            listViewCards.Columns.Add(label4.Text, 70, HorizontalAlignment.Left);
        }
        
        /// <summary>
        /// Reloads the card list for m_sSelectedCardGroup. Each record string is split on '|' into
        /// one row, with one column per field.
        /// </summary>
        private void UpdateCardsListView()
        {
            listViewCards.Items.Clear();
            string[] cards = carddatabase.GetCardsFromGroup(m_sSelectedCardGroup);
            IEnumerator ienum = cards.GetEnumerator();
            // Detaching the sorter keeps it out of the item adds; reassigning it afterwards sorts
            // the whole list once with the current column and direction.
            listViewCards.ListViewItemSorter = null;

            while (ienum.MoveNext())
            {
                string[] line = ((string)ienum.Current).Split('|');

                ListViewItem lvi = new ListViewItem(line);
                double date = 0;
                // Field 1 is an OLE Automation date in days, where a fraction of .5 means midday.
                // If parsing fails, the value stays 0, which displays as the OLE base date.
                double.TryParse(line[1], out date);
                // The raw double stays in Tag for numeric sorting and as part of the lookup key;
                // only the Text is replaced by a formatted local time.
                lvi.SubItems[1].Tag = date;
                DateTime dateStored = DateTime.FromOADate(date);
                lvi.SubItems[1].Text = dateStored.ToString();

                listViewCards.Items.Add(lvi);
            }
            listViewCards.ListViewItemSorter = colsorter;

            // Clearing the items drops any selection, so the selection handler is run directly to
            // reset the text boxes and buttons.
            listViewCards_SelectedIndexChanged(listViewCards, null);

        }

        /// <summary>
        /// Uses FocusedItem, not the selection, and ignores the event when nothing has focus.
        /// </summary>
        private void listViewCardGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView senderListView = (ListView)sender;

            if (senderListView.FocusedItem != null)
            {
                m_sSelectedCardGroup = CCardDatabase.HideSpaces(senderListView.FocusedItem.Text);
                UpdateCardsListView();
            }
        }

        /// <summary>
        /// Clicking the sorted column again reverses the direction; clicking another column starts
        /// ascending on that column.
        /// </summary>
        private void listViewCards_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (colsorter.CurrentColumn == e.Column)
            {
                colsorter.ToggleSortOrder();
            }
            else
            {
                colsorter.CurrentColumn = e.Column;
                colsorter.order = SortOrder.Ascending;
            }
            listViewCards.Sort();
        }

        /// <summary>
        /// Saves the last results file as a new card in the focused group, or the top group if none
        /// has focus. The ID text box must not be empty. If the group is missing from the store,
        /// the user can create it or cancel the save.
        /// </summary>
        private void buttonSaveCard_Click(object sender, EventArgs e)
        {
            
            m_sPAN = textBoxPan.Text;
            if (m_sPAN == "")
            {
                MessageBox.Show(FormMain.lang.GetMessage(425), FormMain.lang.GetMessage(45));
                return;
            }

            DateTime dt = DateTime.Now;
            string Info1 = "", Info2 = "", Info3 = "", Info4 = "";
            string category = "";

            if (listViewCardGroups.FocusedItem == null)
            {
                category = CCardDatabase.HideSpaces(listViewCardGroups.TopItem.Text);
            }
            else
            {
                category = CCardDatabase.HideSpaces(listViewCardGroups.FocusedItem.Text);
            }



            //Does the group exist????
            string[] cardGroups = carddatabase.GetCardGroups();
            IEnumerator ienum = cardGroups.GetEnumerator();

            string name = "";
            bool nameNotFound = true;

            // Scans every stored group name; a single match is enough to clear nameNotFound.
            while (ienum.MoveNext())
            {
                name = (string)ienum.Current;

                if (category == name)
                {
                    nameNotFound = false;
                }
            }
            if (nameNotFound)
            {
                DialogResult r = MessageBox.Show("Group does not exist do you want to create a new group for this card?", "Group Not Found", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (r == DialogResult.Yes)
                {
                    carddatabase.AddGroup(category);
                    SetCardGroups();
                }
                else
                {
                    MessageBox.Show("Card not saved", "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
            }


            Info1 = textBoxInfo1.Text;
            Info2 = textBoxInfo2.Text;
            Info3 = textBoxInfo3.Text;
            Info4 = textBoxInfo4.Text;


            // The store supplies only a file name. The results file is copied under that name into
            // FormMain.msMelveRelDir, overwriting any existing file.
            string xmlFileName = carddatabase.GenerateNextAvailableCardFile();


            if (m_sPAN != "")
            {
                System.IO.File.Copy(FormMain.msLastCardFile, FormMain.msMelveRelDir + "\\" + xmlFileName, true);
            }


            // The current time as an OLE date, together with the ID, becomes the key later used to
            // recall, delete or move this card.
            carddatabase.AddCardToGroup(category, m_sPAN, dt.ToOADate(), Info1, Info2, Info3, Info4, xmlFileName);

            MessageBox.Show("Card Saved", "Card Database", MessageBoxButtons.OK, MessageBoxIcon.Information);                   
            UpdateCardsListView();
        }

        /// <summary>
        /// Syncs the detail boxes and toolbar with the card selection. One row shows that card,
        /// several rows blank the boxes, and no rows clears them only when no new card data is
        /// waiting.
        /// </summary>
        private void listViewCards_SelectedIndexChanged(object sender, EventArgs e)
        {
            string pan = string.Empty, info1, info2, info3, info4;
            double dateTime = 0;

            ListView l = (ListView)sender;

            if (l.SelectedItems.Count == 1)
            {
                ListViewItem item = l.SelectedItems[0];
                ListViewItem.ListViewSubItem datestore = item.SubItems[1];
                // Despite the variable names, sub-items 2 to 5 hold info fields 1 to 4; the ID is
                // the item Text.
                ListViewItem.ListViewSubItem panItem = item.SubItems[2];
                ListViewItem.ListViewSubItem info1Item = item.SubItems[3];
                ListViewItem.ListViewSubItem info2Item = item.SubItems[4];
                ListViewItem.ListViewSubItem info3Item = item.SubItems[5];

                pan = item.Text;
                info1 = panItem.Text;
                info2 = info1Item.Text;
                info3 = info2Item.Text;
                info4 = info3Item.Text;
                // The Tag is always a double because UpdateCardsListView sets it for every row.
                dateTime = (double)datestore.Tag;


                // Single selection: Save off, Recall on, Delete by delete permission, Card Groups
                // by arrange permission, Last Card by recall permission.
                SetButtonState(false,
                                true,
                                FormMain.userlogin.Allowed(FormMain.UserPermissions.CARD_DATABASE_DELETE), 
                                FormMain.userlogin.Allowed(FormMain.UserPermissions.CARD_DATABASE_ARRANGE),
                                userRecallAllowed);

                DisplayCardInfo(pan, info1, info2, info3, info4, m_sSelectedCardGroup, datestore.Text);

                label6.Text = FormMain.lang.GetMessage(318);

                // Looks up the store record by group, ID and stored date. Save Changes is enabled
                // only when the record exists and the user may arrange cards.
                selectedCard = carddatabase.GetCardInGroupWithPanAndDS(m_sSelectedCardGroup, pan, dateTime);

                if (FormMain.userlogin.Allowed(FormMain.UserPermissions.CARD_DATABASE_ARRANGE) && selectedCard != null)
                {
                    toolStripButtonSaveReditedCard.Enabled = true;
                    toolStripLabelSaveEditedCard.Enabled = true;
                }


                // Once a stored card has been shown, an empty selection clears the boxes again and
                // later resets keep Save New Card off.
                melveRelDataPrepared = false;

            }
            else if (l.SelectedItems.Count > 1)
            {

                // Several rows: Recall and Save Changes off, Delete by permission, Card Groups and
                // Last Card on.
                SetButtonState(false, false, FormMain.userlogin.Allowed(FormMain.UserPermissions.CARD_DATABASE_DELETE), true, true);

                toolStripButtonSaveReditedCard.Enabled = false;
                toolStripLabelSaveEditedCard.Enabled = false;

                DisplayCardInfo("", "", "", "", "", m_sSelectedCardGroup, "");


            }
            else
            {
                if (!melveRelDataPrepared)
                {
                    this.label6.Text = "";

                    this.toolStripButtonSaveReditedCard.Enabled = false;
                    this.toolStripLabelSaveEditedCard.Enabled = false;

                    DisplayCardInfo("", "", "", "", "", m_sSelectedCardGroup, "");
                }



            }
        }

        /// <summary>
        /// Each flag enables a button and its text label together, so both click targets stay
        /// consistent. The Save Changes pair is set elsewhere.
        /// </summary>
        private void SetButtonState(bool savebutton, bool recallbutton, bool deletebutton, bool cardgroupbutton, bool lastcardbutton)
        {
            toolStripButtonSaveCard.Enabled = savebutton;
            toolStripLabelSaveCard.Enabled = savebutton;

            
            toolStripButtonRecallCard.Enabled = recallbutton;
            toolStripLabelRecallCard.Enabled = recallbutton;
            

            toolStripButtonDeleteCard.Enabled = deletebutton;
            toolStripLabelDeleteCard.Enabled = deletebutton;

            toolStripButtonCardGroups.Enabled = cardgroupbutton;
            toolStripLabelCardGroups.Enabled = cardgroupbutton;

            toolStripButtonLastCard.Enabled = lastcardbutton;
            toolStripLabelLastCard.Enabled = lastcardbutton;
        }


        /// <summary>
        /// Fills the detail boxes and selects only the group item whose displayed text equals the
        /// ShowSpaces form of group, deselecting the others.
        /// </summary>
        private void DisplayCardInfo(string PAN, string info1, string info2, string info3, string info4, string group, string datestored)
        {
            textBoxPan.Text = PAN;
            textBoxInfo1.Text = info1;
            textBoxInfo2.Text = info2;
            textBoxInfo3.Text = info3;
            textBoxInfo4.Text = info4;
            textBoxDateStored.Text = datestored;
            
            for (int i = 0; i < listViewCardGroups.Items.Count; i++)
            {
                listViewCardGroups.Items[i].Selected = (listViewCardGroups.Items[i].Text == CCardDatabase.ShowSpaces(group));
            }
        }

        /// <summary>
        /// Recall needs a focused group and a selected row. The lookup uses the text now in the ID
        /// box with the row's stored date, so an edited ID will not match the stored one. It loads
        /// the card into the main form and closes.
        /// </summary>
        private void buttonRecall_Click(object sender, EventArgs e)
        {
            string group = CCardDatabase.HideSpaces(listViewCardGroups.FocusedItem.Text);
            string pan = textBoxPan.Text;
            double datestored;

            datestored = (double)this.listViewCards.SelectedItems[0].SubItems[1].Tag;






            string pathToCard = carddatabase.GetCardPathInGroupWithPANAndDS(group, pan, datestored);
            mainForm.RecoverSaveDataXMLFile(pathToCard);


            Close();
        }

        /// <summary>
        /// Nothing happens unless the user confirms; with no rows selected, yes stays false.
        /// </summary>
        private void buttonDeleteCard_Click(object sender, EventArgs e)
        {
            bool yes = false;

            if (listViewCards.SelectedItems.Count == 1)
            {
                yes = (MessageBox.Show(FormMain.lang.GetMessage(284) + textBoxPan.Text,
                                                                FormMain.lang.GetMessage(275),
                                                                MessageBoxButtons.OKCancel,
                                                                MessageBoxIcon.Exclamation) == DialogResult.OK);
            }

            if (listViewCards.SelectedItems.Count > 1)
            {
                yes = (MessageBox.Show(FormMain.lang.GetMessage(284) + "\r\n" + listViewCards.SelectedItems.Count.ToString() + " Items Selected",
                                                FormMain.lang.GetMessage(275),
                                                MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Exclamation) == DialogResult.OK);
            }





            if (yes)
            {
                string category = CCardDatabase.HideSpaces(listViewCardGroups.FocusedItem.Text);

                foreach (ListViewItem l in listViewCards.SelectedItems)
                {
                    string pan = l.Text;
                    double datestored = (double)l.SubItems[1].Tag;

                    // The file path must be fetched before the entry is deleted, since the lookup
                    // needs the entry.
                    string pathToCard = carddatabase.GetCardPathInGroupWithPANAndDS(category, pan, datestored);

                    carddatabase.DeleteElementInGroupWithPanAndDS(category, pan, datestored);

                    // Wipe failures are swallowed so the remaining selected cards are still
                    // processed; the entry is already gone by then.
                    try
                    {
                        Utilities.WipeFile(pathToCard);
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }

                }




                UpdateCardsListView();
                ClearInfoTextBoxes();

                // After a delete, Save reverts to the prepared-data state and Recall and Delete
                // are off until a row is selected again.
                SetButtonState(melveRelDataPrepared, false, false, true, userRecallAllowed);
            }
        }

        private void ClearInfoTextBoxes()
        {
            textBoxDateStored.Text = "";
            textBoxPan.Text = "";
            textBoxInfo1.Text = "";
            textBoxInfo2.Text = "";
            textBoxInfo3.Text = "";
            textBoxInfo4.Text = "";
        }

        /// <summary>
        /// Groups the ID in fours, for example "1234567890123456" becomes "1234 5678 9012 3456". A
        /// non-empty ID shorter than 12 characters makes Insert throw. The result is also written
        /// to the ID box and m_sPAN.
        /// </summary>
        private string FormatPAN(string pan)
        {
            string newpan = pan;
            if (newpan != "")
            {
                newpan = newpan.Insert(4, " ");
                newpan = newpan.Insert(9, " ");
                newpan = newpan.Insert(14, " ");
            }

            textBoxPan.Text = newpan;
            m_sPAN = newpan;

            return newpan;
        }

        /// <summary>
        /// The group dialog edits the same store modally; the group list is rebuilt afterwards to
        /// show its changes.
        /// </summary>
        private void toolStripButtonCardGroups_Click(object sender, EventArgs e)
        {
            FormCardDatabaseGroupControl gc = new FormCardDatabaseGroupControl(carddatabase);
            gc.ShowDialog();

            SetCardGroups();
        }

        /// <summary>
        /// Swallows the Space key so no space can be typed in the control using this handler.
        /// </summary>
        private void comboBoxCardGroups_KeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyData;
            if (key == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Only a single selected row can be dragged; the ListViewItem itself is the drag data.
        /// </summary>
        private void listViewCards_ItemDrag(object sender, ItemDragEventArgs e)
        {

            ListView listView = (ListView)sender;
            

            if (listView.SelectedItems.Count == 1)
            {
                ListViewItem lvi = listView.SelectedItems[0];
                DoDragDrop(lvi, DragDropEffects.All);
            }
        }


        /// <summary>
        /// Drops a dragged card onto the group under the pointer; a drop between items does
        /// nothing. The source is always m_sSelectedCardGroup. In both modes the new entry gets the
        /// current time as its stored date, so the card's key changes.
        /// </summary>
        private void listViewCardGroups_DragDrop(object sender, DragEventArgs e)
        {

            ListView listView = (ListView)sender;
            // Drag coordinates are in screen space and must be converted before hit-testing.
            Point p = listViewCardGroups.PointToClient(new Point(e.X, e.Y));
            ListViewItem itemDrop = listViewCardGroups.GetItemAt(p.X, p.Y);
            if (itemDrop == null)
            {
                return;
            }
            string dropCategory = CCardDatabase.HideSpaces(itemDrop.Text);
            
            
            ListViewItem dragLVI = (ListViewItem)e.Data.GetData(typeof(ListViewItem));


            ListViewItem.ListViewSubItem dsItem = dragLVI.SubItems[1];
            ListViewItem.ListViewSubItem info1Item = dragLVI.SubItems[2];
            ListViewItem.ListViewSubItem info2Item = dragLVI.SubItems[3];
            ListViewItem.ListViewSubItem info3Item = dragLVI.SubItems[4];
            ListViewItem.ListViewSubItem info4Item = dragLVI.SubItems[5];

            DateTime dt = DateTime.Now;
            double ds = dt.ToOADate();

            string newPath;
            string pathToCard;

            // KeyState bit 8 is the CTRL key. With CTRL held, the card file is copied to a new
            // name and the original entry is kept. Without it, the entry is removed and its file
            // is reused.
            if ((e.KeyState & 8) != 0)
            {//CTRL

                pathToCard = carddatabase.GetCardPathInGroupWithPANAndDS(m_sSelectedCardGroup, dragLVI.Text, (double)dsItem.Tag);
                newPath = m_sSavedCardDirectory + "\\" + carddatabase.GenerateNextAvailableCardFile();
                System.IO.File.Copy(pathToCard, newPath);
            }
            else
            {
                pathToCard = carddatabase.GetCardPathInGroupWithPANAndDS(m_sSelectedCardGroup, dragLVI.Text, (double)dsItem.Tag);
                carddatabase.DeleteElementInGroupWithPanAndDS(m_sSelectedCardGroup, dragLVI.Text, (double)dsItem.Tag);
                newPath = pathToCard;
            }


            carddatabase.AddCardToGroup(dropCategory,
                                        dragLVI.Text,
                                        ds,
                                        info1Item.Text,
                                        info2Item.Text,
                                        info3Item.Text,
                                        info4Item.Text,
                                        Path.GetFileName(newPath));


            // Only the file name is stored, and the current group's list is refreshed, so a moved
            // card disappears from view.
            UpdateCardsListView();
        }

        /// <summary>
        /// Any drag over the group list is accepted with all effects; DragDrop does the real
        /// checks.
        /// </summary>
        private void listViewCardGroups_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.All;
        }

        private void FormCardDatabase_Load(object sender, EventArgs e)
        {
     
            

        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            FormMain.currentInstance.AppHelp(this, "html\\hs400.htm");
        }

        /// <summary>
        /// Overwrites the selected record's ID and info fields with the text box contents; its
        /// stored date is unchanged.
        /// </summary>
        private void toolStripButtonSaveReditedCard_Click(object sender, EventArgs e)
        {
            carddatabase.AmendCardData(selectedCard, textBoxPan.Text, textBoxInfo1.Text, textBoxInfo2.Text, textBoxInfo3.Text, textBoxInfo4.Text);           
            UpdateCardsListView();
        }

        /// <summary>
        /// With a remote unit active, it loads lastcard.bir from the remote log path when present,
        /// falling back to lastcard.xml. Locally it loads FormMain.msLastCardFile. The form then
        /// closes.
        /// </summary>
        private void toolStripButtonLastCard_Click(object sender, EventArgs e)
        {
            if (mainForm.currentRemoteUnit.active)
            {
                if (File.Exists(mainForm.currentRemoteUnit.m_sLogPath + "\\lastcard.bir"))
                {
                    mainForm.RecoverSaveDataXMLFile(mainForm.currentRemoteUnit.m_sLogPath + "\\lastcard.bir");
                }
                else
                {
                    mainForm.RecoverSaveDataXMLFile(mainForm.currentRemoteUnit.m_sLogPath + "\\lastcard.xml");
                }
            }
            else
            {
                mainForm.RecoverSaveDataXMLFile(FormMain.msLastCardFile);
            }
            Close();
        }

        /// <summary>
        /// Replaces designer texts with localized messages by number. label1 to label4 are not set
        /// here because the constructor sets them from configuration afterwards.
        /// </summary>
        private void SetupMessages()
        {

            this.Text = FormMain.lang.GetMessage(33); // Card Database

            label7.Text = FormMain.lang.GetMessage(60); // Card Groups

            label8.Text = FormMain.lang.GetMessage(62);

            label5.Text = FormMain.lang.GetMessage(189); // ID:

            this.buttonOK.Text = FormMain.lang.GetMessage(272); // Exit

            this.label9.Text = FormMain.lang.GetMessage(424); // Date

            this.buttonHelp.Text = FormMain.lang.GetMessage(271); // Help

            this.label6.Text = FormMain.lang.GetMessage(436); // New Card Save Data



            //ToolStrip Stuff .

            this.toolStripButtonSaveCard.ToolTipText = FormMain.lang.GetMessage(190); // Inset Results Into Database

            this.toolStripLabelSaveCard.ToolTipText = FormMain.lang.GetMessage(190); // Inset Results Into Database


            this.toolStripButtonRecallCard.ToolTipText = FormMain.lang.GetMessage(194); // Recall Results

            this.toolStripLabelRecallCard.ToolTipText = FormMain.lang.GetMessage(194); // Recall Results


            this.toolStripButtonDeleteCard.ToolTipText = FormMain.lang.GetMessage(195); // Delete Results

            this.toolStripLabelDeleteCard.ToolTipText = FormMain.lang.GetMessage(195); // Delete Results


            this.toolStripButtonSaveReditedCard.ToolTipText = FormMain.lang.GetMessage(434); // Save Card Details

            this.toolStripLabelSaveEditedCard.ToolTipText = FormMain.lang.GetMessage(434); // Save Card Details


            this.toolStripButtonCardGroups.ToolTipText = FormMain.lang.GetMessage(435); // Card Groups

            this.toolStripLabelCardGroups.ToolTipText = FormMain.lang.GetMessage(435); // Card Groups   


            this.toolStripButtonLastCard.ToolTipText = FormMain.lang.GetMessage(437); // Restore last card

            this.toolStripLabelLastCard.ToolTipText = FormMain.lang.GetMessage(437); // Restore last card



        }

        /// <summary>
        /// Decrypts the remote CPTLog.enc into the local remoteLog.xml with the main form's keys. A
        /// true result from Decrypt is treated as failure; otherwise the log is imported. The form
        /// closes either way.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            string remoteLogPath = FormMain.m_sLogPath + "\\remoteLog.xml";
            if (FileEncrypter.Decrypt(mainForm.currentRemoteUnit.m_sLogPath + "\\CPTLog.enc",
                                        remoteLogPath,
                                        mainForm.encKeyA,
                                        mainForm.encKeyB,
                                        null))
            {
                MessageBox.Show("There is a problem with this file");
            }
            else
            {
                mainForm.EnsureTreeInitialised();
                mainForm.RunImportedXMLFile(remoteLogPath);
            }
            Close();
        }

        /// <summary>
        /// Releases the store chosen in the constructor.
        /// </summary>
        private void FormCardDatabase_FormClosing(object sender, FormClosingEventArgs e)
        {
            carddatabase.Dispose();
        }

        /// <summary>
        /// Compares rows on CurrentColumn, which defaults to column 0. If the first row's cell has
        /// a Tag, both Tags are compared as doubles, which applies to the date column; otherwise
        /// the cell texts are compared as strings. Both rows must carry the same kind of cell.
        /// </summary>
        public class ColumnSorter : IComparer
        {
            public int CurrentColumn;

            public SortOrder order = SortOrder.Ascending;

            public ColumnSorter()
            {
            }

            public int Compare(object x, object y)
            {
                ListViewItem itemX = (ListViewItem)x;
                ListViewItem itemY = (ListViewItem)y;
                int result;

                if (itemX.SubItems[CurrentColumn].Tag == null)
                {
                    result = string.Compare(itemX.SubItems[CurrentColumn].Text, itemY.SubItems[CurrentColumn].Text);
                }
                else
                {
                    double valueX = (double)itemX.SubItems[CurrentColumn].Tag;
                    double valueY = (double)itemY.SubItems[CurrentColumn].Tag;

                    if (valueX > valueY)
                    {
                        result = 1;
                    }
                    else if (valueX == valueY)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = -1;
                    }
                }

                // Descending flips the sign, for example Tags 2.0 and 1.5 give 1 ascending and -1
                // descending.
                if (order == SortOrder.Descending)
                {
                    result *= -1;
                }

                return result;
            }

            public void ToggleSortOrder()
            {
                if (order == SortOrder.Ascending)
                {
                    order = SortOrder.Descending;
                }
                else
                {
                    order = SortOrder.Ascending;
                }
            }
        }
    }
}
