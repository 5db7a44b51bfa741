using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The root of a macro. It keeps the settings it was recorded with, applies them while it plays
   /// back and gives the user his own back at the end.
   /// </summary>
   [StateProviders(new Type[] { typeof(MacroStateProvider) })]
   public class MacroNode : CommonNode, IMacroNode, IStateAware
   {
      private string m_name = "";
      private State m_state = new State();
      private StatesStack m_statesStack = new StatesStack();
      private SerializableSlimView m_lastView;
      private bool m_restoreViewAtInput;
      private Handle m_lastEntity = new Handle(0);
      private SelectionSet m_initialImplied;

      public MacroNode()
      {
      }

      public MacroNode(string name)
      {
         m_name = name;
      }

      /// <summary>
      /// Creates a node of the class that the name gives, as a saved macro names its nodes.
      /// </summary>
      public static BaseNode CreateMacroNodeFromName(string name)
      {
         Type type = typeof(MacroNode).Assembly.GetType(name, true);
         return (BaseNode)Activator.CreateInstance(type, true);
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         BagExchangeDataHelper("m_name", ref m_name, bSave);
         BagExchangeDataHelper("m_restoreViewAtInput", ref m_restoreViewAtInput, bSave);
         BagExchangeDataHelper("m_lastView", ref m_lastView, bSave);
      }

      public override JsonNode ToJsonNode()
      {
         JsonNode jNode = base.ToJsonNode();
         jNode["State"] = m_state.ToJsonNode();
         return jNode;
      }

      public override void FromJsonNode(JsonNode jsonNode)
      {
         base.FromJsonNode(jsonNode);
         m_state.FromJsonNode(jsonNode["State"]);
      }

      public string Name
      {
         get { return m_name; }
      }

      public State State
      {
         get { return m_state; }
      }

      public StatesStack StatesStack
      {
         get { return m_statesStack; }
      }

      public bool RestoreViewAtInput
      {
         get { return m_restoreViewAtInput; }
      }

      public SerializableSlimView LastView
      {
         get { return m_lastView; }
         set { m_lastView = value; }
      }

      public Point3d LastPausedPoint { get; set; }

      public GetPointNode LastPausedPointNode { get; set; }

      /// <summary>
      /// The last entity of the drawing when playback started.
      /// </summary>
      public Handle LastEntity
      {
         get { return m_lastEntity; }
      }

      /// <summary>
      /// The pickfirst selection when playback started.
      /// </summary>
      public SelectionSet InitialImplied
      {
         get { return m_initialImplied; }
      }

      /// <summary>
      /// Takes the settings the macro is recorded with and the view it starts from.
      /// </summary>
      internal void StartRecording()
      {
         foreach (StateProvidersAttribute providers in GetType().GetCustomAttributes(typeof(StateProvidersAttribute), true))
            providers.Setup(this);
         m_state.GetAt(StateFlag.Recording);
         m_lastView = new SerializableSlimView(Util.curDoc().Editor.GetCurrentView());
      }

      protected override async Task<InvokeStatus> InvokeAsyncImp()
      {
         InvokeStatus status = CheckCanInvoke();
         if (status != InvokeStatus.OK)
            return status;

         // A macro recorded on another major version asks the user whether to go on.
         if (m_state.Items.OfType<VersionState>().Any(item => item.HasChanged(StateFlag.Recording, StateFlag.Current))
            && RecorderServices.Instance().TaskDialogUtilities.Inconsistency(true, new List<string> { "Version" })
               == TaskDialogUtil.InconsistencyChoice.StopPlayback)
            return InvokeStatus.Cancel;

         m_initialImplied = Util.GetImplied();
         m_lastEntity = Internal.Utils.EntLast().Handle;
         LastPausedPointNode = null;
         m_statesStack.Clear();
         m_state.GetAt(StateFlag.Playback);
         foreach (IStateItem item in m_state.Items)
            item.SetAs(StateFlag.Recording);
         try
         {
            status = await InvokeChildrenAsync();
         }
         finally
         {
            foreach (IStateItem item in m_state.Items)
               if (!m_statesStack.IsSuspended(item))
                  item.SetAs(StateFlag.Playback);
            m_lastEntity = new Handle(0);
         }
         if (status == InvokeStatus.OK)
         {
            RecorderServices.Instance().TaskDialogUtilities.PlaybackComplete(false);
            FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.MacroCompleted));
         }
         return status;
      }
   }
}
