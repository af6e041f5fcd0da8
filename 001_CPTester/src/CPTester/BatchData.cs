/*
 * Holds one test batch: its settings, the per-card results and running counts, and persists them
 * as XML through EncryptFileStream. RegisterCardResult is called once per tested card; it finds or
 * creates the BatchCard, optionally stores a copy of the card under a cards folder next to the
 * batch file, and rewrites the whole batch file, so the file on disk is refreshed after every
 * result. LoadBatchData rebuilds the same state from a file written by WriteXML, and CloseBatch
 * recomputes the failure count when a batch ends.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace CPTester
{
	public class BatchData
	{
		// Options for the card saving as well as retesting failures
        //
        public enum MelveRelMode {None, Failures, All};
		public int maxCount;	// if 0 then until aborted
		/// <summary>
		/// Counts distinct card ids, not tests; a retest of the same id leaves it unchanged.
		/// </summary>
		public int tested;		// Number of cards complete
		/// <summary>
		/// Number of cards whose Failed() is true; recomputed by LoadBatchData and CloseBatch, not
		/// updated in RegisterCardResult.
		/// </summary>
		public int failed;
		public MelveRelMode saveMode;
		public enum FailRetestMode {All, Fail, None};
		public FailRetestMode retestMode;

		// Batch name
		public string name;
		/// <summary>
		/// Three free-text fields written as the info1 to info3 attributes.
		/// </summary>
		public string [] info;
		
		// Profile information
		public ProfileDefinition profile;

		// Results
		public ArrayList results;

		/// <summary>
		/// Target of WriteXML(null); its folder also holds the cards subfolder used by SaveCard.
		/// </summary>
		public string lastPath;
		public string profilePath;
		public string previousCurrentProfile;
        public string	beginTime;

	    public bool active;

	public BatchData()
	{
		maxCount = 0;
		tested = 0;
		failed = 0;
		saveMode = BatchData.MelveRelMode.Failures;
		retestMode = BatchData.FailRetestMode.All;
		results = new ArrayList();
		name = String.Empty;
		info = new string[3];
        profile = new ProfileDefinition();
		lastPath = FormMain.m_sBatchPath + "\\tempBatch.xml";		
		active = false;
		profilePath = String.Empty;
		previousCurrentProfile = String.Empty;
	}
	//
	// For the restored batch
	//
	public void LoadBatchData(string pathName) 
	{
		int i;
		string k;
		StreamReader file;
		BatchCard thisCard;

		// If the named file is missing, a plain unencrypted file with the same name and an .xml
		// extension is read instead.
		if (File.Exists(pathName))
			file = EncryptFileStream.GetEncryptedReader(pathName);
		else
			file = File.OpenText(Path.GetDirectoryName(pathName) + "\\" + Path.GetFileNameWithoutExtension(pathName) + ".xml");

		XmlReader reader = XmlReader.Create(file);

		if(reader.ReadToFollowing("CPT_Batch")) {
			name = FormMain.UnConvertStringForXML(reader.GetAttribute("name"));
			for(i = 1; i < 4; i++)
			{
				k = "info" + i.ToString();
				info[i-1] = FormMain.UnConvertStringForXML(reader.GetAttribute(k));
			}
			if(reader.ReadToFollowing("Conditions")) {
				reader.MoveToAttribute("size");
                // Unparsable attributes fall back to the constructor defaults: size 0 (no limit),
                // retest All, save Failures.
                if (!int.TryParse(reader.GetAttribute("size"), out maxCount))
                    maxCount = 0;
				reader.MoveToAttribute("retest");
                if (int.TryParse(reader.GetAttribute("retest"), out i))
    				retestMode = (BatchData.FailRetestMode) i;
                else
                    retestMode = FailRetestMode.All;
				reader.MoveToAttribute("save");
                if (int.TryParse(reader.GetAttribute("save"), out i))
					saveMode = (BatchData.MelveRelMode) i;
                else
                    saveMode = MelveRelMode.Failures;
				if(reader.ReadToFollowing("created"))
					this.beginTime = reader.ReadElementString("created");
                // The profile is loaded from the first .xrm file in a profile folder beside the
                // batch file, and the current profile name is kept in previousCurrentProfile.
                FileInfo fileinfo = new FileInfo(pathName);
                DirectoryInfo dirinfo = new DirectoryInfo(fileinfo.DirectoryName + "\\profile");
                fileinfo = dirinfo.GetFiles("*.xrm")[0];
                if (fileinfo.Exists)
                {
    				previousCurrentProfile = FormMain.currentInstance.currentProfile;
					profilePath = fileinfo.FullName;
					profile.LoadLocal(profilePath);
				}
				// Counts are rebuilt from the card elements rather than read from the file.
				tested = failed = 0;
				if(reader.ReadToFollowing("results")) {
					while(reader.ReadToFollowing("card")) {
						thisCard = new BatchCard(reader.GetAttribute("id"));
						XmlReader subtree = reader.ReadSubtree();
                        if(subtree.ReadToFollowing("test"))
    						do {
                                bool bFail = subtree.GetAttribute("result") == "Fail";
                                string user = subtree.GetAttribute("user");
                                string when = subtree.GetAttribute("when");
                                
                                // ReadElementString also moves past the element, so the next
                                // ReadToFollowing finds the following test; an empty body becomes
                                // a null saveFile.
                                string path = subtree.ReadElementString("test");
                                thisCard.RecordTest(bFail, ((path.Length > 0) ? path : null), user, when);
                            }while(subtree.ReadToFollowing("test"));
						tested++;
						if(thisCard.Failed()) 
							failed++;
						results.Add(thisCard);
					}
				}
			}
			// Later WriteXML(null) calls overwrite the loaded file.
			lastPath = pathName;
		}
        reader.Close();
        file.Close();
	}

	public void WriteXML(string filePath)
	{
		int i;
		EncryptFileStream file = new EncryptFileStream();
		// Passing a path also redirects lastPath, so later automatic saves go to the new file.
		if(filePath == null)
			file.Open(this.lastPath);
		else {
			file.Open(filePath);
			lastPath = filePath;
		}
	
		// Name and info go through ConvertStringForXML, matching the UnConvertStringForXML calls
		// in LoadBatchData.
		file.Write("<?xml version=\"1.0\" ?>\n<CPT_Batch name=\"" + FormMain.ConvertStringForXML(name, false) + "\" ");
		for(i = 1; i < 4; i++)
			file.Write("info" + i.ToString() + "=\"" + FormMain.ConvertStringForXML(info[i-1], false) + "\" ");
		file.WriteLine(">");
		file.Write("<Conditions size=\"" + maxCount.ToString() + "\" ");
		file.Write("retest=\"" + ((int) retestMode).ToString() + "\" ");
		file.WriteLine("save=\"" + ((int) saveMode).ToString() + "\"/>");
		file.WriteLine("<created>" + beginTime + "</created>");
		file.WriteLine("<results>");
		foreach(BatchCard bc in results)
			bc.WriteXML(file);
		file.WriteLine("</results>\n</CPT_Batch>");
		file.Close();
	}

	//
	//	Called to register result of a test loop.  
	//	Saves data and writes out file if required.
	//	returns true if batch complete else false;

	//
	public bool RegisterCardResult(string cardid, bool failure)
	{
		BatchCard thisCard = null;
		
		//
		// Find this card in the batch list, so far
		//
		foreach(BatchCard bc in results)
			if (bc.id == cardid) 
			{
				thisCard = bc;
				break;
            }

        //
        // Or create a new card definition
        //
		if (thisCard == null) 
		{
			thisCard = new BatchCard(cardid);
			results.Add(thisCard);
			tested++;
		}

		// SaveCard runs after tested has been incremented for a new card, so the first card is
		// stored as card0001.
		if ((saveMode == MelveRelMode.All) ||
			(saveMode == MelveRelMode.Failures && failure)) {
			thisCard.RecordTest(failure, SaveCard(this.lastPath));
        }
		else
			thisCard.RecordTest(failure, null);

		WriteXML(null);
		FormMain.currentInstance.labelBatchInfo.Text = FormMain.lang.GetMessage(268) + " : " + name + 
			" (" + tested.ToString() + " " + FormMain.lang.GetMessage(62) + ")";
	
		// With maxCount 10 the batch completes when the tenth distinct card is registered;
		// maxCount 0 never completes here.
		if ((this.maxCount <= 0) || (this.tested < this.maxCount)) return false;

		return true;
	}

	///
	///		at start of batch, writes the current profile to cache
	///
	public void CacheProfile(string folder) 
	{
		// Copies the profile and every sequence file it lists into folder, overwriting existing
		// copies.
		string profilename = Path.GetFileName(ProfileDefinition.ConvertNameToFile(this.profile.name));
		this.profile.SaveLocal(folder + "\\" + profilename + ".xrm");
		foreach (string s in this.profile.sequence) 
		{
			string d = folder + "\\" + Path.GetFileName(s);
			File.Copy(s, d, true);
		}
	}

	//
	//		uses current saveMode to write card to cache file
	//
	private string SaveCard(string batchFile) 
	{
		string ext = FormMain.encryptSavedCards ? ".bir" : ".xml";
		// Names follow the tested count; a retest of card 3 finds card0003 taken and becomes
		// card0003_1, then card0003_2.
		string filename = "card" + tested.ToString("D04") + ext;
		string path = Path.GetDirectoryName(batchFile) + "\\cards\\";
		FileInfo c = new FileInfo(path + filename);
		int i = 0;
		while(c.Exists) {
			i++;
			filename = "card" + tested.ToString("D04")  + "_" + i.ToString() + ext;
			c = new FileInfo(path + filename);
		}
		if(FormMain.encryptSavedCards)
			File.Copy(FormMain.m_sLogPath + "\\lastcard.bir", path + filename, true);
		else
			FormMain.engineeringLog.AddSignature(FormMain.m_sLogPath + "\\lastcard.xml", path + filename, true);
		// Only the file name is returned and recorded in the test.
		return filename;
	}

	public void CloseBatch()
	{
		this.active = false;
		this.failed = 0;
		foreach(BatchCard bc in this.results)
			if (bc.Failed()) 
				this.failed++;
	}

	/// <summary>
	/// Counts every recorded attempt, including retests, unlike tested.
	/// </summary>
	public int GetTotalTests() 
	{
		int	total = 0;
		foreach(BatchCard bc in this.results)
			total += bc.testList.Count;
		return total;
	}
}
}
