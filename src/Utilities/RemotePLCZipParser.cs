/*
 * Splits a packed project file into up to four files written beside it. For file type i, a 32-bit
 * start offset sits at 0x2 + 8i and a 32-bit size 4 bytes after it, both read in BitConverter's
 * host byte order. A zero size means that file is absent and nothing is written. FileName is also
 * used by HelperFunc's readers, so its order must match FileTypes. Parse returns true whenever it
 * finishes, and I/O errors propagate to the caller.
 */
using System;
using System.IO;
using RemotePLC.Models;

namespace RemotePLC.Utilities
{
    public class RemotePLCZipParser
    {
        public enum FileTypes
        {
            AddressTable = 0,
            RemotePLCSetting,
            RemotePLCDataView,
            QR,
            MAX_FILE_TYPES
        }
        private static readonly int[] FileStartAddress = new int[(int)FileTypes.MAX_FILE_TYPES] { 0x2, 0xa, 0x12, 0x1a };
        private static readonly int[] FileSizeAddress = new int[(int)FileTypes.MAX_FILE_TYPES] { 0x6, 0xe, 0x16, 0x1e };
        private static readonly int[] FileDataOffset = new int[(int)FileTypes.MAX_FILE_TYPES] { 0x44, 0x44, 0x44, 0x44 };
        static public string[] FileName = new string[(int)FileTypes.MAX_FILE_TYPES] {"Address Table.csv", "Remote PLC Setting.json", "Remote PLC DataView.json", "QR.csv"};    

        static int ReadInt32(byte[] data, int index)
        {
            return BitConverter.ToInt32(data, index);
        }

        public static bool Parse(string sFile)
        {
            byte[] data = File.ReadAllBytes(sFile);

            for (int i = 0; i < (int)FileTypes.MAX_FILE_TYPES; ++i)
            {
                int size = ReadInt32(data, FileSizeAddress[i]);
                // check if file is included in the zip file
                if (size != 0)
                {
                    int iOffset = ReadInt32(data, FileStartAddress[i]);
                    var oFileStream = File.Create(Path.GetDirectoryName(sFile) + "/" + FileName[i]);
                    // The payload starts 0x44 bytes past the stored offset, and the stored size
                    // includes those bytes. Offset 0x100 with size 0x144 writes bytes 0x144
                    // through 0x243.
                    oFileStream.Write(data, iOffset + FileDataOffset[i], size - FileDataOffset[i]);
                    oFileStream.Close();
                }
            }

            return true;
        }

 
    }
}
