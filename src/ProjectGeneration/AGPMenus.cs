using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectGeneration {
	/// <summary>
	/// The host's view of a project's menu items (MenuList), in project order.
	/// </summary>
	public class AGPMenus : IEnumerable<AGPMenu> {
		readonly AGPProject project;

		public AGPMenus(AGPProject owner) {
			project = owner;
		}

		public IEnumerator<AGPMenu> GetEnumerator() {
			return project._Menus.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
