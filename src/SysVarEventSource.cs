using Autodesk.AutoCAD.ApplicationServices;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records the system variables the user changes; changes the recorder makes itself, while it
   /// handles an event or as its own *ACTRECORDSTATE, are not his.
   /// </summary>
   internal class SysVarEventSource : EventSource
   {
      private bool m_attached;

      public SysVarEventSource()
      {
      }

      private void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
      {
         if (!IsDesirableEvent() || Manager.IsDispatching || e.Name == "*ACTRECORDSTATE")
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
