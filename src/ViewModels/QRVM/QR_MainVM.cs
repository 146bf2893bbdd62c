/*
 * Drives the camera code-reader screen: it keeps the scanner, torch, vibration and sound toggles
 * in step with AppSetting, and sends each detected code either to a write popup for the chosen
 * list or to the scan-result page. DataWriteDest holds the chosen list name, and
 * AppResource.MessageID_23 is the placeholder for no list. Picking from the action sheet, or
 * arriving with a QRRecently query value, replaces it and enables the keyboard button. IsScanning
 * gates BarcodesDetected; it is switched off while a sheet, popup or navigation is in progress,
 * then switched back on. The three static toggle flags are shared by every instance and reloaded
 * from AppSetting on each OnPageLoad.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using RemotePLC.Models;
using RemotePLC.Models.JsonData;
using RemotePLC.Models.SQLite;
using RemotePLC.PopupViewModels;
using RemotePLC.PopupViews;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.Windows.Input;
using ZXing.Net.Maui;

namespace RemotePLC.ViewModels.QRVM
{
    /// <summary>
    /// Shell copies a "QRRecently" query value into TxtSelectedQRValue, and OnNavigatedTo then
    /// consumes it.
    /// </summary>
    [QueryProperty(nameof(TxtSelectedQRValue), "QRRecently")]
    public class QR_MainVM : MyBaseViewModel
    {
        /// <summary>
        /// True until the first OnPageLoad; the idiom-dependent icon row and the toggle icons are
        /// set only on that first load.
        /// </summary>
        private bool bOnce = true;
        private bool _isEnableKeyboardBtn;
        private ImageSource _imgSrcBack;
        private ImageSource _imgSrcDataView;
        private ImageSource _imgSrcFlashoff;
        private ImageSource _imgSrcFlashon;
        private ImageSource _imgSrcHistory;
        private ImageSource _imgSrcKeyboard;
        private ImageSource _imgSrcVibrationOn;
        private ImageSource _imgSrcVolumeUp;
        private string _pageTitle;
        private string _dataWriteDest;
        private Color _dataWriteDestColor;
        private bool _isVisibleScanner = true;
        private bool _isVisibleStkAllIcons;
        private bool _isVisibleIPadIcons;
        private QR_WriteValuePopupVM qr_writevalueviewpopupvm;
        /// <summary>
        /// Set while the list action sheet is open, so a second tap is ignored.
        /// </summary>
        private bool bIsCmdListnameTapped = false;
        /// <summary>
        /// Backs IsScanning; it starts true so detection runs as soon as the page appears.
        /// </summary>
        private bool _isScanning = true;
        /// <summary>
        /// Static, so the torch state is shared by every instance; OnPageLoad reloads it from
        /// AppSetting.QRLight.
        /// </summary>
        private static bool bIsFlashOn = false;
        public bool IsEnableKeyboardBtn
        {
            get => _isEnableKeyboardBtn;
            set => SetProperty(ref _isEnableKeyboardBtn, value);
        }
        public string TxtSelectedQRValue { get; set; }
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        public ImageSource ImgSrcDataView
        {
            get => _imgSrcDataView;
            set => SetProperty(ref _imgSrcDataView, value);
        }

        public ImageSource ImgSrcFlashoff
        {
            get => _imgSrcFlashoff;
            set => SetProperty(ref _imgSrcFlashoff, value);
        }
        public ImageSource ImgSrcFlashon
        {
            get => _imgSrcFlashon;
            set => SetProperty(ref _imgSrcFlashon, value);
        }

        public ImageSource ImgSrcHistory
        {
            get => _imgSrcHistory;
            set => SetProperty(ref _imgSrcHistory, value);
        }
        public ImageSource ImgSrcKeyboard
        {
            get => _imgSrcKeyboard;
            set => SetProperty(ref _imgSrcKeyboard, value);
        }

        public ImageSource ImgSrcVibrationOn
        {
            get => _imgSrcVibrationOn;
            set => SetProperty(ref _imgSrcVibrationOn, value);
        }

        public ImageSource ImgSrcVolumeUp
        {
            get => _imgSrcVolumeUp;
            set => SetProperty(ref _imgSrcVolumeUp, value);
        }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }
        public string DataWriteDest
        {
            get => _dataWriteDest;
            set => SetProperty(ref _dataWriteDest, value);
        }
        public Color DataWriteDestColor
        {
            get => _dataWriteDestColor;
            set => SetProperty(ref _dataWriteDestColor, value);
        }
        #region EntryWithLabel
        public bool IsVisibleScanner
        {
            get => _isVisibleScanner;
            set => SetProperty(ref _isVisibleScanner, value);
        }

        public bool IsVisibleStkAllIcons
        {
            get => _isVisibleStkAllIcons;
            set => SetProperty(ref _isVisibleStkAllIcons, value);
        }

        public bool IsVisibleIPadIcons
        {
            get => _isVisibleIPadIcons;
            set => SetProperty(ref _isVisibleIPadIcons, value);
        }
        #endregion
        /// <summary>
        /// OnPageLoad runs before DataWriteDest is set, so on this first call the destination is
        /// null and its colour check is skipped. The placeholder then goes in gray, and the
        /// keyboard stays disabled until a list is chosen.
        /// </summary>
        public QR_MainVM(CommPopupVM commPopupVM, QR_WriteValuePopupVM qr_writevalueviewpopupvm) : base(commPopupVM)
        {
            try
            {
                IsEnableKeyboardBtn = false;
                OnPageLoad(AppTheme);
                DataWriteDest = AppResource.MessageID_23;
                DataWriteDestColor = ColorCodes.GrayColor;
                this.qr_writevalueviewpopupvm = qr_writevalueviewpopupvm;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::QR_MainVM failed. " + ex.Message);
            }
        }
        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);
                // Re-read on every load, so the static flags match the stored settings before the
                // icons below are chosen.
                bIsVibrationOn = AppSetting.QRVibration;
                bIsSoundOn = AppSetting.QRSound;
                bIsFlashOn = AppSetting.QRLight;
                if (bOnce)
                {
                    bOnce = false;
                    // Tablets show the iPad icon row and other idioms the stacked row; only one of
                    // the two becomes visible.
                    if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                    { IsVisibleIPadIcons = true; }
                    else
                    { IsVisibleStkAllIcons = true; }
                    ImgSrcVibrationOn = bIsVibrationOn ? ImageSource.FromFile("vibration_fill0_wght400_grad0_opsz.png") : ImageSource.FromFile("vibrationoff.png");
                    ImgSrcVolumeUp = bIsSoundOn ? ImageSource.FromFile("volume_up_fill0_wght400_grad0_opsz.png") : ImageSource.FromFile("volume_off_fill0_wght400_grad0_opsz.png");
                    ImgSrcFlashoff = bIsFlashOn ? ImageSource.FromFile("flash_on_fill0_wght400_grad0_opsz.png") : ImageSource.FromFile("flash_off_fill0_wght400_grad0_opsz.png");
                    ImgSrcHistory = ImageSource.FromFile("history_fill0_wght400_grad0_opsz.png");
                    ImgSrcKeyboard = ImageSource.FromFile("keyboard_fill0_wght400_grad0_opsz.png");
                }
                PageTitle = "Code Reader";
                // Runs on every load, so the back icon follows a theme change.
                ImgSrcBack = Constant.ImgBack(oSAppTheme == AppTheme.Dark);
                ImgSrcDataView = ImageSource.FromFile("list_fill0_wght400_grad0_opsz.png");
                // Any real list name is shown in black on the light theme and white otherwise; the
                // gray placeholder is left as is.
                if (DataWriteDest != null && !DataWriteDest.Contains(AppResource.MessageID_23))
                { DataWriteDestColor = GetCurrentTheme.GetCurrentThemeName() == AppTheme.Light ? Color.FromArgb("#000000") : Color.FromArgb("#FFFFFF"); }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::OnPageLoad failed. " + ex.Message);
                // After a failure the colour still falls back to the theme's text colour.
                DataWriteDestColor = GetCurrentTheme.GetCurrentThemeName() == AppTheme.Light ? Color.FromArgb("#000000") : Color.FromArgb("#FFFFFF");
            }
        }
        #region NAVIGATATIONS
        public ICommand BackTappedCommand
        {
            get
            {
                return new Command(BackTapped);
            }
        }
        public ICommand OnNavigatedToCommand
        {
            get
            {
                return new Command(OnNavigatedTo);
            }
        }
        public ICommand OnNavigatedFromCommand
        {
            get
            {
                return new Command(OnNavigatedFrom);
            }
        }
        /// <summary>
        /// async void: the base handler runs first, then the torch is turned off and scanning
        /// stops; errors are only logged.
        /// </summary>
        public override async void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
                // Waits until the torch is off so the light does not stay on after leaving the
                // page, without blocking the UI thread the torch call may resume on;
                // FlashOnNavigationFrom catches its own errors, so the await does not throw.
                await FlashOnNavigationFrom();
                IsScanning = false;

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }

        public override async void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
                // Clears the flag set when leaving for the scan result page, so the list button
                // works again on return.
                bIsScanResultNavigate = false;
                // Relights the torch if the stored setting has it on.
                await FlashOnNavigationTo();
                IsScanning = true;

                // A value passed by navigation overrides the destination and enables manual write,
                // same as picking from the list. It is applied once, so a list picked later stays
                // when the page is shown again.
                if (TxtSelectedQRValue != null)
                {
                    RecentltyQRFrameInIt(TxtSelectedQRValue);
                    TxtSelectedQRValue = null;
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::OnNavigatedTo failed. " + ex.Message);
            }
        }
        /// <summary>
        /// Turns the torch off only when the setting says it is on. Android goes through the bound
        /// TouchON property and other platforms through the Flashlight API. bIsFlashOn itself is
        /// left unchanged, so FlashOnNavigationTo can turn the torch back on.
        /// </summary>
        private async Task FlashOnNavigationFrom()
        {
            try
            {
                if (bIsFlashOn)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        TouchON = false;
                    }
                    else
                    {
                        await Flashlight.Default.TurnOffAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::FlashOnNavigationFrom failed. " + ex.Message);
            }

        }
        /// <summary>
        /// Mirror of FlashOnNavigationFrom: it relights the torch when bIsFlashOn is true, through
        /// TouchON on Android and through Flashlight elsewhere.
        /// </summary>
        private async Task FlashOnNavigationTo()
        {
            try
            {
                if (bIsFlashOn)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        TouchON = true;
                    }
                    else
                    {
                        await Flashlight.Default.TurnOnAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::FlashOnNavigationTo failed. " + ex.Message);
            }

        }
        #endregion NAVIGATATIONS
        #region listnameTapped
        public ICommand CmdListname
        {
            get
            {
                return new Command(CmdListnameTapped);
            }
        }
        /// <summary>
        /// Shows an action sheet of the lists marked UseThisList for the selected PLC's account. It
        /// does nothing while a sheet is already open or a jump to the scan result is under way,
        /// and it pauses scanning while the sheet is shown.
        /// </summary>
        private async void CmdListnameTapped()
        {
            try
            {
                if (!bIsCmdListnameTapped && !bIsScanResultNavigate)
                {
                    bIsCmdListnameTapped = true;
                    IsScanning = false;
                    Constant.IsActionSheetVisible = true;
                    // Finds the selected PLC's account by name, then keeps its code-reader lists
                    // whose UseThisList is set. If no account matches, Find returns null and the
                    // member access throws, which the catch logs.
                    List<QRCodeReaderItem> usedLists = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo.Find((x) => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName).RemotePLCSettingItems.QRCodeReader.FindAll((x) => x.UseThisList);
                    List<string> listNames = new List<string>();
                    foreach (var item in usedLists)
                    {
                        listNames.Add(item.ListName);
                    }
                    // A null result or the cancel text leaves the current destination as it was.
                    var result = await Application.Current.MainPage.DisplayActionSheet("List Name", AppResource.MessageID_66, null, listNames.ToArray());
                    if (result != null)
                    {
                        if (result != AppResource.MessageID_66)
                        {
                            IsVisibleScanner = true;
                            DataWriteDest = result;
                            DataWriteDestColor = GetCurrentTheme.GetCurrentThemeName() == AppTheme.Light ? Color.FromArgb("#000000") : Color.FromArgb("#FFFFFF");
                            IsEnableKeyboardBtn = true;
                            // Records the chosen list in the PLC's recently used items under the
                            // code-reader label.
                            ClickPLC.SelectedPLC.DB.AddToRecently("Code\nReader", DataWriteDest);
                        }
                    }
                    // The flag and scanning are reset on both the normal and the failure path, so
                    // the button and the scanner are not left locked.
                    bIsCmdListnameTapped = false;
                    IsScanning = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::CmdListnameTapped Failed. " + ex.Message);
                bIsCmdListnameTapped = false;
                IsScanning = true;
            }
            // Left set while a sheet from an earlier tap is still open.
            if (!bIsCmdListnameTapped)
                Constant.IsActionSheetVisible = false;
        }
        /// <summary>
        /// Applies a list name passed by navigation: it becomes the destination, shown in the theme
        /// colour, and manual write is enabled. Scanning is paused while the fields change and
        /// turned back on afterwards, even after a failure.
        /// </summary>
        private void RecentltyQRFrameInIt(string result)
        {
            try
            {
                IsScanning = false;
                DataWriteDest = result;
                DataWriteDestColor = GetCurrentTheme.GetCurrentThemeName() == AppTheme.Light ? Color.FromArgb("#000000") : Color.FromArgb("#FFFFFF");
                IsVisibleScanner = true;
                IsEnableKeyboardBtn = true;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::RecentltyQRFrameInIt Failed. " + ex.Message);
                bIsCmdListnameTapped = false;
            }
            IsScanning = true;
        }
        #endregion listnameTapped
        #region flashCommand
        public ICommand FlashToggleCommand
        {
            get
            {
                return new Command(FlashCommandTapped);
            }
        }
        /// <summary>
        /// Toggles the torch and stores the new state in AppSetting.QRLight. Android flips the
        /// bound TouchON, while other platforms call Flashlight based on bIsFlashOn. The icon is
        /// chosen from the state before the flip: with bIsFlashOn false, flash_on is shown, and
        /// then QRLight and bIsFlashOn both take the negation of QRLight. A
        /// FeatureNotSupportedException leaves both the flag and the icon unchanged.
        /// </summary>
        private async void FlashCommandTapped()
        {
            try
            {
                if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                {
                    TouchON = !TouchON;
                }
                else
                {
                    if (!bIsFlashOn)
                    {
                        await Flashlight.Default.TurnOnAsync();
                    }
                    else
                    {
                        await Flashlight.Default.TurnOffAsync();
                    }
                }
                ImgSrcFlashoff = bIsFlashOn ? ImageSource.FromFile("flash_off_fill0_wght400_grad0_opsz.png") : ImageSource.FromFile("flash_on_fill0_wght400_grad0_opsz.png");
                AppSetting.QRLight = bIsFlashOn = !AppSetting.QRLight;
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::FlashCommandTapped Failed. " + ex.Message);
            }
        }
        /// <summary>
        /// Torch state for Android, raised as a property change so bound views follow it.
        /// </summary>
        private bool _touchON;
        public bool TouchON
        {
            get => _touchON;
            set
            {
                if (_touchON != value)
                {
                    _touchON = value;
                    OnPropertyChanged(nameof(TouchON));
                }
            }
        }
        #endregion flashCommand
        #region KeyboardIconCommand
        public ICommand ImgBtnKeyboard
        {
            get
            {
                return new Command(QRMannualWrite);
            }
        }
        /// <summary>
        /// The keyboard icon opens the write popup with an empty entry, but only after a list has
        /// been chosen.
        /// </summary>
        private void QRMannualWrite()
        {
            if (IsEnableKeyboardBtn)
                QRWrite();
        }
        #endregion KeyboardIconCommand
        #region QRWriteCMD
        /// <summary>
        /// Opens the write popup for the stored item whose QRName equals DataWriteDest. defaultOpen
        /// true comes from a scan and prefills ScannedValue; false comes from the keyboard button
        /// and leaves the entry empty. It returns at once while a navigation is running or when
        /// openDialog refuses. Past those checks, closeDialog always runs at the end because every
        /// failure inside is caught.
        /// </summary>
        private async void QRWrite(bool defaultOpen = false)
        {

            if (base.IsNavigating)
            {
                return; //Guard Against Double Taps
            }

            if (!MyBaseViewModel.openDialog())
            { return; }
            try
            {

                // Hides the camera, stops detection and turns the torch off before the popup.
                // Detection is off before the first await, so codes found in the meantime are
                // ignored.
                IsVisibleScanner = false;
                IsScanning = false;
                await FlashOnNavigationFrom();
                // A fresh popup view model is built each time the popup opens.
                QR_WriteValuePopupVM qR_WriteValueViewPopupVM = new();
                List<QRDataSQLite> allItems = await ClickPLC.SelectedPLC.DB.GetAllQRAsync();
                // Match by QRName against the chosen list name; if no stored item has that name,
                // no popup opens.
                QRDataSQLite? itemToWrite = allItems.Find((x) => x.QRName == DataWriteDest);
                if (itemToWrite != null)
                {
                    qR_WriteValueViewPopupVM.itemToWrite = itemToWrite;

                    qR_WriteValueViewPopupVM.ListName = itemToWrite.QRName;
                    qR_WriteValueViewPopupVM.IsVisibleReadOnlyBtn = true;
                    qR_WriteValueViewPopupVM.IsVisibleWriteBtn = false;
                    qR_WriteValueViewPopupVM._QRSelectedPartMaxRange = itemToWrite.Length;
                    qR_WriteValueViewPopupVM.EntryNewValue = defaultOpen ? ScannedValue : "";
                    if (qR_WriteValueViewPopupVM.EntryNewValue != "")
                    {

                        // A scanned text ending in a newline loses that one character, e.g.
                        // "ABC\n" becomes "ABC"; only a single trailing newline is removed.
                        if (qR_WriteValueViewPopupVM.EntryNewValue.Substring(qR_WriteValueViewPopupVM.EntryNewValue.Length - 1) == "\n")
                        {
                            qR_WriteValueViewPopupVM.EntryNewValue = qR_WriteValueViewPopupVM.EntryNewValue.Substring(0, qR_WriteValueViewPopupVM.EntryNewValue.Length - 1);
                        }

                        // Marks the popup as filled from a scan rather than typed.
                        qR_WriteValueViewPopupVM.bIsScannedWrite = true;
                    }
                    qR_WriteValueViewPopupVM._BUseTerminationCode = itemToWrite.UseTerminationCode;
                    qR_WriteValueViewPopupVM._TerminationCode = Convert.ToChar(itemToWrite.TerminationCode);
                    QR_WriteValuePopup popup = new(qR_WriteValueViewPopupVM);
                    // Waits until the popup closes before resetting the page state.
                    await Application.Current.MainPage.ShowPopupAsync(popup);

                    bIsScanResultNavigate = false;
                    PageTitle = "Code Reader";
                }
                // Relights the torch if the setting has it on, whether or not a popup was shown.
                await FlashOnNavigationTo();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::QRWrite failed. " + ex.Message);
            }
            // The scanner comes back whether or not the popup opened.
            IsVisibleScanner = true;
            IsScanning = true;
            MyBaseViewModel.closeDialog();
        }
        #endregion QRWriteCMD

        /// <summary>
        /// Bound to the camera view's IsDetecting; only a real change raises PropertyChanged.
        /// </summary>
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                if (!Equals(_isScanning, value))
                {
                    _isScanning = value;
                    OnPropertyChanged(nameof(IsScanning));
                }
            }
        }

        /// <summary>
        /// Text of the last detected code, handed to QRWrite when a list is chosen.
        /// </summary>
        public string ScannedValue;
        /// <summary>
        /// True from the jump to the scan result page until the next OnNavigatedTo or the popup
        /// closing; it blocks the list button meanwhile.
        /// </summary>
        private bool bIsScanResultNavigate = false;

        /// <summary>
        /// Groups a stored item, a scanned text and a dialog name so they can be passed together.
        /// </summary>
        public class ParamToSend
        {
            public QRDataSQLite item;
            public string ScannedText = string.Empty;
            public string OpendialogName = string.Empty;
            public ParamToSend()
            {

            }
        }
        /// <summary>
        /// Started without await from BarcodesDetected, so the pulses run while the scan is
        /// handled.
        /// </summary>
        private async Task VibrateDevice()
        {
            // Vibrate for 500 milliseconds
            Vibration.Vibrate(500);

            // Wait for 800 milliseconds before vibrating again
            await Task.Delay(800);

            // Vibrate for 500 milliseconds again
            Vibration.Vibrate(500);

            // Wait for 800 milliseconds before vibrating again
            await Task.Delay(800);

            // Vibrate for 500 milliseconds again
            Vibration.Vibrate(500);
        }

        #region QRHistoryCommand
        public ICommand QRHistoryCommand
        {
            get
            {
                return new Command(QRHistoryCommand_Tapped);
            }
        }
        /// <summary>
        /// Opens the history page only while isDialogOpen reports no dialog.
        /// </summary>
        public async void QRHistoryCommand_Tapped()
        {
            if (!MyBaseViewModel.isDialogOpen())
            {
                await OnPageJump("QR_History");
            }
        }
        #endregion QRHistoryCommand

        #region VibrationCommand
        /// <summary>
        /// Static like the torch flag; it is loaded from AppSetting.QRVibration in OnPageLoad and
        /// read by BarcodesDetected.
        /// </summary>
        private static bool bIsVibrationOn = false;
        public ICommand VibrationToggledCommand
        {
            get
            {
                return new Command(VibrationCommand_Tapped);
            }
        }
        /// <summary>
        /// The icon is picked from the old state, then the setting and the flag both take the
        /// negation of QRVibration; e.g. when both are true, the vibrationoff icon is shown and
        /// both become false.
        /// </summary>
        private void VibrationCommand_Tapped()
        {
            try
            {
                ImgSrcVibrationOn = bIsVibrationOn ? ImageSource.FromFile("vibrationoff.png") : ImageSource.FromFile("vibration_fill0_wght400_grad0_opsz.png");
                AppSetting.QRVibration = bIsVibrationOn = !AppSetting.QRVibration;

            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::VibrationCommand_Tapped Failed. " + ex.Message);
            }
        }
        #endregion VibrationCommand

        #region VolumeCommand
        /// <summary>
        /// True means sound is on: OnPageLoad shows the volume_up icon for true.
        /// </summary>
        private static bool bIsSoundOn = false;
        public ICommand VolumeToggleCommand
        {
            get
            {
                return new Command(VolumeCommand_Tapped);
            }
        }
        /// <summary>
        /// Same pattern as vibration: with sound off, the volume_up icon is shown and QRSound and
        /// bIsSoundOn both become true.
        /// </summary>
        private void VolumeCommand_Tapped()
        {
            try
            {
                ImgSrcVolumeUp = !bIsSoundOn ? ImageSource.FromFile("volume_up_fill0_wght400_grad0_opsz.png") : ImageSource.FromFile("volume_off_fill0_wght400_grad0_opsz.png");
                AppSetting.QRSound = bIsSoundOn = !AppSetting.QRSound;
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_MainVM::VolumeCommand_Tapped Failed. " + ex.Message);
            }
        }
        #endregion VolumeCommand

        #region QRScanReadCommand
        public ICommand BarcodesDetectedCommand
        {
            get
            {
                return new Command<object>(BarcodesDetected);
            }
        }
        /// <summary>
        /// The camera reports from its own thread, so the work runs on the main thread. With a
        /// list chosen the first code's text goes to the write popup; without one it is shown on
        /// the scan result page.
        /// </summary>
        public void BarcodesDetected(object args)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Detections are dropped while scanning is paused by a sheet, popup or
                    // navigation.
                    if (IsScanning)
                    {
                        // Only the first result is used; an empty result list throws and is
                        // logged.
                        string value = ((BarcodeDetectionEventArgs)args).Results[0].Value;
                        if (bIsVibrationOn)
                        {
                            _ = VibrateDevice();
                        }
                        // The placeholder text means no list has been chosen.
                        if (DataWriteDest != AppResource.MessageID_23)
                        {
                            ScannedValue = value;
                            // Not awaited: QRWrite is async void and normally pauses scanning
                            // itself before its first await.
                            QRWrite(true);
                        }
                        else
                        {
                            // Set before the jump, so the list button stays inactive until the
                            // page is shown again.
                            bIsScanResultNavigate = true;
                            await OnPageJump("QR_ScanResult", new Dictionary<string, object> { { "ScanResult", value } });
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogging.LogError("QR_MainVM::BarcodesDetected failed. " + ex.Message);
                }
            });
        }

        #endregion QRScanReadCommand
    }
}
