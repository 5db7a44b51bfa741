using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Exception = System.Exception;

namespace Autodesk.AutoCAD.MacroRecorder
{
	/// <summary>
	/// Replays a recorded object selection by one of several strategies: interactive pause, single
	/// entity pick, inferred handle offsets, the pickfirst set, the current implied set, or the
	/// recorded child inputs.
	/// </summary>
	internal class SelectObjectsNode : GetInputNode, ISelectObjectsNode
	{
		#region Constructors
        public SelectObjectsNode()
		{
		}

		/// <summary>
		/// Reads from the running command's flags whether inferred and implied selection are
		/// allowed; this must run while that command is in progress.
		/// </summary>
		public void Initialize()
		{
            ExtendedCommandFlags flags = CommandStateProvider.GetExtendedCommandFlags(Util.curDoc().CommandInProgress);
            m_allowInferredSelection = !((flags & ExtendedCommandFlags.DisallowInferredSelection) == ExtendedCommandFlags.DisallowInferredSelection);
            m_allowImpliedSelection = !((flags & ExtendedCommandFlags.DisallowMacroPickfirstSelection) == ExtendedCommandFlags.DisallowMacroPickfirstSelection);
        }
        #endregion //Constructors
        // Note - SelectObjectNodeType, along with other GetInput type node is now serialized/deserialized using a CreateMacroNodeFromName call in the MacroNode
        // to identify the node type instead of an "empty node" except for derived classes which need to read their extra stuff.
        #region GetInput overrides        
        public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
		{
			base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_SSGetIsManual", ref m_SSGetIsManual, bSave);
            BagExchangeDataHelper("m_isEntSel", ref m_isEntSel, bSave);
            BagExchangeDataHelper("m_singlePick", ref m_singlePick, bSave);
            BagExchangeDataHelper("m_recordedValidSelection", ref m_recordedValidSelection, bSave);
            BagExchangeDataHelper("m_recordingCompleted", ref m_recordingCompleted, bSave);
            BagExchangeDataHelper("m_usePlaybackPickfirst", ref m_usePlaybackPickfirst, bSave);
            BagExchangeDataHelper("m_usedPickfirstAtRecordTime", ref m_usedPickfirstAtRecordTime, bSave);
            BagExchangeDataHelper("m_inferredSelectionOffsets", ref m_inferredSelectionOffsets, bSave);
            BagExchangeDataHelper("m_useInferredSelection", ref m_useInferredSelection, bSave);
            BagExchangeDataHelper("m_allowInferredSelection", ref m_allowInferredSelection, bSave);
            BagExchangeDataHelper("m_allowImpliedSelection", ref m_allowImpliedSelection, bSave);
        }

		protected override bool CanInvokeImp
		{
			get
			{
				// A non-manual selection can always be invoked; only a manual one defers to the
				// base rules.
				if (IsManual == false)
					return true;
				else
					return base.CanInvokeImp;
			}
		}
        #endregion //GetInput overrides

        #region SelectObjectsNode specific methods

        // Whether the recorder included enough information to be able to use the pickfirst selection during playback
        public bool CanUsePlaybackPickfirst
        {
            get { return m_allowImpliedSelection; }
        }

        // Whether we should attempt to use the pickfirst selection during playback
        public bool UsePlaybackPickfirst
        {
            get { return CanUsePlaybackPickfirst && m_usePlaybackPickfirst; }
            set 
            {
                if (m_usePlaybackPickfirst != value)
                {
                    m_usePlaybackPickfirst = value;
                    FireNodeModified();
                }
            }
        }

        // Intended for use during command recording only: the md wants to remember whether it was an entity select, and whether it had only a single point
        public bool IsEntSel
        {
            get { return m_isEntSel; }
            set { m_isEntSel = value; }
        }

        public bool SinglePick
        {
            get { return m_singlePick; }
            set { m_singlePick = value; }
        }

        // Intended for use during command recording only
        public bool UsedPickfirstAtRecordTime
        {
            get { return m_usedPickfirstAtRecordTime; }
            set { m_usedPickfirstAtRecordTime = value; }
        }

        // Whether the recorder included enough information to be able to guess the selection during playback
        public bool CanUseInferredSelection
        {
            // Inference also needs at least one recorded offset, so an empty list disables it even
            // when it is allowed.
            get { return m_allowInferredSelection && m_inferredSelectionOffsets.Count > 0; }
        }

