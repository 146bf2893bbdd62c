/*
 * Returns a fixed list of sample ClickPLC entries instead of scanning for devices.
 */
using RemotePLC.Utilities;
using System.Collections.Generic;

namespace RemotePLC.Models
{
    public class PLCManager
    {
        public PLCManager()
        {
            
        }

        /// <summary>
        /// Builds seven entries with the four-argument constructor, each pairing a name that
        /// describes a slot layout with a CPU model. No Bluetooth scan takes place, and the list is
        /// rebuilt on every call.
        /// </summary>
        public static List<ClickPLC> BrowseOnBLE()
        {

            List<ClickPLC> lstClickPLCs = new List<ClickPLC>();


            ClickPLC clicPlc = new ClickPLC("2 EMPTY SLOTS", "192.168.1.1", ModuleID.CPU_C2_01_2,"00-00-00-00-00-01");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("1 EMPTY SLOT", "192.168.1.2", ModuleID.CPU_C2_01, "00-00-00-00-00-02");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("1 EMPTY 1 FILLED SLOT", "192.168.1.3", ModuleID.CPU_C2_02_2, "00-00-00-00-00-03");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("1 FILLED SLOT", "192.168.1.4", ModuleID.CPU_C2_02, "00-00-00-00-00-04");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("2 FILLED SLOT", "192.168.1.5", ModuleID.CPU_C2_03_2, "00-00-00-00-00-05");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("NO SLOT", "192.168.1.6", ModuleID.CPU_C0_10DD1E_D, "00-00-00-00-00-06");
            lstClickPLCs.Add(clicPlc);
            clicPlc = new ClickPLC("ONLY CPU", "192.168.1.7", ModuleID.CPU_C0_10DD2E_D, "00-00-00-00-00-07");
            lstClickPLCs.Add(clicPlc);


            return lstClickPLCs;
        }
    }

}
