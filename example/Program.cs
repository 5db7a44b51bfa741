// The host program: it opens a drawing in the host stand-in, loads the plug-in as the host
// would, and lists the macros the plug-in found.
using System;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;

class Program
{
    static int Main(string[] args)
    {
        string macroPath = Path.GetFullPath(args.Length > 0 ? args[0] : "Example.actm");
        string plugin = Path.Combine(AppContext.BaseDirectory, "AcMr.dll");

        Application.DocumentManager.Add("Drawing1.dwg");
        Application.SetSystemVariable("ACTRECPATH", Path.GetDirectoryName(macroPath));
        ExtensionLoader.Load(plugin);

        IRecorderServices services = RecorderServices.Instance();
        Console.WriteLine("Macros found:");
        foreach (MacroProxy proxy in services.Macros.Proxies)
            Console.WriteLine("  " + proxy.Name + " " + proxy.Path);

        ExtensionLoader.Unload(plugin);
        Console.WriteLine("Plug-in unloaded.");
        return 0;
    }
}
