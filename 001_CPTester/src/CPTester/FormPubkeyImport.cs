/*
 * Collects a public key's RID, index, exponent, modulus, modulus length and optional expiry,
 * checks the simple fields, then passes the raw text to FormMain.crypt.ImportPublicKey and turns
 * its result into a localized message. The second constructor fills the fields from a stored key
 * and sets forceOverwrite, so that import replaces the key instead of reporting a duplicate. If a
 * duplicate is reported, the user is asked and the import is repeated with overwrite forced.
 */
using System;
using System.Text;
using System.Windows.Forms;

using CPTester;

namespace CPTester
{
    public partial class FormPubkeyImport : Form
    {
        /// <summary>
        /// Passed as the last argument to ImportPublicKey; it is true only after the editing
        /// constructor has found the requested key.
        /// </summary>
        private bool forceOverwrite;


        //default constructor
        public FormPubkeyImport()
        {
            InitializeComponent();
            SetupLabels();
            // With false, importing a key that is already stored returns KEY_DUPLICATED, which
            // leads to the confirmation prompt.
            forceOverwrite = false;
        }

        //constructor for an existing key, which is then overwritten on import
        public FormPubkeyImport(byte[] rid, int index)
        {
            InitializeComponent();
            SetupLabels();
            //now load the key
            PublicKey key = FormMain.crypt.pubKeys.GetKey(rid, index);
            // If no key is found, the fields stay empty and forceOverwrite keeps its default of
            // false.
            if (key != null)
            {
                StringBuilder sb = new StringBuilder(2500);

                int i;
                // RID bytes become unbroken hex pairs, e.g. {0xA0, 0x00} gives "A000".
                for (i = 0; i < rid.Length; i++) sb.AppendFormat("{0:X2}", rid[i]);
                editRID.Text = sb.ToString();

                sb.Length = 0;
                // The index is shown as "0x" plus two hex digits, e.g. 5 gives "0x05", and this
                // text is what gets sent back on OK.
                sb.AppendFormat("0x{0:X2}",index);
                editIndex.Text = sb.ToString();

                sb.Length = 0;
                byte[] modulus= key.modulus;
                for (i = 0; i < modulus.Length; i++)
                {
                    sb.AppendFormat("{0:X2} ", modulus[i]);
                    // Each byte is followed by a space, and a line break comes after every 16th
                    // byte, so a 128-byte modulus fills 8 lines.
                    if ((i + 1) % 16 == 0) sb.Append("\r\n");
                }
                editModulus.Text = sb.ToString();

                editModLen.Text = modulus.Length.ToString();

                sb.Length = 0;
                byte[] exponent = key.exponent;
                for (i = 0; i < exponent.Length; i++) sb.AppendFormat("{0:X2} ", exponent[i]);
                editExponent.Text = sb.ToString();

                textBoxExpiry.Text = key.expDate;

                forceOverwrite = true;
            }
        }

        /// <summary>
        /// Replaces the designer's label text with messages from the language table.
        /// </summary>
        private void SetupLabels()
        {
            exponentLable.Text = FormMain.lang.GetMessage(409);
            ridLable.Text = FormMain.lang.GetMessage(410);
            indexLabel.Text = FormMain.lang.GetMessage(411);
            modlenLabel.Text = FormMain.lang.GetMessage(412);
            modLabel.Text = FormMain.lang.GetMessage(413);
            this.helpProvider1.SetHelpKeyword(this, "html\\hs500.htm");
        }

        private void okButton_Click(object sender, EventArgs e)
        {

            int t;
            int error = 0;
            int modLen = 0;
            Crypto.KeyResult keyResult;

            // Only the length is checked here, e.g. five bytes written as hex pairs. Each later
            // check runs only while error is still 0, so the first failure decides the message.
            if (editRID.Text.Length < 10)
                error = 414;

            if (error == 0 && editIndex.Text.Length < 1)
                error = 415;

            if (error == 0 && !Int32.TryParse(editModLen.Text, out modLen))
                error = 416;


            if (error == 0 && textBoxExpiry.Text.Length > 0)
            {
                // The expiry, when given, must parse to a value from 100 to 1299, e.g. "0125"
                // parses to 125 and passes, while "1300" fails.
                if (!Int32.TryParse(textBoxExpiry.Text, out t))
                    error = 431;
                else
                    if (t < 100 || t > 1299)
                        error = 431;
            }

            if (error == 0)
            {
                keyResult = FormMain.crypt.ImportPublicKey(editRID.Text, editIndex.Text, editModulus.Text, editExponent.Text, modLen, textBoxExpiry.Text, forceOverwrite);
                // Bad modulus and bad length share message 417.
                switch (keyResult)
                {
                    case Crypto.KeyResult.KEY_OK:
                        DialogResult = DialogResult.OK;
                        Close();
                        break;

                    case Crypto.KeyResult.KEY_BAD_MODULUS:
                        error = 417;
                        break;

                    case Crypto.KeyResult.KEY_BAD_LENGTH:
                        error = 417;
                        break;

                    case Crypto.KeyResult.KEY_BAD_EXPONENT:
                        error = 418;
                        break;

                    case Crypto.KeyResult.KEY_BAD_INDEX:
                        error = 419;
                        break;

                    case Crypto.KeyResult.KEY_NO_RID:
                        error = 414;
                        break;

                    case Crypto.KeyResult.KEY_NO_INDEX:
                        error = 415;
                        break;

                    case Crypto.KeyResult.KEY_DUPLICATED:
                        // If the user cancels, error stays 0, so no further message appears and
                        // the form stays open.
                        if (MessageBox.Show(FormMain.lang.GetMessage(420), FormMain.lang.GetMessage(278), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                        {
                            FormMain.crypt.ImportPublicKey(editRID.Text, editIndex.Text, editModulus.Text, editExponent.Text, modLen, textBoxExpiry.Text, true);
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        break;
                }
            }
            // One message is shown for either a validation error or a mapped import result, and
            // the form stays open for correction.
            if (error != 0)
                MessageBox.Show(FormMain.lang.GetMessage(error), FormMain.lang.GetMessage(278), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // The main form opens the same help topic that SetupLabels assigns.
            FormMain.currentInstance.AppHelp(this, "html\\hs500.htm");
        }
    }
}
