// Tests of the card readers: the card simulator answering through a reader set, the reader setup
// saving readercollection.xml and the start opening it again (or asking for it on the first start),
// a serial reader's setup, and the rules they rest on.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;
using R = CPTester.CCardReader.SupportedReaders;
using S = CPTester.CCardReader.ReaderStatus;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class ReaderTests : IDisposable
	{
		const string CardXml = "<cardsim><magstripe><track2>4761739001010010=25121010000000000000</track2></magstripe><chip>"
			+ "<atr><cold>3B6800000073C84013009000</cold></atr>"
			+ "<application id='A0000000031010' select='hex'><fci><prim><tag>84</tag><value>A0000000031010</value></prim></fci>"
			+ "<gpo><aip>1800</aip><afl>01 01 01 00</afl></gpo>"
			+ "<file sfi='1'><record id='1'><prim><tag>5A</tag><value>4761739001010010</value></prim>"
			+ "<prim><tag>8C</tag><value>9F02069F03069F1A0295055F2A029A039C019F3704</value></prim></record></file>"
			+ "<getdata><prim><tag>9F36</tag><value>0001</value></prim></getdata>"
			+ "<cryptogram><version>0A</version><mdkcrypt>0123456789ABCDEFFEDCBA9876543210</mdkcrypt></cryptogram>"
			+ "</application></chip></cardsim>";
		static readonly byte[] Select = Hex("00A4040007A000000003101000");

		readonly string dir, card;
		readonly object[] saved;
		readonly uint savedAuths = Permissions.authorisations;

		class MenuShown : Exception { }

		public ReaderTests()
		{
			saved = new object[] { FormMain.m_sAppPath, FormMain.mGenSetAccess, FormMain.lang, FormMain.cardReader, FormMain.selectedReaders,
				FormMain.readerSets, FormMain.currentReader, FormMain.dongledReader, FormMain.currentInstance, FormMain.engineeringLog, FormMain.banHyperlinks };
			dir = ToolRunner.TempFolder();
			card = Path.Combine(dir, "card.xml");
			File.WriteAllText(card, CardXml);
			FormMain.m_sAppPath = dir;
			FormMain.mGenSetAccess = new CGeneralSettingsAccess(Path.Combine(dir, "genset.xml"));
			FormMain.lang = new Language();
			NewStart();
			// Readers log each exchange; logging is off here, as in a replay without hyperlinks.
			FormMain.currentInstance = (FormMain)FormatterServices.GetUninitializedObject(typeof(FormMain));
			GC.SuppressFinalize(FormMain.currentInstance);
			FormMain.banHyperlinks = true;
			FormMain.engineeringLog = (EngLog)FormatterServices.GetUninitializedObject(typeof(EngLog));
			FormMain.engineeringLog.StartReplay();
		}

		public void Dispose()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				f.Dispose();
			Permissions.authorisations = savedAuths;
			FormMain.m_sAppPath = (string)saved[0];
			FormMain.mGenSetAccess = (CGeneralSettingsAccess)saved[1];
			FormMain.lang = (Language)saved[2];
			FormMain.cardReader = (ArrayList)saved[3];
			FormMain.selectedReaders = (int[])saved[4];
			FormMain.readerSets = (CardReaderSet[])saved[5];
			FormMain.currentReader = (CardReaderSet)saved[6];
			FormMain.dongledReader = (CCardReader)saved[7];
			FormMain.currentInstance = (FormMain)saved[8];
			FormMain.engineeringLog = (EngLog)saved[9];
			FormMain.banHyperlinks = (bool)saved[10];
			Directory.Delete(dir, true);
		}

		static byte[] Hex(string s)
		{
			return TclInterpreter.Hex2Binary(s.Replace(" ", ""));
		}

		static void NewStart()
		{
			FormMain.cardReader = new ArrayList();
			FormMain.selectedReaders = new int[] { -1, -1, -1, -1 };
			FormMain.readerSets = new CardReaderSet[2];
			FormMain.currentReader = null;
			FormMain.dongledReader = null;
		}

		static T Find<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true)[0];
		}

		// Presses a setup dialog's Add button and returns the menu it builds, stopped as it pops up.
		static MenuItem[] AddMenu(Form f)
		{
			f.Show();
			f.ContextMenuChanged += (s, e) => f.ContextMenu.Popup += (s2, e2) => throw new MenuShown();
			Assert.Throws<MenuShown>(() => Find<Button>(f, "buttonAdd").PerformClick());
			return f.ContextMenu.MenuItems.Cast<MenuItem>().ToArray();
		}

		static string[] Names(Form f)
		{
			return AddMenu(f).Select(m => m.Text).ToArray();
		}

		[Fact]
		public void SimulatorAnswersTheCardThroughTheReaderSet()
		{
			Permissions.authorisations |= (uint)cpvAuths.CardSim;
			CSimReader sim = (CSimReader)FormMain.OpenCardReader(R.CT_CARD_SIM_CONTACT, "test");
			CardReaderSet set = new CardReaderSet(sim, null, 3);
			Assert.Equal(S.RS_NoCard, set.PollForCard());

			sim.InsertCard(card);	// as the simulator window's Insert button does
			Assert.Equal(S.RS_CardPresent | S.RS_MagDataAvailable, set.PollForCard());
			Assert.Equal(Hex("3B6800000073C84013009000"), set.ActivateCard());
			Assert.Equal(Hex("6F 09 84 07 A0000000031010 9000"), set.APDU(Select));
			Assert.Equal(Hex("80 06 1800 08010100 9000"), set.APDU(Hex("80A8000002830000")));
			Assert.Equal(Hex("70 21 5A 08 4761739001010010 8C 15 9F02069F03069F1A0295055F2A029A039C019F3704 9000"), set.APDU(Hex("00B2010C00")));
			Assert.Equal(Hex("6A83"), set.APDU(Hex("00B2020C00")));
			byte[] ac = set.APDU(Hex("80AE80001D" + "000000001000" + "000000000000" + "0826" + "0000000000" + "0826" + "250101" + "00" + "12345678" + "00"));
			// Template 80: cryptogram information, ATC 0002 (counted up by the GPO), the cryptogram, issuer data.
			Assert.Equal(Hex("80"), ac.Take(1));
			Assert.Equal(Hex("0002"), ac.Skip(3).Take(2));
			Assert.Equal(Hex("9000"), ac.Skip(ac.Length - 2));

			set.Eject();
			Assert.Equal(S.RS_NoCard, set.PollForCard());
			Assert.Equal(Hex("6985"), set.APDU(Select));
		}

		[Fact]
		public void ReaderSetupSavesTheSimulatorsAndTheStartOpensThemAgain()
		{
			Permissions.authorisations |= (uint)(cpvAuths.CardSim | cpvAuths.Contactless);
			// A reader added, then Cancel with the changes not saved: the list is as it was.
			FormReaderSetupDefault setup = new FormReaderSetupDefault();
			AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACT]).PerformClick();
			ToolsTests.When(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = DialogResult.No);
			Find<Button>(setup, "buttonClose").PerformClick();
			Assert.Empty(FormMain.cardReader);

			setup = new FormReaderSetupDefault();
			ListBox list = Find<ListBox>(setup, "listBoxConnected");
			AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACTLESS]).PerformClick();
			AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACT]).PerformClick();
			list.SelectedIndex = 1;
			Find<Button>(setup, "buttonPrimary").PerformClick();
			list.SelectedIndex = 0;
			Find<Button>(setup, "buttonAlternate").PerformClick();
			Find<Button>(setup, "buttonSave").PerformClick();
			Assert.Same(FormMain.readerSets[0], FormMain.currentReader);
			Assert.True(FormMain.readerSets[0].IsIncluded((CCardReader)FormMain.cardReader[1]));

			NewStart();
			FormMain.OpenReaderCollection();
			Assert.Equal(new[] { R.CT_CARD_SIM_CONTACTLESS, R.CT_CARD_SIM_CONTACT }, FormMain.cardReader.Cast<CCardReader>().Select(r => r.rdrType).ToArray());
			Assert.Equal(new[] { 1, 0, -1, -1 }, FormMain.selectedReaders);
			Assert.Same(FormMain.readerSets[0], FormMain.currentReader);
			Assert.True(FormMain.readerSets[0].IsIncluded((CCardReader)FormMain.cardReader[1]));
			Assert.True(FormMain.readerSets[1].IsIncluded((CCardReader)FormMain.cardReader[0]));

			// Without the licence the saved simulators are not opened.
			Permissions.authorisations = savedAuths;
			NewStart();
			FormMain.OpenReaderCollection();
			Assert.Empty(FormMain.cardReader);
			Assert.Null(FormMain.currentReader);
		}

		[Fact]
		public void FirstStartShowsTheReaderSetupAndKeepsWhatItSaves()
		{
			string app = FormMainTests.CopyAppFolder();
			File.Delete(Path.Combine(app, "readercollection.xml"));
			ToolsTests.When(f => f is FormReaderSetupDefault, setup =>
			{
				AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACT]).PerformClick();
				Find<ListBox>(setup, "listBoxConnected").SelectedIndex = 0;
				Find<Button>(setup, "buttonPrimary").PerformClick();
				Find<Button>(setup, "buttonSave").PerformClick();
			});
			FormMainTests.RunStart(app, (uint)cpvAuths.CardSim, form =>
			{
				Assert.Equal(R.CT_CARD_SIM_CONTACT, FormMain.cardReader.Cast<CCardReader>().Single().rdrType);
				Assert.True(FormMain.currentReader.IsIncluded((CCardReader)FormMain.cardReader[0]));
				Assert.Contains("Selected=\"1\">1</Reader>", File.ReadAllText(Path.Combine(app, "readercollection.xml")));
			});

			// Cancel after adding, changes not saved: the start goes on with no reader.
			app = FormMainTests.CopyAppFolder();
			File.Delete(Path.Combine(app, "readercollection.xml"));
			ToolsTests.When(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = DialogResult.No);
			ToolsTests.When(f => f is FormReaderSetupDefault, setup =>
			{
				AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACT]).PerformClick();
				Find<Button>(setup, "buttonClose").PerformClick();
			});
			FormMainTests.RunStart(app, (uint)cpvAuths.CardSim, form => Assert.Empty(FormMain.cardReader));
		}

		[Fact]
		public void SerialReaderSetupShowsAndANoDeviceAddReportsTheFailure()
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "genset.xml"), Path.Combine(dir, "genset.xml"));
			FormReaderSetupDefault setup = new FormReaderSetupDefault();
			MenuItem sankyo = AddMenu(setup).Single(m => m.Text == CCardReader.strReaderName[(int)R.Sankyo3R1]);
			ToolsTests.When(f => f.GetType().Name == "FormSankyo3R1Setup", f =>
			{
				Find<TextBox>(f, "textBoxPort").Text = "COM7";
				Find<Button>(f, "buttonOK").PerformClick();
			});
			sankyo.MenuItems[0].PerformClick();	// Setup
			Assert.Equal("COM7", FormMain.mGenSetAccess.GetConfigString("GENERAL", "Sankyo3R1Port", ""));

			// With no device on the port, Add asks for the port again and then reports the failure.
			string report = null;
			ToolsTests.When(f => f.GetType().Name == "FormSankyo3R1Setup", f => f.Close());
			ToolsTests.When(f => f.GetType().Name == "MessageBoxForm", f => { report = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); f.Close(); });
			sankyo.MenuItems[1].PerformClick();	// Add
			Assert.Equal("Sankyo 3R1 could not be opened.", report);
			Assert.Empty(FormMain.cardReader);
		}

		[Fact]
		public void AddMenusOfferTheSimulatorsOnlyWithTheirLicence()
		{
			string[] sims = { CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACT], CCardReader.strReaderName[(int)R.CT_CARD_SIM_CONTACTLESS] };
			Assert.Empty(Names(new FormReaderSetupDefault()).Intersect(sims));
			Assert.Empty(Names(new FormReaderSetup()).Intersect(sims));
			Assert.Empty(Names(new FormReaderSetup2()).Intersect(sims));

			Permissions.authorisations |= (uint)cpvAuths.CardSim;
			string[] offered = Names(new FormReaderSetupDefault());
			Assert.Equal(sims, offered.Intersect(sims));
			Assert.Equal(offered.Length, offered.Distinct().Count());
			Assert.DoesNotContain("Dummy", offered);
			Assert.Equal(sims, Names(new FormReaderSetup()).Intersect(sims));
			Assert.Equal(sims, Names(new FormReaderSetup2()).Intersect(sims));

			// A type already connected is not offered again.
			FormMain.cardReader.Add(new CSimReader(true));
			Assert.Equal(sims.Take(1), Names(new FormReaderSetupDefault()).Intersect(sims));
		}

		[Fact]
		public void ReaderSetPollsForTheCardAndSwitchesReaders()
		{
			CSimReader contact = new CSimReader(false), contactless = new CSimReader(true);
			CardReaderSet set = new CardReaderSet(contact, contactless, 3);
			contactless.InsertCard(card);

			// The reader holding the card becomes active; stripe data counts as new until read.
			Assert.Equal(S.RS_CardPresent | S.RS_MagDataAvailable, set.PollForCard());
			Assert.Equal(1, set.activeReader);
			Assert.True(set.IsCapable("CONTACTLESS"));
			Assert.True(set.IsCapable("mag_stripe_reader"));
			Assert.Equal("@4761739001010010=25121010000000000000@@", set.GetMagStripeData());
			Assert.Equal(S.RS_CardPresent, set.PollForCard());

			set.SwitchReaders();
			Assert.Equal(0, set.activeReader);
			Assert.False(set.IsCapable("CONTACTLESS"));
			Assert.True(set.IsCapable("EMV_CONTACT"));
			Assert.False(set.IsCapable("NoSuchThing"));
			Assert.Equal(Hex("6985"), set.APDU(Select));
			set.SwitchReaders();
			Assert.Equal(1, set.activeReader);

			// Polling reader 0 only misses the card in reader 1; a set of one reader stays on it.
			set.SetActiveReaders(1);
			Assert.Equal(S.RS_NoCard, set.PollForCard());
			CardReaderSet single = new CardReaderSet(contact, null, 3);
			single.SwitchReaders();
			Assert.Equal(0, single.activeReader);
		}
	}
}
