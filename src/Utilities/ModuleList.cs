/*
 * Builds a fixed, process-wide table that maps each ModuleID to a Module record, and answers
 * lookups against it through static methods. Each record is given a display name and an unsigned
 * integer, and many also get a list of LEDInfo entries, each with an LEDType, a Point, two
 * integers and a flag. A static field initializer creates the only instance; its private
 * constructor first registers every Module with AddModule and only then attaches LEDInfo entries
 * with AddLEDInfo, because that method finds modules by key. After construction no public member
 * writes to the table: GetName, GetImage and Get read it, returning "unknown", "unknown.png" or
 * null for ids that were never registered, and IsSlot and IsIO build on Get.
 */
using System.Collections.Generic;
using Microsoft.Maui.Graphics;

namespace RemotePLC.Utilities
{
    /// <summary>
    /// Singleton registry. The constructor is private and every public member is static, so callers
    /// can only read the table through the static methods below and can never create a second copy
    /// or add entries at run time.
    /// </summary>
    public class ModuleList {
        /// <summary>
        /// Lookup table keyed by ModuleID, holding one Module per key. It is filled only while the
        /// constructor runs and is read by every static method. The readonly modifier fixes the
        /// dictionary reference, not its contents; contents stay fixed only because AddModule and
        /// AddLEDInfo are private and called only from the constructor.
        /// </summary>
        readonly Dictionary<ModuleID, Module> modules = new Dictionary<ModuleID, Module>();

        /// <summary>
        /// The static initializer runs the private constructor once, before the first static method
        /// call completes. If the constructor throws, for example on a duplicate key in AddModule
        /// or an unregistered id in AddLEDInfo, the runtime reports a TypeInitializationException,
        /// and every later use of ModuleList fails the same way for the rest of the process.
        /// </summary>
        private static readonly ModuleList instance = new ModuleList();

