using System;
using System.IO;

using System.Xml;

using System.Collections.Generic;

using System.Linq;

using System.Reflection;

using System.Text;

using Newtonsoft.Json;

namespace EW
{
	public partial class AGP
	{
		#region "State"

		/// <summary>
		/// The project being generated: the one AGPVars.PROJ that every other class reads
		/// </summary>
		public AGPProject Project { get { return AGPVars.PROJ; } }

		/// <summary>
		/// Trendlines of the current chart of the current table
		/// </summary>
		public AGPTrendlines Trendlines { get { return this.m_Trendlines; } }
		private AGPTrendlines m_Trendlines = new AGPTrendlines();

		// Window handle the status window is opened for
		internal int lhWnd = 0;

		// Lines of the Node.js driver script
		internal List<string> objNodeJsScript = new List<string>();

		// Files in the cache folder that a cache cleanup leaves in place
		internal List<string> ExceptionFileList = new List<string>();

		// Files of the template cache
		internal List<string> FileCacheList = new List<string>();

		// Sessions merged into modules so far, and sessions of all the controls with a script
		internal int script_cnt = 0;
		internal int script_cnt_all = 0;

		// Number of generateFile calls in the driver script
		internal int gen_file_count = 0;

		// Database synchronization log
		internal List<AGSyncItem> SyncList = new List<AGSyncItem>();

		// Unzip component
		private cUnzip m_cUnzip = new cUnzip();

