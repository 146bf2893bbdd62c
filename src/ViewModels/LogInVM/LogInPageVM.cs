/*
 * Drives the login page for the PLC held in the static ClickPLC.SelectedPLC, switching the view
 * between the login form and a progress panel through IsVisibleLoginPage, IsVisibleStackProgress
 * and IsRefreshingIndicator. DoLogin connects over BLE when Constant.APPMODE is BLE, then picks
 * typed or stored credentials and opens a session if none is active. After that it saves the
 * credentials when asked, reads the project data on a worker thread, builds the database and jumps
 * to the Monitor page. Stored credentials are keyed by BLEMACString in BLE mode and by MAC
 * otherwise. On arrival the page can log in without a tap, while the login button goes through the
 * bIsLoginBtn guard.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using static RemotePLC.Utilities.HelperFunc;

namespace  RemotePLC.ViewModels.LogInVM
{
    /// <summary>
    /// Binds the "selectedPLC" navigation query value to SelectedPLC, but every method below reads
    /// the static ClickPLC.SelectedPLC instead of this property.
    /// </summary>
    [QueryProperty(nameof(SelectedPLC), "selectedPLC")]
    public class LogInPageVM : MyBaseViewModel
    {
        public ClickPLC SelectedPLC { get; set; }

        private ImageSource _imgSrcBack, _imgSrcAccount, _imgSrcVisibiltyOn, _imgSrcVisibiltyOff;
        /// <summary>
        /// Setting ShowPassword also sets the read-only PasswordVisible to the same value and
        /// PasswordHidden to its opposite, so the view can bind two controls to opposite states;
        /// setting true gives PasswordVisible true and PasswordHidden false.
        /// </summary>
        public bool ShowPassword
        {
            get => _ShowPassword;
            set
            {
                SetProperty(ref _ShowPassword, value);
                // The property name is passed explicitly so the change notification is raised for
                // PasswordVisible rather than for the calling ShowPassword setter.
                SetProperty(ref _PasswordVisible, _ShowPassword,nameof(PasswordVisible));
                SetProperty(ref _PasswordHidden, !_ShowPassword,nameof(PasswordHidden));
            }
        }
        public bool PasswordVisible
        {
            get => _PasswordVisible;
        }

        public bool PasswordHidden
        {
            get => _PasswordHidden;
        }
        private bool _ShowPassword;
        private bool _PasswordVisible;
        private bool _PasswordHidden;

        public string PLCName
        {
            get => _plcName;
            set => SetProperty(ref _plcName, value);
        }
        private string _plcName;

        public string EntryAccountName
        {
            get => _entryAccountName;
            set => SetProperty(ref _entryAccountName, value);
        }
        private string _entryAccountName;

        public string EntryPassword
        {
            get => _entryPassword;
            set => SetProperty(ref _entryPassword, value);
        }
        private string _entryPassword;


        /// <summary>
        /// Only when this is true does DoLogin save newly typed credentials under the PLC's MAC
        /// key; CmdUseBiometric flips it.
        /// </summary>
        public bool UseBiometric
        {
            get => _UseBiometric;
            set => SetProperty(ref _UseBiometric, value);
        }
        private bool _UseBiometric;

     
        //========================================================
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }
        //========================================================
        public ImageSource ImgSrcAccount
        {
            get => _imgSrcAccount;
            set => SetProperty(ref _imgSrcAccount, value);
        }
        //========================================================
        public ImageSource ImgSrcVisibiltyOn
        {
            get => _imgSrcVisibiltyOn;
            set => SetProperty(ref _imgSrcVisibiltyOn, value);
        }
        //========================================================
        public ImageSource ImgSrcVisibiltyOff
        {
            get => _imgSrcVisibiltyOff;
            set => SetProperty(ref _imgSrcVisibiltyOff, value);
        }
        public ICommand CmdUseBiometric { get; set; }

        /// <summary>
        /// Starts in the form state, with the form shown, progress hidden and the password masked,
        /// then loads the images and creates the toggle command; an exception is logged and leaves
        /// the instance with whatever had been set before it.
        /// </summary>
        public LogInPageVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            try
            {
                IsRefreshingIndicator = false;
                IsVisibleLoginPage = true;
                IsVisibleStackProgress = false;
                ShowPassword = false;
                // When biometrics are off, UseBiometric starts false, so DoLogin will not store
                // credentials unless the user turns it on.
                if (bBiometricEnable == false)
                {
                    UseBiometric = false;
                }
                OnPageLoad(AppTheme);
                CmdUseBiometric = new Command(() =>
                {
                    UseBiometric = !UseBiometric;
                });
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::LogInPageVM failed. " + ex.Message);
            }
        }
        /// <summary>
        /// Only the back icon depends on the theme; the Dark value selects its dark variant and the
        /// other three icons are fixed files.
        /// </summary>
        public override void OnPageLoad(AppTheme AppTheme)
        {
            try
            {
                Microsoft.Maui.ApplicationModel.AppTheme ap = AppTheme;
                ImgSrcBack = Constant.ImgBack(ap == Microsoft.Maui.ApplicationModel.AppTheme.Dark);
                ImgSrcAccount = ImageSource.FromFile("account_circle_fill0_wght400_grad0_opsz.png");
                ImgSrcVisibiltyOn = ImageSource.FromFile("visibility_fill0_wght400_grad0_opsz.png");
                ImgSrcVisibiltyOff = ImageSource.FromFile("visibility_off_fill0_wght400_grad0_opsz.png");
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::OnPageLoad failed. " + ex.Message);
            }
        }
        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);
        /// <summary>
        /// Runs as async void, so every exception must be caught here; it fills PLCName for the
        /// current mode and may start DoLogin on its own when stored credentials exist.
        /// </summary>
        public async override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
                if (Constant.APPMODE == Constant.AppMode.ModeWiFi)
                {
                    PLCName = ClickPLC.SelectedPLC.Name;
                }
                else if (Constant.APPMODE == Constant.AppMode.ModeBLE)
                {
                    // A BLE device without a name falls back to the string form of its native
                    // device object.
                    PLCName = ClickPLC.SelectedPLC.BLEDevice.Name ?? ClickPLC.SelectedPLC.BLEDevice.NativeDevice.ToString();
                }

                if (bBiometricEnable)
                {
                    // Looked up under the same key DoLogin saves under: BLEMACString in BLE mode,
                    // the Wi-Fi MAC otherwise.
                    LoginCredentials c1 = await HelperFunc.GetLoginInformation(Constant.APPMODE == Constant.AppMode.ModeBLE ? ClickPLC.SelectedPLC.BLEMACString : ClickPLC.SelectedPLC.MAC);
                    if (c1 != null && !string.IsNullOrEmpty(c1.AccountName))
                    {
                        // An automatic login with the stored credentials; it does not pass through
                        // the bIsLoginBtn guard, and DoLogin fetches the stored credentials again
                        // itself.
                        await DoLogin();
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::OnNavigatedTo failed. " + ex.Message);
            }

        }
        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }

        /// <summary>
        /// The login sequence is: look up stored credentials, show progress, connect over BLE,
        /// choose credentials, open a session, save them, then read the PLC data; every failure
        /// path restores the form and blanks both entries.
        /// </summary>
        public async Task DoLogin(bool bLoginBtnPressed = false)
        {
            try
            {
                LoginCredentials loginCredentials = new LoginCredentials();
                loginCredentials = null;
                if (bBiometricEnable)
                {
                    loginCredentials = await HelperFunc.GetLoginInformation(Constant.APPMODE == Constant.AppMode.ModeBLE ? ClickPLC.SelectedPLC.BLEMACString : ClickPLC.SelectedPLC.MAC);
                }
                // A first login means nothing stored or a blank stored account name; with
                // bBiometricEnable false loginCredentials stays null, so every login is treated as
                // a first login.
                bool IsFirstLogin = loginCredentials == null || string.IsNullOrEmpty(loginCredentials.AccountName);

                IsVisibleStackProgress = true;
                // Cleared for the whole login and set back to true on each failure path below.
                Constant.bIsBackToBePerformed = false;
                IsRefreshingIndicator = true;
                IsVisibleLoginPage = false;
                LblProgressMessage = AppResource.MessageID_73;
                // A one-millisecond await yields before the slow connect so the progress panel and
                // message just bound can be drawn.
                await Task.Delay(1);
                if (Constant.APPMODE == Constant.AppMode.ModeBLE)
                {
                    bool status = false;

                    // In BLE mode the link must be up before any session call; if the connect
                    // fails, the form is restored and a toast is shown.
                    status = await ClickPLC.SelectedPLC.objBLESPPAdapter.ConnectAsync(ClickPLC.SelectedPLC.BLEDevice);
                    if (!status)
                    {
                        IsVisibleStackProgress = false;
                        Constant.bIsBackToBePerformed = true;
                        IsRefreshingIndicator = false;
                        IsVisibleLoginPage = true;
                        EntryAccountName = string.Empty;
                        EntryPassword = string.Empty;
                        HelperFunc.ShowToast(AppResource.MessageID_80);
                        return;
                    }
                }

              
                bool saveLoginCredentials = false;
                // Typed credentials are used on a first login or whenever an account name was
                // typed; otherwise the stored pair is reused and not saved again. For example,
                // with "op" stored and both entries blank, the stored pair is used and
                // saveLoginCredentials stays false.
                if (IsFirstLogin || !string.IsNullOrEmpty(EntryAccountName))
                {
                    // A null password becomes an empty string, so the credentials never carry null
                    // for it.
                    if (string.IsNullOrEmpty(EntryPassword))
                    {
                        EntryPassword = "";
                    }

                    // The account name is lower-cased, which makes it case-insensitive; the
                    // password is kept exactly as typed. If the account name is null on a first
                    // login, ToLower throws, and the catch below logs it and restores the form.
                    loginCredentials = new LoginCredentials
                    {
                        AccountName = EntryAccountName.ToLower(),
                        Password = EntryPassword,
                    };
                    saveLoginCredentials = true;
                }

                // The chosen credentials go onto the shared PLC object before the session step,
                // and are null only when nothing was typed or stored.
                ClickPLC.SelectedPLC.loginCredentials = loginCredentials;

                // With a session already active, the login exchange is skipped and the flow goes
                // straight to saving credentials and reading data.
                if (ClickPLC.SelectedPLC.IsSessionActive == false)
                {
                    FENVOTIXComm.FENVOTIXComm.ECommResults result = await ClickPLC.SelectedPLC.CreateSessionAndLogin();

                    // Login_OK has no extra work; execution continues to the save and read steps
                    // below.
                    if (result == FENVOTIXComm.FENVOTIXComm.ECommResults.Login_OK)
                    {

                    }
                    else
                    {
                        // Only some result codes get a message; any other failure result still
                        // disconnects and restores the form silently.
                        if (result == FENVOTIXComm.FENVOTIXComm.ECommResults.StartSession_OverSessionNumber)
                        {
                            HelperFunc.ShowToast(AppResource.MessageID_34);
                        }else if(result == FENVOTIXComm.FENVOTIXComm.ECommResults.StartSession_NG)
                        {
                            HelperFunc.ShowToast(AppResource.MessageID_32);
                        }
                        else if(result == FENVOTIXComm.FENVOTIXComm.ECommResults.StartSession_OverSessionNumber)
                        {
                            await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_16, "OK");
                        }
                     
                        // The BLE link is dropped after a failed session so the next attempt's
                        // ConnectAsync starts from a disconnected device.
                        if (Constant.APPMODE == Constant.AppMode.ModeBLE)
                        {
                            await ClickPLC.SelectedPLC.objBLESPPAdapter.DisconnectAsync(ClickPLC.SelectedPLC.BLEDevice);
                        }

                        IsVisibleStackProgress = false;
                        Constant.bIsBackToBePerformed = true;
                        IsRefreshingIndicator = false;
                        IsVisibleLoginPage = true;
                        EntryAccountName = string.Empty;
                        EntryPassword = string.Empty;
                        return;
                    }
                }


                // Saving requires both freshly chosen credentials and the user's opt-in; the key
                // matches the one used for the lookups above.
                if (saveLoginCredentials && UseBiometric)

                {
                    await HelperFunc.SetLoginInformation(Constant.APPMODE == Constant.AppMode.ModeBLE ? ClickPLC.SelectedPLC.BLEMACString : ClickPLC.SelectedPLC.MAC, loginCredentials);
                }


                LblProgressMessage = AppResource.MessageID_75;
                await Task.Delay(1);
                // ReadPLCData runs on a thread-pool thread, and its progress callback updates
                // LblProgressMessage from that thread while the await keeps this method waiting.
                await Task.Run(() => ReadPLCData());
                // ReadPLCData sets this flag only at the end of a successful read; on failure it
                // has already navigated back to StartMenu itself, so no jump happens here.
                if (bReadPLCDataStatus)
                {
                    await OnPageJump("Monitor");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the ToLower call on a null account name, lands here and
                // returns the page to an empty login form.
                ErrorLogging.LogError("LogInPageVM::DoLogin failed. " + ex.Message);
                IsVisibleStackProgress = false;
                Constant.bIsBackToBePerformed = true;
                IsRefreshingIndicator = false;
                IsVisibleLoginPage = true;
                EntryAccountName = string.Empty;
                EntryPassword = string.Empty;
            }


        }

        /// <summary>
        /// The float cast avoids integer division; for example, total 8 and completed 3 gives
        /// 3*100/8 = 37.5, shown as "37.50%". When completed equals total, the finished message is
        /// shown instead.
        /// </summary>
        public void UpdateProjectReadProgress(int total, int completed)
        {
            if (total != completed)
            {
                LblProgressMessage = AppResource.MessageID_76 + ((float)completed * 100 / total).ToString("0.00") + "%";
            }
            else
            {
                LblProgressMessage = AppResource.MessageID_77;
            }
        }

        /// <summary>
        /// Makes sure the PLC directory exists, then lets the PLC read its data, reporting progress
        /// through UpdateProjectReadProgress. For remote data it parses the LZI file, unzips it
        /// next to itself and parses scp.bin.zi, then builds the database.
        /// </summary>
        private async Task ReadPLCData()
        {
            try
            {
                Directory.CreateDirectory(ClickPLC.SelectedPLC.DirectoryPath);

                bool bLocalData = false;
                (string scpbinFilePath, bool IsLocalData) = await ClickPLC.SelectedPLC.ReadPLCData(bLocalData, UpdateProjectReadProgress);
                bLocalData = IsLocalData;

                if (!bLocalData)
                {
                    string lziFilepath = LziParser.ParseRemotePLCZip(scpbinFilePath);
                    // An empty path or a path to a missing file from the LZI parser is treated as
                    // failure.
                    if (lziFilepath.Length > 0 && File.Exists(lziFilepath))
                    {
                        //Extract remote PLC Data
                        if (HelperFunc.UnZip(lziFilepath, Path.GetDirectoryName(lziFilepath), "ZIP_PASSWORD_PLACEHOLDER"))
                        {
                            // The parsed file is expected in the directory the archive was
                            // extracted to, the same one that holds the LZI file.
                            bool result = RemotePLCZipParser.Parse(Path.GetDirectoryName(lziFilepath) + "/scp.bin.zi");
                            if (!result)
                            {
                                throw new Exception("Invalid PLC data. Remote PLC Data parsing failed.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid PLC data. Failed to retrieve Remote PLC Data.");
                        }

                    }
                    else
                    {
                        throw new Exception("Invalid PLC data. LZI file parsing failed.");
                    }

                }

                // Reached for both local and remote data; any exception from building the database
                // is handled by the same cleanup.
                await ClickPLC.SelectedPLC.CreateDB();
            }
            catch (Exception ex)
            {
                // Failure cleanup clears the PLC's data, logs out, hides the progress panel and
                // drops a BLE link before leaving the page.
                ErrorLogging.LogError("LogInPageVM::ReadPLCData Failed. " + ex.Message);

                ClickPLC.SelectedPLC.ClearPLCData();
                ClickPLC.OnLogout();
                IsRefreshingIndicator = false;
                IsVisibleStackProgress = false;
                IsVisibleLoginPage = true;
                if (Constant.APPMODE == Constant.AppMode.ModeBLE)
                {
                    await ClickPLC.SelectedPLC.objBLESPPAdapter.DisconnectAsync(ClickPLC.SelectedPLC.BLEDevice);
                }

                // This runs on the Task.Run thread, so Shell navigation is posted to the main
                // thread; the route goes back three levels and then to StartMenu.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("../../../StartMenu");

                });
                return;
            }

            // Success path: clears the busy indicators and sets the flag DoLogin checks before
            // jumping to Monitor.
            IsRefreshingIndicator = false;
            IsVisibleStackProgress = false;
            bReadPLCDataStatus = true;
        }

        /// <summary>
        /// Public and false by default; while false no stored credentials are looked up, so no
        /// automatic login happens.
        /// </summary>
        public bool bBiometricEnable = false;
        private bool bReadPLCDataStatus = false;
        public ICommand BackTappedCommand => new Command(BackTapped);
        public string LblProgressMessage
        {
            get => _lblProgressMessage;
            set => SetProperty(ref _lblProgressMessage, value);
        }
        private string _lblProgressMessage;
        public bool IsRefreshingIndicator
        {
            get => _isRefreshingIndicator;
            set => SetProperty(ref _isRefreshingIndicator, value);
        }
        private bool _isRefreshingIndicator;


        public bool IsVisibleStackProgress
        {
            get => _isVisibleStackProgress;
            set => SetProperty(ref _isVisibleStackProgress, value);
        }
        private bool _isVisibleStackProgress;


        /// <summary>
        /// Always set opposite to IsVisibleStackProgress by this class, so the form and the
        /// progress panel take turns on screen.
        /// </summary>
        public bool IsVisibleLoginPage
        {
            get => _isVisibleMonitorPage;
            set => SetProperty(ref _isVisibleMonitorPage, value);
        }
        private bool _isVisibleMonitorPage;
        public ICommand PasswordShowHide => new Command(CommandPasswordShowHide);

        private void CommandPasswordShowHide()
        {
            try
            {
                ShowPassword = !ShowPassword;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::CommandPasswordShowHide failed. " + ex.Message);
            }
        }

        private bool bIsLoginBtn = false;
        /// <summary>
        /// The bIsLoginBtn flag ignores taps that arrive while a login is still being awaited. An
        /// empty account name shows an alert and never reaches DoLogin, so a button login always
        /// carries a typed account name.
        /// </summary>
        public async void CommandUserLogin(EventArgs e)
        {
            try
            {
                if (!bIsLoginBtn)
                {
                    bIsLoginBtn = true;
                    if (string.IsNullOrEmpty(EntryAccountName))
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_16, "OK");
                        bIsLoginBtn = false;
                        EntryAccountName = string.Empty;
                        EntryPassword = string.Empty;
                        return;
                    }
                    else
                    {
                        await DoLogin(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LogInPageVM::CommandUserLogin failed. " + ex.Message);
            }
            // The flag is released after the try/catch, so a failed login also re-enables the
            // button.
            bIsLoginBtn = false;
        }
    }
}
