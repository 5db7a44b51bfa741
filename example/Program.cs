// The host program: it opens a drawing in the host stand-in, loads the plug-in as the host
// would, and then acts as the recorder panel and the user: it records a LINE command and a change
// of a system variable, saves the macro, loads it back and plays it.
using System;
using System.IO;
using System.Text.Json.Nodes;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

class Program
{
    static int Main(string[] args)
    {
        string macroPath = Path.GetFullPath(args.Length > 0 ? args[0] : "Example.actm");
        string plugin = Path.Combine(AppContext.BaseDirectory, "AcMr.dll");

        Document doc = AcApp.DocumentManager.Add("Drawing1.dwg");
        AcApp.SetSystemVariable("ACTRECPATH", Path.GetDirectoryName(macroPath));
        ExtensionLoader.Load(plugin);

        IRecorderServices services = RecorderServices.Instance();
        Console.WriteLine("Macros found:");
        foreach (MacroProxy proxy in services.Macros.Proxies)
            Console.WriteLine("  " + proxy.Name + " " + proxy.Path);

        // The recorder panel starts a recording; the user draws a line and sets a variable.
        IRecorder recorder = services.GetDocumentData().MacroRecorder;
        MacroNode macro = new MacroNode(Path.GetFileNameWithoutExtension(macroPath));
        recorder.StartRecording(macro);
        Editor ed = doc.Editor;
        CommandLineMonitor monitor = CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc);
        ed.CommandAsync("_LINE");
        foreach (Point3d point in new[] { new Point3d(0, 0, 0), new Point3d(10, 5, 0) })
        {
            ed.CommandAsync(point.X + "," + point.Y + "," + point.Z);
            monitor.RaiseGetInputEnded(new GetInputEventArgs(InputType.Point, "Specify point:", point, PromptStatus.OK));
        }
        monitor.RaiseGetInputEnded(new GetInputEventArgs(InputType.Point, "Specify next point:", null, PromptStatus.None));
        ed.CommandAsync("");
        AcApp.SetSystemVariable("FILLETRAD", 2.5);
        recorder.StopRecording();

        File.WriteAllText(macroPath, macro.ToJsonNode().ToJsonString());
        Console.WriteLine("Saved " + macroPath);
        MacroNode loaded = new MacroNode();
        loaded.FromJsonNode(JsonNode.Parse(File.ReadAllText(macroPath)));

        AcApp.SetSystemVariable("FILLETRAD", 0.0);
        int start = ed.CommandLine.Count;
        InvokeStatus status = loaded.InvokeAsync().GetAwaiter().GetResult();
        Console.WriteLine("Playback: " + status + ", FILLETRAD " + AcApp.GetSystemVariable("FILLETRAD"));
        Console.WriteLine("The command line received:");
        foreach (object item in ed.CommandLine.GetRange(start, ed.CommandLine.Count - start))
            Console.WriteLine("  " + (item == null ? "<cancel>" : "\"" + item.ToString().Replace("\n", "\\n") + "\""));

        ExtensionLoader.Unload(plugin);
        Console.WriteLine("Plug-in unloaded.");
        return status == InvokeStatus.OK ? 0 : 1;
    }
}
