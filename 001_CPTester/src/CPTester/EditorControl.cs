/*
 * Builds one labelled editing field on a tab page from an XML control description and keeps it
 * tied to a Tcl variable. The constructor reads the legend, the bound variable's current value,
 * the field type, width and defaults, then creates a text box, check box or drop-down list at the
 * given vertical position. Values read from Tcl carry a leading tag letter and a space, which the
 * constructor strips; OutputString adds a tag back when it writes the UI state as a Tcl command.
 * Changed and InitialValueError compare the UI against the value captured at load, and UpdateValue
 * reloads the UI from Tcl later.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// Each instance creates one input control chosen by mode (text box, check box or combo), plus
	/// optional buttons beside a text box.
	/// </summary>
	public class EditorControl : CDefaultValues
	{
		/// <summary>
		/// Order matters: the constructor maps a type name to its index here, and indexes 4 to 6
		/// also give textVariant.
		/// </summary>
		public static string[] strControlTypes = { "Info", "Selection", "List", "Check", "Text", "Hex", "Decimal" };
		/// <summary>
		/// Selects which control field is created and which branch every method takes.
		/// </summary>
		private EditorControlType mode;
		private int textVariant;
		private TextBox textBox;
		private ComboBox combo;
		private CheckBox check;
		public Label legend;
		private Button detailButton;
		private Button browseButton;
		string variableName;
		int width;
		string initialValue;
		private string detailXML = string.Empty;
		private string defaultXML = string.Empty;
		private string browseXML = string.Empty;
		/// <summary>
		/// Set by the click and check handlers when the field had no loaded value, so Changed still
		/// reports a change after initialValue has been rewritten to the new selection.
		/// </summary>
		private bool modified;
		string legendtext;
		bool wildcardAllowed;
		public int outerContainer = -1;
		/// <summary>
		/// Rows shown in the text box; above 1 the box becomes multiline and its lines are joined
		/// with '|' in the Tcl value.
		/// </summary>
		public int lines = 1;
        public int pageContainer = 0;
		/// <summary>
		/// When true, table lines are sorted from their first column instead of from the
		/// description after the code.
		/// </summary>
		private bool sortFirstField;
		private string defaultValue = "";
		/// <summary>
		/// A text box in this colour is showing the default rather than user text; the focus
		/// handlers rely on this colour to tell the two apart.
		/// </summary>
		private Color watermark = Color.Gray;
		private Color textColor = Color.Black;
		/// <summary>
		/// level is the y coordinate of the row; the legend sits at x 10 and the input control at
		/// half the tab width.
		/// </summary>
		public EditorControl( XmlNode controlNode, TabPage tab, int level, string homeDir, ToolTip toolTip, string xmlF, bool sorter )
			:
			base( FormMain.m_sDefaultValuesPath )
		{
			XmlNode node;
			string tooltipText = String.Empty;
			sortFirstField = sorter;
			legendtext = "";

			// Get legend text if available
			node = controlNode.SelectSingleNode( "legend" );
			if( node != null )
			{
				legend = new Label();
				// Any attribute at all on the legend element, whatever its name, makes the label
				// bold.
				if( node.Attributes.Count > 0 )
				{
					Font bold = new Font( legend.Font, FontStyle.Bold );
					legend.Font = bold;
				}
				legend.AutoSize = true;
				legend.Text = StageEditor.LoadMessage( node.InnerText );
				legend.Location = new System.Drawing.Point( 10, level );
				legend.Size = new System.Drawing.Size( 10, 13 );
				tab.Controls.Add( legend );
				legendtext = legend.Text;
			}

			// get the variable that goes with this entry
			node = controlNode.SelectSingleNode( "tclVar" );
			if( node != null )
			{
				string val;
				variableName = node.InnerText;
				val = FormMain.tcl.GetVar( variableName );
				// GetVar returns the value with its tag, e.g. T {abc def}: a third character of
				// '{' marks a braced value, so Substring(3, 11 - 4) keeps abc def; otherwise the
				// tag and space are dropped.
				if( val.Length > 2 )
				{
					if( val[2] == '{' )
					{
						initialValue = val.Substring( 3, val.Length - 4 );
						// Braces inside the value stand for double quotes, as OutputString writes
						// them, unless the value starts with '_': a{b}c becomes a"b"c.
						if( ( initialValue.Length > 0 ) && ( initialValue[0] != '_' ) )
						{
							initialValue = initialValue.Replace( '{', '"' ).Replace( '}', '"' );
						}
					}
					else
					{
						initialValue = val.Substring( 2 );
					}
				}
				else
				{
					// Values of two characters or fewer are kept whole.
					initialValue = val;
				}
			}
			else
			{
				initialValue = string.Empty;
			}

			// Determine type of control to make
			node = controlNode.SelectSingleNode( "type" );
			if( node != null )
			{
				int typecode;
				// Wildcards default to on; only wild="0" turns them off, which changes tooltips
				// and the header rows of list tables.
				wildcardAllowed = true;
				if( node.Attributes.Count > 0 )
				{
					XmlNode att;
					att = node.Attributes.GetNamedItem( "wild" );
					if( ( att != null ) && ( att.InnerText == "0" ) )
					{
						wildcardAllowed = false;
					}
					att = node.Attributes.GetNamedItem( "multiline" );
					// A non-numeric multiline attribute resets lines to 1; a missing attribute
					// keeps the field's initial 1.
					if( ( att != null ) && ( !int.TryParse( att.InnerText, out lines ) ) )
					{
						lines = 1;
					}
					att = node.Attributes.GetNamedItem( "tooltip" );
					if( att != null )
					{
						tooltipText = StageEditor.LoadMessage( att.InnerText );
					}
				}
				string str = node.InnerText;
				for( typecode = 0; typecode < strControlTypes.Length; typecode++ )
				{
					if( str == strControlTypes[typecode] )
					{
						break;
					}
				}
				// The type list is ordered so that index minus 4 gives textVariant: Text 0, Hex 1,
				// Decimal 2, which picks the T, H or D tag in OutputString. An unknown type name
				// ends the loop at 7 and falls to plain text with the T tag.
				textVariant = typecode - 4;
				switch( typecode )
				{
					case 0:
						mode = EditorControlType.EC_INFO;
						break;
					case 1:
						mode = EditorControlType.EC_SELECTION;
						break;
					case 2:
						mode = EditorControlType.EC_LIST;
						break;
					case 3:
						mode = EditorControlType.EC_CHECK;
						break;
					// Without an explicit tooltip, the text types take a language message by
					// number; plain text gets one only when wildcards are allowed.
					case 4:
						{
							mode = EditorControlType.EC_TEXT;
							if( ( tooltipText.Length == 0 ) && wildcardAllowed )
							{
								tooltipText = FormMain.lang.GetMessage( 401 );
							}
						}
						break;
					case 5:
						{
							mode = EditorControlType.EC_TEXT;
							if( tooltipText.Length == 0 )
							{
								if( !wildcardAllowed )
								{
									tooltipText = FormMain.lang.GetMessage( 404 );
								}
								else
								{
									tooltipText = FormMain.lang.GetMessage( 402 );
								}
							}
						}
						break;
					case 6:
						{
							mode = EditorControlType.EC_TEXT;
							if( tooltipText.Length == 0 )
							{
								tooltipText = FormMain.lang.GetMessage( 403 );
							}
						}
						break;
					default:
						mode = EditorControlType.EC_TEXT;
						textVariant = 0;
						break;
				}
			}

			// Get width if available
			node = controlNode.SelectSingleNode( "width" );
			if( node != null )
			{
				// Width is in characters at 8 pixels each, capped so the control ends at least 8
				// pixels before the tab's right edge: width 30 on a 400-pixel tab gives 240,
				// capped to 192.
				width = int.Parse( node.InnerText ) * 8;
				if( width > ( ( tab.Width / 2 ) - 8 ) )
				{
					width = ( tab.Width / 2 ) - 8;
				}
			}
			else
			{
				width = tab.Width / 4;
			}

			// Get default if available for list boxes
			if( mode == EditorControlType.EC_LIST )
			{
				// defaultValue is also passed to FillTableCombo, where it names the default in the
				// header row when wildcards are off.
				node = controlNode.SelectSingleNode( "def" );
				if( node != null )
				{
					defaultXML = node.OuterXml;
					defaultValue = GetDefaultValue( defaultXML );
				}
			}

			if( mode == EditorControlType.EC_TEXT )
			{
				node = controlNode.SelectSingleNode( "def" );
				if( node != null )
				{
					defaultXML = node.OuterXml;
					defaultValue = GetDefaultValue( defaultXML );
				}
				node = controlNode.SelectSingleNode( "detail" );
				// A detail element counts only when it has child nodes; its XML is reparsed later
				// by DetailButton_Click.
				if( ( node != null ) && ( node.HasChildNodes ) )
				{
					detailXML = node.OuterXml;
				}
				else
				{
					detailXML = string.Empty;
				}
				node = controlNode.SelectSingleNode( "browse" );
				if( node != null )
				{
					browseXML = node.OuterXml;
				}
			}

			// Construct the control itself
			switch( mode )
			{
				case EditorControlType.EC_INFO:
					{
						break;
					}
				case EditorControlType.EC_TEXT:
					{
						textBox = new TextBox();
						textBox.Location = new System.Drawing.Point( tab.Width / 2, level );
						textBox.Name = "TextBox";
						textBox.TabIndex = 0;

						// Multiline boxes split the stored value on '|' into lines and get no
						// focus handlers, so only single-line boxes swap the watermark default in
						// and out.
						if( lines > 1 )
						{
							textBox.Size = new System.Drawing.Size( width, 20 * lines );
							textBox.Multiline = true;
							textBox.Lines = initialValue.Split( '|' );
						}
						else
						{
							textBox.Size = new System.Drawing.Size( width, 20 );
							textBox.Text = initialValue;
							textBox.GotFocus += new EventHandler( this.ThisTBHasFocus );
							textBox.LostFocus += new EventHandler( this.ThisTBWasLeft );
						}
						tab.Controls.Add( textBox );

						string defText = "";
						if( defaultValue != "" )
						{
							defText = "\r\nDefault Value: " + defaultValue;
							// The default is shown in watermark colour only when the variable had
							// no value; OutputString then writes an unset command because the text
							// equals the default.
							if( initialValue.Length == 0 )
							{
								textBox.Text = defaultValue;
								textBox.ForeColor = watermark;
							}
						}

						if( tooltipText.Length > 0 )
						{
							toolTip.SetToolTip( textBox, tooltipText + defText );
						}
						else
						{
							// With no tooltip text, the tooltip still shows the default, even when
							// it is empty.
							toolTip.SetToolTip( textBox, "Default Value: " + defaultValue );
						}
						if( detailXML.Length > 0 )
						{
							detailButton = new Button();
							// The detail and browse buttons are both placed just right of the text
							// box's end.
							detailButton.Location = new System.Drawing.Point( tab.Width / 2 + width, level );
							detailButton.Name = "Detail";
							detailButton.Size = new System.Drawing.Size( 20, 20 );
							detailButton.TabIndex = 0;
							detailButton.Text = "^";
							detailButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
							tab.Controls.Add( detailButton );
							toolTip.SetToolTip( detailButton, "Bit Allocation View" );
							detailButton.Click += new EventHandler( DetailButton_Click );
						}
						if( browseXML.Length > 0 )
						{
							browseButton = new Button();
							browseButton.Location = new System.Drawing.Point( tab.Width / 2 + width, level );
							browseButton.Name = "Browse";
							browseButton.Size = new System.Drawing.Size( 60, 22 );
							browseButton.TabIndex = 0;
							browseButton.Text = "Browse";
							browseButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
							tab.Controls.Add( browseButton );
							toolTip.SetToolTip( browseButton, "Browse for file" );
							browseButton.Click += new EventHandler( BrowseButton_Click );
						}
						break;
					}
				case EditorControlType.EC_CHECK:
					{
						check = new CheckBox();
						check.Location = new System.Drawing.Point( tab.Width / 2, level );
						check.Name = "CheckBox";
						check.Size = new System.Drawing.Size( 17, 17 );
						check.UseVisualStyleBackColor = true;
						// Only the exact stored value "1" starts the box checked.
						if( initialValue == "1" )
						{
							check.Checked = true;
						}
						tab.Controls.Add( check );
						if( tooltipText.Length > 0 )
						{
							toolTip.SetToolTip( check, tooltipText );
						}
						check.CheckedChanged += new EventHandler( check_CheckedChanged );
						break;
					}
				case EditorControlType.EC_LIST:
				case EditorControlType.EC_SELECTION:
					{
						combo = new ComboBox();
						combo.Location = new System.Drawing.Point( tab.Width / 2, level );
						combo.Name = "ComboBox";
						combo.Size = new System.Drawing.Size( width, 20 );
						// DropDownList lets the user choose only listed items, so the selection is
						// an item index that OutputString maps to a code or writes directly.
						combo.DropDownStyle = ComboBoxStyle.DropDownList;
						tab.Controls.Add( combo );
						combo.Click += new EventHandler( combo_click );
						if( tooltipText.Length > 0 )
						{
							toolTip.SetToolTip( combo, tooltipText );
						}
						if( mode == EditorControlType.EC_LIST )
						{
							node = controlNode.SelectSingleNode( "table" );
							if( node != null )
							{
								XmlNode att = node.Attributes.GetNamedItem( "mode" );
								// A missing mode attribute means flags 0: header rows are added
								// and codes stay in the item text.
								string attMode = ( att == null ) ? "0" : att.InnerText;
								string fileName = node.InnerText;
								FillTableCombo( homeDir + fileName, initialValue, defaultValue, attMode );
							}
						}
						else
						{
							node = controlNode.SelectSingleNode( "choices" );
							if( node != null )
							{
								FillListCombo( node.InnerText, initialValue );
							}
						}
						break;
					}
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// On entering the field, the default is cleared only while it is shown as watermark
		/// text.
		/// </summary>
		private void ThisTBHasFocus( Object sender, EventArgs e )
		{
			if( sender.Equals( textBox ) )
			{
				TextBox tb = (TextBox)sender;
				if( tb.ForeColor == watermark ) tb.Text = "";
				tb.ForeColor = textColor;
			}
		}
		/// <summary>
		/// Leaving the field empty shows the default again in watermark colour. Non-empty text
		/// keeps the normal text colour, so later focus changes keep it.
		/// </summary>
		private void ThisTBWasLeft( Object sender, EventArgs e )
		{
			if( sender.Equals( textBox ) )
			{
				TextBox tb = (TextBox)sender;
				if( tb.TextLength > 0 )
				{
					tb.ForeColor = textColor;
				}
				else
				{
					tb.Text = defaultValue;
					tb.ForeColor = watermark;
				}
			}
		}
		/// <summary>
		/// Fills the list with mode "0", the default flags.
		/// </summary>
		private void FillTableCombo( string file, string sel, string defValue )
		{
			this.FillTableCombo( file, sel, defValue, "0" );
		}
		/// <summary>
		/// Fills the list combo from a text table whose lines hold a code, a space, then a
		/// description. codes is a parallel array indexed like combo.Items, sized for every line
		/// plus two header rows, and is stored in combo.Tag for OutputString. mode is a number read
		/// as bit flags.
		/// </summary>
		private void FillTableCombo( string file, string sel, string defValue, string mode )
		{
			int found;
			int ind, selLength, arbitrary;
			bool selected = false;

			if( !System.IO.File.Exists( file ) )
			{
				MessageBox.Show( "There is a problem with this scenario\r\nThe file :\r\n\"" + file + "\"\r\nCannot be found.",
								 "Scenario Retreival", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			// This local lines shadows the field of the same name.
			string[] lines = System.IO.File.ReadAllLines( file );
			string[] codes = new string[lines.Length + 2];

			found = 0;
			selLength = 0;
			bool selIsNumber = false;
			if( sel != null )
			{
				// A numeric sel also matches numerically, so a stored "007" selects the row coded
				// 7.
				selIsNumber = int.TryParse( sel.Trim(), out found );
				selLength = sel.Trim().Length;
			}

			// A non-numeric mode leaves flags at 0.
			int flags = 0;
			int.TryParse( mode, out flags );

			// Flag bit 1 clear adds header rows: with wildcards, '---' Not required and 'XXX' Any
			// Value at indexes 0 and 1; without them, a single '---' row naming the default.
			if( ( flags & 1 ) == 0 )
			{
				codes[0] = "---";
				if( wildcardAllowed )
				{
					combo.Items.Add( " ---    Not required" );
					combo.Items.Add( " XXX    Any Value" );
					codes[1] = "XXX";
				}
				else
				{
					combo.Items.Add( " ---    Default Value " + defValue );
				}
			}

			// The code column width is taken from the first line only and applied to every line,
			// so the table needs its codes in a fixed-width column.
			int offset = lines[0].IndexOf( ' ' );

			// Check for zero-length code string 
			if( offset == 0 )
			{
				// For "  12 Foo", TrimStart gives "12 Foo" with its space at 2, and adding the 2
				// leading blanks gives 4, the space's position in the untrimmed line.
				offset = lines[0].TrimStart().IndexOf( ' ' );
				if( offset > 0 )
				{
					offset += lines[0].Length - lines[0].TrimStart().Length;
				}
				else
				{
					offset = -1;
				}
			}

			// Sort entries into order
			int sortOffset = sortFirstField ? -1 : offset;
			// The column passed to OffsetSorter is 0 when sortFirstField or flag bit 2 is set,
			// otherwise offset + 1, the first character after the code.
			if( ( flags & 2 ) != 0 ) { sortOffset = -1; }
			Utilities.OffsetSorter( ref lines, sortOffset + 1, false );

			for( int j = 0; j < lines.Length; j++ )
			{
				// Any line containing END anywhere is left out of the list.
				if( !lines[j].Contains( "END" ) )
				{
					// Use the offset found before if possible
					arbitrary = offset;
					// Flag bit 2 shows only the description after the code, while the code is
					// still stored in codes.
					if( ( flags & 2 ) != 0 )
					{
						ind = combo.Items.Add( lines[j].Substring( arbitrary + 1 ) );
					}
					else
					{
						ind = combo.Items.Add( lines[j] );
					}
					// ind already counts any header rows, so codes stays aligned with combo.Items.
					codes[ind] = lines[j].Substring( 0, arbitrary ).Trim();

					// If there was a default give, check to see if it is in the list
					if( selLength > 0 )
					{
						int num = 0;
						// A later matching line overrides an earlier one.
						if( ( codes[ind] == sel.Trim() )
							|| ( selIsNumber && int.TryParse( codes[ind], out num ) && ( found == num ) ) )
						{
							combo.SelectedIndex = ind;
							selected = true;
						}
					}
				}
			}

			combo.Tag = codes;
			if( !selected )
			{
				// With no matching row, the wildcard codes select their header rows; index 1 holds
				// Any Value only when wildcards and header rows are on.
				if( sel.Trim() == "XXX" )
				{
					combo.SelectedIndex = 1;
				}
				if( sel.Trim() == "---" )
				{
					combo.SelectedIndex = 0;
				}
				// Try to force the apropriate selected item
				if( combo.SelectedItem == null )
				{
					// Every remaining unmatched case falls back to the first item.
					combo.SelectedIndex = 0;
				}
				if( combo.SelectedIndex == -1 )
				{
					combo.SelectedIndex = 0;
				}
			}
		}

	
		/// <summary>
		/// Fills a selection combo from '|'-separated choices, each passed through LoadMessage, and
		/// selects by index: sel "2" picks the third choice, while empty, non-numeric or
		/// out-of-range sel picks 0.
		/// </summary>
		private void FillListCombo( string items, string sel )
		{
			int index = 0;
			string[] list = items.Split( '|' );
			foreach( string t in list )
			{
				combo.Items.Add( StageEditor.LoadMessage( t ) );
			}

			if( ( sel != null ) && ( sel.Length > 0 ) )
			{
				int.TryParse( sel, out index );
				if( ( index < 0 ) || ( index >= list.Length ) )
				{
					index = 0;
				}
			}
			combo.SelectedIndex = index;

		}

		/// <summary>
		/// Backslash-escapes the Tcl substitution characters [ ] { } and $ so the text stays
		/// literal inside a quoted Tcl word. Callers double backslashes first; doing that
		/// afterwards would double these escapes too.
		/// </summary>
		private string EncodeSpecialChars( string raw )
		{
			if( raw.IndexOfAny( new char[] { '[', ']', '$', '{', '}' } ) >= 0 )
			{
				string firstSubst = raw.Replace( "[", "\\[" ).Replace( "]", "\\]" );
				string secondSubst = firstSubst.Replace( "{", "\\{" ).Replace( "}", "\\}" );
				return secondSubst.Replace( "$", "\\$" );
			}
			else
			{
				return raw;
			}
		}

		/// <summary>
		/// Turns the control's state into one Tcl command that sets or unsets variableName. Each
		/// value carries a tag: M for multiline, T, H or D for text by textVariant, C for a check
		/// box, D for a list code and L for a selection index. Info and other modes give an empty
		/// string.
		/// </summary>
		public string OutputString()
		{
			int i, j;
			string t = "THD";

			switch( mode )
			{
				case EditorControlType.EC_TEXT:
					{
						// Empty text, or text still equal to the default, unsets the variable
						// instead of storing a value.
						if( textBox.Text.Length > 0 && textBox.Text != defaultValue )
						{
							if( lines > 1 )
							{
								// Lines are rejoined with '|', the separator the constructor
								// splits on.
								string strTemp = textBox.Lines[0];
								for( i = 1; i < textBox.Lines.Length; i++ )
								{
									strTemp += "|" + textBox.Lines[i];
								}
								return "set " + variableName + " [list M \"" + this.EncodeSpecialChars( strTemp.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) ) + "\"]";
							}
							string st = textBox.Text.Replace( "\\", "\\\\" );
							// Double quotes become alternating braces, the reverse of the
							// constructor's mapping: a"b"c becomes a{b}c, and EncodeSpecialChars
							// then escapes those braces.
							i = st.IndexOf( '"' );
							if( i >= 0 )
							{
								char[] q = st.ToCharArray();
								j = 0;
								st = string.Empty;
								for( i = 0; i < q.Length; i++ )
								{
									if( q[i] == '"' )
									{
										st += ( ( j & 1 ) == 0 ? '{' : '}' );
										j++;
									}
									else
									{
										st += q[i];
									}
								}
							}
							// Hex text, textVariant 1, gives set name [list H "..."].
							return "set " + variableName + " [list " + t[textVariant] + " \"" + this.EncodeSpecialChars( st ) + "\"]";
						}
						else
						{
							return "if [info exists " + variableName + "] { unset " + variableName + " }";
						}

					}
				case EditorControlType.EC_CHECK:
					{
						if( check.Checked )
						{
							return "set " + variableName + " \"C 1\"";
						}
						else
						{
							return "set " + variableName + " \"C 0\"";
						}
					}
				case EditorControlType.EC_LIST:
					{
						if( combo.SelectedIndex >= 0 )
						{
							// If the codes table has been destroyed, we have to parse out the code from the list
							if( ( combo.Tag != null ) && ( ( (string[])combo.Tag )[combo.SelectedIndex] != null ) )
							{
								return "set " + variableName + " [list D \"" + ( (string[])combo.Tag )[combo.SelectedIndex] + "\"]";
							}
							// Without a stored code, the first word of the item text is used, e.g.
							// "12 Foo" gives 12; an item with no space, or no selection, writes
							// XXX.
							string str = string.Copy( combo.SelectedItem.ToString().TrimStart( ' ' ) );
							int offset = str.IndexOf( ' ' );
							if( offset >= 0 )
							{
								return "set " + variableName + " [list D \"" + str.Substring( 0, offset ) + "\"]";
							}
						}
						return "set " + variableName + " [list D \"XXX\"]";
					}
				case EditorControlType.EC_SELECTION:
					{
						// The zero-based index is stored, so "L 2" is the third choice; -1 is
						// written when nothing is selected.
						return "set " + variableName + " \"L " + combo.SelectedIndex.ToString() + "\"";
					}
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Reports whether the field differs from its loaded value, giving the legend as name and
		/// display strings for the old and new values; branches that set neither leave "xx".
		/// </summary>
		public bool Changed( out string name, out string initial, out string newvalue )
		{
			int i;
			string[] lns;
			bool chngd = false;

			name = legendtext;
			newvalue = "xx";
			initial = "xx";

			switch( mode )
			{
				case EditorControlType.EC_TEXT:
					{
						if( ( lines > 1 ) && ( initialValue.Length > 0 ) )
						{
							lns = initialValue.Split( '|' );
							if( lns.Length != textBox.Lines.Length )
							{
								chngd = true;
							}

							for( i = 0; ( i < lns.Length ) && ( i < textBox.Lines.Length ); i++ )
							{
								if( lns[i] != textBox.Lines[i] )
								{
									chngd = true;
								}
							}
							chngd = false;
						}
						else
						{
							// A single-line field counts as changed only when its text differs
							// from both the loaded value and the default, so a displayed watermark
							// default is not a change.
							if( ( textBox.Text != initialValue )
								&& ( textBox.Text != defaultValue ) )
							{
								chngd = true;
							}
							newvalue = textBox.Text;
							initial = initialValue;
						}
						break;
					}
				case EditorControlType.EC_CHECK:
					{
						// modified means a handler recorded initialValue from the user's own first
						// choice, so comparing against it would hide the change.
						if( modified )
						{
							chngd = true;
						}
						else if( check.Checked )
						{
							chngd = ( initialValue != "1" );
						}
						else
						{
							chngd = ( initialValue != "0" );
						}
						if( check.Checked )
						{
							newvalue = "Checked";
						}
						else
						{
							newvalue = "Un-Checked";
						}
						if( initialValue == "1" )
						{
							initial = "Checked";
						}
						else
						{
							initial = "Un-Checked";
						}
						break;
					}
				case EditorControlType.EC_LIST:
					{
						if( modified )
						{
							chngd = true;
						}
						else
						{
							string s = string.Empty;
							int index;
							if( combo.SelectedIndex >= 0 )
							{
								s = combo.SelectedItem.ToString().TrimStart();
								index = s.IndexOf( ' ' );
							}
							else
							{
								index = -1;
							}
							if( index >= 0 )
							{
								// Only the code before the first space is compared with the loaded
								// value; with no selection or no space in the item, the list is
								// not reported changed.
								chngd = ( s.Substring( 0, index ) != initialValue );
							}
						}
						initial = initialValue;
						if( combo.SelectedIndex != -1 )
						{
							newvalue = combo.SelectedItem.ToString().TrimStart();
						}
						break;
					}
				case EditorControlType.EC_SELECTION:
					{
						if( modified )
						{
							chngd = true;
						}
						else
						{
							// Compares index text, e.g. loaded "2" against SelectedIndex 2.
							chngd = ( combo.SelectedIndex.ToString() != initialValue );
						}
						newvalue = combo.SelectedItem.ToString().TrimStart();
						break;
					}
			}

			return chngd;
		}

		/// <summary>
		/// Reports check, list and selection fields whose variable had no value at load, giving the
		/// value the UI now shows; text and info fields never report. Once combo_click or
		/// check_CheckedChanged has filled initialValue, the field stops being reported.
		/// </summary>
		public bool InitialValueError( out string name, out string initial, out string newvalue )
		{
			int index;
			bool ret = false;

			initial = newvalue = initialValue;
			name = legendtext;
			switch( mode )
			{
				case EditorControlType.EC_CHECK:
					{
						if( ( initialValue == "" ) || ( initialValue == null ) )
						{
							ret = true;
							if( check.Checked )
							{
								newvalue = "Checked";
							}
							else
							{
								newvalue = "Un-Checked";
							}
						}
						break;
					}
				case EditorControlType.EC_LIST:
					{
						if( ( initialValue == "" ) || ( initialValue == null ) )
						{
							ret = true;
							string s = string.Empty;
							if( combo.SelectedIndex >= 0 )
							{
								s = combo.SelectedItem.ToString().TrimStart();
								index = s.IndexOf( ' ' );
							}
							else
							{
								index = -1;
							}
							if( index >= 0 )
							{
								// For a list, newvalue becomes the selected item's code, the text
								// before its first space.
								newvalue = s.Substring( 0, index );
							}
						}
						break;
					}
				case EditorControlType.EC_SELECTION:
					{
						if( ( initialValue == "" ) || ( initialValue == null ) )
						{
							ret = true;
							newvalue = combo.SelectedItem.ToString().TrimStart();
						}
						break;
					}
			}
			return ret;
		}

		/// <summary>
		/// Info returns the legend label; every text mode takes the default branch.
		/// </summary>
		public Control GetControl()
		{
			switch( mode )
			{
				case EditorControlType.EC_CHECK:
					return check;
				case EditorControlType.EC_LIST:
				case EditorControlType.EC_SELECTION:
					return combo;
				case EditorControlType.EC_INFO:
					return this.legend;
				default:
					return textBox;
			}
		}

		/// <summary>
		/// Reloads the control from the Tcl variable's current value, which still carries its tag:
		/// "C 1" checks the box, and "L 2" selects the third choice.
		/// </summary>
		public void UpdateValue()
		{
			int index;

			string val = FormMain.tcl.GetVar( variableName );
			switch( mode )
			{
				case EditorControlType.EC_TEXT:
					{
						if( val.Length > 0 )
						{
							// lindex with index 1 takes the list element after the tag, so [list T
							// "abc"] yields abc.
							textBox.Text = FormMain.tcl.Command( "lindex  $" + variableName + " 1" );
						}
						else
						{
							textBox.Text = string.Empty;
						}
						return;
					}
				case EditorControlType.EC_CHECK:
					{
						if( val.Length > 2 )
						{
							// Any positive number after the tag checks the box; anything else
							// clears it.
							if( int.TryParse( val.Substring( 2 ), out index ) )
							{
								check.Checked = ( index > 0 );
							}
							else
							{
								check.Checked = false;
							}
						}
						else
						{
							check.Checked = false;
						}
						return;
					}
				case EditorControlType.EC_LIST:
					{
						if( val.Length > 2 )
						{
							val = FormMain.tcl.Command( "lindex  $" + variableName + " 1" );
							// Although it says FindString(string item) this is one of those sigh not so good overloads 
							// which treats a digit string as an index and NOT a item match, so 
							// fix it bearing that in mind (dammit!!!!)
							int temp = combo.Items[0].ToString().IndexOf( ' ' );
							// When the first item has no space, the items carry no code column,
							// and the value is read as an item index.
							if( temp < 0 )
							{
								if( !int.TryParse( val, out index ) )
								{
									index = 0;
								}
							}
							else
							{
								// FindString matches the start of an item's text; the leading
								// space lines the code up with items that begin with one, as the
								// header rows do. No match gives -1, reset to 0 below.
								val = ' ' + val;
								index = combo.FindString( val );
							}
							if( index < 0 )
							{
								index = 0;
							}
						}
						else
						{
							index = 0;
						}
						combo.SelectedIndex = index;

						return;
					}
				case EditorControlType.EC_SELECTION:
					{
						if( val.Length > 2 )
						{
							// A stored index outside the item range falls back to the first choice.
							if( int.TryParse( val.Substring( 2 ), out index ) && index >= 0 && index < combo.Items.Count )
							{
								combo.SelectedIndex = index;
							}
							else
							{
								combo.SelectedIndex = 0;
							}
						}
						else
						{
							combo.SelectedIndex = 0;
						}
						return;
					}
			}
		}

		/// <summary>
		/// Opens the bit allocation editor on the text box's current value. With no spec children
		/// the whole detail element is the layout; otherwise the user first picks a spec by its
		/// name attribute, or "Option n" when unnamed, and cancelling there ends without change.
		/// </summary>
		private void DetailButton_Click( object sender, EventArgs e )
		{
			FormBitField ff;
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml( detailXML );
			XmlNodeList specs = xdoc.DocumentElement.SelectNodes( "spec" );
			if( specs.Count == 0 )
			{
				ff = new FormBitField( legend.Text, xdoc.DocumentElement, textBox.Text, wildcardAllowed );
			}
			else
			{
				string[] items = new string[specs.Count];
				XmlNode[] nodes = new XmlNode[specs.Count];
				for( int i = 0; i < specs.Count; i++ )
				{
					XmlNode node = specs[i].Attributes.GetNamedItem( "name" );
					if( node != null )
					{
						items[i] = node.InnerText;
					}
					else
					{
						items[i] = "Option " + i.ToString();
					}
					nodes[i] = specs[i];
				}
				FormListSelect fls = new FormListSelect( "Select Data Object variant", items, nodes, 0 );
				if( fls.ShowDialog() == DialogResult.OK )
				{
					XmlNode n = (XmlNode)fls.GetSelectedTag();
					ff = new FormBitField( legend.Text, n, textBox.Text, wildcardAllowed );
				}
				else
				{
					return;
				}
			}
			if( ff.ShowDialog() == DialogResult.OK )
			{
				textBox.Text = ff.GetHex();
				// The result is user text, so the normal colour keeps ThisTBHasFocus from clearing
				// it as a watermark.
				textBox.ForeColor = textColor;
			}
		}

		/// <summary>
		/// Acts only while the field has no loaded value: it records the current selection as
		/// initialValue, the code for lists and the index for selections, and sets modified so
		/// Changed still reports the field. Later clicks do nothing once initialValue is filled.
		/// </summary>
		void combo_click( object sender, EventArgs e )
		{
			if( initialValue == "" )
			{
				if( mode == EditorControlType.EC_LIST )
				{
					string s = string.Empty;
					int index;
					if( combo.SelectedIndex >= 0 )
					{
						s = combo.SelectedItem.ToString().TrimStart();
						index = s.IndexOf( ' ' );
					}
					else
					{
						index = -1;
					}
					if( index >= 0 )
					{
						initialValue = s.Substring( 0, index );
					}
				}
				if( mode == EditorControlType.EC_SELECTION )
				{
					initialValue = combo.SelectedIndex.ToString();
				}
				modified = true;
			}
		}

		/// <summary>
		/// The first toggle on a field with no loaded value stores the new state as "1" or "0" and
		/// sets modified, following the same rule as combo_click.
		/// </summary>
		void check_CheckedChanged( object sender, EventArgs e )
		{
			if( initialValue == "" )
			{
				if( check.Checked )
				{
					initialValue = "1";
				}
				else
				{
					initialValue = "0";
				}
				modified = true;
			}
		}

		/// <summary>
		/// Lets the user pick one file, offering CSV first; the chosen full path replaces the text
		/// box contents, and cancelling leaves them as they were.
		/// </summary>
		private void BrowseButton_Click( object sender, EventArgs e )
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Multiselect = false;
			ofd.InitialDirectory = FormMain.m_sAppPath + "\\" + this.browseXML;
			ofd.Filter = "CSV|*.csv|All Files(*.*)|*.*";
			if( ofd.ShowDialog() == DialogResult.OK )
			{
				if( ofd.FileName.Length > 0 )
				{
					textBox.Text = ofd.FileName;
				}
			}
		}
	}
}
