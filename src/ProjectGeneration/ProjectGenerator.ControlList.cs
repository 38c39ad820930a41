/*
 * Builds and saves the lists of generation units kept for each table, each chart and the project
 * as a whole, and turns project controls into output file names and paths. BuildGenerateList fills
 * the lists from Project.Controls, then MergeControlList reapplies the saved "id=flags" strings
 * that SaveControlList writes back. BackupControlList and RestoreControlList take and restore a
 * snapshot of both forms. GetFileNameByCtrl and DynamicFileNameEx build names from the table
 * variable, a field or chart parameter and the project naming options, and OutDSN places them
 * under the destination or app root folder. SyncLookup and WriteSyncLog clear field settings that
 * point at fields that no longer exist, and log those changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using System.Runtime.InteropServices;
using System.Reflection;
using ewUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Esprima;

namespace ProjectGeneration {
	public partial class ProjectGenerator {

		/// <summary>
		/// Returns the number of chart-type controls whose output file OutputFile reports for this
		/// chart, for a test run; with testrun false it returns 0 at once.
		/// </summary>
		private int GenChartScript(AGPChart Cht, bool testrun) {
			int cnt = 0;
			if (!testrun) return cnt; // No need to do anything if generation is successful
			if (Cht.ShowChart) { // Generate all controls
				string tblname = Project.DB.CurrentTableItem.TblName;
				string tblvar = Project.DB.CurrentTableItem.TblVar;
				for (int j = 1; j <= Project.ControlCount; j++) {
					var Ctrl = Project.ControlItem(j);
					// Only "chart" controls whose condition passes CheckCond are considered.
					if (Ctrl.CtrlType == "chart" && CheckCond(Ctrl.CtrlCond)) {
						bool doit = true;
						// A control with no entry in the chart's list is generated by default; an
						// entry with ItemGen false skips it.
						if (Cht.ControlList.ItemExist(Ctrl.CtrlID))
							doit = Cht.ControlList.Item(Ctrl.CtrlID).ItemGen;
						if (!doit)
							continue;
						if (testrun) { // Testing only
							// The file name is built from the table variable plus the chart
							// variable, so each chart of a table maps to its own output file.
							string outfile = GetFileNameByCtrl(Ctrl, tblvar, Cht.ChartVar);
							string Folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
							string sOutputFile = OutDSN(Folder, outfile, testrun);
							// Do not log anything
							if (OutputFile(sOutputFile, true, true, testrun)) // Skip if not exists
								cnt = cnt + 1;
						} else {
							string outfile = GetFileNameByCtrl(Ctrl, tblvar, Cht.ChartVar);
							AGPVars.STATUS.SendMessage("Preparing generation for file " + outfile + "...\r\n");
							string in_fn = GetTmpFileName(Ctrl); // Get the input file name of the current control
							string Folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
							string sOutputFile = OutDSN(Folder, outfile, testrun);
							WriteGenLog(sOutputFile);
							string templateFile = common.GetFileNameWithoutExtension(in_fn);
							string sOutputFileName = common.GetFileName(sOutputFile);

							objNodeJsScript.Add("generateFile('" +
								AGPVars.JsEncode(sOutputFile) + "', '" +
								AGPVars.JsEncode(sOutputFileName) + "', " +
								templateFile + ", '" +
								AGPVars.JsEncode(Ctrl.CtrlID) + "', '" +
								AGPVars.JsEncode(tblname) + "', '" +
								AGPVars.JsEncode(Cht.ChartName) + "', " +
								"null, " +
								(Ctrl.CtrlSkipHeaderFooter ? "true" : "false") + ");\r\n");
							gen_file_count += 1;
						}
					}
				}
			}
			return cnt;
		}

		/// <summary>
		/// Returns the number of field-type controls whose output file OutputFile reports for this
		/// field in a test run; with testrun false it returns 0 at once.
		/// </summary>
		private int GenFieldScript(AGPField Fld, bool testrun) {
			int cnt = 0;
			if (!testrun) return cnt; // Field specific only, no need to do anything if generation is successful
			// The field counts only when FldGenerate is set and at least one item in the current
			// table's control list has ItemGen set.
			bool ShowFld = Fld.FldGenerate;
			if (ShowFld) {
				ShowFld = false;
				for (int i = 1; i <= Project.DB.CurrentTableItem.ControlList.Count(); i++) {
					AGControlItem item = Project.DB.CurrentTableItem.ControlList.Item(i);
					if (item.ItemGen) {
						ShowFld = true;
						break;
					}
				}
			}
			if (ShowFld) { // Generate all controls
				string tblname = Project.DB.CurrentTableItem.TblName;
				string tblvar = Project.DB.CurrentTableItem.TblVar;
				for (int j = 1; j <= Project.ControlCount; j++) {
					var Ctrl = Project.ControlItem(j);
					// Unlike charts, field controls are not filtered by a per-item list; every
					// "field" control that passes CheckCond is checked.
					if (Ctrl.CtrlType == "field" && CheckCond(Ctrl.CtrlCond)) {
						if (testrun) { // Testing only
							// FldParm takes the place of the chart variable, so a table variable
							// "orders" and a parameter "amount" give the name part
							// "orders_amount".
							string outfile = GetFileNameByCtrl(Ctrl, tblvar, Fld.FldParm);
							string Folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
							string sOutputFile = OutDSN(Folder, outfile, testrun);
							// Do not log anything
							if (OutputFile(sOutputFile, true, true, testrun)) // Skip if not exists
								cnt = cnt + 1;
						} else {
							string outfile = GetFileNameByCtrl(Ctrl, tblvar, Fld.FldParm);
							AGPVars.STATUS.SendMessage("Preparing generation for file " + outfile + "...\r\n");
							string in_fn = GetTmpFileName(Ctrl); // Get the input file name of the current control
							string Folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
							string sOutputFile = OutDSN(Folder, outfile, testrun);
							WriteGenLog(sOutputFile);
							string templateFile = common.GetFileNameWithoutExtension(in_fn);
							string sOutputFileName = common.GetFileName(sOutputFile);

							objNodeJsScript.Add("generateFile('" +
								AGPVars.JsEncode(sOutputFile) + "', '" +
								AGPVars.JsEncode(sOutputFileName) + "', " +
								templateFile + ", '" +
								AGPVars.JsEncode(Ctrl.CtrlID) + "', '" +
								AGPVars.JsEncode(tblname) + "', '" +
								AGPVars.JsEncode(Fld.FldName) + "');\r\n");
							gen_file_count += 1;
						}
					}
				}
			}
			return cnt;
		}

		/// <summary>
		/// Appends fn to "&lt;ProductName&gt;.log" in the project destination unless a line equal
		/// to fn, ignoring case, is already there, so each path is logged at most once.
		/// </summary>
		private void WriteGenLog(string fn) {
			string logFileName = common.CombinePath(Project.Destination, AGPVars.ProductName + ".log");
			bool existLog = File.Exists(logFileName);
			if (existLog) {
				// The whole log is read on every call to check for duplicates, so the cost grows
				// with the size of the log.
				string[] lines = File.ReadAllLines(logFileName);
				foreach (string s in lines) {
					if (s.ToLowerInvariant() == fn.ToLowerInvariant())
						return; // log already exist
				}
			}
			// The true argument opens the file for appending, and creates it when it does not
			// exist.
			using (StreamWriter sw = new StreamWriter(logFileName, true)) {
				sw.WriteLine(fn);
			}
		}

		private void SyncLookup() { // Check for deleted fields in lookup tables or image fields
			// Nothing is checked unless sync items were already recorded, so this pass only
			// follows a pass that filled SyncList.
			if (SyncList.Count == 0) {
				return;
			} else {
				string msg = "Checking and Updating Lookup Table Settings";
				AGPVars.STATUS.ShowStatus2(WindowHandle, msg);
				AGPVars.STATUS.DispStatus("Please wait...");
				foreach (AGPTable Tbl in Project.DB._Tables) {
					// Tables whose field definitions are not loaded are skipped, since their
					// _Fields cannot be checked.
					if (!Tbl.TblLoaded) continue;
					foreach (AGPField Fld in Tbl._Fields) {
						if (!string.IsNullOrEmpty(Fld.FldTagLnkTbl)) {
							AGPTable LkTbl = Project.DB.TableItem(Fld.FldTagLnkTbl);
							// If the lookup table, its link field or its display field is gone,
							// the whole lookup is cleared and the field falls back to a "Values"
							// select type and a TEXT tag; each clearing is recorded as a "C" sync
							// item.
							if (LkTbl == null || !LkTbl.FieldExist(Fld.FldTagLnkFld) || !LkTbl.FieldExist(Fld.FldTagLnkDisplay)) { // delete lookup table setting
								AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, "Clear lookup table " + Fld.FldTagLnkTbl);
								Fld.FldTagLnkTbl = string.Empty;
								Fld.FldTagLnkFld = string.Empty;
								Fld.FldTagLnkDisplay = string.Empty;
								Fld.FldSelectType = "Values";
								Fld.FldHtmlTag = "TEXT";
							}
							// The optional second display, order-by and filter fields are each
							// checked on their own, so one missing field clears only that setting.
							if (!string.IsNullOrEmpty(Fld.FldTagLnkDisp2)) {
								if (LkTbl == null || !LkTbl.FieldExist(Fld.FldTagLnkDisp2)) { // delete lookup table display 2
									AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, "Clear lookup table display field 2 " + Fld.FldTagLnkDisp2);
									Fld.FldTagLnkDisp2 = string.Empty;
								}
							}
							if (!string.IsNullOrEmpty(Fld.FldTagLnkOrderBy)) {
								if (LkTbl == null || !LkTbl.FieldExist(Fld.FldTagLnkOrderBy)) { // delete lookup table order by
									AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, "Clear lookup table order by field " + Fld.FldTagLnkOrderBy);
									Fld.FldTagLnkOrderBy = string.Empty;
								}
							}
							if (!string.IsNullOrEmpty(Fld.FldSelectFilterFld)) {
								if (LkTbl == null || !LkTbl.FieldExist(Fld.FldSelectFilterFld)) { // delete lookup table filter field
									AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, "Clear lookup table filter field " + Fld.FldSelectFilterFld);
									Fld.FldSelectFilterFld = string.Empty;
								}
							}
						}
						// These property names are read through reflection; a name the field type
						// lacks gives a null PropertyInfo and is skipped.
						string[] InternalVarArray = new string[] { "FileNameFld", "FileTypeFld", "FileSizeFld", "ImageWidthFld", "ImageHeightFld", "FldHrefFld", "FldTooltipFld" };
						foreach (string s in InternalVarArray) {
							PropertyInfo propInfo = Fld.GetType().GetProperty(s);
							if (propInfo != null) {
								// Convert.ToString turns a null property value into an empty
								// string, so the check below skips unset values.
								string value = Convert.ToString(propInfo.GetValue(Fld, null));
								if (!string.IsNullOrEmpty(value)) {
									// These refer to fields of the same table Tbl, not of the
									// lookup table.
									if (!Tbl.FieldExist(value)) { // delete the field setting
										AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, "Clear " + s + " field");
										propInfo.SetValue(Fld, string.Empty, null);
									}
								}
							}
						}
					}
				}
				AGPVars.STATUS.CloseStatus();
			}
		}

		private void WriteSyncLog() {
			// Builds a "yyyy-MM-dd HH:mm:ss" style stamp from the local clock; each part is zero
			// padded to two digits except the year.
			string now = DateTime.Now.Year + "-" + common.ZeroPad(DateTime.Now.Month, 2) + "-" + common.ZeroPad(DateTime.Now.Day, 2) + " " + common.ZeroPad(DateTime.Now.Hour, 2) + ":" + common.ZeroPad(DateTime.Now.Minute, 2) + ":" + common.ZeroPad(DateTime.Now.Second, 2);
			// Removing the separators leaves only digits, so the file is named
			// "<ProjVar>_yyyyMMddHHmmss.log" in the report folder.
			string sLogFileName = AGPVars.ReportFolder + "\\" + Project.ProjVar + "_" + now.Replace("-", "").Replace(":", "").Replace(" ", "") + ".log";
			// Sorting by table and then by field keeps each table's entries together, so the table
			// header below is written once per table.
			List<AGSyncItem> sortedList = SyncList.OrderBy(s => s.ItemTableName).ThenBy(s => s.ItemFieldName).ToList();
			// FileMode.CreateNew throws if a log with the same name already exists, for example
			// when two syncs finish within the same second.
			using (StreamWriter sw = new StreamWriter(File.Open(sLogFileName, FileMode.CreateNew), Encoding.UTF8)) {
				string s = "# Software: " + AGPVars.ProductDispName;
				sw.WriteLine(s);
				s = "# Version: " + AGPVars.ProductFullMetaVersion;
				sw.WriteLine(s);
				s = "# Date: " + now;
				sw.WriteLine(s);
				string lastTable = string.Empty;
				for (int i = 0; i < sortedList.Count; i++) {
					AGSyncItem item = sortedList.ElementAt(i);
					string sAction = string.Empty;
					string sInfo = string.Empty;
					// Action codes are "A", "C" and "D"; any other code is written as seven
					// asterisks so the column width stays the same.
					switch (item.ItemAction) {
						case "A": sAction = "ADDED  "; break;
						case "C": sAction = "CHANGED"; break;
						case "D": sAction = "DELETED"; break;
						default: sAction = "*******"; break;
					}
					// Field entries are shown as "Table->Field"; every other item type shows only
					// the table name.
					switch (item.ItemType.ToLowerInvariant()) {
						case "field": sInfo = item.ItemTableName + "->" + item.ItemFieldName; break;
						default: sInfo = item.ItemTableName; break;
					}
					s = sAction + " : (" + item.ItemType + ") " + sInfo;
					// Only changed entries carry a message, for example "Clear lookup table
					// Orders".
					if (item.ItemAction == "C") // has message
						s += " - " + item.ItemMessage;
					// When the table name changes, a blank line and a three-line "#Table" header
					// are written before the entry.
					if (lastTable != item.ItemTableName) {
						lastTable = item.ItemTableName;
						sw.WriteLine(string.Empty);
						sw.WriteLine("#");
						sw.WriteLine("#" + lastTable);
						sw.WriteLine("#");
					}
					sw.WriteLine(s);
				}
			}
			// The log path is kept on the project only when there was something to log; the file
			// itself is written in either case.
			if (sortedList.Count > 0)
				Project.SyncLog = sLogFileName;
			else
				Project.SyncLog = string.Empty;
		}

		/// <summary>
		/// Returns the folder that holds the extracted template, or an empty string when
		/// TemplateFile is empty or any step throws; in that case the exception message is stored
		/// in Project.ProjErr.
		/// </summary>
		private string GetTemplateFolder(string TemplateFile, string ItemName, bool IsExtension, bool Unzip = false, bool ForceUnzip = false, bool bUseGitSource = false) {
			string templateFolder = string.Empty;
			if (!string.IsNullOrEmpty(TemplateFile)) {
				try {
					string sTempFile = common.GetFileNameWithoutExtension(TemplateFile);
					// The folder is derived from the template file name without its extension,
					// together with ItemName and IsExtension.
					templateFolder = AddFolder(sTempFile, ItemName, IsExtension);

					// With a source folder in use, the folder from AddFolder is returned as is and
					// nothing is extracted.
					if (!bUseGitSource) {

						if (Unzip) {
							bool forceuz = ForceUnzip;
							if (!forceuz) {
								// If a template root can already be found in the folder, it is
								// reused instead of extracting again.
								string rootpath = common.GetTemplateRoot(templateFolder);
								if (string.IsNullOrEmpty(rootpath)) // Need to unzip again
									forceuz = true;
								else
									templateFolder = rootpath;
							}
							if (forceuz) {
								if (File.Exists(TemplateFile)) {
									// Any existing folder is deleted first, so the archive is
									// extracted into an empty folder; a trailing separator is
									// removed before the existence check.
									string folderPath = templateFolder.Replace("/", "\\");
									if (folderPath.EndsWith("\\"))
										folderPath = folderPath.Substring(0, folderPath.Length - 1);
									if (Directory.Exists(folderPath))
										Directory.Delete(folderPath, true);
									unzipper.ZipName = TemplateFile;
									unzipper.RetainAttributes = true;
									unzipper.RecreateDirs = true;
									unzipper.OverwriteMode = ewUtils.OverwriteMode.overwriteAlways;
									unzipper.DestDir = templateFolder;
									unzipper.Unzip();
									// After extraction the real root may be a subfolder inside the
									// archive, so the folder is resolved again.
									string rootpath = common.GetTemplateRoot(templateFolder); // get real root path
									if (!string.IsNullOrEmpty(rootpath))
										templateFolder = rootpath;
								}
							}
						}
					}
					return templateFolder;
				} catch (Exception ex) {
					Project.ProjErr = ex.Message;
					return string.Empty;
				}
			} else {
				return string.Empty;
			}
		}


		/// <summary>
		/// Counts generation units whose item is marked ItemGen and whose control passes CheckCond,
		/// over the project list and then every table's list.
		/// </summary>
		private int GetGenCount() {
			int cnt = 0;
			for (int i = 1; i <= Project.ControlList.Count(); i++) {
				AGControlItem item = Project.ControlList.Item(i);
				if (item.ItemGen) {
					foreach (AGPControl Ctrl in Project.Controls) {
						// Each control whose CtrlID equals the item id adds one, so several
						// controls sharing an id each count; ids carrying a "|tag" suffix match no
						// CtrlID here.
						if (Ctrl.CtrlID == item.ItemId && CheckCond(Ctrl.CtrlCond))
							cnt += 1;
					}
				}
			}
			foreach (AGPTable Tbl in Project.DB._Tables) {
				// Each table is made the current table item before its items are checked, and the
				// last table stays current after the loop.
				Project.DB.SetTableItem(Tbl);
				for (int i = 1; i <= Tbl.ControlList.Count(); i++) {
					AGControlItem item = Tbl.ControlList.Item(i);
					if (item.ItemGen) {
						foreach (AGPControl Ctrl in Project.Controls) {
							if (Ctrl.CtrlID == item.ItemId && CheckCond(Ctrl.CtrlCond))
								cnt += 1;
						}
					}
				}
			}
			return cnt;
		}

		/// <summary>
		/// Empties the project, table and chart control lists; the saved TblGenList, ChartGenList
		/// and OtherGenList strings are left as they are.
		/// </summary>
		private void ClearGenerateList() {
			Project.ControlList.Clear();
			foreach (AGPTable Tbl in Project.DB._Tables) {
				Tbl.ControlList.Clear();
				foreach (AGPChart Cht in Tbl._Charts) {
					Cht.ControlList.Clear();
				}
			}
		}

		/// <summary>
		/// Fills the control lists from Project.Controls; every new item gets ItemGen true, and
		/// MergeControlList then applies the saved flags.
		/// </summary>
		private void BuildGenerateList() {
			for (int i = 0; i < Project.Controls.Count; i++) {
				AGPControl Ctrl = Project.Controls.ElementAt(i);
				// The remark shown for an item is the control remark followed by the extension in
				// brackets, for example "Main page (php)", or just "(php)" when there is no
				// remark.
				string remark = Ctrl.CtrlRemark;
				if (!string.IsNullOrEmpty(Ctrl.CtrlExt)) {
					if (remark != string.Empty)
						remark += " ";
					remark += "(" + Ctrl.CtrlExt + ")";
				}
				// Function, folder and field controls get no list entry; field controls are
				// produced per field by GenFieldScript.
				if (Ctrl.CtrlType.ToLowerInvariant() == "function" || Ctrl.CtrlType.ToLowerInvariant() == "folder" || Ctrl.CtrlType.ToLowerInvariant() == "field") {
					// Not listed
				} else if (Ctrl.CtrlType.ToLowerInvariant() == "table" || Ctrl.CtrlType.ToLowerInvariant() == "report") {
					for (int j = 1; j <= Project.DB.TableCount; j++) {
						AGPTable Tbl = Project.DB.TableSeq(j);
						// Table and report controls are listed per table, for tables marked for
						// generation or with system generation units, when GenTableUnit allows it.
						if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
							bool gen = GenTableUnit(Tbl, Ctrl.CtrlID, Ctrl.CtrlType, Ctrl.CtrlCond);
							// For custom reports without include files, both the custom class unit
							// and the report controller are dropped.
							if (Tbl.TblType == "REPORT" && Tbl.TblReportType == "custom" && Ctrl.CtrlID == "custom" && Ctrl.CtrlTagExt == "class") {
								if (!Tbl.IncludeFiles)
									gen = false;
							}
							if (Tbl.TblType == "REPORT" && Tbl.TblReportType == "custom" && Ctrl.CtrlID == "reportcontroller" && !Tbl.IncludeFiles)
								gen = false;
							if (gen) {
								string itemId = CtrlItemId(Ctrl);
								Tbl.ControlList.Add(itemId, GetFileNameByCtrl(Ctrl, Tbl.TblVar, ""), gen, remark);
								if (Tbl.ControlList.ItemExist(itemId)) {
									// Header and footer apply only to "cshtml" output; a custom
									// page also needs the table's IncludeFiles set.
									if (Ctrl.CtrlID == "custom")
										Tbl.ControlList.Item(itemId).ItemHasHeaderFooter = Tbl.IncludeFiles && Ctrl.CtrlOExt.ToLowerInvariant() == "cshtml";
									else
										Tbl.ControlList.Item(itemId).ItemHasHeaderFooter = Ctrl.CtrlOExt.ToLowerInvariant() == "cshtml";
								}
							}
						}
					}
				} else if (Ctrl.CtrlType.ToLowerInvariant() == "chart") {
					for (int j = 1; j <= Project.DB.TableCount; j++) {
						AGPTable Tbl = Project.DB.TableSeq(j);
						for (int k = 1; k <= Tbl.ChartCount; k++) {
							AGPChart Cht = Tbl.ChartSeq(k);
							// Chart controls are listed for every chart that is shown, with no
							// condition check here.
							if (Cht.ShowChart) {
								string itemId = CtrlItemId(Ctrl);
								Cht.ControlList.Add(itemId, GetFileNameByCtrl(Ctrl, Tbl.TblVar, Cht.ChartVar), true, remark);
								if (Cht.ControlList.ItemExist(itemId))
									Cht.ControlList.Item(itemId).ItemHasHeaderFooter = Ctrl.CtrlHasHeaderFooter;
							}
						}
					}
				} else {
					if (CheckCond(Ctrl.CtrlCond)) {
						string itemId = CtrlItemId(Ctrl);
						string fn = GetFileNameByCtrl(Ctrl);
						// A name of "*" or "*.*" is replaced by the input folder or, failing that,
						// the control id, without a trailing slash.
						if (fn == "*" || fn == "*.*") { // Use folder or control id
							if (!string.IsNullOrEmpty(Ctrl.CtrlIFolder))
								fn = Ctrl.CtrlIFolder;
							else
								fn = Ctrl.CtrlID;
							if (fn.EndsWith("/") || fn.EndsWith("\\"))
								fn = fn.Substring(0, fn.Length - 1);
						}
						if (!string.IsNullOrEmpty(fn)) {
							Project.ControlList.Add(itemId, fn, true, remark);
							Project.ControlList.Item(itemId).ItemHasHeaderFooter = Ctrl.CtrlHasHeaderFooter;
						}
					}
				}
			}
			AGPVars.STATUS.DispStatus("Merging generation list...");
			MergeControlList();
		}

		/// <summary>
		/// Item ids are the control id plus "|" and the tag extension when one is set, for example
		/// "custom|class", so controls that share an id stay separate.
		/// </summary>
		private string CtrlItemId(AGPControl Ctrl) {
			string itemId = Ctrl.CtrlID;
			if (!string.IsNullOrEmpty(Ctrl.CtrlTagExt))
				itemId += "|" + Ctrl.CtrlTagExt;
			return itemId;
		}

		/// <summary>
		/// Applies the saved flag strings to the freshly built lists; ids found in no saved string
		/// keep their default ItemGen true.
		/// </summary>
		private void MergeControlList() {
			string list = string.Empty;
			for (int i = 1; i <= Project.DB.TableCount; i++) {
				AGPTable Tbl = Project.DB.TableSeq(i);
				list = Tbl.TblGenList;
				if (!string.IsNullOrEmpty(list)) {
					list = list.Trim();
					// Entries are split on commas only and not trimmed one by one; the trim
					// removes only the outer spaces of the whole string.
					string[] arItems = list.Split(new char[] { ',' });
					for (int j = 1; j <= Tbl.ControlList.Count(); j++) {
						AGControlItem item = Tbl.ControlList.Item(j);
						MergeControlItem(ref item, arItems);
					}
				}
				for (int k = 1; k <= Tbl.ChartCount; k++) {
					AGPChart Cht = Tbl.ChartSeq(k);
					list = Cht.ChartGenList;
					if (!string.IsNullOrEmpty(list)) {
						list = list.Trim();
						string[] arItems = list.Split(new char[] { ',' });
						for (int j = 1; j <= Cht.ControlList.Count(); j++) {
							AGControlItem item = Cht.ControlList.Item(j);
							MergeControlItem(ref item, arItems);
						}
					}
				}
			}
			list = Project.OtherGenList;
			if (!string.IsNullOrEmpty(list)) {
				list = list.Trim();
				string[] arItems = list.Split(new char[] { ',' });
				for (int j = 1; j <= Project.ControlList.Count(); j++) {
					AGControlItem item = Project.ControlList.Item(j);
					MergeControlItem(ref item, arItems);
				}
			}
			// If any list reports a route, the project-level "routes" item is turned on for
			// generation.
			bool hasRoute = false;
			for (int i = 1; i <= Project.DB.TableCount; i++) {
				AGPTable Tbl = Project.DB.TableSeq(i);
				if (CheckRoute(Tbl.TblGenList, Tbl.ControlList)) {
					hasRoute = true;
					break;
				}
			}
			if (!hasRoute && CheckRoute(Project.OtherGenList, Project.ControlList))
				hasRoute = true;
			string routeId = "routes";
			if (hasRoute && Project.ControlList.ItemExist(routeId)) {
				AGControlItem item = Project.ControlList.Item(routeId);
				item.ItemGen = true;
			}
		}

		private bool CheckRoute(string list, AGControlItems items) {
			return false;
		}

		/// <summary>
		/// Returns the first control matching both id and tag exactly, case sensitive, or null.
		/// </summary>
		private AGPControl GetControl(string id, string tag) {
			for (int i = 0; i < Project.Controls.Count; i++) {
				AGPControl Ctrl = Project.Controls.ElementAt(i);
				if (Ctrl.CtrlID == id && Ctrl.CtrlTagExt == tag)
					return Ctrl;
			}
			return null;
		}

		/// <summary>
		/// Writes each list back as comma-joined "id=flags" entries, where bit 1 is ItemGen and bit
		/// 2 is ItemSkipHeaderFooter; for example "list=1,edit=3,view=0".
		/// </summary>
		private void SaveControlList() {
			string list = string.Empty;
			for (int i = 1; i <= Project.DB.TableCount; i++) {
				AGPTable Tbl = Project.DB.TableSeq(i);
				// Lists of tables not marked for generation and without system units are not
				// rewritten, so their saved strings are kept.
				if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
					list = string.Empty;
					for (int j = 1; j <= Tbl.ControlList.Count(); j++) {
						AGControlItem item = Tbl.ControlList.Item(j);
						if (list != string.Empty)
							list += ",";
						list += item.ItemId + "=";
						int flags = 0;
						if (item.ItemGen)
							flags |= 1;
						if (item.ItemSkipHeaderFooter)
							flags |= 2;
						list += flags.ToString();
					}
					// The property is assigned only when the text differs, so an unchanged list
					// leaves the property untouched.
					if (Tbl.TblGenList != list)
						Tbl.TblGenList = list;
				}
				for (int k = 1; k <= Tbl.ChartCount; k++) {
					AGPChart Cht = Tbl.ChartSeq(k);
					// Only charts that are shown have their list rewritten.
					if (Cht.ShowChart) {
						list = string.Empty;
						for (int j = 1; j <= Cht.ControlList.Count(); j++) {
							AGControlItem item = Cht.ControlList.Item(j);
							if (list != string.Empty)
								list += ",";
							list += item.ItemId + "=";
							int flags = 0;
							if (item.ItemGen)
								flags |= 1;
							if (item.ItemSkipHeaderFooter)
								flags |= 2;
							list += flags.ToString();
						}
						if (Cht.ChartGenList != list)
							Cht.ChartGenList = list;
					}
				}
			}
			list = string.Empty;
			for (int j = 1; j <= Project.ControlList.Count(); j++) {
				AGControlItem item = Project.ControlList.Item(j);
				if (list != string.Empty)
					list += ",";
				list += item.ItemId + "=";
				int flags = 0;
				if (item.ItemGen)
					flags |= 1;
				if (item.ItemSkipHeaderFooter)
					flags |= 2;
				list += flags.ToString();
			}
			if (Project.OtherGenList != list)
				Project.OtherGenList = list;
		}

		/// <summary>
		/// Snapshots the project and table lists and the saved strings into the underscore-prefixed
		/// copies that RestoreControlList reads back.
		/// </summary>
		private void BackupControlList() {
			Project._OtherGenList2 = Project.OtherGenList;
			Project._ControlList.Clear();
			for (int i = 1; i <= Project.ControlList.Count(); i++) {
				AGControlItem item = Project.ControlList.Item(i);
				// Only id, file name, generate flag and remark are copied; the header and footer
				// flags on the items are not part of the snapshot.
				Project._ControlList.Add(item.ItemId, item.ItemFn, item.ItemGen, item.ItemRemark);
			}
			for (int i = 1; i <= Project.DB.TableCount; i++) {
				AGPTable Tbl = Project.DB.TableSeq(i);
				Tbl._TblGenList2 = Tbl.TblGenList;
				// For charts only the saved string is kept; their control lists are not copied.
				for (int k = 1; k <= Tbl.ChartCount; k++) {
					AGPChart Cht = Tbl.ChartSeq(k);
					Cht._ChartGenList2 = Cht.ChartGenList;
				}
				Tbl._ControlList.Clear();
				for (int j = 1; j <= Tbl.ControlList.Count(); j++) {
					AGControlItem item = Tbl.ControlList.Item(j);
					Tbl._ControlList.Add(item.ItemId, item.ItemFn, item.ItemGen, item.ItemRemark);
				}
			}
		}

		/// <summary>
		/// Restores the state taken by BackupControlList; calling it without a prior backup
		/// restores whatever the copies hold.
		/// </summary>
		private void RestoreControlList() {
			Project.OtherGenList = Project._OtherGenList2;
			Project.ControlList.Clear();
			for (int i = 1; i <= Project._ControlList.Count(); i++) {
				AGControlItem item = Project._ControlList.Item(i);
				Project.ControlList.Add(item.ItemId, item.ItemFn, item.ItemGen, item.ItemRemark);
			}
			for (int i = 1; i <= Project.DB.TableCount; i++) {
				AGPTable Tbl = Project.DB.TableSeq(i);
				Tbl.TblGenList = Tbl._TblGenList2;
				for (int k = 1; k <= Tbl.ChartCount; k++) {
					AGPChart Cht = Tbl.ChartSeq(k);
					Cht.ChartGenList = Cht._ChartGenList2;
				}
				Tbl.ControlList.Clear();
				for (int j = 1; j <= Tbl._ControlList.Count(); j++) {
					AGControlItem item = Tbl._ControlList.Item(j);
					Tbl.ControlList.Add(item.ItemId, item.ItemFn, item.ItemGen, item.ItemRemark);
				}
			}
		}

		/// <summary>
		/// Finds the first entry starting with "&lt;ItemId&gt;=" and sets both flags from the
		/// single digit after the "="; for example "edit=3" gives 3, so generate and skip
		/// header/footer are both true.
		/// </summary>
		private void MergeControlItem(ref AGControlItem item, string[] entries) {
			foreach (string s in entries) {
				string prefix = item.ItemId + "=";
				// The prefix includes "=", so "list" does not match an entry such as "listx=1" or
				// "list|x=1".
				if (s.Length > prefix.Length && prefix == s.Substring(0, prefix.Length)) {
					try {
						// Only one character is read, so "edit=13" reads 1; a non-digit throws,
						// and the loop then goes on to later entries for the same id.
						int flags = Convert.ToInt32(s.Substring(prefix.Length, 1));
						item.ItemGen = (flags & 1) == 1;
						item.ItemSkipHeaderFooter = (flags & 2) == 2;
					} catch {
						continue;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Returns the full path of the control's input file under the template folder, or an empty
		/// string if the control has none or the file does not exist.
		/// </summary>
		private string GetInputFileNameByCtrlID(string CtrlID) {
			string sFile = GetCtrlIFiles(CtrlID); // not delimited by comma
			if (!string.IsNullOrEmpty(sFile)) {
				sFile = common.CombinePath(AGPVars.TemplateFolder, sFile);
				if (!File.Exists(sFile))
					sFile = string.Empty;
			}
			return sFile;
		}

		private string GetCtrlIFiles(string CtrlID) {
			// Control ids are compared ignoring case, and the first match wins.
			foreach (AGPControl Ctrl in Project.Controls) {
				if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant())
					return Ctrl.CtrlIFiles; // not delimited by commas
			}
			return string.Empty;
		}

		private string GetFileNameByCtrlID(string CtrlID) {
			foreach (AGPControl Ctrl in Project.Controls) {
				if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
					return GetFileNameByCtrl(Ctrl);
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the output file name for a control from its type; TblVar and FldParm feed the
		/// dynamic name for table, chart and field controls.
		/// </summary>
		private string GetFileNameByCtrl(AGPControl Ctrl, string TblVar = "", string FldParm = "") {
			string retFn = string.Empty;
			string value = Ctrl.CtrlOFile; // Other show files
			string outExt = LoadExt(Ctrl.CtrlOExt);
			// Simple and web.config controls use the output file or, failing that, the input file,
			// folder or id, with no table prefix.
			if (Ctrl.CtrlType.ToLowerInvariant() == "simple" || Ctrl.CtrlType.ToLowerInvariant() == "web.config") {
				if (string.IsNullOrEmpty(value))
					value = GetCtrlItemId(Ctrl);
			} else if (Ctrl.CtrlType.ToLowerInvariant() == "copy") {
				// A copy control with no output file keeps the input name, which may list several
				// names separated by commas, and no extension is added; with an output file set,
				// that name plus the extension is used.
				if (string.IsNullOrEmpty(Ctrl.CtrlOFile)) { // Same as original file/folder
					if (!string.IsNullOrEmpty(Ctrl.CtrlIFiles))
						retFn = Ctrl.CtrlIFiles; // Can be delimited by commas
					else
						retFn = Ctrl.CtrlID;
				}
			} else if (Ctrl.CtrlType.ToLowerInvariant() == "other") {
				if (string.IsNullOrEmpty(value))
					value = GetCtrlItemId(Ctrl);
				value = DynamicFileName("", "", value);
			} else if (Ctrl.CtrlType.ToLowerInvariant() == "table" || Ctrl.CtrlType.ToLowerInvariant() == "report") {
				// A custom table page is named after the table itself; if the table name has no
				// dot, CtrlOExt is added, for example "Orders" and "cshtml" give "Orders.cshtml".
				if (Ctrl.CtrlID == "custom") { // custom page, do not rename
					retFn = Project.DB.CurrentTableItem.TblName; // To be set with table name as the value if it contains a "."
					if (Project.OutputNameLCase)
						retFn = retFn.ToLowerInvariant();
					if (!retFn.Contains(".") && Ctrl.CtrlOExt != string.Empty)
						retFn += "." + Ctrl.CtrlOExt;
					// A custom object with a tag extension is named from the table variable and
					// the loaded extension instead.
					if (Ctrl.CtrlTagExt != string.Empty) { // custom object
						retFn = Project.DB.CurrentTableItem.TblVar;
						if (Project.OutputNameLCase)
							retFn = retFn.ToLowerInvariant();
						retFn += "." + outExt;
					}
				} else {
					value = DynamicFileName(TblVar, "", value);
				}
			} else if (Ctrl.CtrlType.ToLowerInvariant() == "chart") {
				value = DynamicFileName(TblVar, FldParm, value);
			} else if (Ctrl.CtrlType.ToLowerInvariant() == "field") {
				value = DynamicFileName(TblVar, FldParm, value);
			}
			if (!string.IsNullOrEmpty(retFn)) {
				return retFn;
			} else {
				// With the "usecompatversion" parameter the app compatibility version is appended
				// to the base name before the extension.
				if (Ctrl.CtrlParm?.ToLowerInvariant() == "usecompatversion")
					value = value + Project.AppCompatVersion.ToString();
				retFn = value;
				if (!string.IsNullOrEmpty(outExt))
					retFn += "." + outExt;
				return retFn;
			}
		}

		/// <summary>
		/// Falls back from the input files to the input folder to the control id, and removes one
		/// trailing slash or backslash.
		/// </summary>
		private string GetCtrlItemId(AGPControl ctrl) {
			string value = string.Empty;
			if (string.IsNullOrEmpty(value))
				value = ctrl.CtrlIFiles;
			if (string.IsNullOrEmpty(value))
				value = ctrl.CtrlIFolder;
			if (string.IsNullOrEmpty(value))
				value = ctrl.CtrlID;
			if (value.EndsWith("/") || value.EndsWith("\\"))
				value = value.Substring(0, value.Length - 1);
			return value;
		}

		/// <summary>
		/// With original set, the name gets no prefix, infix or suffix and no lowercasing;
		/// otherwise the project output naming options apply.
		/// </summary>
		private string DynamicFileName(string sTblVar, string sFldParm, string sCtrlFn, bool original = false) {
			if (original) {
				return DynamicFileNameEx(sTblVar, sFldParm, sCtrlFn, "", "", false); // Do not support name normalization
			} else {
				return DynamicFileNameEx(sTblVar, sFldParm, sCtrlFn, Project.OutputNameType, Project.OutputNameExt, Project.OutputNameLCase);
			}
		}

		/// <summary>
		/// Joins table variable and field parameter with "_", then places sOutputNameExt by type;
		/// with "orders", "list" and "ew", prefix gives "eworderslist", infix "ordersewlist" and
		/// suffix "orderslistew".
		/// </summary>
		private string DynamicFileNameEx(string sTblVar, string sFldParm, string sCtrlFn, string sOutputNameType, string sOutputNameExt, bool bOutputNameLCase) {
			string value = sTblVar;
			if (!string.IsNullOrEmpty(sFldParm))
				value += "_" + sFldParm;
			if (sOutputNameType.ToLowerInvariant() == "prefix") {
				value = sOutputNameExt + value + sCtrlFn;
			} else if (sOutputNameType.ToLowerInvariant() == "infix") {
				// With an empty table part, infix adds no separator and the name is just sCtrlFn.
				if (!string.IsNullOrEmpty(value))
					value += sOutputNameExt + sCtrlFn;
				else
					value += sCtrlFn;
			} else if (sOutputNameType.ToLowerInvariant() == "suffix") {
				value += sCtrlFn + sOutputNameExt;
			} else { // Others not supported, use original filename
				value += sCtrlFn;
			}
			if (bOutputNameLCase)
				value = value.ToLowerInvariant();
			return value;
		}

		/// <summary>
		/// Returns the combined path when it names an existing file or folder, otherwise closes the
		/// status display and returns an empty string.
		/// </summary>
		private string indsn(string Folder, string infile) {
			string path = Path.Combine(Folder, infile);
			if (!File.Exists(path) && !Directory.Exists(path)) {
				AGPVars.STATUS.CloseStatus();
				return string.Empty;
			} else {
				return path;
			}
		}

		/// <summary>
		/// Resolves the output path: a rooted folder is used as given, "~\" or "~/" is relative to
		/// the app root folder, and any other folder is relative to the project destination; for
		/// example "~/views" with "list.cshtml" gives AppRootFolder/views/list.cshtml.
		/// </summary>
		private string OutDSN(string outfolder, string outfile, bool testrun) {
			string rootFolder = string.Empty;
			string frontpath = string.Empty;
			string outdsn = string.Empty;
			if (Path.IsPathRooted(outfolder)) { // Absolute path
				outdsn = outfolder;
			} else { // Relative path
				if (outfolder.StartsWith("~\\") || outfolder.StartsWith("~/")) {
					rootFolder = Project.AppRootFolder;
					frontpath = outfolder.Substring(2);
				} else {
					rootFolder = Project.Destination;
					frontpath = outfolder;
				}
				outdsn = rootFolder;
				if (frontpath != "") {
					outdsn = common.CombinePath(outdsn, frontpath);
				}
			}
			// Test runs only work out the path, so no folders are created on disk.
			if (!testrun) // else don't need to create folders
				common.ForceFolder(outdsn);
			return common.CombinePath(outdsn, outfile);
		}
	}
}
