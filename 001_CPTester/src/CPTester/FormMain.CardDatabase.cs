using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace CPTester
{
	/// <summary>
	/// The main window's card database and batch entries.
	/// </summary>
	public partial class FormMain
	{
		/// <summary>
		/// The batch opened for testing; while it is active each tested card is registered in it.
		/// </summary>
		public BatchData currentBatch;
		private BatchData shownBatch;
		private BatchSummaryScreen batchSummary;

		/// <summary>
		/// The card database dialog on the saved cards folder. After a test the card's PAN is
		/// passed, which prepares the last tested card to be saved.
		/// </summary>
		public void ShowCardDatabase(string pan)
		{
			FormCardDatabase fcd = new FormCardDatabase(this, pan, msMelveRelDir);
			fcd.ShowDialog();
		}

		public void cardDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowCardDatabase("");
		}

		// After a test: the card database with the tested card's PAN, to save it.
		private void saveCardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowCardDatabase(TclInterpreter.GetReportDataItem("PAN"));
		}

		private void backupCardsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Card and batch backup (*.zip)|*.zip";
			sfd.FileName = "Cards " + DateTime.Now.ToString("yyyy-MM-dd") + ".zip";
			if (!Refused(Permissions.Perms.ALLOW_EXPORT_ENTIRE_SYSTEM) && sfd.ShowDialog() == DialogResult.OK)
				BackupCardsAndBatches(sfd.FileName);
		}

		private void restoreCardsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Card and batch backup (*.zip)|*.zip";
			if (!Refused(Permissions.Perms.ALLOW_IMPORT_ENTIRE_SYSTEM) && ofd.ShowDialog() == DialogResult.OK)
				RestoreCardsAndBatches(ofd.FileName);
		}

		/// <summary>
		/// One zip of the saved cards folder (as SavedCards) and the batch folder (as batchdata).
		/// </summary>
		public void BackupCardsAndBatches(string zipPath)
		{
			using (ZipFile zip = ZipFile.Create(zipPath))
			{
				zip.BeginUpdate();
				foreach (string[] folder in BackupFolders())
				{
					foreach (string file in Directory.GetFiles(folder[1], "*", SearchOption.AllDirectories))
						zip.Add(file, folder[0] + file.Substring(folder[1].Length).Replace('\\', '/'));
				}
				zip.CommitUpdate();
			}
		}

		/// <summary>
		/// Brings the files of a backup back into the saved cards and batch folders; other files stay.
		/// </summary>
		public void RestoreCardsAndBatches(string zipPath)
		{
			using (ZipFile zip = new ZipFile(zipPath))
			{
				foreach (ZipEntry entry in zip)
				{
					foreach (string[] folder in BackupFolders())
					{
						if (entry.IsFile && entry.Name.StartsWith(folder[0] + "/"))
						{
							string target = Path.Combine(folder[1], entry.Name.Substring(folder[0].Length + 1));
							Directory.CreateDirectory(Path.GetDirectoryName(target));
							using (Stream input = zip.GetInputStream(entry), output = File.Create(target))
								input.CopyTo(output);
						}
					}
				}
			}
		}

		private static string[][] BackupFolders()
		{
			return new string[][] { new string[] { "SavedCards", new DirectoryInfo(msMelveRelDir).FullName }, new string[] { "batchdata", new DirectoryInfo(m_sBatchPath).FullName } };
		}

		/// <summary>
		/// OK from the batch manager opens the chosen or new batch for testing with its scenario;
		/// Yes shows the chosen batch's results.
		/// </summary>
		public void batchManagerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FormBatchManager fbm = new FormBatchManager();
			DialogResult result = fbm.ShowDialog();
			if (result == DialogResult.OK)
			{
				BatchData batch = fbm.GetSelectedBatch();
				if (currentBatch != null && currentBatch.active)
				{
					currentBatch.CloseBatch();
					batch.previousCurrentProfile = currentBatch.previousCurrentProfile;
				}
				currentBatch = batch;
				currentBatch.active = true;
				currentProfile = currentBatch.profilePath;
				labelBatchInfo.Text = lang.GetMessage(268) + " : " + currentBatch.name +
					" (" + currentBatch.tested.ToString() + " " + lang.GetMessage(62) + ")";
			}
			else if (result == DialogResult.Yes)
			{
				ShowBatchResults(fbm.GetSelectedBatch());
			}
		}

		/// <summary>
		/// Whether the open batch takes this card: a card new to the batch always; a card already
		/// tested only when the batch re-tests all cards, or re-tests failures and the card has no
		/// pass yet.
		/// </summary>
		public bool BatchAllowsCard(string cardid)
		{
			foreach (BatchCard bc in currentBatch.results)
			{
				if (bc.id == cardid)
				{
					return currentBatch.retestMode == BatchData.FailRetestMode.All ||
						(currentBatch.retestMode == BatchData.FailRetestMode.Fail && bc.Failed());
				}
			}
			return true;
		}

		/// <summary>
		/// After each test while the batch is active. A batch that reaches its size is closed.
		/// </summary>
		public void RegisterBatchResult(string cardid, bool failure)
		{
			if (currentBatch.RegisterCardResult(cardid, failure))
			{
				CloseCurrentBatch();
			}
		}

		public void closeBatchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (currentBatch != null && currentBatch.active)
				CloseCurrentBatch();
		}

		/// <summary>
		/// Ends testing into the batch, gives back the scenario that was loaded before it and shows
		/// the batch's results.
		/// </summary>
		private void CloseCurrentBatch()
		{
			currentBatch.CloseBatch();
			currentProfile = currentBatch.previousCurrentProfile;
			labelBatchInfo.Text = "";
			ShowBatchResults(currentBatch);
		}

		/// <summary>
		/// The batch certificate (html\batchtemp.htm filled in) in the report browser.
		/// </summary>
		public void ShowBatchResults(BatchData batch)
		{
			if (batchSummary == null)
			{
				batchSummary = new BatchSummaryScreen(webBrowserReport);
			}
			shownBatch = batch;
			batchSummary.SetBatchData(batch);
		}

		public void exportBatchCertificateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (batchSummary == null || !batchSummary.HasBatchData())
			{
				return;
			}
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "HTML (*.htm)|*.htm";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				batchSummary.ExportFile(sfd.FileName);
			}
		}

		/// <summary>
		/// The selected remote unit's batches, for viewing only.
		/// </summary>
		public void remoteBatchesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FormBatchManager fbm = new FormBatchManager(currentRemoteUnit.m_sBatchPath);
			if (fbm.ShowDialog() == DialogResult.Yes)
			{
				ShowBatchResults(fbm.GetSelectedBatch());
			}
		}

		/// <summary>
		/// The batch certificate links each saved card as card:file; following the link recalls
		/// that card's results from the batch's cards folder.
		/// </summary>
		public void webBrowserReport_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			if (e.Url.Scheme == "card" && shownBatch != null)
			{
				e.Cancel = true;
				RecoverSaveDataXMLFile(Path.GetDirectoryName(shownBatch.lastPath) + "\\cards\\" + Uri.UnescapeDataString(e.Url.AbsolutePath));
			}
		}
	}
}
