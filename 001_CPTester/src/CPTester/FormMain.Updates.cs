using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// Updates and script packages. genset GENERAL/UpdateSource names where updates come from (a URL
	/// ending in its folder, http:// or file://); without it there is no update check.
	/// </summary>
	public partial class FormMain
	{
		/// <summary>
		/// Fetches name from the update source into App\Updates. Returns the local path, or "" when
		/// there is no source or the fetch fails.
		/// </summary>
		public string GetFileFromCyvetix(string name)
		{
			string source = mGenSetAccess.GetConfigString("GENERAL", "UpdateSource", "");
			if (source.Length == 0)
			{
				return "";
			}
			string localFile = m_sAppPath + "\\Updates\\" + name;
			try
			{
				Directory.CreateDirectory(m_sAppPath + "\\Updates");
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(source.TrimEnd('/') + "/" + name, localFile);
				}
			}
			catch (Exception)
			{
				return "";
			}
			return localFile;
		}

		/// <summary>
		/// Keeps a line per downloaded update file in App\Updates\downloads.txt.
		/// </summary>
		public void RecordDownload(string fileName)
		{
			File.AppendAllText(m_sAppPath + "\\Updates\\downloads.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " " + fileName + "\r\n");
		}

		/// <summary>
		/// The update check: reads updates.xml (Product and Scripts entries, as UpdateForm takes them)
		/// from the update source and shows UpdateForm for the entries whose version differs from the
		/// installed one; with fAlways it is shown even when nothing is new ("Up To Date").
		/// </summary>
		public void CheckForUpdates(bool fAlways)
		{
			string localFile = GetFileFromCyvetix("updates.xml");
			if (localFile.Length == 0)
			{
				if (fAlways)
				{
					MessageBox.Show("No update information is available.", "Software Updates");
				}
				return;
			}
			XmlDocument available = new XmlDocument();
			available.Load(localFile);
			File.Delete(localFile);
			XmlNode product = available.DocumentElement.SelectSingleNode("Product");
			if (product != null && product.SelectSingleNode("version").InnerText == swVersion)
			{
				available.DocumentElement.RemoveChild(product);
			}
			foreach (XmlNode scripts in available.DocumentElement.SelectNodes("Scripts"))
			{
				if (scripts.SelectSingleNode("version").InnerText == scriptVersions.GetVersion(scripts.SelectSingleNode("id").InnerText))
				{
					available.DocumentElement.RemoveChild(scripts);
				}
			}
			if (fAlways || available.DocumentElement.HasChildNodes)
			{
				new UpdateForm(available.DocumentElement).ShowDialog();
			}
		}

		/// <summary>
		/// At start: installs the updates UpdateForm queued in App\Updates\waiting.xml, then empties the
		/// queue.
		/// </summary>
		public void InstallWaitingUpdates()
		{
			string waitingPath = m_sAppPath + "\\Updates\\waiting.xml";
			if (!File.Exists(waitingPath))
			{
				return;
			}
			XmlDocument waiting = new XmlDocument();
			waiting.Load(waitingPath);
			foreach (XmlNode bip in waiting.DocumentElement.SelectNodes("bip"))
			{
				if (File.Exists(bip.InnerText))
				{
					string sResults = string.Empty;
					InstallBIP(bip.InnerText, ref sResults, true, null);
					File.Delete(bip.InnerText);
				}
			}
			File.Delete(waitingPath);
		}

		/// <summary>
		/// A .bip is a zip under FileEncrypter's package key. Each package in it is a folder named after
		/// it, holding &lt;name&gt;_manifest.xml (a ScriptManifest) whose file elements (name, directory)
		/// list its files, directory being relative to the scripts folder. The files of the packages
		/// named (all when packages is null) are copied into the scripts folder with their manifest, so
		/// that ScriptVersions lists them. results gets a line per package.
		/// </summary>
		public void InstallBIP(string bipFile, ref string results, bool fShowResults, List<string> packages)
		{
			string sDirectory = m_sAppPath + "\\temp0988";
			Directory.CreateDirectory(sDirectory);
			FileEncrypter.PackageDecrypt(bipFile, sDirectory + "\\openme.zip");
			FileEncrypter.Decompress(sDirectory + "\\openme.zip", sDirectory);
			if (packages == null)
			{
				packages = new List<string>();
				foreach (string folder in Directory.GetDirectories(sDirectory))
				{
					packages.Add(Path.GetFileName(folder));
				}
			}
			foreach (string package in packages)
			{
				string sManifest = sDirectory + "\\" + package + "\\" + package + "_manifest.xml";
				if (!File.Exists(sManifest))
				{
					results += package + ": not in " + Path.GetFileName(bipFile) + "\r\n";
					continue;
				}
				XmlDocument manifest = new XmlDocument();
				manifest.Load(sManifest);
				foreach (XmlNode x in manifest.DocumentElement.SelectNodes("file"))
				{
					string sFolder = "\\" + x.Attributes["directory"].Value;
					Directory.CreateDirectory(m_sTclPath + sFolder);
					File.Copy(sDirectory + "\\" + package + sFolder + "\\" + x.Attributes["name"].Value, m_sTclPath + sFolder + "\\" + x.Attributes["name"].Value, true);
				}
				File.Copy(sManifest, m_sTclPath + "\\" + package + "_manifest.xml", true);
				results += package + ": installed\r\n";
			}
			Directory.Delete(sDirectory, true);
			if (fShowResults)
			{
				MessageBox.Show(results, "Install Packages");
			}
		}

		private void enterAuthorisationCodeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			int res = 0;
			enabler.NewAuthorisation(ref res);
		}

		private void packageLibraryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new FormPackageLibrary(lang, dongledReader != null ? dongledReader.GetDongleNumber() : "").ShowDialog();
		}

		private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CheckForUpdates(true);
		}

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MessageBox.Show(productName + "\n" + lang.GetMessage(428) + swVersionShown + "\n" + lang.GetMessage(54) + " "
				+ mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0") + "\n" + lang.GetMessage(427) + expiryDate.ToLongDateString(),
				"About " + productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