        // Whether we should attempt to guess the selection during playback
        public bool UseInferredSelection
        {
            get { return m_useInferredSelection && CanUseInferredSelection; }
            set { m_useInferredSelection = value; }
        }

        // Calls SetSelection() with the selection supplied in the macro for Fields that use pickfirst,
        // since the pickfirst selection is indeterminate.
        protected async System.Threading.Tasks.Task<InvokeStatus> DoPlaybackPickfirstAsync()
        {
            // If we have a selection...
            bool fIsValid = false;
            // The pickfirst set is taken from the enclosing macro's initial implied selection; an
            // empty or missing set leads to the user prompt instead.
            IMacroNode thisMacro = Util.FindParentNode<IMacroNode>(this);
            SelectionSet sset = thisMacro != null ? thisMacro.InitialImplied : null;
            if (sset != null && sset.Count > 0)
                fIsValid = await SetSelectionInternalAsync(sset) == InvokeStatus.OK;

            if (fIsValid)
            {
                // silently invoke our children
                // also, silently invoke the next sibling, since some of them need it
                SilentlyInvokeChildren();

                return InvokeStatus.OK;
            }
            else
            {
                // ask the user if it's ok to switch to interactive mode
                return await WannaContinueAsync(ErrorType.UserCorrectable);
            }
        }

        // If we're using a variable-based field in the macro, infer our selection by analyzing the layout in the dwg
        protected async System.Threading.Tasks.Task<bool> DoPlaybackInferredSelectionAsync()
        {
            // Returns false rather than failing, so the caller falls through to the next strategy.
            if (!UseInferredSelection)
                return false;
            
            IMacroBaseNode thisMacro = Util.FindParentNode<IMacroBaseNode>(this);
            if (thisMacro == null)
                return false;

            // Get the start object
            long lObjectHandleOffset = 0; // where our actual record list should start
            // The walk starts at the macro's last entity; when that handle is 0 it starts at the
            // first entity, and offsets then count from 1.
            Autodesk.AutoCAD.DatabaseServices.Handle hStart = thisMacro.LastEntity;
            if (hStart.Value == 0)
            {
                hStart = Internal.Utils.EntFirst().Handle; // returns SSID
                if (hStart.Value == 0)
                    return false;

                lObjectHandleOffset = 1; // LastEntity is a default-initialized handle, which later gets incremented...so the actual first is one more
            }

            ObjectId startid = Util.curDb().GetObjectId(false, hStart, 0);
            if (startid.IsNull || !startid.IsValid)
                return false;

            // Find all the objects
            List<ObjectId> entities = new List<ObjectId>(m_inferredSelectionOffsets.Count);

            // Each offset counts EntNext steps from the start. For example, offset 3 with a start
            // offset of 0 takes three steps. A missing entity along the way stops inference as a
            // whole.
            foreach (long pos in m_inferredSelectionOffsets)
            {
                ObjectId curEnt = startid;
                for (long i = lObjectHandleOffset; i < pos; i++)
                {
                    curEnt = Internal.Utils.EntNext(curEnt, true);
                    if (curEnt.IsNull || !curEnt.IsValid)
                        return false;
                }

                entities.Add(curEnt);
            }

            // Select them
            bool bRet = await SetSelectionInternalAsync(SelectionSet.FromObjectIds(entities.ToArray())) == InvokeStatus.OK;
            if (bRet)
                SilentlyInvokeChildren();

            return bRet;
        }

        // Dumps any virtual input that we know how to handle.
        protected virtual void SilentlyInvokeChildren()
        {
            foreach (INode iNode in Children)
            {
                if (!Internal.DebugUtil.Verify(iNode != null))
                    return;

                FireNodeModified(new NodeModifiedEventArgs(iNode, NodeModifiedEventArgs.EventId.SilentInvoke));
            }
        }

