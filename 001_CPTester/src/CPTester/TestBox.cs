/*
 * Manages a hardware dongle through a card reader and reads and edits plain-text default-value and
 * DES key files. CDongleProtection sends command byte arrays to the dongle and keeps a date
 * counter on it, packed as 7 bits of two-digit year, 4 bits of month and 5 bits of day. It
 * compares that counter with the PC date and can reset or rewrite it. Each write carries an 8-byte
 * MAC built from two-key triple-DES steps over key fields the methods share. BackDoor runs a
 * challenge and response through a dialog. CDefaultValues loads a "header - value" file once and
 * answers lookups, and DesKeySet reads, appends, replaces and deletes space-separated key lines
 * identified by their first word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;


namespace CPTester
{

    /// <summary>
    /// Key buffers, the serial and the operation counter live in fields, so a method that reads
    /// them depends on an earlier method having filled them: MakeDongle needs serial from
    /// DoConnectionAction, and SetCounterToZero overwrites both session keys before using them.
    /// </summary>
    class CDongleProtection
    {
        /// <summary>
        /// Every dongle command goes through this reader's DongleAPDU, which returns the response
        /// bytes; the methods here treat the last two bytes as a status word.
        /// </summary>
        private CCardReader _dongledReader;
        private Crypto crypt;
        /// <summary>
        /// Used only by MakeDongle, which re-keys it from serial characters before each use.
        /// </summary>
        private CP88Dongle enigma;

        /// <summary>
        /// Each key pair is used as encrypt with A, decrypt with B, encrypt with A (two-key triple
        /// DES); swapping A and B gives different MACs.
        /// </summary>
        private byte[] masterKeyA;
        private byte[] masterKeyB;
        private byte[] sessionKeyA;
        private byte[] sessionKeyB;
        private byte[] macKeyA;
        private byte[] macKeyB;
        /// <summary>
        /// Built one character per response byte; MakeDongle indexes characters 0 to 7, so it must
        /// hold at least eight.
        /// </summary>
        private string serial;
        /// <summary>
        /// Big-endian 32-bit value from the first four bytes of the select response;
        /// SetCounterToZero turns it into the session-key input.
        /// </summary>
        private int opCounter;

        /// <summary>
        /// Hex text that HexToByte turns into the 8-byte single-DES key used by Encrypt and
        /// Decrypt; it must stay 16 hex digits for a 64-bit key.
        /// </summary>
        private string keyT = "0123456789ABCDEF";

    /// <summary>
    /// Allocates every 8-byte key buffer, so the Des calls below always get arrays of the expected
    /// size, even before the session keys have been derived.
    /// </summary>
    public CDongleProtection(CCardReader dongledReader)
    {
        _dongledReader = dongledReader;
        crypt = new Crypto("");
        enigma = new CP88Dongle(1234);

        masterKeyA = new byte[8];
        masterKeyB = new byte[8];
        sessionKeyA = new byte[8];
        sessionKeyB = new byte[8];
        macKeyA = new byte[8];
        macKeyB = new byte[8];

        // Every MAC computed by SetCounterToZero and SetCounter depends on the bytes set here for
        // both master key halves and both MAC key halves.
        masterKeyA[0] = (byte)0x00;
        masterKeyA[1] = (byte)0x00;
        masterKeyA[2] = (byte)0x00;
        masterKeyA[3] = (byte)0x00;
        masterKeyA[4] = (byte)0x00;
        masterKeyA[5] = (byte)0x00;
        masterKeyA[6] = (byte)0x00;
        masterKeyA[7] = (byte)0x00;

        masterKeyB[0] = (byte)0x00;
        masterKeyB[1] = (byte)0x00;
        masterKeyB[2] = (byte)0x00;
        masterKeyB[3] = (byte)0x00;
        masterKeyB[4] = (byte)0x00;
        masterKeyB[5] = (byte)0x00;
        masterKeyB[6] = (byte)0x00;
        masterKeyB[7] = (byte)0x00;

        macKeyA[0] = (byte)0x00;
        macKeyA[1] = (byte)0x00;
        macKeyA[2] = (byte)0x00;
        macKeyA[3] = (byte)0x00;
        macKeyA[4] = (byte)0x00;
        macKeyA[5] = (byte)0x00;
        macKeyA[6] = (byte)0x00;
        macKeyA[7] = (byte)0x00;

        macKeyB[0] = (byte)0x00;
        macKeyB[1] = (byte)0x00;
        macKeyB[2] = (byte)0x00;
        macKeyB[3] = (byte)0x00;
        macKeyB[4] = (byte)0x00;
        macKeyB[5] = (byte)0x00;
        macKeyB[6] = (byte)0x00;
        macKeyB[7] = (byte)0x00;
    }

    /// <summary>
    /// Sends the counter-read command header as a 5-byte array and ignores the response.
    /// </summary>
    public void Test(){
           
        byte[] APDUdongle = new byte[]{(byte)0x20,(byte)0x0C,(byte)0x00,(byte)0x00,(byte)0x04};
        _dongledReader.DongleAPDU(APDUdongle, 1);

    }
 

    // Seventh is Perform 'BackDoor Operation 
    public bool BackDoor()
    {
        // Challenge and response unlock: shows a code made from the dongle counter and today's
        // packed date, then decrypts the user's reply into a new date value and the counter it was
        // made for.
        string Input = "";
        string Auth = "";
        string tmps = "";
        Int64 iInput = 0;
        string TempHex = "";
        string HostInput = "";
        DateTime HostTime = DateTime.Now;
        string chkS = "";
        string HostDate = "";

        int Counter = ReadCounter();          
        string DongleDate = Int2Date(Counter);
        HostDate = HostTime.ToString("yyyyMMdd");        
        // HostNum is today's date packed by Date2Int, which is at most 99*512+12*32+31 = 51103, so
        // it always fits in five decimal digits.
        int HostNum = Date2Int();
        chkS = Counter.ToString();
        tmps = HostNum.ToString();

        // Two five-digit fields are joined into one decimal number; the largest, 6553565535, is
        // above 2^32 and needs 9 hex digits, so DecToHex makes it 10 and PadLeft brings it to 16
        // hex digits, exactly one 8-byte DES block.
        Input = Make5Dig(chkS) + Make5Dig(tmps);
        iInput = Convert.ToInt64(Input);
        TempHex = DecToHex(iInput);
        if (TempHex.Length < 16)
            HostInput = TempHex.PadLeft(16, '0');
        else
            HostInput = TempHex;

        // Encrypt returns 16 hex digits for the 8-byte block, and ExtraSpaces shows them as four
        // groups of four.
        Auth = Encrypt(HostInput);
        chkS = chkS + HostDate +DongleDate  ;
        Auth = ExtraSpaces(Auth);
        DongleAuth dongAuth = new DongleAuth(Auth);
        dongAuth.ShowDialog();
        // An empty ReturnValue stops the unlock here, before any decrypting.
        String returnT = dongAuth.ReturnValue;       
        if (returnT == "")
        {
               System.Windows.Forms.MessageBox.Show("The CPT needs to be date/time unlocked.");
                return false;
        }

        string PwDatePart ="";
        string PwCount ="";
        int PwDate =0 ;
        int PwCounter =0;

        try
        {
            // Spaces typed between the groups are removed; the result must be 16 hex digits, or
            // HexToByte or the DES transform throws into the catch below.
            returnT = returnT.Replace(" ", "");
            returnT = returnT.ToUpper();
            Input = Decrypt(returnT);
            // The decrypted block is read as a hex int, and blocks above the int range throw
            // OverflowException into the catch. The decimal text is left-padded to 10 digits and
            // split: first five digits are the date, last five the counter, e.g. 123 becomes
            // "0000000123", date "00000", counter "00123".
            Input = Hex2StrInt(Input);
            Input = Input.PadLeft(10, '0');
            PwDatePart = Input.Substring(0, 5);
            PwCount = Input.Substring(5, 5);

            PwDate =Convert.ToInt32(PwDatePart);
            PwCounter =Convert.ToInt32(PwCount);
        }
        catch
        {
                System.Windows.Forms.MessageBox.Show("The CPT needs to be date/time unlocked.");
                return false;

        }

       
        // The reply is accepted only when its counter field equals the counter read at the start,
        // so a reply made for another counter value is rejected.
        if (Counter == PwCounter)
        {
            // Date field "00001" only resets the counter; any other value resets and then writes
            // PwDate, and SetCounter writes nothing for values of 0 or below.
            if (PwDatePart == "00001")
            {               
                this.SetCounterToZero();
            }
            else 
            {
                this.SetCounterToZero();
                this.SetCounter(PwDate);
	        }
        
            System.Windows.Forms.MessageBox.Show("The CPT has been date/time unlocked.");
            return true;
        }
        else
        {
            System.Windows.Forms.MessageBox.Show("The CPT needs to be date/time unlocked.");
            return false;
        }

    }


    /// <summary>
    /// Returns 0 or -1 from the day difference PC date minus dongle date. A positive difference,
    /// with the PC later, writes Date - Counter to the dongle and returns 0. A difference of 0, -1
    /// or -2 (dongle up to two days ahead) returns 0. Anything else returns -1, including -10 when
    /// either date fails to parse.
    /// </summary>
    public int CheckDongleDate()
    {

        string DongleDate = "";
        double CompareResult = 0;
        int DateNum = 0;
        int Counter = ReadCounter();
        string PCdate = ReadPCDate();
        int Date = Date2Int();
        // This is the difference of the two packed values, not a packed date; e.g. one day later
        // in the same month gives 1.
        DateNum = Date - Counter;

        DongleDate = Int2Date(Counter);
        CompareResult = CompareDate(DongleDate, PCdate);

        if (CompareResult > 0)
        {
           this.SetCounter(DateNum);
           return 0;
        }
        else if (CompareResult == 0 || CompareResult == -1 || CompareResult == -2)
        {
            return 0;
        }
        else 
        {
            return -1;
        }


    }

    // Set internal dongle counter to 0
    public void SetCounterToZero()
    {
               
        //Select SMC
        byte[] APDUdongle = new byte[] { (byte)0x20, (byte)0x01, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x04 };

        // transcieve
        byte[] response = _dongledReader.DongleAPDU(APDUdongle, 2);

        // check
        if ((response.Length > 4) && (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0x00))
        {
            // Resets the counter. It reads the select response into opCounter, only when the
            // response is longer than 4 bytes and ends in 90 00; e.g. bytes 00 00 01 02 give 258.
            // Then it reads the serial, derives session keys from opCounter and sends the padded
            // serial with a MAC under those keys.
            this.opCounter = 0;
            for (int i = 0; i < 4; i++)
            {
                this.opCounter = this.opCounter << 8;
                this.opCounter = this.opCounter + response[i];
            }
        }

        // 2) get CPT serial no. (std for test)

        APDUdongle = new byte[] { (byte)0x20, (byte)0x08, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x08 };

        // transceive
        response = _dongledReader.DongleAPDU(APDUdongle, 3);

        // check
        if ((response.Length > 8) && (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0x00))
        {
            // Rebuilt only when the response is longer than 8 bytes and ends in 90 00; otherwise
            // the serial from an earlier call stays.
            this.serial = "";
            for (int i = 0; i < 8; i++)
            {
                this.serial = this.serial + (char)response[i];
            }

        }
        // send MAC to dongle

        APDUdongle = new byte[21];
        // 21-byte command: 5 header bytes, 8 data bytes at 5..12, 8 MAC bytes at 13..20; 0x10 at
        // byte 4 is the 16 bytes that follow.
        APDUdongle[0] = (byte)0x20;
        APDUdongle[1] = (byte)0x07;
        APDUdongle[4] = (byte)0x10;


        // prepare dongle MAC        
        string tmp = string.Empty;
        // Keeps the last 8 characters of a longer serial, or left-pads a shorter one with '0', so
        // exactly 8 data bytes are always copied.
        if (this.serial.Length > 8)
        {
            tmp = this.serial.Substring(this.serial.Length - 8, 8);
        }
        else
        {
            //pad serial if it was < 8
            for (int i = 0; i < 8 - this.serial.Length; i++)
            {
                tmp += "0";
            }
            tmp += this.serial;
        }

        for (int i = 0; i < 8; i++)
        {
            APDUdongle[i + 5] = (byte)tmp[i];
        }


        // Eight decimal digits, e.g. 258 gives "00000258"; only the first 8 characters are used,
        // so a longer counter loses its tail.
        string tmp2 = this.opCounter.ToString("D08");

        byte[] tdata = new byte[8];
        byte[] tmpResp = new byte[8];


        for (int i = 0; i < 8; i++)
        {
            tmpResp[i] = (byte)tmp2[i];
        }

        // Session key A is the triple-DES of the counter digits under the master pair, and session
        // key B is the triple-DES of session key A, so both change whenever opCounter changes.
        this.crypt.Des(tmpResp, out tdata, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);
        this.crypt.Des(tdata, out tmpResp, this.masterKeyB, Crypto.DESFlags.DES_DECRYPT);
        this.crypt.Des(tmpResp, out this.sessionKeyA, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);

        this.crypt.Des(this.sessionKeyA, out tdata, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);
        this.crypt.Des(tdata, out tmpResp, this.masterKeyB, Crypto.DESFlags.DES_DECRYPT);
        this.crypt.Des(tmpResp, out this.sessionKeyB, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);

        // tmpResp was overwritten by the Des calls above, so the padded serial is loaded again
        // before computing the MAC.
        for (int i = 0; i < 8; i++)
        {
            tmpResp[i] = (byte)tmp[i];
        }

        byte[] tMac = new byte[8];
        this.crypt.Des(tmpResp, out tdata, this.sessionKeyA, Crypto.DESFlags.DES_ENCRYPT);
        this.crypt.Des(tdata, out tmpResp, this.sessionKeyB, Crypto.DESFlags.DES_DECRYPT);
        this.crypt.Des(tmpResp, out tMac, this.sessionKeyA, Crypto.DESFlags.DES_ENCRYPT);

        for (int i = 0; i < 8; i++)
        {
            APDUdongle[i + 13] = tMac[i];
        }
        // The response to the reset command is not checked.
        response = _dongledReader.DongleAPDU(APDUdongle, 4);
    }

    // Set internal dongle counter
    public void  SetCounter(int num)
    {


        // Select MAC
        byte[] APDUdongle = new byte[21];
        // Writes num to the dongle with command 0x0B, in the same 21-byte layout as the reset. It
        // does nothing for num of 0 or below. The MAC keys come from the dongle number, so each
        // dongle gets its own keys.
        APDUdongle[0] = (byte)0x20;
        APDUdongle[1] = (byte)0x0B;
        APDUdongle[4] = (byte)0x10;


        // get cpt serial no.  (std for test)
        string tRes = this._dongledReader.GetDongleNumber();


        // send MAC to dongle


        // add param to mac
        string tmp = string.Empty;

        if (num > 0)
        {
            // pad with CPT date to increase uniqueness
            long tin = DateTime.Now.ToBinary();
            // Eight ASCII hex characters: the low two bytes of the current time's ToBinary value,
            // then num's low 16 bits high byte first. E.g. num 22817 = 0x5921 gives "5921", and
            // values above 0xFFFF lose their upper bits.
            tmp = string.Format("{0,2:X2}{1,2:X2}", ((tin >> 0) & 0xFF), ((tin >> 8) & 0xFF));
            tmp += string.Format("{0,2:X2}{1,2:X2}", ((num >> 8) & 0xFF), ((num >> 0) & 0xFF));

            for (int i = 0; i < 8; i++)
            {
                APDUdongle[i + 5] = (byte)tmp[i];
            }


            // prepare dongle MAC          
            byte[] tdata = new byte[8];
            byte[] tmacKeyA = new byte[8];
            byte[] tmpResp = new byte[8];


            for (int i = 0; i < 8; i++)
            {
                tmpResp[i] = (byte)tRes[i];
            }

            // tmacKeyA is the triple-DES of the dongle number under the MAC pair, and tmasterKeyA
            // the same under the master pair.
            this.crypt.Des(tmpResp, out tdata, this.macKeyA, Crypto.DESFlags.DES_ENCRYPT);
            this.crypt.Des(tdata, out tmpResp, this.macKeyB, Crypto.DESFlags.DES_DECRYPT);
            this.crypt.Des(tmpResp, out tmacKeyA, this.macKeyA, Crypto.DESFlags.DES_ENCRYPT);


            // Reloaded because the previous Des call wrote into tmpResp.
            for (int i = 0; i < 8; i++)
            {
                tmpResp[i] = (byte)tRes[i];
            }


            byte[] tmasterKeyA = new byte[8];
            this.crypt.Des(tmpResp, out tdata, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);
            this.crypt.Des(tdata, out tmpResp, this.masterKeyB, Crypto.DESFlags.DES_DECRYPT);
            this.crypt.Des(tmpResp, out tmasterKeyA, this.masterKeyA, Crypto.DESFlags.DES_ENCRYPT);



            for (int i = 0; i < 8; i++)
            {
                tmpResp[i] = (byte)tmp[i];
            }


            byte[] tMac = new byte[8];
            // The MAC is encrypt with tmacKeyA, decrypt with tmasterKeyA, encrypt with tmacKeyA
            // over the 8 data characters; the dongle response is not checked.
            this.crypt.Des(tmpResp, out tdata, tmacKeyA, Crypto.DESFlags.DES_ENCRYPT);
            this.crypt.Des(tdata, out tmpResp, tmasterKeyA, Crypto.DESFlags.DES_DECRYPT);
            this.crypt.Des(tmpResp, out tMac, tmacKeyA, Crypto.DESFlags.DES_ENCRYPT);


            for (int i = 0; i < 8; i++)
            {
                APDUdongle[i + 13] = tMac[i];
            }

            byte[] response = _dongledReader.DongleAPDU(APDUdongle, 1);

        }

    }


    /// <summary>
    /// Only a 16-character code is grouped as "AAAA BBBB CCCC DDDD"; any other length comes back
    /// unchanged.
    /// </summary>
    private string ExtraSpaces(string tCode)
    {

    string tmpT ="";
    if (tCode.Length !=16)
        return tCode;

    for (int counter =0; counter < 4; counter ++)
    {
        if (counter < 3)
            tmpT = tmpT + tCode.Substring(counter * 4, 4) + " ";
        else
            tmpT = tmpT + tCode.Substring(counter * 4, 4);    
    }
        
    return tmpT;
    }


    /// <summary>
    /// PadLeft never shortens, so a string longer than five characters is returned as it is, e.g.
    /// "42" gives "00042" and "123456" stays six digits.
    /// </summary>
    private string Make5Dig(string sDig)
    {
    string tmpT ="";
    if (sDig.Length ==5)
        return sDig;

    try
    {                
        tmpT = sDig.PadLeft(5, '0');
    }
    catch
    {
        return "";
    }
    return tmpT;
    }

    /// <summary>
    /// BitConverter gives "0A-1B" style text; removing the dashes yields "0A1B", two uppercase
    /// digits per byte.
    /// </summary>
    private string ByteArrayToHexString(byte[] array)
    {
        string result = "";
        result = BitConverter.ToString(array);
        result = result.Replace("-", "");
        return result;
    }

    /// <summary>
    /// Maps each uppercase two-digit pair to a byte. The loop stops at 254 because a byte counter
    /// cannot pass 255 without wrapping, so "FF" is added after it. Odd-length input makes
    /// Substring throw, and a non-hex pair throws KeyNotFoundException.
    /// </summary>
    private byte[] HexToByte(string str)
    {
        str = str.ToUpper();
        //first create dictionary for hex to byte            
        Dictionary<string, byte> hexindex = new Dictionary<string, byte>();
        for (byte i = 0; i < 255; i++)
            hexindex.Add(i.ToString("X2"), i);
        hexindex.Add("FF", (byte)255);

        List<byte> hexres = new List<byte>();
        for (int i = 0; i < str.Length; i += 2)
            hexres.Add(hexindex[str.Substring(i, 2)]);

        return hexres.ToArray();

    }

    /// <summary>
    /// Single DES in ECB mode with no padding: the hex input must decode to a multiple of 8 bytes,
    /// or TransformFinalBlock throws, and the output has the same length as the input. The IV has
    /// no effect in ECB.
    /// </summary>
    private string Encrypt(string inputT)
    {

    string outputT ="";

    System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create();

    des.BlockSize = 64;
    des.KeySize = 64;
    des.Mode = System.Security.Cryptography.CipherMode.ECB;
 
    des.IV = HexToByte("0000000000000000");
    des.Key = HexToByte(keyT);
    des.Padding = System.Security.Cryptography.PaddingMode.None;
            


    byte[] input = HexToByte(inputT);
    using (System.Security.Cryptography.ICryptoTransform dese = des.CreateEncryptor())
    {
        byte[] result = dese.TransformFinalBlock(input, 0, input.Length);           
        outputT = this.ByteArrayToHexString(result);
    }

    return outputT;

    }


    /// <summary>
    /// The inverse of Encrypt with the same key and mode; the input must also be whole 8-byte
    /// blocks, i.e. 16 hex digits per block.
    /// </summary>
    private string Decrypt(string inputT)
    {

    string outputT ="";
    
    System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create();

    des.BlockSize = 64;
    des.KeySize = 64;
    des.IV = HexToByte("0000000000000000");
    des.Key = HexToByte(keyT);

    des.Mode = System.Security.Cryptography.CipherMode.ECB;
    des.Padding = System.Security.Cryptography.PaddingMode.None;

    des.Padding = System.Security.Cryptography.PaddingMode.None;
    byte[] input = HexToByte(inputT);

    using (System.Security.Cryptography.ICryptoTransform dese = des.CreateDecryptor())
    {
        byte[] resultBytes = dese.TransformFinalBlock(input, 0, input.Length);
        outputT = ByteArrayToHexString(resultBytes);
    }

    return outputT;
    }


  /// <summary>
  /// Unpacks a counter into yyyyMMdd, the inverse of Date2Int: value = year*512 + month*32 + day.
  /// Values needing more than 16 bits give the fallback string.
  /// </summary>
  private string Int2Date (int date)
    {

    string result = "";
    string B_Year ="";
    string B_Month ="";
    string B_Day ="";

    result =Add0bits(Convert.ToString(date, 2),16);
    if (result.Length != 16)
    {
    return "20000101";
    }

    B_Year= result.Substring(0, 7);
    B_Month = result.Substring(7, 4);
    B_Day = result.Substring(11, 5);

    // Out-of-range fields are forced to 1, so month 0 or 13..15 and day 0 become 01, and days up
    // to 31 pass for any month.
    int iYear = (int) Convert.ToInt32(B_Year, 2);
    int iMonth = (int)Convert.ToInt32(B_Month, 2);
    int iDay = (int)Convert.ToInt32(B_Day, 2);

    if (iMonth ==0 || iMonth > 12)
    {
    iMonth =1;
    }

    if (iDay == 0 || iDay > 31)
    {
    iDay =1;
    }


    B_Year = iYear.ToString();
    B_Month = iMonth.ToString();
    B_Day = iDay.ToString();

    if (B_Year.Length == 1)
    {
    B_Year = "0" +  B_Year;
    }

    if (B_Month.Length == 1)
    {
    B_Month = "0" + B_Month;
    }

    if (B_Day.Length == 1)
    {
    B_Day = "0" + B_Day;
    }

    // The 7-bit year can reach 127; a three-digit year keeps only its first two digits, e.g. 105
    // becomes "10", before the "20" prefix.
    if(B_Year.Length >2)
    {
    B_Year = B_Year.Substring(0,2);
    }

    if(B_Month.Length >2)
    {
    B_Month = B_Month.Substring(0,2);
    }

    if(B_Day.Length >2)
    {
    B_Day = B_Day.Substring(0,2);
    }

    B_Year = "20"  + B_Year;
    result = B_Year + B_Month + B_Day;

    if (result.Length != 8)
    {
    return "20000101";
    }
    return result;

    }


   /// <summary>
   /// Uppercase hex with an even digit count, e.g. 255 gives "FF" and 256 gives "100" then "0100",
   /// so HexToByte can read it in pairs.
   /// </summary>
   private string DecToHex (Int64 d)
    {

    if (d.ToString("X").Length % 2 != 0)
        return "0"+d.ToString("X"); 

    return d.ToString("X");
    }


  /// <summary>
  /// Packs today's date as a 16-bit value: yy in 7 bits, MM in 4, dd in 5. The largest result,
  /// 51103, decodes again through Int2Date.
  /// </summary>
  private int Date2Int()
    {
    DateTime modifiedDate = DateTime.Now;
    string shortdate = "";
    string result="";
    int shortyear=-1;
    int shortmonth=-1;
    int shortday=-1;
    string bin_year = result;
    string bin_mon = result;
    string bin_day = result;

    shortdate = modifiedDate.ToString(("yyMMdd"));

    if (shortdate.Length !=6)
    {
    return 0;
    }

    shortyear = Convert.ToInt32(shortdate.Substring(0, 2));
    shortmonth = Convert.ToInt32(shortdate.Substring(2, 2));
    shortday = Convert.ToInt32(shortdate.Substring(4, 2));

    bin_year = Add0bits(Convert.ToString(shortyear, 2), 7);
    bin_mon = Add0bits(Convert.ToString(shortmonth, 2), 4);
    bin_day = Add0bits(Convert.ToString(shortday, 2), 5);

    result = bin_year + bin_mon + bin_day;
    int num = Convert.ToInt32(result, 2);
    return num;

    }


    /// <summary>
    /// Pads only to widths 16, 7, 4 and 5, and returns "" for any other width. PadLeft does not
    /// truncate, which lets Int2Date detect a value longer than 16 bits.
    /// </summary>
    private string Add0bits (string B, int num)
    {
    if (num == 16)
    {
    return B.PadLeft(16, '0');
    }
    else if (num == 7)
    {
    return B.PadLeft(7, '0');
    }
    else if (num == 4)
    {
    return B.PadLeft(4, '0');
    }
    else if (num == 5)
    {
    return B.PadLeft(5, '0');
    }
    return "";
    }
    
        /// <summary>
        /// Sends command 0x0D and ignores the response.
        /// </summary>
        private void DecrementTestCounter()
        {
            byte[] APDUdongle = new byte[] { (byte)0x20, (byte)0x0D, 
                                            (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x04 };

            // transceive
            byte[] response = _dongledReader.DongleAPDU(APDUdongle, 1);            
        }

        
        /// <summary>
        /// Returns whole days from the EEPROM date to the PC date, positive when the PC date is
        /// later, or -10 when either string is not exact yyyyMMdd.
        /// </summary>
        private double  CompareDate(string dateEEPROM, string datePC)
        {
            
            DateTime testDate, pcDate;
            double result = -10;
           
            try
            {
                testDate = DateTime.ParseExact(dateEEPROM, "yyyyMMdd", null);
                pcDate = DateTime.ParseExact(datePC, "yyyyMMdd", null);

                result = (pcDate - testDate).TotalDays;                    
            }
            catch
            {            
                return result;
            }
       
            return result;           
        }


        /// <summary>
        /// Big-endian int from the first four response bytes, with no status check; a first byte of
        /// 0x80 or more gives a negative value, and a response of 4 bytes or fewer gives 0.
        /// </summary>
        private int ReadCounter()
        {
            byte[] APDUdongle = new byte[] { (byte)0x20, (byte)0x0C, 
                                            (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x04 };

            // transceive
            byte[] response = _dongledReader.DongleAPDU(APDUdongle, 1);

            // check
            if ((response.Length > 4) )
            {
                int checkCounter = ((response[0] << 24) + (response[1] << 16) + (response[2] << 8) + (response[3]));
                return checkCounter;
            }
            return 0;
        }


        /// <summary>
        /// Reads opCounter and the serial the same way as SetCounterToZero, then reads 8 bytes with
        /// command 0x0A beside the MakeDongle result, and finally sends the counter-read command.
        /// </summary>
        private void DoConnectionAction()
        {

            //Select SMC
            byte[] APDUdongle = new byte[] { (byte)0x20, (byte)0x01, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x04 };


            // transceive
            byte[] response = _dongledReader.DongleAPDU(APDUdongle, 1);

       

            if ((response.Length > 4) && (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0x00))
            {
                this.opCounter = 0;
                for (int i = 0; i < 4; i++)
                {
                    this.opCounter = this.opCounter << 8;
                    this.opCounter = this.opCounter + response[i];
                }
            }

            // 2) get CPT & dongle serial no. (std for test)

            APDUdongle = new byte[] { (byte)0x20, (byte)0x08, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x08 };

            // transceive
            response = _dongledReader.DongleAPDU(APDUdongle, 1);

            // check
            if ((response.Length > 8) && (response[response.Length - 2] == 0x90) 
                && (response[response.Length - 1] == 0x00))
            {
                this.serial = "";
                for (int i = 0; i < 8; i++)
                {
                    this.serial = this.serial + (char)response[i];
                }
            }
            else
            {
                // The fallback keeps serial at eight characters, so MakeDongle can still index it.
                this.serial = "00000000"; // try empty dongle serial
            }


            APDUdongle = new byte[] { (byte)0x20, (byte)0x0A, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x08 };
            // transceive
            response = _dongledReader.DongleAPDU(APDUdongle, 1);

            if (response.Length > 8)
            {

                //6) verify mac (a-ok, used std dongle for test only)
                byte[] dMac8 = new byte[8];

                for (int i = 0; i < 8; i++)
                {
                    dMac8[i] = response[i];
                }


                byte[] t = MakeDongle();

                for (int i = 0; i < 8; i++)
                {
                    if (t[i] != dMac8[i])
                        break;
                }
            }

            // Send this.opCounter (from counter) to dongle (this should be last APDU!)

            APDUdongle = new byte[] { (byte)0x20, (byte)0x0C, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x04 };

             // transceive
            response = _dongledReader.DongleAPDU(APDUdongle, 1);

            // check
            if ((response.Length > 4) )
            {              
                byte a = response[3];
                byte b = response[0];
                byte c = response[1];
                byte d = response[2];                                               
            }           

        }
        
        /// <summary>
        /// Passes each of the 8 serial characters through enigma, keyed by characters 3, 4 and 5 as
        /// a 24-bit value; e.g. '1','2','3' there give key 0x313233.
        /// </summary>
        private byte[]  MakeDongle()
        {
            byte[] mac8 = new byte[8];
            int key;
            byte[] dMac8 = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                mac8[i] = (byte)this.serial[i];
            }


            key = (this.serial[3] << 16) + (this.serial[4] << 8) + this.serial[5];
            this.enigma.SetKey(key);
            for (int i = 0; i < 8; i++)
            {
                dMac8[i] = enigma.DecryptByte(mac8[i]);
            }

            return dMac8;
        
        }


        /// <summary>
        /// A 9-byte command with 4 data bytes taken from IntStr2Byte, which must return at least
        /// four bytes, so the decimal value must be at least 0x1000000 (16777216).
        /// </summary>
        private byte[] CreateAPDU(string PCDate)
        {

        byte[] commandAPDU = new byte[] {0x80,0x01,0x01, 0x00, 0x04,0x00,0x00,0x00,0x00 };
        byte[] back = IntStr2Byte(PCDate);

        commandAPDU[5] = back[0];
        commandAPDU[6] = back[1];
        commandAPDU[7] = back[2];
        commandAPDU[8] = back[3];

        return commandAPDU;
        }

    /// <summary>
    /// Decimal text to big-endian bytes via hex of at least 4 digits, made even; e.g. "300" is
    /// 0x12C, then "012C", then {0x01, 0x2C}. Non-numeric text makes Convert.ToInt32 throw.
    /// </summary>
    private byte[] IntStr2Byte(string pcDate)
    {
        byte[] bArray;
        int date = 0;        
        string intStr = "";

        date = Convert.ToInt32(pcDate);        
        intStr = date.ToString("X4");

        if ((intStr.Length % 2) != 0)
            intStr = "0" + intStr;

        bArray = this.StrToByteArray(intStr);       
        
        return bArray;

    }

    private string Hex2StrInt(string hexT)
    {
        // Parses the hex as a 32-bit int, so "00000001" gives "1", eight digits starting 8..F give
        // a negative number, and more than eight significant digits throw OverflowException.
        return  int.Parse(hexT, System.Globalization.NumberStyles.AllowHexSpecifier).ToString();

    }


    /// <summary>
    /// Like HexToByte but with all 256 keys built by the loop and no uppercasing, so lowercase
    /// pairs throw; the X4 text from IntStr2Byte is uppercase.
    /// </summary>
    private byte[] StrToByteArray(string str)
    {
        //first create dictionary for hex to byte            
        Dictionary<string, byte> hexindex = new Dictionary<string, byte>();
        for (int i = 0; i <= 255; i++)
            hexindex.Add(i.ToString("X2"), (byte)i);

        //now translate hex to bytes
        List<byte> hexres = new List<byte>();
        for (int i = 0; i < str.Length; i += 2)
            hexres.Add(hexindex[str.Substring(i, 2)]);

        return hexres.ToArray();
    }

    private string ReadPCDate()
    {
        
        // Uses the same yyyyMMdd form that CompareDate parses.
        return DateTime.Now.ToString("yyyyMMdd"); 
    }

}

 /// <summary>
 /// Holds the file's non-empty lines, trimmed, loaded once in the constructor; each lookup scans
 /// them in file order and the first match wins.
 /// </summary>
 public class CDefaultValues
{
    private List<string> defaultValues = new List<string>();
    private string path = "";
    

    public CDefaultValues(string _path)
    {
        path = _path;
        this.ReadDefaultValues();
    }

    public string GetDefaultValue(string Header)
    {
        // Only the text between the header's first '>' and the next '<' is compared, e.g. "<b> 9A
        // </b>" gives "9A".
        Header = Parsing(Header);
        foreach (string val in defaultValues)
        {
            // A stored line without '-' makes str[1] throw, and a value that contains '-' is cut
            // at its first dash.
            string[] str = val.Split('-');
            string part1 = this.RemoveFirstLastSpaces(str[0]);
            string part2 = this.RemoveFirstLastSpaces(str[1]);

            if (part1.ToUpper() == Header.ToUpper())
            {

                // A match is found case-insensitively, but the date override only applies when the
                // file spells the header exactly "9A"; it then returns today's yyMMdd instead of
                // the stored value.
                if (part1 == "9A") // in case of date, put current date 
                {
                    DateTime curDate = DateTime.Now;
                    string datetemp = curDate.ToString("yyMMdd");
                    return datetemp;
                }
                else
                {
                    return part2;
                }
                
            }
        }
        // No matching header gives "".
        return "";
    }


    public bool RealyEmptyString(string T)
    {
            // True for "" or spaces only; tabs and other whitespace count as content.
            if (T =="")
                return true;
            
            foreach (char c in T)
            {
            if (c != ' ')
            return false;
            }
            
            return true;    
            }



    private string Parsing(string T)
    {
        int indexC = 0;
        // With no '>', IndexOf gives -1 and the whole string is kept; with no following '<',
        // Substring(0, -1) throws.
        indexC = T.IndexOf('>');
        T=T.Substring(indexC+1);
        T = this.RemoveFirstLastSpaces(T);            
        indexC = T.IndexOf('<');
        T = T.Substring(0, indexC);  
        T = this.RemoveFirstLastSpaces(T);
        return T;

    }

    private void ReadDefaultValues()
    {

        try
        {

            FileStream f1;
            StreamReader re;
            string temp = "";

            // Any failure while opening or reading is passed to Program.ReportError, and the lines
            // read before it stay in the list.
            f1= new FileStream(path, FileMode.Open,FileAccess.Read);
            re = new StreamReader(f1);
            re.BaseStream.Seek(0, SeekOrigin.Begin);

            while ((temp = re.ReadLine()) != null)
            {
                // Empty lines are skipped, but lines of spaces only are trimmed to "" and still
                // added.
                if (temp != String.Empty)
                {
                    temp = this.RemoveFirstLastSpaces(temp);
                    defaultValues.Add(temp);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ReportError("CDefaultValues Clas Error\r\n" + ex.Message + ex.TargetSite + ex.StackTrace, false);

        }
    }


    /// <summary>
    /// Strips only ' ' characters from both ends, e.g. "  ab " gives "ab" and an all-space string
    /// gives "".
    /// </summary>
    private string RemoveFirstLastSpaces(string T)
    {
        int index = 0;

        for (int i = 0; i < T.Length; i++)
        {
            string asciiPattern = T.Substring(i, 1);
            if (asciiPattern != " ")
            {
                break;
            }
            index = index + 1;
        }

        T = T.Substring(index);


        index = 0;
        for (int i = T.Length - 1; i >= 0; i--)
        {
            string asciiPattern = T.Substring(i, 1);
            if (asciiPattern != " ")
            {
                break;
            }
            index = index + 1;
        }

        return T.Substring(0, T.Length - index);

    }
}


 /// <summary>
 /// The three lists are parallel: the same index gives a display name, its file name and its type.
 /// </summary>
 class DesKeySet
    {

        private List<string> filename; //display at listbox to display file names customer use
        private List<string> filelist; //actual file names on PC
        private List<int> filetype;    //indicates what kind of files 

        public DesKeySet()
        {
            filelist = new List<string>();
            filename = new List<string>();
            filetype = new List<int>();

            // Each line of DesKeyFiles.txt must be "name file type" with single spaces; a missing
            // field or a non-numeric type throws out of the constructor.
            string path = FormMain.m_sDesKeyPath + "\\DesKeyFiles.txt";
            if (File.Exists(path))
            {
                string[] files = File.ReadAllLines(path);
                foreach (string element in files)
                {
                    string[] items = element.Split(' ');
                    filename.Add(items[0]);
                    filelist.Add(items[1]);
                    filetype.Add(Int16.Parse(items[2]));
                }
                return;
            }
            //if file doesnt exist fall back to hardcoded values
            //finally initialize filename, filelist and filetype
            string[] filenames = new string[] { "Software", "Safenet", "Eracom" };
            // Without the list file, three fixed entries are used, each with type 0.
            filename.AddRange(filenames);
            string[] filelists = new string[] { "DesKeyList.txt", "EracomKeyList.txt", "ThalesKeyList.txt" };
            filelist.AddRange(filelists);
            int[] filetypes = new int[3];
            filetype.AddRange(filetypes);
        }

        public string[] getKeyFileList()
        {
            // ToArray returns a new array, so callers cannot change the stored lists through it.
            return filelist.ToArray();
        }

        public string[] getKeyFileNames()
        {
            return filename.ToArray();
        }

        public int getKeyFileType(int id)
        {
            // id must be a valid index into the list, or this throws.
            return filetype[id];
        }

        public string getDesKeyIndices(string path)
        {
            // Returns the first word of every data line, one per line, skipping header, '#' and
            // "BIN" lines and lines that are blank after trimming.
            string[] DesKeys = File.ReadAllLines(path);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < DesKeys.Length; i++)
            {
                if (!(DesKeys[i].StartsWith("Index"))) //title line
                    if (!(DesKeys[i].StartsWith("#"))) //comments
                        if (!(DesKeys[i].StartsWith("BIN"))) //end of file
                            if ((DesKeys[i]).Trim(new Char[] { '\n', '\r', ' ', '\t' }).Length > 0)
                            {
                                string[] s = DesKeys[i].Split(' ');
                                sb.AppendLine(s[0]);
                            }
            }
            return sb.ToString();
        }

        /*Appends a single key to file denoted by the given path. 
         * 
         * Example index: "Mk-AC/MAC-1/108"/"108". Parameter index = Mk-AC/MAC-1/108 splitted over 2 lines
         * Following parameters are keys. If keys are null or not provided, our job is done */
        public bool addSingleKey(string path, string index, string[] keys)
        {
            // Returns true without writing when a line with this index already exists, leaving the
            // overwrite to EditSingleKey. Returns false after appending. A new file gets the
            // header line first; keys are uppercased and joined by single spaces.
            StringBuilder sb = new StringBuilder();

            index = index.Trim(new Char[] {'\r','\t','\n',' '});
            //if no existing keys found create our own title line at the beginning of the file
            //index line should be created anyways (do not check for existence simply go ahead with appending)
            if (!File.Exists(path))
            {
                sb.AppendLine("Index MDK Cryptogram (ac) MDK Encryption (smc) MDK MAC(smi) MK CVV/CVC1 MDK CVC3");
                File.Create(path).Dispose();
            }
            else//keys already exist
            {
                //check for overwriting
                string[] lines = File.ReadAllLines(path);
                foreach(string line in lines)
                    if(line.Split(' ')[0] == index)
                        return true; //warn that overwrite will be performed
            }

            sb.Append(index);
            //append keys space separated
            foreach (string key in keys)
            {
                sb.Append(" ");
                sb.Append(key.ToUpper());
            }

            using (StreamWriter w = new StreamWriter(path, true)) //true is for append
            {
                w.WriteLine(sb.ToString());
            }
            return false;
        }

        public void EditSingleKey(string path, string index, string[] keys)
        {
            // The file must already exist, since it is read before searching. Every line whose
            // first word matches is replaced; with no match the key goes through addSingleKey
            // instead.
            string[] lines = File.ReadAllLines(path);
            index = index.Trim(new Char[] { '\r', '\t', '\n', ' ' });
            string newline = index;
            bool existed=false;

            foreach (string key in keys)
                newline += " " + key.ToUpper();
            //search for existing entry
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].Split(' ')[0] == index)
                {
                    lines[i] = newline;
                    existed = true;
                }
            /*if the given index cannot be found earlier then work as simply an append operation*/
            if (!existed)
            {
                addSingleKey(path, index, keys);
                return;
            }
            File.WriteAllLines(path, lines);   
        }

        public string[] GetSingleKey(string path, string index)
        {
            // Returns every space-separated word of the first matching line, with the index itself
            // at [0], or an empty array when none matches.
            string[] lines= File.ReadAllLines(path);
            index = index.Trim(new Char[]{'\r','\n','\t',' '});
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].Split(' ')[0] == index)
                {
                    string[] keys = lines[i].Split(' ');

                    return keys;
                }
            return new string[0];//normal flow should point another location otherwise an exception will arise
                                 //lets hope prompt messages will prevent this case                 
        }

        /*Temporarily do not remove or add lines from file, so we create a temporary string array which holds all strings except the matched one
         * and then overwrite file's with the temporary one without the matching key row
        */
        public bool DeleteKey(string path, string index)
        {
            // Rewrites the file without every line whose first word equals the trimmed index; any
            // read or write error gives false.
            try
            {
                string[] lines = File.ReadAllLines(path);
                index = index.Trim(new Char[] { '\r', '\n', '\t', ' ' });
                string[] newlines = lines.Where(line => line.Split(' ')[0] != index).ToArray();
                File.WriteAllLines(path, newlines);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns true when the key is malformed. Types 0 and 2 need 16 or 32 hex digits after
        /// trimming; any other type is always accepted.
        /// </summary>
        public bool CheckKeyFormat(string key, int id)
        {
            bool wrongformat = false;
            key = key.Trim(new Char[] { '\n', '\r', ' ', '\t' });
            switch (id)
            {
                case 0:
                case 2:
                    if (key.Length != 16 && key.Length != 32)
                        wrongformat = true;
                    Regex hexchecker = new Regex(@"^[a-fA-F0-9]+$");
                    if (!hexchecker.IsMatch(key))
                        wrongformat = true;
                    break;

            }
            return wrongformat;
        }

    }
}
