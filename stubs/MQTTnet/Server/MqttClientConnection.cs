// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// one client connection of the broker: reads MQTT 3.1.1 packets, answers them, and sends
// the client the messages that match its subscriptions through a queue of pending packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Protocol;

namespace MQTTnet.Server
{
	internal class MqttClientConnection
	{
		private readonly MqttServer mServer;
		private readonly TcpClient mTcp;
		private readonly NetworkStream mStream;
		private readonly Dictionary<string, int> mSubscriptions = new Dictionary<string, int>(); // filter -> QoS
		private readonly Queue<byte[]> mPending = new Queue<byte[]>();
		private readonly SemaphoreSlim mSignal = new SemaphoreSlim(0);
		private ushort mPacketId;
		private bool mClosed;
		private bool mWriting;
		private bool mDraining;

		public MqttClientConnection(MqttServer server, TcpClient tcp)
		{
			mServer = server;
			mTcp = tcp;
			mStream = tcp.GetStream();
		}

		public string ClientId { get; private set; }
		public Task Run { get; set; }

		public async Task RunAsync()
		{
			bool _connected = false;
			try
			{
				var _connect = await ReadPacket();
				if (_connect == null || _connect.Item1 >> 4 != 1 || !Connect(_connect.Item2))
					return;
				_connected = true;
				mWriting = true;
				var _writer = WriteLoop();
				await mServer.OnConnected(this);
				while (true)
				{
					var _packet = await ReadPacket();
					if (_packet == null || !await Handle(_packet.Item1 >> 4, _packet.Item1 & 15, _packet.Item2))
						break;
				}
			}
			catch (Exception)
			{
				// broken connection or malformed packet: the client is dropped
			}
			finally
			{
				Close();
				await mServer.OnClosed(this, _connected);
			}
		}

		// With drain, the packets already queued are written first, then the connection is closed.
		public void Close(bool drain = false)
		{
			lock (mPending)
			{
				if (mClosed)
					return;
				mDraining = drain && mWriting;
				mClosed = !mDraining;
			}
			if (!mClosed)
			{
				mSignal.Release();
				return;
			}
			mTcp.Close();
			mSignal.Release();
		}

		// Queues the message once if any subscription matches, at the lower of the two QoS levels.
		public void Deliver(MqttApplicationMessage message)
		{
			int _qos = -1;
			lock (mSubscriptions)
				foreach (var _s in mSubscriptions)
					if (_s.Value > _qos && TopicMatches(_s.Key, message.Topic))
						_qos = _s.Value;
			if (_qos < 0)
				return;
			_qos = Math.Min(_qos, (int)message.QualityOfServiceLevel);

			var _body = new MemoryStream();
			WriteString(_body, message.Topic);
			if (_qos > 0)
			{
				ushort _id;
				lock (mPending)
				{
					if (++mPacketId == 0)
						mPacketId = 1;
					_id = mPacketId;
				}
				_body.WriteByte((byte)(_id >> 8));
				_body.WriteByte((byte)_id);
			}
			var _payload = message.PayloadSegment;
			_body.Write(_payload.Array ?? new byte[0], _payload.Offset, _payload.Count);
			Send(0x30 | (_qos << 1), _body.ToArray());
		}

		private bool Connect(byte[] body)
		{
			int _pos = 0;
			ReadString(body, ref _pos); // protocol name, "MQTT" (or "MQIsdp" for 3.1)
			int _level = body[_pos++];
			int _flags = body[_pos++];
			_pos += 2; // keep alive
			ClientId = ReadString(body, ref _pos);

			int _code = 0;
			if (_level != 3 && _level != 4)
				_code = 1; // unacceptable protocol version
			else if (ClientId.Length == 0 && (_flags & 2) == 0)
				_code = 2; // identifier rejected
			if (ClientId.Length == 0)
				ClientId = Guid.NewGuid().ToString("N");

			var _connack = new byte[] { 0x20, 2, 0, (byte)_code };
			mStream.Write(_connack, 0, _connack.Length);
			return _code == 0;
		}

