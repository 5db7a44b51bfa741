/*
 * Wraps recorded property values so they can be saved as JSON and read back. The three wrappers
 * hold a plain value converted to a fixed type T, a colour rebuilt from the host's COM colour
 * object, or an array whose elements are themselves wrappers. Each wrapper writes its one field
 * under a fixed key in ToJsonNode, and FromJsonNode reads that same key back, so the two must stay
 * in step. For an array, Value builds a new object array on each read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A property value recorded from the property palette, kept in a form that can be saved.
   /// </summary>
   public interface IPropertyValueWrapper : IJsonSerializable
   {
      object Value { get; }
   }

   public class SimplePropertyWrapper<T> : IPropertyValueWrapper
   {
      private T m_value;

      public SimplePropertyWrapper()
      {
      }

      public SimplePropertyWrapper(object value)
      {
         // The conversion uses the invariant culture, so a string such as "1.5" becomes 1.5
         // whatever the user's locale. A value that cannot be converted to T makes ChangeType
         // throw, and then the wrapper is not built.
         m_value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
      }

      public object Value
      {
         get { return m_value; }
      }

      public JsonNode ToJsonNode()
      {
         return new JsonObject { ["m_value"] = JsonHelper.SerializeToJson(m_value) };
      }

      public void FromJsonNode(JsonNode jsonNode)
      {
         m_value = jsonNode["m_value"].DeserializeFromJson<T>();
      }

      public override string ToString()
      {
         // The invariant culture keeps the text the same in every locale, so 1.5 gives "1.5" and
         // never "1,5".
         return Convert.ToString(m_value, CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// A colour value.
   /// </summary>
   public class AcadColorType : IPropertyValueWrapper
   {
      private Color m_color;

      public AcadColorType()
      {
      }

      /// <summary>
      /// Keeps the colour that the host's COM colour object carries.
      /// </summary>
      public AcadColorType(object value)
      {
         IAcadAcCmColor color = (IAcadAcCmColor)value;
         // A ByColor colour keeps its true red, green and blue values. Every other method is
         // rebuilt from its method and index, so an index colour stays an index colour and is not
         // turned into RGB.
         m_color = color.ColorMethod == ColorMethod.ByColor
            ? Color.FromRgb(color.Red, color.Green, color.Blue)
            : Color.FromColorIndex(color.ColorMethod, color.ColorIndex);
      }

      public object Value
      {
         get { return m_color; }
      }

      public JsonNode ToJsonNode()
      {
         // A null colour is written as null rather than wrapped, and the ?. in FromJsonNode reads
         // that back as a null colour.
         return new JsonObject { ["m_color"] = JsonHelper.SerializeToJson(m_color == null ? null : new SerializableAcCmColor(m_color)) };
      }

      public void FromJsonNode(JsonNode jsonNode)
      {
         m_color = jsonNode["m_color"].DeserializeFromJson<SerializableAcCmColor>()?.Data;
      }

      public override string ToString()
      {
         // With no colour the text is empty rather than null.
         return m_color == null ? "" : m_color.ToString();
      }
   }

   /// <summary>
   /// An array value, element by element; an element of a type that cannot be kept stays null.
   /// </summary>
   public class CollectionPropertyWrapper : IPropertyValueWrapper
   {
      /// <summary>
      /// The list starts empty, so a wrapper made by the parameterless constructor serializes an
      /// empty list. An element may be null.
      /// </summary>
      private ListImp<IPropertyValueWrapper> m_elements = new ListImp<IPropertyValueWrapper>();

      public CollectionPropertyWrapper()
      {
      }

      public CollectionPropertyWrapper(List<IPropertyValueWrapper> elements)
      {
         foreach (IPropertyValueWrapper element in elements)
            m_elements.Add(element);
      }

      public object Value
      {
         // Null elements stay null in the array, so its length matches the element count.
         get { return m_elements.Select(e => e?.Value).ToArray(); }
      }

      public JsonNode ToJsonNode()
      {
         return new JsonObject { ["m_elements"] = JsonHelper.SerializeToJson(m_elements) };
      }

      public void FromJsonNode(JsonNode jsonNode)
      {
         // The loaded list replaces the old one as a whole rather than adding to it.
         m_elements = jsonNode["m_elements"].DeserializeFromJson<ListImp<IPropertyValueWrapper>>();
      }

      public override string ToString()
      {
         // string.Join writes a null element as an empty segment, so elements 1, null and 3 give
         // "1,,3".
         return string.Join(",", m_elements.Select(e => e?.ToString()));
      }
   }
}
