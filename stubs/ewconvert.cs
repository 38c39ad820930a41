// Stands in for the ewconvert library (EWConverter.Converter) that the desktop product installs
// beside the engine to upgrade project files of older versions and formats. Plainest form: the
// project file is copied next to the old one with the product's current project extension and
// its root Version set to the version given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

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
			string nf = Path.ChangeExtension(projFile, ProjectExt[productCode]);
			xd.Save(nf);
			return nf;
		}
	}
}
