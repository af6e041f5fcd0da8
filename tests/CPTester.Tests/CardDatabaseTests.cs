// Tests of the card database (XML and SQL stores, group control, store switch, purge, encrypted
// index) and of batches (create, run, close, certificate, resume, retest rules). The SQL store is
// the shipped SavedCards\DBaseInfo.xml on the PostgreSQL database that .ci/setup starts.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class CardDatabaseTests : IDisposable
	{
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		readonly string cwd = Directory.GetCurrentDirectory();
		readonly UserLogin userlogin = FormMain.userlogin;
		FormMain main;

		// The program started behind the licence check on a copy of its data with SavedCards (the
		// shipped DBaseInfo.xml), saved cards and their index not encrypted.
		FormMain NewApp(string general)
		{
			string app = FormMainTests.CopyAppFolder();
			Directory.CreateDirectory(app + "/SavedCards");
			File.Copy(Path.Combine(Bin, "SavedCards/DBaseInfo.xml"), app + "/SavedCards/DBaseInfo.xml");
			File.WriteAllText(app + "/genset.xml", "<CPTSettings><GENERAL><Tabstops>7</Tabstops>" + general + "</GENERAL><DEFAULT_PROFILE_SETTINGS>" +
				"<defaultprofiledirectory>**APP**LocalProfiles</defaultprofiledirectory></DEFAULT_PROFILE_SETTINGS></CPTSettings>");
			main = new FormMain(app);
			main.StartMainWindow();
			return main;
		}

		public void Dispose()
		{
			main.Dispose();
			FormMain.userlogin = userlogin;
			Directory.SetCurrentDirectory(cwd);
			Directory.Delete(FormMain.m_sAppPath, true);
		}

		static CSqlCardDatabase OpenSql()
		{
			CSqlCardDatabase db = new CSqlCardDatabase(FormMain.msMelveRelDir);
			Assert.True(db.initOK);
			foreach (string g in db.GetCardGroups())
				db.DeleteGroup(g);
			return db;
		}

		// The card database dialog's save: reserve the next card file, copy the last tested card
		// into it, and index it in the group.
		static void SaveCard(CCardDatabase db, string group, string pan, string test, double date)
		{
			File.WriteAllText(FormMain.msLastCardFile, test);
			string file = db.GenerateNextAvailableCardFile();
			File.Copy(FormMain.msLastCardFile, FormMain.msMelveRelDir + "\\" + file, true);
			db.AddCardToGroup(group, pan, date, "info '1'", "", "", "", file);
		}

		// Two tested cards saved into a group, recalled, one moved to another group (the dialog's
		// drag and drop) and deleted (the dialog's delete); the group control adds and deletes a group.
		static void CardStoreJob(Func<CCardDatabase> open)
		{
			CCardDatabase db = open();
			db.AddGroup("General");
			SaveCard(db, "General", "4111111111111111", "<cardtest>one</cardtest>", 45000.25);
			SaveCard(db, "General", "5500000000000004", "<cardtest>two</cardtest>", 45000.5);
			db.Dispose();

			db = open();
			string[] cards = db.GetCardsFromGroup("General");
			Array.Sort(cards);
			Assert.Equal(new[] { "4111111111111111|45000.25|info '1'|||", "5500000000000004|45000.5|info '1'|||" }, cards);
			string path = db.GetCardPathInGroupWithPANAndDS("General", "4111111111111111", 45000.25);
			Assert.Equal("<cardtest>one</cardtest>", File.ReadAllText(path));

			db.AddGroup("Other_cards");
			db.DeleteElementInGroupWithPanAndDS("General", "4111111111111111", 45000.25);
			db.AddCardToGroup("Other_cards", "4111111111111111", 45001.0, "info '1'", "", "", "", Path.GetFileName(path));
			Assert.Single(db.GetCardsFromGroup("General"));
			Assert.Equal(path, db.GetCardPathInGroupWithPANAndDS("Other_cards", "4111111111111111", 45001.0));

			db.DeleteElementInGroupWithPanAndDS("Other_cards", "4111111111111111", 45001.0);
			Assert.Empty(db.GetCardsFromGroup("Other_cards"));

			using (FormCardDatabaseGroupControl gc = new FormCardDatabaseGroupControl(db))
			{
				gc.Show();
				ListView groups = (ListView)gc.Controls["listViewGroups"];
				gc.Controls["textBoxGroup"].Text = "New group";
				((Button)gc.Controls["buttonAdd"]).PerformClick();
				Assert.Equal(new[] { "General|1", "New group|0", "Other cards|0" }, Rows(groups));
				Assert.True(db.DoesGroupExists("New_group"));

				string kept = db.GetCardPathInGroupWithPANAndDS("General", "5500000000000004", 45000.5);
				groups.Items[0].Selected = true;
				using (new DialogAnswer("OK"))
					((Button)gc.Controls["buttonDelete"]).PerformClick();
				Assert.Equal(new[] { "New group|0", "Other cards|0" }, Rows(groups));
				Assert.False(File.Exists(kept));
			}
			db.Dispose();
		}

		[Fact]
		public void BackupBringsDeletedCardsAndBatchesBack()
		{
			FormMain main = NewApp("");
			File.WriteAllText(FormMain.msMelveRelDir + "/SavedCard00001.xml", "<cardtest>one</cardtest>");
			string zip = FormMain.m_sAppPath + "/backup.zip";
			main.BackupCardsAndBatches(zip);
			File.Delete(FormMain.msMelveRelDir + "/SavedCard00001.xml");
			File.WriteAllText(FormMain.m_sBatchPath + "/batches.xml", "changed");

			main.RestoreCardsAndBatches(zip);
			Assert.Equal("<cardtest>one</cardtest>", File.ReadAllText(FormMain.msMelveRelDir + "/SavedCard00001.xml"));
			Assert.Equal(File.ReadAllText(Path.Combine(Bin, "batchdata/batches.xml")), File.ReadAllText(FormMain.m_sBatchPath + "/batches.xml"));
		}

		static string[] Rows(ListView list)
		{
			string[] rows = new string[list.Items.Count];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = list.Items[i].Text + "|" + list.Items[i].SubItems[1].Text;
			return rows;
		}

		[Fact]
		public void XmlStoreSavesRecallsMovesAndDeletesCards()
		{
			NewApp("");
			CardStoreJob(() => new CXmlCardDatabase(FormMain.msMelveRelDir));
		}

		[Fact]
		public void SqlStoreSavesRecallsMovesAndDeletesCards()
		{
			NewApp("");
			OpenSql();
			CardStoreJob(() => new CSqlCardDatabase(FormMain.msMelveRelDir));

			// Where the decimal separator is a comma the SQL still gets the dates as numbers
			InCommaCulture(() =>
			{
				CSqlCardDatabase db = OpenSql();
				db.AddGroup("General");
				SaveCard(db, "General", "4111111111111111", "<cardtest>one</cardtest>", 45000.25);
				Assert.Equal("<cardtest>one</cardtest>", File.ReadAllText(db.GetCardPathInGroupWithPANAndDS("General", "4111111111111111", 45000.25)));
				db.DeleteElementInGroupWithPanAndDS("General", "4111111111111111", 45000.25);
				Assert.Empty(db.GetCardsFromGroup("General"));
			});
		}

		// Runs the store's work under a culture with a comma decimal separator; no SQL error is shown
		static void InCommaCulture(Action act)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			int errors = 0;
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Text == "SQL error").ToArray())
				{
					errors++;
					f.Close();
				}
			};
			timer.Start();
			try
			{
				act();
			}
			finally
			{
				timer.Dispose();
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(0, errors);
		}

		[Fact]
		public void StoreSwitchMovesTheCardsBothWays()
		{
			NewApp("");
			CXmlCardDatabase xml = new CXmlCardDatabase(FormMain.msMelveRelDir);
			xml.AddGroup("General");
			xml.AddGroup("Lab");
			SaveCard(xml, "General", "4111111111111111", "one", 45000.25);
			SaveCard(xml, "Lab", "O'Neil", "two", 45000.5);
			CSqlCardDatabase sql = OpenSql();
			sql.AddGroup("Stale");

			CCardDatabase.TransferCardList(xml, sql);
			Assert.Equal(new[] { "General", "Lab" }, sql.GetCardGroups());
			Assert.Equal(new[] { "O'Neil|45000.5|info '1'|||" }, sql.GetCardsFromGroup("Lab"));
			Assert.Equal("two", File.ReadAllText(sql.GetCardPathInGroupWithPANAndDS("Lab", "O'Neil", 45000.5)));

			SaveCard(sql, "General", "5500000000000004", "three", 45002.75);
			CCardDatabase.TransferCardList(sql, xml);
			Assert.Equal(new[] { "General", "Lab" }, xml.GetCardGroups());
			Assert.Equal(2, xml.CardCount("General"));
			Assert.Equal("three", File.ReadAllText(xml.GetCardPathInGroupWithPANAndDS("General", "5500000000000004", 45002.75)));
			xml.Dispose();
		}

		[Fact]
		public void PurgeDropsCardsOlderThanCardPurgeTimeAndWipesTheirFiles()
		{
			NewApp("<CardPurgeTime>10</CardPurgeTime>");
			CSqlCardDatabase sql = OpenSql();
			string old = DateTime.Now.AddDays(-11).ToOADate().ToString(), recent = DateTime.Now.AddDays(-9).ToOADate().ToString();
			string dir = FormMain.m_sAppPath + "/SavedCards/";
			File.WriteAllText(dir + "cards.xml", "<Users><General><card PAN=\"1\" DATESTORED=\"" + old + "\" CARDPATH=\"SavedCard00001.xml\"/>" +
				"<card PAN=\"2\" DATESTORED=\"" + recent + "\" CARDPATH=\"SavedCard00002.xml\"/></General></Users>");
			File.WriteAllText(dir + "SavedCard00001.xml", "old");
			File.WriteAllText(dir + "SavedCard00002.xml", "recent");
			CXmlCardDatabase xml = new CXmlCardDatabase(FormMain.msMelveRelDir);
			Assert.Equal(new[] { "SavedCard00002.xml" }, xml.GetPathsFromGroup("General"));
			xml.Dispose();
			Assert.DoesNotContain("SavedCard00001", File.ReadAllText(dir + "cards.xml"));
			Assert.False(File.Exists(dir + "SavedCard00001.xml"));

			File.WriteAllText(dir + "SavedCard00001.xml", "old");
			sql.AddGroup("General");
			sql.AddCardToGroup("General", "1", double.Parse(old), "", "", "", "", "SavedCard00001.xml");
			sql.AddCardToGroup("General", "2", double.Parse(recent), "", "", "", "", "SavedCard00002.xml");
			InCommaCulture(() => sql = new CSqlCardDatabase(FormMain.msMelveRelDir));
			Assert.Equal(new[] { "SavedCard00002.xml" }, sql.GetPathsFromGroup("General"));
			Assert.False(File.Exists(dir + "SavedCard00001.xml"));
			Assert.True(File.Exists(dir + "SavedCard00002.xml"));
		}

		[Fact]
		public void SqlTemplatesGetTheirPlaceholdersWithQuotesDoubled()
		{
			NewApp("");
			CSqlCardDatabase db = OpenSql();
			db.AddGroup("Bob's");
			Assert.True(db.DoesGroupExists("Bob's"));
			Assert.False(db.DoesGroupExists("Bob"));
			db.AddCardToGroup("Bob's", "O'Neil", 45000.123456789, "it's", "a''b", "--", "';DROP TABLE cards;--", "Saved'1.xml");
			Assert.Equal(new[] { "O'Neil|45000.123456789|it's|a''b|--|';DROP TABLE cards;--" }, db.GetCardsFromGroup("Bob's"));
			Assert.Equal(1, db.CardCount("Bob's"));
			Assert.Equal(FormMain.msMelveRelDir + "\\Saved'1.xml", db.GetCardPathInGroupWithPANAndDS("Bob's", "O'Neil", 45000.123456789));

			db.AmendCardData(db.GetCardInGroupWithPanAndDS("Bob's", "O'Neil", 45000.123456789), "D'Arcy", "x'", "", "", "");
			Assert.Equal(new[] { "D'Arcy|45000.123456789|x'|||" }, db.GetCardsFromGroup("Bob's"));
			db.DeleteElementInGroupWithPanAndDS("Bob's", "D'Arcy", 45000.123456789);
			Assert.Equal(0, db.CardCount("Bob's"));
			db.DeleteGroup("Bob's");
			Assert.Empty(db.GetCardGroups());

			// A DBaseInfo.xml without one of its statements leaves the store unusable.
			string info = FormMain.msMelveRelDir + "\\DBaseInfo.xml";
			File.WriteAllText(info, File.ReadAllText(info).Replace("SQLOldFiles>", "SQLOld>"));
			using (new DialogAnswer("OK"))
				Assert.False(new CSqlCardDatabase(FormMain.msMelveRelDir).initOK);
		}

		[Fact]
		public void EncryptedIndexRoundTripsAndConvertsWhenTheSettingChanges()
		{
			NewApp("");
			string dir = FormMain.m_sAppPath + "/SavedCards/";
			FormMain.encryptCardIndex = true;
			CXmlCardDatabase db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			db.AddGroup("Secret_group");
			db.AddCardToGroup("Secret_group", "4111111111111111", 45000.25, "", "", "", "", "card0001.xml");
			db.Dispose();
			Assert.False(File.Exists(dir + "cards.xml"));
			Assert.DoesNotContain("Secret_group", File.ReadAllText(dir + "cards.bnc"));

			db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			Assert.Equal(new[] { "Secret_group" }, db.GetCardGroups());
			db.Dispose();

			FormMain.encryptCardIndex = false;
			db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			Assert.Equal(new[] { "Secret_group" }, db.GetCardGroups());
			// The converted index is written at once, before any change.
			db.Dispose();
			Assert.Contains("<Secret_group", File.ReadAllText(dir + "cards.xml"));
			db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			db.AddGroup("Open");
			db.Dispose();
			Assert.False(File.Exists(dir + "cards.bnc"));
			Assert.Contains("<Secret_group", File.ReadAllText(dir + "cards.xml"));

			FormMain.encryptCardIndex = true;
			db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			db.Dispose();
			db = new CXmlCardDatabase(FormMain.msMelveRelDir);
			Assert.Equal(new[] { "Secret_group", "Open" }, db.GetCardGroups());
			db.Dispose();
			Assert.False(File.Exists(dir + "cards.xml"));
			FormMain.encryptCardIndex = false;
		}

		[Fact]
		public void BatchIsCreatedRunClosedExportedAndResumed()
		{
			FormMain main = NewApp("");
			UserTests.Login();
			string app = FormMain.m_sAppPath;
			Directory.CreateDirectory(app + "/LocalProfiles/Profiles");
			Directory.CreateDirectory(app + "/LocalProfiles/Terminals");
			File.WriteAllText(app + "/LocalProfiles/Terminals/Stage1.xrt", "<stage/>");
			File.WriteAllText(app + "/LocalProfiles/Profiles/Lab.xrm", "<cpt_profile><mode>0</mode><stage>Stage1.xrt</stage></cpt_profile>");

			// Create: the new-batch dialog, then what the batch manager does with its answer.
			FormNewBatch fnb = new FormNewBatch();
			using (new DialogAnswer("buttonOK", "batchName=Run <1>", "info1=Lot 7", "batchSize=2"))
				Assert.Equal(DialogResult.OK, fnb.ShowDialog());
			BatchData batch = fnb.GetBatchInfo();
			Assert.Equal(BatchData.FailRetestMode.All, batch.retestMode);
			Assert.Equal(BatchData.MelveRelMode.Failures, batch.saveMode);
			string folder = app + "\\batchdata\\batch00001";
			Directory.CreateDirectory(folder + "\\cards");
			Directory.CreateDirectory(folder + "\\profile");
			batch.profilePath = app + "\\LocalProfiles\\Profiles\\Lab.xrm";
			batch.profile.Load(batch.profilePath);
			batch.beginTime = "01/02/2026 10:00";
			batch.WriteXML(folder + "\\summary.bnc");
			batch.CacheProfile(folder + "\\profile");

			// Run: opened from the main window, one card failing then passing on its retest, then a second card.
			main.currentBatch = batch;
			batch.active = true;
			File.WriteAllText(FormMain.m_sLogPath + "\\lastcard.xml", "<cardtest><SIGNATURE></SIGNATURE></cardtest>");
			main.RegisterBatchResult("4111", true);
			Assert.True(main.BatchAllowsCard("4111"));
			main.RegisterBatchResult("4111", false);
			Assert.True(batch.active);
			main.RegisterBatchResult("5500", false);
			Assert.False(batch.active);
			Assert.Equal("", main.labelBatchInfo.Text);
			Assert.Equal(new[] { "card0001.xml" }, Directory.GetFiles(folder + "/cards").Select(Path.GetFileName));

			// The certificate, shown at close and exported: one row per test, the failed test's
			// saved card linked.
			Assert.Contains("Run &lt;1&gt;", File.ReadAllText(app + "/html/batchData.htm"));
			string export = ToolRunner.TempFolder() + "/cert.htm";
			BatchSummaryScreen summary = new BatchSummaryScreen(main.webBrowserReport);
			summary.SetBatchData(batch);
			summary.ExportFile(export);
			string cert = File.ReadAllText(export);
			Assert.Contains("<td>Tests</td><td>3</td>", cert);
			Assert.Contains("<td>Cards</td><td>2</td>", cert);
			Assert.Contains("<td>Failed cards</td><td>0</td>", cert);
			Assert.Contains("<td>1</td><td><a href=\"card:card0001.xml\">4111</a>", cert);
			Assert.Equal(3, cert.Split(new[] { "<td>Alice</td>" }, StringSplitOptions.None).Length - 1);
			Assert.Equal(1, cert.Split(new[] { ">Fail</font>" }, StringSplitOptions.None).Length - 1);
			Assert.Equal(2, cert.Split(new[] { ">Pass</font>" }, StringSplitOptions.None).Length - 1);

			// Resume: the batch manager reloads the batch and its cached scenario.
			BatchData resumed = new BatchData();
			resumed.LoadBatchData(folder + "\\summary.bnc");
			Assert.Equal("Run <1>", resumed.name);
			Assert.Equal("Lot 7", resumed.info[0]);
			Assert.Equal(2, resumed.maxCount);
			Assert.Equal(2, resumed.tested);
			Assert.Equal(3, resumed.GetTotalTests());
			Assert.Equal("Lab", resumed.profile.name);
			Assert.True(File.Exists((string)resumed.profile.sequence[0]));

			// A retest by a user whose name holds an ampersand leaves a batch file that reloads.
			Assert.Null(FormMain.userlogin.Enrol("R&D", UserLogin.SYSTEM_MANAGER, "Zebra42q"));
			Assert.Equal(UserLogin.LogOnResult.LR_OK, FormMain.userlogin.LogOn("R&D", "Zebra42q"));
			resumed.RegisterCardResult("5500", false);
			resumed = new BatchData();
			resumed.LoadBatchData(folder + "\\summary.bnc");
			Assert.Equal(4, resumed.GetTotalTests());
		}

		[Fact]
		public void BatchRetestRules()
		{
			FormMain main = NewApp("");
			main.currentBatch = new BatchData();
			BatchCard failed = new BatchCard("F"), passed = new BatchCard("P"), passedOnRetest = new BatchCard("R");
			failed.RecordTest(true, null, "u", "t");
			passed.RecordTest(false, null, "u", "t");
			passedOnRetest.RecordTest(true, null, "u", "t");
			passedOnRetest.RecordTest(false, null, "u", "t");
			main.currentBatch.results.AddRange(new[] { failed, passed, passedOnRetest });
			Assert.False(passedOnRetest.Failed());

			string Allowed()
			{
				string r = "";
				foreach (string id in new[] { "F", "P", "R", "New" })
					r += main.BatchAllowsCard(id) ? id : "-";
				return r;
			}
			main.currentBatch.retestMode = BatchData.FailRetestMode.All;
			Assert.Equal("FPRNew", Allowed());
			main.currentBatch.retestMode = BatchData.FailRetestMode.Fail;
			Assert.Equal("F--New", Allowed());
			main.currentBatch.retestMode = BatchData.FailRetestMode.None;
			Assert.Equal("---New", Allowed());

			main.currentBatch.CloseBatch();
			Assert.Equal(1, main.currentBatch.failed);
		}
	}

	// Answers the next modal dialog from a timer on the UI thread: fills the named controls with
	// "name=text", then clicks the button with that name or text.
	sealed class DialogAnswer : IDisposable
	{
		readonly Timer timer = new Timer { Interval = 50 };

		public DialogAnswer(string button, params string[] texts)
		{
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					Button b = f.Modal ? Find(f, button) : null;
					if (b == null)
						continue;
					timer.Stop();
					foreach (string t in texts)
						f.Controls.Find(t.Substring(0, t.IndexOf('=')), true)[0].Text = t.Substring(t.IndexOf('=') + 1);
					b.PerformClick();
					return;
				}
			};
			timer.Start();
		}

		static Button Find(Control c, string button)
		{
			foreach (Control child in c.Controls)
			{
				if (child is Button && (child.Name == button || child.Text == button))
					return (Button)child;
				Button b = Find(child, button);
				if (b != null)
					return b;
			}
			return null;
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
