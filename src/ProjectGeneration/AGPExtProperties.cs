// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtProperties {
		public void Load(XmlNode p0, string p1, ref List<AGPExtension.AGExtProperty> p2, bool p3) { throw new NotImplementedException(); }
		public void SetProperty(ref List<AGPExtension.AGExtProperty> p0, string p1, object p2) { throw new NotImplementedException(); }
		public object GetProperty(List<AGPExtension.AGExtProperty> p0, string p1) { throw new NotImplementedException(); }
		public bool PropertyExists(List<AGPExtension.AGExtProperty> p0, string p1) { throw new NotImplementedException(); }

	}
}
