/*
 * A macro node that keeps four float values and a split flag from a viewport resize event and
 * replays them through Utils.ViewportResize. All five fields are saved and loaded through
 * BagExchangeData. If the node cannot be invoked, an error dialog is shown and Cancel is returned;
 * otherwise the result is OK.
 */
using Autodesk.AutoCAD.Internal;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using System.Text.Json;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
	internal class ViewportResizeNode : CommonNode
	{
		protected float msX;
		protected float msY;
		protected float meX;
		protected float meY;
		protected bool mSplit;

		public ViewportResizeNode() : base() { }

		public ViewportResizeNode(ViewResizeEventArgs e) : base()
		{
			// The event values are cast to float here, so only float precision reaches the saved
			// macro and the replay.
			msX = (float)e.UsedSX;
			msY = (float)e.UsedSY;
			meX = (float)e.UsedEX;
			meY = (float)e.UsedEY;
			mSplit = e.UsedSplit;

		}

		public override void FromJsonNode(JsonNode jsonNode)
		{
			base.FromJsonNode(jsonNode);
		}

		protected override void BagExchangeData(bool bSave)
		{
			base.BagExchangeData(bSave);
			BagExchangeDataHelper("msX", ref msX, bSave);
			BagExchangeDataHelper("msY", ref msY, bSave);
			BagExchangeDataHelper("meX", ref meX, bSave);
			BagExchangeDataHelper("meY", ref meY, bSave);
			BagExchangeDataHelper("mSplit", ref mSplit, bSave);
		}

		protected override async Task<InvokeStatus> InvokeAsyncImp()
		{
			// validate the state  (acall is not available)
			if (!CanInvokeImp)
			{
				// we just report the error and return, assuming the user will manually stop the playback
				RecorderServices.Instance().TaskDialogUtilities.Error(true, LocalResources.CANNOT_CONTINUE_PLAYBACK);
				return InvokeStatus.Cancel;
			}

			Utils.ViewportResize(msX, msY, meX, meY, mSplit);

			return InvokeStatus.OK;
		}
	}
}
