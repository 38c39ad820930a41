// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public static class AGPVars {
		public static AGPProject PROJ { get; set; }
		public static ewUtils.AGPStatus STATUS { get; set; }
		public static ewUtils.Progress EWPROG { get; set; }
		public static ewsqlx2.ewSQL EWSQL { get; set; }
		public static List<AGPProject.AGProperty> Properties_Loaded { get; set; } = new List<AGPProject.AGProperty>();
		public static List<string> ChartSyncExceptionList { get; set; } = new List<string>();
		public static List<string> FieldSyncExceptionList { get; set; } = new List<string>();
		public static List<string> LinkDbCopyExceptionList { get; set; } = new List<string>();
		public static List<string> TableSyncExceptionList { get; set; } = new List<string>();
		public static string AppDataFolder { get; set; }
		public static string BackupFolder { get; set; }
		public static string CharSet { get; set; }
		public static string CurrentFolder { get; set; }
		public static string ExtensionName { get; set; }
		public static bool IsDirty { get; set; }
		public static string LanguageFolder { get; set; }
		public static bool LoadExtensionException { get; set; }
		public static string PersonalFolder { get; set; }
		public static string ProductCode { get; set; }
		public static string ProductDispName { get; set; }
		public static string ProductFullMetaVersion { get; set; }
		public static string ProductFullVersion { get; set; }
		public static string ProductMajorVersion { get; set; }
		public static string ProductMetaVersion { get; set; }
		public static string ProductMinorVersion { get; set; }
		public static string ProductName { get; set; }
		public static string ProductRevisionVersion { get; set; }
		public static string ProductVersion { get; set; }
		public static string ProjectExt { get; set; }
		public static string ProjectFileName { get; set; }
		public static string ProjectFileVersion { get; set; }
		public static string ProjectType { get; set; }
		public static string ReportFolder { get; set; }
		public static string RootFolder { get; set; }
		public static string StringBuilderName { get; set; }
		public static string SyncType { get; set; }
		public static string SyscodeFile { get; set; }
		public static string SyscodeFileName { get; set; }
		public static string SystemObjectName { get; set; }
		public static string TemplateFolder { get; set; }
		public static string TemplateVersion { get; set; }
		public static int gen_count { get; set; }
		public static bool p_bKeep { get; set; }
		public static int p_projerrcode { get; set; }
		public static string p_projtrace { get; set; }
		public static string p_projver_ext { get; set; }
		public static List<string> ContentString(string src, string indent) { throw new NotImplementedException(); }
		public static int DBMSType(string p0) { throw new NotImplementedException(); }
		public static int GetFieldType(int p0) { throw new NotImplementedException(); }
		public static string[] GetHostPortFromConnstr(string p0) { throw new NotImplementedException(); }
		public static string JsEncode(string p0) { throw new NotImplementedException(); }
		public static string JsEncode2(string p0) { throw new NotImplementedException(); }
		public static string QuoteChr(string dbType, string method) { throw new NotImplementedException(); }
		public static string QuotedName(string name, string quoteS, string quoteE) { throw new NotImplementedException(); }
		public static string doublequote(string p0) { throw new NotImplementedException(); }
		public static string strfieldName(string name, string prefix) { throw new NotImplementedException(); }

	}
}
