/*
 * Decides which licensed features the application enables by decoding an authorisation code bound
 * to a serial number, a dongle or PC identifier and a fixed product id. The constructor reads the
 * serial number and packs the software version, and LoadDongleNumber sets the identifier.
 * GetConfiguration, DoAuthorisation, NewAuthorisation and ProcessAuthCode then fetch or accept a
 * code and pass it to CalculatePermissions. That method classifies the code as original (hex) or
 * enhanced, decodes feature bits and an expiry date into the permissions field and the shared
 * Permissions key store, and checks for clock roll-back against an encrypted last-good date.
 * Original codes are checked with a polynomial shift and MD5, then regenerated as enhanced codes
 * saved under AuthCodeNew.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CPTester
{
    /// <summary>
    /// Holds the licence identity (serial number, identifier, product id, packed software version)
    /// and the decoded permission bits, and keeps them in step with the configuration keys
    /// "SerialNo", "AuthCode", "AuthCodeNew", "AutoSaveHashKey" and "version".
    /// </summary>
    public class CEnabler
    {
        /// <summary>
        /// Kind of the code last classified; it stays AUTH_CODE_UNKNOWN until a code of at least
        /// eight characters has been seen or a caller sets it, and BadAuthCode treats that state as
        /// a bad code.
        /// </summary>
        public enum AuthCodeVersions
        {
            AUTH_CODE_UNKNOWN              = 0,
            ORIGINAL_AUTH_CODE             = 1,
            ENHANCED_AUTH_CODE             = 2,
        }

        /// <summary>
        /// Status flags kept in the upper bits of permissions; CalculatePermissions keeps the
        /// 0xff800000 range when it rebuilds the value from a new-style original code, so these
        /// survive the rebuild.
        /// </summary>
        public const uint CE_NEW_CODE =                 0x00020000;
        public const uint CE_AUTHORISED =               0x01000000;
        public const uint CE_EXPIRED =                  0x02000000;
        public const uint CE_WARNING =                  0x04000000;
        public const uint CE_CANCELLED =                0x80000000;

        /// <summary>
        /// Feature bits of the decoded permissions value; several pairs share one bit (0x8, 0x400
        /// and 0x8000), so setting or testing either name of a pair acts on the same bit.
        /// </summary>
        private const uint CT_GCCPVR =                  0x00000001;
        private const uint CT_CONTACTLESS =             0x00000002;
        private const uint CT_CARD_SIM =                0x00000004;
        private const uint CT_MC_CPV =                  0x00000008;
        private const uint CT_VALUE_CARD =              0x00000008;
        private const uint CT_HOST_SIM =                0x00000010;
        private const uint CT_MANAGER =                 0x00000020;
        private const uint CT_NO_CONTACT =              0x00000040;
        private const uint CT_CARD_LOGIN =              0x00000080;
        private const uint CT_COUNT_TESTS =             0x00000100;
        private const uint CT_FIME_LAB_TESTS =          0x00000200;
        private const uint CT_F_CPV =                   0x00000400;
        private const uint CT_FOPS =                    0x00000400;
        private const uint CT_VEPAR =                   0x00000800;
        private const uint CT_MOBILE =                  0x00001000;
        private const uint CT_NET_MASTERCARD =          0x00002000;
        private const uint CT_EFTPOS_DOMESTIC =         0x00004000;
        private const uint CT_NETS_DOMESTIC =           0x00008000;
        private const uint CT_V4_EFTPOS =               0x00008000;
        private const uint CT_DPAS =                    0x00010000;
        private const uint CT_FIME_VERSION =            0x00040000;
        private const uint CT_TERMINAL =                0x00100000;
        private const uint CT_CAT =                     0x00200000;
        private const uint CT_CPT_LITE =                0x00400000;
        private const uint CT_NO_DONGLE =               0x00800000;
        private const uint CT_QUICK_CHECK =             0x40000000;

        /// <summary>
        /// Defaults to AUTH_CODE_UNKNOWN (0) until CalculatePermissions, GetConfiguration or
        /// DoAuthorisation assigns it.
        /// </summary>
        private AuthCodeVersions AuthCodeType;

        /// <summary>
        /// Software version packed as one decimal digit per 4-bit nibble by the constructor;
        /// GetInstallationCode sends its low 12 bits.
        /// </summary>
        private UInt16 swVersion;
        /// <summary>
        /// Identifier bound into the code; 0xffff until LoadDongleNumber sets it, and BadAuthCode
        /// also accepts original codes issued for 0xffff.
        /// </summary>
        private UInt16 pcId;
        /// <summary>
        /// Serial number with the part before the slash in the upper 16 bits and the part after it
        /// in the lower bits.
        /// </summary>
        private UInt32 serialNum;
        private UInt16 productId;
        /// <summary>
        /// Decoded permission bits; public, and read by other code after the authorisation methods
        /// run.
        /// </summary>
        public UInt32 permissions;
        /// <summary>
        /// The code CalculatePermissions last classified, kept so BadAuthCode can verify it later.
        /// </summary>
        private string savedAuthCode;
        private UInt16[] keyPoly = { 0x0000, 0x0000, 0x0000, 0x0000 };
        /// <summary>
        /// Set to 1 when the enhanced dictionary load reports an unknown state, else 0;
        /// NewAuthorisation skips saving the new code while it is 1.
        /// </summary>
        public UInt32 AuthControl;

        public CEnabler()
        {
            string s = "";
            savedAuthCode = "";
            AuthControl = 0;
            pcId = 0xffff;
            // A missing "SerialNo" entry yields "0/0", so the out-of-box dialog appears only when
            // a stored value has no slash at all.
            s = FormMain.mGenSetAccess.GetConfigString( "Installation", "SerialNo", "0/0" );
            int index = s.IndexOf('/');
            if ( index < 0 )
            {
                FormOutOfBox foobDialog = new FormOutOfBox();
                // A cancelled or closed dialog leaves the serial number at 0.
                if ( foobDialog.ShowDialog() == DialogResult.OK )
                {
                    serialNum = foobDialog.GetSerialNum();
                }
                else
                {
                    serialNum = 0;
                }
            }
            else
            {
                UInt32 numeric = 0;
                // A non-numeric part becomes 0 rather than failing, so "abc/12" gives serial 12.
                if ( !UInt32.TryParse(s.Substring(0, index), out numeric) )
                {
                    numeric = 0;
                }
                // The first part goes into the upper 16 bits, e.g. "12/34" gives 12 << 16 =
                // 786432, plus 34 below, serial 786466.
                serialNum = numeric << 16;
                if ( !UInt32.TryParse(s.Substring(index+1), out numeric) )
                {
                    numeric = 0;
                }
                // Only the low 12 bits of the second part are kept, so values above 4095 wrap.
                serialNum += numeric & 0xfff;
            }
            productId = 0x0113;
            permissions = 0;
            swVersion = 0;
            // Packs each decimal digit of the version string into a nibble, skipping dots and
            // other characters; "4.2.1" becomes 0x0421, and with more than four digits only the
            // last four remain because the shifts overflow the 16-bit value.
            for ( index = 0; index < FormMain.swVersion.Length; index++ )
            {
                if ( Char.IsNumber( FormMain.swVersion[index] ) )
                {
                    swVersion <<= 4;
                    swVersion += (UInt16)((UInt16)FormMain.swVersion[index] - (UInt16)48);
                }
            }
        }

        /// <summary>
        /// Reads the 8 bytes as four little-endian 16-bit words with word 0 most significant,
        /// shifts that 64-bit value left one bit and, when the bit shifted out of word 0 was set,
        /// XORs the polynomial in; src must hold at least 8 bytes.
        /// </summary>
        byte[] Poly64Shift( byte[] src, UInt16[] poly )
        {
            UInt16[] crc = new UInt16[4];
            crc[0] = (UInt16)((src[1] << 8) + src[0]);
            crc[1] = (UInt16)((src[3] << 8) + src[2]);
            crc[2] = (UInt16)((src[5] << 8) + src[4]);
            crc[3] = (UInt16)((src[7] << 8) + src[6]);

            // The top bit is captured before the shift because the shift discards it.
            UInt16 flag = (UInt16)(crc[0] & 0x8000);
            crc[0] <<= 1;
            // Each word takes the top bit of the next, less significant word as its new lowest
            // bit, carrying across the 16-bit boundaries.
            if ( ( crc[1] & 0x8000 ) != 0)
                crc[0]++;
            crc[1] <<= 1;
            if ((crc[2] & 0x8000) != 0)
                crc[1]++;
            crc[2] <<= 1;
            if ((crc[3] & 0x8000) != 0)
                crc[2]++;
            crc[3] <<= 1;
            if (flag != 0)
            {
                crc[0] ^= poly[0];
                crc[1] ^= poly[1];
                crc[2] ^= poly[2];
                crc[3] ^= poly[3];
            }
            // Writes the words back in the same little-endian, word-0-first layout they were read
            // in.
            byte[] dst = new byte[8];
            for ( int i = 0; i < 4; i++ )
            {
                dst[i << 1] = (byte)(crc[i] & 0xff);
                dst[(i << 1) + 1] = (byte)(crc[i] >> 8);
            }
            return dst;
        }

        /// <summary>
        /// Steps the same 64-bit layout the other way loopCount times: when the lowest bit is set
        /// the polynomial is XORed in first, then the value shifts right and that lowest bit
        /// re-enters as the top bit of word 0.
        /// </summary>
        byte[] Poly64RetroShift(byte[] src, UInt16[] poly, int loopCount)
        {
            UInt16[] crc = new UInt16[4];
            crc[0] = (UInt16)((src[1] << 8) + src[0]);
            crc[1] = (UInt16)((src[3] << 8) + src[2]);
            crc[2] = (UInt16)((src[5] << 8) + src[4]);
            crc[3] = (UInt16)((src[7] << 8) + src[6]);

            UInt16 flag;

            for ( int j = 0; j < loopCount; j++ )
            {
                // The flag is taken before the XOR and decides both whether the polynomial is
                // applied and whether bit 15 of word 0 is set after the shift.
                flag = (UInt16)(crc[3] & 1);
                if (flag != 0)
                {
                    crc[0] ^= poly[0];
                    crc[1] ^= poly[1];
                    crc[2] ^= poly[2];
                    crc[3] ^= poly[3];
                }
                crc[3] >>= 1;
                // Each word passes its lowest bit down into the top of the next, less significant
                // word before it is shifted itself.
                if ((crc[2] & 1) != 0)
                    crc[3] |= 0x8000;
                crc[2] >>= 1;
                if ((crc[1] & 1) != 0)
                    crc[2] |= 0x8000;
                crc[1] >>= 1;
                if ((crc[0] & 1) != 0)
                    crc[1] |= 0x8000;
                crc[0] >>= 1;
                if (flag != 0)
                    crc[0] |= 0x8000;
            }
            byte[] dst = new byte[8];
            for ( int i = 0; i < 4; i++ )
            {
                dst[i << 1] = (byte)(crc[i] & 0xff);
                dst[(i << 1) + 1] = (byte)(crc[i] >> 8);
            }
            return dst;
        }

        /// <summary>
        /// Sets pcId in priority order: a positive "dongle" override in the configuration, then
        /// 0xffff when the CE_NODONGLE key is already authorised, otherwise a value built from the
        /// identifier string.
        /// </summary>
        public void LoadDongleNumber( string ident )
        {
            int overrideNum = FormMain.mGenSetAccess.GetConfigInt("Installation", "dongle", 0);
            if ( overrideNum > 0 )
            {
                pcId = (UInt16)overrideNum;
            }
            else
            {
                // Depends on CE_NODONGLE having been loaded into Permissions before this call.
                if (Permissions.Authorised("CE_NODONGLE") != 0)
                {
                    pcId = 0xffff;
                }
                else
                {
                    // Takes the low nibble of each of the last four characters, the last character
                    // going into bits 0-3; "AB12" gives 2, 0x10, 0x200 and 0x1000, so 0x1212.
                    // Shorter strings fill fewer nibbles and an empty string gives 0.
                    int length = ident.Length - 1;
                    pcId = 0;
                    for (int i = 0; i < 4 && length >= 0; i++)
                    {
                        pcId |= (UInt16)((ident[length--] & 0x0f) << (i << 2));
                    }
                }
            }
        }

        /// <summary>
        /// Reports true when the saved code does not verify: an unknown type always fails, an
        /// original code is checked here, and an enhanced code is handed to Permissions.BadAuthHash
        /// with the serial and identifier.
        /// </summary>
        public bool BadAuthCode()
        {
            if ((AuthCodeType == AuthCodeVersions.AUTH_CODE_UNKNOWN))
                return true;
            if (AuthCodeType == AuthCodeVersions.ORIGINAL_AUTH_CODE)
            {
                int i;
                // Decodes the hex text into 8 bytes; fewer bytes would make the shift helper index
                // past the array, so they count as bad.
                byte[] src = TclInterpreter.Hex2Binary(savedAuthCode, 8, "00");
                if (src.Length < 8)
                    return true;
                // After 127 reverse steps, bytes 0-4 hold the payload and bytes 5-7 the check
                // bytes compared below.
                src = Poly64RetroShift(src, keyPoly, 127);
                // The digest covers identifier, product id, serial and the five payload bytes, in
                // that order; the same order is needed for the result to match.
                MD5 md5 = new MD5();
                md5.Init();
                md5.Update(pcId);
                md5.Update(productId);
                md5.Update(serialNum);
                md5.Update(src, 5);
                byte[] dst = md5.Final();
                bool fXprovider = true;
                // Only the first three digest bytes are compared, against payload bytes 5-7.
                for (i = 0; i < 3; i++)
                {
                    if (src[i + 5] != dst[i])
                    {
                        fXprovider = false;
                        break;
                    }
                }
                // When the check fails for the real identifier, the code is retried as one issued
                // for identifier 0xffff; only failing both makes it bad.
                if (!fXprovider)
                {
                    UInt16 xProviderDongle = 0xffff;
                    md5.Init();
                    md5.Update(xProviderDongle);
                    md5.Update(productId);
                    md5.Update(serialNum);
                    md5.Update(src, 5);
                    dst = md5.Final();
                    for (i = 0; i < 3; i++)
                    {
                        if (src[i + 5] != dst[i])
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                return Permissions.BadAuthHash(serialNum, pcId, savedAuthCode);
            }
            return false;
        }

        /// <summary>
        /// Accepts hex digits of either case and whitespace; any other character returns false, and
        /// an empty sequence returns true. Char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        bool IsHex(IEnumerable<char> chars)
        {
            bool isHex;
            foreach (var c in chars)
            {
                isHex = (Char.IsDigit(c)) ||
                        (c >= 'a' && c <= 'f') ||
                        (c >= 'A' && c <= 'F') ||
                        (Char.IsWhiteSpace(c));

                if (!isHex)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an enhanced code for the current serial and identifier and stores it as
        /// "AuthCodeNew" straight away.
        /// </summary>
        public void RegenerateAuthCode()
        {
            string authString = Permissions.AuthCodeGenerate(serialNum, pcId);
            FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authString, true);
        }

        /// <summary>
        /// Central decoder: classifies authString, fills permissions and the Permissions key store,
        /// checks expiry, and may replace authString (by ref) with a regenerated enhanced code for
        /// the caller to save. recordDate allows the last-good date to be written;
        /// fSerialDongleChange reports that the enhanced dictionary supplied a new serial or
        /// identifier.
        /// </summary>
        void CalculatePermissions(ref string authString, bool recordDate, ref bool fSerialDongleChange, bool fNewAuthorisation)
        {
            byte[] src = new byte[8];
            bool goodCtrlBoard = true;
            DateTime passExpiry = new DateTime();
            // A missing or short code gives only the base bit chosen by the "brand" setting and
            // returns early, leaving AuthCodeType, savedAuthCode and the key store untouched.
            if (authString == null || authString.Length < 8 )
            {
                if (FormMain.mGenSetAccess.GetConfigInt("Installation", "brand", 0) != 0)
                    permissions = CT_FIME_VERSION;
                else
                   permissions = CT_TERMINAL;
                return;
            }
            savedAuthCode = authString;

            if (savedAuthCode != "")
            {
                // Classification is by content alone: all-hex text is an original code, anything
                // else enhanced, whatever type the caller set beforehand.
                if (IsHex(savedAuthCode))
                {
                    AuthCodeType = AuthCodeVersions.ORIGINAL_AUTH_CODE;
                }
                else
                {
                    AuthCodeType = AuthCodeVersions.ENHANCED_AUTH_CODE;
                }
            }

            if (AuthCodeType != AuthCodeVersions.AUTH_CODE_UNKNOWN)
            {
                if (AuthCodeType == AuthCodeVersions.ENHANCED_AUTH_CODE)
                {
                    string stOut = "";
                    // Copies are passed by ref so the dictionary load can report a different
                    // serial or identifier without changing the fields until the flags are
                    // checked.
                    UInt32 TempSerialNum = serialNum;
                    UInt16 TempPCId = pcId;
                    try
                    {
                        Permissions.AuthDictionaryLoad( ref TempSerialNum, ref TempPCId, savedAuthCode, fNewAuthorisation);
                    }
                    catch (Exception )
                    {                      
                        // A failing load shows message 550 and marks the board bad, which skips
                        // the expiry checks and clears all permissions further down.
                        string message = FormMain.lang.GetMessage(550);
                        MessageBox.Show(message, "License Authorisation Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        goodCtrlBoard = false;
                    }

                    if (Permissions.fUnknown)
                    {
                        AuthControl = 1;
                    }
                    else
                    {
                        AuthControl = 0;
                    }

                    // On a serial or identifier change the new identifier is adopted, and a new
                    // serial is also written back to the configuration.
                    if (Permissions.fSerialChange || Permissions.fDongleChange)
                    {
                        pcId = TempPCId;
                        fSerialDongleChange = true;
                        if (TempSerialNum != serialNum)
                        {
                            serialNum = TempSerialNum;
                            int sn = (int)(serialNum >> 16);
                            // Saved as two four-digit parts, e.g. serial 786466 becomes
                            // "0012/0034", the format the constructor parses.
                            stOut = sn.ToString("0000") + "/" + ((int)(serialNum & 0xffff)).ToString("0000");
                            FormMain.mGenSetAccess.SetConfigString("Installation", "SerialNo", stOut, true);
                        }
                    }
                    else
                    {
                        fSerialDongleChange = false;
                    }

                    // The enhanced branch ORs into the existing permissions value rather than
                    // replacing it, then hands the caller a freshly generated code through
                    // authString.
                    if (goodCtrlBoard == true)
                    {
                        authString = Permissions.AuthCodeGenerate(serialNum, pcId);
                        permissions |= CE_NEW_CODE;
                        Permissions.AddSimpleAuthKey("CE_AUTHORISED", "1");
                    }
                }
                else
                {
                    // Original payload layout after the reverse shift: bytes 0-1 hold the expiry,
                    // bytes 2-4 the low 24 permission bits.
                    src = TclInterpreter.Hex2Binary(authString, 8, "00");
                    src = Poly64RetroShift(src, keyPoly, 127);
                    permissions = CE_AUTHORISED;    // Flags authCode has been checked
                    Permissions.AddSimpleAuthKey("CE_Authorised", "1");
                    // Bytes 2, 3 and 4 become bits 0-7, 8-15 and 16-23, so CT_NO_DONGLE (bit 23)
                    // and CE_NEW_CODE (bit 17) both come from byte 4.
                    permissions |= (UInt32)(src[2] & 0xff);
                    permissions |= ((UInt32)src[3] & 0xff) << 8;
                    permissions |= ((UInt32)src[4] & 0xff) << 16;
                }
                // Check for expiry and issue warnings
                if (goodCtrlBoard)
                {
                    DateTime currTime = DateTime.Now;

                    if (AuthCodeType == AuthCodeVersions.ENHANCED_AUTH_CODE)
                    {
                        bool fAllowGapSet = false;
                        // Enhanced codes carry their expiry in the dictionary; CheckExpiry fills
                        // passExpiry by ref.
                        Permissions.CheckExpiry("MasterExpiry", ref passExpiry, fAllowGapSet);
                    }
                    else
                    {
                        if (src[0] != 0xff || src[1] != 0xff)
                        {
                            // Dates are packed in the usual FAT-style layout: year is (src[1] >>
                            // 1) + 1980, month is bits 5-7 of src[0] with bit 0 of src[1] as bit
                            // 3, day is the low 5 bits of src[0]; src[0] = 0x21 with an even
                            // src[1] gives day 1, month 1. Out-of-range parts make the DateTime
                            // constructor throw.
                            passExpiry = new DateTime((src[1] >> 1) + 1980, src[0] >> 5 | (src[1] & 1) << 3, src[0] & 31);
                            Permissions.AddSimpleAuthKey("MasterExpiry", "1");
                            Permissions.AddExpiryDate("MasterExpiry", passExpiry.ToString("dd-MM-yy"));
                        }
                        else
                        {
                            // System never expires for original codes
                            passExpiry = GetLastGoodAuthDate();
                            // Bytes 0xFF 0xFF mean no expiry, so the date is set ten years past
                            // the last good check.
                            passExpiry = passExpiry.AddYears(10);
                            Permissions.AddSimpleAuthKey("MasterExpiry", "1");
                            Permissions.AddExpiryDate("MasterExpiry", "FFFF");
                        }
                    }

                    // Published before the roll-back check, which may replace it when the licence
                    // turns out expired.
                    FormMain.expiryDate = passExpiry;
                    if (currTime > passExpiry )
                    {
                        permissions |= CE_EXPIRED;  // Expired control board
                        Permissions.AddSimpleAuthKey("CE_EXPIRED", "1");
                    }
                    else
                    {
                        Permissions.AddSimpleAuthKey("CE_EXPIRED", "0");
                        // Warns when expiry falls within two months of now.
                        if (currTime.AddMonths(2) > passExpiry)
                        {
                            permissions |= CE_WARNING;  // Expiry warning - 2 months
                            Permissions.AddSimpleAuthKey("CE_WARNING", "1");
                        }
                        else
                        {
                            Permissions.AddSimpleAuthKey("CE_WARNING", "0");
                        }
                    }

                    // Roll-back check: a last-good date later than the current clock counts as
                    // expiry. With no saved date the helper returns five days ahead when a
                    // "version" entry exists, so that case also fails here.
                    if (Permissions.Authorised("CE_EXPIRED") == 0)
                    {
                        DateTime lastCheck = GetLastGoodAuthDate();
                        if (lastCheck.CompareTo(currTime) > 0)
                        {
                            permissions |= CE_EXPIRED;  // Expired control board
                            Permissions.AddSimpleAuthKey("CE_EXPIRED", "1");
                            MessageBox.Show("PC Clock Anomaly or Security Violation Detected\r\nThe licence must be assumed to have expired.", "License Authorisation Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (recordDate)
                        {
                            // The current time is saved only when the licence is not expired and
                            // the caller allows it.
                            SaveGoodAuthDate(currTime);
                        }
                    }
                    else
                    {
                        DateTime lastCheck = GetLastGoodAuthDate();
                        // For an expired licence the displayed date becomes ten years past the
                        // last good check.
                        FormMain.expiryDate = lastCheck.AddYears(10);
                    }
                    // Only verified original codes reach the bit mapping; enhanced codes already
                    // hold their feature keys in the dictionary.
                    if (AuthCodeType == AuthCodeVersions.ORIGINAL_AUTH_CODE &&
                        (permissions & CEnabler.CE_AUTHORISED) != 0)
                    {
                        if ((permissions & CT_NO_DONGLE) != 0)
                        {
                            Permissions.AddSimpleAuthKey("CE_NODONGLE", "1");
                        }
                        // With CE_NEW_CODE set, the low bits are read as packed fields and rebuilt
                        // into CT_ bits; the upper 0xff800000 range, including CE_AUTHORISED and
                        // CT_NO_DONGLE, is kept as is.
                        if ((permissions & CEnabler.CE_NEW_CODE) != 0)
                        {
                            uint perms = permissions & 0xff800000;
                            // Bits 0-1 choose one of four feature bundles; e.g. raw value 1 adds
                            // CE_CAT, CE_HOST_SIM and CE_MANAGER.
                            uint itest = permissions & 3;
                            switch (itest)
                            {
                                case 0:
                                    perms |= CT_TERMINAL;
                                    Permissions.AddSimpleAuthKey("CE_CPT", "1");
                                    break;
                                case 1:
                                    perms |= CT_CAT | CT_HOST_SIM | CT_MANAGER;
                                    Permissions.AddSimpleAuthKey("CE_CAT", "1");
                                    Permissions.AddSimpleAuthKey("CE_HOST_SIM", "1");
                                    Permissions.AddSimpleAuthKey("CE_MANAGER", "1");
                                    break;
                                case 2:
                                    perms |= CT_FIME_VERSION;
                                    Permissions.AddSimpleAuthKey("CE_FIMEVERSION", "1");
                                    break;
                                case 3:
                                    perms |= CT_FIME_VERSION | CT_FIME_LAB_TESTS | CT_MC_CPV | CT_F_CPV;
                                    Permissions.AddSimpleAuthKey("CE_FIMEVERSION", "1");
                                    Permissions.AddSimpleAuthKey("CE_FIME_LAB_TESTS", "1");
                                    Permissions.AddSimpleAuthKey("CE_MC_CPV", "1");
                                    Permissions.AddSimpleAuthKey("CE_F_CPV", "1");
                                    break;
                                default:
                                    break;
                            }
                            // Bits 2-3: 1 adds host simulation, 2 adds quick check, 3 adds both;
                            // raw low bits 0x0D thus give bundle 1 plus both of these.
                            itest = (permissions >> 2) & 3;
                            if (itest == 1)
                            {
                                perms |= CT_HOST_SIM;
                                Permissions.AddSimpleAuthKey("CE_HOST_SIM", "1");
                            }
                            else
                            {
                                if (itest >= 2)
                                {
                                    if (itest == 3)
                                    {
                                        perms |= CT_QUICK_CHECK | CT_HOST_SIM;
                                        Permissions.AddSimpleAuthKey("CE_QC", "1");
                                        Permissions.AddSimpleAuthKey("CE_HOST_SIM", "1");
                                    }
                                    else
                                    {
                                        perms |= CT_QUICK_CHECK;
                                        Permissions.AddSimpleAuthKey("CE_QC", "1");
                                    }
                                }
                            }
                            // Bits 4-5: 1 sets CT_NO_CONTACT, 2 sets CT_CONTACTLESS, 3 sets
                            // CT_CONTACTLESS and CT_MOBILE.
                            itest = (permissions >> 4) & 3;
                            if (itest == 1)
                            {
                                perms |= CT_NO_CONTACT;
                                Permissions.AddSimpleAuthKey("CE_NO_CONTACT", "1");
                            }
                            else if (itest >= 2)
                                {
                                if (itest == 3)
                                {
                                    perms |= CT_CONTACTLESS | CT_MOBILE;
                                    Permissions.AddSimpleAuthKey("CE_CONTACTLESS", "1");
                                    Permissions.AddSimpleAuthKey("CE_MOBILE", "1");
                                }
                                else
                                {
                                    perms |= CT_CONTACTLESS;
                                    Permissions.AddSimpleAuthKey("CE_CONTACTLESS", "1");
                                }
                            }
                            // Bits 6 through 16 are single flags, each mapped to one or two CT_
                            // bits and matching keys.
                            if ((permissions & 64) != 0)
                            {
                                perms |= CT_CARD_SIM;
                                Permissions.AddSimpleAuthKey("CE_CARD_SIM", "1");
                            }
                            if ((permissions & 128) != 0)
                            {
                                perms |= CT_CARD_LOGIN;
                                Permissions.AddSimpleAuthKey("CE_CARD_LOGIN", "1");
                            }
                            if ((permissions & 256) != 0)
                            {
                                perms |= CT_COUNT_TESTS;
                                Permissions.AddSimpleAuthKey("CE_COUNT_TESTS", "1");
                            }
                            if ((permissions & 512) != 0)
                            {
                                perms |= CT_NET_MASTERCARD;
                                Permissions.AddSimpleAuthKey("CE_PURE", "1");
                            }
                            if ((permissions & 1024) != 0)
                            {
                                perms |= CT_VALUE_CARD;
                                Permissions.AddSimpleAuthKey("CE_MC_CPV", "1");
                                // The 0x400 bit is added only when the 0x40000 bit was already set
                                // by the bundle field above, so this test depends on that order.
                                if ((perms & CT_FIME_VERSION) != 0)
                                {
                                    perms |= CT_FOPS;
                                    Permissions.AddSimpleAuthKey("CE_F_CPV", "1");
                                }
                            }
                            if ((permissions & 2048) != 0)
                            {
                                perms |= CT_VALUE_CARD | CT_FOPS;
                                Permissions.AddSimpleAuthKey("CE_MC_CPV", "1");
                                Permissions.AddSimpleAuthKey("CE_F_CPV", "1");
                            }
                            if ((permissions & 4096) != 0)
                            {
                                perms |= CT_GCCPVR;
                                Permissions.AddSimpleAuthKey("CE_GCCPVR", "1");
                            }
                            if ((permissions & 8192) != 0)
                            {
                                perms |= CT_GCCPVR | CT_VEPAR;
                                Permissions.AddSimpleAuthKey("CE_GCCPVR", "1");
                                Permissions.AddSimpleAuthKey("CE_VEPAR", "1");
                            }
                            if ((permissions & 16384) != 0)
                            {
                                perms |= CT_EFTPOS_DOMESTIC;
                                Permissions.AddSimpleAuthKey("CE_EFTPOS", "1");
                            }
                            if ((permissions & 32768) != 0)
                            {
                                perms |= CT_NETS_DOMESTIC;
                                Permissions.AddSimpleAuthKey("CE_NETS", "1");
                            }
                            if ((permissions & 65536) != 0)
                            {
                                perms |= CT_DPAS;
                                Permissions.AddSimpleAuthKey("CE_DPAS", "1");
                            }
                            // Bits 13-16, 18 and 19 of the raw value (mask 0x000DE000) are also
                            // copied straight through; bit 17, CE_NEW_CODE, is not.
                            perms |= permissions & 0x000DE000;
                            permissions = perms;
                        }
                        else
                        {
                            // Without CE_NEW_CODE the low bits already are CT_ bits; they are
                            // mirrored into keys, quick check is always added, and three bits are
                            // derived from keys or other bits.
                            ProcessOriginalV4Code(permissions);
                            permissions |= CT_QUICK_CHECK;
                            Permissions.AddSimpleAuthKey("CE_QC", "1");
                            if (Permissions.Authorised("CE_CAT") != 0)
                            {
                                permissions |= CT_HOST_SIM;
                                Permissions.AddSimpleAuthKey("CE_HOST_SIM", "1");
                            }
                            if (Permissions.Authorised("CE_VEPAR") != 0)
                            {
                                permissions |= CT_GCCPVR;
                                Permissions.AddSimpleAuthKey("CE_GCCPVR", "1");
                            }
                            // Both bits must be present, so the 0x400 bit is derived only when the
                            // 0x40000 and 0x8 bits are both set.
                            if ((permissions & (CT_FIME_VERSION | CT_MC_CPV)) == (CT_FIME_VERSION | CT_MC_CPV))
                            {
                                permissions |= CT_FOPS;
                                Permissions.AddSimpleAuthKey("CE_F_CPV", "1");
                            }
                        }
                    }
                    // if original code we must regenerate the new authCode unless there
                    //      is a significant error
                    if (AuthCodeType == AuthCodeVersions.ORIGINAL_AUTH_CODE)
                    {
                        // Builds the enhanced dictionary from the old value and returns a
                        // regenerated enhanced code through authString, which callers may then
                        // save under "AuthCodeNew".
                        Permissions.GenerateFromOldAuthValue();
                        authString = Permissions.AuthCodeGenerate(serialNum, pcId);
                    }
                }
                else
                {
                   // A failed dictionary load leaves no permissions at all.
                   permissions = 0;
                   Permissions.Clear();
                   Permissions.SetOldAuthValue(permissions);
                }
            }
            else
            {
                permissions = 0;
                Permissions.Clear();
                Permissions.SetOldAuthValue(permissions);
            }

        }

        /// <summary>
        /// Mirrors each CT_ bit of an old-style value into its key in Permissions; it only adds
        /// keys and never changes the permissions field. Bits without a test here, such as 0x10000,
        /// produce no key.
        /// </summary>
        public void ProcessOriginalV4Code(uint OldPermissions)
        {
            if ((OldPermissions & (uint)CT_GCCPVR) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_GCCPVR", "1");
            }
            if ((OldPermissions & (uint)CT_CONTACTLESS) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CONTACTLESS", "1");
            }
            if ((OldPermissions & (uint)CT_CARD_SIM) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CARD_SIM", "1");
            }
            // Bit 0x8 is shared with CT_VALUE_CARD, so either meaning yields CE_MC_CPV.
            if ((OldPermissions & (uint)CT_MC_CPV) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_MC_CPV", "1");
            }
            if ((OldPermissions & (uint)CT_HOST_SIM) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_HOST_SIM", "1");
            }
            if ((OldPermissions & (uint)CT_MANAGER) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_MANAGER", "1");
            }
            if ((OldPermissions & (uint)CT_NO_CONTACT) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_NO_CONTACT", "1");
            }
            if ((OldPermissions & (uint)CT_CARD_LOGIN) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CARD_LOGIN", "1");
            }
            if ((OldPermissions & (uint)CT_COUNT_TESTS) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_COUNT_TESTS", "1");
            }
            if ((OldPermissions & (uint)CT_FIME_LAB_TESTS) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_FIME_LAB_TESTS", "1");
            }
            if ((OldPermissions & (uint)CT_F_CPV) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_F_CPV", "1");
            }
            if ((OldPermissions & (uint)CT_MOBILE) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_MOBILE", "1");
            }
            if ((OldPermissions & (uint)CT_NET_MASTERCARD) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_PURE", "1");
            }
            // Bit 0x8000 is also CT_NETS_DOMESTIC, but here it maps only to CE_EFTPOS.
            if ((OldPermissions & (uint)CT_V4_EFTPOS) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_EFTPOS", "1");
            }
            if ((OldPermissions & (uint)CT_FIME_VERSION) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_FIMEVERSION", "1");
            }
            if ((OldPermissions & (uint)CT_TERMINAL) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CPT", "1");
            }
            if ((OldPermissions & (uint)CT_CAT) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CAT", "1");
            }
            if ((OldPermissions & (uint)CT_CPT_LITE) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_CPT_LITE", "1");
            }
            if ((OldPermissions & (uint)CT_NO_DONGLE) != 0)
            {
                Permissions.AddSimpleAuthKey("CE_NODONGLE", "1");
            }
        }

        /// <summary>
        /// Builds the installation code shown in the authorisation dialogs: an 8-byte identity
        /// block shifted once through the polynomial, two version bytes and the packed script
        /// version, as uppercase hex in space-separated groups of four.
        /// </summary>
        public string GetInstallationCode()
        {
            int i, j;
            byte[] idSrc = new byte[8];
            // Layout is little-endian: identifier in bytes 0-1, serial in 2-5, product id in 6-7.
            idSrc[0] = (byte)(pcId & 0xff);
            idSrc[1] = (byte)((pcId >> 8) & 0xff);
            idSrc[2] = (byte)(serialNum & 0xff);
            idSrc[3] = (byte)((serialNum >> 8) & 0xff);
            idSrc[4] = (byte)((serialNum >> 16) & 0xff);
            idSrc[5] = (byte)((serialNum >> 24) & 0xff);
            idSrc[6] = (byte)(productId & 0xff);
            idSrc[7] = (byte)((productId >> 8) & 0xff);


            // Test this to see if it's an original authCode licence
            byte idIndex = 0;
            string stTest = FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCodeNew", "");
            // No stored "AuthCodeNew" sets bit 7 of the second version byte, marking an
            // installation still on an original code.
            if (stTest == "")
            {
                idIndex = 1;
            }

            byte[] idDst = Poly64Shift(idSrc, keyPoly);
            // 36 bytes hold the 8 shifted bytes, 2 version bytes and up to 26 script-version
            // bytes, i.e. versions of up to 51 characters.
            byte[] bufInsCode = new byte[36];
            for (i = 0; i < idDst.Length; i++)
            {
                bufInsCode[i] = idDst[i];
            }
            bufInsCode[i++] = (byte)(swVersion & 0xff);
            // Keeps only bits 8-11 of the packed version, leaving bit 7 free for the original-code
            // marker.
            bufInsCode[i++] = (byte)(((swVersion >> 8) & 0x0f) | ((idIndex & 1) << 7));
            string testsVersion = FormMain.currentInstance.scriptVersions.GetVersion("EMV");
            byte tempByte;
            if (testsVersion.Length > 0)
            {
                // The first character of the script version becomes 0xA0 plus its digit; later
                // characters are packed two per byte with '.' as nibble 0xF and a lone last
                // character padded with nibble 0xE. "4.3.1" gives A4 F3 F1; "4.31" gives A4 F3 1E.
                bufInsCode[i++] = (byte)(0xa0 + (testsVersion[0] - '0'));
                j = 1;
                while (j < testsVersion.Length)
                {
                    tempByte = (byte)(testsVersion[j] == '.' ? 0xf0 : ((testsVersion[j] - '0') << 4));
                    if (++j < testsVersion.Length)
                    {
                        tempByte += (byte)(testsVersion[j] == '.' ? 0xf : (testsVersion[j] - '0'));
                        j++;
                    }
                    else
                    {
                        tempByte += 14;
                    }
                    bufInsCode[i++] = tempByte;
                }
            }
            string insCode = Utilities.MakeHexString(bufInsCode, i, false);
            string stOut = "";
            i = 0;
            // Inserts a space after every fourth hex character; the hex length is twice the byte
            // count, so with an even byte count the result ends with a space (12 bytes give six
            // groups, each followed by a space).
            while (i < insCode.Length)
            {
                stOut = stOut + insCode[i];
                if (0 == (++i & 3))
                {
                    stOut = stOut + ' ';
                }
            }
            return stOut;
        }

        /// <summary>
        /// Silent start-up check: decodes the stored code without dialogs and without saving the
        /// last-good date, then returns the combined flags held by Permissions rather than the
        /// permissions field.
        /// </summary>
        public uint GetConfiguration()
        {
            string authCode = "";
            bool refresh = false;

            authCode = FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCodeNew", "");
            // Falls back to the original code key; the type is then left for CalculatePermissions
            // to classify by content.
            if (authCode == "")
            {
                // Old authCode
                authCode = FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCode", "");
            }
            else
            {
                AuthCodeType = AuthCodeVersions.ENHANCED_AUTH_CODE;
            }
            CalculatePermissions(ref authCode, false, ref refresh, false);

            return Permissions.authorisations;
        }

        /// <summary>
        /// Interactive check: decodes the stored code, and when it is bad, expired or near expiry
        /// shows a licence dialog to collect a new one, then validates and saves it. res becomes 1
        /// when the CE_COUNT_TESTS authorisation flips during the recalculation. Returns the
        /// permissions field.
        /// </summary>
        public uint DoAuthorisation(bool ignoreWarning, ref int res)
        {
            bool refresh = false;
            string authCode = string.Empty;
            string installationCode = string.Empty;
            int itests = 0;
            int itestsNew = 0;
            bool newAuthorised = false;
            bool authPresent = false;

            res = 0;
            // Does authCode exist?
            authCode = FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCodeNew", "");
            if (authCode == "")
            {
                // Old authCode
                authCode = FormMain.mGenSetAccess.GetConfigString("Installation", "AuthCode", "");
                if (authCode != "")
                    authPresent = true;
                AuthCodeType = AuthCodeVersions.ORIGINAL_AUTH_CODE;
            }
            else
            {
                authPresent = true;
                AuthCodeType = AuthCodeVersions.ENHANCED_AUTH_CODE;
            }

            // Stored before decoding so BadAuthCode can verify it even when CalculatePermissions
            // returns early on a short code.
            savedAuthCode = authCode;
            int LocalMessageIndex = 0;
            CalculatePermissions(ref authCode, !ignoreWarning, ref refresh, false);
            // Picks the message: 351 for no code, 581 for a bad code that is present, 350 for
            // expired, 349 for a warning the caller did not ask to ignore. A zero index skips the
            // dialogs.
            if (BadAuthCode())
            {
                LocalMessageIndex = 351;
                if (authPresent)
                    LocalMessageIndex = 581;
            }
            else if (Permissions.Authorised("CE_EXPIRED") != 0)
            {
                LocalMessageIndex = 350;
            }
            else if (Permissions.Authorised("CE_WARNING") != 0 && !ignoreWarning)
            {
                LocalMessageIndex = 349;
            }

            if (LocalMessageIndex != 0)
            {
                DialogResult res1;
                installationCode = GetInstallationCode();

                // Disposes one open authorisation screen, if any, so a second does not appear on
                // top.
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType() == typeof(FormAuthScreen))
                    {
                        form.Dispose();
                        break;
                    }
                }

                bool useVA_compact = false;
                // When the package exists, a licence form and a confirmation box must both be
                // accepted before the code request form appears; otherwise the single
                // authorisation screen is used. A cancel at any step leaves res1 not OK.
                if (FormPackageLibrary.VerifySuperPackage(FormMain.m_sAppPath + "\\super")) // if the package exists
                {
                    useVA_compact = true;
                    FormLicense form = new FormLicense(installationCode, LocalMessageIndex);
                    if ((res1 = form.ShowDialog()) == DialogResult.OK)
                        if (MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex), FormMain.lang.GetMessage(571)) == DialogResult.OK)
                        {
                            FormAuthCodeRequest form1 = new FormAuthCodeRequest(installationCode, LocalMessageIndex);
                            if ((res1 = form1.ShowDialog()) == DialogResult.OK)
                                authCode = form1.GetAuthCode();
                        }
                }
                else
                {
                    FormAuthScreen form = new FormAuthScreen(installationCode, LocalMessageIndex);
                    if ((res1 = form.ShowDialog()) == DialogResult.OK)
                        authCode = form.GetAuthCode();
                }

                // Cancelling keeps current permissions only while the warning flag is set, i.e.
                // the licence still runs; otherwise everything is cleared.
                if (res1 != DialogResult.OK)
                {
                    if (Permissions.Authorised("CE_WARNING") == 0)
                    {
                        LocalMessageIndex = 349;
                        permissions = 0;
                        Permissions.Clear();
                        Permissions.SetOldAuthValue(permissions);
                    }
                }
                else
                {
                    // reinitialise message Index
                    LocalMessageIndex = 0;
                    if (authCode != string.Empty)
                    {
                        itests = Permissions.Authorised("CE_COUNT_TESTS");
                        CalculatePermissions(ref authCode, !ignoreWarning, ref refresh, true);
                        itestsNew = Permissions.Authorised("CE_COUNT_TESTS");

                        // A change in either direction of the count-tests authorisation marks the
                        // result as a new authorisation.
                        if ((itests == 0 && itestsNew == 1)
                            || (itests == 1 && itestsNew == 0))
                            newAuthorised = true;

                        // A serial or identifier change reported by the dictionary load saves the
                        // regenerated code without the BadAuthCode check used below.
                        if (refresh)
                        {
                            if (newAuthorised)
                                res = 1;
                            FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
                        }
                        else if ((Permissions.Authorised("CE_AUTHORISED") != 0) && (BadAuthCode() == false))
                        {
                            if (newAuthorised)
                                res = 1;
                            FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
                        }
                        else
                        {
                            permissions = 0;
                            Permissions.Clear();
                            Permissions.SetOldAuthValue(permissions);
                        }
                    }
                    else
                    {
                        permissions = 0;
                        Permissions.Clear();
                        Permissions.SetOldAuthValue(permissions);
                    }
                }
                // After the dialogs, an empty code with the package present reports 566; expiry
                // reports 350, or 354 when the dialog was cancelled; lack of authorisation reports
                // 550. Each clears permissions first.
                if (authCode == string.Empty
                      && useVA_compact == true)
                {
                    LocalMessageIndex = 566;
                    Permissions.Clear();
                    MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                    "Authorisation Failure",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Permissions.Authorised("CE_EXPIRED") != 0)
                {
                    LocalMessageIndex = 350;
                    if (res1 == DialogResult.Cancel)
                        LocalMessageIndex = 354;
                    Permissions.Clear();
                    MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                    "Authorisation Failure",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Permissions.Authorised("CE_AUTHORISED") == 0)
                {
                    LocalMessageIndex = 550;
                    Permissions.Clear();
                    MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                    "Authorisation Failure",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (AuthCodeType == AuthCodeVersions.ORIGINAL_AUTH_CODE)
            {
                UInt32 TempSerialNum = serialNum;
                UInt16 TempPCId = pcId;

                if (newAuthorised)
                    res = 1;
                FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
                Permissions.AuthDictionaryLoad( ref TempSerialNum, ref TempPCId, authCode, false);
                AuthCodeType = AuthCodeVersions.ENHANCED_AUTH_CODE;
            }
            else
            {
                // For enhanced codes the regenerated code is saved only when Permissions requests
                // it, with message 508 first if the state is also unknown.
                if (Permissions.fUnknown && Permissions.fForceCodeRegenerate)
                {
                    MessageBox.Show(FormMain.lang.GetMessage(508),
                        "Authorisation Issue",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (Permissions.fForceCodeRegenerate)
                {
                    if (newAuthorised)
                        res = 1;
                    FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
                }
            }
            return permissions;
        }
        /// <summary>
        /// Always asks for a new code through the authorisation screen. Returns CE_CANCELLED when
        /// cancelled, 0 when the code fails, and the permissions field otherwise; res is set as in
        /// DoAuthorisation.
        /// </summary>
        public uint NewAuthorisation(ref int res)
        {
            bool refresh = false;
            int itests = 0;
            int itestsNew = 0;
            bool newAuthorised = false;

            res = 0;



            string installationCode = GetInstallationCode();

            FormAuthScreen form = new FormAuthScreen(installationCode, 0);
            if (form.ShowDialog() == DialogResult.OK)
            {
                // The installationCode variable is reused to hold the entered code, which
                // CalculatePermissions may replace with a regenerated one.
                installationCode = form.GetAuthCode();
                itests = Permissions.Authorised("CE_COUNT_TESTS");
                CalculatePermissions(ref installationCode, true, ref refresh, true);
                itestsNew = Permissions.Authorised("CE_COUNT_TESTS");

                if ((itests == 0 && itestsNew == 1)
                    || (itests == 1 && itestsNew == 0))
                    newAuthorised = true;

                if (refresh)
                {
                    if (newAuthorised)
                        res = 1;
                    FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", installationCode, true);
                    return permissions;
                }
                if ((Permissions.Authorised("CE_AUTHORISED") != 0) && (BadAuthCode() == false))
                {
                    if (newAuthorised)
                        res = 1;
                    // A code is not saved while AuthControl is 1, i.e. after an unknown-state
                    // dictionary load.
                    if (AuthControl != 1)
                    {
                        FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", installationCode, true);
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return CE_CANCELLED;
            }
            return permissions;
        }
        /// <summary>
        /// Applies a code supplied by the caller without a dialog, saving it under "AuthCodeNew"
        /// only when fSaveGenSet is true. Returns true only for the authorised path without a
        /// serial or identifier change; the change path saves but returns false.
        /// </summary>
        public bool ProcessAuthCode( string authCode, bool ignoreWarning, ref int res, bool fSaveGenSet = true)
        {
            bool refresh = false;
            bool newAuthorised = false;
            int LocalMessageIndex = 0;
            int itests = 0;
            int itestsNew = 0;
            bool newAuthCode = false;

            res = 0;

            itests = Permissions.Authorised("CE_COUNT_TESTS");
            CalculatePermissions(ref authCode, !ignoreWarning, ref refresh, true);
            itestsNew = Permissions.Authorised("CE_COUNT_TESTS");

            // The check is taken once, right after decoding, and the same result is used for both
            // the save decision and the message choice.
            bool authChk = BadAuthCode();

            if ((itests == 0 && itestsNew == 1)
                || (itests == 1 && itestsNew == 0))
                newAuthorised = true;

            if (refresh)
            {
                        if (newAuthorised)
                            res = 1;
                        if (fSaveGenSet)
                            FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
            }
            else if ((Permissions.Authorised("CE_AUTHORISED") != 0) && (authChk == false))
            {
                newAuthCode = true;
                if (newAuthorised)
                    res = 1;
                if (fSaveGenSet)
                    FormMain.mGenSetAccess.SetConfigString("Installation", "AuthCodeNew", authCode, true);
            } 
            else
            {
                        permissions = 0;
                        Permissions.Clear();
                        Permissions.SetOldAuthValue(permissions);
            }

            // A verified code can still fail as expired (350) or unauthorised (550); an unverified
            // code always reports 550. Each failure message follows clearing permissions where
            // shown.
            if (authChk == false)
            {
                if (Permissions.Authorised("CE_EXPIRED") != 0)
                {
                    LocalMessageIndex = 350;
                    Permissions.Clear();

                    FormMain.lang.GetMessage(LocalMessageIndex);

                    MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                    "Authorisation Failure",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Permissions.Authorised("CE_AUTHORISED") == 0)
                {
                    LocalMessageIndex = 550;
                    Permissions.Clear();
                    MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                    "Authorisation Failure",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                        LocalMessageIndex = 550;
                        MessageBox.Show(FormMain.lang.GetMessage(LocalMessageIndex),
                        "Authorisation Failure",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
     
            return newAuthCode;
        }

        /////////////////////////////////////////////////////////////////
        // Get the date/time when a valid dongle and authCode were last
        //      detected.
        /////////////////////////////////////////////////////////////////
        private DateTime GetLastGoodAuthDate()
        {
            // The last good date is stored DES-encrypted as hex under "AutoSaveHashKey", written
            // by SaveGoodAuthDate.
            string stSaved = FormMain.mGenSetAccess.GetConfigString("GENERAL", "AutoSaveHashKey", "");

            if ( stSaved.Length == 0 )
            {
                // Check for any evidence that this is a new install or not
                if (FormMain.mGenSetAccess.GetConfigString("Installation", "version", "").Length == 0)
                {
                    return DateTime.Now - new TimeSpan(5, 0, 0, 0);
                }
                return DateTime.Now + new TimeSpan( 5, 0, 0, 0 );
            }
            byte[] IVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] inBytes = TclInterpreter.Hex2Binary( stSaved, 0, "00" );
            byte[] outBytes = new byte[16];
            FormMain.crypt.Des( inBytes, out outBytes, IVector, Crypto.DESFlags.DES_DECRYPT );
            // Byte 2 must match the pattern byte written on save; a wrong length or mismatch is
            // treated like tampering and yields a future date.
            if ( outBytes.Length != 16 || outBytes[2] != 86 )
            {
                return DateTime.Now + new TimeSpan( 5, 0, 0, 0 );
            }
            // Bytes 8-15 form a little-endian 64-bit value restored with DateTime.FromBinary, the
            // inverse of the ToBinary call on save.
            Int64 saveTime = ( outBytes[8] & 0xff );
            saveTime += ( (Int64)(outBytes[9] & 0xff) << 8 );
            saveTime += ( (Int64)(outBytes[10] & 0xff) << 16 );
            saveTime += ( (Int64)(outBytes[11] & 0xff) << 24 );
            saveTime += ( (Int64)(outBytes[12] & 0xff) << 32 );
            saveTime += ( (Int64)(outBytes[13] & 0xff) << 40 );
            saveTime += ( (Int64)(outBytes[14] & 0xff) << 48 );
            saveTime += ( (Int64)(outBytes[15] & 0xff) << 56 );

            DateTime  ret = DateTime.FromBinary( saveTime );

            return ret;
        }

        /////////////////////////////////////////////////////////////////
        // Save date/time alongside pattern to indicate something is valid
        // Pattern  56 a4 56 a4 56 a4 56 a4
        /////////////////////////////////////////////////////////////////
        private void SaveGoodAuthDate(DateTime now)
        {
            int i;
            byte[] IVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            Int64 saveTest = now.ToBinary();
            byte[] outBytes = new byte[16];
            // The first 8 bytes alternate 86 and 0xa4, which the reader partly checks after
            // decrypting.
            outBytes[0] = outBytes[2] = outBytes[4] = outBytes[6] = 86;
            outBytes[1] = outBytes[3] = outBytes[5] = outBytes[7] = 0xa4;

            // The binary date goes into bytes 8-15, lowest byte first, matching the reader's
            // reassembly.
            for ( i = 8; i < 16; i++ )
            {
                outBytes[i] = (byte)(saveTest & 0xff);
                saveTest >>= 8;
            }
            byte[] inBytes = new byte[16];
            FormMain.crypt.Des( outBytes, out inBytes, IVector, Crypto.DESFlags.DES_ENCRYPT );
            string htest = string.Empty;
            // Produces 32 uppercase hex digits, which the reader decodes back into 16 bytes.
            for ( i = 0; i < 16; i++ )
            {
                htest += string.Format("{0:X2}", inBytes[i]);
            }
            FormMain.mGenSetAccess.SetConfigString("GENERAL", "AutoSaveHashKey", htest, false);
            // Also writes "version", so a later missing hash is treated as tampering rather than a
            // new install.
            FormMain.mGenSetAccess.SetConfigString("Installation", "version", FormMain.swVersion, true);
        }
    }
}
