// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// the server options and their builder.
namespace MQTTnet.Server
{
	public class MqttServerOptions
	{
		internal bool DefaultEndpointEnabled { get; set; }
		internal int DefaultEndpointPort { get; set; } = 1883;
		internal int MaxPendingMessagesPerClient { get; set; } = 250;
	}

	public class MqttServerOptionsBuilder
	{
		private readonly MqttServerOptions mOptions = new MqttServerOptions();

		// TCP on all interfaces, port 1883 unless WithDefaultEndpointPort says otherwise.
		public MqttServerOptionsBuilder WithDefaultEndpoint()
		{
			mOptions.DefaultEndpointEnabled = true;
			return this;
		}

		// Used by tests to listen on a free port.
		public MqttServerOptionsBuilder WithDefaultEndpointPort(int port)
		{
			mOptions.DefaultEndpointPort = port;
			return this;
		}

		// When a client's queue is full, its oldest queued packet is dropped.
		public MqttServerOptionsBuilder WithMaxPendingMessagesPerClient(int value)
		{
			mOptions.MaxPendingMessagesPerClient = value;
			return this;
		}

		public MqttServerOptions Build()
		{
			return mOptions;
		}
	}
}
