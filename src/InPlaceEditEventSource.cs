/*
 * Turns each finished in-place text edit into a recorded node: an MText edit gives an
 * InPlaceEditMTextNode and a single-line text edit an InPlaceEditTextNode, while edits of other
 * entities and events that IsDesirableEvent rejects are dropped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records in-place edits of MText and single-line text.
   /// </summary>
   internal class InPlaceEditEventSource : EventSource
   {
      /// <summary>
      /// Keeps a second EnableLowLevelMonitor from adding the handler again, which would record
      /// each edit twice.
      /// </summary>
      private bool m_attached;

      public InPlaceEditEventSource()
      {
      }

      private void m_ipe_InPlaceEditEnded(object sender, IPEEventArgs e)
      {
         if (!IsDesirableEvent())
            return;
         InPlaceEditNode node;
         if (e.Entity is MText)
            node = new InPlaceEditMTextNode(e);
         else if (e.Entity is DBText)
            node = new InPlaceEditTextNode(e);
         else
            return;
         FireRecordItem(new RecordEventArgs { Node = node });
      }

      public override void EnableLowLevelMonitor()
      {
         if (m_attached)
            return;
         IPEEventManager.Instance().InPlaceEditEnded += new IPEEventHandler(m_ipe_InPlaceEditEnded);
         m_attached = true;
      }

      public override void DisableLowLevelMonitor()
      {
         IPEEventManager.Instance().InPlaceEditEnded -= new IPEEventHandler(m_ipe_InPlaceEditEnded);
         m_attached = false;
      }
   }
}
