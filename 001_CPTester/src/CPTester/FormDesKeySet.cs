using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The DES key lists of DesKeySet (DesKeyFiles.txt, or its three default lists) and the keys
	/// of one list: a line "index key key ..." per entry, added, edited or deleted by its index.
	/// Keys are space separated and checked with CheckKeyFormat for the list's type.
	/// </summary>
	public class FormDesKeySet : Form
	{
		private DesKeySet keySet;
		private string keyFile;

		private ComboBox comboBoxKeyList;
		private ListBox listBoxIndex;
		private Label labelIndex;
		private TextBox textBoxIndex;
		private Label labelKeys;
		private TextBox textBoxKeys;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonDelete;
		private Button buttonClose;

		public FormDesKeySet()
		{
			InitializeComponent();
			keySet = new DesKeySet();
			comboBoxKeyList.Items.AddRange(keySet.getKeyFileNames());
			comboBoxKeyList.SelectedIndex = 0;
		}

		private void comboBoxKeyList_SelectedIndexChanged(object sender, EventArgs e)
		{
			keyFile = FormMain.m_sDesKeyPath + "\\" + keySet.getKeyFileList()[comboBoxKeyList.SelectedIndex];
			LoadIndices();
		}

		private void LoadIndices()
		{
			listBoxIndex.Items.Clear();
			if (System.IO.File.Exists(keyFile))
				listBoxIndex.Items.AddRange(keySet.getDesKeyIndices(keyFile).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
		}

		private void listBoxIndex_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listBoxIndex.SelectedIndex < 0)
				return;
			string[] keys = keySet.GetSingleKey(keyFile, (string)listBoxIndex.SelectedItem);
			textBoxIndex.Text = keys[0];
			textBoxKeys.Text = string.Join(" ", keys, 1, keys.Length - 1);
		}

		// The keys typed, or null after telling which one has the wrong format.
		private string[] GetKeys()
		{
			string[] keys = textBoxKeys.Text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string key in keys)
			{
				if (keySet.CheckKeyFormat(key, keySet.getKeyFileType(comboBoxKeyList.SelectedIndex)))
				{
					MessageBox.Show("Wrong key format: " + key, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return null;
				}
			}
			return keys;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string[] keys = GetKeys();
			if (keys == null || textBoxIndex.Text.Trim().Length == 0)
				return;
			if (keySet.addSingleKey(keyFile, textBoxIndex.Text, keys)
				&& MessageBox.Show("Index " + textBoxIndex.Text + " exists, overwrite it?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				keySet.EditSingleKey(keyFile, textBoxIndex.Text, keys);
			LoadIndices();
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			string[] keys = GetKeys();
			if (keys == null || textBoxIndex.Text.Trim().Length == 0)
				return;
			keySet.EditSingleKey(keyFile, textBoxIndex.Text, keys);
			LoadIndices();
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			if (textBoxIndex.Text.Trim().Length == 0)
				return;
			keySet.DeleteKey(keyFile, textBoxIndex.Text);
			textBoxIndex.Text = textBoxKeys.Text = "";
			LoadIndices();
		}

		private void InitializeComponent()
		{
			this.comboBoxKeyList = new ComboBox();
			this.listBoxIndex = new ListBox();
			this.labelIndex = new Label();
			this.textBoxIndex = new TextBox();
			this.labelKeys = new Label();
			this.textBoxKeys = new TextBox();
			this.buttonAdd = new Button();
			this.buttonEdit = new Button();
			this.buttonDelete = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			this.comboBoxKeyList.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxKeyList.Location = new System.Drawing.Point(12, 12);
			this.comboBoxKeyList.Name = "comboBoxKeyList";
			this.comboBoxKeyList.Size = new System.Drawing.Size(200, 21);
			this.comboBoxKeyList.SelectedIndexChanged += new EventHandler(this.comboBoxKeyList_SelectedIndexChanged);
			this.listBoxIndex.Location = new System.Drawing.Point(12, 40);
			this.listBoxIndex.Name = "listBoxIndex";
			this.listBoxIndex.Size = new System.Drawing.Size(200, 212);
			this.listBoxIndex.SelectedIndexChanged += new EventHandler(this.listBoxIndex_SelectedIndexChanged);
			this.labelIndex.Location = new System.Drawing.Point(224, 12);
			this.labelIndex.Name = "labelIndex";
			this.labelIndex.Size = new System.Drawing.Size(300, 16);
			this.labelIndex.Text = "Index";
			this.textBoxIndex.Location = new System.Drawing.Point(224, 30);
			this.textBoxIndex.Name = "textBoxIndex";
			this.textBoxIndex.Size = new System.Drawing.Size(300, 20);
			this.labelKeys.Location = new System.Drawing.Point(224, 58);
			this.labelKeys.Name = "labelKeys";
			this.labelKeys.Size = new System.Drawing.Size(300, 16);
			this.labelKeys.Text = "Keys (space separated)";
			this.textBoxKeys.Location = new System.Drawing.Point(224, 76);
			this.textBoxKeys.Multiline = true;
			this.textBoxKeys.Name = "textBoxKeys";
			this.textBoxKeys.Size = new System.Drawing.Size(300, 140);
			this.buttonAdd.Location = new System.Drawing.Point(224, 229);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.Text = "Add";
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonEdit.Location = new System.Drawing.Point(305, 229);
			this.buttonEdit.Name = "buttonEdit";
			this.buttonEdit.Size = new System.Drawing.Size(75, 23);
			this.buttonEdit.Text = "Edit";
			this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
			this.buttonDelete.Location = new System.Drawing.Point(386, 229);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75, 23);
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(449, 264);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.Text = "Close";
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(536, 299);
			this.Controls.AddRange(new Control[] { this.comboBoxKeyList, this.listBoxIndex, this.labelIndex, this.textBoxIndex,
				this.labelKeys, this.textBoxKeys, this.buttonAdd, this.buttonEdit, this.buttonDelete, this.buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDesKeySet";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "DES Key Sets";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
