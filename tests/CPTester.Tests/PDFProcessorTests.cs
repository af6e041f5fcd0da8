using System.Diagnostics;
using System.IO;
using Xunit;

namespace CPTester.Tests
{
	public class PDFProcessorTests
	{
		[Fact]
		public void WritesAnA4PdfOfTheReportWithItsFooter()
		{
			string dir = ToolRunner.TempFolder();
			File.WriteAllText(Path.Combine(dir, "testreport_pdf.htm"), "<html><body><h1>Card Test Report</h1></body></html>");

			// CPTester starts it with backslash paths built from m_sHtmlPath.
			ToolRunner.Run("PDFProcessor.exe", "-p1 \"" + dir + "\\testreport_pdf.htm\" -p2 \"" + dir + "\\testreport.pdf\"");

			string pdf = Path.Combine(dir, "testreport.pdf");
			Assert.True(File.Exists(pdf));
			string text = PdfText(pdf, "-layout");
			Assert.Contains("Card Test Report", text);
			Assert.Contains("1 of 1", text);
			Assert.Contains("(A4)", PdfText(pdf, null, "pdfinfo"));
		}

		[Fact]
		public void MissingReportWritesNothing()
		{
			string dir = ToolRunner.TempFolder();
			ToolRunner.Run("PDFProcessor.exe", "-p1 \"" + dir + "/none.htm\" -p2 \"" + dir + "/none.pdf\"");
			Assert.Empty(Directory.GetFileSystemEntries(dir));
		}

		internal static string PdfText(string pdf, string option, string tool = "pdftotext")
		{
			ProcessStartInfo psi = new ProcessStartInfo(tool, (option ?? "") + " \"" + pdf + "\"" + (tool == "pdftotext" ? " -" : ""))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (Process p = Process.Start(psi))
				return p.StandardOutput.ReadToEnd();
		}
	}
}
