using System;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using Xunit;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcMr.Tests
{
    /// <summary>
    /// The host session the tests share: the plug-in is loaded once, as the host loads it, after
    /// the macro folders it harvests are set up.
    /// </summary>
    public abstract class HostTest
    {
        public static readonly string PluginPath = typeof(MacroNode).Assembly.Location;
        public static readonly string RecordFolder = Path.Combine(Path.GetTempPath(), "acmr-tests-" + Environment.ProcessId, "rec");
        public static readonly string MacroFolder = Path.Combine(Path.GetTempPath(), "acmr-tests-" + Environment.ProcessId, "act");

        static HostTest()
        {
            Directory.CreateDirectory(RecordFolder);
            Directory.CreateDirectory(MacroFolder);
            File.WriteAllText(Path.Combine(RecordFolder, "Shared.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "Shared.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "Other.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "notes.txt"), "");
            AcApp.SetSystemVariable("ACTRECPATH", RecordFolder);
            AcApp.SetSystemVariable("ACTPATH", MacroFolder + ";" + Path.Combine(MacroFolder, "missing"));
            AcApp.DocumentManager.Add("Drawing1.dwg");
            ExtensionLoader.Load(PluginPath);
        }

        /// <summary>
        /// Each test starts in a new current drawing with the default settings.
        /// </summary>
        protected HostTest()
        {
            AcApp.ResetSystemVariables();
            AcApp.SetSystemVariable("EXPERT", 2);
            Doc = AcApp.DocumentManager.Add("Test.dwg");
        }

        protected Document Doc { get; }

        protected static IRecorderServices Services
        {
            get { return RecorderServices.Instance(); }
        }
    }
}
