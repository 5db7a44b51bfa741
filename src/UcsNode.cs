using System.Threading.Tasks;

using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A change of the UCS. The command that made it plays it back; only a node marked for
   /// playback sets the UCS itself.
   /// </summary>
   class UcsNode : CommonNode
   {
      private Matrix3d m_ucs;
      private bool m_playback;

      public UcsNode()
      {
      }

      public UcsNode(Matrix3d ucs)
      {
         m_ucs = ucs;
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_ucs", ref m_ucs, bSave);
         BagExchangeDataHelper("m_playback", ref m_playback, bSave);
      }

      public Matrix3d Ucs
      {
         get { return m_ucs; }
      }

      public bool Playback
      {
         get { return m_playback; }
         set { m_playback = value; }
      }

      protected override async Task<InvokeStatus> InvokeAsyncImp()
      {
         InvokeStatus status = CheckCanInvoke();
         if (status != InvokeStatus.OK || !m_playback)
            return status;
         Util.curDoc().Editor.CurrentUserCoordinateSystem = m_ucs;
         return await InvokeChildrenAsync();
      }
   }
}
