using SQLite;

namespace RemotePLC.Models.SQLite
{
    /// <summary>
    /// One written scan. ScanDate is "MM/dd/yyyy"; DataWrite is the list name written to.
    /// </summary>
    public class QRHistorySQLite
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string ScanValue { get; set; }
        public string DataWrite { get; set; }
        public string ScanDate { get; set; }
        public bool IsChecked { get; set; }
        public string AccountName { get; set; }
    }
}
