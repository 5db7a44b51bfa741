/*
 * Turns Properties palette object-filter changes into recorded nodes. A filter change ends the
 * OPMObjectFilterNode still open and removes it if it stayed empty, then starts a new one for the
 * chosen entity class. When only the macro node is active, a PropertyPaletteNode is started first
 * so that the filter node nests under it. Three stacks hold the open filter nodes and the
 * RecordEventArgs needed to end them, and PeekEvent closes them once a batch contains no
 * PropertyInspectorEventSource event. DisableLowLevelMonitor unsubscribes and clears all three
 * stacks.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal.Reactors;

using System;
using System.Collections.Generic;

using AC = Autodesk.AutoCAD.ApplicationServices.Core;
namespace Autodesk.AutoCAD.MacroRecorder
{
    internal class OPMObjectFilterEventSource : EventSource
    {
        OPMObjectFilterEventManager m_OPMObjectFilter;
        /// <summary>
        /// Open filter nodes, pushed and popped together with m_ea.
        /// </summary>
        Stack<OPMObjectFilterNode> m_objectFilterNodeStack = new Stack<OPMObjectFilterNode>();
        /// <summary>
        /// Args of the palette nodes started here, popped when those nodes are ended.
        /// </summary>
        public Stack<RecordEventArgs> m_eaPropertyPalette   = new Stack<RecordEventArgs>();
        Stack<RecordEventArgs> m_ea = new Stack<RecordEventArgs>();
        public OPMObjectFilterEventSource()
        {
        }

        // Event Delegate Implementation
        private void m_OPMObjectFilter_objectFilterChanged(object sender, OPMObjectFilterEventArgs e)
        {
            if (IsDesirableEvent() == false)
                return;

            // With no active node the change is not recorded.
            INode currentNode = Util.GetActiveNode();
            if (currentNode== null)
                return;

            // The filter node needs a palette node as its container when recording sits directly
            // at the macro level.
            if (currentNode is IMacroNode)
            {
                RecordEventArgs e1                              = new RecordEventArgs();
                e1.Node                                         = new PropertyPaletteNode();

                m_eaPropertyPalette.Push(e1);
                FireRecordStart(e1);
            }
            // Ends the previous filter before starting the next. The removal is not recursive, so
            // the enclosing palette node stays even if it is empty.
            if (m_objectFilterNodeStack.Count > 0 && m_ea.Count >= 1)
            {
                FireRecordEnd(m_ea.Pop());
                RemoveNode(m_objectFilterNodeStack.Pop(), false);
            }
            RecordEventArgs ea                                      = new RecordEventArgs();

            // Guid.Empty means no entity class, so no new filter node starts.
            if (e.EntityCLSID != Guid.Empty)
            {
                OPMObjectFilterNode filterNode                      = new OPMObjectFilterNode(e.EntityCLSID, e.EntityName);
                ea.Node                                             = filterNode;
                m_objectFilterNodeStack.Push(filterNode);
                m_ea.Push(ea);
                FireRecordStart(ea);
            }
        }

        public override PeekEventStatus PeekEvent(IList<EventData> events)
        {
            // pos counts events before the first one from PropertyInspectorEventSource; it equals
            // Count when there is none, including for an empty list.
            int pos = 0;

            foreach (EventData ed in events)
            {
                if (ed.Sender is PropertyInspectorEventSource)
                {
                    break;
                }

                pos++;
            }

            if (pos == events.Count)
            {
                INode ac = Util.GetActiveNode();

                // Ends the filter and then the palette, and removes them recursively: the empty
                // filter goes first, then the palette if it is left empty under the macro node.
                if (m_objectFilterNodeStack.Count > 0 && ac is IOPMObjectFilterNode)
                { 
                    if (m_ea.Count >= 1)
                        FireRecordEnd(m_ea.Pop());

                    if (m_eaPropertyPalette.Count >= 1)
                        FireRecordEnd(m_eaPropertyPalette.Pop());

                    RemoveNode(m_objectFilterNodeStack.Pop(), true);
                }
                else if (m_objectFilterNodeStack.Count == 0 && ac is IPropertyPaletteNode && m_eaPropertyPalette.Count >= 1)
                {
                    FireRecordEnd(m_eaPropertyPalette.Pop());
                }
            }

            return base.PeekEvent(events);
        }

        // Sometimes OPM nodes will be empty with no children, remove them.
        private void RemoveNode(INode node, bool bRecursive)
        {
            // The macro root is never removed, which also stops the recursion there.
            if (node is IMacroNode)
                return;
            if (node != null && node.Children.Count == 0)
            {
                INode parentNode = node.Parent;
                // Only nodes directly under a palette or macro node are removed.
                if (!(parentNode is IPropertyPaletteNode) && !(parentNode is IMacroNode))
                    return;

                if (parentNode != null && parentNode.Children.Count > 0)
                {
                    int index = parentNode.Children.IndexOf(node);
                    Util.print(LocalResources.REMOVE_OPM_NODE + "\n");
                    parentNode.Children.RemoveAt(index);
                }
                if(bRecursive == true)
                    RemoveNode(parentNode, bRecursive);
            }
        }


        // Add the appropriate event's delegate to the collection
        public override void EnableLowLevelMonitor()
        {
            if (m_OPMObjectFilter == null)
            {
                // Uses the shared manager instance.
                m_OPMObjectFilter = OPMObjectFilterEventManager.Instance();
            }
            m_OPMObjectFilter.OPMObjectFilterChanged += new OPMObjectFilterEventHandler(m_OPMObjectFilter_objectFilterChanged);
       }

        // Remove the appropriate event's delegate from the collection
        public override void DisableLowLevelMonitor()
        {
            if (m_OPMObjectFilter == null)
            {
                return;
            }
            // Removing through a new delegate works because delegate equality compares the target
            // and the method.
            m_OPMObjectFilter.OPMObjectFilterChanged -= new OPMObjectFilterEventHandler(m_OPMObjectFilter_objectFilterChanged);
            m_OPMObjectFilter              = null;
            m_objectFilterNodeStack.Clear();
            if(m_ea.Count != 0)
            {
                m_ea.Clear();
            }

            if (m_eaPropertyPalette.Count != 0)
            {
                m_eaPropertyPalette.Clear();
            }
        }
    }
}
