/*
 * Drives magnetic-stripe encoding on a Magtek IS380 reader, on top of the IS350 base class,
 * through text commands passed to SpecialCommand. "M" subcommands stage a coercivity value and up
 * to three track strings in fields; "M W" then encodes them and "M WR" reads back a status code.
 * Each reader call fills the shared readerContext int array and copies its first 14 ints into a
 * 56-byte unmanaged block. It then calls McpSet, McpGet or McpCall with the handle and, where a
 * reply is needed, copies the block back into readerContext.
 */
using System;
using System.Runtime.InteropServices;

namespace CPTester
{
    class CMagtekIS380 : CMagtekIS350
    {
        //Track data for write/encode
        String[] trackWriteData;
        /// <summary>
        /// Holds 0 for low, 1 for high, or 2 for any other "M C" argument, and starts at 2.
        /// DoMagWrite sends it as the first byte of its coercivity request.
        /// </summary>
        int coercivity;

        public CMagtekIS380()
        {
            readerModel = "Magtek IS380";
            rdrType = CCardReader.SupportedReaders.Magtek380;
            trackWriteData = new String[3];
            // An empty string marks a track as unstaged, and DoMagWrite gives such a track header
            // code 2.
            trackWriteData[0] = trackWriteData[1] = trackWriteData[2] = "";
            coercivity = 2;
        }

        override public ReaderCaps GetReaderCaps()
        {
            return ReaderCaps.CarrierRead | ReaderCaps.CarrierWrite | ReaderCaps.Leds | ReaderCaps.ControllableLeds;
        }

        override public string SpecialCommand(string command)
        {
            String result = String.Empty;
            // Runs of spaces, tabs and newlines collapse, so "M  T1 abc" yields the args M, T1 and
            // abc.
            String[] args = command.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
	        switch(args[0])
	        {
		        case "L":
                    DoLedCommand(args);
			        break;
		        case "C":
                    // A missing or non-numeric mode falls back to 0.
                    int mode = 0;
                    if( args.Length > 1 )
                        Int32.TryParse(args[1], out mode);
                    SetCardMode(mode);
                    break;
                case "M":
                    if( args.Length > 1 )
                    {
                        String path = "";
                        if( args.Length > 2 )
                            path = command.Substring(command.IndexOf(args[2]));
                        // For example, "M C High" sets coercivity to 1, while "M C" passes an
                        // empty string and falls back to 2.
                        result = DoMagWriteCommands(args[1], path);
                    }
                    break;
	        }
            return result;
        }

        private string DoMagWriteCommands(String command, String args)
        {
	        String result = String.Empty;
	        switch(command)
	        {
                case "C":
			        switch(args)
			        {
				        case "L":
				        case "Low":
				        case "low":
                            coercivity = 0;
					        break;
				        case "H":
				        case "High":
				        case "high":
                            coercivity = 1;
					        break;
				        default:
					        coercivity = 2;
					        break;
			        }
			        break;
		        case "T1":
			        // An empty argument keeps the previously staged text. A stored "E" is treated
			        // as a marker rather than data by DoMagWrite.
			        if( args.Length > 0 ) trackWriteData[0] = args;
			        break;
		        case "T2":
			        if( args.Length > 0 ) trackWriteData[1] = args;
			        break;
		        case "T3":
			        if( args.Length > 0 ) trackWriteData[2] = args;
			        break;
		        case "W":
		            // Auto-consume stays off for the whole write and is switched back on
		            // afterwards, with the write itself run between two ejects.
		            EnableAutoConsume(false);
		            Eject();
		            DoMagWrite();
			        Eject();
			        EnableAutoConsume(true);
			        break;
                case "WR":
			        result = GetWriteResult();
			        break;
	        }
	        return result;
        }

