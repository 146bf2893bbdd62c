/*
 * Logs in and then works the session's state machine, ClickPLC.APPSTATE, through the host's Sleep
 * and Resume, a Plc that stops answering, and a project change on the Plc. A short absence returns
 * to Connected. An expired absence, and a changed project, both clear ClickPLC.SelectedPLC and go
 * back to Browse_WiFi. Each step waits on polled conditions, with AppHost.Dump as the message when
 * one fails.
 */
using RemotePLC.Models;
using RemotePLC.Utilities;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// The session after login: the app going to the background and back, the PLC going silent, and
// its project changing.
[Collection("App")]
public class SessionTests
{
    /// <summary>
    /// True when a Popup page is shown or when the page's dump contains the text.
    /// </summary>
    static bool PopupShows(string text) => Shown is CommunityToolkit.Maui.Views.Popup || AppHost.Dump().Contains(text);

    [Fact]
    public void AShortSleepResumesThePingAndALongOneExpiresTheSession()
    {
        LogIn();
        AppHost.Sleep();
        // Going to sleep switches the state at once, before any resume.
        Assert.Equal(ClickPLC.AppState.PingResume, ClickPLC.APPSTATE);
        AppHost.Resume();
        Assert.True(AppHost.WaitFor(() => ClickPLC.APPSTATE == ClickPLC.AppState.Connected, 10000));
        Assert.Equal("Monitor", Shown.GetType().Name);

        AppHost.Sleep();
        // Moving the last sleep time 40 seconds back makes the resume treat the absence as long.
        // The queued "OK" answers the alert that follows.
        Constant.dtLastSleepTime = DateTime.Now.AddSeconds(-40);
        AppHost.Answers.Enqueue("OK");
        AppHost.Resume();
        WaitForPage("Browse_WiFi");
        Assert.Null(ClickPLC.SelectedPLC);
    }

    [Fact]
    public void ASilentPLCOpensCommPopupAndReconnectClosesIt()
    {
        LogIn();
        try
        {
            Plc.Silent = true;
            // The finally block makes the Plc answer again even if this wait fails, because the
            // other tests in the collection share it.
            Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains("RECONNECT"), 60000), AppHost.Dump());
        }
        finally
        {
            Plc.Silent = false;
        }
        Tap("RECONNECT");
        Assert.True(AppHost.WaitFor(() => Shown.GetType().Name == "Monitor" && ClickPLC.APPSTATE == ClickPLC.AppState.Connected, 30000), AppHost.Dump());
        // The reconnect dialog's flag must be cleared, or later drops of the connection may not
        // reopen the dialog.
        Assert.False(ClickPLC.SelectedPLC.bIsReconnectDlgOpen);
    }

    [Fact]
    public void AChangedProjectAsksToLogInAgainAndReturnsToTheBrowsePage()
    {
        LogIn();
        // The change is made on the Plc while the app polls it, so the message is waited for with
        // a 10-second limit.
        Plc.ChangeProject();
        Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains(Resources.AppResource.MessageID_27), 10000), AppHost.Dump());
        Tap(Resources.AppResource.MessageID_30);
        WaitForPage("Browse_WiFi", 10000);
        Assert.Null(ClickPLC.SelectedPLC);
    }
}
