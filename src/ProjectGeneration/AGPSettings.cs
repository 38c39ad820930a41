// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPSettings {
		public string LoadSettingType(string category, string name) { throw new NotImplementedException(); }
		public string LoadSettingValue(string category, string name) { throw new NotImplementedException(); }
		public void Load(ref List<AGPProject.AGProperty> p0) { throw new NotImplementedException(); }

	}
}
