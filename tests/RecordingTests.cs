/*
 * Tests the recorder core: commands, inputs, selections, pickfirst sets and lisp commands are
 * driven through Type, Answer and monitor events inside Record, then the macro tree and affected
 * system variables are checked. The tests cover command flags that exclude a command or change
 * pickfirst and dynamic-input handling, how selection operations and inferred offsets are stored,
 * and that a start that cannot happen throws and leaves the recorder as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using Xunit;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcMr.Tests
{
    public class RecordingTests : HostTest
    {
        [Fact]
        public void ALineCommandIsRecordedWithItsPointsAndEnter()
        {
            short during = 0;
            MacroNode macro = Record(() =>
            {
                // *ACTRECORDSTATE is read inside the recording, where it is 1, and after Record
                // returns, where it is 0.
                during = (short)AcApp.GetSystemVariable("*ACTRECORDSTATE");
                Type("_LINE");
                Answer(InputType.Point, new Point3d(1, 2, 0));
                Answer(InputType.Point, new Point3d(4, 6, 0));
                // A point input with no value is recorded as an Enter: it reads "" and IsEnter is
                // set.
                Answer(InputType.Point, null);
                Type("");
            });

            Assert.Equal(1, during);
            Assert.Equal((short)0, AcApp.GetSystemVariable("*ACTRECORDSTATE"));
            CommandNode line = Assert.IsType<CommandNode>(Assert.Single(macro.Children));
            Assert.Equal("LINE", line.CommandNameGlobal);
            Assert.Equal(new[] { "1,2,0", "4,6,0", "" }, line.Children.Cast<GetPointNode>().Select(p => p.GetValueAsString(false)));
            Assert.True(((GetPointNode)line.Children[2]).IsEnter);
            // The macro's State holds eight items after this recording.
            Assert.Equal(8, macro.State.Items.Count);
        }

        [Fact]
        public void ACommandThatIsNotToBeRecordedIsSkippedWithAllItNests()
        {
            // SECRET carries NoActionRecording, so it is left out along with its string input and
            // the transparent ZOOM it nests.
            Utils.AddCommand("SECRET", CommandFlags.NoActionRecording);
            MacroNode macro = Record(() =>
            {
                Type("_SECRET");
                Answer(InputType.String, "x");
                Type("'_ZOOM", "");
                // The empty input ends SECRET; only the REDRAW after it is recorded.
                Type("", "_REDRAW", "");
            });

            Assert.Equal("REDRAW", Assert.IsType<CommandNode>(Assert.Single(macro.Children)).CommandNameGlobal);
        }

        [Fact]
        public void PausingTheNextNodePausesTheActiveSelection()
        {
            DBText text = new DBText();
            MacroNode macro = Record(() =>
            {
                Type("_MOVE");
                Monitor.RaiseSelectionStarted(new SelectionStartedEventArgs(false, false));
                // The flag is set after the selection has started, so it pauses that active
                // selection rather than a later node.
                Recorder.PauseNextRecordedNode = true;
                // The entity is appended during the selection, so the selection cannot be inferred
                // from offsets.
                Doc.Database.AppendEntity(text);
                Monitor.RaiseSelectOperation(new SelectOperationEventArgs(SelectionMode.Box, true, false, false, false, 0, new Point3dCollection(new[] { new Point3d(0, 0, 0) })));
                Monitor.RaiseSelectionEnded(new SelectionEndedEventArgs(PromptStatus.OK, new ObjectIdCollection(new[] { text.ObjectId }), false));
                Type("");
            });

            SelectObjectsNode selection = (SelectObjectsNode)macro.Children[0].Children[0];
            Assert.True(selection.Paused);
            // Pausing clears the inferred and pickfirst choices and resets the flag.
            Assert.False(selection.UseInferredSelection || selection.UsePlaybackPickfirst || Recorder.PauseNextRecordedNode);
            // The paused selection keeps just its mode node.
            Assert.Equal(new[] { "SelectObjectsModeNode" }, Kinds(selection));
        }

        [Fact]
        public void ADynamicCommandRecordsWithDynamicInputOffUntilTheEnd()
        {
            // DYNCMD is marked Dynamic, so DYNMODE is turned to −3 while it records and put back
            // to 3 at its end.
            SetCommandFlags("DYNCMD", ExtendedCommandFlags.Dynamic);
            short during = 0;
            MacroNode macro = Record(() =>
            {
                Type("_DYNCMD");
                during = (short)AcApp.GetSystemVariable("DYNMODE");
                Type("");
            });

            Assert.Equal(-3, during);
            Assert.Equal((short)3, AcApp.GetSystemVariable("DYNMODE"));
            Assert.Equal(new[] { "CommandNode" }, Kinds(macro));
        }

        [Fact]
        public void AnEnterThatTookADefaultStaysEnterWithoutDialogs()
        {
            MacroNode macro = Record(() =>
            {
                Type("_FILLET");
                // Status None with a default value of 0.5 models Enter taking the default.
                Monitor.RaiseGetInputEnded(new GetInputEventArgs(InputType.Distance, "Radius <0.5>:", null, PromptStatus.None) { DefaultValue = 0.5 });
                Type("");
            });

            GetInputNode radius = (GetInputNode)macro.Children[0].Children[0];
            // The input stays an Enter with no data; the default is kept only as display text
            // "0.5".
            Assert.True(radius.IsEnter);
            Assert.Null(radius.Data);
            Assert.Equal("0.5", radius.DefaultValueDisplay);
        }

        [Fact]
        public void StartingARecordingThatCannotStartThrowsAndChangesNothing()
        {
            MacroNode macro = new MacroNode("First");
            Recorder.StartRecording(macro);
            Type("_LINE");
            INode active = Recorder.ActiveNode;

            // A second start while recording throws and leaves the root, active node and recording
            // state as they were.
            Assert.Throws<InvalidOperationException>(() => Recorder.StartRecording(new MacroNode("Second")));
            Assert.True(Recorder.IsRecording);
            Assert.Same(macro, Recorder.RootNode);
            Assert.Same(active, Recorder.ActiveNode);
            Recorder.StopRecording();

            // With recording disabled the start throws and no root is set; finally restores
            // EnableAll so other tests are unaffected.
            Services.RecorderFlags = RecorderFlags.DisableAll;
            try
            {
                Assert.Throws<InvalidOperationException>(() => Recorder.StartRecording(macro));
                Assert.False(Recorder.IsRecording);
                Assert.Null(Recorder.RootNode);
            }
            finally
            {
                Services.RecorderFlags = RecorderFlags.EnableAll;
            }
        }

        [Fact]
        public void ASelectionRecordsItsOperationsPicksAndInferredOffsets()
        {
            // One text exists before recording, so the two appended during it come after it.
            Doc.Database.AppendEntity(new DBText());
            DBText added = new DBText(), removed = new DBText();
            Point3d a = new Point3d(0, 0, 0), b = new Point3d(3, 3, 0), c = new Point3d(1, 1, 0);
            MacroNode macro = Record(() =>
            {
                Doc.Database.AppendEntity(added);
                Doc.Database.AppendEntity(removed);
                Type("_MOVE");
                Monitor.RaiseSelectionStarted(new SelectionStartedEventArgs(false, false));
                // A window adding with two points, then a box removing with one pick.
                Monitor.RaiseSelectOperation(new SelectOperationEventArgs(SelectionMode.Window, true, false, false, false, 0, new Point3dCollection(new[] { a, b })));
                Monitor.RaiseSelectOperation(new SelectOperationEventArgs(SelectionMode.Box, false, false, false, false, 0, new Point3dCollection(new[] { c })));
                Monitor.RaiseSelectionEnded(new SelectionEndedEventArgs(PromptStatus.OK, new ObjectIdCollection(new[] { added.ObjectId }), false));
                Type("");
            });

            SelectObjectsNode selection = (SelectObjectsNode)macro.Children[0].Children[0];
            // Each mode prints its kind, Add or Remove and its point count; the single-point box
            // also reads as a pick.
            Assert.Equal(new[] { "Window Add Obj #: 2", "Box Pick Remove Obj #: 1" },
                selection.Children.Cast<SelectObjectsModeNode>().Select(m => m.GetValueAsString(true)));
            Assert.Equal(new[] { 2, 1 }, selection.Children.Select(m => m.Children.Count));
            Assert.True(selection.RecordedValidSelection && selection.UseInferredSelection);
            // Only "added" ends up selected, and it is the entity right after the pre-existing
            // one, giving offset 1; "removed" is not selected and adds no offset.
            Assert.Equal("[1]", selection.ToJsonNode()["Bag"]["m_inferredSelectionOffsets"].ToJsonString());
        }

        [Fact]
        public void InAnEmptyDrawingAnObjectTheWalkCannotReachDropsTheInference()
        {
            // The selected id belongs to a separate database, so the walk over this drawing's
            // entities never reaches it and no offsets are inferred.
            ObjectId elsewhere = new Database().AppendEntity(new DBText());
            MacroNode macro = Record(() =>
            {
                Doc.Database.AppendEntity(new DBText());
                Type("_MOVE");
                Monitor.RaiseSelectionStarted(new SelectionStartedEventArgs(false, false));
                Monitor.RaiseSelectionEnded(new SelectionEndedEventArgs(PromptStatus.OK, new ObjectIdCollection(new[] { elsewhere }), false));
                Type("");
            });

            Assert.False(((SelectObjectsNode)macro.Children[0].Children[0]).UseInferredSelection);
        }

        [Fact]
        public void ALispCommandIsRecordedByItsLispName()
        {
            Utils.DefineLispFunction("C:DRAWIT");
            // DRAWIT is typed without the C: prefix of its defining function and is recorded as a
            // LispCommandNode shown as DRAWIT.
            MacroNode macro = Record(() => Type("DRAWIT", ""));

            Assert.Equal("DRAWIT", Assert.IsType<LispCommandNode>(Assert.Single(macro.Children)).CommandNameDisplay);
        }

        [Fact]
        public void ACommandStartedWithAPickfirstSetIsPrecededByIt()
        {
            DBText text = new DBText();
            MacroNode macro = Record(() =>
            {
                Doc.Database.AppendEntity(text);
                Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
                // ERASE starts with a pickfirst set, so a PickFirstNode is recorded before it,
                // with a valid selection and inferred offsets.
                Type("_ERASE", "");
            });

            Assert.Equal(new[] { "PickFirstNode", "CommandNode" }, Kinds(macro));
            PickFirstNode pickfirst = (PickFirstNode)macro.Children[0];
            Assert.True(pickfirst.RecordedValidSelection && pickfirst.UseInferredSelection);
        }

        [Fact]
        public void APickfirstNodeTakesTheFlagsOfItsOwnCommand()
        {
            // PURGEOBJ disallows both inferred selection and macro pickfirst, and the
            // PickFirstNode recorded before it takes those flags, so neither can be used.
            SetCommandFlags("PURGEOBJ", ExtendedCommandFlags.DisallowInferredSelection | ExtendedCommandFlags.DisallowMacroPickfirstSelection);
            DBText text = new DBText();
            MacroNode macro = Record(() =>
            {
                Doc.Database.AppendEntity(text);
                Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
                Type("_PURGEOBJ", "");
            });

            PickFirstNode pickfirst = (PickFirstNode)macro.Children[0];
            Assert.False(pickfirst.CanUsePlaybackPickfirst || pickfirst.CanUseInferredSelection);
        }
    }
}
