namespace CPTester
{
	/// <summary>
	/// What the Tcl commands of the test scripts ask of the main form.
	/// </summary>
	public partial class FormMain
	{
		// Tcl "prompt": shows the current reader's prompt picture with that number (as
		// promptImageList1 names it), e.g. 4 for the reader's prompt4 image.
		public void SetPromptIcon2(int icon)
		{
			SetCardReaderImage(icon);
		}
	}
}
