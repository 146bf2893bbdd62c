using RemotePLC.Models;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// Logging in to the PLC stand-in, the project it hands over, and the session that follows.
[Collection("App")]
public class LogInTests
{
    // The browse and the blink go to the stand-in in its network namespace (the app binds UDP
    // port 25425 here, so the one on loopback steps aside meanwhile).
    [Fact]
    public void BrowseListsThePLCAndItsBlinkButtonBlinksIt()
    {
        Home();
        // The script sits five folders above the test build output.
        string script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/PlcDevice/netns.sh"));
        string log = Path.Combine(Path.GetTempPath(), $"plcdev-{Environment.ProcessId}.log");
        void Run(string verb)
        {
            var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(script, verb) { Environment = { ["PLCDEVICE_LOG"] = log } });
            p.WaitForExit();
            // Only "down" may fail, since it also runs first to clear a namespace that may not
            // exist.
            Assert.True(verb == "down" || p.ExitCode == 0, "netns.sh " + verb);
        }
        // One run at a time on this machine owns the namespace and the port (another run's
        // stand-in on loopback holds the port too: then this fails after half a minute).
        using var machineWide = WaitFor(() => new FileStream(Path.Combine(Path.GetTempPath(), "plcdev.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        Plc.Stop();
        try
        {
            // Retries until port 25425 can be bound, then releases it at once for the app.
            WaitFor(() => new System.Net.Sockets.UdpClient(25425)).Dispose();
            Run("down");
            Run("up");
            Run("start");
            // The browse goes to the namespace's subnet instead of loopback.
            Preferences.Set("BroadcastAddress", "10.77.0.255");
            Tap("Wi-Fi");
            WaitForPage("Browse_WiFi");
            Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains("10.77.0.2")), AppHost.Dump());
            // Waiting here keeps the blink from running while the browse socket still holds the
            // port.
            Thread.Sleep(1500);  // the browse socket closes once replies stop
            // Counting toasts first lets WaitForToast look only at toasts shown after this point.
            int since = Toasts;
            AppHost.Run(() => ((ClickPLC)((ViewModels.LogInVM.Browse_WiFi_VM)Shown.BindingContext).LoginInfoList[0]).CmdBlinkButton.Execute(null));
            WaitForToast(Resources.AppResource.MessageID_50, since);
            Assert.True(AppHost.WaitFor(() => File.ReadAllText(log).Contains("blink 1")), File.ReadAllText(log));
            // A blink whose send fails leaves the port free for the next one.
            Preferences.Set("BroadcastAddress", "::1");
            AppHost.Run(() => ((ClickPLC)((ViewModels.LogInVM.Browse_WiFi_VM)Shown.BindingContext).LoginInfoList[0]).CmdBlinkButton.Execute(null));
            Preferences.Set("BroadcastAddress", "10.77.0.255");
            AppHost.Run(() => ((ClickPLC)((ViewModels.LogInVM.Browse_WiFi_VM)Shown.BindingContext).LoginInfoList[0]).CmdBlinkButton.Execute(null));
            Assert.True(AppHost.WaitFor(() => File.ReadAllText(log).Contains("blink 2")), File.ReadAllText(log));
        }
        finally
        {
            Run("down");
            Preferences.Set("BroadcastAddress", "127.0.0.1");
            // Retried, because the port may not yet be free after the namespace goes down.
            WaitFor(() => { Plc.Start(System.Net.IPAddress.Parse(Address), blePort: 0); return Plc; });
            Plugin.BLE.StandIn.BleAir.Endpoint = Plc.BleEndpoint;
        }
    }

    /// <summary>
    /// Calls open up to 61 times, 500 ms apart, so about 30 seconds; the filter stops catching at i
    /// == 60, and that attempt's exception reaches the test.
    /// </summary>
    static T WaitFor<T>(Func<T> open)
    {
        for (int i = 0; ; i++)
        {
            try
            {
                return open();
            }
            catch (Exception) when (i < 60)
            {
                Thread.Sleep(500);
            }
        }
    }

    [Fact]
    public void LogInReachesMonitorWithTheProjectInPlace()
    {
        LogIn();
        var plc = ClickPLC.SelectedPLC;
        // The admin account gives clickID 1; the operator's Bluetooth login further on gives 2.
        Assert.Equal(1, plc.clickID);
        // Every file of the project zip, and the database, must be in this PLC's folder.
        foreach (string file in RemotePLCZipParser.FileName.Append(Utilities.Database.Database.DB_NAME))
        {
            Assert.True(File.Exists(Path.Combine(plc.DirectoryPath, file)), file);
        }
        Assert.Contains(plc.remotePLCSettingJson.AccountsInfo, a => a.AccountName.ToLower() == "admin");
    }

