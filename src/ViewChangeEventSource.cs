/*
 * Turns the host's view events into recorded nodes: a view change, a viewport switch or a viewport
 * resize each fires one node when IsDesirableEvent allows it. EnableLowLevelMonitor attaches the
 * three handlers to the view event manager, and DisableLowLevelMonitor detaches them.
 */
using System;

using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records view changes, viewport switches and viewport resizes.
   /// </summary>
   internal class ViewChangeEventSource : EventSource
   {
      /// <summary>
      /// Guards against attaching the handlers twice, which would record each event twice.
      /// </summary>
      private bool m_attached;

      public ViewChangeEventSource()
      {
      }

      private void m_view_ViewChanged(object sender, EventArgs e)
      {
         if (!IsDesirableEvent())
            return;
         ViewNode node = new ViewNode();
         node.Initialize();
         FireRecordItem(new RecordEventArgs { Node = node });
      }

      private void m_view_ViewportChanged(object sender, ViewChangeEventArgs e)
      {
         if (IsDesirableEvent())
            FireRecordItem(new RecordEventArgs { Node = new ViewportChangeNode(e) });
      }

      private void m_view_ViewportResized(object sender, ViewResizeEventArgs e)
      {
         if (IsDesirableEvent())
            FireRecordItem(new RecordEventArgs { Node = new ViewportResizeNode(e) });
      }

      public override void EnableLowLevelMonitor()
      {
         // A second enable returns here, leaving one set of handlers attached.
         if (m_attached)
            return;
         ViewEventManager.Instance().ViewChanged += new EventHandler(m_view_ViewChanged);
         ViewEventManager.Instance().ViewportChanged += new ViewChangeEventHandler(m_view_ViewportChanged);
         ViewEventManager.Instance().ViewportResized += new ViewResizeEventHandler(m_view_ViewportResized);
         m_attached = true;
      }

      public override void DisableLowLevelMonitor()
      {
         // A new delegate with the same target and method equals the one added, so removing it
         // this way detaches the handler.
         ViewEventManager.Instance().ViewChanged -= new EventHandler(m_view_ViewChanged);
         ViewEventManager.Instance().ViewportChanged -= new ViewChangeEventHandler(m_view_ViewportChanged);
         ViewEventManager.Instance().ViewportResized -= new ViewResizeEventHandler(m_view_ViewportResized);
         m_attached = false;
      }
   }
}
