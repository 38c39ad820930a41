using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace ProjectGeneration {

	// Registry, path, XML and conversion helpers of ProjectGenerator (its `common` field)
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

		public const string CustomViewTagsFolder = "customviewtags", CustomEditTagsFolder = "customedittags";
		string installPath, gitPath;
		const string TeamKeyName = "TeamKey";

		// Defaults of LoadRegDefault, relative to the install folder
		static readonly Dictionary<string, string> RegDefaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ "ThemeFolder", "themes" }, { "LanguageFolder", "languages" }, { "LocaleFolder", "locales" }, { "CodeBase", "codebase.xml" },
			{ "convert", "convert.xml" }, { "syscode", "syscode" }, { "UserCode", "usercode" }, { "settings", "settings.xml" }
		};

		#region Registry

		static RegistryKey Hive(string hive) {
			string h = (hive ?? "").ToUpperInvariant();
			return (h == "HKLM" || h == "HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
		}

		// The value as a string, "" when the key or value is missing
		public string LoadRegValue(string hive, string section, string key) {
			try {
				using (RegistryKey k = Hive(hive).OpenSubKey(section)) {
					object v = k?.GetValue(key);
					return v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
				}
			} catch (Exception) {
				return "";
			}
		}

		// Writes the value with the given kind (a bool becomes 1/0 for a number kind)
		public void SaveRegValue(string hive, string section, string key, RegistryValueKind kind, object value) {
			object v = value;
			if (kind == RegistryValueKind.DWord) v = Convert.ToInt32(value, CultureInfo.InvariantCulture);
			else if (kind == RegistryValueKind.QWord) v = Convert.ToInt64(value, CultureInfo.InvariantCulture);
			else if (kind == RegistryValueKind.MultiString) v = value as string[] ?? Convert.ToString(value, CultureInfo.InvariantCulture).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			else if (kind != RegistryValueKind.Binary) v = Convert.ToString(value, CultureInfo.InvariantCulture);
			using (RegistryKey k = Hive(hive).CreateSubKey(section)) {
				k.SetValue(key, v, kind);
			}
		}

		// The value `key` under Settings\General when set, else its default under the install folder
		public string LoadRegDefault(string key) {
			string v = LoadRegValue("HKCU", reg_Section_Settings_General, key);
			if (!String.IsNullOrEmpty(v)) return v;
			string def;
			return RegDefaults.TryGetValue(key, out def) ? CombinePath(GetInstallPath(), def) : "";
		}

		// (Re)reads the install information: the install folder and the git source folder
		public void GetInfo() {
			installPath = LoadRegValue("HKCU", reg_Section_Settings_General, "InstallPath");
			gitPath = LoadRegValue("HKCU", reg_Section_Settings_General, "GitPath");
		}

		public string GetInstallPath() {
			if (installPath == null) GetInfo();
			return installPath;
		}

		// Git source: the templates, extensions and system code are taken from the folder named by
		// Settings\General\GitPath (a work tree) instead of the installed zips
		public string GetGitPath() {
			if (gitPath == null) GetInfo();
			return gitPath;
		}

		public bool UseGitSource() {
			string p = GetGitPath();
			return !String.IsNullOrEmpty(p) && Directory.Exists(p);
		}

		// The team encryption key (kept under Settings\EncryptionKeys)
		public string GetTeamEncryptionKey() {
			return LoadRegValue("HKCU", reg_Section_Settings_EncryptionKeys, TeamKeyName);
		}

		public void SetTeamEncryptionKey(string key) {
			SaveRegValue("HKCU", reg_Section_Settings_EncryptionKeys, TeamKeyName, RegistryValueKind.String, key ?? "");
		}

		// Decrypts a field encrypted with the team key: base64 of a 16-byte IV followed by the
		// AES-256-CBC (PKCS7) cipher text, key = SHA-256 of the UTF-8 team key. "" when it fails.
		public string DecryptField(string value) {
			try {
				byte[] data = Convert.FromBase64String(value ?? "");
				if (data.Length <= 16) return "";
				using (Aes aes = Aes.Create())
				using (SHA256 sha = SHA256.Create()) {
					aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(GetTeamEncryptionKey()));
					aes.IV = data.Take(16).ToArray();
					using (ICryptoTransform dec = aes.CreateDecryptor()) {
						return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 16, data.Length - 16));
					}
				}
			} catch (Exception) {
				return "";
			}
		}

		#endregion

		#region Paths

		// Joins two paths with the platform separator ("\" and "/" in either part become it)
		public string CombinePath(string a, string b) {
			char sep = Path.DirectorySeparatorChar;
			a = (a ?? "").Replace('\\', sep).Replace('/', sep);
			b = (b ?? "").Replace('\\', sep).Replace('/', sep);
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;
			return a.TrimEnd(sep) + sep + b.TrimStart(sep);
		}

		public void ForceFolder(string folder) {
			if (!String.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
		}

		static int LastSep(string path) {
			return (path ?? "").LastIndexOfAny(new[] { '\\', '/' });
		}

		public string GetFileName(string path) {
			return (path ?? "").Substring(LastSep(path) + 1);
		}

		public string GetFileNameWithoutExtension(string path) {
			string fn = GetFileName(path);
			int dot = fn.LastIndexOf('.');
			return dot < 0 ? fn : fn.Substring(0, dot);
		}

		// The extension without the dot, "" when none
		public string GetFileExtension(string path) {
			string fn = GetFileName(path);
			int dot = fn.LastIndexOf('.');
			return dot < 0 ? "" : fn.Substring(dot + 1);
		}

		// The folder part of a path, without the trailing separator
		public string GetFilePath(string path) {
			int i = LastSep(path);
			return i < 0 ? "" : path.Substring(0, i);
		}

		// The folder holding control.xml: the folder itself or the first subfolder (searched level by
		// level) that has one; "" when there is none
		public string GetTemplateRoot(string folder) {
			if (String.IsNullOrEmpty(folder)) return "";
			folder = CombinePath(folder, "");
			if (!Directory.Exists(folder)) return "";
			Queue<string> q = new Queue<string>();
			q.Enqueue(folder.TrimEnd(Path.DirectorySeparatorChar));
			while (q.Count > 0) {
				string d = q.Dequeue();
				if (File.Exists(CombinePath(d, "control.xml"))) return d;
				foreach (string sub in Directory.GetDirectories(d).OrderBy(x => x, StringComparer.Ordinal)) q.Enqueue(sub);
			}
			return "";
		}

		// The folder the files of a control come from: the project's template folder, or for an
		// extension (by name) its template's folder: where its zip was unpacked
		// (<AppData>\extensions\<template>\<extension>, as ProjectGenerator.AddFolder lays it out),
		// else the folder named like the template inside the extension folder (a git source), else
		// the extension folder itself
		public string GetCurrentTemplateFolder(string extName) {
			if (String.IsNullOrEmpty(extName)) return AGPVars.TemplateFolder;
			AGPExtension ext = AGPVars.PROJ?.ExtensionItem(extName);
			if (ext == null) return "";
			string folder = String.IsNullOrEmpty(ext.Folder) ? GetExtensionFolder(ext.XmlFile) : ext.Folder;
			if (!String.IsNullOrEmpty(ext.Template)) {
				string tname = GetFileNameWithoutExtension(ext.Template);
				string root = GetTemplateRoot(CombinePath(AGPVars.AppDataFolder, "extensions\\" + tname + "\\" + extName));
				if (!String.IsNullOrEmpty(root)) return root;
				if (!String.IsNullOrEmpty(folder) && Directory.Exists(CombinePath(folder, tname))) return CombinePath(folder, tname);
			}
			return folder;
		}

		// The folder holding an add-on XML file among the folders (one per add-on) under `root`;
		// "" when not found, or with noCheck the folder named after the file
		string FindXmlFolder(string root, string xmlFile, bool noCheck) {
			if (String.IsNullOrEmpty(xmlFile) || String.IsNullOrEmpty(root)) return "";
			string fn = GetFileName(xmlFile);
			if (Directory.Exists(root)) {
				foreach (string d in Directory.GetDirectories(root).OrderBy(x => x, StringComparer.Ordinal)) {
					if (File.Exists(CombinePath(d, fn))) return d;
				}
			}
			return noCheck ? CombinePath(root, GetFileNameWithoutExtension(fn)) : "";
		}

		// Extensions live under the install folder's (or the git source's) "extensions" folder
		public string GetExtensionFolder(string xmlFile, bool noCheck = false) {
			return FindXmlFolder(CombinePath(UseGitSource() ? GetGitPath() : GetInstallPath(), "extensions"), xmlFile, noCheck);
		}

		// Full path of an add-on XML file, "" when not found
		public string GetExtensionXmlFile(string xmlFile) {
			string folder = GetExtensionFolder(xmlFile);
			return String.IsNullOrEmpty(folder) ? "" : CombinePath(folder, GetFileName(xmlFile));
		}

		// Custom view/edit tag templates live under the install folder's CustomViewTagsFolder and
		// CustomEditTagsFolder, one folder per template with its XML file
		public string GetCustomViewTagFolder(string xmlFile) {
			return FindXmlFolder(CombinePath(GetInstallPath(), CustomViewTagsFolder), xmlFile, false);
		}

		public string GetCustomEditTagFolder(string xmlFile) {
			return FindXmlFolder(CombinePath(GetInstallPath(), CustomEditTagsFolder), xmlFile, false);
		}

		// A name usable as a registry key or folder name (characters invalid in file names removed)
		public string ProperPathName(string name) {
			char[] bad = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
			return new string((name ?? "").Where(c => !bad.Contains(c)).ToArray()).Trim();
		}

		public string LoadFile(string fileName) {
			return File.ReadAllText(fileName);
		}

		#endregion

		#region XML and conversions

		public string GetNodeAtt(XmlNode node, string name) {
			return node?.Attributes?[name]?.Value ?? "";
		}

		// The condition of an add-on XML node (its "condition" attribute), "" for none
		public string LoadNodeCondition(XmlNode node) {
			return GetNodeAtt(node, "condition");
		}

		// "1", "true", "yes", "on" (any case) are true
		public bool ConvertToBoolean(string s) {
			string v = (s ?? "").Trim().ToLowerInvariant();
			return v == "1" || v == "true" || v == "yes" || v == "on";
		}

		// A string value converted to a property type name (Boolean, Integer, Long, Single, Double,
		// anything else String); with emptyAsNull an empty value gives null
		public object cData(string value, string type, bool emptyAsNull) {
			if (emptyAsNull && String.IsNullOrEmpty(value)) return null;
			return cData2(value ?? "", type);
		}

		// Any value converted to a property type name; a value that cannot be converted gives the
		// type's default
		public object cData2(object value, string type) {
			string s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
			try {
				switch ((type ?? "").ToLowerInvariant()) {
					case "boolean":
						return value is bool ? (bool)value : ConvertToBoolean(s);
					case "integer":
						return s.Trim().Length == 0 ? 0 : Convert.ToInt32(Convert.ToDouble(s, CultureInfo.InvariantCulture));
					case "long":
						return s.Trim().Length == 0 ? 0L : Convert.ToInt64(Convert.ToDouble(s, CultureInfo.InvariantCulture));
					case "single":
						return s.Trim().Length == 0 ? 0f : Convert.ToSingle(s, CultureInfo.InvariantCulture);
					case "double":
						return s.Trim().Length == 0 ? 0d : Convert.ToDouble(s, CultureInfo.InvariantCulture);
				}
			} catch (Exception) {
				switch (type.ToLowerInvariant()) {
					case "integer": return 0;
					case "long": return 0L;
					case "single": return 0f;
					default: return 0d;
				}
			}
			return s;
		}

		public string ZeroPad(int n, int width) {
			return n.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
		}

		// A key list (field names separated by CRLF) in sorted order, so the same fields in another
		// order give the same string
		public string SortKey(string key) {
			List<string> parts = (key ?? "").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
			parts.Sort(StringComparer.Ordinal);
			return String.Join("\r\n", parts);
		}

		// The type name of a field type code (GlobalData.EWFieldType); with a size > 0 it follows in
		// parentheses
		public string GetFldTypeName(int fldType, int size) {
			string name;
			switch (fldType) {
				case GlobalData.EWFieldType.smallint: name = "SMALLINT"; break;
				case GlobalData.EWFieldType.integer: name = "INTEGER"; break;
				case GlobalData.EWFieldType.single: name = "REAL"; break;
				case GlobalData.EWFieldType.double_: name = "DOUBLE"; break;
				case GlobalData.EWFieldType.currency: name = "MONEY"; break;
				case GlobalData.EWFieldType.date: name = "DATE"; break;
				case GlobalData.EWFieldType.bstr: name = "BSTR"; break;
				case GlobalData.EWFieldType.boolean: name = "BOOLEAN"; break;
				case GlobalData.EWFieldType.decimal_: name = "DECIMAL"; break;
				case GlobalData.EWFieldType.tinyint: name = "TINYINT"; break;
				case GlobalData.EWFieldType.utinyint: name = "UNSIGNED TINYINT"; break;
				case GlobalData.EWFieldType.usmallint: name = "UNSIGNED SMALLINT"; break;
				case GlobalData.EWFieldType.uinteger: name = "UNSIGNED INTEGER"; break;
				case GlobalData.EWFieldType.bigint: name = "BIGINT"; break;
				case GlobalData.EWFieldType.ubigint: name = "UNSIGNED BIGINT"; break;
				case GlobalData.EWFieldType.filetime: name = "FILETIME"; break;
				case GlobalData.EWFieldType.guid: name = "GUID"; break;
				case GlobalData.EWFieldType.binary: name = "BINARY"; break;
				case GlobalData.EWFieldType.char_: name = "CHAR"; break;
				case GlobalData.EWFieldType.wchar: name = "NCHAR"; break;
				case GlobalData.EWFieldType.numeric: name = "NUMERIC"; break;
				case GlobalData.EWFieldType.dbdate: name = "DATE"; break;
				case GlobalData.EWFieldType.dbtime: name = "TIME"; break;
				case GlobalData.EWFieldType.dbtimestamp: name = "DATETIME"; break;
				case GlobalData.EWFieldType.varnumeric: name = "VARNUMERIC"; break;
				case GlobalData.EWFieldType.varchar: name = "VARCHAR"; break;
				case GlobalData.EWFieldType.longvarchar: name = "TEXT"; break;
				case GlobalData.EWFieldType.varwchar: name = "NVARCHAR"; break;
				case GlobalData.EWFieldType.longvarwchar: name = "NTEXT"; break;
				case GlobalData.EWFieldType.varbinary: name = "VARBINARY"; break;
				case GlobalData.EWFieldType.longvarbinary: name = "BLOB"; break;
				default: name = "UNKNOWN"; break;
			}
			return size > 0 ? name + "(" + size.ToString(CultureInfo.InvariantCulture) + ")" : name;
		}

		#endregion
	}
}
