// The main window's Tools entries, from the started program behind the licence check: program
// settings, CA public keys, DES key sets, the specification library, the Tcl utility and remote
// units; and the key format and key-list rules they rest on. Dialogs are answered from a timer.
// The Tcl utility test, whose path runs through MemoryTextBox, still declared bare, reports itself
// skipped until that is written.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class ToolsTests
	{
		// A failure while answering a dialog, given back by Menu once the entry returns.
		static Exception failure;

		// Acts on the form that matches on the second tick that finds it open, so it has shown.
		// A failing act closes the form.
		internal static void When(Func<Form, bool> which, Action<Form> act)
		{
			Timer timer = new Timer { Interval = 150 };
			Form seen = null;
			timer.Tick += (s, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(which);
				if (form != null && form == seen)
				{
					timer.Dispose();
					try { act(form); }
					catch (Exception ex) { failure = failure ?? ex; form.Close(); }
				}
				seen = form;
			};
			timer.Start();
		}

		static void When<T>(Action<T> act) where T : Form
		{
			When(f => f is T, f => act((T)f));
		}

		// Answers the next message box with the button of that text.
		static void Answer(string button)
		{
			When(f => f.GetType().Name == "MessageBoxForm", f => Press(f, button));
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		// Clicks the button of that name or text.
		static void Press(Control parent, string button)
		{
			Descendants(parent).OfType<Button>().First(b => b.Name == button || b.Text == button).PerformClick();
		}

		static Control[] Descendants(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(d => new[] { d }.Concat(Descendants(d))).ToArray();
		}

		static void Menu(FormMain form, string item)
		{
			typeof(FormMain).GetMethod(item + "ToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
			Exception ex = failure;
			failure = null;
			if (ex != null)
				throw ex;
		}

		[Fact]
		public void SettingsChangeIsSavedAndReadBack()
		{
			string app = FormMainTests.CopyAppFolder();
			File.WriteAllText(Path.Combine(app, "scripts", "panmasking.txt"), "8 2");
			FormMainTests.RunStart(app, 0, form =>
			{
				When<FormProgSettings>(f =>
				{
					// The custom masking file wins over genset when the dialog loads.
					Assert.Equal(8, Find<NumericUpDown>(f, "numericUpDownPANBegin").Value);
					Assert.Equal("English", Find<ComboBox>(f, "comboBoxLanguage").Items[1]);
					Find<CheckBox>(f, "checkBoxNoHyperlinks").Checked = true;
					Find<NumericUpDown>(f, "numericUpDownPANBegin").Value = 3;
					Find<CheckBox>(f, "checkBoxEncryptIndex").Checked = true;
					Find<CheckBox>(f, "checkBoxMaskCN").Checked = true;
					Find<ComboBox>(f, "comboBoxLanguage").SelectedIndex = 1;
					// No to "save changes?" goes back to the dialog with the edits kept.
					Answer("No");
					Press(f, "buttonOK");
					Assert.Equal(DialogResult.None, f.DialogResult);
					Answer("Yes");
					Press(f, "buttonOK");
				});
				Menu(form, "programSettings");

				CGeneralSettingsAccess saved = new CGeneralSettingsAccess(Path.Combine(app, "genset.xml"));
				Assert.Equal(0, saved.GetConfigInt("GENERAL", "HyperLinks", 1));
				Assert.Equal(3, saved.GetConfigInt("GENERAL", "MaskBegin", 0));
				Assert.Equal(2, saved.GetConfigInt("GENERAL", "MaskEnd", 0));
				// 4, saved cards not encrypted (1), index encrypted; account masking (1) and the
				// cardholder name (32).
				Assert.Equal(5, saved.GetConfigInt("GENERAL", "Tabstops", 0));
				Assert.Equal(33, saved.GetConfigInt("GENERAL", "Privacy", 0));
				Assert.Equal("entext.txt", saved.GetConfigString("GENERAL", "Language", ""));
				Assert.False(File.Exists(Path.Combine(app, "scripts", "panmasking.txt")));
				Assert.True(FormMain.banHyperlinks);
				Assert.True(FormMain.encryptCardIndex);
				Assert.False(FormMain.encryptSavedCards);
				Assert.Equal("3", FormMain.tcl.GetVar("panMaskBegin"));
				Assert.Equal("1", FormMain.tcl.GetVar("maskCardholderName"));
				Assert.Equal("1", FormMain.tcl.GetVar("privacyMode"));

				// The dialog opened again shows what was saved.
				When<FormProgSettings>(f =>
				{
					Assert.True(Find<CheckBox>(f, "checkBoxNoHyperlinks").Checked);
					Assert.Equal(3, Find<NumericUpDown>(f, "numericUpDownPANBegin").Value);
					Assert.False(Find<CheckBox>(f, "checkBoxEncryptCards").Checked);
					Assert.True(Find<CheckBox>(f, "checkBoxEncryptIndex").Checked);
					Assert.True(Find<CheckBox>(f, "checkBoxMaskCN").Checked);
					Assert.Equal(1, Find<ComboBox>(f, "comboBoxLanguage").SelectedIndex);
					f.Close();
				});
				Menu(form, "programSettings");
			});
		}

		[Fact]
		public void CaPublicKeyIsImportedSavedListedEditedAndReloaded()
		{
			string app = FormMainTests.CopyAppFolder();
			byte[] rid = { 0xA0, 0, 0, 0, 0x03 };
			FormMainTests.RunStart(app, 0, form =>
			{
				When<FormPubkeyImport>(f =>
				{
					Find<TextBox>(f, "editRID").Text = "A000000003";
					Find<TextBox>(f, "editIndex").Text = "0x92";
					Find<TextBox>(f, "editModLen").Text = "64";
					Find<TextBox>(f, "editModulus").Text = "01 02 03 04 05 06 07 08";
					Find<TextBox>(f, "editExponent").Text = "03";
					Find<TextBox>(f, "textBoxExpiry").Text = "1230";
					Press(f, "okButton");
				});
				Menu(form, "importPublicKey");
				Menu(form, "savePublicKeys");
				Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new Crypto(FormMain.m_sKeyPath).pubKeys.GetKey(rid, 0x92).modulus);

				string list = null;
				When<FormTextViewer>(f =>
				{
					list = Find<TextBox>(f, "textBoxText").Text;
					f.Close();
				});
				Menu(form, "listPublicKeys");
				Assert.Contains("Serial No. 0/0", list);
				Assert.Contains("RID A000000003\r\n  Index 92   64 bits  Expires 1230", list.Replace("\r", "").Replace("\n", "\r\n"));

				// Edit: the key chosen from the list opens filled in and is overwritten.
				When<FormListSelect>(f => Press(f, "okButton"));
				When<FormPubkeyImport>(f =>
				{
					Assert.Equal("A000000003", Find<TextBox>(f, "editRID").Text);
					Assert.Equal("0x92", Find<TextBox>(f, "editIndex").Text);
					Assert.StartsWith("01 02 03 04 05 06 07 08", Find<TextBox>(f, "editModulus").Text);
					Find<TextBox>(f, "textBoxExpiry").Text = "0131";
					Press(f, "okButton");
				});
				Menu(form, "editPublicKey");
				Menu(form, "savePublicKeys");

				// The key file as the next start loads it.
				PublicKey key = new Crypto(FormMain.m_sKeyPath).pubKeys.GetKey(rid, 0x92);
				Assert.Equal("0131", key.expDate);
				Assert.Equal(new byte[] { 3 }, key.exponent);
			});
		}

		[Fact]
		public void DesKeyIsAddedEditedAndDeletedInAKeyList()
		{
			string app = FormMainTests.CopyAppFolder();
			string list = Path.Combine(app, "DesKeyList.txt");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DesKeyList.txt"), list);
			FormMainTests.RunStart(app, 0, form =>
			{
				When<FormDesKeySet>(f =>
				{
					Assert.Equal(new[] { "Software", "Safenet", "Eracom" }, Find<ComboBox>(f, "comboBoxKeyList").Items.Cast<string>());
					ListBox indices = Find<ListBox>(f, "listBoxIndex");
					TextBox index = Find<TextBox>(f, "textBoxIndex"), keys = Find<TextBox>(f, "textBoxKeys");
					index.Text = "108";
					keys.Text = "0123456789abcdef 00112233445566778899AABBCCDDEEFF";
					Press(f, "buttonAdd");
					Assert.Equal(new[] { "108" }, indices.Items.Cast<string>());
					Assert.Equal("108 0123456789ABCDEF 00112233445566778899AABBCCDDEEFF", File.ReadAllLines(list)[1]);

					keys.Text = "FEDCBA9876543210";
					Press(f, "buttonEdit");
					Assert.Equal("108 FEDCBA9876543210", File.ReadAllLines(list)[1]);
					// A key of the wrong format is refused and the list left as it was.
					keys.Text = "FEDCBA987654321G";
					Answer("OK");
					Press(f, "buttonEdit");
					Assert.Equal("108 FEDCBA9876543210", File.ReadAllLines(list)[1]);

					index.Text = keys.Text = "";
					indices.SelectedIndex = 0;
					Assert.Equal("108", index.Text);
					Assert.Equal("FEDCBA9876543210", keys.Text);
					Press(f, "buttonDelete");
					Assert.Empty(indices.Items);
					Assert.Single(File.ReadAllLines(list));
					f.Close();
				});
				Menu(form, "desKeySets");
			});
		}

		[Fact]
		public void SpecPdfIsImportedIntoTheLibrary()
		{
			string app = FormMainTests.CopyAppFolder();
			string pdf = Path.Combine(ToolRunner.TempFolder(), "book3.pdf");
			File.WriteAllText(pdf, "%PDF-1.4 book 3");
			FormMainTests.RunStart(app, 0, form =>
			{
				When<FormSpecListEditor>(f =>
				{
					Assert.Equal("EMV", Find<ComboBox>(f, "cbScheme").Text);
					Find<ListBox>(f, "listBox1").SelectedIndex = 0;
					When(d => d.Text == "Open", d =>
					{
						Descendants(d).OfType<ComboBox>().Single(c => c.Text == "").Text = pdf;
						Press(d, "Open");
					});
					Answer("OK");
					Press(f, "buttonAddSpec");
					f.Close();
				});
				Menu(form, "specLibrary");
				Assert.Equal("%PDF-1.4 book 3", File.ReadAllText(Path.Combine(app, "specs", "emv_book3.pdf")));
			});
			Directory.Delete(Path.GetDirectoryName(pdf), true);
		}

		[Fact]
		public void ToolsMenuShowsTclUtilityAndRemoteUnitsOnlyWithTheirLicence()
		{
			FormMainTests.RunStart(FormMainTests.CopyAppFolder(), 0, form =>
			{
				Func<string, bool> shown = item => ((ToolStripMenuItem)typeof(FormMain).GetField(item + "ToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Available;
				MethodInfo opening = typeof(FormMain).GetMethod("toolsToolStripMenuItem_DropDownOpening", BindingFlags.NonPublic | BindingFlags.Instance);
				opening.Invoke(form, new object[] { null, EventArgs.Empty });
				Assert.False(shown("tclUtility"));
				Assert.False(shown("remoteUnits"));
				Assert.True(shown("programSettings"));
				Permissions.authorisations |= (uint)cpvAuths.Cat;
				opening.Invoke(form, new object[] { null, EventArgs.Empty });
				Assert.True(shown("tclUtility"));
				Assert.False(shown("remoteUnits"));
				Permissions.authorisations = (uint)cpvAuths.Manager;
				opening.Invoke(form, new object[] { null, EventArgs.Empty });
				Assert.False(shown("tclUtility"));
				Assert.True(shown("remoteUnits"));
			});
		}

		[Fact]
		public void TclUtilityRunsACommandAndShowsAVariable()
		{
			FormMainTests.RunStart(FormMainTests.CopyAppFolder(), (uint)cpvAuths.Cat, form =>
			{
				Menu(form, "tclUtility");
				TclUtil util = FormMain.tclUtil;
				Assert.True(util.Visible);
				Find<ComboBox>(util, "commandCombo").Text = "set cardName {Lab card}";
				Press(util, "commandGo");
				Assert.Equal("Lab card", Find<TextBox>(util, "CommandResult").Text);
				Find<ComboBox>(util, "varCombo").Text = "cardName";
				Press(util, "varButton");
				Assert.StartsWith("Lab card\r\n*******", Find<TextBox>(util, "CommandResult").Text);
				util.Close();
				Assert.Null(FormMain.tclUtil);
			});
		}

		[Fact]
		public void TclUtilityCommandsAnswerFromTheCardOutsideATest()
		{
			string app = FormMainTests.CopyAppFolder();
			File.WriteAllText(Path.Combine(app, "readercollection.xml"), "<CardReaders><Reader index=\"1\" Selected=\"1\">1</Reader></CardReaders>");
			File.WriteAllText(Path.Combine(app, "card.xml"), "<cardsim><chip><atr><cold>3B6800000073C84013009000</cold></atr><application id='A0000000031010' select='hex'>"
				+ "<fci><prim><tag>84</tag><value>A0000000031010</value></prim></fci></application></chip></cardsim>");
			FormMainTests.RunStart(app, (uint)(cpvAuths.Cat | cpvAuths.CardSim), form =>
			{
				// the card loop is held, so the card is the utility's and no scenario starts on it
				form.suspendReaderPolling = true;
				((CSimReader)FormMain.cardReader[0]).InsertCard(Path.Combine(app, "card.xml"));
				Menu(form, "tclUtility");
				Find<ComboBox>(FormMain.tclUtil, "commandCombo").Text = "return \"[hexstring [reader activate]]|[hexstring [card Select [makebinary A0000000031010]]]\"";
				Press(FormMain.tclUtil, "commandGo");
				Assert.Equal("3B 68 00 00 00 73 C8 40 13 00 90 00 |6F 09 84 07 A0 00 00 00 03 10 10 90 00 ", Find<TextBox>(FormMain.tclUtil, "CommandResult").Text);
				FormMain.tclUtil.Close();
			});
		}

		[Fact]
		public void RemoteUnitShowsItsBatchesCardsAndUsageLog()
		{
			string app = FormMainTests.CopyAppFolder();
			// The second unit's data folder: its settings, one batch and one saved card.
			string remote = FormMainTests.CopyAppFolder();
			Directory.CreateDirectory(Path.Combine(remote, "batchdata"));
			File.WriteAllText(Path.Combine(remote, "batchdata", "batches.xml"), "<batches><batch name=\"Night run\" info1=\"Lot 7\" folder=\"batch00001\"/></batches>");
			UserLogin userlogin = FormMain.userlogin;
			try
			{
				FormMainTests.RunStart(app, (uint)cpvAuths.Manager, form =>
				{
					UserTests.Login();
					// Units added while the program runs; the second one's folders are missing.
					File.WriteAllText(Path.Combine(app, "RemoteInstallations.xml"), "<RemoteInstallations><Unit name=\"Lab 2\"><App>" + remote +
						"</App><MelveRel>" + remote + "\\SavedCards</MelveRel></Unit><Unit name=\"Lab 3\"><App>" + remote + "\\none</App><MelveRel/></Unit></RemoteInstallations>");
					Directory.CreateDirectory(Path.Combine(remote, "SavedCards"));
					CXmlCardDatabase db = new CXmlCardDatabase(remote + "\\SavedCards");
					db.AddGroup("General");
					db.AddCardToGroup("General", "4111111111111111", 45000.5, "Lot 7", "", "", "", "card0001.xml");
					db.Dispose();
					// A day of its usage log.
					string local = FormMain.m_sLogPath;
					FormMain.m_sLogPath = remote + "\\Log";
					new CEventLog(0).LogEvent(CEventLog.EventCode.ev_pass, "4111111111111111");
					FormMain.m_sLogPath = local;

					When<FormListSelect>(f =>
					{
						Assert.Equal(new[] { "Lab 2", "Lab 3" }, Find<ListBox>(f, "listBoxItems").Items.Cast<string>());
						Press(f, "okButton");
					});
					Menu(form, "selectRemoteUnit");
					Assert.True(form.currentRemoteUnit.active);

					When<FormBatchManager>(f =>
					{
						ListView batches = Find<ListView>(f, "listView1");
						Assert.Equal("Night run", batches.Items[0].Text);
						Assert.Equal("Lot 7", batches.Items[0].SubItems[1].Text);
						Assert.False(Find<Button>(f, "buttonNewBatch").Enabled);
						f.Close();
					});
					Menu(form, "remoteBatches");

					When<FormCardDatabase>(f =>
					{
						Assert.Equal("4111111111111111", Find<ListView>(f, "listViewCards").Items[0].Text);
						f.Close();
					});
					Menu(form, "remoteCardDatabase");

					string log = null;
					When<FormListSelect>(f => Press(f, "okButton"));
					When<FormTextViewer>(f =>
					{
						log = Find<TextBox>(f, "textBoxText").Text;
						f.Close();
					});
					Menu(form, "remoteUsageLog");
					Assert.Contains("Card passed: \"4111111111111111\"", log);
					Assert.DoesNotContain("Corruption", log);

					string said = null;
					When<FormListSelect>(f =>
					{
						Find<ListBox>(f, "listBoxItems").SelectedIndex = 1;
						Press(f, "okButton");
					});
					When(f => f.GetType().Name == "MessageBoxForm", f =>
					{
						said = f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
						Press(f, "OK");
					});
					Menu(form, "selectRemoteUnit");
					Assert.Equal("Remote Units: Cannot read the folders of the remote unit \"Lab 3\"", said);
					Assert.False(form.currentRemoteUnit.active);
				});
			}
			finally
			{
				FormMain.userlogin = userlogin;
				Directory.Delete(remote, true);
			}
		}

		[Fact]
		public void DesKeyFormatsAndKeyLists()
		{
			string app = ToolRunner.TempFolder();
			string saved = FormMain.m_sDesKeyPath;
			FormMain.m_sDesKeyPath = app;
			try
			{
				DesKeySet fallback = new DesKeySet();
				Assert.Equal(new[] { "DesKeyList.txt", "EracomKeyList.txt", "ThalesKeyList.txt" }, fallback.getKeyFileList());

				// DesKeyFiles.txt: "display-name file type" per line.
				File.WriteAllText(Path.Combine(app, "DesKeyFiles.txt"), "Software soft.txt 0\nHSM hsm.txt 1\n");
				DesKeySet keySet = new DesKeySet();
				Assert.Equal(new[] { "Software", "HSM" }, keySet.getKeyFileNames());
				Assert.Equal(new[] { "soft.txt", "hsm.txt" }, keySet.getKeyFileList());
				Assert.Equal(1, keySet.getKeyFileType(1));

				// Software keys are 16 or 32 hex digits; HSM key names are not checked.
				Assert.False(keySet.CheckKeyFormat(" 0123456789abcdef\r\n", 0));
				Assert.False(keySet.CheckKeyFormat("0123456789ABCDEF0123456789ABCDEF", 0));
				Assert.True(keySet.CheckKeyFormat("0123456789ABCDE", 0));
				Assert.True(keySet.CheckKeyFormat("0123456789ABCDEF01", 2));
				Assert.True(keySet.CheckKeyFormat("0123456789ABCDEG", 0));
				Assert.False(keySet.CheckKeyFormat("MK-AC/1", 1));

				// The title line, comments, blank lines and the BIN end line are not keys.
				string list = Path.Combine(app, "soft.txt");
				Assert.False(keySet.addSingleKey(list, "Mk-AC/1\r\n", new[] { "0123456789abcdef" }));
				Assert.True(keySet.addSingleKey(list, "Mk-AC/1", new[] { "FEDCBA9876543210" }));
				File.AppendAllText(list, "# comment\n\nBIN 4111\n");
				keySet.EditSingleKey(list, "7", new[] { "00000000000000000000000000000000" });
				Assert.Equal("Mk-AC/1\n7\n", keySet.getDesKeyIndices(list).Replace("\r", ""));
				Assert.Equal(new[] { "Mk-AC/1", "0123456789ABCDEF" }, keySet.GetSingleKey(list, "Mk-AC/1"));
				Assert.Empty(keySet.GetSingleKey(list, "9"));
				Assert.True(keySet.DeleteKey(list, "Mk-AC/1"));
				Assert.Equal("7\n", keySet.getDesKeyIndices(list).Replace("\r", ""));
				Assert.False(keySet.DeleteKey(Path.Combine(app, "none.txt"), "7"));
			}
			finally
			{
				FormMain.m_sDesKeyPath = saved;
				Directory.Delete(app, true);
			}
		}

		[Fact]
		public void CaKeyChecksAndMerge()
		{
			string dir = ToolRunner.TempFolder();
			Crypto crypt = new Crypto(Path.Combine(dir, "none.xml"));
			string mod = "00112233445566778899AABBCCDDEEFF";
			// The length in bytes or bits; a hex or decimal index of 1 to 255; a 5-byte RID; a
			// 1 to 3 byte exponent.
			Assert.Equal(Crypto.KeyResult.KEY_OK, crypt.ImportPublicKey("A000000004", "0xF1", mod, "03", 128, "1230", false));
			Assert.Equal(Crypto.KeyResult.KEY_OK, crypt.ImportPublicKey("A000000004", "5", mod, "01 00 01", 16, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_DUPLICATED, crypt.ImportPublicKey("A000000004", "241", mod, "03", 16, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_BAD_LENGTH, crypt.ImportPublicKey("A000000004", "6", mod, "03", 15, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_NO_RID, crypt.ImportPublicKey("A0000000", "6", mod, "03", 16, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_NO_INDEX, crypt.ImportPublicKey("A000000004", "0x00", mod, "03", 16, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_BAD_INDEX, crypt.ImportPublicKey("A000000004", "256", mod, "03", 16, "", false));
			Assert.Equal(Crypto.KeyResult.KEY_BAD_EXPONENT, crypt.ImportPublicKey("A000000004", "6", mod, "01000001", 16, "", false));
			Assert.True(crypt.Altered());
			crypt.SavePublicKeys(Path.Combine(dir, "a.xml"));
			Assert.False(crypt.Altered());

			// Merge adds new indexes and takes a later expiry of a key already held.
			Crypto other = new Crypto(Path.Combine(dir, "none.xml"));
			other.ImportPublicKey("A000000004", "0xF1", mod, "03", 16, "1231", false);
			other.ImportPublicKey("A000000004", "7", mod, "03", 16, "", false);
			other.SavePublicKeys(Path.Combine(dir, "b.xml"));
			Assert.Equal(2, crypt.pubKeys.Merge(Path.Combine(dir, "b.xml")));
			Assert.Equal("1231", crypt.pubKeys.GetKeyDate("A000000004", "241"));
			Assert.NotNull(crypt.pubKeys.GetKey(new byte[] { 0xA0, 0, 0, 0, 4 }, 7));
			Assert.NotNull(crypt.pubKeys.GetKey(new byte[] { 0xA0, 0, 0, 0, 4 }, 5));
			Directory.Delete(dir, true);
		}
	}
}
