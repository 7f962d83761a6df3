/*
 * Runs each subscriber component end to end against the local broker and account service. Setup
 * builds one document in which the publishers and the subscriber sit on two separate ConnectGlobal
 * instances that share a sub-topic, so packs cross the exchange between two distinct sessions.
 * Each test switches the subscriber on through Toggle, then pushes data either by re-solving a
 * publisher or by publishing directly on a connector. It then waits with TestHost.Settle before
 * reading the outputs through Out. Dispose empties the document afterwards, because the canvas and
 * Rhino documents are shared globals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RabbitMQ.Client;
using Rhino.Geometry;
using CalleVik.Parameter;
using CalleVik.Publish;
using CalleVik.Stream;
using CalleVik.Subscribe;
using Xunit;

namespace CalleVik.Tests
{
	/// <summary>
	/// xUnit creates a new instance for every test and calls Dispose after it, so document only
	/// ever holds the current test's document.
	/// </summary>
	public class SubscribeTests : IDisposable
	{
		/// <summary>
		/// Setup and the direct-connector test assign it; if a test never builds a document it
		/// stays null, and Dispose returns early.
		/// </summary>
		GH_Document document;

		/// <summary>
		/// Removes every object, so no connector's timer or following subscriber outlives the test
		/// (Utils.Doc is static: a leftover follower would move the next test's camera).
		/// </summary>
		public void Dispose()
		{
			if (document == null) return;
			// Any solution that is already scheduled finishes first, so no object is removed while
			// it is being solved.
			document.WaitForScheduledSolutions();
			foreach (var obj in document.Objects)
				document.RemoveObject(obj, false);
		}

		/// <summary>
		/// One document, two ConnectGlobals on one sub-topic: the first wired into the publishers, the
		/// second into the subscriber. Returns the publishers' connector and the subscriber's.
		/// </summary>
		(GH_Document Doc, S Sub, Connector Pub, Connector Own) Setup<S>(params GH_Component[] publishers) where S : GH_Component, new()
		{
			// Assigning the field here is what hands cleanup of this document to Dispose.
			var doc = document = TestHost.NewDocument();
			// A fresh sub-topic for each test keeps packs from earlier tests away from this
			// subscriber.
			var subTopic = TestHost.NewTopic();
			var first = TestHost.Connect(doc, subTopic);
			foreach (var pub in publishers)
			{
				doc.AddObject(pub, false);
				TestHost.Wire(first, 0, pub, 0);
			}
			// The second connector is its own session on the same topic, so the subscriber's
			// own-session filter does not drop packs from the publishers on the first connector.
			var second = TestHost.Connect(doc, subTopic);
			var sub = TestHost.Place<S>(doc);
			TestHost.Wire(second, 0, sub, 0);
			// This first solution lets the publishers send before the subscriber is switched on;
			// the mesh test relies on that.
			doc.NewSolution(false);
			doc.WaitForScheduledSolutions();
			// ConnectorOf waits again, because each connecting solution clears the connector
			// output while it runs.
			return (doc, sub, TestHost.ConnectorOf(first), TestHost.ConnectorOf(second));
		}

		/// <summary>
		/// Only flipping the toggle would just expire the component; the new solution plus Settle
		/// make any messages the change triggers arrive before the assertions run.
		/// </summary>
		static void Toggle(GH_Component comp, int input, bool value)
		{
			TestHost.Toggle(comp, input, value);
			comp.OnPingDocument().NewSolution(false);
			TestHost.Settle(comp.OnPingDocument());
		}

		static List<object> Out(GH_Component comp, int index)
		{
			// AllData(true) skips null items, and ScriptVariable unwraps each goo into its plain
			// value.
			return comp.Params.Output[index].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();
		}

		/// <summary>
		/// The subscriber's RabbitMQ consumer (its private field), or null.
		/// </summary>
		static RabbitMQ.Client.Events.EventingBasicConsumer Consumer(GH_Component comp)
		{
			// The field is found by its type, not its name, so Single throws if the component has
			// zero fields of that type or more than one. The value may be null when no consumer
			// was ever created.
			return (RabbitMQ.Client.Events.EventingBasicConsumer)comp.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
				.Single(f => f.FieldType == typeof(RabbitMQ.Client.Events.EventingBasicConsumer)).GetValue(comp);
		}

		static void Solve(GH_Component comp)
		{
			// Expiring only this component makes the next solution recompute it and everything
			// downstream, which produces a new publish.
			comp.ExpireSolution(false);
			comp.OnPingDocument().NewSolution(false);
			TestHost.Settle(comp.OnPingDocument());
		}

		static void Click(GH_Component comp, string text)
		{
			// PerformClick runs the item's click handler, just as a user's pick would.
			TestHost.MenuItem(comp, text).PerformClick();
		}

		static Mesh Fan(int vertices)
		{
			var mesh = new Mesh();
			// Places the vertices on the unit circle at angles 0, 1, 2 … radians.
			for (int i = 0; i < vertices; i++)
				mesh.Vertices.Add(new Point3d(Math.Cos(i), Math.Sin(i), 0));
			// Adds n-2 faces that all share vertex 0. For example, Fan(4) gives faces (0,1,2) and
			// (0,2,3): 4 vertices and 2 faces. Fan(5) gives 5 vertices and 3 faces.
			for (int i = 1; i + 1 < vertices; i++)
				mesh.Faces.AddFace(0, i, i + 1);
			return mesh;
		}

		[Fact]
		public void MeshFromTwoSendersArrivesOnSyncAsTwoBranches()
		{
			var pubs = new[] { new PublishMesh(), new PublishMesh() };
			// These meshes are set before Setup, so they are published in Setup's first solution,
			// while the subscriber is still off.
			pubs[0].Params.Input[1].SetPersistentData(new GH_Mesh(Fan(4)));
			pubs[1].Params.Input[1].SetPersistentData(new GH_Mesh(Fan(5)));
			var (doc, sub, _, _) = Setup<SubscribeMesh>(pubs);

			// Both published before the subscriber ran: its sync makes them send again to its session.
			Toggle(sub, 2, true);

			var tree = sub.Params.Output[1].VolatileData;
			Assert.Equal(2, tree.PathCount);
			// Each sender lands in its own branch. Sorting the (vertices, faces) pairs makes the
			// check independent of arrival order.
			var counts = tree.Paths.Select(p => tree.get_Branch(p).Cast<GH_Mesh>().Select(m => (m.Value.Vertices.Count, m.Value.Faces.Count)).Single()).OrderBy(c => c).ToList();
			Assert.Equal(new[] { (4, 2), (5, 3) }, counts);
			// The log on output 0 must contain the localized texts around "1" and "guest", which
			// is the login Connect uses when it is given no user.
			Assert.Contains(Out(sub, 0), l => l != null && l.ToString().Contains(Lang.Get.message013() + "1" + Lang.Get.message014() + "guest"));

			Assert.True(Consumer(sub).IsRunning);
			// Switching off stops the consumer and empties output 1. Switching on again syncs, so
			// both meshes come back without either publisher solving again.
			Toggle(sub, 2, false);
			Assert.False(Consumer(sub).IsRunning);
			Assert.Empty(Out(sub, 1));
			Toggle(sub, 2, true);
			Assert.Equal(2, sub.Params.Output[1].VolatileData.PathCount);
		}

		[Fact]
		public void OwnSessionPacksAreDroppedUnlessSharedOrTheFilterIsOff()
		{
			var (doc, sub, _, own) = Setup<SubscribeMesh>();
			Toggle(sub, 2, true);
			// Every pack goes out from the subscriber's own connector, so it carries the
			// subscriber's session; only the owner and the share argument differ between calls.
			void Send(string owner, bool share)
			{
				var mesh = new StreamMesh { Vertice = new float[9], Face = new[] { 0, 1, 2 }, Uv = new float[0], Normal = new float[0], Color = new[] { 255, 255, 0, 0 } };
				own.CreateSingleStreamPack(mesh, Utils.TypeFlag.MESH, owner, Utils.ActionFlag.INIT, out var packs, out _, share, false);
				own.PublishStream(Lang.Get.owner012(), packs, null, null);
			}

			// A payload that is not MessagePack is dropped without harm.
			own.Channel.BasicPublish("callevik", own.Topic + "." + Lang.Get.owner012(), null, Encoding.ASCII.GetBytes("not a pack"));
			Send("a", false);
			Send("b", true);
			TestHost.Settle(doc);
			// Of the three messages, only the shared pack produces a branch: the non-pack payload
			// and the unshared own-session pack add nothing.
			Assert.Single(Out(sub, 1));

			// Setting input 1 to false turns the own-session filter off, so the same unshared pack
			// now adds a second branch.
			sub.Params.Input[1].SetPersistentData(false);
			Solve(sub);
			Send("a", false);
			TestHost.Settle(doc);
			Assert.Equal(2, sub.Params.Output[1].VolatileData.PathCount);
		}

		[Fact]
		public void CurveArrivesAsPolyline()
		{
			var pub = new PublishCurve();
			var (doc, sub, conn, _) = Setup<SubscribeCurve>(pub);
			Toggle(sub, 2, true);
			// A sender's pack without streams (Create null) must not stop later rebuilds.
			conn.PublishStream(" ", new StreamPack { Session = conn.Session, Owner = "empty", Type = (byte)Utils.TypeFlag.CURVE, Action = (byte)Utils.ActionFlag.INIT });
			TestHost.Settle(doc);

			var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 2, 3) };
			pub.Params.Input[1].SetPersistentData(new PolylineCurve(points));
			// The subscriber is already listening, so solving the publisher sends the polyline
			// straight across.
			Solve(pub);

			var curve = (PolylineCurve)Out(sub, 1).Single();
			// All the coordinates are whole numbers, so they survive float encoding exactly and
			// the array equality holds.
			Assert.Equal(points, curve.ToPolyline());
		}

		[Fact]
		public void PointCloudsOfTwoSendersArriveAsTwoBranchesWithColours()
		{
			// seed sets both the Y coordinate and the red channel. For example, point 3 of
			// Cloud(2) is (3,2,0) with colour (2,60,7). Received clouds are later sorted by their
			// first point's Y so they line up with their senders.
			PointCloud Cloud(int seed)
			{
				var cloud = new PointCloud();
				for (int i = 0; i < 10; i++)
					cloud.Add(new Point3d(i, seed, 0), Color.FromArgb(seed, i * 20, 7));
				return cloud;
			}
			var pubs = new[] { new PublishPointCloud(), new PublishPointCloud() };
			var (doc, sub, _, _) = Setup<SubscribePointCloud>(pubs);
			Toggle(sub, 2, true);
			pubs[0].Params.Input[1].SetPersistentData(Cloud(1));
			pubs[1].Params.Input[1].SetPersistentData(Cloud(2));
			Solve(pubs[0]);

			var tree = sub.Params.Output[1].VolatileData;
			Assert.Equal(2, tree.PathCount);
			var clouds = Out(sub, 1).Cast<PointCloud>().OrderBy(c => c.GetPoints()[0].Y).ToList();
			for (int s = 0; s < 2; s++)
			{
				Assert.Equal(Cloud(s + 1).GetPoints(), clouds[s].GetPoints());
				// Masking with 0xFFFFFF compares only the RGB bytes and ignores alpha.
				Assert.Equal(Cloud(s + 1).Select(p => p.Color.ToArgb() & 0xFFFFFF), clouds[s].Select(p => p.Color.ToArgb() & 0xFFFFFF));
			}
		}

		[Fact]
		public void ParameterValuesComeOutNamedByNickname()
		{
			var pub = new PublishParameter();
			foreach (var (nick, value) in new[] { ("x", (object)1.5), ("y", (object)-4.0) })
			{
				// Each new input is created at the current end, after the connector input, so x
				// becomes input 1 and y input 2.
				var param = pub.CreateParameter(GH_ParameterSide.Input, pub.Params.Input.Count);
				param.NickName = nick;
				pub.Params.RegisterInputParam(param);
				param.SetPersistentData(value);
			}
			// Maintenance runs once, after both parameters are registered.
			pub.VariableParameterMaintenance();
			var (doc, sub, _, _) = Setup<SubscribeParameter>(pub);
			Toggle(sub, 1, true);

			// The subscriber adds one output per received nickname, after its fixed first output.
			Assert.Equal(new[] { Lang.Get.nickname010(), "x", "y" }, sub.Params.Output.Select(p => p.NickName));
			Assert.Equal(new object[] { 1.5, -4.0 }, new[] { 1, 2 }.Select(i => Out(sub, i).Single()));

			// Input 1 is x, so this change must show up on output 1.
			pub.Params.Input[1].SetPersistentData(2.5);
			Solve(pub);
			Assert.Equal(2.5, Out(sub, 1).Single());
		}

		[Fact]
		public void UserOfAnotherConnectorComesOutAsPlaneAndFollowMovesTheCamera()
		{
			// There are no publishers: the first connector itself is the other user in the stream.
			var (doc, sub, pub, _) = Setup<SubscribeUser>();
			Toggle(sub, 3, true);
			var viewport = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;

			// Both connectors stream the moved camera; the subscriber's own is filtered.
			viewport.SetCameraLocation(new Point3d(1, 2, 3), false);
			// The longer wait gives both connectors time to stream the camera move.
			TestHost.Settle(doc, 1000);
			Assert.Single(Out(sub, 0));
			var plane = (Plane)Out(sub, 1).Single();
			Assert.Equal(new Point3d(1, 2, 3), plane.Origin);
			Assert.Equal((double)Utils.LensLengthToFOV(viewport), (double)Out(sub, 4).Single(), 3);

			// A viewer elsewhere, followed from the menu.
			void Viewer(string owner = "viewer", string nick = "viewer", float unit = 1)
			{
				// The pack is published from the first connector but with a chosen owner, nick and
				// unit, so it appears as a separate viewer.
				var user = new StreamUser { Position = new float[] { 5, 6, 7 }, Forward = new float[] { 0, 1, 0 }, Upward = new float[] { 0, 0, 1 }, FOV = 40, Scale = 1 };
				pub.CreateSingleStreamPack(user, Utils.TypeFlag.USER, owner, Utils.ActionFlag.INIT, out var packs, out _, false, false);
				packs[0].Nick = nick;
				packs[0].Unit = unit;
				pub.PublishStream(Lang.Txt.CallevikStreamTopic, packs, null, null);
				TestHost.Settle(doc);
			}
			Viewer();
			// Two names are now listed: the first connector and the viewer.
			Assert.Equal(2, Out(sub, 0).Count);
			Click(sub, Out(sub, 0).Cast<string>().First(n => n.StartsWith("viewer")));
			// Picking the viewer from the menu and then turning on input 1 makes the subscriber
			// move the camera on that viewer's next pack.
			Toggle(sub, 1, true);
			Viewer();
			Assert.Equal(new Point3d(5, 6, 7), viewport.CameraLocation);
			Assert.Equal(new Vector3d(0, 1, 0), viewport.CameraDirection);
			Assert.Equal(Utils.FOVToLensLength(40), viewport.Camera35mmLensLength, 6);

			// The viewer in another unit: a pack of another sender keeps the camera in the viewer's unit.
			Viewer("viewer", "viewer", 2);
			Viewer("other", "other");
			// Position (5,6,7) at unit 2 lands at (10,12,14), and the later pack from "other"
			// leaves the camera where it is.
			Assert.Equal(new Point3d(10, 12, 14), viewport.CameraLocation);

			// A follow pick whose name has gone (the viewer renamed itself) does not stop later messages.
			var stale = TestHost.MenuItem(sub, Out(sub, 0).Cast<string>().First(n => n.StartsWith("viewer")));
			Viewer("viewer", "renamed", 2);
			stale.PerformClick();
			Viewer("other", "other2");
			Assert.Contains(Out(sub, 0), n => ((string)n).StartsWith("other2"));
		}

		[Fact]
		public void MessageOnTheCommandKeyIsLoggedAsText()
		{
			var (doc, sub, pub, _) = Setup<SubscribeMessage>();
			Toggle(sub, 1, true);

			// Raw text, as a viewer sends it (PublishMessage's MessagePack pack shows as bytes around its text).
			pub.Channel.BasicPublish("callevik", pub.Topic + ".command", null, Encoding.UTF8.GetBytes("lights on"));
			TestHost.Settle(doc);

			// The logged line ends with a space followed by the text.
			Assert.Contains(Out(sub, 0), l => l is string text && text.EndsWith(" lights on"));
		}

		[Theory]
		[InlineData(typeof(SubscribeMesh))]
		[InlineData(typeof(SubscribeCurve))]
		[InlineData(typeof(SubscribePointCloud))]
		[InlineData(typeof(SubscribeParameter))]
		[InlineData(typeof(SubscribeUser))]
		[InlineData(typeof(SubscribeMessage))]
		public void DirectConnectorGivesItsWarningAndSubscribesNothing(Type type)
		{
			// No ConnectGlobal is used here, so the service is started directly.
			TestHost.StartService();
			var doc = document = TestHost.NewDocument();
			var sub = (GH_Component)Activator.CreateInstance(type);
			doc.AddObject(sub, false);
			sub.Params.Input[0].SetPersistentData(new Connector(true));
			// In every subscriber the last input is its on toggle: input 2 for mesh, curve and
			// cloud, 1 for parameter and message, 3 for user.
			Toggle(sub, sub.Params.Input.Count - 1, true);

			// A direct connector yields exactly one warning, empty outputs, no message text and a
			// consumer that is never assigned.
			Assert.Single(sub.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
			Assert.True(sub.Params.Output.All(o => o.VolatileData.IsEmpty));
			Assert.True(string.IsNullOrEmpty(sub.Message));
			Assert.Null(Consumer(sub));
		}
	}
}
