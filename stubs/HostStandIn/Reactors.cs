// Stand-in for the CAD host's reactors and monitors: the UCS, in-place edit, object filter and
// property inspector reactors and the command-line monitor. Each is a singleton with the events the
// plug-in subscribes to and a public method per event that raises it, for the program that plays
// the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Internal.Reactors
{
    /// <summary>
    /// What an in-place text edit did.
    /// </summary>
    public enum InPlaceEditType
    {
        MTextCreated,
        MTextEdited,
        ExtraTextCreated,
    }

    public class IPEEventArgs : EventArgs
    {
        public IPEEventArgs(Entity entity, InPlaceEditType type)
        {
            Entity = entity;
            Type = type;
        }

        public Entity Entity { get; }
        public InPlaceEditType Type { get; }
    }

    public delegate void IPEEventHandler(object sender, IPEEventArgs e);

    public sealed class IPEEventManager
    {
        private static readonly IPEEventManager s_instance = new IPEEventManager();

        public static IPEEventManager Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Raised when an in-place text edit ends, with the text entity it made or changed.
        /// </summary>
        public event IPEEventHandler InPlaceEditEnded;

        public void RaiseInPlaceEditEnded(IPEEventArgs e)
        {
            InPlaceEditEnded?.Invoke(this, e);
        }

        /// <summary>
        /// The in-place edit macro mode last set.
        /// </summary>
        public int MacroMode { get; private set; }

        public void invokeSetIPEMacroMode(int mode)
        {
            MacroMode = mode;
        }
    }

    public class OPMObjectFilterEventArgs : EventArgs
    {
        public OPMObjectFilterEventArgs(Guid entityClsid, string entityName)
        {
            EntityCLSID = entityClsid;
            EntityName = entityName;
        }

        public Guid EntityCLSID { get; }
        public string EntityName { get; }
    }

    public delegate void OPMObjectFilterEventHandler(object sender, OPMObjectFilterEventArgs e);

    public sealed class OPMObjectFilterEventManager
    {
        private static readonly OPMObjectFilterEventManager s_instance = new OPMObjectFilterEventManager();

        public static OPMObjectFilterEventManager Instance()
        {
            return s_instance;
        }

        public event OPMObjectFilterEventHandler OPMObjectFilterChanged;

        public void RaiseOPMObjectFilterChanged(Guid entityClsid, string entityName)
        {
            OPMObjectFilterChanged?.Invoke(this, new OPMObjectFilterEventArgs(entityClsid, entityName));
        }
    }

    public class UcsEventArgs : EventArgs
    {
        public UcsEventArgs(Matrix3d matrix)
        {
            Matrix3dValue = matrix;
        }

        public Matrix3d Matrix3dValue { get; }
    }

    public delegate void UcsEventHandler(object sender, UcsEventArgs e);

    public sealed class UcsEventManager
    {
        private static readonly UcsEventManager s_instance = new UcsEventManager();

        public static UcsEventManager instance()
        {
            return s_instance;
        }

        public event UcsEventHandler UcsWillChange;
        public event UcsEventHandler UcsChanged;
        public event UcsEventHandler DynamicOriginUpdate;

        public void RaiseUcsWillChange(Matrix3d ucs)
        {
            UcsWillChange?.Invoke(this, new UcsEventArgs(ucs));
        }

        public void RaiseUcsChanged(Matrix3d ucs)
        {
            UcsChanged?.Invoke(this, new UcsEventArgs(ucs));
        }

        public void RaiseDynamicOriginUpdate(Matrix3d ucs)
        {
            DynamicOriginUpdate?.Invoke(this, new UcsEventArgs(ucs));
        }
    }

    public class ViewChangeEventArgs : EventArgs
    {
        public ViewChangeEventArgs(int usedX, int usedY)
        {
            UsedX = usedX;
            UsedY = usedY;
        }

        public int UsedX { get; }
        public int UsedY { get; }
    }

    public delegate void ViewChangeEventHandler(object sender, ViewChangeEventArgs e);

    public delegate void ViewResizeEventHandler(object sender, ViewResizeEventArgs e);

    /// <summary>
    /// Reports changes of the view and of the viewports.
    /// </summary>
    public sealed class ViewEventManager
    {
        private static readonly ViewEventManager s_instance = new ViewEventManager();

        public static ViewEventManager Instance()
        {
            return s_instance;
        }

        public event EventHandler ViewChanged;
        public event ViewChangeEventHandler ViewportChanged;
        public event ViewResizeEventHandler ViewportResized;

        public void RaiseViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseViewportChanged(ViewChangeEventArgs e)
        {
            ViewportChanged?.Invoke(this, e);
        }

        public void RaiseViewportResized(ViewResizeEventArgs e)
        {
            ViewportResized?.Invoke(this, e);
        }
    }

    public class ViewResizeEventArgs : EventArgs
    {
        public ViewResizeEventArgs(double startX, double startY, double endX, double endY, bool split)
        {
            UsedSX = startX;
            UsedSY = startY;
            UsedEX = endX;
            UsedEY = endY;
            UsedSplit = split;
        }

        public double UsedSX { get; }
        public double UsedSY { get; }
        public double UsedEX { get; }
        public double UsedEY { get; }
        public bool UsedSplit { get; }
    }
}

