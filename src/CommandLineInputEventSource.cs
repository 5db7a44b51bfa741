/*
 * Subscribes to a command-line monitor's input and selection events and turns each prompt answer
 * into record events for the recorder. Plain input becomes one item. Input given by points becomes
 * a start, one item for each point, then an end. A selection opens when the selection prompt
 * starts and stays in a field. Each operation fires under it, and the selection's end fills in the
 * result and closes it. Operations and ends that arrive with no open selection are ignored.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Records the answers given at the prompts of a command: each value, Enter or Esc as the
   /// node of its kind, and an object selection with its operations and picks.
   /// </summary>
   internal class CommandLineInputEventSource : MacroCommandInputEventSource
   {
      /// <summary>
      /// The selection opened by SelectionStarted, or null when none is open.
      /// </summary>
      private RecordEventArgs m_selection;

      public CommandLineInputEventSource()
      {
      }

      protected override void Attach(CommandLineMonitor monitor, bool attach)
      {
         if (attach)
         {
            monitor.GetInputEnded += new GetInputEventHandler(m_monitor_GetInputEnded);
            monitor.SelectionStarted += new SelectionStartedEventHandler(m_monitor_SelectionStarted);
            monitor.SelectOperation += new SelectOperationEventHandler(m_monitor_SelectOperation);
            monitor.SelectionEnded += new SelectionEndedEventHandler(m_monitor_SelectionEnded);
         }
         else
         {
            monitor.GetInputEnded -= new GetInputEventHandler(m_monitor_GetInputEnded);
            monitor.SelectionStarted -= new SelectionStartedEventHandler(m_monitor_SelectionStarted);
            monitor.SelectOperation -= new SelectOperationEventHandler(m_monitor_SelectOperation);
            monitor.SelectionEnded -= new SelectionEndedEventHandler(m_monitor_SelectionEnded);
            // Cleared so that an unfinished selection is not closed after a later attach.
            m_selection = null;
         }
      }

      private GetInputNode CreateNode(GetInputEventArgs e)
      {
         // Point, Distance and Color each get their own node type, and any other input type falls
         // back to GetInputNode.
         switch (e.Type)
         {
            case InputType.Point:
               return new GetPointNode(Monitor, e);
            case InputType.Distance:
               return new GetDistanceNode(Monitor, e);
            case InputType.Color:
               return new GetColorNode(Monitor, e);
            default:
               return new GetInputNode(Monitor, e);
         }
      }

      /// <summary>
      /// A distance or angle given by points holds those points.
      /// </summary>
      private void m_monitor_GetInputEnded(object sender, GetInputEventArgs e)
      {
         if (!IsDesirableEvent())
            return;
         RecordEventArgs args = new RecordEventArgs { Node = CreateNode(e) };
         // With no points the node is a single item. Otherwise, for a distance given by two
         // points, the events are a start, two items and an end, and the start and end share the
         // same args.
         if (e.Points.Count == 0)
         {
            FireRecordItem(args);
            return;
         }
         FireRecordStart(args);
         // Each point is itself a GetInputEventArgs, so CreateNode picks its node type.
         foreach (GetInputEventArgs point in e.Points)
            FireRecordItem(new RecordEventArgs { Node = CreateNode(point) });
         FireRecordEnd(args);
      }

      private void m_monitor_SelectionStarted(object sender, SelectionStartedEventArgs e)
      {
         if (!IsDesirableEvent())
            return;
         SelectObjectsNode node = new SelectObjectsNode();
         node.Initialize();
         node.IsEntSel = e.IsEntSel;
         node.SinglePick = e.SinglePick;
         m_selection = new RecordEventArgs { Node = node };
         FireRecordStart(m_selection);
      }

      /// <summary>
      /// An operation at the selection prompt, with the points it picked; an entity pick keeps
      /// only its point.
      /// </summary>
      private void m_monitor_SelectOperation(object sender, SelectOperationEventArgs e)
      {
         if (!IsDesirableEvent() || m_selection == null)
            return;
         // For an entity pick the mode node is never started or ended, so only the point items
         // reach the recorder.
         bool entSel = ((SelectObjectsNode)m_selection.Node).IsEntSel;
         RecordEventArgs args = new RecordEventArgs { Node = new SelectObjectsModeNode(Monitor, e) };
         if (!entSel)
            FireRecordStart(args);
         foreach (Point3d point in e.Points)
            FireRecordItem(new RecordEventArgs { Node = new SelectObjectsPointNode(Monitor, point) });
         if (!entSel)
            FireRecordEnd(args);
      }

      private void m_monitor_SelectionEnded(object sender, SelectionEndedEventArgs e)
      {
         if (!IsDesirableEvent() || m_selection == null)
            return;
         SelectObjectsNode node = (SelectObjectsNode)m_selection.Node;
         node.UsedPickfirstAtRecordTime = e.UsedPickfirst;
         // Only an OK prompt with at least one object id counts as valid; a null or empty id list
         // does not.
         node.RecordedValidSelection = e.Status == PromptStatus.OK && e.ObjectIds != null && e.ObjectIds.Count > 0;
         node.SetInferredSelection(e.ObjectIds);
         FireRecordEnd(m_selection);
         // Later operations are ignored until the next selection starts.
         m_selection = null;
      }
   }
}
