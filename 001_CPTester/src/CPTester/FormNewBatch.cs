/*
 * Gathers the settings for a new batch and stores them in a BatchData object. The constructor
 * localizes the captions, takes the three info labels from the configuration, suggests a name
 * built from the current date and time, and preselects both lists from the defaults of a fresh
 * BatchData. OK copies the entries into that object and closes with DialogResult.OK, and the
 * caller then reads the object through GetBatchInfo.
 */
using System;
using System.Windows.Forms;

namespace CPTester
  {
  public partial class FormNewBatch : Form
    {
    private BatchData batch;

    public FormNewBatch()
      {
      InitializeComponent();

      this.Text = FormMain.lang.GetMessage(457);
      buttonOK.Text = FormMain.lang.GetMessage(187);
      buttonCancel.Text = FormMain.lang.GetMessage(340);
      nameLabel.Text = FormMain.lang.GetMessage(191);
      sizeLabel.Text = FormMain.lang.GetMessage(196);
      saveLabel.Text = FormMain.lang.GetMessage(454);
      retestLabel.Text = FormMain.lang.GetMessage(456);
      buttonHelp.Text = FormMain.lang.GetMessage(271);

      infoLabel1.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info1", "Info 1");
      infoLabel2.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info2", "Info 2");
      infoLabel3.Text = FormMain.mGenSetAccess.GetConfigString("Database", "Info3", "Info 3");

      batch = new BatchData();

      DateTime x = DateTime.Now;
      batchName.Text = FormMain.lang.GetMessage(273) + " " + x.ToShortDateString() + " " + x.ToShortTimeString();

      // These items must be added before SelectedIndex is set below, and their order must match
      // the values of MelveRelMode, since the index is cast to and from that enum.
      saveOptions.Items.Add(FormMain.lang.GetMessage(453));
      saveOptions.Items.Add(FormMain.lang.GetMessage(192));
      saveOptions.Items.Add(FormMain.lang.GetMessage(193));

      retestMode.SelectedIndex = (int)batch.retestMode;
      saveOptions.SelectedIndex = (int)batch.saveMode;
      batchSize.Text = "0";

      helpProvider1.HelpNamespace = "CPTHelp.chm";
      }

    private void buttonOK_Click(object sender, EventArgs e)
      {
      batch.retestMode = (BatchData.FailRetestMode)retestMode.SelectedIndex;
      batch.saveMode = (BatchData.MelveRelMode)saveOptions.SelectedIndex;
      batch.name = batchName.Text;
      batch.info[0] = info1.Text;
      batch.info[1] = info2.Text;
      batch.info[2] = info3.Text;
      // A blank or non-numeric entry such as "abc" gives a maxCount of 0.
      if(!Int32.TryParse(batchSize.Text, out batch.maxCount))
        batch.maxCount = 0;
      DialogResult = System.Windows.Forms.DialogResult.OK;
      Close();
      }

    /// <summary>
    /// Returns the same instance every time. Only buttonOK_Click copies the entries into it, so
    /// after Cancel it still holds the BatchData defaults.
    /// </summary>
    public BatchData GetBatchInfo()
      {
      return batch;
      }

    /// <summary>
    /// Bring up the dialog help.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonHelp_Click(object sender, EventArgs e)
      {
      FormMain.currentInstance.AppHelp(this, "html\\hs430.htm");
      }

    }
  }
