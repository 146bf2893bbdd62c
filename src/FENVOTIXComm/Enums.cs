namespace RemotePLC.FENVOTIXComm
{
    // How the ERR LED shows an error code.
    public enum Error
    {
        FATAL,
        SELF_CLEARING,
        NON_FATAL
    }

    // RTD/thermocouple input types; the name is the type's bit pattern.
    public enum RTDType
    {
        TYPE0000, TYPE0001, TYPE0010, TYPE0011, TYPE0100, TYPE0101, TYPE0110, TYPE0111,
        TYPE1000, TYPE1001, TYPE1010, TYPE1011, TYPE1100, TYPE1101, TYPE1110, TYPE1111
    }

    // Analog channel ranges, as Module.CURRENT_1/2 and VOLTAGE_1/2 number them.
    public enum AnalogChannelSettingDefines
    {
        UNIT_0_TO_20MA,
        UNIT_4_TO_20MA,
        UNIT_0_TO_5V,
        UNIT_0_TO_10V
    }
}
