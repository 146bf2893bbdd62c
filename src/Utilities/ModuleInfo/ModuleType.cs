namespace RemotePLC.Utilities.ModuleInfo
{
    // What a slot holds, as ModuleInformation.SetModuleInformation classifies it.
    public enum MODULE_TYPE
    {
        E_CPU,
        E_CPU_NORMAL,
        E_CPU_ANALOG,
        E_CPU_NOTIO,
        E_MODULE_SLOT,
        E_MODULE_UNKNOWN,
        E_MODULE_INPUT_08,
        E_MODULE_INPUT_16,
        E_MODULE_OUTPUT_04,
        E_MODULE_OUTPUT_08,
        E_MODULE_OUTPUT_16,
        E_MODULE_IN_OUTPUT_08,
        E_MODULE_IN_OUTPUT_16,
        E_MODULE_ANALOG_IN_04,
        E_MODULE_ANALOG_IN_08,
        E_MODULE_ANALOG_IN_16,
        E_MODULE_ANALOG_IN_SP,
        E_MODULE_ANALOG_OUT_04,
        E_MODULE_ANALOG_OUT_08,
        E_MODULE_ANALOG_OUT_16,
        E_MODULE_ANALOG_INOUT,
        E_MODULE_ANALOG_INOUT_08_04,
        E_MODULE_ANALOG_INOUT_08_06,
        E_MODULE_IN_08_OUT_06,
        E_MODULE_DCM,
        E_MODULE_NRED,
        E_MODULE_OPCUA
    }

    // The unit of a temperature module's values, as the project's setting numbers it.
    public enum TemperatureUnit
    {
        Celsius,
        Fahernheit
    }
}
