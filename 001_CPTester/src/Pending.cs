// TEMPORARY: bare declarations of what the first commit uses and does not yet hold, so that the
// program compiles (shared/reference/gaps.md §1). Nothing here works and nothing here counts as
// done: each issue moves its types out into real code, and this file is deleted once empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	// Members of FormMain that later issues join to the window (readers, test run, CPV, updates,
	// find/export/replay, scenarios).
	public partial class FormMain
	{

		public void RecoverSaveDataXMLFile(string path) => throw new NotImplementedException();
		public void EnsureTreeInitialised() => throw new NotImplementedException();
		public void RunImportedXMLFile(string path) => throw new NotImplementedException();
		public void UpdateProfileButtons(string oldPath, string newPath) => throw new NotImplementedException();
		public void AppHelp(Control owner, string page) => throw new NotImplementedException();
		public void AddExportMenu(string menu, string script, string filter) => throw new NotImplementedException();
		public void ShowExtraTab(string title, string filename, string bookmark) => throw new NotImplementedException();
		public WebBrowser GetExtraBrowser() => throw new NotImplementedException();
		public string GetButtonTabTitle() => throw new NotImplementedException();
		public void SearchDisposed() => throw new NotImplementedException();
	}

	public class MemoryTextBox
	{
		public MemoryTextBox(ComboBox box, string key, int maxEntries) => throw new NotImplementedException();
		public void RememberCurrent() => throw new NotImplementedException();
		public void SaveMemory() => throw new NotImplementedException();
	}

}

