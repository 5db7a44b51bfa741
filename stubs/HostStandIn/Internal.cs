// Stand-in for the CAD host's internal utilities: the entity walk, the active command stack and its
// flags, LISP command registration, the property palette's COM types and the task-dialog ids.
// Everything is computed from the stand-in's state.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Internal
{
    public static class DebugUtil
    {
        public static bool Verify(bool condition)
        {
            return condition;
        }

        public static bool Verify(bool condition, string message)
        {
            return condition;
        }
    }

    [Flags]
    public enum OPMModeFlags
    {
        ImpliedSelection = 0x1,
        NoImpliedSelection = 0x2,
        CommandMode = 0x4,
    }

    public enum OPMStatus
    {
        opmOK = 0,
        opmFailed,
        opmInvalidValue,
        opmReadOnly,
        opmIncompleteData,
        opmPlaybackOrEvaluateRequired,
    }

    public interface IAcPiPropertyIdentifier
    {
        string Name { get; set; }
        ushort Type { get; set; }
        string Categories { get; set; }
        Guid ControlCLSID { get; set; }
        string ValueAsString { get; }
    }

    public class AcPiPropertyIdentifierClass : IAcPiPropertyIdentifier
    {
        public string Name { get; set; }
        public ushort Type { get; set; }
        public string Categories { get; set; }
        public Guid ControlCLSID { get; set; }
        public string ValueAsString { get; set; }
    }

    public interface IAcPpPalette
    {
        string Name { get; }
    }

    public interface IAcPpPaletteSet
    {
        int CurrentIndex { get; }
        IAcPpPalette GetPalette(int index);
    }

    /// <summary>
    /// The property palette set; the stand-in has one palette, the active one.
    /// </summary>
    public class AcPpPaletteSetClass : IAcPpPaletteSet
    {
        private sealed class Palette : IAcPpPalette
        {
            public string Name { get; set; }
        }

        private static readonly string[] s_paletteNames = { "Properties" };

        public int CurrentIndex
        {
            get { return 0; }
        }

        public IAcPpPalette GetPalette(int index)
        {
            return index >= 0 && index < s_paletteNames.Length ? new Palette { Name = s_paletteNames[index] } : null;
        }
    }

    public static class AcadTaskDialogs
    {
        public const string ActionRecorderPlaybackComplete = "ActionRecorderPlaybackComplete";
        public const string ActionRecorderInconsistency = "ActionRecorderInconsistency";
        public const string ActionRecorderPlaybackError = "ActionRecorderPlaybackError";
        public const string ActionRecorderNoObjectsSelected = "ActionRecorderNoObjectsSelected";
        public const string ActionRecorderInvalidName = "ActionRecorderInvalidName";
        public const string ActionRecorderValueTypeMismatch = "ActionRecorderValueTypeMismatch";
        public const string ActionRecorderNameAlreadyExists = "ActionRecorderNameAlreadyExists";
        public const string ActionRecorderConflictWithCommandName = "ActionRecorderConflictWithCommandName";
        public const string ActionRecorderUserMessage = "ActionRecorderUserMessage";
        public const string ActionRecorderUnableToAccessDefaultFolder = "ActionRecorderUnableToAccessDefaultFolder";
        public const string ActionRecorderConfirmDeletionOfActionMacro = "ActionRecorderConfirmDeletionOfActionMacro";
        public const string ActionRecorderConfirmMultipleDeletion = "ActionRecorderConfirmMultipleDeletion";
        public const string ActionRecorderConfirmDeletionOfItem = "ActionRecorderConfirmDeletionOfItem";
        public const string ActionRecorderError = "ActionRecorderError";
        public const string ActionRecorderValueNotRecorded = "ActionRecorderValueNotRecorded";
        public const string ActionRecorderFileNameAlreadyExists = "ActionRecorderFileNameAlreadyExists";
        public const string ActionRecorderConflictWithExistingMacroName = "ActionRecorderConflictWithExistingMacroName";
        public const string ActionRecorderCommandNotRecordedOnDYNMODE = "ActionRecorderCommandNotRecordedOnDYNMODE";

        /// <summary>
        /// The file that holds the task-dialog definitions.
        /// </summary>
        public static string Source()
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, "AcadTaskDialogs.xml");
        }
    }

    public static class Utils
    {
        private static readonly Dictionary<string, CommandFlags> s_commands = new Dictionary<string, CommandFlags>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> s_lispFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> s_lispCommands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly IntPtr s_opmWindow = new IntPtr(0x0F0F);

        private static Document CurrentDocument
        {
            get { return ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; }
        }

        private static IReadOnlyList<Entity> Entities
        {
            get { return CurrentDocument != null ? CurrentDocument.Database.Entities : new Entity[0]; }
        }

        private static List<string> ActiveCommands
        {
            get { return CurrentDocument != null ? CurrentDocument.Editor.ActiveCommands : new List<string>(); }
        }

        /// <summary>
        /// Defines an application command with its flags; commands that nobody defines are the
        /// host's own (core) commands with no flags.
        /// </summary>
        public static void AddCommand(string globalName, CommandFlags flags)
        {
            s_commands[globalName] = flags;
        }

        /// <summary>
        /// Defines a LISP function (such as "C:MYCMD") in the session.
        /// </summary>
        public static void DefineLispFunction(string lispFunction)
        {
            s_lispFunctions.Add(lispFunction);
        }

        /// <summary>
        /// The command as the command-line monitor reports it: its flags, and whether a LISP
        /// function defines it.
        /// </summary>
        internal static PreviousInput.CommandEventArgs DescribeCommand(string name)
        {
            s_commands.TryGetValue(name, out CommandFlags flags);
            bool isLisp = s_lispCommands.ContainsKey(name) || (!s_commands.ContainsKey(name) && s_lispFunctions.Contains("C:" + name));
            return new PreviousInput.CommandEventArgs(name, flags, isLisp);
        }

        public static ObjectId EntFirst()
        {
            Entity first = Entities.FirstOrDefault();
            return first != null ? first.ObjectId : ObjectId.Null;
        }

        public static ObjectId EntLast()
        {
            Entity last = Entities.LastOrDefault();
            return last != null ? last.ObjectId : ObjectId.Null;
        }

        public static ObjectId EntNext(ObjectId entity, bool skipSubEnts)
        {
            Entity next = Entities.FirstOrDefault(e => e.Handle.Value > entity.Handle.Value);
            return next != null ? next.ObjectId : ObjectId.Null;
        }

        public static bool ImpliedSelectionIsActive
        {
            get { return CurrentDocument != null && CurrentDocument.Editor.SelectImplied().Status == EditorInput.PromptStatus.OK; }
        }

        public static bool IsCommandActive(string commandName)
        {
            string name = commandName.TrimStart('_', '.', '\'');
            return ActiveCommands.Any(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsCoreCommand(string commandName)
        {
            return !s_commands.ContainsKey(commandName) && !s_lispCommands.ContainsKey(commandName);
        }

        /// <summary>
        /// True when one of the commands on the stack, the starting one included, has one of the
        /// flags.
        /// </summary>
        public static bool IsInCommandStack(CommandFlags flags)
        {
            IEnumerable<string> stack = ActiveCommands.Append(CurrentDocument?.Editor.StartingCommand).Where(c => c != null);
            return stack.Any(c => s_commands.TryGetValue(c, out CommandFlags f) && (f & flags) != 0);
        }

        /// <summary>
        /// Registers a command that runs the LISP function, or removes it when the function is null;
        /// a function the session does not define is refused.
        /// </summary>
        public static void RegisterLispCommand(string commandName, string lispFunction)
        {
            if (lispFunction == null)
            {
                s_lispCommands.Remove(commandName);
                return;
            }
            if (!s_lispFunctions.Contains(lispFunction))
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            s_lispCommands[commandName] = lispFunction;
        }

        /// <summary>
        /// The LISP function a registered command runs, or null.
        /// </summary>
        public static string GetLispCommandFunction(string commandName)
        {
            return s_lispCommands.TryGetValue(commandName, out string function) ? function : null;
        }

        public static void FlushGraphics()
        {
        }

        public static IntPtr GetOpmWindow()
        {
            return s_opmWindow;
        }

        /// <summary>
        /// The stand-in has no quick-properties window.
        /// </summary>
        public static IntPtr GetQpWindow()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the property of that name on each object (of the filtered class, when one is given);
        /// with no object it sets the drawing's setting, the system variable of that name. A
        /// property the objects lack or a value of the wrong type is invalid, one without a setter
        /// is read-only.
        /// </summary>
        public static OPMStatus InvokeOpmSetPropertyValue(IAcPiPropertyIdentifier property, object value, ObjectIdCollection objectIds, Guid entityClsid, OPMModeFlags flags)
        {
            if (property == null || string.IsNullOrEmpty(property.Name))
                return OPMStatus.opmFailed;
            if (objectIds.Count == 0)
            {
                try
                {
                    ApplicationServices.Core.Application.SetSystemVariable(property.Name, value);
                    return OPMStatus.opmOK;
                }
                catch (Runtime.Exception)
                {
                    return OPMStatus.opmInvalidValue;
                }
            }
            foreach (ObjectId id in objectIds)
            {
                DBObject obj = id.Object;
                if (obj == null)
                    return OPMStatus.opmIncompleteData;
                if (entityClsid != Guid.Empty && obj.ClassID != entityClsid)
                    continue;
                System.Reflection.PropertyInfo info = obj.GetType().GetProperty(property.Name);
                if (info == null)
                    return OPMStatus.opmInvalidValue;
                if (!info.CanWrite)
                    return OPMStatus.opmReadOnly;
                try
                {
                    info.SetValue(obj, Convert.ChangeType(value, info.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (System.Exception)
                {
                    return OPMStatus.opmInvalidValue;
                }
            }
            return OPMStatus.opmOK;
        }

        /// <summary>
        /// Switches to the next viewport.
        /// </summary>
        public static void ViewportCycle()
        {
            CurrentDocument.ViewportCalls.Add("ViewportCycle");
        }

        /// <summary>
        /// Makes current the viewport under the screen position.
        /// </summary>
        public static void ViewportChange(int x, int y)
        {
            CurrentDocument.ViewportCalls.Add("ViewportChange " + x + "," + y);
        }

        public static void ViewportResize(float startX, float startY, float endX, float endY, bool split)
        {
            CurrentDocument.ViewportCalls.Add(FormattableString.Invariant($"ViewportResize {startX},{startY} {endX},{endY} {split}"));
        }
    }
}
