using System;
using System.Diagnostics;
using System.IO;

namespace CPTester.Tests
{
	// Runs one of the built programs that sit beside the tests, as their users start them.
	static class ToolRunner
	{
		public static string Run(string exe, string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		public static string TempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cpt_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
