/*
 * Produces changing fake read results, formatted by the display type of the given memory type,
 * without contacting any PLC.
 */
using System;

using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;
namespace RemotePLC.Models
{
    public class DummyRead
    {
        /// <summary>
        /// The counters are static and shared by every address of a type; startAddress and length
        /// are not used.
        /// </summary>
        static bool bitValue;
        static ushort intValue;
        static ushort hexValue;
        static uint int2Value;
        static uint hex2Value;
        static float floatValue;

        /// <summary>
        /// Returns an empty string when the memory type is unknown or its display type is not
        /// handled.
        /// </summary>
        public static string Read(string mt,int startAddress,int length)
        {
            Memory m = FENVOTIXComm.FENVOTIXHelper.MemoryTable.Get(mt);
            if (m.isNull)
                return "";

            switch (m.dispType)
            {
                // Toggles on each call, so reads alternate between ON and OFF.
                case DisplayType.BIT:   bitValue = !bitValue;
                                        if (bitValue==false)
                                            return "OFF";
                                        else
                                            return "ON";
                // Integer division by 50 makes the result rise by one every 50 calls: calls 1 to
                // 49 give 0, and the 50th gives 1.
                case DisplayType.INT:   intValue++;
                                        return (intValue/50).ToString();
                case DisplayType.INT2:  int2Value++;
                                        return int2Value.ToString();
                case DisplayType.FLOAT: floatValue += 0.1f;
                                        return floatValue.ToString();
                // Formatted as uppercase hex, so 26 gives 1A.
                case DisplayType.HEX:   hexValue++;
                                        return hexValue.ToString("X");
                case DisplayType.HEX2:  hex2Value++;
                                        return hex2Value.ToString("X");
                case DisplayType.TEXT:  return DateTime.Now.ToString("HH:mm:ss.fff");

                default: return "";
            }
        }

        
    }
}
