// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPSession {
		public string SessAction { get; set; }
		public string SessCond { get; set; }
		public string SessExt { get; set; }
		public string SessIFile { get; set; }
		public string SessLocType { get; set; }
		public string SessLocation { get; set; }
		public string SessType { get; set; }
		public string SessValue { get; set; }

	}
}
