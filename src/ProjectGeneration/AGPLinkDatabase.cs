// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPLinkDatabase {
		public string DBID { get; set; }
		public string DBVar { get; set; }
		public int DBSeq { get; set; }
		public string DBName { get; set; }
		public string DBType { get; set; }
		public string DBPath { get; set; }
		public string DBPhyPath { get; set; }
		public bool DBUseServerMapPath { get; set; }
		public string DBConnstr { get; set; }
		public string DBSchema { get; set; }
		public string DBHost { get; set; }
		public string DBPort { get; set; }
		public string DBUID { get; set; }
		public string DBPwd { get; set; }
		public string DBSID { get; set; }
		public string DBConnectionMethod { get; set; }
		public string DBURL { get; set; }
		public string DBEncoding { get; set; }
		public string DBSslCaCert { get; set; }
		public string DBSslCert { get; set; }
		public string DBSslCipherList { get; set; }
		public string DBSslKey { get; set; }
		public string DBSslMode { get; set; }
		public bool DBDataTypeCompat { get; set; }
		public string DBQuoteS { get; set; }
		public string DBQuoteE { get; set; }

	}
}
