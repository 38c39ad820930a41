// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtChart {
		public AGPExtProperties ExtProperties { get; set; }
		public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();

	}
}
