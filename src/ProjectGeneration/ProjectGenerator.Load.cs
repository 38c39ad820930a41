/*
 * Loads a project file into the generator's shared state and, on the way, converts it from another
 * file extension or an older model version, patches old settings, checks the team key against the
 * Git remote URL and can synchronize with the database. Load drives the sequence. It gathers the
 * default setting values, then calls LoadProject to deserialize into AGPVars.PROJ, where
 * LoadUnknownAttribute captures attributes the serializer cannot map. When needed it rewrites the
 * file's properties, runs the external converter and reloads the result. Failures are reported
 * through Project.ProjErr rather than return values, so callers must read it after Load.
 * ImportReportProj reuses the same save, convert and reload steps, and ConvertASPNETCode wraps
 * legacy script as commented text inside a code-base template.
 */
using System;
using System.Collections.Generic;

namespace ProjectGeneration
{
    public partial class ProjectGenerator
    {
        /// <summary>
        /// Sync lets a caller skip the database comparison even when the project has AutoSync on,
        /// because both must be true for CheckDB to run. Errors come back through Project.ProjErr,
        /// never by return value: any exception in the main body is caught and only its message is
        /// stored there.
        /// </summary>
        public void Load(string projFile, bool Sync)
        {
            // A second Load on an already initialized generator is refused: ProjErr is set and
            // nothing else changes.
            if (ProjInit)
            {
                Project.ProjErr = "Project already loaded.";
                return;
            }

            LoadDefault();
            
            // The code base file is optional. If the registry default path does not point at an
            // existing file, the step is silently skipped.
            string sCB = common.LoadRegDefault("CodeBase");
            if (System.IO.File.Exists(sCB))
                Project.CodeBase.Load(sCB);

            string sProjFile = projFile;
            // ProjectFileName is set to the requested path before loading. At the end it is set
            // again to sProjFile, which by then may name the converted file.
            AGPVars.ProjectFileName = sProjFile;
            try
            {
                string sFileVersion = string.Empty;
                Project.ProjErr = string.Empty;

                // read default properties
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                // The convert settings file supplies the setting ids and types. For each id,
                // cvprps keeps the value currently returned by GetV when that is non-empty,
                // otherwise the file's default. If the file is missing, cvprps stays empty and the
                // merges below add no entries.
                string sCnvFileName = common.LoadRegDefault("convert");
                List<AGPProject.AGProperty> cvprps = new List<AGPProject.AGProperty>();
                AGPProject.AGProperty cvprp = null;

                // load properties from default settings xml file
                if (System.IO.File.Exists(sCnvFileName))
                {
                    xd.Load(sCnvFileName);
                    System.Xml.XmlNodeList xnl = xd.SelectNodes("/ew-setting/section/setting");
                    foreach (System.Xml.XmlNode xn in xnl)
                    {
                        string id = ((System.Xml.XmlElement)xn).GetAttribute("id");
                        string typ = ((System.Xml.XmlElement)xn).GetAttribute("type");
                        string val = ((System.Xml.XmlElement)xn).GetAttribute("value");
                        // GetV reads the state present before LoadProject runs, so a non-empty
                        // value there wins over the value attribute. For example, a setting with
                        // value 10 while GetV returns 12 is stored as 12.
                        if (!string.IsNullOrEmpty(System.Convert.ToString(GetV(id))))
                            val = System.Convert.ToString(GetV(id));
                        // Duplicate ids in the settings file collapse to one entry: the later
                        // occurrence overwrites the value, while the type of the first occurrence
                        // is kept.
                        cvprp = cvprps.Find(x => x.Id == id);
                        if (cvprp != null)
                        {
                            // update existing value
                            cvprp.Value = val;
                        }
                        else
                        {
                            // add value
                            cvprp = new AGPProject.AGProperty();
                            cvprp.Id = id;
                            cvprp.Type = typ;
                            cvprp.Value = val;
                            cvprps.Add(cvprp);
                        }
                    }
                }

                string msg = "Loading " + common.GetFileName(sProjFile);
                AGPVars.STATUS.ShowStatus2(WindowHandle, msg);
                AGPVars.STATUS.DispStatus("Please wait...");
                // The status window is closed whether or not loading succeeded. On failure,
                // LoadProject has already put the serializer error in ProjErr, so Load just
                // returns.
                bool pload = LoadProject(sProjFile);
                AGPVars.STATUS.CloseStatus();
                if (!pload)
                    return;
                // sFileVersion holds the file's version as read, before any conversion.
                // CheckVersion below compares against it.
                sFileVersion = Project.Version;

                // isdirty becomes true only when a conversion produced a new file that was then
                // loaded. It is published to AGPVars.IsDirty near the end, so the loaded project
                // is flagged as changed.
                bool isdirty = false;
                // doUpdate is taken from the version as first loaded, before any conversion. A
                // converter that rewrites the version field therefore does not suppress the
                // version bump and theme defaults applied further down.
                bool doUpdate = (Project.Version != AGPVars.ProductFullVersion);
                string sExt = common.GetFileExtension(sProjFile);
                // Any extension other than the current project extension is treated as the older
                // format and converted. Only the file's extension is lowercased, so the match
                // depends on AGPVars.ProjectExt being lower case.
                if (sExt.ToLowerInvariant() != AGPVars.ProjectExt)
                {
                    // Convert from AGP to EWP

                    // Save current properties to AGP (already loaded into cvprps)
                    System.Xml.XmlDocument xdAGP = new System.Xml.XmlDocument();
                    xdAGP.Load(sProjFile);
                    // The Properties element holds a JSON array inside a CDATA section. When the
                    // element is absent it is created holding an empty array, so casting
                    // FirstChild to a CDATA section below succeeds.
                    System.Xml.XmlNode xnAGPProp = xdAGP.DocumentElement.SelectSingleNode("Properties");
                    if (xnAGPProp == null)
                    {
                        xnAGPProp = xdAGP.CreateNode(System.Xml.XmlNodeType.Element, "Properties", "");
                        System.Xml.XmlCDataSection xmlCDS = xdAGP.CreateCDataSection("[]");
                        xnAGPProp.AppendChild(xmlCDS);
                        xdAGP.DocumentElement.AppendChild(xnAGPProp);
                    }
                    string json = ((System.Xml.XmlCDataSection)xnAGPProp.FirstChild).Data;
                    List<AGPProject.AGProperty> fileProps = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGPProject.AGProperty>>(json);
                    // For each setting, the first entry in the file's list with the same id is
                    // removed, and a new entry is appended with its value converted by
                    // common.cData2 according to its type. Entries whose ids are not in cvprps are
                    // left as they were.
                    foreach (AGPProject.AGProperty p in cvprps)
                    {
                        cvprp = fileProps.Find(x => x.Id == p.Id);
                        if (cvprp != null)
                        {
                            // remove existing value
                            fileProps.Remove(cvprp);
                        }
                        cvprp = new AGPProject.AGProperty();
                        cvprp.Id = p.Id;
                        cvprp.Type = p.Type;
                        cvprp.Value = common.cData2(p.Value, p.Type);
                        fileProps.Add(cvprp);
                    }
                    ((System.Xml.XmlCDataSection)xnAGPProp.FirstChild).Data = Newtonsoft.Json.JsonConvert.SerializeObject(fileProps);
                    // The merged properties are written back into the source file itself before
                    // conversion, so the converter sees them. The original file is modified on
                    // disk.
                    xdAGP.Save(sProjFile);

                    msg = "Converting project to " + AGPVars.ProductDispName + " project";
                    AGPVars.STATUS.ShowStatus2(WindowHandle, msg);
                    AGPVars.STATUS.DispStatus("Please wait...");
                    ewconvert.EWConverter.Converter cvt = new ewconvert.EWConverter.Converter();
                    // The converter returns the path of the new file. If that file fails to load,
                    // Load stops with a message naming both extensions, which replaces the
                    // serializer detail in ProjErr.
                    string nf = cvt.ConvertProject(sProjFile, AGPVars.ProductCode, AGPVars.ProductFullVersion);
                    pload = LoadProject(nf); // no problem if fail
                    AGPVars.STATUS.CloseStatus();
                    if (!pload)
                    {
                        Project.ProjErr = "Unable to convert project file from '" + sExt + "' to '" + AGPVars.ProjectExt + "'.";
                        return;
                    }
                    // From here on sProjFile names the converted file. sFileVersion is re-read
                    // from it, so the model version check below works on the converted content.
                    sProjFile = nf;
                    sFileVersion = Project.Version;
                    isdirty = true;
                }

                // check (instead update version) here because convert library for old version
                // also update the version property, so check will not work for exact version
                // and the logic must be separate.
                int res = CheckVersion(sFileVersion, AGPVars.ProjectFileVersion);
                // These are the same save-then-convert steps as the extension conversion, applied
                // to sProjFile, which is either the original file or the output of that
                // conversion.
                if (res < -1)
                {
                    // Update AGP/EWP file to current model version

                    // 1. Save current properties to AGP/EWP file (already loaded into cvprps)
                    System.Xml.XmlDocument xdAGP = new System.Xml.XmlDocument();
                    xdAGP.Load(sProjFile);
                    System.Xml.XmlNode xnAGPProp = xdAGP.DocumentElement.SelectSingleNode("Properties");
                    if (xnAGPProp == null)
                    {
                        xnAGPProp = xdAGP.CreateNode(System.Xml.XmlNodeType.Element, "Properties", "");
                        System.Xml.XmlCDataSection xmlCDS = xdAGP.CreateCDataSection("[]");
                        xnAGPProp.AppendChild(xmlCDS);
                        xdAGP.DocumentElement.AppendChild(xnAGPProp);
                    }
                    string json = ((System.Xml.XmlCDataSection)xnAGPProp.FirstChild).Data;
                    List<AGPProject.AGProperty> fileProps = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGPProject.AGProperty>>(json);
                    foreach (AGPProject.AGProperty p in cvprps)
                    {
                        cvprp = fileProps.Find(x => x.Id == p.Id);
                        if (cvprp != null)
                        {
                            // remove existing value
                            fileProps.Remove(cvprp);
                        }
                        cvprp = new AGPProject.AGProperty();
                        cvprp.Id = p.Id;
                        cvprp.Type = p.Type;
                        cvprp.Value = common.cData2(p.Value, p.Type);
                        fileProps.Add(cvprp);
                    }
                    ((System.Xml.XmlCDataSection)xnAGPProp.FirstChild).Data = Newtonsoft.Json.JsonConvert.SerializeObject(fileProps);
                    xdAGP.Save(sProjFile);

                    // 2. Convert AGP/EWP to current model version
                    msg = "Converting project to new version (" + AGPVars.ProductFullMetaVersion + ")";
                    AGPVars.STATUS.ShowStatus2(WindowHandle, msg);
                    AGPVars.STATUS.DispStatus("Please wait...");
                    ewconvert.EWConverter.Converter cvt = new ewconvert.EWConverter.Converter();
                    string nf = cvt.ConvertProject(sProjFile, AGPVars.ProductCode, AGPVars.ProductFullVersion);
                    pload = LoadProject(nf); // no problem if fail
                    AGPVars.STATUS.CloseStatus();
                    // Unlike the extension conversion, a failed model conversion does not stop
                    // Load. The unconverted file is loaded again and loading continues with
                    // sProjFile and isdirty unchanged.
                    if (!pload)
                    {
                        // reload with current version
                        pload = LoadProject(sProjFile);
                    }
                    else
                    {
                        sProjFile = nf;
                        isdirty = true;
                    }
                }
                else if (res == 2)
                {
                    // Load returns with the newer file already deserialized, but none of the later
                    // patching, key check or database steps has been applied.
                    Project.ProjErr = "Project version (" + sFileVersion + ") newer than software (" + AGPVars.ProductFullVersion + "). Please check.";
                    return;
                }

                // CheckGitRemoteUrl is called with checkKey true. A result of 1 means a newly
                // entered team key decrypted the remote URL, and the file is read again. A result
                // of -1 means it did not, so the database is unloaded and loading ends.
                res = CheckGitRemoteUrl(true);
                if (res == 1)
                {
                    // encryption key changed
                    pload = LoadProject(sProjFile);
                    if (!pload)
                        return;
                }
                else if (res == -1)
                {
                    // failed
                    UnLoadDB();
                    Project.ProjErr = "Invalid Team Encryption Key. Project is not loaded.";
                    return;
                }

                // An empty SMTP server is filled in with localhost and port 25. A server that is
                // already set keeps its own port.
                if (string.IsNullOrEmpty(Project.SmtpServer))
                {
                    Project.SmtpServer = "localhost";
                    Project.SmtpServerPort = 25L;
                }
                // Only a plain seven-character hex colour is rewritten; for example #3C8DBC
                // becomes darken(#3c8dbc, 6.5%). A wrapped value no longer starts with #, so
                // repeated loads do not nest the wrapping. Short forms such as #fff are not
                // touched.
                string sBrandPrimary = System.Convert.ToString(GetV("ThemeBrandPrimary"));
                if (!string.IsNullOrEmpty(sBrandPrimary))
                {
                    if (sBrandPrimary.StartsWith("#") && sBrandPrimary.Length == 7)
                    {
                        // update 17-1-10
                        SetV("ThemeBrandPrimary", "darken(" + sBrandPrimary.ToLowerInvariant() + ", 6.5%)");
                    }
                }
                // Both header gradient colour properties are removed from the project if present;
                // a missing one is simply skipped.
                AGPProject.AGProperty prp = Project.PropertyItem("ThemeTableHeaderBackColorFrom");
                if (prp != null) Project.Properties.Remove(prp);
                prp = Project.PropertyItem("ThemeTableHeaderBackColorTo");
                if (prp != null) Project.Properties.Remove(prp);

                // A form group bottom margin is supplied only when the property has no value. Any
                // existing value, including 0, is kept.
                string sMarginBottom = System.Convert.ToString(GetV("ThemeFormGroupMarginBottom"));
                if (string.IsNullOrEmpty(sMarginBottom))
                {
                    SetV("ThemeFormGroupMarginBottom", "15");  // update 17-03-14
                }

                // update 18-05-01
                if (Project.ProgramLanguage != "C#")
                    Project.ProgramLanguage = "C#";

                // fix bug in Ver 17.1.18
                if (Project.AppRootFolder != Project.Destination)
                    Project.AppRootFolder = Project.Destination;

                // update 18-05-16
                string sRel = Project.AppRelatedProject;
                // The related project file is updated in place. When its AppCompatVersion differs
                // from this product's major version, it is set to that version after a backup into
                // a Backup folder under the personal folder, named after the file's Product
                // attribute. Errors while reading, backing up or saving are swallowed so Load
                // continues.
                if (!string.IsNullOrEmpty(sRel))
                {
                    if (System.IO.File.Exists(sRel))
                    {
                        try
                        {
                            System.Xml.XmlDocument fd = new System.Xml.XmlDocument();
                            fd.Load(sRel);
                            System.Xml.XmlNode r = fd.DocumentElement;
                            string sProd = common.GetNodeAtt(r, "Product");
                            string sVer = common.GetNodeAtt(r, "Version");
                            // nVer0 takes the integer before the first dot of the related file's
                            // Version; for example 3.2.1 gives 3. Only a positive result is copied
                            // to Project.AppCompatVersion.
                            int nVer0 = 0;
                            if (!string.IsNullOrEmpty(sVer))
                            {
                                int.TryParse(sVer.Split('.')[0], out nVer0);
                                if (nVer0 > 0)
                                    Project.AppCompatVersion = nVer0;
                            }
                            int nProductMajor = 0;
                            int.TryParse(AGPVars.ProductMajorVersion, out nProductMajor);
                            string sAppCompat = common.GetNodeAtt(r, "AppCompatVersion");
                            // nVer0 is reused here. TryParse resets it to 0 when the attribute is
                            // missing or not numeric, so if the product major version also fails
                            // to parse, both are 0, they match and nothing is written.
                            int.TryParse(sAppCompat, out nVer0);
                            if (nProductMajor != nVer0)
                            {
                                ((System.Xml.XmlElement)r).SetAttribute("AppCompatVersion", nProductMajor.ToString());

                                string bp = AGPVars.PersonalFolder + @"\" + sProd + "\\Backup";
                                common.ForceFolder(bp);
                                BackupProject(sRel, bp, 10);
                                fd.Save(sRel);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // A ScrollingTable extension is renamed in place and given the new template and
                // XML file names, and its per-table property ids are mapped to their new names.
                // Ids not listed keep their names, and values are untouched. If the extension
                // carries no project tables, only the name and files change.
                string extName = "ScrollingTable";
                if (Project.ExtensionExist(extName))
                {
                    AGPExtension ext = Project.ExtensionItem(extName);
                    ext.Name = "FixedHeaderTable";
                    ext.Template = "fixedheadertable.zip";
                    ext.XmlFile = "fixedheadertable.xml";
                    // convert properties
                    if (ext.PROJ != null && ext.PROJ.DB != null && ext.PROJ.DB._Tables != null)
                    {
                        foreach (AGPExtTable _tbl in ext.PROJ.DB._Tables)
                        {
                            foreach (AGPExtension.AGExtProperty extprp in _tbl.Properties)
                            {
                                if (extprp.Id == "Scrollable")
                                    extprp.Id = "Enabled";
                                else if (extprp.Id == "ScrollWidth")
                                    extprp.Id = "TableWidth";
                                else if (extprp.Id == "ScrollHeight")
                                    extprp.Id = "TableHeight";
                            }
                        }
                    }
                }
                // An OverlayScrollbars extension is kept in the project but switched off.
                extName = "OverlayScrollbars";
                if (Project.ExtensionExist(extName))
                {
                    AGPExtension ext = Project.ExtensionItem(extName);
                    ext.Enabled = false;
                }
                
                // IsDirty reflects only the conversions. The property patches above do not by
                // themselves mark the project as changed.
                AGPVars.IsDirty = isdirty;
                CheckProjectID();

                if (doUpdate)
                {
                    // The stored version is raised to the running product's version whenever the
                    // versions differed at first load, whether or not a conversion ran.
                    Project.Version = AGPVars.ProductFullVersion;
                }
                
                // Apply view/edit template
                if (doUpdate)
                {
                    // these depend on versions because can be changable in theme setting dialog
                    string[] tfiles = new string[] { "adminlte.xml", "bootstrap.xml" };
                    // Each theme style from the two template files fills a property only when the
                    // project lacks it, so existing choices survive. When the running version
                    // starts with 17.0., main header and footer styles are overwritten even if
                    // already set. A missing template file is skipped.
                    foreach (string tf in tfiles)
                    {
                        string fzPath = common.CombinePath(common.LoadRegDefault("ThemeFolder"), tf);
                        if (System.IO.File.Exists(fzPath))
                        {
                            System.Xml.XmlDocument xdz = new System.Xml.XmlDocument();
                            xdz.Load(fzPath);
                            System.Xml.XmlNodeList nlst = xdz.SelectNodes("theme/style");
                            foreach (System.Xml.XmlNode xn in nlst)
                            {
                                System.Xml.XmlAttribute xid = xn.Attributes["id"];
                                System.Xml.XmlAttribute xvl = xn.Attributes["value"];
                                if (xid != null && xvl != null)
                                {
                                    string key = xid.Value;
                                    string val = xvl.Value;
                                    // if not exist then set to value
                                    bool setval = !PropertyExists(key);
                                    if (AGPVars.ProductFullVersion.StartsWith("17.0.")
                                        && (key.StartsWith("ThemeMainHeader") || key.StartsWith("ThemeMainFooter")))
                                        setval = true;
                                    if (setval)
                                        SetV(key, val);
                                }
                            }
                        }
                    }
                }

                // Apply default template
                if (!System.IO.File.Exists(Project.Template))
                {
                    // When the project's template path does not exist on this machine, it is
                    // replaced with the template value stored under the current user's registry
                    // settings.
                    common.reg_ValueKey = "Template";
                    Project.Template = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, common.reg_ValueKey);
                }

                if (Project.DB != null)
                {
                    // The single & on two booleans gives the same result as &&, but both operands
                    // are evaluated. The database check runs only when the project's AutoSync and
                    // the caller's Sync are both true.
                    if (Project.AutoSync & Sync)  // added Sync for repo update - use Project.AutoSync for manual sync
                    {
                        // A nonzero CheckDB result leads to a question. The first button, Keep,
                        // returns 0 and is recorded in p_bKeep; any other answer synchronizes the
                        // stored definition.
                        int isAlter = CheckDB();
                        if (isAlter != 0)
                        {
                            AGPVars.p_bKeep = (AGPVars.STATUS.ShowStatus3("Database changed", "Do you want to keep old definition or update to new definition?", "Keep,Update") == 0);
                            if (!AGPVars.p_bKeep)
                            {
                                SynchronizeDB(true);
                            }
                        }
                        // When an error was recorded and ProjErrDb equals the current database id,
                        // the user is asked whether to continue. Answering No returns 1, which
                        // deletes the project, stores the error text in ProjErrDb and ends Load.
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                        {
                            if (Project.DB.DBID == Project.ProjErrDb)
                            {
                                if (AGPVars.STATUS.ShowStatus3("Load database failed", Project.ProjErr + "\r\n\r\nDo you want to continue loading project?", "Yes,No") == 1)
                                {
                                    DeleteProj();
                                    Project.ProjErrDb = Project.ProjErr;
                                    return;
                                }
                            }
                        }
                        
                        // moved from above to this point for ver 12.0.3
                        if (!string.IsNullOrEmpty(Project.ProjErrDb)) // set above
                        {
                            // Clearing ProjErr here lets the later empty-error check go on to load
                            // default extensions.
                            Project.ProjErrDb = string.Empty;
                            Project.ProjErr = string.Empty;
                        }
                    }

                    // SyncMenu and CheckTblVar run whenever a database is present, whether or not
                    // the sync check ran.
                    SyncMenu();
                    CheckTblVar(false);
                }
                else
                {
                    // Without a database the error is recorded but Load carries on. Default
                    // extensions are then skipped because ProjErr is non-empty, while template
                    // setup and the file name update still run.
                    Project.ProjErr = "No Database Information in Project File.";
                }

                if (string.IsNullOrEmpty(Project.ProjErr))
                {
                    if (Project.ExtensionCount == 0)
                    {
                        // Default extensions are added only to a project that has none, and only
                        // when no error is pending.
                        LoadDefaultExtensions();
                    }
                }
                                
                // SetDBDataTypeCompat walks Project.DB._Tables, so it is called only when a
                // database is present.
                if (Project.DB != null)
                    SetDBDataTypeCompat();

                SetupViewEditTemplates();

                // The final file name is the converted file's path when a conversion succeeded,
                // otherwise the path passed in.
                AGPVars.ProjectFileName = sProjFile;
            }
            catch (Exception exc)
            {
                // An exception from any step, including XML parse errors in files read outside the
                // guarded blocks, ends Load with only its message kept.
                Project.ProjErr = exc.Message;
            }
        }

        /// <summary>
        /// Returns false when the user refuses to open a project that still uses MS Access.
        /// Otherwise it may switch databases to SQL Server with empty connection details, or remove
        /// linked Access databases together with their tables, and returns true. Changes made
        /// before a refusal remain applied in memory.
        /// </summary>
        private bool CheckAccessDB()
        {
            // check if existing ms access project
            if (AGPVars.DBMSType(Project.DB.DBType) == 1) // ms access
            {
                int answer = AGPVars.STATUS.ShowStatus3("MS Access not supported", "MS Access is not supported any more, it is recommended that you upsize your Access database to SQL Server. Do you want to open the project anyway?", "Yes,No");
                // ShowStatus3 returns the index of the chosen button, so 0 is Yes in the Yes,No
                // list.
                if (answer == 0)  // yes, continue
                {
                    // change to the default database type
                    Project.DB.DBType = "Microsoft SQL Server 2005/2008/2012";
                    // Host, user, password and connection string are blanked so none of the Access
                    // connection details carry over to the new type.
                    Project.DB.DBHost = "";
                    Project.DB.DBUID = "";
                    Project.DB.DBPwd = "";
                    Project.DB.DBConnstr = "";
                }
                else
                {
                    return false;
                }
            }

            // Link databases chosen for removal are only collected inside the loop. They are
            // deleted after it, not while Project.LinkDBs is being enumerated.
            List<string> rdbs = new List<string>();
            // check if existing link ms access database
            foreach (AGPLinkDatabase ldb in Project.LinkDBs)
            {
                if (AGPVars.DBMSType(ldb.DBType) == 1) // ms access
                {
                    int answer = AGPVars.STATUS.ShowStatus3("MS Access not supported", "MS Access is not supported any more, Do you want to remove the linked tables for link database '" + ldb.DBName + "'?", "Yes,No");
                    if (answer == 0)  // yes, remove link db
                    {
                        rdbs.Add(ldb.DBID);
                    }
                    else
                    {
                        // question to continue
                        answer = AGPVars.STATUS.ShowStatus3("MS Access not supported", "MS Access is not supported any more, it is recommended that you upsize your Access database '" + ldb.DBName + "' to SQL Server. Do you want to open the project anyway?", "Yes,No");
                        if (answer == 0)  // yes, continue
                        {
                            // change to the default database type
                            ldb.DBType = "Microsoft SQL Server 2005/2008/2012";
                            ldb.DBHost = "";
                            ldb.DBUID = "";
                            ldb.DBPwd = "";
                            ldb.DBConnstr = "";
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // delete tables
            foreach (string rdbid in rdbs)
            {
                // Table names are gathered in a separate pass before any DeleteTable call. The
                // link database itself is deleted only after its tables.
                List<string> rTbls = new List<string>();
                foreach (AGPTable _tbl in Project.DB._Tables)
                {
                    if (_tbl.LinkDBID == rdbid)
                        rTbls.Add(_tbl.TblName);
                }
                foreach (string _tn in rTbls)
                    Project.DB.DeleteTable(_tn);
                // delete link db
                Project.DeleteLinkDb(rdbid);
            }
           
            return true;
        }

        /// <summary>
        /// Returns 0 when nothing changed. Returns 1 when a newly entered team key made the remote
        /// URL decrypt to an absolute http or https URL. Returns -1, after restoring the previous
        /// key, when it did not. A project without a remote URL returns 0.
        /// </summary>
        private int CheckGitRemoteUrl(bool checkKey)
        {
            int ret = 0; // no change

            if (!string.IsNullOrEmpty(Project.GitRemoteUrl))
            {
                ewUtils.Progress p = AGPVars.EWPROG;
                // check key
                Uri uriResult;
                string sKey = common.GetTeamEncryptionKey();
                // With checkKey false, the only action is asking for a key when none is set. The
                // URL validity result is then not acted on, and the method returns 0.
                if (!checkKey && string.IsNullOrEmpty(sKey))
                {
                    sKey = p.Prompt("Team Encryption Key", "Please set Team Encryption Key for project", "");
                    common.SetTeamEncryptionKey(sKey);
                }
                string sSavedKey = sKey;
                string url = Project.GitRemoteUrl;
                // A stored URL that already parses as an absolute http or https URI counts as
                // valid, so no key is asked for. Any other value is treated as encrypted text.
                bool bvalid = Uri.TryCreate(url, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (!bvalid && checkKey)
                {
                    // try again
                    sKey = p.Prompt("Team Encryption Key", "Please enter valid Team Encryption Key", "");
                    common.SetTeamEncryptionKey(sKey);
                    // The URL is decrypted with the key just entered. An empty result leaves
                    // bvalid false.
                    url = common.DecryptField(url);
                    if (!string.IsNullOrEmpty(url))
                        bvalid = Uri.TryCreate(url, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                    if (!bvalid)
                    {
                        // The key that was set before the prompt is restored, so a wrong entry
                        // does not replace it.
                        common.SetTeamEncryptionKey(sSavedKey);
                        ret = -1; // invalid
                    }
                    else
                    {
                        // encryption key changed
                        ret = 1;
                    }
                }
            }
            return ret;
        }

        // 18-05-16 Import Report project (last project file before upgrade)
        public bool ImportReportProj(string reportProjFile)
        {
            // Requires a loaded project, an existing report file and a current project already
            // saved to disk. Each failed check sets ProjErr and returns false before anything is
            // written.
            if (!ProjInit)
            {
                Project.ProjErr = "Project is not loaded.";
                return false;
            }

            if (!System.IO.File.Exists(reportProjFile))
            {
                Project.ProjErr = "File '" + reportProjFile + "' not exists.";
                return false;
            }

            string vProjFN = AGPVars.ProjectFileName;
            if (!System.IO.File.Exists(vProjFN))
            {
                Project.ProjErr = "Please save current project file first before import.";
                return false;
            }

            // read default properties
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            string sCnvFileName = common.LoadRegDefault("convert");
            // Every setting from the convert settings file is written into the live project
            // through SetV, each converted by common.cData2 to its type. Current non-empty values
            // win over the file's defaults, so the saved file carries them to the converter.
            xd.Load(sCnvFileName);

            // Save settings values to current AGP/EWP file
            System.Xml.XmlNodeList xnl = xd.SelectNodes("/ew-setting/section/setting");
            foreach (System.Xml.XmlNode xn in xnl)
            {
                string id = ((System.Xml.XmlElement)xn).GetAttribute("id");
                string typ = ((System.Xml.XmlElement)xn).GetAttribute("type");
                string val = ((System.Xml.XmlElement)xn).GetAttribute("value");
                if (!string.IsNullOrEmpty(System.Convert.ToString(GetV(id))))
                    val = System.Convert.ToString(GetV(id));
                SetV(id, common.cData2(val, typ));
            }
                    
            // This flag lets the converter know the saved file comes from a report project import,
            // and the path tells it which report file to import.
            SetV("ImportReportProject", true);
            SetV("ImportReportProjectFile", reportProjFile);
            // Save writes the current project, including the import flag and report path, to its
            // own file, which then becomes the converter's input.
            Save(vProjFN);

            // Convert AGP/EWP and properties to current model version
            string msg = "Importing report project file to " + AGPVars.ProductDispName;
            AGPVars.STATUS.ShowStatus2(WindowHandle, msg);
            AGPVars.STATUS.DispStatus("Please wait...");
            ewconvert.EWConverter.Converter cvt = new ewconvert.EWConverter.Converter();
            string nf = cvt.ConvertProject(vProjFN, AGPVars.ProductCode, AGPVars.ProductFullVersion);
            bool pload = LoadProject(nf); // no problem if fail
            AGPVars.STATUS.CloseStatus();
            
            // Returns true only when the converted file loaded. On failure the saved file is
            // loaded again so a project stays in memory, and ProjErr still holds the message from
            // the failed load even if the reload succeeds.
            if (!pload)
            {
                // reload with current version
                LoadProject(vProjFN);
            }
            return pload;
        }

        /// <summary>
        /// Recomputes the DBDataTypeCompat flag for the main database and each link database. All
        /// flags are cleared first. A flag becomes true when any loaded table belonging to that
        /// database has a varchar, char or binary field and the database type contains MICROSOFT
        /// SQL SERVER. Tables that are not loaded, other table types and link tables whose link
        /// database is missing are ignored.
        /// </summary>
        private void SetDBDataTypeCompat()
        {
            // new project fix or fix for existing project
            // set DBDataTypeCompat true if SQL Server has varchar without N prefix 
            bool isMSSQL = true; // assume true for now, can be set to false in the table loop
            bool DBDataTypeCompat = false; // assume fallse for now, can be set to true in the table loop
            Project.DB.DBDataTypeCompat = false; // db
            foreach (AGPLinkDatabase ldb in Project.LinkDBs)
            {
                ldb.DBDataTypeCompat = false;
            }
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if (Tbl.TblLoaded)
                {
                    if (Tbl.TblType == "TABLE" ||
                        Tbl.TblType == "VIEW" ||
                        Tbl.TblType == "CUSTOMVIEW")
                    {
                        // Once a database's flag is true, later tables are not inspected for it.
                        // For example, after a first table with a varchar column,
                        // GetDataTypeCompat is not called again for the main database.
                        isMSSQL = Project.DB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
                        DBDataTypeCompat = Project.DB.DBDataTypeCompat;
                        if (isMSSQL && !DBDataTypeCompat)
                            Project.DB.DBDataTypeCompat = GetDataTypeCompat(Tbl);
                    }
                    else if (Tbl.TblType == "LINKTABLE")
                    {
                        string ldbid = Tbl.LinkDBID;
                        if (Project.LinkDBExist(ldbid))
                        {
                            AGPLinkDatabase dB = Project.LinkDBItem(ldbid);
                            isMSSQL = dB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
                            DBDataTypeCompat = dB.DBDataTypeCompat;
                            if (isMSSQL && !DBDataTypeCompat)
                                dB.DBDataTypeCompat = GetDataTypeCompat(Tbl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first field of type varchar, char or binary. A table with no fields
        /// returns false.
        /// </summary>
        private bool GetDataTypeCompat(AGPTable Tbl)
        {
            foreach (AGPField Fld in Tbl._Fields)
            {
                if (Fld.FldType == GlobalData.EWFieldType.varchar ||
                    Fld.FldType == GlobalData.EWFieldType.char_ ||
                    Fld.FldType == GlobalData.EWFieldType.binary)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Deserializes the file into AGPVars.PROJ and then prepares it: project settings, table
        /// keys and the table item. If deserialization or these steps throw
        /// InvalidOperationException, it returns false with the serializer details in ProjErr.
        /// Other exceptions propagate to the caller.
        /// </summary>
        private bool LoadProject(string sProjFile)
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(AGPProject));
            
            // Properties_Loaded is replaced with a new empty list before each read, so the
            // attributes captured by LoadUnknownAttribute come only from this file.
            AGPVars.Properties_Loaded = null;
            AGPVars.Properties_Loaded = new List<AGPProject.AGProperty>();
            x.UnknownAttribute += new System.Xml.Serialization.XmlAttributeEventHandler(LoadUnknownAttribute);
            System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(sProjFile);
            // With no resolver, the reader does not fetch external DTDs or entities referenced by
            // the file.
            xmlReader.XmlResolver = null;
            try
            {
                // LoadExtensionException is reset for each load. LoadUnknownAttribute sets it when
                // an extension object carried attributes the serializer could not map.
                AGPVars.LoadExtensionException = false;
                AGPVars.PROJ = (AGPProject)x.Deserialize(xmlReader);
                UpdateProjectSettings();
                SetTableKey();
                AGPVars.PROJ.DB.SetTableItem(1);
            }
            catch(System.InvalidOperationException exx)
            {
                Project.ProjErr = " Message: " + exx.Message + ", Inner exception: " + exx.InnerException?.ToString() + ", Source: " + exx.Source + ", Stack trace: " + exx.StackTrace;
                return false;
            }
            finally
            {
                // The reader is closed on every path, which releases the file before callers save
                // or convert it.
                xmlReader.Close();
            }
            return true;
        }

        /// <summary>
        /// Runs for each attribute the serializer cannot map. Attributes on the project itself are
        /// kept as loaded properties. Those on extension project, database, table or field objects
        /// go into that object's own property collection and set LoadExtensionException. Unmapped
        /// attributes on any other object are dropped.
        /// </summary>
        private void LoadUnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
        {
            if (e.ObjectBeingDeserialized is AGPProject)
            {
                // old way - old versions or plug-in( v9)
                SetProperty_Loaded(e.Attr.Name, e.Attr.Value);
            }
            else if (e.ObjectBeingDeserialized is AGPExtProj)
            {
                // property
                AGPVars.LoadExtensionException = true;
                AGPExtProj xp = (AGPExtProj)e.ObjectBeingDeserialized;
                xp.ExtProperties.SetProperty(ref xp.Properties, e.Attr.Name, e.Attr.Value);
            }
            else if (e.ObjectBeingDeserialized is AGPExtDb)
            {
                // property
                AGPVars.LoadExtensionException = true;
                AGPExtDb xdb = (AGPExtDb)e.ObjectBeingDeserialized;
                xdb.ExtProperties.SetProperty(ref xdb.Properties, e.Attr.Name, e.Attr.Value);
            }
            else if (e.ObjectBeingDeserialized is AGPExtTable)
            {
                // property
                AGPVars.LoadExtensionException = true;
                AGPExtTable xtbl = (AGPExtTable)e.ObjectBeingDeserialized;
                xtbl.ExtProperties.SetProperty(ref xtbl.Properties, e.Attr.Name, e.Attr.Value);
            }
            else if (e.ObjectBeingDeserialized is AGPExtField)
            {
                // property
                AGPVars.LoadExtensionException = true;
                AGPExtField xfld = (AGPExtField)e.ObjectBeingDeserialized;
                xfld.ExtProperties.SetProperty(ref xfld.Properties, e.Attr.Name, e.Attr.Value);
            }
        }

        /// <summary>
        /// Gives the project a new GUID when it has none. Also writes a GUID into the related
        /// project file's root ProjID attribute when that is missing, and saves the file. The
        /// related file's GUID is generated separately from Project.ProjID, and read or save errors
        /// on that file are ignored.
        /// </summary>
        private void CheckProjectID()
        {
            // set project ID
            if (string.IsNullOrEmpty(Project.ProjID))
                Project.ProjID = AGPVars.STATUS.GetGUID();

            string sRel = Project.AppRelatedProject;
            if (!string.IsNullOrEmpty(sRel))
            {
                if (System.IO.File.Exists(sRel))
                {
                    System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                    try
                    {
                        xd.Load(sRel);
                        System.Xml.XmlNode xn = xd.DocumentElement;
                        string pid = common.GetNodeAtt(xn, "ProjID");
                        if (string.IsNullOrEmpty(pid))
                        {
                            // should always be with project though - or created here
                            pid = AGPVars.STATUS.GetGUID();
                            xd.DocumentElement.SetAttribute("ProjID", pid);
                            xd.Save(sRel);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #region Convert
        /// <summary>
        /// Turns legacy script into commented-out text under a TO DO header and places it inside a
        /// code-base template. Empty input yields an empty string even when a template is given.
        /// </summary>
        private string ConvertASPNETCode(string Name, string CodeBaseScript, string VBCode, string Language)
        {

            if (string.IsNullOrEmpty(VBCode)) return string.Empty;

            string TmpVBCode;
            string sCommentPrefix;
            string sEndFunctionToken;
            if (Language == "VB")
            {
                sCommentPrefix = "'*** ";
                sEndFunctionToken = "End ";
            }
            else
            {
                sCommentPrefix = "//*** ";
                sEndFunctionToken = "}";
            }

            // Line endings are first reduced to a bare CR, so every original line, whatever its
            // ending, receives the comment prefix when CR is expanded below.
            TmpVBCode = VBCode.Replace("\r\n", "\r");
            TmpVBCode = TmpVBCode.Replace("\n", "\r");
            TmpVBCode = sCommentPrefix + "TO DO ***\r\n" + sCommentPrefix + "- Convert the codes below to .NET Codes\r\n" + sCommentPrefix + "\r\n" + sCommentPrefix + TmpVBCode.Replace("\r", "\r\n" + sCommentPrefix);

            if (!string.IsNullOrEmpty(CodeBaseScript))
            {
                // Global Code is placed after the whole template. Any other name is inserted
                // before the template's last end token (a closing brace, or End for VB), so it
                // lands inside the final block. For example, the template void F() {, newline, }
                // gives void F() {, a blank line, the commented text, then the closing brace. A
                // template without the token gets the text appended at the end.
                if (Name == "Global Code")
                {
                    TmpVBCode = CodeBaseScript + "\r\n" + TmpVBCode;
                }
                else
                {
                    int pos = CodeBaseScript.LastIndexOf(sEndFunctionToken);
                    if (pos != -1)
                        TmpVBCode = CodeBaseScript.Substring(0, pos) + "\r\n" + TmpVBCode + "\r\n" + CodeBaseScript.Substring(pos);
                    else
                        TmpVBCode = CodeBaseScript + "\r\n" + TmpVBCode;
                }
            }

            return TmpVBCode;
        }

        #endregion
    }
}
