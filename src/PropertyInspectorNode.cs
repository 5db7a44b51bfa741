/*
 * Records one property change made in a property palette and replays it. The constructor copies
 * the property's name, type, control class ID and categories from a property identifier object,
 * and stores the value as a wrapper built by COMObjectToObject. BagExchangeData saves and restores
 * those fields. On playback, InvokeAsyncImp picks selection mode flags from the parent node type
 * and rebuilds a fresh identifier through Host. It applies the stored value to the chosen objects,
 * maps the resulting status to a playback status, and runs the child nodes only when the set
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Microsoft.VisualBasic;

using Bag = System.Collections.Generic.Dictionary<string, object>;

using Autodesk.AutoCAD.Internal;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Runtime = Autodesk.AutoCAD.Runtime;
using JsonNode = System.Text.Json.Nodes.JsonNode;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// Represents a property inspector class.
   /// </summary>
   internal class PropertyInspectorNode : CommonNode, IPropertyInspectorNode
   {
      /// <summary>
      /// Wrapped form of the recorded value, which the Value property unwraps; it is null when the
      /// value was null or of a type COMObjectToObject does not handle.
      /// </summary>
      protected IPropertyValueWrapper m_value = null;
      protected String m_name = null;
      protected string m_categories = null;
      protected System.UInt16 m_type = 0;
      protected Guid m_controlGuid;
      protected Int32 m_mode;
      /// <summary>
      /// Recorded display text of the value; when left empty, ValueAsString falls back to the
      /// wrapped value's ToString.
      /// </summary>
      protected string m_valueAsString = String.Empty;

      public PropertyInspectorNode ()
      { }

      public PropertyInspectorNode(object host, object value, Int32 mode)
      {
         IAcPiPropertyIdentifier prop = host as IAcPiPropertyIdentifier;
         if (prop == null)
            throw new System.ArgumentException("Invalid property identifier",
               "host");
         m_name = prop.Name;
         m_type = prop.Type;
         // The active palette's name and a tab go in front of the categories, so the stored
         // categories also say which palette held the property; with no active palette, the
         // categories are stored as given.
         IAcPpPaletteSet paletteSet = new AcPpPaletteSetClass();
         string paletteName = string.Empty;
         if (paletteSet != null)
         {
            IAcPpPalette activePalette = paletteSet.GetPalette(paletteSet.CurrentIndex);
            if (activePalette != null)
               paletteName = activePalette.Name + "\t";
         }
         m_categories = paletteName + prop.Categories;
         m_controlGuid = prop.ControlCLSID;
         // Goes through the Value setter, so the raw value is wrapped here rather than stored as
         // is.
         this.Value = value;
         m_mode = mode;
         // An empty display text from the identifier leaves the field at its empty default.
         if (!string.IsNullOrEmpty(prop.ValueAsString))
            m_valueAsString = prop.ValueAsString;
      }

      public override void FromJsonNode(JsonNode jsonNode)
      {
         base.FromJsonNode(jsonNode);
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         // Base class data is exchanged first; each field then moves under its own key string, in
         // the direction bSave chooses.
         BagExchangeDataHelper("m_value", ref m_value, bSave);
         BagExchangeDataHelper("m_name", ref m_name, bSave);
         BagExchangeDataHelper("m_type", ref m_type, bSave);
         BagExchangeDataHelper("m_categories", ref m_categories, bSave);
         BagExchangeDataHelper("m_controlGuid", ref m_controlGuid, bSave);
         BagExchangeDataHelper("m_valueAsString", ref m_valueAsString, bSave);
         BagExchangeDataHelper("m_mode", ref m_mode, bSave);
      }

      protected async override Task<InvokeStatus> InvokeAsyncImp()
      {
         InvokeStatus stat = CheckCanInvoke();
         if (stat != InvokeStatus.OK)
            return stat;

         if (this.Host == null)
            throw new System.ArgumentException("Empty property object", "host");

         string sErrMsg = null;
         Guid entityCLSID = Guid.Empty;
         DatabaseServices.ObjectIdCollection objs = new DatabaseServices.ObjectIdCollection();

         // default is implied selection
         Autodesk.AutoCAD.Internal.OPMModeFlags modeFlags = OPMModeFlags.ImpliedSelection;

         // Use the property parent node to get the selection (if any)
         if (this.Parent is ICommandNode)
            modeFlags = OPMModeFlags.CommandMode;
         else if (this.Parent is IOPMObjectFilterNode)
         {
            // A filter parent needs an active implied selection that still holds an entity of the
            // filter's class; a command parent instead leaves the object list empty and uses
            // CommandMode.
            IOPMObjectFilterNode opmFilterNode = this.Parent as IOPMObjectFilterNode;
            if (opmFilterNode == null)
               return InvokeStatus.Cancel;
            entityCLSID = opmFilterNode.EntityCLSID;
            modeFlags = OPMModeFlags.ImpliedSelection;
            // Having no implied selection cancels playback here, while the general branch below
            // returns Continue in the same case.
            if (!Utils.ImpliedSelectionIsActive || !Util.GetSelection(ref objs))
                return InvokeStatus.Cancel;

            // Check if required filter object still exists
            using (DatabaseServices.Transaction trans =
               Util.curDb().TransactionManager.StartTransaction())
            {
               try
               {
                  // One selected entity with a matching class ID is enough, and the search stops
                  // at the first match; a selection of three lines and one circle passes a filter
                  // whose class is the circle's.
                  bool found = false;
                  DatabaseServices.Entity ent;
                  foreach (DatabaseServices.ObjectId objId in objs)
                  {
                     // Opened for read without erased objects but with objects on locked layers,
                     // so a selection on a locked layer still counts; a non-entity object gives
                     // null and is passed over.
                     ent = trans.GetObject(
                        objId, DatabaseServices.OpenMode.ForRead, false, true)
                        as DatabaseServices.Entity;
                     if (ent != null &&
                        ent.ClassID == entityCLSID)
                     {
                        found = true;
                        break;
                     }
                  }
                  if (!found)
                  {
                     sErrMsg = string.Format(LocalResources.OPMERROR_FILTER_OBJECT_NOT_FOUND,
                        opmFilterNode.EntityName, Name);
                     return WannaContinue(ErrorType.Skippable, sErrMsg);
                  }
               }
               finally
               {
                  // Commit runs in finally, so the read-only transaction ends the same way whether
                  // a match is found, the skippable error returns early, or an exception escapes.
                  trans.Commit();
               }
            }
         }
         else if (this.Parent is IPropertyPaletteNode && (this.Parent as IPropertyPaletteNode).IsZeroSelection)
            modeFlags = OPMModeFlags.NoImpliedSelection;
         else
         {
            // Any other parent also needs an implied selection, but returns Continue rather than
            // Cancel when there is none, so playback goes on without this change.
            modeFlags = OPMModeFlags.ImpliedSelection;
            if (!Utils.ImpliedSelectionIsActive || !Util.GetSelection(ref objs))
               return InvokeStatus.Continue;
         }

         // The recorded mode bits are ORed on top of the selection flags chosen above.
         modeFlags |= (OPMModeFlags)m_mode;
         IAcPiPropertyIdentifier hostObj = this.Host as IAcPiPropertyIdentifier;
         OPMStatus status = Utils.InvokeOpmSetPropertyValue(hostObj, this.Value,
            objs, entityCLSID, modeFlags);
         while (Marshal.ReleaseComObject(hostObj) > 0);
         hostObj = null;
         switch (status)
         {
         // An invalid value, a read-only property or a required evaluation all report the
         // invalid-property message as a skippable error. A failure or incomplete data report the
         // failed message. Any status not listed cancels.
         case OPMStatus.opmInvalidValue:
         case OPMStatus.opmPlaybackOrEvaluateRequired:
         case OPMStatus.opmReadOnly:
            sErrMsg = string.Format(LocalResources.OPMERROR_INVALID_PROPERTY, Name);
            return WannaContinue(ErrorType.Skippable, sErrMsg);
         case OPMStatus.opmFailed:
         case OPMStatus.opmIncompleteData:
            sErrMsg = string.Format(LocalResources.OPMERROR_FAILED, Name);
            return WannaContinue(ErrorType.Skippable, sErrMsg);
         case OPMStatus.opmOK:
            // Children run only after a successful set, and their status becomes this node's
            // result.
            stat = await InvokeChildrenAsync();
            break;
         default:
            return InvokeStatus.Cancel;
         }
         return stat;
      }

      /// <summary>
      /// Hands the message to the node's error handler with fixed flags and returns the handler's
      /// status unchanged.
      /// </summary>
      protected InvokeStatus WannaContinue(
         ErrorType errType, string sErrMsg)
      {
         return this.ErrorHandler(errType, sErrMsg, false, true);
      }

      /// <summary>
      /// Each read builds a new identifier COM object from the stored fields; the display text and
      /// mode are not put into it.
      /// </summary>
      public Object Host
      {
         get
         {
            IAcPiPropertyIdentifier prop = new AcPiPropertyIdentifierClass();
            prop.Name = m_name;
            prop.Type = m_type;
            prop.ControlCLSID = m_controlGuid;
            prop.Categories = m_categories;
            return prop;
         }
      }

      public Object Value
      {
         get
         {
            return this.m_value?.Value;
         }
         set
         {
            m_value = COMObjectToObject(value);
         }
      }

      /// <summary>
      /// Picks a wrapper by the Visual Basic type name of the value. A boxed Int32 reports
      /// "Integer" and becomes SimplePropertyWrapper&lt;int&gt;, an Int64 reports "Long", and a COM
      /// color object reporting "IAcadAcCmColor" gets AcadColorType.
      /// </summary>
      internal IPropertyValueWrapper COMObjectToObject(object value)
      {
         if (value == null)
            return null;

         switch (Information.TypeName(value))
         {
         case "Boolean":
            return new SimplePropertyWrapper<bool>(value);
         case "Double":
            return new SimplePropertyWrapper<double>(value);
         case "String":
            return new SimplePropertyWrapper<string>(value);
         case "Integer":
            return new SimplePropertyWrapper<int>(value);
         case "Long":
            return new SimplePropertyWrapper<long>(value);
         case "Short":
            return new SimplePropertyWrapper<short>(value);
         case "Byte":
            return new SimplePropertyWrapper<byte>(value);
         case "Char":
            return new SimplePropertyWrapper<char>(value);
         case "IAcadAcCmColor":
            return new AcadColorType(value);
         case "Nothing":
            return null;
         default:
            // Arrays fall through to here and are wrapped element by element through recursion,
            // with an unhandled element becoming a null entry; a double array {1.0, 2.0} gives a
            // collection of two double wrappers. Anything else returns null.
            if (value.GetType().IsSubclassOf (typeof(System.Array)))
            {
               var arr = value as System.Array;
               if (arr != null)
               {
                  // convert each element individually.
                  var elements = new List <IPropertyValueWrapper> (arr.Length);
                  foreach (var element in arr)
                     elements.Add(COMObjectToObject(element));
                  return new CollectionPropertyWrapper(elements);
               }
            }
            return null;
         }
      }

      public String ValueAsString
      {
         get
         {
            // With no stored text and no wrapped value, ToString is called on null and throws.
            return string.IsNullOrEmpty(m_valueAsString)
               ? m_value.ToString() : m_valueAsString;
         }
         set
         {
            m_valueAsString = value;
         }
      }

      public String Name
      {
         get
         {
            // When the stored name ends in the character with code 160, the value's display text
            // is shown in place of the name; a null or empty name throws here.
            return (m_name[m_name.Length - 1] == 160) ? this.ValueAsString : m_name;
         }
      }

      public string Categories
      {
         get
         {
            return m_categories;
         }
      }

      public ushort Type
      {
         get
         {
            return m_type;
         }
      }
   }
}
