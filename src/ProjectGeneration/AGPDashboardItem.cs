// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPDashboardItem {
		public string SourceTable { get; set; }
		public string SourceChart { get; set; }
		public string Type { get; set; }

	}
}
