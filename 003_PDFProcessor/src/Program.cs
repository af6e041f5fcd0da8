/*
 * Converts an HTML file to an A4 PDF with IronPdf from the command line. Main reads -p1 and -p2
 * into the static htmlfile and pdfname fields, which keep their defaults when a switch is absent.
 * It then calls CreatePDFReport only if the input file exists. CreatePDFReport makes a temp folder
 * beside the input, points the library at it, adds a timestamp and page-count footer, then renders
 * and saves.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Media; 
using System.Net.NetworkInformation;
using System.Globalization;
using IronPdf;

namespace PDFProcessor
{
    class Program
    {
        /// <summary>
        /// Overwritten in CreatePDFReport from the input path before it is used.
        /// </summary>
        static string appPath = @"C:\Cyvetix\CPT 3000v3\html\temp";
        static string htmlfile = @"C:\Cyvetix\CPT 3000v3\html\testreport_pdf.htm";
        static string pdfname = @"C:\Cyvetix\CPT 3000v3\html\testreport.pdf";

        static void Main(string[] args)
        {
            int v;

            v = 0;

            // With fewer than four arguments only the help is printed and nothing is converted.
            if (args.Length < 4)
            {
                OutputSyntaxHelp();

                return;
            }

            // Example: "-p1 a.htm -p2 b.pdf" sets htmlfile at v=1 and pdfname at v=3, and the loop
            // ends at v=4.
            while(v < args.Length)
            {
                // Any other token, including -p3, -p4 and their values, matches no case and is
                // passed over by the increment below.
                switch(args[v])
                {
                    case @"-p1" :			    // input file 
                        v++;
                        if (v >= args.Length)
                        {
                            // A switch given last with no value leaves the default path in place.
                            break;
                        }
                        htmlfile = args[v];
                        break;

                    case @"-p2" :               // output filename
                        v++;
                        if (v >= args.Length)                 
                        {
                            break;
                        }
                        pdfname = args[v];
                        break;

                }
                v++;
            }

            // A missing input file ends the program without a message or output.
            if (!File.Exists(htmlfile))
            {
                return;
            }
            CreatePDFReport( );
        }


        public static void CreatePDFReport()
        {
 
            PdfPrintOptions pdfOptions = new PdfPrintOptions();

            pdfOptions.PaperSize = PdfPrintOptions.PdfPaperSize.A4;
            pdfOptions.MarginBottom = 10;
            pdfOptions.MarginRight = 10;
            pdfOptions.MarginTop = 10;
            pdfOptions.MarginLeft = 10;

            HtmlToPdf Renderer = new IronPdf.HtmlToPdf(pdfOptions);

 
            // vars for getting date and time
            DateTime myDateTime = DateTime.Now;
            DateTime convDateTime;

            IronPdf.License.LicenseKey = "YOUR-IRONPDF-LICENSE-KEY";

            // Example: "C:\r\a.htm" gives "C:\r\IronTemp"; a path with no backslash uses the
            // working directory instead.
            int lastSlash = htmlfile.LastIndexOf('\\');
            appPath = lastSlash >= 0 ? htmlfile.Substring(0, lastSlash) : Directory.GetCurrentDirectory();
            appPath = appPath + @"\IronTemp";

            // The access rule is Windows-only; elsewhere the folder is only created.
            if (!Directory.Exists(appPath) && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The rule grants the current user full control, inherited by files and
                // subfolders, and is added only when the folder is newly made.
                Directory.CreateDirectory(appPath);

                // Get a DirectoryInfo object
                DirectoryInfo myDirInfo = new DirectoryInfo(appPath);

                // Get current access control
                DirectorySecurity dSecurity = myDirInfo.GetAccessControl();

                // Add the FileSystemAccessRule to the security settings.
                dSecurity.AddAccessRule(new FileSystemAccessRule(
                    WindowsIdentity.GetCurrent().User,
                    FileSystemRights.FullControl, 
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow));

                // Set the new access settings.
                myDirInfo.SetAccessControl(dSecurity);

            }
            // Runs on every path and does nothing when the folder already exists.
            Directory.CreateDirectory(appPath);
            // Must be set before RenderHTMLFileAsPdf so the library writes its temporary files
            // here.
            IronPdf.Installation.TempFolderPath = appPath;


            string st1 = myDateTime.ToString();
            // The time is formatted and parsed back in the current culture; if parsing fails,
            // convDateTime holds DateTime.MinValue.
            DateTime.TryParse(st1,CultureInfo.CurrentCulture,DateTimeStyles.AssumeLocal,out convDateTime);


            Renderer.PrintOptions.Footer.LeftText = convDateTime.ToString();
            // The renderer replaces these placeholders on each page.
            Renderer.PrintOptions.Footer.RightText = "{page} of {total-pages}";

            var input = Renderer.RenderHTMLFileAsPdf(htmlfile);
            input.SaveAs(pdfname);
        }


        public static void OutputSyntaxHelp()
        {
            Console.WriteLine("CPT/CAT 3000v3 PDF Export Utility\n");
            Console.WriteLine("Syntax:\n  PDFProcessor -p1 Path of HTML file to convert -p2 output file path -p3 1/0 -p4 1/0");
            Console.WriteLine("  Items can be in any order, use quotes where path names contain spaces.\n");

            Console.WriteLine(@"-p1 Path of HTML file to convert");
            Console.WriteLine(@"-p2 Output file path");

        }
    }
}
