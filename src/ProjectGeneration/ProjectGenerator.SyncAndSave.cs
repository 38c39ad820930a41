/*
 * Brings the project's stored definitions of custom views, link tables and reports in line with
 * schemas freshly read from their databases, then prunes master/detail relations and menu items
 * that no longer match, and writes the project, its JSON form and its language phrases to files.
 * Each table sync uses mark-and-sweep over FldSync flags: custom fields are pre-marked, every
 * field found in the new schema is marked, and whatever is left unmarked is deleted.
 * Project.ProjErr carries error text between calls and is cleared after each failed item, while
 * CustomViewSchema and LinkDBSchema hold a loaded schema only for the length of one sync. Reports
 * copy from their source table and skip it when it has TblCustomError set, so custom views and
 * link tables are synced first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ProjectGeneration
{
	public partial class ProjectGenerator
	{
		// Copy field schema from source to destination field
		void CopyFieldSchema(AGPField SrcFld, ref AGPField DestFld, bool bInit)
		{
			if (SrcFld == null) return;
			if (DestFld == null) return;
			// The null checks above leave the destination untouched when either side is missing.
			// The ref parameter is never reassigned here; only members of the passed object
			// change.
			DestFld.FldType = SrcFld.FldType;
			DestFld.FldTypeName = SrcFld.FldTypeName;
			DestFld.NativeDataType = SrcFld.NativeDataType;
			DestFld.FldSupport = SrcFld.FldSupport;
			// Generation is switched on or off along with support, so a field whose type becomes
			// unsupported stops being generated.
			DestFld.FldGenerate = DestFld.FldSupport;
			DestFld.FldIsPrimaryKey = SrcFld.FldIsPrimaryKey;
			if (!DestFld.FldAutoIncrement && SrcFld.FldAutoIncrement) { // Changed from false to true
				DestFld.FldAdd = false;
				DestFld.FldAddOpt = false;
				DestFld.FldMultiUpdate = false;
				DestFld.FldHtmlTag = "NO";
			} else if (DestFld.FldAutoIncrement && !SrcFld.FldAutoIncrement) { // Changed from true to false
				DestFld.FldAdd = true;
				DestFld.FldAddOpt = true;
				DestFld.FldMultiUpdate = true;
				DestFld.FldHtmlTag = "TEXT";
			}
			DestFld.FldAutoIncrement = SrcFld.FldAutoIncrement;
			DestFld.FldAttribute = SrcFld.FldAttribute;
			DestFld.FldReq = SrcFld.FldReq;
			DestFld.FldSize = SrcFld.FldSize;
			DestFld.FldUniqueIdx = SrcFld.FldUniqueIdx;
			DestFld.FldZeroLen = SrcFld.FldZeroLen;
			DestFld.FldQuoteS = SrcFld.FldQuoteS;
			DestFld.FldQuoteE = SrcFld.FldQuoteE;
			DestFld.FldDbDefault = SrcFld.FldDbDefault;
			// bInit is true only for fields just added by a sync. Those take the source's default,
			// tag values and caption and then reload their defaults. Existing fields keep their
			// own edits here.
			if (bInit) {
				DestFld.FldDefault = SrcFld.FldDefault;
				DestFld.FldTagValues = SrcFld.FldTagValues;
				DestFld.FldCaption = SrcFld.FldCaption;
				DestFld.LoadFldDefault();
			} else {				
				// For native types 247 and 248 the tag values are refreshed. They come from the
				// field's source table and field when both are set, and from the source's own list
				// otherwise. They are merged into the destination's list by MergeTagValues rather
				// than replacing it, and an empty result leaves the destination unchanged.
				if (SrcFld.NativeDataType == 247 || SrcFld.NativeDataType == 248) {
					string v = string.Empty;
					if (!string.IsNullOrEmpty(SrcFld.FldSourceTable) && !string.IsNullOrEmpty(SrcFld.FldSourceField))
						v = GetFldTagValues(SrcFld.FldSourceTable, SrcFld.FldSourceField);
					else
						v = SrcFld.FldTagValues;
					if (!string.IsNullOrEmpty(v)) DestFld.FldTagValues = MergeTagValues(v, DestFld.FldTagValues);
				}
			}
		}

		// Sync Custom (ALL)
		void SyncAllCustoms()
		{
			// Every CUSTOMVIEW table is synced one by one. The table order is then renumbered from
			// 1 and the status window is closed.
			AGPVars.STATUS.ShowStatus2(WindowHandle, "Synchronizing Custom Views");
			AGPVars.STATUS.DispStatus("Please wait...");
			foreach (var Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "CUSTOMVIEW")
					SyncCustom(Tbl.TblName);
			}
			Project.DB.SetTableSeq(1);
			AGPVars.STATUS.CloseStatus();
		}

		// Sync Custom (Single)	
		public void SyncCustom(string sTable)
		{
			// The method returns without doing anything when no database is open or the table name
			// is unknown.
			if (DBCnt == 0) return;
			AGPTable Tbl = Project.DB.TableItem(sTable);
			if (Tbl == null) return;
			// A fresh schema container is built for each call, so nothing from an earlier sync
			// leaks in. It is cleared at the end of the method.
			Project.CustomViewSchema = new AGPDatabase();
			Project.CustomViewSchema.DBLoadSchema = true;
			int res = Project.CustomViewSchema.LoadCustomView(
				Project.DB.DBName,
				Project.DB.DBType,
				Project.DB.DBPath,
				Project.DB.DBPhyPath,
				Project.DB.DBUseServerMapPath,
				Project.DB.DBConnstr,
				Project.DB.DBSchema,
				Project.DB.DBHost,
				Project.DB.DBPort,
				Project.DB.DBUID,
				Project.DB.DBPwd,
				Project.DB.DBSID,
				Project.DB.DBConnectionMethod,
				Project.DB.DBURL,
				Project.DB.DBEncoding,
				Project.DB.DBSslCaCert,
				Project.DB.DBSslCert,
				Project.DB.DBSslCipherList,
				Project.DB.DBSslKey,
				Project.DB.DBSslMode,
				sTable,
				Tbl.TblCustomSQL);

			// Load schema error
			if (res != 0) {
				// On a failed load, the error is stored on the table and reported as a change
				// item. The field flags are left as they were, and the deletion pass below skips
				// the table because res is non-zero.
				Tbl.TblCustomError = Project.ProjErr;
				Tbl.TblSyncMessage = Tbl.TblCustomError;
				AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
				// Clear ProjErr for next sync item
				Project.ProjErr = string.Empty; // Reset
			} else { // Load schema OK				
				Tbl.TblCustomError = string.Empty; // Reset Custom View Error
				// The custom view schema is loaded for this one view, so its first table is the
				// view's schema.
				AGPTable TblSchema = Project.CustomViewSchema.TableSeq(1);
				// Custom fields start out marked as synced so the deletion pass keeps them. All
				// other fields must be matched below to survive.
				foreach (AGPField fld in Tbl._Fields) {
					if (fld.FldIsCustom)
						fld.FldSync = true;
					else
						fld.FldSync = false;
				}
				CopyTableSchema(ref Tbl, TblSchema, false);
				foreach (AGPField SchemaFld in TblSchema._Fields) {
					// The first match needs both name and type to agree. If only the name matches,
					// the field is treated as modified. If nothing matches, a new field is added.
					AGPField AppFld = Tbl._Fields.Find(f => f.FldName == SchemaFld.FldName && f.FldType == SchemaFld.FldType);
					if (AppFld != null) { // Exact match
						AppFld.FldSync = true;
						CopyFieldSchema(SchemaFld, ref AppFld, false);
					} else { // Find by field name
						AppFld = Tbl.FieldItem(SchemaFld.FldName);
						if (AppFld != null) { // Modified
							if (SchemaFld.FldType != AppFld.FldType) { // Data type changed
								AppFld.FldSyncMessage = "Change type from " + AppFld.FldType + " to " + SchemaFld.FldType;
								AddSyncItem("C", "Field", Tbl.TblName, AppFld.FldName, AppFld.FldSyncMessage);
								AppFld.FldSync = true;
								// Only the broader category from GetFieldType decides whether
								// data-type defaults are reloaded. If the old and new type codes
								// map to the same category, the field keeps its current defaults.
								int oldFldType = AppFld.FldType; // Kept before CopyFieldSchema copies the new type
								CopyFieldSchema(SchemaFld, ref AppFld, false);
								if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(oldFldType))
									AppFld.LoadFldDataTypeDefault(); // Update data type if type is different
							}
						} else { // Add
							// If AddField returns false, the schema field is skipped, and no sync
							// item or extension entry is recorded for it.
							if (Tbl.AddField(SchemaFld.FldName)) {
								AppFld = Tbl.FieldItem(SchemaFld.FldName);
								AppFld.FldSyncMessage = "Add field";
								AddSyncItem("A", "Field", Tbl.TblName, AppFld.FldName, AppFld.FldSyncMessage);
								AppFld.FldSync = true;
								CopyFieldSchema(SchemaFld, ref AppFld, true);
								AddFieldToExtensions(Tbl.TblName, AppFld.FldName);
							}
						}
					} // End if
				} // End foreach
			} // End if

			// Remove deleted columns (only after a successful load; the flags are stale otherwise)
			List<string> DelFlds = new List<string>();
			// Names are collected first and deleted afterwards. Removing items from _Fields while
			// the foreach is running over it would make List enumeration throw.
			foreach (AGPField fld in Tbl._Fields) {
				if (res == 0 && !fld.FldSync) { // Delete
					AddSyncItem("D", "Field", Tbl.TblName, fld.FldName, "Delete field");
					DelFlds.Add(fld.FldName);
				}
			}
			foreach (string FldName in DelFlds)
				Tbl.DeleteField(FldName);

			// Set fields from primary key
			if (!string.IsNullOrEmpty(Tbl.TblKey))
				SetFldFromTblKey(Tbl.TblName);
			// After deletions, the custom SQL is parsed again against the final field list, and
			// the fields are renumbered from 1.
			Tbl.ParseCustomSql();
			Tbl.SetFieldSeq(1);

			// Sync dependent reports
			if (AGPVars.SyncType != "ALL") {
				foreach (var RptTbl in Project.DB._Tables) {
					if (RptTbl.TblType == "REPORT" && RptTbl.TblRptSrc == Tbl.TblName)
						SyncReport(RptTbl.TblName);
				}
			} // Reports will synced in ALL sync type
			// The temporary schema is dropped on both the success and the failure path.
			Project.CustomViewSchema = null;
		}

		// Sync Link Tables (All)
		void SyncAllLinkTables()
		{
			AGPVars.STATUS.ShowStatus2(WindowHandle, "Synchronizing Link Tables");
			AGPVars.STATUS.DispStatus("Please wait...");
			// Link tables are grouped by their link database ID so that each database is loaded
			// only once. For example, two tables on database A and one on database B lead to two
			// LoadDb calls. Each entry pairs the table's name in the link database with its name
			// in the project.
			Dictionary<string, List<AGPLinkTable>> tablesByLinkDb = new Dictionary<string, List<AGPLinkTable>>();
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "LINKTABLE") {
					if (!tablesByLinkDb.ContainsKey(Tbl.LinkDBID))
						tablesByLinkDb.Add(Tbl.LinkDBID, new List<AGPLinkTable>());
					tablesByLinkDb[Tbl.LinkDBID].Add(new AGPLinkTable() { TableName = Tbl.LinkTableName, ProjectTableName = Tbl.TblName });
				} // End if
			}
			foreach (var kvp in tablesByLinkDb) {
				SyncLinkTables(kvp.Key, kvp.Value);
			}
			Project.DB.SetTableSeq(1);
			AGPVars.STATUS.CloseStatus();
		}

		// Sync multiple link tables
		void SyncLinkTables(string Dbid, List<AGPLinkTable> LinkTables, bool CopySchema = false, AGPLinkDatabase SrcLinkDb = null)
		{
			// An unknown database ID returns before any schema is built. If SrcLinkDb is given, it
			// supplies the connection settings instead of the stored link database.
			if (!Project.LinkDBExist(Dbid)) return;
			AGPLinkDatabase LinkDb = (SrcLinkDb != null) ? SrcLinkDb : Project.LinkDBItem(Dbid);
			Project.LinkDBSchema = new AGPDatabase();
			Project.LinkDBSchema.DBLoadSchema = true;
			Project.LinkDBSchema.DBLinkTableList = LinkTables;
			string StartQuote = "#", EndQuote = "#";
			// With an empty table list, "@" is passed as both quote arguments instead of "#".
			if (LinkTables.Count == 0) {
				StartQuote = "@";
				EndQuote = "@";
			}
			int res = Project.LinkDBSchema.LoadDb(LinkDb.DBName, LinkDb.DBType, LinkDb.DBPath, LinkDb.DBPhyPath, LinkDb.DBUseServerMapPath, LinkDb.DBConnstr, LinkDb.DBSchema, LinkDb.DBHost, LinkDb.DBPort, LinkDb.DBUID, LinkDb.DBPwd, LinkDb.DBSID, LinkDb.DBConnectionMethod, LinkDb.DBURL, LinkDb.DBEncoding, StartQuote, EndQuote, LinkDb.DBSslCaCert, LinkDb.DBSslCert, LinkDb.DBSslCipherList, LinkDb.DBSslKey, LinkDb.DBSslMode);

			// Load schema error
			if (res != 0) {
				// On failure, the database ID and a prefixed message are stored on the project.
				// Every table in the group gets the same error text and its own sync item, and
				// then ProjErr is cleared.
				Project.ProjErrDb = Dbid;
				Project.ProjErr = "Load link database " + LinkDb.DBName + "(" + LinkDb.DBType + ") failed. Reason: " + Project.ProjErr;
				string sError = "Database (" + Dbid + "): " + Project.ProjErr;
				SetTblCustomError(LinkTables, sError);
				foreach (var LinkTable in LinkTables) {
					AddSyncItem("C", "LINKTABLE", LinkTable.ProjectTableName, string.Empty, sError);
				}
				// Clear ProjErr for next sync item
				Project.ProjErr = string.Empty; // Reset
			} else { // Load schema OK	
				// Copy settings
				if (CopySchema) {
					// With CopySchema set, settings from the loaded schema are copied into the
					// stored link database entry, looked up again by ID.
					AGPLinkDatabase LinkDB = Project.LinkDBItem(Dbid);
					CopyLinkDBPrps(Project.LinkDBSchema, ref LinkDB);
				}				
				foreach (var LinkTable in LinkTables) {
					string sTable = LinkTable.ProjectTableName;
					// Tables that have left the project are skipped silently. Tables absent from
					// the loaded schema are flagged with an error and skipped.
					if (!Project.DB.TableExist(sTable)) continue;
					AGPTable Tbl = Project.DB.TableItem(sTable);
					if (!Project.LinkDBSchema.TableExist(sTable)) { // Table not found
						Tbl.TblCustomError = "Table not found in link database (" + LinkDb.DBName + ")";
						Tbl.TblSyncMessage = Tbl.TblCustomError;
						AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
						continue;
					}
					AGPTable TblSchema = Project.LinkDBSchema.TableItem(sTable);
					// Each table is looked up in the loaded schema under its project table name
					// and then synced field by field.
					SyncLinkTable(ref Tbl, TblSchema);
				}
				Project.LinkDBSchema = null;
			} // End if
		}

		// Sync single link table
		void SyncLinkTable(ref AGPTable Tbl, AGPTable TblSchema)
		{
			// Callers reach this only after a successful load, so the error is cleared at once.
			// Unlike SyncCustom, the deletion pass below runs with no result check.
			Tbl.TblCustomError = string.Empty; // Reset Link Table Error
			// The dialogue step runs before the field flags are reset, so it sees the table as it
			// was before this sync.
			SyncLinkDialogue(ref Tbl, TblSchema);
			foreach (AGPField fld in Tbl._Fields) {
				if (fld.FldIsCustom)
					fld.FldSync = true;
				else
					fld.FldSync = false;
			}
			CopyTableSchema(ref Tbl, TblSchema, false);
			// Matching follows the same three cases as in SyncCustom: name and type both match,
			// only the name matches, or the field is new.
			foreach (AGPField FldSchema in TblSchema._Fields) {
				AGPField AppFld = Tbl._Fields.Find(f => f.FldName == FldSchema.FldName && f.FldType == FldSchema.FldType);
				if (AppFld != null) { // Exact match
					AppFld.FldSync = true;
					CopyFieldSchema(FldSchema, ref AppFld, false);
				} else { // Find by field name
					AppFld = Tbl.FieldItem(FldSchema.FldName);
					if (AppFld != null) { // Modified
						if (FldSchema.FldType != AppFld.FldType) { // Data type changed
							AppFld.FldSyncMessage = "Change type from " + AppFld.FldType + " to " + FldSchema.FldType;
							AddSyncItem("C", "Field", Tbl.TblName, AppFld.FldName, AppFld.FldSyncMessage);
							AppFld.FldSync = true;
							int oldFldType = AppFld.FldType; // Kept before CopyFieldSchema copies the new type
							CopyFieldSchema(FldSchema, ref AppFld, false);
							if (AGPVars.GetFieldType(FldSchema.FldType) != AGPVars.GetFieldType(oldFldType))
								AppFld.LoadFldDataTypeDefault(); // Update data type if type is different
						}
					} else { // Add
						if (Tbl.AddField(FldSchema.FldName)) {
							AppFld = Tbl.FieldItem(FldSchema.FldName);
							AppFld.FldSyncMessage = "Add field";
							AddSyncItem("A", "Field", Tbl.TblName, AppFld.FldName, AppFld.FldSyncMessage);
							AppFld.FldSync = true;
							CopyFieldSchema(FldSchema, ref AppFld, true);
							AddFieldToExtensions(Tbl.TblName, AppFld.FldName);
						}
					}
				} // End if
			} // End foreach

			// Remove deleted columns
			List<string> DelFlds = new List<string>();
			// Fields that are not custom and were not matched in the schema are deleted. As
			// elsewhere, their names are collected before any removal.
			foreach (AGPField fld in Tbl._Fields) {
				if (!fld.FldSync) { // Delete
					AddSyncItem("D", "Field", Tbl.TblName, fld.FldName, "Delete field");
					DelFlds.Add(fld.FldName);
				}
			}
			foreach (string FldName in DelFlds)
				Tbl.DeleteField(FldName);

			// Set fields from primary key
			if (!string.IsNullOrEmpty(Tbl.TblKey))
				SetFldFromTblKey(Tbl.TblName);
			Tbl.SetFieldSeq(1);
		}

		// Sync Link Tables (Single)
		public void SyncLinkTable(string sTable)
		{
			// Unlike the batch path, this loads only this table's schema from its link database,
			// so the table is taken as the first one in the result.
			if (DBCnt == 0) return;
			AGPTable Tbl = Project.DB.TableItem(sTable);
			if (Tbl == null) return;
			if (!Project.LinkDBExist(Tbl.LinkDBID)) return;
			AGPLinkDatabase LinkDb = Project.LinkDBItem(Tbl.LinkDBID);
			Project.LinkDBSchema = new AGPDatabase();
			Project.LinkDBSchema.DBLoadSchema = true;
			int res = Project.LinkDBSchema.LoadDb(LinkDb.DBName, LinkDb.DBType, LinkDb.DBPath, LinkDb.DBPhyPath, LinkDb.DBUseServerMapPath, LinkDb.DBConnstr, LinkDb.DBSchema, LinkDb.DBHost, LinkDb.DBPort, LinkDb.DBUID, LinkDb.DBPwd, LinkDb.DBSID, LinkDb.DBConnectionMethod, LinkDb.DBURL, LinkDb.DBEncoding, Tbl.LinkTableName, sTable, LinkDb.DBSslCaCert, LinkDb.DBSslCert, LinkDb.DBSslCipherList, LinkDb.DBSslKey, LinkDb.DBSslMode);

			// Load schema error
			if (res != 0) {
				// The table stores the error with the database ID in front, and ProjErr is cleared
				// afterwards. The temporary schema is dropped only on the success path below.
				Project.ProjErr = "Load link database " + LinkDb.DBName + "(" + LinkDb.DBType + ") failed. Reason: " + Project.ProjErr;
				Tbl.TblCustomError = "Database (" + Tbl.LinkDBID + "): " + Project.ProjErr;
				Tbl.TblSyncMessage = Tbl.TblCustomError;
				AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
				// Clear ProjErr for next sync item
				Project.ProjErr = string.Empty; // Reset
			} else if (Project.LinkDBSchema.TableCount < 1) { // Table not found
				Tbl.TblCustomError = "Table not found in link database (" + LinkDb.DBName + ")";
				Tbl.TblSyncMessage = Tbl.TblCustomError;
				AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
			} else { // Load schema OK
				AGPTable TblSchema = Project.LinkDBSchema.TableSeq(1);
				SyncLinkTable(ref Tbl, TblSchema);

				// Sync dependent reports
				if (AGPVars.SyncType != "ALL") {
					foreach (var RptTbl in Project.DB._Tables) {
						if (RptTbl.TblType == "REPORT" && RptTbl.TblRptSrc == Tbl.TblName)
							SyncReport(RptTbl.TblName);
					}
				} // Report not synced in ALL sync type
				Project.LinkDBSchema = null;
			} // End if			
		}

		// Sync Reports (All)
		void SyncAllReports()
		{
			// Every REPORT table is synced, then the table order is renumbered and the status
			// window is closed.
			AGPVars.STATUS.ShowStatus2(WindowHandle, "Synchronizing Reports");
			AGPVars.STATUS.DispStatus("Please wait...");
			foreach (var RptTbl in Project.DB._Tables) {
				if (RptTbl.TblType == "REPORT")
					SyncReport(RptTbl.TblName);
			}
			Project.DB.SetTableSeq(1);
			AGPVars.STATUS.CloseStatus();
		}

		// Sync Reports (Single)
		public void SyncReport(string sTable)
		{
			if (DBCnt == 0) return;
			AGPTable RptTbl = Project.DB.TableItem(sTable);
			if (RptTbl == null) return;
			// Custom-comparison and dashboard reports have no single source table to copy from, so
			// they are left alone.
			if (RptTbl.TblReportType == "custom") return; // "Custom comparison" report
			if (RptTbl.TblReportType == "dashboard") return; // Dashboard
			if (!Project.DB.TableExist(RptTbl.TblRptSrc)) { // Invalid source table				
				RptTbl.TblCustomError = "Source Table not found";
				RptTbl.TblSyncMessage = RptTbl.TblCustomError;
				AddSyncItem("C", RptTbl.TblType, RptTbl.TblName, string.Empty, RptTbl.TblSyncMessage);
				return;
			} // End if
			AGPTable Tbl = Project.DB.TableItem(RptTbl.TblRptSrc);
			// A source table with a recorded error, from a failed custom view or link table sync,
			// is not copied. The report keeps its fields and gets its own error.
			if (!string.IsNullOrEmpty(Tbl.TblCustomError)) { // Invalid custom view
				RptTbl.TblCustomError = "Source Table Error";
				RptTbl.TblSyncMessage = RptTbl.TblCustomError;
				AddSyncItem("C", RptTbl.TblType, RptTbl.TblName, string.Empty, RptTbl.TblSyncMessage);
				return;
			} // End if
			CopyTableSchema(ref RptTbl, Tbl, false);

			// Reset flags
			foreach (AGPField RptFld in RptTbl._Fields) {
				if (RptFld.FldIsCustom)
					RptFld.FldSync = true;
				else
					RptFld.FldSync = false;
			}
			foreach (AGPField Fld in Tbl._Fields) {
				if (Fld.FldIsCustom)
					Fld.FldSync = true;
				else
					Fld.FldSync = false;
			}

			// Synchronize fields
			foreach (AGPField Fld in Tbl._Fields) {
				AGPField RptFld = RptTbl.FieldItem(Fld.FldName);
				if (RptFld != null) { // Found
					CopyFieldSchema(Fld, ref RptFld, false);
					// Besides the schema, the alias and source table and field are copied so the
					// report follows where the source field comes from.
					RptFld.FldAlias = Fld.FldAlias; // Copy alias
					RptFld.FldSourceName = Fld.FldSourceName; // Copy source name
					RptFld.FldSourceTable = Fld.FldSourceTable; // Copy source table
					RptFld.FldSourceField = Fld.FldSourceField; // Copy source field
					RptFld.FldSync = true;
					Fld.FldSync = true;
				} else { // Add
					if (RptTbl.AddField(Fld.FldName)) {
						RptFld = RptTbl.FieldItem(Fld.FldName);
						RptFld.FldSyncMessage = "Add field";
						AddSyncItem("A", "Field", RptTbl.TblName, RptFld.FldName, RptFld.FldSyncMessage);
						RptFld.FldSync = true;
						CopyFieldSchema(Fld, ref RptFld, true);
						AddFieldToExtensions(RptTbl.TblName, RptFld.FldName);
					}
				}
			} // End foreach

			// Remove deleted columns
			List<string> DelFlds = new List<string>();
			// Report fields that are not custom and are no longer in the source table are removed,
			// collected first and then deleted.
			foreach (AGPField RptFld in RptTbl._Fields) {
				if (!RptFld.FldSync) { // Delete
					AddSyncItem("D", "Field", RptTbl.TblName, RptFld.FldName, "Delete field");
					DelFlds.Add(RptFld.FldName);
				}
			}
			foreach (string FldName in DelFlds)
				RptTbl.DeleteField(FldName);
			RptTbl.SetFieldSeq(1);
			// The error is cleared only here, on the path that reached the end of the sync.
			RptTbl.TblCustomError = string.Empty; // Reset error
		}

		// Sync Master Details
		void SyncMasterDetails()
		{
			// A relation is marked invalid when either table is missing. If both tables exist, it
			// is also invalid when any relation's master or detail field is missing, and the check
			// stops at the first missing field.
			List<KeyValuePair<string,string>> invalidRelations = new List<KeyValuePair<string,string>>();
			foreach (AGPMasterDetail MasterDetail in Project.MasterDetails) {
				bool valid = Project.DB.TableExist(MasterDetail.MasterTable)
					&& Project.DB.TableExist(MasterDetail.DetailTable);
				if (valid) { // Check master/detail fields
					AGPTable TblMaster = Project.DB.TableItem(MasterDetail.MasterTable);
					AGPTable TblDetail = Project.DB.TableItem(MasterDetail.DetailTable);
					foreach (AGPRelation rel in MasterDetail.Relations) {
						if (!TblMaster.FieldExist(rel.MasterField) || !TblDetail.FieldExist(rel.DetailField)) {
							valid = false;
							break;
						}
					}
				}
				if (!valid)
					invalidRelations.Add(new KeyValuePair<string,string>(MasterDetail.MasterTable, MasterDetail.DetailTable)); // Table not exist, add to delete list
			}
			// Relations are deleted by their master and detail table pair after the loop, so the
			// MasterDetails list is not changed while it is being enumerated.
			foreach (var kvp in invalidRelations)
				Project.DeleteMasterDetail(kvp.Key, kvp.Value);
		}

		// Sync menu (delete menu items)
		void SyncMenu()
		{
			string sTableName = string.Empty;
			List<int> DelMenus = new List<int>();
			foreach (var Menu in Project._Menus) {
				// Only items with no MenuSource and no custom URL are treated as table menus, with
				// MenuUrl holding the table name. Such an item is removed when its table is
				// missing or not loaded.
				if (string.IsNullOrEmpty(Menu.MenuSource) && !Menu.MenuCustomUrl) {
					sTableName = Menu.MenuUrl;
					if (!Project.DB.TableExist(sTableName) || !Project.DB.TableItem(sTableName).TblLoaded) // Item (table) not found, delete submenu 
						DelMenus.Add(Menu.MenuId); // Add to Delete list
				}
			}
			// Deleting by ID after the scan keeps _Menus unchanged during enumeration.
			foreach (int id in DelMenus)
				Project.DeleteMenu(id);
			// Each loaded table with no menu entry gets one, captioned with the table caption. The
			// TblList && TblGen value is passed as one of its flags.
			foreach (var Tbl in Project.DB._Tables) {
				if (Tbl.TblLoaded) { // Add new menu table items
					if (!Project.MenuHasTable(string.Empty, Tbl.TblName))
						Project.AddMenu(-1, Tbl.TblCaption, -1, false, string.Empty, string.Empty, 0, string.Empty, Tbl.TblName, false, 0, Tbl.TblList && Tbl.TblGen, -1);
				}
			}
		}

		// To Json
		public string Json()
		{
			// The FormatJson setting is read from the user's registry settings. A true value gives
			// indented JSON, and any other value gives compact output.
			string formatJson = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "FormatJson");
			bool bformatJson = common.ConvertToBoolean(formatJson);
			return Newtonsoft.Json.JsonConvert.SerializeObject(Project, bformatJson ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
		}

		// Save to Json
		public void SaveToJsonFile(string jsonFile)
		{
			XmlSerializer mySerializer = new XmlSerializer(typeof(AGPProject));
			try {
				// The whole project goes through Newtonsoft serialization. Any write error is kept
				// in ProjErr and not thrown, so callers must check ProjErr.
				string project = Json();
				using (TextWriter WriteFileStream = new StreamWriter(jsonFile))
					WriteFileStream.Write(project);
			} catch (Exception e) {
				Project.ProjErr = e.Message;
			}
		}

		// Save project
		public void Save(string projFile)
		{
			// ProjErr is cleared first so that the dirty-flag check at the end reflects only this
			// save.
			Project.ProjErr = string.Empty;

			// Check git remote URL
			int res = CheckGitRemoteUrl(false);
			if (res != 0) {
				Project.ProjErr = "Invalid Git Remote URL. Project is not saved.";
				return;
			}
			// A save to a different file name than the current one, compared without regard to
			// case, clears the Git remote URL, user name and password. The new file starts without
			// the old repository link.
			if (!string.IsNullOrEmpty(Project.GitRemoteUrl) && !string.IsNullOrEmpty(AGPVars.ProjectFileName) &&
				!string.Equals(AGPVars.ProjectFileName, projFile, StringComparison.OrdinalIgnoreCase)) // Save As (different file name)
			{
				Project.GitRemoteUrl = string.Empty;
				Project.GitUserName = string.Empty;
				Project.GitPassword = string.Empty;
			}
			AGPVars.ProjectFileName = projFile;
			RemoveViewEditTemplates();

			// Validate project
			ValidateProject();

			// Sort by seq
			SortSeq();

			// Get max project backup count
			string maxBackupFiles = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "MaxProjectBackupCount");
			// TryParse writes 0 to the out value when parsing fails, which overwrites this 10. The
			// check below then restores the default. For example, "abc" or "-3" both become 10,
			// and "25" stays 25.
			int iMaxBackupFiles = 10;
			Int32.TryParse(maxBackupFiles, out iMaxBackupFiles);
			if (!(iMaxBackupFiles > 0))
				iMaxBackupFiles = 10;

			// Backup project
			if (!BackupProject(projFile, AGPVars.BackupFolder, iMaxBackupFiles))
				return;

			// Save project file
			XmlSerializer mySerializer = new XmlSerializer(typeof(AGPProject));
			try {
				AGPVars.STATUS.ShowStatus2(WindowHandle, "Saving project");
				AGPVars.STATUS.DispStatus("Please wait...");
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
				// its default xsi and xsd declarations to the root.
				ns.Add(string.Empty, string.Empty); // Remove namespaces
				using (TextWriter WriteFileStream = new StreamWriter(projFile))
					mySerializer.Serialize(WriteFileStream, Project, ns);
				AGPVars.STATUS.CloseStatus();
				// The commit runs only after the file has been fully written and closed by the
				// using block.
				CommitProject(projFile);
			} catch (Exception e) {
				AGPVars.STATUS.CloseStatus();
				Project.ProjErr = e.Message;
			}
			// The view and edit templates removed before serializing are set up again after the
			// write attempt. The dirty flag is cleared only when no error was recorded.
			SetupViewEditTemplates();
			if (string.IsNullOrEmpty(Project.ProjErr)) ResetDirtyFlag();
		}

		// Delete file
		void DeleteFile(string fn)
		{
			if (System.IO.File.Exists(fn))
				System.IO.File.Delete(fn);
		}

		// Save language phrases to file
		public bool SaveLanguagePhrasesToFile(string FileName)
		{
			// The project, menu, table and field phrase collections are bundled into one object so
			// they are written as a single XML document.
			AGPLanguagePhrases LanguagePhrases = new AGPLanguagePhrases();
			LanguagePhrases.ProjectPhrases = Project.ProjectPhrases;
			LanguagePhrases.MenuPhrases = Project.MenuPhrases;
			LanguagePhrases.TablePhrases = Project.TablePhrases;
			LanguagePhrases.FieldPhrases = Project.FieldPhrases;
			XmlSerializer mySerializer = new XmlSerializer(typeof(AGPLanguagePhrases));
			try {
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				ns.Add(string.Empty, string.Empty); // Remove namespaces
				using (TextWriter WriteFileStream = new StreamWriter(FileName))
					mySerializer.Serialize(WriteFileStream, LanguagePhrases, ns);
				return true;
			} catch (Exception e) {
				Project.ProjErr = e.Message;
				return false;
			}
		}

		// Load language phrases from file
		public bool LoadLanguagePhrasesFromFile(string FileName)
		{
			XmlSerializer mySerializer = new XmlSerializer(typeof(AGPLanguagePhrases));
			// Setting XmlResolver to null stops the reader from fetching external resources
			// referenced by the document.
			XmlTextReader xmlReader = new XmlTextReader(FileName);
			xmlReader.XmlResolver = null;
			try {
				// The project is assigned only after deserialization succeeds, so a bad file
				// leaves the current phrases in place. The reader is closed in finally on both
				// paths.
				AGPLanguagePhrases LanguagePhrases = (AGPLanguagePhrases)mySerializer.Deserialize(xmlReader);
				Project.ProjectPhrases = LanguagePhrases.ProjectPhrases;
				Project.MenuPhrases = LanguagePhrases.MenuPhrases;
				Project.TablePhrases = LanguagePhrases.TablePhrases;
				Project.FieldPhrases = LanguagePhrases.FieldPhrases;
			} catch (Exception e) {
				Project.ProjErr = e.Message;
				return false;
			} finally {
				xmlReader.Close();
			}
			return true;
		}

		// Is dirty
		public bool IsDirty()
		{
			return AGPVars.IsDirty;
		}

		// Reset Dirty Flag
		void ResetDirtyFlag()
		{
			AGPVars.IsDirty = false;
		}

		// Save data to file
		void SaveDataToFile(string sFile, string sData, bool bAscii)
		{
			try {
				// Any existing file is deleted before writing. Every error is kept in ProjErr, not
				// thrown.
				if (System.IO.File.Exists(sFile)) { // Delete existing file
					System.IO.File.Delete(sFile);
				}
				if (bAscii) { // Convert to Ascii
					// The ASCII encoding writes '?' for any character outside 7-bit ASCII.
					using (var writer = new System.IO.StreamWriter(sFile, false, System.Text.Encoding.ASCII)) {
						writer.Write(sData);
					}
				}
				else { // UTF8 BOM
					// Encoding.UTF8 makes StreamWriter write a byte order mark at the start of the
					// file.
					using (var writer = new System.IO.StreamWriter(sFile, false, System.Text.Encoding.UTF8)) {
						writer.Write(sData);
					}
				}
			} catch (System.Exception e) {
				Project.ProjErr = e.Message;
			}
		}

		// Convert boolean to bit
		string ConvertBoolean(object v)
		{
			try {
				// Values that Convert.ToBoolean cannot handle give "0" instead of an exception.
				// For example, "true" and 5 give "1", while null, 0 and "yes" give "0".
				return Convert.ToBoolean(v) ? "1" : "0";
			} catch {
				return "0";
			}
		}

		// Save attribute
		void SaveAttribute(XmlElement elem, string Name, string Value)
		{
			// SetNamedItem replaces an existing attribute of the same name, so calling this again
			// updates the value instead of adding a duplicate.
			XmlAttribute attr = elem.OwnerDocument.CreateAttribute(Name);
			attr.InnerText = Value;
			elem.Attributes.SetNamedItem(attr);
		}

		// Save CDATA
		void SaveCData(XmlElement elem, string val)
		{
			// Each call appends another CDATA section, so repeated calls on the same element build
			// up content.
			XmlCDataSection cdata = elem.OwnerDocument.CreateCDataSection(val);
			elem.AppendChild(cdata);
		}

		// Gather/update project settings
		void UpdateProjectSettings()
		{
			// With no database loaded, nothing is gathered.
			if (Project.DB == null) return;

			// Update project settings
			foreach (AGPProject.AGProperty prop in AGPVars.Properties_Loaded)
				SetV(prop.Id, prop.Value); // Set back the properties which are not used in this version

			// Update project-level settings
			Project.Settings.Load(ref Project.Properties);

			// Table
			int itbl = 0;
			// Tables, charts, fields, link databases, extensions, master/detail relations and
			// custom scripts are all renumbered from 1 in their current list order. SortSeq later
			// sorts by these numbers.
			foreach (AGPTable Tbl in Project.DB._Tables) {
				itbl++;
				Tbl.TblSeq = itbl; // Reset Tbl.Seq

				// Chart
				int ichart = 0;
				foreach (AGPChart chart in Tbl._Charts) {
					ichart++;
					chart.ChartSeq = ichart;
				} // End of chart

				// Field
				int ifld = 0;
				foreach (AGPField Fld in Tbl._Fields) {
					ifld++;
					Fld.FldSeq = ifld; // Reset Fld.FldSeq
				} // End of field
				// A table not flagged as loaded is set to loaded unless the database loads
				// dynamically and the table has no fields. For example, with dynamic loading, a
				// table with 0 fields stays unloaded, while one with 3 fields becomes loaded.
				if (!Tbl.TblLoaded && (!Project.DynamicLoadDB || ifld > 0))
					Tbl.TblLoaded = true; // Reset TblLoaded (for legacy loaded tables that are not correctly flagged)
			}

			// Link database
			int iLinkDB = 0;
			foreach (AGPLinkDatabase LinkDB in Project.LinkDBs) {
				iLinkDB++;
				LinkDB.DBSeq = iLinkDB;
				// DBVar is set to match the link database ID on every gather.
				LinkDB.DBVar = LinkDB.DBID;
			}

			// Extensions
			int iExt = 0;
			foreach (AGPExtension ext in Project._Extensions) {
				iExt++;
				ext.Seq = iExt;
				// For each extension, its folder is looked up and its XML file is read to load
				// project, database, table and field attribute properties.
				ext.Folder = common.GetExtensionFolder(ext.XmlFile);
				if (!string.IsNullOrEmpty(ext.XmlFile)) {
					string extFolder = ext.Folder;
					if (!string.IsNullOrEmpty(extFolder)) {
						string extFile = common.CombinePath(extFolder, ext.XmlFile);
						try {
							XmlDocument doc = new XmlDocument();
							doc.Load(extFile);
							XmlNode root = doc.DocumentElement;
							ext.PROJ.ExtProperties.Load(root, "//Project/Attribute", ref ext.PROJ.Properties, false);
							ext.PROJ.DB.ExtProperties.Load(root, "//Project/Database/Attribute", ref ext.PROJ.DB.Properties, false);
							foreach (AGPExtTable extTbl in ext.PROJ.DB._Tables) {
								extTbl.ExtProperties.Load(root, "//Project/Database/Table/Attribute", ref extTbl.Properties, false);
								foreach (AGPExtField extFld in extTbl._Fields) {
									extFld.ExtProperties.Load(root, "//Project/Database/Table/Field/Attribute", ref extFld.Properties, false);
								}
							}
						} catch { }
					}
				}
			}

			// Master/Detail
			int iMasterDetail = 0;
			foreach (AGPMasterDetail MasterDetail in Project.MasterDetails) {
				iMasterDetail++;
				MasterDetail.Seq = iMasterDetail;
			}

			// Custom Scripts
			int iCustomScript = 0;
			foreach (AGPCustomScript CustomScript in Project.CustomScripts) {
				iCustomScript++;
				CustomScript.Seq = iCustomScript;
			}
		}

		// Sort table, field, chart, master/detail, extensions by seq
		void SortSeq()
		{
			// Sorting uses the sequence numbers set by UpdateProjectSettings and SetFieldSeq, so
			// those must be assigned before saving. Save calls this after validation.
			if (Project.DB == null) return;

			// Extensions
			Project._Extensions.Sort((AGPExtension x, AGPExtension y) => x.Seq.CompareTo(y.Seq));
			Project.MasterDetails.Sort((AGPMasterDetail x, AGPMasterDetail y) => x.Seq.CompareTo(y.Seq));
			foreach (AGPTable Tbl in Project.DB._Tables) {
				Tbl._Charts.Sort((AGPChart x, AGPChart y) => x.ChartSeq.CompareTo(y.ChartSeq));
				Tbl._Fields.Sort((AGPField x, AGPField y) => x.FldSeq.CompareTo(y.FldSeq));
			}
			// Tables are sorted after their charts and fields, each by its own sequence number.
			Project.DB._Tables.Sort((AGPTable x, AGPTable y) => x.TblSeq.CompareTo(y.TblSeq));
		}

	} // End ProjectGenerator class
} // End namespace
