using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// An extension's attribute values for one chart, saved as a "Chart" element
	public class AGPExtChart : AGPExtItem {
		[XmlAttribute] public string ChartName { get; set; } = string.Empty;
	}
}
