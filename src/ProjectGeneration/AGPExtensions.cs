// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPExtensions {
		public bool Add(string p0) { throw new NotImplementedException(); }
		public AGPExtension Item(string p0) { throw new NotImplementedException(); }

	}
}
