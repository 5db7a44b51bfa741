/*
 * Records how one view snapshot differs from another and replays that difference. The two-view
 * constructor stores each number and vector as the second view minus the first, and each boolean
 * as a flag saying it changed. The + operator composes two deltas, IsNull tests whether a delta
 * changes nothing within tolerance, and ApplyToView adds the differences to a view and toggles the
 * flagged booleans, so applying the delta of v1 and v2 to v1 reproduces v2 up to rounding.
 * ToJsonNode and FromJsonNode store and restore every field under a key equal to its name.
 */
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.JsonSerializable;

namespace Autodesk.AutoCAD.MacroRecorder
{
  public class SerializableViewDelta : IJsonSerializable
  {
    /// <summary>
    /// Numeric fields hold target minus source; a value at zero means no change.
    /// </summary>
    private double md_Height;
    private double md_Width;
    private SerializableVector2d md_CenterPoint;
    private SerializableVector3d md_Target;
    private SerializableVector3d md_ViewDirection;
    private double md_ViewTwist;
    private double md_LensLength;
    private double md_FrontClipDistance;
    private double md_BackClipDistance;
    /// <summary>
    /// These flags record that a setting flipped, not its new value, so applying them toggles
    /// whatever the view currently holds.
    /// </summary>
    private bool mPerspectiveEnabled_changed;
    private bool mFrontClipEnabled_changed;
    private bool mBackClipEnabled_changed;
    private bool mFrontClipAtEye_changed;
    private bool mPaperSpaceView_changed;

    /// <summary>
    /// Used by the + operator and before FromJsonNode, both of which set every field.
    /// </summary>
    public SerializableViewDelta()
    {
    }

    /// <summary>
    /// Example: heights 10 and 14 give md_Height 4, and perspective off in v1 but on in v2 sets
    /// mPerspectiveEnabled_changed.
    /// </summary>
    public SerializableViewDelta(SerializableSlimView v1, SerializableSlimView v2)
    {
      md_Height = v2.Height - v1.Height;
      md_Width = v2.Width - v1.Width;
      md_CenterPoint = new SerializableVector2d(v2.CenterPoint.Data - v1.CenterPoint.Data);
      md_Target = new SerializableVector3d(v2.Target.Data - v1.Target.Data);
      md_ViewDirection = new SerializableVector3d(v2.ViewDirection.Data - v1.ViewDirection.Data);
      md_ViewTwist = v2.ViewTwist - v1.ViewTwist;
      md_LensLength = v2.LensLength - v1.LensLength;
      md_FrontClipDistance = v2.FrontClipDistance - v1.FrontClipDistance;
      md_BackClipDistance = v2.BackClipDistance - v1.BackClipDistance;
      mPerspectiveEnabled_changed = v2.PerspectiveEnabled != v1.PerspectiveEnabled;
      mFrontClipEnabled_changed = v2.FrontClipEnabled != v1.FrontClipEnabled;
      mBackClipEnabled_changed = v2.BackClipEnabled != v1.BackClipEnabled;
      mFrontClipAtEye_changed = v2.FrontClipAtEye != v1.FrontClipAtEye;
      mPaperSpaceView_changed = v2.IsPaperspaceView != v1.IsPaperspaceView;
    }

    /// <summary>
    /// True only when every scalar passes Util.FuzzZero, every vector is zero length and no flag is
    /// set; ApplyToView relies on it to skip a delta that changes nothing.
    /// </summary>
    public bool IsNull()
    {
      return Util.FuzzZero(md_Height)
        && Util.FuzzZero(md_Width)
        && md_CenterPoint.Data.IsZeroLength()
        && md_Target.Data.IsZeroLength()
        && md_ViewDirection.Data.IsZeroLength()
        && Util.FuzzZero(md_ViewTwist)
        && Util.FuzzZero(md_LensLength)
        && Util.FuzzZero(md_FrontClipDistance)
        && Util.FuzzZero(md_BackClipDistance)
        && !mPerspectiveEnabled_changed
        && !mFrontClipEnabled_changed
        && !mBackClipEnabled_changed
        && !mFrontClipAtEye_changed
        && !mPaperSpaceView_changed;
    }

    /// <summary>
    /// Numeric deltas add. Flip flags combine as applying both deltas in turn would: two flips of
    /// the same flag cancel out.
    /// </summary>
    public static SerializableViewDelta operator +(SerializableViewDelta a, SerializableViewDelta b)
    {
      SerializableViewDelta c = new SerializableViewDelta();
      // Example: heights 4 and -1 combine to 3, matching a view grown by 4 and then shrunk by 1.
      c.md_Height = a.md_Height + b.md_Height;
      c.md_Width = a.md_Width + b.md_Width;
      c.md_CenterPoint = new SerializableVector2d(a.md_CenterPoint.Data + b.md_CenterPoint.Data);
      c.md_Target = new SerializableVector3d(a.md_Target.Data + b.md_Target.Data);
      c.md_ViewDirection = new SerializableVector3d(a.md_ViewDirection.Data + b.md_ViewDirection.Data);
      c.md_ViewTwist = a.md_ViewTwist + b.md_ViewTwist;
      c.md_LensLength = a.md_LensLength + b.md_LensLength;
      c.md_FrontClipDistance = a.md_FrontClipDistance + b.md_FrontClipDistance;
      c.md_BackClipDistance = a.md_BackClipDistance + b.md_BackClipDistance;
      // Example: a flips perspective and b flips it back; c leaves perspective unchanged.
      c.mPerspectiveEnabled_changed = a.mPerspectiveEnabled_changed ^ b.mPerspectiveEnabled_changed;
      c.mFrontClipEnabled_changed = a.mFrontClipEnabled_changed ^ b.mFrontClipEnabled_changed;
      c.mBackClipEnabled_changed = a.mBackClipEnabled_changed ^ b.mBackClipEnabled_changed;
      c.mFrontClipAtEye_changed = a.mFrontClipAtEye_changed ^ b.mFrontClipAtEye_changed;
      c.mPaperSpaceView_changed = a.mPaperSpaceView_changed ^ b.mPaperSpaceView_changed;
      return c;
    }

