/*
 * Builds and runs a Node.js driver script that generates the project's output files. GenScript
 * checks the database, finds the template folder, and compares extension and control.xml stamps
 * with a fresh Project.GenCache to decide what to reload and whether to clear the cache folder. It
 * then merges extensions into the controls, writes one module per control into the cache folder,
 * and collects the driver lines in objNodeJsScript, starting with the preamble from
 * SetupNodeJsScript. At the end it writes the script and drops GenCache, so GetTmpFileName,
 * WriteCache and CreateSyscodeFile's cache writes only work in that window. CreateSyscodeFile
 * assembles syscode.js from the fragments listed in syscode.xml, and CreateSyscodeScript turns
 * parsed template blocks into statements that append to ewOut.
 */
using System;
using System.IO;

using System.Xml;

using System.Windows.Forms;

using System.Collections.Generic;

using System.Text;

using System.Security.Cryptography;

using System.Text.RegularExpressions;

namespace EW
{
	public partial class AGP
	{
		/// <summary>
		/// The same _Extensions list that GenScript checks, merges and disables entries in during a
		/// run.
		/// </summary>
		public AGPExtensions Extensions { get { return this.Project._Extensions; } }

		// *** Generate script
		public string GenScript()
		{
			// Stays empty unless the script is written at the end, so every early return and every
			// error yields "".
			string strScriptFileName;

			// *** Check table collection
			if (this.Project.DB == null)
			{
				// Failures are reported through Project.ProjErr, and an empty return tells the
				// caller nothing was generated.
				this.Project.ProjErr = "Database not loaded. Generation aborted.";
				return string.Empty;
			}
			if (!(this.Project.DB.TableCount > 0))
			{
				this.Project.ProjErr = "No tables found in the Database. Generation aborted.";
				return string.Empty;
			}

			// *** Initialize the cancel flag and error message
			AGPVars.STATUS.SendMessage("Initializing generation...\r\n", false);
			// Both are reset so that a cancel or error from an earlier run does not stop this one;
			// later steps treat any non-empty ProjErr as an abort.
			this.Project.Cancelled = false;
			this.Project.ProjErr = "";
			// In Git mode extension templates are folders rather than files, so the extension
			// stamp check is skipped and folder existence is tested later.
			var bGit = common.UseGitSource();
			var strTemplateFile = this.LoadTemplateDefault(this.Project.Template);

			// *** Load template default parameter
			var strTemplateKey = common.GetFileNameWithoutExtension(strTemplateFile);
			// GenCache lives only for this run and is set back to null before returning. It is
			// keyed by the template file name without extension, which decides the cache folder
			// used below.
			if (this.Project.GenCache != null)
				this.Project.GenCache = null;
			this.Project.GenCache = new AGPCache(strTemplateKey);

			// *** Get template folder
			AGPVars.TemplateFolder = this.GetTemplateFolder(strTemplateFile, "Script", false, true, !AGPVars.p_bKeep, bGit);
			// An empty folder means failure; any message the callee already put in ProjErr is kept
			// after the prefix.
			if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
			{
				this.Project.ProjErr = "Get template folder failed. " + this.Project.ProjErr;
				return string.Empty;
			}

			// Set up variables
			int iStatus = 0;
			// Set when an extension goes missing, is disabled, has a changed unpacked folder, or
			// when the set of enabled extensions differs from the cached group. It forces the
			// cache to be cleared and the extension stamps to be rewritten.
			bool reload_ex = false;
			// Extensions the user chose to delete. They are removed after the loop so the
			// collection does not change while it is being enumerated.
			var ext_list = new List<string>();

			// *** Check cancel
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

			// *** Check extension cache
			AGPVars.STATUS.SendMessage("Checking extension files...\r\n", false);
			foreach (AGPExtension objExtension in this.Project._Extensions)
			{
				// Reset per extension, so an extension without a template never carries over the
				// previous one's status.
				iStatus = 0;
				if (objExtension.Enabled)
				{
					if (objExtension.IsViewTemplate)
						objExtension.Folder = this.GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, objExtension.XmlFile);
					else
						objExtension.Folder = this.GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, objExtension.XmlFile, false);
					var ename = objExtension.Name;
					string strTemplate = objExtension.Template;
					if (!string.IsNullOrEmpty(strTemplate))
					{
						string file_name = common.ProperFolderName(objExtension.Folder) + objExtension.Template;
						if (bGit)
							iStatus = 0;
						else
							iStatus = this.CheckCache("extension", ename, file_name);
						if (iStatus < 0)
						{
							AGPVars.ExtensionName = ename;
							// The returned index follows the button list: 0 Delete, 1 Ignore, 2
							// Cancel.
							int iBtnPressed = AGPVars.STATUS.ShowStatus3("Extension " + ename + " not found", "Do you want to delete/ignore the extension or cancel generation?", "Delete,Ignore,Cancel");
							if (iBtnPressed == 2)
							{
								this.Project.ProjErr = "Error in loading the '" + ename + "' extension. Generation aborted.";
								return string.Empty;
							}
							else
							{
								if (iBtnPressed == 0)
								{
									ext_list.Add(ename);
								}
								else
								{ // Do nothing (ignore)
								}
								// Delete and Ignore both disable the extension for this run and
								// force the extension cache to be rebuilt.
								objExtension.Enabled = false;
								reload_ex = true;
							}
						}

						// New folder checking
						if (iStatus >= 0 && this.CheckExtensionCache(ename) == false)
						{
							// CheckExtensionCache is false when the unpacked folder is missing or
							// its stamp differs from the cached one, so a changed or uncached
							// template also lands here.
							reload_ex = true;
						}
					}
				}
			}
			foreach (string ename in ext_list) // Delete extension create in error (local path changed)
				this.Project.DeleteExtension(ename);

