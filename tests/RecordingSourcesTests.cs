/*
 * Checks which application events become recorded nodes: UCS, system variable, layout, view and
 * viewport, in-place edit, property palette, tool palette and modal dialog events are raised by
 * hand inside Record, then the macro's children are checked by kind and content. Kinds gives the
 * node type names in order, so ordering and nesting are part of each expectation. The DialogSource
 * subclass takes the place of the standard modal dialog source in Services.EventSourceTypes for
 * one test and is swapped back in a finally block.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.PreviousInput;
using Autodesk.AutoCAD.Internal.PropertyInspector;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Xunit;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcMr.Tests
{
    public class RecordingSourcesTests : HostTest
    {
        [Fact]
        public void OfTwoUcsChangesInARowTheLastIsKept()
        {
            Matrix3d last = Matrix3d.Displacement(new Vector3d(0, 7, 0));
            // The UCS is set twice but the change event is raised once with the last matrix, and
            // only that one is kept.
            MacroNode macro = Record(() =>
            {
                Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Displacement(new Vector3d(5, 0, 0));
                Doc.Editor.CurrentUserCoordinateSystem = last;
                UcsEventManager.instance().RaiseUcsChanged(last);
            });

            Assert.True(Assert.IsType<UcsNode>(Assert.Single(macro.Children)).Ucs.IsEqualTo(last));
        }

        [Fact]
        public void ADynamicUcsOriginIsRecordedAsTheOrigin()
        {
            MacroNode macro = Record(() =>
            {
                Type("_UCS");
                Answer(InputType.Keyword, "_O");
                Answer(InputType.Point, new Point3d(4, 4, 0));
                // The pick at (4, 4, 0) becomes the new UCS origin, and the dynamic origin update
                // is raised with it.
                Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Displacement(new Vector3d(4, 4, 0));
                UcsEventManager.instance().RaiseDynamicOriginUpdate(Doc.Editor.CurrentUserCoordinateSystem);
                Type("");
            });

            INode ucs = macro.Children[0];
            // The origin change is recorded as a UcsNode between the keyword and the pick.
            Assert.Equal(new[] { "GetInputNode", "UcsNode", "GetPointNode" }, Kinds(ucs));
            // The UcsNode is marked for playback, unlike the nodes
            // OnlyAUcsNodeMarkedForPlaybackSetsTheUcs builds by default.
            Assert.True(((UcsNode)ucs.Children[1]).Playback);
            // The pick now reads "0,0,0", the origin of the new UCS rather than its coordinates in
            // the old one.
            Assert.Equal("0,0,0", ((GetPointNode)ucs.Children[2]).GetValueAsString(false));
        }

        [Fact]
        public void AnOriginUpdateThatChangesNoUcsKeepsThePick()
        {
            MacroNode macro = Record(() =>
            {
                Type("_UCS");
                Answer(InputType.Keyword, "_O");
                Answer(InputType.Point, new Point3d(0, 0, 0));
                // The update is raised with the current UCS unchanged, so no UcsNode is inserted
                // and the pick stays as recorded.
                UcsEventManager.instance().RaiseDynamicOriginUpdate(Doc.Editor.CurrentUserCoordinateSystem);
                Type("");
            });

            Assert.Equal(new[] { "GetInputNode", "GetPointNode" }, Kinds(macro.Children[0]));
        }

        [Fact]
        public void AVariableTheUserSetsIsRecorded()
        {
            // A variable set while recording becomes one SysvarNode holding its name and value.
            MacroNode macro = Record(() => AcApp.SetSystemVariable("FILLETRAD", 1.5));

            SysvarNode node = Assert.IsType<SysvarNode>(Assert.Single(macro.Children));
            Assert.Equal(("FILLETRAD", (object)1.5), (node.Name, node.Value));
        }

        [Fact]
        public void EveryLayoutOperationIsRecorded()
        {
            // Every layout event, including copy and rename with two names, yields a node in the
            // order raised.
            MacroNode macro = Record(() =>
            {
                LayoutManager.Current.RaiseLayoutCreated("A");
                LayoutManager.Current.RaiseLayoutSwitched("A");
                LayoutManager.Current.RaiseLayoutCopied("A", "B");
                LayoutManager.Current.RaiseLayoutRenamed("B", "C");
                LayoutManager.Current.RaiseLayoutRemoved("C");
            });

            Assert.Equal(new[] { LayoutEventType.Created, LayoutEventType.Switched, LayoutEventType.Copied, LayoutEventType.Renamed, LayoutEventType.Removed },
                macro.Children.Cast<LayoutEventNode>().Select(n => n.EventType));
        }

        [Fact]
        public void ViewAndViewportChangesAreRecorded()
        {
            MacroNode macro = Record(() =>
            {
                ViewTableRecord view = Doc.Editor.GetCurrentView();
                // Setting a view 30 high is recorded as a ViewNode with a non-null delta, and the
                // macro's LastView tracks the new height.
                view.Height = 30;
                Doc.Editor.SetCurrentView(view);
                ViewEventManager.Instance().RaiseViewportChanged(new ViewChangeEventArgs(2, 3));
                ViewEventManager.Instance().RaiseViewportResized(new ViewResizeEventArgs(0, 0, 1, 1, false));
            });

            Assert.Equal(new[] { "ViewNode", "ViewportChangeNode", "ViewportResizeNode" }, Kinds(macro));
            Assert.False(((ViewNode)macro.Children[0]).Delta.IsNull());
            Assert.Equal(30, macro.LastView.Height);
        }

        [Fact]
        public void InPlaceTextEditsAreRecorded()
        {
            MacroNode macro = Record(() =>
            {
                // MTextEdited yields an InPlaceEditMTextNode, while a plain text created beside it
                // yields an InPlaceEditTextNode.
                IPEEventManager.Instance().RaiseInPlaceEditEnded(new IPEEventArgs(new MText { Contents = "M" }, InPlaceEditType.MTextEdited));
                IPEEventManager.Instance().RaiseInPlaceEditEnded(new IPEEventArgs(new DBText { TextString = "T" }, InPlaceEditType.ExtraTextCreated));
            });

            Assert.Equal(new[] { "InPlaceEditMTextNode", "InPlaceEditTextNode" }, Kinds(macro));
        }

        private static PropertyInspectorEventArgs PropertyChange(string name, object value)
        {
            // Builds a property change from the properties window in the General category.
            return new PropertyInspectorEventArgs(Utils.GetOpmWindow(), new AcPiPropertyIdentifierClass { Name = name, Categories = "General" }, value, 0);
        }

        [Fact]
        public void APaletteEditIsRecordedUnderItsFilterAndAnEmptyFilterIsPruned()
        {
            MacroNode macro = Record(() =>
            {
                // A filter for text followed by an edit nests the edit under that filter inside a
                // PropertyPaletteNode.
                OPMObjectFilterEventManager.Instance().RaiseOPMObjectFilterChanged(typeof(DBText).GUID, "Text");
                PropertyInspectorEventManager.Instance().RaisePropertyChanged(PropertyChange("Height", 2.5));
                Type("_REDRAW", "");
                // This second filter gets no edit before the next command, so it is pruned and
                // REMOVE_OPM_NODE is printed.
                OPMObjectFilterEventManager.Instance().RaiseOPMObjectFilterChanged(typeof(MText).GUID, "MText");
                Type("_REDRAW", "");
            });

            // Only one palette node remains; the two REDRAW commands are recorded as their own
            // nodes.
            Assert.Equal(new[] { "PropertyPaletteNode", "CommandNode", "CommandNode" }, Kinds(macro));
            INode filter = Assert.Single(macro.Children[0].Children);
            Assert.Equal("Text", Assert.IsType<OPMObjectFilterNode>(filter).EntityName);
            Assert.Equal(2.5, Assert.IsType<PropertyInspectorNode>(Assert.Single(filter.Children)).Value);
            Assert.Contains(LocalResources.REMOVE_OPM_NODE + "\n", Doc.Editor.CommandLine);
        }

        [Fact]
        public void ACancelledPropertyDialogIsEndedLikeAnyOther()
        {
            MacroNode macro = Record(() =>
            {
                // A dialog invoked for Pattern and dismissed with a null value still leaves one
                // property node under the palette node, and the command after it is recorded
                // separately.
                PropertyInspectorEventManager.Instance().RaisePropertyDialogInvoked(PropertyChange("Pattern", "ANSI31"));
                PropertyInspectorEventManager.Instance().RaisePropertyDialogDismissed(PropertyChange("Pattern", null));
                Type("_REDRAW", "");
            });

            Assert.Equal(new[] { "PropertyPaletteNode", "CommandNode" }, Kinds(macro));
            Assert.IsType<PropertyInspectorNode>(Assert.Single(macro.Children[0].Children));
        }

        [Fact]
        public void AToolIsRecordedWithItsDropPointAndAToolInsideACommandBeforeIt()
        {
            ToolItemInfo tool = new ToolItemInfo(Guid.NewGuid(), "Block", "");
            MacroNode macro = Record(() =>
            {
                // A pick outside any command followed by a drop point gives a tool node with the
                // point recorded.
                ToolReactorManager.Instance().RaisePick(tool, 0, TPOperationFlag.Pick, 1);
                ToolReactorManager.Instance().RaiseDropPoint(new Point3d(1, 2, 0));
                Type("_INSERT");
                // A pick inside INSERT gives a second tool node placed before the command node,
                // with no drop point.
                ToolReactorManager.Instance().RaisePick(tool, 0, TPOperationFlag.Pick, 1);
                Type("");
            });

            Assert.Equal(new[] { "ToolPaletteItemNode", "ToolPaletteItemNode", "CommandNode" }, Kinds(macro));
            ToolPaletteItemNode dropped = (ToolPaletteItemNode)macro.Children[0];
            Assert.True(dropped.DropPointRecorded);
            Assert.Equal(new Point3d(1, 2, 0), dropped.DropPoint);
            Assert.False(((ToolPaletteItemNode)macro.Children[1]).DropPointRecorded);
        }

        [Fact]
        public void AToolHeldBackInACommandDoesNotOutliveItsRecording()
        {
            // Recording stops while -INSERT is still active after a tool pick; the command is
            // ended only after stopping.
            Record(() =>
            {
                Type("_-INSERT");
                ToolReactorManager.Instance().RaisePick(new ToolItemInfo(Guid.NewGuid(), "Block", ""), 0, TPOperationFlag.Pick, 1);
            });
            Type("");

            // A fresh recording of REGEN holds just its command node, so the held tool is not
            // carried into it.
            Assert.Equal(new[] { "CommandNode" }, Kinds(Record(() => Type("_REGEN", ""))));
        }

        [Fact]
        public void APaletteColourEditIsRecordedSavedAndPlayedBack()
        {
            DBText text = new DBText();
            Doc.Database.AppendEntity(text);
            Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { text.ObjectId }));
            // One ACI and one RGB colour in the COM colour form the palette reports.
            foreach (IAcadAcCmColor color in new[] { new IAcadAcCmColor { ColorMethod = ColorMethod.ByAci, ColorIndex = 1 },
                new IAcadAcCmColor { ColorMethod = ColorMethod.ByColor, Red = 10, Green = 20, Blue = 30 } })
            {
                MacroNode macro = new MacroNode();
                // The recorded macro is written to JSON and read into a new macro, so the checks
                // run on the reloaded value.
                macro.FromJsonNode(Record(() => PropertyInspectorEventManager.Instance().RaisePropertyChanged(PropertyChange("Color", color))).ToJsonNode());
                Color recorded = (Color)((PropertyInspectorNode)macro.Children[0].Children[0]).Value;

                // Playback throws, but only after it has applied the colour to the selected text.
                Assert.Throws<PlatformNotSupportedException>(() => Play(macro));
                // The reloaded value is a Color that prints as "1" for ACI and "10,20,30" for RGB.
                Assert.Equal(color.ColorMethod == ColorMethod.ByColor ? "10,20,30" : "1", recorded.ToString());
                // The text ends up with the very Color instance held in the node.
                Assert.Same(recorded, text.Color);
            }
        }

        /// <summary>
        /// The dialog source, with the dialog opened and closed by hand: its Win32 hook cannot
        /// run here.
        /// </summary>
        private class DialogSource : ModalDialogEventSource
        {
            /// <summary>
            /// Set when EnableLowLevelMonitor is called on the instance created from the registered
            /// type, giving the test a handle to open and close the dialog.
            /// </summary>
            public static DialogSource Current;
            /// <summary>
            /// One args object is shared by Open and Close, so both start and end the same
            /// ModalDialogNode named "Options".
            /// </summary>
            private readonly RecordEventArgs m_dialog = new RecordEventArgs { Node = new ModalDialogNode("Options") };

            public void Open() { FireRecordStart(m_dialog); }
            public void Close() { FireRecordEnd(m_dialog); }
            public override void EnableLowLevelMonitor() { Current = this; }
        }

        [Fact]
        public void WhileADialogIsOpenEventsAreDropped()
        {
            // Replaces the standard dialog source with DialogSource for this test only; the
            // finally block restores it even if an assert fails.
            Services.EventSourceTypes.Remove(typeof(ModalDialogEventSource));
            Services.EventSourceTypes.Add(typeof(DialogSource));
            try
            {
                MacroNode macro = Record(() =>
                {
                    DialogSource.Current.Open();
                    // This REDRAW runs while the dialog is open, so it is dropped.
                    Type("_REDRAW", "");
                    DialogSource.Current.Close();
                    Type("_REGEN", "");
                });

                // Only the dialog node and the REGEN typed after closing remain.
                Assert.Equal(new[] { "ModalDialogNode", "CommandNode" }, Kinds(macro));
                Assert.Equal("REGEN", ((CommandNode)macro.Children[1]).CommandNameGlobal);
            }
            finally
            {
                Services.EventSourceTypes.Remove(typeof(DialogSource));
                Services.EventSourceTypes.Add(typeof(ModalDialogEventSource));
            }
        }
    }
}
