/*
 * Pairs a name with a list of MonitorItem entries.
 */
using System;
using System.Collections.Generic;

namespace RemotePLC.Models
{
    public class MonitorList
    {
        public String Name { get; set; }

        public List<MonitorItem> lstItems { get; set; }
    }
}
