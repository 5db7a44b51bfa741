/*
 * Saves and restores a list property by copying its items into a ListImp of objects stored as
 * field 0, then rebuilding a fresh T from that list on load. Items of a type S that cannot be
 * serialized are wrapped in SS on save and unwrapped through Data on load.
 */
using System;

using System.Collections;
using System.Runtime.Serialization;
using System.Reflection;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    #region SerializableCollection
    [Serializable]
    class SerializableCollection<T,S,SS> : SerializableProperty<T>
        where T : IList
    {
        public SerializableCollection(T o) : base(o) { }
        public SerializableCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void PropExchangeData(bool bSave)
        {
            base.PropExchangeData(bSave);
            ListImp<object> li = new ListImp<object>();
            if (bSave == true)
            {
                // Serializable items go in as they are; otherwise each is wrapped by calling an SS
                // constructor that takes one S.
                if (typeof(S).IsSerializable==true)
                {
                    foreach (S i in m_data)
                        li.Add(i);
                }
                else
                {
                    Type type = typeof(SS);
                    ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(S) });
                    // Without such a constructor the saved list is empty.
                    if (ci != null)
                        foreach (S i in m_data)
                            li.Add(ci.Invoke(new object[] { i }));
                }

                ExchangeField<ListImp<object>>(0, ref li, bSave);
            }
            else
            {
                ExchangeField<ListImp<object>>(0, ref li, bSave);

                Type type = typeof(T);
                // T must have a parameterless constructor; otherwise m_data is not replaced.
                ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
                if (ci != null)
                {
                    m_data = (T)ci.Invoke(new object[] { });

                    foreach (var i in li)
                    {
                        // Items that are neither wrappers nor serializable are dropped.
                        if (i is SerializableProperty<S>)
                            m_data.Add(((i as SerializableProperty<S>).Data));
                        else if (i.GetType().IsSerializable == true)
                            m_data.Add(i);
                    }
                }
            }
        }
    }
    #endregion
}
