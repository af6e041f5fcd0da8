/*
 * Holds one test profile: an ordered list of stages plus scripts, livery, embossing colour,
 * auto-selection rules and notes, read from and written to an XML document rooted at cpt_profile.
 * The path constructor calls LoadLocal for paths containing "batchdata" and Load otherwise. Load
 * resolves stage names against the default profile directory (or the temporary profile folder),
 * while LoadLocal resolves them beside the profile file itself. Save and SaveLocal write the same
 * element layout back and move autoSelections into a companion .csv next to the output file, and
 * Export wraps SaveLocal plus each stage file's text in one cpt_profile_export document. Static
 * helpers build a throwaway instance from a path to answer single questions, and convert between
 * profile names and file paths.
 */
using System;
using System.Collections;
using System.IO;

using System.Drawing;
using System.Windows.Forms;

using System.Text;
using System.Xml;

namespace CPTester
{
  public class ProfileDefinition
	{
		// Flags of autoSelectionMatch (<AutoSelectMatch> in the profile).
		public static class MatchingMode
		{
			public const int MatchBINOnly = 0;
			public const int MatchRegularExpression = 1;
			public const int MatchResponseToData = 2;
		}

		/// <summary>
		/// Stored in the mode element as its integer value and cast straight back on load, so
		/// AlwaysComplete is 0 and VEPAR is 6; reordering members changes the meaning of saved
		/// profiles.
		/// </summary>
		public enum SequenceMode
		{
			AlwaysComplete,
			StopOnFail,
			StopOnPass,
			AutoSelect,
			CPV, GPR, VEPAR
		}

    public String name;
    public String livery;
    public SequenceMode mode;
    public String selectAction;
    /// <summary>
    /// Each entry is either a full stage file path or, for an inline stage, the inner XML of its
    /// stage element, which starts with "&lt;" as SaveLocal checks.
    /// </summary>
    public ArrayList sequence;
    public string preScript;
    public string postScript;
    public Color embossingColour;
    /// <summary>
    /// Entries are pipe-joined strings, "bin|scenario" or "bin|scenario|note"; CSV lines are stored
    /// with their commas turned into pipes.
    /// </summary>
    public ArrayList autoSelections;
    public string autoSelectionScript;
    /// <summary>
    /// Only 0 or 1 after loading, since any text other than "1" maps to 0.
    /// </summary>
    public int autoSelectionReader;
    public bool readOnly;
    public string comment;
    public string autoSelectionTag;
    public string autoSelectionAID;
    /// <summary>
    /// Holds one of the MatchingMode constants; unparsable text falls back to 0.
    /// </summary>
    public int autoSelectionMatch;
    public string notes;
    /// <summary>
    /// Directory of the loaded profile path, used to find the AutoSelectCsv file; it stays null
    /// when Load(XmlNode) runs on a new instance, so the CSV name is then used as given.
    /// </summary>
    public string foldername;
    public bool autoIsByChip;
		
    /// <summary>
    /// Empty profile; foldername and autoIsByChip keep their field defaults of null and false.
    /// </summary>
    public ProfileDefinition()
		{
      name = String.Empty;
      livery = String.Empty;
      mode = SequenceMode.AlwaysComplete;
      sequence = new ArrayList();
      autoSelections = new ArrayList();

      selectAction = String.Empty;
      preScript = String.Empty;
      postScript = String.Empty;
      embossingColour = Color.Gray;
			readOnly = false;
      comment = String.Empty;
      autoSelectionScript = String.Empty;
			autoSelectionReader = 0;
			autoSelectionAID = "";
			autoSelectionTag = "";
			autoSelectionMatch = 0;
      notes = "";
    }

