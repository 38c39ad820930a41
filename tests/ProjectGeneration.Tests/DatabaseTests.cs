/*
 * Drives a ProjectGenerator through command lines sent with TestEnv.Call, against the MariaDB
 * server on port 3306 and the PostgreSQL server on 5432. Each test then asserts what the command
 * leaves in gen.Project, gen.ProjErr or its return value. Most tests start from LoadMy, which adds
 * a project and loads the MariaDB database, and build views, reports, link databases or custom
 * fields on top of it. Schema changes go through TestEnv.MariaDb or Pg and are undone by the
 * matching DROP ... IF EXISTS, so the tables stay as the setup made them. Synchronizing commands
 * go through Sync.
 */
using System;
using System.IO;
using System.Linq;
using MySqlConnector;
using Npgsql;
using ProjectGeneration;
using Xunit;

namespace ProjectGeneration.Tests {
	// Database schema jobs against the test databases of tests/db/setup.sh (MariaDB and
	// PostgreSQL pgtest); a test that alters a database restores it in finally
	public class DatabaseTests {
		/// <summary>
		/// {0} takes the port and {1} the password of user pgtest; the errors test puts "wrong"
		/// there and expects "Access denied". Each \"\" is an empty argument of the command line.
		/// </summary>
		const string Conn = "\"\" \"\" false \"\" \"\" localhost {0} pgtest {1} \"\" \"\" \"\" utf8";
		/// <summary>
		/// MyArgs and PgArgs begin with the database name and the server type, so each LoadDB or
		/// LoadLinkDB line reads "pgtest MySQL ..." or "pgtest PostgreSQL ...".
		/// </summary>
		static readonly string MyArgs = "pgtest MySQL " + String.Format(Conn, 3306, "pgtest");
		static readonly string PgArgs = "pgtest PostgreSQL " + String.Format(Conn, 5432, "pgtest");
		/// <summary>
		/// Five empty arguments that only the LoadDB lines append; LoadLinkDB and SyncLinkDB take
		/// the connection arguments without them.
		/// </summary>
		const string Ssl = " \"\" \"\" \"\" \"\" \"\"";

		static object Call(ProjectGenerator gen, string line) {
			return TestEnv.Call(gen, line);
		}

		// A sync writes its log as <ProjVar>_<second>.log, so each sync gets a name of its own
		static void Sync(ProjectGenerator gen, string line) {
			// The "N" format gives 32 hex digits with no hyphens or braces, so the name stays a
			// single word.
			gen.Project.ProjVar = "db" + Guid.NewGuid().ToString("N");
			Call(gen, line);
		}

		static ProjectGenerator LoadMy() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			Call(gen, "AddProj dbtest");
			Call(gen, "LoadDB " + MyArgs + Ssl);
			// The assertion stops a test at this point when the MariaDB server cannot be reached
			// or refuses the login, before any later assertion runs on an empty project.
			Assert.Equal("", gen.ProjErr);
			return gen;
		}

		static AGPTable Table(ProjectGenerator gen, string name) {
			// Tests assert null from this after a table has been removed from the project or
			// renamed.
			return gen.Project.DB.TableItem(name);
		}

		static void Pg(string sql) {
			// Each call opens its own connection as user pgtest and disposes it after the
			// statement. It does for the PostgreSQL copy of customers what TestEnv.MariaDb does on
			// MariaDB.
			using (var c = new NpgsqlConnection("Host=localhost;Username=pgtest;Password=pgtest;Database=pgtest")) {
				c.Open();
				new NpgsqlCommand(sql, c).ExecuteNonQuery();
			}
		}

