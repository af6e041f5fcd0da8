using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// The main window's users and usage-log entries: log on and off, user control, grade
	/// permissions, export of the enrolled users, the usage log (view, export) and the daily reports.
	/// </summary>
	public partial class FormMain
	{
		/// <summary>
		/// At start, once eventLog exists: the daily reports, then a user logs on. False when nobody
		/// did.
		/// </summary>
		public bool LogOnAtStart()
		{
			userlogin = new UserLogin();
			WriteDailyReports();
			return userlogin.StartUp();
		}

		/// <summary>
		/// Reports (GENERAL/ReportType) of every past day whose usage log is still kept, into
		/// GENERAL/ReportFolder when one is set.
		/// </summary>
		public void WriteDailyReports()
		{
			string folder = mGenSetAccess.GetConfigString("GENERAL", "ReportFolder", "");
			if (folder.Length == 0)
				return;
			Directory.CreateDirectory(folder);
			CEventLog.OutputDailyReports(DateTime.Today.AddDays(-mGenSetAccess.GetConfigInt("GENERAL", "UsagePurge", 30)), folder);
		}

		public void menuLogOn_Click(object sender, EventArgs e)
		{
			userlogin.LogOff(UserLogin.LogOffReason.LO_MENU);
			userlogin.ShowLogOn();
		}

		public void menuLogOff_Click(object sender, EventArgs e)
		{
			userlogin.LogOff(UserLogin.LogOffReason.LO_MENU);
		}

		/// <summary>
		/// For the GENERAL/LogOffEnabled timer and for closing the program.
		/// </summary>
		public void TimedLogOff(bool shutDown)
		{
			userlogin.LogOff(shutDown ? UserLogin.LogOffReason.LO_SHUTDOWN : UserLogin.LogOffReason.LO_TIMED);
		}

		private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (userlogin != null)
				TimedLogOff(true);
		}

		public void menuUserControl_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_USERS_USER_CONTROL))
				new FormUserControl(userlogin).ShowDialog();
		}

		public void menuPermissions_Click(object sender, EventArgs e)
		{
			if (!Refused(Permissions.Perms.ALLOW_PERMISSIONS))
				new FormPermissions(userlogin).ShowDialog();
		}

		public void menuExportUsers_Click(object sender, EventArgs e)
		{
			SaveFileDialog sd = new SaveFileDialog();
			sd.Filter = "CSV files (*.csv)|*.csv";
			if (!Refused(Permissions.Perms.ALLOW_EXPORT_ENROLLED_USERS) && sd.ShowDialog() == DialogResult.OK)
				userlogin.ExportUsers(sd.FileName);
		}

		public void menuUsageLog_Click(object sender, EventArgs e)
		{
			string logFile = Refused(Permissions.Perms.ALLOW_USAGE_LOGS) ? null : CEventLog.SelectLogFile(m_sLogPath);
			if (logFile == null)
				return;
			Form view = new Form();
			view.Text = lang.GetMessage(280);
			view.SetBounds(0, 0, 600, 500);
			TextBox text = new TextBox();
			text.Multiline = text.ReadOnly = true;
			text.ScrollBars = ScrollBars.Both;
			text.Dock = DockStyle.Fill;
			text.Text = eventLog.WriteTextLog(CEventLog.DateFromFilePath(logFile), mGenSetAccess).Replace("\n", "\r\n").Replace("\r\r", "\r");
			view.Controls.Add(text);
			view.ShowDialog();
		}

		public void menuExportUsageLog_Click(object sender, EventArgs e)
		{
			string logFile = Refused(Permissions.Perms.ALLOW_EXPORT_USAGE_LOGS) ? null : CEventLog.SelectLogFile(m_sLogPath);
			SaveFileDialog sd = new SaveFileDialog();
			sd.Filter = "HTML files (*.htm)|*.htm|CSV files (*.csv)|*.csv";
			if (logFile == null || sd.ShowDialog() != DialogResult.OK)
				return;
			if (sd.FilterIndex == 2)
				CEventLog.WriteTestReportCsv(logFile, sd.FileName);
			else
				CEventLog.WriteTestReport(logFile, sd.FileName, false);
		}

		// The grade's permission, asked of UserLogin, and the user told when it is refused; until a
		// user store is joined (userlogin null) the entries stay open.
		bool Refused(Permissions.Perms perm)
		{
			if (userlogin == null || userlogin.Allowed(perm))
				return false;
			MessageBox.Show("Not allowed for " + mGenSetAccess.GetUserGradeName(userlogin.GetCurrentUserLevel()), productName,
				MessageBoxButtons.OK, MessageBoxIcon.Stop);
			return true;
		}
	}
}
