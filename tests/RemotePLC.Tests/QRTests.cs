/*
 * Drives the code-reader screen end to end, on a Plc object that is shared by the "App"
 * collection. Open logs in, opens the reader through the Monitor's QR command, and may answer the
 * list picker. Scan renders a real QR picture with ZXing and feeds it to the camera view, and
 * Write confirms the value popup. The tests then read back TXT101 and C10 from the Plc, the
 * history rows in the PLC's SQLite database, the Monitor's recents and the per-account
 * Preferences. The last two tests build QR_WriteValuePopupVM directly, to check how it validates a
 * value and how it writes.
 */
using CommunityToolkit.Maui.Alerts;
using RemotePLC.Models;
using RemotePLC.Models.SQLite;
using RemotePLC.PopupViewModels;
using RemotePLC.ViewModels.QRVM;
using SkiaSharp;
using Stubs.Host;
using ZXing.Net.Maui.Controls;
using static RemotePLC.Tests.AppFixture;
using MonitorVM = RemotePLC.ViewModels.MonitorVM.MonitorVM;

namespace RemotePLC.Tests;

// The code reader on the PLC stand-in, whose list "Label Scan" writes TXT101 (20 characters,
// ended by CR) and then sets C10, the completion flag.
[Collection("App")]
public class QRTests
{
    // Logs in and opens the code reader from the Monitor's tile, choosing the list if asked.
    static QR_MainVM Open(bool list = true)
    {
        LogIn();
        AppHost.Run(() => ((MonitorVM)Shown.BindingContext).CmdQR_MainFrame.Execute(null));
        WaitForPage("QR_Main");
        if (list)
        {
            // The answer is queued before the tap, so it is already waiting when the picker shown
            // by FrmListName asks for it.
            AppHost.Answers.Enqueue("Label Scan");
            Tap("FrmListName");
        }
        return (QR_MainVM)Shown.BindingContext;
    }

    // The camera view shown on the page, as the host's camera command finds it.
    static CameraBarcodeReaderView Camera => AppHost.Shown.OfType<CameraBarcodeReaderView>().First();

