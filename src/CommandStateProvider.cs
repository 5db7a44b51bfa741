using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The recorder's settings for single commands.
   /// </summary>
   internal class CommandStateProvider
   {
      /// <summary>
      /// The flags set for the command in the plug-in's settings, under
      /// Applications\AcMr\Commands\NAME of the product's machine key; None when there are none.
      /// </summary>
      public static ExtendedCommandFlags GetExtendedCommandFlags(string commandName)
      {
         if (string.IsNullOrEmpty(commandName))
            return ExtendedCommandFlags.None;
         string root = HostApplicationServices.Current.MachineRegistryProductRootKey;
         int colon = root.LastIndexOf(':');
         if (colon > 0)
            root = root.Substring(0, colon);
         using (RegistryKey key = Registry.LocalMachine.OpenSubKey(root + "\\Applications\\AcMr\\Commands\\" + commandName.ToUpperInvariant()))
         {
            object value = key?.GetValue("ExtendedCommandFlags");
            return value == null ? ExtendedCommandFlags.None : (ExtendedCommandFlags)Convert.ToInt32(value);
         }
      }
   }
}
