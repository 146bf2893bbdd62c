/*
 * Computes a 16-bit CRC with the reflected form of polynomial 0x8005 (0xA001), a zero start value
 * and no final XOR. It looks up bytes in a 256-entry table that the static constructor fills once,
 * before any Calculate call.
 */
namespace RemotePLC.Utilities
{
    public class Crc16
    {
        const ushort polynomial = 0xA001;
        static readonly ushort[] refTable;
        static Crc16()
        {
            refTable = new ushort[256];
            GenerateReferenceTable();
        }
 
        static void GenerateReferenceTable()
        {
            for (ushort i = 0; i < refTable.Length; i++)
            {
                ushort val = 0;
                ushort tmp = i;

                for (byte j = 0; j < 8; j++)
                {
                    // Testing the low bit of val XOR tmp and shifting both runs the bitwise CRC of
                    // byte i, so each entry is the remainder for one input byte.
                    if (((val ^ tmp) & 0x0001) != 0)
                    {
                        val = (ushort)((val >> 1) ^ polynomial);
                    }
                    else
                    {
                        val >>= 1;
                    }
                    tmp >>= 1;
                }
                refTable[i] = val;
            }
        }
        public static ushort Calculate(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The low byte of the running CRC XOR the data byte picks the entry. An empty
                // array returns 0.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ refTable[index]);
            }
            return crc;
        }
    }
 }
