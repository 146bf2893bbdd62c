using RemotePLC.Models;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// Logging in to the PLC stand-in, and the project it hands over.
[Collection("App")]
public class LogInTests
{
    [Fact]
    public void LogInReachesMonitorWithTheProjectInPlace()
    {
        LogIn();
        var plc = ClickPLC.SelectedPLC;
        Assert.Equal(1, plc.clickID);
        Assert.True(File.Exists(Path.Combine(plc.DirectoryPath, "RemotePLC.sqlite")));
        Assert.NotEmpty(plc.addressTable);
        Assert.True(File.Exists(Path.Combine(plc.DirectoryPath, "Remote PLC Setting.json")));
        Assert.Contains(plc.remotePLCSettingJson.AccountsInfo, a => a.AccountName.ToLower() == "admin");
    }
}
