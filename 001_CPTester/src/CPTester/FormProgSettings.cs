/*
 * A tabbed settings dialog that copies program-wide settings from FormMain.mGenSetAccess into its
 * controls, keeps related controls consistent through change handlers, and writes everything back
 * when the user confirms Save. The constructor lists the language files and autosave choices, then
 * calls LoadGeneralSettings, then applies the masking dependencies, and finally clears startingUp.
 * Folder and file path edits are held in the newFolderPath and newFileDefinition arrays by the
 * Apply buttons and written only by buttonOK_Click, which skips null slots. buttonOK_Click also
 * packs privacy, password and encryption flags into integer bitmasks that LoadGeneralSettings
 * unpacks. It pushes some values into FormMain.tcl variables and may switch the card database
 * through ChangeDatabase.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Closing goes through buttonOK_Click and buttonCancel_Click, and each one asks for
	/// confirmation first; both buttons also carry designer DialogResult values, so a refusal has
	/// to reset DialogResult to None to keep the modal dialog open.
	/// </summary>
	public class FormProgSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.FolderBrowserDialog folderDialog;
		private System.Windows.Forms.CheckBox checkBoxLivery;
		private System.Windows.Forms.CheckBox checkBoxLastProfile;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.CheckBox multiLineCheck;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numericUpDownUsagePurge;
		private System.Windows.Forms.TextBox textBoxDefaulProfile;
		private System.Windows.Forms.Button buttonProfile;
		private System.Windows.Forms.CheckBox checkBoxMaskAcc;
		private System.Windows.Forms.CheckBox checkBoxHidePerso;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox checkBoxHideWarnings;
		private System.Windows.Forms.NumericUpDown numericUpDownCardPurge;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox checkBoxNoHyperlinks;
		private System.Windows.Forms.TabControl tabControlSettings;
		private System.Windows.Forms.TabPage tabPageGeneral;
		private System.Windows.Forms.TabPage tabPageSecurity;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox checkBoxNumeric;
		private System.Windows.Forms.CheckBox checkBoxLowerCase;
		private System.Windows.Forms.CheckBox checkBoxUpperCase;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown numericUpDownNoRepeat;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown numericUpDownPassLength;
		private System.Windows.Forms.NumericUpDown numericUpDownChangePeriod;
		private System.Windows.Forms.CheckBox checkBoxForceChange;
		private System.Windows.Forms.CheckBox checkBoxWeak;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox checkBoxSpecial;
		private System.Windows.Forms.CheckBox checkBoxAlpha;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.NumericUpDown numericUpDownDeleteInactive;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown numericUpDownLoginRetries;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label14;
		/// <summary>
		/// Minutes a user is suspended after a login failure, saved as PASSWORDS Suspend; the
		/// designer range is 0 to 120.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox textBoxRegexp;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox textBoxForbiddenFile;
		private System.Windows.Forms.CheckBox checkBoxAutoBIN;
		private System.Windows.Forms.CheckBox checkBoxMaskSummary;
		private System.Windows.Forms.Label label16;
		/// <summary>
		/// Days to keep batch data, saved as BatchPurgeTime; the designer range is 0 to 365.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkShutDown;
		private System.Windows.Forms.CheckBox checkLogOff;
		private System.Windows.Forms.CheckBox checkClearScreen;
		/// <summary>
		/// Clear-screen minutes, saved as ClearTime; the designer maximum is 60.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown2;
		/// <summary>
		/// Log-off minutes, saved as LogOffTime; the designer maximum is 60.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown3;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.NumericUpDown numericUpDownPANBegin;
		private System.Windows.Forms.NumericUpDown numericUpDownPANEnd;
		private System.Windows.Forms.CheckBox checkBoxExpiryMask;
		private System.Windows.Forms.CheckBox checkBoxMaskEffective;
		private System.Windows.Forms.CheckBox checkBoxSuppressWarn;
		private System.Windows.Forms.TabPage tabPageLogin;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.CheckBox checkBoxKillOnShutdown;
		private System.Windows.Forms.CheckBox checkBoxKillOnTimeout;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.NumericUpDown numericUpDownCloseWait;
		private System.Windows.Forms.NumericUpDown numericUpDownTimeCard;
		private System.Windows.Forms.CheckBox checkBoxImmediateLogin;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.ComboBox comboBoxAutoSave;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.CheckBox checkBoxEncryptCards;
		private System.Windows.Forms.CheckBox checkBoxEncryptIndex;
		private System.Windows.Forms.Label labelDBase;
		private System.Windows.Forms.ComboBox comboBoxDBase;
		private System.Windows.Forms.TextBox dbaseInfo4;
		private System.Windows.Forms.TextBox dbaseInfo3;
		private System.Windows.Forms.TextBox dbaseInfo2;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.TextBox dbaseInfo1;
		private System.Windows.Forms.CheckBox checkBoxAutoUpdate;
		private System.Windows.Forms.Button buttonFolderApply;
		private System.Windows.Forms.Button buttonFolderBrowse;
		private System.Windows.Forms.TextBox textBoxFolderPath;
		private System.Windows.Forms.ComboBox comboBoxFolders;
		private System.Windows.Forms.Label labelFolderSelect;
		private System.Windows.Forms.Button buttonFilesBrowse;
		/// <summary>
		/// Holds the path for whichever entry is selected in comboBoxFiles.
		/// </summary>
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button buttonFilesApply;
		private System.Windows.Forms.Label labelFileSelection;
		private System.Windows.Forms.ComboBox comboBoxFiles;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxLanguage;
		private System.Windows.Forms.CheckBox checkBoxSortTables;
		private System.Windows.Forms.CheckBox checkBoxPCI_Combo;
		private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button button_PCI_Security;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.ComboBox comboBoxReportType;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.ComboBox comboBoxWinLogin;
		private System.Windows.Forms.TabPage tabPageRemoteFiles;
		private System.Windows.Forms.CheckBox checkBoxGoButton;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.TextBox textBoxImportedScenarios;
		private System.Windows.Forms.TabPage tagReport;
		private System.Windows.Forms.CheckBox checkBoxLog;
		private System.Windows.Forms.CheckBox checkBoxdetailstree;
		private System.Windows.Forms.CheckBox checkBoxNoPDF;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.CheckBox checkBoxXMLRep;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.CheckBox checkBoxMaskCN;

        /// <summary>
        /// Stays true until the constructor has loaded everything;
        /// comboBoxDBase_SelectedIndexChanged asks for confirmation only after this is false.
        /// </summary>
        bool startingUp = true;

		/// <summary>
		/// When true, the folder browse handlers start at My Computer instead of the Desktop.
		/// </summary>
		private bool cptLite;
		/// <summary>
		/// Full path of the startup scenario. It is read in the constructor, replaced only by
		/// buttonProfile_Click, and written back by buttonOK_Click even when unchanged.
		/// </summary>
		private string defaultProfile;
		/// <summary>
		/// Staged folder paths indexed by comboBoxFolders.SelectedIndex. A null slot means nothing
		/// was applied, so buttonOK_Click leaves that stored setting as it is.
		/// </summary>
		private string[] newFolderPath;
		/// <summary>
		/// Staged file paths indexed by comboBoxFiles.SelectedIndex: 0 users file, 1 public keys, 2
		/// shortcuts. Null means not applied.
		/// </summary>
		private string[] newFileDefinition;
		/// <summary>
		/// Paths of the language text files. Entry i is shown at comboBoxLanguage index i + 1,
		/// because index 0 is the Windows-setting choice.
		/// </summary>
		private string [] languageFiles;

        public FormProgSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		
			// buttonOK_Click saves this value unconditionally, so it must be loaded before the
			// dialog can be confirmed.
			defaultProfile = FormMain.mGenSetAccess.GetDefaultProfile();

			// The order of insertion defines the stored AutoSaveEnabled number, because
			// buttonOK_Click saves SelectedIndex. LoadGeneralSettings selects by that number, so
			// these three items must exist before it runs.
			comboBoxAutoSave.Items.Add (FormMain.lang.GetMessage(453)); // don't save
			comboBoxAutoSave.Items.Add (FormMain.lang.GetMessage(193)); // pass
			comboBoxAutoSave.Items.Add (FormMain.lang.GetMessage(192)); // fail also

			// Sizes match the switch cases in buttonOK_Click: seven folder slots (0 to 6) and
			// three file slots (0 to 2).
			newFolderPath = new string [7];
			newFileDefinition = new string [3];

		
			// Index 0 maps to the stored value Auto; the language files follow from index 1.
			comboBoxLanguage.Items.Add ("Use Windows Language Setting");
			languageFiles = Directory.GetFiles (FormMain.m_sAppPath, "??text.txt");
			int lang_index = -1;
			for (int i = 0 ; i < languageFiles.Length ; i++)
				{
				// Only the first line of each file is read, and it supplies the display name.
				StreamReader sr = File.OpenText (languageFiles [i]);
				string language = sr.ReadLine ();
				sr.Close ();

				// The text after the first five characters is taken and '|' is trimmed from both
				// ends; for example, a first line "ABCDE|English|" shows as "English".
				comboBoxLanguage.Items.Add (language.Substring (5).Trim (new char [] {'|'}));
				// The first two characters of the file name are compared with message 0 of the
				// current language to find the scheme in use.
				if (Path.GetFileName (languageFiles [i]).Substring (0,2) == FormMain.lang.GetMessage (0)) // which scheme is current
					lang_index = i;					
				}

			// If no file matched, lang_index is still -1 and the selection becomes 0.
			// LoadGeneralSettings may then override this with the stored Language value.
			comboBoxLanguage.SelectedIndex = lang_index + 1;

			LoadGeneralSettings ();
			// Called directly because LoadGeneralSettings sets the mask boxes only to true. With
			// no privacy bit stored, no CheckedChanged event fires, and this call is what disables
			// the dependent masking controls.
			checkBoxMaskAcc_CheckedChanged (null, null); // set password masking dependencies

            // From here on, database combo changes are treated as user actions.
            startingUp = false;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			DialogResult dresult;
			

			// Answering No sets DialogResult to None, so the OK button's designer DialogResult
			// does not close the dialog and nothing is written.
			dresult = MessageBox.Show ("Are you sure you want to save changes?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (dresult == DialogResult.No) 
				{
				this.DialogResult = DialogResult.None;
				return;
				}

			// save the general settings
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "LogOffEnabled", checkLogOff.Checked ? "1" : "0", false);
			// numericUpDown3 is paired with LogOffTime and numericUpDown2 with ClearTime, the same
			// pairing used in LoadGeneralSettings.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "LogOffTime", numericUpDown3.Value.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "ClearEnabled", checkClearScreen.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "ClearTime", numericUpDown2.Value.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "ShutDownEnabled", checkShutDown.Checked ? "1" : "0", false);
			// Stores the combo index, 0 to 2, in the order the constructor added the items.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "AutoSaveEnabled", comboBoxAutoSave.SelectedIndex.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "AutoSaveByBIN", checkBoxAutoBIN.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "HideWarnings", checkBoxHideWarnings.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "SuppressWarn", checkBoxSuppressWarn.Checked ? "1" : "0", false);
			// Stored inverted: a checked box writes 0, and LoadGeneralSettings checks the box when
			// it reads 0.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "AutoUpdate", checkBoxAutoUpdate.Checked ? "0" : "1", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "UseGoButton", checkBoxGoButton.Checked ? "1" : "0", false);
			// Report options go to their own PDFReport and XmlReport sections rather than GENERAL.
			FormMain.mGenSetAccess.SetConfigString ("PDFReport", "IncludeTree", checkBoxdetailstree.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("PDFReport", "IncludeLog", checkBoxLog.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString("PDFReport", "NoPDF", checkBoxNoPDF.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString("XmlReport", "GenerateReport", checkBoxXMLRep.Checked ? "1" : "0", false);
		
			// Only slots filled by buttonFolderApply_Click are non-null, so folder entries the
			// user never applied keep their stored values.
			for (int i = 0 ; i < newFolderPath.Length ; i++)
				{
				if (newFolderPath [i] != null)	// something was applied
					{
					switch (i)
						{
						case 0:
							FormMain.mGenSetAccess.SetDefaultProfileDirectory (newFolderPath [i], false);
							break;
						case 1:
							FormMain.mGenSetAccess.SetConfigString ("PATHS", "CardData", newFolderPath [i], false);
							break;
						case 2:
							FormMain.mGenSetAccess.SetConfigString ("PATHS", "Specs", newFolderPath [i], false);
							// The spec path also takes effect at once in FormMain.m_sSpecPath. The
							// value Local, or a folder that does not exist, falls back to the
							// specs folder under the application path, while the config keeps the
							// text as entered.
							FormMain.m_sSpecPath = newFolderPath [i];
							if (FormMain.m_sSpecPath == "Local" || !new DirectoryInfo(FormMain.m_sSpecPath).Exists)
								FormMain.m_sSpecPath = FormMain.m_sAppPath + "\\specs";
							break;
						case 3:
							FormMain.mGenSetAccess.SetConfigString ("PATHS", "Liveries", newFolderPath [i], false);
							break;
						case 4:
							FormMain.mGenSetAccess.SetDefaultImageDir(newFolderPath [i], false);
							break;
						case 5:
							FormMain.mGenSetAccess.SetConfigString ("GENERAL", "ReportFolder", newFolderPath [i], false);
							break;
						case 6:
							FormMain.mGenSetAccess.SetConfigString ("GENERAL", "p_import", newFolderPath [i], false);
							break;
						}
					
					}
				}		

			// Works like the folder loop: only slots staged by buttonFilesApply_Click are written.
			for (int i = 0 ; i < newFileDefinition.Length ; i++)
				{
				if (newFileDefinition [i] != null)
					{
					switch (i)
						{
						case 0:
							FormMain.mGenSetAccess.SetConfigString("PATHS", "UserFile", newFileDefinition [i], false);
							break;
						case 1:
							FormMain.mGenSetAccess.SetConfigString("PATHS", "Pubkeys", newFileDefinition [i], false);
							break;
						case 2:
							FormMain.mGenSetAccess.SetConfigString("PATHS", "Shortcuts", newFileDefinition [i], false);
							break;
						}
						
					}				
				}


			// Stored as a letter, M for multi-line and S otherwise; LoadGeneralSettings checks the
			// box only for M.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "StageTabs", multiLineCheck.Checked ? "M" : "S", false);
			// An unchecked box stores Button1; LoadGeneralSettings checks the box only when the
			// stored value is Last.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "InitialProfile", checkBoxLastProfile.Checked ? "Last" : "Button1", false);

			FormMain.mGenSetAccess.SetConfigString ("PrintOptions", "ShowLivery", checkBoxLivery.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "UsagePurge", numericUpDownUsagePurge.Value.ToString (), false);
			FormMain.mGenSetAccess.SetDefaultProfile (defaultProfile, false);

			FormMain.mGenSetAccess.SetConfigString ("Database", "Info1", dbaseInfo1.Text, false);
			FormMain.mGenSetAccess.SetConfigString ("Database", "Info2", dbaseInfo2.Text, false);
			FormMain.mGenSetAccess.SetConfigString ("Database", "Info3", dbaseInfo3.Text, false);
			FormMain.mGenSetAccess.SetConfigString ("Database", "Info4", dbaseInfo4.Text, false);

			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "impscen", textBoxImportedScenarios.Text, false);
			// The imported-scenarios folder name is also applied to the running FormMain instance
			// straight away, not just stored.
			FormMain.currentInstance.importedProfileFolder = textBoxImportedScenarios.Text;

			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "BatchPurgeTime", numericUpDown4.Value.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "CardPurgeTime", numericUpDownCardPurge.Value.ToString (), false);

			// Builds the Privacy bitmask. Bit 1 (mask account numbers) and bit 2 (hide all
			// personal data) exclude each other, and masking wins this test. Bits 8, 16 and 32 add
			// expiry, effective-date and cardholder-name masking, and bit 4 marks summary-only.
			// Example: mask account plus expiry plus summary-only gives 1 | 8 | 4 = 13.
			int privacy = 0;
			if (checkBoxMaskAcc.Checked)
				privacy = 1;
			else if (checkBoxHidePerso.Checked)
				privacy = 2;
			
			// Each optional mask sets its bit and also sets a matching tcl variable to "1" or "0",
			// so the variables follow the saved choice.
			if (checkBoxExpiryMask.Checked)
				{
				privacy |= 8;
				FormMain.tcl.SetVar ("maskExpiry", "1");
				}
			else
				FormMain.tcl.SetVar ("maskExpiry", "0");
		
			if (checkBoxMaskEffective.Checked)
				{
				privacy |= 16;
				FormMain.tcl.SetVar ("maskEffective", "1");
				}
			else
				FormMain.tcl.SetVar ("maskEffective", "0");

			if (checkBoxMaskCN.Checked)
				{
				privacy |= 32;
				FormMain.tcl.SetVar ("maskCardholderName", "1");
				}
			else
				FormMain.tcl.SetVar ("maskCardholderName", "0");
			
			// Summary-only counts only when some privacy bit is already set. With privacy 0, the
			// box is ignored and maskSummaryOnly becomes "0".
			if (privacy != 0 && checkBoxMaskSummary.Checked)
				{
				privacy |= 4;	// check at printing time
				FormMain.tcl.SetVar ("maskSummaryOnly", "1");
				}
			else
				FormMain.tcl.SetVar ("maskSummaryOnly", "0");
			
			int tfield = privacy;
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "Privacy", tfield.ToString (), false);
			
			// Only the low two bits reach privacyMode. For 13 that is 1, for 2 | 4 = 6 it is 2,
			// and it is 0 when neither masking nor hiding is chosen.
			tfield &= 3;	// mask something, or hide everything
			FormMain.tcl.SetVar ("privacyMode", tfield.ToString ());

			// The numbers of clear digits at the start and end of the account number go both to
			// config and to tcl variables.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "MaskBegin", numericUpDownPANBegin.Value.ToString(), false);
			FormMain.tcl.SetVar ("panMaskBegin", numericUpDownPANBegin.Value.ToString());
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "MaskEnd", numericUpDownPANEnd.Value.ToString(), false);
			FormMain.tcl.SetVar ("panMaskEnd", numericUpDownPANEnd.Value.ToString());
			// LoadGeneralSettings prefers panmasking.txt over MaskBegin and MaskEnd when the file
			// exists. Deleting it after saving makes the values just written the ones read next
			// time.
			if (File.Exists (FormMain.m_sTclPath + "\\panmasking.txt"))	// remove any changes between 1.86s1 & 86i
				File.Delete (FormMain.m_sTclPath + "\\panmasking.txt");

			// Stored inverted (checked means "0"), and FormMain.banHyperlinks is updated at once.
			if (checkBoxNoHyperlinks.Checked)
				{
				FormMain.mGenSetAccess.SetConfigString ("GENERAL", "HyperLinks", "0", false);
				FormMain.banHyperlinks = true;
				}
			else
				{
				FormMain.mGenSetAccess.SetConfigString ("GENERAL", "HyperLinks", "1", false);
				FormMain.banHyperlinks = false;
				}

			// save the password rules
			int password_rules;	// use bitmask
			// Password rules bitmask: 1 upper case, 2 lower case, 4 alpha, 8 numeric, 16 special,
			// 32 reject weak, 64 force change, 128 at least three of the above. For example, after
			// the Apply Security preset with alpha unchecked, the value is 32 | 64 | 128 = 224.
			if (checkBoxUpperCase.Checked)
				password_rules = 1;
			else
				password_rules = 0;

			if (checkBoxLowerCase.Checked)
				password_rules |= 2;
			if (checkBoxAlpha.Checked)
				password_rules |= 4;
			if (checkBoxNumeric.Checked)
				password_rules |= 8;
			if (checkBoxSpecial.Checked)
				password_rules |= 16;
			if (checkBoxWeak.Checked)
				password_rules |= 32;
			if (checkBoxForceChange.Checked)
				password_rules |= 64;
			if (checkBoxPCI_Combo.Checked)
				password_rules |= 128;

			FormMain.mGenSetAccess.SetConfigString("PASSWORDS", "Rules", password_rules.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString("PASSWORDS", "MinLen", numericUpDownPassLength.Value.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString("PASSWORDS", "MinVar", numericUpDownNoRepeat.Value.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString("PASSWORDS", "MaxDays", numericUpDownChangePeriod.Value.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString ("PASSWORDS", "Suspend", numericUpDown1.Value.ToString (), false);
			// The control allows 0, but a zero retry count is saved as 1, so the stored value is
			// at least 1.
			decimal login_retries = numericUpDownLoginRetries.Value;
			if (login_retries == 0)
				login_retries = 1;
			FormMain.mGenSetAccess.SetConfigString ("PASSWORDS", "Retries", login_retries.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("PASSWORDS", "Dormant", numericUpDownDeleteInactive.Value.ToString (), false);
			FormMain.mGenSetAccess.SetConfigString ("PASSWORDS", "Forbidden", textBoxForbiddenFile.Text, false);
			FormMain.mGenSetAccess.SetConfigString ("PASSWORDS", "Regexp", textBoxRegexp.Text, false);

			// Encryption choices are stored inverted inside Tabstops: bit 1 means cards are not
			// encrypted, bit 2 means the index is not encrypted, and 4 is added as the marker
			// LoadGeneralSettings checks for. Example: cards encrypted and index not encrypted
			// gives iValue 2, stored as 6; both encrypted gives 4.
			int iValue = checkBoxEncryptCards.Checked ? 0 : 1;
			if (!checkBoxEncryptIndex.Checked)
				iValue |= 2;
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "Tabstops", (4+iValue).ToString(), false);

			// The runtime encryption flags change immediately, in addition to the stored Tabstops
			// value.
			FormMain.encryptCardIndex = checkBoxEncryptIndex.Checked;
			FormMain.encryptSavedCards = checkBoxEncryptCards.Checked;

			FormMain.mGenSetAccess.SetConfigString("CARDLOGIN", "TimeWait", numericUpDownTimeCard.Value.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString("CARDLOGIN", "CloseWait", numericUpDownCloseWait.Value.ToString(), false);
			FormMain.mGenSetAccess.SetConfigString("CARDLOGIN", "TimedKill", checkBoxKillOnTimeout.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString("CARDLOGIN", "ClosedKill", checkBoxKillOnShutdown.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString("CARDLOGIN", "Immediate", checkBoxImmediateLogin.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "SortCode", checkBoxSortTables.Checked ? "1" : "0", false);
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "WinUser", comboBoxWinLogin.SelectedIndex.ToString (), false);

			// Index 0 saves Auto; any other index saves the bare file name from
			// languageFiles[index - 1], which LoadGeneralSettings matches by file name.
			string language;
			if (comboBoxLanguage.SelectedIndex == 0)
				language = "Auto";
			else
				language = Path.GetFileName (languageFiles [comboBoxLanguage.SelectedIndex - 1]);
			// This is the one write in this method that passes true as the last argument.
			FormMain.mGenSetAccess.SetConfigString ("GENERAL", "Language", language, true);

			
			// db
			if (comboBoxDBase.SelectedIndex != FormMain.mGenSetAccess.GetConfigInt ("Database", "StoreType", 0))
				ChangeDatabase ();
			
			// Reached after all writes. ChangeDatabase runs just before, and only when the
			// selected type differs from the stored StoreType.
			Close ();

		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult dresult;

			// Answering No keeps the dialog open. Answering Yes closes it, and the staged path
			// arrays and control values are dropped because nothing was written.
			dresult = MessageBox.Show ("Any changes will be lost, really discard?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (dresult == DialogResult.No) 
				{
				this.DialogResult = DialogResult.None;
				return;
				}


			Close ();
		}

		/// <summary>
		/// Copies stored values into the controls, decoding the same bitmasks and inverted flags
		/// that buttonOK_Click encodes. Setting Checked, Value or SelectedIndex raises any change
		/// handler wired in the designer, so the order of these steps affects the final enabled
		/// states.
		/// </summary>
		private void LoadGeneralSettings ()
		{
			checkLogOff.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "LogOffEnabled", 0) != 0;
			// NumericUpDown throws if a stored value lies outside the designer Minimum and
			// Maximum; for example, LogOffTime must be between 0 and 60.
			numericUpDown3.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "LogOffTime", 15);
			checkClearScreen.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "ClearEnabled", 1) != 0;
			numericUpDown2.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "ClearTime", 5);
			checkShutDown.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "ShutDownEnabled", 0) != 0;
			// The stored value selects one of the three items added in the constructor.
			comboBoxAutoSave.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "AutoSaveEnabled", 0);
			checkBoxAutoBIN.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "AutoSaveByBIN", 0) != 0;
			checkBoxHideWarnings.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "HideWarnings", 0) != 0;
			checkBoxSuppressWarn.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "SuppressWarn", 1) != 0;
			checkBoxAutoUpdate.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "AutoUpdate", 1) == 0;
			checkBoxGoButton.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "UseGoButton", 0) != 0;

			// A value without bit 4, or above 7, is treated as unset and turns both encryption
			// boxes on. Otherwise bits 1 and 2 mean not encrypted. Example: 6 leaves cards checked
			// and index unchecked; 0 checks both.
			int store = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "Tabstops", 0);
			if ((store & 4) == 0 || store > 7)
				{
				checkBoxEncryptIndex.Checked = true;
				checkBoxEncryptCards.Checked = true;
				}
			else
				{
				checkBoxEncryptCards.Checked = (store & 1) == 0;
				checkBoxEncryptIndex.Checked = (store & 2) == 0;
				}

			// Only set to true here; the box starts unchecked on a new form.
			if (FormMain.mGenSetAccess.GetConfigString ("GENERAL", "StageTabs", "S") == "M")
				multiLineCheck.Checked = true;

			if (FormMain.mGenSetAccess.GetConfigInt ("PrintOptions", "ShowLivery", 0) != 0)
				checkBoxLivery.Checked = true;

			// Checking this box runs checkBoxLastProfile_CheckedChanged, which hides the profile
			// text and disables its Browse button.
			if (FormMain.mGenSetAccess.GetConfigString ("GENERAL", "InitialProfile", "Last") == "Last")
				checkBoxLastProfile.Checked = true;

			numericUpDownUsagePurge.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "UsagePurge", 30);

			dbaseInfo1.Text = FormMain.mGenSetAccess.GetConfigString ("Database", "Info1", "Card Vendor");
			dbaseInfo2.Text = FormMain.mGenSetAccess.GetConfigString ("Database", "Info2", "Chip Vendor");
			dbaseInfo3.Text = FormMain.mGenSetAccess.GetConfigString ("Database", "Info3", "Encoder");
			dbaseInfo4.Text = FormMain.mGenSetAccess.GetConfigString ("Database", "Info4", "Product Code");
			
			textBoxImportedScenarios.Text = FormMain.mGenSetAccess.GetConfigString ("GENERAL", "impscen", "Imported Scenarios");
			
			numericUpDown4.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "BatchPurgeTime", 0);
			numericUpDownCardPurge.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "CardPurgeTime", 0);

			// If the stored file name is not among languageFiles, the selection made in the
			// constructor stays.
			string language = FormMain.mGenSetAccess.GetConfigString ("GENERAL", "Language", "Auto");
			if (language == "Auto")
				comboBoxLanguage.SelectedIndex = 0;
			else 
				{
				for (int i = 0 ; i < languageFiles.Length ; i++)
					{
					if (Path.GetFileName (languageFiles [i]) == language)
						{
						comboBoxLanguage.SelectedIndex = i + 1;
						break;
						}
					}
				}
			
			// Defaults to 1, so account masking is on when nothing is stored. Bit 1 takes
			// precedence over bit 2, matching the encoding in buttonOK_Click.
			int privacy = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "Privacy", 1);
			
			// Mask account numbers
			if ((privacy & 1) != 0)
				checkBoxMaskAcc.Checked = true;
			else if ((privacy & 2) != 0)
				{
				// Checking this box runs checkBoxHidePerso_CheckedChanged. That handler clears
				// AutoBIN (already loaded above) and shows message 433 if it was on, so the next
				// two lines find AutoBIN already off.
				checkBoxHidePerso.Checked = true;
				checkBoxAutoBIN.Checked = false;
				checkBoxAutoBIN.Enabled = false;
				}
			
			if ((privacy & 4) != 0)
				checkBoxMaskSummary.Checked = true;

			if ((privacy & 8) != 0)
				checkBoxExpiryMask.Checked = true;

			if ((privacy & 16) != 0)
				checkBoxMaskEffective.Checked = true;

			if ((privacy & 32) != 0)
				checkBoxMaskCN.Checked = true;

			// The file, when present, overrides MaskBegin and MaskEnd. Its text is split at the
			// first space: the part before gives the begin count, and the rest (still starting
			// with the space) gives the end count. For example, "6 4" gives 6 and 4; TryParse
			// leaves 0 when a part does not parse.
			if (File.Exists (FormMain.m_sTclPath + "\\panmasking.txt"))	// allow custom masking from file
				{
				string data = File.ReadAllText (FormMain.m_sTclPath + "\\panmasking.txt");
				int x;
				int begin;
				int.TryParse (data.Substring (0, (x = data.IndexOf (' '))), out begin);
				numericUpDownPANBegin.Value = begin;
				int.TryParse (data.Substring (x), out begin);
				numericUpDownPANEnd.Value = begin;
				}
			else
				{
				numericUpDownPANBegin.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "MaskBegin", 6);
				numericUpDownPANEnd.Value = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "MaskEnd", 4);
				}


			// supress hyperlinking
			if (FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "HyperLinks", 1) == 0)
				checkBoxNoHyperlinks.Checked = true;
			
			// Password rules
			int password_rules = FormMain.mGenSetAccess.GetConfigInt("PASSWORDS", "Rules", 0);
			// Each bit is tested on its own; boxes for clear bits are left unchecked as created.
			if ((password_rules & 1) != 0)
				checkBoxUpperCase.Checked = true;
			if ((password_rules & 2) != 0)
				checkBoxLowerCase.Checked = true;
			if ((password_rules & 4) != 0)
				checkBoxAlpha.Checked = true;
			if ((password_rules & 8) != 0)
				checkBoxNumeric.Checked = true;
			if ((password_rules & 16) != 0)
				checkBoxSpecial.Checked = true;
			if ((password_rules & 32) != 0)
				checkBoxWeak.Checked = true;
			if ((password_rules & 64) != 0)
				checkBoxForceChange.Checked = true;
			if ((password_rules & 128) != 0)
				checkBoxPCI_Combo.Checked = true;

			// Setting this value runs numericUpDownPassLength_ValueChanged, which raises anything
			// below 4 to 4.
			numericUpDownPassLength.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "MinLen", 4);
			numericUpDownNoRepeat.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "MinVar", 0);
			numericUpDownChangePeriod.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "MaxDays", 0);

			numericUpDown1.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "Suspend", 30);
			// A stored retry count must lie within the control's 0 to 10 range.
			numericUpDownLoginRetries.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "Retries", 3);
			numericUpDownDeleteInactive.Value = FormMain.mGenSetAccess.GetConfigInt ("PASSWORDS", "Dormant", 0);
			textBoxForbiddenFile.Text = FormMain.mGenSetAccess.GetConfigString ("PASSWORDS", "Forbidden", "");
			textBoxRegexp.Text = FormMain.mGenSetAccess.GetConfigString ("PASSWORDS", "Regexp", "");

			numericUpDownTimeCard.Value = FormMain.mGenSetAccess.GetConfigInt ("CARDLOGIN", "TimeWait", 30);
			numericUpDownCloseWait.Value = FormMain.mGenSetAccess.GetConfigInt ("CARDLOGIN", "CloseWait", 30);
			checkBoxKillOnTimeout.Checked = FormMain.mGenSetAccess.GetConfigInt ("CARDLOGIN", "TimedKill", 1) != 0;
			checkBoxKillOnShutdown.Checked = FormMain.mGenSetAccess.GetConfigInt ("CARDLOGIN", "ClosedKill", 1) != 0;
			checkBoxImmediateLogin.Checked = FormMain.mGenSetAccess.GetConfigInt ("CARDLOGIN", "Immediate", 1) != 0;

			comboBoxWinLogin.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "WinUser", 0);

			checkBoxSortTables.Checked = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "SortCode", 0) != 0;
			
			// Whether this assignment triggers comboBoxDBase_SelectedIndexChanged depends on its
			// wiring; that handler prompts only when startingUp is false.
			comboBoxDBase.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt ("Database", "StoreType", 0);

			checkBoxLog.Checked = FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeLog", 1) != 0;
			checkBoxdetailstree.Checked = FormMain.mGenSetAccess.GetConfigInt("PDFReport", "IncludeTree", 1) != 0;
			checkBoxNoPDF.Checked = FormMain.mGenSetAccess.GetConfigInt("PDFReport", "NoPDF", 0) != 0;
			checkBoxXMLRep.Checked = FormMain.mGenSetAccess.GetConfigInt("XmlReport", "GenerateReport", 0) != 0;


		}

		/// <summary>
		/// Accepts a folder only if it contains subfolders named Analysers, Terminals and Profiles.
		/// The Length &gt; 2 test rejects folders with fewer than three subfolders before counting.
		/// On success the path goes into textBoxFolderPath, whose TextChanged handler enables
		/// Apply. buttonFolderBrowse_Click routes the scenario-base entry here.
		/// </summary>
		private void buttonProfileBrowse_Click(object sender, System.EventArgs e)
		{
			this.folderDialog.ShowNewFolderButton = true;
			this.folderDialog.Description = "The scenario storage root folder";
			if (cptLite)
				this.folderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			else
				this.folderDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

			if (this.folderDialog.ShowDialog() == DialogResult.OK)
				{
				DirectoryInfo  directory = new DirectoryInfo(this.folderDialog.SelectedPath);
				DirectoryInfo [] subdir = directory.GetDirectories ();
				bool isValidDir = false;
				if (subdir.Length > 2)
					{
					int subdirValid = 0;
					for (int i=0 ; i < subdir.Length ; i++)
						{
						string subdirname =  subdir [i].Name;
						// The name comparison is case-sensitive, and each of the three names can
						// match at most one subfolder, so a count of 3 means all three are
						// present.
						if (subdirname == "Analysers" || subdirname == "Terminals" || subdirname == "Profiles")
							subdirValid++;
						}
					if (subdirValid == 3)
						isValidDir = true;
					}

				if (isValidDir)
					this.textBoxFolderPath.Text = this.folderDialog.SelectedPath;
				else
					{
					// The error text shown depends on the result of Permissions.Authorised.
					if (Permissions.Authorised ("CE_FIMEVERSION") != 0)
						MessageBox.Show ("This Folder does Not Contain a Valid PersevalPro\r\nScenarios Folder Structure.", "Profile Folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						MessageBox.Show ("This Folder does Not Contain a Valid CPT/CAT3000v3\r\nScenarios Folder Structure.", "Profile Folder", MessageBoxButtons.OK, MessageBoxIcon.Error);			
					}
				}

		
		}

		/// <summary>
		/// Picks a help page from the selected tab: tabs 0, 1 and 2 have their own pages, and any
		/// later tab keeps the first file name assigned.
		/// </summary>
		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			string helpFile;

			helpFile = "html\\hs610.htm";
			if (tabControlSettings.SelectedIndex == 0)
				helpFile = "html\\hs612.htm";
			else if (tabControlSettings.SelectedIndex == 1)
				helpFile = "html\\hs615.htm";
			else if (tabControlSettings.SelectedIndex == 2)
				helpFile = "html\\hs617.htm";

			FormMain.currentInstance.AppHelp (this, helpFile);
		
		}

		/// <summary>
		/// defaultProfile changes only when the loader returns OK; the text box shows the scenario
		/// name derived from that path, not the path itself.
		/// </summary>
		private void buttonProfile_Click(object sender, System.EventArgs e)
		{
			ProfileLoader loader = new ProfileLoader (".xrm", "Startup Scenario", null);
			if (loader.ShowDialog () == DialogResult.OK)
				{
				defaultProfile = loader.GetSelectedFile ();
				textBoxDefaulProfile.Text = ProfileDefinition.GetProfileNameFromPath (defaultProfile);
				}
		
		}

		/// <summary>
		/// Masking account numbers and hiding all data exclude each other. While masking is on,
		/// every detail control is enabled. When masking is off, expiry masking and the digit
		/// counts are disabled, while summary-only, effective date and cardholder name stay enabled
		/// only if hiding is on.
		/// </summary>
		private void checkBoxMaskAcc_CheckedChanged(object sender, System.EventArgs e)
		{
			// Masking account numbers on summary
			if (checkBoxMaskAcc.Checked)
				{
				// Clearing the hide box runs checkBoxHidePerso_CheckedChanged when it was checked,
				// and that handler re-enables AutoBIN.
				checkBoxHidePerso.Checked = false;
				checkBoxExpiryMask.Enabled = true;
				checkBoxMaskEffective.Enabled = true;
				numericUpDownPANBegin.Enabled = true;
				numericUpDownPANEnd.Enabled = true;
				checkBoxMaskSummary.Enabled = true;
				checkBoxMaskCN.Enabled = true;
				}
			else
				{
				checkBoxExpiryMask.Enabled = false;
				numericUpDownPANBegin.Enabled = false;
				numericUpDownPANEnd.Enabled = false;
				if (checkBoxHidePerso.Checked)
					{
					checkBoxMaskSummary.Enabled = true;
					checkBoxMaskEffective.Enabled = true;
					checkBoxMaskCN.Enabled = true;
					}
				else
					{
					checkBoxMaskEffective.Enabled = false;
					checkBoxMaskSummary.Enabled = false;
                    checkBoxMaskCN.Enabled = false;
					}
				}
		
		}

		/// <summary>
		/// Hiding all personal data clears masking and autosave grouping by BIN. If AutoBIN was
		/// checked it is unchecked and message 433 is shown. Everything except summary-only is
		/// disabled. Unchecking re-enables AutoBIN and restores the detail controls according to
		/// the masking box.
		/// </summary>
		private void checkBoxHidePerso_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxHidePerso.Checked)
				{
				// If masking was checked, this runs checkBoxMaskAcc_CheckedChanged first, and the
				// lines below then override the states it set.
				checkBoxMaskAcc.Checked = false;
				if (checkBoxAutoBIN.Checked)
					{
					checkBoxAutoBIN.Checked = false;
					MessageBox.Show (FormMain.lang.GetMessage (433));
					}
				checkBoxAutoBIN.Enabled = false;
				checkBoxExpiryMask.Enabled = false;
				checkBoxMaskEffective.Enabled = false;
				checkBoxMaskCN.Enabled = false;
				numericUpDownPANBegin.Enabled = false;
				numericUpDownPANEnd.Enabled = false;
				checkBoxMaskSummary.Enabled = true;
				}
			else
				{
				checkBoxAutoBIN.Enabled = true;
				if (checkBoxMaskAcc.Checked)
					{
					checkBoxExpiryMask.Enabled = true;
					checkBoxMaskEffective.Enabled = true;
					checkBoxMaskCN.Enabled = true;
					numericUpDownPANBegin.Enabled = true;
					numericUpDownPANEnd.Enabled = true;
					checkBoxMaskSummary.Enabled = true;
					}
				else
					{
					checkBoxExpiryMask.Enabled = false;
					numericUpDownPANBegin.Enabled = false;
					numericUpDownPANEnd.Enabled = false;

					checkBoxMaskEffective.Enabled = false;
                    checkBoxMaskCN.Enabled = false;
					checkBoxMaskSummary.Enabled = false;
					}
				}		
		}

		/// <summary>
		/// Hides the profile name by painting the text in the background colour rather than
		/// clearing it, so the name is still there if the box is unchecked again.
		/// </summary>
		private void checkBoxLastProfile_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxLastProfile.Checked)
				{
				textBoxDefaulProfile.ForeColor = textBoxDefaulProfile.BackColor;
				buttonProfile.Enabled = false;
				}
			else
				{
				textBoxDefaulProfile.ForeColor = System.Drawing.Color.Black;
				buttonProfile.Enabled = true;
				}
		}

		/// <summary>
		/// The clear-screen minutes can be edited only while clear-screen is checked.
		/// </summary>
		private void checkClearScreen_CheckedChanged(object sender, System.EventArgs e)
		{
			numericUpDown2.Enabled = checkClearScreen.Checked;
		}

		/// <summary>
		/// Turning log-off off disables its minutes and also clears shutdown;
		/// checkShutDown_CheckedChanged does the reverse by turning log-off on.
		/// </summary>
		private void checkLogOff_CheckedChanged(object sender, System.EventArgs e)
		{
			numericUpDown3.Enabled = checkLogOff.Checked;
			if (!checkLogOff.Checked)
				checkShutDown.Checked = false;
		}

		private void checkShutDown_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkShutDown.Checked)
				checkLogOff.Checked = true;
		}

		/// <summary>
		/// Keeps the clear-screen time below the log-off time. Example: log-off set to 5 with clear
		/// at 5 makes clear 4; log-off set to 1 makes clear 0, which then unchecks clear-screen.
		/// </summary>
		private void numericUpDownLogoff_ValueChanged(object sender, System.EventArgs e)
		{
			// make sure the clear time is one less than the logoff time (1 min at least)
			if (numericUpDown3.Value <= numericUpDown2.Value)
				numericUpDown2.Value = numericUpDown3.Value - 1;

			if (numericUpDown2.Value < 1)
				checkClearScreen.Checked = false;
		}

		/// <summary>
		/// Example: clear set to 15 while log-off is 15 raises log-off to 16.
		/// </summary>
		private void numericUpDownClear_ValueChanged(object sender, System.EventArgs e)
		{
			// make sure the logoff time is one greater than the clear time (1 min at least)
			if (numericUpDown3.Value <= numericUpDown2.Value)
				numericUpDown3.Value = numericUpDown2.Value + 1;
		}

		/// <summary>
		/// Setting Value inside this handler raises ValueChanged again, and that second call finds
		/// 4 and changes nothing.
		/// </summary>
		private void numericUpDownPassLength_ValueChanged(object sender, System.EventArgs e)
		{
			if (numericUpDownPassLength.Value < 4)
				numericUpDownPassLength.Value = 4;

		}

		/// <summary>
		/// Only the text box changes here; the path is saved as PASSWORDS Forbidden by
		/// buttonOK_Click.
		/// </summary>
		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.InitialDirectory = FormMain.m_sAppPath;
			fileDialog.Filter = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*";
			fileDialog.CheckFileExists = true;

			if (fileDialog.ShowDialog() == DialogResult.OK)
				{
				textBoxForbiddenFile.Text = fileDialog.FileName;
				}
		
		}

		/// <summary>
		/// Asks for confirmation only after startup, and only when the selection differs from the
		/// stored StoreType; refusing restores the stored index. Any index above 0 forces index
		/// encryption off and disables the box, while index 0 re-enables it.
		/// </summary>
		private void comboBoxDBase_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (startingUp == false && comboBoxDBase.SelectedIndex != FormMain.mGenSetAccess.GetConfigInt ("Database", "StoreType", 0))
				{
				if (MessageBox.Show ("Changing the Database type is a major decision\r\nAre you sure you want to continue ?", "Database Change", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != DialogResult.Yes)
					comboBoxDBase.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt ("Database", "StoreType", 0);
				}
			if (comboBoxDBase.SelectedIndex > 0)
				{
				checkBoxEncryptIndex.Checked = false;
				checkBoxEncryptIndex.Enabled = false;
				}
			else
				checkBoxEncryptIndex.Enabled = true;
		}

		/// <summary>
		/// Builds both stores from FormMain.msMelveRelDir and does nothing more unless the SQL
		/// store reports initOK, in which case StoreType is unchanged. Yes copies the card list
		/// from the old store to the new one (XML to SQL when index 1 is chosen, otherwise SQL to
		/// XML). No switches without copying, and Cancel keeps the old type, so only Yes and No
		/// write StoreType.
		/// </summary>
		private void ChangeDatabase ()
		{
			CSqlCardDatabase sqldatabase = new CSqlCardDatabase (FormMain.msMelveRelDir);

			if (sqldatabase.initOK)
				{
				CXmlCardDatabase xmldatabase = new CXmlCardDatabase (FormMain.msMelveRelDir);



				DialogResult result = MessageBox.Show ("You have chosen to change the Database Type\r\nDo you wish to transfer the data from the old\r\ndatabase to the new one ?\r\n\r\nThis will destroy any existing data in the new database.\r\n\r\nClick Cancel to stay with the old database.", "Database Change", 
														System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
					{
					if (comboBoxDBase.SelectedIndex == 1)
						CCardDatabase.TransferCardList (xmldatabase, sqldatabase);
					else
						CCardDatabase.TransferCardList (sqldatabase, xmldatabase);
					}
				if (result != DialogResult.Cancel)
					FormMain.mGenSetAccess.SetConfigString ("Database", "StoreType", comboBoxDBase.SelectedIndex.ToString (), true);						
				xmldatabase.Dispose ();
				}
		}

		/// <summary>
		/// The scenario-base entry (index 0) is handed to buttonProfileBrowse_Click, which
		/// validates the folder structure. Other entries start the dialog at the current text, and
		/// a chosen folder fills the text box and enables Apply.
		/// </summary>
		private void buttonFolderBrowse_Click(object sender, System.EventArgs e)
		{
			this.folderDialog.ShowNewFolderButton = true;
			this.folderDialog.Description = comboBoxFolders.Text;
			if (cptLite)
				this.folderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			else
				this.folderDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

			if (comboBoxFolders.SelectedIndex == 0)
				{
				this.buttonProfileBrowse_Click (sender, e);
				return;
				}

			folderDialog.SelectedPath = textBoxFolderPath.Text;
		
		

			if (this.folderDialog.ShowDialog() == DialogResult.OK)
				{
				textBoxFolderPath.Text = folderDialog.SelectedPath;
				buttonFolderApply.Enabled = true;
				}
		}


		/// <summary>
		/// Stages the text for the selected entry without saving it. The report type for index 5 is
		/// the exception: it is passed to SetConfigString here rather than in buttonOK_Click.
		/// </summary>
		private void buttonFolderApply_Click(object sender, System.EventArgs e)
		{
			if (comboBoxFolders.SelectedIndex < 0)
				return;
			newFolderPath [comboBoxFolders.SelectedIndex] = textBoxFolderPath.Text;
			buttonFolderApply.Enabled = false;
			if (comboBoxFolders.SelectedIndex == 5)
				FormMain.mGenSetAccess.SetConfigString ("GENERAL", "ReportType", comboBoxReportType.SelectedIndex.ToString (), false);
		}

		/// <summary>
		/// Shows the staged value if one exists, otherwise the stored one. The report-type controls
		/// are hidden first and shown again only for index 5. An index with no case disables
		/// Browse.
		/// </summary>
		private void comboBoxFolders_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool h = true;
			
			// relevant only to reports folder
			if (label19.Visible)	
				{
				label19.Visible = false;
				comboBoxReportType.Visible = false;
				}
			switch (comboBoxFolders.SelectedIndex)
				{
				case 0:	// scenario base
					textBoxFolderPath.Text = newFolderPath [0] == null ? FormMain.mGenSetAccess.GetDefaultProfileDirectory () : newFolderPath [0];
					break;
				case 1:	// card storage
					textBoxFolderPath.Text = newFolderPath [1] == null ? FormMain.mGenSetAccess.GetConfigString ("PATHS", "CardData", "Local") : newFolderPath [1];
					break;
				case 2:	// specs
					textBoxFolderPath.Text = newFolderPath [2] == null ? FormMain.mGenSetAccess.GetConfigString ("PATHS", "Specs", "Local") : newFolderPath [2];
					break;
				case 3:	// liveries
					textBoxFolderPath.Text = newFolderPath [3] == null ? FormMain.mGenSetAccess.GetConfigString ("PATHS", "Liveries", "Local") : newFolderPath [3];
					break;
				case 4: // images
					textBoxFolderPath.Text = newFolderPath [4] == null ? FormMain.mGenSetAccess.GetDefaultImageDir () : newFolderPath [4];
					break;
				case 5: // default report directory
					textBoxFolderPath.Text = newFolderPath [5] == null ? FormMain.mGenSetAccess.GetConfigString ("GENERAL", "ReportFolder", "") : newFolderPath [5];
					label19.Visible = true;
					comboBoxReportType.Visible = true;
					comboBoxReportType.SelectedIndex = FormMain.mGenSetAccess.GetConfigInt ("GENERAL", "ReportType", 0);
					break;
				case 6: // scenario import dir
					textBoxFolderPath.Text = newFolderPath [6] == null ? FormMain.mGenSetAccess.GetConfigString ("GENERAL", "p_import", "Imported Scenarios") : newFolderPath [6];
					break;

				default:
					h = false;
					break;
				}
			// Filling the text box and the report-type combo raises their change handlers, which
			// enable Apply, so Apply is disabled last until the user actually edits something.
			buttonFolderApply.Enabled = false;
			buttonFolderBrowse.Enabled = h;
		}

		/// <summary>
		/// Any edit, whether typed, chosen with Browse or filled by selection, enables Apply.
		/// </summary>
		private void textBoxFolderPath_TextChanged(object sender, System.EventArgs e)
		{
			buttonFolderApply.Enabled = true;
		}

		/// <summary>
		/// Works like comboBoxFolders_SelectedIndexChanged: shows the staged file if there is one,
		/// otherwise the stored name with its listed default, then disables Apply.
		/// </summary>
		private void comboBoxFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool enableBrowse = true;
			switch (comboBoxFiles.SelectedIndex)
				{
				case 0:	// Users File
					textBox1.Text = newFileDefinition [0] == null ? FormMain.mGenSetAccess.GetConfigString("PATHS", "UserFile", "users.xml") : newFileDefinition [0];
					break;
				case 1:	// Public keys
					textBox1.Text = newFileDefinition [1] == null ? FormMain.mGenSetAccess.GetConfigString("PATHS", "Pubkeys", "pubkeys.xml") : newFileDefinition [1];
					break;
				case 2:	// shortcuts
					textBox1.Text = newFileDefinition [2] == null ? FormMain.mGenSetAccess.GetConfigString("PATHS", "Shortcuts", "shortcuts.xml") : newFileDefinition [2];
					break;

				default:
					enableBrowse = false;
					break;
				}
			buttonFilesApply.Enabled = false;
			buttonFilesBrowse.Enabled = enableBrowse;
		
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			buttonFilesApply.Enabled = true;
		}

		/// <summary>
		/// Stages the file path for the selected entry; buttonOK_Click writes it later.
		/// </summary>
		private void buttonFilesApply_Click(object sender, System.EventArgs e)
		{
			if (comboBoxFiles.SelectedIndex < 0)
				return;
			newFileDefinition [comboBoxFiles.SelectedIndex] = textBox1.Text;
			buttonFilesApply.Enabled = false;
		
		}

		/// <summary>
		/// A rooted path in the text box becomes the starting location; otherwise the dialog opens
		/// in the application folder. The filter follows the selected entry, and the chosen file
		/// fills textBox1.
		/// </summary>
		private void buttonFilesBrowse_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			if (!Path.IsPathRooted (textBox1.Text))
				fileDialog.InitialDirectory = FormMain.m_sAppPath;
			else
				fileDialog.InitialDirectory = textBox1.Text;
			fileDialog.Multiselect = false;
			
			switch (comboBoxFiles.SelectedIndex)
				{
				case 0:	// Users File
					fileDialog.Filter = "User Data Files(*.xml)|*.xml|All Files(*.*)|*.*";
					break;
				case 1:	// Public keys
					fileDialog.Filter = "RSA Public Key Files(*.xml)|*.xml|All Files(*.*)|*.*";
					break;
				case 2:	// shortcuts
					fileDialog.Filter = "Shortcut Button Definition Files(*.xml)|*.xml|All Files(*.*)|*.*";
					break;
				}


			if (fileDialog.ShowDialog() == DialogResult.OK)
				{
				textBox1.Text = fileDialog.FileName;
				buttonFilesApply.Enabled = true;
				}
		
		}

		/// <summary>
		/// Applies a fixed set of password and session minimums without weakening stricter values
		/// already chosen. Upper, lower, numeric and special are cleared in favour of the
		/// three-of-four rule, while alpha, the forbidden-words file and the regular expression are
		/// left unchanged.
		/// </summary>
		private void button_PCI_Security_Click(object sender, System.EventArgs e)
		{
			checkBoxPCI_Combo.Checked = true;
			checkBoxNumeric.Checked = false;
			checkBoxLowerCase.Checked = false;
			checkBoxUpperCase.Checked = false;
			checkBoxWeak.Checked = true;
			checkBoxSpecial.Checked = false;
			checkBoxForceChange.Checked = true;

			// Example: a length of 5 becomes 7, while 10 stays 10; the repeat history is raised
			// the same way to at least 4.
			if (numericUpDownPassLength.Value < 7) 
				numericUpDownPassLength.Value = 7; //PCI
			// A change period of 0 or above 90 becomes 90, so values from 1 to 90 are kept.
			if (numericUpDownChangePeriod.Value == 0 || numericUpDownChangePeriod.Value > 90) 
				numericUpDownChangePeriod.Value = 90;	// Don't want it more often
			if (numericUpDownNoRepeat.Value < 4) 
				numericUpDownNoRepeat.Value = 4;	//PCI

			checkLogOff.Checked = true;
			// Log-off is turned on, and a time of 0 or above 15 minutes becomes 15.
			if (numericUpDown3.Value == 0 || numericUpDown3.Value > 15)
				numericUpDown3.Value = 15;

			if (numericUpDownDeleteInactive.Value == 0 || numericUpDownDeleteInactive.Value > 90)
				numericUpDownDeleteInactive.Value = 90;
			// Example: 8 retries become 6, and 3 stays 3; a 0 stays here and is saved as 1 by
			// buttonOK_Click.
			if (numericUpDownLoginRetries.Value > 6) 
				numericUpDownLoginRetries.Value = 6;	//PCI

		}

		/// <summary>
		/// Lets a report format change be applied even when the report folder path itself was not
		/// edited.
		/// </summary>
		private void reportType_SelectedValueChanged(object sender, System.EventArgs e)
		{
			buttonFolderApply.Enabled = true;
		}

		/// <summary>
		/// The components container is disposed only when disposing is true, before the base Form
		/// cleanup runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProgSettings));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.checkBoxLivery = new System.Windows.Forms.CheckBox();
            this.checkBoxLastProfile = new System.Windows.Forms.CheckBox();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.multiLineCheck = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUpDownUsagePurge = new System.Windows.Forms.NumericUpDown();
            this.textBoxDefaulProfile = new System.Windows.Forms.TextBox();
            this.buttonProfile = new System.Windows.Forms.Button();
            this.checkBoxMaskAcc = new System.Windows.Forms.CheckBox();
            this.checkBoxHidePerso = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxHideWarnings = new System.Windows.Forms.CheckBox();
            this.numericUpDownCardPurge = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxNoHyperlinks = new System.Windows.Forms.CheckBox();
            this.tabControlSettings = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.checkBoxGoButton = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.button_PCI_Security = new System.Windows.Forms.Button();
            this.checkBoxSortTables = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.checkBoxAutoUpdate = new System.Windows.Forms.CheckBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.comboBoxAutoSave = new System.Windows.Forms.ComboBox();
            this.checkBoxAutoBIN = new System.Windows.Forms.CheckBox();
            this.checkBoxSuppressWarn = new System.Windows.Forms.CheckBox();
            this.label16 = new System.Windows.Forms.Label();
            this.numericUpDown4 = new System.Windows.Forms.NumericUpDown();
            this.tabPageRemoteFiles = new System.Windows.Forms.TabPage();
            this.label22 = new System.Windows.Forms.Label();
            this.textBoxImportedScenarios = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.comboBoxReportType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonFilesBrowse = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonFilesApply = new System.Windows.Forms.Button();
            this.labelFileSelection = new System.Windows.Forms.Label();
            this.comboBoxFiles = new System.Windows.Forms.ComboBox();
            this.labelFolderSelect = new System.Windows.Forms.Label();
            this.buttonFolderApply = new System.Windows.Forms.Button();
            this.buttonFolderBrowse = new System.Windows.Forms.Button();
            this.textBoxFolderPath = new System.Windows.Forms.TextBox();
            this.comboBoxFolders = new System.Windows.Forms.ComboBox();
            this.tabPageSecurity = new System.Windows.Forms.TabPage();
            this.labelDBase = new System.Windows.Forms.Label();
            this.comboBoxDBase = new System.Windows.Forms.ComboBox();
            this.dbaseInfo4 = new System.Windows.Forms.TextBox();
            this.dbaseInfo3 = new System.Windows.Forms.TextBox();
            this.dbaseInfo2 = new System.Windows.Forms.TextBox();
            this.labelInfo = new System.Windows.Forms.Label();
            this.dbaseInfo1 = new System.Windows.Forms.TextBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.checkBoxEncryptIndex = new System.Windows.Forms.CheckBox();
            this.checkBoxEncryptCards = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkShutDown = new System.Windows.Forms.CheckBox();
            this.checkLogOff = new System.Windows.Forms.CheckBox();
            this.checkClearScreen = new System.Windows.Forms.CheckBox();
            this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.checkBoxMaskEffective = new System.Windows.Forms.CheckBox();
            this.checkBoxExpiryMask = new System.Windows.Forms.CheckBox();
            this.label17 = new System.Windows.Forms.Label();
            this.numericUpDownPANBegin = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownPANEnd = new System.Windows.Forms.NumericUpDown();
            this.checkBoxMaskSummary = new System.Windows.Forms.CheckBox();
            this.tabPageLogin = new System.Windows.Forms.TabPage();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.checkBoxImmediateLogin = new System.Windows.Forms.CheckBox();
            this.label20 = new System.Windows.Forms.Label();
            this.numericUpDownCloseWait = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTimeCard = new System.Windows.Forms.NumericUpDown();
            this.label18 = new System.Windows.Forms.Label();
            this.checkBoxKillOnShutdown = new System.Windows.Forms.CheckBox();
            this.checkBoxKillOnTimeout = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label21 = new System.Windows.Forms.Label();
            this.comboBoxWinLogin = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.numericUpDownDeleteInactive = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.numericUpDownLoginRetries = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.checkBoxPCI_Combo = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.textBoxRegexp = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxForbiddenFile = new System.Windows.Forms.TextBox();
            this.checkBoxAlpha = new System.Windows.Forms.CheckBox();
            this.checkBoxSpecial = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numericUpDownChangePeriod = new System.Windows.Forms.NumericUpDown();
            this.checkBoxForceChange = new System.Windows.Forms.CheckBox();
            this.checkBoxWeak = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDownNoRepeat = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownPassLength = new System.Windows.Forms.NumericUpDown();
            this.checkBoxNumeric = new System.Windows.Forms.CheckBox();
            this.checkBoxLowerCase = new System.Windows.Forms.CheckBox();
            this.checkBoxUpperCase = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tagReport = new System.Windows.Forms.TabPage();
            this.label25 = new System.Windows.Forms.Label();
            this.checkBoxXMLRep = new System.Windows.Forms.CheckBox();
            this.label24 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.checkBoxNoPDF = new System.Windows.Forms.CheckBox();
            this.checkBoxLog = new System.Windows.Forms.CheckBox();
            this.checkBoxdetailstree = new System.Windows.Forms.CheckBox();
            this.checkBoxMaskCN = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUsagePurge)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCardPurge)).BeginInit();
            this.tabControlSettings.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBox7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).BeginInit();
            this.tabPageRemoteFiles.SuspendLayout();
            this.tabPageSecurity.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPANBegin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPANEnd)).BeginInit();
            this.tabPageLogin.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCloseWait)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeCard)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeleteInactive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoginRetries)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownChangePeriod)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNoRepeat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPassLength)).BeginInit();
            this.tagReport.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(16, 496);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(105, 23);
            this.buttonOK.TabIndex = 35;
            this.buttonOK.Text = "Save && Exit";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(526, 496);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(105, 23);
            this.buttonCancel.TabIndex = 36;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // folderDialog
            // 
            this.folderDialog.Description = "Profile Directory";
            this.folderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.folderDialog.SelectedPath = "C:\\";
            this.folderDialog.ShowNewFolderButton = false;
            // 
            // checkBoxLivery
            // 
            this.checkBoxLivery.AutoSize = true;
            this.checkBoxLivery.Location = new System.Drawing.Point(18, 70);
            this.checkBoxLivery.Name = "checkBoxLivery";
            this.checkBoxLivery.Size = new System.Drawing.Size(213, 17);
            this.checkBoxLivery.TabIndex = 10;
            this.checkBoxLivery.Text = "Show Livery Image on Printed Summary";
            this.checkBoxLivery.UseVisualStyleBackColor = true;
            // 
            // checkBoxLastProfile
            // 
            this.checkBoxLastProfile.AutoSize = true;
            this.checkBoxLastProfile.Location = new System.Drawing.Point(11, 24);
            this.checkBoxLastProfile.Name = "checkBoxLastProfile";
            this.checkBoxLastProfile.Size = new System.Drawing.Size(156, 17);
            this.checkBoxLastProfile.TabIndex = 0;
            this.checkBoxLastProfile.Text = "Reload Last Scenario Used";
            this.checkBoxLastProfile.UseVisualStyleBackColor = true;
            this.checkBoxLastProfile.CheckedChanged += new System.EventHandler(this.checkBoxLastProfile_CheckedChanged);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(287, 496);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 41;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // multiLineCheck
            // 
            this.multiLineCheck.AutoSize = true;
            this.multiLineCheck.Location = new System.Drawing.Point(18, 47);
            this.multiLineCheck.Name = "multiLineCheck";
            this.multiLineCheck.Size = new System.Drawing.Size(179, 17);
            this.multiLineCheck.TabIndex = 9;
            this.multiLineCheck.Text = "Stage Editor, use MultiLine Tabs";
            this.multiLineCheck.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(406, 69);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(126, 13);
            this.label5.TabIndex = 43;
            this.label5.Text = "Days to Keep Usage Log";
            // 
            // numericUpDownUsagePurge
            // 
            this.numericUpDownUsagePurge.Location = new System.Drawing.Point(344, 67);
            this.numericUpDownUsagePurge.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericUpDownUsagePurge.Name = "numericUpDownUsagePurge";
            this.numericUpDownUsagePurge.Size = new System.Drawing.Size(56, 20);
            this.numericUpDownUsagePurge.TabIndex = 44;
            // 
            // textBoxDefaulProfile
            // 
            this.textBoxDefaulProfile.Location = new System.Drawing.Point(6, 53);
            this.textBoxDefaulProfile.Name = "textBoxDefaulProfile";
            this.textBoxDefaulProfile.Size = new System.Drawing.Size(269, 20);
            this.textBoxDefaulProfile.TabIndex = 50;
            // 
            // buttonProfile
            // 
            this.buttonProfile.Location = new System.Drawing.Point(6, 79);
            this.buttonProfile.Name = "buttonProfile";
            this.buttonProfile.Size = new System.Drawing.Size(67, 23);
            this.buttonProfile.TabIndex = 51;
            this.buttonProfile.Text = "Browse";
            this.buttonProfile.UseVisualStyleBackColor = true;
            this.buttonProfile.Click += new System.EventHandler(this.buttonProfile_Click);
            // 
            // checkBoxMaskAcc
            // 
            this.checkBoxMaskAcc.AutoSize = true;
            this.checkBoxMaskAcc.Location = new System.Drawing.Point(10, 42);
            this.checkBoxMaskAcc.Name = "checkBoxMaskAcc";
            this.checkBoxMaskAcc.Size = new System.Drawing.Size(140, 17);
            this.checkBoxMaskAcc.TabIndex = 53;
            this.checkBoxMaskAcc.Text = "Mask Account Numbers";
            this.checkBoxMaskAcc.UseVisualStyleBackColor = true;
            this.checkBoxMaskAcc.CheckedChanged += new System.EventHandler(this.checkBoxMaskAcc_CheckedChanged);
            // 
            // checkBoxHidePerso
            // 
            this.checkBoxHidePerso.AutoSize = true;
            this.checkBoxHidePerso.Location = new System.Drawing.Point(10, 19);
            this.checkBoxHidePerso.Name = "checkBoxHidePerso";
            this.checkBoxHidePerso.Size = new System.Drawing.Size(132, 17);
            this.checkBoxHidePerso.TabIndex = 54;
            this.checkBoxHidePerso.Text = "Hide All Personal Data";
            this.checkBoxHidePerso.UseVisualStyleBackColor = true;
            this.checkBoxHidePerso.CheckedChanged += new System.EventHandler(this.checkBoxHidePerso_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBoxLastProfile);
            this.groupBox2.Controls.Add(this.textBoxDefaulProfile);
            this.groupBox2.Controls.Add(this.buttonProfile);
            this.groupBox2.Location = new System.Drawing.Point(316, 295);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(289, 110);
            this.groupBox2.TabIndex = 55;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Startup Scenario";
            // 
            // checkBoxHideWarnings
            // 
            this.checkBoxHideWarnings.AutoSize = true;
            this.checkBoxHideWarnings.Location = new System.Drawing.Point(18, 139);
            this.checkBoxHideWarnings.Name = "checkBoxHideWarnings";
            this.checkBoxHideWarnings.Size = new System.Drawing.Size(216, 17);
            this.checkBoxHideWarnings.TabIndex = 63;
            this.checkBoxHideWarnings.Text = "Do Not Show Observations on Summary";
            this.checkBoxHideWarnings.UseVisualStyleBackColor = true;
            // 
            // numericUpDownCardPurge
            // 
            this.numericUpDownCardPurge.Location = new System.Drawing.Point(12, 93);
            this.numericUpDownCardPurge.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericUpDownCardPurge.Name = "numericUpDownCardPurge";
            this.numericUpDownCardPurge.Size = new System.Drawing.Size(56, 20);
            this.numericUpDownCardPurge.TabIndex = 64;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(74, 95);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(160, 13);
            this.label6.TabIndex = 65;
            this.label6.Text = "Days to Keep Auto-Saved Cards";
            // 
            // checkBoxNoHyperlinks
            // 
            this.checkBoxNoHyperlinks.AutoSize = true;
            this.checkBoxNoHyperlinks.Location = new System.Drawing.Point(18, 93);
            this.checkBoxNoHyperlinks.Name = "checkBoxNoHyperlinks";
            this.checkBoxNoHyperlinks.Size = new System.Drawing.Size(131, 17);
            this.checkBoxNoHyperlinks.TabIndex = 66;
            this.checkBoxNoHyperlinks.Text = "Suppress Hyperlinking";
            this.checkBoxNoHyperlinks.UseVisualStyleBackColor = true;
            // 
            // tabControlSettings
            // 
            this.tabControlSettings.Controls.Add(this.tabPageGeneral);
            this.tabControlSettings.Controls.Add(this.tabPageRemoteFiles);
            this.tabControlSettings.Controls.Add(this.tabPageSecurity);
            this.tabControlSettings.Controls.Add(this.tabPageLogin);
            this.tabControlSettings.Controls.Add(this.tagReport);
            this.tabControlSettings.Location = new System.Drawing.Point(12, 25);
            this.tabControlSettings.Name = "tabControlSettings";
            this.tabControlSettings.SelectedIndex = 0;
            this.tabControlSettings.Size = new System.Drawing.Size(619, 455);
            this.tabControlSettings.TabIndex = 67;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.checkBoxGoButton);
            this.tabPageGeneral.Controls.Add(this.label4);
            this.tabPageGeneral.Controls.Add(this.button_PCI_Security);
            this.tabPageGeneral.Controls.Add(this.checkBoxSortTables);
            this.tabPageGeneral.Controls.Add(this.label3);
            this.tabPageGeneral.Controls.Add(this.comboBoxLanguage);
            this.tabPageGeneral.Controls.Add(this.checkBoxAutoUpdate);
            this.tabPageGeneral.Controls.Add(this.groupBox7);
            this.tabPageGeneral.Controls.Add(this.checkBoxSuppressWarn);
            this.tabPageGeneral.Controls.Add(this.label16);
            this.tabPageGeneral.Controls.Add(this.numericUpDown4);
            this.tabPageGeneral.Controls.Add(this.checkBoxNoHyperlinks);
            this.tabPageGeneral.Controls.Add(this.groupBox2);
            this.tabPageGeneral.Controls.Add(this.multiLineCheck);
            this.tabPageGeneral.Controls.Add(this.checkBoxLivery);
            this.tabPageGeneral.Controls.Add(this.checkBoxHideWarnings);
            this.tabPageGeneral.Controls.Add(this.label5);
            this.tabPageGeneral.Controls.Add(this.numericUpDownUsagePurge);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(611, 429);
            this.tabPageGeneral.TabIndex = 1;
            this.tabPageGeneral.Text = "General Settings";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // checkBoxGoButton
            // 
            this.checkBoxGoButton.AutoSize = true;
            this.checkBoxGoButton.Location = new System.Drawing.Point(18, 208);
            this.checkBoxGoButton.Name = "checkBoxGoButton";
            this.checkBoxGoButton.Size = new System.Drawing.Size(207, 17);
            this.checkBoxGoButton.TabIndex = 79;
            this.checkBoxGoButton.Text = "Do Not Start Test When Card Inserted";
            this.checkBoxGoButton.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(344, 216);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(162, 42);
            this.label4.TabIndex = 78;
            this.label4.Text = "Select settings recommended by payment schemes for bureau security.";
            // 
            // button_PCI_Security
            // 
            this.button_PCI_Security.Location = new System.Drawing.Point(530, 216);
            this.button_PCI_Security.Name = "button_PCI_Security";
            this.button_PCI_Security.Size = new System.Drawing.Size(75, 42);
            this.button_PCI_Security.TabIndex = 77;
            this.button_PCI_Security.Text = "Apply Security";
            this.button_PCI_Security.UseVisualStyleBackColor = true;
            this.button_PCI_Security.Click += new System.EventHandler(this.button_PCI_Security_Click);
            // 
            // checkBoxSortTables
            // 
            this.checkBoxSortTables.AutoSize = true;
            this.checkBoxSortTables.Location = new System.Drawing.Point(18, 185);
            this.checkBoxSortTables.Name = "checkBoxSortTables";
            this.checkBoxSortTables.Size = new System.Drawing.Size(167, 17);
            this.checkBoxSortTables.TabIndex = 76;
            this.checkBoxSortTables.Text = "Sort Scenario Tables by Code";
            this.checkBoxSortTables.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(298, 147);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(102, 13);
            this.label3.TabIndex = 75;
            this.label3.Text = "Language Selection";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.FormattingEnabled = true;
            this.comboBoxLanguage.Location = new System.Drawing.Point(429, 139);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(176, 21);
            this.comboBoxLanguage.TabIndex = 74;
            // 
            // checkBoxAutoUpdate
            // 
            this.checkBoxAutoUpdate.AutoSize = true;
            this.checkBoxAutoUpdate.Location = new System.Drawing.Point(18, 162);
            this.checkBoxAutoUpdate.Name = "checkBoxAutoUpdate";
            this.checkBoxAutoUpdate.Size = new System.Drawing.Size(183, 17);
            this.checkBoxAutoUpdate.TabIndex = 73;
            this.checkBoxAutoUpdate.Text = "Disable Automatic Update Check";
            this.checkBoxAutoUpdate.UseVisualStyleBackColor = true;
            this.checkBoxAutoUpdate.Visible = false;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.comboBoxAutoSave);
            this.groupBox7.Controls.Add(this.checkBoxAutoBIN);
            this.groupBox7.Controls.Add(this.label6);
            this.groupBox7.Controls.Add(this.numericUpDownCardPurge);
            this.groupBox7.Location = new System.Drawing.Point(18, 263);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(291, 142);
            this.groupBox7.TabIndex = 72;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "AutoSave";
            // 
            // comboBoxAutoSave
            // 
            this.comboBoxAutoSave.FormattingEnabled = true;
            this.comboBoxAutoSave.Location = new System.Drawing.Point(15, 19);
            this.comboBoxAutoSave.Name = "comboBoxAutoSave";
            this.comboBoxAutoSave.Size = new System.Drawing.Size(263, 21);
            this.comboBoxAutoSave.TabIndex = 0;
            // 
            // checkBoxAutoBIN
            // 
            this.checkBoxAutoBIN.AutoSize = true;
            this.checkBoxAutoBIN.Location = new System.Drawing.Point(15, 57);
            this.checkBoxAutoBIN.Name = "checkBoxAutoBIN";
            this.checkBoxAutoBIN.Size = new System.Drawing.Size(143, 17);
            this.checkBoxAutoBIN.TabIndex = 67;
            this.checkBoxAutoBIN.Text = "Group Autosaves by BIN";
            this.checkBoxAutoBIN.UseVisualStyleBackColor = true;
            // 
            // checkBoxSuppressWarn
            // 
            this.checkBoxSuppressWarn.AutoSize = true;
            this.checkBoxSuppressWarn.Location = new System.Drawing.Point(18, 116);
            this.checkBoxSuppressWarn.Name = "checkBoxSuppressWarn";
            this.checkBoxSuppressWarn.Size = new System.Drawing.Size(247, 17);
            this.checkBoxSuppressWarn.TabIndex = 71;
            this.checkBoxSuppressWarn.Text = "Show Warning When Error Suppression Active";
            this.checkBoxSuppressWarn.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(404, 100);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(128, 13);
            this.label16.TabIndex = 70;
            this.label16.Text = "Days to Keep Batch Data";
            // 
            // numericUpDown4
            // 
            this.numericUpDown4.Location = new System.Drawing.Point(344, 98);
            this.numericUpDown4.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericUpDown4.Name = "numericUpDown4";
            this.numericUpDown4.Size = new System.Drawing.Size(56, 20);
            this.numericUpDown4.TabIndex = 69;
            // 
            // tabPageRemoteFiles
            // 
            this.tabPageRemoteFiles.Controls.Add(this.label22);
            this.tabPageRemoteFiles.Controls.Add(this.textBoxImportedScenarios);
            this.tabPageRemoteFiles.Controls.Add(this.label19);
            this.tabPageRemoteFiles.Controls.Add(this.comboBoxReportType);
            this.tabPageRemoteFiles.Controls.Add(this.label2);
            this.tabPageRemoteFiles.Controls.Add(this.label1);
            this.tabPageRemoteFiles.Controls.Add(this.buttonFilesBrowse);
            this.tabPageRemoteFiles.Controls.Add(this.textBox1);
            this.tabPageRemoteFiles.Controls.Add(this.buttonFilesApply);
            this.tabPageRemoteFiles.Controls.Add(this.labelFileSelection);
            this.tabPageRemoteFiles.Controls.Add(this.comboBoxFiles);
            this.tabPageRemoteFiles.Controls.Add(this.labelFolderSelect);
            this.tabPageRemoteFiles.Controls.Add(this.buttonFolderApply);
            this.tabPageRemoteFiles.Controls.Add(this.buttonFolderBrowse);
            this.tabPageRemoteFiles.Controls.Add(this.textBoxFolderPath);
            this.tabPageRemoteFiles.Controls.Add(this.comboBoxFolders);
            this.tabPageRemoteFiles.Location = new System.Drawing.Point(4, 22);
            this.tabPageRemoteFiles.Name = "tabPageRemoteFiles";
            this.tabPageRemoteFiles.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageRemoteFiles.Size = new System.Drawing.Size(611, 429);
            this.tabPageRemoteFiles.TabIndex = 0;
            this.tabPageRemoteFiles.Text = "File Paths";
            this.tabPageRemoteFiles.UseVisualStyleBackColor = true;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(15, 24);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(292, 13);
            this.label22.TabIndex = 97;
            this.label22.Text = "Name of the folder into which imported scenarios are placed.";
            // 
            // textBoxImportedScenarios
            // 
            this.textBoxImportedScenarios.Location = new System.Drawing.Point(18, 40);
            this.textBoxImportedScenarios.Name = "textBoxImportedScenarios";
            this.textBoxImportedScenarios.Size = new System.Drawing.Size(351, 20);
            this.textBoxImportedScenarios.TabIndex = 96;
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(15, 331);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(90, 21);
            this.label19.TabIndex = 95;
            this.label19.Text = "Report format";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label19.Visible = false;
            // 
            // comboBoxReportType
            // 
            this.comboBoxReportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxReportType.FormattingEnabled = true;
            this.comboBoxReportType.Items.AddRange(new object[] {
            "HTML",
            "CSV",
            "HTML & CSV"});
            this.comboBoxReportType.Location = new System.Drawing.Point(111, 332);
            this.comboBoxReportType.Name = "comboBoxReportType";
            this.comboBoxReportType.Size = new System.Drawing.Size(258, 21);
            this.comboBoxReportType.TabIndex = 94;
            this.comboBoxReportType.Visible = false;
            this.comboBoxReportType.SelectedValueChanged += new System.EventHandler(this.reportType_SelectedValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 229);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(399, 13);
            this.label2.TabIndex = 93;
            this.label2.Text = "Select the folder path to be modified, make the desired changes, then click \"Appl" +
                "y\"";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 107);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(391, 13);
            this.label1.TabIndex = 92;
            this.label1.Text = "Select the file name to be modified, make the desired changes, then click \"Apply" +
                "\"";
            // 
            // buttonFilesBrowse
            // 
            this.buttonFilesBrowse.Enabled = false;
            this.buttonFilesBrowse.Location = new System.Drawing.Point(510, 148);
            this.buttonFilesBrowse.Name = "buttonFilesBrowse";
            this.buttonFilesBrowse.Size = new System.Drawing.Size(67, 23);
            this.buttonFilesBrowse.TabIndex = 91;
            this.buttonFilesBrowse.Text = "Browse";
            this.buttonFilesBrowse.UseVisualStyleBackColor = true;
            this.buttonFilesBrowse.Click += new System.EventHandler(this.buttonFilesBrowse_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(18, 150);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(477, 20);
            this.textBox1.TabIndex = 90;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // buttonFilesApply
            // 
            this.buttonFilesApply.Enabled = false;
            this.buttonFilesApply.Location = new System.Drawing.Point(420, 121);
            this.buttonFilesApply.Name = "buttonFilesApply";
            this.buttonFilesApply.Size = new System.Drawing.Size(75, 23);
            this.buttonFilesApply.TabIndex = 89;
            this.buttonFilesApply.Text = "Apply";
            this.buttonFilesApply.UseVisualStyleBackColor = true;
            this.buttonFilesApply.Click += new System.EventHandler(this.buttonFilesApply_Click);
            // 
            // labelFileSelection
            // 
            this.labelFileSelection.AutoSize = true;
            this.labelFileSelection.Location = new System.Drawing.Point(15, 94);
            this.labelFileSelection.Name = "labelFileSelection";
            this.labelFileSelection.Size = new System.Drawing.Size(127, 13);
            this.labelFileSelection.TabIndex = 88;
            this.labelFileSelection.Text = "Define Configuration Files";
            // 
            // comboBoxFiles
            // 
            this.comboBoxFiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFiles.FormattingEnabled = true;
            this.comboBoxFiles.Items.AddRange(new object[] {
            "User Data File",
            "RSA Public Keys File",
            "Scenario Shortcut Buttons Definition File"});
            this.comboBoxFiles.Location = new System.Drawing.Point(18, 123);
            this.comboBoxFiles.Name = "comboBoxFiles";
            this.comboBoxFiles.Size = new System.Drawing.Size(351, 21);
            this.comboBoxFiles.TabIndex = 87;
            this.comboBoxFiles.SelectedIndexChanged += new System.EventHandler(this.comboBoxFiles_SelectedIndexChanged);
            // 
            // labelFolderSelect
            // 
            this.labelFolderSelect.AutoSize = true;
            this.labelFolderSelect.Location = new System.Drawing.Point(15, 216);
            this.labelFolderSelect.Name = "labelFolderSelect";
            this.labelFolderSelect.Size = new System.Drawing.Size(100, 13);
            this.labelFolderSelect.TabIndex = 86;
            this.labelFolderSelect.Text = "Define Folder Paths";
            // 
            // buttonFolderApply
            // 
            this.buttonFolderApply.Enabled = false;
            this.buttonFolderApply.Location = new System.Drawing.Point(420, 245);
            this.buttonFolderApply.Name = "buttonFolderApply";
            this.buttonFolderApply.Size = new System.Drawing.Size(75, 23);
            this.buttonFolderApply.TabIndex = 85;
            this.buttonFolderApply.Text = "Apply";
            this.buttonFolderApply.UseVisualStyleBackColor = true;
            this.buttonFolderApply.Click += new System.EventHandler(this.buttonFolderApply_Click);
            // 
            // buttonFolderBrowse
            // 
            this.buttonFolderBrowse.Enabled = false;
            this.buttonFolderBrowse.Location = new System.Drawing.Point(510, 272);
            this.buttonFolderBrowse.Name = "buttonFolderBrowse";
            this.buttonFolderBrowse.Size = new System.Drawing.Size(67, 23);
            this.buttonFolderBrowse.TabIndex = 84;
            this.buttonFolderBrowse.Text = "Browse";
            this.buttonFolderBrowse.UseVisualStyleBackColor = true;
            this.buttonFolderBrowse.Click += new System.EventHandler(this.buttonFolderBrowse_Click);
            // 
            // textBoxFolderPath
            // 
            this.textBoxFolderPath.Location = new System.Drawing.Point(18, 272);
            this.textBoxFolderPath.Name = "textBoxFolderPath";
            this.textBoxFolderPath.Size = new System.Drawing.Size(477, 20);
            this.textBoxFolderPath.TabIndex = 83;
            this.textBoxFolderPath.TextChanged += new System.EventHandler(this.textBoxFolderPath_TextChanged);
            // 
            // comboBoxFolders
            // 
            this.comboBoxFolders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFolders.FormattingEnabled = true;
            this.comboBoxFolders.Items.AddRange(new object[] {
            "Scenario Base",
            "Card Data Storage",
            "Reference Specifications",
            "Livery Images",
            "Shortcut Button Images",
            "Automatic Daily Report"});
            this.comboBoxFolders.Location = new System.Drawing.Point(18, 245);
            this.comboBoxFolders.Name = "comboBoxFolders";
            this.comboBoxFolders.Size = new System.Drawing.Size(351, 21);
            this.comboBoxFolders.TabIndex = 82;
            this.comboBoxFolders.SelectedIndexChanged += new System.EventHandler(this.comboBoxFolders_SelectedIndexChanged);
            // 
            // tabPageSecurity
            // 
            this.tabPageSecurity.Controls.Add(this.labelDBase);
            this.tabPageSecurity.Controls.Add(this.comboBoxDBase);
            this.tabPageSecurity.Controls.Add(this.dbaseInfo4);
            this.tabPageSecurity.Controls.Add(this.dbaseInfo3);
            this.tabPageSecurity.Controls.Add(this.dbaseInfo2);
            this.tabPageSecurity.Controls.Add(this.labelInfo);
            this.tabPageSecurity.Controls.Add(this.dbaseInfo1);
            this.tabPageSecurity.Controls.Add(this.groupBox8);
            this.tabPageSecurity.Controls.Add(this.groupBox1);
            this.tabPageSecurity.Controls.Add(this.groupBox4);
            this.tabPageSecurity.Location = new System.Drawing.Point(4, 22);
            this.tabPageSecurity.Name = "tabPageSecurity";
            this.tabPageSecurity.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSecurity.Size = new System.Drawing.Size(611, 429);
            this.tabPageSecurity.TabIndex = 2;
            this.tabPageSecurity.Text = "DataBase & Security";
            this.tabPageSecurity.UseVisualStyleBackColor = true;
            // 
            // labelDBase
            // 
            this.labelDBase.Location = new System.Drawing.Point(73, 146);
            this.labelDBase.Name = "labelDBase";
            this.labelDBase.Size = new System.Drawing.Size(232, 21);
            this.labelDBase.TabIndex = 77;
            this.labelDBase.Text = "Data Base Type";
            this.labelDBase.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxDBase
            // 
            this.comboBoxDBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDBase.FormattingEnabled = true;
            this.comboBoxDBase.Items.AddRange(new object[] {
            "Cyvetix Encrypted XML",
            "User Provided ODBC Data Source"});
            this.comboBoxDBase.Location = new System.Drawing.Point(316, 146);
            this.comboBoxDBase.Name = "comboBoxDBase";
            this.comboBoxDBase.Size = new System.Drawing.Size(229, 21);
            this.comboBoxDBase.TabIndex = 76;
            // 
            // dbaseInfo4
            // 
            this.dbaseInfo4.Location = new System.Drawing.Point(65, 109);
            this.dbaseInfo4.Name = "dbaseInfo4";
            this.dbaseInfo4.Size = new System.Drawing.Size(477, 20);
            this.dbaseInfo4.TabIndex = 75;
            // 
            // dbaseInfo3
            // 
            this.dbaseInfo3.Location = new System.Drawing.Point(65, 83);
            this.dbaseInfo3.Name = "dbaseInfo3";
            this.dbaseInfo3.Size = new System.Drawing.Size(477, 20);
            this.dbaseInfo3.TabIndex = 74;
            // 
            // dbaseInfo2
            // 
            this.dbaseInfo2.Location = new System.Drawing.Point(65, 57);
            this.dbaseInfo2.Name = "dbaseInfo2";
            this.dbaseInfo2.Size = new System.Drawing.Size(477, 20);
            this.dbaseInfo2.TabIndex = 73;
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(65, 15);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(206, 13);
            this.labelInfo.TabIndex = 72;
            this.labelInfo.Text = "Card/Batch Save Information Field Names";
            // 
            // dbaseInfo1
            // 
            this.dbaseInfo1.Location = new System.Drawing.Point(65, 31);
            this.dbaseInfo1.Name = "dbaseInfo1";
            this.dbaseInfo1.Size = new System.Drawing.Size(477, 20);
            this.dbaseInfo1.TabIndex = 71;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.checkBoxEncryptIndex);
            this.groupBox8.Controls.Add(this.checkBoxEncryptCards);
            this.groupBox8.Location = new System.Drawing.Point(396, 209);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(200, 81);
            this.groupBox8.TabIndex = 70;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Saved Test Data";
            // 
            // checkBoxEncryptIndex
            // 
            this.checkBoxEncryptIndex.AutoSize = true;
            this.checkBoxEncryptIndex.Location = new System.Drawing.Point(6, 53);
            this.checkBoxEncryptIndex.Name = "checkBoxEncryptIndex";
            this.checkBoxEncryptIndex.Size = new System.Drawing.Size(140, 17);
            this.checkBoxEncryptIndex.TabIndex = 70;
            this.checkBoxEncryptIndex.Text = "Encrypt Database Index";
            this.checkBoxEncryptIndex.UseVisualStyleBackColor = true;
            // 
            // checkBoxEncryptCards
            // 
            this.checkBoxEncryptCards.AutoSize = true;
            this.checkBoxEncryptCards.Location = new System.Drawing.Point(6, 30);
            this.checkBoxEncryptCards.Name = "checkBoxEncryptCards";
            this.checkBoxEncryptCards.Size = new System.Drawing.Size(122, 17);
            this.checkBoxEncryptCards.TabIndex = 69;
            this.checkBoxEncryptCards.Text = "Encrypt Card Details";
            this.checkBoxEncryptCards.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkShutDown);
            this.groupBox1.Controls.Add(this.checkLogOff);
            this.groupBox1.Controls.Add(this.checkClearScreen);
            this.groupBox1.Controls.Add(this.numericUpDown2);
            this.groupBox1.Controls.Add(this.numericUpDown3);
            this.groupBox1.Location = new System.Drawing.Point(6, 201);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(243, 89);
            this.groupBox1.TabIndex = 68;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "No Activity Timeouts (minutes)";
            // 
            // checkShutDown
            // 
            this.checkShutDown.AutoSize = true;
            this.checkShutDown.Location = new System.Drawing.Point(6, 65);
            this.checkShutDown.Name = "checkShutDown";
            this.checkShutDown.Size = new System.Drawing.Size(136, 17);
            this.checkShutDown.TabIndex = 7;
            this.checkShutDown.Text = "Shut Down after Logoff";
            this.checkShutDown.UseVisualStyleBackColor = true;
            // 
            // checkLogOff
            // 
            this.checkLogOff.AutoSize = true;
            this.checkLogOff.Location = new System.Drawing.Point(6, 42);
            this.checkLogOff.Name = "checkLogOff";
            this.checkLogOff.Size = new System.Drawing.Size(86, 17);
            this.checkLogOff.TabIndex = 6;
            this.checkLogOff.Text = "Log Off User";
            this.checkLogOff.UseVisualStyleBackColor = true;
            // 
            // checkClearScreen
            // 
            this.checkClearScreen.AutoSize = true;
            this.checkClearScreen.Location = new System.Drawing.Point(6, 19);
            this.checkClearScreen.Name = "checkClearScreen";
            this.checkClearScreen.Size = new System.Drawing.Size(87, 17);
            this.checkClearScreen.TabIndex = 5;
            this.checkClearScreen.Text = "Clear Screen";
            this.checkClearScreen.UseVisualStyleBackColor = true;
            // 
            // numericUpDown2
            // 
            this.numericUpDown2.Location = new System.Drawing.Point(176, 19);
            this.numericUpDown2.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new System.Drawing.Size(58, 20);
            this.numericUpDown2.TabIndex = 2;
            // 
            // numericUpDown3
            // 
            this.numericUpDown3.Location = new System.Drawing.Point(176, 45);
            this.numericUpDown3.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new System.Drawing.Size(58, 20);
            this.numericUpDown3.TabIndex = 0;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.checkBoxMaskCN);
            this.groupBox4.Controls.Add(this.checkBoxMaskEffective);
            this.groupBox4.Controls.Add(this.checkBoxExpiryMask);
            this.groupBox4.Controls.Add(this.label17);
            this.groupBox4.Controls.Add(this.numericUpDownPANBegin);
            this.groupBox4.Controls.Add(this.numericUpDownPANEnd);
            this.groupBox4.Controls.Add(this.checkBoxMaskSummary);
            this.groupBox4.Controls.Add(this.checkBoxHidePerso);
            this.groupBox4.Controls.Add(this.checkBoxMaskAcc);
            this.groupBox4.Location = new System.Drawing.Point(6, 296);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(590, 127);
            this.groupBox4.TabIndex = 56;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Personal Card Data Display";
            // 
            // checkBoxMaskEffective
            // 
            this.checkBoxMaskEffective.AutoSize = true;
            this.checkBoxMaskEffective.Location = new System.Drawing.Point(10, 81);
            this.checkBoxMaskEffective.Name = "checkBoxMaskEffective";
            this.checkBoxMaskEffective.Size = new System.Drawing.Size(123, 17);
            this.checkBoxMaskEffective.TabIndex = 60;
            this.checkBoxMaskEffective.Text = "Mask Effective Date";
            this.checkBoxMaskEffective.UseVisualStyleBackColor = true;
            // 
            // checkBoxExpiryMask
            // 
            this.checkBoxExpiryMask.AutoSize = true;
            this.checkBoxExpiryMask.Location = new System.Drawing.Point(10, 62);
            this.checkBoxExpiryMask.Name = "checkBoxExpiryMask";
            this.checkBoxExpiryMask.Size = new System.Drawing.Size(109, 17);
            this.checkBoxExpiryMask.TabIndex = 59;
            this.checkBoxExpiryMask.Text = "Mask Expiry Date";
            this.checkBoxExpiryMask.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(406, 56);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(175, 13);
            this.label17.TabIndex = 58;
            this.label17.Text = "Start - Acc. No. Digits in Clear - End";
            // 
            // numericUpDownPANBegin
            // 
            this.numericUpDownPANBegin.Location = new System.Drawing.Point(409, 72);
            this.numericUpDownPANBegin.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownPANBegin.Name = "numericUpDownPANBegin";
            this.numericUpDownPANBegin.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownPANBegin.TabIndex = 57;
            // 
            // numericUpDownPANEnd
            // 
            this.numericUpDownPANEnd.Location = new System.Drawing.Point(522, 72);
            this.numericUpDownPANEnd.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownPANEnd.Name = "numericUpDownPANEnd";
            this.numericUpDownPANEnd.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownPANEnd.TabIndex = 56;
            // 
            // checkBoxMaskSummary
            // 
            this.checkBoxMaskSummary.AutoSize = true;
            this.checkBoxMaskSummary.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxMaskSummary.Location = new System.Drawing.Point(421, 19);
            this.checkBoxMaskSummary.Name = "checkBoxMaskSummary";
            this.checkBoxMaskSummary.Size = new System.Drawing.Size(159, 17);
            this.checkBoxMaskSummary.TabIndex = 55;
            this.checkBoxMaskSummary.Text = "Mask Summary Screen Only";
            this.checkBoxMaskSummary.UseVisualStyleBackColor = true;
            // 
            // tabPageLogin
            // 
            this.tabPageLogin.Controls.Add(this.groupBox6);
            this.tabPageLogin.Controls.Add(this.groupBox5);
            this.tabPageLogin.Controls.Add(this.groupBox3);
            this.tabPageLogin.Controls.Add(this.label10);
            this.tabPageLogin.Location = new System.Drawing.Point(4, 22);
            this.tabPageLogin.Name = "tabPageLogin";
            this.tabPageLogin.Size = new System.Drawing.Size(611, 429);
            this.tabPageLogin.TabIndex = 3;
            this.tabPageLogin.Text = "Login Settings";
            this.tabPageLogin.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.checkBoxImmediateLogin);
            this.groupBox6.Controls.Add(this.label20);
            this.groupBox6.Controls.Add(this.numericUpDownCloseWait);
            this.groupBox6.Controls.Add(this.numericUpDownTimeCard);
            this.groupBox6.Controls.Add(this.label18);
            this.groupBox6.Controls.Add(this.checkBoxKillOnShutdown);
            this.groupBox6.Controls.Add(this.checkBoxKillOnTimeout);
            this.groupBox6.Location = new System.Drawing.Point(15, 17);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(590, 92);
            this.groupBox6.TabIndex = 58;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Card Login";
            // 
            // checkBoxImmediateLogin
            // 
            this.checkBoxImmediateLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.checkBoxImmediateLogin.AutoSize = true;
            this.checkBoxImmediateLogin.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxImmediateLogin.Location = new System.Drawing.Point(337, 19);
            this.checkBoxImmediateLogin.Name = "checkBoxImmediateLogin";
            this.checkBoxImmediateLogin.Size = new System.Drawing.Size(243, 17);
            this.checkBoxImmediateLogin.TabIndex = 7;
            this.checkBoxImmediateLogin.Text = "Allow immediate login if card present at startup";
            this.checkBoxImmediateLogin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxImmediateLogin.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            this.label20.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label20.Location = new System.Drawing.Point(426, 66);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(63, 23);
            this.label20.TabIndex = 6;
            this.label20.Text = "Shutdown";
            this.label20.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownCloseWait
            // 
            this.numericUpDownCloseWait.Location = new System.Drawing.Point(495, 62);
            this.numericUpDownCloseWait.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.numericUpDownCloseWait.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownCloseWait.Name = "numericUpDownCloseWait";
            this.numericUpDownCloseWait.Size = new System.Drawing.Size(57, 20);
            this.numericUpDownCloseWait.TabIndex = 4;
            this.numericUpDownCloseWait.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // numericUpDownTimeCard
            // 
            this.numericUpDownTimeCard.Location = new System.Drawing.Point(363, 62);
            this.numericUpDownTimeCard.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.numericUpDownTimeCard.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownTimeCard.Name = "numericUpDownTimeCard";
            this.numericUpDownTimeCard.Size = new System.Drawing.Size(57, 20);
            this.numericUpDownTimeCard.TabIndex = 3;
            this.numericUpDownTimeCard.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label18
            // 
            this.label18.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label18.Location = new System.Drawing.Point(11, 66);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(346, 23);
            this.label18.TabIndex = 2;
            this.label18.Text = "Seconds to hold \"Remove Card\" warning  -  Timeout";
            this.label18.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // checkBoxKillOnShutdown
            // 
            this.checkBoxKillOnShutdown.AutoSize = true;
            this.checkBoxKillOnShutdown.Location = new System.Drawing.Point(11, 42);
            this.checkBoxKillOnShutdown.Name = "checkBoxKillOnShutdown";
            this.checkBoxKillOnShutdown.Size = new System.Drawing.Size(231, 17);
            this.checkBoxKillOnShutdown.TabIndex = 1;
            this.checkBoxKillOnShutdown.Text = "Invalidate card not removed after shutdown";
            this.checkBoxKillOnShutdown.UseVisualStyleBackColor = true;
            // 
            // checkBoxKillOnTimeout
            // 
            this.checkBoxKillOnTimeout.AutoSize = true;
            this.checkBoxKillOnTimeout.Location = new System.Drawing.Point(11, 19);
            this.checkBoxKillOnTimeout.Name = "checkBoxKillOnTimeout";
            this.checkBoxKillOnTimeout.Size = new System.Drawing.Size(242, 17);
            this.checkBoxKillOnTimeout.TabIndex = 0;
            this.checkBoxKillOnTimeout.Text = "Invalidate card not removed after timed logout";
            this.checkBoxKillOnTimeout.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label21);
            this.groupBox5.Controls.Add(this.comboBoxWinLogin);
            this.groupBox5.Controls.Add(this.label14);
            this.groupBox5.Controls.Add(this.numericUpDown1);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.numericUpDownDeleteInactive);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.numericUpDownLoginRetries);
            this.groupBox5.Location = new System.Drawing.Point(15, 123);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(590, 76);
            this.groupBox5.TabIndex = 57;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Name/Password Login";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(213, 47);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(105, 13);
            this.label21.TabIndex = 15;
            this.label21.Text = "Windows User Login";
            // 
            // comboBoxWinLogin
            // 
            this.comboBoxWinLogin.FormattingEnabled = true;
            this.comboBoxWinLogin.Items.AddRange(new object[] {
            "Always Log in Explicitly",
            "Click button for Windows User",
            "Windows User Automatically"});
            this.comboBoxWinLogin.Location = new System.Drawing.Point(10, 44);
            this.comboBoxWinLogin.Name = "comboBoxWinLogin";
            this.comboBoxWinLogin.Size = new System.Drawing.Size(197, 21);
            this.comboBoxWinLogin.TabIndex = 14;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(74, 21);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(213, 13);
            this.label14.TabIndex = 13;
            this.label14.Text = "Minutes to Suspend User after Login Failure";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(11, 19);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(58, 20);
            this.numericUpDown1.TabIndex = 12;
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label12.Location = new System.Drawing.Point(292, 21);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(224, 18);
            this.label12.TabIndex = 9;
            this.label12.Text = "Days after which to Remove Inactive Users";
            this.label12.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownDeleteInactive
            // 
            this.numericUpDownDeleteInactive.Location = new System.Drawing.Point(522, 19);
            this.numericUpDownDeleteInactive.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericUpDownDeleteInactive.Name = "numericUpDownDeleteInactive";
            this.numericUpDownDeleteInactive.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownDeleteInactive.TabIndex = 8;
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label11.Location = new System.Drawing.Point(294, 47);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(224, 18);
            this.label11.TabIndex = 7;
            this.label11.Text = "Maximum Password Entry Attempts";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownLoginRetries
            // 
            this.numericUpDownLoginRetries.Location = new System.Drawing.Point(524, 45);
            this.numericUpDownLoginRetries.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownLoginRetries.Name = "numericUpDownLoginRetries";
            this.numericUpDownLoginRetries.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownLoginRetries.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.checkBoxPCI_Combo);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.textBoxRegexp);
            this.groupBox3.Controls.Add(this.buttonBrowse);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.textBoxForbiddenFile);
            this.groupBox3.Controls.Add(this.checkBoxAlpha);
            this.groupBox3.Controls.Add(this.checkBoxSpecial);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.numericUpDownChangePeriod);
            this.groupBox3.Controls.Add(this.checkBoxForceChange);
            this.groupBox3.Controls.Add(this.checkBoxWeak);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.numericUpDownNoRepeat);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.numericUpDownPassLength);
            this.groupBox3.Controls.Add(this.checkBoxNumeric);
            this.groupBox3.Controls.Add(this.checkBoxLowerCase);
            this.groupBox3.Controls.Add(this.checkBoxUpperCase);
            this.groupBox3.Location = new System.Drawing.Point(15, 205);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(590, 217);
            this.groupBox3.TabIndex = 55;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Password Rules";
            // 
            // checkBoxPCI_Combo
            // 
            this.checkBoxPCI_Combo.AutoSize = true;
            this.checkBoxPCI_Combo.Location = new System.Drawing.Point(11, 107);
            this.checkBoxPCI_Combo.Name = "checkBoxPCI_Combo";
            this.checkBoxPCI_Combo.Size = new System.Drawing.Size(175, 17);
            this.checkBoxPCI_Combo.TabIndex = 19;
            this.checkBoxPCI_Combo.Text = "Require at least three of above.";
            this.checkBoxPCI_Combo.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(7, 194);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(167, 13);
            this.label15.TabIndex = 18;
            this.label15.Text = "Regular Expression, Reject match";
            // 
            // textBoxRegexp
            // 
            this.textBoxRegexp.Location = new System.Drawing.Point(230, 191);
            this.textBoxRegexp.Name = "textBoxRegexp";
            this.textBoxRegexp.Size = new System.Drawing.Size(350, 20);
            this.textBoxRegexp.TabIndex = 17;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(555, 163);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(27, 23);
            this.buttonBrowse.TabIndex = 16;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(7, 172);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(107, 13);
            this.label13.TabIndex = 15;
            this.label13.Text = "Forbidden Words File";
            // 
            // textBoxForbiddenFile
            // 
            this.textBoxForbiddenFile.Location = new System.Drawing.Point(230, 165);
            this.textBoxForbiddenFile.Name = "textBoxForbiddenFile";
            this.textBoxForbiddenFile.Size = new System.Drawing.Size(319, 20);
            this.textBoxForbiddenFile.TabIndex = 14;
            // 
            // checkBoxAlpha
            // 
            this.checkBoxAlpha.AutoSize = true;
            this.checkBoxAlpha.Location = new System.Drawing.Point(11, 130);
            this.checkBoxAlpha.Name = "checkBoxAlpha";
            this.checkBoxAlpha.Size = new System.Drawing.Size(147, 17);
            this.checkBoxAlpha.TabIndex = 13;
            this.checkBoxAlpha.Text = "Require Alpha Characters";
            this.checkBoxAlpha.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpecial
            // 
            this.checkBoxSpecial.AutoSize = true;
            this.checkBoxSpecial.Location = new System.Drawing.Point(11, 84);
            this.checkBoxSpecial.Name = "checkBoxSpecial";
            this.checkBoxSpecial.Size = new System.Drawing.Size(150, 17);
            this.checkBoxSpecial.TabIndex = 12;
            this.checkBoxSpecial.Text = "Require Special Character";
            this.checkBoxSpecial.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label9.Location = new System.Drawing.Point(311, 73);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(191, 18);
            this.label9.TabIndex = 10;
            this.label9.Text = "Max Days Before Forced Change";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownChangePeriod
            // 
            this.numericUpDownChangePeriod.Location = new System.Drawing.Point(508, 71);
            this.numericUpDownChangePeriod.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericUpDownChangePeriod.Name = "numericUpDownChangePeriod";
            this.numericUpDownChangePeriod.Size = new System.Drawing.Size(73, 20);
            this.numericUpDownChangePeriod.TabIndex = 9;
            // 
            // checkBoxForceChange
            // 
            this.checkBoxForceChange.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.checkBoxForceChange.AutoSize = true;
            this.checkBoxForceChange.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxForceChange.Location = new System.Drawing.Point(422, 97);
            this.checkBoxForceChange.Name = "checkBoxForceChange";
            this.checkBoxForceChange.Size = new System.Drawing.Size(159, 17);
            this.checkBoxForceChange.TabIndex = 8;
            this.checkBoxForceChange.Text = "Force Change on First Login";
            this.checkBoxForceChange.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxForceChange.UseVisualStyleBackColor = true;
            // 
            // checkBoxWeak
            // 
            this.checkBoxWeak.AutoSize = true;
            this.checkBoxWeak.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxWeak.Location = new System.Drawing.Point(437, 120);
            this.checkBoxWeak.Name = "checkBoxWeak";
            this.checkBoxWeak.Size = new System.Drawing.Size(143, 17);
            this.checkBoxWeak.TabIndex = 7;
            this.checkBoxWeak.Text = "Reject Weak Passwords";
            this.checkBoxWeak.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label8.Location = new System.Drawing.Point(308, 47);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(224, 18);
            this.label8.TabIndex = 6;
            this.label8.Text = "Minimum Changes Before Repeat Allowed";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownNoRepeat
            // 
            this.numericUpDownNoRepeat.Location = new System.Drawing.Point(541, 45);
            this.numericUpDownNoRepeat.Name = "numericUpDownNoRepeat";
            this.numericUpDownNoRepeat.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownNoRepeat.TabIndex = 5;
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label7.Location = new System.Drawing.Point(311, 21);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(224, 18);
            this.label7.TabIndex = 4;
            this.label7.Text = "Minimum Length";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownPassLength
            // 
            this.numericUpDownPassLength.Location = new System.Drawing.Point(541, 19);
            this.numericUpDownPassLength.Name = "numericUpDownPassLength";
            this.numericUpDownPassLength.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownPassLength.TabIndex = 3;
            this.numericUpDownPassLength.ValueChanged += new System.EventHandler(this.numericUpDownPassLength_ValueChanged);
            // 
            // checkBoxNumeric
            // 
            this.checkBoxNumeric.AutoSize = true;
            this.checkBoxNumeric.Location = new System.Drawing.Point(11, 61);
            this.checkBoxNumeric.Name = "checkBoxNumeric";
            this.checkBoxNumeric.Size = new System.Drawing.Size(159, 17);
            this.checkBoxNumeric.TabIndex = 2;
            this.checkBoxNumeric.Text = "Require Numeric Characters";
            this.checkBoxNumeric.UseVisualStyleBackColor = true;
            // 
            // checkBoxLowerCase
            // 
            this.checkBoxLowerCase.AutoSize = true;
            this.checkBoxLowerCase.Location = new System.Drawing.Point(11, 42);
            this.checkBoxLowerCase.Name = "checkBoxLowerCase";
            this.checkBoxLowerCase.Size = new System.Drawing.Size(176, 17);
            this.checkBoxLowerCase.TabIndex = 1;
            this.checkBoxLowerCase.Text = "Require Lower Case Characters";
            this.checkBoxLowerCase.UseVisualStyleBackColor = true;
            // 
            // checkBoxUpperCase
            // 
            this.checkBoxUpperCase.AutoSize = true;
            this.checkBoxUpperCase.Location = new System.Drawing.Point(11, 19);
            this.checkBoxUpperCase.Name = "checkBoxUpperCase";
            this.checkBoxUpperCase.Size = new System.Drawing.Size(176, 17);
            this.checkBoxUpperCase.TabIndex = 0;
            this.checkBoxUpperCase.Text = "Require Upper Case Characters";
            this.checkBoxUpperCase.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(64, 1);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(440, 13);
            this.label10.TabIndex = 11;
            this.label10.Text = "NB. Any changes to password rules will become effective next time the software is" +
                " re-started";
            // 
            // tagReport
            // 
            this.tagReport.Controls.Add(this.label25);
            this.tagReport.Controls.Add(this.checkBoxXMLRep);
            this.tagReport.Controls.Add(this.label24);
            this.tagReport.Controls.Add(this.label23);
            this.tagReport.Controls.Add(this.checkBoxNoPDF);
            this.tagReport.Controls.Add(this.checkBoxLog);
            this.tagReport.Controls.Add(this.checkBoxdetailstree);
            this.tagReport.Location = new System.Drawing.Point(4, 22);
            this.tagReport.Name = "tagReport";
            this.tagReport.Padding = new System.Windows.Forms.Padding(3);
            this.tagReport.Size = new System.Drawing.Size(611, 429);
            this.tagReport.TabIndex = 4;
            this.tagReport.Text = "Report settings";
            this.tagReport.UseVisualStyleBackColor = true;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label25.Location = new System.Drawing.Point(16, 172);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(89, 13);
            this.label25.TabIndex = 4;
            this.label25.Text = "PDF and XML ";
            // 
            // checkBoxXMLRep
            // 
            this.checkBoxXMLRep.AutoSize = true;
            this.checkBoxXMLRep.Location = new System.Drawing.Point(18, 135);
            this.checkBoxXMLRep.Name = "checkBoxXMLRep";
            this.checkBoxXMLRep.Size = new System.Drawing.Size(136, 17);
            this.checkBoxXMLRep.TabIndex = 3;
            this.checkBoxXMLRep.Text = "XML Report generation";
            this.checkBoxXMLRep.UseVisualStyleBackColor = true;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label24.Location = new System.Drawing.Point(13, 107);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(138, 13);
            this.label24.TabIndex = 2;
            this.label24.Text = "XML Report generation";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label23.Location = new System.Drawing.Point(15, 24);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(159, 13);
            this.label23.TabIndex = 1;
            this.label23.Text = "PDF results export settings";
            // 
            // checkBoxNoPDF
            // 
            this.checkBoxNoPDF.AutoSize = true;
            this.checkBoxNoPDF.Location = new System.Drawing.Point(18, 76);
            this.checkBoxNoPDF.Name = "checkBoxNoPDF";
            this.checkBoxNoPDF.Size = new System.Drawing.Size(105, 17);
            this.checkBoxNoPDF.TabIndex = 0;
            this.checkBoxNoPDF.Text = "Do not print PDF";
            this.checkBoxNoPDF.UseVisualStyleBackColor = true;
            // 
            // checkBoxLog
            // 
            this.checkBoxLog.AutoSize = true;
            this.checkBoxLog.Location = new System.Drawing.Point(14, 200);
            this.checkBoxLog.Name = "checkBoxLog";
            this.checkBoxLog.Size = new System.Drawing.Size(137, 17);
            this.checkBoxLog.TabIndex = 0;
            this.checkBoxLog.Text = "Include Engineering log";
            this.checkBoxLog.UseVisualStyleBackColor = true;
            // 
            // checkBoxdetailstree
            // 
            this.checkBoxdetailstree.AutoSize = true;
            this.checkBoxdetailstree.Checked = true;
            this.checkBoxdetailstree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxdetailstree.Location = new System.Drawing.Point(18, 53);
            this.checkBoxdetailstree.Name = "checkBoxdetailstree";
            this.checkBoxdetailstree.Size = new System.Drawing.Size(121, 17);
            this.checkBoxdetailstree.TabIndex = 0;
            this.checkBoxdetailstree.Text = "Include Details Tree";
            this.checkBoxdetailstree.UseVisualStyleBackColor = true;
            // 
            // checkBoxMaskCN
            // 
            this.checkBoxMaskCN.AutoSize = true;
            this.checkBoxMaskCN.Location = new System.Drawing.Point(10, 104);
            this.checkBoxMaskCN.Name = "checkBoxMaskCN";
            this.checkBoxMaskCN.Size = new System.Drawing.Size(137, 17);
            this.checkBoxMaskCN.TabIndex = 60;
            this.checkBoxMaskCN.Text = "Mask Cardholder Name";
            this.checkBoxMaskCN.UseVisualStyleBackColor = true;
            // 
            // FormProgSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(647, 521);
            this.Controls.Add(this.tabControlSettings);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(683, 700);
            this.Name = "FormProgSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Program Settings";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUsagePurge)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCardPurge)).EndInit();
            this.tabControlSettings.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).EndInit();
            this.tabPageRemoteFiles.ResumeLayout(false);
            this.tabPageRemoteFiles.PerformLayout();
            this.tabPageSecurity.ResumeLayout(false);
            this.tabPageSecurity.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPANBegin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPANEnd)).EndInit();
            this.tabPageLogin.ResumeLayout(false);
            this.tabPageLogin.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCloseWait)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeCard)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeleteInactive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoginRetries)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownChangePeriod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNoRepeat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPassLength)).EndInit();
            this.tagReport.ResumeLayout(false);
            this.tagReport.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
