/*
 * Opens the Monitor's PLC-tab pages after logging in, and compares what they show with the Plc's
 * memory, modules and error log. Open runs one of MonitorVM's commands on the UI thread, and Pixel
 * saves a canvas to PNG to sample one drawn point. Tests that change the Plc's settings, memory or
 * errors put them back in finally blocks, because the Plc object is shared across the collection.
 * The PLCError.Parse tests work on byte records alone, with no page.
 */
using RemotePLC.Models;
using RemotePLC.ViewModels.ErrorHistoryVM;
using RemotePLC.ViewModels.MonitorVM;
using RemotePLC.ViewModels.ProjectInformationVM;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using Stubs.Host;
using static RemotePLC.Tests.AppFixture;

namespace RemotePLC.Tests;

// The Monitor menu's PLC tab against the PLC stand-in: System Monitor, Error History and Project
// Information, and the rules they rest on.
[Collection("App")]
public class SystemMonitorTests
{
    // Runs a PLC-tab command of the Monitor page and waits for its page.
    static void Open(Func<MonitorVM, System.Windows.Input.ICommand> command, string page)
    {
        // The command must run on the UI thread, so it goes through AppHost.Run. Pages load from
        // the device, hence the 10-second wait.
        AppHost.Run(() => command((MonitorVM)Shown.BindingContext).Execute(null));
        WaitForPage(page, 10000);
    }

    static ModuleData Module(string name) => ClickPLC.SelectedPLC.lstModuleData.First(m => m.module.Name == name);

    static T Named<T>(string name) => AppHost.Run(() => Shown.FindByName<T>(name));

    // The colour of a point of a module's picture (given on its 96 x 160 image) as last drawn.
    static SKColor Pixel(string canvas, int x, int y)
    {
        string file = Path.GetTempFileName();
        Assert.True(AppHost.Run(() => Named<SKCanvasView>(canvas).SaveAsPng(file)));
        using var bitmap = SKBitmap.Decode(file);
        File.Delete(file);
        // Points are given on a 96 × 160 grid and scaled to the saved size. In a 192 × 320 bitmap,
        // for example, (36, 57) becomes (72, 114).
        return bitmap.GetPixel(x * bitmap.Width / 96, y * bitmap.Height / 160);
    }

    [Fact]
    public void SystemMonitorDrawsTheModulesAndItsLedsFollowTheDevice()
    {
        LogIn();
        Open(vm => vm.CmdSysMonitorFrame, "SystemMonitor");
        string page = AppHost.Dump();
        foreach (string name in new[] { "C2-03CPU", "C2-14DR", "C0-16ND3", "C0-08TR", "C0-04AD-1" })
        {
            Assert.Contains(name, page);
        }
        var x = Module("C0-16ND3").lstLEDs.First(l => l.type == Utilities.LEDType.LED_X);
        // Index 0 of this module's X LED is X101, and index 1 is X102.
        Assert.True(AppHost.WaitFor(() => x.IsON(0)), "X101 is on in the device's memory");
        Assert.True(AppHost.WaitFor(() => Pixel("CPU", 36, 57) == SKColor.Parse("#3FFC00")), "PWR is drawn on the CPU");
        try
        {
            Plc.Set("X102", "ON");
            Assert.True(AppHost.WaitFor(() => x.IsON(1) && Pixel("IO1", 12, 61) == SKColor.Parse("#3FFC00")));
            Plc.Set("X102", "OFF");
            // The LED's state and its drawn colour both have to follow the device, from ON to OFF.
            Assert.True(AppHost.WaitFor(() => x.IsOFF(1) && Pixel("IO1", 12, 61) == SKColors.Black));
        }
        finally
        {
            // X102 is switched OFF again even if a wait fails, so later tests find it OFF.
            Plc.Set("X102", "OFF");
        }
    }

