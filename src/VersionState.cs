/*
 * Tracks the application version as a state item.
 */
using System;


using System.Text.Json.Nodes;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.JsonSerializable;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class VersionState : BaseStateItem<System.Version>
    {
        public VersionState()
        {
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            string version = JsonHelper.DeserializeFromJson<string>(jsonNode["m_overrideValue"]);
            // The Version constructor throws if the stored string is missing or malformed.
            m_overrideValue = new Version(version);
        }

        public override object Get()
        {
            return AcApp.Version;
        }

        // only compare major version 
        // (i.e. 2024 to 2026 is different but 2021.2 and 2021.3 is not)
        public override bool HasChanged(StateFlag s1, StateFlag s2)
        {
            // A state compared with itself has not changed.
            if (s1.Equals(s2))
                return false;

            // Each flag selects a source: Recording gives the override, Playback the original, and
            // Current the live version. Any other flag leaves the value null.
            Version v1 = null, v2 = null;   
            
            switch(s1)
            {
                case StateFlag.Recording: v1 = OverrideValue; break;
                case StateFlag.Playback: v1 = OriginalValue; break;
                case StateFlag.Current: v1 = (Version)Get(); break;
            }

            switch (s2)
            {
                case StateFlag.Recording: v2 = OverrideValue; break;
                case StateFlag.Playback: v2 = OriginalValue; break;
                case StateFlag.Current: v2 = (Version)Get(); break;
            }

            // Two missing values count as unchanged, and a single missing value counts as changed.
            if (v1 == null && v2 == null) return false;
            if (v1 == null || v2 == null)
                return true;
            
            // Only the major number counts, so 24.2 against 24.3 gives false, while 24.3 against
            // 25.0 gives true.
            return !(v1.Major == v2.Major);
        }
    }
}
