/*
 * Covers the start screen, the information and license pages, and back navigation, both by the
 * system back key and by messages sent through WeakReferenceMessenger. It also covers
 * MyBaseViewModel's navigation flag: while SetNavigating(true) holds the flag, taps that would
 * navigate are ignored. Each test starts from Home and checks the shown page's type name.
 */
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;
using RemotePLC.ViewModels;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// The start, the information pages, back, and the base view model's navigation rules.
[Collection("App")]
public class StartTests
{
    [Fact]
    public void StartShowsTheStartMenu()
    {
        Home();
        Assert.Equal("StartMenu", Shown.GetType().Name);
        Assert.Contains("Wi-Fi", AppHost.Dump());
    }

    [Fact]
    public void InformationAndLicenseOpenTheirLinks()
    {
        Home();
        Tap("BtnInfo");
        WaitForPage("Information");
        Assert.Contains("Version 1.1", AppHost.Dump());
        Tap("Privacy Policy");
        // AppHost.Opened records each link the app opens, so the check waits until the privacy
        // page's link appears there.
        Assert.True(AppHost.WaitFor(() => AppHost.Opened.Any(o => o.EndsWith("/help/privacy-policy"))));
        Tap("Licenses");
        WaitForPage("License");
        Assert.True(AppHost.WaitFor(() => AppHost.Dump().Contains("Newtonsoft.Json")), AppHost.Dump());
        Tap("https://www.apache.org/licenses/LICENSE-2.0");
        Assert.True(AppHost.WaitFor(() => AppHost.Opened.Contains("https://www.apache.org/licenses/LICENSE-2.0")));
    }

    [Fact]
    public void SystemBackLeavesThePageButNotTheStartMenu()
    {
        Home();
        Tap("BtnInfo");
        WaitForPage("Information");
        AppHost.Back();
        WaitForPage("StartMenu");
        // Back on the start menu must not leave it. Settle gives any navigation it might start
        // time to run before the check.
        AppHost.Back();
        AppHost.Settle(300);
        Assert.Equal("StartMenu", Shown.GetType().Name);
    }

    [Fact]
    public void ASecondNavigationWhileOneRunsIsRefused()
    {
        Home();
        var vm = (MyBaseViewModel)Shown.BindingContext;
        // The first call takes the flag and returns true. While it is held, the tap on BtnInfo is
        // ignored, and a second call returns false.
        Assert.True(vm.SetNavigating(true));
        Tap("BtnInfo");
        AppHost.Settle(300);
        Assert.Equal("StartMenu", Shown.GetType().Name);
        Assert.False(vm.SetNavigating(true));
        // Once the flag is released, the same tap navigates.
        vm.SetNavigating(false);
        Tap("BtnInfo");
        WaitForPage("Information");
    }

    [Fact]
    public void BackToWiFiPageReachesTheShownPageAndReturnsToTheBrowsePage()
    {
        Home();
        Tap("Wi-Fi");
        WaitForPage("Browse_WiFi");
        Tap("BtnSetting");
        WaitForPage("Setting");
        // Sent from the Setting page, this message skips straight back to Browse_WiFi.
        WeakReferenceMessenger.Default.Send(new MyMessage("BackToWiFiPage"));
        WaitForPage("Browse_WiFi");
        // There, a system back message goes on to the start menu.
        WeakReferenceMessenger.Default.Send(new MyMessage("SystemBackPressed"));
        WaitForPage("StartMenu");
    }
}
