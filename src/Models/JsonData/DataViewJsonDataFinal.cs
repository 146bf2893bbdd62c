namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// Root of "Remote PLC DataView.json".
    /// </summary>
    public class DataViewJsonDataFinal
    {
        public List<DataViewJsonData> ViewLists { get; set; }
    }
}
