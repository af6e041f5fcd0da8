using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
	/// <summary>
	/// The operators. The users file (genset PATHS/UserFile, default users.xml beside the program)
	/// holds each user as &lt;user name grade password changed lastlogon .../&gt; and each grade's
	/// permission string as &lt;permissions grade="n"&gt;. Grades 1 to 8 are users' grades (8, the
	/// System Manager, is not edited in FormPermissions); grade 11 is the mask of what may be
	/// granted. A grade with no string has every permission. With no user enrolled, the first log
	/// on enrols a System Manager. The PASSWORDS rules are read once, at construction.
	/// </summary>
	public class UserLogin
	{
		public enum LogOnResult { LR_OK, LR_UNKNOWN, LR_WRONG_PASSWORD, LR_SUSPENDED, LR_CHANGE_PASSWORD }
		public enum LogOffReason { LO_MENU, LO_TIMED, LO_SHUTDOWN }

		public const int SYSTEM_MANAGER = 8;
		const int MASK_GRADE = 11;

		// FormMain.UserPermissions, in its order, names these rights of Permissions.Perms.
		static readonly Permissions.Perms[] userPerms = {
			Permissions.Perms.ALLOW_BATCH_NEW_BATCH, Permissions.Perms.ALLOW_BATCH_LOAD_BATCH, Permissions.Perms.ALLOW_DELETE_BATCH,
			Permissions.Perms.ALLOW_CARD_RECALL, Permissions.Perms.ALLOW_CARD_DELETE_DATA, Permissions.Perms.ALLOW_CARD_ARRANGE_UPLOADS,
			Permissions.Perms.ALLOW_PROFILE_MANAGEMENT_DELETE_PROFILE, Permissions.Perms.ALLOW_VIEW_ENGINEERING_LOG };

		XmlDocument users = new XmlDocument();
		string usersPath;
		XmlElement current;
		bool cardLogOn;
		int rules, minLen, minVar, maxDays, retries, dormant;
		string forbidden, regexp;

		public UserLogin()
		{
			CGeneralSettingsAccess gs = FormMain.mGenSetAccess;
			// Rules bits: 1 upper case, 2 lower case, 4 alpha, 8 numeric, 16 special, 32 reject weak,
			// 64 force change on first log on, 128 at least three of upper, lower, numeric, special.
			rules = gs.GetConfigInt("PASSWORDS", "Rules", 0);
			minLen = gs.GetConfigInt("PASSWORDS", "MinLen", 4);
			minVar = gs.GetConfigInt("PASSWORDS", "MinVar", 0);
			maxDays = gs.GetConfigInt("PASSWORDS", "MaxDays", 0);
			retries = gs.GetConfigInt("PASSWORDS", "Retries", 3);
			dormant = gs.GetConfigInt("PASSWORDS", "Dormant", 0);
			forbidden = gs.GetConfigString("PASSWORDS", "Forbidden", "");
			regexp = gs.GetConfigString("PASSWORDS", "Regexp", "");

			usersPath = gs.GetConfigString("PATHS", "UserFile", "users.xml");
			if (!Path.IsPathRooted(usersPath))
				usersPath = FormMain.m_sAppPath + "\\" + usersPath;
			if (File.Exists(usersPath))
				users.Load(usersPath);
			else
				users.LoadXml("<Users/>");
		}

		public string GetCurrentUser()
		{
			return current == null ? "" : current.GetAttribute("name");
		}

		public int GetCurrentUserLevel()
		{
			return current == null ? 0 : GradeOf(current);
		}

		public string GetPermission(int grade)
		{
			XmlNode n = users.DocumentElement.SelectSingleNode("permissions[@grade='" + grade + "']");
			return n == null ? new string('1', (int)Permissions.Perms.MAX_PERMISSIONS) : n.InnerText;
		}

		public void SetPermision(int grade, string permissions)
		{
			XmlElement n = (XmlElement)users.DocumentElement.SelectSingleNode("permissions[@grade='" + grade + "']");
			if (n == null)
			{
				n = users.CreateElement("permissions");
				n.SetAttribute("grade", grade.ToString());
				users.DocumentElement.AppendChild(n);
			}
			n.InnerText = permissions;
			Save();
		}

		public bool Allowed(FormMain.UserPermissions perm)
		{
			return Allowed(userPerms[(int)perm]);
		}

		/// <summary>
		/// The current user's grade grants it and the grade 11 mask lets it be granted.
		/// </summary>
		public bool Allowed(Permissions.Perms perm)
		{
			string granted = GetPermission(GetCurrentUserLevel()), mask = GetPermission(MASK_GRADE);
			int i = (int)perm;
			return current != null && i < granted.Length && granted[i] == '1' && i < mask.Length && mask[i] == '1';
		}

		public bool NoUsers()
		{
			return users.DocumentElement.SelectSingleNode("user") == null;
		}

		/// <summary>
		/// Checks the suspension and the password. Each wrong password counts; at Retries of them
		/// the user is suspended for PASSWORDS/Suspend minutes. A right password that is due for
		/// change (reset, or older than MaxDays) gives LR_CHANGE_PASSWORD and logs nobody on.
		/// </summary>
		public LogOnResult LogOn(string name, string password)
		{
			XmlElement u = Find(name);
			LogOnResult result = LogOnResult.LR_OK;
			if (u == null)
				result = LogOnResult.LR_UNKNOWN;
			else if (Barred(u))
				result = LogOnResult.LR_SUSPENDED;
			else if (u.GetAttribute("password") != Hash(u, password))
			{
				result = LogOnResult.LR_WRONG_PASSWORD;
				int fails;
				int.TryParse(u.GetAttribute("fails"), out fails);
				if (++fails >= retries)
				{
					FormMain.mGenSetAccess.SuspendUser(u.GetAttribute("name"));
					fails = 0;
				}
				u.SetAttribute("fails", fails.ToString());
				Save();
			}
			else if (u.GetAttribute("changed") == "0" || (maxDays > 0 && DateTime.Now - When(u, "changed") > TimeSpan.FromDays(maxDays)))
				return LogOnResult.LR_CHANGE_PASSWORD;

			if (result == LogOnResult.LR_OK)
				SetCurrent(u, false);
			else
				FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_login_fail, name);
			return result;
		}

		public bool LogOnWindowsUser()
		{
			return LogOnAs(Find(Environment.UserName), Environment.UserName, false);
		}

		/// <summary>
		/// The card in the current reader logs on the user it was enrolled for (CE_CARD_LOGIN).
		/// </summary>
		public bool LogOnCard()
		{
			string card = ReadCard();
			if (card == null)
				return false;
			return LogOnAs((XmlElement)users.DocumentElement.SelectSingleNode("user[@card='" + card + "']"), "card " + card, true);
		}

		/// <summary>
		/// A timed log off or a shutdown with a log-on card still in the reader shows the "Remove
		/// Card" warning for CARDLOGIN/TimeWait or CloseWait seconds; a card left in is then
		/// invalidated if TimedKill or ClosedKill says so.
		/// </summary>
		public void LogOff(LogOffReason reason)
		{
			if (current == null)
				return;
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_logoff, GetCurrentUser());
			if (cardLogOn && reason != LogOffReason.LO_MENU)
			{
				bool timed = reason == LogOffReason.LO_TIMED;
				Form warning = new Form();
				warning.Text = "Remove Card";
				warning.Controls.Add(new Label());
				warning.Controls[0].Text = "Please remove the log-on card";
				warning.Controls[0].Dock = DockStyle.Fill;
				warning.Show();
				DateTime end = DateTime.Now.AddSeconds(FormMain.mGenSetAccess.GetConfigInt("CARDLOGIN", timed ? "TimeWait" : "CloseWait", 30));
				while (CardPresent() && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(200);
				}
				warning.Close();
				if (CardPresent() && FormMain.mGenSetAccess.GetConfigInt("CARDLOGIN", timed ? "TimedKill" : "ClosedKill", 1) != 0)
				{
					current.RemoveAttribute("card");
					Save();
				}
			}
			current = null;
		}

		public static bool CardLogin()
		{
			return Permissions.Authorised("CE_CARD_LOGIN") != 0 && FormMain.currentReader != null;
		}

		/// <summary>
		/// At start: dormant users go, then a card already in the reader (CARDLOGIN/Immediate) or
		/// the Windows user (GENERAL/WinUser 2) logs on, else the log-on dialog asks.
		/// </summary>
		public bool StartUp()
		{
			XmlNodeList list = users.DocumentElement.SelectNodes("user");
			for (int i = list.Count - 1; i >= 0 && dormant > 0; i--)
			{
				XmlElement u = (XmlElement)list[i];
				if (GradeOf(u) < SYSTEM_MANAGER && DateTime.Now - When(u, "lastlogon") > TimeSpan.FromDays(dormant))
					Delete(u.GetAttribute("name"));
			}
			if (CardLogin() && FormMain.mGenSetAccess.GetConfigInt("CARDLOGIN", "Immediate", 1) != 0 && LogOnCard())
				return true;
			if (FormMain.mGenSetAccess.GetConfigInt("GENERAL", "WinUser", 0) == 2 && LogOnWindowsUser())
				return true;
			return ShowLogOn();
		}

		/// <summary>
		/// The log-on dialog, repeated until someone logs on (true) or it is cancelled (false).
		/// </summary>
		public bool ShowLogOn()
		{
			bool first = NoUsers();
			while (true)
			{
				FormLogOn dlg = new FormLogOn(first ? "Enrol the first user, " + FormMain.mGenSetAccess.GetUserGradeName(SYSTEM_MANAGER) : "Log On",
					"", first, !first && FormMain.mGenSetAccess.GetConfigInt("GENERAL", "WinUser", 0) == 1, !first && CardLogin());
				if (dlg.ShowDialog() != DialogResult.OK)
					return false;

				string reason = null;
				if (dlg.windowsUser)
					reason = LogOnWindowsUser() ? null : "The Windows user " + Environment.UserName + " may not log on";
				else if (dlg.cardLogOn)
					reason = LogOnCard() ? null : "This card may not log on";
				else if (first)
				{
					reason = dlg.Password != dlg.Confirm ? "The passwords differ" : Enrol(dlg.UserName, SYSTEM_MANAGER, dlg.Password);
					if (reason == null)
						LogOn(dlg.UserName, dlg.Password);
				}
				else
				{
					switch (LogOn(dlg.UserName, dlg.Password))
					{
						case LogOnResult.LR_SUSPENDED:
							reason = "This user is suspended";
							break;
						case LogOnResult.LR_UNKNOWN:
						case LogOnResult.LR_WRONG_PASSWORD:
							reason = "Unknown user name or wrong password";
							break;
						case LogOnResult.LR_CHANGE_PASSWORD:
							reason = NewPassword(dlg.UserName) ? null : "The password was not changed";
							break;
					}
				}
				if (reason == null)
					return true;
				MessageBox.Show(reason, "Log On", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		bool NewPassword(string name)
		{
			while (true)
			{
				FormLogOn dlg = new FormLogOn("Change Password", Find(name).GetAttribute("name"), true, false, false);
				if (dlg.ShowDialog() != DialogResult.OK)
					return false;
				string reason = dlg.Password != dlg.Confirm ? "The passwords differ" : SetPassword(Find(name), dlg.Password, false);
				if (reason == null)
				{
					Save();
					return LogOn(name, dlg.Password) == LogOnResult.LR_OK;
				}
				MessageBox.Show(reason, "Change Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Null when the password keeps the PASSWORDS rules, else why not.
		/// </summary>
		public string CheckPassword(string name, string password)
		{
			int upper = 0, lower = 0, alpha = 0, digit = 0, special = 0;
			bool run = true, same = true;
			for (int i = 0; i < password.Length; i++)
			{
				char c = password[i];
				upper |= char.IsUpper(c) ? 1 : 0;
				lower |= char.IsLower(c) ? 1 : 0;
				alpha |= char.IsLetter(c) ? 1 : 0;
				digit |= char.IsDigit(c) ? 1 : 0;
				special |= char.IsLetterOrDigit(c) ? 0 : 1;
				run &= i == 0 || c == password[i - 1] + 1;
				same &= c == password[0];
			}

			if (password.Length < minLen)
				return "The password needs at least " + minLen + " characters";
			if (((rules & 1) != 0 && upper == 0) || ((rules & 2) != 0 && lower == 0) || ((rules & 4) != 0 && alpha == 0)
				|| ((rules & 8) != 0 && digit == 0) || ((rules & 16) != 0 && special == 0))
				return "The password lacks a required kind of character";
			if ((rules & 128) != 0 && upper + lower + digit + special < 3)
				return "The password needs three of: upper case, lower case, numeric, special characters";
			if ((rules & 32) != 0 && (run || same || (name.Length > 0 && password.ToLower().Contains(name.ToLower()))))
				return "The password is too weak";
			if (forbidden.Length > 0 && File.Exists(forbidden))
			{
				foreach (string word in File.ReadAllLines(forbidden))
				{
					if (word.Trim().Length > 0 && password.ToLower().Contains(word.Trim().ToLower()))
						return "The password contains a forbidden word";
				}
			}
			if (regexp.Length > 0 && Regex.IsMatch(password, regexp))
				return "The password is of a rejected form";
			return null;
		}

		/// <summary>
		/// Null when enrolled, else why not. Enrolled by another user, the password must be changed
		/// at the first log on if the rules force it.
		/// </summary>
		public string Enrol(string name, int grade, string password)
		{
			name = name.Trim();
			if (name.Length == 0 || Find(name) != null)
				return "The name is empty or already enrolled";
			XmlElement u = users.CreateElement("user");
			u.SetAttribute("name", name);
			u.SetAttribute("grade", grade.ToString());
			u.SetAttribute("lastlogon", DateTime.Now.Ticks.ToString());
			string reason = SetPassword(u, password, current != null && (rules & 64) != 0);
			if (reason != null)
				return reason;
			users.DocumentElement.AppendChild(u);
			Save();
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_new_user, name);
			return null;
		}

		public void Delete(string name)
		{
			users.DocumentElement.RemoveChild(Find(name));
			Save();
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_delete_user, name);
		}

		public void Suspend(string name, bool suspend)
		{
			if (suspend)
				Find(name).SetAttribute("suspended", "1");
			else
				Find(name).RemoveAttribute("suspended");
			Save();
		}

		public bool IsSuspended(string name)
		{
			return Barred(Find(name));
		}

		public string ResetPassword(string name, string password)
		{
			string reason = SetPassword(Find(name), password, (rules & 64) != 0);
			if (reason == null)
				Save();
			return reason;
		}

		/// <summary>
		/// The current card in the reader becomes the user's log-on card (one card per user).
		/// </summary>
		public bool EnrolCard(string name)
		{
			string card = ReadCard();
			if (card == null)
				return false;
			foreach (XmlElement u in users.DocumentElement.SelectNodes("user[@card='" + card + "']"))
				u.RemoveAttribute("card");
			Find(name).SetAttribute("card", card);
			Save();
			return true;
		}

		/// <summary>
		/// Name, grade name, last log on and state of each user up to the given grade.
		/// </summary>
		public List<string[]> ListUsers(int maxGrade)
		{
			List<string[]> rows = new List<string[]>();
			foreach (XmlElement u in users.DocumentElement.SelectNodes("user"))
			{
				if (GradeOf(u) <= maxGrade)
					rows.Add(new string[] { u.GetAttribute("name"), FormMain.mGenSetAccess.GetUserGradeName(GradeOf(u)),
						When(u, "lastlogon").ToString(), Barred(u) ? "Suspended" : "" });
			}
			return rows;
		}

		public void ExportUsers(string path)
		{
			StreamWriter sw = File.CreateText(path);
			sw.WriteLine("Name,Grade,Last Log On,State");
			foreach (string[] row in ListUsers(int.MaxValue))
				sw.WriteLine(string.Join(",", row));
			sw.Close();
		}

		string SetPassword(XmlElement u, string password, bool mustChange)
		{
			string reason = CheckPassword(u.GetAttribute("name"), password);
			if (reason != null)
				return reason;
			// the last MinVar passwords, the present one first, may not come back
			string hash = Hash(u, password);
			List<string> used = new List<string>(u.GetAttribute("history").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			used.Insert(0, u.GetAttribute("password"));
			int last = used.IndexOf(hash);
			if (last >= 0 && last < minVar)
				return "The password was used too recently";
			u.SetAttribute("history", string.Join(" ", used.GetRange(0, Math.Min(minVar, used.Count)).ToArray()));
			u.SetAttribute("password", hash);
			u.SetAttribute("changed", mustChange ? "0" : DateTime.Now.Ticks.ToString());
			return null;
		}

		bool LogOnAs(XmlElement u, string who, bool byCard)
		{
			if (u == null || Barred(u))
			{
				FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_login_fail, who);
				return false;
			}
			SetCurrent(u, byCard);
			return true;
		}

		void SetCurrent(XmlElement u, bool byCard)
		{
			current = u;
			cardLogOn = byCard;
			u.SetAttribute("lastlogon", DateTime.Now.Ticks.ToString());
			u.SetAttribute("fails", "0");
			Save();
			FormMain.eventLog.LogEvent(CEventLog.EventCode.ev_logon, u.GetAttribute("name"));
		}

		static bool Barred(XmlElement u)
		{
			return u.GetAttribute("suspended") == "1" || FormMain.mGenSetAccess.UserSuspended(u.GetAttribute("name"));
		}

		static bool CardPresent()
		{
			return (FormMain.currentReader.PollForCard() & CCardReader.ReaderStatus.RS_CardPresent) != 0;
		}

		// the answer to reset of the card in the current reader, in hex
		static string ReadCard()
		{
			if (!CardPresent())
				return null;
			byte[] atr = FormMain.currentReader.ActivateCard();
			return atr == null ? null : BitConverter.ToString(atr).Replace("-", "");
		}

		XmlElement Find(string name)
		{
			foreach (XmlElement u in users.DocumentElement.SelectNodes("user"))
			{
				if (string.Compare(u.GetAttribute("name"), name.Trim(), true) == 0)
					return u;
			}
			return null;
		}

		static int GradeOf(XmlElement u)
		{
			return int.Parse(u.GetAttribute("grade"));
		}

		static DateTime When(XmlElement u, string attribute)
		{
			long ticks;
			long.TryParse(u.GetAttribute(attribute), out ticks);
			return new DateTime(ticks);
		}

		static string Hash(XmlElement u, string password)
		{
			byte[] h = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(u.GetAttribute("name").ToLower() + "|" + password));
			return BitConverter.ToString(h).Replace("-", "");
		}

		void Save()
		{
			users.Save(usersPath);
		}
	}
}
