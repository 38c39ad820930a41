/*
 * Prepares a loaded project for code generation and decides when an extension must be reloaded.
 * ValidateProject walks settings, extensions, tables, fields, menus, phrases and dashboards. It
 * clears any reference to a table, field or file that no longer exists, falls back to simpler
 * options, rebuilds per-table generation flags, and stops with a message in Project.ProjErr when
 * table or field variables collide. CheckCache and WriteCache compare or record a path's
 * last-write time and size in Project.GenCache; CheckExtensionCache and WriteExtensionCache apply
 * them, with matching keys, to an extension's control.xml and to the include and session files its
 * controls name. MergeExtension loads an extension's controls and applies their add, change and
 * delete actions to Project.Controls, handing session changes to MergeSessions, and it and both
 * extension cache methods load into the same Project.ExtControls and ExtControlFileMetaData before
 * reading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace ProjectGeneration
{
    public partial class ProjectGenerator
    {
        /// <summary>
        /// The steps run in a fixed order that later steps rely on: table flags and generation
        /// units are cleared first, then set again from the current master/detail pairs, lookups,
        /// audit table and dashboards. A duplicate table or field variable sets Project.ProjErr and
        /// returns at once. The audit, dashboard and auto-info steps further down are then skipped,
        /// and the tables handled so far keep the changes already made.
        /// </summary>
        private void ValidateProject()
        {
            // need to make sure project variable do not exist in the control
            var sProjVar = Project.ProjVar;
            // The counter starts at 1, so the first alternative tried is ProjVar followed by 2.
            // With ProjVar "Proj" and a control whose CtrlID plus CtrlTagExt is also "Proj", the
            // name becomes "Proj2", or "Proj3" if that is taken too.
            int c = 1;
            // A clash is a control whose ID joined with its tag extension equals the candidate;
            // the loop ends once Find yields null for the current candidate.
            while (Project.Controls.Find(x => x.CtrlID + x.CtrlTagExt == sProjVar) != null)
            {
                c += 1;
                sProjVar = Project.ProjVar + c;
            }

            if (Project.ProjVar != sProjVar)
            {
                Project.ProjVar = sProjVar; // change to the new variable name
            }

            // Each project property's Type is resynced to the type the settings store reports for
            // its id. Ids starting with "theme" in any letter case are looked up under "Theme",
            // all others under "Project". An empty type or "Color" is stored as "String", so a
            // property "themeColor" whose setting type is "Color" ends up with Type "String".
            foreach (AGPProject.AGProperty oProjSetting in Project.Properties)
            {
                string sId = oProjSetting.Id, sType = oProjSetting.Type;
                string sCategory = !string.IsNullOrEmpty(sId) && sId.ToLowerInvariant().StartsWith("theme") ? "Theme" : "Project";
                string sSettingType = Project.Settings.LoadSettingType(sCategory, sId);
                if (string.IsNullOrEmpty(sSettingType) || sSettingType == "Color")
                    sSettingType = "String";
                if (sSettingType != sType)
                    oProjSetting.Type = sSettingType;
            }

            // Keeps Areas consistent with AreaName, treating missing values as empty: an AreaName
            // with no Areas sets Areas to "Areas", and Areas without an AreaName clears Areas.
            // When both are set or both are empty nothing changes.
            var sAreas = (GetV("Areas") ?? string.Empty).ToString();
            var sAreaName = (GetV("AreaName") ?? string.Empty).ToString();
            if (string.IsNullOrEmpty(sAreas) && !string.IsNullOrEmpty(sAreaName))
                SetV("Areas", "Areas");
            else if (!string.IsNullOrEmpty(sAreas) && string.IsNullOrEmpty(sAreaName))
                SetV("Areas", "");

            // Only extensions that name an XML file and are neither a view nor an edit template
            // are handled. Template is refreshed from the text of the first "file" element
            // anywhere in that XML, or set empty when there is none. Any failure to load or parse
            // the file is swallowed and leaves Template as it was, so validation carries on.
            foreach (var oExt in Project._Extensions)
            {
                // update the template file name from the extension xml file
                if (!string.IsNullOrEmpty(oExt.XmlFile) && !oExt.IsViewTemplate && !oExt.IsEditTemplate)
                {
                    var sFldr = common.GetExtensionFolder(oExt.XmlFile, false);
                    try
                    {
                        var oXmlDoc = new XmlDocument();
                        oXmlDoc.Load(Path.Combine(sFldr, oExt.XmlFile));

                        var oRoot = oXmlDoc.DocumentElement;
                        var oNode = oRoot.SelectSingleNode("//file"); // get the base node
                        var sTempFile = oNode != null ? oNode.InnerText : string.Empty;
                        if (sTempFile != oExt.Template)
                            oExt.Template = sTempFile;
                    }
                    catch
                    {
                        // do nothing here
                    }
                }
            }

            // First pass over all tables: a user ID field that is no longer a field of the table
            // is cleared. The generation units and options are wiped so that the AddSysGenUnits
            // calls further down rebuild them for this run.
            foreach (var oTbl in Project.DB._Tables)
            {
                LoadTableVariables(oTbl);
                if (!string.IsNullOrEmpty(oTbl.TblUserIDFld) && !oTbl.FieldExist(oTbl.TblUserIDFld))
                    oTbl.TblUserIDFld = string.Empty;
                oTbl.TblSysGenUnits = string.Empty;
                oTbl.TblSysGenOption = string.Empty;
                oTbl.TblUserGenOption = string.Empty;

                // reset options
                if (oTbl.TblIsMaster)
                    oTbl.TblIsMaster = false;

                // The master, detail and add-option flags are cleared for every table here. They
                // are set again only by the master/detail loop and by lookup fields that allow
                // adding, so values from an earlier validation do not linger.
                if (oTbl.TblIsDetail)
                    oTbl.TblIsDetail = false;

                if (oTbl.TblAddOpt)
                    oTbl.TblAddOpt = false;
            }

            // The security table is validated only in the "Both" and "Use Table" modes. If the
            // table is missing or lacks the login ID or password field, "Both" falls back to "Hard
            // Code" and "Use Table" to "None", and the table and both field names are cleared.
            if (Project.SecType == "Both" || Project.SecType == "Use Table")
            {
                var oSecTbl = Project.DB.TableItem(Project.SecTbl);
                if (oSecTbl == null || !oSecTbl.FieldExist(Project.SecLoginIDFld) || !oSecTbl.FieldExist(Project.SecPasswdFld))
                {
                    // Nulling the table here makes every optional security field check below fail,
                    // so all of them are cleared along with the table.
                    oSecTbl = null;
                    if (Project.SecType == "Both")
                        Project.SecType = "Hard Code";
                    else if (Project.SecType == "Use Table")
                        Project.SecType = "None";
                    Project.SecTbl = string.Empty;
                    Project.SecLoginIDFld = string.Empty;
                    Project.SecPasswdFld = string.Empty;
                }
                // Each optional security field survives only while it names a field of the
                // security table; an empty setting is left alone.
                if (!string.IsNullOrEmpty(Project.DB.SecuUserIDFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.DB.SecuUserIDFld))
                        Project.DB.SecuUserIDFld = string.Empty;
                }
                if (!string.IsNullOrEmpty(Project.DB.SecuParentUserIDFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.DB.SecuParentUserIDFld))
                        Project.DB.SecuParentUserIDFld = string.Empty;
                }
                if (!string.IsNullOrEmpty(Project.DB.SecUserLevelFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.DB.SecUserLevelFld))
                        Project.DB.SecUserLevelFld = string.Empty;
                }
                if (!string.IsNullOrEmpty(Project.SecEmailFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.SecEmailFld))
                        Project.SecEmailFld = string.Empty;
                }
                if (!string.IsNullOrEmpty(Project.SecRegisterActivateFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.SecRegisterActivateFld))
                        Project.SecRegisterActivateFld = string.Empty;
                }
                if (!string.IsNullOrEmpty(Project.DB.SecUserProfileFld))
                {
                    if (oSecTbl == null || !oSecTbl.FieldExist(Project.DB.SecUserProfileFld))
                        Project.DB.SecUserProfileFld = string.Empty;
                }

                // Dynamic user levels need both the level table and the privilege table plus all
                // five of their fields. If any one is missing, the feature is turned off and all
                // seven table and field names are cleared together, so no partial setup remains.
                if (Project.DB.UseDynamicUserLevel)
                {
                    var oLevelTbl = Project.DB.TableItem(Project.DB.UserLevelTbl);
                    var oLevelPrivTbl = Project.DB.TableItem(Project.DB.UserLevelPrivTbl);
                    if (oLevelTbl == null || !oLevelTbl.FieldExist(Project.DB.UserLevelIdFld) || !oLevelTbl.FieldExist(Project.DB.UserLevelNameFld) ||
                        oLevelPrivTbl == null || !oLevelPrivTbl.FieldExist(Project.DB.UserLevelPrivTblNameFld) || !oLevelPrivTbl.FieldExist(Project.DB.UserLevelPrivUserLevelFld) ||
                        !oLevelPrivTbl.FieldExist(Project.DB.UserLevelPrivPrivFld))
                    {
                        Project.DB.UseDynamicUserLevel = false;
                        Project.DB.UserLevelTbl = string.Empty;
                        Project.DB.UserLevelIdFld = string.Empty;
                        Project.DB.UserLevelNameFld = string.Empty;
                        Project.DB.UserLevelPrivTbl = string.Empty;
                        Project.DB.UserLevelPrivTblNameFld = string.Empty;
                        Project.DB.UserLevelPrivUserLevelFld = string.Empty;
                        Project.DB.UserLevelPrivPrivFld = string.Empty;
                    }
                }

                // A security table that is not selected for generation still gets an "info" unit
                // added, the same pattern used below for lookup, report source, audit and
                // dashboard source tables.
                if (oSecTbl != null && !oSecTbl.TblGen)
                {
                    oSecTbl.TblSysGenUnits = AddSysGenUnits(oSecTbl.TblSysGenUnits, "info");
                }
            }

            // Broken pairs are collected and deleted only after the loop, so Project.MasterDetails
            // is not changed while it is being enumerated.
            var oMasterDetailsToDel = new List<Tuple<string, string>>();
            foreach (var oMstDtl in Project.MasterDetails)
            {
                AGPTable oMTable = Project.DB.TableItem(oMstDtl.MasterTable), oDTable = Project.DB.TableItem(oMstDtl.DetailTable);
                var bEx1 = oMTable != null;
                var bEx2 = oDTable != null;

                if (bEx1 && bEx2)
                {
                    // One relation whose master field is missing makes the master side invalid,
                    // and likewise for the detail side, so a single bad relation drops the whole
                    // pair. A pair with no relations is kept as long as both tables exist.
                    foreach (AGPRelation oRel in oMstDtl.Relations)
                    {
                        if (!oMTable.FieldExist(oRel.MasterField))
                            bEx1 = false;
                        if (!oDTable.FieldExist(oRel.DetailField))
                            bEx2 = false;
                    }
                }

                if (bEx1 && bEx2)
                {
                    // Only tables selected for generation get the master or detail flag, though a
                    // valid pair is kept either way.
                    if (oMTable.TblGen)
                        oMTable.TblIsMaster = true;
                    if (oDTable.TblGen)
                        oDTable.TblIsDetail = true;
                }
                else
                {
                    oMasterDetailsToDel.Add(Tuple.Create(oMstDtl.MasterTable, oMstDtl.DetailTable));
                }
            }
            foreach (var oPair in oMasterDetailsToDel)
                Project.DeleteMasterDetail(oPair.Item1, oPair.Item2);
            // remove all non exist table/sql in menu
            var iMenusToDel = new List<int>();
            // A menu item is removed when it has no custom URL and no source and its URL is not
            // the name of an existing table. IDs are gathered first and deleted afterwards, as
            // with the master/detail pairs.
            foreach (var oMenu in Project._Menus)
            {
                if (!oMenu.MenuCustomUrl && string.IsNullOrEmpty(oMenu.MenuSource) && !Project.DB.TableExist(oMenu.MenuUrl))
                    iMenusToDel.Add(oMenu.MenuId);
            }
            foreach (var iMenuID in iMenusToDel)
                Project.DeleteMenu(iMenuID);

            // no duplicate variables for tables
            var sTblVars = new List<string>();
            // Variable clashes are checked only for generated tables, skipping custom reports that
            // do not include files. Names are compared in lower case, so "Orders" and "orders"
            // collide, and the first clash sets ProjErr and returns from ValidateProject.
            foreach (var oTbl in Project.DB._Tables)
            {
                if (oTbl.TblGen && (oTbl.TblType != "REPORT" || oTbl.TblReportType != "custom" || oTbl.IncludeFiles))
                {
                    if (sTblVars.Contains(oTbl.TblVar.ToLowerInvariant()))
                    {
                        Project.ProjErr = "Table variable '" + oTbl.TblVar + "' for table '" + oTbl.TblName + "' already exists. Generation aborted. Table name is case-insensitive, please rename the table name.";
                        return;
                    }

                    sTblVars.Add(oTbl.TblVar.ToLowerInvariant());

                    // Set when any field of this table has multi-update enabled; after the field
                    // loop the table's multi-update option is switched off if no field did.
                    bool bMultiUpdate = false;

                    // no duplicate variables for fields
                    var sFldVars = new List<string>();
                    foreach (AGPField oFld in oTbl._Fields)
                    {
                        // Field variables are compared in lower case within one table only, since
                        // sFldVars is recreated for each table; the same variable in two different
                        // tables is allowed.
                        if (sFldVars.Contains(oFld.FldVar.ToLowerInvariant()))
                        {
                            Project.ProjErr = "Field variable '" + oFld.FldVar + "' for table '" + oTbl.TblName + "' / field '" + oFld.FldName + "' already exists. Generated aborted. Field name is case-insensitive, please rename the field name.";
                            return;
                        }
                        sFldVars.Add(oFld.FldVar.ToLowerInvariant());

                        // A missing type name is filled in from the field's FldType through
                        // common.GetFldTypeName.
                        if (string.IsNullOrEmpty(oFld.FldTypeName))
                            oFld.FldTypeName = common.GetFldTypeName(oFld.FldType, 0);

                        // A report field with date search becomes a lookup on its own table, with
                        // its own name as both link and display field. The lookup checks below
                        // then validate it against the report table itself.
                        if (oTbl.TblType == "REPORT" && !string.IsNullOrEmpty(oFld.FldDateSearch))
                        {
                            oFld.FldSelectType = "Table";
                            oFld.FldTagLnkTbl = oTbl.TblName;
                            oFld.FldTagLnkFld = oFld.FldName;
                            oFld.FldTagLnkDisplay = oFld.FldName;
                        }

                        // A lookup is kept only if its table exists and has the link field, the
                        // display field and each of the optional second to fourth display fields
                        // that is set. Otherwise the field reverts to a "TEXT" tag and all lookup
                        // settings are cleared.
                        if (!string.IsNullOrEmpty(oFld.FldTagLnkTbl))
                        {
                            AGPTable oLnkTbl = Project.DB.TableItem(oFld.FldTagLnkTbl);
                            if (oLnkTbl == null || !oLnkTbl.FieldExist(oFld.FldTagLnkFld) || !oLnkTbl.FieldExist(oFld.FldTagLnkDisplay) ||
                                (!string.IsNullOrEmpty(oFld.FldTagLnkDisp2) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp2)) ||
                                (!string.IsNullOrEmpty(oFld.FldTagLnkDisp3) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp3)) ||
                                (!string.IsNullOrEmpty(oFld.FldTagLnkDisp4) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp4)))
                            {
                                // With the lookup table set to null here, the order-by, virtual
                                // lookup, parent select and auto-fill checks below all reset their
                                // settings too.
                                oLnkTbl = null;
                                oFld.FldHtmlTag = "TEXT";
                                oFld.FldTagLnkTbl = string.Empty;
                                oFld.FldTagLnkFld = string.Empty;
                                oFld.FldTagLnkDisplay = string.Empty;
                                oFld.FldTagLnkDisp2 = string.Empty;
                                oFld.FldTagLnkDisp3 = string.Empty;
                                oFld.FldTagLnkDisp4 = string.Empty;
                            }

                            // Multiple selection is kept only while AGPVars.GetFieldType maps the
                            // field's type to 3; any other result turns it off.
                            if (oFld.FldSelectMultiple)
                            {
                                if (AGPVars.GetFieldType(oFld.FldType) != 3)
                                    oFld.FldSelectMultiple = false;
                            }

                            if (!string.IsNullOrEmpty(oFld.FldTagLnkOrderBy))
                            {
                                if (oLnkTbl == null || !oLnkTbl.FieldExist(oFld.FldTagLnkOrderBy))
                                    oFld.FldTagLnkOrderBy = string.Empty;
                            }

                            // A virtual lookup is allowed only when the lookup table exists and
                            // has the same LinkDBID as this table.
                            if (oFld.FldVirtualLookup)
                            {
                                if (oLnkTbl == null || oLnkTbl.LinkDBID != oTbl.LinkDBID)
                                    oFld.FldVirtualLookup = false;
                            }

                            // Checks four parent-select slots: slot 0 uses the bare names and
                            // slots 1 to 3 append their number, so i = 2 reads FldParentSelect2,
                            // FldSelectFilterFld2 and FldParentSelectTbl2. The parent field is
                            // looked up in the table named by the slot's FldParentSelectTbl value,
                            // or in this table when that is empty. If the parent field, or the
                            // filter field in the lookup table, is missing, the first two values
                            // are cleared and the parent table name is left as it is.
                            for (int i = 0; i <= 3; i++)
                            {
                                var sVar1 = "FldParentSelect";
                                var sVar2 = "FldSelectFilterFld";
                                var sVar3 = "FldParentSelectTbl";

                                if (i > 0)
                                { 
                                    sVar1 += Convert.ToString(i);
                                    sVar2 += Convert.ToString(i);
                                    sVar3 += Convert.ToString(i);
                                }

                                var sVal1 = Convert.ToString(oFld.GetV(sVar1));
                                var sVal2 = Convert.ToString(oFld.GetV(sVar2));
                                var sVal3 = Convert.ToString(oFld.GetV(sVar3));

                                var oParentTbl = string.IsNullOrEmpty(sVal3) ? oTbl : Project.DB.TableItem(sVal3);

                                if ((oParentTbl == null || !oParentTbl.FieldExist(sVal1)) || oLnkTbl == null || !oLnkTbl.FieldExist(sVal2))
                                {
                                    oFld.SetV(sVar1, string.Empty);
                                    oFld.SetV(sVar2, string.Empty);
                                } 
                            }

                            // Auto-fill pairs source fields of the lookup table with target fields
                            // of this table, both stored as "||"-separated lists. The longer list
                            // is cut to the shorter one's length, then only pairs whose source and
                            // target both exist are kept. For sources "A||B||C" and targets "X||Y"
                            // the count is 2, and if B is missing in the lookup table the lists
                            // become "A" and "X". The strings are rewritten only when a pair was
                            // dropped, and auto-fill is turned off when none remain.
                            if (oFld.FldAutoFill)
                            {
                                if (oLnkTbl != null && !string.IsNullOrEmpty(oFld.FldAutoFillSourceFields) && !string.IsNullOrEmpty(oFld.FldAutoFillTargetFields))
                                {
                                    var sSourceFlds = oFld.FldAutoFillSourceFields.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                    var sTargetFlds = oFld.FldAutoFillTargetFields.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                    var iCount = Math.Min(sSourceFlds.Count, sTargetFlds.Count);
                                    if (sSourceFlds.Count > iCount)
                                        sSourceFlds.RemoveRange(iCount, sSourceFlds.Count - iCount);
                                    if (sTargetFlds.Count > iCount)
                                        sTargetFlds.RemoveRange(iCount, sTargetFlds.Count - iCount);

                                    var sSrcFlds = new List<string>();
                                    var sTgtFlds = new List<string>();

                                    for (int i = 0; i < iCount; i++)
                                    {
                                        if (oLnkTbl.FieldExist(sSourceFlds.ElementAt(i)) && oTbl.FieldExist(sTargetFlds.ElementAt(i)))
                                        {
                                            sSrcFlds.Add(sSourceFlds.ElementAt(i));
                                            sTgtFlds.Add(sTargetFlds.ElementAt(i));
                                        }
                                    }

                                    if (sSrcFlds.Count != sSourceFlds.Count)
                                    {
                                        oFld.FldAutoFillSourceFields = string.Join("||", sSrcFlds);
                                        oFld.FldAutoFillTargetFields = string.Join("||", sTgtFlds);
                                        if (sSrcFlds.Count == 0)
                                            oFld.FldAutoFill = false;
                                    }
                                }
                                else
                                {
                                    // Without a lookup table, or with either list empty, auto-fill
                                    // is switched off and both lists are cleared.
                                    oFld.FldAutoFill = false;
                                    oFld.FldAutoFillSourceFields = string.Empty;
                                    oFld.FldAutoFillTargetFields = string.Empty;
                                }
                            }

                            // A lookup table that is not generated gets an "info" unit added.
                            if (oLnkTbl != null && !oLnkTbl.TblGen)
                            {
                                oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "info");
                            }
                        }

                        // For file fields, each companion field (file name, type, size, image
                        // width and height) is cleared when it is set but is not a field of this
                        // table.
                        if (oFld.FldHtmlTag == "FILE")
                        {
                            if (!string.IsNullOrEmpty(oFld.FileNameFld) && !oTbl.FieldExist(oFld.FileNameFld))
                                oFld.FileNameFld = string.Empty;
                            if (!string.IsNullOrEmpty(oFld.FileTypeFld) && !oTbl.FieldExist(oFld.FileTypeFld))
                                oFld.FileTypeFld = string.Empty;
                            if (!string.IsNullOrEmpty(oFld.FileSizeFld) && !oTbl.FieldExist(oFld.FileSizeFld))
                                oFld.FileSizeFld = string.Empty;
                            if (!string.IsNullOrEmpty(oFld.ImageWidthFld) && !oTbl.FieldExist(oFld.ImageWidthFld))
                                oFld.ImageWidthFld = string.Empty;
                            if (!string.IsNullOrEmpty(oFld.ImageHeightFld) && !oTbl.FieldExist(oFld.ImageHeightFld))
                                oFld.ImageHeightFld = string.Empty;
                        }

                        // Link and tooltip source fields must likewise be fields of this table.
                        if (!string.IsNullOrEmpty(oFld.FldHrefFld) && !oTbl.FieldExist(oFld.FldHrefFld))
                        {
                            oFld.FldHrefFld = string.Empty; // does not exist, so need reset
                        }

                        if (!string.IsNullOrEmpty(oFld.FldTooltipFld) && !oTbl.FieldExist(oFld.FldTooltipFld))
                        {
                            oFld.FldTooltipFld = string.Empty; // does not exist, so need reset
                        }

                        // A lookup that allows adding new options marks its table with TblAddOpt,
                        // which was reset for all tables at the start. A lookup table that is not
                        // generated also gets the info, addopt, add and controller units. The
                        // table is found again by FldTagLnkTbl, which is empty for a lookup
                        // cleared above.
                        if (oFld.FldSelectAllowAdd)
                        {
                            AGPTable oLnkTbl = Project.DB.TableItem(oFld.FldTagLnkTbl);
                            if (oLnkTbl != null)
                            {
                                if (!oLnkTbl.TblAddOpt)
                                {
                                    oLnkTbl.TblAddOpt = true;
                                }
                                if (!oLnkTbl.TblGen)
                                {
                                    oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "info");
                                    oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "addopt");
                                    oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "add");
                                    oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "controller");
                                }
                            }
                        }

                        // Binary file fields in a report lead to the report's source table getting
                        // an "info" unit when that table is not generated.
                        if (oTbl.TblType == "REPORT" && oFld.FldHtmlTag == "FILE" && (oFld.FldType == GlobalData.EWFieldType.binary || oFld.FldType == GlobalData.EWFieldType.varbinary || oFld.FldType == GlobalData.EWFieldType.longvarbinary))
                        {
                            AGPTable oSrcTbl = Project.DB.TableItem(oTbl.TblRptSrc);
                            if (oSrcTbl != null && !oSrcTbl.TblGen)
                            {
                                oSrcTbl.TblSysGenUnits = AddSysGenUnits(oSrcTbl.TblSysGenUnits, "info");
                            }
                        }

                        // When either search operator is "BETWEEN", the first operator becomes
                        // "BETWEEN" and the second is cleared, so "=" with "BETWEEN" becomes
                        // "BETWEEN" with an empty second operator.
                        if (oFld.FldSrchOpr == "BETWEEN" || oFld.FldSrchOpr2 == "BETWEEN")
                        {
                            if (oFld.FldSrchOpr != "BETWEEN")
                                oFld.FldSrchOpr = "BETWEEN";
                            if (!string.IsNullOrEmpty(oFld.FldSrchOpr2))
                                oFld.FldSrchOpr2 = string.Empty;
                        }

                        if (oFld.FldMultiUpdate)
                            bMultiUpdate = true; // found a multi-update field in the current table
                    }
                    if (oTbl.TblMultiUpdate && !bMultiUpdate)
                        oTbl.TblMultiUpdate = false; // turn off the multi update option for the current table, because no field is multi-update
                    // Phrases on lookup display attributes hold a field name of the lookup table.
                    // A phrase is cleared when its table, its field, that field's lookup table or
                    // the named lookup field is missing. The pass covers all project field phrases
                    // and runs once for each table that reaches this point.
                    var lkFlds = new string[] { "FldTagLnkDisplay", "FldTagLnkDisp2", "FldTagLnkDisp3", "FldTagLnkDisp4" };
                    foreach (AGPLanguage.AGFieldPhrase oFldPhrase in Project.FieldPhrases)
                    {
                        if (lkFlds.Contains(oFldPhrase.FieldAttribute) && !string.IsNullOrEmpty(oFldPhrase.Phrase))
                        {
                            var oPhraseTbl = Project.DB.TableItem(oFldPhrase.TableName);
                            if (oPhraseTbl == null)
                                oFldPhrase.Phrase = string.Empty;
                            else
                            {
                                var oPhraseFld = oPhraseTbl.FieldItem(oFldPhrase.FieldName);
                                if (oPhraseFld == null)
                                    oFldPhrase.Phrase = string.Empty;
                                else
                                {
                                    var oLookupTbl = Project.DB.TableItem(oPhraseFld.FldTagLnkTbl);
                                    if (oLookupTbl == null)
                                        oFldPhrase.Phrase = string.Empty;
                                    else if (!oLookupTbl.FieldExist(oFldPhrase.Phrase))
                                        oFldPhrase.Phrase = string.Empty;
                                }
                            }
                        }
                    }
                }
            }

            // TryParse leaves the flag false when AuditTrailToDB is missing or is not boolean
            // text, and the audit table is then not touched.
            bool bAuditToDB = false;
            bool.TryParse(Convert.ToString(GetV("AuditTrailToDB")), out bAuditToDB);
            if (bAuditToDB)
            {
                // The configured audit table gets an "info" unit when it exists but is not
                // generated.
                string sTbl = Convert.ToString(GetV("AuditTrailTable"));
                AGPTable oTbl = Project.DB.TableItem(sTbl);
                if (oTbl != null && !oTbl.TblGen)
                {
                    oTbl.TblSysGenUnits = AddSysGenUnits(oTbl.TblSysGenUnits, "info");
                }
            }

            // Charts on dashboard tables are cleared. For a generated dashboard, TblGenList is
            // read as comma-separated name=value items, and bit 0 of the "dashboard" value decides
            // whether its items are processed. A missing entry, or a value that fails to convert,
            // leaves processing on. For example, "dashboard=2" gives 2 & 1 = 0 and skips the
            // items, while "dashboard=3" processes them.
            foreach (var oTbl in Project.DB._Tables)
            {
                if (oTbl.TblReportType == "dashboard")
                {
                    if (oTbl.ChartCount > 0)
                        oTbl._Charts.Clear();

                    if (oTbl.TblGen)
                    {
                        bool bDashboardItems = true;
                        var sGenList = oTbl.TblGenList;
                        if (!string.IsNullOrEmpty(sGenList))
                        {
                            sGenList = sGenList.Trim();
                            var sItems = sGenList.Split(new char[] { ',' });
                            foreach (var sItem in sItems)
                            {
                                var sNameType = sItem.Split(new char[] { '=' });
                                try
                                {
                                    if (sNameType.Length >= 2 && sNameType[0] == "dashboard")
                                    {
                                        int iVal = Convert.ToInt32(sNameType[1]);
                                        bDashboardItems = (iVal & 1) == 1;
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (bDashboardItems)
                        {
                            foreach (var oItem in oTbl._DashboardItems)
                            {
                                var oSrcTbl = Project.DB.TableItem(oItem.SourceTable);
                                // A table item switches its source table on for generation with an
                                // empty generation list. Type is compared in lower case, and a
                                // null type matches neither branch.
                                if (oItem.Type?.ToLowerInvariant() == "table")
                                {
                                    if (oSrcTbl != null)
                                    {
                                        if (!oSrcTbl.TblGen)
                                        {
                                            oSrcTbl.TblGen = true;
                                            oSrcTbl.TblGenList = "";
                                        }
                                    }
                                }
                                else if (oItem.Type?.ToLowerInvariant() == "chart")
                                {
                                    // For a chart item, sGenFor is the source table's report type
                                    // followed by "info" in lower case, such as "summaryinfo" for
                                    // report type "Summary". A source table that is not generated
                                    // but has the chart gets this unit added.
                                    if (oSrcTbl != null)
                                    {
                                        var oSrcChart = oSrcTbl.ChartItem(oItem.SourceChart);
                                        var sGenFor = (oSrcTbl.TblReportType + "info").ToLowerInvariant();
                                        if (!oSrcTbl.TblGen && oSrcChart != null)
                                        {
                                            // under this case, need to allow showing of chart, so need to do a custom generation
                                            oSrcTbl.TblSysGenUnits = AddSysGenUnits(oSrcTbl.TblSysGenUnits, sGenFor);
                                        }

                                        // In the source table's TblGenList, the entry named
                                        // sGenFor gets bit 0 set, so "summaryinfo=2" becomes
                                        // "summaryinfo=3" and an odd value stays the same. A
                                        // non-numeric value is skipped by the empty catch. The
                                        // chart's own generation list is emptied afterwards.
                                        sGenList = oSrcTbl.TblGenList;
                                        if (!string.IsNullOrEmpty(sGenList))
                                        {
                                            sGenList = sGenList.Trim();
                                            var sItems = sGenList.Split(new char[] { ',' });
                                            foreach (var sItem in sItems)
                                            {
                                                var sNameType = sItem.Split(new char[] { '=' });
                                                try
                                                {
                                                    if (sNameType.Length >= 2 && sNameType[0] == sGenFor)
                                                    {
                                                        int iVal = Convert.ToInt32(sNameType[1]);
                                                        iVal |= 1; // found, OR with 1 to set the bit 0 to on
                                                        oSrcTbl.TblGenList = sGenList.Replace(sItem, sGenFor + "=" + Convert.ToString(iVal));
                                                        break;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }

                                        if (oSrcChart != null)
                                            oSrcChart.ChartGenList = "";
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var bAutoAddCrudAdvanced = true;
            if (bAutoAddCrudAdvanced)
            {
                // Every loaded table that is not generated and is not a report gets an "info"
                // unit.
                foreach (var oTbl in Project.DB._Tables)
                {
                    if (oTbl.TblLoaded && !oTbl.TblGen && oTbl.TblType != "REPORT")
                    {
                        oTbl.TblSysGenUnits = AddSysGenUnits(oTbl.TblSysGenUnits, "info");
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when the file does not exist; otherwise it returns the cache's result for
        /// this group and key against the file's last-write time and length. CheckExtensionCache
        /// treats only 0 as unchanged.
        /// </summary>
        private int CheckCache(string sGroup, string sKey, string sFile)
        {
            if (File.Exists(sFile))
            {
                var oFileInfo = new FileInfo(sFile);
                return Project.GenCache.CheckCache(sGroup, sKey, oFileInfo.LastWriteTime, oFileInfo.Length);
            }
            return -1;
        }

        /// <summary>
        /// Records a file's last-write time and length; a directory is recorded with its time and
        /// length 0, and a path that is neither is not recorded.
        /// </summary>
        private void WriteCache(string sGroup, string sKey, string sFile)
        {
            if (File.Exists(sFile))
            {
                var oFileInfo = new FileInfo(sFile);
                Project.GenCache.AddCache(sGroup, sKey, oFileInfo.LastWriteTime, oFileInfo.Length);
            }
            else if (Directory.Exists(sFile))
            {
                var oDirInfo = new DirectoryInfo(sFile);
                Project.GenCache.AddCache(sGroup, sKey, oDirInfo.LastWriteTime, 0);
            }
        }

        /// <summary>
        /// Builds the cache path from the control ID with dots turned into underscores, the tag
        /// extension and the cache extension, joined with a backslash. CtrlID "a.b" with tag
        /// extension "x" and cache extension "tmp" gives CacheFolder\a_bx.tmp.
        /// </summary>
        private string GetTmpFileName(AGPControl Ctrl)
        {
            string sCtrlID = Ctrl.CtrlID;
            sCtrlID = sCtrlID.Replace(".", "_");
            return Project.GenCache.CacheFolder + "\\" + sCtrlID + Ctrl.CtrlTagExt + "." + Project.GenCacheExt;
        }


        /// <summary>
        /// Returns false with p_projerrcode 1 when the extension is not part of the project or its
        /// control file is missing. It returns false without setting a code when the controls fail
        /// to load. On success, Project.Controls has been changed in place by the extension's
        /// actions.
        /// </summary>
        private bool MergeExtension(string sFn, string sExtensionName)
        {
            // check to ensure the extension filename is in the project
            if (!Project.ExtensionExist(sExtensionName))
            {
                AGPVars.p_projerrcode = 1;
                return false;
            }

            // check if control xml file exists
            if (!File.Exists(sFn))
            {
                AGPVars.p_projerrcode = 1;
                return false;
            }

            // need to load all the controls from the control.xml
            if (!Project.LoadControls(sFn, ref Project.ExtControls, ref Project.ExtControlFileMetaData, false))
            {
                return false;
            }

            // Only CheckVersion results from -1 to 1 are accepted; anything else records error
            // code 3 and the extension's version for reporting.
            int iVer = CheckVersion(AGPVars.ProductVersion, Project.ExtControlFileMetaData["version"]);
            if (iVer < -1 || iVer > 1)
            {
                AGPVars.p_projerrcode = 3;
                AGPVars.p_projver_ext = Project.ExtControlFileMetaData["version"];
                return false;
            }

            // Every "*" placeholder outside copy controls becomes "cs". This must happen before the
            // merge loop, because "change" matches controls on CtrlTagExt.
            var sLang = "cs";

            // replace the language placeholder in the file names and tag extension
            foreach (AGPControl oExtCtrl in Project.ExtControls)
            {
                if (oExtCtrl.CtrlType == "copy") continue;
                oExtCtrl.CtrlOExt = oExtCtrl.CtrlOExt.Replace("*", sLang);
                oExtCtrl.CtrlIFiles = oExtCtrl.CtrlIFiles.Replace("*", sLang);
                oExtCtrl.CtrlTagExt = oExtCtrl.CtrlTagExt.Replace("*", sLang);
                foreach (var oSession in oExtCtrl.SessionList)
                    oSession.SessIFile = oSession.SessIFile.Replace("*", sLang);
            }


            // Controls are applied in file order, each stamped with the extension name that
            // MergeSessions later copies to its sessions. An "add" control is appended, and a
            // "delete" control is removed. A "change" control merges its sessions into the first
            // project control with the same ID, type and tag extension, and is ignored when none
            // matches. Any other action does nothing.
            for (int j = 0; j < Project.ExtControls.Count; j++)
            {
                AGPControl NCtrl = Project.ExtControls.ElementAt(j);
                NCtrl.CtrlExt = sExtensionName;
                // depending on the control action, do something
                if (NCtrl.CtrlAction == "add")
                {
                    Project.AddControl(NCtrl);
                }
                else if (NCtrl.CtrlAction == "change")
                {
                    for (int k = 0; k < Project.Controls.Count; k++)
                    {
                        AGPControl OCtrl = Project.Controls.ElementAt(k);
                        if (OCtrl.CtrlID == NCtrl.CtrlID && OCtrl.CtrlType == NCtrl.CtrlType && OCtrl.CtrlTagExt == NCtrl.CtrlTagExt)
                        {
                            // MergeSessions only mutates the two controls and never reassigns
                            // them, so passing these loop locals by ref affects nothing but the
                            // objects themselves.
                            MergeSessions(ref OCtrl, ref NCtrl);
                            break;
                        }
                    }
                }
                else if (NCtrl.CtrlAction == "delete")
                {
                    Project.DeleteControl(NCtrl);
                }
            }

            return true;

        }


        /// <summary>
        /// Returns false as soon as control.xml or any include or session file it names gives a
        /// CheckCache result other than 0, meaning the extension must be reloaded. It returns true
        /// when the extension is not in the project, when control.xml is missing or fails to load,
        /// or when every existing file matches.
        /// </summary>
        private bool CheckExtensionCache(string sExtensionName)
        {
            if (!Project.ExtensionExist(sExtensionName))
                return true;

            // mainly to check whether the extension need to be reloaded
            var iChkRet = 0;
            string sDir = common.GetCurrentTemplateFolder(sExtensionName);

            string sCtrlFile = common.CombinePath(sDir, "control.xml");

            string sExtFile = string.Empty;

            string sExtPath = string.Empty;

            if (File.Exists(sCtrlFile))
            {
                if (Project.LoadControls(sCtrlFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, false))
                {
                    // control.xml is checked before any file its controls name, so a changed
                    // control file ends the scan immediately.
                    iChkRet = CheckCache("extensionfiles", sExtensionName + "\\control.xml", sCtrlFile);
                    if (iChkRet != 0)
                        return false;

                    for (int j = 0; j < Project.ExtControls.Count; j++)
                    {
                        AGPControl NCtrl = Project.ExtControls.ElementAt(j);
                        // Files of copy controls are not checked; the type comparison here ignores
                        // letter case.
                        if (NCtrl.CtrlType.ToLowerInvariant() != "copy")
                        {
                            sExtFile = NCtrl.CtrlIFiles;
                            if (!string.IsNullOrEmpty(sExtFile))
                            {
                                // An include file is read from the control's own subfolder when
                                // CtrlIFolder is set, but its cache key uses only the extension
                                // name and file name, matching the key WriteExtensionCache writes.
                                sExtPath = sDir;
                                if (!string.IsNullOrEmpty(NCtrl.CtrlIFolder))
                                    sExtPath = common.CombinePath(sExtPath, NCtrl.CtrlIFolder);
                                sExtPath = common.CombinePath(sExtPath, sExtFile);
                                // A file that does not exist is skipped rather than treated as
                                // changed, although CheckCache would return -1 for it.
                                if (File.Exists(sExtPath))
                                {
                                    iChkRet = CheckCache("extensionfiles", sExtensionName + "\\" + sExtFile, sExtPath);
                                    if (iChkRet != 0)
                                        return false;
                                }
                            }

                            for (int k = 0; k < NCtrl.SessionList.Count; k++)
                            {
                                sExtFile = NCtrl.SessionList.ElementAt(k).SessIFile;
                                if (!string.IsNullOrEmpty(sExtFile))
                                {
                                    // Session files are resolved against the extension folder
                                    // directly, without CtrlIFolder.
                                    sExtPath = common.CombinePath(sDir, sExtFile);
                                    if (File.Exists(sExtPath))
                                    {
                                        iChkRet = CheckCache("extensionfiles", sExtensionName + "\\" + sExtFile, sExtPath);
                                        if (iChkRet != 0)
                                            return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Records the same files under the same keys that CheckExtensionCache checks, so a later
        /// check compares like with like. Nothing is written when the extension is not in the
        /// project, control.xml is missing or its controls fail to load. Any change to the file set
        /// or key format has to be made in both methods.
        /// </summary>
        private void WriteExtensionCache(string sExtensionName)
        {
            if (!Project.ExtensionExist(sExtensionName))
                return;

            string sDir = common.GetCurrentTemplateFolder(sExtensionName);

            string sCtrlFile = common.CombinePath(sDir, "control.xml");

            if (!File.Exists(sCtrlFile))
                return;

            string sExtFile = string.Empty;
            string sExtPath = string.Empty;

            if (Project.LoadControls(sCtrlFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, false))
            {

                WriteCache("extensionfiles", sExtensionName + "\\control.xml", sCtrlFile);

                for (int j = 0; j < Project.ExtControls.Count; j++)
                {
                    AGPControl NCtrl = Project.ExtControls.ElementAt(j);
                    if (NCtrl.CtrlType.ToLowerInvariant() != "copy")
                    {
                        sExtFile = NCtrl.CtrlIFiles;

                        if (!string.IsNullOrEmpty(sExtFile))
                        {
                            sExtPath = sDir;
                            if (!string.IsNullOrEmpty(NCtrl.CtrlIFolder))
                                sExtPath = common.CombinePath(sExtPath, NCtrl.CtrlIFolder);
                            sExtPath = common.CombinePath(sExtPath, sExtFile);
                            if (File.Exists(sExtPath))
                                WriteCache("extensionfiles", sExtensionName + "\\" + sExtFile, sExtPath);
                        }

                        for (int k = 0; k < NCtrl.SessionList.Count; k++)
                        {
                            sExtFile = NCtrl.SessionList.ElementAt(k).SessIFile;
                            if (!string.IsNullOrEmpty(sExtFile))
                            {
                                sExtPath = common.CombinePath(sDir, sExtFile);
                                if (File.Exists(sExtPath))
                                    WriteCache("extensionfiles", sExtensionName + "\\" + sExtFile, sExtPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies each new session in list order, first stamping it with the control's extension
        /// name. "add" inserts it at its own location and location type. "change" replaces the
        /// session with the same value only when one exists. "delete" removes by value without
        /// checking first.
        /// </summary>
        private void MergeSessions(ref AGPControl oCtrl, ref AGPControl nCtrl)
        {
            for (int i = 0; i < nCtrl.SessionCount; i++)
            {
                AGPSession NSess = nCtrl.SessionList.ElementAt(i);
                NSess.SessExt = nCtrl.CtrlExt;
                if (NSess.SessAction == "add")
                {
                    oCtrl.AddSession(NSess, NSess.SessLocation, NSess.SessLocType);
                }
                else if (NSess.SessAction == "change")
                {
                    for (int j = 0; j < oCtrl.SessionCount; j++)
                    {
                        AGPSession OSess = oCtrl.SessionList.ElementAt(j);
                        if (OSess.SessValue == NSess.SessValue)
                        {
                            oCtrl.ChangeSession(NSess.SessValue, NSess);
                            break;
                        }
                    }
                }
                else if (NSess.SessAction == "delete")
                {
                    oCtrl.DeleteSession(NSess.SessValue);
                }
            }
        }
    }
}
