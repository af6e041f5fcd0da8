/*
 * Imports an older profile: FindProfileInfo reads the profile type from the first line containing
 * ".tcl" and the name from a "#<...>" line, then sends every later line to the shared Tcl
 * interpreter. ProfileConverter sets profileType and profileDest and runs v2ImportProfile.tcl,
 * which relies on the interpreter state those lines set up. CreateOutFolders makes "V2 Imports"
 * folders under Profiles, Terminals and Analysers and returns the three output paths as a Tcl
 * list.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Imports version 2 profiles through the Tcl conversion script.
	/// </summary>
	public class Profilev2Import
	{
		public Profilev2Import()
		{
		}

		/// <summary>
		/// Returns {type, name}. The type is the text before ".tcl" on the first line where it is
		/// not at position 0. The name is a "#&lt;" line without its first two and last characters,
		/// so "#&lt;Demo&gt;" gives "Demo".
		/// </summary>
		private string[] FindProfileInfo(string path)
		{
            string profileType = "", profileName = "";
			bool findType = false, findName = false;
				
			string [] lines = File.ReadAllLines(path);

			int i = 0;
			
			for (; i < lines.Length; i++)
			{
				int s;

				if (!findType)
				{
					s = lines[i].IndexOf(".tcl");

					if (s > 0)
					{
						profileType = lines[i].Substring(0, s);
						findType = true;
					}
				}

				if ((lines[i].Length > 3) && (lines[i][0] == '#') && (lines[i][1] == '<'))
				{
					profileName = lines[i].Substring(2, lines[i].Length - 3);
					findName = true;
				}

				if (findType && findName)
					break;
			}
	
    		// Lines after the one that completed both finds are run as Tcl commands in order; if
    		// either was never found, i equals lines.Length and nothing runs.
    		int j = i + 1;

            for (; j < lines.Length; j++)
            {
                FormMain.tcl.Command(lines[j]);     // run remainder of file
            }

			return new string[] { profileType, profileName };
		}

        /// <summary>
        /// Names of three characters or fewer give "" and create no folders. A " - Suppressed
        /// Errors" suffix is dropped before the name becomes a file name. The braces keep each path
        /// a single Tcl list element even when it holds spaces.
        /// </summary>
        private string CreateOutFolders(string profileName)
        {
            if (profileName.Length > 3)
            {
                string folder;
                int filtered = profileName.IndexOf(" - Suppressed Errors");

                if (filtered > 0)
                    folder = ProfileDefinition.ConvertNameToFile(profileName.Substring(0,filtered));
                else
                    folder = ProfileDefinition.ConvertNameToFile(profileName);

                string dir = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + @"\Profiles\V2 Imports";

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string filePathRam = dir +  @"\" + folder + ".xrm";

                dir = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + @"\Terminals\V2 Imports";

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string filePathTerm = dir + @"\" + folder + "(T).xrt";

                dir = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + @"\Analysers\V2 Imports";

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string filePathAnal = dir + @"\" + folder + "(A).xra";

                return "{" + filePathRam + "} {" + filePathTerm + "} {" + filePathAnal + "}";
            }
            else
                return "";
        }

        /// <summary>
        /// FindProfileInfo has to run first, because it executes the file's commands before the
        /// script does. A script result longer than 6 characters is reported as an error along with
        /// errorInfo, and "" is returned. Otherwise the display name of profileDest's first path is
        /// returned, with " **" appended when suppressList is longer than 3 characters.
        /// </summary>
        public string ProfileConverter(string path)
        {
            string [] profParts = FindProfileInfo(path);
            
            FormMain.tcl.SetVar("profileType", profParts[0]);
            FormMain.tcl.SetVar("profileDest", CreateOutFolders(profParts[1]));

            string result = FormMain.tcl.RunScript(FormMain.m_sTclPath + @"\v2ImportProfile.tcl");

            if (result.Length > 6)
            {
                Program.ReportError(result + "\n\n" + FormMain.tcl.GetVar("errorInfo"), true);
                return "";
            }

            result = ProfileDefinition.GetProfileNameFromPath(FormMain.tcl.Command("lindex $profileDest 0"));

            string suppressIds = FormMain.tcl.GetVar("suppressList");

            if (suppressIds.Length > 3)
                result += " **";

            return result;
        }
    }
}
