/*
 * Holds fixed drawing positions and labels for the markers on two slot images.
 * lstSlotTypeProperties lists 8 inputs X1–X8 followed by 6 outputs Y1–Y6, all at x 9.
 * lstSlot2TypeProperties lists status and port markers at x 29. The constructor fills both lists
 * once, and a static shared instance exposes them, so callers read the same objects. Each entry's
 * PinSet follows its label through the IO_PinNo setter.
 */
using Microsoft.Maui.Graphics;

namespace RemotePLC.Utilities.SystemMonitorModules
{
    internal class SlotCoordinates
    {
        public List<SlotTypeProperties> lstSlotTypeProperties { get; set; }
        public List<SlotTypeProperties> lstSlot2TypeProperties { get; set; }
        /// <summary>
        /// Created when the class is first used. The lists are public and settable, so a change
        /// made through this instance is seen by every caller that uses it.
        /// </summary>
        public static SlotCoordinates _SlotCoordinates = new();

        /// <summary>
        /// OK is 0 and the rest follow in order, ERR 1 up to Output 4.
        /// </summary>
        public enum Slot_TYPE
        {
            OK = 0,
            ERR,
            PORT,
            Input,
            Output
        };

        /// <summary>
        /// One marker: its kind, its position and its label, with PinSet derived from the label.
        /// </summary>
        public class SlotTypeProperties
        {
            /// <summary>
            /// Initializers run after this constructor, so IO_PinNo is still null here and PinSet
            /// starts at -1; IO_PinNo's setter then sets 1 for a "PWR" pin.
            /// </summary>
            public SlotTypeProperties()
            {
                if (IO_PinNo == "PWR") PinSet = 1;
                else PinSet = -1;
            }
            public Slot_TYPE _TYPE { get; set; }
            public Point Point { get; set; }
            /// <summary>
            /// Setting the label also sets PinSet: 1 only for exactly "PWR" (case-sensitive), -1
            /// otherwise. No label in this file is "PWR", so every entry built here has -1.
            /// </summary>
            public string IO_PinNo { get => _IO_PinNo; set { _IO_PinNo = value; PinSet = value == "PWR" ? 1 : -1; } }
            private string _IO_PinNo;
            /// <summary>
            /// Also writable directly, so it can differ from what the label implies if set after
            /// IO_PinNo.
            /// </summary>
            public int PinSet { get; set; }
        }

        /// <summary>
        /// Entries keep the order they are added in, so index 0 of the first list is X1 and index 8
        /// is Y1.
        /// </summary>
        public SlotCoordinates() 
        {
            lstSlotTypeProperties = new List<SlotTypeProperties>();
            //Input 8ea
            var _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 51), IO_PinNo = "X1" };
            lstSlotTypeProperties.Add( _SlotTypeProperties );
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 62), IO_PinNo = "X2" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 75), IO_PinNo = "X3" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 87), IO_PinNo = "X4" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 112), IO_PinNo = "X5" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 124), IO_PinNo = "X6" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 137), IO_PinNo = "X7" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Input, Point = new Point(9, 148), IO_PinNo = "X8" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);

            //Output 6ea
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 185), IO_PinNo = "Y1" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 198), IO_PinNo = "Y2" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 210), IO_PinNo = "Y3" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 222), IO_PinNo = "Y4" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 247), IO_PinNo = "Y5" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);
            _SlotTypeProperties = new SlotTypeProperties() { _TYPE = Slot_TYPE.Output, Point = new Point(9, 260), IO_PinNo = "Y6" };
            lstSlotTypeProperties.Add(_SlotTypeProperties);

            lstSlot2TypeProperties = new List<SlotTypeProperties>();
            // Second image: OK and ERR markers 12 apart, then TX and RX markers for two ports.
            var _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.OK, Point = new Point(29, 32), IO_PinNo = "ok" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
            _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.ERR, Point = new Point(29, 44), IO_PinNo = "ERR" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
            _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.PORT, Point = new Point(29, 56), IO_PinNo = "TX1" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
            _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.PORT, Point = new Point(29, 147), IO_PinNo = "RX1" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
            _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.PORT, Point = new Point(29, 167), IO_PinNo = "TX2" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
            _SlotTypeProperties2 = new SlotTypeProperties() { _TYPE = Slot_TYPE.PORT, Point = new Point(29, 257), IO_PinNo = "RX2" };
            lstSlot2TypeProperties.Add(_SlotTypeProperties2);
        }
    }
}
