using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// An extension's project-level attribute values, with its database part
	public class AGPExtProj : AGPExtItem {
		[XmlElement("Database")] public AGPExtDb DB { get; set; } = new AGPExtDb();
	}
}
