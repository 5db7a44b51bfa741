using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal.PreviousInput;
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
        /// <summary>
        /// The test assembly already has this assembly loaded, so ExtensionLoader finds it by name
        /// and reuses it instead of loading a second copy whose types would not match the tests'
        /// types.
        /// </summary>
        public static readonly string PluginPath = typeof(MacroNode).Assembly.Location;
        /// <summary>
        /// The folders are named per process, so two test runs at once never share macro files.
        /// </summary>
        public static readonly string RecordFolder = Path.Combine(Path.GetTempPath(), "acmr-tests-" + Environment.ProcessId, "rec");
        public static readonly string MacroFolder = Path.Combine(Path.GetTempPath(), "acmr-tests-" + Environment.ProcessId, "act");

        static HostTest()
        {
            Directory.CreateDirectory(RecordFolder);
            Directory.CreateDirectory(MacroFolder);
            // Shared.actm is in both folders, notes.txt is not an .actm file and the second
            // ACTPATH entry does not exist, so harvesting meets a duplicate name, another kind of
            // file and a missing folder.
            File.WriteAllText(Path.Combine(RecordFolder, "Shared.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "Shared.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "Other.actm"), "{}");
            File.WriteAllText(Path.Combine(MacroFolder, "notes.txt"), "");
            AcApp.SetSystemVariable("ACTRECPATH", RecordFolder);
            AcApp.SetSystemVariable("ACTPATH", MacroFolder + ";" + Path.Combine(MacroFolder, "missing"));
            // A drawing is open before the plug-in initializes.
            AcApp.DocumentManager.Add("Drawing1.dwg");
            ExtensionLoader.Load(PluginPath);
        }

        /// <summary>
        /// Each test starts in a new current drawing with the default settings.
        /// </summary>
        protected HostTest()
        {
            AcApp.ResetSystemVariables();
            // Set after the reset, which would otherwise undo it.
            AcApp.SetSystemVariable("EXPERT", 2);
            Doc = AcApp.DocumentManager.Add("Test.dwg");
        }

        protected Document Doc { get; }

        protected static IRecorderServices Services
        {
            get { return RecorderServices.Instance(); }
        }

        protected static GetInputEventArgs Input(InputType type, object value, bool relative = false)
        {
            // A null value stands for Enter, so it gets the status None.
            return new GetInputEventArgs(type, "Prompt:", value, value == null ? PromptStatus.None : PromptStatus.OK) { IsRelative = relative };
        }

        protected static void Set(object node, string field, object value)
        {
            // GetField with DeclaredOnly sees only the fields of that exact type, so private
            // fields of a base class need this walk. An unknown field throws ArgumentException
            // with the field's name.
            for (Type type = node.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(node, value);
                    return;
                }
            }
            throw new ArgumentException(field);
        }

        /// <summary>
        /// Sets the command's extended flags in its settings key.
        /// </summary>
        protected static void SetCommandFlags(string command, ExtendedCommandFlags flags)
        {
            string root = HostApplicationServices.Current.MachineRegistryProductRootKey.Split(':')[0];
            // The constructor's reset does not touch the registry, so flags set here stay for
            // later tests.
            Registry.LocalMachine.CreateSubKey(root + "\\Applications\\AcMr\\Commands\\" + command).SetValue("ExtendedCommandFlags", (int)flags);
        }

        protected IRecorder Recorder
        {
            get { return Services.GetDocumentData().MacroRecorder; }
        }

        protected CommandLineMonitor Monitor
        {
            get { return CommandLineMonitorServices.Instance().GetCommandLineMonitor(Doc); }
        }

        protected MacroNode Record(Action user)
        {
            MacroNode macro = new MacroNode("Recorded");
            Recorder.StartRecording(macro);
            user();
            Recorder.StopRecording();
            return macro;
        }

        protected void Type(params object[] items)
        {
            Doc.Editor.CommandAsync(items);
        }

        protected void Answer(InputType type, object value)
        {
            Monitor.RaiseGetInputEnded(Input(type, value));
        }

        protected static string[] Kinds(INode node)
        {
            return node.Children.Select(c => c.GetType().Name).ToArray();
        }

        protected static MacroNode Macro(params INode[] children)
        {
            MacroNode macro = new MacroNode("Test");
            foreach (INode child in children)
                macro.Children.Add(child);
            return macro;
        }

        protected static T With<T>(T node, params INode[] children) where T : INode
        {
            foreach (INode child in children)
                node.Children.Add(child);
            return node;
        }

        /// <summary>
        /// Plays the macro back and returns what the command line received meanwhile, messages
        /// left out.
        /// </summary>
        protected List<object> Play(MacroNode macro, InvokeStatus expected = InvokeStatus.OK)
        {
            // The count taken first keeps only what this playback adds. GetResult blocks until
            // playback ends, and it rethrows a failure as it is rather than wrapped in an
            // AggregateException.
            int start = Doc.Editor.CommandLine.Count;
            Assert.Equal(expected, macro.InvokeAsync().GetAwaiter().GetResult());
            return Doc.Editor.CommandLine.Skip(start).Where(item => !(item is string s && s.EndsWith("\n"))).ToList();
        }
    }
}
