using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ProjectGeneration {
	/// <summary>
	/// The types and default values of the project settings, from the settings file of the install
	/// folder (registry value Settings\General\settings, default "settings.xml"):
	///   &lt;ew-setting&gt;&lt;section id="Project"&gt;&lt;setting id="X" type="Boolean" value="0"/&gt;...&lt;/section&gt;&lt;/ew-setting&gt;
	/// Sections are categories ("Project", "Theme"). The file is read once per project.
	/// </summary>
	public class AGPSettings {
		static readonly Common conv = new Common();
		List<XmlElement> settings;

		List<XmlElement> Items {
			get {
				if (settings == null) {
					settings = new List<XmlElement>();
					string file = RegDefault("settings");
					if (File.Exists(file)) {
						XmlDocument doc = new XmlDocument();
						doc.Load(file);
						foreach (XmlNode n in doc.SelectNodes("/ew-setting/section/setting"))
							settings.Add((XmlElement)n);
					}
				}
				return settings;
			}
		}

		// An install file named by the registry (Common.LoadRegDefault) outside a generator
		internal static string RegDefault(string key) {
			Common c = new Common();
			c.reg_Section_Settings_General = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\General";
			return c.LoadRegDefault(key);
		}

		XmlElement Setting(string category, string name) {
			return Items.Find(e => e.GetAttribute("id") == name && ((XmlElement)e.ParentNode).GetAttribute("id") == category);
		}

		// The type name of a setting, "" when the category has no such setting
		public string LoadSettingType(string category, string name) {
			XmlElement e = Setting(category, name);
			return e == null ? string.Empty : e.GetAttribute("type");
		}

		// The default value of a setting, "" when the category has no such setting
		public string LoadSettingValue(string category, string name) {
			XmlElement e = Setting(category, name);
			return e == null ? string.Empty : e.GetAttribute("value");
		}

		/// <summary>
		/// Types the loaded project properties: each takes the type of its setting (category
		/// "Theme" for ids starting with "theme", else "Project"; "Color" counts as "String"), or
		/// keeps its own, and its value is converted to that type.
		/// </summary>
		public void Load(ref List<AGPProject.AGProperty> props) {
			foreach (AGPProject.AGProperty p in props) {
				string category = !String.IsNullOrEmpty(p.Id) && p.Id.ToLowerInvariant().StartsWith("theme") ? "Theme" : "Project";
				string type = LoadSettingType(category, p.Id);
				if (type == "Color")
					type = "String";
				if (!String.IsNullOrEmpty(type))
					p.Type = type;
				p.Value = conv.cData2(p.Value, p.Type);
			}
		}
	}
}
