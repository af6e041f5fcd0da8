/*
 * Loads an optional XML table from a directory prefix and uses it to relate old and new values per
 * setting, comparing case-insensitively. The constructor records whether the table loaded; IsMatch
 * and Update then find the root's child at the setting path and scan its item elements, pairing
 * each result with its previous entries.
 */
using System;
using System.IO;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// this class handles translations from one letter ID to a reference in XML files
	/// </summary>
	public class ICS_Translation
	{
		private XmlDocument	xdoc;
		private bool		docFound;

		public ICS_Translation(String tableSource)
		{
			// tableSource is joined directly, so it must end with a path separator.
			String str = tableSource + "ics_Xlat.xml";
			if (File.Exists(str))
			{
				docFound = true;

				try
				{
					this.xdoc = new XmlDocument();
					// A null resolver keeps Load from fetching external resources.
					this.xdoc.XmlResolver = null;
					this.xdoc.Load(str);
				}
				catch
				{
					docFound = false;
				}
			}
			else
				docFound = false;
		}

		public bool IsMatch(String setting, String required, String attempt)
		{
			// Direct equality is checked before the table, so "a" against "A" is true without one.
			if (required.ToUpper() == attempt.ToUpper())
				return true;

			if (!docFound)
				return false;

			XmlNode node = this.xdoc.DocumentElement.SelectSingleNode(setting);
			if (node == null)
				return false;

			XmlNodeList nodeList = node.SelectNodes("item");
			foreach (XmlNode subNode1 in nodeList)
			{
				XmlNode subnode = subNode1.SelectSingleNode("result");
				if (subnode != null)
				{
					// A match needs attempt to equal an item's result and required to equal one of
					// that item's previous entries.
					if (attempt.ToUpper() == subnode.InnerText.ToUpper())
					{
						XmlNodeList prevList = subNode1.SelectNodes("previous");
						foreach (XmlNode prevNode in prevList)
						{
							if (required.ToUpper() == prevNode.InnerText.ToUpper())
								return true;
						}
					}
				}
			}

			return false;
		}

		public String Update(String setting, String required)
		{
			if (!docFound)
				return required;
      
			XmlNode node = this.xdoc.DocumentElement.SelectSingleNode(setting);
			if (node == null)
				return required;

			XmlNodeList nodeList = node.SelectNodes("item");
			foreach (XmlNode subNode1 in nodeList)
			{
				XmlNodeList prevList = subNode1.SelectNodes("previous");
				foreach (XmlNode prevNode in prevList)
				{
					// The first item listing required as previous supplies its result as stored;
					// otherwise required comes back unchanged.
					if (required.ToUpper() == prevNode.InnerText.ToUpper())
					{
						XmlNode subnode = subNode1.SelectSingleNode("result");
						if (subnode != null)
							return subnode.InnerText;
					}
				}
			}

			return required;
		}
	}
}
