/*
 * Drives a reader that handles smart cards, a SAM and magnetic stripes, over one of two
 * transports: native calls into the driver DLL through P/Invoke, or a serial link that exchanges
 * hex strings through MTSerial. Initialise picks which transport to try first from the stored
 * MagtekComm setting and saves the one that worked. After that, a non-zero handle sends most
 * operations down the native path, and otherwise a non-null sio sends them down the serial path.
 * Native calls share the readerContext array: each method fills it, copies it into a 56-byte
 * unmanaged block, calls the driver and copies the block back to read the results. GetReaderStatus
 * polls for card insertion and track data, and GetMagStripeData hands out each track read once.
 * GetSerialNumber opens the SAM, sends it APDUs and closes it again to derive the dongle serial.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Diagnostics;

namespace CPTester
{
	/// <summary>
	/// Summary description for CMagtekIS350.
	/// </summary>
	public class CMagtekIS350 : CCardReader
	{
		/// <summary>
		/// Every import below binds to this DLL with the stdcall convention.
		/// </summary>
		const string DRIVERDLL="MCPAPI.dll";

		/// <summary>
		/// Each import returns a status as an IntPtr. Callers that check it treat IntPtr.Zero as
		/// success and any other value as failure.
		/// </summary>
		[DllImport(DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpEnum(IntPtr context);

		/// <summary>
		/// On success McpOpen writes the device handle into the 8-byte block that hpHandle points
		/// to. InitialiseMcp reads it from there with Marshal.ReadIntPtr.
		/// </summary>
		[DllImport(DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpOpen(string name,IntPtr hpHandle);

		[DllImport(DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpClose(IntPtr handle);

		/// <summary>
		/// McpGet, McpSet and McpCall each take the open handle and the 56-byte context block.
		/// Results come back only by the driver rewriting that block, which is why callers copy it
		/// back into readerContext afterwards.
		/// </summary>
		[DllImport (DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpGet(IntPtr handle , IntPtr context);

		[DllImport (DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpSet(IntPtr handle , IntPtr context);

		[DllImport (DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpCall(IntPtr handle , IntPtr context);

		[DllImport (DRIVERDLL,CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr McpWait(IntPtr handle , IntPtr context);


		/// <summary>
		/// A non-zero value selects the native transport. OpenSAM, GetReaderStatus and the card
		/// methods test it before they look at sio.
		/// </summary>
		protected IntPtr handle;
		/// <summary>
		/// Holds the characters read from the SAM by GetSerialNumber. It is overwritten with
		/// "00000000" whenever the dongle check fails.
		/// </summary>
		protected string samSerial;
		/// <summary>
		/// Insertion state from the previous poll. The status methods compare the new reading with
		/// it to detect a change and to apply the bit rules that depend on the current state.
		/// </summary>
		protected bool cardInserted;
		protected string version;
		protected string readerModel;
		/// <summary>
		/// Set by a successful buffer read during a poll and cleared by GetMagStripeData, so each
		/// swipe is reported once.
		/// </summary>
		protected bool magDataReceived;
		/// <summary>
		/// Tracks joined with "@" by InterpretMagData.
		/// </summary>
		protected string latestMagData;
		protected bool isIS65;
		protected bool isIS380;
		/// <summary>
		/// Armed whenever the insertion state changes. It stays set, so later polls retry the
		/// buffer read until one succeeds.
		/// </summary>
		protected bool magPassDetected;
		protected int magBufferInterrogationCount;
		/// <summary>
		/// Chooses which of two call codes ActivateCard sends, depending on whether the card has
		/// already been powered.
		/// </summary>
		protected bool cardPowered;
		/// <summary>
		/// While true, APDU skips the engineering log, so SAM traffic is not recorded as card
		/// traffic.
		/// </summary>
		protected bool samOpen;

		/// <summary>
		/// Null when no serial reader has been found. IsReaderOnPort replaces it on every port it
		/// probes.
		/// </summary>
		protected MTSerial sio;
		/// <summary>
		/// Fourteen ints, which is 56 bytes and matches every AllocHGlobal(56). From how the slots
		/// are used: slots 7 and 8 carry the input buffer pointer and its length, slots 9 and 10
		/// the output buffer pointer and its capacity, and slot 11 the length the driver returns.
		/// </summary>
		protected int[] readerContext;


        /// <summary>
        /// CMagtekIS350 constructor
        /// </summary>
        public CMagtekIS350()
        {
            // Slot 12 is set to 1000 here, and no method in this class writes it again, so every
            // driver call carries that value.
            readerContext = new int[14];
            for (int i = 0; i < readerContext.Length; i++)
                readerContext[i] = 0;
            readerContext[12] = 1000;

            handle = IntPtr.Zero;
            samSerial = string.Empty;
            cardInserted = false;
            version = string.Empty;
            readerModel = "Magtek IS350/65";
            magDataReceived = false;
            latestMagData = string.Empty;
            // InitialiseSerial and InitialiseMcp compare this reader type with the detected model,
            // and fail when a model containing "380" does not match it.
            rdrType = SupportedReaders.Magtek350;
            isIS65 = false;
            isIS380 = false;
            magPassDetected = false;
            magBufferInterrogationCount = 3;
            cardPowered = false;
            samOpen = false;
        }

        /// <summary>
        /// CMagtekIS350 disposal
        /// </summary>
        ~CMagtekIS350()
        {
            // Only the driver handle is released here. The serial port is closed only through
            // Close.
            if (handle != IntPtr.Zero)
                McpClose(handle);
        }

        /// <summary>
        /// Intialises the device 
        /// </summary>
        /// <param name="info">initialisation parameters</param>
        /// <returns>true if reader is initialised</returns>
        public override bool Initialise(string info)
        {

            // A setting of 0 tries the native driver first; any other value tries serial first.
            // For example, with the setting at 0, a native failure followed by a serial success
            // stores "1", so the next start tries serial first.
            int commPreference = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "MagtekComm", 0);

            if (commPreference == 0)
            {
                if (InitialiseMcp())
                    return true;

                if (InitialiseSerial())
                {
                    FormMain.mGenSetAccess.SetConfigString("GENERAL", "MagtekComm", "1", true);
                    return true;
                }
            }
            else
            {
                if (InitialiseSerial())
                    return true;

                if (InitialiseMcp())
                {
                    FormMain.mGenSetAccess.SetConfigString("GENERAL", "MagtekComm", "0", true);
                    return true;
                }
            }
            // Both transports failed, and the stored preference is left as it was.
            return false;
        }


        private bool InitialiseSerial()
        {
            // If the configured port (COM8 when the setting is missing) does not answer, every
            // port the system lists is probed in order. The first one that answers with a model
            // reply is saved as the new setting.
            string portNo = FormMain.mGenSetAccess.GetConfigString("GENERAL", "MagtekPort", "COM8");
            // If the configured port doesn't work then look for the device on any available port
            if (!IsReaderOnPort(portNo))
            {
                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                int i;
                for (i = 0; i < portNames.Length; i++)
                {
                    if (IsReaderOnPort(portNames[i]))
                        break;
                }
                // i reaches the port count only when no port answered, which includes the case
                // where the system lists no ports at all.
                if (i >= portNames.Length)
                    return false;               // No ports on this device
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "MagtekPort", portNames[i], true);
            }

            // readerModel now holds the model text decoded by the last successful IsReaderOnPort
            // call.
            isIS65 = readerModel.Contains("65");
            isIS380 = readerModel.Contains("380");

            // This runs before the setup commands. OpenSAM takes the serial route as long as
            // handle is still zero.
            GetSerialNumber();

            // Each setup command runs only if the previous reply began with its expected prefix.
            // bVal therefore turns false at the first rejected command, and no later command is
            // sent.
            bool bVal = true;
            if (isIS65)
            {
                sio.WriteLine("00820100010302000000");  // Setup active on insert
                bVal = sio.ReadLine().StartsWith("40820100");
                if (bVal)
                {
                    sio.WriteLine("00820100010400000000");  // Only check for SRX card in bay
                    bVal = sio.ReadLine().StartsWith("40820100");
                }
            }
            else
            {
                // Readers other than isIS65 get three setup commands instead of two.
                sio.WriteLine("00820100030301");        // Card insert and dip switch changed
                bVal = sio.ReadLine().StartsWith("40820100");
                if (bVal)
                {
                    sio.WriteLine("00820100010400000000");  // Only check for SRX card in bay
                    bVal = sio.ReadLine().StartsWith("40820100");
                }
                if (bVal)
                {
                    sio.WriteLine("00010100010000000000");      // Active on receipt of track 1
                    bVal = sio.ReadLine().StartsWith("40010100");
                }

            }
            if (bVal)
            {
                // The version is fetched only after the setup has succeeded. A bad version reply
                // leaves version empty but does not change bVal.
                sio.WriteLine("000000000201");          // Get version
                string response = sio.ReadLine();
                if (response.StartsWith("40000000"))
                {
                    // The hex after the first 12 characters is decoded. The length argument is
                    // derived from the whole reply: for example, a 30-character reply gives 30 / 2
                    // - 7 = 8.
                    version = TclInterpreter.Byte2String(TclInterpreter.Hex2Binary(response.Substring(12), response.Length / 2 - 7, "00"));
                }
            }
            // A model that does not match rdrType makes the call fail even though the port
            // answered. The image list is defined only if none exists yet.
            if (rdrType == SupportedReaders.Magtek380)
            {
                if (!isIS380)
                    return false;
                if (promptImages == null)
                    DefineImageList("IS380");
            }
            else
            {
                if (isIS380)
                    return false;
                if (promptImages == null)
                {
                    if (isIS65)
                        DefineImageList("IS65");
                    else
                        DefineImageList("IS350");
                }
            }

            // The active state reflects the outcome of the setup command chain.
            SetActive(bVal);
            return bVal;
        }

        /// <summary>
        /// Closes the resources used
        /// </summary>
        public override void Close()
        {
            // Only the serial port is closed here. The native handle is left open until the
            // finalizer runs.
            if (sio != null)
                sio.ClosePort();
        }

        /// <summary>
        /// See whether the named port has a Magtek reader assigned to it
        /// </summary>
        /// <param name="portNo">port name to check</param>
        /// <returns>true if reader turns out to be Magtek</returns>
        private bool IsReaderOnPort(string portNo)
        {
            // sio is reassigned on every probe. On return it refers to this port, or it is null if
            // the port did not open or stayed silent twice.
            sio = new MTSerial(portNo);
            string response = string.Empty;

            if (sio.IsOpen())
            {
                sio.WriteLine("000000000200");          // Model number request
                response = sio.ReadLine();
                // An empty reply gets one retry. A second empty reply closes the port and clears
                // sio.
                if (response == "")
                {
                    sio.WriteLine("000000000200");          // On the odd occasion the first write gets lost
                    response = sio.ReadLine();
                    if (response == "" && sio != null)
                    {
                        sio.ClosePort();
                        sio = null;
                    }
                }
            }
            else
                sio = null;
            // response is still empty when the port failed to open, so this check also covers that
            // case. The model text is decoded from the same offset, and with the same length rule,
            // as the version.
            if (response.Length > 12 && response.StartsWith("400000000200"))
            {
                readerModel = TclInterpreter.Byte2String(TclInterpreter.Hex2Binary(response.Substring(12), response.Length / 2 - 7, "00"));
                return true;
            }
            return false;
        }


        /// <summary>
        /// Initialises the device if it is using the MCP protocol (MSR207)
        /// </summary>
        /// <returns>true if reader is initialised</returns>
        private bool InitialiseMcp()
        {
            //
            // Get the name of the attached card reader type
            //
            try
            {
                // Enumeration fills a 128-byte ANSI name buffer that slots 9 and 10 describe. That
                // name is then used to open the device.
                readerContext[13] = 0;
                IntPtr hpString = Marshal.AllocHGlobal(128);
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[9] = (int)hpString;
                readerContext[10] = 128;
                // The whole 14-int context is copied to the unmanaged block before each driver
                // call and copied back afterwards, so that slot values the driver writes become
                // visible.
                Marshal.Copy(readerContext, 0, hpContext, 14);
                IntPtr ret = McpEnum(hpContext);
                Marshal.Copy(hpContext, readerContext, 0, 14);

                string deviceName = Marshal.PtrToStringAnsi(hpString);
                // The name buffer is freed through the pointer in slot 9, after the copy-back and
                // after the name has been read.
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);

                if (ret == IntPtr.Zero)
                {
                    // handle is set only when McpOpen returns zero. Otherwise it keeps its earlier
                    // value, which is zero from the constructor.
                    IntPtr hpHandle = Marshal.AllocHGlobal(8);
                    ret = McpOpen(deviceName, hpHandle);
                    if (ret == IntPtr.Zero)
                        handle = Marshal.ReadIntPtr(hpHandle);
                    Marshal.FreeHGlobal(hpHandle);
                }
                else
                {
                    handle = IntPtr.Zero;
                    return false;
                }
                //
                // Get the serial number of this device
                //
                GetSerialNumber();

                //
                // Check that the device is Magtek
                //
                if (handle != IntPtr.Zero)
                {
                    // Queries the model string into a fresh 64-byte output buffer. Slot 11 returns
                    // the number of bytes the driver wrote.
                    readerContext[1] = 0;
                    readerContext[2] = 0;
                    readerContext[0] = 0;
                    readerContext[4] = 0;
                    readerContext[5] = 0;
                    readerContext[6] = 2;
                    readerContext[7] = 0;
                    readerContext[8] = 0;
                    readerContext[9] = (int)Marshal.AllocHGlobal(64);
                    readerContext[10] = 64;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    McpGet(handle, hpContext);
                    Marshal.Copy(hpContext, readerContext, 0, 14);

                    // Bytes are copied up to the returned length or the first zero byte, whichever
                    // comes first.
                    byte[] r = new byte[readerContext[11]];
                    Marshal.Copy((IntPtr)readerContext[9], r, 0, readerContext[11]);
                    readerModel = string.Empty;
                    for (int i = 0; i < r.Length && r[i] != 0; i++)
                    {
                        readerModel += ((char)r[i]);
                    }
                    Marshal.FreeHGlobal((IntPtr)readerContext[9]);

                    // The reader variant is detected only by substring matching on the model text.
                    isIS65 = readerModel.Contains("65");        // Find product ID
                    isIS380 = readerModel.Contains("380");

                    //
                    // Setup the device to send notification of track one data received
                    //
                    byte[] temp = new byte[4];
                    // The isIS65 branch issues two sets and ignores their results. The other
                    // branch issues three sets and ORs their statuses into ret, so any failure
                    // there makes ret non-zero.
                    if (isIS65)
                    {
                        readerContext[1] = 130;
                        readerContext[2] = 1;
                        readerContext[0] = 0;
                        readerContext[4] = 0;
                        readerContext[5] = 3;
                        readerContext[6] = 1;
                        // This 4-byte input buffer is reused by every later set in the branch, and
                        // is freed once after the branch ends.
                        readerContext[7] = (int)Marshal.AllocHGlobal(4);
                        temp[0] = 2; temp[1] = temp[2] = temp[3] = 0;
                        readerContext[8] = 4;
                        Marshal.Copy(temp, 0, (IntPtr)readerContext[7], 4);
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        McpSet(handle, hpContext);
                        //
                        // Enable check for mag stripe card inserted
                        //
                        readerContext[1] = 130;
                        readerContext[2] = 1;
                        readerContext[0] = 0;
                        readerContext[4] = 0;
                        readerContext[5] = 4;
                        readerContext[6] = 1;
                        temp[0] = 0; temp[1] = temp[2] = temp[3] = 0;
                        readerContext[8] = 4;
                        Marshal.Copy(temp, 0, (IntPtr)readerContext[7], 4);
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        McpSet(handle, hpContext);

                        // The image list chosen for isIS65 is set here, before the shared rdrType
                        // check further down.
                        if (promptImages == null)
                            DefineImageList("IS65");
                    }
                    else
                    {                    // Setup required for IS350
                        //
                        // Setup the device to send notification of ICC, step 1
                        //
                        readerContext[1] = 130;
                        readerContext[2] = 1;
                        readerContext[0] = 0;
                        readerContext[4] = 0;
                        readerContext[5] = 3;
                        readerContext[6] = 3;
                        readerContext[7] = (int)Marshal.AllocHGlobal(4);
                        temp[0] = 1; temp[1] = temp[2] = temp[3] = 0;
                        // The input length is 1 here, against 4 in the other sets, so only temp[0]
                        // is meaningful for this call.
                        readerContext[8] = 1;
                        Marshal.Copy(temp, 0, (IntPtr)readerContext[7], 4);
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        ret = McpSet(handle, hpContext);
                        //
                        // Enable check for mag stripe card inserted
                        //
                        readerContext[1] = 130;
                        readerContext[2] = 1;
                        readerContext[0] = 0;
                        readerContext[4] = 0;
                        readerContext[5] = 4;
                        readerContext[6] = 1;
                        temp[0] = 0; temp[1] = temp[2] = temp[3] = 0;
                        readerContext[8] = 4;
                        Marshal.Copy(temp, 0, (IntPtr)readerContext[7], 4);
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        // The casts let the two IntPtr statuses be ORed, so the result stays zero
                        // only if both calls returned zero.
                        ret = (IntPtr)((int)ret | (int)McpSet(handle, hpContext));
                        //
                        // Notification of ICC, step 2
                        //
                        readerContext[1] = 1;
                        readerContext[2] = 1;
                        readerContext[0] = 0;
                        readerContext[4] = 0;
                        readerContext[5] = 1;
                        readerContext[6] = 1;
                        temp[0] = 1; temp[1] = temp[2] = temp[3] = 0;
                        readerContext[8] = 4;
                        Marshal.Copy(temp, 0, (IntPtr)readerContext[7], 4);
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        ret = (IntPtr)((int)ret | (int)McpSet(handle, hpContext));
                    }
                    Marshal.FreeHGlobal((IntPtr)readerContext[7]);

                    //
                    // Get the firmware version
                    //
                    readerContext[1] = 0;
                    readerContext[2] = 0;
                    readerContext[0] = 0;
                    readerContext[4] = 0;
                    readerContext[5] = 1;
                    readerContext[6] = 2;
                    readerContext[7] = 0;
                    readerContext[8] = 0;
                    readerContext[9] = (int)Marshal.AllocHGlobal(64);
                    readerContext[10] = 64;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = (IntPtr)((int)ret | (int)McpGet(handle, hpContext));
                    Marshal.Copy(hpContext, readerContext, 0, 14);

                    r = new byte[readerContext[11]];
                    Marshal.Copy((IntPtr)readerContext[9], r, 0, readerContext[11]);
                    version = string.Empty;
                    for (int i = 0; i < r.Length && r[i] != 0; i++)
                    {
                        version += ((char)r[i]);
                    }
                    Marshal.FreeHGlobal((IntPtr)readerContext[9]);

                    // The reader is active only if every status that was ORed into ret came back
                    // zero.
                    SetActive(ret == IntPtr.Zero);
                }
                Marshal.FreeHGlobal(hpContext);

                // This check runs after SetActive, so a model that does not match rdrType returns
                // false without changing the active state set above.
                if (rdrType == SupportedReaders.Magtek380)
                {
                    if (!isIS380)
                        return false;
                    if (promptImages == null)
                        DefineImageList("IS380");
                }
                else
                {
                    if (isIS380)
                        return false;
                    if (promptImages == null)
                        DefineImageList("IS350");
                }
                return GetActive();
            }
            catch (System.Exception)
            {
                // Any exception from marshalling or from the driver makes initialisation report
                // failure.
                return false;
            }
        }



        /// <summary>
        /// Public interface to OpenSAM function
        /// </summary>
        /// <returns>response from the SAM</returns>
        public string OpenSAM()
        {
            // The native route is used whenever a handle exists; otherwise the serial route is
            // used.
            if (handle != IntPtr.Zero)
                return McpOpenSAM();
            return SerOpenSAM();
        }

        /// <summary>
        /// Open the SAM
        /// </summary>
        /// <returns>response from the SAM</returns>
        public string SerOpenSAM()
        {
            // Returns "" when there is no port or when any step's reply lacks its prefix. On
            // success it returns the ATR hex that follows the first 8 characters of the reply.
            if (sio == null)
                return "";
            sio.WriteLine("00020100042E00");                    // Authenticate
            bool bVal = sio.ReadLine().StartsWith("40020100");
            if (bVal)
            {
                sio.WriteLine("0002860001");                    // Card pwr on
                bVal = sio.ReadLine().StartsWith("40028600");
            }
            if (bVal)
            {
                sio.WriteLine("00028000");                      // Get ATR
                string response = sio.ReadLine();
                if (response.StartsWith("40028000"))
                {
                    samOpen = true;
                    return response.Substring(8);
                }
            }
            return "";
        }


        /// <summary>
        /// Opens the SAM using the MCP protocol (MSR207)
        /// </summary>
        private string McpOpenSAM()
        {
            // ret starts non-zero, so nothing counts as success until a driver call actually
            // returns zero.
            byte[] data = new byte[64];
            IntPtr hpContext = Marshal.AllocHGlobal(56);
            IntPtr ret = (IntPtr)99;
            string response = string.Empty;

            if (handle != IntPtr.Zero)
            {
                readerContext[1] = 2;
                readerContext[2] = 1;
                readerContext[0] = 0;
                readerContext[4] = 0;
                readerContext[5] = 46;
                readerContext[6] = 4;
                readerContext[7] = (int)Marshal.AllocHGlobal(64);
                // The whole 64-byte buffer is copied, but slot 8 says 1, so only data[0] = 0 is
                // the value sent.
                data[0] = 0;
                Marshal.Copy(data, 0, (IntPtr)readerContext[7], 64);
                readerContext[8] = 1;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                ret = McpSet(handle, hpContext);
                Marshal.Copy(hpContext, readerContext, 0, 14);
                // Slot 9 is cleared so that, if the set fails, the final FreeHGlobal receives
                // IntPtr.Zero, which does nothing.
                readerContext[9] = 0;

                if (ret == IntPtr.Zero)
                {
                    readerContext[1] = 2;
                    readerContext[2] = 134;
                    // The input for this call is a single int with the value 1.
                    readerContext[7] = (int)Marshal.AllocHGlobal(4);
                    readerContext[8] = 1;
                    Marshal.WriteInt32((IntPtr)readerContext[7], 1);
                    readerContext[9] = (int)Marshal.AllocHGlobal(64);
                    readerContext[10] = 64;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = McpCall(handle, hpContext);
                    Marshal.Copy(hpContext, readerContext, 0, 14);
                    Marshal.FreeHGlobal((IntPtr)readerContext[7]);
                }
                if (ret == IntPtr.Zero)
                {
                    // This call keeps slot 1 and the 64-byte output buffer from the previous step.
                    // The reply bytes are formatted as two-digit uppercase hex, each followed by a
                    // space; for example, 3B 02 becomes "3B 02 ".
                    readerContext[2] = 128;
                    readerContext[7] = 0;
                    readerContext[8] = 0;
                    readerContext[10] = 64;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = McpCall(handle, hpContext);
                    Marshal.Copy(hpContext, readerContext, 0, 14);
                    byte[] response_data;
                    response_data = new byte[readerContext[11]];
                    Marshal.Copy((IntPtr)readerContext[9], response_data, 0, readerContext[11]);
                    for (int i = 0; i < response_data.Length; i++)
                    {
                        response += response_data[i].ToString("X02") + " ";
                    }
                    // The SAM is marked open once the reply from this third call has been read.
                    samOpen = true;
                }
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            Marshal.FreeHGlobal(hpContext);
            return response;
        }

        /// <summary>
        /// Closes the SAM and releases the reader
        /// </summary>
        private void CloseSAM()
        {
            // Unlike the other methods, this one checks the serial port before the handle. The
            // four commands are sent in turn and their replies are read and discarded.
            if (sio != null)
            {
                sio.WriteLine("00028100");              // Card power off
                sio.ReadLine();
                sio.WriteLine("0002860000");            // Power off (not always reliable)
                sio.ReadLine();
                sio.WriteLine("00020100042E01");        // Cancel authetication
                sio.ReadLine();
                sio.WriteLine("0002860000");            // Power off (not always reliable) again
                sio.ReadLine();
                samOpen = false;
                return;
            }
            // The native close runs four steps, and each step runs only if the previous status was
            // zero.
            IntPtr hpContext = Marshal.AllocHGlobal(56);

            if (handle != IntPtr.Zero)
            {
                byte[] data = new byte[64];
                readerContext[1] = 2;
                readerContext[2] = 129;
                readerContext[7] = 0;
                readerContext[8] = 0;
                // A 4-byte output buffer is placed in slot 9 for the first call.
                readerContext[9] = (int)Marshal.AllocHGlobal(4);
                readerContext[10] = 4;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                IntPtr ret = McpCall(handle, hpContext);

                if (ret == IntPtr.Zero)
                {
                    readerContext[2] = 134;
                    readerContext[7] = (int)Marshal.AllocHGlobal(4);
                    readerContext[8] = 1;
                    Marshal.WriteInt32((IntPtr)readerContext[7], 0);
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = McpCall(handle, hpContext);
                    Marshal.FreeHGlobal((IntPtr)readerContext[7]);
                }

                if (ret == IntPtr.Zero)
                {
                    readerContext[1] = 2;
                    readerContext[2] = 1;
                    readerContext[0] = 0;
                    readerContext[4] = 0;
                    readerContext[5] = 46;
                    readerContext[6] = 4;
                    readerContext[7] = (int)Marshal.AllocHGlobal(64);
                    // data[0] = 1 here, where McpOpenSAM sent 0 with the same slot values.
                    data[0] = 1;
                    Marshal.Copy(data, 0, (IntPtr)readerContext[7], 64);
                    readerContext[8] = 1;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = McpSet(handle, hpContext);
                    Marshal.Copy(hpContext, readerContext, 0, 14);
                }

                if (ret == IntPtr.Zero)
                {
                    // The 64-byte input buffer from the previous step is refilled with data[0] =
                    // 0. Slot 9 gets a new 4-byte output buffer, and that buffer is the one freed
                    // below.
                    readerContext[2] = 134;
                    data[0] = 0;
                    Marshal.Copy(data, 0, (IntPtr)readerContext[7], 64);
                    readerContext[8] = 1;
                    readerContext[9] = (int)Marshal.AllocHGlobal(4);
                    readerContext[10] = 4;
                    Marshal.Copy(readerContext, 0, hpContext, 14);
                    ret = McpCall(handle, hpContext);
                    Marshal.Copy(hpContext, readerContext, 0, 14);
                    Marshal.FreeHGlobal((IntPtr)readerContext[7]);
                    // samOpen is cleared only when all four steps succeed.
                    samOpen = false;
                }
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            Marshal.FreeHGlobal(hpContext);
        }


        /// <summary>
        /// handles send and response of an APDU
        /// </summary>
        /// <param name="apdu">command to send to card/SAM</param>
        /// <returns>response</returns>
        public override byte[] APDU(byte[] apdu)
        {
            // SAM exchanges are kept out of the engineering log; only card traffic is logged.
            if (!samOpen)
                FormMain.engineeringLog.CardSend(apdu);
            byte[] response = GetCardResponse(apdu);

            // The status words are the last two bytes of the reply. A 61xx status is followed by
            // sending 00 C0 00 00 xx. A 6Cxx status resends the first four header bytes with xx as
            // the last byte. For example, a reply ending 61 10 leads to 00 C0 00 00 10 being sent.
            if (response.Length > 1)
            {
                byte sw1 = response[response.Length - 2];
                byte sw2 = response[response.Length - 1];
                //
                // Handle 61xx and 6Cxx SW2 codes as per 7816
                //
                while (sw1 == 0x61 || sw1 == 0x6C)
                {
                    byte[] newData = new byte[5];
                    byte[] temp = null;
                    switch (sw1)
                    {
                        case 0x61:
                            newData[0] = newData[2] = newData[3] = 0;
                            newData[1] = 0xC0;
                            break;
                        case 0x6C:
                            // The 6C case reads four header bytes, so it needs an APDU of at least
                            // four bytes.
                            for (int i = 0; i < 4; i++)
                                newData[i] = apdu[i];
                            break;
                    }
                    newData[4] = sw2;
                    temp = GetCardResponse(newData);
                    // A reply of zero or one byte ends the loop, and response keeps its earlier
                    // status words.
                    if (temp.Length <= 1)
                        break;
                    sw1 = temp[temp.Length - 2];
                    sw2 = temp[temp.Length - 1];
                    // The previous two status bytes are dropped and the whole new reply is
                    // appended, so the result always ends with the latest status. For example, AA
                    // 61 02 followed by BB CC 90 00 gives AA BB CC 90 00.
                    byte[] responseTemp = (byte[])response.Clone();
                    int len = responseTemp.Length - 2;
                    response = new byte[len + temp.Length];
                    responseTemp.CopyTo(response, 0);
                    for (int i = 0; i < temp.Length; i++)
                        response[i + len] = temp[i];
                }
            }
            if (!samOpen)
                FormMain.engineeringLog.CardReceive(response);
            return response;
        }

        /// <summary>
        /// Checks whether this is a dongled device and records the dongle's serial number
        /// </summary>
        /// <returns>true if this is a dongled device</returns>
        public override bool Dongled()
        {
            // Each call re-reads the SAM, opening and closing it, before it reports the flag.
            GetSerialNumber();
            return m_bDongle;
        }

        /// <summary>
        /// Provides communication with the card/SAM
        /// </summary>
        /// <param name="apdu">command to send</param>
        /// <returns>response data - empty if no response</returns>
        private byte[] GetCardResponse(byte[] apdu)
        {
            // Native path: the input buffer is sized exactly to the APDU and the output buffer
            // holds 4096 bytes. The reply length is read from slot 11.
            IntPtr hpContext = Marshal.AllocHGlobal(56);
            byte[] response = null;

            if (handle != IntPtr.Zero)
            {
                readerContext[1] = 2;
                readerContext[2] = 133;
                readerContext[7] = (int)Marshal.AllocHGlobal(apdu.Length);
                readerContext[8] = apdu.Length;
                readerContext[9] = (int)Marshal.AllocHGlobal(4096);
                readerContext[10] = 4096;
                Marshal.Copy(apdu, 0, (IntPtr)readerContext[7], apdu.Length);
                Marshal.Copy(readerContext, 0, hpContext, 14);
                IntPtr ret = McpCall(handle, hpContext);
                Marshal.Copy(hpContext, readerContext, 0, 14);

                if (ret == IntPtr.Zero)
                {
                    response = new byte[readerContext[11]];
                    Marshal.Copy((IntPtr)readerContext[9], response, 0, readerContext[11]);
                }
                else
                {           // Return something to say that the communication didn't work
                    // A driver failure returns FF followed by the low byte of the status. APDU
                    // treats this pair like any other status word, and since FF is neither 61 nor
                    // 6C, it never loops on it.
                    response = new byte[2];
                    response[0] = 0xFF;
                    response[1] = (byte)((int)ret & 0xFF);
                }
                Marshal.FreeHGlobal((IntPtr)readerContext[7]);
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            else if (sio != null)         // Its a serial device
            {
                // Serial path: the APDU is appended as uppercase two-digit hex after the fixed
                // command prefix.
                string apduhex = "00028500";
                for (int i = 0; i < apdu.Length; i++)
                {
                    apduhex += string.Format("{0:X2}",apdu[i]);
                }
                sio.WriteLine(apduhex);
                string response2 = sio.ReadLine();
                if (response2.StartsWith("40028500"))
                {
                    // Each pair of characters after the 8-character prefix becomes one byte. For
                    // example, "400285009000" gives the two bytes 90 00. A pair that does not
                    // parse leaves its byte at 0.
                    response = new byte[response2.Length / 2 - 4];
                    for (int i = 0; i < response.Length; i++)
                    {
                        byte.TryParse(response2.Substring(i * 2 + 8, 2), NumberStyles.AllowHexSpecifier, null, out response[i]);
                    }
                }
                else if (response2.StartsWith("40028580"))         // Check for 6Cxx response
                {
                    response2 = sio.ReadLine();
                    if (response2.StartsWith("80028500"))
                    {
                        response = new byte[response2.Length / 2 - 4];
                        for (int i = 0; i < response.Length; i++)
                        {
                            byte.TryParse(response2.Substring(i * 2 + 8, 2), NumberStyles.AllowHexSpecifier, null, out response[i]);
                        }
                    }
                    else
                        response = new byte[0];
                }
                else
                    response = new byte[0];
            }
            Marshal.FreeHGlobal(hpContext);
            return response;
        }


        /// <summary>
        /// Reads the attached SAM and obtains the serial number.  The serial number is then used
        /// to identify whether a dongle is present and record the dongle's ID
        /// </summary>
        private void GetSerialNumber()
        {
            // A reply longer than 3 characters counts as a SAM being present. On the native path,
            // one byte gives "3B " (3 characters), which fails; two bytes give 6 characters, which
            // pass.
            byte[] apdu = new byte[64];
            if (OpenSAM().Length > 3)      // Response so card inserted
            {
                apdu = new byte[6];
                // The same six-byte command is sent twice, first with byte 1 set to 8 and then
                // with 10.
                apdu[0] = 0x20; apdu[1] = 8;
                apdu[2] = apdu[3] = apdu[4] = 0;
                apdu[5] = 8;
                byte[] response = APDU(apdu);

                // Copy the serial number over
                samSerial = string.Empty;
                // Copying stops at a zero byte, at any byte of 127 or more, or at the end of the
                // reply. For example, 31 32 33 34 35 36 37 38 90 00 stops at 0x90 and gives
                // "12345678".
                for (int i = 0; i < response.Length && response[i] != 0 && response[i] < 127; i++)
                {
                    samSerial += (char)response[i];
                }
                apdu[1] = 10;
                response = APDU(apdu);
                // MakeDongle reads eight characters, hence the length test. Only the first 8 bytes
                // of the second reply are compared with its output.
                if (samSerial.Length > 7)
                {
                    byte[] serHash = MakeDongle();
                    m_bDongle = true;
                    for (int i = 0; i < 8; i++)
                    {
                        if (serHash[i] != response[i])
                        {
                            m_bDongle = false;
                            break;
                        }
                    }
                }
            }
            else
                m_bDongle = false;

            // The SAM is closed on every path. When no valid dongle is found, the serial is
            // replaced by "00000000".
            CloseSAM();
            if (!m_bDongle)
                samSerial = "00000000";
        }

        /// <summary>
        /// Handles communication with the dongle SAM
        /// </summary>
        /// <param name="apdu">command ADPU</param>
        /// <returns>response</returns>
        public override byte[] DongleAPDU(byte[] apdu)
        {
            byte[] response;

            // Opens the SAM, sends the command and closes the SAM again. It returns an empty array
            // when no SAM answers.
            if (OpenSAM().Length > 3)      // Response so dongle inserted
            {
                response = APDU(apdu);
                CloseSAM();
            }
            else
                response = new byte[0];

            return response;
        }

        // Add this version to cope with code in other software.
        // dummy is 2 = No CloseSAM, 3 = No OpenSAM && No CloseSAM, 4 = No OpenSAM
        public override byte[] DongleAPDU(byte[] apdu, int dummy)
        {
            // Any dummy value other than 2, 3 or 4 behaves like the single-argument overload.
            // Modes 3 and 4 send the command without checking whether a SAM is open.
            byte[] response;

            if (dummy == 2) // No Close
            {
                if (OpenSAM().Length > 3)      // Response so dongle inserted
                {
                    response = APDU(apdu);
                }
                else
                    response = new byte[0];
            }
            else if (dummy == 3) // No Open and no Close
            {
                response = APDU(apdu);
            }
            else if (dummy == 4) // No Open
            {
                response = APDU(apdu);
                CloseSAM();
            }
            else
            {
                if (OpenSAM().Length > 3)      // Response so dongle inserted
                {
                    response = APDU(apdu);
                    CloseSAM();
                }
                else
                    response = new byte[0];
            }

            return response;
        }

        /// <summary>
        /// Calculates the dongle using a base serial number
        /// </summary>
        /// <returns>byte array of dongle ID bytes</returns>
        private byte[] MakeDongle()
        {
            // The first eight characters become bytes. The key packs characters 3, 4 and 5 into 24
            // bits: for "ABCDEFGH", 0x44 << 16 + 0x45 << 8 + 0x46 = 0x444546, which is 4474182.
            byte[] serNo = new byte[8];
            for (int i = 0; i < 8; i++)
                serNo[i] = (byte)samSerial[i];
            int encrKey = samSerial[3] << 16;
            encrKey += (samSerial[4] << 8);
            encrKey += (samSerial[5]);
            CP88Dongle encrypter = new CP88Dongle(encrKey);
            byte[] hash = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                // Each serial byte is passed through the same CP88Dongle instance, in order.
                hash[i] = encrypter.DecryptByte(serNo[i]);
            }
            return hash;
        }

        /// <summary>
        /// Gets human reader readable info for reader
        /// </summary>
        /// <returns>reader info string</returns>
        public override string GetReaderInfo()
        {
            // The dongle number shows "00000000" whenever the last serial check failed.
            return readerModel + " Version " + version + "\r\nDongle No. " + samSerial;
        }

        /// <summary>
        /// Gets serial number of dongle attached
        /// </summary>
        /// <returns>specified string</returns>
        public override string GetDongleNumber()
        {
            // Returns an empty string rather than the placeholder serial when no dongle was
            // verified.
            if (!m_bDongle)
                return "";
            return samSerial;
        }

        /// <summary>
        /// Gets status of reader
        /// </summary>
        /// <returns>flags specifying status of reader</returns>
        public override ReaderStatus GetReaderStatus()
        {
            // Chooses the poll routine by transport, in the same way as OpenSAM.
            if (handle != IntPtr.Zero)
                return GetStatusMcp();
            return GetStatusSerial();
        }

        /// <summary>
        /// Gets status of reader
        /// </summary>
        /// <returns>flags specifying status of reader</returns>
        private ReaderStatus GetStatusSerial()
        {
            // Starts from the last known state, so a missing port or a short reply returns that
            // state without the mag-data flag.
            ReaderStatus status = (cardInserted ? ReaderStatus.RS_CardPresent : ReaderStatus.RS_NoCard);
            if (sio != null)
            {
                bool oldInserted = cardInserted;
                sio.WriteLine("008200000100");           // Get configuration data
                // The query is written before the port is checked. If the port is closed, the
                // one-byte array fails the length test and nothing changes.
                byte[] readConfigData = new byte[1];
                if (sio.IsOpen())
                    readConfigData = TclInterpreter.Hex2Binary(sio.ReadLine(), 0, "00");  // Take rest of response as data part of buffer

                if (readConfigData.Length > 6)
                {
                    // For isIS65, either of the low two bits of byte 6 means a card is present,
                    // and the first detection also sends an extra command. Other readers keep a
                    // card present while any of the low three bits is set, but detect a new
                    // insertion only from the bit with value 4. For example, a byte of 1 keeps a
                    // present card present but does not register a new one.
                    if (isIS65)
                    {
                        if (!cardInserted && ((readConfigData[6] & 3) != 0))      // Card has been inserted
                        {
                            sio.WriteLine("00828000");
                            sio.ReadLine();
                        }
                        cardInserted = !((readConfigData[6] & 3) == 0);
                    }
                    else
                    {
                        if (cardInserted)
                            cardInserted = !((readConfigData[6] & 7) == 0);
                        else
                            cardInserted = !((readConfigData[6] & 4) == 0);
                    }

                    // A change in either direction, whether insertion or removal, arms the track
                    // buffer read.
                    if (oldInserted != cardInserted)
                    {       // Card state change
                        magPassDetected = true;
                        magBufferInterrogationCount = 3;
                    }

                    if (magPassDetected)
                    {     // Possible track data to check
                        // The buffer is used only when byte 3 is zero. Track data start at offset
                        // 4, and the buffer is then cleared. Any other result leaves
                        // magPassDetected set, so the next poll tries again.
                        sio.WriteLine("00018100");           // Read contents of buffer
                        readConfigData = TclInterpreter.Hex2Binary(sio.ReadLine(), 0, "00");  // Take rest of response as data part of buffer

                        if (readConfigData.Length > 6)
                        {
                            if (readConfigData[3] == 0)
                            {           // Response code OK
                                magDataReceived = InterpretMagData(readConfigData, 4);
                                sio.WriteLine("00018000");      // Clear the buffer so only get one report
                                sio.ReadLine();
                                magPassDetected = false;
                            }
                        }
                    }
                    status = (cardInserted ? ReaderStatus.RS_CardPresent : ReaderStatus.RS_NoCard);
                    if (magDataReceived)
                        status |= ReaderStatus.RS_MagDataAvailable;
                }
            }
            return (status);
        }
        private ReaderStatus GetStatusMcp()
        {
            // Unlike the serial poll, this starts from no flags and builds them from the fields at
            // the end.
            ReaderStatus status = ReaderStatus.RS_NoCard;

            if (handle != IntPtr.Zero)
            {
                bool oldInserted = cardInserted;
                byte[] rdrData = new byte[300];
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[0] = 0;
                readerContext[1] = 130;
                readerContext[4] = 0;
                readerContext[5] = 0;
                readerContext[6] = 1;
                // The 300-byte buffer in slot 9 serves both the status read and the track read
                // below, and is freed once at the end.
                readerContext[9] = (int)Marshal.AllocHGlobal(300);
                readerContext[10] = 300;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                IntPtr ret = McpGet(handle, hpContext);
                Marshal.Copy(hpContext, readerContext, 0, 14);
                if (ret == IntPtr.Zero)
                {
                    // Byte 0 of this reply carries the insertion bits, read with the same rules as
                    // byte 6 in the serial poll.
                    Marshal.Copy((IntPtr)readerContext[9], rdrData, 0, readerContext[11]);
                    if (isIS65)
                    {
                        if (!cardInserted && ((rdrData[0] & 3) != 0))      // Card has been inserted
                        {
                            readerContext[0] = 0;
                            readerContext[1] = 130;
                            // The extra call on first insertion applies only to isIS65, matching
                            // the serial path. Its result is not copied back.
                            readerContext[2] = 128;
                            readerContext[4] = 0;
                            Marshal.Copy(readerContext, 0, hpContext, 14);
                            ret = McpCall(handle, hpContext);
                        }
                        cardInserted = !((rdrData[0] & 3) == 0);
                    }
                    else
                    {
                        if (cardInserted)
                            cardInserted = !((rdrData[0] & 7) == 0);
                        else
                            cardInserted = !((rdrData[0] & 4) == 0);
                    }

                    if (oldInserted != cardInserted)
                    {       // Card state change
                        magPassDetected = true;
                        magBufferInterrogationCount = 3;
                    }

                    if (magPassDetected)
                    {     // Possible track data to check
                        // Track data are read into the same slot 9 buffer. Parsing starts at
                        // offset 0 here, against 4 on the serial path.
                        readerContext[1] = 1;
                        readerContext[2] = 129;
                        readerContext[7] = 0;
                        readerContext[8] = 0;
                        Marshal.Copy(readerContext, 0, hpContext, 14);
                        ret = McpCall(handle, hpContext);
                        Marshal.Copy(hpContext, readerContext, 0, 14);
                        if (ret == IntPtr.Zero)
                        {
                            byte[] response_data = new byte[readerContext[11]];
                            Marshal.Copy((IntPtr)readerContext[9], response_data, 0, response_data.Length);
                            magDataReceived = InterpretMagData(response_data, 0);

                            // The buffer is cleared only after a successful read, and only then is
                            // magPassDetected reset.
                            readerContext[1] = 1;
                            readerContext[2] = 128;
                            readerContext[7] = 0;
                            readerContext[8] = 0;
                            Marshal.Copy(readerContext, 0, hpContext, 14);
                            ret = McpCall(handle, hpContext);
                            Marshal.Copy(hpContext, readerContext, 0, 14);
                            magPassDetected = false;
                        }
                    }
                }
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
                Marshal.FreeHGlobal(hpContext);
                // The flags come from the fields even when the status read failed, so a failed
                // poll reports the previous state.
                if (cardInserted)
                    status |= ReaderStatus.RS_CardPresent;
                if (magDataReceived)
                    status |= ReaderStatus.RS_MagDataAvailable;
            }
            return status;
        }

        /// <summary>
        /// Processes the track data in the buffer
        /// </summary>
        /// <returns>true if tracks have data in</returns>
        private bool InterpretMagData(byte[] buffer, int offset)
        {
            // Layout from offset: a flag byte, one skipped byte, then three track lengths, then
            // the track data. Each track with data spends its length in bytes and contributes that
            // length minus 2 characters, with one byte skipped before and one after.
            bool dataFound = false;
            int[] trackLen = new int[3];
            ushort status;
            ushort mask;
            int loop, size, j;
            int get = offset;

            latestMagData = string.Empty;

            // The low three bits of the flag byte, one per track, are shifted into bits 4 to 6, so
            // masks 0x10, 0x20 and 0x40 test tracks 1, 2 and 3.
            status = (ushort)(((buffer[get] & 7) << 4) | 7);
            get += 2;
            for (loop = 0; loop < 3; loop++)
            {
                trackLen[loop] = buffer[get++] & 0xFF;
            }
            //
            // check whether there was data to send fromevery track
            //
            mask = 0x10;
            for (loop = 0; loop < 3; loop++)
            {
                // A flagged track adds "Error@" and consumes no bytes, so the next track's data
                // are read from the current position.
                if ((status & mask) != 0)
                {       // No data reported so insert a blank
                    latestMagData += ("Error@");
                    dataFound = true;
                }
                else
                {
                    size = trackLen[loop];
                    if (size > 0)
                    {
                        get++;
                        // For example, a length of 5 skips one byte, copies three characters and
                        // skips one more. With track 2 flagged and track 3 empty, the result is
                        // "ABC@Error@No Data@".
                        for (j = 2; j < size; j++)
                            latestMagData += ((char)buffer[get++]);
                        get++;
                        dataFound = true;
                    }
                    else
                    {
                        latestMagData += ("No Data");
                    }
                    latestMagData += ('@');
                }
                mask <<= 1;
            }

            // True when any track either has data or is flagged as an error. A result made only of
            // "No Data" entries gives false.
            return dataFound;
        }


        /// <summary>
        /// Gets the reader capabilities
        /// </summary>
        /// <returns>flags specifying reader capabilities</returns>
        public override ReaderCaps GetReaderCaps()
        {
            // Always reports mag-stripe reading and prompt support, whatever model was detected.
            return (ReaderCaps.RC_MagRead | ReaderCaps.RC_IncPrompt);
        }

        /// <summary>
        /// Enables the card and powers it up if it is detected in the reader
        /// </summary>
        /// <returns>ATR string</returns>
        public override byte[] ActivateCard()
        {
            byte[] atr = new byte[0];

            if (handle != IntPtr.Zero)
            {                   // Reader is MCP
                IntPtr hpContext = Marshal.AllocHGlobal(56);

                readerContext[1] = 2;
                // Uses a different call code once the card has been powered, so repeat activations
                // take the other path.
                readerContext[2] = (cardPowered ? 130 : 128);
                readerContext[7] = 0;
                readerContext[8] = 0;
                readerContext[9] = (int)Marshal.AllocHGlobal(300);
                readerContext[10] = 300;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                IntPtr ret = McpCall(handle, hpContext);
                Marshal.Copy(hpContext, readerContext, 0, 14);
                Marshal.FreeHGlobal(hpContext);
                // On failure, an empty ATR is returned and cardPowered is left unchanged.
                if (ret == IntPtr.Zero)
                {
                    atr = new byte[readerContext[11]];
                    Marshal.Copy((IntPtr)readerContext[9], atr, 0, readerContext[11]);
                    ProcessATR(atr);
                    FormMain.engineeringLog.CardATR(atr);
                    cardPowered = true;
                }
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            else if (sio != null)
            {
                sio.WriteLine("00028000");              // Get ATR
                string response = sio.ReadLine();
                if (response.StartsWith("40028000"))
                {
                    // The serial path only reads the ATR, as the hex after the 8-character prefix.
                    string atrResponse = response.Substring(8);
                    atr = TclInterpreter.Hex2Binary(atrResponse, 0, "00");
                    ProcessATR(atr);
                    FormMain.engineeringLog.CardATR(atr);
                    cardPowered = true;
                }
            }
            return atr;
        }

        /// <summary>
        /// Deactivates the card
        /// </summary>
        public override void DeactivateCard()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[1] = 2;
                readerContext[2] = 129;
                readerContext[7] = 0;
                readerContext[8] = 0;
                readerContext[9] = (int)Marshal.AllocHGlobal(4);
                readerContext[10] = 4;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                // The driver status is ignored.
                McpCall(handle, hpContext);
                Marshal.FreeHGlobal(hpContext);
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            else if (sio != null)
            {
                sio.WriteLine("00028100");              // Card power off
                sio.ReadLine();

            }
            // Cleared whatever the outcome, so the next ActivateCard uses the first-power code.
            cardPowered = false;
        }

        /// <summary>
        /// Ejects any card present
        /// </summary>
        public override void Eject()
        {
            if (handle != IntPtr.Zero)
            { 
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[1] = 0x82;
                readerContext[2] = 0x81;
                {
                    readerContext[7] = 0;
                    readerContext[8] = 0;
                    readerContext[9] = (int)Marshal.AllocHGlobal(4);
                    readerContext[10] = 4;
                }
                Marshal.Copy(readerContext, 0, hpContext, 14);
                // The driver status is ignored here as well.
                McpCall(handle, hpContext);
                Marshal.FreeHGlobal(hpContext);
                Marshal.FreeHGlobal((IntPtr)readerContext[9]);
            }
            else if (sio != null)
            {
                sio.WriteLine("00828100");              // Card eject command
                sio.ReadLine();
            }
            // Ejecting also marks the card as unpowered.
            cardPowered = false;
        }

        /// <summary>
        /// Gets mag stripe data if on card read from buffer - caller should check for valid data in buffer first
        /// </summary>
        /// <returns>track data in @ delimited buffer - blank fields if not found</returns>
        public override string GetMagStripeData()
        {
            // One-shot: the first call after a read returns the tracks, and later calls return the
            // placeholder until the next poll reads new data.
            if (magDataReceived)
            {
                magDataReceived = false;
                return latestMagData;
            }
            return "Blank@Blank@Blank";
        }

        /// <summary>
        /// Handles L command for Magtek reader's LEDs
        /// </summary>
        /// <param name="items">collection of tokens decomposed from the command string</param>
        protected void DoLedCommand(string[] items)
        {
            byte[] ledcmd = new byte[4];
            ledcmd[0] = 0;          // Off
            // Tokens after the command letter are matched as case-insensitive substrings, and a
            // later token overrides an earlier one. "Off" anywhere wins and stops the scan: "L
            // Green Red" gives 1, and "L Red Off Green" gives 0.
            for (int i = 1; i < items.Length; i++)
            {
                if (items[i].IndexOf("Green", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    ledcmd[0] = 0x02;
                if (items[i].IndexOf("Red", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    ledcmd[0] = 0x01;
                if (items[i].IndexOf("Off", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    ledcmd[0] = 0;
                    break;
                }
            }
            ledcmd[1] = ledcmd[2] = ledcmd[3] = 0;

            // The native path sends the four-byte LED value through McpSet. The serial path
            // appends it as hex to a fixed command string.
            if (handle != IntPtr.Zero)
            {
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[1] = 0x81;
                readerContext[2] = 0x01;
                readerContext[0] = 0;
                readerContext[4] = 0;
                readerContext[5] = 0;
                readerContext[6] = 1;
                readerContext[7] = (int)Marshal.AllocHGlobal(4);
                readerContext[8] = 4;
                Marshal.Copy(ledcmd, 0, (IntPtr)readerContext[7], 4);
                Marshal.Copy(readerContext, 0, hpContext, 14);
                McpSet(handle, hpContext);
                Marshal.FreeHGlobal(hpContext);
                Marshal.FreeHGlobal((IntPtr)readerContext[7]);
            }
            else if (sio != null)
            {
                sio.WriteLine("008101000100" + Utilities.MakeHexString(ledcmd, 0, false));
                sio.ReadLine();
            }


        }

        /// <summary>
        /// Processes commands for operations specific to this device
        /// </summary>
        /// <param name="command">command string</param>
        /// <returns>string with response from specific command</returns>
        public override string SpecialCommand(string command)
        {
            // Splits on spaces, tabs and newlines, and drops empty tokens.
            string[] items = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (items[0] == "L")
            {               // LED command for this device
                DoLedCommand(items);
            }
            if (items[0] == "C" || items[0] == "Z")
            {           // Switch card mode
                int mode = 0;
                // A missing or non-numeric second token leaves mode at 0, because TryParse sets
                // its output to 0 when it fails.
                int.TryParse(items.Length > 1 ? items[1] : string.Empty, out mode);
                SetCardMode(mode);
            }
            // Always returns an empty string, whichever command ran.
            return string.Empty;
        }

        /// <summary>
        /// Gets serial number of attached reader/dongle
        /// </summary>
        /// <returns>serial number</returns>
        public override string GetSerial()
        {
            return samSerial;
        }

        /// <summary>
        /// Gets the reader model as a string
        /// </summary>
        /// <returns>reader model</returns>
        public override string GetReaderModel()
        {
            return readerModel;
        }

        /// <summary>
        /// Sets the card mode so an external card can be read usually
        /// </summary>
        /// <param name="mode"> 0 internal, 1 external</param>
        public void SetCardMode(int mode)
        {
            byte[] cmd = new byte[64];
            // The mode is cast to a byte, so 257 becomes 1. On the native path only cmd[0] is
            // sent, since slot 8 is set to 1.
            cmd[0] = (byte)mode;
            if (handle != IntPtr.Zero)
            {
                IntPtr hpContext = Marshal.AllocHGlobal(56);
                readerContext[1] = 0x02;
                readerContext[2] = 0x01;
                readerContext[0] = 0;
                readerContext[4] = 0;
                readerContext[5] = 1;
                readerContext[6] = 4;
                readerContext[7] = (int)Marshal.AllocHGlobal(64);
                Marshal.Copy(cmd, 0, (IntPtr)readerContext[7], 64);
                readerContext[8] = 1;
                Marshal.Copy(readerContext, 0, hpContext, 14);
                McpSet(handle, hpContext);
                // The context is copied back after the set, but no slot from it is read here.
                Marshal.Copy(hpContext, readerContext, 0, 14);
                Marshal.FreeHGlobal((IntPtr)readerContext[7]);
                Marshal.FreeHGlobal(hpContext);
            }
            else if (sio != null)         // It's a serial reader
            {
                // The serial path sends the mode bytes as hex appended to a fixed command string.
                sio.WriteLine("000201000401" + Utilities.MakeHexString(cmd, 1, false));                    // Allow external card
                sio.ReadLine();
            }
        }

    }
}
