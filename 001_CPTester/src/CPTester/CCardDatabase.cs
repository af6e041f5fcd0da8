/*
 * Base class for a store of saved cards kept in named groups, whose virtual members return empty
 * results until a derived class overrides them. AutoSaveCard and TransferCardList work only
 * through those virtual members, so they act on whatever store a subclass provides. AutoSaveCard
 * also reserves a numbered SavedCard file name in the saved-cards folder, and TransferCardList
 * replaces the destination's groups with copies of the source's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CPTester
{
	/// <summary>
	/// This class allows local SwipeCardBase instantiations access to savedCardsDatabase
	/// methods.
	/// </summary>
	public class CCardDatabase: IDisposable 
	{
		protected string msSavedFilePath = null;

		public CCardDatabase(String workingdir)
		{
			// "Local" selects the SavedCards folder under the application path; any other value is
			// used as the folder itself.
			if (workingdir == "Local")
				this.msSavedFilePath = FormMain.m_sAppPath + "\\SavedCards";
			else
				this.msSavedFilePath = workingdir;
		}

		public virtual void Dispose()
		{

		}

		// virtual functions. Can be overridden by derived classes.
		public virtual String[] GetCardGroups () { return (new String[] {});}
		/// <summary>
		/// Not exact inverses: a name that already holds underscores comes back from ShowSpaces
		/// with spaces.
		/// </summary>
		public static string HideSpaces(string raw) { return raw.Replace(' ','_');}
		public static string ShowSpaces(string raw) { return raw.Replace('_',' ');}
		public virtual string GetCardPathInGroupWithPANAndDS (String group, String pan, double datestored) {return("");}
		public virtual void AddGroup (String group) {}
		public virtual void AddCardToGroup (String group, String PAN, double date, String info1, String info2, String info3, String info4,string cardpath) {}
		public virtual void AmendCardData (Object card, String PAN, String info1, String info2, String info3, String info4) {}


		public virtual Object GetCardInGroupWithPanAndDS (String group, String PAN, double DS) {return null;}
		public virtual void DeleteElementInGroupWithPanAndDS (string group, string PAN, double DS) {}
		public virtual String[] GetCardsFromGroup (string group) {return (new String[] {});}
		public virtual string[] GetPathsFromGroup (string group) {return (new String[] {});}

		public virtual int CardCount (String group) {return(0);}
		public virtual String[]  DeleteGroup (String _group) {return (new String[] {});}
		public virtual bool DoesGroupExists (string group) {return (false);}

		//
		//		Auto save routine
		//
		public string AutoSaveCard(string id, string info, bool byBIN) 
		{
			DateTime now;
			now = System.DateTime.Now;

			string strAutoGroup;
			strAutoGroup = "AutoSave";
			// With byBIN, an id such as 412345678 goes to AutoSave412345 and ABC to AutoSaveABC; a
			// non-alphanumeric character in the first six, or a one-character id, keeps plain
			// AutoSave.
			if (byBIN && id.Length > 1) 
			{
				Regex rgx = new Regex("[^A-Za-z0-9]");
				if(!rgx.IsMatch(id.Substring(0, Math.Min(6, id.Length))))
					if (id.Length < 6) strAutoGroup = strAutoGroup + id;
					else strAutoGroup = strAutoGroup + id.Substring(0,6);
			}
			
			string[] groups = this.GetCardGroups();
			System.Collections.IEnumerator eg = groups.GetEnumerator();
			string sOneGroup = "";
			bool bGroupAvailable;
			bGroupAvailable = true;
			while (eg.MoveNext())
			{
				sOneGroup = (string) eg.Current;
				if (strAutoGroup == sOneGroup)
					bGroupAvailable = false;
			}
			if (bGroupAvailable)
				this.AddGroup(strAutoGroup);

			// Nothing is written to the card file here; the group entry records only the file
			// name, and the full path is returned.
			string autoPath = this.GenerateNextAvailableCardFile();

			this.AddCardToGroup(strAutoGroup, id, now.ToOADate(), info, "", "", "", autoPath);
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_card_save, id + "|" + autoPath);
			return (this.msSavedFilePath + "\\" + autoPath);
		}

		public string GenerateNextAvailableCardFile()
		{
			int cardfile = FindNextAvailableCardFile();
			return ("SavedCard" + cardfile.ToString("D05") + (FormMain.encryptSavedCards ? ".bir" : ".xml"));
		}
	
		private int FindNextAvailableCardFile()
		{
			string ext = FormMain.encryptSavedCards ? ".bir" : ".xml";
			// Scanning starts at the number stored by the previous call, and the found number is
			// stored back, so if the file is never created the same name comes out next time.
			int cardfile = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "LastCardFile", 1);
			bool hasWrapped = false;
			while (File.Exists(this.msSavedFilePath + "\\SavedCard" + cardfile.ToString("D05") + ext))
			{
				// Past 99999 the counter restarts at 1 once; if the scan passes 99999 again it
				// keeps counting, giving six-digit names.
				if (++cardfile > 99999) // if digits are exhausted, wrap around once.
				{
					if(!hasWrapped)
					{
						cardfile = 1;
						hasWrapped = true;
					}
				}
			}
			FormMain.mGenSetAccess.SetConfigString("GENERAL", "LastCardFile", cardfile.ToString(), true);
			return cardfile;
		}

		public static void TransferCardList(CCardDatabase source, CCardDatabase dest)
		{			
			// delete all groups from destination list
			string[] deletelist = dest.GetCardGroups();
			foreach(string s in deletelist) {
				dest.DeleteGroup(s);
			}

			string[] sourcelist = source.GetCardGroups();

			string [] parser;
			string [] cardarray;
			string pathnow;
			double num;

			foreach(string s in sourcelist)
			{
				cardarray = source.GetCardsFromGroup(s.Substring(0,s.Length));
				dest.AddGroup(s);
				foreach(string card in cardarray)
				{
					// Card entries are expected as pipe-separated PAN, date and four info fields;
					// an unparsable date becomes 0.
					parser = card.Split('|');
					num = 0.0;
					double.TryParse(parser[1],out num);
					pathnow = source.GetCardPathInGroupWithPANAndDS(s.Substring(0,s.Length), parser[0], num);
					// The stored path drops msMelveRelDir and one separator character, leaving the
					// part below that directory.
					dest.AddCardToGroup(s.Substring(0,s.Length), parser[0], num, parser[2], parser[3],  parser[4], parser[5], pathnow.Substring(FormMain.msMelveRelDir.Length + 1));
				}
			}
		}
	}
}
