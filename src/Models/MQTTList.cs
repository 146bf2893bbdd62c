/*
 * Builds the MQTT topic rows for the currently selected PLC. ListData.GetMQTTList reads
 * ClickPLC.SelectedPLC.mqttData, checks each port that is switched on, and turns each non-empty
 * topic there into an MQTTList entry. Each entry starts with the payload "0" and takes the topic's
 * size as its Length.
 */
namespace RemotePLC.Models
{
    /// <summary>
    /// One row holding a topic, its payload text, a payload text color and a length; the
    /// constructor leaves LblPayloadTextColor null.
    /// </summary>
    public class MQTTList
    {
        // Constructor
        public MQTTList(string brokertopic, string payload, int length)
        {
            this.BrokerTopic = brokertopic;
            this.Payload = payload;
            this.Length = length;
        }

        // BrokerTopic Property
        public string BrokerTopic { get; set; }

        // Payload Property
        public string Payload { get; set; }

        // LblPayloadTextColor Property
        public Microsoft.Maui.Graphics.Color LblPayloadTextColor { get; set; }

        // Length Property
        public int Length { get; set; }
    }

    public class ListData
    {
        public static List<MQTTList> GetMQTTList()
        {
            List<MQTTList> myMQTTList = new();
            try
            {
                MQTTList mQTTData = null;
                var selectedPLC = ClickPLC.SelectedPLC;
                var mqttData = selectedPLC.mqttData;
                if (mqttData != null)
                {
                    // Ethernet topics are added before WLAN topics, so the list keeps that order,
                    // and a topic configured on both ports appears twice.
                    if (mqttData.EtherPort)
                    {
                        foreach (var item in mqttData.etherTopics)
                        {
                            // Blank topic slots are skipped, so the list can be shorter than the
                            // configured topic table.
                            if (item.topic != "")
                            {
                                mQTTData = new MQTTList(item.topic, "0", item.size);
                                myMQTTList.Add(mQTTData);
                            }
                        }
                    }
                    if (mqttData.WLANPort)
                    {
                        foreach (var item in mqttData.wlanTopics)
                        {
                            if (item.topic != "")
                            {
                                mQTTData = new MQTTList(item.topic, "0", item.size);
                                myMQTTList.Add(mQTTData);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception anywhere above ends the scan and returns the entries added so far, and
            // a null mqttData gives an empty list.
            return myMQTTList;
        }
    }
}
