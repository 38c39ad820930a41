/*
 * Carries connection settings as XML attributes, each string defaulting to empty. The booleans
 * DBUseServerMapPath and DBDataTypeCompat are skipped by the XML serializer and written through
 * string twins converted by AGPProject.Bit, which JSON leaves out.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// The connection settings that a database and a link database share (the link database is
	/// filled from a loaded AGPDatabase by property name).
	/// </summary>
	public class AGPConnection {
		[XmlAttribute] public string DBID { get; set; } = "";
		[XmlAttribute] public string DBVar { get; set; } = "";
		[XmlAttribute] public string DBName { get; set; } = "";
		[XmlAttribute] public string DBType { get; set; } = "";
		[XmlAttribute] public string DBPath { get; set; } = "";
		[XmlAttribute] public string DBPhyPath { get; set; } = "";
		/// <summary>
		/// Its value reaches XML only through DBUseServerMapPath_Serialized below.
		/// </summary>
		[XmlIgnore] public bool DBUseServerMapPath { get; set; }
		[XmlAttribute] public string DBConnstr { get; set; } = "";
		[XmlAttribute] public string DBSchema { get; set; } = "";
		[XmlAttribute] public string DBHost { get; set; } = "";
		[XmlAttribute] public string DBPort { get; set; } = "";
		[XmlAttribute] public string DBUID { get; set; } = "";
		[XmlAttribute] public string DBPwd { get; set; } = "";
		[XmlAttribute] public string DBSID { get; set; } = "";
		[XmlAttribute] public string DBConnectionMethod { get; set; } = "";
		[XmlAttribute] public string DBURL { get; set; } = "";
		[XmlAttribute] public string DBEncoding { get; set; } = "";
		[XmlAttribute] public string DBSslCaCert { get; set; } = "";
		[XmlAttribute] public string DBSslCert { get; set; } = "";
		[XmlAttribute] public string DBSslCipherList { get; set; } = "";
		[XmlAttribute] public string DBSslKey { get; set; } = "";
		[XmlAttribute] public string DBSslMode { get; set; } = "";
		/// <summary>
		/// AGPDatabase.LoadDb sets DBQuoteS and DBQuoteE to the same quote character, or to empty
		/// where AGPVars.QuoteChr gives "NA".
		/// </summary>
		[XmlAttribute] public string DBQuoteS { get; set; } = "";
		[XmlAttribute] public string DBQuoteE { get; set; } = "";
		[XmlIgnore] public bool DBDataTypeCompat { get; set; }
		/// <summary>
		/// The attribute takes the bool's name, and the setter parses the text back into
		/// DBUseServerMapPath.
		/// </summary>
		[XmlAttribute("DBUseServerMapPath"), JsonIgnore] public string DBUseServerMapPath_Serialized { get { return AGPProject.Bit(DBUseServerMapPath); } set { DBUseServerMapPath = AGPProject.Bit(value); } }
		[XmlAttribute("DBDataTypeCompat"), JsonIgnore] public string DBDataTypeCompat_Serialized { get { return AGPProject.Bit(DBDataTypeCompat); } set { DBDataTypeCompat = AGPProject.Bit(value); } }
	}
}
