using Autodesk.AutoCAD.ApplicationServices;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records the system variables the user changes. The recorder's own changes are not his: those
   /// made while it handles an event, *ACTRECORDSTATE, and DYNMODE, which it turns off and back
   /// for dynamic commands.
   /// </summary>
   internal class SysVarEventSource : EventSource
   {
      private bool m_attached;

      public SysVarEventSource()
      {
      }

      private void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
      {
         if (!IsDesirableEvent() || Manager.IsDispatching || e.Name == "*ACTRECORDSTATE" || e.Name == "DYNMODE")
            return;
         FireRecordItem(new RecordEventArgs { Node = new SysvarNode(e.Name, AcApp.GetSystemVariable(e.Name)) });
      }

      public override void EnableLowLevelMonitor()
      {
         if (m_attached)
            return;
         AcApp.SystemVariableChanged += new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
         m_attached = true;
      }

      public override void DisableLowLevelMonitor()
      {
         AcApp.SystemVariableChanged -= new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
         m_attached = false;
      }
   }
}
