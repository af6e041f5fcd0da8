// Every entry of the main window's menus, clicked as a user would behind the licence check, with
// each dialog it opens closed again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class MenuTests
	{
		static IEnumerable<ToolStripMenuItem> Entries(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				foreach (ToolStripMenuItem entry in item.HasDropDownItems ? Entries(item.DropDownItems) : new[] { item })
					yield return entry;
			}
		}

		[Fact]
		public void EveryEntryOpensAndClosesWithoutError()
		{
			string app = FormMainTests.CopyAppFolder(), bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
			foreach (string file in new[] { "SavedCards" }.SelectMany(d => Directory.GetFiles(Path.Combine(bin, d), "*", SearchOption.AllDirectories)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(app + file.Substring(bin.Length)));
				File.Copy(file, app + file.Substring(bin.Length));
			}
			UserLogin saved = FormMain.userlogin;
			Timer closer = new Timer { Interval = 100 };
			try
			{
				FormMainTests.RunStart(app, 0xFFFFFFFF, form =>
				{
					FormMain.userlogin = new UserLogin();
					Assert.Null(FormMain.userlogin.Enrol("Alice", UserLogin.SYSTEM_MANAGER, "Zebra42q"));
					form.Show();
					List<string> failures = new List<string>();
					List<Form> authScreens = new List<Form>();
					string entry = "";
					// Cancels the authorisation screen with a code typed, which asks first in a message box;
					// else closes the last form opened. An error report is a failure.
					closer.Tick += delegate
					{
						Form open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f.Visible);
						if (open is ErrorDisplay)
							failures.Add(entry + ": error report");
						if (open is FormAuthScreen && !authScreens.Contains(open))
						{
							authScreens.Add(open);
							open.Controls.Find("textBoxAuthCode", true)[0].Text = "1234";
							open.BeginInvoke((Action)(() => ((Button)open.Controls.Find("buttonExit", true)[0]).PerformClick()));
						}
						else if (open != null)
							open.Close();
					};
					closer.Start();
					// Enter Authorisation Code asks the licence check the tests start behind for its screen:
					// shown here as that entry shows it.
					foreach (ToolStripMenuItem item in Entries(form.MainMenuStrip.Items).Where(i => i.Text != "E&xit" && !i.Text.Contains("Authorisation")).ToList())
					{
						entry = item.Text;
						FormMain.userlogin.LogOn("Alice", "Zebra42q");
						try
						{
							item.PerformClick();
							form.Pause(50);
						}
						catch (Exception e)
						{
							failures.Add(entry + ": " + e.Message);
						}
					}
					entry = "auth screen";
					FormAuthScreen screen = new FormAuthScreen("FEFF 0000", 0);
					screen.ShowDialog();
					Assert.Equal(new string[0], failures);
					// The message box it showed is let go, so its finalizer cannot end the program.
					Assert.Equal(new Form[] { screen }, authScreens);
					Assert.Empty(screen.OwnedForms);
					Entries(form.MainMenuStrip.Items).Single(i => i.Text == "E&xit").PerformClick();
					Assert.False(form.Visible);
				});
			}
			finally
			{
				closer.Dispose();
				FormMain.userlogin = saved;
			}
		}
	}
}
