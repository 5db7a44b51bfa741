/*
 * Stores an IntegerCollection as a single list field at index 0 for the SerializableProperty base.
 * On save, PropExchangeData copies every integer into a ListImp<int> and hands it to
 * ExchangeField. On load, FromJsonNode inserts the list read from Fields.List_0 into m_list at
 * index 0 and then runs the load branch, which rebuilds m_data from that list.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{   
// Warning: Must be wrapped by SerializableCollection<IntegerCollection> with SerializableIntegerCollection
    internal sealed class SerializableIntegerCollection : SerializableProperty<IntegerCollection>
    {
        public SerializableIntegerCollection() : base() { }

        public SerializableIntegerCollection(IntegerCollection o) : base(o) { }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, JsonHelper.DeserializeFromJson<ListImp<int>>(jsonNode["Fields"]["List_0"])); // Use m_list directly here since impossible to call PrePropExchangeData right after exception of Fields.Clear()
            PropExchangeData(false);
        }

        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData (bSave);
            
            var temp = new ListImp<int>();
            if (bSave)
            {
                var it = m_data.GetEnumerator();
                while(it.MoveNext())
                {
                    temp.Add(it.Current);
                }
                this.ExchangeField(0, ref temp, true);
            }
            else {
                this.ExchangeField(0, ref temp, false);
                // A new collection replaces m_data, so integers held before loading do not remain.
                m_data = new IntegerCollection();
                foreach (var item in temp)
                {
                    m_data.Add(item);
                }
            }
        }
    }
}