		[Fact]
		public void LoadDatabaseNames_ListsTheServersDatabases() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// The arguments are server type, host, port, user and password, then four empty ones.
			// The result is split on CRLF, the separator ewSQL.LoadDb joins the names with.
			string names = (string)Call(gen, "LoadDatabaseNames MySQL localhost 3306 pgtest pgtest \"\" \"\" \"\" \"\"");
			Assert.Equal("", gen.ProjErr);
			Assert.Contains("pgtest", names.Split(new[] { "\r\n" }, StringSplitOptions.None));
		}

		[Fact]
		public void LoadDB_LoadsTablesViewFieldsTypesAndKeys() {
			ProjectGenerator gen = LoadMy();
			Assert.Equal(1, gen.DBCnt);
			Assert.True(gen.ProjInit);
			// MySQL's backtick quote; the PostgreSQL load at 594 expects a double quote instead.
			Assert.Equal("`", gen.Project.DB.DBQuoteS);
			AGPTable customers = Table(gen, "customers");
			Assert.Equal("TABLE", customers.TblType);
			Assert.Equal("id", customers.TblKey);
			// Fields come in the table's column order, which the stub reads ordered by
			// ORDINAL_POSITION.
			Assert.Equal(new[] { "id", "name", "credit", "joined", "status" }, customers._Fields.Select(f => f.FldName));
			AGPField id = customers.FieldItem("id");
			Assert.True(id.FldAutoIncrement && id.FldIsPrimaryKey && !id.FldAdd);
			Assert.Equal(GlobalData.EWFieldType.integer, id.FldType);
			AGPField name = customers.FieldItem("name");
			Assert.Equal(GlobalData.EWFieldType.varchar, name.FldType);
			Assert.Equal(50, name.FldSize);
			Assert.True(name.FldReq);
			Assert.Equal(GlobalData.EWFieldType.decimal_, customers.FieldItem("credit").FldType);
			Assert.Equal(GlobalData.EWFieldType.dbdate, customers.FieldItem("joined").FldType);
			AGPField status = customers.FieldItem("status");
			// 247 is the enum code in MySqlTypes. The tag values list each label twice, joined by
			// a comma, with "|" between labels, so active and inactive become
			// "active,active|inactive,inactive".
			Assert.Equal(247, status.NativeDataType);
			Assert.Equal("active,active|inactive,inactive", status.FldTagValues);
			// MariaDB returns the default as 'active' in quotes; Unquote strips them.
			Assert.Equal("active", status.FldDbDefault);
			Assert.Equal("VIEW", Table(gen, "customer_orders").TblType);
			// The view has five columns, the same five that the SQL at 686 selects.
			Assert.Equal(5, Table(gen, "customer_orders").FieldCount);
		}

		[Fact]
		public void LoadDB_Errors_LeaveNoHalfLoadedDatabase() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			Call(gen, "AddProj dbtest");
			// An empty database name must set an error; the wrong password must leave no database
			// and no tables behind.
			Call(gen, "LoadDB \"\" MySQL " + String.Format(Conn, 3306, "pgtest") + Ssl);
			Assert.NotEqual("", gen.ProjErr);
			Call(gen, "LoadDB pgtest MySQL " + String.Format(Conn, 3306, "wrong") + Ssl);
			Assert.Contains("Access denied", gen.ProjErr);
			Assert.Equal(0, gen.DBCnt);
			Assert.Equal(0, gen.Project.DB.TableCount);
			Call(gen, "LoadDB " + MyArgs + Ssl);
			// The three tables are customers, orders and the view customer_orders. The second load
			// at 583 is refused with "Database already loaded." and adds nothing.
			Assert.Equal(3, gen.Project.DB.TableCount);
			Call(gen, "LoadDB " + MyArgs + Ssl);
			Assert.Equal("Database already loaded.", gen.ProjErr);
			Assert.Equal(3, gen.Project.DB.TableCount);
		}

		[Fact]
		public void LoadDBMySQL_LoadsPostgreSQL() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			Call(gen, "AddProj dbtest");
			// With the PostgreSQL server type the schema falls back to "public". id counts as
			// auto-increment through its nextval default or identity, and the enum labels come
			// from pg_enum in sort order.
			Call(gen, "LoadDBMySQL pgtest PostgreSQL localhost 5432 pgtest pgtest \"\" \"\" \"\" utf8");
			Assert.Equal("", gen.ProjErr);
			Assert.Equal("\"", gen.Project.DB.DBQuoteS);
			AGPTable customers = Table(gen, "customers");
			Assert.Equal("public", customers.TblSchema);
			Assert.True(customers.FieldItem("id").FldAutoIncrement);
			Assert.Equal(GlobalData.EWFieldType.varwchar, customers.FieldItem("name").FldType);
			Assert.Equal("active,active|inactive,inactive", customers.FieldItem("status").FldTagValues);
			Assert.Equal("VIEW", Table(gen, "customer_orders").TblType);
		}

		[Fact]
		public void LoadCustomView_PostgreSQLEnumColumn_GetsItsLabels() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			Call(gen, "AddProj dbtest");
			Call(gen, "LoadDBMySQL pgtest PostgreSQL localhost 5432 pgtest pgtest \"\" \"\" \"\" utf8");
			// GetStatementColumns looks up pg_enum by each column's type OID, so the custom view's
			// status gets the same type and labels as the table field.
			Call(gen, "LoadCustomView cv \"SELECT id, status FROM customers\" false");
			Assert.Equal("", gen.ProjErr);
			AGPField status = Table(gen, "cv").FieldItem("status");
			Assert.Equal(Table(gen, "customers").FieldItem("status").FldType, status.FldType);
			Assert.Equal("active,active|inactive,inactive", status.FldTagValues);
		}

		[Fact]
		public void LoadTable_UnLoadTable() {
			ProjectGenerator gen = LoadMy();
			// UnLoadTable keeps the table in the project but with no fields and TblLoaded false.
			// LoadTable reads the four columns back, and an unknown name sets "not found".
			Call(gen, "UnLoadTable orders");
			Assert.False(Table(gen, "orders").TblLoaded);
			Assert.Equal(0, Table(gen, "orders").FieldCount);
			Call(gen, "LoadTable orders");
			Assert.Equal("", gen.ProjErr);
			Assert.True(Table(gen, "orders").TblLoaded);
			Assert.Equal(4, Table(gen, "orders").FieldCount);
			Call(gen, "LoadTable nosuch");
			Assert.Contains("not found", gen.ProjErr);
		}

		[Fact]
		public void LinkDB_LoadLinkTableSyncAndUnload() {
			ProjectGenerator gen = LoadMy();
			// LoadLinkDB returns the link's id, here the database name.
			string id = (string)Call(gen, "LoadLinkDB " + PgArgs);
			Assert.Equal("pgtest", id);
			Assert.Equal("\"", gen.Project.LinkDBItem(id).DBQuoteS);
			Call(gen, "LoadLinkTable pgtest customers pg_customers");
			Assert.Equal("", gen.ProjErr);
			AGPTable link = Table(gen, "pg_customers");
			Assert.Equal("LINKTABLE", link.TblType);
			Assert.Equal("customers", link.LinkTableName);
			Assert.Equal(5, link.FieldCount);
			// Removing credit leaves the link one field short; SyncLinkDB restores it, after which
			// CheckTable counts 0 changes. Unloading the link removes its tables too.
			link.DeleteField("credit");
			Assert.True((bool)Call(gen, "SyncLinkDB pgtest " + PgArgs));
			Assert.True(link.FieldExist("credit"));
			Assert.Equal(0, (int)Call(gen, "CheckTable pg_customers"));
			Assert.Equal("", gen.ProjErr);
			Assert.True((bool)Call(gen, "UnloadLinkDB pgtest"));
			Assert.False(gen.Project.LinkDBExist("pgtest"));
			Assert.Null(Table(gen, "pg_customers"));
		}

		[Fact]
		public void CustomField_LoadChangeUnload() {
			ProjectGenerator gen = LoadMy();
			AGPTable customers = Table(gen, "customers");
			// total takes credit*2. Changing the expression to a concat moves GetFieldType from 1
			// to 3.
			Assert.True((bool)Call(gen, "LoadCustomField customers total \"credit*2\""));
			AGPField total = customers.FieldItem("total");
			Assert.True(total.FldIsCustom);
			Assert.Equal(1, AGPVars.GetFieldType(total.FldType));
			Assert.True((bool)Call(gen, "ChangeCustomField customers total \"concat(name,'!')\""));
			Assert.Equal(3, AGPVars.GetFieldType(total.FldType));
			// A failing expression leaves FldSQL as it was. The failing LoadCustomField adds no
			// field, so the count stays 6: five columns plus total.
			Assert.False((bool)Call(gen, "ChangeCustomField customers total \"nosuch+1\""));
			Assert.Equal("concat(name,'!')", total.FldSQL);
			Assert.False((bool)Call(gen, "LoadCustomField customers bad \"nosuch+1\""));
			Assert.Contains("nosuch", gen.ProjErr);
			Assert.Equal(6, customers.FieldCount);
			// The custom field commands refuse a real column such as name.
			Assert.False((bool)Call(gen, "ChangeCustomField customers name \"1\""));
			Assert.False((bool)Call(gen, "UnloadCustomField customers name"));
			Assert.True(customers.FieldExist("name"));
			Assert.True((bool)Call(gen, "UnloadCustomField customers total"));
			Assert.False(customers.FieldExist("total"));
		}

		[Fact]
		public void CustomView_LoadCustomViewAndLoadView() {
			ProjectGenerator gen = LoadMy();
			Table(gen, "customers").FieldItem("name").FldCaption = "Customer";
			// This call passes true and expects the alias cname to take the caption set on
			// customers.name, with the source table and field resolved behind the alias.
			Call(gen, "LoadCustomView cv \"SELECT c.name AS cname, o.amount FROM customers c JOIN orders o ON o.customer_id = c.id\" true");
			Assert.Equal("", gen.ProjErr);
			AGPField cname = Table(gen, "cv").FieldItem("cname");
			Assert.Equal("Customer", cname.FldCaption);
			Assert.Equal("CUSTOMVIEW", Table(gen, "cv").TblType);
			Assert.Equal("customers", cname.FldSourceTable);
			Assert.Equal("name", cname.FldSourceField);
			Assert.True(cname.FldAlias);
			Call(gen, "UnLoadTable customer_orders");
			// Reloading the view from its SQL keeps type VIEW, stores no custom SQL and leaves
			// CheckTable with no changes.
			Call(gen, "LoadView customer_orders \"SELECT c.id AS customer_id, c.name, o.id AS order_id, o.amount, o.ordered FROM customers c JOIN orders o ON o.customer_id = c.id\" true");
			AGPTable view = Table(gen, "customer_orders");
			Assert.Equal("VIEW", view.TblType);
			Assert.Equal("Customer", view.FieldItem("name").FldCaption);
			Assert.Equal("", view.TblCustomSQL);
			Assert.Equal(0, (int)Call(gen, "CheckTable customer_orders"));
		}

		// The view's columns under a custom view, converted to the view (loaded under its name)
		[Fact]
		public void ChangeCustomViewToView_PointsReportsAtTheView() {
			ProjectGenerator gen = LoadMy();
			// Deleting the view frees its name for the conversion target. The report built on cv2
			// must follow the conversion to customer_orders.
			gen.Project.DB.DeleteTable("customer_orders");
			Call(gen, "LoadCustomView cv2 \"SELECT c.id AS customer_id, c.name, o.id AS order_id, o.amount, o.ordered FROM customers c JOIN orders o ON o.customer_id = c.id\" false");
			Call(gen, "LoadReport rpt cv2");
			Assert.True((bool)Call(gen, "ChangeCustomViewToView cv2 customer_orders"));
			Assert.Null(Table(gen, "cv2"));
			Assert.Equal("VIEW", Table(gen, "customer_orders").TblType);
			Assert.Equal("customer_orders", Table(gen, "rpt").TblRptSrc);
			Assert.Equal("", Table(gen, "customer_orders").TblRptSrc);
		}

		[Fact]
		public void ReportAndCharts_LoadCopyAndCopyToExtensions() {
			ProjectGenerator gen = LoadMy();
			// Registering the Highlight extension allows chart attributes to be set under it.
			Assert.True((bool)Call(gen, "AddExtension Highlight \"\" highlight.xml"));
			Assert.True((bool)Call(gen, "LoadReport rpt customers"));
			AGPTable rpt = Table(gen, "rpt");
			Assert.Equal("REPORT", rpt.TblType);
			Assert.Equal(5, rpt.FieldCount);
			Assert.False(rpt.FieldItem("name").FldEdit);
			Assert.True((bool)Call(gen, "LoadChart ch1 rpt"));
			Call(gen, "SetExtChartAtt Highlight rpt ch1 Opacity 0.8");
			rpt.ChartItem("ch1").ChartGenList = "x=1";
			// CopyChart copies ChartGenList and the extension attribute but gives the copy its own
			// name as caption.
			Assert.True((bool)Call(gen, "CopyChart ch1 ch2 rpt"));
			Assert.Equal("x=1", rpt.ChartItem("ch2").ChartGenList);
			Assert.Equal("ch2", rpt.ChartItem("ch2").ChartCaption);
			// The invariant culture keeps the decimal point, so "0.8" compares in any locale.
			Assert.Equal("0.8", Convert.ToString(Call(gen, "GetExtChartAtt Highlight rpt ch2 Opacity"), System.Globalization.CultureInfo.InvariantCulture));
			rpt.AddChart("ch3");
			Call(gen, "SetExtChartAtt Highlight rpt ch1 Opacity 0.3");
			// ch3 already exists, so only the extension attributes are copied onto it, here
			// Opacity 0.3.
			Call(gen, "CopyChartToExtensions rpt ch1 ch3");
			Assert.Equal("0.3", Convert.ToString(Call(gen, "GetExtChartAtt Highlight rpt ch3 Opacity"), System.Globalization.CultureInfo.InvariantCulture));
		}

		[Fact]
		public void CopyTableAndFieldSettings_KeepNamesAndSchema() {
			ProjectGenerator gen = LoadMy();
			AGPTable customers = Table(gen, "customers"), orders = Table(gen, "orders");
			customers.TblCaption = "Clients";
			customers.TblInlineEdit = true;
			// The settings are copied while the target keeps its own name and its four fields.
			Assert.True((bool)Call(gen, "CopyTableSettings customers orders false"));
			Assert.Equal("Clients", orders.TblCaption);
			Assert.True(orders.TblInlineEdit);
			Assert.Equal("orders", orders.TblName);
			Assert.Equal(4, orders.FieldCount);
			customers.FieldItem("name").FldCaption = "Client name";
			// The caption comes from name, while the amount field keeps its own name, type and
			// required flag.
			Assert.True((bool)Call(gen, "CopyFieldSettings customers name orders amount"));
			AGPField amount = orders.FieldItem("amount");
			Assert.Equal("Client name", amount.FldCaption);
			Assert.Equal("amount", amount.FldName);
			Assert.Equal(GlobalData.EWFieldType.decimal_, amount.FldType);
			Assert.False(amount.FldReq);
			Assert.Equal(0x74, amount.FldAttribute);
		}

		// A project on the database with column extra, a custom view on it and a report on
		// customers, after which extra is dropped and email added
		static ProjectGenerator LoadThenAlter() {
			// extra is added before the load so that the project contains it. The second ALTER
			// leaves the project one added and one removed column behind the database.
			TestEnv.MariaDb("ALTER TABLE customers ADD extra INT");
			ProjectGenerator gen = LoadMy();
			Call(gen, "LoadCustomView cv \"SELECT id, extra FROM customers\" false");
			Call(gen, "LoadReport rpt customers");
			TestEnv.MariaDb("ALTER TABLE customers ADD email VARCHAR(80), DROP COLUMN extra");
			return gen;
		}

		static void Restore() {
			TestEnv.MariaDb("ALTER TABLE customers DROP COLUMN IF EXISTS extra, DROP COLUMN IF EXISTS email");
		}

		[Fact]
		public void CheckTableAndCheckDB_CountTheChanges() {
			try {
				ProjectGenerator gen = LoadThenAlter();
				// customers: 1 new and 1 removed field, the table changed; cv no longer loads
				Assert.Equal(3, (int)Call(gen, "CheckTable customers"));
				// CheckDB counts the same three changes; cv's SQL still names extra, which shows
				// up in ProjErr.
				Assert.Equal(3, (int)Call(gen, "CheckDB"));
				Assert.Contains("extra", gen.ProjErr);
				// the view's failure leaves the second linked database checked too
				Call(gen, "LoadLinkDB " + MyArgs);
				// The second link to database pgtest gets the id pgtest1, which the next lines
				// use.
				Call(gen, "LoadLinkDB " + PgArgs);
				Call(gen, "LoadLinkTable pgtest orders my_orders");
				Call(gen, "LoadLinkTable pgtest1 orders pg_orders");
				Table(gen, "pg_orders").DeleteField("amount");
				// Removing amount from the PostgreSQL link table adds one change: 3 + 1 = 4.
				Assert.Equal(4, (int)Call(gen, "CheckDB"));
				// a custom view's enum field counts once its source has other tag values
				Call(gen, "LoadCustomView cv2 \"SELECT id, status FROM customers\" false");
				Assert.Equal(0, (int)Call(gen, "CheckTable cv2"));
				// Appending a label makes the source's tag values differ from cv2's copy, which
				// counts as one change.
				Table(gen, "customers").FieldItem("status").FldTagValues += "|gone,gone";
				Assert.Equal(1, (int)Call(gen, "CheckTable cv2"));
			} finally {
				Restore();
			}
		}

		[Fact]
		public void SynchronizeDB_AppliesTheSchemaAndWritesTheLog() {
			try {
				ProjectGenerator gen = LoadThenAlter();
				TestEnv.Answer("");
				// Every pending change is applied: customers gains email and loses extra, the
				// report follows, and cv keeps a load error. The log goes under ReportFolder with
				// an ADDED line for the new field.
				Sync(gen, "SynchronizeDB false");
				AGPTable customers = Table(gen, "customers");
				Assert.True(customers.FieldExist("email") && !customers.FieldExist("extra"));
				Assert.True(Table(gen, "rpt").FieldExist("email"));
				Assert.NotEqual("", Table(gen, "cv").TblCustomError);
				Assert.StartsWith(AGPVars.ReportFolder, gen.Project.SyncLog);
				Assert.Contains("ADDED   : (Field) customers->email", File.ReadAllText(gen.Project.SyncLog));
			} finally {
				Restore();
			}
		}

		[Fact]
		public void SyncTable_DropsTheRemovedColumnFromTableAndReport() {
			try {
				ProjectGenerator gen = LoadThenAlter();
				TestEnv.Answer("");
				Sync(gen, "SyncTable customers");
				Assert.False(Table(gen, "customers").FieldExist("extra"));
				Assert.False(Table(gen, "rpt").FieldExist("extra"));
			} finally {
				Restore();
			}
		}

		[Fact]
		public void SyncCustomAndSyncReport_ReloadTheirFields() {
			ProjectGenerator gen = LoadMy();
			Call(gen, "LoadCustomView cv \"SELECT id FROM customers\" false");
			Call(gen, "LoadReport rpt customers");
			Table(gen, "cv").TblCustomSQL = "SELECT id, name FROM customers";
			Sync(gen, "SyncCustom cv");
			Assert.Equal(new[] { "id", "name" }, Table(gen, "cv")._Fields.Select(f => f.FldName));
			Table(gen, "rpt").DeleteField("name");
			Sync(gen, "SyncReport rpt");
			Assert.True(Table(gen, "rpt").FieldExist("name"));
		}

		[Fact]
		public void Load_WithAutoSync_AsksKeepOrUpdate() {
			string file = Path.Combine(TestEnv.TempFolder(), "sync.agx");
			TestEnv.MariaDb("ALTER TABLE customers ADD extra INT");
			try {
				ProjectGenerator gen = LoadMy();
				// The project is saved while extra exists; the ALTER at 842 then replaces extra
				// with email before the file is reloaded.
				Call(gen, "Save " + file);
				Assert.Equal("", gen.ProjErr);
				TestEnv.MariaDb("ALTER TABLE customers ADD email VARCHAR(80), DROP COLUMN extra");
				gen = TestEnv.NewGenerator();
				// Answering Keep leaves the saved fields in place. Answering Update, then an empty
				// line, applies the new schema.
				TestEnv.Answer("Keep");
				Call(gen, "Load " + file + " true");
				Assert.True(Table(gen, "customers").FieldExist("extra"));
				gen = TestEnv.NewGenerator();
				TestEnv.Answer("Update", "");
				Call(gen, "Load " + file + " true");
				Assert.True(Table(gen, "customers").FieldExist("email"));
				Assert.False(Table(gen, "customers").FieldExist("extra"));
			} finally {
				TestEnv.MariaDb("ALTER TABLE customers DROP COLUMN IF EXISTS extra, DROP COLUMN IF EXISTS email");
			}
		}

		// A column whose type changes group gets its data type defaults again
		[Fact]
		public void SyncCustomAndLinkTable_TypeGroupChange_ReloadsDataTypeDefaults() {
			TestEnv.MariaDb("ALTER TABLE customers ADD extra INT");
			Pg("ALTER TABLE customers ADD extra INT");
			try {
				ProjectGenerator gen = LoadMy();
				Call(gen, "LoadCustomView cv \"SELECT id, extra FROM customers\" false");
				Call(gen, "LoadLinkDB " + PgArgs);
				Call(gen, "LoadLinkTable pgtest customers pg_customers");
				// An INT field starts with "="; after the column becomes VARCHAR, both the custom
				// view and the link table are expected to switch to LIKE on sync.
				Assert.Equal("=", Table(gen, "cv").FieldItem("extra").FldSrchOpr);
				TestEnv.MariaDb("ALTER TABLE customers MODIFY extra VARCHAR(20)");
				Pg("ALTER TABLE customers ALTER extra TYPE VARCHAR(20)");
				Sync(gen, "SyncCustom cv");
				Assert.Equal("LIKE", Table(gen, "cv").FieldItem("extra").FldSrchOpr);
				Sync(gen, "SyncLinkTable pg_customers");
				Assert.Equal("LIKE", Table(gen, "pg_customers").FieldItem("extra").FldSrchOpr);
			} finally {
				TestEnv.MariaDb("ALTER TABLE customers DROP COLUMN IF EXISTS extra");
				Pg("ALTER TABLE customers DROP COLUMN IF EXISTS extra");
			}
		}

		// A custom view that fails to load keeps its fields
		[Fact]
		public void SyncCustom_LoadFailure_KeepsFields() {
			ProjectGenerator gen = LoadMy();
			Call(gen, "LoadCustomView cv \"SELECT id, name FROM customers\" false");
			// The custom SQL names a column that does not exist. The sync records the error and
			// keeps the two earlier fields.
			Table(gen, "cv").TblCustomSQL = "SELECT id, nosuch FROM customers";
			Sync(gen, "SyncCustom cv");
			Assert.NotEqual("", Table(gen, "cv").TblCustomError);
			Assert.Equal(2, Table(gen, "cv").FieldCount);
		}

		// A report field whose source field is gone counts once, a new source field once; a custom
		// field the report copied from its source is not counted
		[Fact]
		public void CheckDB_ReportCountsItsOwnFields() {
			ProjectGenerator gen = LoadMy();
			Call(gen, "LoadCustomField customers total \"credit*2\"");
			Call(gen, "LoadReport rpt customers");
			// The missing credit counts 1. rpt2's extra field gone counts one more, for 2, while
			// total copied into the reports adds nothing.
			Table(gen, "rpt").DeleteField("credit");
			Assert.Equal(1, (int)Call(gen, "CheckDB"));
			Call(gen, "LoadReport rpt2 customers");
			Table(gen, "rpt2").AddField("gone");
			Assert.Equal(2, (int)Call(gen, "CheckDB"));
		}

		// Every invalid master/detail pair is removed, not one per master
		[Fact]
		public void SyncTable_RemovesEveryInvalidMasterDetail() {
			ProjectGenerator gen = LoadMy();
			// Both relations point at detail columns that do not exist, and SyncTable customers
			// must remove both pairs.
			Call(gen, "AddMasterDetail customers orders");
			Call(gen, "AddMasterDetailRelation customers orders id nosuch1");
			Call(gen, "AddMasterDetail customers customer_orders");
			Call(gen, "AddMasterDetailRelation customers customer_orders id nosuch2");
			Sync(gen, "SyncTable customers");
			Assert.Empty(gen.Project.MasterDetails);
		}

		// CheckTable leaves no one-table schema for SynchronizeDB to apply
		[Fact]
		public void CheckTable_ThenSynchronizeDB_KeepsOtherTables() {
			ProjectGenerator gen = LoadMy();
			// Deleting credit makes CheckTable report a change. A later SynchronizeDB still
			// reloads the whole database: three tables, credit back.
			Table(gen, "customers").DeleteField("credit");
			Assert.NotEqual(0, (int)Call(gen, "CheckTable customers"));
			TestEnv.Answer("");
			Sync(gen, "SynchronizeDB false");
			Assert.Equal(3, gen.Project.DB.TableCount);
			Assert.True(Table(gen, "customers").FieldExist("credit"));
		}
	}
}
