using System;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// The results of one card test as XML (EngLog.results): the card, each application with its
	/// AID and ICS, and the pass / fail / warning / n/a verdicts the scripts report with
	/// "SetReportData XML...". Written by Save when a path has been set.
	/// </summary>
	public class ResultsFile
	{
		XmlDocument doc;
		XmlElement application;		// the application results go to; null until one is needed
		string savePath;

		public ResultsFile()
		{
			doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("results"));
		}

		public void Save()
		{
			if (savePath != null)
			{
				doc.Save(savePath);
			}
		}

		public void SetSavePath(string path)
		{
			savePath = path;
		}

		public void InsertFailNode(string info)
		{
			AddResultsNode("fail", info);
		}

		public void InsertWarningNode(string info)
		{
			AddResultsNode("warning", info);
		}

		public void InsertPassNode(string info)
		{
			AddResultsNode("pass", info);
		}

		public void InsertNANode(string info)
		{
			AddResultsNode("na", info);
		}

		public void AddResultsNode(string name, string info)
		{
			Current().AppendChild(doc.CreateElement(name)).InnerText = info;
		}

		/// <summary>
		/// The ICS of the current application: reference, script and the ICS body (XML).
		/// </summary>
		public void InsertICS(string reference, string script, string body)
		{
			XmlElement ics = (XmlElement)Current().AppendChild(doc.CreateElement("ICS"));
			ics.SetAttribute("reference", reference);
			ics.SetAttribute("script", script);
			ics.InnerXml = body;
		}

		/// <summary>
		/// Takes an ICS element as it is and returns its reference, script and body.
		/// </summary>
		public string[] InsertICS(XmlNode node)
		{
			XmlElement ics = (XmlElement)Current().AppendChild(doc.ImportNode(node, true));
			return new string[] { ics.GetAttribute("reference"), ics.GetAttribute("script"), ics.InnerXml };
		}

		/// <summary>
		/// Adds to the current ICS: a reference or script that is not empty replaces the one held,
		/// the body goes after the one held.
		/// </summary>
		public void AppendICS(string reference, string script, string body)
		{
			XmlElement ics = (XmlElement)Current().SelectSingleNode("ICS[last()]");
			if (ics == null)
			{
				InsertICS(reference, script, body);
				return;
			}
			if (reference.Length > 0)
			{
				ics.SetAttribute("reference", reference);
			}
			if (script.Length > 0)
			{
				ics.SetAttribute("script", script);
			}
			ics.InnerXml += body;
		}

		public string GetCurrentICSXML()
		{
			XmlNode ics = Current().SelectSingleNode("ICS[last()]");
			return ics == null ? string.Empty : ics.OuterXml;
		}

		/// <summary>
		/// "-amd name value": sets the value of the ICS item for Tcl variable name, adding the item
		/// when the ICS has none.
		/// </summary>
		public void AmendICS(string args)
		{
			string[] parts = args.Substring(4).Trim().Split(new char[] { ' ' }, 2);
			if (Current().SelectSingleNode("ICS") == null)
			{
				InsertICS(string.Empty, string.Empty, string.Empty);
			}
			XmlNode ics = Current().SelectSingleNode("ICS[last()]");
			XmlNode item = ics.SelectSingleNode("item[tclVar='" + parts[0] + "']");
			if (item == null)
			{
				item = ics.AppendChild(doc.CreateElement("item"));
				item.AppendChild(doc.CreateElement("tclVar")).InnerText = parts[0];
				item.AppendChild(doc.CreateElement("value"));
			}
			item.SelectSingleNode("value").InnerText = parts.Length > 1 ? parts[1] : string.Empty;
		}

		public void CreateApplication(bool contactless)
		{
			application = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("application"));
			application.SetAttribute("interface", contactless ? "contactless" : "contact");
		}

		public void InsertAID(string aid)
		{
			Current().SetAttribute("AID", aid);
		}

		public void AddCardId(string pan)
		{
			doc.DocumentElement.SetAttribute("card", pan);
		}

		XmlElement Current()
		{
			if (application == null)
			{
				CreateApplication(false);
			}
			return application;
		}
	}
}
