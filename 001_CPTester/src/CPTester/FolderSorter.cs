/*
 * Orders DirectoryInfo objects by name, ascending without regard to case, or by last write time
 * with the newest first; the mode is fixed at construction and defaults to Name.
 */
namespace CPTester {
	public class FolderSorter : System.Collections.Generic.IComparer<System.IO.DirectoryInfo> {
		public enum CompareBy { Name, LastWriteTime };
		private int _CompareBy;
		public FolderSorter() {

		}

		public FolderSorter(CompareBy compareBy) {
			_CompareBy = (int)compareBy;
		}

		/// <summary>
		/// This is an explicit implementation, so it can only be called through an
		/// IComparer&lt;DirectoryInfo&gt; reference.
		/// </summary>
		int System.Collections.Generic.IComparer<System.IO.DirectoryInfo>.Compare(System.IO.DirectoryInfo file1, System.IO.DirectoryInfo file2) {
			int ret = 0;
			
			switch(_CompareBy) {
				case (int)CompareBy.LastWriteTime:
					ret = System.DateTime.Compare(file2.LastWriteTime, file1.LastWriteTime);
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
