/*
 * Keeps an ordered list of control items, each with an id, a file name, a generate flag and
 * header/footer flags. Items are looked up by an id string or by a 1-based short or int position,
 * and any other key type finds nothing. Add rejects empty or already present ids, which keeps ids
 * added through Add unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EW
{
	/// <summary>
	/// AGControlItem
	/// </summary>
	public class AGControlItem
	{
		public string ItemId = string.Empty;
		public string ItemFn = string.Empty;
		public bool ItemGen
		{
			get
			{
				// While AGPVars.GenAllFiles is set, every item reports true; the stored flag is
				// kept and takes effect again once that global is cleared.
				if (AGPVars.GenAllFiles) return true;
				else return _ItemGen;
			}
			set
			{
				_ItemGen = value;
			}
		}
		/// <summary>
		/// Key is an alias for ItemId, so setting it renames the item without any uniqueness check.
		/// </summary>
		public string Key { get { return this.ItemId; } set { this.ItemId = value; } }
		private bool _ItemGen = false;
		public bool ItemHasHeaderFooter = false;
		public bool ItemSkipHeaderFooter = false;
		public string ItemDest = string.Empty;
		public string ItemRemark = string.Empty;
	}

	/// <summary>
	/// AGControlItems
	/// </summary>
	public class AGControlItems
	{
		private List<AGControlItem> _ControlList = new List<AGControlItem>();

		private int ControlItemCount
		{
			get { return _ControlList.Count; }
		}

		// COUNT AND CLEAR
		public int Count()
		{
			return ControlItemCount;
		}

		public void Clear()
		{
			_ControlList.Clear();
		}

		// ITEM EXIST
		public bool ItemExist(object Index) // object may be a string or an integer
		{
			if (Index is string) // Search by Id
			{
				return ControlItemExist((string)Index);
			}
			else if (Index is short || Index is int) // Search by Index
			{
				// A position is valid from 1 to Count, so with 3 items 3 exists and 0 does not.
				int i = Convert.ToInt32(Index);
				return (i >= 1 && i <= ControlItemCount);
			}
			else return false;
		}

		// ITEM EXIST BY ID
		private bool ControlItemExist(string Index)
		{
			return _ControlList.Find(item => item.ItemId == Index) != null;
		}

		// ADD
		public bool Add(string ItemId, string ItemFn, bool ItemGen, string ItemRemark)
		{
			if (ItemId == string.Empty) return false;
			if (ControlItemExist(ItemId)) return false;

			AGControlItem item = new AGControlItem();
			item.ItemId = ItemId;
			item.ItemFn = ItemFn;
			item.ItemGen = ItemGen;
			// New items start marked as having a header and footer and as not skipping them.
			item.ItemHasHeaderFooter = true;
			item.ItemSkipHeaderFooter = false;
			item.ItemRemark = ItemRemark;

			_ControlList.Add(item);
			return true;
		}

		// DELETE
		public bool Delete(object Index)
		{
			// The key goes through Item, so the same id or 1-based rules apply, and Remove then
			// drops that exact instance.
			AGControlItem item = Item(Index);
			if (item != null)
			{
				_ControlList.Remove(item);
				return true;
			}
			else return false;
		}

		// GET ITEM BY ID OR INDEX
		public AGControlItem Item(object Index)
		{
			if (Index is string)
			{
				return _ControlList.Find(item => item.ItemId == (string)(Index));
			}
			else if (Index is short || Index is int)
			{
				int i = Convert.ToInt32(Index);
				if (i >= 1 && i <= ControlItemCount)
					return _ControlList.ElementAt(i - 1);
			}
			return null;
		}
	}
}
