extern alias device;
using System.Net;
using Android.Runtime;
using Plugin.BLE.StandIn;
using RemotePLC.Models;
using RemotePLC.ViewModels.LogInVM;
using Stubs.Host;
using Device = device::PlcDevice.Device;

namespace RemotePLC.Tests;

// Starts the app once for the tests that drive it, as the phone would, through the stand-in
// host, with a data folder of its own, and the PLC stand-in on 127.0.0.1 (UDP and BLE); those
// tests run one after another.
public sealed class AppFixture
{
    public static Device Plc { get; private set; }
    public static string Address { get; private set; }

    public AppFixture()
    {
        string home = Directory.CreateTempSubdirectory("remoteplc-tests").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        // A loopback address of this run's own, so runs side by side don't meet.
        int id = Environment.ProcessId;
        Address = $"127.{id >> 16 & 255}.{id >> 8 & 255}.{id & 255 | 1}";
        Plc = new Device();
        Plc.Start(IPAddress.Parse(Address), blePort: 0);
        BleAir.Endpoint = Plc.BleEndpoint;
        AppHost.Start(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer), () => new MainActivity());
        // A browse never leaves this machine.
        Preferences.Set("BroadcastAddress", "127.0.0.1");
    }

    public static Page Shown => AppHost.CurrentPage;

    // Back to the start menu, with nothing left open and no one logged in; an open connection
    // dialog is answered as the user must, or its ping loop would go on waiting for the answer.
    public static void Home()
    {
        if (ClickPLC.SelectedPLC?.bIsReconnectDlgOpen == true && AppHost.Dump().Contains("LOGOUT"))
        {
            AppHost.Tap("LOGOUT");
        }
        AppHost.Run(async () =>
        {
            var navigation = Shell.Current.Navigation;
            while (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync(false);
            }
            await navigation.PopToRootAsync(false);
        });
        if (ClickPLC.SelectedPLC?.IsSessionActive == true)
        {
            AppHost.Run(ClickPLC.OnLogout);
            Assert.True(AppHost.WaitFor(() => ClickPLC.SelectedPLC == null));
        }
        AppHost.Settle();
    }

    public static void Tap(string text) => Assert.True(AppHost.Tap(text), "nothing answers a tap on " + text);

    // Presses the shown button with this text.
    public static void Press(string text) =>
        AppHost.Run(() => ((IButton)AppHost.Shown.OfType<Button>().First(b => b.Text == text)).Clicked());

    // Waits for a toast shown after the given count of toasts.
    public static void WaitForToast(string text, int since, int timeoutMs = 10000) =>
        Assert.True(AppHost.WaitFor(() => CommunityToolkit.Maui.Alerts.Toast.History.Skip(since).Contains(text), timeoutMs),
            "no toast " + text + ": " + string.Join(" / ", CommunityToolkit.Maui.Alerts.Toast.History.Skip(since)));

    public static int Toasts => CommunityToolkit.Maui.Alerts.Toast.History.Count;

    public static void WaitForPage(string name, int timeoutMs = 5000) =>
        Assert.True(AppHost.WaitFor(() => Shown.GetType().Name == name, timeoutMs), $"{name} is not shown but {AppHost.Dump()} toasts: {string.Join(" / ", CommunityToolkit.Maui.Alerts.Toast.History)}");

    // Picks the device in the Wi-Fi list as its browse reply would show it and opens LogInPage.
    public static void OpenLogIn()
    {
        Home();
        Tap("Wi-Fi");
        WaitForPage("Browse_WiFi");
        var plc = new ClickPLC(Plc.Settings.Name, Address, (Utilities.ModuleID)Plc.Settings.Modules[0].Id, Plc.Settings.Mac);
        AppHost.Run(() => ((Browse_WiFi_VM)Shown.BindingContext).UserLogIn = plc);
        WaitForPage("LogInPage");
    }

    // Logs in over Wi-Fi and waits for the Monitor page and its first ping.
    public static void LogIn(string account = "admin", string password = "admin123")
    {
        OpenLogIn();
        AppHost.Type("entryAccntName", account);
        AppHost.Type("entryPassword", password);
        Press("Log in");
        WaitForPage("Monitor", 20000);
        Assert.True(AppHost.WaitFor(() => ClickPLC.APPSTATE == ClickPLC.AppState.Connected, 10000));
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
