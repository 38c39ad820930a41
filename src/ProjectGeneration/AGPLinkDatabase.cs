using System.Xml.Serialization;

namespace ProjectGeneration {
	/// <summary>
	/// A link database: the connection of another database whose tables are loaded into the
	/// project as link tables (TblType "LINKTABLE", LinkDBID = DBID). Filled from a loaded
	/// AGPDatabase by property name; written as a "LinkDatabase" element.
	/// </summary>
	public class AGPLinkDatabase : AGPConnection {
		[XmlAttribute] public int DBSeq { get; set; }
	}
}
