/*
 * Turns a module ID into a per-slot record of IO point and channel counts plus a MODULE_TYPE
 * category. ModuleInformation owns a fixed array of 11 slots. SetModuleInformation creates a slot
 * on first use and resets its counts. A switch over ModuleID then fills the counts and type for
 * the IDs it knows. Any other ID ends as E_MODULE_UNKNOWN with all counts zero. The records are
 * plain public fields, so callers read them straight from slots after the call.
 */
namespace RemotePLC.Utilities.ModuleInfo
{
    /// <summary>
    /// Mutable record for one slot; all fields are public and written by
    /// ModuleInformation.SetModuleInformation.
    /// </summary>
    public class ModuleStatus
    {
        /// <summary>
        /// Holds the ID passed in the last SetModuleInformation call for this slot.
        /// </summary>
        public ModuleID nModuleID;
        public MODULE_TYPE moduletype;
        public int nXMax;       // number of Input  Points
        public int nYMax;       // number of Output Points
        /// <summary>
        /// Analog input channel count. The switch sets it for the analog-input, analog in/out and
        /// analog CPU types and leaves it 0 elsewhere.
        /// </summary>
        public int nINMax;
        /// <summary>
        /// Analog output channel count, set the same way for the analog-output and in/out types.
        /// </summary>
        public int nOUTMax;
    }

    public class ModuleInformation
    {
        /// <summary>
        /// Eleven entries, all null until SetModuleInformation fills them. slotIndex must be 0
        /// through 10, or the array access throws IndexOutOfRangeException.
        /// </summary>
        public ModuleStatus[] slots = new ModuleStatus[11];

        /// <summary>
        /// Zeroes the four counts and marks the ID INVALID but leaves moduletype unchanged; the
        /// caller assigns both ID and type right after. This way no count from a slot's previous
        /// module survives.
        /// </summary>
        void SetDefaultValueToModuleStaus(ModuleStatus moduleStatus)
        {
            moduleStatus.nModuleID = ModuleID.INVALID;
            moduleStatus.nXMax = 0;
            moduleStatus.nYMax = 0;
            moduleStatus.nINMax = 0;
            moduleStatus.nOUTMax = 0;
        }