namespace Autodesk.AutoCAD.Internal.PropertyInspector
{
    public class PropertyInspectorEventArgs : EventArgs
    {
        public PropertyInspectorEventArgs(IntPtr parentWindow, object property, object value, int opmModeFlag)
        {
            ParentWindow = parentWindow;
            Property = property;
            Value = value;
            OPMModeFlag = opmModeFlag;
        }

        public IntPtr ParentWindow { get; }
        public object Property { get; }
        public object Value { get; }
        public int OPMModeFlag { get; }
    }

    public delegate void PropertyInspectorEventHandler(object sender, PropertyInspectorEventArgs e);

    public sealed class PropertyInspectorEventManager
    {
        private static readonly PropertyInspectorEventManager s_instance = new PropertyInspectorEventManager();

        public static PropertyInspectorEventManager Instance()
        {
            return s_instance;
        }

        public event PropertyInspectorEventHandler propertyWillChange;
        public event PropertyInspectorEventHandler propertyChanged;
        public event PropertyInspectorEventHandler propertyDialogInvoked;
        public event PropertyInspectorEventHandler propertyDialogDismissed;

        public void RaisePropertyWillChange(PropertyInspectorEventArgs e)
        {
            propertyWillChange?.Invoke(this, e);
        }

        public void RaisePropertyChanged(PropertyInspectorEventArgs e)
        {
            propertyChanged?.Invoke(this, e);
        }

        public void RaisePropertyDialogInvoked(PropertyInspectorEventArgs e)
        {
            propertyDialogInvoked?.Invoke(this, e);
        }

        public void RaisePropertyDialogDismissed(PropertyInspectorEventArgs e)
        {
            propertyDialogDismissed?.Invoke(this, e);
        }
    }
}

namespace Autodesk.AutoCAD.Internal.PreviousInput
{
    /// <summary>
    /// The kind of value a prompt asks for.
    /// </summary>
    public enum InputType
    {
        Point,
        Distance,
        Angle,
        Real,
        Integer,
        String,
        Keyword,
        Color,
    }

    /// <summary>
    /// The answer given at one prompt: a value (status OK), Enter (None) or Esc (Cancel).
    /// </summary>
    public class GetInputEventArgs : EventArgs
    {
        public GetInputEventArgs(InputType type, string prompt, object value, PromptStatus status)
        {
            Type = type;
            Prompt = prompt;
            Value = value;
            Status = status;
        }

        public InputType Type { get; }
        public string Prompt { get; }

        /// <summary>
        /// A Point3d, double, int, string or Color; null for Enter or Esc.
        /// </summary>
        public object Value { get; }
        public PromptStatus Status { get; }

        /// <summary>
        /// The value that Enter takes at this prompt, or null.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// True for a point given relative to the last point (@).
        /// </summary>
        public bool IsRelative { get; set; }

        /// <summary>
        /// The points picked to give a distance or an angle, in order.
        /// </summary>
        public List<GetInputEventArgs> Points { get; } = new List<GetInputEventArgs>();
    }

    public class SelectOperationEventArgs : EventArgs
    {
        public SelectOperationEventArgs(SelectionMode mode, bool isAdding, bool isSubSelection, bool isCrossingBox, bool isCancel, int selectionFlags, Point3dCollection points)
        {
            SelectionMode = mode;
            IsAdding = isAdding;
            IsSubSelection = isSubSelection;
            IsCrossingBox = isCrossingBox;
            IsCancel = isCancel;
            SelectionFlags = selectionFlags;
            Points = points;
        }

        public SelectionMode SelectionMode { get; }
        public bool IsAdding { get; }
        public bool IsSubSelection { get; }
        public bool IsCrossingBox { get; }
        public bool IsCancel { get; }
        public int SelectionFlags { get; }
        public Point3dCollection Points { get; }
    }

    public delegate void SelectOperationEventHandler(object sender, SelectOperationEventArgs e);

