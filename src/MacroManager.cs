using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A macro file known by its name.
   /// </summary>
   public class MacroProxy
   {
      public MacroProxy(string name, string path)
      {
         Name = name;
         Path = path;
      }

      public string Name { get; }
      public string Path { get; }
   }

   /// <summary>
   /// Keeps the list of macro files found in the search folders, and saves it in the user's
   /// settings.
   /// </summary>
   internal class MacroManager : IMacroManager
   {
      public enum MacroSearchFlag
      {
         eFromSearchPaths,
      }

      private RecorderServices m_services;
      private List<MacroProxy> m_proxies = new List<MacroProxy>();

      public MacroManager(RecorderServices services)
      {
         m_services = services;
      }

      public IList<MacroProxy> Proxies
      {
         get { return m_proxies; }
      }

      /// <summary>
      /// Lists the macro files of the folders that ACTRECPATH and then ACTPATH name; of two
      /// files with one name the first found is kept.
      /// </summary>
      public void HarvestMacros(MacroSearchFlag flag)
      {
         m_proxies.Clear();
         foreach (string variable in new string[] { "ACTRECPATH", "ACTPATH" })
         {
            string folders = AcApp.GetSystemVariable(variable) as string ?? "";
            foreach (string folder in folders.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
               if (!Directory.Exists(folder))
                  continue;
               foreach (string file in Directory.GetFiles(folder, "*.actm").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
               {
                  string name = System.IO.Path.GetFileNameWithoutExtension(file);
                  if (!m_proxies.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                     m_proxies.Add(new MacroProxy(name, file));
               }
            }
         }
      }

      /// <summary>
      /// Writes the list under the user's settings, replacing the one saved before.
      /// </summary>
      public void UpdateRegistry()
      {
         string path = HostApplicationServices.Current.UserRegistryProductRootKey + "\\Applications\\AcMr\\Macros";
         Registry.CurrentUser.DeleteSubKeyTree(path);
         using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
         {
            foreach (MacroProxy proxy in m_proxies)
               key.SetValue(proxy.Name, proxy.Path);
         }
      }
   }
}