        // Returns whether the supplied child node is worth calling InvokeAsync() on ourselves,
        // or if we'll wind up just showing a QuestionDlg asking about problems entering PICK mode.
        // Only applies to the single-selection-point Macros since they're the only one that
        // can prompt an ad-hoc selection point.
        protected bool EntSelWillHit(IInvokable ichild)
        {
            GetPointNode gpNode = null;
            if (ichild is GetPointNode)
                gpNode = (GetPointNode) ichild;
            else
                return true; // unknown

            // Only a stored 3D point can be tested here; anything else is treated as a hit, so
            // playback goes ahead.
            if ((gpNode.Data is Point3d) == false)
                return true; // unknown

            Editor ed = Util.curDoc().Editor;
            // Probes the recorded point without user interaction to see whether a pick there would
            // find an object.
            Autodesk.AutoCAD.EditorInput.PromptNestedEntityOptions neo = new PromptNestedEntityOptions("");
            neo.AllowNone = true;
            neo.UseNonInteractivePickPoint = true;
            neo.NonInteractivePickPoint = gpNode.RelativePoint;

            try {
                PromptEntityResult pr = ed.GetNestedEntity(neo);

                // Use our own code, as PromptNestedEntityResult.Status will always be OK with AllowNone==true
                if (pr.ObjectId != ObjectId.Null)
                    return true;

                return false;
            }
            catch {
                return false;
            }
        }

        // Invokes our children, if we want to.  Makes use of PreviousInput if appropriate.
        protected override async System.Threading.Tasks.Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus ret = CheckCanInvoke();
            if (ret != InvokeStatus.OK)
                return ret;

            Document doc = Util.curDoc();
            Editor ed = Internal.DebugUtil.Verify(doc != null) ? doc.Editor : null;

            if (!Internal.DebugUtil.Verify(ed != null))
                return InvokeStatus.Cancel;

            // A paused node hands the selection to the user before any automatic strategy is
            // tried.
            if (Paused == true)
                return await InvokeInteractiveAsync();

            if (IsEntSel)
            {
                // Entsel with lastselection - we don't need to save a selection, we need to do the points on top of it
                if (!RecordedValidSelection)
                    return InvokeStatus.OK;

                // Cheat a bit - only one kid for EntSel ever
                IInvokable child = Children[0] as IInvokable;
                if (null == child)
                    return InvokeStatus.OK;

                Util.ZoomForSelect(this);

                if (EntSelWillHit(child)) 
                    return await child.InvokeAsync(); // This invokes a click pt
                else
                    return await WannaContinueAsync(ErrorType.UserCorrectable);
            }

            // Try to auto-magically make the selection
            if (await DoPlaybackInferredSelectionAsync())
                return InvokeStatus.OK;

            if (UsePlaybackPickfirst)
            {
                // A runtime option - recorder remembered a selection at record-time, playback doesn't
                return await DoPlaybackPickfirstAsync();
            }

            if (UsedPickfirstAtRecordTime)
            {
                // The implied selection might just be this SelectObjectsNode; in the event of SkipSelect(false)
                SelectionSet ssetImplied = Util.GetImplied();
                if (ssetImplied != null && ssetImplied.Count > 0)
                    return await SetSelectionInternalAsync(ssetImplied);

                return InvokeStatus.Continue;
            }

            // Errr...if there's no real selection, there's no use invoking the point, is it?
            if (!RecordedValidSelection)
            {
                await CmdUtil.RunCommandAsync("");// Just to be clean & consistent
                return InvokeStatus.OK;
            }

