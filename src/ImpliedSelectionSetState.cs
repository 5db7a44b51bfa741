/*
 * Holds the implied selection as a state item. Get reads the live value through Util.GetImplied,
 * and FromJsonNode restores only the override selection set from its JSON field.
 */
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.JsonSerializable;



namespace Autodesk.AutoCAD.MacroRecorder
{
    // Can be used for both selection set and pickfirst selection.
    public class ImpliedSelectionSetState : BaseStateItem<SelectionSet>
    {
        public ImpliedSelectionSetState()
        {
        }

        public ImpliedSelectionSetState(SelectionSet overrideValue) : base(overrideValue, false) { }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_overrideValue =  JsonHelper.DeserializeFromJson<SelectionSet>(jsonNode["m_overrideValue"]);
        }

        public override object Get()
        {
            return Util.GetImplied();
        }
    }
}
