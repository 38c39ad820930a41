/*
 * Copies table, field, chart, master/detail and phrase settings within a project, converts a
 * custom view into a database view, adds report tables and charts, and counts how far the
 * project's tables differ from the live database. The setting copies read public properties by
 * reflection and write them to the same-named property of the target, skipping exception lists,
 * names ending in _Serialized and null values. Failures are reported through Project.ProjErr
 * alongside a false or zero result. Schema checks load into Project.DBSchema or
 * Project.CustomViewSchema, and most paths set these back to null once done; a full CheckDB that
 * finds differences keeps Project.DBSchema. The report, chart, unload and check methods return
 * early when DBCnt is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ProjectGeneration
{
    public partial class ProjectGenerator
    {
        /// <summary>
        /// Turns a custom view into an ordinary view whose definition is read from the database
        /// under TargetName, keeping the project's settings for every column. Returns false without
        /// setting ProjErr when a name is empty or SourceName is not a project table; every later
        /// failure sets ProjErr. On success the table is renamed to TargetName when the names
        /// differ.
        /// </summary>
        public bool ChangeCustomViewToView(string SourceName, string TargetName)
        {
            if (string.IsNullOrEmpty(SourceName) || string.IsNullOrEmpty(TargetName))
                return false;
            if (!Project.DB.TableExist(SourceName))
                return false;

            AGPTable sourceTable = Project.DB.TableItem(SourceName);
            // Only a table typed CUSTOMVIEW whose last check left TblCustomError empty can be
            // converted.
            if (sourceTable.TblType != "CUSTOMVIEW")
            {
                Project.ProjErr = "Source table is not a custom view.";
                return false;
            }
            if (!string.IsNullOrEmpty(sourceTable.TblCustomError))
            {
                Project.ProjErr = "Custom view has error.";
                return false;
            }

            AGPDatabase db = Project.DB;
            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true;
            // Loads only TargetName, over the same connection settings as Project.DB, into a
            // separate schema object; a nonzero result or anything other than exactly one table
            // means the view could not be read.
            int loadResult = Project.CustomViewSchema.LoadDb(db.DBName, db.DBType, db.DBPath, db.DBPhyPath, db.DBUseServerMapPath, db.DBConnstr, db.DBSchema, db.DBHost, db.DBPort, db.DBUID, db.DBPwd, db.DBSID, db.DBConnectionMethod, db.DBURL, db.DBEncoding, TargetName, string.Empty, db.DBSslCaCert, db.DBSslCert, db.DBSslCipherList, db.DBSslKey, db.DBSslMode);
            if (loadResult != 0 || Project.CustomViewSchema.TableCount != 1)
            {
                // Each failure after the load sets CustomViewSchema back to null so no one-view
                // schema is left in the project.
                Project.CustomViewSchema = null;
                Project.ProjErr = "Load view failed.";
                return false;
            }

            AGPTable viewTable = Project.CustomViewSchema.TableItem(1);
            // With equal counts, the name check below rejects any column the view adds: source A,
            // B, C against view A, B, D passes here and fails on D.
            if (viewTable.FieldCount != sourceTable.FieldCount)
            {
                Project.CustomViewSchema = null;
                Project.ProjErr = "Fields mismatched.";
                return false;
            }
            // All names are checked before any field is touched, so a mismatch returns with the
            // source table unchanged.
            foreach (AGPField viewField in viewTable._Fields)
            {
                if (!sourceTable.FieldExist(viewField.FldName))
                {
                    Project.CustomViewSchema = null;
                    Project.ProjErr = "Fields mismatched.";
                    return false;
                }
            }
            foreach (AGPField viewField in viewTable._Fields)
            {
                if (sourceTable.FieldExist(viewField.FldName))
                {
                    AGPField targetField = sourceTable.FieldItem(viewField.FldName);
                    // Database properties of each column come from the view; the field then stops
                    // being an alias and loses the source name, table and field that
                    // LoadSourceNames works with.
                    CopyFieldSchema(viewField, ref targetField, false);
                    targetField.FldAlias = false;
                    targetField.FldSourceName = string.Empty;
                    targetField.FldSourceTable = string.Empty;
                    targetField.FldSourceField = string.Empty;
                }
            }
            // The table takes whatever type the loaded view has and drops its custom SQL, so
            // CheckTable and ChkAllCustoms no longer treat it as CUSTOMVIEW.
            sourceTable.TblType = viewTable.TblType;
            sourceTable.TblCustomSQL = string.Empty;
            Project.CustomViewSchema = null;
            // Reports on the custom view are pointed at the new name before the rename.
            if (TargetName != SourceName)
            {
                Project.DB._Tables.FindAll(t => t.TblRptSrc == SourceName).ForEach(t => t.TblRptSrc = TargetName);
                Project.DB.ChangeTable(SourceName, TargetName);
            }
            return true;
        }

        /// <summary>
        /// Public entry that always copies phrases and templates along with the settings; whether
        /// master/detail relations are copied is left to the caller.
        /// </summary>
        public bool CopyTableSettings(string SourceTable, string TargetTable, bool CopyMasterDetails)
        {
            return _CopyTableSettings(SourceTable, TargetTable, true, CopyMasterDetails);
        }

        /// <summary>
        /// Copies onto an existing target table the public properties of the source table, then
        /// each field's settings and, optionally, phrases. Returns false before changing anything
        /// when either table is missing.
        /// </summary>
        private bool _CopyTableSettings(string SourceTable, string TargetTable, bool CopyPhrase = false, bool CopyMasterDetail = false)
        {
            if (!Project.DB.TableExist(SourceTable))
                return false;
            AGPTable source = Project.DB.TableItem(SourceTable);
            if (!Project.DB.TableExist(TargetTable))
                return false;
            AGPTable target = Project.DB.TableItem(TargetTable);

            // Relations are added only on request; see _CopyMasterDetails for how each one is
            // mapped to the target.
            if (CopyMasterDetail)
                _CopyMasterDetails(source, target);

            foreach (PropertyInfo sourceProp in source.GetType().GetProperties())
            {
                if (AGPVars.TableSyncExceptionList.Contains(sourceProp.Name) || sourceProp.Name.EndsWith("_Serialized"))
                    continue;
                // The property is looked up again on the target's runtime type, so a property the
                // target lacks or cannot write is skipped rather than failing.
                PropertyInfo targetProp = target.GetType().GetProperty(sourceProp.Name);
                if (targetProp != null && targetProp.CanWrite)
                {
                    object value = sourceProp.GetValue(source, null);
                    // Only null is skipped: value types and empty strings are always copied, while
                    // a null reference leaves the target's current value in place.
                    if (value != null)
                        targetProp.SetValue(target, value, null);
                }
            }

            // Each source field goes to the target field of the same name; _CopyFieldSettings
            // returns false without changes when the target has no such field, so differing column
            // sets do not stop the copy.
            foreach (AGPField field in source._Fields)
                _CopyFieldSettings(SourceTable, field.FldName, TargetTable, field.FldName, true, CopyPhrase);

            if (CopyPhrase)
            {
                // New phrases are gathered in a separate list and added after the loop, since
                // adding to a List<T> while a foreach walks it throws. Empty phrases are not
                // copied and the target's existing phrases are not checked, so each call adds
                // another set.
                List<AGPLanguage.AGTablePhrase> newPhrases = new List<AGPLanguage.AGTablePhrase>();
                foreach (AGPLanguage.AGTablePhrase phrase in Project.TablePhrases)
                {
                    if (!string.IsNullOrEmpty(phrase.Phrase) && phrase.TableName == SourceTable)
                    {
                        AGPLanguage.AGTablePhrase newPhrase = new AGPLanguage.AGTablePhrase();
                        newPhrase.LanguageId = phrase.LanguageId;
                        newPhrase.TableName = TargetTable;
                        newPhrase.TableAttribute = phrase.TableAttribute;
                        newPhrase.Phrase = phrase.Phrase;
                        newPhrases.Add(newPhrase);
                    }
                }
                Project.TablePhrases.AddRange(newPhrases);
            }
            return true;
        }

        /// <summary>
        /// For each relation in which the source table is master or detail, adds the same relation
        /// with the target in the source's place unless that pair already exists. A self-relation
        /// on the source yields both target-to-source and source-to-target. Field pairs keep their
        /// field names unchanged.
        /// </summary>
        private bool _CopyMasterDetails(AGPTable SourceTable, AGPTable TargetTable)
        {
            // The matching relations are collected into their own list before any relation is
            // added, and only those are copied.
            List<AGPMasterDetail> relations = Project.MasterDetails.FindAll(md => md.MasterTable == SourceTable.TblName || md.DetailTable == SourceTable.TblName);
            foreach (AGPMasterDetail md in relations)
            {
                if (md.MasterTable == SourceTable.TblName && !Project.MasterDetailExist(TargetTable.TblName, md.DetailTable))
                {
                    // Settings are copied only when AddMasterDetail reports success; the new
                    // relation is then fetched again by master and detail name.
                    if (Project.AddMasterDetail(TargetTable.TblName, md.DetailTable))
                        _CopyMasterDetail(md, Project.MasterDetailItem(TargetTable.TblName, md.DetailTable));
                }
                if (md.DetailTable == SourceTable.TblName && !Project.MasterDetailExist(md.MasterTable, TargetTable.TblName))
                {
                    if (Project.AddMasterDetail(md.MasterTable, TargetTable.TblName))
                        _CopyMasterDetail(md, Project.MasterDetailItem(md.MasterTable, TargetTable.TblName));
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the cascade and integrity flags and adds each field pair of mdo to mdn; pairs
        /// already on mdn are kept.
        /// </summary>
        private bool _CopyMasterDetail(AGPMasterDetail mdo, AGPMasterDetail mdn)
        {
            mdn.CascadeDelete = mdo.CascadeDelete;
            mdn.CascadeUpdate = mdo.CascadeUpdate;
            mdn.EnforceReferentialIntegrity = mdo.EnforceReferentialIntegrity;
            foreach (AGPRelation relation in mdo.Relations)
                mdn.AddRelation(relation.MasterField, relation.DetailField);
            return true;
        }

        /// <summary>
        /// Public entry that applies FieldSyncExceptionList and copies phrases and view/edit
        /// templates as well.
        /// </summary>
        public bool CopyFieldSettings(string SourceTable, string SourceField, string TargetTable, string TargetField)
        {
            return _CopyFieldSettings(SourceTable, SourceField, TargetTable, TargetField, true, true);
        }

        /// <summary>
        /// Copies one field's public properties onto another; both tables and both fields must
        /// already exist, and any missing one returns false with nothing changed. With
        /// bCheckException false, as LoadReport uses, names in FieldSyncExceptionList are copied
        /// too.
        /// </summary>
        private bool _CopyFieldSettings(string SourceTable, string SourceField, string TargetTable, string TargetField, bool bCheckException = true, bool bCopyPhrase = false)
        {
            if (!Project.DB.TableExist(SourceTable))
                return false;
            AGPTable srcTable = Project.DB.TableItem(SourceTable);
            if (!srcTable.FieldExist(SourceField))
                return false;
            AGPField srcField = srcTable.FieldItem(SourceField);
            if (!Project.DB.TableExist(TargetTable))
                return false;
            AGPTable destTable = Project.DB.TableItem(TargetTable);
            if (!destTable.FieldExist(TargetField))
                return false;
            AGPField destField = destTable.FieldItem(TargetField);

            foreach (PropertyInfo sourceProp in srcField.GetType().GetProperties())
            {
                // The _Serialized skip applies in both modes; only the exception list depends on
                // bCheckException.
                bool copy = !sourceProp.Name.EndsWith("_Serialized");
                if (copy && bCheckException)
                    copy = !AGPVars.FieldSyncExceptionList.Contains(sourceProp.Name);
                if (!copy)
                    continue;
                PropertyInfo targetProp = destField.GetType().GetProperty(sourceProp.Name);
                if (targetProp != null && targetProp.CanWrite)
                {
                    object value = sourceProp.GetValue(srcField, null);
                    if (value != null)
                        targetProp.SetValue(destField, value, null);
                }
            }

            if (bCopyPhrase)
            {
                // Templates are copied under the same flag as phrases, before the field phrases.
                _CopyCustomViewEditTag(srcTable, srcField, destTable, destField);
                // Phrases are matched on both table and field name and re-keyed to the target
                // pair; as with table phrases they are added after the loop and without a
                // duplicate check.
                List<AGPLanguage.AGFieldPhrase> newPhrases = new List<AGPLanguage.AGFieldPhrase>();
                foreach (AGPLanguage.AGFieldPhrase phrase in Project.FieldPhrases)
                {
                    if (!string.IsNullOrEmpty(phrase.Phrase) && phrase.TableName == SourceTable && phrase.FieldName == SourceField)
                    {
                        AGPLanguage.AGFieldPhrase newPhrase = new AGPLanguage.AGFieldPhrase();
                        newPhrase.LanguageId = phrase.LanguageId;
                        newPhrase.TableName = TargetTable;
                        newPhrase.FieldName = TargetField;
                        newPhrase.FieldAttribute = phrase.FieldAttribute;
                        newPhrase.Phrase = phrase.Phrase;
                        newPhrases.Add(newPhrase);
                    }
                }
                Project.FieldPhrases.AddRange(newPhrases);
            }
            return true;
        }

        /// <summary>
        /// Copies the view and edit template scripts of the source field to the destination field.
        /// Each is copied only when the source field's template property is non-empty and a
        /// matching source script exists.
        /// </summary>
        private bool _CopyCustomViewEditTag(AGPTable SrcTable, AGPField SrcField, AGPTable DestTable, AGPField DestField)
        {
            if (!string.IsNullOrEmpty(SrcField.FldViewTemplate))
            {
                AGPCustomScript srcScript = Project.ScriptItem("Template", "Field", "ViewTemplate", "", SrcTable.TblName, SrcField.FldName);
                if (srcScript != null)
                {
                    // The script is looked up again after AddScript rather than taken from its
                    // result, and code is set only if that lookup finds it.
                    Project.AddScript("Template", "Field", "ViewTemplate", "", DestTable.TblName, DestField.FldName);
                    AGPCustomScript destScript = Project.ScriptItem("Template", "Field", "ViewTemplate", "", DestTable.TblName, DestField.FldName);
                    if (destScript != null)
                        destScript.ScriptCode = srcScript.ScriptCode;
                }
            }
            if (!string.IsNullOrEmpty(SrcField.FldEditTemplate))
            {
                AGPCustomScript srcScript = Project.ScriptItem("Template", "Field", "EditTemplate", "", SrcTable.TblName, SrcField.FldName);
                if (srcScript != null)
                {
                    Project.AddScript("Template", "Field", "EditTemplate", "", DestTable.TblName, DestField.FldName);
                    AGPCustomScript destScript = Project.ScriptItem("Template", "Field", "EditTemplate", "", DestTable.TblName, DestField.FldName);
                    if (destScript != null)
                        destScript.ScriptCode = srcScript.ScriptCode;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills FldSourceTable and FldSourceField from a FldSourceName of the form table.field,
        /// but only when that table and field exist in the project; otherwise the field is left as
        /// it was.
        /// </summary>
        private void LoadSourceNames(string sTableName, string sFieldName)
        {
            AGPTable table = Project.DB.TableItem(sTableName);
            if (table == null)
                return;
            AGPField field = table.FieldItem(sFieldName);
            if (field == null)
                return;
            string sourceName = field.FldSourceName;
            if (string.IsNullOrEmpty(sourceName))
                return;
            // Exactly one dot is required: "Orders.ID" gives two parts, while "dbo.Orders.ID"
            // gives three and is ignored.
            string[] parts = sourceName.Split('.');
            if (parts.Length != 2)
                return;
            string sourceTable = parts[0].Trim();
            // One character is removed from each end when the part starts with DBQuoteS and ends
            // with DBQuoteE: with quotes [ and ], "[Order Items]" becomes "Order Items".
            if (sourceTable.StartsWith(Project.DB.DBQuoteS) && sourceTable.EndsWith(Project.DB.DBQuoteE))
                sourceTable = sourceTable.Substring(1, sourceTable.Length - 2);
            string sourceField = parts[1].Trim();
            if (sourceField.StartsWith(Project.DB.DBQuoteS) && sourceField.EndsWith(Project.DB.DBQuoteE))
                sourceField = sourceField.Substring(1, sourceField.Length - 2);
            if (Project.DB.TableExist(sourceTable) && Project.DB.TableItem(sourceTable).FieldExist(sourceField))
            {
                field.FldSourceTable = sourceTable;
                field.FldSourceField = sourceField;
            }
        }

        /// <summary>
        /// Adds a new REPORT table named sTableName, optionally based on a loaded table
        /// sFromTableName whose fields it takes with all input and search flags off. Fails with
        /// ProjErr set when no database is loaded, the name is taken, or the source is missing or
        /// not loaded; an empty sFromTableName gives a report with no fields.
        /// </summary>
        public bool LoadReport(string sTableName, string sFromTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            if (Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Table/View " + sTableName + " already exists.";
                return false;
            }

            AGPTable fromTable = null;
            if (!string.IsNullOrEmpty(sFromTableName))
            {
                fromTable = Project.DB.TableItem(sFromTableName);
                if (fromTable == null || !fromTable.TblLoaded)
                {
                    Project.ProjErr = "Table/View " + sFromTableName + " not exist or loaded.";
                    return false;
                }
            }

            // The status window is shown before AddTable and is closed on both the failure path
            // and the success path; DoEvents lets it paint while the work runs on the UI thread.
            AGPVars.STATUS.ShowStatus2(WindowHandle, "Loading " + sTableName);
            AGPVars.STATUS.DispStatus("Please wait...");
            Application.DoEvents();

            if (!Project.DB.AddTable(sTableName))
            {
                AGPVars.STATUS.CloseStatus();
                Project.ProjErr = "Table '" + sTableName + "' cannot be added.";
                return false;
            }

            AGPTable report = Project.DB.TableItem(sTableName);
            report.TblType = "REPORT";
            report.TblRptSrc = sFromTableName;
            report.TblLoaded = true;
            report.TblGen = true;
            // Defaults are loaded before the user-ID field and security are taken from the source,
            // so those two override the defaults.
            report.LoadTableDefault();
            if (!string.IsNullOrEmpty(sFromTableName))
            {
                report.TblUserIDFld = fromTable.TblUserIDFld;
                report.TblSecurity = fromTable.TblSecurity;
                foreach (AGPField fromField in fromTable._Fields)
                {
                    // A field is configured only if AddField succeeds; one that cannot be added is
                    // skipped without failing the report.
                    if (report.AddField(fromField.FldName))
                    {
                        AGPField field = report.FieldItem(fromField.FldName);
                        // The copy ignores the exception list and skips phrases, and must run
                        // before the flags below, which it would otherwise set back to the source
                        // field's values.
                        _CopyFieldSettings(fromTable.TblName, fromField.FldName, report.TblName, field.FldName, false, false);
                        field.FldAdd = false;
                        field.FldView = false;
                        field.FldEdit = false;
                        field.FldSearch = false;
                        field.FldBasicSearch = false;
                        field.FldExtendedBasicSearch = false;
                        field.FldMultiUpdate = false;
                        field.FldRegister = false;
                    }
                }
            }
            AGPVars.STATUS.CloseStatus();
            // Extensions, menu and table variables are brought in line with the new table, and
            // ProjErr is cleared to mark success.
            AddTableToExtensions(sTableName);
            SyncMenu();
            CheckTblVar(false);
            Project.ProjErr = string.Empty;
            return true;
        }

        /// <summary>
        /// Adds chart sChartName to table sTableName; fails with ProjErr set when no database is
        /// loaded, the table is missing, the name is already used on that table, or AddChart fails.
        /// The new chart is then registered with extensions and the menu and made the table's
        /// current chart item.
        /// </summary>
        public bool LoadChart(string sChartName, string sTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            AGPTable table = Project.DB.TableItem(sTableName);
            if (table == null)
            {
                Project.ProjErr = "Chart source " + sTableName + " does not exist.";
                return false;
            }
            if (table.ChartExist(sChartName))
            {
                Project.ProjErr = "Chart " + sChartName + " already exists.";
                return false;
            }
            if (!table.AddChart(sChartName))
            {
                Project.ProjErr = "Add Chart " + sChartName + " failed.";
                return false;
            }
            // ProjErr is cleared before the follow-up calls, so any message they leave reaches the
            // caller.
            Project.ProjErr = string.Empty;
            AddChartToExtensions(sTableName, sChartName);
            SyncMenu();
            CheckTblVar(false);
            table.SetChartItem(sChartName);
            return true;
        }

        /// <summary>
        /// Creates sNewChartName on the same table as a copy of sOldChartName, with the same checks
        /// as LoadChart plus one for the old chart.
        /// </summary>
        public bool CopyChart(string sOldChartName, string sNewChartName, string sTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            AGPTable table = Project.DB.TableItem(sTableName);
            if (table == null)
            {
                Project.ProjErr = "Chart source " + sTableName + " does not exist.";
                return false;
            }
            AGPChart oldChart = table.ChartItem(sOldChartName);
            if (oldChart == null)
            {
                Project.ProjErr = "Chart " + sOldChartName + " does not exist.";
                return false;
            }
            if (table.ChartExist(sNewChartName))
            {
                Project.ProjErr = "Chart " + sNewChartName + " already exists.";
                return false;
            }
            if (!table.AddChart(sNewChartName))
            {
                Project.ProjErr = "Add Chart " + sNewChartName + " failed.";
                return false;
            }

            AGPChart newChart = table.ChartItem(sNewChartName);
            foreach (PropertyInfo sourceProp in oldChart.GetType().GetProperties())
            {
                // ChartCaption is skipped in any letter case, along with ChartSyncExceptionList
                // and _Serialized properties, so the new chart keeps whatever caption it got when
                // added.
                if (AGPVars.ChartSyncExceptionList.Contains(sourceProp.Name) || sourceProp.Name.EndsWith("_Serialized") || sourceProp.Name.ToLowerInvariant() == "chartcaption")
                    continue;
                PropertyInfo targetProp = newChart.GetType().GetProperty(sourceProp.Name);
                if (targetProp != null && targetProp.CanWrite)
                {
                    object value = sourceProp.GetValue(oldChart, null);
                    if (value != null)
                        targetProp.SetValue(newChart, value, null);
                }
            }
            // Extension settings are copied under the new name after the properties, then the menu
            // is synced and the copy becomes the table's current chart item.
            CopyChartToExtensions(sTableName, sOldChartName, sNewChartName);
            SyncMenu();
            table.SetChartItem(sNewChartName);
            return true;
        }

        /// <summary>
        /// Returns the project to an empty state: a new database object, empty link databases,
        /// extensions, relations, scripts and menus, reset language settings, cleared ProjErr and
        /// no security. Does nothing when DBCnt is 0.
        /// </summary>
        public void UnLoadDB()
        {
            if (DBCnt == 0)
                return;
            Project.DB = new AGPDatabase();
            Project.LinkDBs = new List<AGPLinkDatabase>();
            Project._Extensions = new List<AGPExtension>();
            Project.MasterDetails = new List<AGPMasterDetail>();
            Project.CustomScripts = new List<AGPCustomScript>();
            Project._Menus = new List<AGPMenu>();
            Project.Language.InitSettings();
            Project.ProjErr = string.Empty;
            ClearSecuritySetting();
            // A full collection followed by waiting for finalizers lets the dropped project
            // objects be reclaimed before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Security falls back to type "None" with every login, password and table setting emptied,
        /// so none of them names a table of the unloaded database.
        /// </summary>
        private void ClearSecuritySetting()
        {
            Project.SecType = "None";
            Project.SecLoginID = string.Empty;
            Project.SecPasswd = string.Empty;
            Project.SecTbl = string.Empty;
            Project.SecLoginIDFld = string.Empty;
            Project.SecPasswdFld = string.Empty;
        }

        /// <summary>
        /// Returns the total number of differences between project and database: schema tables
        /// first, then custom views, link tables and reports. Returns 0 both when no database is
        /// loaded and when the schema load fails; ProjErr, cleared here first, tells a failure
        /// apart from a match.
        /// </summary>
        public int CheckDB()
        {
            if (DBCnt == 0)
                return 0;
            Project.ProjErr = string.Empty;
            Project.ProjErrDb = string.Empty;
            int differences = ChkSchema("");
            // A schema load failure is reported only through ProjErr, so the later checks are
            // skipped.
            if (!string.IsNullOrEmpty(Project.ProjErr))
                return 0;
            differences += ChkAllCustoms();
            differences += ChkAllLinkTables();
            differences += ChkAllReports();
            return differences;
        }

        /// <summary>
        /// Checks one table according to its type and returns its difference count. A missing table
        /// or an unsupported type returns 1 with ProjErr set, so a result of 1 must be read
        /// together with ProjErr.
        /// </summary>
        public int CheckTable(string TableName)
        {
            if (DBCnt == 0)
                return 0;
            if (!Project.DB.TableExist(TableName))
            {
                Project.ProjErr = "Table not exist.";
                return 1;
            }
            AGPTable table = Project.DB.TableItem(TableName);
            if (table.TblType != "TABLE" && table.TblType != "VIEW" && table.TblType != "CUSTOMVIEW" && table.TblType != "LINKTABLE")
            {
                Project.ProjErr = "Incorrect table type.";
                return 1;
            }
            if (table.TblType == "CUSTOMVIEW")
                return ChkCustom(TableName);
            // A link table is checked as a one-item list for its linked database, pairing its name
            // there with its project name.
            if (table.TblType == "LINKTABLE")
                return ChkLinkTables(table.LinkDBID, new List<AGPLinkTable> { new AGPLinkTable { TableName = table.LinkTableName, ProjectTableName = TableName } });
            return ChkSchema(TableName);
        }

        /// <summary>
        /// Loads the live schema into Project.DBSchema and counts seven kinds of differences with
        /// project tables of type TABLE and VIEW: new, changed and deleted tables, key changes, and
        /// new, changed and deleted fields. An empty TableName checks everything and shows a status
        /// window; otherwise only that table is counted.
        /// </summary>
        private int ChkSchema(string TableName = "")
        {
            Project.DBSchema = new AGPDatabase();
            Project.DBSchema.DBLoadSchema = true;
            AGPDatabase db = Project.DB;

            // For SQL Server, the host and port parsed from the connection string overwrite those
            // on Project.DB when a host is found, so the load below uses the connection string's
            // values and Project.DB keeps them.
            if (db.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER"))
            {
                string[] hostPort = AGPVars.GetHostPortFromConnstr(db.DBConnstr);
                if (hostPort.Length >= 2 && !string.IsNullOrEmpty(hostPort[0]))
                {
                    if (hostPort[0] != db.DBHost)
                        db.DBHost = hostPort[0];
                    if (hostPort[1] != db.DBPort)
                        db.DBPort = hostPort[1];
                }
            }

            int loadResult = Project.DBSchema.LoadDb(db.DBName, db.DBType, db.DBPath, db.DBPhyPath, db.DBUseServerMapPath, db.DBConnstr, db.DBSchema, db.DBHost, db.DBPort, db.DBUID, db.DBPwd, db.DBSID, db.DBConnectionMethod, db.DBURL, db.DBEncoding, TableName, string.Empty, db.DBSslCaCert, db.DBSslCert, db.DBSslCipherList, db.DBSslKey, db.DBSslMode);
            // On failure ProjErr is rewritten to name the database and wrap the loader's own
            // message, ProjErrDb gets the database ID, and 0 is returned.
            if (loadResult != 0)
            {
                Project.ProjErrDb = db.DBID;
                Project.ProjErr = "Load database " + db.DBName + "(" + db.DBType + ") failed. Reason: " + Project.ProjErr;
                Project.DBSchema = null;
                return 0;
            }

            bool allTables = string.IsNullOrEmpty(TableName);
            if (allTables)
            {
                AGPVars.STATUS.ShowStatus2(WindowHandle, "Checking Database");
                AGPVars.STATUS.DispStatus("Please wait...");
            }

            int newTables = 0;
            int changedTables = 0;
            int deletedTables = 0;
            int keyChanges = 0;
            int newFields = 0;
            int changedFields = 0;
            int deletedFields = 0;

            // Tables are indexed from 1. First pass: each schema table against the project table
            // of the same name.
            for (int n = 1; n <= Project.DBSchema.TableCount; n++)
            {
                AGPTable schemaTable = Project.DBSchema.TableItem(n);
                if (!allTables && schemaTable.TblName != TableName)
                    continue;

                int added = 0;
                int changed = 0;
                int removed = 0;
                int matched = 0;
                if (Project.DB.TableExist(schemaTable.TblName))
                {
                    AGPTable table = Project.DB.TableItem(schemaTable.TblName);
                    // Only non-custom fields count as database columns; a custom field whose name
                    // appears in the schema is counted as added, since the database now has a real
                    // column of that name.
                    int dbFieldCount = 0;
                    foreach (AGPField field in table._Fields)
                    {
                        if (!field.FldIsCustom)
                            dbFieldCount++;
                    }
                    // Only TABLE and VIEW entries are compared, and only loaded ones have fields
                    // counted; a project table of another type with the same name adds nothing.
                    if (table.TblType == "TABLE" || table.TblType == "VIEW")
                    {
                        table.TblSchema = schemaTable.TblSchema;
                        if (table.TblLoaded)
                        {
                            // Keys are compared after common.SortKey, so the same key columns
                            // listed in another order do not count as a change; views never count
                            // key changes.
                            if (table.TblType == "TABLE" && common.SortKey(table.TblKey) != common.SortKey(schemaTable.TblKey))
                                keyChanges++;
                            bool tableChanged = false;
                            foreach (AGPField schemaField in schemaTable._Fields)
                            {
                                if (table.FieldExist(schemaField.FldName))
                                {
                                    AGPField field = table.FieldItem(schemaField.FldName);
                                    if (field.FldIsCustom)
                                    {
                                        added++;
                                        tableChanged = true;
                                    }
                                    else if (!ChkSchemaField(schemaField, field, false, ""))
                                    {
                                        changed++;
                                        tableChanged = true;
                                    }
                                    else
                                    {
                                        matched++;
                                    }
                                }
                                else
                                {
                                    added++;
                                    tableChanged = true;
                                }
                            }
                            if (schemaTable.FieldCount != dbFieldCount || tableChanged)
                                changedTables++;
                            // Fields neither changed nor matched are the deleted ones. Example:
                            // project fields a, b, c; schema a, b with a new type, d, e. Then
                            // matched 1, changed 1, added 2, removed 3 - 2 = 1, and the table
                            // counts as changed, adding 5 in all.
                            removed = dbFieldCount - (changed + matched);
                        }
                    }
                }
                else
                {
                    // A schema table missing from the project counts once as a new table and once
                    // per field.
                    added = schemaTable.FieldCount;
                    newTables++;
                }
                newFields += added;
                deletedFields += removed;
                changedFields += changed;
            }

            // Second pass: a project TABLE or VIEW with no schema table of the same name and type
            // counts as deleted, together with all its fields.
            for (int n = 1; n <= Project.DB.TableCount; n++)
            {
                AGPTable table = Project.DB.TableItem(n);
                if (!allTables && table.TblName != TableName)
                    continue;
                if (table.TblType == "TABLE" || table.TblType == "VIEW")
                {
                    bool inSchema = Project.DBSchema._Tables.Find(t => t.TblName == table.TblName && t.TblType == table.TblType) != null;
                    if (!inSchema)
                    {
                        deletedFields += table.FieldCount;
                        deletedTables++;
                    }
                }
            }

            if (allTables)
                AGPVars.STATUS.CloseStatus();

            // Every kind of difference has equal weight; a sum of 0 means the checked tables
            // match.
            int differences = newTables + changedTables + deletedTables + keyChanges + newFields + changedFields + deletedFields;
            // The loaded schema is kept only when the whole database was checked and something
            // differs, so SynchronizeDB never takes a one-table schema for the whole database.
            if (differences == 0 || !allTables)
                Project.DBSchema = null;
            return differences;
        }

        /// <summary>
        /// ChkSchema passes false and an empty string, so only ChkCustom reaches the tag
        /// comparison.
        /// </summary>
        private bool ChkSchemaField(AGPField FldSchema, AGPField Fld, bool bCustomView = false, string sFldTagValues = "")
        {
            // Same checks as ChkField plus the database default value, and for a custom view the
            // given tag values (when there are any) against the field's.
            return FldSchema.FldType == Fld.FldType
                && FldSchema.FldSize == Fld.FldSize
                && FldSchema.FldUniqueIdx == Fld.FldUniqueIdx
                && FldSchema.FldZeroLen == Fld.FldZeroLen
                && FldSchema.FldAutoIncrement == Fld.FldAutoIncrement
                && FldSchema.FldAttribute == Fld.FldAttribute
                && FldSchema.FldReq == Fld.FldReq
                && FldSchema.FldDbDefault == Fld.FldDbDefault
                && (!bCustomView || string.IsNullOrEmpty(sFldTagValues) || CompareTagValues(sFldTagValues, Fld.FldTagValues));
        }

        private bool ChkField(AGPField FldSchema, AGPField Fld)
        {
            return FldSchema.FldType == Fld.FldType
                && FldSchema.FldSize == Fld.FldSize
                && FldSchema.FldUniqueIdx == Fld.FldUniqueIdx
                && FldSchema.FldZeroLen == Fld.FldZeroLen
                && FldSchema.FldAutoIncrement == Fld.FldAutoIncrement
                && FldSchema.FldAttribute == Fld.FldAttribute
                && FldSchema.FldReq == Fld.FldReq;
        }

        /// <summary>
        /// Tag lists are entries separated by |, each starting with a key before an optional comma.
        /// Two lists match when identical, or when they hold the same number of non-empty entries
        /// with the same keys in the same order; text after the first comma is ignored. Example:
        /// "1,Yes|0,No|" and "1,On|0,Off" match, while "0,No|1,Yes" does not.
        /// </summary>
        private bool CompareTagValues(string TagVal1, string TagVal2)
        {
            if (TagVal1 == TagVal2)
                return true;
            string[] values1 = TagVal1.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            string[] values2 = TagVal2.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (values1.Length != values2.Length)
                return false;
            for (int i = 0; i < values1.Length; i++)
            {
                string[] parts1 = values1[i].Split(',');
                string[] parts2 = values2[i].Split(',');
                if (parts1[0] != parts2[0])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns TagVal1's entries in order, each with its text after the key replaced by the
        /// second comma part of the first TagVal2 entry with the same key, each followed by |.
        /// Example: "1,Yes|0,No" merged with "0,Off" gives "1,Yes|0,Off|"; an empty TagVal1 gives
        /// an empty string.
        /// </summary>
        private string MergeTagValues(string TagVal1, string TagVal2)
        {
            string[] values1 = TagVal1.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            string[] values2 = TagVal2.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values1.Length; i++)
            {
                string[] parts1 = values1[i].Split(',');
                for (int j = 0; j < values2.Length; j++)
                {
                    string[] parts2 = values2[j].Split(',');
                    // A TagVal2 entry is used only when it has at least two comma parts; anything
                    // after a second comma is dropped.
                    if (parts2.Length >= 2 && parts1[0] == parts2[0])
                    {
                        values1[i] = parts1[0] + "," + parts2[1];
                        break;
                    }
                }
            }
            string merged = string.Empty;
            for (int i = 0; i < values1.Length; i++)
                merged = merged + values1[i] + "|";
            return merged;
        }

        /// <summary>
        /// Sums ChkCustom over every CUSTOMVIEW table inside one status window.
        /// </summary>
        private int ChkAllCustoms()
        {
            AGPVars.STATUS.ShowStatus2(WindowHandle, "Checking Custom View");
            AGPVars.STATUS.DispStatus("Please wait...");
            int differences = 0;
            foreach (AGPTable table in Project.DB._Tables)
            {
                if (table.TblType == "CUSTOMVIEW")
                    differences += ChkCustom(table.TblName);
            }
            AGPVars.STATUS.CloseStatus();
            return differences;
        }

        /// <summary>
        /// Re-runs a custom view's SQL through LoadCustomView and counts added, changed and removed
        /// columns against the project table. A load failure stores ProjErr in TblCustomError and
        /// returns 0; success clears TblCustomError, which ChangeCustomViewToView requires.
        /// </summary>
        private int ChkCustom(string sTable)
        {
            AGPTable table = Project.DB.TableItem(sTable);
            if (table == null)
                return 0;

            int dbFieldCount = 0;
            foreach (AGPField field in table._Fields)
            {
                if (!field.FldIsCustom)
                    dbFieldCount++;
            }

            AGPDatabase db = Project.DB;
            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true;
            int loadResult = Project.CustomViewSchema.LoadCustomView(db.DBName, db.DBType, db.DBPath, db.DBPhyPath, db.DBUseServerMapPath, db.DBConnstr, db.DBSchema, db.DBHost, db.DBPort, db.DBUID, db.DBPwd, db.DBSID, db.DBConnectionMethod, db.DBURL, db.DBEncoding, db.DBSslCaCert, db.DBSslCert, db.DBSslCipherList, db.DBSslKey, db.DBSslMode, table.TblName, table.TblCustomSQL);
            if (loadResult > 0)
            {
                table.TblCustomError = Project.ProjErr;
                return 0;
            }
            table.TblCustomError = string.Empty;

            int added = 0;
            int changed = 0;
            int matched = 0;
            AGPTable schemaTable = Project.CustomViewSchema.TableItem(1);
            foreach (AGPField schemaField in schemaTable._Fields)
            {
                if (table.FieldExist(schemaField.FldName))
                {
                    AGPField field = table.FieldItem(schemaField.FldName);
                    string tagValues = string.Empty;
                    // For fields whose NativeDataType is 247 or 248 and that name both a source
                    // table and field, the tag values of that source field are compared as well;
                    // otherwise tagValues stays empty and the tag check is skipped.
                    if (field.NativeDataType == 247 || field.NativeDataType == 248)
                    {
                        if (!string.IsNullOrEmpty(field.FldSourceTable) && !string.IsNullOrEmpty(field.FldSourceField))
                            tagValues = GetFldTagValues(field.FldSourceTable, field.FldSourceField);
                    }
                    if (!ChkSchemaField(schemaField, field, true, tagValues))
                        changed++;
                    else
                        matched++;
                }
                else
                {
                    added++;
                }
            }
            // Removed is counted as in ChkSchema: non-custom project fields minus those found in
            // the result.
            int removed = dbFieldCount - (changed + matched);
            Project.CustomViewSchema = null;
            return added + changed + removed;
        }

        /// <summary>
        /// Groups LINKTABLE entries by LinkDBID so each linked database is checked once with all
        /// its tables, each given as its name in that database and its project name.
        /// </summary>
        private int ChkAllLinkTables()
        {
            AGPVars.STATUS.ShowStatus2(WindowHandle, "Checking Link Table");
            AGPVars.STATUS.DispStatus("Please wait...");
            int differences = 0;
            Dictionary<string, List<AGPLinkTable>> tablesByLinkDb = new Dictionary<string, List<AGPLinkTable>>();
            foreach (AGPTable table in Project.DB._Tables)
            {
                if (table.TblType == "LINKTABLE")
                {
                    if (!tablesByLinkDb.ContainsKey(table.LinkDBID))
                        tablesByLinkDb.Add(table.LinkDBID, new List<AGPLinkTable>());
                    tablesByLinkDb[table.LinkDBID].Add(new AGPLinkTable { TableName = table.LinkTableName, ProjectTableName = table.TblName });
                }
            }
            // A message already left by an earlier check stays in ProjErr, so only a new one, from a
            // linked database that failed to load, stops the loop.
            string earlierError = Project.ProjErr;
            foreach (KeyValuePair<string, List<AGPLinkTable>> entry in tablesByLinkDb)
            {
                differences += ChkLinkTables(entry.Key, entry.Value);
                if (Project.ProjErr != earlierError)
                    break;
            }
            AGPVars.STATUS.CloseStatus();
            return differences;
        }

        /// <summary>
        /// Stores Msg as TblCustomError on each listed project table that exists; names not in the
        /// project are skipped.
        /// </summary>
        private void SetTblCustomError(List<AGPLinkTable> Tables, string Msg)
        {
            foreach (AGPLinkTable linkTable in Tables)
            {
                string tableName = linkTable.ProjectTableName;
                if (Project.DB.TableExist(tableName))
                {
                    AGPTable table = Project.DB.TableItem(tableName);
                    table.TblCustomError = Msg;
                }
            }
        }
    }
}
