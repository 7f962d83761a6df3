/*
 * Tests the publish components for material, view, section, transform, animation, control and
 * reference. Each is placed in a fresh document, wired to a connected ConnectGlobal and solved,
 * and the StreamPack that reaches a Listener on the connector's topic is decoded. Connected and
 * Place set up that wiring, and Output reads the pack a component leaves on its second output.
 * Reopen and direct Write/Read calls check that menu settings survive a saved file. Menu clicks
 * are followed by TestHost.Settle so the solve they start finishes before the listener is read,
 * and Rhino's active document supplies materials, named views, clipping planes and the sun.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using MessagePack;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using CalleVik.Connection;
using CalleVik.Parameter;
using CalleVik.Publish;
using CalleVik.Stream;
using Xunit;

namespace CalleVik.Tests
{
	/// <summary>
	/// Publish, part 2: material, view, section, transform, animation, control and reference, each
	/// placed after a logged-in ConnectGlobal and decoded from what arrives on the local RabbitMQ.
	/// </summary>
	public class PublishPart2Tests
	{
		/// <summary>A document with a settled, logged-in connector and a listener on its topic.</summary>
		static (GH_Document doc, ConnectGlobal connect, Listener listener) Connected()
		{
			var doc = TestHost.NewDocument();
			var topic = TestHost.NewTopic();
			var connect = TestHost.Connect(doc, topic);
			// Settle runs before the listener is created, so reads start after the connector's own
			// start-up.
			TestHost.Settle(doc);
			return (doc, connect, new Listener("public." + topic + ".#"));
		}

		/// <summary>The component placed and wired to the connector, not solved yet.</summary>
		static T Place<T>(GH_Document doc, ConnectGlobal connect, T comp = null) where T : GH_Component, new()
		{
			// A component made elsewhere, such as one from Reopen, can be passed in instead of a
			// new one.
			comp = comp ?? new T();
			doc.AddObject(comp, false);
			// Connector output 0 feeds input 0, which is the connector input of every publish
			// component here.
			TestHost.Wire(connect, 0, comp, 0);
			return comp;
		}

		/// <summary>
		/// A plane at (x, 0, 0) facing +Z, used as a view or section whose position is x.
		/// </summary>
		static Plane XY(double x) => new Plane(new Point3d(x, 0, 0), Vector3d.XAxis, Vector3d.YAxis);

		/// <summary>
		/// Output index 1 holds the published pack. SingleOrDefault gives null when the component
		/// produced none.
		/// </summary>
		static StreamPack Output(GH_Component comp) => (StreamPack)comp.Params.Output[1].VolatileData.AllData(true).SingleOrDefault();

		/// <summary>A new component read from what comp writes, as after saving and reopening the file.</summary>
		static T Reopen<T>(T comp) where T : GH_Component, new()
		{
			var saved = new GH_LooseChunk("saved");
			comp.Write(saved);
			var again = new T();
			again.Read(saved);
			return again;
		}

		/// <summary>A curved surface: it has no plane.</summary>
		class Curved : Surface
		{
			public override bool Transform(Transform xform) => true;
			public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { Point3d.Origin });
			public override GeometryBase Duplicate() => new Curved();
		}

		/// <summary>Clicks the item of the component's context menu.</summary>
		static void Click(GH_Component comp, string text)
		{
			TestHost.MenuItem(comp, text).PerformClick();
		}

		static string Png()
		{
			// A 4×4 PNG under a unique temp name, so tests never share a texture file.
			var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			using (var bitmap = new Bitmap(4, 4)) bitmap.Save(png, ImageFormat.Png);
			return png;
		}

		/// <summary>A document material with the texture, used by one object.</summary>
		static Material UsedMaterial(string texture)
		{
			var material = new Material { DiffuseColor = Color.FromArgb(200, 100, 50) };
			material.SetBitmapTexture(texture);
			var doc = Rhino.RhinoDoc.ActiveDoc;
			var index = doc.Materials.Add(material);
			// The line object carries the material's index, which is what makes the material count
			// as used.
			doc.Objects.Add(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)), new ObjectAttributes { MaterialIndex = index });
			return material;
		}

		[Fact]
		public void MaterialSendsTheUsedMaterialWithItsTextureAsJpeg()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var used = UsedMaterial(Png());
				// This second material is used by no object, so the pack below holds a single
				// material.
				Rhino.RhinoDoc.ActiveDoc.Materials.Add(new Material());
				Place<PublishMaterial>(doc, connect);

				doc.NewSolution(false);

				// The texture counts as a whole pack (Size = PackSize), so it comes in a pack of its own.
				var pack = listener.Next(g.dc.bvb());
				Assert.Equal((byte)Utils.TypeFlag.MATERIAL, pack.Type);
				var material = (StreamMaterial)Assert.Single(pack.Create);
				var texture = (StreamTexture)Assert.Single(listener.Next(g.dc.bvb()).Create);
				Assert.Equal(used.RenderMaterialInstanceId.ToString(), material.Id);
				// Texture 1 links the material to the separate StreamTexture, whose Id equals the
				// material's Id.
				Assert.Equal(1, material.Texture);
				// The diffuse colour is sent as RGBA floats: 200/255, 100/255, 50/255 and full
				// alpha.
				Assert.Equal(new[] { 200 / 255f, 100 / 255f, 50 / 255f, 1f }, material.Diffuse);
				Assert.Equal(material.Id, texture.Id);
				// FF D8 is the JPEG start-of-image marker, so the PNG was re-encoded as JPEG.
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, texture.Diffuse.Take(2));
			}
		}

		[Fact]
		public void MaterialWithAMissingTextureFileWarns()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				// The texture path names a file that does not exist.
				UsedMaterial(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid() + ".png"));
				var comp = Place<PublishMaterial>(doc, connect);

				doc.NewSolution(false);

				Assert.Contains(g.dc.bvd(), comp.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
				// The material is still sent and still refers to its texture, but the texture
				// stream carries no image data.
				Assert.Equal(1, ((StreamMaterial)listener.Next(g.dc.bvb()).Create[0]).Texture);
				Assert.Null(((StreamTexture)listener.Next(g.dc.bvb()).Create[0]).Diffuse);
			}
		}

		[Fact]
		public void MaterialResendsItsTextureOnlyWhenNewOrPushed()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				UsedMaterial(Png());
				var comp = Place<PublishMaterial>(doc, connect);
				doc.NewSolution(false);
				Assert.IsType<StreamMaterial>(listener.Next(g.dc.bvb()).Create.Single());
				Assert.IsType<StreamTexture>(listener.Next(g.dc.bvb()).Create.Single());

				// Nothing unchanged goes out again (nor is the texture expired); the output pack keeps it.
				Rhino.RhinoDoc.ActiveDoc.RaiseMaterialTableEvent(MaterialTableEventType.Modified, 0);
				TestHost.Settle(doc);
				Assert.Null(listener.Next(g.dc.bvb(), 1000));
				// Output still holds the texture at index 1 even though nothing was sent.
				Assert.IsType<StreamTexture>(Output(comp).Create[1]);

				// After this click the next packs carry PUSH, and the texture's JPEG bytes go out
				// again.
				Click(comp, g.dc.brz());
				TestHost.Settle(doc);
				Assert.Equal((byte)Utils.ActionFlag.PUSH, listener.Next(g.dc.bvb()).Action);
				Assert.Equal(0xFF, ((StreamTexture)listener.Next(g.dc.bvb()).Create.Single()).Diffuse[0]);
			}
		}

		[Fact]
		public void MaterialPublicSettingSurvivesWriteRead()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishMaterial>(doc, connect);
				doc.NewSolution(false);
				// The clicked setting is written by Write and restored by Read on a fresh
				// component, where it shows as Save on the output pack.
				Click(comp, g.dc.bsa());
				TestHost.Settle(doc);
				var chunk = new GH_LooseChunk("material");
				comp.Write(chunk);
				var fresh = new PublishMaterial();
				fresh.Read(chunk);
				Place(doc, connect, fresh);
				doc.NewSolution(false);
				Assert.True(Output(fresh).Save);
			}
		}

		[Fact]
		public void ViewSendsPlanesWithTheLensFovAndTheTrackedOne()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishView>(doc, connect);
				// Three planes, a 35 mm lens and index 1, which marks the plane at x = 5 as the
				// tracked one.
				comp.Params.Input[1].SetPersistentData(XY(0), XY(5), XY(10));
				comp.Params.Input[2].SetPersistentData(35.0);
				comp.Params.Input[3].SetPersistentData(1);

				doc.NewSolution(false);

				var pack = listener.Next(g.dc.brr());
				Assert.Equal((byte)Utils.TypeFlag.VIEW, pack.Type);
				var views = pack.Create.Cast<StreamView>().ToList();
				Assert.Equal(new[] { g.dc.cau() + "0", g.dc.cau() + "1", g.dc.cau() + "2" }, views.Select(v => v.Title));
				// Every view gets the same FOV, computed from the lens length with 24 as the
				// second argument.
				Assert.All(views, v => Assert.Equal(Utils.LensLengthToFOV(35, 24), v.FOV));
				Assert.Equal(new byte[] { 0, ActionType.Track, 0 }, views.Select(v => v.Action));
				Assert.Equal(new float[] { 5, 0, 0 }, views[1].Position);
				// Forward is the plane's Z axis, which is (0, 0, 1) for XY.
				Assert.Equal(new float[] { 0, 0, 1 }, views[1].Forward);
			}
		}

		[Fact]
		public void ViewOfACurvedSurfaceGivesTheErrorAndNoView()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishView>(doc, connect);
				// The curved surface takes index 0 but yields no view.
				comp.Params.Input[1].SetPersistentData(new Curved(), XY(5));

				doc.NewSolution(false);

				Assert.Contains(g.dc.brw(), comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
				var view = Assert.Single(listener.Next(g.dc.brr()).Create.Cast<StreamView>());
				// Titles keep the input index, so the only view, from the second input, ends in 1.
				Assert.Equal(g.dc.cau() + "1", view.Title);
			}
		}

		[Fact]
		public void ViewWithNoInputSendsTheNamedViews()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var camera = new ViewportInfo();
				camera.SetCameraLocation(new Point3d(1, 2, 3));
				camera.SetCameraDirection(new Vector3d(0, 1, 0));
				camera.SetCameraUp(Vector3d.ZAxis);
				camera.Camera35mmLensLength = 50;
				// With nothing on the plane input, the component reads these named views from the
				// Rhino document, in order.
				Rhino.RhinoDoc.ActiveDoc.NamedViews.Add(new ViewInfo("front", camera));
				Rhino.RhinoDoc.ActiveDoc.NamedViews.Add(new ViewInfo("top", new ViewportInfo()));
				var comp = Place<PublishView>(doc, connect);

				doc.NewSolution(false);

				var views = listener.Next(g.dc.brr()).Create.Cast<StreamView>().ToList();
				Assert.Equal(new[] { "front", "top" }, views.Select(v => v.Title));
				Assert.Equal(new float[] { 1, 2, 3 }, views[0].Position);
				Assert.Equal(new float[] { 0, 1, 0 }, views[0].Forward);
				// The 50 mm lens gives the FOV, compared to three decimals because it passes
				// through float.
				Assert.Equal(Utils.LensLengthToFOV(50, 24), views[0].FOV, 3);
				Assert.All(views, v => Assert.Equal(0, v.Action));

				// Ticking a named view in the menu tracks it: only that changed view goes out.
				Click(comp, "front");
				TestHost.Settle(doc);
				// Single shows that the untouched "top" view is not sent again.
				var tracked = (StreamView)listener.Next(g.dc.brr()).Create.Single();
				Assert.Equal(("front", ActionType.Track), (tracked.Title, tracked.Action));
			}
		}

		[Fact]
		public void SectionSendsPlanesWithTheIndexedOneOn()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishSection>(doc, connect);
				// The second plane has its X along Y and its Y along Z, so its normal is +X.
				comp.Params.Input[1].SetPersistentData(XY(0), new Plane(new Point3d(0, 0, 2), Vector3d.YAxis, Vector3d.ZAxis));
				comp.Params.Input[2].SetPersistentData(1);

				doc.NewSolution(false);

				var pack = listener.Next(g.dc.packageName());
				Assert.Equal((byte)Utils.TypeFlag.SECTION, pack.Type);
				var sections = pack.Create.Cast<StreamSection>().ToList();
				// Index 1 switches the second section on with action 1, and the other gets 0.
				Assert.Equal(new byte[] { 0, 1 }, sections.Select(s => s.Action));
				// Forward is the reverse of the plane normal: -Z for XY and -X for the second
				// plane.
				Assert.Equal(new float[] { 0, 0, -1 }, sections[0].Forward);
				Assert.Equal(new float[] { -1, 0, 0 }, sections[1].Forward);
				Assert.Equal(new float[] { 0, 0, 2 }, sections[1].Position);

				// Index 5 matches neither plane, and the actions then read 2 and 0.
				comp.Params.Input[2].SetPersistentData(5);
				doc.NewSolution(false);
				Assert.Equal(new byte[] { 2, 0 }, listener.Next(g.dc.packageName()).Create.Cast<StreamSection>().Select(s => s.Action));
			}
		}

		[Fact]
		public void SectionSkipsAWrongInputTypeWithItsRemark()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishSection>(doc, connect);
				// A curve and a curved surface take indexes 0 and 1 and are skipped with a remark.
				// The plane at index 2 becomes the only section.
				comp.Params.Input[1].SetPersistentData(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)), new Curved(), XY(3));

				doc.NewSolution(false);

				Assert.Contains(g.dc.wrnIncorType(), comp.RuntimeMessages(GH_RuntimeMessageLevel.Blank));
				var section = Assert.Single(listener.Next(g.dc.packageName()).Create.Cast<StreamSection>());
				Assert.Equal(g.dc.sectionName() + "2", section.Title);
			}
		}

		[Fact]
		public void SectionKeepsItsPublishToggleInTheSavedFile()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishSection>(doc, connect);
				doc.NewSolution(false);
				// The setting is clicked after the first solve, then carried through Reopen into a
				// new component.
				Click(comp, g.dc.localUpdateOption());

				var again = Place(doc, connect, Reopen(comp));
				doc.NewSolution(false);

				Assert.True(Output(again).Save);
			}
		}

		[Fact]
		public void SectionWithNoInputSendsTheDocumentClipPlanesAndTheChosenOne()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var rhino = Rhino.RhinoDoc.ActiveDoc;
				ClippingPlaneObject Clip(double z) => new ClippingPlaneObject(new ClippingPlaneSurface(
					new Plane(new Point3d(0, 0, z), Vector3d.XAxis, Vector3d.YAxis), new Interval(0, 4), new Interval(0, 2)), null);
				rhino.Objects.Add(Clip(0));
				var chosen = rhino.Objects.Add(Clip(3));
				var comp = Place<PublishSection>(doc, connect);
				byte[] Actions() => listener.Next(g.dc.packageName()).Create.Cast<StreamSection>().Select(s => s.Action).ToArray();

				doc.NewSolution(false);

				var sections = Output(comp).Create.Cast<StreamSection>().ToList();
				// Before any choice, both document sections carry action 2.
				Assert.Equal(new byte[] { 2, 2 }, Actions());
				// Position is the centre of the 0–4 by 0–2 rectangle at z = 3, which is (2, 1, 3).
				// Forward is the clip plane normal itself, unlike sections built from input
				// planes, whose Forward is reversed.
				Assert.Equal(new float[] { 2, 1, 3 }, sections[1].Position);
				Assert.Equal(new float[] { 0, 0, 1 }, sections[1].Forward);

				// Clicking the second section's menu item chooses it, and the actions become 0 and
				// 1.
				Click(comp, g.dc.sectionName() + "1");
				TestHost.Settle(doc);
				Assert.Equal(new byte[] { 0, 1 }, Actions());

				// Deleting the chosen clip plane leaves one section, back at action 2.
				rhino.Objects.Delete(chosen, true);
				TestHost.Settle(doc);
				Assert.Equal(new byte[] { 2 }, Actions());
			}
		}

		[Fact]
		public void TransformAimsEachPackByOwnerWithIdentityForTheMissingMatrix()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishTransform>(doc, connect);
				comp.Params.Input[1].SetPersistentData(Transform.Translation(1, 0, 0));
				// There are two packs but only one matrix: the first owner gets the translation
				// and the second falls back to identity.
				comp.Params.Input[2].SetPersistentData(new StreamPack { Owner = "a" }, new StreamPack { Owner = "b" });

				doc.NewSolution(false);

				var pack = listener.Next(Properties.Strings.PUBTABstream);
				Assert.Equal((byte)Utils.TypeFlag.TRANSFORM, pack.Type);
				var transforms = pack.Create.Cast<StreamTransform>().ToList();
				Assert.Equal(new[] { "a", "b" }, transforms.Select(t => t.Content));
				// The translation (1, 0, 0) laid out row by row, so the x offset is the fourth
				// value.
				Assert.Equal(new float[] { 1, 0, 0, 1, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }, transforms[0].Matrix);
				Assert.Equal(Transform.Identity.ToFloatArray(true), transforms[1].Matrix);
				// 224 is 0b11100000. After the material click in the next test it becomes
				// 0b11000000, so that setting clears bit 0b00100000.
				Assert.All(transforms, t => Assert.Equal(224, t.Action));
			}
		}

		[Fact]
		public void TransformKeepsItsMaterialToggleInTheSavedFile()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishTransform>(doc, connect);
				comp.Params.Input[2].SetPersistentData(new StreamPack { Owner = "a" });
				doc.NewSolution(false);
				Click(comp, Properties.Strings.pan_material_basename);

				var again = Place(doc, connect, Reopen(comp));
				again.Params.Input[2].SetPersistentData(new StreamPack { Owner = "a" });
				doc.NewSolution(false);

				Assert.Equal(0b11000000, ((StreamTransform)Output(again).Create.Single()).Action);
			}
		}

		[Fact]
		public void AnimationSendsABranchOfFourPlanesAsFourFrames()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishAnimation>(doc, connect);
				// Four planes in one branch make one StreamAnimation, with a frame for each plane.
				comp.Params.Input[1].SetPersistentData(XY(0), XY(1), XY(2), XY(3));

				doc.NewSolution(false);

				var pack = listener.Next(g.dc.brr());
				Assert.Equal((byte)Utils.TypeFlag.ANIMATION, pack.Type);
				var animation = (StreamAnimation)Assert.Single(pack.Create);
				// Positions are x, y, z for each frame, so four frames give 12 floats.
				Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 0 }, animation.Position);
				// FOV defaults to a 25 mm lens for every frame, and ContentScale holds three ones
				// per frame.
				Assert.Equal(Enumerable.Repeat(Utils.LensLengthToFOV(25, 24), 4), animation.FOV);
				Assert.Equal(Enumerable.Repeat(1f, 12), animation.ContentScale);
			}
		}

		[Fact]
		public void AnimationOfTwoPlanesGivesItsRemarkAndNoFrames()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishAnimation>(doc, connect);
				// Two planes are too few frames, giving a remark and an empty Create.
				comp.Params.Input[1].SetPersistentData(XY(0), XY(1));

				doc.NewSolution(false);

				Assert.Contains(g.dc.brv(), comp.RuntimeMessages(GH_RuntimeMessageLevel.Blank));
				Assert.Empty(Output(comp).Create);
			}
		}

		[Fact]
		public void AnimationSkipsACurvedSurfaceFrame()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishAnimation>(doc, connect);
				// The curved surface, wrapped as GH_Surface, is dropped. That leaves three frames
				// at x = 0, 1 and 2, each facing +Z.
				comp.Params.Input[1].SetPersistentData(XY(0), new Grasshopper.Kernel.Types.GH_Surface(new Curved()), XY(1), XY(2));

				doc.NewSolution(false);

				var animation = (StreamAnimation)listener.Next(g.dc.brr()).Create.Single();
				Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 0, 0 }, animation.Position);
				Assert.Equal(new float[] { 0, 0, 1, 0, 0, 1, 0, 0, 1 }, animation.Forward);
			}
		}

		[Fact]
		public void ControlClampsDayAndHourAndFallsBackToTheSun()
		{
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				var comp = Place<PublishControl>(doc, connect);
				// The first solve reads the component's initial input sources, giving day 100 and
				// hour 10.
				doc.NewSolution(false);
				var pack = listener.Next(g.dc.bpw());
				Assert.Equal((byte)Utils.TypeFlag.CONTROL, pack.Type);
				var control = (StreamControl)pack.Create.Single();
				Assert.Equal((100, 10f), (control.TOY, control.TOD));

				// Without the sliders the day and hour come from the document's sun, and so do the
				// year and location while the sun is on.
				var sun = Rhino.RhinoDoc.ActiveDoc.Lights.Sun;
				// The sun's 14:45 becomes TOD 14.75 (14 + 45/60). Year and latitude are taken from
				// the sun because it is enabled.
				sun.SetDateTime(new DateTime(2021, 2, 3, 14, 45, 0), DateTimeKind.Utc);
				(sun.Enabled, sun.Latitude, sun.North) = (true, 52, 30);
				comp.Params.Input[1].RemoveAllSources();
				comp.Params.Input[2].RemoveAllSources();
				doc.NewSolution(false);
				control = (StreamControl)listener.Next(g.dc.bpw()).Create.Single();
				Assert.Equal((34, 14.75f, 2021, 52f, 300f), (control.TOY, control.TOD, control.Year, control.Latitude, control.OriginRotation[2]));

				// Day 400 and hour 30 are out of range and are clamped to 365 and 24.
				comp.Params.Input[1].SetPersistentData(400);
				comp.Params.Input[2].SetPersistentData(30.0);
				doc.NewSolution(false);
				control = (StreamControl)listener.Next(g.dc.bpw()).Create.Single();
				Assert.Equal((365, 24f), (control.TOY, control.TOD));

				// Calling Sync on the connector makes the component publish again with
				// ActionFlag.SYNC.
				TestHost.ConnectorOf(connect).Sync();
				TestHost.Settle(doc);
				Assert.Equal((byte)Utils.ActionFlag.SYNC, listener.Next(g.dc.bpw()).Action);
			}
		}

		[Fact]
		public void ReferenceSendsTheMapReadBackFromItsStoredData()
		{
			var stored = new GH_LooseChunk("reference");
			// The map table is seeded as serialized StreamReference entries, the form that Read
			// takes in.
			stored.SetByteArray(g.WriteMapTable, MessagePackSerializer.Serialize(new List<StreamReference>
			{
				new StreamReference { Path = "public.p", File = "file/a.upfb", Action = 2 },
				new StreamReference { Path = "public.p", File = "file/b.upfb", Action = 1 },
			}));
			// Read, Write, then Read again, so the test checks that the map survives the
			// component's own save and not only the seeded chunk.
			var read = new PublishReference();
			read.Read(stored);
			var written = new GH_LooseChunk("again");
			read.Write(written);
			var comp = new PublishReference();
			comp.Read(written);
			var (doc, connect, listener) = Connected();
			using (listener)
			{
				Place(doc, connect, comp);

				doc.NewSolution(false);

				var pack = listener.Next(Localization.Locale.ReceiveCommonCachedHold);
				Assert.Equal((byte)Utils.TypeFlag.REFERENCE, pack.Type);
				var references = pack.Create.Cast<StreamReference>().ToList();
				Assert.Equal(new[] { "file/a.upfb", "file/b.upfb" }, references.Select(r => r.File));
				Assert.All(references, r => Assert.Equal("public.p", r.Path));
				// Each reference keeps its own Action from the map.
				Assert.Equal(new byte[] { 2, 1 }, references.Select(r => r.Action));

				// A push while another document is shown still solves the component's own one.
				Grasshopper.Instances.ActiveCanvas.Document = new GH_Document();
				// The push click must still solve doc, not the document shown on the canvas.
				Click(comp, g.Push);
				TestHost.Settle(doc);
				Assert.Equal((byte)Utils.ActionFlag.PUSH, listener.Next(Localization.Locale.ReceiveCommonCachedHold).Action);
			}
		}

		[Fact]
		public void ReferenceOnADirectConnectorGivesItsError()
		{
			var doc = TestHost.NewDocument();
			var comp = TestHost.Place<PublishReference>(doc);
			// The connector input gets a Connector(true) directly, with no ConnectGlobal wired.
			comp.Params.Input[0].SetPersistentData(new Connector(true));

			doc.NewSolution(false);

			Assert.Contains(g.PublishReferenceDirectError, comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
			// After the error, nothing is put on the output.
			Assert.Null(Output(comp));
		}
	}
}
