/*
 * Records in-place text edits of MText and single-line text as playback nodes, and replays them
 * later. At record time each constructor copies the edited entity's contents, placement, style
 * name and layout into protected fields, and the shared base class keeps the edit type.
 * BagExchangeData writes or reads those same fields by key, base fields first, so a node can be
 * saved and rebuilt. On playback InvokeAsyncImp checks that the node may run and holds IPEMODE so
 * it is restored on exit. When the node is not paused, it either sends a command or builds a new
 * entity from the fields and posts it to the drawing, and then it runs the child nodes.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    //
    // InPlaceEditMTextNode - in-place editing playback node for MText
    [Serializable]
    class InPlaceEditMTextNode : InPlaceEditNode
    {

        /// <summary>
        /// Wrapping width of the recorded MText, copied back to the rebuilt entity's Width.
        /// </summary>
        protected double m_width;
        /// <summary>
        /// The column fields keep these defaults unless the recorded MText had columns, and they
        /// are saved and restored either way.
        /// </summary>
        protected int m_columnCount = 1;
        protected double m_columnGutterWidth = 1.0;
        protected double m_columnWidth = 1.0;
        protected bool m_columnAutoHeight = true;
        protected double m_height = 1.0;
        protected AttachmentPoint m_attachment;
        protected double m_lineSpaceDistance;
        protected double m_lineSpaceFactor;
        protected LineSpacingStyle m_lineSpaceStyle;
        protected FlowDirection m_flowDirection;
        protected AnnotativeStates m_annotativeState;
        protected ColumnType m_columnType;
        protected bool m_columnFlowReversed = false;
        /// <summary>
        /// The background fields are read only when fill was on, so with fill off the colour below
        /// stays unset.
        /// </summary>
        protected bool m_backgroundFill = false;
        protected bool m_useBackgroundColor = false;
        protected double m_backgroundScaleFactor = 1.0;
        protected Autodesk.AutoCAD.Colors.Color m_backgroundFillColor;

        /// <summary>
        /// Leaves every field at its declared default, so recorded values must come in through
        /// BagExchangeData.
        /// </summary>
        public InPlaceEditMTextNode() : base() { }

        public InPlaceEditMTextNode(IPEEventArgs e)
            : base(e)
        {
            // The 'as' cast gives null for anything other than MText, which is then rejected with
            // the entity's actual type in the message.
            MText t = e.Entity as MText;
            if (t == null)
                throw new ArgumentException("Unexpected type: " + e.Entity.GetType().FullName, "e.Entity");

            // Keeps field codes rather than their evaluated text, so rebuilt MText carries the
            // same fields.
            m_inPlaceEditString = t.getMTextWithFieldCodes();
            m_pt = t.Location;
            m_textHeight = t.TextHeight;
            m_rotation = t.Rotation;
            try
            {
                m_styleName = t.TextStyleName;  // BricsCAD might throw here (nothing obvious), so stay safe
            }
            catch
            {
                // A null style name reaches FindTextStyle at playback.
                m_styleName = null;
            }
            m_width = t.Width;
            m_attachment = t.Attachment;
            m_lineSpaceDistance = t.LineSpaceDistance;
            m_lineSpaceFactor = t.LineSpacingFactor;
            m_lineSpaceStyle = t.LineSpacingStyle;
            m_flowDirection = t.FlowDirection;
            m_annotativeState = t.Annotative;
            m_columnType = t.ColumnType;
            // Column properties are only read when columns exist, and the defaults above stand
            // otherwise.
            if (m_columnType != ColumnType.NoColumns)
            {
                m_columnCount = t.ColumnCount;
                m_columnFlowReversed = t.ColumnFlowReversed;
                m_columnGutterWidth = t.ColumnGutterWidth;
                m_columnWidth = t.ColumnWidth;
                m_height = t.Height;
            }
            m_backgroundFill = t.BackgroundFill;
            if (m_backgroundFill)
            {
                m_useBackgroundColor = t.UseBackgroundColor;
                m_backgroundScaleFactor = t.BackgroundScaleFactor;
                m_backgroundFillColor = t.BackgroundFillColor;
            }
        }

        /// <summary>
        /// Adds nothing of its own; all parsing is done by the base.
        /// </summary>
        public override void FromJsonNode(JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        /// <summary>
        /// One list serves both directions: with bSave true each helper stores the field under its
        /// key, and with false it loads it back through the ref. Key and field type must therefore
        /// agree between save and load.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_width", ref this.m_width, bSave);
            BagExchangeDataHelper("m_attachment", ref this.m_attachment, bSave);
            BagExchangeDataHelper("m_lineSpaceDistance", ref this.m_lineSpaceDistance, bSave);
            BagExchangeDataHelper("m_lineSpaceFactor", ref this.m_lineSpaceFactor, bSave);
            BagExchangeDataHelper("m_lineSpaceStyle", ref this.m_lineSpaceStyle, bSave);
            BagExchangeDataHelper("m_flowDirection", ref this.m_flowDirection, bSave);
            BagExchangeDataHelper("m_annotativeState", ref this.m_annotativeState, bSave);
            BagExchangeDataHelper("m_columnType", ref this.m_columnType, bSave);
            BagExchangeDataHelper("m_columnCount", ref this.m_columnCount, bSave);
            BagExchangeDataHelper("m_columnFlowReversed", ref this.m_columnFlowReversed, bSave);
            BagExchangeDataHelper("m_columnGutterWidth", ref this.m_columnGutterWidth, bSave);
            BagExchangeDataHelper("m_columnWidth", ref this.m_columnWidth, bSave);
            BagExchangeDataHelper("m_columnAutoHeight", ref this.m_columnAutoHeight, bSave);
            BagExchangeDataHelper("m_height", ref this.m_height, bSave);
            BagExchangeDataHelper("m_backgroundFill", ref this.m_backgroundFill, bSave);
            BagExchangeDataHelper("m_useBackgroundColor", ref this.m_useBackgroundColor, bSave);
            BagExchangeDataHelper("m_backgroundScaleFactor", ref this.m_backgroundScaleFactor, bSave);
            BagExchangeDataHelper("m_backgroundFillColor", ref this.m_backgroundFillColor, bSave);
        }

        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            // A node that cannot run returns its status before IPEMODE is touched.
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.NoError)
                return status;

            // Because the children are awaited inside this block, IPEMODE is restored only after
            // they finish.
            using (new Util.SysVarHelper<short>("IPEMODE")) // will restore whatever value on exit
            {
                // turn in-place editing mode on if always paused, so playback  
                // will pause at in-place edit sessions
                AcApp.SetSystemVariable("IPEMODE", Paused ? 1 : 0);

                // When paused, nothing is replayed here and the user performs the edit.
                if (!Paused)
                {
                    if (NodeType == InPlaceEditNode.IPENodeType.MTextEdited // we want '\e' sent to editor to finish up mtext
                        || NodeType == InPlaceEditNode.IPENodeType.MText) // we want '\e' sent to editor to finish up mtext
                    {
                        // when we are creating our own mtext, '\e' will finish up the creation. Only doing it for generated mtext, to be safe
                        await CmdUtil.RunCommandAsync("");
                    }
                    else if (!String.IsNullOrEmpty(this.InPlaceEditString))
                    {
                        //
                        // This code path should only happen by protecting DBText against InPlaceTextEdit
                        MText mtext = new MText();
                        // Rebuilds the MText from recorded values. The contents still hold field
                        // codes from the constructor.
                        mtext.Location = this.m_pt;
                        mtext.TextHeight = this.m_textHeight;
                        mtext.Rotation = this.m_rotation;
                        mtext.Contents = this.m_inPlaceEditString;
                        // A style missing from the current drawing falls back to its current text
                        // style.
                        mtext.TextStyleId = FindTextStyle(this.m_styleName);
                        mtext.Width = this.m_width;
                        mtext.Attachment = this.m_attachment;
                        mtext.LineSpaceDistance = this.m_lineSpaceDistance;
                        mtext.LineSpacingFactor = this.m_lineSpaceFactor;
                        mtext.LineSpacingStyle = this.m_lineSpaceStyle;
                        mtext.FlowDirection = this.m_flowDirection;
                        mtext.Annotative = this.m_annotativeState;
                        // Column settings are applied only for recorded column text, so a plain
                        // MText keeps the new entity's own column state.
                        if (m_columnType != ColumnType.NoColumns)
                        {
                            mtext.ColumnType = this.m_columnType;
                            mtext.ColumnCount = m_columnCount;
                            mtext.ColumnFlowReversed = this.m_columnFlowReversed;
                            mtext.ColumnGutterWidth = this.m_columnGutterWidth;
                            mtext.ColumnWidth = this.m_columnWidth;
                            mtext.Height = this.m_height;
                        }
                        // The fill is only switched on and configured when it was on at record
                        // time.
                        if (m_backgroundFill)
                        {
                            mtext.BackgroundFill = this.m_backgroundFill;
                            mtext.UseBackgroundColor = this.m_useBackgroundColor;
                            mtext.BackgroundFillColor = this.m_backgroundFillColor;
                            mtext.BackgroundScaleFactor = this.m_backgroundScaleFactor;
                        }
                        // Adds the rebuilt MText to the current drawing.
                        Util.PostEntityToDatabase(mtext);
                    }
                }

                // if we're not paused, this makes sure IPE mode gets shut off before invoking children
                IPEEventManager.Instance().invokeSetIPEMacroMode(0);

                // Runs the child nodes and returns their status.
                return await base.InvokeChildrenAsync();
            }
        }

        /// <summary>
        /// Both MText and text nodes report the abstract base type's name, so they share one node
        /// id.
        /// </summary>
        public override string NodeId
        {
            get
            {
                return typeof(InPlaceEditNode).FullName;
            }
        }
    }

    //
    // InPlaceEditTextNode - in-place editing playback node for single-line text
    [Serializable]
    class InPlaceEditTextNode : InPlaceEditNode
    {
        /// <summary>
        /// Alignment point of the recorded text. It is applied only when the justification is not
        /// BaseLeft.
        /// </summary>
        protected Point3d m_ptAlignment;
        protected AttachmentPoint m_attachment;

        public InPlaceEditTextNode() : base() { }

        /// <summary>
        /// m_type is already set by the base constructor when this body runs, so the
        /// ExtraTextCreated check below can use it.
        /// </summary>
        public InPlaceEditTextNode(IPEEventArgs e)
            : base(e)
        {
            DBText t = e.Entity as DBText;
            if (t == null)
                throw new ArgumentException("Unexpected type: " + e.Entity.GetType().FullName, "e.Entity");

            // For example, text created as ExtraTextCreated keeps its plain TextString, while
            // edited text keeps its field codes.
            if (m_type == IPENodeType.ExtraTextCreated) // PlaceExtraText calls... flex function to do creation
                m_inPlaceEditString = t.TextString;
            else
                m_inPlaceEditString = t.getTextWithFieldCodes(); // version of getTextWithFieldCodes that doesn't try to lock dbobject -- for underneath us
            m_pt = t.Position;
            m_textHeight = t.Height;
            m_rotation = t.Rotation;
            try
            {
                m_styleName = t.TextStyleName;  // BricsCAD might throw here (nothing obvious), so stay safe
            }
            catch
            {
                m_styleName = null;
            }
            m_ptAlignment = t.AlignmentPoint;
            // The text's Justify value is stored in an AttachmentPoint field and written back to
            // Justify on playback.
            m_attachment = t.Justify;
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_attachment", ref this.m_attachment, bSave);
            BagExchangeDataHelper("m_ptAlignment", ref this.m_ptAlignment, bSave);
        }

        /// <summary>
        /// Unlike the MText node, this one does not set IPEMODE itself, but the helper below still
        /// restores whatever value it had on entry.
        /// </summary>
        protected override async Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.NoError)
                return status;

            using (new Util.SysVarHelper<short>("IPEMODE")) // will restore whatever value on exit
            {
                // When paused, the user makes the edit and only the children are replayed.
                if (!Paused)
                {
                    // Extra text is rebuilt as a new DBText, while other edits replay the recorded
                    // string as a command.
                    if (m_type == InPlaceEditNode.IPENodeType.ExtraTextCreated)
                    {
                        DBText text = new DBText();
                        text.Position = m_pt;
                        text.Height = m_textHeight;
                        text.Rotation = m_rotation;
                        text.TextString = m_inPlaceEditString;
                        text.TextStyleId = FindTextStyle(this.m_styleName);
                        text.Justify = m_attachment;
                        // Justify is set first. Only a non-BaseLeft justification is given the
                        // recorded alignment point, and BaseLeft text is placed by Position alone.
                        if (m_attachment != AttachmentPoint.BaseLeft)
                            text.AlignmentPoint = m_ptAlignment;
                        // Adds the rebuilt text to the current drawing.
                        Util.PostEntityToDatabase(text);

                        // DBText, unlike MText, doesn't leave inplaceedit on with ipe-mtext.flex so turn off mode
                        IPEEventManager.Instance().invokeSetIPEMacroMode(0);
                    }
                    else
                    {
                        // run command to put @{expr} in dbobject, etc.
                        await CmdUtil.RunCommandAsync(m_inPlaceEditString);
                    }
                }

                // Child nodes run while IPEMODE is still held, as in the MText node.
                return await base.InvokeChildrenAsync();
            }
        }

        public override string NodeId
        {
            get
            {
                return typeof(InPlaceEditNode).FullName;
            }
        }
    }
}

namespace Autodesk.AutoCAD.MacroRecorder
{
    //
    // InPlaceEditNode - the text and placement an in-place text edit recorded
    abstract class InPlaceEditNode : CommonNode
    {
        /// <summary>
        /// The kind of in-place edit a node recorded, which decides how playback reproduces it.
        /// </summary>
        public enum IPENodeType
        {
            MText,
            MTextEdited,
            ExtraTextCreated,
        }

        /// <summary>
        /// Set once from the event in the protected constructor and carried through save and load.
        /// </summary>
        protected IPENodeType m_type;
        /// <summary>
        /// The text captured from the edited entity. For MText and edited text it includes field
        /// codes.
        /// </summary>
        protected string m_inPlaceEditString;
        protected Point3d m_pt;
        protected double m_textHeight;
        protected double m_rotation;
        /// <summary>
        /// May be null when reading the entity's style name failed at record time.
        /// </summary>
        protected string m_styleName;

        protected InPlaceEditNode() : base() { }

        protected InPlaceEditNode(IPEEventArgs e)
            : base()
        {
            // The cast goes through int, so these member positions must match the numeric values
            // of the event's Type.
            m_type = (IPENodeType)(int)e.Type;
        }

        /// <summary>
        /// Saves or loads the fields shared by both node kinds, before each subclass adds its own.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("m_type", ref this.m_type, bSave);
            BagExchangeDataHelper("m_inPlaceEditString", ref this.m_inPlaceEditString, bSave);
            BagExchangeDataHelper("m_pt", ref this.m_pt, bSave);
            BagExchangeDataHelper("m_textHeight", ref this.m_textHeight, bSave);
            BagExchangeDataHelper("m_rotation", ref this.m_rotation, bSave);
            BagExchangeDataHelper("m_styleName", ref this.m_styleName, bSave);
        }

        /// <summary>
        /// Read-only view of m_type for the subclasses' playback checks.
        /// </summary>
        protected IPENodeType NodeType
        {
            get { return m_type; }
        }

        /// <summary>
        /// Read-only view of the recorded string. The MText node tests it for null or empty before
        /// rebuilding text.
        /// </summary>
        protected string InPlaceEditString
        {
            get { return m_inPlaceEditString; }
        }

        /// <summary>
        /// The text style of that name in the current drawing, or its current style when there is
        /// none.
        /// </summary>
        protected ObjectId FindTextStyle(string styleName)
        {
            // Looks the style up in the current database, not the one the macro was recorded in.
            Database db = Util.curDb();
            ObjectId id = db.GetTextStyleId(styleName);
            // A name with no matching style gives a null id, and the drawing's current text style
            // (Textstyle) is returned instead.
            return id.IsNull ? db.Textstyle : id;
        }
    }
}
