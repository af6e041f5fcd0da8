using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CPTester
{
	public class SummaryScreen
	{
		// Image flags
		public int SUMMARY_YELLOW_CHIP = 0x01;
		public int SUMMARY_RED_CHIP = 0x02;
		public int SUMMARY_STRIPE = 0x04;
		public int SUMMARY_PASS = 0x08;
		public int SUMMARY_SIM = 0x10;

		public enum TestDecisionState
		{
			NO_DECISION,
			PASS,
			FAIL
		}
		
		private string pathName;
		private WebBrowser browser;
		private PictureBox image;
		private RichTextBox header;
		public string Text;
		public string Livery;			// Index into image table
		public string RearLivery;
		public Color embossingTextColor;// default colour for embossing text.
		public Color rearTextColor;		// default colour for rear text.

		private int highlightStart;
		private int highlightEnd;

		public string[] smallEmbossing; // array of strings to print on card under main embossing.
		public string mainEmbossing; 	// string to print as main embossing.
		public string frontCVC;
		
		public string errorList;
		public string warningList;
		public string suppressedList;

		public string[] heading;

		public string rearPAN;
		public string CVC2;
		
		public string longErrorList;
		public string longWarningList;
		public string longSuppressedList;

		public string lastErrorList;
		public string lastWarningList;
		public string lastSuppressedList;

		public string errorTitle;
		public string suppressTitle;
		public string warningTitle;

		public string errorColours;
		public string suppressColours;
		public string warningColours;

		private string stageName;
		public int errorStringAddCounter;

		private string sttoprint;
		private int imageFlags;
		private bool reBuildRequired;

		private bool errorHeader;
		private bool warningHeader;
		private string seperator;

		private bool firstClear;

		private bool rearVisible;

		private string PreTestNote;
		
		public TestDecisionState Decision;
        public HTML_Search finder;

		public bool rearLiveryVisible;

		private Bitmap cardFront;
		private Bitmap cardRear;

		private bool rearShowing; // WHICH SIDE OF THE CARD IS SHOWING?

		// Image indexes
		private int[] imgGifs = new int[] 
		{
			0,  // 0x00 = Nothing
			1,  // 0x01 = Yellow chip 
			2,  // 0x02 = Red chip
			11, // 0x03 = Yellow chip + Red chip
			3,  // 0x04 = Stripe
			4,  // 0x05 = Yellow chip + Stripe
			5,	// 0x06 = Red chip + Stripe
			5,	// 0x07 = Yellow chip + Red chip + Stripe
			6,  // 0x08 = Pass 
			7,  // 0x09 = Yellow chip + Pass 
			7,  // 0x0A = Red chip + Pass
			7,  // 0x0B = Yellow chip + Red chip + Pass
			6,	// 0x0C = Stripe + Pass
			7,	// 0x0D = Yellow chip + Stripe + Pass
			7,	// 0x0E = Red chip + Stripe + Pass
			7,	// 0x0F = Yellow chip + Red chip + Stripe + Pass
			
			8,  // 0x10 = SIM
			8,  // 0x11 = SIM + Yellow chip
			9,  // 0x12 = SIM + Red chip
			9,  // 0x13 = SIM + Yellow chip + Red chip
			9,  // 0x14 = SIM + Stripe
			9,  // 0x15 = SIM + Yellow chip + Stripe
			9,	// 0x16 = SIM + Red chip + Stripe
			9,	// 0x17 = SIM + Yellow chip + Red chip + Stripe
			10, // 0x18 = SIM + Pass 
			10, // 0x19 = SIM + Yellow chip + Pass 
			10, // 0x1A = SIM + Red chip + Pass
			10, // 0x1B = SIM + Yellow chip + Red chip + Pass
			9,	// 0x1C = SIM + Stripe + Pass
			10, // 0x1D = SIM + Yellow chip + Stripe + Pass
			10, // 0x1E = SIM + Red chip + Stripe + Pass
			10	// 0x1F = SIM + Yellow chip + Red chip + Stripe + Pass
		};

		/// <summary>
		/// Same mapping as imgGifs but for the png image set; LoadCertificate uses the matching
		/// index of both tables to convert gif names to png names.
		/// </summary>
		private int[] imgPngs = new int[] 
		{
			1,  // 0x00 = Nothing
			1,  // 0x01 = Yellow chip 
			2,  // 0x02 = Red chip
			4,  // 0x03 = Yellow chip + Red chip
			2,  // 0x04 = Stripe
			2,  // 0x05 = Yellow chip + Stripe
			2,	// 0x06 = Red chip + Stripe
			2,	// 0x07 = Yellow chip + Red chip + Stripe
			3,  // 0x08 = Pass 
			3,  // 0x09 = Yellow chip + Pass 
			3,  // 0x0A = Red chip + Pass
			3,  // 0x0B = Yellow chip + Red chip + Pass
			3,	// 0x0C = Stripe + Pass
			3,	// 0x0D = Yellow chip + Stripe + Pass
			3,	// 0x0E = Red chip + Stripe + Pass
			3,	// 0x0F = Yellow chip + Red chip + Stripe + Pass
			
			1,  // 0x10 = SIM
			1,  // 0x11 = SIM + Yellow chip
			2,  // 0x12 = SIM + Red chip
			2,  // 0x13 = SIM + Yellow chip + Red chip
			2,  // 0x14 = SIM + Stripe
			2,  // 0x15 = SIM + Yellow chip + Stripe
			2,	// 0x16 = SIM + Red chip + Stripe
			2,	// 0x17 = SIM + Yellow chip + Red chip + Stripe
			3,  // 0x18 = SIM + Pass 
			3,  // 0x19 = SIM + Yellow chip + Pass 
			3,  // 0x1A = SIM + Red chip + Pass
			3,  // 0x1B = SIM + Yellow chip + Red chip + Pass
			2,	// 0x1C = SIM + Stripe + Pass
			3,  // 0x1D = SIM + Yellow chip + Stripe + Pass
			3,  // 0x1E = SIM + Red chip + Stripe + Pass
			3	// 0x1F = SIM + Yellow chip + Red chip + Stripe + Pass
		};

		// Summary screen parts.
		private string sumHeading1 = 
			"<html>\n\n<head>\n<meta http-equiv=Content-Type content=\"text/html; charset=windows-1252\">\n<meta name=Generator content=\"";
		private string sumHeading2 =
			"\">\n<title>Card Test Summary</title>\n</head>\n<body>\n<p> <font face=\"Arial, Helvetica, sans-serif\" size=\"5\">\n\n<b>";
		
		#region Public methods
			// Constructor
		public SummaryScreen(WebBrowser display, PictureBox cardImage, RichTextBox banner)
		{
			pathName = FormMain.m_sHtmlPath + "\\TESTCERT.html";
			Livery = "Default.png";
			RearLivery = "DefaultBack.jpg";
			embossingTextColor = Color.DarkGray;
			rearTextColor = Color.Black;
			browser = display;
			image = cardImage;
			header = banner;
			highlightStart = highlightEnd = -1;
			imageFlags = SUMMARY_YELLOW_CHIP;
			heading = new string[4];
			PreTestNote = string.Empty;
			this.EmptyList();
			sttoprint = "";
			smallEmbossing = new string[4];
			smallEmbossing[0] = FormMain.defaultEmbossing[1];
			smallEmbossing[1] = FormMain.defaultEmbossing[2];
			smallEmbossing[2] = FormMain.defaultEmbossing[3];
			smallEmbossing[3] = FormMain.defaultEmbossing[4];
			mainEmbossing = FormMain.defaultEmbossing[0];
			frontCVC = string.Empty;
			rearPAN = string.Empty;
			CVC2 = string.Empty;
			errorStringAddCounter = 0;
			stageName = string.Empty;
			Decision = TestDecisionState.NO_DECISION;
			reBuildRequired = true; 
			firstClear = true;
			rearVisible = false;
			LoadScreen(false);
            finder = new HTML_Search(pathName);
		}

		public void SetTxtToPrint(string st)
		{
			sttoprint = st;
		}

		public string GetTxtToPrint()
		{
			return sttoprint;
		}

		public string GetStageName()
		{
			return stageName;
		}

		public String GetPathName()
		{
			return pathName;
		}
		
		public void SetPathName(String name)
		{
			pathName = name;
		
		}
		
		public void SetHighlightStart(int start)
		{
			highlightStart= start;
		}
		
		public int GetHighlightStart()
		{
			return highlightStart;
		}

		public void SetHighlightEnd(int end)
		{
			highlightEnd = end;
		}
		
		public int GetHighlightEnd()
		{
			return highlightEnd;
		}
		
		public void SetImageFlags(int flags)
		{
			imageFlags = flags;
		}
		
		public int GetImageFlags()
		{
			return imageFlags;
		}
		
		public void ShowRearOfCard(bool show)
		{
			rearVisible = show;
		}

		public void SetLivery(string[] liv)
		{
			if (liv.Length > 1) 
			{
				string[] liveryTextBits = liv[1].Split(new char[] {' '});
				int red = 0, green = 0, blue = 0;
				if (liveryTextBits.Length > 0)
					int.TryParse(liveryTextBits[0], out red);
				if (liveryTextBits.Length > 1)
					int.TryParse(liveryTextBits[1], out green);
				if (liveryTextBits.Length > 2) 
					int.TryParse(liveryTextBits[2], out blue);
				SetLivery(liv[0], Color.FromArgb(red, green, blue));
			} 
			else 
				SetLivery(liv[0], Color.Gray);
		}
		
		public void SetLivery(string liv)
		{
			SetLivery(liv, embossingTextColor);
		}
			
		public void SetLivery(string liv,Color textColor)
		{
			// If liv string is blank use the defualt then.
			string livery;
			// A name that is not found is retried with a .png extension when it has no extension
			// or ends in .jpg; e.g. "visa" or "visa.jpg" becomes "visa.png".
			if (liv.Length > 0)
			{
				string dirPath = FormMain.m_sLiveriesPath + "\\" + liv;
				if (!File.Exists(dirPath)) {
					string ext = Path.GetExtension(dirPath);
					if (ext.Length == 0 || ext == ".jpg")
						dirPath = Path.ChangeExtension(dirPath, ".png");
				}
					
				if (File.Exists(dirPath))
					livery = Path.GetFileName(dirPath);
				else 
					livery = "noimage.jpg";
			} 
			else 
				livery = "Default.png";

			// Only if the card image has changed cause a re-build.
			if (livery != Livery)
			{
				Livery = livery;
				reBuildRequired = true;
			}
			if (embossingTextColor != textColor) 
			{
				embossingTextColor = textColor;
				reBuildRequired = true;
			}
		}

		public void SetRearLivery(string liv)
		{
			SetRearLivery(liv, rearTextColor);
		}
			
		public void SetRearLivery(string liv, Color textColor)
		{
			// If liv string is blank use the defualt then.
			string livery;
			if (liv.Length > 0)
			{
				if (File.Exists(FormMain.m_sLiveriesPath+"\\"+liv ))
					livery = liv;
				else 
					livery = "noimage.jpg";
			}
			else 
				livery = "DefaultBack.jpg";

			// Only if the card image has changed cause a re-build.
			if (livery != RearLivery)
			{
				RearLivery = livery;
				reBuildRequired = true;
			}

			if (rearTextColor != textColor) 
			{
				rearTextColor =  textColor;
				reBuildRequired = true;
			}
            rearLiveryVisible = true;
		}
		
		public int FindString(int begin, string substr, int findSwitches)
		{
			int state = finder.FindString(begin, substr, findSwitches);
            // Cause the screen to refresh.
            browser.Refresh();
            // A non-zero result means a match was marked, so the page is reloaded at the
            // "highlight" anchor.
            if (state != 0)
            {
                browser.Navigate(pathName + "#highlight");
            }
			return state;
		}
		
		// Save the summary html to the temporary summary html directory.
		public string LoadScreen(bool showNote)
		{
			// A note request always forces a rebuild because the note is only written while
			// building.
			if (reBuildRequired || showNote)
				BuildScreen(showNote);

			StreamWriter hp = new StreamWriter(pathName);
			hp.Write(Text);
			hp.Close();

			browser.Navigate(pathName);
            ((TabControl)browser.Parent.Parent).SelectedIndex = 0;			
			browser.Update();

			return pathName;
		}
		
		public Bitmap CardFront()
		{
			return cardFront;
		}

		public Bitmap CardRear()
		{
			return rearVisible ? cardRear : null;
		}

		public void FlipCardImage()
		{
			if (rearVisible)
			{
				rearShowing = !rearShowing;
				image.Image = rearShowing ? cardRear : cardFront;
				image.Invalidate();
			}
		}

		public void BuildScreen(bool showNote)
		{
			// Find out if we should show the warnings in the results.
			bool showWarnings = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "HideWarnings", 0) == 0;

			// The livery file is reloaded on every build so earlier embossing is not drawn on top
			// of itself.
			cardFront = new Bitmap((FormMain.m_sLiveriesPath +"\\"+ Livery).Replace('\\', Path.DirectorySeparatorChar));
			cardFront.SetResolution(71, 71);

			Graphics g = Graphics.FromImage(cardFront);
			Font f = new Font("Arial", 24, FontStyle.Bold);
			SolidBrush s = new SolidBrush(embossingTextColor);
			PointF p = new PointF(50, 178);
			
			g.DrawString(mainEmbossing, f, s, p);
			p.Y += 24;
			f = new Font("Arial", 16, FontStyle.Bold);
			// Draws the four small lines 18 pixels apart below the main line; any null entry would
			// make DrawString fail.
			for (int i = 0; i < 4; i++)
			{
				g.DrawString(smallEmbossing[i], f, s, p);
				p.Y += 18;
			}
			
			if (frontCVC.Length > 0) 
			{
				p.Y = 145;
				p.X = 350;
				g.DrawString(frontCVC, f, s, p);
			}
			
			g.DrawImage(Image.FromFile((FormMain.m_sHtmlPath + "\\Chip.png").Replace('\\', Path.DirectorySeparatorChar), true), new Rectangle(68, 96, 60, 57));
			// Pass takes precedence over the red chip, so only one stamp is drawn.
			if ((imageFlags & SUMMARY_PASS) != 0)
			{
				g.DrawImage(Image.FromFile((FormMain.m_sHtmlPath + "\\pass_stamp.png").Replace('\\', Path.DirectorySeparatorChar), true), new Rectangle(0, 0, 156, 113));
			}
			else if ((imageFlags & SUMMARY_RED_CHIP) != 0)
			{
				g.DrawImage(Image.FromFile((FormMain.m_sHtmlPath + "\\fail_stamp.png").Replace('\\', Path.DirectorySeparatorChar), true), new Rectangle(0, 0, (int) (45.0  * 3), (int) (35.0  * 3)));
			}

			image.Image = cardFront;
			image.Invalidate();
			
			rearShowing = false;
			// The rear is built only when there is rear text; otherwise CardRear returns null and
			// FlipCardImage does nothing.
			if (rearPAN.Length > 0 || CVC2.Length > 0)
			{
				cardRear = new Bitmap((FormMain.m_sLiveriesPath +"\\"+ RearLivery).Replace('\\', Path.DirectorySeparatorChar));
				g = Graphics.FromImage(cardRear);
				s = new SolidBrush(rearTextColor);
				p = new PointF(50, 178);
				g.DrawString(rearPAN, f, s, p);
				p.Y = 145;
				p.X = 350;
				g.DrawString(CVC2, f, s, p);
				rearVisible = true;
			}
			else
				rearVisible = false;
			
			header.Lines = heading;
			header.SelectAll();
			header.SelectionAlignment = HorizontalAlignment.Center;
			header.Invalidate();
			
			// Here goes the real work; building the html summary string.
			StreamReader proForma = File.OpenText(FormMain.m_sHtmlPath + "\\" + "stmp2.pat");
			
			// The summary screen is built up from standard parts and various lists of
			// errors warnings and other info that are part of the testing process.
			
			StringBuilder sbuild = new StringBuilder();
			StringWriter hp = new StringWriter(sbuild);

			string text = proForma.ReadLine();
			
			while (text != null)
			{
				hp.WriteLine(text);
				
				// Template marker lines are copied through and the generated cell follows directly
				// after them, which is the layout LoadCertificate reads back.
				if (text.StartsWith("<!--Errors-->"))
				{
					if (longErrorList.Length > 0)
					{
						// Errors have priority and are always visible.
						string[] colours = errorColours.Split();
						hp.WriteLine("<td width=\"100%\" bgcolor=\"#" + colours[0] + "\" align=\"left\"><font size=\"2\" color=\"#"+ colours[1] + "\" face=\"Arial\">");
						hp.WriteLine(longErrorList);
						hp.WriteLine("</font></td>");
					}
					else if (showNote && PreTestNote.Length > 0)
					{
						hp.WriteLine("<td width=\"100%\" align=\"left\">");
						hp.WriteLine(PreTestNote);
						hp.WriteLine("</font></td>");
					}
				}

				// When warnings are hidden by configuration, suppressed errors are hidden too, but
				// errors never are.
				if (showWarnings)
				{
					if(text.StartsWith("<!--Suppression-->"))
					{
						if (longSuppressedList.Length > 0)
						{
							string[] colours = suppressColours.Split();
							hp.WriteLine("<td width=\"100%\" bgcolor=\"#" + colours[0] + "\" align=\"left\"><font size=\"2\" color=\"#" + colours[1] + "\" face=\"Arial\">");
							hp.WriteLine(longSuppressedList);
							hp.WriteLine("</font></td>");
						}
					}
					
					if(text.StartsWith("<!--Warnings-->"))
					{
						if (longWarningList.Length > 0)
						{
							string[] colours = warningColours.Split();
							hp.WriteLine("<td width=\"100%\" bgcolor=\"#" + colours[0] + "\" align=\"left\"><font size=\"2\" color=\"#" + colours[1] + "\" face=\"Arial\">");
							hp.WriteLine(longWarningList);
							hp.WriteLine("</font></td>");
						}
					}
				}
				
				text = proForma.ReadLine();
			}
			hp.Close();
			proForma.Close();
			Text = sbuild.ToString();

			reBuildRequired = false;
		}
		
		public void Embossing(int imgType, string main, string line1, string line2, string line3, string line4)
		{
			Embossing(imgType, main, line1, line2, line3, line4, false);
		}

		public void Embossing(int imgType, string main, string line1, string line2, string line3, string line4, bool forceReDisplay)
		{
			imageFlags = imgType;
			mainEmbossing = main;
			smallEmbossing[0] = line1;
			smallEmbossing[1] = line2;
			smallEmbossing[2] = line3;
			smallEmbossing[3] = line4;
			reBuildRequired = true;

			if (forceReDisplay)
			{
				LoadScreen(false);
				Application.DoEvents();
			}
		}
		
		public void SetHeading(string hdg)
		{
			heading[0] = hdg;
			reBuildRequired = true;
		}

		public void SetHeading(int line, string hdg)
		{
			// Line numbers of 4 or more are ignored, but a rebuild is still requested; a negative
			// number would throw.
			if(line<4)
				heading[line] = hdg;
			reBuildRequired = true;
		}
		
		public void SetPreTestNote(string info)
		{
			PreTestNote = info;
		}

		public void AddErrorString(string str)
		{
			// The first entry of a stage starts the list with a bold title and the stage name.
			if (errorList.Length == 0)
			{
				errorList = "<b>" + errorTitle + " - " + stageName + "</b><br>\n";
			}
			// A header set by AddListHeader is written once, before the next error, and then
			// cleared.
			if (errorHeader)
			{
				errorList += "<b>" + seperator + "</b><br>\n";
				errorHeader = false;
			}
			if (FormMain.banHyperlinks)
			{
				errorList += FormMain.RemoveHyperlinks(str);
			}
			else
			{
				errorList += str;
			}
			errorList += "<br>\n";
			errorStringAddCounter++;
		}

		public void AddSuppressedErrorString(string str)
		{
			if (suppressedList.Length == 0)
			{
				suppressedList = "<b>" + suppressTitle + " - " + stageName + "</b><br>\n";
			}
			if (FormMain.banHyperlinks)
			{
				suppressedList += FormMain.RemoveHyperlinks(str);
			}
			else
			{
				suppressedList += str;
			}
			suppressedList += "<br>\n";
		}
		
		public void AddWarningString(string str)
		{
			if (warningList.Length == 0)
			{
				warningList = "<b>" + warningTitle + " - " + stageName + "</b><br>\n";
			}
			if (warningHeader)
			{
				warningList += "<b>" + seperator + "</b><br>\n";
				warningHeader = false;
			}
			if (FormMain.banHyperlinks)
			{
				warningList += FormMain.RemoveHyperlinks(str);
			}
			else
			{
				warningList += str;
			}
			warningList += "<br>\n";
		}
		
		public void AddListHeader(string hdr)
		{
			seperator = hdr;
			warningHeader = errorHeader = true;
		}

		/// <summary>
		/// Moves the current stage's lists into the running totals and into the last-stage copies.
		/// On the very first call only errors are accumulated; warnings and suppressed errors from
		/// that first stage are kept in the last-stage copies but not in the totals.
		/// </summary>
		public void ClearList()
		{
			longErrorList += errorList;
			if (firstClear)
			{
				firstClear = false;
			}
			else
			{
				longWarningList += warningList;
				longSuppressedList += suppressedList;
			}

			lastErrorList = errorList;
			lastWarningList = warningList;
			lastSuppressedList = suppressedList;
			
			errorList = string.Empty;
			warningList = string.Empty;
			seperator = string.Empty;
			suppressedList = string.Empty;
			warningHeader = errorHeader = false;
		}

		public void SetStageName(string name)
		{
			stageName = name;
		}
		
		public void EmptyList()
		{
			errorList = string.Empty;
			warningList = string.Empty;
			seperator = string.Empty;
			suppressedList = string.Empty;
			warningHeader = errorHeader = false;
			longErrorList = string.Empty;
			longWarningList = string.Empty;
			longSuppressedList = string.Empty;
			lastErrorList = string.Empty;
			lastWarningList = string.Empty;
			lastSuppressedList = string.Empty;
			errorTitle = FormMain.lang.GetMessage(395);
			suppressTitle = FormMain.lang.GetMessage(396);
			warningTitle = FormMain.lang.GetMessage(397);
			errorColours = "FFFAFA FF0000";
			suppressColours = "F0FFF0 66CD00";
			warningColours = "F0F8FF 3300FF";
			Decision = TestDecisionState.NO_DECISION;
			for (int i = 0; i < heading.Length; i++)
				heading[i] = string.Empty;
		}
		
		public void SetOverallPassFail(TestDecisionState decision, bool lastTestOnly)
		{
			// A pass turns a red chip into a yellow one and clears red chip and stripe, leaving
			// the pass flag set; e.g. 0x06 becomes 0x09.
			if (decision == TestDecisionState.PASS)
			{
				if ((imageFlags & SUMMARY_RED_CHIP) != 0)
					imageFlags |= SUMMARY_YELLOW_CHIP;
				imageFlags &= ~(SUMMARY_RED_CHIP | SUMMARY_STRIPE);
				imageFlags |= SUMMARY_PASS;
			}
			// A fail turns a yellow chip into a red one, or adds the stripe when there was no
			// yellow chip, and clears pass and yellow; e.g. 0x09 becomes 0x02.
			if (decision == TestDecisionState.FAIL)
			{
				if ((imageFlags & SUMMARY_YELLOW_CHIP) != 0)
					imageFlags |= SUMMARY_RED_CHIP;
				else 
					imageFlags |= SUMMARY_STRIPE;
				imageFlags &= ~(SUMMARY_PASS | SUMMARY_YELLOW_CHIP);
			}
			
			Decision = decision;

			if (lastTestOnly)
			{
				// With lastTestOnly the totals are replaced by the most recent stage's lists, so
				// the summary shows only that stage.
				longErrorList = lastErrorList;
				longSuppressedList = lastSuppressedList;
				longWarningList = lastWarningList;
			}
			reBuildRequired = true;
		}
		
		#endregion

		#region Save and Load
		public void SaveCertificate(Dictionary<IntPtr, int> handles, StreamWriter op)
		{
			int i;
			string htmlCopy = Text;
			string ptetStr;
			foreach (KeyValuePair<IntPtr, int> ptinfo in handles)
			{
				ptetStr = ptinfo.Key.ToString();
				if(htmlCopy.Contains(ptetStr))
				{
					// Handle values are written into the saved HTML as "BR" plus a three-digit
					// index, e.g. index 7 becomes "BR007", so the certificate does not hold
					// process-specific handle numbers; LoadCertificate maps them back.
					htmlCopy = htmlCopy.Replace(ptetStr, "BR" + ptinfo.Value.ToString("D03"));
				}
			}
			op.WriteLine("<certificate><![CDATA[ ");
			for (i = 0; i < 4 ; i++)
			{
				if (heading[i].Length > 0)
				{
					op.WriteLine("!--Heading" + i + "--\r\n" + heading[i]);
				}
			}

			// The ".txt" suffix marks this as a raw flag value rather than a gif or png image
			// number.
			op.WriteLine("!--ImageLeft--\r\nlchip" + imageFlags + ".txt");
			op.WriteLine("!--Livery--\r\n"+ Livery);
			if (frontCVC.Length > 0) op.WriteLine("!--Line0--\r\n"+ frontCVC);
			if (mainEmbossing.Length > 0) op.WriteLine("!--Line1--\r\n"+ mainEmbossing); 

			// Small lines are numbered Line2 to Line5 by position, so an empty line keeps the
			// numbering of the ones after it.
			int linenum = 2;
			for (i = 0; i < 4; i++)
			{
				if (smallEmbossing[i].Length > 0)
					op.WriteLine("!--Line" + linenum + "--\r\n" + smallEmbossing[i]);
				linenum++;
			}
			op.WriteLine(FormMain.engineeringLog.EliminateControlChars(htmlCopy));
			op.WriteLine("]]></certificate>");
		}
		
		public void LoadCertificate(Dictionary<int, IntPtr> handles, string html)
		{
			int line, image, pos;
			string htmlText = FormMain.engineeringLog.RestoreControlChars(html);
			string fn;
			int start;
			string subst, newSubst;
			
			foreach (KeyValuePair<int, IntPtr> ptinfo in handles)
			{
				string searchStr = "BR" + ptinfo.Key.ToString("D03");
				if (htmlText.Contains(searchStr))
				{
					IntPtr num = ptinfo.Value;
					// Puts the current session's handle back in place of each "BR" index token
					// written by SaveCertificate.
					htmlText = htmlText.Replace(searchStr, num.ToString());
				}
			}
			highlightStart = highlightEnd = -1;
			reBuildRequired = false;
			frontCVC = "";
			rearPAN = "";
			CVC2 = "";
			mainEmbossing = "";
			for (line = 0; line < 4; line++)
			{
				heading[line] = "";
				smallEmbossing[line] = "";
			}
			
			// Splits on both CRLF and LF because the heading tokens are written with "\r\n" and
			// the page body with "\n".
			string[] tokens = htmlText.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
			int ln = 0;
			image = 0;
			
			while (ln < tokens.Length)
			{
				fn = tokens[ln];
				if (fn.Contains("!--Banner--"))
				{
					// Marker lines are followed directly by their value line, so ++ln reads the
					// value; the loop does not advance ln again here, and the value line is then
					// examined as a possible marker on the next pass.
					fn = tokens[++ln];
					heading[0] = FormMain.DeTokenHTML(fn);
				}
				else if (fn.Contains("!--Heading0--"))
				{
					heading[0] = tokens[++ln];
				}
				else if (fn.Contains("!--Heading1--"))
				{
					heading[1] = tokens[++ln];
				}
				else if (fn.Contains("!--Heading2--"))
				{
					heading[2] = tokens[++ln];
				}
				else if (fn.Contains("!--Heading3--"))
				{
					heading[3] = tokens[++ln];
				}
				else
				{
					if (fn.Contains("!--ImageLeft--"))
					{
						fn = tokens[++ln];
						int pfn = fn.IndexOf("lchip");
						if(pfn >= 0)
						{
							pfn += 5;
							// The extension is found from the start of the whole line, so a dot
							// before "lchip" pushes pext back and the one-digit fallback below is
							// used.
							int pext = tokens[ln].IndexOf(".");
							if(pext <= pfn)
								pext = pfn + 1;
							int imgleft = -1;
							int.TryParse(fn.Substring(pfn, pext - pfn), out imgleft);
							image = 0;
							if (fn.Contains("gif"))
							{
								// A gif certificate maps its old image number back to flags by
								// searching imgGifs; the matching index is used to pick the png
								// image number that replaces the gif name in the line.
								while (image < imgGifs.Length && imgleft != imgGifs[image])
									image++;
								// When no table entry matches, flags fall back to 0 rather than
								// leaving the previous card's flags in place.
								imageFlags = (image >= imgGifs.Length ? 0 : image);
								// The old name is "lchip" plus one or two digits plus ".gif", so
								// the length is 10 for one digit and 11 for two, e.g. "lchip7.gif"
								// or "lchip10.gif".
								subst = fn.Substring(pfn-5, 10 + (imgleft > 9 ? 1 : 0));
								newSubst = "lchip" + imgPngs[image] + ".png";
								tokens[ln] = tokens[ln].Replace(subst, newSubst);
								fn = tokens[ln];
							}
							else if (fn.Contains("png"))
							{
								while (image < imgPngs.Length && imgleft != imgPngs[image])
									image++;
								// For png names the flags become the first index whose png number
								// matches, so several flag sets saved with the same png number
								// reload as the lowest such index; e.g. png 2 reloads as 0x02.
								imageFlags = (image >= imgPngs.Length ? 0 : image);
							}
							else
							{
								// Any other name holds the raw flag value as written by
								// SaveCertificate ("lchip" + imageFlags + ".txt").
								imageFlags = (imgleft >= 0 ? imgleft : 0);
							}
						}
					}

					if(fn.Contains("rchip"))
					{
						// Lines that mention "rchip" are blanked in the token array.
						tokens[ln] = ""; // Strip out the Right Image;
					}
					else if (fn.Contains("!--Livery--"))
					{
						fn = tokens[++ln];
						pos = fn.IndexOf("liveries/");
						if(pos > 0)
						{
							// Takes the file name between "liveries/" and the next quote; a
							// missing file is replaced with Default.png in the token line and in
							// Livery.
							string liveryFile = fn.Substring(pos+9);
							start = liveryFile.IndexOf('"');
							liveryFile = liveryFile.Substring(0, start);
						    if (!File.Exists(FormMain.m_sLiveriesPath + "\\" + liveryFile))
						    {
						        tokens[ln] = tokens[ln].Replace(liveryFile, "Default.png");
						        liveryFile = "Default.png";
						    }
						    Livery = liveryFile;
						}
						else
							SetLivery(fn.Trim());
					}
					else if (fn.Contains("!--Line0--"))
					{
						frontCVC = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Line1--"))
					{
						mainEmbossing = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Line2--"))
					{
						smallEmbossing[0] = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Line3--"))
					{
						smallEmbossing[1] = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Line4--"))
					{
						smallEmbossing[2] = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Line5--"))
					{
						smallEmbossing[3] = FormMain.DeTokenHTML(tokens[++ln]);
					}
					else if (fn.Contains("!--Errors--"))
					{
						// Skips the marker line written back by BuildScreen, then reads the
						// opening cell line; the list is every following line up to the one
						// starting "</font>". The loop has no end-of-array check, so the closing
						// line is required.
						ln++;
						if (tokens[ln++].StartsWith("<td"))
						{
							longErrorList = tokens[ln++];
						    while(!tokens[ln].StartsWith("</font>")) 
						    	longErrorList += tokens[ln++];
						}
						else 
							longErrorList = "";
					}
					else if (fn.Contains("!--Suppression--"))
					{
						ln++;
						if (tokens[ln++].StartsWith("<td"))
						{
							longSuppressedList = tokens[ln++];
						    while(!tokens[ln].StartsWith("</font>")) 
						    	longSuppressedList += tokens[ln++];
						}
						else 
							longSuppressedList = "";
					}
					else if (fn.Contains("!--Warnings--"))
					{
						ln++;
						if (tokens[ln++].StartsWith("<td"))
						{
							longWarningList = tokens[ln++];
						    while (!tokens[ln].StartsWith("</font>")) 
						    	longWarningList += tokens[ln++];
						}
						else 
							longWarningList = "";
					}
					else
						ln++;
				}
			}

			// Set so the next LoadScreen redraws the card and page from the restored fields.
			reBuildRequired = true;
		}
		
	
		#endregion		
		
		/// <summary>
		/// Create a summary to go to the file system outside the normal embossing error warning mechanism.
		/// </summary>
		/// <param name="dest">File to put the summary in.</param>
		public void HtmlSummaryExport(string dest)
		{
			int i;
			StreamWriter fs;
			if (FormMain.writeGB2312)
			{
				// gb2312 output is written without a byte order mark; the UTF-8 output is written
				// with one.
				fs = new StreamWriter(dest, false, Encoding.GetEncoding("gb2312"));
			}
			else
			{
				fs = new StreamWriter(dest, false, new UTF8Encoding(true));
			}
			
			fs.Write(sumHeading1);
			fs.Write(FormMain.productName);
			fs.Write(sumHeading2);
			fs.Write(mainEmbossing);
			fs.Write("</b><br></font>\n<font face=\"Arial, Helvetica, sans-serif\" size=\"4\">\n<b>");
			for (i = 0; i < 4; i++)
				fs.WriteLine(smallEmbossing[i]+"<br>");
			fs.WriteLine("</b></font></p>");
			
			// The pass or fail banner appears only when a decision flag is set; pass wins over
			// fail.
			if ((imageFlags & (SUMMARY_PASS |SUMMARY_RED_CHIP |SUMMARY_STRIPE)) != 0) 
			{
				fs.Write("<p align=\"center\"><font face=\"Arial, Helvetica, sans-serif\" size=\"6\"");
				if ((imageFlags & SUMMARY_PASS) != 0)
					fs.Write("color=\"#00C800\"><b>" + FormMain.lang.GetMessage(25));
				else 
					fs.Write("color=\"#C80000\"><b>" + FormMain.lang.GetMessage(26));
				fs.Write("</b></font></p>");
			}
			
			fs.WriteLine("<p><font face=\"Arial, Helvetica, sans-serif\" size=\"3\">");
			if (longErrorList.Length > 0) 
				fs.Write(FormMain.RemoveHyperlinks(longErrorList));
			if (longSuppressedList.Length > 0) 
				fs.Write(FormMain.RemoveHyperlinks(longSuppressedList));
			if (longWarningList.Length > 0)
				fs.Write(FormMain.RemoveHyperlinks(longWarningList));
			fs.WriteLine("\n</font></p>\n</body></html>");
			fs.Close();
		}

	} // End of Class

}
