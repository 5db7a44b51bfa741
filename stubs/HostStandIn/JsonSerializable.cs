// Stand-in for the CAD host's JSON helper library: turns values and IJsonSerializable objects into
// System.Text.Json nodes and back, marking custom objects with their type name under "$type".
using System;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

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

        // Lets NaN and infinities round-trip as "NaN", "Infinity" and "-Infinity".
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public static JsonNode SerializeToJson(this object value)
        {
            if (value == null)
            {
                return null;
            }

            IJsonSerializable serializable = value as IJsonSerializable;
            if (serializable != null)
            {
                JsonNode node = serializable.ToJsonNode();
                JsonObject obj = node as JsonObject;
                if (obj != null)
                {
                    Type type = value.GetType();
                    obj[TypeKey] = type.FullName + ", " + type.Assembly.GetName().Name;
                }
                return node;
            }

            Type valueType = value.GetType();
            if (valueType.IsEnum)
            {
                object number = Convert.ChangeType(value, Enum.GetUnderlyingType(valueType));
                return JsonSerializer.SerializeToNode(number, number.GetType(), s_options);
            }
            if (value is string || value is bool || value is char || IsNumber(value))
            {
                return JsonSerializer.SerializeToNode(value, valueType, s_options);
            }
            if (value is IntPtr)
            {
                return JsonValue.Create(((IntPtr)value).ToInt64());
            }
            if (value is Guid)
            {
                return JsonValue.Create(((Guid)value).ToString());
            }
            if (value is Version)
            {
                return JsonValue.Create(value.ToString());
            }

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                JsonObject obj = new JsonObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    obj[entry.Key.ToString()] = SerializeToJson(entry.Value);
                }
                return obj;
            }

            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                JsonArray array = new JsonArray();
                foreach (object item in enumerable)
                {
                    array.Add(SerializeToJson(item));
                }
                return array;
            }

            return JsonSerializer.SerializeToNode(value, valueType, s_options);
        }

        public static T DeserializeFromJson<T>(this JsonNode jsonNode)
        {
            if (jsonNode == null)
            {
                return default(T);
            }

            Type target = typeof(T);
            JsonObject obj = jsonNode as JsonObject;
            if (obj != null && obj.IsCustomType())
            {
                Type marked = ResolveMarkedType(obj[TypeKey]);
                if (marked != null && target.IsAssignableFrom(marked) && typeof(IJsonSerializable).IsAssignableFrom(marked))
                {
                    return (T)CreateFromNode(marked, jsonNode);
                }
            }

            if (!target.IsAbstract && !target.IsInterface && typeof(IJsonSerializable).IsAssignableFrom(target))
            {
                return (T)CreateFromNode(target, jsonNode);
            }
            if (target == typeof(IntPtr))
            {
                return (T)(object)new IntPtr(JsonSerializer.Deserialize<long>(jsonNode, s_options));
            }
            if (target.IsEnum)
            {
                object number = JsonSerializer.Deserialize(jsonNode, Enum.GetUnderlyingType(target), s_options);
                return (T)Enum.ToObject(target, number);
            }
            if (target == typeof(Guid))
            {
                return (T)(object)Guid.Parse(JsonSerializer.Deserialize<string>(jsonNode, s_options));
            }
            if (target == typeof(Version))
            {
                return (T)(object)new Version(JsonSerializer.Deserialize<string>(jsonNode, s_options));
            }

            return JsonSerializer.Deserialize<T>(jsonNode, s_options);
        }

        public static bool IsCustomType(this JsonObject jsonObject)
        {
            return jsonObject != null && jsonObject.ContainsKey(TypeKey);
        }

        private static bool IsNumber(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong
                || value is float || value is double || value is decimal;
        }

        private static object CreateFromNode(Type type, JsonNode jsonNode)
        {
            IJsonSerializable instance = (IJsonSerializable)Activator.CreateInstance(type, true);
            instance.FromJsonNode(jsonNode);
            return instance;
        }

        private static Type ResolveMarkedType(JsonNode typeNode)
        {
            JsonValue value = typeNode as JsonValue;
            string typeName;
            if (value == null || !value.TryGetValue(out typeName) || string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            return Type.GetType(typeName, FindAssembly, null, false);
        }

        // Prefers an assembly already loaded in the process (such as a plug-in loaded from a path)
        // before asking the runtime to load one by name.
        private static Assembly FindAssembly(AssemblyName name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            try
            {
                return Assembly.Load(name);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }
    }
}
