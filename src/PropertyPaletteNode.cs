/*
 * Groups recorded property inspector nodes under one palette change and replays them. The node
 * saves only the zero-selection flag, which inspector children read to pick their selection mode.
 * Playback runs the children and turns Continue into OK. Graphics are flushed only on success; any
 * other failure status returns at once.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Bag = System.Collections.Generic.Dictionary<string, object>;

using Autodesk.AutoCAD.Internal;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Runtime = Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Represents a property palette class.
   /// </summary>
   internal class PropertyPaletteNode : CommonNode, IPropertyPaletteNode
   {
      /// <summary>
      /// When set, child inspector nodes apply their values without an implied selection.
      /// </summary>
      private Boolean m_isZeroSelection;

      public PropertyPaletteNode ()
      {

      }

      public override void FromJsonNode(JsonNode jsonNode)
      {
         base.FromJsonNode(jsonNode);
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);

         // data members
         this.BagExchangeDataHelper("m_isZeroSelection", ref m_isZeroSelection, bSave);
      }

      protected async override Task<InvokeStatus> InvokeAsyncImp()
      {
         InvokeStatus stat = CheckCanInvoke();
         if (stat != InvokeStatus.OK)
            return stat;

         // A child returns Continue when it had no selection to work on; OK goes upward so the
         // palette counts as done.
         stat = await InvokeChildrenAsync();
         if (InvokeStatus.Continue == stat)
            stat = InvokeStatus.OK;       // Don't need to continue down the tree anymore.
         else if (stat != InvokeStatus.OK)
            return stat;
         Utils.FlushGraphics();

         return stat;
      }

      public Boolean IsZeroSelection
      {
         get
         {
            return m_isZeroSelection;
         }

         set
         {
            m_isZeroSelection = value;
         }
      }
   }
}
