/*
 * Records and replays a distance input step that may have child nodes, such as a picked point,
 * recorded beneath it. Playback goes to the children only when there are any and the playback flag
 * is set; otherwise the base node replays the stored distance. Setting a new distance rescales the
 * last child's relative point about its base point so the children reproduce that length, and
 * clears the flag when it cannot. The flag is saved and restored with the node's data bag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.JsonSerializable;
using Autodesk.AutoCAD.Internal.PreviousInput;


namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable]
    class GetDistanceNode : GetInputNode, IGetDistanceNode
    {
        /// <summary>
        /// Starts true so recorded children replay; only SetValue clears it, and it is set back to
        /// true after a successful rescale.
        /// </summary>
        private bool m_bPlaybackChildren = true;

        public GetDistanceNode()
            : base()
        {
        }

        public GetDistanceNode(CommandLineMonitor monitor, GetInputEventArgs e)
            : base(monitor, e)
        {
        }


        #region jason
        public override void FromJsonNode([DisallowNull] JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }
        #endregion

        #region Data Exchange
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            // Persisting the flag keeps a restored node from replaying children after an edit
            // turned them off.
            BagExchangeDataHelper<bool>("m_bPlaybackChildren", ref m_bPlaybackChildren, bSave);
        }
        #endregion

        #region invoke
        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.OK)
                return status;

            if (IsEnter || IsCancel || Paused)
                return await base.InvokeAsyncImp();

            // With no children, or once an edit turned them off, the stored distance itself is
            // replayed.
            if (Children.Count == 0 || !m_bPlaybackChildren)
                return await base.InvokeAsyncImp();

            if (Children.Count > 0)
                return await base.InvokeChildrenAsync();
            else
                return InvokeStatus.OK;
        } // InvokeAsyncImp
        #endregion

        public override object Data
        {
            set
            {
                base.Data = value;

                // Fires Modified on every assignment so listeners refresh.
                FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified));
            }
        }

        public override void SetValue([DisallowNull] object newValue)
        {
            try
            {
                if (newValue == null)
                    throw new ArgumentNullException("newValue");

                object origValue = m_data;

                base.SetValue(newValue);

                if (Children.Count > 0)
                {
                    if (m_data == null)
                    {
                        m_bPlaybackChildren = false;
                        return;
                    }
                    // Both values are cast to double here; a missing original counts as 0.
                    double dOrigValue = origValue == null ? 0.0 : (double)origValue;
                    double dNewValue = (double)m_data;

                    GetPointNode gpNode = Children[Children.Count - 1] as GetPointNode;

                    if (gpNode != null && gpNode.Relative)
                    {
                        Point3d basePoint = (Point3d)((ICommandLineNode)gpNode.GetRelativeBasePoint(false)).Data;
                        Vector3d origVector = ((Point3d)gpNode.Data) - basePoint;

                        if (InputMode == InputModes.AreaMode || InputMode == InputModes.OrderMode)
                        {
                            m_bPlaybackChildren = false;
                            return;
                        }

                        // A zero distance would collapse the point onto its base point, so the
                        // distance replays directly instead.
                        if (Util.FuzzZero(dNewValue))
                        {
                            m_bPlaybackChildren = false;
                            return;
                        }

                        // no scaling possible
                        if (Util.FuzzZero(dOrigValue))
                            dOrigValue = origVector.Length;
                        // Example: original 5, new 10, point offset (3,4,0) from the base point;
                        // the factor 2 moves it to base plus (6,8,0). If the original distance was
                        // zero, the offset length is used instead, so the offset ends with length
                        // 10.
                        gpNode.SetValue(basePoint + origVector.TransformBy(Matrix3d.Scaling(dNewValue / dOrigValue, basePoint)));
                        m_bPlaybackChildren = true;
                    }
                }
            }
            finally
            {
                FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified));
            }
        }
    }  // GetDistanceNode
}
