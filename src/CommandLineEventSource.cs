/*
 * Subscribes to a command-line monitor's command start, end and cancel events and turns them into
 * record events for the recorder. A start fires an optional pickfirst item, then opens a command
 * node and pushes its event args on a stack. An end or a cancel pops the most recent start and
 * fires its end.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records the commands and LISP commands started on the command line, each as a node that
   /// holds its input; a command started with a pickfirst selection is preceded by that selection.
   /// </summary>
   internal class CommandLineEventSource : MacroCommandInputEventSource
   {
      /// <summary>
      /// Open command starts. A command started inside another is closed before the outer one, and
      /// an end that finds the stack empty is ignored.
      /// </summary>
      private Stack<RecordEventArgs> m_commands = new Stack<RecordEventArgs>();

      public CommandLineEventSource()
      {
      }

      protected override void Attach(CommandLineMonitor monitor, bool attach)
      {
         if (attach)
         {
            monitor.CommandWillStart += new CommandEventHandler(m_monitor_CommandWillStart);
            monitor.CommandEnded += new CommandEventHandler(m_monitor_CommandEnded);
            // A cancelled command closes its node exactly as one that ended.
            monitor.CommandCancelled += new CommandEventHandler(m_monitor_CommandEnded);
         }
         else
         {
            monitor.CommandWillStart -= new CommandEventHandler(m_monitor_CommandWillStart);
            monitor.CommandEnded -= new CommandEventHandler(m_monitor_CommandEnded);
            monitor.CommandCancelled -= new CommandEventHandler(m_monitor_CommandEnded);
            // Drops open starts so that a later attach cannot pair its ends with them.
            m_commands.Clear();
         }
      }

      private void m_monitor_CommandWillStart(object sender, CommandEventArgs e)
      {
         if (!IsDesirableEvent())
            return;

         SelectionSet implied = Util.GetImplied();
         // Only a non-empty implied selection is recorded.
         if (implied != null && implied.Count > 0)
         {
            PickFirstNode pickfirst = new PickFirstNode();
            pickfirst.Initialize();
            pickfirst.SetInferredSelection(implied.GetObjectIds());
            pickfirst.RecordedValidSelection = true;
            // Fired before the command's start event.
            FireRecordItem(new RecordEventArgs { Node = pickfirst });
         }

         CommandNode node = e.IsLisp
            ? new LispCommandNode(e.GlobalCommandName, 0, e.Flags)
            : new CommandNode(e.GlobalCommandName, 0, e.Flags);
         RecordEventArgs args = new RecordEventArgs { Node = node };
         m_commands.Push(args);
         FireRecordStart(args);
      }

      private void m_monitor_CommandEnded(object sender, CommandEventArgs e)
      {
         if (!IsDesirableEvent() || m_commands.Count == 0)
            return;
         FireRecordEnd(m_commands.Pop());
      }
   }
}
