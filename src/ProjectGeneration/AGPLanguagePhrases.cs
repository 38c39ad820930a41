// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPLanguagePhrases {
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases { get; set; } = new List<AGPLanguage.AGProjectPhrase>();
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases { get; set; } = new List<AGPLanguage.AGMenuPhrase>();
		public List<AGPLanguage.AGTablePhrase> TablePhrases { get; set; } = new List<AGPLanguage.AGTablePhrase>();
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases { get; set; } = new List<AGPLanguage.AGFieldPhrase>();

	}
}
