using System;
using System.IO;
using System.Text;

namespace CPTester
{
	/// <summary>
	/// Finds text in an HTML file shown in a browser and marks the match with a "highlight"
	/// anchor, so the browser can be sent to pathName + "#highlight".
	/// </summary>
	public class HTML_Search
	{
		public string pathName;
		string original;	// the page as it was before the highlight went in
		string marked;		// the page as written with the highlight, null when none is in

		public HTML_Search(string path)
		{
			pathName = path;
		}

		/// <summary>
		/// Byte offset of what in the reader's stream at or after start, -1 when absent.
		/// </summary>
		public static int Find(string what, StreamReader reader, int start)
		{
			reader.DiscardBufferedData();
			return Find(what, reader.BaseStream, start);
		}

		public static int Find(string what, Stream stream, int start)
		{
			byte[] pattern = Encoding.UTF8.GetBytes(what);
			int matched = 0;
			int pos = start;
			int b;
			stream.Seek(start, SeekOrigin.Begin);
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b == pattern[matched])
				{
					if (++matched == pattern.Length)
					{
						return pos - matched + 1;
					}
				}
				else if (matched > 0)
				{
					// Start again one byte after the start of the partial match
					pos -= matched;
					matched = 0;
					stream.Seek(pos + 1, SeekOrigin.Begin);
				}
				pos++;
			}
			return -1;
		}

		/// <summary>
		/// The page has been written again, so there is no highlight to take out.
		/// </summary>
		public void Reset()
		{
			marked = null;
		}

		/// <summary>
		/// Puts the page back as it was, unless it has been written again since.
		/// </summary>
		public void RemoveHighlight()
		{
			if (marked != null && File.ReadAllText(pathName) == marked)
			{
				File.WriteAllText(pathName, original);
			}
			marked = null;
		}

		/// <summary>
		/// Finds substr in the text of the page (not in its tags) from position begin, with
		/// FormMain.FIND_CASE and FIND_WORD, and writes the page back with the match marked.
		/// Returns the position of the match, 0 when there is none.
		/// </summary>
		public int FindString(int begin, string substr, int findSwitches)
		{
			RemoveHighlight();
			original = File.ReadAllText(pathName);
			string what = substr.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			StringComparison ct = (findSwitches & FormMain.FIND_CASE) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			int pos = original.IndexOf(what, begin, ct);
			while (pos > 0)
			{
				int end = pos + what.Length;
				bool inTag = original.LastIndexOf('<', pos) > original.LastIndexOf('>', pos);
				bool word = (findSwitches & FormMain.FIND_WORD) == 0 ||
					(!char.IsLetterOrDigit(original[pos - 1]) && (end == original.Length || !char.IsLetterOrDigit(original[end])));
				if (!inTag && word)
				{
					marked = original.Substring(0, pos) + "<a name=\"highlight\"></a><span style=\"background-color: yellow\">"
						+ original.Substring(pos, what.Length) + "</span>" + original.Substring(end);
					File.WriteAllText(pathName, marked);
					return pos;
				}
				pos = original.IndexOf(what, pos + 1, ct);
			}
			return 0;
		}
	}
}
