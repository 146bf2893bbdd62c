/*
 * Holds fixed tables of labelled positions for several controller layouts, built in the
 * constructor and shared through a static instance. The constructor fills five lists of
 * CPUTypeProperties in one pass. Each entry pairs a CPU_TYPE category with a Point and a text
 * label, and the label's setter derives PinSet from that label. Nothing in this file reads the
 * tables back or changes them after construction, so what the constructor writes is what readers
 * of the lists see. The lists are public and settable, so changes made through _CPUCoordinates are
 * visible to every holder of that same instance.
 */
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;

namespace RemotePLC.Utilities.SystemMonitorModules
{
    /// <summary>
    /// The five lists are independent: every entry is its own object, even where two lists repeat
    /// the same type, position and label, so editing an entry in one list leaves the matching entry
    /// in another unchanged.
    /// </summary>
    class CPUCoordinates
    {
       /// <summary>
       /// BT is the first member and so the default value; an entry whose _TYPE is never assigned
       /// reads as BT.
       /// </summary>
       public enum CPU_TYPE
        {
            /// <summary>
            /// Member order fixes the underlying integers, BT = 0 up to PORT = 8, so inserting or
            /// reordering members changes those numbers wherever they are stored or compared as
            /// integers.
            /// </summary>
            BT, WLAN, PWR, RUN, ERR, SD, Input, Output, PORT
        }

        /// <summary>
        /// PinSet depends only on the label text, not on _TYPE; an entry whose _TYPE is PWR but
        /// whose IO_PinNo is "" still gets PinSet -1.
        /// </summary>
        public class CPUTypeProperties
        {
            /// <summary>
            /// This body runs before any object-initializer assignments, so IO_PinNo is still
            /// null here and PinSet starts at -1; setting IO_PinNo then sets PinSet from it.
            /// </summary>
            public CPUTypeProperties()
            {
                // This is the same exact, case-sensitive comparison that IO_PinNo's setter uses,
                // so both paths agree on which label gives 1.
                if (IO_PinNo == "PWR")
                    PinSet = 1;
                else
                    PinSet = -1;
            }
            /// <summary>
            /// _TYPE is not tied to IO_PinNo or PinSet, so changing it later leaves both as they
            /// were.
            /// </summary>
            public CPU_TYPE _TYPE { get; set; }
            /// <summary>
            /// X then Y. The tables pass whole numbers, and entries in one column share an X value,
            /// for example 30 or 106 in the first table, while Y increases through the column.
            /// </summary>
            public Point Point { get; set; }
            /// <summary>
            /// Every write overwrites PinSet. In an object initializer, a PinSet assignment placed
            /// before IO_PinNo is lost, while one placed after it survives. Writing null stores
            /// null and gives PinSet -1.
            /// </summary>
            public string IO_PinNo { get => _IO_PinNo; set { _IO_PinNo = value; PinSet = value == "PWR" ? 1 : -1; } }
            /// <summary>
            /// Writing this backing field directly skips the PinSet update.
            /// </summary>
            private string _IO_PinNo;
            /// <summary>
            /// Set in the constructor and by IO_PinNo's setter, and freely writable afterwards.
            /// </summary>
            public int PinSet { get; set; }
        }
        
        /// <summary>
        /// First table, 21 entries: three status entries (PWR, RUN, ERR) and four PORT entries at X
        /// 30, then inputs X1 to X8 and outputs Y1 to Y6 at X 106. No label here equals "PWR", so
        /// all 21 entries start with PinSet -1.
        /// </summary>
        public List<CPUTypeProperties> lstCPUTypeProperties { get; set; }

        /// <summary>
        /// Second table, 19 entries. It follows the first table's layout but has one port pair
        /// instead of two.
        /// </summary>
        public List<CPUTypeProperties> lstCPU2TypeProperties { get; set; }

        /// <summary>
        /// Third table, five entries: status entries at X 35 and ports at X 27. Here RUN and ERR
        /// carry their own names as labels, where the first two tables leave those labels empty.
        /// </summary>
        public List<CPUTypeProperties> lstCPU3TypeProperties { get; set; }

        /// <summary>
        /// Fourth table, five entries, all at X 35, with BT and WLAN placed above PWR (Y 30 and 42,
        /// before 54). BT and WLAN carry the labels "TX" and "RX", so a search by label in this
        /// list finds them rather than a PORT entry.
        /// </summary>
        public List<CPUTypeProperties> lstCPU4TypeProperties { get; set; }

        /// <summary>
        /// Fifth table, ten entries. Labels repeat within it: "TX", "RX" and "ERR" appear twice
        /// each and "" three times. A lookup by label alone therefore matches more than one entry,
        /// and _TYPE or Point is needed to tell them apart.
        /// </summary>
        public List<CPUTypeProperties> lstCPU5TypeProperties { get; set; }

        /// <summary>
        /// Built once by running the constructor when the type is initialised. The field is not
        /// readonly, so assigning a new instance replaces the tables for later readers of this
        /// field, while references already taken to the old lists still point at the old data.
        /// </summary>
        public static CPUCoordinates _CPUCoordinates = new CPUCoordinates();


