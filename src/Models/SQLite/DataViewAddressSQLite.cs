/*
 * Maps one row of the project's address table to a SQLite record and builds that record from a
 * comma-separated line by parsing the numeric columns.
 */
using SQLite;
using System.Globalization;

namespace RemotePLC.Models.SQLite
{
    /// <summary>
    /// One row of the project's address table. DataType holds a FENVOTIXHelper.DisplayType value.
    /// </summary>
    public class DataViewAddressSQLite
    {
        /// <summary>
        /// Assigned by SQLite on insert; AddrKey is the key other data uses.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Indexed because ViewItem.AddrKey and QRDataSQLite.CompletionFlagAddress refer to rows by
        /// this key.
        /// </summary>
        [Indexed]
        public int AddrKey { get; set; }
        public string MemoryType { get; set; }
        public int Address { get; set; }
        /// <summary>
        /// e.g. 3 is FLOAT, the fourth DisplayType.
        /// </summary>
        public int DataType { get; set; }
        public string Nickname { get; set; }
        public string Comment { get; set; }
        public double InitialValue { get; set; }

        // Columns: AddrKey,MemoryType,Address,DataType,Nickname,Comment,InitialValue
        public static DataViewAddressSQLite GetAddressData(string csvLine)
        {
            // Fewer than seven fields throws IndexOutOfRangeException, and non-integer text in
            // column 0, 2 or 3 makes int.Parse throw FormatException.
            string[] values = csvLine.Split(',');
            DataViewAddressSQLite address = new DataViewAddressSQLite
            {
                AddrKey = int.Parse(values[0]),
                MemoryType = values[1],
                Address = int.Parse(values[2]),
                DataType = int.Parse(values[3]),
                Nickname = values[4],
                Comment = values[5]
            };
            // An empty initial value (e.g. for TEXT) is stored as 0.
            double.TryParse(values[6], NumberStyles.Float, CultureInfo.InvariantCulture, out double initialValue);
            address.InitialValue = initialValue;
            return address;
        }
    }
}
