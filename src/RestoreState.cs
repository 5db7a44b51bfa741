using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
	/// <summary>
	/// Saves OSMODE, TEXTEVAL, DYNMODE and the view on construction and puts the pause-time values
	/// back on Dispose, so one using block brackets each user pause.
	/// </summary>
	internal class PauseStateHelper : IDisposable
	{
		public PauseStateHelper()
			: this(null)
		{
		}

		public PauseStateHelper(INode node)
		{
			// save off those system variables we're about to restore
			mState.Add(new SysvarState("OSMODE", (Int16)0));
			// Each SysvarState is built with the value given here; OSMODE 0 and TEXTEVAL 1 are the
			// values this helper works with.
			mState.Add(new SysvarState("TEXTEVAL", (Int16)1));
			mState.Add(new SysvarState("DYNMODE", Util.GetNegativeDynmode()));
			mState.Add(new ViewState(null, true));

			// if restore view has been checked in the property of this node, restore to this view here
			mState.GetAt(StateFlag.Playback);
			if (node != null)
			{
				MacroNode macroNode = Util.GetMacroNode(node) as MacroNode;

				// A null node skips this block, so the macro's stored view, OSMODE and DYNMODE are
				// not applied for the pause.
				if (DebugUtil.Verify(macroNode != null) && DebugUtil.Verify(macroNode.State is State))
				{
					State state = macroNode.State;

					mbRestoreMacroView = macroNode.RestoreViewAtInput;

					if (mbRestoreMacroView)
					{
						// The recorded view is restored only when the macro asks for it; Dispose
						// checks the same flag so it never restores a view it never changed.
						state.RestoreItem<ViewState>(StateFlag.Playback);
					}
					state.RestoreItem("OSMODE", StateFlag.Playback);
					state.RestoreItem("DYNMODE", StateFlag.Playback);
				}


			}

			// TEXTEVAL is set for the pause whether or not a node was given.
			mState.RestoreItem("TEXTEVAL", StateFlag.Recording);
		}

		public void Dispose()
		{
			// if Continue Playback is hit, the system needs to restore state before pausing
			if (mbRestoreMacroView)
			{
				mState.RestoreItem<ViewState>(StateFlag.Playback);
			}
			mState.RestoreItem("OSMODE", StateFlag.Playback);
			mState.RestoreItem("DYNMODE", StateFlag.Playback);
			mState.RestoreItem("TEXTEVAL", StateFlag.Playback);
		}


		private State mState = new State();

		bool mbRestoreMacroView = false;
	}


	internal class CmdUtil
	{
		public static async Task<PromptStatus> PauseWhileCommandIsInProgressAsync(INode node, string cmdname)
		{
			// validate the input
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(cmdname)))
				throw new ArgumentException("cmdname");

			// validate the state 
			if (!DebugUtil.Verify(Util.curDoc() != null))
				return PromptStatus.Error;

			// if the command isn't active, then the editor is already waiting for input
			//    which means that we don't have to do anything
			if (!Utils.IsCommandActive(cmdname))
				return PromptStatus.OK;

			using (new PauseStateHelper(node))
			{
				// drop down from the current command 
				while ((Utils.IsCommandActive(cmdname)))
				{
					// A backslash sent through CommandAsync makes the editor wait for user input,
					// and each pass gives the user one input.
					PromptStatus status = await CmdUtil.RunCommandAsync("\\");
					if (status == PromptStatus.Error || status == PromptStatus.Cancel)
					{
						// Returning inside the using block still disposes the helper, so state is
						// put back on cancel or error too.
						return status;
					}
				}
			}
			return PromptStatus.OK;
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="node">correcly input at this node</param>
		/// <returns></returns>
		public static async Task<PromptStatus> PauseForInputAsync(INode node)
		{
			// Pausing needs a running command to feed; with none this reports Error and changes no
			// state.
			if (string.IsNullOrEmpty(Util.CurrentCommand()))
				return PromptStatus.Error;

			using (new PauseStateHelper(node))
			{
				return await CmdUtil.RunCommandAsync("\\");
			}
		}

		public static async Task<PromptStatus> RunCommandAsync(params object[] items)
		{
			Document doc = Util.curDoc();
			Editor ed = DebugUtil.Verify(doc != null) ? doc.Editor : null;
			if (!DebugUtil.Verify(ed != null))
				return PromptStatus.Cancel;
			// Failures raised by the command call are mapped to Cancel, so callers only ever see
			// OK or Cancel from here.
			try 
			{
				await ed.CommandAsync(items);
			}
			catch (Autodesk.AutoCAD.Runtime.Exception )
			{
				return PromptStatus.Cancel;
			}

			return PromptStatus.OK;
		}

		public static async Task CancelCommandAsync(string cmdname)
		{
			// validate the state 
			if (Util.curDoc() == null)
				return;

			// validate the input
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(cmdname)))
				return;

			int cnt = 0;
			// Depth 1 is taken as the outermost level, so this loop only cancels nested commands;
			// at most five attempts are made so a command that will not end cannot hang playback.
			while (CommandLineMonitorServices.Instance().CommandNestedDepth() > 1 && Utils.IsCommandActive(cmdname))
			{
                await CmdUtil.RunCommandAsync(null);

				// terminate infinite loop
				if (++cnt == 5)
					break;
			}
		}

		public static async Task CancelCommandAsync(INode node)
		{
			await CancelCommandAsync(Util.GetNodeCommandNameGlobal(node));
		}

		// This function removes all the unclosed commands launched by the plalyback
		// but one has to verify that the subsequent scripts contain params to RETURN
		// to those normal/hybrid commands , if not, the processing of macro will be wrong
		public static async Task CancelAllNestedCommandsAsync()
		{
			// validate the state 
			if (Util.curDoc() == null)
				return;

			int cnt = 0;
			// Same five-attempt limit as above, but cancels every nested level whatever command it
			// belongs to.
			while (CommandLineMonitorServices.Instance().CommandNestedDepth() > 1)
			{
				await CmdUtil.RunCommandAsync(null);

				// terminate infinite loop
				if (++cnt == 5)
					break;
			}
		}



	}
}
