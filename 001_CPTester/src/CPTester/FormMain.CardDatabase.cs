using System;
using System.IO;
using System.Windows.Forms;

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
