/*
 * Hosts an MQTTnet broker in-process on a given port, counts connected clients and raises OnSync
 * for publishes on one topic. Connect must succeed before Publish, IsConnected or Disconnect is
 * called, because those use mMqttServer without a null check. Of the four stream events, only
 * OnSync is raised here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Internal;
using MQTTnet.Protocol;
using MQTTnet.Server;
using CalleVik.Stream;

using GIVE = g.dc;

namespace CalleVik.MQ
{
	public class MQTTNetServer
	{
		private MqttServer mMqttServer;
		private int mClientNum = 0;

		public EventHandler<StreamEventArgs> OnSync;
		public EventHandler<StreamEventArgs> OnUser;
		public EventHandler<StreamEventArgs> OnParameter;
		public EventHandler<StreamEventArgs> OnMessage;

		public Action<string, int> OnServerMessage;

		/// <summary>
		/// Returns false if start-up throws, with the exception text sent as a level-0 server
		/// message, or if the server is not running after StartAsync.
		/// </summary>
		public async Task<bool> Connect(int port)
		{
			try
			{
				var _optionsBuilder = new MqttServerOptionsBuilder()
										.WithDefaultEndpoint()
										.WithDefaultEndpointPort(port)
										.WithMaxPendingMessagesPerClient(1000);
				var _options = _optionsBuilder.Build();

				mMqttServer = new MqttFactory().CreateMqttServer(_options);

				mMqttServer.ClientConnectedAsync += ClientConnected;
				mMqttServer.ClientDisconnectedAsync += ClientDisconnected;

				await mMqttServer.StartAsync();

				if (mMqttServer.IsStarted)
				{
					// The publish interceptor is attached only once the server has started.
					mMqttServer.InterceptingPublishAsync += InterceptingPublish;
					return true;
				}

			}
			catch (Exception _e)
			{
				OnServerMessage?.Invoke(_e.Message, 0);
			}

			return false;
		}

		private Task InterceptingPublish(InterceptingPublishEventArgs args)
		{
			// Publishes on other topics pass through untouched, because args is returned
			// unchanged.
			if (args.ApplicationMessage.Topic == GIVE.cfo())
				OnSync?.Invoke(this, new StreamEventArgs() { Payload = args.ApplicationMessage.PayloadSegment });

			return CompletedTask.Instance;
		}

		/// <summary>
		/// Any failure during stop or dispose is swallowed and reported only as false; on success
		/// the client count returns to zero.
		/// </summary>
		public async Task<bool> Disconnect()
		{
			try
			{
				await mMqttServer.StopAsync();
				mMqttServer.Dispose();
				mClientNum = 0;
				return true;
			}
			catch (Exception)
			{

			}

			return false;
		}

		public void Publish(string topic, byte[] payload)
		{
			var message = new MqttApplicationMessageBuilder()
							.WithTopic(topic)
							.WithPayload(payload)
							.Build();

			mMqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(message));
		}

		public bool IsConnected()
		{
			// True only while the broker runs and at least one client is connected.
			return (mMqttServer.IsStarted && mClientNum > 0);
		}

		private Task ClientConnected(ClientConnectedEventArgs args)
		{
			// Interlocked keeps the count correct when connect and disconnect events overlap; the
			// new count is then reported as a level-1 message.
			Interlocked.Increment(ref mClientNum);

			OnServerMessage?.Invoke(GIVE.cfp() + mClientNum.ToString(), 1);

			return CompletedTask.Instance;
		}

		private Task ClientDisconnected(ClientDisconnectedEventArgs args)
		{
			Interlocked.Decrement(ref mClientNum);

			OnServerMessage?.Invoke(GIVE.cfp() + mClientNum.ToString(), 1);

			return CompletedTask.Instance;
		}
	}
}
