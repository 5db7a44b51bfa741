using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.JsonSerializable;
using Autodesk.AutoCAD.Runtime;



using AcReg = Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.MacroRecorder
{
    // generic simple state for any sysvar. 
    // (more complex ones can have their own classes).
    // with simple json used by default.
    public class SysvarState : BaseStateItem<object>
    {
        protected string m_key;

        public SysvarState()
        {
        }
        public SysvarState(string key, object overrideValue, bool bForceDefault = false) : base(overrideValue, bForceDefault)
        {
            m_key = key;

        }

        public SysvarState(string key)
        {
            m_key = key;
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            // The kind is read before the value because a sysvar may be text or a number, and each
            // needs its own deserialization.
            // A JSON null gives no node at all, so it is read as the Null kind.
            JsonValueKind kind = jsonNode["m_overrideValue"]?.GetValueKind() ?? JsonValueKind.Null;
            object value = null;
            if (kind == JsonValueKind.String)
                value = JsonHelper.DeserializeFromJson<string>(jsonNode["m_overrideValue"]);
            else if (kind == JsonValueKind.Number)
            {
                // A number that fits 16 bits is a short, as most sysvars are; a wider whole number
                // is an int, and any other number a double.
                JsonElement number = JsonHelper.DeserializeFromJson<JsonElement>(jsonNode["m_overrideValue"]);
                value = number.TryGetInt16(out short s) ? s : number.TryGetInt32(out int i) ? i : (object)number.GetDouble();
            }

            // Any other kind, including null, leaves the override null, and Set then does nothing
            // for this key.
            m_overrideValue = value;

            m_key = JsonHelper.DeserializeFromJson<string>(jsonNode["m_key"]);
        }

        public override JsonNode ToJsonNode()
        {
            JsonNode jsonNode = base.ToJsonNode();


            jsonNode["m_key"] = JsonHelper.SerializeToJson(m_key);

            return jsonNode;
        }


        public string Sysvar
        {
            get { return m_key; }
        }

        public override object Get()
        {
            return Application.GetSystemVariable(m_key);
        }

        protected override void Set(object value)
        {
            // A null value means there is nothing to restore, so the current setting is kept.
            if (value == null) return;

            // Writing only when the value differs avoids setting a sysvar to the value it already
            // holds.
            if (!value.Equals(this.Get()))
                Application.SetSystemVariable(m_key, value);
        }
    }
}
