extern alias profilecompare;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;
using Compare = profilecompare::ProfileCompare.Program;

namespace CPTester.Tests
{
	public class ProfileCompareTests
	{
		static string MakeProfiles()
		{
			string root = ToolRunner.TempFolder();
			Directory.CreateDirectory(Path.Combine(root, "Profiles", "Demo"));
			Directory.CreateDirectory(Path.Combine(root, "Terminals"));
			Directory.CreateDirectory(Path.Combine(root, "scripts"));
			foreach (string p in new[] { "A", "B" })
				File.WriteAllText(Path.Combine(root, "Profiles", "Demo", p + ".xrm"),
					"<cpt_profile><mode>0</mode><stage>pay" + p + ".xrt</stage></cpt_profile>");
			File.WriteAllText(Path.Combine(root, "Terminals", "payA.xrt"),
				"<cpt_test_stage><script>pay.tcl</script><editor>pay.xml</editor><tcl>set doCDA \"1\"\nset txnType \"2\"</tcl></cpt_test_stage>");
			File.WriteAllText(Path.Combine(root, "Terminals", "payB.xrt"),
				"<cpt_test_stage><script>pay.tcl</script><editor>pay.xml</editor><tcl>set doCDA \"0\"\nset txnType \"2\"</tcl></cpt_test_stage>");
			File.WriteAllText(Path.Combine(root, "scripts", "pay.xml"),
				"<editor><page><title>Terminal</title>" +
				"<item><legend>Perform CDA</legend><tclVar>doCDA</tclVar><type>Check</type></item>" +
				"<item><legend>Transaction type</legend><tclVar>txnType</tclVar><type>Selection</type><choices>Goods|Services|Cash</choices></item>" +
				"</page></editor>");
			return root;
		}

		[Fact]
		public void ComparesTwoProfilesIntoHtmlWithDifferencesInRed()
		{
			string root = MakeProfiles();
			string output = Path.Combine(root, "out.html");

			ToolRunner.Run("ProfileCompare.exe", "-pf \"" + root + "\" -s \"" + root + "/scripts\" -p1 \"Demo\\A.xrm\" -p2 \"Demo\\B.xrm\" -o \"" + output + "\"");

			string html = File.ReadAllText(output);
			Assert.Contains("Demo\\A.xrm", html);
			Assert.Matches("255, 160, 160\\);\">Perform CDA<br>\\s*</td>\\s*<td[^>]*>Yes<br>\\s*</td>\\s*<td[^>]*>No<br>", html);
			Assert.Matches("153, 255, 153\\);\">Transaction type<br>\\s*</td>\\s*<td[^>]*>Cash<br>", html);
		}

		[Fact]
		public void RefusesBadArgumentsWithTheReason()
		{
			string root = MakeProfiles();
			Assert.Contains("Syntax:", ToolRunner.Run("ProfileCompare.exe", "-h"));
			Assert.Contains("Syntax:", ToolRunner.Run("ProfileCompare.exe", "-p1"));
			string common = "-pf \"" + root + "\" -s \"" + root + "/scripts\" -o \"" + root + "/o.html\" -p1 \"Demo\\A.xrm\" ";
			Assert.Contains("Please Specify Two Profiles to Compare", ToolRunner.Run("ProfileCompare.exe", common + "-p2 \"Demo\\A.xrm\""));
			Assert.Contains("Demo\\C.xrm Cannot be found", ToolRunner.Run("ProfileCompare.exe", common + "-p2 \"Demo\\C.xrm\""));
			Assert.False(File.Exists(Path.Combine(root, "o.html")));
		}

		[Fact]
		public void ReadsOnlySetLinesAndTheQuotedOrListValue()
		{
			Dictionary<string, string> vars = Compare.GetTclVariables(new[] {
				"set gain \"12\"", "  set indented \"1\"", "puts x", "set aids [list \"A0000000031010\" \"A0000000041010\"]", "set bare 5" });

			Assert.Equal(new[] { "gain", "aids", "bare" }, vars.Keys);
			Assert.Equal("12", vars["gain"]);
			Assert.Equal("A0000000031010", vars["aids"]);
			Assert.Equal("5", vars["bare"]);
		}

		[Fact]
		public void ShowsChoiceTextAndCheckValues()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<e><item><type>Selection</type><choices>Goods|Services</choices></item><item><type>Check</type></item></e>");
			XmlNodeList items = doc.DocumentElement.ChildNodes;

			Assert.Equal("Services", Compare.InterpretSetting("1", items[0]));
			Assert.Equal("Goods", Compare.InterpretSetting("7", items[0]));
			Assert.Equal("Yes", Compare.InterpretSetting("1", items[1]));
			Assert.Equal("No", Compare.InterpretSetting("true", items[1]));
		}
	}
}
