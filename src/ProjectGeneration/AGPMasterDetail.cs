// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPMasterDetail {
		public string MasterTable { get; set; }
		public string DetailTable { get; set; }
		public bool CascadeDelete { get; set; }
		public bool CascadeUpdate { get; set; }
		public bool EnforceReferentialIntegrity { get; set; }
		public List<AGPRelation> Relations { get; set; } = new List<AGPRelation>();
		public int Seq { get; set; }
		public void AddRelation(string masterField, string detailField) { throw new NotImplementedException(); }
		public void DeleteRelation(string masterField, string detailField) { throw new NotImplementedException(); }

	}
}
