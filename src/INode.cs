/*
 * Declares the interfaces through which the recorder and its views work with macro nodes without
 * knowing their classes. INode gives the tree, IInvokable and IPausable give playback and pausing,
 * and the ICommandLineNode family gives the input replayed on the command line, with the get-input
 * and command interfaces adding what a prompt answer or a command carries. Most of the other
 * interfaces mark a kind of node, some with one or two properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
   /// <summary>
   /// A node of a macro tree. Parent and Children are kept consistent: adding a child sets its
   /// parent and removing it clears it.
   /// </summary>
   public interface INode
   {
      INode Parent { get; }
      IList<INode> Children { get; }
      bool Visible { get; }
   }

   public interface IInvokable
   {
      Task<InvokeStatus> InvokeAsync();
   }

   public interface IPausable
   {
      /// <summary>
      /// GetInputNode reads Paused both when it builds command-line text and when it decides to let
      /// the user answer during playback.
      /// </summary>
      bool Paused { get; set; }
   }

   /// <summary>
   /// A node that replays input on the command line.
   /// </summary>
   public interface ICommandLineNode : INode
   {
      /// <summary>
      /// Null can stand for no value; GetInputNode keeps null for Enter, Esc and text that did not
      /// parse.
      /// </summary>
      object Data { get; }
   }

   public interface IGetInputNode : ICommandLineNode
   {
      bool IsEnter { get; }
      object DefaultValue { get; }
      string DefaultValueDisplay { get; }
      string Prompt { get; }
      void ConvertToDefaultValueNode();
   }

   public interface IGetDistanceNode : IGetInputNode
   {
   }

   public interface ISelectObjectsNode : IGetInputNode
   {
      bool UseInferredSelection { get; set; }
      bool UsePlaybackPickfirst { get; set; }
   }

   public interface ICommandNode : ICommandLineNode
   {
      string CommandNameLocal { get; }
      string CommandNameGlobal { get; }
      string CommandNameDisplay { get; }
      int CommandVersion { get; }
      CommandFlags CommandFlags { get; }
      ExtendedCommandFlags ExtendedCommandFlags { get; }
      bool PlaybackInput { get; }
   }

   public interface IPickfirstNode : ICommandNode
   {
   }

   public interface IMacroBaseNode : INode
   {
      /// <summary>
      /// MacroNode takes the drawing's last entity here when playback starts and sets Handle(0)
      /// again when it ends.
      /// </summary>
      Handle LastEntity { get; }
   }

   /// <summary>
   /// The top level of a macro.
   /// </summary>
   public interface IMacroNode : IMacroBaseNode
   {
      /// <summary>
      /// MacroNode takes this from the pickfirst selection when playback starts.
      /// </summary>
      SelectionSet InitialImplied { get; }
   }

   public interface ISessionNode : INode
   {
   }

   public interface IModalDialogNode : INode, IPausable
   {
   }

   public interface IOPMObjectFilterNode : INode
   {
      System.Guid EntityCLSID { get; }
      string EntityName { get; }
   }

   public interface IPropertyPaletteNode : INode
   {
      bool IsZeroSelection { get; }
   }

   public interface IPropertyInspectorNode : INode
   {
   }

   public interface ISysvarNode : INode
   {
   }

   public interface ILayoutEventNode : INode
   {
   }
}
