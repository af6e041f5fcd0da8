/*
 * Records the card traffic of a test session and turns it into logs and card image files. Open
 * creates two caches and resets the per-interface capture state: one is a text log later wrapped
 * into ENGLOG.html, the other an XML record of every ATR, command and response. CardSend,
 * CardReceive, CardATR and AddText feed RecordData and those caches, and bytes can be shown as XX
 * through TLV masks or a one-shot range. SetCPVLogData switches McLogBytes between the PSE, PPSE,
 * SPN and application lists, from which the image exports rebuild command and response pairs per
 * application and transaction context. Close exports the XML record and hands it to FileEncrypter,
 * and image files are signed with an Adler-32 checksum inside their SIGNATURE element that
 * BadSignature checks. OpenMCImageFile and repeated ImportMCImageApplication calls read an image
 * back into Tcl scripts, one application or context per call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Checksum;

namespace CPTester
{
	/// <summary>
	/// Engine log that records card traffic and exports logs and card image files.
	/// </summary>
	public partial class EngLog 
	{
		/// <summary>
		/// Capacity of each interface's appInfo array: SetCPVLogData stops storing new application
		/// runs once an interface holds this many. EliminateControlChars reuses it as spare
		/// StringBuilder capacity.
		/// </summary>
		const int MAX_TRANSACTIONS = 20;

		/// <summary>
		/// Bit flags kept in mcAppData.appMode, with the same values ImportMCImageApplication
		/// returns. An APP mode with no number gets SINGLE. MCContactCard and MCContactlessCard
		/// treat an entry with CONTEXT as starting a group that runs until an entry with LAST. For
		/// example, APP6 gives CONTEXT|FIRST and APP10 gives CONTEXT|LAST.
		/// </summary>
		public const int CPV_MODE_SINGLE = 1;
		public const int CPV_MODE_CONTEXT = 2;
		public const int CPV_MODE_FIRST = 4;
		public const int CPV_MODE_LAST = 8;
		/// <summary>
		/// Static, so every instance shares one ENGLOG.html path, and each constructor reassigns
		/// it. WriteFile builds the file from the HTML cache, and ExportText, ExportFile,
		/// SaveEngLog and BuildBookMarkList read it.
		/// </summary>
		static string pathName;
		public WebBrowser browser;
		/// <summary>
		/// HTML cache stream, static and so shared by all instances. Open creates it and Close
		/// closes it; RecordData, AddText and InsertSeparator write to it.
		/// </summary>
		static StreamWriter htmlCache;
		string htmlCacheName;
		/// <summary>
		/// True between Open and Close. While it is false, RecordData writes nothing and AddText
		/// may send its text to the Tcl trace instead.
		/// </summary>
		bool cacheOpen;
		/// <summary>
		/// XML record of the session, static like htmlCache. ExportXML and ReplayXML read its file
		/// back, and ReplayXML closes it and reopens it in append mode.
		/// </summary>
		static StreamWriter xmlCache;
		static string xmlCacheName;
		/// <summary>
		/// Set to -1 by the constructor and by RecoverSavedEngLog.
		/// </summary>
		static int highlightStart;
		static int highlightEnd;
		/// <summary>
		/// Maps each name="..." anchor in the written log to the position BuildBookMarkList found
		/// it at. Open clears it and Contains rebuilds it when it is empty.
		/// </summary>
		Dictionary<string,int> bookMarkList;
		string userName;

		/// <summary>
		/// Track strings stored together by RecordMag.
		/// </summary>
		string mag1;
		string mag2;
		string mag3;
		string mag4;

		/// <summary>
		/// While true, RecordData and AddText drop their input. StartReplay sets it and EndReplay
		/// clears it, each only when banHyperlinks is on.
		/// </summary>
		bool suppressLogging;	// Usually used in conjunction with the 'banHyperlinks' option
		StageDefinition activeStage;
		/// <summary>
		/// Name attribute for the next command written to the XML cache; RecordData clears it after
		/// one snd record.
		/// </summary>
		string cmdName;

		/// <summary>
		/// Set by Open and stamped into every header, export date and image FILE_DATE.
		/// </summary>
		public DateTime testTime;
		public HTML_Search finder;

		/// <summary>
		/// Where a mask boundary is measured from. MakeMaskBoundary produces Start, End or
		/// Delimiter, never None.
		/// </summary>
		public enum MaskAnchor
		{
			/// <summary>  </summary>
			None,
			/// <summary>  </summary>
			Start,
			/// <summary>  </summary>
			Delimiter,
			/// <summary>  </summary>
			End
		};
		/// <summary>
		/// One edge of a mask inside a TLV value: the anchor, the delimiter, the occurrence that
		/// counts and an offset added afterwards. The delimiter is a character code, or a single
		/// hex nibble in BCD data. The occurrence is 0 for the first and at most 8.
		/// </summary>
		struct MaskBoundary
		{
			public MaskAnchor anchor;
			public int delimiter;
			public int delimCount;
			public int offset;
		}
		/// <summary>
		/// One SetMaskItem entry: the TLV tag whose value is masked, its begin and end boundaries,
		/// and whether that value is packed BCD. For BCD values the offsets count nibbles and are
		/// halved to bytes.
		/// </summary>
		struct MaskSetup
		{
			public int tag;
			public bool bcd;
			public MaskBoundary begin;
			public MaskBoundary end;
		}

		#region Multi-Card Variables
		/// <summary>
		/// Every APDU logged in Application mode, across all applications and both interfaces, in
		/// arrival order. Commands and responses are separate byte arrays, and mcAppData.begin and
		/// end index into this list.
		/// </summary>
		ArrayList		mcApp;
		/// <summary>
		/// Results document for the session. Open replaces it, SetResultsPath and AddResultsData
		/// write into it, and Close saves it.
		/// </summary>
		public ResultsFile results;
		mcInterfaceData	contact;
		mcInterfaceData contactless;

		/// <summary>
		/// One application run within mcApp. begin is the index of its first APDU; end is the index
		/// just past its last, or -1 while it is still being recorded. transContext comes from the
		/// Tcl variable transcon, and appMode holds CPV_MODE flags.
		/// </summary>
		struct mcAppData
		{
			public string AID;
			public string ICS;
			public int begin;
			public int end;
			public string transContext;
			public int appMode;
		}
		/// <summary>
		/// Capture state for one interface. loaded is set true only by the PSE or PPSE mode and
		/// decides whether the image exports include the interface at all. ATR and the SPN and PSE
		/// lists hold raw APDUs, and appInfo holds up to MAX_TRANSACTIONS runs. end is the mcApp
		/// index where this interface's last run stopped, or -1 until known.
		/// </summary>
		struct mcInterfaceData
		{
			public bool loaded;
			public byte[] ATR;
			public ArrayList SPN;
			public ArrayList PSE;
			public mcAppData[] appInfo;
			public int appCount;
			public int end;
		}
		/// <summary>
		/// Index into the appInfo array of the interface mcContact selects; the ICS and AID modes
		/// of SetCPVLogData write to this entry.
		/// </summary>
		int				currentMCApp;
		/// <summary>
		/// True sends ATR, SPN, application and ICS data to contact, false to contactless. It is
		/// recomputed whenever an ATR is recorded and forced by the PSE and PPSE modes. SPN and the
		/// default modes re-read it from the reader, unless an image file is being imported.
		/// </summary>
		bool			mcContact;
		/// <summary>
		/// Set by the Mobile mode; while it is true, the reader-based interface checks yield
		/// contactless.
		/// </summary>
		bool			cpvMobile;
		/// <summary>
		/// Count of APDUs appended to mcApp. Both are reset in Open and grow together in
		/// McLogBytes, so this always equals mcApp.Count and marks where the next application run
		/// begins.
		/// </summary>
		int				mcSequence;

		/// <summary>
		/// Selects which list McLogBytes appends each APDU to; Skip discards them.
		/// </summary>
		enum MCImageMode
		{
			PSE,
			PPSE,
			SPN,
			Application,
			Skip
		};
		#endregion

		#region Masking variables
		/// <summary>
		/// MaskSetup entries added by SetMaskItem and applied to received data by
		/// GetMaskBoundaries. The parameterless SetMaskItem empties it.
		/// </summary>
		ArrayList maskingData;

		/// <summary>
		/// Byte range from SetAPDUMask, begin inclusive and end exclusive. One non-rcv RecordData
		/// call uses it and then resets it; equal values mean no mask.
		/// </summary>
		struct apduMask
		{
			public int begin;
			public int end;
		};
		apduMask temporaryMask;
		#endregion

		/// <summary>
		/// Set by Open. While true, the APP and AID modes of SetCPVLogData keep the current
		/// mcContact instead of asking the reader.
		/// </summary>
		bool importingImageFile;

		#region XD-Import Variables
		/// <summary>
		/// Image loaded by OpenMCImageFile and read again by GetImageOrigin and
		/// ImportMCImageApplication.
		/// </summary>
		XmlDocument mcImageDoc = new XmlDocument();
		/// <summary>
		/// Current capture mode; oldImageMode below holds the mode saved by Skip for Resume to
		/// restore.
		/// </summary>
		MCImageMode	eMCImageMode;
		MCImageMode oldImageMode;
		/// <summary>
		/// appDefine entries, one per application or transaction context, contact applications
		/// first and then contactless. appSequence is the next entry ImportMCImageApplication will
		/// try.
		/// </summary>
		ArrayList	mcAppList;
		/// <summary>
		/// Tcl script lines, the magnetic tracks and priorityIndicators, built once by
		/// OpenMCImageFile and written at the top of every MCImport.tcl.
		/// </summary>
		string		mcCommonData;
		int			appSequence;
		/// <summary>
		/// Number of APPLICATION elements under CONTACT and under CONTACTLESS, exported as
		/// applicationCount and as the sXR_*_APPS variables.
		/// </summary>
		int			contactApps;
		int			contactlessApps;
		/// <summary>
		/// One importable run. skip marks entries left unselected in the dialog, and cl picks
		/// CONTACTLESS over CONTACT. appIndex is the position among that interface's APPLICATION
		/// elements, and contextIndex the position of its TRANSACTION_CONTEXT.
		/// </summary>
		struct appDefine
		{
			public bool skip;
			public bool cl;
			public int appIndex;
			public int contextIndex;
		}
		#endregion

		/// <summary>
		/// Fixes the log, cache and search paths and gives each interface empty lists, a
		/// MAX_TRANSACTIONS appInfo array and end -1. browser must be assigned before Clear, which
		/// navigates it. The caches are not opened here, so RecordData writes nothing until Open.
		/// </summary>
		public EngLog(WebBrowser display)
		{
			pathName = FormMain.m_sHtmlPath + @"\ENGLOG.html";
			finder = new HTML_Search(pathName);

			browser = display;
			mag1 = string.Empty;
			mag2 = string.Empty;
			mag3 = string.Empty;
			mag4 = string.Empty;
			suppressLogging = false;
			highlightStart = highlightEnd = -1;
			userName = "Unknown";
			htmlCacheName = FormMain.m_sHtmlPath + @"\engLogTemp.txt";
			xmlCacheName = FormMain.m_sHtmlPath + @"\engLogTemp.xml";
			cacheOpen = false;

			mcApp = new ArrayList();
			mcSequence = 0;
			contact = new mcInterfaceData();
			contact.PSE = new ArrayList();
			contact.SPN = new ArrayList();
			contact.appInfo = new mcAppData[MAX_TRANSACTIONS];
			contact.loaded = false;
			contact.end = -1;
			contact.appCount = 0;

			contactless = new mcInterfaceData();
			contactless.PSE = new ArrayList();
			contactless.SPN = new ArrayList();
			contactless.appInfo = new mcAppData[MAX_TRANSACTIONS];
			contactless.loaded = false;
			contactless.end = -1;
			contactless.appCount = 0;
			currentMCApp = 0;
			mcContact = true;
			cpvMobile = false;

			maskingData = new ArrayList();
			temporaryMask = new apduMask();
			temporaryMask.begin = temporaryMask.end = 0;
			Clear();
			importingImageFile = false;

			cmdName = string.Empty;
		}

		public void SetUsername(string name)
		{
			userName = name;
		}
		public void SetCommandName(string name)
		{
			cmdName = name;
		}
		/// <summary>
		/// Rebuilds ENGLOG.html from the HTML cache before showing it, and returns its path.
		/// </summary>
		public string LoadLog()
		{
			WriteFile();
			browser.Navigate(pathName);
			
			return pathName;
		}
		/// <summary>
		/// Pushes buffered cache writes to disk, so code reading the cache files sees everything
		/// logged so far.
		/// </summary>
		public void Flush()
		{
			if (htmlCache != null)
			{
				htmlCache.Flush();
			}	
			if (xmlCache != null)
			{
				xmlCache.Flush();
			}
		}
		/// <summary>
		/// Copies the last written ENGLOG.html over exportPath; it does not rebuild the file from
		/// the cache.
		/// </summary>
		public void ExportFile(string exportPath)
		{
			File.Copy(pathName, exportPath, true);
		}
		/// <summary>
		/// Shows the already written log at an anchor without rebuilding it. For example, bookmark
		/// step3 navigates to ENGLOG.html#step3 and returns that string.
		/// </summary>
		public string LoadLog(string bookMark)
		{
			browser.Refresh();
			browser.Navigate(pathName + "#" + bookMark);

			return pathName + "#" + bookMark;
		}
		private void WriteFile()
		{
			WriteFile(pathName);
		}
		/// <summary>
		/// Copies the HTML cache into filePath line by line and closes the pre, p, body and html
		/// elements that the cache leaves open. On each line the first $$PAN$ marker is replaced by
		/// the report PAN. For "Card $$PAN$ ok" the marker is at 5, so it writes "Card ", the PAN,
		/// then the text from 11 on, skipping the six marker characters. finder is reset afterwards
		/// because the file it searches has changed.
		/// </summary>
		public void WriteFile(string filePath)
		{
			int x;
			StreamWriter op = File.CreateText(filePath);
			TextReader ip = File.OpenText(htmlCacheName);
			string s = ip.ReadLine();

			while (s != null)
			{
				x = s.IndexOf(@"$$PAN$");
				if (x > 0)
				{
					op.Write(s.Substring(0, x));
					op.Write(TclInterpreter.GetReportDataItem("PAN"));
					op.WriteLine(s.Substring(x + 6));
				}
				else
				{
					op.WriteLine(s);
				}
				s = ip.ReadLine();
			}
			ip.Close();
			// The closing tags exist only in the written file, never in the cache, so the cache
			// can keep growing.
			op.Write("</pre>\n</p>\n</body>\n</html>\n");
			op.Close();
			finder.Reset();
		}
		/// <summary>
		/// Dumps just the textural content of the log file to the filePath.
		/// </summary>
		/// <param name="filePath"></param>
		public void ExportText(string filePath)
		{
			// Fills the text header template the same way Open fills the HTML header, adding the
			// PAN and the time of the last Open. Log lines come from the written ENGLOG.html, not
			// the cache, so WriteFile or LoadLog must have run for current content.
			StreamReader htop = File.OpenText(FormMain.m_sHtmlPath + @"\logTextHead.txt");
			string head = htop.ReadToEnd();
			htop.Close();

			head = head.Replace("$$PROD$", FormMain.productName);
			head = head.Replace("$$VER$", FormMain.swVersion + "/EMV" + FormMain.currentInstance.scriptVersions.GetVersion("EMV"));
			head = head.Replace("$$WHEN$", testTime.ToShortTimeString() + "  " + testTime.ToShortDateString());
			head = head.Replace("$$LOC$", FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Stolen"));
			head = head.Replace("$$USER$", FormMain.userlogin.GetCurrentUser());
			head = head.Replace("$$PROF$", ProfileDefinition.GetProfileNameFromPath(FormMain.mainForm.currentProfile));
			head = head.Replace("$$PAN$", TclInterpreter.GetReportDataItem("PAN"));

			StreamWriter op = File.CreateText(filePath);
			op.Write(head);

			StreamReader ip = File.OpenText(pathName);
			int i;
			string s = ip.ReadLine();

			while (s != null)
			{
				// Scan for '<pre>'
				if (s.Contains(@"<pre>"))
				{
					// Leaves s on the line holding <pre>, so the copy loop below handles that line
					// too, with the tag itself stripped.
					break;
				}
				s = ip.ReadLine();
			}

			// Copy and reformat each line...
			while (s != null)
			{
				// Scan for '</pre>'
				if (s.Contains(@"</pre>"))
				{
					break;
				}
				// Eliminate HTML statements contained within <''>
				i = s.IndexOf(@"<");
				// Removes each <...> tag in turn: "<b>AB</b>" loses "<b>" (0 to 2), then "</b>" (2
				// to 5), leaving "AB". A '<' with no later '>' removes the rest of the line.
				// Entities are decoded only after this, so text that was &lt; survives.
				while (i >= 0)
				{
					int j = s.IndexOf('>', i + 1);
					if (j < i)
					{
						j = s.Length - 1;
					}
					s = s.Remove(i, j - i + 1);

					i = s.IndexOf('<');
				}

				// Replace '&lt;' with '<'
				string text = s.Replace("&lt;", "<");
				// Replace '&gt;' with '>'		
				text = text.Replace("&gt;", ">");
				// Replace '\n' with '\r\n' (because notepad sucks)
				text = text.Replace("\n", "\r\n");
				// Write all this out
				op.WriteLine(text);

				s = ip.ReadLine();
			}
			ip.Close();
			op.Close();
		}
		/// <summary>
		/// Builds a dictionary of 'name' entries defined in any internal links in the log.
		/// </summary>
		private void BuildBookMarkList()
		{
			// Scans ENGLOG.html with HTML_Search.Find for each name=" occurrence and reads the
			// characters after the quote, up to the closing quote, as the anchor name. It records
			// the position Find returned, and a name seen twice keeps its first position. The next
			// search starts at end, just past the closing quote, and the scan stops when Find
			// returns 0 or less.
			if (bookMarkList == null)
			{
				bookMarkList = new Dictionary<string,int>();
			}
			Stream stream = File.OpenRead(pathName);
			StreamReader strReadr = new StreamReader(stream);
			int offset = HTML_Search.Find("name=\"", strReadr, 0);
			while (offset > 0)
			{
				int end = offset + 7;
				// Get the name string
				strReadr.BaseStream.Seek(offset+6, SeekOrigin.Begin);
				int c = strReadr.Read();
				string dupKey = string.Empty;
				while (c != -1 && c != '\"')
				{
					dupKey += (char) c;
					c = strReadr.Read();
					end++;
				}
				if (!bookMarkList.ContainsKey(dupKey))
				{
					bookMarkList.Add(dupKey, offset);
				}
				offset = HTML_Search.Find("name=\"", strReadr, end);
			}
			strReadr.Close();
		}
		/// <summary>
		/// Returns whether of not a particular bookmark is defined in the cached log.
		/// </summary>
		/// <param name="bookMark">The Bookmark, as a string</param>
		/// <param name="goThere">If true, forces navigation to the specified bookmark</param>
		/// <returns>true if the bookmark exists</returns>
		public bool Contains(string bookMark, bool goThere)
		{
			if (bookMarkList == null || bookMarkList.Count == 0)
			{
				BuildBookMarkList();
			}
			if (!bookMarkList.ContainsKey(bookMark))
			{
				return false;
			}
			if (goThere)
			{
				finder.RemoveHighlight();
				browser.Refresh();
			}
			return true;
		}
		/// <summary>
		/// Writes a hex dump to the HTML cache: a 12-space indent, then 16 bytes per line, each as
		/// two hex digits and a space. Masks come from GetMaskBoundaries, with TLV parsing starting
		/// at offset. masked holds start and end indexes in pairs, both inclusive, so with masked
		/// {3, 5} bytes 3, 4 and 5 print as XX.
		/// </summary>
		public void RecordData(byte[] sData, int offset)
		{
			if (suppressLogging || !cacheOpen)
			{
				return;
			}
			int[] masked = GetMaskBoundaries(sData, offset);
			int j, i;
			int m = 0;
			bool maskOn = false;

			i = 0;
	
			htmlCache.Write(string.Format("            "));

			for (j=0; j < sData.Length; j++)
			{
				// Opens a mask at its start index; m then points at the matching end index.
				if (m < masked.Length && (!maskOn && j == masked[m]))
				{
					maskOn = true;
					m++;
				}
				// Wraps after 16 bytes, indenting continuation lines to line up under the first.
				if (i > 15 )
				{
					htmlCache.Write(string.Format("\n            "));
					i = 0;
				}
				if (maskOn)
				{
					htmlCache.Write(string.Format("XX "));
				}
				else
				{
					htmlCache.Write(string.Format("{0,2:X2} ", sData[j]));
				}
				i++;
				// Closes the mask only after writing its end byte, so the end index is masked too.
				// When start equals end, exactly one byte is masked.
				if (m < masked.Length && maskOn)
				{
					if (j == masked[m])
					{
						maskOn = false;
						m++;
					}
				}
			}
			htmlCache.Write(string.Format("\n"));
		}
		/// <summary>
		/// Logs one ATR (title atr), command (snd) or response (rcv or any other title) to both
		/// caches. The HTML cache gets a tag and length such as "&lt;snd&gt; (013) " followed by
		/// the masked hex dump. The XML cache gets the matching atr, command/apdu or
		/// response/status record. Command and response bytes also go to McLogBytes for the image
		/// export lists.
		/// </summary>
		public void RecordData(byte[] sData, string title)
		{
			if (suppressLogging || !cacheOpen)
			{
				return;
			}
			int[] masked;
			// Received data is masked by TLV tag from maskingData; anything else can only use the
			// one-shot range from SetAPDUMask.
			if (title == "rcv")
			{
				masked = GetMaskBoundaries(sData, 0);
			}
			else
			{
				// Are we masking arbitrary bytes of meaningless data?
				if (temporaryMask.begin == temporaryMask.end)
				{
					// Equal begin and end mean no range. Otherwise the exclusive end becomes the
					// inclusive index the loop below expects, so SetAPDUMask(5, 9) masks bytes 5
					// to 8. The range is then cleared, so the next record is unmasked.
					masked = new int[0];
				}
				else
				{
					masked = new int[2];
					masked[0] = temporaryMask.begin;
					masked[1] = temporaryMask.end - 1;
					temporaryMask.begin = temporaryMask.end = 0;
				}
			}

			int j, i;
			int m = 0;
			bool maskOn = false;
			i = 0;
			htmlCache.Write("&lt;" + title + "&gt; ");
			// Byte count as three digits: 13 bytes give (013).
			htmlCache.Write("(" + sData.Length.ToString("D03") + ") ");
			for (j=0; j < sData.Length; j++)
			{
				if (m < masked.Length && (!maskOn && j == masked[m]))
				{
					maskOn = true;
					m++;
				}
				if (i > 15 )
				{
					htmlCache.Write(string.Format("\n            "));
					i = 0;
				}
				if (maskOn)
				{
					htmlCache.Write(string.Format("XX "));
				}
				else
				{
					htmlCache.Write(string.Format("{0,2:X2} ", sData[j]));
				}
				i++;
				if (m < masked.Length && maskOn)
				{
					if (j == masked[m])
					{
						maskOn = false;
						m++;
					}
				}
			}
			htmlCache.Write(string.Format("\n"));

			bool expectedResponse = false;
			if (title == "atr")
			{
				xmlCache.Write("<atr");
				// A replay may run with no reader at all
				mcContact = (!cpvMobile && (FormMain.currentReader == null || !FormMain.currentReader.IsCapable("CONTACTLESS")));
				if (mcContact)
				{
					xmlCache.Write(" interface=\"contact\"");
					contact.ATR = sData;
				}
				else
				{
					xmlCache.Write(" interface=\"contactless\"");
					contactless.ATR = sData;
				}
				xmlCache.Write(">\n<cold>");
			}
			else if (title == "snd")
			{
				// Uses and then clears the name set by SetCommandName, so only the next command
				// carries it.
				xmlCache.Write("<command>\n<apdu length=\"" + sData.Length.ToString("D03") + "\" name=\"" + cmdName + "\">");
				McLogBytes(sData);
				cmdName = string.Empty;
			}
			else
			{
				// Responses join the current image list too. ATRs never reach McLogBytes and are
				// kept only in contact.ATR or contactless.ATR.
				McLogBytes(sData);
				// More than two bytes means data followed by the two status bytes; 5 bytes give a
				// response length of 003.
				if (sData.Length > 2)
				{
					xmlCache.Write("<response length=\"" + (sData.Length - 2).ToString("D03") + "\">");
					expectedResponse = true;
				}
				else
				{
					// A status-only response writes an empty response element and opens status for
					// the bytes written below.
					xmlCache.Write("<response></response>\n<status>");
				}
			}

			// The response portion has already started
			if (expectedResponse)
			{
				// Only response data is masked in the XML; ATR, command and status bytes are
				// written in full. The mask pairs are walked again from the first entry, over
				// every byte except the last two.
				m = 0;
				for (j = 0; j < sData.Length-2; j++)
				{
					if (m < masked.Length && (!maskOn && j == masked[m]))
					{
						maskOn = true;
						m++;
					}
					if (maskOn)
					{
						xmlCache.Write("XX");
					}
					else
					{
						xmlCache.Write(string.Format("{0,2:X2}", sData[j]));
					}
					if (m < masked.Length && maskOn)
					{
						if (j == masked[m])
						{
							maskOn = false;
							m++;
						}
					}
				}
			}
			else
			{
				// Writes the ATR, the command, or the two bytes of a status-only response, all
				// unmasked.
				for (j = 0; j < sData.Length; j++)
				{
					xmlCache.Write(string.Format("{0,2:X2}", sData[j]));
				}
			}
			// Finishing up the xml record...
			if (title == "atr")
			{
				xmlCache.Write("</cold>\n</atr>\n\n");
			}
			else if (title == "snd")
			{
				xmlCache.Write("</apdu>\n");
			}
			else
			{
				if (expectedResponse)
				{
					xmlCache.Write("</response>\n<status>");
					// The last two bytes become the status after the masked data.
					for (j = sData.Length - 2; j < sData.Length; j++)
					{
						xmlCache.Write(string.Format("{0,2:X2}", sData[j]));
					}
				}
				xmlCache.Write("</status>\n");
				// A status-only response closes its command here. A response with data leaves
				// <command> open, so RecordInterpretation can add text before closing it with end
				// set.
				if (sData.Length <= 2)  // Command response had no data payload?
				{
					xmlCache.Write("</command>\n\n");
				}
			}
		}
		/// <summary>
		/// Appends interpretation text to the open XML command record and closes the record when
		/// end is true. It does not check cacheOpen, so xmlCache must already have been created by
		/// Open.
		/// </summary>
		public void RecordInterpretation(string text, bool end)
		{
			xmlCache.WriteLine(text);
			if (end)
			{
				xmlCache.Write("</command>\n\n");
			}
		}
		/// <summary>
		/// Picks a captured list for the current interface by flavour. 0 gives the SPN list, and 1
		/// gives the PSE list (contact) or the PPSE list (contactless). 2 or more gives application
		/// number flavour - 2 from mcApp, so flavour 3 gives the second application.
		/// </summary>
		public string VeparFormatLog(int flavour)
		{
			#region Contact format
			if (mcContact)
			{
				switch (flavour)
				{
					case 0:		// Partial names
						return GetVeparCommandList(contact.SPN, null, 0, "PartialName");

					case 1:		// PSE
					{
						return GetVeparCommandList(contact.PSE, null, 0, "PSE_O");
					}
					default:
						return GetVeparCommandList(mcApp, contact.appInfo, flavour - 2, "EMVTransaction");
				}
			}
			#endregion
			#region Contactless format
			switch (flavour)
			{
				case 0:		// Partial names
					return GetVeparCommandList(contactless.SPN, null, 0, "PartialName");

				case 1:		// PPSE
				{
					return GetVeparCommandList(contactless.PSE, null, 0, "PPSE_O");
				}
				default:
					return GetVeparCommandList(mcApp, contactless.appInfo, flavour - 2, "EMVTransaction");
			}
			#endregion
		}
		/// <summary>
		/// Turns alternating command and response byte arrays from raw into APDU elements named
		/// after the instruction byte. With no apps the range runs from index to the end of raw.
		/// With apps it runs from that application's begin to its end, and an end of -1 or below
		/// begin means up to the end of raw. An empty raw gives a self-closing element.
		/// </summary>
		private string GetVeparCommandList(ArrayList raw, mcAppData[] apps, int index, string title)
		{
			int rAPDU, term;
			byte cid = 0;
			if (raw.Count == 0)
			{
				return "<" + title + " />\n";
			}
			StringBuilder locSB = new StringBuilder(256);
			int begin, end;
			int[] apduIndex;
			if (apps == null)
			{
				begin = index;
				end = raw.Count;
				apduIndex = new int[0];
			}
			else
			{
				begin = apps[index].begin;
				rAPDU = 0;
				while (rAPDU > 0 && rAPDU > apps.Length && apps[rAPDU].end > raw.Count)
				{
					rAPDU--;
				}
				apduIndex = new int[rAPDU];
				rAPDU = 0;
				while(rAPDU < apduIndex.Length)
				{
					apduIndex[rAPDU] = apps[index+rAPDU+1].begin - apps[index].begin;
					rAPDU++;
				}
				end = apps[index].end;
				if (end < begin)
				{
					end = raw.Count;
				}
			}
			bool fullHeader = true;
			if (end > raw.Count)
			{
				end = raw.Count;
			}
			for (int i=begin; i < end; i++)
			{
				byte[] apdu = (byte[])raw[i];

				if (fullHeader)
				{
					// A command whose first byte is 0xFF is dropped together with the entry after
					// it: the i++ here plus the loop's own increment skip both.
					if (apdu[0] == 0xff)
					{
						i++;
						continue;
					}
					// Short commands are copied into a zero-padded five-byte array, so P1, P2 and
					// the length byte can be read.
					if (apdu.Length < 5)
					{
						apdu = new byte[5];
						for (rAPDU=0; rAPDU < ((byte[])raw[i]).Length; rAPDU++)
						{
							apdu[rAPDU] = ((byte[])raw[i])[rAPDU];
						}
					}
					cid = apdu[1];
					locSB.Append("<APDU Name=\"");
					switch (apdu[1])
					{
						case 0xa4:	// SELECT
							// Clearing the builder drops every APDU element written before this
							// SELECT, so the result starts at the last SELECT in the range.
							locSB.Length = 0;
							locSB.Append("<APDU Name=\"Select ");
							// 0xA0 as the first data byte names the selection an application;
							// anything else is reported as PSE.
							if (apdu.Length > 5 && apdu[5] == 0xa0)	// 'ADF'
							{
								locSB.Append("Application");
							}
							else	// PSE or PPSE
							{
								locSB.Append("PSE");
							}
							break;
						case 0xb2:	// Read Record
							locSB.Append("Read Record");
							break;
						case 0xa8:	// Get Processing Options
							locSB.Append("Get Processing Options");
							break;
						case 0xca:	// Get Data
							locSB.Append("Get Data");
							break;
						case 0xae:	// GenerateAC
							locSB.Append("Generate AC");
							break;
						case 0x88:	// Internal Authenticate
							locSB.Append("Internal Authenticate");
							break;
						case 0x84:	// Get Challenge
							locSB.Append("Get Challenge");
							break;
						case 0x20:	// Verify
							locSB.Append("Verify");
							break;
						default:	// Unknown
							locSB.Append("Unknown");
							break;
					}
					locSB.Append("\"><Command>");
					// Writes only the header and the Lc data bytes. For 00 A4 04 00 07 followed by
					// seven data bytes and a trailing 00, term is 7 + 5 = 12, so the trailing byte
					// is left out. term is capped at the array length for short commands.
					term = apdu[4] + 5;
					if (term > apdu.Length)
					{
						term = apdu.Length;
					}
					for (rAPDU = 0; rAPDU < term; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
					}
					locSB.AppendLine("</Command>");
					fullHeader = false;
				}
				else	// Response APDU
				{
					// Test for 'select next' to ignore the response - SW6283
					if (cid == 0xa4 && apdu.Length == 2)
					{
						// A SELECT answered only by 62 83, followed within the range by a command
						// with instruction byte 0xC0, is replaced by that command's response. i
						// moves two entries on, and the last two bytes of the later response are
						// overwritten with 62 83. The array stored in raw is changed in place, so
						// later exports of the same list see the altered status as well.
						if (apdu[0] == 0x62 && apdu[1] == 0x83)
						{
							if (i < end-2)
							{
								byte[] nextCommand = (byte[])raw[i+1];
								if (nextCommand.Length > 1 && nextCommand[1] == 0xc0)
								{
									i += 2;
									apdu = (byte[])raw[i];
									apdu[apdu.Length - 2] = 0x62;
									apdu[apdu.Length - 1] = 0x83;
								}
							}
						}
					}
					locSB.Append("<Response>");
					for (rAPDU = 0; rAPDU < apdu.Length; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
					}
					locSB.AppendLine("</Response>\n</APDU>");
					fullHeader = true;
				}
			}
			// A command with no response still gets its APDU element closed.
			if (!fullHeader)
			{
				locSB.AppendLine("</APDU>");
			}
			return "<" + title + ">\n" + locSB.ToString() + "    </" + title + ">\n";
		}
		/// <summary>
		/// While holdcard is set, the command goes to the results display instead of the log;
		/// otherwise it is logged as snd. CardReceive and CardATR do the same for rcv and atr.
		/// </summary>
		public void CardSend(byte[] sData)
		{
			if ( FormMain.currentInstance.holdcard )
			{
				FormMain.currentInstance.AddResultString("<snd>", sData, Color.DarkGreen);
			}
			else
			{
				RecordData(sData, "snd");
			}
		}
		public void CardReceive(byte[] rData)
		{
			if ( FormMain.currentInstance.holdcard )
			{
				FormMain.currentInstance.AddResultString("<rcv>", rData, Color.DarkRed);
			}
			else
			{
				RecordData(rData, "rcv");
			}
		}
		/// <summary>
		/// An ATR logged here also decides the current interface; see RecordData.
		/// </summary>
		public void CardATR(byte[] rData)
		{
			if ( FormMain.currentInstance.holdcard )
			{
				FormMain.currentInstance.AddResultString("<atr>", rData, Color.DarkBlue);
			}
			else
			{
				RecordData(rData, "atr");
			}
		}
		/// <summary>
		/// Routes free text to the results display while holdcard is set. Otherwise, unless logging
		/// is suppressed, it goes to the HTML cache when that is open, or to the Tcl trace when it
		/// is not.
		/// </summary>
		public void AddText(string newText)
		{
			if ( FormMain.currentInstance.holdcard )
			{
				FormMain.currentInstance.AddResultString(newText, null, Color.DarkCyan, true);
			}
			else if (!suppressLogging)
			{
				if (cacheOpen)
				{
					// Make sure the UTF-8 characters are valid keyboard characters
					string text = Utilities.CharSetToUTF_8(newText);
					// The text has already passed through Utilities.CharSetToUTF_8; with
					// banHyperlinks set, FormMain.RemoveHyperlinks is applied before writing.
					if (FormMain.banHyperlinks)
					{
						htmlCache.Write(FormMain.RemoveHyperlinks(text));
					}
					else
					{
						htmlCache.Write(text);
					}
				}
				else if (FormMain.tclUtil != null)
				{
					FormMain.tclUtil.AddTrace(newText);
				}
			}
		}

		/// <summary>
		/// Logs a user prompt and answer as two AddText calls, so the holdcard and suppression
		/// rules apply. While the caches are open, it also adds a command record with user="Choice"
		/// or user="Data" to the XML cache. Prompt and input pass through
		/// FormMain.ConvertStringForXML first.
		/// </summary>
		public void UserInput(string prompt, bool choice, string input)
		{
			AddText((choice) ? "User Choice" : "User Data Entry");
			AddText(" - " + prompt + "\n\t" + input + "\n");
			if (cacheOpen)
			{
				xmlCache.Write("<command user=\"" + ((choice) ? "Choice" : "Data") + "\">\n<prompt>");
				xmlCache.Write(FormMain.ConvertStringForXML(prompt, false) + "</prompt>\n<input>" + FormMain.ConvertStringForXML(input, false) + "</input>\n</command>\n\n");
			}
		}

		public int FindString(int begin, string substr, int findSwitches)
		{
			return finder.FindString(begin, substr, findSwitches);
		}
		/// <summary>
		/// Finishes a session in a fixed order. Both caches are closed so their files are complete,
		/// and the XML cache is exported with header and trailer to CPTLog.xml. That file goes to
		/// FileEncrypter.Encrypt with the instance's encKeyA and encKeyB and the CPTLog.enc path.
		/// It then goes to Utilities.WipeFile, and finally the results are saved.
		/// </summary>
		public void Close()
		{
			htmlCache.Close();
			xmlCache.Close();
			cacheOpen = false;
			string xmlData = FormMain.m_sLogPath + "\\CPTLog.xml";
			ExportXML(xmlData);
			FileEncrypter.Encrypt(
				xmlData, 
				FormMain.m_sLogPath + "\\CPTLog.enc", 
				FormMain.currentInstance.encKeyA, 
				FormMain.currentInstance.encKeyB,
				null);

			Utilities.WipeFile(xmlData);
			results.Save();
		}
		/// <summary>
		/// Uses the name of the current profile for a normal, non-image session.
		/// </summary>
		public void Open()
		{
			Open(ProfileDefinition.GetProfileNameFromPath(FormMain.mainForm.currentProfile), false);
		}
		public void Open(bool imageImport)
		{
			Open(ProfileDefinition.GetProfileNameFromPath(FormMain.mainForm.currentProfile), imageImport);
		}
		/// <summary>
		/// Opens a new html/xml cache an writs the data heading
		/// </summary>
		public void Open(string profileName, bool imageImport)
		{
			// Fills the header template from logHeader.txt and starts a session. The cache files
			// are created only when not already open, so calling Open again before Close appends a
			// second header to the same caches instead of starting new files. Creating them
			// empties the bookmark list, whose positions belonged to the previous log.
			StreamReader op = File.OpenText(FormMain.m_sHtmlPath + @"\logHeader.txt");
			string str = op.ReadToEnd();
			op.Close();

			str = str.Replace("$$PROD$", FormMain.productName);
			str = str.Replace("$$VER$", FormMain.swVersion + "/EMV" + FormMain.currentInstance.scriptVersions.GetVersion("EMV"));
			str = str.Replace("$$LOC$", FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Stolen"));
			str = str.Replace("$$USER$", FormMain.userlogin.GetCurrentUser());
			str = str.Replace("$$PROF$", profileName);
			testTime = DateTime.Now;

			// Remembered for SetCPVLogData, which then leaves the interface choice alone.
			importingImageFile = imageImport;

			if (!cacheOpen)
			{
				htmlCache = File.CreateText(htmlCacheName);
				xmlCache = File.CreateText(xmlCacheName);
				if (bookMarkList != null)
				{
					bookMarkList.Clear();
				}
				cacheOpen = true;
			}
			htmlCache.Write(str.Replace("$$WHEN$", testTime.ToShortTimeString() + "  " + testTime.ToShortDateString()));

			// Reset multi-card variables
			contactless.loaded = false;
			// Per-interface and application state is reset for a new card. SPN lists and old
			// appInfo entries are not cleared: the SPN mode of SetCPVLogData empties the SPN
			// lists, and new APP modes overwrite appInfo entries.
			contactless.ATR = null;
			contactless.PSE.Clear();
			contactless.appCount = 0;
			contactless.end = -1;
			contact.loaded = false;
			contact.ATR = null;
			contact.PSE.Clear();
			contact.appCount = 0;
			contact.end = -1;
			mcApp.Clear();
			mcSequence = 0;
			currentMCApp = 0;
			// A fresh ResultsFile per Open; SetResultsPath and AddResultsData called before the
			// first Open find results null.
			results = new ResultsFile();
		}
		public void SetResultsPath(string path)
		{
			results.SetSavePath(path);
		}

		/// <summary>
		/// Ignores the first three characters of id and dispatches on the rest, so any
		/// three-character prefix followed by WARN adds a warning node. Unknown suffixes are
		/// ignored, and an id shorter than three characters throws.
		/// </summary>
		public void AddResultsData(string id, string info)
		{
			switch (id.Substring(3))
			{
				case "FAIL":
					results.InsertFailNode(info);
					break;
				case "WARN":
					results.InsertWarningNode(info);
					break;
				case "PASS":
					results.InsertPassNode(info);
					break;
				case "NA":
					results.InsertNANode(info);
					break;
				case "PARSE":
					results.AddResultsNode("bitParser", info);
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Shows a blank page; the caches and the written log are untouched.
		/// </summary>
		public void Clear()
		{
			browser.Navigate(FormMain.m_sHtmlPath + @"\blankenglog.htm");
		}
		/// <summary>
		/// With banHyperlinks set, a replay is not logged at all; otherwise it is framed by banner
		/// lines written through AddText. EndReplay mirrors this.
		/// </summary>
		public void StartReplay()
		{
			if (FormMain.banHyperlinks)
			{
				suppressLogging = true;
			}
			else
			{
				AddText("\n**************\nReplaying the above terminal simulation\n**************\n");
			}
		}
		public void EndReplay()
		{
			if (FormMain.banHyperlinks)
			{
				suppressLogging = false;
			}
			else
			{
				AddText("\n**************\nReplay Ended\n**************\n");
			}
		}
		public void RecordMag(string track1, string track2, string track3, string track4)
		{
			mag1 = track1;
			mag2 = track2;
			mag3 = track3;
			mag4 = track4;
		}
		/// <summary>
		/// Builds a complete XML log in this order: the xmlHead.txt template with time and PAN
		/// filled in, the magnetic tracks from GetBFMagTracks, the XML cache lines joined without
		/// their line breaks, and a closing chip, user and cardtest trailer. It reads the cache
		/// file, so the cache must have been flushed or closed first.
		/// </summary>
		public void ExportXML(string filePath)
		{
			StreamReader head = File.OpenText(FormMain.m_sHtmlPath + @"\xmlHead.txt");
			string str = head.ReadToEnd();
			head.Close();

			str = str.Replace("$$WHEN$", testTime.ToShortTimeString() + "  " + testTime.ToShortDateString());
			str = str.Replace("$$ID$", TclInterpreter.GetReportDataItem("PAN"));
			str += GetBFMagTracks();

			StreamWriter op = File.CreateText(filePath);
			op.Write(str);

			StreamReader ip = File.OpenText(xmlCacheName);
			string s = ip.ReadLine();
			while (s != null)
			{
				op.Write(s);
				s = ip.ReadLine();
			}
			ip.Close();

			op.Write("\n</chip>\n<user name=\"");
			op.Write(userName);
			op.Write("\">\n</user>\n</cardtest>\n");

			op.Close();
		}

		/// <summary>
		/// Returns the XML cache as a standalone cardtest document for replay while logging
		/// continues. The cache is closed so its file is complete. It is read from one position
		/// before the first "atr", so the opening '&lt;' is kept, or from the start if Find returns
		/// below 1. It is then reopened in append mode, so later records follow the existing ones.
		/// </summary>
		public string ReplayXML()
		{
			xmlCache.Close();

			StreamReader log = File.OpenText(xmlCacheName);
			string str = "<?xml version=\"1.0\" ?>\n<cardtest>\n<chip>\n";
			int begin = HTML_Search.Find("atr", log.BaseStream, 0);
			if (begin < 1)
			{
				begin = 0;
			}
			else
			{
				begin--;
			}
			log.BaseStream.Seek(begin, SeekOrigin.Begin);
			str += log.ReadToEnd();
			log.Close();
			xmlCache = new StreamWriter(File.Open(xmlCacheName, FileMode.Append));
			str += "\n</chip>\n<user name=\"" + userName + "\">\n</user>\n</cardtest>\n";
			return str;
		}
		/// <summary>
		/// Plain text marker between sections of the HTML log.
		/// </summary>
		public void InsertSeparator()
		{
			htmlCache.Write("\n*************************************************************\n");
		}
		/// <summary>
		/// Saves an XML log as crdN.xml in the ss folder under the log path, where N is the lowest
		/// number from 1 with no existing file; with crd1.xml and crd2.xml present it writes
		/// crd3.xml. Nothing is saved when the folder does not exist.
		/// </summary>
		public void AutoSave()
		{
			string logDirectory = FormMain.m_sLogPath + @"\ss";
			string newName;
			DirectoryInfo autoSaveDir = new DirectoryInfo(logDirectory);
			if ( ! autoSaveDir.Exists )
			{
				return;
			}
			// Acquire the next available autosave filename
			int x = 1;
			while (true)
			{
				newName = logDirectory + @"\crd" + x.ToString() + ".xml";
				FileInfo fileExists = new FileInfo(newName);
				if ( !fileExists.Exists)
				{
					ExportXML(newName);
					return;
				}
				x++;
			}
		}

		/// <summary>
		/// Adds a mask for one TLV tag. tag is hex text, so "5A" gives 0x5A, and an unparsable tag
		/// adds nothing. bcd is true unless its first character is '0', and an empty bcd string
		/// throws. start and end use the formats read by MakeMaskBoundary.
		/// </summary>
		public void SetMaskItem(string tag, string bcd, string start, string end)
		{
			MaskSetup setup = new MaskSetup();

			if (!int.TryParse(tag, System.Globalization.NumberStyles.HexNumber, null, out setup.tag))
			{
				return;
			}
			setup.bcd = (bcd[0] != '0');
			setup.begin = MakeMaskBoundary(start, setup.bcd);
			setup.end = MakeMaskBoundary(end, setup.bcd);
			maskingData.Add(setup);
		}

		/// <summary>
		/// The parameterless overload removes every mask.
		/// </summary>
		public void SetMaskItem()
		{
			maskingData.Clear();
		}
		/// <summary>
		/// Parses one boundary. "S" or "S&lt;n&gt;" anchors at the start plus n bytes, with
		/// negative n becoming 0. "E" or "E&lt;n&gt;" anchors at the end, with n at most 0.
		/// "D&lt;c&gt;&lt;k&gt;&lt;n&gt;" anchors at occurrence k (0 to 8, default 0) of delimiter
		/// c (default '^') and then adds n. Any other first letter gives the start with offset 0,
		/// and an empty string throws.
		/// </summary>
		private MaskBoundary MakeMaskBoundary(string info, bool bcd)
		{
			MaskBoundary result = new MaskBoundary();
			result.anchor = MaskAnchor.Start;
			result.offset = 0;

			switch (info[0])
			{
				case 'S':
					if (info.Length > 1)
					{
						int.TryParse(info.Substring(1), out result.offset);
					}
					if (result.offset < 0)
					{
						result.offset = 0;
					}
					break;
				case 'E':
					result.anchor = MaskAnchor.End;
					if (info.Length > 1)
					{
						int.TryParse(info.Substring(1), out result.offset);
					}
					if (result.offset > 0)
					{
						result.offset = 0;
					}
					break;
				case 'D':
					result.anchor = MaskAnchor.Delimiter;
					result.delimCount = 0;
					result.delimiter = '^';
					if (info.Length > 1)
					{
						result.delimiter = info[1];
						// In BCD data the delimiter is one hex nibble; a character that is not a
						// hex digit parses as 0, since TryParse sets its output to 0 on failure.
						if (bcd)
						{
							int.TryParse(info.Substring(1, 1), System.Globalization.NumberStyles.HexNumber, null, out result.delimiter);
						}
					}
					if (info.Length > 2)
					{
						// The occurrence count is one digit; a non-digit or a value above 8 falls
						// back to 0, the first occurrence.
						result.delimCount = info[2] - '0';
					}
					if (result.delimCount > 8 || result.delimCount < 0)
					{
						result.delimCount = 0;
					}
					if (info.Length > 3)
					{
						// Everything after the count is the signed offset, so "D^1-2" finds the
						// second '^' and then moves two bytes back.
						int.TryParse(info.Substring(3), out result.offset);
					}
					break;
				default:
					break;
			}
			return result;
		}

		/// <summary>
		/// Finds the byte ranges to hide in a received buffer by walking its BER-TLV objects from
		/// offset. It returns start and end rawData indexes in pairs, both inclusive. Tags are one
		/// byte, or two when the low five bits are all set, and constructed tags (bit 0x20) are
		/// entered rather than skipped. Example with a 0x5A mask using S and E on 70 05 5A 03 12 34
		/// 56 90 00: 70 is constructed, so parsing continues at 5A, whose three-byte value starts
		/// at 4, giving {4, 6}.
		/// </summary>
		private int[] GetMaskBoundaries(byte[] rawData, int offset)
		{
			int limit = maskingData.Count * 2;
			// With no masks configured, nothing is hidden and the TLV walk is skipped.
			if (limit == 0)
			{
				return new int[0];
			}
			int tag = 0;
			int i = offset;
			int len = 0;
			int j = 0;
			bool constructed = false;
			ArrayList found = new ArrayList();

			// Parsing stops once fewer than six bytes remain from i to the end of the buffer.
			while (i < rawData.Length - 5)
			{
				tag = rawData[i++];
				constructed = ((tag & 0x20) != 0);
				if ((tag & 0x1f) == 0x1f && i < rawData.Length)
				{
					tag <<= 8;
					tag += rawData[i++];
				}
				len = rawData[i++];
				// Long-form length: the low seven bits count the length bytes that follow, and
				// more than two is treated as one.
				if ((len & 0x80) != 0)
				{
					j = len & 0x7f;
					if (j > 2)
					{
						j = 1;
					}
					len = 0;
					while (j-- > 0)
					{
						len <<= 8;
						len += rawData[i++];
					}
				}

				// Only values that end before the last byte of the buffer are matched.
				if ((i + len) < rawData.Length)
				{
					foreach (MaskSetup setup in maskingData)
					{
						if (tag == setup.tag)
						{
							j = 0;
							// j becomes the start index within the value, and offset, reused, the
							// end index. They start by covering the whole value, 0 to len - 1.
							offset = len - 1;

							if (setup.begin.anchor == MaskAnchor.Delimiter)
							{
								// BCD values compare both nibbles of each byte with the delimiter,
								// so a match in either half counts, and j stays on that byte.
								if (setup.bcd)
								{
									int delimCount = setup.begin.delimCount;
									for (; j < len; j++)
									{
										if ((rawData[j+i] & 0x0f) == setup.begin.delimiter || ((rawData[j+i] >> 4) & 0x0f) == setup.begin.delimiter)
										{
											if (delimCount-- == 0)
											{
												break;
											}
										}
									}
								}
								else
								{
									int delimCount = setup.begin.delimCount;
									for (; j < len; j++)
									{
										if (rawData[j+i] == setup.begin.delimiter)
										{
											if (delimCount-- == 0)
											{
												break;
											}
										}
									}
									// For plain bytes, the start moves back one from the delimiter
									// found.
									if (j > 0)
									{
										j--;
									}
								}
							}
							if (setup.end.anchor == MaskAnchor.Delimiter)
							{
								if (setup.bcd)
								{
									int delimCount = setup.end.delimCount;
									// The end boundary searches backwards from the last byte of
									// the value, with its own occurrence count.
									for (; offset > 0; offset--)
									{
										if ((rawData[offset+i] & 0x0f) == setup.end.delimiter || ((rawData[offset+i] >> 4) & 0x0f) == setup.end.delimiter)
										{
											if (delimCount-- == 0)
											{
												break;
											}
										}
									}
								}
								else
								{
									int delimCount = setup.end.delimCount;
									for (; offset > 0; offset--)
									{
										if (rawData[offset+i] == setup.end.delimiter)
										{
											if (delimCount-- == 0)
											{
												break;
											}
										}
									}
								}
								// The end then stops one byte before the delimiter found.
								offset--;
							}
							// Offsets are applied last. In BCD data they count nibbles and are
							// halved, so an offset of 5 adds 2 bytes. Adding i turns both
							// positions into rawData indexes.
							j += setup.bcd ? setup.begin.offset / 2 : setup.begin.offset;
							offset += setup.bcd ? setup.end.offset / 2 : setup.end.offset;
							found.Add(j + i);
							found.Add(offset + i);
						}
					}
				}
				// Primitive values are skipped whole; a constructed tag leaves i at its first
				// inner object.
				if (!constructed)
				{
					i += len;
				}
			}
			int[] masked = new int[found.Count];
			j = 0;
			while (j < masked.Length)
			{
				masked[j] = (int) found[j];
				j++;
			}
			return masked;
		}
		/// <summary>
		/// Masks bytes begin to end - 1 of the next command or ATR in the HTML log, once; see
		/// RecordData.
		/// </summary>
		public void SetAPDUMask(int begin, int end)
		{
			temporaryMask.begin = begin;
			temporaryMask.end = end;
		}
		/// <summary>
		/// Writes the contents of ENGLOG.html into op as CDATA inside a log element. On lines with
		/// a link, the first handle key whose text appears is replaced by BR and its value as three
		/// digits, so value 7 gives BR007. Every line then has control characters and characters
		/// above '~' encoded by EliminateControlChars. RecoverSavedEngLog reverses both steps.
		/// </summary>
		public void SaveEngLog(Dictionary<IntPtr, int> handles, StreamWriter op)
		{
			op.WriteLine("<log><![CDATA[ ");
			string findKey;

			TextReader ip = File.OpenText(pathName);

			string s = ip.ReadLine();
			while (s != null)
			{
				if ( s.Contains("<a") )
				{
					foreach (KeyValuePair<IntPtr,int> kvp in handles)
					{
						findKey = kvp.Key.ToString();
						if (s.Contains(findKey))
						{
							s = s.Replace(findKey, "BR" + kvp.Value.ToString("D03"));
							break;
						}
					}
				}
				op.WriteLine(EliminateControlChars(s));
				s = ip.ReadLine();
			}
			ip.Close();
			op.WriteLine("]]></log>");
		}
		/// <summary>
		/// Encodes characters below space other than newline, carriage return and tab, and every
		/// character above '~', as &amp;#XX; with uppercase hex. Character 1 becomes &amp;#01; and
		/// character 0xE9 becomes &amp;#E9;. Other characters are copied unchanged.
		/// </summary>
		public string EliminateControlChars(string ip)
		{
			StringBuilder op = new StringBuilder(ip.Length + MAX_TRANSACTIONS);
			for (int i=0; i < ip.Length; i++)
			{
				if ( (ip[i] < 0x20 && ip[i] != '\n' && ip[i] != '\r' && ip[i] != '\t') || ip[i] > '~')
				{
					op.Append("&#" + ((int)ip[i]).ToString("X02") + ";");
				}
				else
				{
					op.Append(ip[i]);
				}
			}
			return op.ToString();
		}
		/// <summary>
		/// Decodes the &amp;#XX; sequences written by EliminateControlChars, reading two hex digits
		/// and skipping the five characters of each sequence, so "A&amp;#01;B" gives A, character
		/// 1, B. A sequence whose digits don't parse is dropped from the output.
		/// </summary>
		public string RestoreControlChars(string ip)
		{
			StringBuilder op = new StringBuilder(ip.Length);
			int i = 0, j = 0;
			int c;
			while (i < ip.Length)
			{
				j = ip.IndexOf("&#", i);
				if ( j > 0)
				{
					op.Append(ip.Substring(i, j - i));
					c = -1;
					if (int.TryParse(ip.Substring(j + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out c))
					{
						op.Append((char) c);
					}
					i = j + 5;
				}
				else
				{
					op.Append(ip.Substring(i));
					break;
				}
			}
			return op.ToString();
		}
		/// <summary>
		/// Rewrites ENGLOG.html from saved log text, decodes &amp;#XX; sequences, and then shows
		/// the file. Each line's first quoted BRnnn token is turned back into the handle that
		/// handles maps it to, so "BR007" with key 7 becomes that handle's number.
		/// </summary>
		public void RecoverSavedEngLog(Dictionary<int, IntPtr> handles, string html)
		{
			StringReader engLogStringReader = new StringReader(html);
			TextWriter engLogTextWriter = File.CreateText(pathName);
			string findKey;

			string s = engLogStringReader.ReadLine();
			while (s != null)
			{
				int begin = s.IndexOf("\"BR");
				if (begin > 0)
				{
					int end = s.IndexOf('\"', begin+1);
					string dupKey = s.Substring(begin + 1, end - begin - 1);

					foreach (KeyValuePair<int,IntPtr> kvp in handles)
					{
						findKey = "BR" + kvp.Key.ToString("D03");
						if (dupKey == findKey)
						{
							s = s.Replace(findKey, kvp.Value.ToString());
							break;
						}
					}
				}
				string restore = RestoreControlChars(s);
				
				engLogTextWriter.WriteLine(restore);
				
				s = engLogStringReader.ReadLine();
			}
			engLogTextWriter.Close();
			highlightStart = highlightEnd = -1;
			browser.Navigate(pathName);
		}
		/// <summary>
		/// Builds the RESET element for an image export from the recorded ATR, c choosing contact.
		/// A contactless ATR whose first byte is 00 is written without it; ImportMCImageApplication
		/// puts a 00 back in front when importing a contactless ATR.
		/// </summary>
		private string GetMCATR(bool c)
		{
			string result;
			int counter;

			if (c)
			{
				result = "   <RESET>\n    <CMD NAME=\"RESET\" C-APDU=\"ATR\">\n    <R-APDU>";
				if (contact.ATR != null)
				{
					for (counter = 0; counter < contact.ATR.Length; counter++)
					{
						result += string.Format("{0,2:X2}", contact.ATR[counter]);
					}
				}
			}
			else
			{
				int begin = 0;
				result = "   <RESET>\n    <CMD NAME=\"RESET\" C-APDU=\"ATR\">\n    <R-APDU>";
				if (contactless.ATR != null)
				{
					begin = (contactless.ATR.Length > 0 && contactless.ATR[0] == 0x00) ? 1 : 0;
					for (counter = begin; counter < contactless.ATR.Length; counter++)
					{
						result += string.Format("{0,2:X2}", contactless.ATR[counter]);
					}
				}
			}

			result += "</R-APDU>\n    </CMD>\n   </RESET>\n";
			return result;
		}
		/// <summary>
		/// Set's MC specific data for Contact vs. Contactless VISE and generation of
		/// an XML card image file. Certain commands arrive through this interface that
		/// are required by VEPAR or the image file.
		/// PSE   - The Payment Systems Environment select.
		/// PPSE  - The Proximity Payment Systems Environment select.
		/// SPN   - A collection of partial names and responses selected by the IFD to initiate a transaction.
		/// ICS	  - Issuer Commercial Services, the Marketing of the 'Issuer' portion of the application.
		/// APP+  - Switch to application reading mode, additional text is the mode (TLVPAIR flavours).
		/// AID   - Defines the AID of the current application (for VEPAR and search testing).
		/// </summary>
		public void SetCPVLogData(string mode, string args)
		{
			#region Handle Command
			// Each mode either sets where later bytes are captured or stores data on the current
			// application of the interface mcContact names. PSE, PPSE, SPN, Skip and Resume change
			// where McLogBytes puts APDUs. APP<n> starts a new application run, and any other mode
			// with args stores args as the current application's AID.
			switch (mode)
			{
				case "SPN":
					eMCImageMode = MCImageMode.SPN;
					// The interface is taken from the reader here, and only that interface's SPN
					// list is emptied.
					mcContact = (!cpvMobile && !FormMain.currentReader.IsCapable("CONTACTLESS"));
					if (mcContact)
					{
						contact.SPN.Clear();
					}
					else
					{
						contactless.SPN.Clear();
					}
					break;
				case "PSE":
					// PSE and PPSE fix the interface and mark it loaded, which makes the image
					// exports include it.
					eMCImageMode = MCImageMode.PSE;
					contact.PSE.Clear();
					contact.loaded = true;
					mcContact = true;
					break;
				case "PPSE":
					eMCImageMode = MCImageMode.PPSE;
					contactless.PSE.Clear();
					contactless.loaded = true;
					mcContact = false;
					break;
				// args decides where the ICS text comes from. null uses GetScenario. Under ten
				// characters it is a dash word (-all, -edx or -scr) that appends scenario parts,
				// or else a number naming a Tcl XML handle. Ten or more characters starting with
				// -amd amends the current ICS, and anything else is stored as the ICS text itself.
				case "ICS":
				{
					string[] imageData = null;
					bool genData = (args == null);
					bool usedTrace = false;
					if (args == null)
					{
						imageData = GetScenario();
						results.InsertICS(imageData[0], imageData[1], imageData[2]);
					}
					else if (args.Length < 10)
					{
						genData = true;
						if (args.StartsWith("-"))
						{
							usedTrace = true;
							imageData = GetScenario();
							// -edx keeps only the first scenario part and -scr only the second, so
							// -edx calls AppendICS(part 0, empty, part 2). -all keeps both, and
							// any other dash word keeps neither.
							bool e = false, o = false;
							switch(args.Substring(1))
							{
								case "all":
									e = o = true;
									break;
								case "edx":
									e = true;
									break;
								case "scr":
									o = true;
									break;
								default:
									break;
							}
							results.AppendICS(e ? imageData[0] : string.Empty, o ? imageData[1] : string.Empty, imageData[2]);
							// The application's ICS then becomes the results file's current ICS
							// XML.
							if (mcContact)
							{
								contact.appInfo[currentMCApp].ICS = results.GetCurrentICSXML();
							}
							else
							{
								contactless.appInfo[currentMCApp].ICS = results.GetCurrentICSXML();
							}
						}
						else
						{
							// A short args that is not numeric parses as 0.
							int id = 0;
							int.TryParse(args, out id);
							imageData = results.InsertICS(FormMain.tcl.GetNodeFromTclXMLHandle(id));
						}
					}
					else if (args.StartsWith("-amd"))
					{
						// Amend arguments are passed whole to the results file, and the
						// application again takes its current ICS XML.
						usedTrace = true;
						results.AmendICS(args);
						if (mcContact)
						{
							contact.appInfo[currentMCApp].ICS = results.GetCurrentICSXML();
						}
						else
						{
							contactless.appInfo[currentMCApp].ICS = results.GetCurrentICSXML();
						}
					}
					// The other forms store either XML built by MakeScenarioXML from the scenario
					// parts, or, for long args, the args text unchanged.
					if (!usedTrace)
					{
						if (mcContact)
						{
							contact.appInfo[currentMCApp].ICS = (genData) ? MakeScenarioXML(imageData) : args;
						}
						else
						{
							contactless.appInfo[currentMCApp].ICS = (genData) ? MakeScenarioXML(imageData) : args;
						}
					}
					break;
				}
				case "Skip":
					// Skip remembers the current mode; Resume restores it only while Skip is still
					// in force.
					oldImageMode = eMCImageMode;
					eMCImageMode = MCImageMode.Skip;
					break;
				case "Resume":
					if (eMCImageMode == MCImageMode.Skip)
					{
						eMCImageMode = oldImageMode;
					}
					break;
				case "Mobile":
					// Mobile with no args, or with args starting with '1', flags a mobile device;
					// any other first character clears the flag.
					cpvMobile = ((args != null) ? args[0] == '1' : true);
					break;
				default:
					// Outside image import, the interface is read from the reader again for APP
					// and AID modes.
					if (!importingImageFile)
					{
						mcContact = (!cpvMobile && !FormMain.currentReader.IsCapable("CONTACTLESS"));
					}
					// APP<n> opens a new application run starting at the next mcApp index.
					if (mode.StartsWith("APP"))
					{
						eMCImageMode = MCImageMode.Application;
						mcAppData tname = new mcAppData();
						tname.ICS = string.Empty;
						tname.AID = string.Empty;
						tname.begin = mcSequence;
						tname.end = -1;
						// The digits after APP are its CPV_MODE flags, so APP6 gives
						// CONTEXT|FIRST; APP alone or non-numeric text gives SINGLE.
						if (!int.TryParse(mode.Substring(3), out tname.appMode))
						{
							tname.appMode = CPV_MODE_SINGLE;
						}
						// transcon is split on whitespace, and its second word is the context
						// name, so "1 ATM" gives ATM. With fewer than two words, or an empty word,
						// the name is POS.
						string[] transContexts = FormMain.tcl.GetVar("transcon").Split();
						if (transContexts.Length > 1)
						{
							tname.transContext = transContexts[1];
						}
						else
						{
							tname.transContext = string.Empty;
						}
						if (tname.transContext.Length == 0)
						{
							tname.transContext = "POS";
						}
						// Starting a run on one interface closes any still-open run on the other
						// and sets that interface's end. It then ends this interface's previous
						// run at the same mcApp index. A run beyond MAX_TRANSACTIONS is not
						// stored.
						if (mcContact)
						{
							if (contactless.appCount > 0 && contactless.appInfo[contactless.appCount - 1].end < 0)
							{
								contactless.appInfo[contactless.appCount - 1].end = contactless.end = mcSequence;
							}
							currentMCApp = contact.appCount;
							if (currentMCApp > 0)
							{
								contact.appInfo[currentMCApp - 1].end = mcSequence;
							}
							if (contact.appCount < contact.appInfo.Length)
							{
								contact.appInfo[contact.appCount++] = tname;
							}
						}
						else
						{
							if (contact.appCount > 0 && contact.appInfo[contact.appCount - 1].end < 0)
							{
								contact.appInfo[contact.appCount - 1].end = contact.end = mcSequence;
							}
							currentMCApp = contactless.appCount;
							if (currentMCApp > 0)
							{
								contactless.appInfo[currentMCApp - 1].end = mcSequence;
							}
							if (contactless.appCount < contactless.appInfo.Length)
							{
								contactless.appInfo[contactless.appCount++] = tname;
							}
						}
						// The results file gets a matching application entry, flagged contactless
						// when mcContact is false.
						results.CreateApplication(!mcContact);
					}
					else if (args != null)
					{
						// Any other mode with arguments records them as the AID of the current
						// application, both here and in the results file.
						if (mcContact)
						{
							contact.appInfo[currentMCApp].AID = args;
						}
						else
						{
							contactless.appInfo[currentMCApp].AID = args;
						}
						results.InsertAID(args);
					}
					break;
			}
			#endregion
		}
		/// <summary>
		/// Performs TVLPAIRS file creation functionality.
		/// </summary>
		/// <param name="sData"></param>
		private void McLogBytes(byte[] sData)
		{
			// PSE and PPSE lists always belong to contact and contactless respectively, SPN
			// follows mcContact, and Skip drops the bytes. Application mode appends to mcApp and
			// advances mcSequence, keeping application begin and end indexes in step.
			switch (eMCImageMode)
			{
				case MCImageMode.PSE:
					contact.PSE.Add(sData);
					return;
				case MCImageMode.PPSE:
					contactless.PSE.Add(sData);
					return;
				case MCImageMode.SPN:
					if (mcContact)
					{
						contact.SPN.Add(sData);
					}
					else
					{
						contactless.SPN.Add(sData);
					}
					return;
				case MCImageMode.Skip:
					return;
				default:
					mcApp.Add(sData);
					mcSequence++;
					return;
			}
		}
		/// <summary>
		/// Returns the list of commands collected as pre-APP level commands to Terminal simulation.
		/// This represents the user selection of a partial name.
		/// </summary>
		/// <param name="raw">An arraylist of APDUs to search</param>
		/// <returns>A string representing a set of '<command>' elements within VISE.iXML</returns>
		private string GetMCPNSList(ArrayList raw)
		{
			// Writes the SPN list as CMD elements of command and response pairs. Each command is
			// named Select Next when bit 0x02 of P2 is set and Select First otherwise, so 00 A4 04
			// 02 ... is Select Next. An empty list gives a placeholder COMMANDS element with one
			// empty CMD.
			if (raw.Count == 0)
			{
				return "    <COMMANDS>\n     <CMD NAME=\"\" C-APDU=\"\">\n     <R-APDU/>\n     </CMD>\n    </COMMANDS>";
			}
			int rAPDU, i, term;
			StringBuilder locSB = new StringBuilder(256);
			int begin = 0;
			int end = raw.Count;
			bool fullHeader = true;
			if (end > raw.Count)
			{
				end = raw.Count;
			}
			for (i=begin; i < end; i++)
			{
				byte[] checker = (byte[])raw[i];
				if (fullHeader)
				{
					if (checker.Length < 5)
					{
						checker = new byte[5];
						for (rAPDU=0; rAPDU < ((byte[])raw[i]).Length; rAPDU++)
						{
							checker[rAPDU] = ((byte[])raw[i])[rAPDU];
						}
					}
					locSB.Append("     <CMD NAME=\"Select ");
					if ((checker[3] & 0x02) != 0)	// Next
					{
						locSB.Append("Next");
					}
					else	// First
					{
						locSB.Append("First");
					}
					locSB.Append("\" C-APDU=\"");
					term = checker[4] + 5;
					if (term > checker.Length)
					{
						term = checker.Length;
					}
					for (rAPDU = 0; rAPDU < term; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", checker[rAPDU]);
					}
					locSB.AppendLine("\">");
					fullHeader = false;
				}
				else	// Response APDU
				{
					// Test for 'select next' to ignore the response - SW6283
					if (checker.Length == 2)
					{
						// A 62 83 response followed by a command with instruction byte 0xC0 is
						// replaced by that command's response with its status set to 62 83. As in
						// GetVeparCommandList, this changes the stored array.
						if (checker[0] == 0x62 && checker[1] == 0x83)
						{
							if (i < end-2)
							{
								byte[] nextCommand = (byte[])raw[i+1];
								if (nextCommand[1] == 0xc0)
								{
									i += 2;
									checker = (byte[])raw[i];
									if (checker.Length > 1)
									{
										checker[checker.Length - 2] = 0x62;
										checker[checker.Length - 1] = 0x83;
									}
								}
							}
						}
					}
					locSB.Append("      <R-APDU>");
					for (rAPDU = 0; rAPDU < checker.Length; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", checker[rAPDU]);
					}
					locSB.AppendLine("</R-APDU>\n     </CMD>");
					fullHeader = true;
				}
			}
			if (!fullHeader)
			{
				locSB.AppendLine("     </CMD>");
			}
			return "    <COMMANDS>\n" + locSB.ToString() + "    </COMMANDS>\n";
		}
		/// <summary>
		/// Returns the list of commands collected during transaction simulation
		/// </summary>
		/// <param name="raw">An arraylist of APDUs to search</param>
		/// <returns>A string representing a set of '<command>' elements within VISE.iXML</returns>
		private string GetMCCommandList(ArrayList raw, mcAppData[] apps, int index, int pdolCount, ref string pdolInfo)
		{
			// Writes command and response pairs as CMD elements for an image file. For one
			// application, pdolCount is the number of transaction contexts grouped with it. The
			// data of each Get Processing Options command is collected into pdolInfo, one '|'
			// separated entry per context, and responses are written once per context with its
			// TRANSACTION_CONTEXT_ID. With apps null, the range runs from index to pdolCount.
			bool appSelect = false;
			bool pdolData = false;
			int rAPDU, term;
			byte cid = 0;
			if (raw.Count == 0)
			{
				return "    <COMMANDS>\n     <CMD NAME=\"\" C-APDU=\"\">\n     <R-APDU/>\n     </CMD>\n    </COMMANDS>";
			}
			StringBuilder locSB = new StringBuilder(256);
			int begin, end;
			int[] apduIndex;
			if (apps == null)
			{
				begin = index;
				end = pdolCount;
				apduIndex = new int[0];
			}
			else
			{
				begin = apps[index].begin;
				// apduIndex holds the distance from this application's begin to each further
				// context's begin, so entry i + apduIndex[k] is the matching APDU in context k's
				// run. With runs beginning at 0, 12 and 24 and pdolCount 3, it is {12, 24}.
				// Contexts past the array, or whose run ends beyond raw, are dropped from the end.
				rAPDU = pdolCount - 1;
				while (rAPDU > 0 && (index + rAPDU >= apps.Length || apps[index + rAPDU].end > raw.Count))
				{
					rAPDU--;
				}
				apduIndex = new int[rAPDU];
				rAPDU = 0;
				while(rAPDU < apduIndex.Length)
				{
					apduIndex[rAPDU] = apps[index+rAPDU+1].begin - apps[index].begin;
					rAPDU++;
				}
				end = apps[index].end;
				if (end < begin)
				{
					end = raw.Count;
				}
			}
			bool fullHeader = true;
			if (end > raw.Count)
			{
				end = raw.Count;
			}
			for (int i=begin; i < end; i++)
			{
				byte[] apdu = (byte[])raw[i];

				if (fullHeader)
				{
					if (apdu[0] == 0xff)
					{
						i++;
						continue;
					}
					if (apdu.Length < 5)
					{
						apdu = new byte[5];
						for (rAPDU=0; rAPDU < ((byte[])raw[i]).Length; rAPDU++)
						{
							apdu[rAPDU] = ((byte[])raw[i])[rAPDU];
						}
					}
					locSB.Append("     <CMD NAME=\"");
					cid = apdu[1];
					switch (apdu[1])
					{
						case 0xa4:	// SELECT
							// As in GetVeparCommandList, a SELECT discards everything built before
							// it.
							locSB.Length = 0;
							locSB.Append("     <CMD NAME=\"Select ");
							if (apdu.Length > 5 && apdu[5] == 0xa0)	// 'ADF'
							{
								locSB.Append("ADF");
							}
							else	// PSE or PPSE
							{
								// A first data byte of 0x32 is written as PPSE, anything else as
								// PSE.
								locSB.Append((apdu[5] == 0x32) ? "PPSE" : "PSE");
							}
							break;
						case 0xb2:	// Read Record
							locSB.Append("Read Record");
							break;
						case 0xa8:	// Get Processing Options
							locSB.Append("Get Processing");
							// Collects the command data of this and every other context's Get
							// Processing Options, from byte 7 up to the end of the Lc data. For 80
							// A8 00 00 04 83 02 12 34 00, term is 9 and 1234 is collected. Each
							// other context's data follows after a '|'.
							if (pdolInfo != null && apdu.Length > 8)
							{
								// Creat a bundle for the PDOL information.
								// In 00 a8 00 00 02 83 00 08 80 A0 00 00 00 04 60 00 00 we need only
								// extract '80 A0 00 00 00 04 60 00'
								term = apdu[4] + 5;
								if (term > apdu.Length)
								{
									term = apdu.Length;
								}
								for (rAPDU = 7; rAPDU < term; rAPDU++)
								{
									pdolInfo = pdolInfo + string.Format("{0,2:X2}", apdu[rAPDU]);
								}
								for (int ctx = 0; ctx < apduIndex.Length; ctx++)
								{
									byte[] commandApdu = (byte[])raw[i + apduIndex[ctx]];
									term = commandApdu[4] + 5;
									if (term > commandApdu.Length)
									{
										term = commandApdu.Length;
									}
									pdolInfo = pdolInfo + "|";
									for (rAPDU = 7; rAPDU < term; rAPDU++)
									{
										pdolInfo = pdolInfo + string.Format("{0,2:X2}", commandApdu[rAPDU]);
									}
								}
								// From here on, responses are written once per context, and this
								// command's C-APDU is shortened.
								appSelect = true;
								pdolData = true;
							}
							break;
						case 0xca:	// Get Data
							locSB.Append("Get Data");
							break;
						case 0xae:	// GenerateAC
							locSB.Append("GenAC");
							break;
						case 0x88:	// Internal Authenticate
							locSB.Append("IntAuth");
							break;
						case 0x2a:	// Cryptographic Checksum
							locSB.Append("CryptCheck");
							break;
						case 0x84:	// Get Challenge
							locSB.Append("Challenge");
							break;
						case 0x20:	// Verify
							locSB.Append("Verify");
							break;
						default:	// Unknown
							locSB.Append("??");
							break;
					}
					locSB.Append("\" C-APDU=\"");
					// Should we truncate the command data to 8 bytes?
					if (pdolData)
					{
						// The C-APDU keeps only its first seven bytes; the collected data appears
						// in the TRANSACTION_CONTEXT_LIST instead.
						term = apdu.Length > 7 ? 7 : apdu.Length - 1;
						pdolData = false;
					}
					else
					{
						term = apdu[4] + 5;
					}
					if (term > apdu.Length)
					{
						term = apdu.Length;
					}
					for (rAPDU = 0; rAPDU < term; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
					}
					locSB.AppendLine("\">");
					fullHeader = false;
				}
				else	// Response APDU
				{
					// Test for 'select next' to ignore the response - SW6283
					if (cid == 0xa4 && apdu.Length == 2)
					{
						// Same 62 83 replacement as in GetVeparCommandList.
						if (apdu[0] == 0x62 && apdu[1] == 0x83)
						{
							if (i < end-2)
							{
								byte[] nextCommand = (byte[])raw[i+1];
								if (nextCommand.Length > 1 && nextCommand[1] == 0xc0)
								{
									i += 2;
									apdu = (byte[])raw[i];
									apdu[apdu.Length - 2] = 0x62;
									apdu[apdu.Length - 1] = 0x83;
								}
							}
						}
					}
					if (appSelect)
					{
						// Writes this run's response under its own context name, then the response
						// at the same distance into each other context's run under that context's
						// name. appSelect is never reset, so every later response in the range is
						// written this way too.
						locSB.Append("      <R-APDU TRANSACTION_CONTEXT_ID=\"" + apps[index].transContext + "\">");
						for (rAPDU = 0; rAPDU < apdu.Length; rAPDU++)
						{
							locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
						}
						locSB.AppendLine("</R-APDU>");
						for (term = 0; term < apduIndex.Length; term++)
						{
							locSB.Append("      <R-APDU TRANSACTION_CONTEXT_ID=\"" + apps[index+term+1].transContext + "\">");
							apdu = (byte[])raw[i + apduIndex[term]];
							for (rAPDU = 0; rAPDU < apdu.Length; rAPDU++)
							{
								locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
							}
							locSB.AppendLine("</R-APDU>");
						}
						locSB.AppendLine("     </CMD>");
					}
					else
					{
						locSB.Append("      <R-APDU>");
						for (rAPDU = 0; rAPDU < apdu.Length; rAPDU++)
						{
							locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
						}
						locSB.AppendLine("</R-APDU>\n     </CMD>");
					}
					fullHeader = true;
				}
			}
			if (!fullHeader)
			{
				locSB.AppendLine("     </CMD>");
			}
			return "    <COMMANDS>\n" + locSB.ToString() + "    </COMMANDS>\n";
		}
		private string GetMCMagTracks()
		{
			// Tracks become hex of their character codes, and a track giving fewer than 15 hex
			// digits (under eight characters) is dropped; "ABC" gives 414243 and is left out. With
			// no track left, the result is empty.
			string track1 = String2Hex(FormMain.tcl.GetVar("magtrack(1)"));
			if (track1.Length < 15)
			{
				track1 = string.Empty;
			}
			string track2 = String2Hex(FormMain.tcl.GetVar("magtrack(2)"));
			if (track2.Length < 15)
			{
				track2 = string.Empty;
			}
			string track3 = String2Hex(FormMain.tcl.GetVar("magtrack(3)"));
			if (track3.Length < 15)
			{
				track3 = string.Empty;
			}
			if (track1.Length > 0 || track2.Length > 0 || track3.Length > 0)
			{
				string locationSB = "  <MAGSTRIPE>\n";
				if (track1.Length > 0)
				{
					locationSB += "<TRACK1>\n    <CMD NAME=\"TRACK 1\" C-APDU=\"TRACK1\">\n     <R-APDU>" + track1 + "</R-APDU>\n    </CMD>\n   </TRACK1>\n";
				}
				if (track2.Length > 0)
				{
					locationSB += "<TRACK2>\n    <CMD NAME=\"TRACK 2\" C-APDU=\"TRACK2\">\n     <R-APDU>" + track2 + "</R-APDU>\n    </CMD>\n   </TRACK2>\n";
				}
				if (track3.Length > 0)
				{
					locationSB += "<TRACK3>\n    <CMD NAME=\"TRACK 3\" C-APDU=\"TRACK3\">\n     <R-APDU>" + track3 + "</R-APDU>\n    </CMD>\n   </TRACK3>\n";
				}
				locationSB += "  </MAGSTRIPE>\n";
				return locationSB;
			}

			return "";
		}
		/// <summary>
		/// Exports an engine log file in the image file format for MasterCard, which
		/// is currently stored as a highly organized XML file, possible for future import/export
		/// functionality.
		/// </summary>
		/// <param name="pathname"></param>
		public void ExportMCImageFile(string pathname)
		{
			// The image is first written to ExportTemp.xml with an empty SIGNATURE element.
			StreamWriter f = File.CreateText(FormMain.m_sLogPath + "\\ExportTemp.xml");
			f.WriteLine("<CARD_IMAGE>\n <HEADER>\n  <CARD_NAME>" + TclInterpreter.GetReportDataItem("PAN") + "</CARD_NAME>");
			f.WriteLine("  <FILE_VERSION>4.3</FILE_VERSION>");
			// FILE_DATE is the time of the last Open as year/month/day, with two-digit month and
			// day.
			f.WriteLine("  <FILE_DATE>" + testTime.Year.ToString() + "/" + testTime.Month.ToString("D2") + "/" + testTime.Day.ToString("D2") + "</FILE_DATE>");
			f.WriteLine("  <PERSO_REQ_VERSION>" + FormMain.currentInstance.scriptVersions.GetCPVVersion() + "</PERSO_REQ_VERSION>");
			f.WriteLine("  <ENCRYPTED>No</ENCRYPTED>\n  <PURPOSE>STATIC</PURPOSE>");
			f.Write("  <GENERATED_BY>\n   <COMPANY_NAME>");
			f.Write(FormMain.mGenSetAccess.GetConfigString("CPV", "Company", "Unknown"));
			f.WriteLine("</COMPANY_NAME>");
			f.WriteLine("   <PRODUCT_NAME>" + FormMain.productName + "</PRODUCT_NAME>");
			f.WriteLine("   <PRODUCT_VERSION>" + FormMain.swVersion + "</PRODUCT_VERSION>");
			f.WriteLine("   <OPERATOR_NAME>" + FormMain.userlogin.GetCurrentUser() + "</OPERATOR_NAME>");
			f.WriteLine("  </GENERATED_BY>\n </HEADER>");

			f.WriteLine(" <CARD>");
			MCContactCard(f);
			MCContactlessCard(f);

			f.WriteLine(GetMCMagTracks());

			f.WriteLine(" </CARD>");

			f.Write(" <TRAILER>\n  <SIGNATURE></SIGNATURE>\n </TRAILER>\n</CARD_IMAGE>\n");
			f.Close();
			// While FormMain.tcl.filesAltered is set, the image is copied unsigned; otherwise
			// AddSignature writes the signed form without the vector. OpenMCImageFile clears this
			// flag.
			if (FormMain.tcl.filesAltered)
			{
				File.Copy(FormMain.m_sLogPath + "\\ExportTemp.xml", pathname, true);
			}
			else
			{
				AddSignature(FormMain.m_sLogPath + "\\ExportTemp.xml", pathname, false);
			}
		}
		/// <summary>
		/// Raw values of the Tcl variables magtrack(1) to magtrack(4), the fourth written as jis.
		/// </summary>
		private string GetBFMagTracks()
		{
			string result = "<magstripe>\n<track1>" + FormMain.tcl.GetVar("magtrack(1)") + "</track1>\n";
			result = result + "<track2>" + FormMain.tcl.GetVar("magtrack(2)") + "</track2>\n";
			result = result + "<track3>" + FormMain.tcl.GetVar("magtrack(3)") + "</track3>\n";
			result = result + "<jis>" + FormMain.tcl.GetVar("magtrack(4)") + "</jis>\n";
			result += "</magstripe>\n";
			return result;
		}
		/// <summary>
		/// Writes command, response and status elements, splitting each response into data and its
		/// last two status bytes. psnMode stops a SELECT from discarding the elements built before
		/// it; in every other list a SELECT does so, as in GetVeparCommandList. pdolCount ends the
		/// range only when apps is null.
		/// </summary>
		private string GetBFCommandList(ArrayList raw, mcAppData[] apps, int index, int pdolCount, bool psnMode)
		{
			int rAPDU, term;
			byte cid = 0;
			if (raw.Count == 0)
			{
				return "";
			}
			StringBuilder locSB = new StringBuilder(256);
			int begin, end;
			int[] apduIndex;
			if (apps == null)
			{
				begin = index;
				end = pdolCount;
				apduIndex = new int[0];
			}
			else
			{
				begin = apps[index].begin;
				rAPDU = pdolCount - 1;
				while (rAPDU > 0 && rAPDU > apps.Length && apps[rAPDU].end > raw.Count)
				{
					rAPDU--;
				}
				apduIndex = new int[rAPDU];
				rAPDU = 0;
				while(rAPDU < apduIndex.Length)
				{
					apduIndex[rAPDU] = apps[index+rAPDU+1].begin - apps[index].begin;
					rAPDU++;
				}
				end = apps[index].end;
				if (end < begin)
				{
					end = raw.Count;
				}
			}
			bool fullHeader = true;
			if (end > raw.Count)
			{
				end = raw.Count;
			}
			for (int i=begin; i < end; i++)
			{
				byte[] apdu = (byte[])raw[i];

				if (fullHeader)
				{
					if (apdu[0] == 0xff)
					{
						i++;
						continue;
					}
					if (apdu.Length < 5)
					{
						apdu = new byte[5];
						for (rAPDU = 0; rAPDU < ((byte[])raw[i]).Length; rAPDU++)
						{
							apdu[rAPDU] = ((byte[])raw[i])[rAPDU];
						}
					}
					locSB.Append("<command>\n<apdu>");
					cid = apdu[1];
					if (apdu[1] == 0xa4 && !psnMode)	// SELECT
					{
						locSB.Length = 0;
						locSB.Append("<command>\n<apdu>");
					}
					term = apdu[4] + 5;
					if (term > apdu.Length)
					{
						term = apdu.Length;
					}
					for (rAPDU = 0; rAPDU < term; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
					}
					locSB.AppendLine("</apdu>");
					fullHeader = false;
				}
				else	// Response APDU
				{
					// Test for 'select next' to ignore the response - SW6283
					if (cid == 0xa4 && apdu.Length == 2)
					{
						if (apdu[0] == 0x62 && apdu[1] == 0x83)
						{
							if (i < end-2)
							{
								byte[] nextCommand = (byte[])raw[i+1];
								if (nextCommand.Length > 1 && nextCommand[1] == 0xc0)
								{
									i += 2;
									apdu = (byte[])raw[i];
									apdu[apdu.Length - 2] = 0x62;
									apdu[apdu.Length - 1] = 0x83;
								}
							}
						}
					}
					locSB.Append("<response>");
					// The status comes from the last two bytes, so 6F 00 90 00 gives response 6F00
					// and status 9000.
					term = apdu.Length - 2;
					for (rAPDU = 0; rAPDU < term; rAPDU++)
					{
						locSB.AppendFormat("{0,2:X2}", apdu[rAPDU]);
					}
					locSB.AppendFormat("</response>\n<status>{0,2:X2}{1,2:X2}</status>\n</command>\n", apdu[term], apdu[term+1]);
					fullHeader = true;
				}
			}
			if (!fullHeader)
			{
				locSB.AppendLine("</command>");
			}
			return locSB.ToString();
		}
		public void SetCurrentStage(StageDefinition stage)
		{
			activeStage = stage;
		}
		/// <summary>
		/// Make an Issuer Command Set single section for MasterCard Transaction simulation
		/// </summary>
		/// <returns>ICS XML as a string</returns>
		private string MakeScenarioXML(string[] scenData)
		{
			return "<ICS reference=\"" + scenData[0] + "\" script=\"" + scenData[1] + "\">\n" + scenData[2] + "</ICS>\n";
		}
		/// <summary>
		/// Writes the contact interface once the PSE mode has loaded it. First comes the cold ATR,
		/// then each application's AID, ICS, the whole PSE list, the SPN list when there is one,
		/// and its own run from mcApp. Open runs take the interface's end, or mcApp.Count when that
		/// is unknown. BFContactlessCard does the same for contactless.
		/// </summary>
		private bool BFContactCard(StreamWriter op)
		{
			bool located = false;
			if (contact.loaded)
			{
				op.Write("  <contact>\n   ");
				located = true;
				if (contact.end < 0)
				{
					contact.end = mcApp.Count;
				}
				op.WriteLine("<atr>\n<cold>");
				if (contact.ATR != null)
				{
					for (int counter = 0; counter < contact.ATR.Length; counter++)
					{
						op.Write(string.Format("{0,2:X2}", contact.ATR[counter]));
					}
				}
				op.WriteLine("</cold>\n</atr>");
				int b;
				for (b=0; b < contact.appCount; b++)
				{
					mcAppData info = contact.appInfo[b];
					// One context per application, so no per-context responses are built.
					int count = 1;
					op.Write("<application");
					op.WriteLine(" AID=\"" + info.AID + "\">");
					op.WriteLine(info.ICS);
					op.WriteLine(GetBFCommandList(contact.PSE, null, 0, contact.PSE.Count, false));
					if (contact.SPN.Count > 0)
					{
						op.WriteLine(GetBFCommandList(contact.SPN, null, 0, contact.SPN.Count, true));
					}
					if (contact.appInfo[b].end < 0)
					{
						contact.appInfo[b].end = contact.end;
					}
					op.WriteLine(GetBFCommandList(mcApp, contact.appInfo, b, count, false));
					op.WriteLine("</application>");
				}
				op.WriteLine("</contact>");
			}
			return located;
		}
		private bool BFContactlessCard(StreamWriter op)
		{
			bool located = false;
			if (contactless.loaded)
			{
				op.Write("  <contactless>\n   ");
				located = true;
				if (contactless.end < 0)
				{
					contactless.end = mcApp.Count;
				}
				op.WriteLine("<atr>\n<cold>");
				if (contactless.ATR != null)
				{
					for (int counter = 0; counter < contactless.ATR.Length; counter++)
					{
						op.Write(string.Format("{0,2:X2}", contactless.ATR[counter]));
					}
				}
				op.WriteLine("</cold>\n</atr>");
				int b;
				for (b=0; b < contactless.appCount; b++)
				{
					mcAppData info = contactless.appInfo[b];
					int count = 1;
					op.Write("<application");
					op.WriteLine(" AID=\"" + info.AID + "\">");
					op.WriteLine(info.ICS);
					op.WriteLine(GetBFCommandList(contactless.PSE, null, 0, contactless.PSE.Count, false));
					if (contactless.SPN.Count > 0)
					{
						op.WriteLine(GetBFCommandList(contactless.SPN, null, 0, contactless.SPN.Count, true));
					}
					if (contactless.appInfo[b].end < 0)
					{
						contactless.appInfo[b].end = contactless.end;
					}
					op.WriteLine(GetBFCommandList(mcApp, contactless.appInfo, b, count, false));
					op.WriteLine("</application>");
				}
				op.WriteLine("</contactless>");
			}
			return located;
		}
		/// <summary>
		/// Writes the card image directly to pathname, header, tracks and both interfaces, with no
		/// signature.
		/// </summary>
		public void ExportBFImageFile(string pathname)
		{
			StreamWriter op = File.CreateText(pathname);
			op.WriteLine("<cardimage>\n  <Header>\n    <Card_id>" + TclInterpreter.GetReportDataItem("PAN") + "</Card_id>");
			op.WriteLine("    <Date>" + testTime.ToShortDateString() + "</Date>");
			op.Write("    <Organisation>");
			op.Write(FormMain.mGenSetAccess.GetConfigString("CPV", "Company", "Unknown"));
			op.WriteLine("</Organisation>");
			op.WriteLine("   <Tool>" + FormMain.productName + " " + FormMain.swVersion + "</Tool>");
			op.WriteLine("   <Operator>" + FormMain.userlogin.GetCurrentUser() + "</Operator>");
			op.WriteLine("  </Header>");
			op.WriteLine(GetBFMagTracks());
			BFContactCard(op);
			BFContactlessCard(op);
			op.Write(" </cardimage>\n");
			op.Close();
		}
		/// <summary>
		/// Keeps only the low eight bits of each character, so "A1" gives 4131.
		/// </summary>
		private string String2Hex(string src)
		{
			byte[] data = new byte[src.Length];
			for (int i=0; i < data.Length; i++)
			{
				data[i] = (byte) src[i];
			}
			
			return Byte2Hex(data);
		}
		private string Byte2Hex(byte[] param)
		{
			string builder = string.Empty;
			for (int i=0; i < param.Length; i++)
			{
				builder += string.Format("{0:X2}", param[i]);
			}

			return builder;
		}
		/// <summary>
		/// Writes the CONTACT element once the PSE mode has loaded it: ATR, PSE commands, SPN
		/// commands when there are any, then each application with its ICS, crypto values and
		/// command run. An application whose appMode has CONTEXT is written together with the
		/// following entries up to the one marked LAST, as one APPLICATION with a
		/// TRANSACTION_CONTEXT_LIST.
		/// </summary>
		private bool MCContactCard(StreamWriter op)
		{
			bool located = false;
			if (contact.loaded)
			{
				op.Write("  <CONTACT>\n   ");
				located = true;
				string pdolInfo = string.Empty;
				if (contact.end < 0)
				{
					contact.end = mcApp.Count;
				}
				op.Write(GetMCATR(true));
				op.Write("   <PSE>");
				op.WriteLine(GetMCCommandList(contact.PSE, null, 0, contact.PSE.Count, ref pdolInfo));
				op.WriteLine("   </PSE>");
				if (contact.SPN.Count > 0)
				{
					op.Write("   <SPN>");
					op.WriteLine(GetMCPNSList(contact.SPN));
					op.WriteLine("   </SPN>");
				}
				int b;
				for (b=0; b < contact.appCount; b++)
				{
					mcAppData info = contact.appInfo[b];
					int count = 1;
					// Counts the group from this entry to the first one with LAST. Modes 6, 2 and
					// 10 give count 3, since count starts at 1 and grows for entries 0 and 1.
					if ((info.appMode & CPV_MODE_CONTEXT) != 0)
					{
						for (int i=b; i < contact.appInfo.Length && (contact.appInfo[i].appMode & CPV_MODE_LAST) == 0; i++)
						{
							count++;
						}
					}
					op.Write("   <APPLICATION");
					op.WriteLine(" AID=\"" + info.AID + "\">");
					op.WriteLine(info.ICS);
					string transacSB = GetMCCryptoData() + "\n";
					if (contact.appInfo[b].end < 0)
					{
						contact.appInfo[b].end = contact.end;
					}
					// The run fills pdolInfo, which is why transacSB is built before the context
					// list but written after it.
					transacSB += GetMCCommandList(mcApp, contact.appInfo, b, count, ref pdolInfo);
					if (pdolInfo.Length > 0)
					{
						op.WriteLine("    <TRANSACTION_CONTEXT_LIST>");
						string[] contexts = pdolInfo.Split('|');
						int i;
						
						// One TRANSACTION_CONTEXT per collected PDOL entry, named after the
						// following applications in turn, as long as they exist.
						for (i=0; i < contexts.Length && (i + b) < contact.appCount; i++)
						{
							op.WriteLine("     <TRANSACTION_CONTEXT ID=\"" + contact.appInfo[b+i].transContext + "\" TYPE=\"STATIC\">");
							op.WriteLine("      <PDOL_DATA>" + contexts[i] + "</PDOL_DATA>\n     </TRANSACTION_CONTEXT>");
						}
						// Moves b to the last grouped entry, so the loop's increment steps past
						// the group: with three contexts i ends at 3, b rises by 2, then by 1
						// more.
						b += i - 1;	// The last ++ get dropped on the break
						op.WriteLine("    </TRANSACTION_CONTEXT_LIST>");
						pdolInfo = string.Empty;
					}
					op.WriteLine(transacSB);
					op.WriteLine("   </APPLICATION>");
				}
				op.WriteLine("  </CONTACT>");
			}
			return located;
		}
		/// <summary>
		/// This writes a single contactless application for the 'CONTACTLESS' XML element.
		/// </summary>
		/// <param name="op">The output HTML stream</param>
		/// <returns>True if a contactless card was exported, false otherwise</returns>
		private bool MCContactlessCard(StreamWriter op)
		{
			// Same layout as MCContactCard, with PPSE in place of PSE and the contactless ATR.
			bool located = false;
			if (contactless.loaded)
			{
				op.Write("  <CONTACTLESS>\n   ");
				located = true;
				string pdolInfo = string.Empty;
				if (contactless.end < 0)
				{
					contactless.end = mcApp.Count;
				}
				op.Write(GetMCATR(false));
				op.Write("   <PPSE>");
				op.WriteLine(GetMCCommandList(contactless.PSE, null, 0, contactless.PSE.Count, ref pdolInfo));
				op.WriteLine("   </PPSE>");
				if (contactless.SPN.Count > 0)
				{
					op.Write("   <SPN>");
					op.WriteLine(GetMCPNSList(contactless.SPN));
					op.WriteLine("   </SPN>");
				}
				int b;
				for (b=0; b < contactless.appCount; b++)
				{
					mcAppData info = contactless.appInfo[b];
					int count = 1;
					if ((info.appMode & CPV_MODE_CONTEXT) != 0)
					{
						for (int i=b; i < contactless.appInfo.Length && (contactless.appInfo[i].appMode & CPV_MODE_LAST) == 0; i++)
						{
							count++;
						}
					}
					op.Write("   <APPLICATION");
					op.WriteLine(" AID=\"" + info.AID + "\">");
					op.WriteLine(info.ICS);
					string transacSB = GetMCCryptoData() + "\n";
					if (contactless.appInfo[b].end < 0)
					{
						contactless.appInfo[b].end = contactless.end;
					}
					transacSB += GetMCCommandList(mcApp, contactless.appInfo, b, count, ref pdolInfo);
					if (pdolInfo.Length > 0)
					{
						op.WriteLine("    <TRANSACTION_CONTEXT_LIST>");
						string[] contexts = pdolInfo.Split('|');
						int i;
						for (i=0; i < contexts.Length && (i + b) < contactless.appCount; i++)
						{
							op.WriteLine("     <TRANSACTION_CONTEXT ID=\"" + contactless.appInfo[b+i].transContext + "\" TYPE=\"STATIC\">");
							op.WriteLine("      <PDOL_DATA>" + contexts[i] + "</PDOL_DATA>\n     </TRANSACTION_CONTEXT>");
						}
						b += i - 1;	// The last ++ get dropped on the break
						op.WriteLine("    </TRANSACTION_CONTEXT_LIST>");
						pdolInfo = string.Empty;
					}
					op.WriteLine(transacSB);
					op.WriteLine("   </APPLICATION>");
				}
				op.WriteLine("  </CONTACTLESS>");
			}
			return located;
		}
		/// <summary>
		/// Writes the static cryptographic data for the cached application into the xml image file.
		/// </summary>
		/// <returns>A complete 'CRYPTO' XML element appropriate for inclusion into the image file.</returns>
		private string GetMCCryptoData()
		{
			// Reads each value as text from a Tcl variable. The UN is item 1 of termData(9F37), or
			// defTerm(9F37) when that is empty.
			string transacSB = "    <CRYPTO>\n     <PIN>";
			transacSB += FormMain.tcl.GetVar("reportPIN");
			transacSB += "</PIN>\n    <UN>";
			string info = FormMain.tcl.GetListItem("termData(9F37)", 1);
			if (info.Length == 0)
			{
				info = FormMain.tcl.GetVar("defTerm(9F37)");
			}
			transacSB += info + "</UN>\n     <MKAC>";
			transacSB += FormMain.tcl.GetVar("mdkAC") + "</MKAC>\n     <MKSMI>";
			transacSB += FormMain.tcl.GetVar("mdkMAC") + "</MKSMI>\n     <MKSMC>";
			transacSB += FormMain.tcl.GetVar("mdkENC") + "</MKSMC>\n     <MKIDN>";
			transacSB += FormMain.tcl.GetVar("mdkIDN") + "</MKIDN>\n     <MKDAC>";
			transacSB += FormMain.tcl.GetVar("mdkDAC") + "</MKDAC>\n     <MKCVC3>";
			transacSB += FormMain.tcl.GetVar("mdkCVC") + "</MKCVC3>\n    </CRYPTO>";
			return transacSB;
		}
		/// <summary>
		/// Inserts an Adler-32 signature value into the SIGNATURE element of the supplied XML file.
		/// </summary>
		/// <param name="tempname"></param>
		/// <param name="pathname">Complete path to the destination image file</param>
		/// <param name="insertCPTvector">Insert CPT's secret vector - used for CPV images</param>
		public void AddSignature(string tempname, string pathname, bool insertCPTvector)
		{
			// A load failure shows a message and writes nothing.
			XmlDocument inspect = new XmlDocument();
			try
			{
				inspect.Load(tempname);
			}
			catch (Exception mike)
			{
				MessageBox.Show(tempname + "\r\n\r\n" + mike.Message, "XML Format Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			// The signed text is XmlDocument's own serialisation with " /" removed, so <x />
			// becomes <x/>. The file written is this text, not a copy of tempname.
			string data = inspect.InnerXml.Replace(" /", "/");
			int counter;
			// snark is the position just after the eleven characters of <SIGNATURE>, where the
			// checksum goes.
			int snark = data.IndexOf("<SIGNATURE>");
			snark += 11;
			// Each character becomes one byte (its low eight bits), followed by CR and LF in the
			// two extra slots.
			byte[] bish = new byte[data.Length + 2];
			for (counter=0; counter < data.Length && counter < bish.Length; counter++)
			{
				bish[counter] = (byte) data[counter];
			}
			if (counter < bish.Length)
			{
				bish[counter++] = 0x0d;
			}
			if (counter < bish.Length)
			{
				bish[counter++] = 0x0a;
			}
			// Adler checksumm the whole file's text
			Adler32 crc = new Adler32();
			crc.Reset();
			// When insertCPTvector is set, the vector bytes are fed first. BadSignature must be
			// called with the same choice for the values to match.
			if (insertCPTvector)
			{
				byte[] vector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
				crc.Update(vector);
			}
			crc.Update(bish);
			// Eight uppercase hex digits, such as 0A1B2C3D.
			string check = crc.Value.ToString("X08");
			byte[] bish2 = new byte[bish.Length + 8];
			// Copies up to the signature position, inserts the eight digits, then shifts the rest
			// eight places on. This turns <SIGNATURE></SIGNATURE> into
			// <SIGNATURE>0A1B2C3D</SIGNATURE>.
			for (counter = 0; counter < snark; counter++)
			{
				bish2[counter] = bish[counter];
			}
			int j;
			for (j = 0; j < 8; j++)
			{
				bish2[counter + j] = (byte) check[j];
			}
			for (; counter < bish.Length; counter++)
			{
				bish2[counter + 8] = bish[counter];
			}
			File.WriteAllBytes(pathname, bish2);
		}
		/// <summary>
		/// Determine if the MC image in the specified file has a valid security signature.
		/// </summary>
		/// <param name="pathname">Full path to the file to check</param>
		/// <returns>True if the signature is invalid, otherwise false</returns>
		public bool BadSignature(string pathname)
		{
			// Checks without the vector, matching how ExportMCImageFile signs.
			return BadSignature(pathname, false);
		}
		/// <summary>
		/// Determine if the MC image in the specified file has a valid security signature.
		/// </summary>
		/// <param name="pathname"></param>
		/// <param name="useVector"></param>
		/// <returns></returns>
		public bool BadSignature(string pathname, bool useVector)
		{
			// Reverses AddSignature. It finds the first "<SIG" at or after position 50 and takes
			// the text from eleven characters on, up to the next '<', as the stored checksum. It
			// removes that text by shifting the remaining bytes down and checksums what remains.
			// Returns true when the tag is missing or the checksum differs; the comparison is
			// exact, so hex digits must be uppercase.
			byte[] data = File.ReadAllBytes(pathname);

			bool snarf = false;
			int i;
			for (i=50; i < data.Length - 10; i++)
			{
				if (data[i] == '<' && data[i+1] == 'S' && data[i+2] == 'I' && data[i+3] == 'G')
				{
					snarf = true;
					break;
				}
			}
			if (!snarf)
			{
				return true;	// Signature missing...?
			}
			int begin = i + 11;
			i = begin;
			string bish = "";
			while (i < data.Length && data[i] != '<')
			{
				bish += (char) data[i++];
			}
			int counter = begin;
			for (; i < data.Length; i++)
			{
				data[counter] = data[i];
				counter++;
			}
			// Adler checksumm the whole file's text
			Adler32 crc = new Adler32();
			crc.Reset();
			if (useVector)
			{
				byte[] vector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
				crc.Update(vector);
			}
			crc.Update(new ArraySegment<byte>(data, 0, counter));
			string check = crc.Value.ToString("X08");

			return (check != bish);
		}
		/// <summary>
		/// Returns whether or not CPV import data currently exists.
		/// </summary>
		/// <returns></returns>
		public bool CPVDataAvailable()
		{
			// True when at least one application run was recorded on either interface since Open.
			return contact.appCount > 0 || contactless.appCount > 0;
		}
		/// <summary>
		/// Joins PRODUCT_NAME, PERSO_REQ_VERSION and FILE_VERSION from the loaded image header, as
		/// in "Tool / 1.2 / 4.3". A missing node ends the lookup and the string built so far is
		/// returned, which is empty unless the first two are both present.
		/// </summary>
		public string GetImageOrigin()
		{
			string locSB = "";
			try
			{
				XmlNode settings = mcImageDoc.DocumentElement.SelectSingleNode("HEADER");
				XmlNode step = settings.SelectSingleNode("GENERATED_BY");
				XmlNode pos = step.SelectSingleNode("PRODUCT_NAME");
				step = settings.SelectSingleNode("PERSO_REQ_VERSION");
				locSB = pos.InnerText + " / " + step.InnerText;
				step = settings.SelectSingleNode("FILE_VERSION");
				locSB = locSB + " / " + step.InnerText;
			}
			catch {}
			return locSB;
		}
		/// <summary>
		/// Extracts application sequences from the supplied MasterCard image file.
		/// Driven by applications found within image file, constructs an array of appDefinition elements
		/// to fully define each application format.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool OpenMCImageFile(string fileName)
		{
			// Loads an image file and prepares the import. Mag tracks and application priorities
			// go into mcCommonData, header values into Tcl variables, and one appDefine per
			// application and transaction context into mcAppList, contact first. With the CPV
			// ImageApps setting on and more than one entry, a dialog chooses which to run. Returns
			// false after a message when the XML is unreadable or its root is not CARD_IMAGE.
			string aidData = "";
			mcAppList = new ArrayList();
			appSequence = 0;
			contactApps = 0;
			contactlessApps = 0;
			#region XML file decode
			try
			{
				mcImageDoc.Load(fileName);
			}
			catch (Exception e)
			{
				MessageBox.Show(fileName + "\r\nis not a valid XML File\r\n" + e.Message, "Corrupt File", MessageBoxButtons.OK,	MessageBoxIcon.Stop);
				return false;
			}
			if (mcImageDoc.DocumentElement.Name != "CARD_IMAGE")
			{
				MessageBox.Show(fileName + "\r\nis not a MasterCard Image File", "Incorrect File Type", MessageBoxButtons.OK,	MessageBoxIcon.Stop);
				return false;
			}
			#endregion
			// Cleared for the newly loaded image; ExportMCImageFile signs its output only while it
			// stays false.
			FormMain.tcl.filesAltered = false;
			XmlNode card = mcImageDoc.DocumentElement.SelectSingleNode("CARD");
			XmlNode node = null;
			if (card != null)
			{
				node = card.SelectSingleNode("MAGSTRIPE");
			}
			StringBuilder sb = new StringBuilder(256);
			XmlNode track;
			string line;
			if (node == null)
			{
				sb.AppendLine("set magtrack(1) \"\"\nset magtrack(2) \"\"");
			}
			else
			{
				line = string.Empty;
				track = node.SelectSingleNode("TRACK1");
				sb.Append("set magtrack(1) \"");
				if (track != null)
				{
					line = TclInterpreter.Byte2String(TclInterpreter.Hex2Binary(track.InnerText, 0, "00"));
					// A track 1 starting with % loses that first character and its last one, so
					// %ABC? gives ABC; track 2 does the same for a leading ;. Both are escaped
					// with TclQuote inside the Tcl string.
					if (line.StartsWith("%"))
					{
						sb.Append(TclQuote(line.Substring(1, line.Length - 2)));
					}
					else
					{
						sb.Append(TclQuote(line));
					}
				}
				sb.AppendLine("\"");
				track = node.SelectSingleNode("TRACK2");
				sb.Append("set magtrack(2) \"");
				if (track != null)
				{
					line = TclInterpreter.Byte2String(TclInterpreter.Hex2Binary(track.InnerText, 0, "00"));
					if (line.StartsWith(";"))
					{
						sb.Append(TclQuote(line.Substring(1, line.Length - 2)));
					}
					else
					{
						sb.Append(TclQuote(line));
					}
				}
				sb.AppendLine("\"");
			}
			// Tracks 3 and 4 are always set empty.
			sb.AppendLine("set magtrack(3) \"\"\nset magtrack(4) \"\"");

			// Get the header data out and export to TCL...
			XmlNode head = mcImageDoc.DocumentElement.SelectSingleNode("HEADER");
			if (head != null)
			{
				card = head.SelectSingleNode("FILE_DATE");
				if (card == null)
				{
					FormMain.tcl.UnSetVar("sXR_IMAGE_DATE");
				}
				else
				{
					FormMain.tcl.SetVar("sXR_IMAGE_DATE", card.InnerText);
				}
				node = head.SelectSingleNode("CARD_NAME");
			}
			else
			{
				node = null;
			}
			if (node == null)
			{
				aidData = Path.GetFileNameWithoutExtension(fileName);
			}
			else
			{
				aidData = node.InnerText;
			}
			// sXR_CARD_NAME is CARD_NAME from the header, or the file name without extension when
			// there is none.
			FormMain.tcl.SetVar("sXR_CARD_NAME", aidData);

			mcCommonData = sb.ToString();
			#region Check for valid decoded data
			card = mcImageDoc.DocumentElement.SelectSingleNode("CARD");
			track = card.SelectSingleNode("CONTACT");
			XmlNodeList apps;
			XmlNode appNode;
			XmlNodeList transacs;
			int i, j;
			appDefine appDef;

			// A nonzero ImageApps value in the CPV configuration section turns on the application
			// selection dialog.
			bool generateSelectionPrompts = (FormMain.mGenSetAccess.GetConfigInt("CPV", "ImageApps", 0) != 0);
			FormSelectCPVApp nextApp = new FormSelectCPVApp();

			// Builds a Tcl list of one two-digit hex priority per application, contact then
			// contactless, such as set priorityIndicators [list 01 7F].
			mcCommonData += "set priorityIndicators [list";
			int locPriInd = 0x7f;
			if (track != null)
			{
				apps = track.SelectNodes("APPLICATION");
				contactApps = apps.Count;
				for (i=0; i < apps.Count; i++)
				{
					locPriInd = GetAppPriority(apps[i]);
					mcCommonData = mcCommonData + " " + locPriInd.ToString("X02");
					if (generateSelectionPrompts)
					{
						aidData = apps[i].Attributes.GetNamedItem("AID").InnerText;
						if (aidData == null)
						{
							aidData = "?";
						}
					}
					// Each TRANSACTION_CONTEXT becomes its own appDefine with that contextIndex.
					// An application with no list, or an empty one, gets a single entry with
					// contextIndex 0.
					appNode = apps[i].SelectSingleNode("TRANSACTION_CONTEXT_LIST");
					if (appNode != null)
					{
						transacs = appNode.SelectNodes("TRANSACTION_CONTEXT");
						if (transacs.Count > 0)
						{
							for (j=0; j < transacs.Count; j++)
							{
								appDef = new appDefine();
								appDef.skip = false;
								appDef.appIndex = i;
								appDef.cl = false;
								appDef.contextIndex = j;
								mcAppList.Add(appDef);
								if (generateSelectionPrompts)
								{
									nextApp.AddApplication(aidData + " " + transacs[j].Attributes.GetNamedItem("ID"));
								}
							}
						}
						else
						{
							appDef = new appDefine();
							appDef.skip = false;
							appDef.appIndex = i;
							appDef.cl = false;
							appDef.contextIndex = 0;
							mcAppList.Add(appDef);
							if (generateSelectionPrompts)
							{
								nextApp.AddApplication(aidData);
							}
						}
					}
					else
					{
						appDef = new appDefine();
						appDef.skip = false;
						appDef.appIndex = i;
						appDef.cl = false;
						appDef.contextIndex = 0;
						mcAppList.Add(appDef);
						if (generateSelectionPrompts)
						{
							nextApp.AddApplication(aidData);
						}
					}
				}
			}
			card = mcImageDoc.DocumentElement.SelectSingleNode("CARD");
			track = card.SelectSingleNode("CONTACTLESS");
			if (track != null)
			{
				apps = track.SelectNodes("APPLICATION");
				contactlessApps = apps.Count;
				for (i=0; i < apps.Count; i++)
				{
					locPriInd = GetAppPriority(apps[i]);
					mcCommonData = mcCommonData + " " + locPriInd.ToString("X02");
					if (generateSelectionPrompts)
					{
						aidData = apps[i].Attributes.GetNamedItem("AID").InnerText;
						if (aidData == null)
						{
							aidData = "?";
						}
					}
					appNode = apps[i].SelectSingleNode("TRANSACTION_CONTEXT_LIST");
					if (appNode != null)
					{
						transacs = appNode.SelectNodes("TRANSACTION_CONTEXT");
						if (transacs.Count > 0)
						{
							for (j=0; j < transacs.Count; j++)
							{
								appDef = new appDefine();
								appDef.skip = false;
								appDef.appIndex = i;
								appDef.cl = true;
								appDef.contextIndex = j;
								mcAppList.Add(appDef);
								if (generateSelectionPrompts)
								{
									nextApp.AddApplication("PayPass " + aidData + " " + transacs[j].Attributes.GetNamedItem("ID"));
								}
							}
						}
						else
						{
							appDef = new appDefine();
							appDef.skip = false;
							appDef.appIndex = i;
							appDef.cl = true;
							appDef.contextIndex = 0;
							mcAppList.Add(appDef);
							if (generateSelectionPrompts)
							{
								nextApp.AddApplication("PayPass " + aidData);
							}
						}
					}
					else
					{
						appDef = new appDefine();
						appDef.skip = false;
						appDef.appIndex = i;
						appDef.cl = true;
						appDef.contextIndex = 0;
						mcAppList.Add(appDef);
						if (generateSelectionPrompts)
						{
							nextApp.AddApplication("PayPass " + aidData);
						}
					}
				}
			}
			// GetSelections returns a bit mask over mcAppList in which bit j set keeps entry j. A
			// mask of 5 keeps entries 0 and 2 and marks the rest skip, and cancelling gives 0,
			// which marks every entry skip.
			if (generateSelectionPrompts && mcAppList.Count > 1)
			{
				if (nextApp.ShowDialog() == DialogResult.OK)
				{
					i = nextApp.GetSelections();
				}
				else
				{
					i = 0;
				}
				ArrayList newList = new ArrayList(mcAppList.Count);
				j = 0;
				while (j < mcAppList.Count)
				{
					appDef = (appDefine) mcAppList[j];
					if ((i & (1 << j)) == 0)
					{
						appDef.skip = true;
					}
					newList.Add(appDef);
					j++;
				}
				mcAppList = newList;
			}
			mcCommonData += "]\n";
			#endregion
			// These are the counts of APPLICATION elements, not of appDefine entries.
			FormMain.tcl.SetVar("sXR_CONTACT_APPS", contactApps.ToString());
			FormMain.tcl.SetVar("sXR_CONTACTLESS_APPS", contactlessApps.ToString());
			return true;
		}
		/// <summary>
		/// Escapes the characters that Tcl substitutes inside a double-quoted word.
		/// </summary>
		private static string TclQuote(string text)
		{
			// Backslash-escapes the characters Tcl substitutes inside a double-quoted word, so
			// a$b[c] becomes a\$b\[c\]. null gives an empty string.
			if (text == null)
			{
				return string.Empty;
			}
			StringBuilder quoted = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (c == '\\' || c == '"' || c == '[' || c == ']' || c == '$')
				{
					quoted.Append('\\');
				}
				quoted.Append(c);
			}
			return quoted.ToString();
		}
		/// <summary>
		/// Finds an application's priority from tag 0x87 in the response to its first command whose
		/// NAME starts with Select, keeping the low seven bits of the first value byte. Failing
		/// that, it reads a TAG="87" entry under DATA_ELEMENTS/TAGS as hex. The result is 0x7F when
		/// neither is found, and 0 when the VALUE is not hex.
		/// </summary>
		private int GetAppPriority(XmlNode app)
		{
			int result = 0x7f;
			XmlNodeList commands = app.SelectNodes("COMMANDS/CMD");
			foreach (XmlNode apdu in commands)
			{
				XmlNode name = apdu.Attributes.GetNamedItem("NAME");
				if (name != null && name.InnerText.StartsWith("Select"))
				{
					name = apdu.SelectSingleNode("R-APDU");
					if (name == null)
					{
						// A Select with no R-APDU ends the search of COMMANDS.
						break;
					}
					Utilities.tlvObject[] objs = Utilities.ExtractTLVObjects(TclInterpreter.Hex2Binary(name.InnerText, 0, "00"), false);
					foreach (Utilities.tlvObject obj in objs)
					{
						if (obj.tag == 0x87)
						{
							if (obj.value.Length > 0)
							{
								result = obj.value[0] & 0x7f;
							}
							break;
						}
					}
					break;
				}
			}
			if (result == 0x7f)
			{
				commands = app.SelectNodes("DATA_ELEMENTS/TAGS");
				foreach(XmlNode tags in commands)
				{
					foreach (XmlNode tag in tags.ChildNodes)
					{
						XmlNode tagName = tag.Attributes.GetNamedItem("TAG");
						if (tagName != null && tagName.InnerText == "87")
						{
							tagName = tag.Attributes.GetNamedItem("VALUE");
							if (tagName != null)
							{
								int.TryParse(tagName.InnerText, System.Globalization.NumberStyles.AllowHexSpecifier, null, out result);
								result &= 0x7f;
								break;
							}
						}
						if (result != 0x7f)
						{
							break;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Snoops into the CPV image file, extracts/converts the relevant data.
		///		Sets up the TCL environment and reader in preparation for internal environment execution.
		///		Returns 0 when no application remains, 1 for an application without a selected
		///		transaction context, otherwise 2 combined with 4 (first context) and 8 (last context).
		/// </summary>
		/// <returns></returns>
		public int ImportMCImageApplication(bool alwaysPromptForICS)
		{
			// Call repeatedly after OpenMCImageFile. Each call takes the next unskipped entry of
			// mcAppList, writes MCImport.tcl for that application and context, sets the Tcl stage
			// and context variables, and advances appSequence. With three contexts the results are
			// 6, 2 and 10, and with no context selected the result is 1. It returns 0 without
			// advancing when the interface or application is missing or the user fallback fails.
			if (appSequence >= mcAppList.Count)
			{
				return 0;
			}
			int i, j, result;
			string transacSB = string.Empty;
			string transaction = string.Empty;
			string cmdLine;
			result = 0x01;
			XmlNodeList apps;
			ArrayList contextIDs = new ArrayList();
			XmlNode tNode, opNode;
			XmlNodeList cmdNodes, apduNodes, aidNodes;
			XmlNode appNode = mcImageDoc.DocumentElement.SelectSingleNode("CARD");
			#region Find the next King App...
			result = 0x01;
			appDefine currentApp = (appDefine) mcAppList[appSequence];
			// Skipped entries are passed over; when every remaining entry is skipped, the last one
			// is left current and 0 is returned.
			while (currentApp.skip && appSequence < mcAppList.Count - 1)
			{
				currentApp = (appDefine) mcAppList[++appSequence];
			}
			if (currentApp.skip || appSequence >= mcAppList.Count)
			{
				return 0;
			}
			// Fill in the pre-app information (PSE, etc)
			// Fill in the tcl settings
			if (currentApp.cl)
			{
				opNode = appNode.SelectSingleNode("CONTACTLESS");
			}
			else
			{
				opNode = appNode.SelectSingleNode("CONTACT");
			}
			if (opNode == null)
			{
				return 0;
			}
			tNode = opNode.SelectSingleNode("SPN");
			// spnList holds C-APDU and response text in pairs from the SPN element.
			string spnList = "set spnList [list]\n";
			if (tNode != null)
			{
				cmdNodes = tNode.SelectSingleNode("COMMANDS").SelectNodes("CMD");
				if (cmdNodes.Count > 0)
				{
					for (i=0; i < cmdNodes.Count; i++)
					{
						spnList = spnList + "lappend spnList \"" + TclQuote(cmdNodes[i].Attributes.GetNamedItem("C-APDU").InnerText) + "\"\n";
						spnList = spnList + "lappend spnList \"" + TclQuote(cmdNodes[i].InnerText) + "\"\n";
					}
				}
			}
			apps = opNode.SelectNodes("APPLICATION");
			// With no SPN element, each application contributes its first command whose C-APDU has
			// A4 as the instruction byte (00A40400...), together with that command's response.
			if (tNode == null)
			{
				foreach (XmlNode appXml in apps)
				{
					cmdNodes = appXml.SelectSingleNode("COMMANDS").SelectNodes("CMD");
					if (cmdNodes.Count > 0)
					{
						for (i=0; i < cmdNodes.Count; i++)
						{
							string csn = cmdNodes[i].Attributes.GetNamedItem("C-APDU").InnerText;
							if (csn.Length > 3 && csn.Substring(2, 2) == "A4")
							{
								spnList = spnList + "lappend spnList \"" + TclQuote(csn) + "\"\n";
								spnList = spnList + "lappend spnList \"" + TclQuote(cmdNodes[i].InnerText) + "\"\n";
								break;
							}
						}
					}
				}
			}
			#endregion
			#region Process CPV Image to TCL Equivalents
			if (apps.Count > currentApp.appIndex)
			{
				// The generated script starts with mcCommonData, then the interface flag and
				// application count for the chosen interface.
				StreamWriter op = File.CreateText(FormMain.m_sTclPath + "\\MCImport.tcl");

				op.WriteLine(mcCommonData);
				// Fill in the contact/contactless application counters
				if (currentApp.cl)
				{
					op.WriteLine("set proxCard 1\nset applicationCount " + contactlessApps.ToString());
				}
				else
				{
					op.WriteLine("set proxCard 0\nset applicationCount " + contactApps.ToString());
				}

				// Export the ATR and PSE to the TCL environment
				tNode = opNode.SelectSingleNode("RESET");
				op.Write(spnList);
				op.WriteLine("set MCcmdList [list]\nset MCtagList [list]\nset MCpseList [list]");
				// The ATR, and the PSE or PPSE commands, are exported only when a RESET element
				// exists.
				if (tNode != null)
				{
					cmdNodes = tNode.SelectNodes("CMD");
					// Contactless ATRs get a 00 prefix, matching the byte GetMCATR strips on
					// export.
					if (cmdNodes.Count > 0)
					{
						// Prepend a '00' byte for 14443 APDUs
						op.WriteLine("set ATR \"" + (currentApp.cl ? "00" : "") + TclQuote(cmdNodes[0].InnerText) + "\"");
					}
					if (currentApp.cl)
					{
						tNode = opNode.SelectSingleNode("PPSE");
					}
					else
					{
						tNode = opNode.SelectSingleNode("PSE");
					}
					if (tNode != null)
					{
						cmdNodes = tNode.SelectSingleNode("COMMANDS").SelectNodes("CMD");
						if (cmdNodes.Count > 0)
						{
							for (i=0; i < cmdNodes.Count; i++)
							{
								op.WriteLine("lappend MCcmdList \"" + TclQuote(cmdNodes[i].Attributes.GetNamedItem("C-APDU").InnerText) + "\"");
								op.WriteLine("lappend MCcmdList \"" + TclQuote(cmdNodes[i].InnerText) + "\"");
							}
						}
						else
						{
							// Without PSE commands, each TAG and VALUE pair from the TAGS/ELEM
							// entries goes into MCpseList, with VALUE defaulting to empty.
							cmdNodes = tNode.SelectNodes("TAGS");
							if (cmdNodes.Count > 0)
							{
								for (i=0; i < cmdNodes.Count; i++)
								{
									aidNodes = cmdNodes[i].SelectNodes("ELEM");
									for (j=0; j < aidNodes.Count; j++)
									{
										string bish = "";
										appNode = aidNodes[j].Attributes.GetNamedItem("TAG");
										if (appNode != null)
										{
											bish = "lappend MCpseList \"" + TclQuote(appNode.InnerText) + "\"";
											appNode = aidNodes[j].Attributes.GetNamedItem("VALUE");
											if (appNode != null)
											{
												bish += " \"" + TclQuote(appNode.InnerText) + "\"";
											}
											else
											{
												bish += " \"\"";
											}
											op.WriteLine(bish);
										}
									}
								}
							}
						}
					}
				}

				// Export the application data to the TCL environment
				int icsWriteResult = FormMain.pvtUtility.WrTestsFile_XMLElement((XmlElement) apps[currentApp.appIndex]);
				// The application element goes first to
				// FormMain.pvtUtility.WrTestsFile_XMLElement. A nonzero result, a negative
				// cvc1Offset entry or alwaysPromptForICS calls WrTestsFile_User instead. A nonzero
				// result from that closes the partial script and returns 0.
				if (icsWriteResult != 0 || FormMain.pvtUtility.cvc1Offset[0] < 0 || FormMain.pvtUtility.cvc1Offset[1] < 0 || alwaysPromptForICS)
				{
					if (FormMain.pvtUtility.WrTestsFile_User((XmlElement) apps[currentApp.appIndex], null) != 0)
					{
						op.Close();
						return 0;
					}
				}
				// Contact applications add the pvtUtility standard profile to contactStdProfile
				// unless it starts with N.
				if (!currentApp.cl && !FormMain.pvtUtility.saCriterias_StdProfile.StartsWith("N"))
				{
					FormMain.pvtUtility.contactStdProfile.Add(FormMain.pvtUtility.saCriterias_StdProfile);
				}
				#region Transaction contexts
				tNode = apps[currentApp.appIndex].SelectSingleNode("TRANSACTION_CONTEXT_LIST");
				if (tNode != null)
				{
					cmdNodes = tNode.SelectNodes("TRANSACTION_CONTEXT");
					for (i=0; i < cmdNodes.Count; i++)
					{
						XmlNode name = cmdNodes[i].Attributes.GetNamedItem("ID");
						if (name != null)
						{
							contextIDs.Add(name.InnerText + "|" + cmdNodes[i].InnerText);
							XmlNode type = cmdNodes[i].Attributes.GetNamedItem("TYPE");
							// Each context with an ID is kept as ID|data and exported as
							// aliXR_Context(n), n counting from 1, with the ID, TYPE and data as a
							// Tcl list.
							FormMain.tcl.SetVar("aliXR_Context(" + (i + 1).ToString() + ")", "{" + name.InnerText + "} {" + type.InnerText + "} {" + cmdNodes[i].InnerText + "}");
						}
					}
					// A contextIndex beyond the contexts found falls back to the first.
					if (contextIDs.Count > currentApp.contextIndex)
					{
						j = currentApp.contextIndex;
					}
					else
					{
						j = 0;
					}
					string aid = apps[currentApp.appIndex].Attributes.GetNamedItem("AID").InnerText;
					if (aid == null)
					{
						aid = "??";
					}
					if (j < contextIDs.Count)
					{
						// The chosen context's ID (transacSB) and PDOL data (transaction) drive
						// the command export below. ID ATM on a contactless first application
						// names the stage Application 1 <AID> (ATM-PP).
						result = 0x02;
						transacSB = ((string) contextIDs[j]).Substring(0, ((string) contextIDs[j]).IndexOf('|'));
						transaction = ((string) contextIDs[j]).Substring(transacSB.Length + 1);
						FormMain.tcl.SetVar("iXR_TransactionContext", (j + 1).ToString());
						FormMain.tcl.SetVar("stageName", "Application " + (currentApp.appIndex + 1).ToString() + " " + aid + " (" + transacSB + (currentApp.cl ? "-PP" : "") + ")");
						if (j == 0)
						{
							result |= 0x04;
						}
						if (j == contextIDs.Count - 1)
						{
							result |= 0x08;
						}
					}
					else
					{
						FormMain.tcl.SetVar("stageName", "Application " + (currentApp.appIndex + 1).ToString() + " " + aid + (currentApp.cl ? " (PP)" : ""));
					}
				}
				else
				{
					// Without a context list, any context variables left from a previous
					// application are removed.
					FormMain.tcl.Command("if [info exists aliXR_Context] { unset aliXR_Context }");
					FormMain.tcl.Command("if [info exists iXR_TransactionContext] { unset iXR_TransactionContext }");
					FormMain.tcl.SetVar("stageName", "Application " + (currentApp.appIndex + 1).ToString());
				}
				#endregion
				// Fill in the Crypto information
				tNode = apps[currentApp.appIndex].SelectSingleNode("CRYPTO");
				// imageCrypto is rebuilt from the CRYPTO children, one array entry per element
				// name.
				op.WriteLine("if [info exists imageCrypto] { unset imageCrypto }");
				if (tNode != null)
				{
					foreach (XmlNode cryptoNode in tNode.ChildNodes)
					{
						op.WriteLine("set imageCrypto(" + cryptoNode.Name + ") \"" + TclQuote(cryptoNode.InnerText) + "\"");
					}
				}
				// Support old/new tag lists
				// Check for old versions...
				tNode = apps[currentApp.appIndex].SelectSingleNode("COMMANDS");
				// An application with a non-empty COMMANDS element is exported as command and
				// response pairs; otherwise its DATA_ELEMENTS tag lists are used.
				if ( tNode != null && tNode.HasChildNodes)
				{
					cmdNodes = tNode.SelectNodes("CMD");
					if (cmdNodes.Count > 0)
					{
						for (i=0; i < cmdNodes.Count; i++)
						{
							cmdLine = string.Empty;
							apduNodes = cmdNodes[i].SelectNodes("R-APDU");
							// For Get Processing, the chosen context's PDOL data is appended to
							// the C-APDU text, since the export stored that data separately.
							if (cmdNodes[i].Attributes.GetNamedItem("NAME").InnerText == "Get Processing")
							{
								cmdLine = "lappend MCcmdList \"" + TclQuote(cmdNodes[i].Attributes.GetNamedItem("C-APDU").InnerText);
								for (j=0; j < apduNodes.Count; j++)
								{
									XmlNode contextNode = apduNodes[j].Attributes.GetNamedItem("TRANSACTION_CONTEXT_ID");
									if (contextNode != null && contextNode.InnerText == transacSB)
									{
										cmdLine += TclQuote(transaction);
										break;
									}
								}
								cmdLine += "\"";
							}
							else
							{
								cmdLine = "lappend MCcmdList \"" + TclQuote(cmdNodes[i].Attributes.GetNamedItem("C-APDU").InnerText) + "\"";
							}
							aidNodes = cmdNodes[i].SelectNodes("R-APDU");
							// The response used is the first R-APDU with no context attribute or
							// with the chosen context's ID. If none matches, the pair is left out
							// of MCcmdList.
							for (j=0; j < aidNodes.Count; j++)
							{
								XmlNode enablerNode = aidNodes[j].Attributes.GetNamedItem("TRANSACTION_CONTEXT_ID");
								if (enablerNode == null)
								{
									break;
								}
								if (enablerNode.InnerText == transacSB)
								{
									break;
								}
							}
							if (j < aidNodes.Count)
							{
								op.WriteLine(cmdLine + "\nlappend MCcmdList \"" + TclQuote(aidNodes[j].InnerText) + "\"");
							}
						}
					}
				}
				else	// Nope, new version...  Big bang!
				{
					tNode = apps[currentApp.appIndex].SelectSingleNode("DATA_ELEMENTS");
					if (tNode != null)
					{
						cmdNodes = tNode.SelectNodes("TAGS");
						if (cmdNodes.Count > 0)
						{
							for (i=0; i < cmdNodes.Count; i++)
							{
								opNode = cmdNodes[i].Attributes.GetNamedItem("TRANSACTION_CONTEXT_ID");
								// TAGS with no context attribute, or with the chosen context's ID,
								// go into MCtagList as TAG and VALUE pairs.
								if (opNode == null || opNode.InnerText == transacSB)
								{
									aidNodes = cmdNodes[i].SelectNodes("ELEM");
									for (j=0; j < aidNodes.Count; j++)
									{
										cmdLine = "";
										opNode = aidNodes[j].Attributes.GetNamedItem("TAG");
										if (opNode != null)
										{
											cmdLine = "lappend MCtagList \"" + TclQuote(opNode.InnerText) + "\"";
											opNode = aidNodes[j].Attributes.GetNamedItem("VALUE");
											if (opNode != null)
											{
												cmdLine += " \"" + TclQuote(opNode.InnerText) + "\"";
											}
											else
											{
												cmdLine += " \"\"";
											}
											op.WriteLine(cmdLine);
										}
									}
								}
							}
						}
					}
				}
				op.WriteLine("set temp \"\""); 
				op.Close();
				// The finished script goes to FormMain.tcl.CheckSum and UpdateChecksum;
				// appSequence advances only on this path.
				FormMain.tcl.CheckSum(FormMain.m_sTclPath + "\\MCImport.tcl", TclInterpreter.ScanningMode.Dynamic);
				FormMain.tcl.UpdateChecksum(FormMain.m_sTclPath + "\\MCImport.tcl");
				appSequence++;
				return result;
			}
			#endregion
			return 0;
		}
	}
}
