/*
 * Sets up the generator and turns template controls into output files. The constructor derives
 * version strings from the executing assembly's file version and fixes the product identity. It
 * then builds the registry paths, resolves and creates the app-data, root, backup and report
 * folders, and loads theme settings and custom defaults. MergePhase compiles one control's
 * template, whole or session by session, through CreateScript, which appends to the shared iArIdx
 * counter, objContent and objScript; MergePhase resets these first and afterwards wraps them in a
 * JavaScript function exported as a Node.js module. CopySource and GenOtherScript walk the project
 * controls, select them by type, condition and ControlList entry, and only count them in a test
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Diagnostics;
using ewUtils;
using ewsqlx2;

namespace ProjectGeneration {

	// -----------------
	// Project Generator
	// -----------------

	public partial class ProjectGenerator {

		// private data
		string sDBConnStr = "";
		object sDb = null;
		object sHost = null;
		object sPass = null;
		object sUser = null;
		string sPort = "";
		string sDefaultUrl = "";
		string sDefaultFn = "";
		string sDefaultExt = "";
		string sDefaultFnX = "";
		string sDefaultExtX = "";
		string sUserfile = "";

		int gen_file_count = 0;
		/// <summary>
		/// Constructed directly: the COM class registered by ID is not available on Mono.
		/// </summary>
		ewUtils.Encrypt encryptor = new ewUtils.EncryptClass();
		XmlDocument m_extXml = new XmlDocument();
		public int WindowHandle = 0;
		ewUtils.Unzip unzipper = null;
		string sLangFile = "";
		string sDefaultLangFile = "";
		string sKeywordFile = "";
		List<string> FileCacheList = new List<string>();

		// Constructor
		public ProjectGenerator() {

			// Init global variables
			AGPVars.SystemObjectName = "SYSTEMFUNCTIONS";
			// StringBuilderName is emitted by MergePhase as the constructor used for the ewSB
			// object in each generated script function.
			AGPVars.StringBuilderName = "StringBuilder";

			// Get product version and meta version
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// The parts come from the file version resource of the executing assembly, read
			// through FileVersionInfo.
			int ver = fvi.FileMajorPart;
			int mver = fvi.FileMinorPart;
			int rver = fvi.FileBuildPart;
			// From major 13 upwards the meta version is 2016 plus the distance above 13: major 13
			// gives "2016" and major 15 gives 2016 + 15 - 13 = "2018". Below 13 the major number
			// itself is used.
			if (ver >= 13) {
				AGPVars.ProductMetaVersion = Convert.ToString(2016 + ver - 13);
			} else {
				AGPVars.ProductMetaVersion = ver.ToString();
			}

			AGPVars.ProductMajorVersion = ver.ToString();
			AGPVars.ProductMinorVersion = mver.ToString();
			AGPVars.ProductRevisionVersion = rver.ToString();
			AGPVars.ProjectFileVersion = AGPVars.ProductVersion;
			AGPVars.TemplateVersion = AGPVars.ProductVersion;

			unzipper = new ewUtils.UnzipClass();

			AGPVars.ProjectType = "ASP.NET";
			AGPVars.ProjectExt = "agx";
			AGPVars.ProductCode = "ASPX";
			AGPVars.ProductName = "ASPNETMaker";
			AGPVars.ProductDispName = "ASP.NET Maker";

			// Init registry root key
			common.reg_Section_Settings = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings";
			// Every settings subsection hangs under reg_Section_Settings, for example
			// Software\ASPNETMaker\<ProductVersion>\Settings\General, so each product version
			// reads its own registry branch.
			common.reg_Section_Settings_General = common.reg_Section_Settings + "\\General";
			common.reg_Section_Settings_EncryptionKeys = common.reg_Section_Settings + "\\EncryptionKeys";
			common.reg_Section_Settings_Project = common.reg_Section_Settings + "\\Project";
			common.reg_Section_Settings_Database = common.reg_Section_Settings + "\\Database";
			common.reg_Section_Settings_Table = common.reg_Section_Settings + "\\Table";
			common.reg_Section_Settings_Chart = common.reg_Section_Settings + "\\Chart";
			common.reg_Section_Settings_Trendline = common.reg_Section_Settings + "\\Trendline";
			common.reg_Section_Settings_Field = common.reg_Section_Settings + "\\Field";
			common.reg_Section_AdvancedFilters = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\AdvancedFilters";
			common.reg_Section_Extensions = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Extensions";
			// The ODBC keys are fixed paths that do not depend on the product name or version.
			common.reg_Section_ODBC = "Software\\ODBC\\ODBC.INI";
			common.reg_Section_ODBCINST = "Software\\ODBC\\ODBCINST.INI";

			// Init database path
			string v = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "AppDataPath");
			// An AppDataPath value under General takes precedence. Without one, the folder is the
			// user's application-data folder plus the product name.
			if (String.IsNullOrEmpty(v)) {
				AGPVars.AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				AGPVars.AppDataFolder = common.CombinePath(AGPVars.AppDataFolder.Trim(), AGPVars.ProductName);
			} else {
				AGPVars.AppDataFolder = v;
			}
			common.ForceFolder(AGPVars.AppDataFolder);

			// Init install path
			string ipath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "InstallPath");
			// With no InstallPath stored for the current user, CopyFromLocalMachine runs before
			// the remaining folders and settings are set up.
			if (String.IsNullOrEmpty(ipath)) {
				CopyFromLocalMachine();
			}

			// Init template path
			common.reg_ValueKey = "Template";

			// Init root folder
			AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			AGPVars.RootFolder = AGPVars.PersonalFolder; // My Documents
			// The root is the Personal special folder plus the product name. Backup and Report are
			// nested inside it, so the root has to be resolved and created first.
			AGPVars.RootFolder = common.CombinePath(AGPVars.RootFolder.Trim(), AGPVars.ProductName);
			common.ForceFolder(AGPVars.RootFolder);
			AGPVars.BackupFolder = common.CombinePath(AGPVars.RootFolder, "Backup");
			common.ForceFolder(AGPVars.BackupFolder);

			// Init report path
			AGPVars.ReportFolder = common.CombinePath(AGPVars.RootFolder, "Report");
			common.ForceFolder(AGPVars.ReportFolder);

			// The project object is created before the bootstrap and default loaders run and
			// before the SQL and progress objects exist.
			AGPVars.PROJ = new AGPProject(); // Create project

			LoadBootstrapSettings();
			LoadDefault(); // Load custom defaults

			// Create objects
			AGPVars.EWSQL = new ewSQL();
			AGPVars.EWPROG = new Progress();

		}

		// Load bootstrap settings
		private void LoadBootstrapSettings() {
			// Both bootstrap.xml and the theme file are looked up in the ThemeFolder value that
			// LoadRegDefault returns.
			string bspath = common.LoadRegDefault("ThemeFolder");

			// Load bootstrap.xml
			string filepath = common.CombinePath(bspath, "bootstrap.xml");
			// Each style element's id and value attributes are passed to SetV. If loading or
			// parsing fails, the empty catch skips the rest of that file and the method carries
			// on.
			try {
				XmlDocument bsXML = new XmlDocument();
				bsXML.Load(filepath);
				// The //theme/style path matches style elements under any theme element anywhere
				// in the document, not only under the root.
				XmlNodeList sItems = bsXML.DocumentElement.SelectNodes("//theme/style");
				foreach (XmlNode sNode in sItems) {
					string sid = common.GetNodeAtt(sNode, "id");
					string sval = common.GetNodeAtt(sNode, "value");
					SetV(sid, sval);
				}
			} catch {
			}

			// Load theme name.xml
			if (!String.IsNullOrEmpty(Project.ApplicationTheme)) {
				// The theme file name is the lowercased theme name plus .xml, so a theme named
				// "Blue" reads blue.xml. It is read after bootstrap.xml, so its SetV calls for the
				// same id come later.
				string tmpfilepath = common.CombinePath(bspath, Project.ApplicationTheme.ToLowerInvariant() + ".xml");
				try {
					XmlDocument bsXML = new XmlDocument();
					bsXML.Load(tmpfilepath);
					XmlNodeList sItems = bsXML.DocumentElement.SelectNodes("//theme/style");
					foreach (XmlNode sNode in sItems) {
						string sid = common.GetNodeAtt(sNode, "id");
						string sval = common.GetNodeAtt(sNode, "value");
						SetV(sid, sval);
					}
				} catch {
				}
			}
		}

		// Destructor
		~ProjectGenerator() {
			// When the garbage collector finalizes this object, the finalizer clears the shared
			// AGPVars.PROJ reference.
			AGPVars.PROJ = null;
		}

		// Merge controls
		void MergePhase(AGPControl Ctrl, string outfile) {

			// Get merge file
			string sOutput = GetFileContent(Ctrl.CtrlIFiles, Ctrl.CtrlExt);
			// CreateScript appends to iArIdx, objContent and objScript. Resetting them here makes
			// each control's array start again at ewAr[1] and keeps lines from the previous
			// control out of this one.
			iArIdx = 0; // Zero array index
			objContent.Clear(); // clear objContent variable
			objScript.Clear(); // clear objScript variable

			string fnname, sScript;
			// Without sessions the whole merged template is compiled at once. On a parse error,
			// outfile receives the raw template plus the error, and ProjErr is prefixed with the
			// input file list, such as "a.htm,b.htm: <error>".
			if (!(Ctrl.SessionCount > 0)) {

				AGPVars.STATUS.Refresh();
				CreateScript(sOutput);
				if (!String.IsNullOrEmpty(Project.ProjErr)) {
					sOutput = sOutput + Project.ProjErr + "\r\n";
					SaveDataToFile(outfile, sOutput, false);
					Project.ProjErr = Ctrl.CtrlIFiles + ": " + Project.ProjErr;
					return;
				}
			} else {

				// Iterate Session
				for (int iSessIdx = 0; iSessIdx < Ctrl.SessionCount; iSessIdx++) {
					AGPSession Sess = Ctrl.SessionList.ElementAt(iSessIdx);
					string sTemp = string.Empty;
					string srcfile = string.Empty;

					AGPVars.STATUS.Refresh();

					// A key session is taken from its own SessIFile when one is set. Otherwise it
					// comes from the control's input files, after the template folder for the
					// control's extension is selected. In both cases the session must pass its
					// condition.
					if (Sess.SessType == "key" && CheckCond(Sess.SessCond, null, null)) {
						if (!String.IsNullOrEmpty(Sess.SessIFile)) {
							srcfile = Sess.SessIFile;
							sTemp = AGPParser.GetSession(srcfile, Sess.SessValue);
						} else {
							AGPVars.CurrentFolder = this.common.GetCurrentTemplateFolder(Ctrl.CtrlExt); // Select current folder
							srcfile = Ctrl.CtrlIFiles;
							sTemp = AGPParser.GetSession(srcfile, Sess.SessValue);
						}
					} else if (Sess.SessType == "include") {
						// An include value needs at least three slash-separated parts: "a/b/c"
						// becomes an Include(a,b,c) directive line, and parts after the third are
						// ignored.
						string[] cp = Sess.SessValue.Split('/');
						if (!(cp.Length < 3)) {
							sTemp = "<!--##=Include(" + cp[0] + "," + cp[1] + "," + cp[2] + ")\r\n";
						} else {
							sTemp = "";
						}
					}
					// Start and end markers are written for every session, including one whose
					// text stayed empty because of its type or a failed condition.
					objScript.Add("// *** Start Session " + Sess.SessValue + " (" + Sess.SessType + ", " + DateTime.Now.ToString() + ")\r\n");
					AGPVars.STATUS.Refresh();
					CreateScript(sTemp);
					objScript.Add("// *** End Session " + Sess.SessValue + " (" + Sess.SessType + ", " + DateTime.Now.ToString() + ")\r\n");
					// On an error, outfile receives the partial script plus the error instead of
					// the wrapped function. ProjErr is prefixed with the session's source file,
					// which is empty for include sessions.
					if (!String.IsNullOrEmpty(Project.ProjErr)) {
						objScript.Add(Project.ProjErr + "\r\n");
						sTemp = string.Join("", objScript.ToArray());
						SaveDataToFile(outfile, sTemp, false);
						Project.ProjErr = srcfile + ": " + Project.ProjErr;
						return;
					}
					// script_cnt counts sessions that compiled without an error. It is not reset
					// by this method.
					script_cnt++;
				} // End Session

				AGPVars.STATUS.Refresh();
			}

			// Output script
			fnname = ScriptFunctionName(Ctrl);
			objScriptOut.Clear();
			objScriptOut.Add("function " + fnname + "() {\r\n");
			objScriptOut.Add("try {\r\n");
			// The array declaration and all objContent assignments come before the objScript
			// lines, so every ewAr index an Append refers to is filled before it is read.
			objScriptOut.Add("var " + sArName + " = new Array();\r\n");
			objScriptOut.Add("var ewSB = new " + AGPVars.StringBuilderName + "();\r\n");
			objScriptOut.Add("ewSB.ProductVersion = \"" + AGPVars.ProductDispName + " v" + AGPVars.ProductFullMetaVersion + "\";\r\n");
			objScriptOut.Add("LoadCurrent();\r\n");
			objScriptOut.Add(string.Join(string.Empty, objContent.ToArray()) + "\r\n");
			objScriptOut.Add(string.Join(string.Empty, objScript.ToArray()) + "\r\n");
			objScriptOut.Add("return ewSB.ToString();\r\n");
			// An exception inside the generated function is logged, and the Node.js process exits
			// with code 1.
			objScriptOut.Add("} catch (err) {\r\n");
			objScriptOut.Add("console.log(err);\r\n");
			objScriptOut.Add("process.exit(1);\r\n");
			objScriptOut.Add("return null;\r\n");
			objScriptOut.Add("}\r\n");
			objScriptOut.Add("}\r\n");
			// The function is assigned to module.exports itself, so require() on outfile returns
			// it directly.
			objScriptOut.Add("module.exports = " + fnname+";\r\n");
			sScript = string.Join(string.Empty, objScriptOut.ToArray());
			SaveDataToFile(outfile, sScript, false);
		}

		// function name
		string ScriptFunctionName(AGPControl Ctrl) {
			string FnName = "";
			string prefix = "ewEx";
			// Any ProgramLanguage other than "C#" maps to "vb".
			string lang = (AGPVars.PROJ.ProgramLanguage == "C#") ? "cs" : "vb";
			FnName = prefix + "_" + lang + "_" + Ctrl.CtrlID + Ctrl.CtrlTagExt;
			// With C#, CtrlID "list" and CtrlTagExt ".cshtml", the name ewEx_cs_list.cshtml
			// becomes ewEx_cs_list_cshtml. Other characters are kept as they are.
			return FnName.Replace(".","_");
		}

		// Create code
		void CreateScript(string sSrc) {
			// MergePhase reads sArName later when it declares the array, so CreateScript has to
			// run before the function header is built.
			sArName = "ewAr";
			string sArLeft = "[";
			string sArRight = "]";
			string sStat = ";";
			// encq is a backslash followed by a quote, so language phrase ids end up as escaped
			// quotes inside the generated JavaScript string literal.
			string encq = "\\\"";
			AGPParser oBlock = new AGPParser();
			oBlock.Parse(sSrc);
			// After a parse error nothing is appended to the shared lists, and callers see the
			// error through ProjErr.
			if (!String.IsNullOrEmpty(AGPVars.PROJ.ProjErr)) return;
			string sSrcBlk = string.Empty, sBlockName = string.Empty;
			// Blocks are visited by BlockID, starting from 1.
			for (int i = 1; i <= oBlock.Count; i++) {
				// DoEvents keeps the Windows Forms message loop pumping while long templates are
				// processed.
				Application.DoEvents();
				oBlock.BlockID = i;
				// Block types without a case here add nothing to the output.
				switch (oBlock.BlockType) {
					case AGPParser.AGBlockType.Content:
						sSrcBlk = oBlock.BlockValue;
						// Each expression from ContentString gets the next array index. With
						// iArIdx at 4, two expressions become ewAr[5] and ewAr[6] in objContent,
						// plus two matching ewSB.Append calls in objScript.
						List<string> arrContent = AGPVars.ContentString(sSrcBlk, string.Empty);
						foreach (var s in arrContent) {
							iArIdx++;
							objContent.Add(sArName + sArLeft + iArIdx.ToString() + sArRight + " = " + s + sStat + "\r\n");
							objScript.Add("ewSB.Append(" + sArName + sArLeft + iArIdx.ToString() + sArRight + ")" + sStat + "\r\n");
						}
						break;
					case AGPParser.AGBlockType.Script:
						sSrcBlk = oBlock.BlockValue;
						// Script blocks are copied into the function body unchanged.
						objScript.Add(sSrcBlk + "\r\n");
						break;
					case AGPParser.AGBlockType.Function:
					case AGPParser.AGBlockType.FunctionIndent:
						sBlockName = oBlock.BlockName;
						// With an indent, the emitted code re-indents every CRLF in the function's
						// result. An indent of four spaces turns "a\r\nb" into "a\r\n    b", and
						// the first line is left as it is.
						if (!String.IsNullOrEmpty(oBlock.BlockIndent)) {
							objScript.Add("ewSB.Append(" + sBlockName + ".replace(/\\r\\n/g, '\\r\\n" + oBlock.BlockIndent + "'))" + sStat + "\r\n");
						} else {
							objScript.Add("ewSB.Append(" + sBlockName + ")" + sStat + "\r\n");
						}
						break;
					case AGPParser.AGBlockType.Language:
						sBlockName = oBlock.BlockName;
						// Phrase name Save emits
						// ewSB.Append("@Html.Raw(Language.Phrase(\"Save\"))"), which places a
						// Razor expression in the generated text.
						sBlockName = encq + sBlockName + encq;
						objScript.Add("ewSB.Append(\"@Html.Raw(Language.Phrase(" + sBlockName + "))\")" + sStat + "\r\n");
						break;
				}
			}
		}

		/// <summary>
		/// This state is shared by MergePhase and CreateScript while a single control is being
		/// built.
		/// </summary>
		private string sArName = "";
		private int iArIdx = 0;
		private List<string> objContent = new List<string>(); // Content array
		private List<string> objScript = new List<string>(); // Script
		private List<string> objScriptOut = new List<string>(); // Output script
		int script_cnt = 0;
		int script_cnt_all = 0;

		// Get files for output
		string GetFileContent(string filelist, string sExtension) {
			AGPVars.CurrentFolder = this.common.GetCurrentTemplateFolder(sExtension); // Select current folder
			// A comma-separated list is split without trimming and read in order. Entries that
			// indsn resolves to empty, or that name a missing file, are skipped, so a list with no
			// existing files gives an empty string.
			string[] flist = new[] { filelist };
			if (filelist.IndexOf(",") >= 0) flist = filelist.Split(',');
			string result = string.Empty;
			foreach (string f in flist) {
				string fn = indsn(AGPVars.CurrentFolder, f);
				if (!String.IsNullOrEmpty(fn) && File.Exists(fn)) {
					result += common.LoadFile(fn);
				}
			}
			return result;
		}

		// Update progress bar
		void UpdateProgress() {
			AGPVars.gen_count++;
		}

		// Bring Status Window to front
		public void BringToFront() {
			AGPVars.STATUS.BringStatusToFront();
		}

		// Load table variables
		void LoadTableVariables(AGPTable Tbl) {
			if (Tbl == null) return;
			string sTbl = Tbl.TblName;
			string sOrgTable = Tbl.TblCaption;
			string sObjType = Tbl.TblType;
			string sTblVar = Tbl.TblVar;
			string sObjTable = sTblVar;
			string sAdvSrchWhere = Tbl.TblFilter;
			string sFldName = string.Empty;
			string sOrder = string.Empty;

			// Default sort
			foreach (AGPField f in Tbl._Fields) {
				if (!String.IsNullOrEmpty(f.FldOrder)) {
					sFldName = f.FldName;
					sOrder = f.FldOrder;
					break;
				}
			}

			// Default key
			string sKey = Tbl.TblKey;
			// A table with no key has view, copy, edit and delete switched off, along with their
			// inline, grid-edit and multi-update variants. Its other flags are left unchanged.
			if (String.IsNullOrEmpty(sKey)) {
				Tbl.TblView = false;
				Tbl.TblCopy = false;
				Tbl.TblEdit = false;
				Tbl.TblInlineEdit = false;
				Tbl.TblDelete = false;
				Tbl.TblInlineCopy = false;
				Tbl.TblInlineDelete = false;
				Tbl.TblGridEdit = false;
				Tbl.TblMultiUpdate = false;
			}
		}

		void SetTableKey() {
			foreach (AGPTable Tbl in Project.DB._Tables)
				Tbl.SetTblKey();
		}

		void SetFldFromTblKey(string TblName) {
			AGPTable Tbl = Project.DB.TableItem(TblName);
			if (Tbl != null) {
				// TblKey holds one field name per CRLF-separated line, and empty lines are
				// dropped, so "ID\r\n\r\nCode" gives ID and Code. Each field's flag is then set by
				// an exact, case-sensitive name match. An unknown table name changes nothing.
				string[] KeyFields = String.IsNullOrEmpty(Tbl.TblKey) ? new string[]{} : Tbl.TblKey.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				List<string> KeyFieldsList = KeyFields.ToList();
				foreach (AGPField Fld in Tbl._Fields) {
					Fld.FldIsPrimaryKey = KeyFieldsList.Contains(Fld.FldName);
				}
			}
		}

		// Copy files
		int CopySource(bool testrun, int totalcnt = 0) {
			// totalcnt is the divisor for the percentage shown: cnt 3 with totalcnt 12 displays
			// 25%.
			int cnt = 0;
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl Ctrl = Project.ControlItem(i);
				if (Ctrl.CtrlType != "copy") continue; // Check control type
				// A copy control runs only if its condition holds and, when ControlList has an
				// entry for its ID, that entry's ItemGen is true.
				bool CtrlGen = this.CheckCond(Ctrl.CtrlCond, null, null); // Check condition
				if (CtrlGen) {
					if (Project.ControlList.ItemExist(Ctrl.CtrlID)) CtrlGen = Project.ControlList.Item(Ctrl.CtrlID).ItemGen;
				}
				if (!CtrlGen)
					continue; // Ignore this control
				cnt++;
				// A test run copies nothing and only counts the control.
				if (testrun) continue;
				AGPVars.CurrentFolder = this.common.GetCurrentTemplateFolder(Ctrl.CtrlExt); // Select current folder

				// Show progress
				ShowProgress(Convert.ToInt32(Math.Round((double)cnt * 100 / totalcnt)));

				// Directory separator
				string infolder = Ctrl.CtrlIFolder.Trim();
				if (infolder.EndsWith("\\") || infolder.EndsWith("/")) infolder = infolder.Substring(0, infolder.Length - 1);

				// Copy file
				if (!String.IsNullOrEmpty(Ctrl.CtrlIFiles)) { // File
					string src = this.common.CombinePath(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);
					string dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
					// "*.*" copies the input folder recursively and "*" copies only its top-level
					// files. Any other value is treated as a comma-separated file list.
					if (Ctrl.CtrlIFiles == "*.*") { // Copy all files and folders
						// A cancellation returns 0, not the running count.
						if (AGPVars.STATUS.StatusIsCancelled()) return 0; // Check for cancelled status
						CopyAllFilesAndFolders(src, OutDSN(dest, string.Empty, testrun));
					} else if (Ctrl.CtrlIFiles == "*") { // Copy all files in the directory
						if (AGPVars.STATUS.StatusIsCancelled()) return 0; // Check for cancelled status
						CopyAllFilesAndFolders(src, OutDSN(dest, string.Empty, testrun), false);
					} else {
						string[] cp = Ctrl.CtrlIFiles.Split(',');
						foreach (string fi in cp) {
							string ifnam = indsn(src, fi);
							string baseName = fi;
							// When an output folder is given, only the file name part of each
							// entry is kept, so "img/a.png" lands as a.png in that folder.
							// Otherwise the relative path is kept.
							if (Ctrl.CtrlOFolderID != string.Empty || Ctrl.CtrlOFolder != string.Empty) {
								baseName = baseName.Replace("/", "\\");
								baseName = this.common.GetFileName(baseName);
							}
							if (!String.IsNullOrEmpty(ifnam)) {
								string ofn = baseName;
								// CtrlOFile renames the output only when exactly one file is
								// listed.
								if (cp.Length == 1) {
									if (!String.IsNullOrEmpty(Ctrl.CtrlOFile))
										ofn = GetFileNameByCtrl(Ctrl, string.Empty, string.Empty);
								}
								dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
								string ofnam = OutDSN(dest, ofn, testrun);
								// When several files are listed, ItemDest ends up holding the path
								// of the last one.
								if (Project.ControlList.ItemExist(Ctrl.CtrlID)) Project.ControlList.Item(Ctrl.CtrlID).ItemDest = ofnam;
								// OutputFile allows the copy when the target is missing or
								// overwriting is allowed. An existing target is deleted first; if
								// that delete fails, only a message is sent, and File.Copy then
								// overwrites the target.
								if (OutputFile(ofnam, Ctrl.CtrlOverwrite, false, testrun)) {
									if (AGPVars.STATUS.StatusIsCancelled()) return 0;
									try {
										if (File.Exists(ofnam)) {
											AGPVars.STATUS.SendMessage("Deleting file " + fi + "...\r\n", false);
											File.Delete(ofnam); // Delete file
										}
									} catch (Exception e) {
										AGPVars.STATUS.SendMessage("Delete file " + fi + " failed:" + e.Message + "\r\n", true);
									}
									File.Copy(ifnam, ofnam, true);
								}
							}
						}

					}
				} else if (!String.IsNullOrEmpty(Ctrl.CtrlIFolder)) { // Folder

					// Get full input folder name
					string infoldername = indsn(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);

					// Check if folder exists
					if (!String.IsNullOrEmpty(infoldername)) {
						// Without an output folder, the input folder's relative path is reused as
						// the output location.
						string outfoldername = string.Empty;
						if (!String.IsNullOrEmpty(Ctrl.CtrlOFolderID) || !String.IsNullOrEmpty(Ctrl.CtrlOFolder)) {
							string dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
							outfoldername = OutDSN(dest, string.Empty, testrun); // Get full output folder name
						} else {
							outfoldername = OutDSN(Ctrl.CtrlIFolder, string.Empty, testrun);
						}

						// Check output folder
						if (infoldername.EndsWith("\\") || infoldername.EndsWith("/")) infoldername = infoldername.Substring(0, infoldername.Length - 1);
						// Trailing separators are trimmed from both paths before the existence
						// check and the recursive copy.
						if (outfoldername.EndsWith("\\") || outfoldername.EndsWith("/")) outfoldername = outfoldername.Substring(0, outfoldername.Length - 1);
						// An existing output folder is copied into only when CtrlOverwrite is set.
						if (OutputFolder(outfoldername, Ctrl.CtrlOverwrite, false, testrun)) {
							if (AGPVars.STATUS.StatusIsCancelled()) return 0; // Check for cancelled status
							CopyAllFilesAndFolders(infoldername, outfoldername);
						}
					}
				}

				UpdateProgress(); // Update progress
			}
			return cnt;
		}

		// Show progress
		void ShowProgress(int pct) {
			// The percentage is wrapped in ANSI escape sequences that colour it green and then
			// reset the colour.
			AGPVars.STATUS.SendMessage("\x1b" + "[32m" + pct.ToString() + "%" + "\x1b" + "[0m", false);
		}

		// Copy all files and folders
		void CopyAllFilesAndFolders(string infolder, string outfolder, bool copySubDirs = true) {

			// Get the subdirectories for the specified directory
			DirectoryInfo dir = new DirectoryInfo(infolder);
			// A missing source folder sets ProjErr and copies nothing.
			if (!dir.Exists) {
				Project.ProjErr = "Copy folder " + infolder + " failed. Folder not exists.";
				return;
			}
			DirectoryInfo[] dirs = dir.GetDirectories();

			// Create the destination directory if not exists
			if (!Directory.Exists(outfolder)) {
				try {
					Directory.CreateDirectory(outfolder);
				} catch (UnauthorizedAccessException e) {
					Project.ProjErr = "Create directory " + outfolder + " failed. UnauthorizedAccessException: " + e.Message;
					return;
				} catch (IOException e) {
					Project.ProjErr = "Create directory " + outfolder + " failed. IOException: " + e.Message;
					return;
				} catch (Exception e) {
					Project.ProjErr = "Create directory " + outfolder + " failed. Exception: " + e.Message;
					return;
				}
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files) {
				string tempPath = Path.Combine(outfolder, file.Name);
				try {
					// A file with the same name in the destination is overwritten.
					file.CopyTo(tempPath, true);
				} catch (UnauthorizedAccessException e) {
					Project.ProjErr = "Copy file to " + tempPath + " failed. UnauthorizedAccessException: " + e.Message;
					return;
				} catch (IOException e) {
					Project.ProjErr = "Copy file to " + tempPath + " failed. IOException: " + e.Message;
					return;
				} catch (Exception e) {
					Project.ProjErr = "Copy file to " + tempPath + " failed. Exception: " + e.Message;
					return;
				}
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs) {
				// copySubDirs is passed on, so a "*" copy stays one level deep while a "*.*" copy
				// covers the whole tree. A failure inside one subfolder sets ProjErr, and the loop
				// moves on to the next sibling.
				foreach (DirectoryInfo subdir in dirs) {
					string tempPath = Path.Combine(outfolder, subdir.Name);
					CopyAllFilesAndFolders(subdir.FullName, tempPath, copySubDirs);
				}
			}
		}

		// Delete all files and folders in a folder
		void DeleteFolder(string Folder) {
			// Files go first, then each subfolder recursively, then the folder itself, because
			// Directory.Delete without the recursive flag needs an empty folder. A missing folder
			// does nothing, and any exception ends the deletion quietly, which can leave part of
			// the tree behind.
			if (Directory.Exists(Folder)) {
				try {
					DirectoryInfo di = new DirectoryInfo(Folder);

					foreach (FileInfo fi in di.GetFiles()) fi.Delete();
					foreach (DirectoryInfo dirToDel in di.GetDirectories()) {
						DeleteFolder(dirToDel.FullName); //Recursive call to this very method to loop through all the files in folder
						if (Directory.Exists(dirToDel.FullName)) dirToDel.Delete(true); // left by a failed recursive call
					}
					Directory.Delete(Folder);
				} catch {
				}
			}
		}

		int GenOtherScript(bool testrun, string CtrlType, bool Overwrite) {
			int cnt = 0;
			// CtrlType is a comma-separated list matched case-insensitively, so "file,other"
			// selects controls of type FILE or Other.
			string[] tf = CtrlType.Split(',');
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl Ctrl = Project.ControlItem(i);
				// The reportmenu output file is deleted whenever AppRelatedProject is empty, in
				// test runs too, before the control's type is checked.
				if (Ctrl.CtrlID == "reportmenu" && String.IsNullOrEmpty(Project.AppRelatedProject)) {
					string ofn = GetFileNameByCtrl(Ctrl, string.Empty, string.Empty);
					string dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
					string ofnam = OutDSN(dest, ofn, testrun);
					if (File.Exists(ofnam)) File.Delete(ofnam);
				}
				bool found = false;
				foreach (string t in tf) {
					if (t.ToLowerInvariant() == Ctrl.CtrlType.ToLowerInvariant()) {
						found = true;
						break;
					}
				}
				if (found) found = CheckCond(Ctrl.CtrlCond, null, null); // Check condition
				string CtrlItemID = CtrlItemId(Ctrl);
				if (found) {
					Ctrl.CtrlSkipHeaderFooter = false;
					if (Project.ControlList.ItemExist(CtrlItemID)) {
						found = Project.ControlList.Item(CtrlItemID).ItemGen;
						// A ControlList entry decides both generation and CtrlSkipHeaderFooter.
						// Without an entry the skip flag stays false.
						Ctrl.CtrlSkipHeaderFooter = Project.ControlList.Item(CtrlItemID).ItemSkipHeaderFooter;
					}
				}
				if (found) {
					// Only a test run increments cnt, so a real run returns 0 and only records
					// each destination in ItemDest.
					if (testrun) {
						string ofn = GetFileNameByCtrl(Ctrl, string.Empty, string.Empty);
						string dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
						string ofnam = OutDSN(dest, ofn, testrun);
						if (Project.ControlList.ItemExist(CtrlItemID)) Project.ControlList.Item(CtrlItemID).ItemDest = ofnam;
						// Overwrite is passed as true, so in a test run every selected control is
						// counted.
						if (OutputFile(ofnam, true, true, testrun))
							cnt++;
					} else {
						string ofn = GetFileNameByCtrl(Ctrl, string.Empty, string.Empty);
						string dest = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
						string ofnam = OutDSN(dest, ofn, testrun);
						if (Project.ControlList.ItemExist(CtrlItemID)) Project.ControlList.Item(CtrlItemID).ItemDest = ofnam;
					}
				}
			}
			return cnt;
		}

		/// <summary>
		/// Returns false only outside a test run, when the file exists and Overwrite is off. An
		/// exception during the check also yields true.
		/// </summary>
		private bool OutputFile(string FileName, bool Overwrite, bool prompt, bool testrun) {
			try {
				if (testrun) return true;
				if (!File.Exists(FileName)) return true;
				if (!Overwrite)
					return false;
				return true;
			} catch (Exception ex) {
				return true;
			}
		}

		/// <summary>
		/// Follows the same rule as OutputFile, applied to folders through Directory.Exists.
		/// </summary>
		private bool OutputFolder(string foldername, bool Overwrite, bool prompt, bool testrun) {
			try {
				if (testrun) return true;
				if (!Directory.Exists(foldername)) return true;
				if (!Overwrite)
					return false;
				return true;
			} catch (Exception ex) {
				return true;
			}
		}

		List<string> objNodeJsScript = new List<string>(); // Node.js script
		List<string> ExceptionFileList = new List<string>(); // Exception file list
		List<string> objNodeJsBatchScript = new List<string>(); // Node.js batch script

		/// <summary>
		/// CreateInstance sets all three strings to empty, whereas default(AGJSScript) leaves them
		/// null.
		/// </summary>
		public struct AGJSScript
		{
			public string JSID;
			public string JSDefaultMsg;
			public string JSScript;

			public static AGJSScript CreateInstance()
			{
				AGJSScript x = new AGJSScript();
				x.JSID = String.Empty;
				x.JSDefaultMsg = String.Empty;
				x.JSScript = String.Empty;
				return x;
			}
		}

		public struct JsControl
		{
			public string JSCtrlID;
			public string JSCtrlType;
			public string JSCtrlIFile;
			public string JSCtrlFormScript;
			public string JSCtrlParm;
			public short JSCtrlJSCnt;
			public AGJSScript[] JSCtrlScript;

			/// <summary>
			/// The five string fields become empty, while JSCtrlJSCnt stays 0 and JSCtrlScript
			/// stays null.
			/// </summary>
			public static JsControl CreateInstance()
			{
				JsControl x = new JsControl();
				x.JSCtrlID = String.Empty;
				x.JSCtrlType = String.Empty;
				x.JSCtrlIFile = String.Empty;
				x.JSCtrlFormScript = String.Empty;
				x.JSCtrlParm = String.Empty;
				return x;
			}
		}

		int m_JSCount = 0;
		JsControl[] jsControls = null;

		/// <summary>
		/// Every field starts as an empty string, so a new item never holds null text.
		/// </summary>
		class AGSyncItem
		{
			public string ItemAction = String.Empty;
			public string ItemType = String.Empty;
			public string ItemTableName = String.Empty;
			public string ItemFieldName = String.Empty;
			public string ItemMessage = String.Empty;
			public string ItemNewTableName = String.Empty;
			public string ItemNewFieldName = String.Empty;
		}

		List<AGSyncItem> SyncList = new List<AGSyncItem>();
	}
}
