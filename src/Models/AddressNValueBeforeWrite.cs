/*
 * Pairs a record ID, defaulting to 0, with a value held as text.
 */
namespace RemotePLC.Models
{
    public class AddressNValueBeforeWrite
    {
        public int ID { get; set; } = 0;

        public string Value { get; set; }

    }
}
