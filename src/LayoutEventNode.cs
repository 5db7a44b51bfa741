/*
 * Records one layout operation (its layout name, a second name and the kind of event) and replays
 * it by sending the LAYOUT command's input step by step. The three fields are saved and restored
 * through BagExchangeData after the base class data. On playback InvokeAsyncImp checks its own and
 * the base status first. It then sends the command, an option picked from the event type, the name
 * and, for some event types, the second name.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable()]
    class LayoutEventNode : CommonNode, ILayoutEventNode
    {
        string name;
        string newName;
        LayoutEventType eType;

        public LayoutEventNode()
            : base()
        {
        }

        public LayoutEventNode(string aName, string aNewName, LayoutEventType ev)
            : base()
        {
            eType = ev;
            name = aName;
            newName = aNewName;
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        /// <summary>
        /// The base data goes first, then the three fields under fixed keys, with the same call for
        /// saving and loading.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            this.BagExchangeDataHelper("name", ref name, bSave);
            this.BagExchangeDataHelper("newName", ref newName, bSave);
            this.BagExchangeDataHelper("eType", ref eType, bSave);
        }

        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status;
            // If either this check or the base invocation is not OK, that status is returned as is
            // and no command input is sent.
            status = CheckCanInvoke();
            if (status != InvokeStatus.OK)
            {
                return status;
            }

            status = await base.InvokeAsyncImp();
            if (status != InvokeStatus.OK)
            {
                return status;
            }
            // Each string is sent as its own input step. For a Switched event on layout "A" the
            // steps are _LAYOUT, _Set, then A.
            await CmdUtil.RunCommandAsync("_LAYOUT");
            // An event type not listed here sends no option, so the layout name follows _LAYOUT
            // directly.
            switch (eType)
            {
                case LayoutEventType.Created:
                    await CmdUtil.RunCommandAsync("_New");
                    break;
                case LayoutEventType.Switched:
                    await CmdUtil.RunCommandAsync("_Set");
                    break;
                case LayoutEventType.Removed:
                    await CmdUtil.RunCommandAsync("_Delete");
                    break;
                case LayoutEventType.Copied:
                    await CmdUtil.RunCommandAsync("_Copy");
                    break;
                case LayoutEventType.Renamed:
                    await CmdUtil.RunCommandAsync("_Rename");
                    break;
            }

            await CmdUtil.RunCommandAsync(name);

            // This relies on the enum's numeric order: every type ordered at or after Copied also
            // sends newName as the target name.
            if (eType >= LayoutEventType.Copied)
            {
                await CmdUtil.RunCommandAsync(newName);
            }

            return InvokeStatus.OK;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public LayoutEventType EventType
        {
            get
            {
                return eType;
            }
        }

    }
}
