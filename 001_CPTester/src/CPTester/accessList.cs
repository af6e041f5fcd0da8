/*
 * Keeps an in-memory list of code-to-folder pairs that mirrors the access codes held by
 * FormMain.mGenSetAccess, and passes every add or removal on to that store as well. The
 * constructor loads the pairs once, and the lookups then resolve a pair from either side.
 * CheckDuplication combines both lookups, so a pair can be rejected before AddCode is called.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CPTester
{
    public class accessList
    {
        public enum Duplications { None, Code, Directory, Both }

        struct accessItem
        {
            public string code;
            public DirectoryInfo dir;
        }

        List<accessItem> accessItems;

        /// <summary>
        /// Each stored entry is split at its first '|' into a code and a folder name, and the
        /// folder is joined under root. An entry with no '|', or with nothing before it, is
        /// skipped, so "A|x|y" gives code "A" and folder "x|y".
        /// </summary>
        public accessList(string root)
        {
            accessItems = new List<accessItem>();
            string[] items = FormMain.mGenSetAccess.GetProfileAccessCodes();
            int index;
            accessItem a;

            foreach (string item in items)
            {
                index = item.IndexOf('|');
                if (index > 0)
                {
                    a = new accessItem();
                    a.code = item.Substring(0, index);
                    a.dir = new DirectoryInfo(root + "\\" + item.Substring(index + 1));
                    accessItems.Add(a);
                }
            }
        }

        /// <summary>
        /// Compares the full folder path without regard to case and returns the code of the first
        /// hit, or the empty string when no folder matches.
        /// </summary>
        public string GetCodeFromFullPath(string path)
        {
            foreach (accessItem item in accessItems)
                if (string.Compare(item.dir.FullName, path, true) == 0)
                    return item.code;

            return "";
        }

        /// <summary>
        /// Code matching is exact and case-sensitive; returns null when the code is not in the
        /// list.
        /// </summary>
        public DirectoryInfo GetDirFromCode(string code)
        {
            foreach (accessItem item in accessItems)
                if (item.code == code)
                    return item.dir;

            return null;
        }

        /// <summary>
        /// Removes the length of the default profile directory plus 9 more characters from the
        /// front of the full path; returns the empty string for an unknown code.
        /// </summary>
        public string GetRelativeDirFromCode(string code)
        {
            DirectoryInfo dir = GetDirFromCode(code);
            if (dir == null)
                return "";

            return dir.FullName.Substring(FormMain.mGenSetAccess.GetDefaultProfileDirectory().Length + 9);
        }

        /// <summary>
        /// A folder already mapped wins over a code check: same code gives Both, any other code
        /// gives Directory. A code used by another folder gives Code.
        /// </summary>
        public Duplications CheckDuplication(string code, DirectoryInfo dir)
        {
            string stmp = GetCodeFromFullPath(dir.FullName);

            if (stmp.Length > 0)
            {
                if (stmp == code)
                    return Duplications.Both;
                else
                    return Duplications.Directory;
            }

            if (GetDirFromCode(code) != null)
                return Duplications.Code;

            return Duplications.None;
        }

        /// <summary>
        /// Unlike GetCodeFromFullPath, this compares full paths with case. Only the first matching
        /// entry is removed, from the store and then from the list, and nothing happens if no entry
        /// matches.
        /// </summary>
        public void RemoveCode(DirectoryInfo dir)
        {
            int i = 0;
            while ((i < accessItems.Count) && (accessItems[i].dir.FullName != dir.FullName))
                i++;

            if (i < accessItems.Count)
            {
                FormMain.mGenSetAccess.DeleteAccessCode(accessItems[i].code);
                accessItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// Works like the folder overload, but matches on the exact code.
        /// </summary>
        public void RemoveCode(string code)
        {
            int i = 0;
            while ((i < accessItems.Count) && (accessItems[i].code != code))
                i++;

            if (i < accessItems.Count)
            {
                FormMain.mGenSetAccess.DeleteAccessCode(accessItems[i].code);
                accessItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// The entry has to be in the list before GetRelativeDirFromCode runs, because that call
        /// finds the folder through the list. Nothing here checks for duplicates; CheckDuplication
        /// does that separately.
        /// </summary>
        public void AddCode(string code, DirectoryInfo dir)
        {
            accessItem a = new accessItem();
            a.code = code;
            a.dir = dir;
            accessItems.Add(a);
            FormMain.mGenSetAccess.AddAccessCode(code, GetRelativeDirFromCode(code));
        }

    }
}
