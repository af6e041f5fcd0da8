/*
 * Starts the application as a single instance guarded by a named mutex, runs FormMain, and sends
 * exceptions escaping the message loop to ReportError. ReportError builds an ErrorDisplay dialog:
 * text prefixed "CK" is shown as a checksum error, and other errors gain version and reader
 * details, are appended to a log file once the main form has finished starting up, and are worded
 * according to the TCL flag and an "XX" prefix.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace CPTester
{
	static class Program
	{
		/// <summary>
		/// Created already owned when the name is new in the system; WaitOne with a zero timeout
		/// then succeeds at once for this thread, and fails immediately when another process holds
		/// the mutex.
		/// </summary>
		static private Mutex mutex = new Mutex(true, "CPT3000v3");

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			if(mutex.WaitOne(TimeSpan.Zero, true))
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.AddMessageFilter(new CMessageFilter());
				// Mono makes the message boxes a dialog shows its owned forms and keeps them there; once
				// the dialog's fonts are freed a finalizer lays it out again, which ends the program. So
				// each open form lets go of its owned forms when its window goes, after its last handler
				// (FormClosed can come first: Mono raises it as a button sets the DialogResult).
				Application.Idle += delegate
				{
					// Removing before adding keeps exactly one ReleaseOwnedForms handler per form,
					// although Idle fires many times.
					foreach (Form form in Application.OpenForms)
					{
						form.HandleDestroyed -= ReleaseOwnedForms;
						form.HandleDestroyed += ReleaseOwnedForms;
					}
				};

				try
				{
					Application.Run(new FormMain());
				}
				catch(Exception e)
				{
					ReportError(e.Message + "\r\n" + e.TargetSite + e.StackTrace, false);
				}
				// Released on exit, so a later start can acquire the mutex.
				mutex.ReleaseMutex();
			}
			else
			{
				MessageBox.Show("An Instance of CXT3000v3 is already running on this computer\r\nIt is not possible to run two instances simultaneously", "Error Starting Application.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		static void ReleaseOwnedForms(object sender, EventArgs e)
		{
			// OwnedForms returns an array, so removing forms while looping over it is allowed.
			foreach (Form owned in ((Form)sender).OwnedForms)
				((Form)sender).RemoveOwnedForm(owned);
		}

		public static void ReportError(String errorData, bool TCL)
		{
			ReportError(errorData, TCL, "");
		}

		public static void ReportError(String errorData, bool TCL, String tclFile)
		{
			ErrorDisplay ed;

			String vInfo = "";
			if (errorData.StartsWith("CK"))
			{
				int start;
				start = errorData.IndexOf("\n\n");
				// The text after the "CK" prefix is cut near the first blank line, and no version
				// details are added.
				ed = new ErrorDisplay("Tcl Checksum Error", (start > 0) ? errorData.Substring(2, start) : errorData.Substring(2), "");
			}
			else
			{
				DateTime t = DateTime.Now;
				String support = "Cyvetix International (support@barnestest.com)";
				
				// Version details, the log file and the alternate support contact all need the
				// main form's static state, so before start-up completes only the bare message is
				// shown.
				if(FormMain.initComplete)
				{
					// Build Version Information
					vInfo = FormMain.productName + "\n" + FormMain.lang.GetMessage(54) + " " 
						+ FormMain.mGenSetAccess.GetConfigString("Installation", "SerialNo", "0/0");
					vInfo += "\n" + FormMain.mGenSetAccess.GetConfigString("Installation", "Location", "Hacker Site")
						+ "\n" + FormMain.lang.GetMessage(427) + FormMain.expiryDate.ToLongDateString();

					if(FormMain.cardReader.Count > 0)
					{
						// Reader details use the first and second selected readers, when one and
						// two readers are present.
						vInfo += "\nContact Reader - " + ((CCardReader)FormMain.cardReader[FormMain.selectedReaders[0]]).GetReaderInfo().Replace("\r\n", " ");
					}
					if(FormMain.cardReader.Count > 1)
					{
						vInfo += "\nContactless Reader - " + ((CCardReader)FormMain.cardReader[FormMain.selectedReaders[1]]).GetReaderInfo().Replace("\r\n", " ");
					}
					vInfo += "\n" + FormMain.lang.GetMessage(428) + FormMain.swVersion + "\n" + FormMain.currentInstance.scriptVersions.GetVersions();
					if (FormMain.currentInstance.CPVImportFileName.Length > 0)
						vInfo += "\nCPV Image File " + FormMain.currentInstance.CPVImportFileName;
					vInfo += "\n\n";

					// Write to Logfile
					String filename = FormMain.m_sLogPath + "\\ERR_" + t.Day.ToString() + "_" + t.Month.ToString()
						+ "_" + t.Hour.ToString() + t.Minute.ToString() + ".txt";
					File.AppendAllText(filename, vInfo + errorData + "\n*****************\n");
				
					if(Permissions.Authorised("CE_FIMEVERSION") != 0)
						support = "TALDERIX (toolsupport@talderix.com)";
				}

				// Display messages
				if(TCL)
				{
					// With TCL set, an "XX" prefix marks an XML interpreter error and is stripped;
					// other script errors name tclFile in the message.
					if (errorData.StartsWith("XX"))
						ed = new ErrorDisplay("An error has occurred in the XML interpreter.\n\nDetails of this error are shown below.\n\nPlease pass this information to "
							+ support + " - or to your test script development engineers as appropriate.", errorData.Substring(2), vInfo);
					else
						ed = new ErrorDisplay("An error has occurred in a Tcl script.\n\nDetails of this error are shown below.\n\nPlease pass this information to "
							+ support + " - or to your test script development engineers as appropriate.\n" + tclFile, errorData, vInfo);
				}
				else
				{
					ed = new ErrorDisplay("An error has occurred in this application.\n\nDetails of this error are shown below.\n\nPlease arrange for this information to be e-mailed to "
						+ support + ".", errorData, vInfo);
				}
			}
			ed.ShowDialog();
		}
	}
}
