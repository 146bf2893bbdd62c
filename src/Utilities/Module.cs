/*
 * Describes one module of the controller: its identity, its category bit flags and the LEDs drawn
 * on its picture. The category flags decide which image file is shown and which kind of module it
 * is (CPU, slot or IO). The ID decides CPU detection and the slot limit. The static getAnalogInfo
 * turns a module status, an input-type code and a channel index into the unit text and channel
 * label shown for an analog value. LEDInfo holds the position and per-LED on/off bytes that
 * HasInput and HasOutput scan.
 */
using RemotePLC.Utilities.ModuleInfo;
using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;
using Microsoft.Maui.Graphics;

namespace RemotePLC.Utilities
{
    public class Module
    {
        /// <summary>
        /// Input-type codes: 0–1 are current ranges and 2–3 are voltage ranges, matching the range
        /// checks in getAnalogInfo.
        /// </summary>
        public const int CURRENT_1 = 0;
        public const int CURRENT_2 = 1;
        public const int VOLTAGE_1 = 2;
        public const int VOLTAGE_2 = 3;

        public static bool IsCPUID(ModuleID id)
        {
            // The && binds tighter than ||, so this tests two separate ranges and relies on the
            // declared order of the ModuleID values.
            if (ModuleID.CPU_C0_12DD1E_2_D <= id && id <= ModuleID.CPU_C2_03_2 || ModuleID.CPU_C0_10DD1E_D <= id && id <= ModuleID.CPU_C0_12ARE_1_D)
                return true;
            else
                return false;
        }

        public ModuleID ID;
        public string Name;
        public uint Category;
        /// <summary>
        /// Starts empty, so HasInput and HasOutput are false until LEDs are added.
        /// </summary>
        public List<LEDInfo> lstLEDs = new List<LEDInfo>();

        public Module(ModuleID id, string name, uint category)
        {
            ID = id;
            Name = name;
            Category = category;
        }

        public string Image
        {
            get
            {
                // The CPU flag is tested first, then slot, then IO, so a category with several of
                // these bits gets the first match. For example, CPU plus IO bits with Name "ABC"
                // gives "CPU.$abc$.png".
                if ((Category & (uint)ModuleCategory.MAINCTG_CPU) != 0)
                {
                    return "CPU.$" + Name.ToLower() + "$.png";
                }
                if ((Category & (uint)ModuleCategory.MAINCTG_SLOT) != 0)
                {
                    return "Slot.$" + Name.ToLower() + "$.png";
                }

                if ((Category & (uint)ModuleCategory.MAINCTG_IO) != 0)
                {
                    return "IO.$" + Name.ToLower() + "$.png";
                }

                return "imagenotavailable.png";

            }
        }

        public bool IsCategory(ModuleCategory cat)
        {
            // True when any bit of cat is set in Category, so a mask holding several flags matches
            // if just one of them is present.
            return (Category & (uint)cat) != 0;
        }

        public bool HasInput 
        {
            get
            {
                // Returns on the first LED_X entry. The result depends only on the LED types, not
                // on their state bytes.
                foreach(var led in lstLEDs)
                {
                    if (led.type == LEDType.LED_X)
                        return true;
                }
                return false;
            }
        }

        public bool HasOutput
        {
            get
            {
                foreach (var led in lstLEDs)
                {
                    if (led.type == LEDType.LED_Y)
                        return true;
                }
                return false;
            }
        }

        public int SlotOffset(int SlotNo)
        {
            // Each slot step is 96 units and slot 0 maps to 0, so slot 2 gives 192. It does not
            // read any instance state.
            return SlotNo*96;
        }

        public bool IsSlotSupported
        {
            get
            {
                return IsCategory(ModuleCategory.SUBCTG_CPU_NOT_IO);
            }
        }

        public bool IsSlot
        {
            get
            {
                return IsCategory(ModuleCategory.MAINCTG_SLOT);
            }
        }
        public bool IsCPU
        {
            get
            {
                return IsCategory(ModuleCategory.MAINCTG_CPU);
            }
        }

