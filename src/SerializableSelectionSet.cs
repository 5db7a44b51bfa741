/*
 * Stores a SelectionSet as a single list field at index 0, with each selected object wrapped in
 * SerializableSelectedObject. Saving wraps every item and passes the list to ExchangeField.
 * FromJsonNode inserts the list read from Fields.List_0 into m_list at index 0 and runs the load
 * branch, which builds a new SelectionSet from each wrapper's Data in list order.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
// Warning: Must be wrapped by SerializableCollection<SelectionSet> with SerializableSelectionSet
    internal sealed class SerializableSelectionSet : SerializableProperty<SelectionSet>
    {
        public SerializableSelectionSet() : base() { }
        
        public SerializableSelectionSet(SelectionSet o) : base(o) { }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, JsonHelper.DeserializeFromJson<ListImp<SerializableSelectedObject>>(jsonNode["Fields"]["List_0"])); // Use m_list directly here since impossible to call PrePropExchangeData right after exception of Fields.Clear()
            PropExchangeData(false);
        }

        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            
            var temp = new ListImp<SerializableSelectedObject>();
            if (bSave)
            {
                foreach (var item in m_data)
                {
                    // The cast throws InvalidCastException if an enumerated item is not a
                    // SelectedObject.
                    temp.Add(new SerializableSelectedObject((SelectedObject)item));
                }
                this.ExchangeField(0, ref temp, true);
            }
            else {
                this.ExchangeField(0, ref temp, false);
                m_data = new SelectionSet(System.Linq.Enumerable.Select(temp, item => item.Data));
            }
        }
    }
}
