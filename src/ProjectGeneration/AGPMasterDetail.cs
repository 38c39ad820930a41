/*
 * Records a master/detail link between two tables, named by MasterTable and DetailTable, and the
 * field pairs that join them. The three flags are bools paired with string twins through
 * AGPProject.Bit, as in the other project objects. AddRelation and DeleteRelation edit Relations
 * by matching a pair on both field names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// A master/detail pair of tables with its field relations, saved as a "MasterDetail" element
	/// with "Relation" children.
	/// </summary>
	public class AGPMasterDetail {
		[XmlAttribute] public string MasterTable { get; set; } = string.Empty;
		[XmlAttribute] public string DetailTable { get; set; } = string.Empty;
		[XmlAttribute] public int Seq { get; set; }
		/// <summary>
		/// Written through the "_Serialized" twins below; JSON carries the bools themselves.
		/// </summary>
		[XmlIgnore] public bool CascadeDelete { get; set; }
		[XmlIgnore] public bool CascadeUpdate { get; set; }
		[XmlIgnore] public bool EnforceReferentialIntegrity { get; set; }
		[XmlAttribute("CascadeDelete"), JsonIgnore] public string CascadeDelete_Serialized { get { return AGPProject.Bit(CascadeDelete); } set { CascadeDelete = AGPProject.Bit(value); } }
		[XmlAttribute("CascadeUpdate"), JsonIgnore] public string CascadeUpdate_Serialized { get { return AGPProject.Bit(CascadeUpdate); } set { CascadeUpdate = AGPProject.Bit(value); } }
		[XmlAttribute("EnforceReferentialIntegrity"), JsonIgnore] public string EnforceReferentialIntegrity_Serialized { get { return AGPProject.Bit(EnforceReferentialIntegrity); } set { EnforceReferentialIntegrity = AGPProject.Bit(value); } }
		[XmlElement("Relation")] public List<AGPRelation> Relations { get; set; } = new List<AGPRelation>();

		// A pair already present is not added twice
		public void AddRelation(string masterField, string detailField) {
			// Pairs match on both names with case-sensitive string equality, so ("ID", "id") and
			// ("id", "id") are different pairs.
			if (Relations.Exists(r => r.MasterField == masterField && r.DetailField == detailField))
				return;
			AGPRelation rel = new AGPRelation();
			rel.MasterField = masterField;
			rel.DetailField = detailField;
			Relations.Add(rel);
		}

		public void DeleteRelation(string masterField, string detailField) {
			// Removes every matching pair, including duplicates read from the file; does nothing
			// when there is no match.
			Relations.RemoveAll(r => r.MasterField == masterField && r.DetailField == detailField);
		}
	}
}
