using System.Collections.Generic;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// One event of a source, on its way to the recorder.
   /// </summary>
   public class EventData
   {
      public EventData(EventSource sender, RecordEventArgs args, RecordEventType eventType)
      {
         Sender = sender;
         Args = args;
         EventType = eventType;
      }

      public EventSource Sender { get; }
      public RecordEventArgs Args { get; }
      public RecordEventType EventType { get; }
   }

   /// <summary>
   /// Turns what the user does in the host into nodes for the drawing's recorder. Each drawing has
   /// its own instance of every source; its low-level monitor listens only while the drawing
   /// records.
   /// </summary>
   public abstract class EventSource
   {
      /// <summary>
      /// Set when a tool-palette node waits to be put in front of the node it started.
      /// </summary>
      protected static bool m_delayedEvents;
      protected static ToolPaletteItemNode m_delayedToolPaletteNode;

      internal EventSourceManager Manager { get; set; }

      /// <summary>
      /// Takes the tool-palette node waiting for its place, if any, and clears the request.
      /// </summary>
      internal static ToolPaletteItemNode TakeDelayedToolPaletteNode()
      {
         ToolPaletteItemNode node = m_delayedEvents ? m_delayedToolPaletteNode : null;
         m_delayedEvents = false;
         m_delayedToolPaletteNode = null;
         return node;
      }

      internal static bool HasDelayedEvents
      {
         get { return m_delayedEvents; }
      }

      /// <summary>
      /// True while this source's drawing is the current one and records, and recording is not
      /// disabled.
      /// </summary>
      protected bool IsDesirableEvent()
      {
         return Manager != null && Manager.IsRecording
            && (RecorderServices.Instance().RecorderFlags & RecorderFlags.DisableAll) == 0;
      }

      protected void FireRecordStart(RecordEventArgs e)
      {
         Manager?.Dispatch(new EventData(this, e, RecordEventType.EventStart));
      }

      protected void FireRecordEnd(RecordEventArgs e)
      {
         Manager?.Dispatch(new EventData(this, e, RecordEventType.EventEnd));
      }

      protected void FireRecordItem(RecordEventArgs e)
      {
         Manager?.Dispatch(new EventData(this, e, RecordEventType.EventItem));
      }

      /// <summary>
      /// Sees the events of the other sources before the recorder gets them; EventRemoved drops
      /// them.
      /// </summary>
      public virtual PeekEventStatus PeekEvent(IList<EventData> events)
      {
         return PeekEventStatus.EventKept;
      }

      public abstract void EnableLowLevelMonitor();

      public abstract void DisableLowLevelMonitor();
   }
}
