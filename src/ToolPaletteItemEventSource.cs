using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Turns tool palette picks and drags into recorded nodes and attaches a later drop point to
    /// the most recent one.
    /// </summary>
    public class ToolPaletteItemEventSource : EventSource
    {
        ToolReactorManager m_toolRctMger;
        /// <summary>
        /// Holds nodes still waiting for a drop point; each DropPoint event pops exactly one, last
        /// in first out.
        /// </summary>
        Stack<ToolPaletteItemNode> m_tpNodeStack = new Stack<ToolPaletteItemNode>();

        public ToolPaletteItemEventSource() { }

        void m_toolPalette_Pick(ValueType pTool, uint dwKeyState, TPOperationFlag tpOperationFlag, int index)
        {
            if (!IsDesirableEvent())
            {
                return;
            }

            ToolItemInfo ti = (ToolItemInfo)pTool;
            ToolPaletteItemNode tpiNode = new ToolPaletteItemNode(ti.ItemId, ti.Name, ti.Description, dwKeyState, tpOperationFlag, index);

            INode crtNode = Util.GetActiveNode();
            if (crtNode == null)
            {
                //We won't record this palette operation, if no node is active.
                return;
            }
            // Outside a macro node the palette node is handed off for delayed insertion and left
            // off the stack, so a following drop point cannot be paired with it.
            if (crtNode as IMacroNode == null)
            {
                //This ToolPalette event may occur inside a command, i.e.,
                //the user drags a tool inside a command. Command node will
                //be inserted at somewhere in the middle of execution. We can't
                //reorder the node, so put it to node reorder list. Mark that this node
                //refers to the tool palette item.

                //Request delay insertion instead of disabling macro recorder
                EventSource.m_delayedEvents = true;
                EventSource.m_delayedToolPaletteNode = tpiNode;
                // We can't push tpiNode onto m_tpNodeStack because it won't pair drag point event.
                // We are not sure whether macro recorder should be disabled. 
                // So, let EventDispatcher make decision.
                return;
            }

            m_tpNodeStack.Push(tpiNode);
            RecordEventArgs args = new RecordEventArgs();
            args.Node = tpiNode;
            FireRecordItem(args);
        }

        void m_toolPalette_Drag(ValueType pTool, uint dwKeyState, TPOperationFlag tpOperationFlag)
        {
            if (!IsDesirableEvent())
            {
                return;
            }

            ToolItemInfo ti = (ToolItemInfo)pTool;
            ToolPaletteItemNode tpiNode = new ToolPaletteItemNode(ti.ItemId, ti.Name, ti.Description, dwKeyState, tpOperationFlag);
            m_tpNodeStack.Push(tpiNode);
            RecordEventArgs args = new RecordEventArgs();
            args.Node = tpiNode;
            FireRecordItem(args);
        }

        void m_toolPalette_DropPoint(Point3d point)
        {
            // A drop point with no pending pick or drag is ignored.
            if (m_tpNodeStack.Count == 0)
            {
                return;
            }

            ToolPaletteItemNode preNode = m_tpNodeStack.Pop();
            preNode.DropPoint = point;
            preNode.DropPointRecorded = true;
        }

        public override void EnableLowLevelMonitor()
        {
            ToolRctMger.Pick += new PickHandler(m_toolPalette_Pick);
            ToolRctMger.Drag += new DragHandler(m_toolPalette_Drag);
            ToolRctMger.DropPoint += new DropPointHandler(m_toolPalette_DropPoint);
        }

        public override void DisableLowLevelMonitor()
        {
            ToolRctMger.Pick -= new PickHandler(m_toolPalette_Pick);
            ToolRctMger.Drag -= new DragHandler(m_toolPalette_Drag);
            ToolRctMger.DropPoint -= new DropPointHandler(m_toolPalette_DropPoint);
            // Release references
            m_toolRctMger = null;
            // Nodes still waiting for a drop point are discarded and keep no drop point.
            m_tpNodeStack.Clear();
        }

        public ToolReactorManager ToolRctMger
        {
            get
            {
                if (m_toolRctMger == null)
                {
                    m_toolRctMger = ToolReactorManager.Instance();
                }
                return m_toolRctMger;
            }
        }
    }
}
