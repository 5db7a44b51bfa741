/*
 * Captures fourteen view settings of a ViewTableRecord so a recorded view can be compared,
 * serialized and replayed. Equals compares them field by field, using Util.FuzzEqual for the
 * doubles, and the subtraction and addition operators build and apply a SerializableViewDelta.
 * SetToView compares the stored values with a snapshot of the target record, writes only the
 * differing ones back, and then makes that record the current view of the active document.
 * ToJsonNode and FromJsonNode write and read each field under a key equal to the field's name.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
    // Warning: Not wrapped by SerializableCollection implementing IJsonSerializable
    public class SerializableSlimView : IJsonSerializable
    {
        /// <summary>
        /// Every double field is compared with Util.FuzzEqual in Equals and SetToView, never with
        /// exact equality.
        /// </summary>
        double mHeight;
        double mWidth;
        /// <summary>
        /// The three wrapper fields are compared through their own Equals in Equals, and through
        /// IsEqualTo on Data in SetToView.
        /// </summary>
        SerializablePoint2d mCenterPoint;
        SerializablePoint3d mTarget;
        SerializableVector3d mViewDirection;
        double mViewTwist;
        double mLensLength;
        double mFrontClipDistance;
        double mBackClipDistance;
        bool mPerspectiveEnabled;
        bool mFrontClipEnabled;
        bool mBackClipEnabled;
        bool mFrontClipAtEye;
        /// <summary>
        /// Taken from IsPaperspaceView and written back to it in SetToView.
        /// </summary>
        bool mPaperSpaceView;

    // No need to save ViewingMode (p3dsystem.DefaultShadeMode), can't set via SetCurrentView

        public SerializableSlimView() { }

        /// <summary>
        /// Copies every field from o; SetToView also uses this constructor to snapshot a record and
        /// compare it with the stored values.
        /// </summary>
        public SerializableSlimView(ViewTableRecord o) 
        { 
            mHeight = o.Height;
            mWidth = o.Width;
            mCenterPoint = new SerializablePoint2d(o.CenterPoint);
            mTarget = new SerializablePoint3d(o.Target);
            mViewDirection = new SerializableVector3d(o.ViewDirection);
            mViewTwist = o.ViewTwist;
            mLensLength = o.LensLength;
            mFrontClipDistance = o.FrontClipDistance;
            mBackClipDistance = o.BackClipDistance;
            mPerspectiveEnabled = o.PerspectiveEnabled;
            mFrontClipEnabled = o.FrontClipEnabled;
            mBackClipEnabled = o.BackClipEnabled;
            mFrontClipAtEye = o.FrontClipAtEye;
            mPaperSpaceView = o.IsPaperspaceView;
        }

        public override int GetHashCode() { return base.GetHashCode(); } // To avoid compile warning

        /// <summary>
        /// Routes any SerializableSlimView to the field-wise overload below; any other object,
        /// including null, goes to base.Equals.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj != null && obj is SerializableSlimView)
            {
                return Equals(obj as SerializableSlimView);
            }
            else return base.Equals(obj);
        }

        /// <summary>
        /// o must not be null, since o.mHeight is read at once; Equals(object) only forwards
        /// non-null views. The chain stops at the first field that differs.
        /// </summary>
        public bool Equals(SerializableSlimView o)
        {
            return Util.FuzzEqual(mHeight, o.mHeight) && 
                    Util.FuzzEqual(mWidth, o.mWidth) && 
                    mCenterPoint.Equals(o.mCenterPoint) &&
                    mTarget.Equals(o.mTarget) &&
                    mViewDirection.Equals(o.mViewDirection) &&
                    Util.FuzzEqual(mViewTwist, o.mViewTwist) &&
                    Util.FuzzEqual(mLensLength, o.mLensLength) &&
                    Util.FuzzEqual(mFrontClipDistance, o.mFrontClipDistance) &&
                    Util.FuzzEqual(mBackClipDistance, o.mBackClipDistance) &&
                    mPerspectiveEnabled.Equals(o.mPerspectiveEnabled) &&
                    mFrontClipEnabled.Equals(o.mFrontClipEnabled) &&
                    mBackClipEnabled.Equals(o.mBackClipEnabled) &&
                    mFrontClipAtEye.Equals(o.mFrontClipAtEye) &&
                    mPaperSpaceView.Equals(o.mPaperSpaceView);
        }

        /// <summary>
        /// a - b passes b first and a second to the SerializableViewDelta constructor, so the
        /// parameter order is the reverse of the operand order.
        /// </summary>
        public static SerializableViewDelta operator-(SerializableSlimView a, SerializableSlimView b)
        {
            return new SerializableViewDelta(b, a);
        }

        /// <summary>
        /// a is passed by ref to ApplyToView and then returned, so the result is whatever instance
        /// ApplyToView leaves in a; since this is a class, an in-place change there also alters the
        /// caller's left operand.
        /// </summary>
        public static SerializableSlimView operator+(SerializableSlimView a, SerializableViewDelta d)
        {
            d.ApplyToView(ref a);
            return a;
        }

        /// <summary>
        /// Applies the stored view to vtr and then shows vtr through the active document's editor.
        /// A null record or one not open for write is ignored without any error, and nothing is
        /// done when vtr already matches the stored values.
        /// </summary>
        public void SetToView(ViewTableRecord vtr) 
        {
            if (vtr == null || ! vtr.IsWriteEnabled) { return; }
            if (!Equals(new SerializableSlimView(vtr))) // Prevent recursive updating after SetCurrentView
            {
                // Each property is assigned only when it differs: doubles by Util.FuzzEqual, the
                // center point, target and direction by IsEqualTo on the wrapped value, and flags
                // by exact equality. Example: if only mViewTwist differs, ViewTwist is the single
                // property written before SetCurrentView.
                if (!Util.FuzzEqual(mHeight, vtr.Height))
                {
                    vtr.Height = mHeight;
                }
                if (!Util.FuzzEqual(mWidth, vtr.Width))
                {
                    vtr.Width = mWidth;
                }
                if (! mCenterPoint.Data.IsEqualTo(vtr.CenterPoint))
                {
                    vtr.CenterPoint = mCenterPoint.Data;
                }      
                if (! mTarget.Data.IsEqualTo(vtr.Target))
                {
                    vtr.Target = mTarget.Data;
                }
                if (! mViewDirection.Data.IsEqualTo(vtr.ViewDirection))
                {
                    vtr.ViewDirection = mViewDirection.Data;
                }
                if (!Util.FuzzEqual(mViewTwist, vtr.ViewTwist))
                {
                    vtr.ViewTwist = mViewTwist;
                }
                if (!Util.FuzzEqual(mLensLength, vtr.LensLength))
                {   
                    vtr.LensLength = mLensLength;
                }
                if (!Util.FuzzEqual(mFrontClipDistance, vtr.FrontClipDistance))
                {
                    vtr.FrontClipDistance = mFrontClipDistance;
                }
                if (!Util.FuzzEqual(mBackClipDistance,vtr.BackClipDistance))
                {
                    vtr.BackClipDistance = mBackClipDistance;
                }
                if (! mPerspectiveEnabled.Equals(vtr.PerspectiveEnabled))
                {
                    vtr.PerspectiveEnabled = mPerspectiveEnabled;
                }
                if (! mFrontClipEnabled.Equals(vtr.FrontClipEnabled))
                {
                    vtr.FrontClipEnabled = mFrontClipEnabled;
                }
                if (! mBackClipEnabled.Equals(vtr.BackClipEnabled))
                {
                    vtr.BackClipEnabled = mBackClipEnabled;
                }
                if (!mFrontClipAtEye.Equals(vtr.FrontClipAtEye))
                {
                    vtr.FrontClipAtEye = mFrontClipAtEye;
                }
                if (!mPaperSpaceView.Equals(vtr.IsPaperspaceView))
                { 
                    vtr.IsPaperspaceView = mPaperSpaceView;
                }
                // Runs after all properties are written, so if SetCurrentView throws, vtr still
                // keeps the new values.
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    // MdiActiveDocument is read at call time, so the view goes to whichever
                    // document is active then, not necessarily the one owning vtr.
                    doc.Editor.SetCurrentView(vtr); 
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    switch (ex.ErrorStatus)
                    {
                        case ErrorStatus.AttemptToSetViewInModelspaceView: // Catch statement with no code in case of modelspace when attempting to set paperspace view: In this case TileMode = 0
                            break; 
                        case ErrorStatus.NewValueOutOfRange: // Insanity tolerance catch statement
                            break;
                        // Every ErrorStatus, named or not, ends in break, so any
                        // Autodesk.AutoCAD.Runtime.Exception is swallowed; exceptions of other
                        // types are not caught here.
                        default:
                            break;   
                    }
                }
            }
        }

        /// <summary>
        /// Each key is the field's name; the center point, target and direction are passed to
        /// JsonHelper as their wrapper objects.
        /// </summary>
        public JsonNode ToJsonNode()
        {
            JsonNode jsonNode = new JsonObject();
            jsonNode["mHeight"] = JsonHelper.SerializeToJson(mHeight);
            jsonNode["mWidth"] = JsonHelper.SerializeToJson(mWidth);
            jsonNode["mCenterPoint"] = JsonHelper.SerializeToJson(mCenterPoint);
            jsonNode["mTarget"] = JsonHelper.SerializeToJson(mTarget);
            jsonNode["mViewDirection"] = JsonHelper.SerializeToJson(mViewDirection);
            jsonNode["mViewTwist"] = JsonHelper.SerializeToJson(mViewTwist);
            jsonNode["mLensLength"] = JsonHelper.SerializeToJson(mLensLength);
            jsonNode["mFrontClipDistance"] = JsonHelper.SerializeToJson(mFrontClipDistance);
            jsonNode["mBackClipDistance"] = JsonHelper.SerializeToJson(mBackClipDistance);
            jsonNode["mPerspectiveEnabled"] = JsonHelper.SerializeToJson(mPerspectiveEnabled);
            jsonNode["mFrontClipEnabled"] = JsonHelper.SerializeToJson(mFrontClipEnabled);
            jsonNode["mBackClipEnabled"] = JsonHelper.SerializeToJson(mBackClipEnabled);
            jsonNode["mFrontClipAtEye"] = JsonHelper.SerializeToJson(mFrontClipAtEye);
            jsonNode["mPaperSpaceView"] = JsonHelper.SerializeToJson(mPaperSpaceView);
            return jsonNode;
        }

        /// <summary>
        /// Reads back the fourteen keys written by ToJsonNode, so a key renamed on only one side
        /// breaks the round trip. Each field is overwritten, so earlier values do not survive.
        /// </summary>
        public void FromJsonNode(JsonNode jsonNode)
        {
            mHeight = JsonHelper.DeserializeFromJson<double>(jsonNode["mHeight"]);
            mWidth = JsonHelper.DeserializeFromJson<double>(jsonNode["mWidth"]);
            mCenterPoint = JsonHelper.DeserializeFromJson<SerializablePoint2d>(jsonNode["mCenterPoint"]);
            mTarget = JsonHelper.DeserializeFromJson<SerializablePoint3d>(jsonNode["mTarget"]);
            mViewDirection = JsonHelper.DeserializeFromJson<SerializableVector3d>(jsonNode["mViewDirection"]);
            mViewTwist = JsonHelper.DeserializeFromJson<double>(jsonNode["mViewTwist"]);
            mLensLength = JsonHelper.DeserializeFromJson<double>(jsonNode["mLensLength"]);
            mFrontClipDistance = JsonHelper.DeserializeFromJson<double>(jsonNode["mFrontClipDistance"]);
            mBackClipDistance = JsonHelper.DeserializeFromJson<double>(jsonNode["mBackClipDistance"]);
            mPerspectiveEnabled = JsonHelper.DeserializeFromJson<bool>(jsonNode["mPerspectiveEnabled"]);
            mFrontClipEnabled = JsonHelper.DeserializeFromJson<bool>(jsonNode["mFrontClipEnabled"]);
            mBackClipEnabled = JsonHelper.DeserializeFromJson<bool>(jsonNode["mBackClipEnabled"]);
            mFrontClipAtEye = JsonHelper.DeserializeFromJson<bool>(jsonNode["mFrontClipAtEye"]);
            mPaperSpaceView = JsonHelper.DeserializeFromJson<bool>(jsonNode["mPaperSpaceView"]);
        }

        /// <summary>
        /// The accessors below do no checks; values set through them are what Equals, SetToView and
        /// ToJsonNode read.
        /// </summary>
        internal double Height { get { return mHeight; } set { mHeight = value; }} 
        internal double Width { get { return mWidth; } set { mWidth = value; }} 
        internal SerializablePoint2d CenterPoint { get { return mCenterPoint; } set { mCenterPoint = value; }} 
        internal SerializablePoint3d Target { get { return mTarget; } set { mTarget = value; }} 
        internal SerializableVector3d ViewDirection { get { return mViewDirection; } set { mViewDirection = value; }} 
        internal double ViewTwist { get { return mViewTwist; } set { mViewTwist = value; }} 
        internal double LensLength { get { return mLensLength; } set { mLensLength = value; }} 
        internal double FrontClipDistance { get { return mFrontClipDistance; } set { mFrontClipDistance = value; }} 
        internal double BackClipDistance { get { return mBackClipDistance; } set { mBackClipDistance = value; }} 
        internal bool PerspectiveEnabled { get { return mPerspectiveEnabled; } set { mPerspectiveEnabled = value; }} 
        internal bool FrontClipEnabled { get { return mFrontClipEnabled; } set { mFrontClipEnabled = value; }} 
        internal bool BackClipEnabled { get { return mBackClipEnabled; } set { mBackClipEnabled = value; }} 
        internal bool FrontClipAtEye { get { return mFrontClipAtEye; } set { mFrontClipAtEye = value; }} 
        internal bool IsPaperspaceView { get { return mPaperSpaceView; } set { mPaperSpaceView = value; }} 
    }
}
