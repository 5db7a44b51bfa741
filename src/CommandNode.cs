using System;
using System.Threading.Tasks;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A command with its recorded input as children. Playback starts the command and plays the
   /// input back; a paused command is left to the user until it ends.
   /// </summary>
   public class CommandNode : CommonNode, ICommandNode
   {
      protected object m_data;
      protected bool m_isTransparent;
      private int m_version;
      private CommandFlags m_flags;
      private ExtendedCommandFlags m_extendedFlags;

      public CommandNode()
      {
      }

      public CommandNode(string commandName, int version, CommandFlags flags)
      {
         m_data = commandName;
         m_version = version;
         m_flags = flags;
         m_extendedFlags = CommandStateProvider.GetExtendedCommandFlags(commandName);
         // Started while another command runs.
         m_isTransparent = !String.IsNullOrEmpty(Util.CurrentCommand());
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_data", ref m_data, bSave);
         BagExchangeDataHelper("m_isTransparent", ref m_isTransparent, bSave);
         BagExchangeDataHelper("m_version", ref m_version, bSave);
         BagExchangeDataHelper("m_flags", ref m_flags, bSave);
         BagExchangeDataHelper("m_extendedFlags", ref m_extendedFlags, bSave);
      }

      public object Data
      {
         get { return m_data; }
      }

      public virtual string CommandNameLocal
      {
         get { return m_data as string ?? ""; }
      }

      public virtual string CommandNameGlobal
      {
         get { return m_data as string ?? ""; }
      }

      public virtual string CommandNameDisplay
      {
         get { return CommandNameLocal; }
      }

      public int CommandVersion
      {
         get { return m_version; }
      }

      public CommandFlags CommandFlags
      {
         get { return m_flags; }
      }

      public ExtendedCommandFlags ExtendedCommandFlags
      {
         get { return m_extendedFlags; }
      }

      public bool PlaybackInput
      {
         get { return !Paused; }
      }

      /// <summary>
      /// Starts the command by its global name; a transparent one is started inside the current
      /// command.
      /// </summary>
      public virtual async Task<PromptStatus> StartCommandAsync(string cmd)
      {
         return await CmdUtil.RunCommandAsync((m_isTransparent ? "'_." : "_.") + cmd);
      }

      protected override async Task<InvokeStatus> InvokeAsyncImp()
      {
         InvokeStatus status = CheckCanInvoke();
         if (status != InvokeStatus.OK)
            return status;
         string name = CommandNameGlobal;
         if (await StartCommandAsync(name) == PromptStatus.Cancel)
            return InvokeStatus.Cancel;
         if (!Paused)
         {
            // An input that was skipped (Continue) ends the command as a success.
            status = await InvokeChildrenAsync();
            return status == InvokeStatus.Continue ? InvokeStatus.OK : status;
         }
         return await CmdUtil.PauseWhileCommandIsInProgressAsync(this, name) == PromptStatus.OK ? InvokeStatus.OK : InvokeStatus.Cancel;
      }
   }
}
