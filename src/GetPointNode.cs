using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A point given at a prompt. A relative point (@) plays back as its offset from the point
   /// before it.
   /// </summary>
   public class GetPointNode : GetInputNode
   {
      private bool m_relative;
      private bool m_picked;

      public GetPointNode()
      {
         InputType = InputType.Point;
      }

      public GetPointNode(CommandLineMonitor monitor, GetInputEventArgs e)
         : base(monitor, e)
      {
         m_relative = e.IsRelative;
      }

      /// <summary>
      /// A point made by the recorder itself; bPicked tells that it stands for a pick on the
      /// screen rather than typed coordinates.
      /// </summary>
      public GetPointNode(Point3d point, bool bPicked)
      {
         InputType = InputType.Point;
         m_data = point;
         m_picked = bPicked;
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_relative", ref m_relative, bSave);
         BagExchangeDataHelper("m_picked", ref m_picked, bSave);
      }

      public bool Relative
      {
         get { return m_relative; }
      }

      /// <summary>
      /// The point before this one that a relative point is measured from; with bToAbsolute set,
      /// a relative base is followed back to the absolute point it rests on.
      /// </summary>
      public INode GetRelativeBasePoint(bool bToAbsolute)
      {
         GetPointNode basePoint = this;
         do
         {
            basePoint = Util.FindPreviousRecordedNode<GetPointNode>(basePoint);
            while (basePoint != null && !(basePoint.Data is Point3d))
               basePoint = Util.FindPreviousRecordedNode<GetPointNode>(basePoint);
         } while (bToAbsolute && basePoint != null && basePoint.Relative);
         return basePoint;
      }

      /// <summary>
      /// Where the point lies now: a relative point is moved with its base, which is the point the
      /// user gave instead when playback paused there.
      /// </summary>
      public Point3d RelativePoint
      {
         get
         {
            Point3d point = Data is Point3d p ? p : new Point3d(0, 0, 0);
            GetPointNode basePoint = m_relative ? GetRelativeBasePoint(false) as GetPointNode : null;
            if (basePoint == null)
               return point;
            MacroNode macro = Util.GetMacroNode(this) as MacroNode;
            Point3d newBase = macro != null && macro.LastPausedPointNode == basePoint ? macro.LastPausedPoint : basePoint.RelativePoint;
            return newBase + (point - (Point3d)basePoint.Data);
         }
      }

      protected virtual bool DiscardZ()
      {
         return true;
      }

      public override string GetValueAsString(bool bForDisplay)
      {
         if (IsEnter || IsCancel || (Paused && !bForDisplay) || !(Data is Point3d point))
            return base.GetValueAsString(bForDisplay);
         GetPointNode basePoint = m_relative ? GetRelativeBasePoint(false) as GetPointNode : null;
         if (basePoint != null)
         {
            Vector3d offset = point - (Point3d)basePoint.Data;
            return "@" + FormatPoint(offset.X, offset.Y, offset.Z);
         }
         if (m_picked && DiscardZ())
            return FormatPoint(point.X, point.Y);
         return FormatPoint(point.X, point.Y, point.Z);
      }
   }
}
