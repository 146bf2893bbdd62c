/*
 * Holds the raw module table read from the PLC, up to nine entries in parallel arrays, and turns
 * it into ModuleData objects. ToModuleList resets the shared ModuleInformation and builds the
 * list. UpdateModuleInfo then fills that shared object slot by slot from the list and gives each
 * module its status. It must therefore follow ToModuleList and run before AnalogData reads input
 * counts from moduleInfo.slots.
 */
using RemotePLC.FENVOTIXComm;
using RemotePLC.Utilities;
using System;
using System.Collections.Generic;

using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;
using RemotePLC.Utilities.ModuleInfo;

namespace RemotePLC.Models
{
    public class ModuleInfo

    {
        /// <summary>
        /// Only the first nModuleCnt entries of each array are used.
        /// </summary>
        public UInt32 nModuleCnt = 0;

        public UInt32[] nModuleID = new UInt32[9];
        public Byte[] nInputNo = new Byte[9];
        public Byte[] nOutputNo = new Byte[9];
        public UInt32[] nAddressX = new UInt32[9];
        public UInt32[] nAddressY = new UInt32[9];
        public UInt32[] nFirmwareVersion = new UInt32[9];
        public String[] nModuleName = new String[9];
        public Boolean[] bBlankPLUSIO = new Boolean[9];

        public JsonData.SystemMonitorAnalogInfo[] analogInfo = new JsonData.SystemMonitorAnalogInfo[9];

        public List<ModuleData> ToModuleList()
        {

            moduleInfo = new ModuleInformation();

            List<ModuleData> lstModule = new List<ModuleData>();
            int index_I = 0;
            int index_S = 0;

            for (int i = 0; i < nModuleCnt; i++)
            {
                ModuleData m = new ModuleData();
                m.module = ModuleList.Get((ModuleID)nModuleID[i]);
                // Slot and non-slot modules are numbered separately: non-slot, non-slot, slot,
                // non-slot get 0, 1, 0, 2.
                m.index = m.module.IsSlot ? index_S++ : index_I++;
                m.InputCount = nInputNo[i];
                m.OutputCount = nOutputNo[i];

                m.analogInfo = this.analogInfo[i];

                m.bBlankPLUSIO = this.bBlankPLUSIO[i];

                lstModule.Add(m);
            }
            return lstModule;
        }

        public static ModuleInformation moduleInfo = new ModuleInformation();

        public static void UpdateModuleInfo(List<ModuleData> lstModules)
        {
            for(int i =0;i< lstModules.Count;i++)
            {
                moduleInfo.SetModuleInformation(i, lstModules[i].module.ID);
                lstModules[i].moduleStatus = moduleInfo.slots[i];
                // A module with no inputs or outputs loses its analog info, so its update call
                // then does nothing.
                if (lstModules[i].moduleStatus.nINMax == 0 && lstModules[i].moduleStatus.nOUTMax == 0)
                    lstModules[i].analogInfo = null;

                lstModules[i].update();
            }
                

        }
    }
}
