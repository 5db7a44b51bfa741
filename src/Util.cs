using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Helpers for the current drawing, the host's state and the macro tree.
   /// </summary>
   internal static class Util
   {
      public static Document curDoc()
      {
         return AcApp.DocumentManager.MdiActiveDocument;
      }

      public static Database curDb()
      {
         Document doc = curDoc();
         return doc != null ? doc.Database : null;
      }

      public static void print(string message)
      {
         Document doc = curDoc();
         if (doc != null)
            doc.Editor.WriteMessage(message);
      }

      public static bool FuzzEqual(double a, double b)
      {
         return FuzzZero(a - b);
      }

      public static bool FuzzZero(double a)
      {
         return Math.Abs(a) <= 1e-10;
      }

      /// <summary>
      /// DYNMODE with dynamic input switched off.
      /// </summary>
      public static short GetNegativeDynmode()
      {
         return (short)-Math.Abs((short)AcApp.GetSystemVariable("DYNMODE"));
      }

      /// <summary>
      /// The innermost active command, or "" when none runs; a command that is being announced
      /// is not active yet.
      /// </summary>
      public static string CurrentCommand()
      {
         string names = (string)AcApp.GetSystemVariable("CMDNAMES");
         return names.Substring(names.LastIndexOf('\'') + 1);
      }

      public static bool IsCurrentCommand(string commandName)
      {
         return string.Equals(CurrentCommand(), commandName.TrimStart('_', '.', '\''), StringComparison.OrdinalIgnoreCase);
      }

      public static bool IsScriptActive
      {
         get { return (Convert.ToInt32(AcApp.GetSystemVariable("CMDACTIVE")) & 4) != 0; }
      }

      /// <summary>
      /// True while the current drawing's command line is at a selection prompt.
      /// </summary>
      public static bool IsSelectionActive
      {
         get
         {
            Document doc = curDoc();
            return doc != null && CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc).IsSelecting;
         }
      }

      /// <summary>
      /// The name a recorded LISP command is registered under while it plays back; the same name
      /// comes back for the same LISP name.
      /// </summary>
      public static string GetUniqueLispCommandName(string commandName)
      {
         return "ACMRLISP" + commandName.ToUpperInvariant();
      }

      public static string GetNodeCommandNameGlobal(INode node)
      {
         ICommandNode commandNode = node as ICommandNode ?? FindParentNode<ICommandNode>(node);
         return commandNode != null ? commandNode.CommandNameGlobal : null;
      }

      public static INode GetActiveNode()
      {
         return GetActiveNode(curDoc());
      }

      /// <summary>
      /// The node the drawing's recorder adds to, or null when it is not recording.
      /// </summary>
      public static INode GetActiveNode(Document doc)
      {
         if (doc == null)
            return null;
         IDocumentData docData = RecorderServices.Instance().GetDocumentData(doc, true);
         if (docData == null || !docData.MacroRecorder.IsRecording)
            return null;
         return docData.MacroRecorder.ActiveNode;
      }

      /// <summary>
      /// The macro the node belongs to, the node itself when it is one.
      /// </summary>
      public static IMacroNode GetMacroNode(INode node)
      {
         return node as IMacroNode ?? FindParentNode<IMacroNode>(node);
      }

      /// <summary>
      /// The nearest ancestor of the node that is a T; the node itself is not considered.
      /// </summary>
      public static T FindParentNode<T>(INode node) where T : class
      {
         for (INode parent = node?.Parent; parent != null; parent = parent.Parent)
            if (parent is T found)
               return found;
         return null;
      }

      /// <summary>
      /// The last node of the subtree below the node, in the order the nodes were recorded, that is
      /// a T.
      /// </summary>
      public static T FindLastRecordedNode<T>(INode node) where T : class
      {
         if (node == null)
            return null;
         for (int i = node.Children.Count - 1; i >= 0; i--)
         {
            INode child = node.Children[i];
            T found = FindLastRecordedNode<T>(child) ?? child as T;
            if (found != null)
               return found;
         }
         return null;
      }

      /// <summary>
      /// The nearest node recorded before this one that is a T: the last node under a previous
      /// sibling, or the parent.
      /// </summary>
      public static T FindPreviousRecordedNode<T>(INode node) where T : class
      {
         for (INode current = node; current != null && current.Parent != null; current = current.Parent)
         {
            for (INode sibling = FindPreviousSibling(current); sibling != null; sibling = FindPreviousSibling(sibling))
            {
               T found = FindLastRecordedNode<T>(sibling) ?? sibling as T;
               if (found != null)
                  return found;
            }
            if (current.Parent is T parent)
               return parent;
         }
         return null;
      }

      public static INode FindPreviousSibling(INode node)
      {
         if (node?.Parent == null)
            return null;
         int index = node.Parent.Children.IndexOf(node);
         return index > 0 ? node.Parent.Children[index - 1] : null;
      }

      public static T FindPreviousSibling<T>(INode node) where T : class
      {
         for (INode sibling = FindPreviousSibling(node); sibling != null; sibling = FindPreviousSibling(sibling))
            if (sibling is T found)
               return found;
         return null;
      }

      public static INode FindNextSibling(INode node)
      {
         if (node?.Parent == null)
            return null;
         int index = node.Parent.Children.IndexOf(node);
         return index >= 0 && index + 1 < node.Parent.Children.Count ? node.Parent.Children[index + 1] : null;
      }

      /// <summary>
      /// A paused node anywhere below the node, or null.
      /// </summary>
      public static INode FindPausedChild(INode node)
      {
         foreach (INode child in node.Children)
         {
            if (child is IPausable pausable && pausable.Paused)
               return child;
            INode found = FindPausedChild(child);
            if (found != null)
               return found;
         }
         return null;
      }

      /// <summary>
      /// Pops the node and everything above it off the recorder's stack; null pops the top. False
      /// when the node is not on the stack.
      /// </summary>
      public static bool RemoveNodeFromList(List<INode> nodes, INode node)
      {
         int index = node == null ? nodes.Count - 1 : nodes.LastIndexOf(node);
         if (index < 0)
            return false;
         nodes.RemoveRange(index, nodes.Count - index);
         return true;
      }

      /// <summary>
      /// The pickfirst selection, or null when nothing is selected.
      /// </summary>
      public static SelectionSet GetImplied()
      {
         Document doc = curDoc();
         if (doc == null)
            return null;
         PromptSelectionResult result = doc.Editor.SelectImplied();
         return result.Status == PromptStatus.OK ? result.Value : null;
      }

      public static bool GetSelection(ref ObjectIdCollection ids)
      {
         SelectionSet sset = GetImplied();
         if (sset == null)
            return false;
         ids = sset.GetObjectIds();
         return true;
      }

      /// <summary>
      /// Puts back the zoom that the node's first recorded pick was made in.
      /// </summary>
      public static void ZoomForSelect(INode node)
      {
         SelectObjectsPointNode pick = FindFirstPick(node);
         Document doc = curDoc();
         if (pick == null || doc == null || FuzzZero(pick.ViewHeight))
            return;
         ViewTableRecord view = doc.Editor.GetCurrentView();
         if (FuzzEqual(view.Height, pick.ViewHeight) && view.CenterPoint.IsEqualTo(pick.ViewCenter))
            return;
         view.Width = view.Width * pick.ViewHeight / view.Height;
         view.Height = pick.ViewHeight;
         view.CenterPoint = pick.ViewCenter;
         doc.Editor.SetCurrentView(view);
      }

      private static SelectObjectsPointNode FindFirstPick(INode node)
      {
         foreach (INode child in node.Children)
         {
            SelectObjectsPointNode found = child as SelectObjectsPointNode ?? FindFirstPick(child);
            if (found != null)
               return found;
         }
         return null;
      }

      /// <summary>
      /// Adds a new entity to the current space of the current drawing.
      /// </summary>
      public static void PostEntityToDatabase(Entity entity)
      {
         curDb().AppendEntity(entity);
      }

      /// <summary>
      /// A node for the new UCS, or null when that UCS is already the one in effect at this point
      /// of the macro: the last recorded UCS node's, or else the one the macro was recorded in.
      /// </summary>
      public static UcsNode CreateUcsNodeIfNeeded(Matrix3d ucs)
      {
         INode macro = GetMacroNode(GetActiveNode()) as INode;
         UcsNode last = FindLastRecordedNode<UcsNode>(macro);
         if (last != null)
         {
            if (last.Ucs.IsEqualTo(ucs))
               return null;
         }
         else if (macro is IStateAware stateAware)
         {
            UCSState recorded = stateAware.State.Items.OfType<UCSState>().FirstOrDefault();
            if (recorded != null && recorded.OverrideValue != null && recorded.OverrideValue.Data.IsEqualTo(ucs))
               return null;
         }
         return new UcsNode(ucs);
      }

      /// <summary>
      /// Saves a system variable and puts it back when disposed.
      /// </summary>
      public sealed class SysVarHelper<T> : IDisposable
      {
         private string m_name;
         private T m_value;

         public SysVarHelper(string name)
         {
            m_name = name;
            m_value = (T)AcApp.GetSystemVariable(name);
         }

         public void Dispose()
         {
            AcApp.SetSystemVariable(m_name, m_value);
         }
      }
   }
}
