namespace RemotePLC.FENVOTIXComm
{
    /// <summary>
    /// The PLC's memory types and where each one lies in the Modbus coil and register spaces.
    /// </summary>
    public static class FENVOTIXHelper
    {
        // Declaration order is the legend order; the values are the DataType codes of the
        // project's address table.
        public enum DisplayType
        {
            BIT,
            INT,
            INT2,
            FLOAT,
            HEX,
            HEX2,
            TEXT
        }

        // How an element is held: a coil, one register, two registers, or two characters a register.
        public enum MemCategory
        {
            BIT,
            WORD,
            DWORD,
            TEXT
        }

        public class Memory
        {
            public bool isNull;
            public bool isText;
            public DisplayType dispType;
            public MemCategory memCategory;
            // Bytes an element takes in a write.
            public int ByteSize;
            public int ModbusBase;
            // The number of the first element, which lies at ModbusBase.
            public int First;

            public Memory(DisplayType dispType, MemCategory memCategory, int byteSize, int modbusBase, int first = 1)
            {
                this.dispType = dispType;
                this.memCategory = memCategory;
                this.isText = memCategory == MemCategory.TEXT;
                this.ByteSize = byteSize;
                this.ModbusBase = modbusBase;
                this.First = first;
            }

            private Memory()
            {
                isNull = true;
            }

            public static readonly Memory Null = new Memory();
        }

        public static class MemoryTable
        {
            // Bits are coils, the rest registers; each type has a range of its own. X and Y
            // numbers are module * 100 + point, so they map one to one.
            private static readonly Dictionary<string, Memory> table = new Dictionary<string, Memory>
            {
                { "X", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0x0000) },
                { "Y", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0x2000) },
                { "C", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0x4000) },
                { "T", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0xB000) },
                { "CT", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0xC000) },
                { "SC", new Memory(DisplayType.BIT, MemCategory.BIT, 1, 0xF000) },
                { "DS", new Memory(DisplayType.INT, MemCategory.WORD, 2, 0x0000) },
                { "DD", new Memory(DisplayType.INT2, MemCategory.DWORD, 4, 0x4000) },
                { "DH", new Memory(DisplayType.HEX, MemCategory.WORD, 2, 0x6000) },
                { "DF", new Memory(DisplayType.FLOAT, MemCategory.DWORD, 4, 0x7000) },
                { "TXT", new Memory(DisplayType.TEXT, MemCategory.TEXT, 1, 0x9000) },
                { "TD", new Memory(DisplayType.INT, MemCategory.WORD, 2, 0xB000) },
                { "CTD", new Memory(DisplayType.INT2, MemCategory.DWORD, 4, 0xC000) },
                { "XD", new Memory(DisplayType.HEX, MemCategory.WORD, 2, 0xE000, 0) },
                { "YD", new Memory(DisplayType.HEX, MemCategory.WORD, 2, 0xE200, 0) },
                { "SD", new Memory(DisplayType.INT, MemCategory.WORD, 2, 0xF000) },
            };

            // An unknown type gives a Memory whose isNull is set.
            public static Memory Get(string memoryType)
            {
                return memoryType != null && table.TryGetValue(memoryType.ToUpper(), out Memory memory) ? memory : Memory.Null;
            }
        }

        public static int GetModbusAddress(Memory memory, int address)
        {
            int index = address - memory.First;
            switch (memory.memCategory)
            {
                case MemCategory.TEXT:
                    return memory.ModbusBase + index / 2;
                case MemCategory.DWORD:
                    return memory.ModbusBase + index * 2;
                default:
                    return memory.ModbusBase + index;
            }
        }

        // Coils for bits, registers for the rest.
        public static int GetModbusRegisterCount(MemCategory memCategory, int length)
        {
            switch (memCategory)
            {
                case MemCategory.TEXT:
                    return length / 2;
                case MemCategory.DWORD:
                    return length * 2;
                default:
                    return length;
            }
        }

        public static int GetByteCount(MemCategory memCategory, int length)
        {
            if (memCategory == MemCategory.BIT)
            {
                return (length + 7) / 8;
            }
            return GetModbusRegisterCount(memCategory, length) * 2;
        }
    }
}
