// Stand-in for the CAD host's window, tool palette and task dialog libraries.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        public Window(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    public enum TPOperationFlag
    {
        Pick = 0,
        Drag = 1
    }

    public struct ToolItemInfo
    {
        public ToolItemInfo(Guid itemId, string name, string description)
        {
            ItemId = itemId;
            Name = name;
            Description = description;
        }

        public Guid ItemId { get; }
        public string Name { get; }
        public string Description { get; }
    }

    public delegate void PickHandler(ValueType pTool, uint dwKeyState, TPOperationFlag tpOperationFlag, int index);

    public delegate void DragHandler(ValueType pTool, uint dwKeyState, TPOperationFlag tpOperationFlag);

    public delegate void DropPointHandler(Point3d point);

    public sealed class ToolReactorManager
    {
        private static readonly ToolReactorManager s_instance = new ToolReactorManager();

        private ToolReactorManager()
        {
        }

        public event PickHandler Pick;

        public event DragHandler Drag;

        public event DropPointHandler DropPoint;

        public static ToolReactorManager Instance()
        {
            return s_instance;
        }

        public void RaisePick(ToolItemInfo tool, uint keyState, TPOperationFlag flag, int index)
        {
            Pick?.Invoke(tool, keyState, flag, index);
        }

        public void RaiseDrag(ToolItemInfo tool, uint keyState, TPOperationFlag flag)
        {
            Drag?.Invoke(tool, keyState, flag);
        }

        public void RaiseDropPoint(Point3d point)
        {
            DropPoint?.Invoke(point);
        }

        /// <summary>
        /// The tools run through the manager, in order: the item id, and the drop point when one
        /// was given.
        /// </summary>
        public List<string> ExecutedTools { get; } = new List<string>();

        /// <summary>
        /// Runs a palette tool as a pick, or as a drop at the point when one is given.
        /// </summary>
        public void ExecuteTool(Guid itemId, Point3d? dropPoint)
        {
            ExecutedTools.Add(dropPoint.HasValue ? itemId + " " + dropPoint.Value : itemId.ToString());
        }
    }
}

namespace Autodesk.Windows
{
    /// <summary>
    /// No window can be shown here: a dialog keeps its text, and showing it answers Cancel (2).
    /// </summary>
    public class TaskDialog
    {
        private TaskDialog()
        {
        }

        public string ContentText { get; set; } = "";

        public static TaskDialog CreateFromFile(string source, string taskDialogId)
        {
            return new TaskDialog();
        }

        public static TaskDialog CreateFromFile(string source, string taskDialogId, Dictionary<string, string> values)
        {
            return new TaskDialog { ContentText = string.Join("\n", values.Values) };
        }

        public int Show(IntPtr hwndOwner)
        {
            return 2;
        }
    }
}
