using System.Collections.Generic;
using System.Threading.Tasks;

using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A node that can be played back and paused.
   /// </summary>
   public abstract class CommonNode : BaseNode, IInvokable, IPausable
   {
      private bool m_paused;

      public virtual bool Paused
      {
         get { return m_paused; }
         set
         {
            if (m_paused == value)
               return;
            m_paused = value;
            FireNodeModified();
         }
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_paused", ref m_paused, bSave);
      }

      /// <summary>
      /// Sets up the node's state and plays it back, between the BeforeInvoked and Invoked
      /// notifications.
      /// </summary>
      public async Task<InvokeStatus> InvokeAsync()
      {
         FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.BeforeInvoked));
         try
         {
            StateSetupImp();
            return await InvokeAsyncImp();
         }
         finally
         {
            FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Invoked));
         }
      }

      protected InvokeStatus CheckCanInvoke()
      {
         return CanInvokeImp ? InvokeStatus.OK : InvokeStatus.Cancel;
      }

      /// <summary>
      /// A node can be played back when there is a current drawing.
      /// </summary>
      protected virtual bool CanInvokeImp
      {
         get { return Util.curDoc() != null; }
      }

      protected virtual async Task<InvokeStatus> InvokeAsyncImp()
      {
         return await InvokeChildrenAsync();
      }

      /// <summary>
      /// Plays the children back in order and stops at the first status other than OK.
      /// </summary>
      protected virtual async Task<InvokeStatus> InvokeChildrenAsync()
      {
         foreach (INode child in new List<INode>(Children))
         {
            IInvokable invokable = child as IInvokable;
            if (invokable == null)
               continue;
            InvokeStatus status = await invokable.InvokeAsync();
            if (status != InvokeStatus.OK)
               return status;
         }
         return InvokeStatus.OK;
      }

      /// <summary>
      /// Lets the user give this node's input himself.
      /// </summary>
      protected virtual async Task<InvokeStatus> InvokeInteractiveAsync()
      {
         return await CmdUtil.PauseForInputAsync(this) == PromptStatus.Cancel ? InvokeStatus.Cancel : InvokeStatus.OK;
      }

      protected virtual void StateSetupImp()
      {
      }

      /// <summary>
      /// Reports an error met during playback and returns how to go on: OK goes on with the next
      /// node, Interact lets the user give the input, anything else stops.
      /// </summary>
      protected InvokeStatus ErrorHandler(ErrorType errType, string message, bool bShowDialog, bool bfromOPM)
      {
         return RecorderServices.Instance().HandleError(new PlaybackError(this, errType, message, bShowDialog), bfromOPM);
      }

      private class PlaybackError : IErrorHandler
      {
         private INode m_node;
         private ErrorType m_errType;
         private string m_message;
         private bool m_bShowDialog;

         public PlaybackError(INode node, ErrorType errType, string message, bool bShowDialog)
         {
            m_node = node;
            m_errType = errType;
            m_message = message;
            m_bShowDialog = bShowDialog;
         }

         public InvokeStatus Severity
         {
            get { return InvokeStatus.Cancel; }
         }

         public InvokeStatus HandleIt(bool bfromOPM)
         {
            if (!string.IsNullOrEmpty(m_message))
               Util.print(m_message);
            MacroNode macro = Util.GetMacroNode(m_node) as MacroNode;
            string macroName = macro != null ? macro.Name : "";
            TaskDialogUtil dialogs = RecorderServices.Instance().TaskDialogUtilities;
            if (m_errType == ErrorType.Skippable)
            {
               return dialogs.PlaybackError(m_bShowDialog, macroName, new List<string> { m_message }, bfromOPM)
                  == TaskDialogUtil.PlaybackErrorChoice.StopPlayback ? InvokeStatus.Cancel : InvokeStatus.OK;
            }
            switch (dialogs.NoObjectsSelected(m_bShowDialog, macroName))
            {
               case TaskDialogUtil.NoObjectsSelectedChoice.SelectAndContinue:
                  return InvokeStatus.Interact;
               case TaskDialogUtil.NoObjectsSelectedChoice.ContinueWithoutSelect:
                  return InvokeStatus.OK;
               default:
                  return InvokeStatus.Cancel;
            }
         }
      }
   }
}
