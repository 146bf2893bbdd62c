/*
 * Plain data classes for PLC status and information replies, with no behavior of their own.
 */
using System;

namespace RemotePLC.Models
{
    /// <summary>
    /// System-level version fields plus a size and CRC pair for each project part.
    /// </summary>
    public class SystemStatus
    {
        public ushort PLCType;
        public byte PLCMode;
        public byte BootProgVer;
        public byte FROMTypeNo;
        public ushort FirmwareVersion;
        public ushort FirmwareBuildVersion;
        public ushort InstructionLibVersion;
        public uint ProjectNiemonicSize;
        public uint ProjectNiemonicCRC;
        public uint ProjectParameterSize;
        public uint ProjectParameterCRC;
        public uint ProjectByteCodeSize;
        public uint ProjectByteCodeCRC;
        public uint ProjectTagCommnetSize;
        public uint ProjectTagCommnetCRC;
    }
    /// <summary>
    /// CalenderData is preallocated at 8 bytes.
    /// </summary>
    public class PLCStatus
    {
        public Byte PLCType;
        public Byte PLCMode;
        public ushort CPUStatus;
        public ushort ErrorCode;
        public ushort PasswordSetting;
        public byte[] CalenderData = new byte[8];
       
    }
    /// <summary>
    /// A CPU status word followed by fourteen single reserved bytes.
    /// </summary>
    public class PLCStatusEx
    {
        public ushort CPUStatus;
        public byte Reserved1;
        public byte Reserved2;
        public byte Reserved3;
        public byte Reserved4;
        public byte Reserved5;
        public byte Reserved6;
        public byte Reserved7;
        public byte Reserved8;
        public byte Reserved9;
        public byte Reserved10;
        public byte Reserved11;
        public byte Reserved12;
        public byte Reserved13;
        public byte Reserved14;
    }

    /// <summary>
    /// Returned by ClickPLC.ReadPLCInformation, which gives null when there is no connected
    /// session. CRCData and FileVer each start with three zeroed entries.
    /// </summary>
    public class PLCInformation
    {
        public ushort PLCType;
        public string ProjectName;
        public ushort PLCStatus;
        public ushort FirmwareVersion;
        public ushort FirmwareBuildVersion;
        public ushort InstructionVersion;
        public ushort ErrorCode;                
        public uint ProjectNiemonicSize;        
        public uint ProjectParameterSize;       
        public uint ProjectByteCodeSize;        
        public uint ProjectTagCommnetSize;      
        public DateTime LastUpdated;            
        public byte BootProgVer;                
        public byte FROMTypeNo;
        public ushort PLCStatusEx;
        public uint[] CRCData = new uint[3];
        public ushort[] FileVer = new ushort[3];
    }
}