            m_gotSS = false;
            // When a selection is already active, nesting starts at 1, so the loop stops once that
            // outer prompt has been answered.
            int nInitialNestingLevel = (Util.IsSelectionActive == true) ? 1 : 0;
            m_selectionNesting = nInitialNestingLevel;
            // These handlers track nested selection prompts and whether one of them ended with a
            // non-empty set; they are removed in the finally block.
            ed.PromptingForSelection += new Autodesk.AutoCAD.EditorInput.PromptSelectionOptionsEventHandler(ed_PromptingForSelection);
            ed.PromptedForSelection += new Autodesk.AutoCAD.EditorInput.PromptSelectionResultEventHandler(ed_PromptedForSelection);
            Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor monitor = Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitorServices.Instance().GetCommandLineMonitor(Util.curDoc());
            monitor.SelectOperation += new Autodesk.AutoCAD.Internal.PreviousInput.SelectOperationEventHandler(m_monitor_SelectOperation);
            int pickAuto = Convert.ToInt32(ApplicationServices.Core.Application.GetSystemVariable("PICKAUTO"));
            // PICKAUTO is set to 0 during replay, so the recorded picks behave the same way each
            // time; its value is restored in the finally block.
            ApplicationServices.Core.Application.SetSystemVariable("PICKAUTO", 0);
            try
            {
                var siblings = Children;
                // The loop stops once nesting drops below the starting level, meaning the
                // selection prompt has finished.
                for (int iChild = 0; iChild < siblings.Count && m_selectionNesting >= nInitialNestingLevel; iChild++)
                {
                    IInvokable invokable = siblings[iChild] as IInvokable;
                    if (invokable != null)
                    {
                        //if this is the last node in the macro, don't repeat the command the ENTER was just the end of a command.
                        if (iChild == siblings.Count - 1 && invokable is IGetInputNode && ((IGetInputNode)invokable).IsEnter)
                        {
                            // and if the selection was actually interactive and not inferred or pickfirst.
                            if(SinglePick == false && monitor.LastNotifiedSSGetCount == 0)
                                break;
                        }
                        InvokeStatus invokeStatus = await invokable.InvokeAsync();
                        if (invokeStatus != InvokeStatus.OK)
                            return invokeStatus;
                    }
                }
            }
            finally
            {
                ed.PromptingForSelection -= new Autodesk.AutoCAD.EditorInput.PromptSelectionOptionsEventHandler(ed_PromptingForSelection);
                ed.PromptedForSelection -= new Autodesk.AutoCAD.EditorInput.PromptSelectionResultEventHandler(ed_PromptedForSelection);
                monitor.SelectOperation -= new Autodesk.AutoCAD.Internal.PreviousInput.SelectOperationEventHandler(m_monitor_SelectOperation);
                ApplicationServices.Core.Application.SetSystemVariable("PICKAUTO", pickAuto);
            }

            // A single pick is accepted even without a completed selection set; otherwise the user
            // is asked whether to continue.
            if (m_gotSS || SinglePick)
                return InvokeStatus.OK;
            else
                return await WannaContinueAsync(ErrorType.UserCorrectable);
        }

        void ed_PromptingForSelection(object sender, Autodesk.AutoCAD.EditorInput.PromptSelectionOptionsEventArgs e)
        {
            m_selectionNesting++;
        }

        void ed_PromptedForSelection(object sender, Autodesk.AutoCAD.EditorInput.PromptSelectionResultEventArgs e)
        {
            // After a set has been accepted, later prompt results are ignored.
            if (m_gotSS)
                return;

            // PromptSelectionResults can nest when selection members prompt, so...
            m_selectionNesting--;

            // Only check results at the lowest level.
            if (m_selectionNesting > 0)
                return;

            // Success needs status OK and at least one object; an empty set counts as a failure.
            m_gotSS = e.Result.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK
                        && e.Result.Value != null && e.Result.Value.Count > 0;
        }

        void m_monitor_SelectOperation(object sender, Autodesk.AutoCAD.Internal.PreviousInput.SelectOperationEventArgs e)
        {
        }

        /// <summary>
        /// Maps the error handler's answer: OK continues past this node, Interact switches to a
        /// manual selection, and anything else is returned unchanged.
        /// </summary>
        protected async System.Threading.Tasks.Task<InvokeStatus> WannaContinueAsync(ErrorType errType)
        {
            InvokeStatus ret = ErrorHandler(errType, "", false, false);

            Editor ed = Util.curDoc().Editor;

            if (ret == InvokeStatus.OK)
            {
                //ok to continue
                return InvokeStatus.Continue;
            }
            else if (ret == InvokeStatus.Interact)
            {
                return await InvokeInteractiveAsync();
            }
            else
            {
                return ret;
            }
        }

        public override bool Visible
        {
            get
            {
                // A selection that used pickfirst at record time is never shown.
                if(UsedPickfirstAtRecordTime)
                    return false;

                //we know we're manual
                if (IsManual == true)
                    return true;

                if(!m_recordingCompleted)
                    return true;

                return false;
            }
        }    

        internal bool IsManual
        {
            // Note - cannot reuse the m_isEntSel flag since we need to support user override.
            // SelectObjectsNode is used for both kselect and select, so they can't be 3 sets
            // of bits
            get { return m_SSGetIsManual; }
            set
            {
                if (m_SSGetIsManual != value)
                {
                    m_SSGetIsManual = value;
                    FireNodeModified();
                }
            }
        }

