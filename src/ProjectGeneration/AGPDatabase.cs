using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using T = ProjectGeneration.GlobalData.EWFieldType;

namespace ProjectGeneration {
	/// <summary>
	/// The project's database (also the throwaway schema copies the checks and syncs load): the
	/// connection and security settings and the tables. LoadDb, LoadewDB and LoadCustomView read
	/// the schema through ewsqlx2.ewSQL; a load that fails sets AGPVars.PROJ.ProjErr, returns
	/// nonzero and leaves the tables as they were. Written as the "Database" element of the
	/// project file with its "Table" children. TableItem(int) and TableSeq are 1-based.
	/// </summary>
	public class AGPDatabase : AGPConnection {
		[XmlAttribute] public string DBDBMSVer { get; set; } = "";
		[XmlAttribute] public string DBProviderName { get; set; } = "";
		[XmlAttribute] public string SecDefault { get; set; } = "";
		[XmlAttribute] public string SecUserLevelFld { get; set; } = "";
		[XmlAttribute] public string SecUserProfileFld { get; set; } = "";
		[XmlAttribute] public string SecuUserIDFld { get; set; } = "";
		[XmlAttribute] public string SecuParentUserIDFld { get; set; } = "";
		[XmlIgnore] public bool UseDynamicUserLevel { get; set; }
		[XmlAttribute] public string UserLevelTbl { get; set; } = "";
		[XmlAttribute] public string UserLevelIdFld { get; set; } = "";
		[XmlAttribute] public string UserLevelNameFld { get; set; } = "";
		[XmlAttribute] public string UserLevelPrivTbl { get; set; } = "";
		[XmlAttribute] public string UserLevelPrivTblNameFld { get; set; } = "";
		[XmlAttribute] public string UserLevelPrivUserLevelFld { get; set; } = "";
		[XmlAttribute] public string UserLevelPrivPrivFld { get; set; } = "";
		[XmlAttribute("UseDynamicUserLevel"), JsonIgnore] public string UseDynamicUserLevel_Serialized { get { return AGPProject.Bit(UseDynamicUserLevel); } set { UseDynamicUserLevel = AGPProject.Bit(value); } }

		[XmlElement("Table")] public List<AGPTable> _Tables { get; set; } = new List<AGPTable>();

		// Run-time state (not saved)
		[XmlIgnore, JsonIgnore] public AGPTable CurrentTableItem { get; private set; }
		[XmlIgnore] public int TableCount { get { return _Tables.Count; } }
		// The link tables a "#" load reads (source name, project name)
		[XmlIgnore, JsonIgnore] public List<AGPLinkTable> DBLinkTableList { get; set; } = new List<AGPLinkTable>();
		// A schema copy: every table is read with its fields
		[XmlIgnore, JsonIgnore] public bool DBLoadSchema { get; set; }

		public bool TableExist(string name) {
			return TableItem(name) != null;
		}

		public AGPTable TableItem(string name) {
			return _Tables.Find(t => t.TblName == name);
		}

		// Null out of range (a project without tables selects table 1 on load)
		public AGPTable TableItem(int index) {
			return index >= 1 && index <= _Tables.Count ? _Tables[index - 1] : null;
		}

		public AGPTable TableSeq(int seq) {
			return _Tables.Find(t => t.TblSeq == seq);
		}

		// A new empty table at the end; false when the name is empty or taken
		public bool AddTable(string name) {
			if (String.IsNullOrEmpty(name) || TableExist(name)) return false;
			_Tables.Add(new AGPTable { TblName = name, TblSeq = _Tables.Count + 1 });
			return true;
		}

		public void ChangeTable(string oldName, string newName) {
			AGPTable t = TableItem(oldName);
			if (t != null && !TableExist(newName)) t.TblName = newName;
		}

		public void DeleteTable(string name) {
			_Tables.RemoveAll(t => t.TblName == name);
		}

		public void SetTableItem(string name) {
			CurrentTableItem = TableItem(name);
		}

		public void SetTableItem(int index) {
			CurrentTableItem = TableItem(index);
		}

		public void SetTableItem(AGPTable table) {
			CurrentTableItem = table;
		}

