namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// One analog channel. address is a DF register ("DF10"); inputType is -1 when unit applies;
    /// the range and resolution are numbers as text.
    /// </summary>
    public class ConfigDataItem
    {
        public string address { get; set; }
        public int inputType { get; set; }
        public int unit { get; set; }
        public string inputRangeMax { get; set; }
        public string inputRangeMin { get; set; }
        public string resolution { get; set; }
    }
}
