/*
 * Turns the loaded project into a Node.js generation run. GenScript checks the database, resolves
 * the template folder, reconciles enabled extensions with a per-template cache, loads and
 * version-checks the control definitions, merges extensions and writes the project JSON into the
 * cache folder before creating output folders and generating. SetupNodeJsScript emits the lines of
 * an entry script that loads that JSON and requires system code, function controls and user code
 * by paths relative to the cache folder. RunTempScript launches node on the cached JSON with an
 * optional function id, and RunScriptFunction reads back the text file such a run leaves.
 * CreateSyscodeFile and CreateSyscodeScript assemble a system code module from parsed template
 * sources. Project.GenCache is created at the start of GenScript and set to null at its end, so
 * members that read its CacheFolder depend on it being set.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using ewconvert;
using System.Linq;
using LibGit2Sharp;
using Esprima;

namespace ProjectGeneration
{
    public partial class ProjectGenerator
    {

        /// <summary>
        /// Returns the path of the generated project JSON, or an empty string when generation
        /// stops. Cancellation exits return empty without setting Project.ProjErr, while the other
        /// aborts shown here set it first.
        /// </summary>
        public string GenScript()
        {
            // Both database checks run before ProjErr is cleared below, so the message they set is
            // not wiped before the caller reads it.
            if (Project.DB == null)
            {
                Project.ProjErr = "Database not loaded. Generation aborted.";
                return string.Empty;
            }
            if (Project.DB.TableCount <= 0)
            {
                Project.ProjErr = "No tables found in the Database. Generation aborted.";
                return string.Empty;
            }

            AGPVars.STATUS.SendMessage("Initializing generation...\r\n");

            Project.Cancelled = false;
            // ProjErr is cleared here so that the check after ForceFolder and the final return
            // only react to errors raised during this run.
            Project.ProjErr = string.Empty;

            // A git source changes several later choices: the template path is used directly as
            // the folder, CheckCache is skipped for extensions, and extension sources are checked
            // as directories rather than files.
            bool isGitSource = common.UseGitSource();

            string sTemplateFile = LoadTemplateDefault(Project.Template);

            // check template cache group
            string CacheTemplate = common.GetFileNameWithoutExtension(sTemplateFile);
            // Any cache object left from an earlier run is replaced by one keyed on the template
            // file name without its extension.
            if (Project.GenCache != null) Project.GenCache = null;
            Project.GenCache = new AGPCache(CacheTemplate);

            if (isGitSource)
            {
                AGPVars.TemplateFolder = sTemplateFile;
            }
            else
            {
                AGPVars.TemplateFolder = GetTemplateFolder(sTemplateFile, "template", false, true, !AGPVars.p_bKeep, isGitSource);
            }
            // Either branch can leave an empty folder, and that case stops generation here.
            if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
            {
                Project.ProjErr = "Create script folder for " + sTemplateFile + " failed. Delete template cache and try again.";
                return string.Empty;
            }

            int check;

            // update_cache becomes true when an extension is missing, when its extension cache no
            // longer matches, or when the cached set of extension names differs; it forces the
            // cache to be cleared and refilled further down.
            bool update_cache = false;

            int iCacheCheck;
            // Deletions are collected here and done only after the loop over Project._Extensions
            // has finished.
            var lstDelCacheExt = new List<string>();

            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            // if extension is enabled, ensure cache is updated
            AGPVars.STATUS.SendMessage("Checking extension files...\r\n");
            foreach (AGPExtension ext in Project._Extensions)
            {
                iCacheCheck = 0;
                if (ext.Enabled == true)
                {
                    // The folder depends on the extension kind: view template, edit template, or
                    // ordinary extension.
                    if (ext.IsViewTemplate)
                    {
                        ext.Folder = common.GetCustomViewTagFolder(ext.XmlFile);
                    }
                    else if (ext.IsEditTemplate)
                    {
                        ext.Folder = common.GetCustomEditTagFolder(ext.XmlFile);
                    }
                    else
                    {
                        ext.Folder = common.GetExtensionFolder(ext.XmlFile, false);
                    }
                    var sName = ext.Name;
                    if (!string.IsNullOrEmpty(ext.Template))
                    {
                        string sExtTemplateFile = common.CombinePath(ext.Folder, ext.Template);
                        if(isGitSource)
                        {
                            // With a git source iCacheCheck stays 0, so only CheckExtensionCache
                            // below decides whether the cache needs updating.
                            iCacheCheck = 0;
                        }
                        else { iCacheCheck = CheckCache("extension", sName, sExtTemplateFile); }
                        // A negative result from CheckCache means the extension's source was not
                        // found. The answer is the zero-based index of the chosen button in
                        // "Delete,Ignore,Cancel", so 0 is Delete and 2 is Cancel. Both Delete and
                        // Ignore disable the extension and force a cache rebuild.
                        if (iCacheCheck < 0) // extension not found
                        {
                            AGPVars.ExtensionName = sName;
                            check = AGPVars.STATUS.ShowStatus3("Extension " + sName + " not found", "Do you want to delete/ignore the extension or cancel generation?", "Delete,Ignore,Cancel");
                            if (check == 2) // cancel
                            {
                                Project.ProjErr = "Error in loading the '" + sName + "' extension. Generation aborted.";
                                return string.Empty;
                            }
                            else
                            {
                                if (check == 0) // delete
                                {
                                    lstDelCacheExt.Add(sName);
                                }
                                ext.Enabled = false;
                                update_cache = true;
                            }
                        }

                        // This also covers the git case, where iCacheCheck is always 0.
                        if (iCacheCheck >= 0)
                        {
                            if (!CheckExtensionCache(sName)) update_cache = true;
                        }
                    }
                }
            }
            foreach (var del_ext in lstDelCacheExt)
                Project.DeleteExtension(del_ext);

            // check cache for deleted extensions
            var lstCheck = new List<string>();
            // lstCheck holds the names that are still enabled and have a template after the
            // deletions and disabling above. If the cached "extension" group no longer matches
            // this list, for example because an extension was removed since the last run, the
            // whole group is dropped and rebuilt.
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (ext.Enabled == true && !string.IsNullOrEmpty(ext.Template))
                    lstCheck.Add(ext.Name);
            }

            if (!Project.GenCache.MatchCacheGroup("extension", lstCheck))
            {
                Project.GenCache.DeleteCacheGroup("extension");
                update_cache = true;
            }

            // if ProjAppUpgrade exists, read appcompatibility attribute
            var sAP = Project.AppRelatedProject;
            // Only the major part of the root Version attribute is kept, so "3.1" gives
            // AppCompatVersion 3. Any load or parse failure is swallowed and leaves
            // AppCompatVersion as it was.
            if (!string.IsNullOrEmpty(sAP) && File.Exists(sAP))
            {
                if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
                AGPVars.STATUS.SendMessage("Validating related project file...\r\n");
                try
                {
                    XmlDocument xdApp = new XmlDocument();
                    xdApp.Load(sAP);
                    XmlElement xeApp = xdApp.DocumentElement;
                    var sAPVer = common.GetNodeAtt(xeApp, "Version");
                    if (!string.IsNullOrEmpty(sAPVer))
                        Project.AppCompatVersion = Convert.ToInt32(sAPVer.Split('.')[0]);
                }
                catch { }
            }

            SaveControlList();

            SetDefaultLogo();

            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            bool load_ctrl_error = false;

            // Fills Project.Controls and Project.ControlFileMetaData from control.xml in the
            // template folder. The "version" entry read next comes from that metadata. A failure
            // returns empty without this method setting ProjErr.
            if (!Project.LoadControls(AGPVars.TemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true)) { return string.Empty; }

            // check template version
            check = CheckVersion(Project.ControlFileMetaData["version"], AGPVars.TemplateVersion);
            // A CheckVersion result of 2 means the template is newer than the software, and any
            // negative result means it is older than the minimum. Other values let generation go
            // on.
            if (check == 2)
            {
                Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") newer than software version (" + AGPVars.ProductFullVersion + "). Generation aborted.";
                return string.Empty;
            }
            if (check <= -1)
            {
                Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") older than minimum required (" + AGPVars.TemplateVersion + "). Generation aborted.";
                return string.Empty;
            }

            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            // load codebase file
            AGPVars.STATUS.SendMessage("Loading codebase file...\r\n");
            string sCodeBaseFile = common.LoadRegDefault("CodeBase");

            // The codebase file is loaded only when the path stored as the "CodeBase" default
            // exists.
            if (File.Exists(sCodeBaseFile)) Project.CodeBase.Load(sCodeBaseFile);

            // The outer block runs when cached files are not kept or an update is needed. Files
            // are deleted only when an update is needed, or when not keeping with a non-git
            // source. With a git source, p_bKeep false and no update, nothing is deleted or
            // copied. DelFiles receives ExceptionFileList, so the names that SetupNodeJsScript
            // adds to it are passed along as exceptions.
            if (!AGPVars.p_bKeep || update_cache || load_ctrl_error)
            {
                if ((update_cache || load_ctrl_error || (!AGPVars.p_bKeep && !isGitSource)))
                {
                    // delete all files in cache
                    if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
                    DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, ExceptionFileList);
                    Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
                }
                if (update_cache)
                {
                    if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
                    // copy all enabled extensions to cache
                    foreach (AGPExtension ext in Project._Extensions)
                    {
                        if (ext.Enabled == true)
                        {
                            var sName = ext.Name;
                            var sTemplate = ext.Template;
                            if (!string.IsNullOrEmpty(sTemplate))
                            {
                                bool bSourceExist = false;
                                sTemplate = common.CombinePath(ext.Folder, ext.Template);
                                if (isGitSource)
                                {
                                    // For a git source the template path loses everything from its
                                    // last dot and must exist as a directory, so "Folder\name.ext"
                                    // is checked as the directory "Folder\name".
                                    int d = sTemplate.LastIndexOf(".");
                                    if (d >= 0) sTemplate = sTemplate.Substring(0, d);
                                    bSourceExist = Directory.Exists(sTemplate);
                                }
                                else
                                {
                                    bSourceExist = File.Exists(sTemplate);
                                }
                                if (bSourceExist)
                                {
                                    // WriteCache is only called for a non-git source, while
                                    // WriteExtensionCache runs for every extension whose source
                                    // exists.
                                    if (!isGitSource)
                                        WriteCache("extension", sName, sTemplate);
                                    WriteExtensionCache(sName);
                                }
                            }
                        }
                    }
                }
            }

            // The language code substituted for "*" in the control patterns below is always "cs".
            string strLang = "cs";

            // replace "*" with cs
            // A "*" in a control's file patterns stands for the language, so "*.xml" becomes
            // "cs.xml". Controls of type "copy" keep their patterns unchanged.
            foreach (AGPControl oCtrl in Project.Controls)
            {
                if (oCtrl.CtrlType != "copy")
                {
                    oCtrl.CtrlOExt = oCtrl.CtrlOExt.Replace("*", strLang);
                    oCtrl.CtrlIFiles = oCtrl.CtrlIFiles.Replace("*", strLang);
                    oCtrl.CtrlTagExt = oCtrl.CtrlTagExt.Replace("*", strLang);
                    foreach (AGPSession oSess in oCtrl.SessionList)
                        oSess.SessIFile = oSess.SessIFile.Replace("*", strLang);
                }
            }

            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
            AGPVars.STATUS.SendMessage("Checking master/detail relationship...\r\n");
            // check master/detail sequence
            Project.CheckMasterDetailSequence();

            // prepare destination folders
            common.ForceFolder(Project.Destination);
            // ProjErr is checked after ForceFolder, so an error recorded by the master/detail
            // check or the folder step stops generation here.
            if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            // merge enabled extension files into main template
            AGPVars.STATUS.SendMessage("Merging extensions...\r\n");
            // A failed merge disables the extension and removes its cache entry. Its name is
            // collected so that a single prompt can cover all failures.
            bool NoErrors = true;
            List<string> extList = new List<string>();
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (ext.Enabled == true)
                {
                    if (!string.IsNullOrEmpty(ext.Template))
                    {
                        var sName = ext.Name;
                        var sSourceFile = common.CombinePath(ext.Folder, ext.XmlFile);
                        if (!MergeExtension(sSourceFile, sName))
                        {
                            ext.Enabled = false;
                            Project.GenCache.DeleteCache("extension", sName);
                            extList.Add(sName);
                            NoErrors = false;
                        }
                    }
                }
            }

            if (!NoErrors)
            {
                check = AGPVars.STATUS.ShowStatus3("Error in loading extensions", "Extensions " + string.Join(", ", extList) + " are disabled due to error in loading the extensions. Do you want to continue generation?", "Yes,No");
                // Only answer 0 ("Yes") continues. Any other answer writes the cache file, clears
                // GenCache and aborts.
                if (check != 0)
                {
                    Project.ProjErr = "Error in loading extensions. Generation aborted.";
                    Project.GenCache.WriteCacheFile();
                    Project.GenCache = null;
                    return string.Empty;
                }
            }

            var sCacheFolder = Project.GenCache.CacheFolder;
            // create all files
            var sNewFile = ScriptFileName(string.Empty, "json");
            AGPVars.STATUS.DispStatus("Generating " + sNewFile + "...");
            var sFile = common.CombinePath(sCacheFolder, sNewFile);
            SaveToJsonFile(sFile);

            // write group cache to file

            Project.GenCache.WriteCacheFile();

            CreateOutputFolders();
            GenerateScript(false);
            // GenerateScript can still record an error, so the returned path depends on ProjErr
            // after it runs.
            Project.GenCache = null;

            return string.IsNullOrEmpty(Project.ProjErr) ? sFile : string.Empty;
        }

        /// <summary>
        /// Appends the entry script lines to objNodeJsScript in order: the project JSON, global
        /// paths and objects, the system module, function controls, then user code. Files that are
        /// required by a path relative to the cache folder are added to ExceptionFileList once
        /// each.
        /// </summary>
        internal void SetupNodeJsScript()
        {
            bool nodeFsWriteSync = GetVBoolean("NodeWriteFileSync");

            gen_file_count = 0;

            objNodeJsScript.Add("// Project json\r\n");
            objNodeJsScript.Add("let json = require('./" + ScriptFileName(string.Empty, "json") + "');\r\n");

            objNodeJsScript.Add("// Set up global objects\r\n");

            // The path goes into a double-quoted JavaScript string, so it is written through
            // JsEncode2.
            objNodeJsScript.Add("global.InstallPath = \"" + AGPVars.JsEncode2(common.GetInstallPath()) + "\";\r\n");

            if(common.UseGitSource())
            {
                objNodeJsScript.Add("global.GitPath = \"" + AGPVars.JsEncode2(common.GetGitPath()) + "\";\r\n");
            }


            objNodeJsScript.Add("global.PROJ = json;\r\n");
            objNodeJsScript.Add("global.DB = PROJ.DB;\r\n");

            objNodeJsScript.Add("global.CONTROLS = json.Controls;\r\n");
            objNodeJsScript.Add("// System module\r\n");
            // An empty SyscodeFileName, which is the state LoadSyscodeFile leaves when it falls
            // back to the installed module, makes the script require the system module from the
            // install path. Otherwise the local file in the cache folder is required.
            if (string.IsNullOrEmpty(AGPVars.SyscodeFileName))
            {
                objNodeJsScript.Add("require(global.InstallPath + '" + AGPVars.JsEncode(AGPVars.SyscodeFile) + "');\r\n");
            }
            else
            {
                objNodeJsScript.Add("require('./" + AGPVars.SyscodeFileName + "');\r\n");
                if (!ExceptionFileList.Contains(AGPVars.SyscodeFileName))
                    ExceptionFileList.Add(AGPVars.SyscodeFileName);
            }



            // Controls are indexed from 1 to ControlCount. Every "function" control except
            // "syscode" that has input files becomes a global named by its ID. For example, ID
            // "helpers" with CtrlIFiles "helpers.js" gives global.helpers =
            // require('./helpers.js').
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                var oCtrl = Project.ControlItem(i);
                if (oCtrl.CtrlID != "syscode" && oCtrl.CtrlType == "function")
                {
                    if (!string.IsNullOrEmpty(oCtrl.CtrlIFiles))
                    {
                        objNodeJsScript.Add("global." + oCtrl.CtrlID + " = require('./" + oCtrl.CtrlIFiles + "');\r\n");
                        if (!ExceptionFileList.Contains(oCtrl.CtrlIFiles))
                            ExceptionFileList.Add(oCtrl.CtrlIFiles);
                    }
                }
            }

            // usercode
            var sUserCodeFile = common.LoadRegDefault("UserCode");
            if (!string.IsNullOrEmpty(sUserCodeFile))
            {
                var ucScriptFile = common.GetFileName(sUserCodeFile);
                if (!ExceptionFileList.Contains(ucScriptFile))
                    ExceptionFileList.Add(ucScriptFile);
                // The user code file is copied into the cache folder, overwriting any earlier
                // copy, so that the relative require resolves. This step reads Project.GenCache,
                // so it must be set when this method runs.
                var destFile = common.CombinePath(Project.GenCache.CacheFolder, ucScriptFile);
                File.Copy(sUserCodeFile, destFile, true);
                objNodeJsScript.Add("global.usercode = require('./" + ucScriptFile + "');\r\n");
            }
        }

        /// <summary>
        /// Builds the lower-cased ProjVar, then "_" and the key with dots turned into underscores
        /// if a key is given, then the extension. For example, ProjVar "Demo", key "a.b" and ext
        /// "txt" give "demo_a_b.txt".
        /// </summary>
        internal string ScriptFileName(string sKey = "", string sExt = "js")
        {
            return Project.ProjVar.ToLowerInvariant() +
                (string.IsNullOrEmpty(sKey) ? string.Empty : ("_" + sKey.Replace(".", "_"))) +
                "." + sExt;
        }

        /// <summary>
        /// Runs a global function of the cached script set (for example a syscode function) and
        /// returns its text, which the Node.js module writes to the cache folder as
        /// ScriptFileName(sName, "txt").
        /// </summary>
        public string RunScriptFunction(string sName)
        {
            // This path uses the same app-data, template and "cache" layout as the JSON path in
            // RunTempScript. Deleting the file first means stale text from an earlier run is never
            // returned when node writes nothing.
            var outFile = Path.Combine(AGPVars.AppDataFolder, common.GetFileNameWithoutExtension(Project.Template), "cache", ScriptFileName(sName, "txt"));
            if (File.Exists(outFile)) File.Delete(outFile);
            RunTempScript(sName);
            return File.Exists(outFile) ? File.ReadAllText(outFile) : string.Empty;
        }

        /// <summary>
        /// Runs the script on the cached project JSON without a function id.
        /// </summary>
        public void RunCacheScript()
        {
            RunTempScript("");
        }

        private void RunTempScript(string id = "")
        {
            var AppName = AGPVars.ProductName.ToLowerInvariant();
            var ProjName = common.GetFileNameWithoutExtension(Project.Template);
            var appScriptFile = AppName + ".js";
            // A git source runs syscode\functions.js from the git path. Otherwise the product's
            // module under the install path's node\node_modules is run. Both are given the project
            // JSON from the cache folder as the argument, then the id of a function to run, if any.
            if(common.UseGitSource())
            {
                appScriptFile = Path.Combine(common.GetGitPath(), "syscode", "functions.js");
            }
            else
            {
                appScriptFile = Path.Combine(new string[] { common.GetInstallPath(), "node", "node_modules", AppName, appScriptFile });
            }

            var ProjScriptFile = Path.Combine(AGPVars.AppDataFolder, ProjName, "cache", ScriptFileName(string.Empty, "json"));
            // The working directory is the "node" subfolder of either the git path or the install
            // path. The command has the form node "script" "json path", with the quoted id
            // appended only when one is given.
            var wdir = (common.UseGitSource() ? common.GetGitPath() : common.GetInstallPath()) + "\\node";
            var cmd = "node " + "\"" + appScriptFile + "\"" + " \"" + ProjScriptFile + "\"" + (string.IsNullOrEmpty(id) ? string.Empty : " \"" + id + "\"");
            AGPVars.STATUS.ExecuteSend(cmd, wdir);
        }

        /// <summary>
        /// Returns the path of the system code file built in the cache folder. If building fails
        /// and ProjErr is set, it returns empty. If building fails without an error, it falls back
        /// to the installed module: it returns the path relative to the install path and clears
        /// SyscodeFileName, so SetupNodeJsScript requires the module from InstallPath.
        /// </summary>
        private string LoadSyscodeFile(string sSyscodeFileName)
        {
            string SyscodeFile = common.CombinePath(Project.GenCache.CacheFolder, sSyscodeFileName);

            if (CreateSyscodeFile(SyscodeFile, false))
                return SyscodeFile;

            if (!string.IsNullOrEmpty(Project.ProjErr))
            {
                return string.Empty;
            }
            string p = "\\node\\node_modules\\" + AGPVars.ProductName.ToLowerInvariant() + "\\" + AGPVars.ProductName.ToLowerInvariant() + ".js";
            if (File.Exists(common.GetInstallPath() + p))
            {
                AGPVars.SyscodeFileName = string.Empty;
                return p;
            }
            Project.ProjErr = "Load node module " + AGPVars.ProductName.ToLowerInvariant() + ".js failed. Please check.";
            return string.Empty;
        }


        /// <summary>
        /// Reads the source folder from the "syscode" default. IsBatch defaults to true, which
        /// always rebuilds and skips the cache bookkeeping.
        /// </summary>
        public bool CreateSyscodeFile(string SyscodeFile, bool IsBatch = true)
        {
            string sSyscode = common.LoadRegDefault("syscode");
            return CreateSyscodeFile(SyscodeFile, IsBatch, sSyscode, "syscode");
        }

        private bool CreateSyscodeFile(string SyscodeFile, bool IsBatch, string SysFileFolder, string Module)
        {
            var controlFile = string.Empty;
            var prefixFile = string.Empty;
            var suffixFile = string.Empty;

            // A source folder is used only if it holds all three of syscode.xml, syscodeprefix.js
            // and syscodesuffix.js. Otherwise the three paths come from HKCU settings, and with no
            // control file there the method returns false without setting ProjErr.
            if (!string.IsNullOrEmpty(SysFileFolder))
            {
                controlFile = common.CombinePath(SysFileFolder, "syscode.xml");
                prefixFile = common.CombinePath(SysFileFolder, "syscodeprefix.js");
                suffixFile = common.CombinePath(SysFileFolder, "syscodesuffix.js");
                if (!File.Exists(controlFile) || !File.Exists(prefixFile) || !File.Exists(suffixFile))
                    controlFile = string.Empty;
            }

            if (string.IsNullOrEmpty(controlFile))
            {
                controlFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODE");
                prefixFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODEPREFIX");
                suffixFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODESUFFIX");
            }

            if (string.IsNullOrEmpty(controlFile)) return false;

            try
            {
                if (!IsBatch) AGPVars.STATUS.DispStatus("Checking " + Module + ".js...");

                XmlDocument xdSyslist = new XmlDocument();
                xdSyslist.Load(controlFile);
                string sScriptPrefix = string.IsNullOrEmpty(prefixFile) ? string.Empty : common.LoadFile(prefixFile);
                string sScriptSuffix = string.IsNullOrEmpty(suffixFile) ? string.Empty : common.LoadFile(suffixFile);
                string sSysFolder = common.GetFilePath(controlFile);
                string sNewSrc = string.Empty;
                string script_insert = string.Empty;
                XmlNode xnRoot = xdSyslist.DocumentElement;

                // bNewFile starts true only when the target file is missing. Batch mode, or any
                // listed source whose file cache check fails, also forces a rebuild. Every source
                // is still loaded and parsed even when no rebuild follows, so a parse error in any
                // of them is reported.
                bool bNewFile = !File.Exists(SyscodeFile);

                XmlNodeList xnFiles = xnRoot.SelectNodes("file");
                foreach (XmlNode xnFile in xnFiles)
                {
                    string scr_file = common.GetNodeAtt(xnFile, "value");
                    if (!string.IsNullOrEmpty(scr_file))
                    {
                        var sFunc = string.Empty;
                        var sParm = string.Empty;
                        var scr_path = common.CombinePath(sSysFolder, scr_file);
                        // The else branch calls CheckSyscodeFileCache only outside batch mode, so
                        // batch runs never consult the file cache.
                        if (IsBatch) bNewFile = true;
                        else if (!CheckSyscodeFileCache(scr_file, sSysFolder, Module))
                            bNewFile = true;

                        var scr_raw = common.LoadFile(scr_path);
                        bool bIsFunction = common.GetNodeAtt(xnFile, "function") == "1";
                        if (bIsFunction)
                        {
                            sFunc = common.GetNodeAtt(xnFile, "id").Trim();
                            sParm = common.GetNodeAtt(xnFile, "parm").Trim();
                        }
                        bool bIsOverride = common.GetNodeAtt(xnFile, "override") == "1";
                        bool bIsMultiline = common.GetNodeAtt(xnFile, "multiline") == "1";
                        bool bIsIndent = common.GetNodeAtt(xnFile, "indent") == "1";

                        var scr_src = CreateSyscodeScript(scr_raw, bIsMultiline, bIsIndent, sFunc);

                        var sScriptFunctionPrefix = string.Empty;
                        var sScriptFunctionSuffix = string.Empty;
                        // An entry with function="1" is wrapped as "global.<id> = function(<parm>)
                        // {" plus the prefix and closed with the suffix and "}". Both
                        // "<name>"/"{FunctionName}" and "<parm>"/"{Parameter}" are replaced in the
                        // prefix and suffix, so id "getX" with parm "a" yields global.getX =
                        // function(a) {.
                        if (bIsFunction)
                        {
                            sScriptFunctionPrefix = sScriptPrefix.Replace("<name>", sFunc).Replace("{FunctionName}", sFunc);
                            sScriptFunctionPrefix = sScriptFunctionPrefix.Replace("<parm>", sParm).Replace("{Parameter}", sParm);
                            sScriptFunctionPrefix = "\r\n// " + sFunc + "\r\nglobal." + sFunc + " = function(" + sParm + ") {\r\n" +
                                sScriptFunctionPrefix + "\r\n";
                            sScriptFunctionSuffix = sScriptSuffix.Replace("<name>", sFunc).Replace("{FunctionName}", sFunc);
                            sScriptFunctionSuffix = sScriptFunctionSuffix.Replace("<parm>", sParm).Replace("{Parameter}", sParm);
                            sScriptFunctionSuffix = sScriptFunctionSuffix + "\r\n}";
                            // Without override, the suffix text from "// Fire event for User Code"
                            // through "return args.code;" becomes "return ewOut;". The [\s\S]* is
                            // greedy, so the match runs to the last "return args.code;".
                            if (!bIsOverride)
                                sScriptFunctionSuffix = System.Text.RegularExpressions.Regex.Replace(sScriptFunctionSuffix,
                                    @"// Fire event for User Code[\s\S]*return args.code;", "return ewOut;");
                        }

                        scr_src = sScriptFunctionPrefix + scr_src + sScriptFunctionSuffix;

                        // ProjErr here comes from parsing in CreateSyscodeScript. The message is
                        // prefixed with the source file name, and the partial source plus the
                        // message is written beside SyscodeFile under that source name before
                        // returning false.
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                        {
                            Project.ProjErr = scr_file + ": " + Project.ProjErr;
                            scr_src = scr_src + "\r\n" + Project.ProjErr;
                            File.WriteAllText(common.CombinePath(common.GetFilePath(SyscodeFile), scr_file), scr_src);
                            return false;
                        }

                        // Function wrappers collect in script_insert and plain code in sNewSrc.
                        // The written file puts all plain code before all functions.
                        if (bIsFunction)
                        {
                            script_insert = script_insert + "\r\n" + scr_src;
                        }
                        else
                        {
                            sNewSrc = sNewSrc + scr_src;
                        }
                    }

                }

                // When nothing changed and the target exists, the existing file is kept unchanged.
                if (!bNewFile)
                {
                    return true;
                }

                // The registry fallback can leave the prefix or suffix path empty. In that case
                // nothing is written and the missing-file error is set.
                if (!string.IsNullOrEmpty(prefixFile) && !string.IsNullOrEmpty(suffixFile))
                {
                    if (!IsBatch) AGPVars.STATUS.DispStatus("Creating " + Module + ".js...");
                    File.WriteAllText(SyscodeFile, sNewSrc + "\r\n" + script_insert + "\r\n");

                    // Outside batch mode, every listed source is recorded in the file cache and
                    // the cache file is saved. A later call with unchanged sources then stops at
                    // the !bNewFile check without rewriting.
                    if (!IsBatch)
                    {
                        foreach (XmlNode xnScr in xnFiles)
                        {
                            var sScriptFile = common.GetNodeAtt(xnScr, "value");
                            if (!string.IsNullOrEmpty(sScriptFile))
                            {
                                SaveSyscodeFileCache(sScriptFile, sSysFolder, Module);
                            }
                        }
                        Project.GenCache.WriteCacheFile();
                    }
                    return true;
                }
                Project.ProjErr = "Missing syscodeprefix or syscodesuffix.";
                return false;

            }
            catch (Exception e)
            {
                // Any exception, such as a missing source or malformed XML, is reported with the
                // module name and control file path and returns false.
                Project.ProjErr = "Load " + Module + " file " + controlFile + " failed: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Turns a parsed template into script text, walking the blocks from 1 to Count. Content
        /// blocks lose their CRLFs unless multiline is set. Inside a function, each piece from
        /// ContentString becomes "ewOut += piece;". Outside a function, content is kept verbatim.
        /// Script blocks are copied with a CRLF, and function blocks append "ewOut +=
        /// &lt;name&gt;;". On a parse error the raw source is returned and ProjErr is left for the
        /// caller.
        /// </summary>
        private string CreateSyscodeScript(string sSrc, bool bMultiLine, bool bIndent, string sFunc)
        {
            var ewOut = "ewOut";
            var sLine = string.Empty;
            var sNewSrcFunc = string.Empty;

            AGPParser parser = new AGPParser();
            parser.Parse(sSrc);
            if (!string.IsNullOrEmpty(Project.ProjErr)) return sSrc;

            for (int i = 1; i <= parser.Count; i++)
            {
                // Lets the WinForms message loop run between blocks so the UI keeps responding
                // during long sources.
                Application.DoEvents();
                parser.BlockID = i;
                switch (parser.BlockType)
                {
                    case AGPParser.AGBlockType.Content:
                        sLine = parser.BlockValue;
                        if (!bMultiLine) sLine = sLine.Replace("\r\n", string.Empty);
                        if (!string.IsNullOrEmpty(sLine))
                        {
                            if (!string.IsNullOrEmpty(sFunc))
                            {

                                foreach (var ss in AGPVars.ContentString(sLine, string.Empty))
                                    sNewSrcFunc += ewOut + " += " + ss + ";\r\n";
                            }
                            else
                                sNewSrcFunc += sLine;
                        }
                        break;
                    case AGPParser.AGBlockType.Script:
                        sLine = parser.BlockValue;
                        sNewSrcFunc = sNewSrcFunc + sLine + "\r\n";
                        break;
                    case AGPParser.AGBlockType.Function:
                    case AGPParser.AGBlockType.FunctionIndent:
                        sNewSrcFunc = sNewSrcFunc + ewOut + " += " + parser.BlockName + ";\r\n";
                        break;
                }
            }
            return sNewSrcFunc;
        }
    }
}
