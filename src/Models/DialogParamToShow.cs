/*
 * Two plain property bags: one pairs dialog and PLC names with an MQTTList entry, the other pairs
 * a broker topic with a payload.
 */
namespace RemotePLC.Models
{
    public class DialogParamToShow
    {
        public string DialogNameToShow { get; set; }
        public string PLCNameToShow { get; set; }
        public MQTTList mQTTList { get; set; }
    }

    public class MqttValueBeforeWrite
    {
        public string BrokerTopic { get; set; }
        public string Payload { get; set; }
    }
}
