/*
 * Holds the single shared service object of the macro recorder, created on the first call to
 * Instance. It keeps a list of event source types and raises EventSourceAdded or
 * EventSourceRemoved as that list changes. It also maps each open drawing to its DocumentData,
 * kept in step with the document manager's created, became-current and to-be-destroyed events. The
 * object owns the macro manager, the recorder flags and the task dialog helper, and passes on
 * several events through its Fire methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using Runtime = Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
   #region RecorderServices

   public class RecorderServices : IRecorderServices
   {
      private static RecorderServices m_this;
      /// <summary>
      /// One DocumentData per document; entries are added on document events or on demand by
      /// GetDocumentData, and removed just before a document is destroyed.
      /// </summary>
      private System.Collections.Generic.Dictionary<ApplicationServices.Document, DocumentData> m_docs =
         new System.Collections.Generic.Dictionary<ApplicationServices.Document, DocumentData>();
      private ListWithEvents<System.Type> m_eventSourceTypes = new ListWithEvents<System.Type>();
      private MacroManager m_macros;
      private RecorderFlags m_flags;
      private TaskDialogUtil m_taskDialogUtil;

      private RecorderServices()
      {
      }

      private void Initialize()
      {
         // The list handlers are attached before the sources are added, so each Add below raises
         // EventSourceAdded.
         m_eventSourceTypes.ItemAdded +=
            new CollectionEventHandler<System.Type>(m_eventSourceTypes_ItemAdded);
         m_eventSourceTypes.ItemRemoved +=
            new CollectionEventHandler<System.Type>(m_eventSourceTypes_ItemRemoved);

         // populate our list of event sources
         m_eventSourceTypes.Add(typeof(CommandLineEventSource));
         m_eventSourceTypes.Add(typeof(OPMObjectFilterEventSource));
         m_eventSourceTypes.Add(typeof(PropertyInspectorEventSource));
         m_eventSourceTypes.Add(typeof(ModalDialogEventSource));
         m_eventSourceTypes.Add(typeof(InPlaceEditEventSource));
         m_eventSourceTypes.Add(typeof(ViewChangeEventSource));
         m_eventSourceTypes.Add(typeof(CommandLineInputEventSource));
         m_eventSourceTypes.Add(typeof(ToolPaletteItemEventSource));
         m_eventSourceTypes.Add(typeof(SysVarEventSource));
         m_eventSourceTypes.Add(typeof(UcsEventSource));
         m_eventSourceTypes.Add(typeof(LayoutEventSource));

         ApplicationServices.Core.Application.DocumentManager.DocumentBecameCurrent +=
            new ApplicationServices.DocumentCollectionEventHandler(documentBecameCurrent);
         ApplicationServices.Core.Application.DocumentManager.DocumentCreated +=
            new ApplicationServices.DocumentCollectionEventHandler(documentCreated);
         ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed +=
            new ApplicationServices.DocumentCollectionEventHandler(documentToBeDestroyed);

         m_taskDialogUtil = new TaskDialogUtil();

         m_macros = new MacroManager(this);
         m_flags = RecorderFlags.EnableAll;

         // Harvesting runs last, once the rest of the service is set up.
         m_macros.HarvestMacros(MacroManager.MacroSearchFlag.eFromSearchPaths);
      }

      internal void CleanUp()
      {
         // Detaching with new delegates works because delegates for the same method on the same
         // object compare equal.
         m_eventSourceTypes.ItemAdded -=
            new CollectionEventHandler<System.Type>(m_eventSourceTypes_ItemAdded);
         m_eventSourceTypes.ItemRemoved -=
            new CollectionEventHandler<System.Type>(m_eventSourceTypes_ItemRemoved);
         ApplicationServices.Core.Application.DocumentManager.DocumentBecameCurrent -=
            new ApplicationServices.DocumentCollectionEventHandler(documentBecameCurrent);
         ApplicationServices.Core.Application.DocumentManager.DocumentCreated -=
            new ApplicationServices.DocumentCollectionEventHandler(documentCreated);
         ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed -=
            new ApplicationServices.DocumentCollectionEventHandler(documentToBeDestroyed);

         // save out our favorite macros
         m_macros.UpdateRegistry();
      }

      private void documentBecameCurrent(object sender, ApplicationServices.DocumentCollectionEventArgs e)
      {
         ApplicationServices.Document doc = e.Document;
         if (doc != null)
         {
            DocumentData docData = null;
            // A document first seen here gets its data created on the spot; listeners then get
            // Switched either way.
            if (m_docs.ContainsKey(doc))
               docData = m_docs[doc];
            else
            {
               docData = new DocumentData(this, doc);
               m_docs.Add(doc, docData);
            }

            if (!Internal.DebugUtil.Verify(docData != null))
               return;

            FireCurrentDocumentChanged(this, new DocumentEventArgs(docData,
               DocumentEventArgs.EventId.Switched));
         }
      }
      private void documentCreated(object sender, ApplicationServices.DocumentCollectionEventArgs e)
      {
         ApplicationServices.Document doc = e.Document;
         if (doc != null)
            if (!m_docs.ContainsKey(doc))
            {
               // Opened is raised only when the document was not already in the map, so a document
               // whose data came earlier from GetDocumentData raises no Opened.
               DocumentData docData = new DocumentData(this, doc);
               m_docs.Add(doc, docData);
               FireCurrentDocumentChanged(this, new DocumentEventArgs(docData,
                  DocumentEventArgs.EventId.Opened));
            }
      }
      private void documentToBeDestroyed(object sender, ApplicationServices.DocumentCollectionEventArgs e)
      {
         ApplicationServices.Document doc = e.Document;
         if (doc != null)
            if (m_docs.ContainsKey(doc))
            {
               // The entry is removed and Closing is raised before cleanup runs, so listeners
               // still see usable data.
               DocumentData docData = m_docs[doc];
               m_docs.Remove(doc);
               if (docData != null)
                  FireCurrentDocumentChanged(this, new DocumentEventArgs(docData,
                     DocumentEventArgs.EventId.Closing));
               docData.cleanup();
            }
      }

      private void m_eventSourceTypes_ItemAdded(object sender, CollectionEventArgs<System.Type> ea)
      {
         FireEventSourceAdded(this, new EventSourceEventArgs(ea.Item));
      }
      private void m_eventSourceTypes_ItemRemoved(object sender, CollectionEventArgs<System.Type> ea)
      {
         FireEventSourceRemoved(this, new EventSourceEventArgs(ea.Item));
      }

      #region IRecorderServices implementation

      public event CurrentDocumentChangedEventHandler CurrentDocumentChanged;
      public event NodeModifiedEventHandler NodeModified;
      public event RecorderStateChangedEventHandler RecorderStateChanged;
      public event EventSourceChangedEventHandler EventSourceAdded;
      public event EventSourceChangedEventHandler EventSourceRemoved;
      public event RecorderFlagsChangedEventHandler RecorderFlagsChanged;

      internal virtual void FireCurrentDocumentChanged(object sender, DocumentEventArgs ea)
      {
         // Listeners always get this service as the sender, unlike NodeModified and the event
         // source events, which pass the caller's sender on.
         if (CurrentDocumentChanged != null)
            CurrentDocumentChanged(this, ea);
      }
      internal virtual void FireNodeModified(object sender, NodeModifiedEventArgs ea)
      {
         if (NodeModified != null)
            NodeModified(sender, ea);
      }
      internal virtual void FireRecorderStateChanged(object recorder)
      {
         if (RecorderStateChanged != null)
            RecorderStateChanged(recorder, new EventArgs());
      }
      internal virtual void FireEventSourceAdded(object sender, EventSourceEventArgs ea)
      {
         if (EventSourceAdded != null)
            EventSourceAdded(sender, ea);
      }
      internal virtual void FireEventSourceRemoved(object sender, EventSourceEventArgs ea)
      {
         if (EventSourceRemoved != null)
            EventSourceRemoved(sender, ea);
      }
      internal virtual void FireRecorderFlagsChanged(object sender, EventArgs ea)
      {
         if (RecorderFlagsChanged != null)
            RecorderFlagsChanged(this, ea);
      }

      public IDocumentData GetDocumentData()
      {
         ApplicationServices.Document doc = Util.curDoc();
         if (doc == null)
            return null;
         return GetDocumentData(doc);
      }

      public IDocumentData GetDocumentData(ApplicationServices.Document doc)
      {
         return GetDocumentData(doc, false);
      }

      /// <summary>
      /// With findExistingOnly set, an unknown document returns null instead of getting new data
      /// created and stored; a null document returns null either way.
      /// </summary>
      public IDocumentData GetDocumentData(ApplicationServices.Document doc, bool findExistingOnly)
      {
         if (!Internal.DebugUtil.Verify(doc != null))
            return null;
         DocumentData docData;
         if (!m_docs.TryGetValue(doc, out docData))
         {
            if (findExistingOnly)
               return null;
            m_docs[doc] = docData = new DocumentData(this, doc);
         }
         return docData;
      }

      public System.Collections.Generic.IList<System.Type> EventSourceTypes
      {
         get
         {
            return m_eventSourceTypes;
         }
      }

      public IMacroManager Macros
      {
         get
         {
            return m_macros;
         }
      }

      public RecorderFlags RecorderFlags
      {
         get
         {
            return m_flags;
         }
         set
         {
            // The change event fires on every assignment, even when the value is unchanged.
            m_flags = value;
            FireRecorderFlagsChanged(this, new System.EventArgs());
         }
      }

      public TaskDialogUtil TaskDialogUtilities
      {
         get
         {
            return m_taskDialogUtil;
         }
      }

      public InvokeStatus HandleError(IErrorHandler errObject,
         bool bfromOPM)
      {
         // bfromOPM is passed through to the error object unchanged.
         if (errObject == null)
            return InvokeStatus.Cancel;

         // Only non-OK severities reach the handler. A null error cancels; an OK severity is no
         // error and playback goes on.
         if (errObject.Severity != InvokeStatus.OK)
            return errObject.HandleIt(bfromOPM);

         return InvokeStatus.OK;
      }
      #endregion IRecorderServices implementation
      #region RecorderServices common access

      //
      // Different service types could follow this design pattern to provide
      // different ways to access services.  Note: service must be loaded if
      // the caller is internal to RecorderServices
      //
      public static IRecorderServices Instance()
      {
         // The extension loader is called on every access, before the singleton check.
         Runtime.ExtensionLoader.Load(null);
         if (m_this == null)
         {
            // m_this is set before Initialize runs, so a call back into Instance during
            // initialization returns this object rather than building a second one.
            m_this = new RecorderServices();
            m_this.Initialize();
         }
         return m_this;
      }
      #endregion RecorderServices common access
   }

   #endregion RecorderServices
}
