// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPRelation {
		public string MasterField { get; set; }
		public string DetailField { get; set; }

	}
}
