using System.Collections;

namespace Bentley.Electrical.UI.Collections
{
	/// <summary>
	/// raised for an item at an index of the collection
	/// </summary>
	public delegate void CollectionChange(int index, object value);

	/// <summary>
	/// a collection that tells when an item is in its list
	/// </summary>
	public class CollectionWithEvents : CollectionBase
	{
		/// <summary>
		/// raised once an item is in the list, with its index
		/// </summary>
		public event CollectionChange Inserted;

		/// <summary>
		/// CollectionBase calls this after storing the item, so handlers find it at index; removals
		/// and Clear raise nothing.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			if (Inserted != null)
				Inserted(index, value);
		}
	}
}