        public void SetModuleInformation(int slotIndex, ModuleID moduleID)
        {
            // The existing object is reused rather than replaced, so a reference already taken
            // from slots sees the new values.
            if (slots[slotIndex] == null)
            {
                slots[slotIndex] = new ModuleStatus();
            }
            ModuleStatus moduleStatus = slots[slotIndex];
            SetDefaultValueToModuleStaus(moduleStatus);

            moduleStatus.nModuleID = moduleID;
            moduleStatus.moduletype = Module.IsCPUID(moduleID) ? MODULE_TYPE.E_CPU : MODULE_TYPE.E_MODULE_SLOT;

            // Every branch, default included, assigns moduletype, so the category after this call
            // is the one chosen below. Counts a branch does not name keep the zero from the reset.
            switch (moduleID)
            {
                case ModuleID.IO_C0_08ND3:
                case ModuleID.IO_C0_08ND3_1:
                case ModuleID.IO_C0_08NA:
                case ModuleID.IO_C0_08NE3:
                case ModuleID.IO_C0_08SIM:
                    moduleStatus.nXMax = 8;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_INPUT_08;
                    break;
                case ModuleID.IO_C0_16ND3:
                case ModuleID.IO_C0_16NE3:
                    moduleStatus.nXMax = 16;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_INPUT_16;
                    break;
                case ModuleID.IO_C0_04TRS:
                case ModuleID.IO_C0_04TRS_10:
                    moduleStatus.nYMax = 4;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_OUTPUT_04;
                    break;
                case ModuleID.IO_C0_08TD1:
                case ModuleID.IO_C0_08TD1_1:
                case ModuleID.IO_C0_08TD2:
                case ModuleID.IO_C0_08TA:
                case ModuleID.IO_C0_08TR:
                case ModuleID.IO_C0_08TR_3:
                    moduleStatus.nYMax = 8;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_OUTPUT_08;
                    break;

                case ModuleID.IO_C0_16TD1:
                case ModuleID.IO_C0_16TD2:
                    moduleStatus.nYMax = 16;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_OUTPUT_16;
                    break;

                // Mixed digital module: 4 inputs plus 4 outputs, giving the 8 points of
                // E_MODULE_IN_OUTPUT_08.
                case ModuleID.IO_C0_08CDR:
                    moduleStatus.nXMax = 4;
                    moduleStatus.nYMax = 4;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_IN_OUTPUT_08;
                    break;

                // 8 inputs plus 8 outputs, 16 points in all.
                case ModuleID.IO_C0_16CDD1:
                case ModuleID.IO_C0_16CDD2:
                    moduleStatus.nXMax = 8;
                    moduleStatus.nYMax = 8;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_IN_OUTPUT_16;
                    break;

                // These IDs are listed but get the same result as an unlisted ID: E_MODULE_UNKNOWN
                // with zero counts.
                case ModuleID.IO_C0_08SDD1:
                case ModuleID.IO_C0_08SDD2:
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_UNKNOWN;
                    break;

                case ModuleID.IO_C0_04AD:
                case ModuleID.IO_C0_04AD_1:
                case ModuleID.IO_C0_04AD_2:
                    moduleStatus.nINMax = 4;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_IN_04;
                    break;
                case ModuleID.IO_C0_08AD_1:
                case ModuleID.IO_C0_08AD_2:
                    moduleStatus.nINMax = 8;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_IN_08;
                    break;

                // Four input channels, as on the plain 4-channel analog modules, but typed
                // E_MODULE_ANALOG_IN_SP so callers can tell them apart.
                case ModuleID.IO_C0_04THM:
                case ModuleID.IO_C0_04RTD:
                    moduleStatus.nINMax = 4;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_IN_SP;
                    break;

                // 4 analog inputs and 2 analog outputs on one module.
                case ModuleID.IO_C0_04AD2DA_1:
                case ModuleID.IO_C0_04AD2DA_2:
                    moduleStatus.nINMax = 4;
                    moduleStatus.nOUTMax = 2;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_INOUT;
                    break;

                case ModuleID.IO_C0_04DA_1:
                case ModuleID.IO_C0_04DA_2:
                    moduleStatus.nOUTMax = 4;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_OUT_04;
                    break;
                case ModuleID.IO_C0_08DA_1:
                case ModuleID.IO_C0_08DA_2:
                    moduleStatus.nOUTMax = 8;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_OUT_08;
                    break;

                case ModuleID.IO_C0_16ADH_1:
                case ModuleID.IO_C0_16ADH_2:
                    moduleStatus.nINMax = 16;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_IN_16;
                    break;

                case ModuleID.IO_C0_16DAH_1:
                case ModuleID.IO_C0_16DAH_2:
                    moduleStatus.nOUTMax = 16;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_OUT_16;
                    break;

                // 8 digital inputs and 6 outputs, the same counts the 10 and 11 CPU IDs below
                // receive.
                case ModuleID.CPUIO_C2_14D1:
                case ModuleID.CPUIO_C2_14D2:
                case ModuleID.CPUIO_C2_14DR:
                case ModuleID.CPUIO_C2_14AR:
                    moduleStatus.nXMax = 8;
                    moduleStatus.nYMax = 6;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_IN_08_OUT_06;
                    break;

                // 4 digital inputs, 4 outputs, 2 analog inputs and 2 analog outputs. The _6C/_6V
                // group below differs only by having 4 analog inputs and its own type.
                case ModuleID.CPUIO_C2_08D1_4VC:
                case ModuleID.CPUIO_C2_08D2_4VC:
                case ModuleID.CPUIO_C2_08DR_4VC:
                case ModuleID.CPUIO_C2_08AR_4VC:
                    moduleStatus.nXMax = 4;
                    moduleStatus.nYMax = 4;
                    moduleStatus.nINMax = 2;
                    moduleStatus.nOUTMax = 2;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_INOUT_08_04;
                    break;

                case ModuleID.CPUIO_C2_08D1_6C:
                case ModuleID.CPUIO_C2_08D2_6C:
                case ModuleID.CPUIO_C2_08DR_6C:
                case ModuleID.CPUIO_C2_08AR_6C:
                case ModuleID.CPUIO_C2_08D1_6V:
                case ModuleID.CPUIO_C2_08D2_6V:
                case ModuleID.CPUIO_C2_08DR_6V:
                case ModuleID.CPUIO_C2_08AR_6V:
                    moduleStatus.nXMax = 4;
                    moduleStatus.nYMax = 4;
                    moduleStatus.nINMax = 4;
                    moduleStatus.nOUTMax = 2;
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_ANALOG_INOUT_08_06;
                    break;

                // These three get no IO counts; only the type tells them apart.
                case ModuleID.CPUIO_C2_DCM:
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_DCM;
                    break;
                case ModuleID.CPUIO_C2_NRED:
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_NRED;
                    break;
                case ModuleID.CPUIO_C2_OPCUA:
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_OPCUA;
                    break;

                // 8 inputs and 6 outputs, typed E_CPU_NORMAL.
                case ModuleID.CPU_C0_10DD1E_D:
                case ModuleID.CPU_C0_10DD2E_D:
                case ModuleID.CPU_C0_10DRE_D:
                case ModuleID.CPU_C0_10ARE_D:
                case ModuleID.CPU_C0_11DD1E_D:
                case ModuleID.CPU_C0_11DD2E_D:
                case ModuleID.CPU_C0_11DRE_D:
                case ModuleID.CPU_C0_11ARE_D:
                    moduleStatus.nXMax = 8;
                    moduleStatus.nYMax = 6;
                    moduleStatus.moduletype = MODULE_TYPE.E_CPU_NORMAL;
                    break;

                // This group and the next share E_CPU_ANALOG; only nINMax tells them apart: 2
                // here, 4 for the _1 and _2 variants.
                case ModuleID.CPU_C0_12DD1E_D:
                case ModuleID.CPU_C0_12DD2E_D:
                case ModuleID.CPU_C0_12DRE_D:
                case ModuleID.CPU_C0_12ARE_D:
                    moduleStatus.nXMax = 4;
                    moduleStatus.nYMax = 4;
                    moduleStatus.nINMax = 2;
                    moduleStatus.nOUTMax = 2;
                    moduleStatus.moduletype = MODULE_TYPE.E_CPU_ANALOG;
                    break;

                case ModuleID.CPU_C0_12DD1E_2_D:
                case ModuleID.CPU_C0_12DD2E_2_D:
                case ModuleID.CPU_C0_12DRE_2_D:
                case ModuleID.CPU_C0_12ARE_2_D:
                case ModuleID.CPU_C0_12DD1E_1_D:
                case ModuleID.CPU_C0_12DD2E_1_D:
                case ModuleID.CPU_C0_12DRE_1_D:
                case ModuleID.CPU_C0_12ARE_1_D:
                    moduleStatus.nXMax = 4;
                    moduleStatus.nYMax = 4;
                    moduleStatus.nINMax = 4;
                    moduleStatus.nOUTMax = 2;
                    moduleStatus.moduletype = MODULE_TYPE.E_CPU_ANALOG;
                    break;

                // CPUs with no on-board IO: the type is set and all counts stay 0.
                case ModuleID.CPU_C2_01:
                case ModuleID.CPU_C2_02:
                case ModuleID.CPU_C2_03:
                case ModuleID.CPU_C2_01_2:
                case ModuleID.CPU_C2_02_2:
                case ModuleID.CPU_C2_03_2:
                    moduleStatus.moduletype = MODULE_TYPE.E_CPU_NOTIO;
                    break;

                // Any other ID, including one Module.IsCPUID classes as a CPU, lands here and
                // becomes E_MODULE_UNKNOWN.
                default:
                    moduleStatus.moduletype = MODULE_TYPE.E_MODULE_UNKNOWN;
                    break;
            }
        }


       
         /// <summary>
         /// Leaves every slot null; SetModuleInformation is the only code here that fills them.
         /// </summary>
         public ModuleInformation()
        {
           
        }
    }
}
