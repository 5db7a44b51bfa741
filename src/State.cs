/*
 * Keeps the settings that a macro records and puts back around playback. Each IStateItem holds
 * values named by StateFlag: GetAt captures the live value into the Recording or Playback slot,
 * SetAs writes a slot back to the host, and HasChanged compares two slots. GetAt(Playback) has to
 * run before SetAs(Playback), or the slot written back is still the default. State holds the items
 * in order, applies these calls to all of them or to a filtered subset, and serializes them.
 * StatesStack gathers disablers that pick out the items playback does not put back.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public interface IStateAware
    {
        State State { get; }
    }

    public interface IStateProvider
    {
        bool Setup(IStateAware node);
    }

    /// <summary>
    /// One setting that a macro records and puts back: its Recording value is the recorded one, its
    /// Playback value the user's own taken before playback, its Current value the setting now.
    /// </summary>
    public interface IStateItem : IJsonSerializable
    {
        void GetAt(StateFlag flag);
        void SetAs(StateFlag flag);
        bool HasChanged(StateFlag s1, StateFlag s2);
    }

    public abstract class BaseStateItem<T> : IStateItem
    {
        /// <summary>
        /// The Recording slot. It is set by the constructor or by GetAt(Recording), and it is the
        /// only value that is saved.
        /// </summary>
        protected T m_overrideValue;
        /// <summary>
        /// The Playback slot, filled only by GetAt(Playback).
        /// </summary>
        private T m_originalValue;
        /// <summary>
        /// When set, a non-null value given to the constructor is not overwritten by
        /// GetAt(Recording).
        /// </summary>
        private bool m_forceDefault;

        protected BaseStateItem()
        {
        }

        protected BaseStateItem(T overrideValue, bool bForceDefault)
        {
            m_overrideValue = overrideValue;
            m_forceDefault = bForceDefault;
        }

        protected internal T OverrideValue
        {
            get { return m_overrideValue; }
        }

        protected T OriginalValue
        {
            get { return m_originalValue; }
        }

        /// <summary>
        /// Reads the live setting. GetAt casts the result to T, so it must be a T or the cast
        /// throws.
        /// </summary>
        public abstract object Get();

        /// <summary>
        /// Writes the value to the host. The base version does nothing, so an item that does not
        /// override it is never put back.
        /// </summary>
        protected virtual void Set(object value)
        {
        }

        /// <summary>
        /// Stores the current value in the flag's slot; a value given with bForceDefault is kept as
        /// the recorded one.
        /// </summary>
        public void GetAt(StateFlag flag)
        {
            // For example, an item built with override 5 and bForceDefault true keeps 5 at
            // recording. With bForceDefault false, or with a null override, the live value is read
            // instead. A Current flag stores nothing.
            if (flag == StateFlag.Recording && !(m_forceDefault && m_overrideValue != null))
                m_overrideValue = (T)Get();
            else if (flag == StateFlag.Playback)
                m_originalValue = (T)Get();
        }

        public void SetAs(StateFlag flag)
        {
            // Current is already the live value, so writing it back is skipped.
            if (flag != StateFlag.Current)
                Set(ValueAt(flag));
        }

        private object ValueAt(StateFlag flag)
        {
            switch (flag)
            {
                case StateFlag.Recording:
                    return m_overrideValue;
                case StateFlag.Playback:
                    return m_originalValue;
                default:
                    // Current, and any other flag, reads the live value.
                    return Get();
            }
        }

        public virtual bool HasChanged(StateFlag s1, StateFlag s2)
        {
            // The static Equals compares boxed values by value and treats two nulls as equal. So
            // two boxed shorts 3 and 3 count as unchanged.
            return !Equals(ValueAt(s1), ValueAt(s2));
        }

        public virtual JsonNode ToJsonNode()
        {
            // Only the Recording slot is saved. After loading, the Playback slot and bForceDefault
            // are at their defaults until they are set again.
            return new JsonObject { ["m_overrideValue"] = JsonHelper.SerializeToJson(m_overrideValue) };
        }

        /// <summary>
        /// Each derived item reads back the shape it wrote.
        /// </summary>
        public abstract void FromJsonNode(JsonNode jsonNode);
    }

    /// <summary>
    /// The settings a macro records, in order.
    /// </summary>
    public class State : IJsonSerializable
    {
        /// <summary>
        /// List order is the order in which items are captured and put back.
        /// </summary>
        private List<IStateItem> m_items = new List<IStateItem>();

        public IList<IStateItem> Items
        {
            get { return m_items; }
        }

        public void Add(IStateItem item)
        {
            m_items.Add(item);
        }

        public void Clear()
        {
            m_items.Clear();
        }

        /// <summary>
        /// Captures the flag's slot on every item, in list order.
        /// </summary>
        public void GetAt(StateFlag flag)
        {
            foreach (IStateItem item in m_items)
                item.GetAt(flag);
        }

        /// <summary>
        /// The is test also matches subclasses of T, and every match is put back.
        /// </summary>
        public void RestoreItem<T>(StateFlag flag) where T : IStateItem
        {
            foreach (IStateItem item in m_items)
                if (item is T)
                    item.SetAs(flag);
        }

        /// <summary>
        /// Puts back the system variable of that name.
        /// </summary>
        public void RestoreItem(string key, StateFlag flag)
        {
            // The name is compared ignoring case, so "osmode" matches "OSMODE", and every matching
            // item is put back, not only the first.
            foreach (IStateItem item in m_items)
                if (item is SysvarState sysvarState && string.Equals(sysvarState.Sysvar, key, StringComparison.OrdinalIgnoreCase))
                    item.SetAs(flag);
        }

        public JsonNode ToJsonNode()
        {
            JsonArray items = new JsonArray();
            foreach (IStateItem item in m_items)
                items.Add(JsonHelper.SerializeToJson(item));
            return new JsonObject { ["Items"] = items };
        }

        public void FromJsonNode(JsonNode jsonNode)
        {
            m_items.Clear();
            // Clearing first makes loading replace the items instead of adding to them. An entry
            // that does not come back as an IStateItem is added as null by the as cast. A missing
            // Items key makes AsArray throw on null.
            foreach (JsonNode item in jsonNode["Items"].AsArray())
                m_items.Add(item.DeserializeFromJson<IJsonSerializable>() as IStateItem);
        }
    }

    /// <summary>
    /// Suspends the state items of one type, or only the one with the given identifier.
    /// </summary>
    public class ExplicitStateDisabler
    {
        private Type m_stateType;
        /// <summary>
        /// Null means every item of the type is disabled. The constructor does not set it, so only
        /// derived classes narrow the match.
        /// </summary>
        protected string m_identifier;

        protected ExplicitStateDisabler(Type stateType)
        {
            m_stateType = stateType;
        }

        internal bool Disables(IStateItem item)
        {
            // The type check comes first, so an item of another type is never disabled.
            if (!m_stateType.IsInstanceOfType(item))
                return false;
            // An identifier narrows the match to a SysvarState of that name, ignoring case. With
            // an identifier set, an item of any other type does not match.
            return m_identifier == null
                || (item is SysvarState sysvarState && string.Equals(sysvarState.Sysvar, m_identifier, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The state items that a macro's playback does not put back at its end.
    /// </summary>
    public class StatesStack
    {
        private List<ExplicitStateDisabler> m_disablers = new List<ExplicitStateDisabler>();

        /// <summary>
        /// Remove takes out only the first equal entry, so a disabler added twice needs two resume
        /// calls.
        /// </summary>
        public void SuspendState(ExplicitStateDisabler disabler, bool suspend)
        {
            if (suspend)
                m_disablers.Add(disabler);
            else
                m_disablers.Remove(disabler);
        }

        internal void Clear()
        {
            m_disablers.Clear();
        }

        internal bool IsSuspended(IStateItem item)
        {
            // An item is suspended when any disabler matches it. With no disablers, nothing is
            // suspended.
            return m_disablers.Exists(d => d.Disables(item));
        }
    }
}
