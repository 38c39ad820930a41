// SCAFFOLD
using System;
namespace ewsqlx2 {
	public class ewSQL {
		public string License { get; set; }
		public string ServerType { get; set; }
		public string RegPath { get; set; }
		public string SsLCaCert { get; set; }
		public string SslCert { get; set; }
		public string SslCipherList { get; set; }
		public string SslKey { get; set; }
		public string SslMode { get; set; }
		public string Error { get; set; }
		public string DatabaseNames { get; set; }
		public void LoadDb(string host, string db, string uid, string pwd, int port, string method, string url, string encoding, string quoteChar) { throw new NotImplementedException(); }
		public void UnLoadDb() { throw new NotImplementedException(); }
	}
}