        private void EnableAutoConsume(Boolean enable)
        {
            Byte[] data = new byte[4];
	        // 56 bytes hold the 14 four-byte ints of readerContext that form the request.
	        IntPtr reqPtr = Marshal.AllocHGlobal(56);

	        readerContext[1] = 0x82;
	        readerContext[2] = 1;
	        readerContext[0] = 0;
	        readerContext[4] = 0;
	        readerContext[5] = 3;   /* Auto-Consume */
	        readerContext[6] = 3;   /* 3 bytes */

	        // The pointer is kept in slot 7; only data[0] carries the enable flag, and slot 8
	        // declares a size of 1.
	        readerContext[7] = (int)Marshal.AllocHGlobal(4);	//3 passed to reader plus one for LRC
	        data[0] = (Byte)(enable ? 1 : 0);
	        data[1] = 0;
	        data[2] = 0;
	        data[3] = 0;
	        readerContext[8] = 1;			//Size of buffer
	
	        Marshal.Copy(data, 0, (System.IntPtr)readerContext[7], 4);
	
	        Marshal.Copy(readerContext, 0, reqPtr, 14);
	        McpSet(handle, reqPtr);
            Marshal.FreeHGlobal((System.IntPtr)readerContext[7]);
	        Marshal.FreeHGlobal(reqPtr);
        }

	    private String GetWriteResult()
	    {
		    String result = "Error";
		    Byte[] data = new byte[30];
		    IntPtr reqPtr = Marshal.AllocHGlobal(56);

		    readerContext[0] = 0;			//Interface Number
		    readerContext[1] = 0x82;            //Command            
		    readerContext[4] = 0;			//Low High size
		    readerContext[5] = 8;			//Write Status
		    readerContext[6] = 4;			//Timeout

		    // Slot 9 points to the 30-byte reply buffer and slot 10 gives its capacity.
		    readerContext[9] = (int)Marshal.AllocHGlobal(30);
		    readerContext[10] = 30;

		    Marshal.Copy(readerContext, 0, reqPtr, 14);
		    IntPtr responsePtr = McpGet(handle, reqPtr);
		    // Copying the block back picks up slot 11, the number of reply bytes written into the
		    // slot 9 buffer.
		    Marshal.Copy(reqPtr, readerContext, 0, 14);
            // Only a zero return is read as a reply; any other return leaves the result as
            // "Error".
            if( responsePtr == IntPtr.Zero )
            {
                Marshal.Copy((System.IntPtr)readerContext[9], data, 0, readerContext[11]);
            
                // Statuses 0x81 and 0x82, and any code not listed, also leave "Error".
                switch(data[0])
                {
                    case 0x81:	//MTWR_STATUS_COMM_ERROR                    
                    case 0x82:	//MTWR_STATUS_FAILED 			
					    break;
                    case 0x00:	//MTWR_STATUS_GOOD				
                        result = "OK";
					    break;	
                    case 7:		//MTWR_STATUS_TIMEOUT			
                        result = "Timeout";
					    break;
                    case 8:		//MTWR_STATUS_BUSY                    
                        result = "Busy";
					    break;
                    case (Byte)0x80://MTWR_STATUS_JAM                    
                        result = "Jam";
					    break;
                    case (Byte)0x83://MTRD_STATUS_FAILED                    
                        result = "Failed";
					    break;
                    case (Byte)0x84://MTWR_STATUS_NO_CARD               
                        result = "No Write";
					    break;
                }
            }
		    Marshal.FreeHGlobal(reqPtr);
		    Marshal.FreeHGlobal((System.IntPtr)readerContext[9]);
		    return result;
	    }

