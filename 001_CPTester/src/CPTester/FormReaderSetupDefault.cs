/*
 * Lets the user add, remove and pick card readers for two slots: a primary (contact) slot and an
 * alternate (contactless) slot. The form edits the shared static state directly:
 * FormMain.cardReader holds the reader objects, and FormMain.selectedReaders[0] and [1] hold the
 * slot indexes into it. Both constructors snapshot that state so Cancel can restore it. Each edit
 * then calls UpdateConnectedList (or UpdateConnectedList2) to redraw the list, the slot text boxes
 * and the button states, and sets altered. Save writes readercollection.xml and rebuilds
 * FormMain.readerSets from the slot indexes; permission checks decide which readers can be offered
 * or shown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace CPTester
{
	public class FormReaderSetupDefault : Form
	{
	    /// <summary>
	    /// Set by every assign, add and remove; Cancel asks about saving only when it is true, and
	    /// Save clears it.
	    /// </summary>
	    private bool    altered;
		/// <summary>
		/// Turns true when any reader shown in a slot or written by Save reports Dongled(); Save
		/// resets it to false and recomputes it over all readers, not just the selected ones.
		/// </summary>
		public  bool    dongleOK;
		/// <summary>
		/// Filled by AssignText from the CE_CONTACTLESS permission; the selection handler reads it
		/// to decide whether the alternate assign button may be enabled.
		/// </summary>
		private bool    cl_allowed;
        /// <summary>
        /// When true, all three list buttons stay enabled regardless of selection, the Add menu
        /// keeps contactless types, Save insists on a real reader, and adding refreshes through
        /// UpdateConnectedList.
        /// </summary>
        private bool    first_time;
		/// <summary>
		/// Static snapshots, so opening a second instance overwrites the first one's restore point;
		/// initialcardReader holds the same reader objects, not copies.
		/// </summary>
		public static int[] initialReaders;
		public static ArrayList initialcardReader;

        private CCardReader rdrn2;

        private IContainer components;

        private Button buttonPrimary;
		private Label labelNoCL;
		private Button buttonRemove;
		private Button buttonSave;
		private Button buttonAltConfig;
		private Label labelAlternate;
		private Button buttonAdd;
		private Button buttonPrimaryConfig;
		private Label labelPrimary;
		private TextBox textBoxPrimary;
		private Button buttonHelp;
		private Button buttonClose;
		private TextBox textBoxAlternate;
		private Label labelConnected;
		private ListBox listBoxConnected;
		private Button buttonAlternate;
		private Button buttonAdvanced;

		public FormReaderSetupDefault()
		{
			// UpdateConnectedList runs before AssignText, so its call to the selection handler
			// sees cl_allowed still false; with the list just cleared nothing is selected, and all
			// three buttons end up disabled anyway.
			InitializeComponent();
			first_time = false;
			altered = false;
			dongleOK = false;
			UpdateConnectedList();
			buttonAdvanced.Text = FormMain.lang.GetMessage(559);	// Advanced
			buttonAlternate.Enabled = false;
			buttonPrimary.Enabled = false;
			buttonRemove.Enabled = false;
			AssignText();

			// Snapshot of the selection and the reader list taken before any edit, so Cancel can
			// put both back.
			initialReaders = new int[FormMain.selectedReaders.Length];
			// The index values are copied, so later assignments to FormMain.selectedReaders leave
			// this snapshot untouched.
			Array.Copy(FormMain.selectedReaders, initialReaders, FormMain.selectedReaders.Length);

            // Copies references to the reader objects; Cancel clears the shared list and re-adds
            // these.
            initialcardReader = new ArrayList();
            for (int i=0; i<FormMain.cardReader.Count; ++i)
            {
                initialcardReader.Add(FormMain.cardReader[i]);
        }
        }

		/// <summary>
		/// It leaves altered and dongleOK at their field default of false.
		/// </summary>
		public FormReaderSetupDefault (bool firstTime) 
		{
			// Takes the same two snapshots as the default constructor. first_time is assigned
			// last, so the selection handler run by UpdateConnectedList still sees false and
			// disables the buttons. The next two lines re-enable the assign buttons; Remove keeps
			// its designer default of disabled.
			InitializeComponent();
			initialReaders = (int[])FormMain.selectedReaders.Clone();
			initialcardReader = new ArrayList(FormMain.cardReader);
			UpdateConnectedList();
			buttonAlternate.Enabled = true;
			buttonPrimary.Enabled = true;
			AssignText();
            first_time = firstTime;
		}

        /// <summary>
        /// Message numbers index FormMain.lang. Authorised returning zero means the permission is
        /// not granted. labelNoCL gets message 521 when contactless is denied, and 522 when
        /// contactless is granted together with CE_NO_CONTACT. Otherwise it keeps its empty
        /// designer text.
        /// </summary>
        private void AssignText()
        {
            labelConnected.Text = FormMain.lang.GetMessage(562);            // connected
		    labelPrimary.Text = FormMain.lang.GetMessage(523);		        // contact
		    labelAlternate.Text = FormMain.lang.GetMessage(525);        	// contactless
            buttonHelp.Text = FormMain.lang.GetMessage(271);		        // help
            buttonAdd.Text = FormMain.lang.GetMessage(563);                 // add
            buttonRemove.Text = FormMain.lang.GetMessage(285);              // delete
            buttonPrimary.Text = buttonAlternate.Text = FormMain.lang.GetMessage(560) + " >>";	// assign
		    buttonPrimaryConfig.Text = buttonAltConfig.Text = FormMain.lang.GetMessage(561);	// properties
		    buttonSave.Text = FormMain.lang.GetMessage(187);                // OK
		    buttonClose.Text = FormMain.lang.GetMessage(340);               // Cancel
		    buttonAdvanced.Text = FormMain.lang.GetMessage(559);			// Advanced
            if (Permissions.Authorised("CE_CONTACTLESS") == 0)
            {
                cl_allowed = false;
            	labelNoCL.Text = FormMain.lang.GetMessage(521);		// Contactless not allowed on this system"
            }
            else
            {
                cl_allowed = true;
                if (Permissions.Authorised("CE_NO_CONTACT") != 0)
                {
                	labelNoCL.Text = FormMain.lang.GetMessage(522);		// Only Contactless allowed on this system"
                }
            }
        }
		
		/// <summary>
		/// Used only by MenuClick outside the first-time flow. Unlike UpdateConnectedList, it never
		/// rewrites the slot texts and only appends a Dongle line. It also checks only
		/// CE_CONTACTLESS for the alternate slot.
		/// </summary>
		private void UpdateConnectedList2()
        {
            listBoxConnected.Items.Clear();
            string connectedReader;
            CCardReader rdr;
            if (FormMain.cardReader.Count > 0)
            {
                try
                {
                    // selectedReaders[0] is not range-checked here; an out-of-range index throws,
                    // and the empty catch skips the rest of the primary update.
                    rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
                    buttonPrimaryConfig.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                    if (rdr.Dongled())
                    {
                        textBoxPrimary.Text += "\r\nDongle";
                        dongleOK = true;
                    }
                }
                catch{}
            }
            else buttonPrimaryConfig.Enabled = false;
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[1] >= 0) 
                && (FormMain.selectedReaders[1] < FormMain.cardReader.Count) && (Permissions.Authorised("CE_CONTACTLESS") != 0))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
                buttonAltConfig.Enabled = ((rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0);
                if (rdr.Dongled())
                {
                    textBoxAlternate.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else buttonAltConfig.Enabled = false;
            // Names of zero length are left out, so list positions need not match cardReader
            // indexes; the click handlers therefore map a selection back through FindReader by
            // name.
            for (int i=0; i<FormMain.cardReader.Count; i++)
            {
                rdr = (CCardReader)FormMain.cardReader[i];  
                connectedReader = GetReaderName(rdr);
                if (connectedReader.Length > 0)
                {
                    listBoxConnected.Items.Add(connectedReader);
                }
            }
            // Clearing the list drops the selection, so the handler is called directly to bring
            // the button states in line.
            listBoxConnected_SelectedIndexChanged(null, null);
        }

		/// <summary>
		/// The primary slot shows a reader only when its index is in range and CE_NO_CONTACT is not
		/// granted. The alternate slot needs an in-range index and either permission. Each shown
		/// slot gets the type name, then GetReaderInfo(), then a Dongle line when dongled.
		/// </summary>
		private void UpdateConnectedList()
		{
			listBoxConnected.Items.Clear();
			string connectedReader;
			CCardReader rdr;

			bool clAllowed = (Permissions.Authorised("CE_CONTACTLESS") == 0) ? false : true;
			bool noContactAllowed = (Permissions.Authorised("CE_NO_CONTACT") == 0) ? false : true;

			if (FormMain.cardReader.Count > 0 && FormMain.selectedReaders[0] >= 0 &&
				FormMain.selectedReaders[0] < FormMain.cardReader.Count && !noContactAllowed)
			{
				rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
				buttonPrimaryConfig.Enabled = ((rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0);
				textBoxPrimary.Text = GetReaderName(rdr) + "\r\n" + rdr.GetReaderInfo();
				if (rdr.Dongled())
				{
					textBoxPrimary.Text += "\r\nDongle";
					dongleOK = true;
				}
			}
			else
			{
				buttonPrimaryConfig.Enabled = false;
				textBoxPrimary.Text = "";
			}


			if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[1] >= 0)
				&& (FormMain.selectedReaders[1] < FormMain.cardReader.Count))
			{
				
				// For example, with CE_CONTACTLESS denied but CE_NO_CONTACT granted, clAllowed is
				// false and noContactAllowed is true, so the alternate slot is still shown while
				// the primary slot is blanked.
				if (clAllowed || noContactAllowed)
				{
				
					rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
					buttonAltConfig.Enabled = ((rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0);
					textBoxAlternate.Text = GetReaderName(rdr) + "\r\n" + rdr.GetReaderInfo();
					if (rdr.Dongled())
					{
						textBoxAlternate.Text += "\r\nDongle";
						dongleOK = true;
					}
				}
				else
				{
					buttonAltConfig.Enabled = false;
					textBoxAlternate.Text = "";
				}
			}
			else
			{
				buttonAltConfig.Enabled = false;
				textBoxAlternate.Text = "";
			}
			for (int i = 0; i < FormMain.cardReader.Count; i++)
			{
				rdr = (CCardReader)FormMain.cardReader[i];
				connectedReader = GetReaderName(rdr);
				if (connectedReader.Length > 0)
				{
					listBoxConnected.Items.Add(connectedReader);
				}
			}
			listBoxConnected_SelectedIndexChanged(null, null);
		}
		
		private string GetReaderName (CCardReader rdr)
        {
            // The enum value indexes the name table, so readers of the same type share one display
            // name.
            return (CCardReader.strReaderName[(int)rdr.rdrType]);
        }

        // Find the index of the reader with the matching name
        private int FindReader(string readerName)
        {
            // The first match wins: if two readers have the same type, the name always resolves to
            // the lower index.
            for (int i=0; i<FormMain.cardReader.Count; i++)
            {
                if (GetReaderName((CCardReader)FormMain.cardReader[i]) == readerName)
                {
                    return i;
                }
            }
            return -1;          // not found
        }
		
		private void listBoxConnected_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Outside the first-time flow, an empty selection disables all three buttons. When
            // cl_allowed is false, a selection leaves the alternate button in whatever state it
            // already had.
            if (!first_time)
            {
                if (listBoxConnected.SelectedIndex < 0)
                {
                    buttonPrimary.Enabled = false;
                    buttonAlternate.Enabled = false;
                    buttonRemove.Enabled = false;
                }
                else
                {
                    buttonPrimary.Enabled = true;
                    buttonRemove.Enabled = true;
                    if (cl_allowed)
                        buttonAlternate.Enabled = true;
                }
            }
            else
            {
                // In the first-time flow, all buttons are enabled even with nothing selected;
                // assigning then finds no reader for a null item and does nothing.
                buttonPrimary.Enabled = true;
                buttonAlternate.Enabled = true;
                buttonRemove.Enabled = true;
            }
        }

        private void buttonPrimary_Click(object sender, EventArgs e)
        {
            // The selected position is read before UpdateConnectedList clears the list, so it can
            // be reselected afterwards; reselecting fires the selection handler again.
            int pos = FindReader((string)(listBoxConnected.SelectedItem));
            int sel = listBoxConnected.SelectedIndex;

            if (pos >= 0)
            {
                FormMain.selectedReaders[0] = pos;
                UpdateConnectedList();
                altered = true;
                if (sel != -1)
                    listBoxConnected.SetSelected(sel, true);
            }
        }

        private void buttonAlternate_Click(object sender, EventArgs e)
        {
            // Same steps as buttonPrimary_Click, but it writes the alternate slot, index 1.
            int pos = FindReader((string)(listBoxConnected.SelectedItem));
            int sel = listBoxConnected.SelectedIndex;
            if (pos >= 0)
            {
                FormMain.selectedReaders[1] = pos;
                UpdateConnectedList();
                altered = true;
                if (sel != -1)
                    listBoxConnected.SetSelected(sel, true);
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Yes runs the save path, which closes the form itself. No copies the snapshot indexes
            // back and refills the shared list in place, so FormMain.cardReader keeps the same
            // list object.
            if (altered)
            {
                if (MessageBox.Show("Changes have been made and not saved\r\n" +
                    ".Save changes now ?", "Reader Configuration", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                    buttonSave_Click(sender, e);
                else
                {
                    // Restore initial configuration
					Array.Copy(initialReaders, FormMain.selectedReaders, FormMain.selectedReaders.Length);
                    FormMain.cardReader.Clear();
                    for (int i=0; i<initialcardReader.Count; ++i)
                    {
                        FormMain.cardReader.Add(initialcardReader[i]);
                    }
                }
            }
            Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            FormMain.currentInstance.AppHelp ( this, "html\\hs600.htm" );
        }

		private void buttonPrimaryConfig_Click(object sender, EventArgs e)
        {
            // The index is not range-checked here; UpdateConnectedList enables this button only
            // when the index is in range and the reader reports RC_PROPERTIES_EDIT.
            CCardReader rdr1 = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
            if (rdr1 != null) rdr1.Properties();
        }

        private void buttonAltConfig_Click(object sender, EventArgs e)
        {
            CCardReader rdr1 = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
            if (rdr1 != null) rdr1.Properties();
        }


        //============================================================
        // Start of the Reader Setup scan for readers
        //============================================================
        private void buttonScan_Click(object sender, EventArgs e)
        {
            // Builds the Add popup from 20 candidates, where slot i holds enum value i, and blanks
            // unwanted slots with Dummy. Blanked slots are those whose permission is denied, slot
            // 12, and any type already in FormMain.cardReader. The remaining names become menu
            // items, and types with a setup flag get Setup and Add sub-items.
            int i;
            CCardReader.SupportedReaders[] supported = new CCardReader.SupportedReaders[20];
            // Load the possible readers
            for (i = 0; i < supported.Length; i++)
            {
                supported[i] = (CCardReader.SupportedReaders)i;
            }
            if (Permissions.Authorised("CE_CARD_SIM") == 0)
            {
                supported[1] = CCardReader.SupportedReaders.Dummy;
                supported[8] = CCardReader.SupportedReaders.Dummy;
            }
            if (Permissions.Authorised("CE_MOBILE") == 0)
            {
                supported[13] = CCardReader.SupportedReaders.Dummy;
            }
            // This slot is blanked regardless of permissions.
            supported[12] = CCardReader.SupportedReaders.Dummy;
            // remove readers if no contactless allowed
            if (!first_time)
            {
                if (Permissions.Authorised("CE_CONTACTLESS") == 0)
                {
                    supported[14] = CCardReader.SupportedReaders.Dummy;
                    supported[7] = CCardReader.SupportedReaders.Dummy;
                    supported[9] = CCardReader.SupportedReaders.Dummy;
                    supported[6] = CCardReader.SupportedReaders.Dummy;
                }
            }
            if (Permissions.Authorised("CE_NO_CONTACT") != 0)
            {
                supported[5] = CCardReader.SupportedReaders.Dummy;
            }
            // Each type already connected is removed, so this menu can add each reader type only
            // once.
            foreach (CCardReader rdr in FormMain.cardReader)
            {
                for (i = 0; i < supported.Length; i++)
                {
                    if (rdr.rdrType == supported[i])
                    {
                        supported[i] = CCardReader.SupportedReaders.Dummy;
                    }
                }
            }
            ContextMenu = new ContextMenu();
            for (i = 0; i < supported.Length; i++)
            {
                int ndx;
                MenuItem subItem;
                if (supported[i] != CCardReader.SupportedReaders.Dummy) // Removed from list
                {
                    // Add returns the new item's position, which the sub-items below use to attach
                    // to the right parent.
                    ndx = ContextMenu.MenuItems.Add(new MenuItem(CCardReader.strReaderName[(int)supported[i]], MenuClick));
			        if (CCardReader.bReaderHasSetup[(int)supported[i]])
			        {
					    subItem = new MenuItem("Setup", SetupMenuClick);
					    // The Tag carries the enum value, so SetupMenuClick and SubAddClick don't
					    // need to parse the caption.
					    subItem.Tag = supported[i];
					    ContextMenu.MenuItems[ndx].MenuItems.Add(subItem);
					    subItem = new MenuItem("Add", SubAddClick);
					    subItem.Tag = supported[i];
					    ContextMenu.MenuItems[ndx].MenuItems.Add(subItem);
				    }
                }
                
            }
            ContextMenu.Show(this, buttonAdd.Location);
        }

		private void SetupMenuClick(Object sender, EventArgs e)
		{
			// Builds a throwaway reader of the tagged type only to open its Properties dialog; the
			// object is not added to FormMain.cardReader. Types not listed in the switch do
			// nothing.
			CCardReader.SupportedReaders rdr = (CCardReader.SupportedReaders)((MenuItem)sender).Tag;
			CCardReader crdr;
			switch (rdr)
			{
				case CCardReader.SupportedReaders.P88: crdr = new CP88(); crdr.Properties(); break;
				case CCardReader.SupportedReaders.ViVOtech: crdr = new CVivoTech(); crdr.Properties(); break;
				case CCardReader.SupportedReaders.OTI6: crdr = new OTI(true); crdr.Properties(); break;
				case CCardReader.SupportedReaders.MP65: crdr = new MP65(); crdr.Properties(); break;
				case CCardReader.SupportedReaders.Sankyo3K7:
					{
						// The first argument is true when CE_NO_CONTACT is not granted; the second
						// is true when CE_CONTACTLESS is granted.
						crdr = new Sankyo((Permissions.Authorised("CE_NO_CONTACT")==0)?true:false, (Permissions.Authorised("CE_CONTACTLESS")==0)?false:true);
						crdr.Properties();
						break;
					}
				case CCardReader.SupportedReaders.Sankyo3R1:
                    {
                        crdr = new Sankyo3R1();
                        crdr.Properties();
                        break;
                    }
			}
		}

		private void MenuClick(Object sender, EventArgs e)
		{
			int i;
			// Recovers the enum value by matching the caption against the name table. A null from
			// OpenCardReader adds nothing, but the refresh still runs and altered is still set.
			for (i=0; i<CCardReader.strReaderName.Length; i++)
			{
				if (((MenuItem)sender).Text == CCardReader.strReaderName[i])
				{
					CCardReader rdr = FormMain.OpenCardReader((CCardReader.SupportedReaders)i, "Reader Setup Add");
					if (rdr == null)
						break;
					FormMain.cardReader.Add(rdr);
					break;
				}
			}
            if (!first_time)
            {
                UpdateConnectedList2();
                altered = true;
            }
            else
            {
                UpdateConnectedList();
			    altered = true;
            }
		}
		
		private void SubAddClick(Object sender, EventArgs e)
		{
			// The tagged enum value is opened directly; a failed open leaves the list unchanged
			// but still marks the form altered.
			CCardReader.SupportedReaders rdr = (CCardReader.SupportedReaders)((MenuItem)sender).Tag;
			CCardReader cardReader = FormMain.OpenCardReader(rdr, "Reader Setup Add");
			if(cardReader != null)
			{
				FormMain.cardReader.Add(cardReader);
			}
			UpdateConnectedList();
			altered = true;
		}

        private void buttonSave_Click(object sender, EventArgs e)
        {
			// In the first-time flow, saving is refused while both slot texts contain the text
			// Dummy.
			if (first_time && textBoxPrimary.Text.Contains ("Dummy") && textBoxAlternate.Text.Contains ("Dummy") )
			{
				MessageBox.Show ( "Please add and select a card reader" ) ;
				return;
			}
            dongleOK = false;
            int index;
            CCardReader rdr;
            // Save the reader config to private file
            StreamWriter wr = File.CreateText(FormMain.m_sAppPath + "\\readercollection.xml");
            wr.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CardReaders>");
            for (int i=0; i<FormMain.cardReader.Count; i++)
            {
                rdr = (CCardReader)FormMain.cardReader[i];
                index = i + 1;  // for human readability
                int selected = 0;
                if (i == FormMain.selectedReaders[0])
                    selected |= 1;  // indicate prime reader
                if (i == FormMain.selectedReaders[1])
                    selected |= 2;  // indicate alt reader
                wr.Write("<Reader index=\"" + index.ToString() + "\" Selected=\"" + selected.ToString() + "\">");
                index = (int)rdr.rdrType;
                wr.Write(index.ToString());
                wr.WriteLine("</Reader>");
                if(rdr.Dongled())
                    dongleOK = true;
            }
            wr.WriteLine("  <Update>3</Update>\n</CardReaders>");
            wr.Close();

            // Update active readers
            if (FormMain.cardReader.Count > 0)
            {
                CCardReader[] rdrs = new CCardReader[4];
                for (int i=0; i<2; i++)
                {
                    if ((FormMain.selectedReaders[i] >= 0) &&
                        (FormMain.selectedReaders[i] < FormMain.cardReader.Count))
                        rdrs[i] = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[i]];
                    else
                        rdrs[i] = null;
                }
                FormMain.readerSets[0] = new CardReaderSet(rdrs[0], null, 3);
                FormMain.readerSets[1] = new CardReaderSet(rdrs[1], null, 3);
                FormMain.currentReader = FormMain.readerSets[0];
                FormMain.currentReader.SetCurrent(true);
            }

            altered = false;
            if (rdrn2 != null)
            {
                rdrn2.Close();
                rdrn2 = null;
            }
            
            // Closing here also ends the Cancel and Advanced paths that call this method.
            Close();
        }

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			// Removal is refused while the reader belongs to the current set.
			int pos = FindReader((string)(listBoxConnected.SelectedItem));
			if (pos >= 0)
			{
				CCardReader rdr = (CCardReader)FormMain.cardReader[pos];
				if (FormMain.currentReader != null && FormMain.currentReader.IsIncluded(rdr))
				{
					MessageBox.Show("You may not remove the currently active card reader", "Remove Reader",
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				// The slot readers are captured as objects before removal, because removal shifts
				// the indexes. A slot whose reader was removed falls back to index 0. For example,
				// with [A, B, C], primary 2 (C) and alternate 0 (A), removing B gives [A, C] with
				// primary 1 and alternate 0.
				CCardReader prim = (FormMain.selectedReaders[0] == -1) ? null : (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
				CCardReader alt = (FormMain.selectedReaders[1] == -1) ? null : (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
				FormMain.cardReader.Remove(rdr);
				FormMain.selectedReaders[0] = FormMain.selectedReaders[1] = 0;
				for (int i = 0; i < FormMain.cardReader.Count; i++)
				{
					if (((CCardReader)FormMain.cardReader[i]) == prim)
						FormMain.selectedReaders[0] = i;
					if (((CCardReader)FormMain.cardReader[i]) == alt)
						FormMain.selectedReaders[1] = i;
				}
                UpdateConnectedList();
				// Removing a dongled reader also closes and clears FormMain.dongledReader.
				if (rdr.Dongled() && FormMain.dongledReader != null)
				{
					FormMain.dongledReader.Close();
					FormMain.dongledReader = null;
				}
                altered = true;
			}
		}

		private void buttonAdvanced_Click(object sender, EventArgs e)
		{
			// Runs the save path first, which writes the file and rebuilds the reader sets. A
			// non-null Owner must be a FormReaderSetup or the cast throws.
			this.buttonSave_Click ( sender, e ) ;
			if ( Owner != null ) 
			{
				FormReaderSetup frs1 = (FormReaderSetup) Owner ;
				frs1.Close ( ) ;
			}

			this.Hide ( ) ;
			// The first-time flag is handed on by choosing the matching FormReaderSetup
			// constructor; this form is closed once that dialog returns.
			FormReaderSetup frs = first_time ? new FormReaderSetup ( true ) : new FormReaderSetup ( ) ;
			frs.Owner = this ;
			frs.ShowDialog ( );
			Close();			
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The captions set here are replaced by AssignText, and the Add button is
		/// wired to buttonScan_Click. Remove and the alternate assign button start out disabled.
		/// </summary>
		private void InitializeComponent()
		{
            this.buttonPrimary = new System.Windows.Forms.Button();
            this.labelNoCL = new System.Windows.Forms.Label();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonAltConfig = new System.Windows.Forms.Button();
            this.labelAlternate = new System.Windows.Forms.Label();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonPrimaryConfig = new System.Windows.Forms.Button();
            this.labelPrimary = new System.Windows.Forms.Label();
            this.textBoxPrimary = new System.Windows.Forms.TextBox();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.textBoxAlternate = new System.Windows.Forms.TextBox();
            this.labelConnected = new System.Windows.Forms.Label();
            this.listBoxConnected = new System.Windows.Forms.ListBox();
            this.buttonAlternate = new System.Windows.Forms.Button();
            this.buttonAdvanced = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonPrimary
            // 
            this.buttonPrimary.Location = new System.Drawing.Point(237, 26);
            this.buttonPrimary.Name = "buttonPrimary";
            this.buttonPrimary.Size = new System.Drawing.Size(75, 23);
            this.buttonPrimary.TabIndex = 6;
            this.buttonPrimary.Text = "Assign >>";
            this.buttonPrimary.UseVisualStyleBackColor = true;
            this.buttonPrimary.Click += new System.EventHandler(this.buttonPrimary_Click);
            // 
            // labelNoCL
            // 
            this.labelNoCL.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNoCL.Location = new System.Drawing.Point(298, 85);
            this.labelNoCL.Name = "labelNoCL";
            this.labelNoCL.Size = new System.Drawing.Size(238, 40);
            this.labelNoCL.TabIndex = 45;
            this.labelNoCL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(162, 211);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(69, 23);
            this.buttonRemove.TabIndex = 44;
            this.buttonRemove.Text = "Delete";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(518, 213);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(70, 23);
            this.buttonSave.TabIndex = 43;
            this.buttonSave.Text = "OK";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonAltConfig
            // 
            this.buttonAltConfig.Location = new System.Drawing.Point(595, 143);
            this.buttonAltConfig.Name = "buttonAltConfig";
            this.buttonAltConfig.Size = new System.Drawing.Size(75, 23);
            this.buttonAltConfig.TabIndex = 42;
            this.buttonAltConfig.Text = "Properties";
            this.buttonAltConfig.UseVisualStyleBackColor = true;
            this.buttonAltConfig.Click += new System.EventHandler(this.buttonAltConfig_Click);
            // 
            // labelAlternate
            // 
            this.labelAlternate.AutoSize = true;
            this.labelAlternate.Location = new System.Drawing.Point(315, 128);
            this.labelAlternate.Name = "labelAlternate";
            this.labelAlternate.Size = new System.Drawing.Size(109, 13);
            this.labelAlternate.TabIndex = 41;
            this.labelAlternate.Text = "Contactless Reader 1";
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(86, 212);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(70, 23);
            this.buttonAdd.TabIndex = 39;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // buttonPrimaryConfig
            // 
            this.buttonPrimaryConfig.Location = new System.Drawing.Point(595, 26);
            this.buttonPrimaryConfig.Name = "buttonPrimaryConfig";
            this.buttonPrimaryConfig.Size = new System.Drawing.Size(75, 23);
            this.buttonPrimaryConfig.TabIndex = 38;
            this.buttonPrimaryConfig.Text = "Properties";
            this.buttonPrimaryConfig.UseVisualStyleBackColor = true;
            this.buttonPrimaryConfig.Click += new System.EventHandler(this.buttonPrimaryConfig_Click);
            // 
            // labelPrimary
            // 
            this.labelPrimary.AutoSize = true;
            this.labelPrimary.Location = new System.Drawing.Point(315, 9);
            this.labelPrimary.Name = "labelPrimary";
            this.labelPrimary.Size = new System.Drawing.Size(91, 13);
            this.labelPrimary.TabIndex = 37;
            this.labelPrimary.Text = "Contact Reader 1";
            // 
            // textBoxPrimary
            // 
            this.textBoxPrimary.Location = new System.Drawing.Point(318, 26);
            this.textBoxPrimary.Multiline = true;
            this.textBoxPrimary.Name = "textBoxPrimary";
            this.textBoxPrimary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxPrimary.Size = new System.Drawing.Size(270, 56);
            this.textBoxPrimary.TabIndex = 36;
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(12, 212);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(70, 23);
            this.buttonHelp.TabIndex = 35;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(595, 213);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 34;
            this.buttonClose.Text = "Cancel";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // textBoxAlternate
            // 
            this.textBoxAlternate.Location = new System.Drawing.Point(318, 144);
            this.textBoxAlternate.Multiline = true;
            this.textBoxAlternate.Name = "textBoxAlternate";
            this.textBoxAlternate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxAlternate.Size = new System.Drawing.Size(270, 56);
            this.textBoxAlternate.TabIndex = 40;
            // 
            // labelConnected
            // 
            this.labelConnected.AutoSize = true;
            this.labelConnected.Location = new System.Drawing.Point(13, 10);
            this.labelConnected.Name = "labelConnected";
            this.labelConnected.Size = new System.Drawing.Size(108, 13);
            this.labelConnected.TabIndex = 33;
            this.labelConnected.Text = "Connected Reader(s)";
            // 
            // listBoxConnected
            // 
            this.listBoxConnected.FormattingEnabled = true;
            this.listBoxConnected.Location = new System.Drawing.Point(16, 26);
            this.listBoxConnected.Name = "listBoxConnected";
            this.listBoxConnected.Size = new System.Drawing.Size(215, 173);
            this.listBoxConnected.TabIndex = 32;
            this.listBoxConnected.SelectedIndexChanged += new System.EventHandler(this.listBoxConnected_SelectedIndexChanged);
            // 
            // buttonAlternate
            // 
            this.buttonAlternate.Enabled = false;
            this.buttonAlternate.Location = new System.Drawing.Point(237, 144);
            this.buttonAlternate.Name = "buttonAlternate";
            this.buttonAlternate.Size = new System.Drawing.Size(75, 21);
            this.buttonAlternate.TabIndex = 7;
            this.buttonAlternate.Text = "Assign >>";
            this.buttonAlternate.UseVisualStyleBackColor = true;
            this.buttonAlternate.Click += new System.EventHandler(this.buttonAlternate_Click);
            // 
            // buttonAdvanced
            // 
            this.buttonAdvanced.Location = new System.Drawing.Point(318, 214);
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.buttonAdvanced.Size = new System.Drawing.Size(75, 22);
            this.buttonAdvanced.TabIndex = 46;
            this.buttonAdvanced.Text = "Advanced";
            this.buttonAdvanced.UseVisualStyleBackColor = true;
            this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
            // 
            // FormReaderSetupDefault
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(682, 248);
            this.Controls.Add(this.buttonAdvanced);
            this.Controls.Add(this.buttonAlternate);
            this.Controls.Add(this.buttonPrimary);
            this.Controls.Add(this.labelNoCL);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonAltConfig);
            this.Controls.Add(this.labelAlternate);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonPrimaryConfig);
            this.Controls.Add(this.labelPrimary);
            this.Controls.Add(this.textBoxPrimary);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxAlternate);
            this.Controls.Add(this.labelConnected);
            this.Controls.Add(this.listBoxConnected);
            this.Name = "FormReaderSetupDefault";
            this.Text = "Card Reader Setup";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