			// Check all enabled extensions (reloads extension cache if enabled extensions have changed)
			var arrEx = new List<string>();
			// Names every enabled extension that has a template, in collection order, to compare
			// with the names recorded in the cache.
			foreach (AGPExtension objExtension in this.Project._Extensions)
			{
				if (objExtension.Enabled && !string.IsNullOrEmpty(objExtension.Template))
					arrEx.Add(objExtension.Name);
			}
			// A mismatch, such as an extension enabled since the last run, discards every
			// extension stamp so that all of them are rewritten.
			if (!this.Project.GenCache.MatchCacheGroup("extension", arrEx))
			{
				this.Project.GenCache.DeleteCacheGroup("extension");
				reload_ex = true;
			}

			// Check dashboard, chart object must conform to table object
			foreach (AGPTable tbl in this.Project.DB._Tables)
			{
				// A dashboard that shows a chart of another table needs that table's "<report
				// type>info" control generated even when the table itself is not selected.
				if (tbl.TblReportType == "dashboard" && tbl.TblGen)
				{
					foreach (AGPChart objChart in tbl._Charts)
					{
						bool bShowChart = objChart.ShowChart && !string.IsNullOrEmpty(objChart.ChartSourceTable) && !string.IsNullOrEmpty(objChart.ChartSourceChart);
						// An explicit "rptchart" item in the chart's control list overrides the
						// ShowChart and source test above.
						if (objChart.ControlList.ItemExist("rptchart"))
							bShowChart = objChart.ControlList.Item("rptchart").ItemGen;
						if (bShowChart)
						{
							var objChartTable = this.Project.DB.TableItem(objChart.ChartSourceTable);
							if (objChartTable != null)
							{
								if (objChartTable.ChartExist(objChart.ChartSourceChart))
								{
									string ctrli = objChartTable.TblReportType + "info";
									// Lowercased to match the list's ids; for example, a source
									// table with report type "Summary" turns on "summaryinfo".
									ctrli = ctrli.ToLowerInvariant();
									if (!objChartTable.TblGen && objChartTable.ControlList.ItemExist(ctrli))
										objChartTable.ControlList.Item(ctrli).ItemGen = true;
								}
							}
						}
					}
				}
			}

			// Save control list (obsolete already deleted)
			this.SaveControlList();

			// *** Check logo
			SetDefaultLogo();

			// *** Check cancel
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
			AGPVars.STATUS.SendMessage("Checking control file...\r\n", false);
			// Any non-zero status other than -1 (changed or not cached) sets reload_control below.
			iStatus = this.CheckCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
			if (iStatus < 0)
			{
				this.Project.ProjErr = AGPVars.ProductDispName + ": control file not found. Generation aborted.";
				return string.Empty;
			}
			bool reload_control = (iStatus != 0);

			// Load controls and check version
			if (!this.Project.LoadControls(AGPVars.TemplateFolder + "\\control.xml", ref this.Project.Controls, ref this.Project.ControlFileMetaData, true))
			{
				if (this.Project.ControlErrorCode == 2) // SHA1 mismatched
					this.Project.ProjErr = AGPVars.ProductDispName + ": Control file is invalid. Please check if the correct template file is in use.";
				else
					this.Project.ProjErr = AGPVars.ProductDispName + ": Load control file failed. Please check if the correct template file is in use.";
				return string.Empty;
			}
			// Per CheckVersion, -1 means older than the minimum and 2 means newer than the
			// software. For example, template "2.1" against software "2.0.5" compares 2=2 and then
			// 1>0, so it is newer and generation aborts.
			int version_status = this.CheckVersion(this.Project.ControlFileMetaData["version"], AGPVars.TemplateVersion);
			if (version_status == 2)
			{
				this.Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + this.Project.ControlFileMetaData["version"] + ") newer than software version (" + AGPVars.ProductFullVersion + "). Generation aborted.";
				return string.Empty;
			}
			else if (version_status == -1)
			{
				this.Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + this.Project.ControlFileMetaData["version"] + ") older than minimum required (" + AGPVars.TemplateVersion + "). Generation aborted.";
				return string.Empty;
			}

			// *** Check cancel
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
			AGPVars.STATUS.SendMessage("Loading codebase file...\r\n", false);
			// The codebase file is optional and is loaded only when the configured path exists.
			string codebasefile = common.LoadRegDefault("CodeBase");
			if (File.Exists(codebasefile))
				this.Project.CodeBase.Load(codebasefile);

