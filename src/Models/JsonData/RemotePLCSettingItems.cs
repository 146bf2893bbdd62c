namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// What an account may use. ProjectInformation, ErrorHistory and SystemMonitor are 0 when
    /// the feature is not allowed.
    /// </summary>
    public class RemotePLCSettingItems
    {
        public List<DataViewItem> DataView { get; set; }
        public List<QRCodeReaderItem> QRCodeReader { get; set; }
        public int ProjectInformation { get; set; }
        public int ErrorHistory { get; set; }
        public int SystemMonitor { get; set; }
    }
}
