/*
 * Follows the point history the active editor reports through its PointFilter event and keeps it
 * in static fields that other code can read. Enable must run before Disable, because only Enable
 * sets the editor that Disable detaches from.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    class PointFilterEventSource : EventSource
    {
        public static PointHistoryBits PointBits;
        public static bool Point2DActive;


        static void m_PointFilter(object sender, PointFilterEventArgs e)
        {
            PointHistoryBits bitsToCheck = PointHistoryBits.XPending | PointHistoryBits.YPending;
            // This tests the history saved by the previous event, before it is replaced below.
            // Point2DActive therefore describes the prior point, and it is true only when both X
            // and Y are pending.
            if ((PointBits & bitsToCheck) == bitsToCheck)
            {
                Point2DActive = true;
            }
            else
            {
                Point2DActive = false;
            }
            PointBits = e.Context.History;
        }

        // The editor of the document active at enable time; disable detaches from it even when
        // another document is active by then.
        Editor m_editor;

        public override void EnableLowLevelMonitor()
        {
            m_editor = Application.DocumentManager.MdiActiveDocument.Editor;
            m_editor.PointFilter += new PointFilterEventHandler(m_PointFilter);
        }

        public override void DisableLowLevelMonitor()
        {
            m_editor.PointFilter -= new PointFilterEventHandler(m_PointFilter);
        }
    }
}
