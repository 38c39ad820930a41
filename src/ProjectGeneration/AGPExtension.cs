// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtension {
		public string Name { get; set; }
		public string Template { get; set; }
		public string XmlFile { get; set; }
		public string Folder { get; set; }
		public bool Enabled { get; set; }
		public bool IsViewTemplate { get; set; }
		public bool IsEditTemplate { get; set; }
		public int Seq { get; set; }
		public AGPExtProj PROJ { get; set; }
		public class AGExtProperty {
			public string Id { get; set; }
		}
	}
}
