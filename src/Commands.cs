namespace Autodesk.AutoCAD.MacroRecorder
{
   internal static class Commands
   {
      /// <summary>
      /// True while the user reselects objects for a macro; the recorder then keeps its state
      /// changes to itself.
      /// </summary>
      public static bool IsReselectionActive { get; set; }
   }
}
