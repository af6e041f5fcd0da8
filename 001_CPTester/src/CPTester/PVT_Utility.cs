/*
 * Turns a set of ICS criteria into the Tcl test script CPV_Tests.tcl. The criteria come from a
 * user dialog, an XML file or element, or an 11-slot string array. WrTestsFile_ICS queries the
 * ODBC database for the matching Test_IDs, drops tests listed in criteriasToRemove and picks an
 * addons file. WrTestsFile(string[]) then copies each test's block from the script libraries into
 * the output, replacing placeholders, and appends addons comparison commands, the criteria
 * variables and a footer before checksumming the file. Public fields such as the saCriterias_*
 * values, cvc1Offset, spRef, addonsFile, criteriasToRemove and addonsSelection carry state between
 * these calls, so WrTestsFile_XMLElement sets the lists that WrTestsFile_ICS later reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Xml;
using MCLRBA;

namespace CPTester
{
	public partial class PVT_Utility    //(TestUtilities) Utility class for the CPV application
	{
		/// <summary>
		/// Codes returned as ushort by the WrTestsFile_* methods, where 0 means success; this code
		/// itself sets ERR_LOADING_CRITERIAS_XML and ERR_ICS_NOT_GIVEN.
		/// </summary>
		public enum errCodes
		{
			ERR_NOERROR = 0,
			ERR_LOADING_CRITERIAS_XML = 1,
			ERR_LOADING_TESTS_XML = 2,
			ERR_LOADING_SCRIPTS = 3,
			ERR_TABLES_NOT_LOADED = 4,
			ERR_TEST_NOT_FOUND = 5,
			ERR_ICS_NOT_GIVEN = 6,
			ERR_BAD_CHECKSUM = 7,
			ERR_LOADING_MATRIX_XML = 8
		}

		#region Current Context - Public variables of a CPV context instance
		/// <summary>
		/// Holds the result of VerifyAddonsSignature, or is forced to OK by WrTestsFile when no
		/// addons file is used for the run.
		/// </summary>
		public SigResult addonsChecksumStatus;
		/// <summary>
		/// When true, WrTestsFile pushes the chosen TERMINAL XML into sXR_PILOT_TERMINAL;
		/// PilotTerminalScript resets it to false.
		/// </summary>
		public bool importingFile;
		public ArrayList contactStdProfile;
		public string currentImageFileName;

		public bool bTablesLoaded;					// Set if on a Set of Criterias selection
		public bool bICSLoaded;						// Set if ICS Data successfully loaded
		public string connectString;
		public bool addonsRequired;
		public bool addonsAvailable;
		/// <summary>
		/// Full path of the addons file; while it is empty, WrTestsFile_ICS builds a path from
		/// addonsSelection, and a non-empty value is kept as is.
		/// </summary>
		public string addonsFile = String.Empty;
		/// <summary>
		/// Comma-separated Type patterns, where '*' is a wildcard; tests whose Type matches one of
		/// them are removed from the selection in WrTestsFile_ICS.
		/// </summary>
		public string criteriasToRemove = String.Empty;
		/// <summary>
		/// Comma-separated addons list: with fewer than three entries only the first is used;
		/// otherwise it is read as file-name/tooltip pairs.
		/// </summary>
		public string addonsSelection = String.Empty;
		/// <summary>
		/// Index into stdProfileSpecs, stdProfileReferences and stdProfileMatching; -1 means no
		/// spec chosen yet, and GetStandardProfileSpec sets it.
		/// </summary>
		public int spRef = -1;
		/// <summary>
		/// Two offsets in which -1 means unset; ICS_XML_Element writes an empty element for a
		/// negative value.
		/// </summary>
		public int[] cvc1Offset;
		#endregion
		#region Class variables
		// Referenced tables files
		private string tablesFolder = "";
		/// <summary>
		/// Platform substrings that force addons; loaded lazily on first use by SetAddonsNeeded.
		/// </summary>
		private string[] addonsTriggers;
		// Test criterias variables
		public string saCriterias_Brand = "";
		public string saCriterias_Domestic = "";
		public string saCriterias_Profile = "";
		public string saCriterias_PIN_Encrypted = "";
		public string saCriterias_CAM = "";
		public string saCriterias_Techno = "";
		public string sIssuer_Form = "No";
		public string saCriterias_MAS4C = "";
		public string saCriterias_StdProfile = "";
		// returned error code
		private ushort ushErrCode;
		// references to SQL Scripts libraries
		private string[] scriptLibraries;

		private class testDetails
		{
			public string message;
			public string description;
			public string tag;
			public string tagname;
			public string bit;
			public string octet;
			public string bitname;
			public testDetails()
			{
				this.message = String.Empty;
				this.description = String.Empty;
				this.tag = String.Empty;
				this.tagname = String.Empty;
				this.bit = String.Empty;
				this.octet = String.Empty;
				this.bitname = String.Empty;
			}
		}
		/// <summary>
		/// Created on first use and reused, so selections stay in the dialog between calls.
		/// </summary>
		PVT_UserSelect chForm;
		/// <summary>
		/// Per-spec lists of reference strings; the text before '|' is the profile name, and
		/// GetFirstNumber on an entry gives its profile number.
		/// </summary>
		public string[][] stdProfileReferences;
		public string[] stdProfileSpecs;
		/// <summary>
		/// Per-spec key/value pairs, written into the script as 'lappend stdrefs "key value"'
		/// lines.
		/// </summary>
		public Dictionary<string, string>[] stdProfileMatching;
		/// <summary>
		/// Cache used by TestColumnInfo; it is created by ClearTestInfo, which must run before
		/// TestColumnInfo is first called.
		/// </summary>
		Dictionary<string, testDetails> failedTestIinfo;
		#endregion
		#region Constructors/Destructor
		/// <summary>
		/// Leaves tablesFolder empty and loads no tests, so relative file names resolve against the
		/// current directory.
		/// </summary>
		public PVT_Utility()
		{
			cvc1Offset = new int[] { -1, -1 };
			contactStdProfile = new ArrayList(4);
		}
		/// <summary>
		/// tableSource is joined to file names by plain concatenation (for example with
		/// "addonsPlatforms.xml"), so it needs a trailing separator.
		/// </summary>
		public PVT_Utility(string tableSource)
		{
			tablesFolder = tableSource;
			cvc1Offset = new int[] { -1, -1 };
			contactStdProfile = new ArrayList(4);
			LoadTests(tableSource);
		}
		#endregion
		#region Write TCL formatted test file routines
		/// <summary>
		/// Sets addonsRequired when the standard profile does not start with "N", or when tech
		/// contains one of the trigger strings. Example: "Not Supported" with tech "MOBILE PAY"
		/// becomes required through the MOBILE trigger. The comparison is case-sensitive, and the
		/// caller passes tech upper-cased.
		/// </summary>
		private void SetAddonsNeeded(string tech, string sStdProfile)
		{
			if (addonsTriggers == null)
			{
				// Load the addons platform triggers from the tables folder
				XmlDocument docElement = new XmlDocument();
				try
				{
					// Each <platform> child element's text becomes one trigger string.
					docElement.Load(tablesFolder + "addonsPlatforms.xml");
					XmlNodeList ndList = docElement.DocumentElement.SelectNodes("platform");
					addonsTriggers = new string[ndList.Count];
					int nt = 0;
					foreach (XmlNode nd in ndList)
					{
						addonsTriggers[nt++] = nd.InnerText;
					}
				}
				catch
				{
					// Fallback trigger list, used when the platforms file cannot be loaded or
					// parsed.
					addonsTriggers = new string[] { "PILOT", "ADVANCE", "MOBILE", "MC" + "BP" };
				}
			}
			addonsRequired = !sStdProfile.StartsWith("N");
			// The loop condition skips the trigger scan entirely once the profile has already made
			// addons required.
			for (int i = 0; !addonsRequired && i < addonsTriggers.Length; i++)
				if (tech.Contains(addonsTriggers[i]))
				{
					addonsRequired = true;
					return;
				}
		}
		// Remove all TABS and SPACEs
		private string RemoveWhiteSpace(string s)
		{
			// Only spaces and tabs are dropped; for example "A B\tC" becomes "ABC", while other
			// whitespace is kept.
			string scanned = "";
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				if ((ch != ' ') && (ch != '\t'))
					scanned = scanned + ch;
			}
			return scanned;
		}
		/// <summary>
		/// Doubles each backslash, so a\b becomes a\\b.
		/// </summary>
		private string BackSlashDuplicate(string sIn)
		{
			string sOut = "";
			for (int i = 0; i < sIn.Length; i++)
			{
				char ch = sIn[i];
				sOut = sOut + ch;
				if (ch == '\\')
					sOut += '\\';
			}
			return sOut;
		}
		/// <summary>
		/// Packs the current criteria into the slot order WrTestsFile_ICS expects (slot 7 is issuer
		/// form, 8 is MAS4C, 9 and 10 are offsets), so the database lookup and addons choice are
		/// redone in full.
		/// </summary>
		public void WrTestsFile()
		{
			string[] icsData = new string[11];
			icsData[0] = saCriterias_StdProfile;
			icsData[1] = saCriterias_Brand;
			icsData[2] = saCriterias_Domestic;
			icsData[3] = saCriterias_Profile;
			icsData[4] = saCriterias_PIN_Encrypted;
			icsData[5] = saCriterias_CAM;
			icsData[6] = saCriterias_Techno;
			icsData[7] = sIssuer_Form;
			icsData[8] = saCriterias_MAS4C;
			icsData[9] = cvc1Offset[0].ToString();
			icsData[10] = cvc1Offset[1].ToString();
			WrTestsFile_ICS(icsData);
		}

		/// <summary>
		/// Without a Version attribute the root itself is the section. Otherwise, for platforms
		/// containing both "Mobile" and "1.1", the MODE whose NAME equals the service type found in
		/// the brand is used, defaulting to "Payment". Example: brand "Mobile Remote Payment"
		/// selects NAME="Remote Payment". If nothing matches, the code falls back to CONTACTLESS or
		/// CONTACT, and then to the first child.
		/// </summary>
		private XmlNode GetCorrectAddonsNode(XmlNode root, string platform, string brand)
		{
			XmlNode element = null;
			if (root.Attributes.GetNamedItem("Version") == null)
				element = root;
			else
			{
				// Determine Contact / Contactless via channels in the Mobile files
				if (platform.Contains("Mobile") && (platform.Contains("1.1")))
				{
					XmlNodeList modes = root.SelectNodes("MODE");
					string typeName = "Payment";
					// The order matters: the first name contained in the brand wins.
					foreach (string s in new string[] { "Management", "Remote Payment", "Authentication" })
						if (brand.Contains(s))
						{
							typeName = s;
							break;
						}
					foreach (XmlNode n in modes)
					{
						XmlNode attrib = n.Attributes.GetNamedItem("NAME");
						if (attrib.InnerText == typeName)
						{
							element = n;
							break;
						}
					}
				}
				// For Mobile/Pass systems determine from the Brand
				if (element == null)
				{
					// For example, "Mobile Payment" goes to CONTACT because it contains "Payment",
					// while "Mobile Management" goes to CONTACTLESS.
					if (brand.Contains("PayPass") || brand.Contains("Contactless") || (brand.Contains("Mobile") && !brand.Contains("Payment")))
						element = root.SelectSingleNode("CONTACTLESS");
					else
						element = root.SelectSingleNode("CONTACT");
				}
			}

			if (element == null)
				element = root.FirstChild;
			return element;
		}
		/// <summary>
		/// Writes the script to the fixed path CPV_Tests.tcl under the Tcl folder, overwriting the
		/// previous one; the CVC1 lines come first so later scripts can read them.
		/// </summary>
		public void WrTestsFile(string[] testIds)
		{
			string currentTableName = "NoFile";
			Application.UseWaitCursor = true;
			StreamWriter aFile = new StreamWriter(FormMain.m_sTclPath + "\\CPV_Tests.tcl");
			// Write out the CVC1 Offset details so that they can be used in subsequent scripts
			aFile.WriteLine("set sXR_CVC1_Offset(1) \"" + cvc1Offset[0].ToString() + "\"");
			aFile.WriteLine("set sXR_CVC1_Offset(2) \"" + cvc1Offset[1].ToString() + "\"");
			aFile.WriteLine("source [scriptpath CPV_Hdr.tcl]");
			// The reference list is written only once a standard profile spec has been chosen.
			if (spRef >= 0)
			{
				aFile.WriteLine("set stdrefs [list]");
				foreach (KeyValuePair<string, string> nameRef in stdProfileMatching[spRef])
					aFile.WriteLine("lappend stdrefs \"" + nameRef.Key + " " + nameRef.Value + "\"");
			}
			int nTestIds = testIds.Length;
			// With no tests, a single placeholder embossing line is written and checksummed, and
			// the method returns early. That early return skips the addons commands, ICS
			// variables, footer, DumpLastICS and ClearTestInfo.
			if (nTestIds == 0)
			{
				aFile.WriteLine("embossing \"INVALID ICS DATA\" \"\" \"Without Valid ICS data\" \"No test is possible\"\n");
				aFile.Close();
				FormMain.tcl.CheckSum(FormMain.m_sTclPath + "\\CPV_Tests.tcl", TclInterpreter.ScanningMode.Dynamic);
				FormMain.tcl.UpdateChecksum(FormMain.m_sTclPath + "\\CPV_Tests.tcl");
				Application.UseWaitCursor = false;
				return;
			}
			// A progress line is emitted each time the integer percentage has advanced by at least
			// 5. Example: 40 records gives an increment of 2.5, so "progress 5" appears after the
			// 2nd record and "progress 10" after the 4th. Skipped records still count toward the
			// percentage.
			double increment = 100.0 / nTestIds;
			double percentage = 0.0;
			int lastPercent = 0;
			aFile.WriteLine("progress 0");
			StreamReader aScript = null;
			string scriptLine = "";
			string[] records = LoadTestRecords(testIds);
			char[] chSplitter = { '|' };
			for (int i = 0; i < records.Length; i++)
			{
				percentage += increment;
				if ((int)percentage - lastPercent >= 5)
					aFile.WriteLine("progress " + ((int)(lastPercent = (int)percentage)).ToString());
				// Records whose IDs start with "PIL" are not copied from the libraries; PIL_ IDs
				// are the ones PilotCompareScript generates for addons tags.
				if (records[i].StartsWith("PIL"))
					continue;
				// The fields come from LoadTestRecords: 0 Test_ID, 1 Action, 2 Tag, 3 Byte, 4 Bit,
				// 5 Error.
				string[] criterias = records[i].Split(chSplitter);
				// A new library is opened only when none is open or the ID no longer starts with
				// the current library prefix. Because the records are sorted, IDs sharing a prefix
				// sit together and each library is scanned forward.
				if ((aScript == null) || !criterias[0].StartsWith(currentTableName))
				{
					if (aScript != null)
						aScript.Close();
					aScript = null;
					int iNdx;
					for (iNdx = 0; iNdx < scriptLibraries.Length; iNdx++)
					{
						// The prefix is the library file name minus its first 11 and last 4
						// characters; a 20-character name gives Substring(11, 5).
						string libRef = scriptLibraries[iNdx].Substring(11, scriptLibraries[iNdx].Length - 15);
						if (criterias[0].StartsWith(libRef))
						{
							currentTableName = libRef;
							break;
						}
					}
					// If no library prefix matches, aScript stays null and the record is skipped
					// at the next check.
					if (iNdx < scriptLibraries.Length)
						aScript = File.OpenText(tablesFolder + scriptLibraries[iNdx]);
				}
				if (aScript == null)
					continue;
				// The reader only moves forward, so this finds a test only if its block lies after
				// the current position in the library.
				while ((scriptLine != null) && (!scriptLine.Contains(criterias[0])))
					scriptLine = aScript.ReadLine();
				// For a "Deleted" action the header is found but nothing is written, and
				// scriptLine stays on that header for the next search.
				if ((scriptLine != null) && (criterias[1] != "Deleted"))
				{
					aFile.WriteLine(scriptLine);
					scriptLine = aScript.ReadLine();
					// Lines are copied up to the next line containing "Test_ID", which starts the
					// next block. @Tag becomes the tag and @BytBit becomes "byte bit"; for example
					// Byte 3 and Bit 5 give "3 5".
					while ((scriptLine != null) && (!scriptLine.Contains("Test_ID")))
					{
						scriptLine = scriptLine.Replace("@Tag", criterias[2]);
						if (scriptLine.Contains("@BytBit"))
							scriptLine = scriptLine.Replace("@BytBit", criterias[3] + " " + criterias[4]);
						aFile.WriteLine(scriptLine);
						scriptLine = aScript.ReadLine();
					}
					// Closes each copied block with CPV_Result, giving the ID, the lower-cased
					// error text and the tag.
					aFile.WriteLine("CPV_Result \"" + criterias[0] + "\" \"" + criterias[5].ToLower() + "\" " + criterias[2]);
				}
				// At end of file the line is reset to "" so the next record's search loop can run;
				// on the same reader ReadLine just returns null again.
				if (scriptLine == null)
					scriptLine = "";
			}
			if (aScript != null)
				aScript.Close();


			// Obtain the Addons file if one is required
			GetAddonsFile(currentImageFileName);
			if (addonsRequired && addonsAvailable)
			{
				XmlDocument addon = new XmlDocument();
				addon.Load(addonsFile);
				// The COMPARE child of the chosen section is turned into PilotCompare commands and
				// appended to the script.
				XmlNode toUse = GetCorrectAddonsNode(addon.DocumentElement, saCriterias_Techno, saCriterias_Brand);
				aFile.WriteLine(PilotCompareScript(toUse.SelectSingleNode("COMPARE")));
				if (importingFile)
					FormMain.tcl.SetVar("sXR_PILOT_TERMINAL", toUse.SelectSingleNode("TERMINAL").OuterXml);
				aFile.WriteLine("set sXR_AddonsFileName \"" + Path.GetFileName(addonsFile) + "\"");
			}
			else
			{
				// Without addons, the status is set to OK and any sXR_AddonsFileName left over
				// from an earlier run is unset in Tcl.
				addonsChecksumStatus = SigResult.OK;
				aFile.WriteLine("if [info exists sXR_AddonsFileName] { unset  sXR_AddonsFileName }");
			}

			// Write Finishing lines and then close
			aFile.WriteLine("set sXR_BRAND \"" + Utilities.EscapeTclQuoted(saCriterias_Brand) + "\"");
			aFile.WriteLine("set sXR_DOMESTIC \"" + Utilities.EscapeTclQuoted(saCriterias_Domestic.ToUpper()) + "\"");
			aFile.WriteLine("set sXR_PROFILE \"" + Utilities.EscapeTclQuoted(saCriterias_Profile) + "\"");
			aFile.WriteLine("set sXR_PIN_ENCRYPTED \"" + Utilities.EscapeTclQuoted(saCriterias_PIN_Encrypted.ToUpper()) + "\"");
			aFile.WriteLine("set sXR_CAM \"" + Utilities.EscapeTclQuoted(saCriterias_CAM) + "\"");
			aFile.WriteLine("set sXR_PLATFORM \"" + Utilities.EscapeTclQuoted(saCriterias_Techno) + "\"");
			aFile.WriteLine("set sXR_ISSUER_FORM \"" + Utilities.EscapeTclQuoted(sIssuer_Form) + "\"");
			aFile.WriteLine("set sXR_STANDARDPROFILE \"" + Utilities.EscapeTclQuoted(saCriterias_StdProfile) + "\"");
			aFile.WriteLine("set sXR_MAS4C \"" + Utilities.EscapeTclQuoted(saCriterias_MAS4C) + "\"");
			aFile.WriteLine("source [scriptpath CPV_Ftr.tcl]");
			aFile.Close();

			// The checksum is computed only after the writer is closed, so it covers the complete
			// file.
			FormMain.tcl.CheckSum(FormMain.m_sTclPath + "\\CPV_Tests.tcl", TclInterpreter.ScanningMode.Dynamic);
			FormMain.tcl.UpdateChecksum(FormMain.m_sTclPath + "\\CPV_Tests.tcl");

			DumpLastICS(FormMain.m_sLogPath + "\\CPV_ICS.xml");

			Application.UseWaitCursor = false;
			// Empties the cached test details so the next TestColumnInfo lookups query the
			// database again.
			ClearTestInfo();
		}
		/// <summary>
		/// Builds an IN list from the IDs, with single quotes doubled, and returns each row as
		/// "ID|Action|Tag|Byte|Bit|Error". NULL columns become empty fields, and Byte and Bit are
		/// read as doubles and printed with ToString, so 3.0 becomes "3". testIDs must be
		/// non-empty, which the caller checks. On an error a message box is shown, and whatever
		/// rows were read so far are sorted and returned.
		/// </summary>
		private string[] LoadTestRecords(string[] testIDs)
		{
			string sqlCommand = "";
			ArrayList testData = new ArrayList();
			try
			{
				OdbcConnection sdb = new OdbcConnection(connectString);
				sqlCommand = "SELECT Test_ID, Action, Tag, Byte, Bit, Error FROM tests WHERE Test_ID IN ('" + testIDs[0].Replace("'", "''") + '\'';
				for (int iTest = 1; iTest < testIDs.Length; iTest++)
					sqlCommand += ", '" + testIDs[iTest].Replace("'", "''") + '\'';
				sqlCommand += ')';
				OdbcCommand cmd = new OdbcCommand(sqlCommand, sdb);
				sdb.Open();
				OdbcDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					string record = dr.GetString(0) + '|';
					if (!dr.IsDBNull(1))
						record += dr.GetString(1);
					record += '|';
					if (!dr.IsDBNull(2))
						record += dr.GetString(2);
					record += '|';
					if (!dr.IsDBNull(3))
						record += dr.GetDouble(3).ToString();
					record += '|';
					if (!dr.IsDBNull(4))
						record += dr.GetDouble(4).ToString();
					record += '|';
					if (!dr.IsDBNull(5))
						record += dr.GetString(5);
					testData.Add(record);
				}
				dr.Close();
				sdb.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + sqlCommand, "SQL error");
			}
			// Sorting groups IDs by library prefix, which the forward-only library scan in
			// WrTestsFile depends on.
			testData.Sort();
			return (string[])testData.ToArray(typeof(string));
		}
		#endregion
		#region Test file generation functions
		/// <summary>
		/// If the tables are not loaded, this returns 0 without showing the dialog or writing a
		/// file. Otherwise a cancelled dialog gives ERR_ICS_NOT_GIVEN, and every non-zero code is
		/// reported in a message box.
		/// </summary>
		public ushort WrTestsFile_User(string appName)
		{
			ushErrCode = 0;								// Start with no error
			sIssuer_Form = "No";

			if (bTablesLoaded)
			{
				if (chForm == null)
					chForm = new PVT_UserSelect(this, appName);
				// The previous brand, profile and other choices are restored only when a brand has
				// been chosen before.
				if (saCriterias_Brand.Length > 0)
					chForm.SetupComboBoxes(appName);			// Restore initial brand, profile, ... selection
				if (chForm.ShowDialog() == DialogResult.OK)
					WrTestsFile();
				else ushErrCode = (ushort)errCodes.ERR_ICS_NOT_GIVEN;
			}

			if (ushErrCode != (ushort)errCodes.ERR_NOERROR)
			{
				// Codes other than 1 and 6 keep this generic text.
				string errInfo = "Error Code " + ushErrCode.ToString();
				switch (ushErrCode)
				{
					case (ushort)errCodes.ERR_LOADING_CRITERIAS_XML:
						errInfo = "\r\nDatabase did not return any test criteria";
						break;
					case (ushort)errCodes.ERR_ICS_NOT_GIVEN:
						errInfo = "\r\nInvalid ICS Data";
						break;
				}
				MessageBox.Show(errInfo, "ICS Entry");
			}
			return ushErrCode;
		}
		/// <summary>
		/// Prefills the dialog from appXml; a successful prefill marks the ICS as coming from the
		/// issuer form ("Yes"). Before writing, the earlier addons choice is cleared so it is made
		/// again. Unlike the other overload, no message box is shown.
		/// </summary>
		public ushort WrTestsFile_User(XmlElement appXml, string appName)
		{
			ushErrCode = 0;								// Start with no error
			sIssuer_Form = "No";

			if (bTablesLoaded)
			{
				if (chForm == null)
					chForm = new PVT_UserSelect(this, appName);
				if (chForm.ComboBoxesFromXMLElement(appXml))
					sIssuer_Form = "Yes";
				if (chForm.ShowDialog() == DialogResult.OK)
				{
					addonsFile = String.Empty;
					addonsAvailable = false;
					WrTestsFile();
				}
				else
					ushErrCode = (ushort)errCodes.ERR_ICS_NOT_GIVEN;
				chForm.Text = "NortaVex CPV - ICS Data Selection";
			}

			return ushErrCode;
		}
		/// <summary>
		/// Slot layout: 0 standard profile, 1 brand, 2 domestic, 3 profile, 4 PIN encrypted, 5 CAM,
		/// 6 platform, 7 issuer form, 8 MAS4C, and optionally 9 and 10 the CVC1 offsets. Brand,
		/// profile, CAM and platform are stored after translation through ICS_Translation.Update,
		/// while the database query uses the raw values.
		/// </summary>
		public ushort WrTestsFile_ICS(string[] saICS)
		{
			ushErrCode = 0;      // Start with no error
			string propSqlLine = "";
			ArrayList testRecs = new ArrayList(500);

			if (bTablesLoaded)
			{
				ICS_Translation cAbbrev = new ICS_Translation(tablesFolder);

				// Get the criterias array which identifies the suitable tests
				saCriterias_StdProfile = saICS[0];
				saCriterias_Brand = cAbbrev.Update("BRAND", saICS[1]);
				saCriterias_Domestic = saICS[2];
				saCriterias_Profile = cAbbrev.Update("PROFILE", saICS[3]);
				saCriterias_PIN_Encrypted = saICS[4];
				saCriterias_CAM = cAbbrev.Update("CAM", saICS[5]);
				saCriterias_Techno = cAbbrev.Update("TECHNO", saICS[6]);
				saCriterias_MAS4C = saICS[8];
				sIssuer_Form = saICS[7];
				string sqlCommand = "";
				try
				{
					using (OdbcConnection sdb = new OdbcConnection(connectString))
					{
						sqlCommand = "SELECT SQL_Criterias FROM Criterias WHERE Brand = ? AND "
							+ "Domestic = ? AND Profile = ? AND "
							+ "PIN_Encrypted = ? AND CAM = ? AND "
							+ "Techno = ? AND MAS4C = ?";
						OdbcCommand cmd = new OdbcCommand(sqlCommand, sdb);
						cmd.Parameters.AddWithValue("@Brand", saICS[1]);
						cmd.Parameters.AddWithValue("@Domestic", saICS[2]);
						cmd.Parameters.AddWithValue("@Profile", saICS[3]);
						cmd.Parameters.AddWithValue("@PIN_Encrypted", saICS[4]);
						cmd.Parameters.AddWithValue("@CAM", saICS[5]);
						cmd.Parameters.AddWithValue("@Techno", saICS[6]);
						cmd.Parameters.AddWithValue("@MAS4C", saICS[8]);
						sdb.Open();
						OdbcDataReader dr = cmd.ExecuteReader();
						// Only the first matching Criterias row is used.
						dr.Read();
						if (dr.HasRows)
							propSqlLine = dr.GetString(0);
						else
							propSqlLine = "";
						dr.Close();
						sdb.Close();

						// If we have a criteria found add the Test_IDs to the array
						if (propSqlLine.Length > 0)
						{
							// The stored criteria text becomes the IN list after double quotes are
							// turned into single quotes; for example "A","B" becomes 'A','B'.
							sqlCommand = "SELECT Test_ID FROM Tests WHERE Type IN (" + propSqlLine.Replace('"', '\'') + ")";
							cmd = new OdbcCommand(sqlCommand, sdb);
							sdb.Open();
							dr = cmd.ExecuteReader();
							while (dr.Read())
							{
								string test_id = dr.GetString(0);
								testRecs.Add(test_id);
							}
							dr.Close();
							sdb.Close();
						}
						else ushErrCode = (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;

						// Test removal and the addons choice happen only when a standard profile
						// is given (not NA or Not Supported) and criteriasToRemove is non-empty.
						if (((saICS[0].ToUpper() != "NA") && (saICS[0].ToUpper() != "NOT SUPPORTED")) && (criteriasToRemove.Length > 0))
						{
							string[] criterias = criteriasToRemove.Split(',');
							if (criterias.Length > 0)
							{
								char[] chTrim = { ' ', '\"' };
								// Each pattern is trimmed of spaces and double quotes, '*' becomes
								// the SQL LIKE '%', and quotes are doubled; for example ABC*
								// becomes LIKE 'ABC%'.
								sqlCommand = "SELECT Test_ID FROM Tests WHERE Type LIKE '" + criterias[0].Trim(chTrim).Replace('*', '%').Replace("'", "''") + "'";
								for (int i = 0; i < criterias.Length; i++)
								{
									sqlCommand += " OR Type LIKE '" + criterias[i].Trim(chTrim).Replace('*', '%').Replace("'", "''") + "'";
								}
								cmd = new OdbcCommand(sqlCommand, sdb);
								sdb.Open();
								dr = cmd.ExecuteReader();
								while (dr.Read())
								{
									string test_id = dr.GetString(0);
									// ArrayList.Remove drops only the first occurrence of the ID.
									testRecs.Remove(test_id);
								}
								dr.Close();
								sdb.Close();
							}
							// Determine the Addons file to use if relevant
							if (addonsSelection.Length > 0)
							{
								// A cancelled spec selection returns here without writing a script
								// or resetting the offsets.
								if (GetStandardProfileSpec(false))
									return (ushort)errCodes.ERR_ICS_NOT_GIVEN;
								char[] askBits = { '\"', ' ' };
								if (addonsFile.Length == 0)
								{
									// Base folder for the addons repository under the application
									// path; the chosen file name is appended further down.
									addonsFile = FormMain.m_sAppPath + "\\NortaVex\\Addons Repository\\";
									string[] addonList = addonsSelection.Split(',');
									string thisFile;
									if (addonList.Length < 3)
										thisFile = addonList[0].Trim(askBits);
									else
									{
										// The list is read as pairs of 2n entries: 4 entries give
										// 2 choices, and an odd trailing entry is ignored. The
										// shown name drops the last 4 characters, while the tag
										// keeps the full file name.
										string[] addons = new string[addonList.Length >> 1];
										object[] tags = new object[addons.Length];
										string[] toolTips = new string[addons.Length];
										int ndx = 0;
										for (int i = 0; i < addons.Length; i++)
										{
											string inVersion = addonList[ndx].Trim(askBits);
											string toolTip = addonList[ndx + 1].Trim(askBits);
											addons[i] = inVersion.Substring(0, inVersion.Length - 4);
											// A tooltip containing '#' is treated as a key into
											// the dictionary file.
											if (toolTip.Contains("#"))
												toolTips[i] = PresetString(toolTip);
											else
												toolTips[i] = toolTip;
											tags[i] = inVersion;
											ndx += 2;
										}
										FormListSelect lb = new FormListSelect("Select Addons File", addons, tags, toolTips, 0, true);
										// Cancelling the list falls back to the first file.
										if (lb.ShowDialog() == DialogResult.OK)
											thisFile = (string)lb.GetSelectedTag();
										else
											thisFile = addonList[0].Trim(askBits);
									}
									// A file in the Standard Profiles subfolder takes precedence
									// over the one in Default.
									if (File.Exists(addonsFile + "Standard Profiles\\" + thisFile))
										addonsFile = addonsFile + "Standard Profiles\\" + thisFile;
									else
										addonsFile = addonsFile + "Default\\" + thisFile;
								}
								addonsChecksumStatus = VerifyAddonsSignature(addonsFile);
								// A file with a bad signature still counts as available; only an
								// unreadable file or one without a CHECKSUM element makes it
								// unavailable.
								addonsAvailable = (addonsChecksumStatus != SigResult.Absent);
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Database error\r\n" + ex.Message);
					ushErrCode = (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
				}
				// Offsets are reset before parsing, and a failed TryParse leaves 0, not -1; "abc"
				// becomes 0 while an empty slot stays -1.
				cvc1Offset[0] = cvc1Offset[1] = -1;
				if (saICS.Length > 9)
				{
					if (saICS[9].Length > 0)
						int.TryParse(saICS[9], out cvc1Offset[0]);
					if ((saICS.Length > 10) && (saICS[10].Length > 0))
						int.TryParse(saICS[10], out cvc1Offset[1]);
				}
				// Apart from the cancel return above, the script is written whenever the tables
				// are loaded, even after a lookup error.
				WrTestsFile((string[])testRecs.ToArray(typeof(string)));
			}
			return ushErrCode;
		}
		/// <summary>
		/// Looks up key as a TipID in the dictionary's ToolTips entries and returns the matching
		/// TipMessage, or the key unchanged if there is none; the file is reloaded on every call.
		/// </summary>
		private string PresetString(string key)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(FormMain.m_sAppPath + "\\NortaVex\\MCW_Dictionary.xml");
			XmlNodeList infoNodes = xmlDoc.DocumentElement.SelectNodes("Dictionary/ToolTips");
			foreach (XmlNode nd in infoNodes)
			{
				XmlNode idNode = nd.SelectSingleNode("TipID");
				XmlNode msgNode = nd.SelectSingleNode("TipMessage");
				if ((idNode != null) && (msgNode != null) && (idNode.InnerText == key))
					return msgNode.InnerText;
			}
			return key;
		}
		/// <summary>
		/// Returns the first run of digits as an int; "SP12.3" gives 12. Text with no digits, or a
		/// run too long for an int, gives 0.
		/// </summary>
		public int GetFirstNumber(string info)
		{
			int value = 0;
			string numbers = "";
			int i = 0;
			while ((i < info.Length) && !Char.IsDigit(info[i]))
				i++;
			while ((i < info.Length) && Char.IsDigit(info[i]))
				numbers += info[i++];
			if (numbers.Length > 0)
				int.TryParse(numbers, out value);
			return value;
		}
		/// <summary>
		/// Returns true only when the user cancels the selection dialog, and in that case spRef is
		/// set to 0. With more than one spec the dialog appears if force is set or no spec has been
		/// chosen yet. With zero or one spec there is no dialog and spRef becomes 0 if it was
		/// unset.
		/// </summary>
		public bool GetStandardProfileSpec(bool force)
		{
			if (stdProfileSpecs.Length > 1)
			{
				if (force || (spRef < 0))
				{
					FormListSelect lb = new FormListSelect("Select Standard Profile Specification", stdProfileSpecs, null, null, 0, true);
					if (lb.ShowDialog() == DialogResult.OK)
						spRef = lb.GetSelectedIndex();
					else
					{
						spRef = 0;
						return true;
					}
				}
			}
			if (spRef < 0)
				spRef = 0;
			return false;
		}
		/// <summary>
		/// Reads the first ICS element and resolves its standard profile to a reference name. It
		/// then looks the criteria up in the ICS-to-standard-profile matrix to get the removal and
		/// addons lists, and passes the 11 slots to WrTestsFile_ICS. The result is
		/// ERR_LOADING_CRITERIAS_XML when a required field is missing or the matrix check fails.
		/// </summary>
		public ushort WrTestsFile_XMLElement(XmlElement element)
		{
			XmlNodeList icsList = element.GetElementsByTagName("ICS");
			if (icsList.Count == 0)
				return (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
			string[] sarICS = new string[11];
			string stdData = "Not Supported", brandData = "", domesData = "", profData = "", encrData = "", camData = "", techo = "", iForm = "No", mode = "NO", x1cv1 = "-1", x2cv1 = "-1";
			bool needBrand = false, needDomes = false, needProfile = false, needPIN = false, needCAM = false, needTechnology = false, needMAS4C = false;
			bool mapNeeded = false;
			XmlNode inNode = icsList[0].SelectSingleNode("STANDARDPROFILE");
			// The standard profile is resolved only when the value does not start with 'N' in any
			// case; otherwise no matrix match is required.
			if ((inNode != null) && (!inNode.InnerText.ToUpper().StartsWith("N")))
			{
				if (GetStandardProfileSpec(false))
					return (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
				if (!inNode.InnerText.StartsWith("SP"))
				{
					// Values that don't start with "SP" are matched by number: "Profile 3" gives 3
					// and selects the reference whose first number is 3, keeping the text before
					// '|'. When nothing matches, the raw text is kept.
					int thisProfile = GetFirstNumber(inNode.InnerText);
					int sp = 0;
					for (; sp < stdProfileReferences[spRef].Length; sp++)
					{
						int profNdx = GetFirstNumber(stdProfileReferences[spRef][sp]);
						if (thisProfile == profNdx)
						{
							profNdx = stdProfileReferences[spRef][sp].IndexOf('|');
							stdData = (profNdx > 0) ? stdProfileReferences[spRef][sp].Substring(0, profNdx) : stdProfileReferences[spRef][sp];
							break;
						}
					}
					if (sp >= stdProfileReferences[spRef].Length)
						stdData = inNode.InnerText;
				}
				else
				{
					// For "SP" values the text before the first '.' is used as a prefix; "SP2.1"
					// looks for a reference starting with "SP2".
					int ndx = inNode.InnerText.IndexOf('.');
					string specifics = inNode.InnerText.Substring(0, ndx);
					for (ndx = 0; ndx < stdProfileReferences[spRef].Length; ndx++)
						if (stdProfileReferences[spRef][ndx].StartsWith(specifics))
						{
							stdData = stdProfileReferences[spRef][ndx].Substring(0, stdProfileReferences[spRef][ndx].IndexOf('|'));
							break;
						}
					if (ndx >= stdProfileReferences[spRef].Length)
						stdData = inNode.InnerText;
				}
			}
			else
				mapNeeded = true;
			inNode = icsList[0].SelectSingleNode("BRAND");
			if (inNode != null)
			{
				brandData = inNode.InnerText;
				needBrand = true;
			}

			inNode = icsList[0].SelectSingleNode("DOMESTIC");
			if (inNode != null)
			{
				domesData = inNode.InnerText;
				needDomes = true;
			}

			inNode = icsList[0].SelectSingleNode("PROFILE");
			if (inNode != null)
			{
				profData = inNode.InnerText;
				needProfile = true;
			}

			inNode = icsList[0].SelectSingleNode("PIN_ENCRYPTED");
			if (inNode != null)
			{
				encrData = inNode.InnerText;
				needPIN = true;
			}

			inNode = icsList[0].SelectSingleNode("CAM");
			if (inNode != null)
			{
				camData = inNode.InnerText;
				needCAM = true;
			}

			inNode = icsList[0].SelectSingleNode("PLATFORM");
			if (inNode != null)
			{
				techo = inNode.InnerText;
				needTechnology = true;
			}

			inNode = icsList[0].SelectSingleNode("MAS4C");
			if (inNode != null)
			{
				mode = inNode.InnerText;
				needMAS4C = true;
			}

			inNode = icsList[0].SelectSingleNode("ISSUER_FORM");
			if (inNode != null)
				iForm = inNode.InnerText;

			inNode = icsList[0].SelectSingleNode("OFFSETCVC1TRACK1");
			if (inNode != null)
				x1cv1 = inNode.InnerText;

			inNode = icsList[0].SelectSingleNode("OFFSETCVC1TRACK2");
			if (inNode != null)
				x2cv1 = inNode.InnerText;
			XmlNode[] filtered;
			// A stdData starting with "N" (the default is "Not Supported") skips the matrix and
			// clears the removal and addons lists.
			if (stdData.StartsWith("N"))
			{
				filtered = new XmlNode[0];
				mapNeeded = true;
				addonsSelection = string.Empty;
				criteriasToRemove = string.Empty;
			}
			else
			{
				XmlDocument mapDB = new XmlDocument();
				mapDB.Load(FormMain.m_sAppPath + "\\NortaVex\\MCW_ICS-STDP-Matrix.xml");
				ArrayList builder = new ArrayList(5);
				// An entry must match StdProfileId exactly and the seven other fields
				// case-insensitively; an entry missing any of these child elements is skipped.
				foreach (XmlNode nd in mapDB.DocumentElement.ChildNodes)
				{
					XmlNode sdp = nd.SelectSingleNode("StdProfileId");
					if (stdData != sdp.InnerText)
						continue;
					sdp = nd.SelectSingleNode("Brand");
					if ((sdp == null) || (!brandData.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("Domestic");
					if ((sdp == null) || (!domesData.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("Profile");
					if ((sdp == null) || (!profData.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("PIN_Encrypted");
					if ((sdp == null) || (!encrData.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("CAM");
					if ((sdp == null) || (!camData.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("Techno");
					if ((sdp == null) || (!techo.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					sdp = nd.SelectSingleNode("MAS4C");
					if ((sdp == null) || (!mode.ToUpper().Equals(sdp.InnerText.ToUpper())))
						continue;
					builder.Add(nd);
				}
				filtered = (XmlNode[])builder.ToArray(typeof(XmlNode));
				// The first matching entry supplies both lists. If none matches, mapNeeded stays
				// false and the method returns an error below.
				if (filtered.Length > 0)
				{
					XmlNode crits = filtered[0].SelectSingleNode("CriteriasToRemove");
					criteriasToRemove = crits.InnerText;
					crits = filtered[0].SelectSingleNode("CriteriasToAdd");
					addonsSelection = crits.InnerText;
					addonsAvailable = true;
					mapNeeded = true;
				}
			}
			// Brand, domestic, profile, PIN, CAM and platform are all required; MAS4C defaults to
			// "NO", and issuer form and offsets are optional.
			if (needBrand)
				if (needDomes)
					if (needProfile)
						if (needPIN)
							if (needCAM)
								if (needTechnology)
									if (mapNeeded)
									{
										sarICS[0] = stdData;
										sarICS[1] = brandData;
										sarICS[2] = domesData;
										sarICS[3] = profData;
										sarICS[4] = encrData;
										sarICS[5] = camData;
										sarICS[6] = techo;
										sarICS[7] = iForm;
										sarICS[8] = needMAS4C ? mode : "NO";
										sarICS[9] = x1cv1;
										sarICS[10] = x2cv1;
										string techoUpper = techo.ToUpper();
										// The platform is upper-cased because the trigger match in
										// SetAddonsNeeded is case-sensitive.
										SetAddonsNeeded(techoUpper, stdData);
										return WrTestsFile_ICS(sarICS);
									}
			return (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
		}
		public ushort WrTestsFile_XML(string xmlFile)
		{
			// A missing file or one that fails to parse as XML gives ERR_LOADING_CRITERIAS_XML.
			if (!File.Exists(xmlFile))
				return (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
			XmlDocument xmlDoc = new XmlDocument();
			try
			{
				xmlDoc.Load(xmlFile);
			}
			catch (Exception)
			{
				return (ushort)errCodes.ERR_LOADING_CRITERIAS_XML;
			}
			return WrTestsFile_XMLElement(xmlDoc.DocumentElement);
		}
		#endregion
		#region	Logging support functions
		public void ClearTestInfo()
		{
			if (failedTestIinfo == null)
				failedTestIinfo = new Dictionary<string, testDetails>();
			else
				failedTestIinfo.Clear();
		}
		/// <summary>
		/// For PIL_ IDs the text is built from the tag that follows the prefix. Other IDs are
		/// queried once and then cached, even when the query fails, in which case the cached fields
		/// are empty. An unknown column name returns a "Unknown ..." string.
		/// </summary>
		public string TestColumnInfo(string sTest_ID, string sColumn)
		{
			testDetails info;
			if (sTest_ID.StartsWith("PIL_"))
			{
				switch (sColumn)
				{
					case "Message":
						// For example, "PIL_9F10" gives "Addons file requirement for tag 9F10".
						return "Addons file requirement for tag " + sTest_ID.Substring(4);
					case "Description":
						return "Tag " + sTest_ID.Substring(4) + " must meet the comparison requirement defined in the addons file";
				}
				return "";
			}
			if (!failedTestIinfo.TryGetValue(sTest_ID, out info))
			{
				info = new testDetails();
				string cmdLine;
				cmdLine = "SELECT Message, Description, Tag, [Tag Name], Bit, Byte, [Name of bit] FROM Tests WHERE Test_ID = ?";
				try
				{
					using (OdbcConnection sdb = new OdbcConnection(connectString))
					{
						OdbcCommand cmd = new OdbcCommand(cmdLine, sdb);
						cmd.Parameters.AddWithValue("@Test_ID", sTest_ID);
						sdb.Open();
						OdbcDataReader dr = cmd.ExecuteReader();
						// If no row exists, the IsDBNull call throws; the catch shows the error
						// and the empty details are cached.
						dr.Read();
						if (!dr.IsDBNull(0))
							info.message = convertToASCII(dr.GetString(0));
						if (!dr.IsDBNull(1))
							info.description = convertToASCII(dr.GetString(1));
						if (!dr.IsDBNull(2))
							info.tag = dr.GetString(2);
						if (!dr.IsDBNull(3))
							info.tagname = dr.GetString(3);
						if (!dr.IsDBNull(4))
							info.bit = dr.GetDouble(4).ToString();
						if (!dr.IsDBNull(5))
							info.octet = dr.GetDouble(5).ToString();
						if (!dr.IsDBNull(6))
							info.bitname = dr.GetString(6);
						dr.Close();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message + "\r\n" + cmdLine, "SQL error");
				}
				failedTestIinfo.Add(sTest_ID, info);
			}
			switch (sColumn)
			{
				case "Message":
					return info.message;
				case "Description":
					return info.description;
				case "Tag":
					return info.tag;
				case "Tag Name":
					return info.tagname;
				case "Name of bit":
					return info.bitname;
				case "Bit":
					return info.bit;
				case "Byte":
					return info.octet;
			}
			return "Unknown " + sTest_ID + " " + sColumn;
		}
		/// <summary>
		/// Dashes and curly quotes are mapped first so they survive the conversion. Encoding.ASCII
		/// then turns every other non-ASCII character into '?', and every '?', including one from
		/// the original text, becomes a space; "café?" becomes "caf  ".
		/// </summary>
		private static string convertToASCII(string st)
		{
			// Convert problematic Unicode characters
			st = st.Replace('–', '-');
			st = st.Replace('—', '-');
			st = st.Replace('―', '-');
			st = st.Replace('‘', '\'');
			st = st.Replace('’', '\'');
			st = st.Replace('‛', '\'');

			Encoding ascii = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;
			byte[] unicodeBytes = unicode.GetBytes(st);
			byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);
			char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
			ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
			string asciiString = new string(asciiChars);
			asciiString = asciiString.Replace("?", " ");

			return asciiString;
		}
		// Generate an ICS_XML element of current settings
		public string ICS_XML_Element()
		{
			// Writes the same element names that WrTestsFile_XMLElement reads, so the saved ICS
			// can be fed back in; values are inserted as they are.
			string xml = "    <ICS>\n     <BRAND>";
			xml += saCriterias_Brand;
			xml += "</BRAND>\n     <DOMESTIC>";
			xml += saCriterias_Domestic;
			xml += "</DOMESTIC>\n     <PROFILE>";
			xml += saCriterias_Profile;
			xml += "</PROFILE>\n     <PIN_ENCRYPTED>";
			xml += saCriterias_PIN_Encrypted;
			xml += "</PIN_ENCRYPTED>\n     <CAM>";
			xml += saCriterias_CAM;
			xml += "</CAM>\n     <PLATFORM>";
			xml += saCriterias_Techno;
			xml += "</PLATFORM>\n     <ISSUER_FORM>";
			xml += sIssuer_Form;
			xml += "</ISSUER_FORM>\n     <STANDARDPROFILE>";
			xml += saCriterias_StdProfile;
			xml += "</STANDARDPROFILE>\n     <MAS4C>";
			xml += saCriterias_MAS4C;
			xml += "</MAS4C>\n    <OFFSETCVC1TRACK1>" + (cvc1Offset[0] >= 0 ? cvc1Offset[0].ToString() : "")
			+ "</OFFSETCVC1TRACK1>\n     <OFFSETCVC1TRACK2>" + (cvc1Offset[1] >= 0 ? cvc1Offset[1].ToString() : "");
			xml += "</OFFSETCVC1TRACK2>\n    </ICS>";
			return xml;
		}

		// Generate an ICS_TCL list of current settings
		public string ICS_TCL_List()
		{
			// Each setting is a braced Tcl list element; the offsets are printed even when they
			// are -1.
			string tcl = "{Brand - " + saCriterias_Brand + "} ";
			tcl += "{Domestic - " + saCriterias_Domestic + "} ";
			tcl += "{Profile - " + saCriterias_Profile + "} ";
			tcl += "{PIN Encrypted - " + saCriterias_PIN_Encrypted + "} ";
			tcl += "{CAM - " + saCriterias_CAM + "} ";
			tcl += "{Platform - " + saCriterias_Techno + "} ";
			tcl += "{Issuer Form - " + sIssuer_Form + "} ";
			tcl += "{Standard Profile - " + saCriterias_StdProfile + "} ";
			tcl += "{MAS4C - " + saCriterias_MAS4C + "} ";
			tcl += "{CVC1 Offset 1 - " + cvc1Offset[0].ToString() + "} {CVC1 Offset 2 - " + cvc1Offset[1].ToString() + "}";
			return tcl;
		}
		#endregion

		/// <summary>
		/// Overwrites filename with the current ICS wrapped in a SavedICS root.
		/// </summary>
		public void DumpLastICS(string filename)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<SavedICS>");
			xml.AppendLine(ICS_XML_Element());
			xml.AppendLine("</SavedICS>");
			File.WriteAllText(filename, xml.ToString());
		}

		/// <summary>
		/// Runs only when addons are required and none is available. It repeats the file dialog
		/// until a file with an ADDONS root and a CONTACT, CONTACTLESS or MODE child is chosen,
		/// then records its folder in the config and verifies its signature. Cancelling clears
		/// addonsRequired so the run continues without addons.
		/// </summary>
		private void GetAddonsFile(string info)
		{
			if (!addonsRequired || addonsAvailable)
				return;
			OpenFileDialog aFile = new OpenFileDialog();
			if (info != null)
				aFile.Title = "Addons File for " + info;
			else
				aFile.Title = "Select Addons File";
			aFile.InitialDirectory = FormMain.mGenSetAccess.GetConfigString("PATHS", "CPVAddOns", "");
			aFile.Filter = "Pilot Addon Files(*.xml)|*.xml|All Files(*.*)|*.*";
			while (aFile.ShowDialog() == DialogResult.OK)
			{
				XmlDocument addon = new XmlDocument();
				try
				{
					addon.Load(aFile.FileName);
				}
				catch
				{
					MessageBox.Show(aFile.FileName + "\r\nis not a valid XML file.", "Addons File Load", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					continue;
				}
				if (addon.DocumentElement.Name == "ADDONS")
					if ((addon.DocumentElement.SelectSingleNode("CONTACT") != null) || (addon.DocumentElement.SelectSingleNode("CONTACTLESS") != null) || (addon.DocumentElement.SelectSingleNode("MODE") != null))
					{
						addonsFile = aFile.FileName;
						addonsAvailable = true;
						FormMain.mGenSetAccess.SetConfigString("PATHS", "CPVAddOns", Path.GetDirectoryName(aFile.FileName), true);
						addonsChecksumStatus = VerifyAddonsSignature(addon);
						return;
					}
				MessageBox.Show(aFile.FileName + "\r\nis not a CPV Addons file.", "Addons File Load", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			addonsRequired = false;   // Continue without the addons file
		}

		// Get the TCL script to set-up the complete terminal definition for testing
		public string PilotTerminalScript(XmlNode docElement)
		{
			string pilotScript = "";
			// Each child of the section's TERMINAL element becomes one line. Nodes without
			// attributes, such as text or comments, are skipped. Example: <CMD C-APDU="00A4"
			// Name="Sel" FUNCTION="F"/> gives PilotCommand "00A4" "Sel" "F", and a missing
			// attribute gives "".
			XmlNode requirements = GetCorrectAddonsNode(docElement, saCriterias_Techno, saCriterias_Brand);
			XmlNode terminalNode = requirements.SelectSingleNode("TERMINAL");
			FormMain.tcl.SetVar("sXR_PILOT_TERMINAL", terminalNode.OuterXml);
			importingFile = false;
			foreach (XmlNode sequence in terminalNode.ChildNodes)
			{
				if (sequence.Attributes != null)
					switch (sequence.Name)
					{
						case "TSEQ":
							pilotScript += "PilotSequence \"" + sequence.InnerText + "\"\n";
							break;
						case "CMD":
							pilotScript += "PilotCommand \"";
							requirements = sequence.Attributes.GetNamedItem("C-APDU");
							if (requirements != null)
								pilotScript += requirements.InnerText;
							pilotScript += "\" \"";
							requirements = sequence.Attributes.GetNamedItem("Name");
							if (requirements != null)
								pilotScript += requirements.InnerText;
							pilotScript += "\" \"";
							requirements = sequence.Attributes.GetNamedItem("FUNCTION");
							if (requirements != null)
								pilotScript += requirements.InnerText;
							pilotScript += "\"\n";
							break;
						default:
							pilotScript += "log \"Unknown Sequence Type - " + sequence.Name + "\"\n";
							break;
					}
			}
			return pilotScript;
		}
		/// <summary>
		/// Produces "PilotCompare tag" followed by seven quoted arguments in the fixed order VALUE,
		/// MASK, WARNING, LOCATION, SAMEAS, STATUSWORD, ISPRESENT, with "" for any that are absent
		/// or empty. VALUE is passed through FormMain.UnConvertStringForXML, then "not" becomes "!"
		/// and spaces are removed, so "not 10 00" yields "!1000".
		/// </summary>
		private string SetupTagTest(XmlNode test, string tag)
		{
			string pilotScript = "";
			XmlNode requirements;
			//            <TAG VALUE="1000" MASK="F800" WARNING="MISSING" LOCATION="OFFSET(4)" SAMEAS = "FCI" STATUSWORD = "90XX" ISPRESENT = "NO" / >
			requirements = test.Attributes.GetNamedItem("VALUE");
			XmlNode mask = test.Attributes.GetNamedItem("MASK");
			XmlNode warning = test.Attributes.GetNamedItem("WARNING");
			XmlNode location = test.Attributes.GetNamedItem("LOCATION");
			XmlNode sameAs = test.Attributes.GetNamedItem("SAMEAS");
			XmlNode statusWord = test.Attributes.GetNamedItem("STATUSWORD");
			XmlNode isPresent = test.Attributes.GetNamedItem("ISPRESENT");
			pilotScript = "PilotCompare " + tag;
			if ((requirements != null) && (requirements.InnerText.Length > 0))
			{
				string cleanup = FormMain.UnConvertStringForXML(requirements.InnerText).Replace("not", "!").Replace(" ", "");
				pilotScript += " \"" + cleanup + '\"';
			}
			else
				pilotScript += " \"\"";
			if ((mask != null) && (mask.InnerText.Length > 0))
				pilotScript += " \"" + mask.InnerText.Trim() + '\"';
			else
				pilotScript += " \"\"";
			if ((warning != null) && (warning.InnerText.Length > 0))
				pilotScript += " \"" + warning.InnerText + '\"';
			else
				pilotScript += " \"\"";
			if ((location != null) && (location.InnerText.Length > 0))
				pilotScript += " \"" + location.InnerText.Trim() + '\"';
			else
				pilotScript += " \"\"";
			if ((sameAs != null) && (sameAs.InnerText.Length > 0))
				pilotScript += " \"" + sameAs.InnerText.Trim() + '\"';
			else
				pilotScript += " \"\"";
			if ((statusWord != null) && (statusWord.InnerText.Length > 0))
				pilotScript += " \"" + statusWord.InnerText.Trim() + '\"';
			else
				pilotScript += " \"\"";
			if ((isPresent != null) && (isPresent.InnerText.Length > 0))
				pilotScript += " \"" + isPresent.InnerText.Trim() + '\"';
			else
				pilotScript += " \"\"";
			return pilotScript;
		}

		// Determine the script required to check tags in the card images
		public string PilotCompareScript(XmlNode pilotCompare)
		{
			string pilotScript = "";
			// Without compare data, the Tcl count is set to 0 with an empty COMPARE so later
			// scripts still find both variables.
			if (pilotCompare == null)
			{
				FormMain.tcl.SetVar("sXR_PILOT_COUNT", "0");
				FormMain.tcl.SetVar("sXR_PILOT_COMPARE", "<COMPARE />");
				return "log \"No Addons Compare Data Provided\"";
			}
			FormMain.tcl.SetVar("sXR_PILOT_COMPARE", pilotCompare.OuterXml);
			XmlNode tagNode;
			XmlNode requirements;
			string scriptVar;
			// Indexes of later siblings already merged into an earlier group of the same tag, so
			// they are not emitted twice.
			Dictionary<int, string> dealtWith = new Dictionary<int, string>();
			int count = 0;
			XmlNodeList children = pilotCompare.ChildNodes;
			for (int i = 0; i < children.Count; i++)
				if (!dealtWith.ContainsKey(i))
				{
					XmlNode firstTag = children[i];
					if (firstTag.Attributes != null)
					{
						tagNode = firstTag.Attributes.GetNamedItem("TAG");
						if (tagNode != null)
						{
							requirements = firstTag.Attributes.GetNamedItem("APPLICABILITY");
							if (requirements != null)
							{
								bool applies = false;
								// APPLICABILITY ".ICS.BRAND=X" applies only if the current brand
								// equals X exactly. Other field names, and values not starting
								// with ".ICS.", make the element not apply. Elements without
								// APPLICABILITY always apply.
								if (requirements.InnerText.StartsWith(".ICS."))
								{
									string[] fieldRequired = requirements.InnerText.Substring(5).Split(new char[] { '=' });
									switch (fieldRequired[0])
									{
										case "BRAND":
											applies = saCriterias_Brand == fieldRequired[1];
											break;
										case "PROFILE":
											applies = saCriterias_Profile == fieldRequired[1];
											break;
										case "PLATFORM":
											applies = saCriterias_Techno == fieldRequired[1];
											break;
									}
								}
								if (!applies)
									continue;
							}
							count++;
							string thisTag = tagNode.InnerText;
							scriptVar = "PIL_" + thisTag;
							pilotScript += "# Test_ID \"" + scriptVar + "\"\n";
							pilotScript += "set sRes [" + SetupTagTest(firstTag, thisTag) + "]\n";
							// Later siblings with the same TAG are appended to sRes without
							// checking their own APPLICABILITY. For children with tags 82, 9F10,
							// 82, two groups are emitted and the count is 2.
							for (int j = i + 1; j < children.Count; j++)
							{
								firstTag = children[j];
								if (firstTag.Attributes != null)
								{
									tagNode = firstTag.Attributes.GetNamedItem("TAG");
									if ((tagNode != null) && (tagNode.InnerText == thisTag))
									{
										pilotScript += "append sRes [" + SetupTagTest(firstTag, thisTag) + "]\n";
										dealtWith.Add(j, thisTag);
									}
								}
							}
							pilotScript += "AddonsResult " + scriptVar + " " + thisTag + " $sRes\n";
						}
					}
				}
			FormMain.tcl.SetVar("sXR_PILOT_COUNT", count.ToString());
			return pilotScript;
		}

		/// <summary>
		/// Returns the index of the first reference in the current spec that contains partialName,
		/// or 0 when none does, which is the same as a match at index 0.
		/// </summary>
		public int GetStdProfileIndex(string partialName)
		{
			for (int i = 0; i < stdProfileReferences[spRef].Length; i++)
				if (stdProfileReferences[spRef][i].Contains(partialName))
					return i;
			return 0;
		}

		/// <summary>
		/// OK means the signature matched, Bad means a CHECKSUM element is present but does not
		/// match, and Absent means the file could not be loaded or has no CHECKSUM.
		/// </summary>
		public enum SigResult
		{
			OK,
			Bad,
			Absent
		}

		private SigResult VerifyAddonsSignature(string filename)
		{
			XmlDocument addon = new XmlDocument();
			try
			{
				addon.Load(filename);
			}
			catch
			{
				return SigResult.Absent;
			}
			return VerifyAddonsSignature(addon);
		}

		private SigResult VerifyAddonsSignature(XmlDocument addon)
		{
			XmlNode checksum = addon.DocumentElement.SelectSingleNode("CHECKSUM");
			if (checksum == null)
				return SigResult.Absent;
			// Fixed prefix and postfix byte strings mixed into the two hash rounds below.
			byte[] prefix = Encoding.ASCII.GetBytes("<ADDONS_SIGNATURE_PREFIX_KEY>");
			byte[] postfix = Encoding.ASCII.GetBytes("<ADDONS_SIGNATURE_POSTFIX_KEY>");
			string decimals = "C-APDU TAG SAMEAS LOCATION VALUE MASK"; // Strip out the values from these to include their decimal values in the checksum
			string checks = String.Empty;
			// The hex digits of the Version attribute start the checked string.
			XmlNode version = addon.DocumentElement.Attributes.GetNamedItem("Version");
			if (version != null)
				for (int i = 0; i < version.InnerText.Length; i++)
					if (TclInterpreter.IsXDigit(version.InnerText[i]))
						checks += version.InnerText[i];
			// Attributes are gathered from elements three levels below the root, in document
			// order. VALUE contributes only its hex digits; any attribute whose name is a
			// substring of the decimals list contributes its raw text.
			for (XmlNode addonElement = addon.DocumentElement.FirstChild; addonElement != null; addonElement = addonElement.NextSibling)
				for (XmlNode fileElement = addonElement.FirstChild; fileElement != null; fileElement = fileElement.NextSibling)
					for (XmlNode sequenceElement = fileElement.FirstChild; sequenceElement != null; sequenceElement = sequenceElement.NextSibling)
						if (sequenceElement.Attributes != null)
							foreach (XmlAttribute att in sequenceElement.Attributes)
							{
								if (att.Name == "VALUE")
									for (int i = 0; i < att.InnerText.Length; i++)
									{
										if (TclInterpreter.IsXDigit(att.InnerText[i]))
											checks += att.InnerText[i];
									}
								else if (decimals.Contains(att.Name))
									checks += att.InnerText;
							}
			// The first hash covers the prefix plus the checked hex string decoded to bytes (half
			// its length in characters). The second hash covers the postfix plus the first hash.
			// The result must equal the CHECKSUM text decoded from hex.
			byte[] sigIn = new byte[prefix.Length + (checks.Length >> 1)];
			prefix.CopyTo(sigIn, 0);
			TclInterpreter.Hex2Binary(checks, 0, "00").CopyTo(sigIn, prefix.Length);
			byte[] result;
			FormMain.crypt.SHA1Hash(sigIn, out result);
			sigIn = new byte[postfix.Length + result.Length];
			postfix.CopyTo(sigIn, 0);
			result.CopyTo(sigIn, postfix.Length);
			FormMain.crypt.SHA1Hash(sigIn, out result);
			if (!Utilities.ByteArraySameAs(TclInterpreter.Hex2Binary(checksum.InnerText, 0, "00"), result))
				return SigResult.Bad;
			return SigResult.OK;
		}
	}
}
