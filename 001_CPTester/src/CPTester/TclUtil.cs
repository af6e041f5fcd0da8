/*
 * A Windows Forms debug window that works on the Tcl interpreter shared through FormMain.tcl. It
 * runs typed commands, inspects variables, shows errorInfo and clears the interpreter's tree. It
 * can also examine or regenerate checksums for every .tcl file in FormMain.m_sTclPath, and it
 * toggles FormMain.externalDebugActive. The command and variable combos keep their histories in
 * MemoryTextBox objects, which are saved when the form closes. Other code can append to the trace
 * pane through the public AddTrace and ClearTrace.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace CPTester
{
	public class TclUtil : System.Windows.Forms.Form
	{
        /// <summary>
        /// The same interpreter instance as FormMain.tcl, so commands run here change the
        /// application's live Tcl state.
        /// </summary>
        private TclInterpreter tcl;
		private System.Windows.Forms.ComboBox commandCombo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox CommandResult;
		private System.Windows.Forms.Button commandGo;
		private System.Windows.Forms.TextBox traceBox;
		private System.Windows.Forms.Label label2;
        private MemoryTextBox commands;
        private MemoryTextBox vars;
		private System.Windows.Forms.Button TreeClearButton;
		private System.Windows.Forms.Button TraceClearButton;
		private System.Windows.Forms.Button ErrorInfo;
		private System.Windows.Forms.ComboBox varCombo;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button varButton;
		private System.Windows.Forms.Button buttonChecksums;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonUpdateChecksums;
        private System.Windows.Forms.Button buttonDevKit;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label4;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TclUtil()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.tcl = FormMain.tcl;
			
            // These wrap combos created by InitializeComponent, so they must be built after that
            // call.
            commands = new MemoryTextBox( commandCombo, "TclCommand", 20 );
            vars = new MemoryTextBox( varCombo, "Tclvar", 20 );

            // The label names the action the next click performs: "Disable" while external
            // debugging is on.
            buttonDevKit.Text = ( FormMain.externalDebugActive ) ? "Disable" : "Enable";

        }

		private void commandGo_Click(object sender, System.EventArgs e)
		{
			String cmd = commandCombo.Text;
			// An empty command runs nothing and adds nothing to the history.
			if(cmd.Length > 0)
			{ 
				this.CommandResult.Text = tcl.Command(commandCombo.Text);
				// The command is stored in history only after tcl.Command has returned.
				commands.RememberCurrent();
			}
		}

		private void TclUtil_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            commands.SaveMemory();
            vars.SaveMemory();
			// Resets FormMain's static reference so it no longer points at this closing form.
			FormMain.tclUtil = null;
		}

		public void AddTrace( String txt)
		{
			// A multiline TextBox needs "\r\n" to break lines.
			this.traceBox.Text += txt + "\r\n";
		}

		public void ClearTrace()
		{
			this.traceBox.Text = String.Empty;
		}

		private void TreeClearButton_Click(object sender, System.EventArgs e)
		{
			tcl.ClearTree();
		}

		private void TraceClearButton_Click(object sender, System.EventArgs e)
		{
			this.ClearTrace();
		}

		private void ErrorInfo_Click(object sender, System.EventArgs e)
		{
			string errInfo = tcl.GetVar("errorInfo");
			// Tcl's errorInfo uses bare "\n", which is expanded so each frame shows on its own
			// line.
			this.traceBox.Text = errInfo.Replace("\n","\r\n");
		}

		private void varButton_Click(object sender, System.EventArgs e)
		{
			String vName = varCombo.Text;

			if( vName.Length > 0 )
			{
				String[] res = tcl.InspectVar(vName);
				// The first InspectVar string has NUL characters shown as dots, e.g. "a\0b" shows
				// as "a.b". The second string follows below a row of asterisks.
				this.CommandResult.Text = res[0].Replace('\0','.') + "\r\n*******\r\n" + res[1];
				vars.RememberCurrent();
			}

		}

		private void varCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Entering or picking in this combo makes the Enter key press its Show button.
			this.AcceptButton = varButton;
		}

		private void commandCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.AcceptButton = commandGo;
		}

		private void buttonChecksums_Click(object sender, System.EventArgs e)
		{
            traceBox.Text = String.Empty;
			int result;

			DirectoryInfo dirInfo =  new DirectoryInfo( FormMain.m_sTclPath );
			foreach( FileInfo tcfFile in dirInfo.GetFiles( "*.tcl" ) )
			{
				result = tcl.CheckSum(tcfFile.FullName,TclInterpreter.ScanningMode.Report);
				traceBox.Text += tcfFile.Name + " - ";

				// Only a result of 0 is reported as OK with the interpreter's report. Any other
				// value prints Bad.
				if( result == 0 )
					traceBox.Text +=  "OK " + tcl.checkSumReport + "\r\n";
				else
					traceBox.Text +=  "Bad\r\n";
			}
		}

        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            FormMain.currentInstance.AppHelp( this, @"html\hs690.htm" );
        }

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void buttonUpdateChecksums_Click(object sender, EventArgs e)
		{
            traceBox.Text = String.Empty;
			int result;

			DirectoryInfo dirInfo =  new DirectoryInfo( FormMain.m_sTclPath );
			foreach( FileInfo tcfFile in dirInfo.GetFiles( "*.tcl" ) )
			{
				result = tcl.CheckSum(tcfFile.FullName,TclInterpreter.ScanningMode.Generate);

				// In Generate mode only files returning 2 are listed and rewritten through
				// UpdateChecksum. Other files are left untouched.
				if( result == 2 )
				{
					traceBox.Text +=  tcfFile.Name + " - " + tcl.checkSumReport + "\r\n";
             		tcl.UpdateChecksum(tcfFile.FullName);
				}
			}

		}

        private void buttonDevKit_Click(object sender, EventArgs e)
        {
            // Flips the shared static flag and relabels the button to match.
            FormMain.externalDebugActive = !FormMain.externalDebugActive;
            buttonDevKit.Text = ( FormMain.externalDebugActive ) ? "Disable" : "Enable";
        }



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TclUtil));
            this.commandCombo = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.CommandResult = new System.Windows.Forms.TextBox();
            this.commandGo = new System.Windows.Forms.Button();
            this.traceBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TreeClearButton = new System.Windows.Forms.Button();
            this.TraceClearButton = new System.Windows.Forms.Button();
            this.ErrorInfo = new System.Windows.Forms.Button();
            this.varCombo = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.varButton = new System.Windows.Forms.Button();
            this.buttonChecksums = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonUpdateChecksums = new System.Windows.Forms.Button();
            this.buttonDevKit = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // commandCombo
            // 
            this.commandCombo.FormattingEnabled = true;
            this.commandCombo.Location = new System.Drawing.Point(8, 32);
            this.commandCombo.Name = "commandCombo";
            this.commandCombo.Size = new System.Drawing.Size(475, 21);
            this.commandCombo.TabIndex = 0;
            this.commandCombo.Enter += new System.EventHandler(this.commandCombo_SelectedIndexChanged);
            this.commandCombo.SelectedIndexChanged += new System.EventHandler(this.commandCombo_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Command";
            // 
            // CommandResult
            // 
            this.CommandResult.Location = new System.Drawing.Point(8, 112);
            this.CommandResult.Multiline = true;
            this.CommandResult.Name = "CommandResult";
            this.CommandResult.ReadOnly = true;
            this.CommandResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.CommandResult.Size = new System.Drawing.Size(475, 165);
            this.CommandResult.TabIndex = 2;
            // 
            // commandGo
            // 
            this.commandGo.Location = new System.Drawing.Point(408, 11);
            this.commandGo.Name = "commandGo";
            this.commandGo.Size = new System.Drawing.Size(75, 23);
            this.commandGo.TabIndex = 3;
            this.commandGo.Text = "Execute";
            this.commandGo.UseVisualStyleBackColor = true;
            this.commandGo.Click += new System.EventHandler(this.commandGo_Click);
            // 
            // traceBox
            // 
            this.traceBox.AcceptsTab = true;
            this.traceBox.Location = new System.Drawing.Point(8, 295);
            this.traceBox.Multiline = true;
            this.traceBox.Name = "traceBox";
            this.traceBox.ReadOnly = true;
            this.traceBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.traceBox.Size = new System.Drawing.Size(475, 200);
            this.traceBox.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 280);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Trace";
            // 
            // TreeClearButton
            // 
            this.TreeClearButton.Location = new System.Drawing.Point(17, 81);
            this.TreeClearButton.Name = "TreeClearButton";
            this.TreeClearButton.Size = new System.Drawing.Size(75, 23);
            this.TreeClearButton.TabIndex = 6;
            this.TreeClearButton.Text = "Clear Tree";
            this.TreeClearButton.UseVisualStyleBackColor = true;
            this.TreeClearButton.Click += new System.EventHandler(this.TreeClearButton_Click);
            // 
            // TraceClearButton
            // 
            this.TraceClearButton.Location = new System.Drawing.Point(17, 52);
            this.TraceClearButton.Name = "TraceClearButton";
            this.TraceClearButton.Size = new System.Drawing.Size(75, 23);
            this.TraceClearButton.TabIndex = 7;
            this.TraceClearButton.Text = "Clear Trace";
            this.TraceClearButton.UseVisualStyleBackColor = true;
            this.TraceClearButton.Click += new System.EventHandler(this.TraceClearButton_Click);
            // 
            // ErrorInfo
            // 
            this.ErrorInfo.Location = new System.Drawing.Point(17, 23);
            this.ErrorInfo.Name = "ErrorInfo";
            this.ErrorInfo.Size = new System.Drawing.Size(75, 23);
            this.ErrorInfo.TabIndex = 8;
            this.ErrorInfo.Text = "Error Info";
            this.ErrorInfo.UseVisualStyleBackColor = true;
            this.ErrorInfo.Click += new System.EventHandler(this.ErrorInfo_Click);
            // 
            // varCombo
            // 
            this.varCombo.FormattingEnabled = true;
            this.varCombo.Location = new System.Drawing.Point(8, 80);
            this.varCombo.Name = "varCombo";
            this.varCombo.Size = new System.Drawing.Size(394, 21);
            this.varCombo.TabIndex = 9;
            this.varCombo.Enter += new System.EventHandler(this.varCombo_SelectedIndexChanged);
            this.varCombo.SelectedIndexChanged += new System.EventHandler(this.varCombo_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(45, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Variable";
            // 
            // varButton
            // 
            this.varButton.Location = new System.Drawing.Point(408, 78);
            this.varButton.Name = "varButton";
            this.varButton.Size = new System.Drawing.Size(75, 23);
            this.varButton.TabIndex = 11;
            this.varButton.Text = "Show";
            this.varButton.UseVisualStyleBackColor = true;
            this.varButton.Click += new System.EventHandler(this.varButton_Click);
            // 
            // buttonChecksums
            // 
            this.buttonChecksums.Location = new System.Drawing.Point(16, 23);
            this.buttonChecksums.Name = "buttonChecksums";
            this.buttonChecksums.Size = new System.Drawing.Size(75, 23);
            this.buttonChecksums.TabIndex = 12;
            this.buttonChecksums.Text = "Examine";
            this.buttonChecksums.UseVisualStyleBackColor = true;
            this.buttonChecksums.Click += new System.EventHandler(this.buttonChecksums_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(408, 548);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 13;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(408, 519);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 14;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonUpdateChecksums);
            this.groupBox1.Controls.Add(this.buttonChecksums);
            this.groupBox1.Location = new System.Drawing.Point(134, 501);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(116, 112);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Checksums";
            // 
            // buttonUpdateChecksums
            // 
            this.buttonUpdateChecksums.Location = new System.Drawing.Point(16, 52);
            this.buttonUpdateChecksums.Name = "buttonUpdateChecksums";
            this.buttonUpdateChecksums.Size = new System.Drawing.Size(75, 23);
            this.buttonUpdateChecksums.TabIndex = 13;
            this.buttonUpdateChecksums.Text = "Update";
            this.buttonUpdateChecksums.UseVisualStyleBackColor = true;
            this.buttonUpdateChecksums.Click += new System.EventHandler(this.buttonUpdateChecksums_Click);
            // 
            // buttonDevKit
            // 
            this.buttonDevKit.Location = new System.Drawing.Point(15, 23);
            this.buttonDevKit.Name = "buttonDevKit";
            this.buttonDevKit.Size = new System.Drawing.Size(75, 23);
            this.buttonDevKit.TabIndex = 16;
            this.buttonDevKit.Text = "Enable";
            this.buttonDevKit.UseVisualStyleBackColor = true;
            this.buttonDevKit.Click += new System.EventHandler(this.buttonDevKit_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ErrorInfo);
            this.groupBox2.Controls.Add(this.TraceClearButton);
            this.groupBox2.Controls.Add(this.TreeClearButton);
            this.groupBox2.Location = new System.Drawing.Point(12, 501);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(116, 112);
            this.groupBox2.TabIndex = 17;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Internal Debug";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.buttonDevKit);
            this.groupBox3.Location = new System.Drawing.Point(256, 501);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(108, 112);
            this.groupBox3.TabIndex = 18;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "External Debug";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 62);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 33);
            this.label4.TabIndex = 17;
            this.label4.Text = "Tcl DevKit Debugger";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TclUtil
            // 
            this.AcceptButton = this.commandGo;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 617);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.varButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.varCombo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.traceBox);
            this.Controls.Add(this.commandGo);
            this.Controls.Add(this.CommandResult);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.commandCombo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(800, 900);
            this.MinimumSize = new System.Drawing.Size(417, 530);
            this.Name = "TclUtil";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Tcl Debug Utility";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TclUtil_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
