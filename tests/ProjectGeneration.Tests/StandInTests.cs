/*
 * Drives a project generator through host script lines with TestEnv.Call, putting console answers
 * in place with TestEnv.Answer before any call that prompts. SavedProject builds a project on the
 * test database, saves it and rewrites root attributes in the saved XML, so a later Load meets an
 * older version or an encrypted remote URL. Encrypt produces values in the format the loader
 * decrypts, and Output captures what a call prints. SyncRenamed changes the live schema and undoes
 * it in a finally block so the other tests see the original columns.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Xunit;

namespace ProjectGeneration.Tests {
	// The jobs that go through the stand-ins of the outside components (converter, prompt,
	// mapping dialog, status window)
	public class StandInTests {

		// A project on the MariaDB test database, saved in a new folder, with these root attributes
		static string SavedProject(params string[] attributes) {
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Call(gen, TestEnv.LoadDb);
			Assert.Equal("", gen.ProjErr);
			string file = Path.Combine(TestEnv.TempFolder(), "shop.agx");
			TestEnv.Call(gen, "Save " + file);
			Assert.Equal("", gen.ProjErr);
			XmlDocument xd = new XmlDocument();
			xd.Load(file);
			// Arguments are read as name/value pairs, so the count must be even; ("Version",
			// "16.0.0") sets Version="16.0.0" on the root element.
			for (int i = 0; i < attributes.Length; i += 2) xd.DocumentElement.SetAttribute(attributes[i], attributes[i + 1]);
			// Saving back to the same path means the next Load reads the patched attributes.
			xd.Save(file);
			return file;
		}

		// Runs the action with the console output captured
		static string Output(Action action) {
			TextWriter saved = Console.Out;
			StringWriter sw = new StringWriter();
			Console.SetOut(sw);
			try {
				action();
			} finally {
				// Restoring in finally keeps a throwing action from leaving Console.Out redirected
				// for the tests that follow.
				Console.SetOut(saved);
			}
			return sw.ToString();
		}

		// The team-key cipher of Common.DecryptField: base64(IV + AES-256-CBC), key = SHA-256(team key)
		static string Encrypt(string text, string key) {
			using (Aes aes = Aes.Create())
			using (SHA256 sha = SHA256.Create()) {
				// SHA-256 yields 32 bytes, which makes this AES-256 whatever the length of the
				// team key.
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
				// A fresh random IV on each call means the same text encrypts differently every
				// time, so the IV must travel with the ciphertext.
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				using (ICryptoTransform enc = aes.CreateEncryptor()) {
					// Layout is the 16-byte IV followed by the CBC ciphertext with the default
					// PKCS7 padding, all base64-encoded.
					return Convert.ToBase64String(aes.IV.Concat(enc.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
				}
			}
		}

		[Fact]
		public void LoadOfOlderFileLoadsTheConvertedFile() {
			// An older Version marks the file as one that must be converted before it loads.
			string file = SavedProject("Version", "16.0.0");
			string old = Path.ChangeExtension(file, "agp");
			File.Move(file, old);
			ProjectGenerator gen = TestEnv.NewGenerator();
			// No lines means a single empty answer for any question the conversion asks.
			TestEnv.Answer();
			TestEnv.Call(gen, "Load " + old + " false");
			Assert.Equal("", gen.ProjErr);
			Assert.True(gen.ProjInit);
			// Conversion writes a .agx file beside the .agp, and the generator then points at that
			// file.
			Assert.True(File.Exists(file));
			Assert.Equal(AGPVars.ProductFullVersion, gen.Project.Version);
			Assert.Equal(file, AGPVars.ProjectFileName);
			Assert.True(gen.IsDirty());
		}

		[Fact]
		public void ImportReportProjAddsTheReportsOfTheFile() {
			string file = SavedProject();
			string report = Path.Combine(Path.GetDirectoryName(file), "sales.ewr");
			// Two REPORT tables are defined, one on orders and one on customers, besides a plain
			// TABLE entry for orders.
			File.WriteAllText(report, "<Project Version=\"12.0.3\"><Database><Table TblName=\"orders\" TblType=\"TABLE\"/>"
				+ "<Table TblName=\"sales\" TblType=\"REPORT\" TblRptSrc=\"orders\" TblLoaded=\"1\"><Field FldName=\"amount\"/><Field FldName=\"ordered\"/><Chart ChartName=\"ByMonth\"/></Table>"
				+ "<Table TblName=\"top\" TblType=\"REPORT\" TblRptSrc=\"customers\" TblLoaded=\"1\"><Field FldName=\"name\"/><Chart ChartName=\"Top\"/></Table></Database></Project>");
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Call(gen, "Load " + file + " false");
			Assert.Equal(true, TestEnv.Call(gen, "ImportReportProj " + report));
			Assert.Equal("", gen.ProjErr);
			// Expected order is the database tables followed by the imported reports, with no
			// second orders entry for the file's TABLE.
			Assert.Equal(new[] { "customers", "customer_orders", "orders", "sales", "top" }, gen.Project.DB._Tables.Select(t => t.TblName));
			Assert.Equal(new[] { "amount", "ordered" }, gen.Project.DB.TableItem("sales")._Fields.Select(f => f.FldName));
			Assert.Equal("ByMonth", Assert.Single(gen.Project.DB.TableItem("sales")._Charts).ChartName);
			Assert.Equal("Top", Assert.Single(gen.Project.DB.TableItem("top")._Charts).ChartName);
			// A missing file returns false and sets ProjErr rather than throwing.
			Assert.Equal(false, TestEnv.Call(gen, "ImportReportProj " + report + ".none"));
			Assert.Equal("File '" + report + ".none' not exists.", gen.ProjErr);
		}

		[Fact]
		public void EncryptedGitRemoteUrlAsksTheTeamKey() {
			// A random key per run keeps the value from matching anything left over from an
			// earlier run.
			string key = "team-" + Guid.NewGuid().ToString("N");
			string file = SavedProject("GitRemoteUrl", Encrypt("https://git.example.org/shop.git", key));
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Answer(key);
			// Output is captured so the test can check that the key prompt was shown.
			string shown = Output(() => TestEnv.Call(gen, "Load " + file + " false"));
			Assert.Contains("Team Encryption Key", shown);
			Assert.Equal("", gen.ProjErr);
			Assert.True(gen.ProjInit);
		}

		[Fact]
		public void WrongTeamKeyLeavesNoProject() {
			string file = SavedProject("GitRemoteUrl", Encrypt("https://git.example.org/shop.git", "right key"));
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Answer("wrong key");
			TestEnv.Call(gen, "Load " + file + " false");
			Assert.Contains("Invalid Team Encryption Key", gen.ProjErr);
			Assert.False(gen.ProjInit);
		}

		// Syncs customers after its column name was renamed to full_name, answering the mapping
		static AGPTable SyncRenamed(string answer) {
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Call(gen, TestEnv.LoadDb);
			gen.Project.ProjVar = "st" + Guid.NewGuid().ToString("N"); // the sync log is named by ProjVar and the second
			// The caption is set so the test can see whether the old field's settings reach the
			// renamed column.
			gen.Project.DB.TableItem("customers").FieldItem("name").FldCaption = "Customer name";
			TestEnv.MariaDb("ALTER TABLE customers RENAME COLUMN name TO full_name");
			try {
				// The answer is the old field name to map the new column onto; an empty line
				// leaves it unmapped.
				TestEnv.Answer(answer);
				string shown = Output(() => TestEnv.Call(gen, "SyncTable customers"));
				Assert.Contains("New field full_name", shown);
			} finally {
				TestEnv.MariaDb("ALTER TABLE customers RENAME COLUMN full_name TO name");
			}
			Assert.Equal("", gen.ProjErr);
			AGPTable tbl = gen.Project.DB.TableItem("customers");
			// In both cases the old field is gone after the sync.
			Assert.False(tbl.FieldExist("name"));
			return tbl;
		}

		[Fact]
		public void SyncTableMapsRenamedColumnsToOldFields() {
			Assert.Equal("Customer name", SyncRenamed("name").FieldItem("full_name").FldCaption);
		}

		[Fact]
		public void SyncTableWithoutMappingDropsTheOldFieldSettings() {
			Assert.Equal("full_name", SyncRenamed("").FieldItem("full_name").FldCaption);
		}

		[Fact]
		public void UnregisteredGenerationWritesTheProductHeaderAndFooter() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Call(gen, TestEnv.LoadDb);
			string dest = TestEnv.TempFolder();
			TestEnv.Call(gen, "SetV Destination " + dest);
			TestEnv.Call(gen, "SetV HeaderLogo \"My Shop\"");
			TestEnv.Call(gen, "SetV FooterText \"Shop footer\"");
			// The single empty line answers whatever the status window asks during generation.
			TestEnv.Answer();
			TestEnv.Call(gen, "GenScript");
			Assert.Equal("", gen.ProjErr);
			string header = AGPVars.ProductDispName + " " + AGPVars.ProductMetaVersion;
			// The year comes from DateTime.Now, so the expected footer follows the current year.
			string footer = "&copy;" + DateTime.Now.Year + " Sample Works Inc. All rights reserved.";
			string index = File.ReadAllText(Path.Combine(dest, "index.html"));
			Assert.Contains("<header>" + header + "</header>", index);
			Assert.Contains("<footer>" + footer, index);
			// The HeaderLogo set above is replaced by the product header, so its text must not
			// appear.
			Assert.DoesNotContain("My Shop", index);
		}
	}
}
