/*
 * Holds one table-like project object whose fields and charts sit in two lists, looked up by name
 * with a linear search. Each bool setting is XmlIgnore and reaches XML through a string twin that
 * converts with AGPProject.Bit, while JsonIgnore keeps the twins out of JSON so the bools are
 * written there directly. Adding a field or chart numbers it Count + 1, deleting renumbers
 * nothing, and SetFieldSeq renumbers on request. SetTblKey and ParseCustomSql fill TblKey and the
 * fields' source columns from data already on the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// A project table, view, custom view, link table or report with its fields and charts.
	/// Written as a "Table" element (settings as attributes, bool settings as "1"/"0") with
	/// "Field", "Chart" and "DashboardItem" children. TblKey holds the key fields, one a line
	/// (CRLF); TblGenList is a comma list of "id=flags". Seq numbers and Item(int) are 1-based.
	/// </summary>
	public class AGPTable {
		[XmlAttribute] public string TblName { get; set; } = "";
		[XmlAttribute] public string TblVar { get; set; } = "";
		[XmlAttribute] public string TblCaption { get; set; } = "";
		[XmlAttribute] public int TblSeq { get; set; }
		[XmlAttribute] public string TblType { get; set; } = "TABLE";
		[XmlAttribute] public string TblSchema { get; set; } = "";
		[XmlAttribute] public string TblKey { get; set; } = "";
		[XmlAttribute] public string TblSQL { get; set; } = "";
		[XmlAttribute] public string TblCustomSQL { get; set; } = "";
		[XmlAttribute] public string TblRptSrc { get; set; } = "";
		[XmlAttribute] public string TblReportType { get; set; } = "";
		[XmlAttribute] public string LinkDBID { get; set; } = "";
		[XmlAttribute] public string LinkTableName { get; set; } = "";
		[XmlIgnore] public bool TblLoaded { get; set; }
		[XmlIgnore] public bool TblGen { get; set; }
		[XmlIgnore] public bool TblUpdatable { get; set; }
		[XmlIgnore] public bool TblList { get; set; }
		[XmlIgnore] public bool TblView { get; set; }
		[XmlIgnore] public bool TblAddOpt { get; set; }
		[XmlIgnore] public bool TblEdit { get; set; }
		[XmlIgnore] public bool TblCopy { get; set; }
		[XmlIgnore] public bool TblDelete { get; set; }
		[XmlIgnore] public bool TblInlineEdit { get; set; }
		[XmlIgnore] public bool TblInlineCopy { get; set; }
		[XmlIgnore] public bool TblInlineDelete { get; set; }
		[XmlIgnore] public bool TblGridEdit { get; set; }
		[XmlIgnore] public bool TblMultiUpdate { get; set; }
		[XmlIgnore] public bool TblIsMaster { get; set; }
		[XmlIgnore] public bool TblIsDetail { get; set; }
		[XmlIgnore] public bool TblUserLevelPriv { get; set; }
		[XmlIgnore] public bool IncludeFiles { get; set; }
		[XmlAttribute] public int TblAnonymous { get; set; }
		[XmlAttribute] public string TblSecurity { get; set; } = "";
		[XmlAttribute] public string TblUserIDFld { get; set; } = "";
		[XmlAttribute] public string TblFilter { get; set; } = "";
		[XmlAttribute] public string TblPageCaptions { get; set; } = "";
		[XmlAttribute] public string TblGenList { get; set; } = "";
		[XmlAttribute] public string TblSysGenUnits { get; set; } = "";
		[XmlAttribute] public string TblSysGenOption { get; set; } = "";
		[XmlAttribute] public string TblUserGenOption { get; set; } = "";
		/// <summary>
		/// XmlSerializer reads and writes the "TblLoaded" attribute through this string property
		/// because the bool itself is XmlIgnore; every twin below works the same way.
		/// </summary>
		[XmlAttribute("TblLoaded"), JsonIgnore] public string TblLoaded_Serialized { get { return AGPProject.Bit(TblLoaded); } set { TblLoaded = AGPProject.Bit(value); } }
		[XmlAttribute("TblGen"), JsonIgnore] public string TblGen_Serialized { get { return AGPProject.Bit(TblGen); } set { TblGen = AGPProject.Bit(value); } }
		[XmlAttribute("TblUpdatable"), JsonIgnore] public string TblUpdatable_Serialized { get { return AGPProject.Bit(TblUpdatable); } set { TblUpdatable = AGPProject.Bit(value); } }
		[XmlAttribute("TblList"), JsonIgnore] public string TblList_Serialized { get { return AGPProject.Bit(TblList); } set { TblList = AGPProject.Bit(value); } }
		[XmlAttribute("TblView"), JsonIgnore] public string TblView_Serialized { get { return AGPProject.Bit(TblView); } set { TblView = AGPProject.Bit(value); } }
		[XmlAttribute("TblAddOpt"), JsonIgnore] public string TblAddOpt_Serialized { get { return AGPProject.Bit(TblAddOpt); } set { TblAddOpt = AGPProject.Bit(value); } }
		[XmlAttribute("TblEdit"), JsonIgnore] public string TblEdit_Serialized { get { return AGPProject.Bit(TblEdit); } set { TblEdit = AGPProject.Bit(value); } }
		[XmlAttribute("TblCopy"), JsonIgnore] public string TblCopy_Serialized { get { return AGPProject.Bit(TblCopy); } set { TblCopy = AGPProject.Bit(value); } }
		[XmlAttribute("TblDelete"), JsonIgnore] public string TblDelete_Serialized { get { return AGPProject.Bit(TblDelete); } set { TblDelete = AGPProject.Bit(value); } }
		[XmlAttribute("TblInlineEdit"), JsonIgnore] public string TblInlineEdit_Serialized { get { return AGPProject.Bit(TblInlineEdit); } set { TblInlineEdit = AGPProject.Bit(value); } }
		[XmlAttribute("TblInlineCopy"), JsonIgnore] public string TblInlineCopy_Serialized { get { return AGPProject.Bit(TblInlineCopy); } set { TblInlineCopy = AGPProject.Bit(value); } }
		[XmlAttribute("TblInlineDelete"), JsonIgnore] public string TblInlineDelete_Serialized { get { return AGPProject.Bit(TblInlineDelete); } set { TblInlineDelete = AGPProject.Bit(value); } }
		[XmlAttribute("TblGridEdit"), JsonIgnore] public string TblGridEdit_Serialized { get { return AGPProject.Bit(TblGridEdit); } set { TblGridEdit = AGPProject.Bit(value); } }
		[XmlAttribute("TblMultiUpdate"), JsonIgnore] public string TblMultiUpdate_Serialized { get { return AGPProject.Bit(TblMultiUpdate); } set { TblMultiUpdate = AGPProject.Bit(value); } }
		[XmlAttribute("TblIsMaster"), JsonIgnore] public string TblIsMaster_Serialized { get { return AGPProject.Bit(TblIsMaster); } set { TblIsMaster = AGPProject.Bit(value); } }
		[XmlAttribute("TblIsDetail"), JsonIgnore] public string TblIsDetail_Serialized { get { return AGPProject.Bit(TblIsDetail); } set { TblIsDetail = AGPProject.Bit(value); } }
		[XmlAttribute("TblUserLevelPriv"), JsonIgnore] public string TblUserLevelPriv_Serialized { get { return AGPProject.Bit(TblUserLevelPriv); } set { TblUserLevelPriv = AGPProject.Bit(value); } }
		[XmlAttribute("IncludeFiles"), JsonIgnore] public string IncludeFiles_Serialized { get { return AGPProject.Bit(IncludeFiles); } set { IncludeFiles = AGPProject.Bit(value); } }

		/// <summary>
		/// With no wrapper element, each item becomes a direct child of Table, and the setters let
		/// the serializer fill or replace the lists.
		/// </summary>
		[XmlElement("Field")] public List<AGPField> _Fields { get; set; } = new List<AGPField>();
		[XmlElement("Chart")] public List<AGPChart> _Charts { get; set; } = new List<AGPChart>();
		[XmlElement("DashboardItem")] public List<AGPDashboardItem> _DashboardItems { get; set; } = new List<AGPDashboardItem>();

		// Run-time state (not saved)
		[XmlIgnore] public AGControlItems ControlList { get; } = new AGControlItems();
		/// <summary>
		/// Unlike ControlList, this one is also kept out of JSON.
		/// </summary>
		[XmlIgnore, JsonIgnore] public AGControlItems _ControlList { get; } = new AGControlItems();
		[XmlIgnore, JsonIgnore] public string _TblGenList2 { get; set; } = "";
		[XmlIgnore, JsonIgnore] public bool TblSync { get; set; }
		[XmlIgnore, JsonIgnore] public string TblSyncMessage { get; set; } = "";
		[XmlIgnore, JsonIgnore] public string TblCustomError { get; set; } = "";
		/// <summary>
		/// Set only by SetFieldItem; null after a lookup that finds nothing.
		/// </summary>
		[XmlIgnore, JsonIgnore] public AGPField CurrentFieldItem { get; private set; }
		[XmlIgnore, JsonIgnore] public AGPChart CurrentChartItem { get; private set; }
		[XmlIgnore] public int FieldCount { get { return _Fields.Count; } }
		[XmlIgnore] public int ChartCount { get { return _Charts.Count; } }

		public bool FieldExist(string name) {
			return FieldItem(name) != null;
		}

		public AGPField FieldItem(string name) {
			// Exact, case-sensitive match; the first match wins, and the result is null when there
			// is none.
			return _Fields.Find(f => f.FldName == name);
		}

		// A new empty field at the end; false when the name is empty or taken
		public bool AddField(string name) {
			if (String.IsNullOrEmpty(name) || FieldExist(name)) return false;
			// With three fields the new one gets FldSeq 4, whatever FldSeq values the others
			// carry.
			_Fields.Add(new AGPField { FldName = name, FldSeq = _Fields.Count + 1 });
			return true;
		}

		public void ChangeField(string oldName, string newName) {
			AGPField f = FieldItem(oldName);
			// Nothing changes when oldName is missing or newName is taken, so renaming a field to
			// its own name is also a no-op.
			if (f != null && !FieldExist(newName)) f.FldName = newName;
		}

		public bool DeleteField(string name) {
			// Removes every field with that name; true when at least one went.
			return _Fields.RemoveAll(f => f.FldName == name) > 0;
		}

		public void SetFieldItem(string name) {
			CurrentFieldItem = FieldItem(name);
		}

		// Renumbers FldSeq in list order, starting at seq
		public void SetFieldSeq(int seq) {
			// SetFieldSeq(1) over three fields gives 1, 2, 3; DeleteField and AddField rely on
			// this to close gaps.
			foreach (AGPField f in _Fields) f.FldSeq = seq++;
		}

		public bool ChartExist(string name) {
			return ChartItem(name) != null;
		}

		public AGPChart ChartItem(string name) {
			return _Charts.Find(c => c.ChartName == name);
		}

		public AGPChart ChartSeq(int seq) {
			// Returns the first chart with that number, or null.
			return _Charts.Find(c => c.ChartSeq == seq);
		}

		// A new chart captioned with its name; false when the name is empty or taken
		public bool AddChart(string name) {
			if (String.IsNullOrEmpty(name) || ChartExist(name)) return false;
			// Numbered like AddField: the new chart gets Count + 1.
			_Charts.Add(new AGPChart { ChartName = name, ChartCaption = name, ChartSeq = _Charts.Count + 1 });
			return true;
		}

		public void SetChartItem(string name) {
			CurrentChartItem = ChartItem(name);
		}

		// Settings of a table just added: caption and the list/view/edit/add/delete pages
		public void LoadTableDefault() {
			// An existing caption is kept, but every page flag below is overwritten.
			if (String.IsNullOrEmpty(TblCaption)) TblCaption = TblName;
			TblList = true;
			TblView = true;
			TblEdit = true;
			TblAddOpt = true;
			TblCopy = true;
			TblDelete = true;
			TblInlineEdit = false;
			TblInlineCopy = false;
			TblInlineDelete = false;
			TblGridEdit = false;
			TblMultiUpdate = false;
			TblAnonymous = 0;
		}

		// TblKey from the fields marked as key, in field order (loaded tables only)
		public void SetTblKey() {
			// Key fields ID and Code give "ID\r\nCode", and no key fields give "". A table that is
			// not loaded keeps its TblKey.
			if (TblLoaded) TblKey = String.Join("\r\n", _Fields.Where(f => f.FldIsPrimaryKey).Select(f => f.FldName));
		}

		// Traces the fields of TblCustomSQL to their source columns: a select item that is a column
		// ("t.c", "c", "*" or "t.*", the table by name or alias in the FROM clause) gives the field
		// FldSourceName "table.column", FldSourceTable, FldSourceField and FldAlias (the field is
		// named otherwise than its column); any other item (an expression) gives none.
		public void ParseCustomSql() {
			// Group 1 is the select list up to the first "from" with whitespace around it, and
			// group 2 is the rest; Singleline lets both span lines.
			Match m = Regex.Match(TblCustomSQL ?? "", @"^\s*select\s+(?:distinct\s+)?(.*?)\s+from\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			if (!m.Success) return;
			// An identifier with an optional opening and closing backtick, double quote or
			// bracket; only the word characters are captured.
			string id = @"[`""\[]?(\w+)[`""\]]?";
			var tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string first = null;
			// "from " is prepended so the first table is also matched. Group 1 is a schema, group
			// 2 the table and group 3 an alias unless it is a listed keyword. For "orders o join
			// customers c on …", o maps to orders, c to customers, and first is orders.
			foreach (Match t in Regex.Matches("from " + m.Groups[2].Value, @"(?:\bfrom|\bjoin|,)\s+(?:" + id + @"\.)?" + id + @"(?:\s+(?:as\s+)?(?!(?:on|join|inner|left|right|full|cross|natural|where|group|order|having|limit|union)\b)(\w+))?", RegexOptions.IgnoreCase)) {
				string name = t.Groups[2].Value;
				first = first ?? name;
				// The table maps to itself so "orders.col" resolves as well as "o.col".
				tables[name] = name;
				if (t.Groups[3].Success) tables[t.Groups[3].Value] = name;
			}
			foreach (string item in SplitList(m.Groups[1].Value)) {
				// Group 1 is the qualifier, group 2 the column (absent for "*") and group 3 the
				// alias; an item such as "count(*)" fails and is skipped.
				Match c = Regex.Match(item.Trim(), @"^(?:" + id + @"\.)?(?:\*|" + id + @")(?:\s+(?:as\s+)?" + id + ")?$", RegexOptions.IgnoreCase);
				if (!c.Success) continue;
				// An unqualified item resolves only when the FROM clause names one distinct table;
				// with two tables it gets null and is skipped.
				string table = c.Groups[1].Success ? (tables.TryGetValue(c.Groups[1].Value, out string tn) ? tn : null) : (tables.Values.Distinct().Count() == 1 ? first : null);
				if (table == null) continue;
				// "o.cust_id AS cid" updates the field named cid. A star updates only the fields
				// that have no FldSourceName yet, so earlier explicit items win.
				IEnumerable<AGPField> flds = c.Groups[2].Success ? _Fields.Where(f => f.FldName == (c.Groups[3].Success ? c.Groups[3].Value : c.Groups[2].Value)) : _Fields.Where(f => String.IsNullOrEmpty(f.FldSourceName));
				foreach (AGPField f in flds.ToList()) {
					// For a star the column is the field's own name, so FldAlias comes out false.
					string col = c.Groups[2].Success ? c.Groups[2].Value : f.FldName;
					f.FldSourceTable = table;
					f.FldSourceField = col;
					f.FldSourceName = table + "." + col;
					f.FldAlias = col != f.FldName;
				}
			}
		}

		// Splits a select list at the commas outside parentheses and quotes
		static List<string> SplitList(string s) {
			var list = new List<string>();
			int depth = 0, start = 0;
			char quote = '\0';
			for (int i = 0; i < s.Length; i++) {
				char ch = s[i];
				// Inside a quote only the matching quote ends it, so commas and parentheses there
				// are ignored.
				if (quote != '\0') { if (ch == quote) quote = '\0'; }
				else if (ch == '\'' || ch == '"' || ch == '`') quote = ch;
				else if (ch == '(') depth++;
				else if (ch == ')') depth--;
				else if (ch == ',' && depth == 0) { list.Add(s.Substring(start, i - start)); start = i + 1; }
			}
			// The last piece is always added, so "a, f(b, c), 'x,y'" gives three untrimmed items
			// and an empty string gives one empty item.
			list.Add(s.Substring(start));
			return list;
		}
	}
}
