using System;
using System.Collections.Generic;

namespace ProjectGeneration {
	/// <summary>
	/// A generation list (project, table or chart): items by id, Item(int) 1-based.
	/// </summary>
	public class AGControlItems {
		readonly List<AGControlItem> items = new List<AGControlItem>();

		// An id already listed is not added again
		public void Add(string itemId, string fileName, bool gen, string remark) {
			if (ItemExist(itemId))
				return;
			AGControlItem item = new AGControlItem();
			item.ItemId = itemId;
			item.ItemFn = fileName;
			item.ItemGen = gen;
			item.ItemRemark = remark;
			items.Add(item);
		}

		public void Clear() {
			items.Clear();
		}

		public int Count() {
			return items.Count;
		}

		public AGControlItem Item(string itemId) {
			return items.Find(x => x.ItemId == itemId);
		}

		public AGControlItem Item(int index) {
			return (index >= 1 && index <= items.Count) ? items[index - 1] : null;
		}

		public bool ItemExist(string itemId) {
			return Item(itemId) != null;
		}
	}
}
