namespace RemotePLC.Utilities
{
    // PLC error codes that bound the error classes; the value is the code.
    public enum ErrorCode
    {
        E100 = 100,
        E110 = 110,
        E200 = 200,
        E205 = 205,
        E300 = 300,
        E308 = 308,
        E310 = 310,
        E384 = 384,
        E401 = 401,
        E424 = 424
    }

    public enum LEDType
    {
        SWITCH_MODE,
        SWITCH_MODE2,
        LED_BT,
        LED_WLAN,
        LED_PWR,
        LED_RUN,
        LED_ERR,
        LED_X,
        LED_Y,
        LED_SD
    }

    // The value is the index of the prefix in HelperFunc.ParseMemoryAddress.
    public enum AddressType
    {
        XD, X, YD, Y, TXT, TD, T, CTD, CT, C, SC, SD, DD, DH, DF, DS
    }
}
