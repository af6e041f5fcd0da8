using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// First-run dialog: asks the unit's serial number ("nnnn/nnnn", as Installation/SerialNo holds it)
	/// and saves it there on OK.
	/// </summary>
	public class FormOutOfBox : Form
	{
		private Label labelSerial;
		private TextBox textBoxSerial;
		private Button buttonOK;
		private Button buttonCancel;
		private uint serialNum;

		public FormOutOfBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The serial as CEnabler reads Installation/SerialNo: first part in the high word, second part
		/// (12 bits) in the low word.
		/// </summary>
		public uint GetSerialNum()
		{
			return serialNum;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			string[] parts = textBoxSerial.Text.Split('/');
			uint high = 0, low = 0;
			UInt32.TryParse(parts[0].Trim(), out high);
			if (parts.Length > 1)
			{
				UInt32.TryParse(parts[1].Trim(), out low);
			}
			serialNum = (high << 16) + (low & 0xfff);
			FormMain.mGenSetAccess.SetConfigString("Installation", "SerialNo", high.ToString("0000") + "/" + low.ToString("0000"), true);
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.labelSerial = new Label();
			this.textBoxSerial = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.labelSerial.AutoSize = true;
			this.labelSerial.Location = new System.Drawing.Point(12, 15);
			this.labelSerial.Name = "labelSerial";
			this.labelSerial.Text = "Serial number (nnnn/nnnn)";
			this.textBoxSerial.Location = new System.Drawing.Point(15, 35);
			this.textBoxSerial.Name = "textBoxSerial";
			this.textBoxSerial.Size = new System.Drawing.Size(250, 20);
			this.buttonOK.Location = new System.Drawing.Point(109, 70);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(190, 70);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(280, 105);
			this.Controls.Add(this.labelSerial);
			this.Controls.Add(this.textBoxSerial);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOutOfBox";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Installation";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
