using System;
using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CPTester
{
	internal class Utilities
	{
		#region TLV Structures

		public struct tlvObject
		{
			public int tag;
			public byte[] value;
			public bool decodeError;
			public int nestLevel;
			public bool paddingFF;
			public bool padding00;
			public bool constructed;
			public int byteLength;
			public int startOffset;
			public int longLenTag;
		}

		#endregion

		#region TLV Coders/Decoders

		/// <summary>
		/// Extract a TLV object from a byte[] containing a TLV encoded stream.
		/// NOTE: This only returns the first object from the raw data. 
		/// </summary>
		/// <param name="raw">Byte array containing raw TLV encoded stream</param>
		/// <returns></returns>
		public static tlvObject DecodeTLV(byte[] raw, int nest)
		{
			// Everything except value and the flags is explicitly reset, so a failed decode
			// returns nest, tag 0 and lengths 0 unless a branch below sets them.
			var returnValue = new tlvObject();

			returnValue.nestLevel = nest;
			returnValue.tag = 0;
			returnValue.longLenTag = 0;
			returnValue.byteLength = 0;
			returnValue.startOffset = 0;

			// If there are less than 2 bytes in the raw data, it can't be TLV
			// Note: TDES data inserts 0xFF padding bytes at the end of odd length strings
			if (raw.Length < 2)
			{
				// A single byte cannot hold tag plus length, so it is only classified as 00
				// padding, FF padding, or a lone byte flagged as a decode error.
				if (raw[0] == 0x00)
				{
					returnValue.padding00 = true;
				}
				else if (raw[0] == 0xFF)
				{
					returnValue.paddingFF = true;
					returnValue.tag = 0xFF;
				}
				else // must be end of string issue?
				{
					returnValue.decodeError = true;
					returnValue.tag = raw[0];
				}
				returnValue.value = new byte[0] { };
				// The lone byte is reported as consumed so a stream caller still moves forward by
				// one.
				returnValue.byteLength = 1;
			}
			else
			{
				// Check for leading TDES style 0xFF/0x00 padding
				// The only place when this should happen is *after* end of string checks
				// so all TLV encoded data should be padding free.

				int ofs = 0;
				// Skip leading 00/FF filler bytes, remembering which kinds were seen; they count
				// toward byteLength.
				while ((ofs < raw.Length) && ((raw[ofs] == 0xff) || (raw[ofs] == 0x00)))
				{
					if (raw[ofs] == 0xFF)
						returnValue.paddingFF = true;
					if (raw[ofs] == 0x00)
						returnValue.padding00 = true;
					ofs++;
				}
				// If end of data reached during padding check, no more TLV to decode
				if (ofs >= raw.Length)
				{
					// Input was all padding, so report it all as consumed with an empty value.
					returnValue.byteLength = raw.Length;
					returnValue.value = new byte[0] { };
					return returnValue;
				}
				returnValue.tag = raw[ofs];
				// Bit 0x20 of the first tag byte marks a constructed object whose value holds
				// nested TLVs.
				returnValue.constructed = ((returnValue.tag & 0x20) != 0);

				// If the tag is an extended tag, keep getting bytes until all are present
				// Note: the current parser can't handle more than 4 bytes for a tag.
				if (((returnValue.tag & 0x1F) == 0x1F) && (ofs < raw.Length - 2))
				{
					// Further tag bytes follow while bit 0x80 is set and are shifted into tag,
					// e.g. 9F 36 gives 0x9F36, and 5F 20 gives 0x5F20.
					do // there is no real error checking here. A bad byte shouldn't happen.
					{
						ofs++;
						returnValue.tag <<= 8;
						returnValue.tag |= raw[ofs];
					} while (ofs < raw.Length - 1 && ((raw[ofs] & 0x80) != 0));
				}
				// Length check - if beyond end of buffer, this is a bad block.
				ofs++;
				if (ofs >= raw.Length)
				{
					returnValue.decodeError = true;
					return returnValue;
				}

				// Short form: a byte up to 0x7F is the length itself. Long form: the low 7 bits
				// give the count of following length bytes, e.g. 81 C8 is 200 and 82 01 00 is 256.
				var len = (int)raw[ofs];
				if (len > 0x7f) // bit 7 set
				{
					var bytesInLength = (int)(len & (byte)0x7f);
					// compliant with 1997 version of EMV spec - but there are cards
					// with more than 3 bytes for a tag longer than 127+3 = 128 already
					if (bytesInLength > 3)
					{
						// Only up to 3 length bytes are read; more is flagged as an error.
						bytesInLength = 3;
						returnValue.decodeError = true;
					}
					len = 0;
					ofs++;
					while (bytesInLength > 0 && ofs < raw.Length)
					{
						len <<= 8;
						len += raw[ofs++];
						bytesInLength--;
						// longLenTag records a tag whose long-form length still came out below
						// 0x80.
						if (len < 0x80)
							returnValue.longLenTag = returnValue.tag;
					}
				}
				else // length is held here in the current octet
				{
					ofs++;
				}
				// A declared length beyond the remaining bytes is cut to what is left and flagged.
				if (len > raw.Length - ofs)
				{
					returnValue.decodeError = true;
					len = raw.Length - ofs;
				}

				returnValue.value = new byte[len];
				for (var i = 0; i < len; i++)
				{
					returnValue.value[i] = (byte)raw[ofs++];
				}
				// byteLength is the offset just past the value, including any leading padding and
				// the tag and length bytes, so the caller can add it to its position.
				returnValue.byteLength = ofs;
				// Only peeks at the next byte to flag trailing padding; it is not consumed.
				if (raw.Length > ofs)
				{
					if (raw[ofs] == 0xFF)
						returnValue.paddingFF = true;
					if (raw[ofs] == 0x00)
						returnValue.padding00 = true;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Parse a stream of tagged objects into a chain of tlvObjects suitable for enumeration.
		/// This is the interface point to called functions.
		/// </summary>
		/// <param name="raw"></param>
		/// <param name="nest">Nest level to pass to DecodeTLV - start this as 0 when initially called.</param>
		/// <returns></returns>
		public static tlvObject[] DecodeTLVStream(byte[] raw, int nest)
		{
			var returnList = new ArrayList();
			int ptr = 0;
			// This is the last index, so each slice runs from ptr to the end of raw.
			int length = raw.Length - 1;
			while (ptr < raw.Length)
			{
				var x = ByteRange(raw, ptr, length);
				var tmp = DecodeTLV(x, nest);
				// startOffset is relative to the array passed to this call; for nested objects
				// that is the parent's value, not the original buffer.
				tmp.startOffset = ptr;
				returnList.Add(tmp);

				if (tmp.constructed)
				{
					// Children are inserted right after their parent with nest + 1, giving a flat
					// depth-first list.
					returnList.AddRange(DecodeTLVStream(tmp.value, nest + 1));
				}

				// A zero byteLength, as left by the early error return, would never advance ptr,
				// so stop here.
				if (tmp.byteLength <= 0)
					break;

				ptr += tmp.byteLength;
			}
			return (tlvObject[])returnList.ToArray(typeof(tlvObject));
		}

		/// <summary>
		/// Get a decoded tagged data object from a byte array.
		/// </summary>
		/// <param name="param1">raw tagged data</param>
		/// <param name="ignoreTemplate">seek within template, don't test it</param>
		/// <returns>tlv objects</returns>
		public static tlvObject[] ExtractTLVObjects(byte[] param1, bool ignoreTemplate)
		{
			// arr1 holds the bytes still expected at each nesting level and arr3 the offset to
			// resume at after a constructed value; at most 15 levels are tracked.
			int[] arr1 = new int[15];
			int[] arr3 = new int[15];
			int length = param1.Length;
			// Fewer than 3 bytes cannot hold a tag, a length and any data.
			if (length < 3)
			{
				return new tlvObject[0];
			}

			int num13;
			int templateTag;
			bool flag1 = false;
			flag1 = !ignoreTemplate;

			tlvObject item = new tlvObject();
			byte[] value;

			// assume status word (and preceding byte) is inside raw:
			int ofs = 4;
			if (param1.Length >= ofs)
			{
				// SW=0x9000?
				if ((param1[param1.Length - 1] != 0x00) || (param1[param1.Length - 2] != 0x90))
					ofs -= 2;
			}
			// start going through param1 from the beginning
			// Check for leading TDES style 0xFF/0x00 padding
			// The only place when this should happen is *after* end of string checks
			// so all TLV encoded data should be padding free.
			int ptr = 0;
			// Unless the template is ignored, read and skip the outer template tag and length
			// first.
			if (!flag1)
			{
				while (length > 0 && ptr < param1.Length && (param1[ptr] == 0 || param1[ptr] == 0xFF))
				{
					ptr++;
					length--;
					ofs++;
				}
				// If end of data reached during padding check, no more TLV to decode
				if (ptr >= param1.Length)
					return new tlvObject[0];

				templateTag = param1[ptr];
				if (((param1[ptr++]) & 0x1F) == 0x1F && ptr < param1.Length)
				{
					templateTag <<= 8;
					templateTag |= param1[ptr];
					ptr++;
				}
				num13 = param1[ptr++];
				if ((num13 & 0x80) != 0)
				{
					int num15 = num13 & 0x7F;
					num13 = param1[ptr++] & 0xFF;
					ofs++;
					// Each extra length byte also counts as non-content.
					while ((num15 = num15 - 1) > 0 && ptr < param1.Length)
					{
						num13 <<= 8;
						num13 += param1[ptr++];
						ofs++;
					}
				}
				// length now covers only the bytes inside the template.
				length -= ofs;
			}
			else
			{
				num13 = length;
				templateTag = 0;
			}

			if (length < 1)
			{
				// Shouldn't happen normally
				return new tlvObject[0];
			}

			ArrayList values = new ArrayList();
			int num16 = 0;

			arr1[0] = length;
			// A template whose declared length is shorter than the bytes present is reported as
			// one error entry before its contents.
			if ((length < 2 || num13 < param1.Length - ofs) && templateTag != 0)
			{
				item.decodeError = true;
				item.tag = templateTag;
				item.nestLevel = num16;
				item.value = new byte[0] { };
				values.Add(item);
			}
			while (length > 0 && num16 >= 0 && ptr < param1.Length && ptr >= 0)
			{
				int num12 = param1[ptr];
				// Check for leading TDES style 0xFF/0x00 padding
				// The only place when this should happen is *after* end of string checks
				// so all TLV encoded data should be padding free.
				while ((num12 == 0x00 || num12 == 0xFF) && length > 0)
				{
					while ((length > 0) && ptr < param1.Length && (param1[ptr] == num12))
					{
						ptr++;
						length--;
					}
					// If end of data reached during padding check, no more TLV to decode
					if (length < 1 || ptr >= param1.Length)
						break;

					num12 = param1[ptr];
				}
				switch (num12)
				{
					case 0:
					case 0xFF:
						// Padding inside the data ends the parse; everything decoded so far is
						// returned.
						return values.ToArray(typeof(tlvObject)) as tlvObject[];
				}
				item = new tlvObject();
				item.decodeError = false;

				item.value = new byte[0] { };
				bool flag = (num12 & 0x20) != 0;

				// If the tag is an extended tag, keep getting bytes until all are present
				// Note: the current parser can't handle more than 4 bytes for a tag.
				if ((num12 & 0x1F) == 0x1F && ptr < param1.Length - 2)
				{
					// speed hack for large blocks of bit mapped CCID data.
					if (num12 == 0x9f && param1[ptr + 1] == 0x80)
					{
						ptr++;
						num12 <<= 8;
						num12 |= param1[ptr];
						length--;
						arr1[num16]--;
					}
					else
					{
						do // there is no real error checking here. A bad byte shouldn't happen.
						{
							ptr++;
							num12 <<= 8;
							num12 |= param1[ptr];
							length--;
							arr1[num16] -= 1;
						} while (ptr < param1.Length - 1 && (param1[ptr] & 0x80) != 0);
					}
				}

				item.tag = num12;
				item.nestLevel = num16;
				ptr++;
				// Check for length being beyond the buffer, if so, return what's there.
				if (ptr < param1.Length)
				{ // get length
					num13 = param1[ptr++];
				}
				else
				{ // cannot give length, but have tag - so provide byte array with length zero?
					num13 = 0;
				}

				// only position that's left is the SW1/SW2 - so add this.
				if ((num12 == (int)0x0090) && (num13 == 0) && (ptr > param1.Length - 2))
				{
					values.Add(item);
					break; // no more TLVs ...
				}

				// If bit 7 set, the length is encoded using more octets.
				if ((num13 & 0x80) != 0)
				{
					//BER-TLV length larger than one byte
					int num15 = num13 & 0x7F;
					if (num15 != 0 && ptr < param1.Length) // has how many more bytes for length?
					{
						// A length using more than 4 bytes is treated as zero and flagged.
						if (num15 > 4) // 3 bytes seems to be a common limit on length.
						{
							num13 = 0;
							item.decodeError = true;
						}
						else
						{	// ok to read num15 more bytes
							num13 = param1[ptr++];
							length--;
							arr1[num16]--;
							while ((num15 = num15 - 1) > 0 && ptr < param1.Length)
							{
								num13 <<= 8;
								num13 += param1[ptr++];
								length--;
								arr1[num16]--;
							}
						}
					}
					else
					{
						num13 = 0;
						item.decodeError = true;
					}
				}
				// A value under 3 bytes is too short to hold a nested TLV, so it is not descended
				// into.
				if (num13 < 3)
				{ // Handle errors when num13 too small...
					flag = false;
				}

				// Two bytes are taken off for the tag and short length byte; extra tag or length
				// bytes were taken off as they were read.
				length -= 2;
				arr1[num16] -= 2;

				// Wierd BER rule in spec - a length greater than the available space must
				// be truncated to match the available space
				if (num13 > length)
				{ // probably BER error, so truncate
					num13 = length;
					item.decodeError = true;
				}


				// A value longer than its enclosing object has left is flagged, and parsing goes
				// back one level to the saved resume offset.
				if (num13 > arr1[num16])
				{
					item.decodeError = true;
					num16--;
					ptr = arr3[num16];
					values.Add(item);
				}
				else
				{
					value = ByteRange(param1, ptr, (ptr + num13) - 1);
					if (value != null)
					{
						item.value = value;
					}
					if (flag)
					{
						// The whole value is kept on the item, and parsing then continues inside
						// it; arr3 saves where to resume when this level is used up.
						arr3[num16] = ptr + num13;
						if (num16 < arr1.Length - 1)
						{ // check array boundaries and bump them...
							num16++;
							arr1[num16] = num13;
						}
					}
					else
					{
						length -= num13;
						ptr += num13;

						arr1[num16] -= num13; // expected length of object as stated in TLV

						// Fewer than 2 bytes left at this level cannot hold another TLV, so go
						// back one level; a leftover single byte is flagged.
						if (arr1[num16] < 2)
						{ // see if nested objects all have been consumed, if so pop back a level
							if (arr1[num16] > 0)
							{
								item.decodeError = true;
							}
							num16--;
							if (num16 >= 0)
								ptr = arr3[num16];
						}
					}
					values.Add(item);
				}
			}
			return values.ToArray(typeof(tlvObject)) as tlvObject[];
		}
		#endregion

		#region Byte/string conversion routines

		/// <summary>
		/// This function is unchecked as to whether start, end make sense with length of src
		/// </summary>
		/// <param name="src"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public static byte[] ByteRange(byte[] src, int start, int end)
		{
			// end is inclusive, e.g. (src, 2, 4) returns 3 bytes; any out-of-range or reversed
			// pair gives an empty array.
			if (start < 0 || start > end || end >= src.Length || src.Length == 0)
				return new byte[0] { };

			int length = end - start + 1;
			var newValue = new byte[length];
			for (int i = 0; i < newValue.Length && i + start < src.Length; i++)
				newValue[i] = src[i + start];

			return newValue;
		}

		/// <summary>
		/// Format bytes as a hexadecimal string.
		/// </summary>
		/// <param name="param1"></param>
		/// <param name="numBytes">Set to 0 to use full length of array</param>
		/// <param name="spaces">control whether separators are inserted in display</param>
		/// <returns></returns>
		public static string MakeHexString(byte[] param1, int numBytes, bool spaces)
		{
			var sb = new StringBuilder();

			// numBytes of 0 or less means the whole array, and larger counts are clipped to its
			// length.
			int maxBytes = numBytes > 0 ? numBytes : param1.Length;
			if (maxBytes > param1.Length)
				maxBytes = param1.Length;
			sb.EnsureCapacity((maxBytes * (spaces ? 3 : 2)) + 2);

			int bytesProcessed = 0;

			while (bytesProcessed < maxBytes)
			{
				// With spaces each byte is followed by a space, so {0x9F, 0x36} gives "9F 36 "
				// with a trailing space.
				sb.AppendFormat(spaces ? "{0:X2} " : "{0:X2}", param1[bytesProcessed++]);
			}
			return sb.ToString();
		}

		#endregion

		#region Tree Manipulation routines

		/// <summary>
		/// Add a branch with a text and return a new handle to the branch with this text
		/// </summary>
		/// <param name="rootHandle">handle to a branch in the tree, to be specified by the parent branch</param>
		/// <param name="branchText"></param>
		/// <param name="iconType">passing 1 - normal, 2 - warning, 3 - error</param>
		/// <returns>New handle to added branch</returns>
		public static IntPtr AddTreeBranch(IntPtr rootHandle, string branchText, int iconType)
		{
			var newItem = new TreeNode(branchText);
			IntPtr itemRef;
			IntPtr pRoot;
			TreeNode parNode;
			// A zero handle puts the branch under one shared "No Data" root node, created and
			// expanded the first time it is needed.
			if (rootHandle == IntPtr.Zero)
			{ // no parent specified, make all at root level
				if (TclInterpreter.treeRootItem != IntPtr.Zero)
				{
					parNode = TreeNode.FromHandle(TclInterpreter.tree, TclInterpreter.treeRootItem);
				}
				else
				{
					parNode = null;
				}
				if (TclInterpreter.treeRootItem == IntPtr.Zero || parNode == null)
				{
					parNode = new TreeNode(@"No Data");
					TclInterpreter.tree.Nodes.Add(parNode);
					TclInterpreter.treeRootItem = parNode.Handle;
				}
				pRoot = TclInterpreter.treeRootItem;
				if (!parNode.IsExpanded)
					parNode.Expand();
			}
			else
			{
				pRoot = rootHandle;
			}

			TreeNode root = TreeNode.FromHandle(TclInterpreter.tree, pRoot);

			// A handle that no longer maps to a node in the tree yields IntPtr.Zero.
			if (root == null)
				return IntPtr.Zero;

			root.Nodes.Add(newItem);
			itemRef = newItem.Handle;

			// Only icon types 1 to 3 are applied; the highest severity is copied up to every
			// ancestor, and ancestors given the error icon are expanded.
			if (iconType > 0 && iconType < 4)
			{
				newItem.SelectedImageIndex = newItem.ImageIndex = iconType;
				var parentNode = newItem.Parent;
				while (parentNode != null)
				{
					if (newItem.ImageIndex > parentNode.ImageIndex)
					{
						parentNode.SelectedImageIndex = parentNode.ImageIndex = newItem.ImageIndex;
						if (parentNode.ImageIndex > 2)
							parentNode.Expand();
					}
					newItem = parentNode;
					parentNode = newItem.Parent;
				}
			}
			return itemRef;
		}
		#endregion

		#region Tcl interface

		/// <summary>
		/// Perform a globbing string match
		/// </summary>
		/// <param name="pattern"></param>
		/// <param name="test"></param>
		/// <returns></returns>
		public static bool GlobMatch(string pattern, string test)
		{
			// not a very elegant use of the Tcl glob-style function...
			var tclcommand = @"string match """ + EscapeTclQuoted(pattern) + @""" """ + EscapeTclQuoted(test) + @"""";
			// Both strings are escaped so the interpreter matches them as literal quoted words;
			// the command gives "1" on a match.
			var result = FormMain.tcl.Command(tclcommand);
			return (result == "1");
		}

		/// <summary>
		/// Escape characters that Tcl would substitute inside a double-quoted word.
		/// </summary>
		internal static string EscapeTclQuoted(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			var sb = new StringBuilder(text.Length);
			foreach (char ch in text)
			{
				// Backslash, quote, brackets and dollar would trigger substitution inside a
				// double-quoted word.
				if (ch == '\\' || ch == '"' || ch == '[' || ch == ']' || ch == '$')
					sb.Append('\\');
				sb.Append(ch);
			}
			return sb.ToString();
		}
		#endregion

		#region Byte Helper routines

		/// <summary>
		/// return the index position for the byte array searchFor, from the source byte array searchWithin
		/// Ported from earlier Tcl/Tk Tester code.
		/// </summary>
		/// <param name="searchWithin"></param>
		/// <param name="searchFor"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public static int ByteFind(byte[] searchWithin, byte[] searchFor, int startIndex)
		{
			int i = startIndex;
			bool j = false;
			// searchFor must hold at least one byte. The result is the first index at or after
			// startIndex where all of searchFor matches, or -1; e.g. finding {0x90, 0x00} in
			// {0x6F, 0x90, 0x00} from 0 gives 1.
			while (i < searchWithin.Length && searchWithin[i] != searchFor[0])
			{
				i++;
			}
			if (i >= searchWithin.Length) // not found
			{
				return -1;
			}
			// found the first char - see if rest matches
			int x = i + 1;
			j = true; // set ok
			for (int y = 1; y < searchFor.Length; y++)
			{
				if (x >= searchWithin.Length || searchWithin[x] != searchFor[y])
				{
					j = false;
					break;
				}
				x++;
			}
			if (!j)
			{ // try the next byte along
				i++;
			}
			while (!j)
			{
				while (i < searchWithin.Length && searchWithin[i] != searchFor[0])
				{
					i++;
				}
				if (i >= searchWithin.Length) // not found
				{
					return -1;
				}
				// found the first char - see if rest matches
				x = i + 1;
				j = true; // set ok
				for (int y = 1; y < searchFor.Length; y++)
				{
					if (x >= searchWithin.Length || searchWithin[x] != searchFor[y])
					{
						j = false;
						break;
					}
					x++;
				}
				if (!j)
				{ // try the next byte along
					i++;
				}
			}

			if (!j) // not found
			{
				return -1;
			}
			return i;
		}
		#endregion

		#region String sorter
		/// <summary>
		/// Custom array sort class
		/// </summary>
		public class CodeSorterClass : IComparer
		{
			private int start;
			private bool reverse;
			public CodeSorterClass(int offset, bool descending)
			{
				start = offset;
				reverse = descending;
			}
			public int Compare(object x, object y)
			{
				// If either string is not longer than the offset, the pair compares as equal.
				if (((String)x).Length <= start || ((String)y).Length <= start)
					return 0;
				var caseIgnore = new CaseInsensitiveComparer();
				int result = caseIgnore.Compare(((String)x).Substring(start), ((String)y).Substring(start));
				if (!reverse)
					return result;
				else
					return -result;
			}
		}

		#endregion

		#region Character Set conversion

		/// <summary>
		/// Convert text with non-UTF-8 charset tag to UTF-8
		/// based on information from http://msdn.microsoft.com/library/default.asp?url=/nhp/default.asp?contentid=28000438
		/// </summary>
		/// <param name="newText"></param>
		/// <returns></returns>
		public static string CharSetToUTF_8(string newText)
		{
			String sEnding = string.Empty;
			Encoding src;
			int i = 0;
			byte[] srcVal;
			// "(GB2312)" is 8 characters long; the hex digits right after it are the encoded text.
			int j = newText.IndexOf("(GB2312)");
			if (j >= 0)
			{
				i = j + 8;
				for (; i < newText.Length && TclInterpreter.IsXDigit(newText[i]); i++)
					;

				// Two hex digits make one byte, so the byte count is half the run of digits.
				srcVal = TclInterpreter.Hex2Binary(newText.Substring(j + 8), (i - j - 8) >> 1, @"00");
				src = Encoding.GetEncoding(@"GB2312");
			}
			else
			{
				j = newText.IndexOf("(CodeTable");
				if (j >= 0)
				{
					int k = newText.IndexOf(')', j);
					int l = 1;
					int.TryParse(newText.Substring(j + 10, k - j - 10), out l);
					i = ++k;
					for (; i < newText.Length && TclInterpreter.IsXDigit(newText[i]); i++)
						;

					srcVal = TclInterpreter.Hex2Binary(newText.Substring(k), (i - k) >> 1, @"00");
					// "(CodeTableN)" maps to code page 28590 + N, so CodeTable1 is 28591
					// (ISO-8859-1).
					src = Encoding.GetEncoding(l + 28590);
				}
				else
				{ // just use the text as-is
					return newText;
				}
			}
			Encoding dst = Encoding.UTF8;
			byte[] dstValue;

			// Conversion to UTF-8 from the source charset
			dstValue = Encoding.Convert(src, dst, srcVal);
			// turn byte dstValue[] into string representation

			char[] dstChars = new char[dst.GetCharCount(dstValue, 0, dstValue.Length)];
			dst.GetChars(dstValue, 0, dstValue.Length, dstChars, 0);
			// assemble string return value, prepending the pre-charset text
			if (j > 0)
				sEnding = newText.Remove(j);
			sEnding += new string(dstChars);
			// append text after charset text
			if (i < newText.Length)
				sEnding += newText.Substring(i);

			return (sEnding);
		}
		/// <summary>
		/// convert GB-2312 or code table tagged text to Unicode
		/// </summary>
		/// <param name="newText"></param>
		/// <returns></returns>
		public static string CharSetToUnicode(string newText)
		{
			String sEnding = string.Empty;
			Encoding src;
			int i = 0;
			byte[] srcVal;
			int j = newText.IndexOf("(GB2312)");
			if (j >= 0)
			{
				i = j + 8;
				for (; i < newText.Length && TclInterpreter.IsXDigit(newText[i]); i++)
					;
				srcVal = TclInterpreter.Hex2Binary(newText.Substring(j + 8), (i - j - 8) >> 1, @"00");
				src = Encoding.GetEncoding(@"GB2312");
			}
			else
			{
				j = newText.IndexOf("(CodeTable");
				if (j >= 0)
				{
					int k = newText.IndexOf(')', j);
					int l = 1;
					int.TryParse(newText.Substring(j + 10, k - j - 10), out l);
					i = ++k;
					for (; i < newText.Length && TclInterpreter.IsXDigit(newText[i]); i++)
						;

					srcVal = TclInterpreter.Hex2Binary(newText.Substring(k), (i - k) >> 1, @"00");
					src = Encoding.GetEncoding(l + 28590);
				}
				else
				{ // just use the text as-is
					return newText;
				}
			}
			Encoding dst = Encoding.Unicode;
			byte[] dstValue;

			// Conversion to Unicode from the source charset
			dstValue = Encoding.Convert(src, dst, srcVal);
			// turn byte dstValue[] into string representation

			char[] dstChars = new char[dst.GetCharCount(dstValue, 0, dstValue.Length)];
			dst.GetChars(dstValue, 0, dstValue.Length, dstChars, 0);
			// assemble string return value, prepending the pre-charset text
			if (j > 0)
				sEnding = newText.Remove(j);
			sEnding += new string(dstChars);
			// append text after charset text
			if (i < newText.Length)
				sEnding += newText.Substring(i);

			return (sEnding);
		}

		#endregion

		#region Array comparators

		/// <summary>
		/// Compare two byte arrays for length and value - return false if different. True otherwise.
		/// </summary>
		/// <param name="bytes1"></param>
		/// <param name="bytes2"></param>
		/// <returns></returns>
		public static bool ByteArraySameAs(byte[] bytes1, byte[] bytes2)
		{
			if (bytes1.Length != bytes2.Length)
				return false;

			for (int i = 0; i < bytes2.Length; i++)
			{
				if (bytes1[i] != bytes2[i])
					return false;
			}
			return true;
		}
		#endregion
		#region file string manipulations
		/// <summary>
		/// Wrapper for String.Sort() method to make string array sort reference the string after the indicated offset in its sort ascending/descending
		/// </summary>
		/// <param name="raw">reference to string array sorted in place</param>
		/// <param name="offset">0 to reference compare the whole string</param>
		/// <param name="descending">sort order</param>
		public static void OffsetSorter(ref string[] raw, int offset, bool descending)
		{
			CodeSorterClass sortClass = new CodeSorterClass(offset, descending);
			Array.Sort(raw, sortClass);
		}
		#endregion file string manipulations

		#region File operations
		public static void WipeFile(string filename)
		{
			// Can't wipe non-existing file
			if (!File.Exists(filename))
				return;
			// get rid of any read-only attributes
			File.SetAttributes(filename, FileAttributes.Normal);
			// find file size
			double DataTrackBlocks = Math.Ceiling((double)(new FileInfo(filename).Length) / 512);
			byte[] data = new byte[512];
			// random data to overwrite with
			RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();
			// open file for overwrite
			FileStream fouts = new FileStream(filename, FileMode.Open);
			fouts.Position = 0;
			for (int s = 0; s < DataTrackBlocks; s++)
			{
				RNG.GetBytes(data);
				fouts.Write(data, 0, data.Length);
			}
			// zap the whole content
			fouts.SetLength(0);
			fouts.Close();
			DateTime LongAgo = new DateTime(2037, 1, 1, 0, 0, 0);
			File.SetCreationTime(filename, LongAgo);
			File.SetLastAccessTime(filename, LongAgo);
			File.SetLastWriteTime(filename, LongAgo);
			File.Delete(filename);
		}

		public static void WipeFolder(string pathname)
		{
			// Files in every subfolder are wiped one by one before the folder tree itself is
			// removed.
			string[] files = Directory.GetFiles(pathname, "*", SearchOption.AllDirectories);
			foreach (String filename in files)
			{
				WipeFile(filename);
			}
			Directory.Delete(pathname, true);
		}

		#endregion
	}
}