    [Fact]
    public void PhysicalValuesAreConvertedFromTheChannelRanges()
    {
        LogIn();
        var ch2 = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO3.ConfigData[1];
        // This changes the logged-in PLC's own settings object, so unit goes back to 1 in finally.
        ch2.unit = 3;
        try
        {
            Open(vm => vm.CmdSysMonitorFrame, "SystemMonitor");
            var ad = Module("C0-04AD-1");
            Assert.True(AppHost.WaitFor(() => ad.analogValues?.SequenceEqual(new[] { "12", "8", "20", "4" }) == true), "the scaled values are DF1-DF4");
            AppHost.Run(() => Named<RadioButton>("RadioPhysical").IsChecked = true);
            // Checking the physical view unchecks the scaled one.
            Assert.False(Named<RadioButton>("RadioScaledLndscpe").IsChecked);
            // Counts 4096, 2048, 8191 and 0 of 13 bits: 4-20 mA but for CH2, set to 0-10 V.
            Assert.True(AppHost.WaitFor(() => ad.analogValues?.SequenceEqual(new[] { "12.0mA", "2.5V", "20.0mA", "4.0mA" }) == true), string.Join(" ", ad.analogValues));
        }
        finally
        {
            ch2.unit = 1;
        }
    }

    [Fact]
    public void ModulesTheCatalogueLackedAndBlankSlotsStillOpen()
    {
        var io3 = Plc.Settings.Modules[3];
        var slots = Plc.Settings.Slots.ToList();
        var (id, name) = (io3.Id, io3.Name);
        (io3.Id, io3.Name) = (173, "C0-16ADH-1");
        Plc.Settings.Slots.Insert(0, new() { Id = 0xFF });
        try
        {
            LogIn();
            Open(vm => vm.CmdSysMonitorFrame, "SystemMonitor");
            Assert.Contains("C0-16ADH-1", AppHost.Dump());
            Assert.True(ClickPLC.SelectedPLC.lstModuleData[1].bBlankPLUSIO);
            AppHost.Run(() => Named<RadioButton>("RadioPhysical").IsChecked = true);
            // Its 16-bit counts, read for the channels it has and not twice as many.
            var values = ClickPLC.SelectedPLC.analogData.physicalValues;
            Assert.True(AppHost.WaitFor(() => values[5, 0] == 4096 && values[5, 2] == 8191), $"{values[5, 0]} {values[5, 2]}");
            // A 16-channel output module's values, which start at index 8.
            (io3.Id, io3.Name) = (175, "C0-16DAH-1");
            // Logging in again reads the changed module list afresh.
            LogIn();
            Open(vm => vm.CmdSysMonitorFrame, "SystemMonitor");
            AppHost.Run(() => Named<RadioButton>("RadioPhysical").IsChecked = true);
            values = ClickPLC.SelectedPLC.analogData.physicalValues;
            Assert.True(AppHost.WaitFor(() => values[5, 8] == 4096 && values[5, 10] == 8191), $"{values[5, 8]} {values[5, 10]}");
        }
        finally
        {
            (io3.Id, io3.Name) = (id, name);
            Plc.Settings.Slots = slots;
        }
    }

    [Fact]
    public void ErrorHistoryListsSortsAndClears()
    {
        // The device's log is saved so it can be rebuilt code by code in finally, because the
        // delete below erases it on the Plc.
        var errors = Plc.Errors;
        try
        {
            LogIn();
            Open(vm => vm.ImgBtnErrorHistory, "ErrorHistory");
            var vm = (ErrorHistoryVM)AppHost.Run(() => Shown.BindingContext);
            Assert.True(AppHost.WaitFor(() => vm.ErrorHistoryList?.Count == 3));
            // The newest comes first. By the classification test, 101 counts as an error, and 209
            // and 1 count as warnings, which gives counts of 1 and 2.
            Assert.Equal(new[] { 101, 209, 1 }, vm.ErrorHistoryList.Select(e => e.Code));
            Assert.Equal(("1", "2"), (vm.LblErrorCount, vm.LblWarningCount));
            Tap("BtnSort");
            Tap("Old");
            Assert.Equal(new[] { 1, 209, 101 }, vm.ErrorHistoryList.Select(e => e.Code));
            // Choosing an order closes the sort list.
            Assert.False(vm.IsVisibleSettingList);
            Tap("BtnSort");
            Tap("New");
            Assert.Equal(new[] { 101, 209, 1 }, vm.ErrorHistoryList.Select(e => e.Code));

            // "Yes" answers the delete confirmation.
            AppHost.Answers.Enqueue("Yes");
            Tap("BtnDelete");
            Assert.True(AppHost.WaitFor(() => vm.ErrorHistoryList.Count == 0 && Plc.Errors.Count == 0));
            // Clearing a log that is already empty still completes with true.
            var cleared = AppHost.Run(() => ClickPLC.SelectedPLC.ClearErrorHistory());
            Assert.True(cleared.Wait(5000) && cleared.Result);
            Assert.Equal(("0", "0"), (vm.LblErrorCount, vm.LblWarningCount));
            Tap("BtnDelete");
            // With nothing to clear, the delete shows this toast.
            Assert.True(AppHost.WaitFor(() => CommunityToolkit.Maui.Alerts.Toast.History.LastOrDefault() == "There is no error history to clear."));
        }
        finally
        {
            Plc.ClearErrors();
            foreach ((ushort code, DateTime time) in errors)
            {
                Plc.AddError(code, time);
            }
        }
    }

