using System.Globalization;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.ViewModels.DataViewVM;
using RemotePLC.ViewModels.MonitorVM;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// The Monitor menu and the Data View against the PLC stand-in, and the value rules of editing.
[Collection("App")]
public class MonitorDataViewTests
{
    /// <summary>
    /// Logs in anew each time, so every test that opens a list starts from a fresh session on
    /// Monitor.
    /// </summary>
    static DataView_ViewVM OpenList(string list)
    {
        LogIn();
        Tap("TileDataView");
        WaitForPage("DataView_ListPage");
        Tap(list);
        WaitForPage("DataView_View");
        return (DataView_ViewVM)Shown.BindingContext;
    }

    /// <summary>
    /// Matches the first word of MemoryAddress only, since that text can hold more after a space.
    /// </summary>
    static MonitorItem Row(DataView_ViewVM vm, string address) =>
        AppHost.Run(() => vm.PLCAddressCharacteristics.First(i => i.MemoryAddress.Split(' ')[0] == address));

    /// <summary>
    /// The failure message reads the row again to show the value the wait ended on.
    /// </summary>
    static void WaitForValue(DataView_ViewVM vm, string address, string value) =>
        Assert.True(AppHost.WaitFor(() => Row(vm, address).Value == value), $"{address} shows {Row(vm, address).Value}, not {value}");

    [Fact]
    public void MenuShowsTheProjectsCountsAndLogoutEndsTheSession()
    {
        LogIn();
        var vm = (MonitorVM)Shown.BindingContext;
        Assert.Equal("3 Items", vm.CountDataItems);
        Assert.Equal("1 Items", vm.CountQRItems);
        Assert.True(vm.IsVisibleEnableDataView && vm.IsVisibleEnableCodeReader);
        Tap("TabPLC");
        Assert.True(vm.IsVisiblePLCStack && !vm.IsVisibleMonitorStack);
        Assert.Equal("PLC", vm.PageTitle);
        Assert.True(vm.IsVisibleEnableSysMonitor && vm.IsVisibleEnableErrorHistory && vm.IsVisibleEnableProjectInfo);
        // Backing out with Yes logs out, so the device must end with one session fewer.
        int sessions = Plc.SessionCount;
        AppHost.Answers.Enqueue("Yes");
        AppHost.Back();
        WaitForPage("StartMenu");
        Assert.True(AppHost.WaitFor(() => Plc.SessionCount == sessions - 1));
    }

    [Fact]
    public void AnAccountWithOneListOpensItFromTheTileAndDisabledTilesRefuse()
    {
        // The operator account has tiles disabled and only one list.
        LogIn("operator", "op2025");
        var vm = (MonitorVM)Shown.BindingContext;
        Assert.True(vm.IsVisibleDisableSysMonitor && vm.IsVisibleDisableCodeReader);
        Tap("TabPLC");
        int toasts = Toasts;
        Tap("TileErrorHistory");
        // A disabled tile answers with a toast and opens nothing.
        WaitForToast(AppResource.MessageID_31, toasts);
        Tap("TabMonitor");
        Tap("TileDataView");
        // With only one list, the tile opens it directly and skips DataView_ListPage.
        WaitForPage("DataView_View");
        Assert.Equal("Line Status", ((DataView_ViewVM)Shown.BindingContext).EngineInsp);
    }

