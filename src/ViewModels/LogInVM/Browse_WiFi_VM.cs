/*
 * Finds PLCs on the local network by broadcast and sends a chosen one to the login page. Each time
 * the page is shown, and on each pull-to-refresh, the code starts an empty list and a new
 * FENVOTIXBroadcast. That broadcast sends a browse command and passes each reply to
 * ProcessBrowseResponse. ProcessBrowseResponse parses replies of exactly 73 bytes and adds PLCs
 * whose MAC is not listed yet. Selecting an entry stores it in ClickPLC.SelectedPLC and jumps to
 * LogInPage. Leaving the page closes the broadcast socket.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Android.Net.Wifi;
using Microsoft.Maui.Controls;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Utilities;

namespace RemotePLC.ViewModels.LogInVM
{
    public class Browse_WiFi_VM : MyBaseViewModel
    {
        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        private ImageSource _imgSrcSetting;
        public ImageSource ImgSrcSetting
        {
            get => _imgSrcSetting;
            set => SetProperty(ref _imgSrcSetting, value);
        }

        /// <summary>
        /// Replaced on every browse. On refresh the previous instance's socket is closed before the
        /// new one is created.
        /// </summary>
        private FENVOTIXBroadcast fenvotixBroadcast;
        private WifiManager.MulticastLock multicastLock;

        private ObservableCollection<ClickPLC> _loginInfoList;
        public ObservableCollection<ClickPLC> LoginInfoList
        {
            get => _loginInfoList;
            set { _loginInfoList = value; OnPropertyChanged(nameof(LoginInfoList)); }
        }

        private bool _isEnable = true;
        public bool IsEnable
        {
            get => _isEnable;
            set { _isEnable = value; OnPropertyChanged(nameof(IsEnable)); }
        }

        public Browse_WiFi_VM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            OnPageLoad(AppTheme);
            IsPullToRefreshEnabled = true;
        }

        private ClickPLC _userLogIn;

        /// <summary>
        /// Bound to list selection. A non-null value opens the login page for that PLC. The setter
        /// then clears itself, because the nested null set returns early, and raises a notification
        /// so the view sees the empty selection.
        /// </summary>
        public ClickPLC UserLogIn
        {
            get => _userLogIn;
            set
            {
                _userLogIn = value;

                if (_userLogIn == null)
                {
                    return;
                }

                LoginscreenPage(_userLogIn);

                UserLogIn = null;
                OnPropertyChanged(nameof(UserLogIn));
            }
        }

        /// <summary>
        /// An async void method started from the setter without waiting for it. The PLC is stored
        /// in ClickPLC.SelectedPLC and also passed as the selectedPLC navigation parameter.
        /// </summary>
        private async void LoginscreenPage(ClickPLC clickPLCObject)
        {
            try
            {
                ClickPLC.SelectedPLC = clickPLCObject;
                var data = new Dictionary<string, object>() { { "selectedPLC", clickPLCObject } };
                await OnPageJump("LogInPage", data);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Broswe_WiFi_VM::LoginscreenPage failed. " + ex.Message);
            }
        }

        public override void OnPageLoad(AppTheme AppTheme)
        {
            try
            {
                ImgSrcBack = Constant.ImgBack(AppTheme == AppTheme.Dark);
                ImgSrcSetting = ImageSource.FromFile("settings_fill0_wght400_grad0_opsz.png");
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_WiFi_VM::OnPageLoad failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);

        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();

                // The list is created before the command is sent because ProcessBrowseResponse
                // adds replies to it. A reply arriving with no list would have nowhere to go.
                LoginInfoList = new();
                fenvotixBroadcast = new();
                fenvotixBroadcast.SendBrowseCommand(ProcessBrowseResponse);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_WiFi_VM::OnNavigatedTo failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);

        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
                // Close the broadcast socket
                fenvotixBroadcast?.CloseSocket();
                // Release the multicast lock when no longer needed
                if (multicastLock != null)
                {
                    multicastLock?.Release();
                    multicastLock = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_WiFi_VM::OnNavigatedFrom failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Called for each broadcast reply. Replies of any length other than 73 bytes, and replies
        /// that parse to null, are dropped. Duplicates are judged by MAC, so a PLC that answers
        /// more than once appears once in the current list.
        /// </summary>
        public void ProcessBrowseResponse(byte[] received)
        {
            if (received.Length == 73)
            {
                ClickPLC clickPLC = FENVOTIXBroadcast.ParseBroadcastResponse(received);

                if (clickPLC != null)
                {
                    var uniqueIdentifier = clickPLC.MAC;

                    // Check for duplicates using the unique identifier
                    var duplicate = LoginInfoList.Any(item => item.MAC == uniqueIdentifier);

                    if (!duplicate)
                    {
                        LoginInfoList.Add(clickPLC);
                    }
                }
            }
        }

        public ICommand BackTappedCommand => new Command(BackTapped);

        public ICommand SettingBtnTapped => new Command(SettingBtnCmnd);
        private async void SettingBtnCmnd()
        {
            await OnPageJump("Setting", null);
        }
        public ICommand IsPullToRefreshWifiList => new Command(ListPullRefreshCmd);

        /// <summary>
        /// Uses the same SetNavigating guard as the BLE refresh. It closes the old broadcast socket
        /// before starting a new browse into an empty list.
        /// </summary>
        private async void ListPullRefreshCmd()
        {
            if (!SetNavigating(true))
            {
                return;
            }

            try
            {
                IsPullToRefreshEnabled = false;
                IsRefreshingWifiList = true;

                fenvotixBroadcast?.CloseSocket();
                LoginInfoList = new();
                fenvotixBroadcast = new();
                fenvotixBroadcast.SendBrowseCommand(ProcessBrowseResponse);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_WiFi_VM::ListPullRefreshCmd Failed. " + ex.Message);
            }
            IsRefreshingWifiList = false;
            SetNavigating(false);

            // The one-second wait after the spinner stops keeps refresh disabled for a moment, so
            // an immediate second pull is not accepted.
            await Task.Delay(1000);
            IsPullToRefreshEnabled = true;
        }

        private bool _isRefreshingWifiList = false;
        private bool _isPullToRefreshEnabled;
        public bool IsRefreshingWifiList
        {
            get => _isRefreshingWifiList;
            set => SetProperty(ref _isRefreshingWifiList, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => _isPullToRefreshEnabled;
            set => SetProperty(ref _isPullToRefreshEnabled, value);
        }
    }
}
