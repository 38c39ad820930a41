using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	/// <summary>
	/// An item of a dashboard report: a table or a chart ("table"/"chart") of a source table.
	/// Written as a "DashboardItem" element under its "Table".
	/// </summary>
	public class AGPDashboardItem {
		[XmlAttribute] public string Type { get; set; } = "";
		[XmlAttribute] public string SourceTable { get; set; } = "";
		[XmlAttribute] public string SourceChart { get; set; } = "";
	}
}
