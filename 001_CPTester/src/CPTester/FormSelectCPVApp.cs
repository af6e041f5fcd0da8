using System.Windows.Forms;

namespace CPTester
{
	// Lets the operator choose which applications (and transaction contexts) of a card image are tested
	public class FormSelectCPVApp : Form
	{
		private CheckedListBox listApplications;

		public FormSelectCPVApp()
		{
			Text = "Select Applications to Test";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			listApplications = new CheckedListBox();
			listApplications.Dock = DockStyle.Fill;
			listApplications.CheckOnClick = true;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.AutoSize = true;
			Button buttonCancel = new Button();
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			Button buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttons.Controls.Add(buttonCancel);
			buttons.Controls.Add(buttonOK);
			Controls.Add(listApplications);
			Controls.Add(buttons);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		// Adds a line, ticked, for one application ("[PayPass ]AID [transaction context]")
		public void AddApplication(string description)
		{
			listApplications.Items.Add(description, true);
		}

		// Bit j is set when line j is ticked
		public int GetSelections()
		{
			int selections = 0;
			foreach (int index in listApplications.CheckedIndices)
				selections |= 1 << index;
			return selections;
		}
	}
}
