using RemotePLC.Models;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// Data written to the PLC through the session comes back as it was, in every type's encoding,
// and lands in the device's memory where the app's memory map puts it.
[Collection("App")]
public class DeviceTests
{
    [Theory]
    [InlineData("C", 7, 1, "ON")]
    [InlineData("DS", 5, 1, "-1234")]
    [InlineData("DD", 3, 1, "-123456789")]
    [InlineData("DF", 4, 1, "3.25")]
    [InlineData("DH", 2, 1, "BEEF")]
    [InlineData("TXT", 2, 5, "Hello")]
    [InlineData("TXT", 11, 4, "QR42")]
    public async Task AValueWrittenReadsBack(string memory, int address, int length, string value)
    {
        if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected || Shown.GetType().Name != "Monitor")
        {
            LogIn();
        }
        var plc = ClickPLC.SelectedPLC;
        Assert.True(await plc.Write(memory, address, length, value));
        Assert.Equal(value, await plc.Read(memory, address, length));
        if (memory == "DF")
        {
            Assert.Equal(3.25f, ((float[])await plc.Read2(memory, address, length))[0]);
        }
        Assert.Equal(value, Plc.Get(memory + address, length).Replace("\"", ""));
    }
}
