using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	public partial class FormMain
	{
		/// <summary>
		/// Creates the driver of a reader type and initialises it. A reader that can't be opened
		/// (no device, no driver library, no driver for the type) is reported and null returned;
		/// the simulator opens only with the CE_CARD_SIM licence.
		/// </summary>
		public static CCardReader OpenCardReader(CCardReader.SupportedReaders type, string reason)
		{
			CCardReader rdr = null;
			string failure = string.Empty;
			try
			{
				switch (type)
				{
					case CCardReader.SupportedReaders.P88: rdr = new CP88(); break;
					case CCardReader.SupportedReaders.CT_CARD_SIM_CONTACT:
					case CCardReader.SupportedReaders.CT_CARD_SIM_CONTACTLESS:
						if (Permissions.Authorised("CE_CARD_SIM") == 0)
							return null;
						rdr = new CSimReader(type == CCardReader.SupportedReaders.CT_CARD_SIM_CONTACTLESS);
						break;
					case CCardReader.SupportedReaders.Sankyo3K7:
						rdr = new Sankyo(Permissions.Authorised("CE_NO_CONTACT") == 0, Permissions.Authorised("CE_CONTACTLESS") != 0);
						break;
					case CCardReader.SupportedReaders.Magtek350: rdr = new CMagtekIS350(); break;
					case CCardReader.SupportedReaders.Sankyo3R1: rdr = new Sankyo3R1(); break;
					case CCardReader.SupportedReaders.MP65: rdr = new MP65(); break;
					case CCardReader.SupportedReaders.ViVOtech: rdr = new CVivoTech(); break;
					case CCardReader.SupportedReaders.OTI6: rdr = new OTI(true); break;
					case CCardReader.SupportedReaders.READER_OTI_S5000: rdr = new OTI(false); break;
					case CCardReader.SupportedReaders.SwipeReader: rdr = new SwipeReader(); break;
					case CCardReader.SupportedReaders.In2Pay_SD: rdr = new SD_1(); break;
					case CCardReader.SupportedReaders.Magtek380: rdr = new CMagtekIS380(); break;
					case CCardReader.SupportedReaders.P89: rdr = new CP89(); break;
					case CCardReader.SupportedReaders.SimDiag: rdr = new SimDiag(); break;
				}
				if (rdr != null && rdr.Initialise(reason))
					return rdr;
			}
			catch (Exception e)
			{
				// A missing driver library only fails on its first call.
				failure = "\r\n" + e.Message;
			}
			MessageBox.Show(CCardReader.strReaderName[(int)type] + " could not be opened." + failure, reason, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return null;
		}

		/// <summary>
		/// Opens the one reader of the single-reader setup (FormReaderSetup2), which serves as both
		/// the contact and the contactless reader.
		/// </summary>
		public static CCardReader OpenCardReader2(CCardReader.SupportedReaders type, string reason)
		{
			CCardReader rdr = OpenCardReader(type, reason);
			if (rdr != null)
			{
				// FormReaderSetup2 has just emptied cardReader and adds this reader at index 0.
				selectedReaders[0] = selectedReaders[1] = 0;
				selectedReaders[2] = selectedReaders[3] = -1;
				readerSets[0] = new CardReaderSet(rdr, null, 3);
				readerSets[1] = new CardReaderSet(rdr, null, 3);
				currentReader = readerSets[0];
				currentReader.SetCurrent(true);
			}
			return rdr;
		}

		/// <summary>
		/// Opens the readers saved by the reader setup dialogs in readercollection.xml, in their
		/// order, and builds the contact and contactless reader sets from their Selected bits (1
		/// contact, 2 contactless, 4 second contact, 8 second contactless). A reader that doesn't
		/// open is left out.
		/// </summary>
		public static void OpenReaderCollection()
		{
			string path = m_sAppPath + "\\readercollection.xml";
			if (!File.Exists(path))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("Reader"))
			{
				CCardReader rdr = OpenCardReader((CCardReader.SupportedReaders)int.Parse(e.InnerText), "Reader Collection");
				if (rdr == null)
					continue;
				int selected = int.Parse(e.GetAttribute("Selected"));
				for (int k = 0; k < 4; k++)
				{
					if ((selected & (1 << k)) != 0)
						selectedReaders[k] = cardReader.Count;
				}
				cardReader.Add(rdr);
				if (dongledReader == null && rdr.Dongled())
					dongledReader = rdr;
			}
			if (cardReader.Count > 0)
			{
				CCardReader[] crdr = new CCardReader[4];
				for (int k = 0; k < 4; k++)
					crdr[k] = selectedReaders[k] >= 0 ? (CCardReader)cardReader[selectedReaders[k]] : null;
				readerSets[0] = new CardReaderSet(crdr[0], crdr[2], 3);
				readerSets[1] = new CardReaderSet(crdr[1], crdr[3], 3);
				currentReader = readerSets[0];
				currentReader.SetCurrent(true);
			}
		}
	}
}