        // Indicates whether we recorded a valid, non-empty selection
        internal bool RecordedValidSelection
        {
            get { return m_recordedValidSelection; }
            set
            {
                // Assigning any value marks recording as complete, even when the value does not
                // change.
                m_recordingCompleted = true;
                if (m_recordedValidSelection != value)
                {
                    m_recordedValidSelection = value;
                    FireNodeModified();
                }
            }
        }

        #endregion //SelectObjectsNode specific methods
        #region InvokableNode overrides
        protected override async System.Threading.Tasks.Task<InvokeStatus> InvokeInteractiveAsync()
		{
			if(Internal.DebugUtil.Verify(Util.curDoc() != null) == false)
				return InvokeStatus.Cancel;
			Editor ed = Util.curDoc().Editor;

			// Clears the implied selection so that the user starts from an empty set.
			ed.SetImpliedSelection((SelectionSet)null);
			try
			{
				ed.PromptedForPoint += new PromptPointResultEventHandler(ed_PromptedForPoint);
				ed.PromptedForCorner += new PromptPointResultEventHandler(ed_PromptedForCorner);

				// While a selection is already running, the method keeps pausing for input until
				// it ends; a cancel aborts at once.
				if (Util.IsSelectionActive == true)
				{
					// SelectObjectsModeNode* is actually invoking a selection right now, let that to run its course.
                    InvokeStatus ret;
                    do
                    {
                        ret = await CmdUtil.PauseForInputAsync(this) == PromptStatus.Cancel ? InvokeStatus.Cancel : InvokeStatus.OK;
                        if (ret == InvokeStatus.Cancel)
						    return InvokeStatus.Cancel;
                    } while (Util.IsSelectionActive == true);

                    return InvokeStatus.OK;

				}
				else
				{
					PromptSelectionResult ssget = ed.GetSelection();
					// An empty or cancelled selection cancels the command and stops playback.
					if (ssget.Status != PromptStatus.OK || ssget.Value.Count == 0)
					{
                        await CmdUtil.RunCommandAsync(null);
                        return InvokeStatus.Cancel;
					}

					return await SetSelectionInternalAsync(ssget.Value);
				}
			}
			finally
			{
				ed.PromptedForPoint -= new PromptPointResultEventHandler(ed_PromptedForPoint);
				ed.PromptedForCorner -= new PromptPointResultEventHandler(ed_PromptedForCorner);
			}
		}

		void ed_PromptedForCorner(object sender, PromptPointResultEventArgs e)
		{
			ed_PromptedForPoint (sender, e);
		}

		/// <summary>
		/// Stores the user's point with the last recorded point node, so later nodes can offset
		/// their recorded points from it.
		/// </summary>
		void ed_PromptedForPoint(object sender, PromptPointResultEventArgs e)
		{
			if (e.Result.Status != PromptStatus.OK)
				return;

			GetPointNode ptnode = Util.FindLastRecordedNode<GetPointNode>(this);

			// Goes back past point nodes whose data is not a 3D point.
			while (ptnode != null && (ptnode.Data is Point3d == false))
				ptnode = Util.FindPreviousSibling<GetPointNode>(ptnode);

			if(ptnode == null)
				return;

			MacroNode md = Util.FindParentNode<MacroNode>(this);
			if(Internal.DebugUtil.Verify(md != null) == false)
				return;

			md.LastPausedPoint = e.Result.Value;
			md.LastPausedPointNode = ptnode;
		}
        protected virtual async System.Threading.Tasks.Task<InvokeStatus> SetSelectionInternalAsync(SelectionSet sset)
        {
            // Because of -Selection, sset can theoretically be null, but shouldn't in practice
            if (!Internal.DebugUtil.Verify(sset != null))
                return InvokeStatus.Cancel;

            Editor ed = Util.curDoc().Editor;

            await CmdUtil.RunCommandAsync(sset);// SSGET
            // A multi-point prompt needs an extra Enter to close; a single pick already ends by
            // itself.
            if (SinglePick == false)
                await CmdUtil.RunCommandAsync(""); // Terminate original prompt

            return InvokeStatus.OK;
        }

