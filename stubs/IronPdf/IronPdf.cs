// Stand-in for the IronPdf library (a renderer that no registry here serves), written for
// 003_PDFProcessor: only the members its Program.cs calls. Rendering is handed to Debian's
// weasyprint, which turns the HTML file into a PDF; page size, margins and the footer are
// passed to it as a CSS @page rule. The licence key is only stored, never checked.
using System;
using System.Diagnostics;
using System.IO;

namespace IronPdf
{
    public static class License
    {
        public static string LicenseKey { get; set; }
    }

    public static class Installation
    {
        public static string TempFolderPath { get; set; }
    }

    public class SimpleHeaderFooter
    {
        public string LeftText { get; set; }
        public string RightText { get; set; }
    }

    public class PdfPrintOptions
    {
        public enum PdfPaperSize { A4, Letter }

        public PdfPaperSize PaperSize { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public SimpleHeaderFooter Footer { get; set; } = new SimpleHeaderFooter();
    }

    public class PdfDocument
    {
        private readonly byte[] data;

        internal PdfDocument(byte[] data)
        {
            this.data = data;
        }

        public bool SaveAs(string path)
        {
            File.WriteAllBytes(LocalPath(path), data);
            return true;
        }

        internal static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class HtmlToPdf
    {
        public PdfPrintOptions PrintOptions { get; set; }

        public HtmlToPdf(PdfPrintOptions options)
        {
            PrintOptions = options;
        }

        public PdfDocument RenderHTMLFileAsPdf(string htmlFilePath)
        {
            string html = PdfDocument.LocalPath(htmlFilePath);
            string temp = PdfDocument.LocalPath(Installation.TempFolderPath ?? Path.GetTempPath());
            string css = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".css");
            string pdf = Path.ChangeExtension(css, ".pdf");
            try
            {
                File.WriteAllText(css, PageRule());
                ProcessStartInfo psi = new ProcessStartInfo("weasyprint")
                {
                    Arguments = "-s \"" + css + "\" \"" + html + "\" \"" + pdf + "\"",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                };
                using (Process p = Process.Start(psi))
                {
                    string errors = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0 || !File.Exists(pdf))
                        throw new InvalidOperationException("weasyprint failed: " + errors);
                }
                return new PdfDocument(File.ReadAllBytes(pdf));
            }
            finally
            {
                File.Delete(css);
                File.Delete(pdf);
            }
        }

        private string PageRule()
        {
            PdfPrintOptions o = PrintOptions;
            return "@page { size: " + o.PaperSize + "; margin: " + o.MarginTop + "mm " + o.MarginRight + "mm "
                + o.MarginBottom + "mm " + o.MarginLeft + "mm;"
                + " @bottom-left { content: " + CssContent(o.Footer.LeftText) + "; font-size: 8pt; }"
                + " @bottom-right { content: " + CssContent(o.Footer.RightText) + "; font-size: 8pt; } }";
        }

        // Turns footer text with the merge fields {page} and {total-pages} into a CSS content value.
        internal static string CssContent(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "none";
            string quoted = "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            return quoted.Replace("{page}", "\" counter(page) \"").Replace("{total-pages}", "\" counter(pages) \"");
        }
    }
}
