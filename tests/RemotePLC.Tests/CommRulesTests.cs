using RemotePLC.FENVOTIXComm;
using RemotePLC.Models;
using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;

namespace RemotePLC.Tests;

// The rules the session and the data reads rest on: the key exchange, the packet cipher, the
// memory map and the error records.
public class CommRulesTests
{
    [Fact]
    public void CommonKeySentWithTheClientsKeyPairComesBack()
    {
        var (ok, n, e, d) = RSA.RSA_get_Key();
        Assert.True(ok);
        // Every 16-bit word must lie below the modulus, or it would come back reduced mod n rather
        // than as itself.
        Assert.True(n > 0xFFFF);
        foreach (uint word in new uint[] { 0, 1, 0x1234, 0xFFFF })
        {
            // The public exponent goes through RSA_Decrypt to encrypt, so the round trip holds
            // only if that call raises its input to whichever exponent it is given, mod n.
            uint c = RSA.RSA_Decrypt(word, e, n);
            Assert.Equal(word, RSA.RSA_Decrypt(c, d, n));
        }
    }

    [Fact]
    public void ARequestTheCommLayerBuildsParsesBackAndOneBadCrcByteIsRefused()
    {
        var comm = new EtherFENVOTIX("127.0.0.1", false);
        byte[] Build()
        {
            comm.setFunc(0x03);
            comm.setParam(0x12, 0x34, 0x00, 0x02);
            Packet p = comm.prepareSend();
            byte[] buf = new byte[p.length + 14];  // the JSR strip reads 14 bytes past the end
            Array.Copy(p.data, buf, p.length);
            Assert.Equal("JSR", System.Text.Encoding.ASCII.GetString(buf, 0, 3));
            return buf;
        }
        // A fresh packet for each case, because ProcessRecvdData rewrites the buffer in place;
        // after the good parse the header reads "KOP\0", not "JSR".
        byte[] good = Build();
        // Preset to an impossible value so that the check on it proves the parser wrote the
        // length.
        uint length = uint.MaxValue;
        Assert.Equal(0, comm.ProcessRecvdData(good, good.Length - 14, ref length));
        Assert.Equal("KOP\0", System.Text.Encoding.ASCII.GetString(good, 0, 4));
        Assert.Equal(new byte[] { 0x4D, 0x01, 0x03, 0x12, 0x34, 0x00, 0x02 }, good.Skip(10).Take(7).ToArray());
        // Bytes 8 and 9 hold a little-endian count that is 10 less than the reported length, the
        // 10 header bytes before the payload at offset 10.
        Assert.Equal(length - 10, (uint)(good[8] | good[9] << 8));

        byte[] bad = Build();
        // Flips the lowest bit of the byte at offset 21; the parser must then answer -2, not 0.
        bad[14 + 7] ^= 0x01;
        length = uint.MaxValue;
        Assert.Equal(-2, comm.ProcessRecvdData(bad, bad.Length - 14, ref length));
    }

    [Fact]
    public void CipherAppliedTwiceGivesTheInput()
    {
        byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        byte[] plain = "KOPR0123456789abcdef"u8.ToArray();
        byte[] buf = (byte[])plain.Clone();
        // Encrypts in place; the second call with the same key must undo the first, so one call
        // serves both directions.
        RSA.EncData(ref buf, buf.Length, key);
        // Rules out a cipher that leaves the buffer as it is, which would also pass the second
        // check.
        Assert.NotEqual(plain, buf);
        RSA.EncData(ref buf, buf.Length, key);
        Assert.Equal(plain, buf);
    }

    /// <summary>
    /// Counts per type: X with 16 points takes 16 coils in 2 bytes; DS takes one register of 2
    /// bytes each; DD takes 2 registers and 4 bytes each, so 2 give 4 and 8; TXT packs two
    /// characters per register, so 10 give 5 registers and 10 bytes.
    /// </summary>
    [Theory]
    [InlineData("X", 101, 16, 16, 2)]
    [InlineData("DS", 1, 3, 3, 6)]
    [InlineData("DD", 2, 2, 4, 8)]
    [InlineData("TXT", 1, 10, 5, 10)]
    public void AddressesMapIntoTheirOwnRange(string type, int address, int length, int registers, int bytes)
    {
        Memory m = MemoryTable.Get(type);
        Assert.False(m.isNull);
        Assert.Equal(registers, GetModbusRegisterCount(m.memCategory, length));
        Assert.Equal(bytes, GetByteCount(m.memCategory, length));
        int start = GetModbusAddress(m, address);
        // No other type of the same space (coils or registers) starts inside this one's range.
        foreach (string other in new[] { "X", "Y", "C", "T", "CT", "SC", "DS", "DD", "DH", "DF", "TXT", "TD", "CTD", "XD", "YD", "SD" })
        {
            Memory o = MemoryTable.Get(other);
            // Coils and registers are separate address spaces, so only types on the same side of
            // BIT are compared.
            if (other != type && (o.memCategory == MemCategory.BIT) == (m.memCategory == MemCategory.BIT))
            {
                // The other type's base must not fall after this type's base and at or before the
                // end of the span used here.
                Assert.False(o.ModbusBase > m.ModbusBase && o.ModbusBase <= start + registers, other);
            }
        }
        // An unknown type name gives a Memory marked isNull rather than an exception.
        Assert.True(MemoryTable.Get("QQ").isNull);
    }

    [Fact]
    public void ErrorRecordsParseWithTheirClass()
    {
        // Each record is 8 bytes: a big-endian code (0x0065 is 101, 0x00D1 is 209), then year past
        // 2000, month, day, hour, minute and second, so 24, 3, 5, 13, 45, 10 reads as 2024/03/05
        // 13:45:10.
        byte[] data = { 0x00, 0x65, 24, 3, 5, 13, 45, 10, 0x00, 0xD1, 24, 12, 31, 23, 59, 59, 0, 0, 0, 0, 0, 0, 0, 0, 0x01, 0x2C, 24, 13, 1, 0, 0, 0 };
        PLCError fatal = PLCError.Parse(data, 0);
        Assert.Equal(101, fatal.Code);
        Assert.Equal(ErrorType.Error, fatal.Type);
        Assert.Equal("2024/03/05 13:45:10", fatal.Timestamp);
        Assert.Equal(PLCErrorCatalog.PLCERR_101, fatal.Message);
        Assert.Equal(ErrorType.Warning, PLCError.Parse(data, 8).Type);
        Assert.Null(PLCError.Parse(data, 16));  // empty record
        Assert.Null(PLCError.Parse(data, 24));  // month 13
        // Offset 28 leaves 4 of the 8 bytes a record needs in the 32-byte array.
        Assert.Null(PLCError.Parse(data, 28));  // past the end
    }
}