		/// <summary>
		/// Sets the product names and versions from the assembly's attributes, the personal and
		/// root folders, and a new project
		/// </summary>
		public AGP()
		{
			Assembly asm = typeof(AGP).Assembly;
			foreach (AssemblyProductAttribute attr in asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false))
				AGPVars.ProductName = attr.Product;
			foreach (AssemblyTitleAttribute attr in asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false))
				AGPVars.ProductDispName = attr.Title;
			foreach (AssemblyInformationalVersionAttribute attr in asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false))
			{
				// "major.minor.revision", less any "+build" or "-prerelease" suffix
				string version = attr.InformationalVersion.Split('+', '-')[0];
				string[] parts = version.Split('.');
				AGPVars.ProductMajorVersion = (parts.Length > 0) ? parts[0] : "0";
				AGPVars.ProductMinorVersion = (parts.Length > 1) ? parts[1] : "0";
				AGPVars.ProductRevisionVersion = (parts.Length > 2) ? parts[2] : "0";
			}
			foreach (AssemblyMetadataAttribute attr in asm.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
			{
				if (attr.Key == "MetaVersion")
					AGPVars.ProductMetaVersion = attr.Value;
				else if (attr.Key == "TemplateVersion")
					AGPVars.TemplateVersion = attr.Value;
			}
			AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			AGPVars.RootFolder = common.ProperFolderName(AGPVars.PersonalFolder) + common.ProperPathName(AGPVars.ProductName);
			AGPVars.PROJ = new AGPProject();
		}

		#endregion

		#region "Cache"

		// Time and size of a file, or of a folder (size 0); false when neither exists
		private bool GetCacheStamp(string file, out DateTime dt, out long size)
		{
			string path = common.NativePath(file);
			dt = DateTime.MinValue;
			size = 0;
			if (string.IsNullOrEmpty(path))
				return false;
			if (File.Exists(path))
			{
				var fi = new FileInfo(path);
				dt = fi.LastWriteTime;
				size = fi.Length;
				return true;
			}
			if (Directory.Exists(path))
			{
				dt = Directory.GetLastWriteTime(path);
				return true;
			}
			return false;
		}

		// Check a file against the cache: -1 missing, 0 unchanged, 1 changed, 2 not cached
		internal int CheckCache(string group, string key, string file)
		{
			DateTime dt;
			long size;
			if (!this.GetCacheStamp(file, out dt, out size))
				return -1;
			return this.Project.GenCache.CheckCache(group, key, dt, size);
		}

		// Record a file's time and size in the cache (a missing file records nothing)
		internal void WriteCache(string group, string key, string file)
		{
			DateTime dt;
			long size;
			if (this.GetCacheStamp(file, out dt, out size))
				this.Project.GenCache.AddCache(group, key, dt, size);
		}

		// Is the unpacked folder of the extension unchanged since it was cached?
		internal bool CheckExtensionCache(string name)
		{
			string folder = common.GetCurrentTemplateFolder(name);
			if (!Directory.Exists(common.NativePath(folder)))
				return false;
			return (this.CheckCache("extensionfolder", name, folder) == 0);
		}

		// Record the unpacked folder of the extension in the cache
		internal void WriteExtensionCache(string name)
		{
			this.WriteCache("extensionfolder", name, common.GetCurrentTemplateFolder(name));
		}

		// Is the syscode fragment unchanged since it was cached?
		internal bool CheckSyscodeFileCache(string file, string path)
		{
			return (this.CheckCache("syscode", file, common.ProperFolderName(path) + file) == 0);
		}

		// Record the syscode fragment in the cache
		internal void SaveSyscodeFileCache(string file, string path)
		{
			this.WriteCache("syscode", file, common.ProperFolderName(path) + file);
		}

		#endregion

		#region "Template and extensions"

		// Check a template version: -1 older than the minimum, 2 newer than the software, else 0
		internal int CheckVersion(string version, string minimum)
		{
			if (CompareVersion(version, minimum) < 0)
				return -1;
			if (CompareVersion(version, AGPVars.ProductFullVersion) > 0)
				return 2;
			return 0;
		}

		// Compare dotted versions part by part (a missing or non-numeric part counts as 0)
		private static int CompareVersion(string v1, string v2)
		{
			string[] p1 = (v1 ?? string.Empty).Split('.');
			string[] p2 = (v2 ?? string.Empty).Split('.');
			for (int i = 0; i < Math.Max(p1.Length, p2.Length); i++)
			{
				int n1 = 0;
				int n2 = 0;
				if (i < p1.Length)
					int.TryParse(p1[i].Trim(), out n1);
				if (i < p2.Length)
					int.TryParse(p2[i].Trim(), out n2);
				if (n1 != n2)
					return n1.CompareTo(n2);
			}
			return 0;
		}

		// Folder where the extensions' XML files and zips are installed: the "ExtensionFolder"
		// setting, else "extensions" in the install folder (in the root folder for the user's)
		internal string GetExtensionFolder(string product, string version, string xmlFile, bool bUserFolder)
		{
			if (bUserFolder)
				return AGPVars.RootFolder + "\\extensions";
			string folder = common.LoadRegDefault("ExtensionFolder");
			if (!string.IsNullOrEmpty(folder))
				return folder;
			return common.GetInstallPath() + "\\extensions";
		}

		// Folder where the view template extensions are installed
		internal string GetViewTemplateExtensionFolder(string product, string version, string xmlFile)
		{
			return this.GetExtensionFolder(product, version, xmlFile, false) + "\\views";
		}

		// Add an enabled view template extension
		internal void AddViewTemplateExtension(string name, string zip, string xml)
		{
			var ext = new AGPExtension();
			ext.Name = name;
			ext.Template = zip;
			ext.XmlFile = xml;
			ext.IsViewTemplate = true;
			ext.Enabled = true;
			ext.Folder = this.GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, xml);
			this.Project._Extensions.Add(ext);
		}

		/// <summary>
		/// Merges the extension's control.xml into the project's controls. A control not in the
		/// project (by id and tagext) is added; the sessions of one that is are added, changed or
		/// deleted by their "action". Files of the extension's controls and sessions come from the
		/// extension's folder. False when the control file can't be read.
		/// </summary>
		internal bool MergeExtension(string folder, string name)
		{
			var doc = new XmlDocument();
			try
			{
				doc.XmlResolver = null;
				doc.Load(common.NativePath(common.ProperFolderName(folder) + "control.xml"));
			}
			catch (Exception)
			{
				return false;
			}
			if (doc.DocumentElement == null)
				return false;
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("control"))
			{
				string id = common.GetNodeAtt(node, "id");
				string tagext = common.GetNodeAtt(node, "tagext");
				AGPControl ctrl = this.Project.Controls.Find(c => c.CtrlID == id && c.CtrlTagExt == tagext);
				if (ctrl == null)
				{
					// New control
					ctrl = new AGPControl();
					ctrl.Load(node);
					if (string.IsNullOrEmpty(ctrl.CtrlExt))
						ctrl.CtrlExt = name;
					this.Project.Controls.Add(ctrl);
				}
				else
				{
					// Sessions of an existing control
					foreach (XmlNode sessionNode in node.SelectNodes("session"))
					{
						var session = new AGPSession();
						session.Load(sessionNode);
						if (string.IsNullOrEmpty(session.SessExt))
							session.SessExt = name;
						switch (session.SessAction.ToLowerInvariant())
						{
							case "add":
								ctrl.AddSession(session, common.GetNodeAtt(sessionNode, "loc"), common.GetNodeAtt(sessionNode, "loctype"));
								break;
							case "change":
								ctrl.ChangeSession(session.SessValue, session);
								break;
							case "delete":
								ctrl.DeleteSession(session.SessValue);
								break;
						}
					}
				}
			}
			return true;
		}

		// Copy a folder with its subfolders
		internal void CopyAllFilesAndFolders(string sourceFolder, string destFolder, bool overwrite)
		{
			string src = common.NativePath(sourceFolder);
			string dest = common.NativePath(destFolder);
			if (!Directory.Exists(src))
				return;
			Directory.CreateDirectory(dest);
			foreach (string file in Directory.GetFiles(src))
			{
				string destFile = Path.Combine(dest, Path.GetFileName(file));
				if (overwrite || !File.Exists(destFile))
					File.Copy(file, destFile, true);
			}
			foreach (string folder in Directory.GetDirectories(src))
				this.CopyAllFilesAndFolders(folder, Path.Combine(dest, Path.GetFileName(folder)), overwrite);
		}

		#endregion

		#region "Phases"

		// Template file of a session: in the session's extension, else the control's, else the template
		private string SessionFileName(AGPControl ctrl, AGPSession session)
		{
			string ext = string.IsNullOrEmpty(session.SessExt) ? ctrl.CtrlExt : session.SessExt;
			return common.ProperFolderName(common.GetCurrentTemplateFolder(ext)) + session.SessIFile;
		}

		// Is the session a header or footer include?
		private bool IsHeaderFooterSession(AGPSession session)
		{
			string value = session.SessValue.ToLowerInvariant();
			return session.SessType.ToLowerInvariant() == "include" &&
				(value == "header" || value == "footer" || value == "rptheader" || value == "rptfooter");
		}

		// Check the control's template files: 0 none, 1 all found, 2 one missing (ProjErr set)
		internal int CtrlCreateScript(ref AGPControl ctrl)
		{
			bool bHasFile = false;
			foreach (AGPSession session in ctrl.SessionList)
			{
				if (string.IsNullOrEmpty(session.SessIFile))
					continue;
				bHasFile = true;
				if (!File.Exists(common.NativePath(this.SessionFileName(ctrl, session))))
				{
					this.Project.ProjErr = "Template file " + session.SessIFile + " for control " + ctrl.CtrlID + " not found. Generation aborted.";
					return 2;
				}
			}
			return bHasFile ? 1 : 0;
		}

		// Module of the control in the cache folder; its base name is the module's JS variable
		internal string GetTmpFileName(AGPControl ctrl)
		{
			return common.ProperFolderName(this.Project.GenCache.CacheFolder) + "ctrl_" + AGPVars.strfieldName(this.CtrlItemId(ctrl), "") + "." + this.Project.GenCacheExt;
		}

		// Set CtrlGen when the control's module is missing, not as cached, or older than a template file
		internal void CtrlCreateCache(AGPControl ctrl)
		{
			string file = common.NativePath(this.GetTmpFileName(ctrl));
			if (!File.Exists(file))
			{
				ctrl.CtrlGen = true;
				return;
			}
			var fi = new FileInfo(file);
			bool bGen = (this.Project.GenCache.CheckCache(this.Project.GenCacheExt, fi.Name, fi.LastWriteTime, fi.Length) != 0);
			foreach (AGPSession session in ctrl.SessionList)
			{
				if (bGen)
					break;
				if (string.IsNullOrEmpty(session.SessIFile))
					continue;
				string sessionFile = common.NativePath(this.SessionFileName(ctrl, session));
				if (File.Exists(sessionFile) && File.GetLastWriteTime(sessionFile) > fi.LastWriteTime)
					bGen = true;
			}
			ctrl.CtrlGen = bGen;
		}

		/// <summary>
		/// Writes the control's module: a function returning the text its sessions' template files
		/// build. A session with a condition is guarded by it, and a header or footer include is
		/// skipped when CTRL.CtrlSkipHeaderFooter. An error goes to ProjErr and writes nothing.
		/// </summary>
		internal void MergePhase(AGPControl ctrl, string file)
		{
			var sb = new StringBuilder();
			sb.Append("module.exports = function() {\r\n");
			sb.Append("var ewOut = \"\";\r\n");
			foreach (AGPSession session in ctrl.SessionList)
			{
				if (string.IsNullOrEmpty(session.SessIFile))
					continue;
				string script = string.Empty;
				try
				{
					script = this.CreateSyscodeScript(common.LoadFile(this.SessionFileName(ctrl, session)), true, false, ctrl.CtrlID);
				}
				catch (Exception ex)
				{
					this.Project.ProjErr = ex.Message;
				}
				if (!string.IsNullOrEmpty(this.Project.ProjErr))
				{
					this.Project.ProjErr = "Control " + this.CtrlItemId(ctrl) + ", template file " + session.SessIFile + ": " + this.Project.ProjErr;
					return;
				}
				if (!string.IsNullOrEmpty(session.SessCond))
					script = "if (" + session.SessCond + ") {\r\n" + script + "}\r\n";
				if (this.IsHeaderFooterSession(session))
					script = "if (!CTRL.CtrlSkipHeaderFooter) {\r\n" + script + "}\r\n";
				sb.Append(script);
				this.script_cnt++;
			}
			sb.Append("return ewOut;\r\n");
			sb.Append("};\r\n");
			this.SaveDataToFile(file, sb.ToString(), false);
		}

		// Write text to a file (UTF-8), creating its folder
		internal void SaveDataToFile(string file, string data, bool append)
		{
			string path = common.NativePath(file);
			common.ForceFolder(common.GetFilePath(path));
			if (append)
				File.AppendAllText(path, data, new UTF8Encoding(false));
			else
				File.WriteAllText(path, data, new UTF8Encoding(false));
		}

		// Create the folders of the "folder" controls
		internal void CreateOutputFolders()
		{
			foreach (AGPControl ctrl in this.Project.Controls)
			{
				if (ctrl.CtrlType.ToLowerInvariant() == "folder" && this.CheckCond(ctrl.CtrlCond, null))
					common.ForceFolder(this.OutDSN(ctrl.CtrlOFolder, string.Empty, false));
			}
		}

		#endregion

		#region "Generation"

		// A boolean setting: "1" or "true" (any case)
		internal bool GetVBoolean(string name)
		{
			string value = common.LoadRegDefault(name).Trim().ToLowerInvariant();
			return (value == "1" || value == "true");
		}

		// A project with no logo file takes the "Logo" setting's
		internal void SetDefaultLogo()
		{
			if (string.IsNullOrEmpty(this.Project.LogoFile))
				this.Project.LogoFile = common.LoadRegDefault("Logo");
		}

		// Validate the project before generation: unique variable names
		internal void ValidateProject()
		{
			this.CheckTblVar();
		}

		// Sort tables, fields and charts by their sequence numbers (ties keep their order)
		internal void SortSeq()
		{
			SortList(this.Project.DB._Tables, t => t.TblSeq);
			foreach (AGPTable tbl in this.Project.DB._Tables)
			{
				SortList(tbl._Fields, f => f.FldSeq);
				SortList(tbl._Charts, c => c.ChartSeq);
			}
		}

		// Stable sort of a list in place
		private static void SortList<T>(List<T> list, Func<T, int> seq)
		{
			List<T> sorted = list.OrderBy(seq).ToList();
			list.Clear();
			list.AddRange(sorted);
		}

		// Give the project a random ID if it has none
		internal void CheckProjectID()
		{
			if (string.IsNullOrEmpty(this.Project.ProjID))
				this.Project.ProjID = this.GetRandomKey();
		}

		// Set the project level variables
		internal void LoadProjectVariables()
		{
			AGPDatabase db = this.Project.DB;
			AGPVars.p_Destination = this.Project.Destination;
			AGPVars.p_DbName = db.DBName;
			AGPVars.CurrentDBMSType = AGPVars.DBMSType(db.DBType);
		}

		// Set the table level variables
		internal void LoadTableVariables(AGPTable tbl)
		{
			AGPVars.p_tableName = tbl.TblName;
		}

		// The project as JSON, as the driver and the conditions read it
		private string ProjectJson()
		{
			return JsonConvert.SerializeObject(this.Project);
		}

		// Save the project as JSON
		internal void SaveToJsonFile(string file)
		{
			this.SaveDataToFile(file, this.ProjectJson(), false);
		}

		/// <summary>
		/// Evaluates a JavaScript condition over PROJ, DB and TABLE (the current table) as the
		/// driver's templates see them (every caller passes a null obj). An empty condition is
		/// true; one that fails to evaluate is false.
		/// </summary>
		internal bool CheckCond(string cond, object obj)
		{
			if (string.IsNullOrEmpty(cond) || string.IsNullOrEmpty(cond.Trim()))
				return true;
			try
			{
				var engine = new Jint.Engine();
				string tableName = (this.Project.DB != null && this.Project.DB.CurrentTableItem != null) ? this.Project.DB.CurrentTableItem.TblName : string.Empty;
				engine.SetValue("__proj", this.ProjectJson());
				engine.SetValue("__table", tableName);
				engine.Execute("var PROJ = JSON.parse(__proj);\r\n" +
					"var DB = PROJ.DB;\r\n" +
					"var TABLE = (DB && DB._Tables) ? DB._Tables.find(function (t) { return t.TblName === __table; }) : undefined;\r\n");
				return Jint.Runtime.TypeConverter.ToBoolean(engine.Evaluate(cond));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The "db" controls, one file per database. A test run counts the files; a real run adds
		/// a generateFile call for each selected one (a linked database is the DB its module sees).
		/// </summary>
		internal int GenDB(AGPDatabase_base db, bool testrun)
		{
			int ret = 0;
			for (int i = 1; i <= this.Project.ControlCount; i++)
			{
				AGPControl ctrl = this.Project.ControlItem(i);
				if (ctrl.CtrlType.ToLowerInvariant() != "db")
					continue;
				if (!this.CheckCond(ctrl.CtrlCond, null))
					continue;
				string fc = this.GetFileNameByCtrl(ctrl, db.DBVar, string.Empty);
				string destFile = this.OutDSN(this.GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder), fc, testrun);
				if (testrun)
				{
					if (this.OutputFile(destFile, true, true, testrun))
						ret++;
					continue;
				}
				AGControlItem item = this.Project.ControlList.Item(ctrl.CtrlID);
				if (item != null && !item.ItemGen)
					continue;
				if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
					return ret;
				int linkIndex = (db is AGPLinkDatabase) ? this.Project.LinkDBs.IndexOf((AGPLinkDatabase)db) : -1;
				if (linkIndex >= 0)
					this.objNodeJsScript.Add("global.DB = PROJ.LinkDBs[" + linkIndex.ToString() + "];\r\n");
				this.AddGenerateFile(destFile, common.GetFileNameWithoutExtension(this.GetTmpFileName(ctrl)), ctrl, item);
				if (linkIndex >= 0)
					this.objNodeJsScript.Add("global.DB = PROJ.DB;\r\n");
				ret++;
			}
			return ret;
		}

		// Add a generateFile call (no table, chart or field) to the driver script, the header and
		// footer skipped as the page's generation list item says
		private void AddGenerateFile(string destFile, string generateMethod, AGPControl ctrl, AGControlItem item)
		{
			ctrl.CtrlSkipHeaderFooter = (item != null) && item.ItemSkipHeaderFooter;
			AGPVars.STATUS.SendMessage("Preparing generation for file " + common.GetFileName(destFile) + "...\r\n", false);
			this.WriteGenLog(destFile);
			this.objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destFile) + "', '" +
				AGPVars.JsEncode(common.GetFileName(destFile)) + "', " +
				generateMethod + ", '" +
				AGPVars.JsEncode(ctrl.CtrlID) + "', null, null, null, " +
				((ctrl.CtrlSkipHeaderFooter) ? "true" : "false") + ");\r\n");
			this.gen_file_count++;
			if (item != null)
				item.ItemDest = destFile;
		}

		/// <summary>
		/// Copies the files of the "copy" controls: those matching CtrlIFiles (default "*.*", a
		/// comma or semicolon list) in the control's input folder and its subfolders, into its
		/// output folder with the same subfolders. A file that exists is kept unless CtrlOverwrite.
		/// Returns the number of files copied (or to copy, in a test run); start is the number a
		/// real run's progress bar counts to.
		/// </summary>
		internal int CopySource(bool testrun, int start)
		{
			int ret = 0;
			for (int i = 1; i <= this.Project.ControlCount; i++)
			{
				AGPControl ctrl = this.Project.ControlItem(i);
				if (ctrl.CtrlType.ToLowerInvariant() != "copy")
					continue;
				if (!this.CheckCond(ctrl.CtrlCond, null))
					continue;
				if (this.Project.ControlList.ItemExist(ctrl.CtrlID) && !this.Project.ControlList.Item(ctrl.CtrlID).ItemGen)
					continue;
				string srcFolder = common.NativePath(common.ProperFolderName(common.GetCurrentTemplateFolder(ctrl.CtrlExt)) + ctrl.CtrlIFolder);
				if (!Directory.Exists(srcFolder))
					continue;
				string destFolder = this.OutDSN(this.GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder), string.Empty, testrun);
				string patterns = string.IsNullOrEmpty(ctrl.CtrlIFiles) ? "*.*" : ctrl.CtrlIFiles;
				var files = new List<string>();
				foreach (string pattern in patterns.Split(',', ';'))
				{
					if (string.IsNullOrEmpty(pattern.Trim()))
						continue;
					foreach (string file in Directory.GetFiles(srcFolder, pattern.Trim(), SearchOption.AllDirectories))
					{
						if (!files.Contains(file))
							files.Add(file);
					}
				}
				foreach (string file in files)
				{
					if (!testrun && (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
						return ret;
					string relFile = file.Substring(srcFolder.Length).TrimStart('\\', '/');
					string destFile = common.NativePath(common.ProperFolderName(destFolder) + relFile);
					if (!this.OutputFile(destFile, ctrl.CtrlOverwrite, true, testrun))
						continue;
					ret++;
					if (!testrun)
					{
						AGPVars.STATUS.SendMessage("Copying " + relFile + "...\r\n", false);
						common.ForceFolder(common.GetFilePath(destFile));
						File.Copy(file, destFile, true);
						if (start > 0)
							this.ShowProgress(Math.Min(100, ret * 100 / start));
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The selected controls of the types in the comma list, one file each. With bCheckList a
		/// control listed in the generation list is generated when ticked there; any other control
		/// when its condition holds. A "system" control's text comes from the syscode function of
		/// its id. Returns the number of files (to generate, in a test run).
		/// </summary>
		internal int GenOtherScript(bool testrun, string types, bool bCheckList)
		{
			int ret = 0;
			var typeList = types.ToLowerInvariant().Split(',').Select(s => s.Trim()).ToList();
			for (int i = 1; i <= this.Project.ControlCount; i++)
			{
				AGPControl ctrl = this.Project.ControlItem(i);
				string ctrlType = ctrl.CtrlType.ToLowerInvariant();
				if (!typeList.Contains(ctrlType))
					continue;
				AGControlItem item = this.Project.ControlList.Item(ctrl.CtrlID);
				bool bGen = (bCheckList && item != null) ? item.ItemGen : this.CheckCond(ctrl.CtrlCond, null);
				if (!bGen)
					continue;
				string fc = this.GetFileNameByCtrl(ctrl, string.Empty, string.Empty);
				if (string.IsNullOrEmpty(fc))
					continue;
				string destFile = this.OutDSN(this.GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder), fc, testrun);
				if (testrun)
				{
					if (this.OutputFile(destFile, true, true, testrun))
						ret++;
					continue;
				}
				if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
					return ret;
				string generateMethod = (ctrlType == "system") ? "SYS." + ctrl.CtrlID : common.GetFileNameWithoutExtension(this.GetTmpFileName(ctrl));
				this.AddGenerateFile(destFile, generateMethod, ctrl, item);
				ret++;
			}
			return ret;
		}

		/// <summary>
		/// Each loaded language file as JSON, the locale file of each language, and the logo. A
		/// test run lists them in the generation list; a real run writes those ticked there.
		/// Returns the number of files.
		/// </summary>
		internal int GenMisc(bool testrun)
		{
			int ret = 0;
			var locales = new List<string>();
			foreach (AGPLanguageFile lang in this.Project.Language.Files)
			{
				if (!string.IsNullOrEmpty(lang.Locale) && !locales.Contains(lang.Locale))
					locales.Add(lang.Locale);
				if (lang.Document == null)
					continue;
				string itemId = "@@language_" + lang.Id;
				string langFile = common.GetFileNameWithoutExtension(lang.File) + ".json";
				string destFile = this.OutDSN(this.GetFolderByID("_language"), langFile, testrun);
				if (testrun)
				{
					this.Project.ControlList.Add(itemId, langFile, true, "Language file");
					if (this.Project.ControlList.ItemExist(itemId))
						this.Project.ControlList.Item(itemId).ItemHasHeaderFooter = false;
					ret++;
					continue;
				}
				bool bGen = true;
				if (this.Project.ControlList.ItemExist(itemId))
					bGen = this.Project.ControlList.Item(itemId).ItemGen;
				if (bGen)
				{
					AGPVars.STATUS.SendMessage("Generating language file " + langFile + "...\r\n", false);
					this.SaveLangToJson(destFile, lang.Document);
					ret++;
				}
			}
			foreach (string locale in locales)
			{
				if (this.CopyLocaleFile(locale, testrun))
					ret++;
			}
			if (this.CopyFileToDest("@@logo", "Copying logo file " + common.GetFileName(this.Project.LogoFile) + "...", "Logo file", this.Project.LogoFile, this.GetFolderByID("_images"), testrun))
				ret++;
			return ret;
		}

		// Output folder of the "folder" control of that id ("" when there is none)
		internal string GetFolderByID(string id)
		{
			foreach (AGPControl ctrl in this.Project.Controls)
			{
				if (ctrl.CtrlType.ToLowerInvariant() == "folder" && ctrl.CtrlID == id)
					return ctrl.CtrlOFolder;
			}
			return string.Empty;
		}

		// Output folder of a control: the folder of the "folder" control folderId names, with
		// folder below it; or folder alone
		internal string GetFolder(string folderId, string folder)
		{
			string baseFolder = string.IsNullOrEmpty(folderId) ? string.Empty : this.GetFolderByID(folderId);
			if (string.IsNullOrEmpty(baseFolder))
				return folder ?? string.Empty;
			if (string.IsNullOrEmpty(folder))
				return baseFolder;
			return common.ProperFolderName(baseFolder) + folder;
		}

		/// <summary>
		/// Full path of an output file (or folder, when file is ""): a folder starting with "~/" is
		/// under AppRootFolder, else under Destination. A real run creates the folder. The path
		/// uses the platform separator.
		/// </summary>
		internal string OutDSN(string folder, string file, bool testrun)
		{
			string root = this.Project.Destination;
			string subFolder = folder ?? string.Empty;
			if (subFolder == "~" || subFolder.StartsWith("~/") || subFolder.StartsWith("~\\"))
			{
				if (!string.IsNullOrEmpty(this.Project.AppRootFolder))
					root = this.Project.AppRootFolder;
				subFolder = subFolder.Substring(1);
			}
			subFolder = subFolder.Trim('\\', '/');
			string path = common.NativePath(string.IsNullOrEmpty(subFolder) ? root : common.ProperFolderName(root) + subFolder);
			if (!testrun)
				common.ForceFolder(path);
			if (string.IsNullOrEmpty(file))
				return path;
			return common.NativePath(common.ProperFolderName(path) + file);
		}

		// Should the file be generated? Not when it exists and must not be overwritten
		internal bool OutputFile(string file, bool overwrite, bool generate, bool testrun)
		{
			if (!generate)
				return false;
			if (overwrite || !File.Exists(common.NativePath(file)))
				return true;
			if (!testrun)
				AGPVars.STATUS.SendMessage("File " + common.GetFileName(file) + " exists, not overwritten.\r\n", false);
			return false;
		}

		// Output file name of a control: var1, "_" + var2, the control's file name and extension
		internal string GetFileNameByCtrl(AGPControl ctrl, string var1, string var2)
		{
			string fileName = var1 ?? string.Empty;
			if (!string.IsNullOrEmpty(var2))
				fileName += "_" + var2;
			fileName += ctrl.CtrlOFile;
			if (!string.IsNullOrEmpty(ctrl.CtrlOExt))
				fileName += "." + ctrl.CtrlOExt;
			return fileName;
		}

		// Status window's progress bar
		internal void ShowProgress(int percent)
		{
			AGPVars.STATUS.ShowProgress(percent);
		}

		// Step the status window's progress bar
		internal void UpdateProgress()
		{
			AGPVars.STATUS.UpdateProgress();
		}

		#endregion
	}
}
