/*
 * MqttData holds ten topic slots and an enable flag for each of the Ethernet and WLAN ports. Parse
 * returns a new instance with default slots and both ports off.
 */
using Microsoft.Maui.Controls;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models.JsonData;
using RemotePLC.Models.SQLite;

namespace RemotePLC.Utilities
{
    public class MqttData
    {
        public MqttTopic[] etherTopics = new MqttTopic[10];
        public bool EtherPort = false;
        public MqttTopic[] wlanTopics = new MqttTopic[10];
        public bool WLANPort = false;
    }
    public class CMqttFileParser
    {
        public static MqttData Parse(string sFolderPath)
        {
            var mqttData = new MqttData();

            return mqttData;
        }

    }
}
