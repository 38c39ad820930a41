// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGControlItems {
		public void Add(string itemId, string fileName, bool gen, string remark) { throw new NotImplementedException(); }
		public void Clear() { throw new NotImplementedException(); }
		public int Count() { throw new NotImplementedException(); }
		public AGControlItem Item(string p0) { throw new NotImplementedException(); }
		public AGControlItem Item(int p0) { throw new NotImplementedException(); }
		public bool ItemExist(string p0) { throw new NotImplementedException(); }

	}
}
