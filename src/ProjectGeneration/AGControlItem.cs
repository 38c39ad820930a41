// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGControlItem {
		public string ItemId { get; set; }
		public string ItemFn { get; set; }
		public bool ItemGen { get; set; }
		public string ItemRemark { get; set; }
		public string ItemDest { get; set; }
		public bool ItemHasHeaderFooter { get; set; }
		public bool ItemSkipHeaderFooter { get; set; }

	}
}
