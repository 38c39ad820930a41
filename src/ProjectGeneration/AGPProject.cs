/*
 * Holds the whole project model and the operations the designer performs on it. XmlSerializer
 * fills it from the project file. Each bool setting goes through a string mirror, and the
 * Properties list is stored as JSON inside a CDATA section. The Add/Exist/Item/Delete groups keep
 * the controls, link databases, master/detail pairs, custom scripts and menus, with Seq values
 * counted from 1. Most failures are reported by setting ProjErr rather than by throwing. The
 * AGPMenus, AGPExtensions and AGPLanguage helpers get this instance, so they work on the lists
 * kept here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// The project model. XmlSerializer writes it as the project file: root "Project", the simple
	/// settings as attributes (bool values as "1"/"0" through the *_Serialized mirrors),
	/// "Properties" as a CDATA section holding the JSON list of AGProperty, the main database as
	/// "Database" (with its Table/Field/Chart children), then LinkDatabase, Extension, MasterDetail,
	/// CustomScript, Menu and the phrase elements (ProjectPhrase, MenuPhrase, TablePhrase,
	/// FieldPhrase) under the root. Json() writes the same model with Newtonsoft.
	/// </summary>
	[XmlRoot("Project")]
	public class AGPProject {
		/// <summary>
		/// Written to the XML only through Properties_Serialized, as one JSON string, so this field
		/// itself is ignored by XmlSerializer.
		/// </summary>
		[XmlIgnore] public List<AGProperty> Properties = new List<AGProperty>();
		/// <summary>
		/// Replaced as a whole by LoadControls and addressed from 1 by ControlItem.
		/// </summary>
		[XmlIgnore] public List<AGPControl> Controls = new List<AGPControl>();
		[XmlIgnore, JsonIgnore] public List<AGPControl> ExtControls = new List<AGPControl>();
		/// <summary>
		/// After a successful LoadControls this holds every attribute of the Metadata element, and
		/// it always has a "version" key.
		/// </summary>
		[XmlIgnore] public Dictionary<string, string> ControlFileMetaData = new Dictionary<string, string>();
		[XmlIgnore, JsonIgnore] public Dictionary<string, string> ExtControlFileMetaData = new Dictionary<string, string>();

		/// <summary>
		/// XmlSerializer calls this constructor before it reads the attributes and elements of the
		/// file, so these values act as defaults that the file overwrites.
		/// </summary>
		public AGPProject() {
			DB = new AGPDatabase();
			// The helpers get this instance rather than copies of the lists; AGPMenus, for one,
			// enumerates _Menus directly.
			Extensions = new AGPExtensions(this);
			Menus = new AGPMenus(this);
			Language = new AGPLanguage(this);
			// A new project gets the running product version; a loaded project takes the Version
			// attribute instead when its file has one.
			Version = AGPVars.ProductFullVersion;
		}

		// Simple settings (attributes)
		[XmlAttribute] public string ProjName { get; set; } = "project1";
		[XmlAttribute] public string ProjVar { get; set; } = "project1";
		[XmlAttribute] public string ProjID { get; set; } = string.Empty;
		[XmlAttribute] public string Version { get; set; } = string.Empty;
		[XmlAttribute] public string Template { get; set; } = string.Empty;
		[XmlAttribute] public string Destination { get; set; } = string.Empty;
		[XmlAttribute] public string AppRootFolder { get; set; } = string.Empty;
		[XmlAttribute] public string AppRelatedProject { get; set; } = string.Empty;
		[XmlAttribute] public int AppCompatVersion { get; set; }
		[XmlAttribute] public string ApplicationTheme { get; set; } = string.Empty;
		[XmlAttribute] public string ProgramLanguage { get; set; } = "C#";
		[XmlAttribute] public string XMLEncoding { get; set; } = string.Empty;
		[XmlAttribute] public string FooterText { get; set; } = string.Empty;
		[XmlAttribute] public string HeaderLogo { get; set; } = string.Empty;
		[XmlAttribute] public string GitRemoteUrl { get; set; } = string.Empty;
		[XmlAttribute] public string GitUserName { get; set; } = string.Empty;
		[XmlAttribute] public string GitPassword { get; set; } = string.Empty;
		[XmlAttribute] public string OtherGenList { get; set; } = string.Empty;
		[XmlAttribute] public string OutputNameExt { get; set; } = string.Empty;
		[XmlAttribute] public string OutputNameType { get; set; } = string.Empty;
		[XmlAttribute] public int PagerStyle { get; set; }
		[XmlAttribute] public string SecType { get; set; } = "None";
		[XmlAttribute] public string SecLoginID { get; set; } = string.Empty;
		[XmlAttribute] public string SecPasswd { get; set; } = string.Empty;
		[XmlAttribute] public string SecTbl { get; set; } = string.Empty;
		[XmlAttribute] public string SecLoginIDFld { get; set; } = string.Empty;
		[XmlAttribute] public string SecPasswdFld { get; set; } = string.Empty;
		[XmlAttribute] public string SecEmailFld { get; set; } = string.Empty;
		[XmlAttribute] public string SecRegisterActivateFld { get; set; } = string.Empty;
		[XmlAttribute] public int SessTimeOut { get; set; }
		[XmlAttribute] public string SmtpServer { get; set; } = string.Empty;
		[XmlAttribute] public long SmtpServerPort { get; set; }
		/// <summary>
		/// These bools are not written under their own names; the *_Serialized mirrors below carry
		/// them as "1"/"0" attributes.
		/// </summary>
		[XmlIgnore] public bool AutoBrowse { get; set; }
		[XmlIgnore] public bool AutoSync { get; set; }
		[XmlIgnore] public bool DynamicLoadDB { get; set; }
		[XmlIgnore] public bool LinkOnLeft { get; set; }
		[XmlIgnore] public bool MultiDelete { get; set; }
		[XmlIgnore] public bool OtherGen { get; set; }
		[XmlIgnore] public bool OutputNameLCase { get; set; }
		[XmlIgnore] public bool WebConfigGen { get; set; }
		[XmlIgnore] public bool WebConfigOverwrite { get; set; }
		/// <summary>
		/// The getter writes "1" or "0". The setter accepts "1" or "true" in any case, and any
		/// other text, including "" or "yes", gives false. JsonIgnore keeps the mirror out of the
		/// JSON, where the bool is written as itself.
		/// </summary>
		[XmlAttribute("AutoBrowse"), JsonIgnore] public string AutoBrowse_Serialized { get { return Bit(AutoBrowse); } set { AutoBrowse = Bit(value); } }
		[XmlAttribute("AutoSync"), JsonIgnore] public string AutoSync_Serialized { get { return Bit(AutoSync); } set { AutoSync = Bit(value); } }
		[XmlAttribute("DynamicLoadDB"), JsonIgnore] public string DynamicLoadDB_Serialized { get { return Bit(DynamicLoadDB); } set { DynamicLoadDB = Bit(value); } }
		[XmlAttribute("LinkOnLeft"), JsonIgnore] public string LinkOnLeft_Serialized { get { return Bit(LinkOnLeft); } set { LinkOnLeft = Bit(value); } }
		[XmlAttribute("MultiDelete"), JsonIgnore] public string MultiDelete_Serialized { get { return Bit(MultiDelete); } set { MultiDelete = Bit(value); } }
		[XmlAttribute("OtherGen"), JsonIgnore] public string OtherGen_Serialized { get { return Bit(OtherGen); } set { OtherGen = Bit(value); } }
		[XmlAttribute("OutputNameLCase"), JsonIgnore] public string OutputNameLCase_Serialized { get { return Bit(OutputNameLCase); } set { OutputNameLCase = Bit(value); } }
		[XmlAttribute("WebConfigGen"), JsonIgnore] public string WebConfigGen_Serialized { get { return Bit(WebConfigGen); } set { WebConfigGen = Bit(value); } }
		[XmlAttribute("WebConfigOverwrite"), JsonIgnore] public string WebConfigOverwrite_Serialized { get { return Bit(WebConfigOverwrite); } set { WebConfigOverwrite = Bit(value); } }

		// Run-time state (not saved)
		[XmlIgnore, JsonIgnore] public string ProjErr { get; set; } = string.Empty;
		[XmlIgnore, JsonIgnore] public string ProjErrDb { get; set; } = string.Empty;
		[XmlIgnore, JsonIgnore] public bool Cancelled { get; set; }
		[XmlIgnore, JsonIgnore] public string SyncLog { get; set; } = string.Empty;
		[XmlIgnore, JsonIgnore] public string _OtherGenList2 { get; set; } = string.Empty;
		[XmlIgnore, JsonIgnore] public AGPSettings Settings { get; } = new AGPSettings();
		[XmlIgnore, JsonIgnore] public AGPCodeBase CodeBase { get; } = new AGPCodeBase();
		[XmlIgnore, JsonIgnore] public AGPCache GenCache { get; set; }
		[XmlIgnore, JsonIgnore] public string GenCacheExt { get; } = "js";
		[XmlIgnore, JsonIgnore] public AGControlItems ControlList { get; } = new AGControlItems();
		[XmlIgnore, JsonIgnore] public AGControlItems _ControlList { get; } = new AGControlItems();
		[XmlIgnore, JsonIgnore] public AGPExtensions Extensions { get; }
		[XmlIgnore, JsonIgnore] public AGPMenus Menus { get; }
		[XmlIgnore, JsonIgnore] public AGPLanguage Language { get; }
		[XmlIgnore, JsonIgnore] public AGPDatabase DBSchema { get; set; }
		[XmlIgnore, JsonIgnore] public AGPDatabase CustomViewSchema { get; set; }
		[XmlIgnore, JsonIgnore] public AGPDatabase LinkDBSchema { get; set; }
		/// <summary>
		/// These counts read the serialized lists, so ExtControls is not counted in ExtensionCount.
		/// </summary>
		[XmlIgnore, JsonIgnore] public int ControlCount { get { return Controls.Count; } }
		[XmlIgnore, JsonIgnore] public int ExtensionCount { get { return _Extensions.Count; } }
		[XmlIgnore, JsonIgnore] public int MenuCount { get { return _Menus.Count; } }

		// Elements
		[XmlElement("Properties"), JsonIgnore]
		public XmlCDataSection Properties_Serialized {
			// A throwaway XmlDocument is needed only as the factory for the CDATA node. CDATA
			// keeps the quotes and brackets of the JSON readable in the file, for example
			// [{"Id":"X","Type":"Boolean","Value":true}].
			get { return new XmlDocument().CreateCDataSection(JsonConvert.SerializeObject(Properties)); }
			// A literal "null" in the CDATA deserializes to null, which becomes an empty list.
			// Values come back as raw JSON types (a whole number as a long), and AGPSettings.Load
			// converts them to each property's Type.
			set { Properties = JsonConvert.DeserializeObject<List<AGProperty>>(value.Data) ?? new List<AGProperty>(); }
		}
		/// <summary>
		/// Replaced by the deserialized element when the file has one; otherwise it keeps the empty
		/// database from the constructor.
		/// </summary>
		[XmlElement("Database")] public AGPDatabase DB { get; set; }
		[XmlElement("LinkDatabase")] public List<AGPLinkDatabase> LinkDBs { get; set; } = new List<AGPLinkDatabase>();
		/// <summary>
		/// Public only for XmlSerializer; callers normally go through Extensions.
		/// </summary>
		[XmlElement("Extension")] public List<AGPExtension> _Extensions { get; set; } = new List<AGPExtension>();
		[XmlElement("MasterDetail")] public List<AGPMasterDetail> MasterDetails { get; set; } = new List<AGPMasterDetail>();
		[XmlElement("CustomScript")] public List<AGPCustomScript> CustomScripts { get; set; } = new List<AGPCustomScript>();
		/// <summary>
		/// File order is kept, and that order is what MenuItem indexes and AGPMenus enumerates.
		/// </summary>
		[XmlElement("Menu")] public List<AGPMenu> _Menus { get; set; } = new List<AGPMenu>();
		[XmlElement("ProjectPhrase")] public List<AGPLanguage.AGProjectPhrase> ProjectPhrases { get; set; } = new List<AGPLanguage.AGProjectPhrase>();
		[XmlElement("MenuPhrase")] public List<AGPLanguage.AGMenuPhrase> MenuPhrases { get; set; } = new List<AGPLanguage.AGMenuPhrase>();
		[XmlElement("TablePhrase")] public List<AGPLanguage.AGTablePhrase> TablePhrases { get; set; } = new List<AGPLanguage.AGTablePhrase>();
		[XmlElement("FieldPhrase")] public List<AGPLanguage.AGFieldPhrase> FieldPhrases { get; set; } = new List<AGPLanguage.AGFieldPhrase>();

		// "1"/"0" form of a bool in the project file ("true"/"false" also read)
		internal static string Bit(bool b) {
			return b ? "1" : "0";
		}
		/// <summary>
		/// The comparison is case-insensitive for "true" only, so "True" gives true while null, ""
		/// and "yes" all give false.
		/// </summary>
		internal static bool Bit(string s) {
			return s == "1" || String.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the first property whose Id matches exactly (case-sensitive), or null.
		/// </summary>
		public AGProperty PropertyItem(string id) {
			return Properties.Find(p => p.Id == id);
		}

		#region Controls
		/// <summary>
		/// Reads a template's control.xml into controls and metadata (both replaced). The format:
		///   &lt;Template&gt;
		///     &lt;Metadata version="17.0" .../&gt;            every attribute is a metadata entry
		///     &lt;Control CtrlID="list" CtrlType="table" CtrlIFiles="list.cshtml" CtrlOFile="list"
		///              CtrlOExt="cshtml" CtrlOverwrite="true" ...&gt;
		///       &lt;Session SessType="key" SessValue="header" .../&gt;
		///     &lt;/Control&gt;
		///   &lt;/Template&gt;
		/// Control and Session attributes are named exactly like the AGPControl and AGPSession
		/// properties and converted to their types (bool: "true"/"false"/"1"/"0"). A file that cannot
		/// be read or has no "version" metadata gives false; with reportError the reason goes to ProjErr.
		/// </summary>
		public bool LoadControls(string file, ref List<AGPControl> controls, ref Dictionary<string, string> metadata, bool reportError) {
			// The work is done in locals, and the ref arguments are assigned only after everything
			// succeeds, so a failed load leaves the caller's lists and metadata as they were.
			try {
				XmlDocument doc = new XmlDocument();
				// A missing file or malformed XML throws here and ends in the catch below.
				doc.Load(file);
				Dictionary<string, string> meta = new Dictionary<string, string>();
				// Only the first Metadata child of the root is read.
				XmlNode metaNode = doc.DocumentElement.SelectSingleNode("Metadata");
				if (metaNode != null) {
					foreach (XmlAttribute att in metaNode.Attributes)
						meta[att.Name] = att.Value;
				}
				// The key check is case-sensitive, so an attribute named "Version" does not count.
				if (!meta.ContainsKey("version"))
					throw new FormatException("No template version in " + file);
				List<AGPControl> list = new List<AGPControl>();
				// Only direct children of the root named Control are taken, in document order.
				foreach (XmlNode node in doc.DocumentElement.SelectNodes("Control")) {
					AGPControl ctrl = new AGPControl();
					SetAttributes(ctrl, node);
					foreach (XmlNode sessNode in node.SelectNodes("Session")) {
						AGPSession sess = new AGPSession();
						SetAttributes(sess, sessNode);
						ctrl.SessionList.Add(sess);
					}
					list.Add(ctrl);
				}
				controls = list;
				metadata = meta;
				return true;
			} catch (Exception e) {
				if (reportError)
					ProjErr = "Load control file failed: " + e.Message;
				return false;
			}
		}

		// Sets the properties named by the node's attributes
		static void SetAttributes(object target, XmlNode node) {
			// Properties are looked up by exact, case-sensitive attribute name. Attributes with no
			// matching property, or with a read-only one, are skipped silently.
			foreach (XmlAttribute att in node.Attributes) {
				PropertyInfo p = target.GetType().GetProperty(att.Name);
				if (p == null || !p.CanWrite)
					continue;
				// Bools go through Bit, so "1" and "true" both set true.
				if (p.PropertyType == typeof(bool))
					p.SetValue(target, Bit(att.Value), null);
				else
					p.SetValue(target, Convert.ChangeType(att.Value, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture), null);
			}
		}

		/// <summary>
		/// Indexes count from 1: index 0 gives null, and with three controls index 3 gives
		/// Controls[2].
		/// </summary>
		public AGPControl ControlItem(int index) {
			return (index >= 1 && index <= Controls.Count) ? Controls[index - 1] : null;
		}

		public void AddControl(AGPControl ctrl) {
			// No duplicate check is made, so the same key can be added twice.
			Controls.Add(ctrl);
		}

		// Removes the controls with the same ID, type and tag extension
		public void DeleteControl(AGPControl ctrl) {
			// Matches on the values of the three key fields, not on the reference, so every
			// duplicate with that key is removed.
			Controls.RemoveAll(c => c.CtrlID == ctrl.CtrlID && c.CtrlType == ctrl.CtrlType && c.CtrlTagExt == ctrl.CtrlTagExt);
		}
		#endregion

		#region Extensions
		public bool AddExtension(string name) {
			return Extensions.Add(name);
		}

		public bool ExtensionExist(string name) {
			return ExtensionItem(name) != null;
		}

		public AGPExtension ExtensionItem(string name) {
			return Extensions.Item(name);
		}

		public bool DeleteExtension(string name) {
			// Works on the list directly; it returns true when at least one extension with the
			// exact name was removed.
			return _Extensions.RemoveAll(x => x.Name == name) > 0;
		}
		#endregion

		#region Link databases
		public void AddLinkDb(string id) {
			// Both the empty-id case and the duplicate case end with a ProjErr message and no
			// return value, so callers must check ProjErr.
			if (String.IsNullOrEmpty(id) || LinkDBExist(id)) {
				ProjErr = String.IsNullOrEmpty(id) ? "Invalid link database id." : "Link database '" + id + "' already exists.";
				return;
			}
			AGPLinkDatabase ldb = new AGPLinkDatabase();
			ldb.DBID = id;
			// The variable name starts out equal to the id.
			ldb.DBVar = id;
			// DBSeq is one past the count at the time of adding; deleting link databases does not
			// renumber the others.
			ldb.DBSeq = LinkDBs.Count + 1;
			LinkDBs.Add(ldb);
		}

		public void DeleteLinkDb(string id) {
			LinkDBs.RemoveAll(x => x.DBID == id);
		}

		public bool LinkDBExist(string id) {
			return LinkDBItem(id) != null;
		}

		public AGPLinkDatabase LinkDBItem(string id) {
			return LinkDBs.Find(x => x.DBID == id);
		}
		#endregion

		#region Master/detail
		/// <summary>
		/// Returns false for a pair that already exists. The tables are not checked here;
		/// CheckMasterDetailSequence checks them later.
		/// </summary>
		public bool AddMasterDetail(string masterTable, string detailTable) {
			if (MasterDetailExist(masterTable, detailTable))
				return false;
			AGPMasterDetail md = new AGPMasterDetail();
			md.MasterTable = masterTable;
			md.DetailTable = detailTable;
			md.Seq = MasterDetails.Count + 1;
			MasterDetails.Add(md);
			return true;
		}

		public bool MasterDetailExist(string masterTable, string detailTable) {
			return MasterDetailItem(masterTable, detailTable) != null;
		}

		public AGPMasterDetail MasterDetailItem(string masterTable, string detailTable) {
			return MasterDetails.Find(x => x.MasterTable == masterTable && x.DetailTable == detailTable);
		}

		public void DeleteMasterDetail(string masterTable, string detailTable) {
			MasterDetails.RemoveAll(x => x.MasterTable == masterTable && x.DetailTable == detailTable);
		}

		/// <summary>
		/// Orders the master/detail pairs by the sequence of their master table, then of their
		/// detail table, and renumbers Seq from 1. A pair naming a table that is not in the
		/// database sets ProjErr.
		/// </summary>
		public void CheckMasterDetailSequence() {
			// All pairs are checked before any reordering, so on an error the list and its Seq
			// values stay unchanged.
			foreach (AGPMasterDetail md in MasterDetails) {
				if (!DB.TableExist(md.MasterTable) || !DB.TableExist(md.DetailTable)) {
					// The message names the master table when that is missing, otherwise the
					// detail table.
					ProjErr = "Master/detail table '" + (DB.TableExist(md.MasterTable) ? md.DetailTable : md.MasterTable) + "' not found.";
					return;
				}
			}
			List<AGPMasterDetail> sorted = new List<AGPMasterDetail>(MasterDetails);
			sorted.Sort((x, y) => {
				// TableItem cannot return null here because the loop above has confirmed both
				// tables. For example, pairs with master TblSeq 2 and 1 swap places.
				int c = DB.TableItem(x.MasterTable).TblSeq.CompareTo(DB.TableItem(y.MasterTable).TblSeq);
				if (c == 0)
					c = DB.TableItem(x.DetailTable).TblSeq.CompareTo(DB.TableItem(y.DetailTable).TblSeq);
				// Ties fall back to the position in the unsorted list, because List.Sort is not
				// stable and would otherwise shuffle equal pairs.
				return c != 0 ? c : MasterDetails.IndexOf(x).CompareTo(MasterDetails.IndexOf(y));
			});
			for (int i = 0; i < sorted.Count; i++)
				sorted[i].Seq = i + 1;
			// The list object is replaced, so a reference taken earlier to the old list no longer
			// sees the order.
			MasterDetails = sorted;
		}
		#endregion

		#region Custom scripts
		public bool AddScript(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) {
			// The script type and the name are required; the other keys may be null and are stored
			// as "".
			if (String.IsNullOrEmpty(scriptType) || String.IsNullOrEmpty(name) || ScriptExist(scriptType, codeType, name, ctrlId, l1Key, l2Key))
				return false;
			AGPCustomScript s = new AGPCustomScript();
			s.ScriptType = scriptType;
			s.CodeType = codeType ?? string.Empty;
			s.ScriptName = name;
			s.CtrlID = ctrlId ?? string.Empty;
			s.L1Key = l1Key ?? string.Empty;
			s.L2Key = l2Key ?? string.Empty;
			// Seq is one past the count at the time of adding.
			s.Seq = CustomScripts.Count + 1;
			CustomScripts.Add(s);
			return true;
		}

		public bool ScriptExist(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) {
			return ScriptItem(scriptType, codeType, name, ctrlId, l1Key, l2Key) != null;
		}

		public AGPCustomScript ScriptItem(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) {
			return CustomScripts.Find(s => s.Matches(scriptType, codeType, name, ctrlId, l1Key, l2Key));
		}

		public bool DeleteScript(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) {
			return CustomScripts.RemoveAll(s => s.Matches(scriptType, codeType, name, ctrlId, l1Key, l2Key)) > 0;
		}
		#endregion

		#region Menus
		/// <summary>
		/// Adds a menu item. An id of -1 (or below 1) takes the next free id and a display order of
		/// -1 the next order. When the id is already used, replace = true replaces that item;
		/// otherwise the new item takes the next free id.
		/// </summary>
		public void AddMenu(int menuId, string menuText, int parentId, bool menuGroup, string menuSource, string menuExtUrl, int menuAnonymous, string menuSecurity, string menuUrl, bool menuCustomUrl, int menuLevel, bool menuShow, int menuDisplayOrder, string menuIconClass = "", bool replace = false) {
			// With ids 1, 2 and 5 present, AddMenu(2) gives the new item id 6, AddMenu(2, replace:
			// true) removes the old 2 and keeps id 2, and AddMenu(-1) also gives 6.
			AGPMenu existing = _Menus.Find(m => m.MenuId == menuId);
			if (existing != null && replace)
				_Menus.Remove(existing);
			else if (menuId < 1 || existing != null)
				menuId = NextMenuValue(m => m.MenuId);
			// Any negative display order, not only -1, takes the next order.
			if (menuDisplayOrder < 0)
				menuDisplayOrder = NextMenuValue(m => m.MenuDisplayOrder);
			AGPMenu menu = new AGPMenu();
			menu.MenuId = menuId;
			menu.MenuText = menuText ?? string.Empty;
			menu.MenuParentId = parentId;
			menu.MenuGroup = menuGroup;
			menu.MenuSource = menuSource ?? string.Empty;
			menu.MenuExtUrl = menuExtUrl ?? string.Empty;
			menu.MenuAnonymous = menuAnonymous;
			menu.MenuSecurity = menuSecurity ?? string.Empty;
			menu.MenuUrl = menuUrl ?? string.Empty;
			menu.MenuCustomUrl = menuCustomUrl;
			menu.MenuLevel = menuLevel;
			menu.MenuShow = menuShow;
			menu.MenuDisplayOrder = menuDisplayOrder;
			menu.MenuIconClass = menuIconClass ?? string.Empty;
			// The item always goes to the end of the list, so a replaced item moves from its old
			// position and the MenuItem indexes of later items shift.
			_Menus.Add(menu);
		}

		/// <summary>
		/// Starts from 0, so an empty list gives 1 and negative values never lower the result.
		/// </summary>
		int NextMenuValue(Func<AGPMenu, int> value) {
			int max = 0;
			foreach (AGPMenu m in _Menus)
				max = Math.Max(max, value(m));
			return max + 1;
		}

		// Removes the item; its children move up to its parent
		public void DeleteMenu(int menuId) {
			// With items 1 > 3 > 7, deleting 3 makes 1 the parent of 7. Only direct children are
			// moved, and their MenuLevel is left unchanged.
			AGPMenu menu = _Menus.Find(m => m.MenuId == menuId);
			if (menu == null)
				return;
			_Menus.Remove(menu);
			foreach (AGPMenu m in _Menus) {
				if (m.MenuParentId == menuId)
					m.MenuParentId = menu.MenuParentId;
			}
		}

		/// <summary>
		/// Indexes count from 1, as in ControlItem.
		/// </summary>
		public AGPMenu MenuItem(int index) {
			return (index >= 1 && index <= _Menus.Count) ? _Menus[index - 1] : null;
		}

		/// <summary>
		/// tableName is compared against each item's MenuUrl.
		/// </summary>
		public bool MenuHasTable(string menuSource, string tableName) {
			return GetMenuItemByTableName(menuSource, tableName) != null;
		}

		public AGPMenu GetMenuItemByTableName(string menuSource, string menuUrl) {
			// A null MenuSource on either side counts as "", while MenuUrl must match exactly.
			return _Menus.Find(m => (m.MenuSource ?? string.Empty) == (menuSource ?? string.Empty) && m.MenuUrl == menuUrl);
		}
		#endregion

		/// <summary>
		/// A project setting kept in Properties. Value is typed as Type says ("Boolean", "Integer",
		/// "Long", "Single", "Double", "String"); the project file keeps the list as JSON.
		/// </summary>
		public class AGProperty {
			public string Id { get; set; }
			public string Type { get; set; }
			/// <summary>
			/// Holds whatever the JSON gave until AGPSettings.Load converts it to the type named by
			/// Type.
			/// </summary>
			public object Value { get; set; }
		}
	}
}
