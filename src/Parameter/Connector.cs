using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MessagePack;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using CalleVik.Stream;

namespace CalleVik.Parameter
{
    /// <summary>
    /// The link every networked component takes: the login to the CalleVik service (Connector.Service.cs),
    /// the RabbitMQ connection (global) or the LAN MQTT broker (direct), and the pack builders.
    /// </summary>
    public partial class Connector
    {
        readonly bool connectDirect;
        readonly string session = Guid.NewGuid().ToString();
        Service.ClientConfig[] clientConfig = new Service.ClientConfig[0];
        string currentUser;
        string nick;
        IConnection connection;
        IModel channel;
        MQ.MQTTNetServer server;

        public event EventHandler OnLogin;
        public event EventHandler OnConnect;
        public event EventHandler<SyncEventArgs> OnSync;

        /// <summary>
        /// A direct connector logs in as guest at once, so its component can start the broker
        /// when it is added to the document.
        /// </summary>
        public Connector(bool direct)
        {
            connectDirect = direct;
            UserName = DefaultUserName;
            Password = DefaultPassword;
            if (direct) GetClientConfig((message, level) => { });
        }

        public bool ConnectDirect => connectDirect;
        public Service.ClientConfig[] ClientConfig => clientConfig;
        public int DomainIndex { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DefaultUserName => "guest";
        public string DefaultPassword => "guest";
        public string CurrentUser => currentUser;
        public string SubTopic { get; set; }
        public string Session => session;
        public IModel Channel => channel;
        public string Nick { get => nick ?? CurrentClientConfig()?.Nick ?? currentUser; set => nick = value; }

        /// <summary>
        /// The domain of the current config, then the user's sub-topic.
        /// </summary>
        public string Topic => !HaveLogin() ? string.Empty : string.IsNullOrEmpty(SubTopic) ? CurrentClientConfig().Domain : CurrentClientConfig().Domain + "." + SubTopic;

        public Service.ClientConfig CurrentClientConfig()
        {
            return clientConfig.Length == 0 ? null : clientConfig[DomainIndex < clientConfig.Length ? DomainIndex : 0];
        }

        public bool HaveLogin() { return clientConfig.Length > 0 && currentUser != null; }

        public bool HaveConnection()
        {
            return connectDirect ? server != null && server.IsConnected() : channel != null && channel.IsOpen;
        }

        public Regex GetRegex(Utils.RegexFlag flag) { return new Regex(CurrentClientConfig().Regex[(int)flag]); }

        public string GetIpAddress()
        {
            var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return (address ?? IPAddress.Loopback).ToString();
        }

        #region RabbitMQ
        public void ConnectRabbitMQ(Action<string, int> log)
        {
            if (!HaveLogin())
            {
                log(Lang.Txt.Login, 0);
                return;
            }

            var config = CurrentClientConfig();
            var factory = new ConnectionFactory { HostName = config.Host, Port = config.Port, UserName = config.User, Password = config.Password };
            factory.Ssl.Enabled = config.Encrypt;
            factory.Ssl.ServerName = config.Host;
            connection = factory.CreateConnection();
            channel = connection.CreateModel();
            channel.ExchangeDeclare(config.Exchange, ExchangeType.Topic);

            // Sync requests of this topic carry the requester's session.
            var queue = channel.QueueDeclare().QueueName;
            channel.QueueBind(queue, config.Exchange, RoutingKey(SyncKey, null));
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (s, e) => OnSync?.Invoke(this, new SyncEventArgs { Receiver = Encoding.UTF8.GetString(e.Body.ToArray()) });
            channel.BasicConsume(queue, true, consumer);

            log(config.HostName, 1);
            OnConnect?.Invoke(this, EventArgs.Empty);
        }

        public void DisconnectRabbitMQ()
        {
            channel?.Close();
            connection?.Close();
            channel = null;
            connection = null;
        }

        static string SyncKey => global::g.dc.cfo();

        string RoutingKey(string key, string receiver)
        {
            return receiver == null ? $"{Topic}.{key}" : $"{Topic}.{key}.{receiver}";
        }

        /// <summary>
        /// Binds a queue to the key (and to answers sent to this session) and hands each body to
        /// onMessage. A running consumer is kept; requestSync asks the publishers to resend.
        /// </summary>
        public bool SubscribeStream(string key, ref EventingBasicConsumer consumer, Action<ReadOnlyMemory<byte>> onMessage, bool requestSync)
        {
            if (connectDirect || !HaveConnection())
                return false;
            if (consumer != null && consumer.IsRunning)
                return true;

            var exchange = CurrentClientConfig().Exchange;
            lock (channel)
            {
                var queue = channel.QueueDeclare().QueueName;
                channel.QueueBind(queue, exchange, RoutingKey(key, null));
                channel.QueueBind(queue, exchange, RoutingKey(key, session));
                consumer = new EventingBasicConsumer(channel);
                consumer.Received += (s, e) => onMessage(e.Body);
                channel.BasicConsume(queue, true, consumer);
            }

            if (requestSync)
                Sync();
            return true;
        }

        /// <summary>
        /// Asks the publishers of the topic to send their packs again to this session.
        /// </summary>
        public void Sync()
        {
            if (connectDirect || !HaveConnection())
                return;
            lock (channel)
                channel.BasicPublish(CurrentClientConfig().Exchange, RoutingKey(SyncKey, null), null, Encoding.UTF8.GetBytes(session));
        }
        #endregion

        #region MQTT
        public void ConnectMQTTNet(Action<string, int> log)
        {
            var config = CurrentClientConfig();
            server = new MQ.MQTTNetServer();
            // A viewer that connects gets the connect pack once it had time to subscribe.
            server.OnServerMessage = (message, level) =>
            {
                log(message, level);
                if (HaveConnection())
                    Task.Delay(250).ContinueWith(t => OnConnect?.Invoke(this, EventArgs.Empty));
            };
            server.OnSync += (s, e) => OnSync?.Invoke(this, new SyncEventArgs { Receiver = Encoding.UTF8.GetString(e.Payload.ToArray()) });

            if (Task.Run(() => server.Connect(config?.MQTTPort ?? 0)).Result)
            {
                log(GetIpAddress(), 1);
                OnConnect?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                server = null;
                log(global::g.dc.cfw(), 0);
            }
        }

        public void DisconnectMQTTNet()
        {
            var running = server;
            server = null;
            if (running != null)
                Task.Run(() => running.Disconnect()).Wait();
        }
        #endregion

        #region Packs
        StreamPack CreateHeader(Utils.TypeFlag type, string owner, Utils.ActionFlag action, bool share, bool save)
        {
            return new StreamPack
            {
                Session = session,
                Platform = (byte)Utils.PlatformFlag.RHINO,
                Unit = Utils.UnitScale,
                Nick = Nick,
                Type = (byte)type,
                Action = (byte)action,
                Owner = owner,
                Create = new List<IStream>(),
                Share = share,
                Save = save
            };
        }

        /// <summary>
        /// Packs the streams under one header. names keeps the Names sent before: INIT, PUSH and
        /// SYNC send everything, UPDATE only the new Names, and Names gone since go to Expire.
        /// packs splits what is sent by Size against PackSize; pack holds every stream.
        /// </summary>
        public bool CreateStreamPack(ref List<int> names, in List<IStream> streams, Utils.TypeFlag type, string owner, Utils.ActionFlag action,
            out List<StreamPack> packs, out StreamPack pack, bool share = false, bool save = false)
        {
            names ??= new List<int>();
            pack = CreateHeader(type, owner, action, share, save);
            pack.Create.AddRange(streams);

            var current = streams.Select(s => s.Name).ToList();
            var sent = names;
            var send = action == Utils.ActionFlag.UPDATE ? streams.Where(s => !sent.Contains(s.Name)).ToList() : streams;
            var expire = action == Utils.ActionFlag.UPDATE ? names.Except(current).ToArray() : new int[0];
            names = current;

            packs = Split(pack, send);
            if (expire.Length > 0)
            {
                if (packs.Count == 0)
                    packs.Add(pack.Clone());
                packs[0].Expire = expire;
            }
            return packs.Count > 0;
        }

        public bool CreateSingleStreamPack(IStream stream, Utils.TypeFlag type, string owner, Utils.ActionFlag action,
            out List<StreamPack> packs, out StreamPack pack, bool share, bool save)
        {
            pack = CreateHeader(type, owner, action, share, save);
            pack.Create = stream == null ? null : new List<IStream> { stream };
            packs = new List<StreamPack> { pack };
            return true;
        }

        public List<StreamPack> CreateChunkStreamPack(StreamPack header, List<IStream> content)
        {
            return Split(header, content);
        }

        /// <summary>
        /// Chunks of at most PackSize in summed Size (a bigger stream goes alone). Later chunks
        /// are updates, so a receiver merges them into the first.
        /// </summary>
        List<StreamPack> Split(StreamPack header, List<IStream> streams)
        {
            var packs = new List<StreamPack>();
            int size = 0, packSize = CurrentClientConfig().PackSize;
            foreach (var stream in streams)
            {
                if (packs.Count == 0 || (size + stream.Size > packSize && size > 0))
                {
                    var chunk = header.Clone();
                    if (packs.Count > 0)
                        chunk.Action = (byte)Utils.ActionFlag.UPDATE;
                    packs.Add(chunk);
                    size = 0;
                }
                packs[packs.Count - 1].Create.Add(stream);
                size += stream.Size;
            }
            return packs;
        }

        /// <summary>
        /// Sends the packs to the key, or to the receiver's session only, until PublishLimit bytes.
        /// callback gets (success, overLimit, packs sent, bytes sent, packs in all).
        /// </summary>
        public bool PublishStream(string key, List<StreamPack> packs, string receiver, Action<bool, bool, int, int, int> callback)
        {
            int sent = 0, bytes = 0;
            bool overLimit = false;
            try
            {
                foreach (var pack in packs)
                {
                    var data = MessagePackSerializer.Serialize(pack);
                    if (bytes + data.Length > CurrentClientConfig().PublishLimit)
                    {
                        overLimit = true;
                        break;
                    }
                    if (!Publish(key, receiver, data))
                        break;
                    sent++;
                    bytes += data.Length;
                }
            }
            catch (Exception)
            {
            }

            var success = sent > 0 || packs.Count == 0 && HaveConnection();
            callback?.Invoke(success, overLimit, sent, bytes, packs.Count);
            return success;
        }

        public bool PublishStream(string key, StreamPack pack)
        {
            return Publish(key, null, MessagePackSerializer.Serialize(pack));
        }

        bool Publish(string key, string receiver, byte[] data)
        {
            if (!HaveConnection())
                return false;
            if (connectDirect)
            {
                server.Publish(key, data);
                return true;
            }
            lock (channel)
                channel.BasicPublish(CurrentClientConfig().Exchange, RoutingKey(key, receiver), null, data);
            return true;
        }

        /// <summary>
        /// Keeps one entry per sender (Owner): INIT, PUSH and SYNC replace it, UPDATE merges the
        /// new streams and drops the Expire names, DISCONNECT removes it. Returns the entry.
        /// </summary>
        public StreamPack SortStream(ref List<StreamPack> buffer, StreamPack incoming)
        {
            var entry = buffer.Find(p => p.Owner == incoming.Owner);
            switch ((Utils.ActionFlag)incoming.Action)
            {
                case Utils.ActionFlag.DISCONNECT:
                    buffer.Remove(entry);
                    return incoming;
                case Utils.ActionFlag.UPDATE when entry != null:
                    var expire = incoming.Expire ?? new int[0];
                    var create = incoming.Create ?? new List<IStream>();
                    entry.Create ??= new List<IStream>();
                    entry.Create.RemoveAll(s => expire.Contains(s.Name) || create.Exists(c => c.Name == s.Name));
                    entry.Create.AddRange(create);
                    entry.Nick = incoming.Nick;
                    entry.Unit = incoming.Unit;
                    entry.Share = incoming.Share;
                    entry.Save = incoming.Save;
                    return entry;
                default:
                    if (entry != null)
                        buffer[buffer.IndexOf(entry)] = incoming;
                    else
                        buffer.Add(incoming);
                    return incoming;
            }
        }

        /// <summary>
        /// Orders a file's packs by type, in Utils.SortOrder.
        /// </summary>
        public void SortType(ref StreamFile file)
        {
            var order = Utils.SortOrder.ToList();
            file.Content = file.Content.OrderBy(p => order.IndexOf(p.Type) < 0 ? order.Count : order.IndexOf(p.Type)).ToList();
        }
        #endregion
    }
}
