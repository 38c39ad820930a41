using System;

namespace ProjectGeneration {
	/// <summary>
	/// A table of a link database (TableName) and the name it carries in the project.
	/// </summary>
	public class AGPLinkTable {
		public string TableName { get; set; } = "";
		public string ProjectTableName { get; set; } = "";
	}
}
