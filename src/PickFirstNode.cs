/*
 * Records and replays a pickfirst (implied) selection. Replay uses interactive input when paused,
 * then tries inferred selection, then recorded pickfirst playback. Otherwise it runs the
 * kAcMrSelect command, replays the child selection nodes, closes the command, and checks with
 * SelectImplied that an implied selection exists. InvokeChildrenAsync honours a cancel-selection
 * child, and SetSelectionInternalAsync stores the resulting set as the editor's implied selection.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using System;
using System.Threading.Tasks;

using AutoCAD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AC = Autodesk.AutoCAD.ApplicationServices.Core;
using ACE = Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
internal class PickFirstNode : SelectObjectsNode, IPickfirstNode
{
    /// <summary>
    /// Set by InvokeChildrenAsync when the last child cancels the selection; cleared on each invoke
    /// and after loading.
    /// </summary>
    private bool m_bIsCancelled; // selection cancelled by user
 
    public   PickFirstNode()
    {
        m_bIsCancelled                             = false;
    }

    // IJsonSerializable
    public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
    {
        base.FromJsonNode(jsonNode);
        m_bIsCancelled                             = false;
    }

    public override bool Visible
    {
        get
        {
            // Hidden when no selection steps were recorded.
            return Children.Count > 0;
        }
    }

    // IInvokable
    protected override async Task<InvokeStatus> InvokeAsyncImp()
    {
        InvokeStatus ret                           = CheckCanInvoke();
        if (ret != InvokeStatus.OK)
            return ret;

        ret                                        = InvokeStatus.OK;
        m_bIsCancelled                             = false; // reset

        if (Paused)
        {
            return await InvokeInteractiveAsync();
        }

        if (await DoPlaybackInferredSelectionAsync())
        {
            return InvokeStatus.OK;
        }

        if (UsePlaybackPickfirst)
        {
            return await DoPlaybackPickfirstAsync();
        }

        // With no valid recorded selection, OK is returned and nothing is run.
        if (RecordedValidSelection == false)
        {
            return ret;
        }

        Editor ed = Util.curDoc().Editor;

        // Should use "_." before using command function
        await CmdUtil.RunCommandAsync(new Object[]
        {
            "_." + kAcMrSelect
        });

        // Run all the child nodes
        ret                                        = await InvokeChildrenAsync();

        // Continue from the children becomes OK; any other failure is passed back.
        if (ret != InvokeStatus.OK)
            return ret == InvokeStatus.Continue ? InvokeStatus.OK : ret;

        // When the select command is still waiting for input, an empty entry ends it.
        if (Util.IsCurrentCommand(kAcMrSelect))
        {
            await CmdUtil.RunCommandAsync(new Object[]
            {
                ""
            });
        }

        //Just in case the new select macro command did not terminate, terminate it.
        await CmdUtil.CancelCommandAsync(kAcMrSelect);

        // The implied selection is checked only when the user did not cancel; a failure asks the
        // user whether to go on.
        if (!m_bIsCancelled &&
            ed.SelectImplied().Status != ACE.PromptStatus.OK)
        {
            ret                                    = await WannaContinueAsync(ErrorType.UserCorrectable);
            return ret == InvokeStatus.Continue ? InvokeStatus.OK : ret;
        }

        return ret;
    }

    // IInvokable
    protected override async Task<InvokeStatus> InvokeChildrenAsync()
    {
        InvokeStatus ret                           = InvokeStatus.OK;

        // Scans backward for the latest cancel-selection child, and only the children after it are
        // replayed. Example: for [S1, Cancel, S2, S3], Cancel is found at 1, so S2 and S3 run.
        // With no cancel child, the base replays every child.
        for (int i = Children.Count - 1; i >= 0; i--)
        {
            SelectObjectsModeNode selno            = Children[i] as SelectObjectsModeNode;
            if (selno != null
                && selno.IsCancelSelection == true)
            {
                // The cancel is the final step, so nothing runs and the closing selection check is
                // skipped.
                if (i == Children.Count - 1)
                {
                    m_bIsCancelled                 = true;
                    return ret;
                }

                // Reuses i to go forward from just past the cancel node, stopping at the first
                // result that is not OK.
                for (i = i + 1; i < Children.Count; i++)
                {
                    IInvokable cn                  = Children[i] as IInvokable;
                    if (cn != null)
                    {
                        ret                        = await cn.InvokeAsync();
                        if (ret != InvokeStatus.OK)
                            return ret;
                    }
                }
                return ret;
            }
        }

        return await base.InvokeChildrenAsync();
    }

    protected override async Task<InvokeStatus> SetSelectionInternalAsync(ACE.SelectionSet sset)
    {
        // The chosen objects become the editor's implied selection for the commands that follow.
        ObjectIdCollection ids                 = sset.GetObjectIds();

        ACE.Editor ed                          = Util.curDoc().Editor;
        ed.SetImpliedSelection(ids);

        return InvokeStatus.OK;
    }

    // IcommandNode

        public string CommandNameLocal
        {
            get { return kAcMrSelect; }
        }

        public string CommandNameGlobal
        {
            get { return kAcMrSelect; }
        }

        public string CommandNameDisplay
        {
            get { return CommandNameLocal; }
        }

        public int CommandVersion
        {
            get { return 0; }
        }

        public Autodesk.AutoCAD.Runtime.CommandFlags CommandFlags
        {
            // No command flags are reported.
            get { return (Autodesk.AutoCAD.Runtime.CommandFlags)0; }
        }

        public ExtendedCommandFlags ExtendedCommandFlags
        {
            get { return ExtendedCommandFlags.None; }
        }

    public bool PlaybackInput
    {
    get { return true; }
    }

}
}
