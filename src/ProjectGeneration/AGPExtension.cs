using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// An extension (add-on) of the project, saved as an "Extension" element (Name, Template,
	/// XmlFile, flags as "1"/"0") with its attribute values for the project, the database, tables,
	/// charts and fields in the "Project" child (AGPExtProj).
	/// </summary>
	public class AGPExtension {
		[XmlAttribute] public string Name { get; set; } = string.Empty;
		[XmlAttribute] public string Template { get; set; } = string.Empty;
		[XmlAttribute] public string XmlFile { get; set; } = string.Empty;
		[XmlAttribute] public int Seq { get; set; }
		[XmlIgnore, JsonIgnore] public string Folder { get; set; } = string.Empty;
		[XmlIgnore] public bool Enabled { get; set; }
		[XmlIgnore] public bool IsViewTemplate { get; set; }
		[XmlIgnore] public bool IsEditTemplate { get; set; }
		[XmlAttribute("Enabled"), JsonIgnore] public string Enabled_Serialized { get { return AGPProject.Bit(Enabled); } set { Enabled = AGPProject.Bit(value); } }
		[XmlAttribute("IsViewTemplate"), JsonIgnore] public string IsViewTemplate_Serialized { get { return AGPProject.Bit(IsViewTemplate); } set { IsViewTemplate = AGPProject.Bit(value); } }
		[XmlAttribute("IsEditTemplate"), JsonIgnore] public string IsEditTemplate_Serialized { get { return AGPProject.Bit(IsEditTemplate); } set { IsEditTemplate = AGPProject.Bit(value); } }
		[XmlElement("Project")] public AGPExtProj PROJ { get; set; } = new AGPExtProj();

		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// One attribute value of an extension: Type is the type name of the add-on XML
		/// (Boolean, Integer, Long, Single, Double, String).
		/// </summary>
		public class AGExtProperty {
			public string Id { get; set; }
			public string Type { get; set; }
			public object Value { get; set; }
		}
	}
}
