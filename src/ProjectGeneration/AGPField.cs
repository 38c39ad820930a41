/*
 * Holds one table field's schema and generation settings and maps them to and from a "Field"
 * element. Each bool setting is XmlIgnore'd and paired with a string twin that carries the XML
 * attribute of the same name through AGPProject.Bit, so code works with bools while the file holds
 * text. Settings with no property of their own sit in a private dictionary, which the
 * XmlAnyAttribute property writes as extra attributes and refills on read. GetV and SetV reach
 * properties by name through reflection and fall back to that dictionary. LoadFldDefault derives
 * page and search flags from the schema flags, so FldSupport, FldAutoIncrement, FldIsCustom,
 * FldTagValues and FldType should be filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// A field of a project table: its schema (filled by AGPDatabase from the database: type code
	/// GlobalData.EWFieldType, native type, size, ADO-style attributes, nullability, keys) and its
	/// generation settings. Written as a "Field" element, bool settings as "1"/"0". Settings
	/// without a property of their own (FldParentSelect and the like) live in a bag read and
	/// written by GetV/SetV and kept as extra attributes.
	/// </summary>
	public class AGPField {
		[XmlAttribute] public string FldName { get; set; } = "";
		[XmlAttribute] public string FldVar { get; set; } = "";
		[XmlAttribute] public string FldCaption { get; set; } = "";
		[XmlAttribute] public int FldSeq { get; set; }
		/// <summary>
		/// Type code compared with GlobalData.EWFieldType constants and mapped to a type group by
		/// AGPVars.GetFieldType in LoadFldDataTypeDefault.
		/// </summary>
		[XmlAttribute] public int FldType { get; set; }
		[XmlAttribute] public string FldTypeName { get; set; } = "";
		[XmlAttribute] public int NativeDataType { get; set; }
		[XmlAttribute] public long FldAttribute { get; set; }
		[XmlAttribute] public int FldSize { get; set; }
		/// <summary>
		/// Bool settings are not written directly; their "_Serialized" twins below write them under
		/// the same attribute names.
		/// </summary>
		[XmlIgnore] public bool FldReq { get; set; }
		[XmlIgnore] public bool FldZeroLen { get; set; }
		[XmlIgnore] public bool FldUniqueIdx { get; set; }
		[XmlIgnore] public bool FldAutoIncrement { get; set; }
		[XmlIgnore] public bool FldIsPrimaryKey { get; set; }
		[XmlIgnore] public bool FldSupport { get; set; }
		[XmlIgnore] public bool FldGenerate { get; set; }
		[XmlIgnore] public bool FldIsCustom { get; set; }
		[XmlAttribute] public string FldSQL { get; set; } = "";
		[XmlIgnore] public bool FldAlias { get; set; }
		[XmlAttribute] public string FldSourceName { get; set; } = "";
		[XmlAttribute] public string FldSourceTable { get; set; } = "";
		[XmlAttribute] public string FldSourceField { get; set; } = "";
		[XmlAttribute] public string FldQuoteS { get; set; } = "";
		[XmlAttribute] public string FldQuoteE { get; set; } = "";
		[XmlAttribute] public string FldDbDefault { get; set; } = "";
		[XmlAttribute] public string FldDefault { get; set; } = "";
		[XmlAttribute] public string FldTagValues { get; set; } = "";
		[XmlAttribute] public string FldHtmlTag { get; set; } = "";
		[XmlAttribute] public string FldSelectType { get; set; } = "";
		[XmlIgnore] public bool FldSelectMultiple { get; set; }
		[XmlIgnore] public bool FldSelectAllowAdd { get; set; }
		[XmlAttribute] public string FldTagLnkTbl { get; set; } = "";
		[XmlAttribute] public string FldTagLnkFld { get; set; } = "";
		[XmlAttribute] public string FldTagLnkDisplay { get; set; } = "";
		[XmlAttribute] public string FldTagLnkDisp2 { get; set; } = "";
		[XmlAttribute] public string FldTagLnkDisp3 { get; set; } = "";
		[XmlAttribute] public string FldTagLnkDisp4 { get; set; } = "";
		[XmlAttribute] public string FldTagLnkOrderBy { get; set; } = "";
		[XmlAttribute] public string FldSelectFilterFld { get; set; } = "";
		[XmlIgnore] public bool FldVirtualLookup { get; set; }
		[XmlIgnore] public bool FldAutoFill { get; set; }
		[XmlAttribute] public string FldAutoFillSourceFields { get; set; } = "";
		[XmlAttribute] public string FldAutoFillTargetFields { get; set; } = "";
		[XmlIgnore] public bool FldView { get; set; }
		[XmlIgnore] public bool FldEdit { get; set; }
		[XmlIgnore] public bool FldAdd { get; set; }
		[XmlIgnore] public bool FldAddOpt { get; set; }
		[XmlIgnore] public bool FldRegister { get; set; }
		[XmlIgnore] public bool FldMultiUpdate { get; set; }
		[XmlIgnore] public bool FldSearch { get; set; }
		[XmlIgnore] public bool FldBasicSearch { get; set; }
		[XmlIgnore] public bool FldExtendedBasicSearch { get; set; }
		[XmlAttribute] public string FldSrchOpr { get; set; } = "";
		[XmlAttribute] public string FldSrchOpr2 { get; set; } = "";
		[XmlAttribute] public string FldDateSearch { get; set; } = "";
		[XmlAttribute] public string FldOrder { get; set; } = "";
		[XmlAttribute] public string FldParm { get; set; } = "";
		[XmlAttribute] public string FldViewTemplate { get; set; } = "";
		[XmlAttribute] public string FldEditTemplate { get; set; } = "";
		[XmlAttribute] public string FileNameFld { get; set; } = "";
		[XmlAttribute] public string FileTypeFld { get; set; } = "";
		[XmlAttribute] public string FileSizeFld { get; set; } = "";
		[XmlAttribute] public string ImageWidthFld { get; set; } = "";
		[XmlAttribute] public string ImageHeightFld { get; set; } = "";
		[XmlAttribute] public string FldHrefFld { get; set; } = "";
		[XmlAttribute] public string FldTooltipFld { get; set; } = "";
		/// <summary>
		/// JsonIgnore keeps these string twins out of JSON; Newtonsoft does not honour XmlIgnore,
		/// so JSON carries the bools themselves instead.
		/// </summary>
		[XmlAttribute("FldReq"), JsonIgnore] public string FldReq_Serialized { get { return AGPProject.Bit(FldReq); } set { FldReq = AGPProject.Bit(value); } }
		[XmlAttribute("FldZeroLen"), JsonIgnore] public string FldZeroLen_Serialized { get { return AGPProject.Bit(FldZeroLen); } set { FldZeroLen = AGPProject.Bit(value); } }
		[XmlAttribute("FldUniqueIdx"), JsonIgnore] public string FldUniqueIdx_Serialized { get { return AGPProject.Bit(FldUniqueIdx); } set { FldUniqueIdx = AGPProject.Bit(value); } }
		[XmlAttribute("FldAutoIncrement"), JsonIgnore] public string FldAutoIncrement_Serialized { get { return AGPProject.Bit(FldAutoIncrement); } set { FldAutoIncrement = AGPProject.Bit(value); } }
		[XmlAttribute("FldIsPrimaryKey"), JsonIgnore] public string FldIsPrimaryKey_Serialized { get { return AGPProject.Bit(FldIsPrimaryKey); } set { FldIsPrimaryKey = AGPProject.Bit(value); } }
		[XmlAttribute("FldSupport"), JsonIgnore] public string FldSupport_Serialized { get { return AGPProject.Bit(FldSupport); } set { FldSupport = AGPProject.Bit(value); } }
		[XmlAttribute("FldGenerate"), JsonIgnore] public string FldGenerate_Serialized { get { return AGPProject.Bit(FldGenerate); } set { FldGenerate = AGPProject.Bit(value); } }
		[XmlAttribute("FldIsCustom"), JsonIgnore] public string FldIsCustom_Serialized { get { return AGPProject.Bit(FldIsCustom); } set { FldIsCustom = AGPProject.Bit(value); } }
		[XmlAttribute("FldAlias"), JsonIgnore] public string FldAlias_Serialized { get { return AGPProject.Bit(FldAlias); } set { FldAlias = AGPProject.Bit(value); } }
		[XmlAttribute("FldSelectMultiple"), JsonIgnore] public string FldSelectMultiple_Serialized { get { return AGPProject.Bit(FldSelectMultiple); } set { FldSelectMultiple = AGPProject.Bit(value); } }
		[XmlAttribute("FldSelectAllowAdd"), JsonIgnore] public string FldSelectAllowAdd_Serialized { get { return AGPProject.Bit(FldSelectAllowAdd); } set { FldSelectAllowAdd = AGPProject.Bit(value); } }
		[XmlAttribute("FldVirtualLookup"), JsonIgnore] public string FldVirtualLookup_Serialized { get { return AGPProject.Bit(FldVirtualLookup); } set { FldVirtualLookup = AGPProject.Bit(value); } }
		[XmlAttribute("FldAutoFill"), JsonIgnore] public string FldAutoFill_Serialized { get { return AGPProject.Bit(FldAutoFill); } set { FldAutoFill = AGPProject.Bit(value); } }
		[XmlAttribute("FldView"), JsonIgnore] public string FldView_Serialized { get { return AGPProject.Bit(FldView); } set { FldView = AGPProject.Bit(value); } }
		[XmlAttribute("FldEdit"), JsonIgnore] public string FldEdit_Serialized { get { return AGPProject.Bit(FldEdit); } set { FldEdit = AGPProject.Bit(value); } }
		[XmlAttribute("FldAdd"), JsonIgnore] public string FldAdd_Serialized { get { return AGPProject.Bit(FldAdd); } set { FldAdd = AGPProject.Bit(value); } }
		[XmlAttribute("FldAddOpt"), JsonIgnore] public string FldAddOpt_Serialized { get { return AGPProject.Bit(FldAddOpt); } set { FldAddOpt = AGPProject.Bit(value); } }
		[XmlAttribute("FldRegister"), JsonIgnore] public string FldRegister_Serialized { get { return AGPProject.Bit(FldRegister); } set { FldRegister = AGPProject.Bit(value); } }
		[XmlAttribute("FldMultiUpdate"), JsonIgnore] public string FldMultiUpdate_Serialized { get { return AGPProject.Bit(FldMultiUpdate); } set { FldMultiUpdate = AGPProject.Bit(value); } }
		[XmlAttribute("FldSearch"), JsonIgnore] public string FldSearch_Serialized { get { return AGPProject.Bit(FldSearch); } set { FldSearch = AGPProject.Bit(value); } }
		[XmlAttribute("FldBasicSearch"), JsonIgnore] public string FldBasicSearch_Serialized { get { return AGPProject.Bit(FldBasicSearch); } set { FldBasicSearch = AGPProject.Bit(value); } }
		[XmlAttribute("FldExtendedBasicSearch"), JsonIgnore] public string FldExtendedBasicSearch_Serialized { get { return AGPProject.Bit(FldExtendedBasicSearch); } set { FldExtendedBasicSearch = AGPProject.Bit(value); } }

		/// <summary>
		/// Kept only in memory: ignored by both the XML and the JSON serializer.
		/// </summary>
		[XmlIgnore, JsonIgnore] public bool FldSync { get; set; }
		[XmlIgnore, JsonIgnore] public string FldSyncMessage { get; set; } = "";

		// Settings without a property, saved as extra attributes of the element
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		/// <summary>
		/// On read, the XmlSerializer hands every attribute not bound to a property to this setter;
		/// on write, the getter's attributes are added to the element.
		/// </summary>
		[XmlAnyAttribute, JsonIgnore]
		public XmlAttribute[] Values_Serialized {
			get {
				// A throwaway document used only to create the attribute nodes.
				XmlDocument doc = new XmlDocument();
				// One attribute per bag entry, named by its key, with the stored text as value.
				return values.Select(kv => { XmlAttribute a = doc.CreateAttribute(kv.Key); a.Value = kv.Value; return a; }).ToArray();
			}
			set {
				// Cleared first so a reused object keeps no entries from an earlier read; a
				// repeated name keeps its last value.
				values.Clear();
				if (value != null) foreach (XmlAttribute a in value) values[a.Name] = a.Value;
			}
		}

		// A property by name, else a setting of the bag ("" when unknown)
		public object GetV(string name) {
			// Public, case-sensitive lookup: "fldname" misses FldName and falls to the bag, and
			// the "_Serialized" twins are reachable too. A null name throws ArgumentNullException.
			var p = GetType().GetProperty(name);
			// Returns the typed value boxed (for example a bool for "FldReq"), whereas bag
			// settings always come back as strings.
			if (p != null) return p.GetValue(this, null);
			return values.TryGetValue(name, out string v) ? v : "";
		}

		// False when the property rejects the value
		public bool SetV(string name, object value) {
			var p = GetType().GetProperty(name);
			if (p == null) {
				// Unknown names always succeed: the value is stored as text, so true is kept as
				// "True" rather than "1", and null becomes "".
				values[name] = Convert.ToString(value);
				return true;
			}
			try {
				// Convert.ChangeType does the conversion: SetV("FldSize", "12") stores 12, but
				// SetV("FldReq", "1") fails because "1" does not parse as a bool;
				// SetV("FldReq_Serialized", "1") goes through the string twin instead. A null
				// value for an int or bool property also fails.
				p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
				return true;
			} catch (Exception) {
				// Any conversion or setter exception is swallowed and the property keeps its old
				// value.
				return false;
			}
		}

		// Defaults of a field just read from the database: caption, generation and page flags (an
		// auto-increment or custom field is not entered), then the data type defaults
		public void LoadFldDefault() {
			// Falls back to the name only when empty, so a caption already set survives a reload.
			if (String.IsNullOrEmpty(FldCaption)) FldCaption = FldName;
			// Fields the generator does not support start out not generated.
			FldGenerate = FldSupport;
			FldView = true;
			// Example: an auto-increment key gets FldEdit false, so FldAdd, FldAddOpt and
			// FldRegister follow it to false, while FldView and FldSearch stay true.
			FldEdit = !FldAutoIncrement && !FldIsCustom;
			FldAdd = FldEdit;
			FldAddOpt = FldAdd;
			FldRegister = FldAdd;
			FldMultiUpdate = false;
			FldSearch = true;
			// "Values" matches the SELECT tag that LoadFldDataTypeDefault picks for fields with
			// tag values.
			FldSelectType = String.IsNullOrEmpty(FldTagValues) ? "" : "Values";
			// Runs last and can also be called alone when only the type changes, leaving the page
			// flags as set.
			LoadFldDataTypeDefault();
		}

		// Settings that follow the type group (AGPVars.GetFieldType): input tag, search operator,
		// basic search and multiple select only for strings
		public void LoadFldDataTypeDefault() {
			// Group 3 is the string group here; 4 and 5 only decide the CHECKBOX and FILE tags
			// below.
			int group = AGPVars.GetFieldType(FldType);
			// Order matters: auto-increment or custom wins over tag values, and tag values over
			// the type group, so an auto-increment field with tag values still gets "NO".
			if (FldAutoIncrement || FldIsCustom) FldHtmlTag = "NO";
			else if (!String.IsNullOrEmpty(FldTagValues)) FldHtmlTag = "SELECT";
			else if (group == 4) FldHtmlTag = "CHECKBOX";
			else if (group == 5) FldHtmlTag = "FILE";
			else if (FldType == GlobalData.EWFieldType.longvarchar || FldType == GlobalData.EWFieldType.longvarwchar) FldHtmlTag = "TEXTAREA";
			else FldHtmlTag = "TEXT";
			// LIKE only for group 3, "=" for every other group; the second operator is always
			// cleared.
			FldSrchOpr = group == 3 ? "LIKE" : "=";
			FldSrchOpr2 = "";
			FldBasicSearch = group == 3;
			FldExtendedBasicSearch = false;
			// Multiple select is switched off outside group 3 but never switched on here.
			if (group != 3) FldSelectMultiple = false;
		}
	}
}
