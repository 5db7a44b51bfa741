/*
 * A hidden selection point that also records the view in effect when it was created. The recording
 * constructors and Initialize read the current view's height and center; the parameterless
 * constructor skips this, so a loaded node gets them from BagExchangeData. The Z coordinate is
 * kept.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;


namespace Autodesk.AutoCAD.MacroRecorder
{
	internal class SelectObjectsPointNode : GetPointNode
	{
		public SelectObjectsPointNode(Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor monitor, Autodesk.AutoCAD.Internal.PreviousInput.GetInputEventArgs ea)
			: base(monitor, ea)
		{
            // Needs a current document with an editor, because the view is read from it.
            CommonCreation();
		}

		public SelectObjectsPointNode(Autodesk.AutoCAD.Internal.PreviousInput.CommandLineMonitor monitor, Point3d pt) : base(pt, true)
        {
            CommonCreation();
        }

		public SelectObjectsPointNode()
		{
			
		}

        /// <summary>
        /// Lets a node made with the parameterless constructor capture the current view later.
        /// </summary>
        public void Initialize()
        {
            CommonCreation();
        }

        private void CommonCreation()
        {
            ViewTableRecord curView = Util.curDoc().Editor.GetCurrentView();
            m_viewHeight = curView.Height;
            m_viewCenter = curView.CenterPoint;
        }

        public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            // The base point data is exchanged first; the view height and center are stored under
            // their own keys.
            BagExchangeDataHelper("m_viewHeight", ref m_viewHeight, bSave);
            BagExchangeDataHelper("m_viewCenter", ref m_viewCenter, bSave);
        }

        /// <summary>
        /// Returning false keeps the recorded Z value instead of discarding it.
        /// </summary>
        protected override bool DiscardZ()
        {
            return false;
        }

        /// <summary>
        /// The height of the AcDbViewTableRecord when this was recorded
        /// </summary>
        public double ViewHeight
        {
            get { return m_viewHeight; }
        }

        /// <summary>
        /// The center of the AcDbViewTableRecord when this was recorded
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point2d ViewCenter
        {
            get { return m_viewCenter; }
        }

        public override bool Visible
        {
            get { return false; }
        }

        private Autodesk.AutoCAD.Geometry.Point2d m_viewCenter;
        private double m_viewHeight;
    }
}
