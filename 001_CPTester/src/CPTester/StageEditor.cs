using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// Edits one test stage: a tab per page of the script's editor layout with one EditorControl
	/// per item, a LoopPage or NotePage where the page's type attribute is "loop" or "note". The
	/// values live in Tcl variables: the stage's criteria script sets them before the controls are
	/// built, and Save writes the controls' set commands back as the new criteria script.
	/// </summary>
	public partial class StageEditor : Form
	{
		private StageDefinition stage;
		private List<EditorControl> editors = new List<EditorControl>();
		private LoopPage loopPage;
		private NotePage notePage;
		private List<string[]> printLines;
		private int printIndex;

		public StageEditor(StageDefinition stageDef)
		{
			InitializeComponent();
			stage = stageDef;
			Text = stage.name;
			buttonSave.Enabled = !stage.readOnly;

			// Variables left by another stage must not show up as this stage's values.
			StageDefinition.RunZapList(stage.testScript);
			FormMain.tcl.Command("if [info exists loopDefine] { unset loopDefine }");
			FormMain.tcl.Command(stage.criteriaScript);

			XmlDocument layout = new XmlDocument();
			layout.Load(FormMain.m_sTclPath + "\\" + stage.editor);
			foreach (XmlNode page in layout.DocumentElement.SelectNodes("page"))
			{
				if (!Permitted(page))
				{
					continue;
				}
				string type = ((XmlElement)page).GetAttribute("type");
				XmlNodeList inner = page.SelectNodes("innerpage");
				if (type == "loop")
				{
					loopPage = new LoopPage(AddTab(Title(page)));
				}
				else if (type == "note")
				{
					notePage = new NotePage(AddTab(Title(page)), stage.displayNote);
				}
				else if (inner.Count == 0)
				{
					AddItems(page, AddTab(Title(page)));
				}
				else
				{
					// Inner pages get a tab each, named after their page.
					foreach (XmlNode innerPage in inner)
					{
						AddItems(innerPage, AddTab(Title(page) + " - " + Title(innerPage)));
					}
				}
			}
		}

		/// <summary>
		/// Asks for the primary script of a new stage (FormScriptFinder lists the scripts whose
		/// first line is #&lt;TERMINAL&gt; or #&lt;ANAL&gt;) and makes the stage; null when cancelled.
		/// </summary>
		public static StageDefinition NewStage(StageDefinition.StageType type)
		{
			FormScriptFinder finder = new FormScriptFinder(type == StageDefinition.StageType.Analyse ? "ANAL" : "TERMINAL");
			if (finder.ShowDialog() != DialogResult.OK)
			{
				return null;
			}
			string[] script = finder.GetSelectedScript().Split('|');
			return new StageDefinition(type, script[0], script[1]);
		}

		/// <summary>
		/// "Tag:9F35" becomes "9F35 " and the text after the tag in scripts\entags.txt, "Tcl:KEY"
		/// the text after the key in scripts\engenmsg.txt; any other text, or one not found, is
		/// returned as it is.
		/// </summary>
		public static string LoadMessage(string text)
		{
			bool tag = text.StartsWith("Tag:");
			string file = FormMain.m_sTclPath + (tag ? "\\entags.txt" : "\\engenmsg.txt");
			if ((tag || text.StartsWith("Tcl:")) && File.Exists(file))
			{
				string key = text.Substring(4);
				foreach (string line in File.ReadAllLines(file))
				{
					if (line.StartsWith(key))
					{
						// Three separator characters follow a tag, one follows a message key.
						return tag ? key + " " + line.Substring(key.Length + 3) : line.Substring(key.Length + 1);
					}
				}
			}
			return text;
		}

		private static string Title(XmlNode page)
		{
			XmlNode title = page.SelectSingleNode("title");
			return title == null ? "" : LoadMessage(title.InnerText);
		}

		/// <summary>
		/// Pages and items marked HOST, CL or CAT need the host simulator, contactless or CAT licence.
		/// </summary>
		private static bool Permitted(XmlNode node)
		{
			switch (((XmlElement)node).GetAttribute("permission"))
			{
				case "HOST":
					return Permissions.Authorised("CE_HOST_SIM") != 0;
				case "CL":
					return Permissions.Authorised("CE_CONTACTLESS") != 0;
				case "CAT":
					return Permissions.Authorised("CE_CAT") != 0;
			}
			return true;
		}

		private TabPage AddTab(string title)
		{
			TabPage tab = new TabPage(title);
			tab.AutoScroll = true;
			tabControlPages.TabPages.Add(tab);
			// The controls are placed from the page's width, so it takes its size now.
			tab.Size = tabControlPages.DisplayRectangle.Size;
			return tab;
		}

		private void AddItems(XmlNode page, TabPage tab)
		{
			int level = 10;
			foreach (XmlNode item in page.SelectNodes("item"))
			{
				if (Permitted(item))
				{
					EditorControl editor = new EditorControl(item, tab, level, FormMain.m_sTclPath + "\\", toolTip1, stage.editor, false);
					editors.Add(editor);
					level += 20 * editor.lines + 8;
				}
			}
		}

		/// <summary>
		/// The Tcl that sets the variables to the values now shown.
		/// </summary>
		private string Criteria()
		{
			string criteria = "";
			foreach (EditorControl editor in editors)
			{
				string line = editor.OutputString();
				if (line.Length > 0)
				{
					criteria += line + "\n";
				}
			}
			return loopPage == null ? criteria : criteria + loopPage.CreateScript();
		}

		/// <summary>
		/// Writes the stage file; the previous criteria script is kept as its backup.
		/// </summary>
		public void Save(string path)
		{
			stage.formerCriteria = stage.criteriaScript;
			stage.criteriaScript = Criteria();
			if (notePage != null)
			{
				stage.displayNote = notePage.GetText();
			}

			XmlDocument xdoc = new XmlDocument();
			xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", null, null));
			XmlElement root = xdoc.CreateElement("cpt_test_stage");
			xdoc.AppendChild(root);
			AddElement(root, "type", stage.type == StageDefinition.StageType.Analyse ? "A" : "G");
			if (stage.type == StageDefinition.StageType.Terminal)
			{
				AddElement(root, "reader", stage.cardReader.ToString()).SetAttribute("alternate", stage.alternateReaders.ToString());
			}
			AddElement(root, "script", stage.testScript);
			AddElement(root, "editor", stage.editor);
			AddElement(root, "tcl", stage.criteriaScript);
			AddElement(root, "note", FormMain.ConvertStringForXML(stage.displayNote, false));
			AddElement(root, "backup", stage.formerCriteria);
			xdoc.Save(path);

			stage.path = path;
			stage.name = ProfileDefinition.GetProfileNameFromPath(path);
			Text = stage.name;
		}

		private static XmlElement AddElement(XmlElement parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			element.InnerText = text;
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// The lines StagePrintData gives for the values now shown: title, layout name, then each
		/// page's title and its legend and value pairs.
		/// </summary>
		public List<string[]> PrintLines()
		{
			string saved = stage.criteriaScript;
			stage.criteriaScript = Criteria();
			StagePrintData data = new StagePrintData(stage);
			stage.criteriaScript = saved;

			List<string[]> lines = new List<string[]>();
			lines.Add(new string[] { data.mainTitle, stage.name });
			lines.Add(new string[] { data.name, "" });
			foreach (System.Collections.ArrayList page in data.pageList)
			{
				lines.Add(new string[] { "", "" });
				foreach (string line in page)
				{
					lines.Add((line + "|").Split('|'));
				}
			}
			return lines;
		}

		private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
		{
			float y = e.MarginBounds.Top;
			float height = Font.GetHeight(e.Graphics) + 4;
			for (; printIndex < printLines.Count && y + height < e.MarginBounds.Bottom; printIndex++, y += height)
			{
				e.Graphics.DrawString(printLines[printIndex][0], Font, Brushes.Black, e.MarginBounds.Left, y);
				e.Graphics.DrawString(printLines[printIndex][1], Font, Brushes.Black, e.MarginBounds.Left + e.MarginBounds.Width / 2, y);
			}
			e.HasMorePages = printIndex < printLines.Count;
		}

		private void buttonPrint_Click(object sender, EventArgs e)
		{
			printDialog1.Document = printDocument1;
			if (printDialog1.ShowDialog() == DialogResult.OK)
			{
				printLines = PrintLines();
				printIndex = 0;
				printDocument1.Print();
			}
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			string path = stage.path;
			if (string.IsNullOrEmpty(path))
			{
				bool analyser = stage.type == StageDefinition.StageType.Analyse;
				ProfileLoader loader = new ProfileLoader(analyser ? ".xra" : ".xrt", analyser ? "Save Analyser Stage" : "Save Terminal Stage", stage.name);
				if (loader.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				path = loader.GetSelectedFile();
			}
			Save(path);
			DialogResult = DialogResult.OK;
		}
	}
}