    [Fact]
    public void AProjectWhoseLastChunkIsOneByteDownloads()
    {
        string json = Path.Combine(AppContext.BaseDirectory, "sample", "Remote PLC DataView.json");
        string kept = File.ReadAllText(json);
        // A fixed seed, so each run appends the same whitespace.
        var random = new Random(1);
        try
        {
            // Whitespace after the JSON until the project file is 1 byte past a multiple of 200.
            while (Plc.ChangeProject() != 0 && Plc.ProjectFileBytes.Length % 200 != 1)
            {
                // Appends one of space, tab, CR or LF; the loop stops at a size of 200k + 1 bytes
                // (401, say: chunks of 200, 200 and 1), or when ChangeProject returns 0.
                File.AppendAllText(json, " \t\r\n"[random.Next(4)].ToString());
            }
            LogIn();
            Assert.Equal(Plc.Checksum, AppSetting.CheckSum);
        }
        finally
        {
            // Restores the JSON and rebuilds the project so that later tests see the original.
            File.WriteAllText(json, kept);
            Plc.ChangeProject();
        }
    }

    [Fact]
    public void AWrongPasswordOrAnUnknownAccountIsRefusedAndTheFormStaysUsable()
    {
        OpenLogIn();
        // An existing account with a wrong password and an unknown account each give their own
        // toast.
        foreach (var (account, message) in new[] { ("admin", AppResource.MessageID_46), ("nobody", AppResource.MessageID_45) })
        {
            int since = Toasts;
            AppHost.Type("entryAccntName", account);
            AppHost.Type("entryPassword", "wrong");
            Press("Log in");
            WaitForToast(message, since);
            // The button text coming back shows that the form accepts another try.
            Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains("[Log in]")));
            Assert.Equal("LogInPage", Shown.GetType().Name);
        }
        AppHost.Type("entryAccntName", "");
        // The alert for an empty account name is answered before it is shown.
        AppHost.Answers.Enqueue("OK");
        Press("Log in");
        AppHost.Settle(300);
        Assert.Equal("LogInPage", Shown.GetType().Name);
    }

    [Fact]
    public void BluetoothLogInReachesMonitorAndEachRequestGetsItsOwnReply()
    {
        Home();
        Tap("Bluetooth");
        WaitForPage("Browse_BLE");
        Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains(Plc.Settings.Name), 10000), AppHost.Dump());
        Tap(Plc.Settings.Name);
        WaitForPage("LogInPage");
        AppHost.Type("entryAccntName", "operator");
        AppHost.Type("entryPassword", "op2025");
        Press("Log in");
        WaitForPage("Monitor", 20000);
        Assert.Equal(2, ClickPLC.SelectedPLC.clickID);
        // Requests sent at once over the one characteristic each get their own reply.
        Assert.True(AppHost.WaitFor(() => ClickPLC.APPSTATE == ClickPLC.AppState.Connected, 10000));
        Plc.Set("DS1", "111");
        Plc.Set("DF10", "2.5");
        for (int i = 0; i < 10; i++)
        {
            // Both reads run at once over one characteristic; ten rounds must each return both
            // values, each to its own request.
            Assert.Equal(new[] { "111", "2.5" }, Task.WhenAll(ClickPLC.SelectedPLC.Read("DS", 1, 1), ClickPLC.SelectedPLC.Read("DF", 10, 1)).Result);
        }
        // The pairing is stored in the preference as a "=" + name + "@" entry.
        Assert.Contains("=" + Plc.Settings.Name + "@", Preferences.Get("BLEPairedMACs", ""));
        Home();
        Tap("Bluetooth");
        WaitForPage("Browse_BLE");
        Assert.True(AppHost.WaitFor(() => AppHost.Run(() => ((ViewModels.LogInVM.Browse_BLE_VM)Shown.BindingContext).LoginInfoListPaired.Any(p => p.Name == Plc.Settings.Name)), 10000));
        Home();
        // Puts the app mode back to Wi-Fi for the tests that follow.
        Utilities.Constant.APPMODE = Utilities.Constant.AppMode.ModeWiFi;
    }

    [Fact]
    public void TheProjectIsReusedWhileItsChecksumStaysAndDownloadedWhenItChanges()
    {
        LogIn();
        string lzi = Path.Combine(ClickPLC.SelectedPLC.DirectoryPath, "data.lzi");
        var first = File.GetLastWriteTimeUtc(lzi);
        // Lets a rewrite of the file get a write time that differs from the first one.
        Thread.Sleep(20);
        LogIn();
        Assert.Equal(first, File.GetLastWriteTimeUtc(lzi));
        // Returns the new project's checksum, which the app must adopt after downloading.
        uint checksum = Plc.ChangeProject();
        LogIn();
        Assert.NotEqual(first, File.GetLastWriteTimeUtc(lzi));
        Assert.Equal(checksum, AppSetting.CheckSum);
    }

    [Fact]
    public void ClearDataAsksThenDeletesTheLocalDataAndPreferences()
    {
        LogIn();
        string folder = ClickPLC.SelectedPLC.DirectoryPath;
        Home();
        Tap("Wi-Fi");
        WaitForPage("Browse_WiFi");
        Tap("BtnSetting");
        WaitForPage("Setting");
        // Answering No must leave the folder in place.
        AppHost.Answers.Enqueue("No");
        Tap("Clear all local PLC data");
        Assert.True(Directory.Exists(folder));
        AppHost.Answers.Enqueue("Yes");
        Tap("Clear all local PLC data");
        Assert.True(AppHost.WaitFor(() => !Directory.Exists(folder)));
        Assert.False(Preferences.ContainsKey("1CheckSum"));
        // Clearing the data removes the preferences, this address among them, so it is set again.
        Preferences.Set("BroadcastAddress", "127.0.0.1");
    }
}
