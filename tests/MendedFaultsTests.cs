using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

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
    public class MendedFaultsTests : HostTest
    {
        [Fact]
        public void AVersionComparedWithItselfHasNotChanged()
        {
            VersionState version = new VersionState();
            version.FromJsonNode(JsonNode.Parse("{\"m_overrideValue\":\"99.0\"}"));

            Assert.False(version.HasChanged(StateFlag.Recording, StateFlag.Recording));
            Assert.True(version.HasChanged(StateFlag.Recording, StateFlag.Current));
        }

        [Fact]
        public void AFlagFlippedAndFlippedBackIsNoChange()
        {
            ViewTableRecord view = Doc.Editor.GetCurrentView();
            SerializableSlimView before = new SerializableSlimView(view);
            view.PerspectiveEnabled = true;
            SerializableSlimView after = new SerializableSlimView(view);

            Assert.True(((after - before) + (before - after)).IsNull());
        }

        [Fact]
        public void ARefusedStartLeavesTheSkippedCommandSkipped()
        {
            Utils.AddCommand("SESSIONCMD", CommandFlags.Session);
            MacroNode macro = Record(() =>
            {
                Type("_SESSIONCMD");
                Assert.Throws<System.InvalidOperationException>(() => ((Recorder)Recorder).StartRecording());
                Type("'_LINE", "", "");
            });

            Assert.Empty(macro.Children);
        }

        private class NoError : IErrorHandler
        {
            public InvokeStatus Severity
            {
                get { return InvokeStatus.OK; }
            }

            public InvokeStatus HandleIt(bool bfromOPM)
            {
                return InvokeStatus.Cancel;
            }
        }

        [Fact]
        public void AnErrorOfSeverityOkDoesNotStopPlayback()
        {
            Assert.Equal(InvokeStatus.OK, Services.HandleError(new NoError(), false));
        }

        [Fact]
        public void AFilteredObjectThatIsGoneIsReportedAndSkipped()
        {
            ObjectId id = Doc.Database.AppendEntity(new MText());
            Doc.Editor.SetImpliedSelection(new ObjectIdCollection(new[] { id }));
            PropertyInspectorNode height = new PropertyInspectorNode(new AcPiPropertyIdentifierClass { Name = "Height" }, 2.5, 0);
            MacroNode macro = Macro(With(new PropertyPaletteNode(), With(new OPMObjectFilterNode(typeof(DBText).GUID, "Text"), height)));

            Play(macro);

            Assert.Contains(Doc.Editor.CommandLine, item => item is string s && s.Contains("handle=Text") && s.Contains("as: Height"));
        }

        [Fact]
        public void AnInconsistencyAsksNoDialogWhenDialogsAreSuppressed()
        {
            VersionState version = new VersionState();
            version.FromJsonNode(JsonNode.Parse("{\"m_overrideValue\":\"99.0\"}"));
            MacroNode macro = Macro(new CommandNode("REDRAW", 0, 0));
            macro.State.Add(version);

            Assert.Equal(new object[] { "_.REDRAW" }, Play(macro));
        }

        [Fact]
        public void APaperSpaceViewInModelSpaceSaysItCannotPlayFromModelSpace()
        {
            ViewTableRecord paper = Doc.Editor.GetCurrentView();
            paper.IsPaperspaceView = true;
            ViewNode view = new ViewNode();
            Set(view, "mView", new SerializableSlimView(paper));

            Play(Macro(view));

            Assert.Contains(LocalResources.CANNOT_PLAY_MODEL_SPACE + "\n", Doc.Editor.CommandLine);
        }
    }
}
