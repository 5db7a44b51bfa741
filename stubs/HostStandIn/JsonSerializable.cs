// Stand-in for the host's JSON helper library, over System.Text.Json: values are written by their
// runtime type, and an IJsonSerializable object as its own JSON marked with its class under
// "$type", so that reading it back creates that class again.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.JsonSerializable
{
    public interface IJsonSerializable
    {
        JsonNode ToJsonNode();

        void FromJsonNode(JsonNode jsonNode);
    }

    public static class JsonHelper
    {
        private const string TypeKey = "$type";

        public static JsonNode SerializeToJson(this object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case IJsonSerializable serializable:
                    JsonNode node = serializable.ToJsonNode();
                    node[TypeKey] = value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name;
                    return node;
                case Enum _:
                    return JsonValue.Create(Convert.ToInt64(value));
                case IntPtr pointer:
                    return JsonValue.Create(pointer.ToInt64());
                case Guid _:
                case Version _:
                    return JsonValue.Create(value.ToString());
                case string text:
                    return JsonValue.Create(text);
                case IDictionary dictionary:
                    JsonObject obj = new JsonObject();
                    foreach (DictionaryEntry entry in dictionary)
                        obj[entry.Key.ToString()] = SerializeToJson(entry.Value);
                    return obj;
                case IEnumerable items:
                    return new JsonArray(items.Cast<object>().Select(SerializeToJson).ToArray());
                default:
                    return JsonSerializer.SerializeToNode(value, value.GetType());
            }
        }

        public static T DeserializeFromJson<T>(this JsonNode jsonNode)
        {
            if (jsonNode == null)
                return default(T);
            Type type = typeof(T);
            if (jsonNode is JsonObject obj && obj.IsCustomType())
            {
                Type marked = Type.GetType(obj[TypeKey].GetValue<string>(),
                    name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name), null);
                if (marked != null && type.IsAssignableFrom(marked))
                    type = marked;
            }
            if (typeof(IJsonSerializable).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                IJsonSerializable instance = (IJsonSerializable)Activator.CreateInstance(type, true);
                instance.FromJsonNode(jsonNode);
                return (T)instance;
            }
            if (type == typeof(IntPtr))
                return (T)(object)new IntPtr(jsonNode.GetValue<long>());
            if (type.IsEnum)
                return (T)Enum.ToObject(type, jsonNode.GetValue<long>());
            if (type == typeof(Guid))
                return (T)(object)Guid.Parse(jsonNode.GetValue<string>());
            if (type == typeof(Version))
                return (T)(object)new Version(jsonNode.GetValue<string>());
            return JsonSerializer.Deserialize<T>(jsonNode);
        }

        public static bool IsCustomType(this JsonObject jsonObject)
        {
            return jsonObject.ContainsKey(TypeKey);
        }
    }
}
