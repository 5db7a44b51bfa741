/*
 * Converts values kept in a string-keyed property bag to and from System.Text.Json nodes, turning
 * AutoCAD geometry, id and selection values into wrapper objects that can write themselves as
 * JSON. PropertyBag.Add looks up the value's exact runtime type in SerializerUtil's type map and,
 * when it is mapped, stores a wrapper built by reflection in place of the raw value; GetValue
 * reverses this by reading the wrapper's Data property. Each wrapper derives from
 * SerializableProperty<T>. To save, the wrapper's PropExchangeData pushes its fields into an
 * ordered list that is emitted under "Fields". To load, each subclass's FromJsonNode refills that
 * list from the entries named "List_0", "List_1" and so on, then runs the same exchange in load
 * mode. Composite wrappers nest other wrappers, so a selected object's JSON contains ids,
 * subentity paths and subentity ids, each with its own Fields object.
 */
using System.Text.Json.Nodes;

namespace Autodesk.AutoCAD.MacroRecorder
{
    using Autodesk.AutoCAD.JsonSerializable;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using System.Collections.Generic;
    using System;

    using System.Text.Json;

    //PropertyBag
    public class PropertyBag : Dictionary<string, object>, IJsonSerializable
    {
        public PropertyBag()
        {


        }

        /// <summary>
        /// Replaces the whole content with the properties of a JSON object, so jsonNode must be an
        /// object because AsObject is called on it. Wrapper objects become wrappers again, JSON
        /// null stays null, and plain values get a CLR type chosen by their JsonValueKind.
        /// </summary>
        public void FromJsonNode(JsonNode jsonNode)
        {
            Clear();
            JsonObject obj = jsonNode.AsObject();

            foreach (KeyValuePair<string, JsonNode?> property in obj)
            {
                // Wrappers are deserialized as IJsonSerializable and kept as wrappers by Add,
                // because wrapper types are keys of the type map, not values; GetValue unwraps
                // them later.
                if (property.Value is JsonObject jValue && jValue.IsCustomType())
                {
                    Add(property.Key, property.Value.DeserializeFromJson<IJsonSerializable>());
                }
                else if (property.Value == null)
                {
                    // A JSON null keeps its key with a null value instead of being skipped.
                    Add(property.Key, null);
                }
                else
                {
                    // Any other value is read untyped and handled as a JsonElement, so that its
                    // kind can pick the CLR type stored below.
                    JsonElement value = (JsonElement)property.Value.DeserializeFromJson<object>();
                    switch (value.ValueKind)
                    {
                        case JsonValueKind.Number:
                            // Whole numbers that fit in 32 bits come back as int and all other
                            // numbers as double. For example, 7 gives int 7, while 3000000000 and
                            // 2.5 both give double, so a long that was saved does not come back as
                            // a long.
                            if (value.TryGetInt32(out int intValue))
                                Add(property.Key, intValue);
                            else if (value.TryGetDouble(out double doubleValue))
                                Add(property.Key, doubleValue);
                            break;
                        case JsonValueKind.String:
                            Add(property.Key, value.GetString());
                            break;
                        case JsonValueKind.True:
                            Add(property.Key, true);
                            break;
                        case JsonValueKind.False:
                            Add(property.Key, false);
                            break;
                        // Nested plain objects are read as string-to-string dictionaries and
                        // arrays as lists of long, so only those shapes load back with these
                        // types.
                        case JsonValueKind.Object:
                            Add(property.Key, property.Value.DeserializeFromJson<Dictionary<string, string>>());
                            break;
                        case JsonValueKind.Array:
                            Add(property.Key, property.Value.DeserializeFromJson<List<long>>());
                            break;
                        // Any other kind adds nothing, so its key is absent after loading.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a JSON object with one property per key, passing each stored value, whether
        /// wrapper or plain, through JsonHelper.SerializeToJson.
        /// </summary>
        public JsonNode ToJsonNode()
        {
            JsonNode jNode = new JsonObject();
            foreach (string key in Keys)
            {
                jNode[key] = JsonHelper.SerializeToJson(this[key]);
            }
            return jNode;
        }

        /// <summary>
        /// Hides Dictionary.Add and writes through the indexer, so adding an existing key replaces
        /// its value instead of throwing. Null values, and values whose exact runtime type is not a
        /// mapped AutoCAD type, are stored unchanged. A Point3d, for example, is stored as a
        /// SerializablePoint3d built by that wrapper's Point3d constructor.
        /// </summary>
        public void Add(string key, object value)
        {
            if (value == null)
            {
                this[key] = value;
                return;
            }
            // ContainsValue compares exact Type objects, so a class derived from a mapped type is
            // stored raw.
            if (SerializerUtil.SerializableTypeMap.ContainsValue(value.GetType()) == false)
            {
                this[key] = value;
                return;
            }

            object sobj = null;
            // TryCreateSerializableObject returns true for every mapped type. If the wrapper has
            // no matching constructor, the stored value is null.
            if (SerializerUtil.TryCreateSerializableObject(value.GetType(), value, out sobj))
            {
                this[key] = sobj;
                return;
            }
            else if (value is Enum)
            {
                this[key] = value;
                return;
            }
            return;
        }

        /// <summary>
        /// Returns null for a missing key or a null value. A stored wrapper is turned back into its
        /// AutoCAD value through its Data property, so a Point3d that went in through Add comes
        /// back as a Point3d; any other value is returned as stored.
        /// </summary>
        public object GetValue(string name)
        {
            if (ContainsKey(name))
            {
                object obj = this[name];
                if (obj == null) return null;
                Type tObj = obj.GetType();
                object nsobj = null;
                if (SerializerUtil.TryGetNonSerializableObject(tObj, obj, out nsobj))
                    return nsobj;
                return obj;
            }
            return null;
        }

    }


    // Utility for serializer and deserializer

    public class SerializerUtil
    {

        /// <summary>
        /// Maps each wrapper type, as key, to the AutoCAD type it wraps, as value; it is filled on
        /// the first read of SerializableTypeMap.
        /// </summary>
        static Dictionary<Type, Type> m_serializableTypeMap = new Dictionary<Type, Type>();

        public static Dictionary<Type, Type> SerializableTypeMap
        {
            get
            {
                // The map is filled only while it is empty, so the fifteen pairs are added once
                // and later reads return the same dictionary.
                if (m_serializableTypeMap.Count == 0)
                {
                    m_serializableTypeMap.Add(typeof(SerializablePoint2d), typeof(Point2d));
                    m_serializableTypeMap.Add(typeof(SerializablePoint3d), typeof(Point3d));
                    m_serializableTypeMap.Add(typeof(SerializableVector2d), typeof(Vector2d));
                    m_serializableTypeMap.Add(typeof(SerializableVector3d), typeof(Vector3d));
                    m_serializableTypeMap.Add(typeof(SerializableMatrix3d), typeof(Matrix3d));
                    m_serializableTypeMap.Add(typeof(SerializableObjectId), typeof(ObjectId));
                    m_serializableTypeMap.Add(typeof(SerializableObjectIdCollection), typeof(ObjectIdCollection));
                    m_serializableTypeMap.Add(typeof(SerializablePoint3dCollection), typeof(Point3dCollection));
                    m_serializableTypeMap.Add(typeof(SerializableIntegerCollection), typeof(IntegerCollection));
                    m_serializableTypeMap.Add(typeof(SerializableAcCmColor), typeof(Autodesk.AutoCAD.Colors.Color));
                    m_serializableTypeMap.Add(typeof(SerializableSubentityId), typeof(SubentityId));
                    m_serializableTypeMap.Add(typeof(SerializableFullSubentityPath), typeof(FullSubentityPath));
                    m_serializableTypeMap.Add(typeof(SerializableSelectedObject), typeof(SelectedObject));
                    m_serializableTypeMap.Add(typeof(SerializableSelectedSubObject), typeof(SelectedSubObject));
                    m_serializableTypeMap.Add(typeof(SerializableSelectionSet), typeof(SelectionSet));
                }

                return m_serializableTypeMap;
            }
        }

        /// <summary>
        /// Given the runtime type of an AutoCAD value, finds the wrapper type mapped to it and
        /// invokes that wrapper's public constructor taking exactly that type. Returns false for
        /// unmapped types. For a mapped type it returns true even when nsobj is null or the wrapper
        /// has no such constructor, leaving sobj null in both cases, so a true result alone does
        /// not mean sobj is set.
        /// </summary>
        internal static bool TryCreateSerializableObject(Type nsType, object nsobj, out object sobj)
        {
            sobj = null;
            if (SerializableTypeMap.ContainsValue(nsType) == false) return false;
            if (nsobj == null) return true;
            // The map is keyed by wrapper type, so finding the wrapper for a wrapped type scans
            // the keys until the first match.
            foreach (Type key in SerializableTypeMap.Keys)
            {
                if (SerializableTypeMap[key] == nsType)
                {
                    System.Reflection.ConstructorInfo ci = key.GetConstructor(new Type[1] { nsType });
                    if (ci != null)
                        sobj = ci.Invoke(new object[1] { nsobj });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The reverse of TryCreateSerializableObject. sType must be a wrapper type, that is a key
        /// of the map, and the wrapped value is read through its public Data property by
        /// reflection. Any other type returns false with nsobj null, which GetValue treats as a
        /// plain value.
        /// </summary>
        internal static bool TryGetNonSerializableObject(Type sType, object sobj, out object nsobj)
        {
            nsobj = null;
            Type tObj = null;
            if (SerializableTypeMap.TryGetValue(sType, out tObj))
            {
                System.Reflection.PropertyInfo pi = sType.GetProperty("Data");
                if (pi != null)
                {
                    nsobj = pi.GetGetMethod().Invoke(sobj, new object[0]);
                    return true;
                }
            }
            return false;

        }


    }


    // Abstract base class for Json Serializable wrapper objects
    public abstract class SerializableProperty<T> : IJsonSerializable
    {
        /// <summary>
        /// The wrapped AutoCAD value, set by the value constructor or rebuilt by PropExchangeData
        /// when loading.
        /// </summary>
        protected T m_data;
        /// <summary>
        /// Ordered field slots shared by saving and loading. Position i holds the field exchanged
        /// with index i, and the subclasses' FromJsonNode read position i back from the entry named
        /// List_i.
        /// </summary>
        protected ListImp<object> m_list = new ListImp<object>();

        public SerializableProperty()
        {
        }


        public SerializableProperty(T data)
        {
            m_data = data;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Another wrapper of the same T is compared by its wrapped value; any other object falls
        /// back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is SerializableProperty<T>)
            {
                return Equals(obj as SerializableProperty<T>);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Uses T's Equals on the wrapped values. When T is a reference type and no data is set,
        /// the result is false, even against the same instance.
        /// </summary>
        public bool Equals(SerializableProperty<T> o)
        {
            if (m_data == null)
                return false;
            return o != null && m_data.Equals(o.m_data);
        }

        public T Data
        {
            get => m_data;
            set => m_data = value;
        }

        /// <summary>
        /// The subclass pushes each field into m_list in index order, and the list is then emitted
        /// under Fields.
        /// </summary>
        public JsonNode ToJsonNode()
        {
            // Saving inserts every field again, so the fields of an earlier save are dropped first.
            m_list.Clear();
            PropExchangeData(true);
            return new JsonObject
            {
                ["Fields"] = JsonHelper.SerializeToJson(m_list)
            };
        }

        /// <summary>
        /// Each subclass refills m_list from the Fields object with exactly the types its
        /// PropExchangeData casts to, then runs the exchange in load mode.
        /// </summary>
        public abstract void FromJsonNode(JsonNode jsonNode);


        /// <summary>
        /// Subclasses call ExchangeField once per field, using the same indices in the same order
        /// for saving and loading; the base version does nothing.
        /// </summary>
        protected virtual void PropExchangeData(bool bSave)
        {
        }

        /// <summary>
        /// Saving inserts the field at its index, so indices must be used in rising order from 0 on
        /// a cleared list. Loading casts the slot back to S, which throws if FromJsonNode stored
        /// another type there; for value types the boxed type must match exactly, so an IntPtr slot
        /// cannot be read as a long.
        /// </summary>
        protected void ExchangeField<S>(int index, ref S field, bool bSave)
        {

            if (bSave)
            {
                m_list.Insert(index, field);
            }
            else
            {
                field = (S)m_list[index];
            }

        }

    }
    // 3d point
    internal sealed class SerializablePoint3d : SerializableProperty<Point3d>
    {
        public SerializablePoint3d()
        {
        }

        public SerializablePoint3d(Point3d o)
            : base(o)
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            // The slot must hold a double array, because that is the type PropExchangeData casts
            // index 0 to.
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<double[]>());
            PropExchangeData(false);
        }


        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            // On save the field is the point's coordinate array. On load the one-element array is
            // only a placeholder, which ExchangeField replaces with the array read from JSON
            // before the point is rebuilt.
            double[] data = bSave ? m_data.ToArray() : new double[1];
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new Point3d(data);
            }
        }
    }

    // 3d vector
    internal sealed class SerializableVector3d : SerializableProperty<Vector3d>
    {
        public SerializableVector3d()
        {
        }

        public SerializableVector3d(Vector3d o)
            : base(o)
        {
        }
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<double[]>());
            PropExchangeData(false);
        }


        /// <summary>
        /// Same single-field layout as the 3d point: the vector's components as a double array at
        /// index 0.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            double[] data = bSave ? m_data.ToArray() : new double[1];
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new Vector3d(data);
            }
        }
    }
    //2d point
    internal sealed class SerializablePoint2d : SerializableProperty<Point2d>
    {
        public SerializablePoint2d()
        {
        }

