using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ProjectGeneration {
	/// <summary>
	/// The generation cache of one template: the folder AppDataFolder\&lt;template&gt;\cache holds
	/// the compiled scripts, and the file AppDataFolder\&lt;template&gt;\cache.xml records, per group,
	/// the write time and length of each cached source (key):
	///   &lt;cache&gt;&lt;group id="extension"&gt;&lt;item key="..." lastwrite="ticks" length="n"/&gt;...
	/// </summary>
	public class AGPCache {
		readonly string cacheFile;
		readonly Dictionary<string, Dictionary<string, Tuple<long, long>>> groups = new Dictionary<string, Dictionary<string, Tuple<long, long>>>();

		public AGPCache(string template) {
			string folder = Path.Combine(AGPVars.AppDataFolder ?? string.Empty, template ?? string.Empty);
			CacheFolder = Path.Combine(folder, "cache");
			Directory.CreateDirectory(CacheFolder);
			cacheFile = Path.Combine(folder, "cache.xml");
			if (!File.Exists(cacheFile))
				return;
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load(cacheFile);
				foreach (XmlElement g in doc.SelectNodes("/cache/group")) {
					foreach (XmlElement i in g.SelectNodes("item"))
						Group(g.GetAttribute("id"))[i.GetAttribute("key")] = Tuple.Create(long.Parse(i.GetAttribute("lastwrite"), CultureInfo.InvariantCulture), long.Parse(i.GetAttribute("length"), CultureInfo.InvariantCulture));
				}
			} catch (Exception) {
				groups.Clear(); // an unreadable cache file counts as an empty cache
			}
		}

		public string CacheFolder { get; }

		Dictionary<string, Tuple<long, long>> Group(string group) {
			Dictionary<string, Tuple<long, long>> g;
			if (!groups.TryGetValue(group, out g)) {
				g = new Dictionary<string, Tuple<long, long>>();
				groups[group] = g;
			}
			return g;
		}

		public void AddCache(string group, string key, DateTime lastWrite, long length) {
			Group(group)[key] = Tuple.Create(lastWrite.Ticks, length);
		}

		// 0 when the entry has this write time and length, 1 when it differs or is missing
		public int CheckCache(string group, string key, DateTime lastWrite, long length) {
			Dictionary<string, Tuple<long, long>> g;
			Tuple<long, long> entry;
			if (groups.TryGetValue(group, out g) && g.TryGetValue(key, out entry) && entry.Item1 == lastWrite.Ticks && entry.Item2 == length)
				return 0;
			return 1;
		}

		public void DeleteCache(string group, string key) {
			Dictionary<string, Tuple<long, long>> g;
			if (groups.TryGetValue(group, out g))
				g.Remove(key);
		}

		public void DeleteCacheGroup(string group) {
			groups.Remove(group);
		}

		// True when the group holds exactly these keys
		public bool MatchCacheGroup(string group, List<string> keys) {
			Dictionary<string, Tuple<long, long>> g;
			HashSet<string> cached = groups.TryGetValue(group, out g) ? new HashSet<string>(g.Keys) : new HashSet<string>();
			return cached.SetEquals(keys);
		}

		public void WriteCacheFile() {
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("cache");
			doc.AppendChild(root);
			foreach (KeyValuePair<string, Dictionary<string, Tuple<long, long>>> g in groups) {
				XmlElement ge = doc.CreateElement("group");
				ge.SetAttribute("id", g.Key);
				root.AppendChild(ge);
				foreach (KeyValuePair<string, Tuple<long, long>> i in g.Value) {
					XmlElement ie = doc.CreateElement("item");
					ie.SetAttribute("key", i.Key);
					ie.SetAttribute("lastwrite", i.Value.Item1.ToString(CultureInfo.InvariantCulture));
					ie.SetAttribute("length", i.Value.Item2.ToString(CultureInfo.InvariantCulture));
					ge.AppendChild(ie);
				}
			}
			doc.Save(cacheFile);
		}
	}
}
