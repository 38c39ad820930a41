using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// An extension's database-level attribute values, with its tables
	public class AGPExtDb : AGPExtItem {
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
