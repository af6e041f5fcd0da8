/*
 * Lets the user pick one card reader type, open it, and save the result as the reader collection.
 * buttonAdd_Click builds a context menu of the reader types still on offer. MenuClick and
 * SubAddClick empty the shared FormMain.cardReader list, open the chosen type through
 * FormMain.OpenCardReader2 and refresh the list box. SetupMenuClick opens a type's own properties
 * without adding it. buttonSave_Click writes FormMain.cardReader to readercollection.xml, marking
 * the entries at FormMain.selectedReaders, and closes the form. dongleOK is set whenever a reader
 * checked here reports Dongled().
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace CPTester
{
    public partial class FormReaderSetup2 : Form
    {
        /// <summary>
        /// This class only ever sets it to true, in UpdateConnectedList and buttonSave_Click, when
        /// a reader reports Dongled().
        /// </summary>
        public bool dongleOK;

        public FormReaderSetup2()
        {
            InitializeComponent();
        }
        private void FormReaderSetup2_Load(object sender, EventArgs e)
        {
            // res starts true on load, and buttonSave_Click sets it true again before writing the
            // file.
            res = true;
        }

        public bool res { get; set; }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // Slot i holds enum value i, so a slot's index equals its reader type's integer value.
            // The lines below depend on that when they blank entries by casting a type to int.
            // Dummy marks a slot that gets no menu item.
            CCardReader.SupportedReaders[] readers = new CCardReader.SupportedReaders[20];

            for (int i=0;i<readers.Length;i++)
            {
                readers[i] = (CCardReader.SupportedReaders)i;
            }
            // When the "CE_CARD_SIM" check returns 0, the ICT240 and Sankyo3K7_NoCTLS entries are
            // hidden.
            if (Permissions.Authorised("CE_CARD_SIM") == 0)
            {
                readers[(int)CCardReader.SupportedReaders.ICT240] = CCardReader.SupportedReaders.Dummy;
                readers[(int)CCardReader.SupportedReaders.Sankyo3K7_NoCTLS] = CCardReader.SupportedReaders.Dummy;	
            }
            // Both VFI520 variants are hidden unconditionally.
            readers[(int)CCardReader.SupportedReaders.VFI520] = CCardReader.SupportedReaders.Dummy;
            readers[(int)CCardReader.SupportedReaders.VFI520_NoCTLS] = CCardReader.SupportedReaders.Dummy;
            if (Permissions.Authorised("CE_NO_CONTACT") != 0)
            {
                readers[(int)CCardReader.SupportedReaders.MP65] = CCardReader.SupportedReaders.Dummy;
            }

            // Hides every type already present in the shared reader list, so an open type is not
            // offered again.
            foreach (CCardReader rdr in FormMain.cardReader)
            {
                for (int i = 0; i < readers.Length; i++)
                {
                    if (rdr.rdrType == readers[i])
                    {
                        readers[i] = CCardReader.SupportedReaders.Dummy;
                    }
                }
            }
            ContextMenu = new ContextMenu();
            for (int i = 0; i < readers.Length; i++)
            {
                if (readers[i] != CCardReader.SupportedReaders.Dummy)
                {
                    // The item text is the reader name, and MenuClick maps the click back to a
                    // type by matching that text.
                    int index = ContextMenu.MenuItems.Add(new MenuItem(CCardReader.strReaderName[(int)readers[i]], MenuClick));

                    // Types flagged in bReaderHasSetup get a submenu with Setup and Add instead.
                    // The Tag on each subitem carries the type, so the handlers need no name
                    // lookup.
                    if (CCardReader.bReaderHasSetup[(int)readers[i]])
                    {
                        MenuItem item;
                        item = new MenuItem("Setup", SetupMenuClick);
                        item.Tag = readers[i];
                        ContextMenu.MenuItems[index].MenuItems.Add(item);
                        item = new MenuItem("Add", SubAddClick);
                        item.Tag = readers[i];
                        ContextMenu.MenuItems[index].MenuItems.Add(item);
                    }
                }
            }
            // The location is in this form's client coordinates, so the menu opens at the button's
            // top-left corner.
            ContextMenu.Show(this, buttonAdd.Location);
        }

        private void SetupMenuClick(Object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            CCardReader.SupportedReaders rtype = (CCardReader.SupportedReaders)item.Tag;

            // Each case builds a fresh reader object only to show its Properties. It is never
            // added to FormMain.cardReader. The PCSC types and any type not listed do nothing.
            switch (rtype)
            {
                case CCardReader.SupportedReaders.P88:
                    {
                        CP88 cpc = new CP88();
                        cpc.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.ViVOtech:
                    {
                        CVivoTech cp = new CVivoTech();
                        cp.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.OTI6:
                    {
                        OTI oti = new OTI(true);
                        oti.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.MP65:
                    {
                        MP65 mp = new MP65();
                        mp.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.Sankyo3K7:
                    {
                        // Contact defaults on and contactless off. Each is flipped when its
                        // permission check returns nonzero.
                        bool Contactless = false;
                        bool Contact = true;
                        if (Permissions.Authorised("CE_NO_CONTACT") != 0)
                            Contact = false;
                        if (Permissions.Authorised("CE_CONTACTLESS") != 0)
                            Contactless = true;

                        Sankyo sank = new Sankyo(Contact, Contactless);
                        sank.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.Sankyo3R1:
                    {
                        Sankyo3R1 s3r1 = new Sankyo3R1();
                        s3r1.Properties();
                    }
                    break;
                case CCardReader.SupportedReaders.PCSC_contact:
                case CCardReader.SupportedReaders.PCSC_contactless:
                    break;
            }
        }

        private void MenuClick(Object sender, EventArgs e)
        {
            // Clearing first means the list holds at most one reader afterwards. If
            // OpenCardReader2 returns null, the list stays empty.
            FormMain.cardReader.Clear();


            // The first strReaderName entry equal to the item text gives the enum value. For
            // example, a match at index 5 opens type 5.
            for (int i = 0; i < CCardReader.strReaderName.Length; i++)
            {
                if (((MenuItem)sender).Text == CCardReader.strReaderName[i])
                {
                    CCardReader rdr = FormMain.OpenCardReader2((CCardReader.SupportedReaders)i, "Reader Setup Add");
                    if (rdr == null)
                        break;
                    FormMain.cardReader.Add(rdr);
                    break;
                }
            }
            UpdateConnectedList();
        }

        private void SubAddClick(Object sender, EventArgs e)
        {
            // Works like MenuClick, but takes the type from the item's Tag rather than matching
            // its text.
            FormMain.cardReader.Clear();

            CCardReader rdr = FormMain.OpenCardReader2((CCardReader.SupportedReaders)((MenuItem)sender).Tag, "Reader Setup Add");
            if (rdr != null)
                FormMain.cardReader.Add(rdr);

            UpdateConnectedList();
        }

        private void UpdateConnectedList()
        {
            CCardReader rdr1=null,rdr2=null;
            listBoxConnected.Items.Clear();
            if (FormMain.cardReader.Count > 0)
            {
                // selectedReaders[0] is used without a range check, so it must be a valid index
                // whenever the list is non-empty. The second slot is checked, so an out-of-range
                // value such as -1 skips it.
                rdr1 = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]];
                if (rdr1.Dongled())
                    dongleOK = true;
            }
            if ((FormMain.cardReader.Count > 0) && (FormMain.selectedReaders[1] >= 0) && (FormMain.selectedReaders[1] < FormMain.cardReader.Count))
            {
                rdr2 = (CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]];
                if (rdr2.Dongled())
                    dongleOK = true;
            }

            for (int i = 0; i < FormMain.cardReader.Count; i++)
            {
                String strReader;
                CCardReader rdr = (CCardReader)FormMain.cardReader[i];

                strReader = GetReaderName(rdr);
                // Readers with an empty name are left out, so the list box can show fewer entries
                // than FormMain.cardReader holds.
                if (strReader.Length > 0)
                    listBoxConnected.Items.Add(strReader);
            }
        }


        private String GetReaderName(CCardReader rdr)
        {
            return (CCardReader.strReaderName[(int)rdr.rdrType]);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            int rdrCount = listBoxConnected.Items.Count;
            CCardReader rdr;
            
            // An empty list box keeps the form open and writes nothing.
            if (rdrCount==0)
                return;
            rdr = (CCardReader)FormMain.cardReader[0];
            // Only the reader at index 0 is checked for a dongle. Answering No keeps the form open
            // without saving.
            if (!rdr.Dongled())
            {
                DialogResult dres = MessageBox.Show("The reader is not dongled, do you want to continue?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dres == DialogResult.No)
                    return;
            }

            res = true;
            // CreateText overwrites any existing readercollection.xml in the application folder.
            var writer = System.IO.File.CreateText(FormMain.m_sAppPath + "\\readercollection.xml");
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CardReaders>");
            for (int i = 0; i < FormMain.cardReader.Count; i++)
            {
                rdr = (CCardReader)FormMain.cardReader[i];
                int index = i + 1;
                // Selected is a bit sum: 1 for the first selected slot and 2 for the second. A
                // reader at index 0 with both selectedReaders set to 0 is written as index="1"
                // Selected="3".
                int sectionNo = 0;
                if (i == FormMain.selectedReaders[0])
                    sectionNo += 1;
                if (i == FormMain.selectedReaders[1])
                    sectionNo += 2;
                writer.Write("<Reader index=\"" + index.ToString() + "\" Selected=\"" + sectionNo.ToString() + "\">");
                // The element body is the reader type's integer value, not its name.
                writer.Write((int)rdr.rdrType);
                writer.WriteLine("</Reader>");
                if (rdr.Dongled())
                    dongleOK = true;
            }
            writer.WriteLine("  <Update>2</Update>\n</CardReaders>");
            writer.Close();
            Close();
        }

    }
}
