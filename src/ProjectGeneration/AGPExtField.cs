using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// An extension's attribute values for one field, saved as a "Field" element
	public class AGPExtField : AGPExtItem {
		[XmlAttribute] public string FldName { get; set; } = string.Empty;
	}
}