			// *** Check cache file
			// If not cache, delete files in cache folder first
			if (!AGPVars.p_bKeep || reload_ex || reload_control)
			{
				// The cache folder is cleared when extensions or control.xml changed, or when the
				// keep flag is off outside Git mode. So Git mode with nothing changed keeps the
				// cached modules. Files named in ExceptionFileList, which SetupNodeJsScript fills,
				// are left in place.
				if (reload_ex || reload_control || (!AGPVars.p_bKeep && !bGit)) {

					// Check cancel
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

					// Delete cache
					AGPVars.STATUS.SendMessage("Deleting template cache...\r\n", false);
					this.DelFiles(this.Project.GenCache.CacheFolder, this.Project.GenCacheExt, this.ExceptionFileList);
					this.Project.GenCache.DeleteCacheGroup(this.Project.GenCacheExt);
				}

				// Update extension info
				if (reload_ex)
				{
					// Check cancel
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

					// Get/copy cache file
					AGPVars.STATUS.SendMessage("Updating extension cache...\r\n", false);
					foreach (AGPExtension objExtension in this.Project._Extensions)
					{
						if (objExtension.Enabled)
						{
							var extensionName = objExtension.Name;
							var strTemplate = objExtension.Template;
							if (!string.IsNullOrEmpty(strTemplate))
							{
								bool file_exists = false;
								string path_name = common.ProperFolderName(objExtension.Folder) + objExtension.Template;
								if (bGit)
								{
									// In Git mode the template path less its extension names the
									// unpacked folder; for example, "...\foo.zip" becomes
									// "...\foo".
									int iDotPos = path_name.LastIndexOf(".");
									if (iDotPos >= 0)
										path_name = path_name.Substring(0, iDotPos);
									file_exists = Directory.Exists(path_name);
								}
								else
								{
									file_exists = File.Exists(path_name);
								}
								if (file_exists)
								{
									if (bGit)
									{
										this.WriteCache("extension", extensionName, path_name);
									}
									else
									{
										this.WriteCache("extension", extensionName, path_name);
									}
									// Records the unpacked folder's stamp so that
									// CheckExtensionCache passes on the next run until the folder
									// changes.
									this.WriteExtensionCache(extensionName);
								}
							}
						}
					}
				}

				// Update control file
				if (reload_control)
				{
					// Check cancel
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

					// Get/copy cache file
					AGPVars.STATUS.SendMessage("Updating control file cache...\r\n", false);
					// Records the new control.xml stamp, so the next run reads status 0 and skips
					// this reload.
					this.WriteCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
				}
			}

			// Check cancel
			common.ForceFolder(this.Project.Destination);
			// Callees such as WriteCache or the extension steps may have set ProjErr, which aborts
			// here.
			if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

			// Get all extension files
			AGPVars.STATUS.SendMessage("Merging extensions...\r\n", false);
			// A failed merge disables the extension and removes its cache entry, so the next run
			// treats it as not cached.
			bool bValid = true;
			var afExt = new List<string>();
			foreach (AGPExtension objExtension in this.Project._Extensions)
			{
				if (objExtension.Enabled)
				{
					string strTemplate = objExtension.Template;
					if (!string.IsNullOrEmpty(strTemplate))
					{
						string extName = objExtension.Name;
						if (!this.MergeExtension(common.GetCurrentTemplateFolder(extName), extName))
						{
							objExtension.Enabled = false;
							this.Project.GenCache.DeleteCache("extension", extName);
							afExt.Add(extName);
							bValid = false;
						}
					}
				}
			}
			if (!bValid)
			{
				// Index 0 is "Yes". Any other answer aborts, but the cache file is written first
				// so the removed entries persist.
				int iBtnPressed = AGPVars.STATUS.ShowStatus3("Error in loading extensions", "Extensions " + string.Join(", ", afExt.ToArray()) + " are disabled due to error in loading the extensions. Do you want to continue generation?", "Yes,No");
				if (iBtnPressed != 0)
				{
					this.Project.ProjErr = "Error in loading extensions. Generation aborted.";
					this.Project.GenCache.WriteCacheFile();
					this.Project.GenCache = null;
					return string.Empty;
				}
			}

			// Setup node script
			this.objNodeJsScript.Clear();
			// Must follow the Clear: it writes the preamble and the generateFile helper that every
			// later generateFile call needs. It also reads GenCache.CacheFolder, so it has to run
			// while GenCache is set.
			this.SetupNodeJsScript();

			// Check cancel
			if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

			// Validate control files
			AGPVars.STATUS.SendMessage("Validating control.xml...\r\n", false);
			this.script_cnt = 0;
			this.script_cnt_all = 0;
			this.FileCacheList.Clear();
			// Controls are indexed from 1 to ControlCount.
			for (int i = 1; i <= this.Project.ControlCount; i++)
			{
				AGPControl objPhase = this.Project.ControlItem(i);
				// Copy, folder, system and function controls have no template sessions to check.
				// CtrlCreateScript returns 1 when every session file exists (its sessions are then
				// counted) and 2 after setting ProjErr for a missing one.
				if (objPhase.CtrlType.ToLowerInvariant() != "copy" && objPhase.CtrlType.ToLowerInvariant() != "folder" && objPhase.CtrlType.ToLowerInvariant() != "system" && objPhase.CtrlType.ToLowerInvariant() != "function")
				{
					iStatus = this.CtrlCreateScript(ref objPhase);
					if (iStatus == 1)
						this.script_cnt_all += objPhase.SessionList.Count;
					else if (iStatus == 2)
						return string.Empty;
				}
			}