    public delegate void GetInputEventHandler(object sender, GetInputEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName, CommandFlags flags, bool isLisp)
        {
            GlobalCommandName = globalCommandName;
            Flags = flags;
            IsLisp = isLisp;
        }

        public string GlobalCommandName { get; }
        public CommandFlags Flags { get; }

        /// <summary>
        /// True for a command that a LISP function (C:NAME) defines.
        /// </summary>
        public bool IsLisp { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class SelectionStartedEventArgs : EventArgs
    {
        public SelectionStartedEventArgs(bool isEntSel, bool singlePick)
        {
            IsEntSel = isEntSel;
            SinglePick = singlePick;
        }

        /// <summary>
        /// True for a prompt that picks one entity by a point.
        /// </summary>
        public bool IsEntSel { get; }

        /// <summary>
        /// True for a prompt that ends with the first pick.
        /// </summary>
        public bool SinglePick { get; }
    }

    public delegate void SelectionStartedEventHandler(object sender, SelectionStartedEventArgs e);

    public class SelectionEndedEventArgs : EventArgs
    {
        public SelectionEndedEventArgs(PromptStatus status, ObjectIdCollection objectIds, bool usedPickfirst)
        {
            Status = status;
            ObjectIds = objectIds;
            UsedPickfirst = usedPickfirst;
        }

        public PromptStatus Status { get; }
        public ObjectIdCollection ObjectIds { get; }

        /// <summary>
        /// True when the prompt took the pickfirst selection instead of asking.
        /// </summary>
        public bool UsedPickfirst { get; }
    }

    public delegate void SelectionEndedEventHandler(object sender, SelectionEndedEventArgs e);

    /// <summary>
    /// Watches one drawing's command line: the commands that start and end, and the input given
    /// at their prompts. The drawing's editor reports its commands; the program that plays the
    /// host reports the prompts and their answers.
    /// </summary>
    public sealed class CommandLineMonitor
    {
        internal CommandLineMonitor()
        {
        }

        /// <summary>
        /// How many objects the last interactive selection handed to its command; 0 when the last
        /// selection was not interactive.
        /// </summary>
        public int LastNotifiedSSGetCount { get; private set; }

        /// <summary>
        /// True while the command line is at a selection prompt.
        /// </summary>
        public bool IsSelecting { get; private set; }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event GetInputEventHandler GetInputEnded;
        public event SelectionStartedEventHandler SelectionStarted;
        public event SelectionEndedEventHandler SelectionEnded;
        public event SelectOperationEventHandler SelectOperation;

        public void RaiseCommandWillStart(CommandEventArgs e)
        {
            CommandWillStart?.Invoke(this, e);
        }

        public void RaiseCommandEnded(CommandEventArgs e)
        {
            CommandEnded?.Invoke(this, e);
        }

        public void RaiseCommandCancelled(CommandEventArgs e)
        {
            CommandCancelled?.Invoke(this, e);
        }

        public void RaiseGetInputEnded(GetInputEventArgs e)
        {
            GetInputEnded?.Invoke(this, e);
        }

        public void RaiseSelectionStarted(SelectionStartedEventArgs e)
        {
            IsSelecting = true;
            SelectionStarted?.Invoke(this, e);
        }

        public void RaiseSelectOperation(SelectOperationEventArgs e)
        {
            SelectOperation?.Invoke(this, e);
        }

        public void RaiseSelectionEnded(SelectionEndedEventArgs e)
        {
            IsSelecting = false;
            LastNotifiedSSGetCount = e.UsedPickfirst || e.ObjectIds == null ? 0 : e.ObjectIds.Count;
            SelectionEnded?.Invoke(this, e);
        }
    }

    public sealed class CommandLineMonitorServices
    {
        private static readonly CommandLineMonitorServices s_instance = new CommandLineMonitorServices();
        private readonly Dictionary<Document, CommandLineMonitor> m_monitors = new Dictionary<Document, CommandLineMonitor>();

        public static CommandLineMonitorServices Instance()
        {
            return s_instance;
        }

        public CommandLineMonitor GetCommandLineMonitor(Document document)
        {
            if (!m_monitors.TryGetValue(document, out CommandLineMonitor monitor))
                m_monitors[document] = monitor = new CommandLineMonitor();
            return monitor;
        }

        /// <summary>
        /// How deep the current drawing's commands are nested: 1 for one command, 0 for none.
        /// </summary>
        public int CommandNestedDepth()
        {
            Document doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            return doc == null ? 0 : doc.Editor.ActiveCommands.Count;
        }
    }
}
