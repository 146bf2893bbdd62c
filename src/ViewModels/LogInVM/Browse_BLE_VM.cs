/*
 * Lists nearby PLCs that advertise over Bluetooth LE and sends a chosen one to the login page.
 * Each time the page is shown, it drops any connection still open on the last selected PLC and
 * starts the paired and connectable lists empty. If Bluetooth is on, it also subscribes to the
 * shared BLESPPAdapter's discovery event and starts a scan. Adapter_DeviceDiscovered keeps only
 * devices whose advertisement data equals FindUUID. It puts a device in the paired list when its
 * address is in the stored BLEPairedMACs preference, and in the connectable list otherwise.
 * Selecting an entry attaches the adapter, stores the entry in ClickPLC.SelectedPLC and jumps to
 * LogInPage. Leaving the page unsubscribes and stops the scan.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BLE;
using Microsoft.Maui.Controls;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;

namespace RemotePLC.ViewModels.LogInVM
{

    public class Browse_BLE_VM : MyBaseViewModel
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

        private string _plc;
        public string PLC
        {
            get => _plc;
            set => SetProperty(ref _plc, value);
        }

        /// <summary>
        /// Injected adapter that does all scanning, discovery events and disconnects. It is also
        /// handed to each selected ClickPLC.
        /// </summary>
        private BLESPPAdapter _bLESPPAdapter;
        /// <summary>
        /// Created again on each visit. StartScanningBLE and both refresh handlers read its
        /// Bluetooth state and scanning flag, so it must exist before they run.
        /// </summary>
        private BLEState bleState;

        /// <summary>
        /// Spinner and enabled flags for the list refreshed by ListPullRefreshCmd, which is bound
        /// through IsPullToRefreshBLEList.
        /// </summary>
        private bool _isRefreshingBLEList = false;
        private bool _isPullToRefreshEnabled;
        public bool IsRefreshingBLEList
        {
            get => _isRefreshingBLEList;
            set => SetProperty(ref _isRefreshingBLEList, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => _isPullToRefreshEnabled;
            set => SetProperty(ref _isPullToRefreshEnabled, value);
        }

        /// <summary>
        /// Spinner and enabled flags for the list refreshed by ListPullRefresh, which is bound
        /// through IsPullToRefreshConnectableList.
        /// </summary>
        private bool _isRefreshingList = false;
        private bool _isPullToRefreshEnabledinPairedDevice;
        public bool IsRefreshingList
        {
            get => _isRefreshingList;
            set => SetProperty(ref _isRefreshingList, value);
        }

        public bool IsPullToRefreshEnabledinPairedDevice
        {
            get => _isPullToRefreshEnabledinPairedDevice;
            set => SetProperty(ref _isPullToRefreshEnabledinPairedDevice, value);
        }

        private bool _isEnable = true;
        public bool IsEnable
        {
            get => _isEnable;
            set { _isEnable = value; OnPropertyChanged(nameof(IsEnable)); }
        }

        private ObservableCollection<ClickPLC> _loginInfoListpaired;
        public ObservableCollection<ClickPLC> LoginInfoListPaired
        {
            get => _loginInfoListpaired;
            set { _loginInfoListpaired = value; OnPropertyChanged(nameof(LoginInfoListPaired)); }
        }

        private ObservableCollection<ClickPLC> _loginInfoListConnectable;
        public ObservableCollection<ClickPLC> LoginInfoListConnectable
        {
            get => _loginInfoListConnectable;
            set { _loginInfoListConnectable = value; OnPropertyChanged(nameof(LoginInfoListConnectable)); }
        }

        /// <summary>
        /// Bound to selection in the connectable list. A non-null selection opens the login page
        /// and then resets itself to null, so the same entry can be chosen again.
        /// </summary>
        private ClickPLC _newUserLogIn;
        public ClickPLC NewUserLogIn
        {
            get => _newUserLogIn;
            set
            {
                _newUserLogIn = value;

                if (_newUserLogIn == null)
                {
                    return;
                }
                LoginscreenData(_newUserLogIn);

                // The nested set takes the null branch and returns at once, so it only clears the
                // field. The explicit notification then tells the view the selection is empty.
                NewUserLogIn = null;
                OnPropertyChanged(nameof(NewUserLogIn));
            }
        }

        /// <summary>
        /// An async void method started from the property setters without waiting for it, so the
        /// setter finishes before the page jump does. SelectedPLC is assigned first. OnNavigatedTo
        /// reads it later to disconnect this device when the page is shown again.
        /// </summary>
        private async void NavigateToLogin(ClickPLC clickPLCObject)
        {
            ClickPLC.SelectedPLC = clickPLCObject;
            var data = new Dictionary<string, object>() { { "selectedPLC", clickPLCObject } };
            await OnPageJump("LogInPage", data);
        }

        private void LoginscreenData(ClickPLC clickPLCObject)
        {
            try
            {
                // The selected object carries the shared adapter along with the navigation data.
                clickPLCObject.objBLESPPAdapter = _bLESPPAdapter;

                NavigateToLogin(clickPLCObject);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::LoginscreenData Failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Bound to selection in the paired list. It uses the same select-then-clear steps as
        /// NewUserLogIn.
        /// </summary>
        private ClickPLC _pairedUserLogIn;
        public ClickPLC PairedUserLogIn
        {
            get => _pairedUserLogIn;
            set
            {
                _pairedUserLogIn = value;

                if (_pairedUserLogIn == null)
                {
                    return;
                }

                LoginscreenDataWithBio(_pairedUserLogIn);

                PairedUserLogIn = null;
                OnPropertyChanged(nameof(PairedUserLogIn));
            }
        }

        private void LoginscreenDataWithBio(ClickPLC clickPLCObject)
        {
            clickPLCObject.objBLESPPAdapter = _bLESPPAdapter;
            
            NavigateToLogin(clickPLCObject);
        }

        /// <summary>
        /// Advertisement payload that marks a device as one to list. A record matches only when its
        /// data equals these 16 bytes exactly and in order.
        /// </summary>
        private readonly byte[] FindUUID = { 0x43, 0x5B, 0xA6, 0xA2, 0x56, 0x58, 0x4A, 0x5A, 0xA0, 0x9B, 0x89, 0xF3, 0x9E, 0x02, 0x2D, 0x3B };
        public Browse_BLE_VM(CommPopupVM commPopupVM, BLESPPAdapter bLESPPAdapter) : base(commPopupVM)
        {
            try
            {
                OnPageLoad(AppTheme);
                _bLESPPAdapter = bLESPPAdapter;

                // Both lists start with refresh enabled. The refresh handlers turn it off while
                // they work and back on one second later.
                IsPullToRefreshEnabled = true;
                IsPullToRefreshEnabledinPairedDevice = true;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::Browse_BLE_VM Failed. " + ex.Message);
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
                ErrorLogging.LogError("Browse_BLE_VM:OnPageLoad failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);

        /// <summary>
        /// The disconnect is awaited before the lists are rebuilt and scanning restarts, so a
        /// device still connected from an earlier selection is released first.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            try
            {

                //Firstly check for BLE connection
                if (ClickPLC.SelectedPLC != null && ClickPLC.SelectedPLC.BLEDevice != null)
                {
                    await _bLESPPAdapter.DisconnectAsync(ClickPLC.SelectedPLC.BLEDevice);
                }

                base.OnNavigatedTo();

                // New collections on every visit drop entries from earlier visits. The duplicate
                // checks in Adapter_DeviceDiscovered look only inside these collections.
                LoginInfoListPaired = new ObservableCollection<ClickPLC>();
                LoginInfoListConnectable = new ObservableCollection<ClickPLC>();

                bleState = new BLEState();

                StartScanningBLE();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::OnNavigatedTo failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);

        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();

                // The adapter is shared and outlives the page. Unsubscribing here keeps discovery
                // events from reaching this view model after it leaves, and stops the next
                // StartScanningBLE from adding a second subscription that would run the handler
                // twice per device.
                _bLESPPAdapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                _bLESPPAdapter.StopScan();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::OnNavigatedFrom Failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a scan only in the On state. Off shows a toast, and every other state does
        /// nothing.
        /// </summary>
        private void StartScanningBLE()
        {
            try
            {
                var state = bleState.Ble.State;
                if (state == BluetoothState.Off)
                {
                    HelperFunc.ShowToast("Bluetooth is turned off!\nPlease turn it on.");
                }
                else if (state == BluetoothState.On)
                {
                    // The handler is attached only together with a new scan. When a scan is
                    // already running, the number of subscriptions stays the same.
                    if (!bleState.Ble.Adapter.IsScanning)
                    {
                        _bLESPPAdapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                        _bLESPPAdapter.StartScan();
                    }
                    // Published on ClickPLC whenever Bluetooth is on, even if no new scan was
                    // started.
                    ClickPLC.browseBleAdapter = _bLESPPAdapter;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::StartScanningBLE Failed. " + ex.Message, "Scanning Failed");
            }
        }

        public void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            try
            {
                // Skips every device that has no advertisement record whose data equals FindUUID.
                // The position of the matching record among the device's records does not matter.
                if (e.Device.AdvertisementRecords.Any(x => x.Data.SequenceEqual(FindUUID)))
                {
                    ClickPLC clickPLCObject = new()
                    {
                        BLEDevice = e.Device,
                        MAC = e.Device.NativeDevice.ToString(),
                        Name = e.Device.Name
                    };


                    // The preference is read on each discovery, so a pairing saved during a scan
                    // affects devices found afterwards.
                    var BLEPairedMACs = Preferences.Get("BLEPairedMACs", "");
                    if (IsBLEAlreadyPaired(BLEPairedMACs, clickPLCObject.MAC, out string oldName))
                    {
                        // Duplicates are found by device object identity, not by MAC, and only
                        // within the current collection.
                        var listedPairedDevice = LoginInfoListPaired.FirstOrDefault(x => x.BLEDevice == e.Device);

                        if (listedPairedDevice == null)
                        {
                            LoginInfoListPaired.Add(clickPLCObject);
                        }
                    }
                    else
                    {
                        var listedDevice = LoginInfoListConnectable.FirstOrDefault(x => x.BLEDevice == e.Device);

                        if (listedDevice == null)
                        {
                            LoginInfoListConnectable.Add(clickPLCObject);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::Adapter_DeviceDiscovered failed. " + ex.Message);
            }
        }

        /// <summary>
        /// The stored value holds entries separated by '@', each in the form MAC=name. The method
        /// returns true with the name of the first entry whose MAC equals the platform form of mAC.
        /// For example, "AA:BB=Pump@CC:DD=Tank" with mAC "CC:DD" on Android gives true and oldName
        /// "Tank". Any exception inside the loop gives false.
        /// </summary>
        private bool IsBLEAlreadyPaired(string bLEPairedMACs, string mAC, out string oldName)
        {
            try
            {
                var bLE_Devices = bLEPairedMACs.Split('@');

                foreach (var dev in bLE_Devices)
                {
                    var macAndName = dev.Split('=');
                    // Android compares the raw MAC text. Other platforms first map it through
                    // HelperFunc.GetBLEMACiOS.
                    var OS_MAC = DeviceInfo.Current.Platform == DevicePlatform.Android ? mAC : HelperFunc.GetBLEMACiOS(mAC);

                    if (macAndName[0] == OS_MAC)
                    {
                        // If a matching entry has no '=', indexing here throws. The catch below
                        // then leads to a false result with an empty oldName.
                        oldName = macAndName[1];
                        return true;
                    }
                }
            }
            catch
            {
                //Ignore
            }

            oldName = "";
            return false;
        }

        public ICommand BackTappedCommand => new Command(BackTapped);

        public ICommand SettingBtnTapped => new Command(SettingBtnCmnd);
        private async void SettingBtnCmnd()
        {
            await OnPageJump("Setting", null);
        }

        public ICommand RefreshBtnTapped => new Command(RefreshBtnCmnd);
        /// <summary>
        /// Shows an informational alert and does not restart scanning. When SetNavigating(true)
        /// returns false the tap is ignored. The guard is released after the alert closes, or after
        /// a failure is logged.
        /// </summary>
        private async void RefreshBtnCmnd()
        {
            if (!SetNavigating(true))
            {
                return;
            }

            try
            {
                await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_21, AppResource.MessageID_66);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::RefreshBtnCmnd Failed. " + ex.Message);
            }
            SetNavigating(false);
        }
        public ICommand IsPullToRefreshBLEList => new Command(ListPullRefreshCmd);

        /// <summary>
        /// Starts discovery again from empty lists, but only when Bluetooth is on and the plugin
        /// adapter reports no running scan. In any other case it only ends the refresh state.
        /// </summary>
        private async void ListPullRefreshCmd()
        {
            if (!SetNavigating(true))
            {
                return;
            }

            try
            {
                if (bleState.Ble.State == BluetoothState.On && !bleState.Ble.Adapter.IsScanning)
                {
                    IsPullToRefreshEnabled = false;
                    IsRefreshingBLEList = true;
                    LoginInfoListConnectable = new ObservableCollection<ClickPLC>();
                    LoginInfoListPaired = new ObservableCollection<ClickPLC>();
                    // Detaching before StartScanningBLE attaches again keeps a single
                    // subscription.
                    _bLESPPAdapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                    _bLESPPAdapter.StopScan();
                    StartScanningBLE();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::ListPullRefreshCmd Failed. " + ex.Message);
            }
            IsRefreshingBLEList = false;
            SetNavigating(false);
            // Refresh stays disabled for one second after the spinner stops, so an immediate
            // second pull is not accepted.
            await Task.Delay(1000);
            IsPullToRefreshEnabled = true;
        }
        public ICommand IsPullToRefreshConnectableList => new Command(ListPullRefresh);

        /// <summary>
        /// Follows the same steps as ListPullRefreshCmd but drives the second set of refresh flags.
        /// Both handlers clear and refill both lists.
        /// </summary>
        private async void ListPullRefresh()
        {
            if (!SetNavigating(true))
            {
                return;
            }

            try
            {
                if (bleState.Ble.State == BluetoothState.On && !bleState.Ble.Adapter.IsScanning)
                {
                    IsPullToRefreshEnabledinPairedDevice = false;
                    IsRefreshingList = true;
                    LoginInfoListConnectable = new ObservableCollection<ClickPLC>();
                    LoginInfoListPaired = new ObservableCollection<ClickPLC>();
                    _bLESPPAdapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                    _bLESPPAdapter.StopScan();
                    StartScanningBLE();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Browse_BLE_VM::ListPullRefreshCmd Failed. " + ex.Message);
            }
            IsRefreshingList = false;
            SetNavigating(false);
            await Task.Delay(1000);
            IsPullToRefreshEnabledinPairedDevice = true;
        }
    }
}