        public SerializablePoint2d(Point2d o)
            : base(o)
        {
        }
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<double[]>());
            PropExchangeData(false);
        }

        /// <summary>
        /// The 2d point also travels as one double array at index 0 and is rebuilt with the array
        /// constructor.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            double[] data = bSave ? m_data.ToArray() : new double[1];
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new Point2d(data);
            }
        }
    }

    // 2d vector
    internal sealed class SerializableVector2d : SerializableProperty<Vector2d>
    {
        public SerializableVector2d()
        {
        }

        public SerializableVector2d(Vector2d o)
            : base(o)
        {
        }
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<double[]>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Same layout for the 2d vector: its components as a double array at index 0.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            double[] data = bSave ? m_data.ToArray() : new double[1];
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new Vector2d(data);
            }
        }
    }

    // Matrix 3d
    internal sealed class SerializableMatrix3d : SerializableProperty<Matrix3d>
    {
        public SerializableMatrix3d()
        {
        }

        public SerializableMatrix3d(Matrix3d o)
            : base(o)
        {
        }
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<double[]>());
            PropExchangeData(false);
        }

        /// <summary>
        /// The matrix travels as the flat double array from ToArray and is rebuilt with the array
        /// constructor.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            double[] data = bSave ? m_data.ToArray() : new double[1];
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new Matrix3d(data);
            }
        }
    }

    // Object Id
    internal sealed class SerializableObjectId : SerializableProperty<ObjectId>
    {
        public SerializableObjectId()
        {
        }

        public SerializableObjectId(ObjectId o)
            : base(o)
        {
        }
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<IntPtr>());
            PropExchangeData(false);
        }

        /// <summary>
        /// The id is stored as its OldIdPtr value and rebuilt from that value, so the JSON holds a
        /// raw IntPtr rather than a handle. IntPtr.Zero is only the load-time placeholder.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            IntPtr data = bSave ? m_data.OldIdPtr : IntPtr.Zero;
            ExchangeField(0, ref data, bSave);
            if (!bSave)
            {
                m_data = new ObjectId(data);
            }
        }
    }

   
    // Subentity Id
    internal sealed class SerializableSubentityId : SerializableProperty<SubentityId>
    {
        public SerializableSubentityId()
        {
        }

        public SerializableSubentityId(SubentityId o)
            : base(o)
        {
        }

        /// <summary>
        /// The slot types must match the casts in PropExchangeData: IntPtr at index 0 and
        /// SubentityType at index 1.
        /// </summary>
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<IntPtr>());
            m_list.Insert(1, jsonNode["Fields"]["List_1"].DeserializeFromJson<SubentityType>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Two fields: the index pointer at 0 and the subentity type at 1. The constructor takes
        /// the type first, so the field order and the constructor's argument order differ.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            IntPtr marker = bSave ? m_data.IndexPtr : IntPtr.Zero;
            SubentityType type = (bSave ? m_data.Type : SubentityType.Null);
            ExchangeField(0, ref marker, bSave);
            ExchangeField(1, ref type, bSave);
            if (!bSave)
            {
                m_data = new SubentityId(type, marker);
            }
        }
    }

    // Full subentity path
    internal sealed class SerializableFullSubentityPath : SerializableProperty<FullSubentityPath>
    {
        public SerializableFullSubentityPath()
        {
        }

        public SerializableFullSubentityPath(FullSubentityPath o)
            : base(o)
        {
        }

        /// <summary>
        /// Both slots hold nested wrappers, so their JSON contains their own Fields objects.
        /// </summary>
        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<SerializableObjectIdCollection>());
            m_list.Insert(1, jsonNode["Fields"]["List_1"].DeserializeFromJson<SerializableSubentityId>());
            PropExchangeData(false);
        }

        /// <summary>
        /// The path is split into its chain of object ids, saved as an ObjectIdCollection wrapper,
        /// and its subentity id, saved as a SubentityId wrapper. Loading copies the ids into an
        /// array for the FullSubentityPath constructor, keeping the order of the chain.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            SerializableObjectIdCollection objCollection = null;
            SerializableSubentityId subEntId = null;
            if (bSave)
            {
                objCollection = new SerializableObjectIdCollection(new ObjectIdCollection(m_data.GetObjectIds()));
                subEntId = new SerializableSubentityId(m_data.SubentId);
                ExchangeField(0, ref objCollection, bSave);
                ExchangeField(1, ref subEntId, bSave);
            }
            else
            {
                ExchangeField(0, ref objCollection, bSave);
                ExchangeField(1, ref subEntId, bSave);
                ObjectId[] objArray = new ObjectId[objCollection.Data.Count];
                objCollection.Data.CopyTo(objArray, 0);
                m_data = new FullSubentityPath(objArray, subEntId.Data);
            }
        }
    }

    // Selected object
    internal sealed class SerializableSelectedObject : SerializableProperty<SelectedObject>
    {
        public SerializableSelectedObject()
        {
        }

        public SerializableSelectedObject(SelectedObject o)
            : base(o)
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<SerializableObjectId>());
            m_list.Insert(1, jsonNode["Fields"]["List_1"].DeserializeFromJson<IntPtr>());
            m_list.Insert(2, jsonNode["Fields"]["List_2"].DeserializeFromJson<SelectionMethod>());
            m_list.Insert(3, jsonNode["Fields"]["List_3"].DeserializeFromJson<ListImp<SerializableSelectedSubObject>>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Saves the object id, graphics marker, selection method and a list of subobject wrappers.
        /// The list is empty, not null, when the selection has no subentities, so the loop on load
        /// always gets a list from a saved value.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            SerializableObjectId objId = null;
            IntPtr marker = (IntPtr)0;
            SelectionMethod selectMode = SelectionMethod.Unavailable;
            ListImp<SerializableSelectedSubObject> selSubEnts = null;
            if (bSave)
            {
                objId = new SerializableObjectId(m_data.ObjectId);
                marker = m_data.GraphicsSystemMarkerPtr;
                selectMode = m_data.SelectionMethod;
                selSubEnts = new ListImp<SerializableSelectedSubObject>();
                // GetSubentities is called once for the null check and again for the loop.
                if (m_data.GetSubentities() != null)
                {
                    foreach (SelectedSubObject subObject in m_data.GetSubentities())
                    {
                        selSubEnts.Add(new SerializableSelectedSubObject(subObject));
                    }
                }
                ExchangeField(0, ref objId, true);
                ExchangeField(1, ref marker, true);
                ExchangeField(2, ref selectMode, true);
                ExchangeField(3, ref selSubEnts, true);
                return;
            }
            ExchangeField(0, ref objId, false);
            ExchangeField(1, ref marker, false);
            ExchangeField(2, ref selectMode, false);
            ExchangeField(3, ref selSubEnts, false);
            // A subentity selection is rebuilt from its subobjects alone; if there are none,
            // m_data is left unchanged.
            if (selectMode == SelectionMethod.SubEntity)
            {
                List<SelectedSubObject> selList = new List<SelectedSubObject>();
                foreach (SerializableSelectedSubObject subObject in selSubEnts)
                {
                    selList.Add(subObject.Data);
                }
                if (selList.Count > 0)
                {
                    m_data = new SelectedObject(objId.Data, selList.ToArray());
                }
            }
            else
            {
                // Any other selection method is rebuilt from the id, method and marker, and the
                // subobject list is ignored.
                m_data = new SelectedObject(objId.Data, selectMode, marker);
            }
            
        }
    }

    // Selected subobject
    internal sealed class SerializableSelectedSubObject : SerializableProperty<SelectedSubObject>
    {
        public SerializableSelectedSubObject()
        {
        }

        public SerializableSelectedSubObject(SelectedSubObject o)
            : base(o)
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<SerializableFullSubentityPath>());
            m_list.Insert(1, jsonNode["Fields"]["List_1"].DeserializeFromJson<IntPtr>());
            m_list.Insert(2, jsonNode["Fields"]["List_2"].DeserializeFromJson<SelectionMethod>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Saves the full subentity path as a nested wrapper, then the graphics marker and the
        /// selection method, and rebuilds the subobject from those three values.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            SerializableFullSubentityPath subEnt = null;
            IntPtr marker = (IntPtr)0;
            SelectionMethod selectMode = SelectionMethod.Unavailable;
            if (bSave)
            {
                subEnt = new SerializableFullSubentityPath(m_data.FullSubentityPath);
                marker = m_data.GraphicsSystemMarkerPtr;
                selectMode = m_data.SelectionMethod;
                ExchangeField(0, ref subEnt, true);
                ExchangeField(1, ref marker, true);
                ExchangeField(2, ref selectMode, true);
            }
            else
            {
                ExchangeField(0, ref subEnt, false);
                ExchangeField(1, ref marker, false);
                ExchangeField(2, ref selectMode, false);
                m_data = new SelectedSubObject(subEnt.Data, selectMode, marker);
            }
        }
    }

    // ObjectId Collection
    internal sealed class SerializableObjectIdCollection : SerializableProperty<ObjectIdCollection>
    {
        public SerializableObjectIdCollection()
        {
        }

        public SerializableObjectIdCollection(ObjectIdCollection o)
            : base(o)
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<ListImp<SerializableObjectId>>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Each id becomes its own SerializableObjectId in a list kept in enumeration order.
        /// Loading builds a new collection and adds the ids back in that order, so an empty
        /// collection loads back as an empty collection.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            ListImp<SerializableObjectId> array = new ListImp<SerializableObjectId>();
            if (bSave)
            {
                foreach (ObjectId id in m_data)
                {
                    array.Add(new SerializableObjectId(id));
                }
                ExchangeField(0, ref array, true);
                return;
            }

            ExchangeField(0, ref array, false);
            m_data = new ObjectIdCollection();
            foreach (SerializableObjectId s in array)
            {
                m_data.Add(s.Data);
            }
        }
    }

    // Point3d Collection
    internal sealed class SerializablePoint3dCollection : SerializableProperty<Point3dCollection>
    {
        public SerializablePoint3dCollection()
        {
        }

        public SerializablePoint3dCollection(Point3dCollection o)
            : base(o)
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            m_list.Insert(0, jsonNode["Fields"]["List_0"].DeserializeFromJson<ListImp<SerializablePoint3d>>());
            PropExchangeData(false);
        }

        /// <summary>
        /// Same scheme as the id collection: one SerializablePoint3d per point, in enumeration
        /// order, added back to a new collection on load.
        /// </summary>
        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            ListImp<SerializablePoint3d> array = new ListImp<SerializablePoint3d>();
            if (bSave)
            {
                foreach (Point3d point in m_data)
                {
                    array.Add(new SerializablePoint3d(point));
                }
                ExchangeField(0, ref array, true);
                return;
            }

            ExchangeField(0, ref array, false);
            m_data = new Point3dCollection();
            foreach (SerializablePoint3d s in array)
            {
                m_data.Add(s.Data);
            }
        }
    }
}
