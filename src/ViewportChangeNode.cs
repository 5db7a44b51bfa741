/*
 * A macro node that keeps the two integers from a view-change event and replays them on playback.
 * Both values are saved and loaded through BagExchangeData. If the node cannot be invoked, an
 * error dialog is shown and Cancel is returned; otherwise the result is OK.
 */
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.EditorInput;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using System.Text.Json;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
	internal class ViewportChangeNode : CommonNode
	{
		protected int mX;
		protected int mY;

		public ViewportChangeNode() : base() { }

		public ViewportChangeNode(ViewChangeEventArgs e) : base() 
		{
			mX = e.UsedX;
			mY = e.UsedY;
		}

		public override void FromJsonNode(JsonNode jsonNode)
		{
			base.FromJsonNode(jsonNode);
		}

		protected override void BagExchangeData(bool bSave)
		{
			base.BagExchangeData(bSave);
			BagExchangeDataHelper("mX", ref mX, bSave);
			BagExchangeDataHelper("mY", ref mY, bSave);
		}

		protected override async Task<InvokeStatus> InvokeAsyncImp()
		{
			// validate the state (acall is not available)
			if (!CanInvokeImp)
			{
				// we just report the error and return, assuming the user will manually stop the playback
				RecorderServices.Instance().TaskDialogUtilities.Error(true, LocalResources.CANNOT_CONTINUE_PLAYBACK);
				return InvokeStatus.Cancel;
			}

			// An X of -2 picks the cycle branch, and Y is then not used.
			if (mX == -2)
			{
				Utils.ViewportCycle();
			}
			else
			{
				Utils.ViewportChange(mX, mY);
			}
			return InvokeStatus.OK;
		}
	}
}
