using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectGeneration {
	public partial class ProjectGenerator {

		/// <summary>
		/// Builds the generation list and counts the files it would write (test run). A real run
		/// then compiles the templates it uses into the cache folder, writes the system module and
		/// the project script (set-up lines, then the generation list that the Node.js module runs),
		/// copies the template's files, writes the config, language and locale files, and runs
		/// Node.js. It returns the number of files (test run) or of generated files.
		/// </summary>
		int GenerateScript(bool testrun) {
			ClearGenerateList();
			BuildGenerateList();
			int cnt = GenOtherScript(true, "other,simple", true), copycnt = CopySource(true);
			foreach (AGPTable Tbl in Project.DB._Tables) {
				Project.DB.SetTableItem(Tbl);
				cnt += GenTableScript(Tbl, true);
				foreach (AGPChart Cht in Tbl._Charts) cnt += GenChartScript(Cht, true);
				foreach (AGPField Fld in Tbl._Fields) cnt += GenFieldScript(Fld, true);
			}
			if (testrun) return cnt + copycnt;
			if (!String.IsNullOrEmpty(Project.ProjErr)) return 0;
			AGPVars.STATUS.SendMessage("Generating " + cnt + " files of " + GetGenCount() + " generation items...\r\n");
			AGPVars.gen_count = 0;
			string cache = Project.GenCache.CacheFolder;

			// System module and the template's function modules, required from the cache folder
			AGPVars.SyscodeFileName = "syscode.js";
			if (String.IsNullOrEmpty(LoadSyscodeFile(AGPVars.SyscodeFileName))) return 0;
			foreach (AGPControl Ctrl in Project.Controls) {
				if (Ctrl.CtrlType == "function" && Ctrl.CtrlID != "syscode" && !String.IsNullOrEmpty(Ctrl.CtrlIFiles))
					File.Copy(common.CombinePath(common.GetCurrentTemplateFolder(Ctrl.CtrlExt), Ctrl.CtrlIFiles), common.CombinePath(cache, Ctrl.CtrlIFiles), true);
			}
			objNodeJsScript.Clear();
			SetupNodeJsScript();
			objNodeJsScript.Add("// Generation list\r\nmodule.exports = function () {\r\n");
			List<string> dests = new List<string>();
			foreach (AGPTable Tbl in Project.DB._Tables) {
				Project.DB.SetTableItem(Tbl);
				bool tblGen = false;
				for (int i = 1; i <= Tbl.ControlList.Count(); i++) tblGen |= Tbl.ControlList.Item(i).ItemGen;
				foreach (AGPControl Ctrl in Project.Controls) {
					string type = Ctrl.CtrlType.ToLowerInvariant(), id = CtrlItemId(Ctrl), folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
					if ((type == "table" || type == "report") && Tbl.ControlList.ItemExist(id) && Tbl.ControlList.Item(id).ItemGen) {
						AGControlItem item = Tbl.ControlList.Item(id);
						item.ItemDest = OutDSN(folder, GetFileNameByCtrl(Ctrl, Tbl.TblVar, string.Empty), false);
						AddGenerateFile(dests, item.ItemDest, Ctrl, Tbl.TblName, null, item.ItemSkipHeaderFooter);
					} else if (type == "chart") {
						foreach (AGPChart Cht in Tbl._Charts) {
							Tbl.SetChartItem(Cht.ChartName);
							if (Cht.ShowChart && Cht.ControlList.ItemExist(id) && Cht.ControlList.Item(id).ItemGen && CheckCond(Ctrl.CtrlCond))
								AddGenerateFile(dests, OutDSN(folder, GetFileNameByCtrl(Ctrl, Tbl.TblVar, Cht.ChartVar), false), Ctrl, Tbl.TblName, Cht.ChartName, Cht.ControlList.Item(id).ItemSkipHeaderFooter);
						}
					} else if (type == "field" && tblGen) {
						foreach (AGPField Fld in Tbl._Fields) {
							Tbl.SetFieldItem(Fld.FldName);
							if (Fld.FldGenerate && CheckCond(Ctrl.CtrlCond))
								AddGenerateFile(dests, OutDSN(folder, GetFileNameByCtrl(Ctrl, Tbl.TblVar, Fld.FldParm), false), Ctrl, Tbl.TblName, Fld.FldName, false);
						}
					}
				}
			}
			// Project-level pages (their destinations were set by the test-run count above)
			foreach (AGPControl Ctrl in Project.Controls) {
				string id = CtrlItemId(Ctrl);
				if ((Ctrl.CtrlType == "other" || Ctrl.CtrlType == "simple") && Project.ControlList.ItemExist(id) && Project.ControlList.Item(id).ItemGen && !String.IsNullOrEmpty(Project.ControlList.Item(id).ItemDest))
					AddGenerateFile(dests, Project.ControlList.Item(id).ItemDest, Ctrl, null, null, Ctrl.CtrlSkipHeaderFooter);
			}
			objNodeJsScript.Add("};\r\n");
			if (!String.IsNullOrEmpty(Project.ProjErr)) return 0;
			File.WriteAllText(common.CombinePath(cache, ScriptFileName()), String.Join(String.Empty, objNodeJsScript));

			// Files the generator writes itself
			CopySource(false, copycnt);
			foreach (AGPControl Ctrl in Project.Controls) {
				string id = CtrlItemId(Ctrl), folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
				if (!new[] { "config", "language", "locale", "external" }.Contains(Ctrl.CtrlType) || !CheckCond(Ctrl.CtrlCond) || (Project.ControlList.ItemExist(id) && !Project.ControlList.Item(id).ItemGen)) continue;
				if (Ctrl.CtrlType == "config")
					CreateConfigFile(OutDSN(folder, GetFileNameByCtrl(Ctrl), false));
				else if (Ctrl.CtrlType == "language")
					CreateLangFile(id, "Creating language file " + Ctrl.CtrlIFiles + "...", Ctrl.CtrlRemark, common.CombinePath(AGPVars.LanguageFolder, Ctrl.CtrlIFiles), folder, GetFileNameByCtrl(Ctrl), false, true, Ctrl.CtrlOExt.ToLowerInvariant() == "json");
				else if (Ctrl.CtrlType == "locale")
					CreateLocaleFile(Ctrl.CtrlParm, false, folder);
				else if (Ctrl.CtrlType == "external")
					CopyFileToDest(id, "Copying " + Ctrl.CtrlIFiles + "...", Ctrl.CtrlRemark, common.CombinePath(common.GetInstallPath(), Ctrl.CtrlIFiles), folder, false);
			}
			if (!String.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return 0;

			// Node.js writes the pages; a page it did not write fails the generation
			DateTime start = DateTime.Now.AddSeconds(-1);
			RunTempScript();
			string missing = dests.Find(f => !File.Exists(f) || File.GetLastWriteTime(f) < start);
			if (missing != null)
				Project.ProjErr = "Generation failed: " + missing + " was not written.";
			return gen_file_count;
		}

		// Adds one entry to the generation list, compiling the control's template into its cache
		// script the first time the control is used
		void AddGenerateFile(List<string> dests, string dest, AGPControl Ctrl, string tblName, string name, bool skipHeaderFooter) {
			string tmpFile = GetTmpFileName(Ctrl), script = common.GetFileNameWithoutExtension(tmpFile);
			string require = "let " + script + " = require('./" + common.GetFileName(tmpFile) + "');\r\n";
			if (!objNodeJsScript.Contains(require)) {
				AGPVars.STATUS.SendMessage("Compiling " + Ctrl.CtrlIFiles + " (" + CtrlItemId(Ctrl) + ")...\r\n");
				MergePhase(Ctrl, tmpFile);
				objNodeJsScript.Add(require);
			}
			WriteGenLog(dest);
			objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(dest) + "', '" + AGPVars.JsEncode(common.GetFileName(dest)) + "', " + script + ", '" + AGPVars.JsEncode(Ctrl.CtrlID) + "', " +
				(tblName == null ? "null" : "'" + AGPVars.JsEncode(tblName) + "'") + ", " + (name == null ? "null" : "'" + AGPVars.JsEncode(name) + "'") + ", " + (skipHeaderFooter ? "true" : "false") + ");\r\n");
			gen_file_count++;
			dests.Add(dest);
		}

		/// <summary>
		/// A table control applies to a table of its kind ("report" controls to reports) that is
		/// generated, or that lists the control's ID in its system units, and whose condition
		/// passes with the table current.
		/// </summary>
		bool GenTableUnit(AGPTable tbl, string ctrlId, string ctrlType, string ctrlCond) {
			string type = ctrlType.ToLowerInvariant();
			if ((type != "table" && type != "report") || (type == "report") != (tbl.TblType == "REPORT")) return false;
			if (!tbl.TblGen && !(tbl.TblSysGenUnits ?? String.Empty).Split(',').Contains(ctrlId)) return false;
			Project.DB.SetTableItem(tbl);
			return CheckCond(ctrlCond);
		}

		// Adds a unit to a comma-separated unit list once
		string AddSysGenUnits(string units, string unit) {
			List<string> list = String.IsNullOrEmpty(units) ? new List<string>() : units.Split(',').ToList();
			if (!list.Contains(unit)) list.Add(unit);
			return String.Join(",", list);
		}

		// The output folder of a control: its folder control's folder (by ID), then its own folder
		string GetFolder(string folderId, string folder) {
			string res = String.IsNullOrEmpty(folderId) ? String.Empty : GetFolderByID(folderId, null, null);
			if (String.IsNullOrEmpty(folder)) return res;
			return String.IsNullOrEmpty(res) ? folder : common.CombinePath(res, folder);
		}

		// The folder a "folder" control of the template names, relative to the destination
		string GetFolderByID(string folderId, AGPTable tbl, AGPField fld) {
			AGPControl Ctrl = Project.Controls.Find(c => c.CtrlType == "folder" && c.CtrlID == folderId);
			return Ctrl == null ? String.Empty : GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
		}

		// The folder a template (or an extension's template) is unpacked into under the AppData folder
		string AddFolder(string templateName, string itemName, bool isExtension) {
			string folder = common.CombinePath(AGPVars.AppDataFolder, (isExtension ? "extensions\\" : String.Empty) + templateName + "\\" + itemName);
			common.ForceFolder(folder);
			return folder;
		}

		// Creates the destination and the output folders of the template's folder controls
		void CreateOutputFolders() {
			common.ForceFolder(Project.Destination);
			foreach (AGPControl Ctrl in Project.Controls) {
				if (Ctrl.CtrlType == "folder" && CheckCond(Ctrl.CtrlCond))
					OutDSN(GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder), String.Empty, false);
			}
		}

		// Deletes the files with the extension in the folder, except those named in the list
		void DelFiles(string folder, string ext, List<string> exceptionFiles) {
			if (!Directory.Exists(folder)) return;
			foreach (string f in Directory.GetFiles(folder, "*." + ext)) {
				if (!exceptionFiles.Contains(Path.GetFileName(f))) File.Delete(f);
			}
		}

		// True when the syscode fragment is unchanged since it was last built into the module
		bool CheckSyscodeFileCache(string scriptFile, string sysFolder, string module) {
			return CheckCache(module, scriptFile, common.CombinePath(sysFolder, scriptFile)) == 0;
		}

		void SaveSyscodeFileCache(string scriptFile, string sysFolder, string module) {
			WriteCache(module, scriptFile, common.CombinePath(sysFolder, scriptFile));
		}
	}
}
