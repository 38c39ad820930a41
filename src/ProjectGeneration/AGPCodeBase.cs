// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPCodeBase {
		public void Load(string p0) { throw new NotImplementedException(); }
		public string CodeSource(string scriptType, string codeType, string name) { throw new NotImplementedException(); }
		public bool CodeExist(string scriptType, string codeType, string name) { throw new NotImplementedException(); }

	}
}
