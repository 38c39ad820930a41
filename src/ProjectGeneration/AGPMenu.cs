using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// A menu item, saved as a "Menu" element under the project root with the attribute names the
	/// menu readers use (MenuID, MenuParentID, flags as "1"/"0"). An item with no MenuSource and no
	/// custom URL points at the table named by MenuUrl; MenuParentId -1 is a root item.
	/// </summary>
	public class AGPMenu {
		[XmlAttribute("MenuID")] public int MenuId { get; set; }
		[XmlAttribute] public string MenuText { get; set; } = string.Empty;
		[XmlAttribute("MenuParentID")] public int MenuParentId { get; set; } = -1;
		[XmlAttribute] public string MenuSource { get; set; } = string.Empty;
		[XmlAttribute] public string MenuExtUrl { get; set; } = string.Empty;
		[XmlAttribute] public int MenuAnonymous { get; set; }
		[XmlAttribute] public string MenuSecurity { get; set; } = string.Empty;
		[XmlAttribute] public string MenuUrl { get; set; } = string.Empty;
		[XmlAttribute] public int MenuLevel { get; set; }
		[XmlAttribute] public int MenuDisplayOrder { get; set; }
		[XmlAttribute] public string MenuIconClass { get; set; } = string.Empty;
		[XmlIgnore] public bool MenuGroup { get; set; }
		[XmlIgnore] public bool MenuCustomUrl { get; set; }
		[XmlIgnore] public bool MenuShow { get; set; }
		[XmlAttribute("MenuGroup"), JsonIgnore] public string MenuGroup_Serialized { get { return AGPProject.Bit(MenuGroup); } set { MenuGroup = AGPProject.Bit(value); } }
		[XmlAttribute("MenuCustomUrl"), JsonIgnore] public string MenuCustomUrl_Serialized { get { return AGPProject.Bit(MenuCustomUrl); } set { MenuCustomUrl = AGPProject.Bit(value); } }
		[XmlAttribute("MenuShow"), JsonIgnore] public string MenuShow_Serialized { get { return AGPProject.Bit(MenuShow); } set { MenuShow = AGPProject.Bit(value); } }

		public override string ToString() {
			return MenuId + ":" + MenuText;
		}
	}
}
