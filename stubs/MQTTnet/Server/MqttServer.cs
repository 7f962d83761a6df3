// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// a small MQTT 3.1.1 broker over TCP with the server members and event args that src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MQTTnet.Server
{
	public class ClientConnectedEventArgs : EventArgs
	{
	}

	public class ClientDisconnectedEventArgs : EventArgs
	{
	}

	public class InterceptingPublishEventArgs : EventArgs
	{
		public MqttApplicationMessage ApplicationMessage { get; set; }
	}

	public class InjectedMqttApplicationMessage
	{
		public InjectedMqttApplicationMessage(MqttApplicationMessage applicationMessage)
		{
			ApplicationMessage = applicationMessage ?? throw new ArgumentNullException(nameof(applicationMessage));
		}

		public MqttApplicationMessage ApplicationMessage { get; }
	}

	public class MqttServer : IDisposable
	{
		private readonly MqttServerOptions mOptions;
		private readonly List<MqttClientConnection> mClients = new List<MqttClientConnection>();
		private TcpListener mListener;

		public MqttServer(MqttServerOptions options)
		{
			mOptions = options ?? throw new ArgumentNullException(nameof(options));
		}

		public event Func<ClientConnectedEventArgs, Task> ClientConnectedAsync;
		public event Func<ClientDisconnectedEventArgs, Task> ClientDisconnectedAsync;
		// Fires for every message a client publishes, before it goes to the subscribers.
		public event Func<InterceptingPublishEventArgs, Task> InterceptingPublishAsync;

		public bool IsStarted { get; private set; }

		internal int MaxPendingMessagesPerClient => mOptions.MaxPendingMessagesPerClient;

		public Task StartAsync()
		{
			if (IsStarted)
				throw new InvalidOperationException("The MQTT server is already started.");
			if (mOptions.DefaultEndpointEnabled)
			{
				mListener = new TcpListener(IPAddress.Any, mOptions.DefaultEndpointPort);
				mListener.Start();
				var _listener = mListener;
				Task.Run(() => AcceptLoop(_listener));
			}
			IsStarted = true;
			return Task.CompletedTask;
		}

		// Closes every client once its queued packets are written, and returns once their
		// disconnected events have run.
		public async Task StopAsync()
		{
			if (!IsStarted)
				return;
			IsStarted = false;
			mListener?.Stop();
			mListener = null;
			var _clients = Clients();
			foreach (var _c in _clients)
				_c.Close(true);
			await Task.WhenAll(_clients.Select(c => c.Run)).ConfigureAwait(false);
		}

		public void Dispose()
		{
			StopAsync().Wait();
		}

		// Sends the message to the clients whose subscriptions match its topic.
		public Task InjectApplicationMessage(InjectedMqttApplicationMessage injectedApplicationMessage)
		{
			if (injectedApplicationMessage == null)
				throw new ArgumentNullException(nameof(injectedApplicationMessage));
			Dispatch(injectedApplicationMessage.ApplicationMessage);
			return Task.CompletedTask;
		}

		private async Task AcceptLoop(TcpListener listener)
		{
			while (true)
			{
				TcpClient _tcp;
				try
				{
					_tcp = await listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return; // the listener was stopped
				}
				var _client = new MqttClientConnection(this, _tcp);
				lock (mClients)
				{
					if (!IsStarted)
					{
						_tcp.Close();
						return;
					}
					mClients.Add(_client);
					_client.Run = Task.Run(() => _client.RunAsync());
				}
			}
		}

		private List<MqttClientConnection> Clients()
		{
			lock (mClients)
				return mClients.ToList();
		}

		internal void Dispatch(MqttApplicationMessage message)
		{
			foreach (var _c in Clients())
				_c.Deliver(message);
		}

		internal async Task OnConnected(MqttClientConnection client)
		{
			// A second connection with the same client id takes over: the old one is closed.
			foreach (var _c in Clients())
				if (_c != client && _c.ClientId == client.ClientId)
					_c.Close();
			await Raise(ClientConnectedAsync, new ClientConnectedEventArgs());
		}

		internal async Task OnPublished(MqttClientConnection client, MqttApplicationMessage message)
		{
			await Raise(InterceptingPublishAsync, new InterceptingPublishEventArgs() { ApplicationMessage = message });
			Dispatch(message);
		}

		internal async Task OnClosed(MqttClientConnection client, bool wasConnected)
		{
			lock (mClients)
				mClients.Remove(client);
			if (wasConnected)
				await Raise(ClientDisconnectedAsync, new ClientDisconnectedEventArgs());
		}

		private static async Task Raise<T>(Func<T, Task> handlers, T args)
		{
			if (handlers == null)
				return;
			foreach (Func<T, Task> _h in handlers.GetInvocationList())
			{
				try
				{
					await _h(args);
				}
				catch (Exception)
				{
					// a failing handler does not stop the broker
				}
			}
		}
	}
}
