/*
 * Holds fixed tables of labelled positions for input/output module layouts, plus a short list of
 * module labels with their channel counts, all built in the constructor and shared through a
 * static instance. Each of the three position lists begins with one PWR entry at (9, 23). That
 * entry's "PWR" label makes IO_PinNo's setter give it PinSet 1, while every other entry, labelled
 * "", gets -1. The channel list is separate data with no link to the position lists.
 */
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace RemotePLC.Utilities.SystemMonitorModules
{
    /// <summary>
    /// Each instance made with new IOCoordinates() gets its own lists; only _IOCoordinates is
    /// shared.
    /// </summary>
    class IOCoordinates
    {
        /// <summary>
        /// PWR is the first member and so the default: an entry whose _TYPE is never set reads as
        /// PWR, yet its PinSet stays -1 unless its label is exactly "PWR".
        /// </summary>
        public enum IO_TYPE
        {
            PWR, Input, Output, CH
        }

        public class IOTypeProperties
        {
            /// <summary>
            /// Object initializers assign IO_PinNo only after this body runs. It is null at this
            /// check, so PinSet starts at -1; IO_PinNo's setter sets 1 for entries labelled "PWR".
            /// </summary>
            public IOTypeProperties()
            {
                // This is the same exact, case-sensitive test that the setter uses.
                if (IO_PinNo == "PWR")
                    PinSet = 1;
                else
                    PinSet = -1;
            }
            public IO_TYPE _TYPE { get; set; }
            /// <summary>
            /// Every entry in these tables uses X 9, so entries differ only in Y.
            /// </summary>
            public Point Point { get; set; }
            /// <summary>
            /// Each write resets PinSet, so an initializer that assigns PinSet before IO_PinNo
            /// loses that value. Null, or any text other than exactly "PWR", gives -1.
            /// </summary>
            public string IO_PinNo { get => _IO_PinNo; set { _IO_PinNo = value; PinSet = value == "PWR" ? 1 : -1; } }
            /// <summary>
            /// Writing this field directly skips the PinSet update.
            /// </summary>
            private string _IO_PinNo;
            /// <summary>
            /// 1 for the "PWR"-labelled first entry of each table and -1 for the rest, until a
            /// caller writes it.
            /// </summary>
            public int PinSet { get; set; }
        }

        /// <summary>
        /// Pairs a module label with a channel count. The label is a plain string, not a reference
        /// to any entry in the position lists.
        /// </summary>
        public class IOChannel
        {
            public string IO { get; set; }
            /// <summary>
            /// Stays 0 when an initializer omits it.
            /// </summary>
            public int nChannelCount { get; set; }
        }


        /// <summary>
        /// 17 entries: PWR, then 16 inputs in four groups of four (Y 48 to 86, 112 to 149, 174 to
        /// 212, 237 to 274). Steps are 12 or 13 within a group and 25 or 26 between groups.
        /// </summary>
        public List<IOTypeProperties> lstIOTypeProperties { get; set; }

        /// <summary>
        /// Nine entries: PWR, then eight outputs in two groups of four, Y 161 to 199 and 224 to
        /// 261.
        /// </summary>
        public List<IOTypeProperties> lstIO2TypeProperties { get; set; }

        /// <summary>
        /// Nine entries: PWR, then eight inputs. Their Y values are every second input position of
        /// lstIOTypeProperties; for example, 61 and 86 come from the group 48, 61, 73, 86.
        /// </summary>
        public List<IOTypeProperties> lstIO3TypeProperties { get; set; }

        public List<IOChannel> lstIOChannels { get; set; }

        /// <summary>
        /// Built once when the type is initialised. It is a public non-readonly field, so it can be
        /// replaced, after which earlier references to the old lists still see the old data.
        /// </summary>
        public static IOCoordinates _IOCoordinates = new IOCoordinates();


        /// <summary>
        /// Builds the four lists in sequence from literals, allocating new objects on every call.
        /// </summary>
        public IOCoordinates()
        {
            lstIOTypeProperties = new List<IOTypeProperties>
            {
                new IOTypeProperties
                {
                    // The "PWR" label, not the PWR type, is what gives this entry PinSet 1.
                    _TYPE = IO_TYPE.PWR,
                    Point = new Point(9, 23),
                    IO_PinNo = "PWR"
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 48),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 61),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 73),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 86),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 112),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 124),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 136),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 149),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 174),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 186),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 199),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 212),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 237),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 249),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 261),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 274),
                    IO_PinNo = ""
                },
            };


            lstIO2TypeProperties = new List<IOTypeProperties>
            {
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.PWR,
                    Point = new Point(9, 23),
                    IO_PinNo = "PWR"
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 161),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 174),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 187),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 199),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 224),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 237),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 249),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Output,
                    Point = new Point(9, 261),
                    IO_PinNo = ""
                },
            };


            //8I 6O Master
            lstIO3TypeProperties = new List<IOTypeProperties>
            {
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.PWR,
                    Point = new Point(9, 23),
                    IO_PinNo = "PWR"
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 61),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 86),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 124),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 149),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 186),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 212),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 249),
                    IO_PinNo = ""
                },
                new IOTypeProperties
                {
                    _TYPE = IO_TYPE.Input,
                    Point = new Point(9, 274),
                    IO_PinNo = ""
                },
            };



            // Two entries, with channel counts 2 and 4, kept in the order written here.
            lstIOChannels = new List<IOChannel>
            {
                new IOChannel
                {
                    IO = "C0-04AD-1",
                    nChannelCount = 2
                },

                new IOChannel
                {
                    IO = "C0-04DA-1",
                    nChannelCount = 4
                }
            };
        }
    }
}
