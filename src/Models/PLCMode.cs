namespace RemotePLC.Models
{
    // The CPU's operating mode as the PLC reports it (a byte).
    public enum PLCMode : byte
    {
        Stop = 0,
        Run = 2,
        RunDebug = 3,
        Special = 0x7D
    }
}
