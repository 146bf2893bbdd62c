namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// One module's analog channels. TemperatureUnit is cast to the TemperatureUnit enum.
    /// </summary>
    public class SystemMonitorAnalogInfo
    {
        public List<ConfigDataItem> ConfigData { get; set; }
        public int TemperatureUnit { get; set; }
    }
}
