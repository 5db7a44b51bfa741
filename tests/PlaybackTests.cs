/*
 * Exercises macro playback: each test builds a tree of recorded nodes with the Point, Mode and
 * AddText helpers below and the base class's Macro and With, plays it, and checks the ordered list
 * Play returns along with the drawing, system variables or view left behind. Nodes are made
 * straight from event argument objects, so nothing is recorded unless a test calls Record or
 * StartRecording first. Several tests set system variables, queued user input or the implied
 * selection before playing, so what a node finds at playback depends on that setup coming first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Xunit;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcMr.Tests
{
    public class PlaybackTests : HostTest
    {
        private static GetPointNode Point(double x, double y, bool relative = false)
        {
            return new GetPointNode(null, Input(InputType.Point, new Point3d(x, y, 0), relative));
        }

        /// <summary>
        /// The same points go into the event args and also become child point nodes, so the mode
        /// node carries its picks twice; the third boolean of SelectOperationEventArgs is always
        /// false here, while flags and cancel pass straight through.
        /// </summary>
        private static SelectObjectsModeNode Mode(SelectionMode mode, bool adding, bool crossing, int flags, bool cancel, params Point3d[] points)
        {
            SelectObjectsModeNode node = new SelectObjectsModeNode(null, new SelectOperationEventArgs(mode, adding, false, crossing, cancel, flags, new Point3dCollection(points)));
            foreach (Point3d point in points)
                node.Children.Add(new SelectObjectsPointNode(null, point));
            return node;
        }

        /// <summary>
        /// Appends a one-character text at (x, y, 0) to the document's database and returns it, so
        /// tests can use its ObjectId as an expected selection.
        /// </summary>
        private DBText AddText(double x, double y)
        {
            DBText text = new DBText { Position = new Point3d(x, y, 0), TextString = "t" };
            Doc.Database.AppendEntity(text);
            return text;
        }

        [Fact]
        public void ALineMacroReplaysItsInputWithTheRecordedObjectSnap()
        {
            // A LINE command with two points and a final point input holding no value, which plays
            // back as the empty string that ends the command.
            MacroNode macro = Macro(With(new CommandNode("LINE", 0, 0), Point(1, 2), Point(4, 6), new GetInputNode(null, Input(InputType.Point, null))));
            macro.StartRecording();
            AcApp.SetSystemVariable("OSMODE", 0);
            short during = -1;
            // Captures OSMODE at the moment the played command starts, i.e. while playback's own
            // settings are in force.
            CommandLineMonitorServices.Instance().GetCommandLineMonitor(Doc).CommandWillStart += (s, e) => during = (short)AcApp.GetSystemVariable("OSMODE");

            Assert.Equal(new object[] { "_.LINE", "1,2,0", "4,6,0", "" }, Play(macro));
            // During the command OSMODE is 4133 with bit 16384 set, yet afterwards it is back to
            // the 0 set before playback, so playback restores the variable it changed.
            Assert.Equal(4133 | 16384, during);
            Assert.Equal((short)0, AcApp.GetSystemVariable("OSMODE"));
        }

        [Fact]
        public void ASysvarNodeSetsItsVariableSkipsAReadOnlyOneAndKeepsItsValue()
        {
            // DWGNAME is read-only, so its node is skipped without stopping playback; the two
            // writable values are then checked to remain after playback instead of being put back.
            MacroNode macro = Macro(new SysvarNode("DWGNAME", "x"), new SysvarNode("FILLETRAD", 2.5), new SysvarNode("OSMODE", (short)7));
            macro.StartRecording();

            Play(macro);

            Assert.Equal(2.5, AcApp.GetSystemVariable("FILLETRAD"));
            Assert.Equal((short)7, AcApp.GetSystemVariable("OSMODE"));
            // TEXTEVAL reads 0 after playback, as it also does at command end in
            // APausedInputLetsTheUserAnswerWithHisOwnSettings.
            Assert.Equal((short)0, AcApp.GetSystemVariable("TEXTEVAL"));
        }

        [Fact]
        public void LayoutNodesDriveTheLayoutCommand()
        {
            // Each layout event plays as "_LAYOUT" plus an option and its names: Created as _New,
            // Switched as _Set, Removed as _Delete, Copied as _Copy with source and target,
            // Renamed as _Rename with old and new name.
            MacroNode macro = Macro(new LayoutEventNode("A", null, LayoutEventType.Created), new LayoutEventNode("A", null, LayoutEventType.Switched),
                new LayoutEventNode("A", null, LayoutEventType.Removed), new LayoutEventNode("A", "B", LayoutEventType.Copied),
                new LayoutEventNode("B", "C", LayoutEventType.Renamed));

            Assert.Equal(new object[] { "_LAYOUT", "_New", "A", "_LAYOUT", "_Set", "A", "_LAYOUT", "_Delete", "A",
                "_LAYOUT", "_Copy", "A", "B", "_LAYOUT", "_Rename", "B", "C" }, Play(macro));
        }

        [Fact]
        public void AViewNodeSetsItsViewOrAddsItsChange()
        {
            ViewTableRecord start = Doc.Editor.GetCurrentView();
            ViewTableRecord zoomed = Doc.Editor.GetCurrentView();
            zoomed.Height = 20;
            ViewNode absolute = new ViewNode();
            // Set writes the node's private mView field, since the view is otherwise only set from
            // a recording.
            Set(absolute, "mView", new SerializableSlimView(zoomed));
            ViewNode relative = new ViewNode();
            Set(relative, "mView", new SerializableSlimView(start));
            relative.Relative = true;
            // zoomed is changed after being wrapped above, and the assert below still reads 20, so
            // the absolute node keeps the height it was given.
            zoomed.Height = 25;
            // The delta is the difference of two slim views, here only in height: 25 minus the
            // starting height.
            relative.Delta = new SerializableSlimView(zoomed) - new SerializableSlimView(start);

            Play(Macro(absolute));
            Assert.Equal(20, Doc.Editor.GetCurrentView().Height);
            Play(Macro(relative));
            // The relative node adds its delta to the current view: with the starting height of 10
            // this result implies, 20 + (25 − 10) = 35.
            Assert.Equal(35, Doc.Editor.GetCurrentView().Height);
        }

        [Fact]
        public void ViewportNodesChangeCycleAndResizeTheViewports()
        {
            // A change of (3, 4) plays as a viewport change, while (−2, 0) plays as a cycle; the
            // resize passes its four values and flag through, and Doc.ViewportCalls lists the
            // calls in order.
            Play(Macro(new ViewportChangeNode(new ViewChangeEventArgs(3, 4)), new ViewportChangeNode(new ViewChangeEventArgs(-2, 0)),
                new ViewportResizeNode(new ViewResizeEventArgs(0.25, 0.5, 0.75, 0.5, true))));

            Assert.Equal(new[] { "ViewportChange 3,4", "ViewportCycle", "ViewportResize 0.25,0.5 0.75,0.5 True" }, Doc.ViewportCalls);
        }

        [Fact]
        public void OnlyAUcsNodeMarkedForPlaybackSetsTheUcs()
        {
            Matrix3d moved = Matrix3d.Displacement(new Vector3d(1, 2, 3));
            // A UcsNode without Playback set leaves the UCS at identity; only the flagged node
            // below moves it.
            Play(Macro(new UcsNode(moved)));
            Assert.True(Doc.Editor.CurrentUserCoordinateSystem.IsEqualTo(Matrix3d.Identity));

            Play(Macro(new UcsNode(moved) { Playback = true }));
            Assert.True(Doc.Editor.CurrentUserCoordinateSystem.IsEqualTo(moved));
        }

        [Fact]
        public void ANestedMacroCommandPlaysItsSteps()
        {
            // A nested macro command holding ZOOM with keyword "_E" and a point input whose
            // recorded status is Cancel.
            MacroCommandNode nested = With(new MacroCommandNode("Inner"), With(new CommandNode("ZOOM", 0, 0), new GetInputNode(null, Input(InputType.Keyword, "_E")),
                new GetInputNode(null, new GetInputEventArgs(InputType.Point, "Prompt:", null, PromptStatus.Cancel))));

            // The cancelled input is sent as null, after the command and its keyword.
            Assert.Equal(new object[] { "_.ZOOM", "_E", null }, Play(Macro(nested)));
            Assert.Equal(0, nested.LastEntity.Value);
        }

        [Fact]
        public void ALispCommandRunsUnderItsOwnNameAndAMissingOneIsSkipped()
        {
            // Defines the lisp function behind a MYCMD command, so only MYCMD exists and NOSUCH
            // does not.
            Utils.DefineLispFunction("C:MYCMD");

            List<object> sent = Play(Macro(new LispCommandNode("MYCMD", 0, 0), new LispCommandNode("NOSUCH", 0, 0), new CommandNode("REDRAW", 0, 0)));

            // MYCMD runs under the temporary name ACMRLISPMYCMD, NOSUCH sends nothing, and REDRAW
            // still plays after the missing one.
            Assert.Equal(new object[] { "_.ACMRLISPMYCMD", "_.REDRAW" }, sent);
            // The missing command is reported on the command line with MISSING_LISP, the name and
            // a newline.
            Assert.Contains(Doc.Editor.CommandLine, item => item as string == LocalResources.MISSING_LISP + " NOSUCH\n");
            // After playback no function is left under the temporary ACMRLISP name, and CMDECHO
            // reads 1.
            Assert.Null(Utils.GetLispCommandFunction("ACMRLISPMYCMD"));
            Assert.Equal((short)1, AcApp.GetSystemVariable("CMDECHO"));
        }

        [Fact]
        public void AColourIsSentByIndexByRgbAndByName()
        {
            // Three colour inputs (ACI 5, RGB 10,20,30 and the named colour Red from book Book)
            // and a fourth ended with Keyword status.
            MacroNode macro = Macro(new[] { Color.FromColorIndex(ColorMethod.ByAci, 5), Color.FromRgb(10, 20, 30), Color.FromNames("Red", "Book") }
                .Select(c => new GetColorNode(null, Input(InputType.Color, c)))
                .Append(new GetColorNode(null, new GetInputEventArgs(InputType.Color, "Color:", null, PromptStatus.Keyword))).ToArray());

            // ACI goes out as its index, RGB as "_T" then the triple, a book colour as "_CO", the
            // book name and then the colour name; the keyword input sends an empty string.
            Assert.Equal(new object[] { "5", "_T", "10,20,30", "_CO", "Book", "Red", "" }, Play(macro));
        }

        [Fact]
        public void ADistanceIsSentByValueOrByItsPoints()
        {
            GetDistanceNode byValue = new GetDistanceNode(null, Input(InputType.Distance, 2.5));
            // The distance node gets two point children, the second relative, so its recorded 2.0
            // should be replaced by the points.
            GetDistanceNode byPoints = With(new GetDistanceNode(null, Input(InputType.Distance, 2.0)), Point(5, 5), Point(6, 6, true));

            // byValue sends "2.5", while byPoints sends its points, "5,5,0" and the relative
            // "@1,1,0", and not its value.
            Assert.Equal(new object[] { "2.5", "5,5,0", "@1,1,0" }, Play(Macro(byValue, byPoints)));
        }

        [Fact]
        public void AnInferredSelectionTakesTheEntitiesAtItsOffsets()
        {
            // One entity exists before playback, so the text created during playback lands after
            // it.
            AddText(0, 0);
            DBText recorded = new DBText { Position = new Point3d(1, 1, 0), TextString = "new" };
            SelectObjectsNode selection = new SelectObjectsNode();
            // The offset list is set by field name; offset 1 here resolves to the text the
            // in-place edit node creates during playback.
            Set(selection, "m_inferredSelectionOffsets", new List<long> { 1 });

            List<object> sent = Play(Macro(new InPlaceEditTextNode(new IPEEventArgs(recorded, InPlaceEditType.ExtraTextCreated)),
                With(new CommandNode("MOVE", 0, 0), selection)));

            // The last entity is the one created by the in-place edit node, and MOVE gets it as
            // its selection followed by "" to end selecting.
            ObjectId created = Doc.Database.Entities.Last().ObjectId;
            Assert.Equal(new object[] { "_.MOVE", new[] { created }, "" }, sent);
        }

        [Fact]
        public void APickfirstOrImpliedSelectionUsesThePickfirstSet()
        {
            DBText text = AddText(0, 0);
            Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
            // One node uses the pickfirst set current at playback, the other was flagged as having
            // used pickfirst when recorded; both take the implied selection set above.
            SelectObjectsNode pickfirst = new SelectObjectsNode { UsePlaybackPickfirst = true };
            SelectObjectsNode implied = new SelectObjectsNode { UsedPickfirstAtRecordTime = true };

            Assert.Equal(new object[] { new[] { text.ObjectId }, "", new[] { text.ObjectId }, "" }, Play(Macro(pickfirst, implied)));
        }

        [Fact]
        public void ARecordedSelectionReplaysItsModesThenAsksTheUser()
        {
            // Trace: the first mode has adding false, so it sends "_Remove" then "_Window" and its
            // two points; the second sends "_Add", "_Crossing" and its points in recorded order b,
            // a; the two point-less modes, one with flags 256 and one cancelled, yield a single
            // "_Undo" between them.
            DBText text = AddText(0, 0);
            Point3d a = new Point3d(0, 0, 0), b = new Point3d(2, 2, 0);
            SelectObjectsNode selection = With(new SelectObjectsNode { RecordedValidSelection = true },
                Mode(SelectionMode.Window, false, false, 0, false, a, b), Mode(SelectionMode.Box, true, true, 0, false, b, a),
                Mode(SelectionMode.Box, true, false, 256, false), Mode(SelectionMode.Box, true, false, 0, true),
                new GetInputNode(null, Input(InputType.String, null)));
            // The user's answer is queued before playback; after the modes the selection is asked
            // from the user, who returns the text, and "" ends it.
            Doc.Editor.UserInput.Enqueue(new[] { text.ObjectId });

            Assert.Equal(new object[] { "_Remove", "_Window", "0,0,0", "2,2,0", "_Add", "_Crossing", "2,2,0", "0,0,0", "_Undo", new[] { text.ObjectId }, "" },
                Play(Macro(selection)));
        }

        [Fact]
        public void AnEntityPickIsSentWhenItHitsAnObject()
        {
            AddText(5, 5);
            // An entity pick whose recorded point lies on the text at (5, 5) sends that point
            // alone.
            SelectObjectsNode hit = With(new SelectObjectsNode { IsEntSel = true, RecordedValidSelection = true }, new SelectObjectsPointNode(null, new Point3d(5, 5, 0)));

            Assert.Equal(new object[] { "5,5,0" }, Play(Macro(hit)));
        }

        [Fact]
        public void AnInputSkippedForWantOfASelectionEndsItsCommandAndPlaybackGoesOn()
        {
            // Records ERASE on a pickfirst set, then clears the set and records a LINE.
            DBText text = new DBText();
            MacroNode macro = Record(() =>
            {
                Doc.Database.AppendEntity(text);
                Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
                Type("_ERASE");
                Monitor.RaiseSelectionStarted(new SelectionStartedEventArgs(false, false));
                Monitor.RaiseSelectionEnded(new SelectionEndedEventArgs(PromptStatus.OK, new ObjectIdCollection(new[] { text.ObjectId }), true));
                Type("");
                Doc.Editor.SetImpliedSelection(new ObjectIdCollection());
                Type("_LINE");
                Answer(InputType.Point, new Point3d(1, 2, 0));
                Answer(InputType.Point, null);
                Type("");
            });
            // Drops the first child, which ACommandStartedWithAPickfirstSetIsPrecededByIt shows is
            // the pickfirst node, so at playback ERASE has nothing to select.
            macro.Children.RemoveAt(0);

            // ERASE gets no further input once its selection cannot be made, and LINE still plays
            // in full.
            Assert.Equal(new object[] { "_.ERASE", "_.LINE", "1,2,0", "" }, Play(macro));
            // Playback still runs to its end and prints the completion message followed by a blank
            // line.
            Assert.Contains(LocalResources.PLAYBACK_COMPLETE_MSG + "\n\n", Doc.Editor.CommandLine);
        }

        /// <summary>
        /// Builds a property edit in the General category with the given value, as the palette
        /// would record it.
        /// </summary>
        private static PropertyInspectorNode Property(string name, object value)
        {
            return new PropertyInspectorNode(new AcPiPropertyIdentifierClass { Name = name, Categories = "General" }, value, 0);
        }

        [Fact]
        public void APropertyEditWithNothingSelectedSetsTheDrawingsSetting()
        {
            PropertyPaletteNode palette = With(new PropertyPaletteNode { IsZeroSelection = true }, Property("CLAYER", "Walls"));

            // Playback throws, but CLAYER has already been set by then, as the next assert shows.
            Assert.Throws<PlatformNotSupportedException>(() => Play(Macro(palette)));
            Assert.Equal("Walls", AcApp.GetSystemVariable("CLAYER"));
        }

        [Fact]
        public void AnObjectFilterWithoutAPickfirstSelectionCancels()
        {
            PropertyPaletteNode palette = With(new PropertyPaletteNode(), With(new OPMObjectFilterNode(typeof(DBText).GUID, "Text"), Property("Height", 2.5)));

            // The object filter needs a pickfirst set of text and none exists, so Play is given
            // InvokeStatus.Cancel, the outcome the test's name describes.
            Play(Macro(palette), InvokeStatus.Cancel);
        }

        [Fact]
        public void APropertyEditSetsThePropertyOfTheSelectedObjects()
        {
            DBText text = AddText(0, 0);
            Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
            PropertyPaletteNode palette = With(new PropertyPaletteNode(), Property("Height", 2.5));

            // The throw comes after the height of the selected text has been set to 2.5.
            Assert.Throws<PlatformNotSupportedException>(() => Play(Macro(palette)));
            Assert.Equal(2.5, text.Height);
        }

        [Fact]
        public void AToolIsRunAgainAtItsDropPoint()
        {
            Guid tool = Guid.NewGuid();
            // A dragged tool whose drop point was recorded is run again with that point.
            Play(Macro(new ToolPaletteItemNode(tool, "Tool", "", 0, TPOperationFlag.Drag) { DropPoint = new Point3d(1, 2, 3), DropPointRecorded = true }));

            // ExecutedTools records the tool's id followed by its point in parentheses.
            Assert.Equal(tool + " (1,2,3)", ToolReactorManager.Instance().ExecutedTools.Last());
        }

        [Fact]
        public void InPlaceEditNodesCreateTheirTextOrFinishTheEditor()
        {
            // IPEMODE is set to 3 before playback and checked to be 3 again afterwards.
            AcApp.SetSystemVariable("IPEMODE", 3);
            MText mtext = new MText { Contents = "Note", Location = new Point3d(1, 1, 0), TextHeight = 2, TextStyleId = Doc.Database.Textstyle };
            DBText text = new DBText { TextString = "Label", Position = new Point3d(2, 2, 0), Justify = AttachmentPoint.MiddleCenter, AlignmentPoint = new Point3d(3, 3, 0) };

            // Two ExtraTextCreated nodes create their entities; the MTextCreated node only
            // finishes the editor, sending "".
            List<object> sent = Play(Macro(new InPlaceEditMTextNode(new IPEEventArgs(mtext, InPlaceEditType.ExtraTextCreated)),
                new InPlaceEditTextNode(new IPEEventArgs(text, InPlaceEditType.ExtraTextCreated)),
                new InPlaceEditMTextNode(new IPEEventArgs(mtext, InPlaceEditType.MTextCreated))));

            // Single shows only one MText and one text were created, so the MTextCreated node
            // added no entity.
            MText newMText = Doc.Database.Entities.OfType<MText>().Single();
            DBText newText = Doc.Database.Entities.OfType<DBText>().Single();
            // The copies keep their contents, height and style name, "Standard" being the style of
            // the database's current text style id.
            Assert.Equal(("Note", 2.0, "Standard"), (newMText.Contents, newMText.TextHeight, newMText.TextStyleName));
            Assert.Equal(("Label", new Point3d(3, 3, 0)), (newText.TextString, newText.AlignmentPoint));
            Assert.Equal(new object[] { "" }, sent);
            Assert.Equal((short)3, AcApp.GetSystemVariable("IPEMODE"));
        }

        [Fact]
        public void APausedInputLetsTheUserAnswerWithHisOwnSettings()
        {
            GetPointNode paused = Point(9, 9);
            // A paused input does not send its recorded (9, 9) but waits for the user, who answers
            // (7, 7, 0) from the queue below.
            paused.Paused = true;
            MacroNode macro = Macro(With(new CommandNode("LINE", 0, 0), Point(1, 1), paused, new GetInputNode(null, Input(InputType.Point, null))));
            macro.StartRecording();
            Doc.Editor.UserInput.Enqueue(new Point3d(7, 7, 0));
            short[] during = null;
            // Reads three variables while the paused prompt is open, then again when the command
            // ends.
            Doc.Editor.PromptedForPoint += (s, e) => during = new[] { "OSMODE", "DYNMODE", "TEXTEVAL" }.Select(v => (short)AcApp.GetSystemVariable(v)).ToArray();
            short[] after = null;
            CommandLineMonitorServices.Instance().GetCommandLineMonitor(Doc).CommandEnded +=
                (s, e) => after = new[] { "OSMODE", "DYNMODE", "TEXTEVAL" }.Select(v => (short)AcApp.GetSystemVariable(v)).ToArray();

            // The user's point is sent as a Point3d, not as a string like the recorded inputs.
            Assert.Equal(new object[] { "_.LINE", "1,1,0", new Point3d(7, 7, 0), "" }, Play(macro));
            // While the user answers OSMODE is 4133 without bit 16384, DYNMODE is 3 and TEXTEVAL
            // 1; by command end they are 4133 with bit 16384, −3 and 0 again.
            Assert.Equal(new short[] { 4133, 3, 1 }, during);
            Assert.Equal(new short[] { 4133 | 16384, -3, 0 }, after);
        }
    }
}
