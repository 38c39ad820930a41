using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectGeneration {
	/// <summary>
	/// The host's view of a project's extensions (add-ons), in project order, with Add and Item by name.
	/// </summary>
	public class AGPExtensions : IEnumerable<AGPExtension> {
		readonly AGPProject project;

		public AGPExtensions(AGPProject owner) {
			project = owner;
		}

		// False for an empty or existing name
		public bool Add(string name) {
			if (String.IsNullOrEmpty(name) || Item(name) != null)
				return false;
			AGPExtension ext = new AGPExtension();
			ext.Name = name;
			ext.Seq = project._Extensions.Count + 1;
			project._Extensions.Add(ext);
			return true;
		}

		public AGPExtension Item(string name) {
			return project._Extensions.Find(x => x.Name == name);
		}

		public IEnumerator<AGPExtension> GetEnumerator() {
			return project._Extensions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
