using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The event sources of one drawing: one of every type that RecorderServices lists. While the
   /// drawing records their monitors listen, and their events go to the recorder once every other
   /// source has seen them.
   /// </summary>
   internal class EventSourceManager
   {
      private DocumentData m_docData;
      private List<EventSource> m_sources = new List<EventSource>();
      private bool m_enabled;
      private int m_dispatching;

      public event RecordEventHandler RecordStart;
      public event RecordEventHandler RecordEnd;
      public event RecordEventHandler RecordItem;

      public EventSourceManager(DocumentData docData, RecorderServices services)
      {
         m_docData = docData;
         foreach (Type type in services.EventSourceTypes)
            AddSource(type);
         services.EventSourceAdded += new EventSourceChangedEventHandler(services_EventSourceAdded);
         services.EventSourceRemoved += new EventSourceChangedEventHandler(services_EventSourceRemoved);
      }

      internal void Detach(RecorderServices services)
      {
         services.EventSourceAdded -= new EventSourceChangedEventHandler(services_EventSourceAdded);
         services.EventSourceRemoved -= new EventSourceChangedEventHandler(services_EventSourceRemoved);
      }

      internal ApplicationServices.Document Document
      {
         get { return m_docData.Document; }
      }

      /// <summary>
      /// True while an event is on its way to the recorder.
      /// </summary>
      internal bool IsDispatching
      {
         get { return m_dispatching > 0; }
      }

      /// <summary>
      /// True while the drawing is the current one and its recorder records.
      /// </summary>
      internal bool IsRecording
      {
         get { return m_docData.MacroRecorder.IsRecording && m_docData.Document == Util.curDoc(); }
      }

      private void AddSource(Type type)
      {
         EventSource source = (EventSource)Activator.CreateInstance(type, true);
         source.Manager = this;
         m_sources.Add(source);
         if (m_enabled)
            source.EnableLowLevelMonitor();
      }

      private void services_EventSourceAdded(object sender, EventSourceEventArgs e)
      {
         AddSource(e.EventSourceType);
      }

      private void services_EventSourceRemoved(object sender, EventSourceEventArgs e)
      {
         foreach (EventSource source in m_sources.Where(s => s.GetType() == e.EventSourceType).ToList())
         {
            if (m_enabled)
               source.DisableLowLevelMonitor();
            m_sources.Remove(source);
         }
      }

      public void EnableMonitors()
      {
         if (m_enabled)
            return;
         m_enabled = true;
         foreach (EventSource source in m_sources)
            source.EnableLowLevelMonitor();
      }

      public void DisableMonitors()
      {
         if (!m_enabled)
            return;
         m_enabled = false;
         foreach (EventSource source in m_sources)
            source.DisableLowLevelMonitor();
         // A stopped recording leaves no tool-palette node waiting for the next one.
         EventSource.TakeDelayedToolPaletteNode();
      }

      /// <summary>
      /// Hands an event to the recorder unless another source removes it. After the end that
      /// brings the recorder back to the macro, a delayed tool-palette node is put in front of the
      /// node it started.
      /// </summary>
      internal void Dispatch(EventData data)
      {
         List<EventData> events = new List<EventData> { data };
         m_dispatching++;
         try
         {
            foreach (EventSource source in m_sources.ToList())
               if (source != data.Sender && source.PeekEvent(events) == PeekEventStatus.EventRemoved)
                  return;

            switch (data.EventType)
            {
               case RecordEventType.EventStart:
                  RecordStart?.Invoke(data.Sender, data.Args);
                  break;
               case RecordEventType.EventEnd:
                  RecordEnd?.Invoke(data.Sender, data.Args);
                  break;
               default:
                  RecordItem?.Invoke(data.Sender, data.Args);
                  break;
            }
         }
         finally
         {
            m_dispatching--;
         }

         INode macro = m_docData.MacroRecorder.ActiveNode;
         if (data.EventType == RecordEventType.EventEnd && EventSource.HasDelayedEvents && macro is IMacroNode && macro.Children.Count > 0)
         {
            ToolPaletteItemNode tool = EventSource.TakeDelayedToolPaletteNode();
            macro.Children.Insert(macro.Children.Count - 1, tool);
         }
      }
   }
}
