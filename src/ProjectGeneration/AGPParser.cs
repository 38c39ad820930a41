using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectGeneration {

	// Template parser.
	//
	// Syntax of a template file (all markers are case-sensitive):
	//   <!--## code ##-->         script block: JavaScript copied into the generated script.
	//   <!--##=expression##-->    function block: the value of the JavaScript expression is output.
	//                             BlockName is the expression, trimmed. When only white space (at
	//                             least one space or tab) stands before it on its line, the block is
	//                             FunctionIndent and BlockIndent holds that white space (the white
	//                             space itself stays in the content before it).
	//   <!--##@phraseId##-->      language block: outputs the phrase; BlockName is the phrase id.
	//   <!--##session NAME##-->   start and end of a named session (a part of a file that a control
	//   <!--##/session##-->       session takes with GetSession); Parse drops these markers.
	//   anything else             content, output as is.
	// A script block or session marker that stands alone on its line (only white space around it)
	// takes that line with it, so it leaves no blank line in the output. An unclosed "<!--##" is a
	// syntax error, reported in AGPVars.PROJ.ProjErr. Blocks are numbered from 1; setting BlockID
	// selects the block that BlockType, BlockValue, BlockName and BlockIndent describe.
	public class AGPParser {

		const string BlockStart = "<!--##";
		const string BlockEnd = "##-->";
		const string SessionStart = "session ";
		const string SessionEnd = "/session";

		public enum AGBlockType {
			Content,
			Script,
			Function,
			FunctionIndent,
			Language,
		}

		class Block {
			public AGBlockType Type;
			public string Value = "", Name = "", Indent = "";
		}

		List<Block> blocks = new List<Block>();
		Block current;
		int blockId;

		public int Count => blocks.Count;

		public int BlockID {
			get { return blockId; }
			set {
				blockId = value;
				current = blocks[value - 1];
			}
		}

		public AGBlockType BlockType => current.Type;
		public string BlockValue => current.Value;
		public string BlockName => current.Name;
		public string BlockIndent => current.Indent;

		public void Parse(string src) {
			blocks.Clear();
			current = null;
			blockId = 0;
			src = src ?? "";
			int pos = 0;
			string content = "";
			while (pos < src.Length) {
				int start = src.IndexOf(BlockStart, pos, StringComparison.Ordinal);
				if (start < 0) {
					content += src.Substring(pos);
					break;
				}
				int end = src.IndexOf(BlockEnd, start + BlockStart.Length, StringComparison.Ordinal);
				if (end < 0) {
					SetError("Unclosed block at line " + LineOf(src, start) + ": " + Excerpt(src, start));
					return;
				}
				string before = src.Substring(pos, start - pos);
				string code = src.Substring(start + BlockStart.Length, end - start - BlockStart.Length);
				pos = end + BlockEnd.Length;
				string indent = LineIndent(src, start);
				if (code.StartsWith("=")) {
					content += before;
					AddContent(ref content);
					string expr = code.Substring(1).Trim();
					blocks.Add(new Block { Type = String.IsNullOrEmpty(indent) ? AGBlockType.Function : AGBlockType.FunctionIndent, Value = expr, Name = expr, Indent = indent ?? "" });
				} else if (code.StartsWith("@")) {
					content += before;
					AddContent(ref content);
					string id = code.Substring(1).Trim();
					blocks.Add(new Block { Type = AGBlockType.Language, Value = id, Name = id });
				} else {
					// A block alone on its line takes the line: drop the white space before it and
					// the white space and line break after it
					int after = SkipLineEnd(src, pos);
					if (indent != null && after >= 0) {
						before = before.Substring(0, before.Length - indent.Length);
						pos = after;
					}
					content += before;
					string trimmed = code.Trim();
					if (trimmed.StartsWith(SessionStart) || trimmed == SessionEnd) continue;
					AddContent(ref content);
					blocks.Add(new Block { Type = AGBlockType.Script, Value = trimmed, Name = "" });
				}
			}
			AddContent(ref content);
		}

		void AddContent(ref string content) {
			if (content.Length > 0) blocks.Add(new Block { Type = AGBlockType.Content, Value = content });
			content = "";
		}

		// The white space between the line start and pos when only white space stands there, else
		// null
		static string LineIndent(string src, int pos) {
			int i = pos;
			while (i > 0 && (src[i - 1] == ' ' || src[i - 1] == '\t')) i--;
			if (i > 0 && src[i - 1] != '\n') return null;
			return src.Substring(i, pos - i);
		}

		// The position after the white space and line break that end the line at pos, or -1 when
		// something else follows on that line (the end of the text counts as a line end)
		static int SkipLineEnd(string src, int pos) {
			while (pos < src.Length && (src[pos] == ' ' || src[pos] == '\t')) pos++;
			if (pos == src.Length) return pos;
			if (src[pos] == '\r' && pos + 1 < src.Length && src[pos + 1] == '\n') return pos + 2;
			if (src[pos] == '\n') return pos + 1;
			return -1;
		}

		static int LineOf(string src, int pos) {
			int line = 1;
			for (int i = 0; i < pos; i++) if (src[i] == '\n') line++;
			return line;
		}

		static string Excerpt(string src, int pos) {
			string s = src.Substring(pos, Math.Min(60, src.Length - pos));
			int nl = s.IndexOfAny(new[] { '\r', '\n' });
			return nl < 0 ? s : s.Substring(0, nl);
		}

		static void SetError(string msg) {
			if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = msg;
		}

		// The text of the session NAME of a template file (a relative path is taken from
		// AGPVars.CurrentFolder): what stands between <!--##session NAME##--> and
		// <!--##/session##-->, a marker alone on its line taking its line; "" when absent
		public static string GetSession(string file, string sessionValue) {
			if (String.IsNullOrEmpty(file)) return "";
			string path = Path.IsPathRooted(file) || String.IsNullOrEmpty(AGPVars.CurrentFolder) ? file : Path.Combine(AGPVars.CurrentFolder, file);
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(path)) return "";
			string src = File.ReadAllText(path);
			string name = (sessionValue ?? "").Trim();
			int pos = 0, start;
			while (true) {
				start = src.IndexOf(BlockStart, pos, StringComparison.Ordinal);
				if (start < 0) return "";
				int end = src.IndexOf(BlockEnd, start, StringComparison.Ordinal);
				if (end < 0) return "";
				string code = src.Substring(start + BlockStart.Length, end - start - BlockStart.Length).Trim();
				pos = end + BlockEnd.Length;
				if (code.StartsWith(SessionStart) && code.Substring(SessionStart.Length).Trim() == name) break;
			}
			int textStart = SkipLineEnd(src, pos);
			if (textStart < 0 || LineIndent(src, start) == null) textStart = pos;
			int close = pos, closeEnd;
			while (true) {
				close = src.IndexOf(BlockStart, close, StringComparison.Ordinal);
				if (close < 0) return src.Substring(textStart);
				closeEnd = src.IndexOf(BlockEnd, close, StringComparison.Ordinal);
				if (closeEnd < 0) return src.Substring(textStart);
				if (src.Substring(close + BlockStart.Length, closeEnd - close - BlockStart.Length).Trim() == SessionEnd) break;
				close = closeEnd + BlockEnd.Length;
			}
			string indent = LineIndent(src, close);
			if (indent != null && close - indent.Length >= textStart && SkipLineEnd(src, closeEnd + BlockEnd.Length) >= 0) close -= indent.Length;
			return src.Substring(textStart, Math.Max(0, close - textStart));
		}
	}
}