    [Fact]
    public void ADataViewReadsTheDeviceSwitchesListAndLayoutAndShowsDetails()
    {
        var vm = OpenList("Setpoints");
        WaitForValue(vm, "DS1", Plc.Get("DS1"));
        // No action in the app follows: the new value must reach the row by the page's own
        // reading.
        Plc.Set("DS1", "777");
        WaitForValue(vm, "DS1", "777");
        Assert.Contains(vm.AddressesDispType, t => t.AddressDataTypeFullName == "Floating Point");

        // Answers the list picker that BtnListChange opens.
        AppHost.Answers.Enqueue("Maintenance");
        Tap("BtnListChange");
        Assert.True(AppHost.WaitFor(() => vm.EngineInsp == "Maintenance" && vm.PLCAddressCharacteristics.Count == 3));
        Tap("BtnSetting");
        Tap("OptNickValue");
        // OptNickValue selects view type 3, which puts nickname and value on one line and hides
        // the grid address.
        Assert.Equal(3, AppSetting.DataViewViewType);
        Assert.True(Row(vm, "DD1").IsVisibleNickNameAddressOnSame && !Row(vm, "DD1").IsVisibleAddressInGrid);

        WaitForValue(vm, "DD1", Plc.Get("DD1"));
        // Tapping a row's nickname opens its detail popup, which shows the device's value.
        Tap("Part_Count");
        WaitForPage("PopupPage");
        Assert.Contains(Plc.Get("DD1"), AppHost.Dump());
        Tap("Close");
        WaitForPage("DataView_View");
        // Closing the popup must keep the list that was switched to.
        Assert.Equal("Maintenance", vm.EngineInsp);
    }

    [Fact]
    public void OpenedListsAreRecentAndReopenAndDeleteAllClearsThem()
    {
        OpenList("Maintenance");
        AppHost.Back();
        WaitForPage("DataView_ListPage");
        AppHost.Back();
        WaitForPage("Monitor");
        var vm = (MonitorVM)Shown.BindingContext;
        // The last opened list heads the recent entries on Monitor and opens again from there.
        Assert.True(AppHost.WaitFor(() => vm.RecentlyFrames?.FirstOrDefault()?.RecentItem == "Maintenance"));
        Tap("Maintenance");
        WaitForPage("DataView_View");
        Assert.Equal("Maintenance", ((DataView_ViewVM)Shown.BindingContext).EngineInsp);
        AppHost.Back();
        WaitForPage("Monitor");
        AppHost.Answers.Enqueue("Yes");
        Tap("BtnDeleteAll");
        // After Delete all the recent list is null and the delete button hidden.
        Assert.True(AppHost.WaitFor(() => vm.RecentlyFrames == null && !vm.ImgBtnDeleteVisible));
    }

    [Fact]
    public void EditModeWritesChangedRowsRefusesReadOnlyAndAsksBeforeLeaving()
    {
        var vm = OpenList("Line Status");
        // The row shows hex without the leading zeros the device gives, so "0005" shows as "5".
        WaitForValue(vm, "DH1", Plc.Get("DH1").TrimStart('0'));
        Tap("SwitchEditMode");
        Assert.True(vm.IsToggle);
        int toasts = Toasts;
        Tap("Start_PB");
        // Start_PB is read-only: tapping it in edit mode toasts and marks nothing.
        WaitForToast(AppResource.MessageID_3, toasts);

        var dh = Row(vm, "DH1");
        AppHost.Run(() => dh.EntryNewValue = "1F");
        Assert.True(vm.IsEnableWrite);
        // Tapping a bit row in edit mode toggles it, so the expected value is the device's value
        // inverted.
        string y1 = Plc.Get("Y001") == "ON" ? "OFF" : "ON";
        Tap("Motor_Run");
        Tap("BtnWrite");
        // The written DH value lands as four hex digits, "1F" as "001F".
        Assert.True(AppHost.WaitFor(() => Plc.Get("DH1") == "001F" && Plc.Get("Y001") == y1), Plc.Get("DH1"));
        // A pasted value too long to check marks the row, but neither it nor the last one is sent.
        Plc.Set("DH1", "0005");
        AppHost.Run(() => dh.EntryNewValue = "10000000000000000");
        Tap("BtnWrite");
        // Passes when the wait times out after 1 s with the device value unchanged.
        Assert.False(AppHost.WaitFor(() => Plc.Get("DH1") != "0005", 1000), Plc.Get("DH1"));

        // Leaves a pending change so that leaving asks first: No stays on the page, Yes leaves.
        Tap("Alarm_Lamp");
        AppHost.Answers.Enqueue("No");
        AppHost.Back();
        Assert.Equal("DataView_View", Shown.GetType().Name);
        AppHost.Answers.Enqueue("Yes");
        AppHost.Back();
        WaitForPage("DataView_ListPage");
    }

