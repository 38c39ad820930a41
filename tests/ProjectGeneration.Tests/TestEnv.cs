using System;
using System.IO;
using MySqlConnector;
using ProjectGeneration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectGeneration.Tests {
	// Installs once (as the host does), then gives each test a new generator on a new project
	public static class TestEnv {
		static bool installed;

		// Loads the MariaDB test database (tests/db/setup.sh) as a host script line does
		public const string LoadDb = "LoadDB pgtest MySQL \"\" \"\" false \"\" \"\" localhost 3306 pgtest pgtest \"\" \"\" \"\" utf8 \"\" \"\" \"\" \"\" \"\"";

		public static ProjectGenerator NewGenerator() {
			if (!installed) {
				Host.Program.Install();
				installed = true;
			}
			ProjectGenerator gen = new ProjectGenerator();
			GC.SuppressFinalize(gen); // a dropped generator's finalizer would clear the next one's shared project
			return gen;
		}

		// Answers the next console questions of the status window and prompts with these lines
		public static void Answer(params string[] lines) {
			Console.SetIn(new StringReader(String.Join("\n", lines) + "\n"));
		}

		public static string TempFolder() {
			string dir = Path.Combine(Path.GetTempPath(), "pgtest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Runs a host script line (Member arg arg ...) as the host does
		public static object Call(ProjectGenerator gen, string line) {
			return Host.Program.Call(gen, Host.Program.Words(line));
		}

		// Runs a statement on the MariaDB test database (a test that alters it restores it)
		public static void MariaDb(string sql) {
			using (MySqlConnection conn = new MySqlConnection("Server=localhost;Port=3306;Database=pgtest;User ID=pgtest;Password=pgtest")) {
				conn.Open();
				using (MySqlCommand cmd = new MySqlCommand(sql, conn)) cmd.ExecuteNonQuery();
			}
		}
	}
}