        /// <summary>
        /// Builds all five tables from literals in a fixed order. Each call allocates fresh lists
        /// and entries, so an instance made with new CPUCoordinates() shares nothing with
        /// _CPUCoordinates.
        /// </summary>
        public CPUCoordinates()
        {
            // Inputs step 12 or 13 units in Y within a group of four (51, 63, 76, 88), with a gap
            // of 25 before the next group (88 to 113). Outputs follow the same pattern (223 to
            // 248).
            lstCPUTypeProperties = new List<CPUTypeProperties>
            {
                new CPUTypeProperties
                {
                    // Order is status, ports, inputs, outputs, so positions in the list follow
                    // from it: this PWR entry is index 0, X1 is index 7 and Y1 is index 15.
                    _TYPE = CPU_TYPE.PWR,
                    Point = new Point(30, 75),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.RUN,
                    Point = new Point(30, 87),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.ERR,
                    Point = new Point(30, 99),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 191),
                    IO_PinNo = "TX2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 203),
                    IO_PinNo = "RX2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 254),
                    IO_PinNo = "TX3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 267),
                    IO_PinNo = "RX3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 51),
                    IO_PinNo = "X1"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 63),
                    IO_PinNo = "X2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 76),
                    IO_PinNo = "X3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 88),
                    IO_PinNo = "X4"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 113),
                    IO_PinNo = "X5"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 125),
                    IO_PinNo = "X6"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 137),
                    IO_PinNo = "X7"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 149),
                    IO_PinNo = "X8"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 186),
                    IO_PinNo = "Y1"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 198),
                    IO_PinNo = "Y2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 210),
                    IO_PinNo = "Y3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 223),
                    IO_PinNo = "Y4"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 248),
                    IO_PinNo = "Y5"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 260),
                    IO_PinNo = "Y6"
                },
            };


            //M221 8 Input 6 Output 1 Master
            lstCPU2TypeProperties = new List<CPUTypeProperties>
            {
                new CPUTypeProperties
                {
                    // Status and input positions here equal the first table's. The differences are
                    // the missing TX3/RX3 pair and one-unit shifts at the ports (190 and 202
                    // instead of 191 and 203) and at Y4 (222 instead of 223).
                    _TYPE = CPU_TYPE.PWR,
                    Point = new Point(30, 75),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.RUN,
                    Point = new Point(30, 87),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.ERR,
                    Point = new Point(30, 99),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 190),
                    IO_PinNo = "TX2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(30, 202),
                    IO_PinNo = "RX2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 51),
                    IO_PinNo = "X1"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 63),
                    IO_PinNo = "X2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 76),
                    IO_PinNo = "X3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 88),
                    IO_PinNo = "X4"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 113),
                    IO_PinNo = "X5"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 125),
                    IO_PinNo = "X6"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 137),
                    IO_PinNo = "X7"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Input,
                    Point = new Point(106, 149),
                    IO_PinNo = "X8"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 186),
                    IO_PinNo = "Y1"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 198),
                    IO_PinNo = "Y2"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 210),
                    IO_PinNo = "Y3"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 222),
                    IO_PinNo = "Y4"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 248),
                    IO_PinNo = "Y5"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.Output,
                    Point = new Point(106, 260),
                    IO_PinNo = "Y6"
                },
            };


            //M241 Single Male
            lstCPU3TypeProperties = new List<CPUTypeProperties>
            {
                new CPUTypeProperties
                {
                    // Status entries sit at X 35 with Y 54, 64 and 74, a 10-unit step. The two
                    // PORT entries use X 27 and are 22 units apart (189 and 211).
                    _TYPE = CPU_TYPE.PWR,
                    Point = new Point(35, 54),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.RUN,
                    Point = new Point(35, 64),
                    IO_PinNo = "RUN"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.ERR,
                    Point = new Point(35, 74),
                    IO_PinNo = "ERR"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 189),
                    IO_PinNo = "RT"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 211),
                    IO_PinNo = "TX"
                }                
            };
            //M241 Modular Male
            lstCPU4TypeProperties = new List<CPUTypeProperties>
            {
                new CPUTypeProperties
                {
                    // PWR, RUN and ERR have the same positions as in the third table but are
                    // listed in a different order. ERR comes last, after BT and WLAN, so indices
                    // differ between the two tables.
                    _TYPE = CPU_TYPE.PWR,
                    Point = new Point(35, 54),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.RUN,
                    Point = new Point(35, 64),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.BT,
                    Point = new Point(35, 30),
                    IO_PinNo = "TX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.WLAN,
                    Point = new Point(35, 42),
                    IO_PinNo = "RX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.ERR,
                    Point = new Point(35, 74),
                    IO_PinNo = "ERR"
                }
            };
            //M262 Male
            lstCPU5TypeProperties = new List<CPUTypeProperties>
            {
                new CPUTypeProperties
                {
                    // The first five entries repeat the fourth table's types, positions and labels
                    // in the same order, so indices 0 to 4 match across the two. SD at (65, 86) is
                    // the only entry outside the X 35 and X 27 columns.
                    _TYPE = CPU_TYPE.PWR,
                    Point = new Point(35, 54),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.RUN,
                    Point = new Point(35, 64),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.BT,
                    Point = new Point(35, 30),
                    IO_PinNo = "TX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.WLAN,
                    Point = new Point(35, 42),
                    IO_PinNo = "RX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.ERR,
                    Point = new Point(35, 74),
                    IO_PinNo = "ERR"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.SD,
                    Point = new Point(65, 86),
                    IO_PinNo = "SD"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 189),
                    IO_PinNo = ""
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 211),
                    IO_PinNo = "TX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 227),
                    IO_PinNo = "RX"
                },
                new CPUTypeProperties
                {
                    _TYPE = CPU_TYPE.PORT,
                    Point = new Point(27, 274),
                    IO_PinNo = "ERR"
                }
            };

        }
    }
}
