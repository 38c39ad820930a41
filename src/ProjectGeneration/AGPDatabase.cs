// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPDatabase {
		public List<AGPTable> _Tables { get; set; } = new List<AGPTable>();
		public AGPTable CurrentTableItem { get; set; }
		public int TableCount { get; set; }
		public string DBID { get; set; }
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
		public string DBDBMSVer { get; set; }
		public bool DBDataTypeCompat { get; set; }
		public List<AGPLinkTable> DBLinkTableList { get; set; } = new List<AGPLinkTable>();
		public bool DBLoadSchema { get; set; }
		public string DBProviderName { get; set; }
		public string DBQuoteS { get; set; }
		public string DBQuoteE { get; set; }
		public string DBVar { get; set; }
		public string SecDefault { get; set; }
		public string SecUserLevelFld { get; set; }
		public string SecUserProfileFld { get; set; }
		public string SecuParentUserIDFld { get; set; }
		public string SecuUserIDFld { get; set; }
		public bool UseDynamicUserLevel { get; set; }
		public string UserLevelIdFld { get; set; }
		public string UserLevelNameFld { get; set; }
		public string UserLevelPrivPrivFld { get; set; }
		public string UserLevelPrivTbl { get; set; }
		public string UserLevelPrivTblNameFld { get; set; }
		public string UserLevelPrivUserLevelFld { get; set; }
		public string UserLevelTbl { get; set; }
		public bool AddTable(string p0) { throw new NotImplementedException(); }
		public void ChangeTable(string oldName, string newName) { throw new NotImplementedException(); }
		public void DeleteTable(string p0) { throw new NotImplementedException(); }
		public int LoadDb(string dbName, string dbType, string path, string phyPath, bool useServerMapPath, string connStr, string schema, string host, string port, string uid, string pwd, string sid, string method, string url, string encoding, string tableName, string projTableName, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode) { throw new NotImplementedException(); }
		public int LoadCustomView(string dbName, string dbType, string path, string phyPath, bool useServerMapPath, string connStr, string schema, string host, string port, string uid, string pwd, string sid, string method, string url, string encoding, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode, string tableName, string sql) { throw new NotImplementedException(); }
		public int LoadewDB(string host, string dbName, string dbType, string uid, string pwd, string port, string sid, string method, string url, string encoding, string tableName, string projTableName, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode) { throw new NotImplementedException(); }
		public void SetTableItem(string p0) { throw new NotImplementedException(); }
		public void SetTableItem(int p0) { throw new NotImplementedException(); }
		public void SetTableItem(AGPTable p0) { throw new NotImplementedException(); }
		public void SetTableSeq(int p0) { throw new NotImplementedException(); }
		public bool TableExist(string p0) { throw new NotImplementedException(); }
		public AGPTable TableItem(string p0) { throw new NotImplementedException(); }
		public AGPTable TableItem(int p0) { throw new NotImplementedException(); }
		public AGPTable TableSeq(int p0) { throw new NotImplementedException(); }

	}
}
