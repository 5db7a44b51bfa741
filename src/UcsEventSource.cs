using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Records UCS changes, keeps only the last of consecutive UCS nodes, and rewrites dynamic
    /// origin updates as an origin point.
    /// </summary>
    class UcsEventSource : EventSource
    {
        UcsEventManager m_ucsChangedMan;
        Matrix3d mNextUcs;
        UcsNode lastNode;
        static public bool DynamicOriginHappened;

        public UcsEventSource() { }

        /// <summary>
        /// Caches the upcoming matrix, since the changed handler builds its node from it rather
        /// than from its own event data.
        /// </summary>
        void m_UcsWillChange(object sender, UcsEventArgs e)
        {
            mNextUcs = e.Matrix3dValue;
        }

        void m_UcsChanged(object sender, UcsEventArgs e)
        {
            if (!IsDesirableEvent())
            {
                return;
            }
            UcsNode ucsNode = Util.CreateUcsNodeIfNeeded(mNextUcs);
            if (ucsNode != null)
            {
                RecordEventArgs args = new RecordEventArgs();
                args.Node = ucsNode;
                FireRecordItem(args);
                // Eliminate repetitive UCS command. Only keeps the last one.
                INode node = Util.FindPreviousSibling(ucsNode);
                if (node is UcsNode)
                {
                    UcsNode prevUcsNode = node as UcsNode;
                    // A UCS node made automatically at playback time is not removed.
                    if (!prevUcsNode.Playback || ucsNode.Playback)
                    {
                        node.Parent.Children.Remove(node);
                    }
                }

                lastNode = ucsNode;
            }
        }

        void m_UcsDynamicOriginUpdate(object sender, UcsEventArgs e)
        {
            // With no UCS change recorded since the last origin rewrite (lastNode is null), there
            // is nothing to rewrite.
            if (!IsDesirableEvent() || lastNode == null)
            {
                return;
            }
            lastNode.Playback = true;
            INode origin = Util.FindPreviousRecordedNode<INode>(lastNode);
            // Only a recorded 3D point is taken as the origin pick; anything else is treated as a
            // temporary three-point origin and left alone.
            if (origin is GetPointNode && (origin as GetPointNode).Data is Point3d)
            {
                origin.Parent.Children.Remove(origin);
            }
            else
            {
                // This is a temporary UCS with 3point Origin. 
                // Such as: ucs > 3point -> ucs origin -> 3 or F or T.
                DynamicOriginHappened = true;
                return;
            }

            // UCS Origin may produce 3 UCS operations. 
            // When this UCS is under wmf playback, it complicates things.
            origin = Util.FindPreviousRecordedNode<INode>(lastNode);
            if (origin is UcsNode)
            {
                origin.Parent.Children.Remove(origin);
            }
            // Recording the point (0,0,0) makes the command "ucs origin; 0,0,0" recorded.
            GetPointNode newOrigin = new GetPointNode(new Point3d(0, 0, 0), false);
            RecordEventArgs args = new RecordEventArgs();
            args.Node = newOrigin;
            FireRecordItem(args);
            lastNode = null;
        }

        public override void EnableLowLevelMonitor()
        {
            if (m_ucsChangedMan == null)
            {
                m_ucsChangedMan = UcsEventManager.instance();
            }
            m_ucsChangedMan.UcsChanged += new UcsEventHandler(m_UcsChanged);
            m_ucsChangedMan.UcsWillChange += new UcsEventHandler(m_UcsWillChange);
            m_ucsChangedMan.DynamicOriginUpdate += new UcsEventHandler(m_UcsDynamicOriginUpdate);
        }

        public override void DisableLowLevelMonitor()
        {
            if (m_ucsChangedMan == null)
            {
                return;
            }

            m_ucsChangedMan.UcsChanged -= new UcsEventHandler(m_UcsChanged);
            m_ucsChangedMan.UcsWillChange -= new UcsEventHandler(m_UcsWillChange);
            m_ucsChangedMan.DynamicOriginUpdate -= new UcsEventHandler(m_UcsDynamicOriginUpdate);
        }
    }
}
