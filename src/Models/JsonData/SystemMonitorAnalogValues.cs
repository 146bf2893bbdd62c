/*
 * Groups analog channel settings by position, so the whole set deserializes from the setting
 * file's SystemMonitorAnalogValues node in one step.
 */
namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// Analog channel settings of the CPU, the I/O modules and the CPU slots.
    /// </summary>
    public class SystemMonitorAnalogValues
    {
        /// <summary>
        /// The CPU's own channels.
        /// </summary>
        public SystemMonitorAnalogInfo CPU { get; set; }
        /// <summary>
        /// IO1 to IO8 hold one I/O module each, by number.
        /// </summary>
        public SystemMonitorAnalogInfo IO1 { get; set; }
        public SystemMonitorAnalogInfo IO2 { get; set; }
        public SystemMonitorAnalogInfo IO3 { get; set; }
        public SystemMonitorAnalogInfo IO4 { get; set; }
        public SystemMonitorAnalogInfo IO5 { get; set; }
        public SystemMonitorAnalogInfo IO6 { get; set; }
        public SystemMonitorAnalogInfo IO7 { get; set; }
        public SystemMonitorAnalogInfo IO8 { get; set; }
        /// <summary>
        /// Slot0 and Slot1 are the two CPU slots.
        /// </summary>
        public SystemMonitorAnalogInfo Slot0 { get; set; }
        public SystemMonitorAnalogInfo Slot1 { get; set; }
    }
}
