/*
 * Carries a byte buffer, its used length and a success flag between send and receive.
 */
namespace RemotePLC.FENVOTIXComm
{
    public class Packet
    {
        public bool status;
        public byte[] data;
        public uint length;

        public Packet(bool status, byte[] data = null!, uint length = 0)
        {
            this.status = status;
            this.data = data;
            this.length = length;
        }
        public bool IsValid
        {
            // Validity needs success, a buffer, and a length that fits inside it.
            get { return status && data != null && data.Length >= length; }
        }
    }
}
