using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorderMgd;

using System;
using System.Threading.Tasks;

using AutoCAD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AC = Autodesk.AutoCAD.ApplicationServices.Core;
using ACE = Autodesk.AutoCAD.EditorInput;
using ACD = Autodesk.AutoCAD.DatabaseServices;
using ACG = Autodesk.AutoCAD.Geometry;
namespace Autodesk.AutoCAD.MacroRecorder
{
    internal class OPMObjectFilterNode :  CommonNode, IOPMObjectFilterNode
    {
        protected Guid m_entityGuid;
        protected string m_entityName;

        public OPMObjectFilterNode()
        {
        }

        public OPMObjectFilterNode(Guid entityGuid, string entityName)
        {
            m_entityGuid = entityGuid;
            m_entityName = entityName;
        }

        // IJsonSerializable
        public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_entityGuid",                      ref m_entityGuid,                 bSave);
            BagExchangeDataHelper("m_entityName",                      ref m_entityName,                 bSave);
        }

        // IInvokable
        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            // Playback requires an implied selection from the property inspector; without one the
            // node cancels instead of running its children.
            InvokeStatus ret                                         = CheckCanInvoke();
            if (ret != InvokeStatus.OK)
                return ret;

           // This is one method we can check to ensure there's a valid Property Inspector ImpliedSelection
            // If there isn't a valid Property Inspector ImpliedSelection, KABOOM!
            // Update the play button is not the only thing the Property Inspector does to ImpliedSelection
            // all the commands that the user invokes on the property inspector will also use the ImpliedSelection to modify the drawing
            // Instead, let's do a manual check here...
            if (Utils.ImpliedSelectionIsActive == false)
                return InvokeStatus.Cancel;

            return await InvokeChildrenAsync();
        }

        public Guid EntityCLSID
        {
            get { return m_entityGuid; }
        }

        public string EntityName
        {
            get { return m_entityName; }
        }
    }
}