        // Inferred selection is used when the macro can deduce the selection on its own, because
        // it's made up of objects that were returned via variables.
        // It's not as good as recording it, since any new objects will break it, but we can play it back even if
        // the recorder isn't in playing mode, so it's great for macros that want to use it
        public void SetInferredSelection(ObjectIdCollection sset)
        {
            // Offsets are cleared first, so any failed or unsupported case leaves inference turned
            // off.
            m_inferredSelectionOffsets.Clear();
            if (sset == null || sset.Count == 0)
                return;

            // For legacy recording mode, we don't have the option to turn it on
            // or off (since the flag-assigning functions are documented and therefore can't change)
            // nor to stop recording the selection (primarily because the recorder considers the screen
            // selection active right now)
            if (!m_allowInferredSelection)
                return;

            // SelectObjectNodes are not supposed to use PreviousInput, but RestoreNextOperandNode is
            if (!(this is IPickfirstNode) && m_usedPickfirstAtRecordTime)
                return;

            // Make sure all our children nodes can promise to be ready for this, especially KEYWORD
            IDocumentData docdata = RecorderServices.Instance().GetDocumentData();
            if (docdata == null)
                return;
            
            // If this is from the legacy recorder, we can ignore the LastEntityAware condition
            Recorder rec = (docdata.MacroRecorder as Recorder);
            if (rec == null)
                return;

            if (!Internal.DebugUtil.Verify(rec.IsRecording, "SetInferredSelection() should only be called while recording"))
                return;

            // Get the start object
            try
            {
                ObjectId startid;
                long lObjectHandleOffset = 0; // where our actual record list should start
                // The numbering must match the playback walk: a zero last entity starts at the
                // first entity with offset 1.
                if (rec.LastEntity.Value == 0)
                {
                    startid = Internal.Utils.EntFirst();// returns SSID
                    lObjectHandleOffset = 1; // LastEntity is a default-initialized handle, which later gets incremented...so the actual first is one more
                }
                else
                    startid = Util.curDb().GetObjectId(false, rec.LastEntity, 0);

                if (startid.IsNull || !startid.IsValid)
                    throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);

                // Find all the objects
                foreach (ObjectId o in sset)
                {
                    long lPos = GetEntityOffset(startid, o) + lObjectHandleOffset;

                    // A bare start offset means the object was not reachable by walking forward
                    // from the start (unless it is the first entity itself), so the whole
                    // inference is dropped.
                    if (lPos == lObjectHandleOffset && (lPos == 0 || o != startid))
                    {
                        // Okay, the object exists, but it's somewhere the playback mode can't get to 
                        // (including calls to “_Last”)
                        m_inferredSelectionOffsets.Clear();
                        return;
                    }

                    m_inferredSelectionOffsets.Add(lPos);
                }
            }
            catch (Runtime.Exception ex)
            {
                m_inferredSelectionOffsets.Clear();

                // We might not allow all types of selections
                if (ex.ErrorStatus != Runtime.ErrorStatus.InvalidInput)
                    throw;
            }
        }

        /// <summary>
        /// Counts EntNext steps from start to end. It returns 0 when end is never reached, so 0
        /// doubles as "not found" and as "end is start".
        /// </summary>
        protected long GetEntityOffset(ObjectId start, ObjectId end)
        {
            long ret = 0;
            ObjectId cur = start;
            // Handles only increase along the walk, so the search stops once it has passed the
            // target handle.
            while (end.Handle.Value >= cur.Handle.Value)
            {
                if (cur == end)
                    return ret;

                cur = Internal.Utils.EntNext(cur, true);
                if (cur.IsNull || !cur.IsValid)
                    break;

                ret++;
            }

            return 0;
        }

        protected Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor Monitor
        {
            get
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Util.curDoc();

                if (doc == null)
                    return null;

                return Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc);
            }
        }

        public override bool IsEditable
		{
			get { return false; }
		}

        public override void SetValue(object newValue)
		{

		}

		#endregion //InvokableNode overrides

		internal static string kAcMrSelect = "ACMRSELECT";

		#region member variables
        private bool m_gotSS = false;
        private bool m_isEntSel = false;
        private bool m_SSGetIsManual = false;
        private bool m_recordedValidSelection = false;
        private bool m_recordingCompleted = false;
        private bool m_usedPickfirstAtRecordTime = false;
        private bool m_usePlaybackPickfirst = false;
        private bool m_singlePick = false;

        // Contains the handle sequence from lastentity, in our arbitrary numbering of handles
        private List<long> m_inferredSelectionOffsets = new List<long>();
        
        private bool m_useInferredSelection = true;
        private bool m_allowInferredSelection = true;
        private bool m_allowImpliedSelection = true;

        private int m_selectionNesting = 0;

		#endregion //member variables
	}
}
