using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The card database's group management: lists the store's groups with their card counts, adds
	/// a group and deletes a group together with its saved card files.
	/// </summary>
	public class FormCardDatabaseGroupControl : Form
	{
		private CCardDatabase carddatabase;

		private ListView listViewGroups;
		private TextBox textBoxGroup;
		private Button buttonAdd;
		private Button buttonDelete;
		private Button buttonOK;

		public FormCardDatabaseGroupControl(CCardDatabase db)
		{
			InitializeComponent();
			carddatabase = db;

			this.Text = FormMain.lang.GetMessage(60); // Card Groups
			buttonDelete.Text = FormMain.lang.GetMessage(285);
			buttonOK.Text = FormMain.lang.GetMessage(272); // Exit

			ListGroups();
		}

		private void ListGroups()
		{
			listViewGroups.Items.Clear();
			string[] groups = carddatabase.GetCardGroups();
			Array.Sort(groups);
			foreach (string s in groups)
			{
				listViewGroups.Items.Add(new ListViewItem(new string[] { CCardDatabase.ShowSpaces(s), carddatabase.CardCount(s).ToString() }));
			}
			buttonDelete.Enabled = false;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			// Stored names have their spaces hidden, as FormCardDatabase shows and finds them.
			string group = CCardDatabase.HideSpaces(textBoxGroup.Text.Trim());
			if (group == "")
			{
				return;
			}
			if (carddatabase.DoesGroupExists(group))
			{
				MessageBox.Show("Group " + textBoxGroup.Text + " already exists", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			carddatabase.AddGroup(group);
			textBoxGroup.Text = "";
			ListGroups();
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			ListViewItem item = listViewGroups.SelectedItems[0];
			if (MessageBox.Show("Delete group " + item.Text + " and its " + item.SubItems[1].Text + " cards?", this.Text,
				MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
			{
				return;
			}
			// DeleteGroup returns the full paths of the group's card files.
			foreach (string path in carddatabase.DeleteGroup(item.Text))
			{
				Utilities.WipeFile(path);
			}
			ListGroups();
		}

		private void listViewGroups_SelectedIndexChanged(object sender, EventArgs e)
		{
			buttonDelete.Enabled = (listViewGroups.SelectedItems.Count == 1);
		}

		private void InitializeComponent()
		{
			this.listViewGroups = new ListView();
			this.textBoxGroup = new TextBox();
			this.buttonAdd = new Button();
			this.buttonDelete = new Button();
			this.buttonOK = new Button();
			this.SuspendLayout();

			this.listViewGroups.Columns.Add("Group", 200, HorizontalAlignment.Left);
			this.listViewGroups.Columns.Add("Cards", 60, HorizontalAlignment.Right);
			this.listViewGroups.FullRowSelect = true;
			this.listViewGroups.HideSelection = false;
			this.listViewGroups.MultiSelect = false;
			this.listViewGroups.Location = new System.Drawing.Point(8, 8);
			this.listViewGroups.Name = "listViewGroups";
			this.listViewGroups.Size = new System.Drawing.Size(280, 216);
			this.listViewGroups.View = View.Details;
			this.listViewGroups.SelectedIndexChanged += new EventHandler(this.listViewGroups_SelectedIndexChanged);

			this.textBoxGroup.Location = new System.Drawing.Point(8, 232);
			this.textBoxGroup.Name = "textBoxGroup";
			this.textBoxGroup.Size = new System.Drawing.Size(192, 20);

			this.buttonAdd.Location = new System.Drawing.Point(208, 230);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(80, 23);
			this.buttonAdd.Text = "Add";
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);

			this.buttonDelete.Location = new System.Drawing.Point(8, 264);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(80, 23);
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(208, 264);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.Text = "Exit";

			this.AcceptButton = this.buttonAdd;
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(296, 296);
			this.Controls.Add(this.listViewGroups);
			this.Controls.Add(this.textBoxGroup);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCardDatabaseGroupControl";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Card Groups";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