    /// <summary>
    /// Same defaults as the empty profile except readOnly and notes, which the loaders set or leave
    /// at field defaults; LoadLocal needs an existing file, while Load also accepts raw XML text in
    /// pathName.
    /// </summary>
    public ProfileDefinition(String pathName)
    {
      name = String.Empty;
      livery = String.Empty;
      mode = SequenceMode.AlwaysComplete;
      sequence = new ArrayList();
      autoSelections = new ArrayList();

      selectAction = String.Empty;
      preScript = String.Empty;
      postScript = String.Empty;
      embossingColour = Color.Gray;
      comment = String.Empty;
      autoSelectionScript = String.Empty;
			autoSelectionAID = "";
			autoSelectionTag = "";
			autoSelectionMatch = 0;
			autoSelectionReader = 0;

			if(pathName.Contains("batchdata")) LoadLocal(pathName);
			else Load(pathName);
    }

    /// <summary>
    /// Non-temporary load, so stage names resolve under the default profile directory.
    /// </summary>
    public void Load(XmlNode node, string title)
    {
      Load(node, title, false);
    }

    /// <summary>
    /// Expects mode as the first child with stage elements directly after it: the stage loop stops
    /// at the first sibling not named stage, so stages placed after other elements are not read.
    /// </summary>
    public void Load(XmlNode node, string title, bool temporary)
    {
			XmlNode current_node;
			int value;

      name = (title != null ? title : "");
			
			// Only the exact text "1" sets readOnly; a missing or different attribute leaves the
			// current value.
			current_node = node.Attributes.GetNamedItem("readOnly");
			if(current_node != null)
				if(current_node.InnerText == "1")
					readOnly = true;

			current_node = node.FirstChild;
			// The first attribute of mode, whatever its name, becomes selectAction; numbers
			// outside SequenceMode are cast unchanged and non-numeric text gives AlwaysComplete.
			if(current_node.Name == "mode")
			{
				if(current_node.Attributes.Count > 0)
					selectAction = current_node.Attributes[0].Value;

				if(Int32.TryParse(current_node.InnerText, out value))
					mode = (SequenceMode)value;
				else
					mode = SequenceMode.AlwaysComplete;
			}

			String path;
			// Temporary profiles resolve stages in the temporary profile's folder; others use the
			// default directory plus a subfolder chosen by extension below.
			if(temporary)
				path = Path.GetDirectoryName(FormMain.currentInstance.tempProfileLocation) + "\\";
			else
				path = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\";

      current_node = current_node.NextSibling;

      while(current_node != null && current_node.Name == "stage")
      {
        // A stage whose first child is cpt_test_stage is inline, so its inner XML is kept instead
        // of a path; otherwise "a.xrt" becomes default + "\Terminals\a.xrt" and any other
        // extension, including ".XRT" since the comparison is case-sensitive, goes under
        // "\Analysers\".
        if(current_node.ChildNodes.Count > 0 && current_node.FirstChild.Name == "cpt_test_stage")
          sequence.Add(current_node.InnerXml);
        else
        {
          String innerPath = FormMain.UnConvertStringForXML(current_node.InnerText);
          if(temporary)
            sequence.Add(path + innerPath);
					else if(Path.GetExtension(innerPath) == ".xrt")
						sequence.Add(path + "Terminals\\" + innerPath);
					else 
						sequence.Add(path + "Analysers\\" + innerPath);
			  }

				current_node = current_node.NextSibling;
      }

      current_node = node.SelectSingleNode("livery");
      if(current_node != null)
        livery = current_node.InnerText;

			current_node = node.SelectSingleNode("pre");
			if(current_node != null)
				preScript = current_node.InnerText;

			current_node = node.SelectSingleNode("post");
			if(current_node != null)
				postScript = current_node.InnerText;

			current_node = node.SelectSingleNode("colour");
			if(current_node != null)
				embossingColour = FormMain.GetColorFromText(current_node.InnerText);

			current_node = node.SelectSingleNode("AutoSelectScript");
			if(current_node != null)
				autoSelectionScript = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectTag");
			if(current_node != null)
				autoSelectionTag = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectAID");
			if(current_node != null)
				autoSelectionAID = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectMatch");
			if(current_node != null)
			{
				if(!Int32.TryParse(current_node.InnerText, out autoSelectionMatch))
					autoSelectionMatch = 0;
			}
			
			current_node = node.SelectSingleNode("AutoSelectReader");
			if(current_node != null)
				autoSelectionReader = (current_node.InnerText == "1")?1:0;

			// Without AutoSelectCsv, selections come from inline AutoSelection elements, each of
			// which must carry a bin attribute; an optional note attribute adds a third pipe
			// field.
			current_node = node.SelectSingleNode("AutoSelectCsv");

			if(current_node == null)
			{
				XmlNodeList nlist = node.SelectNodes("AutoSelection");
				foreach(XmlNode current in nlist)
				{
					String item = current.Attributes["bin"].InnerText + "|" + current.InnerText;
					XmlNode note_node = current.Attributes.GetNamedItem("note");
					if(note_node != null)
						item = item + "|" + FormMain.UnConvertStringForXML(note_node.InnerText);
					autoSelections.Add(item);
				}
			}
			else
			{
				// The CSV name is relative to foldername; a missing file leaves autoSelections
				// empty without error.
				string csv_filename = "";
				if(foldername == null)
					csv_filename = current_node.InnerText;
				else
					csv_filename = foldername + "\\" + current_node.InnerText;
				if(System.IO.File.Exists(csv_filename))
				{
					TextReader csvFile = File.OpenText(csv_filename);
					String inp = csvFile.ReadLine();
					while(inp != null)
					{
						// Skips empty lines and the "value,scenario,note" header that Save writes;
						// "1234,A,hint" is stored as "1234|A|hint".
						if(inp.Length > 0 && !inp.Trim().StartsWith("value"))
						{
							inp = inp.Replace(',', '|');
							autoSelections.Add(inp);
						}
						inp = csvFile.ReadLine();
					}
					csvFile.Close();
				}
			}

			// notes is reset to empty when the element is absent, unlike the other optional
			// fields, which keep their previous values.
			current_node = node.SelectSingleNode("notes");
			if(current_node != null)
				notes = FormMain.UnConvertStringForXML(current_node.InnerText);
			else
				notes = "";
    }

