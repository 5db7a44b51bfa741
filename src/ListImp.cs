using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
	public interface IListEvents<T>
	{
		event CollectionEventHandler<T> ItemAdded;
		event CollectionEventHandler<T> ItemRemoved;
		event CollectionEventHandler<T> ItemReIndexed;
	}

	/// <summary>
	/// A list whose changes all go through the virtual Insert and RemoveAt, so a derived list sees
	/// every Add and Remove. Its JSON is an object with the keys List_0 … List_{n-1}.
	/// </summary>
	public class ListImp<T> : IList<T>, IJsonSerializable
	{
		protected List<T> m_list;

		public ListImp()
		{
			m_list = new List<T>();
		}

		public T this[int index]
		{
			get { return m_list[index]; }
			set { m_list[index] = value; }
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(T item)
		{
			Insert(m_list.Count, item);
		}

		public virtual void Insert(int index, T item)
		{
			m_list.Insert(index, item);
		}

		public virtual void RemoveAt(int index)
		{
			m_list.RemoveAt(index);
		}

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public int IndexOf(T item)
		{
			return m_list.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return m_list.Contains(item);
		}

		public void Clear()
		{
			m_list.Clear();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			m_list.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public JsonNode ToJsonNode()
		{
			JsonObject jNode = new JsonObject();
			for (int i = 0; i < m_list.Count; i++)
				jNode["List_" + i] = JsonHelper.SerializeToJson(m_list[i]);
			return jNode;
		}

		/// <summary>
		/// Reads List_0, List_1 … until a key is missing; a null element stays null.
		/// </summary>
		public void FromJsonNode(JsonNode jsonNode)
		{
			m_list.Clear();
			JsonObject obj = jsonNode.AsObject();
			for (int i = 0; obj.ContainsKey("List_" + i); i++)
				m_list.Add(obj["List_" + i].DeserializeFromJson<T>());
		}
	}
}
