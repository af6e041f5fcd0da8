/*
 * Edits a set of terminal and card options that live as variables in a Tcl interpreter. The
 * constructor reads each variable, strips a two-character prefix, and maps the number onto a combo
 * box index or a checkbox state. A value that is too short falls back to a default chosen for each
 * field. Three selection handlers keep dependent controls consistent: the brand can lock the
 * terminal, CVV, data authentication and magnetic-track controls, the terminal type limits the
 * specification list, and the specification enables or forces single options. OK writes every
 * control back with an "L " prefix for list indices or "C " for flags, while Cancel writes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace CPTester
{
	/// <summary>
	/// Form that reads and writes its settings through the interpreter passed to its constructor;
	/// its DialogResult tells the caller whether those variables were updated.
	/// </summary>
	public class GPR_ICS : Form
    {
        private System.Windows.Forms.ComboBox comboBoxBrand;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxTerm;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxCVV;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxSpec;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label ApplicationID;
        private System.Windows.Forms.ComboBox comboBoxDA;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkBoxEncPIN;
        private System.Windows.Forms.CheckBox checkBoxPINKey;
        private System.Windows.Forms.CheckBox checkBoxVLP;
        private System.Windows.Forms.CheckBox checkBoxCC;
        private System.Windows.Forms.CheckBox checkBoxPlainPIN;
        private System.Windows.Forms.CheckBox checkBoxVeloAmount;
        private System.Windows.Forms.CheckBox checkBoxVeloInt;
        private System.Windows.Forms.CheckBox checkBoxVeloIntC;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxMagTracks;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxConsecP;
        private System.Windows.Forms.CheckBox checkBoxConsec;
        private System.Windows.Forms.CheckBox checkBoxDual;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBoxQN;
        private System.Windows.Forms.CheckBox checkBoxPSE;
        private System.Windows.Forms.CheckBox checkBoxConsecUpper;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox checkBoxPrePay;
		private System.Windows.Forms.CheckBox checkBoxOTA;
		private System.Windows.Forms.CheckBox checkBoxTap2;
		private System.Windows.Forms.CheckBox checkBoxConsumerCVM;
        /// <summary>
        /// Source of the initial values in the constructor and target of every SetVar in
        /// buttonOK_Click.
        /// </summary>
        private TclInterpreter tcl;

        /// <summary>
        /// Array positions are what get stored: a saved "L 2" means the third entry here, and
        /// comboBoxBrand_SelectedIndexChanged tests index 2 directly, so inserting or reordering
        /// entries changes the meaning of saved values.
        /// </summary>
        public static string[] gprBrand = new string[5] { "Visa", "Electron", "DPA", "PLUS", "Interlink" };
        /// <summary>
        /// comboBoxTerm_SelectedIndexChanged treats index 0 as contact; every other index takes its
        /// non-contact branch.
        /// </summary>
        public static string[] gprTechnology = new string[4] { "VSDC Contact", "qVSDC Online", "qVSDC Offline", "MSD" };
        /// <summary>
        /// Indices 0 and 1 are the range kept for contact, 2 and above for the others;
        /// comboBoxSpec_SelectedIndexChanged has cases only for 0 to 4, so index 5 leaves the
        /// dependent checkboxes as they were.
        /// </summary>
        public static string[] gprSpec = new string[6] { "VIS 1.4", "VIS 1.5", "VCPS 1.4.2", "VCPS 2.0.2", "VCPS 2.1","VMCPS 1.4" };
        /// <summary>
        /// Index 1 is the constructor's default when iCVV is unset.
        /// </summary>
        public static string[] gprCVV = new string[5] { "None", "iCVV", "MSD dCVV", "MSD iCVV", "MSD CVN 17" };

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose skips it.
        /// </summary>
        private IContainer components;
		private CheckBox checkBoxMultiApp;

        /// <summary>
        /// Lists are filled before any selection is set, since assigning SelectedIndex past the
        /// item count throws.
        /// </summary>
        public GPR_ICS(string title, TclInterpreter interp )
        {
            InitializeComponent();

            ApplicationID.Text = title;
            tcl = interp;

            comboBoxBrand.Items.AddRange( gprBrand );
            comboBoxTerm.Items.AddRange(gprTechnology);
            comboBoxSpec.Items.AddRange(gprSpec);
            comboBoxCVV.Items.AddRange(gprCVV);

            int i = 0;
            // Values look like "L 3": Substring(2) drops the letter and space. Two characters or
            // fewer keeps the default, a non-numeric rest makes TryParse leave i at 0, and an
            // index past the list end is reset to 0.
            string x = tcl.GetVar("visaBrand");
            if (x.Length > 2)
            {
                int.TryParse(x.Substring(2), out i);
                if (i >= comboBoxBrand.Items.Count) i = 0;
            }

            // Raises comboBoxBrand_SelectedIndexChanged before the other lists are loaded; for
            // index 2 it forces terminal, CVV and DA to 0 and disables them, and the loads below
            // then overwrite those selections while the controls stay disabled.
            comboBoxBrand.SelectedIndex = i;

            i = 0;
            x = tcl.GetVar("termType");
            if (x.Length > 2)
            {
                int.TryParse(x.Substring(2), out i);
                if (i >= comboBoxTerm.Items.Count) i = 0;
            }

            comboBoxTerm.SelectedIndex = i;			// will reset spec list if changed

			// Called directly because the event only fires on a change; if the brand handler
			// already set index 0 and the saved value is also 0, nothing would have fired. With
			// the spec list still at -1, a non-contact type moves it to 3 here before the saved
			// spec replaces it.
			this.comboBoxTerm_SelectedIndexChanged( null, null );

			i = 0;
			x = tcl.GetVar("vpvSpec");
			if (x.Length > 2)
			{
				int.TryParse(x.Substring(2), out i);
				if (i >= comboBoxSpec.Items.Count) i = 0;
			}

			// Assigned after the terminal handler, so the saved index wins over the range that
			// handler enforces; a contact terminal with a saved "L 4" keeps index 4.
			comboBoxSpec.SelectedIndex = i;

            // Default 1 selects iCVV, so an unset variable does not mean index 0 here.
            i = 1;
            x = tcl.GetVar("iCVV");
            if (x.Length > 2)
            {
                int.TryParse(x.Substring(2), out i);
                if (i >= comboBoxCVV.Items.Count) i = 0;
            }

            comboBoxCVV.SelectedIndex = i;

            i = 1;
            x = tcl.GetVar("magCheck");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // Any nonzero number checks the box; an unset magCheck leaves it checked.
            checkBoxMagTracks.Checked = i == 0 ? false : true;

            // Data Authentication
            i = 0;
            // These defaults give the mask 0|2|4 = 6, "DDA and CDA".
            int sda = 0, dda = 1, cda = 1;

            x = tcl.GetVar("daSDA");
            if (x.Length > 2) int.TryParse(x.Substring(2), out sda);

            x = tcl.GetVar("daDDA");
            if (x.Length > 2) int.TryParse(x.Substring(2), out dda);

            x = tcl.GetVar("daCDA");
            if (x.Length > 2) int.TryParse(x.Substring(2), out cda);

            // Packs the flags into the comboBoxDA index, whose items run bit 0 SDA, bit 1 DDA, bit
            // 2 CDA; sda=1, dda=0, cda=1 gives 1|0|4 = 5, "SDA and CDA". Flags other than 0 or 1
            // spill into other bits, and a result of 8 or more falls back to 0.
            i = sda | (dda << 1) | (cda << 2);
            if (i >= comboBoxDA.Items.Count) i = 0;

            comboBoxDA.SelectedIndex = i;

            // Encipherd Offline PIN supported
            i = 0;
            x = tcl.GetVar("pinE");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // Moving Checked off the designer's unchecked state raises
            // checkBoxEncPIN_CheckedChanged and enables PINKey; when pinE is 0 no event fires and
            // PINKey keeps its designer Enabled state.
            checkBoxEncPIN.Checked = i == 0 ? false : true;

            // Dedicated Offline PIN encryption key
            i = 0;
            x = tcl.GetVar("usePINKey");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxPINKey.Checked = i == 0 ? false : true;

            // Plaintext Offline PIN supported
            i = 1;
            x = tcl.GetVar("pinP");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // Defaults to checked; whether it can be edited is set by the terminal handler, not
            // here.
            checkBoxPlainPIN.Checked = i == 0 ? false : true;

            // Terminal supports VLP
            i = 0;
            x = tcl.GetVar("supportVLP");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxVLP.Checked = i == 0 ? false : true;

            // Terminal supports Currency Conversion
            i = 0;
            x = tcl.GetVar("currCon");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxCC.Checked = i == 0 ? false : true;

            // Consecutive Transaction velocity checking
            i = 1;
            x = tcl.GetVar("veloConsec");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // Defaults to checked, unlike the other velocity flags.
            checkBoxConsec.Checked = i == 0 ? false : true;

            i = 0;
            x = tcl.GetVar("veloConsecP");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxConsecP.Checked = i == 0 ? false : true;

			i = 0;
			x = tcl.GetVar("veloConsecUpper");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			checkBoxConsecUpper.Checked = i == 0 ? false : true;

			i = 0;
            x = tcl.GetVar("veloAmount");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxVeloAmount.Checked = i == 0 ? false : true;

            i = 0;
            x = tcl.GetVar("veloDual");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxDual.Checked = i == 0 ? false : true;

            i = 0;
            x = tcl.GetVar("veloInt");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxVeloInt.Checked = i == 0 ? false : true;

            i = 0;
            x = tcl.GetVar("veloIntC");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            checkBoxVeloIntC.Checked = i == 0 ? false : true;

            // Checking Settings
            i = 0;
            x = tcl.GetVar("onlineOnly");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // Its Enabled state is set by both the terminal and spec handlers, whichever ran last.
            checkBoxQN.Checked = i == 0 ? false : true;

            i = 1;
            x = tcl.GetVar("checkPSE");
            if (x.Length > 2) int.TryParse(x.Substring(2), out i);
            // For specs 2 to 4 the spec handler already forced this checked; a saved 0 here
            // unchecks it again while it stays disabled.
            checkBoxPSE.Checked = i == 0 ? false : true;

			i = 0;
			x = tcl.GetVar("multiapp");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			checkBoxMultiApp.Checked = i == 0 ? false : true;

			//
			// Mobile Specific
			//
			i = 1;
			x = tcl.GetVar("mobileCVM");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			// Consumer CVM defaults to checked; the other mobile flags default to unchecked.
			checkBoxConsumerCVM.Checked = i == 0 ? false : true;

			i = 0;
			x = tcl.GetVar("mobileIUP");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			checkBoxTap2.Checked = i == 0 ? false : true;

			i = 0;
			x = tcl.GetVar("mobileOTA");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			checkBoxOTA.Checked = i == 0 ? false : true;

			i = 0;
			x = tcl.GetVar("mobilePrePay");
			if (x.Length > 2) int.TryParse(x.Substring(2), out i);
			checkBoxPrePay.Checked = i == 0 ? false : true;

        }

        private void comboBoxTerm_SelectedIndexChanged(object sender, EventArgs e)
        {
			// Contact allows only specs 0 and 1, so a higher selection is pulled down to 1.
			if ( 0 == comboBoxTerm.SelectedIndex )	// contact
            {
                checkBoxPlainPIN.Enabled = true;
                checkBoxConsecP.Enabled = false;
				checkBoxQN.Enabled = false;
				if ( comboBoxSpec.SelectedIndex > 1 ) comboBoxSpec.SelectedIndex = 1;
            }
            else
            {
                checkBoxPlainPIN.Enabled = false;
                checkBoxConsecP.Enabled = true;
				checkBoxQN.Enabled = true;
				// Non-contact needs spec 2 or higher; anything lower, including -1, jumps to 3, so
				// contact with VIS 1.5 switched to qVSDC Online becomes VCPS 2.0.2. This
				// assignment raises comboBoxSpec_SelectedIndexChanged, which may change
				// checkBoxQN.Enabled again.
				if ( comboBoxSpec.SelectedIndex < 2 ) comboBoxSpec.SelectedIndex = 3;
			}
        }

        private void comboBoxSpec_SelectedIndexChanged(object sender, EventArgs e)
        {
			// Where PSE is disabled it is also forced checked, so the flag saved by buttonOK_Click
			// reads 1.
			switch ( comboBoxSpec.SelectedIndex )
			{
				case 0 :				// VIS 1.4
					checkBoxVLP.Enabled = true;
					checkBoxQN.Enabled = false;
					checkBoxPSE.Enabled = true;
					break;
				case 1 :				// VIS 1.5
					checkBoxVLP.Enabled = false;
					checkBoxQN.Enabled = false;
					checkBoxPSE.Enabled = true;
					break;
				case 2 :				// VCPS 1.4.2
					checkBoxVLP.Enabled = false;
					checkBoxQN.Enabled = false;
					checkBoxPSE.Enabled = false;
					checkBoxPSE.Checked = true;
					break;
				case 3 :				// VCPS 2.0.2
					checkBoxVLP.Enabled = true;
					checkBoxQN.Enabled = true;
					checkBoxPSE.Enabled = false;
					checkBoxPSE.Checked = true;
					break;
				case 4:				// VCPS 2.1
					checkBoxVLP.Enabled = true;
					checkBoxQN.Enabled = true;
					checkBoxPSE.Enabled = false;
					checkBoxPSE.Checked = true;
					break;
			}
		}

        private void checkBoxEncPIN_CheckedChanged(object sender, EventArgs e)
        {
            // Only Enabled follows EncPIN; the Checked value of PINKey is left alone and is still
            // saved.
            checkBoxPINKey.Enabled = checkBoxEncPIN.Checked;
        }

        /// <summary>
        /// Every control is saved, disabled ones included, so forced values such as PSE checked or
        /// the DPA zeros reach the interpreter.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The "L " prefix matches the two characters the constructor strips with Substring(2).
            tcl.SetVar("visaBrand", "L " + comboBoxBrand.SelectedIndex);
            tcl.SetVar("termType", "L " + comboBoxTerm.SelectedIndex);
            tcl.SetVar("vpvSpec", "L " + comboBoxSpec.SelectedIndex);
            tcl.SetVar("iCVV", "L " + comboBoxCVV.SelectedIndex);
            // Splits the DA index back into three flags, the inverse of the constructor's packing;
            // index 6 writes daSDA "C 0", daDDA "C 1", daCDA "C 1".
            int i = comboBoxDA.SelectedIndex;
            tcl.SetVar("daSDA", "C " + ((i&1) != 0 ? "1" : "0"));
            tcl.SetVar("daDDA", "C " + ((i&2) != 0 ? "1" : "0"));
            tcl.SetVar("daCDA", "C " + ((i&4) != 0 ? "1" : "0"));

            // Flags always go out as "C 1" or "C 0", whatever number was read in.
            tcl.SetVar("magCheck", "C " + (checkBoxMagTracks.Checked ? "1" : "0"));
            tcl.SetVar("pinE", "C " + (checkBoxEncPIN.Checked ? "1" : "0"));
            tcl.SetVar("usePINKey", "C " + (checkBoxPINKey.Checked ? "1" : "0"));
            tcl.SetVar("pinP", "C " + (checkBoxPlainPIN.Checked ? "1" : "0"));
            tcl.SetVar("supportVLP", "C " + (checkBoxVLP.Checked ? "1" : "0"));
            tcl.SetVar("currCon", "C " + (checkBoxCC.Checked ? "1" : "0"));
            tcl.SetVar("veloConsec", "C " + (checkBoxConsec.Checked ? "1" : "0"));
            tcl.SetVar("veloConsecP", "C " + (checkBoxConsecP.Checked ? "1" : "0"));
			tcl.SetVar("veloConsecUpper", "C " + (checkBoxConsecUpper.Checked ? "1" : "0"));
			tcl.SetVar("veloAmount", "C " + (checkBoxVeloAmount.Checked ? "1" : "0"));
            tcl.SetVar("veloDual", "C " + (checkBoxDual.Checked ? "1" : "0"));
            tcl.SetVar("veloInt", "C " + (checkBoxVeloInt.Checked ? "1" : "0"));
            tcl.SetVar("veloIntC", "C " + (checkBoxVeloIntC.Checked ? "1" : "0"));
			tcl.SetVar("onlineOnly", "C " + (checkBoxQN.Checked ? "1" : "0"));
            tcl.SetVar("checkPSE", "C " + (checkBoxPSE.Checked ? "1" : "0"));
			tcl.SetVar("multiapp", "C " + (checkBoxMultiApp.Checked ? "1" : "0"));
			tcl.SetVar("mobileCVM", "C " + (checkBoxConsumerCVM.Checked ? "1" : "0"));
			tcl.SetVar("mobileIUP", "C " + (checkBoxTap2.Checked ? "1" : "0"));
			tcl.SetVar("mobileOTA", "C " + (checkBoxOTA.Checked ? "1" : "0"));
			tcl.SetVar("mobilePrePay", "C " + (checkBoxPrePay.Checked ? "1" : "0"));

            // Setting DialogResult before Close lets a caller that used ShowDialog tell OK from
            // Cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // No SetVar calls here, so the interpreter's variables are left as this form found
            // them.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void comboBoxBrand_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 2 in gprBrand locks four controls at their first or cleared value; other
            // brands only unlock them and leave their selections as set.
            if (comboBoxBrand.SelectedIndex == 2)
            {
                comboBoxTerm.SelectedIndex = 0;
                comboBoxTerm.Enabled = false;
                comboBoxCVV.SelectedIndex = 0;
                comboBoxCVV.Enabled = false;
                comboBoxDA.SelectedIndex = 0;
                comboBoxDA.Enabled = false;
                checkBoxMagTracks.Checked = false;
                checkBoxMagTracks.Enabled = false;
            }
            else
            {
                comboBoxTerm.Enabled = true;
                comboBoxCVV.Enabled = true;
                comboBoxDA.Enabled = true;
                checkBoxMagTracks.Enabled = true;
            }
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is null here, so only the base disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GPR_ICS));
            this.comboBoxBrand = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxTerm = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxCVV = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxSpec = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ApplicationID = new System.Windows.Forms.Label();
            this.comboBoxDA = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxEncPIN = new System.Windows.Forms.CheckBox();
            this.checkBoxPINKey = new System.Windows.Forms.CheckBox();
            this.checkBoxVLP = new System.Windows.Forms.CheckBox();
            this.checkBoxCC = new System.Windows.Forms.CheckBox();
            this.checkBoxPlainPIN = new System.Windows.Forms.CheckBox();
            this.checkBoxVeloAmount = new System.Windows.Forms.CheckBox();
            this.checkBoxVeloInt = new System.Windows.Forms.CheckBox();
            this.checkBoxVeloIntC = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxMagTracks = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxConsecUpper = new System.Windows.Forms.CheckBox();
            this.checkBoxDual = new System.Windows.Forms.CheckBox();
            this.checkBoxConsecP = new System.Windows.Forms.CheckBox();
            this.checkBoxConsec = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxQN = new System.Windows.Forms.CheckBox();
            this.checkBoxPSE = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.checkBoxPrePay = new System.Windows.Forms.CheckBox();
            this.checkBoxOTA = new System.Windows.Forms.CheckBox();
            this.checkBoxTap2 = new System.Windows.Forms.CheckBox();
            this.checkBoxConsumerCVM = new System.Windows.Forms.CheckBox();
            this.checkBoxMultiApp = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxBrand
            // 
            this.comboBoxBrand.FormattingEnabled = true;
            this.comboBoxBrand.Location = new System.Drawing.Point(262, 49);
            this.comboBoxBrand.Name = "comboBoxBrand";
            this.comboBoxBrand.Size = new System.Drawing.Size(223, 21);
            this.comboBoxBrand.TabIndex = 0;
            this.comboBoxBrand.SelectedIndexChanged += new System.EventHandler(this.comboBoxBrand_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Product Brand";
            // 
            // comboBoxTerm
            // 
            this.comboBoxTerm.FormattingEnabled = true;
            this.comboBoxTerm.Location = new System.Drawing.Point(262, 76);
            this.comboBoxTerm.Name = "comboBoxTerm";
            this.comboBoxTerm.Size = new System.Drawing.Size(223, 21);
            this.comboBoxTerm.TabIndex = 2;
            this.comboBoxTerm.SelectedIndexChanged += new System.EventHandler(this.comboBoxTerm_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Terminal Type / Program";
            // 
            // comboBoxCVV
            // 
            this.comboBoxCVV.FormattingEnabled = true;
            this.comboBoxCVV.Location = new System.Drawing.Point(262, 130);
            this.comboBoxCVV.Name = "comboBoxCVV";
            this.comboBoxCVV.Size = new System.Drawing.Size(223, 21);
            this.comboBoxCVV.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 138);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "CVV Variant Support";
            // 
            // comboBoxSpec
            // 
            this.comboBoxSpec.FormattingEnabled = true;
            this.comboBoxSpec.Location = new System.Drawing.Point(262, 103);
            this.comboBoxSpec.Name = "comboBoxSpec";
            this.comboBoxSpec.Size = new System.Drawing.Size(223, 21);
            this.comboBoxSpec.TabIndex = 8;
            this.comboBoxSpec.SelectedIndexChanged += new System.EventHandler(this.comboBoxSpec_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Specification";
            // 
            // ApplicationID
            // 
            this.ApplicationID.Location = new System.Drawing.Point(19, 9);
            this.ApplicationID.Name = "ApplicationID";
            this.ApplicationID.Size = new System.Drawing.Size(446, 23);
            this.ApplicationID.TabIndex = 10;
            this.ApplicationID.Text = "label6";
            this.ApplicationID.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // comboBoxDA
            // 
            this.comboBoxDA.FormattingEnabled = true;
            this.comboBoxDA.Items.AddRange(new object[] {
            "None",
            "SDA Only",
            "DDA Only",
            "SDA and DDA",
            "CDA Only",
            "SDA and CDA",
            "DDA and CDA",
            "SDA, DDA & CDA"});
            this.comboBoxDA.Location = new System.Drawing.Point(262, 157);
            this.comboBoxDA.Name = "comboBoxDA";
            this.comboBoxDA.Size = new System.Drawing.Size(223, 21);
            this.comboBoxDA.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 165);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(134, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Offline Data Authentication";
            // 
            // checkBoxEncPIN
            // 
            this.checkBoxEncPIN.AutoSize = true;
            this.checkBoxEncPIN.Location = new System.Drawing.Point(6, 43);
            this.checkBoxEncPIN.Name = "checkBoxEncPIN";
            this.checkBoxEncPIN.Size = new System.Drawing.Size(189, 17);
            this.checkBoxEncPIN.TabIndex = 13;
            this.checkBoxEncPIN.Text = "Offline Enciphered PIN  Supported";
            this.checkBoxEncPIN.UseVisualStyleBackColor = true;
            this.checkBoxEncPIN.CheckedChanged += new System.EventHandler(this.checkBoxEncPIN_CheckedChanged);
            // 
            // checkBoxPINKey
            // 
            this.checkBoxPINKey.AutoSize = true;
            this.checkBoxPINKey.Location = new System.Drawing.Point(6, 63);
            this.checkBoxPINKey.Name = "checkBoxPINKey";
            this.checkBoxPINKey.Size = new System.Drawing.Size(185, 17);
            this.checkBoxPINKey.TabIndex = 15;
            this.checkBoxPINKey.Text = "Dedicated PIN Encipherment Key";
            this.checkBoxPINKey.UseVisualStyleBackColor = true;
            // 
            // checkBoxVLP
            // 
            this.checkBoxVLP.AutoSize = true;
            this.checkBoxVLP.Location = new System.Drawing.Point(15, 19);
            this.checkBoxVLP.Name = "checkBoxVLP";
            this.checkBoxVLP.Size = new System.Drawing.Size(98, 17);
            this.checkBoxVLP.TabIndex = 17;
            this.checkBoxVLP.Text = "VLP Supported";
            this.checkBoxVLP.UseVisualStyleBackColor = true;
            // 
            // checkBoxCC
            // 
            this.checkBoxCC.AutoSize = true;
            this.checkBoxCC.Location = new System.Drawing.Point(15, 63);
            this.checkBoxCC.Name = "checkBoxCC";
            this.checkBoxCC.Size = new System.Drawing.Size(176, 17);
            this.checkBoxCC.TabIndex = 21;
            this.checkBoxCC.Text = "Currency Conversion Supported";
            this.checkBoxCC.UseVisualStyleBackColor = true;
            // 
            // checkBoxPlainPIN
            // 
            this.checkBoxPlainPIN.AutoSize = true;
            this.checkBoxPlainPIN.Location = new System.Drawing.Point(6, 20);
            this.checkBoxPlainPIN.Name = "checkBoxPlainPIN";
            this.checkBoxPlainPIN.Size = new System.Drawing.Size(172, 17);
            this.checkBoxPlainPIN.TabIndex = 23;
            this.checkBoxPlainPIN.Text = "Offline Plaintext PIN Supported";
            this.checkBoxPlainPIN.UseVisualStyleBackColor = true;
            // 
            // checkBoxVeloAmount
            // 
            this.checkBoxVeloAmount.AutoSize = true;
            this.checkBoxVeloAmount.Location = new System.Drawing.Point(10, 90);
            this.checkBoxVeloAmount.Name = "checkBoxVeloAmount";
            this.checkBoxVeloAmount.Size = new System.Drawing.Size(65, 17);
            this.checkBoxVeloAmount.TabIndex = 25;
            this.checkBoxVeloAmount.Text = "Amount ";
            this.checkBoxVeloAmount.UseVisualStyleBackColor = true;
            // 
            // checkBoxVeloInt
            // 
            this.checkBoxVeloInt.AutoSize = true;
            this.checkBoxVeloInt.Location = new System.Drawing.Point(10, 110);
            this.checkBoxVeloInt.Name = "checkBoxVeloInt";
            this.checkBoxVeloInt.Size = new System.Drawing.Size(84, 17);
            this.checkBoxVeloInt.TabIndex = 27;
            this.checkBoxVeloInt.Text = "International";
            this.checkBoxVeloInt.UseVisualStyleBackColor = true;
            // 
            // checkBoxVeloIntC
            // 
            this.checkBoxVeloIntC.AutoSize = true;
            this.checkBoxVeloIntC.Location = new System.Drawing.Point(10, 133);
            this.checkBoxVeloIntC.Name = "checkBoxVeloIntC";
            this.checkBoxVeloIntC.Size = new System.Drawing.Size(126, 17);
            this.checkBoxVeloIntC.TabIndex = 29;
            this.checkBoxVeloIntC.Text = "International Country ";
            this.checkBoxVeloIntC.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(410, 505);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 33;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(15, 505);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 34;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxMagTracks
            // 
            this.checkBoxMagTracks.AutoSize = true;
            this.checkBoxMagTracks.Location = new System.Drawing.Point(15, 86);
            this.checkBoxMagTracks.Name = "checkBoxMagTracks";
            this.checkBoxMagTracks.Size = new System.Drawing.Size(145, 17);
            this.checkBoxMagTracks.TabIndex = 35;
            this.checkBoxMagTracks.Text = "Magnetic Tracks Present";
            this.checkBoxMagTracks.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxConsecUpper);
            this.groupBox1.Controls.Add(this.checkBoxDual);
            this.groupBox1.Controls.Add(this.checkBoxConsecP);
            this.groupBox1.Controls.Add(this.checkBoxConsec);
            this.groupBox1.Controls.Add(this.checkBoxVeloIntC);
            this.groupBox1.Controls.Add(this.checkBoxVeloAmount);
            this.groupBox1.Controls.Add(this.checkBoxVeloInt);
            this.groupBox1.Location = new System.Drawing.Point(15, 293);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(226, 188);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Card Velocity Checking";
            // 
            // checkBoxConsecUpper
            // 
            this.checkBoxConsecUpper.AutoSize = true;
            this.checkBoxConsecUpper.Location = new System.Drawing.Point(10, 67);
            this.checkBoxConsecUpper.Name = "checkBoxConsecUpper";
            this.checkBoxConsecUpper.Size = new System.Drawing.Size(205, 17);
            this.checkBoxConsecUpper.TabIndex = 33;
            this.checkBoxConsecUpper.Text = "Consecutive Transactions Upper Limit";
            this.checkBoxConsecUpper.UseVisualStyleBackColor = true;
            // 
            // checkBoxDual
            // 
            this.checkBoxDual.AutoSize = true;
            this.checkBoxDual.Location = new System.Drawing.Point(10, 156);
            this.checkBoxDual.Name = "checkBoxDual";
            this.checkBoxDual.Size = new System.Drawing.Size(93, 17);
            this.checkBoxDual.TabIndex = 32;
            this.checkBoxDual.Text = "Dual Currency";
            this.checkBoxDual.UseVisualStyleBackColor = true;
            // 
            // checkBoxConsecP
            // 
            this.checkBoxConsecP.AutoSize = true;
            this.checkBoxConsecP.Location = new System.Drawing.Point(10, 44);
            this.checkBoxConsecP.Name = "checkBoxConsecP";
            this.checkBoxConsecP.Size = new System.Drawing.Size(213, 17);
            this.checkBoxConsecP.TabIndex = 31;
            this.checkBoxConsecP.Text = "Consecutive Transactions (Contactless)";
            this.checkBoxConsecP.UseVisualStyleBackColor = true;
            // 
            // checkBoxConsec
            // 
            this.checkBoxConsec.AutoSize = true;
            this.checkBoxConsec.Location = new System.Drawing.Point(10, 23);
            this.checkBoxConsec.Name = "checkBoxConsec";
            this.checkBoxConsec.Size = new System.Drawing.Size(195, 17);
            this.checkBoxConsec.TabIndex = 30;
            this.checkBoxConsec.Text = "Consecutive Transactions (Contact)";
            this.checkBoxConsec.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBoxEncPIN);
            this.groupBox2.Controls.Add(this.checkBoxPINKey);
            this.groupBox2.Controls.Add(this.checkBoxPlainPIN);
            this.groupBox2.Location = new System.Drawing.Point(15, 195);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(226, 92);
            this.groupBox2.TabIndex = 37;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "CVM";
            // 
            // checkBoxQN
            // 
            this.checkBoxQN.AutoSize = true;
            this.checkBoxQN.Location = new System.Drawing.Point(15, 39);
            this.checkBoxQN.Name = "checkBoxQN";
            this.checkBoxQN.Size = new System.Drawing.Size(80, 17);
            this.checkBoxQN.TabIndex = 38;
            this.checkBoxQN.Text = "Online Only";
            this.checkBoxQN.UseVisualStyleBackColor = true;
            // 
            // checkBoxPSE
            // 
            this.checkBoxPSE.AutoSize = true;
            this.checkBoxPSE.Location = new System.Drawing.Point(15, 109);
            this.checkBoxPSE.Name = "checkBoxPSE";
            this.checkBoxPSE.Size = new System.Drawing.Size(99, 17);
            this.checkBoxPSE.TabIndex = 39;
            this.checkBoxPSE.Text = "PSE Supported";
            this.checkBoxPSE.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.checkBoxMultiApp);
            this.groupBox3.Controls.Add(this.checkBoxVLP);
            this.groupBox3.Controls.Add(this.checkBoxPSE);
            this.groupBox3.Controls.Add(this.checkBoxQN);
            this.groupBox3.Controls.Add(this.checkBoxCC);
            this.groupBox3.Controls.Add(this.checkBoxMagTracks);
            this.groupBox3.Location = new System.Drawing.Point(247, 195);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(238, 159);
            this.groupBox3.TabIndex = 40;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "General Options";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.checkBoxPrePay);
            this.groupBox4.Controls.Add(this.checkBoxOTA);
            this.groupBox4.Controls.Add(this.checkBoxTap2);
            this.groupBox4.Controls.Add(this.checkBoxConsumerCVM);
            this.groupBox4.Location = new System.Drawing.Point(247, 360);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(238, 121);
            this.groupBox4.TabIndex = 41;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Mobile Device Specific";
            // 
            // checkBoxPrePay
            // 
            this.checkBoxPrePay.AutoSize = true;
            this.checkBoxPrePay.Location = new System.Drawing.Point(15, 98);
            this.checkBoxPrePay.Name = "checkBoxPrePay";
            this.checkBoxPrePay.Size = new System.Drawing.Size(118, 17);
            this.checkBoxPrePay.TabIndex = 3;
            this.checkBoxPrePay.Text = "Pre-Paid Supported";
            this.checkBoxPrePay.UseVisualStyleBackColor = true;
            // 
            // checkBoxOTA
            // 
            this.checkBoxOTA.AutoSize = true;
            this.checkBoxOTA.Location = new System.Drawing.Point(15, 75);
            this.checkBoxOTA.Name = "checkBoxOTA";
            this.checkBoxOTA.Size = new System.Drawing.Size(207, 17);
            this.checkBoxOTA.TabIndex = 2;
            this.checkBoxOTA.Text = "Over The Air Issuer Update Supported";
            this.checkBoxOTA.UseVisualStyleBackColor = true;
            // 
            // checkBoxTap2
            // 
            this.checkBoxTap2.AutoSize = true;
            this.checkBoxTap2.Location = new System.Drawing.Point(15, 52);
            this.checkBoxTap2.Name = "checkBoxTap2";
            this.checkBoxTap2.Size = new System.Drawing.Size(187, 17);
            this.checkBoxTap2.TabIndex = 1;
            this.checkBoxTap2.Text = "2nd Tap Issuer Update Supported";
            this.checkBoxTap2.UseVisualStyleBackColor = true;
            // 
            // checkBoxConsumerCVM
            // 
            this.checkBoxConsumerCVM.AutoSize = true;
            this.checkBoxConsumerCVM.Location = new System.Drawing.Point(15, 29);
            this.checkBoxConsumerCVM.Name = "checkBoxConsumerCVM";
            this.checkBoxConsumerCVM.Size = new System.Drawing.Size(188, 17);
            this.checkBoxConsumerCVM.TabIndex = 0;
            this.checkBoxConsumerCVM.Text = "Consumer Device CVM Supported";
            this.checkBoxConsumerCVM.UseVisualStyleBackColor = true;
            // 
            // checkBoxMultiApp
            // 
            this.checkBoxMultiApp.AutoSize = true;
            this.checkBoxMultiApp.Location = new System.Drawing.Point(15, 132);
            this.checkBoxMultiApp.Name = "checkBoxMultiApp";
            this.checkBoxMultiApp.Size = new System.Drawing.Size(166, 17);
            this.checkBoxMultiApp.TabIndex = 40;
            this.checkBoxMultiApp.Text = "Multiple Payment Applications";
            this.checkBoxMultiApp.UseVisualStyleBackColor = true;
            // 
            // GPR_ICS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(497, 540);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.comboBoxDA);
            this.Controls.Add(this.ApplicationID);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBoxSpec);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxCVV);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxTerm);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxBrand);
            this.Name = "GPR_ICS";
            this.Text = "GPR ICS Informarion";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

	}
}