        public int MaxSupportedSlots
        {
            get
            {
                // Only the six C2 CPU IDs allow slots: the plain variants allow one and the _2
                // variants allow two. Every other ID, including non-CPU modules, gives 0.
                switch (ID)
                {
                    case ModuleID.CPU_C2_01:
                    case ModuleID.CPU_C2_02:
                    case ModuleID.CPU_C2_03:
                        return 1;
                    case ModuleID.CPU_C2_01_2:
                    case ModuleID.CPU_C2_02_2:
                    case ModuleID.CPU_C2_03_2:
                        return 2;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Returns the unit text, a channel prefix and a 1-based channel number. Unknown input
        /// types give a single space as the unit so the label is never empty.
        /// </summary>
        public static (string OpUnit, string OpCH, int nCH) getAnalogInfo(ModuleStatus moduleStatus, int inputType, TemperatureUnit tempUnit, int nCHIndex)
        {
            var prefix = "CH";
            var CH = nCHIndex + 1;

            string OpUnit;
            switch (moduleStatus.nModuleID)
            {
                case ModuleID.IO_C0_04THM:
                    // THM codes 0–8 are temperatures and follow tempUnit. 10–14 give mV and 15
                    // gives V. Code 9 and any other code, including -1, give a blank unit.
                    if (0 <= inputType && inputType <= 8)
                    {
                        if (tempUnit == TemperatureUnit.Fahernheit)
                            OpUnit = $"F";
                        else
                            OpUnit = $"C";
                    }
                    else if (10 <= inputType && inputType <= 14)
                    {
                        OpUnit = $"mV";
                    }
                    else if (inputType == 15)
                    {
                        OpUnit = $"V";
                    }
                    else
                    {
                        OpUnit = " ";
                    }
                    break;
                case ModuleID.IO_C0_04RTD:
                    // RTD codes 0–5 are temperatures and 11–15 give ohms. Codes 6–10 and anything
                    // else give a blank unit.
                    if (0 <= inputType && inputType <= 5)
                    {
                        if (tempUnit == TemperatureUnit.Fahernheit)
                            OpUnit = $"F";
                        else
                            OpUnit = $"C";
                    }
                    else if (11 <= inputType && inputType <= 15)
                    {
                        OpUnit = $"Ω";
                    }
                    else
                    {
                        OpUnit = " ";
                    }
                    break;
                default:
                    // An inputType of -1 means no type was given, so a default is chosen from the
                    // module ID before the unit is worked out. CPU IDs default to voltage.
                    if (inputType == -1)
                    {
                        if (IsCPUID(moduleStatus.nModuleID))
                        {
                            inputType = VOLTAGE_1; // set default for CPU module dynamically to display in 'V'
                        }
                        else
                        {
                            switch (moduleStatus.nModuleID)
                            {
                                case ModuleID.IO_C0_04AD_1:
                                    inputType = CURRENT_1;
                                    break;
                                case ModuleID.IO_C0_04AD_2:
                                    inputType = VOLTAGE_2;
                                    break;
                                case ModuleID.IO_C0_04AD2DA_1:
                                    inputType = CURRENT_1;
                                    break;
                                case ModuleID.IO_C0_04AD2DA_2:
                                    inputType = VOLTAGE_2;
                                    break;

                                case ModuleID.IO_C0_04AD:
                                case ModuleID.IO_C0_04DA_1:
                                case ModuleID.IO_C0_04DA_2:
                                case ModuleID.IO_C0_04THM:
                                case ModuleID.IO_C0_04RTD:
                                case ModuleID.IO_C0_08AD_1:
                                case ModuleID.IO_C0_08AD_2:
                                case ModuleID.IO_C0_08DA_1:
                                case ModuleID.IO_C0_08DA_2:
                                case ModuleID.IO_C0_16ADH_1:
                                case ModuleID.IO_C0_16ADH_2:
                                    inputType = CURRENT_1; // set default for IO module dynamically to display in 'mA'
                                    break;
                                default:
                                    var rawId = (int)moduleStatus.nModuleID;
                                    // Unlisted IDs whose raw value falls in this range default to
                                    // voltage, and all others default to current.
                                    if (0x2010 <= rawId && rawId <= 0x2013)
                                        inputType = VOLTAGE_1; // set default for IO module dynamically to display in 'V'
                                    else
                                        inputType = CURRENT_1; // set default for IO module dynamically to display in 'mA'
                                    break;
                            }
                        }
                    }
                    // Codes 0–1 give mA and codes 2–3 give V. A code outside 0–3, as a caller
                    // might pass, gives a blank unit.
                    if (CURRENT_1 <= inputType && inputType <= CURRENT_2)
                    {
                        OpUnit = $"mA";
                    }
                    else if (VOLTAGE_1 <= inputType && inputType <= VOLTAGE_2)
                    {
                        OpUnit = $"V";
                    }
                    else
                    {
                        OpUnit = " ";
                    }

                    // Mixed modules with both inputs and outputs number channels 0–3 as inputs and
                    // the rest as outputs. For example, nCHIndex 5 gives CH 6, which becomes "OUT
                    // CH" 2. Modules without both keep "CH" and nCHIndex+1.
                    if (moduleStatus.nINMax > 0 && moduleStatus.nOUTMax > 0)
                    {
                        if (nCHIndex < 4)
                        {
                            prefix = "IN CH";
                        }
                        else
                        {
                            prefix = "OUT CH";
                            CH = CH - 4;
                        }
                    }

                    break;
            }
            return (OpUnit, prefix, CH);
        }
    }

    public class LEDInfo
    {
        public LEDType type;
        public Microsoft.Maui.Graphics.Point pt;
        public int count;
        public int offset;

        /// <summary>
        /// One byte per LED, sized from count. IsON treats only the value 1 as lit.
        /// </summary>
        public byte[] state;

        public bool isVertical;

        public LEDInfo(LEDInfo other)
        {
            this.type = other.type;
            this.pt = other.pt;
            this.count = other.count;
            this.offset = other.offset;
            this.isVertical = other.isVertical;

            // The copy gets a new zeroed state array rather than sharing the source's, so it
            // starts with every LED off.
            this.state = new byte[this.count];
        }
        public LEDInfo(LEDType Type, Point Pt, int Count, int Offset, bool Vertical = false)
        {
            type = Type;
            pt = Pt;
            count = Count;
            offset = Offset;
            isVertical = Vertical;

            state = new byte[count];
        }

        public bool IsON(int index)
        {
            if (state == null)
                return false;

            // An index past the end of state reads as off instead of throwing.
            if (state.Length <= index)
                return false;

            return state[index] == 1;
        }

        public bool IsOFF(int index) { return !IsON(index); }
    }
}
