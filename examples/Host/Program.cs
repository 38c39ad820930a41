// The host's part and no more: writes the installer's registry values, pointing at the
// stand-in install folder in stubs/install, creates ProjectGenerator and calls its public
// members by name from a script file, one call a line: Member arg arg ...
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ProjectGeneration;

namespace Host {
	public static class Program {

		// Finds stubs/install above the program's folder (or takes PG_INSTALL_PATH)
		public static string InstallFolder() {
			string env = Environment.GetEnvironmentVariable("PG_INSTALL_PATH");
			if (!String.IsNullOrEmpty(env)) return Path.GetFullPath(env);
			for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent) {
				string p = Path.Combine(d.FullName, "stubs", "install");
				if (Directory.Exists(p)) return p;
			}
			throw new DirectoryNotFoundException("stubs/install not found");
		}

		// The installer's part: zips each template folder and writes the registry values listed
		// in registry.txt (lines "Section\Key=value", {install} standing for the install folder)
		// under HKCU\Software\<ProductName>\<ProductVersion>. A first generator gives the names.
		public static void Install() {
			string install = InstallFolder();
			string templates = Path.Combine(install, "templates");
			if (Directory.Exists(templates)) {
				foreach (string dir in Directory.GetDirectories(templates)) {
					string zip = dir + ".zip";
					if (File.Exists(zip)) File.Delete(zip);
					ZipFile.CreateFromDirectory(dir, zip);
				}
			}
			// Its finalizer would clear the shared project of the generator that the host goes on with
			GC.SuppressFinalize(new ProjectGenerator());
			// The product's Node.js module, node/node_modules/<product>/<product>.js, from node/runner.js
			string app = AGPVars.ProductName.ToLowerInvariant(), runner = Path.Combine(install, "node", "runner.js");
			if (File.Exists(runner)) {
				Directory.CreateDirectory(Path.Combine(install, "node", "node_modules", app));
				File.Copy(runner, Path.Combine(install, "node", "node_modules", app, app + ".js"), true);
			}
			string root = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\";
			foreach (string line in File.ReadAllLines(Path.Combine(install, "registry.txt"))) {
				int eq = line.IndexOf('=');
				if (line.Trim().Length == 0 || line.StartsWith("#") || eq < 0) continue;
				string name = line.Substring(0, eq).Trim();
				int slash = name.LastIndexOf('\\');
				string value = line.Substring(eq + 1).Trim().Replace("{install}", install);
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(root + name.Substring(0, slash))) {
					key.SetValue(name.Substring(slash + 1), value);
				}
			}
		}

		// Splits a script line into words; a word in double quotes may hold spaces
		public static List<string> Words(string line) {
			return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
		}

		// Calls the public member named by the first word with the other words as arguments
		public static object Call(ProjectGenerator gen, List<string> words) {
			string name = words[0];
			List<string> args = words.Skip(1).ToList();
			PropertyInfo prop = typeof(ProjectGenerator).GetProperty(name);
			if (prop != null) {
				if (args.Count == 0) return prop.GetValue(gen);
				prop.SetValue(gen, Convert(args[0], prop.PropertyType));
				return null;
			}
			foreach (MethodInfo m in typeof(ProjectGenerator).GetMethods().Where(x => x.Name == name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (args.Count > ps.Length || ps.Skip(args.Count).Any(p => !p.IsOptional)) continue;
				object[] values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
				return m.Invoke(gen, values);
			}
			throw new MissingMemberException("ProjectGenerator", name);
		}

		static object Convert(string s, Type t) {
			if (t.IsByRef) t = t.GetElementType();
			if (t == typeof(object)) return s;
			return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static int Main(string[] argv) {
			if (argv.Length < 1) {
				Console.Error.WriteLine("usage: Host.exe SCRIPT");
				return 2;
			}
			Install();
			ProjectGenerator gen = new ProjectGenerator();
			foreach (string line in File.ReadAllLines(argv[0])) {
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
				List<string> words = Words(line);
				Console.WriteLine("> " + line);
				try {
					object result = Call(gen, words);
					Console.WriteLine("= " + Show(result));
				} catch (Exception ex) {
					Exception e = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
					Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
				}
				string err = gen.Project == null ? "" : gen.Project.ProjErr;
				Console.WriteLine("ProjErr: " + err);
			}
			return 0;
		}

		static string Show(object o) {
			if (o == null) return "";
			if (o is System.Collections.IEnumerable && !(o is string))
				return String.Join(", ", ((System.Collections.IEnumerable)o).Cast<object>());
			return o.ToString();
		}
	}
}
