// Scenarios and stages: the stage and scenario editors, one-file export and import, backup and
// restore, version 2 import, the scenario history on PostgreSQL, and the rules they rest on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class ProfileTests : IDisposable
	{
		readonly Dictionary<FieldInfo, object> saved = new Dictionary<FieldInfo, object>();
		readonly string dir, root;
		// The history database outlives the test, so each test's scenarios get a folder of their own.
		readonly string demo = "Demo" + Guid.NewGuid().ToString("N");
		readonly FormMain main;
		readonly string cwd = Directory.GetCurrentDirectory();

		// The program started behind the licence check on a copy of its data, with a scenario root
		// of the test's own and in its scripts a terminal script whose editor layout has a Decimal
		// and a Check item and a note page, and its clear script.
		public ProfileTests()
		{
			foreach (FieldInfo f in typeof(FormMain).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => !f.IsLiteral && !f.IsInitOnly))
				saved[f] = f.GetValue(null);
			dir = FormMainTests.CopyAppFolder();
			root = dir + "\\LocalProfiles";
			foreach (string sub in new[] { "Profiles\\" + demo, "Terminals", "Analysers" })
				Directory.CreateDirectory(root + "\\" + sub);
			File.WriteAllText(dir + "/genset.xml", "<CPTSettings><DEFAULT_PROFILE_SETTINGS><defaultprofiledirectory>" + root
				+ "</defaultprofiledirectory></DEFAULT_PROFILE_SETTINGS></CPTSettings>");
			File.WriteAllText(dir + "/scripts/tst.tcl", "#<TERMINAL>Test</TERMINAL>\n#<EDIT>tst.xml</EDIT>\nset ran \"[lindex $amount 1] [lindex $cda 1]\"\n");
			File.WriteAllText(dir + "/scripts/cleartst.tcl", "set amount [list D \"100\"]\nset cda \"C 0\"\n");
			File.WriteAllText(dir + "/scripts/tst.xml", "<editor>\n<header><name>Test</name><zap>amount cda</zap></header>\n<page><title>Amounts</title>\n"
				+ "<item><legend>Tag:9F02</legend><tclVar>amount</tclVar><type>Decimal</type><width>8</width></item>\n"
				+ "<item><legend>Tcl:DOCDA</legend><tclVar>cda</tclVar><type>Check</type></item>\n</page>\n"
				+ "<page type=\"note\"><title>Notes</title></page>\n</editor>");

			main = new FormMain(dir);
			main.StartMainWindow();
			FormMain.m_sDefaultValuesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultvalues.txt");
			FormMain.peventLog = new ProfileEventLog(0);
		}

		public void Dispose()
		{
			main.Dispose();
			foreach (var f in saved)
				f.Key.SetValue(null, f.Value);
			Directory.SetCurrentDirectory(cwd);
			Directory.Delete(dir, true);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		static void Click(Form form, string button)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<Button>(form, button), new object[] { EventArgs.Empty });
		}

		// Answers the next modal dialog that matches: acts on it, then closes it with the result.
		static void Answer(Func<Form, bool> which, Action<Form> act, DialogResult result)
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(which);
				if (form != null)
				{
					timer.Dispose();
					act(form);
					form.DialogResult = result;
				}
			};
			timer.Start();
		}

		static void Enter(string text)
		{
			Answer(f => f is FormTextEntry, f => ((FormTextEntry)f).SetText(text), DialogResult.OK);
		}

		static void Confirm(DialogResult result)
		{
			Answer(f => f.GetType().Name == "MessageBoxForm", f => { }, result);
		}

		// Runs a ProfileLoader context menu entry on the node with this text.
		static void Menu(ProfileLoader loader, string node, string entry)
		{
			TreeView tree = Find<TreeView>(loader, "treeView1");
			tree.SelectedNode = Nodes(tree.Nodes).First(n => n.Text == node);
			typeof(ProfileLoader).GetMethod(entry + "ToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loader, new object[] { null, EventArgs.Empty });
		}

		static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
		}

		// The user logged on and the grade's permission string: every right, then optionally P and
		// an access code.
		static void SetUserPermissions(string suffix)
		{
			UserLogin login = UserTests.Login();
			login.SetPermision(login.GetCurrentUserLevel(), new string('1', (int)Permissions.Perms.MAX_PERMISSIONS) + suffix);
		}

		// A stage made in the stage editor, saved, then run: its criteria set the values the
		// script reads.
		string MakeTerminalStage(string amount)
		{
			StageEditor editor = new StageEditor(new StageDefinition(StageDefinition.StageType.Terminal, "tst.tcl", "tst.xml"));
			Find<TextBox>(editor, "TextBox").Text = amount;
			Find<CheckBox>(editor, "CheckBox").Checked = true;
			Find<TextBox>(editor, "DisplayNotes").Text = "<show>Swipe first";
			editor.Save(root + "\\Terminals\\T1.xrt");
			return root + "\\Terminals\\T1.xrt";
		}

		[Fact]
		public void StageEditorSavesSettingsThatReachTheRun()
		{
			StageEditor editor = new StageEditor(new StageDefinition(StageDefinition.StageType.Terminal, "tst.tcl", "tst.xml"));
			// A new stage starts from its clear script; Tag: and Tcl: legends come from the shipped texts.
			Assert.Equal("100", Find<TextBox>(editor, "TextBox").Text);
			Assert.Contains(editor.Controls.Find("tabControlPages", true)[0].Controls[0].Controls.OfType<Label>(), l => l.Text == "9F02 Amount, Authorised");
			Assert.Contains(editor.Controls.Find("tabControlPages", true)[0].Controls[0].Controls.OfType<Label>(), l => l.Text == "Perform CDA");

			string path = MakeTerminalStage("250");
			StageDefinition stage = new StageDefinition(path);
			Assert.Equal("<show>Swipe first", stage.displayNote);
			Assert.Equal("source [scriptpath cleartst.tcl ]", stage.formerCriteria);
			FormMain.tcl.Command("unset amount cda");
			FormMain.tcl.Command(stage.criteriaScript);
			FormMain.tcl.RunScript(FormMain.m_sTclPath + "\\" + stage.testScript);
			Assert.Equal("250 1", FormMain.tcl.GetVar("ran"));

			// Printing lists each legend with its value (no printer here, so what would be printed).
			editor = new StageEditor(stage);
			Assert.Contains(editor.PrintLines(), l => l[0] == "9F02 Amount, Authorised" && l[1] == "250");
			Assert.Contains(editor.PrintLines(), l => l[0] == "Perform CDA" && l[1] == "Yes");

			// A layout in a folder of the scripts has its tables there; a selection of -1 prints blank
			Directory.CreateDirectory(dir + "/scripts/sub");
			File.WriteAllText(dir + "/scripts/sub/codes.txt", "01 First\n02 Second\nEND\n");
			File.WriteAllText(dir + "/scripts/sub/tbl.xml", "<editor><header><name>Tables</name></header><page><title>Codes</title>\n"
				+ "<item><legend>Code</legend><tclVar>code</tclVar><type>List</type><table>codes.txt</table></item>\n"
				+ "<item><legend>Pick</legend><tclVar>pick</tclVar><type>Selection</type><choices>a|b</choices></item>\n</page></editor>");
			stage = new StageDefinition(StageDefinition.StageType.Terminal, "tst.tcl", "sub\\tbl.xml");
			stage.criteriaScript = "set code {L 02}; set pick {S -1}";
			Assert.Equal(new[] { "Codes", "Code|02 Second", "Pick|" }, ((System.Collections.ArrayList)new StagePrintData(stage).pageList[0]).Cast<string>());
		}

		[Fact]
		public void ScenarioEditorBuildsSavesAndReordersStages()
		{
			string terminal = MakeTerminalStage("250");
			string analyser = root + "\\Analysers\\A1.xra";
			File.WriteAllText(analyser, "<?xml version=\"1.0\" ?>\n<cpt_test_stage><type>A</type><script>tst.tcl</script><editor>tst.xml</editor><tcl>set cda \"C 1\"</tcl></cpt_test_stage>");
			string path = root + "\\Profiles\\" + demo + "\\S1.xrm";

			FormProfileEditor editor = new FormProfileEditor(null, true);
			editor.AddStage(terminal);
			editor.AddStage(analyser);
			Find<ComboBox>(editor, "comboBoxMode").SelectedIndex = (int)ProfileDefinition.SequenceMode.StopOnFail;
			Find<TextBox>(editor, "textBoxNotes").Text = "Lab & <desk> 2";
			editor.Save(path);

			ProfileDefinition profile = new ProfileDefinition(path);
			Assert.Equal(new[] { "T1.xrt", "A1.xra" }, profile.sequence.Cast<string>().Select(Path.GetFileName));
			Assert.Equal(ProfileDefinition.SequenceMode.StopOnFail, profile.mode);
			Assert.Equal("Lab & <desk> 2", profile.notes);
			Assert.Contains("<![CDATA[T1.xrt]]>", File.ReadAllText(path));

			// Reopened: the analyser moves up, then, still selected, is removed.
			editor = new FormProfileEditor(path, true);
			Find<ListBox>(editor, "listBoxStages").SelectedIndex = 1;
			Click(editor, "buttonUp");
			editor.Save(path);
			Assert.Equal(new[] { "A1.xra", "T1.xrt" }, new ProfileDefinition(path).sequence.Cast<string>().Select(Path.GetFileName));
			Click(editor, "buttonRemove");
			editor.Save(path);
			Assert.Equal(new[] { "T1.xrt" }, new ProfileDefinition(path).sequence.Cast<string>().Select(Path.GetFileName));

			// The history holds the creation, the mode change and the saves.
			string history = FormMain.peventLog.GetLogForProfile(demo + "\\S1");
			Assert.Equal(4, history.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
			Assert.Contains("StopOnFail", history);
		}

		[Fact]
		public void ScenarioExportsToOneFileAndImportsBack()
		{
			FormProfileEditor editor = new FormProfileEditor(null, true);
			editor.AddStage(MakeTerminalStage("250"));
			editor.Save(root + "\\Profiles\\" + demo + "\\S1.xrm");
			main.currentProfile = root + "\\Profiles\\" + demo + "\\S1.xrm";
			main.ExportScenario(dir + "/S1.xml");

			string imported = main.ImportScenario(dir + "/S1.xml");
			Assert.Equal(root + "\\Profiles\\Imported Scenarios\\S1.xrm", imported);
			ProfileDefinition profile = new ProfileDefinition(imported);
			Assert.Equal(root + "\\Terminals\\Imported Scenarios\\T1.xrt", (string)profile.sequence[0]);
			Assert.Equal(new StageDefinition(root + "\\Terminals\\T1.xrt").criteriaScript, new StageDefinition((string)profile.sequence[0]).criteriaScript);
		}

		[Fact]
		public void BackupAndRestoreBringADeletedScenarioBack()
		{
			File.WriteAllText(root + "\\Profiles\\" + demo + "\\S2.xrm", "<cpt_profile><mode>2</mode></cpt_profile>");
			main.BackupScenarios(dir + "/backup.zip");
			File.Delete(root + "\\Profiles\\" + demo + "\\S2.xrm");
			main.RestoreScenarios(dir + "/backup.zip");
			Assert.Equal(ProfileDefinition.SequenceMode.StopOnPass, new ProfileDefinition(root + "\\Profiles\\" + demo + "\\S2.xrm").mode);
		}

		[Fact]
		public void Version2ProfileBecomesScenarioAndStage()
		{
			File.WriteAllText(dir + "/old.txt", "tst.tcl\n#<Old Visa>\nset amount [list D \"75\"]\nset cda \"C 1\"\n");
			Assert.Equal("V2 Imports\\Old Visa", main.ImportV2Profile(dir + "/old.txt"));
			ProfileDefinition profile = new ProfileDefinition(root + "\\Profiles\\V2 Imports\\Old Visa.xrm");
			StageDefinition stage = new StageDefinition((string)profile.sequence[0]);
			Assert.Equal("tst.tcl", stage.testScript);
			FormMain.tcl.Command("unset amount cda");
			FormMain.tcl.Command(stage.criteriaScript);
			Assert.Equal("D 75", FormMain.tcl.GetVar("amount"));
		}

		// The main window's load, new and save-as entries: the scenario picked in ProfileLoader, or
		// saved from the scenario editor, becomes current, named in the banner and genset, and its
		// history records the choice.
		[Fact]
		public void LoadNewAndSaveAsMakeTheScenarioCurrent()
		{
			SetUserPermissions("");
			string folder = root + "\\Profiles\\" + demo;
			File.WriteAllText(folder + "\\S.xrm", "<cpt_profile><mode>1</mode></cpt_profile>");
			Answer(f => f is ProfileLoader, f =>
			{
				TreeView tree = Find<TreeView>(f, "treeView1");
				tree.SelectedNode = Nodes(tree.Nodes).First(n => n.Text == "S");
				Click(f, "okButton");
			}, DialogResult.OK);
			Current("loadScenario", demo + "\\S");
			Answer(f => f is FormProfileEditor, f => ((FormProfileEditor)f).Save(folder + "\\N.xrm"), DialogResult.OK);
			Current("newScenario", demo + "\\N");
			Answer(f => f is FormProfileEditor, f => ((FormProfileEditor)f).Save(folder + "\\M.xrm"), DialogResult.OK);
			Current("editScenario", demo + "\\M");
		}

		// Runs the main window's entry; the scenario of that name is then the current one.
		void Current(string entry, string name)
		{
			typeof(FormMain).GetMethod(entry + "ToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });
			Assert.Equal(name, ProfileDefinition.GetProfileNameFromPath(main.currentProfile));
			Assert.Equal(name, FormMain.summary.heading[0]);
			Assert.Equal(main.currentProfile, FormMain.mGenSetAccess.GetDefaultProfile());
			Assert.Contains("Scenario loaded:", FormMain.peventLog.GetLogForProfile(name));
		}

		[Fact]
		public void ProfileLoaderMakesCopiesRenamesAndDeletes()
		{
			SetUserPermissions("");
			string folder = root + "\\Profiles\\" + demo;
			File.WriteAllText(folder + "\\S.xrm", "<cpt_profile><mode>1</mode></cpt_profile>");
			Directory.CreateDirectory(folder + "\\Empty");
			ProfileLoader loader = new ProfileLoader(".xrm", "Scenarios", null);

			Enter("Lab");
			Menu(loader, demo, "newFolder");
			Menu(loader, "S", "copy");
			Enter("Copy/1");
			Menu(loader, "Lab", "paste");
			Assert.Equal(ProfileDefinition.SequenceMode.StopOnFail, new ProfileDefinition(folder + "\\Lab\\Copy$1.xrm").mode);

			Enter("Renamed");
			Menu(loader, "Copy/1", "rename");
			Assert.Equal(new[] { "Renamed.xrm" }, Directory.GetFiles(folder + "\\Lab").Select(Path.GetFileName));

			// A folder that holds anything stays; an empty one goes once confirmed.
			Confirm(DialogResult.OK);
			Menu(loader, "Lab", "delete");
			Confirm(DialogResult.OK);
			Menu(loader, "Empty", "delete");
			Assert.True(Directory.Exists(folder + "\\Lab"));
			Assert.False(Directory.Exists(folder + "\\Empty"));

			// The root folder is not offered for delete, cut or an access code
			TreeView tree = Find<TreeView>(loader, "treeView1");
			tree.SelectedNode = tree.Nodes[0];
			typeof(ProfileLoader).GetMethod("contextMenuStrip1_Opening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loader, new object[] { null, new CancelEventArgs() });
			ToolStripItemCollection items = ((ContextMenuStrip)typeof(ProfileLoader).GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loader)).Items;
			Assert.Equal(new[] { false, false, false }, new[] { items[1].Enabled, items[2].Enabled, items[5].Enabled });
		}

		[Fact]
		public void ProfileLoaderMovesStageFolderAndItsReferences()
		{
			SetUserPermissions("");
			Directory.CreateDirectory(root + "\\Terminals\\A");
			Directory.CreateDirectory(root + "\\Terminals\\B");
			File.WriteAllText(root + "\\Terminals\\A\\pay.xrt", "<cpt_test_stage/>");
			string profile = root + "\\Profiles\\" + demo + "\\S.xrm";
			File.WriteAllText(profile, "<cpt_profile>\n<mode>0</mode>\n<stage><![CDATA[A\\pay.xrt]]></stage>\n</cpt_profile>\n");
			ProfileLoader loader = new ProfileLoader(".xrt", "Terminals", null);
			Menu(loader, "A", "moveCut");
			Menu(loader, "B", "paste");
			Assert.True(File.Exists(root + "\\Terminals\\B\\A\\pay.xrt"));
			Assert.Contains("<![CDATA[B\\A\\pay.xrt]]>", File.ReadAllText(profile));

			// A folder can't go into its own subfolder: that is reported and nothing moves
			Confirm(DialogResult.OK);
			Menu(loader, "B", "moveCut");
			Menu(loader, "A", "paste");
			Assert.True(File.Exists(root + "\\Terminals\\B\\A\\pay.xrt"));
		}

		// A folder's access code shows in the tree; a grade ending P<code> sees only that folder.
		[Fact]
		public void ProfileLoaderAccessCodeConfinesGrade()
		{
			SetUserPermissions("");
			ProfileLoader loader = new ProfileLoader(".xrm", "Scenarios", null);
			Enter("LAB");
			Menu(loader, demo, "assignAccessCode");
			Assert.Contains(Nodes(Find<TreeView>(loader, "treeView1").Nodes), n => n.Text == demo + " (LAB)");

			SetUserPermissions("PLAB");
			TreeView tree = Find<TreeView>(new ProfileLoader(".xrm", "Scenarios", null), "treeView1");
			Assert.Equal(new DirectoryInfo(root + "\\Profiles\\" + demo).FullName, ((DirectoryInfo)tree.Nodes[0].Tag).FullName);

			Menu(loader, demo + " (LAB)", "removeAccessCode");
			Assert.Empty(FormMain.mGenSetAccess.GetProfileAccessCodes());
		}

		// Moving a stage rewrites exactly that stage's references, in Profiles and its subfolders.
		[Fact]
		public void StageMoveRewritesProfilePaths()
		{
			Directory.CreateDirectory(root + "\\Terminals\\A");
			string profile = root + "\\Profiles\\" + demo + "\\S3.xrm";
			File.WriteAllText(profile, "<cpt_profile>\n<mode>0</mode>\n<stage><![CDATA[A\\pay.xrt]]></stage>\n<stage><![CDATA[pay.xrt]]></stage>\n<stage><![CDATA[B\\A\\pay.xrt]]></stage>\n</cpt_profile>\n");
			DirectoryInfo terminals = new DirectoryInfo(root + "\\Terminals");
			FormProfileEditor.ModifyStagePath(terminals, terminals.FullName + "/A\\pay.xrt", terminals.FullName + "/C\\pay.xrt", false);
			Assert.Contains("[A\\pay.xrt]", File.ReadAllText(profile));
			FormProfileEditor.ModifyStagePath(terminals, terminals.FullName + "/A\\pay.xrt", terminals.FullName + "/C\\pay.xrt", true);
			Assert.Equal("<cpt_profile>\n<mode>0</mode>\n<stage><![CDATA[C\\pay.xrt]]></stage>\n<stage><![CDATA[pay.xrt]]></stage>\n<stage><![CDATA[B\\A\\pay.xrt]]></stage>\n</cpt_profile>\n",
				File.ReadAllText(profile).Replace("\r", ""));
		}

		// A folder takes one code and a code one folder; codes live in genset.
		[Fact]
		public void AccessCodesMapFoldersBothWays()
		{
			DirectoryInfo folder = new DirectoryInfo(root + "\\Profiles\\" + demo);
			accessList access = new accessList(root + "\\Profiles");
			access.AddCode("LAB", folder);
			access = new accessList(root + "\\Profiles");
			Assert.Equal(folder.FullName, access.GetDirFromCode("LAB").FullName);
			Assert.Equal("LAB", access.GetCodeFromFullPath(folder.FullName));
			Assert.Equal(accessList.Duplications.Both, access.CheckDuplication("LAB", folder));
			Assert.Equal(accessList.Duplications.Directory, access.CheckDuplication("XY", folder));
			Assert.Equal(accessList.Duplications.Code, access.CheckDuplication("LAB", new DirectoryInfo(root + "\\Profiles")));
			access.RemoveCode(folder);
			Assert.Null(new accessList(root + "\\Profiles").GetDirFromCode("LAB"));
		}

		// Each nibble is four check boxes, b8 first; an undecided bit makes its nibble X.
		[Fact]
		public void BitFieldEditsHexBitByBit()
		{
			XmlDocument def = new XmlDocument();
			def.LoadXml("<detail><byte><bit>Manual key entry</bit><bit>Magnetic stripe</bit></byte><byte/></detail>");
			FormBitField form = new FormBitField("9F33", def.DocumentElement, "8X01", true);
			CheckBox[] bits = form.Controls.Find("panelBits", false)[0].Controls.OfType<CheckBox>().ToArray();
			Assert.Equal(16, bits.Length);
			Assert.Equal("b7  Magnetic stripe", bits[1].Text);
			Assert.Equal("8X01", form.GetHex());
			bits[1].Checked = true;
			foreach (CheckBox bit in bits.Skip(4).Take(4))
				bit.CheckState = CheckState.Unchecked;
			Assert.Equal("C001", form.GetHex());
		}

		// The history's own SQL on PostgreSQL: rows in, rows read back per scenario, old rows purged.
		[Fact]
		public void HistoryWritesReadsAndPurgesOnPostgreSql()
		{
			string name = "Hist" + Guid.NewGuid().ToString("N");
			FormMain.peventLog.LogEvent(ProfileEventLog.EventCode.ev_save, name, "saved once");
			using (OdbcConnection db = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=x;Uid=Admin;Pwd=;"))
			{
				db.Open();
				OdbcCommand old = new OdbcCommand("INSERT INTO ProfileEventLog VALUES (?, ?, 6, 'too old')", db);
				old.Parameters.AddWithValue("?", name);
				old.Parameters.AddWithValue("?", DateTime.Today.AddDays(-40).AddHours(13).AddMinutes(48));
				old.ExecuteNonQuery();
			}
			string history = FormMain.peventLog.GetLogForProfile(name);
			Assert.Contains("saved once", history);
			// Times on the 24-hour clock.
			Assert.Contains("13:48 Scenario created: too old", history);
			Assert.Equal("", FormMain.peventLog.GetLogForProfile("no " + name));

			new ProfileEventLog(30);
			history = FormMain.peventLog.GetLogForProfile(name);
			Assert.Contains("saved once", history);
			Assert.DoesNotContain("too old", history);
		}
	}
}
