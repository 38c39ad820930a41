/*
 * Tests the project model through the generator's named commands. These cover creating and
 * deleting a project, typed settings, master/detail links, custom scripts and code base, language
 * phrases, extensions and their attributes, menu import, and saving and loading project files.
 * Shop gives a generator with a project named Shop, optionally with the test database loaded, and
 * Write puts a text file into a temp folder for the import tests. Most checks compare a command's
 * boolean or value result, then read the model directly through gen.Project. The file tests
 * round-trip a project through Save and Load and compare the results part by part and text by
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using ProjectGeneration;
using Xunit;

namespace ProjectGeneration.Tests {
	// The project model and the project-file jobs
	public class ProjectTests {

		// A generator with a new project, with the MariaDB test database loaded when asked
		static ProjectGenerator Shop(bool withDb) {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// The database is loaded after AddProj so that it belongs to the Shop project.
			TestEnv.Call(gen, "AddProj Shop");
			if (withDb) {
				TestEnv.Call(gen, TestEnv.LoadDb);
				Assert.Equal("", gen.ProjErr);
			}
			return gen;
		}

		static string Write(string folder, string name, string text) {
			string path = Path.Combine(folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void NewProject() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// The name contains a space, so it is quoted for the command parser.
			TestEnv.Call(gen, "AddProj \"My Shop\"");
			Assert.Equal("My Shop", gen.GetV("ProjName"));
			Assert.Equal(0, TestEnv.Call(gen, "DBCnt"));
			// ProjInit stays false until a database is loaded.
			Assert.Equal(false, TestEnv.Call(gen, "ProjInit"));
			Assert.Empty((AGPMenus)TestEnv.Call(gen, "MenuList"));
			Assert.Empty((AGPExtensions)TestEnv.Call(gen, "Extensions"));
			TestEnv.Call(gen, TestEnv.LoadDb);
			Assert.Equal(1, TestEnv.Call(gen, "DBCnt"));
			Assert.Equal(true, TestEnv.Call(gen, "ProjInit"));
			// Loading the database creates one menu item per table of the test database, in this
			// order.
			Assert.Equal(new[] { "customers", "customer_orders", "orders" }, ((AGPMenus)TestEnv.Call(gen, "MenuList")).Select(m => m.MenuUrl));
			TestEnv.Call(gen, "DeleteProj");
			// DeleteProj leaves a default project named project1 with no database.
			Assert.Equal("project1", gen.GetV("ProjName"));
			Assert.Equal(0, TestEnv.Call(gen, "DBCnt"));
		}

		[Fact]
		public void Settings() {
			ProjectGenerator gen = Shop(false);
			Assert.Equal(true, TestEnv.Call(gen, "SetV ProjName Shop2"));
			Assert.Equal("Shop2", gen.GetV("ProjName"));
			Assert.Equal(false, TestEnv.Call(gen, "SetV SessTimeOut abc")); // the int property refuses it
			Assert.Equal(0, gen.GetV("SessTimeOut"));
			Assert.Equal("0", gen.GetV("NodeWriteFileSync")); // default of the settings file
			Assert.Equal(true, TestEnv.Call(gen, "SetV NodeWriteFileSync 1"));
			Assert.Equal(true, gen.GetV("NodeWriteFileSync")); // typed Boolean by the settings file
			// An unknown name is accepted and stored as a new String property holding the text.
			Assert.Equal(true, TestEnv.Call(gen, "SetV MyNewSetting 12"));
			Assert.Equal("12", gen.GetV("MyNewSetting"));
			Assert.Equal("String", gen.Project.PropertyItem("MyNewSetting").Type);
			gen.Project.Properties.RemoveAll(p => p.Id == "ThemeMainHeaderBackColor");
			Assert.Equal("#3c8dbc", gen.GetV("ThemeMainHeaderBackColor")); // default of the settings file's Theme section
		}

		[Fact]
		public void MasterDetail() {
			ProjectGenerator gen = Shop(true);
			Assert.Equal(true, TestEnv.Call(gen, "AddMasterDetail customers orders"));
			TestEnv.Call(gen, "AddMasterDetailRelation customers orders id customer_id");
			// Adding the same relation twice still leaves a single entry.
			TestEnv.Call(gen, "AddMasterDetailRelation customers orders id customer_id");
			AGPRelation rel = Assert.Single(gen.Project.MasterDetailItem("customers", "orders").Relations);
			Assert.Equal("customer_id", rel.DetailField);
			TestEnv.Call(gen, "DeleteMasterDetailRelation customers orders id customer_id");
			Assert.Empty(gen.Project.MasterDetailItem("customers", "orders").Relations);
			TestEnv.Call(gen, "DeleteMasterDetail customers orders");
			Assert.False(gen.Project.MasterDetailExist("customers", "orders"));
		}

		[Fact]
		public void CustomScriptsAndCodeBase() {
			ProjectGenerator gen = Shop(false);
			// The six keys name a script by group, scope, event and three more positions, all
			// empty except the table name orders.
			string keys = "\"Server Events\" Table-Specific Row_Inserting \"\" orders \"\"";
			Assert.Equal(true, TestEnv.Call(gen, "AddCustomScript " + keys + " \"// mine\""));
			// A second add with the same keys is refused and the first code is kept.
			Assert.Equal(false, TestEnv.Call(gen, "AddCustomScript " + keys + " \"// again\""));
			Assert.Equal("// mine", TestEnv.Call(gen, "GetCustomScript " + keys));
			// The same event for another table has no script and reads as an empty string.
			Assert.Equal("", TestEnv.Call(gen, "GetCustomScript \"Server Events\" Table-Specific Row_Inserting \"\" customers \"\""));
			Assert.Equal(true, TestEnv.Call(gen, "UpdateCustomScript " + keys + " \"// changed\""));
			// LoadCustomScriptCode reads the same stored code as GetCustomScript.
			Assert.Equal("// changed", TestEnv.Call(gen, "LoadCustomScriptCode " + keys));
			Assert.Equal(true, TestEnv.Call(gen, "DeleteCustomScript " + keys));
			Assert.Equal("", TestEnv.Call(gen, "LoadCustomScriptCode " + keys));
			// Updating a deleted script fails rather than recreating it.
			Assert.Equal(false, TestEnv.Call(gen, "UpdateCustomScript " + keys + " \"// changed\""));
			// LoadCodeBase returns the starting code for the event, which here begins with a
			// comment line.
			Assert.StartsWith("// Row Inserting event", (string)TestEnv.Call(gen, "LoadCodeBase \"Server Events\" Table-Specific Row_Inserting"));
			Assert.Equal(true, TestEnv.Call(gen, "CodeBaseExist \"Server Events\" Global Page_Loading"));
			// Page_Loading exists in the code base for the Global scope but not for
			// Table-Specific.
			Assert.Equal(false, TestEnv.Call(gen, "CodeBaseExist \"Server Events\" Table-Specific Page_Loading"));
		}

		[Fact]
		public void LanguagePhrases() {
			ProjectGenerator gen = Shop(false);
			gen.Project.TablePhrases.Add(new AGPLanguage.AGTablePhrase { LanguageId = "en-US", TableName = "orders", TableAttribute = "TblCaption", Phrase = "Orders" });
			// A table attribute can carry a dotted chart path such as Chart1.ChartCaption.
			gen.Project.TablePhrases.Add(new AGPLanguage.AGTablePhrase { LanguageId = "en-US", TableName = "orders", TableAttribute = "Chart1.ChartCaption", Phrase = "Sales" });
			gen.Project.FieldPhrases.Add(new AGPLanguage.AGFieldPhrase { LanguageId = "en-US", TableName = "orders", FieldName = "amount", FieldAttribute = "FldCaption", Phrase = "Amount" });
			gen.Project.ProjectPhrases.Add(new AGPLanguage.AGProjectPhrase { LanguageId = "en-US", ProjectAttribute = "ProjName", Phrase = "Shop" });
			// Menu phrases are set through SetMenuPhrase with the menu id passed as text.
			gen.Project.Language.SetMenuPhrase("en-US", "3", "MenuText", "All orders");
			string dir = TestEnv.TempFolder();
			string file = Path.Combine(dir, "phrases.xml");
			Assert.Equal(true, TestEnv.Call(gen, "SaveLanguagePhrasesToFile " + file));
			// The four phrase lists are serialized into one JSON array as a snapshot to compare
			// after reloading.
			string json = JArray.FromObject(new object[] { gen.Project.ProjectPhrases, gen.Project.MenuPhrases, gen.Project.TablePhrases, gen.Project.FieldPhrases }).ToString();

			// AddProj Other starts a new project, so the load below must bring back all four lists
			// from the file alone.
			TestEnv.Call(gen, "AddProj Other");
			Assert.Equal(true, TestEnv.Call(gen, "LoadLanguagePhrasesFromFile " + file));
			Assert.Equal(json, JArray.FromObject(new object[] { gen.Project.ProjectPhrases, gen.Project.MenuPhrases, gen.Project.TablePhrases, gen.Project.FieldPhrases }).ToString());

			// A TablePhrase with no attributes makes the whole load fail.
			string bad = Write(dir, "bad.xml", "<Phrases><TablePhrase/></Phrases>");
			Assert.Equal(false, TestEnv.Call(gen, "LoadLanguagePhrasesFromFile " + bad));
			Assert.NotEqual("", gen.ProjErr);
			Assert.Equal(2, gen.Project.TablePhrases.Count); // kept
		}

		[Fact]
		public void AddAndDeleteExtension() {
			ProjectGenerator gen = Shop(true);
			Assert.Equal(false, TestEnv.Call(gen, "AddExtension Highlight \"\" missing.xml")); // registered, no add-on found
			Assert.Equal(true, TestEnv.Call(gen, "DeleteExtension Highlight"));
			// With highlight.xml present the add succeeds, and adding it a second time is refused.
			Assert.Equal(true, TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml"));
			Assert.Equal(false, TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml"));
			// Although the template argument was empty, the item gets highlight.zip from the
			// add-on.
			Assert.Equal("highlight.zip", gen.Project.ExtensionItem("Highlight").Template);
			Assert.Equal(true, TestEnv.Call(gen, "DeleteExtension Highlight"));
			// Deleting an extension that is already gone returns false.
			Assert.Equal(false, TestEnv.Call(gen, "DeleteExtension Highlight"));
		}

		// Defaults come from the add-on; values set by the host keep the type it declares
		[Fact]
		public void ExtensionAttributes() {
			ProjectGenerator gen = Shop(true);
			// Chart1 is loaded on orders so chart-level attributes have a target.
			TestEnv.Call(gen, "LoadChart Chart1 orders");
			TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml");
			// The add-on's default for MinLength comes back as the int 3; an unknown extension
			// gives null.
			Assert.Equal(3, TestEnv.Call(gen, "GetExtDefault Highlight field MinLength"));
			Assert.Null(TestEnv.Call(gen, "GetExtDefault Nothing Field MinLength"));
			// Before any set, the chart attribute holds the add-on's default, the double 0.5.
			Assert.Equal(0.5, TestEnv.Call(gen, "GetExtChartAtt Highlight orders Chart1 Opacity"));
			Assert.Equal(true, TestEnv.Call(gen, "SetExtProjAtt Highlight HighlightColor #ff0000"));
			// The text 1 becomes true and 0 false because the add-on declares these attributes
			// Boolean; 0.75 and 7 likewise come back as a double and an int.
			Assert.Equal(true, TestEnv.Call(gen, "SetExtDbAtt Highlight HighlightAll 1"));
			Assert.Equal(true, TestEnv.Call(gen, "SetExtTblAtt Highlight customers Enabled 0"));
			Assert.Equal(true, TestEnv.Call(gen, "SetExtChartAtt Highlight orders Chart1 Opacity 0.75"));
			Assert.Equal(true, TestEnv.Call(gen, "SetExtFldAtt Highlight orders amount MinLength 7"));
			// A field that does not exist cannot take an attribute.
			Assert.Equal(false, TestEnv.Call(gen, "SetExtFldAtt Highlight orders nofield MinLength 7"));
			Assert.Equal("#ff0000", TestEnv.Call(gen, "GetExtProjAtt Highlight HighlightColor"));
			Assert.Equal(true, TestEnv.Call(gen, "GetExtDbAtt Highlight HighlightAll"));
			Assert.Equal(false, TestEnv.Call(gen, "GetExtTblAtt Highlight customers Enabled"));
			Assert.Equal(0.75, TestEnv.Call(gen, "GetExtChartAtt Highlight orders Chart1 Opacity"));
			Assert.Equal(7, TestEnv.Call(gen, "GetExtFldAtt Highlight orders amount MinLength"));
		}

		[Fact]
		public void ViewAndEditTemplateExtensions() {
			ProjectGenerator gen = Shop(false);
			// Both template extensions are found through their XML files; nothing.xml is not
			// found, so that add returns false.
			Assert.Equal(true, TestEnv.Call(gen, "AddViewTemplateExtension Stars stars.xml"));
			Assert.Equal(true, TestEnv.Call(gen, "AddEditTemplateExtension Slider slider.xml"));
			Assert.Equal(false, TestEnv.Call(gen, "AddViewTemplateExtension Nothing nothing.xml"));
			Assert.True(gen.Project.ExtensionItem("Stars").IsViewTemplate);
			Assert.True(gen.Project.ExtensionItem("Slider").IsEditTemplate && gen.Project.ExtensionItem("Slider").Enabled);
			Assert.EndsWith("slider", gen.Project.ExtensionItem("Slider").Folder);
		}

		[Fact]
		public void LoadMenuFromXml() {
			ProjectGenerator gen = Shop(true);
			string dir = TestEnv.TempFolder();
			// Menu 1 is a group with a custom URL and menu 4 its child with parent 1; each has a
			// MenuText phrase.
			string menu = Write(dir, "menu.xml", "<Menus>"
				+ "<Menu MenuID=\"1\" MenuText=\"Reports\" MenuParentID=\"-1\" MenuGroup=\"1\" MenuSource=\"SRC\" MenuCustomUrl=\"1\" MenuShow=\"1\" MenuDisplayOrder=\"1\"/>"
				+ "<Menu MenuID=\"4\" MenuText=\"Sales\" MenuParentID=\"1\" MenuSource=\"SRC\" MenuExtUrl=\"sales\" MenuUrl=\"sales\" MenuLevel=\"1\" MenuShow=\"1\"/>"
				+ "<MenuPhrase LanguageId=\"en-US\" MenuId=\"1\" MenuAttribute=\"MenuText\" Phrase=\"All reports\"/>"
				+ "<MenuPhrase LanguageId=\"en-US\" MenuId=\"4\" MenuAttribute=\"MenuText\" Phrase=\"Sales\"/></Menus>");
			Assert.Equal(true, TestEnv.Call(gen, "LoadMenuFromXml " + menu));
			// ids 1 to 3 are the table items: the imported items take the next free ids (1 to 4, 4 to 5)
			AGPMenu group = gen.Project.GetMenuItemByTableName("SRC", "");
			// The group moves from id 1 to id 4.
			Assert.Equal(4, group.MenuId);
			Assert.True(group.MenuGroup && group.MenuCustomUrl);
			// The child's parent id is remapped to the group's new id 4 as well.
			Assert.Equal(4, gen.Project.GetMenuItemByTableName("SRC", "sales").MenuParentId);
			Assert.Equal("All reports", gen.Project.Language.GetMenuPhrase("en-US", "4", "MenuText")); // each phrase moved once
			Assert.Equal("Sales", gen.Project.Language.GetMenuPhrase("en-US", "5", "MenuText"));
			// The three table items plus the two imported ones.
			Assert.Equal(5, ((AGPMenus)TestEnv.Call(gen, "MenuList")).Count());
			// A file that does not exist returns false.
			Assert.Equal(false, TestEnv.Call(gen, "LoadMenuFromXml " + Path.Combine(dir, "none.xml")));
		}

		// A report project file: its menus come in with ids + 10000 and its ProjID as source. The
		// project's own template (the installer's default) is unpacked for it when not yet there.
		[Fact]
		public void LoadMenuFromProj() {
			ProjectGenerator gen = Shop(true);
			string dir = TestEnv.TempFolder();
			// The template's unpacked Script folder is removed first, so the load has to unpack it
			// again.
			string unpacked = Path.Combine(AGPVars.AppDataFolder, Path.GetFileNameWithoutExtension(gen.Project.Template), "Script");
			if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
			// Inserts Report before the final capitalized word, e.g. a name ending in Maker would
			// end in ReportMaker.
			string prod = System.Text.RegularExpressions.Regex.Replace(AGPVars.ProductName, "([A-Z][a-z]+)$", "Report$1"); // the report product's name
			string template = Path.Combine(dir, "reports.zip");
			File.Copy(Path.Combine(Host.Program.InstallFolder(), "templates", "default.zip"), template);
			// The report file declares version 12.0.3 and its own template copy; its single menu
			// item has id 1, display order 2 and one phrase.
			string rpt = Write(dir, "report.xml", "<Project Product=\"" + prod + "\" Version=\"12.0.3\" Template=\"" + template + "\" ProjID=\"R1\">"
				+ "<Database SecDefault=\"\"><Table TblName=\"sales\" TblLoaded=\"1\" TblType=\"REPORT\" TblReportType=\"summary\" TblVar=\"sales\" TblAnonymous=\"1\"/></Database>"
				+ "<Menu MenuID=\"1\" MenuText=\"Summary\" MenuParentID=\"-1\" MenuUrl=\"sales\" MenuShow=\"1\" MenuDisplayOrder=\"2\"/>"
				+ "<MenuPhrase LanguageId=\"en-US\" MenuId=\"1\" MenuAttribute=\"MenuText\" Phrase=\"Sales summary\"/></Project>");
			Assert.Equal(true, TestEnv.Call(gen, "LoadMenuFromProj " + rpt));
			AGPMenu item = gen.Project.GetMenuItemByTableName("R1", "sales");
			// Id 1 plus the offset of 10000 gives 10001.
			Assert.Equal(10001, item.MenuId);
			// Display order 2 comes back as 1000002, an offset of 1000000.
			Assert.Equal(1000002, item.MenuDisplayOrder);
			// The phrase follows the item to its new id.
			Assert.Equal("Sales summary", gen.Project.Language.GetMenuPhrase("en-US", "10001", "MenuText"));

			// A root other than Project is rejected as invalid, while malformed XML gives a load
			// error instead.
			Assert.Equal(false, TestEnv.Call(gen, "LoadMenuFromProj " + Write(dir, "menu.xml", "<Menus/>")));
			Assert.Equal("Invalid project file.", gen.ProjErr);
			Assert.Equal(false, TestEnv.Call(gen, "LoadMenuFromProj " + Write(dir, "bad.xml", "<Project")));
			Assert.StartsWith("Load project file failed", gen.ProjErr);
		}

		[Fact]
		public void ProjectFile() {
			ProjectGenerator gen = Shop(true);
			TestEnv.Call(gen, "LoadChart Chart1 orders");
			TestEnv.Call(gen, "AddMasterDetail customers orders");
			TestEnv.Call(gen, "AddMasterDetailRelation customers orders id customer_id");
			// The script contains a \r\n, so the file must keep its line break exactly.
			TestEnv.Call(gen, "AddCustomScript \"Server Events\" Global Page_Loading \"\" \"\" \"\" \"// line 1\r\n// line 2\"");
			TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml");
			TestEnv.Call(gen, "SetExtFldAtt Highlight orders amount MinLength 7");
			// A Boolean from the settings file, a Theme integer and an int project property are
			// set; each must come back typed after Load.
			TestEnv.Call(gen, "SetV NodeWriteFileSync 1");
			TestEnv.Call(gen, "SetV ThemeFormGroupMarginBottom 12");
			TestEnv.Call(gen, "SetV SessTimeOut 20");
			gen.Project.TablePhrases.Add(new AGPLanguage.AGTablePhrase { LanguageId = "en-US", TableName = "orders", TableAttribute = "TblCaption", Phrase = "Orders" });
			string dir = TestEnv.TempFolder();
			string file = Path.Combine(dir, "shop.agx");
			TestEnv.Call(gen, "Save " + file);
			Assert.Equal("", gen.ProjErr);
			// Saving clears the dirty flag.
			Assert.Equal(false, TestEnv.Call(gen, "IsDirty"));
			// The menus are kept as strings to compare with those of the loaded project.
			string[] menus = ((AGPMenus)TestEnv.Call(gen, "MenuList")).Select(m => m.ToString()).ToArray();
			Assert.Equal(3, menus.Length);

			ProjectGenerator gen2 = TestEnv.NewGenerator();
			TestEnv.Call(gen2, "Load " + file + " False");
			// A second generator loads the file, and each part set above is checked in it.
			Assert.Equal("", gen2.ProjErr);
			Assert.Equal(new[] { "customers", "customer_orders", "orders" }, gen2.Project.DB._Tables.Select(t => t.TblName));
			Assert.Equal("Chart1", Assert.Single(gen2.Project.DB.TableItem("orders")._Charts).ChartName);
			Assert.Equal("customer_id", Assert.Single(gen2.Project.MasterDetailItem("customers", "orders").Relations).DetailField);
			Assert.Equal("// line 1\r\n// line 2", TestEnv.Call(gen2, "GetCustomScript \"Server Events\" Global Page_Loading \"\" \"\" \"\""));
			Assert.Equal(7, TestEnv.Call(gen2, "GetExtFldAtt Highlight orders amount MinLength"));
			Assert.Equal(true, gen2.GetV("NodeWriteFileSync"));
			Assert.Equal(12, gen2.GetV("ThemeFormGroupMarginBottom")); // typed Integer again, not the long of the JSON
			Assert.Equal(20, gen2.GetV("SessTimeOut"));
			Assert.Equal("Orders", gen2.Project.Language.GetTablePhrase("en-US", "orders", "TblCaption"));
			Assert.Equal(menus, ((AGPMenus)TestEnv.Call(gen2, "MenuList")).Select(m => m.ToString()));
			// once loaded (and so completed with the defaults Load applies), save and load change nothing
			string file2 = Path.Combine(dir, "shop2.agx"), file3 = Path.Combine(dir, "shop3.agx");
			TestEnv.Call(gen2, "Save " + file2);
			ProjectGenerator gen3 = TestEnv.NewGenerator();
			TestEnv.Call(gen3, "Load " + file2 + " False");
			TestEnv.Call(gen3, "Save " + file3);
			// The file written after one more load has exactly the same text as the one it was
			// loaded from.
			Assert.Equal(File.ReadAllText(file2), File.ReadAllText(file3));

			// gen3 already holds a loaded project, and a second Load is refused with this message.
			TestEnv.Call(gen3, "Load " + file + " False");
			Assert.Equal("Project already loaded.", gen3.ProjErr);
		}

		[Fact]
		public void JsonAndSaveToJsonFile() {
			ProjectGenerator gen = Shop(true);
			TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml");
			// Json returns the whole project serialized, with tables under DB._Tables and
			// extensions under _Extensions.
			string json = (string)TestEnv.Call(gen, "Json");
			JObject o = JObject.Parse(json);
			Assert.Equal(3, ((JArray)o["DB"]["_Tables"]).Count);
			Assert.Equal("Highlight", (string)o["_Extensions"][0]["Name"]);
			string jsonFile = Path.Combine(TestEnv.TempFolder(), "shop.json");
			TestEnv.Call(gen, "SaveToJsonFile " + jsonFile);
			// SaveToJsonFile writes exactly the text Json returns.
			Assert.Equal(json, File.ReadAllText(jsonFile));
		}

		[Fact]
		public void OldFileAttributesBecomeTypedProperties() {
			ProjectGenerator gen = Shop(true);
			TestEnv.Call(gen, "AddExtension Highlight \"\" highlight.xml");
			string dir = TestEnv.TempFolder();
			string file = Path.Combine(dir, "shop.agx");
			TestEnv.Call(gen, "Save " + file);
			// an older file: settings as attributes of the project and of the extension's table
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// OldSetting is put on the root element as an attribute rather than as a stored
			// property.
			doc.DocumentElement.SetAttribute("OldSetting", "x");
			XmlElement extTable = (XmlElement)doc.SelectSingleNode("/Project/Extension/Project/Database/Table[@TblName='orders']");
			// The extension's orders table loses its Properties element and gets Enabled as an
			// attribute instead.
			extTable.RemoveChild(extTable.SelectSingleNode("Properties"));
			extTable.SetAttribute("Enabled", "0");
			// Saved with the .agp extension, the older file type.
			string old = Path.Combine(dir, "shop.agp");
			doc.Save(old);

			ProjectGenerator gen2 = TestEnv.NewGenerator();
			TestEnv.Call(gen2, "Load " + old + " False");
			Assert.Equal("", gen2.ProjErr);
			Assert.Equal(true, TestEnv.Call(gen2, "IsDirty")); // converted to the current file type
			Assert.Equal("x", gen2.GetV("OldSetting"));
			Assert.Equal(false, TestEnv.Call(gen2, "GetExtTblAtt Highlight orders Enabled")); // typed Boolean by the add-on
			// customers kept its Properties element, and there Enabled reads as true.
			Assert.Equal(true, TestEnv.Call(gen2, "GetExtTblAtt Highlight customers Enabled"));
		}
	}
}