    public void Load(String pathName)
    {
			XmlDocument doc = new XmlDocument();
			int i;

			// foldername is the text before the last backslash, e.g. "C:\P\Profiles\x.xrm" gives
			// "C:\P\Profiles"; with no backslash, or one at index 0, the default profile directory
			// is used.
			i = pathName.LastIndexOf("\\");
			foldername  = FormMain.mGenSetAccess.GetDefaultProfileDirectory();
			if(i > 0)
				foldername = pathName.Substring(0, i);

			// An existing file is loaded only when its root is cpt_profile, named from its path;
			// otherwise pathName is parsed as XML text, named from the root's name attribute, and
			// any failure is swallowed, leaving whatever fields were already set.
			if(System.IO.File.Exists(pathName))
			{
				doc.Load(pathName);
		
				XmlNode root_node = doc.SelectSingleNode("cpt_profile");

				if(root_node != null)
					Load(root_node, GetProfileNameFromPath (pathName));
			}
			else
			{
				try
				{
					doc.LoadXml(pathName);
					Load(doc.DocumentElement, doc.DocumentElement.GetAttribute("name"));
				}
				catch(Exception)
				{
				}
			}
    }

		/// <summary>
		/// Reads the same elements as Load except the readOnly attribute and colour, which keep
		/// their defaults; every stage resolves to a file beside the profile, with no Terminals or
		/// Analysers split and no inline stages; doc.Load throws when the file is missing.
		/// </summary>
		public void LoadLocal(String pathName)
		{
			XmlNode current_node;
			int value;

			int i;

			i = pathName.LastIndexOf("\\");
			foldername  = FormMain.mGenSetAccess.GetDefaultProfileDirectory();
			if(i > 0)
				foldername = pathName.Substring(0, i);
			
			XmlDocument doc = new XmlDocument();
			doc.Load(pathName);
			
      XmlNode node = doc.DocumentElement;
			name = ProfileDefinition.GetProfileNameFromPath(pathName);
			
			current_node = node.FirstChild;
			if(current_node.Name == "mode")
			{
				if(current_node.Attributes.Count > 0)
					selectAction = current_node.Attributes[0].Value;

				if(Int32.TryParse(current_node.InnerText, out value))
					mode = (SequenceMode)value;
				else
					mode = SequenceMode.AlwaysComplete;
			}

			FileInfo info = new FileInfo(pathName);
			String path = info.DirectoryName + "\\";

			current_node = current_node.NextSibling;

			while(current_node != null && current_node.Name == "stage")
			{
					String innerPath = FormMain.UnConvertStringForXML(current_node.InnerText);
					sequence.Add(path + innerPath);

				current_node = current_node.NextSibling;
			}

			current_node = node.SelectSingleNode("livery");
			if(current_node != null)
				livery = current_node.InnerText;

			current_node = node.SelectSingleNode("pre");
			if(current_node != null)
				preScript = current_node.InnerText;

			current_node = node.SelectSingleNode("post");
			if(current_node != null)
				postScript = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectScript");
			if(current_node != null)
				autoSelectionScript = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectTag");
			if(current_node != null)
				autoSelectionTag = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectAID");
			if(current_node != null)
				autoSelectionAID = current_node.InnerText;

			current_node = node.SelectSingleNode("AutoSelectMatch");
			if(current_node != null)
			{
				if(!Int32.TryParse(current_node.InnerText, out autoSelectionMatch))
					autoSelectionMatch = 0;
			}
			
			current_node = node.SelectSingleNode("AutoSelectReader");
			if(current_node != null)
				autoSelectionReader = (current_node.InnerText == "1")?1:0;

			current_node = node.SelectSingleNode("AutoSelectCsv");

			if(current_node == null)
			{
				XmlNodeList nlist = node.SelectNodes("AutoSelection");
				foreach(XmlNode current in nlist)
				{
					String item = current.Attributes["bin"].InnerText + "|" + current.InnerText;
					XmlNode note_node = current.Attributes.GetNamedItem("note");
					if(note_node != null)
						item = item + "|" + FormMain.UnConvertStringForXML(note_node.InnerText);
					autoSelections.Add(item);
				}
			}
			else
			{
				string csv_filename = "";
				if(foldername == null)
					csv_filename = current_node.InnerText;
				else
					csv_filename = foldername + "\\" + current_node.InnerText;
				if(System.IO.File.Exists(csv_filename))
				{
					TextReader csvFile = File.OpenText(csv_filename);
					String inp = csvFile.ReadLine();
					while(inp != null)
					{
						if(inp.Length > 0 && !inp.Trim().StartsWith("value"))
						{
							inp = inp.Replace(',', '|');
							autoSelections.Add(inp);
						}
						inp = csvFile.ReadLine();
					}
					csvFile.Close();
				}
			}

			current_node = node.SelectSingleNode("notes");
			if(current_node != null)
				notes = FormMain.UnConvertStringForXML(current_node.InnerText);
			else
				notes = "";
		}

