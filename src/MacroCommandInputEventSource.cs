/*
 * Holds the command-line monitor of the manager's document while monitoring is on; each derived
 * source chooses through Attach which monitor events it joins and leaves.
 */
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A source that records from the drawing's command-line monitor.
   /// </summary>
   internal abstract class MacroCommandInputEventSource : EventSource
   {
      private CommandLineMonitor m_monitor;

      protected CommandLineMonitor Monitor
      {
         get { return m_monitor; }
      }

      protected abstract void Attach(CommandLineMonitor monitor, bool attach);

      public override void EnableLowLevelMonitor()
      {
         // A non-null monitor means attached, so a second Enable does nothing, and Disable
         // detaches from the very monitor it attached to.
         if (m_monitor != null)
            return;
         m_monitor = CommandLineMonitorServices.Instance().GetCommandLineMonitor(Manager.Document);
         Attach(m_monitor, true);
      }

      public override void DisableLowLevelMonitor()
      {
         if (m_monitor == null)
            return;
         Attach(m_monitor, false);
         m_monitor = null;
      }
   }
}
