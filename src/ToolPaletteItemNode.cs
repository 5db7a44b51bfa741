/*
 * Records one use of a palette tool and runs it again on playback. The constructors take the
 * tool's identifier, name, description, key state and operation. None of them takes the drop
 * point, which is set afterwards through DropPoint and DropPointRecorded. BagExchangeData saves
 * and loads every field under its own name. Playback calls the tool reactor with the identifier
 * and, when one was recorded, the point.
 */
using System;
using System.Threading.Tasks;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A tool picked or dragged from a tool palette, with the point it was dropped at.
   /// </summary>
   public class ToolPaletteItemNode : CommonNode
   {
      private Guid m_itemId;
      private string m_name;
      private string m_description;
      private uint m_keyState;
      private TPOperationFlag m_operationFlag;
      /// <summary>
      /// -1 stands for no index given; the shorter constructor passes -1 explicitly.
      /// </summary>
      private int m_index = -1;
      private Point3d m_dropPoint;
      /// <summary>
      /// Point3d is a struct and cannot be null, and its default is the origin, which is a real
      /// point. This flag tells a recorded drop point from no point at all.
      /// </summary>
      private bool m_dropPointRecorded;

      public ToolPaletteItemNode()
      {
      }

      public ToolPaletteItemNode(Guid itemId, string name, string description, uint keyState, TPOperationFlag operationFlag)
         : this(itemId, name, description, keyState, operationFlag, -1)
      {
      }

      public ToolPaletteItemNode(Guid itemId, string name, string description, uint keyState, TPOperationFlag operationFlag, int index)
      {
         m_itemId = itemId;
         m_name = name;
         m_description = description;
         m_keyState = keyState;
         m_operationFlag = operationFlag;
         m_index = index;
      }

      protected override void BagExchangeData(bool bSave)
      {
         // The base data is exchanged first, so the common node fields come before this node's
         // own.
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_itemId", ref m_itemId, bSave);
         BagExchangeDataHelper("m_name", ref m_name, bSave);
         BagExchangeDataHelper("m_description", ref m_description, bSave);
         BagExchangeDataHelper("m_keyState", ref m_keyState, bSave);
         BagExchangeDataHelper("m_operationFlag", ref m_operationFlag, bSave);
         BagExchangeDataHelper("m_index", ref m_index, bSave);
         BagExchangeDataHelper("m_dropPoint", ref m_dropPoint, bSave);
         BagExchangeDataHelper("m_dropPointRecorded", ref m_dropPointRecorded, bSave);
      }

      public Point3d DropPoint
      {
         get { return m_dropPoint; }
         set { m_dropPoint = value; }
      }

      public bool DropPointRecorded
      {
         get { return m_dropPointRecorded; }
         set { m_dropPointRecorded = value; }
      }

      /// <summary>
      /// Runs the tool again, dropped at the recorded point when there is one.
      /// </summary>
      protected override async Task<InvokeStatus> InvokeAsyncImp()
      {
         // When the node cannot run, neither the tool nor the children run, and the status is
         // passed up unchanged.
         InvokeStatus status = CheckCanInvoke();
         if (status != InvokeStatus.OK)
            return status;
         // The tool is found by its identifier alone; the name and description are not used here.
         // Without a recorded point, null is passed.
         ToolReactorManager.Instance().ExecuteTool(m_itemId, m_dropPointRecorded ? m_dropPoint : (Point3d?)null);
         // Children run only after the tool has been started, and their status is the node's
         // result.
         return await InvokeChildrenAsync();
      }
   }
}
