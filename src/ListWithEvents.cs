using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.MacroRecorder
{
	/// <summary>
	/// Wraps a list and raises an event after each insert, removal or move.
	/// </summary>
	public class ListWithEvents<T> : ListImp<T>, IListEvents<T>
	{
		/// <summary>
		/// instantiate a new ListEvents, with no element in it
		/// </summary>
		public ListWithEvents()
			: base()
		{
		    m_list = new List<T>();
		}

	
		/// <summary>
		/// Create a new ListEvents, adding all the elements of input
		/// collection at first.
		/// </summary>
		/// <param name="collection"></param>
		public ListWithEvents(IEnumerable<T> collection)
		: base()
		{
		    m_list = new List<T>(collection);
		}

		/// <summary>
		/// create a new ListEvents with a array as input buffer
		/// </summary>
		/// <param name="capacity"></param>
		public ListWithEvents(int capacity)
		: base()
		{
		    m_list = new List<T>(capacity);
		}
		
		#region event handler routine
		public event CollectionEventHandler<T> ItemAdded;
		
		public event CollectionEventHandler<T> ItemRemoved;
		
		public event CollectionEventHandler<T> ItemReIndexed;
		
		/// <summary>
		/// fire a collection event with one argument: T
		/// </summary>
		/// <param name="item"></param>
		protected virtual void FireItemAdded(T item)
		{
		    // Handlers are called after the list has changed, so they see the new contents.
		    if (ItemAdded != null)
		    {
			ItemAdded(this, new CollectionEventArgs<T>(item));
		    }
		}

		/// <summary>
		/// fire a collection event about the item being removed
		/// </summary>
		/// <param name="item"></param>
		protected virtual void FireItemRemoved(T item)
		{
		    if (ItemRemoved != null)
		    {
			ItemRemoved(this, new CollectionEventArgs<T>(item));
		    }
		}

		/// <summary>
		/// fire a collection event which indicates the item is re-indexed
		/// </summary>
		/// <param name="item"></param>
		protected virtual void FireItemReIndexed(T item)
		{
		    if (ItemReIndexed != null)
		    {
			ItemReIndexed(this, new CollectionEventArgs<T>(item));
		    }
		}

		#endregion

		#region override of List<T>
		/// <summary>
		/// override base implementation of list to fire a collection event
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public override void Insert(int index, T item)
		{
		    base.Insert(index, item);
		    FireItemAdded(item);
		}
		
		/// <summary>
		///  override base implementation of list to fire a collection event
		/// </summary>
		/// <param name="index"></param>
		public override void RemoveAt(int index)
		{
		    // The item is read before removal because the event needs it once it is gone; a bad
		    // index throws before anything changes.
		    T item = base[index];
			base.RemoveAt(index);
		    FireItemRemoved(item);
		}

		#endregion

		/// <summary>
		/// move one item from index "fromIndex" to "toIndex", firing
		/// a collection event of re-index.
		/// </summary>
		/// <param name="fromIndex"></param>
		/// <param name="toIndex"></param>
		internal virtual void Move(int fromIndex, int toIndex)
		{
		    // Move goes through the base calls so it raises no add or remove event, only
		    // ReIndexed. toIndex counts positions after the removal, so moving from 0 to 2 in
		    // [a,b,c,d] gives [b,c,a,d].
		    T item = base[fromIndex];
		    base.RemoveAt(fromIndex);
		    base.Insert(toIndex, item);
		    FireItemReIndexed(item);
		}
	}
}
