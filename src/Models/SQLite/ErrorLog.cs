/*
 * A SQLite table whose rows carry only an auto-assigned ID.
 */
using SQLite;

namespace RemotePLC.Models.SQLite
{
    public class ErrorLog
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
    }
}
