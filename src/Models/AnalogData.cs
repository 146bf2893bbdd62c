/*
 * Works out, per slot, how many analog words to read, then reads the analog physical values into a
 * fixed grid of 11 slots by 24 values. The constructor takes the module list built by
 * ClickPLC.GetModuleInformation and uses list position directly as slot number, with position 0
 * the CPU. It takes the comm layer from ClickPLC.SelectedPLC, so a PLC must be selected first.
 * UpdateSlotDetails fills the per-slot arrays once. ReadPhysicalValues relies on those arrays,
 * plus ModuleInfo.moduleInfo slot data, on every call.
 */
using RemotePLC.FENVOTIXComm;
using RemotePLC.Utilities;
using System;
using System.Collections.Generic;

using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;

namespace RemotePLC.Models
{
    public class AnalogData
    {
        private readonly FENVOTIXComm.FENVOTIXComm FenvotixComm;

        public readonly List<ModuleData> _lstModules;
        /// <summary>
        /// Words to read per slot. The constructor sets -1, and any value of 0 or less means the
        /// slot has nothing to read. Otherwise the value is twice the channel count, so 8 channels
        /// give 16.
        /// </summary>
        public readonly Int32[] m_nAnalogLowDataSPDReadSize = new Int32[11];
        /// <summary>
        /// True for positions holding a populated PLUS IO module; these are addressed by their own
        /// PLUS IO index rather than by slot number.
        /// </summary>
        public readonly bool[] m_bPLUSIO = new bool[11];
        /// <summary>
        /// True for PLUS IO positions marked blank; these are never read but still count toward the
        /// PLUS IO index.
        /// </summary>
        public readonly bool[] m_bBlankPLUSIO = new bool[11];
        /// <summary>
        /// Analog input and output channel counts, set only for the PLUS IO models listed in
        /// UpdateSlotDetails and left 0 elsewhere.
        /// </summary>
        public readonly Int32[] m_nAnalogInCnt = new Int32[11];
        public readonly Int32[] m_nAnalogOutCnt = new Int32[11];
        /// <summary>
        /// Twenty-four values per slot: inputs start at index 0 and outputs at index 8, so a
        /// 16-channel output module ends at index 23.
        /// </summary>
        public readonly UInt16[,] physicalValues = new UInt16[11, 24];

