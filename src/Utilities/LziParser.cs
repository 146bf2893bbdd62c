/*
 * Copies the bytes from a stored offset to the end of the input into data.zip beside it and
 * returns that path, or "" when the input is missing.
 */
using System;
using System.IO;

namespace RemotePLC.Utilities
{
    public class LziParser
    {
        private static readonly int RemotePLCZipDataStartAddress = 164;

        public static string ParseRemotePLCZip(string sLziFile)
        {
            if (!File.Exists(sLziFile)) return "";

            byte[] data = File.ReadAllBytes(sLziFile);

            byte[] offsetBytes = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                // Reads the offset at byte 164 as big-endian on little-endian hosts, so bytes 00
                // 00 01 00 give 256.
                offsetBytes[i] = data[RemotePLCZipDataStartAddress + (3 - i)];
            }

            int iOffset = BitConverter.ToInt32(offsetBytes, 0);

            string sPath = Path.GetDirectoryName(sLziFile) + "/data.zip";
            var oFileStream = File.Create(sPath);
            oFileStream.Write(data, iOffset, data.Length - iOffset);
            oFileStream.Close();

            return sPath;
        }
    }
}
