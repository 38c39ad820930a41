// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPLanguage {
		public string GetChartPhrase(string langId, string tableName, string chartName, string attribute) { throw new NotImplementedException(); }
		public string GetFieldPhrase(string langId, string tableName, string fieldName, string attribute) { throw new NotImplementedException(); }
		public string GetFileId(string p0) { throw new NotImplementedException(); }
		public string GetMenuPhrase(string langId, string menuId, string attribute) { throw new NotImplementedException(); }
		public string GetProjectPhrase(string langId, string attribute) { throw new NotImplementedException(); }
		public string GetTablePhrase(string langId, string tableName, string attribute) { throw new NotImplementedException(); }
		public void InitSettings() { throw new NotImplementedException(); }
		public void SetMenuPhrase(string langId, string menuId, string attribute, string phrase) { throw new NotImplementedException(); }
		public class AGProjectPhrase {

		}
		public class AGMenuPhrase {

		}
		public class AGTablePhrase {
			public string LanguageId { get; set; }
			public string TableName { get; set; }
			public string TableAttribute { get; set; }
			public string Phrase { get; set; }
		}
		public class AGFieldPhrase {
			public string LanguageId { get; set; }
			public string TableName { get; set; }
			public string FieldName { get; set; }
			public string FieldAttribute { get; set; }
			public string Phrase { get; set; }
		}
	}
}
