using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	// One pair of linked fields of a master/detail relationship
	public class AGPRelation {
		[XmlAttribute] public string MasterField { get; set; } = string.Empty;
		[XmlAttribute] public string DetailField { get; set; } = string.Empty;
	}
}
