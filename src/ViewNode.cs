using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Internal;
using System.Text.Json.Nodes;
using System.Text.Json;
using Autodesk.AutoCAD.JsonSerializable;
using System.Threading.Tasks;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
	/// <summary>
	/// Replays a recorded view either as an absolute view or as a delta from the previous view node
	/// of the same macro.
	/// </summary>
	internal class ViewNode : CommonNode, ISessionNode, INode, IJsonSerializable
	{
		/// <summary>
		/// A view can be reperesented by viewcenter, direction, width, height, twist, fieldwidth, fieldheight, lense
		/// </summary>
		protected SerializableSlimView mView;

		/// <summary>
		/// A incremental view can be reperesented by  vector{viewcenter}, vector{direction}, angle{twist}, ratio{width}, ratio{height}, ratio{lense}
		/// When restore incremental view, set the current view fields to the old * ratio if the vectors are added.
		/// </summary>
		protected SerializableViewDelta m_Delta;

		protected bool m_relative;

		static bool mbDefaultViewChangeIsRelative;

		public ViewNode() : base() { }

		public void Initialize()
		{
			// The delta is taken against the macro's last view before LastView is moved on, so
			// each node stores the change since the one before it.
			mView = new SerializableSlimView(Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView());
			MacroNode macroNode = Util.GetMacroNode(Util.GetActiveNode()) as MacroNode;
			if (DebugUtil.Verify(macroNode != null))
			{
				m_Delta = mView - macroNode.LastView;
				macroNode.LastView = mView;
			}

			m_relative = mbDefaultViewChangeIsRelative;
		}

		public override void FromJsonNode(JsonNode jsonNode)
		{
			base.FromJsonNode(jsonNode);
			// Keeps mView from staying null after a load that had no view, since InvokeAsyncImp
			// reads it without a check.
			if (mView == null)
			{
				mView = new SerializableSlimView(Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView());
			}
		}


		protected override void BagExchangeData(bool bSave)
		{
			base.BagExchangeData(bSave);
			BagExchangeDataHelper("mView", ref mView, bSave);
			BagExchangeDataHelper("m_Delta", ref m_Delta, bSave);
			BagExchangeDataHelper("m_relative", ref m_relative, bSave);
		}

		internal static void SetDefaultViewChangeIsRelative()
		{
			string text = HostApplicationServices.Current.MachineRegistryProductRootKey;

			// if the text is something like "1E581C61-6A74-44EC-8FA9-657921F2B26A:D", we need to remove ":D".
			int colon = text.LastIndexOf(':');
			if (colon > 0)
			{
				text = text.Substring(0, colon);
			}

			var path = text + "\\Applications\\AcMr";
			using (var key = Registry.LocalMachine.OpenSubKey(path))
			{
				if (key != null)
				{
					var value = key.GetValue("DefaultViewChangeIsRelative");

					if (value != null)
					{

						// Any stored value other than 1 means absolute; a missing key or value
						// also means absolute.
						mbDefaultViewChangeIsRelative = Convert.ToInt32(value) == 1;
						return;
					}
				}
			}

			mbDefaultViewChangeIsRelative = false;
		}

		protected override async Task<InvokeStatus> InvokeAsyncImp()
		{
			// CVPORT 1 is the paper space viewport. A view of the other space is only reported, and
			// playback goes on with OK.
			bool bIsModelViewport = (short)Application.GetSystemVariable("CVPORT") != 1;
			if (mView.IsPaperspaceView == bIsModelViewport)
			{
				if (bIsModelViewport)
				{
					Util.print(LocalResources.CANNOT_PLAY_MODEL_SPACE + "\n");
				}
				else
				{
					Util.print(LocalResources.CANNOT_PLAY_PAPER_SPACE + "\n");
				}
				return InvokeStatus.OK;
			}

			if (!CanInvokeImp)
			{
				// we just report the error and return, assuming the user will manually stop the playback
				RecorderServices.Instance().TaskDialogUtilities.Error(true, LocalResources.CANNOT_CONTINUE_PLAYBACK);
				return InvokeStatus.Cancel;
			}

			// The base step runs before the view is set, so in relative mode the delta is added to
			// the view as it stands after that step.
			InvokeStatus invokeStatus = await base.InvokeAsyncImp();

			SerializableSlimView serializableSlimView = null;
			if (m_relative)
			{
				// A relative node with no delta or an empty delta leaves the view unchanged.
				if (m_Delta != null && !m_Delta.IsNull())
				{
					serializableSlimView = new SerializableSlimView(Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView());
					// combine the delta with the current view to create a view
					serializableSlimView += m_Delta;
				}
			}
			else
			{
				serializableSlimView = mView;
			}

			if (serializableSlimView != null)
			{
				using (ViewTableRecord curView = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView())
					serializableSlimView.SetToView(curView);
			}

			return invokeStatus;
		}




		public override bool Visible
		{
			get
			{
				// if this is root node, must make it visible since some application want
				//  to delete the dynamically added nodes below it
				if (Parent == null)
					return true;

				// #257683, don't show the invisible view change action when the command node has pickfirst node before it
				if (Util.FindParentNode<IPickfirstNode>(this) != null)
					return false;

				// message from #257683 : but for consistency's sake, I suppose we should also make the view change node
				// invisible if it is nested under the SelectObjectsNode.
				if (Util.FindParentNode<ISelectObjectsNode>(this) != null)
					return false;

				return true;
			}
		}




		internal SerializableViewDelta Delta
		{
			get
			{
				return m_Delta;
			}
			set
			{
				m_Delta = value;
			}
		}

		public bool Relative
		{
			get
			{
				return m_relative;
			}
			set
			{
				// Setting the same value fires no modified event.
				if (m_relative == value)
				{
					return;
				}
				m_relative = value;
				FireNodeModified();
			}
		}
	}
}
