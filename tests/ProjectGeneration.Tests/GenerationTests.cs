/*
 * Exercises generation from start to finish. Each test loads the shared test database through
 * TestEnv, points Destination at a fresh temp folder and calls commands by name through
 * TestEnv.Call. It then inspects the files written, the text in ProjErr or the project model.
 * Loaded and Generate are the common setup and run steps, and Generate fails the test unless
 * GenScript returns an existing JSON path with no error. Some tests change state outside the temp
 * folders, such as unpacked templates under AGPVars.AppDataFolder, a folder under the install's
 * extensions or a registry value, and undo it afterwards. Node runs a one-line script through the
 * node executable to check the syscode output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace ProjectGeneration.Tests {
	// Generation with the stand-in template, syscode and Node.js module: GenScript, RunCacheScript,
	// CreateSyscodeFile, RunScriptFunction
	public class GenerationTests {

		// A project on the MariaDB test database generating into a new folder
		static ProjectGenerator Loaded(out string dest) {
			// The ProjErr check stops the test here if the database could not be loaded, so later
			// asserts do not fail for an unrelated reason.
			ProjectGenerator gen = TestEnv.NewGenerator();
			TestEnv.Call(gen, TestEnv.LoadDb);
			Assert.Equal("", gen.ProjErr);
			dest = TestEnv.TempFolder();
			// Destination is set through the same SetV command a host would use, so everything
			// GenScript writes lands under dest, which the tests list and read afterwards.
			TestEnv.Call(gen, "SetV Destination " + dest);
			return gen;
		}

		static string Generate(ProjectGenerator gen) {
			// GenScript returns the path of the JSON script it wrote as a string; the failure
			// tests below instead expect an empty string back and a message in ProjErr.
			string json = (string)TestEnv.Call(gen, "GenScript");
			Assert.Equal("", gen.ProjErr);
			Assert.True(File.Exists(json), json);
			return json;
		}

		// Where generation wrote a table's page of the given control
		static string Page(ProjectGenerator gen, string table, string item) {
			// ItemDest is read from the control item, so this gives a usable path only after
			// GenScript has run; item is the control id, for example "list" or the tagged
			// "data|json".
			return gen.Project.DB.TableItem(table).ControlList.Item(item).ItemDest;
		}

		static string Node(string script) {
			// The script goes inside double quotes on the node command line, so it must not
			// contain double quotes itself; callers use single-quoted JavaScript strings instead.
			ProcessStartInfo psi = new ProcessStartInfo("node", "-e \"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process p = Process.Start(psi)) {
				// Standard error is appended after standard output so that a nonzero exit shows
				// node's message in the assertion; on success the trimmed text is what the script
				// logged.
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				Assert.True(p.ExitCode == 0, output);
				return output.Trim();
			}
		}

		static string InstallFile(string name) {
			// Resolves paths such as "templates/default.zip" or "syscode/syscode.xml" against
			// Host.Program.InstallFolder().
			return Path.Combine(Host.Program.InstallFolder(), name);
		}

		// The tagged table control (data|json) is counted by its own item; the language file holds
		// the captions of the tables and fields
		[Fact]
		public void GenScriptWritesTablePagesAndProjectFiles() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			// Turning off TblGen for orders must leave that table with no controls and no files,
			// which is checked below; the caption changes feed the index and the language file.
			gen.Project.DB.TableItem("orders").TblGen = false;
			gen.Project.DB.TableItem("customers").TblCaption = "Clients";
			gen.Project.DB.TableItem("customers").FieldItem("name").FldCaption = "Client name";
			gen.Project.DB.TableItem("customers").FieldItem("status").FldCaption = ""; // a last field without phrases
			Generate(gen);

			string page = File.ReadAllText(Page(gen, "customers", "list"));
			// The expected field list comes from the loaded model, so the asserts follow the
			// table's real column order; flds[1] is the field listed right after id.
			string[] flds = gen.Project.DB.TableItem("customers")._Fields.Select(f => f.FldName).ToArray();
			foreach (string fld in flds)
				Assert.Contains("<tr><th>" + fld + "</th>", page);
			// amount is a field of orders, so its absence shows the customers page holds only its
			// own fields.
			Assert.DoesNotContain("amount", page);
			Assert.Contains("<tr><th>id</th><td>key</td></tr>", page);
			Assert.Contains("Fields: " + string.Join(", ", flds), page);
			// The expected text mixes a bare \n and a \r\n, so this asserts the exact line endings
			// in the output, not only the item order.
			Assert.Contains("<ul>\n\t<li>id</li>\r\n\t<li>" + flds[1] + "</li>", page);
			// The heading keeps the @Html.Raw expression as literal text, so the template emits it
			// unevaluated during generation.
			Assert.Contains("<h1>@Html.Raw(Language.Phrase(\"TblCaption\")): customers</h1>", page);
			Assert.Contains("<header>" + gen.Project.HeaderLogo + "</header>", page);
			Assert.Contains("<footer>" + gen.Project.FooterText + "</footer>", page);
			// The JSON page lists the names as a quoted array separated by comma and space, e.g.
			// ["id", "name", ...].
			Assert.Contains("\"fields\": [\"" + string.Join("\", \"", flds) + "\"]", File.ReadAllText(Page(gen, "customers", "data|json")));
			Assert.Equal(0, gen.Project.DB.TableItem("orders").ControlList.Count());
			Assert.Empty(Directory.GetFiles(dest, "orders*"));

			string index = File.ReadAllText(Path.Combine(dest, "index.html"));
			// Clients is the caption set above, and 5 must match the number of customers fields in
			// the test database.
			Assert.Contains("<li>Clients (5 fields)</li>", index);
			Assert.DoesNotContain("Orders", index);
			Assert.Contains("<footer>" + gen.Project.FooterText + " - Generated from template default</footer>", index);
			Assert.True(File.Exists(Path.Combine(dest, "assets", "css", "site.css")));
			Assert.True(File.Exists(Path.Combine(dest, "readme.txt")));
			// config.xml is parsed as XML, so this also fails if the generated file is not well
			// formed.
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(dest, "config.xml"));
			Assert.NotNull(config.SelectSingleNode("/configuration/project/table[@name='customers']"));
			string lang = File.ReadAllText(Path.Combine(dest, "lang", "english.json"));
			Assert.Contains("\"caption\": \"Clients\"", lang);
			Assert.Contains("\"name\": {\"caption\": \"Client name\"}", lang);
			// Checks that no comma is left before a closing brace, the case the empty status
			// caption sets up.
			Assert.DoesNotContain(", }", lang);
			Assert.True(File.Exists(Path.Combine(dest, "lang", "english.xml")));
			Assert.True(File.Exists(Path.Combine(dest, "locale", "en-US.json")));
		}

		[Fact]
		public void RunCacheScriptWritesPagesAgain() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			TestEnv.Call(gen, "SetV ProjVar Shop"); // the cache's project JSON is shop.json, not Shop.json
			Generate(gen);
			// The paths are taken before deleting so that RunCacheScript, without a new GenScript,
			// is shown to write the same files again.
			string page = Page(gen, "customers", "list"), index = Path.Combine(dest, "index.html");
			File.Delete(page);
			File.Delete(index);
			TestEnv.Call(gen, "RunCacheScript");
			Assert.Contains("<tr><th>credit</th>", File.ReadAllText(page));
			Assert.True(File.Exists(index));
		}

		// Every content block of a non-function fragment is kept
		[Fact]
		public void CreateSyscodeFileWritesEveryFragment() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			string file = Path.Combine(TestEnv.TempFolder(), "syscode.js");
			// CreateSyscodeFile needs no database or project and returns true once the file is
			// written.
			Assert.Equal(true, TestEnv.Call(gen, "CreateSyscodeFile " + file));
			XmlDocument list = new XmlDocument();
			list.Load(InstallFile("syscode/syscode.xml"));
			// Reads the id of every fragment marked function='1' in syscode.xml, so the expected
			// names follow that list.
			string[] functions = list.SelectNodes("//file[@function='1']/@id").Cast<XmlNode>().Select(n => n.Value).ToArray();
			// the helpers of the other fragments (core.js) and every function fragment
			string names = string.Join(",", new[] { "StringBuilder", "LoadCurrent" }.Concat(functions));
			// Node requires the written module and prints typeof global[name] for each name,
			// comma-joined; every entry must be "function", one per name, which shows the module
			// defines them as globals.
			Assert.Equal(string.Join(",", names.Split(',').Select(n => "function")), Node("require('" + file + "'); console.log('" + names + "'.split(',').map(n => typeof global[n]).join())"));
		}

		[Fact]
		public void RunScriptFunctionReturnsItsText() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			Generate(gen);
			// RunScriptFunction runs the named template function and returns its text, here after
			// a generation with the default template.
			Assert.Equal("Generated from template default", TestEnv.Call(gen, "RunScriptFunction Copyright"));
		}

		[Fact]
		public void MissingExtensionCancelAborts() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			// missing.zip and missing.xml do not exist, so loading the extension fails during
			// GenScript; TestEnv.Answer supplies the reply to the question the generator then
			// asks.
			TestEnv.Call(gen, "AddExtension Missing missing.zip missing.xml");
			TestEnv.Answer("Cancel");
			Assert.Equal("", TestEnv.Call(gen, "GenScript"));
			Assert.Equal("Error in loading the 'Missing' extension. Generation aborted.", gen.ProjErr);
			// After Cancel no file has been written at the top of the destination folder.
			Assert.Empty(Directory.GetFiles(dest));
		}

		[Fact]
		public void MissingExtensionIgnoreGoesOn() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			TestEnv.Call(gen, "AddExtension Missing missing.zip missing.xml");
			TestEnv.Answer("Ignore");
			Generate(gen);
			// With Ignore the extension is switched off in the project and generation continues
			// without it.
			Assert.False(gen.Project.ExtensionItem("Missing").Enabled);
			Assert.True(File.Exists(Page(gen, "customers", "list")));
		}

		[Fact]
		public void NewerTemplateVersionAborts() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			// The unique folder name keeps this template's unpacked copy under AppDataFolder apart
			// from other runs; that copy is deleted by the same name at the end.
			string folder = Path.Combine(TestEnv.TempFolder(), "newer" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string control = File.ReadAllText(InstallFile("templates/default/control.xml"));
			// Only control.xml goes in the zip, with its version raised, so the test relies on the
			// version check failing before other template files are read.
			File.WriteAllText(Path.Combine(folder, "control.xml"), control.Replace("version=\"17.0\"", "version=\"99.0\""));
			ZipFile.CreateFromDirectory(folder, folder + ".zip");
			TestEnv.Call(gen, "SetV Template " + folder + ".zip");
			Assert.Equal("", TestEnv.Call(gen, "GenScript"));
			Assert.Contains("Template version (99.0) newer than software version", gen.ProjErr);
			// The template was unpacked under AppDataFolder in a folder named after the zip;
			// removing it keeps later runs from reusing this copy.
			Directory.Delete(Path.Combine(AGPVars.AppDataFolder, Path.GetFileName(folder)), true);
		}

		[Fact]
		public void TemplateErrorInNodeFailsGeneration() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			string folder = Path.Combine(TestEnv.TempFolder(), "broken" + Guid.NewGuid().ToString("N"));
			ZipFile.ExtractToDirectory(InstallFile("templates/default.zip"), folder);
			// table.html becomes a single expression on a property that does not exist, so the
			// error arises when the table page script runs in Node.
			File.WriteAllText(Path.Combine(folder, "table.html"), "<!--##=TABLE.NoSuchProperty.Name##-->");
			ZipFile.CreateFromDirectory(folder, folder + ".zip");
			TestEnv.Call(gen, "SetV Template " + folder + ".zip");
			Assert.Equal("", TestEnv.Call(gen, "GenScript"));
			// The message begins with the output path of the failing page, the customers file in
			// dest.
			Assert.StartsWith("Generation failed: " + Path.Combine(dest, "customers"), gen.ProjErr);
			Directory.Delete(Path.Combine(AGPVars.AppDataFolder, Path.GetFileName(folder)), true);
		}

		[Fact]
		public void ProjectWithoutTablesAborts() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// A new generator has no database loaded, so GenScript stops at this check.
			Assert.Equal("", TestEnv.Call(gen, "GenScript"));
			Assert.Equal("No tables found in the Database. Generation aborted.", gen.ProjErr);
		}

		// An extension's copy control keeps its "*.*" pattern and copies its folder
		[Fact]
		public void ExtensionCopyControlCopiesAllFiles() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			// The extension folder is made directly under the install's extensions folder with a
			// unique name and removed in finally.
			string name = "copy" + Guid.NewGuid().ToString("N"), folder = InstallFile("extensions/" + name);
			Directory.CreateDirectory(Path.Combine(folder, "files"));
			try {
				File.WriteAllText(Path.Combine(folder, "files", "extension.txt"), "from the extension");
				// The .zip is plain text, not an archive; only the copy control in the XML is
				// exercised.
				File.WriteAllText(Path.Combine(folder, name + ".zip"), "template");
				// CtrlIFolder="files" with CtrlIFiles="*.*" should copy the whole files folder
				// into dest, which the assert after finally checks.
				File.WriteAllText(Path.Combine(folder, name + ".xml"), "<extension name=\"" + name + "\"><file>" + name + ".zip</file><Metadata version=\"17.0\"/>" +
					"<Control CtrlID=\"extfiles\" CtrlType=\"copy\" CtrlAction=\"add\" CtrlIFolder=\"files\" CtrlIFiles=\"*.*\" CtrlOverwrite=\"true\"/></extension>");
				TestEnv.Call(gen, "AddExtension " + name + " " + name + ".zip " + name + ".xml");
				Generate(gen);
			} finally {
				Directory.Delete(folder, true);
			}
			// Read after the extension folder is deleted, so the text must have been copied into
			// dest during Generate.
			Assert.Equal("from the extension", File.ReadAllText(Path.Combine(dest, "extension.txt")));
		}

		// The JSON language file takes a tag value's caption from its FldTagCaption phrase
		[Fact]
		public void JsonLanguageFileUsesTranslatedTagCaption() {
			string dest;
			ProjectGenerator gen = Loaded(out dest);
			// Same versioned settings path the host uses; the old value is kept so finally can
			// write it back.
			string general = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\General";
			object old;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(general)) {
				old = key.GetValue("LanguageFieldAttributes");
				// Adding FldTagValues to the language field attributes is what brings tag captions
				// into the language file.
				key.SetValue("LanguageFieldAttributes", "FldCaption,FldTagValues");
			}
			try {
				// status gets two tag values, each written as value,caption and joined by |.
				gen.Project.DB.TableItem("customers").FieldItem("status").FldTagValues = "active,Active|inactive,Inactive";
				gen.Project.FieldPhrases.Add(new AGPLanguage.AGFieldPhrase { LanguageId = gen.Project.Language.GetFileId("english.xml"), TableName = "customers", FieldName = "status", FieldAttribute = "FldTagCaption1", Phrase = "Aktiv" });
				Generate(gen);
			} finally {
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(general)) key.SetValue("LanguageFieldAttributes", old);
			}
			// The translated phrase, not the tag's own caption, must reach english.json.
			Assert.Contains("Aktiv", File.ReadAllText(Path.Combine(dest, "lang", "english.json")));
		}
	}
}
