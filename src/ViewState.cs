/*
 * Snapshots the current document's view into a serializable slim view and applies a saved one
 * back. Both Get and Set do nothing useful without a current document, and in that case Get
 * returns null.
 */
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.JsonSerializable;



namespace Autodesk.AutoCAD.MacroRecorder
{
    public class ViewState : BaseStateItem<SerializableSlimView>
    {
        public ViewState() {}
        public ViewState(SerializableSlimView overrideValue) : base(overrideValue, false) { }
        public ViewState(SerializableSlimView overrideValue, bool bForceDefault) : base(overrideValue, bForceDefault) { }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_overrideValue = JsonHelper.DeserializeFromJson<SerializableSlimView>(jsonNode["m_overrideValue"]);
        }

        public override object Get()
        {
            object ret;
            if (Util.curDoc() != null)
            {
                // The view record is disposed as soon as the snapshot has been built from it.
                using (ViewTableRecord curView = Util.curDoc().Editor.GetCurrentView())
                {
                    ret = new SerializableSlimView(curView); 
                }
            }
            else
            {
                return null;
            }

            return ret;      
        }

        protected override void Set(object view)
        {
            Document doc = Util.curDoc();
            if (doc == null) return;

            // A null value or any other type is skipped, and so is a view change while the editor
            // is dragging.
            if (view != null &&  view is SerializableSlimView && !doc.Editor.IsDragging)
            {
                (view as SerializableSlimView).SetToView(doc.Editor.GetCurrentView());
            }
        }
    }
}
