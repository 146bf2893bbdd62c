/*
 * Pairs an integer ID with its most recent value, held as text.
 */
namespace RemotePLC.Models
{
    public class DataViewLastValue
    {

        public int ID { get; set; }
        public string Value { get; set; }
    }
}
