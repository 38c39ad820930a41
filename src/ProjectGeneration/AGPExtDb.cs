// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtDb {
		public AGPExtProperties ExtProperties { get; set; }
		public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		public List<AGPExtTable> _Tables { get; set; } = new List<AGPExtTable>();
		public bool AddTable(string p0) { throw new NotImplementedException(); }
		public bool TableExist(string p0) { throw new NotImplementedException(); }
		public AGPExtTable TableItem(string p0) { throw new NotImplementedException(); }

	}
}
