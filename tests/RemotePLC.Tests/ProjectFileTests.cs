/*
 * Checks, on a small project built in memory, the whole path by which a project file is unpacked.
 * The test builds scp.bin.zi, zips it, and puts the zip behind a 0x100-byte LZI header. It then
 * runs LziParser, HelperFunc.UnZip and RemotePLCZipParser in that order, each working on the files
 * the step before left in the temporary folder. Last, it reads the unpacked files back through
 * HelperFunc's readers.
 */
using System.IO.Compression;
using System.Text;
using RemotePLC.Utilities;

namespace RemotePLC.Tests;

// The project file #4 as the app unpacks it: the LZI wrapper, the zip, scp.bin.zi's table of
// files, and the readers of the CSV and JSON files, on a small project the test builds.
public class ProjectFileTests
{
    [Fact]
    public void AProjectFileUnpacksIntoItsFilesAndAnAbsentFileReadsAsNone()
    {
        string dir = Directory.CreateTempSubdirectory("project").FullName;
        string csv = "AddrKey,MemoryType,Address,DataType,Nickname,Comment,InitialValue\r\n3,DS,12,1,Speed,Line speed,-5\r\n4,TXT,1,6,Lot,,\r\n";
        string json = "{\"AccountsInfo\":[{\"AccountName\":\"Admin\",\"RemotePLCSettingItems\":{\"DataView\":[{\"ListName\":\"A\",\"UseThisList\":true}],\"ErrorHistory\":1}}]}";

        // scp.bin.zi: a table of (offset, size) pairs, each file after a 0x44-byte header.
        var scp = new MemoryStream();
        // These 0x40 zero bytes hold the table. The CSV's offset and size go at 0x02 and 0x06, and
        // the JSON's at 0x0A and 0x0E.
        scp.Write(new byte[0x40]);
        int[] table = { 0x02, 0x0A };
        foreach (var (content, at) in new[] { (csv, table[0]), (json, table[1]) })
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            // The offset points at the file's 0x44-byte header, not at its text. So the CSV gets
            // offset 0x40, and the JSON gets 0x40 + 0x44 + the CSV's byte count.
            long offset = scp.Position;
            scp.Write(new byte[0x44]);
            scp.Write(bytes);
            // GetBuffer writes into the bytes already in the stream, so the table is filled in
            // without moving Position. BitConverter uses the machine's byte order.
            BitConverter.GetBytes((int)offset).CopyTo(scp.GetBuffer(), at);
            BitConverter.GetBytes(0x44 + bytes.Length).CopyTo(scp.GetBuffer(), at + 4);
        }
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("scp.bin.zi").Open())
        {
            entry.Write(scp.ToArray());
        }
        byte[] lzi = new byte[0x100];
        // 0x00000100 is 256, the length of this header, so the zip starts right after it.
        new byte[] { 0, 0, 1, 0 }.CopyTo(lzi, 0xA4);  // the zip's offset, big-endian
        File.WriteAllBytes(Path.Combine(dir, "data.lzi"), lzi.Concat(zip.ToArray()).ToArray());

        string zipPath = LziParser.ParseRemotePLCZip(Path.Combine(dir, "data.lzi"));
        Assert.True(HelperFunc.UnZip(zipPath, dir, "ZIP_PASSWORD_PLACEHOLDER"));
        Assert.True(RemotePLCZipParser.Parse(Path.Combine(dir, "scp.bin.zi")));

        var addresses = HelperFunc.ReadAddressTableCsv(dir);
        Assert.Equal(2, addresses.Count);
        Assert.Equal((3, "DS", 12, 1, "Speed", -5.0), (addresses[0].AddrKey, addresses[0].MemoryType, addresses[0].Address, addresses[0].DataType, addresses[0].Nickname, addresses[0].InitialValue));
        Assert.Equal(0, addresses[1].InitialValue);
        var setting = HelperFunc.ReadRemotePLCSettingJson(dir);
        Assert.Equal("A", setting.AccountsInfo[0].RemotePLCSettingItems.DataView[0].ListName);
        Assert.Equal(1, setting.AccountsInfo[0].RemotePLCSettingItems.ErrorHistory);
        // Neither reader finds its file, because the table names only the CSV and the JSON.
        Assert.Null(HelperFunc.ReadQrCsv(dir));
        Assert.Null(HelperFunc.ReadDataViewJson(dir));
    }
}
