/*
 * Drives the connector components against live messaging and checks the decoded StreamPack fields.
 * A Listener on a fresh per-test topic, or the hand-written Mqtt viewer below, reads what
 * ConnectGlobal, ConnectDirect and a bare Connector publish. Each test builds its own document
 * through TestHost, so packs from one test do not reach another test's listener. The last two
 * tests call CreateStreamPack and SortStream directly, passing a names list or buffer by ref so
 * that each call sees what the earlier calls left. Mqtt speaks MQTT 3.1.1 itself: it connects,
 * subscribes to every topic and keeps only PUBLISH packets on the exact topic asked for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Grasshopper.Kernel;
using MessagePack;
using Rhino.Geometry;
using CalleVik.Connection;
using CalleVik.Parameter;
using CalleVik.Stream;
using Xunit;
using static CalleVik.Utils;

namespace CalleVik.Tests
{
	public class ConnectorTests
	{
		const ActionFlag INIT = ActionFlag.INIT, UPDATE = ActionFlag.UPDATE;

		/// <summary>
		/// Reads packs on key until one satisfies match, dropping those that do not. A null from
		/// Next ends the loop and is returned, so the caller gets null when nothing matching
		/// arrives.
		/// </summary>
		static StreamPack NextWhere(Listener listener, string key, Func<StreamPack, bool> match)
		{
			StreamPack pack;
			while ((pack = listener.Next(key)) != null && !match(pack)) { }
			return pack;
		}

		/// <summary>
		/// Size is a thousand times the name, so Curves(30, 40, 5) weigh 30000, 40000 and 5000
		/// against the pack size.
		/// </summary>
		static List<IStream> Curves(params int[] names)
		{
			return names.Select(n => (IStream)new StreamCurve { Name = n, Size = n * 1000 }).ToList();
		}

		/// <summary>
		/// The names of the pack's created streams, in order.
		/// </summary>
		static int[] Names(StreamPack pack) { return pack.Create.Select(s => s.Name).ToArray(); }

		[Fact]
		public void ConnectGlobalAnnouncesUserStreamsCameraAndSaysGoodbye()
		{
			var doc = TestHost.NewDocument();
			var subTopic = TestHost.NewTopic();
			using (var listener = new Listener("public." + subTopic + ".#"))
			{
				var connect = TestHost.Connect(doc, subTopic);
				var connector = TestHost.ConnectorOf(connect);
				Assert.True(connector.HaveConnection());

				// The first pack is the connect hello: session, platform, unit, nick, type and
				// action with no streams. Its Owner is a GUID string that later camera packs
				// repeat.
				var hello = listener.Next(Lang.Txt.CallevikStreamTopic);
				Assert.Equal(new object[] { connector.Session, (byte)PlatformFlag.RHINO, UnitScale, "guest", (byte)TypeFlag.USER, (byte)ActionFlag.CONNECT },
					new object[] { hello.Session, hello.Platform, hello.Unit, hello.Nick, hello.Type, hello.Action });
				Assert.Null(hello.Create);
				Assert.True(Guid.TryParse(hello.Owner, out _));

				// Next comes the camera as one StreamUser at the default viewport location (0,
				// -10, 0).
				var first = (StreamUser)listener.Next(Lang.Txt.CallevikStreamTopic).Create.Single();
				Assert.Equal(new float[] { 0, -10, 0 }, first.Position);

				// The timer sends the moved camera without a solution.
				Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetCameraLocation(new Point3d(1, 2, 3), false);
				// Earlier camera packs may still be queued, so packs are skipped until one with x
				// = 1 arrives.
				var moved = NextWhere(listener, Lang.Txt.CallevikStreamTopic, p => ((StreamUser)p.Create.Single()).Position[0] == 1);
				Assert.Equal((byte)UPDATE, moved.Action);
				Assert.Equal(new float[] { 1, 2, 3 }, ((StreamUser)moved.Create.Single()).Position);
				Assert.Equal(hello.Owner, moved.Owner);

				// The toggle itself is expired, as a click on it does (TestHost.Toggle expires only the component).
				var toggle = (Grasshopper.Kernel.Special.GH_BooleanToggle)connect.Params.Input[0].Sources[0];
				toggle.Value = false;
				toggle.ExpireSolution(false);
				// NewSolution carries the false value to the component, which publishes DISCONNECT
				// with no streams and drops its connection.
				doc.NewSolution(false);
				var bye = NextWhere(listener, Lang.Txt.CallevikStreamTopic, p => p.Action == (byte)ActionFlag.DISCONNECT);
				Assert.Null(bye.Create);
				Assert.False(connector.HaveConnection());

				// Deleted and restored by undo, it connects and the timer sends the camera again.
				doc.RemoveObject(connect, false);
				doc.AddObject(connect, false);
				// Toggle only expires the component, so NewSolution is still needed before the new
				// camera location is checked.
				TestHost.Toggle(connect, 0, true);
				doc.NewSolution(false);
				Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetCameraLocation(new Point3d(4, 5, 6), false);
				// Create is tested for null first because the reconnect's own hello pack carries
				// none.
				Assert.NotNull(NextWhere(listener, Lang.Txt.CallevikStreamTopic, p => p.Create != null && ((StreamUser)p.Create.Single()).Position[0] == 4));
				doc.RemoveObject(connect, false);
			}
		}

		[Fact]
		public void ConnectGlobalSavesATypedPasswordEncryptedAndLogsInAfterReopening()
		{
			TestHost.StartService();
			var connect = TestHost.Place<ConnectGlobal>(TestHost.NewDocument());
			TestHost.MenuItem(connect, Lang.Txt.UserName).Text = "anna";
			TestHost.MenuItem(connect, Lang.Txt.Password).Text = "anna-pass";
			var saved = new GH_IO.Serialization.GH_LooseChunk("connect");
			connect.Write(saved);
			// The typed password ends up in the ValueTable bytes, but its plain UTF-8 text must
			// not appear there. The read-back below still logs in, so it is stored in a form that
			// can be recovered.
			Assert.DoesNotContain("anna-pass", Encoding.UTF8.GetString(saved.GetByteArray("ValueTable")));

			var reopened = new ConnectGlobal();
			reopened.Read(saved);
			var doc = TestHost.NewDocument();
			doc.AddObject(reopened, false);
			doc.NewSolution(false);
			// CurrentUser after the first solve shows that the saved name and password were read
			// back and used to log in.
			Assert.Equal("anna", TestHost.ConnectorOf(reopened).CurrentUser);
		}

		[Fact]
		public void ConnectGlobalWithWrongPasswordStaysLoggedOutWithWarning()
		{
			var doc = TestHost.NewDocument();
			var connect = TestHost.Connect(doc, null, "anna", "wrong");
			var connector = TestHost.ConnectorOf(connect);
			// After the refused password, neither a login nor a connection exists.
			Assert.False(connector.HaveLogin());
			Assert.False(connector.HaveConnection());
			// The service's refusal is a warning until the solve, which leaves ConnectRabbitMQ's.
			Assert.Equal(new[] { Lang.Txt.Login }, connect.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
			Assert.Empty(connect.RuntimeMessages(GH_RuntimeMessageLevel.Error));

			// The listed account with its password logs in to its own first domain.
			var anna = TestHost.ConnectorOf(TestHost.Connect(doc, "s1", "anna", "anna-pass"));
			Assert.True(anna.HaveConnection());
			// With the right password the connector joins the account's first domain and then the
			// subtopic passed to Connect, giving "studio.s1".
			Assert.Equal("studio.s1", anna.Topic);
		}

		[Fact]
		public void ConnectDirectRunsOneBrokerStreamsCameraAndRaisesSync()
		{
			TestHost.StartService();
			var doc = TestHost.NewDocument();
			var direct = TestHost.Place<ConnectDirect>(doc);
			var second = TestHost.Place<ConnectDirect>(doc);
			try
			{
				// Only one ConnectDirect may run the broker, so the second reports its error as
				// soon as it is placed, before any solve.
				Assert.Contains(global::g.dc.cfw(), second.RuntimeMessages(GH_RuntimeMessageLevel.Error));
				doc.NewSolution(false);

				// The viewer reaches the broker on port 1883 that the first ConnectDirect started
				// in the solve above.
				using (var viewer = new Mqtt())
				{
					// The timer may send the camera before the connect pack, which waits 250 ms for the viewer to subscribe.
					var hello = viewer.Next(Lang.Txt.CallevikStreamTopic, p => p.Action == (byte)ActionFlag.CONNECT);
					Assert.Null(hello.Create);
					var camera = viewer.Next(Lang.Txt.CallevikStreamTopic);
					Assert.Equal(new float[] { 0, -10, 0 }, ((StreamUser)camera.Create.Single()).Position);

					var connector = TestHost.ConnectorOf(direct);
					Assert.True(connector.HaveConnection());
					Assert.False(TestHost.ConnectorOf(second).HaveConnection());
					// OnSync may be raised off the test thread, so the receiver is handed over
					// through a BlockingCollection. TryTake waits at most 5000 ms for it.
					var sync = new BlockingCollection<string>();
					connector.OnSync += (s, e) => sync.Add(e.Receiver);
					// The payload published by the viewer becomes the event's Receiver.
					viewer.Publish(global::g.dc.cfo(), "viewer-session");
					Assert.True(sync.TryTake(out var receiver, 5000));
					Assert.Equal("viewer-session", receiver);

					doc.RemoveObject(direct, false);
					// Removing the running component publishes DISCONNECT with no streams.
					Assert.Null(viewer.Next(Lang.Txt.CallevikStreamTopic, p => p.Action == (byte)ActionFlag.DISCONNECT).Create);
				}

				// Restored by undo (the only one now), it starts the broker and its timer again.
				doc.RemoveObject(second, false);
				doc.AddObject(direct, false);
				Assert.Empty(direct.RuntimeMessages(GH_RuntimeMessageLevel.Error));
			}
			finally
			{
				// Done in finally, so a failed assert still takes both components out of the
				// document.
				doc.RemoveObject(direct, false);
				doc.RemoveObject(second, false);
			}
		}

		[Fact]
		public void MqttServerListensOnTheGivenPort()
		{
			var port = TestHost.FreePort();
			var server = new CalleVik.MQ.MQTTNetServer();
			// Connect returns a task whose result reports whether the server started.
			Assert.True(server.Connect(port).Result);
			try
			{
				// The TcpClient constructor connects at once and throws if nothing listens on the
				// port, which fails the test.
				using (new TcpClient("127.0.0.1", port)) { }
			}
			finally
			{
				// Disconnect is waited on so the server has stopped before the test ends.
				server.Disconnect().Wait();
			}
		}

		[Fact]
		public void PublishOverTheLimitFlagsItAndStopsSending()
		{
			var doc = TestHost.NewDocument();
			var subTopic = TestHost.NewTopic();
			using (var listener = new Listener("public." + subTopic + ".#"))
			{
				var connector = TestHost.ConnectorOf(TestHost.Connect(doc, subTopic));
				var limit = connector.CurrentClientConfig().PublishLimit;
				var size = connector.CurrentClientConfig().PackSize;
				// Each stream's Size equals PackSize, so every stream fills a pack of its own. The
				// middle stream's data is one byte over PublishLimit.
				var streams = new[] { 1000, limit + 1, 1000 }.Select((n, i) => (IStream)new StreamAudio { Name = i, Data = new byte[n], Size = size }).ToList();
				var names = new List<int>();
				// names starts empty, so all three streams are new and INIT sends them as three
				// packs.
				connector.CreateStreamPack(ref names, streams, TypeFlag.AUDIO, "owner", INIT, out var packs, out _);

				var result = new List<object>();
				// The callback records ok, overLimit, sent and total, leaving out bytes.
				connector.PublishStream("audio", packs, null, (ok, overLimit, sent, bytes, total) => result.AddRange(new object[] { ok, overLimit, sent, total }));
				// The call ends ok but flags the limit, with one of the three packs sent. The pack
				// over the limit and the pack after it are not published.
				Assert.Equal(new object[] { true, true, 1, 3 }, result);
				Assert.Equal(new[] { 0 }, Names(listener.Next("audio")));
				// Nothing more arrives within 1000 ms, so sending stopped at the oversized pack
				// instead of skipping it.
				Assert.Null(listener.Next("audio", 1000));
			}
		}

		[Fact]
		public void CreateStreamPackSendsNewNamesExpiresGoneOnesAndSplitsByPackSize()
		{
			TestHost.StartService();
			var connector = new Connector(true);
			var names = new List<int>();

			// guest PackSize 50000: 30000 then 40000 + 5000 (later chunks are updates); pack holds all.
			connector.CreateStreamPack(ref names, Curves(30, 40, 5), TypeFlag.CURVE, "a", INIT, out var packs, out var pack, true, false);
			// pack is the whole set in one StreamPack, while packs holds the chunks split by size.
			Assert.Equal(new[] { 30, 40, 5 }, Names(pack));
			Assert.Equal(new[] { "30", "40 5" }, packs.Select(p => string.Join(" ", Names(p))));
			Assert.Equal(new[] { (byte)INIT, (byte)UPDATE }, packs.Select(p => p.Action));
			Assert.True(packs.All(p => p.Owner == "a" && p.Type == (byte)TypeFlag.CURVE && p.Share && !p.Save));

			// names now holds 30, 40 and 5. Only 7 is new, so it is the one created stream, and
			// 30, absent from this call, is listed in Expire.
			connector.CreateStreamPack(ref names, Curves(40, 5, 7), TypeFlag.CURVE, "a", UPDATE, out packs, out pack);
			Assert.Equal(new[] { 7 }, Names(packs.Single()));
			Assert.Equal(new[] { 30 }, packs[0].Expire);

			// 7 is gone, so the pack exists only to expire it and creates nothing.
			connector.CreateStreamPack(ref names, Curves(40, 5), TypeFlag.CURVE, "a", UPDATE, out packs, out pack);
			Assert.Empty(packs.Single().Create);
			Assert.Equal(new[] { 7 }, packs[0].Expire);

			// These are the same names as last time, with nothing to create or expire, so no pack
			// is made at all.
			connector.CreateStreamPack(ref names, Curves(40, 5), TypeFlag.CURVE, "a", UPDATE, out packs, out pack);
			Assert.Empty(packs);

			// PUSH sends every stream again whatever names holds, and expires nothing.
			connector.CreateStreamPack(ref names, Curves(40, 5), TypeFlag.CURVE, "a", ActionFlag.PUSH, out packs, out pack);
			Assert.Equal(new[] { 40, 5 }, Names(packs.Single()));
			Assert.Null(packs[0].Expire);
		}

		[Fact]
		public void SortStreamReplacesMergesAndRemovesPerSender()
		{
			TestHost.StartService();
			var connector = new Connector(true);
			StreamPack Pack(string owner, ActionFlag action, int[] expire, params int[] names) =>
				new StreamPack { Owner = owner, Action = (byte)action, Expire = expire, Create = Curves(names) };
			// buffer keeps one pack per owner, which SortStream updates in place.
			var buffer = new List<StreamPack>();

			connector.SortStream(ref buffer, Pack("a", INIT, null, 1, 2));
			connector.SortStream(ref buffer, Pack("b", INIT, null, 9));
			// a's UPDATE expires 1 and adds 3 to a's stored pack. The result is [2, 3], and it is
			// the same object that sits first in the buffer.
			var a = connector.SortStream(ref buffer, Pack("a", UPDATE, new[] { 1 }, 2, 3));
			Assert.Equal(new[] { 2, 3 }, Names(a));
			Assert.Same(a, buffer[0]);

			// SYNC replaces a's pack outright with [5] instead of merging into it. b's pack is
			// untouched.
			connector.SortStream(ref buffer, Pack("a", ActionFlag.SYNC, null, 5));
			Assert.Equal(new[] { "5", "9" }, buffer.Select(p => string.Join(" ", Names(p))).OrderBy(s => s));

			// DISCONNECT removes a's pack, leaving only b's.
			connector.SortStream(ref buffer, Pack("a", ActionFlag.DISCONNECT, null));
			Assert.Equal("b", buffer.Single().Owner);
		}
	}

	/// <summary>
	/// A viewer on the LAN: raw MQTT 3.1.1 to 127.0.0.1:1883, subscribed to every topic.
	/// </summary>
	sealed class Mqtt : IDisposable
	{
		/// <summary>
		/// The connection is made in the field initializer, so constructing a viewer throws when no
		/// broker listens on 1883.
		/// </summary>
		readonly TcpClient tcp = new TcpClient("127.0.0.1", 1883);
		readonly NetworkStream stream;

		public Mqtt()
		{
			stream = tcp.GetStream();
			// A read that waits longer than 5000 ms throws, which is how Next gives up on silence.
			stream.ReadTimeout = 5000;
			// CONNECT (0x10) carries the protocol name "MQTT", level 4 for 3.1.1, flags 2 for a
			// clean session, a keep-alive of 60 s, then the client id "viewer". Next skips the
			// CONNACK that follows.
			Send(0x10, new byte[] { 0, 4, (byte)'M', (byte)'Q', (byte)'T', (byte)'T', 4, 2, 0, 60 }.Concat(Text("viewer")));
			// SUBSCRIBE is 0x82, with the reserved bits MQTT requires. It carries packet id 1, the
			// filter "#" and QoS 0. Next also skips the SUBACK.
			Send(0x82, new byte[] { 0, 1 }.Concat(Text("#")).Concat(new byte[] { 0 }));
		}

		static IEnumerable<byte> Text(string s)
		{
			var b = Encoding.UTF8.GetBytes(s);
			// An MQTT string is a two-byte big-endian length followed by the UTF-8 bytes, so
			// "viewer" becomes 0, 6 and then six bytes.
			return new[] { (byte)(b.Length >> 8), (byte)b.Length }.Concat(b);
		}

		void Send(byte header, IEnumerable<byte> body)
		{
			var b = body.ToArray();
			var packet = new List<byte> { header };
			// Writes the remaining length in MQTT's variable form: seven bits per byte, low bits
			// first, with the high bit set when more bytes follow. For 300: 300 % 128 = 44, plus
			// the flag, gives 172; then 300 / 128 = 2 is written as 2 and the loop stops.
			for (int n = b.Length; ; n /= 128)
			{
				packet.Add((byte)(n % 128 | (n >= 128 ? 128 : 0)));
				if (n < 128) break;
			}
			packet.AddRange(b);
			stream.Write(packet.ToArray(), 0, packet.Count);
		}

		/// <summary>
		/// PUBLISH at QoS 0 (0x30) is the topic string followed by the raw payload, with no packet
		/// id.
		/// </summary>
		public void Publish(string topic, string payload) { Send(0x30, Text(topic).Concat(Encoding.UTF8.GetBytes(payload))); }

		/// <summary>
		/// The next pack published on topic that matches (other packets are skipped); throws after 5 s of silence.
		/// </summary>
		public StreamPack Next(string topic, Func<StreamPack, bool> match = null)
		{
			while (true)
			{
				int header = stream.ReadByte(), length = 0, shift = 0, b;
				if (header < 0)
					throw new System.IO.EndOfStreamException("the broker closed the connection");
				// Undoes Send's length encoding, with shift growing by 7 per byte. The bytes 172,
				// 2 read back as 44 + (2 << 7) = 300.
				do
				{
					b = stream.ReadByte();
					length |= (b & 127) << shift;
					shift += 7;
				} while ((b & 128) != 0);
				var body = new byte[length];
				// Read may return fewer bytes than asked for, so it loops until the body is
				// complete.
				for (int read = 0; read < length;)
					read += stream.Read(body, read, length - read);
				int topicLength = body.Length < 2 ? 0 : body[0] << 8 | body[1];
				// Keeps only PUBLISH packets (type 3 in the high nibble) on exactly this topic.
				// CONNACK, SUBACK and other topics are read in full and dropped.
				if (header >> 4 != 3 || Encoding.UTF8.GetString(body, 2, topicLength) != topic)
					continue;
				// Header bits 1 and 2 hold the QoS. Above 0, a two-byte packet id follows the
				// topic and is skipped before the MessagePack payload.
				int start = 2 + topicLength + ((header & 6) != 0 ? 2 : 0);
				var pack = MessagePackSerializer.Deserialize<StreamPack>(new ReadOnlyMemory<byte>(body, start, length - start));
				if (match == null || match(pack))
					return pack;
			}
		}

		public void Dispose() { tcp.Close(); }
	}
}
