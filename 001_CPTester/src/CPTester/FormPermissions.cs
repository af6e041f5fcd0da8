/*
 * Edits the per-grade permission strings held by a UserLogin through a tabbed dialog of check
 * boxes. Each string has one '0' or '1' character per Permissions.Perms position, optionally
 * followed by 'P' and a scenario access-code name. SetPermissions turns such a string into
 * mPermissionsArray and the box states, and buttonApply_Click reads the boxes back into the array
 * and rebuilds the string. The constructor fills the grade and access-code lists, uses the string
 * at index 11 to enable or disable boxes, and loads grade 1; choosing another grade reloads from
 * the UserLogin. Checking a scenario-changing box clears the access-code text, and choosing a code
 * unchecks those boxes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace CPTester
{
	public class FormPermissions : System.Windows.Forms.Form
	{
		/// <summary>
		/// One flag per Perms position for the grade being shown; filled from a string by
		/// SetPermissions and from the boxes by buttonApply_Click.
		/// </summary>
		private bool[] mPermissionsArray;
		/// <summary>
		/// Source and store of the per-grade strings, read through GetPermission and written
		/// through SetPermision.
		/// </summary>
		private UserLogin mUserLogin;		
		/// <summary>
		/// String last loaded for the selected grade; it is the baseline for Undo and for the
		/// change check in Apply.
		/// </summary>
		private string msPermissions = "";
		/// <summary>
		/// String rebuilt by Apply from the boxes and the access-code choice, then compared with
		/// msPermissions before it is stored.
		/// </summary>
		private string msNewPermissions = "";
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonReset;
		private System.Windows.Forms.ComboBox userTypeCombo;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.CheckBox checkBoxFileImportCPTExportFile;
		private System.Windows.Forms.CheckBox checkBoxFileImportCPTXMLFormat;
		private System.Windows.Forms.CheckBox checkBoxFileImportEngineersLog;
		private System.Windows.Forms.CheckBox checkBoxFileImportProfile;
		private System.Windows.Forms.CheckBox checkBoxFileExportBatchCertificate;
		private System.Windows.Forms.CheckBox checkBoxFileExportCardTestData;
		private System.Windows.Forms.CheckBox checkBoxFileExportDetailedResultsTree;
		private System.Windows.Forms.CheckBox checkBoxFileExportEnrolledUsers;
		private System.Windows.Forms.CheckBox checkBoxFileExportProfile;
		private System.Windows.Forms.CheckBox checkBoxFileExportTestReport;
		private System.Windows.Forms.CheckBox checkBoxFileExportUsageLogs;
		private System.Windows.Forms.CheckBox checkBoxFileExportTestCertificate;
		private System.Windows.Forms.CheckBox checkBoxTree;
		private System.Windows.Forms.CheckBox checkBoxReport;
		private System.Windows.Forms.CheckBox checkBoxEng;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.CheckBox checkBoxEditCurrentProfile;
		private System.Windows.Forms.CheckBox checkBoxViewCurrentProfile;
		private System.Windows.Forms.CheckBox checkBoxBatchDeleteBatch;
		private System.Windows.Forms.CheckBox checkBoxBatchResumeBatch;
		private System.Windows.Forms.CheckBox checkBoxBatchNewBatch;
		private System.Windows.Forms.CheckBox checkBoxProfileManagementRestore;
		private System.Windows.Forms.CheckBox checkBoxProfileManagementBackup;
		private System.Windows.Forms.CheckBox checkBoxProfileManagementDeleteProfile;
		private System.Windows.Forms.CheckBox checkBoxProfileManagementCreateNewProfile;
		private System.Windows.Forms.CheckBox checkBoxDeleteCardData;
		private System.Windows.Forms.CheckBox checkBoxRecallcardData;
		private System.Windows.Forms.CheckBox checkBoxToolsCardDatabase;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.CheckBox checkBoxToolsTclUtility;
		private System.Windows.Forms.CheckBox checkBoxPermissions;
		private System.Windows.Forms.CheckBox checkBoxUsersUserControl;
		private System.Windows.Forms.CheckBox checkBoxEditProgramSettings;
		private System.Windows.Forms.CheckBox checkBoxArrangeCardData;
		private System.Windows.Forms.CheckBox checkBoxToolsPublicKeysSavePublicKeys;
		private System.Windows.Forms.CheckBox checkBoxToolsPublicKeysImportPublicKeys;
		private System.Windows.Forms.CheckBox checkBoxFileRestore;
		private System.Windows.Forms.CheckBox checkBoxFileBackupEntireSystem;
		private System.Windows.Forms.CheckBox checkBoxAssignShortcuts;
		private System.Windows.Forms.CheckBox checkBoxFileImportTestResults;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboAccessCodes;
		private System.Windows.Forms.CheckBox checkBoxProfileLoader;
		private System.Windows.Forms.Button buttonNameChange;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.CheckBox checkBoxRemoteView;
		private System.Windows.Forms.CheckBox checkBoxCPV;
		private System.Windows.Forms.CheckBox checkBoxUsageLog;
		private System.Windows.Forms.CheckBox checkBoxNeverMask;
		private System.Windows.Forms.CheckBox checkBoxReaderSetup;

		public FormPermissions(UserLogin userlogin)
		{
			InitializeComponent();

			mPermissionsArray = new bool[(int)Permissions.Perms.MAX_PERMISSIONS];
			mUserLogin = userlogin;
			// Grades 1 to 7 are added in order, so list index i always stands for grade i + 1,
			// which every handler below relies on.
			for(int item= 1; item < 8; item++)
			{
				userTypeCombo.Items.Add(FormMain.mGenSetAccess.GetUserGradeName(item));
			}
			// Grade 1 is read first because it matches index 0, which is selected next.
			msPermissions = userlogin.GetPermission(1);
			// Selecting index 0 raises userTypeCombo_SelectedIndexChanged, which already loads
			// grade 1 into the boxes; the access-code list is still empty then, so no code can be
			// selected yet.
			userTypeCombo.SelectedIndex = 0;

			// add profile access codes
			comboAccessCodes.Items.Add("None");

			string[] slist = FormMain.mGenSetAccess.GetProfileAccessCodes();
			int index;
			foreach (string str in slist)
			{
				// Only the text before the first '|' is listed; an entry with no '|' (-1) or one
				// starting with '|' (0) is skipped. For example "ABC|rest" adds "ABC".
				index = str.IndexOf('|');
				if (index > 0)
				{
					comboAccessCodes.Items.Add(str.Substring(0, index));
				}
			}

			// A result of 0 only hides the box; EnableBoxes and SetPermissions still set its
			// state, and Apply still writes its Checked value into the string.
			if (Permissions.Authorised("CE_MANAGER")==0)
			{
				checkBoxRemoteView.Visible = false;				
			}

			if (Permissions.Authorised("CE_CAT") == 0)
			{
				checkBoxToolsTclUtility.Visible = false;
			}


			// The string at index 11 of the UserLogin decides which boxes can be changed; it is
			// applied once here and is not read again when the grade changes.
			EnableBoxes(userlogin.GetPermission(11));
			// Loads grade 1 again now that the access-code list is filled, so a stored code suffix
			// can be selected.
			SetPermissions(msPermissions);
		}

		private void EnableBoxes(string permissions)
		{
			// Enable/Disable controls dependent upon settings of protected permissions
			// accross all user grades and prevent admin from changing them:
			// - if a protected permission setting is 0 the control is disabled
			// - if a protected permission setting is 1 the control is enabled 
			// 
			// Thus admin can loosen graded user access but can not use the permission dialog
			// to grant access to a status that has not been granted to users of all grades.

			bool[] availablePerms = new bool[(int)Permissions.Perms.MAX_PERMISSIONS];
			// Missing characters leave false, so a string shorter than the array disables every
			// box past its end; extra characters, including any access-code suffix, are ignored.
			// For "101", positions 0 and 2 are enabled and position 1 is disabled.
			for (int item = 0; item < permissions.Length && item < availablePerms.Length; item++)
			{
				availablePerms[item] = (permissions[item] == '1');
			}

			// Each box is tied to one Perms position, and the same pairing is repeated in
			// SetPermissions and buttonApply_Click, so a new permission needs a line in all three
			// places. Enabled does not change Checked, so a disabled box still shows, and saves,
			// its loaded value.
			checkBoxFileExportBatchCertificate.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_BATCH_CERTIFICATE];
			checkBoxFileExportCardTestData.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_DATA];
			checkBoxFileExportDetailedResultsTree.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_DETAILED_RESULTS_TREE];
			checkBoxFileExportEnrolledUsers.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_ENROLLED_USERS];
			checkBoxFileExportProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_PROFILE];
			checkBoxFileExportTestCertificate.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_CERTIFICATE];
			checkBoxFileExportTestReport.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_TEST_REPORT];
			checkBoxFileExportUsageLogs.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_USAGE_LOGS];
			checkBoxFileImportTestResults.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_TEST_RESULTS];
			checkBoxFileImportCPTExportFile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_CPT_EXPORT_FILE];
			checkBoxFileImportCPTXMLFormat.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_CPT_XML_FORMAT];
			checkBoxFileImportEngineersLog.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_ENGINEERS_LOG];
			checkBoxFileImportProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_PROFILE];
			checkBoxFileBackupEntireSystem.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EXPORT_ENTIRE_SYSTEM];
			checkBoxFileRestore.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_IMPORT_ENTIRE_SYSTEM];
			checkBoxEditProgramSettings.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EDIT_PROGRAM_SETTINGS];
			checkBoxReaderSetup.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EDIT_READER_SETTINGS];
			checkBoxBatchResumeBatch.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_BATCH_LOAD_BATCH];
			checkBoxBatchDeleteBatch.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_DELETE_BATCH];
			checkBoxBatchNewBatch.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_BATCH_NEW_BATCH];
			checkBoxProfileLoader.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PROFILE_LOAD];
			checkBoxViewCurrentProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE];
			checkBoxEditCurrentProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_EDIT_CURRENT_PROFILE];
			checkBoxProfileManagementDeleteProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE];
			checkBoxProfileManagementBackup.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_BACKUP_PROFILES];
			checkBoxProfileManagementRestore.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_RESTORE_BACKUP];
			checkBoxProfileManagementCreateNewProfile.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_CREATE_NEW_PROFILE];
			checkBoxRemoteView.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_MANAGEMENT_CONSOLE];
			checkBoxUsersUserControl.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_USERS_USER_CONTROL];
			checkBoxPermissions.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PERMISSIONS];
			checkBoxToolsTclUtility.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_TCL_UTILITY];
			checkBoxToolsPublicKeysImportPublicKeys.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS];
			checkBoxToolsPublicKeysSavePublicKeys.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS];
			checkBoxToolsCardDatabase.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_CARD_DATABASE_DIALOG];
			checkBoxRecallcardData.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_CARD_RECALL];
			checkBoxDeleteCardData.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_CARD_DELETE_DATA];
			checkBoxArrangeCardData.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_CARD_ARRANGE_UPLOADS];
			checkBoxTree.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_VIEW_DETAILED_RESULTS_TREE];
			checkBoxEng.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG];
			checkBoxReport.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_VIEW_TEST_REPORT];
			checkBoxAssignShortcuts.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_ASSIGN_SHORTCUTS];
			checkBoxCPV.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_CPV_FILES];
			checkBoxUsageLog.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_USAGE_LOGS];
			checkBoxNeverMask.Enabled = availablePerms[(int)Permissions.Perms.ALLOW_NEVER_MASK_CARD_DATA];
		}

		private void SetPermissions(string permissions)
		{
			// convert permissions string to array of bools
			for (int item = 0; item < permissions.Length && item < mPermissionsArray.Length; item++)
			{
				// Any character other than '1' gives false. Positions past the end of a short
				// string are not written and keep what the array held from the previous load.
				mPermissionsArray[item] = (permissions[item] == '1');
			}

			// update controls
			checkBoxFileExportBatchCertificate.Checked		= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_BATCH_CERTIFICATE];
			// Setting Checked on the edit, create or delete scenario box raises its CheckedChanged
			// handler, so loading a grade with one of them set clears the access-code text.
			checkBoxFileExportCardTestData.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_DATA];
			checkBoxFileExportDetailedResultsTree.Checked	= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_DETAILED_RESULTS_TREE];
			checkBoxFileExportEnrolledUsers.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_ENROLLED_USERS];
			checkBoxFileExportProfile.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_PROFILE];
			checkBoxFileExportTestCertificate.Checked		= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_CERTIFICATE];
			checkBoxFileExportTestReport.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_TEST_REPORT];
			checkBoxFileExportUsageLogs.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_USAGE_LOGS];
			checkBoxFileImportTestResults.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_TEST_RESULTS];
			checkBoxFileImportCPTExportFile.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_CPT_EXPORT_FILE];
			checkBoxFileImportCPTXMLFormat.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_CPT_XML_FORMAT];
			checkBoxFileImportEngineersLog.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_ENGINEERS_LOG];
			checkBoxFileImportProfile.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_PROFILE];
			checkBoxFileBackupEntireSystem.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_ENTIRE_SYSTEM];
			checkBoxFileRestore.Checked						= mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_ENTIRE_SYSTEM];
			checkBoxEditProgramSettings.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_PROGRAM_SETTINGS];
			checkBoxReaderSetup.Checked = mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_READER_SETTINGS];
			checkBoxBatchResumeBatch.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_BATCH_LOAD_BATCH];
			checkBoxBatchDeleteBatch.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_DELETE_BATCH];
			checkBoxBatchNewBatch.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_BATCH_NEW_BATCH];
			checkBoxProfileLoader.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_LOAD];
			checkBoxViewCurrentProfile.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE];
			checkBoxEditCurrentProfile.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_CURRENT_PROFILE];
			checkBoxProfileManagementDeleteProfile.Checked	= mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE];
			checkBoxProfileManagementBackup.Checked			= mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_BACKUP_PROFILES];
			checkBoxProfileManagementRestore.Checked		= mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_RESTORE_BACKUP];
			checkBoxProfileManagementCreateNewProfile.Checked	= mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_CREATE_NEW_PROFILE];
			checkBoxRemoteView.Checked						= mPermissionsArray[(int)Permissions.Perms.ALLOW_MANAGEMENT_CONSOLE];
			checkBoxUsersUserControl.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_USERS_USER_CONTROL];
			checkBoxPermissions.Checked						= mPermissionsArray[(int)Permissions.Perms.ALLOW_PERMISSIONS];
			checkBoxToolsTclUtility.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_TCL_UTILITY];
			checkBoxToolsPublicKeysImportPublicKeys.Checked = mPermissionsArray[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS];
			checkBoxToolsPublicKeysSavePublicKeys.Checked	= mPermissionsArray[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS];
			checkBoxToolsCardDatabase.Checked				= mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_DATABASE_DIALOG];
			checkBoxRecallcardData.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_RECALL];
			checkBoxDeleteCardData.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_DELETE_DATA];
			checkBoxArrangeCardData.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_ARRANGE_UPLOADS];
			checkBoxTree.Checked							= mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_DETAILED_RESULTS_TREE];
			checkBoxEng.Checked								= mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG];
			checkBoxReport.Checked							= mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_TEST_REPORT];
			checkBoxAssignShortcuts.Checked					= mPermissionsArray[(int)Permissions.Perms.ALLOW_ASSIGN_SHORTCUTS];
			checkBoxCPV.Checked = mPermissionsArray[(int)Permissions.Perms.ALLOW_CPV_FILES];
			checkBoxUsageLog.Checked = mPermissionsArray[(int)Permissions.Perms.ALLOW_USAGE_LOGS];
			checkBoxNeverMask.Checked = mPermissionsArray[(int)Permissions.Perms.ALLOW_NEVER_MASK_CARD_DATA];

			// Index 0 is "None", the fallback when there is no usable suffix.
			int index = 0;
			// The suffix is read only when at least one character follows position N =
			// MAX_PERMISSIONS. With N digits, then 'P', then "ABC", the length is N + 4, character
			// N is 'P' and Substring(N + 1) gives "ABC".
			if (permissions.Length > (int)Permissions.Perms.MAX_PERMISSIONS + 1)
			{
				if (permissions[(int)Permissions.Perms.MAX_PERMISSIONS] == 'P')
				{
					string str = permissions.Substring((int)Permissions.Perms.MAX_PERMISSIONS + 1);
					// FindStringExact ignores case and returns -1 when nothing matches; only a
					// match after "None" is taken.
					int idx = comboAccessCodes.FindStringExact(str);
					if (idx > 0)
					{
						index = idx;
					}
				}
			}

			// Guards the first load in the constructor, when the list is still empty. Selecting an
			// index above 0 raises comboAccessCodes_SelectedIndexChanged, which unchecks the three
			// scenario boxes.
			if (comboAccessCodes.Items.Count > index)
			{
				comboAccessCodes.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Reloads the string last read for the current grade, which drops any box changes made
		/// since that grade was selected.
		/// </summary>
		private void buttonReset_Click(object sender, System.EventArgs e)
		{
			SetPermissions(msPermissions);
		}

		/// <summary>
		/// The button's DialogResult is OK, so a modal dialog closes after this handler runs;
		/// msPermissions is not refreshed afterwards.
		/// </summary>
		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			// update the permission array to detect changed settings
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_BATCH_CERTIFICATE] = checkBoxFileExportBatchCertificate.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_DATA] = checkBoxFileExportCardTestData.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_DETAILED_RESULTS_TREE] = checkBoxFileExportDetailedResultsTree.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_ENROLLED_USERS] = checkBoxFileExportEnrolledUsers.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_PROFILE] = checkBoxFileExportProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_CARD_TEST_CERTIFICATE] = checkBoxFileExportTestCertificate.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_TEST_REPORT] = checkBoxFileExportTestReport.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_USAGE_LOGS] = checkBoxFileExportUsageLogs.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_TEST_RESULTS] = checkBoxFileImportTestResults.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_CPT_EXPORT_FILE] = checkBoxFileImportCPTExportFile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_CPT_XML_FORMAT] = checkBoxFileImportCPTXMLFormat.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_ENGINEERS_LOG] = checkBoxFileImportEngineersLog.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_PROFILE] = checkBoxFileImportProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EXPORT_ENTIRE_SYSTEM] = checkBoxFileBackupEntireSystem.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_IMPORT_ENTIRE_SYSTEM] = checkBoxFileRestore.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_PROGRAM_SETTINGS] = checkBoxEditProgramSettings.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_READER_SETTINGS] = checkBoxReaderSetup.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_BATCH_LOAD_BATCH] = checkBoxBatchResumeBatch.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_DELETE_BATCH] = checkBoxBatchDeleteBatch.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_BATCH_NEW_BATCH] = checkBoxBatchNewBatch.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_LOAD] = checkBoxProfileLoader.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_CURRENT_PROFILE] = checkBoxViewCurrentProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_EDIT_CURRENT_PROFILE] = checkBoxEditCurrentProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE] = checkBoxProfileManagementDeleteProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_BACKUP_PROFILES] = checkBoxProfileManagementBackup.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_RESTORE_BACKUP] = checkBoxProfileManagementRestore.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_CREATE_NEW_PROFILE] = checkBoxProfileManagementCreateNewProfile.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_MANAGEMENT_CONSOLE] = checkBoxRemoteView.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_USERS_USER_CONTROL] = checkBoxUsersUserControl.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PERMISSIONS] = checkBoxPermissions.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_TCL_UTILITY] = checkBoxToolsTclUtility.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS] = checkBoxToolsPublicKeysImportPublicKeys.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS] = checkBoxToolsPublicKeysSavePublicKeys.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_DATABASE_DIALOG] = checkBoxToolsCardDatabase.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_RECALL] = checkBoxRecallcardData.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_DELETE_DATA] = checkBoxDeleteCardData.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_CARD_ARRANGE_UPLOADS] = checkBoxArrangeCardData.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_DETAILED_RESULTS_TREE] = checkBoxTree.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG] = checkBoxEng.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_VIEW_TEST_REPORT] = checkBoxReport.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_ASSIGN_SHORTCUTS] = checkBoxAssignShortcuts.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_CPV_FILES] = checkBoxCPV.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_USAGE_LOGS] = checkBoxUsageLog.Checked;
			mPermissionsArray[(int)Permissions.Perms.ALLOW_NEVER_MASK_CARD_DATA] = checkBoxNeverMask.Checked;

			// form the string of permisions and store it
			msNewPermissions = string.Empty;
			// Every array position is written, including any that has no box here; those positions
			// keep the value from the last SetPermissions. The result is exactly N characters of
			// '0' or '1'.
			for (int item = 0; item < mPermissionsArray.Length; item++)
			{
				msNewPermissions += mPermissionsArray[item] ? '1' : '0';
			}
			// Index 0 ("None") adds nothing; otherwise the suffix takes the form SetPermissions
			// parses, for example "…0110" + "P" + "ABC".
			if (comboAccessCodes.SelectedIndex > 0)
			{
				msNewPermissions += "P" + comboAccessCodes.Text;
			}
			// Only a changed string is stored, and it is stored for the grade at the list index
			// plus one.
			if (!msNewPermissions.Equals(msPermissions))
			{
				mUserLogin.SetPermision(userTypeCombo.SelectedIndex + 1, msNewPermissions);
			}
		}

		/// <summary>
		/// Changing the grade discards unapplied edits for the previous grade. The new grade's
		/// string becomes the baseline for Undo and for the change check in Apply.
		/// </summary>
		private void userTypeCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			msPermissions = mUserLogin.GetPermission(userTypeCombo.SelectedIndex + 1);
			SetPermissions(msPermissions);
		}

		/// <summary>
		/// Renames the selected grade after a text-entry dialog and a confirmation box; cancelling
		/// either one leaves the list and the configuration unchanged.
		/// </summary>
		private void buttonNameChange_Click(object sender, System.EventArgs e)
		{
			string str1 = (string)userTypeCombo.Items[userTypeCombo.SelectedIndex];
			FormTextEntry ft = new FormTextEntry("Enter a new Name for user type \"" + str1 + "\"", "User Grade Name Change");
			DialogResult r = ft.ShowDialog();
			if (r == DialogResult.OK)
			{
				r = MessageBox.Show("User type \"" + str1 + "\"\r\nwill hencforth be identified as\r\n\"" + ft.GetText() + "\"",
					"User Grade Name Change", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (r == DialogResult.OK)
				{
					// List index 2 maps to grade 3, so that name is written under the key "Grade3"
					// in the "Users" section.
					int grade = userTypeCombo.SelectedIndex + 1;
					// Replacing the item changes only the text shown in the list; the permissions
					// loaded for the grade are not reloaded.
					userTypeCombo.Items[userTypeCombo.SelectedIndex] = ft.GetText();
					FormMain.mGenSetAccess.SetConfigString("Users", "Grade" + grade.ToString(), ft.GetText(), true);
				}
			}
		}

		/// <summary>
		/// The three scenario handlers share one rule: while edit, create or delete scenario is
		/// checked, the access-code text is cleared, so a code and those rights are not set
		/// together.
		/// </summary>
		private void checkBoxEditCurrentProfile_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxEditCurrentProfile.Checked || checkBoxProfileManagementCreateNewProfile.Checked ||
				checkBoxProfileManagementDeleteProfile.Checked)
			{
				comboAccessCodes.Text = "";
			}
		}

		/// <summary>
		/// Same rule as checkBoxEditCurrentProfile_CheckedChanged, raised by the create-scenario
		/// box.
		/// </summary>
		private void checkBoxProfileManagementCreateNewProfile_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxEditCurrentProfile.Checked || checkBoxProfileManagementCreateNewProfile.Checked ||
				checkBoxProfileManagementDeleteProfile.Checked)
			{
				comboAccessCodes.Text = "";
			}
		}

		/// <summary>
		/// Same rule as checkBoxEditCurrentProfile_CheckedChanged, raised by the delete-scenario
		/// box.
		/// </summary>
		private void checkBoxProfileManagementDeleteProfile_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxEditCurrentProfile.Checked || checkBoxProfileManagementCreateNewProfile.Checked ||
				checkBoxProfileManagementDeleteProfile.Checked)
			{
				comboAccessCodes.Text = "";
			}
		}

		/// <summary>
		/// Also wired to TextUpdate. A code (any entry after "None") clears the three
		/// scenario-changing boxes.
		/// </summary>
		private void comboAccessCodes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Choosing "None" (index 0) leaves the boxes as they are. Unchecking them below raises
			// each box's CheckedChanged handler in turn.
			if (comboAccessCodes.SelectedIndex > 0)
			{
				checkBoxEditCurrentProfile.Checked = false;
				checkBoxProfileManagementCreateNewProfile.Checked = false;
				checkBoxProfileManagementDeleteProfile.Checked = false;
			}
		}


		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose; the base call runs in both
			// cases.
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
		/// Builds the controls and wires the handlers. Apply and Exit carry OK and Cancel results,
		/// both combo boxes are drop-down lists so only listed items can be chosen, and the
		/// access-code list's TextUpdate event shares its SelectedIndexChanged handler.
		/// </summary>
		private void InitializeComponent()
		{
			checkBoxFileExportUsageLogs = new System.Windows.Forms.CheckBox();
			checkBoxFileExportTestReport = new System.Windows.Forms.CheckBox();
			checkBoxFileExportProfile = new System.Windows.Forms.CheckBox();
			checkBoxFileExportEnrolledUsers = new System.Windows.Forms.CheckBox();
			checkBoxFileExportDetailedResultsTree = new System.Windows.Forms.CheckBox();
			checkBoxFileExportCardTestData = new System.Windows.Forms.CheckBox();
			checkBoxFileExportBatchCertificate = new System.Windows.Forms.CheckBox();
			checkBoxFileImportProfile = new System.Windows.Forms.CheckBox();
			checkBoxFileImportEngineersLog = new System.Windows.Forms.CheckBox();
			checkBoxFileImportCPTXMLFormat = new System.Windows.Forms.CheckBox();
			checkBoxFileImportCPTExportFile = new System.Windows.Forms.CheckBox();
			buttonApply = new System.Windows.Forms.Button();
			buttonCancel = new System.Windows.Forms.Button();
			buttonReset = new System.Windows.Forms.Button();
			userTypeCombo = new System.Windows.Forms.ComboBox();
			tabControl1 = new System.Windows.Forms.TabControl();
			tabPage2 = new System.Windows.Forms.TabPage();
			checkBoxNeverMask = new System.Windows.Forms.CheckBox();
			checkBoxArrangeCardData = new System.Windows.Forms.CheckBox();
			checkBoxDeleteCardData = new System.Windows.Forms.CheckBox();
			checkBoxRecallcardData = new System.Windows.Forms.CheckBox();
			checkBoxToolsCardDatabase = new System.Windows.Forms.CheckBox();
			checkBoxTree = new System.Windows.Forms.CheckBox();
			checkBoxReport = new System.Windows.Forms.CheckBox();
			checkBoxEng = new System.Windows.Forms.CheckBox();
			tabPage1 = new System.Windows.Forms.TabPage();
			checkBoxFileImportTestResults = new System.Windows.Forms.CheckBox();
			checkBoxFileExportTestCertificate = new System.Windows.Forms.CheckBox();
			tabPage3 = new System.Windows.Forms.TabPage();
			checkBoxProfileLoader = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			comboAccessCodes = new System.Windows.Forms.ComboBox();
			checkBoxAssignShortcuts = new System.Windows.Forms.CheckBox();
			checkBoxBatchDeleteBatch = new System.Windows.Forms.CheckBox();
			checkBoxBatchResumeBatch = new System.Windows.Forms.CheckBox();
			checkBoxBatchNewBatch = new System.Windows.Forms.CheckBox();
			checkBoxProfileManagementRestore = new System.Windows.Forms.CheckBox();
			checkBoxProfileManagementBackup = new System.Windows.Forms.CheckBox();
			checkBoxProfileManagementDeleteProfile = new System.Windows.Forms.CheckBox();
			checkBoxProfileManagementCreateNewProfile = new System.Windows.Forms.CheckBox();
			checkBoxEditCurrentProfile = new System.Windows.Forms.CheckBox();
			checkBoxViewCurrentProfile = new System.Windows.Forms.CheckBox();
			tabPage4 = new System.Windows.Forms.TabPage();
			checkBoxCPV = new System.Windows.Forms.CheckBox();
			checkBoxUsageLog = new System.Windows.Forms.CheckBox();
			checkBoxRemoteView = new System.Windows.Forms.CheckBox();
			checkBoxFileRestore = new System.Windows.Forms.CheckBox();
			checkBoxFileBackupEntireSystem = new System.Windows.Forms.CheckBox();
			checkBoxToolsPublicKeysSavePublicKeys = new System.Windows.Forms.CheckBox();
			checkBoxToolsPublicKeysImportPublicKeys = new System.Windows.Forms.CheckBox();
			checkBoxToolsTclUtility = new System.Windows.Forms.CheckBox();
			checkBoxPermissions = new System.Windows.Forms.CheckBox();
			checkBoxUsersUserControl = new System.Windows.Forms.CheckBox();
			checkBoxReaderSetup = new System.Windows.Forms.CheckBox();
			checkBoxEditProgramSettings = new System.Windows.Forms.CheckBox();
			buttonNameChange = new System.Windows.Forms.Button();
			tabControl1.SuspendLayout();
			tabPage2.SuspendLayout();
			tabPage1.SuspendLayout();
			tabPage3.SuspendLayout();
			tabPage4.SuspendLayout();
			SuspendLayout();
			// 
			// checkBoxFileExportUsageLogs
			// 
			checkBoxFileExportUsageLogs.AutoSize = true;
			checkBoxFileExportUsageLogs.Location = new System.Drawing.Point(8, 24);
			checkBoxFileExportUsageLogs.Name = "checkBoxFileExportUsageLogs";
			checkBoxFileExportUsageLogs.Size = new System.Drawing.Size(116, 17);
			checkBoxFileExportUsageLogs.TabIndex = 0;
			checkBoxFileExportUsageLogs.Text = "Export Usage Logs";
			checkBoxFileExportUsageLogs.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportTestReport
			// 
			checkBoxFileExportTestReport.AutoSize = true;
			checkBoxFileExportTestReport.Location = new System.Drawing.Point(8, 48);
			checkBoxFileExportTestReport.Name = "checkBoxFileExportTestReport";
			checkBoxFileExportTestReport.Size = new System.Drawing.Size(115, 17);
			checkBoxFileExportTestReport.TabIndex = 9;
			checkBoxFileExportTestReport.Text = "Export Test Report";
			checkBoxFileExportTestReport.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportProfile
			// 
			checkBoxFileExportProfile.AutoSize = true;
			checkBoxFileExportProfile.Location = new System.Drawing.Point(8, 72);
			checkBoxFileExportProfile.Name = "checkBoxFileExportProfile";
			checkBoxFileExportProfile.Size = new System.Drawing.Size(101, 17);
			checkBoxFileExportProfile.TabIndex = 11;
			checkBoxFileExportProfile.Text = "Export Scenario";
			checkBoxFileExportProfile.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportEnrolledUsers
			// 
			checkBoxFileExportEnrolledUsers.AutoSize = true;
			checkBoxFileExportEnrolledUsers.Location = new System.Drawing.Point(8, 96);
			checkBoxFileExportEnrolledUsers.Name = "checkBoxFileExportEnrolledUsers";
			checkBoxFileExportEnrolledUsers.Size = new System.Drawing.Size(127, 17);
			checkBoxFileExportEnrolledUsers.TabIndex = 12;
			checkBoxFileExportEnrolledUsers.Text = "Export Enrolled Users";
			checkBoxFileExportEnrolledUsers.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportDetailedResultsTree
			// 
			checkBoxFileExportDetailedResultsTree.AutoSize = true;
			checkBoxFileExportDetailedResultsTree.Location = new System.Drawing.Point(8, 120);
			checkBoxFileExportDetailedResultsTree.Name = "checkBoxFileExportDetailedResultsTree";
			checkBoxFileExportDetailedResultsTree.Size = new System.Drawing.Size(161, 17);
			checkBoxFileExportDetailedResultsTree.TabIndex = 13;
			checkBoxFileExportDetailedResultsTree.Text = "Export Detailed Results Tree";
			checkBoxFileExportDetailedResultsTree.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportCardTestData
			// 
			checkBoxFileExportCardTestData.AutoSize = true;
			checkBoxFileExportCardTestData.Location = new System.Drawing.Point(8, 144);
			checkBoxFileExportCardTestData.Name = "checkBoxFileExportCardTestData";
			checkBoxFileExportCardTestData.Size = new System.Drawing.Size(131, 17);
			checkBoxFileExportCardTestData.TabIndex = 14;
			checkBoxFileExportCardTestData.Text = "Export Card Test Data";
			checkBoxFileExportCardTestData.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportBatchCertificate
			// 
			checkBoxFileExportBatchCertificate.AutoSize = true;
			checkBoxFileExportBatchCertificate.Location = new System.Drawing.Point(8, 168);
			checkBoxFileExportBatchCertificate.Name = "checkBoxFileExportBatchCertificate";
			checkBoxFileExportBatchCertificate.Size = new System.Drawing.Size(137, 17);
			checkBoxFileExportBatchCertificate.TabIndex = 15;
			checkBoxFileExportBatchCertificate.Text = "Export Batch Certificate";
			checkBoxFileExportBatchCertificate.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileImportProfile
			// 
			checkBoxFileImportProfile.AutoSize = true;
			checkBoxFileImportProfile.Location = new System.Drawing.Point(8, 192);
			checkBoxFileImportProfile.Name = "checkBoxFileImportProfile";
			checkBoxFileImportProfile.Size = new System.Drawing.Size(100, 17);
			checkBoxFileImportProfile.TabIndex = 16;
			checkBoxFileImportProfile.Text = "Import Scenario";
			checkBoxFileImportProfile.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileImportEngineersLog
			// 
			checkBoxFileImportEngineersLog.AutoSize = true;
			checkBoxFileImportEngineersLog.Location = new System.Drawing.Point(8, 216);
			checkBoxFileImportEngineersLog.Name = "checkBoxFileImportEngineersLog";
			checkBoxFileImportEngineersLog.Size = new System.Drawing.Size(126, 17);
			checkBoxFileImportEngineersLog.TabIndex = 17;
			checkBoxFileImportEngineersLog.Text = "Import Engineers Log";
			checkBoxFileImportEngineersLog.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileImportCPTXMLFormat
			// 
			checkBoxFileImportCPTXMLFormat.AutoSize = true;
			checkBoxFileImportCPTXMLFormat.Location = new System.Drawing.Point(8, 240);
			checkBoxFileImportCPTXMLFormat.Name = "checkBoxFileImportCPTXMLFormat";
			checkBoxFileImportCPTXMLFormat.Size = new System.Drawing.Size(139, 17);
			checkBoxFileImportCPTXMLFormat.TabIndex = 18;
			checkBoxFileImportCPTXMLFormat.Text = "Import CPT XML Format";
			checkBoxFileImportCPTXMLFormat.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileImportCPTExportFile
			// 
			checkBoxFileImportCPTExportFile.AutoSize = true;
			checkBoxFileImportCPTExportFile.Location = new System.Drawing.Point(8, 264);
			checkBoxFileImportCPTExportFile.Name = "checkBoxFileImportCPTExportFile";
			checkBoxFileImportCPTExportFile.Size = new System.Drawing.Size(131, 17);
			checkBoxFileImportCPTExportFile.TabIndex = 19;
			checkBoxFileImportCPTExportFile.Text = "Import CPT Export File";
			checkBoxFileImportCPTExportFile.UseVisualStyleBackColor = true;
			// 
			// buttonApply
			// 
			buttonApply.DialogResult = System.Windows.Forms.DialogResult.OK;
			buttonApply.Location = new System.Drawing.Point(8, 392);
			buttonApply.Name = "buttonApply";
			buttonApply.Size = new System.Drawing.Size(75, 23);
			buttonApply.TabIndex = 39;
			buttonApply.Text = "Apply";
			buttonApply.UseVisualStyleBackColor = true;
			buttonApply.Click += new System.EventHandler(buttonApply_Click);
			// 
			// buttonCancel
			// 
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(264, 392);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 40;
			buttonCancel.Text = "Exit";
			buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonReset
			// 
			buttonReset.Location = new System.Drawing.Point(88, 392);
			buttonReset.Name = "buttonReset";
			buttonReset.Size = new System.Drawing.Size(88, 23);
			buttonReset.TabIndex = 43;
			buttonReset.Text = "Undo Changes";
			buttonReset.UseVisualStyleBackColor = true;
			buttonReset.Click += new System.EventHandler(buttonReset_Click);
			// 
			// userTypeCombo
			// 
			userTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			userTypeCombo.FormattingEnabled = true;
			userTypeCombo.Location = new System.Drawing.Point(8, 8);
			userTypeCombo.Name = "userTypeCombo";
			userTypeCombo.Size = new System.Drawing.Size(248, 21);
			userTypeCombo.TabIndex = 45;
			userTypeCombo.SelectedIndexChanged += new System.EventHandler(userTypeCombo_SelectedIndexChanged);
			// 
			// tabControl1
			// 
			tabControl1.Controls.Add(tabPage2);
			tabControl1.Controls.Add(tabPage1);
			tabControl1.Controls.Add(tabPage3);
			tabControl1.Controls.Add(tabPage4);
			tabControl1.Location = new System.Drawing.Point(8, 48);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(328, 336);
			tabControl1.TabIndex = 46;
			// 
			// tabPage2
			// 
			tabPage2.Controls.Add(checkBoxNeverMask);
			tabPage2.Controls.Add(checkBoxArrangeCardData);
			tabPage2.Controls.Add(checkBoxDeleteCardData);
			tabPage2.Controls.Add(checkBoxRecallcardData);
			tabPage2.Controls.Add(checkBoxToolsCardDatabase);
			tabPage2.Controls.Add(checkBoxTree);
			tabPage2.Controls.Add(checkBoxReport);
			tabPage2.Controls.Add(checkBoxEng);
			tabPage2.Location = new System.Drawing.Point(4, 22);
			tabPage2.Name = "tabPage2";
			tabPage2.Padding = new System.Windows.Forms.Padding(3);
			tabPage2.Size = new System.Drawing.Size(320, 310);
			tabPage2.TabIndex = 1;
			tabPage2.Text = "Card Data";
			tabPage2.UseVisualStyleBackColor = true;
			// 
			// checkBoxNeverMask
			// 
			checkBoxNeverMask.AutoSize = true;
			checkBoxNeverMask.Location = new System.Drawing.Point(8, 230);
			checkBoxNeverMask.Name = "checkBoxNeverMask";
			checkBoxNeverMask.Size = new System.Drawing.Size(135, 17);
			checkBoxNeverMask.TabIndex = 8;
			checkBoxNeverMask.Text = "Never Mask Card Data";
			checkBoxNeverMask.UseVisualStyleBackColor = true;
			// 
			// checkBoxArrangeCardData
			// 
			checkBoxArrangeCardData.AutoSize = true;
			checkBoxArrangeCardData.Location = new System.Drawing.Point(8, 184);
			checkBoxArrangeCardData.Name = "checkBoxArrangeCardData";
			checkBoxArrangeCardData.Size = new System.Drawing.Size(125, 17);
			checkBoxArrangeCardData.TabIndex = 7;
			checkBoxArrangeCardData.Text = "Arrange Card Groups";
			checkBoxArrangeCardData.UseVisualStyleBackColor = true;
			// 
			// checkBoxDeleteCardData
			// 
			checkBoxDeleteCardData.AutoSize = true;
			checkBoxDeleteCardData.Location = new System.Drawing.Point(8, 161);
			checkBoxDeleteCardData.Name = "checkBoxDeleteCardData";
			checkBoxDeleteCardData.Size = new System.Drawing.Size(108, 17);
			checkBoxDeleteCardData.TabIndex = 6;
			checkBoxDeleteCardData.Text = "Delete Card Data";
			checkBoxDeleteCardData.UseVisualStyleBackColor = true;
			// 
			// checkBoxRecallcardData
			// 
			checkBoxRecallcardData.AutoSize = true;
			checkBoxRecallcardData.Location = new System.Drawing.Point(8, 138);
			checkBoxRecallcardData.Name = "checkBoxRecallcardData";
			checkBoxRecallcardData.Size = new System.Drawing.Size(107, 17);
			checkBoxRecallcardData.TabIndex = 5;
			checkBoxRecallcardData.Text = "Recall Card Data";
			checkBoxRecallcardData.UseVisualStyleBackColor = true;
			// 
			// checkBoxToolsCardDatabase
			// 
			checkBoxToolsCardDatabase.AutoSize = true;
			checkBoxToolsCardDatabase.Location = new System.Drawing.Point(8, 115);
			checkBoxToolsCardDatabase.Name = "checkBoxToolsCardDatabase";
			checkBoxToolsCardDatabase.Size = new System.Drawing.Size(130, 17);
			checkBoxToolsCardDatabase.TabIndex = 4;
			checkBoxToolsCardDatabase.Text = "Card Database Dialog";
			checkBoxToolsCardDatabase.UseVisualStyleBackColor = true;
			// 
			// checkBoxTree
			// 
			checkBoxTree.AutoSize = true;
			checkBoxTree.Location = new System.Drawing.Point(8, 70);
			checkBoxTree.Name = "checkBoxTree";
			checkBoxTree.Size = new System.Drawing.Size(154, 17);
			checkBoxTree.TabIndex = 2;
			checkBoxTree.Text = "View Detailed Results Tree";
			checkBoxTree.UseVisualStyleBackColor = true;
			// 
			// checkBoxReport
			// 
			checkBoxReport.AutoSize = true;
			checkBoxReport.Location = new System.Drawing.Point(8, 47);
			checkBoxReport.Name = "checkBoxReport";
			checkBoxReport.Size = new System.Drawing.Size(104, 17);
			checkBoxReport.TabIndex = 1;
			checkBoxReport.Text = "View test Report";
			checkBoxReport.UseVisualStyleBackColor = true;
			// 
			// checkBoxEng
			// 
			checkBoxEng.AutoSize = true;
			checkBoxEng.Location = new System.Drawing.Point(8, 24);
			checkBoxEng.Name = "checkBoxEng";
			checkBoxEng.Size = new System.Drawing.Size(129, 17);
			checkBoxEng.TabIndex = 0;
			checkBoxEng.Text = "View Engineering Log";
			checkBoxEng.UseVisualStyleBackColor = true;
			// 
			// tabPage1
			// 
			tabPage1.Controls.Add(checkBoxFileImportTestResults);
			tabPage1.Controls.Add(checkBoxFileExportTestCertificate);
			tabPage1.Controls.Add(checkBoxFileImportCPTExportFile);
			tabPage1.Controls.Add(checkBoxFileImportCPTXMLFormat);
			tabPage1.Controls.Add(checkBoxFileImportEngineersLog);
			tabPage1.Controls.Add(checkBoxFileImportProfile);
			tabPage1.Controls.Add(checkBoxFileExportBatchCertificate);
			tabPage1.Controls.Add(checkBoxFileExportCardTestData);
			tabPage1.Controls.Add(checkBoxFileExportDetailedResultsTree);
			tabPage1.Controls.Add(checkBoxFileExportEnrolledUsers);
			tabPage1.Controls.Add(checkBoxFileExportProfile);
			tabPage1.Controls.Add(checkBoxFileExportTestReport);
			tabPage1.Controls.Add(checkBoxFileExportUsageLogs);
			tabPage1.Location = new System.Drawing.Point(4, 22);
			tabPage1.Name = "tabPage1";
			tabPage1.Padding = new System.Windows.Forms.Padding(3);
			tabPage1.Size = new System.Drawing.Size(320, 310);
			tabPage1.TabIndex = 0;
			tabPage1.Text = "Export/Import";
			tabPage1.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileImportTestResults
			// 
			checkBoxFileImportTestResults.AutoSize = true;
			checkBoxFileImportTestResults.Location = new System.Drawing.Point(8, 288);
			checkBoxFileImportTestResults.Name = "checkBoxFileImportTestResults";
			checkBoxFileImportTestResults.Size = new System.Drawing.Size(117, 17);
			checkBoxFileImportTestResults.TabIndex = 21;
			checkBoxFileImportTestResults.Text = "Import Test Results";
			checkBoxFileImportTestResults.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileExportTestCertificate
			// 
			checkBoxFileExportTestCertificate.AutoSize = true;
			checkBoxFileExportTestCertificate.Location = new System.Drawing.Point(8, 0);
			checkBoxFileExportTestCertificate.Name = "checkBoxFileExportTestCertificate";
			checkBoxFileExportTestCertificate.Size = new System.Drawing.Size(126, 17);
			checkBoxFileExportTestCertificate.TabIndex = 20;
			checkBoxFileExportTestCertificate.Text = "Export Test Summary";
			checkBoxFileExportTestCertificate.UseVisualStyleBackColor = true;
			// 
			// tabPage3
			// 
			tabPage3.Controls.Add(checkBoxProfileLoader);
			tabPage3.Controls.Add(label1);
			tabPage3.Controls.Add(comboAccessCodes);
			tabPage3.Controls.Add(checkBoxAssignShortcuts);
			tabPage3.Controls.Add(checkBoxBatchDeleteBatch);
			tabPage3.Controls.Add(checkBoxBatchResumeBatch);
			tabPage3.Controls.Add(checkBoxBatchNewBatch);
			tabPage3.Controls.Add(checkBoxProfileManagementRestore);
			tabPage3.Controls.Add(checkBoxProfileManagementBackup);
			tabPage3.Controls.Add(checkBoxProfileManagementDeleteProfile);
			tabPage3.Controls.Add(checkBoxProfileManagementCreateNewProfile);
			tabPage3.Controls.Add(checkBoxEditCurrentProfile);
			tabPage3.Controls.Add(checkBoxViewCurrentProfile);
			tabPage3.Location = new System.Drawing.Point(4, 22);
			tabPage3.Name = "tabPage3";
			tabPage3.Padding = new System.Windows.Forms.Padding(3);
			tabPage3.Size = new System.Drawing.Size(320, 310);
			tabPage3.TabIndex = 2;
			tabPage3.Text = "Scenarios and Batches";
			tabPage3.UseVisualStyleBackColor = true;
			// 
			// checkBoxProfileLoader
			// 
			checkBoxProfileLoader.AutoSize = true;
			checkBoxProfileLoader.Location = new System.Drawing.Point(8, 48);
			checkBoxProfileLoader.Name = "checkBoxProfileLoader";
			checkBoxProfileLoader.Size = new System.Drawing.Size(166, 17);
			checkBoxProfileLoader.TabIndex = 13;
			checkBoxProfileLoader.Text = "Recall Scenarios from Folders";
			checkBoxProfileLoader.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(8, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(115, 13);
			label1.TabIndex = 12;
			label1.Text = "Scenario Access Code";
			// 
			// comboAccessCodes
			// 
			comboAccessCodes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboAccessCodes.FormattingEnabled = true;
			comboAccessCodes.Location = new System.Drawing.Point(176, 16);
			comboAccessCodes.Name = "comboAccessCodes";
			comboAccessCodes.Size = new System.Drawing.Size(121, 21);
			comboAccessCodes.TabIndex = 11;
			comboAccessCodes.SelectedIndexChanged += new System.EventHandler(comboAccessCodes_SelectedIndexChanged);
			comboAccessCodes.TextUpdate += new System.EventHandler(comboAccessCodes_SelectedIndexChanged);
			// 
			// checkBoxAssignShortcuts
			// 
			checkBoxAssignShortcuts.AutoSize = true;
			checkBoxAssignShortcuts.Location = new System.Drawing.Point(8, 72);
			checkBoxAssignShortcuts.Name = "checkBoxAssignShortcuts";
			checkBoxAssignShortcuts.Size = new System.Drawing.Size(137, 17);
			checkBoxAssignShortcuts.TabIndex = 10;
			checkBoxAssignShortcuts.Text = "Assign Profile Shortcuts";
			checkBoxAssignShortcuts.UseVisualStyleBackColor = true;
			// 
			// checkBoxBatchDeleteBatch
			// 
			checkBoxBatchDeleteBatch.AutoSize = true;
			checkBoxBatchDeleteBatch.Location = new System.Drawing.Point(8, 288);
			checkBoxBatchDeleteBatch.Name = "checkBoxBatchDeleteBatch";
			checkBoxBatchDeleteBatch.Size = new System.Drawing.Size(88, 17);
			checkBoxBatchDeleteBatch.TabIndex = 9;
			checkBoxBatchDeleteBatch.Text = "Delete Batch";
			checkBoxBatchDeleteBatch.UseVisualStyleBackColor = true;
			// 
			// checkBoxBatchResumeBatch
			// 
			checkBoxBatchResumeBatch.AutoSize = true;
			checkBoxBatchResumeBatch.Location = new System.Drawing.Point(8, 264);
			checkBoxBatchResumeBatch.Name = "checkBoxBatchResumeBatch";
			checkBoxBatchResumeBatch.Size = new System.Drawing.Size(95, 17);
			checkBoxBatchResumeBatch.TabIndex = 8;
			checkBoxBatchResumeBatch.Text = "Resume batch";
			checkBoxBatchResumeBatch.UseVisualStyleBackColor = true;
			// 
			// checkBoxBatchNewBatch
			// 
			checkBoxBatchNewBatch.AutoSize = true;
			checkBoxBatchNewBatch.Location = new System.Drawing.Point(8, 240);
			checkBoxBatchNewBatch.Name = "checkBoxBatchNewBatch";
			checkBoxBatchNewBatch.Size = new System.Drawing.Size(112, 17);
			checkBoxBatchNewBatch.TabIndex = 7;
			checkBoxBatchNewBatch.Text = "Create New batch";
			checkBoxBatchNewBatch.UseVisualStyleBackColor = true;
			// 
			// checkBoxProfileManagementRestore
			// 
			checkBoxProfileManagementRestore.AutoSize = true;
			checkBoxProfileManagementRestore.Location = new System.Drawing.Point(8, 216);
			checkBoxProfileManagementRestore.Name = "checkBoxProfileManagementRestore";
			checkBoxProfileManagementRestore.Size = new System.Drawing.Size(176, 17);
			checkBoxProfileManagementRestore.TabIndex = 6;
			checkBoxProfileManagementRestore.Text = "Restore Scenarios from Backup";
			checkBoxProfileManagementRestore.UseVisualStyleBackColor = true;
			// 
			// checkBoxProfileManagementBackup
			// 
			checkBoxProfileManagementBackup.AutoSize = true;
			checkBoxProfileManagementBackup.Location = new System.Drawing.Point(8, 192);
			checkBoxProfileManagementBackup.Name = "checkBoxProfileManagementBackup";
			checkBoxProfileManagementBackup.Size = new System.Drawing.Size(113, 17);
			checkBoxProfileManagementBackup.TabIndex = 5;
			checkBoxProfileManagementBackup.Text = "Backup Scenarios";
			checkBoxProfileManagementBackup.UseVisualStyleBackColor = true;
			// 
			// checkBoxProfileManagementDeleteProfile
			// 
			checkBoxProfileManagementDeleteProfile.AutoSize = true;
			checkBoxProfileManagementDeleteProfile.Location = new System.Drawing.Point(8, 168);
			checkBoxProfileManagementDeleteProfile.Name = "checkBoxProfileManagementDeleteProfile";
			checkBoxProfileManagementDeleteProfile.Size = new System.Drawing.Size(102, 17);
			checkBoxProfileManagementDeleteProfile.TabIndex = 4;
			checkBoxProfileManagementDeleteProfile.Text = "Delete Scenario";
			checkBoxProfileManagementDeleteProfile.UseVisualStyleBackColor = true;
			checkBoxProfileManagementDeleteProfile.CheckedChanged += new System.EventHandler(checkBoxProfileManagementDeleteProfile_CheckedChanged);
			// 
			// checkBoxProfileManagementCreateNewProfile
			// 
			checkBoxProfileManagementCreateNewProfile.AutoSize = true;
			checkBoxProfileManagementCreateNewProfile.Location = new System.Drawing.Point(8, 144);
			checkBoxProfileManagementCreateNewProfile.Name = "checkBoxProfileManagementCreateNewProfile";
			checkBoxProfileManagementCreateNewProfile.Size = new System.Drawing.Size(127, 17);
			checkBoxProfileManagementCreateNewProfile.TabIndex = 3;
			checkBoxProfileManagementCreateNewProfile.Text = "Create New Scenario";
			checkBoxProfileManagementCreateNewProfile.UseVisualStyleBackColor = true;
			checkBoxProfileManagementCreateNewProfile.CheckedChanged += new System.EventHandler(checkBoxProfileManagementCreateNewProfile_CheckedChanged);
			// 
			// checkBoxEditCurrentProfile
			// 
			checkBoxEditCurrentProfile.AutoSize = true;
			checkBoxEditCurrentProfile.Location = new System.Drawing.Point(8, 120);
			checkBoxEditCurrentProfile.Name = "checkBoxEditCurrentProfile";
			checkBoxEditCurrentProfile.Size = new System.Drawing.Size(126, 17);
			checkBoxEditCurrentProfile.TabIndex = 2;
			checkBoxEditCurrentProfile.Text = "Edit Current Scenario";
			checkBoxEditCurrentProfile.UseVisualStyleBackColor = true;
			checkBoxEditCurrentProfile.CheckedChanged += new System.EventHandler(checkBoxEditCurrentProfile_CheckedChanged);
			// 
			// checkBoxViewCurrentProfile
			// 
			checkBoxViewCurrentProfile.AutoSize = true;
			checkBoxViewCurrentProfile.Location = new System.Drawing.Point(8, 96);
			checkBoxViewCurrentProfile.Name = "checkBoxViewCurrentProfile";
			checkBoxViewCurrentProfile.Size = new System.Drawing.Size(131, 17);
			checkBoxViewCurrentProfile.TabIndex = 1;
			checkBoxViewCurrentProfile.Text = "View Current Scenario";
			checkBoxViewCurrentProfile.UseVisualStyleBackColor = true;
			// 
			// tabPage4
			// 
			tabPage4.Controls.Add(checkBoxCPV);
			tabPage4.Controls.Add(checkBoxUsageLog);
			tabPage4.Controls.Add(checkBoxRemoteView);
			tabPage4.Controls.Add(checkBoxFileRestore);
			tabPage4.Controls.Add(checkBoxFileBackupEntireSystem);
			tabPage4.Controls.Add(checkBoxToolsPublicKeysSavePublicKeys);
			tabPage4.Controls.Add(checkBoxToolsPublicKeysImportPublicKeys);
			tabPage4.Controls.Add(checkBoxToolsTclUtility);
			tabPage4.Controls.Add(checkBoxPermissions);
			tabPage4.Controls.Add(checkBoxUsersUserControl);
			tabPage4.Controls.Add(checkBoxReaderSetup);
			tabPage4.Controls.Add(checkBoxEditProgramSettings);
			tabPage4.Location = new System.Drawing.Point(4, 22);
			tabPage4.Name = "tabPage4";
			tabPage4.Padding = new System.Windows.Forms.Padding(3);
			tabPage4.Size = new System.Drawing.Size(320, 310);
			tabPage4.TabIndex = 3;
			tabPage4.Text = "Tools";
			tabPage4.UseVisualStyleBackColor = true;
			// 
			// checkBoxCPV
			// 
			checkBoxCPV.AutoSize = true;
			checkBoxCPV.Location = new System.Drawing.Point(8, 270);
			checkBoxCPV.Name = "checkBoxCPV";
			checkBoxCPV.Size = new System.Drawing.Size(103, 17);
			checkBoxCPV.TabIndex = 10;
			checkBoxCPV.Text = "CPV Image Files";
			checkBoxCPV.UseVisualStyleBackColor = true;
			// 
			// checkBoxUsageLog
			// 
			checkBoxUsageLog.AutoSize = true;
			checkBoxUsageLog.Location = new System.Drawing.Point(8, 57);
			checkBoxUsageLog.Name = "checkBoxUsageLog";
			checkBoxUsageLog.Size = new System.Drawing.Size(78, 17);
			checkBoxUsageLog.TabIndex = 9;
			checkBoxUsageLog.Text = "Usage Log";
			checkBoxUsageLog.UseVisualStyleBackColor = true;
			// 
			// checkBoxRemoteView
			// 
			checkBoxRemoteView.AutoSize = true;
			checkBoxRemoteView.Location = new System.Drawing.Point(8, 247);
			checkBoxRemoteView.Name = "checkBoxRemoteView";
			checkBoxRemoteView.Size = new System.Drawing.Size(143, 17);
			checkBoxRemoteView.TabIndex = 8;
			checkBoxRemoteView.Text = "Inspect Remote Devices";
			checkBoxRemoteView.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileRestore
			// 
			checkBoxFileRestore.AutoSize = true;
			checkBoxFileRestore.Location = new System.Drawing.Point(8, 224);
			checkBoxFileRestore.Name = "checkBoxFileRestore";
			checkBoxFileRestore.Size = new System.Drawing.Size(156, 17);
			checkBoxFileRestore.TabIndex = 7;
			checkBoxFileRestore.Text = "Restore Cards and Batches";
			checkBoxFileRestore.UseVisualStyleBackColor = true;
			// 
			// checkBoxFileBackupEntireSystem
			// 
			checkBoxFileBackupEntireSystem.AutoSize = true;
			checkBoxFileBackupEntireSystem.Location = new System.Drawing.Point(8, 200);
			checkBoxFileBackupEntireSystem.Name = "checkBoxFileBackupEntireSystem";
			checkBoxFileBackupEntireSystem.Size = new System.Drawing.Size(156, 17);
			checkBoxFileBackupEntireSystem.TabIndex = 6;
			checkBoxFileBackupEntireSystem.Text = "Backup Cards and Batches";
			checkBoxFileBackupEntireSystem.UseVisualStyleBackColor = true;
			// 
			// checkBoxToolsPublicKeysSavePublicKeys
			// 
			checkBoxToolsPublicKeysSavePublicKeys.AutoSize = true;
			checkBoxToolsPublicKeysSavePublicKeys.Location = new System.Drawing.Point(8, 176);
			checkBoxToolsPublicKeysSavePublicKeys.Name = "checkBoxToolsPublicKeysSavePublicKeys";
			checkBoxToolsPublicKeysSavePublicKeys.Size = new System.Drawing.Size(109, 17);
			checkBoxToolsPublicKeysSavePublicKeys.TabIndex = 5;
			checkBoxToolsPublicKeysSavePublicKeys.Text = "Save Public Keys";
			checkBoxToolsPublicKeysSavePublicKeys.UseVisualStyleBackColor = true;
			// 
			// checkBoxToolsPublicKeysImportPublicKeys
			// 
			checkBoxToolsPublicKeysImportPublicKeys.AutoSize = true;
			checkBoxToolsPublicKeysImportPublicKeys.Location = new System.Drawing.Point(8, 152);
			checkBoxToolsPublicKeysImportPublicKeys.Name = "checkBoxToolsPublicKeysImportPublicKeys";
			checkBoxToolsPublicKeysImportPublicKeys.Size = new System.Drawing.Size(113, 17);
			checkBoxToolsPublicKeysImportPublicKeys.TabIndex = 4;
			checkBoxToolsPublicKeysImportPublicKeys.Text = "Import Public Keys";
			checkBoxToolsPublicKeysImportPublicKeys.UseVisualStyleBackColor = true;
			// 
			// checkBoxToolsTclUtility
			// 
			checkBoxToolsTclUtility.AutoSize = true;
			checkBoxToolsTclUtility.Location = new System.Drawing.Point(8, 128);
			checkBoxToolsTclUtility.Name = "checkBoxToolsTclUtility";
			checkBoxToolsTclUtility.Size = new System.Drawing.Size(150, 17);
			checkBoxToolsTclUtility.TabIndex = 3;
			checkBoxToolsTclUtility.Text = "Tcl Development Facilities";
			checkBoxToolsTclUtility.UseVisualStyleBackColor = true;
			// 
			// checkBoxPermissions
			// 
			checkBoxPermissions.AutoSize = true;
			checkBoxPermissions.Location = new System.Drawing.Point(8, 104);
			checkBoxPermissions.Name = "checkBoxPermissions";
			checkBoxPermissions.Size = new System.Drawing.Size(162, 17);
			checkBoxPermissions.TabIndex = 2;
			checkBoxPermissions.Text = "User Permissions (this dialog)";
			checkBoxPermissions.UseVisualStyleBackColor = true;
			// 
			// checkBoxUsersUserControl
			// 
			checkBoxUsersUserControl.AutoSize = true;
			checkBoxUsersUserControl.Location = new System.Drawing.Point(8, 80);
			checkBoxUsersUserControl.Name = "checkBoxUsersUserControl";
			checkBoxUsersUserControl.Size = new System.Drawing.Size(84, 17);
			checkBoxUsersUserControl.TabIndex = 1;
			checkBoxUsersUserControl.Text = "User Control";
			checkBoxUsersUserControl.UseVisualStyleBackColor = true;
			// 
			// checkBoxReaderSetup
			// 
			checkBoxReaderSetup.AutoSize = true;
			checkBoxReaderSetup.Location = new System.Drawing.Point(8, 37);
			checkBoxReaderSetup.Name = "checkBoxReaderSetup";
			checkBoxReaderSetup.Size = new System.Drawing.Size(92, 17);
			checkBoxReaderSetup.TabIndex = 0;
			checkBoxReaderSetup.Text = "Reader Setup";
			checkBoxReaderSetup.UseVisualStyleBackColor = true;
			// 
			// checkBoxEditProgramSettings
			// 
			checkBoxEditProgramSettings.AutoSize = true;
			checkBoxEditProgramSettings.Location = new System.Drawing.Point(8, 16);
			checkBoxEditProgramSettings.Name = "checkBoxEditProgramSettings";
			checkBoxEditProgramSettings.Size = new System.Drawing.Size(125, 17);
			checkBoxEditProgramSettings.TabIndex = 0;
			checkBoxEditProgramSettings.Text = "System Configuration";
			checkBoxEditProgramSettings.UseVisualStyleBackColor = true;
			// 
			// buttonNameChange
			// 
			buttonNameChange.Location = new System.Drawing.Point(256, 8);
			buttonNameChange.Name = "buttonNameChange";
			buttonNameChange.Size = new System.Drawing.Size(75, 23);
			buttonNameChange.TabIndex = 47;
			buttonNameChange.Text = "Change";
			buttonNameChange.UseVisualStyleBackColor = true;
			buttonNameChange.Click += new System.EventHandler(buttonNameChange_Click);
			// 
			// FormPermissions
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(346, 411);
			Controls.Add(buttonNameChange);
			Controls.Add(tabControl1);
			Controls.Add(userTypeCombo);
			Controls.Add(buttonReset);
			Controls.Add(buttonCancel);
			Controls.Add(buttonApply);
			MaximumSize = new System.Drawing.Size(417, 450);
			Name = "FormPermissions";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "User Permissions";
			tabControl1.ResumeLayout(false);
			tabPage2.ResumeLayout(false);
			tabPage2.PerformLayout();
			tabPage1.ResumeLayout(false);
			tabPage1.PerformLayout();
			tabPage3.ResumeLayout(false);
			tabPage3.PerformLayout();
			tabPage4.ResumeLayout(false);
			tabPage4.PerformLayout();
			ResumeLayout(false);
		}

		#endregion
	}
}
