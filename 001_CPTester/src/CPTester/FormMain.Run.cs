using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The card loop, running a scenario on the card in currentReader, and what the reader and
	/// the Tcl commands ask of the main form while it runs.
	/// </summary>
	public partial class FormMain
	{
		SystemState systemState = SystemState.SS_READY;

		/// <summary>
		/// The card loop, on the poll timer: ready, a card in the current reader starts the run
		/// (with GENERAL/UseGoButton the Go button shows, and starts it); the results stay until
		/// the card is taken out, which makes the window ready for the next card.
		/// </summary>
		private void timerPoll_Tick(object sender, EventArgs e)
		{
			if (currentReader == null || suspendReaderPolling || systemState == SystemState.SS_TESTING)
			{
				return;
			}
			bool cardIn = (currentReader.PollForCard() & CCardReader.ReaderStatus.RS_CardPresent) != 0;
			if (systemState == SystemState.SS_READY && cardIn)
			{
				SetCurrentState(SystemState.SS_CARD_IN);
				buttonGo.Visible = mGenSetAccess.GetConfigInt("GENERAL", "UseGoButton", 0) != 0;
				if (!buttonGo.Visible)
				{
					TestCard();
				}
			}
			else if (systemState != SystemState.SS_READY && !cardIn)
			{
				buttonGo.Visible = false;
				SetCurrentState(SystemState.SS_READY);
			}
		}

		private void buttonGo_Click(object sender, EventArgs e)
		{
			if (systemState == SystemState.SS_CARD_IN)
			{
				TestCard();
			}
		}

		/// <summary>
		/// Runs the current scenario on the card and shows the report beside the certificate. The
		/// usage log and an open batch record the result under the card's PAN, the batch only if
		/// it takes the card.
		/// </summary>
		void TestCard()
		{
			buttonGo.Visible = false;
			ProfileDefinition profile = new ProfileDefinition(currentProfile);
			// An AutoSelect scenario picks, from the card, the scenario that is run on it.
			if (profile.mode == ProfileDefinition.SequenceMode.AutoSelect)
			{
				string chosen = AutoSelectScenario(profile);
				if (chosen.Length == 0)
				{
					return;
				}
				profile = new ProfileDefinition(chosen);
			}
			RunScenario(profile);
			AfterTestSave();
			webBrowserReport.Navigate(m_sHtmlPath + "\\testreport.htm");
			bool failed = summary.Decision != SummaryScreen.TestDecisionState.PASS;
			string pan = TclInterpreter.GetReportDataItem("PAN");
			eventLog.LogEvent(failed ? CEventLog.EventCode.ev_fail : CEventLog.EventCode.ev_pass, pan);
			if (currentBatch != null && currentBatch.active && BatchAllowsCard(pan))
			{
				RegisterBatchResult(pan, failed);
			}
		}

		// The current scenario's name heads the certificate until a card is tested
		void ShowScenario()
		{
			summary.SetHeading(ProfileDefinition.GetProfileNameFromPath(currentProfile));
			summary.LoadScreen(false);
		}

		/// <summary>
		/// The reader setup, where the grade allows it, with the loop held while it is open; the
		/// reader set it leaves is shown.
		/// </summary>
		private void readerSetupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_EDIT_READER_SETTINGS))
			{
				suspendReaderPolling = true;
				new FormReaderSetupDefault().ShowDialog();
				suspendReaderPolling = false;
				if (currentReader != null)
				{
					currentReader.SetImageList();
				}
			}
		}

		/// <summary>
		/// Runs the stages of the scenario (currentProfile is its path) on the card: clears the
		/// last card's results, opens the engineering log, runs each stage's settings and then its
		/// script, stops as the scenario's mode says (stop on fail: after a stage that reported a
		/// failure; stop on pass: after one that did not; any other: after the last), then writes
		/// the log, the certificate (pass or fail in summary.Decision) and the test report
		/// (html\testreport.htm, and the RTF, PDF and XML forms the scripts asked for).
		/// </summary>
		public void RunScenario(ProfileDefinition profile)
		{
			SetCurrentState(SystemState.SS_TESTING);
			tcl.ClearTree();
			TclInterpreter.ClearReport();
			TclInterpreter.ClearHistory();
			summary.EmptyList();
			summary.errorStringAddCounter = 0;
			summary.frontCVC = summary.rearPAN = summary.CVC2 = string.Empty;
			summary.Embossing(summary.SUMMARY_YELLOW_CHIP, defaultEmbossing[0], defaultEmbossing[1], defaultEmbossing[2], defaultEmbossing[3], defaultEmbossing[4]);
			if (!keepLivery)
			{
				summary.SetLivery(profile.livery, profile.embossingColour);
			}
			summary.SetHeading(profile.name);
			engineeringLog.Open();

			bool passed = false;
			bool first = true;
			foreach (string stagePath in profile.sequence)
			{
				// A stage whose script is missing has said so as it loaded, and is left out
				StageDefinition stage = new StageDefinition(stagePath);
				if (stage.testScript.Length == 0)
				{
					continue;
				}
				if (!first)
				{
					engineeringLog.InsertSeparator();
				}
				first = false;
				engineeringLog.SetCurrentStage(stage);
				summary.SetStageName(stage.name);
				int errors = summary.errorStringAddCounter;
				// the stage's settings, after those its layout zaps are gone
				StageDefinition.RunZapList(stage.testScript);
				tcl.Command(stage.criteriaScript);
				string result = tcl.RunScript(m_sTclPath + "\\" + stage.testScript);
				// "CK..." is the script's checksum failure: the stage has not run
				if (result.StartsWith("CK"))
				{
					summary.AddErrorString(result.Substring(2));
				}
				summary.ClearList();
				passed = summary.errorStringAddCounter == errors;
				if ((profile.mode == ProfileDefinition.SequenceMode.StopOnFail && !passed) ||
					(profile.mode == ProfileDefinition.SequenceMode.StopOnPass && passed))
				{
					break;
				}
			}
			// Stop on pass passes on the stage that passed, and shows that stage alone
			bool stopOnPass = profile.mode == ProfileDefinition.SequenceMode.StopOnPass;
			if (!stopOnPass)
			{
				passed = summary.errorStringAddCounter == 0;
			}
			summary.SetOverallPassFail(passed ? SummaryScreen.TestDecisionState.PASS : SummaryScreen.TestDecisionState.FAIL, stopOnPass && passed);

			engineeringLog.Close();
			engineeringLog.LoadLog();
			TclInterpreter.HighLightTreeLinks();
			summary.LoadScreen(false);
			TclInterpreter.BuildReport(tcl, m_sHtmlPath + "\\testreport.htm", 0);
			if (TclInterpreter.GetReportDataItem("TRTF").Length > 0)
			{
				TclInterpreter.BuildReport(tcl, m_sHtmlPath + "\\testreport.rtf", 1);
			}
			if (mGenSetAccess.GetConfigInt("PDFReport", "NoPDF", 0) == 0)
			{
				TclInterpreter.BuildReport(tcl, m_sHtmlPath + "\\testreport_pdf.htm", 2);
			}
			TclInterpreter.BuildReport(tcl, m_sHtmlPath + "\\testreport.xml", 3);
			SetCurrentState(SystemState.SS_TEST_DONE);
		}

		public SystemState GetCurrentState()
		{
			return systemState;
		}

		void SetCurrentState(SystemState state)
		{
			systemState = state;
			if (currentReader != null)
			{
				currentReader.SetReaderState(state);
			}
		}

		/// <summary>
		/// With the card held (holdcard), card traffic and log text go to the results tree, a line
		/// each, in the colour given; data is shown in hex after the text.
		/// </summary>
		public void AddResultString(string text, byte[] data, Color colour)
		{
			AddResultString(text, data, colour, true);
		}

		/// <summary>
		/// newLine false adds the text to the last line.
		/// </summary>
		public void AddResultString(string text, byte[] data, Color colour, bool newLine)
		{
			TreeNodeCollection lines = treeViewDetailedResults.Nodes;
			TreeNode line = (newLine || lines.Count == 0) ? lines.Add(string.Empty) : lines[lines.Count - 1];
			line.Text += text.TrimEnd('\n') + (data != null ? " " + Utilities.MakeHexString(data, 0, true) : string.Empty);
			line.ForeColor = colour;
		}

		/// <summary>
		/// Shows reader 1 in its mode (-1 none, 1 ready, 2 card in or testing, 3 test done).
		/// </summary>
		public void SetCardReaderImage(int r1Mode)
		{
			pictureBoxReader1.Image = ReaderImage(promptImageList1, r1Mode);
		}

		public void SetCardReaderImage(int r1Mode, int r2Mode)
		{
			SetCardReaderImage(r1Mode);
			pictureBoxReader2.Image = ReaderImage(promptImageList2, r2Mode);
		}

		// The reader's picture for a mode is the file its prompt image list names in the html
		// folder, where those of the card simulator ship; a reader whose pictures are not there
		// shows none
		static Image ReaderImage(string[] images, int mode)
		{
			if (mode < 0 || images == null || !File.Exists(m_sHtmlPath + "\\" + images[mode]))
			{
				return null;
			}
			return Image.FromFile((m_sHtmlPath + "\\" + images[mode]).Replace('\\', Path.DirectorySeparatorChar));
		}

		public string getVariableinProfile(string name)
		{
			return new ProfileDefinition(currentProfile).getVariableinProfile(name);
		}
	}
}
