using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ProjectGeneration {

	// Process-wide state of the generator (the project, the status window, product names and
	// versions, folders, flags) and small string helpers used throughout ProjectGenerator
	public static class AGPVars {
		public static AGPProject PROJ { get; set; }
		public static ewUtils.AGPStatus STATUS { get; } = new ewUtils.AGPStatus();
		public static ewUtils.Progress EWPROG { get; set; }
		public static ewsqlx2.ewSQL EWSQL { get; set; }
		public static List<AGPProject.AGProperty> Properties_Loaded { get; set; } = new List<AGPProject.AGProperty>();

		// Property names the copy and sync code never copies: identity, schema-owned and structural
		// members, so that copying settings never renames, retypes or re-links an object
		public static List<string> TableSyncExceptionList { get; } = new List<string> { "TblName", "TblVar", "TblType", "TblSchema", "TblKey", "TblSQL", "TblCustomSQL", "TblLoaded", "TblSeq", "TblSync", "TblSyncMessage", "TblCustomError", "LinkDBID", "LinkTableName", "_Fields", "_Charts", "_DashboardItems", "ControlList", "_ControlList", "FieldCount", "ChartCount", "CurrentFieldItem", "CurrentChartItem" };
		public static List<string> FieldSyncExceptionList { get; } = new List<string> { "FldName", "FldVar", "FldType", "FldTypeName", "NativeDataType", "FldSize", "FldIsPrimaryKey", "FldAutoIncrement", "FldSupport", "FldAttribute", "FldReq", "FldZeroLen", "FldUniqueIdx", "FldAlias", "FldIsCustom", "FldSeq", "FldSync", "FldSyncMessage", "FldQuoteS", "FldQuoteE", "FldSourceName", "FldSourceTable", "FldSourceField", "FldDbDefault" };
		public static List<string> ChartSyncExceptionList { get; } = new List<string> { "ChartName", "ChartVar", "ChartSeq", "ControlList" };
		public static List<string> LinkDbCopyExceptionList { get; } = new List<string> { "DBID", "DBVar", "DBSeq", "_Tables", "CurrentTableItem", "TableCount", "DBLinkTableList" };

		public static string AppDataFolder { get; set; }
		public static string BackupFolder { get; set; }
		public static string CharSet { get; } = "utf-8";
		public static string CurrentFolder { get; set; }
		public static string ExtensionName { get; set; }
		public static bool IsDirty { get; set; }
		public static string LanguageFolder { get; set; }
		public static bool LoadExtensionException { get; set; }
		public static string PersonalFolder { get; set; }
		public static string ProductCode { get; set; }
		public static string ProductDispName { get; set; }
		public static string ProductMajorVersion { get; set; }
		public static string ProductMetaVersion { get; set; }
		public static string ProductMinorVersion { get; set; }
		public static string ProductName { get; set; }
		public static string ProductRevisionVersion { get; set; }
		// "major.minor" (the registry path uses it), "major.minor.revision", "meta.minor.revision"
		public static string ProductVersion => ProductMajorVersion + "." + ProductMinorVersion;
		public static string ProductFullVersion => ProductVersion + "." + ProductRevisionVersion;
		public static string ProductFullMetaVersion => ProductMetaVersion + "." + ProductMinorVersion + "." + ProductRevisionVersion;
		public static string ProjectExt { get; set; }
		public static string ProjectFileName { get; set; }
		public static string ProjectFileVersion { get; set; }
		public static string ProjectType { get; set; }
		public static string ReportFolder { get; set; }
		public static string RootFolder { get; set; }
		public static string StringBuilderName { get; set; }
		public static string SyncType { get; set; }
		// The installed system module, relative to the install folder
		public static string SyscodeFile => "/node/node_modules/" + ProductName.ToLowerInvariant() + "/" + ProductName.ToLowerInvariant() + ".js";
		public static string SyscodeFileName { get; set; }
		public static string SystemObjectName { get; set; }
		public static string TemplateFolder { get; set; }
		public static string TemplateVersion { get; set; }
		public static int gen_count { get; set; }
		public static bool p_bKeep { get; set; }
		public static int p_projerrcode { get; set; }
		public static string p_projtrace { get; set; } = "";
		public static string p_projver_ext { get; set; }

		// Splits content text into JavaScript string literals, one per line (line break kept);
		// lines after a line break start with indent
		public static List<string> ContentString(string src, string indent) {
			List<string> list = new List<string>();
			if (String.IsNullOrEmpty(src)) return list;
			int start = 0;
			while (start < src.Length) {
				int nl = src.IndexOf('\n', start);
				int end = nl < 0 ? src.Length : nl + 1;
				list.Add("\"" + JsEncode2((start > 0 ? indent : "") + src.Substring(start, end - start)) + "\"");
				start = end;
			}
			return list;
		}

		// 1 = Access, 2 = SQL Server, 3 = MySQL, 4 = PostgreSQL, 5 = Oracle, 6 = SQLite, 0 = other
		public static int DBMSType(string dbType) {
			string t = (dbType ?? "").ToUpperInvariant();
			if (t.Contains("ACCESS")) return 1;
			if (t.Contains("SQL SERVER") || t.Contains("MSSQL")) return 2;
			if (t.Contains("MYSQL") || t.Contains("MARIADB")) return 3;
			if (t.Contains("POSTGRE")) return 4;
			if (t.Contains("ORACLE")) return 5;
			if (t.Contains("SQLITE")) return 6;
			return 0;
		}

		// Type group of a field type code (GlobalData.EWFieldType): 1 = number, 2 = date/time,
		// 3 = string, 4 = boolean, 5 = binary, 6 = GUID, 0 = other
		public static int GetFieldType(int fldType) {
			switch (fldType) {
				case GlobalData.EWFieldType.tinyint: case GlobalData.EWFieldType.smallint: case GlobalData.EWFieldType.integer:
				case GlobalData.EWFieldType.bigint: case GlobalData.EWFieldType.utinyint: case GlobalData.EWFieldType.usmallint:
				case GlobalData.EWFieldType.uinteger: case GlobalData.EWFieldType.ubigint: case GlobalData.EWFieldType.single:
				case GlobalData.EWFieldType.double_: case GlobalData.EWFieldType.currency: case GlobalData.EWFieldType.decimal_:
				case GlobalData.EWFieldType.numeric: case GlobalData.EWFieldType.varnumeric:
					return 1;
				case GlobalData.EWFieldType.date: case GlobalData.EWFieldType.dbdate: case GlobalData.EWFieldType.dbtime:
				case GlobalData.EWFieldType.dbtimestamp: case GlobalData.EWFieldType.filetime:
					return 2;
				case GlobalData.EWFieldType.char_: case GlobalData.EWFieldType.varchar: case GlobalData.EWFieldType.longvarchar:
				case GlobalData.EWFieldType.wchar: case GlobalData.EWFieldType.varwchar: case GlobalData.EWFieldType.longvarwchar:
				case GlobalData.EWFieldType.bstr:
					return 3;
				case GlobalData.EWFieldType.boolean:
					return 4;
				case GlobalData.EWFieldType.binary: case GlobalData.EWFieldType.varbinary: case GlobalData.EWFieldType.longvarbinary:
					return 5;
				case GlobalData.EWFieldType.guid:
					return 6;
			}
			return 0;
		}

		// Host and port of a connection string ("Server=host,port", "Data Source=host\inst,port",
		// "Host=h;Port=p"); an entry is "" when absent
		public static string[] GetHostPortFromConnstr(string connstr) {
			string host = "", port = "";
			foreach (string part in (connstr ?? "").Split(';')) {
				int eq = part.IndexOf('=');
				if (eq < 0) continue;
				string key = part.Substring(0, eq).Trim().ToLowerInvariant(), val = part.Substring(eq + 1).Trim();
				if (key == "server" || key == "data source" || key == "address" || key == "addr" || key == "host") {
					if (val.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) val = val.Substring(4);
					int comma = val.IndexOf(',');
					if (comma >= 0) {
						port = val.Substring(comma + 1).Trim();
						val = val.Substring(0, comma).Trim();
					}
					host = val;
				} else if (key == "port") {
					port = val;
				}
			}
			return new[] { host, port };
		}

		// Escapes text for a single-quoted JavaScript string
		public static string JsEncode(string s) {
			return Escape(s, '\'');
		}

		// Escapes text for a double-quoted JavaScript (or JSON) string
		public static string JsEncode2(string s) {
			return Escape(s, '"');
		}

		static string Escape(string s, char quote) {
			if (String.IsNullOrEmpty(s)) return "";
			StringBuilder sb = new StringBuilder(s.Length + 16);
			foreach (char c in s) {
				if (c == '\\' || c == quote) sb.Append('\\').Append(c);
				else if (c == '\r') sb.Append("\\r");
				else if (c == '\n') sb.Append("\\n");
				else if (c == '\t') sb.Append("\\t");
				else if (c < ' ' || c == '\u2028' || c == '\u2029') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.ToString();
		}

		// Start quote character of identifiers for a database type; "NA" = none
		public static string QuoteChr(string dbType, string method) {
			switch (DBMSType(dbType)) {
				case 1: case 2: return "[";
				case 3: return "`";
				case 4: case 5: case 6: return "\"";
			}
			return "NA";
		}

		// Quotes an identifier, doubling any end quote inside it
		public static string QuotedName(string name, string quoteS, string quoteE) {
			if (String.IsNullOrEmpty(quoteS)) return name;
			if (String.IsNullOrEmpty(quoteE)) quoteE = quoteS;
			return quoteS + name.Replace(quoteE, quoteE + quoteE) + quoteE;
		}

		// Escapes backslashes and double quotes so the text can stand inside double quotes
		public static string doublequote(string s) {
			if (String.IsNullOrEmpty(s)) return "";
			return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		// A variable name from a name: prefix + the name with every character other than a letter,
		// digit or underscore turned into "_"; "_" is put in front when it would start with a digit
		public static string strfieldName(string name, string prefix) {
			string s = (prefix ?? "") + Regex.Replace(name ?? "", "[^A-Za-z0-9_]", "_");
			if (s.Length == 0 || Char.IsDigit(s[0])) s = "_" + s;
			return s;
		}
	}
}