    /// <summary>
    /// Inside the profile directory the first folder below it is dropped and deeper folders are
    /// kept: with directory "C:\CPT", "C:\CPT\Profiles\Sub\Visa$Debit.xrm" gives begin 15, so the
    /// name is "Sub\Visa/Debit"; outside it only the text after the last backslash is used.
    /// </summary>
    public static String GetProfileNameFromPath(String path)
    {
      // Full names on Mono have '/' separators; names keep '\' as on Windows.
      path = path.Replace('/', '\\');
      int end = path.LastIndexOf('.');
      // No dot, or a dot at index 0, means the name runs to the end.
      if(end < 1)
        end = path.Length;

			int begin;
			String profileFolder = FormMain.mGenSetAccess.GetDefaultProfileDirectory().Replace('/', '\\');
			if(path.StartsWith(profileFolder))
			{
				begin = profileFolder.Length;
				// begin becomes -1 when the path is the directory itself or has no further
				// backslash, so the substring then starts at index 0.
				begin = (begin >= path.Length)?-1:path.IndexOf('\\', begin + 1);
			}
			else
			{
				begin = path.LastIndexOf('\\');
			}

			// A dot before begin belongs to a folder name, not an extension, so the whole
			// remainder is taken.
			if(end < begin)
				end = path.Length;

			String name = path.Substring(begin + 1, end - begin - 1);
			// "$" in file names stands for "/" in profile names, reversing ConvertNameToFile.
			return name.Replace("$", "/");
		}

