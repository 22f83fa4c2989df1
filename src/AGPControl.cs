/*
 * Holds one control entry read from an XML node. Load copies the node's attributes into the public
 * fields and resolves project and database placeholders in the folder and file paths. It then
 * builds the session list from the node's "session" children. Callers edit that list by session
 * value through AddSession, ChangeSession and DeleteSession, which match case-sensitively and act
 * on the first match. SessionExist and the 1-based SessionItem read the list, and
 * CtrlHasHeaderFooter scans it for header or footer includes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

namespace EW
{
	/// <summary>
	/// AGPControl
	/// </summary>
	public class AGPControl
	{
		#region "Props"

		public string CtrlID = string.Empty;
		public string CtrlType = string.Empty;
		public string CtrlOFile = string.Empty;
		public string CtrlOFileCompat = string.Empty;
		public string CtrlOExt = string.Empty;
		public string CtrlOFolder = string.Empty;
		public string CtrlOFolderID = string.Empty;
		public string CtrlIFiles = string.Empty;
		public string CtrlIFolder = string.Empty;
		public string CtrlCond = string.Empty;
		public string CtrlTagExt = string.Empty;
		public string CtrlParm = string.Empty;
		/// <summary>
		/// Load replaces this default, so a missing space attribute, or any value other than
		/// "true", leaves it false.
		/// </summary>
		public bool CtrlSpace = true;
		/// <summary>
		/// Load sets neither this nor CtrlSkipHeaderFooter, so both keep their defaults unless a
		/// caller assigns them.
		/// </summary>
		public bool CtrlGen = false;
		public string CtrlExt = string.Empty;
		public string CtrlAction = string.Empty;
		public bool CtrlOverwrite = true;
		public string CtrlRemark = string.Empty;
		public bool CtrlSkipHeaderFooter = false;
		internal List<AGPSession> SessionList = new List<AGPSession>();

		#endregion "Props"

		#region "Query"

		public bool CtrlHasHeaderFooter
		{
			get
			{
				foreach (AGPSession s in SessionList)
				{
					// The comparison ignores case, so a session of type "Include" with value
					// "RptHeader" also counts.
					if (s.SessType.ToLowerInvariant() == "include"
						&& (s.SessValue.ToLowerInvariant() == "header"
							|| s.SessValue.ToLowerInvariant() == "footer"
							|| s.SessValue.ToLowerInvariant() == "rptheader"
							|| s.SessValue.ToLowerInvariant() == "rptfooter"))
					{
						return true;
					}
				}
				return false;
			}
		}

		#endregion "Query"

		// LOAD
		internal void Load(XmlNode node)
		{
			CtrlID = common.GetNodeAtt(node, "id");
			CtrlType = common.GetNodeAtt(node, "type");
			CtrlIFiles = common.GetNodeAtt(node, "ifiles");
			// ProperFolder runs before the placeholder pass below, so "/in/sub" first becomes
			// "in\sub\".
			CtrlIFolder = ProperFolder(common.GetNodeAtt(node, "ifolder"));
			CtrlOFile = common.GetNodeAtt(node, "ofile");
			CtrlOFileCompat = common.GetNodeAtt(node, "ofilecompat");
			CtrlOExt = common.GetNodeAtt(node, "oext");
			CtrlOFolder = common.GetNodeAtt(node, "ofolder");
			CtrlOFolderID = common.GetNodeAtt(node, "ofolderid");
			CtrlCond = common.GetNodeAtt(node, "cond");
			CtrlTagExt = common.GetNodeAtt(node, "tagext");
			CtrlParm = common.GetNodeAtt(node, "parm");
			string temp = common.GetNodeAtt(node, "space");
			CtrlSpace = (temp.ToLowerInvariant() == "true");
			CtrlExt = common.GetNodeAtt(node, "extension");
			CtrlAction = common.GetNodeAtt(node, "action");
			temp = common.GetNodeAtt(node, "overwrite");
			// Unlike space, only an explicit "false" turns this off, so a missing attribute means
			// overwrite.
			CtrlOverwrite = (temp.ToLowerInvariant() != "false");
			CtrlRemark = common.GetNodeAtt(node, "remark");
			// Controls of type setting keep their raw paths. For every other type, placeholders
			// are substituted and all leading slashes or backslashes are then stripped, so the
			// paths stay relative even when a substituted value starts with a separator.
			if (CtrlType.ToLowerInvariant() != "setting")
			{
				CtrlIFolder = RemoveLeadingSeparator(ParseValue(CtrlIFolder));
				CtrlOFolder = RemoveLeadingSeparator(ParseValue(CtrlOFolder));
				CtrlOFile = RemoveLeadingSeparator(ParseValue(CtrlOFile));
			}
			// Sessions are appended to whatever SessionList already holds.
			LoadSessions(node);
		}

		internal void LoadSessions(XmlNode node)
		{
			XmlNodeList nl = node.SelectNodes("session");
			foreach (XmlNode childNode in nl)
			{
				AGPSession session = new AGPSession();
				session.Load(childNode);
				SessionList.Add(session);
			}
		}

		// Sessions ------------------------------------------
		internal int SessionCount
		{
			get { return SessionList.Count; }
		}

		/// <summary>
		/// Inserts before the first session whose value equals loc, or just after it when loctype
		/// is exactly "after", and appends when nothing matches. For example, with values A,B,C,
		/// loc B and "after" give index 2, so the new session lands between B and C. Always returns
		/// true.
		/// </summary>
		internal bool AddSession(AGPSession session, string loc, string loctype)
		{
			int i = SessionCount;
			for (int j = 0; j < SessionCount; j++)
			{
				if (SessionList[j].SessValue == loc)
				{
					i = j;
					if (loctype == "after")
						i = i + 1;
					break;
				}
			}
			SessionList.Insert(i, session);
			return true;
		}

		/// <summary>
		/// Change the contant of the first item for matching Session Value
		/// </summary>
		internal bool ChangeSession(string sValue, AGPSession session)
		{
			for (int i = 0; i < SessionCount; i++)
			{
				AGPSession s = SessionList[i];
				if (s.SessValue == sValue)
				{
					// The input file and condition are replaced only when the new value is
					// non-empty, while the extension and action below are always copied, even when
					// empty.
					if (!string.IsNullOrEmpty(session.SessIFile))
						s.SessIFile = session.SessIFile;
					if (!string.IsNullOrEmpty(session.SessCond))
						s.SessCond = session.SessCond;
					s.SessExt = session.SessExt;
					s.SessAction = session.SessAction;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Search for Session by SessValue, delete the first match
		/// </summary>
		internal bool DeleteSession(string sValue)
		{
			int i = -1;
			for (int j = 0; j < SessionCount; j++)
			{
				if (SessionList[j].SessValue == sValue)
				{
					i = j;
					break;
				}
			}
			if (i >= 0)
			{
				SessionList.RemoveAt(i);
				return true;
			}
			else
			{
				return false;
			}
		}

		internal bool SessionExist(string sValue)
		{
			return SessionList.Find(s => s.SessValue == sValue) != null;
		}

		internal AGPSession SessionItem(int Index)
		{
			// Index is 1-based, so 0 or any value past the count yields null.
			if (Index >= 1 && Index <= SessionCount)
				return SessionList.ElementAt(Index - 1);
			else
				return null;
		}

		// HELPER METHODS
		private string ProperFolder(string f)
		{
			// Null becomes empty and empty stays empty; neither gets a trailing backslash.
			if (string.IsNullOrEmpty(f))
			{
				return f == null ? string.Empty : f;
			}
			// Only one leading backslash is dropped here; RemoveLeadingSeparator later strips any
			// that remain.
			string fs = f.Replace("/", "\\");
			if (fs.StartsWith("\\"))
				fs = fs.Substring(1);
			if (!fs.EndsWith("\\"))
				fs += "\\";
			return fs;
		}

		private string RemoveLeadingSeparator(string v)
		{
			if (string.IsNullOrEmpty(v))
				return v;
			string s = v;
			// Strips every leading slash or backslash, so "\/a\b" becomes "a\b" and a value made
			// only of separators becomes empty.
			while (s.Length > 0 && (s.Substring(0, 1) == "/" || s.Substring(0, 1) == "\\"))
				s = s.Substring(1);
			return s;
		}

		/// <summary>
		/// In PHPReport env control folder paths may contain placeholder
		/// eg:{PROJ.ProjVar}{DB.DBVar}
		/// </summary>
		private string ParseValue(string v)
		{
			// Placeholders match case-sensitively and take their values from the current AGPVars
			// project and its database.
			string s = v;
			s = Regex.Replace(s, @"{PROJ\.ProjVar}", AGPVars.PROJ.ProjVar);
			s = Regex.Replace(s, @"{DB\.DBVar}", AGPVars.PROJ.DB.DBVar);
			return s;
		}
	}
}