		// Renumbers TblSeq in list order, starting at seq
		public void SetTableSeq(int seq) {
			foreach (AGPTable t in _Tables) t.TblSeq = seq++;
		}

		/// <summary>
		/// Reads the schema and takes the connection settings. tableName "" reads every table and
		/// view (a project with DynamicLoadDB gets its tables unloaded, without fields, unless this
		/// is a schema copy); "@" reads no table; "#" reads the tables of DBLinkTableList as link
		/// tables under their project names; any other name reads that table, replacing an entry
		/// of that name, or, with a projTableName, reads it as a link table under that name and
		/// leaves the connection settings alone. Returns 0 on success.
		/// </summary>
		public int LoadDb(string dbName, string dbType, string path, string phyPath, bool useServerMapPath, string connStr, string schema, string host, string port, string uid, string pwd, string sid, string method, string url, string encoding, string tableName, string projTableName, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode) {
			ewsqlx2.ewSQL sql = Connect(dbName, dbType, schema, host, port, uid, pwd, method, url, encoding, sslCaCert, sslCert, sslCipherList, sslKey, sslMode);
			if (sql == null) return 1;
			try {
				List<AGPTable> read = new List<AGPTable>();
				string q = QuoteChar(dbType, method);
				bool pg = AGPVars.DBMSType(dbType) == 4;
				if (tableName != "@") {
					DataRow[] rows = sql.GetTables().Select();
					if (tableName == "#") {
						foreach (AGPLinkTable lt in DBLinkTableList) {
							DataRow row = rows.FirstOrDefault(r => (string)r["Name"] == lt.TableName);
							if (row != null) read.Add(ReadTable(sql, row, lt.ProjectTableName, "LINKTABLE", true, q, pg));
						}
					} else if (tableName == "") {
						bool fields = DBLoadSchema || !AGPVars.PROJ.DynamicLoadDB;
						foreach (DataRow row in rows) read.Add(ReadTable(sql, row, (string)row["Name"], (string)row["Type"], fields, q, pg));
					} else {
						DataRow row = rows.FirstOrDefault(r => (string)r["Name"] == tableName);
						if (row == null) return Fail("Table '" + tableName + "' not found in database '" + dbName + "'.");
						bool link = !String.IsNullOrEmpty(projTableName);
						read.Add(ReadTable(sql, row, link ? projTableName : tableName, link ? "LINKTABLE" : (string)row["Type"], true, q, pg));
					}
				}
				// A table loaded under a project name goes into a database of another connection
				if (tableName == "" || tableName == "@" || tableName == "#" || String.IsNullOrEmpty(projTableName)) {
					DBName = dbName; DBType = dbType; DBPath = path; DBPhyPath = phyPath; DBUseServerMapPath = useServerMapPath; DBConnstr = connStr;
					DBSchema = schema; DBHost = host; DBPort = port; DBUID = uid; DBPwd = pwd; DBSID = sid; DBConnectionMethod = method; DBURL = url;
					DBEncoding = encoding; DBSslCaCert = sslCaCert; DBSslCert = sslCert; DBSslCipherList = sslCipherList; DBSslKey = sslKey; DBSslMode = sslMode;
					DBDBMSVer = sql.ServerVersion;
					if (String.IsNullOrEmpty(DBVar)) DBVar = DBID;
					DBProviderName = pg ? "Npgsql" : "MySqlConnector";
					DBQuoteS = q;
					DBQuoteE = q;
				}
				foreach (AGPTable t in read) {
					int i = _Tables.FindIndex(x => x.TblName == t.TblName);
					if (i < 0) {
						t.TblSeq = _Tables.Count + 1;
						_Tables.Add(t);
					} else {
						t.TblSeq = _Tables[i].TblSeq;
						_Tables[i] = t;
					}
				}
				return 0;
			} catch (Exception e) {
				return Fail(e.Message);
			} finally {
				sql.UnLoadDb();
			}
		}

		// LoadDb for a server database given by host and name (MySQL, PostgreSQL)
		public int LoadewDB(string host, string dbName, string dbType, string uid, string pwd, string port, string sid, string method, string url, string encoding, string tableName, string projTableName, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode) {
			return LoadDb(dbName, dbType, "", "", false, "", DBSchema, host, port, uid, pwd, sid, method, url, encoding, tableName, projTableName, sslCaCert, sslCert, sslCipherList, sslKey, sslMode);
		}

