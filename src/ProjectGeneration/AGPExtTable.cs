using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// An extension's attribute values for one table, with its charts and fields
	public class AGPExtTable : AGPExtItem {
		[XmlAttribute] public string TblName { get; set; } = string.Empty;
		[XmlElement("Chart")] public List<AGPExtChart> _Charts { get; set; } = new List<AGPExtChart>();
		[XmlElement("Field")] public List<AGPExtField> _Fields { get; set; } = new List<AGPExtField>();

		// True when the chart is there afterwards (added or already present)
		public bool AddChart(string name) {
			if (String.IsNullOrEmpty(name))
				return false;
			if (!ChartExist(name)) {
				AGPExtChart c = new AGPExtChart();
				c.ChartName = name;
				_Charts.Add(c);
			}
			return true;
		}

		public bool ChartExist(string name) {
			return ChartItem(name) != null;
		}

		public AGPExtChart ChartItem(string name) {
			return _Charts.Find(x => x.ChartName == name);
		}

		// True when the field is there afterwards (added or already present)
		public bool AddField(string name) {
			if (String.IsNullOrEmpty(name))
				return false;
			if (!FieldExist(name)) {
				AGPExtField f = new AGPExtField();
				f.FldName = name;
				_Fields.Add(f);
			}
			return true;
		}

		public bool FieldExist(string name) {
			return FieldItem(name) != null;
		}

		public AGPExtField FieldItem(string name) {
			return _Fields.Find(x => x.FldName == name);
		}
	}
}
