/*
 * Tests saving and loading components by driving their menus and Eto windows as a user would.
 * Windows are found by title through Window, and grid cells, text boxes and buttons are operated
 * through EtoEvents. Asynchronous work such as cloud uploads and map searches resumes on the UI
 * thread, so Until pumps the message queue until the expected state appears or twenty seconds
 * pass. Uploaded files land in a temp folder keyed by the test service's port and topic, where
 * StorageFolder lets tests read them back. Packs from Pack are numbered through their owner, so
 * the order of owners shows how each component orders packs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Headless;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using MessagePack;
using Rhino.Geometry;
using CalleVik.Publish;
using CalleVik.Save;
using CalleVik.Stream;
using Xunit;
using Eto.Forms;
using WinForms = System.Windows.Forms;

namespace CalleVik.Tests
{
    /// <summary>
    /// SaveStream (local file, cloud store), SaveScenario and the Eto windows of the Sequencer,
    /// PublishReference's map and PublishControl's colour dialog, driven as a user does.
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// Without data the pack holds a StreamParameter whose Name and Float equal name and whose
        /// Nick is "n" plus name; with data it holds a StreamAudio carrying those bytes. Owner is
        /// "o" plus name in both cases, which the tests use to follow pack order.
        /// </summary>
        static StreamPack Pack(Utils.TypeFlag type, int name, byte[] data = null)
        {
            IStream stream = data == null ? new StreamParameter { Name = name, Nick = "n" + name, Float = name } : new StreamAudio { Name = name, Data = data };
            return new StreamPack { Type = (byte)type, Owner = "o" + name, Create = new List<IStream> { stream } };
        }

        /// <summary>
        /// Places a SaveStream wired to a fresh connector, sets the packs only when some are given,
        /// and solves once so the menu and windows have data. The connector is handed out for its
        /// Topic and FileList.
        /// </summary>
        static SaveStream SaveStreamWith(GH_Document doc, out Parameter.Connector connector, params StreamPack[] packs)
        {
            var save = TestHost.Place<SaveStream>(doc);
            var connect = TestHost.Connect(doc);
            connector = TestHost.ConnectorOf(connect);
            TestHost.Wire(connect, 0, save, 0);
            if (packs.Length > 0)
                save.Params.Input[1].SetPersistentData(packs);
            doc.NewSolution(false);
            return save;
        }

        /// <summary>
        /// Plays the user at the next modal file dialog (Mono's own WinForms one): types path into
        /// the focused file-name box and presses the dialog's accept (Save) button.
        /// </summary>
        static void AnswerFileDialog(string path)
        {
            // The dialog is modal and blocks the test's click until it closes. A WinForms timer
            // still ticks inside the modal loop, so it polls every 100 ms for a modal form with an
            // accept button, stops itself once one is found, types the path into the focused
            // control and presses accept. It must be armed before the click that opens the dialog.
            var timer = new WinForms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = WinForms.Application.OpenForms.Cast<WinForms.Form>().FirstOrDefault(f => f.Modal && f.AcceptButton != null);
                if (dialog == null)
                    return;
                timer.Stop();
                dialog.ActiveControl.Text = path;
                ((WinForms.Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        static Window Window(string title)
        {
            // Takes the most recently opened visible window with that title, so a window an
            // earlier test left hidden is ignored.
            return Application.Instance.Windows.Last(w => w.Title == title && w.Visible);
        }

        /// <summary>Opens the reference map and searches the topic as a user does, until its file "hall" is listed.</summary>
        static (Window, GridView[]) SearchMap(PublishReference reference, string topic)
        {
            TestHost.MenuItem(reference, g.MapGridBtn).PerformClick();
            var window = Window(g.TopicLoadGoCloudMessage);
            // grids[0] lists search results and grids[1] the topic's reference map.
            var grids = window.Children.OfType<GridView>().ToArray();
            var box = window.Children.OfType<TextBox>().Single();
            Until(() => window.Enabled); // the search on opening ends before the user types
            box.Text = topic;
            EtoEvents.KeyDown(box, Keys.Enter);
            // The search finishes asynchronously; only the file "hall" uploaded by the test marks
            // it as complete.
            Until(() => grids[0].DataStore.Cast<Publish.CloudItem>().Any(c => c.File == "hall"));
            return (window, grids);
        }

        static Button Button(Window window, string text)
        {
            return window.Children.OfType<Button>().First(b => b.Text == text);
        }

        /// <summary>Runs the UI thread's queue (async handlers resume on it) until done() holds.</summary>
        static void Until(Func<bool> done)
        {
            // The deadline is 20 seconds of wall time. DoEvents runs pending UI work, and the
            // short sleep keeps the loop from spinning.
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                WinForms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            // Fails the test if done() still does not hold at the deadline.
            Assert.True(done());
        }

        static string StorageFolder(string topic)
        {
            // Each running test service gets its own storage root named after its port, with one
            // subfolder per topic.
            return Path.Combine(Path.GetTempPath(), "callevik-storage-" + new Uri(TestHost.StartService()).Port, topic);
        }

        [Fact]
        public void LocalSaveWritesTheWiredPacksSortedByTypeToAUpfbFile()
        {
            var doc = TestHost.NewDocument();
            var save = SaveStreamWith(doc, out _, Pack(Utils.TypeFlag.MESH, 1), Pack(Utils.TypeFlag.CONTROL, 2), Pack(Utils.TypeFlag.CURVE, 3));

            // A unique temp path with the .upfb extension, typed into the dialog.
            var file = Path.Combine(Path.GetTempPath(), "callevik-" + Guid.NewGuid().ToString("N") + ".upfb");
            AnswerFileDialog(file);
            TestHost.MenuItem(save, Lang.Local).PerformClick();

            var saved = MessagePackSerializer.Deserialize<StreamFile>(File.ReadAllBytes(file));
            File.Delete(file);
            // The expected order is CONTROL, MESH, CURVE (owners o2, o1, o3), whose type values
            // are 12, 1 and 2.
            Assert.Equal(new[] { "o2", "o1", "o3" }, saved.Content.Select(p => p.Owner));
            Assert.Equal(new[] { 12, 1, 2 }, saved.Content.Select(p => (int)p.Type));
            Assert.Equal(2f, ((StreamParameter)saved.Content[0].Create.Single()).Float);
            // Version must be 1, and Date no older than a minute in Unix time.
            Assert.Equal(1, saved.Version);
            Assert.InRange(saved.Date, Utils.CreateUnixTimeStamp() - 60, Utils.CreateUnixTimeStamp());
        }

        [Fact]
        public void LocalSaveWithoutPacksWarns()
        {
            var save = SaveStreamWith(TestHost.NewDocument(), out _);
            TestHost.MenuItem(save, Lang.Local).PerformClick();
            // With no packs wired, the only message is the MissObj warning.
            Assert.Equal(new[] { Lang.MissObj }, save.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void CloudManagerUploadsListsRenamesAndMarksPrivateAndShared()
        {
            var doc = TestHost.NewDocument();
            var save = SaveStreamWith(doc, out var connector, Pack(Utils.TypeFlag.MESH, 1), Pack(Utils.TypeFlag.CONTROL, 2));
            // The service stores cloud files under the connector's topic.
            var folder = StorageFolder(connector.Topic);

            TestHost.MenuItem(save, Lang.CloudManager).PerformClick();
            var window = Window(Lang.CloudManager);
            var grid = window.Children.OfType<GridView>().Single();
            var name = window.Children.OfType<TextBox>().Single();
            // Typing a name and pressing Enter uploads the wired packs under that name; the grid
            // lists it once the upload finishes.
            name.Text = "plan_a";
            EtoEvents.KeyDown(name, Keys.Enter);
            Until(() => grid.DataStore.Cast<Save.CloudItem>().Any(c => c.Name == "plan_a"));
            // Each upload is a folder holding data.upfb, thumb.jpg and meta.json. The data keeps
            // CONTROL before MESH, and the thumbnail is 800 × 600.
            var stored = MessagePackSerializer.Deserialize<StreamFile>(File.ReadAllBytes(Path.Combine(folder, "plan_a", "data.upfb")));
            Assert.Equal(new[] { 12, 1 }, stored.Content.Select(p => (int)p.Type));
            using (var thumb = new System.Drawing.Bitmap(Path.Combine(folder, "plan_a", "thumb.jpg")))
                Assert.Equal(new System.Drawing.Size(800, 600), thumb.Size);

            // Selecting a row copies its name into the text box, and Rename then renames the
            // upload to the box's new text, folder included.
            EtoEvents.SelectRows(grid, 0);
            Assert.Equal("plan_a", name.Text);
            name.Text = "plan_b";
            Button(window, Lang.Rename).PerformClick();
            Until(() => grid.DataStore.Cast<Save.CloudItem>().Single().Name == "plan_b");
            Assert.True(File.Exists(Path.Combine(folder, "plan_b", "data.upfb")));

            EtoEvents.SelectRows(grid, 0);
            // Private and Share flip one flag, seen both in the connector's FileList and in
            // meta.json.
            Button(window, Lang.Private).PerformClick();
            Until(() => connector.FileList.Single().Private);
            Assert.Contains("\"Private\":true", File.ReadAllText(Path.Combine(folder, "plan_b", "meta.json")));
            EtoEvents.SelectRows(grid, 0);
            Button(window, Lang.Share).PerformClick();
            Until(() => !connector.FileList.Single().Private);
            Assert.Contains("\"Private\":false", File.ReadAllText(Path.Combine(folder, "plan_b", "meta.json")));
            window.Close();
        }

        [Fact]
        public void CloudUploadOverTheSaveLimitIsRefusedAndSendsNothing()
        {
            var doc = TestHost.NewDocument();
            // 1,100,000 bytes from a seeded Random, so the data is the same on every run.
            var data = new byte[1100000];
            new Random(3).NextBytes(data);
            var save = SaveStreamWith(doc, out var connector, Pack(Utils.TypeFlag.ASSET, 1, data));

            TestHost.MenuItem(save, Lang.CloudManager).PerformClick();
            var window = Window(Lang.CloudManager);
            window.Children.OfType<TextBox>().Single().Text = "too_big";
            // RandomName uploads under a generated name, but the size check refuses it first.
            Button(window, Lang.RandomName).PerformClick();

            var error = save.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single();
            // The error joins LimitSpace, the limit 1, TotalSpace and a total that starts with
            // 1.05 for the 1.1 million bytes.
            Assert.StartsWith(Lang.LimitSpace + "1" + Lang.TotalSpace + "1.05", error);
            // No storage folder exists for the topic, so nothing reached the service.
            Assert.False(Directory.Exists(StorageFolder(connector.Topic)));
            window.Close();
        }

        [Fact]
        public void CloudUploadThatFailsOnTheSnapshotIsReportedInTheWindow()
        {
            var save = SaveStreamWith(TestHost.NewDocument(), out _, Pack(Utils.TypeFlag.MESH, 1));
            TestHost.MenuItem(save, Lang.CloudManager).PerformClick();
            var window = Window(Lang.CloudManager);
            // With no active view the thumbnail capture fails; the view is restored in finally so
            // later tests still have one.
            var view = Utils.Doc.Views.ActiveView;
            Utils.Doc.Views.ActiveView = null;
            try { EtoEvents.KeyDown(window.Children.OfType<TextBox>().Single(), Keys.Enter); }
            finally { Utils.Doc.Views.ActiveView = view; }
            // The second label no longer shows Uploading and the window is enabled again, so the
            // failure ended the upload state.
            Assert.NotEqual(Lang.Uploading, window.Children.OfType<Label>().ElementAt(1).Text);
            Assert.True(window.Enabled);
            window.Close();
        }

        [Fact]
        public void ScenarioEditorCreatesAScenarioThatTheLoadIndexPublishesAndThatSurvivesWriteRead()
        {
            var doc = TestHost.NewDocument();
            var topic = TestHost.NewTopic();
            var connect = TestHost.Connect(doc, topic);
            var scenario = TestHost.Place<SaveScenario>(doc);
            TestHost.Wire(connect, 0, scenario, 0);
            scenario.Params.Input[1].SetPersistentData(Pack(Utils.TypeFlag.MESH, 1), Pack(Utils.TypeFlag.CONTROL, 2));
            doc.NewSolution(false);

            // The edit item's text joins INDI_ACTION_EDIT, the scenario index 0 and
            // INDI_ACTION_LIST.
            TestHost.MenuItem(scenario, NameSpace.SaveScenario.INDI_ACTION_EDIT + 0 + NameSpace.SaveScenario.INDI_ACTION_LIST).PerformClick();
            var window = Window(NameSpace.SaveScenario.INDI_ACTION_MANAGE);
            window.Children.OfType<TextBox>().First().Text = "intro";
            // SECTION saves the wired packs as a scenario titled by the first text box.
            Button(window, NameSpace.SaveScenario.SECTION).PerformClick();
            TestHost.Settle(doc);
            window.Close();
            var made = (StreamScenario)((StreamPack)scenario.Params.Output[1].VolatileData.AllData(true).Single()).Create.Single();
            Assert.Equal("intro", made.Title);
            // Content is ordered o2 then o1, CONTROL before MESH, as in saved files.
            Assert.Equal(new[] { "o2", "o1" }, made.Content.Select(p => p.Owner));

            using (var listener = new Listener($"public.{topic}.#"))
            {
                // Only scenario 0 exists, so index 1 must publish nothing within a second.
                scenario.Params.Input[2].SetPersistentData(1);
                doc.NewSolution(false);
                Assert.Null(listener.Next(NameSpace.SaveScenario.INDI_ACTION_SCENARIO, 1000));

                // Index 0 publishes a SCENARIO header with the title and null content, then each
                // stored pack in turn: the parameter with Float 2, then the pack owned by o1.
                scenario.Params.Input[2].SetPersistentData(0);
                doc.NewSolution(false);
                var header = listener.Next(NameSpace.SaveScenario.INDI_ACTION_SCENARIO);
                Assert.Equal((byte)Utils.TypeFlag.SCENARIO, header.Type);
                Assert.Equal("intro", ((StreamScenario)header.Create.Single()).Title);
                Assert.Null(((StreamScenario)header.Create.Single()).Content);
                Assert.Equal(2f, ((StreamParameter)listener.Next(NameSpace.SaveScenario.INDI_ACTION_SCENARIO).Create.Single()).Float);
                Assert.Equal("o1", listener.Next(NameSpace.SaveScenario.INDI_ACTION_SCENARIO).Owner);
            }

            // Write and Read carry the scenario into a second SaveScenario on the same connector.
            var chunk = new GH_LooseChunk("x");
            scenario.Write(chunk);
            var read = TestHost.Place<SaveScenario>(doc);
            read.Read(chunk);
            TestHost.Wire(connect, 0, read, 0);
            doc.NewSolution(false);
            var back = (StreamScenario)((StreamPack)read.Params.Output[1].VolatileData.AllData(true).Single()).Create.Single();
            Assert.Equal("intro", back.Title);
            Assert.Equal(new[] { "o2", "o1" }, back.Content.Select(p => p.Owner));
        }

        /// <summary>
        /// Connects a new SaveScenario, gives it the packs, solves and opens the editor for
        /// scenario index 0, returning that window.
        /// </summary>
        static Window ScenarioEditor(GH_Document doc, out SaveScenario scenario, params StreamPack[] packs)
        {
            var connect = TestHost.Connect(doc);
            scenario = TestHost.Place<SaveScenario>(doc);
            TestHost.Wire(connect, 0, scenario, 0);
            scenario.Params.Input[1].SetPersistentData(packs);
            doc.NewSolution(false);
            TestHost.MenuItem(scenario, NameSpace.SaveScenario.INDI_ACTION_EDIT + 0 + NameSpace.SaveScenario.INDI_ACTION_LIST).PerformClick();
            return Window(NameSpace.SaveScenario.INDI_ACTION_MANAGE);
        }

        [Fact]
        public void ScenarioSavedAgainWithoutANameTakesTheDefaultName()
        {
            var window = ScenarioEditor(TestHost.NewDocument(), out _, Pack(Utils.TypeFlag.MESH, 1));
            window.Children.OfType<TextBox>().First().Text = "intro";
            Button(window, NameSpace.SaveScenario.SECTION).PerformClick();
            // Saving a second time adds another scenario, expected under SCENARIO_DEFAULT_NAME
            // rather than a second "intro".
            Button(window, NameSpace.SaveScenario.SECTION).PerformClick();
            var titles = window.Children.OfType<GridView>().Single().DataStore.Cast<ScenarioItem>().Select(s => s.Scenario);
            Assert.Equal(new[] { "intro", NameSpace.Stream.SCENARIO_DEFAULT_NAME }, titles);
            window.Close();
        }

        [Fact]
        public void ScenarioImportEndsWhenAnEmptyPackRemovesTheScenario()
        {
            var doc = TestHost.NewDocument();
            var window = ScenarioEditor(doc, out var scenario, Pack(Utils.TypeFlag.MESH, 1));
            Button(window, NameSpace.SaveScenario.SECTION).PerformClick();
            // The pack owned by o1 is replaced by one with an empty Create list, beside a new pack
            // owned by o3.
            scenario.Params.Input[1].SetPersistentData(new StreamPack { Type = (byte)Utils.TypeFlag.MESH, Owner = "o1", Create = new List<IStream>() }, Pack(Utils.TypeFlag.MESH, 3));
            doc.NewSolution(false);
            var grid = window.Children.OfType<GridView>().Single();
            EtoEvents.SelectRows(grid, 0);
            // Importing the selected scenario with this input is expected to leave the grid empty,
            // since the empty pack removed the scenario.
            Button(window, NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_IMPORT).PerformClick();
            Assert.Empty(grid.DataStore);
            window.Close();
        }

        [Fact]
        public void SequencerManagerTicksTheOutputAndRemovesARecording()
        {
            var doc = TestHost.NewDocument();
            var connect = TestHost.Connect(doc);
            var mesh = TestHost.Place<PublishMesh>(doc);
            TestHost.Wire(connect, 0, mesh, 0);
            // A box mesh with one face per side gives the component something to record.
            mesh.Params.Input[1].SetPersistentData(Mesh.CreateFromBox(new Box(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1))), 1, 1, 1));
            doc.NewSolution(false);
            // Two recordings: the newer one is the output until the first one is ticked.
            for (int i = 0; i < 2; i++)
            {
                // Each recording is started and stopped, then settled, so the second one is the
                // newest and becomes the output.
                TestHost.MenuItem(mesh, g.printMesh.recordOn).PerformClick();
                TestHost.MenuItem(mesh, g.printMesh.recordOff).PerformClick();
                TestHost.Settle(doc);
            }
            // Reads the single pack on output 2; once no recording is left its Create is null, so
            // Output returns null.
            StreamSequence Output() => (StreamSequence)((StreamPack)mesh.Params.Output[2].VolatileData.AllData(true).Single()).Create?.Single();
            var second = Output();

            // The item for two recordings opens the sequence manager.
            TestHost.MenuItem(mesh, g.printMesh.viewSequence + 2 + g.printMesh.ignore).PerformClick();
            var window = Window(g.dc.bpm());
            var grid = window.Children.OfType<GridView>().Single();
            var first = ((Stream.Util.SequenceItem)grid.DataStore.First()).StreamSequence;
            // Ticking row 0's output cell makes the first recording the output, and only that row
            // stays ticked.
            EtoEvents.EditCell(grid, 0, 0, true);
            TestHost.Settle(doc);
            Assert.Same(first, Output());
            Assert.Equal(new[] { true, false }, grid.DataStore.Cast<Stream.Util.SequenceItem>().Select(s => s.Output));

            // Double-clicking column 10 removes a row: removing the ticked first recording returns
            // the output to the second, and removing the last one leaves none.
            EtoEvents.CellDoubleClick(grid, 0, 10);
            TestHost.Settle(doc);
            Assert.Same(second, Output());
            EtoEvents.CellDoubleClick(grid, 0, 10);
            TestHost.Settle(doc);
            Assert.Null(Output());
            Assert.Empty(grid.DataStore);
            // The g.dc.bpl() button hides the window.
            Button(window, g.dc.bpl()).PerformClick();
            Assert.False(window.Visible);
        }

        [Fact]
        public void ReferenceMapSearchesATopicsFilesAddsOneAndTogglesItsFlags()
        {
            var doc = TestHost.NewDocument();
            // Another topic holds the file: uploaded there through the service.
            var owner = TestHost.ConnectorOf(TestHost.Connect(doc));
            // Uploads three bytes as "hall" under the owner's topic; Result blocks until the
            // service answers, and true means it succeeded.
            Assert.True(owner.UploadChunkService(Program.S.ClientConfig.UploadPath, "hall", false, new byte[] { 1, 2, 3 }, new byte[0], null).Result);

            var topic = TestHost.NewTopic();
            var connect = TestHost.Connect(doc, topic);
            var reference = TestHost.Place<PublishReference>(doc);
            TestHost.Wire(connect, 0, reference, 0);
            doc.NewSolution(false);
            using (var listener = new Listener($"public.{topic}.#"))
            {
                var (window, grids) = SearchMap(reference, owner.Topic);

                // Double-clicking a search result adds it to the map, sent with the owner's topic
                // as Path, "hall" as File and Action 2.
                EtoEvents.CellDoubleClick(grids[0], 0, 1);
                TestHost.Settle(doc);
                // Every change sends the reference again under ReceiveCommonCachedHold, so Sent
                // reads just the next one.
                StreamReference Sent() => (StreamReference)listener.Next(Localization.Locale.ReceiveCommonCachedHold).Create.Single();
                var added = Sent();
                Assert.Equal((owner.Topic, "hall", (byte)2), (added.Path, added.File, added.Action));
                // Double-clicking columns 1 and 2 of the map row sends the same reference with
                // Action 3 and then Action 1.
                EtoEvents.CellDoubleClick(grids[1], 0, 1);
                TestHost.Settle(doc);
                Assert.Equal(3, Sent().Action);
                EtoEvents.CellDoubleClick(grids[1], 0, 2);
                TestHost.Settle(doc);
                Assert.Equal(1, Sent().Action);
                Button(window, g.Close).PerformClick();
                Assert.False(window.Visible);
            }
        }

        [Fact]
        public void ReferenceMapAddsAFileMappedOnlyUnderAnotherTopic()
        {
            var doc = TestHost.NewDocument();
            var owner = TestHost.ConnectorOf(TestHost.Connect(doc));
            Assert.True(owner.UploadChunkService(Program.S.ClientConfig.UploadPath, "hall", false, new byte[] { 1, 2, 3 }, new byte[0], null).Result);
            // The map is read from a chunk holding two references: "yard" under the owner's topic
            // and "hall" under public.other.
            var stored = new GH_LooseChunk("reference");
            stored.SetByteArray(g.WriteMapTable, MessagePackSerializer.Serialize(new List<StreamReference>
            {
                new StreamReference { Path = owner.Topic, File = "yard" },
                new StreamReference { Path = "public.other", File = "hall" },
            }));
            var reference = new PublishReference();
            reference.Read(stored);
            doc.AddObject(reference, false);
            TestHost.Wire(TestHost.Connect(doc), 0, reference, 0);
            doc.NewSolution(false);

            var (window, grids) = SearchMap(reference, owner.Topic);
            // Adding "hall" from the owner's topic gives a third row; the "hall" already mapped
            // under public.other does not count as the same file.
            EtoEvents.CellDoubleClick(grids[0], 0, 1);

            Assert.Equal(3, grids[1].DataStore.Count());
            Button(window, g.Close).PerformClick();
        }

        [Fact]
        public void ControlBackgroundColourComesFromTheColourDialog()
        {
            var doc = TestHost.NewDocument();
            var topic = TestHost.NewTopic();
            var connect = TestHost.Connect(doc, topic);
            var control = TestHost.Place<PublishControl>(doc);
            TestHost.Wire(connect, 0, control, 0);
            doc.NewSolution(false);
            using (var listener = new Listener($"public.{topic}.#"))
            {
                // The colour dialog is modal, so the colour is picked when it shows; the hook is
                // cleared in finally so later dialogs are not answered.
                EtoEvents.DialogShown = dialog => EtoEvents.PickColor((ColorDialog)dialog, Eto.Drawing.Color.FromArgb(10, 20, 30));
                try { TestHost.MenuItem(control, g.dc.btp()).PerformClick(); }
                finally { EtoEvents.DialogShown = null; }
                TestHost.Settle(doc);
                var sent = (StreamControl)listener.Next(g.dc.bpw()).Create.Single();
                // The chosen colour is published as red, green, blue.
                Assert.Equal(new[] { 10, 20, 30 }, sent.BackgroundColor);
            }
        }
    }
}
