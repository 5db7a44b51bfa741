/*
 * Holds a macro command node whose name comes from a resource format string, and saves or loads
 * that name after the base node's data. While its base invocation runs, it keeps the handle of the
 * drawing's last entity, readable through LastEntity.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class MacroCommandNode : CommonNode, IMacroBaseNode
    {
        protected String m_name = "";

        public MacroCommandNode()
        {
        }

        public MacroCommandNode(String name)
        {
            // The given name is inserted into the NESTED_MACRO_COMMAND format; the parameterless
            // constructor leaves m_name empty until BagExchangeData fills it.
            m_name = String.Format(LocalResources.NESTED_MACRO_COMMAND, name);
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            BagExchangeDataHelper("m_name", ref m_name, bSave);
        }

        public String Name
        {
            get { return m_name; }
        }

        private Handle m_lastEntity = new Handle(0);
        public Handle LastEntity { get { return m_lastEntity; } }

        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.eReady)
                return status;

            if (Util.curDoc() == null)
                throw new InvalidOperationException("No document.");

            // Taken before the base invocation runs, so LastEntity shows the entity that was last
            // before this node's commands ran.
            m_lastEntity = Internal.Utils.EntLast().Handle;
            try {
                return await base.InvokeAsyncImp();
            } finally {
                // In finally, so the handle goes back to zero even when the base invocation
                // throws.
                m_lastEntity = new Handle(0);
            }
        }
    }
}
