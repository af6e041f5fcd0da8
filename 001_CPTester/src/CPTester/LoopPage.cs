/*
 * Builds a 15-row grid of controls on a tab page, where each row defines one loop step: count,
 * amount, requested decision, ARC, CL and ONL flags, expected result and extra tags. It also turns
 * the grid into a Tcl script. The constructor pre-fills rows from the Tcl list variable loopDefine
 * when the interpreter at FormMain.tcl has one, reading elements 0 to 7 of each row's sub-list.
 * CreateScript writes rows back with the same element order, so the two must be changed together.
 * The per-row control arrays are the only state they share.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CPTester
{
	public class LoopPage
	{
		/// <summary>
		/// Parallel arrays of 15 controls; index i in every array belongs to the same grid row, so
		/// they must keep the same length.
		/// </summary>
		private TextBox[] amount;
		private TextBox[] arc;
		private TextBox[] tags;
		private CheckBox[] cl;
		private CheckBox[] onl;
		private NumericUpDown[] repeat;
		private ComboBox[] decision;
		private ComboBox[] outcome;

		public LoopPage(TabPage tabPage)
		{
			// Top edge of the first row; each row adds 30, so the fifteenth row sits at 44 + 14 *
			// 30 = 464.
			int y = 44;
			int tabIndex = 0;
			amount = new TextBox[15];
			arc = new TextBox[15];
			tags = new TextBox[15];
			cl = new CheckBox[15];
			onl = new CheckBox[15];
			repeat = new NumericUpDown[15];
			decision = new ComboBox[15];
			outcome = new ComboBox[15];

			Label label = new Label();
			label.AutoSize = true;
			label.Name = "label5";
			label.Size = new Size(20, 13);
			label.Text = "CL";
			label.Location = new Point(27, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label1";
			label.Size = new Size(35, 13);
			label.Text = "Count";
			label.Location = new Point(45,20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label2";
			label.Size = new Size(43, 13);
			label.Text = "Amount";
			label.Location = new Point(93,20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label3";
			label.Size = new Size(47, 13);
			label.Text = "Request";
			label.Location = new Point(142, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label7";
			label.Size = new Size(37, 13);
			label.Text = "ONL";
			label.Location = new Point(203, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label4";
			label.Size = new Size(29, 13);
			label.Text = "ARC";
			label.Location = new Point(248, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label6";
			label.Size = new Size(60, 13);
			label.Text = "Other Tags";
			label.Location = new Point(429, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			label = new Label();
			label.AutoSize = true;
			label.Name = "label8";
			label.Size = new Size(60, 13);
			label.Text = "Req";
			label.Location = new Point(630, 20);
			label.TabIndex = tabIndex++;
			tabPage.Controls.Add(label);

			// Tcl answers "1" when loopDefine is set; otherwise every row keeps the control
			// defaults below.
			bool exists = FormMain.tcl.Command("info exists loopDefine") == "1";
			int v = 0;
			for(int i = 0; i < 15; i++) {
				label = new Label();
				// Row labels are named from label10 upward so they do not collide with the header
				// label names.
				label.Name = "label" + (i+10).ToString();  
				label.Size = new Size(24, 13);
				label.Text = (i+1).ToString();
				label.Location = new Point(4,y+4);
				label.TabIndex = tabIndex++;
				tabPage.Controls.Add(label);
				cl[i] = new CheckBox();
				cl[i].AutoSize = true;
				cl[i].Size = new Size(15, 14);
				cl[i].UseVisualStyleBackColor = true;
				cl[i].Location = new Point(27,y+4);
				cl[i].Name = "CL_"+i.ToString();
				cl[i].TabIndex = tabIndex++;
				if(exists) {
					// Element 4 of the row's list is the CL flag; only the exact string "1" checks
					// the box.
					cl[i].Checked = FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 4") == "1";
				}
				tabPage.Controls.Add(cl[i]);			
				repeat[i] = new NumericUpDown();
				repeat[i].Size = new Size(42, 20);
				repeat[i].Location = new Point(48,y+1);
				repeat[i].Name = "Repeat_"+i.ToString();
				repeat[i].TabIndex = tabIndex++;
				if(exists) {
					v = 0;
					// TryParse leaves v at 0 on failure, so an unreadable count shows as 0, which
					// CreateScript treats as an unused row.
					Int32.TryParse(FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 0"), out v);
					repeat[i].Value = v;
				}
				tabPage.Controls.Add(repeat[i]);
				amount[i] = new TextBox();
				amount[i].Location = new Point(100,y+1);
				amount[i].Name = "Amount_"+i.ToString();
				amount[i].Size = new Size(38, 20);
				amount[i].TabIndex = tabIndex++;
				if(exists) {
					amount[i].Text = FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 1");
				}
				tabPage.Controls.Add(amount[i]);
				decision[i] = new ComboBox();
				decision[i].FormattingEnabled = true;
				decision[i].Items.AddRange(new object[] {"TC", "ARQC", "AAC"});
				decision[i].Size = new Size(55, 21);
				decision[i].Location = new Point(148,y);
				decision[i].Name = "combo_"+i.ToString();
				decision[i].TabIndex = tabIndex++;
				if(exists) {
					// Element 2 is the index into TC, ARQC, AAC; if it does not parse, nothing is
					// selected and CreateScript later writes 0.
					if(Int32.TryParse(FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 2"), out v)) {
						decision[i].SelectedIndex = v;
					}
				} else {
					// Without saved data each row starts on the first entry, TC.
					decision[i].SelectedIndex = 0;
				}
				tabPage.Controls.Add(decision[i]);
				onl[i] = new CheckBox();
				onl[i].AutoSize = true;
				onl[i].Size = new Size(15, 14);
				onl[i].UseVisualStyleBackColor = true;
				onl[i].Location = new Point(212,y+4);
				onl[i].Name = "Online_"+i.ToString();
				onl[i].TabIndex = tabIndex++;
				if(exists) {
					onl[i].Checked = FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 5") == "1";
				}
				tabPage.Controls.Add(onl[i]);			
				arc[i] = new TextBox();
				arc[i].Location = new Point(238,y+1);
				arc[i].Name = "ARC_"+i.ToString();
				arc[i].Size = new Size(30, 20);
				arc[i].TabIndex = tabIndex++;
				if(exists) {
					arc[i].Text = FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 3");
				}
				tabPage.Controls.Add(arc[i]);
				tags[i] = new TextBox();
				tags[i].Location = new Point(276,y+1);
				tags[i].Name = "UserTags_"+i.ToString();
				tags[i].Size = new Size(345, 20);
				tags[i].TabIndex = tabIndex++;
				if(exists) {
					tags[i].Text = FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 7");
				}
				tabPage.Controls.Add(tags[i]);
				outcome[i] = new ComboBox();
				outcome[i].FormattingEnabled = true;
				outcome[i].Items.AddRange(new object[] {"NA", "AC", "TC", "ARQC", "AAC", "STOP"});
				outcome[i].Size = new Size(55, 21);
				outcome[i].Location = new Point(627,y);
				outcome[i].Name = "combo_"+i.ToString();
				outcome[i].TabIndex = tabIndex++;
				// Reset because v may still hold the decision index parsed above.
				v = 0;
				if(exists) {	
					if(Int32.TryParse(FormMain.tcl.Command("lindex [lindex $loopDefine " + i.ToString() + "] 6"), out v)) {
						outcome[i].SelectedIndex = v;
					}
				}
				// Assigned again unconditionally, so the outcome gets the parsed element 6, or 0
				// (NA) when loopDefine is absent or the value does not parse.
				outcome[i].SelectedIndex = v;
				tabPage.Controls.Add(outcome[i]);
				y += 30;
			}
		}
		/// <summary>
		/// Returns a script that first empties loopDefine and then appends one list per used row,
		/// e.g. count 2, amount 10.00, ARQC, ARC 00, CL on, ONL off, outcome TC, no tags gives
		/// lappend loopDefine [list 2 "10.00" 1 "00" 1 0 2 "" ].
		/// </summary>
		public string CreateScript()
		{
			string script = "set loopDefine [list]\n";
			for(int i = 0; i < amount.Length; i++) {
				// Rows with count 0 are left out, so after a reload the saved rows fill the grid
				// from the top and any gaps close up.
				if(repeat[i].Value > 0) {
					script += "lappend loopDefine [list " + repeat[i].Value + " \"" + amount[i].Text + "\" ";
					// SelectedIndex is -1 when nothing is chosen; that case is written as index 0.
					if(decision[i].SelectedIndex >= 0) {
						script += decision[i].SelectedIndex + " ";
					} else {
						script += "0 ";
					}
					// Element order here (ARC as 3, CL as 4, ONL as 5) must match the lindex
					// positions the constructor reads.
					script += "\"" + arc[i].Text + "\" " + (cl[i].Checked ? "1 " : "0 ");
					script += (onl[i].Checked ? "1 " : "0 ");
					if(outcome[i].SelectedIndex >= 0) {
						script += outcome[i].SelectedIndex + " ";
					} else {
						script += "0 ";
					}
					// Tags are element 7, quoted so a space-separated tag string stays one list
					// element.
					script += "\"" + tags[i].Text + "\" ]\n";
				}
			}
			return script;
		}
	}
}
