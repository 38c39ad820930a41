// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPProject {
		public List<AGProperty> Properties = new List<AGProperty>();
		public List<AGPControl> Controls = new List<AGPControl>();
		public List<AGPControl> ExtControls = new List<AGPControl>();
		public Dictionary<string, string> ControlFileMetaData = new Dictionary<string, string>();
		public Dictionary<string, string> ExtControlFileMetaData = new Dictionary<string, string>();
		public AGPDatabase DB { get; set; }
		public AGPDatabase DBSchema { get; set; }
		public AGPDatabase CustomViewSchema { get; set; }
		public AGPDatabase LinkDBSchema { get; set; }
		public List<AGPLinkDatabase> LinkDBs { get; set; } = new List<AGPLinkDatabase>();
		public List<AGPExtension> _Extensions { get; set; } = new List<AGPExtension>();
		public AGPExtensions Extensions { get; set; }
		public List<AGPMasterDetail> MasterDetails { get; set; } = new List<AGPMasterDetail>();
		public List<AGPCustomScript> CustomScripts { get; set; } = new List<AGPCustomScript>();
		public List<AGPMenu> _Menus { get; set; } = new List<AGPMenu>();
		public AGPMenus Menus { get; set; }
		public AGPLanguage Language { get; set; }
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases { get; set; } = new List<AGPLanguage.AGProjectPhrase>();
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases { get; set; } = new List<AGPLanguage.AGMenuPhrase>();
		public List<AGPLanguage.AGTablePhrase> TablePhrases { get; set; } = new List<AGPLanguage.AGTablePhrase>();
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases { get; set; } = new List<AGPLanguage.AGFieldPhrase>();
		public AGPSettings Settings { get; set; }
		public AGPCodeBase CodeBase { get; set; }
		public AGPCache GenCache { get; set; }
		public string GenCacheExt { get; set; }
		public AGControlItems ControlList { get; set; }
		public AGControlItems _ControlList { get; set; }
		public int ControlCount { get; set; }
		public int ExtensionCount { get; set; }
		public int MenuCount { get; set; }
		public string ProjErr { get; set; }
		public string ProjErrDb { get; set; }
		public bool Cancelled { get; set; }
		public int AppCompatVersion { get; set; }
		public string AppRelatedProject { get; set; }
		public string AppRootFolder { get; set; }
		public string ApplicationTheme { get; set; }
		public bool AutoBrowse { get; set; }
		public bool AutoSync { get; set; }
		public string Destination { get; set; }
		public bool DynamicLoadDB { get; set; }
		public string FooterText { get; set; }
		public string GitPassword { get; set; }
		public string GitRemoteUrl { get; set; }
		public string GitUserName { get; set; }
		public string HeaderLogo { get; set; }
		public bool LinkOnLeft { get; set; }
		public bool MultiDelete { get; set; }
		public bool OtherGen { get; set; }
		public string OtherGenList { get; set; }
		public string _OtherGenList2 { get; set; }
		public string OutputNameExt { get; set; }
		public bool OutputNameLCase { get; set; }
		public string OutputNameType { get; set; }
		public int PagerStyle { get; set; }
		public string ProgramLanguage { get; set; }
		public string ProjID { get; set; }
		public string ProjName { get; set; }
		public string ProjVar { get; set; }
		public string SecEmailFld { get; set; }
		public string SecLoginID { get; set; }
		public string SecLoginIDFld { get; set; }
		public string SecPasswd { get; set; }
		public string SecPasswdFld { get; set; }
		public string SecRegisterActivateFld { get; set; }
		public string SecTbl { get; set; }
		public string SecType { get; set; }
		public int SessTimeOut { get; set; }
		public string SmtpServer { get; set; }
		public long SmtpServerPort { get; set; }
		public string SyncLog { get; set; }
		public string Template { get; set; }
		public string Version { get; set; }
		public bool WebConfigGen { get; set; }
		public bool WebConfigOverwrite { get; set; }
		public string XMLEncoding { get; set; }
		public void AddControl(AGPControl p0) { throw new NotImplementedException(); }
		public bool AddExtension(string p0) { throw new NotImplementedException(); }
		public void AddLinkDb(string p0) { throw new NotImplementedException(); }
		public bool AddMasterDetail(string masterTable, string detailTable) { throw new NotImplementedException(); }
		public void AddMenu(int menuId, string menuText, int parentId, bool menuGroup, string menuSource, string menuExtUrl, int menuAnonymous, string menuSecurity, string menuUrl, bool menuCustomUrl, int menuLevel, bool menuShow, int menuDisplayOrder, string menuIconClass = "", bool flag = false) { throw new NotImplementedException(); }
		public bool AddScript(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) { throw new NotImplementedException(); }
		public void CheckMasterDetailSequence() { throw new NotImplementedException(); }
		public void DeleteControl(AGPControl p0) { throw new NotImplementedException(); }
		public bool DeleteExtension(string p0) { throw new NotImplementedException(); }
		public void DeleteLinkDb(string p0) { throw new NotImplementedException(); }
		public void DeleteMasterDetail(string masterTable, string detailTable) { throw new NotImplementedException(); }
		public void DeleteMenu(int p0) { throw new NotImplementedException(); }
		public bool DeleteScript(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) { throw new NotImplementedException(); }
		public AGPControl ControlItem(int p0) { throw new NotImplementedException(); }
		public bool ExtensionExist(string p0) { throw new NotImplementedException(); }
		public AGPExtension ExtensionItem(string p0) { throw new NotImplementedException(); }
		public AGPMenu GetMenuItemByTableName(string menuSource, string menuUrl) { throw new NotImplementedException(); }
		public bool LinkDBExist(string p0) { throw new NotImplementedException(); }
		public AGPLinkDatabase LinkDBItem(string p0) { throw new NotImplementedException(); }
		public bool LoadControls(string p0, ref List<AGPControl> p1, ref Dictionary<string, string> p3, bool p4) { throw new NotImplementedException(); }
		public bool MasterDetailExist(string masterTable, string detailTable) { throw new NotImplementedException(); }
		public AGPMasterDetail MasterDetailItem(string masterTable, string detailTable) { throw new NotImplementedException(); }
		public bool MenuHasTable(string menuSource, string tableName) { throw new NotImplementedException(); }
		public AGPMenu MenuItem(int p0) { throw new NotImplementedException(); }
		public AGProperty PropertyItem(string p0) { throw new NotImplementedException(); }
		public bool ScriptExist(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) { throw new NotImplementedException(); }
		public AGPCustomScript ScriptItem(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) { throw new NotImplementedException(); }
		public class AGProperty {
			public string Id { get; set; }
			public string Type { get; set; }
			public object Value { get; set; }
		}
	}
}
