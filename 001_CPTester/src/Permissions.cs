/*
 * Keeps a process-wide table of licensed functions and turns it into, and back from, compact
 * hashed codes tied to a serial number and a dongle ID. Function definitions come from
 * Options.xml, whose RSA XML signature LoadOptionsFile can check before loading. DictionaryLoad
 * fills KeyLookup (display name to lowercase internal key) and AuthInfoDict (internal key to an
 * AuthorisationInfo field map). AuthCodeGenerate and ProductCodeGenerate walk AuthInfoDict and
 * pack each enabled entry that has an ID into bytes, followed by 4 hash bytes; AuthDictionaryLoad
 * and AuthDictionaryLoadProduct decode such bytes and rebuild the table. Authorised answers from
 * the table once fNew is set, and from the legacy authorisations bit mask before that.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Linq;

public class Permissions
{
    // One '0'/'1' per value in a grade's permission string, in the order FormPermissions writes it.
    public enum Perms
    {
        ALLOW_EXPORT_BATCH_CERTIFICATE,
        ALLOW_EXPORT_CARD_TEST_DATA,
        ALLOW_EXPORT_DETAILED_RESULTS_TREE,
        ALLOW_EXPORT_ENROLLED_USERS,
        ALLOW_EXPORT_PROFILE,
        ALLOW_EXPORT_CARD_TEST_CERTIFICATE,
        ALLOW_EXPORT_TEST_REPORT,
        ALLOW_EXPORT_USAGE_LOGS,
        ALLOW_IMPORT_TEST_RESULTS,
        ALLOW_IMPORT_CPT_EXPORT_FILE,
        ALLOW_IMPORT_CPT_XML_FORMAT,
        ALLOW_IMPORT_ENGINEERS_LOG,
        ALLOW_IMPORT_PROFILE,
        ALLOW_EXPORT_ENTIRE_SYSTEM,
        ALLOW_IMPORT_ENTIRE_SYSTEM,
        ALLOW_EDIT_PROGRAM_SETTINGS,
        ALLOW_EDIT_READER_SETTINGS,
        ALLOW_BATCH_LOAD_BATCH,
        ALLOW_DELETE_BATCH,
        ALLOW_BATCH_NEW_BATCH,
        ALLOW_PROFILE_LOAD,
        ALLOW_VIEW_CURRENT_PROFILE,
        ALLOW_EDIT_CURRENT_PROFILE,
        ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE,
        ALLOW_PROFILE_MANAGEMENT_BACKUP_PROFILES,
        ALLOW_PROFILE_MANAGEMENT_RESTORE_BACKUP,
        ALLOW_PROFILE_MANAGEMENT_CREATE_NEW_PROFILE,
        ALLOW_MANAGEMENT_CONSOLE,
        ALLOW_USERS_USER_CONTROL,
        ALLOW_PERMISSIONS,
        ALLOW_TCL_UTILITY,
        ALLOW_PUBLIC_KEYS_IMPORT_PUBLIC_KEYS,
        ALLOW_PUBLIC_KEYS_SAVE_PUBLIC_KEYS,
        ALLOW_CARD_DATABASE_DIALOG,
        ALLOW_CARD_RECALL,
        ALLOW_CARD_DELETE_DATA,
        ALLOW_CARD_ARRANGE_UPLOADS,
        ALLOW_VIEW_DETAILED_RESULTS_TREE,
        ALLOW_VIEW_ENGINEERING_LOG,
        ALLOW_VIEW_TEST_REPORT,
        ALLOW_ASSIGN_SHORTCUTS,
        ALLOW_CPV_FILES,
        ALLOW_USAGE_LOGS,
        ALLOW_NEVER_MASK_CARD_DATA,
        /// <summary>
        /// MAX_PERMISSIONS is not a permission: the values start at 0, so it equals the count of
        /// values above it, 44, and can size a per-permission string or array.
        /// </summary>
        MAX_PERMISSIONS
    }
    /// <summary>
    /// Legacy bit mask. AddSimpleAuthKey and AuthDictionaryLoad OR AuthorisationsLookup values into
    /// it, Authorised tests it while fNew is false, and Clear and the start of AuthDictionaryLoad
    /// reset it to 0.
    /// </summary>
    public static uint authorisations = 0;
    /// <summary>
    /// Set by AuthDictionaryLoad when a decoded record's ID matches no function node in
    /// Options.xml, whether or not the record was kept as an unknown_N entry.
    /// </summary>
    public static bool fUnknown = false;
    /// <summary>
    /// These three flags are cleared at the start of AuthDictionaryLoad. It raises them when it
    /// decodes the special IDs 0xFE, 0xFD and 0xFC, in that order.
    /// </summary>
    public static bool fDongleChange = false;
    public static bool fSerialChange = false;
    public static bool fCleanSlate = false;
    /// <summary>
    /// Raised by AuthDictionaryLoad when a record's ID is not in Options.xml and fStoreUnknown is
    /// off, or when a record's expiry date is more than three months past.
    /// </summary>
    public static bool fForceCodeRegenerate = false;
    /// <summary>
    /// When true, LoadOptionsFile verifies the signature of Options.xml first and lets a
    /// verification exception propagate; when false, it loads the file unchecked.
    /// </summary>
    public static bool fVerifyOptionsChecksum = true;
    /// <summary>
    /// Version byte written into generated codes. AuthCodeGenerate sets it to 2 when DongleChange
    /// or SerialChange is authorised and to 1 otherwise, and ProductCodeGenerate reuses whatever
    /// value the last AuthCodeGenerate left.
    /// </summary>
    private static byte u8EncryptionVersion = 1;
    /// <summary>
    /// Selects dictionary mode in Authorised, AuthorisedID and Authorised(int). The generators and
    /// loaders set it to true and nothing in the class sets it back, so once one of them has run,
    /// the legacy mask is no longer consulted by those methods.
    /// </summary>
    private static bool fNew = false;

    /// <summary>
    /// Holds the last code given to AuthDictionaryLoad(ref ...) whose final pass ended with fResult
    /// true.
    /// </summary>
    public static string CurrentAuthString = "";
 
	/// <summary>
	/// Maps a function's display name (the name attribute of its function node) to its lowercase
	/// InternalKey, the key under which AuthInfoDict stores it. Most lookups by display name go
	/// through this map and then into AuthInfoDict, so the two must be kept in step.
	/// </summary>
	public static Dictionary <string, string> KeyLookup = new Dictionary<string,string>();
	/// <summary>
	/// Holds every known function under its lowercase InternalKey. Entries made by
	/// AddSimpleAuthKey, AddAuthKey and AddExpiryDate use the lowercased name they were given, and
	/// unrecognised decoded records use unknown_N.
	/// </summary>
	public static Dictionary <string,AuthorisationInfo> AuthInfoDict = new Dictionary<string, AuthorisationInfo>();
    /// <summary>
    /// Maps lowercase ce_ keys to cpvAuths values. The values are ORed into authorisations and
    /// tested with &amp;, so each one serves as a bit mask; a name missing here can only be
    /// authorised in dictionary mode.
    /// </summary>
    public static Dictionary<string, uint> AuthorisationsLookup = new Dictionary<string, uint> () 
    {   {"ce_gccpvr", (uint)cpvAuths.Gccpvr},
		{"ce_contactless", (uint)cpvAuths.Contactless},
		{"ce_card_sim", (uint)cpvAuths.CardSim},
		{"ce_mc_cpv", (uint)cpvAuths.McCpv},
		{"ce_host_sim", (uint)cpvAuths.HostSim},
		{"ce_manager", (uint)cpvAuths.Manager},
		{"ce_no_contact", (uint)cpvAuths.NoContact},
		{"ce_card_login", (uint)cpvAuths.CardLogin},
		{"ce_count_tests", (uint)cpvAuths.CountTests},
		{"ce_talderix_lab_tests", (uint)cpvAuths.TalderixLabTests},
		{"ce_f_cpv", (uint)cpvAuths.FCpv},
		{"ce_vepar", (uint)cpvAuths.Vepar},
		{"ce_mobile", (uint)cpvAuths.Mobile},
		{"ce_pure", (uint)cpvAuths.Pure},
		{"ce_eftpos", (uint)cpvAuths.Eftpos},
		{"ce_nets", (uint)cpvAuths.Nets},
		{"ce_dpas", (uint)cpvAuths.Dpas},
        {"ce_fimeversion", (uint)cpvAuths.Fimeversion },
		{"ce_datacard", (uint)cpvAuths.Datacard},
		{"ce_cpt", (uint)cpvAuths.Cpt},
		{"ce_cat", (uint)cpvAuths.Cat},
        {"ce_lite", (uint)cpvAuths.Lite},
        {"ce_nodongle", (uint)cpvAuths.Nodongle },
        {"ce_authorised", (uint) cpvAuths.Authorised },
        {"ce_expired", (uint) cpvAuths.Expired },
        {"ce_qc", (uint) cpvAuths.Qc},
        {"ce_cancelled", (uint) cpvAuths.Cancelled}
    };

    /// <summary>
    /// One function's fields as a string map. It is filled from a function node, from decoded code
    /// bytes, or piecemeal through the setters.
    /// </summary>
    public class AuthorisationInfo //Collection of stuff that we need to know about a given functionality
    {
        /// <summary>
        /// Child element names the XmlNode constructor copies from a function node; any child that
        /// is absent is left out of AuthData.
        /// </summary>
        private List<string> Parameters = new List<string>() { "Group", "name", "ID", "InternalKey", "ExpiryDate", "Enabled", 
            "EnabledDescription", "EnabledChoices", "Requires", "RemoveCode", "RemoveCodeChoices", "Zap", "Visible", "InternalID"};
   
        /// <summary>
        /// Maps each field name to its text. Code throughout compares Enabled with "1"; ExpiryDate
        /// is dd-MM-yy when produced here, or "FFFF" for no expiry; ID is the decimal number
        /// written into codes.
        /// </summary>
        public Dictionary<string, string> AuthData = new Dictionary<string, string>();

        public AuthorisationInfo() //empty constructor
        {
        }
        /// <summary>
        /// Each value is copied as text. InternalKey is lowercased, and a leading + in ExpiryDate
        /// is read as a day offset from now.
        /// </summary>
        public AuthorisationInfo(XmlNode xdef) //load structure from options.xml
        {
            foreach (string sString in Parameters)
            {
                XmlNode val = xdef.SelectSingleNode(sString);
                if (val != null)
                {
                    //dates should be checked for embedded +xx to add current date + an offset from now in days
                    if (sString == "ExpiryDate")
                    {
                        // "+30" becomes the date 30 days after now, formatted dd-MM-yy. An offset
                        // that is not an integer makes Int32.Parse throw out of the constructor.
                        if (val.InnerText.Substring(0, 1) == "+") //shift lhs out
                        {
                            string newdate = val.InnerText.Remove(0,1);
                            TimeSpan days = new TimeSpan(Int32.Parse(newdate), 0, 0, 0);
                            DateTime now = DateTime.Now;
                            DateTime shifted = now + days;
                            string sShifted = shifted.ToString("dd-MM-yy");
                            AuthData.Add(sString, sShifted);
                        }
                        else
                        {
                            AuthData.Add(sString, val.InnerText);
                        }
                        // continue skips the generic Add below, which would otherwise add
                        // ExpiryDate a second time and throw.
                        continue;
                    }
                    
                    // Lowercased so it equals the AuthInfoDict key that Add derives from it.
                    if (sString == "InternalKey")
                    {
                        string sKey = val.InnerText.ToLower(); //Lowercase
                        AuthData.Add(sString, sKey);
                    }
                    else
                    {
                        AuthData.Add(sString, val.InnerText);
                    }
                }
            }
        }
 
        public void SetInfo(XmlNode xdef) //load structure from options.xml
        {
            foreach (string sString in Parameters)
            {
                XmlNode val = xdef.SelectSingleNode("ID");
                if (val != null)
                {
                    AuthData.Add(sString, val.InnerText);
                }
            }
        }

        /// <summary>
        /// Parses "InternalID,Enabled[,ExpiryDate]": "12,1" adds InternalID 12, Enabled 1 and
        /// ExpiryDate FFFF. At least two parts are required, and because Add is used, the entry
        /// must not already hold these keys.
        /// </summary>
        public void SetInfo(string sValues)
        {
            string [] sPart = sValues.Split(',');
            
            AuthData.Add("InternalID", sPart[0]);
            AuthData.Add("Enabled", sPart[1]);
            if (sPart.Length > 2)
            {
                AuthData.Add("ExpiryDate", sPart[2]);
            }
            else
            {
                AuthData.Add("ExpiryDate", "FFFF");
            }
        }

        /// <summary>
        /// Replaces or adds. Unlike the Add calls elsewhere, it never throws on an existing key.
        /// </summary>
        public void SetKeyInfo(string sKey, string sValue)
        {
            if (AuthData.ContainsKey(sKey))
            {
                AuthData.Remove(sKey);
                AuthData.Add(sKey, sValue);
            }
            else
            {
                AuthData.Add(sKey, sValue);
            }
        }

        public void SetGroup()
        {
        }

        /// <summary>
        /// Only the text before the first comma is kept, so "1,anything" stores Enabled "1"; an
        /// empty string stores an empty value.
        /// </summary>
        public void SetEnabled(string sValues)
        {
            string[] sPart = sValues.Split(',');
            if (AuthData.ContainsKey("Enabled"))
            {
                AuthData["Enabled"] = sPart[0];
            }
            else
            {
                AuthData.Add("Enabled", sPart[0]);
            }
        }

        /// <summary>
        /// Returns "" when the field is absent, and String2Int reads "" as 0.
        /// </summary>
        public string GetInfo(string sData)
        {
            string s="";

            if (AuthData.ContainsKey(sData))
            {
                AuthData.TryGetValue(sData,out s);
            }

            return s;
        }
    };

    /// <summary>
    /// Packs a date into 16 bits: day in bits 0-4, month in bits 5-8, and years since 1980 from bit
    /// 9, the layout the loaders unpack. The three numbers are the first three runs of digits, in
    /// day, month, year order, whatever separates them. A missing day or month becomes 1, and a
    /// missing year becomes 0.
    /// </summary>
    public static ushort FormDate(string sDate) //takes string with date in any format and returns u16 as appropriate
    {
        int date, month, year;
        ushort uResult;
        string sTemp = sDate;
        
 
        // Each section skips non-digits, then extends j over the digit run; Substring(i, j - i) is
        // that run, and it is empty if the string ran out.
        int i = 0;
        int j = 0;
        //first number is date
        for (i = 0; (i < sTemp.Length) && !Char.IsDigit(sTemp[i]); i++)
        {}
        j=i;
        for (; (j < sTemp.Length) && Char.IsDigit(sTemp[j]); j++)
        { }
        if (!Int32.TryParse(sTemp.Substring(i,j-i), out date))
        {
            date=1;
        }
        //second number is month
        i = j;
        for (; (i < sTemp.Length) && !Char.IsDigit(sTemp[i]); i++)
        {
        }
        j = i;
        for (; (j < sTemp.Length) && Char.IsDigit(sTemp[j]); j++)
        {
        }
        if (!Int32.TryParse(sTemp.Substring(i,j-i), out month))
        {
            month = 1;
        }
        //third number is year
        i = j;
        for (; (i < sTemp.Length) && !Char.IsDigit(sTemp[i]); i++)
        {
        }
        j = i;
        for (; (j < sTemp.Length) && Char.IsDigit(sTemp[j]); j++)
        {
        }
        if (!Int32.TryParse(sTemp.Substring(i,j-i), out year))
        { 
            year = 0;
        }
        i = j;

        // Two-digit years below 80 are read as 20xx and four-digit years as themselves, both as
        // offsets from 1980: 25 becomes 45, and 2025 also becomes 45.
        if (year < 80)
        {
            year += 20;
        }
        else
        {
            year -= 1980;
        }

        // Example with day 15, month 6, year 25: 15 | (6 << 5) = 207, plus 45 << 9 = 23040, gives
        // 23247 (0x5ACF). The generators then write 0xCF and 0x5A, low byte first.
        uResult = (ushort)((date) & 0x1F);
        uResult |= (ushort)(((month) & 0x0F) << 5);
        uResult |= (ushort)(year << 9);

        return uResult;
    }

    /// <summary>
    /// Enables a function by its ce_ name in both models at once. On first use it creates the
    /// AuthInfoDict entry and copies its ID from the matching function node. It sets Enabled from
    /// the first comma part of sValue, and for names in AuthorisationsLookup it stores the mask
    /// value as InternalKey and ORs it into authorisations. Returns sValue unchanged.
    /// </summary>
    public static string AddSimpleAuthKey(string sName, string sValue)
    {
        string sLowerName = sName.ToLower();
        AuthorisationInfo authinfo = null;

        if (AuthInfoDict.ContainsKey(sLowerName) == false)
        {
            authinfo = new AuthorisationInfo();
            AuthInfoDict.Add(sLowerName, authinfo);

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;

            // Read by relative path, without the signature check that LoadOptionsFile applies;
            // each new name rereads the file.
            xdoc.Load ("Options.xml");
            
            XmlNodeList bb;

            bb = xdoc.GetElementsByTagName("function");

            for (int aa = 0; aa < bb.Count; aa++)
            {
                // Function nodes lacking InternalKey or ID throw NullReferenceException here and
                // are skipped by the empty catch.
                try
                {
                    string s = bb[aa].SelectSingleNode("InternalKey").InnerText.ToLower();

                    if (s == sLowerName)
                    {
                        string sID = bb[aa].SelectSingleNode("ID").InnerText;
                        authinfo.SetKeyInfo("ID", sID);
                        break;
                    }
                }
                catch
                {
                }
            }
        }
        else
        {
            authinfo = AuthInfoDict[sLowerName];
        }

        // Runs even for an entry just created with no ID, so a name absent from Options.xml still
        // gets an Enabled value.
        authinfo.SetEnabled(sValue);

        if (AuthorisationsLookup.ContainsKey(sLowerName))
        {
            // Replaces any InternalKey with the decimal mask value, so a mask of 8 gives
            // InternalKey "8".
            authinfo.SetKeyInfo("InternalKey", AuthorisationsLookup[sLowerName].ToString());
            authorisations |= AuthorisationsLookup[sLowerName];
        }

        return sValue;
    }

    /// <summary>
    /// Only registers an empty entry under the lowercased name if none exists; it neither stores
    /// sValue nor touches authorisations.
    /// </summary>
    public static string AddAuthKey(string sName, string sValue)
    {
        string sLowerName = sName.ToLower();
 
		if (AuthInfoDict.ContainsKey (sLowerName) == false)
        {
            AuthorisationInfo authinfo = new AuthorisationInfo();
            AuthInfoDict.Add(sLowerName, authinfo);
        }

        return sValue;
    }

    /// <summary>
    /// Registers one function node: builds its fields from the node, records the display name and
    /// group, maps the name to the lowercased InternalKey in KeyLookup, and replaces any
    /// AuthInfoDict entry under that key. The node needs an InternalKey child. KeyLookup.Add throws
    /// if the display name is already mapped, so a name can be added only once unless something
    /// removes it first.
    /// </summary>
    public static void Add(string sKey, XmlNode xdef,string sGroup)
    {
        AuthorisationInfo authinfo = new AuthorisationInfo(xdef);
        authinfo.SetKeyInfo("name", sKey);

        authinfo.SetKeyInfo("Group",sGroup);
        string sInternalKey = authinfo.AuthData["InternalKey"];
        KeyLookup.Add(sKey,sInternalKey);

        if (AuthInfoDict.ContainsKey(sInternalKey))
        {
            AuthInfoDict.Remove(sInternalKey);
        }
        AuthInfoDict.Add(sInternalKey, authinfo);
    }

    /// <summary>
    /// Changes one field of the function with display name sName and cascades. Zap rules disable
    /// other functions; turning a function off disables everything whose Requires lists it; turning
    /// one on enables its Requires list recursively. Nothing happens if sName is unknown, if sKey
    /// is not already a field (the indexer read throws and the outer catch absorbs it), or if the
    /// value is unchanged. Returns sValue in every case.
    /// </summary>
    public static string ModifyAuthKey(string sName, string sKey, string sValue) 
    {
        if (KeyLookup.ContainsKey(sName) && AuthInfoDict.ContainsKey(KeyLookup[sName]))
        {
            AuthorisationInfo authinfo = AuthInfoDict[KeyLookup[sName]];

            try
            {
                string sCheckKEy = authinfo.AuthData[sKey];
                // The unchanged-value check also ends the Requires recursion: a function already
                // at "1" returns at once, so even circular Requires lists stop.
                if (sCheckKEy != sValue)
                {
                    authinfo.AuthData[sKey] = sValue;

                    try
                    {
                        if (authinfo.AuthData.ContainsKey("Zap"))
                        {
                            string sZap = authinfo.AuthData["Zap"];
                            // Zap is a |-separated list, such as "-All-|!B|C". -All- switches off
                            // every other enabled function except B; a bare name such as C gets
                            // the same key set to "0"; and !B only exempts B from -All-.
                            string[] sPieces = sZap.Split('|');
                            bool PlusAll = false;
                            List<string> XceptList = new List<string>();

                            // An empty piece, such as one left by a trailing |, throws at the [0]
                            // index, and the inner catch then skips the rest, including the
                            // Requires cascade.
                            for (int i = 0; i < sPieces.Length; i++)
                            {
                                if (sPieces[i] == "-All-")
                                {
                                    PlusAll = true;
                                }
                                else if (sPieces[i][0] == '!')
                                {
                                    //remove the ! and keep the functionality as an exception
                                    XceptList.Add(sPieces[i].Remove(0, 1));
                                }
                                else if (KeyLookup.ContainsKey(sPieces[i]) && AuthInfoDict.ContainsKey(KeyLookup[sPieces[i]]))
                                {
                                    AuthorisationInfo XceptInfo = AuthInfoDict[KeyLookup[sPieces[i]]];
                                    XceptInfo.AuthData[sKey] = "0";
                                }
                            }

                            // The -All- pass runs after the whole list is read, so every !
                            // exception is known. It compares display names, skips sName itself
                            // and touches only Enabled, whatever sKey is. An entry without a name
                            // or Enabled field throws and ends the cascade.
                            if (PlusAll)
                            {
                                foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
                                {
                                    AuthorisationInfo inf = pair.Value;
                                    bool fAlreadyHandled = false;
                                    if (inf.AuthData["name"] != sName)
                                    {
                                        for (int i = 0; i < XceptList.Count; i++)
                                        {
                                            if (inf.AuthData["name"] == XceptList[i])
                                            {
                                                fAlreadyHandled = true;
                                                break;
                                            }
                                        }
                                        if (fAlreadyHandled == false)
                                        {                                          
                                            if (inf.AuthData["Enabled"] == "1")
                                            {
                                                inf.AuthData["Enabled"] = "0";
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //switch authorisation on or off

                        if (sValue == "0") //turning functionality off - also turn off related features
                        {
                            // Disabling goes one level deep: dependants of sName are set to "0"
                            // directly, without recursing into their own dependants. This happens
                            // whichever key was changed.
                            foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
                            {
                                AuthorisationInfo inf = pair.Value;
                                if (inf.AuthData.ContainsKey("Requires"))
                                {
                                    string sDependancy = inf.AuthData["Requires"];
                                    string[] sPieces = sDependancy.Split('|');
                                    foreach (string piece in sPieces)
                                    {
                                        if (piece == sName)
                                        {
                                            inf.AuthData["Enabled"] = "0";
                                        }
                                    }
                                }
                            }
                        }
                        else if (sValue == "1") //turning functionality on - also turn on related features
                        {
                            if (authinfo.AuthData.ContainsKey("Requires"))
                            {
                                string sDependancy = authinfo.AuthData["Requires"];
                                string[] sPieces = sDependancy.Split('|');
                                // Each required name goes back through ModifyAuthKey, so unknown
                                // names are ignored, and a newly enabled requirement runs its own
                                // Zap and Requires handling.
                                for (int i = 0; i < sPieces.Length; i++)
                                {
                                    //only a known feature gets enabled
                                    ModifyAuthKey(sPieces[i], "Enabled", "1");
                                }
                            }
                        }
                    }
                    catch (Exception) //avoid exception if struct doesn't have an entry for "requires"
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        return sValue;
    }

    /// <summary>
    /// Collects into ZapList the display names that sItem's Zap list would switch off, following
    /// named pieces recursively; -All- adds the name of every entry. Pieces starting with ! are not
    /// display names and are passed over. sItem must be a known display name with an AuthInfoDict
    /// entry, or the first lookup throws.
    /// </summary>
    public static void Zap(string sItem, List <string> ZapList)
    {
        AuthorisationInfo authinfo = AuthInfoDict[KeyLookup[sItem]];
        if (authinfo.AuthData.ContainsKey("Zap"))
        {
            string sZap = authinfo.AuthData["Zap"];
            string[] sPieces = sZap.Split('|');

            for (int i = 0; i < sPieces.Length; i++)
            {
                if (sPieces[i] == "-All-")
                {
                    foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
                    {
                        AuthorisationInfo inf = pair.Value;
                        ZapList.Add(inf.AuthData["name"]);
                    }
                }
                else if (KeyLookup.ContainsKey(sPieces[i]))
                {
                    ZapList.Add(sPieces[i]);
                    Zap(sPieces[i], ZapList);
                }
            }
        }
    }

    /// <summary>
    /// Appends to RequiresList, depth first, everything the given field map needs, but only when
    /// that map is enabled. Each piece is added even if unknown, and known pieces are expanded
    /// through their own entries, which are expanded further only when they are enabled too.
    /// </summary>
    public static void Requires(List<string> RequiresList, Dictionary <string,string> Data)
    {
        if (Data.ContainsKey("Requires")&&Data["Enabled"]=="1")
        {
            string sDependancy = Data["Requires"];
            string[] sPieces = sDependancy.Split('|');
            for (int i = 0; i < sPieces.Length; i++)
            {
                RequiresList.Add(sPieces[i]);
                if (KeyLookup.ContainsKey(sPieces[i]))
                {
                    AuthorisationInfo XceptInfo = AuthInfoDict[KeyLookup[sPieces[i]]];
                    Requires(RequiresList, XceptInfo.AuthData);
                }
            }
        }
    }

    /// <summary>
    /// sName is a |-separated list of field names. For each entry that has at least one of them and
    /// an InternalKey some display name maps to, the result maps that display name to the field
    /// values joined with |, with NA for fields the entry lacks. Example: "Enabled|ExpiryDate" on
    /// an entry holding only Enabled 1 gives "1|NA". Entries with no display name in KeyLookup are
    /// left out.
    /// </summary>
    public static Dictionary<string, string> GetValues(string sName)
    {
        Dictionary<string, string> NodeList = new Dictionary<string, string>();

        foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
        {
            AuthorisationInfo info = pair.Value;

            bool found= false;
            string[] Keys = sName.Split('|');

            for (int i = 0; i < Keys.Length; i++)
            {
                if (info.AuthData.ContainsKey(Keys[i]))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // A reverse lookup through KeyLookup is needed because AuthInfoDict is keyed by
                // internal key, while the result is keyed by display name.
                foreach (KeyValuePair<string, string> key in KeyLookup)
                {
                    if (info.AuthData.ContainsKey("InternalKey") && info.AuthData["InternalKey"] == key.Value)
                    {
                        //we want concatenate the fields
                        string sTotal = "";
                        for (int i = 0; i < Keys.Length; i++)
                        {
                            if (info.AuthData.ContainsKey(Keys[i]))
                            {
                                sTotal += info.AuthData[Keys[i]];
                                if (i < Keys.Length - 1)
                                {
                                    sTotal += "|";
                                }
                            }
                            else
                            {
                                sTotal += "NA";
                                if (i < Keys.Length - 1)
                                {
                                    sTotal += "|";
                                }
                            }
                        }
                        NodeList.Add(key.Key, sTotal);
                        break;
                    }
                }
            }
        }
        return NodeList;
    }

    /// <summary>
    /// Splits the entry's &lt;sKey&gt;Choices field on commas: EnabledChoices "0,1" gives
    /// ["0","1"]. Only Enabled, RemoveCode and Collection are looked up; any other key, or an empty
    /// choices string, gives an empty list. sName must be in KeyLookup and the entry must have the
    /// Choices field, or the lookups throw.
    /// </summary>
    public static List<string> GetAllowedValues(string sName, string sKey, bool fReplace)
    {
        List<string> NodeList = new List<string>();

        if (sKey == "Enabled" || sKey == "RemoveCode" || sKey == "Collection")
        {
            if (AuthInfoDict.ContainsKey(KeyLookup[sName]))
            {
                AuthorisationInfo authinfo = AuthInfoDict[KeyLookup[sName]];
                string sChoices = authinfo.AuthData[sKey + "Choices"];
                if (sChoices != "")
                {
                    string[] sPieces = sChoices.Split(',');
                    for (int i = 0; i < sPieces.Length; i++)
                    {
                        NodeList.Add(sPieces[i]);
                    }
                }
            }
        }
        return NodeList;
    }

    /// <summary>
    /// Decides which fields GetNodeList shows in normal mode. Hidden are names ending in Choices or
    /// Description and names starting with Internal, each only when longer than the bare word:
    /// EnabledChoices and InternalKey are hidden, but a field called just Choices shows. Also
    /// hidden are Zap, Requires, Visible, Group, and ExpiryDate in the Products group.
    /// </summary>
    public static bool CheckHiddenParameters(string sKey, string sGroup)
    {
        bool fVisible=true;

        if (sKey.Length > 7)
        {
            string sSubKey = sKey.Substring(sKey.Length - 7);
            if (sSubKey == "Choices" && sSubKey.Length != sKey.Length) fVisible = false;
        }
        if (fVisible && sKey.Length > 11)
        {
            string sSubKey = sKey.Substring(sKey.Length - 11);
            if (sSubKey == "Description" && sSubKey.Length != sKey.Length) fVisible = false;
        }
        if (fVisible && sKey.Length > 8)
        {
            string sSubKey = sKey.Substring(0, 8);
            if (sSubKey == "Internal" && sSubKey.Length != sKey.Length) fVisible = false;
        }

        if (fVisible)
        {
            if (sKey == "Zap") fVisible = false;
            if (sKey == "Requires") fVisible = false;
            if (sKey == "Visible") fVisible = false;
            if (sKey == "ExpiryDate" && sGroup=="Products") fVisible = false;
            if (sKey == "Group") fVisible = false;
        }

        return fVisible;
    }

    /// <summary>
    /// Returns the fields of the function with display name sName; an unknown name gives an empty
    /// dictionary. Normal mode returns a filtered copy and gives an empty result for entries
    /// without a Group. Debug mode returns the entry's own AuthData, so changes the caller makes to
    /// it change the entry.
    /// </summary>
    public static Dictionary<string, string> GetNodeList(string sName, bool fDebug)
    {
        Dictionary<string, string> NodeList = new Dictionary<string, string>();

        if (KeyLookup.ContainsKey(sName) && AuthInfoDict.ContainsKey(KeyLookup[sName]))
        {
            //we look up the node and return the keys and values that we want to see
            AuthorisationInfo authinfo = AuthInfoDict[KeyLookup[sName]];

            if (fDebug == false)
            {
                if (authinfo.AuthData.ContainsKey("Group"))
                {
                    string sGroup = authinfo.AuthData["Group"];
                    foreach (var pair in authinfo.AuthData)
                    {

                        if (CheckHiddenParameters(pair.Key, sGroup) == true)
                        {
                            NodeList.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            else
            {
                NodeList = authinfo.AuthData;
            }
        }
        return NodeList;
    }

    /// <summary>
    /// Accepts either a numeric function ID, checked by AuthorisedID against the ID field, or a
    /// short name. A short name is prefixed with ce_, lowercased and matched as a substring of
    /// AuthInfoDict keys: "Cat" becomes ce_cat, and if no key contains it, or more than one does,
    /// the answer is 0. An ID of 0 or an unparsable string takes the name path.
    /// </summary>
    public static int AuthorisedChecksum (string sFunction)
    {
        int iAuthorised = 0;
        
        int iID = String2Int(sFunction, false);

        if (iID != 0)
        {
            iAuthorised = AuthorisedID(iID);
        }
        else
        {
            sFunction = "ce_" + sFunction;
            string sFunctionLower = sFunction.ToLower();
            List<string> keyList = AuthInfoDict.Keys.Where(x => x.Contains(sFunctionLower)).ToList();
            if (keyList.Count == 1)
            {
                iAuthorised = Authorised(keyList[0]);
            }
        }

        return iAuthorised;
    }

    /// <summary>
    /// Returns 1 if the function is on, else 0. In dictionary mode, a numeric argument is first
    /// translated to the InternalKey of the entry whose ID matches. The entry then counts only if
    /// CheckExpiry places its expiry after now and Enabled is "1". In legacy mode, the lowercased
    /// name is looked up in AuthorisationsLookup and tested against authorisations.
    /// </summary>
    public static int Authorised(string sFunction)
    {
        int iAuthorised = 0;

        string sLowerFunction = sFunction.ToLower();

        if (fNew)
        {
            try
            {
                int iID = String2Int(sFunction, false);
                if (iID != 0)
                {
                    // If the entry matched by ID lacks InternalKey, this throws and the catch
                    // absorbs it, leaving the lowercased argument as the key.
                    var match = AuthInfoDict.Where(x => x.Value.AuthData.Any(y => y.Key == "ID" && y.Value == iID.ToString())).Select(z => z.Value).FirstOrDefault();
                    if (match != null)
                    {
                        sLowerFunction = match.AuthData["InternalKey"];
                    }
                }
            }
            catch
            {
            }
            

            try
            {
                DateTime date = DateTime.Now;
                DateTime expiry = new DateTime();
                bool fWarning = false;
                // CheckExpiry sets expiry to the stored date, or to now plus ten years when the
                // date is FFFF or missing. It leaves expiry at DateTime.MinValue when the key is
                // unknown, so unknown keys compare as expired and return 0.
                CheckExpiry(sLowerFunction, ref expiry, fWarning);
                        
                if (DateTime.Compare(date, expiry) < 0)
                {
                    // A known key without an Enabled field throws and is caught, giving 0.
                    string sEnabled = AuthInfoDict[sLowerFunction].AuthData["Enabled"];
                    if (sEnabled == "1")
                    {
                        iAuthorised = 1;
                    }
                }
            }
            catch
            {
            }
        }
        else
        {
            //via dictionary
            uint uFunction = 0;
            try
            {
                // An unknown name throws KeyNotFoundException; uFunction stays 0 and the test
                // below fails.
                uFunction = AuthorisationsLookup[sLowerFunction];
            }
            catch
            {
            } //if function is not defined, return false.

            if ((authorisations & uFunction) != 0)
            {
                iAuthorised = 1;
            }
        }

        return iAuthorised;
    }

    /// <summary>
    /// Turns every function off except the masterexpiry, ce_expired and ce_warning entries, adding
    /// Enabled "0" to entries that lacked it, and empties the legacy mask. Always returns 0.
    /// </summary>
    public static int Clear()
    {
        int iAuthorised = 0;

        foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
        {
            AuthorisationInfo inf = pair.Value;
            if (pair.Key != "masterexpiry" && pair.Key != "ce_expired" && pair.Key != "ce_warning")
            {
                inf.AuthData["Enabled"] = "0";
            }
        }

        authorisations = 0;

        return iAuthorised;
    }

    public static void SetOldAuthValue(uint u32authorisations)
    {
    }

    /// <summary>
    /// Creates the entry under the lowercased key if needed and replaces its ExpiryDate text as
    /// given. The text is not checked here, but CheckExpiry splits it on - and expects day, month
    /// and two-digit year.
    /// </summary>
    public static void AddExpiryDate(string sKey, string sDate)
    {
        String sLower = sKey.ToLower();
        AuthorisationInfo authinfo=null;

        if (AuthInfoDict.ContainsKey(sLower)==false)
        {
            authinfo = new AuthorisationInfo();
            AuthInfoDict.Add(sLower,authinfo);
        }
        else
        {
            authinfo = AuthInfoDict[sLower];
        }

        authinfo.SetKeyInfo("ExpiryDate", sDate);
    }

    /// <summary>
    /// Checks the RSA signature of Options.xml, looking in the working directory first and the
    /// executable's directory second, with the public key taken from the file's pkey line. It
    /// either returns true or throws: a failed check and any error during loading or verification
    /// both surface as an ApplicationException whose message ends in "Options XML Checksum error".
    /// </summary>
    public static bool VerifyOptionsFile()
    {
        bool fResult = false;
        try
        {
            string sOptionsName;
            string sFolder = Directory.GetCurrentDirectory();
            string sExecutableFolder = AppDomain.CurrentDomain.BaseDirectory; ;
            sOptionsName = sFolder + @"\Options.xml";

            if (!File.Exists(sOptionsName)) //location fallback
            {
                sOptionsName = sExecutableFolder + @"\Options.xml";
            }

            // Create a new RSA key and load the public key into it. 
            RSACryptoServiceProvider Key = new RSACryptoServiceProvider();

            Key.FromXmlString(Loadpublic(sOptionsName));

            // Create a new XML document.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            // Format the document to ignore white spaces.
            xmlDoc.PreserveWhitespace = true;

            // Load the passed XML file using it's name.
            xmlDoc.Load(sOptionsName);

            // Verify the signature of the signed XML.
            fResult = VerifyXml(xmlDoc, Key);

            // This throw happens inside the try, so the catch below wraps the message a second
            // time, giving "(Options XML Checksum error) Options XML Checksum error".
            if (fResult == false)
            {
                ApplicationException ex = new ApplicationException("Options XML Checksum error");
                throw ex;
            }
        }
        catch (Exception e)
        {
            string sMessage = "(" + e.Message + ") Options XML Checksum error";
            ApplicationException ex = new ApplicationException(sMessage);
            throw ex;
        }
        return fResult;
    }

    /// <summary>
    /// Creates a fresh 2048-bit RSA pair and writes the public XML, then the full private XML, to
    /// the console, in the single-string forms that Loadpublic and LoadPrivateKey hand to
    /// FromXmlString.
    /// </summary>
    public static void KeyGenerate()
    {
        int KeySize = 2048;
        RSACryptoServiceProvider Key = new RSACryptoServiceProvider(KeySize);

        string sPublicKey = Key.ToXmlString(false);
        string sPrivateKey = Key.ToXmlString(true);

        System.Console.WriteLine(sPublicKey);
        System.Console.WriteLine(sPrivateKey);
    }


    /// <summary>
    /// Scans the file as text, keeps the last line containing pkey, and strips one &lt;pkey&gt; and
    /// one &lt;/pkey&gt; tag from it. The result goes to FromXmlString, so the whole key must sit
    /// on that one line. Returns "" when no line matches.
    /// </summary>
    public static string Loadpublic(string sFilename)
    {//access the value of the public key given in the Options.xml file

        string sPublic = "";
        string sLine;
        StreamReader OptionsFile = new StreamReader(sFilename);
        while ((sLine = OptionsFile.ReadLine()) != null)
        {
            if (sLine.Contains("pkey"))
            {
                sPublic = sLine;
            }
        }
        if (sPublic != "")
        {//remove tags from the key
            int eol = sPublic.IndexOf("<pkey>");
            sPublic = eol < 0 ? sPublic : sPublic.Remove(eol, "<pkey>".Length);
            eol = sPublic.IndexOf("</pkey>");
            sPublic = eol < 0 ? sPublic : sPublic.Remove(eol, "</pkey>".Length);
        }
        OptionsFile.Close();


        return sPublic;
    }

    /// <summary>
    /// Returns only the first line of PrivateKey.txt, from sPath or from the working directory when
    /// sPath is null, so the private key XML must be on a single line.
    /// </summary>
    public static string LoadPrivateKey(string sPath=null)
    {
        string sPrivate;
        string sFolder = Directory.GetCurrentDirectory();

        string sKeyFile;

        if (sPath != null)
        {
            sKeyFile = sPath + @"\PrivateKey.txt";
        }
        else
        {
            sKeyFile = sFolder + @"\PrivateKey.txt";
        }

        StreamReader Input = new StreamReader(sKeyFile);

        sPrivate = Input.ReadLine();
        Input.Close();

        return sPrivate;
    }
    
    /// <summary>
    /// Re-signs Options.xml from sPath, or from the working directory with the executable's
    /// directory as fallback. Existing signatures are removed first so the new enveloped signature
    /// is the only one, as VerifyXml requires. Errors are written to the console and reported as
    /// false.
    /// </summary>
    public static bool SignOptionsFile(string sPath = null) 
    {//command line for signing an Options.xml file
        // create the checksum on the Options.xml file

        bool fResult = false;
        
        try
        {
            string sOptionsName;

            string sFolder = Directory.GetCurrentDirectory();
            string sExecutableFolder = AppDomain.CurrentDomain.BaseDirectory; ;

            // Create a new RSA signing key from the private key file. 
            RSACryptoServiceProvider Key = new RSACryptoServiceProvider();
            
            Key.FromXmlString(LoadPrivateKey(sPath));

            // Create a new XML document.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            // Format the document to ignore white spaces.
            xmlDoc.PreserveWhitespace = true;

            if (sPath != null)
            {
                sOptionsName = sPath + @"\Options.xml"; ;
            }
            else
            {
                sOptionsName = sFolder + @"\Options.xml";

                if (!File.Exists(sOptionsName)) //Enables alternative for Unit Testing Environment
                {
                    sOptionsName = sExecutableFolder + @"\Options.xml";
                }
            }

            // Load the passed XML file using it's name.
            xmlDoc.Load(sOptionsName);

            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("ns", "http://www.w3.org/2000/09/xmldsig#");

            // Matches only Signature elements in the XML-DSig namespace that are children of an
            // element named Authorisatons; a signature anywhere else stays, and VerifyXml would
            // then find two.
            XmlNodeList nodeList = xmlDoc.SelectNodes("//Authorisatons/ns:Signature", ns);
            
            foreach (XmlNode node in nodeList)
            {
                node.ParentNode.RemoveChild(node);
            }

            // The file is saved once without its old signature and again after signing, so a
            // failure in between leaves it unsigned on disk.
            xmlDoc.Save(sOptionsName);

            SignXml(xmlDoc, Key);

            xmlDoc.Save(sOptionsName);
            fResult = true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        return fResult;
    }

    /// <summary>
    /// Requires exactly one element named Signature anywhere in the document, throwing
    /// CryptographicException for none or several, then checks it with the given RSA key. False
    /// means the signed content or signature does not match the key.
    /// </summary>
    public static bool VerifyXml(XmlDocument Doc, RSA Key)
    {
        // Check arguments.
        if (Doc == null)
            throw new ArgumentException("Doc");
        if (Key == null)
            throw new ArgumentException("Key");

        // Create a new SignedXml object and pass it
        // the XML document class.
        SignedXml signedXml = new SignedXml(Doc);

        // Find the "Signature" node and create a new
        // XmlNodeList object.
        XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");
        if (nodeList.Count <= 0)
        {
            throw new CryptographicException("Verification failed: No Signature was found in the document.");
        }

        // Only one signature for the entire XML document is supported.
        // Throw an exception if more than one signature was found.
        if (nodeList.Count >= 2)
        {
            throw new CryptographicException("Verification failed: More that one signature was found for the document.");
        }

        // Load the first <signature> node.
        signedXml.LoadXml((XmlElement)nodeList[0]);

        // Check the signature and return the result.
        return signedXml.CheckSignature(Key);
    }

    /// <summary>
    /// Loads Options.xml into xdoc, preferring the working directory over the executable's
    /// directory. With fVerifyOptionsChecksum on, a bad or missing signature throws from
    /// VerifyOptionsFile and xdoc stays unloaded; DictionaryLoad and RefreshOptions let that
    /// exception through.
    /// </summary>
    public static void LoadOptionsFile(XmlDocument xdoc)
    {
        bool fChecked = true;
        string sFolder = Directory.GetCurrentDirectory();
        string sExecutableFolder = AppDomain.CurrentDomain.BaseDirectory;

        if (fVerifyOptionsChecksum) 	
        {
            fChecked = VerifyOptionsFile();
        }

        if (fChecked)
        {
            xdoc.XmlResolver = null;
            if (File.Exists(sFolder + @"\Options.xml")) //Enables alternative for Unit Testing Environment
            {
                xdoc.Load(sFolder + @"\Options.xml");
            }
            else
            {
                xdoc.Load(sExecutableFolder + @"\Options.xml");
            }
        }
    }

    /// <summary>
    /// Signs the whole document (reference Uri "") with an enveloped-signature transform, so the
    /// Signature element appended to the root is excluded from its own digest. The key must hold
    /// the private part.
    /// </summary>
    public static void SignXml(XmlDocument xmlDoc, RSA Key)
    {
        // Check arguments.
        if (xmlDoc == null)
            throw new ArgumentException("xmlDoc");
        if (Key == null)
            throw new ArgumentException("Key");

        // Create a SignedXml object.
        SignedXml signedXml = new SignedXml(xmlDoc);

        // Add the key to the SignedXml document. 
        signedXml.SigningKey = Key;

        // Create a reference to be signed.
        Reference reference = new Reference();
        reference.Uri = "";

        // Add an enveloped transformation to the reference.
        XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
        reference.AddTransform(env);

        // Add the reference to the SignedXml object.
        signedXml.AddReference(reference);

        // Compute the signature.
        signedXml.ComputeSignature();

        // Get the XML representation of the signature and save
        // it to an XmlElement object.
        XmlElement xmlDigitalSignature = signedXml.GetXml();

        // Append the element to the XML document.
        xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
    }

    
    /// <summary>
    /// Converts the legacy mask into dictionary entries. Each AuthorisationsLookup name whose bit
    /// is set in authorisations is enabled through AddSimpleAuthKey and given the ID of the
    /// function node whose InternalKey matches. Options.xml must load and, when checking is on,
    /// carry a valid signature.
    /// </summary>
    public static void GenerateFromOldAuthValue()//For transitioning between authorisation values
    {
        XmlDocument xdoc = new XmlDocument();

        LoadOptionsFile(xdoc);

        XmlNodeList bb;
        bb = xdoc.GetElementsByTagName("function");

        foreach (KeyValuePair<string, uint> pair in AuthorisationsLookup)
        {
            if ((authorisations & pair.Value) != 0)
            {
                AddSimpleAuthKey(pair.Key, "1");
                // AddSimpleAuthKey leaves an entry under the lowercased name, so this index finds
                // it.
                AuthorisationInfo authinfo = AuthInfoDict[pair.Key.ToLower()];
 
                for (int aa = 0; aa < bb.Count; aa++)
                {
                    try
                    {
                        string s = bb[aa].SelectSingleNode("InternalKey").InnerText.ToLower();

                        // Unlike the search inside AddSimpleAuthKey, this loop does not stop at
                        // the first match, so the last matching node's ID wins.
                        if (s == pair.Key)
                        {
                            string sID = bb[aa].SelectSingleNode("ID").InnerText;
                            authinfo.SetKeyInfo("ID", sID);
                        }
                    }
                    catch
                    {
                    }
                }

            }
        }
    }

    /// <summary>
    /// Finds the first entry, in enumeration order, whose ID field parses to iID, and returns 1
    /// only if that entry's Enabled is "1"; expiry is not checked. An entry with no or an
    /// unparsable ID parses as 0, so iID 0 matches such an entry. Legacy mode treats iID as a bit
    /// mask over authorisations.
    /// </summary>
    public static int AuthorisedID (int iID)
    {
        int iAuthorised = 0;

        if (fNew)
        {
            foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
            {
                AuthorisationInfo inf = pair.Value;
                string sID = inf.GetInfo("ID");
                int iCheckID = String2Int(sID,false);

                if (iID == iCheckID)
                {
                    string sEnabled = inf.GetInfo("Enabled");
                    if (sEnabled != "1")
                    {
                        break;
                    }
                    iAuthorised = 1;
                    break;
                }
            }
        }
        else
        {
            if ((authorisations & iID) != 0)
            {
                iAuthorised = 1;
            }
        }

        return iAuthorised;
    }

    /// <summary>
    /// Works as AuthorisedID does but matches the InternalID field rather than ID, the number
    /// written into codes.
    /// </summary>
    public static int Authorised(int iID)
    {
        int iAuthorised = 0;

        if (fNew)
        {
            foreach (KeyValuePair<string, AuthorisationInfo> pair in AuthInfoDict)
            {
                AuthorisationInfo inf = pair.Value;
                string sID = inf.GetInfo("InternalID");
                int iCheckID = String2Int(sID, false);

                if (iID == iCheckID)
                {
                    string sEnabled = inf.GetInfo("Enabled");
                    if (sEnabled != "1")
                    {
                        break;
                    }
                    iAuthorised = 1;
                    break;
                }
            }
        }
        else
        {
            if ((authorisations & iID) != 0)
            {
                iAuthorised = 1;
            }
        }

        return iAuthorised;
    }

    /// <summary>
    /// Reads the entry's ExpiryDate as day-month-two-digit-year and sets datetime to it, taking the
    /// century from today. iYearDiff is the four-digit year minus its last two digits, so 2025 - 25
    /// = 2000, and 25 becomes 2025. FFFF or a missing field give now plus ten years, and an unknown
    /// name leaves datetime untouched. Returns true when the date is already past.
    /// </summary>
    public static bool CheckExpiry(string sName, ref DateTime datetime, bool fWarning)
    {
        string sExpiry="FFFF";
        bool fExpired=false;

        string sCheckName = sName.ToLower();
        if (AuthInfoDict.ContainsKey(sCheckName))
        {
             AuthorisationInfo authinfo = AuthInfoDict[sCheckName];

            try
            {
                sExpiry = authinfo.AuthData["ExpiryDate"];
            }
            catch
            {
            }

            if (sExpiry != null)
            {
                DateTime d = DateTime.Now;

                string sToday = d.ToString("dd-MM-yy");
                string sTodayFull = d.ToString("dd-MM-yyyy");

                string[] sToDatePieceFull = sTodayFull.Split('-');

                int iFutureYear = Int32.Parse(sToDatePieceFull[2]);

                string[] sToDatePiece = sToday.Split('-');
                int iYearDiff = iFutureYear - Int32.Parse(sToDatePiece[2]);

                if (sExpiry != "FFFF")
                { 
                    string[] sExpiryPiece = sExpiry.Split('-');

                    datetime = new DateTime(Int32.Parse(sExpiryPiece[2]) + iYearDiff, Int32.Parse(sExpiryPiece[1]), Int32.Parse(sExpiryPiece[0]), CultureInfo.CurrentCulture.Calendar);

                    if (d > datetime)
                    {
                        fExpired = true;
                    }
                    else if (d.AddMonths(2) > datetime) //Check function will give warnings if the function will expire within 2 months
                    {
                        fWarning = true;
                    }

                }
                else
                {
                    datetime = DateTime.Now;
                    datetime = datetime.AddYears(10);
                }
            }
        }
        return fExpired;
    }

    /// <summary>
    /// Returns field sKey of the function with display name sName, or "" when either is unknown.
    /// </summary>
    public static string GetKey(string sName, string sKey)
    {
        string sResult = "";

        if (KeyLookup.ContainsKey(sName) && AuthInfoDict.ContainsKey(KeyLookup[sName]))
        {
            AuthorisationInfo inf = AuthInfoDict[KeyLookup[sName]];

            try
            {
                sResult = inf.AuthData[sKey];
            }
            catch
            {
            }
        }

        return sResult;
    }

    /// <summary>
    /// {0x0A, 0xFF} becomes "0AFF"; BitConverter gives uppercase hex digits.
    /// </summary>
    public static string ByteArrayToString(byte[] ba)
    {
        string hex = BitConverter.ToString(ba);
        return hex.Replace("-", "");
    }

    /// <summary>
    /// Inverse of ByteArrayToString. It expects an even number of hex digits, because an odd count
    /// makes the last Substring throw.
    /// </summary>
    public static byte[] StringToByteArray(string hex)
    {
        int NumberChars = hex.Length;
        byte[] bytes = new byte[NumberChars / 2];
        for (int i = 0; i < NumberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }

    /// <summary>
    /// Parses decimal, or hex when hex is true or the text starts with 0x: "0x1F" gives 31, "31"
    /// gives 31, and "1F" without the flag gives 0. Null, empty or unparsable text also gives 0, so
    /// callers cannot tell a real 0 from a failure.
    /// </summary>
    public static int String2Int(string val, bool hex)
    {
        if (val == null)
        {
            return 0;
        }

        if (val.StartsWith("0x"))
        {
            val = val.Remove(0, 2);
            hex = true;
        }

        int newVal;
        try
        {
            if (hex)
            {
                newVal = int.Parse(val, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else
            {
                newVal = int.Parse(val);
            }
        }
        catch (Exception ex)
        {
            newVal = 0;
            string s = ex.ToString();
        }
        return newVal;
    }

    /// <summary>
    /// Parses a serial such as "7/16" or "7 16" into (7 &lt;&lt; 16) + 16 = 458768, and a hex
    /// dongle such as "1A2B" into 0x1A2B. The serial needs at least two parts or sPieces[1] throws.
    /// Parts that fail to parse count as 0, and a dongle wider than 16 bits is truncated by the
    /// ushort cast.
    /// </summary>
    public static string ProductCodeGenerate (string sSerial, string sDongle)
    {
		uint serialNum;
		ushort pcId;
        int iTemp = 0;

        string[] sPieces;
        sPieces=sSerial.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
        Int32.TryParse(sPieces[0], out iTemp);
        serialNum = (uint)iTemp << 16;

        Int32.TryParse(sPieces[1], out iTemp);
        serialNum += (uint) iTemp;

        Int32.TryParse(sDongle,System.Globalization.NumberStyles.HexNumber,null,out iTemp);
        pcId = (ushort)iTemp;

        return ProductCodeGenerate(serialNum, pcId);
    }

    /// <summary>
    /// Writes serial (4 bytes, low first), pcId (2 bytes) and u8EncryptionVersion, then one record
    /// per entry. It encodes the whole buffer with Validator.BasicEncode, appends the first 4 bytes
    /// of its SHA-1, and returns uppercase hex. Unlike AuthCodeGenerate, it keeps serial and dongle
    /// inside the encoded part and gives ID 252 no special place.
    /// </summary>
    public static string ProductCodeGenerate(uint serialNum, ushort pcId)
    {
		string sExpiryDate = "FFFF";
		int iID = 0;

        List<byte> bb = new List<byte>();

		bb.Add((byte)((serialNum) & 0xff));
        bb.Add((byte)(((serialNum) >> 8) & 0xff));
        bb.Add((byte)(((serialNum) >> 16) & 0xff));
        bb.Add((byte)(((serialNum) >> 24) & 0xff));

        bb.Add((byte)((pcId) & 0xff));
        bb.Add((byte)(((pcId) >> 8) & 0xff));
        bb.Add((byte)((u8EncryptionVersion) & 0xff));

        foreach (var pair in AuthInfoDict)
        {
			byte sens = 0;
			sExpiryDate = "FFFF";
			iID = 0;
			ushort u16Expiry = 0xFFFF;

            // sum bit 0 means the entry is enabled or marked RemoveCode, bit 1 that it has a
            // non-zero ID, and bit 2 that the ID needs a second byte. Only entries with bits 0 and
            // 1 set get a record, so a disabled entry with RemoveCode 1 is written with sens bit 0
            // clear.
            int sum = 0;

			foreach (var val in pair.Value.AuthData)
            {
                if (val.Key == "Enabled" && val.Value == "1")
                {
                    sens = 1;
                    sum |= 1;
                }
                if (val.Key == "RemoveCode" && val.Value == "1")
                {
                    sum |= 1;
                }
                // Any ExpiryDate other than "0", FFFF included, goes through FormDate; the FFFF
                // check below is what keeps the date out of the record.
                if (val.Key == "ExpiryDate"  &&  val.Value != "0")
                {
                    sExpiryDate = val.Value;
					u16Expiry = FormDate(sExpiryDate);
                }
                if (val.Key == "ID" && val.Value != "0")
                {
					iID = String2Int(val.Value,false);
                    sum |= 2;
					if ((iID & 0xFF00) != 0)
					{
						sum |= 4;
					}
					String2Int(val.Value, false);
                }
			}

            if ((sum & 3) == 3)
            {
                // sens bit 0 means enabled, bit 1 that a 2-byte FormDate value follows, and bit 2
                // that a second ID byte follows, the layout the loaders decode.
                if (sExpiryDate != "FFFF")
                {
                    sens += 2;
                }

                bb.Add((byte)((sens)&0xFF));
				bb.Add((byte)(iID & 0xFF));
				if ((sens & 4) == 4)
				{
					bb.Add((byte)((iID >> 8) & 0xFF));
				}
                if ((sens & 2) == 2)
                {
                    bb.Add((byte)((u16Expiry) & 0xFF));
                    bb.Add((byte)(((u16Expiry) >> 8) & 0xFF));
                }
            }
        }

        // The hash covers the plain bytes, not the encoded ones, and is cut to 4 bytes.
        byte[] Hash = SHA1.Create().ComputeHash(bb.ToArray());
        System.Array.Resize(ref Hash, 4);

        byte[] SimpleEncrypt = Validator.BasicEncode(bb.ToArray());
        byte[] CodeWord = new byte[SimpleEncrypt.Length + Hash.Length];

        System.Array.Copy(SimpleEncrypt, 0, CodeWord, 0, SimpleEncrypt.Length);
        System.Array.Copy(Hash, 0, CodeWord, SimpleEncrypt.Length, Hash.Length);

        return ByteArrayToString(CodeWord);
    }

    /// <summary>
    /// Builds an authorisation code from AuthInfoDict. Version 1 is serial, pcId, version byte 1,
    /// then records, and only the part from the version byte on is encoded, so the reader must
    /// supply serial and dongle again. Version 2, chosen when DongleChange or SerialChange is
    /// authorised, starts with byte 2 and encodes everything. The first 4 SHA-1 bytes of the full
    /// buffer are appended, and the result is Base64.
    /// </summary>
    public static string AuthCodeGenerate(uint serialNum, ushort pcId)
    {
        // Switches Authorised to dictionary mode, so the DongleChange and SerialChange checks
        // below read AuthInfoDict.
        fNew = true;
        string sExpiryDate = "FFFF";
        int iID = 0;
        bool fVersion2 = false;
        
        List<byte> bb = new List<byte>();
        // Authorised lowercases these names, so they need enabled, unexpired entries keyed
        // donglechange or serialchange.
        if (Authorised("DongleChange") == 1 || Authorised("SerialChange") == 1)
		{
            u8EncryptionVersion = 2;
            fVersion2 = true;

            // In version 2, the version byte leads and the serial and dongle follow it.
            bb.Add((byte)((u8EncryptionVersion)&0xff));
        }
        else
        {
            u8EncryptionVersion = 1;
        }

        bb.Add((byte)((serialNum) & 0xff));
        bb.Add((byte)(((serialNum) >> 8) & 0xff));
        bb.Add((byte)(((serialNum) >> 16) & 0xff));
        bb.Add((byte)(((serialNum) >> 24) & 0xff));

		bb.Add((byte)((pcId) & 0xff));
		bb.Add((byte)(((pcId) >> 8) & 0xff));
        if (!fVersion2)
        {
            // Version 1 puts the version byte after the 6 header bytes, so dropping those 6 bytes
            // later leaves it first.
            bb.Add((byte)((u8EncryptionVersion) & 0xff));
        }

        // An enabled cleanslate entry is written first as the record {1, 252}, sens 1 and ID 252,
        // which makes AuthDictionaryLoad clear its table before reading the records after it. The
        // main loop skips ID 252, so the record appears only here.
        if (AuthInfoDict.ContainsKey("cleanslate") && AuthInfoDict["cleanslate"].AuthData["Enabled"] == "1")
        {
            bb.Add(1);
            bb.Add(252);
        }
        
        foreach (var pair in AuthInfoDict)
        {
            byte sens = 0;
            sExpiryDate = "FFFF";
            iID = 0;
            ushort u16Expiry = 0xFFFF;

            int sum = 0;

            foreach (var val in pair.Value.AuthData)
            {
                if (val.Key == "Enabled" && val.Value == "1")
                {
                    sens = 1;
                    sum |= 1;
                }
                if (val.Key == "RemoveCode" && val.Value == "1")
                {
                    sum |= 1;
                }
                if (val.Key == "ExpiryDate" && val.Value != "0")
                {
                    sExpiryDate = val.Value;
                    u16Expiry = FormDate(sExpiryDate);

                }
                if (val.Key == "ID" && val.Value != "0")
                {
                    iID = String2Int(val.Value, false);
                    sum |= 2;
                    if ((iID & 0xFF00) != 0)
                    {
                        sum |= 4;
                    }
                    String2Int(val.Value, false);
                }
            }

            if ((sum & 3) == 3 && iID!=252)
            {
                if (sExpiryDate != "FFFF")
                {
                    sens += 2;
                }

                bb.Add((byte)((sens) & 0xFF));
                bb.Add((byte)(iID & 0xFF));
                if ((sens & 4) == 4)
                {
                    bb.Add((byte)((iID >> 8) & 0xFF));
                }
                if ((sens & 2) == 2)
                {
                    bb.Add((byte)((u16Expiry) & 0xFF));
                    bb.Add((byte)(((u16Expiry) >> 8) & 0xFF));
                }
            }

        }

        byte[] Hash = SHA1.Create().ComputeHash(bb.ToArray());
        System.Array.Resize(ref Hash, 4);

        byte[] HashSource;

        // Example for version 1 with two 2-byte records: bb holds 7 + 4 = 11 bytes, and bytes 6 to
        // 10 (the version byte and the records) are encoded. ProcessAuthCode rebuilds bb by
        // putting the caller's serial and pcId back in front before hashing.
        if (fVersion2)
        {
            HashSource = new byte[bb.Count];
            System.Array.Copy(bb.ToArray(), 0, HashSource, 0, bb.Count);
        }
        else
        {
            HashSource = new byte[bb.Count - 6];
            System.Array.Copy(bb.ToArray(), 6, HashSource, 0, bb.Count - 6);
        }

		byte[] SimpleEncrypt = Validator.BasicEncode (HashSource);
        byte[] CodeWord = new byte[SimpleEncrypt.Length + Hash.Length];

        System.Array.Copy(SimpleEncrypt, 0, CodeWord, 0, SimpleEncrypt.Length);
        System.Array.Copy(Hash, 0, CodeWord, SimpleEncrypt.Length, Hash.Length);

		string result = Convert.ToBase64String(CodeWord);

		return result;
    }

	/// <summary>
	/// Parses the serial and dongle the same way as the ProductCodeGenerate overload, so "7/16" and
	/// "1A2B" give 458768 and 0x1A2B.
	/// </summary>
	public static string AuthCodeGenerate (string sSerial, string sDongle)
	{
		uint serialNum;
		ushort pcId;
        int iTemp = 0;

        string[] sPieces;
        sPieces=sSerial.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
        Int32.TryParse(sPieces[0], out iTemp);
        serialNum = (uint)iTemp << 16;

        Int32.TryParse(sPieces[1], out iTemp);
        serialNum += (uint) iTemp;

        Int32.TryParse(sDongle,System.Globalization.NumberStyles.HexNumber,null,out iTemp);
        pcId = (ushort)iTemp;

		return AuthCodeGenerate(serialNum, pcId);
	}

    
    /// <summary>
    /// True means reject: an empty code, a hash mismatch or any exception gives true. False comes
    /// only when the code's trailing 4 bytes match.
    /// </summary>
    public static bool BadAuthHash(uint serialNum, ushort pcId, string sEncryptedCode)
    {
        bool fResult = true;

        byte[] bCode=null;
        byte[] Hash1=null;
        byte[] Hash2=null;

        if (sEncryptedCode != "")
        {
            try
            {
                fResult = ProcessAuthCode(serialNum, pcId, sEncryptedCode, ref bCode, ref Hash1, ref Hash2);
            }
            catch (Exception)
            {
                fResult = true;
            }
        }
        return fResult;
    }

    /// <summary>
    /// Base64-decodes the code, splits off its trailing 4 bytes into Hash1, decodes the rest into
    /// bCode, and hashes serial, pcId and bCode, the same bytes a version 1 AuthCodeGenerate
    /// hashed. The result is inverted: false when the first 4 bytes of the MD5, or failing that of
    /// the SHA-1, match Hash1, and true otherwise. bCode is filled even when nothing matches.
    /// </summary>
    public static bool ProcessAuthCode(uint serialNum, ushort pcId, string sEncryptedCode, ref byte[] bCode, ref byte[] Hash1, ref byte[] Hash2)
    {
        fNew = true;
        bool fResult = true;
        try
        {
            byte[] SimpleCode = Convert.FromBase64String(sEncryptedCode);

            Hash1 = new byte[4];
            // A code shorter than 4 bytes throws here, and the outer catch leaves the result true.
            System.Array.Copy(SimpleCode, SimpleCode.Length - 4, Hash1, 0, 4);
            byte[] encoded = new byte[SimpleCode.Length - 4];
            System.Array.Copy(SimpleCode, 0, encoded, 0, SimpleCode.Length - 4);

            bCode = Validator.BasicDecode(encoded);

            byte[] hashin = new byte[bCode.Length + 6];
            hashin[0] = (byte)((serialNum) & 0xff);
            hashin[1] = (byte)(((serialNum) >> 8) & 0xff);
            hashin[2] = (byte)(((serialNum) >> 16) & 0xff);
            hashin[3] = (byte)(((serialNum) >> 24) & 0xff);

            hashin[4] = (byte)((pcId) & 0xff);
            hashin[5] = (byte)(((pcId) >> 8) & 0xff);

            System.Array.Copy(bCode, 0, hashin, 6, bCode.Length);
            try
            {
                Hash2 = MD5.Create().ComputeHash(hashin);
                System.Array.Resize(ref Hash2, 4);

                fResult = Enumerable.SequenceEqual(Hash1, Hash2);
                if (fResult)
                {
                    fResult = false;
                }
                else
                {
                    fResult = true;
                }
            }
            catch (Exception)
            {
            }

            // SHA-1 is tried only when MD5 did not match; AuthCodeGenerate appends SHA-1 bytes, so
            // its codes pass at this step.
            if (fResult == true)
            {
                Hash2 = SHA1.Create().ComputeHash(hashin);
                System.Array.Resize(ref Hash2, 4);

                fResult = Enumerable.SequenceEqual(Hash1, Hash2);
                if (fResult)
                {
                    fResult = false;
                }
                else
                {
                    fResult = true;
                }
            }
            
        }
        catch
        {
        }

        return fResult;
    }

    /// <summary>
    /// Hex-decodes a product code, splits off its trailing 4 bytes into Hash1, and decodes the rest
    /// into bCode. Hash2 is the first 4 bytes of the MD5 of bCode, falling back to SHA-1 only if
    /// MD5 throws. Both hashes go back to the caller through the ref parameters.
    /// </summary>
    public static void ProcessProductCode(string sProductCode, ref byte[] bCode, ref byte[] Hash1, ref byte[] Hash2)
    {
        fNew = true;

        byte[] SimpleCode = StringToByteArray(sProductCode);

        Hash1 = new byte[4];
        System.Array.Copy(SimpleCode, SimpleCode.Length - 4, Hash1, 0, 4);
        byte[] encoded = new byte[SimpleCode.Length - 4];
        System.Array.Copy(SimpleCode, 0, encoded, 0, SimpleCode.Length - 4);

        bCode = Validator.BasicDecode(encoded);

        try
        {
            Hash2 = MD5.Create().ComputeHash(bCode);
        }
        catch (Exception)
        {
            //in case this comparison cannot be made
            Hash2 = SHA1.Create().ComputeHash(bCode);
        }
        System.Array.Resize(ref Hash2, 4);
    }


    /// <summary>
    /// Parses the serial and dongle as AuthCodeGenerate does, then loads the code. Every exception
    /// is swallowed, including a bad serial, a failed signature check or a malformed code, so a
    /// failed load leaves whatever state the loader had reached.
    /// </summary>
    public static void AuthDictionaryLoad(string sSerial, string sDongle, string sEncryptedCode, bool fStoreUnknown=false)
    {
        uint serialNum;
        ushort pcId;
        int iTemp = 0;

        try
        {
            string[] sPieces;
            sPieces = sSerial.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            Int32.TryParse(sPieces[0], out iTemp);
            serialNum = (uint)iTemp << 16;

            Int32.TryParse(sPieces[1], out iTemp);
            serialNum += (uint)iTemp;

            Int32.TryParse(sDongle, System.Globalization.NumberStyles.HexNumber, null, out iTemp);
            pcId = (ushort)iTemp;

            AuthDictionaryLoad(ref serialNum, ref pcId, sEncryptedCode, fStoreUnknown);
        }
        catch (Exception)
        {
        }
    }

    private static void AddNodes(XmlNodeList bb, int iIndex, string sGroup)
    {
        for (int i = 0; i < bb.Count; i++)
        {
            string sFullName = bb[i].Attributes.GetNamedItem("name").InnerText;
            Add(sFullName, bb[i], sGroup);
        }
    }

    /// <summary>
    /// Only group nodes with a title attribute are read, and each of their direct function children
    /// gets that title as its Group.
    /// </summary>
    private static void AddGroups(XmlNodeList nl)
    {
        for (int i = 0; i < nl.Count; i++)
        {
            XmlNode sGroup = nl[i].Attributes.GetNamedItem("title");
            if (sGroup != null)
            {
                XmlNodeList nlList = nl[i].SelectNodes("function");
                AddNodes(nlList, 0,sGroup.Value);
        
            }
        }
    }


    /// <summary>
    /// Fills KeyLookup and AuthInfoDict from the group elements directly under the root of
    /// Options.xml. LoadOptionsFile applies the signature check, and the Load after it reads
    /// Options.xml by a path relative to the working directory. Because Add uses KeyLookup.Add, a
    /// second call throws on the first repeated display name.
    /// </summary>
    public static void DictionaryLoad() 
    {
        //we load the file to do the combined work of finding the groups and items
        //it will be loaded a second time though it may be easier to cope.
        XmlDocument xdoc = new XmlDocument();
        LoadOptionsFile(xdoc);

        xdoc.Load("Options.xml");
        XmlNodeList nl = xdoc.DocumentElement.SelectNodes("group");
        AddGroups (nl);
    }

    /// <summary>
    /// Accepts either a display name, resolved through KeyLookup, or an internal key used directly
    /// in AuthInfoDict.
    /// </summary>
    public static bool CheckForKey(string sKey)
    {
        bool fPresent = false;
        if (KeyLookup.ContainsKey(sKey))
        {
            fPresent = AuthInfoDict.ContainsKey(KeyLookup[sKey]);
        }
        
        if (fPresent == false)
        {
            fPresent = AuthInfoDict.ContainsKey(sKey);
        }
        
        return fPresent;
    }

    /// <summary>
    /// Falls back to returning sKey itself, so an internal key passes through unchanged.
    /// </summary>
    public static string GetKeyLookup(string sKey)
    {
        if (KeyLookup.ContainsKey(sKey))
        {
            return KeyLookup[sKey];
        }

        return sKey;
    }

    /// <summary>
    /// Gives the unknown_N entries that AuthDictionaryLoad stores with fStoreUnknown their real
    /// identity once Options.xml defines a function with the same ID. Such an entry moves to its
    /// lowercase InternalKey, gets Group, name and InternalID, and KeyLookup is updated. Returns
    /// true if any entry was resolved.
    /// </summary>
    public static bool RefreshOptions()
    {
        XmlDocument xdoc = new XmlDocument();
        LoadOptionsFile(xdoc);

        bool fResult = false;

        // Iterates over a copy because the loop removes and adds AuthInfoDict entries.
        List<KeyValuePair<string, AuthorisationInfo>> CopyTest = new List<KeyValuePair<string, AuthorisationInfo>>(AuthInfoDict);

        foreach (var pair in CopyTest)
        {
            AuthorisationInfo authinfo = pair.Value;

            string sName = authinfo.GetInfo("name");
            if (sName.StartsWith ("unknown"))
            {
                string sID = authinfo.GetInfo("ID");
                int iID = String2Int (sID,false);

                XmlNodeList bb;
                bb = xdoc.GetElementsByTagName("function");
                
                for (int aa=0;aa<bb.Count;aa++)
                {
                    // Each function node needs ID, InternalKey and InternalID children and a
                    // parent with a title, or this pass throws; AuthDictionaryLoad, by contrast,
                    // accepts a missing InternalID.
                    string sCheckID = bb[aa].SelectSingleNode("ID").InnerText;
                    int iCheckID = String2Int(sCheckID, false);

                    if (iCheckID == iID)
                    {
                        // The unknown entry was stored under its name, unknown_N, so removing by
                        // name removes it.
                        AuthInfoDict.Remove(sName);

                        string sFullName = bb[aa].Attributes.GetNamedItem("name").InnerText;
                        string sInternalKey = bb[aa].SelectSingleNode("InternalKey").InnerText;
                        string sLower = sInternalKey.ToLower();
                        string sGroup = bb[aa].ParentNode.Attributes.GetNamedItem("title").InnerText;
                        string sInternalID = bb[aa].SelectSingleNode("InternalID").InnerText;
                    
                        authinfo.SetKeyInfo("Group", sGroup);
                        authinfo.SetKeyInfo("name", sFullName);
                        authinfo.SetKeyInfo("InternalID", sInternalID);
                        authinfo.SetKeyInfo("InternalKey", sLower);

                        if (AuthInfoDict.ContainsKey(sLower))
                        {
                            AuthInfoDict.Remove(sLower);
                        }
                        AuthInfoDict.Add(sLower, authinfo);

                        //KeyLookup as well
                        if (KeyLookup.ContainsKey(sFullName))
                        {
                            KeyLookup.Remove(sFullName);
                        }
                        KeyLookup.Add(sFullName, sLower);
                        fResult = true;
                    }
                }
            }
        }
        return fResult;
    }
    
	/// <summary>
	/// Rebuilds the function table from an authorisation code. The first decoded byte is the
	/// version; version 2 carries its own serial and pcId, which overwrite the ref arguments. Each
	/// record is matched by ID against the function nodes of Options.xml and stored under its
	/// lowercase InternalKey with the node's fields, the decoded Enabled, ID and ExpiryDate, and a
	/// KeyLookup entry. Enabled functions in AuthorisationsLookup also set their bit unless already
	/// past expiry.
	/// </summary>
	public static void AuthDictionaryLoad (ref uint serialNum, ref ushort pcId, string sEncryptedCode, bool fStoreUnknown=false)
	{
        fNew = true;

        byte[] bCode=null;
        byte[] Hash1=null;
        byte[] Hash2=null;
        
        ushort u16Expiry = 0;
        
        bool fResult = true;
        authorisations = 0;
        int iUnknown = 0;
        fUnknown = false;

        fDongleChange = false;
        fSerialChange = false;
        fCleanSlate = false;
        fForceCodeRegenerate = false;

        ProcessAuthCode(serialNum,pcId,sEncryptedCode,ref bCode,ref Hash1,ref Hash2);

        // u16Expiry is the read offset into bCode from here on, starting at the version byte. If
        // the Base64 decode failed, bCode is still null and this index throws.
        byte u8Version = bCode[u16Expiry];
        u16Expiry++;
        if (u8Version == 2)
        {
            serialNum = (uint)bCode[u16Expiry] + ((uint)bCode[u16Expiry+1] << 8) + ((uint)bCode[u16Expiry+2] << 16) + ((uint)bCode[u16Expiry +3] << 24);
            u16Expiry += 4;

            pcId = (ushort)(bCode[u16Expiry] + ((bCode[u16Expiry + 1]) << 8));
            u16Expiry += 2;
        }

        int iIndex = 1;

        XmlDocument xdoc = new XmlDocument();
        LoadOptionsFile(xdoc);

        XmlNodeList bb;
        bb = xdoc.GetElementsByTagName("function");
        // Each record is a sens byte, then 1 or 2 ID bytes, then 2 date bytes when sens bit 1 is
        // set. A record cut short by the end of bCode throws IndexOutOfRangeException.
        while (u16Expiry < bCode.Length)
        {
            byte u8Sensitive = bCode[u16Expiry];
            u16Expiry++;

            // bit 0: enabled, bit 1: expiry date follows, bit 2: two-byte ID
            // ID 252 marks a clean slate

            ushort u16ID;
			if ((u8Sensitive & 4) == 4)
			{
				u16ID = (ushort) (bCode[u16Expiry] + (ushort)(bCode[u16Expiry + 1] << 8));
				u16Expiry += 2;
			}
			else
			{
				u16ID = bCode[u16Expiry];
				u16Expiry++;
			}

            //load the date
            string sExpiryDate = "FFFF";
            if ((u8Sensitive & 2) == 2)
            {
                // Unpacks FormDate's layout: bytes 0xCF, 0x5A give year (0x5A >> 1) + 1980 = 2025,
                // month (0xCF >> 5) | ((0x5A & 1) << 3) = 6, and day 0xCF & 0x1F = 15. A day of 0
                // or a month outside 1-12 makes the constructor throw.
                DateTime d = new DateTime((bCode[u16Expiry + 1] >> 1) + 1980, (bCode[u16Expiry] >> 5) | ((bCode[u16Expiry + 1] & 1) << 3), bCode[u16Expiry] & 0x1f);
                u16Expiry += 2;
                sExpiryDate = d.ToString("dd-MM-yy");
            }

            int iFildaID = 0xffff;

            bool fFound = false;

            string s = "";
            string sInternalKey = "";
            string sLower = "";
            string sInternalID = "";

			// A clean-slate record empties AuthInfoDict but not KeyLookup, so entries stored by
			// earlier records of the same code are dropped, while later records rebuild the table.
			if (u16ID == 252)
			{
				AuthInfoDict.Clear();
			}

            // Reset for each record; when set, it keeps this record out of the table because its
            // expiry is more than three months past.
            bool fBadDates = false;

            for (int i = 0; i < bb.Count; i++)
            {
                // An entry is built from every node examined, but only the one whose ID matches is
                // stored.
                AuthorisationInfo inf = new AuthorisationInfo(bb[i]);

                string sFullName = bb[i].Attributes.GetNamedItem("name").InnerText;
                string sGroup = bb[i].ParentNode.Attributes.GetNamedItem("title").InnerText;

				fResult = true;
				try
				{
					s = bb[i].SelectSingleNode("ID").InnerText;
					sInternalKey = bb[i].SelectSingleNode("InternalKey").InnerText;
				}
				catch (NullReferenceException)
				{
					fResult = false;
				}

				try
				{
					sInternalID = bb[i].SelectSingleNode("InternalID").InnerText;
				}
				catch (NullReferenceException)
				{
					sInternalID = s; //May not need an internal ID if the ID is internal already
				}

				if (fResult == true)
				{
					iFildaID = String2Int(s, false);

					// The special IDs 0xFE, 0xFD and 0xFC match their nodes but are not stored;
					// the scan still ends at the match.
					if (iFildaID == u16ID)
					{
						//the special IDs are not stored as functions
						if (u16ID != 0xfe && u16ID != 0xfd && u16ID != 0xfc)
                        {
                            DateTime d = DateTime.Now;
                            string sToday = d.ToString("dd-MM-yy");
                            string sTodayFull = d.ToString("dd-MM-yyyy");

                            //adjust for Today
                            string[] sToDatePieceFull=sTodayFull.Split('-');

                            int iFutureYear = Int32.Parse(sToDatePieceFull[2]);

                            string[] sToDatePiece = sToday.Split('-');
                            int iYearDiff = iFutureYear - Int32.Parse(sToDatePiece[2]);
                            
                            //Date adjust done
                            
							DateTime datetime = new DateTime();
                        
                            bool fExpired = false;

							// Records with ID 0xFF are never treated as dated. For all others,
							// fExpired is set whenever a date exists, so the authorisation test
							// below reduces to now <= expiry.
							if (sExpiryDate != "FFFF" && u16ID!=0xFF)
							{

								fExpired = true;

                                //expire if Today is later than the stated expiry
                                string[] sExpiryPiece = sExpiryDate.Split('-');
                                datetime = new DateTime(Int32.Parse(sExpiryPiece[2])+iYearDiff, Int32.Parse(sExpiryPiece[1]), Int32.Parse(sExpiryPiece[0]), CultureInfo.CurrentCulture.Calendar);

								// Example with expiry day 15, month 6, year 25: the bit is set
								// until that day begins. After that and within three months, the
								// entry is stored but its bit stays clear; beyond the three
								// months, the entry is left out of the table and
								// fForceCodeRegenerate is raised.
								if (d > datetime.AddMonths(3))
								{
									fForceCodeRegenerate = true;
									fBadDates = true;
								}
							}

							sLower = sInternalKey.ToLower();

							inf.SetKeyInfo("ID", u16ID.ToString());

							if ((u8Sensitive & 1) == 1)
							{
								inf.SetKeyInfo("Enabled", "1");

								//notice that expiry functions are not turned on if expired (this is analogous to previous enhanced mode behaviour)
								if (AuthorisationsLookup.ContainsKey(sLower) && (fExpired == false || d <= datetime))
								{
									authorisations |= AuthorisationsLookup[sLower];
								}
							}
							else
							{
								inf.SetKeyInfo("Enabled", "0");
							}
                            // Enabled and ID were already written to inf, but inf is discarded
                            // when fBadDates is set.
                            if (fBadDates == false)
                            {
                                //Only add the parameters to the auth dictionary when the dates are valid
                                inf.SetKeyInfo("ExpiryDate", sExpiryDate);

								inf.SetKeyInfo("Group", sGroup);
								inf.SetKeyInfo("name", sFullName);
								inf.SetKeyInfo("InternalID", sInternalID);
								inf.SetKeyInfo("InternalKey", sLower);

								if (AuthInfoDict.ContainsKey(sLower))
								{
									AuthInfoDict.Remove(sLower);
								}
								AuthInfoDict.Add(sLower, inf);

								//also add to lookup for Key
								if (KeyLookup.ContainsKey(sFullName))
								{
									KeyLookup.Remove(sFullName);
								}
								KeyLookup.Add(sFullName, sLower);
                            }
                        }
					    
        				iIndex++;
        				fFound = true;
						break;
    				}

					//Check for the two possibles to call the warning messages
					if (u16ID == 0xFE)
					{
						// These checks run only for valid nodes whose ID did not match. A special
						// ID therefore raises its flag once at least one other valid node comes
						// before its own node, or when no node carries it.
						fDongleChange = true;
					}

					if (u16ID == 0xFD)
					{
						fSerialChange = true;
					}

					if (u16ID == 0xFC)
					{
						fCleanSlate = true;
					}
				}
            }

            // fFound is false only when no node matched, for special and ordinary IDs alike.
            if (fFound == false)
            {
                //if we don't find it, then we will put it in a special unknown part of the dictionary                    
                if (fStoreUnknown)
                {
                    // Unknown entries are numbered in the order they occur in the code, so loading
                    // the same code gives the same names, and RefreshOptions later re-keys them by
                    // ID.
                    string sItem = "unknown_" + iUnknown;
                    string sFullName = sItem;
                    string sGroup = sItem;
                    sLower = sItem;


                    AuthorisationInfo inf = new AuthorisationInfo();

                    inf.SetKeyInfo("ExpiryDate", sExpiryDate);

                    if ((u8Sensitive & 1) == 1)
                    {
                        inf.SetKeyInfo("Enabled", "1"); 
                    }
                    else
                    {
                        inf.SetKeyInfo("Enabled", "0");
                    }

                    inf.SetKeyInfo("ID", u16ID.ToString());
                    inf.SetKeyInfo("Group", sGroup);
                    inf.SetKeyInfo("name", sFullName);
                    inf.SetKeyInfo("InternalID", "0xFFFF");
                    inf.SetKeyInfo("InternalKey", sLower);

                    if (AuthInfoDict.ContainsKey(sLower))
                    {
                        AuthInfoDict.Remove(sLower);
                    }
                    AuthInfoDict.Add(sLower, inf);  
                }
                else
                {
                    fForceCodeRegenerate = true;
                }
                fUnknown = true;
                iIndex++;
                iUnknown++;
            }
        }

        // fResult reflects only the last node checked in the final record's scan: it is true
        // unless that node lacked ID or InternalKey, and it stays true when the code holds no
        // records.
        if (fResult)
        {
            CurrentAuthString = sEncryptedCode;
        }
    }

    /// <summary>
    /// Decodes a hex product code. It returns the serial as two decimal numbers, high 16 bits
    /// first, and the dongle as uppercase hex. Each record is then added to AuthInfoDict and
    /// KeyLookup under the InternalKey of the function node with the same ID, and records with no
    /// matching node are skipped.
    /// </summary>
    public static void AuthDictionaryLoadProduct (string sEncryptedCode, out string sSerialNumber, out string sDongle)
    {
        fNew = true;

        byte[] bCode = null;
        byte[] Hash1 = null;
        byte[] Hash2 = null;

        sSerialNumber = "";
        sDongle = "";

        ProcessProductCode(sEncryptedCode, ref bCode, ref Hash1, ref Hash2);

        // Reading starts at offset 1: byte 0 is passed over, the serial is taken from bytes 1 to
        // 4, and pcId from bytes 5 and 6.
        ushort u16Expiry = 1;

        int iIndex = 1;


        XmlDocument xdoc = new XmlDocument();
        LoadOptionsFile(xdoc);

        XmlNodeList nl;
        nl = xdoc.GetElementsByTagName("function");

        uint iSerial;

        iSerial = (uint)((bCode[u16Expiry]) + (bCode[u16Expiry + 1] << 8) + (bCode[u16Expiry + 2] << 16) + (bCode[u16Expiry + 3] << 24));

        // iSerial 458768 (0x00070010) becomes "7 16", the form the string overloads parse back
        // with their space separator.
        sSerialNumber = (((int)(iSerial>>16)).ToString("D") + " " + ((int)iSerial&0xffff).ToString("D"));

        u16Expiry += 4;

        ushort iPCid = (ushort)((bCode[u16Expiry]) + (bCode[u16Expiry + 1] << 8));

        // ToString("X") drops leading zeros, so pcId 0x00AB gives "AB", which still parses back to
        // the same value.
        sDongle = iPCid.ToString("X");
        u16Expiry += 2;
 
        while (u16Expiry < bCode.Length)
        {
            byte u8Sensitive = bCode[u16Expiry];
            u16Expiry ++;

            // bit 0: enabled, bit 1: expiry date follows, bit 2: two-byte ID

            ushort u16ID;
			if ((u8Sensitive & 4)==4)
			{
				u16ID = (ushort) (bCode[u16Expiry] + (ushort)(bCode[u16Expiry + 1] << 8));
				u16Expiry += 2;
			}
			else
			{
				u16ID = bCode[u16Expiry];
				u16Expiry ++;
			}

            //load the date
            string sExpiryDate="FFFF";
            if ((u8Sensitive & 2) == 2)
            {
                DateTime d = new DateTime((bCode[u16Expiry + 1] >> 1) + 1980, (bCode[u16Expiry] >> 5) | ((bCode[u16Expiry + 1] & 1) << 3), bCode[u16Expiry] & 0x1f);
                u16Expiry += 2;
                sExpiryDate = d.ToString("dd-MM-yy");
            }


            // Unlike AuthDictionaryLoad, this stores expiry with no grace check, keeps Enabled as
            // decoded, sets no authorisations bit and stores special IDs like any other.
            AuthorisationInfo inf=new AuthorisationInfo();

            inf.SetKeyInfo ("ID", u16ID.ToString ());

            if ((u8Sensitive & 1) == 1)
            {
                inf.SetKeyInfo("Enabled","1");
            }
            else
            {
                inf.SetKeyInfo("Enabled","0");
            }
            
            inf.SetKeyInfo("ExpiryDate", sExpiryDate);


            string s = inf.GetInfo("ID");

            int iFildaID = String2Int(s,false);

            bool fFound = false;

			int iCheckID=65535;

            bool fResult = true;

            string sInternalID="";
            string sInternalKey="";
            string sGroup="";

            for (int i = 0; i < nl.Count; i++)
            {
                string sFullName=nl[i].Attributes.GetNamedItem("name").InnerText;


                fResult = true;
				try
				{
					// sInternalID receives the node's ID here, and sGroup receives its InternalID,
					// falling back to the ID.
					sInternalID = nl[i].SelectSingleNode("ID").InnerText;
					sInternalKey = nl[i].SelectSingleNode("InternalKey").InnerText;
				}
				catch
				{
					fResult = false;
				}


				try
				{
					sGroup = nl[i].SelectSingleNode("InternalID").InnerText;
				}
				catch
				{
					sGroup = sInternalID; //May not need an internal ID if the ID is internal already
				}
  
				if (fResult)
				{
					iCheckID = String2Int(sInternalID, false);
					// The match is on the node's ID. The new entry gets the node's InternalID and
					// lowercase InternalKey but no name or Group field, so GetNodeList shows
					// nothing for it in normal mode.
					if (iCheckID == iFildaID)
					{
						inf.SetKeyInfo("InternalID", sGroup);

						string sLower = sInternalKey.ToLower();
						inf.SetKeyInfo("InternalKey", sLower);

						if (AuthInfoDict.ContainsKey(sLower))
						{
							AuthInfoDict.Remove(sLower);
						}
						AuthInfoDict.Add(sLower, inf);

						//KeyLookup as well
						if (KeyLookup.ContainsKey(sFullName))
						{
							KeyLookup.Remove(sFullName);
						}
						KeyLookup.Add(sFullName, sLower);

						iIndex++;
						fFound = true;
						break;
					}
				}
                
            }

            if (fFound == false)
            {
                iIndex++;
            }
        }          
    }
}	
