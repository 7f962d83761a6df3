// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// the namespaces MQTTnet.Internal and MQTTnet.Protocol with what the stand-in uses.
using System.Threading.Tasks;

namespace MQTTnet.Internal
{
	public static class CompletedTask
	{
		public static readonly Task Instance = Task.FromResult(0);
	}
}

namespace MQTTnet.Protocol
{
	public enum MqttQualityOfServiceLevel
	{
		AtMostOnce = 0,
		AtLeastOnce = 1,
		ExactlyOnce = 2
	}
}
