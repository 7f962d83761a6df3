/*
 * Drives the publish components end to end in a headless document. Each test gets a connect
 * component and a publisher from Setup, sets persistent input data, runs a solution and reads what
 * arrives at a Listener bound to the same topic pattern. Input 0 always carries the connector, so
 * published items are set from input 1 on. Menu items, clicked by their visible text, trigger
 * re-sends, recording and locking. Runtime messages are checked for the errors, warnings and
 * remarks that bad input must raise, and Listener.Next with a short timeout must return null to
 * prove that nothing was sent.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using CalleVik.Open;
using CalleVik.Publish;
using CalleVik.Stream;
using Xunit;

namespace CalleVik.Tests
{
	public class PublishTests
	{
		/// <summary>
		/// A document with a logged-in ConnectGlobal wired into a placed T, and a listener on its topic.
		/// </summary>
		static (GH_Document Doc, T Comp, Listener Listener, CalleVik.Parameter.Connector Connector) Setup<T>(string subTopic = null) where T : GH_Component, new()
		{
			var doc = TestHost.NewDocument();
			// Passing subTopic lets a second connector join the same topic, as the sync test does.
			// Otherwise every test gets a fresh topic, so packs from other tests never reach this
			// listener.
			subTopic ??= TestHost.NewTopic();
			// The listener is bound before the connector and component exist, so the first pack a
			// solution sends is not missed. The pattern "public.<subTopic>.#" catches every key
			// under the topic, including per-session answers.
			var listener = new Listener("public." + subTopic + ".#");
			var connect = TestHost.Connect(doc, subTopic);
			var comp = TestHost.Place<T>(doc);
			// Output 0 of the connect component feeds input 0 of the publisher, the connector slot
			// every publisher expects.
			TestHost.Wire(connect, 0, comp, 0);
			// The connector is returned so tests can change client settings such as StreamSize or
			// read its Nick.
			return (doc, comp, listener, TestHost.ConnectorOf(connect));
		}

		/// <summary>
		/// Five vertices, a quad over the first four and a triangle sharing edge 1-2 with it, plus
		/// one colour per vertex so vertex colours get exported. The 15 coordinates and nine face
		/// indices expected by the tests come from this shape.
		/// </summary>
		static Mesh TwoFaces()
		{
			var mesh = new Mesh();
			foreach (var p in new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(2, 0, 0) })
				mesh.Vertices.Add(p);
			// The quad 0,1,2,3 is expected to arrive split into the triangles 0,1,2 and 0,2,3.
			mesh.Faces.AddFace(0, 1, 2, 3);
			mesh.Faces.AddFace(1, 4, 2);
			foreach (var c in new[] { Color.Red, Color.Green, Color.Blue, Color.White, Color.Black })
				mesh.VertexColors.Add(c);
			return mesh;
		}

		[Fact]
		public void MeshBoxAndTwoFaceMeshArriveAsStreamMeshes()
		{
			var (doc, comp, listener, _) = Setup<PublishMesh>();
			using (listener)
			{
				var box = new Box(new BoundingBox(new Point3d(0, 0, 0), new Point3d(2, 3, 4)));
				// A box and a mesh in one list: the component must mesh the box itself and pass
				// the mesh through.
				comp.Params.Input[1].SetPersistentData(new GH_Box(box), new GH_Mesh(TwoFaces()));
				doc.NewSolution(false);

				var pack = listener.Next(Lang.Get.owner012());
				Assert.Equal((byte)Utils.TypeFlag.MESH, pack.Type);
				var meshes = pack.Create.Cast<StreamMesh>().ToList();
				Assert.Equal(2, meshes.Count);
				// The box is meshed with 4 unshared vertices per side: 6 × 4 = 24 vertices × 3
				// coordinates = 72, and 6 × 2 = 12 triangles × 3 indices = 36.
				Assert.Equal(24 * 3, meshes[0].Vertice.Length);
				Assert.Equal(12 * 3, meshes[0].Face.Length);
				// The box has no colours of its own, so the all-255 colour is expected; the
				// two-face mesh's colours go to VertexColor instead.
				Assert.Equal(new[] { 255, 255, 255, 255 }, meshes[0].Color);
				// 5 vertices × 3 coordinates = 15.
				Assert.Equal(15, meshes[1].Vertice.Length);
				Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 1, 4, 2 }, meshes[1].Face);
				// The first four values are Color.Red as alpha, red, green, blue, so colours are
				// flattened per vertex in that order.
				Assert.Equal(new[] { 255, 255, 0, 0 }, meshes[1].VertexColor.Take(4));
				Assert.True(meshes[0].Collision && meshes[0].Render);

				// Init must send a second pack flagged INIT; Settle lets the click's re-solve and
				// send finish before reading.
				TestHost.MenuItem(comp, "&Init (Ctrl + I)").PerformClick();
				TestHost.Settle(doc);
				Assert.Equal((byte)Utils.ActionFlag.INIT, listener.Next(Lang.Get.owner012()).Action);
			}
		}

		[Fact]
		public void MeshUnsupportedInputGivesItsError()
		{
			var (doc, comp, listener, _) = Setup<PublishMesh>();
			using (listener)
			{
				// A curve is not a mesh input, so render1 is raised, and the 500 ms wait confirms
				// no pack was sent.
				comp.Params.Input[1].SetPersistentData(new GH_Curve(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0))));
				doc.NewSolution(false);
				Assert.Contains(g.PublishMesh.render1, comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
				Assert.Null(listener.Next(Lang.Get.owner012(), 500));
			}
		}

		[Fact]
		public void MeshPlaneInputGivesItsErrorAndTheNextItemArrives()
		{
			var (doc, comp, listener, _) = Setup<PublishMesh>();
			using (listener)
			{
				// A plane fails on its own but does not stop the list: the error is raised and the
				// pack still carries the mesh alone, which is why Single holds.
				comp.Params.Input[1].SetPersistentData(new GH_Plane(Plane.WorldXY), new GH_Mesh(TwoFaces()));
				doc.NewSolution(false);
				Assert.Contains(g.PublishMesh.render1, comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
				Assert.Equal(15, ((StreamMesh)listener.Next(Lang.Get.owner012()).Create.Single()).Vertice.Length);
			}
		}

		[Fact]
		public void CurveLineAndPolylineArriveAsPoints()
		{
			var (doc, comp, listener, _) = Setup<PublishCurve>();
			using (listener)
			{
				var polyline = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 2, 0) });
				comp.Params.Input[1].SetPersistentData(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new PolylineCurve(polyline));
				doc.NewSolution(false);

				var pack = listener.Next(" ");
				Assert.Equal((byte)Utils.TypeFlag.CURVE, pack.Type);
				var curves = pack.Create.Cast<StreamCurve>().ToList();
				// A line arrives as its two end points and the polyline as its three vertices,
				// flattened as x, y, z triples.
				Assert.Equal(new double[] { 0, 0, 0, 10, 0, 0 }, curves[0].Point);
				Assert.Equal(new double[] { 0, 0, 0, 1, 0, 0, 1, 2, 0 }, curves[1].Point);
			}
		}

		[Fact]
		public void PointCloudArrivesInSlicesOfStreamSize()
		{
			var (doc, comp, listener, connector) = Setup<PublishPointCloud>();
			using (listener)
			{
				// StreamSize is changed before the solve, so the 2500-point cloud is cut into
				// slices of 1000, 1000 and 500 points, giving 3000, 3000 and 1500 coordinates. The
				// one-point cloud stays a fourth item of 3.
				connector.CurrentClientConfig().StreamSize = 1000;
				var coloured = new PointCloud();
				for (int i = 0; i < 2500; i++)
					coloured.Add(new Point3d(i, 0, 0), Color.FromArgb(i % 256, 1, 2));
				var plain = new PointCloud(new[] { new Point3d(0, 0, 1) });
				comp.Params.Input[1].SetPersistentData(coloured, plain);
				doc.NewSolution(false);

				var clouds = listener.Next("pointcloud").Create.Cast<StreamPointCloud>().ToList();
				Assert.Equal(new[] { 3000, 3000, 1500, 3 }, clouds.Select(c => c.Point.Length));
				// The second slice starts at point 1000, whose first channel is 1000 % 256 = 232,
				// followed by the constant 1 and 2.
				Assert.Equal(new[] { 232, 1, 2 }, clouds[1].Color.Take(3));
				// The plain cloud has no colours and still gets the fixed colour 255, 140, 0.
				Assert.Equal(new[] { 255, 140, 0 }, clouds[3].Color);
			}
		}

		[Fact]
		public void ParameterInputsArriveNamedByNickname()
		{
			var (doc, comp, listener, _) = Setup<PublishParameter>();
			using (listener)
			{
				foreach (var (nick, value) in new[] { ("a", (object)2.5), ("b", (object)7) })
				{
					// Each input is added the way the variable-parameter UI does it: created at
					// the next index, named, registered, then maintenance is run, so every record
					// is named by the nickname set here.
					var param = comp.CreateParameter(GH_ParameterSide.Input, comp.Params.Input.Count);
					param.NickName = nick;
					comp.Params.RegisterInputParam(param);
					comp.VariableParameterMaintenance();
					param.SetPersistentData(value);
				}
				doc.NewSolution(false);

				var records = listener.Next("parameter").Create.Cast<StreamParameter>().ToList();
				Assert.Equal(new[] { "a", "b" }, records.Select(r => r.Nick));
				// The double and the integer both come out as floats.
				Assert.Equal(new[] { 2.5f, 7f }, records.Select(r => r.Float));
			}
		}

		/// <summary>
		/// OnKeyDown is protected on ToolStripControlHost, so reflection invokes it with a Return
		/// key event after the text is set, which is what the box's handler reacts to.
		/// </summary>
		static void PressReturn(ToolStripTextBox box, string text)
		{
			box.Text = text;
			typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
		}

		[Fact]
		public void MessageTextBoxSendsCommandOrRemarksOverLimit()
		{
			var (doc, comp, listener, connector) = Setup<PublishMessage>();
			using (listener)
			{
				// The first solve gives the component its connector before the menu is built.
				doc.NewSolution(false);
				var menu = new ToolStripDropDown();
				// The menu is built into a throwaway drop-down; its only text box is the message
				// entry.
				comp.AppendMenuItems(menu);
				var box = menu.Items.OfType<ToolStripTextBox>().Single();

				// 64 characters is over the limit: a remark is raised and the 500 ms wait confirms
				// nothing was published.
				PressReturn(box, new string('x', 64));
				Assert.Contains(g.PublishMessage.characterLimit, comp.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
				Assert.Null(listener.Next("command", 500));

				PressReturn(box, "hello");
				var pack = listener.Next("command");
				// Type 5 with the sender's nick; the command text is the nick, then
				// g.CalleVik.access, then the message.
				Assert.Equal(5, pack.Type);
				Assert.Equal(connector.Nick, pack.Nick);
				Assert.Equal(connector.Nick + g.CalleVik.access + "hello", ((StreamCommand)pack.Create.Single()).Command);
			}
		}

		[Fact]
		public void SoundFileAndCircleGiveAudioAndSoundPacks()
		{
			var (doc, comp, listener, _) = Setup<PublishSound>();
			using (listener)
			{
				// Both files share one random base name in the temp folder and differ only in
				// extension.
				var wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
				var ogg = Path.ChangeExtension(wav, ".ogg");
				// The .wav holds a fixed 12-byte content that must come through unchanged as the
				// audio data.
				File.WriteAllBytes(wav, new byte[] { 0x52, 0x49, 0x46, 0x46, 4, 0, 0, 0, 0x57, 0x41, 0x56, 0x45 });
				// The .ogg exists but has an unsupported extension, so it only yields a remark and
				// no audio pack.
				File.WriteAllBytes(ogg, new byte[] { 1 });
				comp.Params.Input[1].SetPersistentData(wav, ogg);
				// The circle supplies the sound's centre 1, 2, 3 as Position and its radius 8 as
				// Maximum; Minimum is expected at half the radius, 4, and Action at 25.
				comp.Params.Input[2].SetPersistentData(new Circle(new Plane(new Point3d(1, 2, 3), Vector3d.ZAxis), 8));
				doc.NewSolution(false);

				// The audio pack arrives before the sound pack, both under DEFAULT_RECEIVER.
				var audio = listener.Next(ApplicationSetting.DEFAULT_RECEIVER);
				var sound = listener.Next(ApplicationSetting.DEFAULT_RECEIVER);
				Assert.Equal((byte)Utils.TypeFlag.AUDIO, audio.Type);
				Assert.Equal(File.ReadAllBytes(wav), ((StreamAudio)audio.Create.Single()).Data);
				Assert.Equal((byte)Utils.TypeFlag.SOUND, sound.Type);
				var s = (StreamSound)sound.Create.Single();
				Assert.Equal(new double[] { 1, 2, 3 }, s.Position);
				Assert.Equal((8f, 4f, (byte)25), (s.Maximum, s.Minimum, s.Action));
				// The sound refers to its audio by the audio stream's Name.
				Assert.Equal(audio.Create[0].Name, s.Audio);
				Assert.Contains("Unsupported audio file type: " + ogg, comp.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
			}
		}

		[Fact]
		public void AssetFileArrivesWithItsBytesOtherExtensionWarns()
		{
			var (doc, comp, listener, _) = Setup<OpenAsset>();
			using (listener)
			{
				// The asset has the extension g.dc.cff() and 1024 bytes counting 0 to 255 four
				// times. Its .txt sibling is never written; that extension gives the g.dc.cfi()
				// warning.
				var asset = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + g.dc.cff());
				File.WriteAllBytes(asset, Enumerable.Range(0, 1024).Select(i => (byte)i).ToArray());
				comp.Params.Input[1].SetPersistentData(asset, Path.ChangeExtension(asset, ".txt"));
				doc.NewSolution(false);

				var pack = listener.Next(g.dc.bmv());
				Assert.Equal((byte)Utils.TypeFlag.ASSET, pack.Type);
				Assert.Equal(File.ReadAllBytes(asset), ((StreamAsset)pack.Create.Single()).Data);
				Assert.Contains(g.dc.cfi(), comp.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
			}
		}

		[Fact]
		public void AssetLockCanBeTurnedOffAgain()
		{
			var (doc, comp, listener, _) = Setup<OpenAsset>();
			using (listener)
			{
				// A .txt path is enough for the component to build its menu.
				comp.Params.Input[1].SetPersistentData("asset.txt");
				doc.NewSolution(false);
				((ToolStripMenuItem)TestHost.MenuItem(comp, g.dc.bvu())).PerformClick();
				// The lock item is looked up again after each click, so its Checked state is the
				// one the component now reports.
				var lockItem = (ToolStripMenuItem)TestHost.MenuItem(comp, g.dc.bvu());
				Assert.True(lockItem.Checked);
				lockItem.PerformClick();
				Assert.False(((ToolStripMenuItem)TestHost.MenuItem(comp, g.dc.bvu())).Checked);
			}
		}

		[Fact]
		public void RecordTwoSolvesGivesSequenceThatSurvivesWriteRead()
		{
			var (doc, comp, listener, _) = Setup<PublishMesh>();
			using (listener)
			{
				var input = comp.Params.Input[1];
				// The first solve publishes the unmoved mesh before recording starts.
				input.SetPersistentData(new GH_Mesh(TwoFaces()));
				doc.NewSolution(false);
				((ToolStripMenuItem)TestHost.MenuItem(comp, g.printMesh.recordOn)).PerformClick();
				// Two solves are recorded, with the mesh moved by 1 and then 2 along x.
				for (int i = 1; i <= 2; i++)
				{
					var mesh = TwoFaces();
					mesh.Translate(new Vector3d(i, 0, 0));
					input.SetPersistentData(new GH_Mesh(mesh));
					doc.NewSolution(false);
				}
				((ToolStripMenuItem)TestHost.MenuItem(comp, g.printMesh.recordOff)).PerformClick();
				TestHost.Settle(doc);

				// Output 2 holds the recording as a single pack of Type 18.
				var pack = (StreamPack)comp.Params.Output[2].VolatileData.AllData(true).Single().ScriptVariable();
				Assert.Equal(18, pack.Type);
				var sequence = (StreamSequence)pack.Create.Single();
				// Two recorded solves still give four steps, and the last one is null.
				Assert.Equal(4, sequence.Step.Count);
				Assert.Null(sequence.Step[3]);

				// Write to a loose chunk and Read into a new PublishMesh carry the recording over;
				// the fresh component is wired to the same connect output before solving.
				var chunk = new GH_LooseChunk("x");
				comp.Write(chunk);
				var fresh = new PublishMesh();
				fresh.Read(chunk);
				doc.AddObject(fresh, false);
				fresh.Params.Input[0].AddSource(comp.Params.Input[0].Sources[0]);
				doc.NewSolution(false);
				// The item named viewSequence + "1" + ignore opens the sequence window, and
				// ticking row 0's output cell makes that recording the output.
				TestHost.MenuItem(fresh, g.printMesh.viewSequence + "1" + g.printMesh.ignore).PerformClick();
				var grid = Eto.Forms.Application.Instance.Windows.OfType<Eto.Forms.Form>().Last().Children.OfType<Eto.Forms.GridView>().Single();
				Grasshopper.Headless.EtoEvents.EditCell(grid, 0, 0, true);
				TestHost.Settle(doc);
				var loaded = (StreamPack)fresh.Params.Output[2].VolatileData.AllData(true).Single().ScriptVariable();
				// Equal RealTime shows the sequence data survived the round trip.
				Assert.Equal(sequence.RealTime, ((StreamSequence)loaded.Create.Single()).RealTime);
			}
		}

		[Fact]
		public void SubscriberSyncGetsAnswerOnItsSession()
		{
			var subTopic = TestHost.NewTopic();
			var (doc, comp, listener, _) = Setup<PublishCurve>(subTopic);
			using (listener)
			{
				comp.Params.Input[1].SetPersistentData(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
				doc.NewSolution(false);
				Assert.NotNull(listener.Next(" "));

				// A second connector on the same topic asks the publisher to resend. The answer
				// goes to the key suffixed with that connector's Session, so only it receives the
				// answer.
				var subscriber = TestHost.ConnectorOf(TestHost.Connect(doc, subTopic));
				subscriber.Sync();
				TestHost.Settle(doc);
				var answer = listener.Next(" ." + subscriber.Session);
				Assert.Equal((byte)Utils.ActionFlag.SYNC, answer.Action);
				// One curve was published, so the sync answer carries one item.
				Assert.Single(answer.Create);
			}
		}

		[Fact]
		public void MenuPushResendsEverythingAfterAnEmptyUpdate()
		{
			var (doc, comp, listener, _) = Setup<PublishCurve>();
			using (listener)
			{
				comp.Params.Input[1].SetPersistentData(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
				doc.NewSolution(false);
				Assert.NotNull(listener.Next(" "));
				// Expiring without any input change must not send again; the 500 ms wait confirms
				// the empty update.
				comp.ExpireSolution(true);
				Assert.Null(listener.Next(" ", 500));

				// Force update resends everything with Action PUSH, here the single curve.
				TestHost.MenuItem(comp, g.PUBLISH__FORCE_UPDATE).PerformClick();
				TestHost.Settle(doc);
				var pack = listener.Next(" ");
				Assert.Equal((byte)Utils.ActionFlag.PUSH, pack.Action);
				Assert.Single(pack.Create);

				// Force init resends with Action INIT.
				TestHost.MenuItem(comp, g.PUBLISH__FORCE_INIT).PerformClick();
				TestHost.Settle(doc);
				Assert.Equal((byte)Utils.ActionFlag.INIT, listener.Next(" ").Action);
			}
		}

		[Fact]
		public void PublisherWithoutLoginGivesItsErrorAndNoPack()
		{
			var doc = TestHost.NewDocument();
			// A failed login (guest, wrong) must stop the publisher: it raises requiredConnector
			// and output 1 stays empty, so no listener is needed.
			var connect = TestHost.Connect(doc, null, "guest", "wrong");
			var comp = TestHost.Place<PublishMesh>(doc);
			TestHost.Wire(connect, 0, comp, 0);
			comp.Params.Input[1].SetPersistentData(new GH_Mesh(TwoFaces()));
			doc.NewSolution(false);

			Assert.Contains(g.Alert.requiredConnector, comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
			Assert.Empty(comp.Params.Output[1].VolatileData.AllData(true));
		}
	}
}
