using SQLite;

namespace RemotePLC.Models.SQLite
{
    /// <summary>
    /// One code reader list: where a scanned text is written. TerminationCode is a character code
    /// (e.g. 13 for CR); CompletionFlagAddress is the AddrKey of the flag bit in the address table.
    /// </summary>
    public class QRDataSQLite
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string QRName { get; set; }
        public string MemType { get; set; }
        public int Address { get; set; }
        public int Length { get; set; }
        public bool UseTerminationCode { get; set; }
        public int TerminationCode { get; set; }
        public int CompletionFlagAddress { get; set; }

        // Columns: QRName,MemType,Address,Length,UseTerminationCode(0/1),TerminationCode,CompletionFlagAddress
        public static QRDataSQLite GetQRData(string csvLine)
        {
            string[] values = csvLine.Split(',');
            return new QRDataSQLite
            {
                QRName = values[0],
                MemType = values[1],
                Address = int.Parse(values[2]),
                Length = int.Parse(values[3]),
                UseTerminationCode = values[4] == "1",
                TerminationCode = int.Parse(values[5]),
                CompletionFlagAddress = int.Parse(values[6])
            };
        }
    }
}
