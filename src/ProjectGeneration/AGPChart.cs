// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPChart {
		public string ChartName { get; set; }
		public string ChartVar { get; set; }
		public int ChartSeq { get; set; }
		public string ChartGenList { get; set; }
		public string _ChartGenList2 { get; set; }
		public bool ShowChart { get; set; }
		public AGControlItems ControlList { get; set; }

	}
}
