// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtTable {
		public AGPExtProperties ExtProperties { get; set; }
		public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		public List<AGPExtField> _Fields { get; set; } = new List<AGPExtField>();
		public bool AddChart(string p0) { throw new NotImplementedException(); }
		public bool AddField(string p0) { throw new NotImplementedException(); }
		public bool ChartExist(string p0) { throw new NotImplementedException(); }
		public AGPExtChart ChartItem(string p0) { throw new NotImplementedException(); }
		public bool FieldExist(string p0) { throw new NotImplementedException(); }
		public AGPExtField FieldItem(string p0) { throw new NotImplementedException(); }

	}
}
