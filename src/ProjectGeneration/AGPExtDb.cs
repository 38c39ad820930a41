using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	// An extension's database-level attribute values, with its tables
	public class AGPExtDb {
		[XmlIgnore, JsonIgnore] public AGPExtProperties ExtProperties { get; } = new AGPExtProperties();
		[XmlIgnore] public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		[XmlElement("Properties"), JsonIgnore]
		public XmlCDataSection Properties_Serialized {
			get { return AGPExtProperties.Serialize(Properties); }
			set { AGPExtProperties.Deserialize(Properties, value); }
		}
		[XmlElement("Table")] public List<AGPExtTable> _Tables { get; set; } = new List<AGPExtTable>();

		// True when the table is there afterwards (added or already present)
		public bool AddTable(string name) {
			if (String.IsNullOrEmpty(name))
				return false;
			if (!TableExist(name)) {
				AGPExtTable t = new AGPExtTable();
				t.TblName = name;
				_Tables.Add(t);
			}
			return true;
		}

		public bool TableExist(string name) {
			return TableItem(name) != null;
		}

		public AGPExtTable TableItem(string name) {
			return _Tables.Find(x => x.TblName == name);
		}
	}
}
