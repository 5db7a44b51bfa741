/*
 * Event argument classes that pass the affected tree node, macro proxy or recorded node to
 * handlers, each with an enum telling which kind of change happened.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder;

public class NodeModifiedEventArgs : EventArgs
{
    /// <summary>
    /// Stores node and id as given, without checking either for null.
    /// </summary>
    public NodeModifiedEventArgs(INode node, EventId id)
    {
        this.Node = node;
        this.Id = id;
    }

    public NodeModifiedEventArgs.EventId Id;
    public INode Node;

    public enum EventId
    {
        Modified = 1,
        ToBeDeleted = 2,
        ChildAdded = 3,
        ChildRemoved = 4,
        BeforeInvoked = 5,
        Invoked = 6,
        MacroCompleted = 7,
        SilentInvoke = 8,
    }
}

public class MacroProxyModifiedEventArgs : EventArgs
{
    public MacroProxy Proxy
    {
        get { return m_proxy; }
    }

    public EventId Id
    {
        get { return m_id; }
    }

    public string OriginalMacroName
    {
        get { return this.m_originalMacroName; }
    }

    /// <summary>
    /// Passes null as the original macro name to the three-argument constructor, so
    /// OriginalMacroName is null unless a caller supplies one.
    /// </summary>
    public MacroProxyModifiedEventArgs(MacroProxy proxy, EventId id)
        : this(proxy, null, id)
    {
    }

    public MacroProxyModifiedEventArgs(MacroProxy proxy, string strOriginalMacroName, EventId id)
    {
        m_proxy = proxy;
        m_originalMacroName = strOriginalMacroName;
        m_id = id;
    }

    private MacroProxy m_proxy;
    private EventId m_id;
    private string m_originalMacroName;

    public enum EventId
    {
        Added = 0,
        Removed = 1,
        Modified = 2,
        CancelSave = 3,
        Refresh = 4,
    }
}

public class RecordEventArgs : EventArgs
{
    public RecordEventArgs()
    {
    }

    /// <summary>
    /// Both fields are public and writable and start as null and false, so any holder of these args
    /// can set them.
    /// </summary>
    public INode Node;
    public bool RemoveNode;
}
