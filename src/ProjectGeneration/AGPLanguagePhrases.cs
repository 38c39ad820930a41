using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProjectGeneration {
	/// <summary>
	/// The phrase file written by SaveLanguagePhrasesToFile: root "LanguagePhrases" with
	/// ProjectPhrase, MenuPhrase, TablePhrase and FieldPhrase elements (as in the project file).
	/// </summary>
	[XmlRoot("LanguagePhrases")]
	public class AGPLanguagePhrases {
		[XmlElement("ProjectPhrase")] public List<AGPLanguage.AGProjectPhrase> ProjectPhrases { get; set; } = new List<AGPLanguage.AGProjectPhrase>();
		[XmlElement("MenuPhrase")] public List<AGPLanguage.AGMenuPhrase> MenuPhrases { get; set; } = new List<AGPLanguage.AGMenuPhrase>();
		[XmlElement("TablePhrase")] public List<AGPLanguage.AGTablePhrase> TablePhrases { get; set; } = new List<AGPLanguage.AGTablePhrase>();
		[XmlElement("FieldPhrase")] public List<AGPLanguage.AGFieldPhrase> FieldPhrases { get; set; } = new List<AGPLanguage.AGFieldPhrase>();
	}
}
