// Stand-in for the CAD host's application services: the session with its system variables and its
// drawings. No CAD engine stands behind it; it keeps state and raises the host's events.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        internal Document(DocumentCollection owner, string name)
        {
            Owner = owner;
            Name = name;
            Database = new Database();
            Editor = new Editor(this);
        }

        internal DocumentCollection Owner { get; }

        public string Name { get; }

        public Editor Editor { get; }

        public Database Database { get; }

        /// <summary>
        /// The viewport switches and resizes made in this drawing, in order.
        /// </summary>
        public List<string> ViewportCalls { get; } = new List<string>();

        /// <summary>
        /// The command being announced, else the innermost active command, or "" when none runs.
        /// </summary>
        public string CommandInProgress
        {
            get { return Editor.StartingCommand ?? (Editor.ActiveCommands.Count > 0 ? Editor.ActiveCommands[Editor.ActiveCommands.Count - 1] : ""); }
        }

        public void CloseAndDiscard()
        {
            Owner.Close(this);
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public sealed class DocumentCollection
    {
        private readonly List<Document> m_docs = new List<Document>();
        private Document m_active;

        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        public Document MdiActiveDocument
        {
            get { return m_active; }
            set
            {
                if (value == m_active || !m_docs.Contains(value))
                    return;
                m_active = value;
                DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>
        /// Opens a new drawing: it is created, announced, and then becomes the current one.
        /// </summary>
        public Document Add(string name)
        {
            Document doc = new Document(this, name);
            m_docs.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            if (!m_docs.Contains(doc))
                return;
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            m_docs.Remove(doc);
            if (m_active == doc)
            {
                m_active = null;
                if (m_docs.Count > 0)
                    MdiActiveDocument = m_docs[m_docs.Count - 1];
            }
        }
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    /// <summary>
    /// The application object that files importing this namespace see; it shares the session's
    /// system variables.
    /// </summary>
    public sealed class Application
    {
        public static object GetSystemVariable(string name)
        {
            return Core.Application.GetSystemVariable(name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            Core.Application.SetSystemVariable(name, value);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public sealed class Application
    {
        private static readonly DocumentCollection s_documents = new DocumentCollection();
        private static readonly Dictionary<string, object> s_variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> s_readOnly = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CMDACTIVE", "CMDNAMES", "DWGNAME" };

        static Application()
        {
            ResetSystemVariables();
        }

        public static DocumentCollection DocumentManager
        {
            get { return s_documents; }
        }

        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window(IntPtr.Zero);

        public static Version Version
        {
            get { return typeof(Application).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Raised after a system variable took a new value.
        /// </summary>
        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        /// <summary>
        /// Puts every system variable back to its default, as in a new session.
        /// </summary>
        public static void ResetSystemVariables()
        {
            s_variables.Clear();
            foreach (var pair in new (string, object)[]
            {
                ("OSMODE", (short)4133), ("DYNMODE", (short)3), ("TILEMODE", (short)1), ("INSUNITS", (short)4),
                ("CANNOSCALE", "1:1"), ("CVPORT", (short)2), ("TEXTEVAL", (short)0), ("CMDECHO", (short)1),
                ("PICKAUTO", (short)5), ("PICKFIRST", (short)1), ("EXPERT", (short)0), ("IPEMODE", (short)0),
                ("*ACTRECORDSTATE", (short)0), ("ACTPATH", ""), ("ACTRECPATH", ""), ("CLAYER", "0"),
                ("FILLETRAD", 0.0), ("CMDACTIVE", (short)0), ("CMDNAMES", ""), ("DWGNAME", ""),
            })
                s_variables[pair.Item1] = pair.Item2;
        }

        public static object GetSystemVariable(string name)
        {
            Document doc = s_documents.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "CMDNAMES":
                    return doc == null ? "" : string.Join("'", doc.Editor.ActiveCommands);
                case "CMDACTIVE":
                    if (doc == null)
                        return (short)0;
                    int count = doc.Editor.ActiveCommands.Count;
                    return (short)((count > 0 ? 1 : 0) | (count > 1 ? 2 : 0));
                case "DWGNAME":
                    return doc == null ? "" : doc.Name;
            }
            if (!s_variables.TryGetValue(name, out object value))
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            return value;
        }

        /// <summary>
        /// Stores the value in the variable's own type (an int given for an integer variable is kept
        /// as short). An unknown or read-only name, or a value of the wrong kind, is refused.
        /// </summary>
        public static void SetSystemVariable(string name, object value)
        {
            if (!s_variables.TryGetValue(name, out object old) || s_readOnly.Contains(name) || value == null)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            object converted;
            try
            {
                if (old is string)
                    converted = (string)value;
                else
                    converted = Convert.ChangeType(value, old.GetType(), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
            s_variables[name] = converted;
            if (!converted.Equals(old))
                SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name));
        }
    }
}