        /// <summary>
        /// Fills the table in two phases: every AddModule call comes first and every AddLEDInfo
        /// call after it. The order is required because AddLEDInfo reads modules[id] through the
        /// indexer, which throws for a key that has not been added yet. A new model therefore needs
        /// its AddModule line in the first block before any of its LED lines can work.
        /// </summary>
        private ModuleList() {
            // Each Module gets the enum id, the name string returned by GetName, and an unsigned
            // integer passed through unchanged. Rows are grouped by that integer: the four
            // CPU_C0_10 ids here all get 0x210u.
            AddModule(new Module(ModuleID.CPU_C0_10DD1E_D, "C0-10DD1E-D", 0x210u));
            AddModule(new Module(ModuleID.CPU_C0_10DD2E_D, "C0-10DD2E-D", 0x210u));
            AddModule(new Module(ModuleID.CPU_C0_10DRE_D, "C0-10DRE-D", 0x210u));
            AddModule(new Module(ModuleID.CPU_C0_10ARE_D, "C0-10ARE-D", 0x210u));
            // The four CPU_C0_11 ids share 0x220u, following the same pattern as the group above.
            AddModule(new Module(ModuleID.CPU_C0_11DD1E_D, "C0-11DD1E-D", 0x220u));
            AddModule(new Module(ModuleID.CPU_C0_11DD2E_D, "C0-11DD2E-D", 0x220u));
            AddModule(new Module(ModuleID.CPU_C0_11DRE_D, "C0-11DRE-D", 0x220u));
            AddModule(new Module(ModuleID.CPU_C0_11ARE_D, "C0-11ARE-D", 0x220u));
            // All twelve CPU_C0_12 ids share 0x240u, including the _1_D and _2_D variants, so
            // those variants get the same integer as the plain ids.
            AddModule(new Module(ModuleID.CPU_C0_12DD1E_D, "C0-12DD1E-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DD2E_D, "C0-12DD2E-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DRE_D, "C0-12DRE-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12ARE_D, "C0-12ARE-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DD1E_1_D, "C0-12DD1E-1-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DD2E_1_D, "C0-12DD2E-1-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DRE_1_D, "C0-12DRE-1-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12ARE_1_D, "C0-12ARE-1-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DD1E_2_D, "C0-12DD1E-2-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DD2E_2_D, "C0-12DD2E-2-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12DRE_2_D, "C0-12DRE-2-D", 0x240u));
            AddModule(new Module(ModuleID.CPU_C0_12ARE_2_D, "C0-12ARE-2-D", 0x240u));
            // The six CPU_C2 ids share 0x280u; the _2 ids are registered as separate keys with
            // their own names, such as "C2-01CPU-2", not as aliases of the plain ids.
            AddModule(new Module(ModuleID.CPU_C2_01, "C2-01CPU", 0x280u));
            AddModule(new Module(ModuleID.CPU_C2_02, "C2-02CPU", 0x280u));
            AddModule(new Module(ModuleID.CPU_C2_03, "C2-03CPU", 0x280u));
            AddModule(new Module(ModuleID.CPU_C2_01_2, "C2-01CPU-2", 0x280u));
            AddModule(new Module(ModuleID.CPU_C2_02_2, "C2-02CPU-2", 0x280u));
            AddModule(new Module(ModuleID.CPU_C2_03_2, "C2-03CPU-2", 0x280u));
            // The four CPUIO_C2_14 ids share 0x801u.
            AddModule(new Module(ModuleID.CPUIO_C2_14D1, "C2-14D1", 0x801u));
            AddModule(new Module(ModuleID.CPUIO_C2_14D2, "C2-14D2", 0x801u));
            AddModule(new Module(ModuleID.CPUIO_C2_14DR, "C2-14DR", 0x801u));
            AddModule(new Module(ModuleID.CPUIO_C2_14AR, "C2-14AR", 0x801u));
            // The twelve CPUIO_C2_08 ids share 0x802u; their suffixes (4VC, 6C, 6V) only change
            // the key and name, not the integer.
            AddModule(new Module(ModuleID.CPUIO_C2_08D1_4VC, "C2-08D1-4VC", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08D2_4VC, "C2-08D2-4VC", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08DR_4VC, "C2-08DR-4VC", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08AR_4VC, "C2-08AR-4VC", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08D1_6C, "C2-08D1-6C", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08D2_6C, "C2-08D2-6C", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08DR_6C, "C2-08DR-6C", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08AR_6C, "C2-08AR-6C", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08D1_6V, "C2-08D1-6V", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08D2_6V, "C2-08D2-6V", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08DR_6V, "C2-08DR-6V", 0x802u));
            AddModule(new Module(ModuleID.CPUIO_C2_08AR_6V, "C2-08AR-6V", 0x802u));
            // These three CPUIO ids share 0x804u and get no AddLEDInfo call further down, so their
            // LED collection stays as the Module constructor left it.
            AddModule(new Module(ModuleID.CPUIO_C2_DCM, "C2-DCM", 0x804u));
            AddModule(new Module(ModuleID.CPUIO_C2_NRED, "C2-NRED", 0x804u));
            AddModule(new Module(ModuleID.CPUIO_C2_OPCUA, "C2-OPCUA", 0x804u));
            // ModuleID.INVALID is registered like any other id, under the name "Blank" with
            // 0x800u. As a result GetName(ModuleID.INVALID) returns "Blank" rather than "unknown",
            // and Get(ModuleID.INVALID) returns a real Module rather than null. Removing this row
            // would push INVALID onto the fallback paths of every lookup method.
            AddModule(new Module(ModuleID.INVALID, "Blank", 0x800u));
            // From here the IO_C0 rows do not share one integer per block. Values vary row by row
            // among 0x400u, 0x401u, 0x402u, 0x404u, 0x408u, 0x410u and 0x420u, so each row must be
            // checked on its own when one is added or moved.
            AddModule(new Module(ModuleID.IO_C0_04AD_1, "C0-04AD-1", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_04AD_2, "C0-04AD-2", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_04DA_1, "C0-04DA-1", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_04DA_2, "C0-04DA-2", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_04THM, "C0-04THM", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_04RTD, "C0-04RTD", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_04TRS, "C0-04TRS", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_04TRS_10, "C0-04TRS-10", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_08CDR, "C0-08CDR", 0x420u));
            AddModule(new Module(ModuleID.IO_C0_08NA, "C0-08NA", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_08ND3, "C0-08ND3", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_08ND3_1, "C0-08ND3-1", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_08NE3, "C0-08NE3", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_08SIM, "C0-08SIM", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_08TA, "C0-08TA", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_08TD1, "C0-08TD1", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_08TD2, "C0-08TD2", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_08TR, "C0-08TR", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_08TR_3, "C0-08TR-3", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_16CDD1, "C0-16CDD1", 0x420u));
            AddModule(new Module(ModuleID.IO_C0_16CDD2, "C0-16CDD2", 0x420u));
            AddModule(new Module(ModuleID.IO_C0_16ND3, "C0-16ND3", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_16NE3, "C0-16NE3", 0x401u));
            AddModule(new Module(ModuleID.IO_C0_16TD1, "C0-16TD1", 0x402u));
            AddModule(new Module(ModuleID.IO_C0_16TD2, "C0-16TD2", 0x402u));
            // Names are returned exactly as written here and do not always mirror the enum
            // identifier: IO_C0_04AD2DA_1 is registered as "C0-4AD2DA-1". Code that needs the
            // display text should call GetName instead of building it from the enum name.
            AddModule(new Module(ModuleID.IO_C0_04AD2DA_1, "C0-4AD2DA-1", 0x410u));
            AddModule(new Module(ModuleID.IO_C0_04AD2DA_2, "C0-4AD2DA-2", 0x410u));
            AddModule(new Module(ModuleID.IO_C0_04AD, "C0-04AD", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_08AD_1, "C0-08AD-1", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_08AD_2, "C0-08AD-2", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_16ADH_1, "C0-16ADH-1", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_16ADH_2, "C0-16ADH-2", 0x404u));
            AddModule(new Module(ModuleID.IO_C0_08DA_1, "C0-08DA-1", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_08DA_2, "C0-08DA-2", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_16DAH_1, "C0-16DAH-1", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_16DAH_2, "C0-16DAH-2", 0x408u));
            AddModule(new Module(ModuleID.IO_C0_08TD1_1, "C0-08TD1-1", 0x402u));
            // These two ids are the only ones given 0x400u. Like the analog ids above them (04AD,
            // 04DA, 08AD, 16ADH, 16DAH and others), they get no AddLEDInfo call, so their LED
            // collection keeps whatever Module starts with.
            AddModule(new Module(ModuleID.IO_C0_08SDD1, "C0-08SDD1", 0x400u));
            AddModule(new Module(ModuleID.IO_C0_08SDD2, "C0-08SDD2", 0x400u));

            // LED phase. Each call appends one LEDInfo to the named module's lstLEDs, so a
            // module's entries accumulate in the order the calls appear here. For IO_C0_08CDR the
            // result is a PWR entry at (9, 23), then an LED_X entry at (9, 161) and an LED_Y entry
            // at (9, 224), each built with 4 and 12.
            AddLEDInfo(ModuleID.IO_C0_08CDR, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08CDR, new LEDInfo(LEDType.LED_X, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08CDR, new LEDInfo(LEDType.LED_Y, new Point(9, 224), 4, 12, false));

            // IO_C0_08NA, like 08ND3 and 08NE3 below, gets LED_X for both entries at y 161 and
            // 224, where 08CDR pairs LED_X with LED_Y. Entries are stored exactly as given; the
            // type in each call sets the LEDType on its entry.
            AddLEDInfo(ModuleID.IO_C0_08NA, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08NA, new LEDInfo(LEDType.LED_X, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08NA, new LEDInfo(LEDType.LED_X, new Point(9, 224), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_08ND3, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08ND3, new LEDInfo(LEDType.LED_X, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08ND3, new LEDInfo(LEDType.LED_X, new Point(9, 224), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_08NE3, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08NE3, new LEDInfo(LEDType.LED_X, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08NE3, new LEDInfo(LEDType.LED_X, new Point(9, 224), 4, 12, false));

            // IO_C0_08TD1, 08TD2, 08TR and 08TA reuse the same three points as the blocks above,
            // but both non-PWR entries are LED_Y.
            AddLEDInfo(ModuleID.IO_C0_08TD1, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 224), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_08TD2, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 224), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_08TR, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08TR, new LEDInfo(LEDType.LED_Y, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08TR, new LEDInfo(LEDType.LED_Y, new Point(9, 224), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_08TA, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08TA, new LEDInfo(LEDType.LED_Y, new Point(9, 161), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_08TA, new LEDInfo(LEDType.LED_Y, new Point(9, 224), 4, 12, false));

            // IO_C0_04TRS and, below, IO_C0_08ND3_1 get only the PWR entry at (9, 23), so their
            // lstLEDs holds a single LEDInfo added here.
            AddLEDInfo(ModuleID.IO_C0_04TRS, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));

            AddLEDInfo(ModuleID.IO_C0_08ND3_1, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));

            // IO_C0_04TRS_10 gets a PWR entry plus four LED_Y entries that use 1 instead of 4 as
            // the first integer. They sit at y 48, 112, 174 and 237; the 16-point blocks below
            // reuse the same four y values.
            AddLEDInfo(ModuleID.IO_C0_04TRS_10, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_04TRS_10, new LEDInfo(LEDType.LED_Y, new Point(9, 48), 1, 12, false));
            AddLEDInfo(ModuleID.IO_C0_04TRS_10, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 1, 12, false));
            AddLEDInfo(ModuleID.IO_C0_04TRS_10, new LEDInfo(LEDType.LED_Y, new Point(9, 174), 1, 12, false));
            AddLEDInfo(ModuleID.IO_C0_04TRS_10, new LEDInfo(LEDType.LED_Y, new Point(9, 237), 1, 12, false));

            // IO_C0_16CDD1 and 16CDD2 place two LED_X entries at y 48 and 112 and two LED_Y
            // entries at y 174 and 237, all at x 9 with 4 and 12. Each block therefore yields five
            // entries: PWR followed by the four in this order.
            AddLEDInfo(ModuleID.IO_C0_16CDD1, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD1, new LEDInfo(LEDType.LED_X, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD1, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD1, new LEDInfo(LEDType.LED_Y, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD1, new LEDInfo(LEDType.LED_Y, new Point(9, 237), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_16CDD2, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD2, new LEDInfo(LEDType.LED_X, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD2, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD2, new LEDInfo(LEDType.LED_Y, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16CDD2, new LEDInfo(LEDType.LED_Y, new Point(9, 237), 4, 12, false));

            // IO_C0_16ND3 and 16NE3 use the same four points as 16CDD1 but make all four entries
            // LED_X.
            AddLEDInfo(ModuleID.IO_C0_16ND3, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16ND3, new LEDInfo(LEDType.LED_X, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16ND3, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16ND3, new LEDInfo(LEDType.LED_X, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16ND3, new LEDInfo(LEDType.LED_X, new Point(9, 237), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_16NE3, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16NE3, new LEDInfo(LEDType.LED_X, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16NE3, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16NE3, new LEDInfo(LEDType.LED_X, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16NE3, new LEDInfo(LEDType.LED_X, new Point(9, 237), 4, 12, false));

            // IO_C0_16TD1 and 16TD2 use the same four points again with all four entries LED_Y.
            AddLEDInfo(ModuleID.IO_C0_16TD1, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD1, new LEDInfo(LEDType.LED_Y, new Point(9, 237), 4, 12, false));

            AddLEDInfo(ModuleID.IO_C0_16TD2, new LEDInfo(LEDType.LED_PWR, new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_16TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 48), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 174), 4, 12, false));
            AddLEDInfo(ModuleID.IO_C0_16TD2, new LEDInfo(LEDType.LED_Y, new Point(9, 237), 4, 12, false));

            // IO_C0_08TR_3 keeps the four y positions of the 16-point blocks but builds each LED_Y
            // entry with 2 and 24 instead of 4 and 12. Copying a 16-point block for a new module
            // therefore means checking these two integers as well as the types.
            AddLEDInfo(ModuleID.IO_C0_08TR_3, new LEDInfo(LEDType.LED_PWR,  new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08TR_3, new LEDInfo(LEDType.LED_Y,    new Point(9, 48), 2, 24, false));
            AddLEDInfo(ModuleID.IO_C0_08TR_3, new LEDInfo(LEDType.LED_Y,    new Point(9, 112), 2, 24, false));
            AddLEDInfo(ModuleID.IO_C0_08TR_3, new LEDInfo(LEDType.LED_Y,    new Point(9, 174), 2, 24, false));
            AddLEDInfo(ModuleID.IO_C0_08TR_3, new LEDInfo(LEDType.LED_Y,    new Point(9, 237), 2, 24, false));

            // IO_C0_08SIM differs from the 16-point layout in both respects: its LED_X entries sit
            // at y 61, 124, 186 and 249, and each uses 2 and 25.
            AddLEDInfo(ModuleID.IO_C0_08SIM, new LEDInfo(LEDType.LED_PWR,   new Point(9, 23), 1, 0, false));
            AddLEDInfo(ModuleID.IO_C0_08SIM, new LEDInfo(LEDType.LED_X,     new Point(9, 61), 2, 25, false));
            AddLEDInfo(ModuleID.IO_C0_08SIM, new LEDInfo(LEDType.LED_X,     new Point(9, 124), 2, 25, false));
            AddLEDInfo(ModuleID.IO_C0_08SIM, new LEDInfo(LEDType.LED_X,     new Point(9, 186), 2, 25, false));
            AddLEDInfo(ModuleID.IO_C0_08SIM, new LEDInfo(LEDType.LED_X,     new Point(9, 249), 2, 25, false));

            // C0-10
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            // Each C0-10 block adds eight entries in a fixed order. It opens with a SWITCH_MODE2
            // entry at (59, 77), the only entry in the block whose flag is true. PWR, RUN and ERR
            // follow at x 29 with y 75, 87 and 99, a 12-unit step. The X and Y entries follow at x
            // 105.
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            // The last LED_Y entry of every C0-10 and C0-11 block uses 2 as its first integer,
            // where the other X and Y entries use 4. This entry is the only place in these blocks
            // where the two integers differ from 4 and 12.
            AddLEDInfo(ModuleID.CPU_C0_10DD1E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DD2E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10DRE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_10ARE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            // C0-11
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            // The C0-11 blocks repeat the C0-10 argument lists entry for entry, so the only
            // difference between the two families in this table is the key each list is attached
            // to.
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD1E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DD2E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11DRE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_X, new Point(105, 113), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 186), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_11ARE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 248), 2, 12, false));


            // C0-12
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            // Each C0-12 block has six entries: the same switch, PWR, RUN and ERR entries as
            // C0-10, then one LED_X entry at (105, 51) and one LED_Y entry at (105, 113). Where
            // C0-10 puts a second X entry at y 113, C0-12 puts its Y entry there.
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            // The _1_D variants get the same six argument lists as the plain C0-12 ids above.
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_1_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_1_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_1_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_1_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            // The _2_D variants repeat the same six argument lists again, so all twelve C0-12 ids
            // end with identical lstLEDs contents.
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD1E_2_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DD2E_2_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12DRE_2_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.SWITCH_MODE2, new Point(59, 77), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.LED_PWR, new Point(29, 75), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.LED_RUN, new Point(29, 87), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.LED_ERR, new Point(29, 99), 1, 0, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.LED_X, new Point(105, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPU_C0_12ARE_2_D, new LEDInfo(LEDType.LED_Y, new Point(105, 113), 4, 12, false));

            // C2-01CPU
            AddLEDInfo(ModuleID.CPU_C2_01, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // The C2 CPU blocks use SWITCH_MODE rather than SWITCH_MODE2 and set the flag to true
            // on every entry, unlike the C0 blocks where only the switch has it set. PWR, RUN and
            // ERR sit at x 35 with y 54, 64 and 74, a 10-unit step.
            AddLEDInfo(ModuleID.CPU_C2_01, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_01, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_01, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));

            // C2-02CPU
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // CPU_C2_02 inserts LED_BT at (35, 31) and LED_WLAN at (35, 42) between the switch and
            // PWR, so its PWR entry is fourth in lstLEDs rather than second as in CPU_C2_01. Code
            // that relies on entry position must allow for this.
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.LED_BT, new Point(35, 31), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.LED_WLAN, new Point(35, 42), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));

            // C2-03CPU
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // CPU_C2_03 has the same six entries as CPU_C2_02 plus an LED_SD entry at (65, 86),
            // appended last, for seven in total.
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_BT, new Point(35, 31), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_WLAN, new Point(35, 42), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03, new LEDInfo(LEDType.LED_SD, new Point(65, 86), 1, 0, true));

            // C2-01CPU-2
            AddLEDInfo(ModuleID.CPU_C2_01_2, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // The _2 CPU ids repeat the lists of their plain counterparts: CPU_C2_01_2 has four
            // entries like CPU_C2_01, and the two blocks below mirror CPU_C2_02 and CPU_C2_03.
            AddLEDInfo(ModuleID.CPU_C2_01_2, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_01_2, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_01_2, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));

            // C2-02CPU-2
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // CPU_C2_02_2 matches CPU_C2_02: six entries with BT and WLAN before PWR.
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.LED_BT, new Point(35, 31), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.LED_WLAN, new Point(35, 42), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_02_2, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));

            // C2-03CPU-2
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.SWITCH_MODE, new Point(18, 53), 1, 0, true));
            // CPU_C2_03_2 matches CPU_C2_03, ending with the LED_SD entry for seven entries.
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_BT, new Point(35, 31), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_WLAN, new Point(35, 42), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_PWR, new Point(35, 54), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_RUN, new Point(35, 64), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_ERR, new Point(35, 74), 1, 0, true));
            AddLEDInfo(ModuleID.CPU_C2_03_2, new LEDInfo(LEDType.LED_SD, new Point(65, 86), 1, 0, true));

            // CPUIO_C2_14D1
            AddLEDInfo(ModuleID.CPUIO_C2_14D1, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // The CPUIO_C2_14 blocks have no PWR, RUN or ERR entry, unlike the IO_C0 and CPU
            // blocks, so PWR is absent from their lstLEDs. They hold two LED_X entries at y 51 and
            // 112 and two LED_Y entries at y 185 and 247. The last uses 2, matching the final Y
            // entry of the C0-10 blocks.
            AddLEDInfo(ModuleID.CPUIO_C2_14D1, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14D1, new LEDInfo(LEDType.LED_Y, new Point(9, 185), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14D1, new LEDInfo(LEDType.LED_Y, new Point(9, 247), 2, 12, false));

            // CPUIO_C2_14D2
            AddLEDInfo(ModuleID.CPUIO_C2_14D2, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // Same four entries as CPUIO_C2_14D1.
            AddLEDInfo(ModuleID.CPUIO_C2_14D2, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14D2, new LEDInfo(LEDType.LED_Y, new Point(9, 185), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14D2, new LEDInfo(LEDType.LED_Y, new Point(9, 247), 2, 12, false));

            // CPUIO_C2_14DR
            AddLEDInfo(ModuleID.CPUIO_C2_14DR, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // Same four entries as CPUIO_C2_14D1.
            AddLEDInfo(ModuleID.CPUIO_C2_14DR, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14DR, new LEDInfo(LEDType.LED_Y, new Point(9, 185), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14DR, new LEDInfo(LEDType.LED_Y, new Point(9, 247), 2, 12, false));

            // CPUIO_C2_14AR
            AddLEDInfo(ModuleID.CPUIO_C2_14AR, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // Same four entries as CPUIO_C2_14D1.
            AddLEDInfo(ModuleID.CPUIO_C2_14AR, new LEDInfo(LEDType.LED_X, new Point(9, 112), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14AR, new LEDInfo(LEDType.LED_Y, new Point(9, 185), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_14AR, new LEDInfo(LEDType.LED_Y, new Point(9, 247), 2, 12, false));

            // CPUIO_C2_08D1_4VC
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_4VC, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // Each CPUIO_C2_08 block has two entries: LED_X at (9, 51) and LED_Y at (9, 112), both
            // with 4 and 12 and the flag false.
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_4VC, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08D2_4VC
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_4VC, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_4VC, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08DR_4VC
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_4VC, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_4VC, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08AR_4VC
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_4VC, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_4VC, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08D1_6C
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_6C, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // The 6C ids use the same two entries as the 4VC ids above.
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_6C, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08D2_6C
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_6C, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_6C, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08DR_6C
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_6C, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_6C, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08AR_6C
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_6C, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_6C, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08D1_6V
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_6V, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            // The 6V ids use the same two entries again. This is the last AddLEDInfo group, so
            // when the constructor returns, all twelve CPUIO_C2_08 ids have identical LED lists.
            AddLEDInfo(ModuleID.CPUIO_C2_08D1_6V, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08D2_6V
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_6V, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08D2_6V, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08DR_6V
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_6V, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08DR_6V, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));

            // CPUIO_C2_08AR_6V
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_6V, new LEDInfo(LEDType.LED_X, new Point(9, 51), 4, 12, false));
            AddLEDInfo(ModuleID.CPUIO_C2_08AR_6V, new LEDInfo(LEDType.LED_Y, new Point(9, 112), 4, 12, false));
        }
        
        /// <summary>
        /// Returns the name string stored at registration, for example "C2-01CPU" for
        /// ModuleID.CPU_C2_01. ContainsKey guards the indexer, so an unregistered id gives
        /// "unknown" instead of a KeyNotFoundException. A registered id never gives that fallback;
        /// ModuleID.INVALID, for instance, yields "Blank".
        /// </summary>
        public static string GetName(ModuleID id) {
            if (instance.modules.ContainsKey(id)) {
                return instance.modules[id].Name;
            }

            return "unknown";
        }

        /// <summary>
        /// Returns the Image value of the stored Module; how Module derives it is up to that class.
        /// Only ids missing from the table fall back to "unknown.png", so INVALID still returns
        /// whatever its own Module reports.
        /// </summary>
        public static string GetImage(ModuleID id) {
            if (instance.modules.ContainsKey(id)) {
                return instance.modules[id].Image;
            }

            return "unknown.png";
        }

        /// <summary>
        /// Returns the stored Module itself, so every call with the same id hands back the same
        /// object. Any change a caller makes to it, such as to its lstLEDs, is seen by every later
        /// caller. Unregistered ids return null, so callers must check for it, as IsSlot and IsIO
        /// do.
        /// </summary>
        public static Module Get(ModuleID id) {
            if (instance.modules.ContainsKey(id)) {
                return instance.modules[id];
            }

            return null;
        }

        /// <summary>
        /// Returns false when Get finds nothing. Otherwise the answer comes entirely from the
        /// Module's own IsCategory test with MAINCTG_SLOT, so this method adds only the null guard.
        /// </summary>
        public static bool IsSlot(ModuleID id) {
            var info = Get(id);

            if (info == null)
                return false;

            return info.IsCategory(ModuleCategory.MAINCTG_SLOT);
        }

        /// <summary>
        /// Same shape as IsSlot but tests MAINCTG_IO. Nothing in this class makes the two checks
        /// exclusive; each result depends only on what IsCategory reports for the stored Module.
        /// </summary>
        public static bool IsIO(ModuleID id) {
            var info = Get(id);

            if (info == null)
                return false;

            return info.IsCategory(ModuleCategory.MAINCTG_IO);
        }

        /// <summary>
        /// Keys the entry by the ID the Module itself reports. Dictionary.Add throws
        /// ArgumentException for a key that is already present; because this runs during type
        /// initialization, a repeated id surfaces as a TypeInitializationException on first use of
        /// ModuleList.
        /// </summary>
        private void AddModule(Module module) {
            modules.Add(module.ID, module);
        }

        /// <summary>
        /// Looks the module up with the indexer, which throws KeyNotFoundException when the id was
        /// never passed to AddModule, so registration must come first. Nothing here checks for
        /// repeats: calling it twice with equal arguments adds two entries to that module's
        /// lstLEDs.
        /// </summary>
        private void AddLEDInfo(ModuleID id, LEDInfo info) {
            modules[id].lstLEDs.Add(info);
        }
    }
}