    /// <summary>
    /// Splits a profile name into folder and leaf, then returns the .xrm path either relative to
    /// Profiles or rooted in the default directory.
    /// </summary>
    public static string ConvertPNameToFilePath(string profilePath, bool fullPath)
    {
      string pName;
      string folder = String.Empty;
      int i = profilePath.LastIndexOf('\\');
      if(i > 0)
      {
        pName = profilePath.Substring(i + 1);
        folder = profilePath.Substring(0, i + 1);
      }
				else
				{
					// A "/" may be a folder separator or part of the name, so the loop walks back
					// over slashes until the prefix is an existing folder under Profiles: if
					// Profiles\A exists but Profiles\A/B does not, "A/B/c" gives folder "A\" and
					// file "B$c.xrm"; if no prefix exists, the whole name becomes one file,
					// "A$B$c.xrm".
					i = profilePath.LastIndexOf('/');
					if(i > 0)
					{
						while(i > 0 && !Directory.Exists(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + profilePath.Substring(0, i)))
							i = profilePath.Substring(0, i).LastIndexOf('/');
						pName = profilePath.Substring(i + 1);
						folder = profilePath.Substring(0, i + 1).Replace('/', '\\');
					}
					else
						pName = profilePath;
				}

      if(fullPath)
        return FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + folder + ConvertNameToFile(pName) + ".xrm";
      else
        return folder + ConvertNameToFile(pName) + ".xrm";
    }

    public void Save(String path)
    {
      StreamWriter op = new StreamWriter(path);
      op.WriteLine("<?xml version=\"1.0\" ?>");
      Save(op);
      op.Close();
    }

    public void Save(StreamWriter op)
		{
			// Strips the default directory plus 11 characters from each stage path; "\Terminals\"
			// and "\Analysers\" are both 11 characters long, which leaves the bare names that Load
			// prepends its subfolder to.
			int defaultPathLength = FormMain.mGenSetAccess.GetDefaultProfileDirectory().Length + 11;

      op.Write("<cpt_profile>\n\t<mode");
			// Any non-empty selectAction other than "None" is written as the fixed value MC_ICS,
			// not as the value held.
			if((selectAction.Length > 0) && (selectAction != "None"))
        op.Write(" SelectAction=\"MC_ICS\"");
      op.WriteLine(">" + ((int)mode) + "</mode>");
      foreach(String stage in sequence)
      {
        FileInfo info = new FileInfo(stage);
				op.WriteLine("\t<stage><![CDATA[" + FormMain.ConvertStringForXML(info.FullName.Substring(defaultPathLength).Replace('/', '\\'), true) + "]]></stage>");
      }

      op.WriteLine("\t<livery>" + livery + "</livery>");
      op.WriteLine("\t<pre>" + preScript + "</pre>");
      op.WriteLine("\t<post>" + postScript + "</post>");
      op.WriteLine("\t<colour>" + embossingColour.R + " " + embossingColour.G + " " + embossingColour.B + "</colour>");
      op.WriteLine("\t<AutoSelectScript>" + autoSelectionScript + "</AutoSelectScript>");
      op.WriteLine("\t<AutoSelectReader>" + autoSelectionReader + "</AutoSelectReader>");
			op.WriteLine("\t<AutoSelectTag>" + autoSelectionTag + "</AutoSelectTag>");
			op.WriteLine("\t<AutoSelectAID>" + autoSelectionAID + "</AutoSelectAID>");
			op.WriteLine("\t<AutoSelectMatch>" + autoSelectionMatch + "</AutoSelectMatch>");
			if(autoSelections.Count > 0)
			{
				// The CSV is named after the output file with ".xrm" replaced by ".csv", so op
				// must write to a FileStream.
				String profileFolderName = ((FileStream)op.BaseStream).Name;
				int jj = profileFolderName.LastIndexOf("\\") + 1;
				op.WriteLine("\t<AutoSelectCsv>" + profileFolderName.Substring(jj).Replace(".xrm", ".csv") + "</AutoSelectCsv>");
				StreamWriter csvFile = new StreamWriter(profileFolderName.Replace(".xrm", ".csv"));
				csvFile.WriteLine("value,scenario,note");			
				foreach(String pAuto in autoSelections)
				{						
					String inp = pAuto.Replace('|', ',');
					// Entries of two characters or fewer are dropped from the CSV.
					if(inp.Length > 2)
						csvFile.WriteLine(inp);
				}				
				csvFile.Close();			
			}
			op.WriteLine("<notes>" + FormMain.ConvertStringForXML(notes, false) + "</notes>");
      op.WriteLine("</cpt_profile>");
    }

