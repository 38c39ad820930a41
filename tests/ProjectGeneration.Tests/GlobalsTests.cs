/*
 * Tests the generator's registry-backed settings, its helper commands, the backups and Git commit
 * done by Save, control conditions and the template parser. Registry values live under HKCU in the
 * product's versioned Settings key built by Section. Tests that change a value keep the old one
 * and restore it in finally. GenerateWith is the shared path for the condition tests: it copies
 * the default template, splices extra controls into control.xml, zips it, loads the pgtest
 * database and runs GenScript, and it always deletes the unpacked template afterwards.
 */
using System;
using System.IO;
using LibGit2Sharp;
using Microsoft.Win32;
using ProjectGeneration;
using Xunit;

namespace ProjectGeneration.Tests {
	// Globals, registry, backup/commit of the project file, the template parser
	public class GlobalsTests {

		static string Section(string sub) {
			// Builds the product's versioned Settings path, e.g. ending in \Settings\Project;
			// every registry read and write in these tests goes through it.
			return "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\" + sub;
		}

		// Sets (or with null deletes) a registry value and returns the old one
		static object SetReg(string sub, string name, object value, RegistryValueKind kind = RegistryValueKind.String) {
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Section(sub))) {
				object old = k.GetValue(name);
				// DeleteValue with false does not throw when the value is absent, so restoring a
				// value that did not exist before is a plain delete.
				if (value == null) k.DeleteValue(name, false);
				else k.SetValue(name, value, kind);
				return old;
			}
		}

		[Fact]
		public void ReadRegValueReadsWhatTheHostWrote() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// A missing value comes back from ReadRegValue as an empty string, not null.
			Assert.Equal(Host.Program.InstallFolder(), TestEnv.Call(gen, "ReadRegValue HKCU \"" + Section("General") + "\" InstallPath"));
			Assert.Equal("", TestEnv.Call(gen, "ReadRegValue HKCU \"" + Section("Project") + "\" NoSuchValue"));
		}

		[Fact]
		public void LoadDefaultAppliesAndSaveDefaultWritesBackWithItsKind() {
			TestEnv.NewGenerator();
			// Written as a DWORD so the test can check that SaveDefault keeps that kind rather
			// than writing a string.
			SetReg("Project", "SmtpServerPort", 2525, RegistryValueKind.DWord);
			try {
				ProjectGenerator gen = TestEnv.NewGenerator(); // the constructor runs LoadDefault
				// The DWORD 2525 arrives in the project as a long.
				Assert.Equal(2525L, gen.Project.SmtpServerPort);
				TestEnv.Call(gen, "SetV SmtpServerPort 587");
				TestEnv.Call(gen, "SaveDefault");
				using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Section("Project"))) {
					Assert.Equal(RegistryValueKind.DWord, k.GetValueKind("SmtpServerPort"));
					// GetValue returns a DWORD as an int, so 587 is compared as an int here.
					Assert.Equal(587, k.GetValue("SmtpServerPort"));
				}
			} finally {
				SetReg("Project", "SmtpServerPort", null);
			}
		}

		[Fact]
		public void FldSrchOprsByFieldType() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// FldSrchOprs returns the operators as one \r\n separated string; splitting keeps
			// empty entries, so a stray line break would fail the compare.
			string[] str = ((string)TestEnv.Call(gen, "FldSrchOprs " + GlobalData.EWFieldType.varchar)).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] num = ((string)TestEnv.Call(gen, "FldSrchOprs " + GlobalData.EWFieldType.integer)).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] bln = ((string)TestEnv.Call(gen, "FldSrchOprs " + GlobalData.EWFieldType.boolean)).Split(new[] { "\r\n" }, StringSplitOptions.None);
			// Text types get every operator including the LIKE forms and STARTS WITH, numbers stop
			// at BETWEEN and booleans have only equality.
			Assert.Equal(new[] { "USER SELECT", "=", "<>", "<", "<=", ">", ">=", "BETWEEN", "LIKE", "NOT LIKE", "STARTS WITH" }, str);
			Assert.Equal(new[] { "USER SELECT", "=", "<>", "<", "<=", ">", ">=", "BETWEEN" }, num);
			Assert.Equal(new[] { "USER SELECT", "=", "<>" }, bln);
		}

		[Fact]
		public void AddTraceTwiceGivesTwoLines() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// p_projtrace is static, so it is cleared first; AddTrace joins entries with
			// Environment.NewLine and adds none before the first one.
			AGPVars.p_projtrace = "";
			TestEnv.Call(gen, "AddTrace first");
			TestEnv.Call(gen, "AddTrace second");
			Assert.Equal("first" + Environment.NewLine + "second", AGPVars.p_projtrace);
		}

		[Fact]
		public void SaveKeepsAtMostMaxProjectBackupCountBackups() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			string name = "bk" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string file = Path.Combine(TestEnv.TempFolder(), name + ".agx");
			// The limit is stored as the string "2" and the old value is restored in finally.
			object old = SetReg("General", "MaxProjectBackupCount", "2");
			try {
				for (int i = 0; i < 4; i++) {
					TestEnv.Call(gen, "Save " + file);
					Assert.Equal("", gen.Project.ProjErr);
					System.Threading.Thread.Sleep(5);
				}
				// Backups go to AGPVars.BackupFolder, named after the project file plus an
				// underscore suffix; the unique name keeps other tests' backups out of the match.
				string[] backups = Directory.GetFiles(AGPVars.BackupFolder, name + "_*.agx");
				Assert.Equal(2, backups.Length); // 3 saves over an existing file, the oldest one dropped
				// Every kept backup has the same text as the final file, since the project did not
				// change between saves.
				Assert.All(backups, b => Assert.Equal(File.ReadAllText(file), File.ReadAllText(b)));
				foreach (string b in backups) File.Delete(b);
			} finally {
				SetReg("General", "MaxProjectBackupCount", old);
			}
		}

		[Fact]
		public void ViewEditTagTemplatesAreNotSavedButStayInTheProject() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			string file = Path.Combine(TestEnv.TempFolder(), "tags.agx");
			TestEnv.Call(gen, "Save " + file);
			// The generator has the Stars and Slider template extensions, as the asserts below
			// show, yet Save leaves them out of the file.
			Assert.DoesNotContain("Stars", File.ReadAllText(file));
			Assert.Contains(gen.Project._Extensions, e => e.Name == "Stars" && e.IsViewTemplate);
			Assert.Contains(gen.Project._Extensions, e => e.Name == "Slider" && e.IsEditTemplate);
		}

		[Fact]
		public void SaveCommitsTheProjectFileInAGitWorkTree() {
			string dir = TestEnv.TempFolder(), name = "git" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// Repository.Init makes dir a Git work tree, where Save is expected to commit the
			// project file.
			Repository.Init(dir);
			ProjectGenerator gen = TestEnv.NewGenerator();
			AGPVars.ProjectFileName = ""; // a new project (saving under another name would drop the URL)
			string file = Path.Combine(dir, name + ".agx");
			TestEnv.Call(gen, "SetV GitRemoteUrl https://git.example.com/team/proj.git");
			TestEnv.Call(gen, "SetV GitUserName tester");
			// A TeamKey under EncryptionKeys is set for the run and restored in finally.
			object oldKey = SetReg("EncryptionKeys", "TeamKey", "k1");
			try {
				TestEnv.Call(gen, "Save " + file);
				Assert.Equal("", gen.Project.ProjErr);
				TestEnv.Call(gen, "Save " + file); // unchanged: no second commit
				using (Repository repo = new Repository(dir)) {
					// Assert.Single shows the second, unchanged save made no commit; the author
					// name comes from GitUserName.
					Commit c = Assert.Single(repo.Commits);
					Assert.Equal("tester", c.Author.Name);
					// The committed blob must equal the file on disk.
					Assert.Equal(File.ReadAllText(file), ((Blob)c[name + ".agx"].Target).GetContentText());
				}
			} finally {
				SetReg("EncryptionKeys", "TeamKey", oldKey);
				// Save also writes backups, which are removed by their unique name.
				foreach (string b in Directory.GetFiles(AGPVars.BackupFolder, name + "_*.agx")) File.Delete(b);
			}
		}

		// Generates the pgtest database with the stand-in template plus these controls; returns the
		// output folder
		static string GenerateWith(ProjectGenerator gen, string controls) {
			// The template is copied file by file from templates/default so control.xml can be
			// edited without touching the installed copy.
			string tpl = TestEnv.TempFolder(), outDir = TestEnv.TempFolder();
			string src = Path.Combine(Host.Program.InstallFolder(), "templates", "default");
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories)) {
				// f.Substring(src.Length + 1) drops the source folder and its separator, keeping
				// the relative path, e.g. css\site.css.
				string dest = Path.Combine(tpl, f.Substring(src.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(dest));
				File.Copy(f, dest);
			}
			string ctl = Path.Combine(tpl, "control.xml");
			// The extra controls are inserted just before the closing </Template> tag, after the
			// template's own controls.
			File.WriteAllText(ctl, File.ReadAllText(ctl).Replace("</Template>", controls + "</Template>"));
			// A random suffix gives each run its own zip name and so its own unpacked folder.
			string zip = Path.Combine(TestEnv.TempFolder(), "condtest" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".zip");
			System.IO.Compression.ZipFile.CreateFromDirectory(tpl, zip);
			TestEnv.Call(gen, "SetV Template " + zip);
			TestEnv.Call(gen, "LoadDBMySQL pgtest MySQL localhost 3306 pgtest pgtest \"\" \"\" \"\" utf8");
			TestEnv.Call(gen, "SetV Destination " + outDir);
			try {
				TestEnv.Call(gen, "GenScript");
			} finally {
				// The unpacked folder is named after the zip without extension and is removed even
				// if GenScript throws.
				string cache = Path.Combine(AGPVars.AppDataFolder, Path.GetFileNameWithoutExtension(zip));
				if (Directory.Exists(cache)) Directory.Delete(cache, true);
			}
			return outDir;
		}

		[Fact]
		public void ControlConditionsDecideWhatIsGenerated() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// keep is a table control written per table as <table>keep.html, and its condition
			// holds only for orders while AutoBrowse is off; drop's condition is expected to be
			// false. &amp;&amp; and &gt; are the XML escapes for && and >.
			string outDir = GenerateWith(gen,
				"<Control CtrlID=\"keep\" CtrlType=\"table\" CtrlIFiles=\"table.html\" CtrlOFile=\"keep\" CtrlOExt=\"html\" CtrlOverwrite=\"true\" CtrlCond=\"TABLE.TblName == 'orders' &amp;&amp; !PROJ.AutoBrowse\"/>" +
				"<Control CtrlID=\"drop\" CtrlType=\"other\" CtrlIFiles=\"index.html\" CtrlOFile=\"drop\" CtrlOExt=\"html\" CtrlOverwrite=\"true\" CtrlCond=\"PROJ.AutoBrowse || PROJ.SessTimeOut &gt; 0\"/>");
			Assert.Equal("", gen.Project.ProjErr);
			Assert.True(File.Exists(Path.Combine(outDir, "orderskeep.html")));
			Assert.False(File.Exists(Path.Combine(outDir, "customerskeep.html")));
			Assert.False(File.Exists(Path.Combine(outDir, "drop.html")));
			// index.html still comes from the template's own controls, so a false condition drops
			// only that control's output.
			Assert.True(File.Exists(Path.Combine(outDir, "index.html")));
		}

		[Fact]
		public void AnInvalidConditionIsReported() {
			ProjectGenerator gen = TestEnv.NewGenerator();
			// The condition ends after ==, so it cannot be parsed.
			string outDir = GenerateWith(gen, "<Control CtrlID=\"bad\" CtrlType=\"other\" CtrlIFiles=\"index.html\" CtrlOFile=\"bad\" CtrlOExt=\"html\" CtrlCond=\"PROJ.ProjName ==\"/>");
			Assert.StartsWith("Invalid condition \"PROJ.ProjName ==\"", gen.Project.ProjErr); // from the counting pass, before any script is written
			Assert.False(File.Exists(Path.Combine(outDir, "bad.html")));
		}

		[Fact]
		public void ParserReportsAnUnclosedBlock() {
			AGPVars.PROJ.ProjErr = "";
			// The second line opens a <!--## block that is never closed, and the error names that
			// line; ProjErr on AGPVars.PROJ is shared state, so it is cleared before and after.
			new AGPParser().Parse("a\r\nb <!--##=x");
			Assert.StartsWith("Unclosed block at line 2", AGPVars.PROJ.ProjErr);
			AGPVars.PROJ.ProjErr = "";
		}
	}
}
