/*
 * Compares the project's table model (Project.DB) with a schema read from a live database, either
 * counting the differences or rewriting the project to match. For counting, ChkLinkTables and
 * ChkAllReports add up new, changed and missing fields per table. SynchronizeDB and SyncTable load
 * the schema into Project.DBSchema, then run SyncDialogue and only after it SyncSchema.
 * SyncDialogue lets the user map renamed tables and fields through MatchNewNames, so SyncSchema
 * finds those fields under their new names instead of deleting them. Each step appends to the
 * shared SyncList, and AGPVars.SyncType holds "ALL" or "TABLE" during a sync. The schema objects
 * are set to null afterwards so none carries over to a later call.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProjectGeneration {
	public partial class ProjectGenerator {
		//  Check and synchronize tables, fields, link tables and reports with the database schema

		private int ChkLinkTables(string Dbid, List<AGPLinkTable> LinkTables) {
			// An empty list returns 0 before any link database lookup or load takes place.
			if (LinkTables.Count == 0)
				return 0;
			// A missing link database is not counted as a difference; it returns 0 and reports the
			// problem through ProjErrDb and each table's TblCustomError.
			if (!Project.LinkDBExist(Dbid)) {
				Project.ProjErrDb = Dbid;
				SetTblCustomError(LinkTables, "Link database not found");
				return 0;
			}
			// The schema is loaded into Project.LinkDBSchema with this table list attached, and
			// the object is dropped again on every exit path that follows.
			var DBItem = Project.LinkDBItem(Dbid);
			Project.LinkDBSchema = new AGPDatabase();
			Project.LinkDBSchema.DBLoadSchema = true;
			Project.LinkDBSchema.DBLinkTableList = LinkTables;
			int cnt = Project.LinkDBSchema.LoadDb(DBItem.DBName, DBItem.DBType, DBItem.DBPath, DBItem.DBPhyPath, DBItem.DBUseServerMapPath, DBItem.DBConnstr, DBItem.DBSchema, DBItem.DBHost, DBItem.DBPort, DBItem.DBUID, DBItem.DBPwd, DBItem.DBSID, DBItem.DBConnectionMethod, DBItem.DBURL, DBItem.DBEncoding, "#", "#", DBItem.DBSslCaCert, DBItem.DBSslCert, DBItem.DBSslCipherList, DBItem.DBSslKey, DBItem.DBSslMode);
			// LoadDb returns nonzero on failure and leaves its reason in ProjErr, which is then
			// wrapped with the database name and type and copied to every table in the list.
			if (cnt != 0) {
				Project.ProjErrDb = DBItem.DBID;
				Project.ProjErr = "Load link database " + DBItem.DBName + "(" + DBItem.DBType + ") failed. Reason: " + Project.ProjErr;
				SetTblCustomError(LinkTables, "Database (" + DBItem.DBID + "): " + Project.ProjErr);
				Project.LinkDBSchema = null;
				return 0;
			}
			// cnt is 0 when this loop starts, because the loop is only reached after LoadDb
			// returned 0. A table absent from the project or from the link schema adds 1 and keeps
			// its previous TblCustomError. Every other table adds its field difference count and
			// has its error cleared.
			foreach (var Tbl in LinkTables) {
				string TableName = Tbl.ProjectTableName;
				if (!Project.DB.TableExist(TableName) || !Project.LinkDBSchema.TableExist(TableName)) {
					cnt++;
					continue;
				}
				var ProjTbl = Project.DB.TableItem(TableName);
				var SchemaTbl = Project.LinkDBSchema.TableItem(TableName);
				cnt += ChkLinkTable(ProjTbl, SchemaTbl);
				ProjTbl.TblCustomError = string.Empty;
			}
			Project.LinkDBSchema = null;
			return cnt;
		}
		
		/// <summary>
		/// Returns new + changed + missing field counts, where missing is derived by subtraction.
		/// Example: 5 non-custom project fields, and a schema of 6 fields where 4 match (3 same, 1
		/// changed) and 2 are new. Then missing = 5 - (1 + 3) = 1 and the result is 2 + 1 + 1 = 4.
		/// </summary>
		private int ChkLinkTable(AGPTable Tbl, AGPTable TblSchema) {
			int newCnt = 0, changedCnt = 0, missingCnt = 0 , sameCnt = 0;
			int fcnt = 0;
			// Custom fields are left out of fcnt because they have no schema counterpart, so they
			// are never reported as missing.
			foreach (var Fld in Tbl._Fields) {
				if (!Fld.FldIsCustom)
					fcnt += 1;
			}
			foreach (var SchemaFld in TblSchema._Fields) {
				if (Tbl.FieldExist(SchemaFld.FldName)) {
					var Fld = Tbl.FieldItem(SchemaFld.FldName);
					// ChkSchemaField returns false when the schema field and the project field
					// differ.
					if (!ChkSchemaField(SchemaFld, Fld)) { // field changed
						changedCnt++;
					} else
						sameCnt++;
				} else { // new field
					newCnt = newCnt + 1;
				} 
			}
			missingCnt = fcnt - (changedCnt + sameCnt);
			return newCnt + changedCnt + missingCnt;
		}

		/// <summary>
		/// Returns an empty string when either the table or the field is not in the project.
		/// </summary>
		private string GetFldTagValues(string sTable, string sField) {
			var TableObj = Project.DB.TableItem(sTable);
			if (TableObj != null) {
				var FieldObj = TableObj.FieldItem(sField);
				if (FieldObj != null)
					return FieldObj.FldTagValues;
			}
			return string.Empty;
		}
	
		/// <summary>
		/// Sums ChkReport over every table of type REPORT, with the status window shown for the
		/// duration.
		/// </summary>
		private int ChkAllReports() {
			AGPVars.STATUS.ShowStatus2(WindowHandle, "Checking Report");
			AGPVars.STATUS.DispStatus("Please wait...");
			int cnt = 0;
			foreach (var Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "REPORT")
					cnt += ChkReport(Tbl.TblName);
			}
			AGPVars.STATUS.CloseStatus();
			return cnt;
		}
		
		/// <summary>
		/// Uses the same new/changed/missing counting as ChkLinkTable, but compares a report
		/// against its source table (TblRptSrc) instead of a database schema.
		/// </summary>
		private int ChkReport(string sTable) {
			int newCnt = 0, changedCnt = 0, missingCnt = 0 , sameCnt = 0;
			AGPTable Tbl = Project.DB.TableItem(sTable);
			if (Tbl == null)
				return 0;
			string RptSrc = Tbl.TblRptSrc;
			// Custom and dashboard reports are not compared with a source table, so their error is
			// cleared and they add nothing.
			if (Tbl.TblReportType == "custom") { // Custom report
				Tbl.TblCustomError = string.Empty;
				return 0;
			}
			if (Tbl.TblReportType == "dashboard") { // Dashboard report
				Tbl.TblCustomError = string.Empty;
				return 0;
			}
			// A missing source table is flagged on the report but counts as 0 differences.
			if (!Project.DB.TableExist(RptSrc)) { // Report source not exist, cannot check
				Tbl.TblCustomError = AGPVars.ProductDispName + ": Source Table not found";
				return 0;
			}
			AGPTable SrcTbl = Project.DB.TableItem(RptSrc);
			int FldCount = 0;
			foreach (var Fld in Tbl._Fields) {
				if (!Fld.FldIsCustom)
					FldCount += 1;
			}
			foreach (var Fld in SrcTbl._Fields) {
				if (Tbl.FieldExist(Fld.FldName)) { // field exist
					var ReportFld = Tbl.FieldItem(Fld.FldName);
					// Custom report fields are skipped here just as they are left out of FldCount,
					// which keeps the subtraction below balanced.
					if (ReportFld.FldIsCustom) // not counted in FldCount
						continue;
					if (!ChkField(Fld, ReportFld)) { // field changed
						changedCnt++;
					} else
						sameCnt++;
				} else { // new field
					newCnt = newCnt + 1;
				} 
			}
			// Example: 4 non-custom report fields and 5 source fields, of which 3 match (2 same, 1
			// changed) and 2 are new. Then missing = 4 - 3 = 1 and the result is 2 + 1 + 1 = 4.
			missingCnt = FldCount - (changedCnt + sameCnt);
			return newCnt + changedCnt + missingCnt;
		}

		/// <summary>
		/// Runs a full sync. CheckLinkDb decides whether link tables are also re-read from their
		/// databases.
		/// </summary>
		public void SynchronizeDB(bool CheckLinkDb) {
			AGPVars.SyncType = "ALL";
			// Load schema
			if (Project.DBSchema == null) {
				// A schema is loaded only when none is present, so one already set on
				// Project.DBSchema is used as is. A load failure prefixes ProjErr and returns
				// before anything is changed.
				Project.DBSchema = new AGPDatabase();
				Project.DBSchema.DBLoadSchema = true;
				int loadResult = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, string.Empty, string.Empty, Project.DB.DBSslCaCert, Project.DB.DBSslCert, Project.DB.DBSslCipherList, Project.DB.DBSslKey, Project.DB.DBSslMode);
				if (loadResult != 0) {
					Project.ProjErrDb = Project.DB.DBID;
					Project.ProjErr = "Load database " + Project.DB.DBName + "(" + Project.DB.DBType + ") failed. Reason: " + Project.ProjErr;
					Project.DBSchema = null;
					return;
				}
			}
			// An empty name makes both steps cover every table and view. The name returned by
			// SyncDialogue is not needed in this case.
			SyncDialogue(""); // Synchronize project and schema
			SyncSchema("");
			// Cleared once SyncSchema is done, so the next call reloads the schema instead of
			// reusing this one.
			Project.DBSchema = null;
			SyncAllCustoms(); // Synchronize custom tables
			if (CheckLinkDb)
				SyncAllLinkTables(); // Synchronize link tables
			SyncAllReports(); // Synchronize Reports
			SyncMasterDetails(); // Synchronize Master Details
			SyncMenu(); // Synchronize menus
			// Field variables are rebuilt after tables, reports, master/details and menus have
			// been synced, and lookups and the log follow them.
			CheckTblVar(false); // Get field variables
			SyncLookup(); // Synchronize lookup tables
			WriteSyncLog();
			SetTableKey();
			SetDBDataTypeCompat();
			AGPVars.SyncType = string.Empty;
		}
		
		/// <summary>
		/// Syncs one table and the reports built on it. It does nothing when DBCnt is 0, and it
		/// sets ProjErr for an unknown table or a type it does not handle.
		/// </summary>
		public void SyncTable(string TableName) {
			if (DBCnt == 0)
				return;
			if (!Project.DB.TableExist(TableName)) {
				Project.ProjErr = "Table not exist.";
				return;
			}
			AGPTable Tbl = Project.DB.TableItem(TableName);
			// Check if table type
			if (Tbl.TblType != "TABLE" && Tbl.TblType != "VIEW" && Tbl.TblType != "CUSTOMVIEW" && Tbl.TblType != "LINKTABLE") { // Not a table/view
				Project.ProjErr = "Incorrect table type.";
				return;
			}
			// Custom views and link tables go through their own sync methods. Tables and views go
			// through the dialogue-and-schema path.
			AGPVars.SyncType = "TABLE";
			if (Tbl.TblType == "CUSTOMVIEW") {
				SyncCustom(TableName);
			} else if (Tbl.TblType == "LINKTABLE") { // Sync link table
				SyncLinkTable(TableName);
			} else {
				// Load schema
				Project.DBSchema = new AGPDatabase();
				Project.DBSchema.DBLoadSchema = true;
				// Unlike SynchronizeDB, a fresh schema is always loaded here, with TableName
				// passed in the argument slot that SynchronizeDB leaves empty. On failure only
				// ProjErrDb is set.
				int loadResult = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, TableName, string.Empty, Project.DB.DBSslCaCert, Project.DB.DBSslCert, Project.DB.DBSslCipherList, Project.DB.DBSslKey, Project.DB.DBSslMode);
				if (loadResult != 0) {
					Project.ProjErrDb = Project.DB.DBID;
					Project.DBSchema = null;
					return;
				}
				// The user may map the table to a new schema name in the dialogue. TableName2
				// carries that new name so SyncSchema syncs the renamed table.
				string TableName2 = SyncDialogue(TableName); // Synchronize project and schema
				SyncSchema(TableName2); 
				Project.DBSchema = null;
			}
			// Sync related tables & reports
			foreach (var RptTbl in Project.DB._Tables) {
				// Only reports whose source is this table are re-synced. Other reports are left as
				// they were.
				if (RptTbl.TblType == "REPORT" && RptTbl.TblRptSrc == Tbl.TblName) 
					SyncReport(RptTbl.TblName);
			}
			SyncMasterDetails(); // Synchronize Master Details
			SyncMenu(); // Synchronize menus
			CheckTblVar(false); // Load field variables
			SyncLookup(); // Synchronize lookup tables
			WriteSyncLog();
			SetTableKey();
			AGPVars.SyncType = string.Empty;
		}
		
		// Synchronize project schema with database schema
		private string SyncDialogue(string TableName = "") {
			string TableName2 = TableName;
			// Maps each new schema table name to the old project name it replaced, so field
			// renames in the same run are logged under the old table name.
			Dictionary<string, string> rtable_list = new Dictionary<string, string>(); // Renamed table list
			// The sync log is emptied here, so each sync starts a new log, and SyncSchema appends
			// to it afterwards.
			SyncList.Clear();
			// Tables and views are matched in separate passes, so a new table can only take over
			// an old table and a view only an old view.
			string[] sTblTypes = { "TABLE", "VIEW" };
			for (int T = 0; T < sTblTypes.Length; T++) {
				string sTblType = sTblTypes[T];
				string sTypeCaption = sTblType.ToLowerInvariant();
				List<string> oldf = new List<string>();
				List<string> newf = new List<string>();
				// Custom fields are preset as synced so that the field phase below never offers
				// them as old fields.
				foreach (var Tbl in Project.DB._Tables) { // Reset the sync status
					if (Tbl.TblType == sTblType) {
						Tbl.TblSync = false;
						foreach (var Fld in Tbl._Fields) {
							if (Fld.FldIsCustom)
								Fld.FldSync = true;
							else
								Fld.FldSync = false;
						}
					}
				}
				// A schema table with no project table of the same name and type becomes a
				// candidate new name; a matched project table is flagged as synced.
				foreach (var SchemaTbl in Project.DBSchema._Tables) { // Schema table loop
					if (SchemaTbl.TblType == sTblType) {
						AGPTable Tbl = Project.DB._Tables.Find(t => (t.TblName == SchemaTbl.TblName) && (t.TblType == SchemaTbl.TblType));
						if (Tbl == null)
							newf.Add(SchemaTbl.TblName);
						else
							Tbl.TblSync = true;
					}
				}
				foreach (var Tbl in Project.DB._Tables) {
					// Unmatched project tables become rename candidates. When a table name is
					// given, only that table is offered.
					if (!Tbl.TblSync && Tbl.TblType == sTblType && (string.IsNullOrEmpty(TableName2) || TableName2 == Tbl.TblName)) {
						oldf.Add(Tbl.TblName);
					}
				}
				// The dialog is shown only when there is at least one new name and at least one
				// old name to pair with it.
				if (newf.Count > 0 && oldf.Count > 0) {
					// Match new names with old names
					string Caption = "New " + sTypeCaption + " found in schema";
					string Title = "To use old settings, please select the old " + sTypeCaption + "(s) which you would like to map to the new " + sTypeCaption + "(s)";
					string LeftCaption = "New " + sTypeCaption;
					string RightCaption = "Old " + sTypeCaption;
					string[] proj_name_list = MatchNewNames(Caption, Title, LeftCaption, RightCaption, newf, oldf).ToArray();
					string[] schema_name_list = newf.ToArray();
					for (int i = 0; i < schema_name_list.Length; i++) {
						// proj_name_list[i] holds the project name chosen in the dialog, or the
						// schema name itself when nothing was picked, so equal entries mean no
						// rename and a cancelled dialog renames nothing.
						if (proj_name_list[i] != schema_name_list[i]) { // if name changed, update project
							Project.DB.ChangeTable(proj_name_list[i], schema_name_list[i]);
							if (proj_name_list[i] == TableName2)
								TableName2 = schema_name_list[i];
							// The rename is logged and recorded only if the table really exists
							// under its new name afterwards.
							if (Project.DB.TableExist(schema_name_list[i])) {
								AddSyncItem("C", Project.DB.TableItem(schema_name_list[i]).TblType, proj_name_list[i], string.Empty,
								"Rename " + proj_name_list[i] + " to " + schema_name_list[i], schema_name_list[i]); // Add to sync log
								rtable_list.Add(schema_name_list[i], proj_name_list[i]); // Add item to rename list
							}
							// Security and user level settings follow the renamed table. The
							// else-if chain updates only the first setting that matches.
							if (proj_name_list[i] == Project.SecTbl) {
								Project.SecTbl = schema_name_list[i];
							} else if (proj_name_list[i] == Project.DB.UserLevelTbl) {
								Project.DB.UserLevelTbl = schema_name_list[i];
							} else if (proj_name_list[i] == Project.DB.UserLevelPrivTbl) {
								Project.DB.UserLevelPrivTbl = schema_name_list[i];
							}
							// Master/detail relations and report sources that point to the old
							// name are redirected to the new one.
							foreach (var Relation in Project.MasterDetails) {
								if (Relation.MasterTable == proj_name_list[i])
									Relation.MasterTable = schema_name_list[i];
								if (Relation.DetailTable == proj_name_list[i])
									Relation.DetailTable = schema_name_list[i];
							}
							foreach (var Tbl in Project.DB._Tables)
								if (Tbl.TblRptSrc == proj_name_list[i])
									Tbl.TblRptSrc = schema_name_list[i];
						}
					}
				}
			}
			// Check and compare fields
			List<string> oldf1 = new List<string>();
			List<string> newf1 = new List<string>();
			foreach (var SchemaTbl in Project.DBSchema._Tables) {
				AGPTable Tbl = Project.DB.TableItem(SchemaTbl.TblName);
				// Only loaded project tables found by name are checked, and only the requested one
				// when a name is given. This runs after the table renames, so renamed tables are
				// found under their schema names.
				if (Tbl != null && (string.IsNullOrEmpty(TableName2) || TableName2 == SchemaTbl.TblName) && Tbl.TblLoaded) {
					newf1.Clear();
					oldf1.Clear();
					foreach (var SchemaFld in SchemaTbl._Fields) {
						if (Tbl.FieldExist(SchemaFld.FldName))
							Tbl.FieldItem(SchemaFld.FldName).FldSync = true;
						else
						    newf1.Add(SchemaFld.FldName);
					}
					// Any field still unsynced is a non-custom project field with no schema
					// counterpart, so it is offered as an old field.
					foreach (var Fld in Tbl._Fields) {
						if (!Fld.FldSync)
							oldf1.Add(Fld.FldName);
					}
					if (newf1.Count > 0 && oldf1.Count > 0) { // New fields found, match new names with old names
						string Caption = "Table: " + Tbl.TblName + " - New fields found in schema";
						string Title = "To use old settings, please select the old fields which you would like to map to the new fields";
						string LeftCaption = "New field";
						string RightCaption = "Old field";
						string[] proj_name_list = MatchNewNames(Caption, Title, LeftCaption, RightCaption, newf1, oldf1).ToArray();
						string[] schema_name_list = newf1.ToArray();
						for (int i = 0; i < schema_name_list.Length; i++) {
							if (proj_name_list[i] != schema_name_list[i]) { // Name changed, rename field in project
								Tbl.ChangeField(proj_name_list[i], schema_name_list[i]);
								string sTbl = Tbl.TblName;
								// If this table was renamed earlier in this run, the log entry
								// uses its previous name through rtable_list.
								if (rtable_list.ContainsKey(sTbl)) // New renamed table found, get new table name to save
								    sTbl = rtable_list[sTbl];
								if (Tbl.FieldExist(schema_name_list[i])) { // Field renamed successful
									AddSyncItem("C", "Field", sTbl, proj_name_list[i], 
									"Rename " + proj_name_list[i] + " to " + schema_name_list[i], Tbl.TblName, schema_name_list[i]); // Add to sync log
								}
								// Security, user level and privilege field settings follow a
								// renamed field only when this table is the one those settings
								// refer to.
								if (Tbl.TblName == Project.SecTbl) {
									if (Project.SecLoginIDFld == proj_name_list[i])
										Project.SecLoginIDFld = schema_name_list[i];
									else if (Project.SecPasswdFld == proj_name_list[i])
										Project.SecPasswdFld = schema_name_list[i];
									else if (Project.SecEmailFld == proj_name_list[i])
										Project.SecEmailFld = schema_name_list[i];
									else if (Project.SecRegisterActivateFld == proj_name_list[i])
										Project.SecRegisterActivateFld = schema_name_list[i];
									else if (Project.DB.SecUserProfileFld == proj_name_list[i])
										Project.DB.SecUserProfileFld = schema_name_list[i];
									else if (Project.DB.SecuUserIDFld == proj_name_list[i])
										Project.DB.SecuUserIDFld = schema_name_list[i];
									else if (Project.DB.SecuParentUserIDFld == proj_name_list[i])
										Project.DB.SecuParentUserIDFld = schema_name_list[i];
									else if (Project.DB.SecUserLevelFld == proj_name_list[i])
										Project.DB.SecUserLevelFld = schema_name_list[i];
								} else if (Tbl.TblName == Project.DB.UserLevelTbl) {
									if (Project.DB.UserLevelIdFld == proj_name_list[i])
										Project.DB.UserLevelIdFld = schema_name_list[i];
									else if (Project.DB.UserLevelNameFld == proj_name_list[i])
										Project.DB.UserLevelNameFld = schema_name_list[i];
								} else if (Tbl.TblName == Project.DB.UserLevelPrivTbl) {
									if (Project.DB.UserLevelPrivTblNameFld == proj_name_list[i])
										Project.DB.UserLevelPrivTblNameFld = schema_name_list[i];
									else if (Project.DB.UserLevelPrivUserLevelFld == proj_name_list[i])
										Project.DB.UserLevelPrivUserLevelFld = schema_name_list[i];
									else if (Project.DB.UserLevelPrivPrivFld == proj_name_list[i])
										Project.DB.UserLevelPrivPrivFld = schema_name_list[i];
								}
								if (Tbl.TblUserIDFld == proj_name_list[i])
									Tbl.TblUserIDFld = schema_name_list[i];
								// The renamed field is replaced in relations on both sides. Master
								// and detail field names are checked whether this table is the
								// master or the detail.
								foreach (var Relation in Project.MasterDetails) { // Update relationships with renamed field
									if (Relation.MasterTable == Tbl.TblName) {
										foreach (var Rel in Relation.Relations) {
											if (Rel.MasterField == proj_name_list[i])
												Rel.MasterField = schema_name_list[i];
											if (Rel.DetailField == proj_name_list[i])
												Rel.DetailField = schema_name_list[i];
										}
									}
									if (Relation.DetailTable == Tbl.TblName) {
										foreach (var Rel in Relation.Relations) { 
											if (Rel.MasterField == proj_name_list[i])
												Rel.MasterField = schema_name_list[i];
											if (Rel.DetailField == proj_name_list[i])
												Rel.DetailField = schema_name_list[i];
										}
									}
								}
							}
						}
					}
				}
			}
			return TableName2;
		}
		
		// Synchronize a link table's fields with the link database schema
		// New fields found in the link database's schema can be mapped to old fields of the table.
		private void SyncLinkDialogue(ref AGPTable Tbl, AGPTable SchemaTbl) {
			List<string> oldf1 = new List<string>();
			List<string> newf1 = new List<string>();
			// Nothing happens unless both tables exist and the project table is loaded.
			if (Tbl != null && Tbl.TblLoaded && SchemaTbl != null) { // Table must be loaded & link table schema exist
				// Compare new/old fields
				foreach (var Fld in Tbl._Fields) {
					// Custom fields are preset as synced so they are never offered as old fields.
					if (Fld.FldIsCustom)
						Fld.FldSync = true;
					else
						Fld.FldSync = false;
				}
				newf1.Clear();
				oldf1.Clear();
				foreach (var SchemaFld in SchemaTbl._Fields) {
					if (Tbl.FieldExist(SchemaFld.FldName))
						Tbl.FieldItem(SchemaFld.FldName).FldSync = true;
					else
						newf1.Add(SchemaFld.FldName);
				}
				foreach (var Fld in Tbl._Fields) {
					if (!Fld.FldSync)
						oldf1.Add(Fld.FldName);
				}
				if (newf1.Count > 0 && oldf1.Count > 0) { // New fields found, match new names with old names
					string Caption = "Link Table: " + Tbl.TblName + " - New fields found in schema";
					string Title = "To use old settings, please select the old fields which you would like to map to the new fields";
					string LeftCaption = "New field";
					string RightCaption = "Old field";
					string[] proj_name_list = MatchNewNames(Caption, Title, LeftCaption, RightCaption, newf1, oldf1).ToArray();
					string[] schema_name_list = newf1.ToArray();
					for (int i = 0; i < schema_name_list.Length; i++) {
						if (proj_name_list[i] != schema_name_list[i]) { // Name changed, rename field in project
							Tbl.ChangeField(proj_name_list[i], schema_name_list[i]);
							// The rename is logged only if the field exists under its new name
							// after ChangeField.
							if (Tbl.FieldExist(schema_name_list[i])) { // Field renamed successful
								AddSyncItem("C", "Field", Tbl.TblName, proj_name_list[i], 
								"Rename " + proj_name_list[i] + " to " + schema_name_list[i], Tbl.TblName, schema_name_list[i]); // Add to sync log
							}
							// Master/detail relations that use the old field name on either side
							// are redirected to the new one.
							foreach (var Relation in Project.MasterDetails) { // Update relationships with renamed field
								if (Relation.MasterTable == Tbl.TblName) {
									foreach (var Rel in Relation.Relations) {
										if (Rel.MasterField == proj_name_list[i])
											Rel.MasterField = schema_name_list[i];
										if (Rel.DetailField == proj_name_list[i])
											Rel.DetailField = schema_name_list[i];
									}
								}
								if (Relation.DetailTable == Tbl.TblName) {
									foreach (var Rel in Relation.Relations) { 
										if (Rel.MasterField == proj_name_list[i])
											Rel.MasterField = schema_name_list[i];
										if (Rel.DetailField == proj_name_list[i])
											Rel.DetailField = schema_name_list[i];
									}
								}
							}
						}
					}
				}
			}
		}
		
		// Show dialog to match new names and old names
		private List<string> MatchNewNames(string caption, string title, string leftColumnCaption, string rightColumnCaption, List<string> newNameList, List<string> oldNameList) {
			var f = new ewUtils.MappingForm();
			f.Caption = caption;
			f.Title = title;
			f.LeftColumnCaption = leftColumnCaption;
			f.RightColumnCaption = rightColumnCaption;
			for (int i = 0; i < newNameList.Count; i++)
				f.AddItem(newNameList.ElementAt(i));
			for (int i = 0; i < oldNameList.Count; i++)
				f.AddOption(oldNameList.ElementAt(i));
			if (f.Execute() == true) {
				var l = new List<string>();
				for (int i = 0; i < newNameList.Count; i++) {
					// GetItem looks up the choice by new name; an empty answer means no old name
					// was picked for it.
					string s = f.GetItem(newNameList.ElementAt(i));
					if (!string.IsNullOrEmpty(s))
						l.Add(s);
					else
						l.Add(newNameList.ElementAt(i));
				}
				return l;
			} else {
				// On cancel the input list itself is returned, so every entry equals its schema
				// name and callers rename nothing.
				return newNameList;
			}
		}

		// Synchronize project schema with database schema
		private void SyncSchema(string TableName = "") {
			// The host is filled in only when the project has none, and the version is copied only
			// when the schema reports one. A full sync then overwrites host, version and provider
			// name without these checks.
			if (string.IsNullOrEmpty(Project.DB.DBHost) && !string.IsNullOrEmpty(Project.DBSchema.DBHost)) // Copy host name
				Project.DB.DBHost = Project.DBSchema.DBHost; 
			if (!string.IsNullOrEmpty(Project.DBSchema.DBDBMSVer)) // Copy database version (e.g. for SQL Server 2000/2005/2008 compatibility)
				Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;
			bool All = string.IsNullOrEmpty(TableName);
			// The status window is used only for a full sync and is closed at the end of this
			// method.
			if (All) {
				Project.DB.DBHost = Project.DBSchema.DBHost; // Set host name
				Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;
				Project.DB.DBProviderName = Project.DBSchema.DBProviderName;
				AGPVars.STATUS.ShowStatus2(WindowHandle, "Synchronizing Tables and Views");
				AGPVars.STATUS.DispStatus("Please wait...");
			}
			// Resets flags for the in-scope tables and views. Custom fields start as synced, so
			// the deletion pass below never removes them.
			foreach (var Tbl in Project.DB._Tables)
				if ((string.IsNullOrEmpty(TableName) || TableName == Tbl.TblName) && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW")) {
					Tbl.TblSync = false;
					Tbl.TblSyncMessage = string.Empty;
					foreach (var Fld in Tbl._Fields) {
						if (Fld.FldIsCustom)
							Fld.FldSync = true;
						else
							Fld.FldSync = false;
						Fld.FldSyncMessage = string.Empty;
					}
				}
			foreach (var SchemaTbl in Project.DBSchema._Tables) {
				if ((string.IsNullOrEmpty(TableName) || TableName == SchemaTbl.TblName) && (SchemaTbl.TblType == "TABLE" || SchemaTbl.TblType == "VIEW")) {
					// A project table matches only when both its name and its type equal the
					// schema's.
					AGPTable Tbl = Project.DB._Tables.Find(t => (t.TblName == SchemaTbl.TblName) && (t.TblType == SchemaTbl.TblType));
					if (Tbl != null) { // Found matched table in project
						Tbl.TblSync = true;
						// An unloaded table is only marked as synced; its fields are not added,
						// changed or deleted.
						if (Tbl.TblLoaded) {
							CopyTableSchema(ref Tbl, SchemaTbl, false);
							foreach (var SchemaFld in SchemaTbl._Fields) {
								// Fields also match on both name and type. A custom field that now
								// appears in the schema becomes a regular field.
								AGPField Fld = Tbl._Fields.Find(f => (f.FldName == SchemaFld.FldName) && (f.FldType == SchemaFld.FldType));
								if (Fld != null) { // Field exist
									Fld.FldSync = true;
									if (Fld.FldIsCustom)
										Fld.FldIsCustom = false;
									CopyFieldSchema(SchemaFld, ref Fld, false);
								} else { // Not Table.FieldExist
									// A field with the same name but a different type is kept and
									// logged as a type change. Its data type defaults are reloaded
									// only when AGPVars.GetFieldType puts the old and new types in
									// different groups.
									Fld = Tbl.FieldItem(SchemaFld.FldName);
									if (Fld != null) { // Found field with different type
										if (SchemaFld.FldType != Fld.FldType) {
											Fld.FldSyncMessage = "Changed type from " + Fld.FldType.ToString() + " to " + SchemaFld.FldType.ToString();
											AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);									
											Fld.FldSync = true;
											int oldFldType = Fld.FldType;
											CopyFieldSchema(SchemaFld, ref Fld, false);
											if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(oldFldType))
												Fld.LoadFldDataTypeDefault();
										}
									} else { // New field
										// The new field is copied with initialisation turned on
										// and registered with extensions. If AddField fails, the
										// field is skipped.
										if (Tbl.AddField(SchemaFld.FldName)) { // Field added/inserted in AGPTable
											Fld = Tbl.FieldItem(SchemaFld.FldName);
											Fld.FldSyncMessage = "Added field";
											AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage); // Add to sync log
											Fld.FldSync = true;
											CopyFieldSchema(SchemaFld, ref Fld, true);
											AddFieldToExtensions(Tbl.TblName, Fld.FldName);
										}
									}
								}
							}
							Tbl.SetFieldSeq(1);
							if (Tbl.TblType == "TABLE") { // Table key changed
								// Keys are compared after SortKey, so the same key columns in a
								// different order do not trigger the prompt. The code treats
								// answer 1 as Update and any other answer as keep.
								if (common.SortKey(Tbl.TblKey) != common.SortKey(SchemaTbl.TblKey)) {
									int answer = AGPVars.STATUS.ShowStatus3("Primary key for '" + Tbl.TblName + "' has been modified", "Do you want to keep or update the primary key?", "Keep,Update");
									if (answer == 1) { // Update table key
										Tbl.TblSyncMessage = "Changed key from " + Tbl.TblKey + " to " + SchemaTbl.TblKey;
										AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);									
										Tbl.TblKey = SchemaTbl.TblKey;
									}
								}
							}
							// Runs after any key change, so field settings derived from the key
							// use the final key.
							SetFldFromTblKey(Tbl.TblName);
						} // Not loaded, do not need to sync/add/delete fields
					} else { // Table not found, sync table
						bool Changed = false;
						// Reached when no project table has both the same name and type. A table
						// found by name alone then has a different type, so its fields are cleared
						// and rebuilt.
						Tbl = Project.DB.TableItem(SchemaTbl.TblName);
						if(Tbl != null) { // Found matched table/view's name in project
							if (Tbl.TblType != SchemaTbl.TblType) { // Found matched type, not same, clear fields
								Tbl.TblSyncMessage = "Changed type from " + Tbl.TblType + " to " + SchemaTbl.TblType;
								AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
								Changed = true;
								Tbl._Fields.Clear(); // Clear fields/Start adding
							}
						} else { // Not found tables/views with same name, Add new table
							if (Project.DB.AddTable(SchemaTbl.TblName)) { // Table added/inserted in AGPTable
								Tbl = Project.DB.TableItem(SchemaTbl.TblName);
								Tbl.TblSyncMessage = "Add " + SchemaTbl.TblType;
								AddSyncItem("A", SchemaTbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage); // Add to sync log
								Tbl.TblSchema = SchemaTbl.TblSchema;
								Changed = true;
							}
						}
						// With dynamic loading the table stays unloaded and empty and gets no
						// fields now. Otherwise its schema and all its fields are copied and it is
						// added to extensions.
						if (Changed) {
							Tbl.TblSync = true;
							Tbl.TblType = SchemaTbl.TblType;
							if (Project.DynamicLoadDB) { // Dynamic load Db
								Tbl.TblLoaded = false;
								Tbl.TblGen = false;
							} else {
								Tbl.TblLoaded = true;
								Tbl.TblGen = true;
								CopyTableSchema(ref Tbl, SchemaTbl, true);
								foreach (var SchemaFld in SchemaTbl._Fields) {
									if (Tbl.AddField(SchemaFld.FldName)) {
										AGPField Fld = Tbl.FieldItem(SchemaFld.FldName);
										Fld.FldSyncMessage = "New field";
										AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage); // Add to sync log
										CopyFieldSchema(SchemaFld, ref Fld, true);
										Fld.FldSync = true;
									}
								}
								AddTableToExtensions(Tbl.TblName);
							}
						}
					}
				}
			}
			// Names are collected first and deleted afterwards, because removing items from the
			// list while the foreach loop is still enumerating it would throw.
			List<string> DelTblList = new List<string>();
			foreach (var Tbl in Project.DB._Tables) {
				if ((string.IsNullOrEmpty(TableName) || Tbl.TblName == TableName) && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW")) {
					// A table still unsynced has no schema counterpart. The log records the table
					// and each of its fields before it is removed.
					if (!Tbl.TblSync) { // Table not found in schema, delete table
						AddSyncItem("D", Tbl.TblType, Tbl.TblName, string.Empty, "Delete table"); // Add to sync log
						foreach (var Fld in Tbl._Fields)
							AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field"); // Add to sync log
						DelTblList.Add(Tbl.TblName);
					}
				}
			}
			foreach (var TblName in DelTblList)
				Project.DB.DeleteTable(TblName); // Delete tables
			foreach (var Tbl in Project.DB._Tables) { 
				if ((string.IsNullOrEmpty(TableName) || Tbl.TblName == TableName) && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW")) {
					// The same list is reused to hold the names of fields to delete, again so they
					// are removed only after enumeration ends.
					DelTblList.Clear();
					foreach (var Fld in Tbl._Fields) {
						if (!Fld.FldSync) { // Field not found in schema, delete field
							AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field"); // Add to sync log
							DelTblList.Add(Fld.FldName);
						}
					}
					foreach (var FldName in DelTblList)
						Tbl.DeleteField(FldName); // Delete field
				}
			}
			// Table sequence numbers are renumbered from 1 after the additions and deletions.
			Project.DB.SetTableSeq(1);
			if (All) {
				AGPVars.STATUS.CloseStatus();
			}
		}
		
		// Add sync item
		private void AddSyncItem(string Action, string ItemType, string TableName, string FieldName, string ItemMessage, string NewTableName = "", string NewFieldName = "") {
			AGSyncItem s = new AGSyncItem();
			s.ItemAction = Action; // Add/Delete/Change
			s.ItemType = ItemType; // TABLE/VIEW/FIELD
			s.ItemTableName = TableName;
			s.ItemFieldName = FieldName;
			s.ItemMessage = ItemMessage; // Item message
			s.ItemNewTableName = NewTableName; // New table name (for change action)
			s.ItemNewFieldName = NewFieldName; // New field name (for change action)
			SyncList.Add(s);
		}
		
		// Copy table schema
		private void CopyTableSchema(ref AGPTable Tbl, AGPTable SchemaTbl, bool bInit) {
			Tbl.TblUpdatable = SchemaTbl.TblUpdatable;
			Tbl.TblSQL = SchemaTbl.TblSQL;
			if (bInit) { // Init
			   Tbl.TblType = SchemaTbl.TblType;
			   Tbl.TblKey = SchemaTbl.TblKey;
			   Tbl.LoadTableDefault();
			} else { // Update
				if (string.IsNullOrEmpty(Tbl.TblKey)) // Update key
					Tbl.TblKey = SchemaTbl.TblKey;
			}
		}
	}
}