		/// <summary>
		/// Writes stage names as bare file names, matching LoadLocal, which resolves them beside
		/// the profile; selectAction is written as held.
		/// </summary>
		public void SaveLocal(StreamWriter op)
		{
      op.Write("<cpt_profile>\n\t<mode");
			if(selectAction.Length > 0)
        op.Write(" SelectAction=\"" + selectAction + "\"");
      op.WriteLine(">" + ((int)mode) + "</mode>");
			int ii = 1;
      foreach(String stage in sequence)
      {
				// Inline stages get placeholder names such as "Dynamic Stage 2 (Check)", where the
				// number counts all stages from 1 and the bracket comes from the stage's name
				// attribute.
				if(stage.StartsWith("<"))
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(stage);
					XmlNode att = doc.DocumentElement.Attributes.GetNamedItem("name");
					String nname = "Dynamic Stage " + ii;
					if(att != null)
						nname += " (" + att.InnerText + ")";
					op.WriteLine("\t<stage><![CDATA[" + nname + "]]></stage>");
				}
				else
					op.WriteLine("\t<stage><![CDATA[" + FormMain.ConvertStringForXML(Path.GetFileName(stage), true) + "]]></stage>");
				ii++;
			}
			
      op.WriteLine("\t<livery>" + livery + "</livery>");
      op.WriteLine("\t<pre>" + preScript + "</pre>");
      op.WriteLine("\t<post>" + postScript + "</post>");
      op.WriteLine("\t<colour>" + embossingColour.R + " " + embossingColour.G + " " + embossingColour.B + "</colour>");
      op.WriteLine("\t<AutoSelectScript>" + autoSelectionScript + "</AutoSelectScript>");
      op.WriteLine("\t<AutoSelectReader>" + autoSelectionReader + "</AutoSelectReader>");
			op.WriteLine("\t<AutoSelectTag>" + autoSelectionTag + "</AutoSelectTag>");
			op.WriteLine("\t<AutoSelectAID>" + autoSelectionAID + "</AutoSelectAID>");
			op.WriteLine("\t<AutoSelectMatch>" + autoSelectionMatch + "</AutoSelectMatch>");
			if(autoSelections.Count > 0)
			{
				String fileName = ((FileStream)op.BaseStream).Name;
				int length = fileName.LastIndexOf("\\") + 1;
				String csvFile = fileName.Substring(length);
				// Swaps the last three characters for "csv", so "run.xrm" becomes "run.csv" in the
				// same folder; under Export this names the CSV after the export file.
				csvFile = csvFile.Substring(0, csvFile.Length - 3) + "csv";
				op.WriteLine("\t<AutoSelectCsv>" + csvFile + "</AutoSelectCsv>");
				StreamWriter csvInfo = new StreamWriter(fileName.Substring(0, length) + csvFile);
				csvInfo.WriteLine("value,scenario,note");			
				foreach(String pAuto in autoSelections)
				{						
					String inp = pAuto.Replace('|', ',');
					if(inp.Length > 2)
						csvInfo.WriteLine(inp);
				}				
				csvInfo.Close();			
			}
			op.WriteLine("<notes>" + FormMain.ConvertStringForXML(notes, false) + "</notes>");
      op.WriteLine("</cpt_profile>");
		}
		
