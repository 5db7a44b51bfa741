// Stand-in for the CAD host's editor: the command line with its stack of active commands, the
// current view and UCS, the implied selection and the prompts. What the user would answer at a
// prompt comes from a queue that the program playing the host fills; an empty queue is the user
// pressing Esc.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Keyword = -5005,
        Error = -5001,
        Cancel = -5002,
    }

    public enum SelectionMode
    {
        Window,
        Crossing,
        Box,
        Last,
        Previous,
        All,
        WindowPolygon,
        CrossingPolygon,
        Fence,
        Group,
    }

    public enum SelectionMethod
    {
        Unavailable,
        PickPoint,
        Crossing,
        NonGraphical,
        SubEntity,
    }

    public class SelectedSubObject
    {
        public SelectedSubObject(FullSubentityPath path, SelectionMethod method, IntPtr gsMarker)
        {
            FullSubentityPath = path;
            SelectionMethod = method;
            GraphicsSystemMarkerPtr = gsMarker;
        }

        public FullSubentityPath FullSubentityPath { get; }
        public IntPtr GraphicsSystemMarkerPtr { get; }
        public SelectionMethod SelectionMethod { get; }
    }

    public class SelectedObject
    {
        private readonly SelectedSubObject[] m_subentities;

        public SelectedObject(ObjectId id, SelectedSubObject[] subSelections)
        {
            ObjectId = id;
            SelectionMethod = SelectionMethod.SubEntity;
            m_subentities = subSelections;
        }

        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
        {
            ObjectId = id;
            SelectionMethod = method;
            GraphicsSystemMarkerPtr = gsMarker;
        }

        public ObjectId ObjectId { get; }
        public IntPtr GraphicsSystemMarkerPtr { get; }
        public SelectionMethod SelectionMethod { get; }

        public SelectedSubObject[] GetSubentities()
        {
            return m_subentities;
        }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> m_objects;

        public SelectionSet(IEnumerable<SelectedObject> objects)
        {
            m_objects = new List<SelectedObject>(objects);
        }

        public static SelectionSet FromObjectIds(ObjectId[] ids)
        {
            return new SelectionSet(ids.Select(id => new SelectedObject(id, SelectionMethod.NonGraphical, IntPtr.Zero)));
        }

        public int Count
        {
            get { return m_objects.Count; }
        }

        public SelectedObject this[int index]
        {
            get { return m_objects[index]; }
        }

        public ObjectIdCollection GetObjectIds()
        {
            return new ObjectIdCollection(m_objects.Select(o => o.ObjectId).ToArray());
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
            : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id)
            : base(status, null)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    /// <summary>
    /// Holds only the default keyword in this stub, unlike AutoCAD's KeywordCollection, which also
    /// lists each keyword with its global and local names and can be added to and enumerated.
    /// </summary>
    public sealed class KeywordCollection
    {
        public string Default { get; set; }
    }

    public sealed class PromptKeywordOptions
    {
        public PromptKeywordOptions(string messageAndKeywords)
        {
            Message = messageAndKeywords;
        }

        public string Message { get; private set; }
        public string GlobalKeywords { get; private set; } = "";
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        /// <summary>
        /// Here the message and the global keywords are only stored; AutoCAD parses the bracketed
        /// keyword list in the message and fills the Keywords collection from it, pairing each
        /// local name with its global name.
        /// </summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            GlobalKeywords = globalKeywords;
        }
    }

    public sealed class PromptNestedEntityOptions
    {
        public PromptNestedEntityOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public bool AllowNone { get; set; }
        public bool UseNonInteractivePickPoint { get; set; }
        public Point3d NonInteractivePickPoint { get; set; }
    }

    public class PromptPointResultEventArgs : EventArgs
    {
        public PromptPointResultEventArgs(PromptPointResult result)
        {
            Result = result;
        }

        public PromptPointResult Result { get; }
    }

    public delegate void PromptPointResultEventHandler(object sender, PromptPointResultEventArgs e);

    /// <summary>
    /// Carries nothing in this stub, whereas AutoCAD's PromptSelectionOptionsEventArgs exposes the
    /// options of the selection prompt being issued.
    /// </summary>
    public class PromptSelectionOptionsEventArgs : EventArgs
    {
    }

    public delegate void PromptSelectionOptionsEventHandler(object sender, PromptSelectionOptionsEventArgs e);

    public class PromptSelectionResultEventArgs : EventArgs
    {
        public PromptSelectionResultEventArgs(PromptSelectionResult result)
        {
            Result = result;
        }

        public PromptSelectionResult Result { get; }
    }

    public delegate void PromptSelectionResultEventHandler(object sender, PromptSelectionResultEventArgs e);

    [Flags]
    public enum PointHistoryBits
    {
        XPending = 0x10000,
        YPending = 0x20000,
    }

    public sealed class InputPointContext
    {
        public InputPointContext(PointHistoryBits history)
        {
            History = history;
        }

        public PointHistoryBits History { get; }
    }

    public class PointFilterEventArgs : EventArgs
    {
        public PointFilterEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }
    }

    public delegate void PointFilterEventHandler(object sender, PointFilterEventArgs e);

    public sealed class Editor
    {
        private readonly Document m_doc;
        private readonly ViewTableRecord m_view = new ViewTableRecord
        {
            Height = 10, Width = 16, CenterPoint = new Point2d(8, 5), ViewDirection = new Vector3d(0, 0, 1), LensLength = 50,
        };
        private Matrix3d m_ucs = Matrix3d.Identity;
        private List<ObjectId> m_implied = new List<ObjectId>();

        internal Editor(Document doc)
        {
            m_doc = doc;
        }

        /// <summary>
        /// Everything the command line received, in order: typed strings as typed, null for a
        /// cancel, the objects of a selection set, the user's answers to pauses and the messages
        /// written.
        /// </summary>
        public List<object> CommandLine { get; } = new List<object>();

        /// <summary>
        /// The user's answers to the prompts that wait for him, taken in order.
        /// </summary>
        public Queue<object> UserInput { get; } = new Queue<object>();

        /// <summary>
        /// The names of the active commands, outermost first.
        /// </summary>
        internal List<string> ActiveCommands { get; } = new List<string>();

        /// <summary>
        /// The command being announced as it starts, or null.
        /// </summary>
        internal string StartingCommand { get; private set; }

        /// <summary>
        /// Always false here because nothing in this stub drags, while AutoCAD reports true during
        /// an interactive drag.
        /// </summary>
        public bool IsDragging { get; }

        public event PromptPointResultEventHandler PromptedForPoint;
        /// <summary>
        /// No code in this stub raises PromptedForCorner or PointFilter; AutoCAD raises
        /// PromptedForCorner after a corner prompt and PointFilter as the input point changes
        /// during point acquisition.
        /// </summary>
        public event PromptPointResultEventHandler PromptedForCorner;
        public event PromptSelectionOptionsEventHandler PromptingForSelection;
        public event PromptSelectionResultEventHandler PromptedForSelection;
        public event PointFilterEventHandler PointFilter;

        private CommandLineMonitor Monitor
        {
            get { return CommandLineMonitorServices.Instance().GetCommandLineMonitor(m_doc); }
        }

        /// <summary>
        /// Sends the items to the command line in order. With no command active a string starts
        /// the command it names; with one active, "" ends the innermost command and other items
        /// are its input; null cancels every active command; "\\" waits for the user.
        /// </summary>
        public Task CommandAsync(params object[] parameter)
        {
            if (parameter == null)
                Send(null);
            else
                foreach (object item in parameter)
                    Send(item);
            // The items are processed synchronously and an already completed task is returned;
            // AutoCAD's CommandAsync instead returns an awaitable CommandResult that resumes the
            // caller once the command line has consumed the input.
            return Task.CompletedTask;
        }

        private void Send(object item)
        {
            if (item is string text && text == "\\")
            {
                object answer = UserInput.Count > 0 ? UserInput.Dequeue() : null;
                if (answer == null)
                {
                    Send(null);
                    throw new Runtime.Exception(Runtime.ErrorStatus.UserBreak);
                }
                if (answer is Point3d point)
                    PromptedForPoint?.Invoke(this, new PromptPointResultEventArgs(new PromptPointResult(PromptStatus.OK, point)));
                Send(answer);
                return;
            }
            if (item is SelectionSet sset)
                item = sset.GetObjectIds().ToArray();
            CommandLine.Add(item);

            if (item == null)
            {
                while (ActiveCommands.Count > 0)
                    EndCommand(true);
            }
            else if (item is string s)
            {
                if (ActiveCommands.Count == 0 || s.StartsWith("'"))
                {
                    string name = s.TrimStart('_', '.', '\'').ToUpperInvariant();
                    if (name.Length > 0)
                    {
                        // While it is announced the command is on the command stack, not yet in CMDNAMES.
                        StartingCommand = name;
                        try
                        {
                            Monitor.RaiseCommandWillStart(Internal.Utils.DescribeCommand(name));
                        }
                        finally
                        {
                            StartingCommand = null;
                        }
                        ActiveCommands.Add(name);
                    }
                }
                else if (s.Length == 0)
                    EndCommand(false);
            }
        }

        private void EndCommand(bool cancelled)
        {
            string name = ActiveCommands[ActiveCommands.Count - 1];
            ActiveCommands.RemoveAt(ActiveCommands.Count - 1);
            if (cancelled)
                Monitor.RaiseCommandCancelled(Internal.Utils.DescribeCommand(name));
            else
                Monitor.RaiseCommandEnded(Internal.Utils.DescribeCommand(name));
        }

        /// <summary>
        /// Writes a message on the command line; the message is a format only when items are given.
        /// </summary>
        public void WriteMessage(string message, params object[] parameter)
        {
            CommandLine.Add(parameter != null && parameter.Length > 0 ? string.Format(message, parameter) : message);
        }

        public PromptSelectionResult SelectImplied()
        {
            if (m_implied.Count == 0)
                return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(m_implied.ToArray()));
        }

        public void SetImpliedSelection(SelectionSet selectionSet)
        {
            m_implied = selectionSet == null ? new List<ObjectId>() : selectionSet.GetObjectIds().ToList();
        }

        public void SetImpliedSelection(ObjectIdCollection selectedObjects)
        {
            m_implied = selectedObjects == null ? new List<ObjectId>() : selectedObjects.ToList();
        }

        /// <summary>
        /// Asks the user for objects: his answer is a selection set or an array of ids.
        /// </summary>
        public PromptSelectionResult GetSelection()
        {
            PromptingForSelection?.Invoke(this, new PromptSelectionOptionsEventArgs());
            object answer = UserInput.Count > 0 ? UserInput.Dequeue() : null;
            if (answer is ObjectId[] ids)
                answer = SelectionSet.FromObjectIds(ids);
            PromptSelectionResult result = answer is SelectionSet sset
                ? new PromptSelectionResult(sset.Count > 0 ? PromptStatus.OK : PromptStatus.Error, sset)
                : new PromptSelectionResult(PromptStatus.Cancel, null);
            PromptedForSelection?.Invoke(this, new PromptSelectionResultEventArgs(result));
            return result;
        }

        /// <summary>
        /// Picks the text entity whose insertion point lies at the pick point; with a
        /// non-interactive pick point the user is not asked.
        /// </summary>
        public PromptEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            Point3d pick;
            if (options.UseNonInteractivePickPoint)
                pick = options.NonInteractivePickPoint;
            else if (UserInput.Count > 0 && UserInput.Peek() is Point3d)
                pick = (Point3d)UserInput.Dequeue();
            else
                return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
            foreach (Entity entity in m_doc.Database.Entities)
            {
                Point3d at = entity is DBText text ? text.Position : entity is MText mtext ? mtext.Location : new Point3d(double.NaN, 0, 0);
                if ((at - pick).Length <= 1e-6)
                    return new PromptEntityResult(PromptStatus.OK, entity.ObjectId);
            }
            return new PromptEntityResult(options.AllowNone ? PromptStatus.None : PromptStatus.Error, ObjectId.Null);
        }

        /// <summary>
        /// The user's answer is a keyword; "" takes the default and an empty queue cancels.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            object answer = UserInput.Count > 0 ? UserInput.Dequeue() : null;
            if (answer == null)
                return new PromptResult(PromptStatus.Cancel, null);
            string keyword = answer.ToString();
            if (keyword.Length == 0)
                return new PromptResult(PromptStatus.None, options.Keywords.Default);
            string match = options.GlobalKeywords.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(k => k.StartsWith(keyword, StringComparison.OrdinalIgnoreCase));
            return match == null ? new PromptResult(PromptStatus.Error, null) : new PromptResult(PromptStatus.Keyword, match);
        }

        /// <summary>
        /// A copy of the current view, open for write.
        /// </summary>
        public ViewTableRecord GetCurrentView()
        {
            return m_view.Copy();
        }

        public void SetCurrentView(ViewTableRecord value)
        {
            if (value.IsPaperspaceView && Convert.ToInt32(ApplicationServices.Core.Application.GetSystemVariable("TILEMODE")) == 1)
                throw new Runtime.Exception(Runtime.ErrorStatus.AttemptToSetViewInModelspaceView);
            if (value.Height <= 0 || value.Width <= 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.NewValueOutOfRange);
            m_view.Height = value.Height;
            m_view.Width = value.Width;
            m_view.CenterPoint = value.CenterPoint;
            m_view.Target = value.Target;
            m_view.ViewDirection = value.ViewDirection;
            m_view.ViewTwist = value.ViewTwist;
            m_view.LensLength = value.LensLength;
            m_view.FrontClipDistance = value.FrontClipDistance;
            m_view.BackClipDistance = value.BackClipDistance;
            m_view.PerspectiveEnabled = value.PerspectiveEnabled;
            m_view.FrontClipEnabled = value.FrontClipEnabled;
            m_view.BackClipEnabled = value.BackClipEnabled;
            m_view.FrontClipAtEye = value.FrontClipAtEye;
            m_view.IsPaperspaceView = value.IsPaperspaceView;
            ViewEventManager.Instance().RaiseViewChanged();
        }

        /// <summary>
        /// Setting a different UCS raises the UCS reactor's will-change and changed events.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem
        {
            get { return m_ucs; }
            set
            {
                if (value.IsEqualTo(m_ucs))
                    return;
                UcsEventManager.instance().RaiseUcsWillChange(value);
                m_ucs = value;
                UcsEventManager.instance().RaiseUcsChanged(value);
            }
        }
    }
}
