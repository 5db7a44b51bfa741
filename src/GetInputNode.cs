/*
 * Records one answer given at a command prompt and plays it back. The constructor maps the prompt
 * status to the node's state: None becomes Enter, Cancel becomes Esc, and only OK keeps the value.
 * BagExchangeData saves and loads the fields by name and, on load, converts bare numbers back to
 * the type the prompt expects; SetValue parses edited text into that same type. At playback
 * InvokeAsyncImp asks GetValueAsString for the command-line text and sends it, cancels for Esc, or
 * hands the prompt to the user when the node is paused.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The answer given at one prompt of a command: a value, Enter or Esc. Playback sends it on the
   /// command line again, or waits for the user when the node is paused.
   /// </summary>
   public class GetInputNode : CommonNode, IGetInputNode
   {
      /// <summary>
      /// The recorded value, of the type ValueType gives for m_inputType; null for Enter, Esc, any
      /// status other than OK, or edited text that did not parse.
      /// </summary>
      protected object m_data;
      /// <summary>
      /// String is the default, so a node from the parameterless constructor formats and parses as
      /// text until a loaded bag or a derived constructor sets the type.
      /// </summary>
      private InputType m_inputType = InputType.String;
      private string m_prompt;
      private object m_defaultValue;
      protected bool m_isEnter;
      protected bool m_isCancel;
      private InputModes m_inputMode;

      public GetInputNode()
      {
      }

      public GetInputNode(CommandLineMonitor monitor, GetInputEventArgs e)
      {
         m_inputType = e.Type;
         m_prompt = e.Prompt;
         m_defaultValue = e.DefaultValue;
         // A status other than None, Cancel or OK sets neither flag and leaves m_data null, so
         // GetValueAsString then gives "".
         m_isEnter = e.Status == PromptStatus.None;
         m_isCancel = e.Status == PromptStatus.Cancel;
         m_data = e.Status == PromptStatus.OK ? e.Value : null;
      }

      protected override void BagExchangeData(bool bSave)
      {
         base.BagExchangeData(bSave);
         // The keys are the field names, and loading looks up the same keys, so renaming one stops
         // existing bags from loading that field.
         BagExchangeDataHelper("m_inputType", ref m_inputType, bSave);
         BagExchangeDataHelper("m_prompt", ref m_prompt, bSave);
         BagExchangeDataHelper("m_isEnter", ref m_isEnter, bSave);
         BagExchangeDataHelper("m_isCancel", ref m_isCancel, bSave);
         BagExchangeDataHelper("m_inputMode", ref m_inputMode, bSave);
         BagExchangeDataHelper("m_data", ref m_data, bSave);
         BagExchangeDataHelper("m_defaultValue", ref m_defaultValue, bSave);
         // The conversion runs only on load, after m_inputType has been read, because ValueType
         // depends on it.
         if (!bSave)
         {
            // The bag gives numbers back as int or double; they become the prompt's value type.
            m_data = ToValueType(m_data);
            m_defaultValue = ToValueType(m_defaultValue);
         }
      }

      protected InputType InputType
      {
         set { m_inputType = value; }
      }

      private Type ValueType
      {
         get
         {
            // Distance, Angle and Real all map to double; any type not listed is handled as text,
            // so Parse keeps it as typed.
            switch (m_inputType)
            {
               case InputType.Point:
                  return typeof(Point3d);
               case InputType.Distance:
               case InputType.Angle:
               case InputType.Real:
                  return typeof(double);
               case InputType.Integer:
                  return typeof(int);
               case InputType.Color:
                  return typeof(Color);
               default:
                  return typeof(string);
            }
         }
      }

      private object ToValueType(object value)
      {
         // Only int or double values are converted, and only to a primitive target; Point3d, Color
         // and string targets keep the loaded value. Example: an int 3 at a Real prompt becomes
         // 3.0, and a double 2.7 at an Integer prompt becomes 3 because the conversion rounds.
         if (value == null || !ValueType.IsPrimitive || !(value is int || value is double))
            return value;
         return Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
      }

      public virtual object Data
      {
         get { return m_data; }
         set { m_data = value; }
      }

      public bool IsEnter
      {
         get { return m_isEnter; }
      }

      protected bool IsCancel
      {
         get { return m_isCancel; }
      }

      protected InputModes InputMode
      {
         get { return m_inputMode; }
      }

      public object DefaultValue
      {
         get { return m_defaultValue; }
      }

      public string DefaultValueDisplay
      {
         get { return FormatValue(m_defaultValue); }
      }

      public string Prompt
      {
         get { return m_prompt; }
      }

      /// <summary>
      /// Replaces the Enter by the default value it took, so playback sends that value.
      /// </summary>
      public void ConvertToDefaultValueNode()
      {
         // The default is taken whatever its type, so afterwards GetValueAsString formats the
         // default instead of returning "" for Enter.
         m_data = m_defaultValue;
         m_isEnter = false;
         FireNodeModified();
      }

      public virtual bool IsEditable
      {
         get { return true; }
      }

      protected static string FormatValue(object value)
      {
         // Example: the point (1.5, 2, 0) gives "1.5,2,0"; a null value gives "".
         if (value is Point3d point)
            return FormatPoint(point.X, point.Y, point.Z);
         return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
      }

      protected static string FormatPoint(params double[] coordinates)
      {
         // Invariant culture keeps '.' as the decimal point and ',' free as the separator, the
         // same form Parse reads back.
         return string.Join(",", Array.ConvertAll(coordinates, c => c.ToString(CultureInfo.InvariantCulture)));
      }

      /// <summary>
      /// The text sent on the command line ("" for Enter, "\\" to pause), or shown when
      /// bForDisplay is set.
      /// </summary>
      public virtual string GetValueAsString(bool bForDisplay)
      {
         // Enter is checked before the pause, so a paused Enter node still sends "". The null for
         // Esc is not sent, since InvokeAsyncImp handles Esc before it asks for text.
         if (IsEnter)
            return bForDisplay ? "<Enter>" : "";
         if (IsCancel)
            return bForDisplay ? "<Esc>" : null;
         // With bForDisplay set, a paused node still shows its recorded value.
         if (Paused && !bForDisplay)
            return "\\";
         return FormatValue(m_data);
      }

      /// <summary>
      /// Takes a value of the prompt's type as it is, and parses text into that type; text that
      /// does not parse gives null.
      /// </summary>
      public virtual void SetValue(object newValue)
      {
         try
         {
            // A value of the prompt's type, or null, is stored unchanged; anything else goes
            // through its text. Example: an int 3 at a Real prompt becomes "3" and then 3.0.
            if (newValue == null || ValueType.IsInstanceOfType(newValue))
               m_data = newValue;
            else
               m_data = Parse(newValue.ToString().Trim());
            // Any set, even one giving null, clears Enter and Esc, so the node then plays back its
            // value.
            m_isEnter = false;
            m_isCancel = false;
         }
         finally
         {
            // In finally, so listeners hear of the change even when the conversion throws.
            FireNodeModified();
         }
      }

      private object Parse(string text)
      {
         if (ValueType == typeof(string))
            return text;
         if (ValueType == typeof(Point3d))
         {
            // Two or three parts are accepted: "3,4" gives (3,4,0) because unset coordinates stay
            // 0, while "5" or "1,2,3,4" gives null.
            string[] parts = text.Split(',');
            double[] coordinates = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
               return null;
            for (int i = 0; i < parts.Length; i++)
               if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out coordinates[i]))
                  return null;
            return new Point3d(coordinates);
         }
         // Example: "12" gives 12, but "12.5" does not parse and gives null.
         if (ValueType == typeof(int))
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer) ? integer : null;
         if (ValueType == typeof(double))
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double real) ? real : null;
         // Color is the only mapped type left here, so text never becomes a Color and gives null.
         return null;
      }

      /// <summary>
      /// Sends the recorded answer; Esc cancels the command, and a paused node lets the user
      /// answer.
      /// </summary>
      protected override async Task<InvokeStatus> InvokeAsyncImp()
      {
         // Any result other than OK from CheckCanInvoke is passed back as it is, and nothing is
         // sent.
         InvokeStatus status = CheckCanInvoke();
         if (status != InvokeStatus.OK)
            return status;
         // The pause is checked before Esc, so a paused Esc node waits for the user.
         if (Paused)
            return await InvokeInteractiveAsync();
         if (IsCancel)
         {
            // A recorded Esc reports OK whatever the call returns, so playback goes on after it.
            await CmdUtil.RunCommandAsync(null);
            return InvokeStatus.OK;
         }
         // Only a Cancel status from the command becomes Cancel; every other status counts as OK.
         return await CmdUtil.RunCommandAsync(GetValueAsString(false)) == PromptStatus.Cancel ? InvokeStatus.Cancel : InvokeStatus.OK;
      }
   }
}
