using System;

namespace ProjectGeneration {
	// One entry of a generation list: a control item id, its output file and its flags
	public class AGControlItem {
		public string ItemId { get; set; } = string.Empty;
		public string ItemFn { get; set; } = string.Empty;
		public bool ItemGen { get; set; }
		public string ItemRemark { get; set; } = string.Empty;
		public string ItemDest { get; set; } = string.Empty;
		public bool ItemHasHeaderFooter { get; set; }
		public bool ItemSkipHeaderFooter { get; set; }
	}
}