		// Returns false when the connection is to be closed.
		private async Task<bool> Handle(int type, int flags, byte[] body)
		{
			int _pos = 0;
			switch (type)
			{
				case 3: // PUBLISH
					int _qos = (flags >> 1) & 3;
					var _topic = ReadString(body, ref _pos);
					if (_qos > 1 || _topic.Length == 0 || _topic.IndexOfAny(new[] { '+', '#' }) >= 0)
						return false; // QoS 2 is not served
					int _id = 0;
					if (_qos == 1)
					{
						_id = body[_pos] << 8 | body[_pos + 1];
						_pos += 2;
					}
					var _message = new MqttApplicationMessage()
					{
						Topic = _topic,
						PayloadSegment = new ArraySegment<byte>(body, _pos, body.Length - _pos),
						QualityOfServiceLevel = (MqttQualityOfServiceLevel)_qos
					};
					await mServer.OnPublished(this, _message);
					if (_qos == 1)
						Send(0x40, new byte[] { (byte)(_id >> 8), (byte)_id });
					return true;
				case 4: // PUBACK for a message sent with QoS 1: nothing is resent, so nothing to do
					return true;
				case 8: // SUBSCRIBE
				case 10: // UNSUBSCRIBE
					var _reply = new MemoryStream();
					_reply.WriteByte(body[0]);
					_reply.WriteByte(body[1]);
					_pos = 2;
					while (_pos < body.Length)
					{
						var _filter = ReadString(body, ref _pos);
						if (type == 10)
						{
							lock (mSubscriptions)
								mSubscriptions.Remove(_filter);
							continue;
						}
						int _granted = Math.Min((int)body[_pos++], 1);
						if (!ValidFilter(_filter))
							_granted = 0x80;
						else
							lock (mSubscriptions)
								mSubscriptions[_filter] = _granted;
						_reply.WriteByte((byte)_granted);
					}
					Send(type == 8 ? 0x90 : 0xB0, _reply.ToArray());
					return true;
				case 12: // PINGREQ
					Send(0xD0, new byte[0]);
					return true;
				default: // DISCONNECT, or a packet a client may not send
					return false;
			}
		}

		private void Send(int header, byte[] body)
		{
			var _packet = new MemoryStream();
			_packet.WriteByte((byte)header);
			int _length = body.Length;
			do
			{
				int _digit = _length % 128;
				_length /= 128;
				_packet.WriteByte((byte)(_length > 0 ? _digit | 128 : _digit));
			}
			while (_length > 0);
			_packet.Write(body, 0, body.Length);

			lock (mPending)
			{
				if (mClosed)
					return;
				if (mPending.Count >= mServer.MaxPendingMessagesPerClient)
					mPending.Dequeue();
				mPending.Enqueue(_packet.ToArray());
			}
			mSignal.Release();
		}

		private async Task WriteLoop()
		{
			try
			{
				while (true)
				{
					await mSignal.WaitAsync();
					byte[] _packet;
					lock (mPending)
					{
						if (mClosed)
							return;
						if (mPending.Count == 0 && !mDraining)
							continue;
						_packet = mPending.Count == 0 ? null : mPending.Dequeue();
					}
					if (_packet == null)
					{
						Close();
						return;
					}
					await mStream.WriteAsync(_packet, 0, _packet.Length);
				}
			}
			catch (Exception)
			{
				Close();
			}
		}

		// Returns the first byte and the body of the next packet, or null at the end of the stream.
		private async Task<Tuple<int, byte[]>> ReadPacket()
		{
			var _one = new byte[1];
			if (!await ReadFully(_one))
				return null;
			int _header = _one[0];
			int _length = 0;
			for (int _i = 0, _multiplier = 1; ; _i++, _multiplier *= 128)
			{
				if (_i == 4 || !await ReadFully(_one))
					return null;
				_length += (_one[0] & 127) * _multiplier;
				if ((_one[0] & 128) == 0)
					break;
			}
			var _body = new byte[_length];
			if (!await ReadFully(_body))
				return null;
			return Tuple.Create(_header, _body);
		}

		private async Task<bool> ReadFully(byte[] buffer)
		{
			for (int _done = 0; _done < buffer.Length; )
			{
				int _n = await mStream.ReadAsync(buffer, _done, buffer.Length - _done);
				if (_n <= 0)
					return false;
				_done += _n;
			}
			return true;
		}

		private static string ReadString(byte[] body, ref int pos)
		{
			int _length = body[pos] << 8 | body[pos + 1];
			var _text = Encoding.UTF8.GetString(body, pos + 2, _length);
			pos += 2 + _length;
			return _text;
		}

		private static void WriteString(Stream stream, string text)
		{
			var _bytes = Encoding.UTF8.GetBytes(text);
			stream.WriteByte((byte)(_bytes.Length >> 8));
			stream.WriteByte((byte)_bytes.Length);
			stream.Write(_bytes, 0, _bytes.Length);
		}

		// '#' alone as the last level, '+' alone in a level.
		private static bool ValidFilter(string filter)
		{
			var _levels = filter.Split('/');
			for (int _i = 0; _i < _levels.Length; _i++)
			{
				if (_levels[_i].Contains("#") && (_levels[_i] != "#" || _i != _levels.Length - 1))
					return false;
				if (_levels[_i].Contains("+") && _levels[_i] != "+")
					return false;
			}
			return filter.Length > 0;
		}

		// '+' matches one level, '#' the rest (and the parent level); wildcards at the start skip '$' topics.
		internal static bool TopicMatches(string filter, string topic)
		{
			if (topic.StartsWith("$") && (filter.StartsWith("+") || filter.StartsWith("#")))
				return false;
			var _f = filter.Split('/');
			var _t = topic.Split('/');
			for (int _i = 0; _i < _f.Length; _i++)
			{
				if (_f[_i] == "#")
					return true;
				if (_i >= _t.Length || (_f[_i] != "+" && _f[_i] != _t[_i]))
					return false;
			}
			return _f.Length == _t.Length;
		}
	}
}
