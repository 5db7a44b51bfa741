using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The tree plumbing and the persistence of every node. A node saves its fields through
   /// BagExchangeData into a PropertyBag; its JSON holds its class name, that bag and its children.
   /// </summary>
   public abstract class BaseNode : INode, IJsonSerializable
   {
      private INode m_parent;
      private ListWithEvents<INode> m_children = new ListWithEvents<INode>();
      private PropertyBag m_bag;

      protected BaseNode()
      {
         m_children.ItemAdded += new CollectionEventHandler<INode>(m_children_ItemAdded);
         m_children.ItemRemoved += new CollectionEventHandler<INode>(m_children_ItemRemoved);
      }

      public INode Parent
      {
         get { return m_parent; }
      }

      public IList<INode> Children
      {
         get { return m_children; }
      }

      public virtual bool Visible
      {
         get { return true; }
      }

      /// <summary>
      /// The id shown for the node's kind; it does not choose the class when loading.
      /// </summary>
      public virtual string NodeId
      {
         get { return GetType().FullName; }
      }

      private void m_children_ItemAdded(object sender, CollectionEventArgs<INode> e)
      {
         if (e.Item is BaseNode child)
            child.m_parent = this;
         FireNodeModified(new NodeModifiedEventArgs(e.Item, NodeModifiedEventArgs.EventId.ChildAdded));
      }

      private void m_children_ItemRemoved(object sender, CollectionEventArgs<INode> e)
      {
         if (e.Item is BaseNode child && child.m_parent == this)
            child.m_parent = null;
         FireNodeModified(new NodeModifiedEventArgs(e.Item, NodeModifiedEventArgs.EventId.ChildRemoved));
      }

      protected void FireNodeModified()
      {
         FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified));
      }

      protected void FireNodeModified(NodeModifiedEventArgs e)
      {
         (RecorderServices.Instance() as RecorderServices).FireNodeModified(this, e);
      }

      public virtual JsonNode ToJsonNode()
      {
         m_bag = new PropertyBag();
         BagExchangeData(true);
         JsonArray children = new JsonArray();
         foreach (INode child in Children)
            children.Add((child as IJsonSerializable).ToJsonNode());
         JsonObject jNode = new JsonObject
         {
            ["NodeType"] = GetType().FullName,
            ["Bag"] = m_bag.ToJsonNode(),
            ["Children"] = children,
         };
         m_bag = null;
         return jNode;
      }

      /// <summary>
      /// Loads the fields from the bag, then recreates each child by its class name.
      /// </summary>
      public virtual void FromJsonNode(JsonNode jsonNode)
      {
         m_bag = new PropertyBag();
         m_bag.FromJsonNode(jsonNode["Bag"]);
         BagExchangeData(false);
         m_bag = null;

         while (Children.Count > 0)
            Children.RemoveAt(Children.Count - 1);
         foreach (JsonNode childNode in jsonNode["Children"].AsArray())
         {
            BaseNode child = MacroNode.CreateMacroNodeFromName(childNode["NodeType"].GetValue<string>());
            Children.Add(child);
            child.FromJsonNode(childNode);
         }
      }

      protected virtual void BagExchangeData(bool bSave)
      {
      }

      /// <summary>
      /// Saves the value under the key, or loads it back as T; a key missing from the bag leaves
      /// the value as it is.
      /// </summary>
      protected void BagExchangeDataHelper<T>(string key, ref T value, bool bSave)
      {
         if (bSave)
         {
            m_bag.Add(key, value);
            return;
         }
         if (!m_bag.ContainsKey(key))
            return;
         object stored = m_bag.GetValue(key);
         if (stored == null)
            value = default(T);
         else if (stored is T typed)
            value = typed;
         else if (typeof(T).IsEnum)
            value = (T)Enum.ToObject(typeof(T), Convert.ToInt64(stored, CultureInfo.InvariantCulture));
         else if (typeof(T) == typeof(Guid))
            value = (T)(object)Guid.Parse((string)stored);
         else
            value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
      }
   }
}
