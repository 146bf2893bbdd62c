/*
 * Shows a live picture of the selected PLC's modules: each module's image is drawn with SkiaSharp,
 * with its LED and switch states and its analog register values painted on top. OnLoad splits the
 * PLC's module list into slot modules and all other modules. The CPU canvas draws the first
 * non-slot module and places the slot modules onto it. Eight more canvases each draw one of the
 * remaining modules, and every canvas has a portrait copy and a landscape copy. A polling loop,
 * started in OnAppearing or by a "StartReadDataFromPLC" message, reads each module's data from the
 * PLC and invalidates the matching canvas so that its paint handler redraws it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.Utilities;
using RemotePLC.ViewModels;
using RemotePLC.ViewModels.SystemMonitorVM;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace RemotePLC.Views.SystemMonitorMenu;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SystemMonitor : ContentPage, IRecipient<MyMessage>
{
    /// <summary>
    /// Modules whose ID ModuleList.IsSlot accepts, in the order they appear in the PLC's list.
    /// Position 1, 2, … here is the slot index that CanvasDrawSlot and DrawConfigData use.
    /// </summary>
    private List<ModuleData> SlotModuleData;
    /// <summary>
    /// Every other module that has a module definition, in list order. Entry 0 is drawn on the CPU
    /// canvas and entries 1 to 8 on IO1 to IO8.
    /// </summary>
    private List<ModuleData> IOModuleData;
    /// <summary>
    /// Canvas heights are set from these only when a module's bitmap is first loaded; the width
    /// then follows from the image's aspect ratio.
    /// </summary>
    private double PortraitHeightRequest;
    private double LandscapeHeightRequest;

    /// <summary>
    /// Its X is the left edge of the analog value panels in DrawConfigData. All three points
    /// position the register and value text in DrawInputOutputConfigData.
    /// </summary>
    SKPoint sKPointOffsetCoordinatesScaled = new SKPoint(1, 90);
    SKPoint sKPointLeftCoordinatesScaled = new SKPoint(10, 115);
    SKPoint sKPointRightCoordinatesScaled = new SKPoint(290, 140);
    SKColor clrBlack = SKColor.Parse("#000000");
    SKColor clrWhite = SKColor.Parse("#FFFFFF");
    SKColor clrGreen = SKColor.Parse("#3FFC00");
    SKColor clrRed = SKColor.Parse("#FF0000");
    SKColor clrBT = SKColor.Parse("#0F90D5");

    /// <summary>
    /// Fixed panel width and per-row height used only by DrawInputOutputConfigData.
    /// </summary>
    readonly float ScaledDrawWidth = 100;
    readonly float ScaledDrawHeight = 70;

    /// <summary>
    /// Embedded resource loaded whenever a module's own image resource cannot be loaded.
    /// </summary>
    private readonly string srcimagenotavailable = "RemotePLC.Images.SystemMonitor.imagenotavailable.png";
    /// <summary>
    /// Canvas height is the page height divided by this; for example, an 800-unit page gives 500.
    /// </summary>
    readonly double PortraitHeightDivisor = 1.6;
    readonly double LandscapeHeightDivisor = 1.6;

    /// <summary>
    /// Cleared when the page disappears or the PLC leaves the Connected state; the loop checks it
    /// on every pass.
    /// </summary>
    bool bIsPolling = true;
    // Counts the loops started; a loop whose number is no longer the latest ends at its next check.
    int nLEDLoop = 0;
    /// <summary>
    /// When true, DrawConfigData draws the six fixed dummy rows below in place of the module's own
    /// registers and values.
    /// </summary>
    private bool bShowDummyAnalogData = false;
    /// <summary>
    /// Bitmap cache for slot modules, indexed by slot number minus one. Once an entry is loaded it
    /// is reused, and its LEDs are repainted in place.
    /// </summary>
    SKBitmap[] bitmapSlot = new SKBitmap[4];
    /// <summary>
    /// Bitmap cache for non-slot modules: entry 0 is the CPU canvas and entries 1 to 8 are IO1 to
    /// IO8.
    /// </summary>
    SKBitmap[] bitmapIO = new SKBitmap[9];

    String[] dummyAnalogRegisters = { "CH1[DF10]", "CH2[DF11]", "CH3[DF12]", "CH4[DF13]", "CH5[DF14]", "CH6[DF15]" };
    String[] dummyAnalogValues = { "987654321", "987654321", "987654321", "987654321", "123456789.987654321", "123456789.987654321" };
    int dummyAnalogCount = 6; 
    
    /// <summary>
    /// The module lists are built before the height requests are computed. Any failure in either
    /// step is logged and the page is still created.
    /// </summary>
    public SystemMonitor(SystemMonitorVM vm)
    {
        InitializeComponent();
        BindingContext = vm;

        try
        {

            OnLoad();

            PortraitHeightRequest = Application.Current.MainPage.Height / PortraitHeightDivisor;
            LandscapeHeightRequest = Application.Current.MainPage.Height / LandscapeHeightDivisor;

        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::SystemMonitor failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Returns true only when the selected PLC has a module list. When the list is null, both
    /// module lists stay empty but not null, and false is returned. Entries with a null module are
    /// skipped entirely.
    /// </summary>
    private bool OnLoad()
    {
        try
        {
            SlotModuleData = new List<ModuleData>();
            IOModuleData = new List<ModuleData>();

            if (ClickPLC.SelectedPLC.lstModuleData != null)
            {
                for (int i = 0; i < ClickPLC.SelectedPLC.lstModuleData.Count; i++)
                {
                    ModuleData objModuleData = ClickPLC.SelectedPLC.lstModuleData[i];

                    if (objModuleData.module != null)
                    {
                        // Slot modules go to their own list because they are composited onto the
                        // CPU image instead of having their own canvas.
                        if (ModuleList.IsSlot(objModuleData.module.ID))
                        {
                            SlotModuleData.Add(objModuleData);
                        }
                        else
                        {
                            IOModuleData.Add(objModuleData);
                        }
                    }
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::OnLoad failed. " + ex.Message, "");
            return false;
        }

        return false;
    }


    /// <summary>
    /// Clearing the flag makes the running polling loop stop at its next check. Unregistering means
    /// a later start message cannot restart polling while the page is hidden.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        bIsPolling = false;
        WeakReferenceMessenger.Default.Unregister<MyMessage>(this);

        var viewModel = (SystemMonitorVM)BindingContext;
        viewModel.OnNavigatedFromCommand.Execute(null);
    }

    /// <summary>
    /// The flag must be set before the loop starts, or the loop's first check would end it at once.
    /// The loop is not awaited, so OnAppearing returns while polling continues on later awaits.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        bIsPolling = true;
        LEDValuesThread();
        WeakReferenceMessenger.Default.Register<MyMessage>(this);

        var vm = (SystemMonitorVM) BindingContext;
        vm.OnNavigatedToCommand.Execute(null);

    }
    /// <summary>
    /// Restarts polling only when it has stopped, for example after the connection state change
    /// ended the previous loop. If a loop is still running, the message is ignored.
    /// </summary>
    public void Receive(MyMessage message)
    {
        if (message.Value == "StartReadDataFromPLC" && bIsPolling == false)
        {
            bIsPolling = true;
            LEDValuesThread();
        }
    }
    /// <summary>
    /// This polling loop runs for as long as bIsPolling is true and no later loop has been
    /// started. It is started without await, and any exception is logged and ends the loop.
    /// </summary>
    async Task LEDValuesThread()
    {
        // Claiming a new number here makes any older loop still waiting on a delay exit when it
        // next compares its number.
        int loopNumber = ++nLEDLoop;
        try
        {
            while (bIsPolling && loopNumber == nLEDLoop)
            {


                // Leaving the Connected state stops the loop and clears the flag, so a later
                // "StartReadDataFromPLC" message is needed to start it again.
                if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                {
                    bIsPolling = false;
                    return;
                }

                // While pinging, disconnected, or without module lists, the loop waits one second
                // and checks again instead of reading.
                if (ClickPLC.APPSTATE == ClickPLC.AppState.PingResume || !(MyBaseViewModel.bIsPLCConnected) || SlotModuleData == null || IOModuleData == null)
                {
                    await Task.Delay(1000);
                    continue;
                }

                // Physical values are read once per pass, and only when the Scaled option is off.
                // The same analogData object is then passed to every module read.
                if (RadioScaled.IsChecked == false)
                    await ClickPLC.SelectedPLC.analogData.ReadPhysicalValues();

                int index = 0;
                int indexIO = 0;
                int indexSlot = 0;
                foreach (ModuleData moduleData in ClickPLC.SelectedPLC.lstModuleData)
                {
                    // index is the module's position in the full PLC list, counting slot and
                    // non-slot modules alike. If a read fails, the loop only stops the pass early
                    // when the connection flag has dropped; otherwise it moves on to the next
                    // module.
                    if (await ClickPLC.SelectedPLC.ReadModuleData(moduleData, RadioScaled.IsChecked, index++, ClickPLC.SelectedPLC.analogData) == false)
                    {
                        if (MyBaseViewModel.bIsPLCConnected == false)
                        {
                            break;
                        }
                    }

                    // indexIO counts the non-slot modules read so far, so its value names the
                    // canvas that shows the latest one. After a slot module, indexIO does not
                    // change, so the most recent non-slot canvas (normally the CPU) is invalidated
                    // again and shows the slot's new LEDs.
                    if (moduleData.module.IsSlot) indexSlot++;
                    else indexIO++;

                    // No redraw is requested while bIsPinchUpdated is set; the data is still read.
                    if (Constant.bIsPinchUpdated == false)
                    {
                        // Only the canvases for the current orientation are invalidated. The other
                        // layout's copies redraw when that layout next paints.
                        if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                        {
                            if (indexIO == 1) CPU.InvalidateSurface();
                            if (indexIO == 2) IO1.InvalidateSurface();
                            if (indexIO == 3) IO2.InvalidateSurface();
                            if (indexIO == 4) IO3.InvalidateSurface();
                            if (indexIO == 5) IO4.InvalidateSurface();
                            if (indexIO == 6) IO5.InvalidateSurface();
                            if (indexIO == 7) IO6.InvalidateSurface();
                            if (indexIO == 8) IO7.InvalidateSurface();
                            if (indexIO == 9) IO8.InvalidateSurface();
                        }
                        else
                        {
                            if (indexIO == 1) Lndspe_CPU.InvalidateSurface();
                            if (indexIO == 2) Lndspe_IO1.InvalidateSurface();
                            if (indexIO == 3) Lndspe_IO2.InvalidateSurface();
                            if (indexIO == 4) Lndspe_IO3.InvalidateSurface();
                            if (indexIO == 5) Lndspe_IO4.InvalidateSurface();
                            if (indexIO == 6) Lndspe_IO5.InvalidateSurface();
                            if (indexIO == 7) Lndspe_IO6.InvalidateSurface();
                            if (indexIO == 8) Lndspe_IO7.InvalidateSurface();
                            if (indexIO == 9) Lndspe_IO8.InvalidateSurface();
                        }


                    }
                }

                // Short pause between full passes over the module list; the loop conditions are
                // checked again after it.
                await Task.Delay(50);
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::LEDValuesThread failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Portrait is chosen when height is greater than width; a square page counts as landscape.
    /// Only one of the two layout stacks is visible at a time.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        bool isPortrait = height > width;

        StackPortMode.IsVisible = isPortrait;
        StackLandscpeMode.IsVisible = !isPortrait;

        // These new values reach a canvas only if its bitmap has not yet been loaded, because the
        // paint handlers set sizes only on first load.
        PortraitHeightRequest = this.Height / PortraitHeightDivisor;
        LandscapeHeightRequest = this.Height / LandscapeHeightDivisor;

        // On iOS phones the top area is pulled up by 50 units. iOS tablets and Android get no
        // margin, and other platforms keep whatever margin the area already has.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
            stkNotchArea.Margin = new Thickness(0, -50, 0, 0);
        else if (DeviceInfo.Current.Platform == DevicePlatform.iOS && DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            stkNotchArea.Margin = new Thickness(0, 0, 0, 0);
        else if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            stkNotchArea.Margin = new Thickness(0, 0, 0, 0);
    }

    /// <summary>
    /// Paints every LED of every entry onto the given canvas, which is a module's cached bitmap.
    /// Each call overwrites the previous on/off state in place. Entry j of an LED group sits j ×
    /// offset below pt; for example, pt.Y 50, offset 12 and j 2 give y = 49 + 24 = 73.
    /// </summary>
    private void CanvasDrawRect(SKCanvas cnvs, SKPaint paint, List<LEDInfo> lstLEDs)
    {
        try
        {
            foreach (LEDInfo ledInfo in lstLEDs)
            {
                for (int j = 0; j < ledInfo.count; j++)
                {
                    // Two-position switch: a black 9×22 body with an 8×13 white knob. The knob
                    // sits at the top when on and 8 units lower when off.
                    if (ledInfo.type == LEDType.SWITCH_MODE2)
                    {
                        paint.Color = clrBlack;

                        float x = (float)ledInfo.pt.X - 1;
                        float y = (float)(ledInfo.pt.Y - 1 + (j == 0 ? 0 : j * ledInfo.offset));

                        cnvs.DrawRect(x, y, 9, 22, paint);

                        paint.Color = clrWhite;
                        cnvs.DrawRect(x + 1, y + 1 + (ledInfo.IsOFF(j) ? 8 : 0), 8, 13, paint);
                    }
                    else if (ledInfo.type == LEDType.SWITCH_MODE)
                    {
                        paint.Color = clrBlack;

                        float x = (float)ledInfo.pt.X - 1;
                        float y = (float)(ledInfo.pt.Y - 1 + (j == 0 ? 0 : j * ledInfo.offset));

                        cnvs.DrawRoundRect(x, y, 8, 20, 4, 4, paint);

                        paint.Color = clrWhite;
                        cnvs.DrawRect(x + 1, y + (ledInfo.IsOFF(j) ? 8 : 4), 6, 8, paint);
                    }
                    else
                    {
                        // An LED that is off is always black. When on, Bluetooth is blue, error
                        // and Y outputs are red, the listed others are green, and unknown types
                        // stay black.
                        switch (ledInfo.type)
                        {
                            case LEDType.LED_BT:
                                paint.Color = ledInfo.IsOFF(j) ? clrBlack : clrBT;
                                break;

                            case LEDType.LED_WLAN:
                            case LEDType.LED_PWR:
                            case LEDType.LED_RUN:
                            case LEDType.LED_X:
                            case LEDType.LED_SD:
                                paint.Color = ledInfo.IsOFF(j) ? clrBlack : clrGreen;
                                break;

                            case LEDType.LED_ERR:
                            case LEDType.LED_Y:
                                paint.Color = ledInfo.IsOFF(j) ? clrBlack : clrRed;
                                break;

                            default:
                                paint.Color = clrBlack;
                                break;
                        }

                        float x = (float)ledInfo.pt.X - 1;
                        float y = (float)(ledInfo.pt.Y - 1 + (j == 0 ? 0 : j * ledInfo.offset));
                        // Vertical LEDs are 5 wide by 8 tall; horizontal LEDs are 8 wide by 5
                        // tall.
                        if (ledInfo.isVertical)
                            cnvs.DrawRect(x, y, 5, 8, paint);
                        else
                            cnvs.DrawRect(x, y, 8, 5, paint);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::CanvasDrawRect failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Draws the first non-slot module with its LEDs and composites the slot module images onto it.
    /// It also chooses which label grid to show from the CPU's MaxSupportedSlots, then overlays
    /// analog panels for the CPU and each slot. Nothing is drawn until both module lists exist.
    /// </summary>
    private void SKCanvasView_CPUPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        try
        {
            if (SlotModuleData == null || IOModuleData == null)
                return;

            ModuleData moduleData = IOModuleData[0];

            // On first paint the image is loaded, falling back to the not-available image. Both
            // canvas copies are sized to that image's aspect ratio at the current height request.
            if (bitmapIO[0] == null)
            {
                string imagePath = $"RemotePLC.Images.SystemMonitor." + moduleData.module.Image;

                bitmapIO[0] = BitmapExtensions.LoadBitmapResource(GetType(), imagePath);
                if (bitmapIO[0] == null)
                {
                    bitmapIO[0] = BitmapExtensions.LoadBitmapResource(GetType(), srcimagenotavailable);
                }

                CPU.HeightRequest = PortraitHeightRequest;
                CPU.WidthRequest = CalculateWidth(bitmapIO[0].Width, bitmapIO[0].Height, CPU.HeightRequest);

                Lndspe_CPU.HeightRequest = LandscapeHeightRequest;
                Lndspe_CPU.WidthRequest = CalculateWidth(bitmapIO[0].Width, bitmapIO[0].Height, Lndspe_CPU.HeightRequest);
            }

            // LEDs and slot images are painted into the cached bitmap itself, which is then
            // stretched over the whole canvas rectangle.
            using (var tempCanvas = new SKCanvas(bitmapIO[0]))
            using (var tempPaint = new SKPaint())
            {
                tempPaint.Style = SKPaintStyle.StrokeAndFill;
                tempPaint.StrokeWidth = 1;
                tempPaint.StrokeCap = SKStrokeCap.Butt;

                LbllndscpeCPU.Text = LblCPU.Text = moduleData.module.Name;
                LbllndscpeCPUIfSlot1.Text = LblCPUIfSlot1.Text = LbllndscpeCPUIfSlot2.Text = LblCPUIfSlot2.Text = moduleData.module.Name;

                CanvasDrawRect(tempCanvas, tempPaint, moduleData.lstLEDs);

                CanvasDrawSlot(tempCanvas, tempPaint, moduleData);

                // 0 shows only the CPU name. 1 and 2 show the one- or two-slot label grids, and
                // any other value falls back to the CPU name alone.
                switch (moduleData.module.MaxSupportedSlots)
                {
                    case 0:
                        LbllndscpeCPU.IsVisible = LblCPU.IsVisible = true;
                        LbllndscpeGridIfSlot1.IsVisible = LblGridIfSlot1.IsVisible = false;
                        LbllndscpeGridIfSlot2.IsVisible = LblGridIfSlot2.IsVisible = false;
                        break;
                    case 1:
                        LblCPU.IsVisible = LbllndscpeCPU.IsVisible = false;
                        LblGridIfSlot1.IsVisible = LbllndscpeGridIfSlot1.IsVisible = true;
                        LblGridIfSlot2.IsVisible = LbllndscpeGridIfSlot2.IsVisible = false;
                        if (SlotModuleData.Count > 0)
                        {
                            var modifiedModuleID = Convert.ToString(SlotModuleData[0].module.ID);
                            // The slot label is the module ID text with its first six characters
                            // dropped and underscores turned into hyphens.
                            modifiedModuleID = modifiedModuleID.Remove(0, 6);
                            LblSlot1.Text = LbllndscpeSlot1.Text = modifiedModuleID.Replace("_", "-");
                        }
                        break;
                    case 2:
                        LblCPU.IsVisible = LbllndscpeCPU.IsVisible = false;
                        LblGridIfSlot1.IsVisible = LbllndscpeGridIfSlot1.IsVisible = false;
                        LblGridIfSlot2.IsVisible = LbllndscpeGridIfSlot2.IsVisible = true;
                        // In the two-slot layout, the first slot's label is left unchanged when
                        // that slot is marked bBlankPLUSIO.
                        if (SlotModuleData.Count > 0 && SlotModuleData[0].bBlankPLUSIO == false)
                        {
                            var modifiedModuleID = Convert.ToString(SlotModuleData[0].module.ID);
                            modifiedModuleID = modifiedModuleID.Remove(0, 6);
                            LblSlot1IfSlot2.Text = LbllndscpeSlot1IfSlot2.Text = modifiedModuleID.Replace("_", "-");
                        }
                        if (SlotModuleData.Count > 1)
                        {
                            var modifiedModuleID = Convert.ToString(SlotModuleData[1].module.ID);
                            modifiedModuleID = modifiedModuleID.Remove(0, 6);
                            LblSlot2IfSlot2.Text = LbllndscpeSlot2IfSlot2.Text = modifiedModuleID.Replace("_", "-");
                        }
                        break;
                    default:
                        LblCPU.IsVisible = LbllndscpeCPU.IsVisible = true;
                        LblGridIfSlot1.IsVisible = LbllndscpeGridIfSlot1.IsVisible = false;
                        LblGridIfSlot2.IsVisible = LbllndscpeGridIfSlot2.IsVisible = false;
                        break;
                }
            }

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            canvas.Clear();

            canvas.DrawBitmap(bitmapIO[0], info.Rect);

            using (var paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.StrokeAndFill;
                paint.StrokeWidth = 1;
                paint.StrokeCap = SKStrokeCap.Butt;

                // The CPU panel uses index 0; slots use 1, 2, … in list order, matching the
                // horizontal offset DrawConfigData computes from the index.
                DrawConfigData(canvas, paint, moduleData, 0, moduleData.module.MaxSupportedSlots);

                int index = 1;
                foreach (ModuleData SlotData in SlotModuleData)
                {
                    DrawConfigData(canvas, paint, SlotData, index++, moduleData.module.MaxSupportedSlots);
                }
            }
        }
        catch(Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::SKCanvasView_CPUPaintSurface failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Slot number index starts at 1 and advances for every slot module, including blank ones. This
    /// keeps later slots at their position and in their own bitmap cache entry.
    /// </summary>
    private void CanvasDrawSlot(SKCanvas cnvs, SKPaint paint, ModuleData moduleData)
    {
        int index = 1;

        foreach (ModuleData SlotData in SlotModuleData)
        {
            if (SlotData.bBlankPLUSIO)
            {
                index++;
                continue;
            }

            if (bitmapSlot[index - 1] == null)
            {
                string imagePath = $"RemotePLC.Images.SystemMonitor." + SlotData.module.Image;

                bitmapSlot[index - 1] = BitmapExtensions.LoadBitmapResource(GetType(), imagePath);
                if(bitmapSlot[index - 1] == null)
                {
                    imagePath = srcimagenotavailable;
                    bitmapSlot[index - 1] = BitmapExtensions.LoadBitmapResource(GetType(), imagePath);
                }
            }

            using (var tempCanvas = new SKCanvas(bitmapSlot[index - 1]))
            using (var tempPaint = new SKPaint())
            {
                tempPaint.Style = SKPaintStyle.StrokeAndFill;
                tempPaint.StrokeWidth = 1;
                tempPaint.StrokeCap = SKStrokeCap.Butt;

                CanvasDrawRect(tempCanvas, tempPaint, SlotData.lstLEDs);
                // Each slot bitmap is drawn at the horizontal position the CPU module gives for
                // that slot number, at the top edge of the CPU bitmap.
                cnvs.DrawBitmap(bitmapSlot[index - 1], moduleData.module.SlotOffset(index), 0, paint);
            }

            index++;
        }
    }

    /// <summary>
    /// Keeps the image's aspect ratio: a 300×600 image at height 400 gives width 200.
    /// </summary>
    private double CalculateWidth(int width, int height, double heightRequest)
    {
        return (width * heightRequest) / height; 
    }

    /// <summary>
    /// Maps 0 to the portrait CPU canvas and 1 to 8 to IO1 to IO8; any other index gives null.
    /// </summary>
    private SKCanvasView getCanvasViewP(int index)
    {

        switch (index)
        {
            case 0:
                return CPU;
            case 1:
                return IO1;
            case 2:
                return IO2;
            case 3:
                return IO3;
            case 4:
                return IO4;
            case 5:
                return IO5;
            case 6:
                return IO6;
            case 7:
                return IO7;
            case 8:
                return IO8;
        }
        return null;
    }

    /// <summary>
    /// Landscape counterpart of getCanvasViewP, using the same 0 to 8 mapping.
    /// </summary>
    private SKCanvasView getCanvasViewL(int index)
    {

        switch (index)
        {
            case 0:
                return Lndspe_CPU;
            case 1:
                return Lndspe_IO1;
            case 2:
                return Lndspe_IO2;
            case 3:
                return Lndspe_IO3;
            case 4:
                return Lndspe_IO4;
            case 5:
                return Lndspe_IO5;
            case 6:
                return Lndspe_IO6;
            case 7:
                return Lndspe_IO7;
            case 8:
                return Lndspe_IO8;
        }
        return null;
    }

    private Label getLabelP(int index)
    {
        switch (index)
        {
            case 0:
                return LblCPU;
            case 1:
                return LblIO1;
            case 2:
                return LblIO2;
            case 3:
                return LblIO3;
            case 4:
                return LblIO4;
            case 5:
                return LblIO5;
            case 6:
                return LblIO6;
            case 7:
                return LblIO7;
            case 8:
                return LblIO8;
        }

        return null;
    }

    private Label getLabelL(int index)
    {
        switch (index)
        {
            case 0:
                return LbllndscpeCPU;
            case 1:
                return LandscapeLblIO1;
            case 2:
                return LandscapeLblIO2;
            case 3:
                return LandscapeLblIO3;
            case 4:
                return LandscapeLblIO4;
            case 5:
                return LandscapeLblIO5;
            case 6:
                return LandscapeLblIO6;
            case 7:
                return LandscapeLblIO7;
            case 8:
                return LandscapeLblIO8;
        }

        return null;
    }

    /// <summary>
    /// Draws the non-slot module at position ioIndex onto its canvas. If no module sits at that
    /// position, or drawing throws, the label and canvas in both layouts are hidden instead. Only
    /// the successful path returns before the hiding code.
    /// </summary>
    private void SKCanvasView_IOPaintSurface(int ioIndex, object sender, SKPaintSurfaceEventArgs e)
    {
        if (ioIndex > 8)
            return;

        Label lblP = getLabelP(ioIndex);
        Label lblL = getLabelL(ioIndex);
        SKCanvasView cnvsP = getCanvasViewP(ioIndex);
        SKCanvasView cnvsL = getCanvasViewL(ioIndex);

        if (lblP == null)  return;
        if (lblL == null) return;
        if (cnvsP == null) return;
        if (cnvsL == null) return;

        try
        { 
            if(IOModuleData != null && IOModuleData.Count > ioIndex)
            {
                ModuleData moduleData = IOModuleData[ioIndex];

                // First paint loads and caches the image, sizes both canvases from its aspect
                // ratio, and sets both labels to the module name and canvas width.
                if (bitmapIO[ioIndex] == null)
                {
                    string imagePath = $"RemotePLC.Images.SystemMonitor." + moduleData.module.Image;

                    bitmapIO[ioIndex] = BitmapExtensions.LoadBitmapResource(GetType(), imagePath);
                    if (bitmapIO[ioIndex] == null)
                    {
                        imagePath = srcimagenotavailable;
                        bitmapIO[ioIndex] = BitmapExtensions.LoadBitmapResource(GetType(), imagePath);
                    }


                    cnvsP.HeightRequest = PortraitHeightRequest;
                    cnvsP.WidthRequest = CalculateWidth(bitmapIO[ioIndex].Width, bitmapIO[ioIndex].Height, cnvsP.HeightRequest);

                    cnvsL.HeightRequest = LandscapeHeightRequest;
                    cnvsL.WidthRequest = CalculateWidth(bitmapIO[ioIndex].Width, bitmapIO[ioIndex].Height, cnvsL.HeightRequest);

                    lblP.Text = lblL.Text = moduleData.module.Name;
                    lblP.WidthRequest = cnvsP.WidthRequest;
                    lblL.WidthRequest = cnvsL.WidthRequest;
                }

                using (var tempCanvas = new SKCanvas(bitmapIO[ioIndex]))
                using (var tempPaint = new SKPaint())
                {
                    tempPaint.Style = SKPaintStyle.StrokeAndFill;
                    tempPaint.StrokeWidth = 1;
                    tempPaint.StrokeCap = SKStrokeCap.Butt;

                    CanvasDrawRect(tempCanvas, tempPaint, moduleData.lstLEDs);
                }

                var info = e.Info;
                var canvas = e.Surface.Canvas;

                canvas.Clear();

                canvas.DrawBitmap(bitmapIO[ioIndex], info.Rect);

                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.StrokeAndFill;
                    paint.StrokeWidth = 1;
                    paint.StrokeCap = SKStrokeCap.Butt;

                    // IO modules always use slot index 0 and slot count 0, so their panel starts
                    // at the left edge.
                    DrawConfigData(canvas, paint, moduleData, 0, 0);
                }

                return;
            }
        }
        catch(Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::SKCanvasView_IOPaintSurface failed. " + ex.Message, "");
        }


        lblP.IsVisible = false;
        lblL.IsVisible = false;
        cnvsP.IsVisible = false;
        cnvsL.IsVisible = false;
    }

    /// <summary>
    /// The eight handlers differ only in the position they pass on.
    /// </summary>
    private void SKCanvasView_IO1PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(1, sender, e);
    }
    private void SKCanvasView_IO2PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(2, sender, e);
    }
    private void SKCanvasView_IO3PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(3, sender, e);
    }
    private void SKCanvasView_IO4PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(4, sender, e);
    }
    private void SKCanvasView_IO5PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(5, sender, e);
    }
    private void SKCanvasView_IO6PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(6, sender, e);
    }
    private void SKCanvasView_IO7PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(7, sender, e);
    }
    private void SKCanvasView_IO8PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvasView_IOPaintSurface(8, sender, e);
    }

    /// <summary>
    /// The view model's back command handles navigation for the hardware back button.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        SystemMonitorVM svm = (SystemMonitorVM)BindingContext;
        svm.BackTappedCommand.Execute(svm);

        // Return true to prevent further processing
        return true;
    }

    /// <summary>
    /// Draws a panel of register name and value rows, at the top of the canvas when bTop is set and
    /// near the bottom otherwise. For a 600-high canvas, margin = 600/30 + 2 = 22; with 3 rows of
    /// data, rowCount = 6 and the panel is 132 high. It starts at y 60 when at the top, or at 588 −
    /// 132 = 456 when at the bottom.
    /// </summary>
    private void DrawConfigData(bool bTop, SKCanvas cnvs, SKPaint paint, ModuleData moduleData, int nStartIdx, int nSupportedSlotes)
    {
        try
        { 
            string[] analogRegisters = bShowDummyAnalogData? dummyAnalogRegisters : moduleData.analogRegisters;
            string[] analogValues = bShowDummyAnalogData ? dummyAnalogValues : moduleData.analogValues;
            int Count = bShowDummyAnalogData ? dummyAnalogCount : moduleData.analogInfo.ConfigData.Count;

            int totalHeight = cnvs.DeviceClipBounds.Height;
            int totalWidth = cnvs.DeviceClipBounds.Width;

            // The horizontal strip for the panel depends on the module type. A slot gets a third
            // of the width with two supported slots and a half otherwise. The CPU gets the right
            // half, offset by one half-width. A slot's offset is its width share times its slot
            // index, and other modules start at 0.
            if (moduleData.module.IsSlot)
            {
                if (nSupportedSlotes == 2)
                {
                    totalWidth /= 3;
                }
                else
                {
                    totalWidth /= 2;
                }
            } else if (moduleData.module.IsCPU)
                totalWidth /= 2;

            int margin = (totalHeight / 30) + 2;
            int rowCount = Count * 2;
            int allocatedWidthDifference = moduleData.module.IsCPU ? totalWidth : moduleData.module.IsSlot ? totalWidth * nStartIdx : 0;

            int valuesXStart = (int)(sKPointOffsetCoordinatesScaled.X + allocatedWidthDifference + 1);
            int yStart = bTop ? (int)(totalHeight * 0.1) : (int)(totalHeight * 0.98 - (margin * rowCount));

            int width = totalWidth - 1;
            int height = margin * rowCount;

            // Rows are drawn with a margin one less than the panel was sized with, so the last
            // value line stays inside the rectangle.
            margin = margin - 1;

            // The panel uses the paint's current color, which the caller sets to black. The text
            // is then switched to white.
            cnvs.DrawRect(valuesXStart, yStart, width, height, paint);

            paint.Color = clrWhite;
            // Text size scales with the panel width; for example, a 399-wide panel gives size 36
            // after integer division.
            paint.TextSize = width / 11;
            paint.Typeface = SKTypeface.FromFamilyName("Arial");

            // Row i puts the register name left-aligned at margin × (2i+1) and its value
            // right-aligned at margin × (2i+2). With margin 21, row 0 lands at +21 and +42. A null
            // value leaves only the name.
            for (int i = 0; i < Count; i++)
            {
                paint.TextAlign = SKTextAlign.Left;
                SKPoint valuesCoordinates = new SKPoint(valuesXStart, yStart + (margin * (i * 2 + 1)));

                cnvs.DrawText(analogRegisters[i], valuesCoordinates, paint);

                paint.TextAlign = SKTextAlign.Right;
                valuesCoordinates = new SKPoint(valuesXStart + width, yStart + (margin * ((i + 1) * 2)));

                int decimalPlaces = i + 1;
                if (RadioScaled.IsChecked || RadioScaledLndscpe.IsChecked)
                    decimalPlaces *= 10;

                if (analogValues[i] != null)
                    cnvs.DrawText(analogValues[i], valuesCoordinates, paint);
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::DrawConfigDataAtBottom failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Draws a panel only when the module has analog info, config data, register names and values.
    /// Modules with inputs or outputs get it at the bottom; others get it at the top.
    /// </summary>
    private void DrawConfigData(SKCanvas cnvs, SKPaint paint, ModuleData moduleData, int nStartIdx, int nSupportedSlotes)
    {
        try
        {
            paint.Color = clrBlack;

            if (moduleData.analogInfo != null && moduleData.analogInfo.ConfigData != null && moduleData.analogRegisters != null && moduleData.analogValues != null)
            {
                if(moduleData.module.HasInput  || moduleData.module.HasOutput)
                {
                    DrawConfigData(false, cnvs, paint, moduleData, nStartIdx, nSupportedSlotes);
                }
                else
                {
                    DrawConfigData(true, cnvs, paint, moduleData, nStartIdx, nSupportedSlotes);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("SystemMonitor::DrawConfigData failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Draws an input block and then an output block at fixed coordinates, with rows 22 units
    /// apart. The number of rows in each block is the number of register names containing "IN" or
    /// "OUT".
    /// </summary>
    private void DrawInputOutputConfigData(SKCanvas cnvs, SKPaint paint, ModuleData moduleData)
    {
        int count = GetInputCount(moduleData.analogRegisters);
        int outcount = GetOutputCount(moduleData.analogRegisters);

        cnvs.DrawRect((sKPointOffsetCoordinatesScaled.X), (sKPointOffsetCoordinatesScaled.Y), ScaledDrawWidth, (ScaledDrawHeight *  count), paint);

        paint.Color = clrWhite;
        paint.TextSize = 10;

        for (int i = 0; i < count; i++)
        {
            paint.TextAlign = SKTextAlign.Left;
            SKPoint coord = new SKPoint(sKPointLeftCoordinatesScaled.X, (sKPointLeftCoordinatesScaled.Y + (22 * i)));
            cnvs.DrawText(moduleData.analogRegisters[i], coord, paint);

            paint.TextAlign = SKTextAlign.Right;
            coord = new SKPoint(sKPointRightCoordinatesScaled.X, (sKPointRightCoordinatesScaled.Y + (22 * i)));

            int decimalPlaces = i+1;
            if (RadioScaled.IsChecked || RadioScaledLndscpe.IsChecked)
                decimalPlaces *= 10;

            if(moduleData.analogValues[i] != null)
                cnvs.DrawText(moduleData.analogValues[i], coord, paint);
        }

        cnvs.DrawRect((sKPointOffsetCoordinatesScaled.X), (ScaledDrawHeight * count) + 2, ScaledDrawWidth, (ScaledDrawHeight * outcount), paint);

        paint.Color = clrWhite;
        paint.TextSize = 10;

        for (int i = count - 1; i < (outcount + count); i++)
        {
            paint.TextAlign = SKTextAlign.Left;
            SKPoint coord = new SKPoint(sKPointLeftCoordinatesScaled.X, (sKPointLeftCoordinatesScaled.Y + (22 * i)) + 2);
            cnvs.DrawText(moduleData.analogRegisters[i], coord, paint);

            paint.TextAlign = SKTextAlign.Right;
            coord = new SKPoint(sKPointRightCoordinatesScaled.X, (sKPointRightCoordinatesScaled.Y + (22 * i)) + 2);
            int decimalPlaces = i + 1;
            if (RadioScaled.IsChecked || RadioScaledLndscpe.IsChecked)
                decimalPlaces *= 10;

            if (moduleData.analogValues[i] != null)
                cnvs.DrawText(moduleData.analogValues[i], coord, paint);

        }
    }
    /// <summary>
    /// Counts names containing "IN" with a case-sensitive match; any such name counts, wherever the
    /// text appears in it.
    /// </summary>
    private int GetInputCount(string[] analogRegisters)
    {
        int  count = 0;
        foreach (string analogRegister in analogRegisters)
        {
            if (analogRegister.Contains("IN"))
                count++;
        }
        return count;
    }
    /// <summary>
    /// Counts names containing "OUT" with the same case-sensitive substring rule as GetInputCount.
    /// </summary>
    private int GetOutputCount(string[] analogRegisters)
    {
        int count = 0;
        foreach (string analogRegister in analogRegisters)
        {
            if (analogRegister.Contains("OUT"))
                count++;
        }
        return count;
    }
}
