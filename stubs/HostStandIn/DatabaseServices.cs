// Stand-in for the CAD host's drawing database: objects with ids and handles, entities kept in
// handle order, text styles by name, the current view record and transactions that open objects.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Handle
    {
        private readonly long m_value;

        public Handle(long value)
        {
            m_value = value;
        }

        public long Value
        {
            get { return m_value; }
        }

        public override string ToString()
        {
            return m_value.ToString("X");
        }
    }

    public struct ObjectId
    {
        // Every object of the session gets a number; the id is that number.
        private static readonly Dictionary<long, DBObject> s_objects = new Dictionary<long, DBObject>();
        private static long s_next = 1;
        private readonly long m_id;

        public ObjectId(IntPtr oldId)
        {
            m_id = oldId.ToInt64();
        }

        internal static ObjectId Register(DBObject obj)
        {
            long id = s_next++;
            s_objects[id] = obj;
            return new ObjectId(new IntPtr(id));
        }

        internal DBObject Object
        {
            get { return s_objects.TryGetValue(m_id, out DBObject obj) ? obj : null; }
        }

        public static ObjectId Null
        {
            get { return new ObjectId(IntPtr.Zero); }
        }

        public IntPtr OldIdPtr
        {
            get { return new IntPtr(m_id); }
        }

        public Handle Handle
        {
            get { return Object != null ? Object.Handle : new Handle(0); }
        }

        public bool IsNull
        {
            get { return m_id == 0; }
        }

        public bool IsValid
        {
            get { return Object != null; }
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.m_id == b.m_id;
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return a.m_id != b.m_id;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId other && other.m_id == m_id;
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + m_id + ")";
        }
    }

    public sealed class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> m_ids = new List<ObjectId>();

        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] values)
        {
            m_ids.AddRange(values);
        }

        public int Count
        {
            get { return m_ids.Count; }
        }

        public ObjectId this[int index]
        {
            get { return m_ids[index]; }
        }

        public int Add(ObjectId value)
        {
            m_ids.Add(value);
            return m_ids.Count - 1;
        }

        public void CopyTo(ObjectId[] array, int index)
        {
            m_ids.CopyTo(array, index);
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum SubentityType
    {
        Null = 0,
    }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, IntPtr index)
        {
            Type = type;
            IndexPtr = index;
        }

        public IntPtr IndexPtr { get; }

        public SubentityType Type { get; }
    }

    public struct FullSubentityPath
    {
        private readonly ObjectId[] m_ids;

        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId)
        {
            m_ids = (ObjectId[])objectIds.Clone();
            SubentId = subentId;
        }

        public ObjectId[] GetObjectIds()
        {
            return m_ids == null ? new ObjectId[0] : (ObjectId[])m_ids.Clone();
        }

        public SubentityId SubentId { get; }
    }

    public enum OpenMode
    {
        /// <summary>
        /// Only ForRead is defined here; the host's OpenMode also has ForWrite and ForNotify.
        /// </summary>
        ForRead = 0,
    }

    public abstract class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }

        public Handle Handle { get; internal set; }

        /// <summary>
        /// The class's GUID, the same one that object-filter events carry for this kind of object.
        /// </summary>
        public Guid ClassID
        {
            get { return GetType().GUID; }
        }

        public bool IsWriteEnabled { get; internal set; }

        /// <summary>
        /// Does nothing here, while the host's Dispose closes an open object and deletes one that
        /// is not in a database.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class Entity : DBObject
    {
        public Colors.Color Color { get; set; }
    }

    public enum AttachmentPoint
    {
        BaseLeft = 0,
        MiddleCenter = 5,
    }

    public enum LineSpacingStyle
    {
        AtLeast = 1,
        Exactly = 2,
    }

    public enum FlowDirection
    {
        LeftToRight = 1,
        TopToBottom = 3,
    }

    public enum AnnotativeStates
    {
        NotApplicable = 0,
        True = 1,
        False = 2,
    }

    public enum ColumnType
    {
        NoColumns = 0,
        StaticColumns = 1,
        DynamicColumns = 2,
    }

    public class MText : Entity
    {
        public MText()
        {
        }

        public string Contents { get; set; } = "";

        /// <summary>
        /// The contents with field codes; the stand-in keeps no evaluated fields, so they are the
        /// contents.
        /// </summary>
        public string getMTextWithFieldCodes()
        {
            return Contents;
        }

        public Point3d Location { get; set; }
        public double TextHeight { get; set; }
        public double Rotation { get; set; }
        public ObjectId TextStyleId { get; set; }

        public string TextStyleName
        {
            get { return (TextStyleId.Object as TextStyleTableRecord)?.Name; }
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public AttachmentPoint Attachment { get; set; }
        public double LineSpaceDistance { get; set; }
        public double LineSpacingFactor { get; set; }
        public LineSpacingStyle LineSpacingStyle { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public AnnotativeStates Annotative { get; set; }
        public ColumnType ColumnType { get; set; }
        public int ColumnCount { get; set; }
        public bool ColumnFlowReversed { get; set; }
        public double ColumnGutterWidth { get; set; }
        public double ColumnWidth { get; set; }
        public bool BackgroundFill { get; set; }
        public bool UseBackgroundColor { get; set; }
        public double BackgroundScaleFactor { get; set; }
        public Autodesk.AutoCAD.Colors.Color BackgroundFillColor { get; set; }
    }

    public class DBText : Entity
    {
        public DBText()
        {
        }

        public string TextString { get; set; } = "";

        public string getTextWithFieldCodes()
        {
            // Gives TextString unchanged, so no field codes ever appear; the host's version puts
            // each evaluated field's code back in place of its shown text.
            return TextString;
        }

        public Point3d Position { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public ObjectId TextStyleId { get; set; }

        public string TextStyleName
        {
            get { return (TextStyleId.Object as TextStyleTableRecord)?.Name; }
        }

        public Point3d AlignmentPoint { get; set; }
        public AttachmentPoint Justify { get; set; }
    }

    public sealed class TextStyleTableRecord : DBObject
    {
        public string Name { get; internal set; }
    }

    public sealed class ViewTableRecord : DBObject
    {
        public double Height { get; set; }
        public double Width { get; set; }
        public Point2d CenterPoint { get; set; }
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; }
        public double ViewTwist { get; set; }
        public double LensLength { get; set; }
        public double FrontClipDistance { get; set; }
        public double BackClipDistance { get; set; }
        public bool PerspectiveEnabled { get; set; }
        public bool FrontClipEnabled { get; set; }
        public bool BackClipEnabled { get; set; }
        public bool FrontClipAtEye { get; set; }
        public bool IsPaperspaceView { get; set; }

        internal ViewTableRecord Copy()
        {
            ViewTableRecord copy = (ViewTableRecord)MemberwiseClone();
            copy.IsWriteEnabled = true;
            return copy;
        }
    }

    public sealed class Database
    {
        private readonly List<Entity> m_entities = new List<Entity>();
        private readonly Dictionary<string, TextStyleTableRecord> m_styles =
            new Dictionary<string, TextStyleTableRecord>(StringComparer.OrdinalIgnoreCase);
        private long m_nextHandle = 0x20;

        public Database()
        {
            TransactionManager = new TransactionManager();
            Textstyle = AddTextStyle("Standard");
        }

        public TransactionManager TransactionManager { get; }

        /// <summary>
        /// The current text style.
        /// </summary>
        public ObjectId Textstyle { get; set; }

        /// <summary>
        /// The entities of the current space, in handle order.
        /// </summary>
        public IReadOnlyList<Entity> Entities
        {
            get { return m_entities; }
        }

        private void AddObject(DBObject obj)
        {
            obj.Handle = new Handle(m_nextHandle++);
            obj.ObjectId = ObjectId.Register(obj);
        }

        /// <summary>
        /// Appends a new entity to the current space; it gets the next handle.
        /// </summary>
        public ObjectId AppendEntity(Entity entity)
        {
            // The host's Database has no such method; there, entities are added through a block
            // table record's AppendEntity within a transaction. Here the entity goes straight into
            // this list, with a handle and an id but no owner.
            AddObject(entity);
            m_entities.Add(entity);
            return entity.ObjectId;
        }

        private ObjectId AddTextStyle(string name)
        {
            TextStyleTableRecord style = new TextStyleTableRecord { Name = name };
            AddObject(style);
            m_styles[name] = style;
            return style.ObjectId;
        }

        /// <summary>
        /// The id of the text style of that name, or ObjectId.Null.
        /// </summary>
        public ObjectId GetTextStyleId(string name)
        {
            return name != null && m_styles.TryGetValue(name, out TextStyleTableRecord style) ? style.ObjectId : ObjectId.Null;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // Only entities are searched, so a text style's handle gives ObjectId.Null, and
            // createIfNotFound and identifier are ignored; the host looks a handle up among all
            // objects of the drawing.
            Entity found = m_entities.Find(e => e.Handle.Value == objHandle.Value);
            return found != null ? found.ObjectId : ObjectId.Null;
        }
    }

    public class LayoutEventArgs : EventArgs
    {
        public LayoutEventArgs(string layoutName, string newLayoutName)
        {
            Name = layoutName;
            NewName = newLayoutName;
        }

        public string Name { get; }

        /// <summary>
        /// The name of the copy, or the new name of a renamed layout.
        /// </summary>
        public string NewName { get; }
    }

    public delegate void LayoutEventHandler(object sender, LayoutEventArgs e);

    /// <summary>
    /// Reports what happens to the layouts.
    /// </summary>
    public sealed class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        public event LayoutEventHandler LayoutCreated;
        public event LayoutEventHandler LayoutSwitched;
        public event LayoutEventHandler LayoutRemoved;
        public event LayoutEventHandler LayoutCopied;
        public event LayoutEventHandler LayoutRenamed;

        public void RaiseLayoutCreated(string name)
        {
            LayoutCreated?.Invoke(this, new LayoutEventArgs(name, null));
        }

        public void RaiseLayoutSwitched(string name)
        {
            LayoutSwitched?.Invoke(this, new LayoutEventArgs(name, null));
        }

        public void RaiseLayoutRemoved(string name)
        {
            LayoutRemoved?.Invoke(this, new LayoutEventArgs(name, null));
        }

        public void RaiseLayoutCopied(string name, string newName)
        {
            LayoutCopied?.Invoke(this, new LayoutEventArgs(name, newName));
        }

        public void RaiseLayoutRenamed(string name, string newName)
        {
            LayoutRenamed?.Invoke(this, new LayoutEventArgs(name, newName));
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            // The mode, openErased and forceOpenOnLockedLayer are ignored, and the registered
            // object comes back with IsWriteEnabled unchanged. The host opens for write only with
            // ForWrite, and it fails on an erased object unless openErased is set.
            DBObject obj = id.Object;
            if (obj == null)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            return obj;
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Empty, as is Commit, so changes made to objects stay whether or not Commit was called;
        /// the host aborts a transaction disposed without Commit and undoes its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class HostApplicationServices
    {
        private sealed class Services : HostApplicationServices
        {
        }

        public static HostApplicationServices Current { get; } = new Services();

        /// <summary>
        /// The product's key under the machine root of the registry.
        /// </summary>
        public string MachineRegistryProductRootKey
        {
            // A fixed text, the same as the user key; the host gives the keys of its installed
            // product.
            get { return "Software\\HostStandIn\\R1.0\\HOST-1:409"; }
        }

        /// <summary>
        /// The product's key under the user root of the registry.
        /// </summary>
        public string UserRegistryProductRootKey
        {
            get { return "Software\\HostStandIn\\R1.0\\HOST-1:409"; }
        }
    }
}
