using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Acap = Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.JsonSerializable;
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Captures and restores the active document's user coordinate system as a serializable matrix.
    /// When there is no current document, Get returns null and Set does nothing.
    /// </summary>
    class UCSState : BaseStateItem<SerializableMatrix3d>
    {
        public UCSState() {}
        public UCSState(SerializableMatrix3d overrideValue) : base(overrideValue, false) { }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_overrideValue = JsonHelper.DeserializeFromJson<SerializableMatrix3d>(jsonNode["m_overrideValue"]);
        }


        public override object Get()
        {
            if (Util.curDoc() != null)
            {
                return new SerializableMatrix3d(Util.curDoc().Editor.CurrentUserCoordinateSystem);
            }

            return null;           
        }

        protected override void Set(object ucs)
        {
            // Null and values of any other type are ignored.
            if (!(ucs is SerializableMatrix3d)) return;

            if (Util.curDoc() != null)
            {
                // The UCS is written only when it differs from the current one, which avoids a
                // needless assignment.
                if (!Util.curDoc().Editor.CurrentUserCoordinateSystem.IsEqualTo((ucs as SerializableMatrix3d).Data))
                {
                    Util.curDoc().Editor.CurrentUserCoordinateSystem = (ucs as SerializableMatrix3d).Data;
                }
            }
        }
    }
}
