/*
 * Prepares a generation run and then counts what would be generated. GenCheck checks the
 * destination and picks a template folder. In git mode it reads that folder from the git working
 * copy, refreshing only the files that changed since the last saved commit; otherwise it uses the
 * cached template archive, asking the user when it has changed. It then loads control.xml, merges
 * the enabled extensions, loads syscode, the language files and the codebase, and writes the
 * project JSON into the generation cache. Finally it runs GenerateScript as a test run and builds
 * the generation list. State is shared through Project and AGPVars; any failure sets
 * Project.ProjErr and returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EW
{
    public partial class AGP
    {
        // Generate (Pre-Script)
        public int GenCheck()
        {
            // ProjErr is cleared so that the later checks for a non-empty ProjErr only see errors
            // raised in this run. A return value of 0 can mean either an abort or an empty test
            // run, and only ProjErr tells the two apart.
            Project.ProjErr = string.Empty;
            if (string.IsNullOrEmpty(Project.Destination))
            {
                // This return comes before the status window opens, so there is nothing to close
                // here; every later early return calls CloseStatus first.
                Project.ProjErr = "Destination folder is empty. Please check.";
                return 0;
            }
            // An AppRootFolder that is already set is kept; only an empty one takes the
            // destination.
            if (string.IsNullOrEmpty(Project.AppRootFolder))
                Project.AppRootFolder = Project.Destination; // Root folder defaults to destination folder

            // Setup
            AGPVars.GenAllFiles = this.GetVBoolean("GenAll"); // Generate all files

            //
            //  Preprocessing
            //

            string sStatusMsg = "Preparing for generation";
            // The status window stays open through all the preparation steps below and is closed
            // on every exit path from here on.
            AGPVars.STATUS.ShowStatus2(lhWnd, sStatusMsg);   // Show status
            AGPVars.STATUS.DispStatus("Please wait...");

            SetDefaultLogo();  // Set default Logo

            // Check if Git loaded
            bool bGit = common.UseGitSource();

            // Load Git cache
            string sGitCache = string.Empty;
            // sGitCacheFile stays empty unless the git branch runs, and the final SaveGitCache
            // step depends on that.
            string sGitCacheFile = string.Empty;

            // Load template
            string sTemplate = Project.Template;

            // Setup current generation cache folder
            string sTemplateKey = common.GetFileNameWithoutExtension(sTemplate);
            // The cache object is rebuilt on every run and keyed by the template's base name, so
            // results cached for a different template are never mixed in. It is set back to null
            // at the end of a successful run.
            if (Project.GenCache != null)
                Project.GenCache = null;
            Project.GenCache = new AGPCache(sTemplateKey);

            // Load current template folder from registry if git enabled
            if (bGit)
            {
                // Current template folder
                sGitCacheFile = common.ProperFolderName(Project.GenCache.CacheFolder) + "commit.txt";
                // The commit saved by the previous run is read before anything is copied. The diff
                // against that commit decides which files CopyGitSource refreshes, and an empty
                // result makes it copy everything.
                sGitCache = LoadGitCache(sGitCacheFile);
                // When a folder for this template exists under the git template path, sTemplate
                // becomes that folder instead of the archive file.
                sTemplate = LoadTemplateDefault(sTemplate);  // Default template folder if git loaded

                // Template unzip from remote zip file
                AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, true, true);
                if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
                {
                    Project.ProjErr = "Get template folder failed. " + Project.ProjErr;
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                // Git runs always set p_bKeep, so the non-git deletion of the generation cache
                // never happens in this path. Freshness comes from copying the changed git files
                // instead.
                AGPVars.p_bKeep = true;
                CopyGitSource(sGitCache, sTemplate, AGPVars.TemplateFolder);
            }
            else
            {
                //
                //  Main processing
                //

                // Cache template
                AGPVars.p_UserKeep = false;
                int nRes;
                // CheckCache results as used here: a negative value means the template is missing
                // and the run aborts, 0 means unchanged so the files are kept, and 1 means changed
                // so the user is asked. Any other positive value leaves p_bKeep false and
                // overwrites without asking.
                if ((nRes = CheckCache("template", "template", sTemplate)) < 0)
                {
                    Project.ProjErr = "Template file " + common.GetFileName(sTemplate) + " not found! Generation aborted!";
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                AGPVars.p_bKeep = (nRes == 0);
                if (nRes == 1) // File changed
                {
                    // Button index 0 is "Keep". p_UserKeep records that choice, and when it is set
                    // the stored template record below is left as it was.
                    var iBtnPressed = AGPVars.STATUS.ShowStatus3("Template changed",
                        "Do you want to keep the existing files in the template folder or overwrite from the zip file?",
                        "Keep,Overwrite");
                    AGPVars.p_bKeep = (iBtnPressed == 0);
                    AGPVars.p_UserKeep = AGPVars.p_bKeep;
                }

                // Copy from SourcePath if available
                AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, !(AGPVars.p_bKeep), false);
                if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
                {
                    Project.ProjErr = "Get template folder failed. " + Project.ProjErr;
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                // The cache record is written when the template was unchanged or when the user
                // chose Overwrite. It is skipped only when the user chose Keep.
                if (!AGPVars.p_UserKeep)  // Write to cache if user not selected
                {
                    WriteCache("template", "template", sTemplate);
                    Project.GenCache.WriteCacheFile();
                }
                // Overwriting the template discards the generation-cache files with GenCacheExt
                // and their cache group, so outputs from the old template are not reused.
                if (!AGPVars.p_bKeep)
                {
                    // Delete current generation cache
                    DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, new List<string>());
                    Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
                }
            }
            AGPVars.STATUS.DispStatus("Loading control.xml...");
            // control.xml is loaded only after the template folder is final, because the merge
            // loop and the module copy below both read Project.Controls. ControlErrorCode 2
            // separates an invalid control file from other load failures.
            if (!(Project.LoadControls(AGPVars.TemplateFolder + @"\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true)))
            { // load control file
                if (Project.ControlErrorCode == 2)
                    Project.ProjErr = "Control file is invalid. Please check if you are using the correct template file.";
                else
                    Project.ProjErr = "Load control file failed. Please check if you are using the correct template file.";
                AGPVars.STATUS.CloseStatus();
                return 0;
            }

            // Prepare for generating extensions
            var objExtensionTypes = new Dictionary<string, string>();
            // Runs before the extension loops so that view-template extensions referenced by
            // fields are enabled, or added, in time to be copied and merged.
            SetupViewTemplates();  // View Templates

            // Process FusionCharts extension
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (ext.Name.ToLowerInvariant() == "fusioncharts")
                {
                    if (!ext.Enabled) // Changed to enabled
                        ext.Enabled = true;
                    ext.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile, false);
                    string sSourceExtFile = common.ProperFolderName(ext.Folder) + ext.XmlFile;
                    try
                    {
                        var objXml = new XmlDocument();
                        objXml.Load(sSourceExtFile);
                        var objElem = objXml.DocumentElement;
                        var objNodeFile = objElem.SelectSingleNode("//file");
                        string sFile = (objNodeFile != null) ? objNodeFile.InnerText : string.Empty;
                        if (sFile != ext.Template) // Data changed
                        {
                            DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, new List<string>());
                            Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
                            ext.Template = sFile;
                        }
                    }
                    catch
                    {
                        // Ignore error
                    }
                }
            }
            if (bGit) // Copy files from GitPath
            {
                // Copy template ext
                AGPVars.STATUS.DispStatus("Copying source files from git folder...");
                // Extensions are numbered from 1 to ExtensionCount inclusive. Only enabled ones
                // are refreshed from git.
                for (int i = 1; i <= Project.ExtensionCount; i++)
                {
                    AGPExtension ext = Project.ExtensionSeq(i);
                    if (ext.Enabled)
                    {
                        if (ext.IsViewTemplate)
                            ext.Folder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile);
                        else
                            ext.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile, false);
                        string sExtensionTemplateFile = ext.Template;
                        if (!string.IsNullOrEmpty(sExtensionTemplateFile))
                        {
                            // i1 is one past the last dot. For "x.zip", i1 is 2 and Substring(0,
                            // 1) gives "x". With no dot, LastIndexOf returns -1, i1 becomes 0, and
                            // the name is kept whole.
                            int i1 = sExtensionTemplateFile.LastIndexOf(".") + 1;
                            if (i1 > 0)
                                sExtensionTemplateFile = sExtensionTemplateFile.Substring(0, i1 - 1);
                            sExtensionTemplateFile = common.ProperFolderName(ext.Folder) + sExtensionTemplateFile;
                            string sExtension = ext.Name;
                            // The extension folder is resolved from the extension's folder plus
                            // the template name without its file extension, then refreshed from
                            // the git working copy the same way as the main template.
                            string sExtensionTemplate = GetTemplateFolder(sExtensionTemplateFile, sExtension, true, true, true, true);
                            if (string.IsNullOrEmpty(sExtensionTemplate))
                            {
                                Project.ProjErr = "Get extension (" + sExtension + ") folder failed. " + Project.ProjErr;
                                AGPVars.STATUS.CloseStatus();
                                return 0;
                            }
                            CopyGitSource(sGitCache, sExtensionTemplateFile, sExtensionTemplate);
                        }
                    }
                }
            }

            // Merge templates
            AGPVars.STATUS.DispStatus("Merging extensions...");
            // Merging runs after the git copy so that every merged folder already holds the
            // refreshed files. Extensions are merged in ExtensionSeq order.
            for (int i = 1; i <= Project.ExtensionCount; i++)
            {  // control file, make extension folders available
                AGPExtension ext = Project.ExtensionSeq(i);
                if (ext.Enabled)
                {
                    if (ext.IsViewTemplate)
                        ext.Folder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile);
                    else
                        ext.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile, false);

                    // Check extension data
                    bool bOK = true;
                    // View templates skip the type check, so several of them can be merged. For
                    // any other extension, a later one whose type was already seen is disabled and
                    // not merged, so the sequence order decides which one wins. An XML load error
                    // leaves bOK true, and that extension is still merged.
                    if (!ext.IsViewTemplate) {
                        string sSourceExtFile = common.ProperFolderName(ext.Folder) + ext.XmlFile;
                        try {
                            var objXml = new XmlDocument();
                            objXml.Load(sSourceExtFile);
                            string sExtType = common.GetNodeAtt(objXml.DocumentElement, "type");
                            if (objExtensionTypes.ContainsKey(sExtType))
                            {
                                ext.Enabled = false;
                                bOK = false;
                            }
                            else
                            {
                                objExtensionTypes.Add(sExtType, ext.Name);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (bOK) {
                        string sExtensionTemplateFile = ext.Template;
                        if (!string.IsNullOrEmpty(sExtensionTemplateFile))
                        {
                            sExtensionTemplateFile = common.ProperFolderName(ext.Folder) + sExtensionTemplateFile;
                            string sExtension = ext.Name;
                            string sExtensionTemplate = string.Empty;
                            if (bGit)
                            {
                                sExtensionTemplate = GetTemplateFolder(sExtensionTemplateFile, sExtension, true, true, true, true);
                            }
                            else
                            {
                                // Outside git mode, a positive CheckCache result makes
                                // GetTemplateFolder overwrite the extension folder. Zero or a
                                // negative result keeps the existing folder.
                                int nRes = CheckCache("extension", sExtension, sExtensionTemplateFile);
                                sExtensionTemplate = GetTemplateFolder(sExtensionTemplateFile, sExtension, true, true, (nRes > 0), false);
                            }
                            if (string.IsNullOrEmpty(sExtensionTemplate))
                            {
                                Project.ProjErr = "Get extension (" + sExtension + ") folder failed. " + Project.ProjErr;
                                AGPVars.STATUS.CloseStatus();
                                return 0;
                            }
                            MergeExtension(sExtensionTemplate, sExtension);  // Merge extension
                        }
                    }
                }
            }
            // The generate list is cleared before the test run so that BuildGenerateList starts
            // from an empty list.
            ClearGenerateList();
            AGPVars.SyscodeFileName = "syscode.js";
            // Loading syscode reports failure only through ProjErr, which is why ProjErr is
            // checked right afterwards. The same check also catches an error left by CopyGitSource
            // earlier.
            AGPVars.SyscodeFile = LoadSyscodeFile(AGPVars.SyscodeFileName);
            if (!string.IsNullOrEmpty(Project.ProjErr))
            {
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            AGPVars.STATUS.DispStatus("Validating project...");
            ValidateProject();  // Validate project
            if (!string.IsNullOrEmpty(Project.ProjErr))
            {
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            AGPVars.STATUS.DispStatus("Loading codebase file...");
            // The codebase is loaded only when the registry path points to an existing file;
            // otherwise this step is skipped without an error.
            var sCodeBase = common.LoadRegDefault("CodeBase");
            if (File.Exists(sCodeBase)) // Codebase file
                Project.CodeBase.Load(sCodeBase);
            AGPVars.STATUS.DispStatus("Validating language file...");
            Project.Language.ResetFiles();  // Initial language files
            // Multi-language projects use the comma-separated LanguageFiles list, and other
            // projects use DefaultLanguageFile alone. Each entry may be wrapped in double quotes,
            // which doublequote(sFile, 0) removes.
            string sLanguageFiles = Project.MultiLanguage ? Project.LanguageFiles : Project.DefaultLanguageFile;
            if (!string.IsNullOrEmpty(sLanguageFiles))
            {
                string[] arrFile = sLanguageFiles.Split(',');
                AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
                foreach (string sFile in arrFile)
                {
                    string sLanguageFile = AGPVars.doublequote(sFile, 0); // remove double quote
                    if (!Project.Language.Load(AGPVars.LanguageFolder + @"\" + sLanguageFile))
                    { // load language file
                        // nRes stays No when even the default language file fails to load, so the
                        // run aborts without asking. On Yes, the project is switched to single
                        // language with the default file, and the id list below is built from that
                        // file only.
                        DialogResult nRes = DialogResult.No;
                        string sLanguageDefault = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, "DefaultLanguageFile"); // Get default language file
                        if (Project.Language.Load(AGPVars.LanguageFolder + @"\" + sLanguageDefault))
                        {
                            if (Project.MultiLanguage)  // Multi lang proj
                                nRes = MessageBox.Show("Load language file '" + sLanguageFile + "' failed. Do you want to use the default language file to continue generation? The multi-language setting will be reset.", AGPVars.ProductDispName, MessageBoxButtons.YesNo);
                            else
                                nRes = MessageBox.Show("Load language file '" + sLanguageFile + "' failed. Do you want to use the default language file to continue generation?", AGPVars.ProductDispName, MessageBoxButtons.YesNo);
                        }
                        if (nRes != DialogResult.Yes)
                        {
                            Project.ProjErr = AGPVars.ProductDispName + ": Error in loading the language file '" + sLanguageFile + "'. Generation aborted.";
                            AGPVars.STATUS.CloseStatus();
                            return 0;
                        }
                        Project.MultiLanguage = false;
                        Project.ProjErr = string.Empty;
                        Project.DefaultLanguageFile = sLanguageDefault;
                        sLanguageFiles = sLanguageDefault;
                    }
                }
            }
            // This catches a project that has no language file at all, since the block above is
            // skipped when the list is empty.
            if(string.IsNullOrEmpty(sLanguageFiles))
            {
                Project.ProjErr = "No language file specified in project. Generation aborted.";
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            // The ids are joined in the same order as the files, so two files give two ids
            // separated by a single comma.
            string sLanguageIds = string.Empty;
            string[] arrLangFile = sLanguageFiles.Split(',');
            foreach(string sLangFile in arrLangFile)
            {
                if (!string.IsNullOrEmpty(sLanguageIds))
                    sLanguageIds += ",";
                sLanguageIds += Project.Language.GetFileId(sLangFile);
            }
            Project.LanguageIds = sLanguageIds;
            // Menu and sequence sorting happen before the JSON save and the test run, so both see
            // the sorted order.
            Project.SortMenu();  // Sort menu
            SortSeq();  // Sort data tables and controls if not already sorted
            Project.Filter.Load();  // Load filters

            string sGenCacheFolder = Project.GenCache.CacheFolder;
            // The project JSON is written into the generation cache folder under the script file
            // name with a "json" extension.
            string sJson = ScriptFileName(string.Empty, "json");  // ** change extension to json
            AGPVars.STATUS.DispStatus("Generating " + sJson + "...");
            sJson = common.ProperFolderName(sGenCacheFolder) + sJson;
            SaveToJsonFile(sJson);  // Save to JSON file
            AGPVars.STATUS.DispStatus("Copying modules...");
            // Controls are numbered from 1. For each function control except syscode, its
            // CtrlIFiles file is copied from its extension's current template folder into the
            // generation cache, overwriting any older copy. A missing source file is skipped
            // without an error.
            for (int i = 1; i <= Project.ControlCount; i++)
            { // control file, make extension folders available
                AGPControl ctrl = Project.ControlItem(i);
                if (ctrl.CtrlID != "syscode")
                {
                    if (ctrl.CtrlType == "function")
                    {
                        // Copy external file to gen_cache
                        if (!string.IsNullOrEmpty(ctrl.CtrlIFiles))
                        {
                            string sIFile = common.ProperFolderName(common.GetCurrentTemplateFolder(ctrl.CtrlExt)) + ctrl.CtrlIFiles;
                            if (File.Exists(sIFile))
                                File.Copy(sIFile, common.ProperFolderName(Project.GenCache.CacheFolder) + ctrl.CtrlIFiles, true);
                        }
                    }
                }
            }
            // Both lists are emptied so that entries from an earlier run do not carry over into
            // SetupNodeJsScript and the test run.
            objNodeJsScript.Clear();  // Clear NodeJs script list
            ExceptionFileList.Clear();  // Clear file name exception list
            SetupNodeJsScript();  // Prepare NodeJs script
            AGPVars.STATUS.DispStatus("Preparing generation list...");
            // During the test run the table loop stops at the first table after which the running
            // count is above zero. The result therefore shows whether anything needs generating
            // rather than giving a full tally.
            int nGenCount = GenerateScript(true); // Run test run
            AGPVars.STATUS.DispStatus("Building generation list...");
            BuildGenerateList();  // Build generation list
            // The commit is saved only in git mode and only after preparation succeeded. An abort
            // above leaves the old commit.txt in place, so the next run diffs against the same
            // commit.
            if (!string.IsNullOrEmpty(sGitCacheFile)) // Save if git loaded
                SaveGitCache(sGitCacheFile);
            AGPVars.STATUS.CloseStatus();
            Project.GenCache = null; // Clear cache
            return nGenCount;
        }

        // Load template file or default path
        private string LoadTemplateDefault(string sTemplate)
        {
            // When GitPath is set and a folder named after the template's base name exists under
            // its Template path, that folder is returned; otherwise the original template path is
            // returned unchanged.
            string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
            if (!string.IsNullOrEmpty(sGitPath))
            { // Load cur template from registry
                string sCurPath = common.LoadPathName(sGitPath, "Template");
                string sCurTemplate = common.GetFileNameWithoutExtension(sTemplate);
                sCurPath = common.ProperFolderName(sCurPath) + sCurTemplate;
                if (Directory.Exists(sCurPath)) // Path exists
                    return sCurPath;
            }
            return sTemplate;
        }

        // Load git cache
        private string LoadGitCache(string sGitCacheFile)
        {
            string sGitCache = string.Empty;
            if (File.Exists(sGitCacheFile))
            {
                string sLastCommit = File.ReadAllText(sGitCacheFile);
                // The saved file holds "git log -1" output, which begins with "commit" followed by
                // the hash. The regex takes the first such hash. A missing file or a failed match
                // gives an empty cache, which means a full copy.
                var match = Regex.Match(sLastCommit, @"\s*commit\s+(\w+)\s*", RegexOptions.IgnoreCase);
                if (match.Success)
                    sLastCommit = match.Groups[1].Value; // only take the first line
                else
                    sLastCommit = string.Empty;
                if (!string.IsNullOrEmpty(sLastCommit))
                { // previously loaded from git
                    string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
                    // "git diff --stat" against the saved commit lists the changed paths, and "git
                    // ls-files -o" lists files git does not track yet. Both commands run in
                    // GitPath.
                    string sCmd = @"git diff --stat " + sLastCommit;
                    sGitCache = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
                    if (string.IsNullOrEmpty(sGitCache))
                        sGitCache = "\r\n"; // if empty, just cache a cr/lf
                    sCmd = @"git ls-files -o"; // not yet committed files (new)
                    string sGitIndex = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
                    if (!string.IsNullOrEmpty(sGitIndex))
                        sGitCache += "\r\n" + sGitIndex + "\r\n";
                }
            }
            return sGitCache;
        }

        // Save git cache
        private void SaveGitCache(string sGitCacheFile)
        {
            // Any old file is removed, and then the current "git log -1" output is written, so the
            // next LoadGitCache diffs against the commit used for this run.
            if (File.Exists(sGitCacheFile))
                File.Delete(sGitCacheFile);
            string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
            string sCmd = @"git log -1";
            string sLastCommit = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
            SaveDataToFile(sGitCacheFile, sLastCommit, false);
        }

        // Copy Git source files
        private void CopyGitSource(string sGitCache, string sSourceFolder, string sDestFolder)
        {
            // A full copy is done when there is no git cache, or when the destination folder or
            // its control.xml is missing. A new or incomplete folder therefore always gets every
            // file.
            if (string.IsNullOrEmpty(sGitCache) || !Directory.Exists(sDestFolder)
                || !File.Exists(common.ProperFolderName(sDestFolder) + "control.xml"))
            { // Not using git cache
                CopyAllFilesAndFolders(sSourceFolder, sDestFolder, true); // copy from source folder
                return;
            }
            string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
            sGitPath = common.ProperFolderName(sGitPath);
            // sSourceFolder must start with GitPath, which ProperFolderName has ended with a
            // separator. The remainder is the repository-relative path, turned into forward
            // slashes to match git's output. A source path shorter than GitPath makes Substring
            // throw.
            string sSourcePath = sSourceFolder.Substring(sGitPath.Length);
            sSourcePath = sSourcePath.Replace("\\", "/");
            // Each match captures the text after the relative path up to the first '|' or CR. For
            // source "Templates/abc" and the line " Templates/abc/js/x.js | 3 ++", the capture
            // trims to "/js/x.js", which becomes "\js\x.js" and is appended to both folders.
            foreach (Match m in Regex.Matches(sGitCache, EscapeRegEx(sSourcePath) + @"([\s\S]*?)[\||\r]", RegexOptions.IgnoreCase))
            {
                string sFile = m.Groups[1].Value.Trim();
                sFile = sFile.Replace("/", "\\");
                string sSourceFile = sSourceFolder + sFile;
                string sDestFile = sDestFolder + sFile;
                // The destination file is deleted first, so a file that no longer exists in the
                // source is removed rather than kept stale. On any delete or copy error, ProjErr
                // is set and the remaining files are left unprocessed. GenCheck next checks
                // ProjErr after loading syscode.
                if (File.Exists(sDestFile)) // Delete the file in dest first
                {
                    try
                    {
                        File.Delete(sDestFile);
                    }
                    catch (Exception es)
                    {
                        Project.ProjErr = "Delete file " + sFile + " from GitPath failed. Error: " + es.Message;
                        return;
                    }
                }
                if (File.Exists(sSourceFile))
                { // Copy from git path
                    try
                    {
                        string sDestPath = common.GetFilePath(sDestFile);
                        if (!Directory.Exists(sDestPath))
                            common.ForceFolder(sDestPath);
                        File.Copy(sSourceFile, sDestFile, true);
                    }
                    catch (Exception es)
                    {
                        Project.ProjErr = "Copy file " + sFile + " to GitPath failed. Error: " + es.Message;
                        return;
                    }
                }
            }
        }

        // Escape RegEx pattern
        private string EscapeRegEx(string sPattern)
        {
            // Escaping makes the dots and other symbols in the folder path match literally inside
            // the CopyGitSource pattern.
            return Regex.Escape(sPattern);
        }

        // Setup view templates
        private void SetupViewTemplates() 
        {
            // Reset to disabled
            foreach(AGPExtension e in Project._Extensions) {
                // Every view-template extension is disabled first, so only those referenced by a
                // field in a generated table end up enabled again.
                if (e.IsViewTemplate)
                    e.Enabled = false;
            }
            foreach(AGPTable t in Project.DB._Tables)
            {
                if (t.TblGen)
                {
                    foreach(AGPField f in t._Fields)
                    {
                        if (!string.IsNullOrEmpty(f.FldViewTemplate))
                            SetupViewTemplate(f.FldViewTemplate);
                    }
                }
            }
        }

        // Setup view template
        private void SetupViewTemplate(string Template)
        {
            try
            {
                // FldViewTemplate holds JSON whose "id" names the extension. An existing extension
                // is enabled and flagged as a view template; an unknown id is added with
                // lower-cased "<id>.zip" and "<id>.xml". Invalid JSON or a missing "id", where the
                // null token throws on ToString, is swallowed and the field is skipped.
                JObject objTmpl = JObject.Parse(Template);
                string sExt = objTmpl["id"].ToString();
                if (!string.IsNullOrEmpty(sExt))
                {
                    if (Project.ExtensionExist(sExt))
                    {
                        Extensions.Item(sExt).Enabled = true;
                        Extensions.Item(sExt).IsViewTemplate = true;
                    }
                    else
                    {
                        string sZip = sExt.ToLowerInvariant() + ".zip";
                        string sXml = sExt.ToLowerInvariant() + ".xml";
                        AddViewTemplateExtension(sExt, sZip, sXml);
                    }
                }
            }
            catch
            {
            }
        }

        // Remove view templates
        private void RemoveViewTemplates()
        {
            // Names are collected first so that the extension collection is not changed while
            // foreach is walking it.
            var arrDelExt = new List<string>();
            foreach(AGPExtension e in Project._Extensions) {
                if (e.IsViewTemplate)
                    arrDelExt.Add(e.Name);
            }
            foreach(string Ext in arrDelExt)
                Project.DeleteExtension(Ext);
        }

        // Add folders for root folder, ext root and passed extension
        // IsExtension - True -> Generate extension (past IE extension), still use same folder
        //               False -> Generate template script, create new folders for this iteration
        private string AddFolder(string TemplateName, string ItemName, bool IsExtension)
        {
            // An extension call only works after a template-script call has set
            // ExtensionRootFolder; before that it returns an empty string. With RootFolder "C:\R",
            // TemplateName "abc" and ItemName "Script", this gives "C:\R\Templates\abc\Script". A
            // later extension call with ItemName "x" then gives "C:\R\Templates\abc\extensions\x".
            if (string.IsNullOrEmpty(TemplateName))
                return string.Empty;

            if (IsExtension)
            {
                if (!string.IsNullOrEmpty(AGPVars.ExtensionRootFolder)) // Already generated extension folders
                {
                    string sItemFolder = AGPVars.ExtensionRootFolder + @"\" + ItemName;
                    common.ForceFolder(sItemFolder);
                    return sItemFolder;
                }
            }
            else // Template Script
            {
                // A template-script call resets TemplateRootFolder and ExtensionRootFolder, so
                // later extension calls nest under the most recent template.
                AGPVars.TemplateRootFolder = AGPVars.RootFolder + @"\Templates\" + TemplateName;
                common.ForceFolder(AGPVars.TemplateRootFolder);
                AGPVars.ExtensionRootFolder = AGPVars.TemplateRootFolder + @"\extensions";
                common.ForceFolder(AGPVars.ExtensionRootFolder);
                string sItemFolder = AGPVars.TemplateRootFolder + @"\" + ItemName;
                common.ForceFolder(sItemFolder);
                return sItemFolder;
            }
            return string.Empty;
        }

        // Backup project (e.g. Project_Name(1))
        private void BackupProject(string projFile, string backupFolder, int maxCount)
        {
            try {
                if(File.Exists(projFile)) {
                    string statusMsg = "Back up project " + common.GetFileName(projFile);
                    AGPVars.STATUS.ShowStatus2(lhWnd, statusMsg);   // statusbar message
                    AGPVars.STATUS.DispStatus("Please wait...");
                    common.ForceFolder(backupFolder); // Make sure folder exist
                    string projFileName = common.GetFileNameWithoutExtension(projFile);
                    string projFileExt  = common.GetFileExtension(projFile);
                    // Finds the first free index. If "(1)" to "(3)" exist, the loop stops at 4,
                    // and the decrement makes index 3, the highest existing backup.
                    int index = 1;
                    string fileName = common.ProperFolderName(backupFolder) + BackupFileName(projFileName, projFileExt, index);
                    while(File.Exists(fileName)) {
                        index++;
                        fileName = common.ProperFolderName(backupFolder) + BackupFileName(projFileName, projFileExt, index);
                    }
                    index--;
                    // The loop counts down so that each backup is copied up before its own slot is
                    // overwritten. With maxCount 3, "(3)" is deleted, "(2)" goes to "(3)" and
                    // "(1)" to "(2)", and then the project becomes "(1)". With maxCount 1, every
                    // existing backup is deleted. Files after a gap in the numbering are never
                    // reached.
                    for(int i = index; i > 0; i--) {
                        fileName = common.ProperFolderName(backupFolder) + BackupFileName(projFileName, projFileExt, i);
                        if(i >= maxCount) {
                            if(File.Exists(fileName))
                                File.Delete(fileName);
                        }
                        else {
                            string toFileName = common.ProperFolderName(backupFolder) + BackupFileName(projFileName, projFileExt, i+1);
                            if(File.Exists(fileName))
                                File.Copy(fileName, toFileName, true);
                        }
                    }
                    fileName = common.ProperFolderName(backupFolder) + BackupFileName(projFileName, projFileExt, 1);
                    File.Copy(projFile, fileName, true);
                    AGPVars.STATUS.CloseStatus();
                }
            }
            catch(Exception ) { // Ignore file backup error
                // Any backup error is ignored so that it cannot stop the caller; only the status
                // window is closed.
                AGPVars.STATUS.CloseStatus();
            }
        }

        // Backup file name with index
        private string BackupFileName(string FileName, string FileExt, int Index)
        {
            // For instance ("Proj", "xml", 2) gives "Proj(2).xml", and an empty extension gives
            // "Proj(2)".
            return FileName + "(" + Index.ToString() + ")" + (string.IsNullOrEmpty(FileExt) ? string.Empty : "." + FileExt);
        }

        // Delete files (1 level only)
        private void DelFiles(string Folder, string Ext, List<string> ExceptionList)
        {
            String []arrFile;
            // Only the top level of Folder is searched. Exclusions are compared against the bare
            // file name with List.Contains, which is case-sensitive.
            arrFile = Directory.GetFiles(Folder, "*." + Ext);
            foreach(string f in arrFile)
            {
                string sFile = common.GetFileName(f);
                if (!ExceptionList.Contains(sFile))
                    File.Delete(f);
            }
        }

        // Generate scripts (for database)
        private int GenerateScript(bool testrun)
        {
            int GenCount = 0;
            // Project and table variables are loaded and the TblGen flags adjusted before
            // GetGenCount, so the progress total reflects which tables will actually be generated.
            CheckProjectID();
            LoadProjectVariables();
            AGPVars.gen_count_all = 0;

            // Validate tables
            foreach (AGPTable t in Project.DB._Tables)
            {
                // Dashboard and custom tables have their custom error cleared. A non-dashboard,
                // non-custom table with no fields, or a dashboard with no charts, is not
                // generated.
                if ((t.TblReportType == "dashboard" || t.TblReportType == "custom") && t.TblCustomError != string.Empty)
                    t.TblCustomError = string.Empty;  // Reset
                if (((t.TblReportType != "dashboard" && t.TblReportType != "custom" && t.FieldCount == 0) ||
                    (t.TblReportType == "dashboard" && t.ChartCount == 0)))
                    t.TblGen = false;  // no fields or no charts
                // A custom view or report that still has a custom error is dropped from
                // generation. Other table types keep generating, with the error and the custom SQL
                // cleared.
                if(!string.IsNullOrEmpty(t.TblCustomError)) {
                    if (t.TblType == "CUSTOMVIEW" || t.TblType == "REPORT")
                        t.TblGen = false;
                    else {
                        t.TblCustomError = string.Empty;
                        t.TblCustomSQL = string.Empty;
                    }
                }
                Project.DB.SetTableItem(t.TblName);
                LoadTableVariables(t);
            }
            AGPVars.gen_count_all = GetGenCount(); // Total progress bar count
            AGPVars.gen_count = 0;

            //
            // Generate scripts
            //
            bool bOK = true;

            // Generate database level file (e.g. lib.js)
            if(bOK) {
                // Database-level files come first, for the master database and then each linked
                // database, before the extension source files are copied.
                GenCount += GenDB(Project.DB, testrun); // master database
                foreach(AGPLinkDatabase db in Project.LinkDBs)
                    GenCount += GenDB(db, testrun); // generate link databases
                if(testrun) {
                    GenCount += CopySource(testrun, 0); // Test run (count)
                }
                else {
                    // The real run calls CopySource twice: first in test mode to get a count,
                    // which is then passed as the starting value to the real copy.
                    int nStartGenCount = CopySource(true, 0);
                    GenCount += CopySource(testrun, nStartGenCount); // Copy source files from extensions
                    ShowProgress(0);
                }
                // In a test run, errors are cleared so that counting can continue. In a real run,
                // an error or a cancel returns the count reached so far.
                if(!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) {
                    if(testrun)
                        Project.ProjErr = string.Empty; // Do not allow error in testrun
                    else
                        return GenCount;  // actual gen
                }
            }

            // Generate per table/file script
            for (int id = 1; id <= Project.DB.TableCount; id++)
            {
                AGPTable Tbl = Project.DB.TableSeq(id);
                // A table with system units gets its table script even when TblGen is false, but
                // its charts and fields are generated only when TblGen is true.
                if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits))
                {
                    Project.DB.SetTableSeq(id); // table unit
                    LoadTableVariables(Tbl);
                    GenCount += GenTableScript(Tbl, testrun);  // table script
                    if(testrun && GenCount > 0) { // Test run, exit if changes found
                        break;
                    }
                    if(!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
                        return GenCount;
                }
                if (Tbl.TblGen)
                {  // if has charts, generate chart script
                    for (int j = 1; j <= Tbl.ChartCount; j++)
                    {
                        AGPChart Cht = Tbl.ChartSeq(j);
                        bool bChart = false;
                        // A normal table generates only its own charts, those with no source table
                        // or chart. A dashboard generates charts that point at another table's
                        // chart: Cht is replaced by that source chart, and the source table
                        // becomes current. A missing source table or chart is skipped without an
                        // error.
                        if (Tbl.TblReportType != "dashboard")
                        {
                            if (Cht.ShowChart && string.IsNullOrEmpty(Cht.ChartSourceTable) && string.IsNullOrEmpty(Cht.ChartSourceChart))
                            {
                                Project.DB.SetTableItem(Tbl.TblName);
                                Tbl.SetChartItem(Cht.ChartName);
                                bChart = true;
                            }
                        }
                        else // Cross linking charts in a dashboard
                        {
                            if (Cht.ShowChart && !string.IsNullOrEmpty(Cht.ChartSourceTable) && !string.IsNullOrEmpty(Cht.ChartSourceChart))
                            {
                                if (Project.DB.TableExist(Cht.ChartSourceTable))
                                {
                                    Project.DB.SetTableItem(Cht.ChartSourceTable);
                                    AGPTable CtTbl = Project.DB.TableItem(Cht.ChartSourceTable);
                                    if (CtTbl.ChartExist(Cht.ChartSourceChart))
                                    {
                                        Cht = CtTbl.ChartItem(Cht.ChartSourceChart);
                                        CtTbl.SetChartItem(Cht.ChartName);
                                        bChart = true;
                                    }
                                }
                            }
                        }
                        if (bChart)
                        {
                            GenCount += GenChartScript(Cht, testrun); // chart script
                            if(!testrun && (!string.IsNullOrEmpty(Project.ProjErr)|| AGPVars.STATUS.StatusIsCancelled())) {
                                return GenCount;
                            }
                        }
                    }
                    for (int k = 1; k <= Tbl.FieldCount; k++)
                    {
                        AGPField f = Tbl.FieldSeq(k);
                        if (f.FldGenerate)
                        {
                            // The current table is set again before each field because chart
                            // generation may have switched it to a dashboard's source table.
                            Project.DB.SetTableSeq(id);
                            Tbl.SetFieldSeq(k);
                            GenCount += GenFieldScript(f, testrun);  // field script
                            if(!testrun && (!string.IsNullOrEmpty(Project.ProjErr)|| AGPVars.STATUS.StatusIsCancelled())) {
                                return GenCount;
                            }
                        }
                    }
                }
            }  // end of for

            //
            // Else...
            //
            if(bOK) {
                // The miscellaneous and other scripts run only after every table, chart and field
                // pass has finished. Each of these steps returns early in a real run on an error
                // or a cancel.
                GenCount += GenMisc(testrun);  // Generates miscellaneous scripts (i.e. scripts that require aggregated data)
                if(!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) {
                    return GenCount;
                }
                GenCount += GenOtherScript(testrun, "other,simple,system", true);  // Others not handled by table/DB level
                if(!testrun && (!string.IsNullOrEmpty(Project.ProjErr)|| AGPVars.STATUS.StatusIsCancelled())) {
                    return GenCount;
                }
            }
            return GenCount;
        }

        // Check to make sure all variable names unique
        private void CheckTblVar()
        {
            // lstV holds the database variable plus every table variable assigned so far. If two
            // tables are both "orders", the first keeps "orders" and the second becomes
            // "orders_1". A name is also bumped when it plus "_" plus any table or report control
            // id is already in lstV. nRn keeps counting across both checks.
            var lstV = new List<string>();
            var lstV1 = new List<string>();
            lstV.Add(Project.DB.DBVar);
            foreach (AGPTable Tbl in Project.DB._Tables)
            { // Table names + control ids
                if (Tbl.TblLoaded && (Tbl.TblGen || Tbl.TblSysGenUnits != string.Empty))
                {
                    int nRn = 0;
                    string sTblVar = Tbl.TblVar;
                    while (lstV.Exists(v => v == sTblVar))
                    {
                        nRn++;
                        sTblVar = Tbl.TblVar + "_" + nRn.ToString();
                    }
                    foreach (AGPControl ctrl in Project.Controls)
                    {
                        if (ctrl.CtrlType == "table" || ctrl.CtrlType == "report")
                        {
                            while (lstV.Exists(v => v == (sTblVar + "_" + ctrl.CtrlID) || v == sTblVar))
                            {
                                nRn++;
                                sTblVar = Tbl.TblVar + "_" + nRn.ToString();
                            }
                        }
                    }
                    if (sTblVar != Tbl.TblVar)
                        Tbl.TblVar = sTblVar;
                    lstV.Add(Tbl.TblVar);
                }
            }
            foreach (AGPTable Tbl in Project.DB._Tables)
            { // Make sure all chart var unique per table
                // Chart variables must be unique within each table. lstV1 is reset for every
                // table, and nRn is shared by that table's charts and fields.
                if (Tbl.TblLoaded && (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)))
                {
                    int nRn = 0;
                    lstV1.Clear();
                    foreach (AGPChart Cht in Tbl._Charts)
                    {
                        string sChtVar = Cht.ChartVar;
                        while (lstV1.Exists(v => v == sChtVar))  // should be unique already but just to make sure
                        {
                            nRn++;
                            sChtVar = Cht.ChartVar + "_" + nRn.ToString();
                        }
                        if (sChtVar != Cht.ChartVar)
                            Cht.ChartVar = sChtVar;
                        lstV1.Add(Cht.ChartVar);
                    }
                    // Make sure FldVar and FldParm unique in the page scope
                    foreach (AGPField Fld in Tbl._Fields)
                    {
                        string sFldParm = Fld.FldParm;
                        // When a field's FldParm matches a name in lstV1 or lstV, FldVar is set to
                        // "x_" followed by the numbered variant. FldParm itself is not changed.
                        while (lstV1.Exists(v => v == sFldParm) || lstV.Exists(v => v == sFldParm))
                        {
                            nRn++;
                            sFldParm = Fld.FldParm + "_" + nRn.ToString();
                        }
                        if (sFldParm != Fld.FldParm)
                            Fld.FldVar = "x_" + sFldParm;
                        lstV1.Add(Fld.FldParm);
                    }
                }
            }
        }

        // Generate table unit?
        private bool GenTableUnit(AGPTable Tbl, string sId, string sType, string sCond)
        {
            // A unit is on when TblGen is set or when sId appears in the comma-separated
            // TblSysGenUnits list. Matching is exact, with no trimming: "list,view" matches "view"
            // but not " view".
            bool bGen = Tbl.TblGen;
            if (!string.IsNullOrEmpty(Tbl.TblSysGenUnits))
            {
                var arrId = Tbl.TblSysGenUnits.Split(',');
                foreach(var sId1 in arrId)
                {
                    if(sId1 == sId) // found in system gen units
                    {
                        bGen = true;
                        break;
                    }
                }
            }
            if (bGen) 
            {
                // A unit of type "table" applies only to TABLE, VIEW, CUSTOMVIEW and LINKTABLE
                // tables, and a unit of type "report" only to REPORT tables. Any other sType gives
                // false.
                if (sType == "table" && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "LINKTABLE"))
                    bGen = true;
                else if (sType == "report" && Tbl.TblType == "REPORT")
                    bGen = true;
                else
                    bGen = false;
            }
            if (bGen)
            {
                // The table is made current before CheckCond so that the condition is evaluated
                // against this table.
                Project.DB.SetTableItem(Tbl.TblName);
                bGen = CheckCond(sCond, null);
            }
            return bGen;
        }

    }

}
