// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class Common {
		public string reg_Section_AdvancedFilters { get; set; }
		public string reg_Section_Extensions { get; set; }
		public string reg_Section_ODBC { get; set; }
		public string reg_Section_ODBCINST { get; set; }
		public string reg_Section_Settings { get; set; }
		public string reg_Section_Settings_Chart { get; set; }
		public string reg_Section_Settings_Database { get; set; }
		public string reg_Section_Settings_EncryptionKeys { get; set; }
		public string reg_Section_Settings_Field { get; set; }
		public string reg_Section_Settings_General { get; set; }
		public string reg_Section_Settings_Project { get; set; }
		public string reg_Section_Settings_Table { get; set; }
		public string reg_Section_Settings_Trendline { get; set; }
		public string reg_ValueKey { get; set; }
		public string CombinePath(string a, string b) { throw new NotImplementedException(); }
		public bool ConvertToBoolean(string p0) { throw new NotImplementedException(); }
		public string DecryptField(string p0) { throw new NotImplementedException(); }
		public void ForceFolder(string p0) { throw new NotImplementedException(); }
		public string GetCurrentTemplateFolder(string p0) { throw new NotImplementedException(); }
		public string GetCustomEditTagFolder(string p0) { throw new NotImplementedException(); }
		public string GetCustomViewTagFolder(string p0) { throw new NotImplementedException(); }
		public string GetExtensionFolder(string p0, bool p1 = false) { throw new NotImplementedException(); }
		public string GetExtensionXmlFile(string p0) { throw new NotImplementedException(); }
		public string GetFileExtension(string p0) { throw new NotImplementedException(); }
		public string GetFileName(string p0) { throw new NotImplementedException(); }
		public string GetFileNameWithoutExtension(string p0) { throw new NotImplementedException(); }
		public string GetFilePath(string p0) { throw new NotImplementedException(); }
		public string GetFldTypeName(int fldType, int arg2) { throw new NotImplementedException(); }
		public string GetGitPath() { throw new NotImplementedException(); }
		public void GetInfo() { throw new NotImplementedException(); }
		public string GetInstallPath() { throw new NotImplementedException(); }
		public string GetNodeAtt(XmlNode p0, string p1) { throw new NotImplementedException(); }
		public string GetTeamEncryptionKey() { throw new NotImplementedException(); }
		public string GetTemplateRoot(string p0) { throw new NotImplementedException(); }
		public string LoadFile(string p0) { throw new NotImplementedException(); }
		public string LoadNodeCondition(XmlNode p0) { throw new NotImplementedException(); }
		public string LoadRegDefault(string p0) { throw new NotImplementedException(); }
		public string LoadRegValue(string hive, string section, string key) { throw new NotImplementedException(); }
		public string ProperPathName(string p0) { throw new NotImplementedException(); }
		public void SaveRegValue(string hive, string section, string key, Microsoft.Win32.RegistryValueKind kind, object value) { throw new NotImplementedException(); }
		public void SetTeamEncryptionKey(string p0) { throw new NotImplementedException(); }
		public string SortKey(string p0) { throw new NotImplementedException(); }
		public bool UseGitSource() { throw new NotImplementedException(); }
		public string ZeroPad(int n, int width) { throw new NotImplementedException(); }
		public object cData(string value, string type, bool flag) { throw new NotImplementedException(); }
		public object cData2(object p0, string p1) { throw new NotImplementedException(); }

	}
}
