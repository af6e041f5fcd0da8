/*
 * Lets the user choose which loaded card readers fill the four slots of FormMain.selectedReaders,
 * using the form's labels: 0 is Contact Reader 1, 1 is Contactless Reader 1, 2 is Contact Reader 2
 * and 3 is Contactless Reader 2. Each slot holds an index into the shared FormMain.cardReader
 * list, or -1 when empty. The constructors snapshot that list and array so Cancel can put them
 * back. The Assign, Add, Delete and Remove handlers change the shared state and call
 * UpdateConnectedList to redraw. Save writes readercollection.xml with a per-reader slot bitmask
 * and builds the two CardReaderSet objects from the slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace CPTester
{
    /// <summary>
    /// Edits FormMain's static reader state directly, so every change is live before Save; only
    /// Cancel's restore undoes it.
    /// </summary>
    public class FormReaderSetup : Form
    {
        /// <summary>
        /// Set by every assign, add, delete and remove. Cancel checks it to decide whether to offer
        /// saving, and Save clears it.
        /// </summary>
        private bool altered;
        /// <summary>
        /// Set whenever a shown slot reader or any saved reader reports Dongled(). Save resets it
        /// and recomputes it over the whole list.
        /// </summary>
        public bool dongleOK;
        /// <summary>
        /// Mirrors the CE_CONTACTLESS permission. Outside first-time mode it decides whether a
        /// selection enables the two contactless Assign buttons.
        /// </summary>
        private bool cl_allowed = false;
        /// <summary>
        /// True only when the bool constructor is called with true. In that mode all Assign buttons
        /// stay enabled, contactless types stay in the Add menu, and Save requires a reader.
        /// </summary>
        private bool first_time;
        /// <summary>
        /// These snapshots are static, so every instance shares them. Both constructors fill
        /// them, and Cancel restores from them.
        /// </summary>
        public static int[] initialReaders;
        /// <summary>
        /// Built with ArrayList.Add or the ArrayList copy constructor, so it holds references to
        /// the same reader objects. Cancel restores list membership, not each reader's own state.
        /// </summary>
        public static ArrayList initialcardReader;
        /// <summary>
        /// If it is non-null when Save finishes, it is closed and cleared.
        /// </summary>
        private CCardReader rdrn2 = null;

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose skips it while it stays null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shows one reader name per entry of FormMain.cardReader, in list order, skipping empty
        /// names. Handlers map a selection back to a reader by name through FindReader.
        /// </summary>
        private System.Windows.Forms.ListBox listBoxConnected;
        private System.Windows.Forms.Label labelConnected;
        private System.Windows.Forms.Button buttonAlternate;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonHelp;
        /// <summary>
        /// Filled by UpdateConnectedList with the slot 0 reader's name, a CRLF, its GetReaderInfo()
        /// text and, when dongled, a Dongle line. The other three slot boxes work the same way.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxPrimary;
        private System.Windows.Forms.Label labelPrimary;
        private System.Windows.Forms.Button buttonPrimaryConfig;
        /// <summary>
        /// Wired to buttonScan_Click, which pops up the menu of reader types that can still be
        /// added.
        /// </summary>
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonAltConfig;
        private System.Windows.Forms.Label labelAlternate;
        private System.Windows.Forms.TextBox textBoxAlternate;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Label labelNoCL;
        private System.Windows.Forms.Button buttonPrimaryConfig2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxPrimary2;
        private System.Windows.Forms.Button buttonAltConfig2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxAlternate2;
        private System.Windows.Forms.Button buttonAlternate2;
        private System.Windows.Forms.Button bBackToOneReader;
        private System.Windows.Forms.Button buttonPrimary2;
        private System.Windows.Forms.Button buttonPrimary;
        /// <summary>
        /// Wired to button1_Click, which empties slot 2. bRemoveAlternate2 is wired to
        /// bBackToOneReader2_Click, which empties slot 3.
        /// </summary>
        private System.Windows.Forms.Button bRemoveAlternate2;
        private System.Windows.Forms.Button bRemoveAlternate;

        public FormReaderSetup()
        {
            
            // Must run first, because every later step reads or writes the controls it creates.
            InitializeComponent ();
            first_time = false;
            altered = false;
            dongleOK = false;
            // Redraws the four slot boxes and the list. The list starts with no selection, so its
            // trailing handler call leaves the Assign and Delete buttons disabled.
            UpdateConnectedList();
            // Disabled again explicitly, so nothing can be assigned or deleted until the user
            // picks a list entry.
            buttonAlternate.Enabled = false;
            buttonAlternate2.Enabled = false;
            buttonPrimary.Enabled = false;
            buttonPrimary2.Enabled = false;
            buttonRemove.Enabled = false;
            // A slot value of -1 means the slot is empty, so its remove button only makes sense
            // when the value is 0 or more.
            bRemoveAlternate.Enabled = FormMain.selectedReaders[2] > -1;
            bRemoveAlternate2.Enabled = FormMain.selectedReaders[3] > -1;
            
            AssignText();
            // Authorised returns an int, and zero means the permission is not held. AssignText has
            // just run this same check.
            if ( Permissions.Authorised( "CE_CONTACTLESS" ) == 0 )
            {
                cl_allowed = false;
                labelNoCL.Text = FormMain.lang.GetMessage( 521 );
            }
            else
            {
                cl_allowed = true;
                if ( Permissions.Authorised( "CE_NO_CONTACT" ) != 0 )
                {
                    labelNoCL.Text = FormMain.lang.GetMessage( 522 );
                }
            }
            // Copies the values, so later edits to FormMain.selectedReaders leave the snapshot
            // unchanged. Cancel copies it back.
            initialReaders = new int[FormMain.selectedReaders.Length];
            Array.Copy(FormMain.selectedReaders, initialReaders, FormMain.selectedReaders.Length);

            // Cancel clears FormMain.cardReader and refills it from this snapshot.
            initialcardReader = new ArrayList();
            for (int i = 0; i < FormMain.cardReader.Count; i++)
            {
                initialcardReader.Add(FormMain.cardReader[i]);
            }
        }

    /// <summary>
    /// Variant for initial setup.
    /// </summary>
        public FormReaderSetup(bool firstTime)
        {
            InitializeComponent ();
            // Clone returns a separate int array. The ArrayList copy constructor copies the
            // references in FormMain.cardReader.
            initialReaders = (int[])FormMain.selectedReaders.Clone();
            initialcardReader = new ArrayList(FormMain.cardReader);
            // first_time is still false here, so the handler call at the end of this refresh
            // disables the Assign and Delete buttons. The next lines turn the Assign buttons back
            // on, and Delete stays off until a selection is made.
            UpdateConnectedList();
            buttonAlternate.Enabled = true;
            buttonPrimary.Enabled = true;
            buttonAlternate2.Enabled = true;
            buttonPrimary2.Enabled = true;
            AssignText();
            // Set after the refresh, so from here on any selection change enables every Assign
            // button and Delete, whatever the permissions.
            first_time = firstTime;
        }
        
        /// <summary>
        /// Replaces the designer captions with numbered messages from FormMain.lang. It also
        /// recomputes cl_allowed and sets labelNoCL. When CE_CONTACTLESS is held and CE_NO_CONTACT
        /// is not, labelNoCL keeps whatever text it already had.
        /// </summary>
        private void AssignText()
        {
            labelConnected.Text = FormMain.lang.GetMessage( 562 );
            labelPrimary.Text = FormMain.lang.GetMessage( 523 );
            label1.Text = FormMain.lang.GetMessage(524);
            labelAlternate.Text = FormMain.lang.GetMessage( 525 );
            label2.Text = FormMain.lang.GetMessage( 526 );
            buttonHelp.Text = FormMain.lang.GetMessage( 271 );
            buttonAdd.Text = FormMain.lang.GetMessage( 563 );
            buttonRemove.Text = FormMain.lang.GetMessage( 285 );
            bBackToOneReader.Text = FormMain.lang.GetMessage(564);
            // All four Assign buttons share one caption, with ">>" pointing toward the slot boxes
            // on the right.
            buttonPrimary.Text = buttonPrimary2.Text = buttonAlternate.Text = buttonAlternate2.Text = FormMain.lang.GetMessage(560) + " >>";
            bRemoveAlternate.Text = bRemoveAlternate2.Text = "<< " + FormMain.lang.GetMessage(233);
            buttonPrimaryConfig.Text = buttonAltConfig.Text = buttonAltConfig2.Text = buttonPrimaryConfig2.Text = FormMain.lang.GetMessage(561);
            buttonSave.Text = FormMain.lang.GetMessage( 187 );
            buttonClose.Text = FormMain.lang.GetMessage( 340 );
            if ( Permissions.Authorised( "CE_CONTACTLESS" ) == 0 )
            {
                cl_allowed = false;
                labelNoCL.Text = FormMain.lang.GetMessage( 521 );
            }
            else
            {
                cl_allowed = true;
                if ( Permissions.Authorised( "CE_NO_CONTACT" ) != 0 )
                {
                    labelNoCL.Text = FormMain.lang.GetMessage( 522 );
                }
            }
        }
        /// <summary>
        /// Updates display without closing the setup window
        /// </summary>
        private void UpdateConnectedList2()
        {
            listBoxConnected.Items.Clear();
            string strInfo;
            
            CCardReader rdr;
            // Slot 0's index is used without a range check. The try block makes any exception from
            // the lookup or the calls leave the Properties button as it was.
            if (FormMain.cardReader.Count > 0)
            {
                try
                {
                    rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
                    buttonPrimaryConfig.Enabled = ( rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT ) != 0;
                    if (rdr.Dongled())
                    {
                        textBoxPrimary.Text += "\r\nDongle";
                        dongleOK = true;
                    }
                }
                catch { }
            }
            else buttonPrimaryConfig.Enabled = false;
            // The contactless slot gets a Properties button only when CE_CONTACTLESS is held and
            // its index is in range. Otherwise the button is disabled.
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[1] >= 0) && (FormMain.selectedReaders[1] < FormMain.cardReader.Count) && (Permissions.Authorised("CE_CONTACTLESS") != 0))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
                buttonAltConfig.Enabled = ( rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT ) != 0;
                if (rdr.Dongled())
                {
                    textBoxAlternate.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else buttonAltConfig.Enabled = false;
            // No Count > 0 test is needed, because an index that is at least 0 and below Count
            // already implies a non-empty list.
            if ((FormMain.selectedReaders[2] >= 0) && (FormMain.selectedReaders[2] < FormMain.cardReader.Count))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[2]];
                buttonPrimaryConfig2.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                if (rdr.Dongled())
                {
                    textBoxPrimary2.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else buttonPrimaryConfig2.Enabled = false;
            if ((FormMain.selectedReaders[3] >= 0) && (FormMain.selectedReaders[3] < FormMain.cardReader.Count) && (Permissions.Authorised("CE_CONTACTLESS") != 0))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[3]];
                buttonAltConfig2.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                if (rdr.Dongled())
                {
                    textBoxAlternate2.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else buttonAltConfig2.Enabled = false;

            // The list is rebuilt from every loaded reader. List positions match cardReader
            // indices only while no name is empty, which is why handlers look readers up by name.
            for ( int i = 0; i < FormMain.cardReader.Count; i++ ) 
            {
                rdr = (CCardReader)FormMain.cardReader[i];
                strInfo = GetReaderName(rdr);
                if ( strInfo.Length > 0 ) 
                {
                    listBoxConnected.Items.Add( strInfo );
                }
            }
            // Called directly with null arguments. The list was just cleared, so SelectedIndex is
            // -1 and, outside first-time mode, the Assign and Delete buttons are disabled.
            listBoxConnected_SelectedIndexChanged( null, null );
        }

        /// <summary>
        /// Rewrites all four slot boxes from scratch and rebuilds the list. Every Assign, Remove,
        /// Delete and SubAdd action calls it to keep the display in step with
        /// FormMain.selectedReaders.
        /// </summary>
        private void UpdateConnectedList()
        {
            listBoxConnected.Items.Clear();
            string strInfo;

            CCardReader rdr;

            // Both flags are true when Authorised returns a nonzero value.
            bool contactlessAllowed = Permissions.Authorised("CE_CONTACTLESS") == 0 ? false : true;
            bool contactlessDenied = Permissions.Authorised("CE_NO_CONTACT") == 0 ? false : true;
                       
            
            // Contact slots are shown only when CE_NO_CONTACT is not held. For example, with
            // CE_CONTACTLESS = 0 and CE_NO_CONTACT = 1, both contact boxes are blanked while both
            // contactless boxes are filled.
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[0] >= 0) && (FormMain.selectedReaders[0] < FormMain.cardReader.Count) && !contactlessDenied)
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
                buttonPrimaryConfig.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                // The Dongle suffix below is appended after this assignment, so it always comes
                // last in the box.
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
                // An empty, out-of-range or hidden slot blanks its box and disables Properties.
                // The slot's value in FormMain.selectedReaders is not touched.
                textBoxPrimary.Text = "";
            }
            // Contactless slots are shown when either permission is held. If neither is held, only
            // the contact slots can show a reader.
            if ((FormMain.cardReader.Count > 0) 
                && (FormMain.selectedReaders[1] >= 0) 
                && (FormMain.selectedReaders[1] < FormMain.cardReader.Count)
                && (contactlessAllowed || contactlessDenied))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
                buttonAltConfig.Enabled = ( rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT ) != 0;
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
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[2] >= 0) && (FormMain.selectedReaders[2] < FormMain.cardReader.Count) && !contactlessDenied)
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[2]];
                buttonPrimaryConfig2.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                textBoxPrimary2.Text = GetReaderName(rdr) + "\r\n" + rdr.GetReaderInfo();
                if (rdr.Dongled())
                {
                    textBoxPrimary2.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else
            {
                buttonPrimaryConfig2.Enabled = false;
                textBoxPrimary2.Text = "";
            }
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[3] >= 0) && (FormMain.selectedReaders[3] < FormMain.cardReader.Count)
                && (contactlessAllowed || contactlessDenied))
            {
                rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[3]];
                buttonAltConfig2.Enabled = (rdr.GetReaderCaps() & CCardReader.ReaderCaps.RC_PROPERTIES_EDIT) != 0;
                textBoxAlternate2.Text = GetReaderName(rdr) + "\r\n" + rdr.GetReaderInfo();
                if (rdr.Dongled())
                {
                    textBoxAlternate2.Text += "\r\nDongle";
                    dongleOK = true;
                }
            }
            else
            {
                buttonAltConfig2.Enabled = false;
                textBoxAlternate2.Text = "";
            }
            


            // Same rebuild as in UpdateConnectedList2. Entries with an empty name are skipped, so
            // list positions can fall behind cardReader indices.
            for ( int i = 0; i < FormMain.cardReader.Count; i++ )
            {
                rdr = (CCardReader)FormMain.cardReader[i];

                strInfo = GetReaderName(rdr);

                if ( strInfo.Length > 0 )
                {
                    listBoxConnected.Items.Add( strInfo );
                }
            }
            // Runs the selection handler with the freshly cleared list, which resets the button
            // states for SelectedIndex -1.
            listBoxConnected_SelectedIndexChanged( null, null );
        }
        /// <summary>
        /// Looks the name up in a static table by the reader's type value. The name depends only on
        /// the type, so two readers of one type get the same name.
        /// </summary>
        private string GetReaderName ( CCardReader rdr )
        {
            return CCardReader.strReaderName[(int)rdr.rdrType];
        }

        /// <summary>
        /// Scans in list order and returns the first reader whose type name equals readerName. It
        /// returns -1 when nothing matches, for example when the list has no selection and the name
        /// passed in is null.
        /// </summary>
        private int FindReader( string readerName )
        {
            for ( int i = 0; i < FormMain.cardReader.Count; i++ )
            {
                if ( GetReaderName((CCardReader)FormMain.cardReader[i]) == readerName )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Outside first-time mode, the Assign and Delete buttons follow whether an entry is
        /// selected, and the contactless Assign buttons also need cl_allowed. In first-time mode
        /// all of them are enabled on every call.
        /// </summary>
        private void listBoxConnected_SelectedIndexChanged( object sender, System.EventArgs e )
        {
            if (!first_time)
            {
                if ( listBoxConnected.SelectedIndex < 0 )
                {
                    buttonPrimary.Enabled = false;
                    buttonAlternate.Enabled = false;
                    buttonPrimary2.Enabled = false;
                    buttonAlternate2.Enabled = false;
                    buttonRemove.Enabled = false;
                }
                else
                {
                    buttonPrimary.Enabled = true;
                    buttonPrimary2.Enabled = true;
                    buttonRemove.Enabled = true;
                    if ( cl_allowed )
                    {
                        buttonAlternate.Enabled = true;
                        buttonAlternate2.Enabled = true;
                    }
                }
                
            }
            else
            {
                buttonPrimary.Enabled = true;
                buttonAlternate.Enabled = true;
                buttonPrimary2.Enabled = true;
                buttonAlternate2.Enabled = true;
                buttonRemove.Enabled = true;
            }
        }

        /// <summary>
        /// Puts the selected reader into slot 0 (Contact Reader 1).
        /// </summary>
        private void buttonPrimary_Click(object sender, System.EventArgs e)
        {
            int newReader = FindReader( (string)listBoxConnected.SelectedItem );
            // Saved before the refresh, because UpdateConnectedList clears the list and drops the
            // selection. It is re-applied at the end so the buttons stay enabled.
            int newScreen = listBoxConnected.SelectedIndex;
            if (newReader >= 0)
            {
                // Slots 0 and 2 cannot hold the same reader. A reader may still fill a contact
                // slot and a contactless slot at once.
                if (newReader == FormMain.selectedReaders[2])
                {
                    MessageBox.Show(FormMain.lang.GetMessage(558));
                    return;
                }
                FormMain.selectedReaders[0] = newReader;
                UpdateConnectedList();
                altered = true;
                if (newScreen != -1) listBoxConnected.SetSelected(newScreen, true);
            }
        }

            /// <summary>
            /// Puts the selected reader into slot 2 (Contact Reader 2). It refuses when that reader
            /// is already in slot 0, and it enables slot 2's remove button.
            /// </summary>
            private void buttonPrimary2_Click(object sender, System.EventArgs e)
        {
                int newReader = FindReader((string)listBoxConnected.SelectedItem);
                int newScreen = listBoxConnected.SelectedIndex;
                if (newReader >= 0)
                {
                    if (newReader == FormMain.selectedReaders[0])
                    {
                        MessageBox.Show(FormMain.lang.GetMessage(558));
                        return;
                    }
                    FormMain.selectedReaders[2] = newReader;
                    UpdateConnectedList();
                    altered = true;
                    bRemoveAlternate.Enabled = true;
                    if (newScreen != -1) listBoxConnected.SetSelected(newScreen, true);
                }
        }

        /// <summary>
        /// Puts the selected reader into slot 1 (Contactless Reader 1). It refuses when that reader
        /// already fills slot 3.
        /// </summary>
        private void buttonAlternate_Click(object sender, System.EventArgs e)
        {
            int newReader = FindReader( (string)listBoxConnected.SelectedItem );
            int newScreen = listBoxConnected.SelectedIndex;
            if (newReader >= 0)
            {
                if (newReader == FormMain.selectedReaders[3])
                {
                    MessageBox.Show(FormMain.lang.GetMessage(558));
                    return;
                }
                FormMain.selectedReaders[1] = newReader;
                UpdateConnectedList();
                altered = true;
                if (newScreen != -1) listBoxConnected.SetSelected(newScreen, true);
            }
        }

        /// <summary>
        /// Puts the selected reader into slot 3 (Contactless Reader 2). It refuses when that reader
        /// already fills slot 1, and it enables slot 3's remove button.
        /// </summary>
        private void buttonAlternate2_Click(object sender, System.EventArgs e)
        {
            int newReader = FindReader((string)listBoxConnected.SelectedItem);
            int newScreen = listBoxConnected.SelectedIndex;
            if (newReader >= 0)
            {
                if (newReader == FormMain.selectedReaders[1])
                {
                    MessageBox.Show(FormMain.lang.GetMessage(558));
                    return;
                }
                FormMain.selectedReaders[3] = newReader;
                UpdateConnectedList();
                altered = true;
                bRemoveAlternate2.Enabled = true;
                if (newScreen != -1) listBoxConnected.SetSelected(newScreen, true);
            }
        }

        /// <summary>
        /// Cancel button. With no changes it just closes. With changes, Yes runs Save, and No
        /// restores the snapshots taken by the constructor.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            if ( altered )
            {
                if ( MessageBox.Show( "Changes have been made and not saved\r\n.Save changes now ?", "Reader Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                {
                    // Save writes the file, rebuilds the reader sets and closes the form itself.
                    // The Close below then runs as well.
                    buttonSave_Click( sender, e );
                }
                else
                {
                    //restore all readers
                    Array.Copy(initialReaders, FormMain.selectedReaders, FormMain.selectedReaders.Length);
                    // The list is emptied and refilled with the snapshot's objects. Readers added
                    // during this session leave the list, and this method makes no call on them.
                    FormMain.cardReader.Clear();
                    for (int i = 0; i < initialcardReader.Count;i++ )
                    {
                        FormMain.cardReader.Add(initialcardReader[i]);
                    }
                }
            }
            Close();
        }

        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            // Opens a fixed help page through the main form's help routine.
            FormMain.currentInstance.AppHelp(this, "html\\hs600.htm");
        }

        /// <summary>
        /// Opens the property editor of the reader in slot 0. The button is enabled only when the
        /// last refresh found that slot in range and the reader reported RC_PROPERTIES_EDIT.
        /// </summary>
        private void buttonPrimaryConfig_Click ( object sender, System.EventArgs e )
        {
            CCardReader rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
            if ( rdr != null )
            {
                rdr.Properties();
            }
        }
            /// <summary>
            /// The same as buttonPrimaryConfig_Click, for slot 2.
            /// </summary>
            private void buttonPrimaryConfig2_Click(object sender, System.EventArgs e)
            {
                CCardReader rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[2]];
                if (rdr != null)
                {
                    rdr.Properties();
                }
            }

        /// <summary>
        /// The same as buttonPrimaryConfig_Click, for slot 1.
        /// </summary>
        private void buttonAltConfig_Click ( object sender, System.EventArgs e )
        {
            CCardReader rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
            if ( rdr != null )
            {
                rdr.Properties();
            }
        }
            /// <summary>
            /// The same as buttonPrimaryConfig_Click, for slot 3.
            /// </summary>
            private void buttonAltConfig2_Click(object sender, System.EventArgs e)
            {
                CCardReader rdr = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[3]];
                if (rdr != null)
                {
                    rdr.Properties();
                }
            }
        
        /// <summary>
        /// Handles the Add button. It starts from type values 0 to 19, replaces with Dummy each
        /// type the permissions exclude or that is already loaded, and lists what remains. For
        /// example, with CE_MOBILE not held and one reader of type 3 loaded, entries 3, 12 and 13
        /// become Dummy.
        /// </summary>
        private void buttonScan_Click ( object sender, System.EventArgs e )
        {
            int i;
            CCardReader.SupportedReaders[] tst = new CCardReader.SupportedReaders[20];
            for ( i = 0; i < tst.Length; i++ )
            {
                // Each slot starts holding its own index, so slot i stands for the type whose
                // value is i.
                tst[i] = (CCardReader.SupportedReaders)i;
            }
            if ( Permissions.Authorised( "CE_CARD_SIM" ) == 0 )
            {
                tst[1] = CCardReader.SupportedReaders.Dummy;
                tst[8] = CCardReader.SupportedReaders.Dummy;
            }
            if ( Permissions.Authorised( "CE_MOBILE" ) == 0 )
            {
                tst[13] = CCardReader.SupportedReaders.Dummy;
            }
            // This entry is removed whatever the permissions.
            tst[12] = CCardReader.SupportedReaders.Dummy;
            // These four types are hidden only outside first-time mode, so the initial setup can
            // always offer them.
            if ( !first_time && Permissions.Authorised( "CE_CONTACTLESS" ) == 0 )
            {
                tst[14] = CCardReader.SupportedReaders.Dummy;
                tst[7] = CCardReader.SupportedReaders.Dummy;
                tst[9] = CCardReader.SupportedReaders.Dummy;
                tst[6] = CCardReader.SupportedReaders.Dummy;
            }
            if ( Permissions.Authorised( "CE_NO_CONTACT" ) != 0 )
            {
                tst[5] = CCardReader.SupportedReaders.Dummy;
            }
            // Removes every type already present in FormMain.cardReader, so each type can be
            // loaded at most once through this menu.
            foreach ( CCardReader rdr in FormMain.cardReader )
            {
                for ( i = 0; i < tst.Length; i++ )
                {
                    if ( rdr.rdrType == tst[i] )
                    {
                        tst[i] = CCardReader.SupportedReaders.Dummy;
                    }
                }
            }
            // A new menu is built on every click and replaces the form's ContextMenu property.
            ContextMenu = new ContextMenu();
            for ( i = 0; i < tst.Length; i++ )
            {
                if ( tst[i] != CCardReader.SupportedReaders.Dummy )
                {
                    // Add returns the new item's position, which is used just below to attach its
                    // sub-items.
                    int index = ContextMenu.MenuItems.Add( new MenuItem( CCardReader.strReaderName[(int)tst[i]], new EventHandler( MenuClick ) ) );
                    if ( CCardReader.bReaderHasSetup[(int)tst[i]] )
                    {
                        // Types flagged in bReaderHasSetup get Setup and Add sub-items, each
                        // carrying the type in Tag for SetupMenuClick and SubAddClick.
                        MenuItem menuSubItem = new MenuItem( "Setup", new System.EventHandler( SetupMenuClick ) );
                        menuSubItem.Tag = tst[i];
                        ContextMenu.MenuItems[index].MenuItems.Add( menuSubItem );
                        menuSubItem = new MenuItem( "Add", new System.EventHandler( SubAddClick ) );
                        menuSubItem.Tag = tst[i];
                        ContextMenu.MenuItems[index].MenuItems.Add( menuSubItem );
                    }
                }
            }
            // Pops the menu up at the Add button's location, in the form's coordinates.
            ContextMenu.Show( this, this.buttonAdd.Location );
        }

        /// <summary>
        /// Builds a fresh reader object of the tagged type only to show its Properties dialog. The
        /// object is not added to FormMain.cardReader. Types with no case here do nothing.
        /// </summary>
        private void SetupMenuClick ( object sender, System.EventArgs e )
        {
            CCardReader.SupportedReaders readerType = (CCardReader.SupportedReaders)((MenuItem)sender).Tag;
            switch ( readerType )
            {
                case CCardReader.SupportedReaders.Sankyo3K7:
                    {
                        // The first argument is true when CE_NO_CONTACT is not held, and the
                        // second is true when CE_CONTACTLESS is held.
                        CCardReader rdr = new Sankyo( Permissions.Authorised( "CE_NO_CONTACT" ) == 0, !( Permissions.Authorised( "CE_CONTACTLESS" ) == 0 ) );
                        rdr.Properties();
                        break;
                    }
                case CCardReader.SupportedReaders.Sankyo3R1:
                    {
                        CCardReader rdr = new Sankyo3R1();
                        rdr.Properties();
                        break;
                    }
                case CCardReader.SupportedReaders.P88:
                    {
                        CCardReader rdr = new CP88();
                        rdr.Properties();
                        break;
                    }
                case CCardReader.SupportedReaders.OTI6:
                    {
                        CCardReader rdr = new OTI(true);
                        rdr.Properties();
                        break;
                    }
                case CCardReader.SupportedReaders.MP65:
                    {
                        CCardReader rdr = new MP65();
                        rdr.Properties();
                        break;
                    }
                case CCardReader.SupportedReaders.ViVOtech:
                    {
                        CCardReader rdr = new CVivoTech();
                        rdr.Properties();
                        break;
                    }
            }
        }

        /// <summary>
        /// Recovers the reader type from the clicked item's text. The name table is indexed by type
        /// value, so the matching position is the type value.
        /// </summary>
        private void MenuClick ( object sender, System.EventArgs e )
        {
            for ( int i = 0; i < CCardReader.strReaderName.Length; i++ )
            {
                if ( ((MenuItem)sender).Text == CCardReader.strReaderName[i] )
                {
                   
                    
                    // If OpenCardReader returns null, nothing is added, but the refresh below
                    // still runs and the form is marked altered.
                    CCardReader rdr = FormMain.OpenCardReader((CCardReader.SupportedReaders)i, "Reader Setup Add");
                    if (rdr == null)
                    {
                        break;
                    }
                    FormMain.cardReader.Add(rdr);
                    break;
                }
            }
            // Outside first-time setup the list is refreshed without closing the setup window.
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

        /// <summary>
        /// Opens a reader of the type carried in the sub-item's Tag and appends it when the open
        /// succeeds. It always does a full refresh and marks the form altered.
        /// </summary>
        private void SubAddClick ( object sender, System.EventArgs e )
        {
            CCardReader rdr = FormMain.OpenCardReader( (CCardReader.SupportedReaders)((MenuItem)sender).Tag, "Reader Setup Add");
            if ( rdr != null )
            {
                FormMain.cardReader.Add( rdr );
            }
            UpdateConnectedList();
            altered = true;
        }

        /// <summary>
        /// Persists the list and slot choices, rebuilds FormMain.readerSets, makes set 0 current
        /// and closes the form.
        /// </summary>
        private void buttonSave_Click ( object sender, System.EventArgs e )
        {
            // In first-time mode, saving is blocked only when both the contact 1 and contactless 1
            // boxes contain the text Dummy.
            if (first_time && textBoxPrimary.Text.Contains("Dummy") && textBoxAlternate.Text.Contains("Dummy"))
            {
                MessageBox.Show("Please add and select a card reader");
                return;
            }
            dongleOK = false;
            CCardReader rdr;
            int index;

            // File.CreateText overwrites any existing readercollection.xml in the application
            // path.
            StreamWriter swr = File.CreateText( FormMain.m_sAppPath + "\\readercollection.xml" );
            swr.WriteLine( "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CardReaders>" );

            for ( int i = 0; i < FormMain.cardReader.Count; i++ )
            {
                rdr = (CCardReader)FormMain.cardReader[i];
                // Reader indices in the file are 1-based, while Selected and the slot array use
                // 0-based list positions.
                index = (int)i + 1;

                // Create selector flag for readers - Primary, Alt
                int selector = 0;  
                // One bit per slot, so a reader in several slots gets their sum. For example, list
                // index 2 held in slots 0 and 1 is written as index 3 with Selected 3.
                if (i == FormMain.selectedReaders[0]) selector |= 1;  //Primary Contact
                if (i == FormMain.selectedReaders[1]) selector |= 2;  //Alt Contactless
                if (i == FormMain.selectedReaders[2]) selector |= 4;  //Contact 2
                if (i == FormMain.selectedReaders[3]) selector |= 8;  //Contactless 2

                swr.Write("<Reader index=\"" + index.ToString() + "\" Selected=\"" + (selector).ToString() + "\">");

                // The element body is the reader's type as an integer, not its name.
                index = (int)rdr.rdrType;
                swr.Write( index.ToString() );
                swr.WriteLine( "</Reader>" );
                if ( rdr.Dongled() )
                {
                    dongleOK = true;
                }
            }
            swr.WriteLine( "  <Update>3</Update>\n</CardReaders>" );
            swr.Close();

            // With an empty list, the file is still written but the reader sets and the current
            // reader are left as they were.
            if ( FormMain.cardReader.Count > 0 )
            {

                CCardReader[] crdr = new CCardReader[4];
                

                for (int k = 0; k < 4; k++)
                {
                    // An empty or out-of-range slot becomes null in the set.
                    crdr[k] = ((FormMain.selectedReaders[k] >= 0) && (FormMain.selectedReaders[k] < FormMain.cardReader.Count)) ? ((CCardReader)FormMain.cardReader[FormMain.selectedReaders[k]]) : null; 
                }


                // Set 0 pairs Contact Reader 1 with Contact Reader 2. Set 1 pairs Contactless
                // Reader 1 with Contactless Reader 2.
                FormMain.readerSets[0] = new CardReaderSet(crdr[0], crdr[2],3);
                FormMain.readerSets[1] = new CardReaderSet(crdr[1], crdr[3],3);


                // The contact set becomes the current reader after every save that has at least
                // one reader.
                FormMain.currentReader = FormMain.readerSets[0];
                FormMain.currentReader.SetCurrent(true);
            }
            // Cleared before closing, so no unsaved-changes prompt follows.
            altered = false;
            if (rdrn2 != null)
            {
                rdrn2.Close();
                rdrn2 = null;
            }
            Close();
        }

        /// <summary>
        /// Deletes the selected reader type from FormMain.cardReader and renumbers the slots.
        /// Readers in the current reader set cannot be deleted.
        /// </summary>
        private void buttonRemove_Click ( object sender, System.EventArgs e )
        {
            int index = FindReader( (string)listBoxConnected.SelectedItem );
            if ( index >= 0 )
            {
                CCardReader rdr = (CCardReader)FormMain.cardReader[index];
                if ( FormMain.currentReader != null )
                {
                    if ( FormMain.currentReader.IsIncluded( rdr ) )
                    {
                        MessageBox.Show( "You may not remove the currently active card reader", "Remove Reader", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                        return;
                    }
                }
                // store readers barring rdr
                CCardReader r1 = FormMain.selectedReaders[0] == -1 ? null : (CCardReader)(FormMain.cardReader[FormMain.selectedReaders[0]]);
                // The slots are turned into reader objects before removal, because removing an
                // entry shifts every later index down by one.
                CCardReader r2 = FormMain.selectedReaders[1] == -1 ? null : (CCardReader)(FormMain.cardReader[FormMain.selectedReaders[1]]);
                CCardReader r3 = FormMain.selectedReaders[2] == -1 ? null : (CCardReader)(FormMain.cardReader[FormMain.selectedReaders[2]]);
                CCardReader r4 = FormMain.selectedReaders[3] == -1 ? null : (CCardReader)(FormMain.cardReader[FormMain.selectedReaders[3]]);
                // ArrayList.Remove drops only the first matching reference.
                FormMain.cardReader.Remove( rdr );
                // Defaults after removal: slots 0 and 1 fall back to 0, and slots 2 and 3 become
                // empty. A slot that held the removed reader keeps its default.
                FormMain.selectedReaders[0] = FormMain.selectedReaders[1] = 0;
                FormMain.selectedReaders[2] = FormMain.selectedReaders[3] = -1;
                // restore primary and alternate readers
                for ( int i = 0; i < FormMain.cardReader.Count; i++ )
                {
                    // Maps each remembered reader to its new position. For example, with list [A,
                    // B, C], slot 0 on C and B removed, slot 0 becomes 1.
                    if ((CCardReader)FormMain.cardReader[i] == r1 )
                    {
                        FormMain.selectedReaders[0] = i;
                    }
                    if ((CCardReader)FormMain.cardReader[i] == r2 )
                    {
                        FormMain.selectedReaders[1] = i;
                    }
                    if ((CCardReader)FormMain.cardReader[i] == r3)
                    {
                        FormMain.selectedReaders[2] = i;
                    }
                    if ((CCardReader)FormMain.cardReader[i] == r4)
                    {
                        FormMain.selectedReaders[3] = i;
                    }

                }
                UpdateConnectedList();
                // When the removed reader was dongled and FormMain has an open dongled reader,
                // that reader is closed and cleared.
                if ( rdr.Dongled() && FormMain.dongledReader != null )
                {
                    FormMain.dongledReader.Close();
                    FormMain.dongledReader = null;
                }
                altered = true;
                
            }
        }

        /// <summary>
        /// After a Yes, empties both second slots, saves, closes an owning FormReaderSetupDefault,
        /// and shows a new FormReaderSetupDefault modally before this form closes. A No leaves
        /// everything unchanged.
        /// </summary>
        private void bBackToOneReader_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Secondary readers will be cleared if you wish to go back to the basic reader setup. Save changes now ?", "Reader Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                FormMain.selectedReaders[2] = -1;
                FormMain.selectedReaders[3] = -1;
                UpdateConnectedList();
                // Save also calls Close on this form, but the steps below still run in this
                // handler.
                buttonSave_Click(sender, e);
                //close the owning window
                if (Owner != null)
                {
                    // The cast assumes the owner is a FormReaderSetupDefault.
                    FormReaderSetupDefault o = (FormReaderSetupDefault)Owner;
                    o.Close();
                }
                Hide();
                //launch an instance of FormReaderSetupDefault;
                FormReaderSetupDefault f = new FormReaderSetupDefault();
                // This form owns the new window and stays hidden while that window is shown
                // modally.
                f.Owner = this;
                f.ShowDialog();
                
                this.Close();
            }
        }

        /// <summary>
        /// Empties slot 2 (Contact Reader 2), redraws, and disables its own remove button until
        /// slot 2 is assigned again.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            FormMain.selectedReaders[2] = -1;
            UpdateConnectedList();
            bRemoveAlternate.Enabled = false;
            altered = true;
        }

        /// <summary>
        /// Empties slot 3 (Contactless Reader 2), redraws, and disables its own remove button until
        /// slot 3 is assigned again.
        /// </summary>
        private void bBackToOneReader2_Click(object sender, EventArgs e)
        {
            FormMain.selectedReaders[3] = -1;
            UpdateConnectedList();
            bRemoveAlternate2.Enabled = false;
            altered = true;
        }

        /// <summary>
        /// Disposes the components container only when disposing and the container exists, then
        /// lets the base form dispose its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates the controls, their layout and their event wiring. Most captions set here are
        /// replaced by AssignText, and labelNoCL gets no text here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReaderSetup));
            this.listBoxConnected = new System.Windows.Forms.ListBox();
            this.labelConnected = new System.Windows.Forms.Label();
            this.buttonAlternate = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.textBoxPrimary = new System.Windows.Forms.TextBox();
            this.labelPrimary = new System.Windows.Forms.Label();
            this.buttonPrimaryConfig = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonAltConfig = new System.Windows.Forms.Button();
            this.labelAlternate = new System.Windows.Forms.Label();
            this.textBoxAlternate = new System.Windows.Forms.TextBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.labelNoCL = new System.Windows.Forms.Label();
            this.buttonPrimaryConfig2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxPrimary2 = new System.Windows.Forms.TextBox();
            this.buttonAltConfig2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxAlternate2 = new System.Windows.Forms.TextBox();
            this.buttonAlternate2 = new System.Windows.Forms.Button();
            this.bBackToOneReader = new System.Windows.Forms.Button();
            this.buttonPrimary2 = new System.Windows.Forms.Button();
            this.buttonPrimary = new System.Windows.Forms.Button();
            this.bRemoveAlternate2 = new System.Windows.Forms.Button();
            this.bRemoveAlternate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listBoxConnected
            // 
            this.listBoxConnected.FormattingEnabled = true;
            this.listBoxConnected.Location = new System.Drawing.Point(12, 29);
            this.listBoxConnected.Name = "listBoxConnected";
            this.listBoxConnected.Size = new System.Drawing.Size(215, 355);
            this.listBoxConnected.TabIndex = 0;
            this.listBoxConnected.SelectedIndexChanged += new System.EventHandler(this.listBoxConnected_SelectedIndexChanged);
            // 
            // labelConnected
            // 
            this.labelConnected.AutoSize = true;
            this.labelConnected.Location = new System.Drawing.Point(9, 13);
            this.labelConnected.Name = "labelConnected";
            this.labelConnected.Size = new System.Drawing.Size(108, 13);
            this.labelConnected.TabIndex = 1;
            this.labelConnected.Text = "Connected Reader(s)";
            // 
            // buttonAlternate
            // 
            this.buttonAlternate.Enabled = false;
            this.buttonAlternate.Location = new System.Drawing.Point(233, 148);
            this.buttonAlternate.Name = "buttonAlternate";
            this.buttonAlternate.Size = new System.Drawing.Size(81, 25);
            this.buttonAlternate.TabIndex = 7;
            this.buttonAlternate.Text = "Assign >>";
            this.buttonAlternate.UseVisualStyleBackColor = true;
            this.buttonAlternate.Click += new System.EventHandler(this.buttonAlternate_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(594, 394);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(76, 23);
            this.buttonClose.TabIndex = 8;
            this.buttonClose.Text = "Cancel";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(9, 394);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(70, 23);
            this.buttonHelp.TabIndex = 9;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // textBoxPrimary
            // 
            this.textBoxPrimary.Location = new System.Drawing.Point(327, 29);
            this.textBoxPrimary.Multiline = true;
            this.textBoxPrimary.Name = "textBoxPrimary";
            this.textBoxPrimary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxPrimary.Size = new System.Drawing.Size(262, 56);
            this.textBoxPrimary.TabIndex = 10;
            // 
            // labelPrimary
            // 
            this.labelPrimary.AutoSize = true;
            this.labelPrimary.Location = new System.Drawing.Point(324, 13);
            this.labelPrimary.Name = "labelPrimary";
            this.labelPrimary.Size = new System.Drawing.Size(91, 13);
            this.labelPrimary.TabIndex = 11;
            this.labelPrimary.Text = "Contact Reader 1";
            // 
            // buttonPrimaryConfig
            // 
            this.buttonPrimaryConfig.Location = new System.Drawing.Point(595, 29);
            this.buttonPrimaryConfig.Name = "buttonPrimaryConfig";
            this.buttonPrimaryConfig.Size = new System.Drawing.Size(75, 23);
            this.buttonPrimaryConfig.TabIndex = 12;
            this.buttonPrimaryConfig.Text = "Properties";
            this.buttonPrimaryConfig.UseVisualStyleBackColor = true;
            this.buttonPrimaryConfig.Click += new System.EventHandler(this.buttonPrimaryConfig_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(85, 394);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(70, 23);
            this.buttonAdd.TabIndex = 13;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // buttonAltConfig
            // 
            this.buttonAltConfig.Location = new System.Drawing.Point(595, 150);
            this.buttonAltConfig.Name = "buttonAltConfig";
            this.buttonAltConfig.Size = new System.Drawing.Size(75, 23);
            this.buttonAltConfig.TabIndex = 16;
            this.buttonAltConfig.Text = "Properties";
            this.buttonAltConfig.UseVisualStyleBackColor = true;
            this.buttonAltConfig.Click += new System.EventHandler(this.buttonAltConfig_Click);
            // 
            // labelAlternate
            // 
            this.labelAlternate.AutoSize = true;
            this.labelAlternate.Location = new System.Drawing.Point(324, 132);
            this.labelAlternate.Name = "labelAlternate";
            this.labelAlternate.Size = new System.Drawing.Size(109, 13);
            this.labelAlternate.TabIndex = 15;
            this.labelAlternate.Text = "Contactless Reader 1";
            // 
            // textBoxAlternate
            // 
            this.textBoxAlternate.Location = new System.Drawing.Point(327, 150);
            this.textBoxAlternate.Multiline = true;
            this.textBoxAlternate.Name = "textBoxAlternate";
            this.textBoxAlternate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxAlternate.Size = new System.Drawing.Size(262, 56);
            this.textBoxAlternate.TabIndex = 14;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(518, 394);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(70, 23);
            this.buttonSave.TabIndex = 17;
            this.buttonSave.Text = "OK";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(161, 394);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(70, 23);
            this.buttonRemove.TabIndex = 18;
            this.buttonRemove.Text = "Delete";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // labelNoCL
            // 
            this.labelNoCL.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNoCL.Location = new System.Drawing.Point(250, 92);
            this.labelNoCL.Name = "labelNoCL";
            this.labelNoCL.Size = new System.Drawing.Size(292, 40);
            this.labelNoCL.TabIndex = 19;
            this.labelNoCL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonPrimaryConfig2
            // 
            this.buttonPrimaryConfig2.Location = new System.Drawing.Point(594, 241);
            this.buttonPrimaryConfig2.Name = "buttonPrimaryConfig2";
            this.buttonPrimaryConfig2.Size = new System.Drawing.Size(76, 23);
            this.buttonPrimaryConfig2.TabIndex = 23;
            this.buttonPrimaryConfig2.Text = "Properties";
            this.buttonPrimaryConfig2.UseVisualStyleBackColor = true;
            this.buttonPrimaryConfig2.Click += new System.EventHandler(this.buttonPrimaryConfig2_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(324, 227);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 22;
            this.label1.Text = "Contact Reader 2";
            // 
            // textBoxPrimary2
            // 
            this.textBoxPrimary2.Location = new System.Drawing.Point(327, 243);
            this.textBoxPrimary2.Multiline = true;
            this.textBoxPrimary2.Name = "textBoxPrimary2";
            this.textBoxPrimary2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxPrimary2.Size = new System.Drawing.Size(261, 56);
            this.textBoxPrimary2.TabIndex = 21;
            // 
            // buttonAltConfig2
            // 
            this.buttonAltConfig2.Location = new System.Drawing.Point(594, 332);
            this.buttonAltConfig2.Name = "buttonAltConfig2";
            this.buttonAltConfig2.Size = new System.Drawing.Size(76, 23);
            this.buttonAltConfig2.TabIndex = 26;
            this.buttonAltConfig2.Text = "Properties";
            this.buttonAltConfig2.UseVisualStyleBackColor = true;
            this.buttonAltConfig2.Click += new System.EventHandler(this.buttonAltConfig2_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(324, 316);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Contactless Reader 2";
            // 
            // textBoxAlternate2
            // 
            this.textBoxAlternate2.Location = new System.Drawing.Point(327, 332);
            this.textBoxAlternate2.Multiline = true;
            this.textBoxAlternate2.Name = "textBoxAlternate2";
            this.textBoxAlternate2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxAlternate2.Size = new System.Drawing.Size(262, 56);
            this.textBoxAlternate2.TabIndex = 24;
            // 
            // buttonAlternate2
            // 
            this.buttonAlternate2.Enabled = false;
            this.buttonAlternate2.Location = new System.Drawing.Point(233, 330);
            this.buttonAlternate2.Name = "buttonAlternate2";
            this.buttonAlternate2.Size = new System.Drawing.Size(81, 25);
            this.buttonAlternate2.TabIndex = 28;
            this.buttonAlternate2.Text = "Assign >>";
            this.buttonAlternate2.UseVisualStyleBackColor = true;
            this.buttonAlternate2.Click += new System.EventHandler(this.buttonAlternate2_Click);
            // 
            // bBackToOneReader
            // 
            this.bBackToOneReader.Location = new System.Drawing.Point(327, 394);
            this.bBackToOneReader.Name = "bBackToOneReader";
            this.bBackToOneReader.Size = new System.Drawing.Size(81, 23);
            this.bBackToOneReader.TabIndex = 29;
            this.bBackToOneReader.Text = "Basic Setup";
            this.bBackToOneReader.UseVisualStyleBackColor = true;
            this.bBackToOneReader.Click += new System.EventHandler(this.bBackToOneReader_Click);
            // 
            // buttonPrimary2
            // 
            this.buttonPrimary2.Location = new System.Drawing.Point(233, 243);
            this.buttonPrimary2.Name = "buttonPrimary2";
            this.buttonPrimary2.Size = new System.Drawing.Size(81, 23);
            this.buttonPrimary2.TabIndex = 27;
            this.buttonPrimary2.Text = "Assign >>";
            this.buttonPrimary2.UseVisualStyleBackColor = true;
            this.buttonPrimary2.Click += new System.EventHandler(this.buttonPrimary2_Click);
            // 
            // buttonPrimary
            // 
            this.buttonPrimary.Location = new System.Drawing.Point(233, 29);
            this.buttonPrimary.Name = "buttonPrimary";
            this.buttonPrimary.Size = new System.Drawing.Size(81, 23);
            this.buttonPrimary.TabIndex = 6;
            this.buttonPrimary.Text = "Assign >>";
            this.buttonPrimary.UseVisualStyleBackColor = true;
            this.buttonPrimary.Click += new System.EventHandler(this.buttonPrimary_Click);
            // 
            // bRemoveAlternate2
            // 
            this.bRemoveAlternate2.Location = new System.Drawing.Point(233, 361);
            this.bRemoveAlternate2.Name = "bRemoveAlternate2";
            this.bRemoveAlternate2.Size = new System.Drawing.Size(81, 23);
            this.bRemoveAlternate2.TabIndex = 29;
            this.bRemoveAlternate2.Text = "<< Remove";
            this.bRemoveAlternate2.UseVisualStyleBackColor = true;
            this.bRemoveAlternate2.Click += new System.EventHandler(this.bBackToOneReader2_Click);
            // 
            // bRemoveAlternate
            // 
            this.bRemoveAlternate.Location = new System.Drawing.Point(233, 272);
            this.bRemoveAlternate.Name = "bRemoveAlternate";
            this.bRemoveAlternate.Size = new System.Drawing.Size(81, 23);
            this.bRemoveAlternate.TabIndex = 29;
            this.bRemoveAlternate.Text = "<< Remove";
            this.bRemoveAlternate.UseVisualStyleBackColor = true;
            this.bRemoveAlternate.Click += new System.EventHandler(this.button1_Click);
            // 
            // FormReaderSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(682, 429);
            this.Controls.Add(this.buttonAlternate2);
            this.Controls.Add(this.buttonPrimary2);
            this.Controls.Add(this.buttonAlternate);
            this.Controls.Add(this.buttonPrimary);
            this.Controls.Add(this.bRemoveAlternate2);
            this.Controls.Add(this.bRemoveAlternate);
            this.Controls.Add(this.bBackToOneReader);
            this.Controls.Add(this.buttonAltConfig2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxAlternate2);
            this.Controls.Add(this.buttonPrimaryConfig2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxPrimary2);
            this.Controls.Add(this.labelNoCL);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonAltConfig);
            this.Controls.Add(this.labelAlternate);
            this.Controls.Add(this.textBoxAlternate);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonPrimaryConfig);
            this.Controls.Add(this.labelPrimary);
            this.Controls.Add(this.textBoxPrimary);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelConnected);
            this.Controls.Add(this.listBoxConnected);
            this.Name = "FormReaderSetup";
            this.Text = "Card Reader Setup";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
