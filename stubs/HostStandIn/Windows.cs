// Stand-in for the CAD host's window, tool palette and task dialog libraries.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        private readonly IntPtr m_handle;

        public Window(IntPtr handle)
        {
            m_handle = handle;
        }

        public IntPtr Handle
        {
            get { return m_handle; }
        }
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
        private readonly Guid m_itemId;
        private readonly string m_name;
        private readonly string m_description;

        public ToolItemInfo(Guid itemId, string name, string description)
        {
            m_itemId = itemId;
            m_name = name;
            m_description = description;
        }

        public Guid ItemId
        {
            get { return m_itemId; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Description
        {
            get { return m_description; }
        }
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
            PickHandler handler = Pick;
            if (handler != null)
            {
                handler(tool, keyState, flag, index);
            }
        }

        public void RaiseDrag(ToolItemInfo tool, uint keyState, TPOperationFlag flag)
        {
            DragHandler handler = Drag;
            if (handler != null)
            {
                handler(tool, keyState, flag);
            }
        }

        public void RaiseDropPoint(Point3d point)
        {
            DropPointHandler handler = DropPoint;
            if (handler != null)
            {
                handler(point);
            }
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
    public class TaskDialog
    {
        // Button id of Cancel: no window can be shown on this machine, so every dialog is cancelled.
        private const int CancelButtonId = 2;

        private string m_contentText = string.Empty;

        private TaskDialog()
        {
        }

        public string ContentText
        {
            get { return m_contentText; }
            set { m_contentText = value; }
        }

        public static TaskDialog CreateFromFile(string source, string taskDialogId)
        {
            return CreateFromFile(source, taskDialogId, null);
        }

        public static TaskDialog CreateFromFile(string source, string taskDialogId, Dictionary<string, string> values)
        {
            TaskDialog dialog = new TaskDialog();
            if (values != null)
            {
                dialog.m_contentText = string.Join("\n", values.Values);
            }
            return dialog;
        }

        public int Show(IntPtr hwndOwner)
        {
            return CancelButtonId;
        }
    }
}
