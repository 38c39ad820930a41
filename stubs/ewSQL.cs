// Stands in for ewsqlx2.ewSQL, the database schema reader component the code creates into
// AGPVars.EWSQL: connects with MySqlConnector (server type MySQL; MariaDB here) or Npgsql
// (PostgreSQL) and reads the database names, tables, views, columns and keys, and the columns
// of a statement without reading its rows. Errors go to Error, not to exceptions. License is
// stored and not checked.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Npgsql;

namespace ewsqlx2 {
	public class ewSQL {
		DbConnection conn;
		string dbName = "";
		public string License { get; set; }
		public string ServerType { get; set; }
		public string RegPath { get; set; }
		public string SsLCaCert { get; set; }
		public string SslCert { get; set; }
		public string SslCipherList { get; set; }
		public string SslKey { get; set; }
		public string SslMode { get; set; }
		public string Error { get; set; } = "";
		// Names of the server's databases, one a line (CRLF)
		public string DatabaseNames { get; set; } = "";
		public string ServerVersion { get; set; } = "";
		// The schema PostgreSQL tables are read from ("public" when none is given)
		public string Schema { get; set; } = "";

		bool IsPg => (ServerType ?? "").ToUpperInvariant().Contains("POSTGRE");

		// Connects to the database db (none: the server only) and reads the database names
		public void LoadDb(string host, string db, string uid, string pwd, int port, string method, string url, string encoding, string quoteChar) {
			UnLoadDb();
			Error = "";
			DatabaseNames = "";
			dbName = db ?? "";
			try {
				string type = (ServerType ?? "").ToUpperInvariant();
				if (type == "MYSQL") {
					var b = new MySqlConnectionStringBuilder { Server = host, UserID = uid, Password = pwd, Database = dbName };
					if (port > 0) b.Port = (uint)port;
					if (!String.IsNullOrEmpty(SslMode)) b.SslMode = (MySqlSslMode)Enum.Parse(typeof(MySqlSslMode), SslMode, true);
					if (!String.IsNullOrEmpty(SsLCaCert)) b.SslCa = SsLCaCert;
					if (!String.IsNullOrEmpty(SslCert)) b.SslCert = SslCert;
					if (!String.IsNullOrEmpty(SslKey)) b.SslKey = SslKey;
					conn = new MySqlConnection(b.ConnectionString);
				} else if (IsPg) {
					var b = new NpgsqlConnectionStringBuilder { Host = host, Username = uid, Password = pwd, Database = String.IsNullOrEmpty(dbName) ? "postgres" : dbName };
					if (port > 0) b.Port = port;
					if (!String.IsNullOrEmpty(SslMode)) b.SslMode = (SslMode)Enum.Parse(typeof(SslMode), SslMode, true);
					if (!String.IsNullOrEmpty(SslCert)) b.ClientCertificate = SslCert;
					conn = new NpgsqlConnection(b.ConnectionString);
				} else {
					Error = "Server type '" + ServerType + "' is not supported.";
					return;
				}
				conn.Open();
				ServerVersion = conn.ServerVersion;
				string sql = IsPg ? "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname" : "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA ORDER BY SCHEMA_NAME";
				DatabaseNames = String.Join("\r\n", Query(sql).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
			} catch (Exception e) {
				Error = e.Message;
				UnLoadDb();
			}
		}

		public void UnLoadDb() {
			if (conn != null) conn.Dispose();
			conn = null;
		}

		// Tables and views of the database: columns Name, Type (TABLE or VIEW), Schema, Sql (view
		// definition) and Updatable
		public DataTable GetTables() {
			string sql = IsPg
				? "SELECT t.table_name, t.table_type, t.table_schema, v.view_definition, COALESCE(v.is_updatable, 'YES') FROM information_schema.tables t LEFT JOIN information_schema.views v ON v.table_schema = t.table_schema AND v.table_name = t.table_name WHERE t.table_schema = @s ORDER BY t.table_name"
				: "SELECT t.TABLE_NAME, t.TABLE_TYPE, '' AS s, v.VIEW_DEFINITION, COALESCE(v.IS_UPDATABLE, 'YES') FROM information_schema.TABLES t LEFT JOIN information_schema.VIEWS v ON v.TABLE_SCHEMA = t.TABLE_SCHEMA AND v.TABLE_NAME = t.TABLE_NAME WHERE t.TABLE_SCHEMA = @s ORDER BY t.TABLE_NAME";
			DataTable t = NewTable("Name", "Type", "Schema", "Sql", "Updatable");
			foreach (DataRow r in Query(sql, "@s", IsPg ? PgSchema : dbName).Rows)
				t.Rows.Add(r[0], Convert.ToString(r[1]).ToUpperInvariant().Contains("VIEW") ? "VIEW" : "TABLE", r[2], Convert.ToString(r[3]), Convert.ToString(r[4]) == "YES");
			return t;
		}

		// Columns of a table or view, in order: see NewColumns
		public DataTable GetColumns(string table) {
			DataTable t = NewColumns();
			if (IsPg) {
				string sql = "SELECT c.column_name, c.udt_name, c.udt_name::regtype::oid::int, COALESCE(c.character_maximum_length, c.numeric_precision, 0), COALESCE(c.numeric_scale, 0), c.is_nullable, c.column_default, c.is_identity, " +
					"(SELECT string_agg(e.enumlabel, ',' ORDER BY e.enumsortorder) FROM pg_enum e WHERE e.enumtypid = c.udt_name::regtype::oid), " +
					"(SELECT string_agg(tc.constraint_type, ',') FROM information_schema.key_column_usage k JOIN information_schema.table_constraints tc ON tc.constraint_name = k.constraint_name AND tc.table_schema = k.table_schema WHERE k.table_schema = c.table_schema AND k.table_name = c.table_name AND k.column_name = c.column_name) " +
					"FROM information_schema.columns c WHERE c.table_schema = @s AND c.table_name = @t ORDER BY c.ordinal_position";
				foreach (DataRow r in Query(sql, "@s", PgSchema, "@t", table).Rows) {
					string def = Convert.ToString(r[6]), keys = Convert.ToString(r[9]);
					bool auto = def.StartsWith("nextval(") || Convert.ToString(r[7]) == "YES";
					def = Regex.Replace(def, "::[\\w .\"]+$", "");
					t.Rows.Add(r[0], r[1], r[2], Convert.ToInt32(r[3]), Convert.ToInt32(r[4]), Convert.ToString(r[5]) == "YES", auto, auto ? "" : Unquote(def), Convert.ToString(r[8]), keys.Contains("PRIMARY KEY"), keys.Contains("UNIQUE"), table, r[0]);
				}
			} else {
				string sql = "SELECT COLUMN_NAME, DATA_TYPE, COLUMN_TYPE, COALESCE(CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, DATETIME_PRECISION, 0), COALESCE(NUMERIC_SCALE, 0), IS_NULLABLE, COLUMN_DEFAULT, EXTRA, COLUMN_KEY " +
					"FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @s AND TABLE_NAME = @t ORDER BY ORDINAL_POSITION";
				foreach (DataRow r in Query(sql, "@s", dbName, "@t", table).Rows) {
					string type = Convert.ToString(r[1]).ToLowerInvariant(), ctype = Convert.ToString(r[2]), def = Convert.ToString(r[6]);
					string values = type == "enum" || type == "set" ? String.Join(",", Regex.Matches(ctype, "'((?:[^']|'')*)'").Cast<Match>().Select(m => m.Groups[1].Value.Replace("''", "'"))) : "";
					// MariaDB gives string defaults quoted and NULL as the word NULL
					if (def == "NULL") def = "";
					t.Rows.Add(r[0], ctype.StartsWith("tinyint(1)") ? "tinyint(1)" : ctype.Contains("unsigned") ? type + " unsigned" : type, MySqlNativeType(type), Convert.ToInt32(r[3]), Convert.ToInt32(r[4]), Convert.ToString(r[5]) == "YES",
						Convert.ToString(r[7]).Contains("auto_increment"), Unquote(def), values, Convert.ToString(r[8]) == "PRI", Convert.ToString(r[8]) == "UNI", table, r[0]);
				}
			}
			return t;
		}

		// Columns of a SQL statement, read without its rows: see NewColumns
		public DataTable GetStatementColumns(string sql) {
			DataTable t = NewColumns();
			List<string[]> pgColumns = null;
			// MySQL gets no describe-only mode from the driver, so the session returns no rows instead
			if (!IsPg) Query("SET SESSION sql_select_limit = 0");
			try {
				DbCommand cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				using (DbDataReader rd = cmd.ExecuteReader(IsPg ? CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo : CommandBehavior.Default)) {
					DataTable st = rd.GetSchemaTable();
					for (int i = 0; i < rd.FieldCount; i++) {
						DataRow r = st.Rows[i];
						string type = IsPg ? ((NpgsqlDataReader)rd).GetPostgresType(i).InternalName : rd.GetDataTypeName(i).ToLowerInvariant();
						int native = IsPg ? (int)((NpgsqlDataReader)rd).GetDataTypeOID(i) : MySqlNativeType(type.Split(' ')[0]);
						int size = Math.Max(0, Convert.ToInt32(r["ColumnSize"] is DBNull ? 0 : r["ColumnSize"]));
						if (type == "numeric" || type == "decimal") size = Convert.ToInt32(r["NumericPrecision"] is DBNull ? size : r["NumericPrecision"]);
						t.Rows.Add(rd.GetName(i), type, native, size, Convert.ToInt32(r["NumericScale"] is DBNull ? 0 : r["NumericScale"]),
							!(r["AllowDBNull"] is bool) || (bool)r["AllowDBNull"], r["IsAutoIncrement"] is bool && (bool)r["IsAutoIncrement"], "", "",
							r["IsKey"] is bool && (bool)r["IsKey"], r["IsUnique"] is bool && (bool)r["IsUnique"], Convert.ToString(r["BaseTableName"]), Convert.ToString(r["BaseColumnName"]));
					}
					// Npgsql reports the alias as the base column; the column comes from the table's
					// attribute number (0-based here)
					if (IsPg) pgColumns = ((NpgsqlDataReader)rd).GetColumnSchema().Select(c => new[] { Convert.ToString(c.TableOID), Convert.ToString(c.ColumnAttributeNumber + 1) }).ToList();
				}
				// Each column also gets the labels of its enum type (none for other types), as in GetColumns
				for (int i = 0; pgColumns != null && i < pgColumns.Count; i++) {
					if (pgColumns[i][0] != "0") t.Rows[i]["BaseColumn"] = Convert.ToString(Query("SELECT attname FROM pg_attribute WHERE attrelid = @o::oid AND attnum = @n::int", "@o", pgColumns[i][0], "@n", pgColumns[i][1]).Rows[0][0]);
					t.Rows[i]["Values"] = Convert.ToString(Query("SELECT string_agg(enumlabel, ',' ORDER BY enumsortorder) FROM pg_enum WHERE enumtypid = @o::oid", "@o", Convert.ToString(t.Rows[i]["NativeType"])).Rows[0][0]);
				}
			} finally {
				if (!IsPg) Query("SET SESSION sql_select_limit = DEFAULT");
			}
			// A MySQL enum or set column takes the values of its base column
			foreach (DataRow r in t.Rows)
				if (!IsPg && ((int)r["NativeType"] == 247 || (int)r["NativeType"] == 248))
					r["Values"] = GetColumns(Convert.ToString(r["BaseTable"])).Rows.Cast<DataRow>().Where(c => (string)c["Name"] == Convert.ToString(r["BaseColumn"])).Select(c => c["Values"]).FirstOrDefault() ?? "";
			return t;
		}

		static string Unquote(string s) {
			return s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s;
		}

		string PgSchema => String.IsNullOrEmpty(Schema) ? "public" : Schema;

		// Name, TypeName, NativeType, Size, Scale, Nullable, AutoIncrement, Default, Values (enum/set,
		// comma separated), PrimaryKey, Unique, BaseTable, BaseColumn
		static DataTable NewColumns() {
			DataTable t = NewTable("Name", "TypeName");
			t.Columns.Add("NativeType", typeof(int));
			t.Columns.Add("Size", typeof(int));
			t.Columns.Add("Scale", typeof(int));
			t.Columns.Add("Nullable", typeof(bool));
			t.Columns.Add("AutoIncrement", typeof(bool));
			foreach (string c in new[] { "Default", "Values" }) t.Columns.Add(c);
			t.Columns.Add("PrimaryKey", typeof(bool));
			t.Columns.Add("Unique", typeof(bool));
			foreach (string c in new[] { "BaseTable", "BaseColumn" }) t.Columns.Add(c);
			return t;
		}

		static DataTable NewTable(params string[] names) {
			DataTable t = new DataTable();
			foreach (string n in names) t.Columns.Add(n, n == "Updatable" ? typeof(bool) : typeof(string));
			return t;
		}

		DataTable Query(string sql, params string[] args) {
			DbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i + 1 < args.Length; i += 2) {
				DbParameter p = cmd.CreateParameter();
				p.ParameterName = args[i];
				p.Value = args[i + 1];
				cmd.Parameters.Add(p);
			}
			DataTable t = new DataTable();
			using (DbDataReader rd = cmd.ExecuteReader()) t.Load(rd);
			return t;
		}

		// MySQL protocol type codes of the column types (enum 247, set 248)
		static readonly Dictionary<string, int> MySqlTypes = new Dictionary<string, int> {
			{ "decimal", 246 }, { "tinyint", 1 }, { "smallint", 2 }, { "int", 3 }, { "float", 4 }, { "double", 5 }, { "timestamp", 7 }, { "bigint", 8 }, { "mediumint", 9 },
			{ "date", 10 }, { "time", 11 }, { "datetime", 12 }, { "year", 13 }, { "bit", 16 }, { "json", 245 }, { "enum", 247 }, { "set", 248 }, { "tinyblob", 249 }, { "tinytext", 249 },
			{ "mediumblob", 250 }, { "mediumtext", 250 }, { "longblob", 251 }, { "longtext", 251 }, { "blob", 252 }, { "text", 252 }, { "varchar", 253 }, { "varbinary", 253 },
			{ "char", 254 }, { "binary", 254 }, { "geometry", 255 }
		};

		static int MySqlNativeType(string type) {
			return MySqlTypes.TryGetValue(type, out int n) ? n : 253;
		}
	}
}
