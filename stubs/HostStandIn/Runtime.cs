// Stand-in for the CAD host's runtime library: command flags, error status, plug-in loading and a
// file-backed registry that replaces the operating system registry this machine lacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 0x1,
        Session = 0x200000,
        NoActionRecording = 0x20000000
    }

    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput,
        NewValueOutOfRange,
        AttemptToSetViewInModelspaceView,
        UserBreak
    }

    public class Exception : System.Exception
    {
        private readonly ErrorStatus m_errorStatus;

        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
            m_errorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus
        {
            get { return m_errorStatus; }
        }
    }

    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    public static class ExtensionLoader
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, List<IExtensionApplication>> s_applications =
            new Dictionary<string, List<IExtensionApplication>>();

        public static void Load(string fileName)
        {
            if (fileName == null)
            {
                return;
            }

            string path = Path.GetFullPath(fileName);
            Assembly assembly = FindLoadedAssembly(AssemblyName.GetAssemblyName(path).Name);
            if (assembly == null)
            {
                assembly = Assembly.LoadFrom(path);
            }

            foreach (Type type in GetLoadableTypes(assembly))
            {
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters
                    || !typeof(IExtensionApplication).IsAssignableFrom(type))
                {
                    continue;
                }

                IExtensionApplication application = (IExtensionApplication)Activator.CreateInstance(type, true);
                lock (s_lock)
                {
                    List<IExtensionApplication> applications;
                    if (!s_applications.TryGetValue(path, out applications))
                    {
                        applications = new List<IExtensionApplication>();
                        s_applications.Add(path, applications);
                    }
                    applications.Add(application);
                }
                application.Initialize();
            }
        }

        public static void Unload(string fileName)
        {
            if (fileName == null)
            {
                return;
            }

            string path = Path.GetFullPath(fileName);
            List<IExtensionApplication> applications;
            lock (s_lock)
            {
                if (!s_applications.TryGetValue(path, out applications))
                {
                    return;
                }
                s_applications.Remove(path);
            }

            foreach (IExtensionApplication application in applications)
            {
                application.Terminate();
            }
        }

        private static Assembly FindLoadedAssembly(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                List<Type> types = new List<Type>();
                foreach (Type type in e.Types)
                {
                    if (type != null)
                    {
                        types.Add(type);
                    }
                }
                return types;
            }
        }
    }

    public static class Registry
    {
        private const string LocalMachineName = "HKEY_LOCAL_MACHINE";
        private const string CurrentUserName = "HKEY_CURRENT_USER";

        private static readonly object s_lock = new object();
        private static RegistryNode s_localMachine;
        private static RegistryNode s_currentUser;
        private static string s_filePath;

        public static RegistryKey LocalMachine
        {
            get
            {
                EnsureLoaded();
                return new RegistryKey(s_localMachine);
            }
        }

        public static RegistryKey CurrentUser
        {
            get
            {
                EnsureLoaded();
                return new RegistryKey(s_currentUser);
            }
        }

        internal static object SyncRoot
        {
            get { return s_lock; }
        }

        // Writes the whole registry to its file; callers hold SyncRoot.
        internal static void Save()
        {
            JsonObject root = new JsonObject();
            root[LocalMachineName] = s_localMachine.ToJson();
            root[CurrentUserName] = s_currentUser.ToJson();

            string temporary = s_filePath + ".tmp";
            File.WriteAllText(temporary, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporary, s_filePath, true);
        }

        private static void EnsureLoaded()
        {
            lock (s_lock)
            {
                if (s_filePath != null)
                {
                    return;
                }

                RegistryNode localMachine = new RegistryNode();
                RegistryNode currentUser = new RegistryNode();
                string filePath = Environment.GetEnvironmentVariable("HOSTSTANDIN_REGISTRY");
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = Path.GetTempFileName();
                    string created = filePath;
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(created);
                }
                else
                {
                    filePath = Path.GetFullPath(filePath);
                    if (File.Exists(filePath))
                    {
                        string text = File.ReadAllText(filePath);
                        if (text.Trim().Length > 0)
                        {
                            JsonObject root = JsonNode.Parse(text).AsObject();
                            localMachine = RegistryNode.FromJson(root[LocalMachineName]);
                            currentUser = RegistryNode.FromJson(root[CurrentUserName]);
                        }
                    }
                }

                s_localMachine = localMachine;
                s_currentUser = currentUser;
                s_filePath = filePath;
            }
        }
    }

    public sealed class RegistryKey : IDisposable
    {
        private readonly RegistryNode m_node;

        internal RegistryKey(RegistryNode node)
        {
            m_node = node;
        }

        public RegistryKey OpenSubKey(string name)
        {
            lock (Registry.SyncRoot)
            {
                RegistryNode node = m_node;
                foreach (string part in SplitPath(name))
                {
                    if (!node.SubKeys.TryGetValue(part, out node))
                    {
                        return null;
                    }
                }
                return new RegistryKey(node);
            }
        }

        public RegistryKey CreateSubKey(string name)
        {
            lock (Registry.SyncRoot)
            {
                RegistryNode node = m_node;
                bool changed = false;
                foreach (string part in SplitPath(name))
                {
                    RegistryNode child;
                    if (!node.SubKeys.TryGetValue(part, out child))
                    {
                        child = new RegistryNode();
                        node.SubKeys.Add(part, child);
                        changed = true;
                    }
                    node = child;
                }
                if (changed)
                {
                    Registry.Save();
                }
                return new RegistryKey(node);
            }
        }

        public object GetValue(string name)
        {
            lock (Registry.SyncRoot)
            {
                object value;
                if (m_node.Values.TryGetValue(name ?? string.Empty, out value))
                {
                    return value;
                }
                return null;
            }
        }

        public void SetValue(string name, object value)
        {
            object stored = ToStoredValue(value);
            lock (Registry.SyncRoot)
            {
                m_node.Values[name ?? string.Empty] = stored;
                Registry.Save();
            }
        }

        public string[] GetValueNames()
        {
            lock (Registry.SyncRoot)
            {
                return new List<string>(m_node.Values.Keys).ToArray();
            }
        }

        public void DeleteSubKeyTree(string name)
        {
            string[] parts = SplitPath(name);
            if (parts.Length == 0)
            {
                throw new ArgumentException("A sub-key name is required.", nameof(name));
            }

            lock (Registry.SyncRoot)
            {
                RegistryNode parent = m_node;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    if (!parent.SubKeys.TryGetValue(parts[i], out parent))
                    {
                        return;
                    }
                }
                if (parent.SubKeys.Remove(parts[parts.Length - 1]))
                {
                    Registry.Save();
                }
            }
        }

        public void Dispose()
        {
        }

        private static string[] SplitPath(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            return name.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static object ToStoredValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (value is string)
            {
                return value;
            }
            if (value is int || value is short || value is ushort || value is byte || value is sbyte
                || value is long || value is uint || value is ulong)
            {
                try
                {
                    return Convert.ToInt32(value);
                }
                catch (OverflowException)
                {
                    throw new ArgumentException("The number does not fit in 32 bits.", nameof(value));
                }
            }
            throw new ArgumentException("Only strings and integers can be stored.", nameof(value));
        }
    }

    // One key of the stand-in registry; names of sub-keys and values are case-insensitive.
    internal sealed class RegistryNode
    {
        public readonly Dictionary<string, RegistryNode> SubKeys =
            new Dictionary<string, RegistryNode>(StringComparer.OrdinalIgnoreCase);

        public readonly Dictionary<string, object> Values =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public JsonObject ToJson()
        {
            JsonObject values = new JsonObject();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                if (pair.Value is int)
                {
                    values[pair.Key] = JsonValue.Create((int)pair.Value);
                }
                else
                {
                    values[pair.Key] = JsonValue.Create((string)pair.Value);
                }
            }

            JsonObject subKeys = new JsonObject();
            foreach (KeyValuePair<string, RegistryNode> pair in SubKeys)
            {
                subKeys[pair.Key] = pair.Value.ToJson();
            }

            JsonObject node = new JsonObject();
            node["Values"] = values;
            node["SubKeys"] = subKeys;
            return node;
        }

        public static RegistryNode FromJson(JsonNode json)
        {
            RegistryNode node = new RegistryNode();
            if (json == null)
            {
                return node;
            }

            JsonObject values = json["Values"] as JsonObject;
            if (values != null)
            {
                foreach (KeyValuePair<string, JsonNode> pair in values)
                {
                    if (pair.Value.GetValueKind() == JsonValueKind.Number)
                    {
                        node.Values[pair.Key] = pair.Value.GetValue<int>();
                    }
                    else
                    {
                        node.Values[pair.Key] = pair.Value.GetValue<string>();
                    }
                }
            }

            JsonObject subKeys = json["SubKeys"] as JsonObject;
            if (subKeys != null)
            {
                foreach (KeyValuePair<string, JsonNode> pair in subKeys)
                {
                    node.SubKeys[pair.Key] = FromJson(pair.Value);
                }
            }
            return node;
        }
    }
}