		public void SaveLocal(String path)
    {
      StreamWriter op = new StreamWriter(path);
      op.WriteLine("<?xml version=\"1.0\" ?>");
      // Writes a blank line after the XML declaration.
      op.WriteLine();
      SaveLocal(op);
      op.Close();
    }
    public static String ConvertNameToFile(String name)
    {
			// replace / with $ - / is not valid in a file name
			// characters < > : " | ? * are replaced by spaces
			char[] illegalChars = {'<', '>', ':', '"', '|', '?', '*' };
			// "A/B:C" becomes "A$B C".
			String res = name.Replace("/", "$").Replace("\\", "$");

			if(res.IndexOfAny(illegalChars) >= 0)
			{
				for(int i = 0; i < illegalChars.Length; i++)
					res = res.Replace(illegalChars[i], ' ');
			}
				
			return res;
		}

    /// <summary>
    /// Rewrites a text file, replacing the first occurrence of oldPath on each line; a match at
    /// column 0 is not replaced because the test is x &gt; 0, and the file is rewritten only when
    /// some line changed, with every line ending in a new line.
    /// </summary>
    public static void AmendStage(FileInfo file, String oldPath, String newPath)
    {
      Boolean changed = false;

      StringBuilder newData = new StringBuilder(255);

      TextReader op = File.OpenText(file.FullName);
      StringWriter ip = new StringWriter(newData);

      String m = op.ReadLine();
      while(m != null)
      {
        int x = m.IndexOf(oldPath);
        if(x > 0)
        {
          ip.Write(m.Substring(0, x));
          ip.Write(newPath);
          ip.WriteLine(m.Substring(x + oldPath.Length));
          changed = true;
        }
        else
          ip.WriteLine(m);

        m = op.ReadLine();
      }

      op.Close();
      ip.Close();

      if(changed)
      {
        TextWriter out_file = File.CreateText(file.FullName);
        out_file.Write(newData.ToString());
        out_file.Close();
      }
		}

		/// <summary>
		/// Each line is passed through ConvertNameToFile before searching, so stagePath must be in
		/// that form, with "$" for slashes; a match at column 0 does not count.
		/// </summary>
		public static bool UsesStage(FileInfo file, String stagePath)
		{
			Boolean usesStage = false;
			TextReader op = File.OpenText(file.FullName);

			String m = op.ReadLine();
			while(m != null && !usesStage)
			{
				m = ConvertNameToFile(m);
				if(m.IndexOf(stagePath) > 0)
				{
					usesStage = true;
					break;
				}
				m = op.ReadLine();
			}
			op.Close();
			return usesStage;
		}

		/// <summary>
		/// A .tcl auto-select script means its own reader is returned; otherwise the first stage's
		/// reader, with alternateReaders in bits 8 and up when addActive is set, e.g. reader 1 with
		/// alternate 2 gives 1 + 512 = 513; -1 when there are no stages.
		/// </summary>
		public static int GetFirstReader(String profilePath, bool addActive)
		{
			ProfileDefinition pDef = new ProfileDefinition(profilePath);
			if(pDef.autoSelectionScript.Contains(".tcl"))
				return pDef.autoSelectionReader;

			if (pDef.sequence.Count > 0)
			{
				StageDefinition sDef = new StageDefinition((String)pDef.sequence[0]);
				if (addActive)
					return sDef.cardReader + (sDef.alternateReaders << 8);
				else
					return sDef.cardReader;
			}
			else
				return -1;
		}

		/// <summary>
		/// With colour the result is "livery|R G B", e.g. "card.png|128 128 128" for the default
		/// gray.
		/// </summary>
		public static String GetLiveryImage(String profilePath, bool withColour)
		{
			ProfileDefinition pDef = new ProfileDefinition(profilePath);
			String liv = pDef.livery;
			if(!withColour)
				return liv;
			else
				return liv + "|" + pDef.embossingColour.R + " " + pDef.embossingColour.G + " " + pDef.embossingColour.B;
		}

