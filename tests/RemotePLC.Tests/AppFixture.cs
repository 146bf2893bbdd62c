using Android.Runtime;
using Stubs.Host;

namespace RemotePLC.Tests;

// Starts the app once for the tests that drive it, as the phone would, through the stand-in
// host, with a data folder of its own; those tests run one after another.
public sealed class AppFixture
{
    public AppFixture()
    {
        string home = Directory.CreateTempSubdirectory("remoteplc-tests").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        AppHost.Start(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer), () => new MainActivity());
    }

    public static Page Shown => AppHost.CurrentPage;

    // Back to the start menu, with nothing left open.
    public static void Home()
    {
        AppHost.Run(async () =>
        {
            var navigation = Shell.Current.Navigation;
            while (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync(false);
            }
            await navigation.PopToRootAsync(false);
        });
        AppHost.Settle();
    }

    public static void Tap(string text) => Assert.True(AppHost.Tap(text), "nothing answers a tap on " + text);

    public static void WaitForPage(string name, int timeoutMs = 5000) =>
        Assert.True(AppHost.WaitFor(() => Shown.GetType().Name == name, timeoutMs), $"{name} is not shown but {Shown.GetType().Name}");
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
