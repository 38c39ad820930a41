// Stands in for the ewUtils COM library that the desktop product installs beside the engine: the
// string encryptor (only constructed), the template unzipper, the prompt dialog, the field-name
// mapping dialog and the status window behind AGPVars.STATUS. Console versions: messages go to
// standard output, answers are read from standard input (an empty line or end of input takes
// the default).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ewUtils {

	// String encryptor (COM interface and class); the engine only constructs it
	public interface Encrypt { }
	public class EncryptClass : Encrypt { }

	public enum OverwriteMode { overwriteAlways }

	// Template unzipper (COM interface and class)
	public interface _Unzip {
		string ZipName { get; set; }
		bool RetainAttributes { get; set; }
		bool RecreateDirs { get; set; }
		OverwriteMode OverwriteMode { get; set; }
		string DestDir { get; set; }
		void Unzip();
	}
	public interface Unzip : _Unzip { }
	public class UnzipClass : Unzip {
		public string ZipName { get; set; }
		public bool RetainAttributes { get; set; }
		public bool RecreateDirs { get; set; }
		public OverwriteMode OverwriteMode { get; set; }
		public string DestDir { get; set; }

		// Extracts ZipName into DestDir: with RecreateDirs the folders of the archive are kept,
		// otherwise every file lands in DestDir; RetainAttributes keeps the stored time stamps
		public void Unzip() {
			string dest = Native.Path(DestDir);
			Directory.CreateDirectory(dest);
			using (ZipArchive zip = ZipFile.OpenRead(Native.Path(ZipName))) {
				foreach (ZipArchiveEntry entry in zip.Entries) {
					string name = entry.FullName.Replace('\\', '/');
					bool isDir = name.EndsWith("/");
					if (!RecreateDirs) {
						if (isDir) continue;
						name = Path.GetFileName(name);
					}
					string target = Path.Combine(dest, name.Replace('/', Path.DirectorySeparatorChar));
					if (isDir) {
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					if (File.Exists(target) && OverwriteMode != OverwriteMode.overwriteAlways) continue;
					entry.ExtractToFile(target, true);
					if (!RetainAttributes) File.SetLastWriteTime(target, DateTime.Now);
				}
			}
		}
	}

	// Prompt dialog
	public class Progress {
		public string Prompt(string caption, string message, string defaultValue) {
			Console.Out.WriteLine(caption + ": " + message + (String.IsNullOrEmpty(defaultValue) ? "" : " [" + defaultValue + "]"));
			string answer = Console.In.ReadLine();
			return String.IsNullOrEmpty(answer) ? defaultValue : answer;
		}
	}

	// Dialog mapping each new name (item) to one of the old names (options)
	public class MappingForm {
		public string Caption { get; set; }
		public string Title { get; set; }
		public string LeftColumnCaption { get; set; }
		public string RightColumnCaption { get; set; }
		List<string> items = new List<string>();
		List<string> options = new List<string>();
		Dictionary<string, string> mapping = new Dictionary<string, string>();

		public void AddItem(string item) {
			items.Add(item);
		}

		public void AddOption(string option) {
			options.Add(option);
		}

		// Asks for each item the option it maps to (the option's name or its 0-based index; an
		// empty line leaves the item unmapped); true when at least one item was mapped
		public bool Execute() {
			Console.Out.WriteLine(Caption);
			Console.Out.WriteLine(Title);
			Console.Out.WriteLine(RightColumnCaption + ": " + String.Join(", ", options.Select((o, i) => i + ") " + o)));
			mapping.Clear();
			foreach (string item in items) {
				Console.Out.WriteLine(LeftColumnCaption + " " + item + " -> " + RightColumnCaption + "?");
				int i = Native.Choose(Console.In.ReadLine(), options);
				if (i >= 0) mapping[item] = options[i];
			}
			return mapping.Count > 0;
		}

		public string GetItem(string item) {
			return mapping.ContainsKey(item) ? mapping[item] : "";
		}
	}

	// Status window
	public class AGPStatus {
		int owner;
		string caption = "", status = "";
		bool cancelled;

		// Ctrl+C on the console requests a cancel of the running job, as the window's Cancel
		// button does (a second one ends the program)
		public AGPStatus() {
			Console.CancelKeyPress += (s, e) => {
				e.Cancel = !cancelled;
				cancelled = true;
			};
		}

		// Opens the status window over the host's window
		public void ShowStatus2(int hwnd, string msg) {
			owner = hwnd;
			caption = msg;
			status = "";
			cancelled = false;
			Console.Out.WriteLine(msg);
		}

		public void DispStatus(string msg) {
			status = msg;
			Console.Out.WriteLine(msg);
		}

		// Hides the window (its last caption and status stay for BringStatusToFront); a cancel
		// requested while it was shown ends with it
		public void CloseStatus() {
			cancelled = false;
		}

		public void Refresh() {
			Console.Out.Flush();
		}

		// Shows the status window again over its owner (its caption and last status line)
		public void BringStatusToFront() {
			Console.Out.WriteLine("[" + owner + "] " + caption + (String.IsNullOrEmpty(status) ? "" : ": " + status));
		}

		public void SendMessage(string msg, bool isError = false) {
			Console.Out.Write((isError ? "Error: " : "") + msg.Replace("\r\n", Environment.NewLine));
		}

		// Asks the question and returns the 0-based index of the button chosen (by its caption or
		// index; an empty line or end of input takes the first)
		public int ShowStatus3(string caption, string message, string buttons) {
			List<string> list = buttons.Split(',').ToList();
			Console.Out.WriteLine(caption + ": " + message);
			Console.Out.WriteLine(String.Join(", ", list.Select((b, n) => n + ") " + b)));
			int i;
			string answer;
			do {
				answer = Console.In.ReadLine();
				i = String.IsNullOrEmpty(answer) ? 0 : Native.Choose(answer, list);
			} while (i < 0);
			return i;
		}

		public bool StatusIsCancelled() {
			return cancelled;
		}

		// Runs the command line in the folder through the shell, printing its output (the engine
		// builds Windows command lines: their backslashes are path separators here)
		public void ExecuteSend(string cmd, string workDir) {
			ProcessStartInfo psi = new ProcessStartInfo("/bin/sh", "-c \"" + Native.Path(cmd).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
			psi.WorkingDirectory = Native.Path(workDir);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = new Process()) {
				p.StartInfo = psi;
				p.OutputDataReceived += (s, e) => { if (e.Data != null) Console.Out.WriteLine(e.Data); };
				p.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Out.WriteLine(e.Data); };
				p.Start();
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				p.WaitForExit();
			}
		}

		public string GetGUID() {
			return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		}

		// The product's licence check: this build is unregistered
		public bool IsValidUser() {
			return false;
		}
	}

	static class Native {
		// A Windows path as the engine builds it, with this system's separator
		public static string Path(string s) {
			return System.IO.Path.DirectorySeparatorChar == '/' ? s.Replace('\\', '/') : s;
		}

		// Index of the answer in the list, by name (any case) or by 0-based index; -1 if none
		public static int Choose(string answer, List<string> list) {
			if (String.IsNullOrEmpty(answer)) return -1;
			answer = answer.Trim();
			int i = list.FindIndex(x => x.Equals(answer, StringComparison.OrdinalIgnoreCase));
			if (i < 0 && int.TryParse(answer, out int n) && n >= 0 && n < list.Count) i = n;
			return i;
		}
	}
}
