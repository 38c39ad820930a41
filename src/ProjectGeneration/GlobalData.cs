// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public static class GlobalData {

		public static class EWFieldType {
			public const int binary = 0;
			public const int char_ = 0;
			public const int varchar = 0;
		}
	}
}
