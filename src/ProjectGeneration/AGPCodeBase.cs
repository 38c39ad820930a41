using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ProjectGeneration {
	/// <summary>
	/// Named code snippets offered as the starting code of custom scripts, from the code-base file
	/// (registry value Settings\General\CodeBase, default "codebase.xml"):
	///   &lt;codebase&gt;&lt;scripttype id="Server Events"&gt;&lt;codetype id="Global"&gt;
	///     &lt;code name="Page_Loading"&gt;&lt;![CDATA[...]]&gt;&lt;/code&gt;...
	/// Until Load is called, the first look-up reads that file.
	/// </summary>
	public class AGPCodeBase {
		Dictionary<string, string> codes;

		Dictionary<string, string> Codes {
			get {
				if (codes == null) {
					string file = AGPSettings.RegDefault("CodeBase");
					if (File.Exists(file))
						Load(file);
					else
						codes = new Dictionary<string, string>();
				}
				return codes;
			}
		}

		static string Key(string scriptType, string codeType, string name) {
			return scriptType + "\n" + codeType + "\n" + name;
		}

		// Replaces the snippets with those of the file
		public void Load(string file) {
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			codes = new Dictionary<string, string>();
			foreach (XmlElement code in doc.SelectNodes("/codebase/scripttype/codetype/code")) {
				XmlElement codeType = (XmlElement)code.ParentNode;
				XmlElement scriptType = (XmlElement)codeType.ParentNode;
				codes[Key(scriptType.GetAttribute("id"), codeType.GetAttribute("id"), code.GetAttribute("name"))] = code.InnerText;
			}
		}

		// "" when there is no such snippet
		public string CodeSource(string scriptType, string codeType, string name) {
			string code;
			return Codes.TryGetValue(Key(scriptType, codeType, name), out code) ? code : string.Empty;
		}

		public bool CodeExist(string scriptType, string codeType, string name) {
			return Codes.ContainsKey(Key(scriptType, codeType, name));
		}
	}
}
