using System;

using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// What the recorder keeps for one drawing: its event sources and its recorder.
   /// </summary>
   internal class DocumentData : IDocumentData
   {
      private RecorderServices m_services;
      private Document m_doc;
      private EventSourceManager m_eventSourceManager;
      private Recorder m_recorder;

      public DocumentData(RecorderServices services, Document doc)
      {
         m_services = services;
         m_doc = doc;
         m_eventSourceManager = new EventSourceManager(this, services);
         m_recorder = new Recorder(this);
         m_recorder.RecorderStateChanged += new RecorderStateChangedEventHandler(m_recorder_RecorderStateChanged);
      }

      public IRecorder MacroRecorder
      {
         get { return m_recorder; }
      }

      public EventSourceManager EventSourceManager
      {
         get { return m_eventSourceManager; }
      }

      public Document Document
      {
         get { return m_doc; }
      }

      /// <summary>
      /// A recording that starts under a macro takes the macro's settings first; the sources'
      /// monitors listen while the recorder records.
      /// </summary>
      private void m_recorder_RecorderStateChanged(object sender, EventArgs e)
      {
         if (m_recorder.IsRecording)
         {
            (m_recorder.RootNode as MacroNode)?.StartRecording();
            m_eventSourceManager.EnableMonitors();
         }
         else
            m_eventSourceManager.DisableMonitors();
         m_services.FireRecorderStateChanged(sender);
      }

      public void cleanup()
      {
         if (m_recorder.IsRecording)
            m_recorder.StopRecording();
         m_eventSourceManager.DisableMonitors();
         m_eventSourceManager.Detach(m_services);
         m_recorder.RecorderStateChanged -= new RecorderStateChangedEventHandler(m_recorder_RecorderStateChanged);
      }
   }
}
