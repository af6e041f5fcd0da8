/*
 * Shows the updates described by an XML node and downloads the packages they name. The constructor
 * reads one optional Product element and any number of Scripts elements. It puts their versions in
 * labels, stores each doc value in an Information button's Tag and gathers each bip value into a
 * shared list. An Information button fetches its Tag through FormMain and shows the text in a
 * viewer. The Download button fetches every gathered bip, unpacks zip files into the Updates
 * folder and records each fetched path in Updates\waiting.xml.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
    public class UpdateForm : Form
    {
        /// <summary>
        /// Holds the bip values in document order, product first and then each Scripts element; the
        /// constructor fills it and buttonDownLoad_Click reads it.
        /// </summary>
        private ArrayList bipList;
        /// <summary>
        /// Created on the first Download click; once it is non-null, later clicks do nothing, so
        /// each form downloads at most once.
        /// </summary>
        private ArrayList installList;
        private IContainer components;
        private Label labelApplicationVersion;
        private GroupBox groupBoxApp;
        private Button buttonInfo;
        private GroupBox groupBoxScripts;
        private Button buttonInfoS1;
        private Button buttonDownLoadS1;
        private Label labelScripts1;
        private Button buttonClose;

        /// <summary>
        /// Reads child elements named Product and Scripts under available; each may carry version,
        /// bip and doc children, and a Scripts element is also read for id.
        /// </summary>
        public UpdateForm(XmlNode available)
        {
            this.InitializeComponent();
            this.bipList = new ArrayList();
            XmlNode productNode = available.SelectSingleNode("Product");
            if (productNode != null)
            {
                XmlNode node = productNode.SelectSingleNode("version");
                this.labelApplicationVersion.Text = "An update for the " + FormMain.productName + " is available - Version " + node.InnerText;
                node = productNode.SelectSingleNode("bip");
                this.buttonDownLoadS1.Enabled = true;
                if (node != null)
                {
                    this.bipList.Add(node.InnerText);
                }
                node = productNode.SelectSingleNode("doc");
                if (node != null)
                {
                    this.buttonInfo.Tag = node.InnerText;
                    this.buttonInfo.Enabled = true;
                }
            }
            // The first Scripts element fills the designer-made label and button, and the loop
            // below builds controls for the rest.
            XmlNodeList scriptNodes = available.SelectNodes("Scripts");
            if (scriptNodes.Count > 0)
            {
                XmlNode idNode = scriptNodes[0].SelectSingleNode("id");
                XmlNode node = scriptNodes[0].SelectSingleNode("version");
                this.labelScripts1.Text = "An update for the " + idNode.InnerText + " test scripts is available.  Release " + node.InnerText;
                node = scriptNodes[0].SelectSingleNode("bip");
                if (node != null)
                {
                    this.bipList.Add(node.InnerText);
                }
                node = scriptNodes[0].SelectSingleNode("doc");
                if (node != null)
                {
                    this.buttonInfoS1.Tag = node.InnerText;
                    this.buttonInfoS1.Enabled = true;
                }
                int index = 0;
                int extraHeight = 0;
                // The pre-increment starts at index 1, skipping the element already handled. Each
                // extra row sits 30 pixels lower: with three Scripts elements, rows 1 and 2 put
                // buttons at y 50 and 80 and labels at 55 and 85, and extraHeight ends at 60.
                while (++index < scriptNodes.Count)
                {
                    Button button = new Button();
                    button.Enabled = false;
                    button.Location = new Point(412, 20 + index * 30);
                    button.Name = "buttonInfoSS" + index;
                    button.Size = new Size(75, 23);
                    button.TabIndex = 4;
                    button.Text = "Information";
                    button.UseVisualStyleBackColor = true;
                    // Shares the handler with the designer buttons; the Tag set below tells the
                    // handler which document to fetch.
                    button.Click += new EventHandler(this.buttonInfo_Click);
                    this.groupBoxScripts.Controls.Add(button);
                    Label label = new Label();
                    label.AutoSize = true;
                    label.Location = new Point(6, 25 + index * 30);
                    label.Name = "labelScripts1" + index;
                    label.Size = new Size(63, 13);
                    label.TabIndex = 0;
                    this.groupBoxScripts.Controls.Add(label);
                    idNode = scriptNodes[index].SelectSingleNode("id");
                    node = scriptNodes[index].SelectSingleNode("version");
                    label.Text = "An update for the " + idNode.InnerText + " test scripts is available.  Release " + node.InnerText;
                    node = scriptNodes[index].SelectSingleNode("bip");
                    if (node != null)
                    {
                        this.bipList.Add(node.InnerText);
                    }
                    node = scriptNodes[index].SelectSingleNode("doc");
                    if (node != null)
                    {
                        button.Tag = node.InnerText;
                        button.Enabled = true;
                    }
                    extraHeight += 30;
                }
                // Grows the group box and the form by the added rows and moves Close and Download
                // down by the same amount; for extraHeight 60 the box goes from 58 to 118 high and
                // both buttons move from y 156 to 216.
                if (extraHeight > 0)
                {
                    this.groupBoxScripts.Size = new Size(this.groupBoxScripts.Size.Width, this.groupBoxScripts.Size.Height + extraHeight);
                    this.Size = new Size(this.Size.Width, this.Size.Height + extraHeight);
                    this.buttonClose.Location = new Point(this.buttonClose.Location.X, this.buttonClose.Location.Y + extraHeight);
                    this.buttonDownLoadS1.Location = new Point(this.buttonDownLoadS1.Location.X, this.buttonDownLoadS1.Location.Y + extraHeight);
                }
                if (this.bipList.Count > 0)
                {
                    this.buttonDownLoadS1.Enabled = true;
                    return;
                }
            }
            else
            {
                // With no Scripts element, the group box would hold only placeholder text, so it
                // is hidden.
                this.groupBoxScripts.Visible = false;
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void buttonInfo_Click(object sender, EventArgs e)
        {
            // The sender's Tag holds the doc value set in the constructor; it is null on buttons
            // that stayed disabled.
            Button button = (Button)sender;
            string localFile = FormMain.currentInstance.GetFileFromCyvetix((string)button.Tag);
            // An empty path from GetFileFromCyvetix means there is no file, so no viewer is
            // opened.
            if (localFile.Length > 0)
            {
                FormTextViewer formTextViewer = new FormTextViewer("Update Information", "Close", null, null, false, 0, null);
                formTextViewer.LoadText(new FileInfo(localFile));
                formTextViewer.ShowDialog();
            }
        }

        private void buttonDownLoad_Click(object sender, EventArgs e)
        {
            if (this.installList == null)
            {
                this.installList = new ArrayList();
                XmlDocument xmlDocument = new XmlDocument();
                string waitingPath = FormMain.m_sAppPath;
                // New entries are appended to an existing waiting.xml, or to a new document whose
                // root is Pending.
                waitingPath += "\\Updates\\waiting.xml";
                if (File.Exists(waitingPath))
                {
                    xmlDocument.Load(waitingPath);
                }
                else
                {
                    xmlDocument.LoadXml("<?xml version=\"1.0\" ?><Pending></Pending>");
                }
                foreach (string bip in this.bipList)
                {
                    string localFile = FormMain.currentInstance.GetFileFromCyvetix(bip);
                    if (localFile.Length > 0)
                    {
                        // Zip packages are unpacked into the Updates folder and the archive is
                        // deleted, while the path added to the list and to the file stays the one
                        // that was returned.
                        if (localFile.EndsWith(".zip"))
                        {
                            FileEncrypter.Decompress(localFile, FormMain.m_sAppPath + "\\Updates");
                            File.Delete(localFile);
                        }
                        this.installList.Add(localFile);
                        XmlNode bipNode = xmlDocument.CreateNode(XmlNodeType.Element, "bip", "");
                        bipNode.InnerText = localFile;
                        xmlDocument.DocumentElement.AppendChild(bipNode);
                        FormMain.currentInstance.RecordDownload(Path.GetFileName(localFile));
                    }
                }
                // The file is written only if the root has at least one child, which counts
                // entries loaded from an existing file; saving also disables Download.
                if (xmlDocument.DocumentElement.HasChildNodes)
                {
                    xmlDocument.Save(waitingPath);
                    this.buttonDownLoadS1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Disposes the designer container before the base form's cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(UpdateForm));
            this.labelApplicationVersion = new Label();
            this.groupBoxApp = new GroupBox();
            this.buttonInfo = new Button();
            this.groupBoxScripts = new GroupBox();
            this.buttonInfoS1 = new Button();
            this.buttonDownLoadS1 = new Button();
            this.labelScripts1 = new Label();
            this.buttonClose = new Button();
            this.groupBoxApp.SuspendLayout();
            this.groupBoxScripts.SuspendLayout();
            SuspendLayout();
            this.labelApplicationVersion.AutoSize = true;
            this.labelApplicationVersion.Location = new Point(6, 24);
            this.labelApplicationVersion.Name = "labelApplicationVersion";
            this.labelApplicationVersion.Size = new Size(63, 13);
            this.labelApplicationVersion.TabIndex = 0;
            this.labelApplicationVersion.Text = "Up To Date";
            this.groupBoxApp.Controls.Add(this.buttonInfo);
            this.groupBoxApp.Controls.Add(this.labelApplicationVersion);
            this.groupBoxApp.Location = new Point(12, 12);
            this.groupBoxApp.Name = "groupBoxApp";
            this.groupBoxApp.Size = new Size(493, 58);
            this.groupBoxApp.TabIndex = 2;
            this.groupBoxApp.TabStop = false;
            this.groupBoxApp.Text = "Application";
            this.buttonInfo.Enabled = false;
            this.buttonInfo.Location = new Point(412, 19);
            this.buttonInfo.Name = "buttonInfo";
            this.buttonInfo.Size = new Size(75, 23);
            this.buttonInfo.TabIndex = 2;
            this.buttonInfo.Text = "Information";
            this.buttonInfo.UseVisualStyleBackColor = true;
            this.buttonInfo.Click += new EventHandler(this.buttonInfo_Click);
            this.groupBoxScripts.Controls.Add(this.buttonInfoS1);
            this.groupBoxScripts.Controls.Add(this.labelScripts1);
            this.groupBoxScripts.Location = new Point(12, 76);
            this.groupBoxScripts.Name = "groupBoxScripts";
            this.groupBoxScripts.Size = new Size(493, 58);
            this.groupBoxScripts.TabIndex = 3;
            this.groupBoxScripts.TabStop = false;
            this.groupBoxScripts.Text = "Test Scripts";
            this.buttonInfoS1.Enabled = false;
            this.buttonInfoS1.Location = new Point(412, 20);
            this.buttonInfoS1.Name = "buttonInfoS1";
            this.buttonInfoS1.Size = new Size(75, 23);
            this.buttonInfoS1.TabIndex = 4;
            this.buttonInfoS1.Text = "Information";
            this.buttonInfoS1.UseVisualStyleBackColor = true;
            this.buttonInfoS1.Click += new EventHandler(this.buttonInfo_Click);
            this.buttonDownLoadS1.Enabled = false;
            this.buttonDownLoadS1.Location = new Point(311, 156);
            this.buttonDownLoadS1.Name = "buttonDownLoadS1";
            this.buttonDownLoadS1.Size = new Size(75, 23);
            this.buttonDownLoadS1.TabIndex = 3;
            this.buttonDownLoadS1.Text = "Download";
            this.buttonDownLoadS1.UseVisualStyleBackColor = true;
            this.buttonDownLoadS1.Click += new EventHandler(this.buttonDownLoad_Click);
            this.labelScripts1.AutoSize = true;
            this.labelScripts1.Location = new Point(6, 25);
            this.labelScripts1.Name = "labelScripts1";
            this.labelScripts1.Size = new Size(63, 13);
            this.labelScripts1.TabIndex = 0;
            this.labelScripts1.Text = "Up To Date";
            this.buttonClose.Location = new Point(424, 156);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(517, 190);
            base.Controls.Add(this.buttonClose);
            base.Controls.Add(this.buttonDownLoadS1);
            base.Controls.Add(this.groupBoxScripts);
            base.Controls.Add(this.groupBoxApp);
            base.Name = "UpdateForm";
            this.Text = "Software Updates";
            this.groupBoxApp.ResumeLayout(false);
            this.groupBoxApp.PerformLayout();
            this.groupBoxScripts.ResumeLayout(false);
            this.groupBoxScripts.PerformLayout();
            ResumeLayout(false);
        }
    }
}
