/*
 * Declares an internal enumeration of six editor control kinds, ending with EC_NONE.
 */
using System.Windows.Forms;

namespace CPTester
{
    #region miscellaneous 
    internal enum EditorControlType
    {
        EC_INFO,
        EC_TEXT,
        EC_CHECK,
        EC_LIST,
        EC_SELECTION,
        EC_NONE,
    }

    #endregion


}
