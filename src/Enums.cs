using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// The result of invoking a node. OK, NoError and eReady are one value under the names the
   /// nodes use.
   /// </summary>
   public enum InvokeStatus
   {
      OK = 0,
      NoError = 0,
      eReady = 0,
      Cancel,
      /// <summary>
      /// The node was skipped and playback goes on.
      /// </summary>
      Continue,
      /// <summary>
      /// The user chose to give the input himself.
      /// </summary>
      Interact,
   }

   public enum ErrorType
   {
      Skippable,
      UserCorrectable,
   }

   [Flags]
   public enum ExtendedCommandFlags
   {
      None = 0,
      Dynamic = 0x1,
      DisallowInferredSelection = 0x2,
      DisallowMacroPickfirstSelection = 0x4,
   }

   [Flags]
   public enum RecorderFlags
   {
      EnableAll = 0,
      DisableAll = 0x7FFFFFFF,
   }

   public enum StateFlag
   {
      Recording,
      Playback,
      Current,
   }

   public enum PeekEventStatus
   {
      /// <summary>
      /// The events go on to the recorder.
      /// </summary>
      EventKept,
      EventRemoved,
   }

   public enum RecordEventType
   {
      EventStart,
      EventEnd,
      EventItem,
   }

   public enum InputModes
   {
      None,
      AreaMode,
      OrderMode,
   }

   /// <summary>
   /// Copied and every value after it carry a new name.
   /// </summary>
   public enum LayoutEventType
   {
      Created,
      Switched,
      Removed,
      Copied,
      Renamed,
   }

   public enum MacroNameStatus
   {
      InvalidCharacters,
      NameTooLong,
   }

   public static class sysvar
   {
      /// <summary>
      /// The values of *ACTRECORDSTATE.
      /// </summary>
      public enum RecordState
      {
         Off = 0,
         Record = 1,
      }
   }
}