    [Theory]
    [InlineData(101, ErrorType.Error, "I/O Module Error")]
    [InlineData(308, ErrorType.Error, "IO8 Module Error")]
    [InlineData(1, ErrorType.Warning, "Power Fail")]
    [InlineData(209, ErrorType.Warning, "Battery Low Voltage")]
    [InlineData(999, ErrorType.Warning, "Error 999")]
    public void ErrorsAreClassifiedByTheirCode(int code, ErrorType type, string message)
    {
        // The record starts at index 2: a big-endian code, then the year in two digits, month,
        // day, hour, minute and second. For 308, the bytes are 1 and 52, and 25, 3, 12 … becomes
        // "2025/03/12 16:21:05".
        var error = PLCError.Parse(new byte[] { 0, 0, (byte)(code >> 8), (byte)code, 25, 3, 12, 16, 21, 5 }, 2);
        Assert.Equal((type, message, "2025/03/12 16:21:05"), (error.Type, error.Message, error.Timestamp));
    }

    [Fact]
    public void EmptyOrUndatedRecordsAreNoErrors()
    {
        // A record whose code is 0 gives null.
        Assert.Null(PLCError.Parse(new byte[] { 0, 0, 25, 3, 12, 16, 21, 5 }, 0));
        // Code 101 with month 13 also gives null.
        Assert.Null(PLCError.Parse(new byte[] { 0, 101, 25, 13, 12, 16, 21, 5 }, 0));
    }

    [Fact]
    public void ProjectInformationShowsTheProjectStatusAndScanTimes()
    {
        try
        {
            LogIn();
            Open(vm => vm.ImgBtnProjectInfo, "ProjectInformation");
            var vm = (ProjectInformationVM)AppHost.Run(() => Shown.BindingContext);
            Assert.True(AppHost.WaitFor(() => vm.LblStatusName == "GOOD"));
            Assert.StartsWith("Sample Line", vm.LblProjectName);
            Assert.Equal(("C2-03CPU", "March 14,2025,09:30:00"), (vm.LblCPUTypeName, vm.LblLastUpdatedDate));
            Assert.Equal(("2 ms", "1 ms", "5 ms"), (vm.LblCurrentScanTime, vm.LblMinimumScanTime, vm.LblMaximumScanTime));
            Assert.Equal("1234 steps / 8000 steps", vm.LblProjectSize);

            // SD1 is set, then BtnRefresh rereads the status, and 101 shows as ERROR.
            Plc.Set("SD1", "101");
            Tap("BtnRefresh");
            Assert.True(AppHost.WaitFor(() => vm.LblStatusName == "ERROR"));
            Plc.Set("SD1", "209");
            // The first refresh must finish before the next tap, because a tap is ignored while
            // the view model is still navigating.
            Assert.True(AppHost.WaitFor(() => !vm.IsVisibleStackProgress && !vm.IsNavigating));
            Tap("BtnRefresh");
            Assert.True(AppHost.WaitFor(() => vm.LblStatusName == "WARNING"));
        }
        finally
        {
            // SD1 goes back to 0, so later logins see the status GOOD again.
            Plc.Set("SD1", "0");
        }
    }
}
