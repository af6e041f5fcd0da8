/*
 * Orders FileInfo objects for sorters such as List.Sort by the field chosen at construction. Times
 * sort newest first, size smallest first, and names ascending without regard to case.
 */
namespace CPTester {
	public class FileSorter : System.Collections.Generic.IComparer<System.IO.FileInfo> {
		public enum CompareBy { Name, LastWriteTime, CreationTime, LastAccessTime, FileSize };
		private int _CompareBy;
		/// <summary>
		/// With no argument the field stays 0, which is CompareBy.Name.
		/// </summary>
		public FileSorter() {

		}

		public FileSorter(CompareBy compareBy) {
			_CompareBy = (int)compareBy;
		}

		int System.Collections.Generic.IComparer<System.IO.FileInfo>.Compare(System.IO.FileInfo file1, System.IO.FileInfo file2) {
			int ret = 0;
			
			switch(_CompareBy) {
				case (int)CompareBy.LastWriteTime:
					// The arguments are swapped so that a later time compares as smaller and the
					// newest file comes first.
					ret = System.DateTime.Compare(file2.LastWriteTime, file1.LastWriteTime);
					break;
				case (int)CompareBy.CreationTime:
					ret = System.DateTime.Compare(file2.CreationTime, file1.CreationTime);
					break;
				case (int)CompareBy.LastAccessTime:
					ret = System.DateTime.Compare(file2.LastAccessTime, file1.LastAccessTime);
					break;
				case (int)CompareBy.FileSize:
					ret = file1.Length.CompareTo(file2.Length);
					break;
				case (int)CompareBy.Name:
				default:
					ret = string.Compare(file1.Name, file2.Name, true);
					break;
			}

			return ret;
		}
	}
}
