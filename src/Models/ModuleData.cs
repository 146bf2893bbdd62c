/*
 * Holds one module's data as reported by the PLC: its Module definition, position index, I/O
 * counts and buffers, status and analog configuration. Assigning module copies its LEDs into
 * lstLEDs. After ModuleInfo.UpdateModuleInfo supplies moduleStatus, update derives per-channel
 * units and register labels.
 */
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models.JsonData;
using RemotePLC.Utilities;
using System;
using System.Collections.Generic;

using RemotePLC.Utilities.ModuleInfo;
using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;

namespace RemotePLC.Models
{
    public class ModuleData
    {
        Module _module;
        /// <summary>
        /// Slot and non-slot modules are counted separately by ModuleInfo.ToModuleList.
        /// </summary>
        public int index;
        public int InputCount;
        public int OutputCount;

        public List<LEDInfo> lstLEDs = new List<LEDInfo>();
        
        public byte[] Input;
        public byte[] Output;
        public ModuleStatus moduleStatus;
        public SystemMonitorAnalogInfo analogInfo;  //Use this to store the complete analog info
        public bool bBlankPLUSIO;
        public String[] analogValues;
        public String[]? units;
        public String[]? analogRegisters;
        public Module module
        {
            get
            {
                return _module;
            }
            // Each assignment appends the new module's LEDs to the existing list rather than
            // replacing it.
            set
            {
                _module = value;
                foreach(var led in _module.lstLEDs)
                {
                    lstLEDs.Add(new LEDInfo(led));
                }
            }
        }



        public ModuleData()
        {

        }
        /// <summary>
        /// Does nothing unless analog config entries and moduleStatus are both present. Otherwise
        /// it rebuilds units and analogRegisters with one entry per config entry.
        /// </summary>
        public void update()
        {
            if (analogInfo !=null && analogInfo.ConfigData !=null && analogInfo.ConfigData.Count>0 && this.moduleStatus!=null)
            {
                units = new string[analogInfo.ConfigData.Count];
                analogRegisters = new string[analogInfo.ConfigData.Count];

                int i = 0;

                foreach(var m in analogInfo.ConfigData)
                {
                    // An inputType of -1 means the stored unit is passed instead; the call returns
                    // a unit text, a channel prefix and a channel number.
                    var (unit, channelPrefix, channelNo) = Module.getAnalogInfo(moduleStatus, (m.inputType == -1) ? m.unit : m.inputType, (TemperatureUnit)analogInfo.TemperatureUnit, i); //temperature unit

                    this.units[i] = unit;
                    // The label is the prefix, the channel number and the address in brackets, so
                    // prefix P, channel 2 and address A give P2[A].
                    this.analogRegisters[i] = channelPrefix +""+channelNo+"["+m.address+"]";

                    i++;    
                }
            }
        }
    }
}