    // On a phone whose locale writes decimals with a comma; the popup's value is typed with a dot.
    [Fact]
    public void BulkEditWritesTheRowsEditedInThePopup()
    {
        // The culture is read and set on the UI thread, and the old one is restored in finally.
        var culture = AppHost.Run(() => CultureInfo.CurrentCulture);
        AppHost.Run(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
        try
        {
            var vm = OpenList("Setpoints");
            Tap("BtnBulkEdit");
            int toasts = Toasts;
            Tap("AI1_mA");
            // AI1_mA is read-only, so bulk edit refuses it with the same toast as edit mode.
            WaitForToast(AppResource.MessageID_3, toasts);
            foreach (var (nickname, value) in new[] { ("Speed_SP", "432"), ("Temp_SP", "-12.5") })
            {
                Tap(nickname);
                WaitForPage("PopupPage");
                AppHost.Type("SystemKeyboardEntry", value);
                Tap("OK");
                WaitForPage("DataView_View");
            }
            Tap("BtnBulkWrite");
            // The dot-typed -12.5 must reach the device as -12.5 under a comma culture.
            Assert.True(AppHost.WaitFor(() => Plc.Get("DS1") == "432" && Plc.Get("DF10") == "-12.5"), Plc.Get("DF10"));
            // Two rows written out of two edited.
            Assert.Equal(string.Format(AppResource.MessageID_70, 2, 2), vm.BulkWriteProgressString);
            Assert.Equal("Remote PLC Monitor", vm.PageTitle);
        }
        finally
        {
            AppHost.Run(() => CultureInfo.CurrentCulture = culture);
        }
    }

    // Typing in a row of edit mode: the tick is green in range, red out of it, and what the type's
    // format refuses is dropped from the entry.
    [Theory]
    [InlineData(FENVOTIXHelper.DisplayType.INT, "1000", "0", "1000", "1000", "green")]
    [InlineData(FENVOTIXHelper.DisplayType.INT, "1000", "0", "1001", "1001", "red")]
    [InlineData(FENVOTIXHelper.DisplayType.INT, "1000", "0", "12a", "12", "green")]
    [InlineData(FENVOTIXHelper.DisplayType.INT2, "", "0", "-5", "-5", "red")]
    [InlineData(FENVOTIXHelper.DisplayType.FLOAT, "100", "-20", "-20.5", "-20.5", "red")]
    [InlineData(FENVOTIXHelper.DisplayType.HEX, "FF", "0", "1G", "1", "green")]
    [InlineData(FENVOTIXHelper.DisplayType.HEX2, "FFFFF", "0", "10000", "10000", "green")]
    [InlineData(FENVOTIXHelper.DisplayType.HEX2, "FFFF", "0", "10000", "10000", "red")]
    [InlineData(FENVOTIXHelper.DisplayType.TEXT, "", "", "ABCDE", "ABCD", "green")]
    public void TypedValuesAreCheckedAgainstTheirTypesFormatAndRange(FENVOTIXHelper.DisplayType type, string max, string min, string typed, string kept, string tick)
    {
        // Fresh popup view models give a DataView_ViewVM with no page or device behind it.
        var vm = new DataView_ViewVM(new DataViewPopupVM(), new DataViewEditPopupVM(), new CommPopupVM());
        var item = new MonitorItem(1, "DS1", "DS", 1, " ", " ", type, "0", false, max, min, 4)
        {
            ImgValidTick = ImageSource.FromFile("svgtickimageyellow.png"),
            EntryNewValue = typed,
        };
        // Filters the typed text to the type's format and sets the tick from the range; for
        // example INT with max 1000 keeps "12" of "12a" and turns red at 1001, INT2 with min 0 is
        // red at -5, HEX2 with max FFFF is red at 10000, and TEXT keeps four of "ABCDE".
        vm.entrycommand(item);
        // The tick image name ends in green.png or red.png.
        Assert.EndsWith(tick + ".png", item.ImgValidTick.ToString());
        Assert.Equal(kept, item.EntryNewValue);
    }
}