    /// <summary>
    /// Changes the view in place; a null view or a delta that IsNull reports as empty leaves it
    /// untouched. Example: Height 10 with md_Height 4 becomes 14, and a view with front clipping on
    /// ends with it off when mFrontClipEnabled_changed is set.
    /// </summary>
    public void ApplyToView(ref SerializableSlimView v)
    {
      if (v == null)
        return;

      if (this.IsNull())
        return;

      v.Height += md_Height;
      v.Width += md_Width;
      // Adds into the existing vectors, so the view's CenterPoint, Target and ViewDirection must
      // already be set.
      v.CenterPoint.Data += md_CenterPoint.Data;
      v.Target.Data += md_Target.Data;
      v.ViewDirection.Data += md_ViewDirection.Data;
      v.ViewTwist += md_ViewTwist;
      v.LensLength += md_LensLength;
      v.FrontClipDistance += md_FrontClipDistance;
      v.BackClipDistance += md_BackClipDistance;

      // Toggling rather than assigning means the result depends on the view's current setting, not
      // on the view the delta was built from.
      if (mPerspectiveEnabled_changed)
        v.PerspectiveEnabled = !v.PerspectiveEnabled;
      if (mFrontClipEnabled_changed)
        v.FrontClipEnabled = !v.FrontClipEnabled;
      if (mBackClipEnabled_changed)
        v.BackClipEnabled = !v.BackClipEnabled;
      if (mFrontClipAtEye_changed)
        v.FrontClipAtEye = !v.FrontClipAtEye;
      if (mPaperSpaceView_changed)
        v.IsPaperspaceView = !v.IsPaperspaceView;
    }

    /// <summary>
    /// Writes all fourteen fields, nine numeric or vector deltas and five flags, each under its own
    /// field name.
    /// </summary>
    public JsonNode ToJsonNode()
    {
      var obj = new JsonObject();
      obj["md_Height"] = this.md_Height.SerializeToJson();
      obj["md_Width"] = this.md_Width.SerializeToJson();
      obj["md_CenterPoint"] = this.md_CenterPoint.SerializeToJson();
      obj["md_Target"] = this.md_Target.SerializeToJson();
      obj["md_ViewDirection"] = this.md_ViewDirection.SerializeToJson();
      obj["md_ViewTwist"] = this.md_ViewTwist.SerializeToJson();
      obj["md_LensLength"] = this.md_LensLength.SerializeToJson();
      obj["md_FrontClipDistance"] = this.md_FrontClipDistance.SerializeToJson();
      obj["md_BackClipDistance"] = this.md_BackClipDistance.SerializeToJson();
      obj["mPerspectiveEnabled_changed"] = this.mPerspectiveEnabled_changed.SerializeToJson();
      obj["mFrontClipEnabled_changed"] = this.mFrontClipEnabled_changed.SerializeToJson();
      obj["mBackClipEnabled_changed"] = this.mBackClipEnabled_changed.SerializeToJson();
      obj["mFrontClipAtEye_changed"] = this.mFrontClipAtEye_changed.SerializeToJson();
      obj["mPaperSpaceView_changed"] = this.mPaperSpaceView_changed.SerializeToJson();
      return obj;
    }
    /// <summary>
    /// Reads back the same fourteen keys ToJsonNode writes, so renaming a key in one method must be
    /// mirrored in the other and breaks data already stored.
    /// </summary>
    public void FromJsonNode(JsonNode jsonNode)
    {
      this.md_Height = jsonNode["md_Height"].DeserializeFromJson<double>();
      this.md_Width = jsonNode["md_Width"].DeserializeFromJson<double>();
      this.md_CenterPoint = jsonNode["md_CenterPoint"].DeserializeFromJson<SerializableVector2d>();
      this.md_Target = jsonNode["md_Target"].DeserializeFromJson<SerializableVector3d>();
      this.md_ViewDirection = jsonNode["md_ViewDirection"].DeserializeFromJson<SerializableVector3d>();
      this.md_ViewTwist = jsonNode["md_ViewTwist"].DeserializeFromJson<double>();
      this.md_LensLength = jsonNode["md_LensLength"].DeserializeFromJson<double>();
      this.md_FrontClipDistance = jsonNode["md_FrontClipDistance"].DeserializeFromJson<double>();
      this.md_BackClipDistance = jsonNode["md_BackClipDistance"].DeserializeFromJson<double>();
      this.mPerspectiveEnabled_changed = jsonNode["mPerspectiveEnabled_changed"].DeserializeFromJson<bool>();
      this.mFrontClipEnabled_changed = jsonNode["mFrontClipEnabled_changed"].DeserializeFromJson<bool>();
      this.mBackClipEnabled_changed = jsonNode["mBackClipEnabled_changed"].DeserializeFromJson<bool>();
      this.mFrontClipAtEye_changed = jsonNode["mFrontClipAtEye_changed"].DeserializeFromJson<bool>();
      this.mPaperSpaceView_changed = jsonNode["mPaperSpaceView_changed"].DeserializeFromJson<bool>();
    }
  }
}