		/// <summary>
		/// Reads the columns of the SQL statement (not its rows) as the custom view tableName
		/// (TblType "CUSTOMVIEW", TblCustomSQL = sql), replacing an entry of that name; a column
		/// taken from a table gets that table and column as its source. Returns 0 on success.
		/// </summary>
		public int LoadCustomView(string dbName, string dbType, string path, string phyPath, bool useServerMapPath, string connStr, string schema, string host, string port, string uid, string pwd, string sid, string method, string url, string encoding, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode, string tableName, string sql) {
			ewsqlx2.ewSQL ewsql = Connect(dbName, dbType, schema, host, port, uid, pwd, method, url, encoding, sslCaCert, sslCert, sslCipherList, sslKey, sslMode);
			if (ewsql == null) return 1;
			try {
				DataTable columns = ewsql.GetStatementColumns(sql);
				AGPTable t = NewTable(tableName, "CUSTOMVIEW", columns, QuoteChar(dbType, method), true, AGPVars.DBMSType(dbType) == 4);
				t.TblCustomSQL = sql;
				t.TblSQL = sql;
				for (int i = 0; i < columns.Rows.Count; i++) {
					AGPField f = t._Fields[i];
					f.FldSourceTable = (string)columns.Rows[i]["BaseTable"];
					if (String.IsNullOrEmpty(f.FldSourceTable)) continue;
					f.FldSourceField = (string)columns.Rows[i]["BaseColumn"];
					f.FldSourceName = f.FldSourceTable + "." + f.FldSourceField;
					f.FldAlias = f.FldSourceField != f.FldName;
				}
				DeleteTable(tableName);
				t.TblSeq = _Tables.Count + 1;
				_Tables.Add(t);
				return 0;
			} catch (Exception e) {
				return Fail(e.Message);
			} finally {
				ewsql.UnLoadDb();
			}
		}

		static int Fail(string msg) {
			AGPVars.PROJ.ProjErr = msg;
			return 1;
		}

		static string QuoteChar(string dbType, string method) {
			string q = AGPVars.QuoteChr(dbType, method);
			return q == "NA" ? "" : q;
		}

		// A connected reader, or null with ProjErr set
		static ewsqlx2.ewSQL Connect(string dbName, string dbType, string schema, string host, string port, string uid, string pwd, string method, string url, string encoding, string sslCaCert, string sslCert, string sslCipherList, string sslKey, string sslMode) {
			if (String.IsNullOrEmpty(dbName)) {
				Fail("Database name is empty.");
				return null;
			}
			ewsqlx2.ewSQL sql = new ewsqlx2.ewSQL { ServerType = dbType, Schema = schema, SsLCaCert = sslCaCert, SslCert = sslCert, SslCipherList = sslCipherList, SslKey = sslKey, SslMode = sslMode };
			int.TryParse(port, out int p);
			sql.LoadDb(host, dbName, uid, pwd, p, method, url, encoding, QuoteChar(dbType, method));
			if (String.IsNullOrEmpty(sql.Error)) return sql;
			Fail(sql.Error);
			return null;
		}

		// A table or view of the schema with its columns (when fields) and defaults
		static AGPTable ReadTable(ewsqlx2.ewSQL sql, DataRow row, string name, string type, bool fields, string q, bool pg) {
			AGPTable t = NewTable(name, type, fields ? sql.GetColumns((string)row["Name"]) : null, q, fields, pg);
			t.TblSchema = (string)row["Schema"];
			t.TblUpdatable = (bool)row["Updatable"];
			if (type != "TABLE") t.TblSQL = (string)row["Sql"];
			if (type == "LINKTABLE") t.LinkTableName = (string)row["Name"];
			return t;
		}

