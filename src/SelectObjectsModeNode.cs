/*
 * Records one selection-mode step reported by the command line monitor and replays it as selection
 * keywords. The event-args constructor copies the monitor's flags into fields, BagExchangeData
 * saves and restores them, and GetValueAsString turns them into a display label. On replay,
 * InvokeAsyncImp sends Remove/Subobject and a mode keyword, invokes the children that carry the
 * actual input, then sends Add/Object to switch back. The node is hidden and not editable, so its
 * recorded flags are only changed by recording or loading.
 */
using System;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace Autodesk.AutoCAD.MacroRecorder
{
    internal class SelectObjectsModeNode : GetInputNode
    {
        #region Constructors
        public SelectObjectsModeNode()
        {
        }

        // Relay information from the command monitor (ea)
        public SelectObjectsModeNode(Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor monitor, Autodesk.AutoCAD.Internal.PreviousInput.SelectOperationEventArgs ea)
        {
            // Every field is taken from the event at record time; after construction the node
            // holds no reference to the monitor or the event args.
            m_SelMode = ea.SelectionMode;
            m_isAdding = ea.IsAdding;
            m_isSubSelection = ea.IsSubSelection;
            m_isCrossing = ea.IsCrossingBox;
            // A single point means a Box selection was a plain pick, so replay sends no Window or
            // Crossing keyword and lets the child point pick directly.
            m_isSinglePick = ea.Points.Count == 1; // don't count Enter as a point
            m_OriginalPointCount = ea.Points.Count;
            m_isCancelSelection = ea.IsCancel; // <Esc>
            m_isUndo = (ea.SelectionFlags & 256) == 256; // <Undo>
        }
        #endregion //Constructors 

        #region GetInputNode overrides
        public override string GetValueAsString(bool bForDisplay)
        {
            // Cancel and Undo take priority over the mode. For example, Box with two points,
            // crossing, adding and not sub-object gives "Box Crossing Add Obj #: 2".
            if (bForDisplay == false)
                return "";
            else if (m_isCancelSelection)
                return "<Cancel>";
            else if (m_isUndo)
                return "<Undo>";
            else
                return m_SelMode.ToString()
                    +((m_SelMode == Autodesk.AutoCAD.EditorInput.SelectionMode.Box) ? (m_isSinglePick ? " Pick" : (m_isCrossing ? " Crossing" : " Window")) : "")
                    +(m_isAdding ? " Add" : " Remove")
                    +(m_isSubSelection ? " SubObject" : " Obj")
                    +" #: " + m_OriginalPointCount.ToString();
        }

        public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            // The base data is exchanged first; the key strings must match between save and load
            // or a loaded node keeps the field defaults.
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_SelMode", ref m_SelMode, bSave);
            BagExchangeDataHelper("m_isAdding", ref m_isAdding, bSave);
            BagExchangeDataHelper("m_isSubSelection", ref m_isSubSelection, bSave);
            BagExchangeDataHelper("m_isSinglePick", ref m_isSinglePick, bSave);
            BagExchangeDataHelper("m_isCrossing", ref m_isCrossing, bSave);
            BagExchangeDataHelper("m_OriginalPointCount", ref m_OriginalPointCount, bSave);
            BagExchangeDataHelper("m_isCancelSelection", ref m_isCancelSelection, bSave);
            BagExchangeDataHelper("m_isUndo", ref m_isUndo, bSave);
        }
        protected override async System.Threading.Tasks.Task<InvokeStatus> InvokeAsyncImp()
        {
            // A non-OK result from CheckCanInvoke is passed straight back without replaying
            // anything.
            InvokeStatus ret = CheckCanInvoke();
            if (ret != InvokeStatus.OK)
                return ret;

            InvokeStatus retStatus = InvokeStatus.OK;
            Autodesk.AutoCAD.EditorInput.Editor ed = Util.curDoc().Editor;

            // A recorded Esc cancels the command instead of replaying keywords or children.
            if(m_isCancelSelection)
                await CmdUtil.CancelCommandAsync(this);
            else
            {

                // If this is a pickfirst macro, we need to make sure we're calling it on the right command
                if (Parent is IPickfirstNode &&
                    Internal.DebugUtil.Verify(Util.IsCurrentCommand(SelectObjectsNode.kAcMrSelect) == true) == false)
                {
                    // Under a pickfirst parent, the keywords below must reach the select command's
                    // prompt, so that command is started first when it is not already current.
                    await CmdUtil.RunCommandAsync("_." + SelectObjectsNode.kAcMrSelect);
                }

                if (m_isUndo)
                {
                    // Undo replays the selection's undo option and returns at once, so no children
                    // run and no Add/Object restore is sent.
                    await CmdUtil.RunCommandAsync("_Undo");
                    return retStatus;
                } 
                else 
                {
                    //this might be the first selection node in a macro
                    if(!m_isAdding)
                        await CmdUtil.RunCommandAsync("_Remove");
                    // Remove and Subobject are sent before the mode keyword, so that the points
                    // supplied by the children remove or pick sub-objects as recorded.
                    if (m_isSubSelection)
                        await CmdUtil.RunCommandAsync("_Subobject");
                    // Any SelectionMode without a case here sends no keyword, and the children
                    // supply the input on their own.
                    switch( m_SelMode )
                    {
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Box:
                        // A Box with more than one point was a drag, replayed as Crossing or
                        // Window according to the recorded crossing flag.
                        if( !m_isSinglePick ) 
                        {
                            if( m_isCrossing ) 
                                await CmdUtil.RunCommandAsync("_Crossing");
                            else
                                await CmdUtil.RunCommandAsync("_Window");
                        }
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Last:
                        await CmdUtil.RunCommandAsync("_Last");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Previous:
                        await CmdUtil.RunCommandAsync("_Previous");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.All:
                        await CmdUtil.RunCommandAsync("_All");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.WindowPolygon:
                        await CmdUtil.RunCommandAsync("_WPolygon");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.CrossingPolygon:
                        await CmdUtil.RunCommandAsync("_CPolygon");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Fence:
                        await CmdUtil.RunCommandAsync("_Fence");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Crossing:
                        await CmdUtil.RunCommandAsync("_Crossing");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Window:
                        await CmdUtil.RunCommandAsync("_Window");
                        break;
                    case Autodesk.AutoCAD.EditorInput.SelectionMode.Group:
                        await CmdUtil.RunCommandAsync("_Group");
                        break;
                    }

                    Util.ZoomForSelect(this);
                    // A non-OK status from the children returns immediately, which also skips the
                    // Add/Object restore below.
                    retStatus = await base.InvokeChildrenAsync();
                    if (retStatus != InvokeStatus.OK)
                        return retStatus;

                    // These undo the earlier Remove and Subobject switches so the prompt is back
                    // in add and object mode for whatever input follows.
                    if (m_isAdding == false) 
                        await CmdUtil.RunCommandAsync("_Add");
                    if (m_isSubSelection)
                        await CmdUtil.RunCommandAsync("_Object");
                }
            }

            return retStatus;
        }
        protected Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor Monitor
        {
            get
            {
                // Returns null when there is no current document; otherwise it returns that
                // document's command line monitor.
                Autodesk.AutoCAD.ApplicationServices.Document doc = Util.curDoc();

                if (doc == null)
                    return null;

                return Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc);
            }
        }

        /// <summary>
        /// Always hidden from the visible node list.
        /// </summary>
        public override bool Visible
        {
            get { return false; }
        }
        #endregion //GetInputNode overrides

        #region SelectObjectsModeNode specific methods
        public bool IsCancelSelection
        {
            get { return m_isCancelSelection; }
        }
        #endregion //SelectObjectsModeNode specific methods

        public override bool IsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Ignores the value, in line with IsEditable returning false.
        /// </summary>
        public override void SetValue(object newValue)
        {

        }

        Autodesk.AutoCAD.EditorInput.SelectionMode m_SelMode = new Autodesk.AutoCAD.EditorInput.SelectionMode();
        bool m_isAdding = false;
        bool m_isSubSelection = false;
        bool m_isSinglePick = false;
        bool m_isCrossing = false;
        bool m_isCancelSelection = false;
        bool m_isUndo = false;
        int m_OriginalPointCount = 0;  // Debug-only info, does not include Enter
    }
}
