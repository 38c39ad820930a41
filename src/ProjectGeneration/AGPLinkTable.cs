// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPLinkTable {
		public string TableName { get; set; }
		public string ProjectTableName { get; set; }

	}
}
