using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CPTester
{
	public partial class PVT_Utility
	{
		// Loads the CPV tables from tableSource (a folder ending in a separator): the test database CPV_Tables.db,
		// the Tcl script libraries CPV_Script_<Test_ID prefix>.tcl and the standard profile specifications of
		// NortaVex\MCW_Dictionary.xml. bTablesLoaded tells whether all were found.
		public void LoadTests(string tableSource)
		{
			bTablesLoaded = false;
			// The native driver takes the path as it is: backslashes become the system's separator
			connectString = "Driver={SQLite3};Database=" + (tableSource + "CPV_Tables.db").Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(tableSource + "CPV_Tables.db"))
			{
				ushErrCode = (ushort)errCodes.ERR_LOADING_TESTS_XML;
				return;
			}
			string[] libraries = Directory.GetFiles(tableSource, "CPV_Script_*.tcl");
			if (libraries.Length == 0)
			{
				ushErrCode = (ushort)errCodes.ERR_LOADING_SCRIPTS;
				return;
			}
			Array.Sort(libraries);
			scriptLibraries = new string[libraries.Length];
			for (int i = 0; i < libraries.Length; i++)
				scriptLibraries[i] = Path.GetFileName(libraries[i]);

			// <Dictionary><StdProfiles Spec="name"><Profile Code="SP1.1" Match="SP2">description</Profile>...
			// The first profile of a specification stands for cards of no standard profile; Match lists the
			// contactless profiles that go with a contact one.
			XmlDocument dictionary = new XmlDocument();
			try
			{
				dictionary.Load(FormMain.m_sAppPath + "\\NortaVex\\MCW_Dictionary.xml");
			}
			catch
			{
				ushErrCode = (ushort)errCodes.ERR_LOADING_MATRIX_XML;
				return;
			}
			XmlNodeList specs = dictionary.DocumentElement.SelectNodes("Dictionary/StdProfiles");
			stdProfileSpecs = new string[specs.Count];
			stdProfileReferences = new string[specs.Count][];
			stdProfileMatching = new Dictionary<string, string>[specs.Count];
			for (int i = 0; i < specs.Count; i++)
			{
				stdProfileSpecs[i] = specs[i].Attributes["Spec"].InnerText;
				XmlNodeList profiles = specs[i].SelectNodes("Profile");
				stdProfileReferences[i] = new string[profiles.Count];
				stdProfileMatching[i] = new Dictionary<string, string>();
				for (int j = 0; j < profiles.Count; j++)
				{
					string code = profiles[j].Attributes["Code"].InnerText;
					stdProfileReferences[i][j] = code + "|" + profiles[j].InnerText;
					if (profiles[j].Attributes["Match"] != null)
						stdProfileMatching[i][code.Split('.')[0]] = profiles[j].Attributes["Match"].InnerText;
				}
			}
			bTablesLoaded = (specs.Count > 0);
		}
	}
}

namespace MCLRBA
{
}
