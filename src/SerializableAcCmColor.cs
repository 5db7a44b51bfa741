/*
 * Converts an AutoCAD Color held in m_color to a JsonObject and back. ToJsonNode always writes
 * HasColorName, then either the book and color names or the ColorMethod plus either RGB components
 * or a color index. FromJsonNode reads HasColorName first and rebuilds m_color through
 * Color.FromNames, Color.FromRgb or Color.FromColorIndex along the same branches, so the two
 * methods must keep the same keys and branch tests.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.JsonSerializable;
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.MacroRecorder
{
    // Warning: Not wrapped by SerializableCollection implementing IJsonSerializable
    internal class SerializableAcCmColor : IJsonSerializable
    {
        /// <summary>
        /// Must be assigned, through a constructor, Data or FromJsonNode, before ToJsonNode reads
        /// its members.
        /// </summary>
        Color m_color;

        public SerializableAcCmColor() { }

        public SerializableAcCmColor(Color color) { m_color = color; }

        public Color Data { get { return m_color; } set { m_color = value; } }

        public JsonNode ToJsonNode()
        {
            JsonNode jsonNode = new JsonObject();
            
            // Written in every case because FromJsonNode reads this flag first to choose which
            // other keys to read.
            jsonNode["HasColorName"] = JsonHelper.SerializeToJson(m_color.HasColorName);
            if (m_color.HasColorName) // Named color has priority over ColorIndex. Same coding as IO support
            {
                jsonNode["ColorBookName"] = JsonHelper.SerializeToJson(m_color.BookName);
            }
            if (m_color.HasColorName) {
                jsonNode["ColorName"] = JsonHelper.SerializeToJson(m_color.ColorName);
            }
            else {
                jsonNode["ColorMethod"] = JsonHelper.SerializeToJson(m_color.ColorMethod);
                if (m_color.ColorMethod == ColorMethod.ByColor) // Warning: Not using m_color.IsByColor here to support invalid Color with ColorMethod.Invalid
                {
                    // Only this branch stores the color as three components, and FromJsonNode
                    // reads them back as bytes for Color.FromRgb.
                    jsonNode["Red"] = JsonHelper.SerializeToJson(m_color.Red);
                    jsonNode["Green"] = JsonHelper.SerializeToJson(m_color.Green);
                    jsonNode["Blue"] = JsonHelper.SerializeToJson(m_color.Blue);
                }
                else
                {
                    jsonNode["ColorIndex"] = JsonHelper.SerializeToJson(m_color.ColorIndex);
                }
            }
            return jsonNode;
        }

        public void FromJsonNode(JsonNode jsonNode)
        {
            if (JsonHelper.DeserializeFromJson<System.Boolean>(jsonNode["HasColorName"]))
            {
                string colorBookName = JsonHelper.DeserializeFromJson<string>(jsonNode["ColorBookName"]);
                string colorName = JsonHelper.DeserializeFromJson<string>(jsonNode["ColorName"]);
                // Note the argument order: color name first, book name second, the reverse of the
                // order they are written in ToJsonNode.
                m_color = Color.FromNames(colorName, colorBookName);
            }
            else
            {
                ColorMethod colorMethod = JsonHelper.DeserializeFromJson<ColorMethod>(jsonNode["ColorMethod"]);
                if (colorMethod == ColorMethod.ByColor)
                {
                    byte red =  JsonHelper.DeserializeFromJson<byte>(jsonNode["Red"]);
                    byte green =  JsonHelper.DeserializeFromJson<byte>(jsonNode["Green"]);
                    byte blue =  JsonHelper.DeserializeFromJson<byte>(jsonNode["Blue"]);
                    m_color = Color.FromRgb(red, green, blue);
                }
                else
                {
                    // The stored ColorMethod is passed along with the index, so a color that is
                    // not RGB comes back with the method it was saved with.
                    m_color = Color.FromColorIndex(colorMethod, JsonHelper.DeserializeFromJson<System.Int16>(jsonNode["ColorIndex"]));
                }
            }
       }
    }
}