			// Create template cache
			if (this.script_cnt_all > 0)
			{
				// Check cancel
				if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

				// Create template cache
				AGPVars.STATUS.SendMessage("Loading template...\r\n", false);
				this.Project.FileCache.Clear();
				this.FileCacheList.Clear();
				int i = 0;
				int cntGen = 0;
				for (int j = 1; j <= this.Project.ControlCount; j++)
				{
					var objPhase = this.Project.ControlItem(j);
					// Unlike the validation loop, function controls are included here, so their
					// module files get a cache check too.
					if (objPhase.CtrlType.ToLowerInvariant() != "copy" && objPhase.CtrlType.ToLowerInvariant() != "folder" && objPhase.CtrlType.ToLowerInvariant() != "system")
					{
						// Sets CtrlGen when the control's module is missing, differs from its
						// cached stamp, or is older than any of its session template files.
						this.CtrlCreateCache(objPhase);
						if (objPhase.CtrlGen) cntGen++;
					}
				}

				// Check cancel
				if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

				// Create cache files
				if (cntGen > 0)
				{
					AGPVars.STATUS.SendMessage("Creating cache files...\r\n", false);
					// The cache loop below consults the cache only for controls outside the
					// excluded types and rebuilds only those whose CtrlGen is set.
					this.ShowProgress(0);
				}
				for (int j = 1; j <= this.Project.ControlCount; j++)
				{
					AGPControl objPhase = this.Project.ControlItem(j);
					if (objPhase.CtrlType.ToLowerInvariant() != "copy" && objPhase.CtrlType.ToLowerInvariant() != "folder" && objPhase.CtrlType.ToLowerInvariant() != "system")
					{
						// Lets the status window process input so that a cancel can be seen
						// between controls.
						Application.DoEvents();
						if (objPhase.CtrlGen)
						{
							i += 1;
							// Percent of modules rebuilt so far. With cntGen 8 the first step
							// gives 12.5, which Math.Round's default to-even rounding turns into
							// 12.
							this.ShowProgress(Convert.ToInt32(Math.Round(i * 100.0 / cntGen)));
							string strPhaseName = objPhase.CtrlID;
							if (!string.IsNullOrEmpty(objPhase.CtrlTagExt))
								strPhaseName = strPhaseName + "(" + objPhase.CtrlTagExt + ")";

							// Check cancel
							if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

							AGPVars.STATUS.SendMessage("Creating cache file for '" + strPhaseName + "'...\r\n", false);
							var strFile = this.GetTmpFileName(objPhase);
							// Writes "module.exports = function() {...}" to ctrl_<id> in the cache
							// folder. An error only sets ProjErr and skips the file; the next
							// cancel check catches it.
							this.MergePhase(objPhase, strFile);
						}
					}
				}

				// Check cancel
				if (!string.IsNullOrEmpty(this.Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

				// Update cache
				AGPVars.STATUS.SendMessage("Updating cache...\r\n", false);
				// Stamps each generated module (every file except .xml and .txt) under the
				// GenCacheExt group by file name. CtrlCreateCache looks up the same key on the
				// next run to see that the module is unchanged.
				foreach (string file in Directory.GetFiles(this.Project.GenCache.CacheFolder))
				{
					var fileName = common.GetFileName(file);
					var fileExt = common.GetFileExtension(file);
					if (fileExt.ToLowerInvariant() != "xml" && fileExt.ToLowerInvariant() != "txt")
					{
						var fi = new FileInfo(file);
						this.Project.GenCache.AddCache(this.Project.GenCacheExt, fileName, fi.LastWriteTime, fi.Length);
					}
				}

				// Create/write cache file now
				this.Project.GenCache.WriteCacheFile();
			}

			// Build file list
			for (int j = 1; j <= this.Project.ControlCount; j++)
			{
				// Same exclusions as the validation loop; each remaining control gets a require
				// line even if its module was not rebuilt this run.
				AGPControl objPhase = this.Project.ControlItem(j);
				if (objPhase.CtrlType.ToLowerInvariant() != "copy" && objPhase.CtrlType.ToLowerInvariant() != "folder" && objPhase.CtrlType.ToLowerInvariant() != "system" && objPhase.CtrlType.ToLowerInvariant() != "function")
				{
					var strFile = this.GetTmpFileName(objPhase);
					// The module's base name becomes its JS variable, such as ctrl_list for
					// ctrl_list.<ext>. AddGenerateFile passes the same name as the generateFile
					// function, so these lines must precede those calls.
					var objPhaseVar = common.GetFileNameWithoutExtension(strFile);
					strFile = common.GetFileName(strFile);
					this.objNodeJsScript.Add("var " + objPhaseVar + " = require('./" + strFile + "');\r\n");
				}
			}

			// Generate scripts
			strScriptFileName = "";
			this.CreateOutputFolders();
			iStatus = this.GenerateScript(false);
			if ((string.IsNullOrEmpty(this.Project.ProjErr)) && !AGPVars.STATUS.StatusIsCancelled())
			{
				// Write the script to the cache folder
				strScriptFileName = common.ProperFolderName(this.Project.GenCache.CacheFolder) + this.ScriptFileName("", "js");
				// %_cnt%, placed by SetupNodeJsScript, is replaced with gen_file_count, which
				// AddGenerateFile increments for each generateFile call. The value can only be
				// known once all calls have been added.
				this.SaveDataToFile(strScriptFileName, string.Join("", this.objNodeJsScript.ToArray()).Replace("%_cnt%", this.gen_file_count.ToString()), false);
			}
			this.Project.GenCache = null;
			// GenCache is already released; a run that ended with an error returns "" even though
			// the name may have been set.
			return (string.IsNullOrEmpty(this.Project.ProjErr)) ? strScriptFileName : "";
		}

		// Setup node script
		internal void SetupNodeJsScript()
		{
			// When the "NodeWriteFileSync" setting is "1" or "true", the helper writes with
			// writeFileSync inside try/catch; otherwise it uses the asynchronous writeFile
			// callback.
			bool useSyncFile = GetVBoolean("NodeWriteFileSync");
			this.gen_file_count = 0; // Event file count
			this.objNodeJsScript.Add("// File system\r\n");
			this.objNodeJsScript.Add("var fs = require('fs');\r\n");
			this.objNodeJsScript.Add("// Util\r\n");
			this.objNodeJsScript.Add("var util = require('util');\r\n");
			this.objNodeJsScript.Add("// Project json\r\n");
			// The project JSON sits next to the script in the cache folder; for example, ProjVar
			// "Demo" gives "./demo.json".
			this.objNodeJsScript.Add("var json = require('./" + this.ScriptFileName(string.Empty, "json") + "');\r\n");
			this.objNodeJsScript.Add("// Set up global objects\r\n");
			// JsEncode2 escapes the path for a double-quoted JS string literal.
			this.objNodeJsScript.Add("global.InstallPath = \"" + AGPVars.JsEncode2(common.GetInstallPath()) + "\";\r\n");
			if (common.UseGitSource())
			{
				this.objNodeJsScript.Add("global.GitPath = \"" + AGPVars.JsEncode2(common.GetGitPath()) + "\";\r\n");
			}
			this.objNodeJsScript.Add("global.PROJ = json;\r\n");
			this.objNodeJsScript.Add("global.DB = PROJ.DB;\r\n");
			this.objNodeJsScript.Add("global.CONTROLS = json.Controls;\r\n");
			this.objNodeJsScript.Add("// System module\r\n");
			// With no local syscode file name, the module is required from the install path.
			// Otherwise the local copy in the cache folder is required and added to
			// ExceptionFileList so cache cleanup does not delete it.
			if (string.IsNullOrEmpty(AGPVars.SyscodeFileName))
			{
				this.objNodeJsScript.Add("require(global.InstallPath + '" + AGPVars.JsEncode(AGPVars.SyscodeFile) + "');\r\n");
			}
			else
			{
				this.objNodeJsScript.Add("require('./" + AGPVars.SyscodeFileName + "');\r\n");
				if (!this.ExceptionFileList.Contains(AGPVars.SyscodeFileName)) this.ExceptionFileList.Add(AGPVars.SyscodeFileName);
			}
			// Each file advances fileCount twice: once in logStart's call to logCompleted and once
			// when its write finishes. So 3 generated files give totalFileCount 6, and
			// "EndGenerate" fires at the sixth step.
			this.objNodeJsScript.Add("var totalFileCount = %_cnt%*2, fileCount = 0;\r\n");
			this.objNodeJsScript.Add("var logStart = function(fileName) {\r\n");
			this.objNodeJsScript.Add("    if (fileCount == 0)\r\n");
			// fileCount is 0 only before the first file, so BeginGenerate fires once per run.
			this.objNodeJsScript.Add("        ewEvent.emit(\"BeginGenerate\");\r\n");
			this.objNodeJsScript.Add("    console.log('Generating ' + fileName + '...');\r\n");
			this.objNodeJsScript.Add("    logCompleted();\r\n");
			this.objNodeJsScript.Add("}\r\n");
			this.objNodeJsScript.Add("var logCompleted = function(fileName, err) {\r\n");
			this.objNodeJsScript.Add("    fileCount++;\r\n");
			this.objNodeJsScript.Add("    if (err) {\r\n");
			this.objNodeJsScript.Add("        console.log(err);\r\n");
			// Any write error ends the node process with exit code 1, so later files are not
			// reported.
			this.objNodeJsScript.Add("        process.exit(1);\r\n");
			this.objNodeJsScript.Add("    } else {\r\n");
			this.objNodeJsScript.Add("        if (fileName)\r\n");
			this.objNodeJsScript.Add("                console.log(fileName + ' generated.');\r\n");
			// Prints the percentage in green and then resets the console colour with ANSI escape
			// codes.
			this.objNodeJsScript.Add("        console.log('\u001B[32m' + Math.round(fileCount * 100 / totalFileCount) + '%\u001B[0m');\r\n");
			this.objNodeJsScript.Add("        if (fileCount === totalFileCount) {\r\n");
			this.objNodeJsScript.Add("            console.log('All files generated.');\r\n");
			this.objNodeJsScript.Add("            ewEvent.emit(\"EndGenerate\");\r\n");
			this.objNodeJsScript.Add("        }\r\n");
			this.objNodeJsScript.Add("    }\r\n");
			this.objNodeJsScript.Add("}\r\n");
			// Sets the CTRL, TABLE, CHART and FIELD globals the control module reads, then calls
			// fn. A missing function or an empty result is logged as an error, which exits the
			// process.
			this.objNodeJsScript.Add("var generateFile = function(filePath, fileName, fn, ctrlId, tableName, chartName, fieldName, skipHeaderFooter) {\r\n");
			this.objNodeJsScript.Add("    if (ctrlId) {\r\n");
			this.objNodeJsScript.Add("        global.CTRL = ew_GetCtrlObj(ctrlId);\r\n");
			this.objNodeJsScript.Add("        global.CTRL.CtrlSkipHeaderFooter = skipHeaderFooter;\r\n");
			this.objNodeJsScript.Add("    }\r\n");
			this.objNodeJsScript.Add("    if (tableName)\r\n");
			this.objNodeJsScript.Add("        global.TABLE = ew_GetTblObj(tableName);\r\n");
			this.objNodeJsScript.Add("    if (chartName)\r\n");
			this.objNodeJsScript.Add("        global.CHART = ew_GetChtObj(TABLE, chartName);\r\n");
			this.objNodeJsScript.Add("    if (fieldName)\r\n");
			this.objNodeJsScript.Add("        global.FIELD = ew_GetFldObj(TABLE, fieldName);\r\n");
			this.objNodeJsScript.Add("    logStart(fileName);\r\n");
			this.objNodeJsScript.Add("    var fileContent = (typeof fn === 'function') ? fn() : null;\r\n");
			this.objNodeJsScript.Add("    if (fileContent) {\r\n");
			if (useSyncFile)
			{
				this.objNodeJsScript.Add("        try {\r\n");
				this.objNodeJsScript.Add("            fs.writeFileSync(filePath, fileContent);\r\n");
				this.objNodeJsScript.Add("            logCompleted(fileName);\r\n");
				this.objNodeJsScript.Add("        } catch (err) {\r\n");
				this.objNodeJsScript.Add("            logCompleted(fileName, err);\r\n");
				this.objNodeJsScript.Add("        }\r\n");
			}
			else
			{
				this.objNodeJsScript.Add("        fs.writeFile(filePath, fileContent, function(err) { logCompleted(fileName, err); } );\r\n");
			}
			this.objNodeJsScript.Add("    } else {\r\n");
			this.objNodeJsScript.Add("        logCompleted(fileName, new Error(\"Failed to generate \" + fileName));\r\n");
			this.objNodeJsScript.Add("    }\r\n");
			this.objNodeJsScript.Add("}\r\n");
			for (int i = 1; i <= this.Project.ControlCount; i++)
			{
				AGPControl objPhase = this.Project.ControlItem(i);
				// Function controls other than syscode are loaded as modules under their CtrlID,
				// and their files are protected from cache cleanup.
				if (objPhase.CtrlID != "syscode" && objPhase.CtrlType == "function" && !string.IsNullOrEmpty(objPhase.CtrlIFiles))
				{
					this.objNodeJsScript.Add("var " + objPhase.CtrlID + " = require('./" + objPhase.CtrlIFiles + "');\r\n");
					if (!this.ExceptionFileList.Contains(objPhase.CtrlIFiles))
						this.ExceptionFileList.Add(objPhase.CtrlIFiles);
				}
			}
			// An optional "UserCode" file is copied into the cache folder, overwriting any older
			// copy, so that it can be required relative to the script.
			var file = common.LoadRegDefault("UserCode");
			if (!string.IsNullOrEmpty(file))
			{
				var src = common.GetFileName(file);
				if (!this.ExceptionFileList.Contains(src))
					this.ExceptionFileList.Add(src);
				string dest = common.ProperFolderName(this.Project.GenCache.CacheFolder) + src;
				File.Copy(file, dest, true);
				this.objNodeJsScript.Add("var usercode = require('./" + src + "');\r\n");
			}
		}

		// File name of the generated script
		internal string ScriptFileName(string sKey = "", string sExt = "js")
		{
			// Lowercased ProjVar, an optional "_" + key and the extension; for example, "Demo"
			// with key "x" gives "demo_x.js", and with no key gives "demo.js".
			return this.Project.ProjVar.ToLowerInvariant() + (string.IsNullOrEmpty(sKey) ? "" : "_" + sKey) + "." + sExt;
		}

		// *** For internal use
		public string RunScriptFunction(string sName)
		{
			return "";
		}

		// Run cache script
		public void RunCacheScript()
		{
			// When called outside GenScript, a temporary cache is made only to learn the cache
			// folder and is then dropped again.
			bool makeGenCache = (this.Project.GenCache == null);
			string file;
			if (makeGenCache)
			{
				var path = common.GetFileNameWithoutExtension(this.Project.Template);
				this.Project.GenCache = new AGPCache(path);
			}
			file = common.ProperFolderName(this.Project.GenCache.CacheFolder) + this.ScriptFileName("", "js");
			if (makeGenCache)
				this.Project.GenCache = null;
			if (File.Exists(file))
			{
				// Runs node from the install folder's node subfolder with the script path quoted,
				// so paths with spaces work.
				var installDir = common.GetInstallPath() + "\\node";
				var args = "node \"" + file + "\"";
				AGPVars.STATUS.ExecuteSend(args, installDir);
			}
		}

		// *** Load syscode.js file if it exists
		private string LoadSyscodeFile(string sSyscodeFileName)
		{

			// Create syscode script
			var tgtFile = common.ProperFolderName(this.Project.GenCache.CacheFolder) + sSyscodeFileName;
			// A true result means syscode.js was built or is up to date in the cache folder.
			if (this.CreateSyscodeFile(tgtFile, false))
				return tgtFile;
			else if (!string.IsNullOrEmpty(this.Project.ProjErr)) {
				return string.Empty;
			} else {
				var srcFile = "\\node\\node_modules\\" + AGPVars.ProductName.ToLowerInvariant() + "\\" + AGPVars.ProductName.ToLowerInvariant() + ".js";
				if (File.Exists(common.GetInstallPath() + srcFile)) { // Use node module
					// Clearing the local name makes SetupNodeJsScript require syscode from the
					// install path rather than from the cache folder.
					AGPVars.SyscodeFileName = "";
					return srcFile;
				} else {
					this.Project.ProjErr = "Load node module " + AGPVars.ProductName.ToLowerInvariant() + ".js failed. Please check.";
					return string.Empty;
				}
			}
		}

		// Create syscode.js from syscode.xml
		public bool CreateSyscodeFile(string SyscodeFile, bool IsBatch = true) {

			// Get data from registry
			var strFile = string.Empty;
			var strPrefix = string.Empty;
			var strSuffix = string.Empty;
			// The configured syscode folder is used only when syscode.xml and both prefix and
			// suffix files exist in it; otherwise the three HKCU settings are used.
			var Syscode = common.LoadRegDefault("syscode");
			if (!string.IsNullOrEmpty(Syscode)) {
				strFile = common.ProperFolderName(Syscode) + "syscode.xml";
				strPrefix = common.ProperFolderName(Syscode) + "syscodeprefix.js";
				strSuffix = common.ProperFolderName(Syscode) + "syscodesuffix.js";
				if (!File.Exists(strFile) || !File.Exists(strPrefix) || !File.Exists(strSuffix))
					strFile = string.Empty;
			}
			if (string.IsNullOrEmpty(strFile)) {
				strFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODE");
				strPrefix = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODEPREFIX");
				strSuffix = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODESUFFIX");
			}

			// Create syscode file
			if (string.IsNullOrEmpty(strFile))
				return false;
			else {
				string destFile = SyscodeFile;
				try {
					if (!IsBatch)
						AGPVars.STATUS.DispStatus("Checking syscode.js...");
					var doc = new XmlDocument();
					doc.Load(strFile);
					// Prefix and suffix may be empty while the fragments are read, but the file is
					// written only when both paths are set.
					string strPrefixData = (string.IsNullOrEmpty(strPrefix)) ? string.Empty : common.LoadFile(strPrefix);
					string strSuffixData = (string.IsNullOrEmpty(strSuffix)) ? string.Empty : common.LoadFile(strSuffix);
					string strSyscodePath = common.GetFilePath(strFile);
					string strData = string.Empty;
					string strFunction = string.Empty;
					string strDestData = string.Empty;
					XmlNode nodeRoot = doc.DocumentElement;
					// Starts true only when the destination is missing. Every fragment is still
					// processed afterwards, so errors are reported even when nothing is rewritten.
					bool bCreate = !File.Exists(destFile);
					XmlNodeList nodes = nodeRoot.SelectNodes("file");
					foreach (XmlNode node in nodes) {
						string filename = common.GetNodeAtt(node, "value");
						if (!string.IsNullOrEmpty(filename)) {
							string function_name = string.Empty;
							string parameter_name = string.Empty;
							string sourceFile = common.ProperFolderName(strSyscodePath) + filename;
							// A batch run always rebuilds; otherwise one fragment whose stamp
							// differs from the cache is enough.
							if (IsBatch)
								bCreate = true;
							else if (!this.CheckSyscodeFileCache(filename, strSyscodePath))
								bCreate = true;
							var pathData = common.LoadFile(sourceFile);
							// A function fragment becomes a member of the SYSTEMFUNCTIONS object.
							// Its id and parm fill the <name>/{FunctionName} and
							// <parm>/{Parameter} placeholders of the prefix and suffix.
							bool bIsFunction = (common.GetNodeAtt(node, "function") == "1");
							if (bIsFunction) {
								function_name = common.GetNodeAtt(node, "id").Trim();
								parameter_name = common.GetNodeAtt(node, "parm").Trim();
							}
							bool bOverride = (common.GetNodeAtt(node, "override") == "1");
							bool bMultiLine = (common.GetNodeAtt(node, "multiline") == "1");
							bool bIndent = (common.GetNodeAtt(node, "indent") == "1");
							pathData = this.CreateSyscodeScript(pathData, bMultiLine, bIndent, function_name);
							string strPrefixFunction = string.Empty;
							string strSuffixFunction = string.Empty;
							if (bIsFunction) {
								strPrefixFunction = strPrefixData.Replace("<name>", function_name).Replace("{FunctionName}", function_name);
								strPrefixFunction = strPrefixFunction.Replace("<parm>", parameter_name).Replace("{Parameter}", parameter_name);
								strPrefixFunction = "\r\n// " + function_name + "\r\n" + function_name + ": function(" + parameter_name + ") {\r\n" + strPrefixFunction + "\r\n";
								strSuffixFunction = strSuffixData.Replace("<name>", function_name).Replace("{FunctionName}", function_name);
								strSuffixFunction = strSuffixFunction.Replace("<parm>", parameter_name).Replace("{Parameter}", parameter_name);
								strSuffixFunction += "\r\n}";

								// Customization above override or not
								if (!bOverride)
									strSuffixFunction = Regex.Replace(strSuffixFunction, "// Fire event for User Code[\\s\\S]*return args.code;", "return ewOut;");
							}
							pathData = strPrefixFunction + pathData + strSuffixFunction;
							// ProjErr here comes from parsing the fragment. The failing fragment,
							// with the message appended, is written beside the destination under
							// its own name, and the build stops.
							if (!string.IsNullOrEmpty(this.Project.ProjErr)) {
								this.Project.ProjErr = filename + ": " + this.Project.ProjErr;
								pathData = pathData + "\r\n" + this.Project.ProjErr;
								File.WriteAllText(common.ProperFolderName(common.GetFilePath(destFile)) + filename, pathData);
								return false;
							}
							if (bIsFunction) {
								// Members are comma-separated, as the object literal written below
								// requires.
								if (!string.IsNullOrEmpty(strDestData))
									strDestData = strDestData + ",";
								strDestData = strDestData + "\r\n" + pathData;
							} else {
								// Non-function fragments become top-level code placed before the
								// object.
								strData = strData + pathData;
							}
						}
					}
					// Nothing changed, so the existing syscode.js is kept.
					if (!bCreate) {
						return true;
					}
					if (!string.IsNullOrEmpty(strPrefix) && !string.IsNullOrEmpty(strSuffix)) {
						if (!IsBatch)
							AGPVars.STATUS.DispStatus("Creating syscode.js...");
						string strSystemFunction = "SYSTEMFUNCTIONS";
						// Layout: plain fragments, then "var SYSTEMFUNCTIONS = { members };", then
						// global.SYS, through which GenOtherScript's "system" controls call
						// SYS.<id>.
						string strFinal = strData + "\r\nvar " + strSystemFunction + " = {\r\n" + strDestData + "\r\n};\r\n";
						strFinal = strFinal + "global.SYS = global." + strSystemFunction + " = " + strSystemFunction + "; // *** Global to all modules\r\n";
						File.WriteAllText(destFile, strFinal);
						if (!IsBatch) {
							foreach (XmlNode node in nodes) {
								string filename = common.GetNodeAtt(node, "value");
								if (!string.IsNullOrEmpty(filename)) {
									// Stamps are recorded only outside batch mode, and the cache
									// file is written right away. This needs Project.GenCache to
									// be set.
									this.SaveSyscodeFileCache(filename, strSyscodePath);
								}
							}
							this.Project.GenCache.WriteCacheFile();
						}
						return true;
					}
					this.Project.ProjErr = "Missing syscodeprefix or syscodesuffix.";
					return false;
				} catch (Exception e) {
					// Any load, parse or write error ends here with the source file named in
					// ProjErr.
					this.Project.ProjErr = "Load syscode file " + strFile + " failed: " + e.Message;
					return false;
				}
			}
		}
	
		// Output script
		private string CreateSyscodeScript(string sSrc, bool bMultiLine, bool bIndent, string sFunc)
		{
			// The accumulator variable that MergePhase's module wrapper declares and returns.
			var strOut = "ewOut";
			string strPart = string.Empty;
			string strReturn = string.Empty;
			var objPhaseParser = new AGPParser();
			objPhaseParser.Parse(sSrc);
			// A parse error returns the source unchanged; callers check ProjErr themselves.
			if (!string.IsNullOrEmpty(this.Project.ProjErr)) return sSrc;
			for (int i = 1; i <= objPhaseParser.Count; i++) {
				Application.DoEvents();
				// Blocks are addressed from 1; setting BlockID selects the block whose type, value
				// and name are read.
				objPhaseParser.BlockID = i;
				switch (objPhaseParser.BlockType) {
				case AGPParser.AGBlockType.Content:
					strPart = objPhaseParser.BlockValue;
					if (!bMultiLine)
						strPart = strPart.Replace("\r\n", "");
					string strWrapper = (bIndent) ? "ew_IndentWrk" : "";
					if (!string.IsNullOrEmpty(strPart))
						strPart = AGPVars.ContentString(strPart, strWrapper);
					if (!string.IsNullOrEmpty(strPart))
					{
						// Content is emitted only when sFunc is set, so non-function syscode
						// fragments keep only their script and function blocks. MergePhase passes
						// the control id here.
						if (!string.IsNullOrEmpty(sFunc))
						{
							strReturn = strReturn + strOut + " += " + strPart + ";\r\n";
						}
					}
					break;
				case AGPParser.AGBlockType.Script:
					strPart = objPhaseParser.BlockValue;
					// Script blocks are copied verbatim, each followed by a line break.
					strReturn = strReturn + strPart + "\r\n";
					break;
				case AGPParser.AGBlockType.Function:
					string strFunc = objPhaseParser.BlockName;
					// The block's name is appended as an expression, so its value is added to the
					// output.
					strReturn = strReturn + strOut + " += " + strFunc + ";\r\n";
					break;
				}
			}
			return strReturn;
		}

		// Get random key
		private string GetRandomKey() {
			const int cFirstDigit = 48; // 0
			const int cLastDigit = 57; // 9
			const int cFirstUpper = 65; // A
			const int cLastUpper = 90; // Z
			const int cFirstLower = 97; // a
			const int cLastLower = 122; // z
			const int cKeyLength = 16; // length of key

			string strKey = "";
			int strKeyCntr = 0;
			int intRandomInt = 0; 
			RandomNumberGenerator rng = RandomNumberGenerator.Create();
			// Loops exactly cKeyLength times because one character is appended per pass, giving a
			// 16-character key.
			while (strKeyCntr != cKeyLength) {
				// Gives 2 to 10. Values 2–3 pick a digit (2 of 9), 4–6 an uppercase letter (3 of
				// 9), and 7–10 a lowercase letter (4 of 9). For example, 0.5 gives floor(6.5)=6,
				// an uppercase letter.
				int intType = Convert.ToInt32(Math.Floor(9 * NextSecureDouble(rng) + 2));
				if (intType <= 3)
					intRandomInt = Convert.ToInt32(Math.Floor((cLastDigit - cFirstDigit + 1) * NextSecureDouble(rng) + cFirstDigit));
				else if (intType <= 6)
					intRandomInt = Convert.ToInt32(Math.Floor((cLastUpper - cFirstUpper + 1) * NextSecureDouble(rng) + cFirstUpper));
				else
					intRandomInt = Convert.ToInt32(Math.Floor((cLastLower - cFirstLower + 1) * NextSecureDouble(rng) + cFirstLower));
				strKey += Convert.ToChar(intRandomInt).ToString();
				strKeyCntr += 1;
			}
			return strKey;
		}

		// Random double in [0, 1) from a cryptographic generator
		private static double NextSecureDouble(RandomNumberGenerator rng)
		{
			var bytes = new byte[8];
			rng.GetBytes(bytes);
			// Keeps the top 53 of the 64 random bits, the precision of a double, and divides by
			// 2^53. The largest result is (2^53−1)/2^53, so 1 is never returned.
			return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
		}
	}
}
