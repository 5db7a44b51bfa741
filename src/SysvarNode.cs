/*
 * Records a system variable's name and value, and on playback writes that value back. The two
 * fields are saved and restored through BagExchangeData. Before playback, StateSetupImp asks the
 * enclosing macro node to suspend the state tied to this variable. InvokeAsyncImp then sets the
 * variable and runs the base invocation.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable()]
    class SysvarNode : CommonNode, ISysvarNode
    {
        string m_sysvarName;
        object m_value;

        public SysvarNode()
            : base()
        {
        }

        public SysvarNode(string name, object val)
            : base()
        {
            m_value = val;
            m_sysvarName = name;
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            this.BagExchangeDataHelper("sysvarName", ref m_sysvarName, bSave);
            this.BagExchangeDataHelper("value", ref m_value, bSave);
        }

        /// <summary>
        /// If no enclosing macro node is found, the verify check fails and nothing is suspended;
        /// setup still counts as done.
        /// </summary>
        protected override void StateSetupImp()
        {
            base.StateSetupImp();
            MacroNode macroNode;
            macroNode = Util.GetMacroNode(this) as MacroNode;
            if (!DebugUtil.Verify(macroNode != null))
            {
                return;
            }
            // This state is keyed by the variable's name, so it covers only this one system
            // variable.
            macroNode.StatesStack.SuspendState(new SysvarStateDisabler(m_sysvarName), true);
        }

        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status;
            status = CheckCanInvoke();
            if (status != InvokeStatus.OK)
            {
                return status;
            }

            // Try setting the value.
            // Read-only sysvars will get an ErrorStatus::InvalidInput, and the caller can eat that error.
            try
            {
                Application.SetSystemVariable(m_sysvarName, m_value);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // A read-only variable fails with InvalidInput, and that error is ignored. Any
                // other AutoCAD error leaves the method, and the base invocation is skipped.
                if (e.ErrorStatus != ErrorStatus.InvalidInput)
                {
                    throw e;
                }
            }
            // This is reached even when the value was rejected as invalid input.
            return await base.InvokeAsyncImp();
        }

        public string Name
        {
            get
            {
                return m_sysvarName;
            }
        }

        public Object Value
        {
            get
            {
                return m_value;
            }
        }
    }
}
