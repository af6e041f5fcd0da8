/*
 * Runs a modal dialog that asks the user to choose a standard profile and then a chain of card
 * attributes: Brand, Domestic, Profile, PIN_Encrypted, CAM, platform (Techno) and MAS4C. Each
 * choice filters the options of the next combo. For a real standard profile the options come from
 * rows of an XML matrix file, narrowed stage by stage into the activeNodes arrays. For index 0
 * ("Not Supported") they come from ODBC queries on a Criterias table, built from the
 * query/queryValues slots. Each selection handler clears every combo below it and refills the next
 * one, so choices must be made top down. OK is enabled only once MAS4C is settled and both CVC1
 * offsets are non-negative; buttonOK_Click then writes everything back into the shared PVT_Utility
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.IO;

namespace CPTester
{
    /// <summary>
    /// Dialog form; the caller reads DialogResult and the values written into the PVT_Utility
    /// passed to the constructor.
    /// </summary>
    public class PVT_UserSelect : Form
    {
        /// <summary>
        /// Shared utility object. It supplies the standard profile lists, the ICS criteria and the
        /// connection string, and receives the user's final selections on OK.
        /// </summary>
        private PVT_Utility Pa;
        /// <summary>
        /// Set to 0 in the constructor; nothing else in this form changes it.
        /// </summary>
        public int iErrCode;

        // Selected values chosen by the user

        private string selStdProfile;
        private string selBrand;
        private string selDomestic;
        private string selProfile;
        private string selPIN_Encrypted;
        private string selCAM;
        private string selTechno;
        private string selMAS4C;

        /// <summary>
        /// Index into Pa.stdProfileSpecs and Pa.stdProfileReferences; it chooses which list of
        /// standard profiles is shown.
        /// </summary>
        private int spSpecRef;  // Which SP Specification is being displayed
        /// <summary>
        /// Parallel to the items of comboBoxStandardProfile: entry i is the part before '|' of
        /// reference i, and the combo shows the part after it.
        /// </summary>
        private string[] stdProfileTags;    // Just the codes from Pa.stdProfileReferences eg "NETS.2*.10001652"
        private bool selectionsComplete;    // STDP etc are all valid
        /// <summary>
        /// Parallel to comboBoxStandardProfile items; a true entry is drawn grey by the DrawItem
        /// handler and cannot stay selected, because the selection handler snaps it back to index
        /// 0.
        /// </summary>
        private bool[] stdProfilesDisabled; // Greyed
        
        // Allowed values (XmlNodeLists must be converted to arrays of nodes to be dynamic!)

        private XmlNode[] activeNodes;
        /// <summary>
        /// Each array holds the matrix rows the combo of that name was filled from. For example,
        /// activeNodesDomestic holds the rows whose Brand equals selBrand. An empty array sends the
        /// next handler to the database branch instead.
        /// </summary>
        private XmlNode[] activeNodesBrand;
        private XmlNode[] activeNodesDomestic;
        private XmlNode[] activeNodesProfile;
        private XmlNode[] activeNodesPIN_Encrypted;
        private XmlNode[] activeNodesCAM;
        private XmlNode[] activeNodesTechno;
        private XmlNode[] activeNodesMAS4C;

        private IContainer components;
        private ComboBox comboBox_Brand;
        private ComboBox comboBox_Domestic;
        private ComboBox comboBox_Profile;
        private ComboBox comboBox_PIN_Encrypted;
        private ComboBox comboBox_CAM;
        private ComboBox comboBox_Techno;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonHelp;
        private ComboBox comboBoxStandardProfile;
        private Label label7;
        private Label label8;
        private ComboBox comboBox_MAS4C;
        private ToolTip toolTip1;
        private Label labelApplication;
        private NumericUpDown textBoxCVCOffset_1;
        private NumericUpDown textBoxCVCOffset_2;
        private Label label9;
        private Label label10;
        private ComboBox comboBoxSPspec;
        private Label label11;
        
        // For non-MasterCard AIDs and applications (or "Not Supported"), offer any combination
        // Basically some duplication to avoid lots of hassle
        private string[] allBrands = {"MasterCard",
			"Debit MasterCard", 
			"MasterCard Electronic",
			"U.S. Maestro AID", 
			"Maestro",
			"Cirrus", 
			"Cirrus Contactless", 
			"Cirrus Contactless NoMagstripe", 
			"MasterCard Contactless MagStripeOnly", 
			"MasterCard Contactless", 
			"MasterCard Contactless NoMagStripe", 
			"U.S. Maestro AID Contactless", 
			"Maestro Contactless",
			"Pre-Authorized", 
			"MAS4C",
			"Mobile Management MasterCard",
			"Mobile Management Maestro",
			"Mobile Management Cirrus",
			"Mobile Remote Payment MasterCard",
			"Mobile Remote Payment Maestro",
			"Mobile Remote Payment Cirrus",
			"Mobile Authentication MasterCard",
			"Mobile Authentication Maestro",
			"Mobile Authentication Cirrus"};

        /// <summary>
        /// InitializeComponent must run first: InitComboBoxes uses the controls, and the event
        /// handlers it wires fire while the combos are being filled.
        /// </summary>
        public PVT_UserSelect( PVT_Utility pa, string appName)
        {
            InitializeComponent();

            Pa = pa;
            iErrCode = 0;
            selectionsComplete = false;

            InitComboBoxes(appName);
        }

        /// <summary>
        /// Resets every combo and selection to its start state. Choosing a spec and filling the
        /// standard profiles raises the standard profile handler, which loads the Brand list for
        /// index 0.
        /// </summary>
        private void InitComboBoxes( string title )
        {
            if (title != null)
                labelApplication.Text = title;

            // Clearing Items sets each SelectedIndex to -1, so the later assignment of index 0
            // counts as a change and raises SelectedIndexChanged.
            comboBoxStandardProfile.Items.Clear();
            comboBox_Brand.Items.Clear();
            comboBox_Domestic.Items.Clear();
            comboBox_Profile.Items.Clear();
            comboBox_PIN_Encrypted.Items.Clear();
            comboBox_CAM.Items.Clear();
            comboBox_Techno.Items.Clear();
            comboBox_MAS4C.Items.Clear();
            comboBoxSPspec.Items.Clear();

            selStdProfile = string.Empty;
            selBrand = string.Empty;
            selDomestic = string.Empty;
            selProfile = string.Empty;
            selPIN_Encrypted = string.Empty;
            selCAM = string.Empty;
            selTechno = string.Empty;

            // With fewer than two specs the spec chooser is hidden and spec 0 is used. Otherwise
            // setting SelectedIndex raises comboBoxSPspec_SelectedIndexChanged, which rebuilds the
            // profile list at once.
            if (Pa.stdProfileSpecs.Length < 2)
            {
                comboBoxSPspec.Visible = false;
                label11.Visible = false;
                spSpecRef = 0;
            }
            else
            {
                comboBoxSPspec.Items.AddRange(Pa.stdProfileSpecs);
                // A negative stored spec index is clamped to 0. For example, Pa.spRef = -1 gives
                // spSpecRef = 0.
                spSpecRef = Pa.spRef < 0 ? 0 : Pa.spRef;
                comboBoxSPspec.SelectedIndex = spSpecRef;
            }

            // Builds the profile list and selects entry 0, which raises the standard profile
            // handler and refills Brand with the current allBrands.
            FillStdProfiles();

            // Is there a file listing all allowed MC and other brand names?
            string s = FormMain.m_sTclPath + "\\CPV_AIDs.txt";
            // When CPV_AIDs.txt exists, its lines replace the built-in brand list. Each line
            // contributes the text before its first '|', or the whole line if there is none:
            // "Maestro|x" gives "Maestro". The following check adds this list to the Brand combo
            // only when the combo holds fewer entries than allBrands.
            if (File.Exists(s))
            {
                string[] l = File.ReadAllLines(s);
                allBrands = new string[l.Length];
                for (int i = 0; i < allBrands.Length; i++)
                {
                    // IndexOf returns -1 when the line has no '|'; using the full length then
                    // keeps the whole line.
                    int j = l[i].IndexOf('|');
                    if (j < 0) j = l[i].Length;
                    allBrands[i] = l[i].Substring(0, j);

                }
            }

            // If the data matched the MCW tests then use the normal list instead

            if (comboBox_Brand.Items.Count < allBrands.Length)
                comboBox_Brand.Items.AddRange(allBrands);

            // The numeric controls throw if the stored offset lies outside their Minimum and
            // Maximum.
            textBoxCVCOffset_1.Value = Pa.cvc1Offset[0];
            textBoxCVCOffset_2.Value = Pa.cvc1Offset[1];
        }

        // Create the strings with the standard profiles and put into the combo

        private void FillStdProfiles()
		{
            // Fills comboBoxStandardProfile from the references of the current spec and marks
            // entries as disabled. For a contactless brand, or when the Tcl variable proxCard is
            // "1", the list is narrowed to the matches of contact profiles already accepted.
            // allowedStdProfiles stays empty otherwise, and then nothing is disabled.
            string allowedStdProfiles = string.Empty;
            // Read from the shared Tcl interpreter; only the exact value "1" counts as a proximity
            // batch.
            string proxBatch = FormMain.tcl.GetVar("proxCard");
	
	        // Which list to display?
	        if ((Pa.saCriterias_Brand.ToUpper().Contains("PAYPASS")) ||
                (Pa.saCriterias_Brand.ToUpper().Contains("CONTACTLESS")) ||
		         (proxBatch == "1"))
	        {
                // Pa.contactStdProfile is filled by buttonOK_Click when a contact, non-"N" profile
                // is accepted.
                if (Pa.contactStdProfile.Count > 0)     // i.e. SP_CONTACT AIDs already found
		        {
                    // Contact profiles already found so disable these in the combo

                    for (int i = 0; i < Pa.contactStdProfile.Count; i++)
                    {
                        // Keeps the text before the first dot, so "Un.2*.10001652" gives "Un". A
                        // string with no dot, or one that starts with a dot, is used whole.
                        int j = ((string)Pa.contactStdProfile[i]).IndexOf('.');  // e.g. "Un.2*.10001652"
                        string s = j > 0 ? ((string)Pa.contactStdProfile[i]).Substring(0, j) : (string)Pa.contactStdProfile[i];
                        string match = "None";
                        // Each found match is appended to one flat string, and the later test uses
                        // substring search on it. Prefixes with no entry in stdProfileMatching add
                        // nothing.
                        if (Pa.stdProfileMatching[spSpecRef].TryGetValue(s, out match))   // Ensure o/p is a string not object
                            allowedStdProfiles += match;
                    }
		        }
	        }

            comboBoxStandardProfile.Items.Clear();

            // Strip out the std profile codes, keep the descriptions for the combo box
            
            stdProfileTags = new string[Pa.stdProfileReferences[spSpecRef].Length];
            // Every reference must have the form "tag|description"; q[1] does not exist if the '|'
            // is missing.
            stdProfilesDisabled = new bool[Pa.stdProfileReferences[spSpecRef].Length];
	        char[] delimiter0 = { '|' };
            char[] delimiter1 = { '.' };
	        for (int i = 0; i < Pa.stdProfileReferences[spSpecRef].Length; i++)
	        {
		        // Tag and description are split at '|'. Only the first dotted segment of the tag
		        // is compared, so a tag "Un.2*" is allowed when "Un" occurs anywhere in
		        // allowedStdProfiles.
		        string[] q = Pa.stdProfileReferences[spSpecRef][i].Split( delimiter0 );
		        stdProfileTags[i] = q[0];
                comboBoxStandardProfile.Items.Add(q[1]);

                // Match the tag with the subset list extracted above
                string[] r = q[0].Split(delimiter1);
                // An empty allowedStdProfiles means no narrowing, so every entry is enabled.
                if (allowedStdProfiles.Length > 0 && !allowedStdProfiles.Contains(r[0])) // To handle "Un" as well as "Un."
                    stdProfilesDisabled[i] = true;
                else
                    stdProfilesDisabled[i] = false;
	        }
            // Entry 0 always stays selectable: it is the reset target of the selection handler and
            // the non-MasterCard fallback.
            stdProfilesDisabled[0] = false;
            comboBoxStandardProfile.SelectedIndex = 0;  // Will be reset if CPS exists
		}

        /// <summary>
        /// Runs a parameterised ODBC query and turns each row into one string of its columns joined
        /// by '|'. Trailing spaces are trimmed and NULLs become empty, so a row ("A  ", NULL, "B")
        /// gives "A||B".
        /// </summary>
        private string[] GetFields(string sql, ArrayList values)
        {
            string[] sa;
            ArrayList resultList = new ArrayList();

            try
            {
                // The using block disposes the connection even when a read throws.
                using (OdbcConnection theConnection = new OdbcConnection(Pa.connectString))
                {
                    OdbcCommand theCommand = new OdbcCommand(sql, theConnection);
                    // Parameters are bound in order; ODBC uses positional '?' markers, so values
                    // must follow the order of the '?' in sql.
                    for (int k = 0; k < values.Count; k++)
                        theCommand.Parameters.AddWithValue("@p" + k, values[k]);
                    theConnection.Open();               // To be closed in the dispose() call

                    OdbcDataReader t = theCommand.ExecuteReader();
                    while (t.Read())
                    {
                        // Column 0 starts the string with no leading separator, and every further
                        // column adds a '|' even when it is NULL, so the column count can be
                        // recovered.
                        string s;                       // Aggregate several columns into one string
                        if (t.IsDBNull(0)) s = ""; else s = t.GetString(0).TrimEnd(' ');
                        for (int i = 1; i < t.FieldCount; i++)
                        {
                            s += "|";
                            if (!t.IsDBNull(i)) s += t.GetString(i).TrimEnd(' ');
                        }
                        resultList.Add(s);
                    }
                    t.Close();
                }
            }
            catch (Exception x)
            {
                // On failure the rows read so far, often none, are returned, so an empty result
                // can also mean an error.
                MessageBox.Show(x.Message + "\r\n" + sql, "SQL error");
                // Caller will have to check the raw array size as an error code
            }
            // ArrayList.ToArray with a type gives a typed array, which the cast turns back into
            // string[].
            sa = (string[])resultList.ToArray(typeof(string));
            return sa;
        }

		// Main control for showing the user info loaded from the ICS of the Smart app (on memory card or profile)
		// Fills in all the combo boxes with sensible defaults, complete with tooltips

        public void SetupComboBoxes( string appName)
        {
            // Without a loaded ICS the dialog is simply reset under the new title.
            if (!Pa.bICSLoaded)
            {
                InitComboBoxes(appName);
                return;
            }
            
            labelApplication.Text = appName;


            // Each assignment raises that combo's handler, which clears and refills the combos
            // below it. The order here therefore matters: each FindString searches the list the
            // previous step just produced. FindString is a case-insensitive prefix search and
            // returns -1 when nothing matches, which leaves the combo unselected.
            comboBoxStandardProfile.SelectedIndex = Pa.GetStdProfileIndex(Pa.saCriterias_StdProfile);

            comboBox_Brand.SelectedIndex = comboBox_Brand.FindString(Pa.saCriterias_Brand);

            comboBox_Domestic.SelectedIndex = comboBox_Domestic.FindString(Pa.saCriterias_Domestic);

            comboBox_Profile.SelectedIndex = comboBox_Profile.FindString(Pa.saCriterias_Profile);

            comboBox_PIN_Encrypted.SelectedIndex = comboBox_PIN_Encrypted.FindString(Pa.saCriterias_PIN_Encrypted);

            comboBox_CAM.SelectedIndex = comboBox_CAM.FindString(Pa.saCriterias_CAM);

            comboBox_Techno.SelectedIndex = comboBox_Techno.FindString(Pa.saCriterias_Techno);

            comboBox_MAS4C.SelectedIndex = comboBox_MAS4C.FindString(Pa.saCriterias_MAS4C);

            textBoxCVCOffset_1.Value = Pa.cvc1Offset[0];
            textBoxCVCOffset_2.Value = Pa.cvc1Offset[1];
        }

        /// <summary>
        /// Preselects the combos from the first ICS child of an application element and sets
        /// tooltips showing the raw ICS values. It returns true only when ISSUER_FORM reads YES in
        /// any case, and false when there is no ICS child. Fields are applied in cascade order, and
        /// the first value that cannot be matched stops the later fields from being applied.
        /// </summary>
        public bool ComboBoxesFromXMLElement(XmlElement element)
        {
            // Return value is whether to produce change to SC and also whether the brand
            // says MasterCard/Maestro/Cirrus or not. In case of CAP file edits,
            // we should let the user try this stuff out and see what happens :o)
            // Although if file malformed (i.e. element not found) so as to force INT selection
            // without altering the SC then MC tests won't pass.

            XmlNodeList icsList = element.GetElementsByTagName("ICS");
            // A missing ICS child leaves the dialog untouched.
            if (icsList.Count == 0)
                return false;

            // Stays true while every ICS value so far has matched an entry of the
            // MasterCard-driven lists; once false, later fields only get tooltips.
            bool excluded = true;       // Does the AID still match an MC/Mstro/Cirrus one?
            XmlNode n;
            string aid = element.GetAttribute("AID");
            // The AID is appended to the window caption.
            if (aid != null) Text += " - AID " + aid;

            // A few more things to consider

			int ix = -1;
			bool issuerForm = false;
			n = icsList[0].SelectSingleNode("ISSUER_FORM");
			if (n != null && n.InnerText.ToUpper() == "YES")
			{
				issuerForm = true;
			}

            // Rebuilds the profile list first so stdProfileTags and stdProfilesDisabled match the
            // current spec before matching.
            FillStdProfiles();
            n = icsList[0].SelectSingleNode("STANDARDPROFILE");
            ix=0;
            bool stdProfileOK = true;
			if (n != null)
			{
				toolTip1.SetToolTip( comboBoxStandardProfile, n.InnerText );
				// Entries are compared by the number Pa.GetFirstNumber takes from each string. The
				// loop stops at the first tag with an equal number; if there is none, ix ends
				// equal to the item count.
				int t = Pa.GetFirstNumber(n.InnerText);
				ix = 0;         // 0 = undefined
				for ( ; ix < comboBoxStandardProfile.Items.Count; ix++)
				{
					if (Pa.GetFirstNumber(stdProfileTags[ix]) == t) break;
				}
                // An unmatched or disabled profile falls back to entry 0. Brand is then not
                // applied from the ICS, which leaves the user a free choice.
                if (ix < 0 || ix >= stdProfilesDisabled.Length || stdProfilesDisabled[ix])
                {
                    stdProfileOK = false;   // Ignore other values, start with MC/Mstro
                    ix = 0;
                }
			}
			comboBoxStandardProfile.SelectedIndex = ix;

			n = icsList[0].SelectSingleNode("BRAND");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_Brand, n.InnerText );
                // Brand is matched exactly. When BRAND is absent, ix still holds the profile index
                // (0 or more), so excluded stays true.
                if (stdProfileOK)
                {                                       // Ignore other values (at least for AIDs)
				    ix = comboBox_Brand.FindStringExact(n.InnerText);
				    if (ix >= 0) comboBox_Brand.SelectedIndex = ix;
                }
			}
            // A Brand that is not in the list ends preselection of the later MasterCard-specific
            // fields.
            if (ix < 0)
                excluded = false;

			ix=-1;
			n = icsList[0].SelectSingleNode("DOMESTIC");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_Domestic, n.InnerText );
                // Each of these fields is selected only if every field before it matched.
                // Selecting it raises its handler and fills the next combo, so the next
                // FindStringExact searches the right list.
                if (excluded)                           // i.e. brand matches a MC/Cirrus/Maestro one
                {
					ix = comboBox_Domestic.FindStringExact(n.InnerText);
					if (ix >= 0) comboBox_Domestic.SelectedIndex = ix;
                    if (ix < 0) excluded = false;       // not selectable in the MC test
                }
			}

			ix=-1;
			n = icsList[0].SelectSingleNode("PROFILE");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_Profile, n.InnerText );
                if (excluded)
                {
					ix = comboBox_Profile.FindStringExact(n.InnerText);
					if (ix >= 0) comboBox_Profile.SelectedIndex = ix;
                    if (ix < 0) excluded = false;       // not selectable in the MC test
                }
			}

			ix=-1;
			n = icsList[0].SelectSingleNode("PIN_ENCRYPTED");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_PIN_Encrypted, n.InnerText );
                if (excluded)
                {
					ix = comboBox_PIN_Encrypted.FindStringExact(n.InnerText);
					if (ix >= 0) comboBox_PIN_Encrypted.SelectedIndex = ix;
                    if (ix < 0) excluded = false;       // not selectable in the MC test
                }
			}

			ix=-1;
			n = icsList[0].SelectSingleNode("CAM");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_CAM, n.InnerText );
                if (excluded)
                {
					ix = comboBox_CAM.FindStringExact(n.InnerText);
					if (ix >= 0) comboBox_CAM.SelectedIndex = ix;
                    if (ix < 0) excluded = false;       // not selectable in the MC test
                }
			}

			ix=-1;
			// A platform that does not match does not clear excluded.
			n = icsList[0].SelectSingleNode("PLATFORM");
			if (n != null) 
			{
				toolTip1.SetToolTip( comboBox_Techno, n.InnerText );
				if (excluded)
                {
					ix = comboBox_Techno.FindStringExact(n.InnerText);
					if (ix >= 0) comboBox_Techno.SelectedIndex = ix;
                }
			}

			// MAS4C defaults to index 0. With no MAS4C node a "NO" entry is added, and an
			// unmatched value also falls back to the first entry.
			ix = 0;
			n = icsList[0].SelectSingleNode("MAS4C");
			if (n == null)
			{
				comboBox_MAS4C.Items.Add("NO");
			}
			else
			{
				toolTip1.SetToolTip( comboBox_MAS4C, n.InnerText );
				if (excluded)
                {
					ix = comboBox_MAS4C.FindStringExact(n.InnerText);
					if (ix < 0) ix = 0;
				}
			}
			// The bounds check avoids selecting into an empty combo, for example when the cascade
			// stopped before MAS4C was filled.
			if (ix >= 0 && ix < comboBox_MAS4C.Items.Count) comboBox_MAS4C.SelectedIndex = ix;


            // CVC offets. If not there use a special value that causes particular code in the program
            
            int j = -1;
            // -1 marks an offset that is absent; CVC_Offsets_Valid treats it as not entered and
            // keeps OK disabled. int.TryParse sets j to 0 when the text is not a number, so "abc"
            // gives 0, not -1.
            n = icsList[0].SelectSingleNode("OFFSETCVC1TRACK1");
            if (n != null && n.InnerText.Length > 0)
                int.TryParse(n.InnerText, out j);
            // Setting Value raises the ValueChanged handler, which updates the colour and the OK
            // state.
            textBoxCVCOffset_1.Value = j;

            j = -1;
            n = icsList[0].SelectSingleNode("OFFSETCVC1TRACK2");
            if (n != null && n.InnerText.Length > 0)
                int.TryParse(n.InnerText, out j);
            textBoxCVCOffset_2.Value = j;
			// The return value depends only on ISSUER_FORM, not on how many fields matched.
			return issuerForm;
        }

        // Feed the combobox with the projected values of the column, adding to the next cell if a value is null
        private void FillCombo(string wanted, int queryRef, ComboBox box)
        {
            // Builds the WHERE clause from the query slots below queryRef and runs it. The scan
            // skips empty leading slots; in the "Not Supported" case query[0] is empty. Example:
            // queryRef 3 with query[0] = "" gives "Brand = ? AND Domestic = ?" with queryValues[1]
            // and queryValues[2].
            string sql = "";
            ArrayList values = new ArrayList();
            int i;
            // The loop has an empty body; it only advances i to the first non-empty slot.
            for (i = 0; i < queryRef && query[i].Length == 0; i++)  // queryRef means start with the previous, but extend
            { }                                                     // up to this stage, not back to basics (too far back)

            // The first clause and its value are taken without " AND "; every later slot below
            // queryRef adds both, so values stay in step with the '?' markers.
            values.Add(queryValues[i]);
            sql = query[i++];
            while (i < queryRef)
            {
                values.Add(queryValues[i]);
                sql += " AND " + query[i++];
            }
            FillCombo(wanted, sql, values, box);
        }

        /// <summary>
        /// Slot k holds the WHERE clause of stage k: 0 standard profile, then Brand, Domestic,
        /// Profile, PIN_Encrypted, CAM and Techno. queryValues holds the matching parameters, and
        /// table is the FROM target.
        /// </summary>
        private string[] query = { "", "", "", "", "", "", "", "", ""};
        private string[] queryValues = { "", "", "", "", "", "", "", "", ""};
        private string table = "";

        /// <summary>
        /// Lists the wanted column for rows that meet sql and adds the values the box lacks. A
        /// value is skipped when any entry already begins with it, because FindString is a
        /// case-insensitive prefix search.
        /// </summary>
        private void FillCombo(string wanted, string sql, ArrayList values, ComboBox box)
        {
            string[] sa;

            sa = GetFields("SELECT " + wanted + " FROM " + table + " WHERE " + sql, values);

            for (int i = 0; i < sa.Length; i++)
            {
                if (box.FindString(sa[i]) < 0)
                    box.Items.Add(sa[i]);
            }
        }


        /// <summary>
        /// Keeps the rows of sofar whose thisNode child text equals required, and returns them as
        /// the set for the next stage. When box is not null, the nextNode text of each kept row is
        /// added to it without exact duplicates. Passing a null box only filters.
        /// </summary>
        private XmlNode[] FillCombo(XmlNode[] sofar, string thisNode, string required, string nextNode, ComboBox box)
        {
            ArrayList xn2 = new ArrayList(sofar.Length);
            for (int i = 0; i < sofar.Length; i++)
            {
                XmlNode n = sofar[i].SelectSingleNode(thisNode);     // Get the thisNode for this record
                // The match is exact and case-sensitive; rows without the child are dropped.
                if (n != null && n.InnerText == required)                  // If it matches the contraint ....
                {
                    xn2.Add(sofar[i]);                              // node is allowed, keep it
                    if (box != null)                                // ... and the wanted value should go
                    {                                               // into the next combo box
                        XmlNode n2 = sofar[i].SelectSingleNode(nextNode);      
                        // Every kept row must have a nextNode child, because n2 is used without a
                        // null check.
                        if (box.FindStringExact(n2.InnerText) < 0)     // Don't want it there already
                            box.Items.Add(n2.InnerText);
                    }
                }
            }
            // Copying into a fixed array lets each stage keep its own filtered set while the
            // earlier arrays stay unchanged.
            XmlNode[] thisCombo = (XmlNode[])xn2.ToArray(typeof(XmlNode));
            return thisCombo;
        }

        private void InitActiveNodes()
        {
            // Starts the XML path for the selected standard profile. It also prepares query slot 0
            // and table, which the database branch uses if no matrix row matches.
            int i = comboBoxStandardProfile.SelectedIndex;
            // The profile code is the part of the reference before '|', the same text
            // stdProfileTags holds.
            selStdProfile = Pa.stdProfileReferences[spSpecRef][i].Substring(0,Pa.stdProfileReferences[spSpecRef][i].IndexOf('|'));
            query[0] = "StdProfileId = ?";
            queryValues[0] = selStdProfile;
            table = "MCW_ICS-STDP-Matrix.xml";

            // Open the MC STDP-ICS Matrix file and extract the all the possible strings for Brand (first stage)
            // This builds up the Brand combo box and main settings array for the actual Smart File

            XmlDocument aDoc = new XmlDocument();
            // The matrix file is read on every call. Each child of the root is one row with
            // StdProfileId, Brand and further stage elements.
            aDoc.Load(FormMain.m_sAppPath + @"\NortaVex\" + table);
            ArrayList xn2 = new ArrayList(5);

            // Each row must have a StdProfileId child; rows with another value are ignored.
            foreach (XmlNode n in aDoc.DocumentElement.ChildNodes)
            {
                XmlNode n1 = n.SelectSingleNode("StdProfileId");
                if (selStdProfile == n1.InnerText)                  // It's a match
                {
                    xn2.Add(n);                                     // Node is allowed, keep it
                    XmlNode n2 = n.SelectSingleNode("Brand");
                    if (comboBox_Brand.FindStringExact(n2.InnerText) < 0) // Build up combo box
                        comboBox_Brand.Items.Add(n2.InnerText);
                }
            }
            // When no row matches, this array is empty and the Brand handler queries the database
            // instead.
            activeNodesBrand = (XmlNode[])xn2.ToArray(typeof(XmlNode));
        }

        /// <summary>
        /// Resets every dependent combo and loads Brand, either from allBrands for entry 0 or from
        /// the matrix rows of the chosen profile.
        /// </summary>
        private void comboBoxStandardProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A disabled entry is replaced by index 0. The assignment raises this handler again
            // nested, and the outer call then continues with index 0 as well.
            if (stdProfilesDisabled[comboBoxStandardProfile.SelectedIndex])
                comboBoxStandardProfile.SelectedIndex = 0;    // Will call the method all over again

            // Any change makes the previous chain invalid, so OK stays off until MAS4C is settled
            // again.
            buttonOK.Enabled = false;
            selectionsComplete  = false;
            comboBox_Brand.Items.Clear();
            comboBox_Brand.Text = null;

            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = false;

            comboBox_CAM.Items.Clear();
            comboBox_CAM.Text = null;
            comboBox_CAM.Enabled = false;

            comboBox_PIN_Encrypted.Items.Clear();
            comboBox_PIN_Encrypted.Text = null;
            comboBox_PIN_Encrypted.Enabled = false;

            comboBox_Profile.Items.Clear();
            comboBox_Profile.Text = null;
            comboBox_Profile.Enabled = false;

            comboBox_Domestic.Items.Clear();
            comboBox_Domestic.Text = null;
            comboBox_Domestic.Enabled = false;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;

            // Index 0, or -1 when nothing is selected, is the non-MasterCard path: all choices
            // come from allBrands and the Criterias table.
            if (comboBoxStandardProfile.SelectedIndex < 1)
            {
                if (comboBox_Brand.Items.Count < allBrands.Length)  // Already filled from smart app stuff
                    comboBox_Brand.Items.AddRange( allBrands );

                // STDP = N/A, this is used to signal non-MC/Cirrus/Maestro case to CPV_Batch.tcl
				selStdProfile = "Not Supported";

                // Select anything but null!
                table = "Criterias";
                // Clearing slot 0 makes the database queries start at the Brand clause.
                query[0] = "";
                activeNodes = new XmlNode[0];
                activeNodesBrand = new XmlNode[0];
                activeNodesDomestic = new XmlNode[0];
                activeNodesProfile = new XmlNode[0];
                activeNodesPIN_Encrypted = new XmlNode[0];
                activeNodesCAM = new XmlNode[0];
                activeNodesTechno = new XmlNode[0];
                activeNodesMAS4C = new XmlNode[0];
            }
            else
            {
                InitActiveNodes();
            }
            // Brand is the only combo enabled here; each later combo is enabled by the handler of
            // the combo above it.
            comboBox_Brand.Enabled = true;

            // If there's only one brand, simulate "selecting" it
            if (comboBox_Brand.Items.Count == 1)
            {
                // Selecting the only brand raises the Brand handler, so the chain advances without
                // user input.
                comboBox_Brand.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Clears the combos below Brand, enables Domestic and fills it with the Domestic values
        /// allowed for the chosen brand.
        /// </summary>
        private void comboBox_Brand_SelectedIndexChanged(object sender, EventArgs e)
        {

            buttonOK.Enabled = false;
            selectionsComplete = false;
            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = false;

            comboBox_CAM.Items.Clear();
            comboBox_CAM.Text = null;
            comboBox_CAM.Enabled = false;

            comboBox_PIN_Encrypted.Items.Clear();
            comboBox_PIN_Encrypted.Text = null;
            comboBox_PIN_Encrypted.Enabled = false;

            comboBox_Profile.Items.Clear();
            comboBox_Profile.Text = null;
            comboBox_Profile.Enabled = false;

            comboBox_Domestic.Items.Clear();
            comboBox_Domestic.Text = null;
            comboBox_Domestic.Enabled = true;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;


            // SelectedItem must not be null here. All cascade handlers read it the same way.
            selBrand = comboBox_Brand.SelectedItem.ToString();

            // If no active elements, we need to access the database
            if (activeNodesBrand.Length == 0)
            {
                // Database path: stage 1 is set to the brand, and slots below 2 form the WHERE
                // clause.
                query[1] = "Brand = ?";
                queryValues[1] = selBrand;
                FillCombo("Domestic", 2, comboBox_Domestic);
            }
            else
            {
                // Rebuilds activeNodesBrand for the current standard profile before filtering.
                // Brands already present are not added again, because InitActiveNodes tests with
                // FindStringExact.
                InitActiveNodes();      // Re-init the Brand nodes
                activeNodesDomestic = FillCombo(activeNodesBrand, "Brand", selBrand, "Domestic", comboBox_Domestic);
            }

            // In a DropDownList combo, setting Text to an existing item selects it and raises that
            // combo's handler. A single choice therefore moves the chain on by itself; the same
            // step closes each later handler.
            if (comboBox_Domestic.Items.Count == 1)
            {
                comboBox_Domestic.Text = comboBox_Domestic.Items[0].ToString();
            }
        }

        /// <summary>
        /// Same pattern one stage lower: Domestic filters the rows and fills Profile.
        /// </summary>
        private void comboBox_Domestic_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = false;
            selectionsComplete = false;

            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = false;

            comboBox_CAM.Items.Clear();
            comboBox_CAM.Text = null;
            comboBox_CAM.Enabled = false;

            comboBox_PIN_Encrypted.Items.Clear();
            comboBox_PIN_Encrypted.Text = null;
            comboBox_PIN_Encrypted.Enabled = false;

            comboBox_Profile.Items.Clear();
            comboBox_Profile.Text = null;
            comboBox_Profile.Enabled = true;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;


            selDomestic = comboBox_Domestic.SelectedItem.ToString();

            // Slot 2 takes the domestic value, and the query spans slots up to index 2.
            if (activeNodesDomestic.Length == 0)
            {
                query[2] = "Domestic = ?";
                queryValues[2] = selDomestic;
                FillCombo("Profile", 3, comboBox_Profile);
            }
            else
            {
                activeNodesProfile = FillCombo(activeNodesDomestic, "Domestic", selDomestic, "Profile", comboBox_Profile);
            }

            if (comboBox_Profile.Items.Count == 1)
            {
                comboBox_Profile.Text = comboBox_Profile.Items[0].ToString();
            }
        }

        /// <summary>
        /// Profile filters the rows and fills PIN_Encrypted; slot 3 is used on the database path.
        /// </summary>
        private void comboBox_Profile_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = false;
            selectionsComplete = false;

            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = false;

            comboBox_CAM.Items.Clear();
            comboBox_CAM.Text = null;
            comboBox_CAM.Enabled = false;

            comboBox_PIN_Encrypted.Items.Clear();
            comboBox_PIN_Encrypted.Text = null;
            comboBox_PIN_Encrypted.Enabled = true;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;


            selProfile = comboBox_Profile.SelectedItem.ToString();

            if (activeNodesProfile.Length == 0)
            {
                query[3] = "Profile = ?";
                queryValues[3] = selProfile;
                FillCombo("PIN_Encrypted", 4, comboBox_PIN_Encrypted);
            }
            else
            {
                activeNodesPIN_Encrypted = FillCombo(activeNodesProfile, "Profile", selProfile, "PIN_Encrypted", comboBox_PIN_Encrypted);
            }

            if (comboBox_PIN_Encrypted.Items.Count == 1)
            {
                comboBox_PIN_Encrypted.Text = comboBox_PIN_Encrypted.Items[0].ToString();
            }
        }

        /// <summary>
        /// PIN_Encrypted filters the rows and fills CAM; slot 4 is used on the database path.
        /// </summary>
        private void comboBox_PIN_Encrypted_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = false;
            selectionsComplete = false;

            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = false;

            comboBox_CAM.Items.Clear();
            comboBox_CAM.Text = null;
            comboBox_CAM.Enabled = true;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;


            selPIN_Encrypted = comboBox_PIN_Encrypted.SelectedItem.ToString();

            if (activeNodesPIN_Encrypted.Length == 0)
            {
                query[4] = "PIN_Encrypted = ?";
                queryValues[4] = selPIN_Encrypted;
                FillCombo("CAM", 5, comboBox_CAM);
            }
            else
            {
                activeNodesCAM = FillCombo(activeNodesPIN_Encrypted, "PIN_Encrypted", selPIN_Encrypted, "CAM", comboBox_CAM);
            }

            if (comboBox_CAM.Items.Count == 1)
            {
                comboBox_CAM.Text = comboBox_CAM.Items[0].ToString();
            }
        }

        /// <summary>
        /// CAM filters the rows and fills the platform combo; slot 5 is used on the database path.
        /// </summary>
        private void comboBox_CAM_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = false;
            selectionsComplete = false;

            comboBox_Techno.Items.Clear();
            comboBox_Techno.Text = null;
            comboBox_Techno.Enabled = true;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = false;


            selCAM = comboBox_CAM.SelectedItem.ToString();

            if (activeNodesCAM.Length == 0)
            {
                query[5] = "CAM = ?";
                queryValues[5] = selCAM;
                FillCombo("Techno", 6, comboBox_Techno);
            }
            else
            {
                activeNodesTechno = FillCombo(activeNodesCAM, "CAM", selCAM, "Techno", comboBox_Techno);
            }


            if (comboBox_Techno.Items.Count == 1)
            {
                comboBox_Techno.Text = comboBox_Techno.Items[0].ToString();
            }
        }

        /// <summary>
        /// The platform (Techno) choice fills MAS4C. When no MAS4C value exists, the selection is
        /// finished here with "NO".
        /// </summary>
        private void comboBox_Techno_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = false;
            selectionsComplete = false;

            comboBox_MAS4C.Items.Clear();
            comboBox_MAS4C.Text = null;
            comboBox_MAS4C.Enabled = true;


            selTechno = comboBox_Techno.SelectedItem.ToString();

            if (activeNodesTechno.Length == 0)
            {
                query[6] = "Techno = ?";
                queryValues[6] = selTechno;
                FillCombo("MAS4C", 7, comboBox_MAS4C);
            }
            else
            {
                activeNodesMAS4C = FillCombo(activeNodesTechno, "Techno", selTechno, "MAS4C", comboBox_MAS4C);
            }

            if (comboBox_MAS4C.Items.Count == 1)
            {
                comboBox_MAS4C.Text = comboBox_MAS4C.Items[0].ToString();
            }
            else if (comboBox_MAS4C.Items.Count == 0)   // Empty combo should force a "NO" value to be displayed
            {                                           // so as to meet MCW Note 2 - that we cannot have neither value!
                // Adding an item does not select it, so the MAS4C handler does not run and
                // activeNodes is left as it was.
                selMAS4C = "NO";
                selectionsComplete = true;
                if (CVC_Offsets_Valid())
                    buttonOK.Enabled = true;
                comboBox_MAS4C.Enabled = false;         // Don't need it, but show command readback anyway
                comboBox_MAS4C.Items.Add(selMAS4C);
            }
        }

        /// <summary>
        /// The final stage: the selection is complete, and OK depends only on the CVC offsets.
        /// </summary>
        private void comboBox_MAS4C_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectionsComplete = true;
            if (CVC_Offsets_Valid())
                buttonOK.Enabled = true;


            selMAS4C = comboBox_MAS4C.SelectedItem.ToString();

            // On the XML path, the rows that survive every filter become activeNodes;
            // buttonOK_Click reads the first of them.
            if (activeNodesMAS4C.Length > 0)
                activeNodes = FillCombo(activeNodesMAS4C, "MAS4C", selMAS4C, "", null);
        }

        /// <summary>
        /// Copies the selections, the spec index and the CVC offsets into Pa and derives its add-on
        /// fields. A contact (non-contactless) brand with a profile code not starting with "N" is
        /// also recorded in Pa.contactStdProfile, where FillStdProfiles later uses it to narrow
        /// contactless lists.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            Pa.saCriterias_Brand = selBrand;
            Pa.saCriterias_Domestic = selDomestic;
            Pa.saCriterias_Profile = selProfile;
            Pa.saCriterias_PIN_Encrypted = selPIN_Encrypted;
            Pa.saCriterias_CAM = selCAM;
            Pa.saCriterias_Techno = selTechno;
            Pa.saCriterias_MAS4C = selMAS4C;
            Pa.saCriterias_StdProfile = selStdProfile;
            Pa.spRef = spSpecRef;
            DialogResult = DialogResult.OK;
			string s = comboBox_Techno.Text.ToUpper();
            // Uses non-short-circuit '|', so every test runs. Example: platform "Mobile ..." gives
            // true; a profile of "Not Supported" alone gives false, because it starts with "N".
            Pa.addonsRequired = s.Contains("PILOT") 
				| s.Contains("ADVANCE") 
				| s.Contains("MOBILE") 
				| !selStdProfile.StartsWith("N");

            // The casts from decimal to int are exact, because the controls hold whole numbers.
            Pa.cvc1Offset[0] = (int)textBoxCVCOffset_1.Value;
            Pa.cvc1Offset[1] = (int)textBoxCVCOffset_2.Value;

            // Flag to indicate whether this profile is one matching MasterCard's FVM (*) criteria
            // Load the "criteriasToRemove" value and "CriteriasToAdd" values if FVM = FULL set criteria

            if (activeNodes.Length > 0)
            {
                // Only the first surviving row is used; it must have CriteriasToRemove and
                // CriteriasToAdd children.
                XmlNode c = activeNodes[0].SelectSingleNode("CriteriasToRemove");
                Pa.criteriasToRemove = c.InnerText;

                c = activeNodes[0].SelectSingleNode("CriteriasToAdd");
                Pa.addonsSelection = c.InnerText;
            }
            else                                            // No cards match this AID
            {
                Pa.addonsSelection = string.Empty;
                Pa.criteriasToRemove = string.Empty;
            }

            // keep track of the MC-valid contact profile for combinations (se Generate Combi Profile in Generate.tcl)
            
            if (!selBrand.ToUpper().Contains("PAYPASS") && !selBrand.ToUpper().Contains("CONTACTLESS")
                && !selStdProfile.StartsWith("N"))
                Pa.contactStdProfile.Add(selStdProfile);

            Close();
        }

        /// <summary>
        /// Closes without writing anything back to Pa.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Opens a topic in the CPVHelp.chm help file.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, "CPVHelp.chm", "html\\hs20.htm");
        }

        /// <summary>
        /// Offsets below zero mean "not entered": the field is greyed and OK is disabled. Otherwise
        /// OK returns only if the chain is complete and the other offset is also valid.
        /// </summary>
        private void textBoxCVCOffset_2_ValueChanged(object sender, EventArgs e)
        {
            if (textBoxCVCOffset_2.Value >= 0)
            {
                textBoxCVCOffset_2.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.Window);
                if (selectionsComplete && textBoxCVCOffset_1.Value >= 0)
                    buttonOK.Enabled = true;
            }
            else
            {
                textBoxCVCOffset_2.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.Control);
                buttonOK.Enabled = false;
            }
        }

        private void textBoxCVCOffset_1_ValueChanged(object sender, EventArgs e)
        {
            if (textBoxCVCOffset_1.Value >= 0)
            {
                textBoxCVCOffset_1.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.Window);
                if (selectionsComplete && textBoxCVCOffset_2.Value >= 0)
                    buttonOK.Enabled = true;
            }
            else
            {
                textBoxCVCOffset_1.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.Control);
                buttonOK.Enabled = false;
            }
        }

        /// <summary>
        /// Both offsets must be 0 or more; -1 is the value used when the ICS has no offset.
        /// </summary>
        private bool CVC_Offsets_Valid()
        {
            return textBoxCVCOffset_1.Value >= 0 && textBoxCVCOffset_2.Value >= 0;  // -1 = not present
        }

        /// <summary>
        /// A change of spec rebuilds the profile list. The explicit call then clears and reloads
        /// the cascade for the new list.
        /// </summary>
        private void comboBoxSPspec_SelectedIndexChanged(object sender, EventArgs e)
        {
            spSpecRef = comboBoxSPspec.SelectedIndex;
            
            FillStdProfiles();	// Refill which rebuilds the std profile list for the new spec
    		
    		comboBoxStandardProfile_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Owner draw for the profile combo; it makes entries flagged in stdProfilesDisabled look
        /// inert.
        /// </summary>
        private void comboBoxStandardProfile_DrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox c = (ComboBox)sender;

             if (e.Index >= 0)
            {
                // The bounds check covers draws that happen before stdProfilesDisabled matches the
                // items. Disabled entries get grey text on the normal background, with no
                // highlight or focus rectangle.
                if (e.Index < stdProfilesDisabled.Length && stdProfilesDisabled[e.Index])
                {
				    e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);
                    e.Graphics.DrawString(c.Items[e.Index].ToString(), c.Font, SystemBrushes.GrayText, e.Bounds);
                    return;
                }

                // Always draw the background
                e.DrawBackground();
                // Drawthe current item text based on the current Font 
                // and the DefaultForeColor of the ComboBox.
                if (e.BackColor == SystemColors.Highlight)
                {
                    e.Graphics.DrawString(c.Items[e.Index].ToString(), c.Font, SystemBrushes.HighlightText, e.Bounds);
                }
                else
                {
                    e.Graphics.DrawString(c.Items[e.Index].ToString(), c.Font, SystemBrushes.ControlText, e.Bounds);
                }
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, and then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their handlers. Brand is enabled, while the
        /// later cascade combos and OK start disabled; the profile combo is owner-drawn.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PVT_UserSelect));
            this.comboBox_Brand = new System.Windows.Forms.ComboBox();
            this.comboBox_Domestic = new System.Windows.Forms.ComboBox();
            this.comboBox_Profile = new System.Windows.Forms.ComboBox();
            this.comboBox_PIN_Encrypted = new System.Windows.Forms.ComboBox();
            this.comboBox_CAM = new System.Windows.Forms.ComboBox();
            this.comboBox_Techno = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.comboBoxStandardProfile = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.comboBox_MAS4C = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.textBoxCVCOffset_1 = new System.Windows.Forms.NumericUpDown();
            this.textBoxCVCOffset_2 = new System.Windows.Forms.NumericUpDown();
            this.labelApplication = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.comboBoxSPspec = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCVCOffset_1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCVCOffset_2)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox_Brand
            // 
            this.comboBox_Brand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Brand.FormattingEnabled = true;
            this.comboBox_Brand.Location = new System.Drawing.Point(16, 121);
            this.comboBox_Brand.Name = "comboBox_Brand";
            this.comboBox_Brand.Size = new System.Drawing.Size(508, 21);
            this.comboBox_Brand.TabIndex = 1;
            this.comboBox_Brand.SelectedIndexChanged += new System.EventHandler(this.comboBox_Brand_SelectedIndexChanged);
            // 
            // comboBox_Domestic
            // 
            this.comboBox_Domestic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Domestic.Enabled = false;
            this.comboBox_Domestic.FormattingEnabled = true;
            this.comboBox_Domestic.Location = new System.Drawing.Point(16, 148);
            this.comboBox_Domestic.Name = "comboBox_Domestic";
            this.comboBox_Domestic.Size = new System.Drawing.Size(508, 21);
            this.comboBox_Domestic.TabIndex = 3;
            this.comboBox_Domestic.SelectedIndexChanged += new System.EventHandler(this.comboBox_Domestic_SelectedIndexChanged);
            // 
            // comboBox_Profile
            // 
            this.comboBox_Profile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Profile.Enabled = false;
            this.comboBox_Profile.FormattingEnabled = true;
            this.comboBox_Profile.Location = new System.Drawing.Point(16, 175);
            this.comboBox_Profile.Name = "comboBox_Profile";
            this.comboBox_Profile.Size = new System.Drawing.Size(508, 21);
            this.comboBox_Profile.TabIndex = 4;
            this.comboBox_Profile.SelectedIndexChanged += new System.EventHandler(this.comboBox_Profile_SelectedIndexChanged);
            // 
            // comboBox_PIN_Encrypted
            // 
            this.comboBox_PIN_Encrypted.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_PIN_Encrypted.Enabled = false;
            this.comboBox_PIN_Encrypted.FormattingEnabled = true;
            this.comboBox_PIN_Encrypted.Location = new System.Drawing.Point(16, 202);
            this.comboBox_PIN_Encrypted.Name = "comboBox_PIN_Encrypted";
            this.comboBox_PIN_Encrypted.Size = new System.Drawing.Size(508, 21);
            this.comboBox_PIN_Encrypted.TabIndex = 5;
            this.comboBox_PIN_Encrypted.SelectedIndexChanged += new System.EventHandler(this.comboBox_PIN_Encrypted_SelectedIndexChanged);
            // 
            // comboBox_CAM
            // 
            this.comboBox_CAM.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_CAM.Enabled = false;
            this.comboBox_CAM.FormattingEnabled = true;
            this.comboBox_CAM.Location = new System.Drawing.Point(16, 229);
            this.comboBox_CAM.Name = "comboBox_CAM";
            this.comboBox_CAM.Size = new System.Drawing.Size(508, 21);
            this.comboBox_CAM.TabIndex = 6;
            this.comboBox_CAM.SelectedIndexChanged += new System.EventHandler(this.comboBox_CAM_SelectedIndexChanged);
            // 
            // comboBox_Techno
            // 
            this.comboBox_Techno.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Techno.Enabled = false;
            this.comboBox_Techno.FormattingEnabled = true;
            this.comboBox_Techno.Location = new System.Drawing.Point(16, 256);
            this.comboBox_Techno.Name = "comboBox_Techno";
            this.comboBox_Techno.Size = new System.Drawing.Size(508, 21);
            this.comboBox_Techno.TabIndex = 7;
            this.comboBox_Techno.SelectedIndexChanged += new System.EventHandler(this.comboBox_Techno_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(530, 129);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Brand";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(530, 156);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Domestic";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(530, 183);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Profile";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(530, 210);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "PIN_Encrypted";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(530, 237);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(30, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "CAM";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(528, 263);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Platform";
            // 
            // buttonOK
            // 
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(15, 351);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 16;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(539, 351);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 17;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(272, 351);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 18;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // comboBoxStandardProfile
            // 
            this.comboBoxStandardProfile.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxStandardProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStandardProfile.FormattingEnabled = true;
            this.comboBoxStandardProfile.Location = new System.Drawing.Point(16, 85);
            this.comboBoxStandardProfile.Name = "comboBoxStandardProfile";
            this.comboBoxStandardProfile.Size = new System.Drawing.Size(508, 21);
            this.comboBoxStandardProfile.TabIndex = 19;
            this.comboBoxStandardProfile.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxStandardProfile_DrawItem);
            this.comboBoxStandardProfile.SelectedIndexChanged += new System.EventHandler(this.comboBoxStandardProfile_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(530, 88);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(82, 13);
            this.label7.TabIndex = 20;
            this.label7.Text = "Standard Profile";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(528, 290);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(43, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "MAS4C";
            // 
            // comboBox_MAS4C
            // 
            this.comboBox_MAS4C.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_MAS4C.Enabled = false;
            this.comboBox_MAS4C.FormattingEnabled = true;
            this.comboBox_MAS4C.Location = new System.Drawing.Point(16, 283);
            this.comboBox_MAS4C.Name = "comboBox_MAS4C";
            this.comboBox_MAS4C.Size = new System.Drawing.Size(508, 21);
            this.comboBox_MAS4C.TabIndex = 21;
            this.comboBox_MAS4C.SelectedIndexChanged += new System.EventHandler(this.comboBox_MAS4C_SelectedIndexChanged);
            // 
            // textBoxCVCOffset_1
            // 
            this.textBoxCVCOffset_1.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxCVCOffset_1.Location = new System.Drawing.Point(345, 310);
            this.textBoxCVCOffset_1.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.textBoxCVCOffset_1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.textBoxCVCOffset_1.Name = "textBoxCVCOffset_1";
            this.textBoxCVCOffset_1.Size = new System.Drawing.Size(57, 20);
            this.textBoxCVCOffset_1.TabIndex = 25;
            this.toolTip1.SetToolTip(this.textBoxCVCOffset_1, "Offset of the first digit of the CVC1 value from the end of the Service Code");
            this.textBoxCVCOffset_1.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.textBoxCVCOffset_1.ValueChanged += new System.EventHandler(this.textBoxCVCOffset_1_ValueChanged);
            // 
            // textBoxCVCOffset_2
            // 
            this.textBoxCVCOffset_2.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxCVCOffset_2.Location = new System.Drawing.Point(467, 310);
            this.textBoxCVCOffset_2.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.textBoxCVCOffset_2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.textBoxCVCOffset_2.Name = "textBoxCVCOffset_2";
            this.textBoxCVCOffset_2.Size = new System.Drawing.Size(57, 20);
            this.textBoxCVCOffset_2.TabIndex = 26;
            this.toolTip1.SetToolTip(this.textBoxCVCOffset_2, "Offset of the first digit of the CVC1 value from the end of the Service Code");
            this.textBoxCVCOffset_2.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.textBoxCVCOffset_2.ValueChanged += new System.EventHandler(this.textBoxCVCOffset_2_ValueChanged);
            // 
            // labelApplication
            // 
            this.labelApplication.Location = new System.Drawing.Point(13, 16);
            this.labelApplication.Name = "labelApplication";
            this.labelApplication.Size = new System.Drawing.Size(508, 23);
            this.labelApplication.TabIndex = 23;
            this.labelApplication.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(220, 313);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(119, 13);
            this.label9.TabIndex = 27;
            this.label9.Text = "CVC1 Offsets  - Track 1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(417, 313);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(44, 13);
            this.label10.TabIndex = 28;
            this.label10.Text = "Track 2";
            // 
            // comboBoxSPspec
            // 
            this.comboBoxSPspec.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSPspec.FormattingEnabled = true;
            this.comboBoxSPspec.Location = new System.Drawing.Point(16, 58);
            this.comboBoxSPspec.Name = "comboBoxSPspec";
            this.comboBoxSPspec.Size = new System.Drawing.Size(508, 21);
            this.comboBoxSPspec.TabIndex = 29;
            this.comboBoxSPspec.SelectedIndexChanged += new System.EventHandler(this.comboBoxSPspec_SelectedIndexChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(530, 61);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(85, 13);
            this.label11.TabIndex = 30;
            this.label11.Text = "SP Specification";
            // 
            // PVT_UserSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(623, 385);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.comboBoxSPspec);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBoxCVCOffset_2);
            this.Controls.Add(this.textBoxCVCOffset_1);
            this.Controls.Add(this.labelApplication);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.comboBox_MAS4C);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.comboBoxStandardProfile);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox_Techno);
            this.Controls.Add(this.comboBox_CAM);
            this.Controls.Add(this.comboBox_PIN_Encrypted);
            this.Controls.Add(this.comboBox_Profile);
            this.Controls.Add(this.comboBox_Domestic);
            this.Controls.Add(this.comboBox_Brand);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.Name = "PVT_UserSelect";
            this.Text = "  MasterCard CPV - ICS Data Selection";
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCVCOffset_1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCVCOffset_2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
