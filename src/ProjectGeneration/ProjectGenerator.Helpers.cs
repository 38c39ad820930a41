using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Esprima;
using Esprima.Ast;
using LibGit2Sharp;

namespace ProjectGeneration {

	// ProjectGenerator's own helpers outside generation: conditions, variable names, backup and
	// commit of the project file, template and locale defaults, view/edit tag templates
	public partial class ProjectGenerator {
		Common common = new Common();

		// Condition of a control, a session or an add-on XML node: a JavaScript expression parsed
		// with Esprima. PROJ.<Name>, TABLE.<Name>, FIELD.<Name> and CHART.<Name> read a property of
		// the project or the current table, field and chart by name (PROJ through GetV, the others by
		// reflection or their GetV); string, number and boolean literals; the operators == != ===
		// !== < > <= >= ! && || - and parentheses. Comparison follows JavaScript: a number or
		// boolean on either side compares numerically, otherwise as strings (null counts as "").
		// An empty condition is true; an invalid one is false and sets ProjErr. A null table or
		// field means the current one of the project.
		bool CheckCond(string cond, AGPTable tbl = null, AGPField fld = null) {
			if (String.IsNullOrWhiteSpace(cond)) return true;
			if (tbl == null) tbl = Project.DB?.CurrentTableItem;
			if (fld == null) fld = tbl?.CurrentFieldItem;
			AGPChart cht = tbl?.CurrentChartItem;
			try {
				Expression expr = new JavaScriptParser().ParseExpression(cond);
				return Truthy(EvalCond(expr, tbl, fld, cht));
			} catch (Exception e) {
				Project.ProjErr = "Invalid condition \"" + cond + "\": " + e.Message;
				return false;
			}
		}

		object EvalCond(Node node, AGPTable tbl, AGPField fld, AGPChart cht) {
			switch (node) {
				case Literal lit:
					return lit.Value;
				case StaticMemberExpression m when m.Object is Identifier obj && m.Property is Identifier prop:
					switch (obj.Name) {
						case "PROJ": return GetV(prop.Name);
						case "TABLE": return ModelValue(tbl, prop.Name);
						case "FIELD": return ModelValue(fld, prop.Name);
						case "CHART": return ModelValue(cht, prop.Name);
					}
					throw new NotSupportedException("unknown object " + obj.Name);
				case UnaryExpression u when u.Operator == UnaryOperator.LogicalNot:
					return !Truthy(EvalCond(u.Argument, tbl, fld, cht));
				case UnaryExpression u when u.Operator == UnaryOperator.Minus:
					return -ToNumber(EvalCond(u.Argument, tbl, fld, cht));
				case LogicalExpression l:
					bool left = Truthy(EvalCond(l.Left, tbl, fld, cht));
					if (l.Operator == BinaryOperator.LogicalAnd) return left && Truthy(EvalCond(l.Right, tbl, fld, cht));
					if (l.Operator == BinaryOperator.LogicalOr) return left || Truthy(EvalCond(l.Right, tbl, fld, cht));
					break;
				case BinaryExpression b:
					object x = EvalCond(b.Left, tbl, fld, cht), y = EvalCond(b.Right, tbl, fld, cht);
					switch (b.Operator) {
						case BinaryOperator.Equal: return LooseEquals(x, y);
						case BinaryOperator.NotEqual: return !LooseEquals(x, y);
						case BinaryOperator.StrictlyEqual: return Kind(x) == Kind(y) && LooseEquals(x, y);
						case BinaryOperator.StrictlyNotEqual: return !(Kind(x) == Kind(y) && LooseEquals(x, y));
						case BinaryOperator.Less: return Relational(x, y, c => c < 0);
						case BinaryOperator.Greater: return Relational(x, y, c => c > 0);
						case BinaryOperator.LessOrEqual: return Relational(x, y, c => c <= 0);
						case BinaryOperator.GreaterOrEqual: return Relational(x, y, c => c >= 0);
					}
					break;
			}
			throw new NotSupportedException("unsupported expression " + node.Type);
		}

		// A property of a table, field or chart by name, or its GetV(name) when it has no such property
		static object ModelValue(object obj, string name) {
			if (obj == null) return null;
			PropertyInfo p = obj.GetType().GetProperty(name);
			if (p != null) return p.GetValue(obj, null);
			MethodInfo getv = obj.GetType().GetMethod("GetV", new[] { typeof(string) });
			return getv?.Invoke(obj, new object[] { name });
		}

