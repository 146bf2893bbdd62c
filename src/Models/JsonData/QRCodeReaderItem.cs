namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// ListName is the QRName of a row of QR.csv.
    /// </summary>
    public class QRCodeReaderItem
    {
        public string ListName { get; set; }
        public bool UseThisList { get; set; }
    }
}
