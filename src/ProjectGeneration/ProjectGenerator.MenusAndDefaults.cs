/*
 * Imports menus from another project file into the current project, and keeps per-user defaults in
 * the registry. LoadMenuFromProj checks the other project's XML and renumbers its Menu and
 * MenuPhrase entries into a temporary menu.xml in the template's Menu folder. It then hands that
 * file to LoadMenuFromXml, which merges the entries into Project._Menus and the language phrases,
 * keyed by the source project's ProjID. Afterwards it reloads the current template's controls and
 * writes this project's page names and security settings back into the imported file, once a
 * backup succeeds. LoadDefault and SaveDefault map registry values onto Project and Project.DB
 * properties by name through reflection, and the other helpers build table links, compare settings
 * strings and list search operators.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using LibGit2Sharp;

namespace ProjectGeneration
{
    public partial class ProjectGenerator
    {
        /// <summary>
        /// Returns true when the menus were merged; each failure path returns false with a message
        /// in Project.ProjErr, which is cleared first so no earlier error survives. The steps run
        /// in a fixed order: read and check the file, ensure a ProjID, check security
        /// compatibility, load the source template's controls (GenTableFileName reads them), check
        /// extension templates, build and merge the temporary menu, then reload the current
        /// template's controls and update the source file.
        /// </summary>
        public bool LoadMenuFromProj(string projFile)
        {
            Project.ProjErr = String.Empty;
            XmlDocument d = new XmlDocument();
            XmlNode root;
            string sProd, sVers;
            try {
                // Any load or parse exception is reported through ProjErr instead of being thrown.
                d.Load(projFile);
            } catch (Exception e) {
                Project.ProjErr = "Load project file failed: " + e.Message;
                return false;
            }

            root = d.DocumentElement;
            if (root.Name != "Project") {
                Project.ProjErr = "Invalid project file.";
                return false;
            }

            // sVers keeps only "major.minor" of the Version attribute, e.g. "12.3.1" becomes
            // "12.3"; it is used for registry paths and for the major-version checks below.
            sProd = common.GetNodeAtt(root, "Product");
            sVers = GetMajorVer(common.GetNodeAtt(root, "Version"));
            if (sProd != "ASPNETReportMaker") {
                Project.ProjErr = "Incorrect product name '" + sProd + "' for project file";
                return false;
            }

            XmlNodeList xMenu = root.SelectNodes("Menu");
            if (xMenu.Count == 0) {
                Project.ProjErr = "No menu item exists for this project";
                return false;
            }

            // Create ProjID if none
            string sProjID = common.GetNodeAtt(root, "ProjID");
            // The ProjID becomes the MenuSource of every imported menu, so it is written to the
            // source file at once; a later import of the same file then matches the menus it
            // created before by source and URL instead of adding them again.
            if (string.IsNullOrEmpty(sProjID)) {
                sProjID = AGPVars.STATUS.GetGUID();
                ((XmlElement)root).SetAttribute("ProjID", sProjID);
                d.Save(projFile);
            }

            XmlNode xDB = root.SelectSingleNode("Database");
            // Checked only when a user level field is set and dynamic user levels are off: the
            // current project's SecDefault and the source's must agree as compared by
            // MatchSecDefault.
            if (!String.IsNullOrEmpty(Project.DB.SecUserLevelFld) && !Project.DB.UseDynamicUserLevel) {
                string sSecDefault = common.GetNodeAtt(xDB, "SecDefault");
                if (!MatchSecDefault(Project.DB.SecDefault, sSecDefault))
                {
                    Project.ProjErr = "Incompatible user level security settings for this project";
                    return false;
                }
            }

            string sTemplate = common.GetNodeAtt(root, "Template");
            bool bLoaded = false;
            string sTemplateFolder = string.Empty;
            
            // If the template file named in the source project does not exist, bLoaded stays false
            // and the method returns false at the next check.
            if (File.Exists(sTemplate)) {
                // The controls loaded here come from the source project's template and fill
                // Project.Controls, which GenTableFileName reads while building menu links below;
                // they are replaced by the current template's controls later on.
                sTemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, true, false);
                if (!string.IsNullOrEmpty(sTemplateFolder))
                    bLoaded = Project.LoadControls(sTemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, false);
                else
                    Project.ProjErr = "Incorrect template file used: " + sTemplate;
            }
            if (!bLoaded) return false;

            // The SourceFolder value read here is replaced inside the loop by each extension's own
            // folder.
            string snode = "Software\\" + sProd + "\\" + sVers + "\\Extensions";
            string sentry = "SourceFolder";
            string sFolder = common.LoadRegValue("HKCU", snode, sentry);                    
            // Load template for extension
            XmlNodeList xExtension = root.SelectNodes("Extension");
            // Each extension with a Template attribute must resolve to a template folder; one
            // failure aborts the import with the extension name put before ProjErr. Extensions
            // without a template are skipped.
            foreach (XmlNode extNode in xExtension) {
                string sName = common.GetNodeAtt(extNode, "Name");
                string sTmpl = common.GetNodeAtt(extNode, "Template");
                string sXmlFile = common.GetNodeAtt(extNode, "XmlFile");
                sFolder = common.GetExtensionFolder(sXmlFile, true);                    
                if (!string.IsNullOrEmpty(sTmpl)) {
                    sTmpl = common.CombinePath(sFolder, sTmpl);
                    string sExtTemplateFolder = GetTemplateFolder(sTmpl, sName, true, true, true, false);
                    if (string.IsNullOrEmpty(sExtTemplateFolder)) {
                        Project.ProjErr = "Load extension " + sName + " failed. " + Project.ProjErr;
                        return false;
                    }
                }
            }

            // Create tmpMenu
            XmlDocument doc = new XmlDocument();
            // Temporary document shaped like menu.xml, which LoadMenuFromXml reads back after it
            // is saved.
            XmlNode menusNode = doc.CreateElement("Menus");
            doc.AppendChild(menusNode);
            string tblExtUrl = string.Empty;

            foreach(XmlNode node in xMenu) {                    
                int iMenuID = 0;
                // TryParse writes 0 on a missing or bad value, so MenuID becomes 0, and
                // MenuParentID also becomes 0 rather than keeping its starting -1.
                int.TryParse(common.GetNodeAtt(node, "MenuID"), out iMenuID); 
                int iMenuParentID = -1;
                int.TryParse(common.GetNodeAtt(node, "MenuParentID"), out iMenuParentID);
                string sMenuShow = common.GetNodeAtt(node, "MenuShow");
                string sMenuText = common.GetNodeAtt(node, "MenuText");
                string sMenuGroup = common.GetNodeAtt(node, "MenuGroup");
                string MenuUrl = common.GetNodeAtt(node, "MenuUrl");
                string MenuCustomUrl = common.GetNodeAtt(node, "MenuCustomUrl");
                string MenuLevel = common.GetNodeAtt(node, "MenuLevel");
                int iMenuDisplayOrder = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuDisplayOrder"), out iMenuDisplayOrder);
                string sMenuIconClass = common.GetNodeAtt(node, "MenuIconClass");

                // A custom URL (MenuCustomUrl "1") is kept as written; otherwise MenuUrl is a
                // table name and is turned into the generated page link.
                tblExtUrl = MenuCustomUrl == "1" ? MenuUrl : GenTableFileName(root, Project.Controls, MenuUrl, sVers);
                string tblAnonymous = GetTableAtt(root, MenuUrl, "TblAnonymous");
                string tblSecurity = GetTableAtt(root, MenuUrl, "TblSecurity");
                XmlNode newNode = doc.CreateElement("Menu");
                menusNode.AppendChild(newNode);
                // IDs and positive parent IDs are both shifted by 10000 (MenuID 5 becomes 10005,
                // and a child with parent 5 gets parent 10005), so parent links inside the
                // imported set stay consistent, while root parents 0 and -1 are left unchanged.
                iMenuID = iMenuID + 10000;
                ((XmlElement)newNode).SetAttribute("MenuID", iMenuID.ToString());
                ((XmlElement)newNode).SetAttribute("MenuText", sMenuText);
                if (iMenuParentID > 0) iMenuParentID = iMenuParentID + 10000;
                ((XmlElement)newNode).SetAttribute("MenuParentID", iMenuParentID.ToString());
                ((XmlElement)newNode).SetAttribute("MenuGroup", sMenuGroup);
                ((XmlElement)newNode).SetAttribute("MenuSource", sProjID);
                ((XmlElement)newNode).SetAttribute("MenuExtUrl", tblExtUrl);
                ((XmlElement)newNode).SetAttribute("MenuAnonymous", tblAnonymous);
                ((XmlElement)newNode).SetAttribute("MenuSecurity", tblSecurity);
                ((XmlElement)newNode).SetAttribute("MenuUrl", MenuUrl);
                ((XmlElement)newNode).SetAttribute("MenuCustomUrl", MenuCustomUrl);
                ((XmlElement)newNode).SetAttribute("MenuLevel", MenuLevel);
                ((XmlElement)newNode).SetAttribute("MenuShow", sMenuShow);
                // Display orders are moved past 1000000: order 3 becomes 1000003, and 0 or a
                // missing value becomes exactly 1000000.
                if (iMenuDisplayOrder > 0)
                    iMenuDisplayOrder = iMenuDisplayOrder + 1000000;
                else
                    iMenuDisplayOrder = 1000000;
                ((XmlElement)newNode).SetAttribute("MenuDisplayOrder", iMenuDisplayOrder.ToString());
                ((XmlElement)newNode).SetAttribute("MenuIconClass", sMenuIconClass);
            }

            // Phrases get the same 10000 shift on MenuId so they keep pointing at their renumbered
            // menus.
            XmlNodeList xMenuPhrase = root.SelectNodes("MenuPhrase");
            foreach (XmlNode node in xMenuPhrase) {
                XmlNode newNode = doc.CreateElement("MenuPhrase");
                menusNode.AppendChild(newNode);
                string MenuLanguageId = common.GetNodeAtt(node, "LanguageId");
                int MenuId = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuId"), out MenuId);
                MenuId = MenuId + 10000;
                string MenuAttribute = common.GetNodeAtt(node, "MenuAttribute");
                string MenuPhrase = common.GetNodeAtt(node, "Phrase");
                ((XmlElement)newNode).SetAttribute("LanguageId", MenuLanguageId);
                ((XmlElement)newNode).SetAttribute("MenuId", MenuId.ToString());
                ((XmlElement)newNode).SetAttribute("MenuAttribute", MenuAttribute);
                ((XmlElement)newNode).SetAttribute("Phrase", MenuPhrase);
            }

            // The temporary file is written into the source template's Menu folder and read
            // straight back by LoadMenuFromXml.
            sTemplateFolder = GetTemplateFolder(sTemplate, "Menu", false, false, false, false);
            if (string.IsNullOrEmpty(sTemplateFolder)) {
                Project.ProjErr = "Load menu folder failed. " + Project.ProjErr;
                return false;
            } else {
                doc.Save(sTemplateFolder + "\\menu.xml");
                LoadMenuFromXml(sTemplateFolder + "\\menu.xml");

                int iMajVer = 0;
                // Major version taken from sVers, e.g. "12.3" gives 12; an empty sVers parses to 0
                // and leaves AppCompatVersion unchanged.
                int.TryParse(sVers.Split(new char[] { '.' })[0], out iMajVer);
                if (iMajVer > 0) Project.AppCompatVersion = iMajVer;

                // Load project with template
                string AppHeader = string.Empty;
                string AppFooter = string.Empty;
                string AppLogin = string.Empty;
                string AppLogout = string.Empty;
                string AppDefault = string.Empty;
                // This reload uses Project.Template, the current project's template, so
                // Project.Controls again holds this project's controls after the menu links were
                // built from the source template's controls.
                sTemplateFolder = GetTemplateFolder(Project.Template, "Script", false, true, false, false);
                if (string.IsNullOrEmpty(sTemplateFolder)) {
                    Project.ProjErr = "Load template file failed. " + Project.ProjErr;
                    return false;
                } else {
                    if (Project.LoadControls(sTemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, false)) {
                        // Select app default/login/logout page                    
                        foreach (AGPControl ctrl in Project.Controls) {
                            // Only base controls with an empty CtrlTagExt are used; the file name
                            // comes from GetFileNameByCtrl, so a renamed page is picked up.
                            if ((ctrl.CtrlID == "masterpage" || ctrl.CtrlID == "layout" || ctrl.CtrlID == "login" || ctrl.CtrlID == "logout" || ctrl.CtrlID == "index" ||  ctrl.CtrlID == "default") && string.IsNullOrEmpty(ctrl.CtrlTagExt)) {
                                // Check if personal custom page name
                                string sDefCtrlFile = GetFileNameByCtrl(ctrl, String.Empty, String.Empty);
                                sDefCtrlFile = common.GetFileNameWithoutExtension(sDefCtrlFile); // Remove extension for render mode selection
                                // masterpage and layout both set AppHeader, and index and default
                                // both set AppDefault, so whichever of a pair comes later in
                                // Project.Controls wins. AppFooter is never assigned and is
                                // written as empty.
                                switch (ctrl.CtrlID) {
                                    case "masterpage":
                                        AppHeader = sDefCtrlFile;
                                        break;
                                    case "layout":
                                        AppHeader = sDefCtrlFile;
                                        break;
                                    case "login":
                                        AppLogin = sDefCtrlFile;
                                        break;
                                    case "logout":
                                        AppLogout = sDefCtrlFile;
                                        break;
                                    case "index":
                                        AppDefault = sDefCtrlFile;
                                        break;
                                    default: // default/custom
                                        AppDefault = sDefCtrlFile;
                                        break;
                                }
                            }
                        }

                        ((XmlElement)root).SetAttribute("ProjName", Project.ProjName);
                        ((XmlElement)root).SetAttribute("AppCompat", "1");
                        ((XmlElement)root).SetAttribute("AppHeader", AppHeader);
                        ((XmlElement)root).SetAttribute("AppFooter", AppFooter);
                        ((XmlElement)root).SetAttribute("AppLogin", AppLogin);
                        ((XmlElement)root).SetAttribute("AppLogout", AppLogout);
                        ((XmlElement)root).SetAttribute("AppDefault", AppDefault);
                        ((XmlElement)root).SetAttribute("AppExportMenu", "1");
                        ((XmlElement)root).SetAttribute("Destination", Project.Destination);
                        ((XmlElement)root).SetAttribute("AppRootFolder", Project.AppRootFolder);
                        ((XmlElement)root).SetAttribute("ProgramLanguage", Project.ProgramLanguage);
                        ((XmlElement)root).SetAttribute("AppCompatVersion", AGPVars.ProductMajorVersion);

                        // Save form security
                        ((XmlElement)root).SetAttribute("SecType", Project.SecType);
                        ((XmlElement)root).SetAttribute("SecLoginID", Project.SecLoginID);
                        ((XmlElement)root).SetAttribute("SecPasswd", Project.SecPasswd);
                        ((XmlElement)root).SetAttribute("SecTbl", Project.SecTbl);
                        ((XmlElement)root).SetAttribute("SecLoginIDFld", Project.SecLoginIDFld);
                        ((XmlElement)root).SetAttribute("SecPasswdFld", Project.SecPasswdFld);
                        ((XmlElement)xDB).SetAttribute("SecUserLevelFld", Project.DB.SecUserLevelFld);
                        ((XmlElement)xDB).SetAttribute("SecuUserIDFld", Project.DB.SecuUserIDFld);

                        ((XmlElement)xDB).SetAttribute("UseDynamicUserLevel", Project.DB.UseDynamicUserLevel ? "1" : "0");
                        ((XmlElement)xDB).SetAttribute("UserLevelTbl", Project.DB.UserLevelTbl);
                        ((XmlElement)xDB).SetAttribute("UserLevelIdFld", Project.DB.UserLevelIdFld);
                        ((XmlElement)xDB).SetAttribute("UserLevelNameFld", Project.DB.UserLevelNameFld);
                        ((XmlElement)xDB).SetAttribute("UserLevelPrivTbl", Project.DB.UserLevelPrivTbl);
                        ((XmlElement)xDB).SetAttribute("UserLevelPrivTblNameFld", Project.DB.UserLevelPrivTblNameFld);
                        ((XmlElement)xDB).SetAttribute("UserLevelPrivUserLevelFld", Project.DB.UserLevelPrivUserLevelFld);
                        ((XmlElement)xDB).SetAttribute("UserLevelPrivPrivFld", Project.DB.UserLevelPrivPrivFld);
                        ((XmlElement)xDB).SetAttribute("SecuParentUserIDFld", Project.DB.SecuParentUserIDFld);

                        // Backup
                        int iMaxBackupCount = 10;
                        // The backup count comes from the registry; a missing or non-numeric value
                        // makes TryParse give 0, which, like any value of 0 or less, falls back to
                        // 10.
                        snode = "Software\\" + sProd + "\\" + sVers + "\\Settings\\General";
                        int.TryParse(common.LoadRegValue("HKCU", snode, "MaxProjectBackupCount"), out iMaxBackupCount);
                        if (iMaxBackupCount <= 0) iMaxBackupCount = 10;
                        string sBackupPath = AGPVars.PersonalFolder + "\\" + sProd + "\\Backup";
                        common.ForceFolder(sBackupPath);
                        // The attributes set above reach the source file only when BackupProject
                        // succeeds; the method returns true either way, since the menus are
                        // already merged.
                        if (BackupProject(projFile, sBackupPath, iMaxBackupCount)) d.Save(projFile);
                        return true;
                    } else return false;
                }
            }
        }

        /// <summary>
        /// Compares two semicolon-separated lists of comma-separated entries. The lists must have
        /// the same number of entries; at each position, entries with more than two parts on both
        /// sides must agree in their first two parts, and other entries are not compared. Example:
        /// "1,a,x;2,b,y" and "1,a,z;2,b,w" match, while "1,a,x" and "1,c,x" do not; two empty
        /// strings match.
        /// </summary>
        private bool MatchSecDefault(string s1, string s2) {
            string[] sd1 = s1.Split(new char[] { ';' });
            string[] sd2 = s2.Split(new char[] { ';' });
            if (sd1.Length != sd2.Length) return false;
            for (int i = 0, j = sd1.Length; i < j; i++) {
                string[] sd = sd1[i].Split(new char[] { ',' });
                string[] sd2d = sd2[i].Split(new char[] { ',' });
                if (sd.Length > 2 && sd2d.Length > 2) {
                    if (sd[0] != sd2d[0] || sd[1] != sd2d[1]) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns "major.minor" from a dotted version, e.g. "12.3.1" gives "12.3"; a null, empty
        /// or single-part value such as "12" gives an empty string.
        /// </summary>
        private string GetMajorVer(string v) {
            if (!string.IsNullOrEmpty(v)) {
                string[] d = v.Split(new char[] { '.' });
                if (d.Length >= 2) return d[0] + "." + d[1];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the named attribute of the first Database/Table element whose TblName equals
        /// TblName exactly, or an empty string when no table matches.
        /// </summary>
        private string GetTableAtt(XmlNode projNode, string TblName, string TblAtt) {
            XmlNodeList xTable = projNode.SelectNodes("Database/Table");
            foreach (XmlNode table in xTable) {
                string xTblName = common.GetNodeAtt(table, "TblName");
                if (xTblName == TblName) {
                    return common.GetNodeAtt(table, TblAtt);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the menu link for a table from the source project's naming settings. TblName may
        /// be "table|chart" for a single chart. Only a table with TblLoaded "1" and the same base
        /// name is used; with none the result is empty, and a custom report type returns the table
        /// name unchanged.
        /// </summary>
        private string GenTableFileName(XmlNode projNode, List<AGPControl> ctrls, string TblName, string ProductVer) {
            string tblFileName = string.Empty;
            string tblBaseName = string.Empty;
            string tblChartName = string.Empty;
            int iMajVer = 0;
            // "".Split gives one empty part, so an empty version parses to 0 and takes the path
            // for versions before 12.
            int.TryParse(ProductVer.Split(new char[] { '.' })[0], out iMajVer);

            if (TblName.IndexOf("|") >= 0) { // SingleChart
                tblBaseName = TblName.Split(new char[] { '|' })[0];
                tblChartName = TblName.Split(new char[] { '|' })[1];
            } else { // Normal table
                tblBaseName = TblName;
            }
            string sOutputNameExt = common.GetNodeAtt(projNode, "OutputNameExt");
            string sOutputNameType = common.GetNodeAtt(projNode, "OutputNameType");
            string sExt = common.GetNodeAtt(projNode, "Ext");
            string sOutputNameLCase = common.GetNodeAtt(projNode, "OutputNameLCase");
            XmlNodeList xTable = projNode.SelectNodes("Database/Table");
            foreach (XmlNode table in xTable) {
                string xTblLoaded = common.GetNodeAtt(table, "TblLoaded");
                string xTblType = common.GetNodeAtt(table, "TblType");
                string xTblName = common.GetNodeAtt(table, "TblName");
                string xTblVar = common.GetNodeAtt(table, "TblVar");
                string xTblReportType = common.GetNodeAtt(table, "TblReportType");
                // Without a TblVar, the variable name is derived from the table name.
                if (string.IsNullOrEmpty(xTblVar)) xTblVar = AGPVars.strfieldName(xTblName, string.Empty);
                if (xTblLoaded == "1" && xTblName == tblBaseName) {
                    if (xTblReportType == "custom") return xTblName; // Not support custom report

                    // No need to check meta/template availability because parent page supposed to be available
                    string tblOutputFile = string.Empty;
                    string ctrlOutputExt = string.Empty;
                    foreach (AGPControl ctrl in ctrls) {
                        bool ctrlSelected = false;
                        // Controls are matched only for non-report tables, by a CtrlID equal to
                        // the table's report type with case ignored; for report tables
                        // tblOutputFile stays empty.
                        if (xTblType.ToLowerInvariant() != "report") {
                            ctrlSelected = ctrl.CtrlID.ToLowerInvariant() == xTblReportType.ToLowerInvariant();
                        }
                        if (ctrlSelected) {
                            tblOutputFile = ctrl.CtrlOFile;
                            ctrlOutputExt = ctrl.CtrlOExt;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(tblOutputFile)) {
                        // An output extension of "*" means the project-wide Ext attribute.
                        if (ctrlOutputExt == "*") ctrlOutputExt = sExt;
                        tblFileName = DynamicFileNameEx(xTblVar, "", tblOutputFile, sOutputNameType, sOutputNameExt, sOutputNameLCase == "1");
                        if (!string.IsNullOrEmpty(ctrlOutputExt)) tblFileName = tblFileName + "." + ctrlOutputExt;
                    } else {
                        tblFileName = "";
                    }
                    
                    // From major version 12 on, the name is rebuilt from the table variable alone
                    // with an empty output-file pattern, replacing the control-based name; older
                    // versions keep the control-based name without its extension.
                    if (iMajVer >= 12) {
                        tblFileName = DynamicFileNameEx(xTblVar, "", "", sOutputNameType, sOutputNameExt, sOutputNameLCase == "1");
                    } else { // Remove extension
                        tblFileName = common.GetFileNameWithoutExtension(tblFileName);
                    }

                    // Add drill extension, only need to check for non-standard report page
                    bool bHasDrillExt = false;
                    XmlNodeList xField = table.SelectNodes("Field");
                    // One field with FldDrillParameter "1" is enough to add the reset-drilldown
                    // query.
                    foreach (XmlNode node in xField) { // Check if drill field/table/chart exists
                        bool bDrill = common.GetNodeAtt(node, "FldDrillParameter") == "1";
                        if (bDrill) {
                                bHasDrillExt = true;
                                break;
                        }
                    }
                    if (bHasDrillExt) tblFileName += "?cmd=resetdrilldown";

                    // The anchor has the form "#cht_<TblVar>_<ChartVar>"; with drill fields the
                    // whole link looks like "<name>?cmd=resetdrilldown#cht_<TblVar>_<ChartVar>".
                    // If no chart has the given name, chtVar stays empty and the anchor ends with
                    // "_".
                    if (!string.IsNullOrEmpty(tblChartName)) { // Add chart var
                        string chtVar = string.Empty;
                        XmlNodeList xChart = table.SelectNodes("Chart");
                        foreach (XmlNode node in xChart) {
                            string chtName = common.GetNodeAtt(node, "ChartName");
                            if (chtName == tblChartName) {
                                chtVar = common.GetNodeAtt(node, "ChartVar");
                                if (string.IsNullOrEmpty(chtVar)) {
                                    chtVar = AGPVars.strfieldName(chtName, string.Empty);
                                    if (chtVar.ToLowerInvariant() == xTblVar.ToLowerInvariant()) chtVar = chtVar + "_1"; // Make sure different from tblVar
                                }
                                break;
                            }
                        }
                        tblFileName = tblFileName + "#cht_" + xTblVar + "_" + chtVar;
                        // Lowercasing applies to the whole link, including the table variable and
                        // the query string, not only the anchor.
                        if (sOutputNameLCase == "1") tblFileName = tblFileName.ToLowerInvariant();
                    }
                    // Only the first matching loaded table is used.
                    break;
                }
            }
            return tblFileName;
        }

        /// <summary>
        /// Merges menus from a menu.xml file into Project._Menus. Returns false when the file
        /// cannot be loaded or no Menu has a MenuSource; otherwise it deletes, updates or adds
        /// menus for that source, moves parent and phrase IDs onto the existing menus, and returns
        /// true. Menus from other sources are left alone.
        /// </summary>
        public bool LoadMenuFromXml(string XmlFile) {
            XmlDocument d = new XmlDocument();
            try {
                d.Load(XmlFile);
            } catch {
                return false;
            }
            XmlNode root = d.DocumentElement;
            XmlNodeList xMenu = root.SelectNodes("Menu");
            XmlNodeList xMenuPhrase = root.SelectNodes("MenuPhrase");

            string sMenuSrc = string.Empty;
            // The source is taken from the first Menu with a non-empty MenuSource; Menu elements
            // with a different source are ignored by every later step.
            foreach (XmlNode node in xMenu) {
                sMenuSrc = common.GetNodeAtt(node, "MenuSource");
                if (!string.IsNullOrEmpty(sMenuSrc)) break;
            }
            if (string.IsNullOrEmpty(sMenuSrc)) return false;

            // Check project menus existance, delete if not exists
            List<int> delList = new List<int>();
            // A menu is matched by source plus MenuUrl, not by ID. Deletions are collected first
            // and applied after the loop, so Project._Menus is not changed while it is enumerated.
            foreach (AGPMenu m in Project._Menus) {
                if (m.MenuSource == sMenuSrc) { // Same source
                    bool bFound = false;
                    foreach (XmlNode node in xMenu) {
                        string xMenuSource = common.GetNodeAtt(node, "MenuSource");
                        string xMenuUrl = common.GetNodeAtt(node, "MenuUrl");
                        if (xMenuSource == m.MenuSource && xMenuUrl == m.MenuUrl) {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound) delList.Add(m.MenuId);
                }
            }
            foreach (int x in delList) Project.DeleteMenu(x);

            // Check new menus existance, insert new menu if not exists
            foreach (XmlNode node in xMenu) {
                int iMenuID = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuID"), out iMenuID);
                string sMenuText = common.GetNodeAtt(node, "MenuText");
                int iMenuParentID = -1;
                int.TryParse(common.GetNodeAtt(node, "MenuParentID"), out iMenuParentID);
                bool bMenuGroup = common.GetNodeAtt(node, "MenuGroup") == "1";
                string sMenuSource = common.GetNodeAtt(node, "MenuSource");
                string sMenuExtUrl = common.GetNodeAtt(node, "MenuExtUrl");
                int iMenuAnonymous = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuAnonymous"), out iMenuAnonymous);
                string sMenuSecurity = common.GetNodeAtt(node, "MenuSecurity");
                string sMenuUrl = common.GetNodeAtt(node, "MenuUrl");
                bool bMenuCustomUrl = common.GetNodeAtt(node, "MenuCustomUrl") == "1";
                int iMenuLevel = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuLevel"), out iMenuLevel);
                bool bMenuShow = common.GetNodeAtt(node, "MenuShow") == "1";
                int iMenuDisplayOrder = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuDisplayOrder"), out iMenuDisplayOrder);
                string sMenuIconClass = common.GetNodeAtt(node, "MenuIconClass");

                // An existing menu keeps its text, parent, group, level and display order; only
                // its link, anonymous flag, security, visibility and icon are refreshed from the
                // file. New menus are added with the file's values.
                if (sMenuSource == sMenuSrc) {
                    if (Project.MenuHasTable(sMenuSource, sMenuUrl)) { // Already exist
                        AGPMenu m = Project.GetMenuItemByTableName(sMenuSource, sMenuUrl);
                        m.MenuExtUrl = sMenuExtUrl;
                        m.MenuAnonymous = iMenuAnonymous;
                        m.MenuSecurity = sMenuSecurity;
                        m.MenuShow = bMenuShow;
                        m.MenuIconClass = sMenuIconClass;
                    } else {
                        Project.AddMenu(iMenuID, sMenuText, iMenuParentID,
                                bMenuGroup, sMenuSource, sMenuExtUrl, iMenuAnonymous,
                                sMenuSecurity, sMenuUrl, bMenuCustomUrl, iMenuLevel,
                                bMenuShow, iMenuDisplayOrder, sMenuIconClass, false);
                    }
                }
            }

            // Maps each file MenuID to the ID of the existing menu for the same table when the two
            // differ, e.g. 10005 -> 12. A MenuID repeated in the file with differing existing IDs
            // would make Dictionary.Add throw, and the exception is not caught here.
            Dictionary<int, int> changedMenuID = new Dictionary<int, int>();
            foreach (XmlNode node in xMenu) { // Get chenged menu id list
                int iMenuID = 0;
                int.TryParse(common.GetNodeAtt(node, "MenuID"), out iMenuID);
                int iMenuParentID = -1;
                int.TryParse(common.GetNodeAtt(node, "MenuParentID"), out iMenuParentID);
                string sMenuSource = common.GetNodeAtt(node, "MenuSource");
                string sMenuUrl = common.GetNodeAtt(node, "MenuUrl");
                if (sMenuSource == sMenuSrc) {
                    if (Project.MenuHasTable(sMenuSource, sMenuUrl)) { // Already exist
                        AGPMenu m = Project.GetMenuItemByTableName(sMenuSource, sMenuUrl);
                        if (m.MenuId != iMenuID) {
                            changedMenuID.Add(iMenuID, m.MenuId);
                        }
                    }
                }
            }

            // For each remapped ID, menus whose parent in the file was the old ID are pointed at
            // the new one, e.g. a child with parent 10005 gets parent 12.
            foreach (KeyValuePair<int, int> kvp in changedMenuID) {
                // Change parent if changed
                foreach (XmlNode node in xMenu) {
                    int iMenuParentID = -1;
                    int.TryParse(common.GetNodeAtt(node, "MenuParentID"), out iMenuParentID);
                    string sMenuSource = common.GetNodeAtt(node, "MenuSource");
                    string sMenuUrl = common.GetNodeAtt(node, "MenuUrl");
                    if (sMenuSource == sMenuSrc) {
                        if (Project.MenuHasTable(sMenuSource, sMenuUrl)) { // Already exist
                            AGPMenu m = Project.GetMenuItemByTableName(sMenuSource, sMenuUrl);
                            if (iMenuParentID == kvp.Key) m.MenuParentId = kvp.Value;
                        }
                    }
                }
            }

            // Change MenuId in menu phrases, each once from its original id
            foreach (XmlNode node in xMenuPhrase) {
                // The attribute is reread on each pass; the break stops a rewritten ID from
                // matching another key, e.g. with 10005 -> 12 and 12 -> 30 a phrase for 10005 ends
                // at 12, not 30.
                foreach (KeyValuePair<int, int> kvp in changedMenuID) {
                    if (common.GetNodeAtt(node, "MenuId") == kvp.Key.ToString()) {
                        ((XmlElement)node).SetAttribute("MenuId", kvp.Value.ToString());
                        break;
                    }
                }
            }

            foreach (XmlNode node in xMenuPhrase) {
                // Add Menu Phrase
                string sLanguageId = common.GetNodeAtt(node, "LanguageId");
                string sMenuId = common.GetNodeAtt(node, "MenuId");
                string sMenuAttribute = common.GetNodeAtt(node, "MenuAttribute");
                string sMenuPhrase = common.GetNodeAtt(node, "Phrase");
                // Phrases are set from the rewritten MenuId values; the rewrites change only the
                // in-memory document, not the file on disk.
                Project.Language.SetMenuPhrase(sLanguageId, sMenuId, sMenuAttribute, sMenuPhrase);
            }

            return true;
        }

        /// <summary>
        /// Compares only the first two dotted parts, e.g. "12.3" against "11.9" gives 2, "12.1"
        /// against "12.3" gives -1 and "11.0" against "12.0" gives -2. A non-numeric part, or a
        /// missing minor part when the majors are equal (as with "12" and "12"), throws and is
        /// caught, giving 0.
        /// </summary>
        private int CheckVersion(string s1, string s2) { //return 0: equal or err; 1: +minor release/update; 2: +major release; -x: -x
            try {
                string[] v1 = s1.Split(new char[] { '.' });
                string[] v2 = s2.Split(new char[] { '.' });
                int iMinSize = v1.Length;
                if (iMinSize > v2.Length) iMinSize = v2.Length;
                if (iMinSize >= 0) {
                    if (Convert.ToInt32(v1[0]) > Convert.ToInt32(v2[0])) return 2;
                    if (Convert.ToInt32(v1[0]) == Convert.ToInt32(v2[0])) {
                        if (iMinSize >= 1) {
                            if (Convert.ToInt32(v1[1]) > Convert.ToInt32(v2[1])) return 1;
                            if (Convert.ToInt32(v1[1]) < Convert.ToInt32(v2[1])) return -1;
                            return 0;
                        } else {
                            return 0;
                        }
                    } else {
                        return -2;
                    }
                }
            } catch (Exception) {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Loads per-user defaults: each value under the Settings\Project registry key whose name
        /// matches a public Project property is assigned to it, converted for bool, int and long
        /// properties and passed as read otherwise; a value that cannot be converted or assigned is
        /// skipped without notice.
        /// </summary>
        public void LoadDefault() {
            common.GetInfo();
            Microsoft.Win32.RegistryKey hkcu = Registry.CurrentUser;
            string sSection = common.reg_Section_Settings + "\\Project";
            Microsoft.Win32.RegistryKey proj = hkcu.OpenSubKey(sSection);
            if (proj != null) {
                foreach (string s in proj.GetValueNames()) {
                    object av = proj.GetValue(s);
                    PropertyInfo Info = Project.GetType().GetProperty(s);
                    if (Info != null) {
                        try {
                            if (Info.PropertyType == typeof(bool))
                                Info.SetValue(Project, Convert.ToBoolean(av), null);
                            else if (Info.PropertyType == typeof(int))
                                Info.SetValue(Project, Convert.ToInt32(av), null);
                            else if (Info.PropertyType == typeof(long))
                                Info.SetValue(Project, Convert.ToInt64(av), null);
                            else
                                Info.SetValue(Project, av, null);
                        } catch (Exception) { 
                        }
                    }
                }
                proj.Close();
            }
            AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
            
            sUserfile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "UserCode");

            // These assignments run after the registry loop, so they override any stored values
            // for the same properties; only XMLEncoding keeps an existing value and falls back to
            // the character set when empty.
            Project.SecType = "None";
            Project.SecLoginID = string.Empty;
            Project.SecPasswd = string.Empty;
            Project.SecTbl = string.Empty;
            Project.SecLoginIDFld = string.Empty;
            Project.SecPasswdFld = string.Empty;
            Project.AutoSync = true;
            Project.AutoBrowse = false;
            Project.SessTimeOut = 0;
            if (string.IsNullOrEmpty(Project.XMLEncoding)) Project.XMLEncoding = AGPVars.CharSet;
            Project.OtherGen = true;
            Project.WebConfigGen = true;
            Project.WebConfigOverwrite = true;
            Project.LinkOnLeft = false;
            Project.PagerStyle = 2;
            Project.MultiDelete = false;
        }

        /// <summary>
        /// Copies three registry sections, with their subkeys, from the machine-wide hive into the
        /// current user's hive.
        /// </summary>
        private void CopyFromLocalMachine() {
            string sSection = common.reg_Section_AdvancedFilters;
            CopySectionFromLocalMachine(sSection);
            sSection = common.reg_Section_Settings;
            CopySectionFromLocalMachine(sSection);
            sSection = common.reg_Section_Extensions;
            CopySectionFromLocalMachine(sSection);
        }

        /// <summary>
        /// Recursive copy that keeps each value's registry kind and overwrites user values with the
        /// same names. If the key is not found, the same path under Software\WOW6432Node is tried;
        /// a missing source key copies nothing, and any exception ends the copy of this key and its
        /// remaining subkeys without notice.
        /// </summary>
        private void CopySectionFromLocalMachine(string sSectionKey) {
            try {
                Microsoft.Win32.RegistryKey localMachineKey = Registry.LocalMachine;
                Microsoft.Win32.RegistryKey currentUserKey = Registry.CurrentUser;
                Microsoft.Win32.RegistryKey srcKey = localMachineKey.OpenSubKey(sSectionKey) ?? localMachineKey.OpenSubKey(sSectionKey.Replace(@"Software\", @"Software\WOW6432Node\")); // Fallback for x64
                if (srcKey == null) return;
                // CreateSubKey opens the key when it already exists and creates it only when
                // missing.
                Microsoft.Win32.RegistryKey destKey = currentUserKey.CreateSubKey(sSectionKey);
                foreach (string s in srcKey.GetValueNames())
                {
                    object av = srcKey.GetValue(s);
                    Microsoft.Win32.RegistryValueKind akind = srcKey.GetValueKind(s);
                    destKey.SetValue(s, av, akind);
                }
                foreach (string sSub in srcKey.GetSubKeyNames())
                {
                    CopySectionFromLocalMachine(sSectionKey + "\\" + sSub);
                }
                srcKey.Close();
                destKey.Close();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Writes current Project values back only for names that already exist under
        /// Settings\Project, using each stored value's registry kind; properties without a stored
        /// value, and properties whose value is null, are not written, so the set of saved defaults
        /// is fixed by what the key already holds.
        /// </summary>
        public void SaveDefault() {
            Microsoft.Win32.RegistryKey hkcu = Registry.CurrentUser;
            string sSection = common.reg_Section_Settings + "\\Project";
            Microsoft.Win32.RegistryKey proj = hkcu.OpenSubKey(sSection);
            if (proj != null) {
                foreach (string s in proj.GetValueNames()) {
                    Microsoft.Win32.RegistryValueKind akind = proj.GetValueKind(s);
                    PropertyInfo Info = Project.GetType().GetProperty(s);
                    if (Info != null) {
                        object val = Info.GetValue(Project, null);
                        if (val != null) common.SaveRegValue("HKCU", sSection, s, akind, val);
                    }
                }
                proj.Close();
            }
            // Database defaults are saved the same way from Project.DB, but only when DBCnt is
            // non-zero.
            if (DBCnt != 0) {
                sSection = common.reg_Section_Settings + "\\Database";
                proj = hkcu.OpenSubKey(sSection);
                if (proj != null) {
                    foreach (string s in proj.GetValueNames())
                    {
                        Microsoft.Win32.RegistryValueKind akind = proj.GetValueKind(s);
                        PropertyInfo Info = Project.DB.GetType().GetProperty(s);
                        if (Info != null) {
                            object val = Info.GetValue(Project.DB, null);
                            if (val != null) common.SaveRegValue("HKCU", sSection, s, akind, val);
                        }
                    }
                    proj.Close();
                }
            }
            // UserCode is saved every time, matching the read in LoadDefault.
            common.SaveRegValue("HKCU", common.reg_Section_Settings_General, "UserCode", Microsoft.Win32.RegistryValueKind.String, sUserfile);
        }

        /// <summary>
        /// Returns the operator list as CRLF-separated text with "USER SELECT" as the first line.
        /// </summary>
        public string FldSrchOprs(int ftype) {
            string crlf = "\r\n";
            return "USER SELECT" + crlf + FldSrchOprsList(ftype);
        }

        /// <summary>
        /// Every field type gets "=" and "&lt;&gt;"; GetFieldType 4 stops there, 3 adds the
        /// comparisons, BETWEEN and the three LIKE-style operators, and any other value adds only
        /// the comparisons and BETWEEN. Type 3 thus gives 10 lines here, and 11 once FldSrchOprs
        /// puts USER SELECT before them.
        /// </summary>
        private string FldSrchOprsList(int ftype) {
            string crlf = "\r\n";
            string oprs = string.Join(crlf, new string[] { "=", "<>" });
            string narOprs = string.Join(crlf, new string[] { "<", "<=", ">", ">=", "BETWEEN" });
            string strOprs = string.Join(crlf, new string[] { "LIKE", "NOT LIKE", "STARTS WITH" });
            if (AGPVars.GetFieldType(ftype) == 4) {
                // nothing more
            } else if (AGPVars.GetFieldType(ftype) == 3) {
                oprs += crlf + narOprs + crlf + strOprs;
            } else {
                oprs += crlf + narOprs;
            }
            return oprs;
        }

        private void SetDefaultLogo() {
            if (AGPVars.STATUS.IsValidUser()) return;
            Project.HeaderLogo = AGPVars.ProductDispName + " " + AGPVars.ProductMetaVersion;
            Project.FooterText = "&copy;" + DateTime.Now.Year.ToString() + " Sample Works Inc. All rights reserved.";
        }
    }
}
