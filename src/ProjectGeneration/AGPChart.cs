/*
 * Holds one chart's settings as XML attributes, while ShowChart is written through its string twin
 * ShowChart_Serialized, converted by AGPProject.Bit and kept out of JSON.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// A chart of a project table, written as a "Chart" element under its "Table".
	/// </summary>
	public class AGPChart {
		[XmlAttribute] public string ChartName { get; set; } = "";
		[XmlAttribute] public string ChartVar { get; set; } = "";
		[XmlAttribute] public string ChartCaption { get; set; } = "";
		[XmlAttribute] public int ChartSeq { get; set; }
		[XmlAttribute] public string ChartGenList { get; set; } = "";
		/// <summary>
		/// Defaults to true, so a Chart element without a ShowChart attribute leaves the chart
		/// shown.
		/// </summary>
		[XmlIgnore] public bool ShowChart { get; set; } = true;
		[XmlAttribute("ShowChart"), JsonIgnore] public string ShowChart_Serialized { get { return AGPProject.Bit(ShowChart); } set { ShowChart = AGPProject.Bit(value); } }
		[XmlIgnore, JsonIgnore] public string _ChartGenList2 { get; set; } = "";
		[XmlIgnore] public AGControlItems ControlList { get; } = new AGControlItems();
	}
}
