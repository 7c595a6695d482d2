/*
 * Keeps the items of one ThumbnailView in order and mirrors them in that view's Controls. Add
 * stamps each item with its owner and position, adds its control to the panel and calls OnInsert;
 * Remove and Insert renumber Index so it matches list position.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Bentley.Electrical.UI;
using Bentley.Electrical.UI.Collections;

namespace Bentley.Electrical.Thumbnail
{
	[ComVisible(false)]
	public class ThumbnailViewItemCollection : CollectionWithEvents
	{
		private ThumbnailView owner;
		public ThumbnailViewItemCollection(ThumbnailView tbv)
		{
			owner = tbv;
		}

		public IThumbnailViewItem Add(IThumbnailViewItem value)
		{
			value.ThumbnailView = owner;
			// Index is taken from Count before appending, so it equals the item's list position.
			value.Index = Count;
			List.Add(value);
			owner.Controls.Add(value.Control);
			this.OnInsert(Count, value);
			return value;
		}

		public void AddRange(IThumbnailViewItem[] values)
		{
			foreach (IThumbnailViewItem n in values)
			{
				Add(n);
			}
		}

		public void Remove(IThumbnailViewItem value)
		{
			List.Remove(value);
			// All remaining items are renumbered so indexes stay contiguous.
			for (int i = 0; i < Count; i++)
				this[i].Index = i;
			value.ThumbnailView = null;
			owner.Controls.Remove(value.Control);
		}

		public void Clear()
		{
			// Removes every child control of the owner, not only item controls; items are not
			// disposed here.
			owner.Controls.Clear();
			base.Clear();
		}

		public void Insert(int index, IThumbnailViewItem value)
		{
			// Unlike Add, does not call OnInsert; an item already contained is inserted again but
			// its control is not added twice.
			bool contained = Contains(value);
			List.Insert(index, value);
			for (int i = index; i < Count; i++)
				this[i].Index = i;
			value.ThumbnailView = owner;
			if (!contained)
			{
				owner.Controls.Add(value.Control);
			}
		}

		public bool Contains(IThumbnailViewItem value)
		{
			return List.Contains(value);
		}

		public IThumbnailViewItem this[int index]
		{
			get
			{
				return List[index] as IThumbnailViewItem;
			}
		}

		public IThumbnailViewItem this[string caption]
		{
			get
			{
				foreach (IThumbnailViewItem item in List)
				{
					// Returns the first item whose Caption matches ignoring case, or null when
					// none does.
					if (string.Compare(item.Caption, caption, StringComparison.OrdinalIgnoreCase) == 0)
						return item;
				}
				return null;
			}
		}

		/// <summary>
		/// get the index of an item
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(IThumbnailViewItem value)
		{
			return List.IndexOf(value);
		}


	}
}