    // Holds a QR code of the text in front of the camera.
    static void Scan(string text)
    {
        // ZXing writes four bytes per pixel. They are copied as they stand into a Bgra8888 bitmap
        // of the same 200 × 200 size.
        var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } }.Write(text);
        using var bitmap = new SKBitmap(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
        // The process id keeps parallel test processes from sharing one file, and each scan
        // overwrites the last one.
        string path = Path.Combine(Path.GetTempPath(), $"qr-{Environment.ProcessId}.png");
        using (var file = File.Create(path))
        {
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        // Feed returns what it decoded, so this makes sure the picture is readable before a test
        // waits on how the app reacts.
        Assert.Equal(text, AppHost.Run(() => Camera.Feed(path)));
    }

    static void Write()
    {
        WaitForPage("PopupPage");
        Press("Write");
        WaitForPage("QR_Main");
    }

    [Fact]
    public void ScannedPictureWritesItsTextAndSetsTheCompletionBit()
    {
        Open();
        // C10 is cleared first so that reading ON afterwards can only come from this write.
        Plc.Set("C10", "OFF");
        Scan("LOT-4711-A");
        WaitForPage("PopupPage");
        // "LOT-4711-A" is 10 characters out of the 20 that TXT101 holds.
        Assert.Contains("10/20 characters", AppHost.Dump());
        Write();
        // The 10 characters plus the CR ending make 11 to read back.
        Assert.Equal("LOT-4711-A\r", Plc.Get("TXT101", 11));
        Assert.Equal("ON", Plc.Get("C10"));
    }

    [Fact]
    public void ManualEntryWritesTheTypedText()
    {
        Open();
        Tap("ImgKeyboard");
        WaitForPage("PopupPage");
        AppHost.Type("EntryValue", "PART-77");
        Write();
        // "PART-77" is 7 characters, plus the CR ending, which gives 8.
        Assert.Equal("PART-77\r", Plc.Get("TXT101", 8));
    }

    [Fact]
    public async Task HistoryListsThisAccountsScansNewestFirst()
    {
        Open();
        await ClickPLC.SelectedPLC.DB.SaveQRHistoryAsync(new QRHistorySQLite { ScanValue = "OTHER", AccountName = "operator" });
        Scan("BOX-2");
        Write();
        Tap("ImgHistory");
        WaitForPage("QR_History");
        var rows = AppHost.Run(() => ((CollectionView)AppHost.Find("LstHistory")).ItemsSource.Cast<QRHistorySQLite>().ToList());
        // Index 0 is the newest scan, and the stored value keeps its CR ending.
        Assert.Equal("BOX-2\r", rows[0].ScanValue);
        Assert.All(rows, r => Assert.Equal("admin", r.AccountName));
    }

    [Fact]
    public void TileOpensTheCodeReaderAndItsRecentReopensItWithTheList()
    {
        Open(list: false);
        // Until a list is chosen, tapping the keyboard does nothing, and Tap reports false.
        Assert.False(AppHost.Tap("ImgKeyboard"));
        AppHost.Answers.Enqueue("Label Scan");
        Tap("FrmListName");
        Assert.True(AppHost.Tap("ImgKeyboard"));
        WaitForPage("PopupPage");
        Press("Cancel");
        WaitForPage("QR_Main");
        Tap("Back");
        WaitForPage("Monitor");
        var monitor = (MonitorVM)Shown.BindingContext;
        // The label holds a newline. The recents are polled because they may fill after the
        // Monitor appears.
        Assert.True(AppHost.WaitFor(() => monitor.RecentlyFrames?.Any(r => r.RecentModule == "Code\nReader") == true));
        // Selecting the recent reopens the reader with the list that was last chosen, "Label
        // Scan".
        AppHost.Run(() => monitor.RecentFrameSelected = monitor.RecentlyFrames.First(r => r.RecentModule == "Code\nReader"));
        WaitForPage("QR_Main");
        Assert.Equal("Label Scan", ((QR_MainVM)Shown.BindingContext).DataWriteDest);
    }

    [Fact]
    public void TogglesKeepTheirSettingsPerAccount()
    {
        Open();
        bool vibration = AppSetting.QRVibration, torch = Camera.IsTorchOn;
        Tap("ImgVibration");
        Tap("ImgFlash");
        Assert.Equal(!torch, Camera.IsTorchOn);
        // The key is the account name followed by "QRVibration". Only admin is logged in, so no
        // key exists for operator.
        Assert.Equal(!vibration, Preferences.Get("adminQRVibration", vibration));
        Assert.False(Preferences.ContainsKey("operatorQRVibration"));
        var vm = Open();
        // Open builds a new view model. If vibration started on, it is now off and shows
        // vibrationoff.png.
        Assert.Equal(vibration ? "vibrationoff.png" : "vibration_fill0_wght400_grad0_opsz.png", ((FileImageSource)vm.ImgSrcVibrationOn).File);
        Assert.Equal(!torch, Camera.IsTorchOn);
        Tap("ImgVibration");
        Tap("ImgFlash");
    }

    [Fact]
    public void ScanWithoutAListShowsTheScanResult()
    {
        Open(list: false);
        Scan("SN-1");
        WaitForPage("QR_ScanResult");
        Assert.Contains("SN-1", AppHost.Dump());
        // The result page goes back to QR_Main by itself, within the 6 seconds allowed here.
        WaitForPage("QR_Main", 6000);
        // Left early, the scan result does not go back a second time from the page shown then.
        Scan("SN-2");
        WaitForPage("QR_ScanResult");
        Tap("Back");
        WaitForPage("QR_Main");
        // The sleep outlasts that automatic return, so a stray second navigation would already
        // have happened.
        Thread.Sleep(3500);
        Assert.Equal("QR_Main", Shown.GetType().Name);
    }

    [Theory]
    [InlineData(false, "ABCD", "ABCDE", "ABCDE", true)]
    [InlineData(false, "ABCDE", "ABCDEF", "ABCDE", true)]
    [InlineData(true, "", "ABCDEF", "ABCDEF", false)]
    [InlineData(false, "AB", "ABé", "AB", true)]
    [InlineData(false, "AB", "AB\t", "AB", true)]
    [InlineData(false, "AB", "AB\n", "AB", true)]
    public void ValueIsCheckedForLengthAndCharacters(bool scanned, string old, string typed, string kept, bool writable)
    {
        // With a limit of 5, "ABCDEF" typed by hand reverts to "ABCDE", while a scanned "ABCDEF"
        // stays but hides Write and shows the limit message. A non-ASCII letter, a tab or a
        // newline reverts to the old text.
        var vm = new QR_WriteValuePopupVM { _QRSelectedPartMaxRange = 5, bIsScannedWrite = scanned, EntryNewValue = typed };
        vm.EntryValueChanged(new TextChangedEventArgs(old, typed));
        Assert.Equal(kept, vm.EntryNewValue);
        Assert.Equal(writable, vm.IsVisibleWriteBtn);
        Assert.Equal(!writable, vm.IsVisibleTxtLimitExceed);
    }

    [Fact]
    public void TerminationCodeIsAddedOnlyWhenUsedAndAnUnknownFlagIsToasted()
    {
        Open(list: false);
        Plc.Set("C10", "OFF");
        var vm = new QR_WriteValuePopupVM { itemToWrite = new QRDataSQLite { MemType = "TXT", Address = 101, Length = 20, CompletionFlagAddress = 99 }, EntryNewValue = "NOEND" };
        AppHost.Run(() => vm.CmdWriteBtnTapped());
        // Without a termination code, the 5 characters are followed by a NUL. The unknown flag
        // address leaves C10 OFF and raises the toast.
        Assert.Equal("NOEND\0", Plc.Get("TXT101", 6));
        Assert.Equal("OFF", Plc.Get("C10"));
        Assert.Contains("The completion flag address was not found.", Toast.History);
        vm._BUseTerminationCode = true;
        vm._TerminationCode = ';';
        vm.itemToWrite.CompletionFlagAddress = 7;
        AppHost.Run(() => vm.CmdWriteBtnTapped());
        // With the termination code turned on, ';' takes the place of the NUL, and with flag
        // address 7 set, C10 reads ON afterwards.
        Assert.Equal("NOEND;", Plc.Get("TXT101", 6));
        Assert.Equal("ON", Plc.Get("C10"));
    }
}