		// 1 = boolean, 2 = number, 3 = string or null (for === and !==)
		static int Kind(object v) {
			if (v is bool) return 1;
			if (v is string) return 3;
			TypeCode t = v == null ? TypeCode.Empty : Type.GetTypeCode(v.GetType());
			return t >= TypeCode.SByte && t <= TypeCode.Decimal ? 2 : 3;
		}

		static bool Truthy(object v) {
			switch (Kind(v)) {
				case 1: return (bool)v;
				case 2: double d = ToNumber(v); return d != 0 && !double.IsNaN(d);
				case 3: return (Convert.ToString(v) ?? "").Length > 0;
			}
			return false;
		}

		static double ToNumber(object v) {
			if (v == null) return 0;
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is string) {
				string s = ((string)v).Trim();
				double d;
				return s.Length == 0 ? 0 : double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : double.NaN;
			}
			return Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture);
		}

		static bool Numeric(object x, object y) {
			return Kind(x) == 1 || Kind(x) == 2 || Kind(y) == 1 || Kind(y) == 2;
		}

		static bool LooseEquals(object x, object y) {
			if (Numeric(x, y)) return ToNumber(x) == ToNumber(y);
			return String.Equals(Convert.ToString(x) ?? "", Convert.ToString(y) ?? "", StringComparison.Ordinal);
		}

		// Applies test to the comparison result (<0, 0, >0); a comparison with a non-number is false
		static bool Relational(object x, object y, Func<int, bool> test) {
			if (!Numeric(x, y)) return test(String.CompareOrdinal(Convert.ToString(x) ?? "", Convert.ToString(y) ?? ""));
			double a = ToNumber(x), b = ToNumber(y);
			return !double.IsNaN(a) && !double.IsNaN(b) && test(a.CompareTo(b));
		}

		// Fills the empty table, field and chart variables (all of them when bForce): the name made a
		// valid identifier (fields with "x_" in front), unique case-insensitively among the tables,
		// the fields of a table and the charts of a table (not equal to the table's); a field's
		// parameter name is its variable without "x_"
		void CheckTblVar(bool bForce) {
			if (Project.DB == null) return;
			List<string> tblVars = new List<string>();
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (bForce || String.IsNullOrEmpty(Tbl.TblVar)) Tbl.TblVar = UniqueVar(AGPVars.strfieldName(Tbl.TblName, ""), tblVars);
				tblVars.Add(Tbl.TblVar.ToLowerInvariant());
				List<string> fldVars = new List<string>();
				foreach (AGPField Fld in Tbl._Fields) {
					if (bForce || String.IsNullOrEmpty(Fld.FldVar)) Fld.FldVar = UniqueVar(AGPVars.strfieldName(Fld.FldName, "x_"), fldVars);
					if (bForce || String.IsNullOrEmpty(Fld.FldParm)) Fld.FldParm = Fld.FldVar.StartsWith("x_") ? Fld.FldVar.Substring(2) : Fld.FldVar;
					fldVars.Add(Fld.FldVar.ToLowerInvariant());
				}
				List<string> chtVars = new List<string> { Tbl.TblVar.ToLowerInvariant() };
				foreach (AGPChart Cht in Tbl._Charts) {
					if (bForce || String.IsNullOrEmpty(Cht.ChartVar)) Cht.ChartVar = UniqueVar(AGPVars.strfieldName(Cht.ChartName, ""), chtVars);
					chtVars.Add(Cht.ChartVar.ToLowerInvariant());
				}
			}
		}

		static string UniqueVar(string v, List<string> used) {
			string r = v;
			for (int i = 1; used.Contains(r.ToLowerInvariant()); i++) r = v + "_" + i;
			return r;
		}

		// Copies the project file (when it exists) into the backup folder as
		// <name>_<yyyyMMddHHmmssfff>.<ext> and deletes the oldest backups of that file beyond
		// maxBackupFiles. False (with ProjErr) when that fails.
		bool BackupProject(string projFile, string backupFolder, int maxBackupFiles) {
			if (!File.Exists(projFile)) return true;
			try {
				common.ForceFolder(backupFolder);
				string name = common.GetFileNameWithoutExtension(projFile), ext = common.GetFileExtension(projFile);
				ext = ext.Length > 0 ? "." + ext : "";
				File.Copy(projFile, common.CombinePath(backupFolder, name + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ext), true);
				Regex re = new Regex("^" + Regex.Escape(name) + "_\\d{17}" + Regex.Escape(ext) + "$", RegexOptions.IgnoreCase);
				List<string> backups = Directory.GetFiles(common.CombinePath(backupFolder, "")).Where(f => re.IsMatch(Path.GetFileName(f))).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
				for (int i = 0; i < backups.Count - maxBackupFiles; i++) File.Delete(backups[i]);
				return true;
			} catch (Exception e) {
				Project.ProjErr = "Backup project file failed: " + e.Message;
				return false;
			}
		}

		// When the project has a git remote URL and its file lies in a git work tree, commits the
		// saved file there under the project's git user name (else the repository's user.name)
		void CommitProject(string projFile) {
			if (String.IsNullOrEmpty(Project.GitRemoteUrl)) return;
			string full = Path.GetFullPath(projFile);
			string gitDir = Repository.Discover(Path.GetDirectoryName(full));
			if (gitDir == null) return;
			using (Repository repo = new Repository(gitDir)) {
				string workDir = repo.Info.WorkingDirectory;
				if (workDir == null || !full.StartsWith(workDir, StringComparison.Ordinal)) return;
				string rel = full.Substring(workDir.Length).Replace('\\', '/');
				Commands.Stage(repo, rel);
				FileStatus st = repo.RetrieveStatus(rel);
				if (st != FileStatus.NewInIndex && st != FileStatus.ModifiedInIndex) return; // nothing changed
				string user = !String.IsNullOrEmpty(Project.GitUserName) ? Project.GitUserName : repo.Config.GetValueOrDefault("user.name", Environment.UserName);
				string email = user.Contains("@") ? user : repo.Config.GetValueOrDefault("user.email", user + "@localhost");
				Signature sig = new Signature(user, email, DateTimeOffset.Now);
				repo.Commit("Save " + Path.GetFileName(full), sig, sig);
			}
		}

		// The template file to use: an empty name is the registry's default template; a rooted path
		// to an existing file is used as is; else <install>\templates\<name> (".zip" added when it
		// has no extension). With a git source, the template folder (the same path without .zip).
		string LoadTemplateDefault(string template) {
			if (String.IsNullOrEmpty(template)) template = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, "Template");
			if (Path.IsPathRooted(template) && File.Exists(template)) return template;
			string path = common.CombinePath(common.GetInstallPath(), "templates\\" + template);
			if (common.UseGitSource()) return path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 4) : path;
			return common.GetFileExtension(template).Length == 0 ? path + ".zip" : path;
		}

		// The text of a locale definition (<locale>.json in the locale folder), "" when missing
		string LoadLocale(string locale) {
			string file = common.CombinePath(common.LoadRegDefault("LocaleFolder"), locale + ".json");
			return File.Exists(file) ? common.LoadFile(file) : "";
		}

		// Custom view and edit tag templates are not kept in the project file: Save removes them
		// first and they are added again after loading and saving, one extension per XML file in the
		// tag template folders, named by the XML's root "name" attribute (else the file name)
		void SetupViewEditTemplates() {
			foreach (bool view in new[] { true, false }) {
				string root = common.CombinePath(common.GetInstallPath(), view ? Common.CustomViewTagsFolder : Common.CustomEditTagsFolder);
				if (!Directory.Exists(root)) continue;
				foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal)) {
					foreach (string xml in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal)) {
						string name;
						try {
							XmlDocument doc = new XmlDocument();
							doc.Load(xml);
							name = doc.DocumentElement.GetAttribute("name");
						} catch (XmlException) {
							name = "";
						}
						if (String.IsNullOrEmpty(name)) name = common.GetFileNameWithoutExtension(xml);
						if (Project.ExtensionExist(name)) continue;
						if (view) AddViewTemplateExtension(name, common.GetFileName(xml));
						else AddEditTemplateExtension(name, common.GetFileName(xml));
					}
				}
			}
		}

		void RemoveViewEditTemplates() {
			foreach (AGPExtension ext in Project._Extensions.Where(e => e.IsViewTemplate || e.IsEditTemplate).ToList())
				Project.DeleteExtension(ext.Name);
		}
	}
}
