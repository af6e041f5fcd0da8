/*
 * Fills an HTML template with batch results and shows it in a WebBrowser or writes it to an export
 * file. BuildScreen reads batchtemp.htm line by line, replacing a $$TOKEN$ placeholder with the
 * matching batch value, until the $$REPEAT$ line. The lines after that, up to the ENDREPEAT line,
 * form a row template emitted once per recorded test, and the rest of the template is appended
 * unchanged. SetBatchData must come before LoadScreen or ExportFile, since BuildScreen reads the
 * batch field.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// 
    /// Handles the text replacement process for the HTML files
	/// </summary>
	public class BatchSummaryScreen
	{
		private WebBrowser browser = null;
		private string Text;
		private BatchData batch;
		/// <summary>
		/// A name's index in this array selects the switch case in BuildScreen, so entries must
		/// keep their order.
		/// </summary>
		private string [] tokenList = 
			new string [] {
					"PRODUCT",
					"BATCHNAME",
					"STARTDATE",
					"ENDDATE",
					"TOOL",
					"SERIAL",
					"SWVER",
					"PROFILE",
					"TESTS",
					"UNIQUE",
					"FAILED",
					"LABEL1",
					"INFO1",
					"LABEL2",
					"INFO2",
					"LABEL3",
					"INFO3",
					"REPEAT"
				};
		private string pathName;

		public BatchSummaryScreen(WebBrowser display)
		{
			browser = display;

			pathName = FormMain.m_sHtmlPath + "\\batchData.htm";

			this.ClearScreen();
		}

		public void ClearScreen()
		{
			this.browser.Navigate(FormMain.m_sHtmlPath + "\\blankbatch.htm");
		}

		public void SetBatchData(BatchData currentBatch)
		{
			this.batch = currentBatch;
			this.LoadScreen();
		}

        public bool HasBatchData()
        {
            return (this.batch != null);
        }

		public string LoadScreen()
		{
			this.BuildScreen();

			// The page is written to a fixed file in the HTML folder and the browser is pointed at
			// it.
			StreamWriter s = new StreamWriter(pathName);
			s.Write(this.Text);
			s.Close();
			this.browser.Navigate(this.pathName);

			return pathName;
		}

		public void ExportFile(string path)
		{
			this.BuildScreen();

			StreamWriter s = new StreamWriter(path);
			s.Write(this.Text);
			s.Close();
			// logo.jpg is copied next to the exported file when it exists in the HTML folder.
			string logopath = Path.GetDirectoryName(pathName) + "\\logo.jpg";
			if (File.Exists(logopath))
			{
				string dest = Path.GetDirectoryName(path) + "\\logo.jpg";
				File.Copy(logopath, dest, true);
			}
		}

		private void BuildScreen()
		{
			int i, j;
            string token;
            string vString = string.Empty;

            TextReader tf = File.OpenText(FormMain.m_sHtmlPath + "\\batchtemp.htm");
			Text = string.Empty;
			string s = tf.ReadLine();

			while(s != null) {
				// Only the first placeholder on a line is looked up; it runs from $$ to the next
				// single $, so $$TESTS$ yields TESTS.
				if (s.Contains("$$")) {
					i = s.IndexOf("$$");
					j = s.IndexOf('$',i+2);
					token = s.Substring(i+2,j-i-2);
					for(i = 0; i < this.tokenList.Length; i++)
						if (token == (string) this.tokenList[i])
							break;
					// An unknown token leaves i equal to the array length and falls to default,
					// which prints the token name itself.
					switch(i)
					{
						case 0:
							vString = FormMain.productName; 
							break;
						case 1: // batch name
							vString = WebUtility.HtmlEncode(batch.name); 
							break;
						case 2: // start
							vString = WebUtility.HtmlEncode(batch.beginTime); 
							break;
						case 3: // last card
							// The end date is the last write time of the batch file, which
							// RegisterCardResult refreshes after each card.
							FileInfo x = new FileInfo(batch.lastPath);
							vString = x.LastWriteTime.ToString("g"); 
							break;
						case 4: // device
							vString = FormMain.productName; 
							break;
						case 5: // serial number
							vString = FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0"); 
							break;
						case 6: // software version
							vString = FormMain.swVersion; 
							break;
						case 7: // profile filename
							vString = WebUtility.HtmlEncode(batch.profile.name); 
							break;
						case 8: // number of tests
							vString = batch.GetTotalTests().ToString(); 
							break;
						case 9: // number of cards
							vString = batch.tested.ToString(); 
							break;
						case 10: // number of failures
							vString = batch.failed.ToString(); 
							break;
						case 11: // Header for info 1
							// Each label comes from the Database settings only when its info field
							// is non-empty, so unused rows stay blank.
							if (batch.info[0].Length > 0)
								vString = FormMain.mGenSetAccess.GetConfigString("Database", "Info1", ""); 
							else
								vString = string.Empty;
							break;
						case 12: // Info1
							vString = WebUtility.HtmlEncode(batch.info[0]); 
							break;
						case 13: // Header for info 2
							if (batch.info[1].Length > 0)
								vString = FormMain.mGenSetAccess.GetConfigString("Database", "Info2", ""); 
							else
								vString = string.Empty;
							break;
						case 14: // Info2
							vString = WebUtility.HtmlEncode(batch.info[1]); 
							break;
						case 15: // Header for info 3
							if (batch.info[2].Length > 0)
								vString = FormMain.mGenSetAccess.GetConfigString("Database", "Info3", ""); 
							else
								vString = string.Empty;
							break;
						case 16: // Info3
							vString = WebUtility.HtmlEncode(batch.info[2]); 
							break;
						case 17: // repeat section
							// Nulling s ends the header loop without emitting the REPEAT line.
							s = null;	// zero this to stop output copy
							break;
						default:
							vString = token;
							break;
					}
					if (s != null)
						Text += s.Replace("$$"+token+"$", vString) + "\n";
				}
				else
					if (s != null)
						Text += s + "\n";
				
				if (s != null)
					s = tf.ReadLine();
			}

			if (s == null)
				s = tf.ReadLine(); // now found repeater command, etc

			string basestring = string.Empty;

			// Each row-template line is kept with a leading newline; the ENDREPEAT line itself is
			// dropped.
			while(!s.Contains("ENDREPEAT"))
			{
				basestring += "\n" + s;
				s = tf.ReadLine();
				if (s == null)
					break;
			}

			i = 1;	// count sequence
			foreach(BatchCard bc in this.batch.results) 
			{
				j = 0;	// count tests on card
				foreach(BatchCard.Test ct in bc.testList)
				{
					string work;
					// The sequence number, counting cards from 1, appears only on a card's first
					// test, so retests show a blank SEQ cell.
					if (j == 0) work = basestring.Replace("$$SEQ$", i.ToString());
					else work = basestring.Replace("$$SEQ$", "");
					j++;
					// When a copy was saved, the card id becomes a link with the card: scheme and
					// the saved file name.
					if (ct.saveFile != null)
						work = work.Replace("$$CARDID$", "<a href=\"card:" + WebUtility.HtmlEncode(ct.saveFile) + "\">" +
							WebUtility.HtmlEncode(bc.id) + "</a>");
					else
						work = work.Replace("$$CARDID$", WebUtility.HtmlEncode(bc.id));
                    work = work.Replace("$$WHEN$", WebUtility.HtmlEncode(ct.when));
					if(ct.failed)
						work = work.Replace("$$RESULT$", 
							"<font color=\"#800000\" size=\"3\" face=\"Arial\">Fail</font>");
					else
						work = work.Replace("$$RESULT$", 
							"<font color=\"#008000\" size=\"3\" face=\"Arial\">Pass</font>");
					Text += work.Replace("$$USER$", WebUtility.HtmlEncode(ct.user));
				}
				i++;
			}

			// Everything after the ENDREPEAT line is copied verbatim.
			Text += tf.ReadToEnd();
			tf.Close();
			return;
		}
	}
} 
