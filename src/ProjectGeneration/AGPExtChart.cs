using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	// An extension's attribute values for one chart, saved as a "Chart" element
	public class AGPExtChart {
		[XmlAttribute] public string ChartName { get; set; } = string.Empty;
		[XmlIgnore, JsonIgnore] public AGPExtProperties ExtProperties { get; } = new AGPExtProperties();
		[XmlIgnore] public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		[XmlElement("Properties"), JsonIgnore]
		public XmlCDataSection Properties_Serialized {
			get { return AGPExtProperties.Serialize(Properties); }
			set { AGPExtProperties.Deserialize(Properties, value); }
		}

	}
}
