using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	// An extension's project-level attribute values, with its database part
	public class AGPExtProj {
		[XmlIgnore, JsonIgnore] public AGPExtProperties ExtProperties { get; } = new AGPExtProperties();
		[XmlIgnore] public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		[XmlElement("Properties"), JsonIgnore]
		public XmlCDataSection Properties_Serialized {
			get { return AGPExtProperties.Serialize(Properties); }
			set { AGPExtProperties.Deserialize(Properties, value); }
		}
		[XmlElement("Database")] public AGPExtDb DB { get; set; } = new AGPExtDb();
	}
}
