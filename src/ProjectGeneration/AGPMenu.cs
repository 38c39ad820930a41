// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPMenu {
		public int MenuId { get; set; }
		public int MenuParentId { get; set; }
		public string MenuSource { get; set; }
		public string MenuUrl { get; set; }
		public bool MenuCustomUrl { get; set; }
		public string MenuExtUrl { get; set; }
		public int MenuAnonymous { get; set; }
		public string MenuSecurity { get; set; }
		public bool MenuShow { get; set; }
		public string MenuIconClass { get; set; }

	}
}
