/*
 * Builds a macro's node tree during recording by listening to start, end and item events from the
 * document's event sources. A list works as a stack of open nodes with the root at the bottom:
 * each accepted start event adds its node as a child of the top node and pushes it, and the
 * matching end event takes it off. A skip counter swallows events for commands that must not be
 * recorded, along with everything nested inside them, but property palette and inspector nodes are
 * never skipped. A nested keeper sets DYNMODE negative while a dynamic command records and puts it
 * back when recording stops.
 */
using System;
using System.Collections.Generic;

using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Internal = Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
   #region Recorder

   internal class Recorder : IRecorder
   {
      /// <summary>
      /// Stack of open nodes: index 0 holds the root and the last element is ActiveNode.
      /// </summary>
      private System.Collections.Generic.List<INode> m_nodesList = new System.Collections.Generic.List<INode>();
      private System.Boolean m_recording;
      private DocumentData m_docData;
      private INode m_rootNode;
      private Boolean m_pauseNextRecordedNode;
      /// <summary>
      /// Depth of skipped nesting: each skipped start adds one and each end not from a property
      /// node removes one. A skipped command start makes it 1, a prompt start inside it makes 2,
      /// the prompt's end brings it to 1 and the command's end to 0.
      /// </summary>
      private Int32 m_skipNodeCount = 0;
      /// <summary>
      /// Handle of the last drawing entity when recording started; it is reset to 0 on stop.
      /// </summary>
      private DatabaseServices.Handle m_lastEntity;
      private DYNMODEKeeper m_DYNMODEKeeper;

      internal Recorder(DocumentData docData)
      {
         m_docData = docData;
         m_rootNode = null;
         m_DYNMODEKeeper = new DYNMODEKeeper();
      }

      #region IRecorder implementation

      public event RecorderStateChangedEventHandler RecorderStateChanged;

      protected virtual void FireRecorderStateChanged()
      {
         // Listeners are not told while reselection is active.
         if (RecorderStateChanged != null && !Commands.IsReselectionActive)
            RecorderStateChanged(this, new System.EventArgs());
      }

      public System.Boolean IsRecording
      {
         get
         {
            return m_recording;
         }
      }

      public DatabaseServices.Handle LastEntity
      {
         get
         {
            return m_lastEntity;
         }
      }

      protected void SetupEventHandlers(System.Boolean add)
      {
         // Fresh delegates are built on each call; removal still works because delegates for the
         // same method on the same object compare equal.
         RecordEventHandler startDelegate =
            new RecordEventHandler(esource_RecordStart);
         RecordEventHandler endDelegate =
            new RecordEventHandler(esource_RecordEnd);
         RecordEventHandler itemDelegate =
            new RecordEventHandler(esource_RecordItem);

         // don't really need a delegate for item, 
         // but lets set it up just in case

         if (add)
         {
            m_docData.EventSourceManager.RecordStart += startDelegate;
            m_docData.EventSourceManager.RecordEnd += endDelegate;
            m_docData.EventSourceManager.RecordItem += itemDelegate;
         }
         else
         {
            m_docData.EventSourceManager.RecordStart -= startDelegate;
            m_docData.EventSourceManager.RecordEnd -= endDelegate;
            m_docData.EventSourceManager.RecordItem -= itemDelegate;
         }
      }

      public void StartRecording(INode rootNode)
      {
         // A running recording keeps its root.
         if (m_recording)
            throw new System.InvalidOperationException("Already recording");
         // The root is cleared again when starting fails, so a failed start leaves no root behind.
         m_rootNode = rootNode;
         try
         {
            StartRecording();
         }
         catch (System.Exception e)
         {
            m_rootNode = null;
            throw e;
         }
      }
      public void StartRecording()
      {
         // Recording refuses to start while the service flags include DisableAll.
         if ((RecorderServices.Instance().RecorderFlags & RecorderFlags.DisableAll) > 0)
            throw new System.InvalidOperationException("Recording is disabled");

         // The skip counter is reset only once a running recording is ruled out.
         if (m_recording)
            throw new System.InvalidOperationException("Already recording");
         m_skipNodeCount = 0;
         if (m_rootNode == null)
            throw new System.NullReferenceException("No root node");

         try
         {
            // The root is pushed first so every recorded node ends up below it.
            m_nodesList.Clear();
            m_nodesList.Add(m_rootNode);
            SetupEventHandlers(true);

            m_recording = true;
            m_lastEntity = Internal.Utils.EntLast().Handle;
            // Marks the recorder as recording in the system variable; StopRecording sets it back
            // to off.
            ApplicationServices.Core.Application.SetSystemVariable("*ACTRECORDSTATE",
               (int)sysvar.RecordState.Record);
            FireRecorderStateChanged();
         }
         catch (System.Exception e)
         {
            // Undoes any partial setup, including the handlers and the system variable, before the
            // exception is rethrown.
            StopRecording();
            throw e;
         }
      }

      public void StopRecording()
      {
         //check DYNMODE first, we need set it back.
         if (m_DYNMODEKeeper.Flag == DYNMODEKeeper.Status.NeedRestore)
            m_DYNMODEKeeper.Restore();

         // Handlers are detached before the state below is reset, and any pending pause request is
         // dropped.
         SetupEventHandlers(false);
         m_nodesList.Clear();
         m_skipNodeCount = 0;
         m_pauseNextRecordedNode = false;
         m_recording = false;
         m_lastEntity = new DatabaseServices.Handle(0);
         ApplicationServices.Core.Application.SetSystemVariable("*ACTRECORDSTATE",
            (int)sysvar.RecordState.Off);
         FireRecorderStateChanged();
      }

      private Boolean IsCoreCommandNode(INode node)
      {
         ICommandNode commandNode = node as ICommandNode;
         if (commandNode == null)
            return false;
         // An empty global command name counts as not core.
         return (commandNode.CommandNameGlobal.Length > 0)
            && Internal.Utils.IsCoreCommand(commandNode.CommandNameGlobal);
      }

      private void esource_RecordStart(object sender, RecordEventArgs ea)
      {
         INode node = ea.Node;
         if (node == null)
            throw new System.ArgumentException("RecordEventArgs.Node");

         // A pause request goes to the incoming node, except that an active select-objects or
         // get-distance node is paused instead. The request is cleared only when a pausable node
         // was found; otherwise it waits for a later node.
         if (PauseNextRecordedNode)
         {
            IPausable pausable = node as IPausable;
            INode pausableNode = node;

            if (ActiveNode is ISelectObjectsNode || ActiveNode is IGetDistanceNode)
            {
               pausable = ActiveNode as IPausable;
               pausableNode = ActiveNode;
            }

            if (pausable != null)
            {
               pausable.Paused = true;

               // due to bug 60846, we need to set additional flags on this node to get the playback selection to
               // work well.
               ISelectObjectsNode selectObjectNode = pausableNode as ISelectObjectsNode;
               // The paused selection node neither keeps an inferred selection nor takes the
               // pickfirst set at playback.
               if (selectObjectNode != null)
               {
                  // we don't want to store the selection
                  selectObjectNode.UseInferredSelection = false;

                  // we don't really need to turn this off since it will be going into pause mode, but lets make this node behave as expected
                  selectObjectNode.UsePlaybackPickfirst = false;
               }

               PauseNextRecordedNode = false;
            }
         }

         // Property palette and inspector nodes bypass every check below and are always added,
         // even inside a skipped command.
         if (!IsCurrentNodeFromOPMChange(node))
         {
            // Inside a skipped node, nested starts only deepen the skip count so that their ends
            // can be matched.
            if (m_skipNodeCount > 0)
            {
               ++m_skipNodeCount;
               return;
            }

            if (Internal.Utils.IsInCommandStack(Runtime.CommandFlags.NoActionRecording)) // 60896
            {
               ++m_skipNodeCount;
               return;
            }

            // 2100332 ensure core commands are recorded when the session macro command is active.
            if (Internal.Utils.IsInCommandStack(Runtime.CommandFlags.Session) && !IsCoreCommandNode(node) &&
               !(ea.Node is ISessionNode) && !(ActiveNode is ISessionNode) &&
               Util.FindParentNode<ISessionNode>(ActiveNode) == null)
            {
               ++m_skipNodeCount;
               return;
            }

            // Command nodes carry their own extended flags; other nodes take the flags of the
            // command in progress.
            ExtendedCommandFlags extFlags;
            if (node is ICommandNode)
               extFlags = (node as ICommandNode).ExtendedCommandFlags;
            else
               extFlags = CommandStateProvider.GetExtendedCommandFlags(Util.curDoc().CommandInProgress);

            short val = (short)ApplicationServices.Core.Application.GetSystemVariable("DYNMODE");
            // A dynamic command with DYNMODE above zero asks the user what to do: either the
            // command is skipped, or DYNMODE is overridden to a negative value while it records.
            if ((extFlags & ExtendedCommandFlags.Dynamic) > 0 && (val > 0))
            {
               if (RecorderServices.Instance().TaskDialogUtilities.CommandNotRecordedOnDYNMODE(
                  true) == TaskDialogUtil.CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording)
               {
                  m_skipNodeCount++;
                  return;
               }
               else
                  m_DYNMODEKeeper.Override();
            }
         }
         // The node becomes a child of the current top node, and then the new top.
         AddNodeToTopItem(node);
         m_nodesList.Add(node);
      }

      private void esource_RecordEnd(object sender, RecordEventArgs ea)
      {
         // remove the node we are ending if this is the correct node
         if (m_skipNodeCount > 0 && !IsCurrentNodeFromOPMChange(ea.Node))
         {
            m_skipNodeCount--;
            return;
         }

         // With only the root left there is nothing to end, so the root is never popped.
         if (m_nodesList.Count > 1)
         {
            // An end for a node not found in the list is ignored, and the DYNMODE check below is
            // skipped too.
            if (!Util.RemoveNodeFromList(m_nodesList, ea.Node))
               return;
            else if (ea.RemoveNode && Internal.DebugUtil.Verify(ea.Node != null))
            {
               INode node = ea.Node;
               if (node.Parent != null)
                  node.Parent.Children.Remove(node);
            }
            else
            {
               // if the node exited is visible, is of get input type, indicates <enter> and has a default value
               // that should be returned with the ending event. We should ask the user if they don't want the
               // hard coded value used.
               IGetInputNode gin = ea.Node as IGetInputNode;
               // A visible get-input node that was ended by Enter and has a default value prompts
               // the user; choosing the default converts the node so playback uses that default.
               if (gin != null && gin.Visible && gin.IsEnter && gin.DefaultValue != null)
               {
                  CommandNode cn = Util.FindParentNode<CommandNode>(gin);
                  if (Internal.DebugUtil.Verify(cn != null) &&
                     RecorderServices.Instance().TaskDialogUtilities.ValueNotRecorded(true,
                     cn.CommandNameDisplay, gin.Prompt, gin.DefaultValueDisplay) ==
                        TaskDialogUtil.ChooseValue.DefaultValue)
                  {
                     gin.ConvertToDefaultValueNode();
                  }
               }
            }

            // Checks whether DYNMODE was changed after the override; if it was, the value is no
            // longer restored.
            if (m_DYNMODEKeeper.Flag == DYNMODEKeeper.Status.NeedRestore)
               m_DYNMODEKeeper.CheckNeedRestore();
         }
      }

      private void esource_RecordItem(object sender, RecordEventArgs ea)
      {
         // An item is a leaf: it starts and ends at once, so it is added under the top node and
         // popped again.
         esource_RecordStart(sender, ea);
         esource_RecordEnd(sender, ea);
      }

      private void AddNodeToTopItem(INode node)
      {
         if (node == null)
            throw new System.NullReferenceException("null node parameter");

         INode parent = null;
         // Requires a non-empty stack; with an empty one the parent stays null and adding the
         // child throws.
         int index = m_nodesList.Count - 1;
         if (Internal.DebugUtil.Verify(index >= 0))
            parent = m_nodesList[index];
         parent.Children.Add(node);
      }

      private System.Boolean IsCurrentNodeFromOPMChange(INode node)
      {
         return node is IPropertyPaletteNode || node is IPropertyInspectorNode;
      }

      public INode RootNode
      {
         get
         {
            return m_rootNode;
         }
      }

      public INode ActiveNode
      {
         get
         {
            if (m_nodesList.Count == 0)
               return null;
            return m_nodesList[m_nodesList.Count - 1];
         }
      }

      public System.Boolean PauseNextRecordedNode
      {
         get
         {
            return m_pauseNextRecordedNode;
         }

         set
         {
            // Settable only while recording; StopRecording clears the field directly.
            if (!IsRecording)
               throw new System.InvalidOperationException("PauseNextRecordedNode - " +
                  "Not currnetly recording");
            m_pauseNextRecordedNode = value;
         }
      }
      #endregion IRecorder implementation

      /// <summary>
      /// Tracks whether DYNMODE was overridden for recording and whether it should be put back. The
      /// base is built for DYNMODE with the value from Util.GetNegativeDynmode.
      /// </summary>
      private class DYNMODEKeeper : SysvarState
      {
         [Flags]
         internal enum Status
         {
            NotSet = 0x00,
            NeedRestore = 0x01,
            ChangeOverride = 0x02,
            UnChangedNoRecording = 0x03,
         }

         private Status m_Status;
         public DYNMODEKeeper()
            : base("DYNMODE", Util.GetNegativeDynmode(), false)
         {
            m_Status = Status.NotSet;
         }

         internal Status Flag
         {
            get
            {
               return m_Status;
            }
            set
            {
               m_Status = value;
            }
         }
         internal void CheckNeedRestore()
         {
            // A current value that differs from the Playback slot means DYNMODE changed since
            // Override; the status moves to ChangeOverride so Restore leaves it alone.
            if (Flag == Status.NeedRestore &&
                HasChanged(StateFlag.Current, StateFlag.Playback))
            {
               Flag = Status.ChangeOverride;
            }
         }

         /// <summary>
         /// Change the value of DYNMODE for record without dynamic input prompt.
         /// </summary>
         internal void Override()
         {
            // Reads into the Recording slot before the change and into the Playback slot after it,
            // so the two slots bracket the override; an override value of 3 sets DYNMODE to -3.
            GetAt(StateFlag.Recording);
            //set DYNMODE negative value for non-command input
            Set((short)(-(short)m_overrideValue));
            //get for set back
            GetAt(StateFlag.Playback);
            m_Status = Status.NeedRestore;
         }

         internal void Restore()
         {
            if (Flag == Status.NeedRestore)
            {
               // Writes back the value read into the Recording slot before the override.
               SetAs(StateFlag.Recording);
               m_Status = Status.NotSet;
            }
         }
      }//class DYNMODEKeeper

   }

   #endregion Reorder
}
