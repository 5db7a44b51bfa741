using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.JsonSerializable;
using Autodesk.AutoCAD.Internal.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable]
    class GetColorNode : GetInputNode
    {
        public GetColorNode()
            : base()
        {
        }

        public GetColorNode(CommandLineMonitor monitor, GetInputEventArgs ea)
            : base(monitor, ea)
        {
        }

        #region JSON

        public override void FromJsonNode([DisallowNull] JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        #endregion

        #region Data Exchange
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
        }
        #endregion


        #region invoke
        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.OK)
                return status;

            // Enter, cancel, paused steps and any value that is not a Color (typed text, or none
            // after a keyword answer) replay through the base node; only a Color is replayed here.
            if (IsEnter || IsCancel || !(m_data is Color) || this.Paused)
                return await base.InvokeAsyncImp();

            Color myColor = m_data as Color;

            // A named color replays the COLOR command with its book and color names; a true color
            // sends "_T" and a text like "255,128,0"; anything else sends the index.
            if (myColor.HasColorName)
            {
                await CmdUtil.RunCommandAsync("_CO", myColor.BookName, myColor.ColorName);
            }
            else
            {
                if (myColor.ColorMethod == ColorMethod.ByColor)
                {
                    string rgbString = myColor.Red.ToString() + "," + myColor.Green.ToString() + "," + myColor.Blue.ToString();
                    await CmdUtil.RunCommandAsync("_T", rgbString);
                }
                else
                {
                    await CmdUtil.RunCommandAsync(myColor.ColorIndex.ToString());
                }
            }

            return InvokeStatus.OK;
        }
        #endregion

        public override string GetValueAsString(bool bForDisplay)
        {
            // A paused step shows its recorded value in the editor but hands the base text back
            // otherwise.
            bool bGetInputPause = Paused && !bForDisplay;
            if (IsEnter || IsCancel || m_data is string || bGetInputPause)
                return base.GetValueAsString(bForDisplay);
            Color myColor = m_data as Color;
            // Reached only when m_data is neither a string nor a Color, for example null after an
            // input that was not Enter or cancel; the base node then gives its text.
            if (myColor == null)
                return base.GetValueAsString(bForDisplay);
            if (myColor.HasColorName)
                return myColor.ColorName;
            if (myColor.ColorMethod == ColorMethod.ByColor)
                return myColor.Red.ToString() + "," + myColor.Green.ToString() + "," + myColor.Blue.ToString();
            if (myColor.ColorMethod == ColorMethod.ByAci)
                return myColor.ColorIndex.ToString();
            else
                return myColor.ToString();
        }  // GetValueAsString

        public override void SetValue(object newValue)
        {
            try
            {
                if (newValue == null)
                    throw new ArgumentNullException("newValue");

                // The first value, or one of the same type as the stored value, is kept as is and
                // replaces an Enter or Esc answer; any other type is parsed as color text.
                if (m_data == null || m_data.GetType() == newValue.GetType())
                {
                    m_data = newValue;
                    m_isEnter = m_isCancel = false;
                    return;
                }
                string strValue = newValue.ToString().Trim();
                ColorConverter ctc = new ColorConverter();
                // Typed text such as "1" or "10,20,30" is converted here; a parse failure
                // propagates to the caller.
                Color newColorValue = (Color)ctc.ConvertFromString(strValue);

                if (newColorValue == null)
                    throw new InvalidCastException();

                m_data = newColorValue;
            }
            finally
            {
                FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified));
            }
        }
    }  // GetColorNode
}
