// SCAFFOLD
using System;
namespace ewconvert.EWConverter {
	public class Converter {
		public string ConvertProject(string projFile, string productCode, string productVersion) { throw new NotImplementedException(); }
	}
}
