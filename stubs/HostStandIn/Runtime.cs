// Stand-in for the CAD host's runtime library: command flags, error status, plug-in loading, and
// the operating system's registry (which this machine lacks), kept as JSON in the file that the
// environment variable HOSTSTANDIN_REGISTRY names, or in a temporary file when it is unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Session = 0x200000,
        NoActionRecording = 0x20000000,
    }

    public enum ErrorStatus
    {
        InvalidInput,
        NewValueOutOfRange,
        AttemptToSetViewInModelspaceView,
        UserBreak,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    public static class ExtensionLoader
    {
        private static readonly Dictionary<string, List<IExtensionApplication>> s_loaded = new Dictionary<string, List<IExtensionApplication>>();

        /// <summary>
        /// Loads the plug-in (once per process) and initializes each of its applications; null
        /// loads nothing.
        /// </summary>
        public static void Load(string fileName)
        {
            if (fileName == null)
                return;
            string path = Path.GetFullPath(fileName);
            string name = AssemblyName.GetAssemblyName(path).Name;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
            List<IExtensionApplication> applications = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IExtensionApplication).IsAssignableFrom(t))
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t, true)).ToList();
            s_loaded[path] = applications;
            foreach (IExtensionApplication application in applications)
                application.Initialize();
        }

        /// <summary>
        /// Terminates the applications that the file's plug-in loaded.
        /// </summary>
        public static void Unload(string fileName)
        {
            if (fileName != null && s_loaded.Remove(Path.GetFullPath(fileName), out List<IExtensionApplication> applications))
                foreach (IExtensionApplication application in applications)
                    application.Terminate();
        }
    }

    public static class Registry
    {
        private static readonly JsonNodeOptions s_options = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        private static string s_file;
        private static JsonObject s_root;

        private static JsonObject Root
        {
            get
            {
                if (s_root != null)
                    return s_root;
                s_file = Environment.GetEnvironmentVariable("HOSTSTANDIN_REGISTRY");
                if (string.IsNullOrEmpty(s_file))
                {
                    string file = s_file = Path.GetTempFileName();
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(file);
                }
                s_root = File.Exists(s_file) && new FileInfo(s_file).Length > 0
                    ? JsonNode.Parse(File.ReadAllText(s_file), s_options).AsObject()
                    : new JsonObject(s_options);
                return s_root;
            }
        }

        public static RegistryKey LocalMachine
        {
            get { return new RegistryKey(Child(Root, "HKEY_LOCAL_MACHINE")); }
        }

        public static RegistryKey CurrentUser
        {
            get { return new RegistryKey(Child(Root, "HKEY_CURRENT_USER")); }
        }

        internal static JsonObject Child(JsonObject key, string name)
        {
            if (!(key[name] is JsonObject child))
                key[name] = child = new JsonObject(s_options);
            return child;
        }

        internal static void Save()
        {
            File.WriteAllText(s_file, Root.ToJsonString());
        }
    }

    /// <summary>
    /// A key: its sub-keys are JSON objects and its values JSON strings or numbers, by name
    /// whatever the case.
    /// </summary>
    public sealed class RegistryKey : IDisposable
    {
        private readonly JsonObject m_key;

        internal RegistryKey(JsonObject key)
        {
            m_key = key;
        }

        private static string[] Parts(string name)
        {
            return name.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The key opened here can be written to, unlike Microsoft.Win32, where OpenSubKey with
        /// only a name gives a read-only key and SetValue on it throws.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            JsonObject key = m_key;
            foreach (string part in Parts(name))
                if ((key = key[part] as JsonObject) == null)
                    return null;
            return new RegistryKey(key);
        }

        public RegistryKey CreateSubKey(string name)
        {
            JsonObject key = m_key;
            foreach (string part in Parts(name))
                key = Registry.Child(key, part);
            Registry.Save();
            return new RegistryKey(key);
        }

        public object GetValue(string name)
        {
            if (!(m_key[name] is JsonValue value))
                return null;
            return value.GetValueKind() == JsonValueKind.Number ? value.GetValue<int>() : value.GetValue<string>();
        }

        /// <summary>
        /// Stores a string or an integer.
        /// </summary>
        public void SetValue(string name, object value)
        {
            m_key[name] = value is string text ? JsonValue.Create(text) : JsonValue.Create(Convert.ToInt32(value));
            Registry.Save();
        }

        public string[] GetValueNames()
        {
            return m_key.Where(p => p.Value is JsonValue).Select(p => p.Key).ToArray();
        }

        /// <summary>
        /// A missing sub-key is ignored here, unlike Microsoft.Win32, whose DeleteSubKeyTree(name)
        /// throws ArgumentException.
        /// </summary>
        public void DeleteSubKeyTree(string name)
        {
            string[] parts = Parts(name);
            RegistryKey parent = OpenSubKey(string.Join("\\", parts.Take(parts.Length - 1)));
            if (parent != null && parent.m_key.Remove(parts[parts.Length - 1]))
                Registry.Save();
        }

        public void Dispose()
        {
        }
    }
}
