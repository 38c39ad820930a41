using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// The attribute list helpers shared by the extension objects (project, database, table,
	/// chart, field). An add-on XML declares the attributes of each level as
	/// &lt;Attribute name="..." type="Boolean|Integer|Long|Single|Double|String" default="..."/&gt;.
	/// </summary>
	public class AGPExtProperties {
		static readonly Common conv = new Common();

		/// <summary>
		/// Reads the Attribute nodes at xPath. Existing entries take the declared type (their value
		/// converted to it); missing ones are added with the default only when adding is true.
		/// </summary>
		public void Load(XmlNode root, string xPath, ref List<AGPExtension.AGExtProperty> props, bool adding) {
			foreach (XmlNode node in root.SelectNodes(xPath)) {
				string name = conv.GetNodeAtt(node, "name");
				if (String.IsNullOrEmpty(name))
					continue;
				string type = conv.GetNodeAtt(node, "type");
				if (String.IsNullOrEmpty(type))
					type = "String";
				AGPExtension.AGExtProperty p = props.Find(x => x.Id == name);
				if (p != null) {
					p.Type = type;
					p.Value = conv.cData2(p.Value, type);
				} else if (adding) {
					p = new AGPExtension.AGExtProperty();
					p.Id = name;
					p.Type = type;
					p.Value = conv.cData(conv.GetNodeAtt(node, "default"), type, false);
					props.Add(p);
				}
			}
		}

		// An existing entry keeps its type (the value is converted to it); a new one is typed by the value
		public void SetProperty(ref List<AGPExtension.AGExtProperty> props, string name, object value) {
			AGPExtension.AGExtProperty p = props.Find(x => x.Id == name);
			if (p == null) {
				p = new AGPExtension.AGExtProperty();
				p.Id = name;
				p.Type = value is bool ? "Boolean" : value is int ? "Integer" : value is long ? "Long" : value is float ? "Single" : value is double ? "Double" : "String";
				props.Add(p);
			}
			p.Value = conv.cData2(value, p.Type);
		}

		// Null when there is no such entry
		public object GetProperty(List<AGPExtension.AGExtProperty> props, string name) {
			AGPExtension.AGExtProperty p = props.Find(x => x.Id == name);
			return p?.Value;
		}

		public bool PropertyExists(List<AGPExtension.AGExtProperty> props, string name) {
			return props.Exists(x => x.Id == name);
		}

		// The JSON form of a list kept in the project file (see AGPProject.Properties)
		internal static XmlCDataSection Serialize(List<AGPExtension.AGExtProperty> props) {
			return new XmlDocument().CreateCDataSection(JsonConvert.SerializeObject(props));
		}

		// Adds the entries of the JSON form (after any read from old-style attributes), values typed again
		internal static void Deserialize(List<AGPExtension.AGExtProperty> props, XmlCDataSection data) {
			List<AGPExtension.AGExtProperty> list = JsonConvert.DeserializeObject<List<AGPExtension.AGExtProperty>>(data.Data);
			if (list == null)
				return;
			foreach (AGPExtension.AGExtProperty p in list)
				p.Value = conv.cData2(p.Value, p.Type);
			props.AddRange(list);
		}
	}

	// What every level of an extension's values holds: its attribute list, saved as CDATA JSON
	public class AGPExtItem {
		[XmlIgnore, JsonIgnore] public AGPExtProperties ExtProperties { get; } = new AGPExtProperties();
		[XmlIgnore] public List<AGPExtension.AGExtProperty> Properties = new List<AGPExtension.AGExtProperty>();
		[XmlElement("Properties"), JsonIgnore]
		public XmlCDataSection Properties_Serialized {
			get { return AGPExtProperties.Serialize(Properties); }
			set { AGPExtProperties.Deserialize(Properties, value); }
		}
	}
}
