using System;
using System.Xml.Serialization;

namespace ProjectGeneration {
	/// <summary>
	/// User code for one place in the generated app, keyed by script type, code type, name,
	/// control id and two further keys (e.g. table and field). Saved as a "CustomScript" element
	/// with the code as its text.
	/// </summary>
	public class AGPCustomScript {
		[XmlAttribute] public string ScriptType { get; set; } = string.Empty;
		[XmlAttribute] public string CodeType { get; set; } = string.Empty;
		[XmlAttribute] public string ScriptName { get; set; } = string.Empty;
		[XmlAttribute] public string CtrlID { get; set; } = string.Empty;
		[XmlAttribute] public string L1Key { get; set; } = string.Empty;
		[XmlAttribute] public string L2Key { get; set; } = string.Empty;
		[XmlAttribute] public int Seq { get; set; }
		[XmlText] public string ScriptCode { get; set; } = string.Empty;

		// Null keys count as empty
		internal bool Matches(string scriptType, string codeType, string name, string ctrlId, string l1Key, string l2Key) {
			return ScriptType == (scriptType ?? string.Empty) && CodeType == (codeType ?? string.Empty) && ScriptName == (name ?? string.Empty)
				&& CtrlID == (ctrlId ?? string.Empty) && L1Key == (l1Key ?? string.Empty) && L2Key == (l2Key ?? string.Empty);
		}
	}
}