        public AnalogData(List<ModuleData> lstModules)
        {
            _lstModules = lstModules;
            FenvotixComm = ClickPLC.SelectedPLC.FenvotixComm;

            for (int i = 0; i < 11; i++)
            {
                m_nAnalogLowDataSPDReadSize[i] = -1;
                m_bPLUSIO[i] = false;
                m_nAnalogInCnt[i] = 0;
                m_nAnalogOutCnt[i] = 0;
            }

            // Must run after the reset loop, because it only writes entries for slots it
            // recognises.
            UpdateSlotDetails();
        }
        private void UpdateSlotDetails()
        {

            // Starts at position 1 because position 0 is the CPU, which is handled after the loop.
            for (int i = 1; i < _lstModules.Count; ++i)
            {
                ModuleData module = _lstModules[i];

                ModuleID id = module.module.ID;
                uint category = module.module.Category;
                UInt16 category_detail;
                category_detail = (UInt16)(category & (uint)ModuleCategory.SUBCTG);

                // Modules taking this branch never reach the analog I/O branch below, even if
                // their subcategory bits would match it.
                if (((category & (uint)ModuleCategory.MAINCTG) & (uint)ModuleCategory.MAINCTG_SLOT) != 0)       //PLUS IO
                {
                    if(!_lstModules[i].bBlankPLUSIO)
                    {
                        m_bPLUSIO[i] = true;
                    }
                    else
                    {
                        // A blank PLUS IO module skips read-size setup, so its size stays -1.
                        m_bBlankPLUSIO[i] = true;                       
                        continue;
                    }

                    // Only combined digital/analog PLUS IO modules get a read size; other PLUS IO
                    // modules stay flagged but keep -1.
                    if ((category_detail & (uint)ModuleCategory.SUBCTG_SLOT_DIG_ANLG_INOUT) != 0)
                    {
                        // Every listed model reads 8 channels. An unlisted model keeps this
                        // default with zero in/out counts, so each such module reads 16 words.
                        Int32 nReadCount = 8;

                        switch (id)
                        {

                            case ModuleID.CPUIO_C2_08D1_4VC:
                            case ModuleID.CPUIO_C2_08D2_4VC:
                            case ModuleID.CPUIO_C2_08DR_4VC:
                            case ModuleID.CPUIO_C2_08AR_4VC:
                                // AnalogIn 2, AnalogOut 2
                                m_nAnalogInCnt[i] = 2;
                                m_nAnalogOutCnt[i] = 2;
                                nReadCount = 8;
                                break;

                            case ModuleID.CPUIO_C2_08D1_6C:
                            case ModuleID.CPUIO_C2_08D2_6C:
                            case ModuleID.CPUIO_C2_08DR_6C:
                            case ModuleID.CPUIO_C2_08AR_6C:
                            case ModuleID.CPUIO_C2_08D1_6V:
                            case ModuleID.CPUIO_C2_08D2_6V:
                            case ModuleID.CPUIO_C2_08DR_6V:
                            case ModuleID.CPUIO_C2_08AR_6V:
                                // AnalogIn 4, AnalogOut 2
                                m_nAnalogInCnt[i] = 4;
                                m_nAnalogOutCnt[i] = 2;
                                nReadCount = 8;
                                break;
                        }

                        m_nAnalogLowDataSPDReadSize[i] = nReadCount * 2;
                    }
                }
                else if ((category_detail & (uint)ModuleCategory.SUBCTG_IO_ANLGIN) != 0 || (category_detail & (uint)ModuleCategory.SUBCTG_IO_ANLGOUT) != 0 || (category_detail & (uint)ModuleCategory.SUBCTG_IO_ANLGINOUT) != 0)
                {
                    // Unlisted analog models fall back to 4 channels. A 16ADH module reads 16
                    // channels, giving a read size of 32.
                    Int32 nReadCount = 4;

                    switch (id)
                    {
                        case ModuleID.IO_C0_04AD:
                        case ModuleID.IO_C0_04AD_1:
                        case ModuleID.IO_C0_04AD_2:

                        case ModuleID.IO_C0_04DA_1:
                        case ModuleID.IO_C0_04DA_2:
                            nReadCount = 4;
                            break;

                        case ModuleID.IO_C0_04AD2DA_1:
                        case ModuleID.IO_C0_04AD2DA_2:
                            nReadCount = 6;
                            break;

                       case ModuleID.IO_C0_04THM:
                       case ModuleID.IO_C0_04RTD:
                            nReadCount = 4;
                            break;

                        case ModuleID.IO_C0_08AD_1:
                        case ModuleID.IO_C0_08AD_2:
                        case ModuleID.IO_C0_08DA_1:
                        case ModuleID.IO_C0_08DA_2:
                            nReadCount = 8;
                            break;

                        case ModuleID.IO_C0_16ADH_1:
                        case ModuleID.IO_C0_16ADH_2:
                        case ModuleID.IO_C0_16DAH_1:
                        case ModuleID.IO_C0_16DAH_2:
                            nReadCount = 16;
                            break;
                    }

                    m_nAnalogLowDataSPDReadSize[i] = nReadCount * 2;
                }
            }

            if (0 < _lstModules.Count)
            {
                // Position 0 is the CPU. Only analog-capable CPUs get a nonzero size, which just
                // enables the CPU read, since ReadPhysicalValues always asks for six values there.
                UInt16 category_detail = (UInt16)(_lstModules[0].module.Category & (uint)ModuleCategory.SUBCTG);
                if ((category_detail & (uint)ModuleCategory.SUBCTG_CPU_ANLG) != 0 || (category_detail & (uint)ModuleCategory.SUBCTG_CPU_ANLG_ETHER) != 0)
                {
                    m_nAnalogLowDataSPDReadSize[0] = 4;
                }

            }
        }
        /// <summary>
        /// Refreshes physicalValues for the CPU and for every slot 1 to 10 with a positive read
        /// size; other slots keep their previous values.
        /// </summary>
        public async System.Threading.Tasks.Task ReadPhysicalValues()
        {

            if (m_nAnalogLowDataSPDReadSize[0] > 0)
            {
                var physicalVal = FenvotixComm.GetAnalogPhysicalValue(0, 6);
                var results = physicalVal.Result;
                if (results != null)
                {
                    // Six CPU values are split at 4. Values 0-3 go to indexes 0-3, and values 4-5
                    // go to indexes 8-9 (4 + 8 - 4 = 8).
                    int count = 4;

                    for (int i = 0; i < 6; ++i)
                    {
                        if (i < count)
                        {
                            physicalValues[0, i] = results[i];
                        }
                        else
                        {
                            physicalValues[0, i + (8 - count)] = results[i];
                        }
                    }
                }

            }
            // Counts the PLUS IO positions passed so far. It serves as the index for the next PLUS
            // IO read and as the offset subtracted from slot numbers for other modules.
            int nPlusIOSlotCount = 0;

            for (int nSlotNo = 1; nSlotNo < 11; ++nSlotNo)
            {
           
                if (m_nAnalogLowDataSPDReadSize[nSlotNo] <= 0)
                {
                    // A PLUS IO slot with nothing to read must still advance the count, or later
                    // slots would be addressed at the wrong index.
                    if (m_bPLUSIO[nSlotNo] || m_bBlankPLUSIO[nSlotNo])
                        nPlusIOSlotCount++;
                    continue;
                }

                try
                {
                    var nReadSize =
                        m_nAnalogLowDataSPDReadSize[nSlotNo];
                    UInt16[]? results = null;
                    if (m_bPLUSIO[nSlotNo])
                    {
                        // PLUS IO reads pass the full word count and the PLUS IO index; the count
                        // advances only after the call returns.
                        results = await FenvotixComm.GetIOPLUSAnalogPhysicalValue(nPlusIOSlotCount, nReadSize);
                        nPlusIOSlotCount++;
                    }
                    else
                    {
                        // Other modules are addressed by slot number minus the PLUS IO positions
                        // before them, and pass the channel count, which is half the word size.
                        // For example, slot 3 after two PLUS IO slots is requested as 1.
                        results =await FenvotixComm.GetAnalogPhysicalValue(nSlotNo - nPlusIOSlotCount, nReadSize / 2);
                    }

                    for (int i = 0; i < results.Length; ++i)
                    {
                        if (m_bPLUSIO[nSlotNo])
                        {
                            physicalValues[nSlotNo, i] = results[i] ;
                        }
                        else
                        {
                            // The input count comes from ModuleInfo.moduleInfo, so
                            // ModuleInfo.UpdateModuleInfo must have filled this slot first. Values
                            // past it are outputs shifted to start at index 8: with 4 inputs and 6
                            // values, values 4 and 5 land at 8 and 9.
                            int nInCount = ModuleInfo.moduleInfo.slots[nSlotNo].nINMax;
                            if (i < nInCount)
                            {
                                physicalValues[nSlotNo, i] = results[i];
                            }
                            else
                            {
                                physicalValues[nSlotNo, i + 8 - nInCount] = results[i];
                            }
                        }
                    }

                }
                catch
                {
                    // Any failure for a slot zeroes all 24 of its values, and the loop moves on to
                    // the next slot.
                    for (int k = 0; k < 24; k++)
                    {
                        physicalValues[nSlotNo, k] = 0;
                    }
                }

            }

        }
    }
}
