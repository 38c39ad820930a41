// Stands in for the ewconvert library (EWConverter.Converter) that the desktop product installs
// beside the engine to upgrade project files of older versions and formats. Plainest form: the
// project file is copied next to the old one with the product's current project extension and
// its root Version set to the version given. A file saved for a report project import (setting
// ImportReportProject, the report file in ImportReportProjectFile) also gets the report tables
// of that file that it lacks, and the flag is cleared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ewconvert.EWConverter {
	public class Converter {
		// Project file extension of each product code
		static readonly Dictionary<string, string> ProjectExt = new Dictionary<string, string> { { "ASPX", ".agx" } };

		// Writes the converted project and returns its path
		public string ConvertProject(string projFile, string productCode, string productVersion) {
			if (Path.DirectorySeparatorChar == '/') projFile = projFile.Replace('\\', '/');
			XmlDocument xd = new XmlDocument();
			xd.Load(projFile);
			xd.DocumentElement.SetAttribute("Version", productVersion);
			ImportReports(xd);
			string nf = Path.ChangeExtension(projFile, ProjectExt[productCode]);
			xd.Save(nf);
			return nf;
		}

		// Adds the report tables (with their fields and charts) of the flagged report project file
		static void ImportReports(XmlDocument xd) {
			XmlCDataSection cdata = xd.DocumentElement.SelectSingleNode("Properties")?.FirstChild as XmlCDataSection;
			if (cdata == null) return;
			JArray props = JArray.Parse(cdata.Data);
			JToken flag = props.FirstOrDefault(p => (string)p["Id"] == "ImportReportProject");
			JToken file = props.FirstOrDefault(p => (string)p["Id"] == "ImportReportProjectFile");
			if (flag == null || file == null || !(flag["Value"] is JValue v && v.Value is bool b && b)) return;
			XmlDocument report = new XmlDocument();
			report.Load((string)file["Value"]);
			XmlNode db = xd.DocumentElement.SelectSingleNode("Database");
			foreach (XmlElement tbl in report.SelectNodes("/Project/Database/Table[@TblType='REPORT']")) {
				if (db.SelectNodes("Table").Cast<XmlElement>().All(t => t.GetAttribute("TblName") != tbl.GetAttribute("TblName")))
					db.AppendChild(xd.ImportNode(tbl, true));
			}
			flag["Value"] = false;
			cdata.Data = props.ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
