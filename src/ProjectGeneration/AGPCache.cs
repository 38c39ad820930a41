// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPCache {
		public AGPCache(string p0) { }
		public string CacheFolder { get; set; }
		public void AddCache(string group, string key, DateTime lastWrite, long length) { throw new NotImplementedException(); }
		public int CheckCache(string group, string key, DateTime lastWrite, long length) { throw new NotImplementedException(); }
		public void DeleteCache(string group, string key) { throw new NotImplementedException(); }
		public void DeleteCacheGroup(string p0) { throw new NotImplementedException(); }
		public bool MatchCacheGroup(string p0, List<string> p1) { throw new NotImplementedException(); }
		public void WriteCacheFile() { throw new NotImplementedException(); }

	}
}
