using SQLite;

namespace RemotePLC.Models.SQLite
{
    /// <summary>
    /// One recently opened item of an account, e.g. a data view list or a code reader list.
    /// </summary>
    public class Recently
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string RecentModule { get; set; }
        public string RecentItem { get; set; }
        public DateTime _Timestamp { get; set; }
        public string AccountName { get; set; }
    }
}
