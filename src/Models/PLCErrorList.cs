/*
 * Holds fixed English descriptions for PLC error codes and a small error record. PLCErrorCatalog
 * exposes one string constant per code, with the code number in the constant's name. Error stores
 * a code, a type, a message and an embedded-message flag, and exposes the first three as read-only
 * properties. The catalog has no lookup method, so a code is matched to its text by naming the
 * constant.
 */
namespace RemotePLC.Models
{
    /// <summary>
    /// These are const strings, so their text is copied into any referencing assembly at compile
    /// time, and changing one needs those assemblies rebuilt.
    /// </summary>
    public class PLCErrorCatalog
    {
        /// <summary>
        /// Code 000 means no error.
        /// </summary>
        public const string PLCERR_000 = "NO Error";
        /// <summary>
        /// The 1xx codes cover module, configuration, memory, project file, firmware, watchdog and
        /// CPLD checks.
        /// </summary>
        public const string PLCERR_101 = "I/O Module Error";
        public const string PLCERR_102 = "System Config Error";
        public const string PLCERR_103 = "I/O Config Error";
        public const string PLCERR_104 = "Memory Check Error";
        public const string PLCERR_105 = "Project File Error";
        public const string PLCERR_106 = "Firmware Version Error";
        public const string PLCERR_107 = "Watchdog Timer Error";
        public const string PLCERR_108 = "Interrupt Watchdog Timer Error";
        public const string PLCERR_109 = "Sub-processor F/W Version Error";
        public const string PLCERR_110 = "CPLD Version Error";
        /// <summary>
        /// The 2xx codes here cover SRAM data loss and the battery; 211 and 212 appear further
        /// down.
        /// </summary>
        public const string PLCERR_208 = "Lost SRAM Data";
        public const string PLCERR_209 = "Battery Low Voltage";
        public const string PLCERR_210 = "Battery Replacement";
        /// <summary>
        /// The EXT codes and 001 sit out of numeric order, so position in the class carries no
        /// meaning.
        /// </summary>
        public const string PLCERR_EXT011 = "PLC Errors";
        public const string PLCERR_EXT012 = "Password Locked";
        public const string PLCERR_001 = "Power Fail";
        public const string PLCERR_211 = "RUN Edit Project Error";
        public const string PLCERR_212 = "C2-DCM F/W Version Error";
        /// <summary>
        /// Code 300 is the summary for module errors, and 301 to 308 name each of the eight I/O
        /// modules.
        /// </summary>
        public const string PLCERR_300 = "Module Fatal Errors";
        public const string PLCERR_301 = "IO1 Module Error";
        public const string PLCERR_302 = "IO2 Module Error";
        public const string PLCERR_303 = "IO3 Module Error";
        public const string PLCERR_304 = "IO4 Module Error";
        public const string PLCERR_305 = "IO5 Module Error";
        public const string PLCERR_306 = "IO6 Module Error";
        public const string PLCERR_307 = "IO7 Module Error";
        public const string PLCERR_308 = "IO8 Module Error";
        /// <summary>
        /// For 310 to 384 the tens digit is the module and the units digit the problem: 0 is
        /// missing 24V and 1 to 4 is a channel burnout, e.g. 342 is IO4 CH2 Burnout.
        /// </summary>
        public const string PLCERR_310 = "IO1 Missing 24V";
        public const string PLCERR_311 = "IO1 CH1 Burnout";
        public const string PLCERR_312 = "IO1 CH2 Burnout";
        public const string PLCERR_313 = "IO1 CH3 Burnout";
        public const string PLCERR_314 = "IO1 CH4 Burnout";
        public const string PLCERR_320 = "IO2 Missing 24V";
        public const string PLCERR_321 = "IO2 CH1 Burnout";
        public const string PLCERR_322 = "IO2 CH2 Burnout";
        public const string PLCERR_323 = "IO2 CH3 Burnout";
        public const string PLCERR_324 = "IO2 CH4 Burnout";
        public const string PLCERR_330 = "IO3 Missing 24V";
        public const string PLCERR_331 = "IO3 CH1 Burnout";
        public const string PLCERR_332 = "IO3 CH2 Burnout";
        public const string PLCERR_333 = "IO3 CH3 Burnout";
        public const string PLCERR_334 = "IO3 CH4 Burnout";
        public const string PLCERR_340 = "IO4 Missing 24V";
        public const string PLCERR_341 = "IO4 CH1 Burnout";
        public const string PLCERR_342 = "IO4 CH2 Burnout";
        public const string PLCERR_343 = "IO4 CH3 Burnout";
        public const string PLCERR_344 = "IO4 CH4 Burnout";
        public const string PLCERR_350 = "IO5 Missing 24V";
        public const string PLCERR_351 = "IO5 CH1 Burnout";
        public const string PLCERR_352 = "IO5 CH2 Burnout";
        public const string PLCERR_353 = "IO5 CH3 Burnout";
        public const string PLCERR_354 = "IO5 CH4 Burnout";
        public const string PLCERR_360 = "IO6 Missing 24V";
        public const string PLCERR_361 = "IO6 CH1 Burnout";
        public const string PLCERR_362 = "IO6 CH2 Burnout";
        public const string PLCERR_363 = "IO6 CH3 Burnout";
        public const string PLCERR_364 = "IO6 CH4 Burnout";
        public const string PLCERR_370 = "IO7 Missing 24V";
        public const string PLCERR_371 = "IO7 CH1 Burnout";
        public const string PLCERR_372 = "IO7 CH2 Burnout";
        public const string PLCERR_373 = "IO7 CH3 Burnout";
        public const string PLCERR_374 = "IO7 CH4 Burnout";
        public const string PLCERR_380 = "IO8 Missing 24V";
        public const string PLCERR_381 = "IO8 CH1 Burnout";
        public const string PLCERR_382 = "IO8 CH2 Burnout";
        public const string PLCERR_383 = "IO8 CH3 Burnout";
        public const string PLCERR_384 = "IO8 CH4 Burnout";
        /// <summary>
        /// The 4xx codes are SD card faults, and the numbering has gaps, such as no 410 or 415.
        /// </summary>
        public const string PLCERR_401 = "SD Card Call Error";
        public const string PLCERR_402 = "SD Card Memory Allocation Error";
        public const string PLCERR_403 = "SD Card Mount Error";
        public const string PLCERR_404 = "SD Card Process Error";
        public const string PLCERR_405 = "SD Card Hardware Error";
        public const string PLCERR_406 = "SD Card Assertion Error";
        public const string PLCERR_407 = "SD Card Physical Drive Error";
        public const string PLCERR_408 = "SD Card File Not Found Error";
        public const string PLCERR_409 = "SD Card Path Not Found Error";
        public const string PLCERR_411 = "SD Card Access Error";
        public const string PLCERR_412 = "SD Card Access Denied Error";
        public const string PLCERR_413 = "SD Card File / Data Write Error";
        public const string PLCERR_414 = "SD Card Write Error";
        public const string PLCERR_416 = "SD Card Work Memory Error";
        public const string PLCERR_417 = "SD Card FAT Volume Error";
        public const string PLCERR_423 = "SD Card Invalid Parameter Error";
        public const string PLCERR_424 = "SD Card Number of files Error";
    }

    /// <summary>
    /// Error record with no setters; the class has default internal access, so only this assembly
    /// can use it.
    /// </summary>
    class Error
    {
        private int errCode;
        private int errType;
        private string errorMsg;
        private bool isEmbeddedMessage;

        /// <summary>
        /// Copies all four arguments as given, without checking the code, type or message.
        /// </summary>
        public Error(int code, int type, string message, bool embeddedMessage)
        {
            this.errCode = code;
            this.errType = type;
            this.errorMsg = message;
            this.isEmbeddedMessage = embeddedMessage;
        }

        /// <summary>
        /// Read-only views over the values passed to the constructor.
        /// </summary>
        public int Code { get { return this.errCode; } }
        public int Type { get { return this.errType; } }
        public string Message { get { return this.errorMsg; } }
    }
}
