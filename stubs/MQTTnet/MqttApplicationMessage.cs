// Stand-in for MQTTnet 4 (an MQTT library), written for this project, not the real library:
// an application message (topic, payload, QoS) and its builder.
using System;
using MQTTnet.Protocol;

namespace MQTTnet
{
	public class MqttApplicationMessage
	{
		public string Topic { get; set; }
		public ArraySegment<byte> PayloadSegment { get; set; } = new ArraySegment<byte>(new byte[0]);
		internal MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
	}

	public class MqttApplicationMessageBuilder
	{
		private string mTopic;
		private byte[] mPayload = new byte[0];

		public MqttApplicationMessageBuilder WithTopic(string topic)
		{
			mTopic = topic;
			return this;
		}

		public MqttApplicationMessageBuilder WithPayload(byte[] payload)
		{
			mPayload = payload ?? new byte[0];
			return this;
		}

		public MqttApplicationMessage Build()
		{
			if (string.IsNullOrEmpty(mTopic))
				throw new InvalidOperationException("The topic is not set.");
			return new MqttApplicationMessage() { Topic = mTopic, PayloadSegment = new ArraySegment<byte>(mPayload) };
		}
	}
}