		/// <summary>
		/// True when any stage's criteria script has "suppressList" after index 0 followed by a
		/// quoted value that is not empty: suppressList "" gives false, suppressList "X" gives
		/// true.
		/// </summary>
		public static bool ContainsSuppression(String profilePath)
		{
			ProfileDefinition profile = new ProfileDefinition(profilePath);

			StageDefinition stage;
			foreach (String stagePath in profile.sequence)
			{
				stage = new StageDefinition(stagePath);
				if(stage.criteriaScript != null)
				{
					int i = stage.criteriaScript.IndexOf("suppressList");
					if(i > 0)
					{
						i = stage.criteriaScript.IndexOf('"', i);
						if(i > 0 && stage.criteriaScript[i + 1] != '"')
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Text after the first "&lt;show&gt;" (6 characters, matched in any case) in the profile
		/// notes and in each stage's displayNote becomes an HTML table row; an empty string is
		/// returned when no "&lt;show&gt;" is found.
		/// </summary>
		public static String GetDisplayNote(String profilePath)
		{
			ProfileDefinition profile = new ProfileDefinition(profilePath);

			String note = String.Empty;
			int i = profile.notes.ToLower().IndexOf("<show>");
			if(i >= 0)
				note = "<tr><td colspan=\"2\"><font size=\"2\" face=\"Arial\">" + profile.notes.Substring(i + 6) + "</td></tr>";

			StageDefinition stage;
			foreach (String stagePath in profile.sequence)
			{
				stage = new StageDefinition(stagePath);
				i = stage.displayNote.ToLower().IndexOf("<show>");
				if(i >= 0)
					note += "<tr><td width=\"25%\"><font size=\"2\" face=\"Arial\">"
						+ stage.name + "</td><td><font size=\"2\" face=\"Arial\">" + stage.displayNote.Substring(i + 6) + "</td></tr>";
			}

			if(note.Length > 0)
				return "Operator Notes for " + profile.name + "<br>" + "<table width=\"100%\" bordercolor=\"#B0E2FF\" border=\"1\" bgcolor=\"#FFFFFF\">"
					+ note + "</table>";
			else
				return note;
		}

		/// <summary>
		/// Appending ".xrm" makes GetProfileNameFromPath strip an extension rather than cut at a
		/// dot inside the name, so "v1.2" stays "v1.2"; each stage file follows without its first
		/// line, the XML declaration, and inline stage XML is written as held.
		/// </summary>
		public void Export(StreamWriter op)
		{
			String ProfileName = name;
			if (!ProfileName.Contains(".xrm") && !ProfileName.Contains(".xml"))
				ProfileName += ".xrm";
			op.WriteLine("<cpt_profile_export name=\"" + FormMain.ConvertStringForXML(GetProfileNameFromPath(ProfileName), false) + "\">");

			SaveLocal(op);
			foreach (String stage in sequence)
			{
				if(File.Exists(stage))
				{
					TextReader ip = File.OpenText(stage);
					ip.ReadLine();
					String data = ip.ReadToEnd();
					ip.Close();
					op.WriteLine(data);
				}
				else
					op.WriteLine(stage);
			}

			op.WriteLine("</cpt_profile_export>");
		}

		public void Export(String destinationPath)
		{
			StreamWriter op = new StreamWriter(destinationPath);
			op.WriteLine("<?xml version=\"1.0\" ?>");
			Export(op);
			op.Close();
		}

		/// <summary>
		/// For each stage file, takes the first line containing "set " plus varName and appends the
		/// trimmed text after it and a space: "  set amount 100" gives "100 "; files without such a
		/// line add nothing, since sLine ends as null, and every entry must be a readable file.
		/// </summary>
		public String getVariableinProfile(String varName)
		{
			String value = "";
			varName = "set " + varName;
			foreach (String stage in sequence) 
			{
				StreamReader sr = new StreamReader(stage);
				String sLine = "";
				while ((sLine = sr.ReadLine()) != null) 
				{
					if (sLine.Contains(varName)) 
					{
						sr.Close();
						sLine = sLine.Trim();
						break;
					}
				}
				sr.Close();
				if (sLine != null && sLine.Length > 0) 				
				{
					value += sLine.Substring(sLine.IndexOf(varName) + varName.Length).Trim();
					value += " ";
				}								
			}			
			return value;
		}
	}
}