        private void DoMagWrite()
	    {
		    int i, n;
		    Byte[] data = new byte[256];
		    IntPtr reqPtr = Marshal.AllocHGlobal(56);

		    readerContext[0] = 0;
		    readerContext[1] = 0x01;
		    readerContext[2] = 0x01;  /* Set Outputs */
		    readerContext[3] = 0;
		    readerContext[4] = 0;  /* Low byte of string length */
		    readerContext[5] = 0x2;  //Coercivity setting
		    readerContext[6] = 0x1;  /* HI byte of string length */
		    // One 256-byte buffer serves both the coercivity request and the track payload, and it
		    // is freed at the end of the method.
		    readerContext[7] = (int)Marshal.AllocHGlobal(data.Length);
		    data[0] = (Byte)coercivity;
		    // Four bytes go out, and only the first carries coercivity; the rest are zero.
		    Marshal.Copy(data, 0, (System.IntPtr)readerContext[7], 4);
		    readerContext[8] = 4;

		    Marshal.Copy(readerContext, 0, reqPtr, (int)14);
		    IntPtr responsePtr = McpSet(handle, reqPtr);
		    Marshal.Copy(reqPtr, readerContext, 0, 14);
	
		    readerContext[2] = 0x85;

		    n=0;
		    // Builds a header of three two-byte pairs, in track order: "E" gives 1,0; text gives 0
		    // followed by its length; empty gives 2,0.
		    for( i = 0; i < 3; i++ )
		    {
			    if( trackWriteData[i]=="E" )
			    {		
				    data[n++] = (Byte)1;
				    data[n++] = 0;
			    }
			    else if( trackWriteData[i].Length > 0 )
			    {
				    data[n++] = (Byte)0x00;
				    data[n++] = (Byte)trackWriteData[i].Length;
			    }
			    else
			    {
				    data[n++] = 0x02;
				    data[n++] = 0;
			    }
		    }
		    // Appends each track's text after the 6-byte header, one byte per char, stopping at
		    // 256 bytes and so at most 250 text bytes. For example, T1 "ABC", T2 empty and T3 "E"
		    // give 00 03 02 00 01 00 41 42 43, with n = 9.
		    for( i= 0; i < 3; i++ )
		    {
			    if( trackWriteData[i].Length > 0 && trackWriteData[i] != "E" )
				    for( int j = 0; j < trackWriteData[i].Length && n < data.Length; j++ )
					    data[n++] = (Byte)trackWriteData[i][j];
		    }

		    Marshal.Copy(data, 0, (System.IntPtr)readerContext[7], n);
		    readerContext[8] = n;
		    Marshal.Copy(readerContext, 0, reqPtr, (int)14);
		    responsePtr = McpCall(handle, reqPtr);
		    Marshal.Copy(reqPtr, readerContext, 0, 14);

		    // A second call with no payload follows, and status polling runs only if that call
		    // returns zero.
		    readerContext[1] = 0x82;
		    readerContext[2] = 0x83;  /* Set Outputs */
		    readerContext[8] = 0;

		    Marshal.Copy(readerContext, 0, reqPtr, (int)14);
		    responsePtr = McpCall(handle, reqPtr);
		    Marshal.Copy(reqPtr, readerContext, 0, 14);
		    if( responsePtr == IntPtr.Zero )
		    {
                readerContext[2] = 0x00;
                readerContext[4] = 0;			//Low High size
                readerContext[5] = 8;			//Write Status
                readerContext[6] = 4;			//Timeout

                readerContext[9] = (int)Marshal.AllocHGlobal(30);
                readerContext[10] = 30;

                Boolean cardPresent = true;
                // Polls every 500 ms for about 10 s. The loop waits for bit 0x20 of the status
                // byte to be set, then ends once it clears; a nonzero McpGet return or the timeout
                // also ends it.
                int endTime = Environment.TickCount + 10000;
                Boolean cardSeen = false;
                    
                while( cardPresent )
                {
                    System.Threading.Thread.Sleep(500);
                    // Clearing data[0] before each poll keeps a stale status byte from being read
                    // as fresh.
                    data[0] = 0;
                    Marshal.Copy(readerContext, 0, reqPtr, 14);
                    responsePtr = McpGet(handle, reqPtr);
                    Marshal.Copy(reqPtr, readerContext, 0, 14);
                    if (responsePtr == IntPtr.Zero) 
                    {
                        Marshal.Copy((System.IntPtr)readerContext[9], data, 0, readerContext[11]);
                        if (cardSeen)
                        {
                            if ((data[0] & 0x20) == 0) cardPresent = false;
                        }
                        else
                        {
                            if( (data[0] & 0x20) != 0 ) cardSeen = true;
                        }
                    }
                    else
                        cardPresent = false;
                    if( Environment.TickCount > endTime ) cardPresent = false;
                }
                // Frees the status buffer here, since it exists only on the polling path.
                Marshal.FreeHGlobal((System.IntPtr)readerContext[9]);
		    }
		    Marshal.FreeHGlobal((System.IntPtr)readerContext[7]);
		    Marshal.FreeHGlobal(reqPtr);
	    }
    }
}
