using System;
using System.Windows.Forms;

namespace CPTester
  {
  /// <summary>
  /// A dialog to search the interface for a string.
  /// </summary>
  public partial class FormFind : Form
    {
    private FormMain mainScreen;
    /// <summary>
    /// The TextBox that stores the standard search terms in the dialog's drop-down list of
    /// memories.
    /// </summary>
    MemoryTextBox finders;
    private int lastPosLog;
    private int lastPosCert;
    private int lastPosExtra;
    private int lastPosReport;
    private IntPtr lastPosTree;

    string lastSearchString;

    /// <summary>
    /// Construct by setting up the dialog, the event handlers, and the initial memory state.
    /// </summary>
    /// <param name="host">The main screen will be window used for this search.</param>
    public FormFind(FormMain host)
      {
      InitializeComponent();
      SetupMessages();

      mainScreen = host;
      // Keeps up to 15 remembered terms, matching the combo's MaxDropDownItems.
      finders = new MemoryTextBox(findString, "Search", 15);
      // Preselect the first remembered entry, if there is one.
      if(findString.Items.Count > 0)
        findString.SelectedIndex = 0;
      lastPosLog = 0;
      lastPosCert = 0;
      lastPosExtra = 0;
      lastPosReport = 0;
      lastPosTree = IntPtr.Zero;
      }

    /// <summary>
    /// Get a search string and save it in the memory drop-list.
    /// </summary>
    /// <returns>The search string to use.</returns>
    string GetSearchString()
      {
      string searchTerm = findString.Text;
      finders.RememberCurrent();
      return searchTerm;
      }

    /// <summary>
    /// Finds a string in the passed interface screen and moves to that screen.
    /// </summary>
    private void GoFind(bool next)
      {
      string searchTerm = GetSearchString();
      // Kept so TextChanged can tell whether the typed text differs from the last search.
      lastSearchString = searchTerm;

      int findCode;
      int lastPos;
      IntPtr lastTreePos;
      // The comparer is used only by the tree search; the other screens take the flags in
      // findCode.
      StringComparison comparer = StringComparison.CurrentCultureIgnoreCase;
      findCode = 0;
      if(checkUseCase.Checked)
        {
        findCode |= FormMain.FIND_CASE;
        comparer = StringComparison.CurrentCulture;
        }
      if(checkWholeWord.Checked)
        findCode |= FormMain.FIND_WORD;

      // Tab index becomes a MainScreenMode. Tabs after index 5 (CAT) or 4 (PRO) are shifted down
      // one so they line up with the enum; with CAT, tab 6 is handled as mode 5.
      FormMain.MainScreenMode screenMode = (FormMain.MainScreenMode)mainScreen.tabControl1.SelectedIndex;
      if(((FormMain.productName.Contains("CAT")) && (mainScreen.tabControl1.SelectedIndex > 5)) ||
         ((FormMain.productName.Contains("PRO")) && (mainScreen.tabControl1.SelectedIndex > 4)))
        screenMode--;
      switch(screenMode)
        {
        case FormMain.MainScreenMode.SCREEN_LOG:
          // Find Next resumes one past the last hit (hit at 120, next search starts at 121); a
          // stored 0 means no earlier hit, so it starts from the top.
          if(next)
            lastPos = lastPosLog > 0 ? lastPosLog + 1 : 0;
          else
            lastPos = 0;
          lastPosLog = FormMain.engineeringLog.FindString(lastPos, searchTerm, findCode);
          // A result of 0 is treated as no match. Enter then goes to Find First, so the next try
          // restarts from the top.
          if(lastPosLog == 0)
            {
            MessageBox.Show(FormMain.lang.GetMessage(341), FormMain.lang.GetMessage(342));
            AcceptButton = buttonFirst;
            return;
            }
          FormMain.engineeringLog.LoadLog("highlight");
	      break;
        case FormMain.MainScreenMode.SCREEN_TREE:
          // The tree position is a node handle; IntPtr.Zero means search from the first node.
          if(next)
            lastTreePos = lastPosTree;
          else
            lastTreePos = IntPtr.Zero;
          lastPosTree = TclInterpreter.SearchTree(searchTerm, lastTreePos, comparer);
          if(lastPosTree == IntPtr.Zero)
            {
            MessageBox.Show(FormMain.lang.GetMessage(341), FormMain.lang.GetMessage(342));
            AcceptButton = buttonFirst;
            return;
            }
          // Turn the returned handle back into a node of the results tree so it becomes the
          // selection.
          mainScreen.treeViewDetailedResults.SelectedNode = TreeNode.FromHandle(mainScreen.treeViewDetailedResults, lastPosTree);
          break;
        case FormMain.MainScreenMode.SCREEN_CERT:
          if(next)
            lastPos = lastPosCert > 0 ? lastPosCert + 1 : 0;
          else
            lastPos = 0;
	      lastPosCert = FormMain.summary.FindString(lastPos, searchTerm, findCode);
          if(lastPosCert == 0)
            {
            MessageBox.Show(FormMain.lang.GetMessage(341), FormMain.lang.GetMessage(342));
            AcceptButton = buttonFirst;
            return;
            }
	      break;
        case FormMain.MainScreenMode.SCREEN_EXTRA:
          // With no finder on the extra screen the search does nothing and shows no message.
          if(FormMain.currentInstance.extraFinder != null)
            {
            if(next)
              lastPos = lastPosExtra > 0 ? lastPosExtra + 1 : 0;
            else
              lastPos = 0;
            lastPosExtra = FormMain.currentInstance.extraFinder.FindString(lastPos, searchTerm, findCode);
            if(lastPosExtra == 0)
              {
              MessageBox.Show(FormMain.lang.GetMessage(341), FormMain.lang.GetMessage(342));
              AcceptButton = buttonFirst;
              return;
              }
            // Reload without cache, then jump to the highlight anchor in the same file.
            FormMain.currentInstance.GetExtraBrowser().Refresh(WebBrowserRefreshOption.Completely);
            FormMain.currentInstance.GetExtraBrowser().Navigate(FormMain.currentInstance.extraFinder.pathName + "#highlight");
            }
          break;
        case FormMain.MainScreenMode.SCREEN_REPORT:
            // With no report finder the search does nothing and shows no message.
            if(TclInterpreter.reportFinder != null)
            {
                if (next)
                    lastPos = lastPosReport > 0 ? lastPosReport + 1 : 0;
                else
                    lastPos = 0;
                lastPosReport = TclInterpreter.reportFinder.FindString(lastPos, searchTerm, findCode);
                if (lastPosReport == 0)
                {
                    MessageBox.Show(FormMain.lang.GetMessage(341), FormMain.lang.GetMessage(342));
                    AcceptButton = buttonFirst;
                    return;
                }
                FormMain.currentInstance.webBrowserReport.Refresh(WebBrowserRefreshOption.Completely);
                FormMain.currentInstance.webBrowserReport.Navigate(TclInterpreter.reportFinder.pathName + "#highlight");
            }
          break;
        }
      }

      /// <summary>
      /// Search the document for the next (or first) search string.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
    private void buttonFind_Click(object sender, EventArgs e)
      {
      GoFind(true);
      // Save after searching so the term just remembered persists.
      finders.SaveMemory();
      }

    /// <summary>
    /// User wants to close the dialog, so do it!
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonCancel_Click(object sender, EventArgs e)
      {
      // Hide rather than close, so the stored positions survive and FormClosed is not raised.
      this.Hide();
      }

    /// <summary>
    /// User wants to start a new search from the beginning of the document, so do it!
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonFirst_Click(object sender, EventArgs e)
      {
      GoFind(false);
      finders.SaveMemory();
      // After a first search, Enter continues with Find Next.
      AcceptButton = buttonFind;
      }

    /// <summary>
    /// User is typing an altered search pattern, so start at the beginning.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void findString_TextChanged(object sender, EventArgs e)
      {
      // Same text as the last search lets Enter continue; changed text makes Enter start again
      // from the top.
      if(findString.Text == lastSearchString)
        AcceptButton = buttonFind;
      else
        AcceptButton = buttonFirst;
      }

    /// <summary>
    /// Make sure the main screen knows this dialog is gone
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void FormFind_FormClosed(object sender, FormClosedEventArgs e)
      {
      // Tell the main screen this dialog is gone.
      FormMain.currentInstance.SearchDisposed();
      }

    /// <summary>
    /// Set up all the initial messages for this screen.
    /// </summary>
    private void SetupMessages()
      {
      this.Text = FormMain.lang.GetMessage(337);
      labelFind.Text = FormMain.lang.GetMessage(337);
      checkUseCase.Text = FormMain.lang.GetMessage(444);
      checkWholeWord.Text = FormMain.lang.GetMessage(445);
      buttonFind.Text = FormMain.lang.GetMessage(373);
      buttonCancel.Text = FormMain.lang.GetMessage(88);
      buttonFirst.Text = FormMain.lang.GetMessage(446);
      }
    }
  }
