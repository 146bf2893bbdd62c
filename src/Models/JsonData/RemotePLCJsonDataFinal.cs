namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// Root of "Remote PLC Setting.json".
    /// </summary>
    public class RemotePLCJsonDataFinal
    {
        public List<RemotePLCJsonData> AccountsInfo { get; set; }
        public SystemMonitorAnalogValues SystemMonitorAnalogValues { get; set; }
    }
}
