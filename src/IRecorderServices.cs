/*
 * Declares the recorder's services: per-drawing data holding each drawing's recorder, the macro
 * list, the recorder flags, the task-dialog helpers and error handling. Changes reach listeners
 * through the events of IRecorderServices and IRecorder, whose delegates each take a sender and an
 * argument object. Each argument class takes its values in its constructor and only exposes them
 * for reading afterwards.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.MacroRecorder
{
   public interface IRecorderServices
   {
      event CurrentDocumentChangedEventHandler CurrentDocumentChanged;
      event NodeModifiedEventHandler NodeModified;
      event RecorderStateChangedEventHandler RecorderStateChanged;
      event EventSourceChangedEventHandler EventSourceAdded;
      event EventSourceChangedEventHandler EventSourceRemoved;
      event RecorderFlagsChangedEventHandler RecorderFlagsChanged;

      IDocumentData GetDocumentData();
      IDocumentData GetDocumentData(ApplicationServices.Document doc);
      IDocumentData GetDocumentData(ApplicationServices.Document doc, bool findExistingOnly);
      IList<Type> EventSourceTypes { get; }
      IMacroManager Macros { get; }
      RecorderFlags RecorderFlags { get; set; }
      TaskDialogUtil TaskDialogUtilities { get; }
      InvokeStatus HandleError(IErrorHandler errObject, bool bfromOPM);
   }

   /// <summary>
   /// What the recorder keeps for one drawing.
   /// </summary>
   public interface IDocumentData
   {
      IRecorder MacroRecorder { get; }
   }

   public interface IRecorder
   {
      event RecorderStateChangedEventHandler RecorderStateChanged;
      bool IsRecording { get; }
      Handle LastEntity { get; }
      void StartRecording(INode rootNode);
      void StartRecording();
      void StopRecording();
      INode RootNode { get; }
      INode ActiveNode { get; }
      bool PauseNextRecordedNode { get; set; }
   }

   /// <summary>
   /// The list of macros found in the search folders.
   /// </summary>
   public interface IMacroManager
   {
      /// <summary>
      /// MacroManager returns its own list here, which HarvestMacros clears and fills again, so a
      /// reader holding it sees each new harvest.
      /// </summary>
      IList<MacroProxy> Proxies { get; }
   }

   /// <summary>
   /// An error met during playback, and the way to resolve it.
   /// </summary>
   public interface IErrorHandler
   {
      /// <summary>
      /// Both members give an InvokeStatus, so an error and its resolution are reported the way a
      /// playback step reports its result.
      /// </summary>
      InvokeStatus Severity { get; }
      InvokeStatus HandleIt(bool bfromOPM);
   }

   public delegate void RecordEventHandler(object sender, RecordEventArgs e);
   public delegate void RecorderStateChangedEventHandler(object sender, EventArgs e);
   public delegate void CurrentDocumentChangedEventHandler(object sender, DocumentEventArgs e);
   public delegate void NodeModifiedEventHandler(object sender, NodeModifiedEventArgs e);
   public delegate void EventSourceChangedEventHandler(object sender, EventSourceEventArgs e);
   public delegate void RecorderFlagsChangedEventHandler(object sender, EventArgs e);
   /// <summary>
   /// IListEvents raises its added, removed and re-indexed events with this one handler type, told
   /// apart only by the event raised.
   /// </summary>
   public delegate void CollectionEventHandler<T>(object sender, CollectionEventArgs<T> e);

   public class CollectionEventArgs<T> : EventArgs
   {
      public CollectionEventArgs(T item)
      {
         Item = item;
      }

      /// <summary>
      /// The item added, removed or moved.
      /// </summary>
      public T Item { get; }
   }

   public class DocumentEventArgs : EventArgs
   {
      public DocumentEventArgs(IDocumentData docData, EventId id)
      {
         DocumentData = docData;
         // Id tells which of the three document events happened; DocumentData is the recorder data
         // of the drawing concerned.
         Id = id;
      }

      public IDocumentData DocumentData { get; }
      public EventId Id { get; }

      public enum EventId
      {
         Opened,
         Switched,
         Closing,
      }
   }

   public class EventSourceEventArgs : EventArgs
   {
      public EventSourceEventArgs(Type eventSourceType)
      {
         EventSourceType = eventSourceType;
      }

      /// <summary>
      /// The event-source type added to or removed from the list.
      /// </summary>
      public Type EventSourceType { get; }
   }
}