		static AGPTable NewTable(string name, string type, DataTable columns, string q, bool loaded, bool pg) {
			AGPTable t = new AGPTable { TblName = name, TblType = type, TblLoaded = loaded, TblGen = loaded, TblUpdatable = true };
			t.LoadTableDefault();
			if (columns == null) return t;
			foreach (DataRow c in columns.Rows) {
				AGPField f = new AGPField { FldName = (string)c["Name"], FldSeq = t._Fields.Count + 1, FldQuoteS = q, FldQuoteE = q };
				f.FldTypeName = (string)c["TypeName"];
				f.NativeDataType = (int)c["NativeType"];
				f.FldSize = (int)c["Size"];
				string values = (string)c["Values"];
				f.FldType = FieldType(f.FldTypeName, f.FldSize, values != "", pg);
				f.FldSupport = f.FldType != T.empty;
				f.FldAutoIncrement = (bool)c["AutoIncrement"];
				f.FldIsPrimaryKey = (bool)c["PrimaryKey"];
				f.FldUniqueIdx = (bool)c["Unique"];
				bool nullable = (bool)c["Nullable"];
				f.FldReq = !nullable && !f.FldAutoIncrement;
				int group = AGPVars.GetFieldType(f.FldType);
				f.FldZeroLen = group == 3;
				// ADO field attributes: updatable 4, fixed length 0x10, nullable 0x20 | 0x40, long
				// 0x80, key column 0x8000
				f.FldAttribute = (f.FldAutoIncrement ? 0 : 4) | (group == 1 || group == 2 || group == 4 || f.FldType == T.char_ || f.FldType == T.wchar ? 0x10 : 0)
					| (nullable ? 0x60 : 0) | (f.FldType == T.longvarchar || f.FldType == T.longvarbinary ? 0x80 : 0) | (f.FldIsPrimaryKey ? 0x8000 : 0);
				f.FldDbDefault = (string)c["Default"];
				f.FldTagValues = String.Join("|", values.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v + "," + v));
				f.LoadFldDefault();
				t._Fields.Add(f);
			}
			t.SetTblKey();
			return t;
		}

		// Field type code (GlobalData.EWFieldType) of a column type; enum/set (values) are strings
		static readonly Dictionary<string, int> Types = new Dictionary<string, int> {
			{ "tinyint", T.tinyint }, { "tinyint unsigned", T.utinyint }, { "tinyint(1)", T.boolean }, { "smallint", T.smallint }, { "smallint unsigned", T.usmallint },
			{ "mediumint", T.integer }, { "mediumint unsigned", T.uinteger }, { "int", T.integer }, { "int unsigned", T.uinteger }, { "integer", T.integer },
			{ "bigint", T.bigint }, { "bigint unsigned", T.ubigint }, { "float", T.single }, { "double", T.double_ }, { "decimal", T.decimal_ }, { "numeric", T.numeric },
			{ "year", T.smallint }, { "date", T.dbdate }, { "time", T.dbtime }, { "datetime", T.dbtimestamp }, { "timestamp", T.dbtimestamp },
			{ "char", T.char_ }, { "varchar", T.varchar }, { "tinytext", T.longvarchar }, { "text", T.longvarchar }, { "mediumtext", T.longvarchar }, { "longtext", T.longvarchar },
			{ "json", T.longvarchar }, { "binary", T.binary }, { "varbinary", T.varbinary }, { "tinyblob", T.varbinary }, { "blob", T.longvarbinary },
			{ "mediumblob", T.longvarbinary }, { "longblob", T.longvarbinary }, { "bool", T.boolean }, { "boolean", T.boolean },
			{ "int2", T.smallint }, { "int4", T.integer }, { "int8", T.bigint }, { "float4", T.single }, { "float8", T.double_ }, { "money", T.currency },
			{ "bpchar", T.wchar }, { "timetz", T.dbtime }, { "timestamptz", T.dbtimestamp }, { "jsonb", T.longvarchar }, { "bytea", T.longvarbinary }, { "uuid", T.guid }
		};

		static int FieldType(string typeName, int size, bool hasValues, bool pg) {
			string t = typeName.ToLowerInvariant();
			if (hasValues || t == "enum" || t == "set") return T.varchar;
			if (t == "bit") return size == 1 ? T.boolean : T.binary;
			if (pg && t == "varchar") return T.varwchar;
			return Types.TryGetValue(t, out int code) ? code : T.empty;
		}
	}
}
