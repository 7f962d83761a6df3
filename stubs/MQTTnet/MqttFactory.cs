// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// only the members that src/MQ/MQTTNetServer.cs calls.
using MQTTnet.Server;

namespace MQTTnet
{
	public class MqttFactory
	{
		public MqttServer CreateMqttServer(MqttServerOptions options)
		{
			return new MqttServer(options);
		}
	}
}
