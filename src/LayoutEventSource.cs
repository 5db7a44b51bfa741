/*
 * Records layout changes as LayoutEventNode items, each carrying the layout's name, its new name
 * and which of five events fired, and drops events that IsDesirableEvent rejects.
 * EnableLowLevelMonitor subscribes to the current LayoutManager and DisableLowLevelMonitor
 * unsubscribes.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records layouts created, switched to, removed, copied and renamed.
   /// </summary>
   internal class LayoutEventSource : EventSource
   {
      /// <summary>
      /// Keeps a second EnableLowLevelMonitor from subscribing again, which would record each
      /// layout event twice.
      /// </summary>
      private bool m_attached;

      public LayoutEventSource()
      {
      }

      private void Record(LayoutEventArgs e, LayoutEventType type)
      {
         if (IsDesirableEvent())
            FireRecordItem(new RecordEventArgs { Node = new LayoutEventNode(e.Name, e.NewName, type) });
      }

      /// <summary>
      /// Each handler only tags the event with its type; Record does the filtering and builds the
      /// node.
      /// </summary>
      private void LayoutCreated(object sender, LayoutEventArgs e) { Record(e, LayoutEventType.Created); }
      private void LayoutSwitched(object sender, LayoutEventArgs e) { Record(e, LayoutEventType.Switched); }
      private void LayoutRemoved(object sender, LayoutEventArgs e) { Record(e, LayoutEventType.Removed); }
      private void LayoutCopied(object sender, LayoutEventArgs e) { Record(e, LayoutEventType.Copied); }
      private void LayoutRenamed(object sender, LayoutEventArgs e) { Record(e, LayoutEventType.Renamed); }

      public override void EnableLowLevelMonitor()
      {
         if (m_attached)
            return;
         LayoutManager.Current.LayoutCreated += new LayoutEventHandler(LayoutCreated);
         LayoutManager.Current.LayoutSwitched += new LayoutEventHandler(LayoutSwitched);
         LayoutManager.Current.LayoutRemoved += new LayoutEventHandler(LayoutRemoved);
         LayoutManager.Current.LayoutCopied += new LayoutEventHandler(LayoutCopied);
         LayoutManager.Current.LayoutRenamed += new LayoutEventHandler(LayoutRenamed);
         m_attached = true;
      }

      public override void DisableLowLevelMonitor()
      {
         // Each removal names the same method as its subscription, since delegates are matched by
         // target and method.
         LayoutManager.Current.LayoutCreated -= new LayoutEventHandler(LayoutCreated);
         LayoutManager.Current.LayoutSwitched -= new LayoutEventHandler(LayoutSwitched);
         LayoutManager.Current.LayoutRemoved -= new LayoutEventHandler(LayoutRemoved);
         LayoutManager.Current.LayoutCopied -= new LayoutEventHandler(LayoutCopied);
         LayoutManager.Current.LayoutRenamed -= new LayoutEventHandler(LayoutRenamed);
         m_attached = false;
      }
   }
}
