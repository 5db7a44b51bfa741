/*
 * Tests run inside an AutoCAD host through HostTest and check three behaviours of the plugin. The
 * macro list is harvested from the search folders on load and written to the registry on unload.
 * Document events carry each drawing's data from open through switch to close. ListWithEvents
 * raises add, remove and re-index events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using Xunit;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcMr.Tests
{
    public class ServicesTests : HostTest
    {
        [Fact]
        public void LoadHarvestsTheSearchFoldersAndUnloadSavesTheList()
        {
            IList<MacroProxy> macros = Services.Macros.Proxies;
            Assert.Equal(new[] { "Shared", "Other" }, macros.Select(m => m.Name));
            Assert.Equal(Path.Combine(RecordFolder, "Shared.actm"), macros[0].Path);

            // Unloading the plugin is what writes the macro list to the registry, so the key is
            // read only after this call.
            ExtensionLoader.Unload(PluginPath);

            string path = HostApplicationServices.Current.UserRegistryProductRootKey + "\\Applications\\AcMr\\Macros";
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                Assert.Equal(new[] { "Shared", "Other" }, key.GetValueNames());
                Assert.Equal(Path.Combine(MacroFolder, "Other.actm"), key.GetValue("Other"));
            }
        }

        [Fact]
        public void DrawingsAreFollowedFromOpenToClose()
        {
            List<(DocumentEventArgs.EventId, IDocumentData)> events = new List<(DocumentEventArgs.EventId, IDocumentData)>();
            CurrentDocumentChangedEventHandler handler = (s, e) => events.Add((e.Id, e.DocumentData));
            Services.CurrentDocumentChanged += handler;
            try
            {
                // Adding a drawing makes it active, which is expected to raise Opened and then
                // Switched, both with the second drawing's data.
                Document second = AcApp.DocumentManager.Add("Second.dwg");
                IDocumentData secondData = Services.GetDocumentData(second, true);
                // Switching back raises a third event carrying Doc's data, and closing raises
                // Closing with the second drawing's data.
                AcApp.DocumentManager.MdiActiveDocument = Doc;
                second.CloseAndDiscard();

                Assert.Equal(new[] { DocumentEventArgs.EventId.Opened, DocumentEventArgs.EventId.Switched,
                    DocumentEventArgs.EventId.Switched, DocumentEventArgs.EventId.Closing }, events.Select(e => e.Item1));
                Assert.Same(secondData, events[0].Item2);
                Assert.Same(Services.GetDocumentData(Doc, true), events[2].Item2);
                Assert.Same(secondData, events[3].Item2);
                // Once the drawing is closed, no data is returned for it, even with the same
                // second argument as before.
                Assert.Null(Services.GetDocumentData(second, true));
            }
            finally
            {
                Services.CurrentDocumentChanged -= handler;
            }
        }

        [Fact]
        public void ListWithEventsReportsEveryChange()
        {
            ListWithEvents<string> list = new ListWithEvents<string>();
            List<string> log = new List<string>();
            list.ItemAdded += (s, e) => log.Add("+" + e.Item);
            list.ItemRemoved += (s, e) => log.Add("-" + e.Item);
            list.ItemReIndexed += (s, e) => log.Add("~" + e.Item);

            list.Add("a");
            list.Add("c");
            list.Insert(1, "b");
            list.Add("d");
            list.Add("x");
            list.Remove("x");
            // Starting from a, b, c, d, moving index 0 to 2 gives b, c, a, d.
            list.Move(0, 2);
            Assert.Equal(new[] { "b", "c", "a", "d" }, list);
            list.RemoveAt(0);

            // Only the moved item "a" is logged with ~, although b and c shift. RemoveAt logs only
            // -b.
            Assert.Equal(new[] { "+a", "+c", "+b", "+d", "+x", "-x", "~a", "-b" }, log);
            Assert.Equal(new[] { "c", "a", "d" }, list);
        }
    }
}
