/*
 * Simulates a smart card described in an XML file, so that command APDUs sent to it get byte-array
 * responses. LoadSimFile reads one of two layouts and fills the shared fields on CardSimulator: a
 * cardsim root with magstripe and chip elements, or a root whose WSData children hold track
 * variables and an embedded MF document. StartCard returns the cold ATR. CardResponse first lets
 * ExplicitAPDU answer by prefix match, then dispatches on the instruction byte to the PSE or the
 * selected application. Selecting an application sets activeApp, which most later commands act on;
 * a new select or StopCard saves that application's dynamic data.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CPTester;

namespace CardSim
{
	/// <summary>
	/// Summary description for CardSimulator.
	/// </summary>
	public class CardSimulator
	{
		/// <summary>
		/// Applications in load order; SELECT scans this list in order, so the first application
		/// whose FCI matches wins.
		/// </summary>
		public ArrayList cardApps;
		public bool simFileLoaded;
		public bool pseActive;
		/// <summary>
		/// In the cardsim layout these come from the first and last children of the atr element; in
		/// the other layout both refer to one fixed array.
		/// </summary>
		public byte[] coldATR, warmATR;
		/// <summary>
		/// Index 0 is track1, 1 is track2, 2 is track3 and 3 is jis; an absent track stays an empty
		/// string.
		/// </summary>
		public string[] magtracks;
		public string readerSerial;

		private string loadingFolder;
		
		public bool powerOn;

		/// <summary>
		/// One Crypto instance, passed to every CardApplication this simulator creates.
		/// </summary>
		Crypto crypt;
		
		
		/// <summary>
		/// Application chosen by the last matching SELECT; it is null while the PSE is selected or
		/// before any application is selected.
		/// </summary>
		CardApplication activeApp;
		CardRecord getDataTags;
		PSE pse;
		ExplicitAPDU apduSet;

		/// <summary>
		/// If the file does not exist, simFileLoaded stays false and StartCard returns a null ATR.
		/// </summary>
		public CardSimulator( string simFile, string serial)
		{
			
			pse = null;
			cardApps = new ArrayList();
			simFileLoaded = false;
			coldATR = null;
			warmATR = null;
			magtracks = new string[4];
			magtracks[0] = magtracks[1] = magtracks[2] = magtracks[3] = "";
			readerSerial = serial;
			crypt = new Crypto("");
			
			pse = null;
			pseActive = false;
			activeApp = null;
			getDataTags = null;
			powerOn = false;

			LoadSimFile( simFile );

		}

		/// <summary>
		/// The cold ATR is returned even when no file loaded, in which case it is null.
		/// </summary>
		public byte[] StartCard()
		{
			if( simFileLoaded )
				powerOn = true;

			return coldATR;
		}

		public void StopCard()
		{
			if( activeApp != null )
			{
				activeApp.SaveDynamicData();
			}	
		}

		/// <summary>
		/// Resets all four tracks first, so tracks missing from this element end up empty; a
		/// repeated element overwrites the earlier one.
		/// </summary>
		private void LoadMag( XmlElement root )
		{
			magtracks[0] = magtracks[1] = magtracks[2] = magtracks[3] = "";
			foreach( XmlElement e in root)
			{
				if( e.Name == "track1" )
					magtracks[0] = e.InnerText;
				else if( e.Name == "track2" )
					magtracks[1] = e.InnerText;
				else if( e.Name == "track3" )
					magtracks[2] = e.InnerText;
				else if( e.Name == "jis" )
					magtracks[3] = e.InnerText;
			}
		}
        /// <summary>
        /// Runs at most once per instance because of the simFileLoaded guard; a missing file
        /// returns silently, while malformed XML makes XmlDocument.Load throw.
        /// </summary>
        public void LoadSimFile(string simFile)
        {
            if (simFileLoaded)
                return;

            FileInfo fi = new FileInfo(simFile);
            if (fi.Exists == false)
                return;

            // Kept so that each CardApplication is built with the sim file's directory.
            loadingFolder = fi.DirectoryName;

            XmlDocument doc = new XmlDocument();
            doc.Load(simFile);
            XmlNode root = doc.DocumentElement;

            IEnumerator eList = root.GetEnumerator();

            // The root element name selects the layout: cardsim is read directly, and any other
            // root is searched for WSData children.
            if (root.Name == "cardsim")
                while (eList.MoveNext())
                {
                    // Every child of the root must be an element, since any other node type makes
                    // this cast throw.
                    XmlElement e = (XmlElement)eList.Current;

                    if (e.Name == "magstripe")
                        LoadMag(e);
                    else if (e.Name == "chip")
                        LoadChipData(e);
                }
            else
            {
                while (eList.MoveNext())
                {
                    XmlElement e = (XmlElement)eList.Current;

                    if (e.Name == "WSData")
                    {
                        for (XmlNode rootChild = e.FirstChild; rootChild != null; rootChild = rootChild.NextSibling)
                        {
                            switch (rootChild.Name)
                            {
                                case "Variable":
                                    // LoadMBMag scans from this node through all its later
                                    // siblings, so the last sibling that names a track sets it.
                                    LoadMBMag(rootChild);
                                    break;
                                case "RawData":
                                    LoadMBChipData(rootChild);
                                    break;
                            }
                        }
                    }
                }
            }
            // Set even when no recognised element was found, which blocks any later load into this
            // instance.
            simFileLoaded = true;
        }

		private void LoadChipData( XmlElement root )
		{
			IEnumerator eList = root.GetEnumerator();

			while( eList.MoveNext() )
			{
				XmlElement e = (XmlElement) eList.Current;

				if( e.Name == "atr" )
				{
					// With a single child element, the cold and warm ATRs are decoded from the
					// same text.
					XmlElement tmpE = (XmlElement) e.FirstChild;
					coldATR = TclInterpreter.Hex2Binary( tmpE.InnerText, 0, "0");
					tmpE = (XmlElement) e.LastChild;
					warmATR = TclInterpreter.Hex2Binary( tmpE.InnerText, 0, "0");
				}
				else if( e.Name == "pse" )
				{
					pse = new PSE();
					pse.LoadFromXML( e );
				}
				else if( e.Name == "application" )
				{
					CardApplication app = new CardApplication( loadingFolder, crypt );
					app.LoadFromXML( e );
					cardApps.Add( app );
				}
                else if (e.Name == "getdata")
                {
                    getDataTags = new CardRecord();
                    getDataTags.LoadFromXML(e);
                }
                else if (e.Name == "explicit")
                {
                    apduSet = new ExplicitAPDU();
                    apduSet.LoadFromXML(e);
                }
			}
		}

        /// <summary>
        /// The RawData text is itself XML and is parsed as a separate document; only the first MF
        /// element found is used.
        /// </summary>
        private void LoadMBChipData(XmlNode root)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(root.InnerText);

            // Both fields share this one array, so a change through either one shows in the other.
            coldATR = warmATR = new Byte[]
                   {
                     0x3B, 0x6F, 0x00, 0x00, 0x80, 0x31, 0xE0, 0x6B,
                     0x04, 0x06, 0x03, 0x04, 0x50, 0x55, 0x55, 0x55,
                     0x55, 0x55, 0x55
                   };

            //Load PSE and Applications as MF data
            XmlNodeList tempNodes = doc.GetElementsByTagName("MF");

            if (tempNodes.Count > 0)
            {
                XmlNode MF = tempNodes[0];
                XmlNode tempNode = MF.SelectSingleNode("PSE");
                if (tempNode != null)
                {
                    pse = new PSE();
                    pse.LoadFromMBXML(tempNode);
                }

                XmlNodeList appNodes = MF.SelectNodes("Application");

                for (int ind = 0; ind < appNodes.Count; ++ind)
                {
                    CardApplication app = new CardApplication(loadingFolder, crypt);                    
                    app.LoadFromMBXML(appNodes[ind]);
                    cardApps.Add(app);
                }
            }
        }

        /// <summary>
        /// Only nodes with a Name attribute of Track1 or Track2 are used; track 3 and jis keep
        /// their earlier values.
        /// </summary>
        private void LoadMBMag(XmlNode root)
        {
            for (XmlNode rootChild = root; rootChild != null; rootChild = rootChild.NextSibling)
            {
                XmlNode nameAttr = rootChild.Attributes.GetNamedItem("Name");
                if (nameAttr != null)
                {
                    switch (nameAttr.InnerText)
                    {
                        case "Track1":
                            magtracks[0] = rootChild.InnerText;
                            break;
                        case "Track2":
                            magtracks[1] = rootChild.InnerText;
                            break;
                    }
                }
            }
        }

		/// <summary>
		/// Clears the PSE, the application list, the get data tags and the explicit APDUs
		/// </summary>
		public void ClearCardData()
		{
			// The ATRs, magstripe tracks and simFileLoaded are left as they are, so LoadSimFile
			// will not reload into this instance.
			if(pse != null)
				pse = null;

			cardApps.Clear();
			activeApp = null;
			pseActive = false;

			if(getDataTags != null)
				getDataTags = null;
            
            if (apduSet != null)
                apduSet.Clear();
		}

		/// <summary>
		/// Responds to APDU commands given the command bytes
		/// </summary>
		public byte[] CardResponse( byte[] command )
		{
			// The command needs at least five bytes (class, instruction, P1, P2, length), or the
			// header reads throw.
			int tag;
			bool goodCommand = true;

			byte cla = command[0];
			byte ins = command[1];
			byte p1 = command[2];
			byte p2 = command[3];
			byte lc = command[4];
			
			// Default status 6D 00; it is returned unchanged when nothing below produces a
			// response.
			byte[] response = new byte[2];
			response[0] = 0x6d;
			response[1] = 0x00;

            if (apduSet != null)
            {
                response = apduSet.Respond(command, response);
                // An explicit response whose first byte is 0x6d cannot be told apart from no
                // match, so it falls through to normal handling.
                if (response[0] != 0x6d)
                    return response;
            }

			switch( ins )
			{
				case (byte)0x82:
					if( cla != 0)
					{
						goodCommand = false;
						break;
					}
					if( activeApp == null )
					{
						break;
					}
					response = activeApp.des.ExternalAuthenticate(activeApp, command);
					break;
				case (byte)0x84:	//Get Challenge
					if( cla != 0)
					{
						goodCommand = false;
						break;
					}
					if( activeApp == null )
					{
						break;
					}
					response = activeApp.GetChallenge();
					break;
				case (byte)0x24:
					if( cla != 0x8c && cla != 0x84)
						goodCommand = false;
					else
						if( activeApp != null )
						response = activeApp.des.PINChange( activeApp, command );
					break;
				case (byte)0x1E:
				case (byte)0x18:
					if( cla != 0x8c && cla != 0x84)
						goodCommand = false;
					else
						if( activeApp != null )
							response = activeApp.des.ApplicationBlock( activeApp, command );
					break;
				case (byte)0x88:
					if( cla != 0)
						goodCommand = false;
					else if( activeApp != null && activeApp.rsa != null)
						response = activeApp.rsa.InternalAuthenticate( activeApp, command );
					break;
				case (byte)0x20:
					if( cla != 0)
						goodCommand = false;
					else if( activeApp != null && activeApp.pin != null )
						response = activeApp.pin.Verify( command, activeApp );
					break;
				case (byte)0xA4:
					// Preset to 6A 82 so that a select matching neither the PSE nor any
					// application returns that status.
					response[0] = 0x6a;
					response[1] = 0x82;
					if( cla != 0 )
						goodCommand = false;
					else
					{
						// The old application's dynamic data is saved before the selection can
						// change.
						if( activeApp != null )
							activeApp.SaveDynamicData();
						// The PSE is tested before the applications, and a PSE match clears
						// activeApp.
						if( (pse != null) && pse.fci.SelectMatch( command ) )
						{
							response = pse.fci.DoSelection();
							pseActive = true;
							activeApp = null;
							break;
						}
						foreach(CardApplication app in cardApps)
						{
							if( app.fci.SelectMatch( command ) )
							{
								response = app.fci.DoSelection();
								activeApp = app;
								// Each successful select resets this application's
								// processing-options flag and its GenerateAC counter.
								app.gpoSeen = false;
								app.genacCount = 0;
								pseActive = false;
								break;
							}
						}
					}
					break;
				case (byte)0xa8:
					if( cla != (byte)0x80 )
					{
						goodCommand = false;
						break;
					}
					if( activeApp != null)
						response = activeApp.GetProcessingOptions( command );
					break;
				case (byte)0xB2:
					if( cla != 0 )
					{
						goodCommand = false;
					}
					else
					{
						if( pseActive )
						{
							// The SFI is held in the top five bits of P2; for example, P2 0x0C
							// shifted right three gives SFI 1.
							if( p2>>3 != pse.file.SFI )
								break;
							else
								response = pse.file.ReadRecord(p1, true);
						}
						else if( activeApp != null )
							response = activeApp.ReadRecord( p1, p2 );
					}
					break;
				case 0xCA:
				if(cla != 0x80 && cla != 0)
				{
					goodCommand = false;
					break;
				}
					response[0] = 0x6a;
					response[1] = 0x82;
					// Builds the two-byte tag with P1 as the high byte; for example, P1 0x9F and
					// P2 0x17 give 0x9F17.
					tag = (p2 & 0xff) + ((p1 & 0xff)<<8);
				

					// A PSE match here can still be replaced by the application lookups below.
					if( pseActive && (pse.getDataTags != null) )
					{
						foreach( PrimitiveTLV t in pse.getDataTags.prim)
						{
							if( t.tag == tag)
							{
								response = t.GetData();
								break;
							}
						}
					}

					if( activeApp != null )
					{
						// Tag 9F17 is answered from the live PIN counter as 9F 17 01 counter 90
						// 00, ahead of any stored tag.
						if( (tag == (int)0x9f17)&&( activeApp.pin != null) )
						{
							response = new byte[6];
							response[0] = (byte)0x9f;
							response[1] = 0x17;
							response[2] = 1;
							response[3] = (byte)activeApp.pin.counter;
							response[4] = 0x90;
							response[5] = 0x0;
							break;
						}

						if( activeApp.getDataTags != null)
						{
							foreach( PrimitiveTLV t in activeApp.getDataTags.prim )
							{
								if( t.tag == tag )
								{
									response = t.GetData();
									break;
								}
							}
							// A response shorter than three bytes is still only the 6A 82 status,
							// meaning no primitive tag matched, so constructed tags are tried
							// next.
							if( response.Length < 3)
							{
								foreach( ConstructedTLV c in activeApp.getDataTags.constr )
								{
									if( c.tag == tag )
									{
										byte[] tempRes = c.OutputTLV();
										// Two extra bytes hold the 90 00 status after the TLV
										// encoding.
										response = new byte[tempRes.Length+2];
										tempRes.CopyTo(response,0);
										response[response.Length-2] = 0x90;
										response[response.Length-1] = 0x0;
										break;
									}
								}
							}
						}
					}

					// The card-level GET DATA tags are consulted only when the PSE and application
					// lookups found nothing.
					if( response.Length < 3 && getDataTags != null )
					{
						foreach( PrimitiveTLV t in getDataTags.prim )
						{
							if (t.tag == tag )
							{
								response = t.GetData();
								break;
							}
						}
					}

					break;
				case (byte)0xAE:
					if( cla != (byte)0x80 )
					{
						goodCommand = false;
						break;
					}
					if( activeApp == null || activeApp.des == null)
						break;
				
					response = activeApp.des.GenerateAC( activeApp, command, activeApp.qVSDC );
					break;
			}

			
			// Only a bare two-byte status with second byte 0x00 is changed, so a class mismatch on
			// SELECT keeps 6A 82, and other rejected commands return 6E 00.
			if( response.Length == 2 && response[1] == 0x00 &&  (goodCommand == false ) )
				response[0] = 0x6e;

			return response;
		}

		/// <summary>
		/// Returns true when the first count bytes differ or when either array ends before count;
		/// identical prefixes give false.
		/// </summary>
		public static bool ByteCompare( byte[] ar1, byte[] ar2, int count)
		{
			for( int x=0; x<count; x++)
			{
				if( x>=ar1.Length || x>=ar2.Length)
					return true;
				if( ar1[x] != ar2[x] )
					return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Summary description for ExplicitAPDU.
	/// </summary>
	internal class ExplicitAPDU
	{
		/// <summary>
		/// ApduDef entries kept in load order, each holding a full command prefix and its canned
		/// response.
		/// </summary>
		ArrayList commands;

		public ExplicitAPDU()
		{
			commands = new ArrayList();
		}

		/// <summary>
		/// A command element is kept only if it has both an apdu child and a response child; other
		/// children are ignored, and a repeated child overwrites the earlier one.
		/// </summary>
		public void LoadFromXML( XmlElement root )
		{
			IEnumerator eList = root.GetEnumerator();

			while( eList.MoveNext() )
			{
				XmlElement e = (XmlElement) eList.Current;

				if( e.Name == "command" )
				{
					ApduDef command = new ApduDef();
					IEnumerator eList2 = e.GetEnumerator();
					while(eList2.MoveNext() )
					{
						XmlElement e2 = (XmlElement)eList2.Current;
						if( e2.Name == "apdu" )
						{
							command.apdu = TclInterpreter.Hex2Binary( e2.InnerText, 0, "0" );
							continue;
						}
						if( e2.Name == "response" )
						{
							command.response = TclInterpreter.Hex2Binary( e2.InnerText, 0, "0" );
							continue;
						}
					}
					if( command.response != null && command.apdu != null)
						commands.Add(command);
				}
			}
		}

		public void Clear()
		{
			commands.Clear();
		}

		/// <summary>
		/// Returns the response of the first definition whose bytes form a prefix of the command;
		/// for example, a definition 00 A4 04 00 matches 00 A4 04 00 07 A0 and 00 A4 04 00 alone.
		/// Otherwise the fallback array is returned as is.
		/// </summary>
		public byte[] Respond(byte[] command, byte[] fallback)
		{
			foreach( ApduDef def in commands)
			{
				if( def.apdu.Length <= command.Length)
				{
					bool fail = false;
					for( int x = 0; x< def.apdu.Length; x++)
					{
						if( command[x] != def.apdu[x])
						{
							fail = true;
							break;
						}
					}
					if( !fail )
						return def.response;
				}
			}
			return fallback;
		}

		/// <summary>
		/// Pairs the expected command prefix with the bytes returned for it.
		/// </summary>
		struct ApduDef
		{
			public byte[] apdu;
			public byte[] response;
		}
	}
}
