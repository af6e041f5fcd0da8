using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// Edits a hex value bit by bit. The definition node lists one byte element per byte of the
	/// value, each with up to eight bit elements naming b8 down to b1; unnamed bits show as RFU.
	/// With wildcards allowed a bit can also be left undecided, which makes its nibble X.
	/// </summary>
	public partial class FormBitField : Form
	{
		private const string hexDigits = "0123456789ABCDEF";
		private CheckBox[] bits;

		public FormBitField(string title, XmlNode definition, string value, bool wildcardAllowed)
		{
			InitializeComponent();
			Text = title;
			value = value.ToUpper();
			XmlNodeList bytes = definition.SelectNodes("byte");
			bits = new CheckBox[bytes.Count * 8];
			int y = 4;
			for (int i = 0; i < bits.Length; i++)
			{
				if (i % 8 == 0)
				{
					Label label = new Label();
					label.AutoSize = true;
					label.Location = new Point(4, y);
					label.Text = "Byte " + (i / 8 + 1);
					panelBits.Controls.Add(label);
					y += 20;
				}
				XmlNodeList names = bytes[i / 8].SelectNodes("bit");
				CheckBox box = new CheckBox();
				box.AutoSize = true;
				box.Location = new Point(20, y);
				box.ThreeState = wildcardAllowed;
				box.Text = "b" + (8 - i % 8) + "  " + (i % 8 < names.Count ? names[i % 8].InnerText : "RFU");
				// Each character of the value is one nibble: bits 0-3 of a byte take the first
				// character, bits 4-7 the second. A missing or non-hex character reads as 0.
				char nibble = (i / 4 < value.Length) ? value[i / 4] : '0';
				if (nibble == 'X' && wildcardAllowed)
				{
					box.CheckState = CheckState.Indeterminate;
				}
				else
				{
					box.Checked = (Math.Max(hexDigits.IndexOf(nibble), 0) & (8 >> (i % 4))) != 0;
				}
				bits[i] = box;
				panelBits.Controls.Add(box);
				y += 20;
			}
		}

		public string GetHex()
		{
			string hex = "";
			for (int i = 0; i < bits.Length; i += 4)
			{
				int digit = 0;
				bool wild = false;
				for (int j = 0; j < 4; j++)
				{
					wild |= bits[i + j].CheckState == CheckState.Indeterminate;
					if (bits[i + j].CheckState == CheckState.Checked)
					{
						digit |= 8 >> j;
					}
				}
				hex += wild ? 'X' : hexDigits[digit];
			}
			return hex;
		}
	}
}
