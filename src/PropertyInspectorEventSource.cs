/*
 * Turns property palette activity into recorded macro nodes. Enabling low-level monitoring
 * subscribes four handlers to the inspector event manager, and each handler drops events that
 * IsDesirableEvent rejects or whose window CheckParent does not accept. Changes and dialog
 * invocations first open a PropertyPaletteNode, pushed on m_ea, when the active node is a macro
 * node; PeekEvent later pops it and fires its record end once no queued event comes from this
 * source or OPMObjectFilterEventSource. Dialog invocation pushes a node on m_nodeStack and starts
 * a recording, and dismissal pops it, stores the final value and ends it, so the two must pair.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Internal.PropertyInspector;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
  internal class PropertyInspectorEventSource : EventSource
  {
    /// <summary>
    /// Null while monitoring is off; DisableLowLevelMonitor checks this so it does not unsubscribe
    /// twice.
    /// </summary>
    private PropertyInspectorEventManager m_propertyInspector = null;
    /// <summary>
    /// Holds the last recorded pick-first node only when an implied selection exists, and null
    /// otherwise.
    /// </summary>
    private PickFirstNode m_pickFirstNode = null;
    /// <summary>
    /// Dialog nodes awaiting dismissal, innermost on top; each dialog-invoked push is matched by a
    /// dialog-dismissed pop.
    /// </summary>
    private Stack<IPropertyInspectorNode> m_nodeStack = new Stack<IPropertyInspectorNode>();

    /// <summary>
    /// Start args of open palette nodes; PeekEvent pops one to fire its record end, and
    /// DisableLowLevelMonitor clears any left over.
    /// </summary>
    private Stack<RecordEventArgs> m_ea = new Stack<RecordEventArgs>();

    [DllImport("User32.dll")]
    extern static IntPtr GetParent(IntPtr hWnd);

    public PropertyInspectorEventSource()
    {

    }

    /// <summary>
    /// Accepts a window that equals the OPM window, or that equals the QP window or any ancestor
    /// reached by walking GetParent up from it. A zero handle is rejected at once. Example: if
    /// hwndParent is the QP window's parent, the loop matches on its second pass.
    /// </summary>
    private bool CheckParent(IntPtr hwndParent)
    {
      if (hwndParent == 0)
        return false;
      IntPtr parent = Utils.GetOpmWindow();
      if (hwndParent == parent)
        return true;

      parent = Utils.GetQpWindow();
      while (parent != (IntPtr)0)
      {
        if (hwndParent == parent)
          return true;
        // GetParent returns zero above the top-level window, which ends the walk.
        parent = GetParent(parent);
      }
      return false;
    }

    private void m_propertyInspector_propertyWillChange(object sender, PropertyInspectorEventArgs e)
    {
      if (!IsDesirableEvent())
        return;
      CheckParent(e.ParentWindow);
    }

    private void m_propertyInspector_propertyChanged(object sender, PropertyInspectorEventArgs e)
    {
      if (!IsDesirableEvent())
        return;
      if (!CheckParent(e.ParentWindow))
        return;

      CreatePropertyPaletteNode();

      // While a property inspector node is active, such as an open dialog, the change is not
      // recorded as its own item.
      if (Util.GetActiveNode() is IPropertyInspectorNode)
        return;

      RecordEventArgs ea = new RecordEventArgs();
      // Plain changes use mode flag 0, while dialog nodes take e.OPMModeFlag.
      PropertyInspectorNode node = new PropertyInspectorNode(e.Property, e.Value, 0);
      // A change the node leaves without a value is dropped, though the palette node above may
      // already have been started.
      if (node.Value == null)
        return;

      ea.Node = node;
      FireRecordItem(ea);
    }

    private void m_propertyInspector_propertyDialogInvoked(object sender, PropertyInspectorEventArgs e)
    {
      if (!IsDesirableEvent())
        return;
      if (!CheckParent(e.ParentWindow))
        return;

      CreatePropertyPaletteNode();

      RecordEventArgs ea = new RecordEventArgs();

      PropertyInspectorNode node = new PropertyInspectorNode(e.Property, e.Value, e.OPMModeFlag);
      ea.Node = node;
      // The matching dismissal pops this node and fills in the final value.
      m_nodeStack.Push(node);

      FireRecordStart(ea);
    }

    private void m_propertyInspector_propertyDialogDismissed(object sender, PropertyInspectorEventArgs e)
    {
      if (!IsDesirableEvent())
        return;
      if (!CheckParent(e.ParentWindow))
        return;

      // A dismissal with no pending invocation is ignored.
      if (m_nodeStack.Count == 0)
        return;

      PropertyInspectorNode node = m_nodeStack.Pop() as PropertyInspectorNode;
      if (node == null)
        throw new InvalidOperationException("No match property inspector dialog node found.");
      node.Value = e.Value;

      // A dismissal with no value, such as a cancelled dialog, leaves the text null.
      node.ValueAsString = e.Value?.ToString();

      RecordEventArgs ea = new RecordEventArgs();
      ea.Node = node;
      FireRecordEnd(ea);
    }

    
    /// <summary>
    /// Closes one open palette node when the queued events hold none from this source or the object
    /// filter source and the active node is a palette node. Example: two queued events from other
    /// sources bring count to 2, equal to events.Count, so the top of m_ea is ended.
    /// </summary>
    public override PeekEventStatus PeekEvent(IList<EventData> events)
    {
      if (m_ea.Count == 0)
        return base.PeekEvent(events);

      int count = 0;
      // Counts events up to the first sent by this source or the object filter source; a full
      // count means none are queued.
      foreach (EventData ed in events)
      {
        if (ed.Sender is PropertyInspectorEventSource || ed.Sender is OPMObjectFilterEventSource)
          break;
        count++;
      }
      if (count == events.Count && Util.GetActiveNode() is IPropertyPaletteNode && m_ea.Count >= 1)
      {
        this.FireRecordEnd(m_ea.Pop());
      }
      return base.PeekEvent(events);
    }
    

    //Property Inspector can be invoked on objists and viewport
    //each time a object is selected or unselected (highlight through changes)
    //Property Inspector disply the common properties of current selected objects
    //The logic here create on new node the first time changing highlight (or changing 
    //selected objects) after enternig a new macro node or another Property Inspector node node.
    private void CreatePropertyPaletteNode()
    {
      INode node = Util.GetActiveNode();
      if (node == null)
        return;
      // A palette node is opened only when the active node is a macro node.
      if (!(node is IMacroNode))
        return;

      bool zeroSelection = Util.curDoc().Editor.SelectImplied().Status != PromptStatus.OK;

      // Looked up before the palette node is started, so the search finds the pick-first node
      // recorded ahead of it.
      PickFirstNode lastPickfirstNode = (PickFirstNode)Util.FindLastRecordedNode<IPickfirstNode>(node);

      RecordEventArgs ea = new RecordEventArgs();
      PropertyPaletteNode pnode = new PropertyPaletteNode();
      ea.Node = pnode;
      // Pushed so PeekEvent can later fire the matching record end.
      m_ea.Push(ea);
      FireRecordStart(ea);

      pnode.IsZeroSelection = zeroSelection;
      if (!zeroSelection)
        m_pickFirstNode = lastPickfirstNode;
      else
        m_pickFirstNode = null;
    }

    

    public override void EnableLowLevelMonitor()
    {
      if (m_propertyInspector == null)
        m_propertyInspector = PropertyInspectorEventManager.Instance();

      m_propertyInspector.propertyWillChange += new PropertyInspectorEventHandler(m_propertyInspector_propertyWillChange);
      m_propertyInspector.propertyChanged += new PropertyInspectorEventHandler(m_propertyInspector_propertyChanged);
      m_propertyInspector.propertyDialogInvoked += new PropertyInspectorEventHandler(m_propertyInspector_propertyDialogInvoked);
      m_propertyInspector.propertyDialogDismissed += new PropertyInspectorEventHandler(m_propertyInspector_propertyDialogDismissed);
    }

    public override void DisableLowLevelMonitor()
    {
      if (m_propertyInspector == null)
        return;

      // Removal works with new delegates because delegates compare equal by target and method.
      m_propertyInspector.propertyWillChange -= new PropertyInspectorEventHandler(m_propertyInspector_propertyWillChange);
      m_propertyInspector.propertyChanged -= new PropertyInspectorEventHandler(m_propertyInspector_propertyChanged);
      m_propertyInspector.propertyDialogInvoked -= new PropertyInspectorEventHandler(m_propertyInspector_propertyDialogInvoked);
      m_propertyInspector.propertyDialogDismissed -= new PropertyInspectorEventHandler(m_propertyInspector_propertyDialogDismissed);
      m_propertyInspector = null;
      // Open palette nodes are discarded without firing their record end.
      if (m_ea.Count != 0)
      {
        m_ea.Clear();
      }
    }
  }
}
