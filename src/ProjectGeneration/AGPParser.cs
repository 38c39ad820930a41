// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPParser {
		public int Count { get; set; }
		public int BlockID { get; set; }
		public AGBlockType BlockType { get; set; }
		public string BlockValue { get; set; }
		public string BlockName { get; set; }
		public string BlockIndent { get; set; }
		public void Parse(string p0) { throw new NotImplementedException(); }
		public static string GetSession(string file, string sessionValue) { throw new NotImplementedException(); }
		public enum AGBlockType {
			Content,
			Script,
			Function,
			FunctionIndent,
			Language,
		}
	}
}
