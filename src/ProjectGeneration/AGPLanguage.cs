using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ProjectGeneration {
	/// <summary>
	/// Look-ups in a project's language phrases (ProjectPhrases, MenuPhrases, TablePhrases,
	/// FieldPhrases), which hold the user's text per language id. Chart phrases are table phrases
	/// whose attribute is "chartName.attribute". A phrase not found gives "".
	/// </summary>
	public class AGPLanguage {
		readonly AGPProject project;

		public AGPLanguage(AGPProject owner) {
			project = owner;
		}

		// Empties all phrase lists
		public void InitSettings() {
			project.ProjectPhrases = new List<AGProjectPhrase>();
			project.MenuPhrases = new List<AGMenuPhrase>();
			project.TablePhrases = new List<AGTablePhrase>();
			project.FieldPhrases = new List<AGFieldPhrase>();
		}

		/// <summary>
		/// The language id of a language file (by name, in the language folder): the "id" attribute
		/// of its root element, or the file name without extension when the file or attribute is missing.
		/// </summary>
		public string GetFileId(string fileName) {
			string path = Path.Combine(AGPVars.LanguageFolder ?? string.Empty, fileName ?? string.Empty);
			if (File.Exists(path)) {
				try {
					XmlDocument doc = new XmlDocument();
					doc.Load(path);
					string id = doc.DocumentElement.GetAttribute("id");
					if (!String.IsNullOrEmpty(id))
						return id;
				} catch (XmlException) {
				}
			}
			return Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
		}

		public string GetProjectPhrase(string langId, string attribute) {
			AGProjectPhrase p = project.ProjectPhrases.Find(x => x.LanguageId == langId && x.ProjectAttribute == attribute);
			return p?.Phrase ?? string.Empty;
		}

		public string GetMenuPhrase(string langId, string menuId, string attribute) {
			AGMenuPhrase p = project.MenuPhrases.Find(x => x.LanguageId == langId && x.MenuId == menuId && x.MenuAttribute == attribute);
			return p?.Phrase ?? string.Empty;
		}

		public string GetTablePhrase(string langId, string tableName, string attribute) {
			AGTablePhrase p = project.TablePhrases.Find(x => x.LanguageId == langId && x.TableName == tableName && x.TableAttribute == attribute);
			return p?.Phrase ?? string.Empty;
		}

		public string GetChartPhrase(string langId, string tableName, string chartName, string attribute) {
			return GetTablePhrase(langId, tableName, chartName + "." + attribute);
		}

		public string GetFieldPhrase(string langId, string tableName, string fieldName, string attribute) {
			AGFieldPhrase p = project.FieldPhrases.Find(x => x.LanguageId == langId && x.TableName == tableName && x.FieldName == fieldName && x.FieldAttribute == attribute);
			return p?.Phrase ?? string.Empty;
		}

		// Replaces the phrase of that language, menu and attribute, or adds it
		public void SetMenuPhrase(string langId, string menuId, string attribute, string phrase) {
			AGMenuPhrase p = project.MenuPhrases.Find(x => x.LanguageId == langId && x.MenuId == menuId && x.MenuAttribute == attribute);
			if (p == null) {
				p = new AGMenuPhrase();
				p.LanguageId = langId;
				p.MenuId = menuId;
				p.MenuAttribute = attribute;
				project.MenuPhrases.Add(p);
			}
			p.Phrase = phrase;
		}

		public class AGProjectPhrase {
			[XmlAttribute] public string LanguageId { get; set; }
			[XmlAttribute] public string ProjectAttribute { get; set; }
			[XmlAttribute] public string Phrase { get; set; }
		}

		public class AGMenuPhrase {
			[XmlAttribute] public string LanguageId { get; set; }
			[XmlAttribute] public string MenuId { get; set; }
			[XmlAttribute] public string MenuAttribute { get; set; }
			[XmlAttribute] public string Phrase { get; set; }
		}

		public class AGTablePhrase {
			[XmlAttribute] public string LanguageId { get; set; }
			[XmlAttribute] public string TableName { get; set; }
			[XmlAttribute] public string TableAttribute { get; set; }
			[XmlAttribute] public string Phrase { get; set; }
		}

		public class AGFieldPhrase {
			[XmlAttribute] public string LanguageId { get; set; }
			[XmlAttribute] public string TableName { get; set; }
			[XmlAttribute] public string FieldName { get; set; }
			[XmlAttribute] public string FieldAttribute { get; set; }
			[XmlAttribute] public string Phrase { get; set; }
		}
	}
}
